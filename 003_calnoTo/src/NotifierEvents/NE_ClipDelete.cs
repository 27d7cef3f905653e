/*
 * Tells listeners that one or more clips were deleted from a clip archive. The constructor copies
 * the given Guid array, so later changes to the caller's array do not alter the event. On the wire
 * the archive Guid sits in field 1, followed by one field per clip Guid, with no separate count.
 * m_FromByteArray derives the number of clips from the total field count. For example, an archive
 * with three deleted clips encodes as five fields, and decoding computes 5 - 2 = 3 clip Guids.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipDelete : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid[] m_ClipIDs;

        public NE_ClipDelete(Guid ClipArchiveId, Guid[] _ClipIDs)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipDelete;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipIDs = new Guid[_ClipIDs.Length];
            // Copying means a null _ClipIDs fails on .Length here, while an empty array is allowed
            // and yields an event with no clips.
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
        }

        public NE_ClipDelete(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipDelete;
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
            // Returns the stored array itself, so a caller that writes into it changes this
            // event's contents.
            get { return m_ClipIDs; }
        }
       

        public override string ToString()
        {
            string s = "NotifierEvent: Clip Delete";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.ArrayAddField(m_ByteArrayId);
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            // The clip Guids form a variable-length tail, which is why they must stay the last
            // fields written.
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
                // Everything after the id and archive Guid is treated as a clip Guid; an empty
                // list gives two fields and _Num = 0.
                int _Num = _V.GetNumFields() - 2;
                m_ClipIDs = new Guid[_Num];
                for (int i = 0; i < _Num; i++)
                {
                    // Clip Guids start at index 2, matching the order written in ToByteArray.
                    m_ClipIDs[i] = new Guid((string)_V.GetField(i+2));
                }

            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
