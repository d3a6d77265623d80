namespace BleHid.Core;

/// <summary>Mouse buttons as the bits of a HID mouse report.</summary>
[Flags]
public enum MouseButtons : byte
{
    None = 0,
    Left = 1,
    Primary = Left,
    Right = 2,
    Secondary = Right,
    Middle = 4,
}

/// <summary>The modifier byte of a HID keyboard report (usages 0xE0..0xE7 in bit order).</summary>
[Flags]
public enum KeyModifiers : byte
{
    None = 0,
    LeftCtrl = 1,
    LeftShift = 2,
    LeftAlt = 4,
    LeftGui = 8,
    RightCtrl = 16,
    RightShift = 32,
    RightAlt = 64,
    RightGui = 128,
}

/// <summary>A host (a connected central such as the phone) that subscribed to the reports.</summary>
public sealed record HostTarget(string? Name, string DeviceId)
{
    /// <summary>The name with the device id in brackets, or the id alone while the name is unknown.</summary>
    public string Display => Name is { Length: > 0 } ? $"{Name} [{DeviceId}]" : DeviceId;
}

/// <summary>The report descriptor and the bytes of each input report.</summary>
public static class HidReports
{
    public const byte KeyboardId = 1, MouseId = 2, ConsumerId = 3, AbsoluteId = 4;
    public const int AbsoluteMax = 32767;

    static readonly byte[] Keyboard =
    [
        0x05, 0x01, 0x09, 0x06, 0xA1, 0x01, 0x85, KeyboardId,
        0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x08, 0x81, 0x02, // modifiers
        0x95, 0x01, 0x75, 0x08, 0x81, 0x01,                                                             // reserved
        0x95, 0x06, 0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x05, 0x07, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00, // six keys
        0xC0,
    ];

    static readonly byte[] Mouse =
    [
        0x05, 0x01, 0x09, 0x02, 0xA1, 0x01, 0x85, MouseId, 0x09, 0x01, 0xA1, 0x00,
        0x05, 0x09, 0x19, 0x01, 0x29, 0x03, 0x15, 0x00, 0x25, 0x01, 0x95, 0x03, 0x75, 0x01, 0x81, 0x02, // buttons
        0x95, 0x01, 0x75, 0x05, 0x81, 0x01,
        0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x09, 0x38, 0x15, 0x81, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x03, 0x81, 0x06, // x, y, wheel
        0xC0, 0xC0,
    ];

    static readonly byte[] Consumer =
    [
        0x05, 0x0C, 0x09, 0x01, 0xA1, 0x01, 0x85, ConsumerId, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01,
        0x0A, 0xAE, 0x01, 0x95, 0x01, 0x81, 0x02, // bit 0: AL Keyboard Layout (the on-screen keyboard)
        0x95, 0x01, 0x81, 0x01,                   // bit 1: unused
        0x0A, 0x23, 0x02, 0x95, 0x01, 0x81, 0x02, // bit 2: AC Home
        0x95, 0x05, 0x81, 0x01,
        0xC0,
    ];

    static readonly byte[] Absolute =
    [
        0x05, 0x01, 0x09, 0x02, 0xA1, 0x01, 0x85, AbsoluteId, 0x09, 0x01, 0xA1, 0x00,
        0x05, 0x09, 0x19, 0x01, 0x29, 0x03, 0x15, 0x00, 0x25, 0x01, 0x95, 0x03, 0x75, 0x01, 0x81, 0x02,
        0x95, 0x01, 0x75, 0x05, 0x81, 0x01,
        0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x16, 0x00, 0x00, 0x26, 0xFF, 0x7F, 0x75, 0x10, 0x95, 0x02, 0x81, 0x02,
        0xC0, 0xC0,
    ];

    /// <summary>Keyboard and mouse; with extended reports also consumer control and the absolute pointer.</summary>
    public static byte[] ReportMap(bool extended) =>
        extended ? [.. Keyboard, .. Mouse, .. Consumer, .. Absolute] : [.. Keyboard, .. Mouse];

    /// <summary>Modifiers, a reserved byte and up to six key usages; keys past six are left out.</summary>
    public static byte[] KeyboardReport(KeyModifiers modifiers, IReadOnlyList<byte> keys)
    {
        byte[] report = new byte[8];
        report[0] = (byte)modifiers;
        for (int i = 0; i < keys.Count && i < 6; i++) report[2 + i] = keys[i];
        return report;
    }

    /// <summary>Buttons and the moves, each cut to -127..127.</summary>
    public static byte[] MouseReport(MouseButtons buttons, int dx, int dy, int wheel) =>
        [(byte)buttons, Signed(dx), Signed(dy), Signed(wheel)];

    /// <summary>Buttons and the position, each coordinate cut to 0..32767, little-endian.</summary>
    public static byte[] AbsoluteReport(MouseButtons buttons, int x, int y)
    {
        x = Math.Max(0, Math.Min(AbsoluteMax, x));
        y = Math.Max(0, Math.Min(AbsoluteMax, y));
        return [(byte)buttons, (byte)x, (byte)(x >> 8), (byte)y, (byte)(y >> 8)];
    }

    static byte Signed(int value) => unchecked((byte)(sbyte)Math.Max(-127, Math.Min(127, value)));
}
