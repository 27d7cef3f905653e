/*
 * Carries a buffer-size-by-id request as a pair of Int64 image ids, begin and end, tagged with the
 * buffer-size-by-id command id. ToByteArray writes id, begin and end as three Variant fields, and
 * m_FromByteArray reads begin from index 1 and end from index 2 after checking that field 0 equals
 * this class's id. A mismatch throws an ArgumentException. Nothing here requires begin to be at
 * most end.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CommonImageSource
{
    public class CMND_CMN_IMAGE_SRC_REQ_BufferSizeById : ByteArrayBase
    {
        private Int64	m_BeginImageId;
        private Int64	m_EndImageId;

        #region [CMND_CMN_IMAGE_SRC_REQ_BufferSizeById] Constructors

        public CMND_CMN_IMAGE_SRC_REQ_BufferSizeById (Int64 _BeginImageId, Int64 _EndImageId)
        {
            m_ByteArrayId = (int)enumCommonImageSourceCommands.BufferSizeByIdGet;

            m_BeginImageId = _BeginImageId;
            m_EndImageId = _EndImageId;
        }
        public CMND_CMN_IMAGE_SRC_REQ_BufferSizeById (byte[] _Data)
		{
			// The id must be in place before m_FromByteArray compares field 0 with it.
			m_ByteArrayId = (int) enumCommonImageSourceCommands.BufferSizeByIdGet;

            m_FromByteArray (_Data);
		}
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int64 BeginImageId { get { return m_BeginImageId; } }
        public Int64 EndImageId { get { return m_EndImageId; } }


        #region [CMND_CMN_IMAGE_SRC_REQ_BufferSizeById] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Request: Get Buffer Size";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            // Order matters: begin must stay before end, since the reader takes index 1 as begin
            // and index 2 as end.
            variant.ArrayAddField ((Object) m_BeginImageId);
            variant.ArrayAddField ((Object) m_EndImageId);
            
            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Field 0 is unboxed as Int32 and must equal the buffer-size-by-id id; anything else
            // is rejected below.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Both ids are unboxed as Int64, matching the types written by ToByteArray.
                m_BeginImageId = (Int64) variant.GetField (1);
                m_EndImageId = (Int64) variant.GetField (2);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
