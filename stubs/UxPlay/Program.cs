// Stand-in for the UxPlay AirPlay receiver, a host program that is not rebuilt here. It listens on
// the AirPlay port and shows a window titled as the receiver's video window, with a picture that
// changes every half second, so that PhoneControl finds, grabs and counts it. The phone is
// stood for by two connections of its own to the port, opened 4 s after the window shows. The
// phone's screen keeps its shape inside the window, as a video does, whatever size the window is
// given. Settings: UXPLAY_PHONE=off leaves the phone out; UXPLAY_PHONE_LEAVES=N closes its
// connections N seconds after they opened, while the receiver keeps running with its last picture;
// UXPLAY_FRAME_SECONDS=N changes the picture only every N seconds.
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

static class Program
{
    static readonly System.Collections.Generic.List<TcpClient> Connections = new();

    [STAThread]
    static void Main()
    {
        var listener = new TcpListener(IPAddress.Any, 7000);
        listener.Start();
        listener.BeginAcceptTcpClient(Accept, listener);

        int frame = 0;
        var window = new Form { Text = "AirPlay Video Stream", ClientSize = new Size(430, 884), BackColor = Color.Black };
        window.Resize += (_, _) => window.Invalidate();
        window.Paint += (_, e) =>
        {
            // The phone's 390 by 844 screen, as large as fits 20 pixels inside the window.
            double scale = Math.Min((window.ClientSize.Width - 40) / 390.0, (window.ClientSize.Height - 40) / 844.0);
            var size = new Size((int)(390 * scale), (int)(844 * scale));
            if (size.Width < 60) return;
            var screen = new Rectangle((window.ClientSize.Width - size.Width) / 2, (window.ClientSize.Height - size.Height) / 2, size.Width, size.Height);
            e.Graphics.FillRectangle(Brushes.SteelBlue, screen);
            e.Graphics.FillEllipse(Brushes.Orange, screen.Left + frame * 17 % (screen.Width - 60), screen.Top + 100, 60, 60);
            e.Graphics.DrawString("Frame " + frame, SystemFonts.DefaultFont, Brushes.White, screen.Left + 10, screen.Top + 10);
        };
        // Set on its own top-level window before it is mapped: a window manager puts its frame above it once it is shown.
        if (Environment.OSVersion.Platform == PlatformID.Unix) window.HandleCreated += (_, _) => TellProcessId(window.Handle);
        var timer = new Timer { Interval = Seconds("UXPLAY_FRAME_SECONDS") is int every ? every * 1000 : 500 };
        timer.Tick += (_, _) => { frame += 1; window.Invalidate(); };
        timer.Start();
        Timer? leave = null;
        // The phone's mirroring session, 4 s after the window shows: a control and a video connection
        // to the AirPlay port, unless UXPLAY_PHONE=off.
        var join = new Timer { Interval = 4000 };
        join.Tick += (_, _) =>
        {
            join.Stop();
            for (int i = 0; i < 2; i++) lock (Connections) Connections.Add(new TcpClient("127.0.0.1", 7000));
            leave?.Start();
        };
        if (Environment.GetEnvironmentVariable("UXPLAY_PHONE") != "off") window.Shown += (_, _) => join.Start();
        if (Seconds("UXPLAY_PHONE_LEAVES") is int leaves)
        {
            leave = new Timer { Interval = leaves * 1000 };
            leave.Tick += (_, _) =>
            {
                leave.Stop();
                // No phone, no new video: the last picture stays.
                timer.Stop();
                lock (Connections)
                {
                    foreach (TcpClient connection in Connections) connection.Close();
                    Connections.Clear();
                }
            };
        }
        Application.Run(window);
        listener.Stop();
    }

    static int? Seconds(string setting) =>
        int.TryParse(Environment.GetEnvironmentVariable(setting), out int seconds) && seconds > 0 ? seconds : null;

    /// <summary>Sets _NET_WM_PID on the X11 top-level window, as a receiver's toolkit does.</summary>
    static void TellProcessId(IntPtr window)
    {
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        while (XQueryTree(display, window, out IntPtr root, out IntPtr parent, out IntPtr children, out _) != 0)
        {
            if (children != IntPtr.Zero) XFree(children);
            if (parent == root || parent == IntPtr.Zero) break;
            window = parent;
        }
        var id = new[] { (IntPtr)System.Diagnostics.Process.GetCurrentProcess().Id };
        XChangeProperty(display, window, XInternAtom(display, "_NET_WM_PID", false), (IntPtr)6, 32, 0, id, 1);
        XCloseDisplay(display);
    }

    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
    [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
    [DllImport("libX11.so.6")] static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int count);

    /// <summary>Keeps each connection open, as the phone's mirroring session would be.</summary>
    static void Accept(IAsyncResult result)
    {
        var listener = (TcpListener)result.AsyncState!;
        try
        {
            lock (Connections) Connections.Add(listener.EndAcceptTcpClient(result));
            listener.BeginAcceptTcpClient(Accept, listener);
        }
        catch (ObjectDisposedException) { }
    }
}
