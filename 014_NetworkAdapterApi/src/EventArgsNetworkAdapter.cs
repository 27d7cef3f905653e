/*
 * Defines the payload objects passed with network adapter notifications: a base EventArgs carrying
 * the adapter's Guid and name, and one subclass per kind of change that adds a single read-only
 * value. Every subclass passes the Guid and name to the base constructor and then stores its own
 * value, so each object is fixed once built and exposes only getters. Some subclasses have public
 * constructors and others internal ones, so code outside this assembly can create only the public
 * ones. Subclasses given a sequence of IP addresses copy it into a new list, while the access
 * point and profile payloads keep the caller's sequence itself.
 */
using _calnoTo.NetworkAdapters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace NetworkAdapterApi
{
    #region EventArgsNetworkAdapter
    /// <summary>
    /// Common base for every adapter event payload in this namespace; deriving from
    /// System.EventArgs lets them travel through standard EventHandler&lt;T&gt; delegates. Id and
    /// Name are written once in the constructor and never changed afterwards.
    /// </summary>
    public class EventArgsNetworkAdapter : System.EventArgs
    {
        private Guid m_Id;
        private string m_Name;

        /// <summary>
        /// Stores both values exactly as given with no validation; a null name is kept and later
        /// returned by Name unchanged.
        /// </summary>
        public EventArgsNetworkAdapter(Guid _Id, string _Name)
        {
            m_Id = _Id;
            m_Name = _Name;
        }

        public Guid Id
        {
            get
            {
                return m_Id;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }
    }
    #endregion EventArgsNetworkAdapter

    #region EventArgsIPSettingsChangeStatus
    /// <summary>
    /// Pairs the adapter identity with a NetworkAdapterIPSettingsChangeStatus value; the
    /// constructor is public, so callers outside the assembly can also build this payload.
    /// </summary>
    public class EventArgsIPSettingsChangeStatus : EventArgsNetworkAdapter
    {
        private NetworkAdapterIPSettingsChangeStatus m_IPSettingsChangeStatus;

        public EventArgsIPSettingsChangeStatus(Guid _Id, string _Name, NetworkAdapterIPSettingsChangeStatus _IPSettingsChangeStatus) : 
            base(_Id, _Name)
        {
            m_IPSettingsChangeStatus = _IPSettingsChangeStatus;
        }

        public NetworkAdapterIPSettingsChangeStatus IPSettingsChangeStatus
        {
            get
            {
                return m_IPSettingsChangeStatus;
            }
        }
    }
    #endregion EventArgsIPSettingsChangeStatus

    #region EventArgsIPSettingsChanged
    /// <summary>
    /// Holds the NetworkAdapterSettings value handed to the constructor and exposes it read-only
    /// through a property of the same name.
    /// </summary>
    public class EventArgsIPSettingsChanged : EventArgsNetworkAdapter
    {
        private NetworkAdapterSettings m_NetworkAdapterSettings;

        public EventArgsIPSettingsChanged(Guid _Id, string _Name, NetworkAdapterSettings _NetworkAdapterSettings) : base(_Id, _Name)
        {
            m_NetworkAdapterSettings = _NetworkAdapterSettings;
        }

        public NetworkAdapterSettings NetworkAdapterSettings
        {
            get
            {
                return m_NetworkAdapterSettings;
            }
        }
    }
    #endregion EventArgsIPSettingsChanged

    #region EventArgsIPSettingsEnableChange
    public class EventArgsIPSettingsEnableChange : EventArgsNetworkAdapter
    {
        private bool m_IPSettingsEnable;

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create this payload;
        /// IPSettingsEnable returns the flag exactly as supplied.
        /// </summary>
        internal EventArgsIPSettingsEnableChange(Guid _Id, string _Name, bool _IPSetingsEnable) : base(_Id, _Name)
        {
            m_IPSettingsEnable = _IPSetingsEnable;
        }

        public bool IPSettingsEnable
        {
            get
            {
                return m_IPSettingsEnable;
            }
        }
    }
    #endregion EventArgsIPSettingsEnableChange

    #region EventArgsOperationalStatusChange
    /// <summary>
    /// Status reports the System.Net.NetworkInformation.OperationalStatus captured at construction,
    /// such as Up or Down, not a live reading of the adapter.
    /// </summary>
    public class EventArgsOperationalStatusChange : EventArgsNetworkAdapter
    {
        private OperationalStatus m_OperationalStatus;

        internal EventArgsOperationalStatusChange(Guid _Id, string _Name, OperationalStatus _OperationalStatus)
            : base(_Id, _Name)
        {
            m_OperationalStatus = _OperationalStatus;
        }

        public OperationalStatus Status
        {
            get
            {
                return m_OperationalStatus;
            }
        }
    }
    #endregion EventArgsOperationalStatusChange

    #region EventArgsAccessPointSignalQualityChange
    /// <summary>
    /// SignalQuality is a plain int with no range check, so whatever scale the caller uses passes
    /// through unchanged.
    /// </summary>
    public class EventArgsAccessPointSignalQualityChange : EventArgsNetworkAdapter
    {
        private int m_SignalQuality;

        internal EventArgsAccessPointSignalQualityChange(Guid _Id, string _Name, int _SignalQuality)
            : base(_Id, _Name)
        {
            m_SignalQuality = _SignalQuality;
        }

        public int SignalQuality
        {
            get
            {
                return m_SignalQuality;
            }
        }
    }
    #endregion EventArgsAccessPointSignalQualityChange

    #region EventArgsIPAddressChange
    public class EventArgsIPAddressChange : EventArgsNetworkAdapter
    {
        private IPAddress m_IPAddress;

        /// <summary>
        /// Keeps a single IPAddress reference; a null address is accepted and Name-style returned
        /// as null by the property.
        /// </summary>
        internal EventArgsIPAddressChange(Guid _Id, string _Name, IPAddress _IPAddress)
            : base(_Id, _Name)
        {
            m_IPAddress = _IPAddress;
        }

        public IPAddress IPAddress
        {
            get
            {
                return m_IPAddress;
            }
        }
    }
    #endregion EventArgsIPAddressChange

    #region EventArgsSubnetMaskChange
    public class EventArgsSubnetMaskChange : EventArgsNetworkAdapter
    {
        private IPAddress m_SubnetMask;

        internal EventArgsSubnetMaskChange(Guid _Id, string _Name, IPAddress _SubnetMask)
            : base(_Id, _Name)
        {
            m_SubnetMask = _SubnetMask;
        }

        public IPAddress SubnetMask
        {
            get
            {
                return m_SubnetMask;
            }
        }
    }
    #endregion EventArgsSubnetMaskChange

    #region EventArgsDefaultGatewayChange
    public class EventArgsDefaultGatewayChange : EventArgsNetworkAdapter
    {
        private IPAddress m_DefaultGateway;

        /// <summary>
        /// Stores one gateway address as given; for the full list of gateways a separate payload,
        /// EventArgsGatewaysChange, is used.
        /// </summary>
        internal EventArgsDefaultGatewayChange(Guid _Id, string _Name, IPAddress _DefaultGateway)
            : base(_Id, _Name)
        {
            m_DefaultGateway = _DefaultGateway;
        }

        public IPAddress DefaultGateway
        {
            get
            {
                return m_DefaultGateway;
            }
        }
    }
    #endregion EventArgsDefaultGatewayChange

    #region EventArgsGatewaysChange
    public class EventArgsGatewaysChange : EventArgsNetworkAdapter
    {
        private List<IPAddress> m_Gateways;

        internal EventArgsGatewaysChange(Guid _Id, string _Name, IEnumerable<IPAddress> _Gateways) :
            base(_Id, _Name)
        {
            // Copies the incoming sequence into a new list, so the payload keeps a snapshot: if
            // the caller later adds a gateway to its own collection, Gateways still yields the
            // original entries. A null argument makes the List constructor throw
            // ArgumentNullException; an empty sequence gives an empty list.
            m_Gateways = new List<IPAddress>(_Gateways);
        }

        /// <summary>
        /// Returns the snapshot list typed as IEnumerable&lt;IPAddress&gt;, so enumerating it
        /// repeatedly gives the same entries in the order they were supplied.
        /// </summary>
        public IEnumerable<IPAddress> Gateways
        {
            get
            {
                return m_Gateways;
            }
        }
    }
    #endregion EventArgsGatewaysChange

    #region EventArgsDhcpEnableChange
    public class EventArgsDhcpEnableChange : EventArgsNetworkAdapter
    {
        private bool m_DhcpEnable;

        /// <summary>
        /// Internal constructor; DhcpEnable returns the flag passed in, with no link to the other
        /// DHCP-related payloads.
        /// </summary>
        internal EventArgsDhcpEnableChange(Guid _Id, string _Name, bool _DhcpEnable)
            : base(_Id, _Name)
        {
            m_DhcpEnable = _DhcpEnable;
        }

        public bool DhcpEnable
        {
            get
            {
                return m_DhcpEnable;
            }
        }
    }
    #endregion EventArgsDhcpEnableChange

    #region EventArgsDnsServersChange
    public class EventArgsDnsServersChange : EventArgsNetworkAdapter
    {
        private List<IPAddress> m_DnsServers;

        internal EventArgsDnsServersChange(Guid _Id, string _Name, IEnumerable<IPAddress> _DnsServers) :
            base(_Id, _Name)
        {
            // Same snapshot pattern as the gateways payload: order is preserved, so servers
            // supplied as [a, b] are enumerated a then b, and null input throws from the List
            // constructor.
            m_DnsServers = new List<IPAddress>(_DnsServers);
        }

        public IEnumerable<IPAddress> DnsServers
        {
            get
            {
                return m_DnsServers;
            }
        }
    }
    #endregion EventArgsDnsServersChange

    #region EventArgsDnsDhcpEnableChange
    public class EventArgsDnsDhcpEnableChange : EventArgsNetworkAdapter
    {
        private bool m_DnsDhcpEnable;

        /// <summary>
        /// Internal constructor storing a single flag; DnsDhcpEnable returns it unchanged.
        /// </summary>
        internal EventArgsDnsDhcpEnableChange(Guid _Id, string _Name, bool _DnsDhcpEnable)
            : base(_Id, _Name)
        {
            m_DnsDhcpEnable = _DnsDhcpEnable;
        }

        public bool DnsDhcpEnable
        {
            get
            {
                return m_DnsDhcpEnable;
            }
        }
    }
    #endregion EventArgsDnsDhcpEnableChange

    #region EventArgsWinServersChange
    public class EventArgsWinServersChange : EventArgsNetworkAdapter
    {
        private List<IPAddress> m_WinServers;

        internal EventArgsWinServersChange(Guid _Id, string _Name, IEnumerable<IPAddress> _WinServers) :
            base(_Id, _Name)
        {
            // Copies the supplied addresses into a private list at construction, so later edits to
            // the caller's collection do not reach WinServers; null input throws
            // ArgumentNullException.
            m_WinServers = new List<IPAddress>(_WinServers);
        }

        public IEnumerable<IPAddress> WinServers
        {
            get
            {
                return m_WinServers;
            }
        }
    }
    #endregion EventArgsWinServersChange

    #region EventArgsWinDhcpEnableChange
    public class EventArgsWinDhcpEnableChange : EventArgsNetworkAdapter
    {
        private bool m_WinDhcpEnable;

        /// <summary>
        /// Internal constructor; WinDhcpEnable simply returns the flag given here.
        /// </summary>
        internal EventArgsWinDhcpEnableChange(Guid _Id, string _Name, bool _WinDhcpEnable)
            : base(_Id, _Name)
        {
            m_WinDhcpEnable = _WinDhcpEnable;
        }

        public bool WinDhcpEnable
        {
            get
            {
                return m_WinDhcpEnable;
            }
        }
    }
    #endregion EventArgsWinDhcpEnableChange

    #region EventArgsAccessPointChannelChange
    /// <summary>
    /// Channel is unsigned, so negative numbers cannot be represented; zero is accepted like any
    /// other value.
    /// </summary>
    public class EventArgsAccessPointChannelChange : EventArgsNetworkAdapter
    {
        private uint m_Channel;

        internal EventArgsAccessPointChannelChange(Guid _Id, string _Name, uint _Channel)
            : base(_Id, _Name)
        {
            m_Channel = _Channel;
        }

        public uint Channel
        {
            get
            {
                return m_Channel;
            }
        }
    }
    #endregion EventArgsAccessPointChannelChange

    #region EventArgsAccessPointChannelChangeStatus
    public class EventArgsAccessPointChannelChangeStatus : EventArgsNetworkAdapter
    {
        /// <summary>
        /// No access modifier is written, so C# makes this field private by default, matching the
        /// other backing fields.
        /// </summary>
        WirelessChannelChangeStatus m_Status;

        internal EventArgsAccessPointChannelChangeStatus(Guid _Id, string _Name, WirelessChannelChangeStatus _Status) : base(_Id, _Name)
        {
            m_Status = _Status;
        }

        public WirelessChannelChangeStatus Status
        {
            get
            {
                return m_Status;
            }
        }
    }
    #endregion EventArgsAccessPointChannelChangeStatus

    #region EventArgsScanAccessPoints
    public class EventArgsScanAccessPoints : EventArgsNetworkAdapter
    {
        private IEnumerable<WirelessAccessPointInfo> m_AccessPoints;

        public EventArgsScanAccessPoints(Guid _Id, string _Name, IEnumerable<WirelessAccessPointInfo> _AccessPoints)
            : base(_Id, _Name)
        {
            // Keeps the caller's sequence itself instead of copying it, so a lazily built sequence
            // is re-run each time AccessPoints is enumerated and changes to an underlying
            // collection show through.
            m_AccessPoints = _AccessPoints;
        }

        public IEnumerable<WirelessAccessPointInfo> AccessPoints
        {
            get
            {
                return m_AccessPoints;
            }
        }
    }
    #endregion EventArgsScanAccessPoints

    #region EventArgsProfilesChanged
    public class EventArgsProfilesChanged : EventArgsNetworkAdapter
    {
        private IEnumerable<WirelessProfileInfo> m_Profiles;

        public EventArgsProfilesChanged(Guid _Id, string _Name, IEnumerable<WirelessProfileInfo> _Profiles)
            : base(_Id, _Name)
        {
            // Like the access point payload, stores the reference directly: enumerating Profiles
            // walks the caller's sequence at that moment, not a snapshot taken at construction.
            m_Profiles = _Profiles;
        }

        public IEnumerable<WirelessProfileInfo> Profiles
        {
            get
            {
                return m_Profiles;
            }
        }
    }
    #endregion EventArgsProfilesChanged

    #region EventArgsProfileChangeStatus
    public class EventArgsProfileChangeStatus : EventArgsNetworkAdapter
    {
        /// <summary>
        /// Implicitly private field holding the status passed to the public constructor.
        /// </summary>
        NetworkAdapterProfileChangeStatus m_ProfileChangeStatus;

        public EventArgsProfileChangeStatus(Guid _Id, string _Name, NetworkAdapterProfileChangeStatus _ProfileChangeStatus) : base(_Id, _Name)
        {
            m_ProfileChangeStatus = _ProfileChangeStatus;
        }

        public NetworkAdapterProfileChangeStatus ProfileChangeStatus
        {
            get
            {
                return m_ProfileChangeStatus;
            }
        }
    }
    #endregion EventArgsProfileChangeStatus

    #region EventArgsConnectionChanged
    public class EventArgsConnectionChanged : EventArgsNetworkAdapter
    {
        private WirelessAccessPointInfo m_AccessPointInfo;

        /// <summary>
        /// Public constructor; the access point info is stored as passed and returned unchanged by
        /// AccessPointInfo.
        /// </summary>
        public EventArgsConnectionChanged(Guid _Id, string _Name, WirelessAccessPointInfo _WirelessAccessPointInfo) : 
            base(_Id, _Name)
        {
            m_AccessPointInfo = _WirelessAccessPointInfo;
        }

        public WirelessAccessPointInfo AccessPointInfo
        {
            get
            {
                return m_AccessPointInfo;
            }
        }
    }
    #endregion EventArgsConnectionChanged

    #region EventArgsConnectStatusChange
    public class EventArgsConnectStatusChange : EventArgsNetworkAdapter
    {
        private WirelessConnectStatus m_WirelessConnectStatus;

        /// <summary>
        /// Public constructor; the connect status is captured once and never updated after
        /// construction.
        /// </summary>
        public EventArgsConnectStatusChange(Guid _Id, string _Name, WirelessConnectStatus _WirelessConnectStatus) : 
            base(_Id, _Name)
        {
            m_WirelessConnectStatus = _WirelessConnectStatus;
        }

        public WirelessConnectStatus WirelessConnectStatus
        {
            get
            {
                return m_WirelessConnectStatus;
            }
        }
    }
    #endregion EventArgsConnectStatusChange

    #region EventArgsDisconnectStatusChange
    public class EventArgsDisconnectStatusChange : EventArgsNetworkAdapter
    {
        private WirelessDisconnectStatus m_WirelessDisconnectStatus;

        /// <summary>
        /// Public constructor; WirelessDisconnectStatus returns the value given here, mirroring the
        /// connect-status payload above.
        /// </summary>
        public EventArgsDisconnectStatusChange(Guid _Id, string _Name, WirelessDisconnectStatus _WirelessDisconnectStatus) : 
            base(_Id, _Name)
        {
            m_WirelessDisconnectStatus = _WirelessDisconnectStatus;
        }

        public WirelessDisconnectStatus WirelessDisconnectStatus
        {
            get
            {
                return m_WirelessDisconnectStatus;
            }
        }
    }
    #endregion EventArgsDisconnectStatusChange
}
