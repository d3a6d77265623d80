/*
 * Runs the program's jobs end to end, with the person's input sent through xdotool and X11 calls.
 * All tests share one App through IClassFixture, so one program runs for the whole class, and
 * tests run one at a time. Each test reads reports from its own cursor, first skipping what is
 * already in the file. A test that switches a setting switches it back in finally, so the next
 * test finds the defaults. A test that drops the receiver window or phone connection waits until
 * they are back.
 */
using System.Diagnostics;
using System.Net.Http;

namespace PhoneControl.Tests;

/// <summary>The jobs of a running PhoneControl, driven as its user drives it.</summary>
public sealed class ProgramTests(App app) : IClassFixture<App>
{
    [Fact]
    public void StatusAnswersThisComputerOnly()
    {
        (int code, string body) = app.Get("127.0.0.1");
        Assert.Equal(200, code);
        Assert.Contains("\"version\":\"3.3\"", body);
        Assert.Equal(200, app.Get("localhost").Code);
        Assert.Equal(403, app.Get("phone.example").Code);
        Assert.Equal(403, app.Get("127.0.0.1", origin: "http://phone.example").Code);
        Assert.Equal(403, app.Get("127.0.0.1", method: HttpMethod.Post).Code);
    }

    [Fact]
    public void ReceiverPictureIsGrabbed()
    {
        var screen = app.Status()!.Value.GetProperty("screen");
        Assert.Equal("ok", screen.GetProperty("state").GetString());
        Assert.True(screen.GetProperty("uxPlayRunning").GetBoolean());
        Assert.True(app.Ui.GetProperty("picture").GetProperty("shown").GetBoolean());
        // Frames may not be counted yet, so a positive fps is waited for, up to 10 s.
        App.WaitFor(() => app.Status()!.Value.GetProperty("screen").GetProperty("fps").GetDouble() > 0);
    }

    [Fact]
    public void KeysTypedAfterATapGoToThePhoneUntilEscape()
    {
        int seen = 0;
        app.ReportsSince(ref seen);
        // A tap on the picture takes the keyboard.
        app.ClickAt(app.PictureMiddle);
        App.WaitFor(() => app.Ui.GetProperty("keyboardCaptured").GetBoolean());
        App.Xdotool("type", "Hi 5");
        App.Xdotool("key", "BackSpace", "Up", "Return");
        // The all-zero report between keys is dropped. The first 17 characters keep the report
        // name and its first three bytes.
        string[] keys = app.ReportsSince(ref seen).Where(r => r.StartsWith("keyboard") && r != "keyboard 00 00 00 00 00 00 00 00").ToArray();
        // Shift+H, i, Space, 5, BackSpace, Up, Enter.
        Assert.Equal(new[] { "keyboard 02 00 00", "keyboard 02 00 0B", "keyboard 00 00 0B", "keyboard 00 00 0C", "keyboard 00 00 2C", "keyboard 00 00 22",
                             "keyboard 00 00 2A", "keyboard 00 00 52", "keyboard 00 00 28" }, keys.Select(k => k.Substring(0, 17)));

        App.Xdotool("key", "Escape");
        App.WaitFor(() => !app.Ui.GetProperty("keyboardCaptured").GetBoolean());
        // Once Escape has given the keyboard back, typing must send no keyboard report at all.
        App.Xdotool("type", "x");
        Assert.DoesNotContain(app.ReportsSince(ref seen), r => r.StartsWith("keyboard"));
    }

    [Fact]
    public void TapScrollAndHomeReachThePhone()
    {
        int seen = 0;
        app.ReportsSince(ref seen);
        app.ClickAt(app.PictureMiddle);
        // X button 5 is the wheel turned down, which must yield a mouse report.
        App.Xdotool("click", "5");
        app.Click("home");
        // The tap also took the keyboard, as in the test above, so Escape gives it back for the
        // tests that follow.
        App.Xdotool("key", "Escape");
        string[] reports = app.ReportsSince(ref seen);
        // Down and up at the middle of the picture, in the phone's 0..32767 coordinates.
        Assert.Contains(reports, r => r.StartsWith("absolute 01 ") && Math.Abs(int.Parse(r.Substring(15, 2) + r.Substring(12, 2), System.Globalization.NumberStyles.HexNumber) - 16384) < 400);
        Assert.Contains(reports, r => r.StartsWith("mouse "));
        Assert.Contains("consumer 04", reports);
        // The last consumer report must be "consumer 00", so no such press stays held after the
        // home click.
        Assert.Equal("consumer 00", reports.Last(r => r.StartsWith("consumer")));
    }

    [Fact]
    public void MouseModeKeepsTheMouseUntilEscape()
    {
        // The "mode" control switches to mouse mode. The finally block clicks it again to switch
        // back.
        app.Click("mode");
        try
        {
            Assert.Equal("mouse", app.Ui.GetProperty("mode").GetString());
            int seen = 0;
            app.ReportsSince(ref seen);
            app.ClickAt(app.PictureMiddle);
            App.WaitFor(() => app.Ui.GetProperty("mouseCaptured").GetBoolean());
            Thread.Sleep(1000);
            var mouse = app.Ui.GetProperty("mouse");
            Assert.True(mouse.GetProperty("taken").GetBoolean());
            // While the mouse is taken, it is clipped to the picture's rectangle on the screen.
            Assert.Equal(app.Picture, App.Numbers(mouse.GetProperty("clip")));
            // Drops the reports sent while the mouse was taken, so only the move and clicks are
            // checked.
            app.ReportsSince(ref seen);
            App.Xdotool("mousemove_relative", "30", "0");
            App.Xdotool("click", "1");
            App.Xdotool("click", "4");
            string[] reports = app.ReportsSince(ref seen);
            // 30 pixels at the speed of 0.6 are 18 steps to the right.
            Assert.Contains("mouse 00 12 00 00", reports);
            Assert.Contains(reports, r => r.StartsWith("absolute 01 "));
            // X button 4, the wheel turned up, must yield this report.
            Assert.Contains("mouse 00 00 00 01", reports);
            App.Xdotool("key", "Escape");
            App.WaitFor(() => !app.Ui.GetProperty("mouseCaptured").GetBoolean());
        }
        finally
        {
            app.Click("mode");
        }
    }

    [Fact]
    public void ReceiverWindowIsKeptBehindThePictureAndPutBack()
    {
        nint receiver = NativeX11.Find(null, "AirPlay Video Stream");
        var hiding = app.Ui.GetProperty("receiverWindow");
        // The status must mark the receiver's video window as proved. Its place must equal the
        // picture's rectangle on the screen.
        Assert.True(hiding.GetProperty("proved").GetBoolean());
        int[] saved = App.Numbers(hiding.GetProperty("savedPlace"));
        Assert.Equal(app.Picture, Place(receiver));
        Assert.Contains("[rwin ] the taskbar button of the receiver's video window was removed: the shell accepted the request", app.Log());

        // Clicking "receiver-window" puts the window back at its saved place. The second click in
        // finally hides it again. The final wait lets later tests find it proved.
        app.Click("receiver-window");
        try
        {
            App.WaitFor(() => Place(receiver).SequenceEqual(saved));
            Assert.False(app.Ui.GetProperty("receiverWindow").GetProperty("hidden").GetBoolean());
        }
        finally
        {
            app.Click("receiver-window");
        }
        App.WaitFor(() => app.Ui.GetProperty("receiverWindow").GetProperty("proved").GetBoolean());
    }

    [Fact]
    public void PhoneKeyboardLanguageFollowsTheKeyboardLayout()
    {
        // Two layouts give the keyboard two groups, so group 1 can be locked.
        Process.Start("setxkbmap", "-layout us,ru")!.WaitForExit();
        app.Click("follow-language");
        try
        {
            var language = app.Ui.GetProperty("language");
            Assert.True(language.GetProperty("followsWindows").GetBoolean());
            int sent = language.GetProperty("sent").GetInt32();
            string? layout = language.GetProperty("windowsLayout").GetString();
            int seen = 0;
            app.ReportsSince(ref seen);
            // The pause lets the program register the present layout before the switch.
            Thread.Sleep(600);
            // As a desktop's layout switcher does it, with the window in front and in use.
            LockGroup(1);
            App.WaitFor(() => app.Ui.GetProperty("language").GetProperty("sent").GetInt32() == sent + 1);
            // A second second passes, so a repeated send would raise the count past sent + 1.
            Thread.Sleep(1000);
            language = app.Ui.GetProperty("language");
            Assert.Equal(sent + 1, language.GetProperty("sent").GetInt32());
            Assert.NotEqual(layout, language.GetProperty("windowsLayout").GetString());
            Assert.True(language.GetProperty("inStep").GetBoolean());
            // Control+Space, once.
            Assert.Single(app.ReportsSince(ref seen), r => r.StartsWith("keyboard 01 00 2C"));
        }
        finally
        {
            app.Click("follow-language");
            // Group 0 and the single "us" layout put the keyboard back as later tests expect.
            LockGroup(0);
            Process.Start("setxkbmap", "-layout us")!.WaitForExit();
        }
    }

    static void LockGroup(uint group)
    {
        // A null name opens the display named by DISPLAY, the one the program runs in.
        nint display = XOpenDisplay(0);
        XkbLockGroup(display, 0x100 /* XkbUseCoreKbd */, group);
        XCloseDisplay(display);
    }

    [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern nint XOpenDisplay(nint name);
    [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern bool XkbLockGroup(nint display, uint device, uint group);
    [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XCloseDisplay(nint display);

    [Fact]
    public void RestartedReceiverIsStillGrabbedBehindTheWindow()
    {
        // While the picture is alive, the button asks for a second press.
        app.Click("restart-uxplay");
        if (!app.Log().Contains("[uxplay] restart asked from the page")) app.Click("restart-uxplay");
        // A restart can take long, so up to 30 s are allowed for the new show to arrive.
        App.WaitFor(() => app.Log().Contains("a picture of a new show arrived after the receiver's restart"), 30);
        App.WaitFor(() => app.Ui.GetProperty("receiverWindow").GetProperty("proved").GetBoolean());
        int version = app.Ui.GetProperty("picture").GetProperty("version").GetInt32();
        // At least three picture versions past the one read show that frames keep coming after the
        // restart.
        App.WaitFor(() => app.Ui.GetProperty("picture").GetProperty("version").GetInt32() >= version + 3);
        Assert.True(app.Ui.GetProperty("receiverWindow").GetProperty("hidden").GetBoolean());
        // The phone is back and no card stands over the picture, as the next test finds it.
        App.WaitFor(() => app.Status()!.Value.GetProperty("screen").GetProperty("connections").GetInt32() == 2
                          && app.Ui.GetProperty("card").ValueKind == System.Text.Json.JsonValueKind.Null, 20);
    }

    static int[] Place(nint window)
    {
        Native.GetWindowRect(window, out Native.RECT rect);
        // Turns the rectangle's edges into x, y, width, height. Left 10 and Right 410 give width
        // 400.
        return [rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top];
    }

    [Fact]
    public void SecondStartBringsTheRunningWindowBack()
    {
        int[] picture = app.Picture;
        // The window is found by its title and minimized, so the test can check that a second
        // start brings it back.
        App.Xdotool("search", "--name", "Tapnaut iPhone", "windowminimize");
        App.WaitFor(() => app.Ui.GetProperty("window").GetProperty("state").GetString() == "minimized");
        using Process second = App.Run("--service-port=8799", app.Reports);
        Assert.True(second.WaitForExit(20000));
        Assert.Equal(0, second.ExitCode);
        Assert.Contains("[start] started a second time: the window that is already open was brought to the front", app.Log());
        // The first copy's window must be active again, with the picture at its former place.
        App.WaitFor(() => app.Ui.GetProperty("window").GetProperty("active").GetBoolean()
                          && app.Picture.SequenceEqual(picture));
    }

    [Fact]
    public void SecondStartTellsWhenTheRunningCopyDoesNotAnswer()
    {
        // The pid is read from this run's log. SIGSTOP then freezes the first copy, so it cannot
        // answer.
        int running = ProcessOf(app);
        Signal("STOP", running);
        try
        {
            using Process second = App.Run("--service-port=8799", app.Reports);
            // Eight seconds of asking, then a message box that the person closes.
            Assert.False(second.WaitForExit(7000));
            App.WaitFor(() =>
            {
                // Until the second copy exits, its message box is found by its exact title,
                // brought forward, and closed with Return.
                App.Xdotool("search", "--name", "^Galvinex iPhone$", "windowactivate", "--sync", "key", "Return");
                return second.WaitForExit(1000);
            }, 15);
            Assert.Equal(1, second.ExitCode);
        }
        finally
        {
            // SIGCONT lets the fixture's program run again for the tests that follow.
            Signal("CONT", running);
        }
    }

    /// <summary>
    /// The pid comes from the first "started (pid N" in the log written since this App started.
    /// </summary>
    static int ProcessOf(App app) => int.Parse(System.Text.RegularExpressions.Regex.Match(app.Log(), @"started \(pid (\d+)").Groups[1].Value);

    static void Signal(string signal, int process) => Process.Start("kill", $"-{signal} {process}")!.WaitForExit();
}
