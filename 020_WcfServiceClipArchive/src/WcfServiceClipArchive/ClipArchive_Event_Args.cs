/*
 * Immutable event-argument carriers for clip activity in the clip archive. EventArgsClipBase holds
 * the four values every clip report shares (maker id, clip id, status, percent complete).
 * EventArgsClipCreate and EventArgsClipComplete extend it with the details of a started clip and
 * of a finished one. EventArgsClipNew and EventArgsClipDelete derive from EventArgs instead and
 * carry only a clip id. All constructors are internal, so only code in this assembly builds these
 * objects, and every value is fixed at construction and exposed through get-only properties.
 */
using System;

using _calnoTo.Clip;
using _calnoTo.Images;

namespace WcfServiceClipArchive
{
    public class EventArgsClipBase
    {
        private enumClipStatus  m_ClipStatus;
        /// <summary>
        /// Stored as given; the constructor does no range check, so a value outside 0..100 passes
        /// through unchanged.
        /// </summary>
        private int             m_ClipPercentComplete;
        /// <summary>
        /// The Guid.Empty initializers are overwritten by the constructor, so these fields hold
        /// whatever ids the caller passed, Empty included.
        /// </summary>
        private Guid            m_ClipMakerId = Guid.Empty;
        private Guid            m_ClipId = Guid.Empty;

        internal EventArgsClipBase(Guid _ClipMakerId, Guid _ClipId, enumClipStatus _ClipStatus, int _ClipPercentComplete)
        {
            m_ClipMakerId = _ClipMakerId;
            m_ClipId = _ClipId;
            m_ClipStatus = _ClipStatus;
            m_ClipPercentComplete = _ClipPercentComplete;
        }
        public Guid ClipMakerId { get { return m_ClipMakerId; } }
        public Guid ClipId { get { return m_ClipId; } }
        public enumClipStatus ClipStatus { get { return m_ClipStatus; } }
        public int ClipPercentComplete { get { return m_ClipPercentComplete; } }
    }
    /// <summary>
    /// Report for a started clip: it adds where the clip came from, its marker time and comments,
    /// the file it is written to, its group and folder, and the ClipNew flag, all copied from
    /// constructor arguments with no validation.
    /// </summary>
    public class EventArgsClipCreate : EventArgsClipBase
    {
        private enumClipType m_ClipType;

        private String  m_ClipOriginalLocation;
        private long    m_ClipMarkerTime;
        private String  m_ClipComment;

        private String  m_ClipFileName;
        private String  m_ClipFilePath;        

        private Guid    m_ClipGroupId;
        private String  m_ClipGroupComment;

        private Guid    m_ClipFolderId = Guid.Empty;
        
        private bool    m_ClipNew;

        internal EventArgsClipCreate(Guid _ClipMakerId, Guid _ClipId, enumClipStatus _ClipStatus, int _ClipPercentComplete,
                enumClipType _ClipType,
                String _ClipOriginalLocation, long _ClipMarkerTime, String _ClipComment,
                String _ClipFileName, String _ClipFilePath, 
                Guid _ClipGroupId, String _ClipGroupComment, 
                Guid _ClipFolderId,
                bool _ClipNew
                ) : base(_ClipMakerId, _ClipId, _ClipStatus, _ClipPercentComplete)
        {
            m_ClipType = _ClipType;
            m_ClipOriginalLocation = _ClipOriginalLocation;
            m_ClipMarkerTime = _ClipMarkerTime;
            m_ClipComment = _ClipComment;
            m_ClipFileName = _ClipFileName;
            m_ClipFilePath = _ClipFilePath;
            m_ClipGroupId = _ClipGroupId;
            m_ClipGroupComment = _ClipGroupComment;
            m_ClipFolderId = _ClipFolderId;
            m_ClipNew = _ClipNew;
        }

        public enumClipType ClipType { get { return m_ClipType; } }

        public String ClipOriginalLocation { get { return m_ClipOriginalLocation; } }
        public long ClipMarkerTime { get { return m_ClipMarkerTime; } }
        public String ClipComment { get { return m_ClipComment; } }

        public String ClipFileName { get { return m_ClipFileName; } }
        public String ClipFilePath { get { return m_ClipFilePath; } }

        public Guid ClipGroupId { get { return m_ClipGroupId; } }
        public String ClipGroupComment { get { return m_ClipGroupComment; } }

        public Guid ClipFolderId { get { return m_ClipFolderId; } }
        
        public bool ClipNew { get { return m_ClipNew; } }
    }
    /// <summary>
    /// Report for a finished clip: it adds its size, its pixel format, the width, height and
    /// image-size maximums, and a default image, all as passed in.
    /// </summary>
    public class EventArgsClipComplete : EventArgsClipBase
    {
        private Int64 m_ClipSize;

        enumPixelFormat m_ClipPixelType;
        int m_ClipWidthMax;
        int m_ClipHeightMax;
        UInt32 m_ClipImageSizeMax;

        /// <summary>
        /// Stays null if the caller passes null; the getter returns this same array, not a copy, so
        /// a handler that writes into it changes it for every other reader of these args.
        /// </summary>
        Byte[] m_ClipDefaultImage = null;

        internal EventArgsClipComplete(Guid _ClipMakerId, Guid _ClipId, enumClipStatus _ClipStatus, int _ClipPercentComplete, 
            Int64 _ClipSize,
            enumPixelFormat _ClipPixelType, int _ClipWidthMax, int _ClipHeightMax, UInt32 _ClipImageSizeMax, Byte[] _ClipDefaultImage) :
            base(_ClipMakerId, _ClipId, _ClipStatus, _ClipPercentComplete)
        {
            m_ClipSize = _ClipSize;

            m_ClipPixelType = _ClipPixelType;
            m_ClipWidthMax = _ClipWidthMax; 
            m_ClipHeightMax = _ClipHeightMax; 
            m_ClipImageSizeMax = _ClipImageSizeMax;

            m_ClipDefaultImage = _ClipDefaultImage;
        }
        public Int64 ClipSize { get { return m_ClipSize; } }
        public enumPixelFormat ClipPixelType { get { return m_ClipPixelType; } }
        public int ClipWidthMax { get { return m_ClipWidthMax; } }
        public int ClipHeightMax { get { return m_ClipHeightMax; } }
        public UInt32 ClipImageSizeMax { get { return m_ClipImageSizeMax; } }
        public Byte[] ClipDefaultImage { get { return m_ClipDefaultImage; } }
    }
    /// <summary>
    /// Carries only the clip id; unlike the two reports above, this class and EventArgsClipDelete
    /// derive from EventArgs.
    /// </summary>
    public class EventArgsClipNew : EventArgs
    {
        private Guid m_ClipId = Guid.Empty;

        internal EventArgsClipNew(Guid _ClipId)
        {
            m_ClipId = _ClipId;
        }
        public Guid ClipId { get { return m_ClipId; } }
    }
    public class EventArgsClipDelete : EventArgs
    {
        private Guid m_ClipId = Guid.Empty;

        internal EventArgsClipDelete(Guid _ClipId)
        {
            m_ClipId = _ClipId;
        }
        public Guid ClipId { get { return m_ClipId; } }
    }
}
