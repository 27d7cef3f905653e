/*
 * Carries a buffer-size-by-time request as two Int64 times, begin and end, tagged with the
 * buffer-size-by-time command id. ToByteArray writes id, begin and end as three Variant fields,
 * and m_FromByteArray reads them back by index once field 0 matches this class's id, throwing an
 * ArgumentException otherwise. The by-id request has the same three-field layout, so the command
 * id is the only thing that tells the two apart when decoding. No ordering between begin and end
 * is enforced.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime : ByteArrayBase
    {
        private Int64	m_BeginImageTime;
        private Int64	m_EndImageTime;

        #region [ CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime] Constructors

        public CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime (Int64 _BeginImageTime, Int64 _EndImageTime)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.BufferSizeByTimeGet;

            m_BeginImageTime = _BeginImageTime;
            m_EndImageTime = _EndImageTime;
        }
        public CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime (byte[] _Data)
		{
			// Set before decoding so m_FromByteArray has the by-time id to compare with.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.BufferSizeByTimeGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int64 BeginImageTime { get { return m_BeginImageTime; } }
        public Int64 EndImageTime { get { return m_EndImageTime; } }


        #region [CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size By Time";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Begin is written before end; m_FromByteArray depends on that order.
            variant.ArrayAddField ((Object) m_BeginImageTime);
            variant.ArrayAddField ((Object) m_EndImageTime);
            
            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Example: bytes from a by-id request carry the by-id id in field 0, fail this
            // comparison and reach the throw, even though fields 1 and 2 are Int64 too.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Index 1 is the begin time and index 2 the end time, both unboxed as Int64.
                m_BeginImageTime = (Int64) variant.GetField (1);
                m_EndImageTime = (Int64) variant.GetField (2);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
