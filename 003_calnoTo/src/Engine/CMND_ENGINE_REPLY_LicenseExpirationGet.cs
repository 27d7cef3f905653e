/*
 * Carries a license expiration time as a two-field Variant message: the DateTime constructor wraps
 * a value for sending, and ToByteArray writes the command id and then the time. The byte-array
 * constructor reads the same fields back in the same order through m_FromByteArray, which throws
 * ArgumentException when field 0 is a different command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.License;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_LicenseExpirationGet : ByteArrayBase
    {
        /// <summary>
        /// Both constructors overwrite this initial value, either directly or through
        /// m_FromByteArray, so a constructed object never shows it.
        /// </summary>
        private DateTime m_Datetime = DateTime.Now;

        public CMND_ENGINE_REPLY_LicenseExpirationGet(DateTime _Datetime)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseExpirationGet;
            m_Datetime = _Datetime;
        }
        public CMND_ENGINE_REPLY_LicenseExpirationGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.LicenseExpirationGet;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }
        public DateTime Expiration
        {
            get { return m_Datetime; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // The time travels as its tick count (100-nanosecond units since year 1), a single
            // long that m_FromByteArray reads back from field 1.
            v.ArrayAddField(m_Datetime.Ticks);

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // Only the ticks are rebuilt, so the DateTimeKind of the sent value is not carried
                // and the result has Kind Unspecified.
                m_Datetime = new DateTime((long)v.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
