/*
 * Stands in, off Windows, for the named kernel objects that a second start and the Bluetooth radio
 * use to find each other: under Mono a named Mutex or EventWaitHandle is seen by its own process
 * alone. There a name is a file in the temporary folder: a mutex is a lock held on its file, an
 * event is a file that lies there while its owner has it open, and each Set leaves a signal file
 * beside it that the handles of other processes take as the event being set. On Windows the
 * kernel objects stay.
 */
namespace PhoneControl;

/// <summary>new Mutex(false, name, out isFirst): the handle keeps the name in use until it is disposed.</summary>
sealed class NamedMutex : IDisposable
{
    static readonly HashSet<string> HeldHere = [];
    readonly IDisposable? _held;
    readonly string? _path;

    public NamedMutex(string name, out bool isFirst)
    {
        if (Native.OnWindows)
        {
            _held = new Mutex(false, name, out isFirst);
            return;
        }
        string path = NamedEvent.PathOf(name) + ".lock";
        // A process's locks on a file all go when any of its handles to the file closes, so a
        // name this process holds already is not opened again.
        lock (HeldHere)
        {
            isFirst = false;
            if (HeldHere.Contains(path)) return;
            var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            try
            {
                file.Lock(0, 1);
            }
            catch (IOException)
            {
                file.Dispose();
                return;
            }
            isFirst = true;
            HeldHere.Add(_path = path);
            _held = file;
        }
    }

    public void Dispose()
    {
        lock (HeldHere)
        {
            _held?.Dispose();
            if (_path != null) HeldHere.Remove(_path);
        }
    }
}

/// <summary>A named auto-reset event, as new EventWaitHandle(false, EventResetMode.AutoReset, name).</summary>
sealed class NamedEvent : IDisposable
{
    readonly EventWaitHandle _event;
    readonly string _path = string.Empty;
    readonly bool _owner;
    readonly System.Threading.Timer? _watch;

    internal static string PathOf(string name) => Path.Combine(Path.GetTempPath(), Environment.UserName + "." + name.Replace('\\', '.'));

    public NamedEvent(string name) : this(name, Native.OnWindows ? new EventWaitHandle(false, EventResetMode.AutoReset, name) : null, owner: true) { }

    NamedEvent(string name, EventWaitHandle? kernel, bool owner)
    {
        _event = kernel ?? new EventWaitHandle(false, EventResetMode.AutoReset);
        if (Native.OnWindows) return;
        _path = PathOf(name);
        _owner = owner;
        if (owner) File.WriteAllText(_path, Environment.ProcessId.ToString());
        // Every 50 ms a signal left by another process sets this handle's event.
        _watch = new System.Threading.Timer(_ =>
        {
            try
            {
                if (TakeSignals()) _event.Set();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ObjectDisposedException) { }
        }, null, 50, 50);
    }

    public static bool TryOpenExisting(string name, out NamedEvent opened)
    {
        opened = null!;
        if (Native.OnWindows)
        {
            if (!EventWaitHandle.TryOpenExisting(name, out EventWaitHandle? kernel)) return false;
            opened = new NamedEvent(name, kernel, owner: false);
            return true;
        }
        if (!File.Exists(PathOf(name))) return false;
        opened = new NamedEvent(name, null, owner: false);
        return true;
    }

    public static implicit operator WaitHandle(NamedEvent named) => named._event;

    public bool Set()
    {
        if (Native.OnWindows) return _event.Set();
        File.WriteAllText(_path + ".set." + Environment.ProcessId, string.Empty);
        return true;
    }

    public bool Reset()
    {
        if (!Native.OnWindows) TakeSignals();
        return _event.Reset();
    }

    public bool WaitOne(TimeSpan timeout) => _event.WaitOne(timeout);

    /// <summary>Removes the signals other processes left; true when there was one.</summary>
    bool TakeSignals()
    {
        string own = Path.GetFileName(_path) + ".set." + Environment.ProcessId;
        bool any = false;
        foreach (string signal in Directory.GetFiles(Path.GetDirectoryName(_path)!, Path.GetFileName(_path) + ".set.*"))
        {
            if (Path.GetFileName(signal) == own) continue;
            File.Delete(signal);
            any = true;
        }
        return any;
    }

    public void Dispose()
    {
        _watch?.Dispose();
        if (_owner && File.Exists(_path)) File.Delete(_path);
        _event.Dispose();
    }
}
