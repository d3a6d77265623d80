/*
 * Publishes a HID-over-GATT service through the Windows GATT server and sends input reports as
 * notifications. StartAsync must run first. It creates the provider, the read-only information,
 * report map and protocol mode characteristics, a control point and one notify characteristic per
 * report, and only then starts advertising. The Send methods build bytes with HidReports and pass
 * them to Notify, which sends nothing before StartAsync or after DisposeAsync. Hosts gathers
 * subscribers across the reports, RefreshHostNamesAsync fills a shared name cache, and SelectHost
 * narrows Notify from every subscriber to one host.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BleHid.Core;

/// <summary>
/// The computer as a Bluetooth LE HID device (HID over GATT): it publishes the HID service,
/// advertises it, and sends keyboard, mouse, consumer and absolute pointer reports to the hosts
/// that subscribed. Until a host is selected (a local target), reports go to every subscriber.
/// </summary>
public sealed class BleHidPeripheral : IAsyncDisposable
{
    /// <summary>
    /// The input reports all share the Report UUID and are told apart by their Report Reference
    /// descriptor.
    /// </summary>
    static readonly Guid HidService = Uuid(0x1812);
    static readonly Guid HidInformation = Uuid(0x2A4A);
    static readonly Guid ReportMapUuid = Uuid(0x2A4B);
    static readonly Guid ControlPoint = Uuid(0x2A4C);
    static readonly Guid Report = Uuid(0x2A4D);
    static readonly Guid ProtocolMode = Uuid(0x2A4E);
    static readonly Guid ReportReference = Uuid(0x2908);

    /// <summary>
    /// Fixed at construction. It picks the larger report map and decides whether the consumer and
    /// absolute characteristics are made.
    /// </summary>
    readonly bool _extended;
    /// <summary>
    /// Host names by device id, compared without case. A null value means a lookup ran and found no
    /// name. Every access locks this dictionary.
    /// </summary>
    readonly Dictionary<string, string?> _names = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null before StartAsync and again after DisposeAsync.
    /// </summary>
    GattServiceProvider? _provider;
    GattLocalCharacteristic? _keyboard, _mouse, _consumer, _absolute;

    /// <summary>
    /// localTarget true sends each report to every subscriber until SelectHost picks one host.
    /// </summary>
    public BleHidPeripheral(bool localTarget, bool extendedReports)
    {
        IsLocalTarget = localTarget;
        _extended = extendedReports;
    }

    public event Action<string>? Log;

    public bool IsLocalTarget { get; private set; }
    public string? SelectedHostId { get; private set; }

    public GattServiceProviderAdvertisementStatus AdvertisementStatus =>
        _provider?.AdvertisementStatus ?? GattServiceProviderAdvertisementStatus.Created;

    /// <summary>
    /// Each count is 0 before StartAsync. The consumer and absolute counts stay 0 without extended
    /// reports.
    /// </summary>
    public int SubscribedMouseClients => _mouse?.SubscribedClients.Count ?? 0;
    public int SubscribedAbsoluteClients => _absolute?.SubscribedClients.Count ?? 0;
    public int SubscribedKeyboardClients => _keyboard?.SubscribedClients.Count ?? 0;
    public int SubscribedConsumerClients => _consumer?.SubscribedClients.Count ?? 0;

    /// <summary>The shortest gap between two mouse reports: one 15 ms connection interval, or the caller's floor if longer.</summary>
    public int MouseReportIntervalMs(int minimum) => Math.Max(minimum, 15);

    /// <summary>
    /// Throws InvalidOperationException when the service, a characteristic or a descriptor cannot
    /// be made.
    /// </summary>
    public async Task StartAsync()
    {
        GattServiceProviderResult result = await GattServiceProvider.CreateAsync(HidService);
        if (result.Error != BluetoothError.Success)
            throw new InvalidOperationException("the HID service could not be published: " + result.Error);
        _provider = result.ServiceProvider;
        GattLocalService service = _provider.Service;

        // HID 1.11, no country code, remote wake and normally connectable.
        await Constant(service, HidInformation, [0x11, 0x01, 0x00, 0x02]);
        await Constant(service, ReportMapUuid, HidReports.ReportMap(_extended));
        await Constant(service, ProtocolMode, [0x01]);
        // Hosts write it without response, over an encrypted link only. The written value is only
        // logged.
        GattLocalCharacteristic control = await Create(service, ControlPoint, new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.WriteWithoutResponse,
            WriteProtectionLevel = GattProtectionLevel.EncryptionRequired,
        });
        control.WriteRequested += async (_, args) =>
        {
            GattWriteRequest request = await args.GetRequestAsync();
            byte[] value = request.Value.ToArray();
            Say(value.Length > 0 ? $"[ble  ] control point <- 0x{value[0]:X2}" : "[ble  ] control point <- (empty)");
        };

        // The consumer and absolute reports are made only in extended mode, matching the report
        // map above.
        _keyboard = await InputReport(service, HidReports.KeyboardId, "keyboard");
        _mouse = await InputReport(service, HidReports.MouseId, "mouse");
        if (_extended)
        {
            _consumer = await InputReport(service, HidReports.ConsumerId, "consumer");
            _absolute = await InputReport(service, HidReports.AbsoluteId, "absolute");
        }

        _provider.AdvertisementStatusChanged += (sender, _) => Say($"[ble  ] advertising: {sender.AdvertisementStatus}");
        // Advertising starts only after every characteristic has been added.
        _provider.StartAdvertising(new GattServiceProviderAdvertisingParameters { IsConnectable = true, IsDiscoverable = true });
        Say($"[ble  ] HID service published ({(_extended ? "extended" : "basic")} reports)");
    }

    /// <summary>Every host subscribed to any report, once each, with its name where known.</summary>
    public IReadOnlyList<HostTarget> Hosts()
    {
        // Walks the keyboard, mouse, consumer and absolute reports in that order and keeps a host
        // the first time its id appears. This order is what SelectHost indexes, and it can change
        // between calls as hosts subscribe or leave.
        List<HostTarget> hosts = [];
        foreach (GattLocalCharacteristic? report in new[] { _keyboard, _mouse, _consumer, _absolute })
        {
            if (report is null) continue;
            foreach (GattSubscribedClient client in report.SubscribedClients)
            {
                string id = client.Session.DeviceId.Id;
                if (hosts.Any(h => string.Equals(h.DeviceId, id, StringComparison.OrdinalIgnoreCase))) continue;
                lock (_names) hosts.Add(new HostTarget(_names.TryGetValue(id, out string? name) ? name : null, id));
            }
        }
        return hosts;
    }

    /// <summary>Asks the radio for the name of each host whose name is not known yet.</summary>
    public async Task RefreshHostNamesAsync()
    {
        // Hosts with a null name are looked up again on every call, including those whose earlier
        // lookup found nothing.
        foreach (HostTarget host in Hosts())
        {
            if (host.Name is not null) continue;
            BluetoothLEDevice? device = await BluetoothLEDevice.FromIdAsync(host.DeviceId);
            lock (_names) _names[host.DeviceId] = device?.Name;
        }
    }

    /// <summary>Sends from now on to the host at this place of Hosts() only; false for a place not in the list.</summary>
    public bool SelectHost(int index)
    {
        // The index is checked against a fresh Hosts() list, which may differ from a list shown
        // earlier.
        IReadOnlyList<HostTarget> hosts = Hosts();
        if (index < 0 || index >= hosts.Count) return false;
        SelectedHostId = hosts[index].DeviceId;
        IsLocalTarget = false;
        return true;
    }

    public Task SendKeyboardAsync(KeyModifiers modifiers, byte[] keys) =>
        Notify(_keyboard, HidReports.KeyboardReport(modifiers, keys));

    public Task ReleaseKeysAsync() => Notify(_keyboard, HidReports.KeyboardReport(KeyModifiers.None, []));

    /// <summary>
    /// Each move is clamped to -127..127, so a dx of 300 is sent as 127.
    /// </summary>
    public Task SendMouseAsync(MouseButtons buttons, int dx, int dy, int wheel) =>
        Notify(_mouse, HidReports.MouseReport(buttons, dx, dy, wheel));

    public Task SendAbsolutePointerAsync(MouseButtons buttons, int x, int y) =>
        Notify(_absolute, HidReports.AbsoluteReport(buttons, x, y));

    /// <summary>One byte of consumer control bits: 0x01 the on-screen keyboard, 0x04 Home, 0 none.</summary>
    public Task SendConsumerAsync(byte keys) => Notify(_consumer, [keys]);

    /// <summary>
    /// Clearing _provider first makes any later Notify return without sending.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        GattServiceProvider? provider = _provider;
        _provider = null;
        if (provider is not null && provider.AdvertisementStatus != GattServiceProviderAdvertisementStatus.Stopped)
            provider.StopAdvertising();
        return default;
    }

    async Task Notify(GattLocalCharacteristic? report, byte[] value)
    {
        // report is null before StartAsync, and the consumer and absolute reports are also null in
        // basic mode.
        if (report is null || _provider is null) return;
        if (IsLocalTarget)
        {
            await report.NotifyValueAsync(value.AsBuffer());
            return;
        }
        // Only the subscriber whose device id matches SelectedHostId receives the value. If that
        // host is not subscribed to this report, nothing is sent and no error is raised.
        GattSubscribedClient? client = report.SubscribedClients.FirstOrDefault(c =>
            string.Equals(c.Session.DeviceId.Id, SelectedHostId, StringComparison.OrdinalIgnoreCase));
        if (client is not null) await report.NotifyValueAsync(value.AsBuffer(), client);
    }

    /// <summary>
    /// Creates a readable, notifying input characteristic that needs encryption, with a Report
    /// Reference holding the id and type; the mouse gets 02 01.
    /// </summary>
    async Task<GattLocalCharacteristic> InputReport(GattLocalService service, byte id, string name)
    {
        GattLocalCharacteristic report = await Create(service, Report, new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.Read | GattCharacteristicProperties.Notify,
            ReadProtectionLevel = GattProtectionLevel.EncryptionRequired,
            UserDescription = name,
        });
        // Report id and type (1 = input).
        GattLocalDescriptorResult reference = await report.CreateDescriptorAsync(ReportReference,
            new GattLocalDescriptorParameters { StaticValue = new byte[] { id, 0x01 }.AsBuffer() });
        if (reference.Error != BluetoothError.Success)
            throw new InvalidOperationException($"the {name} report reference could not be made: {reference.Error}");
        report.SubscribedClientsChanged += (sender, _) => Say($"[ble  ] {name} subscribers: {sender.SubscribedClients.Count}");
        return report;
    }

    static Task<GattLocalCharacteristic> Constant(GattLocalService service, Guid uuid, byte[] value) =>
        Create(service, uuid, new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.Read,
            ReadProtectionLevel = GattProtectionLevel.EncryptionRequired,
            StaticValue = value.AsBuffer(),
        });

    static async Task<GattLocalCharacteristic> Create(GattLocalService service, Guid uuid, GattLocalCharacteristicParameters parameters)
    {
        GattLocalCharacteristicResult result = await service.CreateCharacteristicAsync(uuid, parameters);
        if (result.Error != BluetoothError.Success)
            throw new InvalidOperationException($"characteristic {uuid} could not be made: {result.Error}");
        return result.Characteristic;
    }

    void Say(string line) => Log?.Invoke(line);

    /// <summary>
    /// Expands a 16-bit assigned number into the Bluetooth base UUID: 0x2A4D gives
    /// 00002a4d-0000-1000-8000-00805f9b34fb.
    /// </summary>
    static Guid Uuid(ushort shortId) => new($"0000{shortId:x4}-0000-1000-8000-00805f9b34fb");
}
