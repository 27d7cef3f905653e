/*
 * Keeps one user's session for a WCF service. It holds the user's identity, an optional clip
 * archive and the cloud shares the user belongs to, and it answers numbered commands with
 * serialized reply byte arrays. Commands enter through i_Command, which dispatches to the m_CMND_
 * handlers. Creating and deleting shares touches the database, the process-wide
 * CloudViewShareManager, and other users' CloudView objects found through CloudViewManager. Two
 * background threads run beside the command path: one drains a queue of share ids to remove, and
 * the other counts down once the reference count kept by i_AddRef and i_ReleaseRef reaches zero,
 * then raises OnCloudViewWatchDogExpiredHandler. Client events go out through a notifier
 * connection opened in the constructor, diagnostics go to a COM diagnostic object when one can be
 * created, and Dispose stops both threads before releasing shares, the archive and the notifier
 * connections.
 */
using _calnoTo;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.ClipArchive;
using _calnoTo.CloudView;
using _calnoTo.CloudViewShare;
using _calnoTo.Diagnostics;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using WcfConnectionLib.ConnectService;
using WcfServiceClipArchive;

namespace WcfServiceCloudView
{
    /// <summary>
    /// Most members catch their own exceptions and log them through m_DiagSendMsg instead of
    /// throwing. Callers therefore learn of failures only from return codes, null results or the
    /// diagnostic stream.
    /// </summary>
    public class CloudView : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Indices into m_ShareRemoveWO, with NumEvents as the array length. WaitHandle.WaitAny
        /// reports the lowest signaled index, so Exit at 0 takes precedence when Exit and Start are
        /// both set.
        /// </summary>
        private enum ThreadShareRemoveEvents : int
        {
            Exit = 0,
            Start,
            NumEvents
        }

        /// <summary>
        /// Indices into m_WatchDogWO. Start arms the idle countdown, Stop disarms it, and Exit ends
        /// the thread; NumEvents sizes the array.
        /// </summary>
        private enum ThreadWatchDogEvents : int
        {
            Exit = 0,
            Start,
            Stop,
            NumEvents
        }

        /// <summary>
        /// Property indices on the diagnostic object. m_DiagSetProperty and the timer pass these
        /// values as the index, so the order here must match the order in which
        /// m_DiagCreateProperties adds the properties.
        /// </summary>
        private enum enumDiagProps : int
        {
            DP_CTR = 0,
            DP_REF_CNT,
            DP_ID,
            DP_COMPUTER_NAME,
            DP_USER_NAME,
            DP_USER_PASSWORD,
            DP_DB_CONNECTION,
            DP_USER_ID,
            DP_PATH,
            DP_CLIP_ARCHIVE_ID,
            DP_NOTIFIER_ID,
            DP_SHARES_NUM,
            NUM_DIAG_PROPS,
        }

        private Guid m_Id = Guid.Empty;
        private string m_ComputerName = string.Empty;
        private string m_UserName = string.Empty;
        private string m_UserPassword = string.Empty;
        private string m_DBConnection = string.Empty;
        /// <summary>
        /// Stays -1 until the constructor copies in the caller's id; it is also the owner id
        /// written to new share rows.
        /// </summary>
        private int m_UserId = -1;

        /// <summary>
        /// Set after the first SharesInit command so the user's share list is read from the
        /// database only once per session.
        /// </summary>
        private bool m_SharesInitialized = false;
        private string m_Path = string.Empty;
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_NotifierId = Guid.Empty;
        /// <summary>
        /// Number of current holders of this session. i_ReleaseRef arms the watchdog when the count
        /// reaches zero, and i_AddRef disarms it.
        /// </summary>
        private int m_RefCnt = 0;
        private ClipArchive m_ClipArchive = null;
        private ConnectServiceNotifierDynamic m_ServiceNotifierDynamic = null;
        private ConnectServiceNotifierPostEvent m_ConnectNotifierPostEvent = null;
        /// <summary>
        /// Shares this view has joined, keyed by share id. Share objects are shared with other
        /// users' views through CloudViewShareManager and counted with the share's own i_AddRef and
        /// i_ReleaseRef. Methods that add or remove entries take lock(m_Shares).
        /// </summary>
        private Dictionary<Guid, CloudViewShare> m_Shares = null;

        private Thread m_ShareRemoveThread = null;
        private AutoResetEvent[] m_ShareRemoveWO = null;
        /// <summary>
        /// Share ids waiting for t_ShareRemove. Both the ShareDelete command and the share-removed
        /// event handler fill it.
        /// </summary>
        private Queue<Guid> m_ShareRemoveQueue = null;

        private Thread m_WatchDogThread = null;
        private AutoResetEvent[] m_WatchDogWO = null;

        private bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Filled by DiagObjectCreate. It is then handed to the notifier and the clip archive so
        /// their diagnostics attach under this session's object.
        /// </summary>
        private double m_DiagId = 0.0f;
        private System.Timers.Timer m_DiagTimer = null;
        private BraviVik.DiagCollectionFactory m_DiagFactory = null;
        private BraviVik.VelviVoDiagObject m_DiagObject = null;
        private int m_DiagCtr = 0;
        #endregion
        /// <summary>
        /// Used only by m_DiagCreateSvcs, which fetches the diagnostic collection's class factory
        /// through COM.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid,
                uint dwClsContext,
                IntPtr pServerInfo,
                ref Guid riid,
                out IntPtr ppv);
        #region Public Constructor Code
        /// <summary>
        /// Records the session settings, starts diagnostics and both worker threads, then registers
        /// a notifier under _NotifierId. Failures are logged and not thrown, so the object always
        /// exists afterwards, possibly without a notifier connection.
        /// </summary>
        public CloudView(string _DBConnection, string _UserName, string _UserPassword, int _UserId, string _Path, Guid _NotifierId)
        {
            string MsgOutput;
            int RetCode = 1;

            try
            {
                // Created first, so that Dispose and the share handlers find a dictionary even
                // when a later step fails.
                m_Shares = new Dictionary<Guid, CloudViewShare>();
                m_Id = Guid.NewGuid();
                m_UserName = _UserName;
                m_UserPassword = _UserPassword;
                m_DBConnection = _DBConnection;
                m_UserId = _UserId;
                m_Path = _Path;
                m_NotifierId = _NotifierId;
                m_ComputerName = Environment.MachineName;
                m_DiagnosticsEnabled = true;

                string Name = string.Format("WCF Cloud View {0}", m_UserName);
                // Runs before the threads and connections are set up so their errors reach the
                // diagnostic stream. Until m_DiagObject exists, m_DiagSendMsg discards messages.
                m_DiagCreateSvcs(Name);

                m_ThreadShareRemoveCreate();
                m_ThreadWatchDogCreate();

                m_ServiceNotifierDynamic = new ConnectServiceNotifierDynamic();
                // The post-event connection opens only when Connect succeeds and Create returns
                // Success. On any other outcome m_ConnectNotifierPostEvent stays null, and
                // m_NotifierPostEvent then drops every event without error.
                if (m_ServiceNotifierDynamic.Connect() == enumWcfConnectionStatus.Connected)
                {
                    RetCode = m_ServiceNotifierDynamic.Create(m_NotifierId, true, m_DiagId);
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        m_ConnectNotifierPostEvent = new ConnectServiceNotifierPostEvent(m_NotifierId);
                        m_ConnectNotifierPostEvent.KeepConnectionAlive = true;
                        m_ConnectNotifierPostEvent.Connect();
                    }
                    else
                    {
                        MsgOutput = string.Format("CloudView() m_ServiceNotifierDynamic.Create() RetCode = {0} ", ((enumRetCodes)RetCode).ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
                    }
                }
                else
                {
                    MsgOutput = string.Format("CloudView() m_ServiceNotifierDynamic().Connect() = {0} ", m_ServiceNotifierDynamic.WcfConnectionStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
                }
            }
            catch (System.Exception ex)
            {
                MsgOutput = string.Format("m_CMND_Id() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Tears down in a fixed order. Worker threads go first, then shares, the clip archive, the
        /// event connection and the notifier, and diagnostics last so each earlier step can still
        /// log. Any exception ends the sequence early without being reported.
        /// </summary>
        public void Dispose()
        {
            try
            {
                m_DiagSendMsgEx(enumDiagMsgType.Info, "Dispose() ENTER", true);

                // Stopping the threads first keeps a queued share removal or a watchdog expiry
                // from running while the shares and connections below are released.
                m_ThreadShareRemoveRelease();
                m_ThreadWatchDogRelease();

                if (m_Shares.Count != 0)
                {
                    // Each share drops this view's notifier and one reference. The share is
                    // removed from the manager and disposed only when this was its last reference;
                    // otherwise other users' views keep using it.
                    foreach (var v in m_Shares.Values)
                    {
                        v.i_NotifierRemove(m_NotifierId);
                        if (v.i_ReleaseRef() == true)
                        {
                            CloudViewShareManager.Instance.i_ShareRelease(v.Id);
                            v.Dispose();
                        }
                    }
                    m_Shares.Clear();
                }

                if (m_ClipArchive != null)
                {
                    // The archive is taken out of ClipArchiveManager before it is disposed, so the
                    // manager no longer lists a disposed archive.
                    ClipArchiveManager.Instance.i_ClipArchiveRemove(m_ClipArchive.Id);
                    m_ClipArchive.Dispose();
                    m_ClipArchive = null;
                }

                if (m_ConnectNotifierPostEvent != null)
                {
                    m_ConnectNotifierPostEvent.Disconnect();
                    m_ConnectNotifierPostEvent.Dispose();
                    m_ConnectNotifierPostEvent = null;
                }

                if (m_ServiceNotifierDynamic != null)
                {
                    // Release is called on the dynamic notifier while it is still connected, and
                    // Disconnect and Dispose follow it.
                    m_ServiceNotifierDynamic.Release();
                    m_ServiceNotifierDynamic.Disconnect();
                    m_ServiceNotifierDynamic.Dispose();
                    m_ServiceNotifierDynamic = null;
                }

                m_DiagSendMsgEx(enumDiagMsgType.Info, "Dispose() LEAVE", true);
                // Diagnostics are released last because every step above may still send messages.
                m_DiagRelease();
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Public Properties
        public Guid Id { get { return m_Id; } }

        public int UserId { get { return m_UserId; } }

        public string UserName { get { return m_UserName; } }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Fires once a second on a thread-pool thread, because the System.Timers.Timer created in
        /// m_DiagCreateSvcs raises Elapsed there. It advances the DP_CTR property so the diagnostic
        /// object shows a moving counter while the session is alive.
        /// </summary>
        private void m_OnDiagTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
            }

        }

        /// <summary>
        /// Subscribed in m_ShareInit for every share this view joins. A share's removal event may
        /// name any of its users, so only events for this view's user name pass, compared
        /// case-insensitively. Such an event tells the client at once and then queues the local
        /// release for t_ShareRemove.
        /// </summary>
        private void m_OnCloudViewShare_ShareRemoveHandler(System.Object Sender, EventArgsCloudViewShareRemove _Event)
        {
            try
            {
                if (m_UserName.Equals(_Event.UserName, StringComparison.OrdinalIgnoreCase))
                {
                    string s1 = string.Format("m_OnCloudViewShare_ShareRemoveHandler() UserName = {0},  ShareId = {1}", _Event.UserName, _Event.ShareId.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, s1);

                    NE_CloudViewShareRemoved ne = new NE_CloudViewShareRemoved(_Event.ShareId);
                    m_NotifierPostEvent(ne.EventId, ne.ToByteArray());

                    m_ShareRemoveQueue.Enqueue(_Event.ShareId);
                    m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Start].Set();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the short-lived thread started by t_WatchDog. _Param is always the
        /// EventArgsCloudViewWatchDogExpired built there, carrying this view's user name and id.
        /// </summary>
        internal void e_WatchDogExpired(object _Param)
        {
            try
            {
                if (OnCloudViewWatchDogExpiredHandler != null)
                {
                    OnCloudViewWatchDogExpiredHandler(this, (EventArgsCloudViewWatchDogExpired)_Param);
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Adds a holder and signals Stop, so a running idle countdown is cancelled as soon as
        /// anyone takes the session again.
        /// </summary>
        internal void i_AddRef()
        {
            string MsgOutput;
            try
            {
                m_RefCnt++;
                m_WatchDogWO[(int)ThreadWatchDogEvents.Stop].Set();
                m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, m_RefCnt);
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("CloudView[{0}]::g_AddRef() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Returns true only on the call that brings the count to exactly zero, and then arms the
        /// watchdog. For example, 2 goes to 1 and returns false; 1 goes to 0, returns true and
        /// signals Start; a further call goes to -1 and returns false without signaling.
        /// </summary>
        internal bool i_ReleaseRef()
        {
            string MsgOutput;
            bool bRetCode = false;
            try
            {
                m_RefCnt--;
                if (m_RefCnt == 0)
                {
                    bRetCode = true;
                    m_WatchDogWO[(int)ThreadWatchDogEvents.Start].Set();
                }
                m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, m_RefCnt);
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("CloudView[{0}]::g_ReleaseRef() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return bRetCode;
        }

        /// <summary>
        /// Maps a command id onto its handler. _RetCode starts as Failure and each handler
        /// overwrites it. The return value is the handler's serialized reply, or null when the id
        /// is unknown, the handler throws or the handler has no payload.
        /// </summary>
        internal byte[] i_Command(int _CommandId, byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            byte[] ba = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                switch ((enumCloudViewCommands)_CommandId)
                {
                    case enumCloudViewCommands.Id:
                        ba = m_CMND_Id(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.ComputerName:
                        ba = m_CMND_ComputerName(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.ClipArchiveId:
                        ba = m_CMND_ClipArchiveId(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.NotifierId:
                        ba = m_CMND_NotifierId(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.UserId:
                        ba = m_CMND_UserId(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.ShareCreate:
                        ba = m_CMND_ShareCreate(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.ClipArchiveInit:
                        ba = m_CMND_ClipArchiveInit(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.SharesInit:
                        ba = m_CMND_SharesInit(_CmndReqByteArray, ref _RetCode); break;

                    case enumCloudViewCommands.ShareDelete:
                        ba = m_CMND_ShareDelete(_CmndReqByteArray, ref _RetCode); break;

                    // An unknown id sets InvalidCommandId and returns null without calling any
                    // handler.
                    default: _RetCode = (int)enumRetCodes.InvalidCommandId; break;
                }
            }
            catch (Exception e)
            {
                MsgOutput = string.Format("g_Command() catch(Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }

            return ba;
        }

        /// <summary>
        /// Called by another user's view after that user creates a share that lists this user. It
        /// joins the share here and, only when m_ShareInit returns 0, posts a ShareNew event to
        /// this view's client carrying this view's id and the share id.
        /// </summary>
        internal int i_ShareNew(Guid _ShareId)
        {
            string MsgOutput;
            int RetCode = (int)enumRetCodes.Failure;
            RetCode = 1;
            try
            {
                RetCode = m_ShareInit(_ShareId);
                if (RetCode == 0)
                {
                    MsgOutput = string.Format("i_ShareNew() ShareId = {0}", _ShareId.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);

                    NE_CloudViewShareNew ne = new NE_CloudViewShareNew(m_Id, _ShareId);
                    m_NotifierPostEvent(ne.EventId, ne.ToByteArray());
                }
            }
            catch (Exception e)
            {
                MsgOutput = string.Format("i_ShareNew() catch(Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Called from another view's m_ShareRemove while that view holds the manager lock and its
        /// own m_Shares lock. It takes this view's m_Shares lock inside m_ShareRelease. The result
        /// of m_ShareRelease is not passed back.
        /// </summary>
        internal int i_ShareRelease(Guid _ShareId)
        {
            string MsgOutput;
            int RetCode = (int)enumRetCodes.Failure;
            RetCode = 1;
            try
            {
                m_ShareRelease(_ShareId);
            }
            catch (Exception e)
            {
                MsgOutput = string.Format("i_ShareRelease() catch(Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Lets other components push an already built event to this view's client through the same
        /// guarded path as internal events.
        /// </summary>
        internal void i_NotifierPostEvent(ByteArrayBase _NE_Event)
        {
            string MsgOutput;
            try
            {
                m_NotifierPostEvent(_NE_Event.EventId, _NE_Event.ToByteArray());
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("i_NotifierPostEvent() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }

        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Builds the reply from the session id and ignores the request bytes, as the other getter
        /// commands below do. _RetCode becomes Success once the reply object is constructed.
        /// </summary>
        protected byte[] m_CMND_Id(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_Id CmndReplyId = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReplyId = new CMND_CLOUD_VIEW_REPLY_Id(m_Id);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_Id() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReplyId.ToByteArray();
        }

        /// <summary>
        /// Replies with the machine name captured in the constructor.
        /// </summary>
        protected byte[] m_CMND_ComputerName(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_ComputerName CmndReply = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReply = new CMND_CLOUD_VIEW_REPLY_ComputerName(m_ComputerName);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_ComputerNameGet() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Replies with m_ClipArchiveId, which stays Guid.Empty until a ClipArchiveInit command
        /// succeeds.
        /// </summary>
        protected byte[] m_CMND_ClipArchiveId(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_ClipArchiveId CmndReply = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReply = new CMND_CLOUD_VIEW_REPLY_ClipArchiveId(m_ClipArchiveId);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_ClipArchiveId() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Replies with the notifier id the constructor received.
        /// </summary>
        protected byte[] m_CMND_NotifierId(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_NotifierId CmndReply = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReply = new CMND_CLOUD_VIEW_REPLY_NotifierId(m_NotifierId);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_NotifierId() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Replies with the user id the constructor received.
        /// </summary>
        protected byte[] m_CMND_UserId(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_UserId CmndReply = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReply = new CMND_CLOUD_VIEW_REPLY_UserId(m_UserId);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_UserId() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Creates the session's clip archive once, on demand. Later calls find m_ClipArchive set
        /// and report the existing id with Success, so the command can be repeated.
        /// </summary>
        protected byte[] m_CMND_ClipArchiveInit(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_ClipArchiveInit CmndReply = null;
            Guid NotifierId = Guid.Empty;
            string Path = string.Empty;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                if (m_ClipArchive == null)
                {
                    // A fresh id is assigned on every creation attempt, so after a failed attempt
                    // the next call uses a new id.
                    m_ClipArchiveId = Guid.NewGuid();
                    m_ClipArchive = new ClipArchive();
                    m_ClipArchive.g_Diagnostics(m_DiagnosticsEnabled, m_DiagId);
                    m_ClipArchive.g_NotifierAdd(m_NotifierId);
                    // Initialization uses this view's path, fixed numeric arguments and the
                    // CloudView source type, and its return code becomes the command's code.
                    _RetCode = m_ClipArchive.g_Initialize(m_ClipArchiveId, m_Path, 1000000000, 40000, enumSrcClipType.CloudView, false);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        // The folder data is loaded from the database only after initialization
                        // succeeds. Registering the archive with ClipArchiveManager makes it
                        // reachable by id from outside this view.
                        m_ClipArchive.g_FoldersDBInit(m_DBConnection, m_UserId);
                        ClipArchiveManager.Instance.i_ClipArchiveAdd(m_ClipArchive);
                        CmndReply = new CMND_CLOUD_VIEW_REPLY_ClipArchiveInit(m_ClipArchiveId);

                        m_DiagSetProperty((int)enumDiagProps.DP_CLIP_ARCHIVE_ID, m_ClipArchiveId.ToString());

                        MsgOutput = string.Format("m_CMND_ClipArchiveInit() success ClipArchiveId = {0}", m_ClipArchiveId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                    }
                    else
                    {
                        MsgOutput = string.Format("CloudView() m_CMND_ClipArchiveInit() RetCode = {0} ", ((enumRetCodes)_RetCode).ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
                        // The next call builds the archive again.
                        m_ClipArchive.Dispose();
                        m_ClipArchive = null;
                    }
                }
                else
                {
                    CmndReply = new CMND_CLOUD_VIEW_REPLY_ClipArchiveInit(m_ClipArchiveId);
                    _RetCode = (int)enumRetCodes.Success;
                    MsgOutput = string.Format("m_CMND_ClipArchiveInit() EXISTS ClipArchiveId = {0}", m_ClipArchiveId);
                    m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_ClipArchiveInit() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// On the first call, joins every share the database lists for this user and marks shares
        /// as initialized. Every call replies with the ids currently in m_Shares, so shares created
        /// or joined later in the session also appear.
        /// </summary>
        protected byte[] m_CMND_SharesInit(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REPLY_SharesInit CmndReply = null;
            Guid[] ShareIds = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                if (m_SharesInitialized == false)
                {
                    ShareIds = m_DB_SharesGet();
                    foreach (Guid ShareId in ShareIds)
                    {
                        // The result of each m_ShareInit is ignored; a share that fails to
                        // initialize is simply absent from m_Shares and from the reply.
                        m_ShareInit(ShareId);
                    }
                    m_SharesInitialized = true;
                    MsgOutput = string.Format("m_CMND_SharesInit() count = {0}", m_Shares.Keys.Count());
                }
                else
                {
                    MsgOutput = string.Format("m_CMND_SharesInit() EXIST count = {0}", m_Shares.Keys.Count());
                }
                m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                CmndReply = new CMND_CLOUD_VIEW_REPLY_SharesInit(m_Shares.Keys.ToArray());
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_SharesInit() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Parses the request, creates the share with its database rows and folder, and joins it
        /// here. It then emails and updates every other listed user. The reply carries the new
        /// share id.
        /// </summary>
        protected byte[] m_CMND_ShareCreate(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REQ_ShareCreate CmndReq = null;
            CMND_CLOUD_VIEW_REPLY_ShareCreate CmndReply = null;
            Guid NewShareId = Guid.Empty;
            CloudViewShare Share = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReq = new CMND_CLOUD_VIEW_REQ_ShareCreate(_CmndReqByteArray);
                Share = m_ShareCreate(CmndReq.ShareName, CmndReq.Users, CmndReq.EmailOnCreate, ref NewShareId, ref _RetCode);
                if ((_RetCode == (int)enumRetCodes.Success) && (Share != null))
                {
                    foreach (var u in Share.ShareUsers)
                    {
                        // This comparison uses != and so is case-sensitive, unlike the
                        // case-insensitive user-name checks elsewhere in this class.
                        if (u.UserName != m_UserName)
                        {
                            Share.i_EmailSendCreate(u.UserName);
                            CloudView cv = CloudViewManager.Instance.i_CloudViewGetByUserName(u.UserName);
                            if (cv != null)
                            {
                                // Only users with a live CloudView join the share immediately. The
                                // rows written by m_DB_Insert_ShareUsers are Pending or Accepted,
                                // both of which m_DB_SharesGet returns, so other users pick the
                                // share up at their next SharesInit.
                                cv.i_ShareNew(NewShareId);
                            }
                        }
                    }
                    CmndReply = new CMND_CLOUD_VIEW_REPLY_ShareCreate(NewShareId);
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_ShareCreate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return CmndReply.ToByteArray();
        }

        /// <summary>
        /// Marks a share this view holds for deletion, tells every notifier on the share, and
        /// queues the removal. The return value is always null, so the caller sees only _RetCode,
        /// which stays Failure for a share this view does not hold.
        /// </summary>
        protected byte[] m_CMND_ShareDelete(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string MsgOutput;
            CMND_CLOUD_VIEW_REQ_ShareDelete CmndReq = null;
            CloudViewShare Share = null;
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                CmndReq = new CMND_CLOUD_VIEW_REQ_ShareDelete(_CmndReqByteArray);
                lock (m_Shares)
                {
                    if (m_Shares.ContainsKey(CmndReq.ShareId))
                    {
                        MsgOutput = string.Format("m_CMND_ShareDelete() ShareId = {0}", CmndReq.ShareId);
                        m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                        Share = m_Shares[CmndReq.ShareId];
                        Share.MarkedForDeletion = true;

                        NE_CloudViewShareRemoved ne = new NE_CloudViewShareRemoved(CmndReq.ShareId);
                        Share.i_NotifierPostEvent(ne);

                        // The actual deletion is deferred to t_ShareRemove, which pauses before
                        // acting. That pause happens after the ShareRemoved event has already gone
                        // out.
                        m_ShareRemoveQueue.Enqueue(CmndReq.ShareId);
                        m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Start].Set();
                        _RetCode = (int)enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_CMND_ShareDelete() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return null;
        }

        /// <summary>
        /// Checks a user name and password against the SiteUsers table and fills in the user's id,
        /// upload path and clip archive id. It returns true only for an active user whose stored
        /// password equals _Password; any exception is logged and returns false.
        /// </summary>
        public bool m_IsLoginValid(string _UserName, string _Password, ref int _UserId, ref string _UserPath, ref Guid _ClipArchiveId)
        {
            string MsgOutput;
            bool bRetCode = false;
            bool bActive = false;
            string RecordedPassword = "";
            string connectionString = string.Empty;

            try
            {
                // This connection string is built here and does not come from m_DBConnection.
                connectionString = string.Format("Server=db-host.example;Database=WebClips;Integrated Security=true");

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    MsgOutput = string.Format("m_IsLoginValid() MADE connection = {0}", connectionString);
                    m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                    connection.Open();
                    string selectCommandString = "Select * FROM SiteUsers WHERE UsernameLower=@UsernameLower";
                    using (SqlCommand command = new SqlCommand(selectCommandString, connection))
                    {
                        // The name is lower-cased to match the UsernameLower column.
                        command.Parameters.AddWithValue("@UsernameLower", _UserName.ToLower());
                        using (SqlDataReader reader = command.ExecuteReader())
                            if (reader.HasRows == true)
                            {
                                // When several rows match, each one overwrites the values, so the
                                // last row read decides the result.
                                while (reader.Read())
                                {
                                    RecordedPassword = (string)reader["Password"];
                                    bActive = (bool)reader["Active"];
                                    _UserId = (int)reader["Id"];
                                    _ClipArchiveId = (Guid)reader["ClipArchiveId"];
                                    // The user's upload folder is a fixed root combined with the
                                    // numeric user id. For example, user id 42 gets a subfolder
                                    // named 42.
                                    _UserPath = Path.Combine(@"E:\InetPub\wwwroot\cloud\Uploads", _UserId.ToString());
                                }
                                // The ref parameters have already been filled from the row at this
                                // point, so they are set even when the user is inactive or the
                                // password differs. Only when no row matches are they left
                                // unchanged.
                                if (bActive && (RecordedPassword == _Password))
                                {
                                    bRetCode = true;
                                    // The upload folder is created only on a successful login.
                                    if (!Directory.Exists(_UserPath))
                                    {
                                        Directory.CreateDirectory(_UserPath);
                                    }
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_IsLoginValid() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return bRetCode;
        }

        /// <summary>
        /// Runs the share-creation steps in order: share row, user rows, folder, share object,
        /// registration. Each step runs only when the previous one returned 0, and steps already
        /// done are not undone when a later one fails.
        /// </summary>
        private CloudViewShare m_ShareCreate(string _ShareName, string _ShareUserNames, bool _EmailOnCreate, ref Guid _ShareId, ref int _RetCode)
        {
            string MsgOutput;
            CloudViewShare Share = null;
            _RetCode = 1;
            try
            {
                _ShareId = Guid.NewGuid();
                // The share id is generated here and reaches the caller through the ref parameter
                // even if later steps fail.
                _RetCode = (int)m_DB_Insert_Share(_ShareId, m_UserId, _ShareName, _EmailOnCreate);
                if (_RetCode == 0)
                {
                    _RetCode = (int)m_DB_Insert_ShareUsers(_ShareId, _ShareUserNames);
                    if (_RetCode == 0)
                    {
                        // Each share gets a folder named after its id under
                        // CloudViewShareManager's path.
                        Directory.CreateDirectory(Path.Combine(CloudViewShareManager.Instance.Path, _ShareId.ToString()));

                        Share = new CloudViewShare();
                        Share.i_DiagnosticsEnable(CloudViewShareManager.Instance.DiagEnable, CloudViewShareManager.Instance.DiagId, "Share: " + _ShareId.ToString());
                        // Passes true as the third argument, where m_ShareInit passes false for an
                        // existing share.
                        _RetCode = (int)Share.i_Initialize(_ShareId, m_DBConnection, true);
                        if (_RetCode == 0)
                        {

                            CloudViewShareManager.Instance.i_ShareAdd(Share);

                            Share.i_NotifierAdd(m_NotifierId);
                            // Adds one reference for this view. Other users' views add their own
                            // references when i_ShareNew calls m_ShareInit.
                            Share.i_AddRef();

                            lock (m_Shares)
                            {
                                m_Shares[_ShareId] = Share;
                            }

                            MsgOutput = string.Format("m_ShareCreate() Share Name = {0},  Share Id = {1}", Share.Name, Share.Id.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);

                            // Unlike m_ShareInit, this path does not subscribe
                            // m_OnCloudViewShare_ShareRemoveHandler to the new share.
                            m_DiagSetProperty((int)enumDiagProps.DP_SHARES_NUM, m_Shares.Count());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ShareCreate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return Share;
        }

        /// <summary>
        /// Joins a share by id. If the manager already holds the share object, that object is
        /// reused, so all users' views share one instance; otherwise a new one is built,
        /// initialized from the database and registered. This view then adds its notifier and a
        /// reference and subscribes to removal events.
        /// </summary>
        private int m_ShareInit(Guid _ShareId)
        {
            string MsgOutput;
            int RetCode = (int)enumRetCodes.Failure;
            CloudViewShare Share = null;

            RetCode = 1;
            try
            {
                Share = CloudViewShareManager.Instance.i_ShareGet(_ShareId);
                if (Share == null)
                {
                    Share = new CloudViewShare();
                    Share.i_DiagnosticsEnable(CloudViewShareManager.Instance.DiagEnable, CloudViewShareManager.Instance.DiagId, "Share: " + _ShareId.ToString());
                    // The return value of i_Initialize is ignored, so the share is registered and
                    // joined even if its initialization failed.
                    Share.i_Initialize(_ShareId, m_DBConnection, false);
                    CloudViewShareManager.Instance.i_ShareAdd(Share);
                }
                Share.i_NotifierAdd(m_NotifierId);
                Share.i_AddRef();

                // A second call for the same id adds another reference and another handler
                // subscription while the dictionary keeps a single entry.
                Share.OnShareRemoveHandler += new CloudViewShareRemoveEventHandler(m_OnCloudViewShare_ShareRemoveHandler);

                lock (m_Shares)
                {
                    m_Shares[_ShareId] = Share;
                }

                m_DiagSetProperty((int)enumDiagProps.DP_SHARES_NUM, m_Shares.Count());

                MsgOutput = string.Format("m_ShareInit() Share Name = {0}, Share Id = {1}", Share.Name, Share.Id.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ShareInit() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Leaves one share. This removes the notifier and one reference, and disposes the share
        /// only when that was the last reference. It returns Failure and changes nothing for an id
        /// this view does not hold.
        /// </summary>
        private enumRetCodes m_ShareRelease(Guid _ShareId)
        {
            string MsgOutput;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try
            {
                lock (m_Shares)
                {
                    if (m_Shares.ContainsKey(_ShareId) == true)
                    {
                        var Share = m_Shares[_ShareId];

                        Share.i_NotifierRemove(m_NotifierId);
                        // The manager forgets the share before it is disposed, so other views can
                        // no longer obtain a disposed object through i_ShareGet.
                        if (Share.i_ReleaseRef() == true)
                        {
                            CloudViewShareManager.Instance.i_ShareRelease(Share.Id);
                            Share.Dispose();
                        }

                        // The entry is removed whether or not other views still hold the share.
                        m_Shares.Remove(_ShareId);

                        m_DiagSetProperty((int)enumDiagProps.DP_SHARES_NUM, m_Shares.Count());

                        MsgOutput = string.Format("m_ShareRelease() ShareId = {0}", _ShareId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);

                        RetCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ShareRelease() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Runs only on the t_ShareRemove thread, for ids queued by ShareDelete or by the
        /// share-removed event. Ids no longer in m_Shares are ignored.
        /// </summary>
        private void m_ShareRemove(Guid _ShareId)
        {
            string MsgOutput;
            CloudViewShare Share = null;
            try
            {
                // One view at a time: a removal releases the share in the other users' views,
                // taking their m_Shares locks while it holds its own.
                lock (CloudViewShareManager.Instance)
                lock (m_Shares)
                {
                    if (m_Shares.ContainsKey(_ShareId) == true)
                    {
                        Share = m_Shares[_ShareId];
                        MsgOutput = string.Format("m_ShareRemove() ShareId = {0}, MarkedForDeletion = {1}", _ShareId.ToString(), Share.MarkedForDeletion.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);

                        // Only this view's ShareDelete command sets MarkedForDeletion. In that
                        // case the share is deleted and then released in every other user's live
                        // view. A share removed by event is only released in this view.
                        if (Share.MarkedForDeletion == true)
                        {
                            Share.i_Delete();
                            foreach (var v in Share.ShareUsers)
                            {
                                if (v.UserName.Equals(m_UserName, StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    var cv = CloudViewManager.Instance.i_CloudViewGetByUserName(v.UserName);
                                    if (cv != null)
                                    {
                                        cv.i_ShareRelease(_ShareId);
                                    }
                                }
                            }
                        }

                        m_ShareRelease(_ShareId);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ShareDelete() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Builds the queue and both unsignaled events before starting the thread, because
        /// t_ShareRemove waits on the event array as soon as it runs.
        /// </summary>
        private void m_ThreadShareRemoveCreate()
        {
            string MsgOutput;
            try
            {
                m_ShareRemoveQueue = new Queue<Guid>();
                m_ShareRemoveWO = new AutoResetEvent[(int)ThreadShareRemoveEvents.NumEvents];
                m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Exit] = new AutoResetEvent(false);
                m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Start] = new AutoResetEvent(false);

                // The new Thread defaults to a foreground thread, so it keeps the process alive
                // until Dispose signals Exit.
                m_ShareRemoveThread = new Thread(t_ShareRemove);

                m_ShareRemoveThread.Start();
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ThreadShareRemoveCreate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Signals Exit and waits for the thread to finish. A removal already in progress,
        /// including its two-second pause, completes before Join returns.
        /// </summary>
        private void m_ThreadShareRemoveRelease()
        {
            string MsgOutput;
            try
            {
                if ((m_ShareRemoveThread != null) &&
                    (m_ShareRemoveThread.IsAlive == true))
                {
                    m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Exit].Set();
                    m_ShareRemoveThread.Join();
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ThreadShareRemoveRelease() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Creates the three unsignaled events, then starts the watchdog thread, which begins with
        /// no timeout until Start is signaled.
        /// </summary>
        private void m_ThreadWatchDogCreate()
        {
            string MsgOutput;
            try
            {
                m_WatchDogWO = new AutoResetEvent[(int)ThreadWatchDogEvents.NumEvents];
                m_WatchDogWO[(int)ThreadWatchDogEvents.Exit] = new AutoResetEvent(false);
                m_WatchDogWO[(int)ThreadWatchDogEvents.Start] = new AutoResetEvent(false);
                m_WatchDogWO[(int)ThreadWatchDogEvents.Stop] = new AutoResetEvent(false);

                m_WatchDogThread = new Thread(t_WatchDog);
                // Runs below normal priority; the thread is idle most of the time.
                m_WatchDogThread.Priority = ThreadPriority.BelowNormal;
                m_WatchDogThread.Start();
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ThreadWatchDogCreate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Signals Exit and waits for the watchdog thread. Index 0 is used, which is Exit in both
        /// event enums.
        /// </summary>
        private void m_ThreadWatchDogRelease()
        {
            string MsgOutput;
            try
            {
                if ((m_WatchDogThread != null) &&
                    (m_WatchDogThread.IsAlive == true))
                {
                    m_WatchDogWO[(int)ThreadShareRemoveEvents.Exit].Set();
                    m_WatchDogThread.Join();
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_ThreadWatchDogRelease() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Writes the share row with this user as owner, Pending permissions and the local current
        /// time. It returns Success only when the insert ran without an exception.
        /// </summary>
        private enumRetCodes m_DB_Insert_Share(Guid _ShareId, int _OwnerId, string _ShareName, bool _EmailOnCreate)
        {
            string MsgOutput;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_DBConnection))
                {
                    connection.Open();
                    string insertString = "INSERT INTO CloudShares (ShareId, OwnerId, Permissions, Timestamp, Name, EmailOnCreate) " +
                        "VALUES (@ShareId, @OwnerId, @Permissions, @Timestamp, @Name, @EmailOnCreate);";
                    using (SqlCommand command = new SqlCommand(insertString, connection))
                    {
                        command.Parameters.AddWithValue("@ShareId", _ShareId);
                        command.Parameters.AddWithValue("@OwnerId", _OwnerId);
                        command.Parameters.AddWithValue("@Permissions", (int)UserPermissions.Pending);
                        command.Parameters.AddWithValue("@Timestamp", DateTime.Now);
                        command.Parameters.AddWithValue("@Name", _ShareName);
                        command.Parameters.AddWithValue("@EmailOnCreate", _EmailOnCreate);

                        command.ExecuteNonQuery();
                        RetCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_DB_Insert_Share() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Writes one CloudShareUsers row per comma-separated name over a single connection. Names
        /// are not trimmed, so "a,b" gives two rows, while "a, b" stores the second name with a
        /// leading space. An empty string still inserts one row with an empty name.
        /// </summary>
        private enumRetCodes m_DB_Insert_ShareUsers(Guid _ShareId, string _UserNames)
        {
            string MsgOutput;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try
            {
                var userNames = _UserNames.Split(',');
                using (SqlConnection connection = new SqlConnection(m_DBConnection))
                {
                    connection.Open();
                    foreach (var UserName in userNames)
                    {
                        // A name is the owner only when it equals this view's user name exactly,
                        // including case.
                        bool bOwner = ((m_UserName == UserName) ? true : false);
                        string insertString = "INSERT INTO CloudShareUsers (ShareId, UserName, Permission, Owner) " +
                            "VALUES (@ShareId, @UserName, @Permission, @Owner);";
                        using (SqlCommand command = new SqlCommand(insertString, connection))
                        {
                            command.Parameters.AddWithValue("@ShareId", _ShareId);
                            command.Parameters.AddWithValue("@UserName", UserName);
                            command.Parameters.AddWithValue("@Owner", bOwner);

                            // The owner's row is Accepted at once; every other user starts as
                            // Pending.
                            command.Parameters.AddWithValue("@Permission",
                                bOwner ? (UserPermissions.Accepted)
                                : (UserPermissions.Pending));
                            command.ExecuteNonQuery();
                            RetCode = enumRetCodes.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_DB_Insert_ShareUsers() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Collects the ids of shares where this user's permission is Accepted or Pending; rows
        /// with any other permission are skipped.
        /// </summary>
        private Guid[] m_DB_SharesGet()
        {
            string MsgOutput;
            Queue<Guid> shareIds = new Queue<Guid>();
            try
            {
                using (SqlConnection connection = new SqlConnection(m_DBConnection))
                {
                    connection.Open();
                    string selectCommandString = "SELECT * FROM CloudShareUsers WHERE UserName=@UserName";
                    using (SqlCommand command = new SqlCommand(selectCommandString, connection))
                    {
                        command.Parameters.AddWithValue("@UserName", m_UserName);
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var p = (UserPermissions)(int)reader["Permission"];
                                if ((p == UserPermissions.Accepted) || (p == UserPermissions.Pending))
                                {
                                    // The ShareId column is read as a string and parsed into a
                                    // Guid.
                                    shareIds.Enqueue(new Guid((string)reader["ShareId"]));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_DB_SharesGet() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);

            }
            // If a read fails part-way, the ids gathered so far are still returned.
            return shareIds.ToArray();
        }

        #endregion

        #region Other definitions
        /// <summary>
        /// Sends an event to this view's client. Nothing is sent, and no error is raised, when the
        /// post-event connection was never created or is not currently connected.
        /// </summary>
        protected void m_NotifierPostEvent(int _EventId, byte[] _Event)
        {
            string MsgOutput;
            try
            {
                if (m_ConnectNotifierPostEvent != null)
                {
                    // Several threads post through this connection: command handlers,
                    // t_ShareRemove and other views calling i_ShareNew. Locking on the connection
                    // object sends one event at a time.
                    lock (m_ConnectNotifierPostEvent)
                    {
                        if (m_ConnectNotifierPostEvent.WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                        {
                            MsgOutput = string.Format("m_NotifierPostEvent() EventId = {0}", _EventId);
                            m_DiagSendMsg(enumDiagMsgType.Info, MsgOutput);
                            m_ConnectNotifierPostEvent.PostEvent(_EventId, _Event);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("m_NotifierPostEvent() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Waits on Exit and Start. Each Start handles one queued id after a two-second pause, then
        /// sets Start again so the loop returns for the next id until the queue is empty. For
        /// example, three queued ids take three passes and about six seconds.
        /// </summary>
        private void t_ShareRemove()
        {
            bool bExit = false;
            int signaled = (int)ThreadShareRemoveEvents.NumEvents;
            while (bExit == false)
            {
                signaled = WaitHandle.WaitAny(m_ShareRemoveWO);
                if (signaled == (int)ThreadShareRemoveEvents.Start)
                {
                    m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Start].Reset();

                    lock (m_ShareRemoveQueue)
                    {
                        if (m_ShareRemoveQueue.Count > 0)
                        {
                            Guid ShareId;
                            // The pause happens while the queue lock is held.
                            Thread.Sleep(2000);

                            ShareId = m_ShareRemoveQueue.Dequeue();
                            m_ShareRemove(ShareId);

                            m_ShareRemoveWO[(int)ThreadShareRemoveEvents.Start].Set();
                        }
                    }
                }
                else if (signaled == (int)ThreadShareRemoveEvents.Exit)
                {
                    bExit = true;
                }
            }
        }

        // How long a session with no open channel lives on (5 minutes).
        internal static int WatchDogMilliseconds = 300000;

        /// <summary>
        /// Tracks how long the session has been idle. It waits forever until Start arms a
        /// WatchDogMilliseconds timeout. If the timeout elapses before Stop or Exit, it raises the
        /// expiry event once and goes back to waiting forever.
        /// </summary>
        void t_WatchDog()
        {
            bool bExit = false;
            int signaled = (int)ThreadWatchDogEvents.NumEvents;
            // An infinite timeout means no countdown runs until the reference count first reaches
            // zero.
            TimeSpan tSpan = TimeSpan.FromMilliseconds(Timeout.Infinite);
            while (bExit == false)
            {
                signaled = WaitHandle.WaitAny(m_WatchDogWO, tSpan);
                if (signaled == (int)ThreadWatchDogEvents.Start)
                {
                    m_WatchDogWO[(int)ThreadWatchDogEvents.Start].Reset();
                    // A Start that arrives while a countdown is running restarts the full period.
                    tSpan = TimeSpan.FromMilliseconds(WatchDogMilliseconds);
                }
                if (signaled == (int)ThreadWatchDogEvents.Stop)
                {
                    m_WatchDogWO[(int)ThreadWatchDogEvents.Stop].Reset();
                    tSpan = TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                else if (signaled == WaitHandle.WaitTimeout)
                {
                    // The event is raised on a new thread so the watchdog loop keeps serving Stop
                    // and Exit. It also means a handler that calls Dispose does not end up joining
                    // the thread it runs on.
                    Thread t = new Thread(new ParameterizedThreadStart(e_WatchDogExpired));
                    t.Start(new EventArgsCloudViewWatchDogExpired(m_UserName, m_UserId));
                    // The countdown is one-shot; it is armed again only by the next Start from
                    // i_ReleaseRef.
                    tSpan = TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                else if (signaled == (int)ThreadWatchDogEvents.Exit)
                {
                    bExit = true;
                }
            }
        }

        /// <summary>
        /// Raised through e_WatchDogExpired after the session has had no holders for
        /// WatchDogMilliseconds.
        /// </summary>
        internal event CloudViewWatchDogExpired OnCloudViewWatchDogExpiredHandler;

        #endregion

        #region Diagnostics
        /// <summary>
        /// Builds the COM diagnostic object, its properties and the one-second heartbeat timer.
        /// Every failure leaves m_DiagObject null, and all diagnostic calls then become no-ops.
        /// </summary>
        private enumRetCodes m_DiagCreateSvcs(string DiagName)
        {
            string MsgOutput;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled == true)
                {
                    Guid CLSID_DiagCollection = typeof(BraviVik.DiagCollectionClass).GUID;
                    Guid IID_IDiagCollectionFactory = typeof(BraviVik.DiagCollectionFactory).GUID;
                    Guid IID_IDiagCollectionFactoryClass = typeof(BraviVik.DiagCollectionFactoryClass).GUID;

                    IntPtr ppv;
                    ppv = (IntPtr)0;
                    // The context value 3 combines the in-process server and in-process handler
                    // contexts. The requested interface is the collection factory.
                    CoGetClassObject(ref CLSID_DiagCollection,
                        (uint)(3),
                        (IntPtr)0,
                        ref IID_IDiagCollectionFactory,
                        out ppv);

                    if (ppv != IntPtr.Zero)
                    {
                        m_DiagFactory = (BraviVik.DiagCollectionFactory)Marshal.GetObjectForIUnknown(ppv);
                        // The raw interface pointer is released once the runtime wrapper holds its
                        // own reference.
                        Marshal.Release(ppv);
                        if (m_DiagFactory != null)
                        {
                            // The object is created under CloudViewManager's diagnostic id and
                            // returns this session's m_DiagId and m_DiagObject through ref.
                            m_DiagFactory.DiagObjectCreate(CloudViewManager.Instance.DiagId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += m_OnDiagTimerElapsed;
                                m_DiagTimer.Enabled = true;

                                RetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgOutput = string.Format("ClipArchive::m_DiagCreateSvcs() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
            return RetCode;
        }

        /// <summary>
        /// Stops the heartbeat before releasing the object, so a late tick finds m_DiagObject
        /// either still valid or null.
        /// </summary>
        private void m_DiagRelease()
        {
            string MsgOutput;
            try
            {
                if (m_DiagObject != null)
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
                MsgOutput = string.Format("ClipArchive::m_DiagRelease() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, MsgOutput);
            }
        }

        /// <summary>
        /// Adds the properties in enumDiagProps order. The returned PropIndex is not checked, and
        /// later updates use the enum values as indices.
        /// </summary>
        private void m_DiagCreateProperties()
        {
            int PropIndex;
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.AddObjectProperty(out PropIndex, "Diag Ctr", 0);
                    m_DiagObject.AddObjectProperty(out PropIndex, "Reference Cnt", m_RefCnt);
                    m_DiagObject.AddObjectProperty(out PropIndex, "Id", m_Id.ToString());
                    m_DiagObject.AddObjectProperty(out PropIndex, "Computer Name", m_ComputerName);
                    m_DiagObject.AddObjectProperty(out PropIndex, "User Name", m_UserName);
                    // The password property shows a fixed mask instead of the stored password.
                    m_DiagObject.AddObjectProperty(out PropIndex, "Password", "********");
                    m_DiagObject.AddObjectProperty(out PropIndex, "DB Connection", m_DBConnection);
                    m_DiagObject.AddObjectProperty(out PropIndex, "User Id", m_UserId);
                    m_DiagObject.AddObjectProperty(out PropIndex, "Path", m_Path);
                    m_DiagObject.AddObjectProperty(out PropIndex, "ClipArchive Id", m_ClipArchiveId.ToString());
                    m_DiagObject.AddObjectProperty(out PropIndex, "Notifier Id", m_NotifierId.ToString());
                    m_DiagObject.AddObjectProperty(out PropIndex, "Num Shares", 0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Silently does nothing when diagnostics are not available or the update throws.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception)
            {
            }
        }

        private void m_DiagSendMsg(enumDiagMsgType MsgType, string Msg)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like m_DiagSendMsg, and when _bTrace is set it also writes the message to
        /// System.Diagnostics.Trace prefixed with this user's name. That makes Dispose's enter and
        /// leave messages visible even without a diagnostic object.
        /// </summary>
        private void m_DiagSendMsgEx(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
                }
                if (_bTrace)
                {
                    string sOutput = string.Format("CloudView[{0}]::{1}", m_UserName, _Msg);
                    System.Diagnostics.Trace.WriteLine(sOutput);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

    }
}
