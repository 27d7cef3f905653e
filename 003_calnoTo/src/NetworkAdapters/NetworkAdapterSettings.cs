/*
 * Plain data holders for network adapter and wireless state, with no validation: setters store
 * whatever they are given. NetworkAdapterSettings carries address, mask, gateway, DNS and WINS
 * values together with DHCP flags, and NetworkAdapterInfo adds identity fields on top of it.
 * WirelessAccessPointInfo holds scan results and derives a security label and a channel-change
 * flag from its other properties. WirelessProfileInfo describes a saved profile, and its temporary
 * subclass adds a key and a non-broadcast flag.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ComponentModel;


namespace _calnoTo.NetworkAdapters
{
	public class NetworkAdapterSettings
	{
		private System.Guid m_Id;

		private bool m_DhcpEnable;

		private IPAddress m_IPAddress;
		private IPAddress m_SubnetMask;
		/// <summary>
		/// Gateways, DNS servers and WINS servers are each kept as one string; nothing here splits
		/// or checks their format.
		/// </summary>
		private string m_Gateways;
		private OperationalStatus m_OperationalStatus;

		private string m_DnsServers;
		private bool m_DnsDhcpEnable;

		private string m_WinServers;
		private bool m_WinDhcpEnable;

		public NetworkAdapterSettings()
		{
			m_Id = System.Guid.Empty;
			m_IPAddress = IPAddress.Parse("0.0.0.0");
			m_SubnetMask = IPAddress.Parse("0.0.0.0");
			m_Gateways = "";
			m_OperationalStatus = OperationalStatus.Unknown;
			m_DnsServers = "";
			m_WinServers = "";
		}
		/// <summary>
		/// Stores every argument as given, including null addresses or strings.
		/// </summary>
		public NetworkAdapterSettings(
			System.Guid _Id,
			IPAddress _IPAddress,
			IPAddress _SubnetMask,
			string _Gateways,
			bool _DhcpEnable,
			OperationalStatus _OperationalStatus,
			string _DnsServers,
			bool _DnsDhcpEnable,
			string _WinServers,
			bool _WinDhcpEnable
			)
		{
			m_Id = _Id;
			m_IPAddress = _IPAddress;
			m_SubnetMask = _SubnetMask;
			m_Gateways = _Gateways;
			m_DhcpEnable = _DhcpEnable;
			m_OperationalStatus = _OperationalStatus;
			m_DnsServers = _DnsServers;
			m_DnsDhcpEnable = _DnsDhcpEnable;
			m_WinServers = _WinServers;
			m_WinDhcpEnable = _WinDhcpEnable;
		}
		public System.Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}
		public bool DhcpEnable
		{
			get { return m_DhcpEnable; }
			set { m_DhcpEnable = value; }
		}
		public IPAddress IPAddress
		{
			get { return m_IPAddress; }
			set { m_IPAddress = value; }
		}
		public IPAddress SubnetMask
		{
			get { return m_SubnetMask; }
			set { m_SubnetMask = value; }
		}
		public string Gateways
		{
			get { return m_Gateways; }
			set { m_Gateways = value; }
		}
		public OperationalStatus OperationalStatus
		{
			get { return m_OperationalStatus; }
			set { m_OperationalStatus = value; }
		}
		public string DnsServers
		{
			get { return m_DnsServers; }
			set { m_DnsServers = value; }
		}
		public bool DnsDhcpEnable
		{
			get { return m_DnsDhcpEnable; }
			set { m_DnsDhcpEnable = value; }
		}
		public string WinServers
		{
			get { return m_WinServers; }
			set { m_WinServers = value; }
		}
		public bool WinDhcpEnable
		{
			get { return m_WinDhcpEnable; }
			set { m_WinDhcpEnable = value; }
		}
	}

	public class NetworkAdapterInfo : NetworkAdapterSettings
	{
		private NetworkAdapterType m_Type;
		private string m_Name;
		private string m_Description;
		private PhysicalAddress m_MacAddress;
		private bool m_ChangeIPSettings;  // working variable only

		/// <summary>
		/// The base constructor runs first and supplies the zeroed addresses. ChangeIPSettings then
		/// defaults to true.
		/// </summary>
		public NetworkAdapterInfo()
			: base()
		{
			m_Name = "Network Adapter";
			m_Description = "Not Available";
			// Parses to a six-byte address with every byte zero.
			m_MacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");
			m_ChangeIPSettings = true;
		}
		public NetworkAdapterType Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}
		public PhysicalAddress MacAddress
		{
			get { return m_MacAddress; }
			set { m_MacAddress = value; }
		}
		public bool ChangeIPSettings
		{
			get { return m_ChangeIPSettings; }
			set { m_ChangeIPSettings = value; }
		}
	}

	public class WirelessAccessPointInfo
	{
		private string m_SSID;
		private uint m_Channel;
		private uint m_SignalQuality;
		private PhysicalAddress m_MacAddress;
		private bool m_IsConnected;
		private WirelessConnectionType m_ConnectionType;
		private WirelessAuthentication m_Authentication;
		private WirelessEncryption m_Encryption;
		private bool m_SecurityEnabled;
		private int m_RSSI;

		private string m_ProfileName;
		private bool m_HasProfile;
		private bool m_IsHidden;
		private DateTime m_UpdateTime;
		private bool m_ChannelChangeAllow;

		/// <summary>
		/// Encryption, RSSI, security and the profile flags stay at their default values, and
		/// UpdateTime records the local time at construction.
		/// </summary>
		public WirelessAccessPointInfo()
		{
			m_SSID = "NA";
			m_Channel = 0;
			m_SignalQuality = 0;
			m_MacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");
			m_IsConnected = false;
			m_ConnectionType = WirelessConnectionType.ESS;
			m_Authentication = WirelessAuthentication.open;
			m_ProfileName = "";
			m_UpdateTime = System.DateTime.Now;
		}
		public string SSID
		{
			get { return m_SSID; }
			set { m_SSID = value; }
		}
		public uint Channel
		{
			get { return m_Channel; }
			set { m_Channel = value; }
		}
		public uint SignalQuality
		{
			get { return m_SignalQuality; }
			set { m_SignalQuality = value; }
		}
		public PhysicalAddress MacAddress
		{
			get { return m_MacAddress; }
			set { m_MacAddress = value; }
		}
		public bool IsConnected
		{
			get { return m_IsConnected; }
			set { m_IsConnected = value; }
		}
		public bool SecurityEnabled
		{
			get { return m_SecurityEnabled; }
			set { m_SecurityEnabled = value; }
		}
		/// <summary>
		/// Open authentication is reported as "WEP" when the encryption is any of the three WEP
		/// values, and as open otherwise. For example, open with WEP104 gives "WEP". Authentication
		/// values not listed give "Other".
		/// </summary>
		public string Security
		{
			get
			{
				string theSecurity = "";
				switch (m_Authentication)
				{
					case WirelessAuthentication.open:
						if ((m_Encryption == WirelessEncryption.WEP) || (m_Encryption == WirelessEncryption.WEP104) || (m_Encryption == WirelessEncryption.WEP40))
						{
							theSecurity = "WEP";
						}
						else
						{
							theSecurity = "No Authenication (Open)";
						}
						break;
					case WirelessAuthentication.shared:
						theSecurity = "Shared";
						break;
					case WirelessAuthentication.WPA_NONE:
						theSecurity = "WPA-None";
						break;
					case WirelessAuthentication.WPAPSK:
						theSecurity = "WPA-Personal";
						break;
					case WirelessAuthentication.WPA:
						theSecurity = "WPA-Enterprise";
						break;
					case WirelessAuthentication.WPA2PSK:
						theSecurity = "WPA2-Personal";
						break;
					case WirelessAuthentication.WPA2:
						theSecurity = "WPA2-Enterprise";
						break;
					default:
						theSecurity = "Other";
						break;
				}
				return theSecurity;
			}
		}
		public WirelessConnectionType ConnectionType
		{
			get { return m_ConnectionType; }
			set { m_ConnectionType = value; }
		}
		public WirelessAuthentication Authentication
		{
			get { return m_Authentication; }
			set { m_Authentication = value; }
		}
		public WirelessEncryption Encryption
		{
			get { return m_Encryption; }
			set { m_Encryption = value; }
		}
		public int RSSI
		{
			get { return m_RSSI; }
			set { m_RSSI = value; }
		}
		public string ProfileName
		{
			get { return m_ProfileName; }
			set { m_ProfileName = value; }
		}
		public DateTime UpdateTime
		{
			get { return m_UpdateTime; }
			set { m_UpdateTime = value; }
		}
		public bool IsAccessPointVELVALIX
		{
			get
			{
				bool IsVELVALIX = false;
				// Upper-casing the SSID makes the match case-insensitive, so a lowercase marker in
				// the SSID still matches. A null SSID set through the setter makes this call throw
				// NullReferenceException.
				IsVELVALIX = m_SSID.ToUpper().Contains("VELVALIX");
				return IsVELVALIX;
			}
		}
		public bool IsChannelChangeable
		{
			get
			{
				bool Changeable = false;
				// All three conditions must hold: changes are allowed, the SSID matches the
				// marker, and the access point is connected.
				if ((ChannelChangeAllow == true) && (IsAccessPointVELVALIX == true) && (IsConnected == true))
				{
					Changeable = true;
				}
				return Changeable;
			}
		}
		public bool HasProfile
		{
			get { return m_HasProfile; }
			set { m_HasProfile = value; }
		}
		public bool IsHidden
		{
			get { return m_IsHidden; }
			set { m_IsHidden = value; }
		}
		public bool ChannelChangeAllow
		{
			get { return m_ChannelChangeAllow; }
			set { m_ChannelChangeAllow = value; }
		}
	}

	public class WirelessProfileInfo
	{
		private string m_ProfileName;
		private string m_SSID;
		private WirelessConnectionType m_ConnectionType;
		private WirelessConnectionMode m_ConnectionMode;
		private WirelessAuthentication m_Authentication;
		private WirelessEncryption m_Encryption;

		/// <summary>
		/// Leaves every field at its default: the strings are null and the enums hold their zero
		/// value.
		/// </summary>
		public WirelessProfileInfo()
		{

		}
		public string ProfileName
		{
			get { return m_ProfileName; }
			set { m_ProfileName = value; }
		}
		public string SSID
		{
			get { return m_SSID; }
			set { m_SSID = value; }
		}
		public WirelessConnectionType ConnectionType
		{
			get { return m_ConnectionType; }
			set { m_ConnectionType = value; }
		}
		public WirelessConnectionMode ConnectionMode
		{
			get { return m_ConnectionMode; }
			set { m_ConnectionMode = value; }
		}
		public WirelessAuthentication Authentication
		{
			get { return m_Authentication; }
			set { m_Authentication = value; }
		}
		public WirelessEncryption Encryption
		{
			get { return m_Encryption; }
			set { m_Encryption = value; }
		}
		public string Security
		{
			get
			{
				string theSecurity = "";
				// This switch has no default branch, so authentication values not listed, such as
				// WPA_NONE, produce an empty string instead of "Other".
				switch (m_Authentication)
				{
					case WirelessAuthentication.open:
						theSecurity = "No Authenication (Open)";
						break;
					case WirelessAuthentication.shared:
						theSecurity = "Shared";
						break;
					case WirelessAuthentication.WPAPSK:
						theSecurity = "WPA-Personal";
						break;
					case WirelessAuthentication.WPA:
						theSecurity = "WPA-Enterprise";
						break;
					case WirelessAuthentication.WPA2PSK:
						theSecurity = "WPA2-Personal";
						break;
					case WirelessAuthentication.WPA2:
						theSecurity = "WPA2-Enterprise";
						break;
				}
				return theSecurity;
			}
		}
	}

	public class TemporaryWirelessProfileInfo : WirelessProfileInfo
	{
		private string m_SecurityKey;
		private bool m_NonBroadcast;

		/// <summary>
		/// The base constructor runs first. The key defaults to "NA" and NonBroadcast stays false.
		/// </summary>
		public TemporaryWirelessProfileInfo()
		{
			m_SecurityKey = "NA";
		}
		public string SecurityKey
		{
			get { return m_SecurityKey; }
			set { m_SecurityKey = value; }
		}
		public bool NonBroadcast
		{
			get { return m_NonBroadcast; }
			set { m_NonBroadcast = value; }
		}
	}
}
