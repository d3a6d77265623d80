// Stand-in for the Bluetooth LE radio behind Windows.Devices.Bluetooth (a Windows Runtime API and a
// device, neither here). It publishes nothing over the air. Its settings are environment variables:
//   BLEHID_RADIO=off      the radio is missing: publishing the service fails.
//   BLEHID_PHONE=<name>   once advertising starts, a phone of that name connects and subscribes to
//                         every report that notifies.
//   BLEHID_REPORTS=<file> each report notified to the phone is added to the file as one line,
//                         "<characteristic> <bytes in hex>"; StandInRadio.Sent keeps the same lines.
using System.Collections.Concurrent;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothError { Success, RadioNotAvailable, ResourceInUse, DeviceNotConnected, OtherError, NotSupported }

    public sealed class BluetoothDeviceId(string id)
    {
        public string Id { get; } = id;
    }

    public sealed class BluetoothLEDevice
    {
        BluetoothLEDevice(string name) => Name = name;

        public string Name { get; }

        /// <summary>Only the stand-in's phone is known to this radio.</summary>
        public static Task<BluetoothLEDevice?> FromIdAsync(string deviceId) =>
            Task.FromResult(StandInRadio.Phone is { } phone && deviceId == StandInRadio.PhoneId ? new BluetoothLEDevice(phone) : null);
    }

    /// <summary>The stand-in's settings and what it has sent.</summary>
    public static class StandInRadio
    {
        public const string PhoneId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-4c:57:ca:00:00:01";

        public static bool Available => !string.Equals(Environment.GetEnvironmentVariable("BLEHID_RADIO"), "off", StringComparison.OrdinalIgnoreCase);

        public static string? Phone => Environment.GetEnvironmentVariable("BLEHID_PHONE") is { Length: > 0 } name ? name : null;

        /// <summary>Each notified report, "&lt;characteristic&gt; &lt;hex&gt;", oldest first.</summary>
        public static ConcurrentQueue<string> Sent { get; } = new();

        internal static void Record(string characteristic, byte[] value)
        {
            string line = characteristic + " " + BitConverter.ToString(value).Replace('-', ' ');
            Sent.Enqueue(line);
            if (Environment.GetEnvironmentVariable("BLEHID_REPORTS") is { Length: > 0 } file)
                lock (Sent) File.AppendAllText(file, line + Environment.NewLine);
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattServiceProviderAdvertisementStatus { Created, Stopped, Started, Aborted }

    [Flags]
    public enum GattCharacteristicProperties : uint { None = 0, Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16 }

    public enum GattProtectionLevel { Plain, AuthenticationRequired, EncryptionRequired, EncryptionAndAuthenticationRequired }

    public sealed class GattServiceProviderAdvertisingParameters
    {
        public bool IsConnectable { get; set; }
        public bool IsDiscoverable { get; set; }
    }

    public sealed class GattServiceProviderAdvertisementStatusChangedEventArgs(BluetoothError error)
    {
        public BluetoothError Error { get; } = error;
    }

    public sealed class GattServiceProviderResult(BluetoothError error, GattServiceProvider? provider)
    {
        public BluetoothError Error { get; } = error;
        public GattServiceProvider ServiceProvider { get; } = provider!;
    }

    public sealed class GattServiceProvider
    {
        GattServiceProvider(Guid uuid) => Service = new GattLocalService(uuid);

        public GattLocalService Service { get; }
        public GattServiceProviderAdvertisementStatus AdvertisementStatus { get; private set; }
        public event TypedEventHandler<GattServiceProvider, GattServiceProviderAdvertisementStatusChangedEventArgs>? AdvertisementStatusChanged;

        public static Task<GattServiceProviderResult> CreateAsync(Guid serviceUuid) =>
            Task.FromResult(StandInRadio.Available
                ? new GattServiceProviderResult(BluetoothError.Success, new GattServiceProvider(serviceUuid))
                : new GattServiceProviderResult(BluetoothError.RadioNotAvailable, null));

        /// <summary>
        /// Parameters are ignored and nothing goes on the air: the status turns Started and the
        /// event fires inside this call. A phone set by BLEHID_PHONE is subscribed at once to each
        /// notify characteristic already created.
        /// </summary>
        public void StartAdvertising(GattServiceProviderAdvertisingParameters parameters)
        {
            SetStatus(GattServiceProviderAdvertisementStatus.Started);
            if (StandInRadio.Phone is null) return;
            GattSubscribedClient phone = new(new GattSession(new BluetoothDeviceId(StandInRadio.PhoneId)));
            foreach (GattLocalCharacteristic characteristic in Service.Characteristics)
                if (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify)) characteristic.Subscribe(phone);
        }

        public void StopAdvertising() => SetStatus(GattServiceProviderAdvertisementStatus.Stopped);

        void SetStatus(GattServiceProviderAdvertisementStatus status)
        {
            AdvertisementStatus = status;
            // Every status change reports Success; a radio that drops advertising is not imitated.
            AdvertisementStatusChanged?.Invoke(this, new GattServiceProviderAdvertisementStatusChangedEventArgs(BluetoothError.Success));
        }
    }

    public sealed class GattLocalService(Guid uuid)
    {
        public Guid Uuid { get; } = uuid;
        internal List<GattLocalCharacteristic> Characteristics { get; } = [];

        public Task<GattLocalCharacteristicResult> CreateCharacteristicAsync(Guid uuid, GattLocalCharacteristicParameters parameters)
        {
            GattLocalCharacteristic characteristic = new(uuid, parameters);
            Characteristics.Add(characteristic);
            return Task.FromResult(new GattLocalCharacteristicResult(characteristic));
        }
    }

    public sealed class GattLocalCharacteristicParameters
    {
        public GattCharacteristicProperties CharacteristicProperties { get; set; }
        public GattProtectionLevel ReadProtectionLevel { get; set; }
        public GattProtectionLevel WriteProtectionLevel { get; set; }
        public IBuffer? StaticValue { get; set; }
        public string? UserDescription { get; set; }
    }

    public sealed class GattLocalCharacteristicResult(GattLocalCharacteristic characteristic)
    {
        public BluetoothError Error => BluetoothError.Success;
        public GattLocalCharacteristic Characteristic { get; } = characteristic;
    }

    public sealed class GattLocalDescriptorParameters
    {
        public IBuffer? StaticValue { get; set; }
    }

    public sealed class GattLocalDescriptorResult
    {
        public BluetoothError Error => BluetoothError.Success;
    }

    public sealed class GattLocalCharacteristic
    {
        readonly List<GattSubscribedClient> _clients = [];

        internal GattLocalCharacteristic(Guid uuid, GattLocalCharacteristicParameters parameters)
        {
            Uuid = uuid;
            CharacteristicProperties = parameters.CharacteristicProperties;
            UserDescription = parameters.UserDescription ?? uuid.ToString();
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }
        public string UserDescription { get; }

        public IReadOnlyList<GattSubscribedClient> SubscribedClients { get { lock (_clients) return _clients.ToList(); } }

        /// <summary>
        /// Nothing in this stub raises WriteRequested, so writes from a phone never arrive, unlike
        /// Windows, where a client's write raises it.
        /// </summary>
        public event TypedEventHandler<GattLocalCharacteristic, object?>? SubscribedClientsChanged;
        public event TypedEventHandler<GattLocalCharacteristic, GattWriteRequestedEventArgs>? WriteRequested;

        /// <summary>
        /// The descriptor is not kept and the result is always Success.
        /// </summary>
        public Task<GattLocalDescriptorResult> CreateDescriptorAsync(Guid uuid, GattLocalDescriptorParameters parameters) =>
            Task.FromResult(new GattLocalDescriptorResult());

        /// <summary>
        /// Returns the subscribed clients themselves, where Windows returns one
        /// GattClientNotificationResult per client. The value is only recorded through
        /// StandInRadio.Record, and only when some client is subscribed.
        /// </summary>
        public Task<IReadOnlyList<GattSubscribedClient>> NotifyValueAsync(IBuffer value) => Notify(value, SubscribedClients);

        public async Task<GattSubscribedClient> NotifyValueAsync(IBuffer value, GattSubscribedClient client) =>
            (await Notify(value, [client]))[0];

        Task<IReadOnlyList<GattSubscribedClient>> Notify(IBuffer value, IReadOnlyList<GattSubscribedClient> clients)
        {
            if (clients.Count > 0) StandInRadio.Record(UserDescription, value.ToArray());
            return Task.FromResult(clients);
        }

        internal void Subscribe(GattSubscribedClient client)
        {
            lock (_clients) _clients.Add(client);
            SubscribedClientsChanged?.Invoke(this, null);
        }
    }

    public sealed class GattSubscribedClient(GattSession session)
    {
        public GattSession Session { get; } = session;
    }

    public sealed class GattSession(BluetoothDeviceId deviceId)
    {
        public BluetoothDeviceId DeviceId { get; } = deviceId;
    }

    public sealed class GattWriteRequestedEventArgs(GattWriteRequest request)
    {
        public Task<GattWriteRequest> GetRequestAsync() => Task.FromResult(request);
    }

    public sealed class GattWriteRequest(IBuffer value)
    {
        public IBuffer Value { get; } = value;
    }
}
