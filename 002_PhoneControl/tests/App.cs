/*
 * Starts PhoneControl under mono for the tests and reads back what it did, through its log, the
 * report lines it writes, and its GET /api/status answer. It also drives the desktop with xdotool.
 * Each App remembers where the shared log ended at its start, so Log returns only text from this
 * run. Controls are found by name in the status JSON and clicked at their on-screen middle.
 * Dispose ends the program and every receiver process, so the next start finds none running.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneControl.Tests;

/// <summary>
/// PhoneControl started as the README starts it, in the display the tests run in, with the UxPlay
/// and Bluetooth stand-ins: its log, the reports the phone receives, GET /api/status, and xdotool
/// for the person's clicks and keys.
/// </summary>
public sealed class App : IDisposable
{
    /// <summary>
    /// The program's settings.txt and log.txt are read and cleared here, one folder above the test
    /// binaries.
    /// </summary>
    public static readonly string DataFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "data"));
    public static string Root { get; } = FindRoot();
    public readonly int Port;
    /// <summary>
    /// GetTempFileName creates the file empty, so ReportsSince can read it before the program
    /// writes any report.
    /// </summary>
    public readonly string Reports = Path.GetTempFileName();
    readonly Process _process;
    readonly long _logFrom;

    /// <summary>
    /// Used when the class is a test fixture: the program serves its status on port 8790.
    /// </summary>
    public App() : this("--service-port=8790", 8790) { }

    /// <summary>
    /// With wait false, the caller gets the process at once and must poll Status itself.
    /// </summary>
    internal App(string args, int port, bool wait = true)
    {
        Port = port;
        Directory.CreateDirectory(DataFolder);
        // Removing saved settings makes every start begin with the program's defaults.
        File.Delete(Path.Combine(DataFolder, "settings.txt"));
        // The log outlives runs, so its current length marks where this run's text begins.
        _logFrom = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        _process = Run(args, Reports);
        try
        {
            // Ready means the screen state is "ok" and two connections are counted, within 40 s.
            // Any failure, the timeout included, ends the started processes before the exception
            // leaves the constructor.
            if (wait) WaitFor(() => Status() is { } status && status.GetProperty("screen").GetProperty("state").GetString() == "ok"
                                    && status.GetProperty("screen").GetProperty("connections").GetInt32() == 2, 40);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    static string LogFile => Path.Combine(DataFolder, "log.txt");

    static string FindRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "PhoneControl.sln"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'))!;
        return folder;
    }

    public static Process Run(string args, string reports)
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "PhoneControl.exe")}\" {args}") { UseShellExecute = false };
        // The path has no .exe ending, so UxPlay.Start runs it directly rather than through mono.
        start.EnvironmentVariables["UXPLAY"] = Path.Combine(Root, "stubs", "UxPlay", "uxplay");
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables["BLEHID_PHONE"] = "iPhone";
        // The program writes the reports meant for the phone into this file, one line each.
        start.EnvironmentVariables["BLEHID_REPORTS"] = reports;
        return Process.Start(start)!;
    }

    /// <summary>What the log gained since this start.</summary>
    public string Log()
    {
        // ReadWrite sharing lets the file be opened while the running program still holds it for
        // writing.
        using var file = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        file.Position = _logFrom;
        return new StreamReader(file).ReadToEnd();
    }

    public string[] ReportsSince(ref int seen)
    {
        string[] lines = File.ReadAllLines(Reports);
        string[] added = lines.Skip(seen).ToArray();
        seen = lines.Length;
        return added;
    }

    /// <summary>
    /// Anything but a 200 answer gives null, a refused connection included, so WaitFor can poll
    /// before the server listens.
    /// </summary>
    public JsonElement? Status() => Get("127.0.0.1") is (200, string body) ? JsonDocument.Parse(body).RootElement : null;

    public (int Code, string Body) Get(string host, string? origin = null, HttpMethod? method = null)
    {
        using var client = new HttpClient();
        var request = new HttpRequestMessage(method ?? HttpMethod.Get, $"http://127.0.0.1:{Port}/api/status");
        request.Headers.Host = $"{host}:{Port}";
        if (origin != null) request.Headers.Add("Origin", origin);
        try
        {
            using var answer = client.SendAsync(request).GetAwaiter().GetResult();
            return ((int)answer.StatusCode, answer.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
        catch (HttpRequestException)
        {
            // Code 0 means no answer at all, distinct from any HTTP status.
            return (0, string.Empty);
        }
    }

    /// <summary>
    /// Throws when Status is null, so call it only once the program answers.
    /// </summary>
    public JsonElement Ui => Status()!.Value.GetProperty("ui");

    public static int[] Numbers(JsonElement array) => array.EnumerateArray().Select(n => n.GetInt32()).ToArray();

    /// <summary>
    /// The condition is checked before any wait, so a true one returns at once. Otherwise it is
    /// polled every 200 ms until the limit passes, then TimeoutException.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 10)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("waited " + seconds + " s");
            Thread.Sleep(200);
        }
    }

    public static void Xdotool(params string[] args)
    {
        // An argument with a space is quoted so xdotool gets it whole. After the tool exits, 300
        // ms pass before returning.
        using var tool = Process.Start(new ProcessStartInfo("xdotool", string.Join(" ", args.Select(a => a.Contains(' ') ? $"\"{a}\"" : a))) { UseShellExecute = false })!;
        tool.WaitForExit();
        Thread.Sleep(300);
    }

    /// <summary>Where a point of the window's client area is on the screen.</summary>
    public Point OnScreen(int x, int y)
    {
        // The window handle comes from the status. NativeX11.Box gives the client box on the
        // screen, whose corner is added.
        Rectangle client = NativeX11.Box((nint)Ui.GetProperty("window").GetProperty("handle").GetInt64());
        return new Point(client.X + x, client.Y + y);
    }

    public void ClickAt(Point point) => Xdotool("mousemove", point.X.ToString(), point.Y.ToString(), "click", "1");

    /// <summary>Clicks a control by its name, opening the side panel and paging it down or up until the control is in view.</summary>
    public void Click(string name)
    {
        // A hidden control is first brought out by clicking the "more" control.
        if (!Control(name).GetProperty("visible").GetBoolean()) ClickAt(Middle(Control("more")));
        // place is x, y, width, height in the client area. The loop stops once the control lies
        // fully within the client height. Otherwise it clicks 6 px inside the panel's right edge,
        // 30 px from the top or bottom. For example, with height 600 and place y 650, h 40, the
        // click lands at y 570. After 20 pages the control is clicked wherever it is.
        for (int page = 0; page < 20; page++)
        {
            int[] place = Numbers(Control(name).GetProperty("place"));
            int height = Numbers(Ui.GetProperty("window").GetProperty("client"))[1];
            if (place[1] >= 0 && place[1] + place[3] <= height) break;
            int[] panel = Numbers(Ui.GetProperty("panel").GetProperty("inWindow"));
            ClickAt(OnScreen(panel[0] + panel[2] - 6, place[1] < 0 ? 30 : height - 30));
        }
        ClickAt(Middle(Control(name)));
    }

    Point Middle(JsonElement control)
    {
        int[] place = Numbers(control.GetProperty("place"));
        return OnScreen(place[0] + place[2] / 2, place[1] + place[3] / 2);
    }

    /// <summary>
    /// First throws when no control has that name.
    /// </summary>
    public JsonElement Control(string name) => Ui.GetProperty("controls").EnumerateArray().First(c => c.GetProperty("name").GetString() == name);

    /// <summary>The picture's place on the screen: x, y, width, height.</summary>
    public int[] Picture => Numbers(Ui.GetProperty("picture").GetProperty("rectOnScreen"));

    public Point PictureMiddle
    {
        get
        {
            int[] picture = Picture;
            return new Point(picture[0] + picture[2] / 2, picture[1] + picture[3] / 2);
        }
    }

    /// <summary>
    /// The program is killed before its receivers, then given up to 5 s to exit.
    /// </summary>
    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit(5000);
        StopReceivers();
        File.Delete(Reports);
    }

    /// <summary>Stops every receiver stand-in and waits until none is listed.</summary>
    public static void StopReceivers()
    {
        // InvalidOperationException is ignored, as a process can exit between listing and Kill.
        foreach (Process receiver in Receivers())
        {
            try { receiver.Kill(); }
            catch (InvalidOperationException) { }
        }
        // Waits, 10 s by default, until UxPlay no longer lists a receiver.
        WaitFor(() => !UxPlay.IsRunning());
    }

    public static Process[] Receivers() => Process.GetProcesses().Where(p =>
    {
        try { return p.ProcessName.Contains("uxplay"); }
        catch (InvalidOperationException) { return false; }
    }).ToArray();
}
