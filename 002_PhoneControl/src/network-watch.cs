/*
 * Keeps a cached reading of the computer's connection kind, its name and the receiver's
 * listening-port count, and takes a new reading only when the cached one is five seconds old.
 * Refresh starts a background read without waiting, and ReadNow reads on the caller's thread. Both
 * go through Read and store into one volatile field, which Latest returns. Read failures go to the
 * log callback, and an identical message repeated back to back is logged once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;

namespace PhoneControl;

/// Facts about how the computer is connected, read the way the OS reports them: what kind of
/// connection it is, what it is called, whether the receiver is listening right now. Carries its
/// own kind and time so `Diag` never interprets raw values.
internal sealed record NetworkFacts(string Kind, string Name, int Listening, long At);

/// What is true about the connection between the phone and the computer.
///
/// `NetworkInformation` names the kind of connection (Wi-Fi, wire, nothing, something else) and
/// its name (the SSID on Wi-Fi), not just "there is a network". Reading it on another thread
/// keeps the caller free while the OS asks the driver.
internal sealed class NetworkWatch
{
    /// How long a read stays good.
    private const int FreshMs = 5000;
    private readonly Action<string> _log;
    /// <summary>
    /// Volatile so that a reading stored by the background task is seen by threads calling Latest
    /// or Refresh.
    /// </summary>
    private volatile NetworkFacts? _facts;
    /// <summary>
    /// 0 when idle and 1 while a background read runs; it is cleared in the task's finally so that
    /// a throwing Read cannot block later refreshes.
    /// </summary>
    private int _busy;
    private string? _lastProblem;

    public NetworkWatch(Action<string> log) => _log = log;

    /// The last reading, or null before the first one came back.
    public NetworkFacts? Latest => _facts;

    /// Look again if the reading is older than FreshMs. Never waits, and never starts a
    /// second read while one is under way.
    public void Refresh()
    {
        var facts = _facts;
        // TickCount64 counts milliseconds and does not jump with the wall clock; a reading taken
        // at 10000 is reused at 14000 and replaced at 15000.
        if (facts is not null && Environment.TickCount64 - facts.At < FreshMs) return;
        // Exchange returns the old value, so a 1 means another caller already started a read.
        if (Interlocked.Exchange(ref _busy, 1) != 0) return;
        Task.Run(() =>
         {
             try { _facts = Read(); }
             finally { Volatile.Write(ref _busy, 0); }
         });
    }

    /// Read now, on this thread, and keep the result as the latest reading.
    public NetworkFacts ReadNow()
    {
        var facts = Read();
        _facts = facts;
        return facts;
    }

    private NetworkFacts Read()
    {
        // The time is taken before the slow calls, so a reading's age counts from when the read
        // began.
        var at = Environment.TickCount64;
        // A receiver that is not running cannot be listening; no need to ask.
        var listening = -1;
        try { listening = UxPlay.IsRunning() ? UxPlay.CountListeningPorts() : 0; }
        catch (Exception ex) { Problem("the receiver's ports could not be counted: " + ex.Message); }
        try
        {
            string? name = null;
            var cable = false;
            // A connected Wi-Fi profile returns "wifi" at once, even if wired or other profiles
            // came before it; otherwise the result is "cable" with the first such profile's name.
            foreach (var profile in NetworkInformation.GetConnectionProfiles())
            {
                if (profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.None) continue;
                if (profile.IsWwanConnectionProfile) continue; // a mobile data link says nothing about the LAN
                if (profile.IsWlanConnectionProfile)
                {
                    string? ssid = null;
                    try { ssid = profile.WlanConnectionProfileDetails?.GetConnectedSsid(); }
                    catch (Exception) { /* no SSID for this adapter: the profile name will do */ }
                    // Falls back to the profile name, and to no name when both are blank.
                    if (string.IsNullOrWhiteSpace(ssid)) ssid = profile.ProfileName;
                    _lastProblem = null;
                    return new NetworkFacts("wifi", string.IsNullOrWhiteSpace(ssid) ? null : ssid, listening, at);
                }
                cable = true;
                name ??= profile.ProfileName;
            }
            // A successful read forgets the last problem, so the same failure is logged again if
            // it returns.
            _lastProblem = null;
            return cable
                ? new NetworkFacts("cable", string.IsNullOrWhiteSpace(name) ? null : name, listening, at)
                : new NetworkFacts("none", null, listening, at);
        }
        catch (Exception ex)
        {
            Problem("the computer's network could not be read: " + ex.GetType().Name + ": " + ex.Message);
            // "unknown" means the read failed, as against "none", which means no usable profile
            // was found.
            return new NetworkFacts("unknown", null, listening, at);
        }
    }

    /// Complains once about the same problem, not on every read.
    private void Problem(string text)
    {
        // Only the most recent message is compared, so two alternating problems are both logged
        // every time.
        if (text == _lastProblem) return;
        _lastProblem = text;
        _log("[diag ] " + text);
    }
}
