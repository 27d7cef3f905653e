/*
 * Carries the reply to a max-height request: one Int32 height tagged with the max-height command
 * id. ToByteArray writes two Variant fields, id then height, and m_FromByteArray reads the height
 * from index 1 only when field 0 matches this class's id, otherwise it throws an
 * ArgumentException. The id check is what keeps a max-width reply, which has the same layout, from
 * being read as a height.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet : ByteArrayBase
    {
        private Int32 m_MaxImageHeight;

        #region [ CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet (Int32 _MaxImageHeight)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.MaxHeightGet;

            m_MaxImageHeight = _MaxImageHeight;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet (byte[] _Data)
		{
			// The byte-array constructor sets the id before decoding, because m_FromByteArray
			// compares the incoming field 0 with it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.MaxHeightGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int32 MaxImageHeight { get { return m_MaxImageHeight; } }


        #region [CMND_CMN_IMAGE_SRC_MaxHeightGet] Base Class Overrides - ToByteArray(), m_FromByteArray()

        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Written as Int32, matching the Int32 unboxing in m_FromByteArray.
            variant.ArrayAddField ((Object) m_MaxImageHeight);

            return variant.ToByteArray();
        }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);
            
            // Example: bytes from a max-width reply hold the max-width id here, fail the
            // comparison and reach the throw, even though field 1 is also an Int32.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                m_MaxImageHeight = (Int32) variant.GetField (1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
