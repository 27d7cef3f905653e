/*
 * Announces that the group comment attached to a clip has changed. The event carries the archive
 * Guid, the clip Guid and the new comment text. It serializes to a four-field ManagedVariant: the
 * event id, the two Guids as strings and the comment. The byte-array constructor decodes the same
 * four positions, but only after confirming that field 0 equals this class's event id; any other
 * id raises ArgumentException. Apart from its event id and property name, the layout matches
 * NE_ClipCommentChange, so field 0 is what tells the two apart.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipGroupCommentChange : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid m_ClipId = Guid.Empty;
        /// <summary>
        /// Defaults to an empty string, but both constructors overwrite it, the values constructor
        /// with whatever it is given, null included.
        /// </summary>
        string m_ClipGroupComment = "";
        
        public NE_ClipGroupCommentChange(Guid ClipArchiveId, Guid _ClipId, string _ClipGroupComment)                    
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipGroupCommentChange;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipGroupComment = _ClipGroupComment;
        }

        public NE_ClipGroupCommentChange(byte[] _Data)
        {
            // Set before decoding, because m_FromByteArray uses it to decide whether the bytes
            // belong to this event.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipGroupCommentChange;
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
        public string ClipGroupComment
        {
            get { return m_ClipGroupComment; }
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
            _V.ArrayAddField(m_ClipId.ToString());
            // Goes in field 3, read back below with a string cast.
            _V.ArrayAddField(m_ClipGroupComment);

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            // Bytes from NE_ClipCommentChange carry a different id and so take the else branch,
            // even though their fields line up.
            if (_Id == m_ByteArrayId)
            {
                string _ClipArchiveId = (string)_V.GetField(1);
                string _ClipId = (string)_V.GetField(2);
                m_ClipGroupComment = (string)_V.GetField(3);

                // The comment is already assigned before these parses, so a bad Guid string throws
                // after m_ClipGroupComment has changed.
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
