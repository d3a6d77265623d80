using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PhoneControl;

/// <summary>
/// Other programs' top windows as the X server knows them: what Native answers for window
/// lookups where Windows is not underneath. One display connection, used under a lock.
/// </summary>
static class NativeX11
{
    static readonly object Gate = new();
    static nint _display;

    static nint Display()
    {
        if (_display != 0) return _display;
        // A window that closes between two calls must not end the program, as Xlib's own handler would.
        XSetErrorHandler(IgnoreErrors);
        return _display = XOpenDisplay(0);
    }

    /// <summary>The windows that carry a title, found below the root in the order of the tree.</summary>
    public static List<nint> TopWindows()
    {
        List<nint> found = [];
        lock (Gate)
        {
            nint display = Display();
            if (display != 0) Walk(display, XDefaultRootWindow(display), found, 0);
        }
        return found;
    }

    static void Walk(nint display, nint window, List<nint> found, int depth)
    {
        if (XQueryTree(display, window, out _, out _, out nint children, out uint count) == 0) return;
        try
        {
            for (int i = 0; i < count; i++)
            {
                nint child = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                if (TitleOf(display, child) is not null) found.Add(child);
                else if (depth < 3) Walk(display, child, found, depth + 1);
            }
        }
        finally
        {
            if (children != 0) XFree(children);
        }
    }

    public static nint Find(string? className, string? title)
    {
        foreach (nint window in TopWindows())
        {
            if ((title is null || Title(window) == title) && (className is null || ClassName(window) == className))
                return window;
        }
        return 0;
    }

    public static bool Exists(nint window) => Attributes(window, out _);

    public static bool Visible(nint window) => Attributes(window, out XWindowAttributes attributes) && attributes.map_state == 2;

    public static string Title(nint window)
    {
        lock (Gate) return Display() == 0 ? string.Empty : TitleOf(_display, window) ?? string.Empty;
    }

    static string? TitleOf(nint display, nint window)
    {
        if (XFetchName(display, window, out nint name) == 0 || name == 0) return null;
        string text = Marshal.PtrToStringAnsi(name) ?? string.Empty;
        XFree(name);
        return text;
    }

    public static string ClassName(nint window)
    {
        lock (Gate)
        {
            if (Display() == 0) return string.Empty;
            XClassHint hint = default;
            if (XGetClassHint(_display, window, ref hint) == 0) return string.Empty;
            string text = Marshal.PtrToStringAnsi(hint.res_class) ?? string.Empty;
            if (hint.res_name != 0) XFree(hint.res_name);
            if (hint.res_class != 0) XFree(hint.res_class);
            return text;
        }
    }

    public static uint ProcessId(nint window)
    {
        lock (Gate)
        {
            if (Display() == 0) return 0;
            nint atom = XInternAtom(_display, "_NET_WM_PID", false);
            if (XGetWindowProperty(_display, window, atom, 0, 1, false, 6 /* XA_CARDINAL */, out _, out _,
                    out nint items, out _, out nint data) != 0 || data == 0) return 0;
            uint id = items > 0 ? (uint)Marshal.ReadInt32(data) : 0;
            XFree(data);
            return id;
        }
    }

    /// <summary>The window's client area on the screen; empty when the window is gone.</summary>
    public static Rectangle Box(nint window)
    {
        if (!Attributes(window, out XWindowAttributes attributes)) return Rectangle.Empty;
        lock (Gate)
        {
            XTranslateCoordinates(_display, window, XDefaultRootWindow(_display), 0, 0, out int x, out int y, out _);
            return new Rectangle(x, y, attributes.width, attributes.height);
        }
    }

    /// <summary>
    /// Moves and sizes the window's own area to the place (StaticGravity: the window, not the
    /// manager's frame, goes there) and, unless below is 0, puts it directly under that window:
    /// requests to the window manager, which does both without activating it.
    /// </summary>
    public static void Place(nint window, nint below, Rectangle place)
    {
        lock (Gate)
        {
            if (Display() == 0) return;
            Tell(window, "_NET_MOVERESIZE_WINDOW", 10 | 0xF << 8 | 2 << 12, place.X, place.Y, place.Width, place.Height);
            // The manager is asked to stack only under a window it shows: one that is not mapped
            // yet is none of its clients (openbox ends on such a request).
            nint sibling = below != 0 ? TitledAbove(below) : 0;
            if (sibling != 0 && Visible(sibling)) Tell(window, "_NET_RESTACK_WINDOW", 2, sibling, 1 /* Below */);
            XFlush(_display);
        }
    }

    /// <summary>
    /// Asks the window manager to bring the window to the front and give it the focus, as a pager
    /// does: a request from the program itself may be refused to keep another window's focus.
    /// </summary>
    public static void Activate(nint window)
    {
        lock (Gate)
        {
            if (Display() == 0) return;
            Tell(TitledAbove(window), "_NET_ACTIVE_WINDOW", 2, 0, 0);
            XFlush(_display);
        }
    }

    /// <summary>Asks the window manager to leave the window's button off the taskbar, or to give it back.</summary>
    public static bool SkipTaskbar(nint window, bool skip)
    {
        lock (Gate)
        {
            if (Display() == 0) return false;
            Tell(window, "_NET_WM_STATE", skip ? 1 : 0, XInternAtom(_display, "_NET_WM_STATE_SKIP_TASKBAR", false), 0, 2);
            XFlush(_display);
            return true;
        }
    }

    /// <summary>An EWMH client message about the window, sent to the root window for the window manager.</summary>
    static void Tell(nint window, string message, params long[] data)
    {
        var message32 = new long[24];
        message32[0] = 33; // ClientMessage
        message32[2] = 1;
        message32[3] = _display;
        message32[4] = window;
        message32[5] = XInternAtom(_display, message, false);
        message32[6] = 32;
        Array.Copy(data, 0, message32, 7, data.Length);
        XSendEvent(_display, XDefaultRootWindow(_display), false, 1 << 19 | 1 << 20, message32);
    }

    /// <summary>A form's handle is its inner window: the titled top window that holds it is the one the manager stacks.</summary>
    static nint TitledAbove(nint window)
    {
        nint root = XDefaultRootWindow(_display);
        while (TitleOf(_display, window) is null && XQueryTree(_display, window, out _, out nint parent, out nint children, out _) != 0)
        {
            if (children != 0) XFree(children);
            if (parent == 0 || parent == root) break;
            window = parent;
        }
        return window;
    }

    /// <summary>Draws the window's own pixels into a device context of a bitmap, as PrintWindow does.</summary>
    public static bool Print(nint window, nint deviceContext)
    {
        if (!Attributes(window, out XWindowAttributes attributes)) return false;
        using var picture = new Bitmap(attributes.width, attributes.height, PixelFormat.Format32bppRgb);
        lock (Gate)
        {
            // Redirected through the Composite extension, the window keeps its own pixels while
            // other windows cover it, so that XGetImage reads them and not the screen's. The server
            // keeps every redirection asked for, so each window is redirected once: this
            // connection's event mask on it marks it (OwnerGrabButton asks for no events). A new
            // window of a restarted receiver, also one with an old id, comes with no mask. The
            // server takes the requests in order, so XGetImage below comes after the redirection.
            if ((attributes.your_event_mask & OwnerGrabButtonMask) == 0)
            {
                XSelectInput(_display, window, OwnerGrabButtonMask);
                try { XCompositeRedirectWindow(_display, window, 0 /* CompositeRedirectAutomatic */); }
                catch (DllNotFoundException) { }
            }
            nint image = XGetImage(_display, window, 0, 0, (uint)attributes.width, (uint)attributes.height, ~0UL, 2 /* ZPixmap */);
            if (image == 0) return false;
            try
            {
                // XImage: data at 16, bytes_per_line at 44, bits_per_pixel at 48 (64-bit layout).
                if (Marshal.ReadInt32(image, 48) != 32) return false;
                nint data = Marshal.ReadIntPtr(image, 16);
                int stride = Marshal.ReadInt32(image, 44);
                var pixels = picture.LockBits(new Rectangle(Point.Empty, picture.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                var row = new byte[attributes.width * 4];
                for (int y = 0; y < attributes.height; y++)
                {
                    Marshal.Copy(data + y * stride, row, 0, row.Length);
                    Marshal.Copy(row, 0, pixels.Scan0 + y * pixels.Stride, row.Length);
                }
                picture.UnlockBits(pixels);
            }
            finally { XDestroyImage(image); }
        }
        using var graphics = Graphics.FromHdc(deviceContext);
        graphics.DrawImageUnscaled(picture, 0, 0);
        return true;
    }

    /// <summary>The X keyboard's group (0 to 3), which a desktop's layout switcher switches; 0 without a display.</summary>
    public static int KeyboardGroup()
    {
        var state = new byte[32];
        lock (Gate) return Display() != 0 && XkbGetState(_display, 0x100 /* XkbUseCoreKbd */, state) == 0 ? state[0] : 0;
    }

    static bool Attributes(nint window, out XWindowAttributes attributes)
    {
        attributes = default;
        lock (Gate)
        {
            if (Display() == 0 || window == 0) return false;
            return XGetWindowAttributes(_display, window, ref attributes) != 0;
        }
    }

    const long OwnerGrabButtonMask = 1 << 24;

    delegate int ErrorHandler(nint display, nint error);
    static readonly ErrorHandler IgnoreErrors = (_, _) => 0;

    [StructLayout(LayoutKind.Sequential)]
    struct XClassHint { public nint res_name, res_class; }

    [StructLayout(LayoutKind.Sequential)]
    struct XWindowAttributes
    {
        public int x, y, width, height, border_width, depth;
        public nint visual, root;
        public int c_class, bit_gravity, win_gravity, backing_store;
        public nint backing_planes, backing_pixel;
        public int save_under;
        public nint colormap;
        public int map_installed, map_state;
        public nint all_event_masks, your_event_mask, do_not_propagate_mask;
        public int override_redirect;
        public nint screen;
    }

    const string X = "libX11.so.6";
    [DllImport(X)] static extern nint XOpenDisplay(nint name);
    [DllImport(X)] static extern nint XGetImage(nint display, nint window, int x, int y, uint width, uint height, ulong planes, int format);
    [DllImport(X)] static extern int XDestroyImage(nint image);
    [DllImport(X)] static extern nint XDefaultRootWindow(nint display);
    [DllImport(X)] static extern int XQueryTree(nint display, nint window, out nint root, out nint parent, out nint children, out uint count);
    [DllImport(X)] static extern int XFree(nint data);
    [DllImport(X)] static extern int XFetchName(nint display, nint window, out nint name);
    [DllImport(X)] static extern int XGetClassHint(nint display, nint window, ref XClassHint hint);
    [DllImport(X)] static extern nint XInternAtom(nint display, string name, bool onlyIfExists);
    [DllImport(X)] static extern int XGetWindowProperty(nint display, nint window, nint property, nint offset, nint length, bool delete,
        nint type, out nint actualType, out int actualFormat, out nint items, out nint bytesAfter, out nint data);
    [DllImport(X)] static extern int XGetWindowAttributes(nint display, nint window, ref XWindowAttributes attributes);
    [DllImport(X)] static extern bool XTranslateCoordinates(nint display, nint source, nint destination, int x, int y, out int destinationX, out int destinationY, out nint child);
    [DllImport(X)] static extern nint XSetErrorHandler(ErrorHandler handler);
    [DllImport(X)] static extern int XSendEvent(nint display, nint window, bool propagate, long mask, long[] message);
    [DllImport(X)] static extern int XFlush(nint display);
    [DllImport(X)] static extern int XSelectInput(nint display, nint window, long mask);
    [DllImport(X)] static extern int XkbGetState(nint display, uint device, byte[] state);
    [DllImport("libXcomposite.so.1")] static extern void XCompositeRedirectWindow(nint display, nint window, int update);
}
