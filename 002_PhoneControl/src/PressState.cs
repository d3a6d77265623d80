namespace PhoneControl;

/// <summary>What the mouse's state looked like when a press was judged.</summary>
readonly record struct PressState(PointerVerdict Verdict, int Unanswered, int OverMs, bool CardDue);
