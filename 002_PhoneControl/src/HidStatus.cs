namespace PhoneControl;

/// <summary>
/// Состояние BLE HID‑устройства.
/// </summary>
public sealed record HidStatus(
    bool Running,
    string Advertising,
    bool Connected,
    string Host,
    int MouseSubscribers,
    int KeyboardSubscribers,
    bool TargetIsPhone,
    string Error,
    bool Extended,
    bool PointReady,
    bool PhoneAsleep,
    bool KeepingAwake);
