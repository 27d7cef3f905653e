/*
 * Carries one product key string as a two-field Variant request of command id then key. The
 * byte-array constructor reads it back through m_FromByteArray and throws ArgumentException when
 * field 0 holds another command id. The reply class for this command uses the same id, so the id
 * check does not tell the two apart.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_LicenseValidateProductKey : ByteArrayBase
    {
        /// <summary>
        /// This "NA" default never survives construction: one constructor assigns the argument, and
        /// the other assigns field 1 or throws.
        /// </summary>
        private string m_ProductKey = "NA";

        public CMND_ENGINE_REQ_LicenseValidateProductKey(string _ProductKey)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateProductKey;
            m_ProductKey = _ProductKey;
        }
        public CMND_ENGINE_REQ_LicenseValidateProductKey(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateProductKey;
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
            v.ArrayAddField(m_ProductKey);
          
            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // Field 1 is cast to string, matching the single string written by ToByteArray.
                m_ProductKey = (string)v.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
