// Stand-in for NativeWifi.Wlan of the Managed Wifi API (wlanapi.dll): the structures and enums
// WifiLib reads, with wlanapi's field names and values.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanNotificationSource
        {
            ACM = 0x00000008
        }

        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7,
            ScanFail = 8,
            ConnectionComplete = 10,
            Disconnected = 21
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 0x00000001
        }

        public enum Dot11BssType
        {
            Infrastructure = 1
        }

        public enum Dot11PhyType : uint
        {
            OFDM = 4,
            ERP = 6,
            HT = 7,
            VHT = 8,
            HE = 10
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public WlanAvailableNetworkFlags flags;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public byte[] dot11Bssid;
            public Dot11PhyType dot11BssPhyType;
            public int rssi;
            /// <summary>The channel's centre frequency in kHz.</summary>
            public uint chCenterFrequency;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;

            /// <summary>The code as the enum of its source (boxed), or the plain int.</summary>
            public object NotificationCode
            {
                get
                {
                    if (notificationSource == WlanNotificationSource.ACM)
                        return (WlanNotificationCodeAcm)notificationCode;
                    return notificationCode;
                }
            }
        }
    }
}
