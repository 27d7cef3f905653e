/*
 * Answers a discovery request with a node's identity and how to reach it, as message id 2: its
 * Guid, computer and display names, HTTP port, net.tcp address and port, discovery type, four-part
 * version, and details of one network adapter. The responder chooses the discovery type in the
 * constructor, sets the other values through properties, then calls ToByteArray, which always
 * writes all 24 fields. Decoding reads the first 12 fields every time and the adapter fields only
 * when the sender's version is at least 1.0.2, so a reply with a lower version decodes with the
 * adapter properties left at their defaults.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;
using System.Net;
using System.Net.NetworkInformation;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.DiscoveryMessages
{
    public class DiscoverResponseMsg : ByteArrayBase
    {
        // ID, these add to at least version 1.0.2
        private Guid m_Id = Guid.Empty;
        private string m_ComputerName = "";
        private string m_DisplayName = "";
        private int m_HttpPort = -1;
        private IPAddress m_NetTcpIPAddress = IPAddress.Parse("0.0.0.0");
        private int m_NetTcpPort = -1;
        private enumDiscoverType m_DiscoverType;
        /// <summary>
        /// The -1 defaults matter on decode: any negative major, minor or revision makes the reader
        /// treat the version as 0.0 and skip the adapter fields.
        /// </summary>
        private int m_VerMajor = -1;
        private int m_VerMinor = -1;
        private int m_VerRevision = -1;
        private int m_VerBuild = -1;

        //..add to version 1.0.2+
        // Network adapter background 
        NetworkAdapterType m_AdapterType;
        Guid m_AdapterId = Guid.Empty;
        string m_AdapterName = "";
        string m_AdapterDescription = "";
        PhysicalAddress m_AdapterMacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");
        IPAddress m_AdapterSubnetMask = IPAddress.Parse("0.0.0.0");
        string m_AdapterGateways = "";
        bool m_AdapterDhcpEnable = false;
        string m_AdapterDnsServers = "";
        bool m_AdapterDnsDhcpEnable = false;
        string m_AdapterWinServers = "";
        bool m_AdapterWinDhcpEnable = false;

        /// <summary>
        /// Sets only the discovery type; every other value keeps its default until assigned through
        /// the matching property before ToByteArray is called.
        /// </summary>
        public DiscoverResponseMsg(enumDiscoverType _DiscoverType)
        {
            m_ByteArrayId = 2;
            m_DiscoverType = _DiscoverType;
        }
        public DiscoverResponseMsg(Byte[] _Data)
        {
            m_ByteArrayId = 2;
            m_FromByteArray(_Data);
        }
        public enumDiscoverType DiscoverType
        {
            get { return m_DiscoverType; }
        }
        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public string ComputerName
        {
            get { return m_ComputerName; }
            set { m_ComputerName = value; }
        }
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }
        public int HttpPort
        {
            get { return m_HttpPort; }
            set { m_HttpPort = value; }
        }
        public IPAddress NetTcpIPAddress
        {
            get { return m_NetTcpIPAddress; }
            set { m_NetTcpIPAddress = value; }
        }
        public int NetTcpPort
        {
            get { return m_NetTcpPort; }
            set { m_NetTcpPort = value; }
        }
        public int VerMajor 
        { 
            get { return m_VerMajor; } 
            set { m_VerMajor = value; }
        }
        public int VerMinor 
        { 
            get { return m_VerMinor; } 
            set { m_VerMinor = value; }
        }
        public int VerRevision 
        { 
            get { return m_VerRevision; } 
            set { m_VerRevision = value; }
        }
        public int VerBuild 
        { 
            get { return m_VerBuild; } 
            set { m_VerBuild = value; }
        }
        public NetworkAdapterType AdapterType
        {
            get { return m_AdapterType; }
            set { m_AdapterType = value; }
        }
        public Guid AdapterId
        {
            get { return m_AdapterId; }
            set { m_AdapterId = value; }
        }
        public string AdapterName
        {
            get { return m_AdapterName; }
            set { m_AdapterName = value; }
        }
        public string AdapterDescription
        {
            get { return m_AdapterDescription; }
            set { m_AdapterDescription = value; }
        }
        public PhysicalAddress AdapterMacAddress
        {
            get { return m_AdapterMacAddress; }
            set { m_AdapterMacAddress = value; }
        }
        public IPAddress AdapterSubnetMask
        {
            get { return m_AdapterSubnetMask; }
            set { m_AdapterSubnetMask = value; }
        }
        public string AdapterGateways
        {
            get { return m_AdapterGateways; }
            set { m_AdapterGateways = value; }
        }
        public bool AdapterDhcpEnable
        {
            get { return m_AdapterDhcpEnable;    }
            set { m_AdapterDhcpEnable = value; }
        }
        public string AdapterDnsServers
        {
            get { return m_AdapterDnsServers;    }
            set { m_AdapterDnsServers = value; }
        }
        public bool AdapterDnsDhcpEnable
        {
            get { return m_AdapterDnsDhcpEnable;    }
            set { m_AdapterDnsDhcpEnable = value; }
        }
        public string AdapterWinServers
        {
            get { return m_AdapterWinServers;    }
            set { m_AdapterWinServers = value; }
        }
        public bool AdapterWinDhcpEnable
        {
            get { return m_AdapterWinDhcpEnable; }
            set { m_AdapterWinDhcpEnable = value; }
        }
        public override string ToString()
        {
            return string.Format("Discover Response Message: {0}", m_DiscoverType.ToString());
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            // Field layout, read back at the same indexes: 0 id, 1 Guid, 2 computer name, 3
            // display name, 4 HTTP port, 5 net.tcp address, 6 net.tcp port, 7 discovery type, 8 to
            // 11 major, minor, revision, build, then 12 to 23 the adapter type, Guid, name,
            // description, MAC, subnet mask, gateways, DHCP flag, DNS servers, DNS DHCP flag, WINS
            // servers and WINS DHCP flag.
            vAccessControl.ArrayAddField(m_ByteArrayId);
            vAccessControl.ArrayAddField(m_Id.ToString());
            vAccessControl.ArrayAddField(m_ComputerName);
            vAccessControl.ArrayAddField(m_DisplayName);
            vAccessControl.ArrayAddField(m_HttpPort);
            vAccessControl.ArrayAddField(m_NetTcpIPAddress.ToString());
            vAccessControl.ArrayAddField(m_NetTcpPort);
            vAccessControl.ArrayAddField((int)m_DiscoverType);
            vAccessControl.ArrayAddField(m_VerMajor);
            vAccessControl.ArrayAddField(m_VerMinor);
            vAccessControl.ArrayAddField(m_VerRevision);
            vAccessControl.ArrayAddField(m_VerBuild);
            vAccessControl.ArrayAddField((int)m_AdapterType);
            vAccessControl.ArrayAddField(m_AdapterId.ToString());
            vAccessControl.ArrayAddField(m_AdapterName);
            vAccessControl.ArrayAddField(m_AdapterDescription);
            // The MAC text has no separators and PhysicalAddress.Parse reads that form back; the
            // flags below go as True or False text for Convert.ToBoolean.
            vAccessControl.ArrayAddField(m_AdapterMacAddress.ToString());
            vAccessControl.ArrayAddField(m_AdapterSubnetMask.ToString());
            // Gateway, DNS and WINS server lists are passed through as single strings, with no
            // parsing here in either direction.
            vAccessControl.ArrayAddField(m_AdapterGateways);
            vAccessControl.ArrayAddField(m_AdapterDhcpEnable.ToString());
            vAccessControl.ArrayAddField(m_AdapterDnsServers);
            vAccessControl.ArrayAddField(m_AdapterDnsDhcpEnable.ToString());
            vAccessControl.ArrayAddField(m_AdapterWinServers);
            vAccessControl.ArrayAddField(m_AdapterWinDhcpEnable.ToString());

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);

            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                // Fields 1 to 11 are read for every version, so even a reply below 1.0.2 must
                // carry all of them.
                m_Id = new Guid((string)vAccessControl.GetField(1));
                m_ComputerName = (string)vAccessControl.GetField(2);
                m_DisplayName = (string)vAccessControl.GetField(3);
                // Ports and version parts travel as Variant integers rather than text, so they are
                // read with a direct int cast.
                m_HttpPort = (int)vAccessControl.GetField(4);
                m_NetTcpIPAddress = IPAddress.Parse((string)vAccessControl.GetField(5));
                m_NetTcpPort = (int)vAccessControl.GetField(6);
                // The discovery type is cast from its integer without checking that it names a
                // member.
                m_DiscoverType = (enumDiscoverType)(int)vAccessControl.GetField(7);

                m_VerMajor = (int)vAccessControl.GetField(8);
                m_VerMinor = (int)vAccessControl.GetField(9);
                m_VerRevision = (int)vAccessControl.GetField(10);
                m_VerBuild = (int)vAccessControl.GetField(11);

                // The guard is needed because the Version constructor throws
                // ArgumentOutOfRangeException on a negative component; 0.0 is used instead, which
                // always compares below 1.0.2.
                Version vExpectedVersion = (m_VerMajor < 0 || m_VerMinor < 0 || m_VerRevision < 0)
                    ? new Version(0, 0)
                    : new Version(m_VerMajor, m_VerMinor, m_VerRevision);
                // Example: version 1.0.1 compares below 1.0.2 and leaves fields 12 to 23 unread,
                // while 1.0.2 or 2.0.0 reads them. The build number is not part of this
                // comparison.
                Version vMinAdd = new Version(1, 0, 2);
                if (vExpectedVersion >= vMinAdd)
                {
                    // Indexes 12 to 23 must match the order ToByteArray writes; a Guid, MAC or
                    // address that fails to parse throws FormatException and aborts the whole
                    // decode.
                    m_AdapterType = (NetworkAdapterType)(int)vAccessControl.GetField(12);
                    m_AdapterId = new Guid((string)vAccessControl.GetField(13));
                    m_AdapterName = (string)vAccessControl.GetField(14);
                    m_AdapterDescription = (string)vAccessControl.GetField(15);
                    m_AdapterMacAddress = PhysicalAddress.Parse((string)vAccessControl.GetField(16));
                    m_AdapterSubnetMask = IPAddress.Parse((string)vAccessControl.GetField(17));
                    m_AdapterGateways = (string)vAccessControl.GetField(18);
                    m_AdapterDhcpEnable = Convert.ToBoolean((string)vAccessControl.GetField(19));
                    m_AdapterDnsServers = (string)vAccessControl.GetField(20);
                    m_AdapterDnsDhcpEnable = Convert.ToBoolean((string)vAccessControl.GetField(21));
                    m_AdapterWinServers = (string)vAccessControl.GetField(22);
                    m_AdapterWinDhcpEnable = Convert.ToBoolean((string)vAccessControl.GetField(23));
                }
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }   
    }
}
