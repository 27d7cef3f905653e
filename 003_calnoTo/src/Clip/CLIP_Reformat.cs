/*
 * Holds a file name and a file path and turns them into a byte array and back through a Variant
 * field list. ToByteArray appends name then path, and m_FromByteArray reads them back from indexes
 * 0 and 1, so any new field must be added at the same position in both methods. No command id is
 * written, so the decoder does not check where the bytes came from.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CLIP_Reformat
    {
        String m_FileName;
        String m_FilePath;

        #region [CLIP_Reformat] Constructors

        public CLIP_Reformat(String _FileName, String _FilePath)
	    {
                m_FileName = _FileName;
                m_FilePath = _FilePath;
            }
        /// <summary>
        /// Fills both fields from a byte array built by ToByteArray.
        /// </summary>
        public CLIP_Reformat(byte[] _Data)
        {
            m_FromByteArray(_Data);
        }
        #endregion

        public String FileName { get { return m_FileName; } }
        public String FilePath { get { return m_FilePath; } }


        #region [CLIP_Reformat] Serialization - ToByteArray(), m_FromByteArray()

        public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField((Object)m_FileName);
            variant.ArrayAddField((Object)m_FilePath);

            return variant.ToByteArray();
        }

        /// <param name="_Data"></param>
        protected void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Index 0 is the name and index 1 the path, matching the append order above.
            m_FileName = (String)variant.GetField(0);
            m_FilePath = (String)variant.GetField(1);
        }
        #endregion
    }
}
