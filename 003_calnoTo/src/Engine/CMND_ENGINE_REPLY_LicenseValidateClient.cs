/*
 * Carries a client validation result code as a two-field Variant message of command id then code.
 * The enum constructor builds it for sending, and the byte-array constructor decodes it through
 * m_FromByteArray, which throws ArgumentException when field 0 is a different command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_LicenseValidateClient : ByteArrayBase
    {
        /// <summary>
        /// This Unknown default is replaced by either constructor, directly or via m_FromByteArray,
        /// before the object is usable.
        /// </summary>
        private enumClientValidationCodes m_ClientValidationCode = enumClientValidationCodes.Unknown;

        public CMND_ENGINE_REPLY_LicenseValidateClient(enumClientValidationCodes _ClientValidationCode)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateClient;
            m_ClientValidationCode = _ClientValidationCode;
        }
        public CMND_ENGINE_REPLY_LicenseValidateClient(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateClient;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public enumClientValidationCodes ClientValidationCode
        {
            get { return m_ClientValidationCode; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // Sent as uint; field 1 is read back through a uint cast, so the two methods must
            // agree on this type.
            v.ArrayAddField((uint)m_ClientValidationCode);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // Any uint is accepted by the enum cast, including values that are not
                // enumClientValidationCodes members.
                m_ClientValidationCode = (enumClientValidationCodes)((uint)v.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
