/*
 * Defines two discovery messages for changing a camera's network settings: DiscoverIPCmndAddMsg
 * with id 3 carries an IP command, and DiscoverIPCmndIssueMsg with id 4 carries none. Both start
 * with the target adapter's Guid and MAC address. Every value except the ids and the command code
 * travels as a string, so Guids, addresses and flags are turned into text on write and parsed back
 * on read, and any unparsable field makes decoding throw. Each byte-array constructor sets the id
 * before decoding because the check compares field 0 with it.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;
using System.Net;
using System.Net.NetworkInformation;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.DiscoveryMessages
{
    public class DiscoverIPCmndAddMsg : ByteArrayBase
    {
        // Local command to be placed in queue
        IPCommand m_IPCommand;
        // Current adapter, to verify it is the correct camera 
        // upon recievving this command
        Guid m_AdapterId = Guid.Empty;
        PhysicalAddress m_AdapterMacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");

        public DiscoverIPCmndAddMsg(Guid _Id, PhysicalAddress _MacAddress, IPCommand _IPCommand)
        {
            m_ByteArrayId = 3;
            m_AdapterId = _Id;
            m_AdapterMacAddress = _MacAddress;
            m_IPCommand = _IPCommand;
        }
        public DiscoverIPCmndAddMsg(Byte[] _Data)
        {
            m_ByteArrayId = 3;
            m_FromByteArray(_Data);
        }

        public Guid AdapterId { get { return m_AdapterId; } }
        public PhysicalAddress AdapterMacAddress { get { return m_AdapterMacAddress; } }
        public IPCommand IPCommand { get { return m_IPCommand; } }

        public override string ToString()
        {
            return string.Format("Discover IP command add Message");
        }
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            // Field layout: 0 id, 1 adapter Guid, 2 MAC, 3 to 12 the IPCommand's name, adapter
            // Guid, IP DHCP flag, IP address, subnet, gateway, DNS DHCP flag, DNS server, WINS
            // DHCP flag and WINS server, and 13 the command code; m_FromByteArray reads the same
            // indexes.
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_AdapterId.ToString());
            // PhysicalAddress.ToString writes the twelve hex digits without separators, a form
            // PhysicalAddress.Parse reads back on decode.
            vMessage.ArrayAddField(m_AdapterMacAddress.ToString());
            // Local command
            vMessage.ArrayAddField(m_IPCommand.AdapterName);
            vMessage.ArrayAddField(m_IPCommand.AdapterId.ToString());
            // Flags go as bool.ToString text, True or False, which Convert.ToBoolean reads back at
            // indexes 5, 9 and 11.
            vMessage.ArrayAddField(m_IPCommand.IPDhcpEnable.ToString());
            // Each address must be set, since ToString is called on it; IPAddress.ToString gives
            // text that IPAddress.Parse accepts on decode.
            vMessage.ArrayAddField(m_IPCommand.IPAddress.ToString());
            vMessage.ArrayAddField(m_IPCommand.Subnet.ToString());
            vMessage.ArrayAddField(m_IPCommand.Gateway.ToString());
            vMessage.ArrayAddField(m_IPCommand.DnsDhcpEnable.ToString());
            vMessage.ArrayAddField(m_IPCommand.DnsServer.ToString());
            vMessage.ArrayAddField(m_IPCommand.WinDhcpEnable.ToString());
            vMessage.ArrayAddField(m_IPCommand.WinServer.ToString());
            vMessage.ArrayAddField((int)m_IPCommand.Command);
            
            return vMessage.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);

            int nId = (int)vMessage.GetField(0);
            if (nId == m_ByteArrayId)
            {
                m_AdapterId = new Guid((string)vMessage.GetField(1));
                m_AdapterMacAddress = PhysicalAddress.Parse((string)vMessage.GetField(2));
                // Local Command
                m_IPCommand = new IPCommand();
                m_IPCommand.AdapterName = (string)vMessage.GetField(3);
                m_IPCommand.AdapterId = new Guid((string)vMessage.GetField(4));
                m_IPCommand.IPDhcpEnable = Convert.ToBoolean((string)vMessage.GetField(5));
                m_IPCommand.IPAddress = IPAddress.Parse((string)vMessage.GetField(6));
                m_IPCommand.Subnet = IPAddress.Parse((string)vMessage.GetField(7));
                m_IPCommand.Gateway = IPAddress.Parse((string)vMessage.GetField(8));
                m_IPCommand.DnsDhcpEnable = Convert.ToBoolean((string)vMessage.GetField(9));
                m_IPCommand.DnsServer = IPAddress.Parse((string)vMessage.GetField(10));
                m_IPCommand.WinDhcpEnable = Convert.ToBoolean((string)vMessage.GetField(11));
                m_IPCommand.WinServer = IPAddress.Parse((string)vMessage.GetField(12));
                // The command code is cast straight to enumIPCommands with no check that it names
                // a member.
                m_IPCommand.Command = (enumIPCommands)(int)vMessage.GetField(13);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
    public class DiscoverIPCmndIssueMsg : ByteArrayBase
    {

        // Current adapter, to verify it is the correct camera 
        // upon recievving this command
        Guid m_AdapterId = Guid.Empty;
        PhysicalAddress m_AdapterMacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");

        public DiscoverIPCmndIssueMsg(Guid _Id, PhysicalAddress _MacAddress)
        {
            m_ByteArrayId = 4;
            m_AdapterId = _Id;
            m_AdapterMacAddress = _MacAddress;
        }
        public DiscoverIPCmndIssueMsg(Byte[] _Data)
        {
            m_ByteArrayId = 4;
            m_FromByteArray(_Data);
        }

        public Guid AdapterId { get { return m_AdapterId; } }
        public PhysicalAddress AdapterMacAddress { get { return m_AdapterMacAddress; } }

        public override string ToString()
        {
            return string.Format("Discover IP command add Message");
        }
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            // Only three fields: id 4, adapter Guid and MAC; this message carries no command
            // settings.
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_AdapterId.ToString());
            vMessage.ArrayAddField(m_AdapterMacAddress.ToString());
            return vMessage.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);

            int nId = (int)vMessage.GetField(0);
            if (nId == m_ByteArrayId)
            {
                m_AdapterId = new Guid((string)vMessage.GetField(1));
                // A malformed Guid throws FormatException, and so does a MAC string that
                // PhysicalAddress.Parse cannot read.
                m_AdapterMacAddress = PhysicalAddress.Parse((string)vMessage.GetField(2));
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

}
