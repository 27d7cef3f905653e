/*
 * Carries an image-id-for-time request: an Int64 time and an Int64 previous image id, tagged with
 * the image-id-for-time command id. ToByteArray writes three Variant fields, id, time and previous
 * image id, and m_FromByteArray reads them back by index once field 0 matches this class's id,
 * throwing an ArgumentException otherwise. The matching reply class uses the same command id, so
 * the field count and types are what separate a request from a reply.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime : ByteArrayBase
    {
        private Int64		m_Time;
        private Int64		m_PrevImageId;

        #region [CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime] Constructors

        public CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime (Int64 _Time, Int64 _PrevImageId)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.ImageIdForTimeGet;

            m_Time = _Time;
            m_PrevImageId = _PrevImageId;
        }
        public CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime (byte[] _Data)
		{
			// The id must be set before m_FromByteArray compares field 0 with it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.ImageIdForTimeGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int64 Time { get { return m_Time; } }
        public Int64 PrevImageId { get { return m_PrevImageId; } }


        #region [CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size By Time";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Time goes before the previous image id; the reader takes index 1 as time and index 2
            // as the previous id.
            variant.ArrayAddField ((Object) m_Time);
            variant.ArrayAddField ((Object) m_PrevImageId);
            
            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Field 0 must be the Int32 image-id-for-time id for decoding to go on.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Both values are unboxed as Int64, matching what ToByteArray writes.
                m_Time = (Int64) variant.GetField (1);
                m_PrevImageId = (Int64) variant.GetField (2);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
