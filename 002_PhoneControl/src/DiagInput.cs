/*
 * Defines one immutable snapshot type whose fields are fixed at construction.
 */
namespace PhoneControl
{
    /// <summary>
    /// Record equality compares all 22 fields via their Equals, so two snapshots match only when
    /// every field does; "with" expressions copy a snapshot with changed fields.
    /// </summary>
    internal sealed record DiagInput(
        bool ReceiverRuns, int ReceiverRunsSeconds, NetworkFacts Network, int Connections,
        string State, int OneConnectionSeconds, int VideoNoWindowSeconds, bool StaleWindow,
        bool WaitingForNewShow, bool PictureShown, int StaleSeconds, bool Stuck, bool StillLong,
        bool Hidden, bool PhoneAsleep, bool BluetoothReady, bool BluetoothConnecting,
        string BluetoothError, string PhoneName, bool PointPending, PointerVerdict Pointer,
        int PressesUnanswered);
}
