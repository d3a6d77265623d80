/*
 * Checks rules the program keeps by calling its classes directly. Settings are written through
 * setters and read back from the same file, with fallbacks for bad values. Lang translation,
 * KeyMap scan codes, PressWatch verdicts as Diagnostics sees them, the first broken link, and what
 * NetworkWatch reads are checked too. Lang is static state, so tests that compare text set English
 * first.
 */
namespace PhoneControl.Tests;

/// <summary>The rules the jobs rest on, through the program's own classes.</summary>
public sealed class RulesTests
{
    [Fact]
    public void SettingsAreReadBackFromTheirFile()
    {
        string file = Path.GetTempFileName();
        try
        {
            // No save call follows the setters, yet a second Settings on the same file reads them
            // back, so each setter writes the file.
            var settings = new Settings(file, _ => { });
            settings.MouseMode = true;
            settings.PointerSpeed = 1.25;
            settings.PictureShape = new Size(1170, 2532);
            settings.SetAutoRestartReceiver(false);
            settings.SetMovedWindow(0x1A2B, 10, 20, 300, 600);
            settings.ProgramLanguage = "uk";

            var again = new Settings(file, _ => { });
            Assert.True(again.MouseMode);
            Assert.Equal(1.25, again.PointerSpeed);
            Assert.Equal(new Size(1170, 2532), again.PictureShape);
            Assert.False(again.AutoRestartChoice);
            Assert.True(again.TryGetMovedWindow(out long window, out int x, out int y, out int width, out int height));
            Assert.Equal((0x1A2BL, 10, 20, 300, 600), (window, x, y, width, height));
            Assert.Equal("uk", Settings.ReadProgramLanguage(file));
            // HideReceiverWindow was never set: it reads true while HideReceiverWindowStored is
            // false, so the true is a default, not a stored value.
            Assert.True(again.HideReceiverWindow);
            Assert.False(again.HideReceiverWindowStored);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void SettingsFallBackOnValuesOutOfRange()
    {
        string file = Path.GetTempFileName();
        try
        {
            // Each line is out of range or malformed: speed 5, width 10, three fields instead of
            // five, upper-case language, a word that is not a boolean. The asserts below show each
            // fallback.
            File.WriteAllLines(file, ["pointer-speed=5", "picture-shape=10x2532", "receiver-window-moved=0,1,2", "program-language=EN", "auto-restart-receiver=maybe"]);
            var settings = new Settings(file, _ => { });
            Assert.Equal(0.6, settings.PointerSpeed);
            Assert.Equal(Size.Empty, settings.PictureShape);
            Assert.False(settings.TryGetMovedWindow(out _, out _, out _, out _, out _));
            Assert.Equal("auto", settings.ProgramLanguage);
            Assert.Null(settings.AutoRestartChoice);

            // Unlike 0,1,2 above, these three fields are accepted: the window id reads as hex, x
            // is 10 and the missing width comes out as 0.
            File.WriteAllLines(file, ["receiver-window-moved=1A2B,10,20"]);
            Assert.True(new Settings(file, _ => { }).TryGetMovedWindow(out _, out int x, out _, out int width, out _));
            Assert.Equal((10, 0), (x, width));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ProgramSpeaksTheChosenLanguage()
    {
        try
        {
            Lang.Init("en");
            Assert.Equal("Network", Lang.T("Сеть"));
            Assert.Equal("5 min", Lang.F("{0} мин", 5));
            // A string with no translation comes back as given.
            Assert.Equal("Нет такой строки", Lang.T("Нет такой строки"));
            Lang.Init("ru");
            Assert.Equal("Сеть", Lang.T("Сеть"));
            Lang.Init("xx");
            // An unknown code leaves the choice at auto.
            Assert.Equal("auto", Lang.Choice);
        }
        finally
        {
            // Lang is shared by all tests, so English is put back.
            Lang.Init("en");
        }
    }

    [Theory]
    [InlineData(1, false, "Escape", 0)]
    [InlineData(59, false, "Home", 0)]      // F1
    [InlineData(71, true, "Home", 0)]       // Home
    [InlineData(71, false, "Key", 95)]      // keypad 7
    [InlineData(0x48, true, "Key", 82)]     // Up
    [InlineData(0x1D, true, "Key", 228)]    // right Control
    [InlineData(0x59, false, "None", 0)]
    [InlineData(200, false, "None", 0)]
    public void KeysMapToTheirUsages(int scanCode, bool extended, string kind, byte usage)
    {
        // The extended flag decides: scan code 71 is Home when extended and keypad 7, usage 95,
        // when not. 0x59 and 200 map to None with usage 0.
        Assert.Equal(kind, KeyMap.Lookup(scanCode, extended, out byte found).ToString());
        Assert.Equal(usage, found);
    }

    [Fact]
    public void PressVerdictsReachTheDiagnostics()
    {
        Lang.Init("en");
        var answered = new PressWatch();
        answered.Pressed(1000);
        answered.Changed(1500);
        // A picture change 500 ms after the press counts as answered.
        Assert.Equal("pointer ok (answered)", Pointer(answered.Get(10000)).Log);

        // Three presses with no new picture for six seconds: the phone does not answer.
        var dead = new PressWatch();
        foreach (long at in new long[] { 1000, 2000, 3000 }) dead.Pressed(at);
        Assert.False(dead.Get(6000).CardDue);
        PressState state = dead.Get(7100);
        // The card is due six seconds after the first unanswered press: at 6000 only 5000 ms have
        // passed, at 7100 already 6100.
        Assert.True(state.CardDue);
        DiagLink pointer = Pointer(state);
        Assert.Equal(("the phone does not respond to taps", "pointer YELLOW (3 presses not answered)"), (pointer.Found, pointer.Log));
        dead.Dismiss();
        Assert.False(dead.Get(7200).CardDue);

        // The picture changed by itself, long after the presses: alive, but not answering.
        var alive = new PressWatch();
        foreach (long at in new long[] { 1000, 2000, 3000 }) alive.Pressed(at);
        alive.Changed(6500);
        // The change at 6500 comes 3500 ms after the last press, so the verdict is a live phone
        // that does not answer, not a dead one.
        Assert.Equal("not visible: turn on AssistiveTouch", Pointer(alive.Get(7100)).Found);
    }

    /// <summary>Item 7 of the diagnostics for the press state, handed on as MainForm hands it.</summary>
    static DiagLink Pointer(PressState presses) =>
        Diagnostics.Judge(AllWell with { Pointer = presses.Verdict, PressesUnanswered = presses.Unanswered }).Links[6];

    /// <summary>
    /// Input where every link is healthy; each test changes one field with a with expression.
    /// Links[6] in Pointer is item 7.
    /// </summary>
    static readonly DiagInput AllWell = new(true, 60, new NetworkFacts("cable", "eth0", 1, 0), 2, "ok", 0, 0, false, false, true, 0,
        false, false, false, false, true, false, "", "iPhone", false, PointerVerdict.Answered, 0);

    [Fact]
    public void DiagnosticsNameTheFirstBrokenLink()
    {
        Lang.Init("en");
        Assert.Equal(0, Diagnostics.Judge(AllWell).MainCause);
        // Items are checked in order and MainCause is the first broken one: 0 when none, 1 when
        // the receiver is down, 2 without a network.
        Assert.Equal(1, Diagnostics.Judge(AllWell with { ReceiverRuns = false }).MainCause);
        Assert.Equal(2, Diagnostics.Judge(AllWell with { Network = new NetworkFacts("none", null, 1, 0) }).MainCause);
        DiagResult noPhone = Diagnostics.Judge(AllWell with { Connections = 0, State = "no-stream", PictureShown = false });
        Assert.Equal(3, noPhone.MainCause);
        Assert.Contains("main cause 3", noPhone.LogLine);
        // Failing links after the main cause, here items 4 and 5, point back to it instead of
        // giving their own advice.
        Assert.All(noPhone.Links.Skip(3).Take(2).Where(link => !link.Ok), link => Assert.Equal("Fix item 3 first.", link.Do));
    }

    [Fact]
    public void NetworkWatchReadsTheComputersConnection()
    {
        var lines = new List<string>();
        var watch = new NetworkWatch(lines.Add);
        NetworkFacts facts = watch.ReadNow();
        Assert.Contains(facts.Kind, new[] { "cable", "wifi", "none" });
        // Listening counts the receiver's open ports only while it runs.
        Assert.Equal(UxPlay.IsRunning() ? UxPlay.CountListeningPorts() : 0, facts.Listening);
        Assert.Same(facts, watch.Latest);
        watch.Refresh();
        Thread.Sleep(200);
        Assert.Same(facts, watch.Latest);
        Assert.Empty(lines);
    }
}
