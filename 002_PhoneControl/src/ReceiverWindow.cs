using BleHid;

namespace PhoneControl;

/// <summary>
/// The receiver's own video window, kept behind this program's window while the owner wants it
/// hidden: its taskbar button is taken away while hidden and given back on exit. When the picture
/// freezes while hidden, hiding stops; the second time, for the rest of the run.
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
        }
    }

    public void Observe(nint window, bool grabbed, bool black, bool changed)
    {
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
        lock (_gate) _host = place;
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

    void Show(string why, bool wait = false)
    {
        nint window;
        lock (_gate)
        {
            if (!_hidden) return;
            _hidden = false;
            window = _window;
        }
        TaskbarButton?.Invoke(window, true, wait);
        _log($"[rwin ] the receiver's video window is shown again: {why}");
    }

    public ReceiverWindowStatus GetStatus()
    {
        lock (_gate)
        {
            Rectangle place = _host.Picture;
            return new ReceiverWindowStatus(_settings.HideReceiverWindowStored ? (On ? "on" : "off") : "default", On, _hidden,
                _hidden && !_frozen, [], [place.X, place.Y, place.Width, place.Height], _frozen, _note, _offForRun);
        }
    }
}
