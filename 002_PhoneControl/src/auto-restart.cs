/*
 * Watches the phone-connection count passed to each Observe call. A session counts once two or
 * more connections are seen; when that drops to zero for five seconds while the receiver still
 * runs with state "no-stream", it restarts the receiver on a background task. A busy flag stops a
 * second restart while one runs. RestartNow counts again before restarting, can hand control back
 * to Observe through _lookAgain, and records the outcome that GetStatus reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneControl;

/// The toggle and the outcome of the last restart, side by side. Nothing here decides anything.
public sealed record AutoRestartStatus(bool On, string? LastAt, int? LastAgeSeconds, bool? LastOk, string? LastError);

/// Restart the receiver when a mirroring session ends on its own and the receiver is left sending nothing.
internal sealed class AutoRestart
{
    private const int QuietMs = 5000;
    private readonly Action<string> _log;
    private readonly Func<bool> _enabled;
    /// <summary>
    /// True once a session was seen and its end has not yet been handled.
    /// </summary>
    private bool _pending;
    /// <summary>
    /// TickCount64 when zero connections were first seen; 0 means the quiet timer is not running.
    /// </summary>
    private long _zeroSince;
    /// <summary>
    /// Limits the "restart is off" message to once per session; it is reset when connections are
    /// seen again.
    /// </summary>
    private bool _saidOff;
    /// Set by the restart task, checked and cleared on the thread that decides.
    /// A stale read is cost-free: the next one finds the phone connected.
    private volatile bool _lookAgain;
    /// <summary>
    /// 1 from just before RestartNow is queued until it finishes.
    /// </summary>
    private int _busy;
    /// Local ticks of the last restart attempt; only GetStatus reads it.
    private long _lastAtTicks;
    private volatile string? _lastError;
    private volatile bool _lastOk;

    public AutoRestart(Action<string> log, Func<bool> enabled)
    {
        _log = log;
        _enabled = enabled;
    }

    /// Both facts at once: the toggle as it stands right now, and what the last trip through RestartNow did.
    public AutoRestartStatus GetStatus()
    {
        var at = Interlocked.Read(ref _lastAtTicks);
        // A zero means no restart attempt was made yet, so every "last" field is null.
        if (at == 0) return new AutoRestartStatus(_enabled(), null, null, null, null);
        var when = new DateTime(at, DateTimeKind.Local);
        // Max keeps the age at zero if the clock was set back after the attempt.
        var age = (int)Math.Max(0, (DateTime.Now - when).TotalSeconds);
        return new AutoRestartStatus(_enabled(), when.ToString("yyyy-MM-dd HH:mm:ss"), age, _lastOk, _lastError);
    }

    public void Observe(int connections, string state, bool receiverRunning, long stillMs)
    {
        // The restart task found the phone connected again, so the session is treated as still
        // open and the quiet timer starts over.
        if (_lookAgain)
        {
            _lookAgain = false;
            _pending = true;
            _zeroSince = 0;
        }
        if (connections >= 2) { _pending = true; _zeroSince = 0; _saidOff = false; return; } // still there, a dead socket counts too
        // A single connection, or a negative count, stops the quiet timer but neither arms nor
        // disarms.
        if (connections != 0) { _zeroSince = 0; return; }
        if (!_pending) return;                                                                 // nothing we did, leave it be
        var now = Environment.TickCount64;
        // The first zero only starts the timer. Example: first zero at 100000 ms, a call at 104000
        // waits (4000 < 5000), a call at 105200 goes on.
        if (_zeroSince == 0) { _zeroSince = now; return; }                                     // start counting now
        var zero = now - _zeroSince;
        // The timer is kept while a restart runs, so the check repeats once it ends.
        if (zero < QuietMs || Volatile.Read(ref _busy) != 0) return;                           // not quiet long enough, or a restart is under way
        if (!receiverRunning) { _pending = false; _log("[auto ] the mirroring session ended and the receiver is not running: nothing to restart"); return; }
        if (state == "no-window") { _pending = false; _log("[auto ] the mirroring session ended and the receiver closed its window: no restart needed"); return; }
        // Other states leave _pending and the timer untouched, so later calls check again as the
        // quiet time grows.
        if (state != "no-stream") return;                                                      // it still has a picture or its own ideas: not stuck
        // Integer division rounds down: 5200 ms shows as "5 s".
        var numbers = $"0 connections for {zero / 1000} s, the receiver kept its window, picture still for {stillMs / 1000} s";
        if (!_enabled())
        {
            if (!_saidOff) { _saidOff = true; _log("[auto ] the mirroring session ended by itself (" + numbers + "); automatic restart is off: nothing done"); }
            return;
        }
        // Disarming and setting _busy before Task.Run keeps later Observe calls from queuing a
        // second restart.
        _pending = false;
        Volatile.Write(ref _busy, 1);
        Task.Run(() => RestartNow(numbers));
    }

    private void RestartNow(string numbers)
    {
        try
        {
            // Counts again right before acting, since the count Observe saw may already be out of
            // date.
            var count = UxPlay.CountPhoneConnectionsOrFail();
            if (count != 0)
            {
                _log(count < 0
                    ? "[auto ] the mirroring session ended by itself (" + numbers + "), but the connections could not be counted just now: no restart"
                    : $"[auto ] the mirroring session ended by itself ({numbers}), but the phone is connected again ({count}): no restart");
                // A negative count leaves _pending cleared, so only a positive count rearms the
                // check.
                if (count > 0) _lookAgain = true; // a false read of zero, look again
                return;
            }
            _log("[auto ] the mirroring session ended by itself (" + numbers + "): restarting the receiver");
            var err = UxPlay.Restart();
            _lastError = err;
            _lastOk = err is null;
            // The time is stored only after a real restart attempt, not when one is skipped.
            Interlocked.Exchange(ref _lastAtTicks, DateTime.Now.Ticks);
            _log(err is null ? "[auto ] receiver restarted" : "[auto ] restart failed: " + err + " (no new try until another session has ended)");
        }
        catch (Exception ex)
        {
            // The exception text goes only to the log; the status gets a fixed text through
            // Lang.T.
            _lastError = Lang.T("Не получилось перезапустить приёмник.");
            _lastOk = false;
            Interlocked.Exchange(ref _lastAtTicks, DateTime.Now.Ticks);
            _log("[auto ] restart failed: " + ex.Message + " (no new try until another session has ended)");
        }
        finally
        {
            // Cleared even after a failure, so a later session can trigger another restart.
            Volatile.Write(ref _busy, 0);
        }
    }
}
