// Stand-in for the ManagedWifi wrapper of Windows Native Wi-Fi (wlanapi.dll), which is not on this
// machine: the Wlan types, notification codes and helpers that 025_WirelessAccess and 002_torleLin
// use. Numbers are the native ones; the typed fields use the project's _calnoTo enums, whose values
// are the native ones too.
using System;
using System.Text;
using _calnoTo.NetworkAdapters;

namespace ManagedWifi
{
    public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);

    public static class Wlan
    {
        public enum WlanNotificationSource { ACM = 8, MSM = 0x10 }

        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7,
            ScanFail = 8,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            ProfileChange = 15,
            Disconnected = 21,
        }

        public enum WlanNotificationCodeMsm
        {
            Connected = 4,
            RoamingStart = 5,
            RoamingEnd = 6,
            RadioStateChange = 7,
            SignalQualityChange = 8,
            Disassociating = 9,
            Disconnected = 10,
            AdapterOperationModeChange = 14,
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public IntPtr dataPtr;

            public object NotificationCode
            {
                get
                {
                    if (notificationSource == WlanNotificationSource.MSM)
                        return (WlanNotificationCodeMsm)notificationCode;
                    return (WlanNotificationCodeAcm)notificationCode;
                }
            }
        }

        public enum Dot11PhyType : uint { HT = 7 }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public byte[] dot11Bssid;
            public WirelessConnectionType dot11BssType;
            public Dot11PhyType dot11BssPhyType;
            public int rssi;
            public uint linkQuality;
            public uint chCenterFrequency;
        }

        public struct WlanBssEntryN
        {
            public WlanBssEntry BaseEntry;
        }

        [Flags]
        public enum WlanAvailableNetworkFlags : uint { Connected = 1, HasProfile = 2 }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public WirelessConnectionType dot11BssType;
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public WirelessAuthentication dot11DefaultAuthAlgorithm;
            public WirelessEncryption dot11DefaultCipherAlgorithm;
            public uint flags;
        }

        [Flags]
        public enum WlanConnectionFlags { None = 0 }

        [Flags]
        public enum WlanGetAvailableNetworkFlags { IncludeAllManualHiddenProfiles = 2 }

        [Flags]
        public enum WlanProfileFlags { AllUser = 0 }

        public struct WlanProfileInfo
        {
            public string profileName;
        }

        public enum WlanIntfOpcode { Statistics = 0x10000101 }

        public enum WlanOpcodeValueType { QueryOnly = 0 }

        // Only the counts the callers read; the native header's MAC counters are left out.
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct WlanStatistics
        {
            public uint NumberOfPhys;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct WlanPhyFrameStatistics
        {
            public ulong TransmittedFrameCount;
        }

        /// <summary>
        /// The native Wi-Fi call fills the buffer with a readable description of the reason code.
        /// This stub instead writes the enum member's name, or the code in hex when it is not a
        /// defined member. It always returns 0, even if the buffer is too small for the full text.
        /// </summary>
        public static int WlanReasonCodeToString(WlanReasonCode reasonCode, int bufferSize, StringBuilder stringBuffer, IntPtr reserved)
        {
            stringBuffer.Clear();
            string text = Enum.IsDefined(typeof(WlanReasonCode), reasonCode) ? reasonCode.ToString() : string.Format("0x{0:X}", (uint)reasonCode);
            // The text is cut to bufferSize minus one characters, leaving room for the terminator
            // a native buffer would need.
            stringBuffer.Append(text.Length < bufferSize ? text : text.Substring(0, bufferSize - 1));
            return 0;
        }
    }

    public static class Utilities
    {
        /// <summary>Centre frequency in kHz to the 2.4 GHz or 5 GHz channel number.</summary>
        public static uint ConvertToChannel(uint freq)
        {
            if (freq == 2484000)
                return 14;
            if (freq >= 2412000 && freq < 2484000)
                return (freq - 2407000) / 5000;
            if (freq >= 5000000 && freq <= 5900000)
                return (freq - 5000000) / 5000;
            return 0;
        }

        /// <summary>Channel number to its centre frequency in kHz.</summary>
        internal static uint ConvertToFrequency(uint channel)
        {
            if (channel == 14)
                return 2484000;
            if (channel <= 13)
                return 2407000 + channel * 5000;
            return 5000000 + channel * 5000;
        }

        /// <summary>Link quality (0 to 100) to RSSI in dBm, linear from -100 to -50 as the native API defines it.</summary>
        public static int ComputeRssi(uint linkQuality)
        {
            return (int)(linkQuality / 2) - 100;
        }
    }
}
