using System.Drawing.Drawing2D;

namespace PhoneControl;

/// <summary>The side panel's controls, in the colours and fonts of Look.</summary>
static class Make
{
    /// <summary>
    /// A flat button. withPicture marks an action on the phone's picture, drawn larger and in the
    /// accent colour; right puts the text at the right edge; noFocus leaves the keyboard where it is.
    /// </summary>
    public static Button Button(string text, bool withPicture = false, bool right = false, bool noFocus = false)
    {
        Button button = noFocus ? new NoFocusButton() : new Button();
        button.Text = text;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = Look.ButtonBorder;
        button.FlatAppearance.MouseOverBackColor = Look.ButtonHover;
        button.Font = withPicture ? Look.BodyBold : Look.Small;
        button.TextAlign = right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleCenter;
        button.UseMnemonic = false;
        Paint(button, withPicture);
        return button;
    }

    /// <summary>Shows a button as chosen (accent) or plain.</summary>
    public static void Paint(Button button, bool chosen)
    {
        button.BackColor = chosen ? Look.Accent : Look.Button;
        button.ForeColor = chosen ? Look.OnAccent : Look.Text;
    }

    public static CheckBox Check(string text) =>
        new() { Text = text, Font = Look.Body, ForeColor = Look.Text, UseMnemonic = false, FlatStyle = FlatStyle.Flat };

    public static Label Heading(string text) => Text(text.ToUpperInvariant(), Look.Heading, Look.Muted, ContentAlignment.TopLeft);

    /// <summary>A line that warns; empty until there is something to say.</summary>
    public static Label Hint(string text) => Text(text, Look.Small, Look.Warn, ContentAlignment.TopLeft);

    public static Label Note(string text) => Text(text, Look.Small, Look.Muted, ContentAlignment.TopLeft);

    public static Label Text(string text, Font font, Color color, ContentAlignment align) =>
        new() { Text = text, Font = font, ForeColor = color, TextAlign = align, AutoSize = false, UseMnemonic = false };
}

/// <summary>
/// A square button of the column beside the picture: an icon from the icon font, or its word when
/// that font is missing, a caption under it, lit when Active, and an optional state dot (Light).
/// </summary>
sealed class IconButton : Button
{
    string _sign;
    string _word;
    string _caption;
    bool _active;
    bool _hover;
    Color _light = Color.Empty;

    public IconButton(string sign, string word, string name)
    {
        _sign = sign;
        _word = word;
        _caption = word;
        AccessibleName = name;
        SetStyle(ControlStyles.Selectable, false);
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Look.Panel;
        ForeColor = Look.Text;
    }

    public bool HasIcon => _sign.Length > 0 && Look.IconFontName is not null;

    public string Caption { get => _caption; set { if (_caption != value) { _caption = value; Invalidate(); } } }

    public bool Active { get => _active; set { if (_active != value) { _active = value; Invalidate(); } } }

    public Color Light { get => _light; set { if (_light != value) { _light = value; Invalidate(); } } }

    public void SetSign(string sign, string word)
    {
        _sign = sign;
        _word = word;
        Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? Look.Panel);
        Rectangle box = new(0, 0, Width - 1, Height - 1);
        using (GraphicsPath path = Look.Rounded(box, this.S(8)))
        using (SolidBrush fill = new(_active ? Look.Accent : _hover ? Look.ButtonHover : Look.Button))
        {
            g.FillPath(fill, path);
        }
        Color ink = _active ? Look.OnAccent : Look.Text;
        if (!_light.IsEmpty)
        {
            int dot = this.S(12);
            using SolidBrush brush = new(_light);
            g.FillEllipse(brush, (Width - dot) / 2, (Height - dot) / 2, dot, dot);
            return;
        }
        Rectangle top = new(0, 0, Width, Height * 2 / 3);
        if (HasIcon)
        {
            using Font icon = new(Look.IconFontName!, 14);
            TextRenderer.DrawText(g, _sign, icon, top, ink, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        else
        {
            TextRenderer.DrawText(g, _word, Look.Tiny, top, ink, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }
        TextRenderer.DrawText(g, _caption, Look.Tiny, new Rectangle(0, Height * 2 / 3 - this.S(2), Width, Height / 3),
            _active ? Look.OnAccent : Look.Muted, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.NoPrefix);
    }
}
