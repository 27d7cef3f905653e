/*
 * Records that a set of clips in a clip archive was moved to a new folder. The constructor copies
 * the clip Guid array and stores the archive and folder Guids. ToByteArray writes the id, the
 * archive Guid, the folder Guid and then every clip Guid as strings, with the folder before the
 * clips even though the constructor takes them the other way round. The clip list is the
 * open-ended tail, and m_FromByteArray sizes it from the field count. Three clips, for instance,
 * give six fields and 6 - 3 = 3 clip Guids.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipFolderIdChange : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid[] m_ClipIDs;
        Guid m_ClipFolderId = Guid.Empty;
        

        public NE_ClipFolderIdChange(Guid ClipArchiveId, Guid[] _ClipIDs, Guid _ClipFolderId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipFolderIdChange;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipIDs = new Guid[_ClipIDs.Length];
            // A private copy is kept; a null _ClipIDs throws at the Length access, and an empty
            // one is accepted.
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
            m_ClipFolderId = _ClipFolderId;
        }

        public NE_ClipFolderIdChange(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipFolderIdChange;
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

        public Guid[] ClipIDs
        {
            // The getter exposes the internal array rather than a copy.
            get { return m_ClipIDs; }
        }
        public Guid ClipFolderId
        {
            get { return m_ClipFolderId; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Clip Group Comment Changed";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.ArrayAddField(m_ByteArrayId);
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            // The folder Guid must come before the loop: only the last group of fields can vary in
            // length.
            _V.ArrayAddField(m_ClipFolderId.ToString());
            for (int i = 0; i < m_ClipIDs.Length; i++)
            {
                _V.ArrayAddField(m_ClipIDs[i].ToString());
            }

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            if (_Id == m_ByteArrayId)
            {
                m_ClipArchiveId = new Guid((string)_V.GetField(1));
                m_ClipFolderId = new Guid((string)_V.GetField(2));
                // Subtracts the three fixed fields (id, archive, folder); with no clips the result
                // is 0 and an empty array is built.
                int _Num = _V.GetNumFields() - 3;
                m_ClipIDs = new Guid[_Num];
                for (int i = 0; i < _Num; i++)
                {
                    // Offset by 3 so that index i of the array maps to field i + 3.
                    m_ClipIDs[i] = new Guid((string)_V.GetField(i+3));
                }

            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
