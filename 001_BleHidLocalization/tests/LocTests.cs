/*
 * Tests for the static Loc service and the Placeholders helper. Every Loc test reads the same
 * static language state, so a test that switches away from English switches back afterwards. The
 * Placeholders test shows which brace shapes count as placeholders.
 */
using BleHid.Localization;

namespace BleHid.Localization.Tests;

// Loc is static: its tests share one class so they never run side by side.
public class LocTests
{
    [Fact]
    public void Initialize_serves_the_translation_with_placeholders_and_english_underneath()
    {
        Assert.Equal(["de", "en"], Loc.AvailableLanguages);
        // A regional code such as de-AT is served by its bundled base language, de.
        Loc.Initialize("de-AT");
        try
        {
            Assert.Equal("de", Loc.Language);
            Assert.Equal("iPhone über hci0 verbunden", Loc.T("status.connected", ("device", "iPhone"), ("adapter", "hci0")));
            Assert.Equal("BleHid", Loc.T("app.title"));
            // An unknown key comes back as the key itself.
            Assert.Equal("no.such", Loc.T("no.such"));
        }
        finally
        {
            // Restores English so that later tests see the default language.
            Loc.Initialize("en");
        }
    }

    [Theory]
    [InlineData("en-GB")]
    [InlineData("fr")]
    [InlineData("not a culture")]
    public void Initialize_without_a_bundled_language_serves_english(string preferred)
    {
        Loc.Initialize(preferred);
        Assert.Equal("en", Loc.Language);
        Assert.Equal("Advertising as {name}", Loc.T("status.advertising"));
    }

    [Fact]
    public void Explicit_values_win_over_shared_ones_and_unknown_placeholders_stay()
    {
        Loc.Initialize("en");
        // A shared value is a callback that fills any placeholder the call does not name itself.
        Loc.SetSharedValue("adapter", () => "shared");
        Assert.Equal("Phone connected through shared", Loc.T("status.connected", ("device", "Phone")));
        Assert.Equal("Phone connected through hci1", Loc.T("status.connected", ("device", "Phone"), ("adapter", "hci1")));
        Assert.Equal("x connected through shared", Loc.Fill("status.connected", "x"));
        Assert.Equal("{count} keys sent", Loc.T("keys.sent"));
    }

    [Fact]
    public void Placeholders_pass_doubled_braces_and_copy_wrong_shapes()
    {
        // Doubled braces become single braces. Names that are empty, start with a digit, hold a
        // hyphen or are never closed are copied unchanged.
        Assert.Equal("{a} {1st} {} {x-y} [b] {", Placeholders.Scan("{{a}} {1st} {} {x-y} {b} {", name => $"[{name}]"));
        // Each name appears once, in the order first seen; escaped names are skipped.
        Assert.Equal(["b", "a"], Placeholders.Names("{b}{a}{b}{{c}}"));
    }
}
