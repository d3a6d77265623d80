/*
 * Runs a background loop that, about once a second, asks whether uxplay.exe runs and how many
 * phone connections it holds, notes when a video stream began and whether the picture has frozen
 * since, and hands these readings to the restart watchdog. On every pass it also finds the largest
 * visible uxplay.exe window that looks like the mirror and prints it, or copies the screen under
 * it, into a working bitmap. It then trims the black border, hashes sampled pixels, and copies the
 * cropped area into a shared picture under a lock when it changed. Other threads read that picture
 * through UsePicture, its version and size without locking, and everything else through GetStatus.
 * AddViewer and RemoveViewer set how fast the loop runs, Start must be called before anything is
 * captured, and Dispose stops the thread.
 */
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace PhoneControl;

/// <summary>How the picture is doing, as the phone needs to know it.</summary>
public sealed record ScreenStatus(
    string State, int Width, int Height, double Fps,
    // The picture is printed from the receiver's window. When that stays black,
    // "screen" copies the screen instead, which must then be left uncovered.
    string Mode, bool UxPlayRunning, int Connections, int StaleSeconds,
    // "UxPlayRunning" only says that uxplay.exe exists. "Stuck" says that the
    // receiver has stopped painting even though a phone is streaming.
    bool Stuck);

/// <summary>
/// It finds the receiver's mirror window and copies its picture on its own thread,
/// says what it sees and whether the receiver seems stuck.
/// </summary>
public sealed class ScreenGrabber : IDisposable
{
    // With somebody watching, the window is copied around 15 times per second.
    const int ActivePeriodMs = 66;

    // Without anybody: the window's picture is copied once per second, so leaving
    // the phone mirroring costs little. It goes back to ActivePeriodMs when a phone
    // comes for the picture.
    const int IdlePeriodMs = 1000;

    // A pixel whose colour channels all stay at or below this counts as black.
    const int BlackThreshold = 16;

    // How long the picture can stay unchanged after a mirroring session began
    // before the receiver is said to be stuck.
    const int StuckAfterMs = 20000;
    /// <summary>
    /// A change of the picture up to 3 s before the stream began still counts as a change: with a
    /// stream started at tick 100000, a last change at 98000 keeps it from being stuck, one at
    /// 96000 does not.
    /// </summary>
    const int SessionGraceMs = 3000;

    /// <summary>
    /// Cancelled by Dispose; the loop checks its token on every pass and during every sleep slice
    /// of the wait.
    /// </summary>
    readonly CancellationTokenSource _stop = new();
    readonly Action<string> _log;
    readonly AutoRestart _autoRestart;
    /// <summary>
    /// Optional; it is told about every window found, every pass without a window and every grab's
    /// outcome.
    /// </summary>
    readonly ReceiverWindow _receiverWindow;
    /// <summary>
    /// Only set by Start; Dispose reaches it through ?., so disposing before Start just cancels.
    /// </summary>
    Thread _thread = null!;

    // The picture of the phone: a cropped copy of the mirror window.
    // _pictureVersion goes up with every copy.
    readonly object _pictureGate = new();
    /// <summary>
    /// Replaced and written only under _pictureGate, so callers must use it inside UsePicture and
    /// not keep it afterwards.
    /// </summary>
    Bitmap? _picture;
    long _pictureVersion;
    /// <summary>
    /// Cleared when no mirror window is found, so UsePicture returns false although the last
    /// _picture still exists.
    /// </summary>
    volatile bool _hasPicture;

    // _viewers: how many are looking right now. _uxPlayRunning: refreshed every second.
    int _viewers;
    volatile bool _uxPlayRunning;
    /// <summary>
    /// Worked out in the once-a-second connection check, and logged only when it flips.
    /// </summary>
    volatile bool _stuck;
    /// <summary>
    /// One of "no-window", "minimized", "no-stream", "no-video", "black" or "ok", set by SetState
    /// on each pass.
    /// </summary>
    volatile string _state = "no-window";

    // "window" or "screen", whichever the copy is done with.
    volatile string _mode = "window";

    /// <summary>
    /// The size of the last crop reported by SetState, 0 by 0 while there is no window or it is
    /// minimized.
    /// </summary>
    int _width, _height;
    /// <summary>
    /// Changed frames per second over about 2 s, not the number of grabs.
    /// </summary>
    double _fps;
    /// <summary>
    /// Starts at -1 so the first count, even 0, differs and gets logged; GetStatus clamps it to 0.
    /// </summary>
    volatile int _connections = -1;

    // When the picture last changed.
    long _lastChange = Environment.TickCount64;

    // The size of _picture, readable without locking _pictureGate.
    int _pictureWidth, _pictureHeight;
    /// <summary>
    /// Used only by the quick check that runs during the loop's wait, not by the full window
    /// search.
    /// </summary>
    const string VideoWindowTitle = "AirPlay Video Stream";
    static readonly string[] VideoWindowClasses = ["GstD3D12Hwnd", "GstD3D11Hwnd"];

    /// <summary>
    /// Both helpers are optional: every use goes through ?., so the grabber also works without
    /// them.
    /// </summary>
    internal ScreenGrabber(Action<string> log, AutoRestart? autoRestart = null, ReceiverWindow? receiverWindow = null)
    {
        _log = log;
        _autoRestart = autoRestart;
        _receiverWindow = receiverWindow;
    }

    /// <summary>
    /// Interlocked.Read keeps the 64-bit read whole on 32-bit processes too.
    /// </summary>
    public long PictureVersion => Interlocked.Read(ref _pictureVersion);
    public long LastChangeTick => Interlocked.Read(ref _lastChange);
    public bool HasPicture => _hasPicture;
    public Size PictureSize => new(Volatile.Read(ref _pictureWidth), Volatile.Read(ref _pictureHeight));

    /// <summary>
    /// Executes the action with the current picture, without the picture thread
    /// being able to throw it away in between. False if there is not one yet.
    /// </summary>
    public bool UsePicture(Action<Bitmap> use)
    {
        // The lock is held while the callback runs, so KeepPicture on the loop thread waits until
        // it returns; a slow callback holds up capture.
        lock (_pictureGate)
        {
            if (_picture == null || !_hasPicture) return false;
            use(_picture);
            return true;
        }
    }

    /// <summary>
    /// StaleSeconds is computed at call time from the last change, so it keeps growing while the
    /// loop sees no new frame.
    /// </summary>
    public ScreenStatus GetStatus()
        => new(_state, Volatile.Read(ref _width), Volatile.Read(ref _height),
               Math.Round(Volatile.Read(ref _fps), 1), _mode, _uxPlayRunning,
               Math.Max(0, _connections),
               (int)((Environment.TickCount64 - Interlocked.Read(ref _lastChange)) / 1000),
               _stuck);

    /// <summary>
    /// A phone asked for the picture. While somebody is looking, the window is
    /// copied every ActivePeriodMs; when nobody is, once per second.
    /// </summary>
    public void AddViewer() => Interlocked.Increment(ref _viewers);

    /// <summary>A phone stopped taking the picture.</summary>
    public void RemoveViewer() => Interlocked.Decrement(ref _viewers);

    /// <summary>
    /// The thread is a background thread, so it does not keep the process alive on exit.
    /// </summary>
    public void Start()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "PhoneControl screen grabber" };
        _thread.Start();
    }

    /// <summary>
    /// All the locals below belong to this thread alone; only the fields are shared with readers.
    /// </summary>
    void Loop()
    {
        var token = _stop.Token;
        var clock = Stopwatch.StartNew();
        IntPtr window = IntPtr.Zero;
        Bitmap? bitmap = null;
        var content = Rectangle.Empty;
        // Since a new picture is also copied when none is kept yet, the first frame is stored
        // whatever its hash.
        ulong lastHash = 0;

        // Far enough in the past that the first pass checks the connections at once.
        const long Never = -10_000;
        // With the stopwatch at 0 on the first pass, 0 - (-10000) is at least 1000, so the check
        // runs at once.
        long lastConnectionCheck = Never;

        // Consecutive grabs with no non-black content; every 30th one switches the capture source.
        int blackStreak = 0;
        bool viaScreen = false;
        int changedFrames = 0;
        long fpsTick = 0;
        string? reported = null;

        // Counts connection checks, about one per second, with fewer than two connections; it goes
        // back to 0 as soon as the video channel is open.
        int checksWithoutVideo = 0;
        // Set when the quick check sees the video window during a wait; if the next full search
        // still finds nothing, quick checks pause for 2 s.
        bool sessionStarted = false;
        long sessionStartedAt = 0;
        // Whether the "not changed for 5 s" line was logged; it clears only below 2 s, so a
        // picture hovering around 5 s is not logged over and over.
        bool watching = false;
        long nextWindowScan = 0;

        while (!token.IsCancellationRequested)
        {
            long now = clock.ElapsedMilliseconds;
            // Read once per pass, so the wait below can tell when the first viewer arrives.
            bool hasViewers = Volatile.Read(ref _viewers) > 0;
            int waitMs = hasViewers ? ActivePeriodMs : IdlePeriodMs;

            // Any exception drops the window handle so the next pass searches again; the same
            // message is logged only once in a row.
            try
            {
                // Whether the receiver is up, and how many phones are connected to
                // it: uxplay.exe is here with an idle receiver too.
                if (now - lastConnectionCheck >= 1000)
                {
                    _uxPlayRunning = UxPlay.IsRunning();

                    // One connection means a phone is connected; from two on, its
                    // video channel is open.
                    int connections = _uxPlayRunning ? UxPlay.CountPhoneConnections() : 0;
                    // Logged only when the count differs from the last check.
                    if (connections != _connections)
                        _log(connections switch
                        {
                            1 => $"[screen] UxPlay connections with the phone: {connections} (connected, no video channel)",
                            0 => $"[screen] UxPlay connections with the phone: {connections} (no phone is mirroring)",
                            _ => $"[screen] UxPlay connections with the phone: {connections} (video channel open)",
                        });

                    // Environment.TickCount64, not the stopwatch, because it is compared with
                    // _lastChange, which uses the same clock.
                    long tick = Environment.TickCount64;
                    // Counts of 1, 2, 2 set the start at the first 2 and keep it; a drop below 2
                    // clears it, and the next 2 starts a new session.
                    if (connections < 2) sessionStartedAt = 0;                  // no stream
                    else if (_connections < 2) sessionStartedAt = tick;         // a stream began

                    _connections = connections;
                    // With counts 0, 1, 1, 2 this gives 1, 2, 3, then 0.
                    checksWithoutVideo = connections >= 2 ? 0 : checksWithoutVideo + 1;
                    lastConnectionCheck = now;

                    // Stuck needs an open stream, state "ok" from the last pass, 20 s since the
                    // stream began and no change since 3 s before it: a stream started at T, last
                    // changed at T-5 s, is stuck at T+20 s.
                    bool nowStuck = sessionStartedAt != 0
                        && _state == "ok"
                        && tick - sessionStartedAt >= StuckAfterMs
                        && Interlocked.Read(ref _lastChange) < sessionStartedAt - SessionGraceMs;
                    if (nowStuck != _stuck)
                    {
                        _stuck = nowStuck;
                        _log(nowStuck
                            ? $"[screen] no new picture since this mirroring session began {(tick - sessionStartedAt) / 1000} s ago: the receiver seems stuck"
                            : "[screen] the receiver no longer seems stuck");
                    }

                    // Says when the picture stops changing and when it changes again.
                    long unchanged = Environment.TickCount64 - Interlocked.Read(ref _lastChange);
                    // Hysteresis between 2 s and 5 s keeps the two messages from alternating.
                    if (!watching && unchanged >= 5000)
                    {
                        watching = true;
                        _log($"[screen] the picture has not changed for 5 s (connections with the phone: {connections})");
                    }
                    else if (watching && unchanged < 2000)
                    {
                        watching = false;
                        _log("[screen] the picture is changing again");
                    }

                    // The watchdog gets these readings once per check; _state here is still the
                    // one set on the previous pass.
                    _autoRestart?.Observe(connections, _state, _uxPlayRunning, unchanged);
                }

                // Three checks in a row without a video channel and no change for
                // 3 s: the state says why there is no picture, and copying slows down.
                string? secondGuess = checksWithoutVideo >= 3 && Environment.TickCount64 - Interlocked.Read(ref _lastChange) >= 3000
                    ? (_connections == 0 ? "no-stream" : "no-video") : null;
                // Even with viewers the loop then waits at least 250 ms, about four grabs per
                // second.
                if (secondGuess != null) waitMs = Math.Max(waitMs, 250);

                // The receiver may open its window only once it has seen a phone
                // (and it closes it afterwards), so it is searched for again.
                if (window == IntPtr.Zero || !Native.IsWindow(window) || !Native.IsWindowVisible(window))
                {
                    // A new window may differ in size and in how it paints, so crop, black streak
                    // and source start over, with printing first.
                    window = FindMirrorWindow();
                    content = Rectangle.Empty;
                    blackStreak = 0;
                    viaScreen = false;

                    if (window != IntPtr.Zero)
                    {
                        _log($"[screen] mirror window found: 0x{window.ToInt64():X}");
                        _receiverWindow?.Found(window);
                    }
                    else if (sessionStarted) nextWindowScan = now + 2000;

                    // Cleared on every search, found or not, so one sighting triggers at most one
                    // delayed rescan.
                    sessionStarted = false;
                }

                if (window == IntPtr.Zero)
                {
                    SetState("no-window", 0, 0);
                    _hasPicture = false;
                    _receiverWindow?.NoWindow();
                    // With no window, the search runs at least every 500 ms, even with nobody
                    // watching.
                    waitMs = Math.Min(waitMs, 500);
                }
                else if (Native.IsIconic(window))
                {
                    // It paints nothing.
                    SetState("minimized", 0, 0);
                    // Waits at most 500 ms, so a window that is restored is picked up soon even
                    // without viewers.
                    waitMs = Math.Min(waitMs, 500);
                }
                else if (Native.GetClientRect(window, out var client) && client.Right >= 32 && client.Bottom >= 32)
                {
                    // Client coordinates start at 0,0, so Right and Bottom are the width and
                    // height; anything under 32 pixels falls through to "no-window".
                    int width = client.Right, height = client.Bottom;
                    // The working bitmap is reused and only rebuilt when the size changes; the
                    // crop is reset because the old rectangle may no longer fit. A window that was
                    // only resized shows no new picture.
                    bool resized = bitmap != null && (bitmap.Width != width || bitmap.Height != height);
                    if (bitmap == null || resized)
                    {
                        bitmap?.Dispose();
                        bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                        content = Rectangle.Empty;
                    }
                    // While the receiver's window is hidden, the screen would show
                    // what covers it, so only the window itself is printed.
                    bool hidden = _receiverWindow is { IsHidden: true };
                    // Copying the screen is used only when the source was switched to it and the
                    // window is not hidden.
                    bool grabbed = Grab(window, bitmap, viaScreen && !hidden);

                    Rectangle found;
                    ulong hash;
                    // In Format32bppRgb each pixel is 4 bytes, blue, green, red and an unused
                    // byte; FindContent and SampleHash rely on that layout.
                    var pixels = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    try
                    {
                        found = FindContent(pixels.Scan0, pixels.Stride, width, height);
                        hash = SampleHash(pixels.Scan0, pixels.Stride, width, height);
                    }
                    finally
                    {
                        bitmap.UnlockBits(pixels);
                    }

                    if (found.IsEmpty)
                    {
                        blackStreak += 1;

                        // The window's print is not always valid: after every 30
                        // black frames the other source is tried, as long as the
                        // window is not hidden.
                        if (blackStreak % 30 == 0 && !hidden)
                        {
                            // The 30th black frame switches to the screen, the 60th back to the
                            // window; if the window is hidden at a multiple of 30, the switch
                            // waits for the next one.
                            viaScreen = !viaScreen;
                            _mode = viaScreen ? "screen" : "window";
                            _log($"[screen] {blackStreak} black frames in a row; " +
                                 $"trying {(viaScreen ? "the screen" : "the window")}");
                        }
                    }
                    else
                    {
                        blackStreak = 0;
                        // The crop only grows: content at top 40 and bottom 540, then at top 20
                        // and bottom 520, gives top 20 and bottom 540; it shrinks only when the
                        // window or its size changes.
                        content = content.IsEmpty ? found : Rectangle.Union(content, found);
                    }

                    // Until any content has been seen, the whole client area is used.
                    var crop = content.IsEmpty ? new Rectangle(0, 0, width, height) : content;
                    // The no-stream or no-video guess outranks "black", which needs 30 black grabs
                    // in a row; otherwise the state is "ok".
                    SetState(secondGuess ?? (blackStreak >= 30 ? "black" : "ok"), crop.Width, crop.Height);

                    // The hash covers the whole bitmap, so a change outside the crop also counts
                    // as a new picture.
                    bool changed = hash != lastHash && !resized;
                    if (changed)
                    {
                        Interlocked.Exchange(ref _lastChange, Environment.TickCount64);
                        // Only changed frames are counted, so _fps reports how often the picture
                        // changes.
                        changedFrames += 1;
                    }

                    // Also copied when there is no picture yet or the crop changed size.
                    if (changed || !_hasPicture || PictureSizeIsNot(crop.Size))
                    {
                        // lastHash moves only when a copy is kept, so a frame that changed is
                        // never skipped.
                        KeepPicture(bitmap, crop);
                        lastHash = hash;
                    }

                    _receiverWindow?.Observe(window, grabbed, found.IsEmpty, changed);
                }
                else
                {
                    // GetClientRect failed or the window is too small; _hasPicture stays as it
                    // was, so the last picture is still served.
                    SetState("no-window", 0, 0);
                }
                // Clearing it after a good pass lets the same error be logged again if it comes
                // back.
                reported = null;
            }
            catch (Exception ex)
            {
                if (ex.Message != reported) _log("[screen] " + ex.Message);
                reported = ex.Message;
                // The window is searched for again on the next pass.
                window = IntPtr.Zero;
            }

            long current = clock.ElapsedMilliseconds;
            // Every 2 s: 30 changed frames over 2000 ms give 15.0.
            if (current - fpsTick >= 2000)
            {
                Volatile.Write(ref _fps, changedFrames * 1000.0 / (current - fpsTick));
                fpsTick = current;
                changedFrames = 0;
            }

            // While somebody is looking but no window is found yet, the video window
            // is looked for during the wait, so a new session is picked up quickly.
            bool watchForWindow = window == IntPtr.Zero && hasViewers && _uxPlayRunning;

            // The deadline is counted from the start of the pass, so grabbing time counts toward
            // the period: a 20 ms pass with 66 ms sleeps about 46 ms.
            long until = now + waitMs;
            while (!token.IsCancellationRequested)
            {
                long remaining = until - clock.ElapsedMilliseconds;

                // When the first viewer arrives, the wait is cut short.
                if (remaining <= 0 || (!hasViewers && Volatile.Read(ref _viewers) > 0)) break;
                // A visible video window ends the wait early, so the full search runs at once and
                // the new session is picked up quickly.
                if (watchForWindow && clock.ElapsedMilliseconds >= nextWindowScan && SeesVideoWindowQuickly())
                {
                    sessionStarted = true;
                    break;
                }
                // Short slices let cancellation, a first viewer or the video window be noticed
                // within 40 to 50 ms.
                Thread.Sleep((int)Math.Min(remaining, watchForWindow ? 40 : 50));
            }
        }
        // The working bitmap belongs to the loop and is freed when the loop ends.
        bitmap?.Dispose();
    }

    void SetState(string state, int width, int height)
    {
        _state = state;
        Volatile.Write(ref _width, width);
        Volatile.Write(ref _height, height);
    }

    /// <summary>
    /// Reads _picture under the same lock KeepPicture replaces it under.
    /// </summary>
    bool PictureSizeIsNot(Size size)
    {
        lock (_pictureGate)
            return _picture == null || _picture.Size != size;
    }

    /// <summary>
    /// Copies row by row because the two bitmaps' strides may differ: a 300-pixel-wide crop moves
    /// 1200 bytes per row. The lock covers the whole copy, so UsePicture never sees a half-written
    /// picture, and the version goes up only after the pixels are in place.
    /// </summary>
    unsafe void KeepPicture(Bitmap grabbed, Rectangle crop)
    {
        lock (_pictureGate)
        {
            // The picture is rebuilt only when the crop size changes; otherwise it is overwritten
            // in place.
            if (_picture == null || _picture.Size != crop.Size)
            {
                _picture?.Dispose();
                _picture = new Bitmap(crop.Width, crop.Height, PixelFormat.Format32bppRgb);
            }

            var data = grabbed.LockBits(crop, ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try
            {
                var copy = _picture.LockBits(new Rectangle(Point.Empty, crop.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                try
                {
                    long rowPixels = crop.Width * 4L;
                    for (int y = 0; y < crop.Height; y++)
                        Buffer.MemoryCopy(
                            (void*)(data.Scan0 + (nint)((long)y * data.Stride)),
                            (void*)(copy.Scan0 + (nint)((long)y * copy.Stride)),
                            rowPixels, rowPixels);
                }
                finally
                {
                    _picture.UnlockBits(copy);
                }
            }
            finally
            {
                grabbed.UnlockBits(data);
            }
            Volatile.Write(ref _pictureWidth, crop.Width);
            Volatile.Write(ref _pictureHeight, crop.Height);
            Interlocked.Increment(ref _pictureVersion);
            _hasPicture = true;
        }
    }

    /// <summary>
    /// A screen copy always reports success; printing returns what PrintWindow reports.
    /// </summary>
    static bool Grab(IntPtr window, Bitmap bitmap, bool fromScreen)
    {
        using var graphics = Graphics.FromImage(bitmap);
        if (fromScreen)
        {
            var origin = new Native.POINT();
            // Converts the client area's top-left corner, 0,0, into screen coordinates.
            Native.ClientToScreen(window, ref origin);
            // Copies whatever is on top at those coordinates, which is why the window must be
            // uncovered in screen mode.
            graphics.CopyFromScreen(origin.X, origin.Y, 0, 0, bitmap.Size);
            return true;
        }

        var dc = graphics.GetHdc();
        // 3: the client area only, with its full content.
        try { return Native.PrintWindow(window, dc, 3u); }
        finally { graphics.ReleaseHdc(dc); }
    }

    /// <summary>
    /// When the receiver has its video channel open, it shows a native window with
    /// the stream, found by its class or its title.
    /// </summary>
    static bool SeesVideoWindowQuickly()
    {
        // Each video window class is tried first, then the title; any visible match is enough.
        foreach (var name in VideoWindowClasses)
        {
            var window = Native.FindWindow(name, null);
            if (window != IntPtr.Zero && Native.IsWindowVisible(window)) return true;
        }
        var titled = Native.FindWindow(null, VideoWindowTitle);
        return titled != IntPtr.Zero && Native.IsWindowVisible(titled);
    }

    /// <summary>The largest visible window of uxplay.exe that looks like the mirror.</summary>
    static IntPtr FindMirrorWindow()
    {
        // Candidates must be visible, have a class starting with "Gst" or a title containing
        // "AirPlay", and belong to a process whose name contains "uxplay"; the largest client area
        // wins, and on a tie the first one enumerated stays.
        IntPtr best = IntPtr.Zero;
        long bestArea = 0;
        var title = new StringBuilder(256);
        var className = new StringBuilder(256);

        // The callback returns true every time, so every top-level window is examined.
        Native.EnumWindows((hwnd, _) =>
        {
            if (!Native.IsWindowVisible(hwnd)) return true;

            // The two buffers are shared by all callbacks, so they are cleared each time.
            title.Clear();
            className.Clear();
            Native.GetWindowText(hwnd, title, title.Capacity);
            Native.GetClassName(hwnd, className, className.Capacity);
            bool looksLikeMirror = className.ToString().StartsWith("Gst", StringComparison.OrdinalIgnoreCase)
                || title.ToString().Contains("AirPlay", StringComparison.OrdinalIgnoreCase);
            if (!looksLikeMirror) return true;

            Native.GetWindowThreadProcessId(hwnd, out uint processId);
            if (!IsUxPlayProcess(processId)) return true;
            if (!Native.GetClientRect(hwnd, out var bounds)) return true;

            // Multiplied as long, so large client areas cannot overflow int.
            long area = (long)bounds.Right * bounds.Bottom;
            if (area > bestArea)
            {
                bestArea = area;
                best = hwnd;
            }
            return true;
        }, IntPtr.Zero);
        return best;
    }

    static bool IsUxPlayProcess(uint processId)
    {
        try
        {
            // Throws when the process has already exited; that case is caught below.
            using var process = Process.GetProcessById((int)processId);
            return process.ProcessName.Contains("uxplay", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception) { return false; } // the process just closed: discard it
    }

    /// <summary>The rectangle of the image that is not black, or empty if all of it is.</summary>
    static unsafe Rectangle FindContent(IntPtr scan0, int stride, int width, int height)
    {
        // Works inward from each edge, testing every second pixel; columns are tested only between
        // the rows already found, so the result is the box around what is not black.
        byte* pixels = (byte*)scan0;
        int top = 0, bottom = height - 1, left = 0, right = width - 1;

        while (top < height && RowIsBlack(pixels, stride, top, width)) top += 1;
        // Every row is black: there is no content.
        if (top == height) return Rectangle.Empty;
        while (bottom > top && RowIsBlack(pixels, stride, bottom, width)) bottom -= 1;
        while (left < width && ColumnIsBlack(pixels, stride, left, top, bottom)) left += 1;
        if (left == width) return Rectangle.Empty;
        while (right > left && ColumnIsBlack(pixels, stride, right, top, bottom)) right -= 1;

        // FromLTRB takes exclusive right and bottom edges, hence the + 1.
        return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
    }

    /// <summary>
    /// Only even x are tested, so a one-pixel-wide detail at an odd x is not seen.
    /// </summary>
    static unsafe bool RowIsBlack(byte* pixels, int stride, int y, int width)
    {
        byte* row = pixels + (long)y * stride;
        for (int x = 0; x < width; x += 2)
        {
            byte* px = row + x * 4;
            // Bytes 0 to 2 are blue, green and red; the unused fourth byte is ignored.
            if (px[0] > BlackThreshold || px[1] > BlackThreshold || px[2] > BlackThreshold) return false;
        }
        return true;
    }

    static unsafe bool ColumnIsBlack(byte* pixels, int stride, int x, int top, int bottom)
    {
        // Tests every second row from top to bottom, both included.
        for (int y = top; y <= bottom; y += 2)
        {
            byte* px = pixels + (long)y * stride + x * 4;
            if (px[0] > BlackThreshold || px[1] > BlackThreshold || px[2] > BlackThreshold) return false;
        }
        return true;
    }

    /// <summary>
    /// Hashes every third row and every fifth pixel in it, shifted by y % 5 so the samples stagger:
    /// row 0 starts at x 0, row 3 at x 3, row 6 at x 1. A change confined to pixels left out is not
    /// noticed.
    /// </summary>
    static unsafe ulong SampleHash(IntPtr scan0, int stride, int width, int height)
    {
        byte* pixels = (byte*)scan0;
        ulong hash = 14695981039346656037UL;
        for (int y = 0; y < height; y += 3)
        {
            uint* row = (uint*)(pixels + (long)y * stride);
            for (int x = y % 5; x < width; x += 5)
            {
                // The mask drops the unused byte, so only the colour affects the hash; the
                // constants are the 64-bit FNV-1a basis and prime.
                hash = (hash ^ (row[x] & 0xffffff)) * 1099511628211UL;
            }
        }
        return hash;
    }

    public void Dispose()
    {
        // The loop stops within one sleep slice, but a pass already running finishes first; Join
        // waits up to 2 s for it.
        _stop.Cancel();
        _thread?.Join(TimeSpan.FromSeconds(2));
    }
}
