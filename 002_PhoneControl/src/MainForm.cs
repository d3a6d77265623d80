/*
 * Builds and runs the main window: the mirrored picture, a column of icon buttons and a scrollable
 * side panel of settings and diagnostics, all laid out by hand in scaled pixels. A half-second
 * status timer drives it: each tick reads the Bluetooth link, the automatic-restart status, the
 * grabber's screen state and the receiver-window hider, in that order. From them it updates the
 * panel lines, the card over or instead of the picture, the state light and the diagnostics. Key
 * and wheel messages are caught by an application-wide message filter and handed to the phone
 * input object, which calls back through the surface interface and two language delegates.
 * Phone-language switches are kept as owed steps and sent by a short timer once no keys are held,
 * and receiver restarts run on the thread pool and report back into the same status pass.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using BleHid;

namespace PhoneControl;

/// <summary>
/// The window the owner sees: the iPhone's screen, a column on its right with the commonest
/// functions as buttons, and a side panel behind a "more" button that holds everything else:
/// speed of the pointer, the program's checkboxes, the diagnostics, and the program's own
/// language.
/// </summary>
sealed class MainForm : Form, IMessageFilter, IPhoneSurface
{
    /// <summary>
    /// How long the globe button stays lit after a switch. LanguageSwitched sets the lit-until tick
    /// to now plus this, and LanguageLightTick, polling every 100 ms, turns the light off once that
    /// tick has passed and no language hold is active.
    /// </summary>
    const int LanguageLitMs = 1500;

    /// <summary>
    /// Writes one line to the program's log; every line written from here begins with a bracketed
    /// tag naming its area, such as lang, diag, uxplay or screen.
    /// </summary>
    readonly Action<string> _log;
    readonly Settings _settings;
    /// <summary>
    /// Source of the picture and of the screen status; WatchPicture tells it through AddViewer and
    /// RemoveViewer whether this window is currently showing the picture.
    /// </summary>
    readonly ScreenGrabber _grabber;
    /// <summary>
    /// The Bluetooth link: its status decides whether presses and language switches can reach the
    /// phone, and its Nudged event feeds the press watcher.
    /// </summary>
    readonly HidLink _hid;
    readonly AutoRestart _autoRestart;
    /// <summary>
    /// Keeps the receiver's own video window behind this one; TellHost gives it this window's
    /// place, and it reports back through the delegates set at the end of the constructor.
    /// </summary>
    readonly ReceiverWindow _receiverWindow;

    /// <summary>Why the window was closed, in the words written to the log.</summary>
    public string CloseReasonText { get; private set; } = "the program's window was closed";

    /// <summary>
    /// In quiet mode the window is placed far off the screens, stays out of the taskbar, opens
    /// without activation and bypasses the message filter; the mouse can then be taken without the
    /// window being active.
    /// </summary>
    readonly bool _quiet;
    readonly string _version;

    /// <summary>Pushes a quiet window off the screens.</summary>
    readonly Size _quietShift;

    /// <summary>Where the program's window wants to be; unchanged by the widening for the
    /// panel.</summary>
    readonly Rectangle _wantedBounds;
    /// <summary>
    /// Whether the saved window was maximized. A quiet window is never actually maximized, so
    /// SaveWindow writes this value back unchanged for it.
    /// </summary>
    readonly bool _wantedMaximized;

    /// <summary>
    /// Turns the owner's mouse and keys into phone input; it calls back into this form through
    /// IPhoneSurface, the Acted event, SwitchDueBeforeKey and OwnLanguageKey.
    /// </summary>
    readonly PhoneInput _input;
    readonly PictureView _picture;

    // The right-hand column and the side panel behind the "more" button.
    readonly Panel _column;
    readonly IconButton _home;
    readonly IconButton _language;
    readonly IconButton _phoneKeyboard;
    readonly IconButton _modeSwitch;
    readonly IconButton _light;
    readonly IconButton _more;
    /// <summary>
    /// Scrolling host of the side panel. Its only child is _side, whose height Relayout measures
    /// and sets so the host knows how far it can scroll.
    /// </summary>
    readonly Panel _sidePanel;
    readonly Stack _side;

    /// <summary>
    /// The Segoe Fluent Icons signs of the column's buttons.
    /// </summary>
    const string PointSign = "\uE7C9"; // TouchPointer
    const string MouseSign = "\uE962"; // Mouse
    const string MoreSign = "\uE713"; // Settings
    const string HideSign = "\uE76C"; // ChevronRight
    /// <summary>
    /// Every control registered through Named, by its name; Describe walks this map in ordinal
    /// order to report each control's state.
    /// </summary>
    readonly Dictionary<string, Control> _named = new Dictionary<string, Control>(StringComparer.Ordinal);

    /// <summary>
    /// The last card built for the state of the screen, shown over the picture.
    /// </summary>
    CardContent _card;

    /// <summary>
    /// Ticks every 500 ms from OnShown on and runs RefreshStatus, which drives what changes on
    /// screen without the owner acting.
    /// </summary>
    readonly System.Windows.Forms.Timer _statusTimer;
    readonly System.Windows.Forms.Timer _keepAwakeTimer;       // nudges the phone while keeping it awake
    readonly System.Windows.Forms.Timer _armTimer;             // second press's window of time
    readonly System.Windows.Forms.Timer _hostTimer;            // where this window and the picture are actually on the screen
    readonly System.Windows.Forms.Timer _frontTimer;           // bringing back a window that opened without anyone using it
    readonly System.Windows.Forms.Timer _languageTimer;        // sends what the language switches owe
    readonly System.Windows.Forms.Timer _languageLightTimer;   // keeping the light on for a moment
    readonly NetworkWatch _network;
    readonly Label _diagSummary;
    readonly Label _diagHiding;
    readonly Button _diagCheck;
    readonly Button _diagFix;
    /// <summary>
    /// One status line and one note per diagnostic link, seven of each, filled index by index from
    /// the links Diagnostics.Judge returns.
    /// </summary>
    readonly DotLine[] _diagLines = new DotLine[7];
    readonly Label[] _diagNotes = new Label[7];
    /// <summary>
    /// What the last diagnostic pass concluded, kept so ShowDiagnostics logs only when the main
    /// cause or its certainty changes; -1 means no pass has run yet, so the first one is logged as
    /// a first look.
    /// </summary>
    bool _diagMainSure;
    bool _diagChecking;
    int _diagMainCause = -1;
    /// <summary>
    /// Set by the check button so the next pass logs its result whatever changed; cleared at the
    /// end of that pass.
    /// </summary>
    string _diagWhy = string.Empty;
    readonly DotLine _bluetoothLine;
    readonly DotLine _screenLine;
    readonly Label _bluetoothHint;
    readonly Label _stillNote;
    readonly Label _stuckNote;
    readonly Label _pointHint;
    readonly Label _autoRestartProblem;
    readonly Label _receiverWindowProblem;
    readonly Label _restartNote;
    readonly Label _footer;

    readonly Stack _stuckSection;
    readonly Stack _mouseBlock;
    readonly Stack _speedSection;
    readonly Stack _diagSection;
    readonly Control _modesRow;
    readonly Label _pointKeys;
    readonly Button _modePoint;
    readonly Button _modeMouse;
    readonly Button _capture;
    readonly Button _homeSwipe;

    readonly CheckBox _keepAwake;
    readonly CheckBox _autoRestartCheck;
    readonly CheckBox _receiverWindowCheck;
    readonly CheckBox _followCheck;
    readonly Label _languageNote;
    readonly TrackBar _speed;
    readonly Label _programLanguageNote;
    readonly Button _languageAuto;
    readonly Button _languageRussian;
    readonly Button _languageEnglish;
    readonly Button _languageRomanian;
    readonly Button _languageUkrainian;

    /// <summary>
    /// Which controls are meant to be shown; the stacks are built with it, and SetText and SetShown
    /// change an entry only when it differs.
    /// </summary>
    readonly Shown _shown = new Shown();
    /// <summary>
    /// Ticks of owner acts on the picture, oldest first, at most 50; read by ShowScreenState under
    /// a lock on this list, and the same lock also orders the taskbar requests built in the
    /// constructor.
    /// </summary>
    readonly List<long> _acts = new List<long>();
    /// <summary>
    /// Pairs presses with later picture changes and Bluetooth nudges to judge whether the phone
    /// answers presses; its verdict feeds the diagnostics and the no-answer card.
    /// </summary>
    readonly PressWatch _presses = new PressWatch();
    /// <summary>
    /// One tooltip component for every control here: it appears after half a second and stays up to
    /// twenty seconds.
    /// </summary>
    readonly ToolTip _tips = new ToolTip { AutoPopDelay = 20000, InitialDelay = 500, ReshowDelay = 150 };

    // What tooltips say, kept to recognise a call that would only pass the same words as
    // the one before it.
    readonly Dictionary<Control, string> _tipTexts = new Dictionary<Control, string>();

    readonly Button _restartStuck;
    readonly Button _restartSide;

    /// <summary>
    /// Tail of a chain of taskbar-button requests: each new request is appended as a continuation
    /// of this task, so the shell receives them one at a time in the order asked.
    /// </summary>
    Task _taskbarWork = Task.CompletedTask;

    // The panel, the window's size and the language switches.
    bool _panelOpen;
    /// <summary>
    /// Whether the open panel sits beside the picture rather than over its right edge; LayoutWindow
    /// decides it.
    /// </summary>
    bool _panelBeside;
    /// <summary>
    /// Pixels the window was widened by for the panel, 0 when it was not; narrowing on close and
    /// SaveWindow take exactly this much back.
    /// </summary>
    int _panelWidenedBy;
    /// <summary>
    /// How far the widening moved the window left to stay on its screen, and the left edge it was
    /// put at; the shift is given back only while the window still stands at that edge.
    /// </summary>
    int _panelShiftedBy;
    int _panelShiftedTo;
    /// <summary>
    /// Re-entry guard: setting Bounds inside FitWindowToPanel raises OnResize, which could
    /// otherwise call the fit again.
    /// </summary>
    bool _fitting;
    /// <summary>
    /// While the owner drags a border, a fit that became due is only marked; OnResizeEnd performs
    /// it.
    /// </summary>
    bool _sizing;
    bool _fitWhenSized;
    /// <summary>
    /// The Windows keyboard layout the phone is taken to be in, as the low 32 bits of the layout
    /// handle. It cannot be read from the phone, only tracked through the switches sent, and it is
    /// kept in the settings across runs.
    /// </summary>
    long _phoneLayout;
    /// <summary>
    /// Globe-button presses not yet sent; PumpLanguage sends them all together when it may.
    /// </summary>
    int _buttonSteps;
    bool _followPending;
    long _buttonAt;
    long _followAt;
    /// <summary>
    /// Tick of the last switch of any origin; PumpLanguage keeps switches at least
    /// BetweenSwitchesMs apart from it.
    /// </summary>
    long _lastSwitchAt;
    long _activatedAt;
    long _languageLitUntil;
    /// <summary>
    /// Counts of switches sent and refused, reported by Describe.
    /// </summary>
    int _languageSent;
    int _languageNotSent;
    Size _savedShape;
    /// <summary>
    /// True only while SetCheck changes a box, so the boxes' CheckedChanged handlers can tell the
    /// program's change from the owner's.
    /// </summary>
    bool _settingChecks;
    /// <summary>
    /// Follows the link's Extended flag; only while it is set are the mode row, the mode switch and
    /// the phone-keyboard button shown.
    /// </summary>
    bool _extended;
    /// <summary>
    /// Whether the grabber currently counts this window as a viewer; WatchPicture changes the count
    /// only when this changes.
    /// </summary>
    bool _viewing;
    /// <summary>
    /// Set once at the start of OnFormClosed; timers, callbacks and public methods check it so that
    /// nothing acts after the close.
    /// </summary>
    bool _closed;
    /// <summary>
    /// Tick of the last deactivation; WatchFront counts a receiver window found up to 2.5 s after
    /// it.
    /// </summary>
    long _deactivatedAt;
    bool _active;

    // The receiver's restarts and what the screen was last seen doing.
    bool _restarting;
    /// <summary>
    /// Tick of the last successful restart, by the owner or automatic; while not 0, the restart
    /// note speaks of it until a live picture follows a gap or 180 s pass.
    /// </summary>
    long _restartedAt;
    bool _restartedByItself;
    /// <summary>
    /// Set once the stream has been seen missing after the restart, so a picture still showing from
    /// before it does not count as the new show.
    /// </summary>
    bool _goneSinceRestart;
    /// <summary>
    /// Tick of the last failed restart; while not 0 the failure stays in the notes, until a live
    /// picture has lasted 30 s past it.
    /// </summary>
    long _restartFailedAt;
    /// <summary>
    /// Until this tick a second press on the panel's restart button restarts at once.
    /// </summary>
    long _armedUntil;
    /// <summary>
    /// Whether a show has streamed since the start; an absent picture after that is called an ended
    /// show instead of no picture yet.
    /// </summary>
    bool _showSeen;
    /// <summary>
    /// Tick since which the screen has reported no stream, 0 otherwise; 2.5 s of it make an ended
    /// show.
    /// </summary>
    long _noStreamSince;
    bool _phoneAsleep;
    /// <summary>
    /// Last result of the presses-without-picture test, kept so that each change is logged once.
    /// </summary>
    bool _frozenByActs;
    /// <summary>
    /// Copies of the last pass's verdicts, handed to the diagnostics on the next pass.
    /// </summary>
    bool _stuckNow;
    bool _stillNow;
    bool _waitingNow;
    bool _staleWindowNow;
    /// <summary>
    /// Whether the picture changed in the last 10 s and is neither stuck nor still; while set, the
    /// panel's restart button asks for a second press.
    /// </summary>
    bool _pictureAlive;
    PressState _pressState;
    PointerVerdict _pointerTold;
    /// <summary>
    /// 0 when no new show is awaited; long.MaxValue while a restart is running; otherwise the tick
    /// after which a changed picture counts as the first of the new show.
    /// </summary>
    long _awaitNewShowSince;
    /// <summary>
    /// Ticks since which one connection, video without a window, and a running receiver have
    /// lasted, 0 while the condition is absent; the diagnostics receive them as seconds.
    /// </summary>
    long _oneConnectionSince;
    long _videoNoWindowSince;
    long _receiverRunsSince;
    /// <summary>
    /// Null until the first status pass, so the first state of automatic restart is shown without a
    /// log line.
    /// </summary>
    bool? _autoShown;
    /// <summary>
    /// The place last given to the receiver's window; TellHost sends a new one only when it
    /// differs.
    /// </summary>
    HostPlace _toldHost;

    /// <summary>
    /// These texts are properties, so each read goes through Lang.T at the moment it is used.
    /// </summary>
    private static string RestartLabel { get { return Lang.T("Перезапустить приёмник"); } }

    private static string RestartNoteUsual { get { return Lang.T("Если картинка стоит, а на телефоне меняется. Показ прервётся. Пока картинка идёт, кнопка просит нажать её дважды."); } }

    private static string RestartLong { get { return Lang.T("Нужно, если картинка стоит на месте, хотя на телефоне она меняется. Показ экрана прервётся, его надо будет включить на iPhone заново. Пока картинка идёт, кнопка просит нажать её дважды, чтобы случайный щелчок не прервал показ; когда картинка стоит или её нет, хватает одного нажатия."); } }

    private static string PointKeysLong { get { return Lang.T("Щёлкните по картинке — телефон нажмёт в этом месте. Зажать кнопку и вести — смахивание. Колёсико — прокрутка. Правая кнопка мыши — «Домой» на телефоне. После щелчка по картинке клавиатура печатает в телефон (рамка картинки синяя); Esc возвращает клавиатуру компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."); } }

    private static string MouseKeysLong { get { return Lang.T("Двигаете мышь — двигается кружок на телефоне. Левая кнопка — нажатие; зажать и вести — смахивание. Колёсико — прокрутка. Клавиатура печатает в телефон. Правая кнопка мыши — «Домой» на телефоне (то же делает клавиша Home). Esc возвращает мышь компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."); } }

    private static string FollowLong { get { return Lang.T("Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. С этой галочкой программа, когда язык Windows становится другим, один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Одно такое нажатие переключает телефон только между двумя последними языками, поэтому галочка подходит, только если на iPhone ровно два языка клавиатуры. Спросить у телефона, какой язык на нём включён, нельзя: если языки разошлись, нажмите кнопку с глобусом справа от картинки."); } }

    private static string LanguageTip { get { return Lang.T("Сменить язык на iPhone. Нажмите несколько раз подряд, чтобы пройти по всем языкам телефона."); } }

    // How long a switch waits for what is held before it goes ahead (the owner's button)
    // and what a follow gives up after; and how far apart two switches may come.
    const int HeldWaitMs = 2000, FollowHeldWaitMs = 10000, SettleLayoutMs = 200, BetweenSwitchesMs = 150, InUseMs = 500;

    // Who asked: it is in the line that tells about a switch.
    const string ByButton = "the owner's button";
    const string ByWindows = "Windows input language changed in this window";

    private static string KeepAwakeLong { get { return Lang.T("Когда экран iPhone гаснет, картинка здесь замирает, и повтор экрана приходится включать заново. С этой галочкой программа, пока она открыта, раз в 20 секунд чуть сдвигает указатель на телефоне и возвращает обратно. Нажатий она не делает."); } }

    private static string AutoRestartLong { get { return Lang.T("Если телефон погас и показ оборвался, следующий показ зависает, пока приёмник не перезапущен. С этой галочкой программа сама перезапускает приёмник через несколько секунд после такого обрыва. Больше она его не трогает. Пока вы сами не выбрали, галочка стоит, если приёмник запустила эта программа, и снята, если он уже работал до неё."); } }

    private static string ReceiverWindowLong { get { return Lang.T("Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа держит то окно ровно позади своего окна — сразу, как оно появилось, — а когда галочку снимают или программу закрывают, возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно на место, а когда картинка снова пойдёт — спрячет опять. Галочку она сама не снимает. Пока окно программы свёрнуто, окно приёмника видно."); } }

    private static string HintTyping { get { return Lang.T("Клавиатура печатает в телефон. Esc — вернуть. Язык — кнопка справа или Ctrl + Пробел."); } }

    private static string HintTypingNoBluetooth { get { return Lang.T("iPhone не подключён по Bluetooth — клавиши до него не дойдут. Esc — вернуть клавиатуру компьютеру."); } }

    private static string HintMouse { get { return Lang.T("Мышь управляет телефоном. Правая кнопка — Домой. Esc — вернуть мышь."); } }

    private static string HintMouseNoBluetooth { get { return Lang.T("iPhone не подключён по Bluetooth — нажатия до него не дойдут. Esc — вернуть мышь компьютеру."); } }

    private static string HintPoint { get { return Lang.T("Щёлкните по картинке — телефон нажмёт в этом месте."); } }

    private static string HintMouseFree { get { return Lang.T("Нажмите на картинку — мышь перейдёт к телефону."); } }

    private static string HintNoBluetooth { get { return Lang.T("iPhone не подключён по Bluetooth. На телефоне: Настройки → Bluetooth → «PC»."); } }

    private static string HintKeyboardBack { get { return Lang.T("Клавиатура снова у компьютера."); } }

    private static string HintLanguageSwitched { get { return Lang.T("Язык iPhone переключён"); } }

    private static string HintMouseBack { get { return Lang.T("Мышь снова у компьютера."); } }

    private static string ProblemNoBluetooth { get { return Lang.T("Bluetooth не подключён — нажатия не дойдут"); } }

    private static string LanguageNoBluetooth { get { return Lang.T("iPhone не подключён по Bluetooth — язык переключить нельзя"); } }

    private static string StillNoteUsual { get { return Lang.T("Если на телефоне картинка меняется, а здесь стоит на месте, нажмите «Перезапустить приёмник» в блоке «Экран телефона»."); } }

    private static string StillNoteHidden { get { return Lang.T("Если на телефоне картинка меняется, а здесь стоит на месте, сначала снимите галочку «Прятать окно приёмника за окном программы» в блоке «Экран телефона». Если картинка после этого не ожила — нажмите там же «Перезапустить приёмник»."); } }

    private static string AutoRestarted { get { return Lang.T("Показ оборвался, приёмник перезапущен автоматически. Включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."); } }

    private static string KeepAwakeTip { get { return Lang.T("Чтобы это не повторялось, нажмите «Ещё» (шестерёнка справа) и поставьте галочку «Не давать экрану iPhone гаснуть»."); } }

    /// <summary>
    /// Builds a fresh array on each read with the three steps for starting the mirroring again; the
    /// card's Steps helper numbers them.
    /// </summary>
    private static string[] MirrorAgain
    {
        get
        {
            return new[]
            {
                Lang.T("Откройте Пункт управления (проведите вниз от правого верхнего угла экрана)."),
                Lang.T("Нажмите «Повтор экрана». Если «uxplay-windows» уже отмечен — нажмите «Остановить повтор»."),
                Lang.T("Выберите «uxplay-windows».")
            };
        }
    }

    /// <summary>
    /// When the form was built; WatchFront ignores receiver windows found within 3 s of it.
    /// </summary>
    readonly long _builtAt = Environment.TickCount64;

    /// <summary>
    /// Not updated while minimized, so restoring from the taskbar is not taken as the window
    /// becoming free again.
    /// </summary>
    bool _wasFree = true;      // the window's last state that counts for taking room
    /// <summary>
    /// The last input state and the Bluetooth flag, joined by a bar, behind the caption over the
    /// picture.
    /// </summary>
    string _hintState = string.Empty;
    /// <summary>
    /// The hider's note the owner dismissed with the card's OK button; that note gets no card again
    /// until the hider's note is cleared.
    /// </summary>
    string _dismissedHideNote = string.Empty;

    // What was last built for the state card, so the text and its buttons are not
    // rebuilt while they cannot have changed.
    string _lastScreenKey = string.Empty;
    /// <summary>
    /// The LastAt text of the automatic restart already handled, so each restart is taken once.
    /// </summary>
    string _toldAutoRestart = string.Empty;
    /// <summary>
    /// Starts as ready, so no no-Bluetooth problem is shown before the first status pass has read
    /// the link.
    /// </summary>
    bool _bluetoothReady = true;

    /// <summary>
    /// Builds every control in display order, wires its events, then creates the timers. Nothing
    /// timed starts here: OnShown starts the status, keep-awake and host timers, and the others
    /// start when they have something to do.
    /// </summary>
    public MainForm(Action<string> log, Settings settings, ScreenGrabber grabber, HidLink hid,
                    AutoRestart autoRestart, ReceiverWindow receiverWindow, IMouseKeeper mouseKeeper,
                    bool quiet, string version)
    {
        _log = log;
        _settings = settings;
        _grabber = grabber;
        _hid = hid;
        _autoRestart = autoRestart;
        _receiverWindow = receiverWindow;
        _quiet = quiet;
        _version = version;

        Text = "Tapnaut iPhone";
        // Everything is laid out in this window's own pixels; left to itself, Windows would
        // also scale the children.
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Look.Background;
        ForeColor = Look.Text;
        Font = Look.Body;
        // The compact minimum is set before the first Bounds, so the starting place cannot come
        // out smaller than it.
        MinimumSize = CompactMinimum;
        StartPosition = FormStartPosition.Manual;
        this.WhenDpiChanges(OnDpiChanged);

        // The icon comes from the embedded resource, or else from the executable; if either read
        // fails, the default icon stays.
        try
        {
            using Stream iconStream = typeof(MainForm).Assembly.GetManifestResourceStream("TapnautiPhone.ico");
            if (iconStream != null)
            {
                Icon = new Icon(iconStream);
            }
            else if (Environment.ProcessPath is { } processPath)
            {
                Icon = Icon.ExtractAssociatedIcon(processPath);
            }
        }
        catch (Exception ex) when (ex is IOException or ArgumentException)
        {
        }

        // The panel's state is read before the place is chosen, because an open panel widens the
        // starting place.
        _panelOpen = settings.PanelOpen;
        _savedShape = settings.PictureShape;
        _wantedBounds = StartBounds(out _wantedMaximized);
        // A window that will be maximized is not widened; a quiet one is, since it is never
        // maximized. Widening records _panelWidenedBy, which the lines below rely on.
        Rectangle startingPlace = _panelOpen && (quiet || _wantedMaximized is false)
            ? WidenedForPanel(_wantedBounds) : _wantedBounds;

        // The window stands at the wanted place plus the shift; later code subtracts the shift
        // before comparing a place with a screen. Outside quiet mode the shift is zero and
        // subtracting it changes nothing.
        if (quiet)
        {
            _quietShift = new Size(-25000, -25000);
            ShowInTaskbar = false;
            Bounds = new Rectangle(startingPlace.Location + _quietShift, startingPlace.Size);
        }
        else
        {
            Bounds = startingPlace;
            if (_wantedMaximized)
            {
                WindowState = FormWindowState.Maximized;
            }
        }

        // Only when the starting place was actually widened: its left edge is kept for giving a
        // shift back, and the minimum grows by the panel's width.
        if (_panelWidenedBy > 0)
        {
            _panelShiftedTo = Left;
            MinimumSize = CompactMinimum + new Size(_panelWidenedBy, 0);
        }

        _picture = new PictureView(grabber, _shown, mouseKeeper, quiet);
        _input = new PhoneInput(hid, log, this) { Speed = settings.PointerSpeed };
        _input.Acted += OwnerActedOnPicture;

        // Nudges from the link and picture changes seen through the receiver's window both go to
        // the press watcher, which pairs them with the owner's presses.
        hid.Nudged += () => _presses.Nudged(Environment.TickCount64);
        receiverWindow.PictureChanged = at => _presses.Changed(at);

        _picture.Input = _input;
        _network = new NetworkWatch(log);

        // The start and restart buttons of the card over the picture.
        Named(_picture.StartButton, "start-uxplay").Click += (_, _) => StartReceiver();
        Named(_picture.RestartButton, "restart-card").Click += async (_, _) => await RestartReceiverAsync();

        // The column with the commonest functions.
        _column = new Panel { BackColor = Look.Panel };
        _column.Paint += (_, e) =>
        {
            using Pen pen = new Pen(Look.Line);
            e.Graphics.DrawLine(pen, 0, 0, 0, _column.Height);
        };

        _home = ColumnButton("\uE80F", Lang.T("Дом"), Lang.T("Домой"), "home",
            Lang.T("Домой — главный экран iPhone."));
        _home.Click += (_, _) => _input.Home();

        _language = ColumnButton("\uE774", Lang.T("Язык"), Lang.T("Сменить язык на iPhone"), "switch-language",
            LanguageTip);
        _language.Click += (_, _) => LanguageButtonPressed();

        _phoneKeyboard = ColumnButton("\uE765", Lang.T("Клав"), Lang.T("Клавиатура на экране телефона"),
            "phone-keyboard", Lang.T("Клавиатура на экране телефона: показать или убрать. Пока подключена клавиатура компьютера, iPhone свою прячет."));
        _phoneKeyboard.Click += (_, _) => _input.PhoneKeyboard();

        _modeSwitch = ColumnButton(PointSign, Lang.T("Точка"), Lang.T("Нажатие в точку / Режим мыши"), "mode", string.Empty);
        _modeSwitch.Click += (_, _) => ChooseMode(_input.PointMode);

        _light = ColumnButton(string.Empty, string.Empty, Lang.T("Состояние"), "state-light", Lang.T("Проверяю…"));
        _light.Light = Look.Footer; // set by the diagnostics on every status check
        _light.Click += (_, _) => OpenPanelAtDiagnostics();

        _more = ColumnButton(MoreSign, Lang.T("Ещё"), Lang.T("Ещё"), "more", MoreClosedTip);
        _more.Click += (_, _) => SetPanel(!_panelOpen);

        _sidePanel = Named(new Panel { AutoScroll = true, BackColor = Look.Background }, "panel");
        _side = new Stack(_shown) { BackColor = Look.Background };
        _sidePanel.Controls.Add(_side);

        // Closes the panel from its title row.
        Button hide = Named(Make.Button(Lang.T("Скрыть ›"), withPicture: false, right: true, noFocus: false), "hide-panel");
        hide.Click += (_, _) => SetPanel(false);
        Tip(hide, Lang.T("Спрятать эту панель. Открыть её снова можно кнопкой с шестерёнкой в колонке рядом с картинкой."));
        _side.Add(new TitleRow(Make.Text("Tapnaut iPhone", Look.Title, Look.Text, ContentAlignment.TopLeft), hide), 0);
        _side.Add(Named(Make.Note(Lang.T("Наведите мышь на строку или кнопку — появится подробное пояснение.")), "panel-note"), 4);

        _bluetoothLine = Named(new DotLine("Bluetooth:") { Value = Lang.T("проверяю…") }, "bluetooth");
        _screenLine = Named(new DotLine(Lang.T("Экран:")) { Value = Lang.T("проверяю…") }, "screen");
        _bluetoothHint = Named(Make.Hint(string.Empty), "bt-hint");
        _stillNote = Named(Make.Note(StillNoteUsual), "still-note");
        _side.Add(Section()
            .Add(Make.Heading(Lang.T("Состояние")), 0)
            .Add(_bluetoothLine, 8)
            .Add(_screenLine, 4)
            .Add(_bluetoothHint, 8)
            .Add(_stillNote, 8),
            14);

        _restartStuck = Named(Make.Button(RestartLabel, true, false, true), "restart-stuck");
        _restartStuck.Click += async (_, _) => await RestartReceiverAsync();
        _stuckNote = Named(Make.Hint(string.Empty), "stuck-note");
        Label stuckHeading = Make.Heading(Lang.T("Похоже, приёмник завис"));
        stuckHeading.ForeColor = Look.Warn;
        _stuckSection = Named(Section(), "stuck");
        _stuckSection.Frame = Look.Warn;
        _stuckSection
            .Add(stuckHeading, 0)
            .Add(Make.Text(Lang.T("Телефон передаёт экран, но картинка здесь не обновляется. Нажмите кнопку: приёмник перезапустится. После этого включите на iPhone «Повтор экрана» заново."),
                           Look.Small, Look.Text, ContentAlignment.TopLeft), 8)
            .Add(_restartStuck, 10)
            .Add(_stuckNote, 10);
        _side.Add(_stuckSection, 14);

        _diagSummary = Named(Make.Text(Lang.T("Проверяю…"), Look.Small, Look.Muted, ContentAlignment.TopLeft), "diag-summary");
        _diagSection = Named(Section(), "diagnostics");
        _diagSection.Add(Make.Heading(Lang.T("Диагностика")), 0).Add(_diagSummary, 8);
        // Two headings are not passed through Lang.T and read the same in every language.
        string[] diagHeadings = { Lang.T("1. Приёмник"), Lang.T("2. Сеть"), "3. iPhone", Lang.T("4. Видео"), Lang.T("5. Картинка"), "6. Bluetooth", Lang.T("7. Указатель") };
        for (int i = 0; i < diagHeadings.Length; i++)
        {
            // Lines and notes get the names diag-1 to diag-7 and diag-1-note to diag-7-note, in
            // the order of the links.
            _diagLines[i] = Named(new DotLine(diagHeadings[i]) { Value = Lang.T("проверяю…"), Font = Look.Small }, "diag-" + (i + 1));
            _diagNotes[i] = Named(Make.Note(string.Empty), "diag-" + (i + 1) + "-note");
            _diagSection
                .Add(_diagLines[i], i == 0 ? 10 : 6)
                .Add(_diagNotes[i], 2);
        }
        _diagHiding = Named(Make.Note(string.Empty), "diag-hiding");
        _diagSection.Add(_diagHiding, 8);
        _diagFix = Named(Make.Button(Lang.T("Исправить: перезапустить приёмник"), true, false, true), "diag-fix");
        _diagFix.Click += async (_, _) => await RestartReceiverAsync();
        _diagCheck = Named(Make.Button(Lang.T("Проверить")), "diag-check");
        _diagCheck.Click += async (_, _) => await DiagCheckAsync();
        _diagSection.Add(_diagFix, 12).Add(_diagCheck, 8);
        _side.Add(_diagSection, 14);

        _modePoint = Named(Make.Button(Lang.T("Нажатие в точку"), withPicture: false, right: true, noFocus: true), "mode-point");
        _modeMouse = Named(Make.Button(Lang.T("Режим мыши")), "mode-mouse");
        _modePoint.Click += (_, _) => ChooseMode(mouse: false);
        _modeMouse.Click += (_, _) => ChooseMode(mouse: true);
        _modesRow = new Row(_modePoint, _modeMouse);

        _pointHint = Named(Make.Hint(string.Empty), "point-hint");
        _pointKeys = Named(Make.Note(Lang.T("Щелчок по картинке — нажатие. После него клавиатура печатает в телефон; Esc возвращает её компьютеру.")), "point-keys");
        Tip(_pointKeys, PointKeysLong);

        // Hands the mouse to the phone.
        _capture = Named(Make.Button(Lang.T("Управлять телефоном мышью"), true, false, true), "capture");
        _capture.Click += (_, _) => _input.Capture();
        Label mouseKeys = Named(Make.Note(Lang.T("Мышь двигает указатель телефона, клавиатура печатает в телефон. Esc возвращает мышь компьютеру.")), "mouse-keys");
        Tip(mouseKeys, MouseKeysLong);

        _mouseBlock = new Stack(_shown) { BackColor = Look.Panel };
        _mouseBlock.Add(_capture, 0).Add(mouseKeys, 10);
        _side.Add(Section()
            .Add(Make.Heading(Lang.T("Управление")), 0)
            .Add(_modesRow, 10)
            .Add(_pointHint, 8)
            .Add(_pointKeys, 10)
            .Add(_mouseBlock, 10), 14);

        // The slider holds twenty times the pointer speed as a whole number: a stored speed of 1.0
        // shows as 20, and anything outside 0.2 to 2.0 is clamped to 4 or 40.
        _speed = Named(new TrackBar
        {
            Minimum = 4,
            Maximum = 40,
            SmallChange = 1,
            LargeChange = 4,
            TickStyle = TickStyle.None,
            AutoSize = false,
            Value = Math.Clamp((int)Math.Round(settings.PointerSpeed * 20), 4, 40)
        }, "speed");
        // Each move writes the speed to the input and the settings at once: 30 gives 1.5.
        _speed.ValueChanged += (_, _) =>
        {
            _input.Speed = _speed.Value / 20d;
            _settings.PointerSpeed = _input.Speed;
        };
        _speedSection = Section();
        _speedSection.Add(Make.Heading(Lang.T("Скорость указателя")), 0).Add(new SliderRow(_speed, Lang.T("медленнее"), Lang.T("быстрее")), 8);
        _side.Add(_speedSection, 14);

        _followCheck = Named(Make.Check(Lang.T("Менять язык iPhone вместе с языком Windows")), "follow-language");
        _followCheck.Checked = settings.PhoneLanguageFollowsWindows;
        _followCheck.CheckedChanged += (_, _) => FollowLanguageChosen();
        Label followNote = Named(Make.Note(Lang.T("Подходит, только если на iPhone ровно два языка клавиатуры.")), "follow-language-note");
        _languageNote = Named(Make.Hint(string.Empty), "language-note");
        Tip(_followCheck, FollowLong);
        Tip(followNote, FollowLong);
        _side.Add(Section().Add(Make.Heading(Lang.T("Язык телефона")), 0).Add(_followCheck, 10).Add(followNote, 6).Add(_languageNote, 6), 14);

        _keepAwake = Named(Make.Check(Lang.T("Не давать экрану iPhone гаснуть")), "keep-awake");
        _keepAwake.Checked = settings.KeepAwake;
        // Program-side changes through SetCheck return early, so only the owner's clicks are saved
        // and sent to the input.
        _keepAwake.CheckedChanged += (_, _) =>
        {
            if (_settingChecks)
            {
                return;
            }
            _settings.KeepAwake = _keepAwake.Checked;
            _input.KeepAwake(_keepAwake.Checked);
        };
        Label keepAwakeNote = Make.Note(Lang.T("Раз в 20 секунд чуть сдвигает указатель на телефоне. Нажатий не делает."));
        Tip(_keepAwake, KeepAwakeLong);
        Tip(keepAwakeNote, KeepAwakeLong);

        _autoRestartCheck = Named(Make.Check(Lang.T("Перезапускать приёмник, когда показ оборвался сам")), "auto-restart");
        // The box starts from the automatic-restart status, not from the settings alone.
        _autoRestartCheck.Checked = autoRestart.GetStatus().On;
        _autoRestartCheck.CheckedChanged += (_, _) =>
        {
            if (_settingChecks)
            {
                return;
            }
            // The settings may refuse the choice and return why; the reason shows under the box,
            // and null clears and hides it.
            string refused = _settings.SetAutoRestartReceiver(_autoRestartCheck.Checked);
            SetText(_autoRestartProblem, refused ?? string.Empty);
            Relayout();
        };
        Label autoRestartNote = Make.Note(Lang.T("Через несколько секунд после обрыва показа приёмник перезапустится сам."));
        Tip(_autoRestartCheck, AutoRestartLong);
        Tip(autoRestartNote, AutoRestartLong);
        _autoRestartProblem = Named(Make.Hint(string.Empty), "auto-restart-problem");

        _receiverWindowCheck = Named(Make.Check(Lang.T("Прятать окно приёмника за окном программы")), "receiver-window");
        _receiverWindowCheck.Checked = receiverWindow.GetStatus().On;
        _receiverWindowCheck.CheckedChanged += (_, _) =>
        {
            if (_settingChecks)
            {
                return;
            }
            // The owner's choice goes to the hider, and the status pass shows at once what the
            // hider made of it.
            _receiverWindow.SetByOwner(_receiverWindowCheck.Checked);
            RefreshStatus();
        };
        Label receiverWindowNote = Make.Note(Lang.T("На экране остаётся одна картинка телефона — в этом окне."));
        Tip(_receiverWindowCheck, ReceiverWindowLong);
        Tip(receiverWindowNote, ReceiverWindowLong);
        _receiverWindowProblem = Named(Make.Hint(string.Empty), "receiver-window-problem");

        _restartSide = Named(Make.Button(RestartLabel), "restart-uxplay");
        _restartSide.Click += async (_, _) => await RestartSideClickedAsync();
        _restartNote = Named(Make.Note(RestartNoteUsual), "restart-note");
        Tip(_restartSide, RestartLong);
        Tip(_restartNote, RestartLong);
        _side.Add(Section()
            .Add(Make.Heading(Lang.T("Экран телефона")), 0)
            .Add(_keepAwake, 10)
            .Add(keepAwakeNote, 6)
            .Add(_autoRestartCheck, 14)
            .Add(autoRestartNote, 6)
            .Add(_autoRestartProblem, 6)
            .Add(_receiverWindowCheck, 14)
            .Add(receiverWindowNote, 6)
            .Add(_receiverWindowProblem, 6)
            .Add(_restartSide, 14)
            .Add(_restartNote, 8),
            14);

        // A way to go Home by a swipe of the pointer, for when the Home button does not work.
        _homeSwipe = Named(Make.Button(Lang.T("Домой жестом (запасной способ)")), "home-swipe");
        _homeSwipe.Click += (_, _) => _input.HomeBySwipe();
        Tip(_homeSwipe,
            Lang.T("На случай, если кнопка «Домой» в колонке справа от картинки не срабатывает: программа проводит указателем снизу вверх, как пальцем."));
        _side.Add(Section().Add(Make.Heading(Lang.T("Запасное")), 0).Add(_homeSwipe, 10), 14);

        // The program's language takes effect at the next start; these buttons only store the
        // choice and show which is chosen.
        _languageAuto = Named(Make.Button(Lang.T("Авто")), "program-language-auto");
        _languageRussian = Named(Make.Button("Русский"), "program-language-ru");
        _languageEnglish = Named(Make.Button("English"), "program-language-en");
        _languageRomanian = Named(Make.Button("Română"), "program-language-ro");
        _languageUkrainian = Named(Make.Button("Українська"), "program-language-uk");
        _languageAuto.Click += (_, _) => ChooseProgramLanguage("auto");
        _languageRussian.Click += (_, _) => ChooseProgramLanguage("ru");
        _languageEnglish.Click += (_, _) => ChooseProgramLanguage("en");
        _languageRomanian.Click += (_, _) => ChooseProgramLanguage("ro");
        _languageUkrainian.Click += (_, _) => ChooseProgramLanguage("uk");
        Tip(_languageAuto, Lang.T("Как в Windows: русский, румынский или украинский, если Windows на одном из них, иначе английский."));
        _programLanguageNote = Named(Make.Hint(string.Empty), "program-language-note");

        _side.Add(Section()
            .Add(Make.Heading(Lang.T("Язык программы · Language")), 0)
            .Add(new Row(_languageAuto, _languageRussian, _languageEnglish), 10)
            .Add(new Row(_languageRomanian, _languageUkrainian, new Label { AutoSize = false }), 6)
            .Add(_programLanguageNote, 8),
            14);
        ShowProgramLanguage();

        _footer = Named(Make.Text(Lang.F("Tapnaut iPhone {0} · работает только на этом компьютере", version), Look.Tiny, Look.Footer, ContentAlignment.TopLeft), "footer");
        _side.Add(_footer, 12);

        // Added in this order, so in Windows Forms the side panel lies above the column and the
        // picture, which it needs when it is drawn over the picture's edge.
        Controls.Add(_sidePanel);
        Controls.Add(_column);
        Controls.Add(_picture);
        // The panel's visibility comes from the saved setting, before the first layout.
        _shown.Set(_sidePanel, _panelOpen);
        ShowMoreState();
        _picture.OkButton.Click += (_, _) => DismissCard();
        Named(_picture.OkButton, "card-ok");

        // The first time this program has run, the phone is taken to be in the computer's
        // arrangement; every later run starts from what the iPhone was last told.
        _phoneLayout = settings.PhoneLayout;
        // A stored value of 0 is what marks a run with no layout recorded yet.
        if (_phoneLayout == 0)
        {
            _phoneLayout = WindowsLayout();
            settings.PhoneLayout = _phoneLayout;
        }
        _log($"[lang ] following the language of Windows is {(_followCheck.Checked ? "on" : "off")}" +
             (settings.PhoneLanguageChoiceStored ? " (the owner's choice)" : " (no choice stored: off)"));

        // The input asks the first before each key whether a switch must go ahead of it, and calls
        // the second when the owner types the phone's language chord.
        _input.SwitchDueBeforeKey = SwitchDueBeforeKey;
        _input.OwnLanguageKey = OwnLanguageKeyTyped;
        // A change counts only when this window is both active and the foreground window and has
        // been active for at least InUseMs.
        this.WhenInputLanguageChanges((_, _) => WindowsLayoutChanged(InUse(_active && Native.GetForegroundWindow() == Handle, Environment.TickCount64 - _activatedAt)));

        // Everything that appears only on a condition starts hidden; the status passes show it
        // when needed.
        _shown.Set(_stuckSection, false);
        _shown.Set(_stillNote, false);
        foreach (Control hint in new Control[] { _bluetoothHint, _stuckNote, _pointHint, _autoRestartProblem, _receiverWindowProblem, _languageNote })
        {
            _shown.Set(hint, false);
        }
        foreach (Label note in _diagNotes)
        {
            _shown.Set(note, false);
        }
        _shown.Set(_diagHiding, false);
        _shown.Set(_diagFix, false);

        // May be called from the hider's own thread: the request is chained after the previous one
        // under the lock, and a caller that asks to wait is held at most 2.5 s for this request.
        receiverWindow.TaskbarButton = (window, show, wait) =>
        {
            Task done;
            lock (_acts)
            {
                done = _taskbarWork = _taskbarWork.ContinueWith(_ =>
                {
                    string refused = TaskbarButtons.Show(window, show);
                    _log(refused == null
                        ? $"[rwin ] the taskbar button of the receiver's video window was {(show ? "brought back" : "removed")}: the shell accepted the request"
                        : $"[rwin ] the taskbar button of the receiver's video window could not be {(show ? "brought back" : "removed")}: {refused}");
                }, TaskScheduler.Default);
            }
            if (wait)
            {
                done.Wait(2500);
            }
        };
        // Both callbacks are moved onto this window's thread before WatchFront reads the form's
        // state.
        receiverWindow.Appeared = (window, foundAt) => OnMyThread(() => WatchFront(window, foundAt));
        receiverWindow.HiddenNow = (window, foundAt) => OnMyThread(() => WatchFront(window, foundAt));

        _statusTimer = new System.Windows.Forms.Timer { Interval = 500 };
        _statusTimer.Tick += (_, _) => RefreshStatus();

        _keepAwakeTimer = new System.Windows.Forms.Timer { Interval = 10000 };
        _keepAwakeTimer.Tick += (_, _) =>
        {
            if (_keepAwake.Checked)
            {
                _input.KeepAwake(true);
            }
        };

        // Gives the restart button its usual words back once the second press's time is up.
        _armTimer = new System.Windows.Forms.Timer { Interval = 6100 };
        _armTimer.Tick += (_, _) =>
        {
            _armTimer.Stop();
            if (_restarting is false && Environment.TickCount64 >= _armedUntil)
            {
                _restartSide.Text = RestartLabel;
            }
        };

        // Every 100 ms, while hiding is on, the place is offered again; TellHost sends nothing
        // when it has not changed.
        _hostTimer = new System.Windows.Forms.Timer { Interval = 100 };
        _hostTimer.Tick += (_, _) =>
        {
            if (_receiverWindowCheck.Checked)
            {
                TellHost();
            }
        };

        // Polls TryFront every 150 ms while a receiver window that came in front is watched.
        _frontTimer = new System.Windows.Forms.Timer { Interval = BetweenSwitchesMs };
        _frontTimer.Tick += (_, _) => TryFront();

        // Polls every 30 ms, and runs only while a button step or a follow is owed.
        _languageTimer = new System.Windows.Forms.Timer { Interval = 30 };
        _languageTimer.Tick += (_, _) => PumpLanguage();
        _languageLightTimer = new System.Windows.Forms.Timer { Interval = 100 };
        _languageLightTimer.Tick += (_, _) => LanguageLightTick();

        // The mode and the layout are applied once here so the first paint is complete; the
        // message filter is added last, when every field it reads exists.
        ApplyMode();
        LayoutWindow();
        Application.AddMessageFilter(this);
    }

    public PhoneInput Input => _input;

    /// <summary>Called when the window closes because Windows is ending the session.</summary>
    public Action ShutdownNow { get; set; }

    /// <summary>
    /// A quiet window does not take the focus when it is shown.
    /// </summary>
    protected override bool ShowWithoutActivation => _quiet;

    /// <summary>
    /// Sets the control's name and registers it for Describe; a second control under the same name
    /// replaces the first in the map.
    /// </summary>
    T Named<T>(T control, string name) where T : Control
    {
        control.Name = name;
        _named[name] = control;
        return control;
    }

    /// <summary>
    /// A framed block of the side panel with the panel colour and a padding of 16 by 14.
    /// </summary>
    Stack Section()
    {
        return new Stack(_shown)
        {
            BackColor = Look.Panel,
            Frame = Look.Line,
            Inner = new Padding(16, 14, 16, 14)
        };
    }

    /// <summary>Runs on this window's own thread, and only while its handle exists.</summary>
    void OnMyThread(Action what)
    {
        // Before the handle exists there is no thread to post to, so the call is dropped, not
        // queued.
        if (IsDisposed || IsHandleCreated is false)
        {
            return;
        }
        if (InvokeRequired is false)
        {
            what();
            return;
        }
        // The handle can still go away between the check and the post; the call is then dropped.
        try
        {
            BeginInvoke(what);
        }
        catch (InvalidOperationException)
        {
        }
    }

    static string MoreClosedTip { get { return Lang.T("Ещё: настройки, диагностика и пояснения."); } }
    static string MoreOpenTip { get { return Lang.T("Закрыть панель с настройками."); } }

    /// <summary>
    /// Open: the button is lit with the chevron and the word for hiding; closed: the gear and the
    /// word for more.
    /// </summary>
    void ShowMoreState()
    {
        _more.Active = _panelOpen;
        _more.SetSign(_panelOpen ? HideSign : MoreSign, _panelOpen ? "›" : Lang.T("Ещё"));
        _more.Caption = _panelOpen ? Lang.T("Скрыть") : Lang.T("Ещё");
        Tip(_more, _panelOpen ? MoreOpenTip : MoreClosedTip);
    }

    /// <summary>
    /// Widths at 96 DPI, scaled to the screen the window is on.
    /// </summary>
    int ColumnWidth => Look.S(this, 56);
    /// <summary>
    /// Read from the window's current scale each time, so all layout values change when the window
    /// moves to a screen of another scale; OnDpiChanged derives the widening and the minimum again
    /// from them.
    /// </summary>
    int PanelWidth => Look.S(this, 372);
    Size CompactMinimum => new Size(Look.S(this, 300), Look.S(this, 420));

    /// <summary>The picture's own shape, for framing what the window is moved onto.</summary>
    Size PictureShape()
    {
        Size nowShown = _grabber.PictureSize;
        // The grabber's current size wins, then the last saved shape, then a default of 90 by 195.
        if (nowShown.Width > 0 && nowShown.Height > 0)
        {
            return nowShown;
        }
        Size remembered = _settings.PictureShape;
        return remembered.IsEmpty ? new Size(90, 195) : remembered;
    }

    /// <summary>
    /// Chooses the first place: the saved window clamped into its screen's working area, or,
    /// without one, a window as tall as the working area and as wide as the picture's proportion
    /// needs beside the column.
    /// </summary>
    Rectangle StartBounds(out bool maximized)
    {
        maximized = false;
        Size compact = CompactMinimum;

        // The window as it was left, kept inside the screen it is on.
        if (_settings.TryGetWindow(out Rectangle saved, out maximized))
        {
            // Size is kept between the compact minimum and the screen, and position so the whole
            // window lies inside: a saved X of 1800 with width 600 on a working area from 0 to
            // 1920 becomes 1320.
            Rectangle screen = Screen.FromRectangle(saved).WorkingArea;
            int savedWidth = Math.Min(Math.Max(saved.Width, compact.Width), screen.Width);
            int height = Math.Min(Math.Max(saved.Height, compact.Height), screen.Height);
            return new Rectangle(Math.Min(Math.Max(saved.X, screen.Left), screen.Right - savedWidth),
                                 Math.Min(Math.Max(saved.Y, screen.Top), screen.Bottom - height), savedWidth, height);
        }

        // Otherwise the picture fills the screen's height and the window is as wide as the
        // picture, its border and the column require, on the screen of an older saved place.
        bool hadOldWindow = _settings.TryGetOldWindow(out Rectangle oldWindow, out _);
        Rectangle workingArea = hadOldWindow
            ? Screen.FromRectangle(oldWindow).WorkingArea
            : (Screen.PrimaryScreen ?? Screen.AllScreens[0]).WorkingArea;
        // The frame's size, measured as what a 400 by 400 client adds to the whole window.
        Size chrome = SizeFromClientSize(new Size(400, 400)) - new Size(400, 400);
        int border = Look.S(this, 8);
        Size shape = PictureShape();
        int wantedHeight = Math.Max(compact.Height, workingArea.Height);
        // Example at 96 DPI on a 1920 by 1040 working area with the default shape and a 16 by 39
        // frame: the picture height is 1040 - 39 - 16 = 985, its width round(985 * 90 / 195) =
        // 455, and the window 455 + 16 + 56 + 16 = 543 wide.
        int width = Math.Min(
            Math.Max((int)Math.Round((Math.Max(100, wantedHeight - chrome.Height - 2 * border)) * (double)shape.Width / shape.Height) + 2 * border + ColumnWidth + chrome.Width,
                     compact.Width),
            Math.Max(compact.Width, workingArea.Width));
        // Centred when no older place is stored, at the older X otherwise; either way clamped
        // inside the working area. In the example above, x = (1920 - 543) / 2 = 688.
        int x = hadOldWindow ? oldWindow.X : workingArea.Left + (workingArea.Width - width) / 2;
        x = Math.Max(workingArea.Left, Math.Min(x, workingArea.Right - width));
        return new Rectangle(x, workingArea.Top, width,
                            Math.Min(wantedHeight, Math.Max(compact.Height, workingArea.Height)));
    }

    /// <summary>The window's own place widened so the panel fits.</summary>
    Rectangle WidenedForPanel(Rectangle onScreen)
    {
        int added = PanelWidth;
        Rectangle workingArea = Screen.FromRectangle(onScreen).WorkingArea;
        // When the widened window would not fit the screen at all, the place comes back unchanged
        // and the widening fields are left as they were; callers tell the two cases apart by
        // _panelWidenedBy.
        if (onScreen.Width + added > workingArea.Width)
        {
            return onScreen;
        }
        // Example: a 500-wide window at X 1400 on a screen ending at 1920 grows by 372; its right
        // edge would be 2272, so it moves 352 left to X 1048 and becomes 872 wide.
        int shiftedBy = Math.Max(0, onScreen.Right + added - workingArea.Right);
        _panelWidenedBy = added;
        _panelShiftedBy = shiftedBy;
        return new Rectangle(onScreen.X - shiftedBy, onScreen.Y, onScreen.Width + added, onScreen.Height);
    }

    /// <summary>A window the owner has arranged (snapped) is never moved; whether it is so
    /// arranged comes from the shell.</summary>
    bool IsArranged()
    {
        if (_quiet || IsHandleCreated is false)
        {
            return false;
        }
        try
        {
            return Native.IsWindowArranged(Handle);
        }
        catch (EntryPointNotFoundException)
        {
            // An older Windows: taken for an ordinary window.
            return false;
        }
    }

    /// <summary>
    /// Free means normal state and not snapped; only a free window is widened or narrowed for the
    /// panel.
    /// </summary>
    bool IsFree() => WindowState == FormWindowState.Normal && IsArranged() is false;

    /// <summary>Keeps the panel beside the picture while it fits: widened when the window
    /// is free, narrowed again once the panel is closed.</summary>
    void FitWindowToPanel()
    {
        if (_fitting || IsHandleCreated is false || IsFree() is false)
        {
            return;
        }
        _fitting = true;
        try
        {
            // Opening: widen once, computing on the place without the quiet shift and adding the
            // shift back for the real bounds.
            if (_panelOpen && _panelWidenedBy == 0)
            {
                Rectangle onScreen = Bounds;
                Rectangle widened = WidenedForPanel(new Rectangle(onScreen.Location - _quietShift, onScreen.Size));
                // The widening fields stay 0 when the window could not grow; the panel then goes
                // beside or over the picture as LayoutWindow decides.
                if (_panelWidenedBy == 0)
                {
                    return;
                }
                Bounds = new Rectangle(widened.Location + _quietShift, widened.Size);
                _panelShiftedTo = Left;
                MinimumSize = CompactMinimum + new Size(_panelWidenedBy, 0);
                return;
            }
            if (_panelOpen is false && _panelWidenedBy > 0)
            {
                Rectangle grown = Bounds;
                // Where the widening shifted the window left is given back first.
                int shifted = _panelShiftedBy > 0 && grown.X == _panelShiftedTo ? _panelShiftedBy : 0;
                // Example: the 872-wide window widened by 372 and shifted by 352 goes back to 500
                // wide at X 1400; if the owner has moved it since, it narrows in place instead.
                int narrowed = Math.Max(CompactMinimum.Width, grown.Width - _panelWidenedBy);
                _panelWidenedBy = 0;
                _panelShiftedBy = 0;
                MinimumSize = CompactMinimum;
                Bounds = new Rectangle(grown.X + shifted, grown.Y, narrowed, grown.Height);
            }
        }
        finally
        {
            _fitting = false;
        }
    }

    /// <summary>
    /// Ignored when nothing changes or after close. Order matters: visibility and the more button
    /// first, then the window is resized, then the layout is computed for the new client size, then
    /// the receiver's window hears of the new place.
    /// </summary>
    void SetPanel(bool open)
    {
        if (open == _panelOpen || _closed)
        {
            return;
        }
        _panelOpen = open;
        _settings.PanelOpen = open;
        SetShown(_sidePanel, open);
        ShowMoreState();
        FitWindowToPanel();
        LayoutWindow();
        TellHost();
    }

    /// <summary>
    /// Opens the panel scrolled to the diagnostics: where the column's state button leads to.
    /// </summary>
    void OpenPanelAtDiagnostics()
    {
        SetPanel(true);
        Relayout();
        _sidePanel.AutoScrollPosition = new Point(0, Math.Max(0, _diagSection.Top));
        Relayout();
    }

    /// <summary>
    /// Whether the picture keeps its size with the panel beside it. When it does not, the
    /// panel is put over the picture's right edge, as a drawer.
    /// </summary>
    bool PictureKeepsItsSize(Size client, int column, int panel)
    {
        Size shape = PictureShape();
        int border = _picture.EdgePixels;
        Rectangle wanted = PictureView.Fit(shape, new Size(client.Width - column, client.Height), border);
        Rectangle squeezed = PictureView.Fit(shape, new Size(client.Width - column - panel, client.Height), border);
        // Example: in a 1000 by 800 client with a 56 column and a 372 panel, a tall picture fitted
        // to 944 by 800 and to 572 by 800 is limited by height both times, keeps one size, and the
        // panel goes beside.
        return squeezed.IsEmpty is false && squeezed.Size == wanted.Size;
    }

    /// <summary>
    /// Lays out the column, the picture and the panel by hand from the client size. The null checks
    /// cover resizes raised while the constructor sets Bounds, before those fields exist.
    /// </summary>
    void LayoutWindow()
    {
        if (_side is null || _column is null)
        {
            return;
        }
        Size client = ClientSize;
        if (client.Width <= 0 || client.Height <= 0)
        {
            return;
        }
        int columnWidth = ColumnWidth;
        int panelWidth = PanelWidth;
        if (_panelOpen)
        {
            // Beside when the window was widened for the panel and is still free, or when the
            // picture keeps its size anyway; otherwise the panel is drawn over the picture.
            _panelBeside = (_panelWidenedBy > 0 && IsFree()) || PictureKeepsItsSize(client, columnWidth, panelWidth);
        }
        bool beside = _panelOpen && _panelBeside;
        // columnRight is the right edge of the column: the client's right edge, or the panel's left
        // edge when the panel is beside.
        int columnRight = client.Width - (beside ? panelWidth : 0);
        _column.SetBounds(columnRight - columnWidth, 0, columnWidth, client.Height);
        _picture.SetBounds(0, 0, Math.Max(0, columnRight - columnWidth), client.Height);
        if (_panelOpen)
        {
            // Drawn over the picture, the panel keeps its width when there is room and ends at the
            // column's left edge, shrinking to the space left of the column in a narrow window.
            int panelDrawnWidth = beside ? panelWidth : Math.Min(panelWidth, Math.Max(0, client.Width - columnWidth));
            _sidePanel.SetBounds(beside ? columnRight : client.Width - columnWidth - panelDrawnWidth, 0, panelDrawnWidth, client.Height);
            if (beside is false)
            {
                _sidePanel.BringToFront();
            }
        }
        LayoutColumn();
        Relayout();
    }

    /// <summary>
    /// The column's shown buttons from the top, then — after a gap — the state light and "more".
    /// </summary>
    void LayoutColumn()
    {
        int size = Look.S(this, 44);
        int left = (_column.ClientSize.Width - size) / 2;
        int y = Look.S(this, 10);
        foreach (IconButton button in new[] { _home, _language, _phoneKeyboard, _modeSwitch })
        {
            if (_shown.IsItself(button))
            {
                button.SetBounds(left, y, size, size);
                y += size + Look.S(this, 8);
            }
        }
        y += Look.S(this, 4);
        // The state light is shorter than the buttons: 34 at 96 DPI against 44.
        _light.SetBounds(left, y, size, Look.S(this, 34));
        y += Look.S(this, 34) + Look.S(this, 8);
        _more.SetBounds(left, y, size, size);
    }

    /// <summary>
    /// An empty tip leaves the button without a tooltip here; the mode button gets its tip in
    /// ApplyMode.
    /// </summary>
    IconButton ColumnButton(string sign, string word, string name, string id, string tip)
    {
        IconButton button = Named(new IconButton(sign, word, name), id);
        _column.Controls.Add(button);
        if (tip.Length > 0)
        {
            Tip(button, tip);
        }
        return button;
    }

    /// <summary>Repeated calls with the same words are left alone: the tooltip handles a
    /// repeated assignment by hiding and re-creating its window.</summary>
    void Tip(Control control, string text)
    {
        if (_tipTexts.TryGetValue(control, out string earlier) && earlier == text)
        {
            return;
        }
        _tipTexts[control] = text;
        // The text is remembered unwrapped, so Describe reports the words as given, and shown
        // wrapped at 62 characters.
        _tips.SetToolTip(control, Wrapped(text, 62));
    }

    /// <summary>
    /// Breaks the text into lines of at most so many characters: the tooltip sizes itself
    /// by the text and not by the window.
    /// </summary>
    static string Wrapped(string text, int most)
    {
        StringBuilder built = new StringBuilder();
        int lineLength = 0;
        // Lines break only at spaces: with a limit of 10, "one two three four" becomes "one two",
        // then "three four"; a word longer than the limit stays on a line of its own unbroken.
        foreach (string word in text.Split(' '))
        {
            if (lineLength > 0 && lineLength + 1 + word.Length > most)
            {
                built.Append('\n');
                lineLength = 0;
            }
            else if (lineLength > 0)
            {
                built.Append(' ');
                lineLength++;
            }
            built.Append(word);
            // A word that carries its own line break restarts the count after that break.
            int last = word.LastIndexOf('\n');
            lineLength = last >= 0 ? word.Length - last - 1 : lineLength + word.Length;
        }
        return built.ToString();
    }

    /// <summary>
    /// Saves the window's place without the widening made for the panel.
    /// </summary>
    void SaveWindow()
    {
        // A minimized or maximized window saves its normal bounds.
        Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        // A place under 100 pixels on either side is not saved.
        if (bounds.Width < 100 || bounds.Height < 100)
        {
            return;
        }
        // The widening is taken off, with the shift given back as in FitWindowToPanel, except for
        // a normal window that is snapped.
        if (_panelWidenedBy > 0 && (WindowState != FormWindowState.Normal || IsArranged() is false))
        {
            int shifted = _panelShiftedBy > 0 && bounds.X == _panelShiftedTo ? _panelShiftedBy : 0;
            bounds = new Rectangle(bounds.X + shifted, bounds.Y, Math.Max(CompactMinimum.Width, bounds.Width - _panelWidenedBy), bounds.Height);
        }
        // Saved in real screen coordinates, without the quiet shift.
        bounds.Location -= _quietShift;
        _settings.SetWindow(bounds, _quiet ? _wantedMaximized : WindowState == FormWindowState.Maximized);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Keeps the title bar dark, as the rest of the window is.
        int dark = 1;
        Native.DwmSetWindowAttribute(Handle, 20, ref dark, sizeof(int));
        // The side panel gets the dark Explorer theme for its own parts.
        Native.SetWindowTheme(_sidePanel.Handle, "DarkMode_Explorer", null);
    }

    /// <summary>
    /// Starts once the window is open: the picture, keeping the phone awake, and the status
    /// checks.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // No control holds a focus ring.
        ActiveControl = null;
        WatchPicture();
        LayoutWindow();
        if (_keepAwake.Checked)
        {
            _input.KeepAwake(true);
        }
        RefreshStatus();
        _statusTimer.Start();
        _keepAwakeTimer.Start();
        _hostTimer.Start();
    }

    /// <summary>
    /// A window that becomes free again is fitted to the panel — once the owner has finished
    /// sizing it.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Resizes raised during construction come before these fields exist and are ignored.
        if (_side is null || _languageTimer is null)
        {
            return;
        }
        // Minimizing and restoring change whether the picture is being viewed.
        WatchPicture();
        bool freeNow = IsFree();
        if (freeNow && _wasFree is false)
        {
            // While the owner drags a border the fit waits for OnResizeEnd; a restore from
            // maximized or from a snap fits at once.
            if (_sizing) _fitWhenSized = true; else FitWindowToPanel();
        }
        // Minimizing is left out, so that a restore from the taskbar is not a change of freedom.
        if (WindowState != FormWindowState.Minimized)
        {
            _wasFree = freeNow;
        }
        LayoutWindow();
        TellHost();
    }

    protected override void OnResizeBegin(EventArgs e)
    {
        base.OnResizeBegin(e);
        _sizing = true;
    }

    /// <summary>
    /// The fitting put off while the owner was sizing the window happens when the sizing ends.
    /// </summary>
    protected override void OnResizeEnd(EventArgs e)
    {
        base.OnResizeEnd(e);
        _sizing = false;
        if (_fitWhenSized is false)
        {
            return;
        }
        _fitWhenSized = false;
        FitWindowToPanel();
        LayoutWindow();
        TellHost();
    }

    protected override void OnMove(EventArgs e)
    {
        base.OnMove(e);
        // A captured mouse is given back to the computer when the window moves.
        if (_input is not null && _input.Captured)
        {
            // Moving the window would leave the captured mouse clipped to an old place.
            _input.ReleaseMouse();
        }
        TellHost();
    }

    void OnDpiChanged(object? sender, EventArgs e)
    {
        // The panel's remembered widening follows the new screen's scale.
        if (_panelWidenedBy > 0)
        {
            _panelWidenedBy = PanelWidth;
        }
        // The minimum is recomputed whether or not the window is widened: compact alone, or
        // compact plus the panel.
        MinimumSize = CompactMinimum + new Size(_panelWidenedBy, 0);
        LayoutWindow();
        TellHost();
    }

    /// <summary>
    /// Tells the receiver's window where this window is and what part of it the picture has,
    /// so that it can be kept behind this one.
    /// </summary>
    void TellHost()
    {
        // Called from resizes and moves that can come before the fields exist or after the close.
        if (_closed || _picture is null || _hostTimer is null || IsHandleCreated is false)
        {
            return;
        }
        // A minimized or hidden window is reported as hollow, with the same frame and picture
        // rectangle.
        bool hollow = WindowState == FormWindowState.Minimized || Visible is false;
        // This window's visible frame, without the invisible resize borders.
        Rectangle frame = Bounds;
        // Asks the desktop window manager for the frame as drawn; if the call fails or gives an
        // empty rectangle, the plain bounds stand.
        if (Native.DwmGetWindowAttribute(Handle, 9 /* DWMWA_EXTENDED_FRAME_BOUNDS */,
                out Native.RECT extended, Marshal.SizeOf<Native.RECT>()) == 0 && extended.Right > extended.Left &&
            extended.Bottom > extended.Top)
        {
            frame = Rectangle.FromLTRB(extended.Left, extended.Top, extended.Right, extended.Bottom);
        }
        // The part of the picture view the picture fills, in screen coordinates; empty when it
        // fills nothing.
        Rectangle inView = PictureView.Fit(PictureShape(), _picture.ClientSize, _picture.EdgePixels);
        HostPlace place = new HostPlace(Handle, frame,
            inView.IsEmpty ? Rectangle.Empty : _picture.RectangleToScreen(inView),
            hollow, _quietShift);
        // A place equal to the last one told is not sent again, so the 100 ms host timer does
        // nothing while the window stands still.
        if (place == _toldHost)
        {
            return;
        }
        _toldHost = place;
        _receiverWindow.SetHost(place);
    }

    /// <summary>
    /// Every owner act on the picture, counted with when it came: many acts with no new
    /// picture are how a stuck receiver is recognised.
    /// </summary>
    void OwnerActedOnPicture()
    {
        // Acts while the link is down or the phone is asleep could not change the picture, and are
        // not counted.
        if (_bluetoothReady is false || _phoneAsleep)
        {
            return;
        }
        long now = Environment.TickCount64;
        lock (_acts)
        {
            _acts.Add(now);
            // The oldest act is kept and the ones after it dropped: with 51 entries, the one at
            // index 1 goes, leaving the first and the newest 49, so the time of the first
            // unanswered act survives.
            if (_acts.Count > 50)
            {
                _acts.RemoveRange(1, _acts.Count - 50);
            }
        }
        _presses.Pressed(now);
    }

    /// <summary>
    /// The grabber is told whether this window shows the picture: not while it is minimized
    /// or closed.
    /// </summary>
    void WatchPicture()
    {
        bool viewing = _closed is false && WindowState is not FormWindowState.Minimized;
        // The viewer count changes only on a change, so each AddViewer is matched by one
        // RemoveViewer.
        if (viewing == _viewing)
        {
            return;
        }
        _viewing = viewing;
        if (viewing)
        {
            _grabber.AddViewer();
        }
        else
        {
            _grabber.RemoveViewer();
        }
    }

    /// <summary>
    /// Sizes the inner stack to the panel's width and to its own height at that width, then tells
    /// the panel how far it can scroll.
    /// </summary>
    void Relayout()
    {
        if (_side is null || IsHandleCreated is false)
        {
            return;
        }
        int edge = Look.S(this, 14);
        // Never wider than the part beside the vertical scrollbar.
        int width = Math.Max(
            Look.S(this, 200),
            _sidePanel.Width - SystemInformation.VerticalScrollBarWidth - edge - Look.S(this, 4));
        int height = _side.HeightFor(width);
        Point scroll = _sidePanel.AutoScrollPosition;
        // AutoScrollPosition reads as negative when scrolled, so adding it moves the stack up by
        // the scrolled amount.
        _side.SetBounds(Look.S(this, 4) + scroll.X, edge + scroll.Y, width, height);
        _sidePanel.AutoScrollMinSize = new Size(0, height + edge * 2);
    }

    /// <summary>
    /// Blank text leaves the label out of the layout; text that is already there is not
    /// given again.
    /// </summary>
    void SetText(Label label, string text)
    {
        if (label.Text != text)
        {
            label.Text = text;
        }
        // A label is shown exactly when it has text: SetText with an empty string hides it.
        bool has = text.Length > 0;
        if (_shown.IsItself(label) != has)
        {
            _shown.Set(label, has);
        }
    }

    void SetShown(Control control, bool shown)
    {
        if (_shown.IsItself(control) != shown)
        {
            _shown.Set(control, shown);
        }
    }

    /// <summary>Sets a box from the program's side, without it counting as the owner's
    /// choice.</summary>
    void SetCheck(CheckBox box, bool on)
    {
        if (box.Checked == on)
        {
            return;
        }
        // The flag makes the boxes' CheckedChanged handlers return at once, so a value the program
        // sets is not saved as the owner's choice; finally clears it even if a handler throws.
        _settingChecks = true;
        try
        {
            box.Checked = on;
        }
        finally
        {
            _settingChecks = false;
        }
    }

    void ChooseProgramLanguage(string choice)
    {
        _settings.ProgramLanguage = choice;
        // The words that are already on screen are not rebuilt: the choice takes effect at
        // the next start, and the note at the bottom says so.
        _log($"[ui   ] the owner chose the program's language: {choice} (this run speaks {Lang.Code})");
        ShowProgramLanguage();
        Relayout();
    }

    void ShowProgramLanguage()
    {
        // Lights the chosen button; the note appears only when the chosen language differs from
        // the one this run speaks, for instance "en" chosen while the run speaks Russian.
        string chosen = _settings.ProgramLanguage;
        Make.Paint(_languageAuto, chosen == "auto");
        Make.Paint(_languageRussian, chosen == "ru");
        Make.Paint(_languageEnglish, chosen == "en");
        Make.Paint(_languageRomanian, chosen == "ro");
        Make.Paint(_languageUkrainian, chosen == "uk");
        string will = Lang.For(chosen);
        SetText(_programLanguageNote, will == Lang.Code ? string.Empty : NextStartNote(will));
    }

    /// <summary>
    /// Each note is written in the language it announces; anything but en, ro and uk gets the
    /// Russian note.
    /// </summary>
    static string NextStartNote(string language) => language switch
    {
        "en" => "The program will speak English the next time it starts.",
        "ro" => "Programul va vorbi românește de la următoarea pornire.",
        "uk" => "Програма заговорить українською після наступного запуску.",
        _ => "Программа заговорит по-русски при следующем запуске."
    };

    /// <summary>Point or mouse mode, as the owner chose it.</summary>
    void ChooseMode(bool mouse)
    {
        _settings.MouseMode = mouse;
        ApplyMode();
    }

    void ApplyMode()
    {
        // The input decides the effective mode from the link's Extended flag and the owner's
        // choice, so the mode is read back from it, not from the setting.
        _input.ApplyMode(_extended, _settings.MouseMode);
        bool point = _input.PointMode;
        Make.Paint(_modePoint, point);
        Make.Paint(_modeMouse, point is false);

        SetShown(_modesRow, _extended);
        SetShown(_phoneKeyboard, _extended);
        SetShown(_modeSwitch, _extended);
        _modeSwitch.SetSign(point ? PointSign : MouseSign, point ? Lang.T("Точка") : Lang.T("Мышь"));
        Tip(_modeSwitch, point
            ? Lang.T("Сейчас: нажатие в точку — щелчок по картинке нажимает на телефоне в этом месте. Нажмите, чтобы перейти в режим мыши.")
            : Lang.T("Сейчас: режим мыши — мышь двигает указатель телефона. Нажмите, чтобы перейти к нажатию в точку."));
        // Point mode shows its own key note; mouse mode shows the capture button and the speed
        // slider instead.
        SetShown(_pointKeys, point);
        SetShown(_mouseBlock, point is false);
        SetShown(_speedSection, point is false);

        InputStateChanged();
        LayoutColumn();
        Relayout();
    }

    /// <summary>The caption over the picture for the state of the input, and for the state
    /// it came from.</summary>
    static string HintFor(string state, string before, bool ready) => state switch
    {
        "typing" => ready ? HintTyping : HintTypingNoBluetooth,
        "mouse" => ready ? HintMouse : HintMouseNoBluetooth,
        "point" => ready
            ? before == "typing" ? HintKeyboardBack : HintPoint
            : HintNoBluetooth,
        "mouse-free" => ready
            ? before == "mouse" ? HintMouseBack : HintMouseFree
            : HintNoBluetooth,
        _ => string.Empty
    };

    // IPhoneSurface — how the input module draws the pointer and takes and gives back the
    // mouse and the keyboard.
    void IPhoneSurface.ShowPointer(bool visible, bool down) => _picture.ShowPointer(visible, down);
    /// <summary>
    /// The mouse is taken only while the window is open and either active or quiet, and only if the
    /// picture view takes it.
    /// </summary>
    bool IPhoneSurface.TakeMouse() => _closed is false && (_quiet || _active) && _picture.TakeMouse();
    void IPhoneSurface.GiveMouseBack() => _picture.GiveMouseBack();
    void IPhoneSurface.TakeKeyboard() => _picture.TakeKeyboard();
    void IPhoneSurface.DropKeyboard() => _picture.DropKeyboard();

    public void InputStateChanged()
    {
        if (_input is null)
        {
            return;
        }
        // The highlight and the Bluetooth problem are refreshed on every call; the caption only
        // when the state string changes.
        _picture.Highlight = _input.Captured || _input.Typing;
        _picture.Problem = _bluetoothReady ? string.Empty : ProblemNoBluetooth;
        // The state is read in this order: no picture, captured mouse, typing in point mode, point
        // mode, then a free mouse in mouse mode.
        string state = _picture.ShowPicture is false ? "none"
            : _input.Captured ? "mouse"
            : _input.PointMode && _input.Typing ? "typing"
            : _input.PointMode ? "point" : "mouse-free";
        string shown = state + (_bluetoothReady ? string.Empty : "|no-bluetooth");
        if (shown == _hintState)
        {
            return;
        }
        // The state before the change chooses the caption: typing then point says the keyboard is
        // back, mouse then free mouse says the mouse is back.
        string before = _hintState.Split('|')[0];
        _hintState = shown;
        _picture.ShowHint(HintFor(state, before, _bluetoothReady));
    }

    /// <summary>
    /// The low 32 bits of the current layout handle, such as 0x04090409 (off Windows the X keyboard
    /// group + 1, see Native.KeyboardLayout); the same form is stored, compared and shown in
    /// hexadecimal by Describe.
    /// </summary>
    long WindowsLayout() => Native.KeyboardLayout();

    /// <summary>The language of a keyboard layout as its upper-case two- or three-letter
    /// code, or empty when it has none.</summary>
    static string LanguageCode(long layout)
    {
        try
        {
            string code = System.Globalization.CultureInfo.GetCultureInfo((int)(layout & 0xFFFF))
                .TwoLetterISOLanguageName.ToUpperInvariant();
            return code.Length is 2 or 3 ? code : string.Empty;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }

    /// <summary>A switch of Windows' language counts only while this window is in front and
    /// has been for a moment: otherwise Windows is switching for another window.</summary>
    static bool InUse(bool inFront, long sinceActivatedMs) => inFront && sinceActivatedMs >= InUseMs;

    /// <summary>Whether the phone is connected over Bluetooth and takes keys right now.</summary>
    bool PhoneTakesKeys()
    {
        HidStatus hid = _hid.GetStatus();
        // A connection is not enough: the link must have a subscriber to its mouse reports and be
        // aimed at the phone.
        return hid.Connected && hid.MouseSubscribers > 0 && hid.TargetIsPhone;
    }

    /// <summary>Remembers the layout the phone is taken to be in.</summary>
    void SetPhoneLayout(long layout)
    {
        // Saved only on a change.
        if (_phoneLayout == layout)
        {
            return;
        }
        _phoneLayout = layout;
        _settings.PhoneLayout = layout;
    }

    void LanguageSwitched()
    {
        // Lights the globe, shows the switched caption over the picture and starts the 100 ms poll
        // that puts the light out.
        _languageLitUntil = Environment.TickCount64 + LanguageLitMs;
        _language.Active = true;
        _picture.ShowHint(HintLanguageSwitched);
        _languageLightTimer.Start();
    }

    void LanguageLightTick()
    {
        // Stays lit within the lit time or while the input still holds the language chord; after
        // the close it goes out at once.
        if (!_closed && (Environment.TickCount64 < _languageLitUntil || _input.LanguageHoldActive))
        {
            return;
        }
        _language.Active = false;
        _languageLightTimer.Stop();
    }

    /// <summary>What the language line says to the owner, also shown as the caption of the
    /// picture.</summary>
    void SayLanguage(string text)
    {
        SetText(_languageNote, text);
        if (text.Length > 0)
        {
            _picture.ShowHint(text);
        }
        Relayout();
    }

    /// <summary>A switch that could not be made: who asked, and why it was not sent.</summary>
    void NotSent(string why, string reason)
    {
        // Counted for Describe and logged with who asked.
        _languageNotSent++;
        _log($"[lang ] not sent ({why}): {reason}");
    }

    void SendSwitch(string why)
    {
        // One switch on Windows' behalf; afterwards the phone is taken to be in Windows' current
        // layout.
        _input.SwitchLanguage(why);
        _lastSwitchAt = Environment.TickCount64;
        _languageSent++;
        SetPhoneLayout(WindowsLayout());
        LanguageSwitched();
    }

    /// <summary>Every step the owner pressed for, one language step each.</summary>
    void SendLanguageSteps()
    {
        // All owed presses go out together, one language step each.
        while (_buttonSteps > 0)
        {
            _input.LanguageStep(ByButton);
            _languageSent++;
            _buttonSteps--;
        }
        // A pending follow is dropped: after the owner's own steps the phone is taken to be in
        // Windows' layout, whatever the steps reached.
        _followPending = false;
        _lastSwitchAt = Environment.TickCount64;
        SetPhoneLayout(WindowsLayout());
        LanguageSwitched();
    }

    void LanguageButtonPressed()
    {
        if (_closed)
        {
            return;
        }
        // Refused at once without a link; nothing is queued.
        if (PhoneTakesKeys() is false)
        {
            NotSent(ByButton, "the phone is not connected over Bluetooth");
            SayLanguage(LanguageNoBluetooth);
            return;
        }
        SayLanguage(string.Empty);
        // The first press of a burst stamps the time the 2 s wait for held keys counts from; later
        // presses in the burst only add steps.
        if (_buttonSteps == 0)
        {
            _buttonAt = Environment.TickCount64;
        }
        _buttonSteps++;
        // Pumped at once, so a press that nothing holds up is sent without waiting for the timer.
        PumpLanguage();
    }

    void FollowLanguageChosen()
    {
        // Program-side changes are not the owner's choice and are ignored.
        if (_settingChecks)
        {
            return;
        }
        bool follows = _followCheck.Checked;
        _settings.PhoneLanguageFollowsWindows = follows;
        _followPending = false;
        _log($"[lang ] following the language of Windows: switched {(follows ? "on" : "off")} by the owner");
        // Turning following on takes the phone to be in Windows' layout now, so nothing is sent
        // until Windows' layout changes again.
        if (follows) SetPhoneLayout(WindowsLayout());
    }

    /// <summary>Windows' language changed while this window was in use: a follow is owed to
    /// the phone.</summary>
    void WindowsLayoutChanged(bool inUse)
    {
        if (_closed || inUse is false || _followCheck.Checked is false)
        {
            return;
        }
        // The change is only marked; PumpLanguage sends it after the layout settles.
        _followPending = true;
        _followAt = Environment.TickCount64;
        _languageTimer.Start();
    }

    /// <summary>
    /// Sends what the language button or a follow owes, once no keys are held and the last
    /// switch is far enough behind.
    /// </summary>
    void PumpLanguage()
    {
        if (_closed)
        {
            _languageTimer.Stop();
            return;
        }
        long now = Environment.TickCount64;

        // Button steps come first. A language hold in progress sends them at once; held keys make
        // them wait up to HeldWaitMs from the first press, after which they are dropped; otherwise
        // they go once BetweenSwitchesMs have passed since the last switch.
        if (_buttonSteps > 0)
        {
            if (_input.LanguageHoldActive)
            {
                SendLanguageSteps();
            }
            else if (_input.KeysHeld)
            {
                if (now - _buttonAt >= HeldWaitMs)
                {
                    _buttonSteps = 0;
                    NotSent(ByButton, "keys were still held after 2 s");
                }
            }
            else if (now - _lastSwitchAt >= BetweenSwitchesMs)
            {
                if (PhoneTakesKeys())
                {
                    SendLanguageSteps();
                }
                else
                {
                    _buttonSteps = 0;
                    _followPending = false;
                    NotSent(ByButton, "the phone is not connected over Bluetooth");
                    SayLanguage(LanguageNoBluetooth);
                }
            }
        }
        else if (_followPending)
        {
            if (_followCheck.Checked is false)
            {
                _followPending = false;
            }
            else if (_input.KeysHeld)
            {
                if (now - _followAt >= FollowHeldWaitMs)
                {
                    _followPending = false;
                    NotSent(ByWindows, $"keys were still held after {FollowHeldWaitMs / 1000} s; it goes ahead of the next key instead");
                }
            }
            else if (now - _followAt >= SettleLayoutMs && now - _lastSwitchAt >= BetweenSwitchesMs)
            {
                _followPending = false;
                // Only a real difference is sent: if Windows switched away and back within the
                // wait, the layouts match and nothing goes out.
                if (WindowsLayout() != _phoneLayout)
                {
                    if (PhoneTakesKeys())
                    {
                        SendSwitch(ByWindows);
                    }
                    else
                    {
                        NotSent(ByWindows, "the phone is not connected over Bluetooth; it goes ahead of the next key once it is");
                    }
                }
            }
        }

        // The timer runs only while something is owed, and stops by itself once all is sent or
        // dropped.
        if (_buttonSteps > 0 || _followPending)
        {
            _languageTimer.Start();
        }
        else
        {
            _languageTimer.Stop();
        }
    }

    /// <summary>
    /// Asked by the input module before each key it would send: if Windows' language differs
    /// from the phone's, one press of the phone's language shortcut goes first, so the key is
    /// typed in the language the owner chose.
    /// </summary>
    bool SwitchDueBeforeKey()
    {
        if (_closed || _followCheck.Checked is false)
        {
            return false;
        }
        // While a follow is owed and the input holds a chord, no switch is put in front of the
        // key.
        if (_followPending && _input.ChordHeld)
        {
            return false;
        }
        long layout = WindowsLayout();
        // Nothing is due when the layouts match or the phone cannot take keys; the key then goes
        // as it is.
        if (layout == _phoneLayout || PhoneTakesKeys() is false)
        {
            return false;
        }
        // The follow is settled here instead of by the timer; a true result tells the input to
        // send the switch ahead of the key.
        _followPending = false;
        _lastSwitchAt = Environment.TickCount64;
        _languageSent++;
        SetPhoneLayout(layout);
        LanguageSwitched();
        return true;
    }

    /// <summary>
    /// A language key of the owner's own, typed to the phone: from here the phone is taken to
    /// be in step with Windows, and nothing is owed for it.
    /// </summary>
    void OwnLanguageKeyTyped()
    {
        if (_closed || PhoneTakesKeys() is false)
        {
            return;
        }
        _followPending = false;
        // Button steps still owed are dropped as well.
        _buttonSteps = 0;
        _lastSwitchAt = Environment.TickCount64;
        _log("[lang ] the owner switched the phone's language from the keyboard: the phone is taken to be in step with Windows now");
        SetPhoneLayout(WindowsLayout());
    }

    /// <summary>
    /// A message belongs to this window when its handle is this form or a control whose form is
    /// this one; handles of other windows give null.
    /// </summary>
    bool IsMine(nint window)
    {
        Control control = Control.FromChildHandle(window);
        return control is not null && (ReferenceEquals(control, this) || ReferenceEquals(control.FindForm(), this));
    }

    /// <summary>
    /// Takes the keys for the phone while it has the keyboard and the wheel anywhere in this
    /// window.
    /// </summary>
    public bool PreFilterMessage(ref Message m)
    {
        if (_closed || _quiet)
        {
            return false;
        }
        // WM_KEYDOWN and WM_SYSKEYDOWN; Alt+F4 is left to Windows so the window can be closed.
        if (m.Msg is 0x0100 or 0x0104 && _input.HasKeyboard && IsMine(m.HWnd))
        {
            // 0x73 is the F4 virtual key, so WM_SYSKEYDOWN with it is Alt+F4.
            if (m.Msg == 0x0104 && m.WParam.ToInt64() == 0x73)
            {
                return false;
            }
            long info = Native.KeyLParam(m.LParam.ToInt64());
            // From lParam: bits 16 to 23 are the scan code, bit 24 the extended-key flag and bit
            // 30 whether the key was already down, as in an auto-repeat.
            return _input.KeyDown((int)(info >> 16) & 0xFF, (info & 0x1000000) != 0, (info & 0x40000000) != 0);
        }
        switch (m.Msg)
        {
            // Key-ups go to the input whether or not it has the keyboard; its answer decides
            // whether the message is swallowed.
            case 0x0101 or 0x0105: // WM_KEYUP, WM_SYSKEYUP
            {
                if (IsMine(m.HWnd) is false)
                {
                    return false;
                }
                long info = Native.KeyLParam(m.LParam.ToInt64());
                return _input.KeyUp((int)(info >> 16) & 0xFF, (info & 0x1000000) != 0);
            }
            case 0x0102 or 0x0103 or 0x0106 or 0x0107: // WM_CHAR, WM_DEADCHAR, WM_SYSCHAR, WM_SYSDEADCHAR
                // While the phone has the keyboard, character messages are swallowed, so no
                // control of this window types the keys.
                return _input.HasKeyboard && IsMine(m.HWnd);
            case 0x020A: // WM_MOUSEWHEEL
            {
                if (IsMine(m.HWnd) is false)
                {
                    return false;
                }
                // The high word of wParam is the signed wheel delta, 120 per notch; lParam holds
                // screen coordinates as signed 16-bit values, negative on screens left of or above
                // the main one.
                short delta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
                long where = Native.WheelLParam(m.LParam.ToInt64());
                Point onScreen = new Point((short)(where & 0xFFFF), (short)((where >> 16) & 0xFFFF));
                return WheelTurned(onScreen, delta);
            }
            default:
                return false;
        }
    }

    /// <summary>Carries a wheel turned in this window either to the phone (its pointer is
    /// taken, or the wheel is over the picture) or to the panel; over the other controls it
    /// is left theirs.</summary>
    bool WheelTurned(Point onScreen, int delta)
    {
        Point atPicture = _picture.PointToClient(onScreen);
        bool overPanel = _panelOpen && _sidePanel.ClientRectangle.Contains(_sidePanel.PointToClient(onScreen));
        // A panel drawn over the picture takes the wheel where it covers it; a captured pointer
        // takes the wheel anywhere in the window.
        if (_input.Captured || (overPanel is false && _picture.ClientRectangle.Contains(atPicture)))
        {
            // With no picture shown, the wheel is still swallowed but sends nothing.
            if (_picture.ShowPicture)
            {
                _picture.WheelTurnedAt(atPicture, delta);
            }
            return true;
        }
        if (overPanel)
        {
            Point scrolled = _sidePanel.AutoScrollPosition;
            // 60 pixels per notch at 96 DPI: scrolled to 200 with a delta of -120, the panel goes
            // to 260; the result never goes below 0.
            _sidePanel.AutoScrollPosition = new Point(0, Math.Max(0, -scrolled.Y - delta * Look.S(this, 60) / 120));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Remembers when this window comes to the front and keeps the receiver's window behind it.
    /// </summary>
    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        _active = true;
        _activatedAt = Environment.TickCount64;
        _receiverWindow.Reassert();
        TellHost();
    }

    protected override void OnDeactivate(EventArgs e)
    {
        base.OnDeactivate(e);
        // The deactivation time lets WatchFront count a receiver window that appears up to 2.5 s
        // after the owner left this window.
        _active = false;
        _deactivatedAt = Environment.TickCount64;
        _input.WindowDeactivated();
    }

    /// <summary>Whether the session is ending by signing out, from WM_QUERYENDSESSION.</summary>
    bool _signingOut;

    /// <summary>
    /// Only records the log-off flag; every message still goes to the base handler.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 0x0011) // WM_QUERYENDSESSION
        {
            _signingOut = (m.LParam.ToInt64() & 0x80000000L) != 0; // ENDSESSION_LOGOFF
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Brings this window in front, restoring it if it is minimized. Returns whether the
    /// window is still open.
    /// </summary>
    public bool ComeToFront()
    {
        if (_closed || IsDisposed)
        {
            return false;
        }
        if (WindowState == FormWindowState.Minimized)
        {
            Native.ShowWindow(Handle, 9); // SW_RESTORE
        }
        Native.SetForegroundWindow(Handle);
        return true;
    }

    // Watching the receiver's window coming in front over this one when the owner has not
    // asked for it.
    nint _frontWindow;
    /// <summary>
    /// WatchFront gives TryFront 3 s from the sighting.
    /// </summary>
    long _frontUntil;

    /// <summary>
    /// Taken whenever the receiver's window appears or is shown again while this window is
    /// in use or has only just stopped being.
    /// </summary>
    void WatchFront(nint receiverWindow, long foundAt)
    {
        // Ignored in the first 3 s after the form was built.
        if (_closed || foundAt - _builtAt < 3000)
        {
            return;
        }
        // Counted only if this window is active or was left within 2.5 s before the sighting:
        // found at tick 10000, a window left at 8000 counts, one left at 7000 does not.
        if (_active is false && (_deactivatedAt == 0 || _deactivatedAt < foundAt - 2500))
        {
            return;
        }
        _frontWindow = receiverWindow;
        _frontUntil = Environment.TickCount64 + 3000;
        _frontTimer.Start();
        TryFront();
    }

    /// <summary>
    /// While this window is still in front, or nothing is, it keeps polling until the 3 s run out.
    /// The first time another window is in front it acts once and stops: it takes the front back if
    /// that window is the receiver's, and leaves any other window alone.
    /// </summary>
    void TryFront()
    {
        if (_closed || _frontWindow == System.IntPtr.Zero || Environment.TickCount64 > _frontUntil)
        {
            _frontWindow = System.IntPtr.Zero;
            _frontTimer.Stop();
            return;
        }
        nint foreground = Native.GetForegroundWindow();
        if (foreground == Handle || foreground == System.IntPtr.Zero)
        {
            return;
        }
        if (foreground == _frontWindow)
        {
            bool won = Native.SetForegroundWindow(Handle);
            _log(won
                ? "[front] the receiver's video window opened in front of this window, which was in use: this window is in front again (the receiver's window was not touched)"
                : "[front] Windows did not let this window come back in front of the receiver's video window. Nothing is forced: a hidden receiver's window is put below this one in the order of windows instead");
            if (won is false)
            {
                _receiverWindow.Reassert();
            }
        }
        _frontWindow = System.IntPtr.Zero;
        _frontTimer.Stop();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // A cancelled close keeps the input where it is.
        if (e.Cancel)
        {
            return;
        }
        // The mouse and the keyboard are given back while the window is still alive.
        ReleaseInput();
    }

    /// <summary>
    /// A close, whatever asked for it: the timers stop, the input is given back and the
    /// receiver's window is put back as it was.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        if (_closed is false)
        {
            // Runs once, even if the closed event comes again.
            _closed = true;
            _log("[stop ] " + (CloseReasonText = e.CloseReason switch
            {
                CloseReason.WindowsShutDown => _signingOut
                    ? "Windows is signing the user out" : "Windows is shutting down",
                CloseReason.TaskManagerClosing => "the Task Manager or another program asked the program to close",
                CloseReason.ApplicationExitCall => "the program was told to close",
                _ => "the program's window was closed"
            }));
            // The place is saved before the window hides.
            SaveWindow();
            _statusTimer.Stop();
            _keepAwakeTimer.Stop();
            _armTimer.Stop();
            _hostTimer.Stop();
            _frontTimer.Stop();
            _languageTimer.Stop();
            _languageLightTimer.Stop();
            _buttonSteps = 0;
            _followPending = false;
            // With the filter removed, no key reaches the phone after the close.
            Application.RemoveMessageFilter(this);
            ReleaseInput();
            _hid.KeepAwake(false);
            Hide();
            // With _closed already set, WatchPicture removes this window as a viewer.
            WatchPicture();
            _receiverWindow.RestoreForExit();
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                // At shutdown the caller's hook runs last, after everything here is put back.
                ShutdownNow?.Invoke();
            }
        }
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Gives the mouse and the keyboard back to the computer and lets go of whatever is held
    /// down on the phone.
    /// </summary>
    public void ReleaseInput()
    {
        try
        {
            _input.ReleaseMouse();
            _input.EndTouch();
            _picture.ShowPointer(false, false);
            _input.ReleaseEverything();
        }
        finally
        {
            // The mouse keeper is released even if one of the steps above throws.
            if (_picture.MouseKeeper.Taken)
            {
                _picture.MouseKeeper.Release();
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Application.RemoveMessageFilter(this);
            _statusTimer.Dispose();
            _keepAwakeTimer.Dispose();
            _armTimer.Dispose();
            _hostTimer.Dispose();
            _frontTimer.Dispose();
            _languageTimer.Dispose();
            _languageLightTimer.Dispose();
            _tips.Dispose();
            _input.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// All three restart buttons and the diagnostics' fix button share one text and one enabled
    /// state, so a restart cannot be started from another place while one runs.
    /// </summary>
    void SetRestartButtons(string text, bool enabled)
    {
        foreach (Button button in new[] { _restartSide, _restartStuck, _picture.RestartButton })
        {
            button.Text = text;
            button.Enabled = enabled;
        }
        _diagFix.Enabled = enabled;
    }

    /// <summary>
    /// Restarts the receiver; returns null when it worked, or what went wrong.
    /// </summary>
    public async Task<string> RestartReceiverAsync()
    {
        // A second call during a restart is answered with a message and does nothing else.
        if (_restarting)
        {
            return Lang.T("Приёмник уже перезапускается.");
        }
        _restarting = true;
        _armedUntil = 0;
        SetRestartButtons(Lang.T("Перезапускаю…"), false);
        // long.MaxValue marks a restart in progress for ShowScreenState; clearing the screen key
        // makes the card be rebuilt on this pass.
        _awaitNewShowSince = long.MaxValue;
        _lastScreenKey = string.Empty;
        RefreshStatus();

        string failure;
        try
        {
            _log("[uxplay] restart asked from the page");
            // Runs off the window's thread; the code after the await resumes on it through the
            // form's synchronisation context.
            failure = await Task.Run(() => UxPlay.Restart());
            _log(failure == null ? "[uxplay] restarted" : "[uxplay] restart failed: " + failure);
        }
        catch (Exception ex)
        {
            _log($"[uxplay] restart failed: {ex}");
            failure = Lang.F("Не получилось перезапустить приёмник: {0}", ex.Message);
        }
        _restarting = false;
        // After success, only a picture newer than now counts as the new show; after failure
        // nothing is awaited.
        _awaitNewShowSince = failure == null ? Environment.TickCount64 : 0;
        _lastScreenKey = string.Empty;
        // The window may have closed during the restart; only the outcome is returned then.
        if (_closed || IsDisposed)
        {
            return failure;
        }
        SetRestartButtons(RestartLabel, true);

        long now = Environment.TickCount64;
        string note;
        if (failure == null)
        {
            _restartedAt = now;
            _restartedByItself = false;
            _goneSinceRestart = false;
            _restartFailedAt = 0;
            _lastScreenKey = string.Empty;
            note = Lang.T("Приёмник перезапущен. Теперь включите на iPhone «Повтор экрана» и выберите «uxplay-windows».");
        }
        else
        {
            _restartFailedAt = now;
            note = failure.Length > 0 ? failure : Lang.T("Не получилось перезапустить приёмник.");
        }
        SetText(_restartNote, note);
        // The stuck section repeats the note only for a failure.
        SetText(_stuckNote, _restartFailedAt != 0 ? note : string.Empty);
        RefreshStatus();
        return failure;
    }

    /// <summary>
    /// The panel's restart button: while the picture is alive it asks for a second press.
    /// </summary>
    async Task RestartSideClickedAsync()
    {
        if (_restarting)
        {
            return;
        }
        // One press is enough while the picture is not alive, or within 6 s of an arming press.
        if (_pictureAlive is false || Environment.TickCount64 < _armedUntil)
        {
            await RestartReceiverAsync();
            return;
        }
        _armedUntil = Environment.TickCount64 + 6000;
        _restartSide.Text = Lang.T("Нажмите ещё раз, чтобы перезапустить");
        // Restarted so that its 6.1 s count from this press.
        _armTimer.Stop();
        _armTimer.Start();
        Relayout();
    }

    /// <summary>Starts the receiver if it is not running; returns null, or what went wrong.</summary>
    public string StartReceiver()
    {
        // Read before the start, so a start made by this call is logged once.
        bool wasRunning = UxPlay.IsRunning();
        string failure = UxPlay.EnsureRunning();
        if (failure != null)
        {
            _log("[uxplay] " + failure);
            _picture.ShowCard(new CardContent("no-receiver", Lang.T("Программа UxPlay не запущена"),
                new[] { (false, failure) }, true, false, false));
        }
        else if (wasRunning is false)
        {
            _log($"[uxplay] started by the program (process {UxPlay.StartedByThisProgram}): the button in the window was pressed");
        }
        return failure;
    }

    /// <summary>
    /// One status pass. Bluetooth goes first because it updates the link flags the screen and press
    /// checks read; automatic restart goes before the screen because it may mark a restart whose
    /// new show the screen pass then awaits; the diagnostics come last, from what the earlier steps
    /// recorded.
    /// </summary>
    void RefreshStatus()
    {
        if (_closed || IsDisposed)
        {
            return;
        }
        HidStatus bluetooth = _hid.GetStatus();
        ScreenStatus screen = _grabber.GetStatus();
        ShowBluetoothState(bluetooth);
        ShowAutoRestart(_autoRestart.GetStatus(), screen);
        ShowScreenState(screen, bluetooth);

        ReceiverWindowStatus hiding = _receiverWindow.GetStatus();
        // The hider's state wins over the box; SetCheck keeps that from counting as the owner's
        // choice.
        SetCheck(_receiverWindowCheck, hiding.On);
        SetText(_receiverWindowProblem, hiding.Note);
        // Once the hider has no note, a dismissed note is forgotten, so the same note can bring
        // its card back later.
        if (hiding.Note.Length == 0)
        {
            _dismissedHideNote = string.Empty;
        }
        SetText(_diagHiding, hiding.OffForRun is false ? string.Empty
            : hiding.Note == ReceiverWindow.DoesNotFitNote
                ? Lang.T("Окно приёмника сейчас не прячется: оно не принимает нужный размер. Так будет до закрытия программы.")
                : Lang.T("Окно приёмника сейчас не прячется: со спрятанным окном картинка дважды подряд перестала обновляться. Так будет до закрытия программы."));

        ShowDiagnostics(screen, bluetooth);

        Size shape = _grabber.PictureSize;
        // The picture's shape is saved only while a picture is shown and only when it changed.
        if (_picture.ShowPicture && shape.Width > 0 && shape.Height > 0 && shape != _savedShape)
        {
            _savedShape = shape;
            _settings.PictureShape = shape;
        }
        InputStateChanged();
        TellHost();
        Relayout();
    }

    void DismissCard()
    {
        // The OK button: on the no-answer card it tells the press watcher the card was dismissed;
        // on any other it remembers the hider's current note, so the card for that note stays
        // away.
        CardContent card = _picture.Card;
        if (card != null && card.Id == "no-answer")
        {
            _presses.Dismiss();
        }
        else
        {
            _dismissedHideNote = _receiverWindow.GetStatus().Note;
        }
        RefreshStatus();
    }

    /// <summary>The card over a live picture: a stuck receiver, a phone that does not answer
    /// presses, or a receiver's window that is no longer hidden; null for none.</summary>
    CardContent OverPictureCard(bool stuck, ReceiverWindowStatus hiding, PressState presses)
    {
        if (stuck)
        {
            List<(bool, string)> lines = new List<(bool, string)>();
            if (hiding.OffForRun && hiding.Note == ReceiverWindow.OffForRunNote)
            {
                lines.Add((false, Lang.T("Со спрятанным окном приёмника картинка дважды подряд перестала обновляться. Программа вернула то окно на место и до своего закрытия больше его не прячет.")));
            }
            else if (hiding.Frozen)
            {
                lines.Add((false, Lang.T("Картинка перестала обновляться, пока окно приёмника было спрятано, поэтому программа вернула его на место. Когда картинка снова пойдёт, окно спрячется само.")));
            }
            lines.Add((false, Lang.T("Телефон передаёт экран, но картинка здесь стоит. Нажмите кнопку: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново.")));
            return new CardContent("stuck", Lang.T("Картинка не обновляется"), lines, false, true, false);
        }
        if (presses.CardDue)
        {
            return new CardContent("no-answer", Lang.T("Телефон не отвечает на нажатия"),
                new[] { (false, Diagnostics.CheckAssistiveTouch) }, false, false, true);
        }
        // The hiding-ended card needs the hider off for this run, with a note the owner has not
        // dismissed.
        if (hiding.OffForRun is false || hiding.Note.Length == 0 || hiding.Note == _dismissedHideNote)
        {
            return null;
        }
        return new CardContent("hiding-ended", Lang.T("Окно приёмника не спрятано"),
            new[] { (false, hiding.Note) }, false, false, true);
    }

    /// <summary>
    /// Adds each parent's location up to the form, giving the control's rectangle in the form's
    /// client coordinates.
    /// </summary>
    Rectangle PlaceInWindow(Control control)
    {
        Rectangle place = new Rectangle(Point.Empty, control.Size);
        for (Control at = control; at != null && at != this; at = at.Parent)
        {
            place.Offset(at.Location);
        }
        return place;
    }

    /// <summary>
    /// Drops a trailing bracketed part and the spaces before it: a host reported as "Phone [x]"
    /// gives "Phone", and null gives an empty name.
    /// </summary>
    static string PhoneName(HidStatus bluetooth) =>
        Regex.Replace(bluetooth.Host ?? string.Empty, @"\s*\[.*\]$", string.Empty);

    /// <summary>
    /// Hands Diagnostics.Judge a snapshot of what the status pass learned, then paints the seven
    /// lines, the fix button and the column's light from its verdict. MainCause is 1-based with 0
    /// for none, so link n sits at index n - 1.
    /// </summary>
    void ShowDiagnostics(ScreenStatus screen, HidStatus bluetooth)
    {
        // Whole seconds since a tick, 0 for a tick of 0: 2500 ms give 2.
        static int Seconds(long since, long now) => since != 0 ? (int)((now - since) / 1000) : 0;

        _network.Refresh();
        long now = Environment.TickCount64;
        bool connected = bluetooth.Connected && bluetooth.MouseSubscribers > 0;
        DiagResult result = Diagnostics.Judge(new DiagInput(
            screen.UxPlayRunning,
            Seconds(_receiverRunsSince, now),
            _network.Latest,
            screen.Connections,
            screen.State,
            Seconds(_oneConnectionSince, now),
            Seconds(_videoNoWindowSince, now),
            _staleWindowNow,
            _waitingNow,
            _picture.ShowPicture,
            screen.StaleSeconds,
            _stuckNow,
            _stillNow,
            _receiverWindow.IsHidden,
            bluetooth.PhoneAsleep,
            connected && bluetooth.TargetIsPhone,
            connected && !bluetooth.TargetIsPhone,
            bluetooth.Error,
            PhoneName(bluetooth),
            _extended && connected && bluetooth.TargetIsPhone && !bluetooth.PointReady,
            _pressState.Verdict,
            _pressState.Unanswered));

        SetText(_diagSummary, result.Summary);
        _diagSummary.ForeColor = result.MainCause == 0 ? Look.Muted : Look.Warn;
        for (int i = 0; i < result.Links.Length; i++)
        {
            DiagLink link = result.Links[i];
            bool isMain = link.Number == result.MainCause;
            // Unknown is grey, then good, then unsure as a warning, else bad.
            _diagLines[i].Dot = link.Unknown ? Look.Footer : link.Ok ? Look.Good : link.Unsure ? Look.Warn : Look.Bad;
            _diagLines[i].Value = link.Found;
            string note = link.Note;
            if (link.Do.Length > 0)
            {
                note = (note.Length > 0 ? note + " " : string.Empty) + Lang.T("Что сделать: ") + link.Do;
            }
            if (isMain)
            {
                note = (link.Unsure ? Lang.T("Возможная причина. ") : Lang.T("Главная причина. ")) + note;
            }
            SetText(_diagNotes[i], note);
            _diagNotes[i].ForeColor = isMain ? Look.Text : Look.Muted;
        }
        SetShown(_diagFix, result.CanFix);

        DiagLink main = result.MainCause == 0 ? null : result.Links[result.MainCause - 1];
        // The light follows the main cause only: no cause is good, an unsure one a warning, a
        // certain one bad.
        _light.Light = main == null ? Look.Good : main.Unsure ? Look.Warn : Look.Bad;
        Tip(_light, main == null
            ? result.Summary
            : (main.Unsure
                  ? Lang.F("Возможная неполадка. {0}: {1}.", main.Name, main.Found)
                  : Lang.F("Неполадка. {0}: {1}.", main.Name, main.Found))
              + (main.Do.Length > 0 ? " " + main.Do : string.Empty)
              + Lang.T(" Нажмите на огонёк — откроется «Диагностика»."));

        bool sure = main != null && !main.Unsure;
        // A pass is logged when the check button asked for it, when the main cause changed, or
        // when the same cause became certain or uncertain.
        if (_diagWhy.Length > 0)
        {
            _log("[diag ] " + _diagWhy + ": " + result.LogLine);
        }
        else if (result.MainCause != _diagMainCause)
        {
            _log("[diag ] " + (_diagMainCause >= 0
                ? $"the main cause changed from {_diagMainCause} to {result.MainCause}"
                : "first look") + ": " + result.LogLine);
        }
        else if (main != null && sure != _diagMainSure)
        {
            _log($"[diag ] the main cause {result.MainCause} is now {(sure ? "certain" : "only a possible one")}: {result.LogLine}");
        }
        _diagWhy = string.Empty;
        _diagMainCause = result.MainCause;
        _diagMainSure = sure;
    }

    /// <summary>The diagnostics' "check" button: reads the network again, then looks.</summary>
    async Task DiagCheckAsync()
    {
        // Ignores presses while a check is running.
        if (_diagChecking)
        {
            return;
        }
        _diagChecking = true;
        _diagCheck.Text = Lang.T("Проверяю…");
        _diagCheck.Enabled = false;
        try
        {
            await Task.Run(() => _network.ReadNow());
        }
        catch (Exception ex)
        {
            _log("[diag ] " + ex.GetType().Name + ": " + ex.Message);
        }
        _diagChecking = false;
        if (_closed || IsDisposed)
        {
            return;
        }
        _diagCheck.Text = Lang.T("Проверить");
        _diagCheck.Enabled = true;
        // Makes the pass that follows log its result whatever changed.
        _diagWhy = "«Проверить» was pressed";
        RefreshStatus();
    }

    static string FormatAge(int seconds)
    {
        // Under a minute in seconds, under an hour in whole minutes, then in whole hours: 59 gives
        // 59 s, 150 gives 2 min and 7300 gives 2 h.
        if (seconds < 60)
        {
            return Lang.F("{0} с", seconds);
        }
        int minutes = seconds / 60;
        if (minutes >= 60)
        {
            return Lang.F("{0} ч", minutes / 60);
        }
        return Lang.F("{0} мин", minutes);
    }

    void ShowBluetoothState(HidStatus bluetooth)
    {
        // Connected means the link is up and something subscribes to its mouse reports.
        bool connected = bluetooth.Connected && bluetooth.MouseSubscribers > 0;
        string phone = PhoneName(bluetooth);
        if (connected && bluetooth.TargetIsPhone)
        {
            _bluetoothLine.Dot = Look.Good;
            _bluetoothLine.Value = Lang.T("подключён") + (phone.Length > 0 ? " — " + phone : string.Empty);
            SetText(_bluetoothHint, string.Empty);
        }
        else if (connected)
        {
            _bluetoothLine.Dot = Look.Warn;
            _bluetoothLine.Value = Lang.T("подключаюсь…");
            SetText(_bluetoothHint, string.Empty);
        }
        else
        {
            _bluetoothLine.Dot = Look.Bad;
            _bluetoothLine.Value = Lang.T("нет");
            SetText(_bluetoothHint, string.IsNullOrEmpty(bluetooth.Error)
                ? Lang.T("На iPhone: Настройки → Bluetooth → нажмите «PC» в списке «Мои устройства». Bluetooth на телефоне должен быть включён.")
                : bluetooth.Error);
        }

        // A change of the link's Extended flag applies the mode again, which shows or hides the
        // mode controls.
        if (_extended != bluetooth.Extended)
        {
            _extended = bluetooth.Extended;
            ApplyMode();
        }

        bool ready = connected && bluetooth.TargetIsPhone;
        if (_bluetoothReady != ready)
        {
            _bluetoothReady = ready;
            // When the phone stops taking keys, a language chord still held is ended on the link.
            if (_bluetoothReady is false)
            {
                _hid.EndLanguageHold("the phone is no longer connected over Bluetooth");
            }
            InputStateChanged();
        }
        // Point mode is offered but the phone has not accepted it yet: the owner is pointed to
        // mouse mode.
        SetText(_pointHint, _extended && ready && !bluetooth.PointReady
            ? Lang.T("Телефон пока не принял «нажатие в точку». Пользуйтесь «режимом мыши».")
            : string.Empty);
    }

    void ShowAutoRestart(AutoRestartStatus auto, ScreenStatus screen)
    {
        SetCheck(_autoRestartCheck, auto.On);
        if (_autoShown != auto.On)
        {
            // Not logged on the first pass or while a choice is stored; only a change the program
            // made by itself is logged.
            if (_autoShown.HasValue && _settings.AutoRestartChoice.HasValue is false)
            {
                _log("[auto ] automatic restart is now " + (auto.On ? "on" : "off") +
                     ": no choice stored, and the receiver " +
                     (auto.On ? "was started by this program" : "is not one this program started"));
            }
            _autoShown = auto.On;
        }

        // Each automatic restart is handled once, by its LastAt text.
        if (auto.LastAt == null || auto.LastAt == _toldAutoRestart)
        {
            return;
        }
        _toldAutoRestart = auto.LastAt;
        int age = auto.LastAgeSeconds.GetValueOrDefault();
        // A restart 3 minutes old or older is no longer reported.
        if (age >= 180)
        {
            return;
        }
        // Turns the restart's age into a tick on this clock: 12 s old at tick 500000 gives 488000.
        long at = Environment.TickCount64 - age * 1000L;
        if (auto.LastOk != true)
        {
            _restartFailedAt = at;
            SetText(_restartNote, Lang.T("Показ оборвался, но перезапустить приёмник автоматически не получилось. ") + (auto.LastError ?? string.Empty));
            return;
        }
        // A picture that changed after the restart means the new show has already come, so nothing
        // is marked.
        if (screen.State == "ok" && _grabber.LastChangeTick > at)
        {
            return;
        }
        _restartedAt = at;
        _restartedByItself = true;
        _goneSinceRestart = false;
        _restartFailedAt = 0;
        _lastScreenKey = string.Empty;
        _awaitNewShowSince = at;
        SetText(_restartNote, AutoRestarted);
        SetText(_stuckNote, string.Empty);
    }

    /// <summary>
    /// Decides from the screen status, the grabber and the press record whether the picture is
    /// live, stuck, still or absent, updates the panel lines and the restart notes, and chooses the
    /// card shown over or instead of the picture.
    /// </summary>
    void ShowScreenState(ScreenStatus screen, HidStatus bluetooth)
    {
        long now = Environment.TickCount64;
        bool streaming = screen.State == "ok";
        long lastChange = _grabber.LastChangeTick;
        _phoneAsleep = bluetooth.PhoneAsleep;
        // A restart is running right now.
        bool restarting = _awaitNewShowSince == long.MaxValue;
        // The await ends at the first picture newer than the restart; while a restart runs,
        // nothing can end it.
        if (_awaitNewShowSince != 0 && restarting is false && streaming && _grabber.HasPicture && lastChange > _awaitNewShowSince)
        {
            _awaitNewShowSince = 0;
            _log("[screen] a picture of a new show arrived after the receiver's restart");
        }
        bool waiting = _awaitNewShowSince != 0;
        // Live means a stream with a picture and no new show awaited.
        bool live = streaming && _grabber.HasPicture && !waiting;
        bool stopped = screen.State is "no-stream" or "no-video";

        // Acts on the picture since it last changed.
        int acts;
        long firstAct;
        lock (_acts)
        {
            // Acts before the last picture change were answered by it and are dropped.
            _acts.RemoveAll(at => at <= lastChange);
            acts = _acts.Count;
            firstAct = acts > 0 ? _acts[0] : now;
        }
        // Two presses or more with no picture since, the first at least 130 s ago, on a show with
        // two or more connections and an awake phone, count as a stuck receiver.
        bool frozenByActs = streaming && !waiting && screen.Connections >= 2 && acts >= 2 && now - firstAct >= 130000 && !bluetooth.PhoneAsleep;
        if (frozenByActs != _frozenByActs)
        {
            _frozenByActs = frozenByActs;
            _log(frozenByActs
                ? $"[screen] no new picture at all for {(now - lastChange) / 1000} s although the picture was pressed {acts} times in that time (first {(now - firstAct) / 1000} s ago): the receiver seems stuck"
                : "[screen] the picture is no longer taken for stuck after presses");
        }

        ReceiverWindowStatus hiding = _receiverWindow.GetStatus();
        // When the hidden receiver window seems frozen, the hider is told why; if it acted, its
        // status is read again so that hiding.Frozen below reflects it.
        if (streaming && !waiting && !bluetooth.PhoneAsleep && hiding.Hidden && (screen.Stuck || frozenByActs))
        {
            string why = frozenByActs
                ? $"no new picture at all for {(now - lastChange) / 1000} s although the picture was pressed {acts} times in that time"
                : "no new picture since this mirroring session began";
            if (_receiverWindow.FrozenWhileHidden(why))
            {
                hiding = _receiverWindow.GetStatus();
            }
        }
        bool stuck = streaming && !waiting && !bluetooth.PhoneAsleep && (screen.Stuck || frozenByActs || hiding.Frozen);

        PressState presses = _presses.Get(now);
        // Press verdicts count only over a live, unstuck picture with the link up and the phone
        // awake; otherwise the record is wiped.
        if (!live || stuck || !_bluetoothReady || bluetooth.PhoneAsleep)
        {
            _presses.Reset();
            presses = default;
        }
        _pressState = presses;
        if (presses.Verdict != _pointerTold)
        {
            _log(presses.Verdict switch
            {
                PointerVerdict.Answered => "[press] a new picture followed a press: the phone answers presses",
                PointerVerdict.NotAnswered => $"[press] {presses.Unanswered} presses in a row, over {presses.OverMs / 1000} s, were followed by no new picture: the phone does not seem to answer presses (is AssistiveTouch on?). The receiver is not blamed for that",
                PointerVerdict.NotAnsweredAlive => $"[press] the picture changed by itself although {presses.Unanswered} presses in a row got no answer: the picture arrives and the phone ignores the pointer (AssistiveTouch is probably off)",
                _ => "[press] what was seen about presses is void (no live picture, a stuck picture, no Bluetooth, or the phone is locked)"
            });
            _pointerTold = presses.Verdict;
        }

        // Still: live and not stuck, two or more connections, unchanged for 60 s or more, and the
        // phone awake.
        bool still = live && !stuck && screen.Connections >= 2 && screen.StaleSeconds >= 60 && !bluetooth.PhoneAsleep;
        _picture.ShowPicture = live;
        _picture.Faded = stuck;
        SetShown(_stuckSection, stuck);
        if (still)
        {
            SetText(_stillNote, hiding.Hidden ? StillNoteHidden : StillNoteUsual);
        }
        SetShown(_stillNote, still);
        // Example: a live picture last changed 4 s ago is alive; at 11 s it is not, and one press
        // restarts.
        _pictureAlive = live && !stuck && !still && now - lastChange < 10000;

        // Stuck is a warning, live is good, a stream still loading is a warning, anything else
        // bad.
        _screenLine.Dot = stuck ? Look.Warn : live ? Look.Good : streaming && !waiting ? Look.Warn : Look.Bad;
        string unchanged = screen.StaleSeconds >= 5
            ? Lang.F(" (не менялась {0})", FormatAge(screen.StaleSeconds))
            : string.Empty;
        _screenLine.Value = restarting ? Lang.T("приёмник перезапускается…")
            : waiting ? Lang.T("нет")
            : stuck ? Lang.T("не обновляется")
            : live ? Lang.T("есть") + unchanged
            : streaming ? Lang.T("загружаю…")
            : stopped ? Lang.T("остановилась")
            : Lang.T("нет");

        // The restart note stays until the stream has gone and a live picture has come back, or
        // until 180 s pass while nothing is awaited.
        if (_restartedAt != 0)
        {
            if (!streaming || waiting)
            {
                _goneSinceRestart = true;
            }
            if ((live && !stuck && _goneSinceRestart) || (!waiting && now - _restartedAt >= 180000))
            {
                _restartedAt = 0;
                _restartedByItself = false;
                SetText(_restartNote, RestartNoteUsual);
            }
        }
        // The failure note is cleared once a live picture runs 30 s past the failure.
        if (_restartFailedAt != 0 && live && !stuck && now - _restartFailedAt >= 30000)
        {
            _restartFailedAt = 0;
            SetText(_restartNote, RestartNoteUsual);
            SetText(_stuckNote, string.Empty);
        }

        // Each since-tick starts at the first pass its condition holds and goes back to 0 as soon
        // as it stops.
        _oneConnectionSince = screen.Connections != 1 ? 0 : _oneConnectionSince == 0 ? now : _oneConnectionSince;
        _videoNoWindowSince = screen.Connections < 2 || screen.State != "no-window" ? 0 : _videoNoWindowSince == 0 ? now : _videoNoWindowSince;
        _receiverRunsSince = !screen.UxPlayRunning ? 0 : _receiverRunsSince == 0 ? now : _receiverRunsSince;
        _stuckNow = stuck;
        _stillNow = still;
        _waitingNow = waiting;

        _picture.CardAge = stopped && !waiting
            ? Lang.F("Картинка не обновляется уже {0}.", FormatAge(screen.StaleSeconds))
            : string.Empty;
        // With a stream, the card is the one over the picture, recomputed every pass; the rest of
        // the method builds the card shown instead of the picture.
        if (streaming && !waiting)
        {
            _showSeen = true;
            _noStreamSince = 0;
            _staleWindowNow = false;
            _lastScreenKey = "ok";
            _picture.ShowCard(OverPictureCard(stuck, hiding, presses));
            return;
        }

        // The input is told the picture is gone.
        _input.PictureGone();
        if (screen.State != "no-stream")
        {
            _noStreamSince = 0;
        }
        else if (_noStreamSince == 0)
        {
            _noStreamSince = now;
        }
        // An ended show is 2.5 s of no stream; the automatic restart is taken as coming within the
        // first 15 s of no stream, while its box is ticked and no restart has failed.
        bool showEnded = !waiting && _noStreamSince != 0 && now - _noStreamSince >= 2500;
        _staleWindowNow = showEnded;
        bool autoComing = showEnded && _autoRestartCheck.Checked && _restartFailedAt == 0 && now - _noStreamSince < 15000;
        string state = waiting ? "restarted" : screen.State;
        bool asleep = !waiting && stopped && bluetooth.PhoneAsleep;
        bool restartedLately = waiting || (_restartedAt != 0 && now - _restartedAt < 180000);

        // Every value the card's text depends on is in the key; with the same key nothing is
        // rebuilt, and the last card is shown again only if none is up.
        string key = $"{state}|{restarting}|{screen.UxPlayRunning}|{asleep}|{restartedLately}|{_restartedByItself}|{_showSeen}|{showEnded}|{autoComing}|{_keepAwake.Checked}";
        if (key == _lastScreenKey)
        {
            if (_picture.Card == null)
            {
                _picture.ShowCard(_card);
            }
            return;
        }
        _lastScreenKey = key;

        List<(bool, string)> lines = new List<(bool, string)>();
        void Say(string text) => lines.Add((false, text));
        // Numbered steps start from 1 for each call.
        void Steps(IEnumerable<string> items)
        {
            int number = 0;
            foreach (string item in items)
            {
                lines.Add((true, $"{++number}. {item}"));
            }
        }

        string phoneStopped = Lang.T("iPhone сам выключил повтор экрана — так бывает, когда он блокируется или его экран гаснет.");
        string id;
        string title;
        bool startButton = false;
        bool restartButton = false;
        // The first matching case wins, in this order: a restart running, no receiver, a minimized
        // receiver window, an ended show, a locked phone, then the screen's own state.
        if (restarting)
        {
            id = "restarting";
            title = Lang.T("Перезапускаю приёмник…");
            Say(Lang.T("Подождите несколько секунд. Потом повтор экрана надо будет включить на iPhone заново."));
        }
        else if (!screen.UxPlayRunning)
        {
            id = "no-receiver";
            title = Lang.T("Программа UxPlay не запущена");
            Say(Lang.T("Она принимает картинку с телефона. Нажмите кнопку ниже — она запустится."));
            startButton = true;
        }
        else if (state == "minimized")
        {
            id = "minimized";
            title = Lang.T("Окно с экраном телефона свёрнуто");
            Say(Lang.T("Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрыть другими окнами, но нельзя сворачивать."));
        }
        else if (showEnded && autoComing)
        {
            id = "show-ended-auto";
            title = Lang.T("Показ прервался");
            Say(phoneStopped + Lang.T(" Программа сейчас сама перезапустит приёмник — подождите несколько секунд."));
        }
        else if (showEnded)
        {
            id = "show-ended-stuck";
            title = Lang.T("Показ прервался");
            Say(phoneStopped + Lang.T(" Разблокировка показ не возвращает. Сделайте два шага:"));
            Steps(new[]
            {
                Lang.T("Нажмите кнопку «Перезапустить приёмник» ниже."),
                Lang.T("На iPhone откройте Пункт управления, нажмите «Повтор экрана» и выберите «uxplay-windows».")
            });
            if (!_keepAwake.Checked)
            {
                Say(KeepAwakeTip);
            }
            restartButton = true;
        }
        else if (asleep)
        {
            id = "asleep";
            title = Lang.T("iPhone заблокирован");
            Say(Lang.T("Пока экран телефона погашен, он не передаёт картинку. Разблокируйте iPhone. Если картинка не вернулась сама, включите повтор экрана заново:"));
            Steps(MirrorAgain);
            Say(KeepAwakeTip);
        }
        else if (state == "no-stream")
        {
            id = "no-stream";
            title = Lang.T("Показ прервался");
            Say(Lang.T("Повтор экрана на iPhone выключился. Проверяю приёмник…"));
        }
        else if (state == "no-video")
        {
            id = "no-video";
            title = Lang.T("Передача экрана остановилась");
            Say(Lang.T("iPhone ещё подключён к компьютеру, но картинку больше не присылает. Так бывает, когда экран телефона гас. Включите повтор экрана заново:"));
            Steps(MirrorAgain);
            Say(Lang.T("Картинка вернётся сама через пару секунд. ") + KeepAwakeTip);
        }
        else if (state == "black")
        {
            id = "black";
            title = Lang.T("Картинка с телефона чёрная");
            Say(Lang.T("Разблокируйте iPhone. Если экран включён, а здесь всё равно темно — выведите окно «AirPlay Video Stream» на передний план."));
        }
        else
        {
            // Example: a show seen earlier, with no restart in the last 180 s, gives the
            // show-ended card; right after a restart by the program it gives restarted-by-itself.
            bool ended = _showSeen && !restartedLately;
            id = restartedLately ? (_restartedByItself ? "restarted-by-itself" : "restarted") : ended ? "show-ended" : "no-picture";
            title = restartedLately ? Lang.T("Приёмник перезапущен") : ended ? Lang.T("Показ прервался") : Lang.T("Нет картинки с телефона");
            Say(ended
                ? Lang.T("Повтор экрана на iPhone выключился. Если вы не выключали его сами — так бывает, когда телефон блокируется или его экран гаснет; разблокировка показ не возвращает. Включите его заново:")
                : !restartedLately ? Lang.T("Включите на iPhone повтор экрана:")
                : _restartedByItself ? Lang.T("Показ оборвался, и программа сама перезапустила приёмник. Включите на iPhone повтор экрана:")
                : Lang.T("Теперь включите на iPhone повтор экрана:"));
            Steps(new[]
            {
                Lang.T("Откройте Пункт управления (проведите вниз от правого верхнего угла экрана)."),
                Lang.T("Нажмите «Повтор экрана» (два прямоугольника)."),
                Lang.T("Выберите в списке «uxplay-windows».")
            });
            Say(Lang.T("Картинка появится здесь сама через пару секунд."));
            if (ended && !_keepAwake.Checked)
            {
                Say(KeepAwakeTip);
            }
        }
        _card = new CardContent(id, title, lines, startButton, restartButton, false);
        _picture.ShowCard(_card);
    }

    /// <summary>
    /// Everything the window shows, as plain values: every named control, the window, the
    /// panel, the picture, the card, the mouse and the language state.
    /// </summary>
    public Dictionary<string, object> Describe()
    {
        List<Dictionary<string, object>> controls = new List<Dictionary<string, object>>();
        // Sorted by name in ordinal order, so the list comes out the same way every time.
        foreach ((string name, Control control) in _named.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            Dictionary<string, object> entry = new Dictionary<string, object>
            {
                ["name"] = name,
                ["kind"] = control switch
                {
                    Button => "button",
                    CheckBox => "checkbox",
                    TrackBar => "slider",
                    DotLine => "status",
                    Stack => "section",
                    Panel => "panel",
                    _ => "text"
                },
                ["text"] = control is DotLine status ? status.Value : control is IconButton ? control.AccessibleName : control.Text,
                ["enabled"] = control.Enabled,
                ["visible"] = _shown.Is(control),
                ["place"] = Numbers(PlaceInWindow(control))
            };
            if (_tipTexts.TryGetValue(control, out string tip))
            {
                entry["tooltip"] = tip;
            }
            if (control is CheckBox box)
            {
                entry["checked"] = box.Checked;
            }
            if (control is TrackBar slider)
            {
                entry["value"] = slider.Value / 20d;
            }
            if (control is DotLine line)
            {
                // Any colour other than the three named ones reads as bad.
                entry["dot"] = line.Dot == Look.Good ? "good" : line.Dot == Look.Warn ? "wait" : line.Dot == Look.Footer ? "unknown" : "bad";
                entry["caption"] = line.Caption;
                entry["captionFits"] = line.CaptionFits;
            }
            if (control is Button button)
            {
                entry["highlighted"] = control is IconButton lit ? lit.Active : button.BackColor == Look.Accent;
                entry["keepsKeyboard"] = control is NoFocusButton;
            }
            if (control is IconButton icon)
            {
                entry["icon"] = icon.HasIcon;
                entry["caption"] = icon.Caption;
                entry["accessibleName"] = icon.AccessibleName;
                if (!icon.Light.IsEmpty)
                {
                    entry["light"] = icon.Light == Look.Good ? "good" : icon.Light == Look.Bad ? "bad" : "wait";
                }
            }
            controls.Add(entry);
        }

        CardContent card = _picture.Card;
        Rectangle pictureRect = _picture.PictureRect;
        Rectangle pictureOnScreen = pictureRect.IsEmpty ? Rectangle.Empty : _picture.RectangleToScreen(pictureRect);
        IMouseKeeper keeper = _picture.MouseKeeper;
        // A minimized or maximized window reports its normal bounds.
        Rectangle place = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;

        return new Dictionary<string, object>
        {
            ["window"] = new Dictionary<string, object>
            {
                ["handle"] = Handle.ToInt64(),
                ["title"] = Text,
                ["bounds"] = Numbers(place),
                ["boundsOnTheScreen"] = Numbers(new Rectangle(place.Location - _quietShift, place.Size)),
                ["client"] = new[] { ClientSize.Width, ClientSize.Height },
                ["minimum"] = new[] { MinimumSize.Width, MinimumSize.Height },
                ["state"] = WindowState.ToString().ToLowerInvariant(),
                ["visible"] = Visible,
                ["active"] = _active,
                ["inTaskbar"] = ShowInTaskbar,
                ["dpi"] = this.Dpi()
            },
            ["panel"] = new Dictionary<string, object>
            {
                ["open"] = _panelOpen,
                ["how"] = !_panelOpen ? "closed" : _panelBeside ? "beside" : "over",
                ["widenedBy"] = _panelWidenedBy,
                ["shiftedBy"] = _panelShiftedBy,
                ["width"] = PanelWidth,
                ["scrolledTo"] = -_sidePanel.AutoScrollPosition.Y,
                ["inWindow"] = Numbers(new Rectangle(_sidePanel.Location, _sidePanel.Size))
            },
            ["column"] = new Dictionary<string, object>
            {
                ["inWindow"] = Numbers(new Rectangle(_column.Location, _column.Size)),
                ["iconFont"] = Look.IconFontName
            },
            ["mode"] = _input.PointMode ? "point" : "mouse",
            ["extended"] = _extended,
            ["keyboardCaptured"] = _input.HasKeyboard,
            ["mouseCaptured"] = _input.Captured,
            ["touching"] = _input.Touching,
            ["speed"] = _input.Speed,
            ["picture"] = new Dictionary<string, object>
            {
                ["shown"] = _picture.ShowPicture,
                ["faded"] = _picture.Faded,
                ["highlighted"] = _picture.Highlight,
                ["view"] = new[] { _picture.ClientSize.Width, _picture.ClientSize.Height },
                ["viewInWindow"] = Numbers(new Rectangle(_picture.Location, _picture.Size)),
                ["rect"] = Numbers(pictureRect),
                ["rectOnScreen"] = Numbers(pictureOnScreen),
                ["source"] = new[] { _grabber.PictureSize.Width, _grabber.PictureSize.Height },
                ["version"] = _grabber.PictureVersion,
                ["tip"] = _picture.Tip,
                ["tipLeftMs"] = _picture.TipLeftMs,
                ["problem"] = _picture.ShowPicture ? _picture.Problem : string.Empty,
                ["pointer"] = new Dictionary<string, object>
                {
                    ["visible"] = _picture.PointerVisible,
                    ["down"] = _picture.PointerDown
                }
            },
            ["card"] = card == null ? null : new Dictionary<string, object>
            {
                ["id"] = card.Id,
                ["title"] = card.Title,
                ["age"] = _picture.CardAge,
                ["textHeight"] = _picture.CardTextHeight,
                ["text"] = string.Join("\n", card.Lines.Select(cardLine => cardLine.Text)),
                ["startButton"] = card.StartButton,
                ["restartButton"] = card.RestartButton,
                ["okButton"] = card.OkButton,
                ["overPicture"] = _picture.ShowPicture,
                ["inView"] = Numbers(_picture.CardBounds)
            },
            ["controls"] = controls,
            ["mouse"] = new Dictionary<string, object>
            {
                ["kind"] = keeper.GetType().Name,
                ["taken"] = keeper.Taken,
                ["hidden"] = keeper.Hidden,
                ["clip"] = keeper.Taken && keeper.Clip is Rectangle clip ? Numbers(clip) : null
            },
            ["language"] = new Dictionary<string, object>
            {
                ["followsWindows"] = _followCheck.Checked,
                ["phoneLayout"] = _phoneLayout.ToString("X8"),
                ["windowsLayout"] = WindowsLayout().ToString("X8"),
                ["inStep"] = WindowsLayout() == _phoneLayout,
                ["code"] = _language.Caption,
                ["sent"] = _languageSent,
                ["notSent"] = _languageNotSent,
                ["waiting"] = _buttonSteps > 0 || _followPending,
                ["keysHeld"] = _input.KeysHeld,
                ["lit"] = _language.Active,
                ["holding"] = _input.LanguageHoldActive
            },
            ["presses"] = new Dictionary<string, object>
            {
                ["verdict"] = _pressState.Verdict.ToString(),
                ["unanswered"] = _pressState.Unanswered,
                ["cardDue"] = _pressState.CardDue
            },
            ["stateLight"] = new Dictionary<string, object>
            {
                ["colour"] = _light.Light == Look.Good ? "good" : _light.Light == Look.Bad ? "bad" : _light.Light == Look.Warn ? "warn" : "wait",
                ["says"] = _tipTexts.TryGetValue(_light, out string says) ? says : string.Empty
            },
            ["receiverWindow"] = _receiverWindow.GetStatus(),
            ["restartAsksTwice"] = _pictureAlive,
            ["diagnostics"] = new Dictionary<string, object>
            {
                ["mainCause"] = _diagMainCause,
                ["canFix"] = _shown.IsItself(_diagFix)
            }
        };
    }

    /// <summary>
    /// A rectangle as x, y, width and height.
    /// </summary>
    static int[] Numbers(Rectangle box) => new[] { box.X, box.Y, box.Width, box.Height };
}
