using System.Runtime.InteropServices;

namespace PhoneControl;

/// <summary>Takes away or gives back another window's taskbar button.</summary>
static class TaskbarButtons
{
    /// <summary>
    /// Null when the shell took the request; otherwise why not. On Windows the shell's taskbar list
    /// is asked; elsewhere the window manager, through the window's _NET_WM_STATE.
    /// </summary>
    public static string? Show(nint window, bool show)
    {
        if (!Native.OnWindows)
            return NativeX11.SkipTaskbar(window, !show) ? null : "there is no X display to ask";
        try
        {
            var list = (ITaskbarList)new TaskbarList();
            list.HrInit();
            if (show) list.AddTab(window);
            else list.DeleteTab(window);
            Marshal.ReleaseComObject(list);
            return null;
        }
        catch (Exception e) when (e is COMException or InvalidCastException)
        {
            return e.Message;
        }
    }

    [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
    class TaskbarList { }

    [ComImport, Guid("56FDF342-FD6D-11d0-958A-006097C9A090"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITaskbarList
    {
        void HrInit();
        void AddTab(nint window);
        void DeleteTab(nint window);
        void ActivateTab(nint window);
        void SetActiveAlt(nint window);
    }
}
