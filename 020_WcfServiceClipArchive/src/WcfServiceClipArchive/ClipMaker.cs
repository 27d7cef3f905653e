/*
 * Builds one clip file from an image source, either a live camera service or another clip reached
 * locally or over WCF, and reports progress through three events. Public calls only set
 * AutoResetEvents. A below-normal-priority worker thread, started by the constructor, waits on all
 * of them and runs the matching step. Each step signals the next: source init, destination init,
 * repeated batch transfer, XML properties, then completion. Every error or abort also ends in
 * completion, which closes the file, releases the source, deletes an unfinished file and raises
 * the completion event. Batch size adapts to measured throughput.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Timers;
using System.Threading;
using System.Runtime.InteropServices;

using _calnoTo.Images;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using _calnoTo.ClipArchive;
using _calnoTo.WcfConnection;
using _calnoTo.CommonImageSource;

using ClipLocalApi;
using ManagedVariant;
using BraviVik;
using WcfConnectionLib;
using WcfConnectionLib.ConnectService;

using System.Diagnostics;


namespace WcfServiceClipArchive
{

    /// <summary>
    /// Each instance owns one destination id and file name, one worker thread and one optional
    /// diagnostics object, all created in the constructor. Dispose is what stops the thread and
    /// releases the rest.
    /// </summary>
    internal class ClipMaker : IDisposable
    {

        #region PERFORMANCE
        // kernel32 timers are absent on Mono: the same counter through Stopwatch.
        protected static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }

        /// <summary>
        /// Stopwatch.Frequency is ticks per second. The constructor caches it in m_nPerfFreq so
        /// m_DestImageCntAdjust can turn a tick difference into milliseconds.
        /// </summary>
        protected static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }
        #endregion

        #region DIAG
        /// <summary>
        /// Each value's position mirrors the order of the AddObjectProperty calls in
        /// m_DiagCreateProperties. The cast value is what m_DiagSetProperty passes as the property
        /// id, so a new property has to be added at the same position in both places.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR = 0,
            DP_COMPUTER_NAME,

            DP_CLIP_TYPE,
            DP_CLIP_BEGIN_TIME,
            DP_CLIP_END_TIME,
            DP_CLIP_MARKER_TIME,
            DP_CLIP_FLAGS,
            DP_CLIP_ORIGINAL_LOCATION,
            DP_CLIP_COMMENT,
            DP_CLIP_GROUP_ID,
            DP_CLIP_GROUP_COMMENT,
            DP_CLIP_FOLDER_ID,
            DB_CLIP_NEW,

            DP_SRC_TYPE,
            DP_SRC_ID,
            DP_SRC_COMPUTER_NAME,
            DP_SRC_IP_ADDRESS,
            DP_SRC_CONN_TYPE,
            DP_SRC_NETTCP_PORT,
            DP_SRC_HTTP_PORT,
            DP_SRC_SEND_TIMEOUT,

            DP_SRC_CURR_OFFSET,
            DP_SRC_CURR_IMAGE_ID,
            DP_SRC_CURR_NUM_IMAGES,

            DP_SRC_PIXEL_TYPE,
            DP_SRC_MAX_WIDTH,
            DP_SRC_MAX_HEIGHT,
            DP_SRC_MAX_IMAGE_SIZE,
            DP_SRC_DATA_SIZE,
            DP_SRC_IMAGE_CNT,

            DP_DEST_FILE_NAME,
            DP_DEST_FILE_PATH,
            DP_DEST_CURR_IMAGE,
            DP_DEST_CURR_PERCENT_COMPLETE,
            DP_DEST_STATUS,
            DP_DEST_FILE_SIZE,
            DP_DEST_FILE_SIZE_LIMIT,

            DP_IMAGE_CNT_FOUND,
            DP_IMAGE_CNT_REQUEST,
            DP_IMAGE_CNT_DATA_RATE,

            /// <summary>
            /// Count of the entries above; it is not registered as a property itself.
            /// </summary>
            DP_NUM_PROPS,
        }

        /// <summary>
        /// m_DiagCreateSvcs calls this with CLSCTX_LOCAL_SERVER to get the diagnostics class
        /// factory from an out-of-process COM server.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 CoGetClassObject(ref Guid rclsid, UInt32 dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// COM class-context value that asks for a server running in a separate local process.
        /// </summary>
        private const UInt32 CLSCTX_LOCAL_SERVER = 4;

        /// <summary>
        /// When false, m_DiagCreateSvcs does nothing and m_DiagObject stays null, which turns every
        /// diag helper into a no-op.
        /// </summary>
        bool m_DiagEnabled = false;
        /// <summary>
        /// Id of the parent diagnostics object under which this clip's object is created. m_DiagId
        /// receives the new object's own id from DiagObjectCreate, and m_DiagRelease uses it to
        /// release that object.
        /// </summary>
        double m_DiagParentId = 0.0;
        double m_DiagId = 0.0;
        /// <summary>
        /// Created only after the diag object exists. It ticks every 1000 ms on a thread-pool
        /// thread to publish the heartbeat counter.
        /// </summary>
        System.Timers.Timer m_DiagTimer;
        DiagCollectionFactory m_DiagFactory = null;
        VelviVoDiagObject m_DiagObject = null;
        /// <summary>
        /// Heartbeat value published as property DP_CTR; only the timer handler changes it.
        /// </summary>
        int m_DiagCtr = 0;

        /// <summary>
        /// Returns Success only when diagnostics are enabled and the factory, the object, its
        /// properties and the timer were all set up. With diagnostics disabled it returns Failure
        /// without trying. The HRESULT from CoGetClassObject is not examined; only a non-zero
        /// factory pointer lets it continue. The constructor ignores the result, so a failure here
        /// leaves the maker running without diagnostics.
        /// </summary>
        private enumRetCodes m_DiagCreateSvcs(string DiagName)
        {
            enumRetCodes _RetCode = enumRetCodes.Failure;

            try
            {
                if (m_DiagEnabled == true)
                {

                    Guid _ObjectGuid = typeof(DiagCollectionClass).GUID;
                    Guid _FactoryGuid = typeof(DiagCollectionFactory).GUID;
                    IntPtr _FactoryPtr = new IntPtr();

                    int RetCode = CoGetClassObject(ref _ObjectGuid, CLSCTX_LOCAL_SERVER, IntPtr.Zero, ref _FactoryGuid, out _FactoryPtr);
                    if (_FactoryPtr != IntPtr.Zero)
                    {

                        // GetObjectForIUnknown yields a runtime callable wrapper that holds its
                        // own reference. The reference returned by CoGetClassObject is therefore
                        // released at once, and the wrapper itself is released in m_DiagRelease.
                        this.m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(_FactoryPtr);
                        Marshal.Release(_FactoryPtr);
                        if (this.m_DiagFactory != null)
                        {
                            // Creates this clip's diag object under the parent id; both m_DiagId
                            // and m_DiagObject come back through ref parameters.
                            this.m_DiagFactory.DiagObjectCreate(this.m_DiagParentId, 0, DiagName, ref this.m_DiagId, ref this.m_DiagObject);
                            if (this.m_DiagObject != null)
                            {
                                // Properties are registered before the timer starts, so the first
                                // tick's SetObjectProperty on DP_CTR addresses a property that
                                // already exists.
                                this.m_DiagCreateProperties();
                                this.m_DiagTimer = new System.Timers.Timer(1000);
                                this.m_DiagTimer.Elapsed += new ElapsedEventHandler(this.m_OnDiagTimerElapsed);
                                this.m_DiagTimer.Enabled = true;
                                _RetCode = enumRetCodes.Success;
                            }
                        }
                    }


                }

            }
            catch (Exception e)
            {
                // If the exception came before m_DiagObject was set, m_DiagSendMsg drops this
                // message without output.
                string _DiagStr = string.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagStr);
            }

            return (_RetCode);

        }

        /// <summary>
        /// Undoes m_DiagCreateSvcs, guarded by m_DiagObject so it does nothing when diagnostics
        /// were never created. The timer is disabled first so no tick runs against the object
        /// during teardown. The object is then released from the factory by id and shut down, both
        /// wrappers are released, and both fields are nulled, after which every diag helper is a
        /// no-op.
        /// </summary>
        private void m_DiagRelease()
        {

            if (this.m_DiagObject != null)
            {
                this.m_DiagTimer.Enabled = false;

                this.m_DiagFactory.DiagObjectRelease(this.m_DiagId);
                this.m_DiagObject.Shutdown();

                Marshal.ReleaseComObject(this.m_DiagObject);
                Marshal.ReleaseComObject(this.m_DiagFactory);

                this.m_DiagObject = null;
                this.m_DiagFactory = null;

            }
        }

        /// <summary>
        /// Registers each property with its current value, in the order of enumDiagProps, because
        /// later updates address them by that enum's integer; the PropId returned by each call is
        /// discarded. Enums, GUIDs and the address go in as strings, numbers as they are. It runs
        /// from the constructor before SetImageSource, so clip and source values start at their
        /// field defaults.
        /// </summary>
        private void m_DiagCreateProperties()
        {
            if (this.m_DiagObject != null)
            {
                int PropId;

                this.m_DiagObject.AddObjectProperty(out PropId, "Diag Ctr", this.m_DiagCtr);
                this.m_DiagObject.AddObjectProperty(out PropId, "Computer Name", this.m_ComputerName);

                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Type", this.m_ClipType.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Begin Time", this.m_ClipBeginTime);
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip End Time", this.m_ClipEndTime);
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Marker Time", this.m_ClipMarkerTime);
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Flags", this.m_ClipFlags.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Original Location", this.m_ClipOriginalLocation);
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Comment", this.m_ClipComment);
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Group Id", this.m_ClipGroupId.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Group Comment", this.m_ClipGroupComment.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip Folder Id", this.m_ClipFolderId.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Clip New", this.m_ClipNew.ToString());


                this.m_DiagObject.AddObjectProperty(out PropId, "Src Type", this.m_SrcType.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Id", this.m_SrcId.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Computer Name", this.m_SrcComputerName);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src IP Address", this.m_SrcIPAddress.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Connection Type", this.m_SrcConnectionType.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Src NetTcp Port", this.m_SrcNetTcpPort);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Http Port", this.m_SrcHttpPort);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Send Timeout", this.m_SrcSendTimeout);

                this.m_DiagObject.AddObjectProperty(out PropId, "Src Curr Offset", this.m_SrcCurrOffset);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Curr Image Id", this.m_SrcCurrImageId);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Curr Num Images", this.m_SrcCurrNumImages);

                this.m_DiagObject.AddObjectProperty(out PropId, "Src Pixel Type", this.m_SrcPixelType.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Max Width", this.m_SrcMaxWidth);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Max height", this.m_SrcMaxHeight);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Max Image Size", this.m_SrcMaxImageSize);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Data Size", this.m_SrcDataSize);
                this.m_DiagObject.AddObjectProperty(out PropId, "Src Image Count", this.m_SrcImageCnt);

                this.m_DiagObject.AddObjectProperty(out PropId, "Dest File Name", this.m_DestFileName);
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest File Path", this.m_DestPath);
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest Curr Image", this.m_DestCurrImage);
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest Curr Percent Complete", this.m_DestCurrPercentComplete);
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest Status", this.m_DestStatus.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest File Size", this.m_DestFileSize);
                this.m_DiagObject.AddObjectProperty(out PropId, "Dest File Size Limit", this.m_DestFileSizeLimit);

                this.m_DiagObject.AddObjectProperty(out PropId, "Image Count Found", this.m_ICA_ImageCntFound.ToString());
                this.m_DiagObject.AddObjectProperty(out PropId, "Image Count Request", this.m_ICA_ImageCntRequest);
                // Starts at zero; m_DestImageCntAdjust sets it after each measurement window of 15
                // requests.
                this.m_DiagObject.AddObjectProperty(out PropId, "Image Count Data Rate", 0);
            }
        }

        /// <summary>
        /// Updates one registered property by enum index. A null diag object makes this a no-op,
        /// and any exception goes only to Trace, so a diagnostics failure does not interrupt clip
        /// making.
        /// </summary>
        private void m_DiagSetProperty(enumDiagProps _PropertyIndex, object _Propery)
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    this.m_DiagObject.SetObjectProperty((int)_PropertyIndex, _Propery);
                }

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Same null and exception handling as m_DiagSetProperty, which lets callers use it inside
        /// catch blocks without further guarding.
        /// </summary>
        private void m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType MsgType, string Msg)
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    this.m_DiagObject.SendDiagMsg(0.0, (int)MsgType, Msg);
                }

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        #endregion DIAG

        #region EVENTS
        /// <summary>
        /// All three are raised on the worker thread: create from the ClipCreate step, percent from
        /// the transfer step, complete from the completion step. Subscribers run synchronously
        /// there, so clip making pauses while they run.
        /// </summary>
        public event ClipCreateEventHandler OnClipCreateHandler;
        public event ClipPercentCompleteEventHandler OnClipPercentCompleteHandler;
        public event ClipCompleteEventHandler OnClipCompleteHandler;

        /// <summary>
        /// Runs on a timer thread. It publishes the counter's current value and then increments it,
        /// so the first tick publishes 0.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (this.m_DiagObject != null)
            {
                this.m_DiagObject.SetObjectProperty((int)ClipMaker.enumDiagProps.DP_CTR, this.m_DiagCtr++);
            }
        }

        /// <summary>
        /// Wraps the creation details in EventArgsClipCreate and calls subscribers. A subscriber's
        /// exception is caught and sent as a diag error, so it does not reach the worker loop.
        /// </summary>
        internal void e_ClipCreate(Guid _ClipMakerId, Guid _ClipId, _calnoTo.Clip.enumClipStatus _ClipStatus,
            int _ClipPercentComplete, _calnoTo.Clip.enumClipType _ClipType, string _ClipOriginalLocation,
            Int64 _ClipMarkerTime, string _ClipComment, string _ClipFileName, string _ClipFilePath,
            Guid _GroupId, string _ClipGroupComment, Guid _FolderId, bool _ClipNew)
        {
            string _DiagString;

            try
            {
                if (OnClipCreateHandler != null)
                {
                    EventArgsClipCreate e = new EventArgsClipCreate(_ClipMakerId, _ClipId, _ClipStatus,
                        _ClipPercentComplete,_ClipType, _ClipOriginalLocation, _ClipMarkerTime, _ClipComment,
                        _ClipFileName, _ClipFilePath,_GroupId, _ClipGroupComment, _FolderId, _ClipNew);
                    OnClipCreateHandler(this, e);
                }
            }
            catch (Exception e)
            {
                _DiagString = string.Format("e_ClipCreate() Exception = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);
            }

        }

        /// <summary>
        /// Has no catch of its own. It is called only from m_DestTransfer, whose catch turns a
        /// subscriber exception into an ErrorGeneral completion.
        /// </summary>
        internal void e_ClipPercentComplete(Guid _ClipMakerId, Guid _ClipId, _calnoTo.Clip.enumClipStatus _ClipStatus,
            int _ClipPercentComplete)
        {
            if (OnClipPercentCompleteHandler != null)
            {
                EventArgsClipBase e = new EventArgsClipBase(_ClipMakerId, _ClipId, _ClipStatus, _ClipPercentComplete);
                OnClipPercentCompleteHandler(this, e);
            }

        }

        /// <summary>
        /// Passes the final status, file size, image geometry and default image bytes; called only
        /// from m_DestComplete.
        /// </summary>
        internal void e_ClipComplete(Guid _ClipMakerId, Guid _ClipId, _calnoTo.Clip.enumClipStatus _ClipStatus,
            int _ClipPercentComplete, Int64 _ClipSize,
            _calnoTo.Images.enumPixelFormat _ClipPixelType, int _ClipWidthMax, int _ClipHeightMax, uint _ClipImageSizeMax,
            Byte[] _ClipDefaultImage)
        {
            if (OnClipCompleteHandler != null)
            {
                EventArgsClipComplete e = new EventArgsClipComplete(_ClipMakerId, _ClipId, _ClipStatus, _ClipPercentComplete, 
                    _ClipSize,_ClipPixelType, _ClipWidthMax, _ClipHeightMax,
                    _ClipImageSizeMax, _ClipDefaultImage);
                OnClipCompleteHandler(this, e);
            }

        }

        #endregion EVENTS

        #region PROPERTY

        /// <summary>
        /// Local computer name, compared case-insensitively with the source computer to choose
        /// between a local and a remote clip connection.
        /// </summary>
        string m_ComputerName;
        Guid m_Id = Guid.Empty;
        /// <summary>
        /// Id of this maker, distinct from ClipId, which is the destination clip's id and also its
        /// file name.
        /// </summary>
        public Guid Id { get { return (this.m_Id); } }
        public Guid ClipId { get { return (this.m_DestId); } }
        /// <summary>
        /// Raw status value. During source setup, Creating or Downloading may be ORed onto Pending,
        /// which is why AbortClip and Dispose mask it before comparing.
        /// </summary>
        public _calnoTo.Clip.enumClipStatus Status { get { return (this.m_DestStatus); } }
        /// <summary>
        /// Set by MakeClip and never cleared in this class, so IsMaking reports that MakeClip has
        /// been called.
        /// </summary>
        bool m_bMaking = false;
        public bool IsMaking { get { return (this.m_bMaking); } }

        #endregion PROPERTY


        #region CLIP VARIABLES

        /// <summary>
        /// Indexes into m_MakeClipWO. WaitHandle.WaitAny reports the lowest index among signaled
        /// handles, so this order is a priority order. Exit beats everything, then DestComplete and
        /// ClipAbort pre-empt any pending work step. Reordering the values changes which step wins
        /// when several events are set.
        /// </summary>
        private enum enumThreadMakeClipEvents
        {
            Exit = 0,
            DestComplete,
            ClipAbort,
            ClipCreate,
            SrcInit,
            DestInit,
            DestTransfer,
            DestXml,
            /// <summary>
            /// Array length, not an event.
            /// </summary>
            NumEvents
        }

        /// <summary>
        /// One AutoResetEvent per step. Each Set lets one WaitAny return and is consumed there, and
        /// several Sets before a wait count as one. Steps chain by setting the next step's event,
        /// so all clip work stays on the single worker thread.
        /// </summary>
        AutoResetEvent[] m_MakeClipWO;

        /// <summary>
        /// Worker running t_MakeClip; created in the constructor and joined in Dispose.
        /// </summary>
        Thread m_MakeClipThread = null;

        #endregion CLIP VARIABLES

        #region BUFFER IMAGE COUNT ADJUSTMENT

        /// <summary>
        /// Requests per measurement window; it also equals the row count of m_ICA_Requests, and the
        /// two must match.
        /// </summary>
        int m_ICA_RequestLimit = 15;
        /// <summary>
        /// Samples for the current window. The column at m_ICA_Requests_DeltaMSec holds
        /// milliseconds, and the column at m_ICA_Requests_DataSizeBytes holds reply bytes.
        /// </summary>
        int[,] m_ICA_Requests = new int[15, 2];
        /// <summary>
        /// Column indexes into m_ICA_Requests, not measurements.
        /// </summary>
        int m_ICA_Requests_DeltaMSec = 0;
        int m_ICA_Requests_DataSizeBytes = 1;

        /// <summary>
        /// Requests recorded in the current window; reset to 0 when the window is evaluated.
        /// </summary>
        int m_ICA_RequestCnt = 0;

        /// <summary>
        /// Images asked for per transfer request after the first single-image request. It starts at
        /// 5 for camera and local clip sources. m_SrcImageClip lowers it to 1 and clears
        /// m_ICA_ImageCntFound for a remote clip, so the adaptive search runs.
        /// </summary>
        int m_ICA_ImageCntRequest = 5;
        /// <summary>
        /// Best count so far in the search. Row 0 of m_ICA_Table is never filled, so its rate
        /// counts as 0 and the first measured count always wins.
        /// </summary>
        int m_ICA_ImageCntPass = 0;
        /// <summary>
        /// While false, each completed window compares rates and may raise m_ICA_ImageCntRequest.
        /// Once true, the count stays fixed.
        /// </summary>
        bool m_ICA_ImageCntFound = true;
        /// <summary>
        /// Highest count the search will try; reaching it with a rate gain ends the search at this
        /// count.
        /// </summary>
        int m_ICA_ImageCntLimit = 4;

        /// <summary>
        /// Cumulative bytes and milliseconds per image count, with the row indexed by the count
        /// itself. Totals accumulate across windows, so a count's rate is averaged over all windows
        /// measured with it.
        /// </summary>
        int[,] m_ICA_Table = new int[20, 2];
        /// <summary>
        /// Column indexes into m_ICA_Table.
        /// </summary>
        int m_ICA_Table_DataSize = 0;
        int m_ICA_Table_DeltaMSec = 1;

        #endregion BUFFER IMAGE COUNT ADJUSTMENT

        #region PUBLIC METHODS

        /********************************************************************
        '    ClipMaker
        '    Construct ClipMaker based on parameters passed in.
        '
        '    Inputs:    _ComputerName - string containing computer name associated with clip
        '               _DestPath - string containing path where clip is to be written
        '               _DestFileSizeLimit - maximum size of clip file
        '               _DiskSpaceLimit - disk space limit (MB)
        '               _DiskSpaceUsed - disk space already used (bytes)
        '               _DiagEnabled - diagnostics enabled
        '               _DiagParentId - id of parent diagnostics object
        '    Outputs:   NONE
        *********************************************************************/
        internal ClipMaker(string _ComputerName, string _DestPath, UInt64 _DestFileSizeLimit, UInt64 _DiskSpaceLimit,
            UInt64 _DiskSpaceUsed, bool _DiagEnabled, double _DiagParentId)
        {

            // Frequency is cached first because m_DestImageCntAdjust divides by it.
            QueryPerformanceFrequency(out this.m_nPerfFreq);
            this.m_ComputerName = _ComputerName;
            this.m_DestPath = _DestPath;
            this.m_DestFileSizeLimit = _DestFileSizeLimit;
            this.m_DiskSpaceLimit = _DiskSpaceLimit;
            this.m_DiskSpaceUsed = _DiskSpaceUsed;

            this.m_DiagEnabled = _DiagEnabled;
            this.m_DiagParentId = _DiagParentId;

            // Two separate ids: m_Id names this maker in events, while m_DestId names the clip
            // and, as a string, its file name inside _DestPath.
            this.m_Id = Guid.NewGuid();
            this.m_DestId = Guid.NewGuid();
            this.m_DestFileName = this.m_DestId.ToString();

            // Diagnostics come up before the thread, so the worker's first messages can reach the
            // diag object. The thread starts last, after every field it reads at start has been
            // set.
            this.m_DiagCreateSvcs("Clip " + this.m_DestId.ToString());
            this.m_ThreadMakeClipCreate();

        }

        /// <summary>
        /// Stops the worker first, so no step runs during teardown: Exit wins WaitAny and Join
        /// waits for the current step. It then closes the destination and releases the source
        /// itself, because the completion step may never have run. The file is deleted if the
        /// masked status still equals Pending, the same test AbortClip uses. Diagnostics go last so
        /// the deletion can still be logged.
        /// </summary>
        public void Dispose()
        {
            System.Diagnostics.Trace.WriteLine("ClipMaker::Dispose() called");

            m_ThreadMakeClipRelease();
            m_DestClipRelease();
            m_SrcImageRelease();

            if (((int)this.m_DestStatus & m_DestStatusRunMask) == (int)_calnoTo.Clip.enumClipStatus.Pending)
            {
                this.m_DestDeleteClip();
            }


            this.m_DiagRelease();

        }

        /// <summary>
        /// Copies the request's source connection settings and clip metadata into fields and
        /// mirrors them to diagnostics. It only stores values; nothing connects until MakeClip. It
        /// must therefore run before CreateClip and MakeClip for their steps to see the request.
        /// m_ClipNew is always set true here.
        /// </summary>
        public void SetImageSource(_calnoTo.ClipArchive.CMND_CLIP_ARCHIVE_REQ_MakeClip _CmndReq)
        {
            string _DiagString;

            try
            {
                this.m_SrcType = _CmndReq._SrcImageType;
                this.m_SrcId = _CmndReq.SrcId;
                this.m_SrcComputerName = _CmndReq.SrcComputer;
                this.m_SrcIPAddress = _CmndReq.SrcIPAddress;
                this.m_SrcConnectionType = _CmndReq.SrcConnectionType;
                this.m_SrcNetTcpPort = _CmndReq.SrcNetTcpPort;
                this.m_SrcHttpPort = _CmndReq.SrcHttpPort;
                this.m_SrcSendTimeout = _CmndReq.SrcSendTimeout;

                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_TYPE, this.m_SrcType.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_ID, this.m_SrcId.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_COMPUTER_NAME, this.m_SrcComputerName);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_IP_ADDRESS, this.m_SrcIPAddress.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_CONN_TYPE, this.m_SrcConnectionType.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_NETTCP_PORT, this.m_SrcNetTcpPort);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_HTTP_PORT, this.m_SrcHttpPort);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_SEND_TIMEOUT, this.m_SrcSendTimeout);

                this.m_ClipType = _CmndReq.Type;
                this.m_ClipBeginTime = _CmndReq.BeginTime;
                this.m_ClipEndTime = _CmndReq.EndTime;
                this.m_ClipMarkerTime = _CmndReq.MarkerTime;
                this.m_ClipFlags = _CmndReq.Flags;
                this.m_ClipOriginalLocation = _CmndReq.OriginalLocation;
                this.m_ClipComment = _CmndReq.Comment;
                this.m_ClipGroupId = _CmndReq.GroupId;
                this.m_ClipGroupComment = _CmndReq.GroupComment;
                this.m_ClipFolderId = _CmndReq.FolderId;     
                this.m_ClipNew = true;

                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_TYPE, this.m_ClipType.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_BEGIN_TIME, this.m_ClipBeginTime);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_END_TIME, this.m_ClipEndTime);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_MARKER_TIME, this.m_ClipMarkerTime);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_FLAGS, this.m_ClipFlags.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_ORIGINAL_LOCATION, this.m_ClipOriginalLocation);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_COMMENT, this.m_ClipComment);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_GROUP_ID, this.m_ClipGroupId.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_GROUP_COMMENT, this.m_ClipGroupComment.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_CLIP_FOLDER_ID, this.m_ClipFolderId.ToString());
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DB_CLIP_NEW, this.m_ClipNew.ToString());

            }
            catch (Exception e)
            {
                _DiagString = string.Format("SetImageSource() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);
            }

        }

        /********************************************************************
        '    CreateClip
        '    Set Create Event to announce the new clip on a thread
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        public void CreateClip()
        {
            string _DiagString;

            try
            {

                this.m_DiagSendMsg(enumDiagMsgType.Info, "CreateClip() called");

                // Only signals. The worker runs m_ClipCreate, which resets status to Pending and
                // raises OnClipCreateHandler on the worker thread.
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.ClipCreate].Set();

            }
            catch (Exception e)
            {
                _DiagString = string.Format("CreateClip() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }
        }

        /********************************************************************
        '    MakeClip
        '    Create destination clip
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        public void MakeClip()
        {

            string _DiagString;

            try
            {
                this.m_DiagSendMsg(enumDiagMsgType.Info, "MakeClip() called");

                // Set before signaling, so IsMaking is true as soon as this returns, even though
                // source setup happens later on the worker.
                this.m_bMaking = true;
                // Starts the chain SrcInit, DestInit, repeated DestTransfer, DestXml,
                // DestComplete. If a CreateClip signal is also pending, WaitAny picks ClipCreate
                // first because its index is lower.
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.SrcInit].Set();

            }
            catch (Exception e)
            {
                _DiagString = string.Format("MakeClip() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }
        }

        /********************************************************************
        '    AbortClip
        '    Set Abort Event to abort making clip
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        public void AbortClip()
        {
            string _DiagString;

            // Aborts only while the status, masked with m_DestStatusRunMask, equals Pending;
            // otherwise it only logs. m_bAbort is set before the event, so a step already queued
            // sees the flag and returns without work. The abort step itself then ends the clip
            // through DestComplete.
            if (((int)this.m_DestStatus & m_DestStatusRunMask) == (int)_calnoTo.Clip.enumClipStatus.Pending)
            {
                this.m_bAbort = true;
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.ClipAbort].Set();
            }
            else
            {
                _DiagString = string.Format("AbortClip() can't abort clip status = {0}", this.m_DestStatus.ToString());
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);
            }
        }

        #endregion PUBLIC METHODS

        #region THREADS

        /********************************************************************
        '    m_ThreadMakeClipCreate
        '    Called once to initialize thread(s)
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_ThreadMakeClipCreate()
        {
            string _DiagString;

            try
            {
                // The array length comes from NumEvents and each slot is filled by enum name,
                // which keeps the array aligned with enumThreadMakeClipEvents. Every slot must be
                // non-null for WaitAny.
                this.m_MakeClipWO = new AutoResetEvent[(int)enumThreadMakeClipEvents.NumEvents];
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.Exit] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.ClipCreate] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.SrcInit] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestInit] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestTransfer] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestXml] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestComplete] = new AutoResetEvent(false);
                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.ClipAbort] = new AutoResetEvent(false);
                 

                this.m_MakeClipThread = new Thread(t_MakeClip);
                // The clip worker runs below normal priority so it yields to other work in the
                // process.
                this.m_MakeClipThread.Priority = ThreadPriority.BelowNormal;
                this.m_MakeClipThread.Start();

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_MakeClipCreate() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }
        }
 
        /********************************************************************
        '    m_ThreadMakeClipRelease
        '    Called once to terminate thread(s)
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_ThreadMakeClipRelease()
        {

            // Acts only on a live thread. Join blocks until the current step returns, which can
            // include the one-second sleep in m_DestInit.
            if ((this.m_MakeClipThread != null) && (this.m_MakeClipThread.IsAlive == true))
            {

                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.Exit].Set();
                this.m_MakeClipThread.Join();
            }

        }

        /********************************************************************
        '    m_SrcInit
        '    Event called to initialize source 
        '    
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_SrcInit()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                this.m_DiagSendMsg(enumDiagMsgType.Info, "m_SrcInit() called");

                // Any source type other than Camera or Clip leaves _RetCode at Failure and ends
                // the clip with ErrorGeneral.
                if (this.m_SrcType == _calnoTo.Clip.enumClipImageSource.Camera)
                {
                    _RetCode = this.m_SrcImageCamera();
                }
                else if (this.m_SrcType == _calnoTo.Clip.enumClipImageSource.Clip)
                {
                    _RetCode = this.m_SrcImageClip();
                }

                // On success, the adaptive-count state chosen by source setup is published, and
                // the default image is read before any transfer starts.
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_IMAGE_CNT_FOUND, this.m_ICA_ImageCntFound.ToString());
                    this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_IMAGE_CNT_REQUEST, this.m_ICA_ImageCntRequest);
                    this.m_DefaultImageGet();
                    // A default image that could not be read has queued the error completion.
                    if (this.m_DestStatus != _calnoTo.Clip.enumClipStatus.ErrorGeneral)
                    {
                        this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestInit].Set();
                    }
                }
                else
                {
                    _DiagString = string.Format("m_SrcInit() _RetCode = {0}", _RetCode.ToString());
                    this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                }


            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_SrcInit() Exception = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }

        }

        /********************************************************************
        '    m_SrcImageCamera
        '    Initialize clip, source is camera
        '    
        '    Inputs:    NONE
        '    Outputs:   SUCCESS/FAILURE
        *********************************************************************/
        private int m_SrcImageCamera()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;
            enumWcfConnectionStatus _RetStatus;

            // The camera path always uses NetTcp, replacing the requested connection type, and
            // builds the service from the source id alone.
            this.m_SrcConnectionType = enumWcfConnectionType.NetTcp;
            this.m_ImageSrcCameraService = new ConnectServicevelvaLixera(this.m_SrcId);

            if (this.m_ImageSrcCameraService != null)
            {
                // Creating is ORed onto the status set by m_ClipCreate rather than replacing it.
                this.m_DestStatus |= _calnoTo.Clip.enumClipStatus.Creating;
                _RetStatus = m_ImageSrcCameraService.Connect();
                _DiagString = string.Format("m_SrcImageCamera() {0} connection to {1} has status = {2}\rNetTcp Port = {3}\rHttp Port = {4}",
                    m_SrcConnectionType.ToString(),
                    m_SrcComputerName, _RetStatus.ToString(), this.m_SrcNetTcpPort, this.m_SrcHttpPort);

                _calnoTo.Diagnostics.enumDiagMsgType _DiagMsgType =
                    (_RetStatus == enumWcfConnectionStatus.Connected) ? enumDiagMsgType.Info : enumDiagMsgType.Error;
                this.m_DiagSendMsg(_DiagMsgType, _DiagString);


                if (_RetStatus == enumWcfConnectionStatus.Connected)
                {
                    // Success depends only on the connection. The four getters' return codes are
                    // not checked, and each getter leaves its field at its previous value when its
                    // query fails.
                    this.m_CommonImageSource = this.m_ImageSrcCameraService;
                    this.m_SrcPixelTypeGet();
                    this.m_SrcMaxWidthGet();
                    this.m_SrcMaxHeightGet();
                    this.m_SrcMaxImageSizeGet();
                    _RetCode = (int)enumRetCodes.Success;

                }
            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcImageClip
        '    Initialize clip, source is existing clip
        '    
        '    Inputs:    NONE
        '    Outputs:   SUCCESS/FAILURE
        *********************************************************************/
        private int m_SrcImageClip()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                // A case-insensitive name match means the source clip is on this computer, so it
                // is opened by id alone. Otherwise it is reached over the network with the
                // requested address, ports, connection type and timeout.
                if (string.Compare(this.m_ComputerName, this.m_SrcComputerName, true) == 0)
                {

                    this.m_ImageSrcClipService = new ConnectServiceClip(this.m_SrcId);
                    this.m_DestStatus |= _calnoTo.Clip.enumClipStatus.Creating;

                } else
                {
                    this.m_ImageSrcClipService = new ConnectServiceClip(this.m_SrcComputerName, this.m_SrcIPAddress,
                        this.m_SrcNetTcpPort, this.m_SrcHttpPort, this.m_SrcConnectionType,
                        this.m_SrcSendTimeout, this.m_SrcId);

                    this.m_DestStatus |= _calnoTo.Clip.enumClipStatus.Downloading;
                    // A remote source starts the throughput search at one image per request;
                    // m_DestImageCntAdjust then raises the count while the data rate improves.
                    this.m_ICA_ImageCntFound = false;
                    this.m_ICA_ImageCntRequest = 1;

                }

                if (this.m_ImageSrcClipService != null)
                {
                    enumWcfConnectionStatus _RetStatus;
                    _RetStatus = this.m_ImageSrcClipService.Connect();
                    _DiagString = string.Format("m_SrcImageClip() {0} connection to {1}({2}) has status = {3}\rNetTcp Port = {4}\rHttp Port = {5}",
                        this.m_SrcConnectionType.ToString(), this.m_SrcComputerName, this.m_SrcIPAddress.ToString(),
                        _RetStatus.ToString(), this.m_SrcNetTcpPort, this.m_SrcHttpPort);

                    _calnoTo.Diagnostics.enumDiagMsgType _DiagMsgType =
                        (_RetStatus == enumWcfConnectionStatus.Connected) ? enumDiagMsgType.Info : enumDiagMsgType.Error;
                    this.m_DiagSendMsg(_DiagMsgType, _DiagString);

                    if (_RetStatus == enumWcfConnectionStatus.Connected)
                    {
                        this.m_CommonImageSource = this.m_ImageSrcClipService;
                        this.m_SrcPixelTypeGet();
                        this.m_SrcMaxWidthGet();
                        this.m_SrcMaxHeightGet();
                        this.m_SrcMaxImageSizeGet();
                        _RetCode = (int)enumRetCodes.Success;
                    }

                }


            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_SrcImageClip() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }


            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcImageRelease
        '    Release source of clip creation
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_SrcImageRelease()
        {

            // Disconnects and disposes whichever services were created; the service fields keep
            // their references afterwards.
            if (this.m_ImageSrcCameraService != null)
            {
                this.m_ImageSrcCameraService.Disconnect();
                this.m_ImageSrcCameraService.Dispose();
            }

            if (this.m_ImageSrcClipService != null)
            {
                this.m_ImageSrcClipService.Disconnect();
                this.m_ImageSrcClipService.Dispose();
            }

        }

        /********************************************************************
        '    m_ClipCreate
        '    Event called to create destination
        '    
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_ClipCreate()
        {
            string _DiagString;

            try
            {
                // Assigning Pending replaces any earlier status bits; source setup later ORs
                // Creating or Downloading onto it.
                this.m_DestStatus = _calnoTo.Clip.enumClipStatus.Pending;
                this.m_DestCurrPercentComplete = 0;

                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_CURR_PERCENT_COMPLETE, this.m_DestCurrPercentComplete);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_STATUS, this.m_DestStatus.ToString());

                // Announces the clip with its file name and path before any image is written, so
                // subscribers learn of it while it is still Pending.
                this.e_ClipCreate(this.m_Id, this.m_DestId, this.m_DestStatus, this.m_DestCurrPercentComplete,
                    this.m_ClipType, this.m_ClipOriginalLocation, this.m_ClipMarkerTime,
                    this.m_ClipComment, this.m_DestFileName, this.m_DestPath, this.m_ClipGroupId,
                    this.m_ClipGroupComment, this.m_ClipFolderId, this.m_ClipNew);

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_ClipCreate() Exception = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }
        }

        /********************************************************************
        '    m_DestInit
        '    Event called to initialize destination
        '    
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestInit()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;
            Int64 _BoundaryUpper = 0;
            Int64 _BoundaryLower = 0;
            bool _BoundaryStop = false;

            try
            {

                this.m_DiagSendMsg(enumDiagMsgType.Info, "m_DestInit() called");

                // After an abort this step does nothing; the abort step has already queued
                // completion.
                if (this.m_bAbort == false)
                {

                    if (this.m_CommonImageSource != null)
                    {

                        // Asks the source for its current time range; upper, lower and the return
                        // code come back through ref parameters.
                        this.m_CommonImageSource.BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryStop, ref _RetCode);

                        if (_RetCode == (int)enumRetCodes.Success)
                        {

                            //	Adjust for tracking clip
                            if ((this.m_ClipFlags & _calnoTo.ClipArchive.enumMakeClipFlags.EntireSource) == _calnoTo.ClipArchive.enumMakeClipFlags.EntireSource)
                            {
                                // With EntireSource, the requested begin and end are replaced by
                                // the source's whole range.
                                this.m_ClipBeginTime = _BoundaryLower;
                                this.m_ClipEndTime = _BoundaryUpper;
                            }

                            // Proceeds only once the source's newest time has reached both begin
                            // and end. For example, begin 1000, end 5000 and upper 4200 fail the
                            // test, so the step logs, sleeps one second and re-signals itself,
                            // polling until upper reaches 5000. If sizing or file creation fails,
                            // those methods have already queued an error completion.
                            if ((_BoundaryUpper >= this.m_ClipBeginTime) && (_BoundaryUpper >= this.m_ClipEndTime))
                            {
                                if (this.m_DestDetermineSize() == true)
                                {
                                    if (this.m_DestCreateClip() == true)
                                    {
                                        this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestTransfer].Set();
                                    }
                                }
                            }
                            else
                            {
                                _DiagString = string.Format("m_DestInit() waiting on images to be in source\rm_ClipBeginTime = {0}\rm_ClipEndTime   = {1}\r_BoundaryUpper  = {2}",
                                    this.m_ClipBeginTime, this.m_ClipEndTime, _BoundaryUpper);
                                this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);
                                // Sleep blocks the worker, so an Exit or abort signal is handled
                                // only after it returns.
                                Thread.Sleep(1000);
                                this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestInit].Set();
                            }
                        }
                        else
                        {
                            _DiagString = string.Format("m_DestInit() m_CommonImageSource.BoundariesRequest() _RetCode = {0}", _RetCode.ToString());
                            this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                        }

                    }
                    else
                    {
                        _DiagString = string.Format("m_DestInit() m_CommonImageSource = null");
                        this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                    }

                }




            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestInit() Exception = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }

        }

        /********************************************************************
        '    m_DestDetermineSize
        '    Determines clip image count/data size within time interval
        '    
        '    Inputs:    NONE
        '    Outputs:   TRUE if clip fits within file size and disk space limits
        *********************************************************************/
        private bool m_DestDetermineSize()
        {
            string _DiagString;
            bool _bResult = false;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ImageReplyByteArray1 = null;
            byte[] _ImageReplyByteArray2 = null;
            MultiBufferImage2020 _BeginMultiImage = null;
            BufferImage2020 _BeginImage = null;
            MultiBufferImage2020 _EndMultiImage = null;
            BufferImage2020 _EndImage = null;
            UInt64 _DiskSpaceUsed = 0;

            try
            {
                // Reads the image at the begin time; only its id is used, to bound the size query.
                // Each failed stage in the nested checks below ends the clip with ErrorGeneral and
                // returns false.
                _ImageReplyByteArray1 = this.m_CommonImageSource.ImageByTime(this.m_ClipBeginTime, 0, ref _RetCode);

                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _BeginMultiImage = new MultiBufferImage2020(_ImageReplyByteArray1);
                    if (_BeginMultiImage.BufferImage2020s.Length > 0)
                    {
                        _BeginImage = _BeginMultiImage.BufferImage2020s[0];

                        _ImageReplyByteArray2 = this.m_CommonImageSource.ImageByTime(this.m_ClipEndTime, 0, ref _RetCode);

                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            _EndMultiImage = new MultiBufferImage2020(_ImageReplyByteArray2);
                            if (_EndMultiImage.BufferImage2020s.Length > 0)
                            {
                                _EndImage = _EndMultiImage.BufferImage2020s[0];

                                // The source totals bytes and images between the two ids; the
                                // results land in m_SrcDataSize and m_SrcImageCnt.
                                _RetCode = this.m_SrcBufferSizeGet(_BeginImage.ImageId, _EndImage.ImageId);

                                if (_RetCode == (int)enumRetCodes.Success)
                                {
                                    // The file size limit is in bytes and is compared directly
                                    // with the data size.
                                    if (this.m_SrcDataSize <= this.m_DestFileSizeLimit)
                                    {
                                        // The disk limit is in megabytes, so used bytes plus this
                                        // clip's bytes are converted. For example, 524,288,000 +
                                        // 104,857,600 = 629,145,600 bytes, divided by 1,048,576,
                                        // gives 600 MB, which passes a limit of 1000. The cast
                                        // truncates fractions.
                                        _DiskSpaceUsed = (UInt64)(((double)this.m_DiskSpaceUsed + (double)this.m_SrcDataSize) /
                                                         (1024.0 * 1024.0));
                                        if (_DiskSpaceUsed <= this.m_DiskSpaceLimit)
                                        {
                                            // Sets up the transfer cursor: the first request is
                                            // offset 0, one image, anchored at the begin image's
                                            // id.
                                            this.m_SrcCurrImageId = _BeginImage.ImageId;
                                            this.m_SrcCurrOffset = 0;
                                            this.m_SrcCurrNumImages = 1;
                                            this.m_DestCurrImage = 0;
                                            this.m_DestCurrPercentComplete = 0;
                                            _DiagString = string.Format("m_DestDetermineSize()\rm_SrcCurrOffset = {0}\rm_SrcCurrNumImages = {1}\rm_SrcCurrImageId = {2}\rm_DestCurrImage = {3}\rm_DestCurrPercentComplete = {4}",
                                                this.m_SrcCurrOffset, this.m_SrcCurrNumImages, this.m_SrcCurrImageId, this.m_DestCurrImage, this.m_DestCurrPercentComplete);
                                            this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);
                                            _bResult = true;

                                        }
                                        else
                                        {
                                            _DiagString = string.Format("m_DestDetermineSize() Disk Space Used = {0} exceeded limit = {1}",
                                                _DiskSpaceUsed, this.m_DiskSpaceLimit);
                                            this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorExceededDiskSpaceLimit, _DiagString);

                                        }
                                    }
                                    else
                                    {
                                        _DiagString = string.Format("m_DestDetermineSize() Size = {0} exceeded limit = {1}",
                                            this.m_SrcDataSize, this.m_DestFileSizeLimit);
                                        this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorExceededSizeLimit, _DiagString);
                                    }
                                }
                                else
                                {
                                    _DiagString = string.Format("m_DestDetermineSize() m_SrcBufferSizeGet() _RetCode = {0}\rBegin Image ID = {1}\rEnd Image ID = {2}",
                                        _RetCode.ToString(), _BeginImage.ImageId, _EndImage.ImageId);
                                    this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                                }
                            }
                            else
                            {
                                _DiagString = string.Format("m_DestDetermineSize() _EndMultiImage.BufferImage2020s.Length = {0}", _EndMultiImage.BufferImage2020s.Length);
                                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                            }
                        }
                        else
                        {
                            _DiagString = string.Format("m_DestDetermineSize() m_CommonImageSource.ImageByTime({0})(End) _RetCode = {1}",
                                this.m_ClipEndTime, _RetCode.ToString());
                            this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                        }

                    }
                    else
                    {
                        _DiagString = string.Format("m_DestDetermineSize() _BeginMultiImage.BufferImage2020s.Length = {0}", _BeginMultiImage.BufferImage2020s.Length);
                        this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                    }

                }
                else
                {
                    _DiagString = string.Format("m_DestDetermineSize() m_CommonImageSource.ImageByTime({0})(Begin) _RetCode = {1}",
                        this.m_ClipBeginTime, _RetCode.ToString());
                    this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                }



            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestDetermineSize() catch (Exception) = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }


            return (_bResult);
        }

        /********************************************************************
        '    m_DestCreateClip
        '    Create destination clip
        '    
        '    Inputs:    NONE
        '    Outputs:   TRUE if clip created
        *********************************************************************/
        private bool m_DestCreateClip()
        {
            string _DiagString;
            bool _bReturn = false;
            enumRetCodes _RetCode = enumRetCodes.Failure;

            // The clip is created with image count, data size, pixel format and maximum dimensions
            // from the source queries, so m_DestDetermineSize and the getters must have run first.
            this.m_DestClip = new ClipLocal();
            _calnoTo.Clip.CLIP_Create _ClipCreate = new _calnoTo.Clip.CLIP_Create(this.m_DestFileName.ToString(), this.m_DestPath,
                _calnoTo.Clip.enumClipFlags.None, this.m_SrcImageCnt, this.m_SrcDataSize,
                this.m_SrcPixelType, this.m_SrcMaxWidth, this.m_SrcMaxHeight, this.m_SrcMaxImageSize);
            _RetCode = this.m_DestClip.Create(_ClipCreate);

            if (_RetCode == enumRetCodes.Success)
            {
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_FILE_NAME, this.m_DestFileName);
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_FILE_PATH, this.m_DestPath);
                _bReturn = true;
            }
            else
            {
                _DiagString = string.Format("m_DestCreateClip() _RetCode = {0}\rDest File Name = {1}\rDest File Path = {2}\rSrc Image Cnt = {3}\rSrc Data Size = {4}\rSrc Pixel Type = {5}\rSrc Max Width = {6}\rSrc Max Height = {7}\rSrc Max Image Size = {8}\r",
                    _RetCode.ToString(), this.m_DestFileName, this.m_DestPath, this.m_SrcImageCnt, this.m_SrcDataSize, this.m_SrcPixelType.ToString(),
                    this.m_SrcMaxWidth, this.m_SrcMaxHeight, this.m_SrcMaxImageSize);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }

            return (_bReturn);
        }

        /********************************************************************
        '    m_DestTransfer
        '    Transfer images from source to destination
        '    
        '    Inputs:    None
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestTransfer()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ByteArray = null;
            MultiBufferImage2020 _ReplyMultiImage = null;
            BufferImage2020 _LastImage = null;

            try
            {

                if (this.m_bAbort == false)
                {

                    if (this.m_CommonImageSource != null)
                    {
                        long _DB_StartRequestCount;
                        long _DB_StopRequestCount;
                        int _ReplyByteArraySize;
                        int _NumImages;
                        uint _NumImagesRemaining;
                        int _PercentComplete;

                        // The counter samples bracket only the source request, so the measured
                        // time excludes parsing and writing.
                        QueryPerformanceCounter(out _DB_StartRequestCount);
                        _ByteArray = this.m_CommonImageSource.ImageByOffset(this.m_SrcCurrOffset, this.m_SrcCurrNumImages, this.m_SrcCurrImageId, ref _RetCode);
                        QueryPerformanceCounter(out _DB_StopRequestCount);

                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            _ReplyByteArraySize = _ByteArray.Count();
                            // Every reply, including the first single-image one, feeds the
                            // throughput sampling.
                            this.m_DestImageCntAdjust(_DB_StartRequestCount, _DB_StopRequestCount, _ReplyByteArraySize);
                            _ReplyMultiImage = new MultiBufferImage2020(_ByteArray);
                            _NumImages = _ReplyMultiImage.BufferImage2020s.Count();
                            // The last image's id becomes the anchor for the next request.
                            _LastImage = _ReplyMultiImage.BufferImage2020s[_NumImages - 1];

                            this.m_SrcCurrImageId = _LastImage.ImageId;

                            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_CURR_OFFSET, this.m_SrcCurrOffset);
                            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_CURR_IMAGE_ID, this.m_SrcCurrImageId);
                            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_CURR_NUM_IMAGES, this.m_SrcCurrNumImages);

                            // WriteImages takes the reply by ref; the count added afterwards is
                            // read from that same object.
                            _RetCode = this.m_DestClip.WriteImages(ref _ReplyMultiImage);
                            if (_RetCode == (int)enumRetCodes.Success)
                            {
                                this.m_DestCurrImage += (uint)(_ReplyMultiImage.BufferImage2020s.Count());
                                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_CURR_IMAGE, this.m_DestCurrImage);

                                // The clip is done once written images reach the counted total;
                                // then the XML step runs instead of another transfer.
                                if (this.m_DestCurrImage >= this.m_SrcImageCnt)
                                {
                                    this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestXml].Set();
                                }
                                else
                                {
                                    // Later requests use offset 1 from the last written id instead
                                    // of the offset 0 of the first request.
                                    this.m_SrcCurrOffset = 1;
                                    // Batch size is the smaller of what remains and the adaptive
                                    // count. With 120 total, 118 written and a count of 5, the
                                    // next request asks for 2.
                                    _NumImagesRemaining = this.m_SrcImageCnt - this.m_DestCurrImage;
                                    this.m_SrcCurrNumImages = (int)((Int64)_NumImagesRemaining > this.m_ICA_ImageCntRequest ? (uint)this.m_ICA_ImageCntRequest : _NumImagesRemaining);

                                    // Percent is truncated, and the event fires only when the
                                    // integer changes: 37 of 120 gives 30.8, reported as 30.
                                    _PercentComplete = (int)(((double)this.m_DestCurrImage / (double)this.m_SrcImageCnt) * 100);
                                    if (_PercentComplete != this.m_DestCurrPercentComplete)
                                    {
                                        this.m_DestCurrPercentComplete = _PercentComplete;
                                        this.e_ClipPercentComplete(this.m_Id, this.m_DestId, this.m_DestStatus, this.m_DestCurrPercentComplete);
                                    }

                                    // Re-signaling through the event instead of looping lets
                                    // WaitAny run Exit, DestComplete or ClipAbort between batches.
                                    this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestTransfer].Set();
                                }

                            }
                            else
                            {
                                _DiagString = string.Format("m_DestTransfer()m_DestClip.WriteImages() _RetCode = {0}", _RetCode.ToString());
                                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                            }
                        }
                        else
                        {
                            _DiagString = string.Format("m_DestTransfer() m_CommonImageSource.ImageByOffset() _RetCode = {0}\rm_SrcCurrOffset = {1}\rm_SrcCurrNumImages = {2}\rm_SrcCurrImageId = {3}",
                                _RetCode.ToString(), this.m_SrcCurrOffset, this.m_SrcCurrNumImages, this.m_SrcCurrImageId);
                            this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

                        }
                    }
                    else
                    {
                        _DiagString = string.Format("m_DestTransfer() m_CommonImageSource = null");
                        this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

                    }


                }

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestTransfer() Exception = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }
        }
 
        /********************************************************************
        '    m_DestXml
        '    Add xml elements to destination
        '    
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestXml()
        {
            string _DiagString;

            try
            {
                if (this.m_bAbort == false)
                {
                    if (this.m_DestClip != null)
                    {
                        // Clip metadata goes under the \Properties node as Variants. The type is
                        // written as an int, and the GUIDs and the new flag as strings.
                        this.m_DestClip.WriteXmlValue("\\Properties", "Type", new Variant((int)this.m_ClipType));
                        this.m_DestClip.WriteXmlValue("\\Properties", "Location", new Variant(this.m_ClipOriginalLocation));
                        this.m_DestClip.WriteXmlValue("\\Properties", "TimeStamp", new Variant(this.m_ClipMarkerTime));
                        this.m_DestClip.WriteXmlValue("\\Properties", "Comment", new Variant(this.m_ClipComment));
                        this.m_DestClip.WriteXmlValue("\\Properties", "GroupId", new Variant(this.m_ClipGroupId.ToString()));
                        this.m_DestClip.WriteXmlValue("\\Properties", "GroupComment", new Variant(this.m_ClipGroupComment));
                        this.m_DestClip.WriteXmlValue("\\Properties", "FolderId", new Variant(this.m_ClipFolderId.ToString()));
                        this.m_DestClip.WriteXmlValue("\\Properties", "New", new Variant(this.m_ClipNew.ToString()));

                        // Complete is the only status for which m_DestComplete keeps the file.
                        this.m_DestStatus = _calnoTo.Clip.enumClipStatus.Complete;
                        this.m_DestCurrPercentComplete = 100;

                        this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestComplete].Set();
                    }
                    else
                    {
                        _DiagString = string.Format("m_DestXml() m_DestClip = null");
                        this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

                    }



                }

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestXml() Exception = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);

            }
        }

        /********************************************************************
        '    m_DestDeleteClip
        '    Delete destination clip
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestDeleteClip()
        {
            string _DiagString;

            try
            {
                // The file is addressed exactly as path plus m_DestFileName. A missing file is
                // skipped and errors are only logged, so calling this from both Dispose and the
                // completion step does not throw.
                string _FileName = Path.Combine(this.m_DestPath, this.m_DestFileName);
                if (System.IO.File.Exists(_FileName) == true)
                {
                    System.IO.File.Delete(_FileName);
                    _DiagString = string.Format("m_DestDeleteClip() Deleted File = {0}", _FileName);
                    this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);

                }
            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestDeleteClip() Exception = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);
            }
        }

        /********************************************************************
        '    m_DefaultImageGet
        '    Read and set default image based on marker time
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DefaultImageGet()
        {
            string _DiagString;
            int _RetCode = (int)enumRetCodes.Failure;
            MultiBufferImage2020 _MultiImage = null;
            BufferImage2020 _Image2020 = null;

            try
            {
                if (this.m_bAbort == false)
                {
                    if (this.m_CommonImageSource != null)
                    {
                        // Stores the raw reply bytes for the marker time; these bytes, not a
                        // parsed image, are what OnClipCompleteHandler receives.
                        this.m_DefaultImage = this.m_CommonImageSource.ImageByTime(this.m_ClipMarkerTime, 0, ref _RetCode);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            _MultiImage = new MultiBufferImage2020(this.m_DefaultImage);
                            if (_MultiImage.BufferImage2020s.Length > 0)
                            {
                                _Image2020 = _MultiImage.BufferImage2020s[0];
                                // If the first image in the reply reports a failure code, the
                                // reply for offset 0, one image, id 0 replaces the default image.
                                if (_Image2020.RetCode != enumRetCodes.Success)
                                {
                                    this.m_DefaultImage = this.m_CommonImageSource.ImageByOffset(0, 1, 0, ref _RetCode);
                                }
                            }

                            _DiagString = string.Format("m_DefaultImageGet() DefaultImage Size = {0}", this.m_DefaultImage.Count());
                            this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);
                        }
                        else
                        {
                            // A failed marker-time read ends the clip with ErrorGeneral, which
                            // m_SrcInit checks before signaling DestInit. An exception, in
                            // contrast, is only logged and the chain continues.
                            _DiagString = string.Format("m_DefaultImageGet() ReadImageByTime() RetCode = {0}, MarkerTime = {1}", _RetCode, this.m_ClipMarkerTime);
                            this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
                        }

                    }

                }

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestDefaultImage() Exception = {0}", e.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, _DiagString);

            }

        }

        /********************************************************************
        '    m_ClipAbort
        '    Abort clip
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_ClipAbort()
        {
            string _DiagString;

            try
            {
                    // Overwrites any status with Abort and queues completion, which then deletes
                    // the file because the status is not Complete.
                    this.m_DestStatus = _calnoTo.Clip.enumClipStatus.Abort;
                    this.m_DestCurrPercentComplete = 100;

                    _DiagString = string.Format("m_ClipAbort() called clip status = {0}", this.m_DestStatus.ToString());
                    this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);

                    this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestComplete].Set();
            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_ClipAbort() Exception = {0}", e.Message);
                this.m_DestCompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, _DiagString);
            }
        }

        /********************************************************************
        '    m_DestComplete
        '    Event forDestination Complete
        *********************************************************************/
        private void m_DestComplete()
        {
            string _DiagString;

            _DiagString = string.Format("m_DestComplete() called clip status = {0}", this.m_DestStatus.ToString());
            this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);

            // The file size is read before the clip is closed.
            if (this.m_DestClip != null)
            {
                this.m_DestFileSize = this.m_DestClip.Size;
            }

            // Destination and source are released before the delete test, so the file is closed
            // when it is removed.
            this.m_DestClipRelease();
            this.m_SrcImageRelease();

            if (this.m_DestStatus != _calnoTo.Clip.enumClipStatus.Complete)
            {
                this.m_DestDeleteClip();
            }

            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_CURR_PERCENT_COMPLETE, this.m_DestCurrPercentComplete);
            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_STATUS, this.m_DestStatus.ToString());
            this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_DEST_FILE_SIZE, this.m_DestFileSize);

            // Carries the default image read during source init, or the initial one-byte array if
            // none was read.
            this.e_ClipComplete(this.m_Id, this.m_DestId, this.m_DestStatus, this.m_DestCurrPercentComplete, this.m_DestFileSize,
                this.m_SrcPixelType, this.m_SrcMaxWidth, this.m_SrcMaxHeight, this.m_SrcMaxImageSize, this.m_DefaultImage);
        }

        /********************************************************************
        '    m_DestClipRelease
        '    Release destination
        '
        '    Inputs:    NONE
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestClipRelease()
        {

            // Closes the clip file but keeps the reference.
            if (this.m_DestClip != null)
            {
                this.m_DestClip.Close();
            }

        }

        /********************************************************************
        '    m_DestCompleteError
        '    Ouput error message and set event for completion
        '
        '    Inputs:    _ClipStaus - status of creation
        '               _DiagString - error message
        '    Outputs:   NONE
        *********************************************************************/
        private void m_DestCompleteError(_calnoTo.Clip.enumClipStatus _ClipStatus, string _DiagString)
        {
            // Single funnel for every failure: it logs, records the failure status, sets 100
            // percent and queues completion. It only signals, so the current step returns normally
            // and the completion step runs on a later WaitAny. DestComplete's low index lets it
            // run before any other pending work step.
            this.m_DiagSendMsg(enumDiagMsgType.Error, _DiagString);
            this.m_DestStatus = _ClipStatus;
            this.m_DestCurrPercentComplete = 100;
            this.m_MakeClipWO[(int)enumThreadMakeClipEvents.DestComplete].Set();

        }

        /********************************************************************
        '    m_SrcPixelTypeGet
        '    Query source for pixel type
        '
        '    Inputs:    NONE
        '    Outputs:   SUCCCESS/FAILURE
        '               PixelType set in m_SrcPixelType, iff success
        *********************************************************************/
        private int m_SrcPixelTypeGet()
        {
            byte[] _ByteArray = null;
            int _RetCode = (int)enumRetCodes.Failure;
            CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet _CmndReply;

            // Each of the four getters sends its fixed command number with no payload and parses
            // the reply bytes into its own reply type; on failure the field is left unchanged.
            _ByteArray = this.m_CommonImageSource.Command(100, null, ref _RetCode);
            if (_RetCode == (int)enumRetCodes.Success)
            {
                _CmndReply = new CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet(_ByteArray);
                this.m_SrcPixelType = _CmndReply.PixelFormat;
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_PIXEL_TYPE, this.m_SrcPixelType.ToString());

            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcMaxWidthGet
        '    Query source for maximum width
        '
        '    Inputs:    NONE
        '    Outputs:   SUCCCESS/FAILURE
        '               Width set in m_SrcMaxWidth, iff success
        *********************************************************************/
        private int m_SrcMaxWidthGet()
        {
            byte[] _ByteArray = null;
            int _RetCode = (int)enumRetCodes.Failure;
            CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet _CmndReply;

            // Same pattern as m_SrcPixelTypeGet, with the maximum-width reply type.
            _ByteArray = this.m_CommonImageSource.Command(101, null, ref _RetCode);
            if (_RetCode == (int)enumRetCodes.Success)
            {
                _CmndReply = new CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet(_ByteArray);
                this.m_SrcMaxWidth = _CmndReply.MaxImageWidth;
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_MAX_WIDTH, this.m_SrcMaxWidth);
            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcMaxHeightGet
        '    Query source for maximum height
        '
        '    Inputs:    NONE
        '    Outputs:   SUCCCESS/FAILURE
        '               Height set in m_SrcMaxHeight, iff success
        *********************************************************************/
        private int m_SrcMaxHeightGet()
        {
            byte[] _ByteArray = null;
            int _RetCode = (int)enumRetCodes.Failure;
            CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet _CmndReply;

            // Same pattern, with the maximum-height reply type.
            _ByteArray = this.m_CommonImageSource.Command(102, null, ref _RetCode);
            if (_RetCode == (int)enumRetCodes.Success)
            {
                _CmndReply = new CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet(_ByteArray);
                this.m_SrcMaxHeight = _CmndReply.MaxImageHeight;
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_MAX_HEIGHT, this.m_SrcMaxHeight);
            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcMaxImageSizeGet
        '    Query source for maximum image size
        '
        '    Inputs:    NONE
        '    Outputs:   SUCCCESS/FAILURE
        '               Image size set in m_SrcMaxImageSize, iff success
        *********************************************************************/
        private int m_SrcMaxImageSizeGet()
        {
            byte[] _ByteArray = null;
            int _RetCode = (int)enumRetCodes.Failure;
            CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet _CmndReply;

            // Same pattern, with the maximum-image-size reply type; the result sizes the
            // destination clip.
            _ByteArray = this.m_CommonImageSource.Command(103, null, ref _RetCode);
            if (_RetCode == (int)enumRetCodes.Success)
            {
                _CmndReply = new CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet(_ByteArray);
                this.m_SrcMaxImageSize = _CmndReply.MaxImageSize;
                this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_MAX_IMAGE_SIZE, this.m_SrcMaxImageSize);
            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_SrcBufferSizeGet
        '    Query source for alloted memory for images
        '
        '    Inputs:    _BeginImageId - id of earliest image
        '               _EndImageId - id of most recent image
        '    Outputs:   SUCCCESS/FAILURE
        '               Data size and image count set in m_SrcDataSize and m_SrcImageCnt, iff success
        *********************************************************************/
        private int m_SrcBufferSizeGet(Int64 _BeginImageId, Int64 _EndImageId)
        {
            string _DiagString;
            byte[] _ByteArrayRequest;
            byte[] _ByteArray;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                // The request carries the begin and end image ids serialized to bytes; unlike the
                // four getters, this command has a payload.
                CMND_CMN_IMAGE_SRC_REQ_BufferSizeById _CmndRequest = new CMND_CMN_IMAGE_SRC_REQ_BufferSizeById(
                    _BeginImageId, _EndImageId);
                _ByteArrayRequest = _CmndRequest.ToByteArray();

                _ByteArray = this.m_CommonImageSource.Command(104, _ByteArrayRequest, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById _CmndReply = new CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById(_ByteArray);
                    // Total bytes and image count from the reply drive the limit checks, the clip
                    // creation and the end of the transfer loop.
                    this.m_SrcDataSize = _CmndReply.TotalDataSize;
                    this.m_SrcImageCnt = _CmndReply.TotalImageCnt;
                    this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_DATA_SIZE, this.m_SrcDataSize);
                    this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_SRC_IMAGE_CNT, this.m_SrcImageCnt);

                }
                else
                {
                    _DiagString = string.Format("m_SrcBufferSizeGet() m_CommonImageSource.Command() _RetCode = {0}", _RetCode.ToString());
                    this.m_DiagSendMsg(enumDiagMsgType.Error, _DiagString);
                }

            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_SrcBufferSizeGet() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, _DiagString);
            }

            return (_RetCode);

        }

        /********************************************************************
        '    m_DestImageCntAdjust
        '    Adjust number of images per request based on measured data rate
        *********************************************************************/
        private void m_DestImageCntAdjust(Int64 _StartRequestCount, Int64 _StopRequestCount,
            int _RequestDataSizeBytes)
        {
            int _RequestDataSizeBytesTotal;
            int _RequestDataSizeInMSecTotal;
            int _RequestDeltaMSec;
            int _RequestCurrIndex;

            int _DataRate;
            int _DataRate_Request;
            int _DataRate_Pass;

            string _DiagString;

            try
            {

                // The count is incremented first, so this call's sample goes into row count minus
                // 1, rows 0 to 14.
                this.m_ICA_RequestCnt++;

                // Converts a tick difference to milliseconds: 250,000 ticks at a frequency of
                // 10,000,000 gives 25 ms. Integer arithmetic truncates, so a very fast request
                // records 0 ms.
                _RequestDeltaMSec = (int)((_StopRequestCount - _StartRequestCount) * 1000 / this.m_nPerfFreq);
                _RequestCurrIndex = this.m_ICA_RequestCnt - 1;
                this.m_ICA_Requests[_RequestCurrIndex, this.m_ICA_Requests_DeltaMSec] = _RequestDeltaMSec;
                this.m_ICA_Requests[_RequestCurrIndex, this.m_ICA_Requests_DataSizeBytes] = _RequestDataSizeBytes;

                // Nothing is evaluated until 15 samples have been collected.
                if (this.m_ICA_RequestCnt == this.m_ICA_RequestLimit)
                {

                    _DiagString = string.Format("m_DestImageCntAdjust() RequestImageCnt = {0}", this.m_ICA_ImageCntRequest);

                    _RequestDataSizeBytesTotal = 0;
                    _RequestDataSizeInMSecTotal = 0;

                    for (int _RequestIndex = 0; _RequestIndex < this.m_ICA_RequestLimit; _RequestIndex++)
                    {

                        _RequestDataSizeBytesTotal += this.m_ICA_Requests[_RequestIndex, this.m_ICA_Requests_DataSizeBytes];
                        _RequestDataSizeInMSecTotal += this.m_ICA_Requests[_RequestIndex, this.m_ICA_Requests_DeltaMSec];
                        _DiagString += string.Format("\rRequest[{0}] DeltaMSec = {1}, DataSizeBytes = {2}",
                            _RequestIndex, this.m_ICA_Requests[_RequestIndex, this.m_ICA_Requests_DeltaMSec],
                            this.m_ICA_Requests[_RequestIndex, this.m_ICA_Requests_DataSizeBytes]);

                    }

                    // Window rate in bytes per millisecond, used only in the diag message; the
                    // decision below uses the cumulative table rate.
                    _DataRate = _RequestDataSizeBytesTotal / _RequestDataSizeInMSecTotal;
                    _DiagString += string.Format("\rIter DataRate(Bytes/MSec) = {0}, DataSize(Bytes) = {1}, Delta(MSec) = {2}",
                        _DataRate, _RequestDataSizeBytesTotal,  _RequestDataSizeInMSecTotal);

   
                    // Adds the window to the row for the count that was in use, so a count
                    // measured over several windows is averaged.
                    this.m_ICA_Table[this.m_ICA_ImageCntRequest, this.m_ICA_Table_DataSize] +=  _RequestDataSizeBytesTotal;
                    this.m_ICA_Table[this.m_ICA_ImageCntRequest, this.m_ICA_Table_DeltaMSec] += _RequestDataSizeInMSecTotal;
                    _DataRate_Request = this.m_ICA_Table[this.m_ICA_ImageCntRequest, this.m_ICA_Table_DataSize] / this.m_ICA_Table[this.m_ICA_ImageCntRequest, this.m_ICA_Table_DeltaMSec];
                    this.m_DiagSetProperty(enumDiagProps.DP_IMAGE_CNT_DATA_RATE, _DataRate_Request);

                    // For a remote clip the count starts at 1 and pass at 0, whose empty row has
                    // rate 0. A window at count 1 giving 2000 B/ms beats 0, so pass becomes 1 and
                    // count 2. Count 2 giving 3000 beats 2000, so pass becomes 2 and count 3.
                    // Count 3 giving 2250 does not beat 3000, so the search stops and the count
                    // returns to 2.
                    if (this.m_ICA_ImageCntFound == false)
                    {
                        int _DataRate_Pass_Size = this.m_ICA_Table[this.m_ICA_ImageCntPass, this.m_ICA_Table_DataSize];
                        int _DataRate_Pass_Msec = this.m_ICA_Table[this.m_ICA_ImageCntPass, this.m_ICA_Table_DeltaMSec];
                        // A pass row with no recorded time yet counts as rate 0.
                        _DataRate_Pass = (_DataRate_Pass_Msec == 0) ? (0) : _DataRate_Pass_Size / _DataRate_Pass_Msec;

                        if (_DataRate_Request > _DataRate_Pass)
                        {
                            this.m_ICA_ImageCntPass = this.m_ICA_ImageCntRequest;
                            if (this.m_ICA_ImageCntRequest == this.m_ICA_ImageCntLimit)
                            {
                                this.m_ICA_ImageCntFound = true;
                            }
                            else
                            {
                                this.m_ICA_ImageCntRequest++;
                            }
                            _DiagString += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (GREATER) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}\rImageCntLimit = {4}",
                               _DataRate_Request, _DataRate_Pass, this.m_ICA_ImageCntFound, this.m_ICA_ImageCntRequest, this.m_ICA_ImageCntLimit);
                        }
                        else
                        {
                            this.m_ICA_ImageCntFound = true;
                            this.m_ICA_ImageCntRequest = this.m_ICA_ImageCntPass;
                            _DiagString += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (LESS) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}",
                               _DataRate_Request, _DataRate_Pass, this.m_ICA_ImageCntFound, this.m_ICA_ImageCntRequest);

                        }

                        this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);

                        if (this.m_ICA_ImageCntFound == true)
                        {
                            _DiagString = string.Format("m_BufferImageCntAdjust() ImageCntFound = TRUE, ImageCntRequest = {0}", this.m_ICA_ImageCntRequest);
                            this.m_DiagSendMsg(enumDiagMsgType.Info, _DiagString);
                        }

                        this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_IMAGE_CNT_REQUEST, this.m_ICA_ImageCntRequest);
                        this.m_DiagSetProperty(ClipMaker.enumDiagProps.DP_IMAGE_CNT_FOUND, this.m_ICA_ImageCntFound.ToString());
                    }

                    // Resets for the next window; old samples in m_ICA_Requests are overwritten
                    // rather than cleared.
                    this.m_ICA_RequestCnt = 0;

                }
            }
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestImageCntAdjust() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, _DiagString);

            }

        }
        #endregion MEMBER FUNCTIONS



        /********************************************************************
        '    t_MakeClip
        '    Thread for making clip
        '
        '    Inputs:    None
        '    Outputs:   NONE
        *********************************************************************/
        void t_MakeClip()
        {
            bool _Exit = false;
            int _WaitIndex = 0;
            // Minus one millisecond means an infinite wait, so the thread sleeps until some event
            // is set.
            TimeSpan _WaitTime = TimeSpan.FromMilliseconds(-1);


            while (_Exit == false)
            {
                // Steps run one at a time on this thread, so no two handlers overlap; a handler
                // that sets another event only schedules that step.
                _WaitIndex = WaitHandle.WaitAny(this.m_MakeClipWO, _WaitTime);
                switch (_WaitIndex)
                {
                    case ((int)enumThreadMakeClipEvents.ClipCreate):
                        this.m_ClipCreate();
                        break;

                    case ((int)enumThreadMakeClipEvents.SrcInit):
                        this.m_SrcInit();
                        break;

                    case ((int)enumThreadMakeClipEvents.DestInit):
                        this.m_DestInit();
                        break;

                    case ((int)enumThreadMakeClipEvents.DestTransfer):
                        this.m_DestTransfer();
                        break;

                    case ((int)enumThreadMakeClipEvents.DestXml):
                        this.m_DestXml();
                        break;

                    case ((int)enumThreadMakeClipEvents.ClipAbort):
                        this.m_ClipAbort();
                        break;

                    case ((int)enumThreadMakeClipEvents.DestComplete):
                        this.m_DestComplete();
                        break;


                    case ((int)enumThreadMakeClipEvents.Exit):

                        // Exit leaves the loop without running completion; Dispose does the
                        // cleanup after Join.
                        _Exit = true;
                        break;
                }

            }

        }
 

 
        #region RESET

        #region CLIP

        /// <summary>
        /// Clip metadata copied by SetImageSource, with these defaults if it never runs; m_DestInit
        /// may replace begin and end with the source's range.
        /// </summary>
        private _calnoTo.Clip.enumClipType m_ClipType = _calnoTo.Clip.enumClipType.User;
        private Int64 m_ClipBeginTime;
        private Int64 m_ClipEndTime;
        private Int64 m_ClipMarkerTime;
        private _calnoTo.ClipArchive.enumMakeClipFlags m_ClipFlags;
        private string m_ClipOriginalLocation = "";
        private string m_ClipComment = "";
        private Guid m_ClipGroupId = Guid.Empty;
        private string m_ClipGroupComment = "";
        private Guid m_ClipFolderId = Guid.Empty;

        #endregion CLIP

        /// <summary>
        /// Written to diagnostics, the create event and the clip's XML; SetImageSource sets it
        /// true.
        /// </summary>
        private bool m_ClipNew = false;

        /// <summary>
        /// Active source interface, set to the camera or clip service only after a successful
        /// connect; steps that find it null end with ErrorGeneral.
        /// </summary>
        ICommonImageSource m_CommonImageSource = null;


        /********************************************************************
        '    Clip Source
        '********************************************************************/
        ConnectServicevelvaLixera m_ImageSrcCameraService;
        ConnectServiceClip m_ImageSrcClipService = null;
        /// <summary>
        /// Starts as a one-byte array, so the completion event has an array even when no default
        /// image was read.
        /// </summary>
        byte[] m_DefaultImage = new byte[1];

        #region DEST

        /// <summary>
        /// Mask applied to the status before comparing it with Pending in Dispose and AbortClip.
        /// </summary>
        private const int m_DestStatusRunMask = 0xF1;

        private Guid m_DestId = Guid.Empty;
        private string m_DestFileName = "";
        private string m_DestPath = "";
        /// <summary>
        /// In bytes; the constructor always overwrites this default.
        /// </summary>
        private UInt64 m_DestFileSizeLimit = 1000000000;
        /// <summary>
        /// Written by the worker's steps and by m_DestCompleteError; read by Status, AbortClip and
        /// Dispose.
        /// </summary>
        private _calnoTo.Clip.enumClipStatus m_DestStatus;
        private Int64 m_DestFileSize;
        private Int32 m_DestCurrPercentComplete;
        /// <summary>
        /// Images written so far; reaching m_SrcImageCnt ends the transfer loop.
        /// </summary>
        private UInt32 m_DestCurrImage;

        /// <summary>
        /// The limit is in megabytes and the usage in bytes; m_DestDetermineSize converts between
        /// them.
        /// </summary>
        private UInt64 m_DiskSpaceLimit = 0;
        private UInt64 m_DiskSpaceUsed = 0;

        /// <summary>
        /// Destination clip, created in m_DestCreateClip and closed by m_DestClipRelease.
        /// </summary>
        ClipLocal m_DestClip = null;

        #endregion DEST

        #region SRC

        /// <summary>
        /// Defaults to Clip until SetImageSource sets the real type.
        /// </summary>
        private _calnoTo.Clip.enumClipImageSource m_SrcType = _calnoTo.Clip.enumClipImageSource.Clip;
        private Guid m_SrcId = Guid.Empty;
        private string m_SrcComputerName = "";
        /// <summary>
        /// IPAddress.None until SetImageSource; used only for a remote clip connection.
        /// </summary>
        private IPAddress m_SrcIPAddress = IPAddress.None;
        private enumWcfConnectionType m_SrcConnectionType;
        private int m_SrcNetTcpPort;
        private int m_SrcHttpPort;
        private int m_SrcSendTimeout;

        private _calnoTo.Images.enumPixelFormat m_SrcPixelType = _calnoTo.Images.enumPixelFormat.UNKNOWN;
        private int m_SrcMaxWidth;
        private int m_SrcMaxHeight;
        private uint m_SrcMaxImageSize;
        private UInt64 m_SrcDataSize;
        private uint m_SrcImageCnt;

        /// <summary>
        /// Transfer cursor: the anchor image id, the offset from it and the image count for the
        /// next ImageByOffset call.
        /// </summary>
        private Int64 m_SrcCurrImageId;
        private int m_SrcCurrOffset;
        private int m_SrcCurrNumImages;

        #endregion SRC
        /// <summary>
        /// Stopwatch ticks per second, cached by the constructor.
        /// </summary>
        private long m_nPerfFreq;
        /// <summary>
        /// Set by AbortClip on the caller's thread and read by the worker's steps; nothing in this
        /// class clears it, so an aborted maker does not resume.
        /// </summary>
        private bool m_bAbort;

        #endregion RESET

    }
}
