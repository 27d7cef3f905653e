/*
 * Wraps one engine camera as an image source for the slider. v_Configure obtains the camera and
 * subscribes to its status, live-image, boundary and data-path events. v_Connect later connects
 * only when the camera is accessible, connection is allowed and its data path is started. Camera
 * callbacks update shared fields (boundaries under m_BoundaryLock, the latest frame under
 * m_LiveImageLock) and then re-raise events to subscribers on a fresh thread. i_DisplayLiveImage
 * draws the stored frame in the viewer. v_Release sets m_Release first, which most handlers check
 * so that late callbacks are ignored, then disconnects and hands the camera back to the engine.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using _torleLin;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using BraviVik;

using ClipSharpView;

namespace SharpSlider
{
    /// <summary>
    /// m_Camera and m_Key stay unset until v_Configure succeeds, and v_Connect returns false while
    /// m_Camera is null, so configuration has to come before connecting.
    /// </summary>
    class ImageSourceCamera : ImageSource
    {
        #region class constructor
        /// <summary>
        /// The camera is registered with the viewer here, before any camera object exists; the
        /// camera itself is fetched later by v_Configure.
        /// </summary>
        public ImageSourceCamera(Engine _Engine, Guid _Id, CameraSharpView.CameraViewer _Viewer, bool _DiagEnable, double _DiagParentId) : base(_Id, _Viewer, _DiagEnable, _DiagParentId)
        {
            m_Engine = _Engine;

            ((CameraSharpView.CameraViewer)m_Viewer).AddCamera(_Engine, _Id, m_DiagnosticsEnabled, m_DiagId);

            m_ImageSourceType = enumImageSourceType.Camera;
            m_DiagSetProperty(2, m_ImageSourceType.ToString());

            // The lock has to exist before any frame can arrive, because it guards m_LiveImage
            // between the camera callback thread and i_DisplayLiveImage.
            m_LiveImageLock = new object();

            // Every viewer property change is turned into an OnGoLive request by
            // m_OnViewer_PropertyChanged.
            _Viewer.OnCameraViewerPropertyChanged += new CameraSharpView.CameraViewerEventHandler(m_OnViewer_PropertyChanged);
        }
        #endregion

        #region event handling and delegation functions
        /// <summary>
        /// Raises OnGoLive synchronously on the caller's thread for any viewer property change,
        /// whichever property it was; after release nothing is raised.
        /// </summary>
        protected void m_OnViewer_PropertyChanged(Object sender, CameraSharpView.EventArgsCameraViewer e)
        {
            string Msg;

            try
            {
                if (m_Release == false)
                {
                    if (OnGoLive != null)
                        OnGoLive(this, new EventArgs());
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnViewer_PropertyChanged() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Only a status other than Connected signals the first m_ConnectWO entry; a Connected
        /// status is just logged.
        /// </summary>
        private void m_OnCamera_ConnectionStatusChangedHandler(Object Sender, EventArgsConnectionStatusChanged e)
        {
            string Msg;

            try
            {
                if (m_Release == false)
                {
                    Msg = string.Format("m_OnCamera_ConnectionStatusChangedHandler() ConnectionStatus = {0}", e.ConnectionStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    if (e.ConnectionStatus != enumWcfConnectionStatus.Connected)
                        m_ConnectWO[0].Set();
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_ConnectionStatusChangedHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Every access status, whatever its value, is logged and signals the first m_ConnectWO
        /// entry.
        /// </summary>
        private void m_OnCamera_AccessStatusHandler(Object Sender, EventArgsAccessStatus e)
        {
            string Msg;

            try
            {
                if (m_Release == false)
                {
                    Msg = string.Format("m_OnCamera_AccessStatusHandler() Status = {0}", e.AccessStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    m_ConnectWO[0].Set();
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_AccessStatusHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Same pattern as the access handler: any remote access change is logged and signals the
        /// first m_ConnectWO entry.
        /// </summary>
        private void m_OnCamera_RemoteAccessStatusChangeHandler(Object Sender, EventArgsRemoteAccessStatusChange e)
        {
            string Msg;

            try
            {
                if (m_Release == false)
                {
                    Msg = string.Format("m_OnCamera_RemoteAccessStatusChangeHandler() Status = {0}", e.RemoteAccessStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    m_ConnectWO[0].Set();
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_RemoteAccessStatusChangeHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// The three boundary values are copied together under m_BoundaryLock so a reader never
        /// sees a lower bound from one event with an upper bound from another. The event is then
        /// passed to e_OnBoundaries on a new thread, so the camera callback returns without waiting
        /// for subscribers.
        /// </summary>
        protected void m_OnCamera_BoundariesHandler(object sender, EventArgsBoundaries _Event)
        {
            string          Msg;
            Thread          e_OnBoundaries_Thread;

            try
            {
                if (m_Release == false)
                {
                    lock (m_BoundaryLock)
                    {
                        m_BoundaryBeginTime = _Event.BoundaryLower;
                        m_BoundaryEndTime = _Event.BoundaryUpper;
                        m_BoundaryWrapped = _Event.BoundaryWrapped;
                    }

                    e_OnBoundaries_Thread = new Thread(e_OnBoundaries);
                    e_OnBoundaries_Thread.Start(_Event);
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_BoundariesHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        protected void m_OnCamera_LiveImageHandler(object sender, EventArgsLiveImage _Event)
        {
            string Msg;
            Thread e_LiveImageAvailable_Thread;

            try
            {
                if (m_Release == false)
                {
                    // Only the newest frame is kept: each callback overwrites m_LiveImage, so
                    // frames arriving faster than they are displayed are dropped.
                    lock(m_LiveImageLock)
                    {
                        m_LiveImage = _Event.Image;
                    }

                    // The args carry only the source Id, not the image; the frame itself is read
                    // from m_LiveImage, for example through i_DisplayLiveImage.
                    LiveImageAvailableEventArgs Args = new LiveImageAvailableEventArgs(m_Id);

                    e_LiveImageAvailable_Thread = new Thread(e_LiveImageAvailable);
                    e_LiveImageAvailable_Thread.Start(Args);
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_LiveImageHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Unlike the other camera handlers this one has no m_Release check, so the stored state
        /// and its diagnostics property update even after release; only the forwarded event is
        /// suppressed then, inside e_DataPathStateChanged.
        /// </summary>
        private void m_OnCamera_DataPathStateChangeHandler(Object Sender, EventArgsDataPathStateChange _Event)
        {
            string          Msg;
            Thread          e_DataPathStateChanged_Thread;
            
            try
            {
                // m_DataPathState feeds IsLiveAvailable, so any state other than Started makes
                // live unavailable at once.
                m_DataPathState = _Event.DataPathState;
                m_DiagSetProperty((int)DP_ImageSourceCamera.DP_DATA_PATH_STATE, m_DataPathState.ToString());

                Msg = string.Format("m_OnCamera_DataPathStateChangeHandler() State = {0}", m_DataPathState.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                DataPathStateChangedEventArgs Args = new DataPathStateChangedEventArgs(m_Id, m_DataPathState);
                e_DataPathStateChanged_Thread = new Thread(e_DataPathStateChanged);
                e_DataPathStateChanged_Thread.Start(Args);
            }
            catch (Exception Ex)
            {
                Msg = string.Format("m_OnCamera_DataPathStateChangeHandler() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Runs on its own thread; m_Release is checked again here because release can happen
        /// between the camera callback and this thread starting.
        /// </summary>
        private void e_LiveImageAvailable(object _Param)
        {
            string Msg;

            try
            {
                if ((OnLiveImageAvailable != null) && (m_Release == false))
                    OnLiveImageAvailable(this, (LiveImageAvailableEventArgs)_Param);
            }
            catch (Exception Ex)
            {
                Msg = string.Format("e_LiveImageAvailable() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Worker-thread counterpart of the data path handler; the subscriber check and the release
        /// check are repeated for the same reason as in e_LiveImageAvailable.
        /// </summary>
        private void e_DataPathStateChanged(object _Param)
        {
            string          Msg;

            try
            {
                if ((OnDataPathStateChanged != null) && (m_Release == false))
                    OnDataPathStateChanged(this, (DataPathStateChangedEventArgs)_Param);
            }
            catch (Exception Ex)
            {
                Msg = string.Format("e_DataPathStateChanged() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        #endregion

        #region implement abstract methods in base class
        /// <summary>
        /// Returns false when the engine has no camera for Id, leaving nothing subscribed. m_Key
        /// from GetCamera is kept because v_Release must hand it back to ReleaseCamera.
        /// </summary>
        internal override bool v_Configure()
        {
            bool            Ret = false;
            string          Msg;

            try
            {
                m_Camera = m_Engine.GetCamera(Id, out m_Key);
                if (m_Camera != null)
                {
                    // m_ImageSource is the reference v_MakeClip uses, so clips are cut by this
                    // same camera object.
                    m_ImageSource = m_Camera;

                    //
                    // Initialize local members REQUIRED
                    //
                    m_DataPathState = m_Camera.DataPathState;
                    // The state is read once here, before the handlers are attached; after that
                    // only m_OnCamera_DataPathStateChangeHandler changes it.
                    m_DiagSetProperty((int)DP_ImageSourceCamera.DP_DATA_PATH_STATE, m_DataPathState.ToString());

                    //
                    // Add event handlers, REQUIRED
                    //
                    m_Camera.OnDataPathStateChangeHandler += new DataPathStateChangeEventHandler(m_OnCamera_DataPathStateChangeHandler);
                    m_Camera.OnConnectionStatusChangedHandler += new ConnectionStatusChangedEventHandler(m_OnCamera_ConnectionStatusChangedHandler);
                    m_Camera.OnAccessStatusHandler += new AccessStatusEventHandler(m_OnCamera_AccessStatusHandler);
                    m_Camera.OnRemoteAccessStatusChangeHandler += new RemoteAccessStatusChangeEventHandler(m_OnCamera_RemoteAccessStatusChangeHandler);
                    m_Camera.OnLiveImageHandler += new LiveImageEventHandler(m_OnCamera_LiveImageHandler);
                    m_Camera.OnBoundariesHandler += new BoundariesEventHandler(m_OnCamera_BoundariesHandler);

                    m_Viewer.SetMaxWidthHeight(m_Camera.WidthMax, m_Camera.HeightMax);

                    //
                    // MUST enable to complete the connect
                    //
                    m_ConnectWO[(int)enumConnectEvents.Connect].Set();

                    Ret = true;
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("v_Configure() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }

            return (Ret);
        }

        /// <summary>
        /// Returns true only when this call performed a successful Connect. Example: accessible,
        /// allowed, Started and not connected, and Connect succeeds, so IsAvailable becomes true
        /// and true is returned. A second call then finds IsConnected true, does nothing and
        /// returns false. A stopped data path or a refused connection also returns false and leaves
        /// availability unchanged.
        /// </summary>
        internal override bool v_Connect()
        {
            bool            Ret = false;
            string          Msg;
            enumRetCodes    RetCode = enumRetCodes.Success;

            try
            {
                //
                // Connect
                //
                if (m_Camera != null)
                {
                    if (m_Camera.IsAccessible == true)
                    {
                        if ((m_Camera.IsConnectionAllowed == true) && 
                            (m_Camera.DataPathState == _calnoTo.Camera.enumCameraDataPathState.Started) &&
                            (m_Camera.IsConnected == false))
                        {
                            // The viewer shows progress for the duration of the Connect call.
                            m_Viewer.StartProgress();

                            Ret = m_Camera.Connect(ref RetCode);
                            if (Ret == true)
                                m_IsAvailableUpdate(true);

                            m_Viewer.StopProgress();
                        }
                    }
                    else
                    {
                        // An inaccessible camera is disconnected if still connected and marked
                        // unavailable, which raises the availability event when the value changes.
                        if (m_Camera.IsConnected == true)
                            m_Camera.Disconnect();

                        m_IsAvailableUpdate(false);
                    }
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("v_Connect() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }

            return (Ret);
        }

        internal override void v_Release()
        {
            string Msg;

            try
            {
                // Set first so that camera events arriving during the disconnect below are ignored
                // by the handlers that check it.
                m_Release = true;

                if ((m_Camera != null) && (m_Camera.IsAccessible == true) && (m_Camera.IsConnected == true))
                    m_Camera.Disconnect();

                base.v_Release();

                // Returns the camera to the engine with the key obtained in v_Configure.
                m_Engine.ReleaseCamera(Id, m_Key);

                // Removing a freshly created delegate works because C# delegate removal matches by
                // target object and method, not by delegate instance.
                m_Camera.OnLiveImageHandler -= new LiveImageEventHandler(m_OnCamera_LiveImageHandler);
                m_Camera.OnBoundariesHandler -= new BoundariesEventHandler(m_OnCamera_BoundariesHandler);
            }
            catch (Exception Ex)
            {
                Msg = string.Format("v_Release() EXCEPTION = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Returns 1 if MakeClip throws, otherwise the camera's own return code. The final argument
        /// is passed as Guid.Empty.
        /// </summary>
        internal override int v_MakeClip(long BeginTime, long EndTime, long MarkerTime, Guid _GroupId)
        {
            string Msg;
            int        Ret = 1;

            try
            {
                Ret = m_ImageSource.MakeClip(BeginTime, EndTime, MarkerTime, _GroupId, Guid.Empty);
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_MakeClip() Exception = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }

            return (Ret);
        }

        /// <summary>
        /// Adds a blank spacer row and then the data path state, in the same order as DP_Blank1 and
        /// DP_DATA_PATH_STATE; the latter is refreshed later through m_DiagSetProperty. The index
        /// returned in _Dump is discarded.
        /// </summary>
        protected override void v_DiagPropsCreate()
        {
            int             _Dump;
            string          Msg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.AddObjectProperty(out _Dump, " ", " ");

                    m_DiagObject.AddObjectProperty(out _Dump, "Data Path State", m_DataPathState.ToString());
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("v_DiagPropsCreate() Exception = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        protected override void v_DiagPropsUpdate()
        {
            string          Msg;

            try
            {
                if (m_DiagObject != null)
                {
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("v_DiagPropsUpdate() Exception = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Does nothing unless the camera is both accessible and connected; the camera's return
        /// code is only logged.
        /// </summary>
        internal void i_StartBoundaries()
        {
            string      Msg;

            try
            {
                if ((m_Camera.IsAccessible == true) && (m_Camera.IsConnected == true))
                {
                    int Ret = m_Camera.BoundariesStart();

                    Msg = string.Format("i_StartBoundaries() Ret = {0}", Ret);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_StartBoundaries() catch (Exception) = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        internal void i_StopBoundaries()
        {
            string      Msg;

            try
            {
                if ((m_Camera.IsAccessible == true) && (m_Camera.IsConnected == true))
                {
                    int Ret = m_Camera.BoundariesStop();

                    Msg = string.Format("i_StopBoundaries() Ret = {0}", Ret);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_StopBoundaries() catch (Exception) = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Uses the same guard as i_StartBoundaries. The value 25 is passed to LiveImageStart
        /// unchanged, and the return code is only logged.
        /// </summary>
        internal void i_StartLiveImages()
        {
            string      Msg;

            try
            {
                if ((m_Camera.IsAccessible == true) && (m_Camera.IsConnected == true))
                {
                    int Ret = m_Camera.LiveImageStart(25);

                    Msg = string.Format("i_StartLiveImages() Ret = {0}", Ret);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_StartLiveImages() catch (Exception) = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Same guard as the start methods, but no return code is logged.
        /// </summary>
        internal void i_StopLiveImages()
        {
            string      Msg;

            try
            {
                if ((m_Camera.IsAccessible == true) && (m_Camera.IsConnected == true))
                    m_Camera.LiveImageStop();
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_StopLiveImages() catch (Exception) = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        //
        // hook for active scrubber to display a live image
        //
        internal int i_DisplayLiveImage()
        {
            // Returns 0 when a frame was drawn, and 1 when there is no viewer, no frame has
            // arrived yet, or drawing throws.
            int Ret = 1;
            string Msg;

            try
            {
                if (m_Viewer != null)
                {
                    // Drawing happens inside the lock, so the camera callback cannot swap
                    // m_LiveImage mid-display; it waits until drawing finishes.
                    lock (m_LiveImageLock)
                    {
                        if (m_LiveImage != null)
                        {
                            m_Viewer.DisplayImage(m_LiveImage);

                            m_ImageDisplayed = true;
                            // The timestamp and frame rate come from the same frame that was just
                            // drawn, keeping them consistent with the display.
                            m_CurrDisplayedTimestamp = m_LiveImage.Timestamp;
                            m_FrameRateUpdate(m_LiveImage.FrameRate);

                            Ret = 0;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Msg = string.Format("i_DisplayLiveImage() catch (Exception) = {0}", Ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }

            return (Ret);
        }
        #endregion

        #region local and protected methods
        /// <summary>
        /// Acts only on a real change, so repeated calls with the same value raise nothing.
        /// Becoming available raises the connected event synchronously first. The availability
        /// event then goes out on a new thread for both true and false.
        /// </summary>
        private bool m_IsAvailableUpdate(bool _IsAvailable)
        {
            bool Ret = false;
            string Msg;

            try
            {
                if (IsAvailable != _IsAvailable)
                {
                    IsAvailable = _IsAvailable;

                    if (_IsAvailable == true)
                        e_OnImageSourceConnected(new ImageSourceConnectedEventArgs(Id));

                    Msg = string.Format("m_IsAvailableUpdate() IsAvailable = {0}", IsAvailable.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    Thread e_OnImageSourceAvailableThread = new Thread(e_OnImageSourceAvailable);
                    e_OnImageSourceAvailableThread.Start(new ImageSourceAvailableEventArgs(Id, IsAvailable));
                }
            }
            catch (Exception)
            {
            }

            return (Ret);
        }
        #endregion

        #region local enumerations and definitions
        /// <summary>
        /// Values continue from 5, so DP_Blank1 = 5, DP_DATA_PATH_STATE = 6 and NUM_DIAG_PROPS = 7.
        /// </summary>
        internal enum DP_ImageSourceCamera                   // Diagnostics Properties
        {
            DP_Blank1 = 5,
            DP_DATA_PATH_STATE,
            NUM_DIAG_PROPS
        }
        #endregion

        #region event handler declarations
        public event ImageSourceGoLiveEventHandler OnGoLive;
        public event LiveImageAvailableEventHandler OnLiveImageAvailable;
        public event DataPathStateChangedEventHandler OnDataPathStateChanged;
        #endregion

        #region public properties
        /// <summary>
        /// Live is offered only when the source is available and the camera's data path is Started;
        /// an available source in any other data path state gives false.
        /// </summary>
        public bool IsLiveAvailable
        {
            get
            {
                bool Ret = false;

                if ((IsAvailable == true) && (m_DataPathState == _calnoTo.Camera.enumCameraDataPathState.Started))
                    Ret = true;

                return (Ret);
            }
        }
        #endregion

        #region local and protected fields
        private Engine m_Engine;
        private Camera m_Camera;
        private Guid m_Key;
        /// <summary>
        /// The latest camera frame; null until the first live image arrives, and read and written
        /// only under m_LiveImageLock.
        /// </summary>
        protected _calnoTo.Images.Image2020 m_LiveImage;
        protected object m_LiveImageLock;
        protected _calnoTo.Camera.enumCameraDataPathState m_DataPathState;
        #endregion
    }
}
