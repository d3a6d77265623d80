namespace PhoneControl;

/// <summary>What PhoneInput asks of the window that shows the phone.</summary>
interface IPhoneSurface
{
    void ShowPointer(bool visible, bool down);
    bool TakeMouse();
    void GiveMouseBack();
    void TakeKeyboard();
    void DropKeyboard();
    void InputStateChanged();
}

/// <summary>Holds the computer's mouse in a box while the phone is driven by it.</summary>
interface IMouseKeeper
{
    bool Taken { get; }
    bool Hidden { get; }
    void Take(Rectangle screenBox);
    void Release();
    Point Position { get; }
    void MoveTo(Point screenPoint);
    Rectangle? Clip { get; }
}

/// <summary>A control that knows its height for a given width.</summary>
interface IMeasured
{
    int HeightFor(int width);
}

/// <summary>The computer mouse button pressed over the picture.</summary>
enum PointerButton { Left, Right, Middle, Other }

/// <summary>What the phone's pointer did after presses were sent.</summary>
enum PointerVerdict { Unknown, Answered, NotAnswered, NotAnsweredAlive, Alive = NotAnsweredAlive, Dead = NotAnswered }
