/*
 * Loc finds translation files embedded in the assembly under a fixed resource prefix and builds a
 * chain of dictionaries for the chosen culture and its parents. It publishes that chain by
 * replacing `_current` in one assignment. A lookup walks the chain, then the lazily loaded English
 * strings, then falls back to the key itself. Placeholders.Scan then fills each `{name}` from
 * explicit values, from providers registered through SetSharedValue, or leaves it as written.
 * Until Initialize runs, the chain is empty and only English is served.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace BleHid.Localization;

/// <summary>
///     Localization engine: enumerates the languages compiled into this assembly and serves the
///     active one with English underneath, with <c>{name}</c> placeholders filled.
/// </summary>
public static class Loc
{
    /// <summary>Language the source strings are written in.</summary>
    public const string SourceLanguage = "en";

    /// <summary>Prefix of the embedded resource names, followed by the language code and .json.</summary>
    private const string ResourcePrefix = "BleHid.Localization.Strings.";

    // The English strings, parsed once on first use and kept off the `Catalog` chain as the last
    // fallback of every lookup.
    private static readonly Lazy<IReadOnlyDictionary<string, string>> English = new(
        () => Load(SourceLanguage) ?? new Dictionary<string, string>()
    );

    // volatile: [Initialize] replaces this while the UI reads it; the swap is one atomic reference.
    private static volatile Catalog _current = new(SourceLanguage, []);

    /// <summary>Every language compiled into this assembly, the source language included.</summary>
    public static IReadOnlyList<string> AvailableLanguages { get; } = typeof(Loc)
        .Assembly.GetManifestResourceNames()
        .Where(name =>
            name.StartsWith(ResourcePrefix, StringComparison.Ordinal)
            && name.EndsWith(".json", StringComparison.Ordinal)
        )
        .Select(name => name[ResourcePrefix.Length..^".json".Length])
        .Order(StringComparer.Ordinal)
        .ToList();

    /// <summary>
    /// Providers keyed by placeholder name with ordinal comparison; registering a name again
    /// replaces its earlier provider.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Func<string>> SharedValues = new(StringComparer.Ordinal);

    /// <summary>Language of whatever is being served now, which may be English for lack of anything else.</summary>
    public static string Language => _current.Language;

    /// <summary>Whether the active language reads right to left.</summary>
    public static bool IsRightToLeft => CultureInfo.GetCultureInfo(Language).TextInfo.IsRightToLeft;

    /// <summary>
    ///     Selects a language, falling back through its culture parents to English, and stands for every
    ///     string missing from it with the English — so a half-finished translation still reads
    ///     correctly one string at a time. Call once at startup and again to switch live.
    /// </summary>
    public static void Initialize(string? preferred = null)
    {
        // The UI culture is the default; a blank preferred name, or one the platform does not
        // know, leaves it in place.
        var culture = CultureInfo.CurrentUICulture;
        if (!string.IsNullOrWhiteSpace(preferred))
        {
            try
            {
                culture = CultureInfo.GetCultureInfo(preferred.Trim());
            }
            catch (CultureNotFoundException) { }
        }

        var chain = new List<IReadOnlyDictionary<string, string>>();
        string? language = null;

        // Walks up the culture parents until the invariant culture, whose Name is empty. For
        // "pt-BR" the walk checks "pt-BR", then "pt"; if only "pt" is bundled, the chain holds
        // just that file.
        for (var candidate = culture; !string.IsNullOrEmpty(candidate.Name); candidate = candidate.Parent)
        {
            // English is the fallback outside the chain, so reaching it ends the walk; a regional
            // English such as "en-GB" is still checked first.
            if (candidate.Name.Equals(SourceLanguage, StringComparison.OrdinalIgnoreCase))
                break;

            // The match ignores case, but the bundled code keeps its own spelling, which is what
            // Language reports.
            var code = AvailableLanguages.FirstOrDefault(code =>
                code.Equals(candidate.Name, StringComparison.OrdinalIgnoreCase)
            );
            if (code is null || code == SourceLanguage)
                continue;

            // A language with no loadable file contributes nothing, and the walk moves on to its
            // parent.
            if (Load(code) is not { } file)
                continue;

            // Only the first, most specific language found becomes the reported Language; later
            // parents just fill keys it lacks.
            language ??= code;
            chain.Add(file);
        }

        // A single reference write publishes the new catalog. If nothing matched, the chain is
        // empty and English is reported.
        _current = new Catalog(language ?? SourceLanguage, chain);
    }

    /// <summary>
    ///     Plain lookup: the active translation, else English, else <paramref name="key"/>. Use
    ///     [Fill] or [T] with values when the text carries <c>{...}</c> placeholders.
    /// </summary>
    public static string T(string key) => Resolve(Lookup(key), null);

    /// <summary>
    ///     Lookup with named <c>{...}</c> placeholders:
    ///     <c>Loc.T("ComponentInfo", ("adapter", port), ("device", device))</c>. A placeholder
    ///     named in the string but absent here and not shared is left as written.
    /// </summary>
    public static string T(string key, params (string Name, object? Value)[] values) =>
        Resolve(Lookup(key), values.ToDictionary(pair => pair.Name, pair => pair.Value, StringComparer.Ordinal));

    /// <summary>
    ///     Substitutes <paramref name="value"/> into every <c>{name}</c> placeholder of the active
    ///     string. Names registered through [SetSharedValue] are filled in instead of
    ///     <paramref name="value"/>.
    /// </summary>
    public static string Fill(string key, object? value) =>
        Placeholders.Scan(
            Lookup(key),
            name => SharedValues.TryGetValue(name, out var provider) ? provider() : Format(value)
        );

    /// <summary>
    ///     Supplies the text for a <c>{name}</c> placeholder anywhere in the program. The provider
    ///     runs on every substitution; explicit values passed to [T] take precedence over it.
    /// </summary>
    public static void SetSharedValue(string name, Func<string> value) => SharedValues[name] = value;

    /// <summary>
    /// Resolution order: each file of the chain from most specific to least, then English, then the
    /// key.
    /// </summary>
    private static string Lookup(string key)
    {
        foreach (var file in _current.Chain)
        {
            if (file.TryGetValue(key, out var text))
                return text;
        }

        // Returning the key makes a missing string visible in the UI instead of blank.
        return English.Value.TryGetValue(key, out var source) ? source : key;
    }

    // {name}: from the explicit values, else a shared provider, else left alone — so a caller that
    // names neither still gets a placeholder it can see.
    private static string Resolve(string text, IReadOnlyDictionary<string, object?>? values) =>
        Placeholders.Scan(
            text,
            name =>
                values is not null && values.TryGetValue(name, out var value)
                    ? Format(value)
                : SharedValues.TryGetValue(name, out var provider)
                    ? provider()
                : "{" + name + "}"
        );

    /// <summary>
    /// Null becomes an empty string. Numbers and dates are formatted with CurrentCulture, not
    /// CurrentUICulture.
    /// </summary>
    private static string Format(object? value) => Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>Every string in the English source file.</summary>
    public static IReadOnlyDictionary<string, string> SourceStrings => English.Value;

    /// <summary>The source of the language's file, or <c>null</c> if this assembly does not carry one.</summary>
    public static string? ReadFile(string language)
    {
        // Resource names take the form prefix plus code plus ".json", the same shape
        // AvailableLanguages strips.
        using var stream = typeof(Loc).Assembly.GetManifestResourceStream(ResourcePrefix + language + ".json");
        if (stream is null)
            return null;

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>What a language calls itself in its own script, for a picker that shows every choice.</summary>
    public static string NativeName(string language)
    {
        try
        {
            // NativeName can be lowercase for some cultures, so the first letter is raised using
            // that culture's own casing rules.
            var native = CultureInfo.GetCultureInfo(language).NativeName;
            return native.Length == 0
                ? language
                : char.ToUpper(native[0], CultureInfo.GetCultureInfo(language)) + native[1..];
        }
        catch (CultureNotFoundException)
        {
            // An unknown code is shown as the code itself, so the picker still has an entry.
            return language;
        }
    }

    /// <summary>
    /// Returns null only when the resource is absent, which Initialize treats as nothing to add.
    /// </summary>
    private static Dictionary<string, string>? Load(string language) => ReadFile(language) is { } source
        ? TranslationFile.Parse(source).ToDictionary()
        : null;

    /// <summary>
    ///     A selected language together with the ones filling in behind it - a country, then the
    ///     language's family - most specific first; English stays outside the chain as the last
    ///     fallback. A record, so the whole of it changes in the one assignment that is [_current]:
    ///     a reader racing the language picker sees the old set of dictionaries or the new one,
    ///     never a list mid-fill, so no lock is needed.
    /// </summary>
    private sealed record Catalog(
        string Language,
        IReadOnlyList<IReadOnlyDictionary<string, string>> Chain
    );
}

/// <summary>
///     Reads a string's <c>{name}</c> placeholders, passing doubled braces through as single ones
///     and copying any braced text that is not a plain name as written.
/// </summary>
public static class Placeholders
{
    /// <summary>Every simple placeholder the string names, in first-use order, each once.</summary>
    public static IReadOnlyList<string> Names(string text)
    {
        var names = new List<string>();
        // Scan is run only for its callback; the returned text is thrown away, and each name is
        // recorded the first time it appears.
        var _ = Scan(text, name =>
        {
            if (!names.Contains(name, StringComparer.Ordinal))
                names.Add(name);

            return string.Empty;
        });

        return names;
    }

    /// <summary>
    ///     Replaces each <c>{name}</c> with what <paramref name="replace"/> returns for it. Doubled
    ///     braces are written once and never start a placeholder; a braced text with the wrong shape
    ///     is copied as written.
    /// </summary>
    public static string Scan(string text, Func<string, string?> replace)
    {
        // Capacity starts at the input length, since replacements may grow or shrink the result.
        var result = new System.Text.StringBuilder(text.Length);
        for (var index = 0; index < text.Length; index++)
        {
            var character = text[index];
            // A doubled brace collapses to one and is skipped past. "{{a}}" yields "{a}", which is
            // never treated as a placeholder.
            if (character is '{' or '}' && index + 1 < text.Length && text[index + 1] == character)
            {
                result.Append(character);
                index++;
                continue;
            }

            if (character == '{')
            {
                // Uses the first closing brace after the opening one. `close > index + 1` rejects
                // "{}", and a missing brace gives -1, which also fails.
                var close = text.IndexOf('}', index + 1);
                if (close > index + 1 && IsName(text.AsSpan(index + 1, close - index - 1)))
                {
                    // Everything between the braces is the name. A null from replace appends
                    // nothing, so the placeholder disappears.
                    result.Append(replace(text[(index + 1)..close]));
                    index = close;
                    continue;
                }
            }

            // A lone brace, or an opening brace whose content is not a name, is copied as written.
            // Scanning resumes right after it, so the braced text is copied character by
            // character.
            result.Append(character);
        }

        return result.ToString();
    }

    /// <summary>
    /// A name starts with an ASCII letter followed by ASCII letters, digits or underscores.
    /// "user_1" passes, while "1st" and "first-name" fail.
    /// </summary>
    private static bool IsName(ReadOnlySpan<char> name)
    {
        if (name.IsEmpty || !char.IsAsciiLetter(name[0]))
            return false;

        foreach (var character in name)
        {
            if (!char.IsAsciiLetterOrDigit(character) && character != '_')
                return false;
        }

        return true;
    }
}
