// Stand-in for Windows.Networking.Connectivity (a Windows Runtime API, not here): the connection
// profiles are answered from System.Net.NetworkInformation's view of this machine's adapters.
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None, LocalAccess, ConstrainedInternetAccess, InternetAccess }

    public static class NetworkInformation
    {
        /// <summary>One profile per adapter other than loopback and tunnels.</summary>
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
                .Select(n => new ConnectionProfile(n))
                .ToList();
    }

    public sealed class ConnectionProfile
    {
        readonly NetworkInterface _adapter;

        internal ConnectionProfile(NetworkInterface adapter) => _adapter = adapter;

        public string ProfileName => _adapter.Name;

        public bool IsWlanConnectionProfile => _adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;

        public bool IsWwanConnectionProfile =>
            _adapter.NetworkInterfaceType is NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2;

        /// <summary>The network's name is not known to this stand-in, so the profile name stands for it.</summary>
        public WlanConnectionProfileDetails? WlanConnectionProfileDetails => IsWlanConnectionProfile ? new(null) : null;

        /// <summary>An adapter that is up with an address counts as local access; without one, as none.</summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() =>
            _adapter.OperationalStatus == OperationalStatus.Up && _adapter.GetIPProperties().UnicastAddresses.Count > 0
                ? NetworkConnectivityLevel.LocalAccess
                : NetworkConnectivityLevel.None;
    }

    public sealed class WlanConnectionProfileDetails
    {
        readonly string? _ssid;
        internal WlanConnectionProfileDetails(string? ssid) => _ssid = ssid;
        public string? GetConnectedSsid() => _ssid;
    }
}
