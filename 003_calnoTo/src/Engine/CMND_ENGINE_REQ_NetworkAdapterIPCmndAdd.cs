/*
 * Carries an IPCommand for a network adapter, tagged with a separate Guid, as a thirteen-field
 * Variant request. ToByteArray flattens the command into fields: Guids, booleans and IP addresses
 * as their ToString text, and the command kind as an int. The byte-array constructor calls
 * m_FromByteArray, which builds a fresh IPCommand and parses each field back by position, so both
 * methods must keep the same field order and types.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd : ByteArrayBase
    {
        private IPCommand m_IPCommand;
        /// <summary>
        /// This identifier belongs to the message and is sent in field 1, separately from the
        /// IPCommand's own AdapterId in field 3.
        /// </summary>
        private Guid m_Id = Guid.Empty;

        public CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd(Guid _Id, IPCommand _IPCommand)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetworkAdapterIPCmndAdd;
            m_Id = _Id;
            m_IPCommand = _IPCommand;
        }
        public CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetworkAdapterIPCmndAdd;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }
        public IPCommand IPCommand
        {
            get { return m_IPCommand; }
        }

        public override string ToString()
        {
            return "Engine Cmnd Request: Network Adapter IP Command Add";
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_IPCommand.AdapterName);
            v.ArrayAddField(m_IPCommand.AdapterId.ToString());
            // Each DHCP flag is sent as "True" or "False" text, which Convert.ToBoolean turns back
            // into a bool.
            v.ArrayAddField(m_IPCommand.IPDhcpEnable.ToString());
            // Each address is sent as its text form and rebuilt with IPAddress.Parse, which throws
            // FormatException when the text is not a valid address.
            v.ArrayAddField(m_IPCommand.IPAddress.ToString());
            v.ArrayAddField(m_IPCommand.Subnet.ToString());
            v.ArrayAddField(m_IPCommand.Gateway.ToString());
            v.ArrayAddField(m_IPCommand.DnsDhcpEnable.ToString());
            v.ArrayAddField(m_IPCommand.DnsServer.ToString());
            v.ArrayAddField(m_IPCommand.WinDhcpEnable.ToString());
            v.ArrayAddField(m_IPCommand.WinServer.ToString());
            // The command kind is sent as an int and read back through an int cast, so the enum
            // keeps its numeric value.
            v.ArrayAddField((int)m_IPCommand.Command);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // The IPCommand is created here because the byte-array constructor leaves
                // m_IPCommand unset before calling this method.
                m_IPCommand = new IPCommand();
                
                // Field 1 is the message Guid and field 3 the adapter Guid, and both were written
                // with Guid.ToString.
                m_Id = new Guid((string)v.GetField(1));
                m_IPCommand.AdapterName = (string)v.GetField(2);
                m_IPCommand.AdapterId = new Guid((string)v.GetField(3));
                m_IPCommand.IPDhcpEnable = Convert.ToBoolean((string)v.GetField(4));
                m_IPCommand.IPAddress = System.Net.IPAddress.Parse((string)v.GetField(5));
                m_IPCommand.Subnet = System.Net.IPAddress.Parse((string)v.GetField(6));
                m_IPCommand.Gateway = System.Net.IPAddress.Parse((string)v.GetField(7));
                m_IPCommand.DnsDhcpEnable = Convert.ToBoolean((string)v.GetField(8));
                m_IPCommand.DnsServer = System.Net.IPAddress.Parse((string)v.GetField(9));
                m_IPCommand.WinDhcpEnable = Convert.ToBoolean((string)v.GetField(10));
                m_IPCommand.WinServer = System.Net.IPAddress.Parse((string)v.GetField(11));
                // The enum cast does not check that the int names an enumIPCommands member.
                m_IPCommand.Command = (enumIPCommands)((int)v.GetField(12));              
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
