/*
 * Checks a parsed translation against the app's English table and decides, key by key, whether the
 * translated text is used or English is shown instead. Validate starts from the file's own parse
 * problems and puts each translated string into exactly one outcome: a warning, the
 * same-as-English count, an error from CheckText, or the accepted set. It returns the accepted
 * strings in English key order inside a TranslationReport. Separate helpers check key names and
 * language codes. IsValidLanguageCode combines a shape pattern, the English exclusion and .NET's
 * list of predefined cultures. SuggestLanguageCode rewrites a typed code and offers it only when
 * that check passes.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace BleHid.Localization;

/// <summary>The outcome of checking a translation against the app.</summary>
public sealed class TranslationReport
{
    /// <summary>The strings taken from the translation, safe to use.</summary>
    public required IReadOnlyDictionary<string, string> Accepted { get; init; }

    /// <summary>Problems; the keys in them fall back to English.</summary>
    public required IReadOnlyList<TranslationProblem> Errors { get; init; }

    /// <summary>Things the person could fix but that still work; the keys in them also fall back.</summary>
    public required IReadOnlyList<TranslationProblem> Warnings { get; init; }

    /// <summary>How many translated strings were identical to English, so left for English.</summary>
    public required int SameAsEnglish { get; init; }

    /// <summary>True when no strings are rejected and so nothing falls back to English.</summary>
    public bool IsValid => Errors.Count == 0;
}

/// <summary>
/// Keeps a translation from hurting the person using BleHid. A string is accepted only if it is
/// plain text with its {placeholders} kept exactly as they are.
/// </summary>
public static partial class TranslationValidator
{
    /// <summary>
    /// Whether a key has the shape BleHid uses: a lower-case name (never starting with a number),
    /// then one or more parts joined with dots, each starting with a lower-case letter and
    /// holding only letters, digits and underscores.
    /// </summary>
    public static bool IsValidKey(string key) => KeyPattern().IsMatch(key);

    /// <summary>
    /// "menu.open" and "menu.openFile_2" match. "menu" fails because at least one dotted part is
    /// required, and "Menu.open" and "menu.2open" fail on their first letter.
    /// </summary>
    [GeneratedRegex("^[a-z][a-z0-9]*(\\.[a-z][a-zA-Z0-9_]*)+$")]
    private static partial Regex KeyPattern();

    /// <summary>Checks a translation against the app's English strings.</summary>
    public static TranslationReport Validate(IReadOnlyDictionary<string, string> english, TranslationFile translation)
    {
        // The file's own problems come first, so IsValid is false whenever the file could not be
        // fully read.
        List<TranslationProblem> errors = [.. translation.Errors];
        List<TranslationProblem> warnings = [];
        Dictionary<string, string> accepted = new(StringComparer.Ordinal);
        int sameAsEnglish = 0;

        foreach ((string key, string text) in translation.Strings)
        {
            // Keys are looked up ordinally in the English table, so a key differing only in case
            // counts as unknown.
            if (!english.TryGetValue(key, out string? source))
            {
                warnings.Add(new TranslationProblem(key, "BleHid does not use this key (maybe from an older version), so it was ignored."));
                continue;
            }

            // Whitespace-only text such as " " counts as empty.
            if (string.IsNullOrWhiteSpace(text))
            {
                warnings.Add(new TranslationProblem(key, "empty, so English will be shown."));
                continue;
            }

            // The comparison is ordinal, so a text differing from English only in case or spacing
            // is checked and can be accepted.
            if (string.Equals(text, source, StringComparison.Ordinal))
            {
                // Left out on purpose: an entry that repeats English is only noise.
                sameAsEnglish++;
                continue;
            }

            // CheckText runs last, only for texts that passed the three cheaper checks above.
            string? problem = CheckText(source, text);
            if (problem is not null)
            {
                errors.Add(new TranslationProblem(key, problem));
                continue;
            }

            // Keys in Strings are unique, so this never replaces an earlier entry.
            accepted[key] = text;
        }

        // The accepted strings, in the order of the English ones.
        Dictionary<string, string> merged = english.Keys.Where(accepted.ContainsKey).ToDictionary(key => key, key => accepted[key], StringComparer.Ordinal);
        // Unknown keys were skipped above, so every accepted key is also an English key and merged
        // holds all the accepted entries.
        return new TranslationReport { Accepted = merged, Errors = errors, Warnings = warnings, SameAsEnglish = sameAsEnglish };
    }

    /// <summary>
    /// Why a translated string cannot be used; null when it can.
    /// </summary>
    public static string? CheckText(string english, string text)
    {
        // Sorting makes word order free. Names gives each name once, so which names appear is
        // compared, not how often.
        List<string> wanted = [.. Placeholders.Names(english).Order(StringComparer.Ordinal)];
        List<string> found = [.. Placeholders.Names(text).Order(StringComparer.Ordinal)];
        if (!wanted.SequenceEqual(found, StringComparer.Ordinal))
        {
            // If English has the names [count, folder] and the translation has [count, ordner],
            // the message reads "must contain {folder} exactly as written; contains {ordner},
            // which is not in the English text." followed by the advice about braces.
            List<string> missing = [.. wanted.Except(found, StringComparer.Ordinal).Select(name => "{" + name + "}")];
            List<string> extra = [.. found.Except(wanted, StringComparer.Ordinal).Select(name => "{" + name + "}")];
            List<string> reasons = [];
            if (missing.Count > 0)
            {
                reasons.Add("must contain " + string.Join(", ", missing) + " exactly as written");
            }
            if (extra.Count > 0)
            {
                reasons.Add("contains " + string.Join(", ", extra) + ", which is not in the English text");
            }
            return string.Join("; ", reasons) + ". Words in {braces} are filled in by BleHid, so keep them untranslated.";
        }

        // Control characters and hidden text-direction marks could scramble BleHid's own display
        // or hide instructions from the person reading the translation.
        foreach (char c in text)
        {
            // Tab and carriage return are control characters too, so only bare "\n" line breaks
            // pass, and a text with "\r\n" is rejected. The first offending character decides the
            // message.
            if (char.IsControl(c) && c != '\n')
            {
                return "contains an invisible control character; retype the text.";
            }
            // U+202A to U+202E are the Unicode embedding and override marks, and U+2066 to U+2069
            // are the isolate marks. The "and" patterns bind before "or".
            if (c is >= '\u202A' and <= '\u202E' or >= '\u2066' and <= '\u2069')
            {
                return "contains a hidden text-direction control character; remove it.";
            }
        }

        // A 30-character English text gives a limit of max(200, 150) = 200. A 100-character
        // English text gives a limit of 500.
        int limit = Math.Max(200, english.Length * 5);
        if (text.Length > limit)
        {
            return $"is {text.Length} characters long, much longer than the English; please shorten it (limit {limit}).";
        }

        return null;
    }

    /// <summary>
    /// Whether a culture name has the shape this file uses: a language of two or three lower-case
    /// letters, optionally a script in title case, optionally a two-letter country in capitals
    /// or a three-digit region, joined with hyphens. English names are not accepted, nor are
    /// names .NET does not know.
    /// </summary>
    public static bool IsValidLanguageCode(string code)
    {
        // The cheap pattern and English checks run before the culture lookup, so "de_DE" and
        // "en-US" are turned down without asking .NET.
        if (!LanguagePattern().IsMatch(code) || IsEnglish(code))
        {
            return false;
        }
        // The name must also be a culture .NET knows.
        try
        {
            // With predefinedOnly set, a well-shaped but unknown name such as "xx-XX" throws and
            // gives false.
            _ = CultureInfo.GetCultureInfo(code, predefinedOnly: true);
            return true;
        }
        catch (CultureNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Matches "de", "zh-Hans-CN" and "es-419", but not "DE", "zh-hans" or "de_DE".
    /// </summary>
    [GeneratedRegex("^[a-z]{2,3}(-[A-Z][a-z]{3})?(-([A-Z]{2}|[0-9]{3}))?$")]
    private static partial Regex LanguagePattern();

    /// <summary>
    /// Whether a culture name is an English one: its language part, before any hyphen or
    /// underscore, is "en" in any case. English stays built in, so no translation file is used
    /// for it.
    /// </summary>
    public static bool IsEnglish(string code)
    {
        // Split always returns at least one element, so parts[0] exists. "EN_us" is English, and
        // an empty or blank code is not.
        string[] parts = code.Trim().Split(['-', '_']);
        return parts[0].Equals("en", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The culture name a differently written one means, or null when there is none. The
    /// language is made lower case, a four-letter script title case and any other part capitals,
    /// with "UK" written "GB"; underscores become hyphens. The result is returned only when it
    /// differs from what was typed and is a valid culture name.
    /// </summary>
    public static string? SuggestLanguageCode(string code)
    {
        string[] parts = code.Trim().Split(['-', '_']);
        // More than three parts, or an empty part as in "zh--CN" or "de-", cannot be repaired.
        if (parts.Length > 3 || parts.Any(part => part.Length == 0))
        {
            return null;
        }
        // "ZH_hans_cn" becomes "zh-Hans-CN" and "pt_br" becomes "pt-BR". "en_uk" becomes "en-GB",
        // but IsValidLanguageCode then rejects it as English, so the result is null.
        IEnumerable<string> cleaned = parts.Select((part, index) => index == 0
            ? part.ToLowerInvariant()
            : part.Length switch
            {
                // A four-letter part is a script: "hans" becomes "Hans".
                4 => char.ToUpperInvariant(part[0]) + part[1..].ToLowerInvariant(),
                // Anything else is a region, in capitals.
                _ => part.ToUpperInvariant() is "UK" ? "GB" : part.ToUpperInvariant(),
            });
        string suggestion = string.Join('-', cleaned);
        // An already correct code such as "de-DE" gives null, because the suggestion equals what
        // was typed.
        return suggestion != code && IsValidLanguageCode(suggestion) ? suggestion : null;
    }
}
