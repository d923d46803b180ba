// Stand-in for NativeWifi.WlanClient of the Managed Wifi API (wlanapi.dll): the adapters and the
// networks each one hears come from plain lists that a test fills (WlanClient.Adapters and
// WlanInterface.AddNetwork); Scan() raises the ACM ScanComplete notification at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NativeWifi
{
    public class WlanClient
    {
        /// <summary>The wireless adapters; a client answers with the list set when it was made.</summary>
        public static List<WlanInterface> Adapters { get; set; } = new List<WlanInterface>();

        private readonly List<WlanInterface> _adapters = Adapters;

        public WlanInterface[] Interfaces
        {
            get { lock (_adapters) return _adapters.ToArray(); }
        }

        public class WlanInterface
        {
            private readonly List<Wlan.WlanAvailableNetwork> _networks = new List<Wlan.WlanAvailableNetwork>();
            private readonly List<Wlan.WlanBssEntry> _bssEntries = new List<Wlan.WlanBssEntry>();

            public WlanInterface(string interfaceName)
            {
                InterfaceName = interfaceName;
            }

            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);

            public event WlanNotificationEventHandler WlanNotification;

            public Guid InterfaceGuid { get; } = Guid.NewGuid();

            public string InterfaceName { get; }

            /// <summary>Puts one access point in range: its network (by SSID) and its BSS entry.</summary>
            public void AddNetwork(string ssid, string mac, int rssi, uint frequencyKHz, Wlan.Dot11PhyType phyType, bool isConnected)
            {
                byte[] ssidBytes = Encoding.UTF8.GetBytes(ssid);
                var dot11Ssid = new Wlan.Dot11Ssid { SSIDLength = (uint)ssidBytes.Length, SSID = new byte[32] };
                Array.Copy(ssidBytes, dot11Ssid.SSID, ssidBytes.Length);

                lock (_networks)
                {
                    _networks.Add(new Wlan.WlanAvailableNetwork
                    {
                        profileName = isConnected ? ssid : "",
                        dot11Ssid = dot11Ssid,
                        dot11BssType = Wlan.Dot11BssType.Infrastructure,
                        securityEnabled = true,
                        // wlanapi's mapping: -100 dBm or less is 0, -50 dBm or more is 100
                        wlanSignalQuality = (uint)Math.Max(0, Math.Min(100, 2 * (rssi + 100))),
                        flags = isConnected ? Wlan.WlanAvailableNetworkFlags.Connected : 0
                    });
                    _bssEntries.Add(new Wlan.WlanBssEntry
                    {
                        dot11Ssid = dot11Ssid,
                        dot11Bssid = mac.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray(),
                        dot11BssPhyType = phyType,
                        rssi = rssi,
                        chCenterFrequency = frequencyKHz
                    });
                }
            }

            /// <summary>Scans at once: the networks in range are the list, then ScanComplete is raised.</summary>
            public void Scan()
            {
                WlanNotification?.Invoke(new Wlan.WlanNotificationData
                {
                    notificationSource = Wlan.WlanNotificationSource.ACM,
                    notificationCode = (int)Wlan.WlanNotificationCodeAcm.ScanComplete,
                    interfaceGuid = InterfaceGuid
                });
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (_networks) return _networks.ToArray();
            }

            public Wlan.WlanBssEntry[] GetNetworkBssList()
            {
                lock (_networks) return _bssEntries.ToArray();
            }

            public Wlan.WlanBssEntry[] GetNetworkBssList(Wlan.Dot11Ssid ssid, Wlan.Dot11BssType bssType, bool securityEnabled)
            {
                lock (_networks)
                    return _bssEntries.Where(e => e.dot11Ssid.SSIDLength == ssid.SSIDLength
                        && e.dot11Ssid.SSID.Take((int)ssid.SSIDLength).SequenceEqual(ssid.SSID.Take((int)ssid.SSIDLength))).ToArray();
            }
        }
    }
}
