/*
 * Carries the reply to an image-id-for-time request: a single Int64 image id tagged with the
 * image-id-for-time command id. ToByteArray writes the id as field 0 and the image id as field 1,
 * and m_FromByteArray reads field 1 only after field 0 matches this class's id, throwing an
 * ArgumentException otherwise. The request class uses the same command id, so the field types are
 * what tell a request and a reply apart.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime : ByteArrayBase
    {
        private Int64 m_ImageId;

        #region [ CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime] Constructors

        public CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime(Int64 _ImageId)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.ImageIdForTimeGet;

            m_ImageId = _ImageId;
        }
        public CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime(byte[] _Data)
        {
            // Set before decoding so that m_FromByteArray has the expected id to compare with.
            m_ByteArrayId = (int)enumCommonImageSourceCommands.ImageIdForTimeGet;

            m_FromByteArray(_Data);
        }
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int64 ImageId { get { return m_ImageId; } }


        #region [CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // The image id goes out as an Int64 and is unboxed as Int64 on the way back.
            variant.ArrayAddField ((Object) m_ImageId);

            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Field 0 must be the Int32 command id; a byte array that starts with another type
            // throws on this cast before the id check runs.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                m_ImageId = (Int64) variant.GetField (1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
