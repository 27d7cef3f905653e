/*
 * Keeps one shared clip collection in step with its database rows, its folder on disk and its
 * connected notifiers. i_Initialize checks that the share's folder exists, reads the CloudShares
 * row, builds a ClipArchiveShare over the folder, registers it with ClipArchiveManager, and then
 * loads each CloudShareUsers row as a CloudViewShareUsers bound to that archive. After that,
 * i_Command routes each request byte array to an m_CMND_ handler. Handlers that change users post
 * events to every connected notifier in m_Notifiers, and a decline or unsubscribe also raises
 * OnShareRemoveHandler on a new thread. i_DiagnosticsEnable should run before i_Initialize,
 * because i_Initialize passes m_DiagId to the archive and the users as their diagnostics parent.
 * m_ShareUsers and m_Notifiers each serve as their own lock object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.ClipArchive;
using _calnoTo.CloudViewShare;
using _calnoTo.Diagnostics;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using WcfConnectionLib.ConnectService;
using WcfServiceClipArchive;
using BraviVik;

namespace WcfServiceCloudView
{
    /// <summary>
    /// Owns the share's archive, users and notifiers until Dispose; callers track how many holders
    /// it has with i_AddRef and i_ReleaseRef.
    /// </summary>
    public class CloudViewShare : IDisposable
    {
        /// <summary>
        /// Backing delegate for OnShareRemoveHandler; e_ShareRemove reads it on a worker thread,
        /// and it is written only inside the synchronized add and remove accessors.
        /// </summary>
        private CloudViewShareRemoveEventHandler m_ShareRemoveHandler;

        /// <summary>
        /// Raised only through e_ShareRemove, which m_CMND_UserDecline and m_CMND_UserUnsubscribe
        /// start on a new thread, so subscribers run on that thread and not on the thread that
        /// handled the command.
        /// </summary>
        internal event CloudViewShareRemoveEventHandler OnShareRemoveHandler
        {
            // Synchronized takes the instance lock for the whole accessor, so two concurrent
            // subscriptions cannot lose a handler in the read-combine-write that += performs on
            // the delegate field.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_ShareRemoveHandler += value;
            }
            // Same instance lock as add, so a removal cannot interleave with an addition.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_ShareRemoveHandler -= value;
            }
        }  

        #region Local variables
        /// <summary>
        /// Set by i_Initialize; it names the share's folder, is the ShareId key in every query, and
        /// is carried in each event this share posts.
        /// </summary>
        private Guid m_Id = Guid.Empty;
        /// <summary>
        /// Loaded from the OwnerId column; the reader value is unboxed as int and then widened into
        /// this long.
        /// </summary>
        private long m_OwnerId;
        /// <summary>
        /// Filled from whichever loaded user has Owner set; the invitation mails use it as the From
        /// address and print it as the share owner. It stays empty if no owner row is loaded.
        /// </summary>
        private String m_OwnerName = String.Empty;
        /// <summary>
        /// Connection string handed over by i_Initialize; every database helper opens and disposes
        /// its own SqlConnection with it, and it is also passed on to the archive and to each user.
        /// </summary>
        private String m_DBConnection = String.Empty;
        private String m_Name = String.Empty;
        /// <summary>
        /// The manager's root path joined with m_Id as text; i_Initialize requires it to exist, and
        /// i_Delete removes it together with everything under it.
        /// </summary>
        private String m_Path = String.Empty;
        private DateTime m_TimeStamp;
        /// <summary>
        /// A new Guid for each i_Initialize call, separate from m_Id; it identifies the archive to
        /// ClipArchiveManager and is the value that the ClipArchiveId command returns.
        /// </summary>
        private Guid m_ClipArchiveId = Guid.Empty;
        /// <summary>
        /// Only stored here; other code reads and sets it through MarkedForDeletion.
        /// </summary>
        private bool m_bMarkedForDeletion;
        /// <summary>
        /// Loaded from the EmailOnCreate column; when false, i_EmailSendCreate returns without
        /// building a message.
        /// </summary>
        private bool m_EmailOnCreate;
        /// <summary>
        /// Count kept by i_AddRef and i_ReleaseRef; it starts at 0, so the first holder has to call
        /// i_AddRef.
        /// </summary>
        private int m_RefCnt;
        /// <summary>
        /// Created in i_Initialize and registered with ClipArchiveManager only when its own
        /// initialization succeeds; Dispose removes it from the manager and then disposes it.
        /// </summary>
        private ClipArchiveShare m_ClipArchive;
        /// <summary>
        /// Users keyed by user name exactly as read from the database or request; assigning through
        /// the indexer means a repeated name replaces the earlier entry instead of throwing.
        /// </summary>
        private Dictionary<string, CloudViewShareUsers> m_ShareUsers;
        /// <summary>
        /// Notifier connections keyed by notifier id; only i_NotifierAdd puts entries here, and
        /// i_NotifierRemove and Dispose disconnect and dispose them.
        /// </summary>
        private Dictionary<Guid, ConnectServiceNotifierPostEvent> m_Notifiers;

        /// <summary>
        /// Both dictionaries are created here so they are never null; Dispose, the diagnostics
        /// setup and the command handlers read them before i_Initialize may have run.
        /// </summary>
        public CloudViewShare()
        {
            this.m_Notifiers = new Dictionary<Guid, ConnectServiceNotifierPostEvent>();
            this.m_ShareUsers = new Dictionary<string, CloudViewShareUsers>();
        }

        /// <summary>
        /// Tears down in a fixed order: notifiers first, then the archive (taken out of the manager
        /// before it is disposed), then users, and diagnostics last so errors in the earlier steps
        /// can still be reported through the diagnostics object.
        /// </summary>
        public void Dispose()
        {
            String Msg;
            try
            {
                if (m_Notifiers.Count != 0)
                {
                    // Each notifier is disconnected before it is disposed; the dictionary is
                    // cleared only after the loop, because removing entries while enumerating
                    // Values would throw.
                    foreach (ConnectServiceNotifierPostEvent _Notifier in m_Notifiers.Values)
                    {
                        _Notifier.Disconnect();
                        _Notifier.Dispose();
                    }
                    m_Notifiers.Clear();
                }

                if (m_ClipArchive != null)
                {
                    // Taken out of the manager's registry first, so the registry no longer holds
                    // the archive at the point it gets disposed.
                    ClipArchiveManager.Instance.i_ClipArchiveRemove(m_ClipArchive.Id);
                    m_ClipArchive.Dispose();
                }
                m_ShareUsersRelease();
                // After this call m_DiagObject is null, so any later m_DiagSendMsg call, including
                // the one in the catch below, does nothing.
                m_DiagRelease();
            }
            catch (Exception e)
            {
                Msg = String.Format("Dispose() catch(Exception) = {0}", this.m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }
        #endregion

        #region Diagnostics calls
        // Diagnostics related variables
        private bool m_DiagnosticsEnabled;
        /// <summary>
        /// Filled by ref in DiagObjectCreate; passed as the parent id to the archive and to each
        /// user, and stays 0 when diagnostics are off.
        /// </summary>
        private double m_DiagId;
        /// <summary>
        /// Set by i_DiagnosticsEnable; it places this object's diagnostics entry under the caller's
        /// entry.
        /// </summary>
        private double m_DiagParentId;
        /// <summary>
        /// Ticks once a second while diagnostics are active and advances the DP_CTR property.
        /// </summary>
        private System.Timers.Timer m_DiagTimer;
        private BraviVik.DiagCollectionFactory m_DiagFactory;
        private BraviVik.VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Value shown by the Diag Ctr property; it goes up by one on each timer tick.
        /// </summary>
        private int m_DiagCtr = 0;

        /// <summary>
        /// Values are cast to int and used as property indexes in SetObjectProperty, and their
        /// order matches the order of the AddObjectProperty calls in m_DiagCreateProperties, so a
        /// new property has to go into the same position in both places.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR = 0,
            DP_REF_CNT,
            DP_ID,
            DP_OWNER_ID,
            DP_OWNER_NAME,
            DP_NAME,
            DP_EMAIL_ON_CREATE,
            DP_USER_CTR,
            DP_TIMESTAMP,
            DP_PATH,
            DP_NOTIFIER_NUM,
            DP_CLIP_ARCHIVE_ID,
            /// <summary>
            /// Equals the number of properties above, which is 12.
            /// </summary>
            NUM_DIAG_PROPS
        }

        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no synchronizing object; the
        /// post-increment writes the current value and then bumps it, so the first tick shows 0 and
        /// the next shows 1.
        /// </summary>
        private void m_OnDiagTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            if (this.m_DiagObject != null)
            {
                this.m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
            }
        }


        // Import the OLE32.DLL to get an IUnknown pointer
        [System.Runtime.InteropServices.DllImport("ole32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// Does nothing and returns Failure unless diagnostics are enabled; otherwise it fetches
        /// the class factory through COM, wraps it, and asks it for a diagnostics object under
        /// m_DiagParentId. Success is returned only when that object exists, its properties are
        /// added and the timer is running; any null along the way leaves Failure.
        /// </summary>
        private ReturnCodes.enumRetCodes m_DiagCreateSvcs(string DiagName)
        {
            String Msg;
            ReturnCodes.enumRetCodes status = ReturnCodes.enumRetCodes.Failure;

            try
            {
                if (this.m_DiagnosticsEnabled == true)
                {
                    Guid DiagClsGuid = typeof(BraviVik.DiagCollectionClass).GUID;
                    Guid DiagFactoryGuid = typeof(BraviVik.DiagCollectionFactory).GUID;
                    IntPtr ptr = new IntPtr();

                    // The HRESULT is ignored; success is judged only by whether ptr comes back
                    // non-zero.
                    CoGetClassObject(ref DiagClsGuid, 4, new IntPtr(), ref DiagFactoryGuid, out ptr);
                    if (ptr != IntPtr.Zero)
                    {
                        this.m_DiagFactory = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(ptr) as BraviVik.DiagCollectionFactory;
                        // GetObjectForIUnknown takes its own reference for the runtime wrapper, so
                        // the reference that CoGetClassObject handed back is released here to keep
                        // the COM count balanced.
                        System.Runtime.InteropServices.Marshal.Release(ptr);
                        if (this.m_DiagFactory != null)
                        {
                            // Fills both m_DiagId and m_DiagObject through ref arguments; the
                            // short argument and the parent id are passed through unchanged.
                            this.m_DiagFactory.DiagObjectCreate(this.m_DiagParentId, (short)0, DiagName, ref this.m_DiagId, ref this.m_DiagObject);
                            if (this.m_DiagObject != null)
                            {
                                // The properties must exist before the timer starts, because each
                                // tick writes to the DP_CTR index.
                                m_DiagCreateProperties();
                                this.m_DiagTimer = new System.Timers.Timer(1000);
                                this.m_DiagTimer.Elapsed += new ElapsedEventHandler(this.m_OnDiagTimerElapsed);
                                this.m_DiagTimer.Enabled = true;
                                status = ReturnCodes.enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (status);
        }

        /// <summary>
        /// Works only when a diagnostics object exists, so a second call, or a call when
        /// diagnostics were never enabled, does nothing.
        /// </summary>
        private void m_DiagRelease()
        {
            string Msg;
            try
            {
                if (this.m_DiagObject != null)
                {
                    // The timer is stopped first so that no new ticks write to the object while it
                    // is being shut down.
                    this.m_DiagTimer.Enabled = false;
                    this.m_DiagFactory.DiagObjectRelease(this.m_DiagId);
                    this.m_DiagObject.Shutdown();

                    // Both runtime wrappers are released explicitly, so the COM objects do not
                    // wait for garbage collection to be freed.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_DiagObject);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_DiagFactory);

                    // Cleared so that every diagnostics helper turns into a no-op from here on.
                    this.m_DiagObject = null;
                    this.m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Registers the properties in enum order with their current values; the returned ids are
        /// discarded because each index is implied by its position. Errors are ignored, so a
        /// failure leaves diagnostics partly set up but does not affect the share.
        /// </summary>
        private void m_DiagCreateProperties()
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    int IdDummy;
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Diag Ctr", 0);
                    // When diagnostics are enabled before i_Initialize, this and the following
                    // values are still defaults; the later m_DiagSetProperty calls replace them.
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Reference Ctr", m_RefCnt);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "ID", m_Id.ToString());
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Owner ID", m_OwnerId);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Owner Name", m_OwnerName);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Name", m_Name);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Email On Create", m_EmailOnCreate.ToString());
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "User(s) Cnt", m_ShareUsers.Count);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "TimeStamp", m_TimeStamp);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Path", m_Path);
                    // Starts at 0 and is rewritten with the dictionary count whenever a notifier
                    // is added or removed.
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "Num Notifier(s)", 0);
                    this.m_DiagObject.AddObjectProperty(out IdDummy, "ClipArchive Id", m_ClipArchiveId.ToString());

                }
            }
            catch (Exception)
            {
                // Nothing to do for these errors
            }
        }

        /// <summary>
        /// Does nothing when diagnostics are off and discards any exception, so reporting a
        /// property can never break the operation that reports it.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    this.m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception)
            {
                // Nothing to do for these errors
            }
        }

        /// <summary>
        /// Sends a message only when a diagnostics object exists; any failure while sending is
        /// discarded.
        /// </summary>
        private void m_DiagSendMsg(enumDiagMsgType MsgType, String Msg)
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    this.m_DiagObject.SendDiagMsg(0.0, (int)MsgType, Msg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like m_DiagSendMsg, but when _bTrace is true it also writes the message with a
        /// "ClipArchive::" prefix to System.Diagnostics.Trace, and it does so even when no
        /// diagnostics object exists.
        /// </summary>
        private void m_DiagSendMsgEx(enumDiagMsgType _MsgType, String _Msg, bool _bTrace)
        {
            try
            {
                if (this.m_DiagObject != null)
                {
                    this.m_DiagObject.SendDiagMsg(0.0, (int)_MsgType, _Msg);
                }
                if (_bTrace == true)
                {
                    String TmpStr = String.Format("ClipArchive::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(TmpStr);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion Diagnostics calls

        #region CloudViewShare Properties
        internal Guid Id
        {
            get { return (this.m_Id); }
        }

        internal String Name
        {
            get { return (this.m_Name); }
        }

        /// <summary>
        /// ToArray copies the values into a new array, so callers can iterate it while the
        /// dictionary changes; the CloudViewShareUsers objects in it are the same ones the share
        /// holds.
        /// </summary>
        internal CloudViewShareUsers[] ShareUsers
        {
            get { return (this.m_ShareUsers.Values.ToArray()); }
        }

        /// <summary>
        /// Only stored here; this class does not read it.
        /// </summary>
        internal bool MarkedForDeletion
        {
            get { return (this.m_bMarkedForDeletion); }
            set { this.m_bMarkedForDeletion = value; }
        }
        #endregion CloudViewShare Properties

        #region Internal calls - called only by the WcfServiceCloudView
        /// <summary>
        /// Raises the holder count by one and publishes the new value to diagnostics.
        /// </summary>
        internal void i_AddRef()
        {
            String Msg;
            try
            {
                this.m_RefCnt++;
                this.m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, this.m_RefCnt);
            }
            catch (Exception e)
            {
                Msg = String.Format("i_AddRef() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Returns true only when the decrement lands exactly on 0. For example, a count of 2 gives
        /// 1 and false, and a count of 1 gives 0 and true, which tells the caller it held the last
        /// reference; a count already at 0 goes to -1 and returns false.
        /// </summary>
        internal bool i_ReleaseRef()
        {
            String Msg;
            bool bRetVal = false;
            try
            {
                this.m_RefCnt--;
                if (this.m_RefCnt == 0)
                {
                    bRetVal = true;
                }
                this.m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, this.m_RefCnt);
            }
            catch (Exception e)
            {
                Msg = String.Format("i_ReleaseRef() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (bRetVal);
        }

        /// <summary>
        /// The flag and the parent id must be stored before m_DiagCreateSvcs runs, because it reads
        /// both. Its return code is dropped, so callers cannot tell whether a diagnostics object
        /// was created; with _Enable false nothing is created.
        /// </summary>
        internal void i_DiagnosticsEnable(bool _Enable, double _ParentId, String _DiagName)
        {
            this.m_DiagnosticsEnabled = _Enable;
            this.m_DiagParentId = _ParentId;
            this.m_DiagCreateSvcs(_DiagName);
        }

        /// <summary>
        /// Returns Failure without touching the database when the folder is missing. Otherwise the
        /// share row, then the archive and then the users are loaded in turn, each step running
        /// only if the previous one returned Success, and the code of the last step that ran is
        /// returned.
        /// </summary>
        internal ReturnCodes.enumRetCodes i_Initialize(Guid _ShareId, string _DBConnection, bool _GetClips)
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                this.m_Id = _ShareId;
                this.m_DBConnection = _DBConnection;
                // For a share id 'g', the folder is the manager's Path with g.ToString() appended
                // as the final directory name.
                this.m_Path = Path.Combine(CloudViewShareManager.Instance.Path, this.m_Id.ToString());

                if (Directory.Exists(this.m_Path) == true)
                {
                    Msg = String.Format("i_Initialize() Id = {0}, GetClips = {1}\rPath = {2}, ", this.m_Id.ToString(), _GetClips.ToString(), this.m_Path);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                    m_DiagSetProperty((int)enumDiagProps.DP_ID, this.m_Id.ToString());
                    m_DiagSetProperty((int)enumDiagProps.DP_PATH, this.m_Path);

                    retCode = m_DB_Get_Share(this.m_Id);
                    if (retCode == ReturnCodes.enumRetCodes.Success)
                    {
                        // A new archive id is generated on each call, so a share initialized twice
                        // gets a different ClipArchiveId each time.
                        m_ClipArchiveId = Guid.NewGuid();
                        m_DiagSetProperty((int)enumDiagProps.DP_CLIP_ARCHIVE_ID, this.m_ClipArchiveId.ToString());
                        this.m_ClipArchive = new ClipArchiveShare();
                        // Diagnostics are configured before g_Initialize so the archive reports
                        // under this share's diagnostics entry from the start.
                        this.m_ClipArchive.g_Diagnostics(this.m_DiagnosticsEnabled, m_DiagId);
                        this.m_ClipArchive.DBConnection = this.m_DBConnection;
                        // The archive's own return value is cast to this enum; _GetClips is passed
                        // through unchanged from the caller.
                        retCode = (ReturnCodes.enumRetCodes)this.m_ClipArchive.g_Initialize(m_ClipArchiveId, this.m_Path, 1000000000ul, 40000ul, enumSrcClipType.CloudView, _GetClips);
                        if (retCode == ReturnCodes.enumRetCodes.Success)
                        {
                            ClipArchiveManager.Instance.i_ClipArchiveAdd(this.m_ClipArchive);
                            // Users are loaded last because each one is initialized against the
                            // archive that was just registered.
                            retCode = m_DB_Get_ShareUsers(this.m_Id, this.m_ClipArchive);
                        }
                    }
                }
                else
                {
                    Msg = String.Format("i_Initialize() Path = {0} does NOT exist", this.m_Path);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("i_Initialize() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (retCode);
        }


        /// <summary>
        /// _RetCode is set to Failure before dispatch, so a handler that throws, or does not find
        /// its user, still reports Failure. An unknown id returns a null reply with
        /// InvalidCommandId. Accept, decline and unsubscribe always return null bytes, and the
        /// other handlers return a serialized reply.
        /// </summary>
        internal byte[] i_Command(int _CommandId, byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            byte[] RetCmnd = null;

            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                switch ((enumCloudViewShareCommands)_CommandId)
                {
                    case enumCloudViewShareCommands.Name:
                        RetCmnd = this.m_CMND_Name(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.ClipArchiveId:
                        RetCmnd = this.m_CMND_ClipArchiveId(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.ShareUsers:
                        RetCmnd = this.m_CMND_UsersGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.UserAccept:
                        RetCmnd = this.m_CMND_UserAccept(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.UserDecline:
                        RetCmnd = this.m_CMND_UserDecline(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.UserUnsubscribe:
                        RetCmnd = this.m_CMND_UserUnsubscribe(_CmndReqByteArray, ref _RetCode);
                        break;

                    case enumCloudViewShareCommands.UsersAdd:
                        RetCmnd = this.m_CMND_UsersAdd(_CmndReqByteArray, ref _RetCode);
                        break;

                    default:
                        _RetCode = (int)ReturnCodes.enumRetCodes.InvalidCommandId;
                        break;
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("i_Command() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (RetCmnd);
        }

        /// <summary>
        /// Connects a new notifier and keeps it only when the status is Connected; it is then
        /// stored under its id (a repeated id overwrites the dictionary entry) and also registered
        /// with the archive, if one exists, so that archive events reach the same client.
        /// </summary>
        internal ReturnCodes.enumRetCodes i_NotifierAdd(Guid _NotifierId)
        {
            String Msg;
            ReturnCodes.enumRetCodes RetVal = ReturnCodes.enumRetCodes.Failure;
            ConnectServiceNotifierPostEvent TmpNotifier = null;

            try
            {
                TmpNotifier = new ConnectServiceNotifierPostEvent(_NotifierId);
                // Both options are set before Connect so they apply to the connection that Connect
                // opens.
                TmpNotifier.KeepConnectionAlive = true;
                TmpNotifier.SendConnectionStatus = true;
                WcfConnection.enumWcfConnectionStatus connectStatus = TmpNotifier.Connect();
                if (connectStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    lock (m_Notifiers) m_Notifiers[_NotifierId] = TmpNotifier;
                    if (this.m_ClipArchive != null)
                    {
                        this.m_ClipArchive.g_NotifierAdd(_NotifierId);
                    }
                    Msg = String.Format("i_NotifierAdd() Notifier ID = {0} ConnectionStatus = {1}", _NotifierId.ToString(), connectStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    // The count is read after the lock is released, so a concurrent add or remove
                    // can make the published number slightly out of date.
                    m_DiagSetProperty((int)enumDiagProps.DP_NOTIFIER_NUM, m_Notifiers.Count());

                }
            }
            catch (Exception e)
            {
                Msg = String.Format("i_NotifierAdd() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (RetVal);
        }

        /// <summary>
        /// Disconnects, disposes and forgets the notifier, and also removes it from the archive.
        /// All of this happens under the m_Notifiers lock, so m_NotifierPostEvent cannot post to it
        /// in the middle; an unknown id changes nothing.
        /// </summary>
        internal ReturnCodes.enumRetCodes i_NotifierRemove(Guid _NotifierId)
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            ConnectServiceNotifierPostEvent TmpNotifier = null;

            try
            {
                lock (m_Notifiers)
                {
                    if (this.m_Notifiers.ContainsKey(_NotifierId) == true)
                    {
                        TmpNotifier = m_Notifiers[_NotifierId];
                        TmpNotifier.Disconnect();
                        TmpNotifier.Dispose();

                        m_Notifiers.Remove(_NotifierId);
                        if (this.m_ClipArchive != null)
                        {
                            this.m_ClipArchive.g_NotifierRemove(_NotifierId);
                        }
                        Msg = String.Format("i_NotifierRemove() Notifier ID = {0}", _NotifierId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                        m_DiagSetProperty((int)enumDiagProps.DP_NOTIFIER_NUM, m_Notifiers.Count());
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("i_NotifierRemove() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (retCode);
        }

        /// <summary>
        /// Serializes the event once and hands its id and bytes to m_NotifierPostEvent, which sends
        /// them to every connected notifier.
        /// </summary>
        internal void i_NotifierPostEvent(ByteArrayBase _NE_Event)
        {
            string Msg;
            try
            {
                this.m_NotifierPostEvent(_NE_Event.EventId, _NE_Event.ToByteArray());
            }
            catch (Exception e)
            {
                Msg = String.Format("i_NotifierPostEvent() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }


        /// <summary>
        /// Runs the deletion in order: each user's own i_Delete under the users lock, then the
        /// CloudShares row, then the share folder and all of its contents. The users stay in the
        /// dictionary and are released only by Dispose.
        /// </summary>
        internal ReturnCodes.enumRetCodes i_Delete()
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                lock (this.m_ShareUsers)
                {
                    foreach (CloudViewShareUsers _ShareUsers in m_ShareUsers.Values)
                    {
                        _ShareUsers.i_Delete();
                    }
                }
                m_DB_Delete();
                // The existence check avoids the DirectoryNotFoundException that Directory.Delete
                // throws when the folder is already gone.
                if (System.IO.Directory.Exists(this.m_Path) == true)
                {
                    System.IO.Directory.Delete(this.m_Path, true);
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("i_Delete() catch(Exception) = {0}", m_DiagId.ToString(), e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return (retCode);

        }

        /// <summary>
        /// Sends an invitation to _UserName only when the share row has EmailOnCreate set. The
        /// message carries a plain-text view and an HTML view, and the HTML text is chosen by
        /// whether m_DB_ExistingUser finds the address. Every failure is reported to diagnostics
        /// and is not thrown.
        /// </summary>
        internal void i_EmailSendCreate(string _UserName)
        {
            string Msg;
            string _Body = "";
            string _BodyHTML = "";
            try
            {
                if (this.m_EmailOnCreate == true)
                {
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient("smtp.sendgrid.net", 25);
                    System.Net.NetworkCredential credentials = new System.Net.NetworkCredential("SMTP_USERNAME_PLACEHOLDER", "SMTP_PASSWORD_PLACEHOLDER");

                    client.Credentials = credentials;

                    // With SpecifiedPickupDirectory, SmtpClient writes the message as a file into
                    // the manager's pickup folder instead of connecting out, so the host, port and
                    // credentials set above play no part in delivery.
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = CloudViewShareManager.Instance.MailPickupDirectory;

                    Msg = String.Format("m_EmailSendCreate() Recipient = {0}\rOwnerName = {1}", _UserName, this.m_OwnerName);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    // The using block disposes the message, and with it the alternate views added
                    // below, once Send returns or throws.
                    using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
                    {
                        // The message's own Body is left empty; the text travels only in the two
                        // alternate views, each of which has its own content type and transfer
                        // encoding.
                        mail.BodyEncoding = System.Text.Encoding.ASCII;
                        mail.IsBodyHtml = false;
                        mail.To.Add(_UserName);
                        mail.Subject = "ExampleCo VELVALIX CLOUDVIEW Share";
                        mail.Sender = new System.Net.Mail.MailAddress("cloud@exampleco.example", "ExampleCo CLOUDVIEW");
                        // The owner's user name must parse as a mail address; if it is empty or
                        // malformed, MailAddress throws and the catch below reports it, so nothing
                        // is sent.
                        mail.From = new System.Net.Mail.MailAddress(m_OwnerName);

                        _Body = _Body + "You have been invited to join a ExampleCo CLOUDVIEW share." + Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body = _Body + "Share Owner: " + m_OwnerName + Environment.NewLine;
                        _Body = _Body + "Share Name: " + this.m_Name + Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body = _Body + "Please open your VELVALIX Clip Viewer and login to the CLOUDVIEW service to accept or decline this share." + Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body = _Body + "If you do not have the VELVALIX Clip Viewer installed, visit the link below and register using this email address to access the share:" + Environment.NewLine;
                        _Body += "http://www.exampleco.example/velvalixclipviewer/Default.aspx";
                        _Body += Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body = _Body + "-----" + Environment.NewLine;
                        _Body = _Body + "ExampleCo LLC" + Environment.NewLine;
                        _Body = _Body + "100 Example Road, Ste 1" + Environment.NewLine;
                        _Body = _Body + "Exampleville, State 00000" + Environment.NewLine;
                        _Body += "+1 (555) 010-0100 | www.exampleco.example";
                        _Body += Environment.NewLine;
                        _Body += Environment.NewLine;
                        _Body += "This information is confidential and is for use by the intended recipient only. If you are not the intended recipient, please delete this message immediately.";

                        // The plain-text view is added first, so clients that cannot show HTML
                        // still have readable text.
                        System.Net.Mail.AlternateView plainView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(_Body, new System.Net.Mime.ContentType("text/plain; charset=UTF-8"));
                        plainView.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
                        mail.AlternateViews.Add(plainView);


                        // An address that already exists gets the accept-or-decline text; an
                        // unknown address gets the text that explains how to install the viewer
                        // and register.
                        if (this.m_DB_ExistingUser(_UserName) == true)
                        {
                            _BodyHTML = m_Email_ExistingUserBody();
                        }
                        else
                        {
                            _BodyHTML = m_Email_NewUserBody();
                        }
                        System.Net.Mail.AlternateView htmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(_BodyHTML, new System.Net.Mime.ContentType("text/html; charset=UTF-8"));
                        // Quoted-printable keeps long HTML lines and non-ASCII characters within
                        // mail line limits.
                        htmlView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
                        mail.AlternateViews.Add(htmlView);

                        client.Send(mail);
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_EmailSendCreate() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

        }
        #endregion Internal calls - called only by the WcfServiceCloudView

        #region Private/Protected calls - local use only
        /// <summary>
        /// Builds the HTML invitation for a recipient who already has an account. The owner and
        /// share names pass through HtmlEncode, so a share name such as A&amp;B appears as
        /// A&amp;amp;B and cannot break the markup.
        /// </summary>
        private string m_Email_ExistingUserBody()
        {
            string _BodyHTML = "";

            _BodyHTML += "<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">";
            _BodyHTML += "<html><head><title>ExampleCo Cloud View Share Created</title></head><body style='font-family: arial;'><p>";
            _BodyHTML += "<img src='http://www.exampleco.example/images/common/logo.jpg' alt='ExampleCo'>";
            _BodyHTML += "<br />";
            _BodyHTML += "You have been invited to join a ExampleCo CLOUDVIEW clip share to view high speed video clips.";

            _BodyHTML += "<br /><br />";
            _BodyHTML = _BodyHTML + "<b>Share Owner:</b> " + System.Net.WebUtility.HtmlEncode(m_OwnerName);
            _BodyHTML += "<br />";
            _BodyHTML = _BodyHTML + "<b>Share Name:</b> " + System.Net.WebUtility.HtmlEncode(this.m_Name);
            _BodyHTML += "<br /><br />";
            _BodyHTML += "Please open your VELVALIX Clip Viewer and login to the CLOUDVIEW service to accept or decline this share.";
            _BodyHTML += "<br /><br />";
            _BodyHTML += "</p>";

            _BodyHTML += "<hr>";
            _BodyHTML += "<font size=\"2\">ExampleCo LLC";
            _BodyHTML += "<br />";
            _BodyHTML += "100 Example Road, Ste 1, Exampleville, State, 00000";
            _BodyHTML += "<br />";
            _BodyHTML += "+1 (555) 010-0100 - www.exampleco.example</font>";
            _BodyHTML += "<br /><br /><font size=\"1\">This information is confidential and is for use by the intended recipient only. If you are not the intended recipient, please delete this message immediately.</font>";
            _BodyHTML += "</body></html>";

            return (_BodyHTML);
        }


        /// <summary>
        /// Builds the HTML invitation for a recipient with no account. The owner and share names
        /// are encoded the same way, and install-and-register instructions replace the request to
        /// log in.
        /// </summary>
        private string m_Email_NewUserBody()
        {
            string _BodyHTML = "";

            _BodyHTML += "<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">";
            _BodyHTML += "<html><head><title>ExampleCo Cloud View Share Created</title></head><body style='font-family: arial;'><p>";
            _BodyHTML += "<img src='http://www.exampleco.example/images/common/logo.jpg' alt='ExampleCo'>";
            _BodyHTML += "<br />";
            _BodyHTML += "You have been invited to join a ExampleCo CLOUDVIEW clip share to view high speed video clips.";
            _BodyHTML += "<br /><br />";
            _BodyHTML = _BodyHTML + "<b>Share Owner:</b> " + System.Net.WebUtility.HtmlEncode(m_OwnerName);
            _BodyHTML += "<br />";
            _BodyHTML = _BodyHTML + "<b>Share Name:</b> " + System.Net.WebUtility.HtmlEncode(this.m_Name);
            _BodyHTML += "<br /><br />";
            _BodyHTML += "To view these high speed video clips, install the VELVALIX Clip Viewer by visiting the link below and register using this email address. ";
            _BodyHTML += "Once installation and registration is complete, login to the CLOUDVIEW service and the shared clips will be available to view.";
            _BodyHTML += "<br /><br />";
            _BodyHTML += "http://www.exampleco.example/velvalixclipviewer/Default.aspx";
            _BodyHTML += "<br /><br />";
            _BodyHTML += "To learn more about ExampleCo VELVALIX and CLOUDVIEW, visit our website for more information:";
            _BodyHTML += "<br /><br />";
            _BodyHTML += "http://www.exampleco.example/ExampleCo-VELVALIX/CLOUDVIEW.aspx";

            _BodyHTML += "</p>";
            _BodyHTML += "<hr>";
            _BodyHTML += "<font size=\"2\">ExampleCo LLC";
            _BodyHTML += "<br />";
            _BodyHTML += "100 Example Road, Ste 1, Exampleville, State, 00000";
            _BodyHTML += "<br />";
            _BodyHTML += "+1 (555) 010-0100 - www.exampleco.example</font>";
            _BodyHTML += "<br /><br /><font size=\"1\">This information is confidential and is for use by the intended recipient only. If you are not the intended recipient, please delete this message immediately.</font>";
            _BodyHTML += "</body></html>";

            return (_BodyHTML);
        }

        /// <summary>
        /// Returns true when any ClipViewerUsers row's Email contains _UserName, because the value
        /// is wrapped in % wildcards for LIKE. It returns false when no row matches or when the
        /// query fails.
        /// </summary>
        private bool m_DB_ExistingUser(string _UserName)
        {
            bool NewUser = false;
            string Msg;
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(this.m_DBConnection))
                {
                    con.Open();
                    string _SQLCommand = ("SELECT * FROM ClipViewerUsers WHERE Email LIKE @Email");
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(_SQLCommand, con))
                    {
                        // The value goes in as a parameter, so characters in the name are not
                        // parsed as SQL, although % and _ inside it still act as LIKE wildcards.
                        cmd.Parameters.AddWithValue("@Email", "%" + _UserName + "%");
                        using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                NewUser = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DB_ExistingUser() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return (NewUser);
        }

        /// <summary>
        /// Copies owner id, timestamp, name and the e-mail flag from the first matching CloudShares
        /// row, then publishes them to diagnostics. Success is returned once the query runs,
        /// whether or not a row was found; with no row the fields keep their previous values.
        /// </summary>
        private ReturnCodes.enumRetCodes m_DB_Get_Share(Guid _ShareId)
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(this.m_DBConnection))
                {
                    con.Open();
                    String _SQLCommand = ("SELECT * FROM CloudShares WHERE ShareId=@ShareId");
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(_SQLCommand, con))
                    {
                        // The Guid is sent as its text form for the ShareId comparison.
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId.ToString());
                        using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The unbox to int requires the column to come back as a 32-bit
                                // integer; a different type throws InvalidCastException, which the
                                // catch turns into Failure.
                                m_OwnerId = (int)reader["OwnerId"];
                                m_TimeStamp = (DateTime)reader["Timestamp"];
                                m_Name = (string)reader["Name"];
                                m_EmailOnCreate = (bool)reader["EmailOnCreate"];
                            }
                            m_DiagSetProperty((int)enumDiagProps.DP_OWNER_ID, m_OwnerId);
                            m_DiagSetProperty((int)enumDiagProps.DP_NAME, m_Name);
                            m_DiagSetProperty((int)enumDiagProps.DP_TIMESTAMP, m_TimeStamp.ToString());
                            m_DiagSetProperty((int)enumDiagProps.DP_EMAIL_ON_CREATE, m_EmailOnCreate.ToString());
                            Msg = String.Format("m_DB_Get_Share() Name = {0}, Owner Id = {1}, EmailOnCreate = {2}", m_Name, m_OwnerId, m_EmailOnCreate.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                            retCode = ReturnCodes.enumRetCodes.Success;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DB_GetShare() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (retCode);
        }

        /// <summary>
        /// Builds a CloudViewShareUsers for each CloudShareUsers row of the share and keeps only
        /// those whose i_Initialize succeeds. The one flagged Owner supplies m_OwnerName, and if
        /// more than one is flagged, the last one read wins. Success is returned after all rows are
        /// read, even when there are none.
        /// </summary>
        private ReturnCodes.enumRetCodes m_DB_Get_ShareUsers(Guid _ShareId, ClipArchiveShare _ClipArchiveShare)
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(this.m_DBConnection))
                {
                    con.Open();
                    String _SQLCommand = ("SELECT * FROM CloudShareUsers WHERE ShareId=@ShareId");
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(_SQLCommand, con))
                    {
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId.ToString());
                        using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string _UserName = (string)reader["UserName"];
                                CloudViewShareUsers _NewUser = new CloudViewShareUsers();
                                // Diagnostics are enabled before i_Initialize, the same order this
                                // class uses for itself, so each user reports under this share
                                // from the start.
                                _NewUser.i_DiagnosticsEnable(m_DiagnosticsEnabled, this.m_DiagId, "User: " + _UserName);
                                if (_NewUser.i_Initialize(_UserName, _ShareId, m_DBConnection, _ClipArchiveShare) == ReturnCodes.enumRetCodes.Success)
                                {
                                    this.m_ShareUsers[_UserName] = _NewUser;
                                    if (_NewUser.Owner == true)
                                    {
                                        this.m_OwnerName = _NewUser.UserName;
                                        this.m_DiagSetProperty((int)enumDiagProps.DP_OWNER_NAME, m_OwnerName);
                                    }
                                }
                            }
                        }
                    }
                    retCode = ReturnCodes.enumRetCodes.Success;
                }
                // Published after the connection is closed, so it shows how many users were
                // actually kept, not how many rows were read.
                this.m_DiagSetProperty((int)enumDiagProps.DP_USER_CTR, m_ShareUsers.Count);
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DB_GetShare() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return (retCode);
        }

        /// <summary>
        /// Inserts a CloudShareUsers row as a pending, non-owner member, then builds the in-memory
        /// user, loads its clips and adds it to m_ShareUsers. The user object is returned even when
        /// its i_Initialize fails, but in that case it is not stored; null is returned only if an
        /// exception occurs before it is created.
        /// </summary>
        private CloudViewShareUsers m_DB_Insert_ShareUser(Guid _ShareId, String _UserName, ClipArchiveShare _ClipArchiveShare)
        {
            String Msg;
            CloudViewShareUsers TmpUser = null;

            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(this.m_DBConnection))
                {
                    con.Open();
                    string cmdText = "INSERT INTO CloudShareUsers (ShareId, UserName, Permission, Owner) VALUES (@ShareId, @UserName, @Permission, @Owner);";

                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(cmdText, con))
                    {
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId);
                        cmd.Parameters.AddWithValue("@UserName", _UserName);
                        cmd.Parameters.AddWithValue("@Owner", false);
                        cmd.Parameters.AddWithValue("@Permission", (int)UserPermissions.Pending);
                        cmd.ExecuteNonQuery();

                        TmpUser = new CloudViewShareUsers();
                        TmpUser.i_DiagnosticsEnable(m_DiagnosticsEnabled, this.m_DiagId, "User: " + _UserName);
                        if (TmpUser.i_Initialize(_UserName, _ShareId, this.m_DBConnection, _ClipArchiveShare) == ReturnCodes.enumRetCodes.Success)
                        {
                            // Clips are added only after i_Initialize succeeds, because they come
                            // from the archive the user is bound to.
                            TmpUser.i_AddClips();
                            this.m_ShareUsers[_UserName] = TmpUser;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DB_Insert_ShareUser() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return (TmpUser);
        }

        /// <summary>
        /// Deletes only the CloudShares row for m_Id and returns Success once the command has run,
        /// even if no row matched.
        /// </summary>
        private ReturnCodes.enumRetCodes m_DB_Delete()
        {
            String Msg;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(this.m_DBConnection))
                {
                    con.Open();
                    String _SQLCommand = "DELETE FROM CloudShares WHERE ShareId=@ShareId";
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(_SQLCommand, con))
                    {
                        cmd.Parameters.AddWithValue("@ShareId", m_Id.ToString());
                        cmd.ExecuteNonQuery();
                        retCode = ReturnCodes.enumRetCodes.Success;
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_DB_Delete() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (retCode);
        }

        #region Command functions
        /// <summary>
        /// The request bytes are not read; the reply carries the share name loaded by
        /// m_DB_Get_Share.
        /// </summary>
        protected byte[] m_CMND_Name(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REPLY_Name Reply = null;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reply = new CMND_CLOUD_VIEW_SHARE_REPLY_Name(this.m_Name);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_Name() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (Reply.ToByteArray());
        }

        /// <summary>
        /// The request bytes are not read; the reply carries the archive id generated in
        /// i_Initialize, which is Guid.Empty before that.
        /// </summary>
        protected byte[] m_CMND_ClipArchiveId(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId Reply = null;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reply = new CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId(this.m_ClipArchiveId);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_ClipArchiveId() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (Reply.ToByteArray());
        }

        /// <summary>
        /// Takes a snapshot of every user's name, share id, permission and owner flag under the
        /// users lock, so the list is consistent with itself even while users are being added.
        /// </summary>
        protected byte[] m_CMND_UsersGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet Reply = null;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reply = new CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet();
                lock (this.m_ShareUsers)
                {
                    foreach (CloudViewShareUsers _ShareUser in m_ShareUsers.Values)
                    {
                        Reply.AddUser(new CloudViewShare_User(_ShareUser.UserName, _ShareUser.ShareId, _ShareUser.Permission, _ShareUser.Owner));
                    }
                }
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_UsersGet() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (Reply.ToByteArray());
        }

        /// <summary>
        /// Parses the user name from the request. If that user belongs to the share, it stores
        /// i_Accept's result as the return code and posts an Accepted permission-change event to
        /// all connected notifiers. An unknown name leaves Failure, and no reply bytes are
        /// returned.
        /// </summary>
        protected byte[] m_CMND_UserAccept(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REQ_UserAccept Reqst;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reqst = new CMND_CLOUD_VIEW_SHARE_REQ_UserAccept((byte[])_CmndReqByteArray);
                lock (this.m_ShareUsers)
                {
                    // The lookup and the update run under the users lock, so an add or a snapshot
                    // cannot interleave with them.
                    if (this.m_ShareUsers.ContainsKey(Reqst.UserName) == true)
                    {
                        CloudViewShareUsers _User = m_ShareUsers[Reqst.UserName];
                        _RetCode = (int)_User.i_Accept();
                        NE_CloudViewShareUserPermissionChange _NewNotifierData = new NE_CloudViewShareUserPermissionChange(this.m_Id, Reqst.UserName, UserPermissions.Accepted);
                        this.m_NotifierPostEvent(_NewNotifierData.EventId, _NewNotifierData.ToByteArray());
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_UserPermissions() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (null);
        }

        /// <summary>
        /// Parses the user name from the request and, when the user belongs to the share, calls
        /// i_Decline. Only a result of 0 leads to a Declined event for the notifiers and to a
        /// removal request being raised.
        /// </summary>
        protected byte[] m_CMND_UserDecline(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REQ_UserDecline Reqst;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reqst = new CMND_CLOUD_VIEW_SHARE_REQ_UserDecline((byte[])_CmndReqByteArray);
                lock (this.m_ShareUsers)
                {
                    if (this.m_ShareUsers.ContainsKey(Reqst.UserName) == true)
                    {
                        CloudViewShareUsers _User = m_ShareUsers[Reqst.UserName];
                        _RetCode = (int)_User.i_Decline();
                        if (_RetCode == 0)
                        {
                            NE_CloudViewShareUserPermissionChange _NewNotifierData = new NE_CloudViewShareUserPermissionChange(this.m_Id, Reqst.UserName, UserPermissions.Declined);
                            this.m_NotifierPostEvent(_NewNotifierData.EventId, _NewNotifierData.ToByteArray());
                            // The removal request is raised on a new thread carrying the share id
                            // and user name, so this method returns without waiting for the
                            // handlers.
                            new System.Threading.Thread(e_ShareRemove).Start(new EventArgsCloudViewShareRemove(this.m_Id, Reqst.UserName));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_UserDecline() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (null);
        }

        /// <summary>
        /// Works like the decline handler, but calls i_Unsubscribe and posts the Unsubscibed
        /// permission.
        /// </summary>
        protected byte[] m_CMND_UserUnsubscribe(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe Reqst;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Reqst = new CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe((byte[])_CmndReqByteArray);
                lock (this.m_ShareUsers)
                {
                    if (this.m_ShareUsers.ContainsKey(Reqst.UserName) == true)
                    {
                        CloudViewShareUsers _User = m_ShareUsers[Reqst.UserName];
                        _RetCode = (int)_User.i_Unsubscribe();
                        if (_RetCode == 0)
                        {
                            NE_CloudViewShareUserPermissionChange _NewNotifierData = new NE_CloudViewShareUserPermissionChange(this.m_Id, Reqst.UserName, UserPermissions.Unsubscibed);
                            this.m_NotifierPostEvent(_NewNotifierData.EventId, _NewNotifierData.ToByteArray());
                            // As in the decline path, the removal handlers run on their own thread
                            // with this share's id and the departing user's name.
                            new System.Threading.Thread(e_ShareRemove).Start(new EventArgsCloudViewShareRemove(this.m_Id, Reqst.UserName));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_UserDecline() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (null);
        }

        /// <summary>
        /// Thread entry point for the removal request: it passes the boxed arguments to the
        /// subscribers and discards any exception they throw, because an unhandled exception on a
        /// thread started this way would end the process.
        /// </summary>
        public void e_ShareRemove(Object _Param)
        {
            try
            {
                if (m_ShareRemoveHandler != null) m_ShareRemoveHandler(this, (EventArgsCloudViewShareRemove)_Param);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds each requested name that is not already a member. For each one it inserts the
        /// database row, adds the user to both the reply and a single UsersAdded event, tells that
        /// user's CloudView if one is found, and sends the invitation. Names that already exist are
        /// skipped, so a request of a and b where a is already a member adds only b; if every name
        /// is skipped the code stays Failure.
        /// </summary>
        protected byte[] m_CMND_UsersAdd(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String Msg;
            CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd Request = null;
            CMND_CLOUD_VIEW_SHARE_REPLY_UsersAdd Reply = null;
            NE_CloudViewShareUsersAdded NE_Msg = null;
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            try
            {
                Request = new CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd((byte[])_CmndReqByteArray);
                Reply = new CMND_CLOUD_VIEW_SHARE_REPLY_UsersAdd();
                NE_Msg = new NE_CloudViewShareUsersAdded(this.Id);

                Msg = String.Format("m_CMND_UsersAdd()");
                lock (this.m_ShareUsers)
                {
                    foreach (String _UserName in Request.UserNames)
                    {
                        if (this.m_ShareUsers.ContainsKey(_UserName) == false)
                        {
                            // The new user is stored in m_ShareUsers inside m_DB_Insert_ShareUser,
                            // which is still under the users lock taken above.
                            CloudViewShareUsers _NewUser = this.m_DB_Insert_ShareUser(this.Id, _UserName, this.m_ClipArchive);
                            CloudViewShare_User _NewShareUser = new CloudViewShare_User(_NewUser.UserName, _NewUser.ShareId, _NewUser.Permission, _NewUser.Owner);
                            Msg += String.Format("\rUserName = {0}, ShareId = {1}, Permissions = {2}, Owner = {3}", _NewUser.UserName, _NewUser.ShareId, _NewUser.Permission.ToString(), _NewUser.Owner);
                            Reply.AddUser(_NewShareUser);
                            NE_Msg.AddUser(_NewShareUser);
                            // A lookup result of null is skipped; otherwise the user's own
                            // CloudView is told about the share through i_ShareNew.
                            CloudView _User = CloudViewManager.Instance.i_CloudViewGetByUserName(_NewUser.UserName);
                            if (_User != null)
                            {
                                _User.i_ShareNew(this.Id);
                            }
                            // The invitation is sent only if the share row has EmailOnCreate set,
                            // and a mail failure is reported inside i_EmailSendCreate instead of
                            // stopping the loop.
                            this.i_EmailSendCreate(_UserName);
                            _RetCode = (int)ReturnCodes.enumRetCodes.Success;
                        }
                    }
                }

                // The combined event is posted after the users lock is released, and it is posted
                // even when no user was added.
                this.m_NotifierPostEvent(NE_Msg.EventId, NE_Msg.ToByteArray());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
            }
            catch (Exception e)
            {
                Msg = String.Format("m_CMND_UsersAdd() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return (Reply.ToByteArray());
        }
        #endregion Command functions

        /// <summary>
        /// Sends the same event to every notifier whose status is Connected and skips the others.
        /// It holds the notifiers lock so that add, remove and Dispose cannot change the dictionary
        /// during the loop; exceptions go to the caller.
        /// </summary>
        protected void m_NotifierPostEvent(int _EventId, byte[] _Event)
        {
            lock (this.m_Notifiers)
            {
                foreach (ConnectServiceNotifierPostEvent _Notifier in this.m_Notifiers.Values)
                {
                    if (_Notifier.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        _Notifier.PostEvent(_EventId, _Event);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes every user and empties the dictionary under the users lock, so no handler can
        /// find a disposed user afterwards.
        /// </summary>
        private void m_ShareUsersRelease()
        {
            String Msg;
            try
            {
                lock (this.m_ShareUsers)
                {
                    foreach (CloudViewShareUsers _ShareUser in this.m_ShareUsers.Values)
                    {
                        _ShareUser.Dispose();
                    }
                    this.m_ShareUsers.Clear();
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_ShareUsersRelease() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Builds and sends an invitation straight over SMTP to the named host, on SmtpClient's
        /// default port 25. Unlike i_EmailSendCreate, it does not check m_EmailOnCreate and uses a
        /// single HTML body whatever the recipient's account status.
        /// </summary>
        internal void m_EmailSendCreate(string _UserName)
        {
            string Msg;
            string _Body = "";
            string _BodyHTML = "";
            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient("mail.exampleco.example");

                // Network delivery connects to the host at Send time, so a connection failure
                // throws inside Send and is reported by the catch below.
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                Msg = String.Format("m_EmailSendCreate() Recipient = {0}\rOwnerName = {1}", _UserName, this.m_OwnerName);
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
                {
                    mail.BodyEncoding = System.Text.Encoding.ASCII;
                    mail.IsBodyHtml = false;
                    mail.To.Add(_UserName);
                    mail.Subject = "Cloud View Share Created";
                    mail.Sender = new System.Net.Mail.MailAddress("cloud@exampleco.example", "ExampleCo Cloud");
                    // As in i_EmailSendCreate, the owner's user name must parse as a mail address,
                    // or no message is sent.
                    mail.From = new System.Net.Mail.MailAddress(m_OwnerName);

                    _Body = _Body + "You have been invited to join a ExampleCo Cloud View share." + Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body = _Body + "Share Owner: " + m_OwnerName + Environment.NewLine;
                    _Body = _Body + "Share Name: " + this.m_Name + Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body = _Body + "Please open the VELVALIX Clip Viewer and login to the CLOUD VIEW service to accept or decline this share." + Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body = _Body + "If you do not have the VELVALIX Clip Viewer installed, visit the link below and register using this email address to access the share:" + Environment.NewLine;
                    _Body += "http://www.exampleco.example/velvalixclipviewer/Default.aspx";
                    _Body += Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body = _Body + "-----" + Environment.NewLine;
                    _Body = _Body + "ExampleCo LLC" + Environment.NewLine;
                    _Body = _Body + "100 Example Road, Ste 1" + Environment.NewLine;
                    _Body = _Body + "Exampleville, State 00000" + Environment.NewLine;
                    _Body += "+1 (555) 010-0100 | www.exampleco.example";
                    _Body += Environment.NewLine;
                    _Body += Environment.NewLine;
                    _Body += "This information is confidential and is for use by the intended recipient only. If you are not the intended recipient, please delete this message immediately.";

                    System.Net.Mail.AlternateView plainView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(_Body, new System.Net.Mime.ContentType("text/plain; charset=UTF-8"));
                    plainView.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
                    mail.AlternateViews.Add(plainView);

                    _BodyHTML += "<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">";
                    _BodyHTML += "<html><head><title>ExampleCo Cloud View Share Created</title></head><body><p>";
                    _BodyHTML += "<img src='http://www.exampleco.example/images/common/logo.jpg' alt='ExampleCo'>";
                    _BodyHTML += "<br /><br />";
                    _BodyHTML += "You have been invited to join a ExampleCo Cloud View clip share.";
                    _BodyHTML += "<br /><br />";
                    // The owner and share names are HTML-encoded so that markup characters in them
                    // show as text.
                    _BodyHTML = _BodyHTML + "<b>Share Owner:</b> " + System.Net.WebUtility.HtmlEncode(m_OwnerName);
                    _BodyHTML += "<br />";
                    _BodyHTML = _BodyHTML + "<b>Share Name:</b> " + System.Net.WebUtility.HtmlEncode(this.m_Name);
                    _BodyHTML += "<br /><br />";
                    _BodyHTML += "Please open the VELVALIX Clip Viewer and login to the CLOUD VIEW service to accept or decline this share.";
                    _BodyHTML += "<br /><br />";
                    _BodyHTML += "If you do not have the VELVALIX Clip Viewer installed, visit the link below and register using this email address to access the share:";
                    _BodyHTML += "<br />";
                    _BodyHTML += "http://www.exampleco.example/velvalixclipviewer/Default.aspx";
                    _BodyHTML += "</p>";

                    _BodyHTML += "<hr>";
                    _BodyHTML += "ExampleCo LLC | 100 Example Road, Ste 1 | Exampleville | State | 00000";
                    _BodyHTML += "<br />";
                    _BodyHTML += "+1 (555) 010-0100 | www.exampleco.example";
                    _BodyHTML += "<br /><br /><font size=\"1\">This information is confidential and is for use by the intended recipient only. If you are not the intended recipient, please delete this message immediately.</font>";
                    _BodyHTML += "</body></html>";

                    System.Net.Mail.AlternateView htmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(_BodyHTML, new System.Net.Mime.ContentType("text/html; charset=UTF-8"));
                    htmlView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
                    mail.AlternateViews.Add(htmlView);
                    // Send blocks until the server accepts the message or throws; the using block
                    // then disposes the message and its views.
                    client.Send(mail);
                }
            }
            catch (Exception e)
            {
                Msg = String.Format("m_EmailSendCreate() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        #endregion
    }
}
