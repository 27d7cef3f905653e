/*
 * Coordinates a set of image sources so that they show frames in step, and reports the results
 * through events and an optional diagnostics object. Callers use the i_ methods, which store the
 * requested time or offset in fields and signal an auto-reset event. The request thread wakes on
 * that event, queries every available source and raises OnImageDisplayed. For repeating playback,
 * the request thread fills each source's image list. A second thread, the repeat display thread,
 * then shows one image per playback interval and asks the request thread for more when a list runs
 * low. The two threads coordinate through the handles in m_RequestWO, m_RepeatDisplayWO and
 * m_RepeatRequestWO, so the order in which they are set and reset matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using _torleLin;
using _calnoTo.Viewer;
using _calnoTo.Images;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using BraviVik;
namespace SharpSlider
{
    /// <summary>
    /// Base manager: the virtual v_ methods are no-ops or return false here, and the shown threads,
    /// events and source loops are built around them.
    /// </summary>
    internal class ImageSourceManager
    {
        /// <summary>
        /// Each value is the property index passed to the diagnostics object. The members follow
        /// the same order in which m_DiagCreateProperties adds the nine properties, so the two
        /// lists must be kept in step.
        /// </summary>
        internal enum DP_ImageSourceManager
        {
            DP_CTR = 0,
            DP_SOURCE_CNT,
            DP_BUFFERING,
            DP_BUFFER_PERCENT_COMPLETE,
            DP_AVAILABLE_SOURCE,
            DP_CURR_TIMESTAMP,
            DP_CURR_FRAME_RATE,
            DP_REQUESTED_OFFSET,
            DP_PLAYBACK_RATE,
            NUM_DIAG_PROPS
        };

        // Event declarations

        // ImageSourceAvailable
        public event ImageSourceAvailableEventHandler OnImageSourceAvailable;

        // Boundaries
        public event ImageSourceBoundariesEventHandler OnBoundaries;

        // ImageDisplayed
        public event ImageSourceImageDisplayedEventHandler OnImageDisplayed;

        // BufferPercentComplete
        public event ImageSourceBufferPercentCompleteEventHandler OnBufferPercentComplete;

        // manager protected data members

        protected enumImageSourceType m_ImageSourceType = enumImageSourceType.SourceTypeNone;
        /// <summary>
        /// Maps each source's Id to the source. It is also the lock object used when sources are
        /// added, removed or checked for availability.
        /// </summary>
        protected Dictionary<Guid, ImageSource> m_Sources;
        protected bool m_AvailableSource = false;
        /// <summary>
        /// True while a repeating offset playback is running. m_RepeatRequestStop only signals the
        /// display thread when this flag is set.
        /// </summary>
        protected bool m_RepeatRequest = false;
        /// <summary>
        /// The last time requested by i_RequestByTime. It is compared against new requests to skip
        /// repeats, and the request thread reads it when it wakes.
        /// </summary>
        protected UInt64 m_RequestedTime = 0;
        /// <summary>
        /// The offset that both the single and the multi offset requests read when the request
        /// thread runs.
        /// </summary>
        protected Int32 m_RequestedOffset = 0;
       
        /// <summary>
        /// Result code of the last displayed-image event. The timestamp and frame rate below change
        /// only when that code is Success.
        /// </summary>
        protected enumRetCodes m_CurrDisplayRetCode = enumRetCodes.Failure;
        protected UInt64 m_CurrDisplayTimeStamp = 0;
        protected uint m_CurrDisplayFrameRate = 0;
        /// <summary>
        /// Set by m_SourcesIsFrameRateDiff when displayed sources report differing frame rates.
        /// </summary>
        protected bool m_bFrameRateDiff = false;

        protected bool m_Shutdown = false;
        /// <summary>
        /// Stopwatch ticks per second, used to turn tick differences into milliseconds in the
        /// repeat display thread.
        /// </summary>
        protected Int64 m_nPerfFreq = 0;

        // data for request thread

        protected AutoResetEvent[] m_RequestWO;
        Thread m_RequestThread;
        /// <summary>
        /// Each value is both an index into m_RequestWO and a priority. WaitHandle.WaitAny returns
        /// the lowest signaled index, so a time request wins over offset requests, and Exit is
        /// handled only when nothing earlier is pending.
        /// </summary>
        internal enum enumRequestEvents
        {
            RequestByTime = 0,
            RequestByOffsetSingle,
            RequestByOffsetMulti,
            RequestByOffsetMultiStart,
            RequestUpper,
            RequestLower,
            StartBuffering,
            StopBuffering,
            Exit,
            NumEvents
        };

        // data for repeat display thread

        protected AutoResetEvent[] m_RepeatDisplayWO;
        /// <summary>
        /// Paces repeated image display. It runs at normal priority, unlike the request thread.
        /// </summary>
        Thread m_RepeatDisplayThread;
        /// <summary>
        /// Indexes into m_RepeatDisplayWO, in the same order in which WaitAny checks them.
        /// </summary>
        internal enum enumRepeatDisplayEvents
        {
            StopDisplay = 0,
            StartDisplay,
            Exit,
            NumEvents
        };
        /// <summary>
        /// Stopwatch tick of the last repeated display, or of the last reset. The display thread
        /// measures elapsed time from this value.
        /// </summary>
        UInt64 m_CurrDisplayCount = 0;
        Int32 m_PlayBackRate = 0;
        /// <summary>
        /// Milliseconds between repeated displays, computed as 1000 divided by m_PlayBackRate with
        /// integer division.
        /// </summary>
        Int32 m_PlayBackRateDelay = 0;

        /// <summary>
        /// These are manual-reset events, so they stay set until they are explicitly reset. That
        /// lets both threads poll them with WaitOne(0) without consuming the signal.
        /// </summary>
        protected ManualResetEvent[] m_RepeatRequestWO;
        /// <summary>
        /// DisplayComplete tells m_RepeatRequestStop that the display thread has finished stopping.
        /// RequestComplete is clear while a multi-offset fill is in progress. CheckThreshold allows
        /// low-list refills to be requested.
        /// </summary>
        internal enum enumRepeatRequestEvents
        {
            DisplayComplete = 0,
            RequestComplete,
            CheckThreshold,
            NumEvents
        };

        // data for buffering

        protected bool m_Buffering = false;
        /// <summary>
        /// Starts signaled, meaning no buffering is running. The request thread resets it when
        /// buffering starts and sets it again when buffering stops.
        /// </summary>
        protected ManualResetEvent m_BufferStoppedEvent;
        protected Int32 m_BufferPercentComplete = -1;

        // diagnostics

        protected Boolean m_DiagnosticsEnabled = false;
        protected Double m_DiagId = 0;
        protected System.Timers.Timer m_DiagTimer = null;
        protected DiagCollectionFactory m_DiagFactory = null;
        protected VelviVoDiagObject m_DiagObject = null;
        /// <summary>
        /// Incremented on every diagnostics timer tick and published as DP_CTR.
        /// </summary>
        protected Int32 m_DiagCtr = 0;

        #region Perf Counter

        // kernel32's performance counter is absent on Mono; Stopwatch reads the same counter.
        static bool QueryPerformanceCounter(out UInt64 lpPerformanceCount)
        {
            // Stopwatch timestamps are non-negative here, so the cast to UInt64 keeps the value.
            // The elapsed-time arithmetic relies on unsigned subtraction of two of these values.
            lpPerformanceCount = (UInt64)System.Diagnostics.Stopwatch.GetTimestamp();
            return true;
        }

        static bool QueryPerformanceFrequency(out Int64 lpFrequency)
        {
            lpFrequency = System.Diagnostics.Stopwatch.Frequency;
            return true;
        }

        #endregion

        #region COM Registration

        /// <summary>
        /// COM activation entry point. m_DiagCreateSvcs uses it to obtain the diagnostics class
        /// factory.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(
            ref Guid rclsid,
            UInt32 dwClsContext,
            IntPtr pServerInfo,
            ref Guid riid,
            out IntPtr ppv);

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the diagnostics first, then the source map, the timing baseline, the playback
        /// rate, the handles and both worker threads. Any exception is swallowed, so a partly built
        /// manager can result.
        /// </summary>
        public ImageSourceManager(Boolean _DiagEnable, Double _DiagParentId)
        {
            try
            {
                m_DiagnosticsEnabled = _DiagEnable;
                m_DiagCreateSvcs("ImageSourceManager", _DiagParentId);

                // Must exist before i_PlayBackRateUpdate below, because that call iterates
                // m_Sources.
                m_Sources = new Dictionary<Guid, ImageSource>();

                // The frequency and the first counter value set the baseline that the repeat
                // display thread measures its first interval from.
                QueryPerformanceFrequency(out m_nPerfFreq);
                QueryPerformanceCounter(out m_CurrDisplayCount);
                
                // m_PlayBackRate starts at 0, so this call always takes effect. It sets the rate
                // to 16 and the delay to 1000 / 16 = 62 ms.
                i_PlayBackRateUpdate(PlaybackRateNormal);

                // The array is sized and filled by enumRequestEvents, so each enum value addresses
                // its own auto-reset event. Adding an event means adding both an enum member and
                // an array entry.
                m_RequestWO = new AutoResetEvent[(int)enumRequestEvents.NumEvents];
                m_RequestWO[(int)enumRequestEvents.RequestByTime] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.RequestByOffsetSingle] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.RequestByOffsetMulti] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.RequestByOffsetMultiStart] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.RequestUpper] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.RequestLower] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.StartBuffering] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.StopBuffering] = new AutoResetEvent(false);
                m_RequestWO[(int)enumRequestEvents.Exit] = new AutoResetEvent(false);

                // Signaled at start because no buffering is active yet.
                m_BufferStoppedEvent = new ManualResetEvent(true);

                 // The request thread starts only after every m_RequestWO entry exists, because
                 // WaitAny would fail on a null handle.
                 m_RequestThread= new Thread(new ThreadStart(t_RequestThread));
                 m_RequestThread.Priority = ThreadPriority.BelowNormal;
                m_RequestThread.Start();

                m_RepeatDisplayWO = new AutoResetEvent[(int)enumRepeatDisplayEvents.NumEvents];
                m_RepeatDisplayWO[(int)enumRepeatDisplayEvents.StopDisplay] = new AutoResetEvent(false);
                m_RepeatDisplayWO[(int)enumRepeatDisplayEvents.StartDisplay] = new AutoResetEvent(false);
                m_RepeatDisplayWO[(int)enumRepeatDisplayEvents.Exit] = new AutoResetEvent(false);

                m_RepeatRequestWO = new ManualResetEvent[(int)enumRepeatRequestEvents.NumEvents];
                // DisplayComplete and RequestComplete start set because no stop and no fill is
                // pending. CheckThreshold starts clear so that no refill is requested until a
                // repeat request begins.
                m_RepeatRequestWO[(int)enumRepeatRequestEvents.DisplayComplete] = new ManualResetEvent(true);
                m_RepeatRequestWO[(int)enumRepeatRequestEvents.RequestComplete] = new ManualResetEvent(true);
                m_RepeatRequestWO[(int)enumRepeatRequestEvents.CheckThreshold] = new ManualResetEvent(false);
                // Started last, after m_RepeatRequestWO exists, because both this thread and the
                // request thread touch those handles.
                m_RepeatDisplayThread = new Thread(new ThreadStart(t_RepeatDisplayThread));
                m_RepeatDisplayThread.Start();


            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on the timer's thread once per second. It pushes the counter, timestamp and frame
        /// rate to the diagnostics object, then lets a subclass add its own values through
        /// v_DiagPropsUpdate.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            String DbgString;

            try
            {
                if (null != m_DiagObject)
                {
                    // The post-increment publishes the old count, then advances m_DiagCtr for the
                    // next tick.
                    m_DiagObject.SetObjectProperty((Int32)DP_ImageSourceManager.DP_CTR, m_DiagCtr++);
                    m_DiagObject.SetObjectProperty((Int32)DP_ImageSourceManager.DP_CURR_TIMESTAMP, m_CurrDisplayTimeStamp);
                    m_DiagObject.SetObjectProperty((Int32)DP_ImageSourceManager.DP_CURR_FRAME_RATE, m_CurrDisplayFrameRate);

                    v_DiagPropsUpdate();
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_OnDiagTimerElapsed() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Subscribed to each source in m_AddImageSource. A frame-rate change only logs and calls
        /// v_ViewerAppearance, which is empty in this class.
        /// </summary>
        private void m_OnImageSourceFrameRateChange(Object Sender, ImageSourceFrameRateChangeEventArgs _Event)
        {
            String DbgString;

            try
            {
                DbgString = String.Format("m_OnImageSourceFrameRateChange() Id = {0}, FrameRate = {1}", _Event.Id.ToString(), _Event.FrameRate);
                m_DiagSendMsg(enumDiagMsgType.Info, DbgString, false);

                v_ViewerAppearance();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_OnImageSourceFrameRateChange() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Base Event Handling

        /// <summary>
        /// Takes an object so that it can be used as a ParameterizedThreadStart.
        /// v_SourcesAvailableUpdate starts it on its own thread. A null check on the event keeps it
        /// silent when there are no subscribers.
        /// </summary>
        protected void e_OnImageSourceAvailable(object _Param)
        {
            String DbgString;

            try
            {
                ImageSourceAvailableEventArgs Param = (ImageSourceAvailableEventArgs)_Param;
                if (null != OnImageSourceAvailable)
                {
                    OnImageSourceAvailable(this, Param);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("e_OnImageSourceAvailable() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Same pattern as e_OnImageSourceAvailable, for EventArgsBoundaries. The cast throws, and
        /// is logged, if the wrong argument type is passed.
        /// </summary>
        protected void e_OnBoundaries(object _Param)
        {
            String DbgString;

            try
            {
                EventArgsBoundaries Param = (EventArgsBoundaries)_Param;
                if (null != OnBoundaries)
                {
                    OnBoundaries(this, Param);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("e_OnBoundaries() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Called synchronously from the request thread and the repeat display thread, so
        /// OnImageDisplayed subscribers run on those threads and hold them up while they run.
        /// </summary>
        protected void e_OnImageDisplayed(object _Param)
        {
            String DbgString;

            try
            {
                ImageDisplayedEventArgs Param = (ImageDisplayedEventArgs)_Param;
                // The code is stored even on failure. The timestamp and frame rate, by contrast,
                // keep the last successful values, so FrameRate and the diagnostics show the last
                // good frame.
                m_CurrDisplayRetCode = Param.RetCode;
                if (enumRetCodes.Success == Param.RetCode)
                {
                    m_CurrDisplayTimeStamp = Param.TimeStamp;
                    m_CurrDisplayFrameRate = Param.FrameRate;
                }
                else
                {
                    DbgString = String.Format("e_OnImageDisplayed() Retcode = {0}", Param.RetCode.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                }

                if (null != OnImageDisplayed)
                {
                    OnImageDisplayed(this, Param);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("e_OnImageDisplayed() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Forwards buffer progress to subscribers. The cast throws, and is logged, if the argument
        /// is not BufferPercentCompleteEventArgs.
        /// </summary>
        protected void e_OnBufferPercentComplete(object _Param)
        {
            String DbgString;

            try
            {
                BufferPercentCompleteEventArgs Param = (BufferPercentCompleteEventArgs)_Param;
                if (null != OnBufferPercentComplete)
                {
                    OnBufferPercentComplete(this, Param);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("e_OnBufferPercentComplete() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Base Properties

        public enumImageSourceType ImageSourceType
        {
            get { return m_ImageSourceType; }
        }

        /// <summary>
        /// LINQ Count() over the dictionary, which here equals the number of registered sources.
        /// </summary>
        public Int32 ImageSourceCount
        {
            get { return m_Sources.Count(); }
        }

        /// <summary>
        /// Returns a new array of the current keys, so later additions or removals do not change an
        /// array already returned.
        /// </summary>
        public Guid[] ImageSources
        {
            get { return m_Sources.Keys.ToArray(); }
        }

        public Boolean Buffering
        {
            get { return m_Buffering; }
        }

        /// <summary>
        /// The frame rate of the last successfully displayed image, or 0 before any success.
        /// </summary>
        public UInt32 FrameRate
        {
            get { return (uint)m_CurrDisplayFrameRate; }
        }

        
        #endregion

        #region Base Public methods

        /// <summary>
        /// Yields a 62 ms display interval through 1000 / 16 with integer division.
        /// </summary>
        public Int32 PlaybackRateNormal
        {
            get { return 16; }
        }

        /// <summary>
        /// Yields a 40 ms display interval, since 1000 / 25 = 40.
        /// </summary>
        public Int32 PlaybackRateRealTime
        {
            get { return 25; }
        }

        /// <summary>
        /// Extension points for subclasses. The base versions do nothing, and v_Connect reports
        /// false.
        /// </summary>
        internal virtual void v_AddImageSource(Guid Id, IViewer _Viewer)
        {
            ;
        }

        internal virtual void v_RemoveImageSource(Guid Id)
        {
            ;
        }

        internal virtual Boolean v_Connect()
        {
            return false;
        }

       
        #endregion
        
        #region Base Virtual Methods

        /// <summary>
        /// Diagnostics hooks. v_DiagPropsCreate runs after the nine base properties are added, and
        /// v_DiagPropsUpdate runs on each timer tick.
        /// </summary>
        protected virtual void v_DiagPropsCreate()
        {
            ;
        }

        protected virtual void v_DiagPropsUpdate()
        {
            ;
        }

        protected virtual void v_ViewerAppearance()
        {
            ;
        }

        /// <summary>
        /// Called repeatedly by the request thread while buffering. True keeps the loop going, and
        /// false stops it. The base version returns false, so buffering ends after one pass.
        /// </summary>
        protected virtual Boolean v_SourcesBufferImage()
        {
            return false;
        }

        /// <summary>
        /// Wakes the request thread for the event at this index. The index must be a valid
        /// enumRequestEvents value, and setting an already-set auto-reset event has no further
        /// effect, so repeated calls before the thread runs collapse into one wake.
        /// </summary>
        protected virtual void v_RequestEventSet(Int32 _Event)
        {
            String DbgString;

            try
            {
                m_RequestWO[_Event].Set();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("v_RequestEventSet() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

        }

        #endregion

        #region Base Private Methods

        /// <summary>
        /// Checks under the m_Sources lock whether any source is available. The event is raised
        /// only when that answer changes. The return value is the current flag even when nothing
        /// changed.
        /// </summary>
        internal virtual Boolean v_SourcesAvailableUpdate()
        {
            Boolean TempAvailableSourceFlag = false;
            String DbgString;

            try
            {
                lock (m_Sources)
                {
                    foreach (ImageSource Source in m_Sources.Values)
                    {
                        if (true == Source.IsAvailable)
                        {
                            TempAvailableSourceFlag = true;
                            break;
                        }
                    }

                    // For example, if the flag was false and one source becomes available, the
                    // flag becomes true and one event with Guid.Empty and true is raised. A second
                    // call with the same state raises nothing.
                    if (m_AvailableSource != TempAvailableSourceFlag)
                    {
                        m_AvailableSource = TempAvailableSourceFlag;
                        m_DiagSetProperty((Int32)DP_ImageSourceManager.DP_AVAILABLE_SOURCE, m_AvailableSource.ToString());

                        DbgString = String.Format("m_UpdateSourcesAccessible() AvailableSource = {0}", m_AvailableSource.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, DbgString, false);

                        // The event is raised on a new thread, so subscribers run outside the
                        // m_Sources lock and this method does not wait for them.
                        ParameterizedThreadStart pts = new ParameterizedThreadStart(e_OnImageSourceAvailable);
                        Thread t = new Thread(pts);
                        t.Start(new ImageSourceAvailableEventArgs(Guid.Empty, m_AvailableSource));

                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_UpdateSourcesAvailable() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return m_AvailableSource;
        }

        /// <summary>
        /// Stops the request thread and then the display thread, waiting for each to exit, before
        /// releasing the sources and diagnostics. A thread that is no longer alive is skipped.
        /// </summary>
        internal virtual void v_Shutdown()
        {
            String DbgString;

            try
            {
                m_Shutdown = true;

                if (null != m_RequestThread)
                {
                    if (true == m_RequestThread.IsAlive)
                    {
                        // Exit has the highest index, so the thread first finishes any request
                        // events signaled earlier. Join then blocks until its loop ends.
                        m_RequestWO[(Int32)enumRequestEvents.Exit].Set();
                        m_RequestThread.Join(); // wait for the thread to finish
                        m_RequestThread = null;
                    }
                }
                if (null != m_RepeatDisplayThread)
                {
                    if (true == m_RepeatDisplayThread.IsAlive)
                    {
                        m_RepeatDisplayWO[(Int32)enumRepeatDisplayEvents.Exit].Set();
                        m_RepeatDisplayThread.Join(); // wait for the thread to finish
                        m_RepeatDisplayThread = null;
                    }
                }

                // Sources are released only after both threads have stopped, so neither thread is
                // still iterating the sources.
                m_ReleaseImageSources();
                m_DiagRelease();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("v_Shutdown() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region i_ImageSourceManager Interface Methods


        /// <summary>
        /// Stores the time and wakes the request thread, which reads m_RequestedTime when it runs.
        /// If several calls arrive first, only the latest time is served.
        /// </summary>
        internal void i_RequestByTime(UInt64 _RequestedTime)
        {
            String DbgString;

            try
            {
                // A request equal to the previous time is ignored. Because the field starts at 0,
                // a first request for time 0 is also ignored.
                if (_RequestedTime != m_RequestedTime)
                {
                    m_RequestedTime = _RequestedTime;
                    v_RequestEventSet((Int32)enumRequestEvents.RequestByTime);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_RequestByTime() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Any running repeat playback is stopped first; this call blocks until the display thread
        /// confirms the stop. The offset is then stored, and either a fill-and-repeat or a single
        /// display is queued.
        /// </summary>
        internal void i_RequestByOffset(Int32 _RequestedOffset, Boolean _RepeatRequest)
        {
            String DbgString;

            try
            {
                m_RepeatRequestStop();

                if (true == _RepeatRequest)
                {
                    m_RepeatRequest = true;
                    m_RequestedOffset = _RequestedOffset;
                    // CheckThreshold is set before the fill starts, so the threshold check that
                    // runs after the first fill can already ask for more images.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.CheckThreshold].Set();
                    v_RequestEventSet((Int32)enumRequestEvents.RequestByOffsetMultiStart);
                }
                else
                {
                    // A single request clears the repeat flag, so a later stop call has nothing to
                    // stop.
                    m_RepeatRequest = false;
                    m_RequestedOffset = _RequestedOffset;
                    v_RequestEventSet((Int32)enumRequestEvents.RequestByOffsetSingle);
                }

                m_DiagSetProperty((Int32)DP_ImageSourceManager.DP_REQUESTED_OFFSET, m_RequestedOffset);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_RequestByOffset() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// i_RequestUpper and i_RequestLower only wake the request thread, which asks each
        /// available source for its upper or lower image.
        /// </summary>
        internal void i_RequestUpper()
        {
            String DbgString;

            try
            {
                v_RequestEventSet((Int32)enumRequestEvents.RequestUpper);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_RequestUpper() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        internal void i_RequestLower()
        {
            String DbgString;

            try
            {
                v_RequestEventSet((Int32)enumRequestEvents.RequestLower);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_RequestLower() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Public wrapper around m_RepeatRequestStop, with its own error log.
        /// </summary>
        internal void i_RepeatRequestStop()
        {
            String DbgString;

            try
            {
               m_RepeatRequestStop();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_StopDisplayLoop() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Forwards to m_SourcesMakeClip, which gives every source the same new clip Id.
        /// </summary>
        internal void i_MakeClip(Int64 _BeginTime, Int64 _EndTime, Int64 _MarkerTime)
        {
            String DbgString;

            try
            {
                m_SourcesMakeClip(_BeginTime, _EndTime, _MarkerTime);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_MakeClip() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Outputs start at 0 and the result starts as Failure, so a failure before the source loop
        /// returns zeros and Failure.
        /// </summary>
        internal Int32 i_GetSegmentSizeByTime(Int64 _BeginTime, Int64 _EndTime, out UInt64 _DataSize, out UInt32 _ImageCount)
        {
            int RetCode = (int)enumRetCodes.Failure;
            String DbgString;

            _DataSize = 0;
            _ImageCount = 0;

            try
            {
                RetCode = m_SourcesGetSegmentSizeByTime(_BeginTime, _EndTime, out _DataSize, out _ImageCount);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_GetSegmentSizeByTime() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }

        /// <summary>
        /// A change of rate recomputes the display delay and pushes the rate to every source. For
        /// example, 25 gives 1000 / 25 = 40 ms. A rate of 0 stores 0 and then throws
        /// DivideByZeroException, which is logged, and the sources are not updated.
        /// </summary>
        internal void i_PlayBackRateUpdate(Int32 _PlayBackRate)
        {
            String DbgString;

            try
            {
                if (m_PlayBackRate != _PlayBackRate)
                {
                    m_PlayBackRate = _PlayBackRate;
                    m_DiagSetProperty((Int32)DP_ImageSourceManager.DP_PLAYBACK_RATE, m_PlayBackRate);
                    m_PlayBackRateDelay = 1000 / m_PlayBackRate;
                    m_SourcesPlayBackRateUpdate(m_PlayBackRate);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("i_PlayBackRateUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Source Methods

        /// <summary>
        /// Registers a source unless its Id is already present. A duplicate Id is ignored entirely,
        /// including the event subscription and the rate update.
        /// </summary>
        protected void m_AddImageSource(ImageSource _ImageSource)
        {
            String DbgString;

            try
            {
                lock (m_Sources)
                {
                    if (false == m_Sources.ContainsKey(_ImageSource.Id))
                    {
                        _ImageSource.OnImageSourceFrameRateChange += new ImageSourceFrameRateChangeEventHandler(m_OnImageSourceFrameRateChange);

                        // The new source gets the current playback rate, because later rate
                        // changes only reach sources that are already in the map.
                        _ImageSource.i_PlayBackRateUpdate(m_PlayBackRate);
                        m_Sources.Add(_ImageSource.Id, _ImageSource);
                        m_DiagSetProperty((Int32) DP_ImageSourceManager.DP_SOURCE_CNT, m_Sources.Count());
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_AddImageSource() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Releases the source before removing it from the map. An unknown Id is ignored, but
        /// v_ViewerAppearance is still called.
        /// </summary>
        protected void m_RemoveImageSource(Guid _Id)
        {
            String DbgString;

            try
            {
                lock (m_Sources)
                {
                    if (m_Sources.ContainsKey(_Id))
                    {
                        ImageSource Source = m_Sources[_Id];

                        Source.v_Release();
                        m_Sources.Remove(_Id);
                        m_DiagSetProperty((Int32)DP_ImageSourceManager.DP_SOURCE_CNT, m_Sources.Count());
                    }
                 }

                v_ViewerAppearance();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RemoveImageSource() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Releases every source and empties the map. It is called from v_Shutdown after both
        /// threads have been joined.
        /// </summary>
        private void m_ReleaseImageSources()
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.v_Release();
                }

                m_Sources.Clear();
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_ReleaseImageSources() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Source.Methods :: Request Methods

        /// <summary>
        /// Asks each available source for the image at the given time, stopping at the first
        /// failure. The reported timestamp and frame rate come from the last source that succeeded.
        /// With no available source, the event carries Failure and zeros. Without _SendEvent, no
        /// event is raised.
        /// </summary>
        protected void m_SourcesRequestByTime(UInt64 _RequestedTime, Boolean _SendEvent)
        {
            enumRetCodes RetCode = enumRetCodes.Failure;
            UInt64 TimeStamp = 0;
            UInt32 FrameRate = 0;
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        // TimeStamp and FrameRate are passed by ref and overwritten by each
                        // successful source. For example, if sources A and B succeed, the event
                        // reports B's values.
                        RetCode = (enumRetCodes)m_RequestByTime(Source, _RequestedTime, ref TimeStamp, ref FrameRate);
                        if (enumRetCodes.Success != RetCode)
                        {
                            DbgString = String.Format("m_SourcesRequestByTime() RetCode = {0}, Id = {1}", RetCode.ToString(), Source.Id.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);

                            break;
                        }
                    }
                }

                if (true == _SendEvent)
                    e_OnImageDisplayed(new ImageDisplayedEventArgs(RetCode, TimeStamp, FrameRate));
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesRequestByTime() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Success requires two checks: the return code written by the source call, then the
        /// RetCode of the returned buffer image. Only when both succeed are the timestamp and frame
        /// rate copied and the image displayed immediately.
        /// </summary>
        protected Int32 m_RequestByTime(ImageSource _ImageSource, UInt64 _RequestedTime, ref UInt64 _TimeStamp, ref UInt32 _FrameRate)
        {
            Int32 RetCode = (int)enumRetCodes.Failure;
            String DbgString;

            try
            {
                BufferImage2020 RequestedBufferImage = _ImageSource.i_RequestByTime(_RequestedTime, ref RetCode);
                
                if (true == RetCode.Equals((int)enumRetCodes.Success))
                {
                    RetCode = (int)RequestedBufferImage.RetCode;
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = RequestedBufferImage.Image.Timestamp;
                        _FrameRate = RequestedBufferImage.Image.FrameRate;
                        _ImageSource.i_DisplayImageImmediate(RequestedBufferImage);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RequestByTime() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }


        protected void m_SourcesRequestByOffsetSingle(Int32 _RequestedOffset)
        {
            enumRetCodes RetCode = enumRetCodes.Failure;
            UInt64 TimeStamp = 0;
            UInt32 FrameRate = 0;
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        RetCode = (enumRetCodes)m_RequestByOffsetSingle(Source, _RequestedOffset, ref TimeStamp, ref FrameRate);
                        if (enumRetCodes.Success != RetCode)
                        {
                            DbgString = String.Format("m_SourcesRequestByOffsetSingle() RetCode = {0}, Id = {1}", RetCode.ToString(), Source.Id.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                            break;
                        }
                    }
                }

                e_OnImageDisplayed(new ImageDisplayedEventArgs(RetCode, TimeStamp, FrameRate));
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesRequestByOffsetSingle() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Same two-level check as m_RequestByTime, using the source's single-offset request.
        /// </summary>
        protected Int32 m_RequestByOffsetSingle(ImageSource _ImageSource, Int32 _RequestedOffset, ref UInt64 _TimeStamp, ref UInt32 _FrameRate)
        {
            Int32 RetCode = (int)enumRetCodes.Success;
            String DbgString;

            try
            {
                BufferImage2020 RequestedBufferImage = _ImageSource.i_RequestByOffsetSingle(_RequestedOffset, ref RetCode);

                if (true == RetCode.Equals((int)enumRetCodes.Success))
                {
                    RetCode = (int)RequestedBufferImage.RetCode;
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = RequestedBufferImage.Image.Timestamp;
                        _FrameRate = RequestedBufferImage.Image.FrameRate;
                        _ImageSource.i_DisplayImageImmediate(RequestedBufferImage);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RequestByOffsetSingle() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }

        /// <summary>
        /// Asks each available source to fill its image list from the offset. All sources write
        /// into the same ref code, so the caller sees whatever the last source left there. If no
        /// source is available, it stays at the caller's Failure.
        /// </summary>
        protected void m_SourcesRequestByOffsetMulti(Int32 _RequestedOffset, ref Int32 _RequestedRetCode)
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        Source.i_RequestByOffsetMulti(_RequestedOffset, ref _RequestedRetCode);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesRequestByOffsetMulti() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

         /// <summary>
         /// Same loop as the single-offset case, but each available source returns its upper image
         /// through m_RequestUpper.
         /// </summary>
         protected void m_SourcesRequestUpper()
        {
            enumRetCodes RetCode = enumRetCodes.Failure;
            UInt64 TimeStamp = 0;
            UInt32 FrameRate = 0;
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        RetCode = (enumRetCodes)m_RequestUpper(Source, ref TimeStamp, ref FrameRate);
                        if (enumRetCodes.Success != RetCode)
                        {
                            DbgString = String.Format("m_SourcesRequestUpper() RetCode = {0}, Id = {1}", RetCode.ToString(), Source.Id.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                            break;
                        }
                    }
                }

                e_OnImageDisplayed(new ImageDisplayedEventArgs(RetCode, TimeStamp, FrameRate));
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesRequestUpper() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
         }

        /// <summary>
        /// Same two-level check as m_RequestByTime, using the source's upper request.
        /// </summary>
        protected Int32 m_RequestUpper(ImageSource _ImageSource, ref UInt64 _TimeStamp, ref UInt32 _FrameRate)
        {
            Int32 RetCode = (int)enumRetCodes.Success;
            String DbgString;

            try
            {
                BufferImage2020 RequestedBufferImage = _ImageSource.i_RequestUpper(ref RetCode);

                if (true == RetCode.Equals((int)enumRetCodes.Success))
                {
                    RetCode = (int)RequestedBufferImage.RetCode;
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = RequestedBufferImage.Image.Timestamp;
                        _FrameRate = RequestedBufferImage.Image.FrameRate;
                        _ImageSource.i_DisplayImageImmediate(RequestedBufferImage);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RequestUpper() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }

        /// <summary>
        /// Same loop as m_SourcesRequestUpper, for the lower image.
        /// </summary>
        protected void m_SourcesRequestLower()
         {
            enumRetCodes RetCode = enumRetCodes.Failure;
            UInt64 TimeStamp = 0;
            UInt32 FrameRate = 0;
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        RetCode = (enumRetCodes)m_RequestLower(Source, ref TimeStamp, ref FrameRate);
                        if (enumRetCodes.Success != RetCode)
                        {
                            DbgString = String.Format("m_SourcesRequestLower() RetCode = {0}, Id = {1}", RetCode.ToString(), Source.Id.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                            break;
                        }
                    }
                }

                e_OnImageDisplayed(new ImageDisplayedEventArgs(RetCode, TimeStamp, FrameRate));
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesRequestLower() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Same two-level check as m_RequestByTime, using the source's lower request.
        /// </summary>
        protected Int32 m_RequestLower(ImageSource _ImageSource, ref UInt64 _TimeStamp, ref UInt32 _FrameRate)
        {
            Int32 RetCode = (int)enumRetCodes.Success;
            String DbgString;

            try
            {
                BufferImage2020 RequestedBufferImage = _ImageSource.i_RequestLower(ref RetCode);

                if (true == RetCode.Equals((int)enumRetCodes.Success))
                {
                    RetCode = (int)RequestedBufferImage.RetCode;
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = RequestedBufferImage.Image.Timestamp;
                        _FrameRate = RequestedBufferImage.Image.FrameRate;
                        _ImageSource.i_DisplayImageImmediate(RequestedBufferImage);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RequestLower() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }

        #endregion

        #region Source.Methods :: ImageList Methods

        /// <summary>
        /// Shows the next queued image from each available source, stopping at the first failure.
        /// It raises OnImageDisplayed, then returns the code so that the display thread can decide
        /// whether to check the refill threshold.
        /// </summary>
        protected Int32 m_SourcesImageListDisplay()
         {
             enumRetCodes RetCode = enumRetCodes.Failure;
             UInt64 TimeStamp = 0;
             UInt32 FrameRate = 0;
             String DbgString;
 
             try
             {
                 foreach (ImageSource Source in m_Sources.Values)
                 {
                     if (true == Source.IsAvailable)
                     {
                         RetCode =(enumRetCodes)Source.i_ImageListDisplay(ref TimeStamp, ref FrameRate);
                         if (enumRetCodes.Success != RetCode)
                         {
                             DbgString = String.Format("m_SourcesImageListDisplay() RetCode = {0}, Id = {1}", RetCode.ToString(), Source.Id.ToString());
                             m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                             break;
                         }
                     }
                 }

                e_OnImageDisplayed(new ImageDisplayedEventArgs(RetCode, TimeStamp, FrameRate));
             }
             catch (Exception ex)
             {
                 DbgString = String.Format("m_SourcesImageListDisplay() Exception = {0}", ex.Message);
                 m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
             }

             return (int)RetCode;
         }

        /// <summary>
        /// True if any available source has an empty image list. In that case the display thread
        /// skips the frame, so a frame is shown only when every available source has at least one
        /// queued image. With no available source, this returns false.
        /// </summary>
        protected Boolean m_SourcesImageListIsEmpty()
        {
            String DbgString;
            Boolean RetCode = false;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if (true == Source.IsAvailable)
                    {
                        if (0 == Source.ImageListCount)
                        {
                            RetCode = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesImageListCheckEmpty() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }
        
        /// <summary>
        /// Queues at most one refill. CheckThreshold must be set, at least one source must hold
        /// fewer than 16 queued images, and no fill may be in progress. It always returns Success.
        /// </summary>
        protected Int32 m_SourcesImageListCheckThreshold()
        {
           String DbgString;
           Int32 RetCode = (int)enumRetCodes.Success;
           try
           {
               // WaitOne(0) only tests the manual-reset event and leaves it set, so later checks
               // see the same state.
               if (m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.CheckThreshold].WaitOne(0))
               {
                   foreach (ImageSource Source in m_Sources.Values)
                   {
                       // Only the first source found below 16 matters, because both branches
                       // break. Unlike the display loops, this check includes unavailable sources.
                       if (Source.ImageListCount < 16)
                       {
                           // If a fill is still running, RequestComplete is clear and no second
                           // fill is queued. That fill's own threshold check follows when it
                           // finishes.
                           if (false == m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].WaitOne(0))
                           { break; }
                           v_RequestEventSet((Int32)enumRequestEvents.RequestByOffsetMulti);
                           break;
                       }
                   }
               }
           }
           catch (Exception ex)
           {
               DbgString = String.Format("m_SourcesImageListCheck() Exception = {0}", ex.Message);
               m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
           }

           return RetCode;
        }

        /// <summary>
        /// Empties every source's image list. This includes unavailable sources.
        /// </summary>
        protected void m_SourcesImageListClear()
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_ImageListClear();
                }
                m_DiagSendMsg(enumDiagMsgType.Info, "m_SourcesImageListClear called", false);
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesImageListClear() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Calls i_RequestedIdUpdate on every source. The display thread calls it right after
        /// clearing the lists when a repeat is stopped.
        /// </summary>
        protected void m_SourcesRequestedIdUpdate()
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_RequestedIdUpdate();
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesImageListClear() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }
        #endregion

        #region Source.Methods :: RepeatRequest Methods

        /// <summary>
        /// Blocks the caller until the repeat display thread has cleared the lists and signaled
        /// DisplayComplete. It does nothing when no repeat is running. Calling it from the repeat
        /// display thread would wait forever, because only that thread sets DisplayComplete.
        /// </summary>
        private void m_RepeatRequestStop()
        {
            String DbgString;

            try
            {
                if (true == m_RepeatRequest)
                {
                    // Clearing CheckThreshold first stops threshold checks from queuing new fills
                    // while the stop is in progress.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.CheckThreshold].Reset();
                    // DisplayComplete is reset before StopDisplay is signaled, so the wait below
                    // can only end through the display thread's StopDisplay branch.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.DisplayComplete].Reset();
                    m_RepeatDisplayWO[(Int32)enumRepeatDisplayEvents.StopDisplay].Set();
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.DisplayComplete].WaitOne();
                    m_RepeatRequest = false;
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_RepeatRequestStop() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Source.Methods :: Clip Methods

        /// <summary>
        /// One Guid is created per call and passed to every source, so the clips made from one call
        /// share an Id.
        /// </summary>
        protected void m_SourcesMakeClip(Int64 _BeginTime, Int64 _EndTime, Int64 _MarkerTime)
        {
            String DbgString;
            Guid ClipId;

            try
            {
                ClipId = Guid.NewGuid();

                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.v_MakeClip(_BeginTime, _EndTime, _MarkerTime,  ClipId);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesMakeClip() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Takes, separately, the largest data size and the largest image count reported by any
        /// source. For example, sizes 100 and 250 with counts 10 and 8 give 250 and 10. The return
        /// code is the last source's, or Failure if there are no sources.
        /// </summary>
        protected int m_SourcesGetSegmentSizeByTime(Int64 _BeginTime, Int64 _EndTime, out UInt64 _DataSize, out UInt32 _ImageCount)
        {
            int RetCode = (int)enumRetCodes.Failure;
            String DbgString;

            _DataSize = 0;
            _ImageCount = 0;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    UInt64 ul1;
                    UInt32 u1;

                    ul1 = 0;
                    u1 = 0;

                    RetCode =  Source.i_GetSegmentSizeByTime(_BeginTime, _EndTime, out ul1, out u1); 

                    if (ul1 > _DataSize)
                    {
                        _DataSize = ul1;
                    }

                    if (u1 > _ImageCount)
                    {
                        _ImageCount = u1;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesGetSegmentSizeByTime() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }

        #endregion

        #region Source.Methods :: Viewer Methods

        /// <summary>
        /// Compares the frame rates of available sources that have displayed an image. The first
        /// such rate, if non-zero, becomes the reference. Any later mismatch sets the flag. For
        /// example, 25, 25 and 30 give true, while 25 and 25 give false.
        /// </summary>
        protected void m_SourcesIsFrameRateDiff()
        {
            uint FrameRateCheck = 0;
            Boolean TempFrameRateDiff = false;
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    if ((Source.IsAvailable) && (Source.ImageDisplayed))
                    {
                        // A reference of 0 is replaced by the next source's rate, so leading zero
                        // rates do not count as a difference.
                        if (0 == FrameRateCheck)
                        {
                            FrameRateCheck = Source.DisplayFrameRate;
                        }

                        if (FrameRateCheck != Source.DisplayFrameRate)
                        {
                            TempFrameRateDiff = true;
                            break;
                        }
                    }
                }

                if (m_bFrameRateDiff != TempFrameRateDiff)
                {
                    m_bFrameRateDiff = TempFrameRateDiff;
                }

            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesIsFrameRateDiff() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// The viewer helpers each pass one value unchanged to every source, whether or not it is
        /// available.
        /// </summary>
        protected void m_SourcesViewerBorderUpdate(String _Color)
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_SetViewerBorder(_Color);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesViewerBorderUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        protected void m_SourcesViewerStatusMessage(String _StatusMessage)
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_SetViewerStatusMessage(_StatusMessage);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesViewerStatusMessage() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        protected void m_SourcesViewerFrameRateUpdate(String _Color)
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_SetViewerFrameRateUpdate(_Color);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesViewerBorderUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        /// <summary>
        /// Pushes the rate to every registered source. i_PlayBackRateUpdate calls it only when the
        /// rate changes.
        /// </summary>
        protected void m_SourcesPlayBackRateUpdate(Int32 _PlayBackRate)
        {
            String DbgString;

            try
            {
                foreach (ImageSource Source in m_Sources.Values)
                {
                    Source.i_PlayBackRateUpdate(_PlayBackRate);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_SourcesPlayBackRateUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }
        }

        #endregion

        #region Request Thread Definitions

        /// <summary>
        /// Serves one request event per loop. The wait is infinite except while buffering, when a
        /// zero timeout makes WaitAny return WaitTimeout at once. That timeout re-enters the
        /// buffering branch, and lower-index requests are still served first when signaled.
        /// </summary>
        private void t_RequestThread()
        {
            Boolean bExit = false;
            Int32 waitResult;
            TimeSpan RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);

            while (false == bExit)
            {
                // WaitAny on auto-reset events clears the returned event as part of the wait.
                waitResult = WaitHandle.WaitAny(m_RequestWO, RepeatDisplayWaitTime);

                if ((Int32)enumRequestEvents.RequestByTime == waitResult) //1 frame update event
                {
                    m_RequestWO[(Int32)enumRequestEvents.RequestByTime].Reset();
                    m_SourcesRequestByTime(m_RequestedTime, true);
                }
                else if ((Int32)enumRequestEvents.RequestByOffsetSingle == waitResult) //1 frame update event
                {
                    m_RequestWO[(Int32)enumRequestEvents.RequestByOffsetSingle].Reset();
                    m_SourcesRequestByOffsetSingle(m_RequestedOffset);
                }
                else if ((Int32)enumRequestEvents.RequestByOffsetMultiStart == waitResult)
                {
                    // A refill signal left over from before is cleared so the new fill is not
                    // followed by a stale one.
                    m_RequestWO[(int)enumRequestEvents.RequestByOffsetMulti].Reset();
                    // RequestComplete is clear for the whole fill. The threshold check and the
                    // display thread's StopDisplay branch both wait on it, so neither acts
                    // mid-fill.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].Reset();
                    Int32 RequestedRetCode = (int)enumRetCodes.Failure;
                    m_SourcesRequestByOffsetMulti(m_RequestedOffset, ref RequestedRetCode);
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].Set();
                    // Display starts only after the first fill, so the display thread finds images
                    // queued.
                    m_RepeatDisplayWO[(Int32)enumRepeatDisplayEvents.StartDisplay].Set();
 
                    if (((Int32)enumRetCodes.Success == RequestedRetCode))
                    {
                        m_SourcesImageListCheckThreshold();
                    }
                }
                else if ((Int32)enumRequestEvents.RequestByOffsetMulti == waitResult)
                {
                    // Refill path queued by m_SourcesImageListCheckThreshold. It mirrors the start
                    // path but does not signal StartDisplay, because display is already running.
                    m_RequestWO[(int)enumRequestEvents.RequestByOffsetMulti].Reset();
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].Reset();
                    Int32 RequestedRetCode = (int)enumRetCodes.Failure;
                    m_SourcesRequestByOffsetMulti(m_RequestedOffset, ref RequestedRetCode);
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].Set();

                    if (((Int32)enumRetCodes.Success == RequestedRetCode))
                    {
                        m_SourcesImageListCheckThreshold();
                    }
                }
                else if ((Int32)enumRequestEvents.RequestUpper == waitResult) //1 frame update event
                {
                    m_RequestWO[(Int32)enumRequestEvents.RequestUpper].Reset();
                    m_SourcesRequestUpper();
                }
                else if ((Int32)enumRequestEvents.RequestLower == waitResult) //1 frame update event
                {
                    m_RequestWO[(Int32)enumRequestEvents.RequestLower].Reset();
                    m_SourcesRequestLower();
                }
                else if ((Int32)enumRequestEvents.StopBuffering == waitResult) // buffering events
                {
                    m_RequestWO[(Int32)enumRequestEvents.StopBuffering].Reset();
                    // Returns the loop to an infinite wait and signals m_BufferStoppedEvent for
                    // anything waiting on buffering to end.
                    RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);
                    m_BufferStoppedEvent.Set();
                    m_DiagSendMsg(enumDiagMsgType.Info, "t_RequestThread() BUFFERING stopped", false);
                }
                else if ((Int32)enumRequestEvents.StartBuffering == waitResult || WaitHandle.WaitTimeout == waitResult)
                {
                    if ((Int32)enumRequestEvents.StartBuffering == waitResult)
                    {
                        Thread.Sleep(250); //make sure other threads have time to finish
                        m_DiagSendMsg(enumDiagMsgType.Info, "t_RequestThread() BUFFERING started", false);
                        m_RequestWO[(Int32)enumRequestEvents.StartBuffering].Reset();
                        // Marks buffering as active until the StopBuffering branch sets the event
                        // again.
                        m_BufferStoppedEvent.Reset();
                    }

                    // Each pass buffers through the subclass. True schedules an immediate next
                    // pass through the zero timeout, and false queues StopBuffering to end the
                    // loop.
                    if (true == v_SourcesBufferImage())
                    {
                        RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(0); // to make buffering loop faster
                    }
                    else
                    {
                        m_RequestWO[(Int32)enumRequestEvents.StopBuffering].Set();
                    }
                }
                else if ((Int32)enumRequestEvents.Exit == waitResult)
                {
                    // Only this branch ends the loop. v_Shutdown sets Exit and then joins.
                    bExit = true;
                }
            }
        }

        #endregion

		#region Repeat Display Thread Definitions

        /// <summary>
        /// Paces repeated display. StartDisplay or a timeout triggers a display check. StopDisplay
        /// clears state and parks the thread with an infinite wait, and Exit ends it.
        /// </summary>
        private void t_RepeatDisplayThread()
        {
            String DbgString;
            Boolean bExit = false;
            int Waitresult;
            int WaitTime;
            UInt64 _TimerResult;
            Int64 ElapsedTime;
            TimeSpan RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);
           
            while (false == bExit)
            {
                Waitresult = WaitHandle.WaitAny(m_RepeatDisplayWO, RepeatDisplayWaitTime);

                if ((Int32)enumRepeatDisplayEvents.StartDisplay == Waitresult || WaitHandle.WaitTimeout == Waitresult)
                {
                    QueryPerformanceCounter(out _TimerResult);
                    // Milliseconds since the last display. For example, with 10,000,000 ticks per
                    // second, 650,000 ticks give 650,000 * 1000 / 10,000,000 = 65 ms.
                    ElapsedTime = (Int32)((_TimerResult - m_CurrDisplayCount) * 1000 / (UInt64)m_nPerfFreq);
                    // With a 62 ms delay, 65 ms displays now, while 40 ms instead waits the
                    // remaining 62 - 40 = 22 ms.
                    if (ElapsedTime >= m_PlayBackRateDelay)
                    {
                        // The baseline advances even when the frame is skipped for an empty list,
                        // so the next attempt comes one full delay later.
                        if(false == this.m_SourcesImageListIsEmpty())
                        {
                            Int32 RetCode = this.m_SourcesImageListDisplay();
                            if (RetCode == (int)enumRetCodes.Success)
                            {
                                m_SourcesImageListCheckThreshold();
                            }
                        }
                        else 
                        {
                            DbgString = String.Format("t_RepeatDisplayThread() m_SourcesImageListIsEmpty() == true");
                            m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
                        }

                        // The baseline becomes the time read before the display, not after it, so
                        // display work does not push later frames back.
                        m_CurrDisplayCount = _TimerResult;
                        WaitTime = m_PlayBackRateDelay;
                    }
                    else
                    {
                        WaitTime = m_PlayBackRateDelay - (Int32)ElapsedTime;
                    }

                    // Guards against a negative wait, which TimeSpan.FromMilliseconds would accept
                    // but WaitAny rejects.
                    if (WaitTime < 0)
                    {
                        WaitTime = 0;
                    }

                    RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(WaitTime);
                }
                else if ((Int32)enumRepeatDisplayEvents.StopDisplay == Waitresult)
                {
                    // Pending fill signals are cleared first, so the request thread does not start
                    // a new fill after the lists are cleared.
                    m_RequestWO[(Int32)enumRequestEvents.RequestByOffsetMultiStart].Reset();
                    m_RequestWO[(Int32)enumRequestEvents.RequestByOffsetMulti].Reset();
                    // Waits for any fill still in progress to finish before clearing, so a late
                    // fill cannot refill the lists after the stop.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.RequestComplete].WaitOne();
                    // Discards a StartDisplay still pending from an earlier fill, so display does
                    // not resume on its own.
                    m_RepeatDisplayWO[(Int32)enumRepeatDisplayEvents.StartDisplay].Reset();
                    m_SourcesImageListClear();
                    m_SourcesRequestedIdUpdate();
                    // Resets the timing baseline, so the next repeat waits a full delay from the
                    // stop.
                    QueryPerformanceCounter(out m_CurrDisplayCount);
                    RepeatDisplayWaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);
                    // Releases the caller blocked in m_RepeatRequestStop.
                    m_RepeatRequestWO[(Int32)enumRepeatRequestEvents.DisplayComplete].Set();
                }
                else if ((Int32)enumRepeatDisplayEvents.Exit == Waitresult)
                {
                    bExit = true;
                }
            }
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Does nothing unless diagnostics are enabled. It creates the diagnostics object through a
        /// COM class factory, adds the properties and starts a one-second timer. It returns Success
        /// only when the object was created.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(String DiagName, Double _DiagParentId)
        {
            String DbgString;
            enumRetCodes RetCode = enumRetCodes.Failure;
            Guid AppServicesClassGuid = typeof(DiagCollectionClass).GUID;
            Guid AppServicesFactoryGuid = typeof(DiagCollectionFactory).GUID;
            Guid AppServicesFactoryInterface = typeof(DiagCollectionFactoryClass).GUID;

            try
            {
                if (true == m_DiagnosticsEnabled)
                {
                    IntPtr AppServicesFactoryPtr = (IntPtr)0;

                    // The call's own result code is not used. Success is judged by whether a
                    // non-null pointer came back.
                    CoGetClassObject(ref AppServicesClassGuid, 4, (IntPtr)0, ref AppServicesFactoryGuid, out AppServicesFactoryPtr);
                    if (AppServicesFactoryPtr != (IntPtr)0)
                    {
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(AppServicesFactoryPtr);
                        // Marshal.GetObjectForIUnknown holds its own reference, so the raw
                        // pointer's reference from CoGetClassObject is released here.
                        Marshal.Release(AppServicesFactoryPtr);
                        if (null != m_DiagFactory)
                        {
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, (short)0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (null != m_DiagObject)
                            {
                                m_DiagCreateProperties();

                                // The System.Timers.Timer raises Elapsed on a pool thread every
                                // 1000 ms, which means m_OnDiagTimerElapsed can run concurrently
                                // with both worker threads.
                                m_DiagTimer = new System.Timers.Timer(1000);

                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;

                                RetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, true);
            }

            return RetCode;
        }
        
        /// <summary>
        /// Stops the timer, then releases the object through the factory, shuts it down and frees
        /// both COM wrappers. Clearing m_DiagObject afterward makes later diagnostic calls skip the
        /// object.
        /// </summary>
        protected void m_DiagRelease()
        {
            String DbgString;

            try
            {
                if (null != m_DiagObject)
                {
                    m_DiagTimer.Enabled = false;

                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();

                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);

                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_DiagRelease() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
            }
        }

        /// <summary>
        /// Adds the nine base properties in DP_ImageSourceManager order, with their current values.
        /// v_DiagPropsCreate then adds any subclass properties after them.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            String DbgString;
            Int32 DiagPropertyId;

            try
            {
                if (null != m_DiagObject)
                {
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Diag Ctr", m_DiagCtr);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Source(s) Cnt", 0);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Buffering", m_Buffering.ToString());
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Buffer Percent Complete", m_BufferPercentComplete);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Available Source", m_AvailableSource.ToString());
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Current TimeStamp", m_CurrDisplayTimeStamp);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Current Frame Rate", m_CurrDisplayFrameRate);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "Requested Offset", m_RequestedOffset);
                    m_DiagObject.AddObjectProperty(out DiagPropertyId, "PlayBack Rate", m_PlayBackRate);

                    v_DiagPropsCreate();
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_DiagCreateProperties() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
            }
        }

        /// <summary>
        /// Sets a property only when the diagnostics object exists, so calls made while diagnostics
        /// are disabled have no effect.
        /// </summary>
        protected void m_DiagSetProperty(Int32 _PropertyIndex, Object _Propery)
        {
            String DbgString;

            try
            {
                if (null != m_DiagObject)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_DiagSetProperty() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DbgString, false);
            }
        }

        /// <summary>
        /// Sends to the diagnostics object when there is one, and writes a trace line only when
        /// _bTrace is true. Errors here go straight to Trace rather than calling this method again.
        /// </summary>
        protected void m_DiagSendMsg(enumDiagMsgType _MsgType, String _Msg, Boolean _bTrace)
        {
            String DbgString;

            try
            {
                if (null != m_DiagObject)
                {
                    m_DiagObject.SendDiagMsg(0, (Int32)_MsgType, _Msg);
                }

               if (_bTrace)
                {
                    DbgString = String.Format("CLIP VIEWER::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(DbgString);
                }
            }
            catch (Exception ex)
            {
                DbgString = String.Format("m_DiagSendMsg() catch (Exception) = {0}", ex.Message);
                System.Diagnostics.Trace.WriteLine(DbgString);
            }
        }

        #endregion
    }

}
