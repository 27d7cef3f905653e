/*
 * Carries a hardware key string as a two-field Variant message. ToByteArray writes the command id
 * and then the key, and the byte-array constructor reads them back in that order through
 * m_FromByteArray, which throws ArgumentException when the first field is a different command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_LicenseHardwareKeyGet : ByteArrayBase
    {
        private string m_HardwareKey;

        public CMND_ENGINE_REPLY_LicenseHardwareKeyGet(string _HardwareKey)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseHardwareKeyGet;
            m_HardwareKey = _HardwareKey;
        }
        public CMND_ENGINE_REPLY_LicenseHardwareKeyGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseHardwareKeyGet;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public string HardwareKey
        {
            get { return m_HardwareKey; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            v.ArrayAddField(m_HardwareKey);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            // Field 0 must equal the id that the constructor set just before this call, so a
            // buffer from another command is rejected rather than misread as a key.
            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                m_HardwareKey = (string)v.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
