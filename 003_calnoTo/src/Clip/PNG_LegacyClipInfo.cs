using System;
using ManagedVariant;


using _calnoTo;

namespace _calnoTo.Clip
{
    /// <summary>
    /// List of legacy clip records held as rows in a single variant, so the whole list converts to
    /// bytes in one call.
    /// </summary>
    public class PNG_LegacyClipInfo
    {
        ManagedVariant.Variant m_vClipInfo;

        /// <summary>
        /// Standard constructor - initialises object
        /// </summary>
        public PNG_LegacyClipInfo()
        {
            m_vClipInfo = new ManagedVariant.Variant();
        }

        /// <summary>
        /// Alternate constructor - initialiuses object from byte array data
        /// </summary>
        /// <param name="_Data"></param>
        public PNG_LegacyClipInfo(byte[] _Data)
        {
            m_vClipInfo = new ManagedVariant.Variant();
            m_FromByteArray(_Data);
        }

        /// <summary>
        /// Number of clips in the list
        /// </summary>
        public int Count
        {
            get
            {
                // Equals the number of rows added or loaded; a new list returns zero.
                return m_vClipInfo.GetNumRows();
            }
        }

        /// <summary>
        /// Add Clip Info item to the list
        /// </summary>
        /// <param name="_LegacyClipInfo"></param>
        public void AddClipInfo(LegacyClipInfo _LegacyClipInfo)
        {
            // Each row stores six columns in a fixed order that GetLegacyClipInfo reads back by
            // index.
            m_vClipInfo.ArrayAddRow((int)_LegacyClipInfo.Id, (int)_LegacyClipInfo.Type, (string)_LegacyClipInfo.Comment, (string)_LegacyClipInfo.FileName, 
                (UInt64)_LegacyClipInfo.Size, (UInt64)_LegacyClipInfo.Timestamp);
        }

        /// <summary>
        /// Retrieve Clip Info from the list
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns>Clip Info at the desired index</returns>
        public LegacyClipInfo GetLegacyClipInfo(int _Index)
        {
            // _Index is passed to the variant without a range check, so the variant's handling of
            // out-of-range rows applies.
            LegacyClipInfo clipInfo = new LegacyClipInfo();

            // Column indexes 0 to 5 must match the argument order in AddClipInfo.
            clipInfo.Id = (int)m_vClipInfo.GetField(0, _Index);
            clipInfo.Type = (int)m_vClipInfo.GetField(1, _Index);
            clipInfo.Comment = (string)m_vClipInfo.GetField(2, _Index);
            clipInfo.FileName = (string)m_vClipInfo.GetField(3, _Index);
            clipInfo.Size = (UInt64)m_vClipInfo.GetField(4, _Index);
            clipInfo.Timestamp = (UInt64)m_vClipInfo.GetField(5, _Index);

            return clipInfo;
        }

        /// <summary>
        /// Overridden ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fixed text that names the command reply this object is used for, not its contents.
            return "Clip Cmnd Reply: PNGClipInfo Get";
        }

        /// <summary>
        /// Convert array to Byte array
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            return m_vClipInfo.ToByteArray();
        }

        /// <summary>
        /// Convert Byte Array to Variant
        /// </summary>
        /// <param name="_Data"></param>
        protected void m_FromByteArray(byte[] _Data)
        {
            // Replaces the variant's contents with the decoded rows.
            m_vClipInfo.FromByteArray(_Data);
        }
    }
}
