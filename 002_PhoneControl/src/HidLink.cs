/*
 * Turns page requests for pointer, scroll, key, home and language actions into Bluetooth HID
 * reports and paces them to what the phone accepts. Page threads record each request under _gate.
 * Exact sequences go into the _ordered queue, while hover, drag, scroll and relative movement
 * collapse into shared state that keeps only the latest or summed value. Each request then calls
 * Wake. The pump task started by Start drains the work in a fixed order: queued operations first,
 * then a drag or scroll or hover, then summed relative movement. Every report waits for its slot
 * after the previous one. A supervisor task creates the peripheral under a named mutex, chooses a
 * host and restarts the peripheral after fifteen seconds without advertising. DisposeAsync stops
 * both tasks and lets go of anything still held.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using BleHid.Core;
using MouseButtons = BleHid.Core.MouseButtons;

namespace PhoneControl;

/// <summary>
/// The bridge between the phone and the computer: it owns the Bluetooth connection and keeps it alive,
/// and it turns what the page asks for into keyboard, pointer and consumer-control reports.
/// </summary>
public sealed class HidLink : IAsyncDisposable
{
    /// <summary>The shortest interval between two reports, in milliseconds, when a host has not asked for anything.</summary>
    private const int MinReportIntervalMs = 15;

    /// <summary>How long to wait after an absolute move before pressing there, in milliseconds.</summary>
    private const int SettleMs = 100;

    /// <summary>
    /// How long to wait after a move whose predecessor is unknown to this program — the first move of
    /// a session, or the first one since relative reports moved the pointer — in milliseconds.
    /// </summary>
    private const int SettleAfterUnknownMs = 200;

    /// <summary>How long to hold a press down, in milliseconds: iOS has to see the button before it releases it.</summary>
    private const int MinPressMs = 60;

    /// <summary>How long to pause after a press before anything else is sent, in milliseconds.</summary>
    private const int AfterPressMs = 20;

    /// <summary>How long to keep a scroll going, with no movement left to send, before deciding that it is finished.</summary>
    private const int ScrollRestMs = 150;

    /// <summary>How much of the remaining scroll is carried out in each report while more than the tail is left.</summary>
    private const double ScrollShare = 0.12;

    /// <summary>Caps how far the pointer is carried in one report of a scroll, in points.</summary>
    private const double ScrollMaxStepPt = 30;

    /// <summary>Below this much scroll left over, the scroll is carried out in <see cref="ScrollTailStepPt"/> at a time.</summary>
    private const double ScrollTailPt = 60;

    /// <summary>Caps each report of the tail above.</summary>
    private const double ScrollTailStepPt = 2.3;

    /// <summary>The width of a phone's screen, in points: the drag numbers below are measured in those.</summary>
    private const double ScreenWidthPt = 393;

    /// <summary>How long the keep-awake switch holds, unless the page asks again.</summary>
    private const int KeepAwakeLeaseMs = 30000;

    /// <summary>How long nothing has to have been sent before the phone is nudged to stay awake.</summary>
    private const int KeepAwakeQuietMs = 20000;
    /// <summary>
    /// Receives this class's diagnostic lines, and also every line the peripheral logs, which are
    /// forwarded by OnPeripheralLog.
    /// </summary>
    private readonly Action<string> _log;
    /// <summary>
    /// When false, Hover, PointDown, DragTo, PointUp and ScrollAt do nothing, the primary button
    /// goes through relative reports, and Home and HomeBySwipe take their non-absolute paths.
    /// </summary>
    private readonly bool _extended;
    /// <summary>
    /// Called on every ToPoints conversion, so it is read again for each step; a value outside 0.3
    /// to 4 is replaced by 2.17.
    /// </summary>
    private readonly Func<double> _screenAspect;

    /// <summary>
    /// Written by the supervisor and read by the pump and the page's threads; null means Bluetooth
    /// is not running, and then the pump discards all queued work.
    /// </summary>
    private volatile BleHidPeripheral? _peripheral;
    /// <summary>
    /// The message GetStatus shows; the supervisor clears it once advertising has started or a host
    /// is known.
    /// </summary>
    private volatile string? _error;

    /// <summary>Held while this program owns the Bluetooth peripheral, so that only one runs at a time.</summary>
    private NamedMutex? _radioMutex;

    /// <summary>
    /// Both are set by Start and are awaited for up to three seconds each in DisposeAsync.
    /// </summary>
    private Task? _pump;
    private Task? _supervisor;
    /// <summary>
    /// Clock time of the last report sent; starting ten seconds in the past means the first report
    /// never waits for a slot.
    /// </summary>
    private long _lastReportAt = -10_000;
    /// <summary>
    /// Report units of the last absolute report, or -1 for unknown: at startup, and after
    /// _forgetAbsolute is handled.
    /// </summary>
    private int _absX = -1, _absY = -1;
    /// <summary>
    /// Changes only when an absolute report actually moves the pointer, so a press at the same spot
    /// does not restart the settle wait.
    /// </summary>
    private long _lastAbsoluteMoveAt = -10_000;
    /// <summary>
    /// Set to 1 by the first DisposeAsync; later calls see 1 and return at once.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// Relative movement and wheel notches summed under _gate by Move and Wheel; they are sent as
    /// one report, or folded into the next RelativeButtons operation.
    /// </summary>
    private int _pendingDx, _pendingDy, _pendingWheel;
    /// <summary>
    /// Buttons held through relative reports; each relative report the pump builds from pending
    /// movement carries them.
    /// </summary>
    private MouseButtons _relativeButtons;
    private KeyModifiers _modifiers;
    /// <summary>
    /// Hover and drag keep only their latest target: a newer call overwrites the position and
    /// leaves the flag set.
    /// </summary>
    private bool _hoverDirty, _dragDirty;
    private int _hoverX, _hoverY, _dragX, _dragY;
    /// <summary>
    /// Signed points of scroll still owed, clamped to ±3000 by ScrollAt and drained by ScrollAsync.
    /// </summary>
    private double _scrollBacklogPt;
    private int _scrollX, _scrollY;
    /// <summary>
    /// Set when a relative report moved the pointer after the last absolute one; MoveAbsoluteAsync
    /// then resends the position, and PressAtAsync uses the longer settle.
    /// </summary>
    private bool _relativeSinceAbsolute;
    /// <summary>
    /// Guards the pending, hover, drag, scroll, keyboard and language state that is shared by the
    /// page's calls, the language timer and the pump.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>Whether an absolute press is still held down, where, and since when.</summary>
    private bool _pressed;
    /// <summary>
    /// The release is sent at these coordinates, wherever relative drag steps have carried the
    /// pointer since.
    /// </summary>
    private int _pressX, _pressY;
    /// <summary>
    /// The starting point of the MinPressMs wait in LiftAsync.
    /// </summary>
    private long _pressedAt;

    /// <summary>
    /// Where the computer's own pointer is estimated to be, in points of the phone picture, carried
    /// along by the relative reports that move it.
    /// </summary>
    private double _estimateXPt, _estimateYPt;

    /// <summary>Whether the peripheral's log says the phone has put its screen to sleep.</summary>
    private volatile bool _phoneAsleep;

    /// <summary>Until when, on <see cref="_clock"/>, the page's keep-awake switch holds; zero when it is off.</summary>
    private long _keepAwakeUntil;

    /// <summary>How long a language hold waits for another step before ending itself, in milliseconds.</summary>
    private const int LanguageHoldMs = 1500;
    /// <summary>
    /// One-shot timer, created disarmed; each LanguageStep rearms it, and it calls
    /// LanguageHoldTimedOut on a thread-pool thread.
    /// </summary>
    private readonly System.Threading.Timer _languageTimer;

    /// <summary>Whether the language switch modifier is being held between steps, how many steps it carried, and until when.</summary>
    private bool _languageHold;
    /// <summary>
    /// Counted for the log line that ends the hold.
    /// </summary>
    private int _languageSteps;
    /// <summary>
    /// The clock deadline that LanguageHoldTimedOut compares against to recognise a tick that fired
    /// before the latest step's deadline.
    /// </summary>
    private long _languageHoldUntil;
    /// <summary>
    /// The reason given by the step that began the hold, repeated when the hold ends.
    /// </summary>
    private string _languageWhy = string.Empty;
    /// <summary>
    /// Maximum count of one, so any number of Wake calls before the pump looks leave a single
    /// pending signal.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0, 1);
    /// <summary>
    /// FIFO of operations; page methods enqueue under _gate, and only the pump dequeues.
    /// </summary>
    private readonly ConcurrentQueue<Op> _ordered = new();
    /// <summary>
    /// Held non-modifier usages; when more than six are held, the set's enumeration order decides
    /// which six are reported.
    /// </summary>
    private readonly HashSet<byte> _pressedKeys = new();
    /// <summary>
    /// Cancelled by DisposeAsync to end both the pump and the supervisor.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// The one time base for pacing, settle waits, the keep-awake lease and the language hold.
    /// </summary>
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    /// <summary>Set when a host newly subscribes to absolute reports: the absolute position is no longer known.</summary>
    private volatile bool _forgetAbsolute;

    /// <summary>
    /// One queued instruction; each kind reads only its own fields and leaves the rest at their
    /// defaults.
    /// </summary>
    private readonly record struct Op(
        OpKind Kind,
        KeyModifiers Modifiers = KeyModifiers.None,
        byte[]? Usages = null,
        byte Consumer = 0,
        int DelayMs = 0,
        MouseButtons Buttons = MouseButtons.None,
        int Dx = 0,
        int Dy = 0,
        int Wheel = 0,
        int X = 0,
        int Y = 0);

    private enum OpKind
    {
        /// <summary>
        /// A complete keyboard report of modifiers and up to six usages, replacing whatever the
        /// previous one held.
        /// </summary>
        Keyboard,
        /// <summary>
        /// A single consumer-control usage; zero releases it.
        /// </summary>
        Consumer,
        /// <summary>
        /// A pause on the pump, which holds back everything queued behind it.
        /// </summary>
        Delay,

        /// <summary>Replaces the held buttons, then applies the whole moving delta in one relative report.</summary>
        RelativeButtons,

        /// <summary>Moves straight to a point and starts a press there, whether or not one was already being held.</summary>
        PointDown,

        /// <summary>Starts a press wherever the last absolute move left the pointer.</summary>
        PressInPlace,

        /// <summary>Lifts a held press, waiting out the minimum time iOS needs to see it.</summary>
        PointUp,

        /// <summary>Presses at the very bottom of the screen and drags up: the home gesture.</summary>
        HomeSwipe,

        /// <summary>Let go of everything the phone is waiting to be let go of.</summary>
        ReleaseAll,
    }

    /// <summary>Raised after the phone was nudged to keep its screen awake.</summary>
    public event Action? Nudged;

    /// <summary>Sets this link up; nothing is sent anywhere until <see cref="Start"/>.</summary>
    /// <param name="extendedReports">Adds the absolute pointer and consumer-control reports.</param>
    public HidLink(Action<string> log, bool extendedReports,
                                                                          Func<double> screenAspect)
    {
        _log = log;
        _extended = extendedReports;
        _screenAspect = screenAspect;
        // Due time Infinite keeps the timer from firing until LanguageStep arms it.
        _languageTimer = new System.Threading.Timer(_ => LanguageHoldTimedOut(), null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>Starts the connection to the computer, and the sender with it.</summary>
    public void Start()
    {
        // The pump may start before the supervisor has set a peripheral; anything requested in
        // that gap is discarded by DoNextAsync.
        _pump = Task.Run(() => PumpAsync(_stop.Token));
        _supervisor = Task.Run(() => SuperviseAsync(_stop.Token));
    }

    /// <summary>Moves the pointer by this much from wherever it is.</summary>
    public void Move(int dx, int dy)
    {
        // A zero move returns before touching the language hold, so it cannot end one.
        if (dx == 0 && dy == 0) return;
        lock (_gate)
        {
            // Any other input ends a held language switch first, so Control is restored before the
            // movement is sent.
            EndLanguageHoldLocked("the pointer was moved");
            _pendingDx += dx;
            _pendingDy += dy;
        }
        Wake();
    }

    /// <summary>Scrolls the page by this many notches.</summary>
    public void Wheel(int notches)
    {
        if (notches == 0) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the wheel was turned");
            _pendingWheel += notches;
        }
        Wake();
    }

    /// <summary>Presses or lets go of a button at wherever the pointer is.</summary>
    public void Button(MouseButtons button, bool down)
    {
        // With extended reports the primary button becomes an absolute press at the last absolute
        // position, rather than a relative button.
        if (_extended && button == MouseButtons.Primary)
        {
            lock (_gate)
            {
                EndLanguageHoldLocked("a mouse button was used");
                // Movement that has not been sent yet is queued ahead of the press, so it lands
                // before the press.
                if (_pendingDx != 0 || _pendingDy != 0 || _pendingWheel != 0)
                {
                    // The flushed report carries the current relative buttons, so any that are
                    // held stay down.
                    _ordered.Enqueue(new(OpKind.RelativeButtons, Buttons: _relativeButtons,
                                         Dx: _pendingDx, Dy: _pendingDy, Wheel: _pendingWheel));
                    _pendingDx = _pendingDy = _pendingWheel = 0;
                }
                // A release becomes PointUp, which does nothing when no absolute press is held.
                _ordered.Enqueue(new(down ? OpKind.PressInPlace : OpKind.PointUp));
            }
            Wake();
            return;
        }
        lock (_gate)
        {
            EndLanguageHoldLocked("a mouse button was used");
            // The bitmask is updated and sent together with the pending movement: Move(5,0)
            // followed by Button(Secondary, true) becomes one report with Secondary held and dx 5.
            if (down) _relativeButtons |= button;
            else _relativeButtons &= ~button;
            _ordered.Enqueue(new Op(OpKind.RelativeButtons, Buttons: _relativeButtons, Dx: _pendingDx, Dy: _pendingDy, Wheel: _pendingWheel));
            _pendingDx = _pendingDy = _pendingWheel = 0;
        }
        Wake();
    }

    /// <summary>Follows the finger across the picture: only acted on while no press is held.</summary>
    public void Hover(int x, int y)
    {
        // A no-op without extended reports, like the other absolute methods below.
        if (!_extended) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the pointer was moved");
            _hoverX = x;
            _hoverY = y;
            _hoverDirty = true;
        }
        Wake();
    }

    /// <summary>Presses the computer where the finger just touched.</summary>
    public void PointDown(int x, int y)
    {
        if (!_extended) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the picture was pressed");

            // A queued but unfinished hover is obsolete now — the press is what the computer is asked for.
            _hoverDirty = false;
            // A drag target left over from an earlier press would otherwise move the new press as
            // soon as it lands.
            _dragDirty = false;
            _ordered.Enqueue(new(OpKind.PointDown, X: x, Y: y));
        }
        Wake();
    }

    /// <summary>Drags while the pointer moves: a no-op until `PointDown`.</summary>
    public void DragTo(int x, int y)
    {
        if (!_extended) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the picture was dragged");
            _dragX = x;
            _dragY = y;
            // The pump acts on this only while a press is held, and PointDown clears it, so a
            // target given while nothing is pressed never moves anything.
            _dragDirty = true;
        }
        Wake();
    }

    /// <summary>Ends the current press, wherever the computer's pointer has been brought to.</summary>
    public void PointUp()
    {
        if (!_extended) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the picture was pressed");
            // Queued behind any press and drag operations, so it lifts only after they have run.
            _ordered.Enqueue(new(OpKind.PointUp));
        }
        Wake();
    }

    /// <summary>
    /// Scrolls the computer's page by `points` points of the phone's picture, dragging from the
    /// given point. Accumulates until the sender gets to it.
    /// </summary>
    public void ScrollAt(int x, int y, double points)
    {
        // Zero is ignored before the language hold is touched.
        if (!_extended || points == 0) return;
        lock (_gate)
        {
            EndLanguageHoldLocked("the picture was scrolled");
            _scrollX = x;
            _scrollY = y;
            // The grip is the last point given, and the backlog's sign is the direction; ±3000
            // bounds how long a burst of scrolling can keep the drag going.
            _scrollBacklogPt =
                Math.Clamp(_scrollBacklogPt + points, -3000, 3000);
        }
        Wake();
    }

    /// <summary>Switches keeping the phone's screen awake on (renewing the lease) or off.</summary>
    public void KeepAwake(bool on)
    {
        // Taken once, so the renewal and the check below use the same instant.
        var at = _clock.ElapsedMilliseconds;
        // The exchange returns the previous deadline: switching on renews the lease to 30 seconds
        // from now, and switching off writes zero.
        var was = Interlocked.Exchange(ref _keepAwakeUntil, on ? at + KeepAwakeLeaseMs : 0);
        // Logs only a change of state: "on" while the lease is still running just renews it
        // silently, and "off" after it has expired logs nothing.
        if (on != was > at) _log(on
            ? "[awake] keeping the iPhone's screen awake: switched on from the page"
            : "[awake] keeping the iPhone's screen awake: switched off (the tick was removed or the page was closed)");
    }
    /// <summary>
    /// The lease lapses on its own 30 seconds after the last "on", so the page has to keep asking.
    /// </summary>
    private bool KeepingAwake => Interlocked.Read(in _keepAwakeUntil) > _clock.ElapsedMilliseconds;

    /// <summary>Presses or lets go of a keyboard key, by its usage; at most six keys are reported at once.</summary>
    public void Key(byte usage, bool down)
    {
        lock (_gate)
        {
            EndLanguageHoldLocked("a key was pressed or let go");

            // Modifier usages are given their own bits in the report rather than entries in it, so a
            // modifier can be held down while another key is tapped.
            if (usage is >= 0xE0 and <= 0xE7)
            {
                // Modifier usages 0xE0 to 0xE7 map to bits 0 to 7; for example 0xE1 gives 1 << 1.
                var bit = (KeyModifiers)(1 << (usage - 0xE0));
                if (down) _modifiers |= bit;
                else _modifiers &= ~bit;
            }
            else if (down) _pressedKeys.Add(usage);
            else _pressedKeys.Remove(usage);
            // The array is a copy taken now, so each queued report carries the state at the time
            // of its call, not at the time it is sent.
            _ordered.Enqueue(new(OpKind.Keyboard, _modifiers, _pressedKeys.Take(6).ToArray()));
        }
        Wake();
    }

    /// <summary>Undoes anything this program has pressed and not yet let go.</summary>
    public void ReleaseAll()
    {
        lock (_gate)
        {
            // Local state is cleared before the operation is queued; anything already queued still
            // runs first.
            _pressedKeys.Clear();
            // Modifiers are cleared before the hold ends, so the report that EndLanguageHoldLocked
            // queues releases Control along with everything else.
            _modifiers = 0;
            EndLanguageHoldLocked("everything was let go");
            _relativeButtons = 0;
            _pendingDx = _pendingDy = _pendingWheel = 0;
            _hoverDirty = _dragDirty = false;
            _scrollBacklogPt = 0;
            // The pump also lifts any absolute press and clears consumer control when it reaches
            // this operation.
            _ordered.Enqueue(new(OpKind.ReleaseAll));
        }
        Wake();
    }

    /// <summary>
    /// Asks the phone to go to its home screen: through consumer control when the host has subscribed
    /// to it, otherwise through the keyboard.
    /// </summary>
    public void Home()
    {
        // Consumer control is used only when a host has subscribed to it; otherwise the keyboard
        // path is taken.
        if (_extended && _peripheral is { SubscribedConsumerClients: > 0 })
            ConsumerKey(0x04); // Home

        else HomeByKeyboard();
    }

    /// <summary>`Home`, through the keyboard: Command+H, then the held keys put back.</summary>
    public void HomeByKeyboard()
    {
        lock (_gate)
        {
            EndLanguageHoldLocked("«Домой» was pressed");
            // Command is pressed alone first, 30 ms before H joins it.
            _ordered.Enqueue(new(OpKind.Keyboard, KeyModifiers.LeftGui, Array.Empty<byte>()));
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            // H is held together with Command for MinPressMs.
            _ordered.Enqueue(new(OpKind.Keyboard, KeyModifiers.LeftGui, new byte[] { 0x0B }));
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: MinPressMs));
            // H is let go before Command, with another 30 ms gap.
            _ordered.Enqueue(new(OpKind.Keyboard, KeyModifiers.LeftGui, Array.Empty<byte>()));
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            // The keys that were held when this was called are put back; if nothing was held, this
            // is an empty report.
            _ordered.Enqueue(new(OpKind.Keyboard, _modifiers, _pressedKeys.Take(6).ToArray()));
        }
        Wake();
    }

    /// <summary>Switches the phone's input language with Control+Space, pausing afterwards if asked to.</summary>
    public void SwitchLanguage(int pauseAfterMs)
    {
        lock (_gate)
        {
            EndLanguageHoldLocked("another language switch was due");
            // Release whatever is still pressed first, and put it all back afterwards, so that the
            // switch is a plain Control+Space.
            var wasOpen = _modifiers != 0 || _pressedKeys.Count > 0;
            // Without this release, a held Shift or letter would merge into the Control+Space
            // chord.
            if (wasOpen)
            {
                QueueKeyboard(KeyModifiers.None);
                _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            }

            // Control goes down alone, then Space joins it for MinPressMs, then Space and then
            // Control are let go, each 30 ms apart.
            QueueKeyboard(KeyModifiers.LeftCtrl);
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            QueueKeyboard(KeyModifiers.LeftCtrl, 0x2C);
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: MinPressMs));
            QueueKeyboard(KeyModifiers.LeftCtrl);
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            QueueKeyboard(KeyModifiers.None);
            // The optional pause comes before the held keys are put back, so the phone has time to
            // change language first.
            if (pauseAfterMs > 0) _ordered.Enqueue(new(OpKind.Delay, DelayMs: pauseAfterMs));
            // Restoring is skipped when nothing was held, because the empty report before it
            // already matches.
            if (wasOpen) QueueKeyboard(_modifiers, _pressedKeys.Take(6).ToArray());
        }
        Wake();
    }

    /// <summary>Queues a keyboard report.</summary>
    private void QueueKeyboard(KeyModifiers modifiers, params byte[] usages)
        => _ordered.Enqueue(new(OpKind.Keyboard, modifiers, usages));

    /// <summary>
    /// One step of a held language switch: Control is held down across steps and Space is tapped once
    /// per step, so the phone's language picker stays open. The hold ends on its own after
    /// <see cref="LanguageHoldMs"/> without another step, or when anything else is sent.
    /// </summary>
    /// <param name="why">Written to the log with how many steps the hold ended up carrying and why it ended.</param>
    /// <returns>Which step of the walk this is, counting from 1.</returns>
    public int LanguageStep(string why)
    {
        int step;
        lock (_gate)
        {
            // The first step of a hold clears any held keys and presses Control alone; later steps
            // only tap Space under the Control already held.
            if (!_languageHold)
            {
                if (_modifiers != 0 || _pressedKeys.Count > 0)
                {
                    QueueKeyboard(KeyModifiers.None);
                    _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
                }
                QueueKeyboard(KeyModifiers.LeftCtrl);
                _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
                _languageHold = true;
                _languageSteps = 0;
                _languageWhy = why;
            }
            QueueKeyboard(KeyModifiers.LeftCtrl, 0x2C);
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: MinPressMs));
            QueueKeyboard(KeyModifiers.LeftCtrl);
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
            // The returned count starts at 1 with the step that began the hold.
            step = ++_languageSteps;
            // Each step pushes the deadline and the timer 1.5 s into the future, so the hold ends
            // 1.5 s after its last step.
            _languageHoldUntil = _clock.ElapsedMilliseconds + LanguageHoldMs;
            // Throws ObjectDisposedException once DisposeAsync has disposed the timer; the hold is
            // then ended at once, so Control is not left down.
            try { _languageTimer.Change(LanguageHoldMs, Timeout.Infinite); }
            catch (ObjectDisposedException) { // Dispose won the race
                EndLanguageHoldLocked("the program is closing"); }
        }
        Wake();
        return step;
    }

    /// <summary>Whether a hold that has begun (`LanguageStep`) is still going.</summary>
    public bool LanguageHoldActive
    {
        // Read under the gate, because the timer callback and the pump change this flag.
        get { lock (_gate) return _languageHold; }
    }

    /// <summary>Releases a language hold that is no longer wanted.</summary>
    public void EndLanguageHold(string why)
    {
        // Wake lets the pump send the restoring report right away.
        lock (_gate) EndLanguageHoldLocked(why);
        Wake();
    }

    private void LanguageHoldTimedOut()
    {
        lock (_gate)
        {
            // A tick that lost the race with a step queued under the same gate: the step has
            // restarted the clock.
            if (!_languageHold || _clock.ElapsedMilliseconds < _languageHoldUntil - 50) return;
            // The 50 ms margin lets a tick that fires a little early still count: a step at t=1000
            // sets the deadline to 2500, and a tick at 2460 still ends the hold, while a stale
            // tick at 1600 returns.
            EndLanguageHoldLocked("the button was not pressed again for a second and a half");
        }
        Wake();
    }

    /// <summary>
    /// Requires _gate to be held; it is called at the start of almost every page method, so another
    /// input ends a hold before that input's own reports are queued.
    /// </summary>
    private void EndLanguageHoldLocked(string why)
    {
        // No hold means nothing is queued and nothing is logged.
        if (!_languageHold) return;
        _languageHold = false;
        StopLanguageTimer();
        // Puts back the current modifiers and keys, which releases Control unless Control is
        // itself among them.
        QueueKeyboard(_modifiers, _pressedKeys.Take(6).ToArray());
        _ordered.Enqueue(new(OpKind.Delay, DelayMs: 30));
        _log($"[lang ] language switch sent to the phone ({_languageWhy}): {_languageSteps} step(s) in one go; ended because {why}");
    }

    private void StopLanguageTimer()
    {
        // Disposal may already have happened, so a disposed timer is ignored.
        try { _languageTimer.Change(Timeout.Infinite, Timeout.Infinite); }
        catch (ObjectDisposedException) { }
    }

    [Conditional("DEBUG")]
    private void TraceQueued(string what)
    {
    }

    /// <summary>The home gesture: a press at the very bottom of the screen dragged upwards.</summary>
    public void HomeBySwipe()
    {
        // With absolute reports, the whole gesture runs as one operation on the pump.
        if (_extended)
        {
            lock (_gate)
            {
                EndLanguageHoldLocked("«Домой жестом» was pressed");
                _ordered.Enqueue(new(OpKind.HomeSwipe));
            }
            Wake();
            return;
        }
        // Without absolute reports: push the pointer far off the bottom, then press and drag up.
        lock (_gate)
        {
            EndLanguageHoldLocked("«Домой жестом» was pressed");

            // Pending movement and held buttons are dropped, because the gesture sends its own
            // movement.
            _pendingDx = _pendingDy = _pendingWheel = 0;
            _relativeButtons = 0;
            // An empty report first releases whatever relative buttons were held.
            _ordered.Enqueue(new(OpKind.RelativeButtons));
            for (var i = 0; i < 8; i++)
            {
                // Eight reports of 400 units each, 3200 in all, before the press.
                _ordered.Enqueue(new(OpKind.RelativeButtons, Dy: 400)); // far off the bottom
            }
            // 80 ms between the push and the press.
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 80));
            // The press starts where the push left the pointer.
            _ordered.Enqueue(new(OpKind.RelativeButtons, Buttons: MouseButtons.Primary));
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 40));
            for (var i = 0; i < 14; i++)
            {
                // Fourteen steps of 28 units each carry the press 392 units up, with Primary held
                // in every report.
                _ordered.Enqueue(new(OpKind.RelativeButtons, Buttons: MouseButtons.Primary, Dy: -28));
            }
            // An empty report releases Primary.
            _ordered.Enqueue(new(OpKind.RelativeButtons));
        }
        Wake();
    }

    /// <summary>Asks the phone to show or hide its own software keyboard, through consumer control.</summary>
    public void ToggleScreenKeyboard()
    {
        // Does nothing without extended reports.
        if (_extended) ConsumerKey(0x01);
    }

    /// <summary>
    /// The usage is held for 50 ms and then released with a zero report.
    /// </summary>
    private void ConsumerKey(byte key)
    {
        lock (_gate)
        {
            EndLanguageHoldLocked("a button of the column was pressed");
            _ordered.Enqueue(new(OpKind.Consumer, Consumer: key));
            _ordered.Enqueue(new(OpKind.Delay, DelayMs: 50));
            _ordered.Enqueue(new(OpKind.Consumer, Consumer: 0));
        }
        Wake();
    }

    /// <summary>A snapshot of the link, for the page.</summary>
    /// <returns>The link's state.</returns>
    public HidStatus GetStatus()
    {
        // The peripheral is read once, so every field of the status comes from the same instance.
        var p = _peripheral;
        // No peripheral: reported as not running, with the last error and the keep-awake lease.
        if (p is null) return new HidStatus(false, "нет", false, null, 0, 0, false, _error, _extended, false, false, KeepingAwake);
        try
        {
            var hosts = p.Hosts();
            var selectedId = p.SelectedHostId;
            // The selected host is matched by device id, ignoring case.
            var selected = hosts.FirstOrDefault(h => string.Equals(h.DeviceId, selectedId, StringComparison.OrdinalIgnoreCase));
            // True only when a host is selected and the peripheral is not a local target.
            var loopback = selected is not null && !p.IsLocalTarget;
            var on = true; // Started: SuperviseAsync retries until it gets through
            var state = p.AdvertisementStatus.ToString();
            var anyone = hosts.Count > 0;
            var who = (selected ?? hosts.FirstOrDefault())?.Display;
            // Absolute control is reported only with extended reports, a selected host, and an
            // absolute subscriber; sleep is reported only while a mouse client is subscribed.
            return new HidStatus(on, state, anyone, who, p.SubscribedMouseClients, p.SubscribedKeyboardClients,
                                 loopback, _error, _extended, _extended && loopback && p.SubscribedAbsoluteClients > 0,
                                 _phoneAsleep && p.SubscribedMouseClients > 0, KeepingAwake);
        }
        catch (Exception ex)
        {
            // A failure while reading is turned into a status that carries the exception's message
            // instead of being thrown to the page.
            return new HidStatus(true, "?", false, null, 0, 0, false, ex.Message, _extended, false, false, KeepingAwake);
        }
    }

    /// <summary>Starts the peripheral and restarts it when it stops advertising for a reason it cannot report.</summary>
    private async Task SuperviseAsync(CancellationToken cancellation)
    {
        // Set to the clock time at which advertising was first seen stopped, and null while things
        // are healthy.
        long? notAdvertisingSince = null;
        var clock = Stopwatch.StartNew();
        // Subscriber count from the previous pass, so a change from zero can be detected.
        var absoluteListeners = 0;
        while (!cancellation.IsCancellationRequested)
        {
            try
            {
                var peripheral = _peripheral;
                if (peripheral is null)
                {
                    peripheral = await StartPeripheralAsync();
                    // If starting fails, the supervisor waits 5 s and tries again, for example
                    // when the mutex is taken or StartAsync throws.
                    if (peripheral is null) { await Task.Delay(TimeSpan.FromSeconds(5), cancellation); continue; }
                    _peripheral = peripheral;
                    // A fresh peripheral starts with no stall timer and no absolute subscribers.
                    notAdvertisingSince = null;
                    absoluteListeners = 0;
                }

                var hosts = peripheral.Hosts();
                if (hosts.Count > 0)
                {
                    var selected = peripheral.SelectedHostId;
                    // A new host is chosen when the peripheral is a local target, when nothing is
                    // selected, or when the selected host is no longer listed.
                    if (peripheral.IsLocalTarget || selected is null ||
                        !hosts.Any(h => string.Equals(h.DeviceId, selected, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Host names are read first, so the preferred host can be found by name.
                        await peripheral.RefreshHostNamesAsync();
                        // The list is read again after the refresh so that the names are filled
                        // in.
                        hosts = peripheral.Hosts();
                        var target = PreferredHost(hosts);
                        // The chosen host is logged only when SelectHost accepts it.
                        if (target >= 0 && peripheral.SelectHost(target)) _log($"[target] -> {hosts[target].Display}");
                    }
                }

                if (_extended)
                {
                    var count = peripheral.SubscribedAbsoluteClients;
                    // A host that has just subscribed to absolute reports has not seen any position yet.
                    if (count > 0 && absoluteListeners == 0) _forgetAbsolute = true;
                    // A rise from zero subscribers sets _forgetAbsolute, and the pump resets the
                    // known position and press before its next step.
                    absoluteListeners = count;
                }

                // Counted as healthy when advertising has started or any host is known.
                if (peripheral.AdvertisementStatus == Windows.Devices.Bluetooth.GenericAttributeProfile.GattServiceProviderAdvertisementStatus.Started || hosts.Count > 0)
                {
                    notAdvertisingSince = null;
                    _error = null;
                }
                else
                {
                    // ??= keeps the moment the stall began, across the 500 ms passes.
                    notAdvertisingSince ??= clock.ElapsedMilliseconds;
                    _error = Lang.T("Bluetooth на компьютере не отвечает (возможно, выключен).");
                    // Not advertising for fifteen seconds: take the peripheral down and start it over.
                    if (clock.ElapsedMilliseconds - notAdvertisingSince > 15000)
                    {
                        // More than 15000 ms without advertising or hosts triggers a restart.
                        _log($"[supervisor] advertising is {peripheral.AdvertisementStatus}; restarting the peripheral");
                        // Cleared before disposing, so the pump stops sending to the old instance
                        // and discards its queue.
                        _peripheral = null;
                        await peripheral.DisposeAsync();
                        // The mutex is released only after disposal, so no other program takes the
                        // radio while the old peripheral is still up.
                        ReleaseRadioMutex();
                        notAdvertisingSince = null;
                        // Skips the 500 ms wait, so the next pass starts a new peripheral at once.
                        continue;
                    }
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) { _log("[supervisor] " + ex.Message); }

            // Polled twice a second.
            try { await Task.Delay(TimeSpan.FromMilliseconds(500), cancellation); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>
    /// Only one Bluetooth peripheral exists at a time, across this program and every other one that
    /// takes `Local\BleHid.Peripheral`: two would otherwise fight over the same GATT publication.
    /// </summary>
    private async Task<BleHidPeripheral?> StartPeripheralAsync()
    {
        // Whether the named mutex was newly created decides ownership: the handle kept in
        // _radioMutex keeps the name alive until ReleaseRadioMutex.
        var mutex = new NamedMutex(@"Local\BleHid.Peripheral", out var isFirst);
        if (!isFirst)
        {
            // Another holder exists, so this handle is closed and the supervisor retries in 5 s.
            mutex.Dispose();
            _error = Lang.T("Bluetooth уже занят другой программой BleHid. Закройте её.");
            return null;
        }
        _radioMutex = mutex;
        var peripheral = new BleHidPeripheral(localTarget: true, extendedReports: _extended);
        // A new peripheral has not reported sleep yet.
        _phoneAsleep = false;
        // Subscribed before StartAsync, so early log lines update the sleep flag too.
        peripheral.Log += OnPeripheralLog;
        try
        {
            await peripheral.StartAsync();
            _error = null;
            return peripheral;
        }
        catch (Exception ex)
        {
            _log("[start] failed: " + ex.Message);
            _error = Lang.F("Не удалось включить управление по Bluetooth: {0}", ex.Message);
            await peripheral.DisposeAsync();
            // Freed after a failed start, so the retry can create the mutex again.
            ReleaseRadioMutex();
            return null;
        }
    }

    private void OnPeripheralLog(string line)
    {
        // A logged write of 0x00 marks the phone asleep and 0x01 awake; other lines leave the flag
        // unchanged.
        if (line.Contains("control point <- 0x00", StringComparison.Ordinal)) _phoneAsleep = true;
        else if (line.Contains("control point <- 0x01", StringComparison.Ordinal)) _phoneAsleep = false;
        _log(line);
    }
    private void ReleaseRadioMutex()
    {
        // Safe to call more than once: the field is null after the first call.
        _radioMutex?.Dispose();
        _radioMutex = null;
    }

    private static int PreferredHost(IReadOnlyList<HostTarget> hosts)
    {
        // The first host whose name contains "iPhone", ignoring case; otherwise the first host; -1
        // for an empty list.
        for (var i = 0; i < hosts.Count; i++)
            if (hosts[i].Name is { } name && name.Contains("iPhone", StringComparison.OrdinalIgnoreCase)) return i;
        return hosts.Count > 0 ? 0 : -1;
    }

    /// <summary>Wakes the sender if there is anything new for it to send.</summary>
    private void Wake()
    {
        // SemaphoreFullException means a wake is already pending.
        try { _signal.Release(); }
        catch (SemaphoreFullException) { /* already awake */ }
    }

    /// <summary>
    /// Waits to be woken (or a second at most), sends everything that is outstanding, and then, with
    /// nothing left, nudges the phone if it is to be kept awake.
    /// </summary>
    private async Task PumpAsync(CancellationToken cancellation)
    {
        while (!cancellation.IsCancellationRequested)
        {
            // The one-second timeout gives the keep-awake check a pass at least once a second even
            // without requests.
            try { await _signal.WaitAsync(1000, cancellation); }
            catch (OperationCanceledException) { break; }

            try
            {
                // Drains until DoNextAsync reports that nothing is left; another exception is
                // logged, and whatever remains is picked up on the next pass.
                while (await DoNextAsync(cancellation)) { }
                // Runs only after the drain, so a nudge never cuts in between queued reports.
                await NudgeToStayAwakeAsync(cancellation);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) { _log("[send] " + ex.Message); }
        }
    }

    /// <summary>
    /// While the keep-awake switch is on and nothing has been sent for a while, moves the pointer one
    /// unit and back so the phone's screen stays on.
    /// </summary>
    private async Task NudgeToStayAwakeAsync(CancellationToken cancellation)
    {
        // No nudge when the lease has lapsed, a press is held, or the phone has reported its
        // screen asleep.
        if (!KeepingAwake || _pressed || _phoneAsleep) return;
        // Only after 20 s without any report; each nudge resets _lastReportAt, so nudges come
        // about 20 s apart.
        if (_clock.ElapsedMilliseconds - _lastReportAt < KeepAwakeQuietMs) return;

        var peripheral = _peripheral;
        // Needs a running peripheral that is not a local target and has a mouse subscriber.
        if (peripheral is null || peripheral.IsLocalTarget || peripheral.SubscribedMouseClients == 0) return;

        MouseButtons buttons;
        lock (_gate) buttons = _relativeButtons;
        // Both nudge reports carry no buttons, so they would release any relative button that is
        // held.
        if (buttons != MouseButtons.None) return;

        // One unit right and one back: the pointer ends where it was, but _relativeSinceAbsolute
        // is now set.
        await SendRelativeAsync(peripheral, MouseButtons.None, 1, 0, 0, cancellation);
        await SendRelativeAsync(peripheral, MouseButtons.None, -1, 0, 0, cancellation);
        // An exception from a handler is logged instead of stopping the pump.
        try { Nudged?.Invoke(); }
        catch (Exception ex) { _log("[hid  ] " + ex.GetType().Name + ": " + ex.Message); }
    }

    /// <summary>Carries out one outstanding thing; false when nothing was left to do.</summary>
    private async Task<bool> DoNextAsync(CancellationToken cancellation)
    {
        var peripheral = _peripheral;
        if (peripheral is null)
        {
            // Bluetooth is not running: nothing queued can be sent, so it is dropped, along with
            // any language hold.
            while (_ordered.TryDequeue(out _)) { }
            // With no peripheral, all pending, hover, drag and scroll state is dropped too, and a
            // language hold is forgotten without queuing its restoring report.
            lock (_gate)
            {
                _pendingDx = _pendingDy = _pendingWheel = 0;
                _hoverDirty = _dragDirty = false;
                _scrollBacklogPt = 0;
                if (_languageHold)
                {
                    _languageHold = false;
                    StopLanguageTimer();
                    _log($"[lang ] the language button's walk of {_languageSteps} step(s) is forgotten: Bluetooth is not running");
                }
            }
            // The press is forgotten, because there is no host left to release it on.
            _pressed = false;
            return false;
        }

        if (_forgetAbsolute)
        {
            // Consumed here on the pump thread, so the reset happens between operations, never
            // during one.
            _forgetAbsolute = false;
            _absX = _absY = -1;
            _pressed = false;
        }

        // Queued gestures go first, in order.
        if (_ordered.TryDequeue(out var op))
        {
            // A queued operation always goes before drags, scrolls, hovers and summed movement.
            await ExecuteAsync(peripheral, op, cancellation);
            return true;
        }

        // While a press is held, a drag step comes next; if there is no drag to make, control
        // falls through to relative movement.
        if (_pressed)
        {
            // What is held down drags while the finger keeps moving.
            if (await DragStepAsync(peripheral, cancellation)) return true;
        }
        else
        {
            // A hover: only its most recent position matters.
            bool scroll; bool hovering; int hx, hy;
            lock (_gate)
            {
                // Scrolls of less than one point wait until more backlog builds up.
                scroll = Math.Abs(_scrollBacklogPt) >= 1;
                hovering = _hoverDirty;
                hx = _hoverX; hy = _hoverY;
                // The hover flag is cleared only when no scroll comes first, so the hover is still
                // pending after the scroll.
                if (hovering && !scroll) _hoverDirty = false;
            }

            // Scrolls are carried out before hovering; the hover is kept for afterwards.
            if (scroll)
            {
                await ScrollAsync(peripheral, cancellation);
                return true;
            }

            if (hovering)
            {
                // Only the latest hover position is sent.
                await MoveAbsoluteAsync(peripheral, hx, hy, cancellation);
                return true;
            }
        }

        // Relative movement waits for its slot, and gives way to anything queued meanwhile.
        int dx, dy, wheel;
        // A first look, to skip the slot wait when there is nothing to send.
        lock (_gate) { dx = _pendingDx; dy = _pendingDy; wheel = _pendingWheel; }
        if (dx == 0 && dy == 0 && wheel == 0) return false;

        await WaitForSlotAsync(peripheral, cancellation);
        // An operation queued during the wait goes first; the movement stays pending, and
        // returning true makes the drain loop call again.
        if (!_ordered.IsEmpty) return true;

        MouseButtons buttons;
        lock (_gate)
        {
            // Read again after the wait, so movement added meanwhile goes into the same report.
            dx = _pendingDx; dy = _pendingDy; wheel = _pendingWheel;
            buttons = _relativeButtons;
            _pendingDx = _pendingDy = _pendingWheel = 0;
        }
        // Can be zero again if ReleaseAll cleared the movement during the wait.
        if (dx != 0 || dy != 0 || wheel != 0) await SendRelativeAsync(peripheral, buttons, dx, dy, wheel, cancellation);
        return true;
    }

    /// <summary>Carries out one queued instruction from the page.</summary>
    private async Task ExecuteAsync(BleHidPeripheral peripheral, Op op, CancellationToken cancellation)
    {
        switch (op.Kind)
        {
            case OpKind.Delay:
                // Cancellation here ends the pump through PumpAsync.
                await Task.Delay(op.DelayMs, cancellation);
                break;

            case OpKind.Keyboard:
                // Every report kind waits for the slot before sending and records its time
                // afterwards.
                await WaitForSlotAsync(peripheral, cancellation);
                await peripheral.SendKeyboardAsync(op.Modifiers, op.Usages ?? Array.Empty<byte>());
                _lastReportAt = _clock.ElapsedMilliseconds;
                break;

            case OpKind.Consumer:
                await WaitForSlotAsync(peripheral, cancellation);
                await peripheral.SendConsumerAsync(op.Consumer);
                _lastReportAt = _clock.ElapsedMilliseconds;
                break;

            case OpKind.RelativeButtons:
                await SendRelativeAsync(peripheral, op.Buttons, op.Dx, op.Dy, op.Wheel, cancellation);
                break;

            case OpKind.PointDown:
                // A press that is still held is lifted before the new one begins, so two presses
                // never merge.
                if (_pressed) await LiftAsync(peripheral, cancellation);
                await PressAtAsync(peripheral, op.X, op.Y, cancellation);
                break;

            case OpKind.PressInPlace:
                if (!_pressed)
                {
                    // If the position is unknown, the pointer first moves to 16383,16383, half of
                    // the 32767 maximum on each axis, and waits the longer settle.
                    if (_absX < 0) { await MoveAbsoluteAsync(peripheral, 16383, 16383, cancellation); await WaitUntilAsync(_lastAbsoluteMoveAt + SettleAfterUnknownMs, cancellation); }
                    // Presses at the known position; the drag estimate is not updated here.
                    await SendAbsoluteAsync(peripheral, MouseButtons.Primary, _absX, _absY, cancellation);
                    _pressed = true;
                    _pressX = _absX;
                    _pressY = _absY;
                    _pressedAt = _clock.ElapsedMilliseconds;
                }
                break;

            case OpKind.PointUp:
                await LiftAsync(peripheral, cancellation);
                break;

            case OpKind.HomeSwipe:
                // A press already held is lifted first; then press at the bottom and drag up.
                if (_pressed) await LiftAsync(peripheral, cancellation);
                // Presses at the middle of the width, 200 units short of the 32767 maximum height.
                await PressAtAsync(peripheral, 16383, 32567, cancellation);
                var gripPt = ToPoints(0, HidReports.AbsoluteMax).y;
                // The goal is 40% of the screen height upwards: with aspect 2.17 the height is
                // about 852.8 pt, so the drag travels about 341 pt.
                var goalYPt = _estimateYPt - gripPt * 0.4;
                // Steps of up to 30 pt until the estimate passes the goal, or until the distance
                // left is under the table's smallest step.
                while (_estimateYPt > goalYPt
                       && await StepTowardsAsync(peripheral, 0, goalYPt - _estimateYPt, ScrollMaxStepPt, cancellation)) { }
                await LiftAsync(peripheral, cancellation);
                break;

            case OpKind.ReleaseAll:
                // Keys are released first, then relative buttons, then any absolute press, then
                // consumer control, each waiting for its own slot.
                await WaitForSlotAsync(peripheral, cancellation);
                await peripheral.ReleaseKeysAsync();
                _lastReportAt = _clock.ElapsedMilliseconds;
                await SendRelativeAsync(peripheral, MouseButtons.None, 0, 0, 0, cancellation);
                if (_extended)
                {
                    if (_pressed) await LiftAsync(peripheral, cancellation);
                    await WaitForSlotAsync(peripheral, cancellation);
                    await peripheral.SendConsumerAsync(0);
                    _lastReportAt = _clock.ElapsedMilliseconds;
                }
                break;
        }
    }

    /// <summary>Waits until the host is allowed to be sent another report, in whatever is left over of its interval since the last one.</summary>
    private async Task WaitForSlotAsync(BleHidPeripheral peripheral, CancellationToken cancellation)
    {
        // The host's own report interval, kept between this program's fastest rate and SettleMs.
        var interval = Math.Clamp(peripheral.MouseReportIntervalMs(MinReportIntervalMs), MinReportIntervalMs, SettleMs);
        // The host's interval is clamped between 15 and 100 ms. For example, with a 15 ms interval
        // and the last report at 1000, a call at 1008 waits 7 ms.
        var wait = _lastReportAt + interval - _clock.ElapsedMilliseconds;
        if (wait > 0) await Task.Delay((int)wait, cancellation);
    }

    /// <summary>Waits until the clock reaches `time`, without waiting at all once it has.</summary>
    private async Task WaitUntilAsync(long time, CancellationToken cancellation)
    {
        // No wait once the time has already passed.
        var wait = time - _clock.ElapsedMilliseconds;
        if (wait > 0) await Task.Delay((int)wait, cancellation);
    }

    /// <summary>One relative report: the pointer's held buttons, moved by the given units.</summary>
    private async Task SendRelativeAsync(BleHidPeripheral peripheral, MouseButtons buttons,
                                          int dx, int dy, int wheel, CancellationToken cancellation)
    {
        await WaitForSlotAsync(peripheral, cancellation);
        await peripheral.SendMouseAsync(buttons, dx, dy, wheel);
        // Recorded after the send, so the next slot is counted from when this report went out.
        _lastReportAt = _clock.ElapsedMilliseconds;

        // The pointer is no longer where the last absolute report put it.
        if (dx != 0 || dy != 0) _relativeSinceAbsolute = true;
    }

    /// <summary>One absolute report: where the pointer is, and which buttons it has pressed.</summary>
    private async Task SendAbsoluteAsync(BleHidPeripheral peripheral, MouseButtons buttons, int x, int y, CancellationToken cancellation)
    {
        await WaitForSlotAsync(peripheral, cancellation);
        await peripheral.SendAbsolutePointerAsync(buttons, x, y);
        _lastReportAt = _clock.ElapsedMilliseconds;
        // A report at the same coordinates does not restart the settle wait.
        if (x != _absX || y != _absY) _lastAbsoluteMoveAt = _lastReportAt;
        _absX = x;
        _absY = y;
    }

    /// <summary>Moves the computer's pointer to these report units.</summary>
    private async Task MoveAbsoluteAsync(BleHidPeripheral peripheral, int x, int y, CancellationToken cancellation)
    {
        // Clamped to the report range of 0 to 32767.
        x = Math.Clamp(x, 0, HidReports.AbsoluteMax);
        y = Math.Clamp(y, 0, HidReports.AbsoluteMax);
        if (x == _absX && y == _absY)
        {
            // The pointer is already there, unless relative reports have moved it since.
            if (!_relativeSinceAbsolute) return;

            // The same absolute report again would not be taken as a move: step aside first.
            var aside = x >= 8 ? x - 8 : x + 8;
            // The aside step is 8 units, towards the inside: x=4 steps to 12, and x=100 steps to
            // 92.
            await SendAbsoluteAsync(peripheral, MouseButtons.None, aside, y, cancellation);
        }
        await SendAbsoluteAsync(peripheral, MouseButtons.None, x, y, cancellation);
        // The pointer is known again after this report.
        _relativeSinceAbsolute = false;
    }

    /// <summary>Moves to a point, waits for the move to settle, and presses there.</summary>
    private async Task PressAtAsync(BleHidPeripheral peripheral, int x, int y, CancellationToken cancellation)
    {
        x = Math.Clamp(x, 0, HidReports.AbsoluteMax);
        y = Math.Clamp(y, 0, HidReports.AbsoluteMax);

        // Captured before the move, which clears _relativeSinceAbsolute.
        var cameFromUnknown = _absX < 0 || _relativeSinceAbsolute;
        await MoveAbsoluteAsync(peripheral, x, y, cancellation);

        // A pointer whose previous position was unknown takes longer to settle.
        await WaitUntilAsync(_lastAbsoluteMoveAt + (cameFromUnknown ? SettleAfterUnknownMs : SettleMs), cancellation);
        // Waits 100 ms after the move, or 200 ms when the previous position was unknown; then the
        // press is sent at the same spot.
        await SendAbsoluteAsync(peripheral, MouseButtons.Primary, x, y, cancellation);

        _pressed = true;
        _pressX = x;
        _pressY = y;
        _pressedAt = _clock.ElapsedMilliseconds;

        // The drag estimate starts at the press point, converted to points, and StepTowardsAsync
        // measures from here.
        var (xPt, yPt) = ToPoints(x, y);
        _estimateXPt = xPt;
        _estimateYPt = yPt;

        // A short pause so that nothing follows the press too soon.
        await Task.Delay(AfterPressMs, cancellation);
    }

    /// <summary>Holds the press down for the minimum time iOS needs to see it, and lets go there.</summary>
    /// <remarks>A no-op when nothing is pressed.</remarks>
    private async Task LiftAsync(BleHidPeripheral peripheral, CancellationToken cancellation)
    {
        // Nothing held, so nothing is sent.
        if (!_pressed) return;

        // Keeps the press down for at least 60 ms from when it began.
        await WaitUntilAsync(_pressedAt + MinPressMs, cancellation);
        // Released at the press coordinates by an absolute report.
        await SendAbsoluteAsync(peripheral, MouseButtons.None, _pressX, _pressY, cancellation);
        _pressed = false;
        // A drag target that is left over must not move the next press.
        lock (_gate) _dragDirty = false;
    }

    /// <summary>
    /// Carries the held press one step towards the point the drag is currently asked for; true while
    /// there is more to do.
    /// </summary>
    private async Task<bool> DragStepAsync(BleHidPeripheral peripheral, CancellationToken cancellation)
    {
        int targetX, targetY;
        lock (_gate)
        {
            // No drag requested: returning false lets DoNextAsync fall through to relative
            // movement.
            if (!_dragDirty) return false;
            targetX = _dragX;
            targetY = _dragY;
        }

        var (xPt, yPt) = ToPoints(targetX, targetY);
        // Steps of up to 84 pt, the table's largest row.
        if (await StepTowardsAsync(peripheral, xPt - _estimateXPt, yPt - _estimateYPt, DragTable[^1].Points, cancellation))
            return true;

        lock (_gate)
        {
            // Arrived: the drag is done unless a new point came in meanwhile.
            if (_dragX == targetX && _dragY == targetY) _dragDirty = false;
            // A target replaced during the step keeps the drag going, and true makes the pump come
            // back to it.
            return _dragDirty;
        }
    }

    /// <summary>
    /// Sends one relative report carrying the pointer at most `maxStepPt` points in `want*`'s
    /// direction, and moves the estimate by what that report is expected to cover. False, with
    /// nothing sent, when the wanted distance is under the smallest step of <see cref="DragTable"/>.
    /// </summary>
    private async Task<bool> StepTowardsAsync(BleHidPeripheral peripheral, double wantXPt, double wantYPt,
                                              double maxStepPt, CancellationToken cancellation)
    {
        var wantedPt = Math.Sqrt(wantXPt * wantXPt + wantYPt * wantYPt);
        // Under 0.30 pt, the smallest non-zero step, counts as arrived.
        if (wantedPt < DragTable[1].Points) return false;

        // Example: wanting 0,-100 with a 30 pt cap gives UnitsFor(30) = 22, so dy = round(22 ×
        // -100 / 100) = -22 and dx = 0.
        var units = UnitsFor(Math.Min(wantedPt, maxStepPt));
        var dx = (int)Math.Round(units * wantXPt / wantedPt);
        var dy = (int)Math.Round(units * wantYPt / wantedPt);
        // Never a report that does nothing: at least one unit along the larger axis.
        if (dx == 0 && dy == 0)
        {
            // Rounding can leave both at zero; one unit along the larger axis keeps the pointer
            // moving.
            if (Math.Abs(wantXPt) >= Math.Abs(wantYPt)) dx = Math.Sign(wantXPt);
            else dy = Math.Sign(wantYPt);
        }

        await SendRelativeAsync(peripheral, MouseButtons.None, dx, dy, 0, cancellation);

        // The estimate advances by what the sent units cover, not by what was wanted: -22 units
        // covers PointsFor(22) ≈ 27.9 pt upwards.
        var sentUnits = Math.Sqrt((double)dx * dx + (double)dy * dy);
        var sentPt = PointsFor(sentUnits);
        // The sent length is at least one unit, so there is no division by zero.
        _estimateXPt += sentPt * dx / sentUnits;
        _estimateYPt += sentPt * dy / sentUnits;
        return true;
    }

    /// <summary>
    /// Carries the scroll backlog out as a drag: presses at the grip point and moves in steps,
    /// pressing anew after a long carry, until the backlog has rested or something else is queued.
    /// </summary>
    private async Task ScrollAsync(BleHidPeripheral peripheral, CancellationToken cancellation)
    {
        int gripX, gripY;
        double startYPt;
        lock (_gate)
        {
            gripX = _scrollX;
            gripY = _scrollY;
            // The backlog is read but not taken here; the loop below takes it.
            startYPt = _scrollBacklogPt;
        }
        // The full screen height in points, for example 852.8 with aspect 2.17.
        var screenHeightPt = ToPoints(0, HidReports.AbsoluteMax).y;

        // Keep the grip where the drag has room to travel.
        var (_, gripHeightPt) = ToPoints(gripX, gripY);
        // When the grip sits where the drag would run out of room, it moves to a fixed row: 20315
        // for a negative backlog below 45% of the height, 12451 for a positive one above 55%; x is
        // kept.
        if (startYPt < 0 && gripHeightPt < screenHeightPt * 0.45)
            gripY = 20315;
        else if (startYPt > 0 && gripHeightPt > screenHeightPt * 0.55) gripY = 12451;

        // After 30% of the height, about 256 pt at aspect 2.17, the press is renewed at the grip.
        double carryLimitPt = screenHeightPt * 0.30;

        await PressAtAsync(peripheral, gripX, gripY, cancellation);
        // The base for measuring how far this press has carried.
        var startEstimateYPt = _estimateYPt;
        var remaining = 0.0;
        var restingSince = _clock.ElapsedMilliseconds;
        // Runs only while the queue is empty: a queued operation ends the scroll, which lifts the
        // press, and the operation then runs.
        while (_ordered.IsEmpty)
        {
            lock (_gate)
            {
                // New backlog that arrives during the scroll joins what is left.
                remaining += _scrollBacklogPt;
                _scrollBacklogPt = 0;
            }

            var wantedPt = Math.Abs(remaining);
            if (wantedPt >= DragTable[1].Points)
            {
                // A share of what is left while there is much of it, small steps for the tail.
                var stepPt = wantedPt <= ScrollTailPt ? Math.Min(wantedPt, ScrollTailStepPt)
                             : Math.Clamp(wantedPt * ScrollShare, ScrollTailStepPt, ScrollMaxStepPt);

                // Examples: 500 pt left steps 30 (60 clamped); 100 pt steps 12; 40 pt steps 2.3;
                // 1.5 pt steps 1.5.
                var signedPt = Math.Sign(remaining) * stepPt;
                var before = _estimateYPt;
                if (!await StepTowardsAsync(peripheral, 0, signedPt, stepPt, cancellation))
                {
                    // Nothing could be sent, so the remainder is dropped.
                    remaining = 0;
                    continue;
                }

                // Subtracts what the estimate moved, so the rounding of one step is made up in the
                // next.
                remaining -= _estimateYPt - before;
                // Each step restarts the rest timer.
                restingSince = _clock.ElapsedMilliseconds;

                // Carried far enough with much still left: let go and press at the grip again.
                if (Math.Abs(_estimateYPt - startEstimateYPt) >= carryLimitPt
                    && Math.Abs(remaining) > ScrollTailPt)
                {
                    // Waits 150 ms at the far point, then lifts and presses again at the grip.
                    await Task.Delay(ScrollRestMs, cancellation);
                    await LiftAsync(peripheral, cancellation);
                    await PressAtAsync(peripheral, gripX, gripY, cancellation);
                    // The carry distance is measured from the new press.
                    startEstimateYPt = _estimateYPt;
                }
            }
            else
            {
                // Nothing left to carry: finished once it has rested for ScrollRestMs.
                remaining = 0;

                // Ends after 150 ms with nothing to carry, polling every 15 ms for new backlog
                // until then.
                if (_clock.ElapsedMilliseconds - restingSince >= ScrollRestMs) break;
                await Task.Delay(MinReportIntervalMs, cancellation);
            }
        }

        // Lifts on every exit: at rest, after an interruption by the queue, or on a dropped
        // remainder.
        await LiftAsync(peripheral, cancellation);
    }

    /// <summary>
    /// Converts report units to points of the phone's picture: x spans the screen width, y the width
    /// times the screen's aspect, which falls back to 2.17 when the supplied one is not sane.
    /// </summary>
    private (double x, double y) ToPoints(int x, int y)
    {
        // Read on every call, so a change in aspect applies to the next step.
        var a = _screenAspect();
        if (a is not (> 0.3 and < 4)) a = 2.17;
        // Example: x=16383 gives about 196.5 pt; y=32767 with aspect 2.17 gives about 852.8 pt.
        return (x * ScreenWidthPt / HidReports.AbsoluteMax, y * ScreenWidthPt * a / HidReports.AbsoluteMax);
    }

    /// <summary>Units of one relative report, and the points they move the pointer by.</summary>
    private static readonly (double Units, double Points)[] DragTable =
    {
        (0, 0), (1, 0.30), (2, 0.60), (3, 1.10), (4, 1.60),
        (5, 2.30), (6, 3.00), (8, 4.70), (10, 6.90), (12, 9.30),
        (16, 15.40), (20, 23.00), (28, 42.70), (40, 84.00),
    };

    /// <summary>The units that move the pointer by `points`, interpolated from <see cref="DragTable"/> and rounded down.</summary>
    private static int UnitsFor(double points)
    {
        // Looks up DragTable, where each unit covers more points as the units grow: 1 unit is 0.30
        // pt and 40 units are 84 pt. It scans downwards for the first row at or below the wanted
        // points and interpolates towards the next row: 5 pt falls between 8→4.7 and 10→6.9,
        // giving 8.27, which rounds down to 8.
        for (var i = DragTable.Length - 1; i > 0; i--)
        {
            var (units, pointsAt) = DragTable[i];
            if (points < pointsAt) continue;
            // From 84 pt up, the result is 40.
            if (i == DragTable.Length - 1) return (int)units;
            var (nextUnits, nextPoints) = DragTable[i + 1];
            return (int)Math.Floor(units + (nextUnits - units) * (points - pointsAt) / (nextPoints - pointsAt));
        }
        // Under 0.30 pt, the result is still 1 unit.
        return 1;
    }

    /// <summary>Its <see cref="UnitsFor(double)">inverse</see>: the points a given number of units moves the pointer by.</summary>
    private static double PointsFor(double units)
    {
        // Finds the first row whose units reach the given units and interpolates from the row
        // before: 22 units lie between 20→23 and 28→42.7, giving 23 + 19.7 × 2/8 ≈ 27.9 pt.
        for (var i = 1; i < DragTable.Length; i++)
        {
            var (unitsAt, pointsAt) = DragTable[i];
            if (units > unitsAt) continue;
            var (prevUnits, prevPoints) = DragTable[i - 1];
            return prevPoints + (pointsAt - prevPoints) * (units - prevUnits) / (unitsAt - prevUnits);
        }
        var last = DragTable[^1];
        // Above 40 units, the points grow in proportion to the last row: 50 units give 84 × 50 /
        // 40 = 105 pt.
        return last.Points * units / last.Units;
    }

    /// <summary>
    /// Stops the sender and lets go of whatever the computer is being held to.
    /// </summary>
    /// <remarks>Best effort: if the computer is already gone, everything it was holding was lost with it.</remarks>
    public async ValueTask DisposeAsync()
    {
        // Only the first call continues.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

        _stop.Cancel();
        foreach (var task in new[] { _pump, _supervisor })
        {
            if (task is null) continue;
            // Waits up to 3 s for each task; a timeout or a fault leaves that task to finish on
            // its own.
            try { await task.WaitAsync(TimeSpan.FromSeconds(3)); } catch (Exception) { /* off on its own */ }
        }
        // A LanguageStep that runs after this catches ObjectDisposedException and ends its hold.
        _languageTimer.Dispose();

        var peripheral = _peripheral;
        // Cleared before the releases, so GetStatus reports the link as not running from here on.
        _peripheral = null;
        if (peripheral is not null)
        {
            try
            {
                // Each release is limited to 1 s; the first failure skips the remaining releases.
                await peripheral.ReleaseKeysAsync().WaitAsync(TimeSpan.FromSeconds(1));
                await peripheral.SendMouseAsync(MouseButtons.None, 0, 0, 0).WaitAsync(TimeSpan.FromSeconds(1));
                if (_extended)
                {
                    // An absolute press that is still held is released where it began.
                    if (_pressed) await peripheral.SendAbsolutePointerAsync(MouseButtons.None, _pressX, _pressY).WaitAsync(TimeSpan.FromSeconds(1));
                    await peripheral.SendConsumerAsync(0).WaitAsync(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception) { /* off on its own */ }
            await peripheral.DisposeAsync();
        }
        // Frees the name, so another program can take the radio.
        ReleaseRadioMutex();
    }
}
