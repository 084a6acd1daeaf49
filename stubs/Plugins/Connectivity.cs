// Stand-in for Xam.Plugin.Connectivity (no registry here serves it): it reads this machine's
// network interfaces; WiFi is reported only for a wireless interface that is up.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// This stub's enum has only WiFi, Desktop and Other, while the plugin's enum also has
    /// Cellular, Wimax and Bluetooth.
    /// </summary>
    public enum ConnectionType
    {
        WiFi,
        Desktop,
        Other
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new NetworkConnectivity();

        class NetworkConnectivity : IConnectivity
        {
            static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            public bool IsConnected => Up.Any();

            public IEnumerable<ConnectionType> ConnectionTypes => Up.Select(n =>
                n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionType.WiFi
                : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionType.Desktop
                : ConnectionType.Other).Distinct().ToList();
        }
    }
}
