/*
 * Holds a file name and a file path and turns them into a byte array and back through a Variant
 * field list. ToByteArray appends name then path, and m_FromByteArray reads them back from indexes
 * 0 and 1, so the two methods must keep that order. There is no leading command id, so the bytes
 * are not checked against a record type before decoding.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CLIP_OptimizeSize
    {
        String m_FileName;
        String m_FilePath;

        #region [CLIP_OptimizeSize] Constructors

        public CLIP_OptimizeSize(String _FileName, String _FilePath)
	    {
                m_FileName = _FileName;
                m_FilePath = _FilePath;
            }
        /// <summary>
        /// Fills both fields from a byte array built by ToByteArray.
        /// </summary>
        public CLIP_OptimizeSize(byte[] _Data)
        {
            m_FromByteArray(_Data);
        }
        #endregion

        public String FileName { get { return m_FileName; } }
        public String FilePath { get { return m_FilePath; } }


        #region [CLIP_OptimizeSize] Serialization - ToByteArray(), m_FromByteArray()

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

            // Indexes follow the append order in ToByteArray: name at 0, path at 1.
            m_FileName = (String)variant.GetField(0);
            m_FilePath = (String)variant.GetField(1);
        }
        #endregion
    }
}
