namespace BleHid;

/// <summary>
/// Where the program's window stands, for the receiver's window kept behind it: the window, its
/// visible frame and the picture's part of it on the screen, whether it is minimized or hidden
/// (hollow), and the shift of a quiet run's window off the screen.
/// </summary>
readonly record struct HostPlace(nint Window, Rectangle Frame, Rectangle Picture, bool Hollow, Size Shift);
