/*
 * Carries the reply to a max-image-size request: one unsigned 32-bit size tagged with the
 * max-image-size command id. ToByteArray writes id then size as two Variant fields, and
 * m_FromByteArray reads the size from index 1 after checking that field 0 equals this class's id,
 * throwing an ArgumentException on a mismatch. Only the size is written to or read from the byte
 * array.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet : ByteArrayBase
    {
        private enumPixelFormat	m_PixelFormat;
        private Int32	m_MaxImageWidth;
        private Int32	m_MaxImageHeight;
        private uint	m_MaxImageSize;

        #region [CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet (uint _MaxImageSize)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.MaxImageSizeGet;

            m_MaxImageSize = _MaxImageSize;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet (byte[] _Data)
		{
			// Must be set before m_FromByteArray runs, since the decode compares field 0 with it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.MaxImageSizeGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public uint MaxImageSize { get { return m_MaxImageSize; } }


        #region [CMND_CMN_IMAGE_SRC_MaxImageSizeGet] Base Class Overrides - ToByteArray(), m_FromByteArray()

        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // The size is boxed as uint, so m_FromByteArray must unbox it as uint; unboxing it as
            // int would throw.
            variant.ArrayAddField ((Object) m_MaxImageSize);

            return variant.ToByteArray();
        }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);
            
            // Field 0 is cast to Int32; only an exact match with the max-image-size id lets the
            // size be read.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                m_MaxImageSize = (uint) variant.GetField (1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
