/*
 * Carries the reply to a buffer-size-by-time request: a total data size as UInt64 and a total
 * image count as UInt32, tagged with the buffer-size-by-time command id. ToByteArray writes id,
 * size and count as three Variant fields, and m_FromByteArray reads them back by index once field
 * 0 is found to equal this class's id. Because the by-id reply uses the same layout, the id check
 * is the only thing that keeps the two from being decoded as each other; a mismatch throws an
 * ArgumentException.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime : ByteArrayBase
    {
        private UInt64	m_TotalDataSize;
        private UInt32	m_TotalImageCnt;

        #region [ CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime (UInt64 _TotalDataSize, UInt32 _TotalImageCnt)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.BufferSizeByTimeGet;

            m_TotalDataSize = _TotalDataSize;
            m_TotalImageCnt = _TotalImageCnt;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime (byte[] _Data)
		{
			// The id must be in place before m_FromByteArray compares field 0 of the input with
			// it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.BufferSizeByTimeGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public UInt64 TotalDataSize { get { return m_TotalDataSize; } }
        public UInt32 TotalImageCnt { get { return m_TotalImageCnt; } }


        #region [CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Types on the wire are UInt64 for the size and UInt32 for the count; m_FromByteArray
            // unboxes with those same types, so both methods must agree.
            variant.ArrayAddField ((Object) m_TotalDataSize);
            variant.ArrayAddField ((Object) this.m_TotalImageCnt);

            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Only an exact match with the by-time id lets decoding continue; any other id reaches
            // the throw below.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Index 1 holds the data size and index 2 the image count, following the append
                // order.
                m_TotalDataSize = (UInt64) variant.GetField (1);
                m_TotalImageCnt = (UInt32) variant.GetField (2);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
