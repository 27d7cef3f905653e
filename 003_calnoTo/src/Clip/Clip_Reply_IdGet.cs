/*
 * Defines clip messages that each carry one value next to a small integer command id. To send, a
 * caller builds the object with the value constructor and calls ToByteArray, which writes the id
 * as field 0 and the value as field 1 of a Variant and returns that Variant's bytes. To receive, a
 * caller passes the bytes to the byte[] constructor, which sets the id first and then calls
 * m_FromByteArray. That method decodes the Variant, accepts it only when field 0 equals the id and
 * reads field 1 back. The classes here use ids 0 to 5 and 9, so bytes built by one class fail the
 * id check in every other class in this file.
 */
using System;

using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Clip;

namespace _calnoTo.Clip
{

    /// <summary>
    /// Reply that carries one Guid under id 0. The Guid travels as text, so the wire form is field
    /// 0 = 0 and field 1 = the Guid's default ToString output, which is 36 hyphenated characters.
    /// </summary>
    public class CMND_CLIP_REPLY_IdGet : ByteArrayBase
    {

        /// <summary>
        /// Holds Guid.Empty until a constructor runs. The value constructor replaces it with the
        /// caller's Guid, and the byte[] constructor either replaces it with the parsed Guid or
        /// throws.
        /// </summary>
        private System.Guid m_Id = System.Guid.Empty;


        #region Constructors

        public CMND_CLIP_REPLY_IdGet(System.Guid _Id)
        {
            // Set here so that ToByteArray writes it as field 0 and CommandId reports it.
            m_ByteArrayId = 0;
            m_Id = _Id;
        }
        public CMND_CLIP_REPLY_IdGet(byte[] _Data)
        {
            // Must be set before m_FromByteArray runs, because that method compares field 0 of the
            // incoming data with this value. If the two lines were swapped, the check would
            // compare against whatever the field held before.
            m_ByteArrayId = 0;
            // Any exception raised while decoding leaves the constructor, including the
            // ArgumentException for a wrong id and any cast or parse error, so no half-built
            // object is returned.
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the inherited id instead of keeping a separate copy, so it always matches the
        /// number that leads the serialized fields.
        /// </summary>
        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public System.Guid Id
        {
            get
            {
                return m_Id;
            }
        }

        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Id Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // Written as a string rather than a Guid. m_FromByteArray reverses this with new
            // Guid(string), so the two methods must change together.
            rvData.ArrayAddField(m_Id.ToString());

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            // Field 0 always holds the command id. Checking it before reading any payload field
            // rejects data built for another command early.
            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                string sClipId = (string)rvData.GetField(1);
                // new Guid throws FormatException if the text is not a recognised Guid layout, and
                // that exception leaves the byte[] constructor.
                m_Id = new System.Guid(sClipId);
            }
            else
            {
                // Reached when field 0 holds another command's id. Example: bytes from a TypeGet
                // reply (field 0 = 1) passed to this class (id 0) land here.
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries an enumClipType under id 1. The enum is sent as its underlying int in
    /// field 1.
    /// </summary>
    public class CMND_CLIP_REPLY_TypeGet : ByteArrayBase
    {

        private enumClipType m_Type;


        #region Constructors

        public CMND_CLIP_REPLY_TypeGet(enumClipType _Type)
        {
            m_ByteArrayId = 1;
            m_Type = _Type;
        }
        public CMND_CLIP_REPLY_TypeGet(byte[] _Data)
        {
            m_ByteArrayId = 1;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public enumClipType Type
        {
            get
            {
                return m_Type;
            }
        }
        
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Type Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // The enum is cast to int for the wire and cast back in m_FromByteArray, so sender and
            // receiver must number enumClipType the same way.
            rvData.ArrayAddField((int)m_Type);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                // The int is cast to int and then to the enum. C# enum casts do no range check, so
                // a number with no matching member is stored as it is.
                m_Type = (enumClipType)(int)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries a location string under id 2. The text goes into field 1 without any
    /// parsing or checking.
    /// </summary>
    public class CMND_CLIP_REPLY_LocationGet : ByteArrayBase
    {

        private string m_Location = "";


        #region Constructors

        public CMND_CLIP_REPLY_LocationGet(string _Location)
        {
            m_ByteArrayId = 2;
            m_Location = _Location;
        }
        public CMND_CLIP_REPLY_LocationGet(byte[] _Data)
        {
            m_ByteArrayId = 2;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public string Location
        {
            get
            {
                return m_Location;
            }
        }

        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Location Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_Location);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                // The string is stored exactly as decoded, with no trimming or validation.
                m_Location = (string)rvData.GetField(1);
                
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries a 64-bit marker time under id 3. This class does not interpret what the
    /// number means.
    /// </summary>
    public class CMND_CLIP_REPLY_MarkerTimeGet : ByteArrayBase
    {

        private long m_MarkerTime;


        #region Constructors

        public CMND_CLIP_REPLY_MarkerTimeGet(long _MarkerTime)
        {
            m_ByteArrayId = 3;
            m_MarkerTime = _MarkerTime;
        }
        public CMND_CLIP_REPLY_MarkerTimeGet(byte[] _Data)
        {
            m_ByteArrayId = 3;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public long MarkerTime
        {
            get
            {
                return m_MarkerTime;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Marker Time Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // Added as a long, so the decoder reads it back with a long cast. An int cast would
            // not match this field.
            rvData.ArrayAddField(m_MarkerTime);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                m_MarkerTime = (long)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries a comment string under id 4. It has the same two-field layout as the
    /// location reply and differs only in its id.
    /// </summary>
    public class CMND_CLIP_REPLY_CommentGet : ByteArrayBase
    {

        private string m_Comment = "";


        #region Constructors

        public CMND_CLIP_REPLY_CommentGet(string _Comment)
        {
            m_ByteArrayId = 4;
            m_Comment = _Comment;
        }
        public CMND_CLIP_REPLY_CommentGet(byte[] _Data)
        {
            m_ByteArrayId = 4;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public string Comment
        {
            get
            {
                return m_Comment;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Comment Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_Comment);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                m_Comment = (string)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Request that carries a replacement comment under id 5. Its bytes look like the comment reply
    /// except for field 0, so only the id check keeps the two apart.
    /// </summary>
    public class CMND_CLIP_REQ_CommentChange : ByteArrayBase
    {

        private string m_Comment = "";


        #region Constructors

        public CMND_CLIP_REQ_CommentChange(string _Comment)
        {
            m_ByteArrayId = 5;
            m_Comment = _Comment;
        }
        public CMND_CLIP_REQ_CommentChange(byte[] _Data)
        {
            m_ByteArrayId = 5;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public string Comment
        {
            get
            {
                return m_Comment;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Comment Change";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_Comment);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                // Field 1 is taken as the new comment text unchanged.
                m_Comment = (string)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Request that carries a group comment under id 9. No class in this file uses ids 6 to 8.
    /// </summary>
    public class CMND_CLIP_REQ_GroupCommentChange : ByteArrayBase
    {
        private string m_GroupComment = "";


        #region Constructors

        public CMND_CLIP_REQ_GroupCommentChange(string _GroupComment)
        {
            m_ByteArrayId = 9;
            m_GroupComment = _GroupComment;
        }
        public CMND_CLIP_REQ_GroupCommentChange(byte[] _Data)
        {
            m_ByteArrayId = 9;
            m_FromByteArray(_Data);
        }

        #endregion

        #region Properties

        public int CommandId
        {
            get
            {
                return m_ByteArrayId;
            }
        }
        public string GroupComment
        {
            get
            {
                return m_GroupComment;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Reply: Group Comment Change";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_GroupComment);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                // Field 1 is stored as the group comment with no further processing, matching the
                // single string that ToByteArray writes.
                m_GroupComment = (string)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
}
