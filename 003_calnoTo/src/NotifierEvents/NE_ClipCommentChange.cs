/*
 * Announces that the comment on one clip in a clip archive has changed. It converts that notice to
 * and from a ManagedVariant byte array. It derives directly from ByteArrayBase and lays out its
 * own fields: 0 the event id, 1 the archive Guid and 2 the clip Guid as strings, and 3 the
 * comment. The byte-array constructor sets the expected id and then m_FromByteArray checks field 0
 * against it, so bytes from a different event type raise ArgumentException rather than being read
 * as a comment change.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipCommentChange : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid m_ClipId = Guid.Empty;
        string m_Comment="";
        
        public NE_ClipCommentChange(Guid ClipArchiveId, Guid _ClipId, string _Comment)                    
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipCommentChange;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipId = _ClipId;
            m_Comment = _Comment;
        }

        public NE_ClipCommentChange(byte[] _Data)
        {
            // Must precede m_FromByteArray, which compares field 0 with this id.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipCommentChange;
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

        public Guid ClipId
        {
            get { return m_ClipId; }
        }
        public string Comment
        {
            get { return m_Comment; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Clip Comment Changed";
            return s;
        }

        public override byte[] ToByteArray()
        {
            
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.ArrayAddField(m_ByteArrayId);
            // Guids go out as their standard 36-character text and come back through new
            // Guid(string).
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            _V.ArrayAddField(m_ClipId.ToString());
            _V.ArrayAddField(m_Comment);

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            // For example, bytes produced by NE_ClipNew carry that event's id in field 0 and end
            // up at the else branch.
            if (_Id == m_ByteArrayId)
            {
                string _ClipArchiveId = (string)_V.GetField(1);
                string _ClipId = (string)_V.GetField(2);
                m_Comment = (string)_V.GetField(3);

                // The Guids are parsed after m_Comment is assigned, so a malformed Guid string
                // makes the Guid constructor throw with the comment already replaced.
                m_ClipArchiveId = new Guid(_ClipArchiveId);
                m_ClipId = new Guid(_ClipId);

            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
