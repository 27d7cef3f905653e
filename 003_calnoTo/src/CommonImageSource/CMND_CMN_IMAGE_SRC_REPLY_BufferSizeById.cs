/*
 * Carries the reply to a buffer-size-by-id request: a total data size as UInt64 and a total image
 * count as UInt32, tagged with the buffer-size-by-id command id. ToByteArray writes three Variant
 * fields, id first, and m_FromByteArray reads them back by index after checking that field 0
 * matches this class's id. A mismatch throws an ArgumentException, so the bytes of a different
 * command, or of the by-time variant whose layout is the same, are rejected. The same id is used
 * by the matching request class.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById : ByteArrayBase
    {
        private UInt64	m_TotalDataSize;
        private UInt32	m_TotalImageCnt;

        #region [CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById (UInt64 _TotalDataSize, UInt32 _TotalImageCnt)
        {
            // Both constructors set the id; the byte-array constructor needs it before
            // m_FromByteArray runs its comparison.
            m_ByteArrayId = (int)enumCommonImageSourceCommands.BufferSizeByIdGet;

            m_TotalDataSize = _TotalDataSize;
            m_TotalImageCnt = _TotalImageCnt;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById (byte[] _Data)
		{
			m_ByteArrayId = (int) enumCommonImageSourceCommands.BufferSizeByIdGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public UInt64 TotalDataSize { get { return m_TotalDataSize; } }
        public UInt32 TotalImageCnt { get { return m_TotalImageCnt; } }


        #region [CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // The size is written as UInt64 and the count as UInt32, and the reader unboxes them
            // with those exact types, so widening or narrowing either field must change both
            // methods.
            variant.ArrayAddField ((Object) m_TotalDataSize);
            variant.ArrayAddField ((Object) this.m_TotalImageCnt);

            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Example: bytes from the by-time reply carry the by-time id in field 0, fail this
            // comparison and reach the ArgumentException even though fields 1 and 2 have the same
            // types.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Index 1 is the data size and index 2 the image count, in the order ToByteArray
                // appends them.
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
