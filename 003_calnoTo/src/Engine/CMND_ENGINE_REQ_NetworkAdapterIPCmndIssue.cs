/*
 * Carries only a Guid, as a two-field Variant request of command id then Guid text. The byte-array
 * constructor reads the Guid back through m_FromByteArray, which throws ArgumentException if field
 * 0 holds another command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue : ByteArrayBase
    {
        private Guid m_Id = Guid.Empty;

        public CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue(Guid _Id)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetworkAdapterIPCmndIssue;
            m_Id = _Id;
        }
        public CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetworkAdapterIPCmndIssue;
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
       

        public override string ToString()
        {
            return "Engine Cmnd Request: Network Adapter IP Command Add";
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // The Guid is sent as its string form, which the Guid string constructor parses back
            // in m_FromByteArray.
            v.ArrayAddField(m_Id.ToString());

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // The Guid string constructor throws FormatException if field 1 is not a valid
                // Guid string.
                m_Id = new Guid((string)v.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
