/*
 * Describes a make-clip request: begin, end and marker times plus group and folder Guids, tagged
 * with the make-clip command id. ToByteArray writes six Variant fields in a fixed order: id,
 * begin, end, marker, group, folder. The two Guids travel as strings and are parsed back with the
 * Guid constructor. m_FromByteArray first checks that field 0 equals this class's id and throws an
 * ArgumentException otherwise, so bytes from another command are not read as a clip request. Any
 * change to the field order must be made in both methods.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REQ_MakeClip : ByteArrayBase
    {
        /// <summary>
        /// The three times are kept exactly as given; no check here orders begin, end and marker
        /// against each other.
        /// </summary>
        private long    m_BeginTime;
        private long    m_EndTime;
        private long    m_MarkerTime;
        private Guid    m_GroupId;
        private Guid    m_FolderId;

        #region [CMND_CLIP_REQ_MakeClip] Constructors

        /// <param name="_BeginTime"></param>
        /// <param name="_EndTime"></param>
        /// <param name="_MarkerTime"></param>
        /// <param name="_GroupId"></param>
        /// <param name="_FolderId"></param>
        public CMND_CLIP_REQ_MakeClip (long _BeginTime, long _EndTime, long _MarkerTime, Guid _GroupId, Guid _FolderId)
        {
            m_ByteArrayId = (int) enumClipCommands.MakeClip;

            m_BeginTime = _BeginTime;
            m_EndTime = _EndTime;
            m_MarkerTime = _MarkerTime;
            m_GroupId = _GroupId;
            m_FolderId = _FolderId;
        }
        /// <param name="_Data"></param>
        public CMND_CLIP_REQ_MakeClip(byte[] _Data)
        {
            // Set before decoding because m_FromByteArray compares the incoming field 0 with this
            // value.
            m_ByteArrayId = (int)enumClipCommands.MakeClip;

            m_FromByteArray(_Data);
        }
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public long BeginTime { get { return m_BeginTime; } }
        public long EndTime { get { return m_EndTime; } }
        public long MarkerTime { get { return m_MarkerTime; } }
        public Guid GroupId { get { return m_GroupId; } }
        public Guid FolderId { get { return m_FolderId; } }



        #region [CMND_CLIP_REQ_MakeClip] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

        override public string ToString()
        {
            return "Clip Cmnd Request: Make Clip";
        }
        override public byte[] ToByteArray()
        {
            Variant variant = new Variant();

            variant.ArrayAddField ((Object) this.m_ByteArrayId);
            variant.ArrayAddField ((Object) this.m_BeginTime);
            variant.ArrayAddField ((Object) m_EndTime);
            variant.ArrayAddField ((Object) m_MarkerTime);
            // Guids go into the Variant as their string form, so the reader must rebuild them with
            // new Guid(string) rather than unbox a Guid.
            variant.ArrayAddField ((Object) (m_GroupId.ToString()));
            variant.ArrayAddField((Object)(m_FolderId.ToString()));

            return variant.ToByteArray();
        }

        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();
            
            variant.FromByteArray(_Data);
            
            // Layout check: field 0 must be the make-clip id; for example, bytes written by a
            // SizeGet reply carry a different id and fall to the throw below.
            Int32 myByteArrayId = (Int32) variant.GetField (0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Indexes 1 to 3 match the append order: begin at 1, end at 2, marker at 3; each
                // must come back as a boxed Int64 to unbox.
                m_BeginTime = (Int64) variant.GetField (1);
                m_EndTime = (Int64) variant.GetField (2);
                m_MarkerTime = (Int64)variant.GetField(3);
                // The Guid constructor throws if the string is not a valid Guid, so a bad group or
                // folder field fails the whole decode.
                m_GroupId = new Guid ((String) variant.GetField (4));
                m_FolderId = new Guid((String)variant.GetField(5));
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
