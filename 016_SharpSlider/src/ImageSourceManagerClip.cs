/*
 * Manages display and background buffering for a set of clip image sources that share one
 * timeline. Each ImageSourceClip added is wired to the connected and available handlers. Each time
 * a source becomes available, the shared boundary window is recomputed, and buffering is signalled
 * to start once every source is available. Buffering is switched on only for engine clips;
 * requests then go to m_BufferWO and a below-normal-priority thread serves them by asking the
 * available sources in turn for the frame and displaying it. Adding or removing a source stops
 * buffering first, and shutdown signals the thread's Exit event and joins it before the base
 * shutdown runs.
 */
using _torleLin;
using _calnoTo.Diagnostics;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;
using _calnoTo.Viewer;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;

namespace SharpSlider
{
    internal class ImageSourceManagerClip : ImageSourceManager
    {
        /// <summary>
        /// Each value indexes one AutoResetEvent in m_BufferWO, so the order matters. WaitAny in
        /// t_BufferThread reports the lowest signalled index, which puts time requests first and
        /// Exit last among the events. NumEvents is the array length, 7.
        /// </summary>
        internal enum enumBufferEvents
        {
            RequestByTime,
            RequestByOffsetSingle,
            RequestByOffsetMulti,
            RequestByOffsetMultiStart,
            RequestUpper,
            RequestLower,
            Exit,
            NumEvents
        }
        /// <summary>
        /// Diagnostic property indices for this class, continuing from 9. The two rows added by
        /// v_DiagPropsCreate, a blank one and SrcClipType, come in the same order as DP_Blank1 and
        /// DP_Source_Clip_Type.
        /// </summary>
        internal enum DP_ImageSourceManagerClip
        {
            DP_Blank1 = 9,
            DP_Source_Clip_Type,
            NUM_DIAG_PROPS
        }

        /// <summary>
        /// The clip given to the constructor; every ImageSourceClip created by v_AddImageSource is
        /// built on this same object.
        /// </summary>
        private _torleLin.ISrcClip m_SrcClip;

        /// <summary>
        /// One event per enumBufferEvents value, created only when buffering is switched on. The
        /// shown code that indexes it checks m_Buffering first or runs only on the buffer thread.
        /// </summary>
        protected System.Threading.AutoResetEvent[] m_BufferWO;
        /// <summary>
        /// Runs t_BufferThread; it is created in m_BufferingSet and cleared after the join in
        /// v_Shutdown.
        /// </summary>
        private Thread m_BufferThread;

        [DllImport("Kernel32.dll")]
        private extern static bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private extern static bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Records the source type and publishes the clip type as a diagnostic property. Buffering
        /// is turned on only when the clip type is Engine, which also creates the buffer events and
        /// starts the buffer thread.
        /// </summary>
        public ImageSourceManagerClip(
            _torleLin.ISrcClip _SrcClip,
			bool _DiagEnable,
			double _DiagParentId)
            : base(_DiagEnable, _DiagParentId)
        {
            try
            {
                m_ImageSourceType = enumImageSourceType.Clip;

                this.m_SrcClip = _SrcClip;
                m_DiagSetProperty(
                    (int)DP_ImageSourceManagerClip.DP_Source_Clip_Type,
                    this.m_SrcClip.SrcClipType.ToString());
                m_BufferingSet(((this.m_SrcClip.SrcClipType == _calnoTo.ClipArchive.enumSrcClipType.Engine) ? true : false));
            }
            catch (Exception)
            {
            }
        }

        #region Events that this class responds to

        /// <summary>
        /// Runs when a source reports a connection and shows a first frame on every available
        /// source. For each one it reads the boundary times, then picks the request. It asks for
        /// the lower boundary when the marker lies before the beginning or when buffering is on,
        /// for the upper boundary when the marker lies past the end, and otherwise for the frame at
        /// the marker itself. For example, with begin 1000, end 5000, no buffering and marker 6000,
        /// m_RequestUpper is used.
        /// </summary>
        private void m_OnImageSource_Connected(
            object sender,
            ImageSourceConnectedEventArgs _Event)
        {
            string
                diagMsg;
            int
                retCode = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            long
                beginTime,
                endTime;
            bool
                frameRateDiff;
            ulong
                timestamp = 0;
            uint
                frameRate = 0;

            try
            {
                diagMsg = string.Format("m_OnImageSource_Connected() Camera Id = {0}", _Event.Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                // Held for the whole loop; m_BufferingStart locks the same object around its own
                // walk of the sources.
                lock (this.m_Sources)
                {
                    foreach (ImageSourceClip sourceClip in this.m_Sources.Values)
                    {
                        if (sourceClip.IsAvailable)
                        {
                            retCode = sourceClip.i_RequestBoundaryTimes(out beginTime, out endTime, out frameRateDiff);
                            if (retCode == (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                            {
                                // Buffering forces the lower boundary even when the marker is
                                // inside the window.
                                if ((sourceClip.MarkerTime < beginTime) || (m_Buffering))
                                {
                                    retCode = this.m_RequestLower(
                                        sourceClip,
                                        ref timestamp,
                                        ref frameRate);
                                }
                                else if (sourceClip.MarkerTime > endTime)
                                {
                                    retCode = this.m_RequestUpper(
                                        sourceClip,
                                        ref timestamp,
                                        ref frameRate);
                                }
                                else
                                {
                                    retCode = this.m_RequestByTime(
                                        sourceClip,
                                        (ulong)sourceClip.MarkerTime,
                                        ref timestamp,
                                        ref frameRate);
                                }

                                // Raised once per source whose boundary query succeeded, carrying
                                // that source's request code.
                                this.e_OnImageDisplayed(new ImageDisplayedEventArgs((_calnoTo.ReturnCodes.enumRetCodes)retCode, timestamp, frameRate));
                            }

                            // Also reached when the boundary query itself failed, since retCode
                            // then holds the query's code.
                            if (retCode != (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                            {
                                diagMsg = string.Format("m_OnImageSource_Connected() RetCode = {0}", retCode);
                                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, false);
                            }
                        }
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_OnImageSource_Connected() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        private void m_OnImageSource_Available(
            object sender,
            ImageSourceAvailableEventArgs _Event)
        {
            string
                diagMsg;

            try
            {
                diagMsg = string.Format("m_OnImageSource_Available() Clip Id = {0}, Available = {1}", _Event.Id.ToString(), _Event.Available.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                // Boundaries and buffering are refreshed only when a source becomes available, and
                // m_BufferingStart still does nothing until every source is available. The
                // availability summary is updated in both cases.
                if (_Event.Available)
                {
                    this.m_BoundariesUpdate();
                    this.m_BufferingStart();
                }
                this.v_SourcesAvailableUpdate();
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_OnImageSource_Available() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        #endregion

        #region Overrides of ImageSource class

        /// <summary>
        /// Builds an ImageSourceClip on the shared clip, subscribes this manager to its connected
        /// and available events and copies the buffering flag into it. Buffering is stopped with a
        /// reset before the new source joins m_Sources, so it is halted while the set changes.
        /// m_BufferingStart, called from m_OnImageSource_Available, starts it again only once every
        /// source is available.
        /// </summary>
        internal override void v_AddImageSource(Guid _Id, _calnoTo.Viewer.IViewer _Viewer)
        {
            string
                diagMsg;
            ImageSourceClip
                sourceClip;

            try
            {
                sourceClip = new ImageSourceClip(m_SrcClip, _Id, (ClipSharpView.ClipViewer)_Viewer, m_DiagnosticsEnabled, m_DiagId);
                sourceClip.OnImageSourceConnected += new ImageSourceConnectedEventHandler(this.m_OnImageSource_Connected);
                sourceClip.OnImageSourceAvailable += new ImageSourceAvailableEventHandler(this.m_OnImageSource_Available);

                diagMsg = string.Format("v_AddImageSource() ImageSource Id = {0}", _Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                sourceClip.Buffering = m_Buffering;

                // Passing true also sets the percentage to -1 and clears the buffer of every
                // source already held.
                this.m_BufferingStop(true);
                m_AddImageSource(sourceClip);
                sourceClip.v_Configure();
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_AddImageSource() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Stops buffering without a reset, removes the source, then recomputes the shared window
        /// over the remaining sources and asks buffering to start again. Because the percentage is
        /// kept, a manager already at 100 percent does not restart buffering.
        /// </summary>
        internal override void v_RemoveImageSource(Guid _Id)
        {
            string
                _DiagMsg;

            try
            {
                _DiagMsg = string.Format("v_RemoveImageSource() ImageSource Id = {0}", _Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, _DiagMsg, false);

                m_BufferingStop(false);
                m_RemoveImageSource(_Id);

                m_BoundariesUpdate();
                m_BufferingStart();
            }
            catch (Exception _Exception)
            {
                _DiagMsg = string.Format("v_AddImageSource() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagMsg, true);
            }
        }

        /// <summary>
        /// Marks every viewer when the sources run at different frame rates. The border and
        /// frame-rate display get the colour RGB(195,195,0) in its WPF string form "#FFC3C300", and
        /// a status line is shown. Otherwise empty strings and a null message are passed instead.
        /// </summary>
        protected override void v_ViewerAppearance()
        {
            string
                diagMsg;

            try
            {
                m_SourcesIsFrameRateDiff();
                if (m_bFrameRateDiff)
                {
                    Color
                        color = Color.FromRgb(195, 195, 0);

                    m_SourcesViewerBorderUpdate(color.ToString());
                    m_SourcesViewerStatusMessage(" VIEWING CLIPS WITH DIFFERENT FRAME RATES");
                    m_SourcesViewerFrameRateUpdate(color.ToString());
                }
                else
                {
                    m_SourcesViewerBorderUpdate(string.Empty);
                    m_SourcesViewerStatusMessage(null);
                    m_SourcesViewerFrameRateUpdate(string.Empty);
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_ViewerAppearance() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Asks each available source to buffer one more image and returns true if at least one
        /// succeeded. It returns false when buffering is off or no source succeeded. The progress
        /// reported is the lowest percentage among the available sources, with 0 meaning not yet
        /// set, so sources at 40 and 75 give 40. The progress event fires only when that value
        /// changes, on a new thread, so the caller does not wait for subscribers.
        /// </summary>
        protected override bool v_SourcesBufferImage()
        {
            string
                diagMsg;
            int
                retCode = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            bool
                retVal = false;
            int
                percentComplete = 0,
                tempPercent = 0;

            try
            {
                if (m_Buffering)
                {
                    foreach (ImageSource imageSource in this.m_Sources.Values)
                    {
                        if (imageSource.IsAvailable)
                        {
                            retCode = imageSource.v_BufferImageRequest(ref percentComplete);
                            if (retCode == (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                            {
                                retVal = true;
                            }
                            else
                            {
                                diagMsg = string.Format("v_SourcesBufferImage() RetCode = {0}, ImageSourceId = {1}", ((enumRetCodes)retCode).ToString(), imageSource.Id);
                                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, false);
                            }
                            if ((tempPercent == 0) || (percentComplete < tempPercent))
                            {
                                tempPercent = percentComplete;
                            }
                        }
                    }
                    // After a reset the stored value is -1, which differs from any percentage of 0
                    // or more, so the first pass after a reset always publishes progress.
                    if (tempPercent != m_BufferPercentComplete)
                    {
                        m_BufferPercentComplete = tempPercent;
                        m_DiagSetProperty((int)DP_ImageSourceManager.DP_BUFFER_PERCENT_COMPLETE, m_BufferPercentComplete);
                        new Thread(new ParameterizedThreadStart(this.e_OnBufferPercentComplete)).Start(new BufferPercentCompleteEventArgs(m_BufferPercentComplete));
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_SourcesBufferImage() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
            return retVal;
        }

        /// <summary>
        /// With buffering on, _Event indexes m_BufferWO and so must be an enumBufferEvents value
        /// from 0 to 6; setting it wakes t_BufferThread. Otherwise the base class handles the
        /// request.
        /// </summary>
        protected override void v_RequestEventSet(int _Event)
        {
            string
                diagMsg;

            try
            {
                if (m_Buffering)
                {
                    m_BufferWO[_Event].Set();
                }
                else
                {
                    base.v_RequestEventSet(_Event);
                }

            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_RequestEventSet() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Exit has the highest index among the buffer events, so WaitAny in the thread still
        /// returns any request signalled earlier first. Join then blocks until the thread has left
        /// its loop.
        /// </summary>
        internal override void v_Shutdown()
        {
            string
                diagMsg;

            try
            {
                if ((m_Buffering) && (m_BufferThread != null) && (m_BufferThread.IsAlive))
                {
                    m_BufferWO[(int)enumBufferEvents.Exit].Set();
                    m_BufferThread.Join();
                    m_BufferThread = null;
                }

                base.v_Shutdown();
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_Shutdown() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Adds a row with a blank name and value, then a SrcClipType row with a blank value, in
        /// the order of DP_Blank1 and DP_Source_Clip_Type. The constructor fills in the SrcClipType
        /// value.
        /// </summary>
        protected override void v_DiagPropsCreate()
        {
            string
                diagMsg;
            int
                index;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.AddObjectProperty(out index, " ", " ");
                    m_DiagObject.AddObjectProperty(out index, "SrcClipType", " ");
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_DiagPropsCreate() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        protected override void v_DiagPropsUpdate()
        {
            string
                diagMsg;

            try
            {
                if (m_DiagObject != null)
                {
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("v_DiagPropsUpdate() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        #endregion

        /// <summary>
        /// Worker loop for buffered requests. It waits on all buffer events, handles the one
        /// WaitAny reports, and waits again until Exit. When several are signalled together the
        /// lowest index wins, so a time request is served before an offset request and every
        /// request before Exit. RequestUpper and RequestLower have no branch here, so a wake on
        /// them just returns to the wait.
        /// </summary>
        private void t_BufferThread()
        {
            int
                waitRetVal;

            bool
                doExit = false;

            int
                retValue;

            while (!doExit)
            {
                waitRetVal = AutoResetEvent.WaitAny(this.m_BufferWO);
                if (waitRetVal == (int)enumBufferEvents.RequestByTime)
                {
                    // WaitAny has already consumed the signal. This Reset also drops any further
                    // signal of the same kind that arrived since, so a burst of requests is served
                    // once with the latest m_RequestedTime.
                    this.m_BufferWO[(int)enumBufferEvents.RequestByTime].Reset();
                    this.m_SourcesBufferRequestByTime(this.m_RequestedTime, true);
                }
                else if (waitRetVal == (int)enumBufferEvents.RequestByOffsetSingle)
                {
                    this.m_BufferWO[(int)enumBufferEvents.RequestByOffsetSingle].Reset();
                    this.m_SourcesBufferRequestByOffsetSingle(this.m_RequestedOffset);
                }
                else if ((waitRetVal == (int)enumBufferEvents.RequestByOffsetMulti) ||
                         (waitRetVal == (int)enumBufferEvents.RequestByOffsetMultiStart))
                {
                    // Both multi events share this branch; only RequestByOffsetMulti is reset
                    // here, while the start event was consumed by WaitAny. RequestComplete on
                    // m_RepeatRequestWO is cleared before the pass and set after it, whatever the
                    // result, so anything waiting on it learns when this pass has finished.
                    this.m_BufferWO[(int)enumBufferEvents.RequestByOffsetMulti].Reset();
                    this.m_RepeatRequestWO[(int)enumRepeatRequestEvents.RequestComplete].Reset();
                    // Starts as Failure, so a pass with no available source reports failure.
                    retValue = (int)enumRetCodes.Failure;
                    this.m_SourcesBufferRequestByOffsetMulti(this.m_RequestedOffset, ref retValue);
                    this.m_RepeatRequestWO[(int)enumRepeatRequestEvents.RequestComplete].Set();
                    if (retValue == (int)enumRetCodes.Success)
                    {
                        // Only the start variant also signals StartDisplay on m_RepeatDisplayWO,
                        // and only after a successful pass.
                        if (waitRetVal == (int)enumBufferEvents.RequestByOffsetMultiStart)
                        {
                            this.m_RepeatDisplayWO[(int)enumRepeatDisplayEvents.StartDisplay].Set();
                        }
                        this.m_SourcesImageListCheckThreshold();
                    }
                    else if (retValue == (int)enumRetCodes.DoesNotExistInBuffer)
                    {
                        // The frame is not in the buffer, so the m_RequestWO entry at the same
                        // index as the event that woke this thread is signalled instead.
                        this.m_RequestWO[waitRetVal].Set();
                    }
                }
                else if (waitRetVal == (int)enumBufferEvents.Exit)
                {
                    doExit = true;
                }
            }
        }

        #region Unique methods

        /// <summary>
        /// Acts only when the value changes. Switching buffering on creates one unsignalled
        /// AutoResetEvent per enumBufferEvents value, so the array is indexed by those values. It
        /// then starts t_BufferThread at below-normal priority.
        /// </summary>
        private void m_BufferingSet(bool _Buffering)
        {
            string
                diagMsg;
            int
                index;

            try
            {
                if (_Buffering != m_Buffering)
                {
                    m_Buffering = _Buffering;

                    m_DiagSetProperty((int)DP_ImageSourceManager.DP_BUFFERING, m_Buffering.ToString());

                    if (m_Buffering)
                    {
                        this.m_BufferWO = new System.Threading.AutoResetEvent[(int)enumBufferEvents.NumEvents];
                        for (index = 0; index < (int)enumBufferEvents.NumEvents; index++)
                        {
                            this.m_BufferWO[index] = new System.Threading.AutoResetEvent(false);
                        }

                        this.m_BufferThread = new Thread(new ThreadStart(this.t_BufferThread));
                        this.m_BufferThread.Priority = ThreadPriority.BelowNormal;
                        this.m_BufferThread.Start();
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_BufferingSet() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Computes the window every source covers: the latest begin time and the earliest end
        /// time, with 0 meaning not yet set. For example, sources spanning 100–900 and 300–1200
        /// give begin 300 and end 900. The code that is logged and returned is the last source's,
        /// or Failure when there are no sources. Only a success raises the boundaries event, which
        /// runs on a new thread with Guid.Empty.
        /// </summary>
        private int m_BoundariesUpdate()
        {
            string
                diagMsg;
            int
                retVal = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            long
                beginTimeTemp = 0,
                endTimeTemp = 0;
            bool
                frameRateDiff = true;
            long
                beginTime = 0,
                endTime = 0;

            try
            {
                foreach (ImageSource imageSource in this.m_Sources.Values)
                {
                    retVal = imageSource.i_RequestBoundaryTimes(out beginTimeTemp, out endTimeTemp, out frameRateDiff);
                    if ((beginTimeTemp > beginTime) || (beginTime == 0))
                    {
                        beginTime = beginTimeTemp;
                    }
                    if ((endTimeTemp < endTime) || (endTime == 0))
                    {
                        endTime = endTimeTemp;
                    }
                }
                diagMsg = string.Format("m_BoundariesUpdate() _RetCode = {0}, BeginTime = {1}, EndTime = {2}", retVal, beginTime.ToString(), endTime.ToString());
                m_DiagSendMsg((retVal == (int)_calnoTo.ReturnCodes.enumRetCodes.Success) ? enumDiagMsgType.Info : enumDiagMsgType.Error, diagMsg, false);

                if (retVal == (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                {
                    new Thread(new ParameterizedThreadStart(this.e_OnBoundaries)).Start(new EventArgsBoundaries(Guid.Empty, endTime, beginTime, false));
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_BoundariesUpdate() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
            return retVal;
        }

        /// <summary>
        /// Fetches the frame at the given offset from each available source in turn and displays
        /// it. At the first failure it logs the code. If the frame is not in the buffer, it signals
        /// RequestByOffsetSingle on m_RequestWO and returns without a displayed event. For any
        /// other failure it stops looping and raises the event with that failure code.
        /// </summary>
        protected void m_SourcesBufferRequestByOffsetSingle(
            int _RequestedOffset)
        {
            string
                diagMsg;
            int
                retValue = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            ulong
                timestamp = 0;
            uint
                frameRate = 0;

            try
            {
                foreach (ImageSourceClip imageSourceClip in this.m_Sources.Values)
                {
                    if (imageSourceClip.IsAvailable)
                    {
                        retValue = this.m_BufferRequestByOffsetSingle(
                            imageSourceClip,
                            _RequestedOffset,
                            ref timestamp,
                            ref frameRate);
                        if (retValue != (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                        {
                            diagMsg = string.Format("m_SourcesBufferRequestByOffsetSingle() RetCode = {0}, Id = {1}", ((enumRetCodes)retValue).ToString(), imageSourceClip.Id);
                            m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, false);

                            if (retValue == (int)_calnoTo.ReturnCodes.enumRetCodes.DoesNotExistInBuffer)
                            {
                                this.m_RequestWO[(int)enumRequestEvents.RequestByOffsetSingle].Set();
                                return;
                            }
                            break;
                        }
                    }
                }

                // With no available source the event carries Failure, timestamp 0 and frame rate
                // 0. On success the values are those of the last source displayed.
                this.e_OnImageDisplayed(new ImageDisplayedEventArgs((_calnoTo.ReturnCodes.enumRetCodes)retValue, timestamp, frameRate));
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_SourcesRequestByOffsetSingle() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Passes one return code through every available source by ref, so the caller sees the
        /// value left after the last source handled. The loop stops at the first source that
        /// reports DoesNotExistInBuffer, and that code reaches t_BufferThread, which resends the
        /// request on m_RequestWO. Other codes do not stop the loop.
        /// </summary>
        protected void m_SourcesBufferRequestByOffsetMulti(
            int _RequestedOffset,
            ref int _RequestedRetCode)
        {
            string
                diagMsg;

            try
            {
                foreach (ImageSourceClip imageSourceClip in this.m_Sources.Values)
                {
                    if (imageSourceClip.IsAvailable)
                    {
                        imageSourceClip.i_BufferRequestByOffsetMulti(_RequestedOffset, ref _RequestedRetCode);
                        if (_RequestedRetCode == (int)_calnoTo.ReturnCodes.enumRetCodes.DoesNotExistInBuffer)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_SourcesBufferRequestByOffsetMulti() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Same pattern as the single-offset version, but for a time position. A frame missing from
        /// the buffer signals RequestByTime on m_RequestWO and returns at once, and any other
        /// failure ends the loop. _SendEvent decides whether the displayed event is raised;
        /// t_BufferThread passes true.
        /// </summary>
        protected void m_SourcesBufferRequestByTime(
            UInt64 _RequestedTime,
            bool _SendEvent)
        {
            string
                diagMsg;
            int
                retValue = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            ulong
                timestamp = 0;
            uint
                frameRate = 0;

            try
            {
                foreach (ImageSourceClip imageSourceClip in this.m_Sources.Values)
                {
                    if (imageSourceClip.IsAvailable)
                    {
                        retValue = this.m_BufferRequestByTime(
                            imageSourceClip,
                            _RequestedTime,
                            ref timestamp,
                            ref frameRate);
                        if (retValue != (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                        {
                            if (retValue == (int)_calnoTo.ReturnCodes.enumRetCodes.DoesNotExistInBuffer)
                            {
                                this.m_RequestWO[(int)enumRequestEvents.RequestByTime].Set();
                                return;
                            }
                            break;
                        }
                    }
                }

                if (_SendEvent)
                {
                    this.e_OnImageDisplayed(new ImageDisplayedEventArgs((_calnoTo.ReturnCodes.enumRetCodes)retValue, timestamp, frameRate));
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_SourcesRequestByTime() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Two codes must succeed before anything is shown: first the one the source writes through
        /// ref for the request, then the RetCode carried by the returned image. Only then are the
        /// timestamp and frame rate copied out and the image displayed at once. On a failing code
        /// the ref arguments keep their incoming values and that code is returned.
        /// </summary>
        protected int m_BufferRequestByOffsetSingle(
            ImageSourceClip _ImageSourceClip,
            int _RequestedOffset,
            ref ulong _TimeStamp,
            ref uint _FrameRate)
        {
            string
                diagMsg;
            int
                retValue = (int)enumRetCodes.Failure;

            try
            {
                BufferImage2020
                    image2020 = _ImageSourceClip.i_BufferRequestByOffsetSingle(_RequestedOffset, ref retValue);

                if (retValue == (int)enumRetCodes.Success)
                {
                    retValue = (int)image2020.RetCode;
                    if (retValue == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = image2020.Image.Timestamp;
                        _FrameRate = image2020.Image.FrameRate;

                        _ImageSourceClip.i_DisplayImageImmediate(image2020);
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_RequestByOffsetSingle() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
            return retValue;
        }

        /// <summary>
        /// Resets the buffer of every source, available or not; m_BufferingStop calls this when
        /// asked to reset.
        /// </summary>
        protected void m_SourcesBufferReset()
        {
            string
                diagMsg;

            try
            {
                foreach (ImageSourceClip imageSourceClip in this.m_Sources.Values)
                {
                    imageSourceClip.i_BufferReset();
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_SourcesBufferReset() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Time-based twin of m_BufferRequestByOffsetSingle with the same two-step check. Only when
        /// both codes are Success are the timestamp and frame rate copied and the image displayed.
        /// </summary>
        protected int m_BufferRequestByTime(
            ImageSourceClip _ImageSourceClip,
            ulong _RequestedTime,
            ref ulong _TimeStamp,
            ref uint _FrameRate)
        {
            string
                diagMsg;
            int
                retValue = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;

            try
            {
                BufferImage2020
                    image2020 = _ImageSourceClip.i_BufferRequestByTime(_RequestedTime, ref retValue);

                if (retValue == (int)enumRetCodes.Success)
                {
                    retValue = (int)image2020.RetCode;
                    if (retValue == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = image2020.Image.Timestamp;
                        _FrameRate = image2020.Image.FrameRate;

                        _ImageSourceClip.i_DisplayImageImmediate(image2020);
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_BufferRequestByTime() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg, true);
            }
            return retValue;
        }

        /// <summary>
        /// Signals StartBuffering on m_RequestWO only when buffering is on, at least one source
        /// exists, buffering has not reached 100 percent and every source is available. The -1 left
        /// by a reset passes the percentage check. One unavailable source returns without a signal.
        /// </summary>
        private void m_BufferingStart()
        {
            string
                diagMsg;

            try
            {
                if ((this.m_Buffering) &&
                    (m_Sources.Count() != 0) &&
                    (m_BufferPercentComplete != 100))
                {
                    lock (this.m_Sources)
                    {
                        foreach (ImageSourceClip imageSourceClip in m_Sources.Values)
                        {
                            if (!imageSourceClip.IsAvailable)
                            {
                                return;
                            }
                        }
                    }

                    diagMsg = "m_BufferingStart() SIGNAL EVENT";
                    m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                    this.m_RequestWO[(int)enumRequestEvents.StartBuffering].Set();
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_BufferingStart() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        /// <summary>
        /// Halts buffering unless it has already stopped, then optionally resets. WaitOne(0) tests
        /// m_BufferStoppedEvent without blocking. When that event is unset, StopBuffering is
        /// signalled and the call blocks with no timeout until it is set. With _Reset the
        /// percentage becomes -1, which lets m_BufferingStart run again and makes the next progress
        /// value count as a change, and every source buffer is cleared.
        /// </summary>
        private void m_BufferingStop(bool _Reset)
        {
            string
                diagMsg;

            try
            {
                if (this.m_Buffering)
                {
                    if (!this.m_BufferStoppedEvent.WaitOne(0))
                    {
                        diagMsg = "m_BufferingStop() SIGNAL EVENT";
                        m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                        this.m_RequestWO[(int)enumRequestEvents.StopBuffering].Set();
                        this.m_BufferStoppedEvent.WaitOne();
                    }

                    if (_Reset)
                    {
                        this.m_BufferPercentComplete = -1;
                        this.m_SourcesBufferReset();
                    }
                }
            }
            catch (Exception _Exception)
            {
                diagMsg = string.Format("m_BufferingStop() Exception = {0}", _Exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
            }
        }

        #endregion
    }
}
