/*
 * Represents one remote camera reached through a ConnectServicevelvaLixera proxy. It caches the
 * camera's settings, forwards requests over the proxy and re-raises camera changes as .NET events.
 * Public request methods take LockPublicFunction and throw if the camera is not accessible or not
 * connected; proxy failures become a logged error plus a failure code or null. Camera changes
 * arrive through i_NotifierEvent, which updates the cached fields and raises the matching event,
 * mostly on a new thread. Two worker threads started by the constructor poll live images and
 * buffer boundaries for connection types other than named pipes, driven by Start, Stop and Exit
 * events. i_Initialize logs through m_Diag and builds the proxy from the connection values, so
 * v_SrcBase_Diagnostics and i_SrcConn_Initialize must run before it.
 */
using System;
using System.Diagnostics;
using System.Linq;

using System.Threading;

using System.ComponentModel;

using System.ServiceModel;
using System.ServiceModel.Channels;


using WcfConnectionLib.ConnectService;
using _calnoTo;
using _calnoTo.NotifierEvents;
using _calnoTo.CommonImageSource;
using _calnoTo.Camera;
using _calnoTo.Engine;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using _calnoTo.Images;
using enumDiagMsgType = _calnoTo.Diagnostics.enumDiagMsgType;

namespace _torleLin
{
    /// <summary>
    /// Public camera handle. Cached values such as Gain or Width are refreshed only by
    /// m_InitializeProperties and by notifier events, never by their getters, so they hold zero or
    /// their field defaults until the first successful initialization.
    /// </summary>
    public class Camera : SrcConnection, ISrcImages, ISrcConnection
    {
        /// <summary>
        /// Indexes into m_DiagProps. Each member names one diagnostics property slot, and NUM,
        /// being last, is the slot count used to size the array in v_SrcBase_Diagnostics.
        /// </summary>
        internal enum DiagProps
        {
            DISPLAY_NAME = 0,
            CAMERA_TYPE,
            IMAGE_SENSOR_TYPE,
            ROI_ENABLE,
            CAPTURE_STATE,
            DATA_PATH_STATE,
            REMOTE_ACCESS_STATUS,
            CAMERA_CONN_STATUS,

            RL_ENABLED,
            RL_MANUFACTURER,
            RL_MODEL,
            RL_HARDWARE_VERSION,
            RL_FIRMWARE_VERSION,
            RL_SOFTWARE_VERSION,
            RL_SUPPORTS_MOTOR_POSITION,
            RL_LENS_STATUS,
            RL_IRIS_STATUS,
            RL_IRIS_MIN,
            RL_IRIS_MAX,
            RL_IRIS_CURRENT,
            RL_FOCUS_STATUS,
            RL_FOCUS_MIN,
            RL_FOCUS_MAX,
            RL_FOCUS_CURRENT,
            RL_ZOOM_STATUS,
            RL_ZOOM_MIN,
            RL_ZOOM_MAX,
            RL_ZOOM_CURRENT,

            NUM
        }

        /// <summary>
        /// Engine identifier given to i_Initialize. It is copied into most outgoing event arguments
        /// alongside the camera Id.
        /// </summary>
        private Guid m_EngineId;
        /// <summary>
        /// Set only from the camera's reply in m_InitDisplayName and null until then, which is also
        /// the value v_SrcBase_Diagnostics registers if it runs first.
        /// </summary>
        private string m_DisplayName;

        // =========================================
        // Image Frame Rate & Shutter Rate Variables
        // =========================================
        protected int[] m_ShutterRates;
        /// <summary>
        /// Current shutter rate, refreshed by m_InitShutterRate and by notifier events.
        /// m_ShutterRateMin is the lower bound that ShutterRateChange checks; no upper bound is
        /// held.
        /// </summary>
        protected int m_ShutterRate;
        protected int m_ShutterRateMin;
        /// <summary>
        /// Fixed frame rate choices and current value from m_InitFrameRate. The notifier handler
        /// stores whatever value the camera reports, including the value sent for the maximum
        /// setting.
        /// </summary>
        protected int[] m_FixedFrameRates;
        protected int m_FixedFrameRate;

        // =========================================
        // ROI-Gain-QualityImage-BufferDuration Variables
        // =========================================
        protected double m_GainMin;
        /// <summary>
        /// Gain limits and step from m_InitGain. GainChange checks only the inclusive bounds, so
        /// with limits 0 and 24, both 0 and 24 are sent.
        /// </summary>
        protected double m_GainMax;
        protected double m_GainInc;
        protected double m_Gain;
        /// <summary>
        /// Image quality limits, step and value. ImageQualityChange applies the same inclusive
        /// bound check as gain.
        /// </summary>
        protected int m_ImageQualityMin;
        protected int m_ImageQualityMax;
        protected int m_ImageQualityInc;
        protected int m_ImageQuality;
        /// <summary>
        /// Filled by m_InitApproxBufferDuration and by the buffer-duration notifier event.
        /// </summary>
        protected uint m_ApproxBufferDuration;

        /// <summary>
        /// Current region of interest, updated by m_InitDimensions and by region-change
        /// notifications. The Min and Max fields below come only from m_InitDimensions, and
        /// RegionOfInterestChange sends its arguments without checking them against these limits.
        /// </summary>
        protected int m_Width;
        protected int m_Height;
        protected int m_OffsetX;
        protected int m_OffsetY;
        protected int m_WidthMax;
        protected int m_HeightMax;
        protected int m_WidthMin;
        protected int m_HeightMin;
        /// <summary>
        /// ROI enable flag from m_InitDimensions, also mirrored into the ROI_ENABLE diagnostics
        /// property.
        /// </summary>
        protected enumROIEnable m_ROIEnable;

        // =========================================
        // Camera Section Variables
        // =========================================
        private enumCameraType m_Type;
        private Version m_FpgaBitFileVersion = new Version(0, 0, 0, 0);
        private enumImageSensorType m_ImageSensorType;
        /// <summary>
        /// Volatile because notifier handlers write these states while other threads read them
        /// through CaptureState, IsOnline and DataPathState.
        /// </summary>
        private volatile enumCaptureState m_CaptureState;
        private volatile enumCameraDataPathState m_DataPathState;

        // RemoteLens Variables
        private enumRemoteLensEnable m_RL_Enable;
        /// <summary>
        /// Remote lens identity fields, written by m_RL_InfoGet only while m_RL_Enable is Enabled;
        /// otherwise they keep their earlier values.
        /// </summary>
        private enumRemoteLensManufacturer m_RL_Manufacturer;
        private int m_RL_Model;
        private string m_RL_HardwareVersion;
        private string m_RL_FirmwareVersion;
        private string m_RL_SoftwareVersion;
        private bool m_RL_SupportsMotorPosition;
        /// <summary>
        /// Lens status, from m_InitRemoteLens or the lens-status notifier event.
        /// </summary>
        private enumRemoteLensDeviceStatus m_RL_Status;
        /// <summary>
        /// Per-motor arrays indexed by (int)enumRemoteLensMotor and allocated in i_Initialize with
        /// one slot per enum value. Before that they are null: the Zoom, Focus and Iris status
        /// getters throw, while RemoteLensMotorPosition and RemoteLensMotorStatus catch the error
        /// and return Failure.
        /// </summary>
        protected enumRemoteLensMotorStatus[] m_RL_MotorStatus;
        /// <summary>
        /// Minimum, maximum and current motor positions, written only through
        /// m_RL_MotorPositionUpdate.
        /// </summary>
        private int[] m_RL_MotorPositionMin;
        private int[] m_RL_MotorPositionMax;
        private int[] m_RL_MotorPositionCurrent;
        // =========================================
        // Live Image Variables
        // =========================================
        private int m_LiveImageRate = -1;
        private int m_LiveImageRateRequest = -1;

        // =========================================
        // Remote Access
        // =========================================
        protected enumCameraAccessStatus m_RemoteAccessStatus = enumCameraAccessStatus.Accessible;

        // =========================================
        // Wcf Connection
        // =========================================
        ConnectServicevelvaLixera m_ServicevelvaLixera;

        // =========================================
        // Diagnostics
        // =========================================
        private Diagnostics m_Diag;
        /// <summary>
        /// Property handles returned by m_Diag.AddProperty, indexed by DiagProps. Sized in
        /// v_SrcBase_Diagnostics and left all zero when diagnostics are disabled.
        /// </summary>
        private int[] m_DiagProps;

        // =========================================
        // Live Image Thread & Variables
        // =========================================
        Thread m_LiveImagesThread;
        /// <summary>
        /// Signals for the live image thread. The values double as indices into m_LiveImagesWO.
        /// Exit is 0 because WaitHandle.WaitAny reports the lowest signalled index, so an Exit set
        /// together with Start or Stop wins.
        /// </summary>
        enum enumThreadLiveImagesEvents
        {
            Exit = 0,
            Stop,
            Start,

            NumEvents,
        }
        /// <summary>
        /// Auto-reset events, so each Set wakes the polling thread once and then clears itself.
        /// Created in m_LiveImagesCreate.
        /// </summary>
        AutoResetEvent[] m_LiveImagesWO;
        /// <summary>
        /// Milliseconds between polled images, computed as 1000 / m_LiveImageRate; at 10 images per
        /// second it is 100.
        /// </summary>
        private int m_LiveImageRateTimeDelta;
        /// <summary>
        /// Counts polling passes that slept to hold the rate; reset whenever the rate changes.
        /// </summary>
        private int m_LiveImageAdjustmentCounter = 0;
        // =========================================
        // Boundaries Thread & Variables
        // =========================================
        Thread m_BoundariesThread;
        /// <summary>
        /// Same layout and Exit-first ordering as the live image events, used by the boundary
        /// thread.
        /// </summary>
        enum enumThreadBoundariesEvents
        {
            Exit = 0,
            Stop,
            Start,

            NumEvents,
        }
        /// <summary>
        /// Auto-reset events for t_BoundariesRequest, created in m_BoundariesCreate.
        /// </summary>
        AutoResetEvent[] m_BoundariesWO;

        /// <summary>
        /// Subscriber events. Each is raised through its e_ method, which skips the call while
        /// SrcConn_Shutdown is set and discards any exception a subscriber throws.
        /// </summary>
        public event LiveImageEventHandler OnLiveImageHandler;
        public event BoundariesEventHandler OnBoundariesHandler;
        public event RemoteLensStatusEventHandler OnRemoteLensStatusHandler;
        public event RemoteLensMotorStatusEventHandler OnRemoteLensMotorStatusHandler;
        public event RemoteLensMotorPositionEventHandler OnRemoteLensMotorPositionHandler;

        public event ShutterRateChangeEventHandler OnShutterRateChangeHandler;
        public event ShutterRateMinChangeEventHandler OnShutterRateMinChangeHandler;
        public event FixedFrameRateChangeEventHandler OnFixedFrameRateChangeHandler;

        public event GainChangeEventHandler OnGainChangeHandler;
        public event ImageQualityChangeEventHandler OnImageQualityChangeHandler;
        public event ApproxBufferDurationChangeEventHandler OnApproxBufferDurationChangeHandler;
        public event RegionOfInterestChangeEventHandler OnRegionOfInterestChangeHandler;
        public event RegionOfInterestEstimateEventHandler OnRegionOfInterestEstimateHandler;

        public event RemoteAccessStatusChangeEventHandler OnRemoteAccessStatusChangeHandler;
        public event CaptureStateChangeEventHandler OnCaptureStateChangeHandler;
        public event DataPathStateChangeEventHandler OnDataPathStateChangeHandler;

        /// <summary>
        /// Starts both polling threads at once; each blocks on its events with no timeout until
        /// Start or Exit is set. They are created as foreground threads, so the process keeps
        /// running until Dispose signals Exit.
        /// </summary>
        internal Camera()
        {
            m_LiveImagesCreate();
            m_BoundariesCreate();
        }

        /// <summary>
        /// Thread entry for live image notification. The argument arrives as object so the method
        /// fits ParameterizedThreadStart, and is cast back to EventArgsLiveImage. Any exception,
        /// including a bad cast or one thrown by a subscriber, is swallowed so the notification
        /// thread ends quietly.
        /// </summary>
        internal void e_LiveImage(object _Param)
        {

            try
            {
                if (OnLiveImageHandler != null && !SrcConn_Shutdown)
                {
                    OnLiveImageHandler(this, (EventArgsLiveImage)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same pattern as e_LiveImage for boundary notifications. It is started on new threads by
        /// both the push handler and the polling thread.
        /// </summary>
        internal void e_Boundaries(object _Param)
        {
            try
            {
                if (OnBoundariesHandler != null && !SrcConn_Shutdown)
                {
                    OnBoundariesHandler(this, (EventArgsBoundaries)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Raises the lens status event. Unlike most e_ methods, it is called directly from
        /// m_NE_RemoteLensStatusHandler, so subscribers run on the notifier's thread.
        /// </summary>
        internal void e_RemoteLensStatus(object _Param)
        {
            try
            {
                if (OnRemoteLensStatusHandler != null && !SrcConn_Shutdown)
                {
                    OnRemoteLensStatusHandler(this, (EventArgsRemoteLensStatus)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Also called directly, from m_NE_RemoteLensMotorStatusHandler, so it runs on the
        /// notifier's thread.
        /// </summary>
        internal void e_RemoteLensMotorStatus(object _Param)
        {
            try
            {
                if (OnRemoteLensMotorStatusHandler != null && !SrcConn_Shutdown)
                {
                    OnRemoteLensMotorStatusHandler(this, (EventArgsRemoteLensMotorStatus)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Called directly from m_NE_RemoteLensMotorPositionHandler after the cached positions are
        /// updated, so a subscriber calling RemoteLensMotorPosition sees the new values.
        /// </summary>
        internal void e_RemoteLensMotorPosition(object _Param)
        {
            try
            {
                if (OnRemoteLensMotorPositionHandler != null && !SrcConn_Shutdown)
                {
                    OnRemoteLensMotorPositionHandler(this, (EventArgsRemoteLensMotorPosition)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs on its own thread, started by m_NE_ShutterRateChangeHandler. Because every change
        /// gets a separate thread, two quick changes can reach subscribers in either order.
        /// </summary>
        internal void e_ShutterRateChange(object _Param)
        {
            try
            {
                if (OnShutterRateChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnShutterRateChangeHandler(this, (EventArgsShutterRateChange)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Minimum shutter rate event, dispatched on a new thread. ShutterRateChange validates
        /// against the m_ShutterRateMin value stored just before this is raised.
        /// </summary>
        internal void e_ShutterRateMinChange(object _Param)
        {
            try
            {
                if (OnShutterRateMinChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnShutterRateMinChangeHandler(this, (EventArgsShutterRateMinChange)_Param);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Fixed frame rate event; the handler stores the value before starting this thread.
        /// </summary>
        internal void e_FixedFrameRateChange(object _Param)
        {
            try
            {
                if (OnFixedFrameRateChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnFixedFrameRateChangeHandler(this, (EventArgsFixedFrameRateChange)_Param);
                }

            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// Gain event on its own thread; m_Gain already holds the new value when it runs.
        /// </summary>
        internal void e_GainChange(object _Param)
        {
            try
            {
                if (OnGainChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnGainChangeHandler(this, (EventArgsGainChange)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Image quality event, using the same thread-per-event dispatch.
        /// </summary>
        internal void e_ImageQualityChange(object _Param)
        {
            try
            {
                if (OnImageQualityChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnImageQualityChangeHandler(this, (EventArgsImageQualityChange)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Buffer duration event, using the same thread-per-event dispatch.
        /// </summary>
        internal void e_ApproxBufferDurationChange(object _Param)
        {
            try
            {
                if (OnApproxBufferDurationChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnApproxBufferDurationChangeHandler(this, (EventArgsApproxBufferDurationChange)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Region of interest change event; the four ROI fields are written before the thread
        /// starts.
        /// </summary>
        internal void e_RegionOfInterestChange(object _Param)
        {
            try
            {
                if (OnRegionOfInterestChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnRegionOfInterestChangeHandler(this, (EventArgsRegionOfInterestChange)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Estimate event. Unlike the change event, it leaves the cached ROI untouched and only
        /// forwards the notified size, offset and frame rate.
        /// </summary>
        internal void e_RegionOfInterestEstimate(object _Param)
        {
            try
            {
                if (OnRegionOfInterestEstimateHandler != null && !SrcConn_Shutdown)
                {
                    OnRegionOfInterestEstimateHandler(this, (EventArgsRegionOfInterestEstimate)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Remote access event. The status it carries is read from RemoteAccessStatus after the
        /// handler has updated or re-initialized it.
        /// </summary>
        internal void e_RemoteAccessStatusChange(object _Param)
        {
            try
            {
                if (OnRemoteAccessStatusChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnRemoteAccessStatusChangeHandler(this, (EventArgsRemoteAccessStatusChange)_Param);
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Capture state event. CaptureState was set first, so its diagnostics property already
        /// shows the new state.
        /// </summary>
        internal void e_CaptureStateChange(object _Param)
        {
            try
            {
                if (OnCaptureStateChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnCaptureStateChangeHandler(this, (EventArgsCaptureStateChange)_Param);
                }

            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Data path state event, dispatched like the capture state event.
        /// </summary>
        internal void e_DataPathStateChange(object _Param)
        {
            try
            {
                if (OnDataPathStateChangeHandler != null && !SrcConn_Shutdown)
                {
                    OnDataPathStateChangeHandler(this, (EventArgsDataPathStateChange)_Param);
                }

            }
            catch (Exception)
            { }
        }



        // =============================================================================================================
        //
        //              ISrcConnection Implementation
        //
        // =============================================================================================================

        public void Shutdown()
        {
            string narrative;
            try
            {

                // Delegates to the base shutdown; exceptions are logged, not rethrown.
                v_SrcConn_Shutdown();

            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::Shutdown() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        /// <summary>
        /// Stops both polling threads, then disposes the proxy and the diagnostics object. Each
        /// thread join waits at most five seconds, so Dispose can return while a thread is still
        /// finishing a request.
        /// </summary>
        public void Dispose()
        {

            string narrative;
            try
            {
                // clean up what we've allocated with LiveImagesCreate()
                m_LiveImagesRelease();
                m_BoundariesRelease();
                //----------------------------------------------
                if (m_ServicevelvaLixera != null)
                {
                    m_ServicevelvaLixera.Dispose();
                }

                m_Diag.Dispose();

            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::Dispose() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }

        }

        /// <summary>
        /// Accessible only when the base connection says so and the camera itself last reported
        /// Accessible; either side alone can make it false.
        /// </summary>
        public override bool IsAccessible
        {
            get
            {
                if (base.IsAccessible == false ||
                    m_RemoteAccessStatus != enumCameraAccessStatus.Accessible)
                {
                    return false;
                }
                return true;
            }
        }

        public Guid EngineId { get { return m_EngineId; } }
        public string DisplayName { get { return m_DisplayName; } }


        // RemoteLensStatus
        public enumRemoteLensEnable RemoteLensEnable { get { return m_RL_Enable; } }
        public enumRemoteLensDeviceStatus RemoteLensStatus { get { return m_RL_Status; } }
        public enumRemoteLensManufacturer RemoteLensManufacturer { get { return m_RL_Manufacturer; } }
        public int RemoteLensModel { get { return m_RL_Model; } }
        public string RemoteLensHardwareVersion { get { return m_RL_HardwareVersion; } }
        public string RemoteLensFirmwareVersion { get { return m_RL_FirmwareVersion; } }
        public string RemoteLensSoftwareVersion { get { return m_RL_SoftwareVersion; } }
        public bool RemoteLensSupportsMotorPosition { get { return m_RL_SupportsMotorPosition; } }
        /// <summary>
        /// These index m_RL_MotorStatus, which is null until i_Initialize allocates it.
        /// </summary>
        public enumRemoteLensMotorStatus RemoteLensZoomStatus { get { return m_RL_MotorStatus[(int)enumRemoteLensMotor.Zoom]; } }
        public enumRemoteLensMotorStatus RemoteLensFocusStatus { get { return m_RL_MotorStatus[(int)enumRemoteLensMotor.Focus]; } }
        public enumRemoteLensMotorStatus RemoteLensIrisStatus { get { return m_RL_MotorStatus[(int)enumRemoteLensMotor.Iris]; } }

        // ShutterRate
        public int ShutterRate { get { return m_ShutterRate; } }
        public int ShutterRateMin { get { return m_ShutterRateMin; } }
        public int[] ShutterRates { get { return m_ShutterRates; } }

        // FixedFrameRate
        public int FixedFrameRate { get { return m_FixedFrameRate; } }
        public int[] FixedFrameRates { get { return m_FixedFrameRates; } }

        // Gain
        public double GainMin { get { return m_GainMin; } }
        public double GainMax { get { return m_GainMax; } }
        public double GainInc { get { return m_GainInc; } }
        public double Gain { get { return m_Gain; } }
        // ImageQuality
        public int ImageQualityMin { get { return m_ImageQualityMin; } }
        public int ImageQualityMax { get { return m_ImageQualityMax; } }
        public int ImageQualityInc { get { return m_ImageQualityInc; } }
        public int ImageQuality { get { return m_ImageQuality; } }
        // Region of Interest
        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }
        public int OffsetX { get { return m_OffsetX; } }
        public int OffsetY { get { return m_OffsetY; } }
        public int WidthMax { get { return m_WidthMax; } }
        public int HeightMax { get { return m_HeightMax; } }
        public int WidthMin { get { return m_WidthMin; } }
        public int HeightMin { get { return m_HeightMin; } }
        public enumROIEnable ROIEnable { get { return m_ROIEnable; } }
        // BufferDuration
        public uint ApproxBufferDuration { get { return m_ApproxBufferDuration; } }
        // Camera
        public Version FpgaBitFileVersion { get { return m_FpgaBitFileVersion; } }
        public enumCameraType Type { get { return m_Type; } }
        public enumImageSensorType ImageSensorType { get { return m_ImageSensorType; } }

        /// <summary>
        /// The private setter keeps the diagnostics property in step with each state change; all
        /// writes in the class go through it.
        /// </summary>
        public enumCaptureState CaptureState
        {
            get { return m_CaptureState; }
            private set
            {
                m_CaptureState = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CAPTURE_STATE], m_CaptureState.ToString());
            }
        }

        /// <summary>
        /// True only when the capture state is Online. Every read also sends an Info diagnostics
        /// message, so each poll produces one message.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                bool isOnline = false;

                if (m_CaptureState == enumCaptureState.Online)
                {
                    isOnline = true;
                }

                string narrative = string.Format("Camera::IsOnline = {0}", isOnline.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                return isOnline;
            }
        }

        /// <summary>
        /// Private setter that, like CaptureState, also updates the diagnostics property. It is fed
        /// by the access status command reply, notifier events and i_AccessStatusUpdate.
        /// </summary>
        public enumCameraAccessStatus RemoteAccessStatus
        {
            get { return m_RemoteAccessStatus; }
            private set
            {
                m_RemoteAccessStatus = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.REMOTE_ACCESS_STATUS], m_RemoteAccessStatus.ToString());
            }
        }

        /// <summary>
        /// Same setter pattern, for the data path state.
        /// </summary>
        public enumCameraDataPathState DataPathState
        {
            get { return m_DataPathState; }
            private set
            {
                m_DataPathState = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.DATA_PATH_STATE], m_DataPathState.ToString());
            }
        }

        // =========================================
        // Connection Events
        // =========================================
        private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            string narrative;
            try
            {
                // Mirrors the proxy's connection status into diagnostics only. The base
                // ConnectionStatus is changed through i_ConnectionStatusUpdate instead.
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CAMERA_CONN_STATUS], _Event.WcfConnectionStatus.ToString());
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_OnConnectionStatusHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        /// <summary>
        /// Push path for live images, wired in i_Initialize. The raw bytes from the proxy are
        /// wrapped with the engine and camera ids and handed to a new thread, so the proxy's
        /// callback returns without waiting on subscribers.
        /// </summary>
        private void m_OnLiveImageDataHandler(object Sender, EventArgsLiveImageData e)
        {
            EventArgsLiveImage eCam = new EventArgsLiveImage(m_EngineId, this.Id, e.Data);
            Thread notify = new Thread(e_LiveImage);
            notify.Start(eCam);
        }

        /// <summary>
        /// Push path for boundaries. These event arguments carry the camera Id but no engine id.
        /// </summary>
        private void m_OnBoundariesDataHandler(object Sender, EventArgsBoundariesData e)
        {
            EventArgsBoundaries eCam = new EventArgsBoundaries(this.Id, e.BoundaryUpper, e.BoundaryLower,
                                                                e.BoundaryWrapped);
            Thread notify = new Thread(e_Boundaries);
            notify.Start(eCam);
        }

        // =====================================================
        //          CONNECT-DISCONNECT Wcf services
        // =====================================================

        public override bool Connect(ref enumRetCodes _RetCode)
        {
            string narrative;
            bool isConnected = false;

            // Failure is stored up front, so every early return and caught exception leaves the
            // caller with Failure.
            _RetCode = enumRetCodes.Failure;

            // LockPublicFunction serializes this with the other public requests and with both
            // polling threads, which take the same lock before using the proxy.
            lock (LockPublicFunction)
            {
                try
                {

                    // These refusals return false without throwing. The request methods below
                    // instead throw InvalidOperationException when access or connection is
                    // missing.
                    if (ConnectionStatus == enumWcfConnectionStatus.NotAllowed)
                    {
                        m_Diag.SendMsg(enumDiagMsgType.Error, "Camera::Connect() failed ConnectionStatus == NotAllowed");
                        return(false);
                    }
                    if (AccessStatus != enumWcfAccessStatus.Accessible)
                    {
                        m_Diag.SendMsg(enumDiagMsgType.Error, "Camera::Connect() failed AccessStatus != Accessible");
                        return(false);
                    }
                    narrative = string.Format("Camera:: Connect() called");
                    m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                    if (m_ServicevelvaLixera.Connect() == enumWcfConnectionStatus.Connected)
                    {
                        // The connection type is taken from the proxy after connecting. The polling
                        // checks in the live image and boundary calls depend on it.
                        m_UpdateWcfConnectionType();

                        // The second argument asks for a ConnectionStatusChanged notification,
                        // which is sent on a new thread only if the base update returns true.
                        i_ConnectionStatusUpdate(enumWcfConnectionStatus.Connected, true);

                        _RetCode = enumRetCodes.Success;

                        isConnected = true;
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::Connect() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (isConnected);
        }

        public override void Disconnect()
        {
            string narrative;
            lock (LockPublicFunction)
            {
                try
                {
                    // Nothing else is done unless the camera is accessible and connecting is
                    // allowed. In that case the proxy is disconnected and the status is set to
                    // NotConnected with an event.
                    m_Diag.SendMsg(enumDiagMsgType.Info, "Camera::Disconnect() called");

                    if (AccessStatus == enumWcfAccessStatus.Accessible &&
                        ConnectionStatus != enumWcfConnectionStatus.NotAllowed)
                    {
                        i_ServiceDisconnect();

                        i_ConnectionStatusUpdate(enumWcfConnectionStatus.NotConnected, true);
                    }

                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::Disconnect() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
        }

        // =====================================================
        //          Wcf services
        // =====================================================

        public Image2020 LiveImageRequest()
        {
            string narrative;
            Image2020 rtnImage = null;

            byte[] reply = null;
            int rc = (int)enumRetCodes.Failure;

            m_Diag.SendMsg(enumDiagMsgType.Info, "Camera::LiveImageRequest() called");
            lock (LockPublicFunction)
            {
                // These checks throw inside the lock; the lock statement still releases it.
                // Because they sit outside the try, the exception reaches the caller unchanged.
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // An image is built only when rc is Success; otherwise, or on an exception,
                    // the method returns null.
                    reply = m_ServicevelvaLixera.LiveImageRequest(ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        rtnImage = new Image2020(reply);
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::LiveImageRequest() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (rtnImage);
        }

        // returns 0 OR RetCode
        public int LiveImageStart(int _LiveImageRateRequest)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;


            m_Diag.SendMsg(enumDiagMsgType.Info, "Camera::LiveImageStart() called");
            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                // Only an upper limit of 25 is checked. A rate of 0 is later raised to 1 by
                // m_LiveImageRateChange.
                if (_LiveImageRateRequest > 25)
                {
                    throw new System.ArgumentOutOfRangeException("_LiveImageRateRequest out of range");
                }
                try
                {
                    // rc reflects only the service call. The local thread is signalled even when
                    // the service returned a failure code.
                    m_ServicevelvaLixera.LiveImageStart(_LiveImageRateRequest, ref rc);
                    // The local polling thread is driven for NetTcp and HTTP connections. Over named
                    // pipes the service pushes the images, so only the service call is made.
                    if (CurrentWcfConnectionType != enumWcfConnectionType.NamedPipes)
                    {
                        // update variables
                        m_LiveImageRateRequest = _LiveImageRateRequest;
                        // adjust rate variable
                        m_LiveImageRateChange(m_LiveImageRateRequest);
                        // start the thread rolling
                        m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Start].Set();
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::LiveImageStart() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        // returns 0 OR RetCode
        public int LiveImageStop()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            m_Diag.SendMsg(enumDiagMsgType.Info, "Camera::LiveImageStop() called");
            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    m_ServicevelvaLixera.LiveImageStop();
                    // When polling, the rate is set to -1 and the polling thread is parked.
                    if (CurrentWcfConnectionType != enumWcfConnectionType.NamedPipes)
                    {
                        // adjust rate variable
                        m_LiveImageRateChange(-1);
                        // stop the thread
                        m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Stop].Set();
                    }
                    // rc becomes 0 once the stop call returns without throwing; the stop call
                    // gives back no result of its own.
                    rc = 0;
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::LiveImageStop() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return(rc);
        }

        // returns 0 OR RetCode
        public int BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower,
                                    ref bool _BoundaryWrapped)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // The ref values are filled directly by the proxy. This method adds only the
                    // access checks and error logging.
                    m_ServicevelvaLixera.BoundariesRequest(
                        ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::BoundariesRequest() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (rc);
        }

        // returns 0 OR RetCode
        public int BoundariesStart()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // rc is the service result; the local polling below starts regardless of its
                    // value.
                    m_ServicevelvaLixera.BoundariesStart(ref rc);
                    // NetTcp and HTTP connections start the local one-second boundary polling.
                    if (CurrentWcfConnectionType != enumWcfConnectionType.NamedPipes)
                    {
                        m_BoundariesWO[(int)enumThreadBoundariesEvents.Start].Set();
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::BoundariesStart() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return(rc);
        }

        // returns 0 OR RetCode
        public int BoundariesStop()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    m_ServicevelvaLixera.BoundariesStop(ref rc);
                    // Parks the one-second boundary polling again; a later Start resumes it.
                    if (CurrentWcfConnectionType != enumWcfConnectionType.NamedPipes)
                    {
                        m_BoundariesWO[(int)enumThreadBoundariesEvents.Stop].Set();
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::BoundariesStop() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return(rc);
        }

        /// <summary>
        /// The reply is parsed as a multi-image buffer, and only its first image is returned. An
        /// empty set or any failure gives null, and _RetCode holds the service result.
        /// </summary>
        public BufferImage2020 ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode)
        {
            string narrative;
            byte[] reply = null;
            MultiBufferImage2020 mImage = null;
            BufferImage2020 rtnImage = null;
            _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    reply = m_ServicevelvaLixera.ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        mImage = new MultiBufferImage2020(reply);
                        if (mImage.BufferImage2020s.Length != 0)
                        {
                            rtnImage = mImage.BufferImage2020s[0];
                        }
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageByTime() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (rtnImage);
        }

        // Returns NULL image if fails
        public MultiBufferImage2020 ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode)
        {
            string narrative;
            byte[] reply = null;
            MultiBufferImage2020 mImage = null;
            _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // Unlike the single-image methods, this returns the whole
                    // MultiBufferImage2020. A Success with a null reply is logged rather than
                    // parsed.
                    reply = m_ServicevelvaLixera.ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        if (reply != null)
                        {
                            mImage = new MultiBufferImage2020(reply);
                        }
                        else
                        {
                            narrative = string.Format("Camera::ImageByOffset() returned NULL\rOffset = {0}\rNumImages = {1}\rPrev Image Id = {2}",
                                                    _Offset, _NumImages, _PrevImageId);
                            m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                        }
                    }
                    else
                    {
                        narrative = string.Format("Camera::ImageByOffset() RetCode = {0}\rOffset = {1}\rNumImages = {2}\rPrev Image Id = {3}",
                            ((enumRetCodes)_RetCode).ToString(), _Offset, _NumImages, _PrevImageId);
                        m_Diag.SendMsg(enumDiagMsgType.Error, narrative);

                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageByOffset() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (mImage);
        }

        /// <summary>
        /// Uses the same first-image rule as ImageByTime. Its exceptions go to
        /// System.Diagnostics.Trace instead of the diagnostics object.
        /// </summary>
        public BufferImage2020 ImageById(long _ImageId, ref int _RetCode)
        {
            string narrative;
            byte[] reply = null;
            MultiBufferImage2020 mImage = null;
            BufferImage2020 rtnImage = null;

            _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    reply = m_ServicevelvaLixera.ImageById(_ImageId, ref _RetCode);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        mImage = new MultiBufferImage2020(reply);
                        if (mImage.BufferImage2020s.Length != 0)
                        {
                            rtnImage = mImage.BufferImage2020s[0];
                        }
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageById() Exception = {0}", e.Message);
                    System.Diagnostics.Trace.WriteLine(narrative);
                }
            }
            return (rtnImage);
        }

        /// <summary>
        /// Asks for the upper image with no arguments and returns the first image of the reply, or
        /// null.
        /// </summary>
        public BufferImage2020 ImageUpper(ref int _RetCode)
        {
            string narrative;
            byte[] reply = null;
            MultiBufferImage2020 mImage = null;
            BufferImage2020 rtnImage = null;

            _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    reply = m_ServicevelvaLixera.ImageUpper(ref _RetCode);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        mImage = new MultiBufferImage2020(reply);
                        if (mImage.BufferImage2020s.Length != 0)
                        {
                            rtnImage = mImage.BufferImage2020s[0];
                        }
                    }

                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageByOffset() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (rtnImage);
        }

        /// <summary>
        /// Passes offset and count to the service but, like ImageUpper, returns only the first
        /// image of the reply.
        /// </summary>
        public BufferImage2020 ImageLower(int _Offset, int _NumImages, ref int _RetCode)
        {
            string narrative;
            byte[] reply = null;
            MultiBufferImage2020 mImage = null;
            BufferImage2020 rtnImage = null;

            _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    reply = m_ServicevelvaLixera.ImageLower(_Offset, _NumImages, ref _RetCode);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        mImage = new MultiBufferImage2020(reply);
                        if (mImage.BufferImage2020s.Length != 0)
                        {
                            rtnImage = mImage.BufferImage2020s[0];
                        }
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageLower() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return (rtnImage);
        }

        public int MakeClip(Int64 _BeginTime, Int64 _EndTime, Int64 _MarkerTime, Guid _GroupId, Guid _FolderId)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // The request object serializes the clip times and the group and folder ids
                    // into the command payload. The reply bytes are ignored, and only rc is
                    // returned.
                    CMND_CAMERA_REQ_MakeClip request = new CMND_CAMERA_REQ_MakeClip(_BeginTime, _EndTime, _MarkerTime, _GroupId, _FolderId);

                    m_ServicevelvaLixera.Command(17, request.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::MakeClip() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return(rc);
        }


        // start/end by ImageId
        public int GetDataSizeById(Int64 _BeginId, Int64 _EndId, out UInt64 _DataSize, out UInt32 _ImageCnt)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            // The out values are zeroed first, so a failed return reports 0 bytes and 0 images.
            _DataSize = 0;
            _ImageCnt = 0;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    CMND_CAMERA_REQ_BufferSizeById request = new CMND_CAMERA_REQ_BufferSizeById(_BeginId, _EndId);

                    // The reply is decoded only on Success, and its totals are copied to the out
                    // parameters.
                    reply = m_ServicevelvaLixera.Command(104, request.ToByteArray(), ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        CMND_CAMERA_REPLY_BufferSizeById response = new CMND_CAMERA_REPLY_BufferSizeById(reply);

                        _DataSize = response.TotalDataSize;
                        _ImageCnt = response.TotalImageCnt;
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::GetDataSizeById() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }

            return (rc);
        }


        /// <summary>
        /// Time-range counterpart of GetDataSizeById, with the same zeroed outputs and reply
        /// handling.
        /// </summary>
        public int GetDataSizeByTime(Int64 _BeginTime, Int64 _EndTime, out UInt64 _DataSize, out UInt32 _ImageCnt)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;

            _DataSize = 0;
            _ImageCnt = 0;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    CMND_CAMERA_REQ_BufferSizeByTime request = new CMND_CAMERA_REQ_BufferSizeByTime(_BeginTime, _EndTime);

                    reply = m_ServicevelvaLixera.Command(105, request.ToByteArray(), ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        CMND_CAMERA_REPLY_BufferSizeByTime response = new CMND_CAMERA_REPLY_BufferSizeByTime(reply);

                        _DataSize = response.TotalDataSize;
                        _ImageCnt = response.TotalImageCnt;
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::GetDataSizeByTime() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        /// <summary>
        /// Uses the request's own EventId as the command number. _ImageId stays 0 unless the reply
        /// is Success, and exceptions go to Trace.
        /// </summary>
        public int GetImageIdForTime(long _Time, long _PrevImageId, out Int64 _ImageId)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            _ImageId = 0;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    CMND_CAMERA_REQ_ImageIdForTime request = new CMND_CAMERA_REQ_ImageIdForTime(_Time, _PrevImageId);

                    reply = m_ServicevelvaLixera.Command(request.EventId, request.ToByteArray(), ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        CMND_CAMERA_REPLY_ImageIdForTime response = new CMND_CAMERA_REPLY_ImageIdForTime(reply);

                        _ImageId = response.ImageId;
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Clip::GetDataSizeByTime() Exception = {0}", e.Message);
                    Trace.WriteLine(narrative);
                }
            }
            return rc;
        }
        // =========================================================
        //      Remote Lens
        // =========================================================
        public int RemoteLensAdjustment(enumRemoteLensMotor _Motor, enumRemoteLensSpeed _Speed, 
            enumRemoteLensDirection _Direction, enumRemoteLensDump _DiagDump)
        {
            string narrative;

            int rc = (int)enumRetCodes.Failure;
            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                // A disabled lens is rejected with ArgumentOutOfRangeException before any command
                // is sent; m_RL_Enable comes from m_InitRemoteLens.
                if (m_RL_Enable == enumRemoteLensEnable.Disabled)
                {
                    throw new System.ArgumentOutOfRangeException("Remote Lens Disabled");
                }
                try
                {
                    CMND_CAMERA_REQ_RemoteLensAdjustment query = new CMND_CAMERA_REQ_RemoteLensAdjustment(
                        _Motor, _Speed, _Direction, _DiagDump);

                    // The command number comes from the request object, so this method holds no
                    // numeric codes of its own.
                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
  
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::RemoteLensAdjustment() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        /// <summary>
        /// Reads the cached positions without contacting the camera.
        /// </summary>
        public int RemoteLensMotorPosition(enumRemoteLensMotor _Motor, ref int _MotorMin, ref int _MotorMax, ref int _MotorCurrent)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                try
                {
                    // A motor value outside the array throws IndexOutOfRangeException before any
                    // assignment. The catch turns that into Failure and leaves the ref values
                    // untouched.
                    _MotorMin = m_RL_MotorPositionMin[(int)_Motor];
                    _MotorMax = m_RL_MotorPositionMax[(int)_Motor];
                    _MotorCurrent = m_RL_MotorPositionCurrent[(int)_Motor];
                    rc = (int)enumRetCodes.Success;
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::RemoteLensMotorPosition() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        /// <summary>
        /// Reads only the cached status array, and returns Failure for a motor outside the array.
        /// </summary>
        public int RemoteLensMotorStatus(enumRemoteLensMotor _Motor, ref enumRemoteLensMotorStatus _MotorStatus)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                try
                {
                    _MotorStatus = m_RL_MotorStatus[(int)_Motor];
                    rc = (int)enumRetCodes.Success;
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::RemoteLensMotorStatus() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }
        // =========================================================
        //      Region of Interest
        // =========================================================
        public int ShutterRateChange(int _ShutterRate)
        {
            string narrative;

            int rc = (int)enumRetCodes.Failure;
            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                // Only a lower bound exists. With m_ShutterRateMin at 100, a request of 50 throws,
                // while any value of 100 or more is sent.
                if (m_ShutterRateMin > _ShutterRate)
                {
                    throw new System.ArgumentOutOfRangeException("Shutter Rate below min allowed");
                }
                try
                {
                    CMND_CAMERA_REQ_ShutterRateChange query = new CMND_CAMERA_REQ_ShutterRateChange(_ShutterRate);

                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ShutterRateChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        public int FixedFrameRateChange(bool _FixedFrameRateMax, int _FixedFrameRate)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // The flag wins over the rate: when _FixedFrameRateMax is true, 0 is sent
                    // whatever _FixedFrameRate held.
                    if (_FixedFrameRateMax == true)
                    {
                        _FixedFrameRate = 0;
                    }

                    CMND_CAMERA_REQ_FixedFrameRateChange query = new CMND_CAMERA_REQ_FixedFrameRateChange(_FixedFrameRate);

                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::FixedFrameRateChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        public int GainChange(double _Gain)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                // The bounds are cached from m_InitGain. Before that has run both are 0, so only a
                // gain of 0 passes.
                if (_Gain < m_GainMin || _Gain > m_GainMax)
                {
                    throw new System.ArgumentOutOfRangeException("Gain is invalid");
                }
                try
                {
                    // m_Gain is not set here; it changes only through the camera's gain
                    // notification.
                    CMND_CAMERA_REQ_GainChange query = new CMND_CAMERA_REQ_GainChange(_Gain);

                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::GainChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        public int ImageQualityChange(int _ImageQuality)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                // Inclusive range: with limits 1 and 100, both 1 and 100 are sent and 101 throws.
                if (_ImageQuality < m_ImageQualityMin || _ImageQuality > m_ImageQualityMax)
                {
                    throw new System.ArgumentOutOfRangeException("Image Quality is invalid");
                }
                try
                {
                    CMND_CAMERA_REQ_ImageQualityChange query = new CMND_CAMERA_REQ_ImageQualityChange(_ImageQuality);

                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::ImageQualityChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        public int RegionOfInterestChange(int _Width, int _Height, int _OffsetX, int _OffsetY)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    // The new region is not stored here. The cached fields change only when the
                    // camera's region-change notification arrives.
                    CMND_CAMERA_REQ_RegionOfInterestChange query = new CMND_CAMERA_REQ_RegionOfInterestChange(_Width, _Height, _OffsetX, _OffsetY);

                    m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::RegionOfInterestChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        public int RegionOfInterestEstimate(int _Width, int _Height, int _OffsetX, int _OffsetY, out int _FrameRate)
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            // _FrameRate is 0 on every failed path. On Success it takes the frame rate from the
            // decoded reply, and no cached field is touched.
            _FrameRate = 0;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new System.InvalidOperationException("Camera is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new System.InvalidOperationException("Camera is NOT connected");
                }
                try
                {
                    byte[] reply = null;
                    CMND_CAMERA_REPLY_RegionOfInterestEstimate response = null;

                    CMND_CAMERA_REQ_RegionOfInterestEstimate query = new CMND_CAMERA_REQ_RegionOfInterestEstimate(_Width, _Height, _OffsetX, _OffsetY);
                    reply = m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        response = new CMND_CAMERA_REPLY_RegionOfInterestEstimate(reply);
                        _FrameRate = response.FrameRate;
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::RegionOfInterestEstimate() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                }
            }
            return rc;
        }

        // =======================================================
        //          Private Functions
        // =======================================================
        internal void i_SrcConn_Initialize(string _ComputerName, System.Net.IPAddress _IPAddress,
                                           Int32 _NetTcpPort, Int32 _HttpPort, enumWcfConnectionType _WcfConnectionType)
        {
            // Stores the addressing and the default connection type. The current type starts equal
            // to the default and is replaced by the proxy's type after each successful Connect.
            // This must run before i_Initialize, which builds the proxy from these values.
            ComputerName = _ComputerName;
            IPAddress = _IPAddress;
            NetTcpPort = _NetTcpPort;
            HttpPort = _HttpPort;
            DefaultWcfConnectionType = _WcfConnectionType;
            CurrentWcfConnectionType = DefaultWcfConnectionType;
        }

        internal bool i_Initialize(Guid _Id, Guid _EngineId)
        {
            string narrative;
            bool rtnFlag = false;

            try
            {
                // Id is set before the proxy is built and before notifier events are handled,
                // because the proxy receives it and every notifier handler compares against it.
                Id = _Id;
                m_EngineId = _EngineId;
                {
                    narrative = string.Format("Camera::i_Initialize() Id = {0}, Engine Id = {1}",
                                Id.ToString(), m_EngineId.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, narrative);
                }

                // The arrays get one slot per enumRemoteLensMotor value, indexed by the value cast
                // to int, which relies on the values running from 0 to count-1.
                int NumEnums = Enum.GetValues(typeof(enumRemoteLensMotor)).Length;
                m_RL_MotorStatus = new enumRemoteLensMotorStatus[NumEnums];
                m_RL_MotorPositionMin = new int[NumEnums];
                m_RL_MotorPositionMax = new int[NumEnums];
                m_RL_MotorPositionCurrent = new int[NumEnums];
 
                // =========================================
                // Create service proxy instance.
                // =========================================
                m_ServicevelvaLixera = new ConnectServicevelvaLixera(ComputerName,
                                                              IPAddress,
                                                              NetTcpPort,
                                                              HttpPort,
                                                              DefaultWcfConnectionType,
                                                              SendTimeout,
                                                              Id);

                // =========================================
                // ConnectionStatus Monitoring
                // =========================================
                m_ServicevelvaLixera.OnConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                // The status handler is attached just above, so the status reports enabled here
                // already have a handler.
                m_ServicevelvaLixera.SendConnectionStatus = true;

                // =========================================
                // Callback Registration
                // =========================================
                m_ServicevelvaLixera.OnLiveImageDataHandler += new LiveImageDataEventHandler(m_OnLiveImageDataHandler);
                // These two handlers form the push path. The polling threads deliver the same
                // kinds of events for connection types other than named pipes.
                m_ServicevelvaLixera.OnBoundariesDataHandler += new BoundariesDataEventHandler(m_OnBoundariesDataHandler);

                //=========================================
                //  Synchronously request online properties and initialize
                //=========================================
                rtnFlag = m_InitializeProperties();
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::Initialize() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
            return rtnFlag;
        }

        internal bool i_ConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus, bool _SendEvent)
        {
            string narrative;
            bool rtnFlag = false;

            try
            {
                narrative = string.Format("Camera:: i_ConnectionStatusUpdate() ConnectionStatus = {0}, SendEvent = {1}",
                    _ConnectionStatus.ToString(), _SendEvent.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                // The event is raised only when the base update returns true and the caller asked
                // for it, and it runs on a new thread through e_SrcConn_ConnectionStatusChanged.
                if (SrcConn_ConnectionStatusUpdate(_ConnectionStatus) == true)
                {
                    if (_SendEvent == true)
                    {
                        EventArgsConnectionStatusChanged eventConnectionChanged = new EventArgsConnectionStatusChanged(_ConnectionStatus);

                        Thread notify = new Thread(e_SrcConn_ConnectionStatusChanged);
                        notify.Start(eventConnectionChanged);
                    }
                    rtnFlag = true;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::i_ConnectionStatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
            return rtnFlag;
        }
        internal void i_AccessStatusUpdate(enumWcfAccessStatus _AccessStatus, bool _InitProps)
        {
            string narrative;
            try
            {
                narrative = string.Format("Camera:: i_AccessStatusUpdate() AccessStatus = {0}, InitProps = {1}",
                            _AccessStatus.ToString(), _InitProps.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                if (SrcConn_AccessStatusUpdate(_AccessStatus) == true)
                {
                    // Losing access resets the camera-side state to NotAccessible, Stopped and
                    // Offline and sets the live image rate to -1. Regaining access reloads every
                    // property only when _InitProps is true.
                    if (_AccessStatus != enumWcfAccessStatus.Accessible)
                    {
                        // Assigned through the properties, so the three diagnostics entries
                        // follow.
                        RemoteAccessStatus = enumCameraAccessStatus.NotAccessible;
                        DataPathState = enumCameraDataPathState.Stopped;
                        CaptureState = enumCaptureState.Offline;
                        m_LiveImageRateChange(-1);
                    }
                    else if (_InitProps == true)
                    {
                        m_InitializeProperties();
                    }
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::i_AccessStatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }
        internal void i_IPAddressUpdate(System.Net.IPAddress _IPAddress)
        {
            // The proxy is told only when the address actually changes, so repeated calls with the
            // same address do nothing.
            if (IPAddress.Equals(_IPAddress) == false)
            {
                IPAddress = _IPAddress;
                string narrative = string.Format("Camera::IPAddressUpdate() {0}", IPAddress.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);
                if (m_ServicevelvaLixera != null)
                {
                    m_ServicevelvaLixera.IPAddressUpdate(IPAddress, false);
                }
            }
        }
        internal void i_ServiceDisconnect()
        {
            string narrative;
            // Proxy disconnection is guarded by LockDisconnect, a lock separate from
            // LockPublicFunction. Errors here are logged at Info level.
            lock (LockDisconnect)
            {
                try
                {
                    if (m_ServicevelvaLixera != null)
                    {
                        m_ServicevelvaLixera.Disconnect();
                    }
                }
                catch (Exception e)
                {
                    narrative = string.Format("Camera::i_ServiceDisconnect() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Info, narrative);
                }
            }
        }

        internal void i_NotifierEvent(ref NE_CameraEvent _NotifierCameraEvent)
        {
            // Routes by notifier event id; ids with no case are ignored. Every handler re-checks
            // the camera id, so events for other cameras are dropped.
            switch (_NotifierCameraEvent.EventId)
            {
                case 150:
                    m_NE_RemoteLensStatusHandler(ref _NotifierCameraEvent);
                    break;

                case 101:
                    m_NE_RemoteLensMotorStatusHandler(ref _NotifierCameraEvent);
                    break;
 
                case 151:
                    m_NE_RemoteLensMotorPositionHandler(ref _NotifierCameraEvent);
                    break;

                case 102:
                    m_NE_ShutterRateChangeHandler(ref _NotifierCameraEvent);
                    break;

                case 103:
                    m_NE_ShutterRateMinChangeHandler(ref _NotifierCameraEvent);
                    break;
                  
                case 104:
                    m_NE_FixedFrameRateChangeHandler(ref _NotifierCameraEvent);
                    break;

                case 105:
                    m_NE_GainChangeHandler(ref _NotifierCameraEvent);
                    break;
                   
                case 106:
                    m_NE_ImageQualityChangeHandler(ref _NotifierCameraEvent);
                    break;
                      
                case 107:
                    m_NE_ApproxBufferDurationChangeHandler(ref _NotifierCameraEvent);
                    break;
                    
                case 113:
                    m_NE_RegionOfInterestChangeHandler(ref _NotifierCameraEvent);
                    break;
                    
                case 137:
                    m_NE_RegionOfInterestEstimateHandler(ref _NotifierCameraEvent);
                    break;

                case 120:
                    m_NE_AccessStatusChangeHandler(ref _NotifierCameraEvent);
                    break;

                case 136:
                    m_NE_CaptureStateChangeHandler(ref _NotifierCameraEvent);
                    break;

                case 140:
                    m_NE_DataPathStateChangeHandler(ref _NotifierCameraEvent);
                    break;
            }
        }

        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string narrative;
            try
            {
                // The base call runs first and m_Diag is assigned before anything else, because
                // most methods in the class log through it.
                base.v_SrcBase_Diagnostics(_Diagnostics);
                m_Diag = _Diagnostics;
                // Diag Properties ==================
                m_DiagProps = new int[(int)DiagProps.NUM];
                if (m_Diag.Enabled == true)
                {
                    m_DiagProps[(int)DiagProps.DISPLAY_NAME] = m_Diag.AddProperty("Camera:  Display Name", m_DisplayName);
                    m_DiagProps[(int)DiagProps.CAMERA_TYPE] = m_Diag.AddProperty("Camera:  Type",
                                                               m_Type.ToString());
                    m_DiagProps[(int)DiagProps.IMAGE_SENSOR_TYPE] = m_Diag.AddProperty("Camera:  Image Sensor Type",
                                                            m_ImageSensorType.ToString());

                    m_DiagProps[(int)DiagProps.ROI_ENABLE] = m_Diag.AddProperty("Camera:  ROI Enable",
                                                       m_ROIEnable.ToString());
                    m_DiagProps[(int)DiagProps.CAPTURE_STATE] = m_Diag.AddProperty("Camera:  Capture State",
                                                        m_CaptureState.ToString());
                    m_DiagProps[(int)DiagProps.DATA_PATH_STATE] = m_Diag.AddProperty("Camera:  Data Path State",
                                                        m_DataPathState.ToString());

                    m_DiagProps[(int)DiagProps.REMOTE_ACCESS_STATUS] = m_Diag.AddProperty("Camera:  Remote Access Status",
                                                        m_RemoteAccessStatus.ToString());
                    // Connection status starts as a single space; m_OnConnectionStatusHandler
                    // fills it in later.
                    m_DiagProps[(int)DiagProps.CAMERA_CONN_STATUS] = m_Diag.AddProperty("Camera:  Camera Conn Status", " ");
                    //=========================================
                    // RemoteLens
                    m_DiagProps[(int)DiagProps.RL_ENABLED] = m_Diag.AddProperty("Camera:  RL Enabled", "");
                    m_DiagProps[(int)DiagProps.RL_LENS_STATUS] = m_Diag.AddProperty("Camera:  RL Status", "");

                    m_DiagProps[(int)DiagProps.RL_MANUFACTURER] = m_Diag.AddProperty("Camera:  RL Manufacturer", "");
                    m_DiagProps[(int)DiagProps.RL_MODEL] = m_Diag.AddProperty("Camera:  RL Model", "");
                    m_DiagProps[(int)DiagProps.RL_HARDWARE_VERSION] = m_Diag.AddProperty("Camera:  RL Hardware Version(Lens)", "");
                    m_DiagProps[(int)DiagProps.RL_FIRMWARE_VERSION] = m_Diag.AddProperty("Camera:  RL Firmware Version(Lens)", "");
                    m_DiagProps[(int)DiagProps.RL_SOFTWARE_VERSION] = m_Diag.AddProperty("Camera:  RL Software Version(Camera)", "");

                    m_DiagProps[(int)DiagProps.RL_SUPPORTS_MOTOR_POSITION] = m_Diag.AddProperty("Camera:  RL Supports Motor Position", "");

                    m_DiagProps[(int)DiagProps.RL_IRIS_STATUS] = m_Diag.AddProperty("Camera:  RL Iris Status", "");
                    m_DiagProps[(int)DiagProps.RL_IRIS_MIN] = m_Diag.AddProperty("Camera:  RL Iris Min(+)", "");
                    m_DiagProps[(int)DiagProps.RL_IRIS_MAX] = m_Diag.AddProperty("Camera:  RL Iris Max(-)", "");
                    m_DiagProps[(int)DiagProps.RL_IRIS_CURRENT] = m_Diag.AddProperty("Camera:  RL Iris Current", "");

                    m_DiagProps[(int)DiagProps.RL_FOCUS_STATUS] = m_Diag.AddProperty("Camera:  RL Focus Status", "");
                    m_DiagProps[(int)DiagProps.RL_FOCUS_MIN] = m_Diag.AddProperty("Camera:  RL Focus Min(+)", "");
                    m_DiagProps[(int)DiagProps.RL_FOCUS_MAX] = m_Diag.AddProperty("Camera:  RL Focus Max(-)", "");
                    m_DiagProps[(int)DiagProps.RL_FOCUS_CURRENT] = m_Diag.AddProperty("Camera:  RL Focus Current", "");

                    m_DiagProps[(int)DiagProps.RL_ZOOM_STATUS] = m_Diag.AddProperty("Camera:  RL Zoom Status", "");
                    m_DiagProps[(int)DiagProps.RL_ZOOM_MIN] = m_Diag.AddProperty("Camera:  RL Zoom Min(-)", "");
                    m_DiagProps[(int)DiagProps.RL_ZOOM_MAX] = m_Diag.AddProperty("Camera:  RL Zoom Max(+)", "");
                    m_DiagProps[(int)DiagProps.RL_ZOOM_CURRENT] = m_Diag.AddProperty("Camera:  RL Zoom Current", "");

                }

            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }
        // =======================================================
        //          Private Functions
        // =======================================================
        // LIVE IMAGES
        private void m_LiveImagesCreate()
        {
            // Guarded by the thread field, so a second call cannot start a second thread. The
            // three events are created unsignalled before the thread starts waiting on them.
            if (m_LiveImagesThread == null)
            {
                m_LiveImagesWO = new AutoResetEvent[(int)enumThreadLiveImagesEvents.NumEvents];
                m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Exit] = new AutoResetEvent(false);
                m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Stop] = new AutoResetEvent(false);
                m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Start] = new AutoResetEvent(false);

                m_LiveImagesThread = new Thread(t_LiveImagesRequest);
                m_LiveImagesThread.Start();
            }
        }

        private void m_LiveImagesRelease()
        {
            if (m_LiveImagesThread != null)
            {
                // Exit is set only while the thread is alive. Join then waits up to five seconds,
                // and the field is cleared either way, so a later m_LiveImagesCreate would start a
                // fresh thread with new events.
                if (m_LiveImagesThread.IsAlive)
                {
                    m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Exit].Set();
                }
                m_LiveImagesThread.Join(TimeSpan.FromSeconds(5));
                m_LiveImagesThread = null;
            }
        }
        /// <summary>
        /// Normalizes a requested rate and recomputes the pacing interval only when the rate
        /// changed. Zero becomes 1, so 1000 / rate never divides by zero, and a value above the
        /// last request is lowered to it. Example: LiveImageStart(10) gives rate 10 and an interval
        /// of 100 ms. LiveImageStop passes -1, giving an interval of -1000, which a parked thread
        /// never uses.
        /// </summary>
        private void m_LiveImageRateChange(int _LiveImageRate)
        {
            if (_LiveImageRate == 0)
            {
                _LiveImageRate = 1;
            }
            else if (_LiveImageRate > m_LiveImageRateRequest)
            {
                _LiveImageRate = m_LiveImageRateRequest;
            }
            if (_LiveImageRate != m_LiveImageRate)
            {
                m_LiveImageRate = _LiveImageRate;
                m_LiveImageRateTimeDelta = 1000 / (m_LiveImageRate);
                // Resetting here makes the counter count only the sleeps at the current rate.
                m_LiveImageAdjustmentCounter = 0;
            }
        }

        // BOUNDARIES
        private void m_BoundariesCreate()
        {
            // Sets up the boundary thread, guarded the same way as m_LiveImagesCreate.
            if (m_BoundariesThread == null)
            {
                m_BoundariesWO = new AutoResetEvent[(int)enumThreadBoundariesEvents.NumEvents];
                m_BoundariesWO[(int)enumThreadBoundariesEvents.Exit] = new AutoResetEvent(false);
                m_BoundariesWO[(int)enumThreadBoundariesEvents.Stop] = new AutoResetEvent(false);
                m_BoundariesWO[(int)enumThreadBoundariesEvents.Start] = new AutoResetEvent(false);

                m_BoundariesThread = new Thread(t_BoundariesRequest);
                m_BoundariesThread.Start();
            }
        }

        /// <summary>
        /// Mirror of m_LiveImagesRelease, with the same five-second join.
        /// </summary>
        private void m_BoundariesRelease()
        {
            if (m_BoundariesThread != null)
            {
                if (m_BoundariesThread.IsAlive)
                {
                    m_BoundariesWO[(int)enumThreadBoundariesEvents.Exit].Set();
                }
                m_BoundariesThread.Join(TimeSpan.FromSeconds(5));
                m_BoundariesThread = null;
            }
        }

        /// <summary>
        /// This handler has no catch, so a failed cast propagates to the caller of i_NotifierEvent.
        /// A lens status change also re-reads the lens identity through m_RL_InfoGet, a service
        /// call made on the notifier's thread.
        /// </summary>
        private void m_NE_RemoteLensStatusHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_RemoteLensStatus notifierEvent = (NE_RemoteLensStatus)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_RL_Status = notifierEvent.LensStatus;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_LENS_STATUS], m_RL_Status.ToString());
                m_RL_InfoGet();
                EventArgsRemoteLensStatus eCam = new EventArgsRemoteLensStatus(m_EngineId, this.Id, notifierEvent.LensStatus);
                e_RemoteLensStatus(eCam);
            }
        }

        private void m_NE_RemoteLensMotorStatusHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_RemoteLensMotorStatus notifierEvent = (NE_RemoteLensMotorStatus)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                // Indexed by the notified motor. All three motor status properties are then
                // refreshed, not just the one that changed.
                m_RL_MotorStatus[(int)notifierEvent.Motor] = notifierEvent.MotorStatus;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ZOOM_STATUS], m_RL_MotorStatus[(int)enumRemoteLensMotor.Zoom].ToString());
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FOCUS_STATUS], m_RL_MotorStatus[(int)enumRemoteLensMotor.Focus].ToString());
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_IRIS_STATUS], m_RL_MotorStatus[(int)enumRemoteLensMotor.Iris].ToString());
                EventArgsRemoteLensMotorStatus eCam = new EventArgsRemoteLensMotorStatus(m_EngineId, this.Id, notifierEvent.Motor, notifierEvent.MotorStatus);
                e_RemoteLensMotorStatus(eCam);
            }
        }

        /// <summary>
        /// Updates the cached positions before raising the event, so the cache and the event agree.
        /// </summary>
        private void m_NE_RemoteLensMotorPositionHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_RemoteLensMotorPosition notifierEvent = (NE_RemoteLensMotorPosition)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_RL_MotorPositionUpdate(notifierEvent.Motor, notifierEvent.MotorMin, notifierEvent.MotorMax, notifierEvent.MotorCurrent);
                EventArgsRemoteLensMotorPosition eCam = new EventArgsRemoteLensMotorPosition(
                            m_EngineId, this.Id, notifierEvent.Motor, 
                            notifierEvent.MotorMin, notifierEvent.MotorMax, notifierEvent.MotorCurrent);
                e_RemoteLensMotorPosition(eCam);
            }
        }

        /// <summary>
        /// Stores the new rate, then raises the event on a fresh thread with the notified value.
        /// </summary>
        private void m_NE_ShutterRateChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_ShutterRateChange notifierEvent = (NE_ShutterRateChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_ShutterRate = notifierEvent.ShutterRate;
                EventArgsShutterRateChange eCam = new EventArgsShutterRateChange(m_EngineId, this.Id, 
                                                                                 notifierEvent.ShutterRate);
                Thread notify = new Thread(e_ShutterRateChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// The new minimum takes effect at once for ShutterRateChange validation.
        /// </summary>
        private void m_NE_ShutterRateMinChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_ShutterRateMinChange notifierEvent = (NE_ShutterRateMinChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_ShutterRateMin = notifierEvent.ShutterRateMin;
                EventArgsShutterRateMinChange eCam = new EventArgsShutterRateMinChange(m_EngineId, this.Id, 
                                                                                      notifierEvent.ShutterRateMin);
                Thread notify = new Thread(e_ShutterRateMinChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// Stores the notified fixed frame rate and dispatches its event on a new thread.
        /// </summary>
        private void m_NE_FixedFrameRateChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_FixedFrameRateChange notifierEvent = (NE_FixedFrameRateChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_FixedFrameRate = notifierEvent.FixedFrameRate;
                EventArgsFixedFrameRateChange eCam = new EventArgsFixedFrameRateChange(m_EngineId, this.Id, 
                                                                                       notifierEvent.FixedFrameRate);
                Thread notify = new Thread(e_FixedFrameRateChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// After initialization, gain notifications are the only place m_Gain changes.
        /// </summary>
        private void m_NE_GainChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_GainChange notifierEvent = (NE_GainChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_Gain = notifierEvent.Gain;
                EventArgsGainChange eCam = new EventArgsGainChange(m_EngineId, this.Id, notifierEvent.Gain);
                Thread notify = new Thread(e_GainChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// After initialization, image quality notifications are the only place m_ImageQuality
        /// changes.
        /// </summary>
        private void m_NE_ImageQualityChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_ImageQualityChange notifierEvent = (NE_ImageQualityChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_ImageQuality = notifierEvent.ImageQuality;
                EventArgsImageQualityChange eCam = new EventArgsImageQualityChange(m_EngineId, this.Id,
                                                                                   notifierEvent.ImageQuality);
                Thread notify = new Thread(e_ImageQualityChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// Same store-then-notify pattern, for the buffer duration.
        /// </summary>
        private void m_NE_ApproxBufferDurationChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_ApproxBufferDurationChange notifierEvent = (NE_ApproxBufferDurationChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_ApproxBufferDuration = notifierEvent.ApproxBufferDuration;
                EventArgsApproxBufferDurationChange eCam = new EventArgsApproxBufferDurationChange(m_EngineId, this.Id, 
                                                                                                   notifierEvent.ApproxBufferDuration);
                Thread notify = new Thread(e_ApproxBufferDurationChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// All four region fields are written before the event thread starts.
        /// </summary>
        private void m_NE_RegionOfInterestChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_RegionOfInterestChange notifierEvent = (NE_RegionOfInterestChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                m_Width = notifierEvent.Width;
                m_Height = notifierEvent.Height;
                m_OffsetX = notifierEvent.OffsetX;
                m_OffsetY = notifierEvent.OffsetY;
                EventArgsRegionOfInterestChange eCam = new EventArgsRegionOfInterestChange(m_EngineId, this.Id,
                                            notifierEvent.Width, notifierEvent.Height, notifierEvent.OffsetX, notifierEvent.OffsetY);
                Thread notify = new Thread(e_RegionOfInterestChange);
                notify.Start(eCam);
            }

        }

        /// <summary>
        /// Forward-only: the estimate never changes the cached fields.
        /// </summary>
        private void m_NE_RegionOfInterestEstimateHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            NE_RegionOfInterestEstimate notifierEvent = (NE_RegionOfInterestEstimate)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                EventArgsRegionOfInterestEstimate eCam = new EventArgsRegionOfInterestEstimate(m_EngineId, this.Id,
                                            notifierEvent.Width, notifierEvent.Height,
                                            notifierEvent.OffsetX, notifierEvent.OffsetY,
                                            notifierEvent.FrameRate);
                Thread notify = new Thread(e_RegionOfInterestEstimate);
                notify.Start(eCam);
            }

        }

        /// <summary>
        /// When access is lost, only the access status and live rate change. When access is
        /// regained, m_InitializeProperties reconnects, reloads everything and sets
        /// RemoteAccessStatus from the camera's own reply, which is the value the event then
        /// reports.
        /// </summary>
        private void m_NE_AccessStatusChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            string narrative;
            NE_CameraAccessStatusChange notifierEvent = (NE_CameraAccessStatusChange)_NotifierCameraEvent;
            if (notifierEvent.CameraId == Id)
            {
                narrative = string.Format("Camera::m_NE_RemoteAccessStatusChangeHandler() RemoteAccessStatus = {0}", notifierEvent.AccessStatus.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                if (notifierEvent.AccessStatus != enumCameraAccessStatus.Accessible)
                {
                    // Only non-accessible states are stored directly; Accessible is instead
                    // confirmed by the reload below.
                    RemoteAccessStatus = notifierEvent.AccessStatus;
                    m_LiveImageRateChange(-1);
                }
                else
                {
                    m_InitializeProperties();
                }
                EventArgsRemoteAccessStatusChange eCam = new EventArgsRemoteAccessStatusChange(m_EngineId, this.Id, 
                                                                                               RemoteAccessStatus);
                Thread notify = new Thread(e_RemoteAccessStatusChange);
                notify.Start(eCam);
            }
        }

        /// <summary>
        /// Unlike most handlers, the capture and data path handlers catch their own exceptions,
        /// including a failed cast, and log them.
        /// </summary>
        private void m_NE_CaptureStateChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            string narrative;
            try
            {
                NE_CameraCaptureStateChange notifierEvent = (NE_CameraCaptureStateChange)_NotifierCameraEvent;
                if (notifierEvent.CameraId == Id)
                {
                    CaptureState = notifierEvent.CaptureState;

                    narrative = string.Format("Camera::m_NE_CaptureStateChangeHandler() Capture State = {0}", m_CaptureState.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                    EventArgsCaptureStateChange eCam = new EventArgsCaptureStateChange(m_EngineId, this.Id, CaptureState);
                    Thread notify = new Thread(e_CaptureStateChange);
                    notify.Start(eCam);
                }

            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_NE_CaptureStateChangeHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        /// <summary>
        /// Same structure as the capture state handler, but for the data path state.
        /// </summary>
        private void m_NE_DataPathStateChangeHandler(ref NE_CameraEvent _NotifierCameraEvent)
        {
            string narrative;
            try
            {
                NE_CameraDataPathStateChange notifierEvent = (NE_CameraDataPathStateChange)_NotifierCameraEvent;
                if (notifierEvent.CameraId == Id)
                {
                    DataPathState = notifierEvent.DataPathState;

                    narrative = string.Format("Camera::m_NE_DataPathStateChangeHandler() Data Path State = {0}", DataPathState.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                    EventArgsDataPathStateChange eCam = new EventArgsDataPathStateChange(m_EngineId, this.Id, DataPathState);
                    Thread notify = new Thread(e_DataPathStateChange);
                    notify.Start(eCam);
                }
            }

            catch (Exception e)
            {
                narrative = string.Format("Camera::m_NE_CaptureStateChangeHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        /// <summary>
        /// Uses a temporary connection. The current proxy status is recorded, Connect is called,
        /// and every property is reloaded if the camera reports remote access. If the proxy was not
        /// connected beforehand it is disconnected again, so this does not leave a connection open.
        /// Returns true whenever Connect succeeded, even if the camera refused remote access.
        /// </summary>
        private bool m_InitializeProperties()
        {
            string narrative;
            bool rtnFlag = false;
            enumWcfConnectionStatus currWcfConnectionStatus = enumWcfConnectionStatus.NotConnected;

            try
            {
                // Read before Connect, so the method can tell whether it opened the connection
                // itself.
                currWcfConnectionStatus = m_ServicevelvaLixera.WcfConnectionStatus;
                narrative = string.Format("Camera::m_InitializeProperties() Curr Conn Status = {0}", currWcfConnectionStatus.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, narrative);

                if (m_ServicevelvaLixera.Connect() == enumWcfConnectionStatus.Connected)
                {
                    // Access status is fetched first, because every other query is skipped unless
                    // the camera reports Accessible.
                    m_InitRemoteAccessStatus();
                    if (RemoteAccessStatus == enumCameraAccessStatus.Accessible)
                    {
                        m_InitDisplayName();
                        m_InitShutterRate();
                        m_InitFrameRate();
                        m_InitGain();
                        m_InitImageQuality();
                        m_InitApproxBufferDuration();
                        m_InitRemoteLens();
                        m_InitDimensions();
                        m_InitFpgaProperties();
                        m_InitImageSensorType();
                        m_InitCaptureState();
                        m_InitDataPathState();
                    }

                    // Compared against the status read before Connect, so a connection the caller
                    // already had is left open.
                    if (currWcfConnectionStatus != enumWcfConnectionStatus.Connected)
                    {
                        i_ServiceDisconnect();
                    }

                    rtnFlag = true;
                }
                else
                {
                    // A failed Connect leaves every cached value as it was and returns false.
                    m_Diag.SendMsg(enumDiagMsgType.Error, "Camera::m_InitializeProperties() m_ServicevelvaLixera.Connect() FAILED");
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitializeProperties() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
            // This Info message is sent on every path, including failures.
            m_Diag.SendMsg(enumDiagMsgType.Info, "Camera::m_InitializeProperties() leave");
            return (rtnFlag);
        }

        private void m_InitDisplayName()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            try
            {
                // Sends a fixed command number with no payload and decodes the reply only on
                // Success. On failure, m_DisplayName keeps its previous value.
                byte[] reply = m_ServicevelvaLixera.Command(1, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_DisplayNameGet response = new CMND_CAMERA_REPLY_DisplayNameGet(reply);
                    m_DisplayName = response.DisplayName;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.DISPLAY_NAME], m_DisplayName);
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitDisplayName() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitRemoteLens()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            try
            {
                // Order inside matters. m_RL_Enable is stored first because m_RL_InfoGet sends
                // nothing unless it is Enabled. m_RL_InfoGet in turn sets
                // m_RL_SupportsMotorPosition, which gates m_RL_MotorPositionGet.
                byte[] reply = m_ServicevelvaLixera.Command(2, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_RemoteLensStatusGet response = new CMND_CAMERA_REPLY_RemoteLensStatusGet(reply);
                    m_RL_Enable = response.Enable;
                    m_RL_Status = response.LensStatus;
                    m_RL_MotorStatus[(int)enumRemoteLensMotor.Iris] = response.IrisMotorStatus;
                    m_RL_MotorStatus[(int)enumRemoteLensMotor.Focus] = response.FocusMotorStatus;
                    m_RL_MotorStatus[(int)enumRemoteLensMotor.Zoom] = response.ZoomMotorStatus;

                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ENABLED], m_RL_Enable.ToString());
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_LENS_STATUS], m_RL_Status.ToString());
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ZOOM_STATUS], 
                        m_RL_MotorStatus[(int)enumRemoteLensMotor.Zoom].ToString());
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FOCUS_STATUS], 
                        m_RL_MotorStatus[(int)enumRemoteLensMotor.Focus].ToString());
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_IRIS_STATUS], 
                        m_RL_MotorStatus[(int)enumRemoteLensMotor.Iris].ToString());

                    m_RL_InfoGet();
                    if (m_RL_SupportsMotorPosition == true)
                    {
                        m_RL_MotorPositionGet();
                    }
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitRemoteLens() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_RL_InfoGet()
        {
            string narrative;
            // Default text for the diagnostics model property when the manufacturer matches
            // neither of the two known values.
            string model = "Undefined";

            int rc = (int)enumRetCodes.Failure;

            try
            {
                if (m_RL_Enable == enumRemoteLensEnable.Enabled)
                {
                    byte[] reply = m_ServicevelvaLixera.Command(3, null, ref rc);
                    if (rc == (int)enumRetCodes.Success)
                    {
                        CMND_CAMERA_REPLY_RemoteLensInfoGet response = new CMND_CAMERA_REPLY_RemoteLensInfoGet(reply);
                        m_RL_Manufacturer = response.Manufacturer;
                        m_RL_Model = response.Model;
                        m_RL_HardwareVersion = response.HardwareVersion;
                        m_RL_FirmwareVersion = response.FirmwareVersion;
                        m_RL_SoftwareVersion = response.SoftwareVersion;
                        m_RL_SupportsMotorPosition = response.SupportsMotorPosition;

                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_MANUFACTURER], m_RL_Manufacturer.ToString());
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_SUPPORTS_MOTOR_POSITION], m_RL_SupportsMotorPosition.ToString());

                        // The model number is shown as the enum name plus hex. A number with no
                        // enum member prints as digits, so 26 becomes 26(0x1A).
                        if (m_RL_Manufacturer == enumRemoteLensManufacturer.Panasonic)
                        {
                            enumRemoteLensPanasonicModel panasonicModel = (enumRemoteLensPanasonicModel)m_RL_Model;
                            model = string.Format("{0}(0x{1:X})", panasonicModel.ToString(), m_RL_Model);
                        }
                        else if (m_RL_Manufacturer == enumRemoteLensManufacturer.Olympus)
                        {
                            enumRemoteLensOlympusModel olympusModel = (enumRemoteLensOlympusModel)m_RL_Model;
                            model = string.Format("{0}(0x{1:X})", olympusModel.ToString(), m_RL_Model);
                        }
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_MODEL], model);

                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_HARDWARE_VERSION], m_RL_HardwareVersion);
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FIRMWARE_VERSION], m_RL_FirmwareVersion);
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_SOFTWARE_VERSION], m_RL_SoftwareVersion);
                    }
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitRemoteLens() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }

        }

        private void m_RL_MotorPositionGet()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            CMND_CAMERA_REQ_RemoteLensMotorPositionGet query = null;
            CMND_CAMERA_REPLY_RemoteLensMotorPositionGet response = null;
            try
            {
                if (m_RL_Enable == enumRemoteLensEnable.Enabled)
                {
                    {
                        // Queries each motor in turn by casting 0 to count-1 to
                        // enumRemoteLensMotor. A failed reply leaves that motor's cache unchanged
                        // and the loop goes on, but an exception skips the remaining motors.
                        int NumEnums = Enum.GetValues(typeof(enumRemoteLensMotor)).Length;
                        for (int i = 0; i < NumEnums; i++)
                        {
                            query = new CMND_CAMERA_REQ_RemoteLensMotorPositionGet((enumRemoteLensMotor)i);
                            byte[] reply = m_ServicevelvaLixera.Command(query.Id, query.ToByteArray(), ref rc);
                            if (rc == (int)enumRetCodes.Success)
                            {
                                response = new CMND_CAMERA_REPLY_RemoteLensMotorPositionGet(reply);
                                m_RL_MotorPositionUpdate(response.Motor, response.MotorMin, response.MotorMax, response.MotorCurrent);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_RL_MotorPositionGet() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_RL_MotorPositionUpdate(enumRemoteLensMotor _Motor, int _MotorMin, int _MotorMax, int _MotorCurrent)
        {
            string narrative;
            try
            {
                m_RL_MotorPositionMin[(int)_Motor] = _MotorMin;
                m_RL_MotorPositionMax[(int)_Motor] = _MotorMax;
                m_RL_MotorPositionCurrent[(int)_Motor] = _MotorCurrent;
                // Positions are formatted in hex for diagnostics. An int prints in two's
                // complement, so -1 shows as 0xFFFFFFFF and 4095 as 0xFFF.
                string motorMin = string.Format("0x{0:X}", m_RL_MotorPositionMin[(int)_Motor]);
                string motorMax = string.Format("0x{0:X}", m_RL_MotorPositionMax[(int)_Motor]);
                string motorCurrent = string.Format("0x{0:X}", m_RL_MotorPositionCurrent[(int)_Motor]);

                // A motor other than Iris, Focus or Zoom is cached but gets no diagnostics update.
                if (_Motor == enumRemoteLensMotor.Iris)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_IRIS_MIN], motorMin);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_IRIS_MAX], motorMax);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_IRIS_CURRENT], motorCurrent);
                }
                else if (_Motor == enumRemoteLensMotor.Focus)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FOCUS_MIN], motorMin);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FOCUS_MAX], motorMax);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_FOCUS_CURRENT], motorCurrent);
                }
                else if (_Motor == enumRemoteLensMotor.Zoom)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ZOOM_MIN], motorMin);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ZOOM_MAX], motorMax);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.RL_ZOOM_CURRENT], motorCurrent);
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_RL_MotorPositionUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitDimensions()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;

            try
            {
                // A single reply carries the current region, its limits and the ROI enable flag.
                byte[] reply = m_ServicevelvaLixera.Command(21, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_DimensionsGet response = new CMND_CAMERA_REPLY_DimensionsGet(reply);
                    m_Width = response.Width;
                    m_Height = response.Height;
                    m_OffsetX = response.OffsetX;
                    m_OffsetY = response.OffsetY;
                    m_WidthMax = response.WidthMax;
                    m_HeightMax = response.HeightMax;
                    m_WidthMin = response.WidthMin;
                    m_HeightMin = response.HeightMin;
                    m_ROIEnable = response.ROIEnable;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ROI_ENABLE], 
                            m_ROIEnable.ToString());
               }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitDimensions() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitShutterRate()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                // Two commands in sequence: the first gives the current and minimum rate, the
                // second the list of rates. An exception in the first skips the second.
                reply = m_ServicevelvaLixera.Command(7, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_ShutterRateGet response = new CMND_CAMERA_REPLY_ShutterRateGet(reply);
                    m_ShutterRateMin = response.ShutterRateMin;
                    m_ShutterRate = response.ShutterRate;
                }
                reply = m_ServicevelvaLixera.Command(6, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_ShutterRatesGet response = new CMND_CAMERA_REPLY_ShutterRatesGet(reply);
                    m_ShutterRates = response.ShutterRates;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitShutterRate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitFrameRate()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                // Reads the current fixed frame rate first, then the list of allowed rates.
                reply = m_ServicevelvaLixera.Command(10, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_FixedFrameRateGet response = new CMND_CAMERA_REPLY_FixedFrameRateGet(reply);
                    m_FixedFrameRate = response.FixedFrameRate;
                }
                reply = m_ServicevelvaLixera.Command(9, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_FixedFrameRatesGet response = new CMND_CAMERA_REPLY_FixedFrameRatesGet(reply);
                    m_FixedFrameRates = response.FixedFrameRates;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitFrameRate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitGain()
        {
            CMND_CAMERA_REPLY_GainGet response = null;
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;

            try
            {
                // One reply carries the minimum, maximum, step and current gain.
                reply = m_ServicevelvaLixera.Command(12, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    response = new CMND_CAMERA_REPLY_GainGet(reply);
                    m_GainMin = response.GainMin;
                    m_GainMax = response.GainMax;
                    m_GainInc = response.GainInc;
                    m_Gain = response.Gain;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitGain() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitImageQuality()
        {
            CMND_CAMERA_REPLY_ImageQualityGet response = null;
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;

            try
            {
                // One reply carries the image quality limits, step and value.
                reply = m_ServicevelvaLixera.Command(14, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    response = new CMND_CAMERA_REPLY_ImageQualityGet(reply);
                    m_ImageQualityMin = response.ImageQualityMin;
                    m_ImageQualityMax = response.ImageQualityMax;
                    m_ImageQualityInc = response.ImageQualityInc;
                    m_ImageQuality = response.ImageQuality;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitImageQuality() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitApproxBufferDuration()
        {
            CMND_CAMERA_REPLY_ApproxBufferDurationGet response = null;
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;

            try
            {
                // A single-value reply for the approximate buffer duration.
                reply = m_ServicevelvaLixera.Command(16, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    response = new CMND_CAMERA_REPLY_ApproxBufferDurationGet(reply);
                    m_ApproxBufferDuration = response.ApproxBufferDuration;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitApproxBufferDuration() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }


        //  Determine if we have remote access, set remote access property.
        private enumCameraAccessStatus m_InitRemoteAccessStatus()
        {
            CMND_CAMERA_REPLY_AccessStatusGet response = null;
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;

            // m_InitializeProperties reads the RemoteAccessStatus property afterwards rather than
            // this return value.
            enumCameraAccessStatus remoteAccessStatus = enumCameraAccessStatus.NotAccessible;

            try
            {
                reply = m_ServicevelvaLixera.Command(24, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    response = new CMND_CAMERA_REPLY_AccessStatusGet(reply);
                    // Assigning through the property keeps the diagnostics entry in step; on
                    // failure the previous status is kept.
                    RemoteAccessStatus = response.AccessStatus;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitRemoteAccessStatus() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
            return (remoteAccessStatus);
        }

        private void m_InitFpgaProperties()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                reply = m_ServicevelvaLixera.Command(25, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_FpgaPropertiesGet response = new CMND_CAMERA_REPLY_FpgaPropertiesGet(reply);
                    m_Type = response.CameraType;
                    // The two-argument Version leaves Build and Revision undefined, so major 3 and
                    // minor 2 give 3.2.
                    m_FpgaBitFileVersion = new System.Version(response.Major, response.Minor);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CAMERA_TYPE], m_Type.ToString());
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitFpgaProperties() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitImageSensorType()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                reply = m_ServicevelvaLixera.Command(26, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_ImageSensorTypeGet response = new CMND_CAMERA_REPLY_ImageSensorTypeGet(reply);
                    // The sensor type is stored and mirrored to diagnostics.
                    m_ImageSensorType = response.ImageSensorType;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.IMAGE_SENSOR_TYPE], m_ImageSensorType.ToString());
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitFpgaProperties() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_InitCaptureState()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                reply = m_ServicevelvaLixera.Command(27, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_CaptureStateGet response = new CMND_CAMERA_REPLY_CaptureStateGet(reply);
                    // Set through the property, so the diagnostics value follows.
                    CaptureState = response.CaptureState;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitCaptureState() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }
        private void m_InitDataPathState()
        {
            string narrative;
            int rc = (int)enumRetCodes.Failure;
            byte[] reply = null;
            try
            {
                reply = m_ServicevelvaLixera.Command(28, null, ref rc);
                if (rc == (int)enumRetCodes.Success)
                {
                    CMND_CAMERA_REPLY_DataPathStateGet response = new CMND_CAMERA_REPLY_DataPathStateGet(reply);
                    // Set through the property, like the capture state.
                    DataPathState = response.DataPathState;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_InitDataPathState() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        private void m_UpdateWcfConnectionType()
        {
            string narrative;
            try
            {
                if (m_ServicevelvaLixera != null)
                {
                    // CurrentWcfConnectionType is taken from the proxy, not from the default given
                    // at set-up, and the Start and Stop methods branch on it.
                    CurrentWcfConnectionType = m_ServicevelvaLixera.WcfConnectionType;
                }
            }
            catch (Exception e)
            {
                narrative = string.Format("Camera::m_UpdateWcfConnectionType() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
            }
        }

        /// <summary>
        /// Polling loop for live images, used for NetTcp and HTTP connections. A wait timeout of -1
        /// blocks until an event arrives, which is the stopped state. A timeout of 0 makes WaitAny
        /// return WaitTimeout at once, so each pass fetches one image and then paces itself. Exit
        /// ends the loop; Start and Stop only switch the timeout.
        /// </summary>
        private void t_LiveImagesRequest()
        {
            string narrative;
            bool threadTerminate = false;
            // Starts parked: an infinite timeout makes WaitAny block until one of the three events
            // is set.
            TimeSpan threadWaitTimeout = TimeSpan.FromMilliseconds(-1);

            int index = 0;
            int ret = 0;
            byte[] reply = null;
            // The stopwatch times each pass in milliseconds for pacing; mSecOld marks the end of
            // the previous pass.
            Stopwatch sw = new Stopwatch();
            long mSecAct = 0;
            long mSecOld = 0;
            long delta = 0;
            // forceRequest lets the first image after a Start go out without pacing. It clears
            // after the first successful non-null image.
            bool forceRequest = true;

            sw.Start();
            while (threadTerminate == false)
            {
                // WaitAny returns the lowest signalled index, or WaitTimeout when no event is set
                // before the timeout expires.
                index = WaitHandle.WaitAny(m_LiveImagesWO, threadWaitTimeout);
                if (index == (int)enumThreadLiveImagesEvents.Start)
                {
                    // Moving from stopped to running: a zero timeout makes the next WaitAny return
                    // WaitTimeout at once unless an event is pending.
                    threadWaitTimeout = TimeSpan.FromMilliseconds(0);
                    forceRequest = true;
                }
                else if (index == (int)enumThreadLiveImagesEvents.Stop)
                {
                    threadWaitTimeout = TimeSpan.FromMilliseconds(-1);
                }
                else if (index == (int)enumThreadLiveImagesEvents.Exit)
                {
                    threadTerminate = true;
                }
                // WAIT TIMEOUT Expired
                else if (index == WaitHandle.WaitTimeout)
                {
                    try
                    {
                        ret = (int)enumRetCodes.Failure;

                        // The proxy call is made under LockPublicFunction, so it never overlaps
                        // the locked public requests on the same proxy.
                        lock (LockPublicFunction)
                        {
                            if (ConnectionStatus == enumWcfConnectionStatus.Connected)
                            {
                                 reply = m_ServicevelvaLixera.LiveImageRequest(ref ret);
                            }
                            else
                            {
                                // When not connected, the thread stops itself by setting its own
                                // Stop event, which the next WaitAny picks up. ret stays Failure,
                                // so this pass also logs an error.
                                m_LiveImagesWO[(int)enumThreadLiveImagesEvents.Stop].Set();
                            }
                        }

                        // Pacing: delta is the time since the previous pass ended, including the
                        // request. At 10 images per second the interval is 100 ms, so a 30 ms
                        // request leads to a 70 ms sleep before the image is published.
                        mSecAct = sw.ElapsedMilliseconds;
                        delta = mSecAct - mSecOld;

                        if (delta < m_LiveImageRateTimeDelta)
                        {
                            if (forceRequest == false)
                            {
                                long holdThread = m_LiveImageRateTimeDelta - delta;
                                Thread.Sleep(TimeSpan.FromMilliseconds(holdThread));
                                m_LiveImageAdjustmentCounter++;
                            }
                        }
                        if (ret == (int)enumRetCodes.Success)
                        {
                            if (reply != null)
                            {
                                EventArgsLiveImage eCam = new EventArgsLiveImage(m_EngineId, this.Id, reply);

                                // Each image goes to subscribers on its own thread, so a slow
                                // subscriber does not hold up the polling loop.
                                Thread notify = new Thread(e_LiveImage);
                                notify.Start(eCam);
                                forceRequest = false;
                            }
                        }
                        else
                        {
                            narrative = string.Format("Camera::t_LiveImages() LiveImageRequest() retuned _RetCode = {0}", ret.ToString());
                            m_Diag.SendMsg(enumDiagMsgType.Error, narrative);
                        }

                        // Marks the end of this pass; the next pass measures its delta from here.
                        mSecOld = sw.ElapsedMilliseconds;

                    }
                    catch (Exception)
                    { }
                }
            }
        }
        /// <summary>
        /// Boundary polling. Start switches to a one-second timeout, so each timeout sends one
        /// boundary request and, on Success, publishes the result on a new thread. Stop returns to
        /// an infinite wait, and Exit ends the loop.
        /// </summary>
        private void t_BoundariesRequest()
        {
            bool threadTerminate = false;
            TimeSpan threadWaitTimeout = TimeSpan.FromMilliseconds(-1);
            int index = 0;
            int ret = 0;
            // These values carry over between polls. A failed poll publishes nothing, so stale
            // values are not re-sent.
            long boundaryUpper = 0;
            long boundaryLower = 0;
            bool boundaryWrapped = false;

            while (threadTerminate == false)
            {
                index = WaitHandle.WaitAny(m_BoundariesWO, threadWaitTimeout);
                if (index == (int)enumThreadBoundariesEvents.Start)
                {
                    threadWaitTimeout = TimeSpan.FromMilliseconds(1000);
                }
                else if (index == (int)enumThreadBoundariesEvents.Stop)
                {
                    threadWaitTimeout = TimeSpan.FromMilliseconds(-1);
                }
                else if (index == (int)enumThreadBoundariesEvents.Exit)
                {
                    threadTerminate = true;
                }
                // WAIT TIMEOUT Expired
                else if (index == WaitHandle.WaitTimeout)
                {
                    try
                    {
                        ret = (int)enumRetCodes.Failure;
                        lock (LockPublicFunction)
                        {
                            if (ConnectionStatus == enumWcfConnectionStatus.Connected)
                            {
                                m_ServicevelvaLixera.BoundariesRequest(ref boundaryUpper, ref boundaryLower, ref boundaryWrapped, ref ret);
                            }
                            else
                            {
                                // Same self-stop as the live image thread when the connection is
                                // gone.
                                m_BoundariesWO[(int)enumThreadBoundariesEvents.Stop].Set();
                            }
                        }
                        if (ret == (int)enumRetCodes.Success)
                        {
                            EventArgsBoundaries eCam = new EventArgsBoundaries(this.Id, boundaryUpper, boundaryLower, boundaryWrapped);

                            Thread notify = new Thread(e_Boundaries);
                            notify.Start(eCam);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }
    }
}
