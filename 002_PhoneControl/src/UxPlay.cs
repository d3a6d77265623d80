using System.Diagnostics;
using System.Net.NetworkInformation;

namespace PhoneControl;

/// <summary>
/// The AirPlay receiver program (uxplay): whether it runs, starting and restarting it, and the
/// phone's connections to its AirPlay port. The program is found beside this one, or at the path
/// in the UXPLAY environment variable.
/// </summary>
static class UxPlay
{
    /// <summary>The port the phone connects to for AirPlay.</summary>
    public const int AirPlayPort = 7000;
    static readonly object Gate = new();
    static Process? _started;

    static string ProgramPath =>
        Environment.GetEnvironmentVariable("UXPLAY") is { Length: > 0 } path ? path : Path.Combine(AppContext.BaseDirectory, "uxplay.exe");

    /// <summary>The process id of the receiver this program started, or null.</summary>
    public static int? StartedByThisProgram
    {
        get { lock (Gate) return _started is { HasExited: false } process ? process.Id : null; }
    }

    public static bool IsRunning() => Running().Length > 0;

    static Process[] Running() => Process.GetProcesses().Where(p => Named(p)).ToArray();

    static bool Named(Process process)
    {
        try { return process.ProcessName.Contains("uxplay", StringComparison.OrdinalIgnoreCase); }
        catch (InvalidOperationException) { return false; }
    }

    public static bool RunningOneIsOurs() => StartedByThisProgram is not null;

    /// <summary>Starts the receiver unless one runs; null when it runs, else what went wrong.</summary>
    public static string? EnsureRunning() => IsRunning() ? null : Start();

    static string? Start()
    {
        try
        {
            string path = ProgramPath;
            if (!File.Exists(path)) return Lang.F("Не найден приёмник: {0}", path);
            ProcessStartInfo start = path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !Native.OnWindows
                ? new ProcessStartInfo("mono", "\"" + path + "\"")
                : new ProcessStartInfo(path);
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetDirectoryName(path);
            lock (Gate) _started = Process.Start(start);
            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Stops every running receiver and starts one; null on success. A stopped receiver that this
    /// program did not start stays listed until its parent reaps it, so the new one is started
    /// without asking whether one runs.
    /// </summary>
    public static string? Restart()
    {
        foreach (Process process in Running())
        {
            try { process.Kill(); process.WaitForExit(3000); }
            catch (Exception ex) { return ex.Message; }
        }
        return Start();
    }

    /// <summary>Stops the receiver only if this program started it; says what was done, for the log.</summary>
    public static string StopWhatThisProgramStarted()
    {
        lock (Gate)
        {
            if (_started is null) return "[uxplay] not started by this program: left as it is";
            try
            {
                if (!_started.HasExited) _started.Kill();
                return $"[uxplay] process {_started.Id}, started by this program, was stopped";
            }
            catch (Exception ex)
            {
                return "[uxplay] could not be stopped: " + ex.Message;
            }
            finally
            {
                _started = null;
            }
        }
    }

    /// <summary>Established TCP connections to the AirPlay port; 0 when they cannot be read.</summary>
    public static int CountPhoneConnections() => Math.Max(0, CountPhoneConnectionsOrFail());

    /// <summary>Established TCP connections to the AirPlay port; -1 when they cannot be read.</summary>
    public static int CountPhoneConnectionsOrFail()
    {
        try
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.State == TcpState.Established && c.LocalEndPoint.Port == AirPlayPort);
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>How many sockets listen on the AirPlay port.</summary>
    public static int CountListeningPorts() =>
        IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Count(e => e.Port == AirPlayPort);
}
