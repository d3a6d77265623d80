/*
 * Turns pointer, wheel and key events from the window showing the phone into calls on the HID
 * link, with the mode state set by ApplyMode deciding which path each event takes. Hover and drag
 * positions, finger-mode scrolls and captured relative motion are stored in fields, and a Windows
 * Forms one-shot timer later sends them, so a burst of events becomes one report per timer
 * interval. Mode changes, window deactivation and the picture leaving all undo the input in the
 * same order: give back the mouse, lift the finger, hide the pointer, then let go of what is held.
 * A second class clips and hides the Windows cursor while it is taken and puts it back afterwards.
 * A record compares card contents item by item.
 */
using System.Text.Json;
using BleHid.Core;
using Microsoft.Win32;

namespace PhoneControl;

/// <summary>
/// Turns what happens over the picture (pointer, wheel, keys) into input for the phone.
/// There are two modes. In finger mode, taps, drags and scrolls land at the pointed place.
/// In mouse mode, the PC mouse is taken and its relative motion is sent on.
/// Positions, scrolls and moves are gathered briefly and sent by one-shot timers.
/// </summary>
sealed class PhoneInput : IDisposable
{
    /// <summary>
    /// Top of the phone's absolute coordinate range; Percent divides by it, and the centring hover
    /// in Capture uses roughly half of it.
    /// </summary>
    const int AbsoluteMax = 0x7FFF;
    /// <summary>
    /// HID usage codes compared in KeyDown; codes from LeftControl through 0xE7 are treated there
    /// as modifiers.
    /// </summary>
    const byte LeftControl = 224;
    const byte RightControl = 228;
    const byte Space = 44;
    /// <summary>
    /// Pause in milliseconds handed to the link when a language switch is sent just before a key;
    /// SwitchLanguage passes 0 instead.
    /// </summary>
    const int PauseAfterSwitchMs = 100;
    const int HomeSpanMs = 1500;
    const int HomeMost = 2;
    readonly HidLink _hid;
    readonly Action<string> _log;
    readonly IPhoneSurface _surface;
    /// <summary>
    /// Each batching timer owns one kind of pending input: positions, finger-mode scroll backlog,
    /// or captured relative motion.
    /// </summary>
    readonly OneShot _pointTimer;
    readonly OneShot _scrollTimer;
    readonly OneShot _moveTimer;
    /// <summary>
    /// What is down on the phone; PointerUp and KeyUp send a release only for members, so a release
    /// whose press was never sent is dropped.
    /// </summary>
    readonly HashSet<PointerButton> _heldButtons = [];
    readonly HashSet<byte> _heldKeys = [];

    (char Type, int X, int Y)? _waitingPoint;
    /// <summary>
    /// Wheel deltas summed between scroll-timer ticks, sent at _scrollPlace, which is the place of
    /// the latest wheel event.
    /// </summary>
    double _scrollBacklog;
    Place? _scrollPlace;
    /// <summary>
    /// Unsent fractional motion per axis and fractional wheel clicks, carried over so slow movement
    /// still adds up; ReleaseEverything zeroes them.
    /// </summary>
    double _moveX, _moveY, _wheel;
    /// <summary>
    /// Last visibility passed to Pointer, so EndTouch can keep it while redrawing the pointer as
    /// up.
    /// </summary>
    bool _pointerVisible;

    /// The extended flag last given to ApplyMode: whether the phone takes absolute positions.
    public bool Extended { get; private set; }

    /// <summary>
    /// Multiplier applied before accumulation: at 0.6, a PC move of 5 counts adds 3.0 for the
    /// phone.
    /// </summary>
    public double Speed { get; set; } = 0.6;

    public PhoneInput(HidLink hid, Action<string> log, IPhoneSurface surface)
    {
        _hid = hid;
        _log = log;
        _surface = surface;
        // Intervals in milliseconds: 25 for positions, 40 for scrolls, 15 for relative moves.
        _pointTimer = new OneShot(25, FlushPoint);
        _scrollTimer = new OneShot(40, FlushScroll);
        _moveTimer = new OneShot(15, FlushMove);
    }

    /// <summary>Raised when the user acted on the phone (a tap, a scroll, a left click).</summary>
    public event Action? Acted;

    #region State

    /// Finger mode: on when the phone is extended and mouse mode is not wanted.
    public bool PointMode { get; private set; }

    /// Mouse mode: taken with a left click on the picture, given back with Escape.
    public bool Captured { get; private set; }

    /// Finger mode: the picture has the keyboard, so keys go to the phone.
    public bool Typing { get; private set; }

    /// Finger mode: a finger is down on the phone. Only one at a time.
    public bool Touching { get; private set; }

    /// Keys go to the phone.
    public bool HasKeyboard => Captured || Typing;

    #endregion

    /// <summary>
    /// Sets the mode from the phone's abilities and the preference. A change of mode gives
    /// the mouse back, lifts the finger, lets go of everything and drops the keyboard.
    /// </summary>
    public void ApplyMode(bool extended, bool wantsMouseMode)
    {
        // Finger mode needs the extended ability; without it the input stays in mouse mode
        // whatever the preference.
        var pointMode = extended && !wantsMouseMode;
        if (pointMode != PointMode)
        {
            ReleaseMouse();
            EndTouch();
            ReleaseEverything();
            Pointer(false, false);
            _surface.DropKeyboard();
        }
        // Stored after teardown and before the notification; Capture reads it to decide on the
        // centring hover.
        Extended = extended;
        PointMode = pointMode;
        _surface.InputStateChanged();
    }

    /// <summary>Let go of every key and button, on the phone too - the picture left the screen, or the input went away.</summary>
    public void ReleaseEverything()
    {
        // Local bookkeeping is cleared along with the link's ReleaseAll, so later PointerUp or
        // KeyUp events find nothing held and send no second release.
        _heldButtons.Clear();
        _heldKeys.Clear();
        _moveX = _moveY = _wheel = 0;
        _hid.ReleaseAll();
    }

    #region Finger mode

    /// <summary>
    /// The cursor moved on the picture. The position is queued and sent by the point
    /// timer: as a drag while a finger is down, otherwise as a hover.
    /// </summary>
    public void PointerMove(Place place)
    {
        // Only finger mode tracks the hover; captured motion arrives through RelativeMove instead.
        if (!PointMode) return;
        if (Touching)
        {
            // Inside is not checked on this branch, so while a finger is down, motion outside the
            // picture still drags.
            Pointer(true, true);
            QueuePoint('g', place);  // drag
            return;
        }
        if (place.Inside)
        {
            Pointer(true, false);
            QueuePoint('h', place);  // hover
        }
        else
        {
            Pointer(false, false);
        }
    }

    /// <summary>The cursor left the picture.</summary>
    public void PointerLeave()
    {
        // A finger still down keeps the pointer shown, since the drag continues until the button
        // is released.
        if (!Touching) Pointer(false, false);
    }

    /// <summary>
    /// A press on the picture. Finger mode: the left button puts a finger down where you
    /// pressed, the right button is Home.
    ///
    /// Mouse mode: a left click on the picture takes the mouse; once taken, the right
    /// button is Home and the left and middle buttons are pressed on the phone.
    /// </summary>
    public void PointerDown(Place place, PointerButton button)
    {
        if (PointMode)
        {
            // Presses outside the picture are ignored entirely, and the keyboard is not taken for
            // them.
            if (!place.Inside) return;
            _surface.TakeKeyboard();
            // Right is Home even while a finger is down; a second left press while touching is
            // ignored, keeping to one finger.
            if (button == PointerButton.Right) { Home(); return; }
            if (button != PointerButton.Left || Touching) return;
            Touching = true;
            // A pending hover or drag is dropped so it cannot reach the phone after the finger
            // goes down.
            _waitingPoint = null;
            Pointer(true, true);
            _log($"[tap ] down at {Percent(place.X)} % across, {Percent(place.Y)} % down");
            _hid.PointDown(place.X, place.Y);
            Acted?.Invoke();
            return;
        }
        if (!Captured)
        {
            // The click that takes the mouse is not itself forwarded to the phone.
            if (button == PointerButton.Left && place.Inside) Capture();
            return;
        }
        if (button == PointerButton.Right)
        {
            Home();
            return;
        }
        // Any button other than left and middle is ignored and not recorded as held.
        if (button is not (PointerButton.Left or PointerButton.Middle)) return;
        _heldButtons.Add(button);
        SendButton(button, true);
        if (button == PointerButton.Left) Acted?.Invoke();
    }

    /// <summary>Finger mode: the left button's release lifts the finger. Mouse mode: a held button is let go.</summary>
    public void PointerUp(PointerButton button)
    {
        if (PointMode)
        {
            if (button == PointerButton.Left) EndTouch();
            return;
        }
        // Only buttons recorded at press time are released, so the release of the capturing click
        // sends nothing.
        if (_heldButtons.Remove(button)) SendButton(button, false);
    }

    /// <summary>Lift the phone's finger, wherever it went while it was held.</summary>
    public void EndTouch()
    {
        // Returns at once when no finger is down, so ApplyMode, WindowDeactivated and PictureGone
        // can call it unconditionally.
        if (!Touching) return;
        Touching = false;
        // A drag position still waiting is sent before the finger is lifted.
        if (_waitingPoint is { Type: 'g' } waiting) _hid.DragTo(waiting.X, waiting.Y);
        _waitingPoint = null;
        _log("[tap ] up");
        _hid.PointUp();
        // Keeps the last visibility but shows the pointer as up.
        Pointer(_pointerVisible, false);
    }

    void Pointer(bool visible, bool down)
    {
        _pointerVisible = visible;
        _surface.ShowPointer(visible, down);
    }

    void QueuePoint(char type, Place place)
    {
        _waitingPoint = (type, place.X, place.Y);
        // Starting a running timer does nothing, so the first move of a burst fixes when the flush
        // happens and later moves only replace the position.
        _pointTimer.Start();
    }

    void FlushPoint()
    {
        // Nothing is sent when a press or EndTouch already cleared the waiting position.
        if (_waitingPoint is not {} waiting) return;
        _waitingPoint = null;
        if (waiting.Type == 'g') _hid.DragTo(waiting.X, waiting.Y);
        else _hid.Hover(waiting.X, waiting.Y);
    }

    /// <summary>Finger mode scrolls at the pointed place; mouse mode sends wheel clicks.</summary>
    public void Wheel(Place place, int delta)
    {
        if (!Captured && !PointMode) return;
        if (PointMode)
        {
            // Not while a finger is down.
            if (!place.Inside || Touching) return;
            _scrollPlace = place;
            _scrollBacklog += delta;
            _scrollTimer.Start();
            return;
        }
        // One wheel notch is 120 and partial deltas accumulate. Example: deltas of 60 and 60 give
        // 0.5 then 1.0, one click is sent and 0 remains; -180 gives -1.5, sends -1 and keeps -0.5.
        _wheel += delta / 120.0;
        int clicks = (int)Math.Truncate(_wheel);
        if (clicks == 0) return;
        _wheel -= clicks;
        // Clamping comes after the remainder is taken, so clicks beyond 20 in one event are
        // dropped rather than carried.
        clicks = Math.Clamp(clicks, -20, 20);
        _hid.Wheel(clicks);
    }

    void FlushScroll()
    {
        // Example: a backlog of 360 sends 360 and leaves 0; a backlog of 2000 is cleared, but the
        // clamp sends only 1500 and the rest is dropped.
        int delta = (int)Math.Truncate(_scrollBacklog);
        if (delta == 0 || _scrollPlace is not {} place) return;
        _scrollBacklog -= delta;
        delta = Math.Clamp(delta, -1500, 1500);
        _log($"[tap ] scroll {delta} pt at {Percent(place.X)} % across, {Percent(place.Y)} % down");
        _hid.ScrollAt(place.X, place.Y, delta);
        Acted?.Invoke();
    }
    #endregion

    #region Mouse mode

    /// <summary>
    /// Take the mouse: from now on its motion controls the phone. Not in finger mode,
    /// and only when the surface lets the mouse be taken.
    /// </summary>
    public void Capture()
    {
        // The surface is asked to take the mouse only once mode and state allow it, and Captured
        // is set only after it agreed.
        if (PointMode) return;
        if (Captured) return;
        if (!_surface.TakeMouse()) return;
        Captured = true;
        // Only an extended phone takes absolute positions, so only then can the cursor be placed
        // before relative motion starts; 16383 is about half of AbsoluteMax.
        if (Extended)
        {
            // Stand the phone's cursor in the middle before the first relative motion.
            _hid.Hover(16383, 16383);
        }
        _surface.InputStateChanged();
    }

    /// <summary>Give the mouse back and let go of everything held.</summary>
    public void ReleaseMouse()
    {
        if (!Captured) return;
        // Cleared before the surface and link are told, so a call back into ReleaseMouse from
        // GiveMouseBack returns at once.
        Captured = false;
        _surface.GiveMouseBack();
        ReleaseEverything();
        _surface.InputStateChanged();
    }

    /// <summary>Relative motion, each axis carrying its own remainder.</summary>
    public void RelativeMove(double dx, double dy)
    {
        // Motion is ignored unless captured, so moves before Capture or after ReleaseMouse do not
        // accumulate.
        if (!Captured) return;
        _moveX += dx * Speed;
        _moveY += dy * Speed;
        _moveTimer.Start();
    }

    void FlushMove()
    {
        // Truncation rounds toward zero. Example: _moveX of 1.8 sends 1 and keeps 0.8; a further
        // 1.2 makes 2.0 and sends 2; -1.8 sends -1 and keeps -0.8.
        int x = (int)Math.Truncate(_moveX), y = (int)Math.Truncate(_moveY);
        if (x == 0 && y == 0) return;
        _moveX -= x;
        _moveY -= y;
        // Clamping after the subtraction drops any part of one flush beyond 2000 counts per axis.
        x = Math.Clamp(x, -2000, 2000);
        y = Math.Clamp(y, -2000, 2000);
        _hid.Move(x, y);
    }

    void SendButton(PointerButton button, bool down)
    {
        // Any button other than Left maps to Middle; only Left and Middle are ever recorded as
        // held, so only those arrive here.
        BleHid.Core.MouseButtons mask = button == PointerButton.Left ? BleHid.Core.MouseButtons.Left : BleHid.Core.MouseButtons.Middle;
        _hid.Button(mask, down);}
    #endregion

    #region The keyboard

    /// <summary>The picture took the keyboard: in finger mode, keys go to the phone from now on.</summary>
    public void PictureGotKeyboard()
    {
        // In mouse mode Typing stays false, since keys then reach the phone only through Captured.
        Typing = PointMode;
        _surface.InputStateChanged();
    }

    /// <summary>The picture lost the keyboard: keys stop going to the phone, and any held key is let go.</summary>
    public void PictureLostKeyboard()
    {
        Typing = false;
        // ReleaseEverything also clears buttons and motion remainders and calls the link's
        // ReleaseAll, so it runs only when a key is actually held.
        if (_heldKeys.Count > 0) ReleaseEverything();
        _surface.InputStateChanged();
    }

    /// <summary>
    /// A key of the PC keyboard went down. Returns true when it was taken for the phone.
    /// </summary>
    public bool KeyDown(int scanCode, bool extendedKey, bool repeat)
    {
        // With neither capture nor typing, the key is left to the PC and false is returned.
        if (!HasKeyboard) return false;
        var kind = KeyMap.Lookup(scanCode, extendedKey, out byte key);
        // Escape drops the keyboard while typing, otherwise gives the mouse back.
        if (kind == KeyMap.Kind.Escape)
        {
            // Escape itself is never sent to the phone; giving the mouse back also releases
            // everything held.
            if (Typing) _surface.DropKeyboard();
            else ReleaseMouse();
            return true;
        }
        // Auto-repeat is the phone's own business.
        if (repeat) return true;
        // Kinds other than Home and Key fall through and are reported as taken without sending
        // anything.
        switch (kind)
        {
            case KeyMap.Kind.Home:
                Home();
                return true;
            case KeyMap.Kind.Key:
                // Codes from LeftControl (224) through 0xE7 skip the language logic and are only
                // recorded and pressed.
                if (key is < LeftControl or > 0xE7)  // not a modifier
                {
                    bool otherHeld = _heldKeys.Contains(LeftControl)
                                  || _heldKeys.Contains(RightControl);
                    // Counts any held key other than the two Controls, other modifiers included,
                    // so Control+Space with another key already down is not the language key.
                    bool otherNonModifierHeld = _heldKeys.Any(static held => held is not LeftControl and not RightControl);

                    // In both branches the Space or other key is still pressed on the phone below;
                    // this only decides what happens first.
                    if (key == Space && otherHeld && !otherNonModifierHeld)
                    {
                        OwnLanguageKey?.Invoke();
                    }
                    else if (SwitchDueBeforeKey?.Invoke() == true)
                    {
                        _log("[lang ] language switch sent to the phone (ahead of a key: the language of Windows had changed)");
                        _hid.SwitchLanguage(PauseAfterSwitchMs);
                    }
                }
                // A press of a key already held sends key down again; the set keeps one entry.
                _heldKeys.Add(key);
                _hid.Key(key, true);
                return true;
        }
        return true;
    }

    /// <summary>A key went up: let go on the phone when it was held there. Returns whether the key was taken.</summary>
    public bool KeyUp(int scanCode, bool extendedKey)
    {
        // Computed first, so a key up after the keyboard went away reports false unless the key
        // was still held on the phone.
        bool taken = HasKeyboard;
        if (KeyMap.Lookup(scanCode, extendedKey, out byte key) != KeyMap.Kind.Key) return taken;
        // A key held on the phone is released even when HasKeyboard is now false, and is then
        // reported as taken.
        if (!_heldKeys.Remove(key)) return taken;
        _hid.Key(key, false);
        return true;
    }

    /// <summary>Some key is held on the phone.</summary>
    public bool KeysHeld => _heldKeys.Count > 0;

    /// <summary>A Control, Alt or Windows key is held on the phone.</summary>
    public bool ChordHeld => _heldKeys.Any(static held => held is LeftControl
        or 0xE2 or 0xE3
        or RightControl or 0xE6 or 0xE7);

    /// <summary>
    /// Asked before each key that is not a modifier: true when the phone should switch
    /// language first.
    /// </summary>
    public Func<bool>? SwitchDueBeforeKey { get; set; }

    /// <summary>Called when Control+Space is pressed with no other key held.</summary>
    public Action? OwnLanguageKey { get; set; }

    /// <summary>Sends a language switch to the phone, logging why.</summary>
    public void SwitchLanguage(string why)
    {
        _log("[lang ] language switch sent to the phone (" + why + ")");
        // No pause is passed, unlike the switch KeyDown sends ahead of a key.
        _hid.SwitchLanguage(0);
    }

    /// <summary>Passed on to the link.</summary>
    public int LanguageStep(string why) => _hid.LanguageStep(why);

    /// <summary>Whether the link is holding a language switch.</summary>
    public bool LanguageHoldActive => _hid.LanguageHoldActive;

    /// <summary>The window is no longer the one in use: anything held is given back.</summary>
    public void WindowDeactivated()
    {
        // The language hold is ended first; then the mouse, finger and pointer are given back.
        _hid.EndLanguageHold("the window is no longer the one in use");
        ReleaseMouse();
        EndTouch();
        Pointer(false, false);
        // When captured, ReleaseMouse has already released everything, so this branch covers keys
        // or buttons still recorded otherwise, as in finger mode.
        if (_heldKeys.Count > 0 || _heldButtons.Count > 0) ReleaseEverything();
    }

    /// <summary>The picture left the screen: let go of whatever was in hand, so nothing is left down under it.</summary>
    public void PictureGone()
    {
        // Unlike WindowDeactivated, keys still held while typing are not let go here and the
        // language hold is kept.
        ReleaseMouse();
        EndTouch();
        Pointer(false, false);
    }
    #endregion
    #region The phone's shortcuts

    readonly List<long> _homeSent = []; // moments of Home within the last 1.5 s

    public void Home()
    {
        // Three quick presses of Home are the iPhone's accessibility shortcut, so a third
        // press within 1.5 s is dropped.
        long now = Environment.TickCount64;
        // Entries 1500 ms or older are pruned first. Example: presses at 0 and 600 ms are sent,
        // one at 1200 is dropped and not recorded, and one at 1600 prunes the 0 entry and is sent.
        _homeSent.RemoveAll(at => now - at >= HomeSpanMs);
        if (_homeSent.Count >= HomeMost)
        {
            _log("[tap ] home not sent: it would be the third within 1.5 s, and three quick presses of Home are the iPhone's accessibility shortcut (it can switch AssistiveTouch off)");
            return;
        }
        _homeSent.Add(now);
        _log("[tap ] home");
        _hid.Home();
    }

    /// <summary>Home by a swipe, sent through the link.</summary>
    public void HomeBySwipe()
    {
        _log("[tap ] home by swipe");
        _hid.HomeBySwipe();
    }

    /// <summary>Shows or hides the phone's on-screen keyboard.</summary>
    public void PhoneKeyboard()
    {
        _log("[tap ] phone keyboard show/hide");
        _hid.ToggleScreenKeyboard();
    }
    #endregion

    /// <summary>Ask for the phone screen to stay awake (true) or to be released (false).</summary>
    public void KeepAwake(bool on) => _hid.KeepAwake(on);

    /// <summary>A coordinate from the phone's 0-32767 range to a whole number between 0 and 100 across or down a picture.</summary>
    static int Percent(int coordinate) => (int)Math.Round(coordinate * 100.0 / AbsoluteMax);

    /// <summary>Trace written only in a Debug build.</summary>
    [System.Diagnostics.Conditional("DEBUG")]
    void Trace(string what)
    {
    }

    /// <summary>Stops and frees the timers.</summary>
    public void Dispose()
    {
        _pointTimer.Dispose();
        _scrollTimer.Dispose();
        _moveTimer.Dispose();
    }

    /// <summary>
    /// Batching timer: Start arms it only when idle, so a burst fires once, one interval after its
    /// first event.
    /// </summary>
    sealed class OneShot : IDisposable
    {
        readonly System.Windows.Forms.Timer _timer;
        public OneShot(int milliseconds, Action elapsed)
        {
            _timer = new System.Windows.Forms.Timer { Interval = milliseconds };
            // Stopped before the handler runs, so work done in the handler can start it again.
            _timer.Tick += (_, _) => { _timer.Stop(); elapsed(); };
        }
        public void Start() { if (!_timer.Enabled) _timer.Start(); }
        public void Dispose() => _timer.Dispose();
    }
}


/// <summary>
/// Keeps the Windows mouse in place while mouse mode is on: the cursor is clipped to
/// the given box and hidden. On release, the clip and the hiding are taken away, and the
/// cursor is put back where it was.
/// </summary>
sealed class WindowsMouseKeeper : IMouseKeeper
{
    /// <summary>
    /// Screen position at the first Take, restored by Release; a Take while already taken keeps it,
    /// so clipping to a new box does not lose it.
    /// </summary>
    Point _before;
    Rectangle _box;
    /// <summary>
    /// Set once any clip has been applied and read by FreeForExit; volatile so a read on another
    /// thread sees the write.
    /// </summary>
    static volatile bool _everTaken;

    public bool Taken { get; private set; }
    public bool Hidden { get; private set; }

    public void Take(Rectangle screenBox)
    {
        if (!Taken) _before = Cursor.Position;
        _box = screenBox;
        // Rectangle.Right and Bottom are X+Width and Y+Height, matching the exclusive right and
        // bottom edges of a Win32 RECT.
        Native.RECT rect = new()
        {
            Left = screenBox.Left, Top = screenBox.Top,
            Right = screenBox.Right, Bottom = screenBox.Bottom,
        };
        NoteTaken();
        Native.ClipCursor(ref rect);
        // Cursor.Hide and Cursor.Show adjust a display counter, so Hidden keeps the hides and
        // shows paired one to one.
        if (!Hidden)
        {
            Cursor.Hide();
            Hidden = true;
        }
        Taken = true;
    }

    public void Release()
    {
        // The clip is freed and the cursor shown even when not taken; only the position restore
        // depends on Taken.
        Native.ClipCursor(nint.Zero);
        if (Hidden)
        {
            Cursor.Show();
            Hidden = false;
        }
        if (Taken)
        {
            Taken = false;
            Native.SetCursorPos(_before.X, _before.Y);
        }
    }

    public Point Position => Cursor.Position;
    public void MoveTo(Point screenPoint) => Native.SetCursorPos(screenPoint.X, screenPoint.Y);

    /// <summary>The current clip, or null when there is none (an unclipped cursor reports the whole virtual screen).</summary>
    public Rectangle? Clip
    {
        get
        {
            // A failed GetClipCursor also counts as no clip.
            if (!Native.GetClipCursor(out Native.RECT rect)) return null;
            Rectangle clip = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
            return clip == SystemInformation.VirtualScreen ? null : clip;
        }
    }

    /// <summary>
    /// While taken, the clip is lost when there is none, or when it reaches outside the
    /// box that was taken.
    /// </summary>
    public bool ClipLost => Taken && (Clip is not {} clip || !_box.Contains(clip));

    /// <summary>Frees the cursor clip at exit when it was ever set.</summary>
    public static void FreeForExit()
    {
        if (_everTaken) Native.ClipCursor(nint.Zero);
    }

    static void NoteTaken() => _everTaken = true;
}

/// <summary>One card's content: the title, the lines and the buttons. SameAs compares lines by their items.</summary>
sealed record CardContent(
    string Id,
    string Title,
    IReadOnlyList<(bool Current, string Text)> Lines,
    bool StartButton,
    bool RestartButton = false,
    bool OkButton = false)
{
    /// <summary>
    /// The record's generated equality would compare the Lines list by reference; SameAs compares
    /// items in order, each tuple by Current and Text, and returns false for null.
    /// </summary>
    public bool SameAs(CardContent? other) =>
        other is not null
        && Id == other.Id
        && Title == other.Title
        && StartButton == other.StartButton
        && RestartButton == other.RestartButton
        && OkButton == other.OkButton
        && Lines.SequenceEqual(other.Lines);
}
