/*
 * Reports the status of an export of clips into a zip file, tied to a clip archive and identified
 * by a key Guid. The values constructor keeps the archive Guid, key and status. ToByteArray writes
 * the event id, the two Guids as strings and the status as an int. m_FromByteArray loads the bytes
 * with FromByteArray, checks field 0 against the event id, and then reads the status and parses
 * the two Guids. A mismatched id raises ArgumentException.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ExportClipsZipFileStatus : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        /// <summary>
        /// The key tells one export apart from another within the same archive; it is carried and
        /// returned exactly as given.
        /// </summary>
        Guid m_Key = Guid.Empty;
        ClipArchive.enumExportClipStatus m_Status;

        public NE_ExportClipsZipFileStatus(Guid ClipArchiveId, Guid _Key, ClipArchive.enumExportClipStatus _Status)        
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ExportClipsZipFileStatus;

            m_ClipArchiveId = ClipArchiveId;
            m_Key = _Key;
            m_Status = _Status;
        }

        public NE_ExportClipsZipFileStatus(byte[] _Data)
        {
            // The event id is set first, so the field-0 comparison in m_FromByteArray has
            // something to match.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ExportClipsZipFileStatus;
            m_FromByteArray(_Data);
        }

        public int EventId
        {
            get { return m_ByteArrayId; }
        }
        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }
        public Guid Key
        {
            get { return m_Key; }
        }

        public ClipArchive.enumExportClipStatus Status
        {
            get { return m_Status; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Export Clips Zip File Status";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.ArrayAddField(m_ByteArrayId);
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            _V.ArrayAddField(m_Key.ToString());
            // The status goes out as its int value and comes back through an unchecked cast to
            // enumExportClipStatus.
            _V.ArrayAddField((int)m_Status);
            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            // This decoder loads the bytes with FromByteArray, unlike the Ex variant used by the
            // other decoders.
            _V.FromByteArray(_Data);
            int _Id = (int)_V.GetField(0);
            if (_Id == m_ByteArrayId)
            {
                string _ClipArchiveId = (string)_V.GetField(1);
                string _Key = (string)_V.GetField(2);

                // The status is assigned before either Guid is parsed, so a malformed Guid leaves
                // the new status in place when the exception is thrown.
                m_Status = (ClipArchive.enumExportClipStatus)((int)_V.GetField(3));
                m_ClipArchiveId = new Guid(_ClipArchiveId);
                m_Key = new Guid(_Key);

            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
