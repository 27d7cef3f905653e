/*
 * Carries a single 64-bit size as a clip command reply and converts it to and from a byte array
 * through a Variant field list. Both constructors set the command id first; ToByteArray writes
 * that id as field 0 and the size as field 1. m_FromByteArray accepts a byte array only when its
 * field 0 equals this class's id, so bytes from a different command are rejected with an
 * ArgumentException instead of being misread.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_SizeGet : ByteArrayBase
    {
        private long m_Size;

        #region [CMND_CLIP_REPLY_SizeGet] Constructors

        public CMND_CLIP_REPLY_SizeGet(long _Size)
        {
            m_ByteArrayId = (int) enumClipCommands.SizeGet;

            m_Size = _Size;
        }
        public CMND_CLIP_REPLY_SizeGet (byte[] _Data)
        {
            // The id must be set before decoding, because m_FromByteArray compares the incoming
            // field 0 against it; without this line the check would compare against whatever value
            // the base class leaves in the field.
            m_ByteArrayId = (int)enumClipCommands.SizeGet;

            m_FromByteArray (_Data);
        }
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Int64 Size { get { return m_Size; } }


        #region [CMND_CLIP_REPLY_SizeGet] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Reply: Size Get";
	    }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)this.m_ByteArrayId);
            variant.ArrayAddField((Object)this.m_Size);
            
            return variant.ToByteArray();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Field 0 is unboxed as Int32, so it must be the int id written by ToByteArray; a byte
            // array that starts with some other type throws an InvalidCastException here rather
            // than the ArgumentException below.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Field 1 is unboxed as Int64, matching the long written by ToByteArray; a size
                // stored as any other numeric type would not unbox.
                m_Size = (Int64)variant.GetField(1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
