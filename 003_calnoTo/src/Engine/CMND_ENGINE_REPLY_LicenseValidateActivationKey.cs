/*
 * Carries an activation code result as a two-field Variant message of command id then code. The
 * enum constructor builds a reply for sending, and the byte-array constructor decodes one through
 * m_FromByteArray, which throws ArgumentException if field 0 holds another command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_LicenseValidateActivationKey : ByteArrayBase
    {
        /// <summary>
        /// Every constructor replaces this Unknown default: one assigns directly, and the other
        /// assigns in m_FromByteArray or throws.
        /// </summary>
        private enumActivationCodes m_ActivationCode = enumActivationCodes.Unknown;

        public CMND_ENGINE_REPLY_LicenseValidateActivationKey(enumActivationCodes _ActivationCode)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateActivationKey;
            m_ActivationCode = _ActivationCode;
        }
        public CMND_ENGINE_REPLY_LicenseValidateActivationKey(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateActivationKey;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public enumActivationCodes ActivationCode
        {
            get { return m_ActivationCode; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // Written as uint; m_FromByteArray unboxes field 1 as uint before the enum cast, so
            // changing the type here requires the same change there.
            v.ArrayAddField((uint)m_ActivationCode);
                 
            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // The cast does not check that the number names an enumActivationCodes member, so
                // unknown values pass through unchanged.
                m_ActivationCode = (enumActivationCodes)((uint)v.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
