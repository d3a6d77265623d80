/*
 * Starts the program: reads switches, sets up the data folder, log and language, and makes sure
 * only one copy runs. It then builds the grabber, Bluetooth link, receiver-window handling and
 * main window, and runs the message loop. A second start signals the running copy through named
 * events and exits. A single cleanUp action, reachable from the window and after the loop, stops
 * everything this run started.
 */
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

namespace PhoneControl;

static class Program
{
    // Die Versionsnummer, die im Programm steht.
    const string AppVersion = "3.3";

    // Das Point-Verhalten ist die Standardstellung. --classic schaltet es aus.
    const bool PointModeByDefault = true;

    /// <summary>
    /// Local\ names belong to one session, so copies in other user sessions do not see each other.
    /// </summary>
    const string SingletonName = "Local\\PhoneControl.Singleton";
    const string ShowEventName = "Local\\PhoneControl.Show";
    const string ShownEventName = "Local\\PhoneControl.Shown";

    static readonly object LogGate = new();
    static string _logFile = string.Empty;

    [STAThread]
    static int Main(string[] args)
    {
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Exceptions on the UI thread go to the ThreadException handler in Run instead of ending
        // the process.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

        bool noUxPlay = args.Contains("--no-uxplay", StringComparer.OrdinalIgnoreCase);
        bool noBluetooth = args.Contains("--no-bluetooth", StringComparer.OrdinalIgnoreCase);
        // --point forces point mode on; otherwise it is on unless --classic is given.
        bool pointMode = args.Contains("--point", StringComparer.OrdinalIgnoreCase)
                         || (PointModeByDefault && !args.Contains("--classic", StringComparer.OrdinalIgnoreCase));
        // Takes the first --service-port value between 1024 and 65535; a malformed or out-of-range
        // value becomes 0, and 0 means no service, so --service-port=80 is ignored.
        int servicePort = args
            .Select(a => a.StartsWith("--service-port=", StringComparison.OrdinalIgnoreCase)
                         && int.TryParse(a["--service-port=".Length..], out int port) ? port : 0)
            .FirstOrDefault(n => n >= 1024 && n <= 65535);

        // The data folder lies one level above the base directory, beside the program's folder.
        string dataDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "data"));
        Directory.CreateDirectory(dataDir);
        _logFile = Path.Combine(dataDir, "log.txt");

        string? languageArg = args.FirstOrDefault(a => a.StartsWith("--language=", StringComparison.OrdinalIgnoreCase));
        string? language = languageArg?["--language=".Length..].ToLowerInvariant();
        language ??= Settings.ReadProgramLanguage(Path.Combine(dataDir, "settings.txt"));
        Lang.Init(language);

        IDisposable? single = BecomeTheOnlyCopy(out bool answered);
        try
        {
            // No mutex means another copy holds the name; answered tells whether that copy came to
            // the front or stayed silent for the whole wait.
            if (single == null)
            {
                if (answered)
                {
                    Log("[start] started a second time: the window that is already open was brought to the front");
                    return 0;
                }
                Tell(Lang.T("Программа «Tapnaut iPhone» уже запущена, но не отвечает. Подождите несколько секунд и запустите её ещё раз."));
                return 1;
            }

            try
            {
                // At start the log is deleted once it passes 2 MiB; a file that cannot be deleted
                // is left as it is.
                if (File.Exists(_logFile) && new FileInfo(_logFile).Length > 2 * 1024 * 1024) File.Delete(_logFile);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }

            try
            {
                return Run(dataDir, noUxPlay, noBluetooth, pointMode, servicePort);
            }
            catch (Exception e)
            {
                WindowsMouseKeeper.FreeForExit();
                Log($"[error] {e}");
                Tell(Lang.F("Программа «Tapnaut iPhone» закрылась из-за ошибки: {0}", e.Message));
                return 1;
            }
        }
        finally
        {
            single?.Dispose();
        }
    }

    static int Run(string dataDir, bool noUxPlay, bool noBluetooth, bool pointMode, int servicePort)
    {
        // Asks Windows for a 1 ms timer resolution for the whole run; cleanUp pairs it with
        // timeEndPeriod.
        Native.timeBeginPeriod(1);
        var settings = new Settings(Path.Combine(dataDir, "settings.txt"), Log);
        // A stored choice decides automatic restart; without one, restart follows whether the
        // running receiver was started by this program.
        var autoRestart = new AutoRestart(Log, () => settings.AutoRestartChoice ?? UxPlay.RunningOneIsOurs());
        var receiverWindow = new ReceiverWindow(Log, settings);
        var grabber = new ScreenGrabber(Log, autoRestart, receiverWindow);
        // Gives the link the picture's height-to-width ratio, 0 while no width is known; 1170 wide
        // and 2532 high gives about 2.16.
        var hid = new HidLink(Log, pointMode, () =>
        {
            ScreenStatus status = grabber.GetStatus();
            return status.Width <= 0 ? 0 : (double)status.Height / status.Width;
        });
        IMouseKeeper mouseKeeper = new WindowsMouseKeeper();

        Log($"--- Galvinex iPhone {AppVersion} started (pid {Environment.ProcessId}, point mode {(pointMode ? "on" : "off")}, language {Lang.Code} ({Lang.Choice}, Windows {CultureInfo.CurrentUICulture.Name}){(servicePort != 0 ? $", service port {servicePort}" : string.Empty)}) ---");
        string? storedBy32 = settings.HideReceiverWindowOf32;
        Log("[start] hiding the receiver's video window behind this window: "
            + (settings.HideReceiverWindow ? "on" : "off")
            + (settings.HideReceiverWindowStored ? " (the owner's choice)" : " (no choice stored: on)")
            + (storedBy32 != null ? "; what version 3.2 stored (\"" + storedBy32 + "\") is not used" : string.Empty));

        MainForm? window = null;
        int errors = 0;
        // Logs each UI-thread exception and releases input; the fifth one tells the person and
        // ends the message loop.
        Application.ThreadException += (_, e) =>
        {
            Log($"[error] {e.Exception}");
            try
            {
                window?.ReleaseInput();
            }
            catch (Exception ex)
            {
                WindowsMouseKeeper.FreeForExit();
                Log("[error] " + ex.Message);
            }
            if (++errors < 5) return;
            Tell(Lang.T("В программе «Tapnaut iPhone» повторяется ошибка, поэтому она закрывается. Запустите её снова ярлыком «Tapnaut iPhone»."));
            Application.Exit();
        };
        // The process is about to end, so the mouse and the receiver window are put back at once.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            WindowsMouseKeeper.FreeForExit();
            Log($"[error] {e.ExceptionObject}");
            receiverWindow.RestoreForExit();
        };
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            WindowsMouseKeeper.FreeForExit();
            receiverWindow.RestoreForExit();
        };

        window = new MainForm(Log, settings, grabber, hid, autoRestart, receiverWindow, mouseKeeper, _quiet, AppVersion);
        if (!noBluetooth) hid.Start();
        grabber.Start();

        if (!noUxPlay)
        {
            bool wasRunning = UxPlay.IsRunning();
            string? problem = UxPlay.EnsureRunning();
            if (problem != null)
                Log("[uxplay] " + problem);
            else
                Log(wasRunning
                    ? "[uxplay] was already running when the program started: it will be left running when the program closes"
                    : $"[uxplay] started by the program (process {UxPlay.StartedByThisProgram})");
        }

        bool ours = !noUxPlay && UxPlay.RunningOneIsOurs();
        bool? choice = settings.AutoRestartChoice;
        string autoText = choice.HasValue ? (choice.Value ? "on" : "off") + " (the owner's choice)"
            : ours ? "on (no choice stored; the receiver was started by this program)"
            : !noUxPlay ? "off (no choice stored; the receiver was running already, or could not be started)"
            : "off (no choice stored; this run does not start a receiver)";
        Log("[auto ] automatic restart of the receiver after a mirroring session that ended by itself: " + autoText);

        // Reading Handle creates the window's handle now, which Invoke from the listener thread
        // below needs before the window is shown.
        _ = window.Handle;

        ServiceApi? service = null;
        if (servicePort != 0)
        {
            try
            {
                service = ServiceApi.Start(servicePort, AppVersion, window, hid, grabber, autoRestart, settings, Log);
            }
            catch (Exception e)
            {
                Log($"[service] could not start on port {servicePort}: {e.Message}");
            }
        }

        // The window may call cleanUp through ShutdownNow and it runs again after the loop; the
        // Interlocked exchange lets only the first call through.
        int cleanedUp = 0;
        Action cleanUp = () =>
        {
            if (Interlocked.Exchange(ref cleanedUp, 1) != 0) return;
            Log("--- stopping ---");
            receiverWindow.RestoreForExit();
            // Stopping runs on the thread pool so a hanging step cannot hold this thread past 5.5
            // s; Bluetooth alone gets 3 s.
            Task stopping = Task.Run(async () =>
            {
                service?.Stop();
                Task bluetooth = hid.DisposeAsync().AsTask();
                grabber.Dispose();
                if (await Task.WhenAny(bluetooth, Task.Delay(3000)) != bluetooth)
                    Log("[stop ] Bluetooth did not close in 3 s: left to Windows");
                if (!noUxPlay) Log(UxPlay.StopWhatThisProgramStarted());
            });
            try
            {
                if (!stopping.Wait(TimeSpan.FromSeconds(5.5)))
                    Log("[stop ] closing took longer than 5 s: the rest is left to Windows");
            }
            catch (AggregateException e)
            {
                Log("[stop ] " + (e.InnerException?.Message ?? e.Message));
            }
            Native.timeEndPeriod(1);
        };
        window.ShutdownNow = cleanUp;

        // Show and Shown are named auto-reset events that a second start opens to wake this copy
        // and wait for its answer.
        using var stopListening = new ManualResetEvent(false);
        using var show = new NamedEvent(ShowEventName);
        using var shown = new NamedEvent(ShownEventName);
        new Thread(() =>
        {
            // Index 0 is show; a set stopListening ends the loop once the message loop has
            // finished.
            while (WaitHandle.WaitAny(new WaitHandle[] { show, stopListening }) == 0)
            {
                try
                {
                    // ComeToFront runs on the UI thread; false ends the listener, after which a
                    // second start gets no answer.
                    if (!window!.Invoke<bool>(window.ComeToFront)) break;
                    shown.Set();
                }
                catch (InvalidOperationException)
                {
                    break;
                }
            }
        }) { IsBackground = true, Name = "PhoneControl second start" }.Start();

        try
        {
            Application.Run(window);
        }
        finally
        {
            // Runs even if the loop throws; stopListening releases the listener thread.
            WindowsMouseKeeper.FreeForExit();
            stopListening.Set();
        }
        cleanUp();
        return 0;
    }

    // Ein zweiter Start holt das laufende Fenster nach vorn statt ein zweites daneben zu legen.
    static IDisposable? BecomeTheOnlyCopy(out bool answered)
    {
        // Tries for up to 8 s: each pass either takes the name, gets the running copy to show
        // itself, or waits 400 ms and tries again, so a copy that is closing can be replaced.
        answered = false;
        var watch = Stopwatch.StartNew();
        while (true)
        {
            // The mutex is never acquired; holding its handle keeps the name in use until Main
            // disposes it.
            var mutex = new NamedMutex(SingletonName, out bool isFirst);
            if (isFirst) return mutex;

            mutex.Dispose();
            if (ShowRunningCopy()) { answered = true; return null; }
            if (watch.Elapsed > TimeSpan.FromSeconds(8)) return null;
            Thread.Sleep(400);
        }
    }

    static bool ShowRunningCopy()
    {
        try
        {
            // A missing event means no running copy is listening yet, which counts as no answer.
            if (!NamedEvent.TryOpenExisting(ShowEventName, out var wake)) return false;
            using (wake)
            {
                if (!NamedEvent.TryOpenExisting(ShownEventName, out var done)) return false;
                using (done)
                {
                    // Reset first, so a stale Shown signal cannot pass for the answer to this
                    // request.
                    done.Reset();
                    // Lets the running copy take the foreground when it wakes.
                    if (!_quiet) Native.AllowSetForegroundWindow(-1);
                    wake.Set();
                    // True only if the running copy confirms within 2 s.
                    return done.WaitOne(TimeSpan.FromSeconds(2));
                }
            }
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException or ObjectDisposedException)
        {
            return false;
        }
    }

    static void Tell(string text)
    {
        Log($"[start] {text}");
        if (_quiet) return;
        Native.MessageBoxW(IntPtr.Zero, text, "Galvinex iPhone", 0x30u | 0x10000u);
    }

    static void Log(string message)
    {
        string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}";
        lock (LogGate)
        {
            // The lock keeps lines from different threads whole; a write that fails with these
            // errors is dropped instead of thrown.
            try { File.AppendAllText(_logFile, line); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }
    static readonly bool _quiet = false;
}
