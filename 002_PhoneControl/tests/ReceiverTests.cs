using System.Diagnostics;

namespace PhoneControl.Tests;

/// <summary>Starting and restarting the receiver (the UxPlay stand-in), as UxPlay and AutoRestart do it.</summary>
public sealed class ReceiverTests : IDisposable
{
    static readonly string Receiver = Path.Combine(App.Root, "stubs", "UxPlay", "uxplay");

    public ReceiverTests()
    {
        Environment.SetEnvironmentVariable("UXPLAY", Receiver);
        Environment.SetEnvironmentVariable("UXPLAY_PHONE", "off");
    }

    [Fact]
    public void RestartStartsANewReceiverWhenTheOldOneWasNotStartedHere()
    {
        // Started by a shell that never reaps it, as a receiver that was running before the program.
        using Process shell = Process.Start("sh", $"-c \"'{Receiver}' & exec sleep 60\"")!;
        App.WaitFor(() => NativeX11.Find(null, "AirPlay Video Stream") != 0);
        int old = App.Receivers().Single().Id;
        try
        {
            // The shell-started receiver is not in StartedByThisProgram, so Restart must leave a
            // new, still running process id there.
            Assert.Null(UxPlay.Restart());
            Assert.NotNull(UxPlay.StartedByThisProgram);
            Assert.NotEqual(old, UxPlay.StartedByThisProgram);
            Assert.False(Process.GetProcessById(UxPlay.StartedByThisProgram!.Value).HasExited);
        }
        finally
        {
            shell.Kill();
        }
    }

    [Fact]
    public void SessionThatEndedByItselfRestartsTheReceiverOnlyWhenAutomaticRestartIsOn()
    {
        var lines = new List<string>();
        void Log(string line) { lock (lines) lines.Add(line); }
        var on = new AutoRestart(Log, () => true);
        var off = new AutoRestart(Log, () => false);
        foreach (AutoRestart restart in new[] { on, off })
        {
            restart.Observe(2, "ok", true, 0);
            restart.Observe(0, "no-stream", true, 3000);
        }
        // Real time moves 5200 ms, the same gap as from 3000 to 8200 in the time argument.
        Thread.Sleep(5200);
        off.Observe(0, "no-stream", true, 8200);
        Assert.Contains(lines, line => line.EndsWith("automatic restart is off: nothing done"));
        on.Observe(0, "no-stream", true, 8200);
        App.WaitFor(() => on.GetStatus().LastOk == true);
        Assert.NotNull(UxPlay.StartedByThisProgram);
        Assert.Contains("[auto ] receiver restarted", lines);
        // With the choice off, no restart was tried, so LastAt stays null.
        Assert.Null(off.GetStatus().LastAt);

        // A receiver that closed its window is not stuck: nothing to restart.
        var closed = new AutoRestart(Log, () => true);
        closed.Observe(2, "ok", true, 0);
        // Here the window is gone, not just the stream, and the log says so instead of restarting.
        closed.Observe(0, "no-window", true, 0);
        Thread.Sleep(5200);
        closed.Observe(0, "no-window", true, 0);
        Assert.Contains("[auto ] the mirroring session ended and the receiver closed its window: no restart needed", lines);
    }

    public void Dispose()
    {
        UxPlay.StopWhatThisProgramStarted();
        App.StopReceivers();
        Environment.SetEnvironmentVariable("UXPLAY_PHONE", null);
    }
}
