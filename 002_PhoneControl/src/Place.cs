namespace PhoneControl;

/// <summary>
/// Where the cursor is over the picture: whether it is inside, and the position in
/// the phone's 0-32767 coordinates.
/// </summary>
readonly record struct Place(bool Inside, int X, int Y)
{
}
