/*
 * Carries one product key string as a two-field Variant request of command id then key. The
 * byte-array constructor decodes it through m_FromByteArray, which throws ArgumentException on a
 * different command id. It shares the command id of CMND_ENGINE_REPLY_LicenseValidateClient, so
 * the id check does not distinguish the request from the reply.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_LicenseValidateClient : ByteArrayBase
    {
        /// <summary>
        /// This "NA" default is overwritten by each constructor.
        /// </summary>
        private string m_ProductKey = "NA";

        public CMND_ENGINE_REQ_LicenseValidateClient(string _ProductKey)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateClient;
            m_ProductKey = _ProductKey;
        }
        public CMND_ENGINE_REQ_LicenseValidateClient(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateClient;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public string ProductKey
        {
            get { return m_ProductKey; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            v.ArrayAddField((string)m_ProductKey);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            // Only the command id is checked; the message contents are taken by position, with
            // field 1 read as the key.
            if (EventId == m_ByteArrayId)
            {
                m_ProductKey = (string)v.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
