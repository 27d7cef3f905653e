/*
 * Defines the clip archive messages, which use the same Variant field list as the clip messages.
 * Field 0 holds the command id (18 to 23, 28, 30 or 31) and the payload follows in a fixed order.
 * The byte[] constructor sets the id and then calls m_FromByteArray, which reads the fields back
 * by index and throws ArgumentException if field 0 differs. Guids travel as strings and bools as
 * "True"/"False" text. The two acknowledge messages end with a run of clip ids of any length, and
 * the decoder works out how many there are from the total field count.
 */
using System;

using ManagedVariant;
using _calnoTo.ClipArchive;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Images;
using _calnoTo.Clip;

namespace _calnoTo.ClipArchive
{
    /// <summary>
    /// Request that reports a completed clip under id 18. It writes ten fields in a fixed order:
    /// id, clip Guid text, status, percent, size, pixel format, maximum width, maximum height,
    /// maximum image size and default image bytes.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_ClipComplete : ByteArrayBase
    {
        
        private Guid m_Id = Guid.Empty;
        private enumClipStatus m_Status;
        private int m_PercentComplete;
        private Int64 m_Size;
        private enumPixelFormat m_PixelFormat;
        private int m_WidthMax;
        private int m_HeightMax;
        private uint m_ImageSizeMax;
        /// <summary>
        /// Stored by reference. The constructor keeps the caller's array and DefaultImage returns
        /// that same array, so a change made through either one shows up in the message.
        /// </summary>
        private byte[] m_DefaultImage;

        #region Constructors

        public CMND_CLIP_ARCHIVE_REQ_ClipComplete(Guid _Id, enumClipStatus _Status, int _PercentComplete, Int64 _Size, enumPixelFormat _PixelFormat, int _WidthMax, int _HeightMax, uint _ImageSizeMax, byte[] _DefaultImage)
        {
            // Assigned first in the value constructor too, so that ToByteArray writes 18 in field
            // 0.
            m_ByteArrayId = 18;
            m_Id = _Id;
            m_Status = _Status;
            m_PercentComplete = _PercentComplete;
            m_Size = _Size;
            m_PixelFormat = _PixelFormat;
            m_WidthMax = _WidthMax;
            m_HeightMax = _HeightMax;
            m_ImageSizeMax = _ImageSizeMax;
            m_DefaultImage = _DefaultImage;
        }
        public CMND_CLIP_ARCHIVE_REQ_ClipComplete(byte[] _Data)
        {
            // Set before decoding because m_FromByteArray compares field 0 with this value.
            m_ByteArrayId = 18;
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
        public Guid Id
        {
            get
            {
                return m_Id;
            }
        }
        public enumClipStatus Status
        {
            get
            {
                return m_Status;
            }
        }
        public int PercentComplete
        {
            get
            {
                return m_PercentComplete;
            }
        }
        public Int64 Size
        {
            get
            {
                return m_Size;
            }
        }
        public enumPixelFormat PixelFormat
        {
            get
            {
                return m_PixelFormat;
            }
        }
        public int WidthMax
        {
            get
            {
                return m_WidthMax;
            }
        }
        public int HeightMax
        {
            get
            {
                return m_HeightMax;
            }
        }
        public uint ImageSizeMax
        {
            get
            {
                return m_ImageSizeMax;
            }
        }
        public byte[] DefaultImage
        {
            get
            {
                return m_DefaultImage;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Request: Clip Complete";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // The Guid is written as its string form and parsed back from index 1 by
            // m_FromByteArray.
            rvData.ArrayAddField(m_Id.ToString());
            // Both enums, here and at index 5, are written as ints and cast back on decode.
            // Reordering these calls means changing the matching indexes in m_FromByteArray.
            rvData.ArrayAddField((int)m_Status);
            rvData.ArrayAddField(m_PercentComplete);
            // Size is an Int64 and is read back with an Int64 cast at index 4. The percent and the
            // dimensions around it are plain ints.
            rvData.ArrayAddField(m_Size);
            rvData.ArrayAddField((int)m_PixelFormat);
            rvData.ArrayAddField(m_WidthMax);
            rvData.ArrayAddField(m_HeightMax);
            // Written as a uint and read back with a uint cast at index 8, unlike the int width
            // and height before it.
            rvData.ArrayAddField(m_ImageSizeMax);
            // The image bytes go in as one field, the last at index 9.
            rvData.ArrayAddField(m_DefaultImage);

            return rvData.ToByteArray();
        }

        #endregion

        #region Protected Methods

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant rvData = new Variant();
            rvData.FromByteArray(_Data);

            // Every field after this check is read by position only. For example, index 4 must be
            // the Int64 size and index 9 the image bytes, matching the order of the ArrayAddField
            // calls in ToByteArray.
            int iId = (int)rvData.GetField(0);
            if (iId == m_ByteArrayId)
            {
                // new Guid throws FormatException for malformed text at index 1, and that
                // exception leaves the byte[] constructor.
                m_Id = new Guid((string)rvData.GetField(1));
                // The int is cast to enumClipStatus without a range check, so a value with no
                // named member passes through unchanged.
                m_Status = (enumClipStatus)(int)rvData.GetField(2);
                m_PercentComplete = (int)rvData.GetField(3);
                m_Size = (Int64)rvData.GetField(4);
                m_PixelFormat = (enumPixelFormat)(int)rvData.GetField(5);
                m_WidthMax = (int)rvData.GetField(6);
                m_HeightMax = (int)rvData.GetField(7);
                m_ImageSizeMax = (uint)rvData.GetField(8);
                // The decoded array is kept as it is and becomes what DefaultImage returns.
                m_DefaultImage = (byte[])rvData.GetField(9);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
    /// <summary>
    /// Progress update for one clip under id 19. Field 1 is the Guid text and field 2 the percent.
    /// The percent is passed through with no 0 to 100 check.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete : ByteArrayBase
    {

        private Guid m_Id = Guid.Empty;
        private int m_PercentComplete;

        #region Constructors

        public CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete(Guid _Id, int _PercentComplete)
        {
            // Id 19 is written first by ToByteArray, and the byte[] constructor checks field 0
            // against it.
            m_ByteArrayId = 19;
            m_Id = _Id;
            m_PercentComplete = _PercentComplete;
        }
        public CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete(byte[] _Data)
        {
            m_ByteArrayId = 19;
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
        public Guid Id
        {
            get
            {
                return m_Id;
            }
        }
        public int PercentComplete
        {
            get
            {
                return m_PercentComplete;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Cmnd Request: Clip Percent Complete";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // The Guid goes in as text, so the receiver must parse it rather than cast it.
            rvData.ArrayAddField(m_Id.ToString());
            rvData.ArrayAddField(m_PercentComplete);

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
                m_Id = new Guid((string)rvData.GetField(1));
                // Read from index 2 because index 1 holds the Guid.
                m_PercentComplete = (int)rvData.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Request that names one clip under id 20. The clip Guid is sent as text in field 1.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_ClipAbortUpload : ByteArrayBase
    {
        private Guid m_ClipId = Guid.Empty;

        #region Constructors
        
        public CMND_CLIP_ARCHIVE_REQ_ClipAbortUpload(Guid _ClipId)
        {
            m_ByteArrayId = 20;
            m_ClipId = _ClipId;
        }
        public CMND_CLIP_ARCHIVE_REQ_ClipAbortUpload(byte[] _Data)
        {
            // Must be set before m_FromByteArray so the id check compares against 20.
            m_ByteArrayId = 20;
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
        public Guid ClipId
        {
            get
            {
                return m_ClipId;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Clip Abort";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_ClipId.ToString());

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
                string sClipId = (string)rvData.GetField(1);
                // Parses the text from field 1. Malformed text throws FormatException out of the
                // constructor.
                m_ClipId = new Guid(sClipId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries an enumSrcClipType, as its int value, in field 1 under id 21.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet: ByteArrayBase
    {
        private enumSrcClipType m_SrcClipType;

        #region Constructors

        public CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet(enumSrcClipType _SrcClipType)
        {
            m_ByteArrayId = 21;
            m_SrcClipType = _SrcClipType;
        }
        public CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet(byte[] _Data)
        {
            m_ByteArrayId = 21;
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
        public enumSrcClipType SrcClipType
        {
            get
            {
                return m_SrcClipType;
            }
        }

        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Location Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // Cast to int for the wire; the receiver casts it back with the same enum numbering.
            rvData.ArrayAddField((int)m_SrcClipType);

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
                // The cast to the enum does no range check, so an unknown number is stored as it
                // is.
                m_SrcClipType = (enumSrcClipType)(int)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reply that carries a folders string under id 22. The string is one opaque field and is not
    /// split or parsed here.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REPLY_FoldersGet : ByteArrayBase
    {
        private string m_Folders = string.Empty;

        #region Constructors
        
        public CMND_CLIP_ARCHIVE_REPLY_FoldersGet(string _Folders)
        {
            m_ByteArrayId = 22;
            m_Folders = _Folders;
        }
        public CMND_CLIP_ARCHIVE_REPLY_FoldersGet(byte[] _Data)
        {
            m_ByteArrayId = 22;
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
        public string Folders
        {
            get
            {
                return m_Folders;
            }
        }

        #endregion

        public override string ToString()
        {
            return "ClipArchive Cmnd Request: Folders Get";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_Folders);
            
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
                // Stored exactly as decoded, so any structure inside the text is left for the
                // caller to read.
                m_Folders = (string)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Request under id 23 that carries a client Guid and a folders string. The constructor takes
    /// the client id first, but on the wire the folders text is field 1 and the client Guid is
    /// field 2.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_FoldersUpdate: ByteArrayBase
    {
        private Guid m_ClientId = Guid.Empty;
        private string m_Folders = string.Empty;

        #region Constructors
        
        public CMND_CLIP_ARCHIVE_REQ_FoldersUpdate(Guid _ClientId, string _Folders)
        {
            m_ByteArrayId = 23;
            m_ClientId = _ClientId;
            m_Folders = _Folders;
        }
        public CMND_CLIP_ARCHIVE_REQ_FoldersUpdate(byte[] _Data)
        {
            m_ByteArrayId = 23;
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
        public Guid ClientId
        {
            get
            {
                return m_ClientId;
            }
        }
        public string Folders
        {
            get
            {
                return m_Folders;
            }
        }

        #endregion

        public override string ToString()
        {
            return "ClipArchive Cmnd Request: Folders Update";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // Folders is written before the client id. m_FromByteArray reads index 1 as the string
            // and index 2 as the Guid, so both methods must keep this order even though the
            // constructor lists its parameters the other way round.
            rvData.ArrayAddField(m_Folders);
            rvData.ArrayAddField(m_ClientId.ToString());
            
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
                m_Folders = (string)rvData.GetField(1);
                // Index 2 is the client Guid text. It is parsed with new Guid, which throws
                // FormatException on malformed input.
                m_ClientId = new Guid((string)rvData.GetField(2));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    /// <summary>
    /// Request under id 28 that carries a flag and any number of clip Guids. There is no count
    /// field; the number of ids is implied by how many fields follow the flag.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge : ByteArrayBase
    {
        private bool m_UpdateClips;
        private Guid[] m_ClipIDs;

        #region Constructors
        
        public CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge(bool _UpdateClips, Guid[] _ClipIDs)
        {
            m_ByteArrayId = 28;
            m_UpdateClips = _UpdateClips;
            // Copies the caller's array so that later edits to it do not change this message.
            // _ClipIDs must not be null because its Length is read. An empty array is allowed and
            // produces no id fields.
            m_ClipIDs = new Guid[_ClipIDs.Length];
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
        }
        public CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge(byte[] _Data)
        {
            m_ByteArrayId = 28;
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

        public bool UpdateClips
        {
            get
            {
                return m_UpdateClips;
            }
        }
        public Guid[] ClipIDs
        {
            get
            {
                // Returns the internal array itself, so a caller who edits it changes what
                // ToByteArray will send.
                return m_ClipIDs;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Clip Delete";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // The bool travels as its ToString text, "True" or "False", which Convert.ToBoolean
            // parses back on decode.
            rvData.ArrayAddField(m_UpdateClips.ToString());
            // Adds one field per clip id after the two header fields. For example, three ids fill
            // indexes 2, 3 and 4, giving five fields in total.
            for (int i = 0; i < m_ClipIDs.Length; i++)
            {
                rvData.ArrayAddField(m_ClipIDs[i].ToString());
            }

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
                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException for any other text.
                m_UpdateClips = System.Convert.ToBoolean((string)rvData.GetField(1));

                // Everything after the id and the flag counts as a clip id. Five fields give 5 - 2
                // = 3 ids at indexes 2 to 4; only the two header fields give an empty array.
                int iNumClipIds = rvData.GetNumFields() - 2;
                m_ClipIDs = new System.Guid[iNumClipIds];
                for (int i = 0; i < iNumClipIds; i++)
                {
                    // The offset of 2 skips the header. It must equal the number of fields
                    // ToByteArray writes before the loop.
                    m_ClipIDs[i] = new Guid((string)rvData.GetField(i + 2));
                }
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
    /// <summary>
    /// Request under id 30 that follows the same scheme with a four-field header (id, flag, share
    /// Guid text, user name), then one field per clip Guid.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge : ByteArrayBase
    {
        private bool m_UpdateClips = false;
        private Guid[] m_ClipIDs;
        private Guid m_ShareId = Guid.Empty;
        private string m_UserName = string.Empty;

        #region Constructors

        public CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(bool _UpdateClips, Guid _ShareId, string _UserName, Guid[] _ClipIDs)
        {
            m_ByteArrayId = 30;
            m_UpdateClips = _UpdateClips;
            m_ShareId = _ShareId;
            m_UserName = _UserName;
            // Copied the same way as in the id 28 request, so _ClipIDs must be non-null. An empty
            // array yields a message that holds only the header.
            m_ClipIDs = new Guid[_ClipIDs.Length];
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
        }
        public CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(byte[] _Data)
        {
            m_ByteArrayId = 30;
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

        public bool UpdateClips
        {
            get
            {
                return m_UpdateClips;
            }
        }
        public Guid ShareId
        {
            get
            {
                return m_ShareId;
            }
        }

        public string UserName
        {
            get
            {
                return m_UserName;
            }
        }
        public Guid[] ClipIDs
        {
            get
            {
                return m_ClipIDs;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Clip Abort";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            // The header order is flag, share id, user name. The decoder reads them at indexes 1,
            // 2 and 3 before starting the id run at index 4.
            rvData.ArrayAddField(m_UpdateClips.ToString());
            rvData.ArrayAddField(m_ShareId.ToString());
            rvData.ArrayAddField(m_UserName);
            for (int i = 0; i < m_ClipIDs.Length; i++)
            {
                rvData.ArrayAddField(m_ClipIDs[i].ToString());
            }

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
                m_UpdateClips = System.Convert.ToBoolean((string)rvData.GetField(1));
                m_ShareId = new Guid((string)rvData.GetField(2));
                m_UserName = (string)rvData.GetField(3);

                // The header here is four fields, so six fields give 6 - 4 = 2 clip ids at indexes
                // 4 and 5. This offset must match the header length written in ToByteArray.
                int iNumClipIds = rvData.GetNumFields() - 4;
                m_ClipIDs = new System.Guid[iNumClipIds];
                for (int i = 0; i < iNumClipIds; i++)
                {
                    // Each id is parsed from text. A single malformed entry throws FormatException
                    // and no message is produced.
                    m_ClipIDs[i] = new Guid((string)rvData.GetField(i + 4));
                }
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
    /// <summary>
    /// Request under id 31 that carries only an int image size in field 1.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REQ_DataLinkTest : ByteArrayBase
    {
        private int m_ImageSize;

        #region Constructors

        public CMND_CLIP_ARCHIVE_REQ_DataLinkTest(int _ImageSize)
        {
            m_ByteArrayId = 31;
            m_ImageSize = _ImageSize;
        }
        public CMND_CLIP_ARCHIVE_REQ_DataLinkTest(byte[] _Data)
        {
            m_ByteArrayId = 31;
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
        public int ImageSize
        {
            get
            {
                return m_ImageSize;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Clip Abort";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_ImageSize);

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
                // Read from index 1 with an int cast, matching the single int that ToByteArray
                // writes.
                m_ImageSize = (int)rvData.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
    /// <summary>
    /// Reply under id 31 that carries an int image size in field 1 and a byte array in field 2.
    /// This class does not check the array's length against the size.
    /// </summary>
    public class CMND_CLIP_ARCHIVE_REPLY_DataLinkTest : ByteArrayBase
    {
        private int m_ImageSize;
        private byte[] m_Data;

        #region Constructors

        public CMND_CLIP_ARCHIVE_REPLY_DataLinkTest(int _ImageSize, byte[] _Data)
        {
            m_ByteArrayId = 31;
            m_ImageSize = _ImageSize;
            // Stored by reference, so the caller's array and the Data property share one buffer.
            m_Data = _Data;
        }
        public CMND_CLIP_ARCHIVE_REPLY_DataLinkTest(byte[] _Data)
        {
            m_ByteArrayId = 31;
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
        public int ImageSize
        {
            get
            {
                return m_ImageSize;
            }
        }
        public byte[] Data
        {
            get
            {
                return m_Data;
            }
        }
        #endregion

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Clip Abort";
        }

        #region Public Methods

        public override byte[] ToByteArray()
        {
            Variant rvData = new Variant();

            rvData.ArrayAddField(m_ByteArrayId);
            rvData.ArrayAddField(m_ImageSize);
            // The byte array is added as one field after the size. The decoder expects it at index
            // 2.
            rvData.ArrayAddField(m_Data);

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
                m_ImageSize = (int)rvData.GetField(1);
                // Read as a byte array from index 2 and kept as it is for the Data getter.
                m_Data = (byte[])rvData.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }
}
