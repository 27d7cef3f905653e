/*
 * Manages a set of camera image sources and runs two worker threads that merge what the cameras
 * report. Each camera gets a ManualResetEvent, kept in one dictionary for live images and another
 * for boundaries and keyed by camera Guid. The camera event handlers set these, and each worker
 * thread waits until every event in its dictionary is set, resets them, then processes one round.
 * In the live round, each tracked camera shows its live image and the earliest frame time is
 * reported. In the boundaries round, the cameras' boundaries are merged into one event. Adding or
 * removing a camera stops the streams, joins the thread, changes the dictionary, then recreates
 * the thread and restarts the streams, so a dictionary is never changed under a running thread.
 * The engine's combined frame rate and its limit choose the border colour and status text that
 * v_ViewerAppearance applies to the viewers.
 */
using _torleLin;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using _calnoTo.Viewer;
using CameraSharpView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace SharpSlider
{
    /// <summary>
    /// Specialises ImageSourceManager for cameras: it builds ImageSourceCamera objects, listens to
    /// their events and keeps the shared live-image and boundaries threads in step with which
    /// cameras are available.
    /// </summary>
    internal class ImageSourceManagerCamera : ImageSourceManager
    {
        // Diagnostics Properties

        protected enum ImageSourceManagerCameraDiagProps
        {
            // derived properties

            DP_Blank1 = 9,
            /// <summary>
            /// Follows DP_Blank1 = 9, so it is 10; it is the index passed to m_DiagSetProperty for
            /// the boundaries counter and matches the second property added in v_DiagPropsCreate.
            /// </summary>
            DP_BOUNDARIES_CTR,
            /// <summary>
            /// Value 11, the index of the live image counter, matching the third property added in
            /// v_DiagPropsCreate.
            /// </summary>
            DP_LIVE_IMAGE_CTR,
            /// <summary>
            /// Value 12, one past the last property index of this class.
            /// </summary>
            DP_NumProps
        }

        // Event Declarations

        private ImageSourceCameraGoLiveEventHandler m_OnImageSourceCameraGoLive;
        public event ImageSourceCameraGoLiveEventHandler OnImageSourceCameraGoLive
        {
            // Synchronized makes add and remove lock on this instance, so subscriptions made from
            // different threads cannot overwrite each other's delegate combination.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_OnImageSourceCameraGoLive += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_OnImageSourceCameraGoLive -= value; }
        }

        // Data Declarations

        private _torleLin.Engine   m_Engine;            // Engine object
        /// <summary>
        /// Kept current by m_OnEngine_CombinedFrameRatesChangeHandler; seeded once in the
        /// constructor.
        /// </summary>
        private int                        m_EngineCombinedFrameRates;
        private int                        m_EngineCombinedFrameRatesLimit;
        /// <summary>
        /// True only while the combined rate is strictly greater than the limit; it picks the red
        /// branch in v_ViewerAppearance.
        /// </summary>
        private bool                       m_EngineCombinedFrameRateLimitExceeded;

        /// <summary>
        /// Runs t_BoundariesThread; null whenever no boundaries thread has been started or after
        /// m_BoundariesThreadRelease joined it.
        /// </summary>
        private Thread m_BoundariesThread;
        /// <summary>
        /// Held by m_BoundariesAdd and m_BoundariesRemove, so two availability changes cannot stop
        /// and restart the boundaries thread at the same time.
        /// </summary>
        private object m_BoundariesLock;
        /// <summary>
        /// Guards m_BoundariesEvents against the handler that sets an event and the method that
        /// sets or resets all events at once.
        /// </summary>
        private object m_BoundariesEventsLock;
        /// <summary>
        /// One event per camera currently tracked for boundaries; m_OnImageSource_Boundaries sets a
        /// camera's entry and t_BoundariesThread waits for all entries.
        /// </summary>
        private Dictionary<Guid, ManualResetEvent> m_BoundariesEvents;
        /// <summary>
        /// Read by t_BoundariesThread after each wake-up; set true by m_BoundariesThreadRelease
        /// just before it wakes and joins the thread.
        /// </summary>
        private bool m_bExitBoundariesThread;

        private Thread m_LiveImagesThread;
        /// <summary>
        /// Held by start, stop, add and remove of live images so the stop, join, rebuild and
        /// restart sequence runs as one step.
        /// </summary>
        private object m_LiveImagesLock;
        /// <summary>
        /// Guards m_LiveImagesEvents against the live image handler, the availability handler and
        /// m_LiveImagesEventsSet.
        /// </summary>
        private object m_LiveImagesEventsLock;
        /// <summary>
        /// Filled only while live images are active; i_StopLiveImages clears it, so outside live
        /// mode its count is 0.
        /// </summary>
        private Dictionary<Guid, ManualResetEvent> m_LiveImagesEvents;
        private bool m_bExitLiveImagesThread;
        /// <summary>
        /// True from i_StartLiveImages until i_StopLiveImages, or until v_SourcesAvailableUpdate
        /// finds no available source; while false, m_LiveImagesAdd and m_LiveImagesRemove leave the
        /// live thread alone.
        /// </summary>
        private bool m_bLiveImagesActive;

        /// <summary>
        /// Counts processed boundaries rounds; reset to 0 each time the boundaries thread is
        /// released.
        /// </summary>
        protected int m_DiagBoundariesCtr;
        /// <summary>
        /// Counts processed live image rounds; reset to 0 each time the live thread is released.
        /// </summary>
        protected int m_DiagLiveImagesCtr;

        /// <summary>
        /// Any exception is logged as an error and not rethrown, so the object may exist with some
        /// of its locks or dictionaries never created.
        /// </summary>
        public ImageSourceManagerCamera(_torleLin.Engine _Engine, bool _DiagEnable, double _DiagParentId) : base(_DiagEnable, _DiagParentId)
        {
            string Msg;

            try
            {
                m_Engine = _Engine;                                                                                                 // save the engine object
                // From here on the handler keeps the rate fields current; the two reads below give
                // them their starting values.
                m_Engine.OnCombinedFrameRatesChangeHandler += new CombinedFrameRatesChangeEventHandler(m_OnEngine_CombinedFrameRatesChangeHandler);
                m_EngineCombinedFrameRates = m_Engine.CombinedFrameRates;
                m_EngineCombinedFrameRatesLimit = m_Engine.CombinedFrameRatesLimit;

                // Strictly greater: with a rate of 240 and a limit of 240 the flag stays false,
                // and with 241 it becomes true.
                if (m_EngineCombinedFrameRates > m_EngineCombinedFrameRatesLimit)
                {
                    m_EngineCombinedFrameRateLimitExceeded = true;
                }

                m_ImageSourceType = enumImageSourceType.Camera;                                                                     // set the image source type

                m_LiveImagesLock = new object();
                m_LiveImagesEventsLock = new object();
                m_LiveImagesEvents = new Dictionary<Guid, ManualResetEvent>();

                m_BoundariesLock = new object();
                m_BoundariesEventsLock = new object();
                m_BoundariesEvents = new Dictionary<Guid, ManualResetEvent>();
            }

            catch (Exception e)
            {
                Msg = string.Format("ImageSourceManagerCamera() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Runs whenever the engine reports new combined rates; it recomputes the exceeded flag in
        /// both directions and then refreshes every viewer.
        /// </summary>
        private void m_OnEngine_CombinedFrameRatesChangeHandler(object Sender, EventArgsCombinedFrameRatesChange _Event)
        {
            string Msg;

            try
            {
                Msg = string.Format("m_OnEngine_CombinedFrameRatesChangeHandler() Combined Frame Rate = {0}, Combined Frame Rate Limit = {1}", _Event.CombinedFrameRates, _Event.CombinedFrameRatesLimit);
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                m_EngineCombinedFrameRates = _Event.CombinedFrameRates;
                m_EngineCombinedFrameRatesLimit = _Event.CombinedFrameRatesLimit;

                if (m_EngineCombinedFrameRates > m_EngineCombinedFrameRatesLimit)
                {
                    m_EngineCombinedFrameRateLimitExceeded = true;
                }
                else
                {
                    m_EngineCombinedFrameRateLimitExceeded = false;
                }

                // Must come after the flag update, because v_ViewerAppearance picks its branch
                // from m_EngineCombinedFrameRateLimitExceeded.
                v_ViewerAppearance();
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnEngine_CombinedFrameRatesChangeHandler() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// When a camera connects while live display is off, one frame at the current display time
        /// is requested so the viewer shows the paused position; the returned frame time and rate
        /// are not used.
        /// </summary>
        private void m_OnImageSource_Connected(object sender, ImageSourceConnectedEventArgs _Event)
        {
            string Msg;
            ImageSource ImageSrc = null;
            ulong pFrameTime = 0;
            uint pFrameRate = 0;

            try
            {
                // While live images are active, t_LiveImageThread supplies frames, so no single
                // frame is requested.
                if (!m_bLiveImagesActive)                                                                               // if display is not active
                {
                    // A camera Id not in m_Sources is only logged.
                    if (m_Sources.ContainsKey(_Event.Id))
                    {
                        ImageSrc = m_Sources[_Event.Id];
                        m_RequestByTime(ImageSrc, m_CurrDisplayTimeStamp, ref pFrameTime, ref pFrameRate);             // request and display a frame by time
                    }
                }

                Msg = string.Format("m_OnImageSource_Connected() Camera Id = {0}", _Event.Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_Connected() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Moves a camera into or out of both the boundaries and the live image event sets as its
        /// availability changes.
        /// </summary>
        private void m_OnImageSource_Available(object sender, ImageSourceAvailableEventArgs _Event)
        {
            string Msg;

            try
            {
                Msg = string.Format("m_OnImageSource_Available() Camera Id = {0}, Available = {1}", _Event.Id.ToString(), _Event.Available.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                // Boundaries are removed before live images here and added before them below; each
                // call restarts its own thread independently.
                if (!_Event.Available)                                                  // If the image source is NOT available
                {
                    m_BoundariesRemove(_Event.Id);
                    m_LiveImagesRemove(_Event.Id);
                }

                else                                                                    // If the image source IS available
                {
                    m_BoundariesAdd(_Event.Id);
                    m_LiveImagesAdd(_Event.Id);
                }

                // Outside live mode m_LiveImagesEvents is always empty, so every availability
                // change refreshes the available-sources state; in live mode this happens only
                // after the last tracked camera is removed.
                lock (m_LiveImagesEventsLock)
                {
                    if (m_LiveImagesEvents.Count() == 0)                                                                // if there are no cameras left
                    {
                        v_SourcesAvailableUpdate();
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_Available() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Marks one camera's live image as ready. Because the event is manual-reset, two reports
        /// from camera A before camera B reports count as one, and the round starts only when B
        /// reports too.
        /// </summary>
        private void m_OnImageSource_LiveImagesAvailable(object sender, LiveImageAvailableEventArgs _Event)
        {
            string Msg;

            try
            {
                // After shutdown nothing is signalled, so no further live image rounds are
                // triggered by cameras.
                if (!m_Shutdown)
                {
                    lock (m_LiveImagesEventsLock)
                    {
                        // Images from cameras not in the current event set are ignored.
                        if (m_LiveImagesEvents.ContainsKey(_Event.CameraId))
                        {
                            m_LiveImagesEvents[_Event.CameraId].Set();                                              // set the event
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_LiveImagesAvailable() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Marks one camera's boundaries as ready for t_BoundariesThread; it behaves like the live
        /// image handler, including the shutdown and unknown-camera cases.
        /// </summary>
        private void m_OnImageSource_Boundaries(object Sender, EventArgsBoundaries _Event)
        {
            string Msg;

            try
            {
                if (!m_Shutdown)
                {
                    lock (m_BoundariesEventsLock)
                    {
                        if (m_BoundariesEvents.ContainsKey(_Event.CameraId))
                        {
                            m_BoundariesEvents[_Event.CameraId].Set();                                              // set the event
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_Boundaries() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Only logs the new data path state; no state in this class changes.
        /// </summary>
        private void m_OnImageSource_DataPathStateChanged(object sender, DataPathStateChangedEventArgs _Event)
        {
            string Msg;

            try
            {
                Msg = string.Format("m_OnImageSource_DataPathStateChanged() Camera Id = {0}, Data Path State = {1}", _Event.CameraId.ToString(), _Event.DataPathState.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_DataPathStateChanged() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// GoLive is re-raised on a new thread, so the camera's event call returns without waiting
        /// for this manager's subscribers.
        /// </summary>
        private void m_OnImageSource_GoLive(object Sender, EventArgs _Event)
        {
            string Msg;

            try
            {
                ParameterizedThreadStart f = new ParameterizedThreadStart(e_OnImageSourceCameraGoLive);
                Thread t = new Thread(f);
                t.Start(_Event);
            }

            catch (Exception e)
            {
                Msg = string.Format("m_OnImageSource_GoLive() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Forwards GoLive to subscribers with this manager as sender; the thread parameter is cast
        /// back to the EventArgs it was started with.
        /// </summary>
        protected void e_OnImageSourceCameraGoLive(object _Param)
        {
            string Msg;

            try
            {
                if (m_OnImageSourceCameraGoLive != null) m_OnImageSourceCameraGoLive(this, (EventArgs)_Param);
            }

            catch (Exception e)
            {
                Msg = string.Format("e_OnImageSourceCameraGoLive() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        //
        // Virtual Methods
        //

        internal override void v_AddImageSource(Guid _Id, IViewer _Viewer)
        {
            string Msg;

            try
            {
                // A new ImageSourceCamera is built from the engine and the given viewer and then
                // configured.
                Msg = string.Format("v_AddImageSource() ImageSource Id = {0}", _Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                // The viewer must be a CameraViewer; any other type throws InvalidCastException
                // here, which is logged, and the source is not added.
                ImageSourceCamera c = new ImageSourceCamera(m_Engine, _Id, (CameraViewer)_Viewer, m_DiagnosticsEnabled, m_DiagId);

                // All six handlers are attached before registration and v_Configure, so events the
                // camera raises from configuration onward reach this manager.
                c.OnImageSourceConnected += new ImageSourceConnectedEventHandler(m_OnImageSource_Connected);
                c.OnImageSourceAvailable += new ImageSourceAvailableEventHandler(m_OnImageSource_Available);
                c.OnBoundaries += new ImageSourceBoundariesEventHandler(m_OnImageSource_Boundaries);
                c.OnLiveImageAvailable += new LiveImageAvailableEventHandler(m_OnImageSource_LiveImagesAvailable);
                c.OnDataPathStateChanged += new DataPathStateChangedEventHandler(m_OnImageSource_DataPathStateChanged);
                c.OnGoLive += new ImageSourceGoLiveEventHandler(m_OnImageSource_GoLive);

                // Registered before v_Configure because the availability handler restarts sources
                // by iterating m_Sources, which must already contain this camera.
                m_AddImageSource(c);
                c.v_Configure();
            }

            catch (Exception e)
            {
                Msg = string.Format("v_AddImageSource() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        internal override void v_RemoveImageSource(Guid _Id)
        {
            string Msg;

            try
            {
                Msg = string.Format("v_RemoveImageSource() ImageSource Id = {0}", _Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                // The source leaves m_Sources first, so the stop and restart loops inside the two
                // remove calls no longer reach it.
                m_RemoveImageSource(_Id);
                m_LiveImagesRemove(_Id);
                m_BoundariesRemove(_Id);
            }

            catch (Exception e)
            {
                Msg = string.Format("v_RemoveImageSource() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Runs the base availability update, then drops live mode if no source is available.
        /// </summary>
        internal override bool v_SourcesAvailableUpdate()
        {
            string Msg;
            bool bRet = false;

            try
            {
                base.v_SourcesAvailableUpdate();

                if (!m_AvailableSource)                                                                                     // if NO cameras available
                {
                    // Clearing the flag lets a later i_StartLiveImages rebuild the event set,
                    // since it only does so while the flag is false.
                    m_bLiveImagesActive = false;
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("v_SourcesAvailableUpdate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }

            // The return value is the local bRet, which this override never changes from false.
            return bRet;
        }

        /// <summary>
        /// Picks one of three looks in priority order: engine limit exceeded, then cameras with
        /// different frame rates, then the plain look.
        /// </summary>
        protected override void v_ViewerAppearance()
        {
            string Msg;

            try
            {
                // Refreshes m_bFrameRateDiff before the branch below reads it.
                m_SourcesIsFrameRateDiff();             // update the frame rate difference flag

                if (m_EngineCombinedFrameRateLimitExceeded)
                {
                    // Colors are passed as strings from Color.ToString, which yields the #AARRGGBB
                    // form.
                    m_SourcesViewerBorderUpdate(Colors.Red.ToString());
                    // With a limit of 240 the text reads " ENGINES FRAME RATE LIMIT EXCEEDED (240
                    // FPS)".
                    Msg = string.Format(" ENGINES FRAME RATE LIMIT EXCEEDED ({0} FPS)", m_EngineCombinedFrameRatesLimit);
                    m_SourcesViewerStatusMessage(Msg);
                    m_SourcesViewerFrameRateUpdate(Colors.Red.ToString());
                }

                else if (m_bFrameRateDiff)
                {
                    // One colour is used for both the border and the frame rate display in this
                    // branch.
                    Color y = Color.FromRgb(0xC3, 0xC3, 0x00);
                    m_SourcesViewerBorderUpdate(y.ToString());
                    Msg = string.Format(" VIEWING CAMERAS WITH DIFFERENT FRAME RATES");
                    m_SourcesViewerStatusMessage(Msg);
                    m_SourcesViewerFrameRateUpdate(y.ToString());
                }

                else
                {
                    // An empty colour string and a null message return the viewers to their plain
                    // look.
                    m_SourcesViewerBorderUpdate(string.Empty);
                    m_SourcesViewerStatusMessage(null);
                    m_SourcesViewerFrameRateUpdate(string.Empty);
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("v_ViewerAppearance() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        /// <summary>
        /// Adds three properties in the order of the enum values that follow DP_Blank1: a blank
        /// spacer, then the boundaries counter, then the live image counter; the returned indexes
        /// in x are not kept.
        /// </summary>
        protected override void v_DiagPropsCreate()
        {
            string Msg;
            int x;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.AddObjectProperty(out x, " ", " ");
                    m_DiagObject.AddObjectProperty(out x, "Boundary(s) Ctr", m_DiagBoundariesCtr);
                    m_DiagObject.AddObjectProperty(out x, "LiveImage(s) Ctr", m_DiagLiveImagesCtr);
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("v_DiagPropsCreate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        protected override void v_DiagPropsUpdate()
        {
            string Msg;

            try
            {
                if (m_DiagObject != null)
                {
                    // Only the live image counter is pushed here; the boundaries counter is pushed
                    // by t_BoundariesThread and m_BoundariesThreadRelease.
                    m_DiagSetProperty((int)ImageSourceManagerCameraDiagProps.DP_LIVE_IMAGE_CTR, m_DiagLiveImagesCtr);
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("v_DiagPropsUpdate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        //
        // Public Methods
        //

        internal void i_StartLiveImages()
        {
            string Msg;

            try
            {
                // Holding the live lock keeps an availability change from rebuilding the thread
                // while live mode is being set up.
                lock (m_LiveImagesLock)
                {
                    Msg = string.Format("i_StartLiveImages()");
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    // A second call while live mode is on only logs.
                    if (!m_bLiveImagesActive)                                                                               // if images are NOT displaying
                    {
                        m_bLiveImagesActive = true;
                        foreach (ImageSourceCamera Source in m_Sources.Values)
                        {
                            if (Source.IsAvailable)
                            {
                                // One event is added for each camera that is available now; the
                                // indexer replaces an existing entry instead of throwing on a
                                // duplicate Id.
                                m_LiveImagesEvents[Source.Id] = new ManualResetEvent(false);
                            }
                        }

                        // With no available camera the flag is still set but no thread starts; the
                        // first m_LiveImagesAdd after a camera becomes available then builds the
                        // thread.
                        if (m_LiveImagesEvents.Count > 0)
                        {
                            // Events exist before the thread starts, and the thread runs before
                            // the streams start, so the first images already find an event to set.
                            m_LiveImagesThreadCreate();
                            m_LiveImagesStartSources();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("i_StartLiveImages() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        internal void i_StopLiveImages()
        {
            string Msg;

            try
            {
                // Order matters: streams stop first so no new images arrive, the thread is
                // released next, and the events are cleared last.
                Msg = string.Format("i_StopLiveImages() ENTER");
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                lock (m_LiveImagesLock)
                {
                    if (m_bLiveImagesActive)                                                                            // if cameras are displaying
                    {
                        m_bLiveImagesActive = false;
                        m_LiveImagesStopSources();
                        m_LiveImagesThreadRelease();
                        // Clearing before the release would leave no events for
                        // m_LiveImagesThreadRelease to set, so the thread would stay blocked in
                        // WaitAll and Join would not return.
                        m_LiveImagesEvents.Clear();
                    }
                }

                Msg = string.Format("i_StopLiveImages() LEAVE");
                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
            }

            catch (Exception e)
            {
                Msg = string.Format("i_StopLiveImages() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        //
        // Private Methods
        //

        private void m_LiveImagesAdd(Guid _Id)
        {
            string Msg;

            try
            {
                // Adds a camera to live mode; with live mode off it only logs, and the camera is
                // picked up by the next i_StartLiveImages.
                lock (m_LiveImagesLock)
                {
                    Msg = string.Format("m_LiveImagesAdd() Camera Id = {0}", _Id.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    if (m_bLiveImagesActive)
                    {
                        // The streams and the thread are stopped before the dictionary changes,
                        // because the thread enumerates m_LiveImagesEvents without taking its
                        // lock.
                        m_LiveImagesStopSources();
                        m_LiveImagesThreadRelease();

                        // A camera already tracked keeps its event, so a repeated availability
                        // report does not add a second entry.
                        if (!m_LiveImagesEvents.ContainsKey(_Id))
                        {
                            m_LiveImagesEvents[_Id] = new ManualResetEvent(false);
                        }

                        if (m_LiveImagesEvents.Count > 0)
                        {
                            m_LiveImagesThreadCreate();
                            m_LiveImagesStartSources();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesAdd() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesRemove(Guid _Id)
        {
            string Msg;

            try
            {
                // Removes a camera from live mode, with the same stop, change and restart sequence
                // as m_LiveImagesAdd.
                lock (m_LiveImagesLock)
                {
                    Msg = string.Format("m_LiveImagesRemove() Camera Id = {0}", _Id.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    if (m_bLiveImagesActive)
                    {
                        m_LiveImagesStopSources();
                        m_LiveImagesThreadRelease();

                        if (m_LiveImagesEvents.ContainsKey(_Id))
                        {
                            m_LiveImagesEvents.Remove(_Id);
                        }

                        // If the removed camera was the last one, the thread and streams stay
                        // stopped while m_bLiveImagesActive remains true, so the next
                        // m_LiveImagesAdd restarts them.
                        if (m_LiveImagesEvents.Count > 0)
                        {
                            m_LiveImagesThreadCreate();
                            m_LiveImagesStartSources();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesRemove() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesThreadCreate()
        {
            string Msg;

            try
            {
                // Does nothing if a thread object is still held, so at most one live thread is
                // started at a time through this method.
                if (m_LiveImagesThread == null)
                {
                     // The exit flag must be cleared before Start, because the previous release
                     // left it true and the new loop would end at once.
                     m_bExitLiveImagesThread = false;
                    m_LiveImagesThread = new Thread(t_LiveImageThread);
                    m_LiveImagesThread.Start();
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesThreadCreate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesThreadRelease()
        {
            string Msg;

            try
            {
                // Releases the live thread: it sets the exit flag, then sets every event so that
                // WaitAll returns, and the thread sees the flag after waking and leaves its loop.
                if (m_LiveImagesThread != null && m_LiveImagesThread.IsAlive)
                {
                    m_bExitLiveImagesThread = true;
                    m_LiveImagesEventsSet(true);

                    m_DiagSendMsg(enumDiagMsgType.Info, "m_LiveImagesThreadRelease() before", false);
                    // Blocks the caller until the thread has finished its current round.
                    m_LiveImagesThread.Join();
                    m_DiagSendMsg(enumDiagMsgType.Info, "m_LiveImagesThreadRelease() after", false);

                    // Clearing the field lets m_LiveImagesThreadCreate start a fresh thread.
                    m_LiveImagesThread = null;

                    m_DiagLiveImagesCtr = 0;
                    m_DiagSetProperty((int)ImageSourceManagerCameraDiagProps.DP_LIVE_IMAGE_CTR, m_DiagLiveImagesCtr);
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesThreadRelease() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesStartSources()
        {
            string Msg;

            try
            {
                // Locks m_Sources so the collection is not changed while it is iterated; cameras
                // that are not available are skipped.
                lock (m_Sources)
                {
                    foreach (ImageSourceCamera Source in m_Sources.Values)
                    {
                        if (Source.IsAvailable)
                        {
                            Source.i_StartLiveImages();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesStartSources() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesStopSources()
        {
            string Msg;

            try
            {
                // Same loop as m_LiveImagesStartSources, but stopping the live stream of each
                // available camera.
                lock (m_Sources)
                {
                    foreach (ImageSourceCamera Source in m_Sources.Values)
                    {
                        if (Source.IsAvailable)
                        {
                            Source.i_StopLiveImages();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesStopSources() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_LiveImagesEventsSet(bool _State)
        {
            string Msg;

            try
            {
                // Sets or resets every live event under the events lock; true wakes the thread for
                // release and false prepares the next round.
                lock (m_LiveImagesEventsLock)
                {
                    foreach (ManualResetEvent Event in m_LiveImagesEvents.Values)
                    {
                        if (_State) Event.Set();
                        else Event.Reset();
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_LiveImagesEventsSet() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesAdd(Guid _Id)
        {
            string Msg;

            try
            {
                // Unlike live images, boundaries are tracked whenever a camera is available, with
                // no active flag.
                lock (m_BoundariesLock)
                {
                    Msg = string.Format("m_BoundariesAdd() Camera Id = {0}", _Id.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    m_BoundariesStopSources();
                    m_BoundariesThreadRelease();
                    // The indexer gives the camera a fresh unsignalled event, replacing any
                    // earlier one for the same Id.
                    m_BoundariesEvents[_Id] = new ManualResetEvent(false);
                    // At least this camera's event exists, so the thread and the streams are
                    // always restarted here.
                    m_BoundariesThreadCreate();
                    m_BoundariesStartSources();
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesAdd() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesRemove(Guid _Id)
        {
            string Msg;

            try
            {
                lock (m_BoundariesLock)
                {
                    Msg = string.Format("m_BoundariesRemove() Camera Id = {0}", _Id.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

                    // The stop and join come before the dictionary change for the same reason as
                    // in m_LiveImagesAdd: t_BoundariesThread enumerates the dictionary without its
                    // lock.
                    m_BoundariesStopSources();
                    m_BoundariesThreadRelease();

                    if (m_BoundariesEvents.ContainsKey(_Id))
                    {
                        m_BoundariesEvents.Remove(_Id);
                    }

                    // When the last camera is removed, the boundaries thread stays stopped until
                    // the next m_BoundariesAdd.
                    if (m_BoundariesEvents.Count > 0)
                    {
                        m_BoundariesThreadCreate();
                        m_BoundariesStartSources();
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesRemove() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesThreadCreate()
        {
            string Msg;

            try
            {
                // Starts a thread only when none is held, and clears the exit flag left true by
                // the last release.
                if (m_BoundariesThread == null)
                {
                    m_bExitBoundariesThread = false;
                    m_BoundariesThread = new Thread(t_BoundariesThread);
                    m_BoundariesThread.Start();
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesThreadCreate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesThreadRelease()
        {
            string Msg;

            try
            {
                // Wakes the thread by setting all events after raising the exit flag, joins it,
                // then clears the field and zeroes the counter.
                if (m_BoundariesThread != null && m_BoundariesThread.IsAlive)
                {
                    m_bExitBoundariesThread = true;
                    m_BoundariesEventsSet(true);

                    m_BoundariesThread.Join();

                    m_BoundariesThread = null;

                    m_DiagBoundariesCtr = 0;
                    // The zeroed counter is pushed to diagnostics right away.
                    m_DiagSetProperty((int)ImageSourceManagerCameraDiagProps.DP_BOUNDARIES_CTR, m_DiagBoundariesCtr);
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesThreadRelease() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesStartSources()
        {
            string Msg;

            try
            {
                // Starts boundary reporting on each available camera while holding the m_Sources
                // lock.
                lock (m_Sources)
                {
                    foreach (ImageSourceCamera Source in m_Sources.Values)
                    {
                        if (Source.IsAvailable)
                        {
                            Source.i_StartBoundaries();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesStartSources() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesStopSources()
        {
            string Msg;

            try
            {
                // Stops boundary reporting on each available camera while holding the m_Sources
                // lock.
                lock (m_Sources)
                {
                    foreach (ImageSourceCamera Source in m_Sources.Values)
                    {
                        if (Source.IsAvailable)
                        {
                            Source.i_StopBoundaries();
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesStopSources() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        private void m_BoundariesEventsSet(bool _State)
        {
            string Msg;

            try
            {
                // Sets or resets all boundaries events under their lock.
                lock (m_BoundariesEventsLock)
                {
                    foreach (ManualResetEvent Event in m_BoundariesEvents.Values)
                    {
                        if (_State) Event.Set();
                        else Event.Reset();
                    }
                }
            }

            catch (Exception e)
            {
                Msg = string.Format("m_BoundariesEventsSet() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }

        //
        // Thread Methods
        //
        private void t_LiveImageThread()
        {
            // Each pass takes a fresh array of the current events and waits with no timeout until
            // all of them are set.
            while (!m_bExitLiveImagesThread)
            {
                bool Ret = WaitHandle.WaitAll(m_LiveImagesEvents.Values.ToArray(), Timeout.Infinite);

                if (!Ret)
                { 
                    m_DiagSendMsg(enumDiagMsgType.Error, "t_LiveImageThread() TIMEOUT", false);
                }

                // Events are reset before the images are processed, so an image arriving during
                // processing sets its event for the next round and is not lost.
                m_LiveImagesEventsSet(false);                                           // reset events

                // A release also wakes the thread by setting the events, so the exit flag is
                // checked after waking and no images are displayed on the way out.
                if (!m_bExitLiveImagesThread)                                           // if exit thread flag NOT set
                {
                    ulong pFrameTime = 0;
                    uint pFrameRate = 0;
                    ImageSourceCamera Source;

                    // The camera is looked up under the m_Sources lock; a camera removed from
                    // m_Sources in the meantime is skipped.
                    foreach (Guid id in m_LiveImagesEvents.Keys)
                    {
                        ImageSource Found = null;
                        lock (m_Sources)
                        {
                            m_Sources.TryGetValue(id, out Found);
                        }

                        if (Found != null)
                        {
                            Source = (ImageSourceCamera)Found;
                            int DisplayResult = Source.i_DisplayLiveImage();                        // display live image

                            // Only sources that return 0 take part in the frame time. If A returns
                            // 0 at 5000 with rate 30 and B returns 0 at 4000 with rate 25, the
                            // round reports 4000 and 25.
                            if (DisplayResult == 0)                                                 // if image changed
                            {
                                // A frame time of 0 means none has been chosen yet, so the first
                                // contributing source is always taken.
                                if (Source.DisplayTimeStamp < pFrameTime || pFrameTime == 0)        // if Source time stamp is less than pFrameTIme -- find the LOWEST corresponding camera time
                                {
                                    pFrameTime = Source.DisplayTimeStamp;
                                    pFrameRate = Source.DisplayFrameRate;
                                }
                            }
                        }
                    }

                    // Raised once per round with the default return code; if no source returned 0,
                    // the frame time and rate are both 0.
                    e_OnImageDisplayed(new ImageDisplayedEventArgs(default(enumRetCodes), pFrameTime, pFrameRate));        // tell the Playback Manager
                    // Pushed to diagnostics only by v_DiagPropsUpdate, not on every round.
                    m_DiagLiveImagesCtr++;
                }
            }
        }

        private void t_BoundariesThread()
        {
            // Waits with no timeout on all boundaries events, using a fresh array each pass.
            while (!m_bExitBoundariesThread)
            {
                bool Ret = WaitHandle.WaitAll(m_BoundariesEvents.Values.ToArray());

                // Only a completed wait leads to the reset and merge below.
                if (Ret)                                                 // output Boundaries Event for all cameras
                {
                    m_BoundariesEventsSet(false);

                    if (!m_bExitBoundariesThread)                            // if exit thread flag NOT set
                    {
                        // The merged window is the overlap of all cameras: the largest start and
                        // the smallest end, with 0 meaning not yet set.
                        long MaxBoundaryStart = 0;
                        long MinBoundaryEnd = 0;
                        bool TryAheadEnableFlag = true;

                        long BoundaryStart = 0;
                        long BoundaryEnd = 0;
                        bool TryAheadEnable = true;

                        ImageSource Source;

                        foreach (Guid id in m_BoundariesEvents.Keys)
                        {
                            lock (m_Sources)
                            {
                                m_Sources.TryGetValue(id, out Source);
                            }

                            if (Source != null)
                            {
                                Source.i_GetCurrentBoundaryTimes(out BoundaryStart, out BoundaryEnd, out TryAheadEnable);

                                // With A at start 100 and end 900 and B at start 200 and end 800,
                                // the start becomes 200 and the end becomes 800.
                                if (BoundaryStart > MaxBoundaryStart || MaxBoundaryStart == 0)
                                {
                                    MaxBoundaryStart = BoundaryStart;
                                }

                                // An end of 0 is skipped, so if B reported end 0, A's end of 900
                                // would be kept.
                                if (BoundaryEnd != 0 && (BoundaryEnd < MinBoundaryEnd || MinBoundaryEnd == 0))
                                {
                                    MinBoundaryEnd = BoundaryEnd;
                                }

                                // A single camera with try-ahead disabled disables it for the
                                // merged event.
                                if (!TryAheadEnable)
                                {
                                    TryAheadEnableFlag = false;
                                }
                            }
                        }

                        // The merged event is raised on a new thread, so this loop can return to
                        // waiting while subscribers run.
                        ParameterizedThreadStart f = new ParameterizedThreadStart(e_OnBoundaries);
                        Thread t = new Thread(f);
                        // Guid.Empty is passed as the camera id of the merged event, followed by
                        // the end value, then the start value, then the try-ahead flag.
                        t.Start(new EventArgsBoundaries(Guid.Empty, MinBoundaryEnd, MaxBoundaryStart, TryAheadEnableFlag));         // send out Boundaries event to Playback Manager

                        // The counter is pushed to diagnostics right after each merged event.
                        m_DiagBoundariesCtr++;
                        m_DiagSetProperty((int)ImageSourceManagerCameraDiagProps.DP_BOUNDARIES_CTR, m_DiagBoundariesCtr);
                    }
                }
            }
        }
    }
}
