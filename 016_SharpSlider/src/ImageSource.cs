/*
 * Wraps an image source and a viewer: it fetches images by offset from the last requested image,
 * by time, or at the upper or lower bound, queues them in a locked list, and shows them on the
 * viewer paced to a playback rate. m_CurrRequestedId is the cursor that offset and time requests
 * are measured from, and each successful fetch moves it; m_CurrDisplayedId tracks what is on
 * screen, and i_RequestedIdUpdate copies it back into the cursor. The constructor starts a
 * background thread that calls the overridable v_Connect whenever its Connect event is signalled,
 * and v_Release ends that thread. When diagnostics are enabled, a COM diagnostics object is
 * created and a one-second timer pushes updates to it, and the catch blocks report their errors
 * through m_DiagSendMsg.
 */
using _torleLin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using _calnoTo.Images;
using _calnoTo.Viewer;
using _calnoTo.ReturnCodes;
using _calnoTo.Diagnostics;
using BraviVik;

namespace SharpSlider
{
    /// <summary>
    /// Base class whose virtual v_ methods are the hooks a derived source overrides; the i_ methods
    /// are the internal entry points, and each catches its own exceptions and logs them instead of
    /// throwing.
    /// </summary>
    class ImageSource
    {
        /// <summary>
        /// Values double as indexes into m_ConnectWO, and WaitHandle.WaitAny returns the index of
        /// the signalled handle, so Connect must stay 0 and Exit 1. NumEvents sizes the array. If
        /// both events are set at once, WaitAny reports the lower index, so a pending Connect is
        /// handled before Exit.
        /// </summary>
        protected enum enumConnectEvents
        {
            Connect = 0,
            Exit,
            NumEvents
        }

        #region Diagnostics Support
        /// <summary>
        /// Indexes passed to m_DiagSetProperty and SetObjectProperty. Their order matches the order
        /// in which m_DiagCreateProperties adds the five base properties (counter, ID, type,
        /// availability, frame rate), so keep the two orders in step when adding or moving an
        /// entry.
        /// </summary>
        protected enum DP_ImageSource
        {
            DP_CTR = 0,
            DP_ID,
            DP_TYPE,
            DP_IS_AVAILABLE,
            DP_FRAME_RATE,
            NUM_DIAG_PROPS
        }

        #endregion

        #region Events

        /// <summary>
        /// Backing delegate for the event below. The add and remove accessors are marked
        /// Synchronized, so for this instance member they lock on the object while the invocation
        /// list is changed.
        /// </summary>
        private ImageSourceConnectedEventHandler OnImageSourceConnectedCallback;
        public event ImageSourceConnectedEventHandler OnImageSourceConnected
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnImageSourceConnectedCallback += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnImageSourceConnectedCallback -= value; }
        }
        /// <summary>
        /// Backing delegate for OnImageSourceAvailable, raised through e_OnImageSourceAvailable.
        /// </summary>
        private ImageSourceAvailableEventHandler OnImageSourceAvailableCallback;
        public event ImageSourceAvailableEventHandler OnImageSourceAvailable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnImageSourceAvailableCallback += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnImageSourceAvailableCallback -= value; }
        }
        /// <summary>
        /// Backing delegate for OnBoundaries, raised through e_OnBoundaries with an
        /// EventArgsBoundaries argument.
        /// </summary>
        private ImageSourceBoundariesEventHandler OnBoundariesCallback;
        public event ImageSourceBoundariesEventHandler OnBoundaries
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnBoundariesCallback += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnBoundariesCallback -= value; }
        }
        /// <summary>
        /// Backing delegate for OnImageSourceFrameRateChange, raised on a fresh thread by
        /// m_FrameRateUpdate whenever the displayed frame rate changes.
        /// </summary>
        private ImageSourceFrameRateChangeEventHandler OnImageSourceFrameRateChangeCallback;
        public event ImageSourceFrameRateChangeEventHandler OnImageSourceFrameRateChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnImageSourceFrameRateChangeCallback += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnImageSourceFrameRateChangeCallback -= value; }
        }

        #endregion

        protected ISrcImages m_ImageSource;                 // ImageSource interface
        protected enumImageSourceType m_ImageSourceType;
        /// <summary>
        /// Id of the last image fetched successfully. It is the reference point passed to
        /// ImageByOffset and ImageByTime, and it moves ahead of m_CurrDisplayedId while images are
        /// queued in m_ImageList.
        /// </summary>
        protected long m_CurrRequestedId;
        /// <summary>
        /// Id of the image last handed to the viewer, set only by i_DisplayImageImmediate.
        /// </summary>
        protected long m_CurrDisplayedId;
        protected ulong m_CurrDisplayedTimestamp;
        protected uint m_CurrDisplayedFrameRate;
        protected bool m_ImageDisplayed;
        /// <summary>
        /// Stopwatch tick count taken right after the previous image was displayed; the next
        /// display measures its elapsed time from here.
        /// </summary>
        private ulong m_DisplayPrevCount;                   // Display timing
        /// <summary>
        /// Last rate passed to i_PlayBackRateUpdate. The delay below is recomputed only when this
        /// value changes.
        /// </summary>
        private int m_PlayBackRate;
        /// <summary>
        /// Minimum gap in milliseconds between two displayed images, computed as 1000 /
        /// m_PlayBackRate. It is 0 until a rate is set, which means no pacing.
        /// </summary>
        private int m_PlayBackRateDelay;
        protected IViewer m_Viewer;
        /// <summary>
        /// FIFO queue of fetched images waiting to be shown. Items are appended by
        /// i_RequestByOffsetMulti and removed from the front by i_ImageListDisplay; writers take
        /// m_ImageListLock.
        /// </summary>
        protected List<BufferImage2020> m_ImageList;
        protected object m_ImageListLock;
        /// <summary>
        /// Stopwatch ticks per second, the divisor used to turn tick differences into milliseconds.
        /// </summary>
        protected long m_nPerfFreq;                         // Queryperformance frequency

        protected bool m_Release;
        /// <summary>
        /// Guards the three boundary fields below, so i_GetCurrentBoundaryTimes reads a consistent
        /// begin, end and wrapped triple.
        /// </summary>
        protected object m_BoundaryLock;
        protected long m_BoundaryBeginTime;
        protected long m_BoundaryEndTime;
        protected bool m_BoundaryWrapped;

        private bool m_IsAvailable;

        /// <summary>
        /// Wait objects for the connect thread, indexed by enumConnectEvents. They are created by
        /// m_ConnectThreadCreate and set to Exit by m_ConnectThreadRelease.
        /// </summary>
        protected AutoResetEvent[] m_ConnectWO;
        protected Thread m_ConnectThread;

        #region Diagnostiscs support
        protected bool m_DiagnosticsEnabled;
        /// <summary>
        /// Id that the diagnostics factory assigns to this object's node; it is needed again to
        /// release the node.
        /// </summary>
        protected double m_DiagId;
        protected System.Timers.Timer m_DiagTimer;
        protected DiagCollectionFactory m_DiagFactory;
        protected VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Heartbeat counter that the diagnostics timer pushes and then increments on each tick.
        /// </summary>
        protected int m_DiagCtr;
        #endregion


        protected System.Guid m_Id = System.Guid.Empty;
        public System.Guid Id { get { return m_Id; } }
        public enumImageSourceType SourceType { get { return m_ImageSourceType; } }
        /// <summary>
        /// Setting availability also mirrors the value to the diagnostics property.
        /// i_RequestBoundaryTimes queries the source only while this is true.
        /// </summary>
        public bool IsAvailable
        {
            get { return m_IsAvailable; }
            set
            {
                m_IsAvailable = value;
                m_DiagSetProperty((int)DP_ImageSource.DP_IS_AVAILABLE, m_IsAvailable.ToString());
            }
        }
        public bool ImageDisplayed { get { return m_ImageDisplayed; } }
        /// <summary>
        /// Reads the queue length under m_ImageListLock so the count is not taken while another
        /// thread adds or removes items.
        /// </summary>
        public int ImageListCount
        {
            get
            {
                int CurrentCount;

                lock (m_ImageListLock)
                {
                    CurrentCount = m_ImageList.Count();
                }
                return CurrentCount;
            }
        }
        public ulong DisplayTimeStamp { get { return m_CurrDisplayedTimestamp; } }
        public uint DisplayFrameRate { get { return m_CurrDisplayedFrameRate; } }

        /// <summary>
        /// Order matters here. Diagnostics are created first so that later m_DiagSetProperty calls
        /// have an object to write to; the object's initial ID property therefore shows the empty
        /// Guid until it is overwritten below. The tick counter is sampled so the first display is
        /// paced from construction time, and the connect thread is started last, once every field
        /// it might touch is set.
        /// </summary>
        public ImageSource(System.Guid _Id, IViewer _Viewer, bool _DiagEnable, double _DiagParentId)
        {
            m_DiagnosticsEnabled = _DiagEnable;
            m_DiagCreateSvcs("ImageSource", _DiagParentId);
            m_BoundaryLock = new object();
            m_Id = _Id;
            m_CurrRequestedId = 0;
            m_CurrDisplayedId = 0;
            m_ImageList = new List<BufferImage2020>();
            m_ImageListLock = new object();
            m_Viewer = _Viewer;
            m_DiagSetProperty((int)DP_ImageSource.DP_ID, m_Id.ToString());
            QueryPerformanceFrequency(out m_nPerfFreq);
            QueryPerformanceCounter(out m_DisplayPrevCount);
            m_ConnectThreadCreate();
        }

        #region Protected Methods
        /// <summary>
        /// Takes an Object so it can serve as a ParameterizedThreadStart, as the frame-rate path
        /// does. Exceptions from subscribers, or from a wrong argument type failing the cast, are
        /// caught and logged so they never escape into the raising thread.
        /// </summary>
        protected void e_OnImageSourceConnected(Object _Param)
        {
            string msg;

            try
            {
                if (OnImageSourceConnectedCallback != null)
                {
                    OnImageSourceConnectedCallback(this, (ImageSourceConnectedEventArgs)_Param);
                }
            }
            catch(Exception e)
            {
                msg = String.Format("e_OnImageSourceConnected() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Same pattern as e_OnImageSourceConnected: it casts the argument to
        /// ImageSourceAvailableEventArgs, calls the subscribers if there are any, and logs any
        /// exception.
        /// </summary>
        protected void e_OnImageSourceAvailable(Object _Param)
        {
            string msg;

            try
            {
                if (OnImageSourceAvailableCallback != null)
                {
                    OnImageSourceAvailableCallback(this, (ImageSourceAvailableEventArgs)_Param);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("e_OnImageSourceAvailable() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Raises OnBoundaries with the argument cast to EventArgsBoundaries; it is a no-op with no
        /// subscribers and logs any exception.
        /// </summary>
        protected void e_OnBoundaries(Object _Param)
        {
            string msg;

            try
            {
                if (OnBoundariesCallback != null)
                {
                    OnBoundariesCallback(this, (EventArgsBoundaries)_Param);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("e_OnBoundaries() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        /// <summary>
        /// Called on its own thread by m_FrameRateUpdate, so subscribers run off the display path,
        /// and a slow or failing handler cannot stall or break image display.
        /// </summary>
        protected void e_OnImageSourceFrameRateChange(Object _Param)
        {
            string msg;

            try
            {
                if (OnImageSourceFrameRateChangeCallback != null)
                {
                    OnImageSourceFrameRateChangeCallback(this, (ImageSourceFrameRateChangeEventArgs)_Param);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("e_OnImageSourceFrameRateChange() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Default configuration hook; the base class has nothing to configure and reports false.
        /// </summary>
        virtual internal bool v_Configure()
        {
            return false;
        }

        /// <summary>
        /// Runs on the connect thread each time the Connect event fires. The base version does
        /// nothing and returns false, and the thread ignores the result.
        /// </summary>
        virtual internal bool v_Connect()
        {
            return false;
        }

        /// <summary>
        /// Gate used by i_GetSegmentSizeByTime. The base version always reports a live connection.
        /// </summary>
        virtual internal bool v_CheckConnection()
        {
            return true;
        }

        /// <summary>
        /// Default clip hook; the base class makes no clip and returns 0.
        /// </summary>
        virtual internal int v_MakeClip(Int64 BeginTime, Int64 EndTime, Int64 MarkerTime, System.Guid _GroupId)
        {
            return 0;
        }

        /// <summary>
        /// Hook for derived classes to add their own diagnostics properties; it is called after the
        /// five base properties exist.
        /// </summary>
        protected virtual void v_DiagPropsCreate()
        {

        }

        /// <summary>
        /// Hook called on each diagnostics timer tick, after the heartbeat counter is pushed.
        /// </summary>
        protected virtual void v_DiagPropsUpdate()
        {

        }
        /// <summary>
        /// Default buffering hook; it returns 0 and leaves the percent-complete value untouched.
        /// </summary>
        virtual internal int v_BufferImageRequest(ref int _BufferPercentComplete)
        {
            return 0;
        }

        /// <summary>
        /// Hook called by i_RequestLower with each image it fetches successfully, before the
        /// request cursor moves.
        /// </summary>
        virtual internal int v_BufferImageAdd(BufferImage2020 _BufferImage2020)
        {
            return 0;
        }

        /// <summary>
        /// The connect thread is stopped before diagnostics are released, so a v_Connect still
        /// running can log through the diagnostics object until it finishes. After this,
        /// m_DiagSendMsg can only write to Trace.
        /// </summary>
        virtual internal void v_Release()
        {
            string msg;

            try
            {
                m_ConnectThreadRelease();
                m_DiagRelease();
            }
            catch(Exception e)
            {
                msg = String.Format("v_Release() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }


        #endregion
        #region Display Support (internal
        /// <summary>
        /// Forwards to the viewer's progress indicator; it is a no-op without a viewer.
        /// </summary>
        internal void i_StartProgress()
        {
            string msg;
            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.StartProgress();
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_StartProgress() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Counterpart of i_StartProgress; it is also a no-op without a viewer.
        /// </summary>
        internal void i_StopProgress()
        {
            string msg;

            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.StopProgress();
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_StopProgress() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        #endregion

        #region Methods to handle requests
        /// <summary>
        /// Requests one image at _RequestedOffset from the current cursor. The result has two
        /// levels: the call's code and then the image's own RetCode, and _RetCode ends as whichever
        /// failed first. The image is returned even when its own code failed, but null when the
        /// call failed. The cursor moves only on full success: for example, with the cursor at 100
        /// and an offset of 1, a returned image with id 101 makes 101 the new cursor.
        /// </summary>
        internal BufferImage2020 i_RequestByOffsetSingle(int _RequestedOffset, ref int _RetCode)
        {
            string msg;
            MultiBufferImage2020 mbi = null;
            BufferImage2020 returnbi = null;

            try
            {
                _RetCode = (int)enumRetCodes.Failure;
                mbi = m_ImageSource.ImageByOffset(_RequestedOffset, 1, m_CurrRequestedId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    returnbi = mbi.BufferImage2020s[0];
                    _RetCode = (int)returnbi.RetCode;
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        m_CurrRequestedId = mbi.BufferImage2020s[0].ImageId;
                    }
                }
                else
                {
                    msg = String.Format("i_RequestByOffsetSingle() RetCode = {0}", _RetCode);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestByOffsetSingle() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }

            return returnbi;   
        }
        /// <summary>
        /// Same request as i_RequestByOffsetSingle, but the returned images are appended to
        /// m_ImageList instead of being returned. The loop walks every image in the result, adding
        /// each one, including a failing one, before checking its code. It stops at the first
        /// failure, so the cursor stays on the last good id and _RetCode ends as the code of the
        /// last image examined.
        /// </summary>
        internal void i_RequestByOffsetMulti(int _RequestedOffset, ref int _RetCode)
        {
            string msg;
            MultiBufferImage2020 mbi = null;
            BufferImage2020 bi = null;

            try
            {
                _RetCode = (int)enumRetCodes.Failure;
                mbi = m_ImageSource.ImageByOffset(_RequestedOffset, 1, m_CurrRequestedId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success && mbi != null)
                {
                    int i;

                    // Held across the whole loop so i_ImageListDisplay cannot dequeue between
                    // appends and see a partial batch.
                    lock (m_ImageListLock)
                    {
                        for (i = 0; i < mbi.BufferImage2020s.Length; i++)
                        {
                            bi = mbi.BufferImage2020s[i];
                            m_ImageList.Add(bi);
                            _RetCode = (int)bi.RetCode;
                            if (_RetCode == (int)enumRetCodes.Success)
                            {
                                m_CurrRequestedId = bi.ImageId;
                            }
                            else
                            {
                                msg = String.Format("i_RequestByOffsetMulti() Index = {0}, Offset = {1}, LastId = {2}, RetCode = {3}", i, _RequestedOffset, m_CurrRequestedId, ((enumRetCodes)_RetCode).ToString()); 
                                m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    msg = String.Format("i_RequestByOffsetMulti() RetCode = {0}, RequestedOffset = {1}, LastRequestedId = {2}", _RetCode, _RequestedOffset, m_CurrRequestedId);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestByOffsetMulti() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Fetches the image nearest _RequestTime relative to the cursor. The unsigned time is
        /// converted to Int64 for the source, and the same two-level return code rule and cursor
        /// update as the offset request apply.
        /// </summary>
        internal BufferImage2020 i_RequestByTime(UInt64 _RequestTime, ref int _RetCode)
        {
            string msg;
            BufferImage2020 bi = null;

            try
            {
                _RetCode = (int)enumRetCodes.Failure;
                bi = m_ImageSource.ImageByTime((Int64)_RequestTime, m_CurrRequestedId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _RetCode = (int)bi.RetCode;
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        m_CurrRequestedId = bi.ImageId;
                    }
                }
                else
                {
                    msg = String.Format("i_RequestByTime() RetCode = {0}", _RetCode);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestByTime() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
            return bi;
        }

        /// <summary>
        /// Fetches the image at the upper bound of the source. No reference id is passed, so the
        /// cursor is simply reset to whatever image comes back.
        /// </summary>
        internal BufferImage2020 i_RequestUpper(ref int _RetCode)
        {
            string msg;
            BufferImage2020 bi = null;

            try
            {
                _RetCode = (int)enumRetCodes.Failure;
                bi = m_ImageSource.ImageUpper(ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _RetCode = (int)bi.RetCode;
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        m_CurrRequestedId = bi.ImageId;
                    }
                }
                else
                {
                    msg = String.Format("i_RequestUpper() RetCode = {0}", _RetCode);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestUpper() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
            return bi;
        }
        /// <summary>
        /// Fetches the image at the lower bound. On success it hands the image to v_BufferImageAdd
        /// before moving the cursor, so a derived class sees the image while the cursor still holds
        /// the previous id.
        /// </summary>
        internal BufferImage2020 i_RequestLower(ref int _RetCode)
        {
            string msg;
            BufferImage2020 bi = null;

            try
            {
                _RetCode = (int)enumRetCodes.Failure;
                bi = m_ImageSource.ImageLower(0, 1, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _RetCode = (int)bi.RetCode;
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        v_BufferImageAdd(bi);
                        m_CurrRequestedId = bi.ImageId;
                    }
                }
                else
                {
                    msg = String.Format("i_RequestLower() RetCode = {0}", _RetCode);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
                }
            }
            catch (Exception e)
            {

                msg = String.Format("i_RequestLower() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
            return bi;
        }

        /// <summary>
        /// Asks the source for its current boundaries, but only while IsAvailable is true;
        /// otherwise it returns Failure with zeroed outputs. End time is passed first and begin
        /// second in this call, so keep that order when editing.
        /// </summary>
        internal int i_RequestBoundaryTimes(out Int64 _BeginTime, out Int64 _EndTime, out bool _bWrapped)
        {
            string msg;
            int RetCode = (int)enumRetCodes.Failure;

            _BeginTime = 0;
            _EndTime = 0;
            _bWrapped = false;

            try
            {
                if (IsAvailable)
                {
                    RetCode = m_ImageSource.BoundariesRequest(ref _EndTime, ref _BeginTime, ref _bWrapped);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestBoundaryTimes() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }

            return RetCode;
        }

        /// <summary>
        /// Returns the cached boundary triple rather than querying the source. All three values are
        /// copied under m_BoundaryLock so they come from the same update, and the method returns
        /// Success unless something throws.
        /// </summary>
        internal int i_GetCurrentBoundaryTimes(out Int64 _BeginTime, out Int64 _EndTime, out bool _bWrapped)
        {
            string msg;
            int RetCode = (int)enumRetCodes.Failure;

            _BeginTime = 0;
            _EndTime = 0;
            _bWrapped = false;

            try
            {
                lock (m_BoundaryLock)
                {
                    _BeginTime = m_BoundaryBeginTime;
                    _EndTime = m_BoundaryEndTime;
                    _bWrapped = m_BoundaryWrapped;
                }
                RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception e)
            {
                msg = String.Format("i_GetCurrentBoundaryTimes() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }

            return RetCode;
        }

        #endregion

        #region Methods to handle image streaming
        /// <summary>
        /// Paces display to the playback rate. The elapsed milliseconds since the last display are
        /// (now - prev) * 1000 / frequency, and if that is shorter than m_PlayBackRateDelay the
        /// calling thread sleeps for the rest. For example, at a 10 MHz counter, 200,000 ticks is
        /// 20 ms, and with a 40 ms delay (25 per second) it sleeps 20 ms. Images whose RetCode is
        /// not Success are silently skipped.
        /// </summary>
        internal void i_DisplayImageImmediate(BufferImage2020 _BufferImage2020)
        {
            string msg;
            UInt64 Time = 0;

            try
            {
                if (m_Viewer != null && _BufferImage2020.RetCode == enumRetCodes.Success)
                {
                    QueryPerformanceCounter(out Time);
                    int Diff = (int)((Time - m_DisplayPrevCount) * 1000 / (UInt64)m_nPerfFreq);
                    if (Diff < m_PlayBackRateDelay)
                    {
                        int SleepVal = m_PlayBackRateDelay - Diff;
                        System.Threading.Thread.Sleep(SleepVal);
                    }

                    m_Viewer.DisplayImage(_BufferImage2020.Image);
                    // The timestamp is taken after DisplayImage returns, so the next gap is
                    // measured from the end of this display, not from its start.
                    QueryPerformanceCounter(out m_DisplayPrevCount);
                    m_ImageDisplayed = true;
                    m_CurrDisplayedId = _BufferImage2020.ImageId;
                    m_CurrDisplayedTimestamp = _BufferImage2020.Image.Timestamp;
                    // Compares the image's frame rate with the last one shown and raises the
                    // change event only on a difference.
                    m_FrameRateUpdate(_BufferImage2020.Image.FrameRate);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_DisplayImageImmediate() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Takes the oldest queued image (index 0) and shows it through i_DisplayImageImmediate.
        /// The timestamp and frame rate outputs are written only on success and are otherwise left
        /// unchanged. An empty queue returns Failure and logs the count. A failed image is still
        /// removed from the queue, so the next call moves on to the following one.
        /// </summary>
        internal int i_ImageListDisplay(ref UInt64 _TimeStamp, ref uint _FrameRate)
        {
            string msg;
            int RetCode = (int)enumRetCodes.Failure;
            BufferImage2020 bi;

            try
            {
                if (m_ImageList.Count > 0)
                {
                    lock (m_ImageListLock)
                    {
                        bi = m_ImageList[0];
                        m_ImageList.RemoveAt(0);
                    }
                    RetCode = (int)bi.RetCode;
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _TimeStamp = bi.Image.Timestamp;
                        _FrameRate = bi.Image.FrameRate;
                        i_DisplayImageImmediate(bi);
                    }
                    else
                    {
                        msg = String.Format("i_ImageListDisplay() RetCode = {0}", ((enumRetCodes)RetCode).ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
                    }
                }
                else
                {
                    msg = String.Format("i_ImageListDisplay() m_ImageList.Count() = {0}", m_ImageList.Count);
                    m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_ImageListDisplay() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
            return RetCode;
        }
        /// <summary>
        /// Drops every queued image under the lock. The cursor is not touched, so callers that want
        /// the next request to start from the screen also call i_RequestedIdUpdate.
        /// </summary>
        internal void i_ImageListClear()
        {
            string msg;

            try
            {
                lock (m_ImageListLock)
                {
                    if (m_ImageList.Count > 0)
                    {
                        m_ImageList.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_ImageListClear() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Rewinds the request cursor to the image currently on screen. Images fetched ahead into
        /// the queue no longer count, and the next offset request is measured from what the user
        /// sees.
        /// </summary>
        internal void i_RequestedIdUpdate()
        {
            string msg;

            try
            {
                m_CurrRequestedId = m_CurrDisplayedId;
            }
            catch (Exception e)
            {
                msg = String.Format("i_RequestedIdUpdate() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        #endregion
        #region Miscellaneous methods
        /// <summary>
        /// Returns -1, with zero size and count, when v_CheckConnection says there is no connection
        /// or when the source call throws; otherwise it returns the source's own result.
        /// </summary>
        internal int i_GetSegmentSizeByTime(Int64 BeginTime, Int64 EndTime, out UInt64 DataSize, out UInt32 ImageCount)
        {
            string msg;
            int RetVal = -1;

            DataSize = 0;
            ImageCount = 0;

            try
            {
                if (v_CheckConnection())
                {
                    RetVal = m_ImageSource.GetDataSizeByTime(BeginTime, EndTime, out DataSize, out ImageCount);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_GetSegmentSizeByTime() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Thin viewer passthrough; it does nothing without a viewer, and errors are logged rather
        /// than thrown.
        /// </summary>
        internal void i_SetViewerBorder(string _Color)
        {
            string msg;

            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.SetViewerBorderColor(_Color);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_SetViewerBorder() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Sets the viewer's frame-rate background colour, despite the parameter name. It is a
        /// no-op without a viewer.
        /// </summary>
        internal void i_SetViewerFrameRateUpdate(string _Color)
        {
            string msg;

            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.SetFrameRateBackgroundColor(_Color);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_SetViewerBorder() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Passes the status text to the viewer; it is a no-op without a viewer.
        /// </summary>
        internal void i_SetViewerStatusMessage(string _StatusMsg)
        {
            string msg;

            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.SetStatusMessage(_StatusMsg);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_SetViewerBorder() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        /// <summary>
        /// Sets the background colour of the viewer's status message; it is a no-op without a
        /// viewer.
        /// </summary>
        internal void i_SetViewerStatusMessageColor(string _Color)
        {
            string msg;

            try
            {
                if (m_Viewer != null)
                {
                    m_Viewer.SetStatusMessageBackgroundColor(_Color);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_SetViewerBorder() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        /// <summary>
        /// The delay is integer milliseconds, 1000 / rate: 25 gives 40, 30 gives 33, and rates
        /// above 1000 give 0, which turns pacing off. A rate of 0 is stored first, and then the
        /// division throws DivideByZeroException, which is logged. The delay keeps its old value,
        /// and later calls with 0 are skipped as unchanged.
        /// </summary>
        internal void i_PlayBackRateUpdate(int _PlayBackRate)
        {
            string msg;

            try
            {
                if (m_PlayBackRate != _PlayBackRate)
                {
                    m_PlayBackRate = _PlayBackRate;
                    m_PlayBackRateDelay = (1000 / m_PlayBackRate);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("i_PlayBackRateUpdate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        #endregion

        #region Compatibility wrapper
        /// <summary>
        /// Used by m_DiagCreateSvcs to get the class factory of the COM diagnostics collection
        /// directly.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern Int32 CoGetClassObject(ref Guid rclsid, UInt32 dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs once: the null check stops a second thread from being created. Both events start
        /// unsignalled, so the thread blocks until something sets one of them. The thread is a
        /// foreground thread (the default for new Thread), so the process cannot exit until
        /// m_ConnectThreadRelease stops it.
        /// </summary>
        private void m_ConnectThreadCreate()
        {
            string msg;

            try
            {
                if (m_ConnectThread == null)
                {
                    m_ConnectWO = new AutoResetEvent[(int)enumConnectEvents.NumEvents];
                    m_ConnectWO[(int)enumConnectEvents.Connect] = new AutoResetEvent(false);
                    m_ConnectWO[(int)enumConnectEvents.Exit] = new AutoResetEvent(false);
                    m_ConnectThread = new Thread(new ThreadStart(t_ConnectThread));
                    m_ConnectThread.Priority = ThreadPriority.BelowNormal;
                    m_ConnectThread.Start();
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_ConnectThreadCreate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }

        /// <summary>
        /// Sets Exit and then joins, so this call blocks until the thread loop ends, including the
        /// wait for any v_Connect call in progress. Clearing the field lets m_ConnectThreadCreate
        /// build a new thread and new events later.
        /// </summary>
        private void m_ConnectThreadRelease()
        {
            string msg;

            try
            {
                if (m_ConnectThread != null && m_ConnectThread.IsAlive)
                {
                    m_ConnectWO[(int)enumConnectEvents.Exit].Set();
                    m_ConnectThread.Join();
                    m_ConnectThread = null;
                }

            }
            catch (Exception e)
            {
                msg = String.Format("m_ConnectThreadRelease() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        /// <summary>
        /// Returns true only when the rate differs from the last one shown. Because the stored rate
        /// starts at 0, the first image with a nonzero rate always fires the event. Each change
        /// starts a new thread to raise the event, so the display caller never waits on
        /// subscribers.
        /// </summary>
        protected bool m_FrameRateUpdate(UInt32 _FrameRate)
        {
            string msg;
            bool FrameRateChanged = false;

            try
            {
                if (m_CurrDisplayedFrameRate != _FrameRate)
                {
                    m_CurrDisplayedFrameRate = _FrameRate;
                    m_DiagSetProperty((int)DP_ImageSource.DP_FRAME_RATE, m_CurrDisplayedFrameRate);
                    new Thread(new ParameterizedThreadStart(e_OnImageSourceFrameRateChange)).Start(new ImageSourceFrameRateChangeEventArgs(Id, m_CurrDisplayedFrameRate));
                    FrameRateChanged = true;
                }
            }
            catch(Exception e)
            {
                msg = String.Format("m_FrameRateUpdate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }

            return FrameRateChanged;
        }
        /// <summary>
        /// Connect-thread loop: it blocks on both events, runs v_Connect on this thread for each
        /// Connect signal, and ends only on Exit. A Connect signalled while v_Connect is running is
        /// seen on the next wait.
        /// </summary>
        private void t_ConnectThread()
        {
            bool Done = false;
            int Result;

            while (!Done)
            {
                Result = WaitHandle.WaitAny(m_ConnectWO);
                if (Result == (int)enumConnectEvents.Connect)
                {
                    m_ConnectWO[(int)enumConnectEvents.Connect].Reset();
                    v_Connect();
                }
                else if (Result == (int)enumConnectEvents.Exit)
                {
                    Done = true;
                }
            }
        }

        #region Diagnostics Support
        /// <summary>
        /// Does nothing and returns Failure unless diagnostics are enabled. Any failed step leaves
        /// m_DiagObject null, which makes the other diagnostics methods no-ops. The raw pointer
        /// from CoGetClassObject is released once it is wrapped, because the runtime wrapper holds
        /// its own reference. Properties are added before the timer starts, so the first tick finds
        /// them in place.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            string msg;
            enumRetCodes RetVal = enumRetCodes.Failure;
            IntPtr obj;

            try
            {

                if (m_DiagnosticsEnabled == true)
                {
                    Guid DiagCollectionClassGuid = typeof(DiagCollectionClass).GUID;
                    Guid DiagCollectionFactoryGuid = typeof(DiagCollectionFactory).GUID;

                    obj = new IntPtr();
                    CoGetClassObject(ref DiagCollectionClassGuid, 4, new IntPtr(), ref DiagCollectionFactoryGuid, out obj);
                    if (obj != System.IntPtr.Zero)
                    {
                        m_DiagFactory = (DiagCollectionFactory)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(obj);
                        System.Runtime.InteropServices.Marshal.Release(obj);
                        if (m_DiagFactory != null)
                        {
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                // A System.Timers.Timer raises Elapsed on a thread-pool thread, so
                                // the tick handler runs concurrently with the rest of the class.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += m_OnDiagTimerElapsed;
                                m_DiagTimer.Enabled = true;
                                RetVal = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }

            return RetVal;
        }

        /// <summary>
        /// The timer is disabled first to stop further ticks. Then the node is released by id, the
        /// object is shut down, and both COM wrappers are released and nulled, so later diagnostics
        /// calls fall back to Trace only. The whole block is keyed on m_DiagObject, so it runs
        /// once.
        /// </summary>
        protected void m_DiagRelease()
        {
            string msg;
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagObject);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
            }
        }

        /// <summary>
        /// Adds the five base properties in DP_ImageSource order, then lets a derived class append
        /// its own after them. The index returned for each property is not kept, so the enum order
        /// is what later updates rely on.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            string msg;
            int PropertyIndex;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Diag Ctr", m_DiagCtr);
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "ID", m_Id.ToString());
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Type", m_ImageSourceType.ToString());
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Is Available", m_IsAvailable.ToString());
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Frame Rate", m_CurrDisplayedFrameRate);
                    v_DiagPropsCreate();
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_DiagCreateProperties() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
            }
        }
        /// <summary>
        /// No-op when diagnostics are off or not created; failures are logged without tracing.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, Object _Propery)
        {
            string msg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_DiagSetProperty() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, false);
            }
        }

        /// <summary>
        /// Sends to the diagnostics object when one exists and, separately, writes to Trace with a
        /// fixed prefix when _bTrace is set, so messages still reach Trace with diagnostics off.
        /// Its own catch writes straight to Trace instead of calling itself again.
        /// </summary>
        protected void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            string msg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0.0, (int)_MsgType, _Msg);
                }

                if (_bTrace)
                {
                    msg = string.Format("CLIP VIEWER::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
            catch (Exception e)
            {
                msg = String.Format("m_DiagSendMsg() catch (Exception) = {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(msg);
            }
        }

        /// <summary>
        /// Pushes the counter and then increments it (the first tick sends 0), giving a heartbeat
        /// that shows the object is alive, and then calls the derived update hook.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            string msg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty((int)DP_ImageSource.DP_CTR, m_DiagCtr++);
                    v_DiagPropsUpdate();
                }
            }
            catch (Exception error)
            {
                msg = String.Format("m_OnDiagTimerElapsed() EXCEPTION = {0}", error.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, msg, true);
            }
        }
        #endregion

        // kernel32's performance counter is absent on Mono; Stopwatch reads the same counter.
        protected static bool QueryPerformanceCounter(out UInt64 lpPerformanceCount)
        {
            // Raw Stopwatch ticks, cast to unsigned so the elapsed-time subtraction in
            // i_DisplayImageImmediate is done in UInt64. It always reports success.
            lpPerformanceCount = (UInt64)Stopwatch.GetTimestamp();
            return true;
        }

        protected static bool QueryPerformanceFrequency(out Int64 lpFrequency)
        {
            // Ticks per second for the counter above, the divisor in the tick-to-millisecond
            // conversion. It always reports success.
            lpFrequency = Stopwatch.Frequency;
            return true;
        }
        #endregion
    }
}
