/*
 * Parses a translation's JSON text into ordered strings, notes and a list of problems, without
 * throwing on bad content. Parse reads the text with comments and trailing commas allowed and
 * rejects any root that is not an object. It then walks the top-level properties once. Repeated
 * names and non-text values become problems under their key, "@" entries with a text "description"
 * become notes, and the remaining texts are kept in file order. A syntax error ends the parse with
 * a single whole-file problem and no strings.
 */
using System.Text.Json;

namespace BleHid.Localization;

/// <summary>
/// One translation file, read and checked. Parts of a file that do not work are left out of
/// <see cref="Strings"/> (and reported in <see cref="Errors"/>), so the rest of the file can
/// still be used.
/// </summary>
public sealed class TranslationFile
{
    // A file may contain comments and trailing commas.
    private static readonly JsonDocumentOptions Options = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    /// <summary>
    /// Only Parse builds instances. It hands over its own collections once it has finished filling
    /// them.
    /// </summary>
    private TranslationFile(IReadOnlyList<KeyValuePair<string, string>> strings, IReadOnlyDictionary<string, string> notes, IReadOnlyList<TranslationProblem> errors)
    {
        Strings = strings;
        Notes = notes;
        Errors = errors;
    }

    /// <summary>Every translated string, in the order it appears in the file.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Strings { get; }

    /// <summary>The helper texts ("@key" entries), keyed by the string they describe.</summary>
    public IReadOnlyDictionary<string, string> Notes { get; }

    /// <summary>What was left out, so the rest of the file could still be used.</summary>
    public IReadOnlyList<TranslationProblem> Errors { get; }

    /// <summary>True when nothing was left out.</summary>
    public bool IsValid => Errors.Count == 0;

    /// <summary>The translated strings as a lookup table.</summary>
    public Dictionary<string, string> ToDictionary()
    {
        // Keys in Strings are unique because Parse skips repeats, so this never fails on a
        // duplicate key. Each call builds a new dictionary.
        return Strings.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
    }

    /// <summary>Reads a translation file. Problems in its content are collected and returned.</summary>
    public static TranslationFile Parse(string json)
    {
        List<KeyValuePair<string, string>> strings = [];
        Dictionary<string, string> notes = new(StringComparer.Ordinal);
        List<TranslationProblem> errors = [];

        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(json, Options);
        }
        catch (JsonException exception)
        {
            // The reader counts lines from zero; it is printed with one more, to match what
            // editors show.
            string line = exception.LineNumber is { } number ? $"line {number + 1}: " : string.Empty;
            // When the exception carries no line number, the prefix is left off. Parsing stops
            // here with an empty result, because JsonDocument gives nothing back for a broken
            // document.
            errors.Add(new TranslationProblem(null, line + "this is not valid JSON. Check for a missing comma or quote, or for curly quotes (“ ”) used instead of straight ones (\") around keys and texts."));
            return new TranslationFile(strings, notes, errors);
        }

        // Disposing releases the document's pooled memory. Every kept value is copied out with
        // GetString inside this block, so the result does not depend on the document.
        using (document)
        {
            // A root array or plain string, for example, gives one whole-file problem and no
            // strings.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                errors.Add(new TranslationProblem(null, "the translations must be one JSON object: { \"key\": \"text\", ... }"));
                return new TranslationFile(strings, notes, errors);
            }

            HashSet<string> seen = new(StringComparer.Ordinal);
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                // JsonDocument keeps repeated property names. The first occurrence is used, and
                // each later one is reported and skipped. Names are compared ordinally, so "Save"
                // and "save" are different keys. Repeated "@" notes are caught here too.
                if (!seen.Add(property.Name))
                {
                    errors.Add(new TranslationProblem(property.Name, "appears more than once; keep only one."));
                    continue;
                }

                if (property.Name.StartsWith('@'))
                {
                    // A note for the string of the same name.
                    if (property.Value.ValueKind == JsonValueKind.Object
                        && property.Value.TryGetProperty("description", out JsonElement description)
                        && description.ValueKind == JsonValueKind.String)
                    {
                        // "@menu.open" stores its description under "menu.open". The key it
                        // describes is not checked to exist. A note object without a text
                        // "description" is dropped with no problem reported.
                        notes[property.Name[1..]] = description.GetString()!;
                    }
                    continue;
                }

                // Numbers, booleans, null, arrays and objects are rejected one key at a time, so
                // the other keys stay usable.
                if (property.Value.ValueKind != JsonValueKind.String)
                {
                    errors.Add(new TranslationProblem(property.Name, "must be text in quotes."));
                    continue;
                }

                strings.Add(new KeyValuePair<string, string>(property.Name, property.Value.GetString()!));
            }
        }

        return new TranslationFile(strings, notes, errors);
    }
}
