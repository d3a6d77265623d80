using System.Runtime.InteropServices;
using System.Text;

namespace PhoneControl;

/// <summary>
/// The Windows calls the program makes. Where Windows is not underneath (Mono on Linux), each call
/// is answered by Windows Forms itself, or by the X server for other programs' windows (NativeX11).
/// </summary>
static class Native
{
    internal static readonly bool OnWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT { public int X, Y; }

    public delegate bool EnumWindowsProc(nint window, nint parameter);

    public static nint GetForegroundWindow() => OnWindows ? W.GetForegroundWindow() : Form.ActiveForm?.Handle ?? IntPtr.Zero;

    public static bool SetForegroundWindow(nint window)
    {
        if (OnWindows) return W.SetForegroundWindow(window);
        if (Control.FromHandle(window) is not Form form) return false;
        form.Activate();
        // Windows lets a window that was allowed the foreground (AllowSetForegroundWindow) take it;
        // the window manager is asked as a pager asks.
        NativeX11.Activate(window);
        return true;
    }

    public static bool ShowWindow(nint window, int command)
    {
        if (OnWindows) return W.ShowWindow(window, command);
        if (Control.FromHandle(window) is Form form && command == 9) form.WindowState = FormWindowState.Normal;
        return true;
    }

    /// <summary>
    /// The input layout as the low 32 bits of its handle. Mono's InputLanguage is one language with
    /// no handle: off Windows the X keyboard group stands in, 1 for the first, as no handle is 0.
    /// </summary>
    public static long KeyboardLayout() =>
        OnWindows ? InputLanguage.CurrentInputLanguage.Handle.ToInt64() & 0xFFFFFFFFL : NativeX11.KeyboardGroup() + 1;

    public static bool IsWindowArranged(nint window) => OnWindows && W.IsWindowArranged(window);

    public static bool AllowSetForegroundWindow(int processId) => OnWindows && W.AllowSetForegroundWindow(processId);

    public static int MessageBoxW(nint owner, string text, string caption, uint type) =>
        OnWindows ? W.MessageBoxW(owner, text, caption, type) : (int)MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

    public static uint timeBeginPeriod(uint milliseconds) => OnWindows ? W.timeBeginPeriod(milliseconds) : 0;
    public static uint timeEndPeriod(uint milliseconds) => OnWindows ? W.timeEndPeriod(milliseconds) : 0;

    /// <summary>Returns non-zero (failure) off Windows: there is no desktop window manager to ask.</summary>
    public static int DwmGetWindowAttribute(nint window, int attribute, out RECT value, int size)
    {
        value = default;
        return OnWindows ? W.DwmGetWindowAttribute(window, attribute, out value, size) : -1;
    }

    public static int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size) =>
        OnWindows ? W.DwmSetWindowAttribute(window, attribute, ref value, size) : -1;

    public static int SetWindowTheme(nint window, string appName, string? idList) =>
        OnWindows ? W.SetWindowTheme(window, appName, idList) : -1;

    public static nint SetCursor(nint cursor) => OnWindows ? W.SetCursor(cursor) : 0;

    public static bool SetCursorPos(int x, int y)
    {
        if (OnWindows) return W.SetCursorPos(x, y);
        Cursor.Position = new Point(x, y);
        return true;
    }

    public static bool ClipCursor(ref RECT rect)
    {
        if (OnWindows) return W.ClipCursor(ref rect);
        Cursor.Clip = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        _clip = rect;
        return true;
    }

    public static bool ClipCursor(nint none)
    {
        if (OnWindows) return W.ClipCursor(none);
        Cursor.Clip = Rectangle.Empty;
        _clip = default;
        return true;
    }

    /// <summary>
    /// Off Windows, the rectangle ClipCursor was last given (Mono's Cursor.Clip always reads back
    /// the whole screen); with no clip, the whole screen, as on Windows.
    /// </summary>
    public static bool GetClipCursor(out RECT rect)
    {
        if (OnWindows) return W.GetClipCursor(out rect);
        Rectangle screen = SystemInformation.VirtualScreen;
        rect = _clip.Right > _clip.Left ? _clip : new RECT { Left = screen.Left, Top = screen.Top, Right = screen.Right, Bottom = screen.Bottom };
        return true;
    }

    static RECT _clip;

    /// <summary>
    /// A key message's lParam as Windows gives it. Mono puts the X keycode in bits 16 to 23 and sets
    /// bit 30 on every key-down; off Windows the set-1 scan code and extended flag are put there
    /// instead (X keycode - 8 is the Linux key code, the set-1 code on the main block), and the
    /// repeat bit, which Mono does not give, is cleared.
    /// </summary>
    public static long KeyLParam(long info)
    {
        if (OnWindows) return info;
        int linux = (int)(info >> 16 & 0xFF) - 8;
        int index = Array.IndexOf(LinuxExtended, linux);
        long scan = index >= 0 ? ExtendedScan[index] | 0x100 : linux & 0xFF;
        return (info & 0xFFFF) | (scan << 16) | (info & 0x80000000L);
    }

    // The Linux key codes off the main block, and the set-1 codes that Windows gives them with the extended flag.
    static readonly int[] LinuxExtended = [96, 97, 98, 100, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 125, 126, 127];
    static readonly int[] ExtendedScan = [0x1C, 0x1D, 0x35, 0x38, 0x47, 0x48, 0x49, 0x4B, 0x4D, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x5B, 0x5C, 0x5D];

    /// <summary>
    /// A wheel message's lParam as Windows gives it, the pointer's place on the screen; Mono gives
    /// it in the coordinates of the window under the pointer.
    /// </summary>
    public static long WheelLParam(long info)
    {
        if (OnWindows) return info;
        Point pointer = Cursor.Position;
        return (pointer.Y & 0xFFFF) << 16 | (pointer.X & 0xFFFF);
    }

    public static nint FindWindow(string? className, string? title) =>
        OnWindows ? W.FindWindow(className, title) : NativeX11.Find(className, title);

    public static bool EnumWindows(EnumWindowsProc callback, nint parameter)
    {
        if (OnWindows) return W.EnumWindows(callback, parameter);
        foreach (nint window in NativeX11.TopWindows())
        {
            if (!callback(window, parameter)) break;
        }
        return true;
    }

    public static bool IsWindow(nint window) => OnWindows ? W.IsWindow(window) : NativeX11.Exists(window);
    public static bool IsWindowVisible(nint window) => OnWindows ? W.IsWindowVisible(window) : NativeX11.Visible(window);
    public static bool IsIconic(nint window) => OnWindows && W.IsIconic(window);

    public static int GetWindowText(nint window, StringBuilder text, int capacity)
    {
        if (OnWindows) return W.GetWindowText(window, text, capacity);
        text.Append(NativeX11.Title(window));
        return text.Length;
    }

    public static int GetClassName(nint window, StringBuilder text, int capacity)
    {
        if (OnWindows) return W.GetClassName(window, text, capacity);
        text.Append(NativeX11.ClassName(window));
        return text.Length;
    }

    public static uint GetWindowThreadProcessId(nint window, out uint processId)
    {
        if (OnWindows) return W.GetWindowThreadProcessId(window, out processId);
        processId = NativeX11.ProcessId(window);
        return processId == 0 ? 0u : 1u;
    }

    public static bool GetClientRect(nint window, out RECT rect)
    {
        if (OnWindows) return W.GetClientRect(window, out rect);
        Rectangle box = NativeX11.Box(window);
        rect = new RECT { Right = box.Width, Bottom = box.Height };
        return !box.IsEmpty;
    }

    public static bool ClientToScreen(nint window, ref POINT point)
    {
        if (OnWindows) return W.ClientToScreen(window, ref point);
        Rectangle box = NativeX11.Box(window);
        point.X += box.X;
        point.Y += box.Y;
        return !box.IsEmpty;
    }

    public static bool GetWindowRect(nint window, out RECT rect)
    {
        if (OnWindows) return W.GetWindowRect(window, out rect);
        Rectangle box = NativeX11.Box(window);
        rect = new RECT { Left = box.Left, Top = box.Top, Right = box.Right, Bottom = box.Bottom };
        return !box.IsEmpty;
    }

    /// <summary>Off Windows the window manager is asked to move, size and restack the window (SWP_NOZORDER: no restack).</summary>
    public static bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags)
    {
        if (OnWindows) return W.SetWindowPos(window, insertAfter, x, y, width, height, flags);
        NativeX11.Place(window, (flags & 0x4) != 0 ? 0 : insertAfter, new Rectangle(x, y, width, height));
        return NativeX11.Exists(window);
    }

    /// <summary>Off Windows the X server's copy of the window is printed; false sends the caller to the screen copy.</summary>
    public static bool PrintWindow(nint window, nint deviceContext, uint flags) =>
        OnWindows ? W.PrintWindow(window, deviceContext, flags) : NativeX11.Print(window, deviceContext);

    static class W
    {
        [DllImport("user32.dll")] public static extern nint GetForegroundWindow();
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(nint window);
        [DllImport("user32.dll")] public static extern bool ShowWindow(nint window, int command);
        [DllImport("user32.dll")] public static extern bool IsWindowArranged(nint window);
        [DllImport("user32.dll")] public static extern bool AllowSetForegroundWindow(int processId);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int MessageBoxW(nint owner, string text, string caption, uint type);
        [DllImport("winmm.dll")] public static extern uint timeBeginPeriod(uint milliseconds);
        [DllImport("winmm.dll")] public static extern uint timeEndPeriod(uint milliseconds);
        [DllImport("dwmapi.dll")] public static extern int DwmGetWindowAttribute(nint window, int attribute, out RECT value, int size);
        [DllImport("dwmapi.dll")] public static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)] public static extern int SetWindowTheme(nint window, string appName, string? idList);
        [DllImport("user32.dll")] public static extern nint SetCursor(nint cursor);
        [DllImport("user32.dll")] public static extern bool SetCursorPos(int x, int y);
        [DllImport("user32.dll")] public static extern bool ClipCursor(ref RECT rect);
        [DllImport("user32.dll")] public static extern bool ClipCursor(nint none);
        [DllImport("user32.dll")] public static extern bool GetClipCursor(out RECT rect);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern nint FindWindow(string? className, string? title);
        [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);
        [DllImport("user32.dll")] public static extern bool IsWindow(nint window);
        [DllImport("user32.dll")] public static extern bool IsWindowVisible(nint window);
        [DllImport("user32.dll")] public static extern bool IsIconic(nint window);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(nint window, StringBuilder text, int capacity);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetClassName(nint window, StringBuilder text, int capacity);
        [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(nint window, out uint processId);
        [DllImport("user32.dll")] public static extern bool GetClientRect(nint window, out RECT rect);
        [DllImport("user32.dll")] public static extern bool ClientToScreen(nint window, ref POINT point);
        [DllImport("user32.dll")] public static extern bool GetWindowRect(nint window, out RECT rect);
        [DllImport("user32.dll")] public static extern bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll")] public static extern bool PrintWindow(nint window, nint deviceContext, uint flags);
    }
}
