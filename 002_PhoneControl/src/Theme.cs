/*
 * Keeps the program's choices in a key=value file and supplies the look and hand-made layout of
 * its window. Settings loads the listed keys once into a dictionary, answers each property by
 * parsing that text with a fallback, and rewrites the whole file whenever a value changes; one
 * lock guards the dictionary and the writes. Look scales logical pixels by DPI and holds the
 * shared colours and fonts. Stack, Row, TitleRow and SliderRow place their children inside
 * HeightFor and return the height used, and DotLine only measures itself. Stack recurses into any
 * child that measures itself and skips children hidden through a shared Shown set, so layout
 * happens only when a caller runs HeightFor on the outer control with its width.
 */
using System.Drawing.Drawing2D;

namespace PhoneControl;

// What a settings file is allowed to say. Only the listed keys are read, and writing the
// file writes only those keys back, so anything else in the file is dropped.
sealed class Settings
{
    /// <summary>
    /// Each key is the text before '=' in the file, and it must also appear in Keys, or the
    /// constructor drops it on load and Write never saves it.
    /// </summary>
    const string AutoRestartKey = "auto-restart-receiver";
    const string KeepAwakeKey = "keep-awake";
    const string ModeKey = "mode";
    const string SpeedKey = "pointer-speed";
    const string WindowKey = "window";
    const string ReceiverWindowKey = "receiver-window-away";
    const string MovedWindowKey = "receiver-window-moved";
    const string LanguageKey = "phone-language-follows-windows";
    const string PhoneLayoutKey = "phone-layout";
    const string CompactWindowKey = "window-compact";
    const string PanelKey = "panel";
    const string PictureShapeKey = "picture-shape"; // WIDTHxHEIGHT
    const string OldHideWindowKey = "hide-receiver-window";
    /// <summary>
    /// HideReceiverWindow reads only this key, while the value under OldHideWindowKey is handed out
    /// untouched through HideReceiverWindowOf32.
    /// </summary>
    const string HideWindowKey = "hide-receiver-window-3.3";
    const string ProgramLanguageKey = "program-language";    // language of this program's own window
    // Used while the file holds no choice of its own.
    public const bool HideReceiverWindowByDefault = true;

    /// <summary>
    /// Both the constructor and Write use this list, and its order is the order in which lines are
    /// written to the file.
    /// </summary>
    static readonly string[] Keys =
        [
            AutoRestartKey, KeepAwakeKey, ModeKey, SpeedKey, WindowKey, CompactWindowKey, PanelKey, PictureShapeKey,
            ReceiverWindowKey, OldHideWindowKey, HideWindowKey, MovedWindowKey, LanguageKey, PhoneLayoutKey,
            ProgramLanguageKey,
        ];

    /// <summary>
    /// Only the exact lowercase texts count, so any other text reads as no choice and
    /// HideReceiverWindow falls back to HideReceiverWindowByDefault.
    /// </summary>
    public bool HideReceiverWindowStored =>
        Get(HideWindowKey) is "on" or "off"; // whether the file holds a choice

    readonly string _file;
    readonly Action<string> _log;
    /// <summary>
    /// Ordinal keys, and Keys.Contains is case-sensitive too, so a line such as 'Mode=mouse' is
    /// skipped on load.
    /// </summary>
    readonly Dictionary<string, string> _values = new(StringComparer.Ordinal);
    /// <summary>
    /// Get, Set, SetAutoRestartReceiver and ClearMovedWindow each take this lock, so a read never
    /// sees the dictionary half-changed and two writes of the file never overlap.
    /// </summary>
    readonly object _gate = new();

    // What is kept in the file is on/off; absence is a third state ("ask me").
    // 0 ask, 1 on, 2 off.
    volatile int _autoRestartChoice;

    public Settings(string file, Action<string> log)
    {
        _file = file;
        _log = log;
        try
        {
            // A missing file is not an error: _values stays empty and every getter returns its
            // default.
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                // A count of 2 keeps any further '=' in the value, so 'a=b=c' gives value 'b=c'.
                // Lines without '=' are skipped, and a repeated key is overwritten, so its last
                // line wins.
                string[] pair = line.Split('=', 2);
                if (pair.Length == 2 && Keys.Contains(pair[0].Trim()))
                {
                    _values[pair[0].Trim()] = pair[1].Trim();
                }
            }
            // Parsed once here; after that, SetAutoRestartReceiver keeps this int and the text in
            // _values in step.
            _autoRestartChoice = Get(AutoRestartKey) switch { "on" => 1, "off" => 2, _ => 0 };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are caught. ReadAllLines fails before any line is stored,
            // so the instance starts empty with the choice at 0.
            _log($"[settings] could not read {Path.GetFileName(file)}: {error.Message}; using the defaults");
        }
    }

    // Three-way on purpose: null means no choice has been made yet.
    public bool? AutoRestartChoice => _autoRestartChoice switch { 1 => true, 2 => false, _ => null };
    /// <summary>
    /// False both for 'off' and for no choice; AutoRestartChoice tells the two apart.
    /// </summary>
    public bool AutoRestartReceiver => _autoRestartChoice == 1;

    // Returns why the choice was not written down, or null.
    public string? SetAutoRestartReceiver(bool on)
    {
        lock (_gate)
        {
            int choice = on ? 1 : 2;
            if (_autoRestartChoice != choice)
            {
                _autoRestartChoice = choice;
                _log("[auto ] automatic restart of the receiver switched " + (on ? "on" : "off") + " from the page");
            }
            // The value is stored and the file rewritten even when the choice did not change, so
            // calling again retries a write that failed earlier.
            _values[AutoRestartKey] = on ? "on" : "off";
            // Unlike Set, this reports the result of Write: null on success, otherwise a message
            // passed through Lang.T. The new choice stays in memory either way.
            return Write() ? null : Lang.T("Настройка переключена, но записать её в файл не получилось: после перезапуска программы она вернётся к прежнему значению.");
        }
    }

    /// <summary>
    /// Absence or any text other than 'on' reads as off.
    /// </summary>
    public bool KeepAwake { get => Get(KeepAwakeKey) == "on"; set => Set(KeepAwakeKey, value ? "on" : "off"); }

    /// <summary>
    /// Only 'mouse' counts; anything else, absence included, reads as the other mode, which the
    /// setter stores as 'point'.
    /// </summary>
    public bool MouseMode { get => Get(ModeKey) == "mouse"; set => Set(ModeKey, value ? "mouse" : "point"); }

    public double PointerSpeed
    {
        // Accepts invariant-culture numbers from 0.2 to 2. For example, '1.5' gives 1.5, '3' gives
        // 0.6, and '1,5' gives 0.6 because the Float style allows no group separator.
        get => double.TryParse(Get(SpeedKey), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) && value is >= 0.2 and <= 2 ? value : 0.6;
        // Written with two decimals, so 1.234 becomes '1.23'. The setter does not clamp, so a
        // stored 3 still reads back as 0.6.
        set => Set(SpeedKey, value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }

    // Off by default: the phone keeps the language the user chose over there.
    public bool PhoneLanguageFollowsWindows { get => Get(LanguageKey) == "on"; set => Set(LanguageKey, value ? "on" : "off"); }

    // A bitmask, kept as eight hex digits.
    public long PhoneLayout
    {
        // Read as hex with no 0x prefix; absence, unparsable text, zero or a negative result gives
        // 0.
        get => long.TryParse(Get(PhoneLayoutKey), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long value) && value > 0 ? value : 0;
        // Only the low 32 bits are kept, so 0x1_0000_0005 is written as '00000005'.
        set => Set(PhoneLayoutKey, (value & 0xFFFFFFFF).ToString("X8", System.Globalization.CultureInfo.InvariantCulture));
    }

    // The language of this program's own window. The phone's language is a different
    // choice on a different device, deliberately not shared.
    public string ProgramLanguage
    {
        // Whenever Lang.Known returns null, both the getter and the setter use 'auto'.
        get => Lang.Known(Get(ProgramLanguageKey)) ?? "auto";
        set => Set(ProgramLanguageKey, Lang.Known(value) ?? "auto");
    }

    // Reads only the program's language, without a Settings instance.
    public static string ReadProgramLanguage(string file)
    {
        try
        {
            if (!File.Exists(file))
            {
                return "auto";
            }
            // Parses lines the same way as the constructor, but returns at the first matching
            // line, while the constructor keeps the last one.
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim() == ProgramLanguageKey)
                {
                    return Lang.Known(pair[1].Trim()) ?? "auto";
                }
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        // A missing file, no matching line, or an I/O or access error all end here.
        return "auto";
    }

    // Whether the bottom panel is unfolded.
    public bool PanelOpen { get => Get(PanelKey) == "open"; set => Set(PanelKey, value ? "open" : "closed"); }

    // The phone's picture as width×height. Empty until one has been stored.
    public Size PictureShape
    {
        get
        {
            // '1080x2400' gives 1080 by 2400. A side outside 16..20000, a third part, or an
            // upper-case 'X' (Split is case-sensitive) gives Size.Empty.
            string[] parts = (Get(PictureShapeKey) ?? "").Split('x');
            return parts.Length == 2
                && int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int width) && width is >= 16 and <= 20_000
                && int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int height) && height is >= 16 and <= 20_000
                ? new Size(width, height)
                : Size.Empty;
        }
        // No range check here, so storing Size.Empty writes '0x0', which reads back as Size.Empty.
        set => Set(PictureShapeKey, string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{value.Width}x{value.Height}"));
    }

    public bool HideReceiverWindow
    {
        // A stored on/off wins; any other text gives HideReceiverWindowByDefault.
        get => Get(HideWindowKey) is "on" or "off" ? Get(HideWindowKey) == "on" : HideReceiverWindowByDefault;
        set => Set(HideWindowKey, value ? "on" : "off");
    }

    /// <summary>
    /// The raw text, or null when absent. Nothing here sets this key, but Write keeps it in the
    /// file while it is loaded.
    /// </summary>
    public string? HideReceiverWindowOf32 => Get(OldHideWindowKey);
    /// <summary>
    /// Lets callers tell 'off' from no choice, since PhoneLanguageFollowsWindows reads both as
    /// false.
    /// </summary>
    public bool PhoneLanguageChoiceStored => Get(LanguageKey) is "on" or "off";

    public bool TryGetMovedWindow(out long window, out int x, out int y, out int width, out int height)
    {
        // After a false return the numbers are zero; window is zero too unless its field parsed
        // and a later field failed.
        window = 0;
        x = y = width = height = 0;
        string[] parts = (Get(MovedWindowKey) ?? "").Split(',');
        // Accepts 'window,x,y' or 'window,x,y,width,height', with window in hex and non-zero. For
        // example, '1A2B,10,20' gives window 0x1A2B, x 10 and y 20, and leaves width and height at
        // 0.
        if (parts.Length is not (3 or 5) || !long.TryParse(parts[0], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out window) || window == 0)
        {
            return false;
        }
        int[] numbers = new int[parts.Length - 1];
        for (int i = 0; i < numbers.Length; i++)
        {
            if (!int.TryParse(parts[i + 1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
            {
                return false;
            }
        }
        x = numbers[0];
        y = numbers[1];
        if (numbers.Length == 4)
        {
            width = numbers[2];
            height = numbers[3];
        }
        return true;
    }

    /// <summary>
    /// Always writes the five-field form, with window as upper-case hex without a prefix, which
    /// TryGetMovedWindow parses back.
    /// </summary>
    public void SetMovedWindow(long window, int x, int y, int width, int height) =>
        Set(MovedWindowKey, string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{window:X},{x},{y},{width},{height}"));

    public void ClearMovedWindow()
    {
        lock (_gate)
        {
            // Writes only when the key was present, so a second clear does not touch the file.
            if (_values.Remove(MovedWindowKey))
            {
                Write();
            }
        }
    }

    // Bounds and maximized state kept under the older key.
    public bool TryGetOldWindow(out Rectangle bounds, out bool maximized) => TryGetPlace(WindowKey, out bounds, out maximized);
    // The same, kept under the compact window's key.
    public bool TryGetWindow(out Rectangle bounds, out bool maximized) => TryGetPlace(CompactWindowKey, out bounds, out maximized);

    /// <summary>
    /// Needs exactly 'x,y,width,height,maximized' in decimal. A width or height under 100 rejects
    /// the whole entry, and only a 1 means maximized, so '0,0,800,600,2' is a valid entry that is
    /// not maximized.
    /// </summary>
    bool TryGetPlace(string key, out Rectangle bounds, out bool maximized)
    {
        bounds = default;
        maximized = false;
        string[] parts = (Get(key) ?? "").Split(',');
        if (parts.Length != 5)
        {
            return false;
        }
        int[] numbers = new int[5];
        for (int i = 0; i < 5; i++)
        {
            if (!int.TryParse(parts[i], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
            {
                return false;
            }
        }
        if (numbers[2] < 100 || numbers[3] < 100)
        {
            return false;
        }
        bounds = new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]);
        maximized = numbers[4] == 1;
        return true;
    }

    /// <summary>
    /// Writes only the compact key. The older WindowKey can still be read through TryGetOldWindow,
    /// and Write keeps it while it is loaded.
    /// </summary>
    public void SetWindow(Rectangle bounds, bool maximized) =>
        Set(CompactWindowKey, string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $"{bounds.X},{bounds.Y},{bounds.Width},{bounds.Height},{(maximized ? 1 : 0)}"));

    /// <summary>
    /// Null means absent; the getters treat that like any unrecognised text.
    /// </summary>
    string? Get(string key)
    {
        lock (_gate)
        {
            return _values.TryGetValue(key, out string? value) ? value : null;
        }
    }

    void Set(string key, string value)
    {
        lock (_gate)
        {
            // An unchanged value causes no disk write. A failed write is only logged, and the new
            // value stays in memory until the next successful Write.
            if (_values.TryGetValue(key, out string? old) && old == value)
            {
                return;
            }
            _values[key] = value;
            Write();
        }
    }

    // The listed keys are kept, others are removed.
    // Returns whether the file could be written.
    bool Write()
    {
        try
        {
            // The file is rewritten whole, in Keys order, with one line for each key present; a
            // key that is absent from _values gets no line rather than an empty one.
            File.WriteAllLines(_file, Keys.Where(_values.ContainsKey).Select(key => key + "=" + _values[key]));
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _log("[settings] could not write " + Path.GetFileName(_file) + ": " + error.Message);
            return false;
        }
    }
}

// The program's own look.
//
// Sizes are laid out in logical pixels and scaled by the control's DPI when placed.
// The colours do not scale: they are not sizes.
static class Look
{
    /// <summary>
    /// Scales a 96-DPI size by the control's current DeviceDpi. At 144 DPI, 10 becomes 15; at 120
    /// DPI, 10 gives 12.5, which Math.Round rounds to even as 12.
    /// </summary>
    public static int S(this Control control, int pixels) => (int)Math.Round(pixels * control.Dpi() / 96.0);

    // One figure with its arcs joined by straight lines.
    public static GraphicsPath Rounded(Rectangle box, int radius)
    {
        GraphicsPath path = new();
        // The diameter is capped by the shorter side and kept at least 1, so a radius of 20 on a
        // 30-high box gives 30 and rounds the ends into half-circles, while a radius of 0 still
        // gives 1.
        int diameter = Math.Max(1, Math.Min(radius * 2, Math.Min(box.Width, box.Height)));
        // Arcs run clockwise from the top-left corner; the path joins each arc to the next with a
        // straight edge, and CloseFigure adds the left edge. The caller owns the returned path and
        // must dispose it.
        path.AddArc(box.Left, box.Top, diameter, diameter, 180, 90);
        path.AddArc(box.Right - diameter, box.Top, diameter, diameter, 270, 90);
        path.AddArc(box.Right - diameter, box.Bottom - diameter, diameter, diameter, 0, 90);
        path.AddArc(box.Left, box.Bottom - diameter, diameter, diameter, 90, 90);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// Shared static colours; DotLine and SliderRow read Bad, Muted and Text from here.
    /// </summary>
    public static readonly Color Background = Color.FromArgb(20, 23, 28);
    public static readonly Color Panel = Color.FromArgb(29, 34, 41);
    public static readonly Color Line = Color.FromArgb(44, 51, 61);
    public static readonly Color Text = Color.FromArgb(232, 236, 241);
    public static readonly Color Muted = Color.FromArgb(154, 165, 179);
    public static readonly Color Accent = Color.FromArgb(76, 157, 255);
    public static readonly Color Good = Color.FromArgb(62, 207, 122);
    public static readonly Color Bad = Color.FromArgb(255, 107, 94);
    public static readonly Color Warn = Color.FromArgb(255, 200, 87);
    public static readonly Color Button = Color.FromArgb(42, 49, 59);
    public static readonly Color ButtonBorder = Color.FromArgb(58, 67, 80);
    public static readonly Color ButtonHover = Color.FromArgb(51, 59, 71);
    public static readonly Color OnAccent = Color.FromArgb(6, 32, 63);
    public static readonly Color Footer = Color.FromArgb(109, 119, 133);

    /// <summary>
    /// These fonts are static and shared by every control that uses them, so no caller may dispose
    /// them.
    /// </summary>
    public static readonly Font Body = new("Segoe UI", 11);
    public static readonly Font BodyBold = new("Segoe UI", 11, FontStyle.Bold);
    public static readonly Font Small = new("Segoe UI", 10);
    public static readonly Font Heading = new("Segoe UI", 9, FontStyle.Bold);
    public static readonly Font Title = new("Segoe UI Semibold", 16);
    public static readonly Font CardTitle = new("Segoe UI Semibold", 15);
    public static readonly Font Tip = new("Segoe UI", 10.5f);
    public static readonly Font Tiny = new("Segoe UI", 9);

    // A font that is not installed falls back to another family, so Font.Name is the
    // family that won rather than the one asked for: that is how a missing family announces itself.
    public static readonly string? IconFontName = FindIconFont();

    static string? FindIconFont()
    {
        // Tried in order, so the first installed family wins.
        foreach (string family in new[] { "Segoe Fluent Icons", "Segoe MDL2 Assets" })
        {
            try
            {
                using Font probe = new(family, 12);
                if (string.Equals(probe.Name, family, StringComparison.OrdinalIgnoreCase))
                {
                    return family;
                }
            }
            catch (ArgumentException) { }
        }
        // Null when neither family is installed or constructing it threw ArgumentException, so
        // callers must handle a missing icon font.
        return null;
    }
}

// Whether a control takes part is Shown.Is — true when neither it nor any ancestor below
// the form was hidden through this set.
sealed class Shown
{
    readonly HashSet<Control> _hidden = new();

    /// <summary>
    /// Records the choice and also sets Visible. Is and IsItself read the record rather than
    /// Visible, which for a child reports false while its form is not yet shown.
    /// </summary>
    public void Set(Control control, bool shown)
    {
        if (shown)
        {
            _hidden.Remove(control);
        }
        else
        {
            _hidden.Add(control);
        }
        control.Visible = shown;
    }

    public bool Is(Control control)
    {
        // Walks up to the form but never checks the form itself. For example, a label inside a
        // hidden Stack answers false even though the label itself was never hidden.
        for (Control? at = control; at != null && at is not Form; at = at.Parent)
        {
            if (_hidden.Contains(at))
            {
                return false;
            }
        }
        return true;
    }

    // This control alone, without asking about its ancestors.
    public bool IsItself(Control control) => !_hidden.Contains(control);
}

// Lays its children out one under another by hand, and can say how tall that is.
sealed class Stack : Panel, IMeasured
{
    readonly Shown _shown;
    /// <summary>
    /// Layout follows the order in which items were added; each gap is in logical pixels and is
    /// scaled only when laid out.
    /// </summary>
    readonly List<(Control Control, int GapBefore)> _items = new();

    public Color Frame { get; set; } = Color.Empty;

    public Stack(Shown shown)
    {
        _shown = shown;
        DoubleBuffered = true;
    }

    public Padding Inner { get; set; }

    public Stack Add(Control control, int gapBefore = 0)
    {
        _items.Add((control, gapBefore));
        Controls.Add(control);
        return this;
    }

    /// <summary>
    /// Places the children as a side effect and returns the total height in device pixels, so call
    /// it with the width the Stack will get, then size the Stack to the result.
    /// </summary>
    public int HeightFor(int width)
    {
        int inner = width - this.S(Inner.Horizontal);
        int top = this.S(Inner.Top);
        bool first = true;
        foreach ((Control control, int gapBefore) in _items)
        {
            // IsItself, not Is: a hidden child takes no space, while whether this Stack is itself
            // hidden is decided where its parent lays it out.
            if (!_shown.IsItself(control))
            {
                continue;
            }
            // The first shown item's gap is dropped. With gaps 0, 8 and 8 and the first item
            // hidden, the second item sits right at Inner.Top.
            if (!first)
            {
                top += this.S(gapBefore);
            }
            first = false;
            int height = Measure(control, inner);
            control.SetBounds(this.S(Inner.Left), top, inner, height);
            top += height;
        }
        return top + this.S(Inner.Bottom);
    }

    /// <summary>
    /// Nested IMeasured controls are laid out recursively, and control kinds not listed keep their
    /// current Height.
    /// </summary>
    static int Measure(Control control, int width) => control switch
    {
        IMeasured measured => measured.HeightFor(width),
        // An empty label takes no line.
        Label label => label.Text.Length == 0
            ? 0
            : TextRenderer.MeasureText(label.Text, label.Font, new Size(Math.Max(10, width - 2), int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl).Height + control.S(2),
        // The text wraps beside the box.
        CheckBox box => Math.Max(control.S(22),
            TextRenderer.MeasureText(box.Text, box.Font, new Size(Math.Max(10, width - control.S(24)), int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix).Height + control.S(6)),
        // A button is at least 34 px tall below 10.5 pt and 42 px from there, more when its text wraps.
        ButtonBase button => Math.Max(control.S(button.Font.Size < 10.5f ? 34 : 42),
            TextRenderer.MeasureText(button.Text, button.Font, new Size(Math.Max(10, width - control.S(24)), int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix).Height + control.S(18)),
        _ => control.Height,
    };

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // The default Color.Empty draws no frame; otherwise a 1-px outline is drawn just inside
        // the bounds.
        if (!Frame.IsEmpty)
        {
            using Pen pen = new(Frame);
            e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}

// Equal-width cells along one line.
sealed class Row : Panel, IMeasured
{
    readonly Control[] _items;

    public Row(params Control[] items)
    {
        _items = items;
        Controls.AddRange(items);
    }

    public int HeightFor(int width)
    {
        int gap = this.S(6);
        // Integer division can leave a few pixels unused at the right. A width of 200 with three
        // items at 96 DPI gives cells of (200-12)/3 = 62 placed at x 0, 68 and 136.
        int cellWidth = (width - gap * (_items.Length - 1)) / _items.Length;
        // The row is a fixed 40 logical pixels high whatever the cells hold.
        int height = this.S(40);
        for (int i = 0; i < _items.Length; i++)
        {
            _items[i].SetBounds(i * (cellWidth + gap), 0, cellWidth, height);
        }
        return height;
    }
}

// A section's caption and the one control that belongs to it, on one line.
sealed class TitleRow : Panel, IMeasured
{
    readonly Label _title;
    readonly Control _button;

    public TitleRow(Label title, Control button)
    {
        _title = title;
        _button = button;
        Controls.Add(title);
        Controls.Add(button);
    }

    public int HeightFor(int width)
    {
        int gap = this.S(8);
        // Button text width plus 24, at least 96 and at most half the row. At 96 DPI in a 300-wide
        // row, 50-px text gives a 96-wide button, and the title then gets 300-96-8 = 196.
        int buttonWidth = Math.Min(Math.Max(this.S(96), TextRenderer.MeasureText(_button.Text, _button.Font).Width + this.S(24)), width / 2);
        int buttonHeight = this.S(32);
        int titleWidth = Math.Max(this.S(40), width - buttonWidth - gap);
        int titleHeight = TextRenderer.MeasureText(_title.Text, _title.Font, new Size(titleWidth, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl).Height + this.S(2);
        int height = Math.Max(titleHeight, buttonHeight);
        // Both sit on the same centre line.
        _title.SetBounds(0, (height - titleHeight) / 2, titleWidth, titleHeight);
        _button.SetBounds(width - buttonWidth, (height - buttonHeight) / 2, buttonWidth, buttonHeight);
        return height;
    }
}

// A status line: a caption, a colour dot, a value. Height follows the value's wrapping.
sealed class DotLine : Control, IMeasured
{
    string _value = "";
    /// <summary>
    /// The dot shows Bad until Dot is set.
    /// </summary>
    Color _dot = Look.Bad;

    public DotLine(string caption)
    {
        Caption = caption;
        Font = Look.Body;
        ForeColor = Look.Text;
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
    }

    public string Caption { get; }

    /// <summary>
    /// Both setters repaint only when the value actually changes.
    /// </summary>
    public string Value { get => _value; set { if (_value != value) { _value = value; Invalidate(); } } }
    public Color Dot { get => _dot; set { if (_dot != value) { _dot = value; Invalidate(); } } }

    /// <summary>
    /// The caption owns the first 98 px, the dot is painted at 98 and 10 wide, and the value starts
    /// at 118, all scaled by DPI.
    /// </summary>
    int ValueLeft => this.S(118);

    // Whether the caption fits before the dot, measured with the flags the paint uses.
    public bool CaptionFits =>
        TextRenderer.MeasureText(Caption, Font, Size.Empty, TextFormatFlags.NoPrefix).Width <= this.S(98);

    /// <summary>
    /// An empty value is measured as a space so the line keeps one line of height, and never less
    /// than 24 logical px.
    /// </summary>
    public int HeightFor(int width) =>
        Math.Max(this.S(24), TextRenderer.MeasureText(_value.Length == 0 ? " " : _value, Font, new Size(Math.Max(10, width - ValueLeft), int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix).Height + this.S(2));

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);
        TextRenderer.DrawText(graphics, Caption, Font, new Point(0, 0), Look.Muted, TextFormatFlags.NoPrefix);
        // The dot is centred on the first text line rather than on the whole control, so it stays
        // level with the caption when the value wraps.
        int lineHeight = TextRenderer.MeasureText("X", Font).Height;
        int size = this.S(10);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using SolidBrush dot = new(_dot);
        graphics.FillEllipse(dot, this.S(98), (lineHeight - size) / 2 + 1, size, size);
        TextRenderer.DrawText(graphics, _value, Font, new Rectangle(ValueLeft, 0, Math.Max(10, Width - ValueLeft), Height), ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
    }
}

// A slider with a label on each side.
sealed class SliderRow : Panel, IMeasured
{
    readonly Label _less;
    readonly Label _more;

    public SliderRow(TrackBar slider, string less, string more)
    {
        Slider = slider;
        _less = new Label { Text = less, Font = Look.Small, ForeColor = Look.Muted, TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false };
        _more = new Label { Text = more, Font = Look.Small, ForeColor = Look.Muted, TextAlign = ContentAlignment.MiddleRight, UseMnemonic = false };
        Controls.AddRange(new Control[] { _less, slider, _more });
    }

    public TrackBar Slider { get; }

    public int HeightFor(int width)
    {
        int height = this.S(32);
        // Each label takes 82 px and the slider gets the rest: at 96 DPI a 400-wide row gives a
        // 236-wide slider at x 82.
        int side = this.S(82);
        _less.SetBounds(0, 0, side, height);
        Slider.SetBounds(side, 0, width - 2 * side, height);
        _more.SetBounds(width - side, 0, side, height);
        return height;
    }
}

// A button that never takes the keyboard focus.
class NoFocusButton : Button
{
    /// <summary>
    /// With Selectable off, a click leaves the keyboard focus where it was.
    /// </summary>
    public NoFocusButton() => SetStyle(ControlStyles.Selectable, false);

    // Clicks the button from code while it is enabled.
    public void Press()
    {
        if (Enabled)
        {
            // Calls OnClick directly, so Click handlers run just as for a mouse click.
            OnClick(EventArgs.Empty);
        }
    }
}
