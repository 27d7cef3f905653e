/*
 * Carries the reply to a max-width request: one Int32 width tagged with the max-width command id.
 * ToByteArray writes two Variant fields, id then width, and m_FromByteArray takes the width from
 * index 1 once field 0 matches this class's id, otherwise it throws an ArgumentException. The
 * max-height reply uses the same layout, so only the id separates the two.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet : ByteArrayBase
    {
        private Int32 m_MaxImageWidth;

        #region [CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet (Int32 _MaxImageWidth)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.MaxWidthGet;

            m_MaxImageWidth = _MaxImageWidth;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet (byte[] _Data)
		{
			// The byte-array constructor sets the id first so the comparison in m_FromByteArray
			// has a value to check against.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.MaxWidthGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int32 MaxImageWidth { get { return m_MaxImageWidth; } }


        #region [CMND_CMN_IMAGE_SRC_MaxWidthGet] Base Class Overrides - ToByteArray(), m_FromByteArray()

        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Sent as Int32 and unboxed as Int32 on the way back.
            variant.ArrayAddField ((Object) m_MaxImageWidth);

            return variant.ToByteArray();
        }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);
            
            // A different command id in field 0, such as the max-height id, ends in the
            // ArgumentException below.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                m_MaxImageWidth = (Int32) variant.GetField (1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
