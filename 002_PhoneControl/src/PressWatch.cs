/*
 * Decides whether the phone answers presses. Pressed queues press times, Changed clears them on a
 * picture change, and Settle counts presses older than AnswerMs as unanswered; Pressed, Nudged,
 * Changed and Get run Settle first, and every public call holds one lock. Get turns CardPresses
 * unanswered presses over CardSpanMs into Alive or Dead, depending on whether the picture still
 * changed by itself. Program nudges and minute-spaced clock changes are kept apart from answers.
 */
namespace PhoneControl;

// Schaut, ob das Telefon auf eine Taste mit einer Aenderung des Bildes antwortet.
internal sealed class PressWatch
{
    public const int AnswerMs = 2000;
    const int FollowMs = 3000;
    const int CardPresses = 3;
    const int CardSpanMs = 6000;
    const int ClockSlackMs = 1500;
    const int ClockForgetAfter = 10;

    readonly object _gate = new();
    readonly List<long> _waiting = new();
    int _unanswered;
    long _firstUnansweredAt;
    int _unansweredAtDismiss;

    bool _alive;
    /// <summary>
    /// Half of MinValue keeps now minus this value from overflowing while it stays far beyond
    /// FollowMs.
    /// </summary>
    long _lastInputAt = long.MinValue / 2;

    long _nudgeAt;
    bool _nudgeWaiting;
    int _nudgesAnswered;

    long _selfChangeAt;

    PointerVerdict _verdict;

    public void Pressed(long now)
    {
        lock (_gate)
        {
            Settle(now);
            _waiting.Add(now);
            // At most 30 presses wait; the oldest is dropped without counting as unanswered.
            if (_waiting.Count > 30) _waiting.RemoveAt(0);
            _lastInputAt = now;
        }
    }

    // Das Programm hat geschubst. Eine Aenderung, die danach kommt, gehoert zum Schubsen
    // und nicht zur Antwort.
    public void Nudged(long now)
    {
        lock (_gate)
        {
            Settle(now);
            _nudgeAt = now;
            _nudgeWaiting = true;
            _lastInputAt = now;
        }
    }

    public void Changed(long now)
    {
        lock (_gate)
        {
            Settle(now);
            bool clock = IsTheClock(now);

            if (!clock && _waiting.Count > 0) { Answer(); return; }

            if (!clock && _nudgeWaiting)
            {
                _nudgeWaiting = false;
                if (++_nudgesAnswered >= 2) Answer();
                return;
            }
            // A change within FollowMs of the last press or nudge, with nothing pending, is taken
            // as a late result of that input and ignored.
            if (!clock && now - _lastInputAt <= FollowMs) return;

            // Clock changes also reach this step, so they refresh _selfChangeAt and, while presses
            // are unanswered, mark the phone alive.
            _selfChangeAt = now;
            if (_unanswered > 0) _alive = true;
        }
    }

    public void Dismiss()
    {
        lock (_gate) _unansweredAtDismiss = _unanswered;
    }

    // Nichts von dem, was vorher lief, gilt mehr. Die naechste Taste faengt von vorn an.
    public void Reset()
    {
        lock (_gate)
        {
            _waiting.Clear();
            _unanswered = 0;
            _unansweredAtDismiss = 0;
            _alive = false;
            _nudgeWaiting = false;
            _nudgesAnswered = 0;
            _selfChangeAt = 0;
            _verdict = PointerVerdict.Unknown;
        }
    }

    public PressState Get(long now)
    {
        lock (_gate)
        {
            Settle(now);

            long age = _unanswered > 0 ? now - _firstUnansweredAt : 0;
            // Example: presses at 0, 1000 and 2000, asked at 8000: all three are settled and age
            // is 8000, so stuck.
            bool stuck = _unanswered >= CardPresses && age >= CardSpanMs;
            if (stuck) _verdict = _alive ? PointerVerdict.Alive : PointerVerdict.Dead;

            return new PressState(_verdict, _unanswered, (int)Math.Min(age, int.MaxValue),
                                  stuck && _unanswered - _unansweredAtDismiss >= CardPresses);
        }
    }

    void Answer()
    {
        _waiting.Clear();
        _nudgeWaiting = false;
        _unanswered = 0;
        _unansweredAtDismiss = 0;
        _alive = false;
        _verdict = PointerVerdict.Answered;
    }

    void Settle(long now)
    {
        while (_waiting.Count > 0 && now - _waiting[0] > AnswerMs)
        {
            // The first press to time out starts the span and clears _alive, so only changes after
            // it prove life.
            if (_unanswered++ == 0) { _firstUnansweredAt = _waiting[0]; _alive = false; }
            _waiting.RemoveAt(0);
        }
        if (_nudgeWaiting && now - _nudgeAt > AnswerMs)
        {
            _nudgeWaiting = false;
            _nudgesAnswered = 0;
        }
    }

    // Die Uhr: eine Aenderung ganze Minuten nach der letzten eigenen Aenderung, bis zu
    // zehn Minuten danach.
    bool IsTheClock(long now)
    {
        if (_selfChangeAt == 0) return false;
        long gap = now - _selfChangeAt;
        // Example: _selfChangeAt 10000, now 130400: the gap is in range and its remainder by 60000
        // is 400, within the slack, so it is the clock.
        if (gap < 60_000 - ClockSlackMs || gap > ClockForgetAfter * 60_000L + ClockSlackMs) return false;
        long offset = gap % 60_000;
        return offset <= ClockSlackMs || offset >= 60_000 - ClockSlackMs;
    }
}
