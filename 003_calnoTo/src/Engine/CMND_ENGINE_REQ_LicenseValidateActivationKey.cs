/*
 * Carries a product key and an activation key as a three-field Variant request. ToByteArray writes
 * the command id, then the product key, then the activation key, and the byte-array constructor
 * reads them back by position through m_FromByteArray. m_FromByteArray throws ArgumentException if
 * field 0 holds another command id. This request uses the same command id as
 * CMND_ENGINE_REPLY_LicenseValidateActivationKey, so the id check alone does not tell the two
 * apart.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_LicenseValidateActivationKey : ByteArrayBase
    {
        /// <summary>
        /// These "NA" defaults are replaced by either constructor before the object is used.
        /// </summary>
        private string m_ProductKey = "NA";
        private string m_ActivationKey = "NA";

        public CMND_ENGINE_REQ_LicenseValidateActivationKey(string _ProductKey, string _ActivationKey)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateActivationKey;
            m_ProductKey = _ProductKey;
            m_ActivationKey = _ActivationKey;
        }
        public CMND_ENGINE_REQ_LicenseValidateActivationKey(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseValidateActivationKey;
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
        public string ActivationKey
        {
            get { return m_ActivationKey; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            v.ArrayAddField(m_ProductKey);
            // The activation key goes in field 2, after the product key in field 1.
            v.ArrayAddField(m_ActivationKey);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // Positions 1 and 2 must match the write order in ToByteArray, because a swap
                // would silently exchange the two keys rather than fail.
                m_ProductKey = (string)v.GetField(1);
                m_ActivationKey = (string)v.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
