/*
 * Turns a scan code and its extended flag into a HID usage and a result kind. The static
 * constructor fills two 96-entry tables once, with Row writing runs of consecutive non-extended
 * codes. Lookup first checks three special code and flag pairs, then reads the table chosen by the
 * flag and sorts the byte by range.
 */
namespace PhoneControl;

/// <summary>Maps keyboard scan codes to USB HID keyboard usages.</summary>
/// <remarks>
/// Escape and Home are identified by scan code and reported as their own kinds;
/// every other key is looked up in a table indexed by scan code, one table for
/// codes without the extended bit and one for codes with it. 0 means not mapped.
/// </remarks>
static class KeyMap
{
    private static readonly byte[] Plain; // index = scan code without the extended bit
    private static readonly byte[] Extended; // index = scan code with the extended bit

    static KeyMap()
    {
        Plain = new byte[96];
        Extended = new byte[96];
        // Each Row call fills consecutive non-extended codes starting at its first argument. Code
        // 1 stays 0 because Lookup returns Escape before reading the table.
        Row(2, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 45, 46, 42, 43); // 2..15
        Row(16, 20, 26, 8, 21, 23, 28, 24, 12, 18, 19, 47, 48, 40, 224); // 16..29
        Row(30, 4, 22, 7, 9, 10, 11, 13, 14, 15, 51, 52, 53, 225, 49); // 30..43
        Row(44, 29, 27, 6, 25, 5, 17, 16, 54, 55, 56, 229, 85, 226, 44, 57); // 44..58
        // Code 59 is skipped because Lookup reports it as Home before any table read.
        Row(60, 59, 60, 61, 62, 63, 64, 65, 66, 67); // 60..68
        // Non-extended 71 maps to usage 95, but extended 71 is caught as Home, so Extended[71]
        // stays 0.
        Row(71, 95, 96, 97, 86, 92, 93, 94, 87, 89, 90, 91, 98, 99); // 71..83

        Plain[0x56] = 100; // < > key on a 102-key layout
        Plain[0x57] = 68; // F11
        Plain[0x58] = 69; // F12

        Extended[0x1C] = 88; // keypad Enter
        Extended[0x1D] = 228; // right Control
        Extended[0x35] = 84; // keypad /
        Extended[0x38] = 230; // right Alt
        Extended[0x45] = 83; // Num Lock
        Extended[0x48] = 82; // Up arrow
        Extended[0x49] = 75; // Page Up
        Extended[0x4B] = 80; // Left arrow
        Extended[0x4D] = 79; // Right arrow
        Extended[0x4F] = 77; // End
        Extended[0x50] = 81; // Down arrow
        Extended[0x51] = 78; // Page Down
        Extended[0x52] = 73; // Insert
        Extended[0x53] = 76; // Delete
        Extended[0x5B] = 227; // Left Windows
        Extended[0x5C] = 231; // Right Windows
    }

    /// <summary>
    /// Writes to Plain only, at firstScanCode, firstScanCode+1 and so on. An index past 95 would
    /// throw.
    /// </summary>
    private static void Row(int firstScanCode, params byte[] usages)
    {
        for (var i = 0; i < usages.Length; i++)
            Plain[firstScanCode + i] = usages[i];
    }

    public enum Kind { None, Key, Home, Escape }

    public static Kind Lookup(int scanCode, bool extended, out byte usage)
    {
        // usage stays 0 for Escape and Home, so callers must act on the kind alone.
        usage = 0;
        if (scanCode == 1 && !extended) return Kind.Escape;
        if ((scanCode == 59 && !extended) || (scanCode == 71 && extended)) return Kind.Home;

        // Codes outside 0..95 give 0. For example, scan 30 without the extended bit reads
        // Plain[30] = 4, which passes the range test and returns Key.
        usage = scanCode is >= 0 and < 96
            ? extended ? Extended[scanCode] : Plain[scanCode]
            : (byte)0;
        // Unset entries hold 0, which fails both ranges and yields None.
        return usage is >= 224 and <= 231 || usage is >= 4 and <= 101 ? Kind.Key : Kind.None;
    }
}
