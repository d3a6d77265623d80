/*
 * Paints the phone's latest grabbed picture scaled to fit inside a margin, then draws a problem
 * pill, a timed tip and a pointer circle over it. The picture is rendered into one cached bitmap
 * that is rebuilt only when the grabber's picture version, the target size or the fade changes. A
 * 33 ms timer polls the grabber and repaints on a change, clears an expired tip, ends a touch
 * whose left button is up and releases a taken mouse whose clip was lost. A status card of title,
 * warning line, per-line body labels and three buttons is shown and hidden through the shared
 * Shown object, and PlaceCard resizes and centres it. Mouse, wheel and focus events go to the
 * PhoneInput in Input: positions are mapped to 0..32767 by PlaceOf, and a taken mouse is read as
 * its distance from a held centre.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace PhoneControl;

/// <summary>Shows the picture and translates mouse and keyboard into phone input.</summary>
///
/// <remarks>
/// The page paints and nothing else. The picture reaches it as a still image it can paint at any rate,
/// taken from the <see cref="ScreenGrabber"/>.
/// </remarks>
sealed class PictureView : Control
{
    /// <summary>
    /// The picture is read only through PictureVersion, PictureSize and UsePicture; painting draws
    /// the cached copy, not the grabber's image.
    /// </summary>
    private readonly ScreenGrabber _grabber;
    private readonly Shown         _shown;          // what is open, and where the rest is drawn
    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, so the Tick handler can read and change this
    /// control's fields and call Invalidate without locking.
    /// </summary>
    private readonly System.Windows.Forms.Timer _frameTimer;
    private readonly Stack         _card;
    private readonly Label         _cardTitle;
    private readonly Label         _cardAge;
    private readonly Panel         _cardBody;
    private CardContent? _cardContent;              // what is on it now, to know whether it must be rebuilt

    private Bitmap? _cache;                         // the last frame, rendered for this size and this state
    /// <summary>
    /// The fade state the cache was rendered with; comparing it with _faded makes a Faded toggle
    /// re-render even when no new frame has come.
    /// </summary>
    private bool    _cacheFaded;
    private bool    _showPicture;
    private Font?   _tipFont;
    private Font?   _problemFont;
    /// <summary>
    /// The DPI the two fonts were built for; MakeFonts rebuilds both once DeviceDpi no longer
    /// matches it.
    /// </summary>
    private int     _tipFontDpi;
    private Stack?  _cardInner;                     // its children, for their heights; null until there is one

    /// <summary>
    /// Set only after a successful render, so a failed UsePicture leaves it unchanged and the next
    /// paint or tick tries again.
    /// </summary>
    private long _cacheVersion = -1;
    private bool _faded;
    private bool _highlight;
    private string      _tip      = string.Empty;
    /// <summary>
    /// An Environment.TickCount64 deadline; the timer clears the tip at the first tick at or after
    /// it.
    /// </summary>
    private long        _tipUntil;
    private bool  _pointerVisible;
    private bool  _pointerDown;
    /// <summary>
    /// The client point where the pointer circle is drawn; it is not moved while the mouse is
    /// taken.
    /// </summary>
    private Point _mouse;
    private Point _centre;                          // where the mouse is held while it is taken
    public const int HintMs = 3000;
    // The space between the lines of the card.
    public const int Edge = 8;

    // The card's inner margin.
    private const int CardPadding = 20;

    /// <summary>
    /// The Win32 set-cursor message and the client-area hit-test code, read from the low word of
    /// lParam in WndProc.
    /// </summary>
    private const int WmSetCursor = 0x20;
    private const int HtClient    = 1;

    /// <summary>
    /// The tip wraps and is centred; the problem stays on one line and is cut with an ellipsis, so
    /// its pill keeps one line's height.
    /// </summary>
    private const TextFormatFlags TipFlags     = TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak |
                                                 TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
    private const TextFormatFlags ProblemFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine |
                                                 TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis |
                                                 TextFormatFlags.NoPadding;
    /// <summary>
    /// Created on first use and rebuilt after a DPI change, so callers get a font sized for the
    /// current screen.
    /// </summary>
    private Font TipFont {
        get {
            MakeFonts();
            return _tipFont!;
        }
    }

    private Font ProblemFont {
        get {
            MakeFonts();
            return _problemFont!;
        }
    }

    /// <summary>
    /// Sizes are points turned into pixels by DPI/72: at 96 dpi the tip is 10.5*96/72 = 14 px and
    /// the problem 12 px; at 144 dpi they are 21 and 18. The old fonts are disposed before they are
    /// replaced.
    /// </summary>
    private void MakeFonts()
    {
        if (_tipFont is not null && _tipFontDpi == this.Dpi())
            return;

        _tipFont?.Dispose();
        _problemFont?.Dispose();
        _tipFontDpi = this.Dpi();
        _tipFont    = new Font("Segoe UI", 10.5f * this.Dpi() / 72f, GraphicsUnit.Pixel);
        _problemFont = new Font("Segoe UI", 9f * this.Dpi() / 72f, GraphicsUnit.Pixel);
    }

    private string      _problem      = string.Empty;                      // drawn as a pill at the foot of the picture

    public PictureView(ScreenGrabber grabber, Shown shown, IMouseKeeper mouseKeeper, bool quiet)
    {
        _grabber  = grabber;
        _shown    = shown;
        MouseKeeper = mouseKeeper;
        Quiet     = quiet;

        BackColor  = Look.Background;
        TabStop    = false;
        // Selectable lets the control take focus although TabStop keeps it out of tab order;
        // double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw repaints
        // it whole on every resize.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw
               | ControlStyles.Selectable | ControlStyles.UserPaint, true);

        _cardTitle = Make.Text(string.Empty, Look.CardTitle, Look.Text, ContentAlignment.TopCenter);
        _cardAge   = Make.Text(string.Empty, Look.Body, Look.Warn, ContentAlignment.TopCenter);
        _cardBody  = new Panel { BackColor = Look.Panel };

        StartButton   = Make.Button(Lang.T("Запустить UxPlay"), true, false, true);
        _card        = new Stack(shown) { BackColor = Look.Panel, Frame = Look.Line,
                                          Inner = new Padding(CardPadding) };
        RestartButton = Make.Button(Lang.T("Перезапустить приёмник"), true, false, true);
        OkButton      = Make.Button(Lang.T("Понятно"), true, false, true);
        // The numbers are the spacing passed with each child: none for the title, Edge for the
        // warning line and the body, and 14 for each button.
        _card.Add(_cardTitle, 0).Add(_cardAge, Edge).Add(_cardBody, Edge)
             .Add(StartButton, 14).Add(RestartButton, 14).Add(OkButton, 14);
        Controls.Add(_card);

        // The card, its warning line and two of the buttons start hidden; the start button's
        // visibility is left to ShowCard, which sets it from the content.
        _shown.Set(RestartButton, false);
        _shown.Set(OkButton, false);
        _shown.Set(_cardAge, false);
        _shown.Set(_card, false);

        // About thirty polls a second; a repaint is asked for only while the picture is shown and
        // the grabber's version or size differs from what was last drawn.
        _frameTimer = new System.Windows.Forms.Timer { Interval = 33 };
        _frameTimer.Tick += (_, _) =>
            {
                // Several capture deliveries in one poll cost one re-render, not one each.
                if (_showPicture && (_grabber.PictureVersion != _cacheVersion || _grabber.PictureSize != SourceSize))
                    Invalidate();

                if (_tip.Length > 0 && Environment.TickCount64 >= _tipUntil)
                {
                    _tip = string.Empty;
                    Invalidate();
                }

                // A touch ends once the left button is up, even where the release never reached us; a
                // taken mouse whose clip was lost is given back.
                if (Quiet || Input is not { } input)
                    return;

                // Control.MouseButtons reads the buttons' current state, not an event, so a
                // release that went to another window is still seen.
                if (input.Touching && (Control.MouseButtons & MouseButtons.Left) == 0)
                    input.EndTouch();

                // Only a WindowsMouseKeeper reports a lost clip; with any other keeper a taken
                // mouse is not released here.
                if (input.Captured && MouseKeeper is WindowsMouseKeeper windows && windows.ClipLost)
                    input.ReleaseMouse();
            };
        _frameTimer.Start();
    }

    public PhoneInput?       Input       { get; set; }
    public IMouseKeeper      MouseKeeper { get; }
    public bool              Quiet       { get; }
    public Button            StartButton   { get; }
    public Button            RestartButton { get; }
    public Button            OkButton      { get; }
    // What is on the card as it hangs now; null while no card is shown.
    public CardContent?      Card           => _shown.IsItself(_card) ? _cardContent : null;

    // The height of the card's body, or 0 without a card.
    public int               CardTextHeight => _shown.IsItself(_card)
                                                 ? Math.Min(_cardBody.Height, _card.Height) : 0;

    // The size of the last picture drawn, in the picture's own pixels.
    public Size              SourceSize  { get; private set; }
    public bool              ShowPicture
    {
        get => _showPicture;
        // Besides painting, this flag gates PlaceOf, TakeMouse, the timer's polling and the hidden
        // cursor.
        set { if (_showPicture != value) { _showPicture = value; Invalidate(); } }
    }

    // Draws the picture faded over the background.
    public bool              Faded
    {
        get => _faded;
        set { if (_faded != value) { _faded = value; Invalidate(); } }
    }

    // Marks the picture's border and the tip in the accent colour.
    public bool              Highlight
    {
        get => _highlight;
        set { if (_highlight != value) { _highlight = value; Invalidate(); } }
    }

    // Shown at the top of the picture for HintMs; each new text extends the time.
    public string            Tip                  => _tip;
    /// <summary>
    /// Clamped at 0 for the moment between the deadline passing and the next tick clearing the
    /// text.
    /// </summary>
    public int               TipLeftMs            => _tip.Length == 0
                                                         ? 0
                                                         : (int)Math.Max(0, _tipUntil - Environment.TickCount64);

    public void ShowHint(string text)
    {
        // The deadline is reset even for the same text, so repeating a hint keeps it up for
        // another HintMs without a repaint.
        _tipUntil = Environment.TickCount64 + HintMs;
        if (_tip == text)
            return;                                 // the time extended; nothing on it has changed

        _tip = text;
        Invalidate();
    }

    // Says what is wrong; empty hides it.
    public string            Problem
    {
        get => _problem;
        set { if (_problem != value) { _problem = value; Invalidate(); } }
    }

    // The card's warning line; empty hides it.
    public string            CardAge
    {
        get => _cardAge.Text;
        set
        {
            if (_cardAge.Text == value)
                return;

            _cardAge.Text = value;
            // Hiding or showing the line changes the card's height, so the card is measured and
            // placed again.
            _shown.Set(_cardAge, value.Length > 0);
            PlaceCard();
        }
    }

    public bool              PointerVisible => _pointerVisible;
    public bool              PointerDown    => _pointerDown;

    // Quiet: the keyboard is this control's own decision, kept as a flag; otherwise it is the real focus.
    private bool              _logicalFocus;
    /// <summary>
    /// Quiet mode owns the keyboard by a flag, not by focus.
    /// </summary>
    public bool              HasKeyboard          => Quiet ? _logicalFocus : Focused;

    // Where the picture is in the control's own space: centred, scaled to fit, inside a margin.
    public Rectangle         PictureRect
    {
        get
        {
            var size = _grabber.PictureSize;
            // Uses the grabber's current size, which can differ from SourceSize, the size last
            // rendered; the timer repaints when they differ.
            return size.Width <= 0 || size.Height <= 0 ? Rectangle.Empty : Fit(size, ClientSize, EdgePixels);
        }
    }

    /// <summary>
    /// Example: source 1170x2532, view 600x800, margin 8: space is 584x784, ratios 0.499 and 0.310,
    /// so 0.310 is used; w = 362, h = 784, giving (119, 8, 362, 784). A space under 8 px on either
    /// side yields an empty rectangle.
    /// </summary>
    public static Rectangle Fit(Size source, Size view, int margin)
    {
        if (source.Width <= 0 || source.Height <= 0)
            return Rectangle.Empty;

        var space = Rectangle.Inflate(new Rectangle(Point.Empty, view), -margin, -margin);
        if (space.Width < 8 || space.Height < 8)
            return Rectangle.Empty;

        var ratio = Math.Min(space.Width / (double)source.Width, space.Height / (double)source.Height);
        var w = Math.Max(1, (int)Math.Round(source.Width * ratio));
        var h = Math.Max(1, (int)Math.Round(source.Height * ratio));
        return new Rectangle(space.Left + (space.Width - w) / 2, space.Top + (space.Height - h) / 2, w, h);
    }

    // The margin around the picture: eight pixels, scaled for the screen.
    public int EdgePixels => Look.S(this, 8);

    // The phone's place under a point of this control, scaled to 0..32767 and clamped to the picture;
    // not inside when the point is off it or there is no picture.
    public Place PlaceOf(Point point)
    {
        // Example with the picture at (119, 8, 362, 784): point (300, 400) gives x = 181/362 = 0.5
        // and y = 392/784 = 0.5, so both become 16384 under Math.Round's to-even rule. A point
        // left of the picture is clamped to x 0 and marked not inside.
        var rect = PictureRect;
        if (rect.IsEmpty || !_showPicture)
            return new Place(false, 0, 0);

        var x = (point.X - rect.Left) / (double)rect.Width;
        var y = (point.Y - rect.Top) / (double)rect.Height;
        // Both ends are included, so the right and bottom edges count as inside.
        var inside = x >= 0 && x <= 1 && y >= 0 && y <= 1;
        return new Place(inside, (int)Math.Round(Math.Clamp(x, 0, 1) * 32767), (int)Math.Round(Math.Clamp(y, 0, 1) * 32767));
    }

    // Shows the card with this content; null hides it.
    public void ShowCard(CardContent? content)
    {
        // Hiding keeps _cardContent, so showing the same content again skips the rebuild.
        if (content is null)
        {
            if (_shown.IsItself(_card))
                _shown.Set(_card, false);
            return;
        }

        // Rebuilt only when what is said has changed.
        if (!content.SameAs(_cardContent))
        {
            _cardContent = content;

            _cardTitle.Text = content.Title;

            # region The body: one label per line, stacked, with the indentation that lets a list be told from prose.

            // Copied to an array first because removing controls while walking the live collection
            // would change it; each old label is disposed.
            foreach (var leftover in _cardBody.Controls.Cast<Control>().ToArray())
            {
                _cardBody.Controls.Remove(leftover);
                leftover.Dispose();
            }

            var stack = new Stack(_shown) { BackColor = Look.Panel };
            foreach (var (indented, paragraph) in content.Lines)
            {
                // Indented lines are left-aligned in the text colour; the others are centred in
                // the muted colour.
                stack.Add(indented
                    ? Make.Text(paragraph, Look.Body, Look.Text, ContentAlignment.TopLeft)
                    : Make.Text(paragraph, Look.Body, Look.Muted, ContentAlignment.TopCenter), Edge);
            }
            _cardBody.Controls.Add(stack);
            // Kept so PlaceCard can measure the body at the card's current width.
            _cardInner = stack;
            #endregion

            // Which of the buttons the card carries is the content's record.
            _shown.Set(StartButton, content.StartButton);
            _shown.Set(RestartButton, content.RestartButton);
            _shown.Set(OkButton, content.OkButton);
        }

        // Runs on every call, even with unchanged content, so a shown card is re-measured and
        // re-centred each time.
        if (!_shown.IsItself(_card))
            _shown.Set(_card, true);
        PlaceCard();
    }

    // The card's own place, for the tip to be kept off it.
    public Rectangle         CardBounds   => _shown.IsItself(_card) ? _card.Bounds : Rectangle.Empty;

    // Works out the card's height from what is in it, at the width it has, and puts it in the middle.
    private void PlaceCard()
    {
        if (!_shown.IsItself(_card))
            return;

        // Without DPI scaling, a 600 px client gives min(460, max(200, 580)) = 460; a 300 px one
        // gives 280; a 150 px one gives 200, wider than the control.
        var width  = Math.Min(Look.S(this, 460), Math.Max(Look.S(this, 200), ClientSize.Width - Look.S(this, 20)));

        // The body's height is taken first, at the width left inside the card's margins.
        if (_cardInner is not null)
        {
            // The padding is taken off both sides before the body's labels are measured at that
            // width.
            var innerWidth = width - Look.S(this, 2 * CardPadding);
            var inner = _cardInner.HeightFor(innerWidth);
            _cardInner.SetBounds(0, 0, innerWidth, inner);
            _cardBody.Height = inner;
        }

        // Measured after the body's height is set, so the card's height includes the new body. The
        // top is kept at least 8 px down, so a card taller than the control starts near the top
        // instead of above it.
        var height = _card.HeightFor(width);
        _card.SetBounds((ClientSize.Width - width) / 2, Math.Max(Look.S(this, 8), (ClientSize.Height - height) / 2),
                        width, height);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // The card's width depends on the client width, so it is measured and placed again.
        PlaceCard();

        // The geometry was measured against the old picture rectangle; release rather than keep
        // pushing the pointer through a stale mapping.
        if (Input is { Captured: true })
            Input.ReleaseMouse();
    }

    /// <summary>
    /// Later layers cover earlier ones: background, picture clipped to a rounded rectangle, border,
    /// problem pill, tip, then pointer.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Look.Background);
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // No picture: the text gets the widest box the control has, not the picture's.
        if (!_showPicture)
        {
            DrawTip(g, Rectangle.Inflate(ClientRectangle, -EdgePixels, -EdgePixels));
            return;
        }

        var rect = PictureRect;
        // A rectangle under 2 px on either side is not drawn.
        if (rect.Width < 2 || rect.Height < 2)
            return;

        RenderCache(rect.Size);
        // The cache is null when the grabber had no picture to give.
        if (_cache is null)
            return;

        using (var path = Look.Rounded(rect, Look.S(this, 18)))
        {
            // The clip is saved and restored so the border and the overlays are drawn outside the
            // rounded clip.
            var state = g.Save();
            g.SetClip(path);
            g.DrawImageUnscaled(_cache, rect.Location);
            g.Restore(state);

            using (var edge = new Pen(_highlight ? Look.Accent : Look.Line, Look.S(this, 2)))
                g.DrawPath(edge, path);
        }

        DrawProblem(g, rect);
        DrawTip(g, rect);

        // The pointer drawn over the picture.
        if (_pointerVisible)
            DrawPointer(g);
    }

    // The picture as it should be seen right now, as a bitmap the size of what is going to be drawn.
    // Recomputed only when the size, the picture or the fade changes.
    private void RenderCache(Size size)
    {
        // The version is read before rendering; it is recorded only if the render succeeds.
        var version = _grabber.PictureVersion;
        if (_cache is not null && _cache.Size == size && version == _cacheVersion && _faded == _cacheFaded)
            return;

        // The bitmap is reused for every frame of the same size and replaced only when the size
        // changes; premultiplied ARGB is used.
        if (_cache is null || _cache.Size != size)
        {
            _cache?.Dispose();
            _cache = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        }

        // What the grabber holds is never edited in place; it is drawn into the cache.
        var delivered = _grabber.UsePicture(source =>
            {
                SourceSize = source.Size;
                using var graphics = Graphics.FromImage(_cache);
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.PixelOffsetMode   = PixelOffsetMode.Half;
                using var attributes = new ImageAttributes();
                // Flip-tiled wrapping keeps the scaled edges from blending with empty pixels
                // outside the source.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                if (_faded)
                {
                    // Faded: the background is laid down and the picture drawn over it at 40%
                    // opacity. Unfaded: source copy replaces every old pixel, so no clear is
                    // needed.
                    graphics.Clear(Look.Background);
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = 0.4f });     // translucent
                }
                else
                {
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                }

                graphics.DrawImage(source, new Rectangle(Point.Empty, size), 0, 0,
                                   source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            });

        if (delivered)
        {
            // Recorded only on success, so a failed render is retried instead of being taken as
            // current.
            _cacheVersion = version;
            _cacheFaded   = _faded;
        }
        else
        {
            // No picture to be had: nothing is drawn rather than a stale one.
            _cache.Dispose();
            _cache = null;
        }
    }

    public Rectangle TipBox(Rectangle box)
    {
        // With no tip the box is empty and DrawTip draws nothing.
        if (_tip.Length == 0)
            return Rectangle.Empty;

        var edge  = Look.S(this, 14);
        var margin = Look.S(this, 7);
        // Unscaled, a 362 px box gives wrap = max(140, 362 - 16 - 28) = 318; the text is measured
        // wrapped at 318, and the box is its width plus 2, capped at 318, plus 28 of side padding.
        var wrap  = Math.Max(Look.S(this, 140), box.Width - Look.S(this, 16) - 2 * edge);
        var text  = TextRenderer.MeasureText(_tip, TipFont, new Size(wrap, int.MaxValue), TipFlags);
        var w     = Math.Min(text.Width + 2, wrap) + 2 * edge;
        var h     = text.Height + 2 * margin;
        // Centred on the box it sits at the top of, and kept inside the control, so a long text stays
        // readable on a narrow one.
        var left  = box.Left + (box.Width - w) / 2;
        // The box is kept 4 px from both client edges; when it is wider than the client, the left
        // clamp wins and it starts at 4.
        left = Math.Max(Look.S(this, 4), Math.Min(left, ClientSize.Width - w - Look.S(this, 4)));

        return new Rectangle(left, box.Top + Look.S(this, 14), w, h);
    }

    public Rectangle ProblemBox(Rectangle box)
    {
        if (_problem.Length == 0)
            return Rectangle.Empty;

        var edge   = Look.S(this, 10);                                   // a margin on the text inside it
        var margin = Look.S(this, 4);
        var wrap  = Math.Max(Look.S(this, 100), box.Width - Look.S(this, 12) - 2 * edge);
        // Measured with no width limit as one line; a width above wrap is capped, and the ellipsis
        // flag cuts the text when it is drawn.
        var text  = TextRenderer.MeasureText(_problem, ProblemFont, new Size(int.MaxValue, int.MaxValue), ProblemFlags);
        var w     = Math.Min(text.Width + 2, wrap) + 2 * edge;
        var h     = text.Height + 2 * margin;
        var left  = box.Left + (box.Width - w) / 2;
        left = Math.Max(Look.S(this, 4), Math.Min(left, ClientSize.Width - w - Look.S(this, 4)));

        // The pill sits 10 px above the bottom of the picture.
        return new Rectangle(left, box.Bottom - Look.S(this, 10) - h, w, h);
    }

    private void DrawProblem(Graphics g, Rectangle box)
    {
        var pill = ProblemBox(box);
        if (pill.IsEmpty)
            return;

        // A radius of half the height gives the pill fully rounded ends.
        using (var path = Look.Rounded(pill, pill.Height / 2))
        using (var fill = new SolidBrush(Color.FromArgb(214, 120, 32, 26)))
            g.FillPath(fill, path);

        // The text is inset by the same 10 and 4 used for padding in ProblemBox, so it fills the
        // area that was measured.
        TextRenderer.DrawText(g, _problem, ProblemFont,
                              Rectangle.Inflate(pill, -Look.S(this, 10), -Look.S(this, 4)), Color.White, ProblemFlags);
    }

    private void DrawTip(Graphics g, Rectangle box)
    {
        var panel = TipBox(box);
        if (panel.IsEmpty)
            return;

        // The radius is capped at 20, so a tall wrapped tip is a rounded rectangle, not a stadium;
        // Highlight switches the fill colour.
        using (var path = Look.Rounded(panel, Math.Min(panel.Height / 2, Look.S(this, 20))))
        using (var fill = new SolidBrush(_highlight ? Color.FromArgb(224, 28, 92, 170)
                                                    : Color.FromArgb(184, 0, 0, 0)))
            g.FillPath(fill, path);

        TextRenderer.DrawText(g, _tip, TipFont, Rectangle.Inflate(panel, -Look.S(this, 14), -Look.S(this, 7)),
                              Color.White, TipFlags);
    }

    // A ring with a dark outline and a blue fill, smaller and fuller while the pointer is down; its
    // colours are fixed so it stays visible on any picture.
    private void DrawPointer(Graphics g)
    {
        // Unscaled, the circle is 18 px while down and 26 px while up; a wide dark outline, a fill
        // and a white ring are drawn in that order.
        var size = Look.S(this, _pointerDown ? 18 : 26);
        var box  = new Rectangle(_mouse.X - size / 2, _mouse.Y - size / 2, size, size);

        using var edge = new Pen(Color.FromArgb(166, 0, 0, 0), Look.S(this, 2) + 3);
        using var fill = new SolidBrush(Color.FromArgb(_pointerDown ? 217 : 89, 76, 157, 255));
        using var ring = new Pen(Color.White, Look.S(this, 2));
        g.DrawEllipse(edge, box);
        g.FillEllipse(fill, box);
        g.DrawEllipse(ring, box);
    }

    // The area the pointer circle covers, for partial invalidation: the whole of it, outline included.
    private Rectangle PointerBox(Point at)
    {
        // Unscaled, the radius is 13 + 6 = 19, a 38 px square that covers the larger circle and
        // its outline, so it serves for either size.
        var radius = Look.S(this, 26) / 2 + Look.S(this, 6);
        return new Rectangle(at.X - radius, at.Y - radius, radius * 2, radius * 2);
    }

    public void ShowPointer(bool visible, bool down)
    {
        // Nothing is repainted unless the visibility or the down state changes.
        if (_pointerVisible == visible && _pointerDown == down)
            return;

        _pointerVisible = visible;
        _pointerDown    = down;
        Invalidate(PointerBox(_mouse));
    }

    public void MouseMovedTo(Point point)
    {
        if (Input is null)
            return;

        // While the mouse is taken, only the distance from _centre is sent; _mouse and the drawn
        // circle stay where they were.
        if (Input.Captured)
        {
            // The mouse is taken: its distance from the centre is the movement, and it is put back there.
            var at = MouseKeeper.Position;

            // Deltas are sent in 96-dpi units.
            var x = at.X - _centre.X;
            var y = at.Y - _centre.Y;
            // A reading at the centre itself sends nothing and does not move the mouse.
            if (x == 0 && y == 0)
                return;

            Input.RelativeMove(x * 96d / this.Dpi(), y * 96d / this.Dpi());
            MouseKeeper.MoveTo(_centre);
            return;
        }

        // The old place and the new one are both repainted.
        if (_pointerVisible)
            Invalidate(PointerBox(_mouse));

        _mouse = point;
        if (_pointerVisible)
            Invalidate(PointerBox(_mouse));

        // Sent even off the picture, with Inside false and the position clamped to the edge.
        Input.PointerMove(PlaceOf(point));
    }

    public void MousePressedAt(Point point, PointerButton button)
    {
        if (Input is null)
            return;

        // While the mouse is taken, a press does not move the drawn pointer.
        if (!Input.Captured)
        {
            if (_pointerVisible)
                Invalidate(PointerBox(_mouse));

            _mouse = point;
        }

        Input.PointerDown(PlaceOf(point), button);
    }

    public void MouseReleased(PointerButton button)
    {
        // Released buttons are passed on without a position.
        Input?.PointerUp(button);
    }

    public void WheelTurnedAt(Point point, int delta)
    {
        Input?.Wheel(PlaceOf(point), delta);
    }

    // Holds the mouse over the picture, at its centre; refused while there is no picture.
    public bool TakeMouse()
    {
        // Refused while the picture is hidden or empty, so a taken mouse is never clipped to an
        // empty area.
        var rect = PictureRect;
        if (!_showPicture || rect.IsEmpty)
            return false;

        // The clip and the centre are in screen coordinates; MouseMovedTo measures movement from
        // this centre.
        var screen = RectangleToScreen(rect);
        _centre = new Point(screen.Left + screen.Width / 2, screen.Top + screen.Height / 2);
        MouseKeeper.Take(screen);
        MouseKeeper.MoveTo(_centre);
        return true;
    }

    public void GiveMouseBack()
    {
        MouseKeeper.Release();
    }

    /// <summary>
    /// Without Quiet: when already focused, the input is told directly, because no new focus event
    /// follows; otherwise Focus() raises OnGotFocus, which tells it.
    /// </summary>
    public void TakeKeyboard()
    {
        if (Quiet)
        {
            if (_logicalFocus)
                return;

            _logicalFocus = true;
            Input?.PictureGotKeyboard();
            return;
        }

        if (Focused)
        {
            Input?.PictureGotKeyboard();
            return;
        }

        Focus();
    }

    public void DropKeyboard()
    {
        if (Quiet)
        {
            // Repeated drops do nothing, so the input is told of the loss only once.
            if (!_logicalFocus)
                return;

            _logicalFocus = false;
            Input?.PictureLostKeyboard();
            return;
        }

        if (!Focused)
            return;

        Input?.PictureLostKeyboard();
        var form = FindForm();
        if (form is not null)
        {
            // Clearing the active control takes focus away; if it stays here, the form itself is
            // focused.
            form.ClearActiveControl();
            if (Focused)
                form.Focus();
        }
    }

    // Quiet: the window's activation stands in for the focus while the keyboard is logically ours.
    public void PretendWindowActive(bool active)
    {
        // Only acts while Quiet mode holds the keyboard; the window's activation is passed on as
        // gaining or losing it.
        if (!Quiet || !_logicalFocus)
            return;

        if (active)
            Input?.PictureGotKeyboard();
        else
            Input?.PictureLostKeyboard();
    }

    /// <summary>
    /// The extra X buttons, and any other value, map to Other.
    /// </summary>
    private static PointerButton ButtonOf(MouseButtons button) => button switch
    {
        MouseButtons.Left   => PointerButton.Left,
        MouseButtons.Middle => PointerButton.Middle,
        MouseButtons.Right  => PointerButton.Right,
        _                   => PointerButton.Other,
    };

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        MouseMovedTo(e.Location);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        MousePressedAt(e.Location, ButtonOf(e.Button));
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        MouseReleased(ButtonOf(e.Button));
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        Input?.PointerLeave();
    }

    protected override void OnMouseCaptureChanged(EventArgs e)
    {
        base.OnMouseCaptureChanged(e);
        // Without Quiet, losing mouse capture while the left button is up ends a touch whose
        // release may never arrive.
        if (!Quiet && (Control.MouseButtons & MouseButtons.Left) == 0)
            Input?.EndTouch();
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        // Quiet mode reports keyboard changes through TakeKeyboard, DropKeyboard and
        // PretendWindowActive instead.
        if (!Quiet)
            Input?.PictureGotKeyboard();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        if (!Quiet)
            Input?.PictureLostKeyboard();
    }

    // In point mode the Windows cursor is hidden over the picture, where the drawn pointer stands for it.
    protected override void WndProc(ref Message m)
    {
        // The cursor is hidden only for the client area, in point mode, with the picture shown and
        // the cursor inside it.
        if (m.Msg == WmSetCursor && Input is { } input && _showPicture
            && ((long)m.LParam & 0xFFFF) == HtClient && input.PointMode
            && PlaceOf(PointToClient(Cursor.Position)).Inside)
        {
            // Setting a null cursor hides it, and returning 1 stops the default handling from
            // setting it back.
            Native.SetCursor(IntPtr.Zero);
            m.Result = (IntPtr)1;
            return;
        }

        base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // A taken mouse is released first, so its clip does not outlast the control.
            if (MouseKeeper.Taken)
                MouseKeeper.Release();

            _frameTimer.Dispose();
            _cache?.Dispose();
            _tipFont?.Dispose();
            _problemFont?.Dispose();
        }

        base.Dispose(disposing);
    }
}
