using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PhoneControl;

/// <summary>
/// The few .NET Core members the program calls that .NET Framework 4.8 lacks, as extension
/// members so that the callers stay as they are.
/// </summary>
internal static class Compat
{
    extension(Environment)
    {
        /// <summary>Milliseconds from a monotonic clock, as Environment.TickCount64.</summary>
        public static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
        public static int ProcessId => Process.GetCurrentProcess().Id;
        public static string? ProcessPath => Process.GetCurrentProcess().MainModule?.FileName;
    }

    extension(Math)
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static long Clamp(long value, long min, long max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
    }

    extension(string)
    {
        public static string Create(IFormatProvider provider, FormattableString text) => text.ToString(provider);
    }

    extension(nint)
    {
        public static nint Zero => IntPtr.Zero;
    }

    extension(Interlocked)
    {
        public static long Read(in long location) => Interlocked.Read(ref Unsafe.AsRef(in location));
    }

    extension(Application)
    {
        /// <summary>Per-monitor awareness on Windows 10 1703 and later; elsewhere nothing changes.</summary>
        public static bool SetHighDpiMode(HighDpiMode mode)
        {
            if (!Native.OnWindows || mode != HighDpiMode.PerMonitorV2) return false;
            try { return SetProcessDpiAwarenessContext(-4); }
            catch (EntryPointNotFoundException) { return false; }
        }
    }

    [DllImport("user32.dll")]
    static extern bool SetProcessDpiAwarenessContext(nint context);

    static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

    /// <summary>Control.DeviceDpi, which Mono's Windows Forms lacks; there the screen counts as 96 DPI.</summary>
    public static int Dpi(this Control control) => OnMono ? 96 : DeviceDpiOf(control);

    [MethodImpl(MethodImplOptions.NoInlining)]
    static int DeviceDpiOf(Control control) => control.DeviceDpi;

    /// <summary>Form.DpiChanged where the runtime has it.</summary>
    public static void WhenDpiChanges(this Form form, EventHandler handler)
    {
        if (!OnMono) Subscribe(form, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void Subscribe(Form form, EventHandler handler) => form.DpiChanged += (sender, e) => handler(sender, e);

    /// <summary>
    /// Form.InputLanguageChanged, which Mono's Windows Forms never raises; there a change of the
    /// layout that Native reads (the X keyboard group) is noticed every 100 ms while the form lives.
    /// </summary>
    public static void WhenInputLanguageChanges(this Form form, EventHandler handler)
    {
        if (!OnMono)
        {
            form.InputLanguageChanged += (sender, e) => handler(sender, e);
            return;
        }
        long layout = Native.KeyboardLayout();
        var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
        timer.Tick += (_, e) =>
        {
            long now = Native.KeyboardLayout();
            if (now == layout) return;
            layout = now;
            handler(form, e);
        };
        form.Disposed += (_, _) => timer.Dispose();
    }

    /// <summary>
    /// ActiveControl = null, which Mono's Windows Forms ignores; there its field is cleared too, so
    /// that the form itself keeps the focus it is given, as on Windows.
    /// </summary>
    public static void ClearActiveControl(this ContainerControl form)
    {
        form.ActiveControl = null;
        if (OnMono) typeof(ContainerControl).GetField("active_control", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(form, null);
    }

    public static T Invoke<T>(this Control control, Func<T> method) => (T)control.Invoke(method);

    public static string[] Split(this string text, char separator, int count) => text.Split(new[] { separator }, count);

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }

    /// <summary>Waits for the task at most `timeout`, then throws TimeoutException.</summary>
    public static async Task WaitAsync(this Task task, TimeSpan timeout)
    {
        if (await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false) != task) throw new TimeoutException();
        await task.ConfigureAwait(false);
    }
}

internal enum HighDpiMode { Unaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }
