/*
 * Translates the program's visible text, written in Russian in the calling code, into the chosen
 * or detected language by looking each whole Russian string up in one of three fixed tables. Init
 * turns a stored choice into the two-letter Code, and both Code and Choice stay at their defaults
 * ("ru", "auto") until Init runs. T and F then read Code on every call, so a later Init switches
 * all following lookups without rebuilding anything. Lookups step down from the current language
 * to English and then to the Russian input, so a missing entry never yields an empty label. F adds
 * string.Format on top of T for texts with placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PhoneControl
{
    // Language of the program itself: Russian, English, Romanian or Ukrainian.
    internal static class Lang
    {
        // "ru", "en", "ro" or "uk", right now.
        public static string Code { get; private set; } = "ru";
        // What was asked for: "auto" or a code.
        public static string Choice { get; private set; } = "auto";

        /// <summary>
        /// True only when Code is exactly "en". When Code is "ro" or "uk" and T falls back to
        /// English for a missing entry, this still reports false, because it looks at the chosen
        /// language and not at the language a particular string came out in.
        /// </summary>
        public static bool English
        {
            get { return Code == "en"; }
        }

        // "ru", "ro" or "uk" from a two-letter culture name, "en" for anything else.
        public static string FromName(string twoLetters)
        {
            // A null name becomes "" and reaches the default branch, so FromName(null) gives "en"
            // rather than throwing. Lower-casing with the invariant culture lets "RU" or "Uk"
            // match the same way under any current culture. The invariant culture reports "iv" as
            // its two-letter name, which also lands on "en".
            switch ((twoLetters ?? "").ToLowerInvariant())
            {
                case "ru": return "ru";
                case "ro":
                // The older two-letter code "mo" is folded into Romanian, so a culture that
                // reports it gets the Romanian table and not English.
                case "mo": return "ro";
                case "uk": return "uk";
                // Every name outside the four cases above, such as "de" or "fr", gets English, so
                // the result is always one of "ru", "en", "ro" or "uk" and never null.
                default: return "en";
            }
        }

        // One of "ru", "en", "ro", "uk", or null if `choice` means guessing.
        public static string Known(string choice)
        {
            // The comparison is exact and case-sensitive, unlike FromName: "en" is known, while
            // "EN", " en" and "auto" all give null. A null choice fails every test and also gives
            // null. A known value is returned as the same string, so callers can treat a non-null
            // result as a valid Code.
            return (choice == "ru" || choice == "en" || choice == "ro" ||
                choice == "uk") ? choice : null;
        }

        // What `choice` means: a known code as it is, anything else by the
        // system language.
        public static string For(string choice)
        {
            // Known decides first, and only a null result reads the system language. For example,
            // For("uk") is "uk" whatever Windows is set to. For("auto"), For("EN") and For(null)
            // on a ro-RO user interface all give "ro", and on de-DE they give "en".
            return Known(choice) ?? WindowsLanguage;
        }

        // What Windows itself is set to. If Russian, Romanian or Ukrainian, that is
        // the default; anything else gets English.
        public static string WindowsLanguage
        {
            // Nothing is cached: each read asks CurrentUICulture again, so the value follows the
            // UI culture of the calling thread at that moment. For example, uk-UA gives "uk",
            // ro-MD gives "ro" and en-GB or pl-PL give "en". Only the user interface culture
            // counts here, not the formatting culture that F uses.
            get { return FromName(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); }
        }

        /// <summary>
        /// The only place in this class that sets Code and Choice. Until it runs, T translates
        /// nothing because Code is still "ru". Calling it again, for example after the user picks
        /// another language, replaces both values, and T and F use the new Code from their next
        /// call on.
        /// </summary>
        public static void Init(string choice)
        {
            // Anything Known rejects, such as null, "" or "de", is stored as "auto", so Choice is
            // always "auto" or one of the four codes. This keeps a stray stored value from
            // reaching the settings UI as is.
            Choice = Known(choice) ?? "auto";
            // Choice must be set first because Code is derived from the normalised value. For
            // example, Init("ro") gives Choice "ro" and Code "ro". Init("xx") on a ru-RU system
            // gives Choice "auto" and Code "ru". With "auto", the system language is read once
            // here, so Code does not follow a later change of the Windows language until Init is
            // called again.
            Code = For(Choice);
        }

        // Text in the current language for the Russian text the UI is written in.
        // A string with no entry here stays Russian rather than disappearing.
        public static string T(string russian)
        {
            // Code can only be one of the four codes, because Init fills it through For. "ru"
            // falls to the default branch, which hands back the argument itself, so Russian needs
            // no table. Lookups in the tables are ordinal, so the key must match character for
            // character, including leading or trailing spaces, the "…" character and the exact
            // dashes and quote marks. A null argument is returned as null under "ru", but the
            // dictionary lookups in the other branches throw ArgumentNullException for a null key.
            switch (Code)
            {
                // English has no further step: a Russian string missing from En is shown in
                // Russian. For example, T("Сеть") gives "Network", while a key not in the table
                // comes back unchanged.
                case "en": return En.TryGetValue(russian, out var english) ? english : russian;
                // A Romanian miss goes through InEnglish, so the user sees English before Russian.
                // For example, with Code "ro", T("Ещё") gives "Setări". A string that only En
                // contains comes back in English, and one in neither table stays Russian.
                case "ro": return Ro.TryGetValue(russian, out var romanian) ? romanian : InEnglish(russian);
                // Ukrainian follows the same two-step path as Romanian. This is why Uk keeps
                // entries whose value equals the Russian key, such as "Авто" and "Клав": without
                // them, those labels would fall through to English "Auto" and "Keys".
                case "uk": return Uk.TryGetValue(russian, out var ukrainian) ? ukrainian : InEnglish(russian);
                // Reached for "ru" only, since Init never stores any other value. The input string
                // is returned as is.
                default: return russian;
            }
        }

        // One step down for a translation that has not been made yet, English before
        // the source language.
        private static string InEnglish(string russian)
        {
            // Shared by the Romanian and Ukrainian branches only. The English branch does its own
            // single lookup, so English is never looked up twice. The result is the En value if
            // present, otherwise the Russian input. For example, a Ukrainian miss on "Видео" would
            // show "Video".
            return En.TryGetValue(russian, out var en) ? en : russian;
        }

        /// <summary>
        /// Takes a Russian pattern with {0}, {1}, … and the values to put into it. Only the pattern
        /// is translated: any argument text goes in exactly as the caller passes it, so text
        /// arguments must already be in the wanted language.
        /// </summary>
        public static string F(string russian, params object[] values)
        {
            // T runs first, so the placeholders are read from the translated pattern, and each
            // translation must use the same indexes as its key. For example, with Code "en",
            // F("{0} мин", 5) gives "5 min", and F("Возможная причина — пункт {0}. {1}: {2}.", 2,
            // "Network", "no") gives "Possible cause: item 2. Network: no.". Numbers and dates in
            // the values are formatted by CurrentCulture, which can differ from the display
            // language in Code. A pattern that refers to an index beyond the values passed makes
            // string.Format throw FormatException.
            return string.Format(CultureInfo.CurrentCulture, T(russian), values);
        }

        /// <summary>
        /// Maps each Russian source string to its English text and is also the second step for
        /// Romanian and Ukrainian. With the ordinal comparer, keys differ by any character, so the
        /// two near-identical "AirPlay Video Stream" hints, one with "закрывать" and one with
        /// "закрыть", are separate entries with the same value. Index initializers assign through
        /// the indexer, so a repeated key would silently keep its last value instead of throwing.
        /// Leading spaces in keys such as " Приёмник ждёт подключения телефона." and trailing
        /// spaces in "Возможная причина. " are kept in the values, so sentences joined by callers
        /// keep their spacing. Here the mixed label "Язык программы · Language" becomes just
        /// "Language".
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [" (не менялась {0})"] = " (unchanged for {0})",
            [" Если «uxplay-windows» нет в списке — проверьте, что iPhone в той же сети Wi‑Fi, что и компьютер."] = " If “uxplay-windows” is not in the list, check that the iPhone is on the same Wi‑Fi network as the computer.",
            [" Нажмите на огонёк — откроется «Диагностика»."] = " Click the light to open “Diagnostics”.",
            [" Приёмник ждёт подключения телефона."] = " The receiver is waiting for the phone.",
            [" Приёмник запущен, но не открыл ни одного порта для телефона."] = " The receiver is running but has not opened any port for the phone.",
            [" Проверить, ждёт ли приёмник телефон, не удалось."] = " Could not check whether the receiver is waiting for the phone.",
            [" Программа сейчас сама перезапустит приёмник — подождите несколько секунд."] = " The program will restart the receiver now. Wait a few seconds.",
            [" Разблокировка показ не возвращает. Сделайте два шага:"] = " Unlocking does not bring mirroring back. Do two things:",
            ["1. Приёмник"] = "1. Receiver",
            ["2. Сеть"] = "2. Network",
            ["4. Видео"] = "4. Video",
            ["5. Картинка"] = "5. Picture",
            ["7. Указатель"] = "7. Pointer",
            ["Bluetooth на компьютере не отвечает (возможно, выключен)."] = "Bluetooth on the computer does not respond (it may be turned off).",
            ["Bluetooth не подключён — нажатия не дойдут"] = "Bluetooth not connected: taps will not reach the phone",
            ["Bluetooth уже занят другой программой BleHid. Закройте её."] = "Bluetooth is already in use by another BleHid program. Close it.",
            ["Tapnaut iPhone {0} · работает только на этом компьютере"] = "Tapnaut iPhone {0} · works only on this computer",
            ["Windows не сообщила, к какой сети подключён компьютер. iPhone должен быть в той же сети, что и компьютер."] = "Windows did not say which network the computer is on. The iPhone must be on the same network as the computer.",
            ["Wi‑Fi (имя узнать не удалось)"] = "Wi‑Fi (name unknown)",
            ["Wi‑Fi «{0}»"] = "Wi‑Fi “{0}”",
            ["iPhone держит с приёмником одно служебное соединение, без видео, уже {0}."] = "The iPhone has kept one control connection to the receiver, with no video, for {0}.",
            ["iPhone должен быть в этой же сети Wi‑Fi."] = "The iPhone must be on this same Wi‑Fi network.",
            ["iPhone ещё подключён к компьютеру, но картинку больше не присылает. Так бывает, когда экран телефона гас. Включите повтор экрана заново:"] = "The iPhone is still connected to the computer but no longer sends its picture. This happens after the phone’s screen has gone dark. Start Screen Mirroring again:",
            ["iPhone заблокирован"] = "The iPhone is locked",
            ["iPhone не подключён по Bluetooth — клавиши до него не дойдут. Esc — вернуть клавиатуру компьютеру."] = "The iPhone is not connected over Bluetooth: keys will not reach it. Esc gives the keyboard back to the computer.",
            ["iPhone не подключён по Bluetooth — нажатия до него не дойдут. Esc — вернуть мышь компьютеру."] = "The iPhone is not connected over Bluetooth: taps will not reach it. Esc gives the mouse back to the computer.",
            ["iPhone не подключён по Bluetooth — язык переключить нельзя"] = "The iPhone is not connected over Bluetooth: the language cannot be switched",
            ["iPhone не подключён по Bluetooth. На телефоне: Настройки → Bluetooth → «PC»."] = "The iPhone is not connected over Bluetooth. On the phone: Settings → Bluetooth → “PC”.",
            ["iPhone передаёт видео уже {0}, а окна с картинкой у приёмника нет."] = "The iPhone has been sending video for {0}, but the receiver has no window with the picture.",
            ["iPhone подключён по Bluetooth, но «нажатие в точку» пока не принял."] = "The iPhone is connected over Bluetooth but has not accepted “direct tap” yet.",
            ["iPhone подключён по Bluetooth. Отвечает ли он на нажатия — пункт 7."] = "The iPhone is connected over Bluetooth. Whether it responds to taps: item 7.",
            ["iPhone сам выключил повтор экрана — так бывает, когда он блокируется или его экран гаснет."] = "The iPhone turned off Screen Mirroring by itself. This happens when it locks or its screen goes dark.",
            ["{0} мин"] = "{0} min",
            ["{0} с"] = "{0} s",
            ["{0} ч"] = "{0} h",
            ["Авто"] = "Auto",
            ["Без сети iPhone не найдёт приёмник."] = "Without a network the iPhone cannot find the receiver.",
            ["В программе «Tapnaut iPhone» повторяется ошибка, поэтому она закрывается. Запустите её снова ярлыком «Tapnaut iPhone»."] = "Tapnaut iPhone keeps hitting an error, so it is closing. Start it again with the “Tapnaut iPhone” shortcut.",
            ["Видео"] = "Video",
            ["Включите на iPhone повтор экрана:"] = "Start Screen Mirroring on the iPhone:",
            ["Возможная неполадка. {0}: {1}."] = "Possible problem. {0}: {1}.",
            ["Возможная причина — пункт {0}. {1}: {2}."] = "Possible cause: item {0}. {1}: {2}.",
            ["Возможная причина. "] = "Possible cause. ",
            ["Всё в порядке: картинка идёт, нажатия доходят до телефона."] = "All is well: the picture is coming and taps reach the phone.",
            ["Всё в порядке: картинка идёт, телефон отвечает на нажатия."] = "All is well: the picture is coming and the phone responds to taps.",
            ["Выберите «uxplay-windows»."] = "Choose “uxplay-windows”.",
            ["Выберите в списке «uxplay-windows»."] = "Choose “uxplay-windows” in the list.",
            ["Главная причина — пункт {0}. {1}: {2}."] = "Main cause: item {0}. {1}: {2}.",
            ["Главная причина. "] = "Main cause. ",
            ["Двигаете мышь — двигается кружок на телефоне. Левая кнопка — нажатие; зажать и вести — смахивание. Колёсико — прокрутка. Клавиатура печатает в телефон. Правая кнопка мыши — «Домой» на телефоне (то же делает клавиша Home). Esc возвращает мышь компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Move the mouse and the circle on the phone moves. Left button: a tap; hold and drag: a swipe. Wheel: scrolling. The keyboard types into the phone. Right mouse button: Home on the phone (the Home key does the same). Esc gives the mouse back to the computer. The phone’s keyboard language changes with the globe button to the right of the picture or with Ctrl + Space.",
            ["Диагностика"] = "Diagnostics",
            ["Дом"] = "Home",
            ["Домой"] = "Home",
            ["Домой жестом (запасной способ)"] = "Home by gesture (fallback)",
            ["Домой — главный экран iPhone."] = "Home: the iPhone’s Home Screen.",
            ["Если буквы печатаются не на том языке, нажмите „Сменить язык на iPhone“ один раз. Дальше телефон будет следовать за языком Windows."] = "If letters come out in the wrong language, press “Switch the iPhone keyboard language” once. After that the phone follows the Windows language.",
            ["Если картинка стоит, а на телефоне меняется. Показ прервётся. Пока картинка идёт, кнопка просит нажать её дважды."] = "For when the picture here is still but changes on the phone. Mirroring will stop. While the picture is coming, the button asks for two presses.",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, нажмите «Перезапустить приёмник» в блоке «Экран телефона»."] = "If the picture changes on the phone but stands still here, press “Restart receiver” in the “Phone screen” section.",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, сначала снимите галочку «Прятать окно приёмника за окном программы» в блоке «Экран телефона». Если картинка после этого не ожила — нажмите там же «Перезапустить приёмник»."] = "If the picture changes on the phone but stands still here, first untick “Hide the receiver window behind this window” in the “Phone screen” section. If the picture still does not move, press “Restart receiver” in the same section.",
            ["Если на телефоне картинка меняется, нажмите «Перезапустить приёмник»."] = "If the picture changes on the phone, press “Restart receiver”.",
            ["Если на телефоне картинка меняется, сначала снимите галочку «Прятать окно приёмника за окном программы»."] = "If the picture changes on the phone, first untick “Hide the receiver window behind this window”.",
            ["Если телефон погас и показ оборвался, следующий показ зависает, пока приёмник не перезапущен. С этой галочкой программа сама перезапускает приёмник через несколько секунд после такого обрыва. Больше она его не трогает. Пока вы сами не выбрали, галочка стоит, если приёмник запустила эта программа, и снята, если он уже работал до неё."] = "If the phone’s screen went dark and mirroring broke off, the next mirroring hangs until the receiver is restarted. With this box ticked, the program restarts the receiver a few seconds after such a break, and leaves it alone otherwise. Until you choose, the box is ticked if this program started the receiver and unticked if the receiver was already running before it.",
            ["Скрыть"] = "Hide",
            ["Скрыть ›"] = "Hide ›",
            ["Спрятать эту панель. Открыть её снова можно кнопкой с шестерёнкой в колонке рядом с картинкой."] = "Hide this panel. To open it again, press the gear button in the column beside the picture.",
            ["Ещё"] = "More",
            ["Ещё: настройки, диагностика и пояснения."] = "More: settings, diagnostics and explanations.",
            ["Закрыть панель с настройками."] = "Close the settings panel.",
            ["Запасное"] = "Fallback",
            ["Запустить UxPlay"] = "Start UxPlay",
            ["Исправить: перезапустить приёмник"] = "Fix: restart the receiver",
            ["Как в Windows: русский, румынский или украинский, если Windows на одном из них, иначе английский."] = "As in Windows: Russian, Romanian or Ukrainian if Windows is in one of them, otherwise English.",
            ["Картинка"] = "Picture",
            ["Картинка вернётся сама через пару секунд. "] = "The picture will come back by itself in a couple of seconds. ",
            ["Картинка не обновляется"] = "The picture is not updating",
            ["Картинка не обновляется уже {0}."] = "The picture has not updated for {0}.",
            ["Картинка обновляется сама, а на нажатия телефон не отвечает: он не принимает указатель. Приёмник при этом в порядке."] = "The picture updates by itself, but the phone does not respond to taps: it does not accept the pointer. The receiver is fine.",
            ["Картинка перестала обновляться, пока окно приёмника было спрятано, поэтому программа вернула его на место. Когда картинка снова пойдёт, окно спрячется само."] = "The picture stopped updating while the receiver window was hidden, so the program put that window back. When the picture comes again, the window will hide by itself.",
            ["Картинка появится здесь сама через пару секунд."] = "The picture will appear here by itself in a couple of seconds.",
            ["Картинка с телефона чёрная"] = "The picture from the phone is black",
            ["Клав"] = "Keys",
            ["Клавиатура на экране телефона"] = "On-screen keyboard of the phone",
            ["Клавиатура на экране телефона: показать или убрать. Пока подключена клавиатура компьютера, iPhone свою прячет."] = "The phone’s on-screen keyboard: show or hide it. While the computer’s keyboard is connected, the iPhone hides its own.",
            ["Клавиатура печатает в телефон. Esc — вернуть. Язык — кнопка справа или Ctrl + Пробел."] = "The keyboard types into the phone. Esc gives it back. Language: the button on the right or Ctrl + Space.",
            ["Клавиатура снова у компьютера."] = "The keyboard is back with the computer.",
            ["Когда экран iPhone гаснет, картинка здесь замирает, и повтор экрана приходится включать заново. С этой галочкой программа, пока она открыта, раз в 20 секунд чуть сдвигает указатель на телефоне и возвращает обратно. Нажатий она не делает."] = "When the iPhone’s screen goes dark, the picture here freezes and Screen Mirroring has to be started again. With this box ticked, while the program is open, it nudges the pointer on the phone slightly every 20 seconds and moves it back. It does not tap anything.",
            ["Компьютер подключён к сети кабелем. iPhone должен быть в Wi‑Fi той же сети (того же роутера)."] = "The computer is connected to the network by cable. The iPhone must be on the Wi‑Fi of the same network (the same router).",
            ["Менять язык iPhone вместе с языком Windows"] = "Switch the iPhone keyboard language along with Windows",
            ["Мышь"] = "Mouse",
            ["Мышь двигает указатель телефона, клавиатура печатает в телефон. Esc возвращает мышь компьютеру."] = "The mouse moves the phone’s pointer and the keyboard types into the phone. Esc gives the mouse back to the computer.",
            ["Мышь снова у компьютера."] = "The mouse is back with the computer.",
            ["Мышь управляет телефоном. Правая кнопка — Домой. Esc — вернуть мышь."] = "The mouse controls the phone. Right button: Home. Esc gives the mouse back.",
            ["На iPhone откройте «Повтор экрана», нажмите «Остановить повтор», подождите несколько секунд и снова выберите «uxplay-windows». Если не помогло — нажмите «Перезапустить приёмник»."] = "On the iPhone open Screen Mirroring, tap “Stop Mirroring”, wait a few seconds and choose “uxplay-windows” again. If that does not help, press “Restart receiver”.",
            ["На iPhone откройте Пункт управления, нажмите «Повтор экрана» и выберите «uxplay-windows»."] = "On the iPhone open Control Centre, tap Screen Mirroring and choose “uxplay-windows”.",
            ["На iPhone: Настройки → Bluetooth → нажмите «PC» в списке «Мои устройства». Bluetooth на телефоне должен быть включён."] = "On the iPhone: Settings → Bluetooth → tap “PC” under My Devices. The phone’s Bluetooth must be on.",
            ["На iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch — включите. На экране телефона должен появиться кружок."] = "On the iPhone: Settings → Accessibility → Touch → turn on AssistiveTouch. A circle should appear on the phone’s screen.",
            ["На iPhone: Пункт управления → «Повтор экрана» → «uxplay-windows»."] = "On the iPhone: Control Centre → Screen Mirroring → “uxplay-windows”.",
            ["На случай, если кнопка «Домой» в колонке справа от картинки не срабатывает: программа проводит указателем снизу вверх, как пальцем."] = "For when the Home button in the column to the right of the picture does not work: the program swipes the pointer up from the bottom, like a finger.",
            ["На экране остаётся одна картинка телефона — в этом окне."] = "Only one picture of the phone stays on the screen: in this window.",
            ["Наведите мышь на строку или кнопку — появится подробное пояснение."] = "Rest the mouse on a line or a button to see a longer explanation.",
            ["Нажатие в точку"] = "Direct tap",
            ["Нажатие в точку / Режим мыши"] = "Direct tap / Mouse mode",
            ["Нажатия до телефона не дойдут."] = "Taps will not reach the phone.",
            ["Нажатия доходят до телефона."] = "Taps reach the phone.",
            ["Нажатия доходят, но «нажатие в точку» телефон пока не принял."] = "Taps reach the phone, but it has not accepted “direct tap” yet.",
            ["Нажатия пока не дойдут до телефона."] = "Taps will not reach the phone yet.",
            ["Нажмите «Запустить UxPlay» на карточке."] = "Press “Start UxPlay” on the card.",
            ["Нажмите «Исправить»: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "Press “Fix”: the receiver will restart. Then start Screen Mirroring on the iPhone again.",
            ["Нажмите «Повтор экрана» (два прямоугольника)."] = "Tap Screen Mirroring (two rectangles).",
            ["Нажмите «Повтор экрана». Если «uxplay-windows» уже отмечен — нажмите «Остановить повтор»."] = "Tap Screen Mirroring. If “uxplay-windows” is already ticked, tap “Stop Mirroring”.",
            ["Нажмите ещё раз, чтобы перезапустить"] = "Press again to restart",
            ["Нажмите кнопку «Перезапустить приёмник» ниже."] = "Press the “Restart receiver” button below.",
            ["Нажмите на картинку — мышь перейдёт к телефону."] = "Click the picture and the mouse goes to the phone.",
            ["Нажмите на картинку: если телефон ответит, пункт станет зелёным."] = "Click the picture: if the phone responds, this item turns green.",
            ["Настройка переключена, но записать её в файл не получилось: после перезапуска программы она вернётся к прежнему значению."] = "The setting is switched, but it could not be saved to the file: after the program restarts it will go back to what it was.",
            ["Не давать экрану iPhone гаснуть"] = "Keep the iPhone’s screen awake",
            ["Не менялась {0}, хотя iPhone передаёт экран: приёмник завис."] = "Unchanged for {0} although the iPhone is sending its screen: the receiver has hung.",
            ["Не получилось перезапустить приёмник."] = "Could not restart the receiver.",
            ["Не получилось перезапустить приёмник: {0}"] = "Could not restart the receiver: {0}",
            ["Не удалось включить управление по Bluetooth: {0}"] = "Could not turn on control over Bluetooth: {0}",
            ["Не удалось запустить UxPlay: {0}"] = "Could not start UxPlay: {0}",
            ["Не удалось остановить UxPlay. Закройте его сами: значок «uxplay-windows» возле часов, правая кнопка мыши, выход. Потом нажмите «Перезапустить приёмник» ещё раз."] = "Could not stop UxPlay. Close it yourself: the “uxplay-windows” icon near the clock, right mouse button, exit. Then press “Restart receiver” again.",
            ["Неполадка. {0}: {1}."] = "Problem. {0}: {1}.",
            ["Неполадок не видно: картинка идёт, iPhone подключён по Bluetooth. Отвечает ли он на нажатия, покажет первое нажатие на картинку."] = "No problems seen: the picture is coming and the iPhone is connected over Bluetooth. The first click on the picture will show whether it responds to taps.",
            ["Нет картинки с телефона"] = "No picture from the phone",
            ["Нужно, если картинка стоит на месте, хотя на телефоне она меняется. Показ экрана прервётся, его надо будет включить на iPhone заново. Пока картинка идёт, кнопка просит нажать её дважды, чтобы случайный щелчок не прервал показ; когда картинка стоит или её нет, хватает одного нажатия."] = "Needed when the picture stands still here although it changes on the phone. Mirroring will stop and has to be started on the iPhone again. While the picture is coming, the button asks for two presses so that a stray click does not stop mirroring; when the picture is still or missing, one press is enough.",
            ["Окно приёмника не принимает нужный размер, поэтому оно осталось на экране на прежнем месте. Галочка «Прятать окно приёмника за окном программы» снята."] = "The receiver window does not take the size it needs, so it stayed where it was on the screen. “Hide the receiver window behind this window” is unticked.",
            ["Окно приёмника не спрятано"] = "The receiver window is not hidden",
            ["Окно приёмника сейчас не прячется: оно не принимает нужный размер. Так будет до закрытия программы."] = "The receiver window is not being hidden now: it does not take the size it needs. This lasts until the program is closed.",
            ["Окно приёмника сейчас не прячется: со спрятанным окном картинка дважды подряд перестала обновляться. Так будет до закрытия программы."] = "The receiver window is not being hidden now: with it hidden, the picture stopped updating twice in a row. This lasts until the program is closed.",
            ["Окно с экраном телефона свёрнуто"] = "The window with the phone’s screen is minimised",
            ["Она принимает картинку с телефона. Нажмите кнопку ниже — она запустится."] = "It receives the picture from the phone. Press the button below to start it.",
            ["Откройте Пункт управления (проведите вниз от правого верхнего угла экрана)."] = "Open Control Centre (swipe down from the top-right corner of the screen).",
            ["Передача экрана остановилась"] = "The screen has stopped coming",
            ["Перезапускать приёмник, когда показ оборвался сам"] = "Restart the receiver when mirroring breaks off by itself",
            ["Перезапускаю приёмник…"] = "Restarting the receiver…",
            ["Перезапускаю…"] = "Restarting…",
            ["Перезапустить приёмник"] = "Restart receiver",
            ["Повтор экрана на iPhone выключился. Если вы не выключали его сами — так бывает, когда телефон блокируется или его экран гаснет; разблокировка показ не возвращает. Включите его заново:"] = "Screen Mirroring on the iPhone has turned off. If you did not turn it off yourself, this happens when the phone locks or its screen goes dark; unlocking does not bring it back. Start it again:",
            ["Повтор экрана на iPhone выключился. Проверяю приёмник…"] = "Screen Mirroring on the iPhone has turned off. Checking the receiver…",
            ["Подключите компьютер к той же сети Wi‑Fi, что и iPhone."] = "Connect the computer to the same Wi‑Fi network as the iPhone.",
            ["Подождите несколько секунд."] = "Wait a few seconds.",
            ["Подождите несколько секунд. Потом повтор экрана надо будет включить на iPhone заново."] = "Wait a few seconds. Then start Screen Mirroring on the iPhone again.",
            ["Подходит, только если на iPhone ровно два языка клавиатуры."] = "Works only if the iPhone has exactly two keyboard languages.",
            ["Пока пользуйтесь «режимом мыши»."] = "Use “mouse mode” for now.",
            ["Пока экран телефона погашен, он не передаёт картинку."] = "While the phone’s screen is dark, it does not send its picture.",
            ["Пока экран телефона погашен, он не передаёт картинку. Разблокируйте iPhone. Если картинка не вернулась сама, включите повтор экрана заново:"] = "While the phone’s screen is dark, it does not send its picture. Unlock the iPhone. If the picture does not come back by itself, start Screen Mirroring again:",
            ["Показ оборвался, и программа сама перезапустила приёмник. Включите на iPhone повтор экрана:"] = "Mirroring broke off and the program restarted the receiver. Start Screen Mirroring on the iPhone:",
            ["Показ оборвался, но перезапустить приёмник автоматически не получилось. "] = "Mirroring broke off, but the receiver could not be restarted automatically. ",
            ["Показ оборвался, приёмник перезапущен автоматически. Включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "Mirroring broke off and the receiver was restarted automatically. On the iPhone start Screen Mirroring and choose “uxplay-windows”.",
            ["Показ прервался"] = "Mirroring stopped",
            ["Понятно"] = "OK",
            ["После нажатий картинка не меняется."] = "The picture does not change after clicks.",
            ["Похоже, приёмник завис"] = "The receiver seems to have hung",
            ["Приёмник"] = "Receiver",
            ["Приёмник держит старую картинку: в таком виде новый показ он не примет."] = "The receiver is holding an old picture: like this it will not accept new mirroring.",
            ["Приёмник перезапущен"] = "Receiver restarted",
            ["Приёмник перезапущен и ждёт телефон."] = "The receiver has restarted and is waiting for the phone.",
            ["Приёмник перезапущен. Теперь включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "The receiver has restarted. Now on the iPhone start Screen Mirroring and choose “uxplay-windows”.",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа держит то окно ровно позади своего окна — сразу, как оно появилось, — а когда галочку снимают или программу закрывают, возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно на место, а когда картинка снова пойдёт — спрячет опять. Галочку она сама не снимает. Пока окно программы свёрнуто, окно приёмника видно."] = "The receiver also shows the phone’s screen in its own “AirPlay Video Stream” window. With this box ticked, the program keeps that window exactly behind its own window from the moment it appears, and when the box is unticked or the program is closed, puts it back where it was and at its old size. If the picture stops updating while that window is hidden, the program puts the window back by itself and hides it again when the picture comes back. It never unticks the box by itself. While the program’s window is minimised, the receiver window is visible.",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа на время показа держит то окно ровно позади своего окна, а когда галочку снимают или программу закрывают — возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно и снимет галочку. Пока окно программы свёрнуто, окно приёмника видно."] = "The receiver also shows the phone’s screen in its own “AirPlay Video Stream” window. With this box ticked, while mirroring is on, the program keeps that window exactly behind its own window, and when the box is unticked or the program is closed, puts it back where it was and at its old size. If the picture stops updating while that window is hidden, the program puts the window back and unticks the box by itself. While the program’s window is minimised, the receiver window is visible.",
            ["Приёмник уже перезапускается."] = "The receiver is already restarting.",
            ["Проверить"] = "Check",
            ["Проверьте AssistiveTouch на iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch. На экране телефона должен появиться кружок."] = "Check AssistiveTouch on the iPhone: Settings → Accessibility → Touch → AssistiveTouch. A circle should appear on the phone’s screen.",
            ["Проверяю…"] = "Checking…",
            ["Программа UxPlay не запущена"] = "UxPlay is not running",
            ["Программа UxPlay не найдена в Program Files."] = "UxPlay was not found in Program Files.",
            ["Программа uxplay-windows принимает картинку с телефона."] = "The uxplay-windows program receives the picture from the phone.",
            ["Программа «Tapnaut iPhone» закрылась из-за ошибки: {0}"] = "Tapnaut iPhone closed because of an error: {0}",
            ["Программа «Tapnaut iPhone» уже запущена, но не отвечает. Подождите несколько секунд и запустите её ещё раз."] = "Tapnaut iPhone is already running but not responding. Wait a few seconds and start it again.",
            ["Прятать окно приёмника за окном программы"] = "Hide the receiver window behind this window",
            ["Прятать окно приёмника на этом компьютере не получается: со спрятанным окном картинка с телефона перестала обновляться. Программа вернула окно на место и сняла галочку. Если картинка так и стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "Hiding the receiver window does not work on this computer: with it hidden, the picture from the phone stopped updating. The program put the window back and unticked the box. If the picture is still frozen, press “Restart receiver” and start Screen Mirroring on the iPhone again.",
            ["Раз в 20 секунд чуть сдвигает указатель на телефоне. Нажатий не делает."] = "Nudges the pointer on the phone every 20 seconds. Does not tap anything.",
            ["Разблокируйте iPhone."] = "Unlock the iPhone.",
            ["Разблокируйте iPhone. Если его экран включён, а здесь темно — нажмите «Перезапустить приёмник»."] = "Unlock the iPhone. If its screen is on but it is dark here, press “Restart receiver”.",
            ["Разблокируйте iPhone. Если экран включён, а здесь всё равно темно — выведите окно «AirPlay Video Stream» на передний план."] = "Unlock the iPhone. If its screen is on and it is still dark here, bring the “AirPlay Video Stream” window to the front.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрывать другими окнами, но нельзя сворачивать."] = "Restore the “AirPlay Video Stream” window (its icon is on the taskbar). Other windows may cover it, but it must not be minimised.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрыть другими окнами, но нельзя сворачивать."] = "Restore the “AirPlay Video Stream” window (its icon is on the taskbar). Other windows may cover it, but it must not be minimised.",
            ["Режим мыши"] = "Mouse mode",
            ["Сейчас: нажатие в точку — щелчок по картинке нажимает на телефоне в этом месте. Нажмите, чтобы перейти в режим мыши."] = "Now: direct tap. A click on the picture taps the phone at that spot. Press to switch to mouse mode.",
            ["Сейчас: режим мыши — мышь двигает указатель телефона. Нажмите, чтобы перейти к нажатию в точку."] = "Now: mouse mode. The mouse moves the phone’s pointer. Press to switch to direct tap.",
            ["Сеть"] = "Network",
            ["Скорость указателя"] = "Pointer speed",
            ["Сменить язык на iPhone"] = "Switch the iPhone keyboard language",
            ["Сменить язык на iPhone (то же, что Ctrl + Пробел на клавиатуре телефона)."] = "Switch the iPhone keyboard language (the same as Ctrl + Space on the phone’s keyboard).",
            ["Сменить язык на iPhone. Нажмите несколько раз подряд, чтобы пройти по всем языкам телефона."] = "Switch the iPhone keyboard language. Press several times in a row to go through all of the phone’s languages.",
            ["Сменить язык на iPhone. Программа считает, что телефон сейчас печатает на языке {0}. Если буквы не те — нажмите один раз."] = "Switch the iPhone keyboard language. The program takes it that the phone is typing in {0} now. If the letters are wrong, press once.",
            ["Сначала исправьте пункт {0}."] = "Fix item {0} first.",
            ["Сначала нужен Bluetooth (пункт 6)."] = "Bluetooth is needed first (item 6).",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться, поэтому до закрытия программы окно приёмника больше не прячется. Галочка остаётся: при следующем запуске программа спрячет окно снова. Если картинка стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "With the receiver window hidden, the picture stopped updating twice in a row, so the receiver window is not hidden again until the program is closed. The box stays ticked: at the next start the program will hide the window again. If the picture is frozen, press “Restart receiver” and start Screen Mirroring on the iPhone again.",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться. Программа вернула то окно на место и до своего закрытия больше его не прячет."] = "With the receiver window hidden, the picture stopped updating twice in a row. The program put that window back and will not hide it again until it is closed.",
            ["Со спрятанным окном приёмника картинка перестала обновляться, поэтому программа вернула то окно на место и сняла галочку «Прятать окно приёмника за окном программы»."] = "With the receiver window hidden, the picture stopped updating, so the program put that window back and unticked “Hide the receiver window behind this window”.",
            ["Со спрятанным окном приёмника картинка перестала обновляться. Программа вернула то окно на место и больше его не прячет."] = "With the receiver window hidden, the picture stopped updating. The program put that window back and no longer hides it.",
            ["Состояние"] = "Status",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. До закрытия программы оно остаётся на своём месте; при следующем запуске программа попробует снова."] = "Could not hide the receiver window: it does not take the size it needs. It stays where it is until the program is closed; at the next start the program will try again.",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. Программа вернула его на место и сняла галочку."] = "Could not hide the receiver window: it does not take the size it needs. The program put it back and unticked the box.",
            ["Станет видно, когда картинка пойдёт."] = "Will show once the picture is coming.",
            ["Так бывает, когда экран телефона неподвижен."] = "This happens when nothing moves on the phone’s screen.",
            ["Телефон не отвечает на нажатия"] = "The phone does not respond to taps",
            ["Телефон передаёт экран, но картинка здесь не обновляется. Нажмите кнопку: приёмник перезапустится. После этого включите на iPhone «Повтор экрана» заново."] = "The phone is sending its screen, but the picture here does not update. Press the button: the receiver will restart. Then start Screen Mirroring on the iPhone again.",
            ["Телефон передаёт экран, но картинка здесь стоит. Нажмите кнопку: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "The phone is sending its screen, but the picture here stands still. Press the button: the receiver will restart. Then start Screen Mirroring on the iPhone again.",
            ["Телефон пока не принял «нажатие в точку». Пользуйтесь «режимом мыши»."] = "The phone has not accepted “direct tap” yet. Use “mouse mode”.",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. Программа помнит, с каким языком Windows телефон идёт в ногу. Когда язык Windows становится другим, она один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Спросить у телефона, какой язык на нём включён, нельзя; если языки разошлись, кнопка «Сменить язык на iPhone» ставит их в ногу. Если на телефоне три языка и больше, каждое нажатие переходит к следующему."] = "The phone decides for itself which language it types in; the Windows language does not affect it. The program remembers which Windows language the phone is in step with. When the Windows language changes, it presses Ctrl + Space on the phone once: at once if the Tapnaut iPhone window is active at that moment, otherwise before the first key that goes to the phone. The phone cannot be asked which language it is using; if the two get out of step, the “Switch the iPhone keyboard language” button puts them back in step. If the phone has three or more languages, each press moves to the next one.",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. С этой галочкой программа, когда язык Windows становится другим, один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Одно такое нажатие переключает телефон только между двумя последними языками, поэтому галочка подходит, только если на iPhone ровно два языка клавиатуры. Спросить у телефона, какой язык на нём включён, нельзя: если языки разошлись, нажмите кнопку с глобусом справа от картинки."] = "The phone decides for itself which language it types in; the Windows language does not affect it. With this box ticked, when the Windows language changes, the program presses Ctrl + Space on the phone once: at once if the Tapnaut iPhone window is active at that moment, otherwise before the first key that goes to the phone. One such press only switches the phone between its last two languages, so the box suits only an iPhone with exactly two keyboard languages. The phone cannot be asked which language it is using: if the two get out of step, press the globe button to the right of the picture.",
            ["Теперь включите на iPhone повтор экрана:"] = "Now start Screen Mirroring on the iPhone:",
            ["Точка"] = "Tap",
            ["Указатель на iPhone"] = "Pointer on the iPhone",
            ["Управление"] = "Control",
            ["Управлять телефоном мышью"] = "Control the phone with the mouse",
            ["Через несколько секунд после обрыва показа приёмник перезапустится сам."] = "A few seconds after mirroring breaks off, the receiver restarts by itself.",
            ["Что сделать: "] = "What to do: ",
            ["Чтобы это не повторялось, нажмите «Ещё» (шестерёнка справа) и поставьте галочку «Не давать экрану iPhone гаснуть»."] = "To stop this happening again, press “More” (the gear on the right) and tick “Keep the iPhone’s screen awake”.",
            ["Щелчок по картинке — нажатие. После него клавиатура печатает в телефон; Esc возвращает её компьютеру."] = "A click on the picture is a tap. After it the keyboard types into the phone; Esc gives it back to the computer.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте."] = "Click the picture and the phone is tapped at that spot.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте. Зажать кнопку и вести — смахивание. Колёсико — прокрутка. Правая кнопка мыши — «Домой» на телефоне. После щелчка по картинке клавиатура печатает в телефон (рамка картинки синяя); Esc возвращает клавиатуру компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Click the picture and the phone is tapped at that spot. Hold the button and drag: a swipe. Wheel: scrolling. Right mouse button: Home on the phone. After a click on the picture the keyboard types into the phone (the picture gets a blue frame); Esc gives the keyboard back to the computer. The phone’s keyboard language changes with the globe button to the right of the picture or with Ctrl + Space.",
            ["Экран телефона"] = "Phone screen",
            ["Экран:"] = "Screen:",
            ["Язык"] = "Lang",
            ["Язык iPhone переключён"] = "iPhone keyboard language switched",
            ["Язык программы · Language"] = "Language",
            ["Язык телефона"] = "Phone keyboard language",
            ["быстрее"] = "faster",
            ["виден: телефон отвечает на нажатия"] = "visible: the phone responds to taps",
            ["есть"] = "on",
            ["загружаю…"] = "loading…",
            ["замерла"] = "frozen",
            ["запущен"] = "running",
            ["идёт"] = "streaming",
            ["кабель"] = "cable",
            ["кабель ({0})"] = "cable ({0})",
            ["картинки нет"] = "no picture",
            ["компьютер не в сети"] = "the computer is offline",
            ["медленнее"] = "slower",
            ["меняется"] = "changing",
            ["не виден: включите AssistiveTouch"] = "not visible: turn on AssistiveTouch",
            ["не запущен"] = "not running",
            ["не идёт"] = "not streaming",
            ["не обновляется"] = "not updating",
            ["не подключён"] = "not connected",
            ["не подключён к приёмнику"] = "not connected to the receiver",
            ["неизвестно"] = "unknown",
            ["нет"] = "no",
            ["окно приёмника свёрнуто"] = "the receiver window is minimised",
            ["остановилась"] = "stopped",
            ["отключился от приёмника"] = "disconnected from the receiver",
            ["открывается…"] = "opening…",
            ["подключается…"] = "connecting…",
            ["подключаюсь…"] = "connecting…",
            ["подключён"] = "connected",
            ["подключён к приёмнику (соединений: {0})"] = "connected to the receiver (connections: {0})",
            ["пока неизвестно"] = "not known yet",
            ["приёмник не ждёт телефон"] = "the receiver is not waiting for the phone",
            ["приёмник не показывает"] = "the receiver shows nothing",
            ["приёмник перезапускается…"] = "the receiver is restarting…",
            ["проверяю…"] = "checking…",
            ["стоит на месте {0}"] = "still for {0}",
            ["телефон не отвечает на нажатия"] = "the phone does not respond to taps",
            ["узнать не удалось"] = "unknown",
            ["чёрная"] = "black",
        };

        /// <summary>
        /// The Romanian table, keyed by the same Russian strings as En and built the same way, with
        /// ordinal keys and index initializers where the last duplicate wins. Its texts refer to
        /// each other by their translated labels: "Ещё" is rendered "Setări", and the hint that
        /// tells the user to press it also says „Setări”. Both must change together, or the hint
        /// will name a button that does not exist. Entries equal to the English value, such as "{0}
        /// min", still matter, because an entry here is found before the English step is tried.
        /// </summary>
        private static readonly Dictionary<string, string> Ro = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [" (не менялась {0})"] = " (neschimbată de {0})",
            [" Если «uxplay-windows» нет в списке — проверьте, что iPhone в той же сети Wi‑Fi, что и компьютер."] = " Dacă „uxplay-windows” nu este în listă, verificați ca iPhone-ul să fie în aceeași rețea Wi‑Fi ca și computerul.",
            [" Нажмите на огонёк — откроется «Диагностика»."] = " Faceți clic pe indicator: se deschide „Diagnosticare”.",
            [" Приёмник ждёт подключения телефона."] = " Receptorul așteaptă telefonul.",
            [" Приёмник запущен, но не открыл ни одного порта для телефона."] = " Receptorul rulează, dar nu a deschis niciun port pentru telefon.",
            [" Проверить, ждёт ли приёмник телефон, не удалось."] = " Nu s-a putut verifica dacă receptorul așteaptă telefonul.",
            [" Программа сейчас сама перезапустит приёмник — подождите несколько секунд."] = " Programul va reporni acum receptorul. Așteptați câteva secunde.",
            [" Разблокировка показ не возвращает. Сделайте два шага:"] = " Deblocarea nu readuce oglindirea. Faceți doi pași:",
            ["1. Приёмник"] = "1. Receptor",
            ["2. Сеть"] = "2. Rețea",
            ["4. Видео"] = "4. Video",
            ["5. Картинка"] = "5. Imagine",
            ["7. Указатель"] = "7. Indicator",
            ["Bluetooth на компьютере не отвечает (возможно, выключен)."] = "Bluetooth-ul computerului nu răspunde (poate este oprit).",
            ["Bluetooth не подключён — нажатия не дойдут"] = "Bluetooth neconectat: atingerile nu vor ajunge la telefon",
            ["Bluetooth уже занят другой программой BleHid. Закройте её."] = "Bluetooth-ul este deja folosit de alt program BleHid. Închideți-l.",
            ["Tapnaut iPhone {0} · работает только на этом компьютере"] = "Tapnaut iPhone {0} · funcționează doar pe acest computer",
            ["Windows не сообщила, к какой сети подключён компьютер. iPhone должен быть в той же сети, что и компьютер."] = "Windows nu a spus la ce rețea este conectat computerul. iPhone-ul trebuie să fie în aceeași rețea ca și computerul.",
            ["Wi‑Fi (имя узнать не удалось)"] = "Wi‑Fi (nume necunoscut)",
            ["Wi‑Fi «{0}»"] = "Wi‑Fi „{0}”",
            ["iPhone держит с приёмником одно служебное соединение, без видео, уже {0}."] = "iPhone-ul păstrează de {0} o singură conexiune de control cu receptorul, fără video.",
            ["iPhone должен быть в этой же сети Wi‑Fi."] = "iPhone-ul trebuie să fie în aceeași rețea Wi‑Fi.",
            ["iPhone ещё подключён к компьютеру, но картинку больше не присылает. Так бывает, когда экран телефона гас. Включите повтор экрана заново:"] = "iPhone-ul este încă conectat la computer, dar nu mai trimite imaginea. Asta se întâmplă după ce ecranul telefonului s-a stins. Porniți din nou Oglindire ecran:",
            ["iPhone заблокирован"] = "iPhone-ul este blocat",
            ["iPhone не подключён по Bluetooth — клавиши до него не дойдут. Esc — вернуть клавиатуру компьютеру."] = "iPhone-ul nu este conectat prin Bluetooth: tastele nu vor ajunge la el. Esc dă tastatura înapoi computerului.",
            ["iPhone не подключён по Bluetooth — нажатия до него не дойдут. Esc — вернуть мышь компьютеру."] = "iPhone-ul nu este conectat prin Bluetooth: atingerile nu vor ajunge la el. Esc dă mouse-ul înapoi computerului.",
            ["iPhone не подключён по Bluetooth — язык переключить нельзя"] = "iPhone-ul nu este conectat prin Bluetooth: limba nu poate fi schimbată",
            ["iPhone не подключён по Bluetooth. На телефоне: Настройки → Bluetooth → «PC»."] = "iPhone-ul nu este conectat prin Bluetooth. Pe telefon: Configurări → Bluetooth → „PC”.",
            ["iPhone передаёт видео уже {0}, а окна с картинкой у приёмника нет."] = "iPhone-ul trimite video de {0}, dar receptorul nu are nicio fereastră cu imaginea.",
            ["iPhone подключён по Bluetooth, но «нажатие в точку» пока не принял."] = "iPhone-ul este conectat prin Bluetooth, dar încă nu a acceptat „atingerea directă”.",
            ["iPhone подключён по Bluetooth. Отвечает ли он на нажатия — пункт 7."] = "iPhone-ul este conectat prin Bluetooth. Dacă răspunde la atingeri: punctul 7.",
            ["iPhone сам выключил повтор экрана — так бывает, когда он блокируется или его экран гаснет."] = "iPhone-ul a oprit singur Oglindire ecran. Asta se întâmplă când se blochează sau când i se stinge ecranul.",
            ["{0} мин"] = "{0} min",
            ["{0} с"] = "{0} s",
            ["{0} ч"] = "{0} h",
            ["Авто"] = "Auto",
            ["Без сети iPhone не найдёт приёмник."] = "Fără rețea, iPhone-ul nu poate găsi receptorul.",
            ["В программе «Tapnaut iPhone» повторяется ошибка, поэтому она закрывается. Запустите её снова ярлыком «Tapnaut iPhone»."] = "Tapnaut iPhone dă mereu peste o eroare, așa că se închide. Porniți-l din nou cu scurtătura „Tapnaut iPhone”.",
            ["Видео"] = "Video",
            ["Включите на iPhone повтор экрана:"] = "Porniți Oglindire ecran pe iPhone:",
            ["Возможная неполадка. {0}: {1}."] = "Posibilă problemă. {0}: {1}.",
            ["Возможная причина — пункт {0}. {1}: {2}."] = "Cauză posibilă: punctul {0}. {1}: {2}.",
            ["Возможная причина. "] = "Cauză posibilă. ",
            ["Всё в порядке: картинка идёт, нажатия доходят до телефона."] = "Totul e în regulă: imaginea vine și atingerile ajung la telefon.",
            ["Всё в порядке: картинка идёт, телефон отвечает на нажатия."] = "Totul e în regulă: imaginea vine și telefonul răspunde la atingeri.",
            ["Выберите «uxplay-windows»."] = "Alegeți „uxplay-windows”.",
            ["Выберите в списке «uxplay-windows»."] = "Alegeți „uxplay-windows” din listă.",
            ["Главная причина — пункт {0}. {1}: {2}."] = "Cauza principală: punctul {0}. {1}: {2}.",
            ["Главная причина. "] = "Cauza principală. ",
            ["Двигаете мышь — двигается кружок на телефоне. Левая кнопка — нажатие; зажать и вести — смахивание. Колёсико — прокрутка. Клавиатура печатает в телефон. Правая кнопка мыши — «Домой» на телефоне (то же делает клавиша Home). Esc возвращает мышь компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Mișcați mouse-ul și cercul de pe telefon se mișcă. Butonul stâng: o atingere; țineți apăsat și trageți: o glisare. Rotița: derulare. Tastatura scrie în telefon. Butonul drept al mouse-ului: Acasă pe telefon (tasta Home face la fel). Esc dă mouse-ul înapoi computerului. Limba tastaturii telefonului se schimbă cu butonul cu globul din dreapta imaginii sau cu Ctrl + Spațiu.",
            ["Диагностика"] = "Diagnosticare",
            ["Дом"] = "Acasă",
            ["Домой"] = "Acasă",
            ["Домой жестом (запасной способ)"] = "Acasă prin gest (rezervă)",
            ["Домой — главный экран iPhone."] = "Acasă: ecranul principal al iPhone-ului.",
            ["Если буквы печатаются не на том языке, нажмите „Сменить язык на iPhone“ один раз. Дальше телефон будет следовать за языком Windows."] = "Dacă literele apar în altă limbă, apăsați o dată „Schimbă limba tastaturii iPhone”. După aceea telefonul va urma limba din Windows.",
            ["Если картинка стоит, а на телефоне меняется. Показ прервётся. Пока картинка идёт, кнопка просит нажать её дважды."] = "Pentru când imaginea de aici stă pe loc, dar pe telefon se schimbă. Oglindirea se va opri. Cât timp imaginea vine, butonul cere două apăsări.",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, нажмите «Перезапустить приёмник» в блоке «Экран телефона»."] = "Dacă imaginea se schimbă pe telefon, dar aici stă pe loc, apăsați „Repornește receptorul” în secțiunea „Ecranul telefonului”.",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, сначала снимите галочку «Прятать окно приёмника за окном программы» в блоке «Экран телефона». Если картинка после этого не ожила — нажмите там же «Перезапустить приёмник»."] = "Dacă imaginea se schimbă pe telefon, dar aici stă pe loc, debifați mai întâi „Ascunde fereastra receptorului în spatele acestei ferestre” în secțiunea „Ecranul telefonului”. Dacă imaginea tot nu se mișcă, apăsați în aceeași secțiune „Repornește receptorul”.",
            ["Если на телефоне картинка меняется, нажмите «Перезапустить приёмник»."] = "Dacă imaginea se schimbă pe telefon, apăsați „Repornește receptorul”.",
            ["Если на телефоне картинка меняется, сначала снимите галочку «Прятать окно приёмника за окном программы»."] = "Dacă imaginea se schimbă pe telefon, debifați mai întâi „Ascunde fereastra receptorului în spatele acestei ferestre”.",
            ["Если телефон погас и показ оборвался, следующий показ зависает, пока приёмник не перезапущен. С этой галочкой программа сама перезапускает приёмник через несколько секунд после такого обрыва. Больше она его не трогает. Пока вы сами не выбрали, галочка стоит, если приёмник запустила эта программа, и снята, если он уже работал до неё."] = "Dacă ecranul telefonului s-a stins și oglindirea s-a întrerupt, următoarea oglindire se blochează până când receptorul este repornit. Cu această casetă bifată, programul repornește receptorul la câteva secunde după o astfel de întrerupere și altfel nu se atinge de el. Până alegeți dumneavoastră, caseta este bifată dacă acest program a pornit receptorul și debifată dacă receptorul rula deja înainte.",
            ["Скрыть"] = "Ascunde",
            ["Скрыть ›"] = "Ascunde ›",
            ["Спрятать эту панель. Открыть её снова можно кнопкой с шестерёнкой в колонке рядом с картинкой."] = "Ascundeți acest panou. Îl deschideți din nou cu butonul cu roată dințată din coloana de lângă imagine.",
            ["Ещё"] = "Setări",
            ["Ещё: настройки, диагностика и пояснения."] = "Setări, diagnosticare și explicații.",
            ["Закрыть панель с настройками."] = "Închideți panoul cu setări.",
            ["Запасное"] = "Rezervă",
            ["Запустить UxPlay"] = "Pornește UxPlay",
            ["Исправить: перезапустить приёмник"] = "Remediază: repornește receptorul",
            ["Как в Windows: русский, румынский или украинский, если Windows на одном из них, иначе английский."] = "Ca în Windows: rusă, română sau ucraineană, dacă Windows este într-una dintre ele, altfel engleză.",
            ["Картинка"] = "Imagine",
            ["Картинка вернётся сама через пару секунд. "] = "Imaginea va reveni singură în câteva secunde. ",
            ["Картинка не обновляется"] = "Imaginea nu se actualizează",
            ["Картинка не обновляется уже {0}."] = "Imaginea nu s-a actualizat de {0}.",
            ["Картинка обновляется сама, а на нажатия телефон не отвечает: он не принимает указатель. Приёмник при этом в порядке."] = "Imaginea se actualizează, dar telefonul nu răspunde la atingeri: nu acceptă indicatorul. Receptorul este în regulă.",
            ["Картинка перестала обновляться, пока окно приёмника было спрятано, поэтому программа вернула его на место. Когда картинка снова пойдёт, окно спрячется само."] = "Imaginea nu s-a mai actualizat cât timp fereastra receptorului era ascunsă, așa că programul a pus fereastra la loc. Când imaginea vine din nou, fereastra se va ascunde singură.",
            ["Картинка появится здесь сама через пару секунд."] = "Imaginea va apărea aici singură în câteva secunde.",
            ["Картинка с телефона чёрная"] = "Imaginea de pe telefon este neagră",
            ["Клав"] = "Taste",
            ["Клавиатура на экране телефона"] = "Tastatura de pe ecranul telefonului",
            ["Клавиатура на экране телефона: показать или убрать. Пока подключена клавиатура компьютера, iPhone свою прячет."] = "Tastatura de pe ecranul telefonului: afișați-o sau ascundeți-o. Cât timp tastatura computerului e conectată, iPhone-ul o ascunde pe a sa.",
            ["Клавиатура печатает в телефон. Esc — вернуть. Язык — кнопка справа или Ctrl + Пробел."] = "Tastatura scrie în telefon. Esc o dă înapoi. Limba: butonul din dreapta sau Ctrl + Spațiu.",
            ["Клавиатура снова у компьютера."] = "Tastatura este din nou la computer.",
            ["Когда экран iPhone гаснет, картинка здесь замирает, и повтор экрана приходится включать заново. С этой галочкой программа, пока она открыта, раз в 20 секунд чуть сдвигает указатель на телефоне и возвращает обратно. Нажатий она не делает."] = "Când ecranul iPhone-ului se stinge, imaginea de aici îngheață și Oglindire ecran trebuie pornită din nou. Cu această casetă bifată, cât timp programul e deschis, el mișcă puțin indicatorul pe telefon la fiecare 20 de secunde și îl readuce înapoi. Nu atinge nimic.",
            ["Компьютер подключён к сети кабелем. iPhone должен быть в Wi‑Fi той же сети (того же роутера)."] = "Computerul este conectat la rețea prin cablu. iPhone-ul trebuie să fie pe Wi‑Fi-ul aceleiași rețele (al aceluiași router).",
            ["Менять язык iPhone вместе с языком Windows"] = "Schimbă limba iPhone-ului odată cu limba din Windows",
            ["Мышь"] = "Mouse",
            ["Мышь двигает указатель телефона, клавиатура печатает в телефон. Esc возвращает мышь компьютеру."] = "Mouse-ul mișcă indicatorul telefonului, iar tastatura scrie în telefon. Esc dă mouse-ul înapoi computerului.",
            ["Мышь снова у компьютера."] = "Mouse-ul este din nou la computer.",
            ["Мышь управляет телефоном. Правая кнопка — Домой. Esc — вернуть мышь."] = "Mouse-ul controlează telefonul. Butonul drept: Acasă. Esc dă mouse-ul înapoi.",
            ["На iPhone откройте «Повтор экрана», нажмите «Остановить повтор», подождите несколько секунд и снова выберите «uxplay-windows». Если не помогло — нажмите «Перезапустить приёмник»."] = "Pe iPhone deschideți Oglindire ecran, atingeți „Oprește oglindirea”, așteptați câteva secunde și alegeți din nou „uxplay-windows”. Dacă nu ajută, apăsați „Repornește receptorul”.",
            ["На iPhone откройте Пункт управления, нажмите «Повтор экрана» и выберите «uxplay-windows»."] = "Pe iPhone deschideți centrul de control, atingeți Oglindire ecran și alegeți „uxplay-windows”.",
            ["На iPhone: Настройки → Bluetooth → нажмите «PC» в списке «Мои устройства». Bluetooth на телефоне должен быть включён."] = "Pe iPhone: Configurări → Bluetooth → atingeți „PC” la Dispozitivele mele. Bluetooth-ul telefonului trebuie să fie pornit.",
            ["На iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch — включите. На экране телефона должен появиться кружок."] = "Pe iPhone: Configurări → Accesibilitate → Atingere → activați AssistiveTouch. Pe ecranul telefonului ar trebui să apară un cerc.",
            ["На iPhone: Пункт управления → «Повтор экрана» → «uxplay-windows»."] = "Pe iPhone: centrul de control → Oglindire ecran → „uxplay-windows”.",
            ["На случай, если кнопка «Домой» в колонке справа от картинки не срабатывает: программа проводит указателем снизу вверх, как пальцем."] = "Pentru când butonul Acasă din coloana din dreapta imaginii nu funcționează: programul glisează indicatorul de jos în sus, ca un deget.",
            ["На экране остаётся одна картинка телефона — в этом окне."] = "Pe ecran rămâne o singură imagine a telefonului: în această fereastră.",
            ["Наведите мышь на строку или кнопку — появится подробное пояснение."] = "Țineți mouse-ul pe un rând sau pe un buton pentru o explicație mai lungă.",
            ["Нажатие в точку"] = "Atingere directă",
            ["Нажатие в точку / Режим мыши"] = "Atingere directă / Modul mouse",
            ["Нажатия до телефона не дойдут."] = "Atingerile nu vor ajunge la telefon.",
            ["Нажатия доходят до телефона."] = "Atingerile ajung la telefon.",
            ["Нажатия доходят, но «нажатие в точку» телефон пока не принял."] = "Atingerile ajung, dar telefonul încă nu a acceptat „atingerea directă”.",
            ["Нажатия пока не дойдут до телефона."] = "Atingerile nu vor ajunge încă la telefon.",
            ["Нажмите «Запустить UxPlay» на карточке."] = "Apăsați „Pornește UxPlay” pe card.",
            ["Нажмите «Исправить»: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "Apăsați „Remediază”: receptorul va reporni. Apoi porniți din nou Oglindire ecran pe iPhone.",
            ["Нажмите «Повтор экрана» (два прямоугольника)."] = "Atingeți Oglindire ecran (două dreptunghiuri).",
            ["Нажмите «Повтор экрана». Если «uxplay-windows» уже отмечен — нажмите «Остановить повтор»."] = "Atingeți Oglindire ecran. Dacă „uxplay-windows” este deja bifat, atingeți „Oprește oglindirea”.",
            ["Нажмите ещё раз, чтобы перезапустить"] = "Apăsați din nou pentru a reporni",
            ["Нажмите кнопку «Перезапустить приёмник» ниже."] = "Apăsați butonul „Repornește receptorul” de mai jos.",
            ["Нажмите на картинку — мышь перейдёт к телефону."] = "Faceți clic pe imagine și mouse-ul trece la telefon.",
            ["Нажмите на картинку: если телефон ответит, пункт станет зелёным."] = "Faceți clic pe imagine: dacă telefonul răspunde, punctul devine verde.",
            ["Настройка переключена, но записать её в файл не получилось: после перезапуска программы она вернётся к прежнему значению."] = "Setarea a fost schimbată, dar nu a putut fi salvată în fișier: după repornirea programului va reveni la valoarea de dinainte.",
            ["Не давать экрану iPhone гаснуть"] = "Nu lăsa ecranul iPhone-ului să se stingă",
            ["Не менялась {0}, хотя iPhone передаёт экран: приёмник завис."] = "Neschimbată de {0}, deși iPhone-ul trimite ecranul: receptorul s-a blocat.",
            ["Не получилось перезапустить приёмник."] = "Receptorul nu a putut fi repornit.",
            ["Не получилось перезапустить приёмник: {0}"] = "Receptorul nu a putut fi repornit: {0}",
            ["Не удалось включить управление по Bluetooth: {0}"] = "Controlul prin Bluetooth nu a putut fi pornit: {0}",
            ["Не удалось запустить UxPlay: {0}"] = "UxPlay nu a putut fi pornit: {0}",
            ["Не удалось остановить UxPlay. Закройте его сами: значок «uxplay-windows» возле часов, правая кнопка мыши, выход. Потом нажмите «Перезапустить приёмник» ещё раз."] = "UxPlay nu a putut fi oprit. Închideți-l dumneavoastră: pictograma „uxplay-windows” de lângă ceas, butonul drept al mouse-ului, ieșire. Apoi apăsați din nou „Repornește receptorul”.",
            ["Неполадка. {0}: {1}."] = "Problemă. {0}: {1}.",
            ["Неполадок не видно: картинка идёт, iPhone подключён по Bluetooth. Отвечает ли он на нажатия, покажет первое нажатие на картинку."] = "Nu se văd probleme: imaginea vine, iPhone-ul este conectat prin Bluetooth. Primul clic pe imagine va arăta dacă răspunde la atingeri.",
            ["Нет картинки с телефона"] = "Nu vine imagine de la telefon",
            ["Нужно, если картинка стоит на месте, хотя на телефоне она меняется. Показ экрана прервётся, его надо будет включить на iPhone заново. Пока картинка идёт, кнопка просит нажать её дважды, чтобы случайный щелчок не прервал показ; когда картинка стоит или её нет, хватает одного нажатия."] = "Necesar când imaginea de aici stă pe loc, deși pe telefon se schimbă. Oglindirea se va opri și va trebui pornită din nou pe iPhone. Cât timp imaginea vine, butonul cere două apăsări, ca un clic întâmplător să nu oprească oglindirea; când imaginea stă pe loc sau lipsește, ajunge o apăsare.",
            ["Окно приёмника не принимает нужный размер, поэтому оно осталось на экране на прежнем месте. Галочка «Прятать окно приёмника за окном программы» снята."] = "Fereastra receptorului nu acceptă dimensiunea necesară, așa că a rămas pe ecran unde era. Caseta „Ascunde fereastra receptorului în spatele acestei ferestre” a fost debifată.",
            ["Окно приёмника не спрятано"] = "Fereastra receptorului nu este ascunsă",
            ["Окно приёмника сейчас не прячется: оно не принимает нужный размер. Так будет до закрытия программы."] = "Fereastra receptorului nu este ascunsă acum: nu acceptă dimensiunea necesară. Așa rămâne până la închiderea programului.",
            ["Окно приёмника сейчас не прячется: со спрятанным окном картинка дважды подряд перестала обновляться. Так будет до закрытия программы."] = "Fereastra receptorului nu este ascunsă acum: cu ea ascunsă, imaginea s-a oprit de două ori la rând. Așa rămâne până la închiderea programului.",
            ["Окно с экраном телефона свёрнуто"] = "Fereastra cu ecranul telefonului este minimizată",
            ["Она принимает картинку с телефона. Нажмите кнопку ниже — она запустится."] = "Primește imaginea de la telefon. Apăsați butonul de mai jos și va porni.",
            ["Откройте Пункт управления (проведите вниз от правого верхнего угла экрана)."] = "Deschideți centrul de control (glisați în jos din colțul din dreapta sus al ecranului).",
            ["Передача экрана остановилась"] = "Ecranul nu mai vine",
            ["Перезапускать приёмник, когда показ оборвался сам"] = "Repornește receptorul când oglindirea se întrerupe singură",
            ["Перезапускаю приёмник…"] = "Repornesc receptorul…",
            ["Перезапускаю…"] = "Repornesc…",
            ["Перезапустить приёмник"] = "Repornește receptorul",
            ["Повтор экрана на iPhone выключился. Если вы не выключали его сами — так бывает, когда телефон блокируется или его экран гаснет; разблокировка показ не возвращает. Включите его заново:"] = "Oglindire ecran pe iPhone s-a oprit. Dacă nu ați oprit-o dumneavoastră, asta se întâmplă când telefonul se blochează sau i se stinge ecranul; deblocarea nu o readuce. Porniți-o din nou:",
            ["Повтор экрана на iPhone выключился. Проверяю приёмник…"] = "Oglindire ecran pe iPhone s-a oprit. Verific receptorul…",
            ["Подключите компьютер к той же сети Wi‑Fi, что и iPhone."] = "Conectați computerul la aceeași rețea Wi‑Fi ca iPhone-ul.",
            ["Подождите несколько секунд."] = "Așteptați câteva secunde.",
            ["Подождите несколько секунд. Потом повтор экрана надо будет включить на iPhone заново."] = "Așteptați câteva secunde. Apoi porniți din nou Oglindire ecran pe iPhone.",
            ["Подходит, только если на iPhone ровно два языка клавиатуры."] = "Potrivit doar dacă iPhone-ul are exact două limbi de tastatură.",
            ["Пока пользуйтесь «режимом мыши»."] = "Deocamdată folosiți „modul mouse”.",
            ["Пока экран телефона погашен, он не передаёт картинку."] = "Cât timp ecranul telefonului e stins, nu trimite imaginea.",
            ["Пока экран телефона погашен, он не передаёт картинку. Разблокируйте iPhone. Если картинка не вернулась сама, включите повтор экрана заново:"] = "Cât timp ecranul telefonului e stins, nu trimite imaginea. Deblocați iPhone-ul. Dacă imaginea nu revine singură, porniți din nou Oglindire ecran:",
            ["Показ оборвался, и программа сама перезапустила приёмник. Включите на iPhone повтор экрана:"] = "Oglindirea s-a întrerupt și programul a repornit receptorul. Porniți Oglindire ecran pe iPhone:",
            ["Показ оборвался, но перезапустить приёмник автоматически не получилось. "] = "Oglindirea s-a întrerupt, dar receptorul nu a putut fi repornit automat. ",
            ["Показ оборвался, приёмник перезапущен автоматически. Включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "Oglindirea s-a întrerupt și receptorul a fost repornit automat. Pe iPhone porniți Oglindire ecran și alegeți „uxplay-windows”.",
            ["Показ прервался"] = "Oglindirea s-a oprit",
            ["Понятно"] = "Am înțeles",
            ["После нажатий картинка не меняется."] = "Imaginea nu se schimbă după clicuri.",
            ["Похоже, приёмник завис"] = "Receptorul pare blocat",
            ["Приёмник"] = "Receptor",
            ["Приёмник держит старую картинку: в таком виде новый показ он не примет."] = "Receptorul ține o imagine veche: așa nu va accepta o oglindire nouă.",
            ["Приёмник перезапущен"] = "Receptorul a fost repornit",
            ["Приёмник перезапущен и ждёт телефон."] = "Receptorul a fost repornit și așteaptă telefonul.",
            ["Приёмник перезапущен. Теперь включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "Receptorul a fost repornit. Acum porniți Oglindire ecran pe iPhone și alegeți „uxplay-windows”.",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа держит то окно ровно позади своего окна — сразу, как оно появилось, — а когда галочку снимают или программу закрывают, возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно на место, а когда картинка снова пойдёт — спрячет опять. Галочку она сама не снимает. Пока окно программы свёрнуто, окно приёмника видно."] = "Receptorul arată ecranul telefonului și în fereastra sa „AirPlay Video Stream”. Cu această casetă bifată, programul ține acea fereastră exact în spatele ferestrei sale din clipa în care apare, iar când caseta este debifată sau programul se închide, o pune înapoi unde era și la dimensiunea de dinainte. Dacă imaginea nu se mai actualizează cât timp acea fereastră e ascunsă, programul pune fereastra la loc singur și o ascunde din nou când imaginea revine. Nu debifează niciodată singur caseta. Cât timp fereastra programului e minimizată, fereastra receptorului se vede.",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа на время показа держит то окно ровно позади своего окна, а когда галочку снимают или программу закрывают — возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно и снимет галочку. Пока окно программы свёрнуто, окно приёмника видно."] = "Receptorul arată ecranul telefonului și în fereastra sa „AirPlay Video Stream”. Cu această casetă bifată, cât timp oglindirea e pornită, programul ține acea fereastră exact în spatele ferestrei sale, iar când caseta este debifată sau programul se închide, o pune înapoi unde era și la dimensiunea de dinainte. Dacă imaginea nu se mai actualizează cât timp acea fereastră e ascunsă, programul pune fereastra la loc și debifează singur caseta. Cât timp fereastra programului e minimizată, fereastra receptorului se vede.",
            ["Приёмник уже перезапускается."] = "Receptorul repornește deja.",
            ["Проверить"] = "Verifică",
            ["Проверьте AssistiveTouch на iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch. На экране телефона должен появиться кружок."] = "Verificați AssistiveTouch pe iPhone: Configurări → Accesibilitate → Atingere → AssistiveTouch. Pe ecranul telefonului ar trebui să apară un cerc.",
            ["Проверяю…"] = "Verific…",
            ["Программа UxPlay не запущена"] = "UxPlay nu rulează",
            ["Программа UxPlay не найдена в Program Files."] = "UxPlay nu a fost găsit în Program Files.",
            ["Программа uxplay-windows принимает картинку с телефона."] = "Programul uxplay-windows primește imaginea de la telefon.",
            ["Программа «Tapnaut iPhone» закрылась из-за ошибки: {0}"] = "Tapnaut iPhone s-a închis din cauza unei erori: {0}",
            ["Программа «Tapnaut iPhone» уже запущена, но не отвечает. Подождите несколько секунд и запустите её ещё раз."] = "Tapnaut iPhone rulează deja, dar nu răspunde. Așteptați câteva secunde și porniți-l din nou.",
            ["Прятать окно приёмника за окном программы"] = "Ascunde fereastra receptorului în spatele acestei ferestre",
            ["Прятать окно приёмника на этом компьютере не получается: со спрятанным окном картинка с телефона перестала обновляться. Программа вернула окно на место и сняла галочку. Если картинка так и стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "Ascunderea ferestrei receptorului nu funcționează pe acest computer: cu ea ascunsă, imaginea de la telefon nu s-a mai actualizat. Programul a pus fereastra la loc și a debifat caseta. Dacă imaginea tot stă pe loc, apăsați „Repornește receptorul” și porniți din nou Oglindire ecran pe iPhone.",
            ["Раз в 20 секунд чуть сдвигает указатель на телефоне. Нажатий не делает."] = "Mișcă puțin indicatorul pe telefon la fiecare 20 de secunde. Nu atinge nimic.",
            ["Разблокируйте iPhone."] = "Deblocați iPhone-ul.",
            ["Разблокируйте iPhone. Если его экран включён, а здесь темно — нажмите «Перезапустить приёмник»."] = "Deblocați iPhone-ul. Dacă ecranul lui e pornit, dar aici e întuneric, apăsați „Repornește receptorul”.",
            ["Разблокируйте iPhone. Если экран включён, а здесь всё равно темно — выведите окно «AirPlay Video Stream» на передний план."] = "Deblocați iPhone-ul. Dacă ecranul lui e pornit și aici tot e întuneric, aduceți în față fereastra „AirPlay Video Stream”.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрывать другими окнами, но нельзя сворачивать."] = "Restaurați fereastra „AirPlay Video Stream” (pictograma ei e în bara de activități). Poate fi acoperită de alte ferestre, dar nu trebuie minimizată.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрыть другими окнами, но нельзя сворачивать."] = "Restaurați fereastra „AirPlay Video Stream” (pictograma ei e în bara de activități). Poate fi acoperită de alte ferestre, dar nu trebuie minimizată.",
            ["Режим мыши"] = "Modul mouse",
            ["Сейчас: нажатие в точку — щелчок по картинке нажимает на телефоне в этом месте. Нажмите, чтобы перейти в режим мыши."] = "Acum: atingere directă. Un clic pe imagine atinge telefonul în acel loc. Apăsați pentru a trece la modul mouse.",
            ["Сейчас: режим мыши — мышь двигает указатель телефона. Нажмите, чтобы перейти к нажатию в точку."] = "Acum: modul mouse. Mouse-ul mișcă indicatorul telefonului. Apăsați pentru a trece la atingerea directă.",
            ["Сеть"] = "Rețea",
            ["Скорость указателя"] = "Viteza indicatorului",
            ["Сменить язык на iPhone"] = "Schimbă limba tastaturii iPhone",
            ["Сменить язык на iPhone (то же, что Ctrl + Пробел на клавиатуре телефона)."] = "Schimbă limba tastaturii iPhone (la fel ca Ctrl + Spațiu pe tastatura telefonului).",
            ["Сменить язык на iPhone. Нажмите несколько раз подряд, чтобы пройти по всем языкам телефона."] = "Schimbă limba tastaturii iPhone. Apăsați de mai multe ori la rând pentru a trece prin toate limbile telefonului.",
            ["Сменить язык на iPhone. Программа считает, что телефон сейчас печатает на языке {0}. Если буквы не те — нажмите один раз."] = "Schimbă limba tastaturii iPhone. Programul consideră că telefonul scrie acum în {0}. Dacă literele nu sunt cele bune, apăsați o dată.",
            ["Сначала исправьте пункт {0}."] = "Remediați mai întâi punctul {0}.",
            ["Сначала нужен Bluetooth (пункт 6)."] = "Mai întâi e nevoie de Bluetooth (punctul 6).",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться, поэтому до закрытия программы окно приёмника больше не прячется. Галочка остаётся: при следующем запуске программа спрячет окно снова. Если картинка стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "Cu fereastra receptorului ascunsă, imaginea s-a oprit de două ori la rând, așa că fereastra receptorului nu mai este ascunsă până la închiderea programului. Caseta rămâne bifată: la următoarea pornire programul va ascunde din nou fereastra. Dacă imaginea stă pe loc, apăsați „Repornește receptorul” și porniți din nou Oglindire ecran pe iPhone.",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться. Программа вернула то окно на место и до своего закрытия больше его не прячет."] = "Cu fereastra receptorului ascunsă, imaginea s-a oprit de două ori la rând. Programul a pus acea fereastră la loc și nu o mai ascunde până se închide.",
            ["Со спрятанным окном приёмника картинка перестала обновляться, поэтому программа вернула то окно на место и сняла галочку «Прятать окно приёмника за окном программы»."] = "Cu fereastra receptorului ascunsă, imaginea nu s-a mai actualizat, așa că programul a pus acea fereastră la loc și a debifat „Ascunde fereastra receptorului în spatele acestei ferestre”.",
            ["Со спрятанным окном приёмника картинка перестала обновляться. Программа вернула то окно на место и больше его не прячет."] = "Cu fereastra receptorului ascunsă, imaginea nu s-a mai actualizat. Programul a pus acea fereastră la loc și nu o mai ascunde.",
            ["Состояние"] = "Stare",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. До закрытия программы оно остаётся на своём месте; при следующем запуске программа попробует снова."] = "Fereastra receptorului nu a putut fi ascunsă: nu acceptă dimensiunea necesară. Rămâne unde este până la închiderea programului; la următoarea pornire programul va încerca din nou.",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. Программа вернула его на место и сняла галочку."] = "Fereastra receptorului nu a putut fi ascunsă: nu acceptă dimensiunea necesară. Programul a pus-o la loc și a debifat caseta.",
            ["Станет видно, когда картинка пойдёт."] = "Se va vedea când vine imaginea.",
            ["Так бывает, когда экран телефона неподвижен."] = "Asta se întâmplă când nimic nu se mișcă pe ecranul telefonului.",
            ["Телефон не отвечает на нажатия"] = "Telefonul nu răspunde la atingeri",
            ["Телефон передаёт экран, но картинка здесь не обновляется. Нажмите кнопку: приёмник перезапустится. После этого включите на iPhone «Повтор экрана» заново."] = "Telefonul trimite ecranul, dar imaginea de aici nu se actualizează. Apăsați butonul: receptorul va reporni. Apoi porniți din nou Oglindire ecran pe iPhone.",
            ["Телефон передаёт экран, но картинка здесь стоит. Нажмите кнопку: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "Telefonul trimite ecranul, dar imaginea de aici stă pe loc. Apăsați butonul: receptorul va reporni. Apoi porniți din nou Oglindire ecran pe iPhone.",
            ["Телефон пока не принял «нажатие в точку». Пользуйтесь «режимом мыши»."] = "Telefonul încă nu a acceptat „atingerea directă”. Folosiți „modul mouse”.",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. Программа помнит, с каким языком Windows телефон идёт в ногу. Когда язык Windows становится другим, она один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Спросить у телефона, какой язык на нём включён, нельзя; если языки разошлись, кнопка «Сменить язык на iPhone» ставит их в ногу. Если на телефоне три языка и больше, каждое нажатие переходит к следующему."] = "Telefonul decide singur în ce limbă scrie; limba din Windows nu are efect asupra lui. Programul ține minte cu ce limbă din Windows ține pasul telefonul. Când limba din Windows se schimbă, apasă o dată Ctrl + Spațiu pe telefon: imediat, dacă fereastra Tapnaut iPhone este activă în acel moment, altfel înainte de prima tastă care merge la telefon. Telefonul nu poate fi întrebat ce limbă folosește; dacă cele două nu mai țin pasul, butonul „Schimbă limba tastaturii iPhone” le aduce din nou în pas. Dacă telefonul are trei limbi sau mai multe, fiecare apăsare trece la următoarea.",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. С этой галочкой программа, когда язык Windows становится другим, один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Одно такое нажатие переключает телефон только между двумя последними языками, поэтому галочка подходит, только если на iPhone ровно два языка клавиатуры. Спросить у телефона, какой язык на нём включён, нельзя: если языки разошлись, нажмите кнопку с глобусом справа от картинки."] = "Telefonul decide singur în ce limbă scrie; limba din Windows nu are efect asupra lui. Cu această casetă bifată, când limba din Windows se schimbă, programul apasă o dată Ctrl + Spațiu pe telefon: imediat, dacă fereastra Tapnaut iPhone este activă în acel moment, altfel înainte de prima tastă care merge la telefon. O astfel de apăsare comută telefonul doar între ultimele două limbi, așa că caseta se potrivește doar unui iPhone cu exact două limbi de tastatură. Telefonul nu poate fi întrebat ce limbă folosește: dacă cele două nu mai țin pasul, apăsați butonul cu globul din dreapta imaginii.",
            ["Теперь включите на iPhone повтор экрана:"] = "Acum porniți Oglindire ecran pe iPhone:",
            ["Точка"] = "Punct",
            ["Указатель на iPhone"] = "Indicatorul pe iPhone",
            ["Управление"] = "Control",
            ["Управлять телефоном мышью"] = "Controlează telefonul cu mouse-ul",
            ["Через несколько секунд после обрыва показа приёмник перезапустится сам."] = "La câteva secunde după ce oglindirea se întrerupe, receptorul repornește singur.",
            ["Что сделать: "] = "Ce trebuie făcut: ",
            ["Чтобы это не повторялось, нажмите «Ещё» (шестерёнка справа) и поставьте галочку «Не давать экрану iPhone гаснуть»."] = "Ca să nu se mai întâmple, apăsați „Setări” (rotița dințată din dreapta) și bifați „Nu lăsa ecranul iPhone-ului să se stingă”.",
            ["Щелчок по картинке — нажатие. После него клавиатура печатает в телефон; Esc возвращает её компьютеру."] = "Un clic pe imagine este o atingere. După el, tastatura scrie în telefon; Esc o dă înapoi computerului.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте."] = "Faceți clic pe imagine și telefonul este atins în acel loc.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте. Зажать кнопку и вести — смахивание. Колёсико — прокрутка. Правая кнопка мыши — «Домой» на телефоне. После щелчка по картинке клавиатура печатает в телефон (рамка картинки синяя); Esc возвращает клавиатуру компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Faceți clic pe imagine și telefonul este atins în acel loc. Țineți butonul apăsat și trageți: o glisare. Rotița: derulare. Butonul drept al mouse-ului: Acasă pe telefon. După un clic pe imagine, tastatura scrie în telefon (imaginea are chenar albastru); Esc dă tastatura înapoi computerului. Limba tastaturii telefonului se schimbă cu butonul cu globul din dreapta imaginii sau cu Ctrl + Spațiu.",
            ["Экран телефона"] = "Ecranul telefonului",
            ["Экран:"] = "Ecran:",
            ["Язык"] = "Limbă",
            ["Язык iPhone переключён"] = "Limba iPhone-ului a fost schimbată",
            ["Язык программы · Language"] = "Limba programului · Language",
            ["Язык телефона"] = "Limba tastaturii telefonului",
            ["быстрее"] = "mai repede",
            ["виден: телефон отвечает на нажатия"] = "vizibil: telefonul răspunde la atingeri",
            ["есть"] = "da",
            ["загружаю…"] = "se încarcă…",
            ["замерла"] = "înghețată",
            ["запущен"] = "pornit",
            ["идёт"] = "vine",
            ["кабель"] = "cablu",
            ["кабель ({0})"] = "cablu ({0})",
            ["картинки нет"] = "nu e imagine",
            ["компьютер не в сети"] = "computerul nu e în rețea",
            ["медленнее"] = "mai încet",
            ["меняется"] = "se schimbă",
            ["не виден: включите AssistiveTouch"] = "nu se vede: activați AssistiveTouch",
            ["не запущен"] = "nepornit",
            ["не идёт"] = "nu vine",
            ["не обновляется"] = "nu se actualizează",
            ["не подключён"] = "neconectat",
            ["не подключён к приёмнику"] = "neconectat la receptor",
            ["неизвестно"] = "necunoscut",
            ["нет"] = "nu",
            ["окно приёмника свёрнуто"] = "fereastra receptorului e minimizată",
            ["остановилась"] = "s-a oprit",
            ["отключился от приёмника"] = "deconectat de la receptor",
            ["открывается…"] = "se deschide…",
            ["подключается…"] = "se conectează…",
            ["подключаюсь…"] = "mă conectez…",
            ["подключён"] = "conectat",
            ["подключён к приёмнику (соединений: {0})"] = "conectat la receptor (conexiuni: {0})",
            ["пока неизвестно"] = "încă necunoscut",
            ["приёмник не ждёт телефон"] = "receptorul nu așteaptă telefonul",
            ["приёмник не показывает"] = "receptorul nu arată nimic",
            ["приёмник перезапускается…"] = "receptorul repornește…",
            ["проверяю…"] = "verific…",
            ["стоит на месте {0}"] = "stă pe loc de {0}",
            ["телефон не отвечает на нажатия"] = "telefonul nu răspunde la atingeri",
            ["узнать не удалось"] = "necunoscut",
            ["чёрная"] = "neagră",
        };

        /// <summary>
        /// The Ukrainian table, built like the others, with ordinal keys and index initializers
        /// where a repeated key overwrites the earlier one. Entries whose value equals the Russian
        /// key, such as "Авто", "Клав", "Точка" and "{0} с", are required: removing one would make
        /// T fall back to the English value for that label. Placeholders such as {0} keep the same
        /// indexes as in the key, which F relies on. The mixed label "Язык программы · Language"
        /// keeps its " · Language" tail here, as in Ro but not in En.
        /// </summary>
        private static readonly Dictionary<string, string> Uk = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [" (не менялась {0})"] = " (не змінювалося {0})",
            [" Если «uxplay-windows» нет в списке — проверьте, что iPhone в той же сети Wi‑Fi, что и компьютер."] = " Якщо «uxplay-windows» немає у списку, перевірте, що iPhone у тій самій мережі Wi‑Fi, що й комп’ютер.",
            [" Нажмите на огонёк — откроется «Диагностика»."] = " Натисніть на вогник: відкриється «Діагностика».",
            [" Приёмник ждёт подключения телефона."] = " Приймач чекає на телефон.",
            [" Приёмник запущен, но не открыл ни одного порта для телефона."] = " Приймач запущено, але він не відкрив жодного порту для телефону.",
            [" Проверить, ждёт ли приёмник телефон, не удалось."] = " Не вдалося перевірити, чи чекає приймач на телефон.",
            [" Программа сейчас сама перезапустит приёмник — подождите несколько секунд."] = " Програма зараз сама перезапустить приймач. Зачекайте кілька секунд.",
            [" Разблокировка показ не возвращает. Сделайте два шага:"] = " Розблокування не повертає показ. Зробіть два кроки:",
            ["1. Приёмник"] = "1. Приймач",
            ["2. Сеть"] = "2. Мережа",
            ["4. Видео"] = "4. Відео",
            ["5. Картинка"] = "5. Зображення",
            ["7. Указатель"] = "7. Вказівник",
            ["Bluetooth на компьютере не отвечает (возможно, выключен)."] = "Bluetooth на комп’ютері не відповідає (можливо, вимкнено).",
            ["Bluetooth не подключён — нажатия не дойдут"] = "Bluetooth не підключено: натискання не дійдуть до телефону",
            ["Bluetooth уже занят другой программой BleHid. Закройте её."] = "Bluetooth уже зайнятий іншою програмою BleHid. Закрийте її.",
            ["Tapnaut iPhone {0} · работает только на этом компьютере"] = "Tapnaut iPhone {0} · працює лише на цьому комп’ютері",
            ["Windows не сообщила, к какой сети подключён компьютер. iPhone должен быть в той же сети, что и компьютер."] = "Windows не повідомила, до якої мережі підключено комп’ютер. iPhone має бути в тій самій мережі, що й комп’ютер.",
            ["Wi‑Fi (имя узнать не удалось)"] = "Wi‑Fi (назву дізнатися не вдалося)",
            ["Wi‑Fi «{0}»"] = "Wi‑Fi «{0}»",
            ["iPhone держит с приёмником одно служебное соединение, без видео, уже {0}."] = "iPhone тримає з приймачем одне службове з’єднання, без відео, уже {0}.",
            ["iPhone должен быть в этой же сети Wi‑Fi."] = "iPhone має бути в цій самій мережі Wi‑Fi.",
            ["iPhone ещё подключён к компьютеру, но картинку больше не присылает. Так бывает, когда экран телефона гас. Включите повтор экрана заново:"] = "iPhone ще підключений до комп’ютера, але зображення більше не надсилає. Так буває, коли екран телефону згасав. Увімкніть відеодублювання знову:",
            ["iPhone заблокирован"] = "iPhone заблоковано",
            ["iPhone не подключён по Bluetooth — клавиши до него не дойдут. Esc — вернуть клавиатуру компьютеру."] = "iPhone не підключено через Bluetooth: клавіші до нього не дійдуть. Esc повертає клавіатуру комп’ютеру.",
            ["iPhone не подключён по Bluetooth — нажатия до него не дойдут. Esc — вернуть мышь компьютеру."] = "iPhone не підключено через Bluetooth: натискання до нього не дійдуть. Esc повертає мишу комп’ютеру.",
            ["iPhone не подключён по Bluetooth — язык переключить нельзя"] = "iPhone не підключено через Bluetooth: мову змінити не можна",
            ["iPhone не подключён по Bluetooth. На телефоне: Настройки → Bluetooth → «PC»."] = "iPhone не підключено через Bluetooth. На телефоні: Параметри → Bluetooth → «PC».",
            ["iPhone передаёт видео уже {0}, а окна с картинкой у приёмника нет."] = "iPhone передає відео вже {0}, а вікна із зображенням у приймача немає.",
            ["iPhone подключён по Bluetooth, но «нажатие в точку» пока не принял."] = "iPhone підключено через Bluetooth, але «натискання в точку» він поки не прийняв.",
            ["iPhone подключён по Bluetooth. Отвечает ли он на нажатия — пункт 7."] = "iPhone підключено через Bluetooth. Чи відповідає він на натискання: пункт 7.",
            ["iPhone сам выключил повтор экрана — так бывает, когда он блокируется или его экран гаснет."] = "iPhone сам вимкнув відеодублювання. Так буває, коли він блокується або його екран гасне.",
            ["{0} мин"] = "{0} хв",
            ["{0} с"] = "{0} с",
            ["{0} ч"] = "{0} год",
            ["Авто"] = "Авто",
            ["Без сети iPhone не найдёт приёмник."] = "Без мережі iPhone не знайде приймач.",
            ["В программе «Tapnaut iPhone» повторяется ошибка, поэтому она закрывается. Запустите её снова ярлыком «Tapnaut iPhone»."] = "У програмі «Tapnaut iPhone» повторюється помилка, тому вона закривається. Запустіть її знову ярликом «Tapnaut iPhone».",
            ["Видео"] = "Відео",
            ["Включите на iPhone повтор экрана:"] = "Увімкніть на iPhone відеодублювання:",
            ["Возможная неполадка. {0}: {1}."] = "Можлива несправність. {0}: {1}.",
            ["Возможная причина — пункт {0}. {1}: {2}."] = "Можлива причина: пункт {0}. {1}: {2}.",
            ["Возможная причина. "] = "Можлива причина. ",
            ["Всё в порядке: картинка идёт, нажатия доходят до телефона."] = "Усе гаразд: зображення надходить, натискання доходять до телефону.",
            ["Всё в порядке: картинка идёт, телефон отвечает на нажатия."] = "Усе гаразд: зображення надходить, телефон відповідає на натискання.",
            ["Выберите «uxplay-windows»."] = "Виберіть «uxplay-windows».",
            ["Выберите в списке «uxplay-windows»."] = "Виберіть у списку «uxplay-windows».",
            ["Главная причина — пункт {0}. {1}: {2}."] = "Головна причина: пункт {0}. {1}: {2}.",
            ["Главная причина. "] = "Головна причина. ",
            ["Двигаете мышь — двигается кружок на телефоне. Левая кнопка — нажатие; зажать и вести — смахивание. Колёсико — прокрутка. Клавиатура печатает в телефон. Правая кнопка мыши — «Домой» на телефоне (то же делает клавиша Home). Esc возвращает мышь компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Рухаєте мишу, і рухається кружечок на телефоні. Ліва кнопка: натискання; затиснути й вести: проведення. Коліщатко: прокручування. Клавіатура друкує в телефон. Права кнопка миші: «Додому» на телефоні (те саме робить клавіша Home). Esc повертає мишу комп’ютеру. Мова клавіатури телефону змінюється кнопкою з глобусом праворуч від зображення або клавішами Ctrl + Пробіл.",
            ["Диагностика"] = "Діагностика",
            ["Дом"] = "Дім",
            ["Домой"] = "Додому",
            ["Домой жестом (запасной способ)"] = "Додому жестом (запасний спосіб)",
            ["Домой — главный экран iPhone."] = "Додому: головний екран iPhone.",
            ["Если буквы печатаются не на том языке, нажмите „Сменить язык на iPhone“ один раз. Дальше телефон будет следовать за языком Windows."] = "Якщо літери друкуються не тією мовою, натисніть «Змінити мову на iPhone» один раз. Далі телефон стежитиме за мовою Windows.",
            ["Если картинка стоит, а на телефоне меняется. Показ прервётся. Пока картинка идёт, кнопка просит нажать её дважды."] = "Якщо зображення стоїть, а на телефоні змінюється. Показ перерветься. Поки зображення надходить, кнопка просить натиснути її двічі.",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, нажмите «Перезапустить приёмник» в блоке «Экран телефона»."] = "Якщо на телефоні зображення змінюється, а тут стоїть на місці, натисніть «Перезапустити приймач» у блоці «Екран телефону».",
            ["Если на телефоне картинка меняется, а здесь стоит на месте, сначала снимите галочку «Прятать окно приёмника за окном программы» в блоке «Экран телефона». Если картинка после этого не ожила — нажмите там же «Перезапустить приёмник»."] = "Якщо на телефоні зображення змінюється, а тут стоїть на місці, спершу зніміть позначку «Ховати вікно приймача за вікном програми» в блоці «Екран телефону». Якщо зображення після цього не ожило, натисніть там само «Перезапустити приймач».",
            ["Если на телефоне картинка меняется, нажмите «Перезапустить приёмник»."] = "Якщо на телефоні зображення змінюється, натисніть «Перезапустити приймач».",
            ["Если на телефоне картинка меняется, сначала снимите галочку «Прятать окно приёмника за окном программы»."] = "Якщо на телефоні зображення змінюється, спершу зніміть позначку «Ховати вікно приймача за вікном програми».",
            ["Если телефон погас и показ оборвался, следующий показ зависает, пока приёмник не перезапущен. С этой галочкой программа сама перезапускает приёмник через несколько секунд после такого обрыва. Больше она его не трогает. Пока вы сами не выбрали, галочка стоит, если приёмник запустила эта программа, и снята, если он уже работал до неё."] = "Якщо екран телефону згас і показ обірвався, наступний показ зависає, доки приймач не перезапущено. З цією позначкою програма сама перезапускає приймач за кілька секунд після такого обриву. Більше вона його не чіпає. Поки ви самі не вибрали, позначка стоїть, якщо приймач запустила ця програма, і знята, якщо він уже працював до неї.",
            ["Скрыть"] = "Сховати",
            ["Скрыть ›"] = "Сховати ›",
            ["Спрятать эту панель. Открыть её снова можно кнопкой с шестерёнкой в колонке рядом с картинкой."] = "Сховати цю панель. Відкрити її знову можна кнопкою з шестернею в стовпчику біля картинки.",
            ["Ещё"] = "Ще",
            ["Ещё: настройки, диагностика и пояснения."] = "Ще: налаштування, діагностика й пояснення.",
            ["Закрыть панель с настройками."] = "Закрити панель налаштувань.",
            ["Запасное"] = "Запасне",
            ["Запустить UxPlay"] = "Запустити UxPlay",
            ["Исправить: перезапустить приёмник"] = "Виправити: перезапустити приймач",
            ["Как в Windows: русский, румынский или украинский, если Windows на одном из них, иначе английский."] = "Як у Windows: російська, румунська чи українська, якщо Windows однією з них, інакше англійська.",
            ["Картинка"] = "Зображення",
            ["Картинка вернётся сама через пару секунд. "] = "Зображення повернеться саме за кілька секунд. ",
            ["Картинка не обновляется"] = "Зображення не оновлюється",
            ["Картинка не обновляется уже {0}."] = "Зображення не оновлюється вже {0}.",
            ["Картинка обновляется сама, а на нажатия телефон не отвечает: он не принимает указатель. Приёмник при этом в порядке."] = "Зображення оновлюється саме, а на натискання телефон не відповідає: він не приймає вказівник. Приймач при цьому в порядку.",
            ["Картинка перестала обновляться, пока окно приёмника было спрятано, поэтому программа вернула его на место. Когда картинка снова пойдёт, окно спрячется само."] = "Зображення перестало оновлюватися, поки вікно приймача було сховане, тому програма повернула його на місце. Коли зображення знову надходитиме, вікно сховається саме.",
            ["Картинка появится здесь сама через пару секунд."] = "Зображення з’явиться тут саме за кілька секунд.",
            ["Картинка с телефона чёрная"] = "Зображення з телефону чорне",
            ["Клав"] = "Клав",
            ["Клавиатура на экране телефона"] = "Клавіатура на екрані телефону",
            ["Клавиатура на экране телефона: показать или убрать. Пока подключена клавиатура компьютера, iPhone свою прячет."] = "Клавіатура на екрані телефону: показати або сховати. Поки підключено клавіатуру комп’ютера, iPhone ховає свою.",
            ["Клавиатура печатает в телефон. Esc — вернуть. Язык — кнопка справа или Ctrl + Пробел."] = "Клавіатура друкує в телефон. Esc повертає її. Мова: кнопка праворуч або Ctrl + Пробіл.",
            ["Клавиатура снова у компьютера."] = "Клавіатура знову в комп’ютера.",
            ["Когда экран iPhone гаснет, картинка здесь замирает, и повтор экрана приходится включать заново. С этой галочкой программа, пока она открыта, раз в 20 секунд чуть сдвигает указатель на телефоне и возвращает обратно. Нажатий она не делает."] = "Коли екран iPhone гасне, зображення тут завмирає, і відеодублювання доводиться вмикати знову. З цією позначкою програма, поки вона відкрита, раз на 20 секунд трохи зсуває вказівник на телефоні й повертає назад. Натискань вона не робить.",
            ["Компьютер подключён к сети кабелем. iPhone должен быть в Wi‑Fi той же сети (того же роутера)."] = "Комп’ютер підключено до мережі кабелем. iPhone має бути у Wi‑Fi тієї самої мережі (того самого роутера).",
            ["Менять язык iPhone вместе с языком Windows"] = "Змінювати мову iPhone разом із мовою Windows",
            ["Мышь"] = "Миша",
            ["Мышь двигает указатель телефона, клавиатура печатает в телефон. Esc возвращает мышь компьютеру."] = "Миша рухає вказівник телефону, клавіатура друкує в телефон. Esc повертає мишу комп’ютеру.",
            ["Мышь снова у компьютера."] = "Миша знову в комп’ютера.",
            ["Мышь управляет телефоном. Правая кнопка — Домой. Esc — вернуть мышь."] = "Миша керує телефоном. Права кнопка: «Додому». Esc повертає мишу.",
            ["На iPhone откройте «Повтор экрана», нажмите «Остановить повтор», подождите несколько секунд и снова выберите «uxplay-windows». Если не помогло — нажмите «Перезапустить приёмник»."] = "На iPhone відкрийте «Відеодублювання», натисніть «Спинити дублювання», зачекайте кілька секунд і знову виберіть «uxplay-windows». Якщо не допомогло, натисніть «Перезапустити приймач».",
            ["На iPhone откройте Пункт управления, нажмите «Повтор экрана» и выберите «uxplay-windows»."] = "На iPhone відкрийте Центр керування, натисніть «Відеодублювання» і виберіть «uxplay-windows».",
            ["На iPhone: Настройки → Bluetooth → нажмите «PC» в списке «Мои устройства». Bluetooth на телефоне должен быть включён."] = "На iPhone: Параметри → Bluetooth → натисніть «PC» у списку «Мої пристрої». Bluetooth на телефоні має бути ввімкнено.",
            ["На iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch — включите. На экране телефона должен появиться кружок."] = "На iPhone: Параметри → Доступність → Дотик → увімкніть AssistiveTouch. На екрані телефону має з’явитися кружечок.",
            ["На iPhone: Пункт управления → «Повтор экрана» → «uxplay-windows»."] = "На iPhone: Центр керування → «Відеодублювання» → «uxplay-windows».",
            ["На случай, если кнопка «Домой» в колонке справа от картинки не срабатывает: программа проводит указателем снизу вверх, как пальцем."] = "На випадок, якщо кнопка «Додому» в колонці праворуч від зображення не спрацьовує: програма проводить вказівником знизу вгору, як пальцем.",
            ["На экране остаётся одна картинка телефона — в этом окне."] = "На екрані лишається одне зображення телефону: у цьому вікні.",
            ["Наведите мышь на строку или кнопку — появится подробное пояснение."] = "Наведіть мишу на рядок або кнопку, і з’явиться докладне пояснення.",
            ["Нажатие в точку"] = "Натискання в точку",
            ["Нажатие в точку / Режим мыши"] = "Натискання в точку / Режим миші",
            ["Нажатия до телефона не дойдут."] = "Натискання не дійдуть до телефону.",
            ["Нажатия доходят до телефона."] = "Натискання доходять до телефону.",
            ["Нажатия доходят, но «нажатие в точку» телефон пока не принял."] = "Натискання доходять, але «натискання в точку» телефон поки не прийняв.",
            ["Нажатия пока не дойдут до телефона."] = "Натискання поки не дійдуть до телефону.",
            ["Нажмите «Запустить UxPlay» на карточке."] = "Натисніть «Запустити UxPlay» на картці.",
            ["Нажмите «Исправить»: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "Натисніть «Виправити»: приймач перезапуститься. Потім увімкніть на iPhone «Відеодублювання» знову.",
            ["Нажмите «Повтор экрана» (два прямоугольника)."] = "Натисніть «Відеодублювання» (два прямокутники).",
            ["Нажмите «Повтор экрана». Если «uxplay-windows» уже отмечен — нажмите «Остановить повтор»."] = "Натисніть «Відеодублювання». Якщо «uxplay-windows» уже позначено, натисніть «Спинити дублювання».",
            ["Нажмите ещё раз, чтобы перезапустить"] = "Натисніть ще раз, щоб перезапустити",
            ["Нажмите кнопку «Перезапустить приёмник» ниже."] = "Натисніть кнопку «Перезапустити приймач» нижче.",
            ["Нажмите на картинку — мышь перейдёт к телефону."] = "Натисніть на зображення, і миша перейде до телефону.",
            ["Нажмите на картинку: если телефон ответит, пункт станет зелёным."] = "Натисніть на зображення: якщо телефон відповість, пункт стане зеленим.",
            ["Настройка переключена, но записать её в файл не получилось: после перезапуска программы она вернётся к прежнему значению."] = "Налаштування змінено, але записати його у файл не вдалося: після перезапуску програми воно повернеться до попереднього значення.",
            ["Не давать экрану iPhone гаснуть"] = "Не давати екрану iPhone гаснути",
            ["Не менялась {0}, хотя iPhone передаёт экран: приёмник завис."] = "Не змінювалося {0}, хоча iPhone передає екран: приймач завис.",
            ["Не получилось перезапустить приёмник."] = "Не вдалося перезапустити приймач.",
            ["Не получилось перезапустить приёмник: {0}"] = "Не вдалося перезапустити приймач: {0}",
            ["Не удалось включить управление по Bluetooth: {0}"] = "Не вдалося ввімкнути керування через Bluetooth: {0}",
            ["Не удалось запустить UxPlay: {0}"] = "Не вдалося запустити UxPlay: {0}",
            ["Не удалось остановить UxPlay. Закройте его сами: значок «uxplay-windows» возле часов, правая кнопка мыши, выход. Потом нажмите «Перезапустить приёмник» ещё раз."] = "Не вдалося зупинити UxPlay. Закрийте його самі: значок «uxplay-windows» біля годинника, права кнопка миші, вихід. Потім натисніть «Перезапустити приймач» ще раз.",
            ["Неполадка. {0}: {1}."] = "Несправність. {0}: {1}.",
            ["Неполадок не видно: картинка идёт, iPhone подключён по Bluetooth. Отвечает ли он на нажатия, покажет первое нажатие на картинку."] = "Несправностей не видно: зображення надходить, iPhone підключено через Bluetooth. Чи відповідає він на натискання, покаже перше натискання на зображення.",
            ["Нет картинки с телефона"] = "Немає зображення з телефону",
            ["Нужно, если картинка стоит на месте, хотя на телефоне она меняется. Показ экрана прервётся, его надо будет включить на iPhone заново. Пока картинка идёт, кнопка просит нажать её дважды, чтобы случайный щелчок не прервал показ; когда картинка стоит или её нет, хватает одного нажатия."] = "Потрібно, якщо зображення стоїть на місці, хоча на телефоні воно змінюється. Показ екрана перерветься, його треба буде ввімкнути на iPhone знову. Поки зображення надходить, кнопка просить натиснути її двічі, щоб випадкове клацання не перервало показ; коли зображення стоїть або його немає, вистачить одного натискання.",
            ["Окно приёмника не принимает нужный размер, поэтому оно осталось на экране на прежнем месте. Галочка «Прятать окно приёмника за окном программы» снята."] = "Вікно приймача не приймає потрібний розмір, тому воно лишилося на екрані на попередньому місці. Позначку «Ховати вікно приймача за вікном програми» знято.",
            ["Окно приёмника не спрятано"] = "Вікно приймача не сховано",
            ["Окно приёмника сейчас не прячется: оно не принимает нужный размер. Так будет до закрытия программы."] = "Вікно приймача зараз не ховається: воно не приймає потрібний розмір. Так буде до закриття програми.",
            ["Окно приёмника сейчас не прячется: со спрятанным окном картинка дважды подряд перестала обновляться. Так будет до закрытия программы."] = "Вікно приймача зараз не ховається: зі схованим вікном зображення двічі поспіль переставало оновлюватися. Так буде до закриття програми.",
            ["Окно с экраном телефона свёрнуто"] = "Вікно з екраном телефону згорнуто",
            ["Она принимает картинку с телефона. Нажмите кнопку ниже — она запустится."] = "Вона приймає зображення з телефону. Натисніть кнопку нижче, і вона запуститься.",
            ["Откройте Пункт управления (проведите вниз от правого верхнего угла экрана)."] = "Відкрийте Центр керування (проведіть униз від правого верхнього кута екрана).",
            ["Передача экрана остановилась"] = "Передавання екрана зупинилося",
            ["Перезапускать приёмник, когда показ оборвался сам"] = "Перезапускати приймач, коли показ обірвався сам",
            ["Перезапускаю приёмник…"] = "Перезапускаю приймач…",
            ["Перезапускаю…"] = "Перезапускаю…",
            ["Перезапустить приёмник"] = "Перезапустити приймач",
            ["Повтор экрана на iPhone выключился. Если вы не выключали его сами — так бывает, когда телефон блокируется или его экран гаснет; разблокировка показ не возвращает. Включите его заново:"] = "Відеодублювання на iPhone вимкнулося. Якщо ви не вимикали його самі, так буває, коли телефон блокується або його екран гасне; розблокування показ не повертає. Увімкніть його знову:",
            ["Повтор экрана на iPhone выключился. Проверяю приёмник…"] = "Відеодублювання на iPhone вимкнулося. Перевіряю приймач…",
            ["Подключите компьютер к той же сети Wi‑Fi, что и iPhone."] = "Підключіть комп’ютер до тієї самої мережі Wi‑Fi, що й iPhone.",
            ["Подождите несколько секунд."] = "Зачекайте кілька секунд.",
            ["Подождите несколько секунд. Потом повтор экрана надо будет включить на iPhone заново."] = "Зачекайте кілька секунд. Потім відеодублювання треба буде ввімкнути на iPhone знову.",
            ["Подходит, только если на iPhone ровно два языка клавиатуры."] = "Підходить, лише якщо на iPhone рівно дві мови клавіатури.",
            ["Пока пользуйтесь «режимом мыши»."] = "Поки що користуйтеся «режимом миші».",
            ["Пока экран телефона погашен, он не передаёт картинку."] = "Поки екран телефону вимкнений, він не передає зображення.",
            ["Пока экран телефона погашен, он не передаёт картинку. Разблокируйте iPhone. Если картинка не вернулась сама, включите повтор экрана заново:"] = "Поки екран телефону вимкнений, він не передає зображення. Розблокуйте iPhone. Якщо зображення не повернулося саме, увімкніть відеодублювання знову:",
            ["Показ оборвался, и программа сама перезапустила приёмник. Включите на iPhone повтор экрана:"] = "Показ обірвався, і програма сама перезапустила приймач. Увімкніть на iPhone відеодублювання:",
            ["Показ оборвался, но перезапустить приёмник автоматически не получилось. "] = "Показ обірвався, але перезапустити приймач автоматично не вдалося. ",
            ["Показ оборвался, приёмник перезапущен автоматически. Включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "Показ обірвався, приймач перезапущено автоматично. Увімкніть на iPhone «Відеодублювання» й виберіть «uxplay-windows».",
            ["Показ прервался"] = "Показ перервався",
            ["Понятно"] = "Зрозуміло",
            ["После нажатий картинка не меняется."] = "Після натискань зображення не змінюється.",
            ["Похоже, приёмник завис"] = "Схоже, приймач завис",
            ["Приёмник"] = "Приймач",
            ["Приёмник держит старую картинку: в таком виде новый показ он не примет."] = "Приймач тримає старе зображення: у такому стані новий показ він не прийме.",
            ["Приёмник перезапущен"] = "Приймач перезапущено",
            ["Приёмник перезапущен и ждёт телефон."] = "Приймач перезапущено, він чекає на телефон.",
            ["Приёмник перезапущен. Теперь включите на iPhone «Повтор экрана» и выберите «uxplay-windows»."] = "Приймач перезапущено. Тепер увімкніть на iPhone «Відеодублювання» й виберіть «uxplay-windows».",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа держит то окно ровно позади своего окна — сразу, как оно появилось, — а когда галочку снимают или программу закрывают, возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно на место, а когда картинка снова пойдёт — спрячет опять. Галочку она сама не снимает. Пока окно программы свёрнуто, окно приёмника видно."] = "Приймач показує екран телефону ще й у своєму вікні «AirPlay Video Stream». З цією позначкою програма тримає те вікно рівно позаду свого вікна, щойно воно з’явилося, а коли позначку знімають або програму закривають, повертає його на попереднє місце й до попереднього розміру. Якщо зі схованим вікном зображення перестане оновлюватися, програма сама поверне вікно на місце, а коли зображення знову надходитиме, сховає знову. Позначку вона сама не знімає. Поки вікно програми згорнуте, вікно приймача видно.",
            ["Приёмник показывает экран телефона ещё и в своём окне «AirPlay Video Stream». С этой галочкой программа на время показа держит то окно ровно позади своего окна, а когда галочку снимают или программу закрывают — возвращает его на прежнее место и к прежнему размеру. Если со спрятанным окном картинка перестанет обновляться, программа сама вернёт окно и снимет галочку. Пока окно программы свёрнуто, окно приёмника видно."] = "Приймач показує екран телефону ще й у своєму вікні «AirPlay Video Stream». З цією позначкою програма на час показу тримає те вікно рівно позаду свого вікна, а коли позначку знімають або програму закривають, повертає його на попереднє місце й до попереднього розміру. Якщо зі схованим вікном зображення перестане оновлюватися, програма сама поверне вікно й зніме позначку. Поки вікно програми згорнуте, вікно приймача видно.",
            ["Приёмник уже перезапускается."] = "Приймач уже перезапускається.",
            ["Проверить"] = "Перевірити",
            ["Проверьте AssistiveTouch на iPhone: Настройки → Универсальный доступ → Касание → AssistiveTouch. На экране телефона должен появиться кружок."] = "Перевірте AssistiveTouch на iPhone: Параметри → Доступність → Дотик → AssistiveTouch. На екрані телефону має з’явитися кружечок.",
            ["Проверяю…"] = "Перевіряю…",
            ["Программа UxPlay не запущена"] = "Програму UxPlay не запущено",
            ["Программа UxPlay не найдена в Program Files."] = "Програму UxPlay не знайдено в Program Files.",
            ["Программа uxplay-windows принимает картинку с телефона."] = "Програма uxplay-windows приймає зображення з телефону.",
            ["Программа «Tapnaut iPhone» закрылась из-за ошибки: {0}"] = "Програма «Tapnaut iPhone» закрилася через помилку: {0}",
            ["Программа «Tapnaut iPhone» уже запущена, но не отвечает. Подождите несколько секунд и запустите её ещё раз."] = "Програма «Tapnaut iPhone» уже запущена, але не відповідає. Зачекайте кілька секунд і запустіть її ще раз.",
            ["Прятать окно приёмника за окном программы"] = "Ховати вікно приймача за вікном програми",
            ["Прятать окно приёмника на этом компьютере не получается: со спрятанным окном картинка с телефона перестала обновляться. Программа вернула окно на место и сняла галочку. Если картинка так и стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "Ховати вікно приймача на цьому комп’ютері не виходить: зі схованим вікном зображення з телефону перестало оновлюватися. Програма повернула вікно на місце й зняла позначку. Якщо зображення так і стоїть, натисніть «Перезапустити приймач» і ввімкніть відеодублювання на iPhone знову.",
            ["Раз в 20 секунд чуть сдвигает указатель на телефоне. Нажатий не делает."] = "Раз на 20 секунд трохи зсуває вказівник на телефоні. Натискань не робить.",
            ["Разблокируйте iPhone."] = "Розблокуйте iPhone.",
            ["Разблокируйте iPhone. Если его экран включён, а здесь темно — нажмите «Перезапустить приёмник»."] = "Розблокуйте iPhone. Якщо його екран увімкнений, а тут темно, натисніть «Перезапустити приймач».",
            ["Разблокируйте iPhone. Если экран включён, а здесь всё равно темно — выведите окно «AirPlay Video Stream» на передний план."] = "Розблокуйте iPhone. Якщо екран увімкнений, а тут однаково темно, виведіть вікно «AirPlay Video Stream» на передній план.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрывать другими окнами, но нельзя сворачивать."] = "Розгорніть вікно «AirPlay Video Stream» (значок на панелі завдань). Його можна закривати іншими вікнами, але не можна згортати.",
            ["Разверните окно «AirPlay Video Stream» (значок на панели задач). Его можно закрыть другими окнами, но нельзя сворачивать."] = "Розгорніть вікно «AirPlay Video Stream» (значок на панелі завдань). Його можна закрити іншими вікнами, але не можна згортати.",
            ["Режим мыши"] = "Режим миші",
            ["Сейчас: нажатие в точку — щелчок по картинке нажимает на телефоне в этом месте. Нажмите, чтобы перейти в режим мыши."] = "Зараз: натискання в точку, клацання по зображенню натискає на телефоні в цьому місці. Натисніть, щоб перейти в режим миші.",
            ["Сейчас: режим мыши — мышь двигает указатель телефона. Нажмите, чтобы перейти к нажатию в точку."] = "Зараз: режим миші, миша рухає вказівник телефону. Натисніть, щоб перейти до натискання в точку.",
            ["Сеть"] = "Мережа",
            ["Скорость указателя"] = "Швидкість вказівника",
            ["Сменить язык на iPhone"] = "Змінити мову на iPhone",
            ["Сменить язык на iPhone (то же, что Ctrl + Пробел на клавиатуре телефона)."] = "Змінити мову на iPhone (те саме, що Ctrl + Пробіл на клавіатурі телефону).",
            ["Сменить язык на iPhone. Нажмите несколько раз подряд, чтобы пройти по всем языкам телефона."] = "Змінити мову на iPhone. Натисніть кілька разів поспіль, щоб пройти всі мови телефону.",
            ["Сменить язык на iPhone. Программа считает, что телефон сейчас печатает на языке {0}. Если буквы не те — нажмите один раз."] = "Змінити мову на iPhone. Програма вважає, що телефон зараз друкує мовою {0}. Якщо літери не ті, натисніть один раз.",
            ["Сначала исправьте пункт {0}."] = "Спершу виправте пункт {0}.",
            ["Сначала нужен Bluetooth (пункт 6)."] = "Спершу потрібен Bluetooth (пункт 6).",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться, поэтому до закрытия программы окно приёмника больше не прячется. Галочка остаётся: при следующем запуске программа спрячет окно снова. Если картинка стоит, нажмите «Перезапустить приёмник» и включите повтор экрана на iPhone заново."] = "Зі схованим вікном приймача зображення двічі поспіль переставало оновлюватися, тому до закриття програми вікно приймача більше не ховається. Позначка лишається: під час наступного запуску програма сховає вікно знову. Якщо зображення стоїть, натисніть «Перезапустити приймач» і ввімкніть відеодублювання на iPhone знову.",
            ["Со спрятанным окном приёмника картинка дважды подряд перестала обновляться. Программа вернула то окно на место и до своего закрытия больше его не прячет."] = "Зі схованим вікном приймача зображення двічі поспіль переставало оновлюватися. Програма повернула те вікно на місце й до свого закриття більше його не ховає.",
            ["Со спрятанным окном приёмника картинка перестала обновляться, поэтому программа вернула то окно на место и сняла галочку «Прятать окно приёмника за окном программы»."] = "Зі схованим вікном приймача зображення перестало оновлюватися, тому програма повернула те вікно на місце й зняла позначку «Ховати вікно приймача за вікном програми».",
            ["Со спрятанным окном приёмника картинка перестала обновляться. Программа вернула то окно на место и больше его не прячет."] = "Зі схованим вікном приймача зображення перестало оновлюватися. Програма повернула те вікно на місце й більше його не ховає.",
            ["Состояние"] = "Стан",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. До закрытия программы оно остаётся на своём месте; при следующем запуске программа попробует снова."] = "Сховати вікно приймача не вдалося: воно не приймає потрібний розмір. До закриття програми воно лишається на своєму місці; під час наступного запуску програма спробує знову.",
            ["Спрятать окно приёмника не получилось: оно не принимает нужный размер. Программа вернула его на место и сняла галочку."] = "Сховати вікно приймача не вдалося: воно не приймає потрібний розмір. Програма повернула його на місце й зняла позначку.",
            ["Станет видно, когда картинка пойдёт."] = "Стане видно, коли надходитиме зображення.",
            ["Так бывает, когда экран телефона неподвижен."] = "Так буває, коли екран телефону нерухомий.",
            ["Телефон не отвечает на нажатия"] = "Телефон не відповідає на натискання",
            ["Телефон передаёт экран, но картинка здесь не обновляется. Нажмите кнопку: приёмник перезапустится. После этого включите на iPhone «Повтор экрана» заново."] = "Телефон передає екран, але зображення тут не оновлюється. Натисніть кнопку: приймач перезапуститься. Після цього ввімкніть на iPhone «Відеодублювання» знову.",
            ["Телефон передаёт экран, но картинка здесь стоит. Нажмите кнопку: приёмник перезапустится. Потом включите на iPhone «Повтор экрана» заново."] = "Телефон передає екран, але зображення тут стоїть. Натисніть кнопку: приймач перезапуститься. Потім увімкніть на iPhone «Відеодублювання» знову.",
            ["Телефон пока не принял «нажатие в точку». Пользуйтесь «режимом мыши»."] = "Телефон поки не прийняв «натискання в точку». Користуйтеся «режимом миші».",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. Программа помнит, с каким языком Windows телефон идёт в ногу. Когда язык Windows становится другим, она один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Спросить у телефона, какой язык на нём включён, нельзя; если языки разошлись, кнопка «Сменить язык на iPhone» ставит их в ногу. Если на телефоне три языка и больше, каждое нажатие переходит к следующему."] = "Телефон сам вирішує, якою мовою друкувати, і мова Windows на нього не впливає. Програма пам’ятає, з якою мовою Windows телефон іде в ногу. Коли мова Windows змінюється, вона один раз натискає на телефоні Ctrl + Пробіл: одразу, якщо вікно «Tapnaut iPhone» у цей час активне, інакше перед першою ж клавішею, яка йде в телефон. Запитати в телефону, яка мова на ньому ввімкнена, не можна; якщо мови розійшлися, кнопка «Змінити мову на iPhone» ставить їх у ногу. Якщо на телефоні три мови й більше, кожне натискання переходить до наступної.",
            ["Телефон сам решает, на каком языке печатать, и язык Windows на него не действует. С этой галочкой программа, когда язык Windows становится другим, один раз нажимает на телефоне Ctrl + Пробел: сразу, если окно «Tapnaut iPhone» в это время активно, иначе перед первой же клавишей, которая идёт в телефон. Одно такое нажатие переключает телефон только между двумя последними языками, поэтому галочка подходит, только если на iPhone ровно два языка клавиатуры. Спросить у телефона, какой язык на нём включён, нельзя: если языки разошлись, нажмите кнопку с глобусом справа от картинки."] = "Телефон сам вирішує, якою мовою друкувати, і мова Windows на нього не впливає. З цією позначкою програма, коли мова Windows змінюється, один раз натискає на телефоні Ctrl + Пробіл: одразу, якщо вікно «Tapnaut iPhone» у цей час активне, інакше перед першою ж клавішею, яка йде в телефон. Одне таке натискання перемикає телефон лише між двома останніми мовами, тому позначка підходить, лише якщо на iPhone рівно дві мови клавіатури. Запитати в телефону, яка мова на ньому ввімкнена, не можна: якщо мови розійшлися, натисніть кнопку з глобусом праворуч від зображення.",
            ["Теперь включите на iPhone повтор экрана:"] = "Тепер увімкніть на iPhone відеодублювання:",
            ["Точка"] = "Точка",
            ["Указатель на iPhone"] = "Вказівник на iPhone",
            ["Управление"] = "Керування",
            ["Управлять телефоном мышью"] = "Керувати телефоном мишею",
            ["Через несколько секунд после обрыва показа приёмник перезапустится сам."] = "За кілька секунд після обриву показу приймач перезапуститься сам.",
            ["Что сделать: "] = "Що зробити: ",
            ["Чтобы это не повторялось, нажмите «Ещё» (шестерёнка справа) и поставьте галочку «Не давать экрану iPhone гаснуть»."] = "Щоб це не повторювалося, натисніть «Ще» (шестерня праворуч) і поставте позначку «Не давати екрану iPhone гаснути».",
            ["Щелчок по картинке — нажатие. После него клавиатура печатает в телефон; Esc возвращает её компьютеру."] = "Клацання по зображенню: натискання. Після нього клавіатура друкує в телефон; Esc повертає її комп’ютеру.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте."] = "Клацніть по зображенню, і телефон натисне в цьому місці.",
            ["Щёлкните по картинке — телефон нажмёт в этом месте. Зажать кнопку и вести — смахивание. Колёсико — прокрутка. Правая кнопка мыши — «Домой» на телефоне. После щелчка по картинке клавиатура печатает в телефон (рамка картинки синяя); Esc возвращает клавиатуру компьютеру. Язык телефона меняется кнопкой с глобусом справа от картинки или клавишами Ctrl + Пробел."] = "Клацніть по зображенню, і телефон натисне в цьому місці. Затиснути кнопку й вести: проведення. Коліщатко: прокручування. Права кнопка миші: «Додому» на телефоні. Після клацання по зображенню клавіатура друкує в телефон (рамка зображення синя); Esc повертає клавіатуру комп’ютеру. Мова клавіатури телефону змінюється кнопкою з глобусом праворуч від зображення або клавішами Ctrl + Пробіл.",
            ["Экран телефона"] = "Екран телефону",
            ["Экран:"] = "Екран:",
            ["Язык"] = "Мова",
            ["Язык iPhone переключён"] = "Мову iPhone змінено",
            ["Язык программы · Language"] = "Мова програми · Language",
            ["Язык телефона"] = "Мова клавіатури телефону",
            ["быстрее"] = "швидше",
            ["виден: телефон отвечает на нажатия"] = "видно: телефон відповідає на натискання",
            ["есть"] = "є",
            ["загружаю…"] = "завантажую…",
            ["замерла"] = "завмерло",
            ["запущен"] = "запущено",
            ["идёт"] = "надходить",
            ["кабель"] = "кабель",
            ["кабель ({0})"] = "кабель ({0})",
            ["картинки нет"] = "зображення немає",
            ["компьютер не в сети"] = "комп’ютер не в мережі",
            ["медленнее"] = "повільніше",
            ["меняется"] = "змінюється",
            ["не виден: включите AssistiveTouch"] = "не видно: увімкніть AssistiveTouch",
            ["не запущен"] = "не запущено",
            ["не идёт"] = "не надходить",
            ["не обновляется"] = "не оновлюється",
            ["не подключён"] = "не підключено",
            ["не подключён к приёмнику"] = "не підключено до приймача",
            ["неизвестно"] = "невідомо",
            ["нет"] = "немає",
            ["окно приёмника свёрнуто"] = "вікно приймача згорнуто",
            ["остановилась"] = "зупинилося",
            ["отключился от приёмника"] = "відключився від приймача",
            ["открывается…"] = "відкривається…",
            ["подключается…"] = "підключається…",
            ["подключаюсь…"] = "підключаюся…",
            ["подключён"] = "підключено",
            ["подключён к приёмнику (соединений: {0})"] = "підключено до приймача (з’єднань: {0})",
            ["пока неизвестно"] = "поки невідомо",
            ["приёмник не ждёт телефон"] = "приймач не чекає на телефон",
            ["приёмник не показывает"] = "приймач нічого не показує",
            ["приёмник перезапускается…"] = "приймач перезапускається…",
            ["проверяю…"] = "перевіряю…",
            ["стоит на месте {0}"] = "стоїть на місці {0}",
            ["телефон не отвечает на нажатия"] = "телефон не відповідає на натискання",
            ["узнать не удалось"] = "дізнатися не вдалося",
            ["чёрная"] = "чорне",
        };
    }
}
