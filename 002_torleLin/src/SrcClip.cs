/*
 * Keeps a local mirror of one clip archive. m_InitProperties reads the archive's id, path, type,
 * folders and disk space, and m_ClipsInit pages the clip list into m_ClipIds and m_ClipInfos once
 * the archive reports its clips ready. Notifier events then patch that cache and are relayed as
 * events raised on new threads. GetClip and ReleaseClip manage per-key Clip objects, which follow
 * the status the owner pushes down. Public commands need Accessible and Connected status and
 * serialise on LockPublicFunction, while the clip collections are guarded by m_LockClips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using _calnoTo;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;

namespace _torleLin
{
    /// <summary>
    /// Client of one clip archive (ServiceClipArchive): the base of Engine, LocalComputer and
    /// CloudView and their archives. It keeps the archive's clip list, hands out Clip objects per
    /// id and key (as Engine does with cameras), sends the archive commands and turns the
    /// archive's notifier events into the ISrcClip events. The internal SrcClip_ methods run on
    /// the owners' worker threads and never take LockPublicFunction (CloudView holds it during a
    /// synchronous login while its login thread calls them).
    /// </summary>
    public class SrcClip : SrcConnection, ISrcClip
    {
        // Clips read per ClipsGet request; each clip carries its default image.
        private const int ClipsGetCount = 10;

        public event ClipNewEventHandler OnClipNewHandler;
        public event ClipNewCountChangeHandler OnClipNewCountChangeHandler;
        public event ClipPercentCompleteEventHandler OnClipPercentCompleteHandler;
        public event ClipCompleteEventHandler OnClipCompleteHandler;
        public event ClipCommentChangeEventHandler OnClipCommentChangeHandler;
        public event ClipGroupCommentChangeEventHandler OnClipGroupCommentChangeHandler;
        public event ClipMoveEventHandler OnClipMoveHandler;
        public event ClipDeleteEventHandler OnClipDeleteHandler;
        public event ClipFoldersChangeHandler OnClipFoldersChangeHandler;
        public event DiskSpaceUsedChangedHandler OnDiskSpaceUsedHandler;
        public event DataLinkTestEventHandler OnDataLinkTestHandler;
        public event DataLinkTestFailureEventHandler OnDataLinkTestFailureHandler;
        /// <summary>
        /// Internal events: status forwarded from the archive service, and the start and end of
        /// clip reading; only code in this assembly can subscribe.
        /// </summary>
        internal event ConnectionStatusEventHandler OnSrcClipConnectionStatusHandler;
        internal event ClipsInitPendingEventHandler OnClipsInitPendingHandler;
        internal event ClipsInitCompleteEventHandler OnClipsInitCompleteHandler;

        /// <summary>
        /// Null until a SrcClip_Initialize method creates it, and again after SrcClip_Release.
        /// Those methods reuse an existing instance instead of creating a second one.
        /// </summary>
        protected ConnectServiceClipArchive m_ServiceClipArchive;

        /// <summary>
        /// Empty until IdGet succeeds. Archive events are matched against it, and the init-complete
        /// event is acted on only when it is not empty.
        /// </summary>
        private Guid m_ClipArchiveId = Guid.Empty;
        private string m_Path = "";
        private enumSrcClipType m_SrcClipType = enumSrcClipType.Unknown;
        private string m_Folders = "";
        /// <summary>
        /// Both come from DiskSpaceClipsGet or the disk-space event. DiskSpaceAvailable clamps
        /// their difference at zero: a limit of 1000 and a used amount of 1200 give 0, not an
        /// unsigned wrap-around.
        /// </summary>
        private ulong m_DiskSpaceLimit;
        private ulong m_DiskSpaceUsed;
        /// <summary>
        /// Cached number of cached clips with New set. m_NewClipCountUpdate recomputes it and
        /// raises the change event only when the number differs.
        /// </summary>
        private ulong m_NewClipCount;
        private bool m_ClipsInitComplete;
        /// <summary>
        /// The status last given by the owner, applied to each Clip that GetClip creates
        /// afterwards; NotAllowed until the owner sets another.
        /// </summary>
        private enumWcfConnectionStatus m_ClipsConnectionStatus = enumWcfConnectionStatus.NotAllowed;
        /// <summary>
        /// Guards m_ClipIds, m_ClipInfos, m_Clips and m_ClipsInitComplete. Notifier forwarding and
        /// m_ForEachClip copy the Clip objects out and call them only after releasing it.
        /// </summary>
        private object m_LockClips = new object();
        /// <summary>
        /// Keeps the clips in arrival order. m_ClipInfos holds the data for the same ids, and every
        /// change to one is made together with the other under m_LockClips.
        /// </summary>
        private List<Guid> m_ClipIds = new List<Guid>();
        private Dictionary<Guid, ClipInfo> m_ClipInfos = new Dictionary<Guid, ClipInfo>();
        /// <summary>
        /// Maps clip id to (key to Clip). Each GetClip call adds a separate Clip under its own key,
        /// and an id's inner dictionary is removed once its last key is released.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, Clip>> m_Clips = new Dictionary<Guid, Dictionary<Guid, Clip>>();
        /// <summary>
        /// At most one test thread runs at a time; m_DataLinkTestStop is both its stop signal and
        /// its one-second pacing wait.
        /// </summary>
        private Thread m_DataLinkTestThread;
        private ManualResetEvent m_DataLinkTestStop = new ManualResetEvent(false);
        private Diagnostics m_Diag;

        public SrcClip()
        {
        }

        public override void Dispose()
        {
            try
            {
                // The test thread is stopped before the archive is released, because that thread
                // sends its requests through m_ServiceClipArchive.
                DataLinkTestStop();
                SrcClip_Release();
                base.Dispose();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("SrcClip::Dispose() Exception = {0}", e.Message));
            }
        }

        #region Properties

        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }

        public string Path
        {
            get { return m_Path; }
        }

        public bool ClipsInitComplete
        {
            get { return m_ClipsInitComplete; }
        }

        public enumSrcClipType SrcClipType
        {
            get { return m_SrcClipType; }
        }

        public string Folders
        {
            get { return m_Folders; }
        }

        public ulong DiskSpaceAvailable
        {
            get { return (m_DiskSpaceLimit > m_DiskSpaceUsed) ? m_DiskSpaceLimit - m_DiskSpaceUsed : 0; }
        }

        public ulong DiskSpaceClipsUsed
        {
            get { return m_DiskSpaceUsed; }
        }

        public ulong NewClipCount
        {
            get { return m_NewClipCount; }
        }

        #endregion

        #region Public functions

        public Guid[] GetClipIds()
        {
            lock (m_LockClips)
            {
                // Returns a copy, so callers can enumerate it while events add or remove ids.
                return m_ClipIds.ToArray();
            }
        }

        /// <summary>
        /// Each call builds a new Clip bound to a new random key; the key goes back to ReleaseClip.
        /// An unknown id is logged and gives null with an empty key.
        /// </summary>
        public Clip GetClip(Guid _RequestedClipId, out Guid _Key)
        {
            Clip clip = null;
            ClipInfo clipInfo;

            lock (LockPublicFunction)
            {
                _Key = Guid.Empty;
                try
                {
                    lock (m_LockClips)
                    {
                        if (!m_ClipInfos.TryGetValue(_RequestedClipId, out clipInfo))
                        {
                            throw new ArgumentException("Clip Id Invalid");
                        }
                        _Key = Guid.NewGuid();
                        clip = v_SrcClip_ClipNew();
                        // Each clip gets its own Diagnostics, labelled with the clip id and
                        // sharing this archive's enabled flag and id.
                        clip.v_SrcBase_Diagnostics(new Diagnostics(m_Diag.Enabled, m_Diag.Id, "Clip " + _RequestedClipId.ToString()));
                        // Connection settings are copied from this source, including the
                        // connection type in use, before i_Initialize receives the cached ClipInfo
                        // and this archive's id.
                        clip.i_SrcConn_Initialize(ComputerName, IPAddress, NetTcpPort, HttpPort, CurrentWcfConnectionType, SrcConn_SendTimeout);
                        if (clip.i_Initialize(clipInfo, m_ClipArchiveId, clipInfo.FullFileName))
                        {
                            // The new clip starts with the current access status and the clips
                            // status from m_ClipsConnectionStatus, so it matches clips created
                            // earlier.
                            clip.i_AccessStatusUpdate(AccessStatus);
                            clip.i_ConnectionStatusUpdate(m_ClipsConnectionStatus);
                            // The first key for an id creates its inner dictionary; later calls
                            // for the same id add beside it.
                            if (!m_Clips.ContainsKey(_RequestedClipId))
                            {
                                m_Clips.Add(_RequestedClipId, new Dictionary<Guid, Clip>());
                            }
                            m_Clips[_RequestedClipId].Add(_Key, clip);
                        }
                    }
                }
                catch (Exception e)
                {
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::GetClip() Exception = {0}", e.Message));
                }
            }
            return clip;
        }

        public void ReleaseClip(Guid _ClipId, Guid _Key)
        {
            Dictionary<Guid, Clip> clipKeys;

            lock (LockPublicFunction)
            {
                try
                {
                    lock (m_LockClips)
                    {
                        // An unknown id or key is ignored silently. Otherwise the Clip is disposed
                        // before removal, and the id entry is dropped once no key remains.
                        if (m_Clips.TryGetValue(_ClipId, out clipKeys) && clipKeys.ContainsKey(_Key))
                        {
                            clipKeys[_Key].Dispose();
                            clipKeys.Remove(_Key);
                            if (clipKeys.Count == 0)
                            {
                                m_Clips.Remove(_ClipId);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::ReleaseClip() Exception = {0}", e.Message));
                }
            }
        }

        public int ClipMove(Guid _FolderId, Guid[] _ClipIDs)
        {
            // Goes through m_Command, which throws InvalidOperationException when the source is
            // not Accessible or not Connected and otherwise returns the archive's code. Folder ids
            // change locally only in the ID_ClipFolderIdChange branch.
            return m_Command(new CMND_CLIP_ARCHIVE_REQ_ClipMove(_ClipIDs, _FolderId));
        }

        public int ClipCopy(Clip _Clip, Guid _FolderId, Guid _GroupId)
        {
            // The archive is given the clip's Path, not its id.
            return m_Command(new CMND_CLIP_ARCHIVE_REQ_ClipCopy(_Clip.Path, _FolderId, _GroupId));
        }

        public int ClipDelete(Guid[] _ClipIDs)
        {
            // The local cache is not touched here; ids leave it only in the ID_ClipDelete branch
            // of v_SrcClip_NotifierEvent.
            return m_Command(new CMND_CLIP_ARCHIVE_REQ_ClipDelete(_ClipIDs));
        }

        public int ClipAbort(Guid _ClipId)
        {
            return m_Command(new CMND_CLIP_ARCHIVE_REQ_ClipAbort(_ClipId));
        }

        public int ClipNewAcknowledge(Guid[] _ClipIDs)
        {
            lock (LockPublicFunction)
            {
                // Checked here directly because this command goes through the overridable builder
                // rather than m_Command; the check throws instead of returning a code.
                m_CheckConnected();
                return v_CMND_CLIP_ARCHIVE_REQ_NewAcknowledge(_ClipIDs);
            }
        }

        public int FoldersUpdate(Guid _ClientId, string _Folders)
        {
            // m_Folders changes only when the folders-changed event is handled, not when this
            // request is sent.
            return m_Command(new CMND_CLIP_ARCHIVE_REQ_FoldersUpdate(_ClientId, _Folders));
        }

        /// <summary>
        /// Starts a thread that sends DataLinkTest requests of _ImageSize bytes once a second and
        /// reports the measured rate. With _FindOptimal the size is doubled while the rate still
        /// grows; the last size that raised it is kept and reported as optimal.
        /// </summary>
        public int DataLinkTestStart(int _ImageSize, bool _FindOptimal)
        {
            lock (LockPublicFunction)
            {
                m_CheckConnected();
                // While a test is running, a second start returns Failure instead of restarting
                // it.
                if (m_DataLinkTestThread != null && m_DataLinkTestThread.IsAlive)
                {
                    return (int)enumRetCodes.Failure;
                }
                // Reset before the thread starts. Otherwise a Set left by an earlier stop or
                // shutdown would end the new test right after its first request, since the loop's
                // wait would return at once.
                m_DataLinkTestStop.Reset();
                m_DataLinkTestThread = new Thread(() => t_DataLinkTest(_ImageSize, _FindOptimal));
                // A background thread, so it does not keep the process alive.
                m_DataLinkTestThread.IsBackground = true;
                m_DataLinkTestThread.Start();
                return (int)enumRetCodes.Success;
            }
        }

        public int DataLinkTestStop()
        {
            // Setting the event ends the thread's wait at once. Join gives it up to 10 seconds to
            // finish a request in progress, the reference is dropped either way, and Success is
            // returned in any case.
            m_DataLinkTestStop.Set();
            if (m_DataLinkTestThread != null && m_DataLinkTestThread.IsAlive)
            {
                m_DataLinkTestThread.Join(10000);
            }
            m_DataLinkTestThread = null;
            return (int)enumRetCodes.Success;
        }

        #endregion

        #region Internal functions (for the owners)

        /// <summary>
        /// Opens the session on the archive service (Engine and CloudView Connect).
        /// </summary>
        internal bool SrcClip_Connect(ref enumRetCodes _RetCode)
        {
            _RetCode = enumRetCodes.Failure;
            // Returns false without trying when no archive service has been created yet.
            if (m_ServiceClipArchive != null && m_ServiceClipArchive.Connect() == enumWcfConnectionStatus.Connected)
            {
                _RetCode = enumRetCodes.Success;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The local archive (named pipes, default archive of this computer).
        /// </summary>
        internal bool SrcClip_InitializeLocal(bool _Disconnect)
        {
            // The service is created only on the first call; later calls reuse it and repeat only
            // the connect and the property reads.
            if (m_ServiceClipArchive == null)
            {
                m_ServiceClipArchiveCreate(new ConnectServiceClipArchive(m_Diag.Enabled, m_Diag.Id));
            }
            return m_Initialize(_Disconnect);
        }

        /// <summary>
        /// The default archive of a remote computer (an engine), at its address and ports.
        /// </summary>
        internal bool SrcClip_InitializeRemote(bool _Disconnect)
        {
            if (m_ServiceClipArchive == null)
            {
                m_ServiceClipArchiveCreate(new ConnectServiceClipArchive(ComputerName, IPAddress, NetTcpPort, HttpPort,
                    DefaultWcfConnectionType, SrcConn_SendTimeout, m_Diag.Enabled, m_Diag.Id));
            }
            return m_Initialize(_Disconnect);
        }

        /// <summary>
        /// A named archive of a remote computer (the cloud view's and its shares' archives).
        /// </summary>
        internal bool SrcClip_InitializeRemoteEx(Guid _ClipArchiveId, bool _Disconnect)
        {
            // _ClipArchiveId selects the archive on the remote computer; the id stored in
            // m_ClipArchiveId is still the one IdGet returns.
            if (m_ServiceClipArchive == null)
            {
                m_ServiceClipArchiveCreate(new ConnectServiceClipArchive(_ClipArchiveId, ComputerName, IPAddress, NetTcpPort, HttpPort,
                    DefaultWcfConnectionType, SrcConn_SendTimeout, m_Diag.Enabled, m_Diag.Id));
            }
            return m_Initialize(_Disconnect);
        }

        /// <summary>
        /// Asks the archive to read its clips; completion arrives as the clips-init-complete event.
        /// </summary>
        internal int SrcClip_ClipsInitRequest()
        {
            int retCode = (int)enumRetCodes.Failure;
            try
            {
                // The command carries no payload and its reply is ignored; only retCode matters.
                // On success the hook and the pending event mark that clip reading has started.
                m_ServiceClipArchive.Command((int)enumClipArchiveCommands.ClipsInitRequest, null, ref retCode);
                if (retCode == (int)enumRetCodes.Success)
                {
                    v_SrcClip_ClipsInitPending();
                    m_Raise(OnClipsInitPendingHandler, new EventArgsClipsInit(Id));
                }
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::SrcClip_ClipsInitRequest() Exception = {0}", e.Message));
            }
            return retCode;
        }

        /// <summary>
        /// The owner's access status changed (the owner has already stored it). Accessible with
        /// _InitProps re-reads the archive properties and clip list; the clips follow the status.
        /// </summary>
        internal void SrcClip_AccessStatusUpdate(enumWcfAccessStatus _AccessStatus, bool _InitProps)
        {
            try
            {
                // Properties and clips are re-read only for Accessible with _InitProps and an
                // existing service. Any other case only passes the status on to the clips.
                if (_AccessStatus == enumWcfAccessStatus.Accessible && _InitProps && m_ServiceClipArchive != null)
                {
                    m_InitializeProperties();
                }
                m_ForEachClip(clip => clip.i_AccessStatusUpdate(_AccessStatus));
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::SrcClip_AccessStatusUpdate() Exception = {0}", e.Message));
            }
        }

        /// <summary>
        /// The status the owner gives its clips (NotConnected: may connect, NotAllowed: may not).
        /// </summary>
        internal void SrcClip_ClipsConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus)
        {
            // Stored first, so clips created later in GetClip start with the same status as those
            // updated here.
            m_ClipsConnectionStatus = _ConnectionStatus;
            m_ForEachClip(clip => clip.i_ConnectionStatusUpdate(_ConnectionStatus));
        }

        internal void SrcClip_IPAddressUpdate(IPAddress _IPAddress)
        {
            if (m_ServiceClipArchive != null)
            {
                m_ServiceClipArchive.IPAddressUpdate(_IPAddress, false);
            }
            // Open Clip objects receive the new address as well.
            m_ForEachClip(clip => clip.i_IPAddressUpdate(_IPAddress));
        }

        internal void SrcClip_ServiceDisconnect()
        {
            if (m_ServiceClipArchive != null)
            {
                m_ServiceClipArchive.Disconnect();
            }
            // Each open Clip closes its own session too. Unlike SrcClip_Release, the objects and
            // caches stay.
            m_ForEachClip(clip => clip.i_ServiceDisconnect());
        }

        /// <summary>
        /// Drops the archive: clips, clip list and service (CloudView logout and login failure).
        /// </summary>
        internal void SrcClip_Release()
        {
            try
            {
                // Clips are disposed and all caches emptied under the lock, so GetClip cannot hand
                // out a clip from a list being torn down. Resetting m_ClipsInitComplete lets a
                // later m_ClipsInit read the list again.
                lock (m_LockClips)
                {
                    foreach (Dictionary<Guid, Clip> clipKeys in m_Clips.Values)
                    {
                        foreach (Clip clip in clipKeys.Values)
                        {
                            clip.Dispose();
                        }
                    }
                    m_Clips.Clear();
                    m_ClipInfos.Clear();
                    m_ClipIds.Clear();
                    m_ClipsInitComplete = false;
                    m_NewClipCount = 0;
                }
                if (m_ServiceClipArchive != null)
                {
                    // The status handler is detached before disposal, so the old service's events
                    // stop reaching OnSrcClipConnectionStatusHandler.
                    m_ServiceClipArchive.OnConnectionStatusHandler -= m_OnConnectionStatusHandler;
                    m_ServiceClipArchive.Dispose();
                    m_ServiceClipArchive = null;
                }
                // With the id back to empty, the init-complete event is ignored until IdGet
                // succeeds again.
                m_ClipArchiveId = Guid.Empty;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("SrcClip::SrcClip_Release() Exception = {0}", e.Message));
            }
        }

        #endregion

        #region Overridables

        /// <summary>
        /// GetClip calls this for each request; a derived class can return its own Clip subtype
        /// here.
        /// </summary>
        protected virtual Clip v_SrcClip_ClipNew()
        {
            return new Clip();
        }

        /// <summary>
        /// _ClipCtr is the offset of the first clip wanted and _NumberRequested the page size. The
        /// raw reply goes back through the ref array for m_ClipsInit to parse.
        /// </summary>
        protected virtual int v_CMND_CLIP_ARCHIVE_REQ_ClipsGet(int _ClipCtr, int _NumberRequested, ref byte[] _CmndReplyByteArray)
        {
            int retCode = (int)enumRetCodes.Failure;
            CMND_CLIP_ARCHIVE_REQ_ClipsGet cmnd = new CMND_CLIP_ARCHIVE_REQ_ClipsGet(_ClipCtr, _NumberRequested);
            _CmndReplyByteArray = m_ServiceClipArchive.Command(cmnd.CommandId, cmnd.ToByteArray(), ref retCode);
            return retCode;
        }

        protected virtual int v_CMND_CLIP_ARCHIVE_REQ_NewAcknowledge(Guid[] _ClipIDs)
        {
            int retCode = (int)enumRetCodes.Failure;
            // Only the return code is used. The local New flags are cleared only when the
            // ID_ClipNewAcknowledge event is handled.
            CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge cmnd = new CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge(true, _ClipIDs);
            m_ServiceClipArchive.Command(cmnd.CommandId, cmnd.ToByteArray(), ref retCode);
            return retCode;
        }

        /// <summary>
        /// Empty hooks for derived classes. The pending one runs before OnClipsInitPendingHandler
        /// is raised; the complete one runs after the list is stored and the new-clip count
        /// updated.
        /// </summary>
        protected virtual void v_SrcClip_ClipsInitPending()
        {
        }

        protected virtual void v_SrcClip_ClipsInitComplete()
        {
        }

        /// <summary>
        /// The archive events of this archive (others are ignored). Returns true when the event id
        /// is an archive event, so derived classes only look at the remaining ids.
        /// </summary>
        protected virtual bool v_SrcClip_NotifierEvent(ref EventArgs_NE _NotifierEvent)
        {
            // handled stays true for every known id, even when the event belongs to another
            // archive or an unknown clip, and even when parsing throws; only the default branch
            // clears it.
            bool handled = true;
            try
            {
                switch (_NotifierEvent.EventId)
                {
                    case (int)enumNotifierEventIDs.ID_ClipNew:
                        m_NE_ClipNew(new NE_ClipNew(_NotifierEvent.EventData));
                        break;
                    case (int)enumNotifierEventIDs.ID_ClipPercentComplete:
                        {
                            NE_ClipPercentComplete ne = new NE_ClipPercentComplete(_NotifierEvent.EventData);
                            // Pattern for the per-clip cases: the update lambda runs only when the
                            // archive id matches and the clip is cached. The public event is
                            // raised only when m_ClipInfoUpdate returns true, so events for clips
                            // not yet listed are dropped.
                            if (ne.ClipArchiveId == m_ClipArchiveId && m_ClipInfoUpdate(ne.ClipId, info => { info.PercentComplete = ne.ClipPercentComplete; return info; }, ref _NotifierEvent))
                            {
                                m_Raise(OnClipPercentCompleteHandler, new EventArgsClipPercentComplete(m_ClipArchiveId, ne.ClipId, ne.ClipPercentComplete));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipComplete:
                        {
                            NE_ClipComplete ne = new NE_ClipComplete(_NotifierEvent.EventData);
                            // The completion event replaces status, progress, size, pixel type,
                            // maximum dimensions, image size and default image in one update.
                            if (ne.ClipArchiveId == m_ClipArchiveId && m_ClipInfoUpdate(ne.ClipId, info =>
                            {
                                info.Status = ne.ClipStatus;
                                info.PercentComplete = ne.ClipPercentComplete;
                                info.Size = ne.ClipSize;
                                info.PixelType = ne.ClipPixelType;
                                info.MaxWidth = ne.ClipWidthMax;
                                info.MaxHeight = ne.ClipHeightMax;
                                info.MaxImageSize = ne.ClipImageSizeMax;
                                info.DefaultImage = ne.ClipDefaultImage;
                                return info;
                            }, ref _NotifierEvent))
                            {
                                m_Raise(OnClipCompleteHandler, new EventArgsClipComplete(m_ClipArchiveId, ne.ClipId, ne.ClipStatus));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipCommentChange:
                        {
                            NE_ClipCommentChange ne = new NE_ClipCommentChange(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId && m_ClipInfoUpdate(ne.ClipId, info => { info.Comment = ne.Comment; return info; }, ref _NotifierEvent))
                            {
                                m_Raise(OnClipCommentChangeHandler, new EventArgsClipCommentChange(m_ClipArchiveId, ne.ClipId, ne.Comment));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipGroupCommentChange:
                        {
                            NE_ClipGroupCommentChange ne = new NE_ClipGroupCommentChange(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId && m_ClipInfoUpdate(ne.ClipId, info => { info.GroupComment = ne.ClipGroupComment; return info; }, ref _NotifierEvent))
                            {
                                m_Raise(OnClipGroupCommentChangeHandler, new EventArgsClipGroupCommentChange(m_ClipArchiveId, ne.ClipId, ne.ClipGroupComment));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipFolderIdChange:
                        {
                            NE_ClipFolderIdChange ne = new NE_ClipFolderIdChange(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId)
                            {
                                // Each moved clip is updated on its own and unknown ids are
                                // skipped, yet OnClipMoveHandler is raised with the full id list
                                // from the event.
                                foreach (Guid clipId in ne.ClipIDs)
                                {
                                    m_ClipInfoUpdate(clipId, info => { info.FolderId = ne.ClipFolderId; return info; }, ref _NotifierEvent);
                                }
                                m_Raise(OnClipMoveHandler, new EventArgsClipMove(m_ClipArchiveId, ne.ClipIDs, ne.ClipFolderId));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipDelete:
                        {
                            NE_ClipDelete ne = new NE_ClipDelete(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId)
                            {
                                // Deleted ids leave both the info map and the id list under the
                                // lock; Clip objects already handed out stay in m_Clips until
                                // released.
                                lock (m_LockClips)
                                {
                                    foreach (Guid clipId in ne.ClipIDs)
                                    {
                                        m_ClipInfos.Remove(clipId);
                                        m_ClipIds.Remove(clipId);
                                    }
                                }
                                m_Raise(OnClipDeleteHandler, new EventArgsClipDelete(m_ClipArchiveId, ne.ClipIDs));
                                // Deleting new clips lowers the count: with 5 new clips and 2 of
                                // them deleted, a change to 3 is raised.
                                m_NewClipCountUpdate();
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange:
                        {
                            NE_ClipArchiveDiskSpaceChange ne = new NE_ClipArchiveDiskSpaceChange(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId)
                            {
                                // Limit and used amount are stored as sent, and the same pair goes
                                // out with the event.
                                m_DiskSpaceLimit = ne.DiskSpaceLimit;
                                m_DiskSpaceUsed = ne.DiskSpaceUsed;
                                m_Raise(OnDiskSpaceUsedHandler, new EventArgsDiskSpaceUsedChange(m_ClipArchiveId, ne.DiskSpaceLimit, ne.DiskSpaceUsed));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipArchiveFoldersChanged:
                        {
                            NE_ClipArchiveFoldersChange ne = new NE_ClipArchiveFoldersChange(_NotifierEvent.EventData);
                            if (ne.ClipArchiveId == m_ClipArchiveId)
                            {
                                m_Folders = ne.Folders;
                                // The event carries the ClientId of the change, the value
                                // FoldersUpdate sends with its request.
                                m_Raise(OnClipFoldersChangeHandler, new EventArgsClipFoldersChange(m_ClipArchiveId, ne.Folders, ne.ClientId));
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete:
                        {
                            NE_ClipArchiveClipsInitComplete ne = new NE_ClipArchiveClipsInitComplete(_NotifierEvent.EventData);
                            // The Guid.Empty test stops a released or not yet initialized source
                            // from reading clips for an event that carries an empty id.
                            if (ne.ClipArchiveId == m_ClipArchiveId && m_ClipArchiveId != Guid.Empty)
                            {
                                m_ClipsInit();
                            }
                            break;
                        }
                    case (int)enumNotifierEventIDs.ID_ClipNewAcknowledge:
                        // The handler returns whether the archive matched; that result is not used
                        // here, and handled stays true.
                        m_NE_ClipNewAcknowledgeHandler(ref _NotifierEvent);
                        break;
                    default:
                        handled = false;
                        break;
                }
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::v_SrcClip_NotifierEvent() Event ID = {0}, Exception = {1}",
                    _NotifierEvent.EventId, e.Message));
            }
            return handled;
        }

        /// <summary>
        /// Clips of this archive are no longer new: clears the flag, tells the Clip objects and
        /// updates the new-clip count.
        /// </summary>
        protected bool m_NE_ClipNewAcknowledgeHandler(ref EventArgs_NE _NotifierEvent)
        {
            bool handled = false;
            NE_ClipNewAcknowledge ne = new NE_ClipNewAcknowledge(_NotifierEvent.EventData);
            if (ne.ClipArchiveId == m_ClipArchiveId)
            {
                foreach (Guid clipId in ne.ClipIDs)
                {
                    // Ids not in the cache are skipped by m_ClipInfoUpdate. The count is
                    // recomputed once after all flags are cleared, so at most one change event is
                    // raised.
                    m_ClipInfoUpdate(clipId, info => { info.New = false; return info; }, ref _NotifierEvent);
                }
                m_NewClipCountUpdate();
                handled = true;
            }
            return handled;
        }

        protected override void v_SrcConn_Shutdown()
        {
            base.v_SrcConn_Shutdown();
            // Setting the stop event ends the test thread at its next wait; each Clip is shut down
            // through a snapshot of the current list.
            m_DataLinkTestStop.Set();
            m_ForEachClip(clip => clip.Shutdown());
        }

        protected override void v_SrcConn_ServiceSendStatusEnable(bool _Enable)
        {
            // The archive service and every open Clip follow the same enable flag.
            base.v_SrcConn_ServiceSendStatusEnable(_Enable);
            if (m_ServiceClipArchive != null)
            {
                m_ServiceClipArchive.SendConnectionStatus = _Enable;
            }
            m_ForEachClip(clip => clip.i_ServiceSendStatusEnable(_Enable));
        }

        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            base.v_SrcBase_Diagnostics(_Diagnostics);
            // Kept alongside the base class's copy; every catch block here logs through it.
            m_Diag = _Diagnostics;
        }

        #endregion

        #region Private functions

        private void m_ServiceClipArchiveCreate(ConnectServiceClipArchive _ServiceClipArchive)
        {
            // The handler is attached and status reporting turned on at creation; SrcClip_Release
            // detaches it again.
            m_ServiceClipArchive = _ServiceClipArchive;
            m_ServiceClipArchive.OnConnectionStatusHandler += m_OnConnectionStatusHandler;
            m_ServiceClipArchive.SendConnectionStatus = true;
        }

        private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            // Copied to a local before the null check, and nothing is forwarded once shutdown has
            // begun.
            ConnectionStatusEventHandler handler = OnSrcClipConnectionStatusHandler;
            if (handler != null && !SrcConn_Shutdown)
            {
                handler(Sender, _Event);
            }
        }

        /// <summary>
        /// Connects, reads the archive properties and (when the archive has read its clips) the
        /// clip list, then closes the session again when _Disconnect is set.
        /// </summary>
        private bool m_Initialize(bool _Disconnect)
        {
            bool retVal = false;
            try
            {
                // Returns false when the connection or IdGet fails; the other property reads may
                // fail without changing the result.
                if (m_ServiceClipArchive.Connect() == enumWcfConnectionStatus.Connected)
                {
                    retVal = m_InitProperties();
                    if (_Disconnect)
                    {
                        // The session is closed only when this call opened it, even when IdGet
                        // failed.
                        m_ServiceClipArchive.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::m_Initialize() Exception = {0}", e.Message));
            }
            return retVal;
        }

        /// <summary>
        /// Re-reads properties and clips; the session is left as it was found.
        /// </summary>
        private void m_InitializeProperties()
        {
            // Example: if the session is already Connected, m_Initialize(false) keeps it open; if
            // it was closed, m_Initialize(true) opens it for the reads and closes it again.
            bool wasConnected = m_ServiceClipArchive.WcfConnectionStatus == enumWcfConnectionStatus.Connected;
            lock (m_LockClips)
            {
                // Clearing the flag makes m_ClipsInit read the list again instead of returning
                // early.
                m_ClipsInitComplete = false;
            }
            m_Initialize(!wasConnected);
        }

        private bool m_InitProperties()
        {
            int retCode = (int)enumRetCodes.Failure;
            // IdGet is the only required read. Its failure returns false before anything else
            // changes; a later failure keeps only that property's previous value.
            byte[] reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.IdGet, null, ref retCode);
            if (retCode != (int)enumRetCodes.Success)
            {
                return false;
            }
            m_ClipArchiveId = new CMND_CLIP_ARCHIVE_REPLY_IdGet(reply).Id;

            reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.PathGet, null, ref retCode);
            if (retCode == (int)enumRetCodes.Success)
            {
                m_Path = new CMND_CLIP_ARCHIVE_REPLY_PathGet(reply).Path;
            }
            reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.SrcClipTypeGet, null, ref retCode);
            if (retCode == (int)enumRetCodes.Success)
            {
                m_SrcClipType = new CMND_CLIP_ARCHIVE_REPLY_SrcClipTypeGet(reply).SrcClipType;
            }
            reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.FoldersGet, null, ref retCode);
            if (retCode == (int)enumRetCodes.Success)
            {
                m_Folders = new CMND_CLIP_ARCHIVE_REPLY_FoldersGet(reply).Folders;
            }
            reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.DiskSpaceClipsGet, null, ref retCode);
            if (retCode == (int)enumRetCodes.Success)
            {
                CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet diskSpace = new CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet(reply);
                m_DiskSpaceLimit = diskSpace.DiskSpaceLimit;
                m_DiskSpaceUsed = diskSpace.DiskSpaceUsed;
            }
            // If the archive has already read its clips, the list is fetched now; otherwise it is
            // fetched when the init-complete event arrives. Either way true is returned.
            reply = m_ServiceClipArchive.Command((int)enumClipArchiveCommands.ClipsInitComplete, null, ref retCode);
            if (retCode == (int)enumRetCodes.Success && new CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete(reply).ClipsInitComplete)
            {
                m_ClipsInit();
            }
            return true;
        }

        /// <summary>
        /// Reads the archive's clip list once its clips are initialized (the clips-init-complete
        /// reply or event), then reports the completion.
        /// </summary>
        private void m_ClipsInit()
        {
            lock (m_LockClips)
            {
                // A second trigger, such as the reply and the event both arriving, finds the flag
                // set and returns without reading again.
                if (m_ClipsInitComplete)
                {
                    return;
                }
                // The lock is held across the network reads, so GetClip and handlers that need
                // m_LockClips wait until the whole list is in.
                bool wasConnected = m_ServiceClipArchive.WcfConnectionStatus == enumWcfConnectionStatus.Connected;
                // If the session cannot be opened, nothing is read and the flag stays false. A
                // session opened here only for reading is closed again below.
                if (!wasConnected && m_ServiceClipArchive.Connect() != enumWcfConnectionStatus.Connected)
                {
                    return;
                }
                m_ClipInfos.Clear();
                m_ClipIds.Clear();
                // Paging example with 23 clips and pages of 10: requests start at 0, 10 and 20 and
                // return 10, 10 and 3 clips. The third reply reports no more clips, and the loop
                // ends with clipCtr at 23.
                int clipCtr = 0;
                bool moreClips = true;
                while (moreClips)
                {
                    byte[] reply = null;
                    // A failed or missing reply ends the loop with the clips read so far, and the
                    // list is still marked complete.
                    if (v_CMND_CLIP_ARCHIVE_REQ_ClipsGet(clipCtr, ClipsGetCount, ref reply) != (int)enumRetCodes.Success || reply == null)
                    {
                        break;
                    }
                    CMND_CLIP_ARCHIVE_REPLY_ClipsGet clipsGet = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet(reply);
                    for (int i = 0; i < clipsGet.Count; i++)
                    {
                        ClipInfo info = clipsGet.GetClipInfo(i);
                        // An id already present keeps its place in m_ClipIds and only its info is
                        // replaced, so repeated ids do not create duplicates.
                        if (!m_ClipInfos.ContainsKey(info.Id))
                        {
                            m_ClipIds.Add(info.Id);
                        }
                        m_ClipInfos[info.Id] = info;
                    }
                    clipCtr += clipsGet.Count;
                    // Count > 0 is also required, so a reply that claims more clips but carries
                    // none cannot keep the loop going.
                    moreClips = (clipsGet.MoreClips == 1) && (clipsGet.Count > 0);
                }
                if (!wasConnected)
                {
                    m_ServiceClipArchive.Disconnect();
                }
                m_ClipsInitComplete = true;
            }
            // The count update, the hook and the event all run after the lock is released.
            m_NewClipCountUpdate();
            v_SrcClip_ClipsInitComplete();
            m_Raise(OnClipsInitCompleteHandler, new EventArgsClipsInit(Id));
        }

        private void m_NE_ClipNew(NE_ClipNew _ClipNew)
        {
            if (_ClipNew.ClipArchiveId != m_ClipArchiveId)
            {
                return;
            }
            // Size, pixel type, dimensions, image size and default image are not set here; the
            // completion event fills them in.
            ClipInfo info = new ClipInfo();
            info.Id = _ClipNew.ClipId;
            info.Status = _ClipNew.ClipStatus;
            info.Type = _ClipNew.ClipType;
            info.OriginalLocation = _ClipNew.ClipOriginalLocation;
            info.MarkerTime = _ClipNew.ClipMarkerTime;
            info.Comment = _ClipNew.ClipComment;
            info.PercentComplete = _ClipNew.ClipPercentComplete;
            info.FullFileName = _ClipNew.ClipFullName;
            info.GroupId = _ClipNew.ClipGroupId;
            info.GroupComment = _ClipNew.ClipGroupComment;
            info.FolderId = _ClipNew.ClipFolderId;
            info.New = _ClipNew.ClipNew;
            lock (m_LockClips)
            {
                // A known id is overwritten in place and keeps its list position; an unknown one
                // is appended.
                if (!m_ClipInfos.ContainsKey(info.Id))
                {
                    m_ClipIds.Add(info.Id);
                }
                m_ClipInfos[info.Id] = info;
            }
            // Raised even when the clip was already known.
            m_Raise(OnClipNewHandler, new EventArgsClipNew(m_ClipArchiveId, info.Id));
            m_NewClipCountUpdate();
        }

        /// <summary>
        /// Applies a change to one clip's cached info and hands the event on to the Clip objects of
        /// that id. False when the clip is not in this archive.
        /// </summary>
        private bool m_ClipInfoUpdate(Guid _ClipId, Func<ClipInfo, ClipInfo> _Update, ref EventArgs_NE _NotifierEvent)
        {
            Clip[] clips;
            lock (m_LockClips)
            {
                ClipInfo info;
                if (!m_ClipInfos.TryGetValue(_ClipId, out info))
                {
                    return false;
                }
                // The lambda's result is stored back, so the update works whether ClipInfo is a
                // reference type or a value type.
                m_ClipInfos[_ClipId] = _Update(info);
                Dictionary<Guid, Clip> clipKeys;
                // The matching Clip objects are copied inside the lock and notified outside it, so
                // the lock is not held while they handle the event.
                clips = m_Clips.TryGetValue(_ClipId, out clipKeys) ? clipKeys.Values.ToArray() : new Clip[0];
            }
            foreach (Clip clip in clips)
            {
                clip.i_NotifierEvent(ref _NotifierEvent);
            }
            return true;
        }

        private void m_NewClipCountUpdate()
        {
            ulong newClipCount;
            lock (m_LockClips)
            {
                // Recounted from the whole cache each time instead of adjusted step by step; an
                // unchanged result returns early without an event.
                newClipCount = (ulong)m_ClipInfos.Values.Count(info => info.New);
                if (newClipCount == m_NewClipCount)
                {
                    return;
                }
                m_NewClipCount = newClipCount;
            }
            m_Raise(OnClipNewCountChangeHandler, new EventArgsClipNewCountChange(m_ClipArchiveId, newClipCount));
        }

        private void m_ForEachClip(Action<Clip> _Action)
        {
            Clip[] clips;
            lock (m_LockClips)
            {
                // Flattens all keys of all ids into one snapshot array; the action then runs on it
                // without the lock.
                clips = m_Clips.Values.SelectMany(clipKeys => clipKeys.Values).ToArray();
            }
            foreach (Clip clip in clips)
            {
                _Action(clip);
            }
        }

        private void m_CheckConnected()
        {
            // Accessibility is checked first, so a source that is neither accessible nor connected
            // reports NOT accessible.
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("NOT accessible");
            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("NOT connected");
        }

        private int m_Command(_calnoTo.ByteArrayBaseClass.ByteArrayBase _Request)
        {
            int retCode = (int)enumRetCodes.Failure;
            lock (LockPublicFunction)
            {
                m_CheckConnected();
                try
                {
                    // The request's EventId is sent as the command id. m_CheckConnected sits
                    // outside the try, so its InvalidOperationException reaches the caller, while
                    // exceptions from the service call are only logged.
                    m_ServiceClipArchive.Command(_Request.EventId, _Request.ToByteArray(), ref retCode);
                }
                catch (Exception e)
                {
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("SrcClip::m_Command({0}) Exception = {1}", _Request.EventId, e.Message));
                }
            }
            return retCode;
        }

        /// <summary>
        /// Raises an event on a new thread, as the other sources do; nothing once shutdown began.
        /// </summary>
        protected void m_Raise(Delegate _Handler, object _EventArgs)
        {
            if (_Handler == null || SrcConn_Shutdown)
            {
                return;
            }
            // A new thread per event keeps subscribers from blocking the caller; handlers of two
            // events can therefore run concurrently and in either order.
            new Thread(() =>
            {
                try
                {
                    // DynamicInvoke passes this and the arguments to any delegate type; exceptions
                    // from handlers are swallowed on that thread.
                    _Handler.DynamicInvoke(this, _EventArgs);
                }
                catch (Exception)
                {
                }
            }).Start();
        }

        private void t_DataLinkTest(int _ImageSize, bool _FindOptimal)
        {
            int imageSize = _ImageSize;
            int bestKiloBytesPerSec = 0;
            // Without _FindOptimal the search is off from the start, and every round uses
            // _ImageSize.
            bool optimalSizeFound = !_FindOptimal;
            Stopwatch stopwatch = new Stopwatch();

            do
            {
                int retCode = (int)enumRetCodes.Failure;
                CMND_CLIP_ARCHIVE_REQ_DataLinkTest cmnd = new CMND_CLIP_ARCHIVE_REQ_DataLinkTest(imageSize);
                stopwatch.Restart();
                byte[] reply = m_ServiceClipArchive.Command(cmnd.CommandId, cmnd.ToByteArray(), ref retCode);
                stopwatch.Stop();
                if (retCode != (int)enumRetCodes.Success || reply == null)
                {
                    // A failed or missing reply raises the failure event and ends the thread; the
                    // test has to be started again.
                    m_Raise(OnDataLinkTestFailureHandler, new EventArgsDataLinkTestFailure(Id));
                    break;
                }
                // Rate in KB/s from the size the reply reports and the round-trip time, with the
                // time floored at 1 ms. Example: 65536 bytes in 0.25 s give 64 / 0.25 = 256.
                int kiloBytesPerSec = (int)((new CMND_CLIP_ARCHIVE_REPLY_DataLinkTest(reply).ImageSize / 1024.0) / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001));
                if (!optimalSizeFound)
                {
                    // Example: starting at 16384 bytes with rates of 200, 350, then 340 KB/s, the
                    // size grows to 32768 and then 65536. The third round falls short of 350, so
                    // the size halves back to 32768 and is reported as optimal. Growth also stops
                    // when the doubled size would exceed half of NetTcp_MaxReceivedMessageSize; if
                    // the rate still rose in that round, the current size is kept.
                    if (kiloBytesPerSec > bestKiloBytesPerSec && imageSize * 2 <= (int)enumServiceClipArchive.NetTcp_MaxReceivedMessageSize / 2)
                    {
                        bestKiloBytesPerSec = kiloBytesPerSec;
                        imageSize *= 2;
                    }
                    else
                    {
                        if (kiloBytesPerSec <= bestKiloBytesPerSec)
                        {
                            imageSize /= 2;
                        }
                        optimalSizeFound = true;
                    }
                }
                // Each round reports the rate, the size now in use and whether the search is over,
                // then waits one second or until stopped.
                m_Raise(OnDataLinkTestHandler, new EventArgsDataLinkTest(Id, kiloBytesPerSec, imageSize, optimalSizeFound));
            }
            while (!m_DataLinkTestStop.WaitOne(1000));
        }

        #endregion
    }
}
