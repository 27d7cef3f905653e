/*
 * Uploads a clip read from a local file to a remote clip archive over a WCF connection, running
 * every step on one background thread. The owner calls SetSource and SetDestination, then
 * CreateClip and Upload, each of which only stores settings or sets an AutoResetEvent;
 * t_ClipUpload waits on those events and runs the matching step. Creation opens the source and
 * creates the remote clip, each transfer step sends one batch of images and signals the next, then
 * the clip's properties are written and completion is reported to the service and to
 * OnClipUploadCompleteHandler subscribers. m_DestStatus is shared between caller threads and the
 * worker and decides which steps still act, and the batch size is tuned from timed writes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using _calnoTo;
using WcfConnectionLib.ConnectService;
using ClipLocalApi;
using ManagedVariant;
using BraviVik;

namespace WcfServiceClipArchive
{
    class ClipUpload : IDisposable
    {
        // Diagnostic properties
        enum enumDiagProps
        {
            /// <summary>
            /// Each value is the index handed to SetObjectProperty, so it must match the position
            /// at which m_DiagCreateProperties adds that property; adding or moving a value here
            /// needs the matching change there.
            /// </summary>
            DP_CTR                      = 0,
            DP_SRC_CLIP_ID              = 1,
            DP_SRC_CLIP_FILE_NAME       = 2,
            DP_SRC_CLIP_PIXEL_TYPE      = 3,
            DP_SRC_CLIP_MAX_WIDTH       = 4,
            DP_SRC_CLIP_MAX_HEIGHT      = 5,
            DP_SRC_CLIP_MAX_IMAGE_SIZE  = 6,
            DP_SRC_CLIP_TYPE            = 7,
            DP_SRC_CLIP_MARKER_TIME     = 8,
            DP_SRC_CLIP_ORIGINAL_LOCATION = 9,
            DP_SRC_CLIP_COMMENT         = 10,
            DP_SRC_CLIP_GROUP_COMMENT   = 11,
            DP_SRC_CLIP_MAX_IMAGE_INDEX = 12,
            DP_SRC_CLIP_DATA_SIZE       = 13,
            DP_SRC_CLIP_DATA_IMAGE_CNT  = 14,
            DP_SRC_CLIP_CURR_OFFSET     = 15,
            DP_SRC_CLIP_CURR_IMAGE_ID   = 16,
            DP_SRC_CLIP_CURR_NUM_IMAGES = 17,
            DP_DEST_ID                  = 18,
            DP_DEST_COMPUTER_NAME       = 19,
            DP_DEST_IP_ADDRESS          = 20, 
            DP_DEST_CONN_TYPE           = 21,
            DP_DEST_NETTCP_PORT         = 22,
            DP_DEST_HTTP_PORT           = 23,
            DP_DEST_SEND_TIMEOUT        = 24,
            DP_DEST_CLIP_ARCHIVE_ID     = 25,
            DP_DEST_CLIP_PATH           = 26,
            DP_DEST_CLIP_NAME           = 27,
            DP_DEST_CLIP_GROUP_ID       = 28,
            DP_DEST_CLIP_FOLDER_ID      = 29,
            DP_DEST_CLIP_NEW            = 30,
            DP_DEST_STATUS              = 31,
            DP_DEST_CURR_IMAGE_CNT      = 32,
            DP_DEST_CURR_PERCENT_COMPLETE = 33,
            DP_DEST_FILE_SIZE           = 34,
            DP_IMAGE_CNT_FOUND          = 35,
            DP_IMAGE_CNT_REQUEST        = 36,
            DP_IMAGE_CNT_DATA_RATE      = 37,

            /// <summary>
            /// Count of the properties above (38), not itself a property index.
            /// </summary>
            DP_NUM_PROPS                = 38,

        }	// enum enumDiagProps

        // 0 = Exit, 1 = DestComplete, 2 = ClipAbort, 3 = ClipCreate, 4 = DestTransfer, 5 = DestXml
        private enum enumThreadClipUploadEvents
        {
            /// <summary>
            /// Values are indexes into m_ClipUploadWO, and WaitHandle.WaitAny reports the lowest
            /// signalled index, so this order is the worker's priority: Exit first, then
            /// DestComplete, ClipAbort, ClipCreate, DestTransfer and DestXml.
            /// </summary>
            Exit,
            DestComplete,
            ClipAbort,
            /// <summary>
            /// Sorting ahead of DestTransfer means that when CreateClip and Upload are both called
            /// before the worker wakes, the clip is created before the first batch is sent.
            /// </summary>
            ClipCreate,
            DestTransfer,
            DestXml,
            /// <summary>
            /// Not an event: it sizes the handle array to six entries.
            /// </summary>
            NumEvents
        }	// private enum enumThreadClipUploadEvents

        /// <summary>
        /// Used with QueryPerformanceFrequency to time each WriteImages call for batch-size tuning.
        /// </summary>
        // kernel32 timers are absent on Mono: the same counter through Stopwatch.
        protected static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }
        /// <summary>
        /// Gives counter ticks per second; stored in m_nPerfFreq and used to turn tick differences
        /// into milliseconds.
        /// </summary>
        protected static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }
        /// <summary>
        /// COM entry point used only by m_DiagCreateSvcs to get the diagnostics class factory; it
        /// returns an HRESULT and the interface pointer through ppv, and the caller judges success
        /// by a non-zero pointer.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(
            ref System.Guid rclsid,			// REFCLSID
            uint dwClsContext,				// dword
            IntPtr pServerInfo,				// void *
            ref System.Guid riid,			// REFIID
            out IntPtr ppv					// void * *
            );			// extern DLLIMPORT HRESULT CoGetClassObject();


        // This event can be subscribed by any client that wishes
        // to be notified when the clip upload
        // is complete.
        ClipUploadCompleteEventHandler m_OnClipUploadComplete;
        /// <summary>
        /// Raised from m_DestComplete on a thread of its own, with EventArgsClipUploadComplete
        /// carrying this upload's m_DestId.
        /// </summary>
        public event ClipUploadCompleteEventHandler OnClipUploadCompleteHandler
        {
            // Synchronized locks on this instance, so handlers added or removed from several
            // threads at once are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_OnClipUploadComplete += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnClipUploadComplete -= value;
            }
        }   // public event ClipUploadCompleteEventHandler OnClipUploadCompleteHandler

        /// <summary>
        /// Stopwatch.Frequency is positive, so once the constructor has run the division in
        /// m_DestImageCntAdjust is never by zero.
        /// </summary>
        long m_nPerfFreq = 0;
        // Source Properties
        Guid m_SrcId = Guid.Empty;
        string m_SrcFileName = string.Empty;
        Clip.enumClipType m_SrcType = Clip.enumClipType.User;
        long m_SrcMarkerTime = 0;
        string m_SrcOriginalLocation = string.Empty;
        string m_SrcComment = string.Empty;
        string m_SrcGroupComment = string.Empty;
        int m_SrcMaxWidth = 0;
        int m_SrcMaxHeight = 0;
        uint m_SrcMaxImageSize = 0;
        Images.enumPixelFormat m_SrcPixelType = Images.enumPixelFormat.UNKNOWN;
        /// <summary>
        /// Highest image id in the source; m_SrcInit asks the clip for the buffer size of ids 0
        /// through this value.
        /// </summary>
        long m_SrcMaxImageIndex = 0;
        ulong m_SrcDataSize = 0;
        /// <summary>
        /// Total images to send; m_DestTransfer ends the image phase once m_DestCurrImageCnt
        /// reaches it.
        /// </summary>
        uint m_SrcDataImageCnt = 0;
        /// <summary>
        /// Read cursor: the id of the last image sent, then the offset from it and the number of
        /// images to read next.
        /// </summary>
        long m_SrcCurrImageId = 0;
        int m_SrcCurrOffset = 0;
        int m_SrcCurrNumImages = 0;
        // Destination Properties
        Guid m_DestId = Guid.Empty;
        string m_DestComputerName = string.Empty;
        IPAddress m_DestIPAddress = IPAddress.None;
        WcfConnection.enumWcfConnectionType m_DestConnectionType = WcfConnection.enumWcfConnectionType.Auto;
        int m_DestNetTcpPort = 0;
        int m_DestHttpPort = 0;
        int m_DestSendTimeout = 0;
        Guid m_DestClipArchiveId = Guid.Empty;
        string m_DestClipPath = string.Empty;
        string m_DestClipName = string.Empty;
        Guid m_DestGroupId = Guid.Empty;
        Guid m_DestFolderId = Guid.Empty;
        bool m_DestNew = false;
        Clip.enumClipStatus m_DestStatus = Clip.enumClipStatus.Unknown;
        int m_DestCurrPercentComplete;
        long m_DestFileSize = 0;
        /// <summary>
        /// Images written so far, summed from each batch's image count.
        /// </summary>
        uint m_DestCurrImageCnt = 0;
        /// <summary>
        /// Remote clip connection, built in m_DestInit and disposed by m_DestClipRelease; null
        /// before creation and after completion.
        /// </summary>
        ConnectServiceClipCreate m_DestClip;
        /// <summary>
        /// Set by Upload and reported through IsUploading.
        /// </summary>
        bool m_bUploading = false;
        /// <summary>
        /// Written by AbortClip on the caller's thread and read by the worker before it sends a
        /// batch or writes properties.
        /// </summary>
        bool m_bAbort = false;

        /// <summary>
        /// One-byte placeholder until m_SrcInit replaces it with the image read at the marker time,
        /// which is sent with the create request.
        /// </summary>
        byte[] m_DefaultImage = new byte[1];
        ClipLocal m_SrcClip = null;

        // Adjust Buffer Image Count request variables
        Thread m_ClipUploadThread = null;
        /// <summary>
        /// One AutoResetEvent per enumThreadClipUploadEvents value, set from caller threads and
        /// from the worker's own steps, and waited on only by the worker.
        /// </summary>
        AutoResetEvent[] m_ClipUploadWO = null;
        /// <summary>
        /// Number of timed writes gathered before the batch size is judged; m_ICA_Requests has this
        /// many rows.
        /// </summary>
        int m_ICA_RequestLimit = 15;
        int m_ICA_RequestCnt = 0;
        /// <summary>
        /// Per-write samples: the m_ICA_Requests_DeltaMSec column holds milliseconds and the
        /// m_ICA_Requests_DataSizeBytes column holds bytes.
        /// </summary>
        int[, ] m_ICA_Requests = new int[15, 2];
        /// <summary>
        /// This and the next field are column indexes (0 and 1) into m_ICA_Requests, not amounts.
        /// </summary>
        int m_ICA_Requests_DeltaMSec = 0;
		int m_ICA_Requests_DataSizeBytes = 1;
        /// <summary>
        /// Starts at 1 and rises by one while each larger batch gives a faster data rate, up to
        /// m_ICA_ImageCntLimit.
        /// </summary>
        int m_ICA_ImageCntRequest = 1;		// image count in request
        /// <summary>
        /// Batch size with the best rate so far; 0 means none yet, and row 0 of m_ICA_Table stays
        /// empty so its rate reads as 0.
        /// </summary>
        int m_ICA_ImageCntPass = 0;
        int m_ICA_ImageCntLimit = 4;
        /// <summary>
        /// Once true the batch size stays fixed, though totals keep accumulating in m_ICA_Table.
        /// </summary>
        bool m_ICA_ImageCntFound = false;
        /// <summary>
        /// Rows are indexed by batch size and hold running totals of bytes and milliseconds for
        /// that size; only rows 0 to m_ICA_ImageCntLimit are touched.
        /// </summary>
        int[, ] m_ICA_Table = new int[20, 2];
        /// <summary>
        /// Column indexes into m_ICA_Table: 0 for bytes, 1 for milliseconds.
        /// </summary>
        int m_ICA_Table_DataSize = 0;
        int m_ICA_Table_DeltaMSec = 1;

        // Diagnostic variables
        bool m_DiagEnabled = false;
        /// <summary>
        /// Parent id under which the diagnostics object is created.
        /// </summary>
        double m_DiagParentId = 0.0;
        double m_DiagId;
        /// <summary>
        /// Fires every second to push the rising m_DiagCtr into the DP_CTR property.
        /// </summary>
        System.Timers.Timer m_DiagTimer;
        DiagCollectionFactory m_DiagFactory = null;
        VelviVoDiagObject m_DiagObject = null;
        int m_DiagCtr = 0;

        // CONSTRUCTORS
        internal ClipUpload(bool _DiagEnabled, double _DiagParentId)
        {
            try
            {
                // Reterive the system frequency
                QueryPerformanceFrequency(out m_nPerfFreq);
                // Initialize the diagnostics
                m_DiagEnabled = _DiagEnabled;
                m_DiagParentId = _DiagParentId;
                // A new id per instance: it names the diagnostics object, becomes the destination
                // clip name in SetDestination, identifies the connection in m_DestInit and is
                // carried by the completion event. It is set before m_DiagCreateSvcs so the Dest
                // Id property starts with it.
                m_DestId = Guid.NewGuid();
                // Diagnostics come up before the worker thread so an error while starting the
                // thread can still be reported through m_DiagSendMsg.
                m_DiagCreateSvcs("Clip Upload " + m_DestId.ToString());
                // Create the upload thread and its events.
                m_ClipUploadCreate();
            }   // try
            catch (Exception)
            {
            }   // catch (Exception)

        }	// internal ClipUpload ()
        /// <summary>
        /// Only a clip in Pending or Creating can be aborted. m_bAbort is set before the event so a
        /// transfer or property step that starts afterwards skips its work, and ClipAbort outranks
        /// DestTransfer and DestXml in WaitAny, so the worker handles the abort before another
        /// batch. Any other status is logged as an error and nothing changes.
        /// </summary>
        internal void AbortClip()
        {
            if ((m_DestStatus == Clip.enumClipStatus.Pending) ||
                (m_DestStatus == Clip.enumClipStatus.Creating))
            {
                m_bAbort = true;
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.ClipAbort].Set();
            }   // if (m_DestStatus == Clip.enumClipStatus.Pending)
            else
            {
                string DiagString = string.Format("AbortClip() can't abort clip status = {0}", m_DestStatus.ToString());
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // else

        }	// internal void AbortClip ()
        /// <summary>
        /// Stops the worker first so no step runs during teardown, then an upload still Pending is
        /// marked Abort and, if the connection is up, reported to the service before destination,
        /// source and diagnostics are released. Exceptions are caught and not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Sets Exit and joins the worker; Exit has the lowest index, so it wins over any
                // other event already signalled.
                this.m_ClipUploadRelease();

                // Checked after the worker has stopped, so m_DestStatus no longer changes
                // underneath this test.
                if (m_DestStatus == Clip.enumClipStatus.Pending)
                {
                        // Update status
                        m_DestStatus = Clip.enumClipStatus.Abort;
                // Send complete to ClipArchiveService.
                        if (m_DestClip.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                                m_DestClip.Complete((int)m_DestStatus);
                }   // if (m_DestStatus == Clip.enumClipStatus.Pending)

                this.m_DestClipRelease();
                this.m_SrcRelease();
                this.m_DiagRelease();
            }   // try
            catch (Exception)
            {
            }   // catch (Exception)

        }	// public void Dispose ()

        /// <summary>
        /// Runs on a timer thread once a second; the rising counter shows the object is alive.
        /// </summary>
        void m_OnDiagTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
        }	// m_OnDiagTimerElapsed ()
        /// <summary>
        /// Called by the destination connection on status changes once m_DestInit has subscribed.
        /// Any status other than Connected ends the upload with ErrorGeneral through
        /// m_DestCompleteError, which does nothing once the clip has left Pending and Creating, so
        /// late status events after completion change nothing.
        /// </summary>
        void m_OnConnectionStatusHandler(Object Sender, EventArgsConnectionStatus _Event)
        {
            try
            {
                // We are here only when another side closes the connection (Service crash or ungraceful exit)
                if (_Event.WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    string DiagString = string.Format("m_OnConnectionStatusHandler() ConnectionStatus = {0}", _Event.WcfConnectionStatus.ToString());
                    // Destination has thrown an exception.
                    this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                }   // if (_Event.WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
            }   // try
            catch (Exception)
            {
            }   // catch (Exception)

        }   // m_OnConnectionStatusHandler (Object Sender, EventArgsConnectionStatus _Event)
        // This method is where we notify anyone interested that the we are done.
        internal void e_ClipUploadComplete(Object _Param)
        {
            // Takes an object so it can serve as a ParameterizedThreadStart; m_DestComplete passes
            // an EventArgsClipUploadComplete, and the cast relies on that.
            if (m_OnClipUploadComplete != null)
                m_OnClipUploadComplete(this, (EventArgsClipUploadComplete)_Param);
        }   // internal void e_ClipUploadComplete (Object _Param)

        public Guid SrcId
        {
            get { return m_SrcId; }
        }   // public Guid SrcId
        public Guid DestId
        {
            get { return m_DestId; }
        }   // public Guid DestId
        public bool IsUploading
        {
            get { return m_bUploading; }
        }   // public bool IsUploading
        /// <summary>
        /// Read from caller threads while the worker changes it.
        /// </summary>
        public Clip.enumClipStatus Status
        {
            get { return m_DestStatus; }
        }   // public Clip.enumClipStatus Status

        // Public Methods
        public void SetSource(Guid _SrcId, string _SrcFullFileName)
        {
            // Only stores the id and path and updates diagnostics; the file is opened later by
            // m_SrcInit on the worker, which splits this full path into file name and directory.
            try
            {
                // Set the source for Clip Upload.
                m_SrcId = _SrcId;
                m_SrcFileName = _SrcFullFileName;

                m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_ID, m_SrcId.ToString());
                m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_FILE_NAME, m_SrcFileName);
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("SetImageSource() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // public void SetSource (Guid _SrcId, string _SrcFullFileName)
        /// <summary>
        /// Copies connection and placement settings from the request; nothing connects until
        /// m_DestInit runs on the worker after CreateClip.
        /// </summary>
        public ReturnCodes.enumRetCodes SetDestination(_calnoTo.ClipArchive.CMND_CLIP_ARCHIVE_REQ_ClipUpload _CmndReq)
        {
            ReturnCodes.enumRetCodes _RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                m_DestComputerName = _CmndReq.DestComputer;
                m_DestIPAddress = _CmndReq.DestIPAddress;
                m_DestConnectionType = _CmndReq.DestConnectionType;
                m_DestNetTcpPort = _CmndReq.DestNetTcpPort;
                m_DestHttpPort = _CmndReq.DestHttpPort;
                m_DestSendTimeout = _CmndReq.DestSendTimeout;
                m_DestClipArchiveId = _CmndReq.DestClipArchiveId;
                m_DestClipPath = _CmndReq.DestClipPath;
                // The clip is named after this upload's own id rather than the source file, and is
                // always flagged new.
                m_DestClipName = m_DestId.ToString();
                // Only new clips are supported.
                m_DestNew = true;
                m_DestGroupId = _CmndReq.DestGroupId;
                m_DestFolderId = _CmndReq.DestFolderId;

                m_DiagSetProperty(enumDiagProps.DP_DEST_COMPUTER_NAME, m_DestComputerName);
                m_DiagSetProperty(enumDiagProps.DP_DEST_IP_ADDRESS, m_DestIPAddress.ToString());
                m_DiagSetProperty(enumDiagProps.DP_DEST_CONN_TYPE, m_DestConnectionType.ToString());
                m_DiagSetProperty(enumDiagProps.DP_DEST_NETTCP_PORT, m_DestNetTcpPort);
                m_DiagSetProperty(enumDiagProps.DP_DEST_HTTP_PORT, m_DestHttpPort);
                m_DiagSetProperty(enumDiagProps.DP_DEST_SEND_TIMEOUT, m_DestSendTimeout);
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_ARCHIVE_ID, m_DestClipArchiveId.ToString());
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_PATH, m_DestClipPath);
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_NAME, m_DestClipName);
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_GROUP_ID, m_DestGroupId);
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_FOLDER_ID, m_DestFolderId);
                m_DiagSetProperty(enumDiagProps.DP_DEST_CLIP_NEW, m_DestNew.ToString());
                m_DiagSetProperty(enumDiagProps.DP_IMAGE_CNT_FOUND, m_ICA_ImageCntFound.ToString());
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("SetDestination() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

            return (_RetCode);
        }   // public ReturnCodes.enumRetCodes SetDestination (ClipArchive.CMND_CLIP_ARCHIVE_REQ_ClipUpload _CmndReq)
        /// <summary>
        /// Marks the upload Pending before signalling, which arms the Pending/Creating checks in
        /// AbortClip, Upload and m_DestCompleteError, then asks the worker to open the source and
        /// create the remote clip.
        /// </summary>
        public void CreateClip()
        {
            try
            {
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "CreateClip() called");
                m_DestStatus = Clip.enumClipStatus.Pending;
                m_DestCurrPercentComplete = 0;
                m_DiagSetProperty(enumDiagProps.DP_DEST_STATUS, m_DestStatus.ToString());
                m_DiagSetProperty(enumDiagProps.DP_DEST_CURR_PERCENT_COMPLETE, m_DestCurrPercentComplete);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.ClipCreate].Set();
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("CreateClip() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // public void CreateClip ()
        /// <summary>
        /// Starts the image transfer by signalling DestTransfer, only while the clip is Pending or
        /// Creating; each successful batch then signals the next one itself. Called before
        /// CreateClip, it only sets m_bUploading.
        /// </summary>
        public void Upload()
        {
            try
            {
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "UploadClip() called");
                m_bUploading = true;
                if (((m_DestStatus == Clip.enumClipStatus.Pending) ||
                    (m_DestStatus == Clip.enumClipStatus.Creating)))
                    m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestTransfer].Set();
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("UploadClip() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)
        }   // public void Upload ()

        //Private methods
        private void m_ClipUploadCreate()
        {
            // Creates every event unsignalled before the thread starts, because WaitAny needs a
            // handle in each slot. The worker runs at below-normal priority.
            try
            {
                m_ClipUploadWO = new AutoResetEvent[(int)enumThreadClipUploadEvents.NumEvents];
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.Exit] = new AutoResetEvent(false);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.ClipCreate] = new AutoResetEvent(false);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestTransfer] = new AutoResetEvent(false);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestXml] = new AutoResetEvent(false);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestComplete] = new AutoResetEvent(false);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.ClipAbort] = new AutoResetEvent(false);

                m_ClipUploadThread = new Thread(t_ClipUpload);
                m_ClipUploadThread.Priority = ThreadPriority.BelowNormal;
                m_ClipUploadThread.Start();
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_ClipUploadCreate() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // private void m_ClipUploadCreate ()
        /// <summary>
        /// Signals Exit and blocks until the worker leaves its loop; a thread that was never
        /// created or has already ended is skipped.
        /// </summary>
        private void m_ClipUploadRelease()
        {
            if (m_ClipUploadThread != null)
            {
                if (m_ClipUploadThread.IsAlive)
                {
                    m_ClipUploadWO[(int)enumThreadClipUploadEvents.Exit].Set();
                    // Join has no timeout, so this waits until the current step, such as a slow
                    // WriteImages, returns.
                    m_ClipUploadThread.Join();
                }   // if (m_ClipUploadThread.IsAlive)
            }   // if (m_ClipUploadThread != null)

        }   // private void m_ClipUploadRelease ()

        /// <summary>
        /// Runs on the worker for the ClipCreate event. A source failure skips m_DestInit; the
        /// return code goes no further, and where a failing step calls m_DestCompleteError, that
        /// ends the upload.
        /// </summary>
        void m_ClipCreate()
        {
            ReturnCodes.enumRetCodes _RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                // Initialize source clip.
                // This has to be performed first because source clip must be
                // opened before destination clip can be created. 
                _RetCode = this.m_SrcInit();

                if (_RetCode == ReturnCodes.enumRetCodes.Success)
                {
                    // Initialize destination clip.
                    _RetCode = this.m_DestInit();
                }   // if (_RetCode == ReturnCodes.enumRetCodes.Success)
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_ClipCreate() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // void m_ClipCreate ()
        /// <summary>
        /// Opens the source clip, copies its properties into the m_Src fields, fetches the default
        /// image and asks the clip for the total byte size and image count of ids 0 to
        /// m_SrcMaxImageIndex. The code is kept as an int because the clip methods report through a
        /// ref int.
        /// </summary>
        ReturnCodes.enumRetCodes m_SrcInit()
        {
            int _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "m_SrcInit() called");
                // Open source clip.
                m_SrcClip = new ClipLocal();
                // CLIP_Open takes the file name and the directory separately, split from the full
                // path stored by SetSource.
                Clip.CLIP_Open _Open = new Clip.CLIP_Open(Path.GetFileName(m_SrcFileName),
                                                           Path.GetDirectoryName(m_SrcFileName),
                                                           Clip.enumClipFlags.OpenExisting);

                _RetCode = (int)m_SrcClip.Open(_Open);

                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    m_SrcType = m_SrcClip.Type;
                    m_SrcMarkerTime = m_SrcClip.MarkerTime;
                    m_SrcOriginalLocation = m_SrcClip.OriginalLocation;
                    m_SrcComment = m_SrcClip.Comment;
                    m_SrcGroupComment = m_SrcClip.GroupComment;
                    m_SrcMaxImageIndex = m_SrcClip.MaxImageIndex;
                    m_SrcPixelType = m_SrcClip.PixelType;
                    m_SrcMaxWidth = m_SrcClip.MaxWidth;
                    m_SrcMaxHeight = m_SrcClip.MaxHeight;
                    m_SrcMaxImageSize = m_SrcClip.MaxImageSize;
                    // Needs m_SrcClip open and m_SrcMarkerTime set, both done just above.
                    m_DefaultImage = this.m_DefaultImageGet();

                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_TYPE, m_SrcType.ToString());
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_MARKER_TIME, m_SrcMarkerTime);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_ORIGINAL_LOCATION, m_SrcOriginalLocation);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_COMMENT, m_SrcComment);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_MAX_IMAGE_INDEX, m_SrcMaxImageIndex);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_PIXEL_TYPE, m_SrcPixelType.ToString());
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_MAX_WIDTH, m_SrcMaxWidth);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_MAX_HEIGHT, m_SrcMaxHeight);
                    m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_MAX_IMAGE_SIZE, m_SrcMaxImageSize);

                    // These totals go into the create request and bound the transfer loop.
                    m_SrcClip.GetBufferSizeById(0, m_SrcMaxImageIndex, out m_SrcDataSize, out m_SrcDataImageCnt, ref _RetCode);

                    if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        // Resetting the cursor makes the first read start at image 0 with a single
                        // image.
                        m_SrcCurrImageId = 0;
                        m_SrcCurrOffset = 0;
                        m_SrcCurrNumImages = 1;	// start at 1 adjust when downloading images.

                        m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_DATA_SIZE, m_SrcDataSize);
                        m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_DATA_IMAGE_CNT, m_SrcDataImageCnt);
                    }   // if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                }   // if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                else
                {
                    string DiagString = string.Format("m_SrcInit() m_SrcClip.Open() _RetCode = {0}", _RetCode.ToString());
                    // Destination has thrown an exception.
                    this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                }   // else
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_SrcInit() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

            return ((ReturnCodes.enumRetCodes)_RetCode);
        }   // ReturnCodes.enumRetCodes m_SrcInit ()
        /// <summary>
        /// Closes the source and clears the field; m_DestTransfer treats a null m_SrcClip as
        /// nothing left to send.
        /// </summary>
        void m_SrcRelease()
        {
            try
            {
                // Source
                if (m_SrcClip != null)
                {
                    m_SrcClip.Close();
                    m_SrcClip = null;
                }   // if (m_SrcClip != null)
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_SrcRelease() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // void m_SrcRelease ()

        /// <summary>
        /// Connects to the destination and asks the archive to create a clip sized from the source
        /// totals, passing the default image. It depends on m_SrcInit having run, since every size
        /// and property comes from the source. A failed connect or create ends the upload through
        /// m_DestCompleteError.
        /// </summary>
        ReturnCodes.enumRetCodes m_DestInit()
        {
            ReturnCodes.enumRetCodes _RetCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "m_DestInit() called");

                m_DestClip = new ConnectServiceClipCreate(m_DestComputerName, m_DestIPAddress, m_DestNetTcpPort, m_DestHttpPort, m_DestConnectionType, m_DestSendTimeout, m_DestId);
                m_DestClip.SendConnectionStatus = true;
                // Connect returns the resulting status; anything but Connected is treated as
                // failure.
                if (m_DestClip.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    // The status handler is attached only after a successful Connect, so a failed
                    // connect is reported by the else branch below, not through the handler.
                    m_DestClip.OnConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                    // Create clip
                    Clip.CLIP_UploadCreate _UploadCreate = new Clip.CLIP_UploadCreate(m_DestClipName,
                                                        m_DestClipPath,
                                                        Clip.enumClipFlags.None,
                                                        m_SrcDataImageCnt,
                                                        m_SrcDataSize,
                                                        m_SrcPixelType,
                                                        m_SrcMaxWidth,
                                                        m_SrcMaxHeight,
                                                        m_SrcMaxImageSize,
                                                        m_SrcType,
                                                        m_SrcMarkerTime,
                                                        m_SrcOriginalLocation,
                                                        m_SrcComment,
                                                        m_DestGroupId,
                                                        m_SrcGroupComment,
                                                        m_DestFolderId,
                                                        m_DestNew,
                                                        m_DefaultImage);

                    // The archive id selects the target archive; the create parameters travel as
                    // one serialized byte array.
                    _RetCode = (ReturnCodes.enumRetCodes)m_DestClip.Create(m_DestClipArchiveId, _UploadCreate.ToByteArray ());

                    if (_RetCode != ReturnCodes.enumRetCodes.Success)
                    {
                        string DiagString = string.Format("m_DestInit() m_DestClip.Create() FAILED RetCode = {0}", _RetCode.ToString());
                        // Destination has thrown an exception.
                        this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                    }   // if (_RetCode != ReturnCodes.enumRetCodes.Success)
                }   // if (m_DestClip.Connect () == WcfConnection.enumWcfConnectionStatus.Connected)
                else
                {
                    string DiagString = string.Format("m_DestInit() m_DestClip.Connect() FAILED");
                    // Destination has thrown an exception.
                    this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                }   // else
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestInit() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

            return (_RetCode);
        }   // private ReturnCodes.enumRetCodes m_DestInit ()
        /// <summary>
        /// Disconnects, disposes and clears the connection so later null checks skip it; called
        /// from both m_DestComplete and Dispose.
        /// </summary>
        void m_DestClipRelease()
        {
            try
            {
                // Destination
                if (m_DestClip != null)
                {
                    m_DestClip.Disconnect();
                    m_DestClip.Dispose();
                    m_DestClip = null;
                }   // if (m_DestClip != null)
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestClipRelease() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // private void m_DestClipRelease ()
        /// <summary>
        /// Runs once per DestTransfer event and sends one batch: reads m_SrcCurrNumImages images
        /// relative to m_SrcCurrImageId, writes the raw buffer, times the write for batch tuning,
        /// then signals DestXml when every image is sent or DestTransfer for the next batch. A read
        /// or write failure, or an exception, ends the upload with ErrorGeneral.
        /// </summary>
        void m_DestTransfer()
        {
            int _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            Images.MultiBufferImage2020 _MultiBufferImage = null;
            Images.BufferImage2020 _BufferImage = null;

            try
            {
                // A stale DestTransfer after abort or completion does nothing here, since abort
                // sets m_bAbort and completion releases the source.
                if (!m_bAbort && m_SrcClip != null)
                {
                    byte[] _ImageBuffer = m_SrcClip.ReadImageByOffset(m_SrcCurrOffset,
                                                                        m_SrcCurrNumImages,
                                                                        m_SrcCurrImageId,
                                                                        ref _RetCode);
                    if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        // The buffer is parsed only for the image count and the last image id; the
                        // raw bytes are what gets written.
                        _MultiBufferImage = new Images.MultiBufferImage2020(_ImageBuffer);
                        int _NumImages = _MultiBufferImage.BufferImage2020s.Count();
                        // The last image of the batch becomes the anchor for the next read.
                        _BufferImage = _MultiBufferImage.BufferImage2020s[_NumImages - 1];
                        m_SrcCurrImageId = _BufferImage.ImageId;

                        m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_CURR_OFFSET, m_SrcCurrOffset);
                        m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_CURR_IMAGE_ID, m_SrcCurrImageId);
                        m_DiagSetProperty(enumDiagProps.DP_SRC_CLIP_CURR_NUM_IMAGES, m_SrcCurrNumImages);

                        // Only the WriteImages call is timed, so the rate reflects the send and
                        // not the local read.
                        long _StartRequestCount;
                        QueryPerformanceCounter(out _StartRequestCount);

                        _RetCode = m_DestClip.WriteImages(_ImageBuffer);

                        long _StopRequestCount;
                        QueryPerformanceCounter(out _StopRequestCount);

                        if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                        {
                            // The sample size is the whole buffer in bytes, not the image count.
                            this.m_DestImageCntAdjust(_StartRequestCount, _StopRequestCount, _ImageBuffer.Count());
                            m_DestCurrImageCnt += (uint)_MultiBufferImage.BufferImage2020s.Count();
                            this.m_DiagSetProperty(enumDiagProps.DP_DEST_CURR_IMAGE_CNT, m_DestCurrImageCnt);

                            // Uses >= so a count that overshoots the total still ends the image
                            // phase.
                            if (m_DestCurrImageCnt >= m_SrcDataImageCnt)
                            {
                                // The images are done; the clip is still being built until
                                // its properties are written, so a failure there completes it.
                                m_DestStatus = Clip.enumClipStatus.Creating;
                                m_DestCurrPercentComplete = 100;
                                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestXml].Set();
                            }   // if (m_DestCurrImageCnt >= m_SrcDataImageCnt)
                            else
                            {
                                // Read the next block of images after the current image.
                                m_SrcCurrOffset = 1;
                                // make sure we retrieve only remaining images
                                uint _RemainingImages = m_SrcDataImageCnt - m_DestCurrImageCnt;
                                // The unsigned subtraction cannot wrap because this branch runs
                                // only while m_DestCurrImageCnt is below m_SrcDataImageCnt.
                                // Example: 200 images, 190 sent and a batch size of 4 leave 10 and
                                // read 4; at 198 sent they leave 2 and read 2.
                                m_SrcCurrNumImages = (int)((_RemainingImages > m_ICA_ImageCntRequest) ? (uint)m_ICA_ImageCntRequest : _RemainingImages);
                                // update percent complete
                                int _NewPercentComplete = (int)(((double)m_DestCurrImageCnt / (double)m_SrcDataImageCnt) * 100.0);
                                // Truncated percentage: 37 of 200 images gives 18.5, stored as 18;
                                // it reaches diagnostics only in m_DestComplete.
                                if (_NewPercentComplete != m_DestCurrPercentComplete)
                                {
                                    m_DestCurrPercentComplete = _NewPercentComplete;
                                }   // if (_NewPercentComplete != m_DestCurrPercentComplete)

                                // Re-signalling instead of looping lets the worker take Exit,
                                // DestComplete or ClipAbort, which have lower indexes, between
                                // batches.
                                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestTransfer].Set();
                            }   // else
                        }   // if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                        else
                        {
                            string DiagString = string.Format("m_DestTransfer()m_DestClip.WriteImages() _RetCode = {0}", _RetCode.ToString());

                            // Destination has thrown an exception.
                            this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                        }   // else


                    }   // if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    else
                    {
                        // The message carries the read cursor so the failed read can be located.
                        string DiagString = string.Format("m_DestTransfer() m_SrcClip.ImageByOffset() _RetCode = {0}\rm_SrcCurrOffset = {1}\rm_SrcCurrNumImages = {2}\rm_SrcCurrImageId = {3}",
                                                _RetCode.ToString(), m_SrcCurrOffset, m_SrcCurrNumImages, m_SrcCurrImageId);
                        this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                    }   // else
                }    // if (m_bAbort == false)

            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestTransfer() Exception = {0}", e.Message);
                // Destination has thrown an exception.
                this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
            }   // catch (Exception e)

        }   // private void m_DestTransfer ()
        /// <summary>
        /// Runs after the last image is written, while the status is Creating. Writes eight values
        /// under \Properties, each wrapped in a Variant and serialized, with ids and the new flag
        /// sent as strings, then marks the clip Complete at 100 percent and signals DestComplete.
        /// After an abort it does nothing, since m_ClipAbort drives completion; a failed write ends
        /// the upload with ErrorGeneral because the status is still Creating.
        /// </summary>
        void m_DestXml()
        {
            try
            {
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "m_DestXml() called");

                if (!m_bAbort)
                {
                    // Write properties to the clip.
                    if (m_DestClip != null)
                    {
                        // Type
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "Type",
                                        new Variant((int)m_SrcType).ToByteArray());

                        // OriginalLocation
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "Location",
                                        new Variant(m_SrcOriginalLocation).ToByteArray());

                        // MarkerTime
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "TimeStamp",
                                        new Variant(m_SrcMarkerTime).ToByteArray());

                        // Comment
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "Comment",
                                        new Variant(m_SrcComment).ToByteArray());

                        // GroupId
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "GroupId",
                                        new Variant(m_DestGroupId.ToString()).ToByteArray());

                        // GroupComment
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "GroupComment",
                                        new Variant(m_SrcGroupComment).ToByteArray());

                        // FolderId
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "FolderId",
                                        new Variant(m_DestFolderId.ToString()).ToByteArray());

                        // New
                        m_DestClip.WriteXmlValue("\\Properties",
                                        "New",
                                        new Variant(m_DestNew.ToString()).ToByteArray());
                        // Update status
                        m_DestStatus = Clip.enumClipStatus.Complete;
                        // Percent complete
                        m_DestCurrPercentComplete = 100;

                        // Send complete to the service .
                        m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestComplete].Set();
                    }   // if (m_DestClip != null)
                    else
                    {
                        string DiagString = string.Format("m_DestXml() m_DestClip = null");

                        // Destination has thrown an exception.
                        this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
                    }   // else
                }   // if (m_bAbort == false)

            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestXml() Exception = {0}", e.Message);

                // Destination has thrown an exception.
                this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);
            }   // catch (Exception e)

        }   // private void m_DestXml ()
        /// <summary>
        /// Takes one timing sample per successful write and, every m_ICA_RequestLimit (15) samples,
        /// judges the current batch size. The group's bytes and milliseconds are added to that
        /// size's row of m_ICA_Table, whose cumulative rate is computed in bytes per millisecond
        /// with integer division. While the search runs, a rate above the best size's rate keeps
        /// that size and tries one more image, up to m_ICA_ImageCntLimit; a rate that is not higher
        /// ends the search.
        /// </summary>
        void m_DestImageCntAdjust(long _StartRequestCount, long _StopRequestCount, int _RequestDataSizeBytes)
        {
            try
            {
                m_ICA_RequestCnt++;

                // Ticks to whole milliseconds, truncated: 2500 ticks at 10,000,000 ticks per
                // second give 0 ms, so very fast writes add nothing to the time total.
                int _MSec = (int)((_StopRequestCount - _StartRequestCount) * 1000 / m_nPerfFreq);
                int _RequestIndex = m_ICA_RequestCnt - 1;
                m_ICA_Requests[_RequestIndex, m_ICA_Requests_DeltaMSec] = _MSec;
                m_ICA_Requests[_RequestIndex, m_ICA_Requests_DataSizeBytes] = _RequestDataSizeBytes;

                // m_ICA_RequestCnt runs 1 to 15 and is reset to 0 after each evaluation, so
                // _RequestIndex stays within the 15 rows.
                if (m_ICA_RequestCnt == m_ICA_RequestLimit)
                {
                    string _Diag = string.Format("m_DestImageCntAdjust() RequestImageCnt = {0}", m_ICA_ImageCntRequest);

                    int _DataSize = 0;
                    int _DeltaMSec = 0;
                    for (int i = 0; i < m_ICA_RequestLimit; i++)
                    {
                        _DataSize += m_ICA_Requests[i, m_ICA_Requests_DataSizeBytes];
                        _DeltaMSec += m_ICA_Requests[i, m_ICA_Requests_DeltaMSec];

                        _Diag += string.Format("\rRequest[{0}] DeltaMSec = {1}, DataSizeBytes = {2}",
                                            i, m_ICA_Requests[i, m_ICA_Requests_DeltaMSec], m_ICA_Requests[i, m_ICA_Requests_DataSizeBytes]);
                    }   // for (int i = 0; i < m_ICA_RequestLimit; i++)

                    // Rate for this group of 15 only, used in the diagnostic text; 0 when the
                    // group's time rounded to 0.
                    int _Bytes_PerMSec = (_DeltaMSec == 0) ? 0 : (_DataSize / _DeltaMSec);
                    _Diag += string.Format("\rIter DataRate(Bytes/MSec) = {0}, DataSize(Bytes) = {1}, Delta(MSec) = {2}", _Bytes_PerMSec, _DataSize, _DeltaMSec);

                    // Totals accumulate per batch size across groups, even after the search has
                    // ended.
                    m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DataSize] += _DataSize;
                    m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DeltaMSec] += _DeltaMSec;
                    int _Iter_DeltaMSec = m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DeltaMSec];
                    int _Iter_Bytes_PerMSec = (_Iter_DeltaMSec == 0) ? 0 : (m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DataSize] / _Iter_DeltaMSec);

                    this.m_DiagSetProperty(enumDiagProps.DP_IMAGE_CNT_DATA_RATE, _Iter_Bytes_PerMSec);

                    // Example: at size 1, 300000 bytes in 150 ms give 2000, above row 0's 0, so
                    // pass becomes 1 and size 2; at size 2, 600000 bytes in 250 ms give 2400 >
                    // 2000, so pass 2 and size 3; at size 3, 900000 bytes in 450 ms give 2000, not
                    // higher, so the search settles on 2.
                    if (m_ICA_ImageCntFound == false)
                    {
                        int _Pass_DataSize = m_ICA_Table[m_ICA_ImageCntPass, m_ICA_Table_DataSize];
                        int _Pass_DeltaMSec = m_ICA_Table[m_ICA_ImageCntPass, m_ICA_Table_DeltaMSec];
                        int _Pass_Bytes_PerMSec2 = (_Pass_DeltaMSec == 0) ? 0 : (_Pass_DataSize / _Pass_DeltaMSec);

                        // Strictly greater, so an equal rate ends the search. If the first group
                        // timed 0 ms its rate is 0, not above row 0's 0, so the size settles at 1.
                        if (_Iter_Bytes_PerMSec > _Pass_Bytes_PerMSec2)
                        {
                            m_ICA_ImageCntPass = m_ICA_ImageCntRequest;

                            // At the limit (4) no larger size is tried, so the current one is
                            // kept.
                            if (m_ICA_ImageCntRequest == m_ICA_ImageCntLimit)
                                m_ICA_ImageCntFound = true;
                            else
                                m_ICA_ImageCntRequest++;

                            _Diag += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (GREATER) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}\rImageCntLimit = {4}", _Iter_Bytes_PerMSec,
                                                    _Pass_Bytes_PerMSec2, m_ICA_ImageCntFound, m_ICA_ImageCntRequest, m_ICA_ImageCntLimit);

                        }   // if (_Iter_Bytes_PerMSec > _Pass_Bytes_PerMSec2)
                        else
                        {
                            // Iterated count does NOT have a faster rate.
                            m_ICA_ImageCntFound = true;
															// Falls back to the best size measured, and to one image
															// when no size was faster yet (a pass size of 0).
															m_ICA_ImageCntRequest = Math.Max(m_ICA_ImageCntPass, 1);
                            _Diag += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (LESS) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}", _Iter_Bytes_PerMSec,
                                                _Pass_Bytes_PerMSec2, m_ICA_ImageCntFound, m_ICA_ImageCntRequest);
                        }   // else

                        this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, _Diag);

                        if (m_ICA_ImageCntFound == true)
                        {
                            string DiagString = String.Format("m_BufferImageCntAdjust() ImageCntFound = TRUE, ImageCntRequest = {0}", m_ICA_ImageCntRequest);
                            this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, DiagString);
                        }   // if (m_ICA_ImageCntFound == true)

                        // update diagnostics
                        this.m_DiagSetProperty(enumDiagProps.DP_IMAGE_CNT_REQUEST, m_ICA_ImageCntRequest);
                        this.m_DiagSetProperty(enumDiagProps.DP_IMAGE_CNT_FOUND, m_ICA_ImageCntFound.ToString());

                    }   // if (m_ICA_ImageCntFound == false)

                    // Starts a new group of samples.
                    m_ICA_RequestCnt = 0;
                }   // if (_ICA_RequestCnt == _ICA_RequestLimit)
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestImageCntAdjust() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // private void m_DestImageCntAdjust (long _StartRequestCount, long _StopRequestCount, int _RequestDataSizeBytes)
        /// <summary>
        /// Runs on the worker for ClipAbort: marks the clip Abort at 100 percent and hands over to
        /// m_DestComplete, which reports the Abort status to the service.
        /// </summary>
        void m_ClipAbort()
        {
            try
            {
                m_DestStatus = Clip.enumClipStatus.Abort;
                m_DestCurrPercentComplete = 100;
                string DiagString = String.Format("m_ClipAbort() called clip status = {0}", m_DestStatus.ToString());
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, DiagString);
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestComplete].Set();
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_ClipAbort() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // private void m_ClipAbort ()
        /// <summary>
        /// Final step for every outcome: Complete, Abort or the error status set earlier. WaitAny
        /// has already cleared the auto-reset event; the Reset also drops a DestComplete raised
        /// after the wait returned. It then publishes status to diagnostics, tells the service the
        /// final status if still connected, releases destination and source, and raises the
        /// completion event.
        /// </summary>
        void m_DestComplete()
        {

            try
            {
                // Reset event.
                m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestComplete].Reset();
                string DiagString = String.Format("m_DestComplete() called clip status = {0}", m_DestStatus.ToString());
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, DiagString);

                m_DiagSetProperty(enumDiagProps.DP_DEST_CURR_PERCENT_COMPLETE, m_DestCurrPercentComplete);
                m_DiagSetProperty(enumDiagProps.DP_DEST_STATUS, m_DestStatus.ToString());

                // Send complete to the clip archive service.
                if (m_DestClip != null && m_DestClip.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    m_DestClip.Complete((int)m_DestStatus);

                this.m_DestClipRelease();
                this.m_SrcRelease();

                // Notify the interested client that the Clip Upload is complete and done with the object.
                Thread _EventThread = new Thread(e_ClipUploadComplete);
                // Handlers run on their own thread, apart from the worker that Dispose signals and
                // joins; the args carry m_DestId so the owner can tell uploads apart.
                _EventThread.Start(new EventArgsClipUploadComplete(m_DestId));
            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestComplete() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

        }   // private void m_DestComplete ()
        /// <summary>
        /// Central error path. Only the first error while the clip is Pending or Creating takes
        /// effect: it logs the message, stores the status and signals DestComplete. Later errors,
        /// and errors after completion or abort, are ignored without logging.
        /// </summary>
        void m_DestCompleteError(Clip.enumClipStatus _ClipStatus, string _DiagString)
        {
            try
            {
                if ((m_DestStatus == Clip.enumClipStatus.Pending) ||
                    (m_DestStatus == Clip.enumClipStatus.Creating))
                {
                    this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, _DiagString);
                    m_DestStatus = _ClipStatus;
                    m_DestCurrPercentComplete = 100;
                    m_ClipUploadWO[(int)enumThreadClipUploadEvents.DestComplete].Set();
                }   // if ((m_DestStatus == Clip.enumClipStatus.Pending) ||
            }   // try
            catch (Exception e)
            {
                _DiagString = string.Format("m_DestCompleteError() Exception = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, _DiagString);
            }   // catch (Exception e)

        }//private void m_DestCompleteError (Clip.enumClipStatus _ClipStatus, string _DiagString)
        /// <summary>
        /// Reads the image at the source marker time to send with the create request; when the
        /// first buffer image of that result reports failure, ReadImageLower supplies the image
        /// instead. A failed ReadImageByTime ends the upload with ErrorGeneral, and a null
        /// m_SrcClip returns null.
        /// </summary>
        byte[] m_DefaultImageGet()
        {
            int _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] _DefaultImage = null;
            Images.MultiBufferImage2020 _MultiBufferImage = null;
            Images.BufferImage2020 _BufferImage = null;

            try
            {
                if (m_SrcClip != null)
                {
                    _DefaultImage = m_SrcClip.ReadImageByTime(m_SrcMarkerTime, 0, ref _RetCode);

                    if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        _MultiBufferImage = new Images.MultiBufferImage2020(_DefaultImage);

                        // MarkerTime Exact Match only works on DVR Clips which are not single image clips but massive clips.
                        // If the exact match fails then default to lower image.

                        // Retrieve the first buffer image
                        if (_MultiBufferImage.BufferImage2020s.Length > 0)
                        {
                            // Get the first buffer image
                            _BufferImage = _MultiBufferImage.BufferImage2020s[0];
                            // Check if the first buffer image was retrieved.
                            if (_BufferImage.RetCode != ReturnCodes.enumRetCodes.Success)
                            {
                                _DefaultImage = m_SrcClip.ReadImageLower(ref _RetCode);
                            }   // if (_BufferImage.RetCode != ReturnCodes.enumRetCodes.Success)
                        }   // if (_MultiBufferImage.BufferImage2020s.Length > 0)

                        string DiagString = string.Format("m_DefaultImageGet() DefaultImage Size = {0}", _DefaultImage.Count());

                        this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, DiagString);
                    }   // if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    else
                    {
                        string DiagString = string.Format("m_DefaultImageGet() ReadImageByTime() RetCode = {0}, MarkerTime = {1}", _RetCode, m_SrcMarkerTime);

                        // Source has failed to return the default image.
                        this.m_DestCompleteError(Clip.enumClipStatus.ErrorGeneral, DiagString);

                    }   // else
                }   // m_SrcClip != null)

            }   // try
            catch (Exception e)
            {
                string DiagString = string.Format("m_DestDefaultImage() Exception = {0}", e.Message);

                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, DiagString);
            }   // catch (Exception e)

            return (_DefaultImage);
        }//byte[] m_DefaultImageGet ()
        /// <summary>
        /// Worker loop: waits for any event and runs the matching step, so all clip work is
        /// serialized on this thread. A step that signals another event (transfer to transfer,
        /// transfer to properties, abort or error to completion) is picked up on the next pass,
        /// lowest index first. Only Exit ends the loop.
        /// </summary>
        void t_ClipUpload()
        {
            bool bExit = false;
            int _WaitObject = 0;
            // -1 ms makes the wait infinite.
            TimeSpan _Timeout = TimeSpan.FromMilliseconds(-1);

            while (!bExit)
            {
                _WaitObject = WaitHandle.WaitAny(m_ClipUploadWO, _Timeout);

                switch (_WaitObject)
                {
                    case (int)enumThreadClipUploadEvents.ClipCreate:
                        m_ClipCreate();
                        break;
                    case (int)enumThreadClipUploadEvents.DestTransfer:
                        m_DestTransfer();
                        break;
                    case (int)enumThreadClipUploadEvents.DestXml:
                        m_DestXml();
                        break;
                    case (int)enumThreadClipUploadEvents.ClipAbort:
                        m_ClipAbort();
                        break;
                    case (int)enumThreadClipUploadEvents.DestComplete:
                        m_DestComplete();
                        break;
                    case (int)enumThreadClipUploadEvents.Exit:
                        bExit = true;
                        break;
                    default:
                        break;
                }   // switch (_WaitObject)
            }   // while (!bExit)

        }   // void t_ClipUpload ()
        /// <summary>
        /// Only when diagnostics are enabled: obtains the diagnostics class factory through
        /// CoGetClassObject, creates a diagnostics object under m_DiagParentId named DiagName,
        /// registers the properties and starts the one-second counter timer. Returns Success only
        /// when all of that worked; otherwise m_DiagObject stays null and every diagnostic call
        /// becomes a no-op.
        /// </summary>
        ReturnCodes.enumRetCodes m_DiagCreateSvcs(String DiagName)
        {
            string _Diag;
            ReturnCodes.enumRetCodes _RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                if (m_DiagEnabled)
                {
                    // Construct a VelviVoDiag object
                    System.Guid rclsid = typeof(DiagCollectionClass).GUID;
                    System.Guid riid = typeof(DiagCollectionFactory).GUID;
                    IntPtr pUnk = new IntPtr();
                    int jResult = CoGetClassObject(ref rclsid, (uint)ManagedVariant.enumCLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero, ref riid, out pUnk);

                    if (pUnk != IntPtr.Zero)
                    {
                        m_DiagFactory = (DiagCollectionFactory)(System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pUnk));
                        // The runtime wrapper from GetObjectForIUnknown holds its own reference,
                        // so the raw pointer from CoGetClassObject is released here.
                        System.Runtime.InteropServices.Marshal.Release(pUnk);

                        if (m_DiagFactory != null)
                        {
                            m_DiagFactory.DiagObjectCreate(m_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);

                            if (m_DiagObject != null)
                            {
                                this.m_DiagCreateProperties();

                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                _RetCode = ReturnCodes.enumRetCodes.Success;
                            }   // if (m_DiagObject != null)
                        }   // if (m_DiagFactory != null)
                    }   // if (pUnk != IntPtr.Zero)
                }   // if (m_DiagEnabled)
            }   // try

            catch (Exception e)
            {
                _Diag = string.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, _Diag);
            }   // catch (Exception e)

            return _RetCode;

        }   // ReturnCodes.enumRetCodes m_DiagCreateSvcs(String DiagName)
        /// <summary>
        /// Undoes m_DiagCreateSvcs: stops the timer, removes the object from the factory, shuts it
        /// down and releases both COM wrappers. Skipped when no diagnostics object was created.
        /// </summary>
        void m_DiagRelease()
        {
            if (m_DiagObject != null)
            {
                // The timer is stopped first so its handler stops touching the object being
                // released.
                m_DiagTimer.Enabled = false;
                m_DiagFactory.DiagObjectRelease(m_DiagId);
                m_DiagObject.Shutdown();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagObject);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagFactory);
                m_DiagObject = null;
                m_DiagFactory = null;
            }   // if (m_DiagObject != null)

        }   // void m_DiagRelease()
        /// <summary>
        /// Adds the 38 properties with their current values, in enumDiagProps order, because later
        /// updates address them by enum value; the index returned in _PropertyIndex is not kept.
        /// </summary>
        void m_DiagCreateProperties()
        {
            int _PropertyIndex;

            if (m_DiagObject != null)
            {
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Diag Ctr", m_DiagCtr);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Id", m_SrcId.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip File Name", m_SrcFileName);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Pixel Type", m_SrcPixelType.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Max Width", m_SrcMaxWidth);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Max Height", m_SrcMaxHeight);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Max Image Size", m_SrcMaxImageSize);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Type", m_SrcType.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Marker Time", m_SrcMarkerTime);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Location", m_SrcOriginalLocation);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Comment", m_SrcComment);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Group Comment", m_SrcGroupComment);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Max Image Index", m_SrcMaxImageIndex);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Data Size", m_SrcDataSize);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Data Image Cnt", m_SrcDataImageCnt);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Curr Offset", m_SrcCurrOffset);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Curr Image Id", m_SrcCurrImageId);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Src Clip Curr Image Cnt", m_SrcCurrNumImages);

                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Id", m_DestId.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Computer Name", m_DestComputerName);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest IP Address", m_DestIPAddress.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Connection Type", m_DestConnectionType.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest NetTcp Port", m_DestNetTcpPort);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Http Port", m_DestHttpPort);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Send Timeout", m_DestSendTimeout);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest ClipArchive Id", m_DestClipArchiveId.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Path", m_DestClipPath);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Name", m_DestClipName);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Clip Group Id", m_DestGroupId);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Clip Folder Id", m_DestFolderId);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Clip New", m_DestNew.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Status", m_DestStatus.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Curr Image ", m_DestCurrPercentComplete);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest Curr Percent Complete", m_DestCurrPercentComplete);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Dest File Size", m_DestFileSize);

                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Image Count Found", m_ICA_ImageCntFound.ToString());
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Image Count Request", m_ICA_ImageCntRequest);
                m_DiagObject.AddObjectProperty(out _PropertyIndex, "Image Count Data Rate", 0);

            }   // if (m_DiagObject != null)

        }   // void m_DiagCreateProperties()
        /// <summary>
        /// No-op when diagnostics are off; failures go to Trace instead of propagating, so callers
        /// inside catch blocks do not throw again.
        /// </summary>
        void m_DiagSetProperty(enumDiagProps _PropertyIndex, object _Propery)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty((int)_PropertyIndex, _Propery);
                }   // if (m_DiagObject != null)
            }   // try
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }   // catch (Exception e)

        }   // void m_DiagSetProperty(enumDiagProps _PropertyIndex, object _Propery)
        /// <summary>
        /// Same guard as m_DiagSetProperty: without a diagnostics object the message is dropped,
        /// and failures go only to Trace.
        /// </summary>
        void m_DiagSendMsg(Diagnostics.enumDiagMsgType MsgType, string Msg)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
                }   // if (m_DiagObject != null)
            }   // try
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }   // catch (Exception e)

        }   // void m_DiagSendMsg(Diagnostics.enumDiagMsgType MsgType, string Msg)

    }   // class ClipUpload : IDisposable
}   // namespace WcfServiceClipArchive
