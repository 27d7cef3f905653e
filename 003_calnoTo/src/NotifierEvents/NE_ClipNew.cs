/*
 * Describes a newly created or changed clip in full: its archive and id, status and type, original
 * location, marker time, comment, percent complete, full name, group id and group comment, folder
 * id and a new-clip flag. The values constructor copies all of them. ToByteArray writes fourteen
 * ManagedVariant fields, indices 0 to 13, and m_FromByteArray reads each back by index after
 * checking field 0 against the event id. Guids and the flag travel as text, while the enums go as
 * ints and the marker time as a long. Any change to the order has to be made in both methods
 * together.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipNew : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId=Guid.Empty;
        Guid m_ClipId = Guid.Empty;
        Clip.enumClipStatus m_ClipStatus;
        /// <summary>
        /// Starts as Error, but both constructors overwrite it; only a failed decode leaves it in
        /// place, and that decode then throws.
        /// </summary>
        Clip.enumClipType m_ClipType = Clip.enumClipType.Error;
        string m_ClipOriginalLocation = "";
        long m_ClipMarkerTime;
        string m_ClipComment = "";
        int m_ClipPercentComplete;
        string m_ClipFullName="";

        Guid m_ClipGroupId = Guid.Empty;
        string m_ClipGroupComment = "";
        Guid m_ClipFolderId = Guid.Empty;

        /// <summary>
        /// Held as a bool, though it crosses the wire as text.
        /// </summary>
        bool m_ClipNew;

        public NE_ClipNew(Guid ClipArchiveId,Guid _ClipId, Clip.enumClipStatus _ClipStatus, Clip.enumClipType _ClipType, 
                    string _ClipOriginalLocation, long _ClipMarkerTime, string _ClipComment, int _ClipPercentComplete, string _ClipFullName,
                    Guid _ClipGroupId, string _ClipGroupComment, Guid _ClipFolderId , bool _ClipNew)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNew;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipStatus = _ClipStatus;
            m_ClipType = _ClipType;
            m_ClipOriginalLocation = _ClipOriginalLocation;
            m_ClipMarkerTime = _ClipMarkerTime;
            m_ClipComment=_ClipComment;
            m_ClipPercentComplete = _ClipPercentComplete;
            m_ClipFullName = _ClipFullName;
            m_ClipGroupId = _ClipGroupId;
            m_ClipGroupComment = _ClipGroupComment;
            m_ClipFolderId = _ClipFolderId;
            m_ClipNew = _ClipNew;
        }

        public NE_ClipNew(byte[] _Data)
        {
            // Required before m_FromByteArray, which rejects the bytes unless field 0 equals this
            // id.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNew;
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
        public Clip.enumClipStatus ClipStatus
        {
            get { return m_ClipStatus; }
        }
        public Clip.enumClipType ClipType
        {
            get { return m_ClipType; }
        }
        public string ClipOriginalLocation
        {
            get { return m_ClipOriginalLocation; }
        }

        public long ClipMarkerTime
        {
            get { return m_ClipMarkerTime; }
        }

        public string ClipComment
        {
            get { return m_ClipComment; }
        }
        public int ClipPercentComplete
        {
            get { return m_ClipPercentComplete; }
        }
        public string ClipFullName
        {
            get { return m_ClipFullName; }
        }
        public Guid ClipGroupId
        {
            get { return m_ClipGroupId; }
        }
        public string ClipGroupComment
        {
            get { return m_ClipGroupComment; }
        }
        public Guid ClipFolderId
        {
            get { return m_ClipFolderId; }
        }
        public bool ClipNew
        {
            get { return m_ClipNew; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Clip Create Change";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            // Field 0 is the event id; the remaining fields run from the archive Guid at 1 to the
            // new-clip flag at 13.
            _V.ArrayAddField(m_ByteArrayId);
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            _V.ArrayAddField(m_ClipId.ToString());
            _V.ArrayAddField((int)m_ClipStatus);
            _V.ArrayAddField((int)m_ClipType);
            _V.ArrayAddField(m_ClipOriginalLocation);
            // Written as a long and read with a long cast at index 6.
            _V.ArrayAddField(m_ClipMarkerTime);
            _V.ArrayAddField(m_ClipComment);
            _V.ArrayAddField(m_ClipPercentComplete);
            _V.ArrayAddField(m_ClipFullName);
            // The group and folder Guids are converted to text just like the archive and clip
            // Guids, and parsed back with new Guid(string).
            _V.ArrayAddField(m_ClipGroupId.ToString());
            _V.ArrayAddField(m_ClipGroupComment);
            _V.ArrayAddField(m_ClipFolderId.ToString());
            // bool.ToString yields "True" or "False", which Convert.ToBoolean parses back without
            // regard to case.
            _V.ArrayAddField(m_ClipNew.ToString());

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            if (_Id == m_ByteArrayId)
            {
                // The archive and clip Guid strings are held as locals and only parsed after all
                // other fields are read.
                string _ClipArchiveId = (string)_V.GetField(1);
                string _ClipId = (string)_V.GetField(2);
                // Enum fields come back from plain ints with no check that the number is a defined
                // member.
                m_ClipStatus = (Clip.enumClipStatus)((int)_V.GetField(3));
                m_ClipType = (Clip.enumClipType)((int)_V.GetField(4));
                m_ClipOriginalLocation = (string)_V.GetField(5);
                m_ClipMarkerTime = (long)_V.GetField(6);
                m_ClipComment = (string)_V.GetField(7);
                m_ClipPercentComplete = (int)_V.GetField(8);
                m_ClipFullName = (string)_V.GetField(9);
                // Unlike the archive and clip Guids, the group and folder Guids are parsed in
                // place, so a bad value here throws before the later fields are read.
                m_ClipGroupId = new Guid((string)_V.GetField(10));
                m_ClipGroupComment = (string)_V.GetField(11);
                m_ClipFolderId = new Guid((string)_V.GetField(12));
                // A text value other than a case-insensitive "True" or "False" makes
                // Convert.ToBoolean throw FormatException; a null string gives false.
                m_ClipNew = Convert.ToBoolean((string)_V.GetField(13));

                // Parsed last, after every other field has already been overwritten.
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
