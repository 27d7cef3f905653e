/*
 * Carries the reply to a pixel type request: one pixel format value tagged with the pixel-type
 * command id. ToByteArray writes the id and then the format as a plain int; m_FromByteArray checks
 * field 0 against this class's id, throwing an ArgumentException on a mismatch, and converts field
 * 1 back into the enum. Sending the format as an int keeps the enum type itself out of the
 * Variant.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet : ByteArrayBase
    {
        private enumPixelFormat m_PixelFormat;

        #region [ CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet(enumPixelFormat _PixelFormat)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.PixelTypeGet;

            m_PixelFormat = _PixelFormat;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet (byte[] _Data)
		{
			// Set before decoding, because m_FromByteArray compares the incoming field 0 with it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.PixelTypeGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public enumPixelFormat PixelFormat { get { return m_PixelFormat; } }


        #region [CMND_PixelTypeGet] Base Class Overrides - ToByteArray(), m_FromByteArray()

        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // The enum is cast to int before boxing, so field 1 holds an int, and the reader
            // unboxes it as int.
            variant.ArrayAddField ((Object) (int) m_PixelFormat);

            return variant.ToByteArray();
        }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);
            
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Any int converts to the enum, so a value with no named pixel format passes
                // through without an error.
                m_PixelFormat = (enumPixelFormat) (int) variant.GetField (1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
