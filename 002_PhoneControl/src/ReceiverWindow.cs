using BleHid;

namespace PhoneControl;

/// <summary>
/// The receiver's own video window, kept behind this program's window while the owner wants it
/// hidden: its place is saved, it is moved and sized to the picture's part of this window directly
/// under it, follows it, and its taskbar button is taken away. It is put back at its saved place
/// when this window is minimised, hiding is turned off, the picture freezes or the program closes.
/// When the picture freezes while hidden, hiding stops; the second time, for the rest of the run.
/// A window that does not take the size it is given is left where it is for the rest of the run.
/// </summary>
sealed class ReceiverWindow
{
    readonly Action<string> _log;
    readonly Settings _settings;
    readonly object _gate = new();
    nint _window;
    long _foundAt;
    HostPlace _host;
    bool _hidden;
    bool _frozen;
    int _freezes;
    bool _offForRun;
    string _note = string.Empty;
    /// <summary>Where the window stood before it was hidden; empty when nothing is to be put back.</summary>
    Rectangle _saved;
    /// <summary>Where it was last put, and when; proved once it was seen there.</summary>
    Rectangle _placed;
    long _placedAt;
    bool _proved;

    public ReceiverWindow(Action<string> log, Settings settings)
    {
        _log = log;
        _settings = settings;
        On = settings.HideReceiverWindow;
    }

    public static string OffForRunNote => Lang.T("Со спрятанным окном приёмника картинка дважды подряд перестала обновляться, поэтому до закрытия программы окно приёмника больше не прячется. Галочка остаётся: при следующем запуске программа спрячет окно снова. Если картинка стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново.");

    public static string DoesNotFitNote => Lang.T("Спрятать окно приёмника не получилось: оно не принимает нужный размер. До закрытия программы оно остаётся на своём месте; при следующем запуске программа попробует снова.");

    public bool On { get; private set; }

    public bool IsHidden { get { lock (_gate) return _hidden; } }

    /// <summary>Asks for the receiver window's taskbar button: window, show, wait for the shell.</summary>
    public Action<nint, bool, bool>? TaskbarButton { get; set; }
    public Action<nint, long>? Appeared { get; set; }
    public Action<nint, long>? HiddenNow { get; set; }
    /// <summary>Told the time of each new picture.</summary>
    public Action<long>? PictureChanged { get; set; }

    public void Found(nint window)
    {
        lock (_gate)
        {
            _window = window;
            _foundAt = Environment.TickCount64;
            _hidden = false;
            _saved = Rectangle.Empty;
        }
        Appeared?.Invoke(window, _foundAt);
        Reassert();
    }

    public void NoWindow()
    {
        lock (_gate)
        {
            _window = 0;
            _hidden = false;
            _saved = Rectangle.Empty;
        }
    }

    public void Observe(nint window, bool grabbed, bool black, bool changed)
    {
        CheckPlace();
        if (!changed) return;
        PictureChanged?.Invoke(Environment.TickCount64);
        lock (_gate)
        {
            // A picture that moves again lets a window that stopped being hidden for a freeze hide again.
            if (_frozen && !_offForRun) _frozen = false;
        }
    }

    public void SetHost(HostPlace place)
    {
        bool hidden;
        lock (_gate)
        {
            _host = place;
            hidden = _hidden;
        }
        if (hidden && place.Hollow) Show("this window is minimised or hidden");
        else if (hidden) Place();
        Reassert();
    }

    /// <summary>Hides the window when it should be hidden and is not.</summary>
    public void Reassert()
    {
        nint window;
        long foundAt;
        lock (_gate)
        {
            if (!On || _offForRun || _frozen || _hidden || _window == 0 || _host.Window == 0 || _host.Hollow) return;
            _hidden = true;
            window = _window;
            foundAt = _foundAt;
        }
        Native.GetWindowRect(window, out Native.RECT now);
        Rectangle saved = Rectangle.FromLTRB(now.Left, now.Top, now.Right, now.Bottom);
        // A place stored for this same window by a run that ended without putting it back is
        // where it belongs; otherwise its place now is stored, in case this run ends so.
        if (_settings.TryGetMovedWindow(out long moved, out int x, out int y, out int width, out int height) && moved == window)
            saved = new Rectangle(x, y, width > 0 ? width : saved.Width, height > 0 ? height : saved.Height);
        else
            _settings.SetMovedWindow(window, saved.X, saved.Y, saved.Width, saved.Height);
        lock (_gate) _saved = saved;
        Place();
        TaskbarButton?.Invoke(window, false, false);
        _log($"[rwin ] the receiver's video window 0x{(long)window:X} is kept behind this window");
        HiddenNow?.Invoke(window, foundAt);
    }

    public void SetByOwner(bool on)
    {
        _settings.HideReceiverWindow = on;
        lock (_gate) On = on;
        if (on) Reassert();
        else Show("the owner turned hiding off");
    }

    /// <summary>The picture froze while hidden: the window is shown again; true when that changed anything.</summary>
    public bool FrozenWhileHidden(string why)
    {
        lock (_gate)
        {
            if (!_hidden) return false;
            _frozen = true;
            _freezes++;
            if (_freezes >= 2)
            {
                _offForRun = true;
                _note = OffForRunNote;
            }
        }
        Show(why);
        return true;
    }

    public void RestoreForExit() => Show("the program closes", wait: true);

    /// <summary>Moves and sizes the hidden window to the picture's part of this window, directly under it, without activating it.</summary>
    void Place()
    {
        nint window;
        HostPlace host;
        lock (_gate)
        {
            if (!_hidden || _host.Picture.IsEmpty) return;
            window = _window;
            host = _host;
            _placed = host.Picture;
            _placedAt = Environment.TickCount64;
            _proved = false;
        }
        Rectangle place = host.Picture;
        // SWP_NOACTIVATE | SWP_NOOWNERZORDER; inserted after the host, that is, under it.
        Native.SetWindowPos(window, host.Window, place.X, place.Y, place.Width, place.Height, 0x10 | 0x200);
    }

    /// <summary>
    /// Seen where it was put, the hiding is proved; after 2 s elsewhere it is put there again, and
    /// at another size it stops being hidden for the rest of the run.
    /// </summary>
    void CheckPlace()
    {
        nint window;
        Rectangle placed;
        lock (_gate)
        {
            if (!_hidden || _proved || _placed.IsEmpty) return;
            window = _window;
            placed = _placed;
        }
        if (!Native.GetWindowRect(window, out Native.RECT now)) return;
        Rectangle stands = Rectangle.FromLTRB(now.Left, now.Top, now.Right, now.Bottom);
        lock (_gate)
        {
            if (stands == placed) _proved = true;
            if (_proved || Environment.TickCount64 - _placedAt < 2000) return;
            if (stands.Size == placed.Size)
            {
                _placedAt = Environment.TickCount64;
            }
            else
            {
                _offForRun = true;
                _note = DoesNotFitNote;
            }
        }
        if (stands.Size == placed.Size) Place();
        else Show($"the window does not take the size it was given ({placed.Width}x{placed.Height}; it stays {stands.Width}x{stands.Height})");
    }

    void Show(string why, bool wait = false)
    {
        nint window;
        Rectangle saved;
        lock (_gate)
        {
            if (!_hidden) return;
            _hidden = false;
            window = _window;
            saved = _saved;
            _saved = _placed = Rectangle.Empty;
            _proved = false;
        }
        // SWP_NOZORDER | SWP_NOACTIVATE: back at its place and size, where it stands in the order.
        if (!saved.IsEmpty) Native.SetWindowPos(window, 0, saved.X, saved.Y, saved.Width, saved.Height, 0x4 | 0x10);
        _settings.ClearMovedWindow();
        TaskbarButton?.Invoke(window, true, wait);
        _log($"[rwin ] the receiver's video window is shown again: {why}");
    }

    public ReceiverWindowStatus GetStatus()
    {
        lock (_gate)
        {
            Rectangle place = _host.Picture;
            int[] saved = _saved.IsEmpty ? [] : [_saved.X, _saved.Y, _saved.Width, _saved.Height];
            return new ReceiverWindowStatus(_settings.HideReceiverWindowStored ? (On ? "on" : "off") : "default", On, _hidden,
                _hidden && _proved, saved, [place.X, place.Y, place.Width, place.Height], _frozen, _note, _offForRun);
        }
    }
}
