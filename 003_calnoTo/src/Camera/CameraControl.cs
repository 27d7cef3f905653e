/*
 * Camera reply messages, each converted to and from bytes through a ManagedVariant.Variant. The
 * first five classes hold their own fields. Each one's value constructor fills fields for
 * ToByteArray, which writes the command id as field 0 and the values after it. Its byte
 * constructor sets the same id and then calls m_FromByteArray, which throws ArgumentException
 * unless field 0 matches and otherwise reads the remaining fields by index. The remaining classes
 * add no fields. They pass both of their constructors straight to CMND_CMN_IMAGE_SRC base classes
 * for pixel type, maximum width, height and image size, buffer size by id or time, and image id
 * for a time.
 */
using System;
using ManagedVariant;

using _calnoTo.ByteArrayBaseClass;
using _calnoTo.CommonImageSource;
using _calnoTo.Engine;

using _calnoTo.Images;


namespace _calnoTo.Camera
{
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_AccessStatusGet : ByteArrayBase
    {
        /// <summary>
        /// Sent as an Int32 in field 1. Because NotConfigured is -1, this field can carry a
        /// negative number.
        /// </summary>
        private enumCameraAccessStatus m_AccessStatus;
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_AccessStatusGet(enumCameraAccessStatus _AccessStatus)
        {
            // Id 24 (AccessStatusGet), written first by ToByteArray.
            m_ByteArrayId = (Int32)enumCameraCommands.AccessStatusGet;

            // Stored without checking that the value is a defined member of the enum.
            m_AccessStatus = _AccessStatus;
        }
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_AccessStatusGet(Byte[] _Data)
        {
            // Assigned before parsing because m_FromByteArray compares field 0 of the data with
            // it.
            m_ByteArrayId = (Int32)enumCameraCommands.AccessStatusGet;

            // If the data is rejected, the exception leaves this constructor and no object is
            // created.
            m_FromByteArray(_Data);
        }
        /*---------------------------------------------------------------*/

        public Int32 CommandId
        {
            // Returns the inherited id, which is fixed at 24 for every instance of this class.
            get { return (m_ByteArrayId); }
        }
        /*---------------------------------------------------------------*/

        public enumCameraAccessStatus AccessStatus
        {
            get { return (m_AccessStatus); }
        }
        /*---------------------------------------------------------------*/

        public override string ToString()
        {
            return ("Camera Cmnd Reply: Access Status Get");
        }
        /*---------------------------------------------------------------*/

        public override Byte[] ToByteArray()
        {
            // Two-field layout: 0 is the id and 1 is the access status as an Int32.
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.ArrayAddField((Int32)(m_ByteArrayId));
            MsgContainer.ArrayAddField((Int32)m_AccessStatus);
            return MsgContainer.ToByteArray();
        }
        /*---------------------------------------------------------------*/
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // Field 0 must equal 24. Bytes from a CaptureStateGet reply (27) fail here and go to
            // the throw.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                // Int32 then enum cast. A stored -1 comes back as NotConfigured, and numbers
                // outside the enum pass through unchanged.
                m_AccessStatus = (enumCameraAccessStatus)(Int32)MsgContainer.GetField(1);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_FpgaPropertiesGet : ByteArrayBase
    {
        /// <summary>
        /// Major and minor numbers travel as fields 1 and 2, in that order.
        /// </summary>
        private Int32 m_Major;
        private Int32 m_Minor;
        /// <summary>
        /// Sent as an Int32 in field 3; the enum's values are sparse (0, 4, 6, 7, 9).
        /// </summary>
        private enumCameraType m_CameraType;
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_FpgaPropertiesGet(Int32 _Major, Int32 _Minor, enumCameraType _CameraType)
        {
            // Id 25 (FpgaPropertiesGet).
            m_ByteArrayId = (Int32)enumCameraCommands.FpgaPropertiesGet;

            m_Major = _Major;
            m_Minor = _Minor;
            m_CameraType = _CameraType;
        }
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_FpgaPropertiesGet(Byte[] _Data)
        {
            // Set before the parse, since m_FromByteArray checks field 0 against it.
            m_ByteArrayId = (Int32)enumCameraCommands.FpgaPropertiesGet;

            m_FromByteArray(_Data);
        }
        /*---------------------------------------------------------------*/

        public Int32 CommandId
        {
            // Always 25 for this class.
            get { return (m_ByteArrayId); }
        }
        /*---------------------------------------------------------------*/

        public Int32 Major
        {
            // Value from field 1, or from the constructor argument when built for sending.
            get { return (m_Major); }
        }
        /*---------------------------------------------------------------*/

        public Int32 Minor
        {
            // Value from field 2, or from the constructor argument.
            get { return (m_Minor); }
        }
        /*---------------------------------------------------------------*/

        public enumCameraType CameraType
        {
            // A number received in field 3 that is not one of the listed types still appears here,
            // because the cast does not check it.
            get { return (m_CameraType); }
        }
        /*---------------------------------------------------------------*/

        public override string ToString()
        {
            return ("Discovery Cmnd Reply: Version Get");
        }
        /*---------------------------------------------------------------*/

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 major, 2 minor, 3 camera type as Int32; m_FromByteArray reads
            // indexes 1 to 3 in this order.
            MsgContainer.ArrayAddField((Int32)(m_ByteArrayId));
            MsgContainer.ArrayAddField(m_Major);
            MsgContainer.ArrayAddField(m_Minor);
            MsgContainer.ArrayAddField((Int32)m_CameraType);
            return MsgContainer.ToByteArray();
        }
        /*---------------------------------------------------------------*/
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // Any first field other than 25 leads to the ArgumentException below, before fields 1
            // to 3 are read.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                m_Major = (Int32)MsgContainer.GetField(1);
                m_Minor = (Int32)MsgContainer.GetField(2);
                // Double cast, first to Int32 and then to enumCameraType, mirroring the Int32
                // written by ToByteArray.
                m_CameraType = (enumCameraType)(Int32)MsgContainer.GetField(3);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_ImageSensorTypeGet : ByteArrayBase
    {
        /// <summary>
        /// Sent as an Int32 in field 1.
        /// </summary>
        private enumImageSensorType m_ImageSensorType;
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_ImageSensorTypeGet(enumImageSensorType _ImageSensorType)
        {
            // Takes its id from the ImageSensorType member of enumCameraCommands, value 26.
            m_ByteArrayId = (Int32)enumCameraCommands.ImageSensorType;

            m_ImageSensorType = _ImageSensorType;
        }
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_ImageSensorTypeGet(Byte[] _Data)
        {
            // Must be set before m_FromByteArray, which accepts only data whose field 0 is 26.
            m_ByteArrayId = (Int32)enumCameraCommands.ImageSensorType;

            m_FromByteArray(_Data);
        }
        /*---------------------------------------------------------------*/

        public Int32 CommandId
        {
            // Fixed at 26 for this class.
            get { return (m_ByteArrayId); }
        }
        /*---------------------------------------------------------------*/

        public enumImageSensorType ImageSensorType
        {
            // The enum value as given to the constructor or cast from field 1.
            get { return (m_ImageSensorType); }
        }
        /*---------------------------------------------------------------*/

        public override string ToString()
        {
            return ("Discovery Cmnd Reply: Version Get");
        }
        /*---------------------------------------------------------------*/

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 sensor type as Int32.
            MsgContainer.ArrayAddField((Int32)(m_ByteArrayId));
            MsgContainer.ArrayAddField((Int32)m_ImageSensorType);
            return MsgContainer.ToByteArray();
        }
        /*---------------------------------------------------------------*/
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // A mismatch, such as 25 from an FpgaPropertiesGet reply, throws instead of parsing.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                // The cast from Int32 does not check that the number names a defined member.
                m_ImageSensorType = (enumImageSensorType)(Int32)MsgContainer.GetField(1);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_CaptureStateGet : ByteArrayBase
    {
        /// <summary>
        /// Sent as an Int32 in field 1 after the id.
        /// </summary>
        private enumCaptureState m_CaptureState;
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_CaptureStateGet(enumCaptureState _CaptureState)
        {
            // Id 27 (CaptureStateGet).
            m_ByteArrayId = (Int32)enumCameraCommands.CaptureStateGet;

            m_CaptureState = _CaptureState;
        }
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_CaptureStateGet(Byte[] _Data)
        {
            // Assigned before the parse because the id comparison in m_FromByteArray depends on
            // it.
            m_ByteArrayId = (Int32)enumCameraCommands.CaptureStateGet;

            // Either fills the capture state or throws, so a constructed object never carries an
            // unparsed state.
            m_FromByteArray(_Data);
        }
        /*---------------------------------------------------------------*/

        public Int32 CommandId
        {
            get { return (m_ByteArrayId); }
        }
        /*---------------------------------------------------------------*/

        public enumCaptureState CaptureState
        {
            // Holds the constructor argument or the value cast from field 1.
            get { return (m_CaptureState); }
        }
        /*---------------------------------------------------------------*/

        public override string ToString()
        {
            return ("Camera Cmnd Reply: Capture State Get");
        }
        /*---------------------------------------------------------------*/

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 capture state as Int32.
            MsgContainer.ArrayAddField((Int32)(m_ByteArrayId));
            MsgContainer.ArrayAddField((Int32)(m_CaptureState));
            return MsgContainer.ToByteArray();
        }
        /*---------------------------------------------------------------*/
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // Only data whose field 0 is 27 is parsed; anything else throws.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                // Field 1 is cast to Int32 and then to enumCaptureState.
                m_CaptureState = (enumCaptureState)(Int32)MsgContainer.GetField(1);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_DataPathStateGet : ByteArrayBase
    {
        /// <summary>
        /// Sent as an Int32 in field 1: 0 Unknown, 1 Started, 2 Stopped.
        /// </summary>
        private enumCameraDataPathState m_DataPathState;
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_DataPathStateGet(enumCameraDataPathState _DataPathState)
        {
            // Id 28 (DataPathStateGet), the last camera command below 100.
            m_ByteArrayId = (Int32)enumCameraCommands.DataPathStateGet;

            m_DataPathState = _DataPathState;
        }
        /*---------------------------------------------------------------*/

        public CMND_CAMERA_REPLY_DataPathStateGet(Byte[] _Data)
        {
            // Set before parsing so that the field 0 check compares against 28.
            m_ByteArrayId = (Int32)enumCameraCommands.DataPathStateGet;

            // Throws out of the constructor if the data does not carry id 28.
            m_FromByteArray(_Data);
        }
        /*---------------------------------------------------------------*/

        public Int32 CommandId
        {
            get { return (m_ByteArrayId); }
        }
        /*---------------------------------------------------------------*/

        public enumCameraDataPathState DataPathState
        {
            // Holds the constructor argument or the value read from field 1.
            get { return (m_DataPathState); }
        }
        /*---------------------------------------------------------------*/

        public override string ToString()
        {
            return ("Camera Cmnd Reply: Data Path State Get");
        }
        /*---------------------------------------------------------------*/

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 data path state as Int32.
            MsgContainer.ArrayAddField((Int32)(m_ByteArrayId));
            MsgContainer.ArrayAddField((Int32)m_DataPathState);
            return MsgContainer.ToByteArray();
        }
        /*---------------------------------------------------------------*/
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // For example, a first field of 27 (a CaptureStateGet reply) fails here and throws.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                // A number such as 3, which is outside the enum, is stored as it is, because the
                // cast does not check it.
                m_DataPathState = (enumCameraDataPathState)(Int32)MsgContainer.GetField(1);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_PixelTypeGet : CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_PixelTypeGet(enumPixelFormat _PixelFormat)
            :
            base(_PixelFormat)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_PixelTypeGet(Byte[] _Data)
            :
            base (_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_MaxWidthGet : CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxWidthGet(Int32 _MaxImageWidth)
            :
            base(_MaxImageWidth)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxWidthGet(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_MaxHeightGet : CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxHeightGet(Int32 _MaxImageHeight)
            :
            base(_MaxImageHeight)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxHeightGet(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_MaxImageSizeGet : CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxImageSizeGet(UInt32 _MaxImageSize)
            :
            base(_MaxImageSize)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_MaxImageSizeGet(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REQ_BufferSizeById : CMND_CMN_IMAGE_SRC_REQ_BufferSizeById
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_BufferSizeById(Int64 _BeginImageId, Int64 _EndImageId)
            :
            base(_BeginImageId, _EndImageId)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_BufferSizeById(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_BufferSizeById : CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_BufferSizeById(UInt64 _TotalDataSize, UInt32 _TotalImageCnt)
            :
            base(_TotalDataSize, _TotalImageCnt)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_BufferSizeById(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/

    /*===============================================================*/
    public class CMND_CAMERA_REQ_BufferSizeByTime : CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_BufferSizeByTime(Int64 _BeginImageId, Int64 _EndImageId)
            :
            base(_BeginImageId, _EndImageId)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_BufferSizeByTime(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_BufferSizeByTime : CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_BufferSizeByTime(UInt64 _TotalDataSize, UInt32 _TotalImageCnt)
            :
            base(_TotalDataSize, _TotalImageCnt)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_BufferSizeByTime(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REQ_ImageIdForTime : CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_ImageIdForTime(Int64 _Time, Int64 _PrevImageId)
            :
            base(_Time, _PrevImageId)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REQ_ImageIdForTime(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
    /*===============================================================*/
    public class CMND_CAMERA_REPLY_ImageIdForTime : CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime
    {
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_ImageIdForTime(Int64 _ImageId)
            :
            base(_ImageId)
        {
        }
        /*---------------------------------------------------------------*/
        public CMND_CAMERA_REPLY_ImageIdForTime(Byte[] _Data)
            :
            base(_Data)
        {
        }
        /*---------------------------------------------------------------*/
    }
    /*==============================================================*/
}
