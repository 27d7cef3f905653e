/*
 * Carries a license type enum as a two-field Variant message. ToByteArray writes the command id
 * and then the value, and the byte-array constructor reads them back in that order through
 * m_FromByteArray.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_LicenseTypeGet : ByteArrayBase
    {
        private enumLicenseType m_Type;

        public CMND_ENGINE_REPLY_LicenseTypeGet(enumLicenseType _Type)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseTypeGet;
            m_Type = _Type;
        }
        public CMND_ENGINE_REPLY_LicenseTypeGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseTypeGet;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public enumLicenseType Type
        {
            get { return m_Type; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // The enum is sent as its uint value, and m_FromByteArray casts field 1 to uint before
            // converting, so both sides must keep that same type.
            v.ArrayAddField((uint)m_Type);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // The enum cast accepts any number, so a value with no matching enumLicenseType
                // member is stored as is.
                m_Type = (enumLicenseType)((uint)v.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
