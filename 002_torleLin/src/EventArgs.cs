/*
 * Declares one clip subclass and a family of notification payload classes used across the engine,
 * camera, lens and clip-archive code. CloudViewShareClip extends Clip. The caller sets ShareId and
 * UserName, and the class keeps the diagnostics sink it is given. When the base class asks for a
 * new-clip acknowledgement, it serializes a share acknowledge command from those values and the
 * inherited clip Id, and sends it through m_ServiceClip. The EventArgs classes only carry values:
 * internal constructors fill private fields, and properties expose them, almost all read-only.
 * Only EventArgsEngineNew and EventArgsAccessStatus derive from System.EventArgs.
 */
using System;

using _calnoTo;
using _calnoTo.Camera;
using _calnoTo.Engine;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Clip;
using _calnoTo.Diagnostics;
using _calnoTo.Images;
using _calnoTo.WcfConnection;
using uint64 = System.UInt64;

namespace _torleLin
{
    /// <summary>
    /// Clip variant whose acknowledgement names a share and a user instead of using the base
    /// acknowledge command. ShareId and UserName should be assigned before the base class triggers
    /// the acknowledgement. Otherwise Guid.Empty and an empty string are serialized into the
    /// command.
    /// </summary>
    class CloudViewShareClip : Clip
    {
        /// <summary>
        /// Set by v_SrcBase_Diagnostics once the base call returns, and used by both error paths in
        /// this class to report exceptions.
        /// </summary>
        private Diagnostics m_Diag = null;
        /// <summary>
        /// Defaults to Guid.Empty, and keeps that value in the command if ShareId is never set.
        /// </summary>
        private Guid m_ShareId = Guid.Empty;
        private string m_UserName = string.Empty;

        /// <summary>
        /// Does no work of its own; all setup is done by Clip, and the share fields keep their
        /// initializers until assigned.
        /// </summary>
        public CloudViewShareClip()
            : base()
        {
        }

        /// <summary>
        /// Internal, so only code in this assembly can read or set it; it is read when the
        /// acknowledge command is built.
        /// </summary>
        internal Guid ShareId
        {
            get { return (m_ShareId); }
            set { m_ShareId = value; }
        }

        /// <summary>
        /// Serialized together with ShareId into the acknowledge command; an unset value is sent as
        /// an empty string.
        /// </summary>
        internal string UserName
        {
            get { return (m_UserName); }
            set { m_UserName = value; }
        }

        /// <summary>
        /// Hook through which the base class hands over its diagnostics sink. The base
        /// implementation runs first, and the reference is stored only after that call returns. If
        /// the base call throws, m_Diag keeps whatever value it held before.
        /// </summary>
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string iMsg;

            // The reference is kept so that later errors, including those in
            // v_CMND_CLIP_REQ_NewAcknowledge, go to the same sink the base class received.
            try { base.v_SrcBase_Diagnostics(_Diagnostics); m_Diag = _Diagnostics; if (m_Diag.Enabled) { }; }
            catch (Exception exSrcClip)
            {
                // The exception is logged as an Error message and not rethrown, so the caller of
                // this override continues as if it succeeded.
                iMsg = string.Format("v_SrcBase_Diagnostics() Exception = {0}", exSrcClip.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, iMsg);
            }
        }

        /// <summary>
        /// Overrides the base acknowledgement step. Builds a CMND_CLIP_SHARE_REQ_NewAcknowledge
        /// from the share id, the user name and the inherited clip Id, and serializes it with
        /// ToByteArray. It then passes the bytes, tagged with the command's EventId, to
        /// m_ServiceClip.Command. The int returned is whatever status Command wrote back through
        /// the ref argument.
        /// </summary>
        protected override int v_CMND_CLIP_REQ_NewAcknowledge()
        {
            string iMsg;
            // Starts at 1 and is passed by ref, so Command can overwrite it. If an exception is
            // caught, the method still returns the current value, which is 1 when Command never
            // assigned it.
            int iStatusInt = 1;

            try
            {
                // Id is inherited from Clip, so the command identifies this clip together with the
                // share and user it belongs to.
                _calnoTo.Clip.CMND_CLIP_SHARE_REQ_NewAcknowledge iCmnd = new _calnoTo.Clip.CMND_CLIP_SHARE_REQ_NewAcknowledge(m_ShareId, m_UserName, Id);
                // The command travels as its EventId plus a byte array; iStatusInt receives the
                // service's status through the ref parameter.
                m_ServiceClip.Command(iCmnd.EventId, iCmnd.ToByteArray(), ref iStatusInt);
            }
            catch (Exception exSrcClip)
            {
                // Failures in building or sending the command are logged and swallowed here; the
                // status returned tells the caller whether the send went through.
                iMsg = string.Format("SrcClip::v_CMND_CLIP_REQ_NewAcknowledge() Exception = {0}", exSrcClip.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, iMsg);
            }
            return (iStatusInt);
        }
    }

    /// <summary>
    /// Notifies that an Engine instance has appeared. Unlike most classes below, it derives from
    /// System.EventArgs.
    /// </summary>
    public class EventArgsEngineNew : EventArgs
    {
        /// <summary>
        /// Holds the reference given to the constructor; no null check is made, so a null engine
        /// would be passed on as is.
        /// </summary>
        private Engine m_NewEngine;

        /// <summary>
        /// Internal constructor, so only this assembly raises this notification.
        /// </summary>
        internal EventArgsEngineNew(Engine _NewEngine) : base()
        {
            m_NewEngine = _NewEngine;
        }

        public Engine NewEngine
        {
            get { return (m_NewEngine); }
        }
    }

    /// <summary>
    /// Pairs an identifier with a WCF connection access status from the WcfConnection namespace.
    /// </summary>
    public class EventArgsAccessStatus : EventArgs
    {
        private Guid m_Id = Guid.Empty;
        private _calnoTo.WcfConnection.enumWcfAccessStatus m_AccessStatus;

        /// <summary>
        /// Both values are stored as given, with no check on the Guid or the enum value.
        /// </summary>
        internal EventArgsAccessStatus(Guid _Id, _calnoTo.WcfConnection.enumWcfAccessStatus _AccessStatus)
        {
            m_Id = _Id;
            m_AccessStatus = _AccessStatus;
        }

        public Guid Id
        {
            get { return (m_Id); }
        }

        public _calnoTo.WcfConnection.enumWcfAccessStatus AccessStatus
        {
            get { return (m_AccessStatus); }
        }
    }

    /// <summary>
    /// Carries only a flag for network availability; it does not derive from EventArgs, like every
    /// class from here on.
    /// </summary>
    public class EventArgsNetworkAvailabilityChange
    {
        private bool m_Available = false;

        internal EventArgsNetworkAvailabilityChange(bool _Available)
        {
            m_Available = _Available;
        }

        public bool Available
        {
            get { return (m_Available); }
        }
    }

    /// <summary>
    /// Reports one data-link test result for a device: a throughput figure, the data size that was
    /// requested, and whether the test marked that size as optimal. All four values are stored
    /// exactly as passed, so zero or negative numbers are not filtered here.
    /// </summary>
    public class EventArgsDataLinkTest
    {
        private Guid m_DeviceId = Guid.Empty;
        /// <summary>
        /// Units follow the property name; the class itself does no conversion between bytes and
        /// kilobytes.
        /// </summary>
        private int m_KiloBytesPerSec = 0;
        private int m_RequestedDataSizeBytes = 0;
        private bool m_OptimalSizeFound = false;

        internal EventArgsDataLinkTest(Guid _DeviceId, int _KiloBytesPerSec, int _RequestedDataSizeBytes, bool _OptimalSizeFound)
        {
            m_DeviceId = _DeviceId;
            m_KiloBytesPerSec = _KiloBytesPerSec;
            m_RequestedDataSizeBytes = _RequestedDataSizeBytes;
            m_OptimalSizeFound = _OptimalSizeFound;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public int KiloBytesPerSec
        {
            get { return (m_KiloBytesPerSec); }
        }

        public int RequestedDataSizeBytes
        {
            get { return (m_RequestedDataSizeBytes); }
        }

        public bool OptimalSizeFound
        {
            get { return (m_OptimalSizeFound); }
        }
    }

    /// <summary>
    /// Failure counterpart of EventArgsDataLinkTest; it carries only the device id, with no
    /// measurement values.
    /// </summary>
    public class EventArgsDataLinkTestFailure
    {
        private Guid m_DeviceId = Guid.Empty;

        internal EventArgsDataLinkTestFailure(Guid _DeviceId)
        {
            m_DeviceId = _DeviceId;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }
    }

    /// <summary>
    /// Carries one live image. The raw bytes are turned into an Image2020 inside the constructor,
    /// so decoding happens when the notification is created, not when a handler reads Image.
    /// </summary>
    public class EventArgsLiveImage
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private Image2020 m_Image;

        /// <summary>
        /// Leaves DeviceId and CameraId at Guid.Empty; code in this assembly can fill them in
        /// afterwards through the internal setters.
        /// </summary>
        internal EventArgsLiveImage(byte[] _ByteArray)
        {
            // Nothing here catches exceptions, so anything Image2020 throws on the supplied bytes
            // reaches the code that creates this object.
            m_Image = new Image2020(_ByteArray);
        }

        /// <summary>
        /// Same decoding as the byte-only constructor, but sets both ids up front.
        /// </summary>
        internal EventArgsLiveImage(Guid _DeviceId, Guid _CameraId, byte[] _ByteArray)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Image = new Image2020(_ByteArray);
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
            // The setter is internal, so handlers outside the assembly see a read-only id.
            internal set { m_DeviceId = value; }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
            internal set { m_CameraId = value; }
        }

        public Image2020 Image
        {
            get { return (m_Image); }
        }
    }

    /// <summary>
    /// Reports both the rate the device is delivering and the rate that was asked for, so a handler
    /// can spot a mismatch, for example requested 30 against actual 25. No relation between the two
    /// values is enforced.
    /// </summary>
    public class EventArgsLiveImageRateChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_ActualLiveImageRate;
        private int m_RequestedLiveImageRate;

        internal EventArgsLiveImageRateChange(Guid _DeviceId, Guid _CameraId, int _ActualLiveImageRate, int _RequestedLiveImageRate)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_ActualLiveImageRate = _ActualLiveImageRate;
            m_RequestedLiveImageRate = _RequestedLiveImageRate;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int ActualLiveImageRate
        {
            get { return (m_ActualLiveImageRate); }
        }

        public int RequestedLiveImageRate
        {
            get { return (m_RequestedLiveImageRate); }
        }
    }

    /// <summary>
    /// Reports a pair of boundary values and a wrapped flag for one camera.
    /// </summary>
    public class EventArgsBoundaries
    {
        private long m_BoundaryUpper;
        private long m_BoundaryLower;
        private bool m_BoundaryWrapped;
        private Guid m_CameraId = Guid.Empty;

        /// <summary>
        /// Unlike most constructors here, this one is public, so code outside the assembly can
        /// create these objects too.
        /// </summary>
        public EventArgsBoundaries(Guid _CameraId, long _BoundaryUpper, long _BoundaryLower, bool _BoundaryWrapped)
        {
            m_CameraId = _CameraId;
            m_BoundaryUpper = _BoundaryUpper;
            m_BoundaryLower = _BoundaryLower;
            m_BoundaryWrapped = _BoundaryWrapped;
        }

        public Guid CameraId { get { return (m_CameraId); } }
        public long BoundaryUpper { get { return (m_BoundaryUpper); } }
        public long BoundaryLower { get { return (m_BoundaryLower); } }
        public bool BoundaryWrapped { get { return (m_BoundaryWrapped); } }
    }

    /// <summary>
    /// Lens status notifications are keyed by EngineId instead of the DeviceId used by the other
    /// camera notifications.
    /// </summary>
    public class EventArgsRemoteLensStatus
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Camera.enumRemoteLensDeviceStatus m_LensStatus;

        internal EventArgsRemoteLensStatus(Guid _EngineId, Guid _CameraId, _calnoTo.Camera.enumRemoteLensDeviceStatus _LensStatus)
        {
            m_EngineId = _EngineId;
            m_CameraId = _CameraId;
            m_LensStatus = _LensStatus;
        }

        public Guid EngineId
        {
            get { return (m_EngineId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Camera.enumRemoteLensDeviceStatus LensStatus
        {
            get { return (m_LensStatus); }
        }
    }

    /// <summary>
    /// Status of a single lens motor; Motor selects which motor MotorStatus refers to.
    /// </summary>
    public class EventArgsRemoteLensMotorStatus
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Camera.enumRemoteLensMotor m_Motor;
        private _calnoTo.Camera.enumRemoteLensMotorStatus m_MotorStatus;

        internal EventArgsRemoteLensMotorStatus(Guid _DeviceId, Guid _CameraId, _calnoTo.Camera.enumRemoteLensMotor _Motor,
                                                _calnoTo.Camera.enumRemoteLensMotorStatus _MotorStatus)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Motor = _Motor;
            m_MotorStatus = _MotorStatus;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Camera.enumRemoteLensMotor Motor
        {
            get { return (m_Motor); }
        }

        public _calnoTo.Camera.enumRemoteLensMotorStatus MotorStatus
        {
            get { return (m_MotorStatus); }
        }
    }

    /// <summary>
    /// Position report for one lens motor, given as a minimum, a maximum and a current value. The
    /// values are stored as given, and nothing here clamps MotorCurrent into the MotorMin..MotorMax
    /// range. A handler that computes a fraction from them must therefore handle Max equal to Min.
    /// </summary>
    public class EventArgsRemoteLensMotorPosition
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Camera.enumRemoteLensMotor m_Motor;
        private int m_MotorMin = 0;
        private int m_MotorMax = 0;
        private int m_MotorCurrent = 0;

        internal EventArgsRemoteLensMotorPosition(Guid _DeviceId, Guid _CameraId, _calnoTo.Camera.enumRemoteLensMotor _Motor,
                                                int _MotorMin, int _MotorMax, int _MotorCurrent)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Motor = _Motor;
            m_MotorMin = _MotorMin;
            m_MotorMax = _MotorMax;
            m_MotorCurrent = _MotorCurrent;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Camera.enumRemoteLensMotor Motor
        {
            get { return (m_Motor); }
        }

        public int MotorMin
        {
            get { return (m_MotorMin); }
        }

        public int MotorMax
        {
            get { return (m_MotorMax); }
        }

        public int MotorCurrent
        {
            get { return (m_MotorCurrent); }
        }
    }

    /// <summary>
    /// Carries the new shutter rate for one camera on one device.
    /// </summary>
    public class EventArgsShutterRateChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_ShutterRate = 0;

        internal EventArgsShutterRateChange(Guid _DeviceId, Guid _CameraId, int _ShutterRate)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_ShutterRate = _ShutterRate;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int ShutterRate
        {
            get { return (m_ShutterRate); }
        }
    }

    /// <summary>
    /// Carries the minimum shutter rate as its own notification, separate from the current rate in
    /// EventArgsShutterRateChange.
    /// </summary>
    public class EventArgsShutterRateMinChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_ShutterRateMin = 0;

        internal EventArgsShutterRateMinChange(Guid _DeviceId, Guid _CameraId, int _ShutterRateMin)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_ShutterRateMin = _ShutterRateMin;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int ShutterRateMin
        {
            get { return (m_ShutterRateMin); }
        }
    }

    /// <summary>
    /// Carries the fixed frame rate setting for one camera.
    /// </summary>
    public class EventArgsFixedFrameRateChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_FixedFrameRate = 0;

        internal EventArgsFixedFrameRateChange(Guid _DeviceId, Guid _CameraId, int _FixedFrameRate)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_FixedFrameRate = _FixedFrameRate;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int FixedFrameRate
        {
            get { return (m_FixedFrameRate); }
        }
    }

    /// <summary>
    /// Gain is a double, unlike the integer settings in the neighbouring classes, so fractional
    /// values pass through unchanged.
    /// </summary>
    public class EventArgsGainChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private double m_Gain = 0;

        internal EventArgsGainChange(Guid _DeviceId, Guid _CameraId, double _Gain)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Gain = _Gain;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public double Gain
        {
            get { return (m_Gain); }
        }
    }

    /// <summary>
    /// Carries the image quality setting as an int, with no range check here.
    /// </summary>
    public class EventArgsImageQualityChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_ImageQuality = 0;

        internal EventArgsImageQualityChange(Guid _DeviceId, Guid _CameraId, int _ImageQuality)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_ImageQuality = _ImageQuality;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int ImageQuality
        {
            get { return (m_ImageQuality); }
        }
    }

    /// <summary>
    /// The buffer duration is unsigned, so it cannot be negative. Its unit is not defined by this
    /// class.
    /// </summary>
    public class EventArgsApproxBufferDurationChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private uint m_ApproxBufferDuration = 0;

        internal EventArgsApproxBufferDurationChange(Guid _DeviceId, Guid _CameraId, uint _ApproxBufferDuration)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_ApproxBufferDuration = _ApproxBufferDuration;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public uint ApproxBufferDuration
        {
            get { return (m_ApproxBufferDuration); }
        }
    }

    /// <summary>
    /// Carries a region-of-interest rectangle as width, height and X/Y offsets. The four values are
    /// stored without any check against sensor size.
    /// </summary>
    public class EventArgsRegionOfInterestChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_Width = 0;
        private int m_Height = 0;
        private int m_OffsetX = 0;
        private int m_OffsetY = 0;

        internal EventArgsRegionOfInterestChange(Guid _DeviceId, Guid _CameraId, int _Width, int _Height, int _OffsetX, int _OffsetY)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Width = _Width;
            m_Height = _Height;
            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int Width
        {
            get { return (m_Width); }
        }

        public int Height
        {
            get { return (m_Height); }
        }

        public int OffsetX
        {
            get { return (m_OffsetX); }
        }

        public int OffsetY
        {
            get { return (m_OffsetY); }
        }
    }

    /// <summary>
    /// Same rectangle fields as EventArgsRegionOfInterestChange, plus the frame rate reported
    /// alongside that rectangle.
    /// </summary>
    public class EventArgsRegionOfInterestEstimate
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private int m_Width = 0;
        private int m_Height = 0;
        private int m_OffsetX = 0;
        private int m_OffsetY = 0;
        private int m_FrameRate = 0;

        internal EventArgsRegionOfInterestEstimate(Guid _DeviceId, Guid _CameraId, int _Width, int _Height, int _OffsetX,
                                                 int _OffsetY, int _FrameRate)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_Width = _Width;
            m_Height = _Height;
            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
            m_FrameRate = _FrameRate;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public int Width
        {
            get { return (m_Width); }
        }

        public int Height
        {
            get { return (m_Height); }
        }

        public int OffsetX
        {
            get { return (m_OffsetX); }
        }

        public int OffsetY
        {
            get { return (m_OffsetY); }
        }

        public int FrameRate
        {
            get { return (m_FrameRate); }
        }
    }

    /// <summary>
    /// Carries three integer GPIO event values keyed by an engine id.
    /// </summary>
    public class EventArgsGpioChange
    {
        private Guid m_EngineId = Guid.Empty;
        private int m_PreEvent = 0;
        private int m_PostEvent = 0;
        private int m_OffsetEvent = 0;

        /// <summary>
        /// The parameter is named _DeviceId, but its value is stored in m_EngineId and read back
        /// through EngineId.
        /// </summary>
        internal EventArgsGpioChange(Guid _DeviceId, int _PreEvent, int _PostEvent, int _OffsetEvent)
        {
            m_EngineId = _DeviceId;
            m_PreEvent = _PreEvent;
            m_PostEvent = _PostEvent;
            m_OffsetEvent = _OffsetEvent;
        }

        public Guid EngineId
        {
            get { return (m_EngineId); }
        }

        public int PreEvent
        {
            get { return (m_PreEvent); }
        }

        public int PostEvent
        {
            get { return (m_PostEvent); }
        }

        public int OffsetEvent
        {
            get { return (m_OffsetEvent); }
        }
    }

    /// <summary>
    /// Uses the camera access status enum, which is separate from the WCF access status carried by
    /// EventArgsAccessStatus.
    /// </summary>
    public class EventArgsRemoteAccessStatusChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Camera.enumCameraAccessStatus m_RemoteAccessStatus;

        internal EventArgsRemoteAccessStatusChange(Guid _DeviceId, Guid _CameraId, _calnoTo.Camera.enumCameraAccessStatus _RemoteAccessStatus)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_RemoteAccessStatus = _RemoteAccessStatus;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Camera.enumCameraAccessStatus RemoteAccessStatus
        {
            get { return (m_RemoteAccessStatus); }
        }
    }

    /// <summary>
    /// The capture state comes from the Engine namespace enum, although the notification is keyed
    /// by device and camera.
    /// </summary>
    public class EventArgsCaptureStateChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Engine.enumCaptureState m_CaptureState;

        internal EventArgsCaptureStateChange(Guid _DeviceId, Guid _CameraId, _calnoTo.Engine.enumCaptureState _CaptureState)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_CaptureState = _CaptureState;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Engine.enumCaptureState CaptureState
        {
            get { return (m_CaptureState); }
        }
    }

    /// <summary>
    /// Carries the state of a camera's data path, keyed by device and camera ids.
    /// </summary>
    public class EventArgsDataPathStateChange
    {
        private Guid m_DeviceId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        private _calnoTo.Camera.enumCameraDataPathState m_DataPathState;

        internal EventArgsDataPathStateChange(Guid _DeviceId, Guid _CameraId, _calnoTo.Camera.enumCameraDataPathState _DataPathState)
        {
            m_DeviceId = _DeviceId;
            m_CameraId = _CameraId;
            m_DataPathState = _DataPathState;
        }

        public Guid DeviceId
        {
            get { return (m_DeviceId); }
        }

        public Guid CameraId
        {
            get { return (m_CameraId); }
        }

        public _calnoTo.Camera.enumCameraDataPathState DataPathState
        {
            get { return (m_DataPathState); }
        }
    }

    /// <summary>
    /// Clip-archive notifications identify the clip by archive id and clip id, not by device and
    /// camera.
    /// </summary>
    public class EventArgsClipNew
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;

        internal EventArgsClipNew(Guid _ClipArchiveId, Guid _ClipId)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }
    }

    /// <summary>
    /// The percentage is stored as given; no 0..100 range is enforced here.
    /// </summary>
    public class EventArgsClipPercentComplete
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private int m_ClipPercentComplete = 0;

        internal EventArgsClipPercentComplete(Guid _ClipArchiveId, Guid _ClipId, int _ClipPercentComplete)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipPercentComplete = _ClipPercentComplete;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public int ClipPercentComplete
        {
            get { return (m_ClipPercentComplete); }
        }
    }

    /// <summary>
    /// Final notification for a clip, with its status taken from the Clip namespace enum.
    /// </summary>
    public class EventArgsClipComplete
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private _calnoTo.Clip.enumClipStatus m_ClipStatus;

        internal EventArgsClipComplete(Guid _ClipArchiveId, Guid _ClipId, _calnoTo.Clip.enumClipStatus _ClipStatus)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipStatus = _ClipStatus;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public _calnoTo.Clip.enumClipStatus ClipStatus
        {
            get { return (m_ClipStatus); }
        }
    }

    /// <summary>
    /// The comment string is stored as passed, so a null argument replaces the empty-string
    /// initializer with null.
    /// </summary>
    public class EventArgsClipCommentChange
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private string m_ClipComment = string.Empty;

        internal EventArgsClipCommentChange(Guid _ClipArchiveId, Guid _ClipId, string _ClipComment)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipComment = _ClipComment;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public string ClipComment
        {
            get { return (m_ClipComment); }
        }
    }

    /// <summary>
    /// Same layout as EventArgsClipCommentChange, but the text is a group comment attached to the
    /// given clip id.
    /// </summary>
    public class EventArgsClipGroupCommentChange
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private string m_ClipGroupComment = string.Empty;

        internal EventArgsClipGroupCommentChange(Guid _ClipArchiveId, Guid _ClipId, string _ClipGroupComment)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
            m_ClipGroupComment = _ClipGroupComment;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public string ClipGroupComment
        {
            get { return (m_ClipGroupComment); }
        }
    }

    /// <summary>
    /// Reports that a set of clips moved into a folder. The constructor copies the id array, so
    /// later changes to the caller's array do not alter the notification. A null array throws
    /// NullReferenceException at the Length read.
    /// </summary>
    public class EventArgsClipMove
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid[] m_ClipIDs;
        private Guid m_ClipFolderId = Guid.Empty;

        internal EventArgsClipMove(Guid _ClipArchiveId, Guid[] _ClipIDs, Guid _ClipFolderId)
        {
            m_ClipArchiveId = _ClipArchiveId;
            // The copy has the same length as the input; an empty input gives an empty array, not
            // null.
            m_ClipIDs = new Guid[_ClipIDs.Length];
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
            m_ClipFolderId = _ClipFolderId;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        /// <summary>
        /// Returns the internal array itself, so a handler that writes into it changes what other
        /// handlers of the same object see.
        /// </summary>
        public Guid[] ClipIDs
        {
            get { return (m_ClipIDs); }
        }

        public Guid ClipFolderId
        {
            get { return (m_ClipFolderId); }
        }
    }

    /// <summary>
    /// Unlike EventArgsClipMove, the id array is kept by reference. Later changes by the caller
    /// show through, and null is accepted.
    /// </summary>
    public class EventArgsClipDelete
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid[] m_ClipIDs;

        internal EventArgsClipDelete(Guid _ClipArchiveId, Guid[] _ClipIDs)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipIDs = _ClipIDs;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid[] ClipIDs
        {
            get { return (m_ClipIDs); }
        }
    }

    /// <summary>
    /// Overall status of a clips-to-zip export. The same Key field appears in all five export
    /// notification classes that follow.
    /// </summary>
    public class EventArgsExportClipsZipFileStatus
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private ClipArchive.enumExportClipStatus m_Status;

        internal EventArgsExportClipsZipFileStatus(Guid _ClipArchiveId, Guid _Key, ClipArchive.enumExportClipStatus _Status)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Key = _Key;
            m_Status = _Status;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid Key
        {
            get { return (m_Key); }
        }

        public ClipArchive.enumExportClipStatus Status
        {
            get { return (m_Status); }
        }
    }

    /// <summary>
    /// Status for one clip added to an export, identified by both the export Key and the ClipId.
    /// </summary>
    public class EventArgsExportClipsZipFileAddStatus
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private ClipArchive.enumExportClipStatus m_Status;

        internal EventArgsExportClipsZipFileAddStatus(Guid _ClipArchiveId, Guid _Key, Guid _ClipId, ClipArchive.enumExportClipStatus _Status)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Key = _Key;
            m_ClipId = _ClipId;
            m_Status = _Status;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid Key
        {
            get { return (m_Key); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public ClipArchive.enumExportClipStatus Status
        {
            get { return (m_Status); }
        }
    }

    /// <summary>
    /// Progress of adding one clip to an export, given as raw byte counts instead of a percentage.
    /// A handler computes the share itself: 2,500,000 of 10,000,000 bytes gives 25 percent.
    /// TotalBytesToTransfer of 0 must be guarded before dividing.
    /// </summary>
    public class EventArgsExportClipsZipFileAddPercent
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private long m_BytesTransferred = 0;
        private long m_TotalBytesToTransfer = 0;

        internal EventArgsExportClipsZipFileAddPercent(Guid _ClipArchiveId, Guid _Key, Guid _ClipId, long _BytesTransferred, long _TotalBytesToTransfer)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Key = _Key;
            m_ClipId = _ClipId;
            m_BytesTransferred = _BytesTransferred;
            m_TotalBytesToTransfer = _TotalBytesToTransfer;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid Key
        {
            get { return (m_Key); }
        }

        public Guid ClipId
        {
            get { return (m_ClipId); }
        }

        public long BytesTransferred
        {
            get { return (m_BytesTransferred); }
        }

        public long TotalBytesToTransfer
        {
            get { return (m_TotalBytesToTransfer); }
        }
    }

    /// <summary>
    /// Status of the copy stage of an export, keyed by archive id and Key but not by clip.
    /// </summary>
    public class EventArgsExportClipsZipFileCopyStatus
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private ClipArchive.enumExportClipStatus m_Status;

        internal EventArgsExportClipsZipFileCopyStatus(Guid _ClipArchiveId, Guid _Key, ClipArchive.enumExportClipStatus _Status)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Key = _Key;
            m_Status = _Status;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid Key
        {
            get { return (m_Key); }
        }

        public ClipArchive.enumExportClipStatus Status
        {
            get { return (m_Status); }
        }
    }

    /// <summary>
    /// Unlike the add-progress class, copy progress arrives as a ready-made integer percentage.
    /// </summary>
    public class EventArgsExportClipsZipFileCopyPercent
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private int m_Percentage = 0;

        internal EventArgsExportClipsZipFileCopyPercent(Guid _ClipArchiveId, Guid _Key, int _Percentage)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Key = _Key;
            m_Percentage = _Percentage;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public Guid Key
        {
            get { return (m_Key); }
        }

        public int Percentage
        {
            get { return (m_Percentage); }
        }
    }

    /// <summary>
    /// Limit and used space are UInt64 through the uint64 alias. A handler computing the remaining
    /// space as limit minus used gets a wrap-around in unchecked code when used exceeds limit. For
    /// example, a limit of 100 and usage of 120 yields a value near UInt64.MaxValue instead of a
    /// negative number.
    /// </summary>
    public class EventArgsDiskSpaceUsedChange
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private uint64 m_DiskSpaceLimit = 0;
        private uint64 m_DiskSpaceUsed = 0;

        internal EventArgsDiskSpaceUsedChange(Guid _ClipArchiveId, uint64 _DiskSpaceLimit, uint64 _DiskSpaceUsed)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_DiskSpaceLimit = _DiskSpaceLimit;
            m_DiskSpaceUsed = _DiskSpaceUsed;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public uint64 DiskSpaceLimit
        {
            get { return (m_DiskSpaceLimit); }
        }

        public uint64 DiskSpaceUsed
        {
            get { return (m_DiskSpaceUsed); }
        }
    }

    /// <summary>
    /// Folders arrives as a single string whose format this class does not parse. ClientId is
    /// carried alongside it without interpretation.
    /// </summary>
    public class EventArgsClipFoldersChange
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private string m_Folders = string.Empty;
        private Guid m_ClientId = Guid.Empty;

        internal EventArgsClipFoldersChange(Guid _ClipArchiveId, string _Folders, Guid _ClientId)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_Folders = _Folders;
            m_ClientId = _ClientId;
        }

        public Guid ClipArchiveId
        {
            get { return (m_ClipArchiveId); }
        }

        public string Folders
        {
            get { return (m_Folders); }
        }

        public Guid ClientId
        {
            get { return (m_ClientId); }
        }
    }
}
