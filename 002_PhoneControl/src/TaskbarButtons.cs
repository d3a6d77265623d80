namespace PhoneControl;

/// <summary>Takes away or gives back another window's taskbar button.</summary>
static class TaskbarButtons
{
    /// <summary>Null when the shell took the request; otherwise why not. Without a Windows shell there is no taskbar to ask.</summary>
    public static string? Show(nint window, bool show) =>
        Environment.OSVersion.Platform == PlatformID.Win32NT ? "the taskbar is not reachable from this build" : "there is no Windows taskbar here";
}
