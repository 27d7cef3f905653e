using System;
using System.Net.NetworkInformation;
using ManagedWifi;

namespace WirelessAccess
{
    using _calnoTo.NetworkAdapters;

    /// <summary>
    /// Information about a wireless access point
    /// </summary>
    public class AccessPointInfo
    {
        private Wlan.WlanBssEntryN m_WlanBssEntryN;
        private Wlan.WlanAvailableNetwork m_WlanAvailableNetwork;
        private bool m_Connected;
        private bool m_Updated;
        private DateTime m_UpdateTime = DateTime.Now;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_WlanBssEntryN">the base entry from the XP driver</param>
        /// <param name="_WlanAvailableNetwork">the available network from the XP driver</param>
        public AccessPointInfo(Wlan.WlanBssEntryN _WlanBssEntryN, Wlan.WlanAvailableNetwork _WlanAvailableNetwork)
        {
            m_WlanBssEntryN = _WlanBssEntryN;
            m_WlanAvailableNetwork = _WlanAvailableNetwork;
        }

        /// <summary>
        /// Get the SSID of the access point
        /// </summary>
        public string SSID
        {
            get
            {
                // Only the first SSIDLength bytes are decoded as ASCII. A zero-length SSID gives
                // "", which is not reported as hidden.
                string sSSID = System.Text.Encoding.ASCII.GetString(this.m_WlanBssEntryN.BaseEntry.dot11Ssid.SSID, 0, (Int32)this.m_WlanBssEntryN.BaseEntry.dot11Ssid.SSIDLength);

                // A hidden network reports an SSID that starts with a NUL byte, so it is shown as
                // "[HIDDEN]" here.
                if (sSSID.IndexOf('\0') == 0)
                {
                    sSSID = "[HIDDEN]";
                }

                return sSSID;
            }
        }

        /// <summary>
        /// Get whether the wireless access IsHidden or not
        /// </summary>
        public bool IsHidden
        {
            get
            {
                bool bIsHidden = false;

                string sSSID = System.Text.Encoding.ASCII.GetString(this.m_WlanBssEntryN.BaseEntry.dot11Ssid.SSID, 0, (Int32)this.m_WlanBssEntryN.BaseEntry.dot11Ssid.SSIDLength);

                if (sSSID.IndexOf('\0') == 0)
                {
                    bIsHidden = true;
                }

                return bIsHidden;
            }
        }

        /// <summary>
        /// Get the channel
        /// </summary>
        public uint Channel
        {
            get
            {
                return Utilities.ConvertToChannel(this.m_WlanBssEntryN.BaseEntry.chCenterFrequency);
            }
        }

        /// <summary>
        /// Get the signal quality of the connection in percentage
        /// </summary>
        public uint SignalQuality
        {
            get
            {
                return this.m_WlanAvailableNetwork.wlanSignalQuality;
            }
        }

        /// <summary>
        /// Get the link quality of the connection in percentage
        /// </summary>
        public uint LinkQuality
        {
            get
            {
                return this.m_WlanBssEntryN.BaseEntry.linkQuality;
            }
        }

        /// <summary>
        /// Get the mac address of the access point
        /// </summary>
        public PhysicalAddress MacAddress
        {
            get
            {
                return new PhysicalAddress(this.m_WlanBssEntryN.BaseEntry.dot11Bssid);
            }
        }

        /// <summary>
        /// Get the connected state
        /// </summary>
        public bool IsConnected
        {
            get 
            {
                bool bIsConnected = false;

                // This reads the driver flags captured when the object was built. The value given
                // to the internal setter is stored but never read by this getter.
                if ((this.m_WlanAvailableNetwork.flags & (uint)Wlan.WlanAvailableNetworkFlags.Connected) == 
                    (uint)Wlan.WlanAvailableNetworkFlags.Connected)
                {
                    bIsConnected = true;
                }

                return bIsConnected;
            }
            internal set
            {
                this.m_Connected = value;
            }
        }
        
        /// <summary>
        /// Get whether the access point supports security or not
        /// </summary>
        public bool SecurityEnabled
        {
            get
            {
                return this.m_WlanAvailableNetwork.securityEnabled;
            }
        }

        /// <summary>
        /// Get the type of connection
        /// </summary>
        public WirelessConnectionType ConnectionType
        {
            get 
            {
                return this.m_WlanBssEntryN.BaseEntry.dot11BssType;
            }
        }

        /// <summary>
        /// Get the authentication
        /// </summary>
        public WirelessAuthentication Authentication
        {
            get
            {
                return this.m_WlanAvailableNetwork.dot11DefaultAuthAlgorithm;
            }
        }

        /// <summary>
        /// Get the encryption
        /// </summary>
        public WirelessEncryption Encryption
        {
            get
            {
                return this.m_WlanAvailableNetwork.dot11DefaultCipherAlgorithm;
            }
        }

        /// <summary>
        /// Get the received signal strength indication. RSSI, expressed in dBm
        /// </summary>
        public Int32 RSSI
        {
            get 
            {
                // The RSSI is worked out from the link quality and from the driver, and the higher
                // of the two values is used.
                int iRssi = Utilities.ComputeRssi(this.m_WlanBssEntryN.BaseEntry.linkQuality);

                // If the rssi from the driver is better use it instead
                int iDriverRssi = this.m_WlanBssEntryN.BaseEntry.rssi;

                // Always use the stronger of the two
                Int32 iReturnRssi = iDriverRssi > iRssi ? iDriverRssi : iRssi;

                // Always convert to dBm (negative) instead of positive
                if (iReturnRssi > 0)
                {
                    // Positive values are taken as unsigned byte readings and converted to
                    // negative dBm. For example, 200 becomes 200 - 256 = -56.
                    iReturnRssi -= 256;
                }

                return iReturnRssi;
            }
        }

        /// <summary>
        /// Get the received signal strength indication WITHOUT checking the link quality
        /// </summary>
        public Int32 RawRSSI
        {
            get
            {
                return this.m_WlanBssEntryN.BaseEntry.rssi;
            }
        }

        /// <summary>
        /// Get true to indicate the profile in Windows XP is available and valid
        /// </summary>
        public bool HasProfile
        {
            get
            {
                bool bHasProfile = false;

                if ((this.m_WlanAvailableNetwork.flags & (uint)Wlan.WlanAvailableNetworkFlags.HasProfile) ==
                    (uint)Wlan.WlanAvailableNetworkFlags.HasProfile)
                {
                    bHasProfile = true;
                }

                return bHasProfile;
            }
        }

        /// <summary>
        /// Get the name of the profile saved in Windows XP
        /// </summary>
        public string ProfileName
        {
            get { return this.m_WlanAvailableNetwork.profileName; }
        }

        internal bool IsUpdated
        {
            get
            {
                return this.m_Updated;
            }
            set
            {
                this.m_Updated = value;
                if (this.m_Updated)
                {
                    // The timestamp moves only when the entry is marked updated; clearing the flag
                    // keeps the last time.
                    this.m_UpdateTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Get the time when the bss was updated
        /// </summary>
        public DateTime UpdateTime
        {
            get { return this.m_UpdateTime; }
        }

        /// <summary>
        /// Get true to indicate it supports 802.11n standard
        /// </summary>
        public bool IsTypeN
        {
            get 
            {
                bool bIsTypeN = false;
                if (this.m_WlanBssEntryN.BaseEntry.dot11BssPhyType == Wlan.Dot11PhyType.HT)
                {
                    bIsTypeN = true;
                }

                return bIsTypeN;
            }
        }

        /// <summary>
        /// Get true if the access point was from VELVALIX
        /// </summary>
        public bool IsAccessPointVELVALIX
        {
            get
            {
                bool bIsVELVALIX = false;

                // This matches on name text only, so any network whose SSID contains this word
                // counts, and a hidden one never does.
                bIsVELVALIX = SSID.ToUpper().Contains("VELVALIX");

                return bIsVELVALIX;
            }
        }

        /// <summary>
        /// Get true if the access point was from VELVALIX and is connected
        /// </summary>
        public bool IsChannelChangeable
        {
            get
            {
                bool bIsChannelChangeable = false;

                // Both conditions must hold: the channel can be changed only on a matching access
                // point that is currently connected.
                if (IsAccessPointVELVALIX && IsConnected)
                {
                    bIsChannelChangeable = true;
                }

                return bIsChannelChangeable;
            }
        }
    }
}
