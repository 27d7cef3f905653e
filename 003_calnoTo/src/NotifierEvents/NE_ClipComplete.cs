/*
 * Reports that a clip has finished, with its status, completion percentage, size, pixel format,
 * largest frame dimensions and image size, and a default image as raw bytes. The values
 * constructor fills every field. ToByteArray writes eleven ManagedVariant fields in a fixed order,
 * and m_FromByteArray reads them back by the same indices after checking that field 0 holds this
 * class's event id. The two methods must stay in step: a field added, removed or retyped on one
 * side only shifts or breaks every later index on the other.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipComplete : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid m_ClipId = Guid.Empty;
        Clip.enumClipStatus m_ClipStatus;
        int m_ClipPercentComplete;
        long m_ClipSize;

        /// <summary>
        /// Starts as UNKNOWN, but both constructors overwrite it, so the initializer only shows
        /// through if decoding fails.
        /// </summary>
        Images.enumPixelFormat m_ClipPixelType = Images.enumPixelFormat.UNKNOWN;
        int m_ClipWidthMax;
        int m_ClipHeightMax;
        uint m_ClipImageSizeMax;
        /// <summary>
        /// The caller's array is stored as is, and ClipDefaultImage returns that same array, so
        /// changes to it by either side are visible to the other.
        /// </summary>
        byte[] m_ClipDefaultImage;
        
        public NE_ClipComplete(Guid ClipArchiveId ,Guid _ClipId,Clip.enumClipStatus _ClipStatus,int _ClipPercentComplete,long _ClipSize,
            Images.enumPixelFormat _ClipPixelType, int _ClipWidthMax, int _ClipHeightMax, 
            uint _ClipImageSizeMax, byte[] _ClipDefaultImage)
                                        
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipComplete;

            m_ClipArchiveId = ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipStatus = _ClipStatus;
            m_ClipPercentComplete = _ClipPercentComplete;
            m_ClipSize = _ClipSize;
            m_ClipPixelType = _ClipPixelType;
            m_ClipWidthMax = _ClipWidthMax;
            m_ClipHeightMax = _ClipHeightMax;
            m_ClipImageSizeMax = _ClipImageSizeMax;
            m_ClipDefaultImage = _ClipDefaultImage;
        }

        public NE_ClipComplete(byte[] _Data)
        {
            // The id is set before decoding because m_FromByteArray accepts the bytes only when
            // field 0 equals it.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipComplete;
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
        public int ClipPercentComplete
        {
            get { return m_ClipPercentComplete; }
        }

        public long ClipSize
        {
            get { return m_ClipSize; }
        }

        public Images.enumPixelFormat ClipPixelType
        {
            get { return m_ClipPixelType; }
        }

        public int ClipWidthMax
        {
            get { return m_ClipWidthMax; }
        }

        public int ClipHeightMax
        {
            get { return m_ClipHeightMax; }
        }

        public uint ClipImageSizeMax
        {
            get { return m_ClipImageSizeMax; }
        }

        public byte[] ClipDefaultImage
        {
            get { return m_ClipDefaultImage; }
        }


        public override string ToString()
        {
            string s = "NotifierEvent: Clip Complete";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            // Layout: 0 id, 1 archive Guid, 2 clip Guid, 3 status, 4 percent, 5 size, 6 pixel
            // format, 7 width, 8 height, 9 image size, 10 default image.
            _V.ArrayAddField(m_ByteArrayId);
            
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            _V.ArrayAddField(m_ClipId.ToString());
            // Enums are written as ints; their numeric values, not their names, are what the
            // receiver sees.
            _V.ArrayAddField((int)m_ClipStatus);
            _V.ArrayAddField(m_ClipPercentComplete);
            // Written as a long and read back with a long cast, so sizes beyond the int range
            // survive the round trip.
            _V.ArrayAddField(m_ClipSize);
            _V.ArrayAddField((int)m_ClipPixelType);
            _V.ArrayAddField(m_ClipWidthMax);
            _V.ArrayAddField(m_ClipHeightMax);
            // Kept as uint here and cast back to uint when decoding; the write type and the read
            // cast have to agree.
            _V.ArrayAddField(m_ClipImageSizeMax);
            _V.ArrayAddField(m_ClipDefaultImage);

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            if (_Id == m_ByteArrayId)
            {
                string _ClipArchiveId = (string)_V.GetField(1);
                string _ClipId = (string)_V.GetField(2);
                

                m_ClipStatus = (Clip.enumClipStatus)((int)_V.GetField(3));
                m_ClipPercentComplete = (int)_V.GetField(4);
                // Each cast mirrors the type used in ToByteArray for that index: long for size,
                // uint for image size, byte[] for the image.
                m_ClipSize = (long)_V.GetField(5);

                // Cast straight from int, so a pixel format number with no enum member is kept as
                // is rather than rejected.
                m_ClipPixelType = (Images.enumPixelFormat)((int)_V.GetField(6));
                m_ClipWidthMax=   (int)_V.GetField(7);
                m_ClipHeightMax = (int)_V.GetField(8);
                m_ClipImageSizeMax = (uint)_V.GetField(9);
                m_ClipDefaultImage = (byte[])_V.GetField(10);
                
                // Parsed last; if either Guid string is malformed, the exception comes after the
                // other fields have been assigned.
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
