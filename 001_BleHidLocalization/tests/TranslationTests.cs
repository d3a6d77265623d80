/*
 * Tests TranslationFile.Parse and TranslationValidator. Parse turns JSON text into ordered
 * strings, notes and problems. Validate compares those strings with the English source and sorts
 * them into accepted strings, errors and warnings. CheckText, IsValidKey, IsValidLanguageCode and
 * SuggestLanguageCode are tested directly.
 */
using BleHid.Localization;

namespace BleHid.Localization.Tests;

public class TranslationFileTests
{
    [Fact]
    public void Parse_keeps_strings_in_order_with_notes_and_reports_bad_keys()
    {
        var file = TranslationFile.Parse("""
            {
              // comments and trailing commas are allowed
              "b.one": "B",
              "@b.one": { "description": "first" },
              "a.two": "A",
              "a.two": "again",
              "c.three": 3,
            }
            """);
        // c.three is dropped because its value is not text. The repeated a.two keeps its first
        // place and its first value, "A".
        Assert.Equal(["b.one", "a.two"], file.Strings.Select(pair => pair.Key));
        Assert.Equal("A", file.ToDictionary()["a.two"]);
        Assert.Equal("first", file.Notes["b.one"]);
        // The duplicate key and the non-string value are both errors, each tied to its key.
        Assert.Equal(["a.two", "c.three"], file.Errors.Select(problem => problem.Key));
        Assert.False(file.IsValid);
    }

    /// <summary>
    /// A missing comma gives a message that starts with the line where the parser stopped. A root
    /// that is not an object gives a whole-file message.
    /// </summary>
    [Theory]
    [InlineData("{\n\"a.b\": \"x\"\n\"c.d\": \"y\"}", "line 3: ")]
    [InlineData("[\"a\"]", "the translations must be one JSON object")]
    public void Parse_of_a_broken_file_gives_one_whole_file_problem(string json, string start)
    {
        var file = TranslationFile.Parse(json);
        var problem = Assert.Single(file.Errors);
        Assert.Null(problem.Key);
        Assert.StartsWith(start, problem.Message);
        Assert.Empty(file.Strings);
    }
}

public class TranslationValidatorTests
{
    /// <summary>
    /// The English reference: a.first and a.fourth carry placeholders, and a.fourth uses {n} twice.
    /// </summary>
    private static readonly Dictionary<string, string> English = new()
    {
        ["a.first"] = "Open {file}",
        ["a.second"] = "Save",
        ["a.third"] = "Close",
        ["a.fourth"] = "{n} of {n}",
    };

    [Fact]
    public void Validate_accepts_good_strings_in_english_order_and_sorts_out_the_rest()
    {
        var file = TranslationFile.Parse("""
            { "a.third": "Schließen", "a.first": "{file} öffnen", "a.second": "Save",
              "old.key": "x", "a.fourth": " " }
            """);
        var report = TranslationValidator.Validate(English, file);
        // Accepted strings follow the English order, not the file's. a.second equals its English
        // text, so it is counted in SameAsEnglish rather than accepted. The unknown old.key and
        // the blank a.fourth become warnings, which leave the report valid.
        Assert.Equal(["a.first", "a.third"], report.Accepted.Keys);
        Assert.Equal(1, report.SameAsEnglish);
        Assert.Equal(["old.key", "a.fourth"], report.Warnings.Select(problem => problem.Key));
        Assert.True(report.IsValid);

        // A renamed placeholder is an error, and that string is not accepted.
        var bad = TranslationValidator.Validate(English, TranslationFile.Parse("""{ "a.first": "{datei} öffnen" }"""));
        Assert.Equal("a.first", Assert.Single(bad.Errors).Key);
        Assert.Empty(bad.Accepted);
        Assert.False(bad.IsValid);
    }

    [Theory]
    [InlineData("{n} von", "must contain {total} exactly as written. ")]
    [InlineData("{n} von {m}", "must contain {total} exactly as written; contains {m}, which is not in the English text. ")]
    [InlineData("{n}\tvon {total}", "contains an invisible control character")]
    [InlineData("{n}\r\nvon {total}", "contains an invisible control character")]
    [InlineData("{n} \u202Evon {total}", "contains a hidden text-direction control character")]
    [InlineData("{n} \u2068von {total}", "contains a hidden text-direction control character")]
    public void CheckText_rejects_changed_placeholders_and_hidden_characters(string text, string start)
    {
        // CheckText returns null for good text and otherwise a message.
        Assert.StartsWith(start, TranslationValidator.CheckText("{n} of {total}", text));
    }

    [Fact]
    public void CheckText_limits_length_to_five_times_english_but_at_least_200()
    {
        // The length limit is the larger of 200 and five times the English length: "Hi" (2
        // characters) gets 200, and 100 characters get 500.
        Assert.Null(TranslationValidator.CheckText("Hi", new string('x', 200)));
        // A line break passes here, where the English text also has one.
        Assert.Null(TranslationValidator.CheckText("line\none", "zwei\nZeilen"));
        Assert.Contains("limit 200", TranslationValidator.CheckText("Hi", new string('x', 201)));
        Assert.Null(TranslationValidator.CheckText(new string('e', 100), new string('x', 500)));
        Assert.Contains("limit 500", TranslationValidator.CheckText(new string('e', 100), new string('x', 501)));
    }

    /// <summary>
    /// A key needs at least two dotted parts, each starting with a lower-case letter; upper case is
    /// allowed later in a part.
    /// </summary>
    [Theory]
    [InlineData("menu.open", true)]
    [InlineData("menu.openFile_2", true)]
    [InlineData("menu", false)]
    [InlineData("Menu.open", false)]
    [InlineData("menu.2open", false)]
    public void IsValidKey_wants_dotted_lower_case_names(string key, bool valid) =>
        Assert.Equal(valid, TranslationValidator.IsValidKey(key));

    /// <summary>
    /// Codes are case-sensitive, joined by hyphens, must name a known culture and must not be
    /// English.
    /// </summary>
    [Theory]
    [InlineData("de", true)]
    [InlineData("zh-Hans-CN", true)]
    [InlineData("es-419", true)]
    [InlineData("DE", false)]
    [InlineData("de_DE", false)]
    [InlineData("en-US", false)]
    [InlineData("xx-XX", false)]
    public void IsValidLanguageCode_wants_a_known_non_english_culture(string code, bool valid) =>
        Assert.Equal(valid, TranslationValidator.IsValidLanguageCode(code));

    /// <summary>
    /// Underscores become hyphens and each part gets its usual case. The result is null when the
    /// rewrite is unchanged or is not a valid code.
    /// </summary>
    [Theory]
    [InlineData("ZH_hans_cn", "zh-Hans-CN")]
    [InlineData("pt_br", "pt-BR")]
    [InlineData("de-DE", null)]
    [InlineData("en_uk", null)]
    [InlineData("zh--CN", null)]
    [InlineData("a-b-c-d", null)]
    public void SuggestLanguageCode_rewrites_only_into_a_valid_different_code(string typed, string? expected) =>
        Assert.Equal(expected, TranslationValidator.SuggestLanguageCode(typed));
}
