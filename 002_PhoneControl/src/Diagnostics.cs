/*
 * Turns one snapshot of readings (DiagInput) into a DiagResult holding seven numbered links:
 * receiver, network, phone, video, picture, Bluetooth and pointer. Judge builds each link in that
 * order, and later links read earlier ones: the picture link checks whether the video link passed,
 * and the pointer link checks the Bluetooth and picture links. It then takes the first link that
 * is not Ok as the lead cause. It rewrites red links after it, up to the picture link, so they
 * point back to it. It also builds a summary sentence and reports whether the lead offers the fix
 * button. Each link carries a translated text for the user and a fixed English finding string.
 */
namespace PhoneControl;

/// <summary>
/// Главная страница — чек-лист «почему не работает», и общий список причин для поддержки.
///
/// Идея одна: надо указать не обо всём сразу, а о самом раннем сломанном звене. Всё,
/// что после него сломано, — следствие, а не причина: если телефон не виден в
/// Пункте управления, бессмысленно говорить о чёрной картинке. Поэтому пункты идут
/// от приёмника к iPhone, и после первой же неисправности дальше проверка затенена —
/// написать «дальше проверять нечего».
///
/// Здесь только рассуждение. Как пункту выглядеть — в UI.
/// </summary>
internal static class Diagnostics
{
    /// <summary>
    /// Shared advice for the phone-not-connected link, which appends its own hint about the same
    /// Wi‑Fi network.
    /// </summary>
    private static string MirrorOn => Lang.T(
        "На iPhone: Пункт управления → «Повтор экрана» → «uxplay-windows».");

    /// <summary>
    /// Shared advice for every link that sets CanFix to true: ports not opened, stale window, no
    /// video window and frozen picture.
    /// </summary>
    private static string FixByRestart => Lang.T(
        "Нажмите «Исправить»: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново.");

    /// <summary>
    /// Used here as the advice when the pointer verdict is NotAnswered.
    /// </summary>
    public static string CheckAssistiveTouch => Lang.T(
        "Проверьте AssistiveTouch на iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch. На экране телефона должен появиться кружок.");

    /// <summary>
    /// Shows whole units only, using integer division, so 45 gives "45 с", 150 gives "2 мин", 3599
    /// gives "59 мин" and 7300 gives 121 minutes, shown as "2 ч".
    /// </summary>
    public static string Age(int seconds)
    {
        if (seconds < 60) return Lang.F("{0} с", seconds);
        var m = seconds / 60;
        return m < 60 ? Lang.F("{0} мин", m) : Lang.F("{0} ч", m / 60);
    }

    /// <summary>
    /// Uses only the fields of x and keeps no state between calls, so the same input always gives
    /// the same links, lead and summary.
    /// </summary>
    public static DiagResult Judge(DiagInput x)
    {
        // Slot i holds the link numbered i + 1, and every slot is assigned before the scan below
        // relies on that mapping.
        var d = new DiagLink[7];

        // A running receiver gets an ok link with empty note and advice, so only a stopped
        // receiver has text to show.
        d[0] = x.ReceiverRuns
            ? new DiagLink(1, Lang.T("Приёмник"), true, Lang.T("запущен"),
                "", "", false, "receiver ok")
            : new DiagLink(1, Lang.T("Приёмник"), false, Lang.T("не запущен"),
                Lang.T("Программа uxplay-windows принимает картинку с телефона."),
                Lang.T("Нажмите «Запустить UxPlay» на карточке."),
                false, "receiver RED (not running)");

        // ── 2. Сеть ──────────────────────────────────────────────────────────
        var netKind = x.Network?.Kind ?? "reading";
        // True only when a network reading exists and its name is non-empty, so a null or empty
        // name gets the "no name" wording.
        var hasName = x.Network?.Name is { Length: > 0 };
        string netFound;
        // A missing network reading counts as "reading". Any kind other than the four known ones
        // falls to the "could not find out" text.
        switch (netKind)
        {
            case "wifi":
                netFound = hasName ? Lang.F("Wi‑Fi «{0}»", x.Network!.Name) : Lang.T("Wi‑Fi (имя узнать не удалось)");
                break;
            case "cable":
                netFound = hasName ? Lang.F("кабель ({0})", x.Network!.Name) : Lang.T("кабель");
                break;
            case "none":
                netFound = Lang.T("компьютер не в сети"); break;
            case "reading":
                netFound = Lang.T("проверяю…"); break;
            default:
                netFound = Lang.T("узнать не удалось"); break;
        }

        string netMeans;
        switch (netKind)
        {
            case "wifi": netMeans = Lang.T("iPhone должен быть в этой же сети Wi‑Fi."); break;
            case "cable": netMeans = Lang.T("Компьютер подключён к сети кабелем. iPhone должен быть в Wi‑Fi той же сети (того же роутера)."); break;
            case "none": netMeans = Lang.T("Без сети iPhone не найдёт приёмник."); break;
            case "reading": netMeans = ""; break;
            default: netMeans = Lang.T("Windows не сообщила, к какой сети подключён компьютер. iPhone должен быть в той же сети, что и компьютер."); break;
        }

        // Only "none" is a network fault. Unknown kinds still pass, so a vague answer from Windows
        // does not hide the links after it.
        var netBad = netKind == "none";
        var netOk = !netBad;                                  // «reading» — тоже ok
        // CanFix starts off and is turned on only by the port check below.
        var netDo = netBad ? Lang.T("Подключите компьютер к той же сети Wi‑Fi, что и iPhone.") : string.Empty; var netFix = false;
        // The closing parenthesis is left off so listening details can be appended. For example, a
        // named Wi‑Fi gives "network ok (wifi, named", then ", listening 2", then ")" when the
        // link is built.
        var netFinding = $"network {(netOk ? "ok" : "RED")} ({netKind}{((netKind == "wifi" || netKind == "cable") ? (hasName ? ", named" : ", no name") : string.Empty)}";
        // Port counts are read only while the receiver runs and a network reading exists, so a
        // stopped receiver never turns the network link red.
        if (x.ReceiverRuns)
        if (x.Network is { } nf)
        {
            netFinding += $", listening {nf.Listening}";

            // A positive count adds reassurance and a negative one means the count could not be
            // read. Zero turns the link red only after the receiver has run at least 8 seconds and
            // the network was otherwise ok. Before that, zero leaves the link unchanged.
            if (nf.Listening > 0)
                netMeans += Lang.T(" Приёмник ждёт подключения телефона.");
            else if (nf.Listening < 0)
                netMeans += Lang.T(" Проверить, ждёт ли приёмник телефон, не удалось.");
            // Портов нет уже какое-то время, но приёмник запущен долго: он открывает их
            // при запуске. Его перезапуск это вылечивает.
            else if (x.ReceiverRunsSeconds >= 8 && netOk)
            {
                // Here the network itself is fine, so the link turns red to get the restart advice
                // and the fix button.
                netOk = false;
                netFound = Lang.T("приёмник не ждёт телефон");
                // Trim removes the leading space when the base note was empty, as it is while the
                // network is still being read.
                netMeans = (netMeans + Lang.T(" Приёмник запущен, но не открыл ни одного порта для телефона.")).Trim();
                netDo = FixByRestart;
                netFix = true;
                // netOk was true to reach this branch, so the finding still starts with "network
                // ok" and the replace always hits.
                netFinding = netFinding.Replace("network ok", "network RED");
            }
        }

        // Trim strips the leading space left when a listening sentence was appended to an empty
        // note.
        d[1] = new DiagLink(2, Lang.T("Сеть"), netOk, netFound, netMeans.Trim(), netDo, netFix, netFinding + ")");

        // ── 3. iPhone подключён ──────────────────────────────────────────────
        if (x.Connections >= 1)
            d[2] = new DiagLink(3, "iPhone", true,
                Lang.F("подключён к приёмнику (соединений: {0})", x.Connections), "", "", false,
                $"phone ok ({x.Connections} connections)");
        else if (x.StaleWindow && !x.WaitingForNewShow)
            // Рамка карточки при этом пуста — ровно так же выглядит штатный «приёмник
            // запустился, телефон ещё не пришёл». Единственная разница — окно.
            d[2] = new DiagLink(3, "iPhone", false, Lang.T("отключился от приёмника"),
                Lang.T("Приёмник держит старую картинку: в таком виде новый показ он не примет."),
                FixByRestart,
                true, "phone RED (0 connections, the receiver keeps a stale window)");
        else
            d[2] = new DiagLink(3, "iPhone", false, Lang.T("не подключён к приёмнику"),
                x.WaitingForNewShow ? Lang.T("Приёмник перезапущен и ждёт телефон.") : "",
                MirrorOn + Lang.T(" Если «uxplay-windows» нет в списке — проверьте, что iPhone в той же сети Wi‑Fi, что и компьютер."),
                false, "phone RED (0 connections)");

        // ── 4. Видео окном ───────────────────────────────────────────────────
        if (x.State == "minimized")
            d[3] = new DiagLink(4, Lang.T("Видео"), false, Lang.T("окно приёмника свёрнуто"), "",
                Lang.T("Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрывать другими окнами, но нельзя сворачивать."),
                false, "video RED (the receiver's window is minimized)");
        else if (x.Connections >= 2 && x.State != "no-window")
            d[3] = new DiagLink(4, Lang.T("Видео"), true, Lang.T("идёт"), "", "", false, "video ok");
        else if (x.Connections >= 2)
        {
            // A missing window is given 5 seconds to appear while it is still opening. From 5
            // seconds on, the link turns red and offers the restart, with the duration shown by
            // Age.
            d[3] = x.VideoNoWindowSeconds >= 5
                ? new DiagLink(4, Lang.T("Видео"), false, Lang.T("приёмник не показывает"),
                    Lang.F("iPhone передаёт видео уже {0}, а окна с картинкой у приёмника нет.",
                           Age(x.VideoNoWindowSeconds)),
                    FixByRestart, true, $"video RED (2+ connections, no window for {x.VideoNoWindowSeconds} s)")
                : new DiagLink(4, Lang.T("Видео"), true, Lang.T("открывается…"), "", "", false, "video ok (the window is opening)");
        }
        else if (x.Connections == 1)
            d[3] = x.OneConnectionSeconds >= 5
                ? new DiagLink(4, Lang.T("Видео"), false, Lang.T("не идёт"),
                    Lang.F("iPhone держит с приёмником одно служебное соединение, без видео, уже {0}.",
                           Age(x.OneConnectionSeconds)),
                    Lang.T("На iPhone откройте «Повтор экрана», нажмите «Остановить повтор», подождите несколько секунд и снова выберите «uxplay-windows». Если не помогло — нажмите «Перезапустить приёмник»."),
                    false, $"video RED (one control connection, no video for {x.OneConnectionSeconds} s)")
                : new DiagLink(4, Lang.T("Видео"), true, Lang.T("подключается…"), "", "", false, "video ok (connecting)");
        else
            d[3] = new DiagLink(4, Lang.T("Видео"), false, Lang.T("не идёт"), "", "",
                false, "video RED (no phone)");

        // ── 5. Картинка ──────────────────────────────────────────────────────
        var pictureNeeds = !d[3].Ok || (!x.PictureShown && x.State != "ok" && x.State != "black");
        // The picture fails at once if the video link failed, or if no picture was shown and the
        // state is neither ok nor black. The order of checks matters. A locked phone is caught
        // before "black", so a dark screen on a sleeping phone gets the unlock advice. "Frozen" is
        // caught before the 5-second still check. A long still picture that is not frozen stays
        // ok, with advice only once StillLong is set.
        if (pictureNeeds)
            d[4] = new DiagLink(5, Lang.T("Картинка"), false, Lang.T("картинки нет"), "", "",
                false, "picture RED (none)");
        else if (x.PhoneAsleep)
            d[4] = new DiagLink(5, Lang.T("Картинка"), false, Lang.T("iPhone заблокирован"),
                Lang.T("Пока экран телефона погашен, он не передаёт картинку."),
                Lang.T("Разблокируйте iPhone."),
                false, "picture RED (the phone is asleep)");
        else if (x.State == "black")
            d[4] = new DiagLink(5, Lang.T("Картинка"), false, Lang.T("чёрная"), "",
                Lang.T("Разблокируйте iPhone. Если его экран включён, а здесь темно — нажмите «Перезапустить приёмник»."),
                false, "picture RED (black)");
        else if (x.Stuck)
            d[4] = new DiagLink(5, Lang.T("Картинка"), false, Lang.T("замерла"),
                Lang.F("Не менялась {0}, хотя iPhone передаёт экран: приёмник завис.",
                       Age(x.StaleSeconds)),
                FixByRestart,
                true, $"picture RED (frozen, no change for {x.StaleSeconds} s)");
        else if (x.StaleSeconds < 5)
            d[4] = new DiagLink(5, Lang.T("Картинка"), true, Lang.T("меняется"), "", "", false, "picture ok (changing)");
        else
            d[4] = new DiagLink(5, Lang.T("Картинка"), true,
                Lang.F("стоит на месте {0}", Age(x.StaleSeconds)),
                Lang.T("Так бывает, когда экран телефона неподвижен."),
                !x.StillLong ? ""
                    : x.Hidden
                        ? Lang.T("Если на телефоне картинка меняется, сначала снимите галочку «Прятать окно приёмника за окном программы».")
                        : Lang.T("Если на телефоне картинка меняется, нажмите «Перезапустить приёмник»."),
                false, $"picture ok (still for {x.StaleSeconds} s)");

        // ── 6. Bluetooth ─────────────────────────────────────────────────────
        if (x.BluetoothReady)
            d[5] = new DiagLink(6, "Bluetooth", true,
                Lang.T("подключён") + (x.PhoneName.Length > 0 ? $" — {x.PhoneName}" : ""),
                x.PointPending
                    ? Lang.T("iPhone подключён по Bluetooth, но «нажатие в точку» пока не принял.")
                    : Lang.T("iPhone подключён по Bluetooth. Отвечает ли он на нажатия — пункт 7."),
                x.PointPending ? Lang.T("Пока пользуйтесь «режимом мыши».") : "",
                false,
                x.PointPending ? "bluetooth ok (point mode pending)" : "bluetooth ok");
        else if (x.BluetoothConnecting)
            d[5] = new DiagLink(6, "Bluetooth", false, Lang.T("подключается…"),
                Lang.T("Нажатия пока не дойдут до телефона."), Lang.T("Подождите несколько секунд."),
                false, "bluetooth RED (connecting)");
        else
            d[5] = new DiagLink(6, "Bluetooth", false, Lang.T("не подключён"),
                Lang.T("Нажатия до телефона не дойдут."),
                string.IsNullOrEmpty(x.BluetoothError)
                    ? Lang.T("На iPhone: Настройки → Bluetooth → нажмите «PC» в списке «Мои устройства». Bluetooth на телефоне должен быть включён.")
                    : x.BluetoothError,
                false, "bluetooth RED (not connected)");

        // ── 7. Нажатия ───────────────────────────────────────────────────────
        var ptr = Lang.T("Указатель на iPhone");
        // Whether the phone answers presses can be judged only with Bluetooth up and a live
        // picture. Otherwise the link stays Ok, so an unchecked pointer never becomes the lead
        // fault.
        if (!d[5].Ok)
            d[6] = new DiagLink(7, ptr, true, Lang.T("неизвестно"),
                Lang.T("Сначала нужен Bluetooth (пункт 6)."), "", false, "pointer unknown (no bluetooth)", true);
        else if (!d[4].Ok)
            d[6] = new DiagLink(7, ptr, true, Lang.T("неизвестно"),
                Lang.T("Станет видно, когда картинка пойдёт."), "", false, "pointer unknown (no live picture)", true);
        else
            d[6] = x.Pointer switch
            {
                PointerVerdict.Answered => new DiagLink(7, ptr, true, Lang.T("виден: телефон отвечает на нажатия"), "", "", false, "pointer ok (answered)"),
                PointerVerdict.NotAnsweredAlive => new DiagLink(7, ptr, false, Lang.T("не виден: включите AssistiveTouch"),
                        Lang.T("Картинка обновляется сама, а на нажатия телефон не отвечает: он не принимает указатель. Приёмник при этом в порядке."),
                        Lang.T("На iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch — включите. На экране телефона должен появиться кружок."),
                        false, $"pointer RED ({x.PressesUnanswered} presses not answered, the picture changes by itself)"),
                PointerVerdict.NotAnswered => new DiagLink(7, ptr, false, Lang.T("телефон не отвечает на нажатия"),
                        Lang.T("После нажатий картинка не меняется."), CheckAssistiveTouch, false, $"pointer YELLOW ({x.PressesUnanswered} presses not answered)", false, true),
                _ => new DiagLink(7, ptr, true, Lang.T("пока неизвестно"),
                        Lang.T("Нажмите на картинку: если телефон ответит, пункт станет зелёным."),
                        "", false, "pointer unknown", true)
            };

        // Старшая ошибка в списке причин: появляется первой, а остальное — либо
        // следствие, либо проверить не с чего.
        var mainCause = 0;
        // mainCause becomes the Number of the first failed link, or 0 if all pass. If receiver (1)
        // and video (4) both fail, mainCause is 1. The loop that follows rewrites failed links from
        // index max(mainCause, 2) through 4. With mainCause 1 or 2 that covers links 3 to 5, and
        // with mainCause 4 only link 5. The network, Bluetooth and pointer links always keep their
        // own advice.
        for (var i = 0; i < d.Length; i++)
            if (!d[i].Ok) { mainCause = d[i].Number; break; }

        // Ниже старшей ошибки — не ошибки, а проверки, которым сначала нужен этот пункт.
        if (mainCause >= 1 && mainCause <= 4)
            for (var i = Math.Max(mainCause, 2); i < 5; i++)
                if (!d[i].Ok)
                    d[i] = d[i] with
                    {
                        Note = "",
                        Do = Lang.F("Сначала исправьте пункт {0}.", mainCause),
                        CanFix = false
                    };

        // Numbers are index + 1, so mainCause - 1 finds the lead link itself.
        var first = mainCause == 0 ? null : d[mainCause - 1];
        // With no lead, the summary says whether the pointer is still unknown or confirmed. With a
        // lead, an Unsure link is worded as a possible cause rather than the main one.
        var summary = first is null
            ? (d[6].Unknown
                ? Lang.T("Неполадок не видно: картинка идёт, iPhone подключён по Bluetooth. Отвечает ли он на нажатия, покажет первое нажатие на картинку.")
                : Lang.T("Всё в порядке: картинка идёт, телефон отвечает на нажатия."))
            : first.Unsure
                ? Lang.F("Возможная причина — пункт {0}. {1}: {2}.", mainCause, first.Name, first.Found)
                : Lang.F("Главная причина — пункт {0}. {1}: {2}.", mainCause, first.Name, first.Found);
        // Only the lead's CanFix counts. Demoted links had it cleared, and their fix would not
        // help before the lead is fixed anyway.
        return new DiagResult(d, mainCause, summary, first?.CanFix == true);
    }
}
