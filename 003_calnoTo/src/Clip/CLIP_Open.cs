/*
 * Holds a file name, a file path and a set of clip flags, and turns them into a byte array and
 * back through a Variant field list. ToByteArray appends the three values in a fixed order, and
 * m_FromByteArray reads them back by index 0, 1 and 2, so the two methods must change together.
 * Unlike the command classes, the byte array carries no leading command id, so nothing here checks
 * which kind of record the bytes came from.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CLIP_Open
    {
        String m_FileName;
        String m_FilePath;
        enumClipFlags m_Flags;

        #region [CLIP_Open] Constructors

        public CLIP_Open(String _FileName, String _FilePath, enumClipFlags _Flags)
	    {
                m_FileName = _FileName;
                m_FilePath = _FilePath;
                m_Flags = _Flags;
            }
        /// <summary>
        /// Fills all three fields from a byte array built by ToByteArray.
        /// </summary>
        public CLIP_Open(byte[] _Data)
        {
            m_FromByteArray(_Data);
        }
        #endregion

        public String FileName { get { return m_FileName; } }
        public String FilePath { get { return m_FilePath; } }
        public enumClipFlags Flags { get { return m_Flags; } }


        #region [CLIP_Open] Serialization - ToByteArray(), m_FromByteArray()

        public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)m_FileName);
            variant.ArrayAddField((Object)m_FilePath);
            // The enum is written as its int value so that the reader can unbox field 2 as int.
            variant.ArrayAddField((Object)(int)m_Flags);

            return variant.ToByteArray();
        }

        /// <param name="_Data"></param>
        protected void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            m_FileName = (String)variant.GetField(0);
            m_FilePath = (String)variant.GetField(1);
            // Field 2 is converted back from the int written above; an int with no named enum
            // value still converts without error.
            m_Flags = (enumClipFlags) (int) variant.GetField (2);
        }
        #endregion
    }
}
