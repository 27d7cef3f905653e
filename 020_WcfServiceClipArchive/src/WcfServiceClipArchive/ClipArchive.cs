/*
 * Keeps an in-memory catalog of clip files found in one folder, keyed by clip Guid, and serves
 * numbered binary commands against it through i_Command, answering with serialized reply objects
 * and broadcasting change events to every registered notifier. Slow work is handed to dedicated
 * threads, each fed by a queue or dictionary and woken by a two-slot Exit/Start event array: clip
 * making, uploads, reformatting of imported raw clips, self-extracting zip export, folder moves,
 * copies, deletes and new-clip acknowledgements, plus a thread that saves the folder tree to a
 * file or a database. The catalog m_Clips is shared by all of these and is guarded by locking the
 * dictionary object itself. The expected call order is g_Diagnostics, then g_Initialize, then one
 * of the folders inits, and Dispose at the end to stop every thread.
 */
using ClipLocalApi;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using BraviVik;
using _calnoTo;
using _calnoTo.Images;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.Diagnostics;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using ManagedVariant;

namespace WcfServiceClipArchive
{
    /// <summary>
    /// Owns the catalog and all worker threads. Every worker is a plain new Thread, which is a
    /// foreground thread by default, and each loops in WaitHandle.WaitAny until its Exit slot is
    /// set by the matching release method, so Dispose has to run before those threads end.
    /// </summary>
    public class ClipArchive : IDisposable
    {
        /// <summary>
        /// Used only by m_DiagCreateSvcs to fetch the class factory of the diagnostics COM class;
        /// the pointer it returns carries a COM reference that the caller has to release.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        #region Private Vars

        /// <summary>
        /// Raw indexes into the diagnostics object's property list. m_DiagSetProperty passes these
        /// values straight through, so the order here has to match the order of the
        /// AddObjectProperty calls in m_DiagCreateProperties; NUM_DIAG_PROPS equals the count, 12,
        /// and is not used as an index.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR = 0,
            DP_INIT_COMPLETE,
            DP_ID,
            DP_LOCATION,
            DP_CLIP_PATH,
            DP_CLIP_CTR,
            DP_CLIP_FILE_SIZE_LIMIT,
            DP_DISK_SPACE_CLIPS_LIMIT,
            DP_DISK_SPACE_CLIPS_USED,
            DP_DISK_SPACE_CLIPS_AVAILABLE,
            DP_FOLDERS_LENGTH,
            DP_NOTIFIER_NUM,
            NUM_DIAG_PROPS
        }

        /// <summary>
        /// Archive identity given to g_Initialize; it is put into every notifier event so listeners
        /// can tell which archive an event came from.
        /// </summary>
        private Guid m_Id;
        /// <summary>
        /// Folder that m_ClipsInit scans, that copies are written into, that imports are resolved
        /// against and that each new ClipMaker is given.
        /// </summary>
        private string m_ClipPath;
        /// <summary>
        /// This default is overwritten by g_Initialize; the value is only handed on to each new
        /// ClipMaker.
        /// </summary>
        private UInt64 m_ClipFileSizeLimit = 1000000000;
        private string m_ComputerName;
        /// <summary>
        /// Treated as megabytes: m_DiskSpaceClipsUpdate converts the byte count of
        /// m_DiskSpaceClipsUsed to megabytes before dividing by it, and the diagnostics label calls
        /// it MBytes.
        /// </summary>
        private UInt64 m_DiskSpaceClipsLimit;
        /// <summary>
        /// Running byte total of cataloged clip sizes: raised by the scan, imports, copies,
        /// reformats and clip completions, and lowered by deletes of complete clips.
        /// </summary>
        private UInt64 m_DiskSpaceClipsUsed;
        /// <summary>
        /// Returned unchanged by command 21 and shown as the Location diagnostics property.
        /// </summary>
        private enumSrcClipType m_SrcClipType;

        #region Clips

        #region Folders
        /// <summary>
        /// Whole folder tree held as one string; loaded by a folders init, replaced by command 23,
        /// returned by command 22 and written back by the folders-update thread.
        /// </summary>
        private string m_Folders = string.Empty;
        /// <summary>
        /// Set by g_FoldersFileInit; t_FoldersFileUpdate overwrites this whole file on each update.
        /// </summary>
        private string m_FoldersFullFileName = string.Empty;

        /// <summary>
        /// Connection string and user key for the database variant; the user id stays -1 until
        /// g_FoldersDBInit sets it.
        /// </summary>
        private string m_FoldersDBConnection = string.Empty;
        private int m_FoldersDBUserId = -1;

        #endregion Folders

        #region Clips

        /// <summary>
        /// Catalog of known clips by clip id. Readers and writers lock this dictionary object;
        /// m_ClipsInit swaps in a new instance when a scan starts.
        /// </summary>
        protected Dictionary<Guid, ClipInfo> m_Clips;

        #endregion Clips

        #region ClipMaker

        /// <summary>
        /// -1 means no cap on queued makers; m_ThreadClipMakersCreate resets it to -1.
        /// </summary>
        private int m_ClipMakerLimit = -1;
        /// <summary>
        /// Guards the maker dictionary, the id list and both queues of finished makers; created by
        /// m_ThreadClipMakersCreate, so it is null before g_Initialize.
        /// </summary>
        private object m_ClipMakerLock;
        private Thread m_ClipMakerThread;
        /// <summary>
        /// Indexed by enumThreadClipMakerEvents. Exit sits at index 0 and WaitAny reports the
        /// lowest signalled index, so shutdown wins when Exit and Start are both set.
        /// </summary>
        private AutoResetEvent[] m_ClipMakerWO;
        /// <summary>
        /// Makers still in progress by clip id; the id list beside it keeps arrival order so
        /// t_ClipMaker always works on the oldest, at index 0.
        /// </summary>
        private Dictionary<Guid, ClipMaker> m_ClipMakerDictionary;
        private List<Guid> m_ClipMakerIdList;
        /// <summary>
        /// Finished makers held until disposal: m_ClipMakerUpdateQueue keeps at most ten successes,
        /// while failures stay until m_ThreadClipMakersRelease.
        /// </summary>
        private Queue<ClipMaker> m_ClipMakersSuccessQueue;
        private Queue<ClipMaker> m_ClipMakersFailureQueue;
        
        /// <summary>
        /// Slot numbers of m_ClipMakerWO; NumEvents sizes the array.
        /// </summary>
        enum enumThreadClipMakerEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }

        #endregion ClipMaker

        #region ClipsInit Thread

        /// <summary>
        /// Scan state: the manual-reset event stays set once the scan ends so every waiter is
        /// released, the flag is what command 27 reports, and the lock keeps command 26 from
        /// starting two scans.
        /// </summary>
        private Thread m_ClipsInitThread;
        private ManualResetEvent m_ClipsInitComplete;
        private bool m_bClipsInitComplete;
        private readonly object m_ClipsInitLock = new object();

        #endregion ClipsInit Thread

        #region ClipUpload

        /// <summary>
        /// -1 means no cap on queued uploads; the upload dictionary and list are keyed by each
        /// upload's destination id.
        /// </summary>
        private int m_ClipUploadLimit = -1;
        /// <summary>
        /// Guards the upload dictionary, id list and both finished-upload queues.
        /// </summary>
        private object m_ClipUploadLock;
        private Thread m_ClipUploadThread;
        /// <summary>
        /// Exit at index 0, Start at index 1, same layout as the maker events.
        /// </summary>
        private AutoResetEvent[] m_ClipUploadWO;
        private Dictionary<Guid, ClipUpload> m_ClipUploadDictionary;
        private List<Guid> m_ClipUploadIdList;
        /// <summary>
        /// Finished uploads held until disposal: ten successes at most, failures until
        /// m_ThreadClipUploadRelease.
        /// </summary>
        private Queue<ClipUpload> m_ClipUploadSuccessQueue;
        private Queue<ClipUpload> m_ClipUploadFailureQueue;

        enum enumThreadClipUploadEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }

        #endregion ClipUpload

        #region ReformatClip

        /// <summary>
        /// Guards the reformat dictionary and list; m_OnClipReformatCompleteHandler takes it before
        /// locking m_Clips.
        /// </summary>
        private object m_ReformatClipLock;
        /// <summary>
        /// Open ClipLocal objects for imported raw clips waiting for or undergoing reformat; the
        /// list holds their ClipInfo in arrival order and t_ReformatClip only starts the head.
        /// </summary>
        private Dictionary<Guid, ClipLocal> m_ReformatClipDictionary;
        private List<ClipInfo> m_ReformatClipInfoList;
        private Thread m_ReformatClipThread;
        private AutoResetEvent[] m_ReformatClipWO;

        enum enumThreadReformatClipEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }

        #endregion ReformatClip

        #region Thread Folders Update

        /// <summary>
        /// Shared by the file and database variants of the folders thread; whichever folders init
        /// ran last owns these two fields.
        /// </summary>
        private Thread m_FoldersUpdateThread;
        private AutoResetEvent[] m_FoldersUpdateWO;
        enum enumThreadFoldersUpdateEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }
        #endregion Thread Folders Update

        #region Thread Clip Move Folder Id

        private Thread m_ClipMoveThread;
        private AutoResetEvent[] m_ClipMoveWO;
        /// <summary>
        /// Pending moves keyed by target folder id; a second move to the same folder before the
        /// worker takes the entry replaces the earlier id array.
        /// </summary>
        private Dictionary<Guid, Guid[]> m_ClipMoveDictionary;
        enum enumThreadClipMoveEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }
        #endregion Thread Clip Move Folder Id

        #region Thread Copy Clips

        private Thread m_ClipCopyThread;
        private AutoResetEvent[] m_ClipCopyWO;
        /// <summary>
        /// Copy requests in arrival order; the queue object is also the lock for enqueue and
        /// dequeue.
        /// </summary>
        private Queue<CMND_CLIP_ARCHIVE_REQ_ClipCopy> m_ClipCopyQueue;
        enum enumThreadClipCopyEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }
        #endregion Thread Copy Clips

        #region Thread Delete Clips

        private Thread m_ClipDeleteThread;
        private AutoResetEvent[] m_ClipDeleteWO;
        /// <summary>
        /// Delete requests in arrival order; the queue object is also its own lock.
        /// </summary>
        private Queue<CMND_CLIP_ARCHIVE_REQ_ClipDelete> m_ClipDeleteQueue;
        enum enumThreadClipDeleteEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }
        #endregion Thread Delete Clips

        #region Thread Clip New Acknowledge

        protected Thread m_ClipNewAcknowledgeThread;
        protected AutoResetEvent[] m_ClipNewAcknowledgeWO;
        /// <summary>
        /// Raw request bytes for command 28; they are parsed on the worker thread, not when queued.
        /// </summary>
        protected Queue<Byte[]> m_ClipNewAcknowledgeQueue;
        protected enum enumThreadClipNewAcknowledgeEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }

        #endregion Thread Clip New Acknowledge

        #endregion Clips

        #region Notifiers

        /// <summary>
        /// Listeners by notifier id. The dictionary is also the lock for every broadcast, add and
        /// remove.
        /// </summary>
        private Dictionary<Guid, ConnectServiceNotifierPostEvent> m_Notifiers;        

        #endregion Notifiers

        #region ExportClips

        private Thread m_ExportClipsThread;
        private AutoResetEvent[] m_ExportClipsWO;
        /// <summary>
        /// Export requests waiting for the export thread; the queue object is its own lock.
        /// </summary>
        private Queue<CMND_CLIP_ARCHIVE_REQ_ExportClips> m_ExportClipsQueue;
        /// <summary>
        /// Key of the export now being built. t_ExportClips sets it when dequeuing, and
        /// m_OnZipProgress and m_ExportClipsMove read it to tag their events.
        /// </summary>
        private Guid m_ExportClipsCurrKey = Guid.Empty;
        /// <summary>
        /// Last whole percent posted for zip entry progress, used by m_OnZipProgress to avoid
        /// repeats.
        /// </summary>
        private Int64 m_ExportClipsFilePrecent;

        enum enumThreadExportClipsEvents
        {
            Exit = 0,
            Start,
            NumEvents
        }

        #endregion  ExportClips

        #region Diagnostics

        /// <summary>
        /// m_DiagObject stays null when diagnostics are off or creation failed, and every m_Diag
        /// helper then does nothing.
        /// </summary>
        bool m_DiagnosticsEnabled;
        /// <summary>
        /// Filled by DiagObjectCreate and passed to each ClipMaker and ClipUpload as their
        /// diagnostics parent.
        /// </summary>
        Double m_DiagId;
        System.Timers.Timer m_DiagTimer;
        DiagCollectionFactory m_DiagFactory;
        VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Heartbeat counter that the one-second timer writes into property 0.
        /// </summary>
        int m_DiagCtr;

        #endregion Diagnostics

        #endregion Private Vars

        #region Constructor and Dispose

        /// <summary>
        /// Only the notifier map and an empty catalog are built here; queues, locks, event arrays
        /// and threads come from g_Initialize, so commands that reach them earlier throw and are
        /// logged by the handlers or by i_Command.
        /// </summary>
        public ClipArchive()
        {

            m_Notifiers = new Dictionary<Guid, ConnectServiceNotifierPostEvent>();
            m_Clips = new Dictionary<Guid, ClipInfo>();
        }

        /// <summary>
        /// Disconnects and drops all notifiers first, then asks each worker thread to exit and
        /// joins it, and releases diagnostics last so errors raised while joining can still be
        /// reported. Each release method catches its own errors; an exception from the notifier
        /// loop skips every later step.
        /// </summary>
        public void Dispose()
        {
            string Msg;

            try
            {
                System.Diagnostics.Trace.WriteLine("ClipArchive::Dispose() enter");
                if (m_Notifiers.Count != 0)
                {
                    foreach (ConnectServiceNotifierPostEvent connectServiceNotifierPostEvent in m_Notifiers.Values)
                    {
                        connectServiceNotifierPostEvent.Disconnect();
                        connectServiceNotifierPostEvent.Dispose();
                    }
                    m_Notifiers.Clear();
                }
                
                // Each release sets the Exit slot and joins, so this blocks until that thread
                // finishes its current task; the export thread, for instance, empties its whole
                // queue before it checks for Exit again.
                m_ThreadClipMakersRelease();
                m_ThreadClipUploadRelease();
                m_ThreadReformatClipRelease();
                m_ThreadExportClipsRelease();
                m_ThreadFoldersUpdateRelease();
                m_ThreadClipMoveRelease();
                m_ThreadClipCopyRelease();
                m_ThreadClipDeleteRelease();
                m_ThreadClipNewAcknowledgeRelease();
                // Last, so the release calls above still have a diagnostics object to log to.
                m_DiagRelease();
                
                System.Diagnostics.Trace.WriteLine("ClipArchive::Dispose() leave");
            } catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::Dispose() catch (Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        #endregion Constructor and Dispose

        #region Imports

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FlushFileBuffers(IntPtr handle);
        #endregion Imports

        #region Properties

        /// <summary>
        /// Meaningful only after g_Initialize has stored the id.
        /// </summary>
        internal Guid Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// Taken from Environment.MachineName in g_Initialize and sent to each new ClipMaker.
        /// </summary>
        internal string ComputerName
        {
            get { return m_ComputerName; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Must run before g_Initialize: the properties set there, and the m_DiagId handed to
        /// makers and uploads, take effect only once the diagnostics object exists. The return
        /// value is 1 on every path, and failures only reach the trace.
        /// </summary>
        public Int32 g_Diagnostics(bool _DiagnosticsEnable, Double _DiagParentId)
        {
            Int32 iRetCode = 1;
            string Msg;

            try
            {
                m_DiagnosticsEnabled = _DiagnosticsEnable;
                // Creation is skipped inside m_DiagCreateSvcs when diagnostics are disabled.
                m_DiagCreateSvcs("WCF Clip Archive", _DiagParentId);
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::g_Diagnostics() Exception = {0}", exception.Message);
                System.Diagnostics.Trace.WriteLine(Msg);
            }
            return iRetCode;
        }

        /// <summary>
        /// Stores the settings, publishes them as diagnostics properties and starts eight worker
        /// threads; the folders thread is started later by a folders init. Returns 0 when all steps
        /// complete and 1 if any throws, in which case threads already started keep running.
        /// </summary>
        public Int32 g_Initialize(Guid _Id, string _ClipPath, UInt64 _ClipFileSizeLimit, UInt64 _DiskSpaceClipsLimit, enumSrcClipType _SrcClipType, bool _GetClips)
        {
            Int32 iRetCode = 1;
            string Msg;

            try
            {
                m_ComputerName = Environment.MachineName;
                m_Id = _Id;
                m_SrcClipType = _SrcClipType;
                m_ClipPath = _ClipPath;
                m_ClipFileSizeLimit = _ClipFileSizeLimit;
                m_DiskSpaceClipsLimit = _DiskSpaceClipsLimit;

                // These calls do nothing unless g_Diagnostics already created the diagnostics
                // object.
                m_DiagSetProperty((int)enumDiagProps.DP_ID, m_Id.ToString());
                m_DiagSetProperty((int)enumDiagProps.DP_LOCATION, m_SrcClipType.ToString());
                m_DiagSetProperty((int)enumDiagProps.DP_CLIP_PATH, m_ClipPath);
                m_DiagSetProperty((int)enumDiagProps.DP_CLIP_FILE_SIZE_LIMIT, m_ClipFileSizeLimit);
                m_DiagSetProperty((int)enumDiagProps.DP_DISK_SPACE_CLIPS_LIMIT, m_DiskSpaceClipsLimit);

                Msg = string.Format("g_Initialize() Id = {0}, GetClips = {1}", m_Id.ToString(), _GetClips.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                // Every queue, lock and event array is created together with its thread here,
                // which is why commands that use them only work after this point.
                m_ThreadReformatClipCreate();
                m_ThreadClipMakersCreate();
                m_ThreadExportClipsCreate();
                m_ThreadClipUploadCreate();
                m_ThreadClipMoveCreate();
                m_ThreadClipCopyCreate();
                m_ThreadClipDeleteCreate();
                m_ThreadClipNewAcknowledgeCreate();

                // _GetClips also serves as the synchronous flag, so a requested scan always blocks
                // this call until the catalog is built; otherwise the catalog stays empty until
                // command 26 asks for a scan.
                if (_GetClips)
                {
                    m_ThreadClipsInitCreate(_GetClips);
                }
                iRetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::g_Initialize() Exception = {0}", exception.Message);
                System.Diagnostics.Trace.WriteLine(Msg);
            }
            return iRetCode;
        }

        /// <summary>
        /// Loads the folder string from the given file when it exists, then starts the thread that
        /// rewrites that file whenever command 23 changes the folders. An exception before the last
        /// step is logged and leaves no update thread running.
        /// </summary>
        public void g_FoldersFileInit(string _FilePath, string _FileName)
        {
            string Msg = string.Empty;

            try
            {
                m_FoldersFullFileName = Path.Combine(_FilePath, _FileName);
                // A missing file leaves m_Folders as it was, empty on a new instance; the update
                // thread creates the file on the first change.
                if (File.Exists(m_FoldersFullFileName))
                {
                    StreamReader textReader = new StreamReader(m_FoldersFullFileName);
                    m_Folders = textReader.ReadToEnd();
                    textReader.Close();
                }
                m_DiagSetProperty((int)enumDiagProps.DP_FOLDERS_LENGTH, m_Folders.Length);
                Msg = string.Format("g_FoldersFileInit() Full File Name = {0} string length = {1}", m_FoldersFullFileName, m_Folders.Length.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                // Replaces m_FoldersUpdateWO and m_FoldersUpdateThread, so calling both folders
                // inits leaves only the later thread reachable from Dispose.
                m_ThreadFoldersFileUpdateCreate();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("g_FoldersFileInit() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Reads the user's folder string from User_FolderString with a parameterized query, then
        /// starts the thread that upserts the string on every change. An exception, such as a
        /// failed connection, is logged and no update thread is started.
        /// </summary>
        public void g_FoldersDBInit(string _DBConnection, int _UserId)
        {
            string Msg = string.Empty;

            try
            {
                m_FoldersDBConnection = _DBConnection;
                m_FoldersDBUserId = _UserId;

                // The using blocks close the reader, command and connection even when a step
                // throws.
                using (SqlConnection connect = new SqlConnection(m_FoldersDBConnection))
                {
                    connect.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM User_FolderString WHERE UserId=@UserId", connect))
                    {
                        cmd.Parameters.AddWithValue("@UserId", m_FoldersDBUserId);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // If several rows match, each overwrites m_Folders and the last one
                            // read wins; with no row m_Folders keeps its previous value.
                            while (reader.Read())
                            {
                                // The string cast throws for a database null, which the catch
                                // logs, and the update thread is then not started.
                                m_Folders = (string)reader["FolderXmlString"];
                            }
                        }
                    }
                }

                m_DiagSetProperty((int)enumDiagProps.DP_FOLDERS_LENGTH, m_Folders.Length);
                Msg = string.Format("g_FoldersDBInit() UserId = {0}, Folders Length = {1}",
                    _UserId.ToString(), m_Folders.Length.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                m_ThreadFoldersDBUpdateCreate();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("g_FoldersDBInit() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates a connection that keeps itself alive and reports its status, tries to connect
        /// once, and stores it whatever the outcome, replacing any entry with the same id.
        /// </summary>
        public enumRetCodes g_NotifierAdd(Guid _NotifierId)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            ConnectServiceNotifierPostEvent connectServiceNotifierPostEvent = null;

            try
            {
                connectServiceNotifierPostEvent = new ConnectServiceNotifierPostEvent(_NotifierId);
                connectServiceNotifierPostEvent.KeepConnectionAlive = true;
                connectServiceNotifierPostEvent.SendConnectionStatus = true;
                
                enumWcfConnectionStatus _wcfConnectionStatus = connectServiceNotifierPostEvent.Connect();
                // Kept also when not yet connected: m_NotifierPostEvent connects it again.
                lock (m_Notifiers)
                {
                    m_Notifiers[_NotifierId] = connectServiceNotifierPostEvent;
                }
                // The count property is refreshed only when this first connect succeeds, so it can
                // lag behind the number of stored notifiers.
                if (_wcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    Msg = string.Format("i_NotifierAdd() Notifier ID = {0} ConnectionStatus = {1}", _NotifierId.ToString(), _wcfConnectionStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    m_DiagSetProperty((int)enumDiagProps.DP_NOTIFIER_NUM, m_Notifiers.Count());
                }
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("i_NotifierAdd() catch(Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return rc;
        }

        /// <summary>
        /// Disconnects and disposes the notifier while holding m_Notifiers, so no broadcast can be
        /// using it at that moment; an unknown id does nothing.
        /// </summary>
        public enumRetCodes g_NotifierRemove(Guid _NotifierId)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            ConnectServiceNotifierPostEvent connectServiceNotifierPostEvent = null;
            
            try
            {
                lock (m_Notifiers)
                {
                    if (m_Notifiers.ContainsKey(_NotifierId))
                    {
                        connectServiceNotifierPostEvent = (ConnectServiceNotifierPostEvent)m_Notifiers[_NotifierId];
                        connectServiceNotifierPostEvent.Disconnect();
                        connectServiceNotifierPostEvent.Dispose();
                        m_Notifiers.Remove(_NotifierId);
                        Msg = string.Format("i_NotifierRemove() Notifier ID = {0}", _NotifierId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                        m_DiagSetProperty((int)enumDiagProps.DP_NOTIFIER_NUM, m_Notifiers.Count());
                    }
                }
            } 
            catch (System.Exception exception) 
            {
                Msg = string.Format("i_NotifierRemove() catch(Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return rc;
        }

        /// <summary>
        /// Membership test of the catalog under its lock.
        /// </summary>
        internal bool i_DoesClipExist(Guid _Id)
        {
            bool located = false;
            lock (m_Clips)
            {
                if (m_Clips.ContainsKey(_Id))
                {
                    located = true;
                }
            }
            return located;
        }

        /// <summary>
        /// Returns the catalog path and sets Success, or returns an empty string with Failure when
        /// the id is not cataloged.
        /// </summary>
        internal string i_ClipFileNameGet(Guid _Id, ref enumRetCodes _RetCode)
        {
            ClipInfo clipInfo;
            string FileName = "";
            
            _RetCode = enumRetCodes.Failure;

            lock (m_Clips)
            {
                if (m_Clips.ContainsKey(_Id))
                {
                    clipInfo = m_Clips[_Id];
                    FileName = clipInfo.FullFileName;
                    _RetCode = enumRetCodes.Success;
                }
            }

            return FileName;
        }

        /// <summary>
        /// Routes a numbered request to its handler and returns that handler's reply bytes, which
        /// are null for commands that only act. _RetCode starts at 1 and handlers set 0 on success;
        /// ids without a case, such as 1, 3 or 4, get 3 and a null reply. An exception escaping a
        /// handler is logged and yields a null reply with whatever code the handler last set.
        /// </summary>
        internal virtual Byte[] i_Command(Int32 _CommandId, Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            Byte[] CmndRepByteArray = null;

            _RetCode = 1;
            try
            {
                switch (_CommandId)
                {
                    case 0:
                        CmndRepByteArray = m_CMND_IdGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 2:
                        CmndRepByteArray = m_CMND_ComputerNameGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 5:
                        CmndRepByteArray = m_CMND_MakeClip(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 6:
                        CmndRepByteArray = m_CMND_ClipCommentChange(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 7:
                        CmndRepByteArray = m_CMND_ClipGroupCommentChange(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 8:
                        CmndRepByteArray = m_CMND_ClipDelete(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 9:
                        CmndRepByteArray = m_CMND_UsbDevicesGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 10:
                        CmndRepByteArray = m_CMND_ExportClips(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 11:
                        CmndRepByteArray = m_CMND_ClipAbort(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 12:
                        CmndRepByteArray = m_CMND_ClipsGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 13:
                        CmndRepByteArray = m_CMND_DiskSpaceClipsGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 14:
                        CmndRepByteArray = m_CMND_ClipImport(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 15:
                        CmndRepByteArray = m_CMND_PathGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 16:
                        CmndRepByteArray = m_CMND_ClipUpload(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 17:
                        CmndRepByteArray = m_CMND_ClipNew(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 18:
                        CmndRepByteArray = m_CMND_ClipComplete(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 19:
                        CmndRepByteArray = m_CMND_ClipPercentComplete(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 20:
                        CmndRepByteArray = m_CMND_ClipAbortUpload(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 21:
                        CmndRepByteArray = m_CMND_SrcClipTypeGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 22:
                        CmndRepByteArray = m_CMND_FoldersGet(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 23:
                        CmndRepByteArray = m_CMND_FoldersUpdate(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 24:
                        CmndRepByteArray = m_CMND_ClipMove(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 25:
                        CmndRepByteArray = m_CMND_ClipCopy(_CmndReqByteArray, ref _RetCode);
                        break;

                    // 27 only reports whether the scan finished; 26 starts a scan when none has
                    // finished or is running. Their order in the switch has no effect.
                    case 27:
                        CmndRepByteArray = m_CMND_ClipsInitComplete(_CmndReqByteArray, ref _RetCode);
                        break;
                    case 26:
                        CmndRepByteArray = m_CMND_ClipsInitRequest(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 28:
                        CmndRepByteArray = m_CMND_ClipNewAcknowledge(_CmndReqByteArray, ref _RetCode);
                        break;

                    case 31:
                        CmndRepByteArray = m_CMND_DataLinkTest(_CmndReqByteArray, ref _RetCode);
                        break;

                    // 3 marks a command id this archive does not handle, as distinct from 1 for a
                    // handled command that failed.
                    default:
                        _RetCode = 3;
                        break;
                }
            } 
            catch (System.Exception exception) 
            { 
                Msg = string.Format("g_Command() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepByteArray;
        }

        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// Raised by a ClipMaker when its clip is started; records and announces the clip through
        /// v_ClipNew, so an override of v_ClipNew also sees clips made by makers.
        /// </summary>
        private void m_OnClipCreateHandler(object Sender, EventArgsClipCreate e)
        {
            string Msg;

            try
            {
                v_ClipNew(e.ClipId, e.ClipFilePath, e.ClipFileName,
                    e.ClipStatus, e.ClipType, e.ClipMarkerTime, e.ClipOriginalLocation,
                    e.ClipComment, e.ClipPercentComplete, e.ClipGroupId, e.ClipGroupComment, e.ClipFolderId, e.ClipNew);
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_OnClipCreateHandler() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Passes a maker's progress to the catalog entry and to listeners as event 109.
        /// </summary>
        private void m_OnClipPercentCompleteHandler(object Sender, EventArgsClipBase e)
        {
            string Msg;

            try
            {
                m_ClipPercentComplete(e.ClipId, e.ClipPercentComplete);
            } 
            catch (System.Exception exception) 
            {
                Msg = string.Format("m_OnClipPercentCompleteHandler() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Records the final state through m_ClipComplete, then retires the maker: it leaves the
        /// active dictionary and list and goes to the success or failure queue according to its
        /// status.
        /// </summary>
        private void m_OnClipCompleteHandler(object Sender, EventArgsClipComplete e)
        {
            string Msg;
            ClipMaker clipMaker = null;

            try
            {
                m_ClipComplete(e.ClipId, e.ClipStatus, e.ClipPercentComplete,
                    e.ClipSize, e.ClipPixelType, e.ClipWidthMax, e.ClipHeightMax, e.ClipImageSizeMax, e.ClipDefaultImage);

                lock (m_ClipMakerLock)
                {
                    if(m_ClipMakerDictionary.ContainsKey(e.ClipId))
                    {
                        clipMaker = m_ClipMakerDictionary[e.ClipId];
                        m_ClipMakerDictionary.Remove(e.ClipId);
                        m_ClipMakerIdList.Remove(e.ClipId);
                        m_ClipMakerUpdateQueue(clipMaker);
                    }

                    // Set even when the id was not found; waking t_ClipMaker is what starts the
                    // next queued maker, which otherwise would wait for the next MakeClip command.
                    m_ClipMakerWO[(int)enumThreadClipMakerEvents.Start].Set();    
                }
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_OnClipCompleteHandler() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Turns DotNetZip save progress into notifier events tagged with m_ExportClipsCurrKey: 114
        /// when the whole archive starts and completes, 115 before and after each entry, 134 for
        /// bytes read within an entry. Entry events carry the export key in both id positions.
        /// </summary>
        private void m_OnZipProgress(object sender, SaveProgressEventArgs e)
        {
            NE_ExportClipsZipFileStatus NEExportClipsZipFileStatus = null;
            NE_ExportClipsZipFileAddStatus NEExportClipsZipFileAddStatus = null;
            NE_ExportClipsZipFileAddPercent NEExportClipsZipFileAddPercent = null;
            double percent;

            if (e.EventType == ZipProgressEventType.Saving_Started)
            {
                NEExportClipsZipFileStatus = new NE_ExportClipsZipFileStatus(
                    m_Id, m_ExportClipsCurrKey, enumExportClipStatus.Started);
                m_NotifierPostEvent(114, NEExportClipsZipFileStatus.ToByteArray());
            }
            if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                NEExportClipsZipFileStatus = new NE_ExportClipsZipFileStatus(
                    m_Id, m_ExportClipsCurrKey, enumExportClipStatus.Complete);
                m_NotifierPostEvent(114, NEExportClipsZipFileStatus.ToByteArray());
            }
            if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
            {
                NEExportClipsZipFileAddStatus = new NE_ExportClipsZipFileAddStatus(
                    m_Id, m_ExportClipsCurrKey, m_ExportClipsCurrKey, enumExportClipStatus.Started);
                m_NotifierPostEvent(115, NEExportClipsZipFileAddStatus.ToByteArray());
            }
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                NEExportClipsZipFileAddStatus = new NE_ExportClipsZipFileAddStatus(
                    m_Id, m_ExportClipsCurrKey, m_ExportClipsCurrKey, enumExportClipStatus.Complete);
                m_NotifierPostEvent(115, NEExportClipsZipFileAddStatus.ToByteArray());
            }
            // Progress is thinned: an event goes out only when the whole percent differs from the
            // last one sent and the exact percent is an even integer. With 8,000,000 bytes total,
            // 4,000,000 read gives 50.0 and is posted, 5,000,000 gives 62.5 and is skipped, and
            // 6,000,000 gives 75.0 and is skipped as odd.
            if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
            {
                percent = ((double)e.BytesTransferred / e.TotalBytesToTransfer) * 100;
                if((Int64)percent != m_ExportClipsFilePrecent)
                {
                    if(percent % 2 == 0)
                    {
                        m_ExportClipsFilePrecent = (Int64)percent;
                        NEExportClipsZipFileAddPercent = new NE_ExportClipsZipFileAddPercent(
                            m_Id, m_ExportClipsCurrKey, m_ExportClipsCurrKey, e.BytesTransferred, e.TotalBytesToTransfer);
                        m_NotifierPostEvent(134, NEExportClipsZipFileAddPercent.ToByteArray());
                    }
                }
            }
        }

        /// <summary>
        /// Progress from a reformatting ClipLocal: updates the catalog entry if it is still present
        /// and posts event 109 either way, with the percentage cast to Int32.
        /// </summary>
        private void m_OnClipReformatPercentCompleteHandler(object _Sender, ClipReformatPercentCompleteEventArgs _Event)
        {
            string Msg;
            ClipInfo clipInfo;
            NE_ClipPercentComplete neClipPercentComplete;

            try
            {
                lock (m_Clips)
                {
                    if (m_Clips.ContainsKey(_Event.m_Id))
                    {
                        // The entry is read, changed and stored back under the same key, so the
                        // change holds whether ClipInfo is a value or a reference type.
                        clipInfo = m_Clips[_Event.m_Id];
                        clipInfo.PercentComplete = (Int32)_Event.m_Percentage;
                        m_Clips[_Event.m_Id] = clipInfo;
                    }
                }

                neClipPercentComplete = new NE_ClipPercentComplete(
                    m_Id, _Event.m_Id, (int)_Event.m_Percentage);
                m_NotifierPostEvent(109, neClipPercentComplete.ToByteArray());
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_OnClipReformatPercentCompleteHandler() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Ends one reformat. On Abort the catalog entry is dropped; otherwise the entry gets the
        /// final sizes and format, the file is reopened to read a default image and to write the
        /// catalog's properties into it, and the size is added to disk use. Then the ClipLocal
        /// leaves the reformat collections, is closed, event 110 goes out and the reformat thread
        /// is woken for the next clip.
        /// </summary>
        private void m_OnClipReformatCompleteHandler(object _Sender, ClipReformatCompleteEventArgs _Event)
        {
            string Msg;
            ClipInfo clipInfo;
            ClipLocal clipLocal;
            byte[] byDefaultImage = null;
            CLIP_Open CLIPOpen;
            enumRetCodes rc;
            int index;
            NE_ClipComplete neClipComplete;
            enumDiagMsgType dmt;

            try
            {
                // Takes m_ReformatClipLock and then m_Clips; other code that needs both should
                // keep that order.
                lock (m_ReformatClipLock)
                {
                    if (m_ReformatClipDictionary.ContainsKey(_Event.m_Id))
                    {
                        clipLocal = m_ReformatClipDictionary[_Event.m_Id];
                        lock (m_Clips)
                        {
                            if (m_Clips.ContainsKey(_Event.m_Id))
                            {
                                clipInfo = m_Clips[_Event.m_Id];

                                if (_Event.m_Status == enumClipStatus.Abort)
                                {
                                    m_Clips.Remove(_Event.m_Id);
                                }
                                else
                                {
                                    clipInfo.Status = _Event.m_Status;
                                    clipInfo.PercentComplete = _Event.m_PercentComplete;
                                    clipInfo.Size = _Event.m_Size;
                                    clipInfo.PixelType = _Event.m_PixelType;
                                    clipInfo.MaxWidth = _Event.m_MaxWidth;
                                    clipInfo.MaxHeight = _Event.m_MaxHeight;
                                    clipInfo.MaxImageSize = _Event.m_MaxImageSize;
                                    clipInfo.DefaultImage = null;
                                    m_Clips[_Event.m_Id] = clipInfo;

                                    // The properties written below come from the catalog entry,
                                    // which holds the group, folder and comment given in the
                                    // import request, so the reformatted file carries them too.
                                    CLIPOpen = new CLIP_Open(Path.GetFileName(clipInfo.FullFileName), Path.GetDirectoryName(clipInfo.FullFileName), enumClipFlags.None);
                                    rc = clipLocal.Open(CLIPOpen);
                                    if (rc == enumRetCodes.Success)
                                    {
                                        // The default image is stored in the local only; the
                                        // catalog entry was already written back with DefaultImage
                                        // null, and the image reaches listeners through event 110.
                                        clipInfo.DefaultImage = byDefaultImage = m_DefaultImageGet(clipLocal, clipLocal.MarkerTime);
                                        clipLocal.WriteXmlValue("\\Properties", "Type", new Variant((Int32)clipInfo.Type));
                                        clipLocal.WriteXmlValue("\\Properties", "Location", new Variant(clipInfo.OriginalLocation));
                                        clipLocal.WriteXmlValue("\\Properties", "TimeStamp", new Variant(clipInfo.MarkerTime));
                                        clipLocal.WriteXmlValue("\\Properties", "Comment", new Variant(clipInfo.Comment));
                                        clipLocal.WriteXmlValue("\\Properties", "GroupId", new Variant(clipInfo.GroupId.ToString()));
                                        clipLocal.WriteXmlValue("\\Properties", "GroupComment", new Variant(clipInfo.GroupComment.ToString()));
                                        clipLocal.WriteXmlValue("\\Properties", "FolderId", new Variant(clipInfo.FolderId.ToString()));
                                    }
                                    // Only clips that were not aborted add to disk use.
                                    m_DiskSpaceClipsUsed += (UInt64)clipInfo.Size;
                                    m_DiskSpaceClipsUpdate();
                                }

                                m_ReformatClipDictionary.Remove(_Event.m_Id);
                                // The list and the dictionary are filled together in m_ClipImport,
                                // so the id found in the dictionary is expected in the list as
                                // well.
                                index = m_ReformatClipInfoList.FindIndex(_ClipInfoIndex =>
                                {
                                    if (_ClipInfoIndex.Id != _Event.m_Id)
                                    {
                                        return false;
                                    }
                                    return true;
                                });
                                m_ReformatClipInfoList.RemoveAt(index);
                            }
                        }

                        clipLocal.Close();
                        
                        // send clip complete
                        neClipComplete = new NE_ClipComplete(
                            m_Id, _Event.m_Id,
                            _Event.m_Status,
                            _Event.m_PercentComplete,
                            _Event.m_Size,
                            _Event.m_PixelType,
                            _Event.m_MaxWidth,
                            _Event.m_MaxHeight,
                            _Event.m_MaxImageSize,
                            byDefaultImage);
                        m_NotifierPostEvent(110, neClipComplete.ToByteArray());

                        // Negative statuses are logged as errors and the others as info.
                        dmt = _Event.m_Status < 0 ? enumDiagMsgType.Error : enumDiagMsgType.Info;
                        Msg = string.Format("m_OnClipReformatCompleteHandler() Clip Id = {0}, Clip Status = {1}",
                            _Event.m_Id.ToString(), _Event.m_Status.ToString());
                        m_DiagSendMsg(dmt, Msg);
                        // Wakes t_ReformatClip so the next queued clip starts.
                        m_ReformatClipWO[(int)enumThreadReformatClipEvents.Start].Set();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_OnClipReformatCompleteHandler() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Runs once a second on a timer thread and writes a rising counter into property 0 so a
        /// diagnostics viewer can see the archive is alive.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty(0, m_DiagCtr++);
            }
        }

        /// <summary>
        /// Logs a notifier connection-status change to diagnostics and also to the trace.
        /// </summary>
        private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            string Msg = string.Format("m_OnConnectionStatusHandler() {0} ConnectionStatus({1}) = {2}",
                    _Event.DiagName, _Event.WcfConnectionType, _Event.WcfConnectionStatus.ToString());
            m_DiagSendMsgEx(enumDiagMsgType.Info, Msg, true);
        }

        /// <summary>
        /// Upload counterpart of m_OnClipCompleteHandler: moves the finished upload to the success
        /// or failure queue and wakes t_ClipUpload so the next queued upload starts. Exceptions are
        /// dropped without logging.
        /// </summary>
        private void m_OnClipUploadCompleteHandler(object Sender, EventArgsClipUploadComplete e)
        {
            ClipUpload clipUpload = null;

            try
            {
                lock (m_ClipUploadLock)
                {
                    if (m_ClipUploadDictionary.ContainsKey(e.ClipId))
                    {
                        clipUpload = m_ClipUploadDictionary[e.ClipId];
                        m_ClipUploadDictionary.Remove(e.ClipId);
                        m_ClipUploadIdList.Remove(e.ClipId);
                        m_ClipUploadUpdateQueue(clipUpload);
                    }

                    m_ClipUploadWO[(int)enumThreadClipUploadEvents.Start].Set();
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Scan thread body. The completion flag is set before the event and the 143 broadcast, so
        /// anyone woken by either already reads true from command 27.
        /// </summary>
        private void t_ClipsInit()
        {
            m_DiagSendMsg(enumDiagMsgType.Info, "t_ClipsInit() BEGIN");
            m_ClipsInit();
            m_bClipsInitComplete = true;
            m_DiagSetProperty((int)enumDiagProps.DP_INIT_COMPLETE, m_bClipsInitComplete.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, string.Format("t_ClipsInit() FINISH ClipCount = {0}", m_Clips.Count.ToString()));

            m_ClipsInitComplete.Set();
            NE_ClipArchiveClipsInitComplete neClipArchiveClipsInitComplete = new NE_ClipArchiveClipsInitComplete(m_Id);
            m_NotifierPostEvent(143, neClipArchiveClipsInitComplete.ToByteArray());
        }

        /// <summary>
        /// Starts at most one maker per wake-up: the head of the id list, and only if it is not
        /// already making. Makers therefore run one after another, and the next starts when
        /// m_OnClipCompleteHandler removes the finished one and sets Start again.
        /// </summary>
        private void t_ClipMaker()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;
            ClipMaker clipMaker = null;
            
            // thread loop
            while (bRun == false)
            {
                // wait for an event
                EventId = WaitHandle.WaitAny(m_ClipMakerWO, -1);
                // 1 - event start
                if (EventId == (int)enumThreadClipMakerEvents.Start)
                {
                    try
                    {
                        // A Start that finds an empty list, or a busy head, does nothing and the
                        // thread waits again.
                        if (m_ClipMakerIdList.Count > 0)
                        {
                            Guid Id;
                            lock (m_ClipMakerLock)
                            {
                                Id = m_ClipMakerIdList[0];
                                clipMaker = m_ClipMakerDictionary[Id];
                                if (clipMaker.IsMaking == false)
                                {
                                    clipMaker.MakeClip();
                                }
                            }
                        }
                    } catch (System.Exception exception)
                    {
                        Msg = string.Format("t_ClipMaker() Exception = {0}", exception.Message);
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else if (EventId == (int)enumThreadClipMakerEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Empties the export queue one request at a time: builds an uncompressed self-extracting
        /// archive in the temp folder with the requested clips, a ClipList.txt of their file names
        /// and ClipImporter.exe, then hands it to m_ExportClipsMove, which copies it to the
        /// destination and deletes the temp file.
        /// </summary>
        private void t_ExportClips()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ExportClips CmndReqExportClips = null;
            Guid[] ClipIds = null;
            string ZipTempFullFileName;
            string ZipDestFullFileName;
            NE_ExportClipsZipFileStatus NEExportClipsZipFileStatus = null;

            // thread loop
            while (bRun == false)
            {
                // wait for an event
                EventId = WaitHandle.WaitAny(m_ExportClipsWO, -1);
                // 1 - event start export thread
                if (EventId == (int)enumThreadExportClipsEvents.Start)
                {
                    // The inner loop keeps going until the queue is empty, so Start signals that
                    // arrive meanwhile are covered by this same pass.
                    while (m_ExportClipsQueue.Count > 0)
                    {
                        try
                        {
                            lock (m_ExportClipsQueue)
                            {
                                CmndReqExportClips = m_ExportClipsQueue.Dequeue();
                                // Set under the same lock as the dequeue so progress handlers tag
                                // their events with the request now being built.
                                m_ExportClipsCurrKey = CmndReqExportClips.Key;
                            }
                            ClipIds = CmndReqExportClips.Clips;
                            // Built first under the temp folder with the requested name, then
                            // copied to ExportPath.
                            ZipTempFullFileName = Path.Combine(Path.GetTempPath(), CmndReqExportClips.ExportFileName);
                            ZipDestFullFileName = Path.Combine(CmndReqExportClips.ExportPath, CmndReqExportClips.ExportFileName);
                            Msg = string.Format("t_ExportClips() Export Path = {0}, Export File Name = {1}, Key = {2}\rZip Source File = {3}\rZip Dest File = {4}\r",
                                CmndReqExportClips.ExportPath, CmndReqExportClips.ExportFileName, CmndReqExportClips.Key.ToString(),
                                ZipTempFullFileName, ZipDestFullFileName);
                            m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                            // The using block disposes the ZipFile, and the progress handler with
                            // it, once the archive is saved.
                            using (var zip = new ZipFile())
                            {
                                zip.SaveProgress += new System.EventHandler<SaveProgressEventArgs>(m_OnZipProgress);

                                // The save options set the extractor's window text, description
                                // and icon, the default extract folder, silent overwrite of
                                // existing files, and a command run after extraction that starts
                                // the bundled importer; the icon and the importer are read from
                                // the current directory.
                                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                                SelfExtractorSaveOptions options = new SelfExtractorSaveOptions();
                                options.Flavor = SelfExtractorFlavor.WinFormsApplication;
                                options.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                                options.Copyright = "2002-" + DateTime.Now.Year + " Example Vision Inc";
                                options.DefaultExtractDirectory = @"%APPDATA%\VELVALIX Clip Archive";
                                options.ProductName = @"VELVALIX - almeRel.com";
                                options.SfxExeWindowTitle = "VELVALIX Pack-N-Go";
                                options.Quiet = true;
                                options.IconFile = Path.Combine(Directory.GetCurrentDirectory(), "2020Icon.ico");
                                options.Description = @"VELVALIX Pack-N-Go Clip Package";
                                options.PostExtractCommandLine = @"""%APPDATA%\VELVALIX Clip Archive\ClipImporter.exe""";

                                List<string> sourceClips = new List<string>();
                                foreach (Guid ClipId in ClipIds)
                                {
                                    try
                                    {
                                        // Each found clip is added at the archive root under its
                                        // own file name; ids not in the catalog, or files that
                                        // fail to add, are skipped without failing the export.
                                        if (m_Clips.ContainsKey(ClipId))
                                        {
                                            ClipInfo clipInfo = m_Clips[ClipId];
                                            zip.AddFile(clipInfo.FullFileName, "");
                                            sourceClips.Add(Path.GetFileName(clipInfo.FullFileName));
                                        }
                                    }
                                    catch (System.Exception exception)
                                    {
                                        Msg = string.Format("m_ExportClipsCopy() Exception = {0}", exception.Message);
                                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                                    }
                                }
                                // Generate list of the clips included and save as TEMP file
                                File.WriteAllLines(Path.Combine(Path.GetTempPath(), "ClipList.txt"), sourceClips.ToArray());
                                // The list and the importer go to the archive root beside the
                                // clips.
                                zip.AddFile(Path.Combine(Path.GetTempPath(), "ClipList.txt"), "");
                                zip.AddFile(Path.Combine(Directory.GetCurrentDirectory(), "ClipImporter.exe"), "");

                                // Writing the archive raises the 114 and 115 events through
                                // m_OnZipProgress.
                                zip.SaveSelfExtractor(ZipTempFullFileName, options);
                            }

                            // The list file is removed once the archive is saved; if an exception
                            // skips this, the next export's WriteAllLines overwrites it.
                            if (File.Exists(Path.Combine(Path.GetTempPath(), "ClipList.txt")))
                            {
                                File.Delete(Path.Combine(Path.GetTempPath(), "ClipList.txt"));
                            }

                            m_ExportClipsMove(ZipTempFullFileName, ZipDestFullFileName);
                        }
                        catch (System.Exception exception)
                        {
                            // A failure anywhere in one request posts Failed with that request's
                            // key, and the loop moves on to the next request.
                            NEExportClipsZipFileStatus = new NE_ExportClipsZipFileStatus(
                                m_Id, CmndReqExportClips.Key,enumExportClipStatus.Failed);
                            m_NotifierPostEvent(114, NEExportClipsZipFileStatus.ToByteArray());
                            Msg = string.Format("m_ExportClipsCopy() Exception = {0}", exception.Message);
                            m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                        }
                    }
                }
                else if (EventId == (int)enumThreadExportClipsEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Starts reformatting for the head of the reformat list if that ClipLocal is idle. Like
        /// the maker thread it runs one clip at a time; m_OnClipReformatCompleteHandler removes the
        /// finished clip and sets Start for the next.
        /// </summary>
        private void t_ReformatClip()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;

            // thread loop
            while (bRun == false)
            {
                // wait for an event
                EventId = WaitHandle.WaitAny(m_ReformatClipWO, -1);
                // 1 - event start reformat thread
                if (EventId == (int)enumThreadReformatClipEvents.Start)
                {
                    try
                    {
                        lock (m_ReformatClipLock)
                        {
                            if (m_ReformatClipInfoList.Count > 0)
                            {
                                ClipInfo clipInfo = m_ReformatClipInfoList[0];
                                ClipLocal clipLocal = m_ReformatClipDictionary[clipInfo.Id];
                                if (clipLocal.IsReformatting == false)
                                {
                                    clipLocal.ReformatStart();
                                    Msg = string.Format("t_ReformatClip() REFORMATTING Clip Id = {0}", clipInfo.Id.ToString());
                                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                                }
                            }
                        }
                    } catch (System.Exception exception)
                    {
                        Msg = string.Format("t_ReformatClip() Exception = {0}", exception.Message);
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else if (EventId == (int)enumThreadReformatClipEvents.Exit)
                {
                    bRun = true;
                }
            }
        }
        
        /// <summary>
        /// Starts the oldest queued upload if it is not already uploading;
        /// m_OnClipUploadCompleteHandler retires it and sets Start so the next begins.
        /// </summary>
        private void t_ClipUpload()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;
            ClipUpload clipUpload = null;

            // thread loop
            while (bRun == false)
            {
                // wait for an event
                EventId = WaitHandle.WaitAny(m_ClipUploadWO, -1);
                // 1 - event start upload thread
                if (EventId == (int)enumThreadClipUploadEvents.Start)
                {
                    try
                    {
                        if (m_ClipUploadIdList.Count > 0)
                        {
                            Guid Id;
                            lock (m_ClipUploadLock)
                            {
                                Id = m_ClipUploadIdList[0];
                                clipUpload = m_ClipUploadDictionary[Id];
                                if (clipUpload.IsUploading == false)
                                {
                                    clipUpload.Upload();
                                }
                            }
                        }
                    } catch (System.Exception exception)
                    {
                        Msg = string.Format("t_ClipUpload() Exception = {0}", exception.Message);
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else if (EventId == (int)enumThreadClipUploadEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// On each Start, overwrites the folders file with the current m_Folders as UTF-8. Command
        /// 23 assigns m_Folders before signalling, so several quick updates may merge into one
        /// write of the newest value without losing any.
        /// </summary>
        private void t_FoldersFileUpdate()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;
            StreamWriter textFile;
                
            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_FoldersUpdateWO, -1);
                if (EventId == (int)enumThreadFoldersUpdateEvents.Start)
                {
                    // Clears a Start that arrived after the wake-up; the write below already uses
                    // the newest string.
                    m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Start].Reset();
                    try
                    {
                        // false means overwrite rather than append.
                        textFile = new StreamWriter(m_FoldersFullFileName, false, System.Text.Encoding.UTF8);
                        textFile.Write(m_Folders);
                        textFile.Flush();
                        textFile.Close();
                    }
                    catch (System.Exception exception)
                    {
                        Msg = string.Format("t_FoldersUpdate() Exception = {0}", exception.Message);
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else if (EventId == (int)enumThreadFoldersUpdateEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Database variant of the folders thread: stores the current string for m_FoldersDBUserId
        /// in User_FolderString on each Start.
        /// </summary>
        private void t_FoldersDBUpdate()
        {
            bool bRun = false;
            int EventId = 0;
            string Msg;
            string query;
                
            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_FoldersUpdateWO, -1);
                if (EventId == (int)enumThreadFoldersUpdateEvents.Start)
                {
                    m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Start].Reset();
                    try
                    {
                        using (SqlConnection connect = new SqlConnection(m_FoldersDBConnection))
                        {
                            connect.Open();
                            // Update first; when no row for the user exists @@ROWCOUNT is 0 and
                            // the same statement inserts one instead, all in one round trip.
                            query = "UPDATE User_FolderString SET FolderXmlString = @FolderXmlString WHERE UserId=@UserId ";
                            query += "IF @@ROWCOUNT=0 INSERT INTO User_FolderString (UserId, FolderXmlString) VALUES (@UserId, @FolderXmlString)";

                            using (SqlCommand cmd = new SqlCommand(query, connect))
                            {
                                cmd.Parameters.AddWithValue("@UserId", m_FoldersDBUserId);
                                cmd.Parameters.AddWithValue("@FolderXmlString", m_Folders);
                                cmd.ExecuteNonQuery();
                            }
                        } 
                    }
                    catch (System.Exception exception)
                    {
                        Msg = string.Format("t_FoldersDBUpdate() Exception = {0}", exception.Message);
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else if (EventId == (int)enumThreadFoldersUpdateEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Handles each pending move: takes one folder entry out under its lock, then, holding
        /// m_Clips, sets that folder id on every listed clip in the catalog and writes it into each
        /// clip file that opens. Ids not in the catalog are logged. Event 141 then announces the
        /// whole requested id array, including ids that were not found.
        /// </summary>
        private void t_ClipMove()
        {
            bool bRun = false;
            enumRetCodes rc;
            int EventId = 0;
            string Msg;
            ClipInfo clipInfo;
            Guid ClipFolderId = Guid.Empty;
            Guid[] Ids = null;
            
            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_ClipMoveWO, -1);
                if(EventId == (int)enumThreadClipMoveEvents.Start)
                {
                    // Clearing is harmless because the loop below drains every entry present at
                    // this point.
                    m_ClipMoveWO[(int)enumThreadClipMoveEvents.Start].Reset();
                    while (m_ClipMoveDictionary.Count > 0)
                    {
                        KeyValuePair<Guid, Guid[]> o;

                        lock (m_ClipMoveDictionary)
                        {
                            // ElementAt(0) takes whichever entry the dictionary enumerates first,
                            // so moves to different folders are not handled in request order.
                            o = m_ClipMoveDictionary.ElementAt(0);
                            ClipFolderId = o.Key;
                            Ids = o.Value;
                            // Removed before processing, so a new move to the same folder made
                            // meanwhile becomes a fresh entry for the next pass of the loop.
                            m_ClipMoveDictionary.Remove(o.Key);
                            Msg = string.Format("t_ClipMove() FolderId = {0}, Num Clip(s) = {1}\r", ClipFolderId, Ids.Length);
                        }

                        lock (m_Clips)
                        {
                            foreach (Guid id in Ids)
                            {
                                if (m_Clips.ContainsKey(id))
                                {
                                    clipInfo = m_Clips[id];
                                    clipInfo.FolderId = ClipFolderId;
                                    m_Clips[id] = clipInfo;
                                    // Each clip file gets its own ClipLocal; the file is written
                                    // and closed only when Open succeeds, and the catalog change
                                    // stands either way.
                                    CLIP_Open CLIPOpen = new CLIP_Open(Path.GetFileName(clipInfo.FullFileName), Path.GetDirectoryName(clipInfo.FullFileName), enumClipFlags.None);
                                    ClipLocal clipLocal = new ClipLocal();
                                    rc = clipLocal.Open(CLIPOpen);
                                    if (rc == enumRetCodes.Success)
                                    {
                                        clipLocal.WriteXmlValue("\\Properties", "FolderId", new Variant(clipInfo.FolderId.ToString()));
                                        Msg += string.Format("Clip Id = {0}\r", id.ToString());
                                        clipLocal.Close();
                                    }
                                    rc = enumRetCodes.Success;
                                }
                                else
                                {
                                    Msg = string.Format("t_FoldersIdChange() Clip Id = {0} did not find Id in dictionary", id.ToString());
                                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                                }
                            }
                            m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                        } // lock
                        {
                            // Posted after m_Clips is released so listeners are not served while
                            // the catalog is locked.
                            NE_ClipFolderIdChange neClipFolderIdChange = new NE_ClipFolderIdChange(
                                m_Id, Ids, ClipFolderId);
                            m_NotifierPostEvent(141, neClipFolderIdChange.ToByteArray());
                        }
                    }
                }
                else if (EventId == (int)enumThreadClipMoveEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Drains the copy queue, dequeuing under the queue lock and calling v_ClipCopy outside it,
        /// so commands can keep queuing while a file is being copied.
        /// </summary>
        private void t_ClipCopy()
        {
            bool bRun = false;
            int EventId = 0;
            Guid NewClipId = Guid.Empty;
            
            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_ClipCopyWO, -1);
                if (EventId == (int)enumThreadClipCopyEvents.Start)
                {
                    m_ClipCopyWO[(int)enumThreadClipCopyEvents.Start].Reset();
                    while (m_ClipCopyQueue.Count > 0)
                    {
                        CMND_CLIP_ARCHIVE_REQ_ClipCopy clipCopy = null;
                        
                        lock (m_ClipCopyQueue)
                        {
                            clipCopy = m_ClipCopyQueue.Dequeue();
                        }
                        v_ClipCopy(clipCopy, ref NewClipId);
                    }
                }
                else if (EventId == (int)enumThreadClipCopyEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// For each request, deletes the listed clips through v_ClipDelete while holding m_Clips
        /// for the whole batch, then posts event 112 with the ids actually removed; a batch where
        /// none was removed still posts an empty list.
        /// </summary>
        private void t_ClipDelete()
        {
            bool bRun = false;
            int EventId = 0;

            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_ClipDeleteWO, -1);
                if (EventId == (int)enumThreadClipDeleteEvents.Start)
                {
                    m_ClipDeleteWO[(int)enumThreadClipDeleteEvents.Start].Reset();
                    while (m_ClipDeleteQueue.Count > 0)
                    {
                        CMND_CLIP_ARCHIVE_REQ_ClipDelete clipDelete = null;
                        Guid[] ClipIds = null;
                        // Collects only the ids whose deletion succeeded, in request order.
                        Queue<Guid> arrClipDelStatus = new Queue<Guid>();

                        lock (m_ClipDeleteQueue)
                        {
                            clipDelete = m_ClipDeleteQueue.Dequeue();
                        }
                        ClipIds = clipDelete.ClipIDs;
                        lock (m_Clips)
                        {
                            foreach (Guid ClipId in ClipIds)
                            {
                                if (v_ClipDelete(ClipId) == enumRetCodes.Success)
                                {
                                    arrClipDelStatus.Enqueue(ClipId);
                                }
                            }
                            NE_ClipDelete neClipDelete = new NE_ClipDelete(
                                m_Id, arrClipDelStatus.ToArray());
                            m_NotifierPostEvent(112, neClipDelete.ToByteArray());
                        } // lock
                    }
                }
                else if (EventId == (int)enumThreadClipDeleteEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Calls v_ClipNewAcknowledge until the queue is empty; each call dequeues and handles
        /// exactly one request.
        /// </summary>
        protected void t_ClipNewAcknowledge()
        {
            bool bRun = false;
            int EventId = 0;
            while (bRun == false)
            {
                EventId = WaitHandle.WaitAny(m_ClipNewAcknowledgeWO, -1);
                if (EventId == (int)enumThreadClipNewAcknowledgeEvents.Start)
                {
                    m_ClipNewAcknowledgeWO[(int)enumThreadClipNewAcknowledgeEvents.Start].Reset();
                    while (m_ClipNewAcknowledgeQueue.Count > 0)
                    {
                        v_ClipNewAcknowledge();
                    }
                }
                else if (EventId == (int)enumThreadClipNewAcknowledgeEvents.Exit)
                {
                    bRun = true;
                }
            }
        }

        /// <summary>
        /// Builds a catalog entry from the given fields, inserting or replacing by id, and posts
        /// event 108 with the same values. Reached from a ClipMaker's create event and from command
        /// 17. Size, pixel format and image limits stay unset until a completion fills them.
        /// </summary>
        protected virtual enumRetCodes v_ClipNew(Guid _Id, string _Path, string _Name, enumClipStatus _Status, enumClipType _Type,
            long _MarkerTime, string _OriginalLocation, string _Comment, Int32 _PercentComplete,
            Guid _GroupId, string _GroupComment, Guid _FolderId, bool _New)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            
            try
            {
                ClipInfo clipInfo;
                clipInfo = new ClipInfo();
                // The entry's full name joins the given folder and file name, so it need not lie
                // in m_ClipPath.
                string FullFileName = Path.Combine(_Path, _Name);

                clipInfo.Id = _Id;
                clipInfo.Type = _Type;
                clipInfo.OriginalLocation = _OriginalLocation;
                clipInfo.MarkerTime = _MarkerTime;
                clipInfo.Comment = _Comment;
                clipInfo.Status = _Status;
                clipInfo.PercentComplete = _PercentComplete;
                clipInfo.FullFileName = FullFileName;
                clipInfo.GroupId = _GroupId;
                clipInfo.GroupComment = _GroupComment;
                clipInfo.FolderId = _FolderId;
                clipInfo.New = _New;

                // The clip counter is set while still holding the lock so it matches the catalog
                // at that moment.
                lock (m_Clips)
                {
                    m_Clips[clipInfo.Id] = clipInfo;
                    m_DiagSetProperty((int)enumDiagProps.DP_CLIP_CTR, m_Clips.Count);
                }

                NE_ClipNew neClipNew = new NE_ClipNew(
                    m_Id, _Id, _Status,
                    _Type, _OriginalLocation,
                    _MarkerTime, _Comment, _PercentComplete,
                    FullFileName, _GroupId, _GroupComment, _FolderId, _New);
                m_NotifierPostEvent(108, neClipNew.ToByteArray());

                Msg = string.Format("m_ClipNew() Clip Id = {0}, Clip Status = {1}\rClip Type = {2}\rClip Original Location = {3}\rClip Marker Time = {4}\rClip Comment = {5}\rClip Group Id = {6}\rClip Group Comment = {7}\rClip Folder Id = {8}\rClip New = {9}",
                    _Id.ToString(), _Status.ToString(), _Type.ToString(), _OriginalLocation,
                    _MarkerTime, _Comment, _GroupId.ToString(), _GroupComment, _FolderId, _New.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                rc = enumRetCodes.Success;
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipNew() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return rc;
        }

        /// <summary>
        /// Copies an existing clip file into the clip folder under a fresh Guid name without an
        /// extension, opens the copy to read its stored properties, and catalogs it under the id
        /// read from the file rather than the new file name. Folder and group ids come from the
        /// request and are written into the copy with New set to true. A missing source returns
        /// Failure; a copy that will not open stays in the folder uncataloged and Success is still
        /// returned.
        /// </summary>
        protected virtual enumRetCodes v_ClipCopy(CMND_CLIP_ARCHIVE_REQ_ClipCopy _CmndRequest, ref Guid _ClipId)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;

            try
            {
                string ClipSource = _CmndRequest.ClipSource;
                if (File.Exists(ClipSource))
                {
                    // The generated id only names the file and is handed back to the caller
                    // through _ClipId.
                    _ClipId = Guid.NewGuid();
                    Guid ClipFolderId = _CmndRequest.ClipFolderId;
                    Guid ClipGroupId = _CmndRequest.ClipGroupId;
                    bool New = true;

                    string FullFileName = Path.Combine(m_ClipPath, _ClipId.ToString());
                    File.Copy(ClipSource, FullFileName);

                    ClipInfo clipInfo;
                    clipInfo = new ClipInfo();
                    clipInfo.FullFileName = FullFileName;
                    CLIP_Open CLIPOpen = new CLIP_Open(Path.GetFileName(FullFileName), Path.GetDirectoryName(FullFileName), enumClipFlags.None);
                    ClipLocal clipLocal = new ClipLocal();
                    if (clipLocal.Open(CLIPOpen) == enumRetCodes.Success)
                    {
                        clipInfo.Id = clipLocal.Id;
                        clipInfo.Type = clipLocal.Type;
                        clipInfo.OriginalLocation = clipLocal.OriginalLocation;
                        clipInfo.MarkerTime = clipLocal.MarkerTime;
                        clipInfo.Comment = clipLocal.Comment;
                        clipInfo.Status = clipLocal.Status;
                        // A copy is taken as finished, so its percent is set to 100.
                        clipInfo.PercentComplete = 100;
                        clipInfo.PixelType = clipLocal.PixelType;
                        clipInfo.MaxWidth = clipLocal.MaxWidth;
                        clipInfo.MaxHeight = clipLocal.MaxHeight;
                        clipInfo.MaxImageSize = clipLocal.MaxImageSize;
                        clipInfo.Size = clipLocal.Size;
                        clipInfo.GroupId = ClipGroupId;
                        clipInfo.GroupComment = clipLocal.GroupComment;
                        clipInfo.FolderId = ClipFolderId;
                        clipInfo.New = New;
                        clipInfo.DefaultImage = m_DefaultImageGet(clipLocal, clipLocal.MarkerTime);
                        
                        lock (m_Clips)
                        {
                            m_Clips[clipInfo.Id] = clipInfo;
                        }
                        clipLocal.WriteXmlValue("\\Properties", "FolderId", new Variant(ClipFolderId.ToString()));
                        clipLocal.WriteXmlValue("\\Properties", "GroupId", new Variant(ClipGroupId.ToString()));
                        clipLocal.WriteXmlValue("\\Properties", "New", new Variant(New.ToString()));
                        
                        m_DiskSpaceClipsUsed += (UInt64)clipLocal.Size;
                        clipLocal.Close();

                        // Listeners get event 108 with Pending and 0% and then 110 with the real
                        // values, the same sequence an import produces.
                        NE_ClipNew neClipNew = new NE_ClipNew(
                            m_Id, clipInfo.Id, enumClipStatus.Pending,
                            clipInfo.Type, clipInfo.OriginalLocation,
                            clipInfo.MarkerTime, clipInfo.Comment, 0,
                            clipInfo.FullFileName, clipInfo.GroupId, clipInfo.GroupComment, clipInfo.FolderId, clipInfo.New);
                        m_NotifierPostEvent(108, neClipNew.ToByteArray());

                        NE_ClipComplete neClipComplete = new NE_ClipComplete(
                            m_Id, clipInfo.Id,
                            clipInfo.Status,
                            clipInfo.PercentComplete,
                            clipInfo.Size,
                            clipInfo.PixelType,
                            clipInfo.MaxWidth,
                            clipInfo.MaxHeight,
                            clipInfo.MaxImageSize,
                            clipInfo.DefaultImage);
                        m_NotifierPostEvent(110, neClipComplete.ToByteArray());
                        
                        Msg = string.Format("v_ClipCopy() Clip Source = {0}, Clip Dest = {1}\rClip Dest Type = {2}\rClip Dest Original Location = {3}\rClip Dest Marker Time = {4}\rClip Dest Comment = {5}\rClip Dest Group Id = {6}\rClip Dest Group Comment = {7}\rClip Dest Folder Id = {8}\rClip Dest New = {9}\rClip DefaultImage Size = {10}",
                            ClipSource, FullFileName,
                            clipInfo.Type.ToString(), clipInfo.OriginalLocation,
                            clipInfo.MarkerTime, clipInfo.Comment,
                            clipInfo.GroupId.ToString(), clipInfo.GroupComment,
                            clipInfo.FolderId.ToString(), clipInfo.New.ToString(), clipInfo.DefaultImage.Count());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    }
                    // Counter and disk figures are refreshed even when the copy could not be
                    // opened.
                    m_DiagSetProperty((int)enumDiagProps.DP_CLIP_CTR, m_Clips.Count);
                    m_DiskSpaceClipsUpdate();
                    rc = enumRetCodes.Success;
                }
                else
                {
                    Msg = string.Format("v_ClipCopy() Clip = {0} NOT found", ClipSource);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("v_ClipCopy() catch (Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return rc;
        }
        
        /// <summary>
        /// Expects the caller to hold m_Clips, as t_ClipDelete does. A Complete clip has its file
        /// deleted, its size taken off disk use and its entry removed; any other status is handled
        /// below. Returns Success only when the entry was removed.
        /// </summary>
        protected virtual enumRetCodes v_ClipDelete(Guid _ClipId)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;

            try
            {
                if (m_Clips.ContainsKey(_ClipId))
                {
                    ClipInfo clipInfo = m_Clips[_ClipId];
                    if (clipInfo.Status == enumClipStatus.Complete)
                    {
                        // A complete clip whose file is already gone is not removed and only
                        // logged.
                        if (File.Exists(clipInfo.FullFileName))
                        {
                            try
                            {
                                File.Delete(clipInfo.FullFileName);
                                // Disk use and the entry change only after File.Delete succeeded;
                                // a delete error is logged and leaves both as they were.
                                m_DiskSpaceClipsUsed -= (UInt64)clipInfo.Size;
                                m_DiskSpaceClipsUpdate();
                                m_Clips.Remove(_ClipId);
                                m_DiagSetProperty((int)enumDiagProps.DP_CLIP_CTR, m_Clips.Count);
                                rc = enumRetCodes.Success;
                            }
                            catch (System.Exception exception)
                            {
                                Msg = string.Format("v_ClipDelete() Exception = {0}", exception.Message);
                                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                            }
                        }
                        else
                        {
                            Msg = string.Format("v_ClipDelete() File = {0} does not exist", clipInfo.FullFileName);
                            m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                        }
                    }
                    else if (clipInfo.Status <= enumClipStatus.Unknown)
                    {
                        // Statuses of Unknown or lower lose only their catalog entry; their file
                        // is not touched and disk use is unchanged.
                        m_Clips.Remove(_ClipId);
                        rc = enumRetCodes.Success;
                    }
                    else
                    {
                        // Any other status, for example a clip still being made, is refused.
                        Msg = string.Format("v_ClipDelete() Clip Id = {0} has status = {1}", _ClipId.ToString(), clipInfo.Status.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                else
                {
                    Msg = string.Format("v_ClipDelete() Clip Id = {0} did not find Id in dictionary", _ClipId.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("v_ClipDelete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return rc;
        }

        /// <summary>
        /// Handles one queued request: parses it, clears the New flag on every listed clip that is
        /// not pending, and when UpdateClips is set also writes New=false into each clip file.
        /// Pending clips keep the flag and are left out of the event.
        /// </summary>
        protected virtual void v_ClipNewAcknowledge()
        {
            string Msg;
            ClipInfo clipInfo;
            Queue<Guid> ClipIds = new Queue<Guid>();

            try
            {
                CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge CmndReqClipNewAck = null;

                lock (m_ClipNewAcknowledgeQueue)
                {
                    // Parsing happens under the queue lock; a malformed request throws here and is
                    // logged by the catch, with that request already dequeued.
                    CmndReqClipNewAck = new CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge(m_ClipNewAcknowledgeQueue.Dequeue());
                    Msg = string.Format("v_ClipNewAcknowledge() Update Clips = {0}, Num Clip(s) = {1}",
                        CmndReqClipNewAck.UpdateClips, CmndReqClipNewAck.ClipIDs.Length);
                }

                foreach (Guid ClipId in CmndReqClipNewAck.ClipIDs)
                {
                    lock (m_Clips)
                    {
                        if (m_Clips.ContainsKey(ClipId))
                        {
                            clipInfo = m_Clips[ClipId];
                            // A status of zero or below counts as settled, and so does a positive
                            // status lacking any bit of enumClipStatus.Pending.
                            if ((Int32)clipInfo.Status <= 0 || ((Int32)clipInfo.Status & (Int32)enumClipStatus.Pending) != (Int32)enumClipStatus.Pending)
                            {
                                clipInfo.New = false;
                                m_Clips[ClipId] = clipInfo;
                                if (CmndReqClipNewAck.UpdateClips)
                                {
                                    CLIP_Open CLIPOpen = new CLIP_Open(Path.GetFileName(clipInfo.FullFileName), Path.GetDirectoryName(clipInfo.FullFileName), enumClipFlags.None);
                                    ClipLocal clipLocal = new ClipLocal();
                                    if (clipLocal.Open(CLIPOpen) == enumRetCodes.Success)
                                    {
                                        clipLocal.WriteXmlValue("\\Properties", "New", new Variant(clipInfo.New.ToString()));
                                        clipLocal.Close();
                                        Msg += string.Format("\rClip Id = {0} success", ClipId.ToString());
                                    }
                                    else
                                    {
                                        Msg += string.Format("\rClip Id = {0} failure", ClipId.ToString());
                                    }
                                }
                                // An acknowledged clip is reported even when writing its file
                                // failed, since the catalog change already happened.
                                ClipIds.Enqueue(ClipId);
                            }
                        }
                        else
                        {
                            Msg = string.Format("v_ClipNewAcknowledge() Clip Id = {0} did not find Id in dictionary", ClipId.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                        }
                    }
                }
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                // The event goes out only when at least one clip was acknowledged, using the event
                // id the event object supplies.
                if (ClipIds.Count != 0)
                {
                    NE_ClipNewAcknowledge neClipNewAcknowledge = new NE_ClipNewAcknowledge(
                        m_Id, ClipIds.ToArray());
                    m_NotifierPostEvent(
                        neClipNewAcknowledge.EventId, neClipNewAcknowledge.ToByteArray());
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("v_ClipNewAcknowledge() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }
        
        #region Create and Release Threads

        /// <summary>
        /// The only worker given below-normal priority.
        /// </summary>
        private void m_ThreadExportClipsCreate()
        {
            m_ExportClipsQueue = new Queue<CMND_CLIP_ARCHIVE_REQ_ExportClips>();
            m_ExportClipsWO = new AutoResetEvent[(int)enumThreadExportClipsEvents.NumEvents];
            m_ExportClipsWO[(int)enumThreadExportClipsEvents.Exit] = new AutoResetEvent(false);
            m_ExportClipsWO[(int)enumThreadExportClipsEvents.Start] = new AutoResetEvent(false);
            m_ExportClipsThread = new Thread(t_ExportClips);
            m_ExportClipsThread.Priority = ThreadPriority.BelowNormal;
            m_ExportClipsThread.Start();
        }

        /// <summary>
        /// Sets Exit and joins; an export in progress finishes, along with the rest of the queue,
        /// before the thread sees Exit.
        /// </summary>
        private void m_ThreadExportClipsRelease()
        {
            string Msg;

            try
            {
                if (m_ExportClipsThread != null)
                {
                    if (m_ExportClipsThread.IsAlive == true)
                    {
                        m_ExportClipsWO[(int)enumThreadExportClipsEvents.Exit].Set();
                        m_ExportClipsThread.Join();
                    }
                }
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_ExportClipsRelease() catch (Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Copies the temp archive to the destination in 1 MiB blocks, posting event 116 with
        /// Started, then Complete or Failed, and event 117 with the whole percent after each block.
        /// For a 3,145,728-byte file the percents are 33, 66 and 100. The temp file is deleted
        /// afterwards whether or not the copy worked.
        /// </summary>
        private void m_ExportClipsMove(String _ZipSrcFullFileName, String _ZipDestFullFileName)
        {
            byte[] buffer = new byte[1024*1024];
            string Msg;
            NE_ExportClipsZipFileCopyStatus NEExportClipsZipFileCopyStatus = null;
            NE_ExportClipsZipFileCopyPercent NEExportClipsZipFileCopyPercent = null;
           
            try
            {
                m_DiagSendMsg(enumDiagMsgType.Info, "ExportClipsCopy() Enter");
                NEExportClipsZipFileCopyStatus = new NE_ExportClipsZipFileCopyStatus(
                    m_Id, m_ExportClipsCurrKey, enumExportClipStatus.Started);
                m_NotifierPostEvent(116, NEExportClipsZipFileCopyStatus.ToByteArray());

                using (FileStream source = new FileStream(_ZipSrcFullFileName, FileMode.Open, FileAccess.Read))
                {
                    long fileSize = source.Length;
                    // CreateNew throws when the destination already exists, which reports Failed
                    // through the catch.
                    using (FileStream destination = new FileStream(_ZipDestFullFileName, FileMode.CreateNew, FileAccess.Write))
                    {
                        long totalBytes = 0;
                        int currentBlockSize = 0;

                        while ((currentBlockSize = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            totalBytes += currentBlockSize;
                            // Worked as a double and then cast, so the last block always reports
                            // exactly 100.
                            double percentage = (double)totalBytes / fileSize * 100;
                            Msg = string.Format("m_ExportClipsMove() Percentage = {0}, File Length = {1}, Total Bytes = {2}",
                                percentage, fileSize, totalBytes);
                            m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                            destination.Write(buffer, 0, currentBlockSize);
                            NEExportClipsZipFileCopyPercent = new NE_ExportClipsZipFileCopyPercent(
                                m_Id, m_ExportClipsCurrKey, (Int32)percentage);
                            m_NotifierPostEvent(117, NEExportClipsZipFileCopyPercent.ToByteArray());
                        }
                    }
                }
                NEExportClipsZipFileCopyStatus = new NE_ExportClipsZipFileCopyStatus(
                    m_Id, m_ExportClipsCurrKey, enumExportClipStatus.Complete);
                m_NotifierPostEvent(116, NEExportClipsZipFileCopyStatus.ToByteArray());
                
                m_DiagSendMsg(enumDiagMsgType.Info, "ExportClipsCopy() leave");
            }
            catch (System.Exception exception)
            {
                NEExportClipsZipFileCopyStatus = new NE_ExportClipsZipFileCopyStatus(
                    m_Id, m_ExportClipsCurrKey, enumExportClipStatus.Failed);
                m_NotifierPostEvent(116, NEExportClipsZipFileCopyStatus.ToByteArray());
                Msg = string.Format("m_ExportClipsCopy() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            // Outside the try so the temp file is removed on success and on failure alike.
            if (File.Exists(_ZipSrcFullFileName))
            {
                File.Delete(_ZipSrcFullFileName);
            }
        }
    
        /// <summary>
        /// Rebuilds the catalog from every file directly in m_ClipPath: each is opened as a clip
        /// and its stored properties, size and a default image go into an entry keyed by the id
        /// found inside the file. Files that fail to open or throw are logged and skipped, and a
        /// missing folder leaves the catalog empty.
        /// </summary>
        private void m_ClipsInit()
        {
            string Msg;
            enumRetCodes rc;

            try
            {
                // A new dictionary replaces the catalog, so entries added before the scan are
                // dropped.
                m_Clips = new Dictionary<Guid, ClipInfo>();

                if (Directory.Exists(m_ClipPath))
                {
                    string[] FilePaths = Directory.GetFiles(m_ClipPath);

                    lock (m_Clips)
                    {
                        foreach (var path in FilePaths)
                        {
                            ClipInfo clipInfo;
                            clipInfo = new ClipInfo();
                            try
                            {
                                clipInfo.FullFileName = path;
                                CLIP_Open CLIPOpen = new CLIP_Open(Path.GetFileName(path), Path.GetDirectoryName(path), enumClipFlags.None);
                                ClipLocal ClipLocal = new ClipLocal();
                                rc = ClipLocal.Open(CLIPOpen);
                                if (rc == enumRetCodes.Success)
                                {
                                    clipInfo.Id = ClipLocal.Id;
                                    clipInfo.Type = ClipLocal.Type;
                                    clipInfo.OriginalLocation = ClipLocal.OriginalLocation;
                                    clipInfo.MarkerTime = ClipLocal.MarkerTime;
                                    clipInfo.Comment = ClipLocal.Comment;
                                    clipInfo.Status = ClipLocal.Status;
                                    // Files found on disk count as fully made.
                                    clipInfo.PercentComplete = 100;
                                    clipInfo.PixelType = ClipLocal.PixelType;
                                    clipInfo.MaxWidth = ClipLocal.MaxWidth;
                                    clipInfo.MaxHeight = ClipLocal.MaxHeight;
                                    clipInfo.MaxImageSize = ClipLocal.MaxImageSize;
                                    clipInfo.Size = ClipLocal.Size;
                                    clipInfo.GroupId = ClipLocal.GroupId;
                                    clipInfo.GroupComment = ClipLocal.GroupComment;
                                    clipInfo.FolderId = ClipLocal.FolderId;
                                    clipInfo.New = ClipLocal.New;
                                    clipInfo.DefaultImage = m_DefaultImageGet(ClipLocal, ClipLocal.MarkerTime);

                                    // Two files holding the same id leave only the one read last.
                                    m_Clips[clipInfo.Id] = clipInfo;
                                    m_DiskSpaceClipsUsed += (UInt64)ClipLocal.Size;
                                }
                                else
                                {
                                    Msg = string.Format("m_ClipsInit() _ClipLocal.Open() FAILED RetCode = {0}, ClipName = {1}",
                                        rc.ToString(), path);
                                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                                }
                                // Disposed for every file whose constructor succeeded, whether or
                                // not Open worked.
                                ClipLocal.Dispose();
                            } catch (System.Exception exception)
                            {
                                Msg = string.Format("m_ClipsInit() Exception = {0}", exception.Message);
                                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                            }
                        } // foreach
                    } // lock
                    // Published once after the whole folder is read rather than per file.
                    m_DiagSetProperty((int)enumDiagProps.DP_CLIP_CTR, m_Clips.Count);
                    m_DiskSpaceClipsUpdate();
                } // if path found
                else
                {
                    Msg = string.Format("m_ClipsInit() path {0} NOT found", m_ClipPath);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipsInit() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Reads the image stored at the marker time; when that read succeeds but the first buffer
        /// inside it reports failure, ReadImageLower is read instead. Returns the bytes of the last
        /// read, which may be null after an exception; callers store the result as the clip's
        /// default image.
        /// </summary>
        private byte[] m_DefaultImageGet(ClipLocal _ClipLocal, long _MarkerTime)
        {
            string Msg;
            Int32 RetCode = 1;
            byte[] byImage = null;
            MultiBufferImage2020 multiBufferImage2020 = null;
            BufferImage2020 bufferImage2020 = null;
            
            try
            {
                byImage = _ClipLocal.ReadImageByTime(_MarkerTime, 0, ref RetCode);
                if (RetCode == (int)enumRetCodes.Success)
                {
                    multiBufferImage2020 = new MultiBufferImage2020(byImage);
                    if (multiBufferImage2020.BufferImage2020s.Length != 0)
                    {
                        bufferImage2020 = multiBufferImage2020.BufferImage2020s[0];
                        if (bufferImage2020.RetCode != enumRetCodes.Success)
                        {
                            byImage = _ClipLocal.ReadImageLower(ref RetCode);
                        }
                    }
                }
                else
                {
                    Msg = string.Format("m_DefaultImageGet() ReadImageByTime() RetCode = {0}", RetCode);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("m_DefaultImageGet() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return byImage;
        }

        /// <summary>
        /// Adopts a file already in the clip folder. If it opens as a finished clip it is cataloged
        /// like a copy, with group, group comment, folder and New written into it, and events 108
        /// then 110 are posted. If Open reports NotInitialized the file is raw and is queued for
        /// reformatting, as below. Any other Open result is returned unchanged.
        /// </summary>
        private enumRetCodes m_ClipImport(CMND_CLIP_ARCHIVE_REQ_ClipImport _CmndReq)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;

            try
            {
                String ClipName = Path.Combine(m_ClipPath, _CmndReq.Name);
                // The name must be a plain file name and the file must exist directly inside
                // m_ClipPath.
                if (m_IsPlainFileName(_CmndReq.Name) && File.Exists(ClipName))
                {
                    ClipInfo clipInfo;
                    clipInfo = new ClipInfo();
                    bool New = true;

                    clipInfo.FullFileName = ClipName;
                    CLIP_Open CLIPOpen = new CLIP_Open(Path.GetFileName(ClipName), Path.GetDirectoryName(ClipName), enumClipFlags.None);
                    ClipLocal clipLocal = new ClipLocal();
                    rc = clipLocal.Open(CLIPOpen);
                    if (rc == enumRetCodes.Success)
                    {
                        clipInfo.Id = clipLocal.Id;
                        clipInfo.Type = clipLocal.Type;
                        clipInfo.OriginalLocation = clipLocal.OriginalLocation;
                        clipInfo.MarkerTime = clipLocal.MarkerTime;
                        clipInfo.Comment = clipLocal.Comment;
                        clipInfo.Status = clipLocal.Status;
                        clipInfo.PercentComplete = 100;
                        clipInfo.PixelType = clipLocal.PixelType;
                        clipInfo.MaxWidth = clipLocal.MaxWidth;
                        clipInfo.MaxHeight = clipLocal.MaxHeight;
                        clipInfo.MaxImageSize = clipLocal.MaxImageSize;
                        clipInfo.Size = clipLocal.Size;
                        clipInfo.GroupId = _CmndReq.GroupId;
                        clipInfo.GroupComment = _CmndReq.GroupComment;
                        clipInfo.FolderId = _CmndReq.FolderId;
                        clipInfo.New = New;
                        clipInfo.DefaultImage = m_DefaultImageGet(clipLocal, clipLocal.MarkerTime);

                        lock (m_Clips)
                        {
                            m_Clips[clipInfo.Id] = clipInfo;
                        }

                        clipLocal.WriteXmlValue("\\Properties", "GroupId", new Variant(_CmndReq.GroupId.ToString()));
                        clipLocal.WriteXmlValue("\\Properties", "GroupComment", new Variant(_CmndReq.GroupComment));
                        clipLocal.WriteXmlValue("\\Properties", "FolderId", new Variant(_CmndReq.FolderId.ToString()));
                        clipLocal.WriteXmlValue("\\Properties", "New", new Variant(New.ToString()));
                        m_DiskSpaceClipsUsed += (UInt64)clipLocal.Size;
                        clipLocal.Close();
                        Msg = string.Format("m_ClipImport() Clip Id = {0}, Clip Status = {1}\rClip Type = {2}\rClip Original Location = {3}\rClip Marker Time = {4}\rClip Comment = {5}\rClip Group Id = {6}\rClip Group Comment = {7}\rClip Folder Id = {8}\rClip New = {9}\rClip DefaultImage Size = {10}",
                            clipInfo.Id.ToString(), clipInfo.Status.ToString(), clipInfo.Type.ToString(), clipInfo.OriginalLocation,
                            clipInfo.MarkerTime, clipInfo.Comment,
                            clipInfo.GroupId.ToString(), clipInfo.GroupComment,
                            clipInfo.FolderId.ToString(), clipInfo.New.ToString(), clipInfo.DefaultImage.Count());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                        NE_ClipNew neClipNew = new NE_ClipNew(
                            m_Id, clipInfo.Id, enumClipStatus.Pending,
                            clipInfo.Type, clipInfo.OriginalLocation,
                            clipInfo.MarkerTime, clipInfo.Comment, 0,
                            clipInfo.FullFileName, clipInfo.GroupId, clipInfo.GroupComment, clipInfo.FolderId, clipInfo.New);
                        m_NotifierPostEvent(108, neClipNew.ToByteArray());

                        NE_ClipComplete neClipComplete = new NE_ClipComplete(
                            m_Id, clipInfo.Id,
                            clipInfo.Status,
                            clipInfo.PercentComplete,
                            clipInfo.Size,
                            clipInfo.PixelType,
                            clipInfo.MaxWidth,
                            clipInfo.MaxHeight,
                            clipInfo.MaxImageSize,
                            clipInfo.DefaultImage);
                        m_NotifierPostEvent(110, neClipComplete.ToByteArray());
                    }
                    else if(rc == enumRetCodes.NotInitialized)
                    {
                        // A raw file's name must be a Guid string and becomes its id; for any
                        // other name the Guid constructor throws, the outer catch logs it and
                        // NotInitialized is returned.
                        clipInfo.Id = new Guid(_CmndReq.Name);
                        clipInfo.Status = enumClipStatus.Pending;
                        clipInfo.Type = enumClipType.User;
                        clipInfo.OriginalLocation = "CAMERA";
                        clipInfo.MarkerTime = _CmndReq.MarkerTime;
                        clipInfo.Comment = _CmndReq.Comment;
                        clipInfo.PercentComplete = 0;
                        clipInfo.GroupId = _CmndReq.GroupId;
                        clipInfo.GroupComment = _CmndReq.GroupComment;
                        clipInfo.FolderId = _CmndReq.FolderId;
                        clipInfo.New = New;
                        
                        lock (m_Clips)
                        {
                            m_Clips[clipInfo.Id] = clipInfo;
                        }
                        NE_ClipNew neClipNew = new NE_ClipNew(
                            m_Id, clipInfo.Id, clipInfo.Status,
                            clipInfo.Type, clipInfo.OriginalLocation,
                            clipInfo.MarkerTime, clipInfo.Comment,
                            clipInfo.PercentComplete,
                            clipInfo.FullFileName, clipInfo.GroupId, clipInfo.GroupComment, clipInfo.FolderId, clipInfo.New);
                        m_NotifierPostEvent(108, neClipNew.ToByteArray());

                        // Handlers are attached and ReformatInit runs before the clip is queued,
                        // all under m_ReformatClipLock, so t_ReformatClip never finds a
                        // half-registered entry. The ClipLocal stays open and belongs to the
                        // reformat dictionary until the completion handler closes it.
                        lock (m_ReformatClipLock)
                        {
                            clipLocal.OnClipReformatPercentCompleteHandler += new ClipReformatPercentCompleteEventHandler(m_OnClipReformatPercentCompleteHandler);
                            clipLocal.OnClipReformatCompleteHandler += new ClipReformatCompleteEventHandler(m_OnClipReformatCompleteHandler);
                            CLIP_Reformat CLIPReformat = new CLIP_Reformat(Path.GetFileName(clipInfo.FullFileName), Path.GetDirectoryName(clipInfo.FullFileName));
                            clipLocal.ReformatInit(CLIPReformat);
                            m_ReformatClipDictionary[clipInfo.Id] = clipLocal;
                            m_ReformatClipInfoList.Add(clipInfo);
                            m_ReformatClipWO[(int)enumThreadReformatClipEvents.Start].Set();
                        }
                        Msg = string.Format("m_ClipImport() REFORMAT Clip Id = {0}\rClip Type = {1}\rClip Original Location = {2}\rClip Marker Time = {3}\rClip Comment = {4}\rClip GroupId = {5}\rClip FolderId = {6}\rClip New = {7}",
                            clipInfo.Id.ToString(), clipInfo.Type.ToString(),
                            clipInfo.OriginalLocation, clipInfo.MarkerTime, clipInfo.Comment, clipInfo.GroupId,
                            clipInfo.FolderId, clipInfo.New);
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                        rc = enumRetCodes.Success;
                    }
                    // Runs for every Open result once the name check passed, including failures.
                    m_DiagSetProperty((int)enumDiagProps.DP_CLIP_CTR, m_Clips.Count);
                    m_DiskSpaceClipsUpdate();
                }
                else
                {
                    Msg = string.Format("m_ClipImport() Clip {0} NOT found", ClipName);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }

            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipImport() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return rc;
        }

        /// <summary>
        /// Applies final results to the catalog entry: Abort removes it, any other status adds its
        /// size to disk use. Event 110 is posted even when the id is not cataloged. Returns Success
        /// unless something throws.
        /// </summary>
        private enumRetCodes m_ClipComplete(
            Guid _ClipId, enumClipStatus _ClipStatus, Int32 _ClipPercentComplete,
            Int64 _ClipSize, enumPixelFormat _ClipPixelFormat, 
            Int32 _ClipWidthMax, Int32 _ClipHeightMax, UInt32 _ClipImageSizeMax, Byte[] _ClipDefaultImage)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            ClipInfo clipInfo;
            

            try
            {
                lock (m_Clips)
                {
                    if(m_Clips.ContainsKey(_ClipId))
                    {
                        clipInfo = m_Clips[_ClipId];
                        clipInfo.Status = _ClipStatus;
                        clipInfo.PercentComplete = _ClipPercentComplete;
                        clipInfo.Size = _ClipSize;
                        clipInfo.PixelType = _ClipPixelFormat;
                        clipInfo.MaxWidth = _ClipWidthMax;
                        clipInfo.MaxHeight = _ClipHeightMax;
                        clipInfo.MaxImageSize = _ClipImageSizeMax;
                        clipInfo.DefaultImage = _ClipDefaultImage;
                        m_Clips[_ClipId] = clipInfo;
                        // The entry is written back before the abort check, so an aborted clip
                        // simply leaves the catalog.
                        if (_ClipStatus == enumClipStatus.Abort)
                        {
                            m_Clips.Remove(_ClipId);
                        }
                        else
                        {
                            // add clip to disk space used
                            m_DiskSpaceClipsUsed += (UInt64)clipInfo.Size;
                            m_DiskSpaceClipsUpdate();
                        }
                    }
                }

                NE_ClipComplete neClipComplete = new NE_ClipComplete(
                    m_Id, _ClipId,
                    _ClipStatus,
                    _ClipPercentComplete, _ClipSize, _ClipPixelFormat, _ClipWidthMax, _ClipHeightMax, _ClipImageSizeMax, _ClipDefaultImage);
                m_NotifierPostEvent(110, neClipComplete.ToByteArray());

                enumDiagMsgType dmt = _ClipStatus < 0 ? enumDiagMsgType.Error : enumDiagMsgType.Info;
                Msg = string.Format("m_ClipComplete() Clip Id = {0}, Clip Status = {1}\rDefaultImageSize = {2}\r\rClipSize = {3}",
                    _ClipId.ToString(), _ClipStatus.ToString(), _ClipDefaultImage.Count(), _ClipSize);
                m_DiagSendMsg(dmt, Msg);

                rc = enumRetCodes.Success;
            } catch  (System.Exception exception)
            {
                    Msg = string.Format("m_ClipComplete() Exception = {0}", exception.Message);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return rc;
        }

        /// <summary>
        /// Stores the percent if the clip is cataloged and posts event 109 in any case.
        /// </summary>
        private enumRetCodes m_ClipPercentComplete(Guid _ClipId, Int32 _ClipPercentComplete)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            ClipInfo clipInfo;


            try
            {
                lock (m_Clips)
                {
                    if (m_Clips.ContainsKey(_ClipId))
                    {
                        clipInfo = m_Clips[_ClipId];
                        clipInfo.PercentComplete = _ClipPercentComplete;
                        m_Clips[_ClipId] = clipInfo;
                    }
                }

                NE_ClipPercentComplete neClipPercentComplete = new NE_ClipPercentComplete(
                    m_Id, _ClipId, _ClipPercentComplete);
                m_NotifierPostEvent(109, neClipPercentComplete.ToByteArray());
                
                rc = enumRetCodes.Success;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipPercentComplete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return rc;
        }

        /// <summary>
        /// Starts the scan thread with a new unset completion event; with _bSynched true the caller
        /// blocks until t_ClipsInit sets it.
        /// </summary>
        private void m_ThreadClipsInitCreate(bool _bSynched)
        {
            string Msg;

            try
            {
                Msg = string.Format("m_ThreadClipsInitCreate() Synched = {0}", _bSynched.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                m_ClipsInitComplete = new ManualResetEvent(false);
                m_ClipsInitThread = new Thread(t_ClipsInit);
                m_ClipsInitThread.Start();
                if (_bSynched)
                {
                    m_ClipsInitComplete.WaitOne();
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ThreadInitCreate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates all maker state and starts its thread; running it again would replace state that
        /// already holds makers.
        /// </summary>
        private void m_ThreadClipMakersCreate()
        {
            m_ClipMakerLimit = -1;
            m_ClipMakerLock = new object();
            m_ClipMakerDictionary= new Dictionary<Guid, ClipMaker>();
            m_ClipMakerIdList = new List<Guid>();
            m_ClipMakersSuccessQueue = new Queue<ClipMaker>();
            m_ClipMakersFailureQueue = new Queue<ClipMaker>();
            m_ClipMakerWO = new AutoResetEvent[(int)enumThreadClipMakerEvents.NumEvents];
            m_ClipMakerWO[(int)enumThreadClipMakerEvents.Exit] = new AutoResetEvent(false);
            m_ClipMakerWO[(int)enumThreadClipMakerEvents.Start] = new AutoResetEvent(false);
            m_ClipMakerThread = new Thread(t_ClipMaker);
            m_ClipMakerThread.Start();
        }

        /// <summary>
        /// After the thread exits, disposes every maker still held: finished ones in both queues
        /// and unfinished ones in the dictionary.
        /// </summary>
        private void m_ThreadClipMakersRelease()
        {
            string Msg;

            try
            {
                if (m_ClipMakerThread != null)
                {
                    if (m_ClipMakerThread.IsAlive == true)
                    {
                        m_ClipMakerWO[(int)enumThreadClipMakerEvents.Exit].Set();
                        m_ClipMakerThread.Join();
                    }
                }

                lock (m_ClipMakerLock)
                {
                    foreach (ClipMaker clipMaker in m_ClipMakersSuccessQueue)
                    {
                        clipMaker.Dispose();
                    }
                    foreach (ClipMaker clipMaker in m_ClipMakersFailureQueue)
                    {
                        clipMaker.Dispose();
                    }
                    foreach (ClipMaker clipMaker in m_ClipMakerDictionary.Values)
                    {
                        clipMaker.Dispose();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipMakersRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Called with m_ClipMakerLock held. A status of zero or more counts as success; the
        /// success queue keeps the ten newest, so the eleventh enqueue disposes the oldest, while
        /// failures stay until release.
        /// </summary>
        private void m_ClipMakerUpdateQueue(ClipMaker _ClipMaker)
        {
            ClipMaker clipMaker = null;
            if ((int)_ClipMaker.Status >= 0)
            {
                m_ClipMakersSuccessQueue.Enqueue(_ClipMaker);

                if (m_ClipMakersSuccessQueue.Count > 10)
                {
                    clipMaker = m_ClipMakersSuccessQueue.Dequeue();
                    clipMaker.Dispose();
                }
            }
            else
            {
                m_ClipMakersFailureQueue.Enqueue(_ClipMaker);
            }
        }

        /// <summary>
        /// Creates all upload state and starts its thread, mirroring the maker setup.
        /// </summary>
        private void m_ThreadClipUploadCreate()
        {
            m_ClipUploadLimit = -1;
            m_ClipUploadLock = new object();
            m_ClipUploadDictionary = new Dictionary<Guid, ClipUpload>();
            m_ClipUploadIdList = new List<Guid>();
            m_ClipUploadSuccessQueue = new Queue<ClipUpload>();
            m_ClipUploadFailureQueue = new Queue<ClipUpload>();
            m_ClipUploadWO = new AutoResetEvent[(int)enumThreadClipUploadEvents.NumEvents];
            m_ClipUploadWO[(int)enumThreadClipUploadEvents.Exit] = new AutoResetEvent(false);
            m_ClipUploadWO[(int)enumThreadClipUploadEvents.Start] = new AutoResetEvent(false);
            m_ClipUploadThread = new Thread(t_ClipUpload);
            m_ClipUploadThread.Start();
        }

        /// <summary>
        /// Joins the upload thread, then disposes finished uploads in both queues and those still
        /// in the dictionary.
        /// </summary>
        private void m_ThreadClipUploadRelease()
        {
            string Msg;

            try
            {
                if (m_ClipUploadThread != null)
                {
                    if (m_ClipUploadThread.IsAlive == true)
                    {
                        m_ClipUploadWO[(int)enumThreadClipUploadEvents.Exit].Set();
                        m_ClipUploadThread.Join();
                    }
                }

                lock (m_ClipUploadLock)
                {
                    foreach (ClipUpload clipUpload in m_ClipUploadSuccessQueue)
                    {
                        clipUpload.Dispose();
                    }
                    foreach (ClipUpload clipUpload in m_ClipUploadFailureQueue)
                    {
                        clipUpload.Dispose();
                    }
                    foreach (ClipUpload clipUpload in m_ClipUploadDictionary.Values)
                    {
                        clipUpload.Dispose();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipUploadRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Same ten-entry retention as m_ClipMakerUpdateQueue, called with m_ClipUploadLock held.
        /// </summary>
        private void m_ClipUploadUpdateQueue(ClipUpload _ClipUpload)
        {
            ClipUpload clipUpload = null;
            if ((int)_ClipUpload.Status >= 0)
            {
                m_ClipUploadSuccessQueue.Enqueue(_ClipUpload);

                if (m_ClipUploadSuccessQueue.Count > 10)
                {
                    clipUpload = m_ClipUploadSuccessQueue.Dequeue();
                    clipUpload.Dispose();
                }
            }
            else
            {
                m_ClipUploadFailureQueue.Enqueue(_ClipUpload);
            }
        }

        /// <summary>
        /// Creates the reformat lock, dictionary, list and events and starts the reformat thread.
        /// </summary>
        private void m_ThreadReformatClipCreate()
        {
            m_ReformatClipLock = new object();
            m_ReformatClipDictionary = new Dictionary<Guid, ClipLocal>();
            m_ReformatClipInfoList = new List<ClipInfo>();
            m_ReformatClipWO = new AutoResetEvent[(int)enumThreadReformatClipEvents.NumEvents];
            m_ReformatClipWO[(int)enumThreadReformatClipEvents.Exit] = new AutoResetEvent(false);
            m_ReformatClipWO[(int)enumThreadReformatClipEvents.Start] = new AutoResetEvent(false);
            m_ReformatClipThread = new Thread(t_ReformatClip);
            m_ReformatClipThread.Start();
        }

        /// <summary>
        /// After the thread exits, aborts and disposes every ClipLocal still queued or
        /// reformatting; their catalog entries are left as they are.
        /// </summary>
        private void m_ThreadReformatClipRelease()
        {
            string Msg;

            try
            {
                if (m_ReformatClipThread != null)
                {
                    if (m_ReformatClipThread.IsAlive == true)
                    {
                        m_ReformatClipWO[(int)enumThreadReformatClipEvents.Exit].Set();
                        m_ReformatClipThread.Join();
                    }
                }

                lock (m_ReformatClipLock)
                {
                    foreach (ClipLocal clipLocal in m_ReformatClipDictionary.Values)
                    {
                        clipLocal.ReformatAbort();
                        clipLocal.Dispose();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ReformatClipRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Broadcasts one event to every notifier. Connect is called before each post, and only
        /// notifiers reporting Connected receive it; the rest miss this event and are tried again
        /// on the next broadcast. The lock is held for the whole loop, so a slow listener also
        /// delays adds, removes and other broadcasts.
        /// </summary>
        protected void m_NotifierPostEvent(Int32 _EventId, Byte[] _Event)
        {
            lock (m_Notifiers)
            {
                foreach (ConnectServiceNotifierPostEvent connectServiceNotifierPostEvent in m_Notifiers.Values)
                {
                    if (connectServiceNotifierPostEvent.Connect() == enumWcfConnectionStatus.Connected)
                    {
                        connectServiceNotifierPostEvent.PostEvent(_EventId, _Event);
                    }
                }
            }
        }

        /// <summary>
        /// File variant of the folders thread; the event array is rebuilt here, so a Set from
        /// command 23 before this point has no array to reach.
        /// </summary>
        private void m_ThreadFoldersFileUpdateCreate()
        {
            m_FoldersUpdateWO = new AutoResetEvent[(int)enumThreadFoldersUpdateEvents.NumEvents];
            m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Exit] = new AutoResetEvent(false);
            m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Start] = new AutoResetEvent(false);
            m_FoldersUpdateThread = new Thread(t_FoldersFileUpdate);
            m_FoldersUpdateThread.Start();
        }

        /// <summary>
        /// Database variant; it overwrites the same fields the file variant uses.
        /// </summary>
        private void m_ThreadFoldersDBUpdateCreate()
        {
            m_FoldersUpdateWO = new AutoResetEvent[(int)enumThreadFoldersUpdateEvents.NumEvents];
            m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Exit] = new AutoResetEvent(false);
            m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Start] = new AutoResetEvent(false);
            m_FoldersUpdateThread = new Thread(t_FoldersDBUpdate);
            m_FoldersUpdateThread.Start();
        }

        /// <summary>
        /// Stops whichever folders thread was started last, if any.
        /// </summary>
        private void m_ThreadFoldersUpdateRelease()
        {
            string Msg;

            try
            {
                if (m_FoldersUpdateThread != null)
                {
                    if (m_FoldersUpdateThread.IsAlive == true)
                    {
                        m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Exit].Set();
                        m_FoldersUpdateThread.Join();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipUploadRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates the move dictionary and events and starts t_ClipMove; errors are logged and
        /// leave no move thread.
        /// </summary>
        private void m_ThreadClipMoveCreate()
        {
            string Msg;
            try
            {
                m_ClipMoveDictionary = new Dictionary<Guid, Guid[]>();
                m_ClipMoveWO = new AutoResetEvent[(int)enumThreadClipMoveEvents.NumEvents];
                m_ClipMoveWO[(int)enumThreadClipMoveEvents.Exit] = new AutoResetEvent(false);
                m_ClipMoveWO[(int)enumThreadClipMoveEvents.Start] = new AutoResetEvent(false);
                m_ClipMoveThread = new Thread(t_ClipMove);
                m_ClipMoveThread.Start();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipMoveCreate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Sets Exit and joins; moves still pending finish first because the worker drains them
        /// before waiting again.
        /// </summary>
        private void m_ThreadClipMoveRelease()
        {
            string Msg;

            try
            {
                if (m_ClipMoveThread != null)
                {
                    if (m_ClipMoveThread.IsAlive == true)
                    {
                        m_ClipMoveWO[(int)enumThreadClipMoveEvents.Exit].Set();
                        m_ClipMoveThread.Join();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipMoveRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates the copy queue and events and starts t_ClipCopy.
        /// </summary>
        private void m_ThreadClipCopyCreate()
        {
            string Msg;
            try
            {
                m_ClipCopyQueue = new Queue<CMND_CLIP_ARCHIVE_REQ_ClipCopy>();
                m_ClipCopyWO = new AutoResetEvent[(int)enumThreadClipCopyEvents.NumEvents];
                m_ClipCopyWO[(int)enumThreadClipCopyEvents.Exit] = new AutoResetEvent(false);
                m_ClipCopyWO[(int)enumThreadClipCopyEvents.Start] = new AutoResetEvent(false);
                m_ClipCopyThread = new Thread(t_ClipCopy);
                m_ClipCopyThread.Start();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipCopyCreate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Sets Exit and joins; queued copies already picked up are completed first.
        /// </summary>
        private void m_ThreadClipCopyRelease()
        {
            string Msg;

            try
            {
                if (m_ClipCopyThread != null)
                {
                    if (m_ClipCopyThread.IsAlive == true)
                    {
                        m_ClipCopyWO[(int)enumThreadClipCopyEvents.Exit].Set();
                        m_ClipCopyThread.Join();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipCopyRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates the delete queue and events and starts t_ClipDelete.
        /// </summary>
        private void m_ThreadClipDeleteCreate()
        {
            string Msg;
            try
            {
                m_ClipDeleteQueue = new Queue<CMND_CLIP_ARCHIVE_REQ_ClipDelete>();
                m_ClipDeleteWO = new AutoResetEvent[(int)enumThreadClipDeleteEvents.NumEvents];
                m_ClipDeleteWO[(int)enumThreadClipDeleteEvents.Exit] = new AutoResetEvent(false);
                m_ClipDeleteWO[(int)enumThreadClipDeleteEvents.Start] = new AutoResetEvent(false);
                m_ClipDeleteThread = new Thread(t_ClipDelete);
                m_ClipDeleteThread.Start();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipDeleteCreate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Sets Exit and joins the delete thread.
        /// </summary>
        private void m_ThreadClipDeleteRelease()
        {
            string Msg;

            try
            {
                if (m_ClipDeleteThread != null)
                {
                    if (m_ClipDeleteThread.IsAlive == true)
                    {
                        m_ClipDeleteWO[(int)enumThreadClipDeleteEvents.Exit].Set();
                        m_ClipDeleteThread.Join();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ClipDeleteRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Creates the acknowledge queue and events and starts t_ClipNewAcknowledge.
        /// </summary>
        private void m_ThreadClipNewAcknowledgeCreate()
        {
            string Msg;

            try
            {
                m_ClipNewAcknowledgeQueue = new Queue<Byte[]>();
                m_ClipNewAcknowledgeWO =
                        new AutoResetEvent[(int)enumThreadClipNewAcknowledgeEvents.NumEvents];
                m_ClipNewAcknowledgeWO[(int)enumThreadClipNewAcknowledgeEvents.Exit] =
                    new AutoResetEvent(false);
                m_ClipNewAcknowledgeWO[(int)enumThreadClipNewAcknowledgeEvents.Start] =
                    new AutoResetEvent(false);
                m_ClipNewAcknowledgeThread = new Thread(t_ClipNewAcknowledge);
                m_ClipNewAcknowledgeThread.Start();
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_ThreadClipNewAcknowledgeCreate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Sets Exit and joins the acknowledge thread.
        /// </summary>
        private void m_ThreadClipNewAcknowledgeRelease()
        {
            string Msg;

            try
            {
                if (m_ClipNewAcknowledgeThread != null)
                {
                    if (m_ClipNewAcknowledgeThread.IsAlive == true)
                    {
                        m_ClipNewAcknowledgeWO[
                            (int)enumThreadClipNewAcknowledgeEvents.Exit].Set();
                        m_ClipNewAcknowledgeThread.Join();
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format(
                    "m_ThreadClipNewAcknowledgeRelease() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        #endregion Create and Release Threads

        #region Commands

        /// <summary>
        /// Replies with the archive id; the request bytes are not read.
        /// </summary>
        protected Byte[] m_CMND_IdGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;

            CMND_CLIP_ARCHIVE_REPLY_IdGet CmndRepIdGet = null;

            _RetCode = 1;
            try
            {
                CmndRepIdGet = new CMND_CLIP_ARCHIVE_REPLY_IdGet(m_Id);
                _RetCode = 0;
            } catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_CMND_IdGet() Exception = {0}", exception.Message);
                System.Diagnostics.Trace.WriteLine(Msg);
            }
            return CmndRepIdGet.ToByteArray();
        }

        /// <summary>
        /// Replies with the machine name stored by g_Initialize; the request bytes are not read.
        /// </summary>
        protected Byte[] m_CMND_ComputerNameGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;

            CMND_CLIP_ARCHIVE_REPLY_ComputerNameGet CmndRepComputerNameGet = null;

            _RetCode = 1;
            try
            {
                CmndRepComputerNameGet = new CMND_CLIP_ARCHIVE_REPLY_ComputerNameGet(m_ComputerName);
                _RetCode = 0;
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ComputerNameGet() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepComputerNameGet.ToByteArray();
        }

        /// <summary>
        /// Queues a new ClipMaker when under the limit. The maker gets the current disk use as a
        /// starting figure, its events are hooked to this archive, and it is registered in both the
        /// dictionary and the list and CreateClip is called under m_ClipMakerLock before Start is
        /// set, so t_ClipMaker finds it complete. There are no reply bytes.
        /// </summary>
        protected Byte[] m_CMND_MakeClip(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_MakeClip CmndReq = null;
            ClipMaker clipMaker = null;

            _RetCode = 1;
            try
            {
                if (m_ClipMakerLimit == -1 || m_ClipMakerIdList.Count <= m_ClipMakerLimit)
                {
                    CmndReq = new CMND_CLIP_ARCHIVE_REQ_MakeClip(_CmndReqByteArray);
                    clipMaker = new ClipMaker(m_ComputerName, m_ClipPath,
                        m_ClipFileSizeLimit, m_DiskSpaceClipsLimit, m_DiskSpaceClipsUsed, m_DiagnosticsEnabled, m_DiagId);
                    clipMaker.SetImageSource(CmndReq);
                    Msg = string.Format("m_CMND_MakeClip() Type = {0}\rSrcId = {1}\rSrcComputer = {2}\rSrcIPAddress = {3}\rSrcConnectionType = {4}\rSrcHttpPort = {5}\rSrcNetTcpPort = {6}\rBeginTime  = {7}\rEndTime    = {8}\rMarkerTime = {9}\rFlags = {10}\rOriginalLocation = {11}\rComment = {12}\rGroupId = {13}\rGroupComment = {14}\rFolderId = {15}",
                        CmndReq._SrcImageType.ToString(),
                        CmndReq.SrcId.ToString(), CmndReq.SrcComputer, CmndReq.SrcIPAddress.ToString(),
                        CmndReq.SrcConnectionType.ToString(), CmndReq.SrcHttpPort, CmndReq.SrcNetTcpPort,
                        CmndReq.BeginTime, CmndReq.EndTime, CmndReq.MarkerTime, CmndReq.Flags,
                        CmndReq.OriginalLocation, CmndReq.Comment, CmndReq.GroupId.ToString(), CmndReq.GroupComment, CmndReq.FolderId.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    clipMaker.OnClipCreateHandler += new ClipCreateEventHandler(m_OnClipCreateHandler);
                    clipMaker.OnClipPercentCompleteHandler += new ClipPercentCompleteEventHandler(m_OnClipPercentCompleteHandler);
                    clipMaker.OnClipCompleteHandler += new ClipCompleteEventHandler(m_OnClipCompleteHandler);
                    lock (m_ClipMakerLock)
                    {
                        m_ClipMakerDictionary[clipMaker.ClipId] = clipMaker;
                        m_ClipMakerIdList.Add(clipMaker.ClipId);
                        clipMaker.CreateClip();
                    }
                    // If another maker is running, this Start finds a busy head and the new maker
                    // waits until the running one completes.
                    m_ClipMakerWO[(int)enumThreadClipMakerEvents.Start].Set();
                    _RetCode = 0;
                }
                else
                {
                    Msg = string.Format("m_CMND_MakeClip() ClipMaker count = {0} and limit = {1}",
                        m_ClipMakerIdList.Count, m_ClipMakerLimit);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_MakeClip() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }
        /// <summary>
        /// Changes the comment in the catalog only, not in the clip file. Event 111 with the
        /// requested comment is posted even for an unknown id; _RetCode is 0 only for a known one.
        /// </summary>
        protected Byte[] m_CMND_ClipCommentChange(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipCommentChange CmndReq = null;
            ClipInfo clipInfo;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipCommentChange(_CmndReqByteArray);
                Msg = string.Format("m_CMND_ClipCommentChange() Clip Id = {0}, Comment = {1}",
                    CmndReq.ClipId.ToString(), CmndReq.ClipComment);
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                lock (m_Clips)
                {
                    if (m_Clips.ContainsKey(CmndReq.ClipId))
                    {
                        clipInfo = m_Clips[CmndReq.ClipId];
                        clipInfo.Comment = CmndReq.ClipComment;
                        m_Clips[CmndReq.ClipId] = clipInfo;
                        _RetCode = 0;
                    }
                    else
                    {
                        Msg = string.Format("m_CMND_ClipCommentChange() Clip Id = {0} did not find Id in dictionary", CmndReq.ClipId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                NE_ClipCommentChange neClipCommentChange = new NE_ClipCommentChange(
                    m_Id, CmndReq.ClipId, CmndReq.ClipComment);
                m_NotifierPostEvent(111, neClipCommentChange.ToByteArray());
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipCommentChange() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Same as the comment change but for the group comment, posted as event 139, again in the
        /// catalog only.
        /// </summary>
        protected Byte[] m_CMND_ClipGroupCommentChange(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange CmndReq = null;
            ClipInfo clipInfo;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange(_CmndReqByteArray);
                Msg = string.Format("m_CMND_ClipGroupCommentChange() Clip Id = {0}, Comment = {1}",
                    CmndReq.ClipId.ToString(), CmndReq.ClipGroupComment);
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);

                lock (m_Clips)
                {
                    if (m_Clips.ContainsKey(CmndReq.ClipId))
                    {
                        clipInfo = m_Clips[CmndReq.ClipId];
                        clipInfo.GroupComment = CmndReq.ClipGroupComment;
                        m_Clips[CmndReq.ClipId] = clipInfo;
                        _RetCode = 0;
                    }
                    else
                    {
                        Msg = string.Format("m_CMND_ClipGroupCommentChange() Clip Id = {0} did not find Id in dictionary", CmndReq.ClipId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                    }
                }
                NE_ClipGroupCommentChange neClipGroupCommentChange = new NE_ClipGroupCommentChange(
                    m_Id, CmndReq.ClipId, CmndReq.ClipGroupComment);
                m_NotifierPostEvent(139, neClipGroupCommentChange.ToByteArray());
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipGroupCommentChange() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Only records the move and wakes t_ClipMove; the catalog and files change later on that
        /// thread. A repeat move to the same folder before the worker runs replaces the earlier
        /// ids.
        /// </summary>
        protected Byte[] m_CMND_ClipMove(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            Guid ClipFolderId = Guid.Empty;
            Guid[] Ids = null;
            CMND_CLIP_ARCHIVE_REQ_ClipMove CmndReqClipMove = null;


            _RetCode = 1;
            try
            {
                CmndReqClipMove = new CMND_CLIP_ARCHIVE_REQ_ClipMove(_CmndReqByteArray);
                ClipFolderId = CmndReqClipMove.ClipFolderId;
                Ids = CmndReqClipMove.ClipIDs;

                lock (m_ClipMoveDictionary)
                {
                    m_ClipMoveDictionary[ClipFolderId] = Ids;
                }
                Msg = string.Format("m_CMND_ClipMove() FolderId = {0}, Clip count = {1}", ClipFolderId.ToString(), Ids.Count());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                m_ClipMoveWO[(int)enumThreadClipMoveEvents.Start].Set();
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipMove() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Queues the delete and wakes t_ClipDelete; the result reaches clients only through event
        /// 112 with the ids actually removed.
        /// </summary>
        protected Byte[] m_CMND_ClipDelete(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;

            _RetCode = 1;
            
            try
            {
                CMND_CLIP_ARCHIVE_REQ_ClipDelete CmndReq =
                    new CMND_CLIP_ARCHIVE_REQ_ClipDelete(_CmndReqByteArray);
                lock (m_ClipDeleteQueue)
                {
                    m_ClipDeleteQueue.Enqueue(CmndReq);
                }
                Msg = string.Format("m_CMND_ClipDelete() ClipCount = {0}", CmndReq.ClipIDs.Count());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                m_ClipDeleteWO[(int)enumThreadClipDeleteEvents.Start].Set();
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipDelete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        private Byte[] m_CMND_UsbDevicesGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            Byte[] CmndRepByteArray = null;
            
            _RetCode = 1;
            return CmndRepByteArray;
        }
        
        /// <summary>
        /// Accepts the export only when the file name is plain, the destination folder exists and
        /// no file of that name is there yet; otherwise the code stays 1. An accepted request is
        /// queued and the worker woken inside the queue lock.
        /// </summary>
        private Byte[] m_CMND_ExportClips(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ExportClips CmndReqExportClips = null;
            Byte[] CmndRepByteArray = null;

            _RetCode = 1;
            try
            {
                CmndReqExportClips = new CMND_CLIP_ARCHIVE_REQ_ExportClips(_CmndReqByteArray);
                Msg = string.Format("m_CMND_ExportClips() Export Path = {0}, Export File Name = {1}, Key = {2}",
                    CmndReqExportClips.ExportPath, CmndReqExportClips.ExportFileName, CmndReqExportClips.Key.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                if (m_IsPlainFileName(CmndReqExportClips.ExportFileName) &&
                    Directory.Exists(CmndReqExportClips.ExportPath) && !File.Exists(Path.Combine(CmndReqExportClips.ExportPath, CmndReqExportClips.ExportFileName)))
                {
                    lock (m_ExportClipsQueue)
                    {
                        m_ExportClipsQueue.Enqueue(CmndReqExportClips);
                        m_ExportClipsWO[(int)enumThreadExportClipsEvents.Start].Set();
                    }
                    _RetCode = 0;
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ExportClips() catch(Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepByteArray;
        }

        /// <summary>
        /// Looks up the id among makers in progress and among reformats, and asks whichever holds
        /// it to abort; a hit in either sets 0. The clip leaves the catalog later, when the
        /// completion handler sees the Abort status.
        /// </summary>
        protected Byte[] m_CMND_ClipAbort(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipAbort CmndReq;
            ClipMaker clipMaker = null;
            ClipLocal clipLocal = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipAbort(_CmndReqByteArray);
                lock (m_ClipMakerLock)
                {
                    if (m_ClipMakerDictionary.ContainsKey(CmndReq.ClipId))
                    {
                        clipMaker = m_ClipMakerDictionary[CmndReq.ClipId];
                        clipMaker.AbortClip();
                        _RetCode = 0;
                    }
                }
                lock (m_ReformatClipLock)
                {
                    if (m_ReformatClipDictionary.ContainsKey(CmndReq.ClipId))
                    {
                        clipLocal = m_ReformatClipDictionary[CmndReq.ClipId];
                        clipLocal.ReformatAbort();
                        _RetCode = 0;
                    }
                }
                Msg = string.Format("m_CMND_ClipAbort() Clip Id = {0}", CmndReq.ClipId.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
            } 
            catch (System.Exception exception) 
            {
                Msg = string.Format("m_CMND_ClipAbort() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

      
        /// <summary>
        /// Pages through the catalog: skips the first PrevClipCount entries in enumeration order
        /// and returns up to NumberRequested. With 25 clips, PrevClipCount 10 and NumberRequested
        /// 10, clips 11 to 20 come back with MoreClips 1; a next call with 20 returns 21 to 25 with
        /// MoreClips left at its default; a call with 25 gets code 1 and a null reply.
        /// </summary>
        protected Byte[] m_CMND_ClipsGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipsGet CmndReq = null;
            CMND_CLIP_ARCHIVE_REPLY_ClipsGet CmndRep = null;
            Int32 ClipCount = 0;
            Byte[] CmndRepByteArray = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipsGet(_CmndReqByteArray);
                if(m_Clips != null)
                {
                    lock (m_Clips)
                    {
                        if (m_Clips.Count() > CmndReq.PrevClipCount)
                        {
                            Msg = string.Format("m_CMND_ClipsGet() PrevClipCount = {0}, NumberRequested = {1}, Total Clip(s) available = {2}",
                                CmndReq.PrevClipCount, CmndReq.NumberRequested, m_Clips.Count());
                            CmndRep = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet();
                            foreach (var item in m_Clips.Values)
                            {
                                ClipCount++;
                                if (ClipCount > CmndReq.PrevClipCount)
                                {
                                    CmndRep.AddClipInfo(item);
                                    // MoreClips is set as soon as the page is full, even when no
                                    // clip remains after it, so a client may need one extra call
                                    // to find the end.
                                    if (CmndRep.Count >= CmndReq.NumberRequested)
                                    {
                                        CmndRep.MoreClips = 1;
                                        break;
                                    }
                                }
                            }
                            Msg = string.Format("m_CMND_ClipsGet() Clips {0} thru {1}({2}) more remaining = {3}",
                                CmndReq.PrevClipCount, ClipCount, CmndRep.Count, CmndRep.MoreClips);
                            m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                            CmndRepByteArray = CmndRep.ToByteArray();
                            _RetCode = 0;
                        }
                        else
                        {
                            Msg = string.Format("m_CMND_ClipsGet() requested clips = {0} out of range {1}",
                                CmndReq.PrevClipCount, m_Clips.Count());
                            m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                        }
                    }
                }
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipsGet() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepByteArray;
        }

        /// <summary>
        /// Converts used bytes to megabytes by multiplying by 2^-20 and truncating: 5,767,168 bytes
        /// gives 5. The limit goes back unconverted.
        /// </summary>
        protected Byte[] m_CMND_DiskSpaceClipsGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet CmndRepDiskSpaceClipsGet = null;
            UInt64 MBytes = 0;
            

            _RetCode = 1;
            try
            {
                MBytes = (UInt64)(m_DiskSpaceClipsUsed * 0.00000095367431640625);
                CmndRepDiskSpaceClipsGet = new CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet(
                    m_DiskSpaceClipsLimit, MBytes);
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_DiskSpaceClipsGet() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepDiskSpaceClipsGet.ToByteArray();
        }

        /// <summary>
        /// The code is the enumRetCodes value cast to int, so a failed Open reports that value
        /// rather than 1.
        /// </summary>
        protected Byte[] m_CMND_ClipImport(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipImport CmndReqClipImport = null;

            _RetCode = 1;
            try
            {
                CmndReqClipImport = new CMND_CLIP_ARCHIVE_REQ_ClipImport(_CmndReqByteArray);
                _RetCode = (int)m_ClipImport(CmndReqClipImport);
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipAdd() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// _RetCode is not preset here; it stays at the 1 set by i_Command until the reply is
        /// built.
        /// </summary>
        protected Byte[] m_CMND_PathGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REPLY_PathGet CmndRepPathGet = null;

            try
            {
                CmndRepPathGet = new CMND_CLIP_ARCHIVE_REPLY_PathGet(m_ClipPath);
                _RetCode = 0;
            } 
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_PathGet() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmndRepPathGet.ToByteArray();

        }
        /// <summary>
        /// Creates an upload for a cataloged clip, keyed by its destination id, calls CreateClip
        /// and wakes the upload thread. An unknown source id creates nothing yet still reports 0.
        /// </summary>
        protected Byte[] m_CMND_ClipUpload(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            ClipInfo clipInfo;
            CMND_CLIP_ARCHIVE_REQ_ClipUpload CmndReq = null;
            ClipUpload clipUpload = null;

            _RetCode = 1;
            try
            {
                if (m_ClipUploadLimit == -1 || m_ClipUploadIdList.Count <= m_ClipUploadLimit)
                {
                    CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipUpload(_CmndReqByteArray);
                    if (m_Clips.ContainsKey(CmndReq.SrcClipId))
                    {
                        clipInfo = m_Clips[CmndReq.SrcClipId];
                        Msg = string.Format("m_CMND_ClipUpload() SrcClipId = {0}\rDestComputer = {1}\rDestIPAddress = {2}\rDestConnectionType = {3}\rDestHttpPort = {4}\rDestNetTcpPort = {5}\rDestClipArchiveId = {6}\rDestGroupId = {7}\rDestFolderId = {8}",
                            CmndReq.SrcClipId.ToString(), CmndReq.DestComputer,
                            CmndReq.DestIPAddress.ToString(), CmndReq.DestConnectionType.ToString(),
                            CmndReq.DestHttpPort, CmndReq.DestNetTcpPort,
                            CmndReq.DestClipArchiveId.ToString(), CmndReq.DestGroupId.ToString(), CmndReq.DestFolderId.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                        clipUpload = new ClipUpload(m_DiagnosticsEnabled, m_DiagId);
                        clipUpload.OnClipUploadCompleteHandler += new ClipUploadCompleteEventHandler(m_OnClipUploadCompleteHandler);
                        clipUpload.SetSource(clipInfo.Id, clipInfo.FullFileName);
                        clipUpload.SetDestination(CmndReq);
                        lock (m_ClipUploadLock)
                        {
                            m_ClipUploadDictionary[clipUpload.DestId] = clipUpload;
                            m_ClipUploadIdList.Add(clipUpload.DestId);
                        }
                        clipUpload.CreateClip();
                        m_ClipUploadWO[(int)enumThreadClipUploadEvents.Start].Set();
                    }
                    _RetCode = 0;
                }
                else
                {
                    Msg = string.Format("m_CMND_ClipUpload() ClipUpload count = {0} and limit = {1}",
                        m_ClipUploadIdList.Count, m_ClipUploadLimit);
                    m_DiagSendMsg(enumDiagMsgType.Error, Msg);
                }
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipUpload() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }
        
        /// <summary>
        /// Registers a clip reported by another party; the code is v_ClipNew's enumRetCodes value
        /// as int.
        /// </summary>
        protected Byte[] m_CMND_ClipNew(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipNew CmndReq = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipNew(_CmndReqByteArray);
                _RetCode = (int)v_ClipNew(CmndReq.Id,
                    CmndReq.Path, CmndReq.Name, CmndReq.Status, CmndReq.Type,
                    CmndReq.MarkerTime, CmndReq.OriginalLocation, CmndReq.Comment, CmndReq.PercentComplete,
                    CmndReq.GroupId, CmndReq.GroupComment, CmndReq.FolderId, CmndReq.New);
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipNew() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Applies a progress report from another party; the code is m_ClipPercentComplete's result
        /// as int.
        /// </summary>
        protected Byte[] m_CMND_ClipPercentComplete(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete CmndReq = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete(_CmndReqByteArray);
                _RetCode = (int)m_ClipPercentComplete(
                    CmndReq.Id, CmndReq.PercentComplete);
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipPercentComplete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }

            return null;
        }
        /// <summary>
        /// Applies a completion report from another party through m_ClipComplete; the code is its
        /// result as int.
        /// </summary>
        protected Byte[] m_CMND_ClipComplete(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipComplete CmndReq = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipComplete(_CmndReqByteArray);
                _RetCode = (int)m_ClipComplete(
                    CmndReq.Id, CmndReq.Status, 
                    CmndReq.PercentComplete, CmndReq.Size, CmndReq.PixelFormat, 
                    CmndReq.WidthMax, CmndReq.HeightMax, CmndReq.ImageSizeMax, CmndReq.DefaultImage);
            } catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipComplete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }
        
        /// <summary>
        /// Queues the copy and wakes t_ClipCopy; the new clip reaches clients through events 108
        /// and 110.
        /// </summary>
        protected Byte[] m_CMND_ClipCopy(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg = string.Empty;
            CMND_CLIP_ARCHIVE_REQ_ClipCopy CmndReq = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipCopy(_CmndReqByteArray);
                
                lock (m_ClipCopyQueue)
                {
                    m_ClipCopyQueue.Enqueue(CmndReq);
                }
                Msg = string.Format("m_CMND_ClipCopy() ClipSource = {0}, FolderId = {1}, GroupId = {2}", CmndReq.ClipSource, CmndReq.ClipFolderId.ToString(), CmndReq.ClipGroupId.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                m_ClipCopyWO[(int)enumThreadClipCopyEvents.Start].Set();
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipCopy() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Starts an asynchronous scan only if none has finished and none is running, checked under
        /// m_ClipsInitLock so two requests cannot both start one; reports 0 either way. Completion
        /// is announced by event 143 and can be polled with command 27.
        /// </summary>
        protected Byte[] m_CMND_ClipsInitRequest(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg = string.Empty;

            _RetCode = 1;
            try
            {
                lock (m_ClipsInitLock)
                {
                    if (!m_bClipsInitComplete && (m_ClipsInitThread == null || !m_ClipsInitThread.IsAlive))
                    {
                        m_ThreadClipsInitCreate(false);
                    }
                }
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipsInitRequest() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Replies with whether the catalog scan has finished.
        /// </summary>
        protected Byte[] m_CMND_ClipsInitComplete(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg = string.Empty;
            CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete CmdRepClipsInitComplete = null;

            _RetCode = 1;
            try
            {
                CmdRepClipsInitComplete = new CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete(m_bClipsInitComplete);
                Msg = string.Format("m_CMND_ClipsInitComplete() ClipsInitComplete = {0}", m_bClipsInitComplete.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipsInitComplete() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmdRepClipsInitComplete.ToByteArray();
        }

        /// <summary>
        /// Stores the raw request and wakes the acknowledge thread; parsing happens there, so a
        /// malformed request still gets 0 here and fails later in the log.
        /// </summary>
        protected Byte[] m_CMND_ClipNewAcknowledge(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg = string.Empty;

            _RetCode = 1;
            try
            {
                lock (m_ClipNewAcknowledgeQueue)
                {
                    m_ClipNewAcknowledgeQueue.Enqueue(_CmndReqByteArray);
                }
                m_ClipNewAcknowledgeWO[
                                (int)enumThreadClipNewAcknowledgeEvents.Start].Set();

                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipNewAcknowledge() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Replies with a buffer of the requested size; both arrays start zeroed, so the reply
        /// carries ImageSize zero bytes. A negative size throws on allocation and the catch logs
        /// it.
        /// </summary>
        protected Byte[] m_CMND_DataLinkTest(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg = string.Empty;
            CMND_CLIP_ARCHIVE_REPLY_DataLinkTest CmdRepDataLinkTest = null;
            Byte[] byImage;
            Byte[] byCopyImage;

            _RetCode = 1;
            try
            {
                CMND_CLIP_ARCHIVE_REQ_DataLinkTest CmndReqDataLinkTest =
                    new CMND_CLIP_ARCHIVE_REQ_DataLinkTest(_CmndReqByteArray);
                byImage = new Byte[CmndReqDataLinkTest.ImageSize];
                byCopyImage = new Byte[CmndReqDataLinkTest.ImageSize];
                Array.Copy(byCopyImage, byImage, CmndReqDataLinkTest.ImageSize);

                CmdRepDataLinkTest = new CMND_CLIP_ARCHIVE_REPLY_DataLinkTest(
                    CmndReqDataLinkTest.ImageSize, byImage);

                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_DataLinkTest() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return CmdRepDataLinkTest.ToByteArray();
        }

        
        /// <summary>
        /// Accepts a single file name: not empty, no character from Path.GetInvalidFileNameChars,
        /// which includes the directory separators on Windows, and not . or .., so Path.Combine
        /// with it names a file directly inside the given folder. clip1 passes while .. and
        /// sub\clip1 fail.
        /// </summary>
        private static bool m_IsPlainFileName(string _Name)
        {
            return !string.IsNullOrEmpty(_Name)
                && _Name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && _Name != "." && _Name != "..";
        }

        /// <summary>
        /// Recomputes used megabytes and free percent for diagnostics and broadcasts event 119 with
        /// limit and used megabytes. With 262,144,000 bytes used, that is 250 MB; against a limit
        /// of 1000 it is 25% used, so 75 is shown as available. Truncation applies: 250 of 300 is
        /// 83.3%, cast to 83, leaving 17.
        /// </summary>
        private void m_DiskSpaceClipsUpdate()
        {
            UInt64 DiskSpaceUsedMBytes = (UInt64)(m_DiskSpaceClipsUsed * 0.00000095367431640625);
            m_DiagSetProperty((int)enumDiagProps.DP_DISK_SPACE_CLIPS_USED, DiskSpaceUsedMBytes);
            UInt64 DiskSpaceAvailablePrecent = 100 - (UInt64)(((double)(DiskSpaceUsedMBytes / (double)m_DiskSpaceClipsLimit))*100);
            m_DiagSetProperty((int)enumDiagProps.DP_DISK_SPACE_CLIPS_AVAILABLE, DiskSpaceAvailablePrecent);
            NE_ClipArchiveDiskSpaceChange neClipArchiveDiskSpaceChange = new NE_ClipArchiveDiskSpaceChange(m_Id, m_DiskSpaceClipsLimit, DiskSpaceUsedMBytes);
            m_NotifierPostEvent(119, neClipArchiveDiskSpaceChange.ToByteArray());
        }

        /// <summary>
        /// Looks up the upload by the request's clip id and asks it to abort; the code is 0 only
        /// when it was found.
        /// </summary>
        protected Byte[] m_CMND_ClipAbortUpload(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_ClipAbortUpload CmndReq;
            ClipUpload clipUpload = null;

            _RetCode = 1;
            try
            {
                CmndReq = new CMND_CLIP_ARCHIVE_REQ_ClipAbortUpload(_CmndReqByteArray);
                lock (m_ClipUploadLock)
                {
                    if (m_ClipUploadDictionary.ContainsKey(CmndReq.ClipId))
                    {
                        clipUpload = m_ClipUploadDictionary[CmndReq.ClipId];
                        clipUpload.AbortClip();
                        _RetCode = 0;
                    }
                }
                Msg = string.Format("m_CMND_ClipAbortUpload() Clip Id = {0}", CmndReq.ClipId.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, Msg);
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("m_CMND_ClipAbortUpload() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        /// <summary>
        /// Replies with the source clip type given to g_Initialize.
        /// </summary>
        protected Byte[] m_CMND_SrcClipTypeGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet CmndRepSrcClipType = null;

            _RetCode = 1;
            try
            {
                CmndRepSrcClipType = new CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet(m_SrcClipType);
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_CMND_SrcClipTypeGet() Exception = {0}", exception.Message);
                System.Diagnostics.Trace.WriteLine(Msg);
            }
            return CmndRepSrcClipType.ToByteArray();
        }

        /// <summary>
        /// Replies with the current folder string, which may be empty if no folders init loaded
        /// one.
        /// </summary>
        protected Byte[] m_CMND_FoldersGet(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REPLY_FoldersGet CmndRepFolders = null;

            _RetCode = 1;
            try
            {
                CmndRepFolders = new CMND_CLIP_ARCHIVE_REPLY_FoldersGet(m_Folders);
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_CMND_FoldersGet() Exception = {0}", exception.Message);
                System.Diagnostics.Trace.WriteLine(Msg);
            }
            return CmndRepFolders.ToByteArray();
        }

        /// <summary>
        /// Replaces the folder string, posts the change together with the requesting client id, and
        /// wakes the folders thread, which saves it to the file or database set up by the last
        /// folders init. If no folders init ran, the Set throws after the change and event have
        /// gone out, and the command reports 1.
        /// </summary>
        protected Byte[] m_CMND_FoldersUpdate(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            string Msg;
            CMND_CLIP_ARCHIVE_REQ_FoldersUpdate CmndReqFoldersUpdate = null;

            _RetCode = 1;
            try
            {
                CmndReqFoldersUpdate = new CMND_CLIP_ARCHIVE_REQ_FoldersUpdate(_CmndReqByteArray);
                lock (m_Folders)
                {
                    m_Folders = CmndReqFoldersUpdate.Folders;
                    m_DiagSetProperty((int)enumDiagProps.DP_FOLDERS_LENGTH, m_Folders.Length);
                    Msg = string.Format("m_CMND_FoldersUpdate() Folders Length = {0}", m_Folders.Length.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg);
                    
                    NE_ClipArchiveFoldersChange neClipArchiveFoldersChange = new NE_ClipArchiveFoldersChange(
                        m_Id, m_Folders, CmndReqFoldersUpdate.ClientId);
                    m_NotifierPostEvent(neClipArchiveFoldersChange.EventId, neClipArchiveFoldersChange.ToByteArray());
                    m_FoldersUpdateWO[(int)enumThreadFoldersUpdateEvents.Start].Set();
                }
                _RetCode = 0;
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_CMND_FoldersUpdate() Exception = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return null;
        }

        #endregion Commands

        #endregion Private Methods

        #region Diagnostics
        /// <summary>
        /// Does nothing unless diagnostics are enabled. Fetches the class factory of the
        /// diagnostics COM class, allowing an in-process or local server (0x1 | 0x4), wraps the
        /// pointer and releases the raw reference because the wrapper holds its own. Then creates
        /// the diagnostics object under the parent id, filling m_DiagId and m_DiagObject; on
        /// success the properties are added and a one-second heartbeat timer starts.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(String DiagName, double _DiagParentId)
        {
            string Msg;
            enumRetCodes rc = enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled)
                {
                    Guid CLSID_DiagCollection = typeof(DiagCollectionClass).GUID;
                    Guid riid = typeof(DiagCollectionFactory).GUID;
                    IntPtr temp;

                    CoGetClassObject(ref CLSID_DiagCollection, 0x4 | 0x1, IntPtr.Zero, ref riid, out temp);

                    if (temp != IntPtr.Zero)
                    {
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(temp);
                        Marshal.Release(temp);

                        if (m_DiagFactory != null)
                        {
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                rc = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_DiagCreateSvcs() catch (Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
            return rc;
        }

        /// <summary>
        /// Stops the heartbeat first, then releases the object from the factory, shuts it down and
        /// frees both COM wrappers; setting them to null turns every later diagnostics call into a
        /// no-op.
        /// </summary>
        protected void m_DiagRelease()
        {
            string Msg;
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
            } catch (System.Exception exception)
            {
                Msg = string.Format("ClipArchive::m_DiagRelease() catch (Exception) = {0}", exception.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg);
            }
        }

        /// <summary>
        /// Adds the twelve properties in the order of enumDiagProps; the returned index is ignored,
        /// so this order is what makes the enum values valid. Failures are dropped.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    int index;
                    m_DiagObject.AddObjectProperty(out index, "Diag Ctr", 0);
                    m_DiagObject.AddObjectProperty(out index, "Init Complete", m_bClipsInitComplete.ToString());
                    m_DiagObject.AddObjectProperty(out index, "Id", "");
                    m_DiagObject.AddObjectProperty(out index, "Location", "");
                    m_DiagObject.AddObjectProperty(out index, "Clip Path", "");
                    m_DiagObject.AddObjectProperty(out index, "Clip Ctr", 0);
                    m_DiagObject.AddObjectProperty(out index, "Clip File Size Limit", 0);
                    m_DiagObject.AddObjectProperty(out index, "Disk Space Limit(MBytes)", 0);
                    m_DiagObject.AddObjectProperty(out index, "Disk Space Used(MBytes)", 0);
                    m_DiagObject.AddObjectProperty(out index, "Disk Space Available(%)", 0);
                    m_DiagObject.AddObjectProperty(out index, "Folders Length", 0);
                    m_DiagObject.AddObjectProperty(out index, "Num Notifier(s)", 0);
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Sets one property by enumDiagProps index; does nothing when diagnostics are off and
        /// ignores errors.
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
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Sends a message with id 0; does nothing without a diagnostics object and ignores errors,
        /// so logging cannot throw into the caller.
        /// </summary>
        protected void m_DiagSendMsg(enumDiagMsgType MsgType, string Msg)
        {
            double MsgId = 0;
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(MsgId, (int)MsgType, Msg);
                }
            } catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Like m_DiagSendMsg but can also write to the trace with a class prefix, which works even
        /// when diagnostics are off.
        /// </summary>
        protected void m_DiagSendMsgEx(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            double MsgId = 0;
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(MsgId, (int)_MsgType, _Msg);
                }
                if(_bTrace)
                {
                    string Msg = string.Format("ClipArchive::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(Msg);
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion Diagnostics
    }
}
