/*
 * Client side of a cloud view session over WCF: it finds a server, connects to it, logs a user in,
 * and keeps a live set of shares and a clip archive in step with server notifications. Find builds
 * the ConnectServiceCloudView channel and probes it once. Connect and Disconnect then bring the
 * channel, the base clip archive and each share up or down together. Login only records
 * credentials and wakes a background thread. That thread runs the login as a chain of signalled
 * steps: validate credentials, attach the user, open the notifier, initialise the archive, fetch
 * share ids, then initialise each share's clips one at a time before reporting LoggedIn. Notifier
 * events fan out to the base archive and to the shares held in m_Shares and m_LoginShares. Each
 * map is guarded by a lock on itself, and LockPublicFunction serialises the public calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using _calnoTo;
using WcfConnectionLib;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using SharedCloudView = _calnoTo.CloudView;

namespace _torleLin
{
    /// <summary>
    /// Adds user login, share tracking and a notifier subscription to the SrcClipCloud base. It
    /// calls and overrides the base's connection (SrcConn_*) and clip archive (SrcClip_*) members
    /// so the archive and every share follow this object's access and connection state.
    /// </summary>
    public class CloudView : SrcClipCloud
    {
        /// <summary>
        /// Each value indexes m_DiagProps, which holds the handle returned by m_Diag.AddProperty
        /// for that value; NUM sizes the array.
        /// </summary>
        enum DiagProps
        {
            USER_NAME,
            USER_PASSWORD,
            HAS_USER_CREDENTIALS,
            USER_ID,
            SHARE_CTR,
            CLOUD_VIEW_CONN_STATUS,
            NOTIFIER_CONN_STATUS,
            /// <summary>
            /// Array size only; no property uses this index.
            /// </summary>
            NUM
        }
        /// <summary>
        /// Each value is both the index of its handle in m_LoginWO and the value WaitHandle.WaitAny
        /// returns when that handle wakes t_Login. When several handles are set, WaitAny returns
        /// the lowest index, so Exit at index 0 wins over any pending step.
        /// </summary>
        enum enumThreadLoginEvents
        {
            /// <summary>
            /// Set only by m_ThreadLoginRelease; ends the t_Login loop.
            /// </summary>
            Exit,
            UserCredentialsValidate,
            ClipArchiveInitRequest,
            /// <summary>
            /// Only logs when handled, but because t_Login calls WaitAny again with the 20 second
            /// limit, each signal restarts that limit while an archive or a share is still loading.
            /// </summary>
            ClipArchiveInitPending,
            SharesInitRequest,
            /// <summary>
            /// Set once per share during login, and once more when m_LoginShares is empty, which is
            /// what lets the login reach LoggedIn.
            /// </summary>
            ShareClipsInitRequest,
            Failed,
            LoggedIn,
            /// <summary>
            /// t_Login only resets this handle; nothing shown here sets it.
            /// </summary>
            LoggedOut,
            /// <summary>
            /// Array size for m_LoginWO; it must stay last.
            /// </summary>
            NumEvents
        }
        /// <summary>
        /// Raised on a new thread by m_Login_StatusUpdate through e_LoginStatus, and dropped once
        /// SrcConn_Shutdown is true.
        /// </summary>
        public event CloudViewLoginStatusEventHandler OnLoginStatusHandler;
        /// <summary>
        /// Raised directly on the notifier event thread by m_NE_CloudViewShareNewHandler. ShareAdd
        /// does not raise it.
        /// </summary>
        public event CloudViewShareNewHandler OnShareNewHandler;
        public event CloudViewShareRemovedHandler OnShareRemovedHandler;

        /// <summary>
        /// Credentials are held from Login until the login thread has used them, and are cleared on
        /// Logout or on a failed login.
        /// </summary>
        string m_UserName = "";
        string m_UserPassword = "";
        /// <summary>
        /// Becomes true only after the server accepts the credentials, even though later login
        /// steps may still fail. Logout, Shutdown, Connect and m_Login_Failed all test it together
        /// with m_UserId != 0.
        /// </summary>
        bool m_bHasLoginCredentials;
        /// <summary>
        /// Fetched from the server by m_InitNotifierId just before the notifier service is built
        /// with it.
        /// </summary>
        Guid m_NotifierId = Guid.Empty;
        /// <summary>
        /// Filled by the server Login through a ref argument, and reset to 0 on logout or failure.
        /// It is only trusted together with m_bHasLoginCredentials, because its starting value -1
        /// also passes the != 0 test.
        /// </summary>
        int m_UserId = -1;
        /// <summary>
        /// Command channel to the server, created by m_Initialize. Login, Attach, Logout and every
        /// Command request go through it.
        /// </summary>
        ConnectServiceCloudView m_ServiceCloudView;
        /// <summary>
        /// Shares whose clips are fully initialised, keyed by share id. Code that changes this map
        /// locks on the dictionary itself.
        /// </summary>
        Dictionary<Guid, CloudViewShare> m_Shares;
        /// <summary>
        /// Created by m_InitNotifier after the user is attached, and torn down by Logout,
        /// m_Login_Failed and Dispose.
        /// </summary>
        ConnectServiceNotifier m_ServiceNotifier;
        NotifierClientEvents m_NotifierClientEvents;
        Thread m_LoginThread;
        /// <summary>
        /// Wake handles for t_Login, indexed by enumThreadLoginEvents.
        /// </summary>
        AutoResetEvent[] m_LoginWO;
        /// <summary>
        /// Manual reset, so once m_Login_LoggedIn or m_Login_Failed sets it, any synchronous Login
        /// waiter returns until the next Login resets it.
        /// </summary>
        ManualResetEvent m_LoginComplete;
        /// <summary>
        /// Changed only through m_Login_StatusUpdate, which also raises the status event.
        /// </summary>
        SharedCloudView.enumCloudViewLoginStatus m_LoginStatus;
        /// <summary>
        /// Shares created during login that are still waiting for their clips;
        /// m_Login_ShareClipsInitComplete moves them into m_Shares one at a time.
        /// </summary>
        Dictionary<Guid, CloudViewShare> m_LoginShares;
        Diagnostics m_Diag;

        /// <summary>
        /// Property handles from m_Diag.AddProperty. When diagnostics are disabled they all stay 0,
        /// and SetProperty is still called with them.
        /// </summary>
        int[] m_DiagProps;

        /// <summary>
        /// Creates both share maps and starts the login thread, which then sits idle in WaitAny
        /// until Login, Dispose or a share event signals it.
        /// </summary>
        public CloudView()
        {
            try
            {
                m_Shares = new Dictionary<Guid, CloudViewShare>();
                m_LoginShares = new Dictionary<Guid, CloudViewShare>();

                m_ThreadLoginCreate();

            }
            catch (Exception e)
            {
                string szDiagMsg = string.Format("CloudView::CloudView() catch (Exception) = {0}",
                                                                                            e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }
        /// <summary>
        /// Same as the parameterless constructor, but installs a Diagnostics instance first so that
        /// the catch blocks and the login thread have somewhere to log.
        /// </summary>
        public CloudView(bool _DiagEnabled)
        {
            try
            {
                v_SrcBase_Diagnostics(new Diagnostics(_DiagEnabled, 0, "Cloud View"));
                m_Shares = new Dictionary<Guid, CloudViewShare>();
                m_LoginShares = new Dictionary<Guid, CloudViewShare>();

                m_ThreadLoginCreate();

            }
            catch (Exception e)
            {
                string szDiagMsg = string.Format("CloudView::CloudView() catch (Exception) = {0}",
                                                                                            e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }
        /// <summary>
        /// Teardown order matters. Shutdown logs the user out while the services still exist, and
        /// the login thread is stopped before shares are released so no step runs against disposed
        /// shares. The notifier and then the cloud view channel are closed, and m_Diag goes last
        /// because every step above may log through it.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Runs before base.Dispose so Logout can still reach the server over the channels
                // the base and this class own.
                Shutdown();
                base.Dispose();

                // Join inside this call waits for any login step in progress to finish before the
                // share maps are cleared.
                m_ThreadLoginRelease();
                m_SharesRelease();   
             
                if (m_ServiceNotifier != null)
                {
                    m_ServiceNotifier.Disconnect();
                    m_ServiceNotifier.Dispose();
                    m_ServiceNotifier = null;
                }
                if (m_NotifierClientEvents != null)
                {
                    m_NotifierClientEvents.Dispose();
                    m_NotifierClientEvents = null;
                }
                if (m_ServiceCloudView != null)
                {
                    m_ServiceCloudView.Disconnect();
                    m_ServiceCloudView.Dispose();
                    m_ServiceCloudView = null;
                }
                m_Diag.Dispose();
            }
            catch (Exception e)
            {
                string szDiagMsg = string.Format("CloudView::CloudView::Dispose() catch (Exception e)\n{0}",
                                                                                                e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }
        /// <summary>
        /// Marks the base as shut down first, so the e_ helpers stop raising events, then turns off
        /// connection status reporting so the teardown does not feed status changes back. Only a
        /// logged in user is logged out, reconnecting first if needed because Logout tells the
        /// server only while Connected. Connect and Logout each take LockPublicFunction; Shutdown
        /// itself does not.
        /// </summary>
        public void Shutdown()
        {
            string szDiagMsg;
            ReturnCodes.enumRetCodes RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                base.v_SrcConn_Shutdown();
                v_SrcConn_ServiceSendStatusEnable(false);
                // Example: before any login, m_bHasLoginCredentials is false and m_UserId is -1,
                // so this block is skipped and nothing is sent to the server.
                if (m_bHasLoginCredentials && m_UserId != 0)
                {
                    // Connect is short-circuited when already connected, and RetCode passes in
                    // Failure so a failed Connect leaves a failure code.
                    if (IsConnected || Connect(ref RetCode))
                    {
                        RetCode = Logout();
                        if (RetCode != ReturnCodes.enumRetCodes.Success)
                        {
                            szDiagMsg = string.Format("CloudView::Shutdown() Logout() FAILED RetCode = {0}",
                                                                                            RetCode.ToString());
                            m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                        }
                        Disconnect();
                    }
                    else
                    {
                        szDiagMsg = string.Format("CloudView::Shutdown() FAILED to connect");
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::Shutdown() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Status handler shared by the cloud view channel, the notifier, the base archive and
        /// every share, told apart by Sender. Only the notifier and cloud view channel update
        /// diagnostic properties; all senders are logged. A loss or connect failure from any sender
        /// marks the whole view NotAccessible, and m_AccessStatusUpdate then disconnects
        /// everything.
        /// </summary>
        void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            string szDiagMsg;

            try
            {
                if (Sender == m_ServiceNotifier)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.NOTIFIER_CONN_STATUS],
                                                                            _Event.WcfConnectionStatus.ToString());
                }
                else if (Sender == m_ServiceCloudView)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CLOUD_VIEW_CONN_STATUS], 
                                            _Event.WcfConnectionStatus.ToString());
                }
                szDiagMsg = string.Format("CloudView::OnConnectionStatusHandler() [{0}] ConnectionStatus({1}) = {2}",
                                                                                                _Event.DiagName, 
                                                                                                _Event.WcfConnectionType,
                                                                                                _Event.WcfConnectionStatus.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                // A Connected report restores access only when it comes from the notifier. A
                // Connected report from the command channel, archive or a share changes nothing
                // here.
                if (_Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    if (Sender == m_ServiceNotifier)
                    {
                        // Passing true asks the archive and shares to refresh their properties
                        // when access returns.
                        m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.Accessible, true);
                    }
                }
                else if (_Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.ConnectionLost
                    || _Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.UnableToConnect)
                {
                    m_AccessStatusUpdate(            WcfConnection.enumWcfAccessStatus.NotAccessible, false);
                    
                }
                else if (_Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.UnableToConnect)
                {
                    m_AccessStatusUpdate(            WcfConnection.enumWcfAccessStatus.NotAccessible, false);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_OnConnectionStatusHandler() Exception = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Runs on the share's event thread during login. Setting ClipArchiveInitPending makes
        /// t_Login restart its 20 second wait, so a slow share does not time the login out.
        /// </summary>
        void m_OnCloudViewShare_ClipsInitPendingHandler(object Sender, EventArgsClipsInit _Event)
        {
            string szDiagMsg;

            try
            {
                m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitPending].Set();
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_OnCloudViewShare_ClipsInitPendingHandler() Exception = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Moves the finished share from m_LoginShares into m_Shares and queues the next share, on
        /// the thread that raised the share's event.
        /// </summary>
        void m_OnCloudViewShare_ClipsInitCompleteHandler(object Sender, EventArgsClipsInit _Event)
        {
            string szDiagMsg;

            try
            {
                m_Login_ShareClipsInitComplete(_Event.Id);
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_OnCloudViewShare_ClipsInitCompleteHandler() Exception = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Routes each notifier event by its id. Share creation and removal are handled here. Clip
        /// events go to the base archive through v_SrcClip_NotifierEvent and to every share in
        /// m_Shares, and the two listed cases also reach shares still in m_LoginShares. An id with
        /// no case is ignored. Each of the sixteen ids registered in m_NotifierClientCreate has a
        /// case here.
        /// </summary>
        void m_On_NE_EventHandler(object Sender, EventArgs_NE _NotifierEvent)
        {
            switch (_NotifierEvent.EventId)
            {
                // The handler itself checks that the event is meant for this cloud view before
                // building a share.
                case (int)NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareNew:
                    m_NE_CloudViewShareNewHandler(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareRemoved:
                    m_NE_CloudViewShareRemovedHandler(ref _NotifierEvent);
                    break;
                // These two ids concern shares only, so the base archive never sees them.
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipNewAcknowledgeShare:
                case (int)NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareUserPermissionChange:
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    // Shares still initializing during login wait for their own clips-init event.
                    m_NotifierLoginSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipNew:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareUsersAdded:
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipCommentChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipGroupCommentChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipFolderIdChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipDelete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipPercentComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    // Shares still in m_LoginShares get it too.
                    m_NotifierLoginSharesEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipNewAcknowledge:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    m_NotifierSharesEvent(ref _NotifierEvent);
                    break;
                // Disk space and folder changes are passed only to the base archive, not to the
                // shares.
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (int)NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveFoldersChanged:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
            }
        }

        /// <summary>
        /// Entry point for a new thread. _Param is the boxed EventArgsCloudViewLoginStatus, and the
        /// SrcConn_Shutdown test drops callbacks once Shutdown has begun.
        /// </summary>
        void e_LoginStatus(object _Param)
        {
            string szDiagMsg;

            try
            {
                if (OnLoginStatusHandler != null && SrcConn_Shutdown == false)
                {
                    OnLoginStatusHandler(this, (EventArgsCloudViewLoginStatus)_Param);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::e_LoginStatus() EXCEPTION = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Entry point for OnShareNewHandler. m_NE_CloudViewShareNewHandler calls it directly
        /// rather than on a new thread.
        /// </summary>
        void e_ShareNew(object _Param)
        {
            string szDiagMsg;

            try
            {
                if (OnShareNewHandler != null && SrcConn_Shutdown == false)
                {
                    OnShareNewHandler(this, (EventArgsCloudViewShareNew)_Param);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::e_ShareNew() EXCEPTION = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Entry point for OnShareRemovedHandler. It is raised before the share is disposed, so
        /// subscribers can still use the share object.
        /// </summary>
        void e_ShareRemoved(object _Param)
        {
            string szDiagMsg;

            try
            {
                if (OnShareRemovedHandler != null && SrcConn_Shutdown == false)
                {
                    OnShareRemovedHandler(this, (EventArgsCloudViewShareRemoved)_Param);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::e_ShareRemoved() EXCEPTION = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// True from the moment the server accepts the credentials, so it can be true while later
        /// login steps are still running.
        /// </summary>
        public bool HasLoginCredentials
        {
            get
            {
                return m_bHasLoginCredentials;
            }
        }

        /// <summary>
        /// Returns a new array of the current share objects. SharesGet makes the same copy while
        /// holding LockPublicFunction and the m_Shares lock.
        /// </summary>
        public CloudViewShare[] Shares
        {
            get
            {
                return m_Shares.Values.ToArray();
            }
        }

        /// <summary>
        /// Requires AccessStatus Accessible (otherwise it returns false with Failure) and
        /// reconnects the command channel. With a logged in user it must also re-attach that user
        /// and reconnect the base archive before reporting Connected. With no user it reports
        /// Connected and Success right away. If the channel fails to connect, the view is marked
        /// NotAccessible, which also disconnects everything.
        /// </summary>
        public override bool Connect(ref ReturnCodes.enumRetCodes _RetCode)
        {
            string szDiagMsg;
            bool bRetVal = false;

            _RetCode = ReturnCodes.enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                try
                {
                    if (base.AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                    {
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, "Connect() failed AccessStatus != Accessible");
                        return false;
                    }

                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "CloudView::Connect() called");
                    if (m_ServiceCloudView.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        if (m_bHasLoginCredentials && m_UserId != 0)   // Logged into server.
                        {
                            // Attach and SrcClip_Connect both have to succeed. If either fails,
                            // bRetVal stays false and _RetCode holds whatever SrcClip_Connect
                            // wrote, or Failure.
                            if (m_ServiceCloudView.Attach(m_UserId) == (int)ReturnCodes.enumRetCodes.Success)
                            {
                                if (bRetVal = base.SrcClip_Connect(ref _RetCode))
                                {
                                    // m_ConnectionStatusUpdate passes NotConnected down to the
                                    // archive and the shares and announces Connected on a new
                                    // thread.
                                    m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus.Connected);
                                    bRetVal = true;
                                }
                            }
                        }
                        else
                        {
                            m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus.Connected);
                            _RetCode = ReturnCodes.enumRetCodes.Success;
                            bRetVal = true;
                        }
                    }
                    else
                    {
                        m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.NotAccessible, false);
                    }
                }
                catch (Exception e)
                {
                    szDiagMsg = string.Format("CloudView::Connect() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Holding LockPublicFunction keeps this from overlapping Connect, Login or Logout.
        /// m_Disconnect also takes LockDisconnect.
        /// </summary>
        public override void Disconnect()
        {
            lock (LockPublicFunction)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "CloudView::Disconnect() called");
                m_Disconnect();
            }
        }

        /// <summary>
        /// Records the server address on the base, with a fresh Id each call. It then parses
        /// _ServerUrl and, through m_Initialize(true), connects once to prove the server is
        /// reachable before disconnecting again. It returns true only if both parsing and that
        /// probe succeed. Afterwards the view is Accessible but not Connected, so Connect must come
        /// before Login.
        /// </summary>
        public bool Find(WcfConnection.enumWcfConnectionType _WcfConnectionType, 
                                                string _ServerUrl, int _NetTcpPort, int _HttpPort)
        {
            string szDiagMsg;
            bool bRetVal = false;
            IPAddress IPAddress = null;

            try
            {
                // Stands as the Id until m_InitId replaces it with the server's value during
                // login. m_Login_StatusUpdate raises events only while Id is not Guid.Empty.
                Id = Guid.NewGuid();
                DefaultWcfConnectionType = _WcfConnectionType;
                CurrentWcfConnectionType = DefaultWcfConnectionType;
                ComputerName = _ServerUrl;
                NetTcpPort = _NetTcpPort;
                HttpPort = _HttpPort;
                SendTimeout = 30;

                if(bRetVal = SrcConn_IPAddressParse(_ServerUrl, ref IPAddress))
                {
                    this.IPAddress = IPAddress;
                    bRetVal = m_Initialize(true);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::Find() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return bRetVal;
        }

        /// <summary>
        /// The three checks throw outside the try, so they reach the caller. Everything else only
        /// records the credentials and wakes t_Login. In asynchronous mode the return value is
        /// usually ValidatingUserCredentials. In synchronous mode it is the status in place when
        /// m_Login_LoggedIn or m_Login_Failed sets m_LoginComplete.
        /// </summary>
        public SharedCloudView.enumCloudViewLoginStatus Login(string _UserName, string _UserPassword, bool _Synchronous)
        {
            string szDiagMsg;

            lock (LockPublicFunction)
            {
                if(base.AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("CloudView is NOT accessible");
                }
                if(base.ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("CloudView is NOT connected");
                }
                // A second Login before Logout throws, because m_bHasLoginCredentials stays true
                // until Logout or m_Login_Failed clears it.
                if(m_bHasLoginCredentials)
                {
                    throw new InvalidOperationException("CloudView is ALREADY logged in");
                }
            try
            {
                // With no command channel (Find never succeeded), nothing is signalled and the
                // current m_LoginStatus is returned as is.
                if (m_ServiceCloudView != null)
                {
                    m_UserName = _UserName;
                    m_UserPassword = _UserPassword;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_NAME], m_UserName);
                    // Only a mask or an empty string goes to the diagnostic property, never the
                    // password itself.
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_PASSWORD],
                                                    string.IsNullOrEmpty(m_UserPassword) ? "" : "********");
                    szDiagMsg = string.Format("CloudView::Login() UserName = {0}, Synchronous = {1}",
                                                                                                    m_UserName, 
                                                                                                    _Synchronous.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
                    // Reset before t_Login is woken, so a Set left over from an earlier login
                    // cannot release the wait below early.
                    m_LoginComplete.Reset();
                    // Set here, before the thread is signalled, so an asynchronous caller gets
                    // ValidatingUserCredentials back even if the thread has not started yet.
                    m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.ValidatingUserCredentials);
                    m_LoginWO[(int)enumThreadLoginEvents.UserCredentialsValidate].Set();
                    if (_Synchronous)
                    {
                        // The caller still holds LockPublicFunction while it waits. The login
                        // steps run on t_Login and do not take that lock, so they are not blocked,
                        // but other public calls wait until login ends. The 20 second idle limit
                        // in t_Login ensures m_Login_Failed eventually sets this if the steps stop
                        // signalling.
                        m_LoginComplete.WaitOne();
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::Login() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            }
            return m_LoginStatus;
        }

        /// <summary>
        /// Does nothing and returns Failure unless a user is logged in. Otherwise it releases
        /// shares, the archive, the notifier and its event subscription, tells the server only if
        /// Connected, and then clears the credentials whatever the server replies.
        /// </summary>
        public ReturnCodes.enumRetCodes Logout()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            
            lock (LockPublicFunction)
            {
            try
            {
                szDiagMsg = string.Format("CloudView::Logout()");
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                if(m_bHasLoginCredentials && m_UserId != 0)
                {
                    m_SharesRelease();
                    base.SrcClip_Release();

                    if (m_ServiceNotifier != null)
                    {
                        m_ServiceNotifier.Disconnect();
                        m_ServiceNotifier.Dispose();
                        m_ServiceNotifier = null;
                        m_NotifierId = Guid.Empty;
                    }

                    if (m_NotifierClientEvents != null)
                    {
                        m_NotifierClientEvents.Dispose();
                        m_NotifierClientEvents = null;
                    }

                    // Example: after a lost connection, ConnectionStatus is not Connected, so the
                    // server call is skipped but the local state is still cleared and Success is
                    // returned.
                    if (ConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        RetCode = m_ServiceCloudView.Logout(m_UserId);
                    }
                    m_UserName = string.Empty;
                    m_UserPassword = string.Empty;
                    m_UserId = 0;
                    m_bHasLoginCredentials = false;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_NAME], m_UserName);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_PASSWORD], m_UserPassword);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_ID], m_UserId);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.HAS_USER_CREDENTIALS],  m_bHasLoginCredentials.ToString());
                    // Replaces the server's Logout result, so the return reports that local
                    // cleanup ran rather than what the server answered.
                    RetCode = (int)ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::Logout() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            }
            return (ReturnCodes.enumRetCodes)RetCode;
        }

        /// <summary>
        /// Throws when the view is not accessible or not connected. Otherwise it returns the new
        /// share, already stored in m_Shares, or null if the server or share setup fails.
        /// </summary>
        public CloudViewShare ShareAdd(string _ShareName, string _Users, bool _EmailOnCreate)
        {
            string szDiagMsg;
            Guid ShareId = Guid.Empty;
            CloudViewShare CloudViewShare = null;

            lock (LockPublicFunction)
            {
                if(base.AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("CloudView is NOT accessible");
                }
                if(base.ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("CloudView is NOT connected");
                }

                try
                {
                    CloudViewShare = m_ShareCreate(_ShareName, _Users, _EmailOnCreate, ref ShareId);
                }
                catch (Exception e)
                {
                    szDiagMsg = string.Format("CloudView::ShareCreate() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                }
            }
            return CloudViewShare;
        }

        /// <summary>
        /// Locks LockPublicFunction first and then m_Shares. It returns null only if copying
        /// throws.
        /// </summary>
        public CloudViewShare[] SharesGet()
        {
            string szDiagMsg;
            CloudViewShare[] CloudViewShares = null;
            
            lock (LockPublicFunction)
            {
            try
            {
               lock (m_Shares)
               {
                    CloudViewShares = m_Shares.Values.ToArray();
               }
            }
            catch (Exception e)
            {    
                    szDiagMsg = string.Format("CloudView::SharesGet() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            }
            return CloudViewShares;
        }

        /// <summary>
        /// Sends only the delete command. The local entry is removed in
        /// m_NE_CloudViewShareRemovedHandler when a ShareRemoved notifier event arrives. The result
        /// is the server's return code, or Failure if no channel exists.
        /// </summary>
        public ReturnCodes.enumRetCodes ShareDelete(Guid _ShareId)
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if(base.AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("CloudView is NOT accessible");
                }
                if(base.ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("CloudView is NOT connected");
                }

            try
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "CloudView::ShareDelete() called");
                if (m_ServiceCloudView != null)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REQ_ShareDelete cmd = new SharedCloudView.CMND_CLOUD_VIEW_REQ_ShareDelete(_ShareId);
                    m_ServiceCloudView.Command(cmd.EventId, cmd.ToByteArray(), ref RetCode);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::ShareDelete() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            }
            return (ReturnCodes.enumRetCodes)RetCode;
        }


        /// <summary>
        /// Called by the bool constructor before the share maps exist. It installs the Diagnostics
        /// on the base first and then registers one property per DiagProps value when diagnostics
        /// are enabled, keeping the returned handles for later SetProperty calls.
        /// </summary>
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string szDiagMsg;

            try
            {
                base.v_SrcBase_Diagnostics(_Diagnostics);

                m_Diag = _Diagnostics;
                m_DiagProps = new int[(int)DiagProps.NUM];
                if (m_Diag.Enabled)
                {
                    m_DiagProps[(int)DiagProps.USER_NAME] = m_Diag.AddProperty("CloudView:  User Name", m_UserName);
                    m_DiagProps[(int)DiagProps.USER_PASSWORD] = m_Diag.AddProperty("CloudView:  User Password", m_UserPassword);
                    m_DiagProps[(int)DiagProps.HAS_USER_CREDENTIALS] = m_Diag.AddProperty("CloudView:  Has User Credentials", m_bHasLoginCredentials.ToString());
                    m_DiagProps[(int)DiagProps.USER_ID] = m_Diag.AddProperty("CloudView:  User Id", m_UserId);
                    m_DiagProps[(int)DiagProps.SHARE_CTR] = m_Diag.AddProperty("CloudView:  Share Ctr", m_Shares.Count);
                    m_DiagProps[(int)DiagProps.CLOUD_VIEW_CONN_STATUS] = m_Diag.AddProperty("CloudView:  CloudView Conn Status", "");
                    m_DiagProps[(int)DiagProps.NOTIFIER_CONN_STATUS] = m_Diag.AddProperty("CloudView:  Notifier Conn Status", "");
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::v_SrcBase_Diagnostics() Exception = {0}",
                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Wraps the base handler so an exception from one event is logged with its id and turned
        /// into false, instead of escaping into m_On_NE_EventHandler and skipping the share
        /// dispatch that follows.
        /// </summary>
        protected override bool v_SrcClip_NotifierEvent(ref EventArgs_NE _NotifierEvent)
        {
            bool bRetVal = false;
            string szDiagMsg;

            try
            {
                bRetVal = base.v_SrcClip_NotifierEvent(ref _NotifierEvent);
                return bRetVal;
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::SrcClip_NotifierEvent() Event ID = {0}, Exception = {1}",
                                                                                _NotifierEvent.EventId.ToString(),
                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return bRetVal;
        }

        /// <summary>
        /// Applies the base setting to both owned channels as well. Shutdown passes false so
        /// teardown stops reporting status changes.
        /// </summary>
        protected override void v_SrcConn_ServiceSendStatusEnable(bool _Enable)
        {
            string szDiagMsg;

            try
            {
                base.v_SrcConn_ServiceSendStatusEnable(_Enable);
                m_ServiceCloudView.SendConnectionStatus = _Enable;
                m_ServiceNotifier.SendConnectionStatus = _Enable;
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::v_SrcConn_ServiceSendStatusEnable() catch (Exception e)\n{0}",
                                                                                                e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// The base calls this while its archive is still loading. It is forwarded to t_Login only
        /// before LoggedIn, where it just restarts the 20 second idle limit.
        /// </summary>
        protected override void v_SrcClip_ClipsInitPending()
        {
            string szDiagMsg;

            try
            {
                if (m_LoginStatus != SharedCloudView.enumCloudViewLoginStatus.LoggedIn)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitPending].Set();
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "ClipView::v_SrcClip_ClipsInitPending() called");
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::v_SrcClip_ClipsInitPending() catch (Exception e)\n{0}",
                                                                                                e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Moves the login on to fetching share ids once the base archive has its clips.
        /// </summary>
        protected override void v_SrcClip_ClipsInitComplete()
        {
            string szDiagMsg;

            try
            {
                m_LoginWO[(int)enumThreadLoginEvents.SharesInitRequest].Set();
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::v_SrcClip_ClipsInitComplete() catch (Exception e)\n{0}",
                                                                                                e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Builds the command channel from the address fields Find set, subscribing to status
        /// before Connect so the first report is not missed. On success it records the connection
        /// type the connected channel reports, marks the view Accessible without a property
        /// refresh, and disconnects if asked. It returns false if Connect does not reach Connected.
        /// </summary>
        bool m_Initialize(bool _Disconnect)
        {
            string szDiagMsg;
            bool bRetVal = false;

            try
            {
                m_ServiceCloudView = new ConnectServiceCloudView(ComputerName, IPAddress, NetTcpPort,
                                                                    HttpPort, DefaultWcfConnectionType, SendTimeout, false, m_Diag.Id);

                m_ServiceCloudView.OnConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                m_ServiceCloudView.SendConnectionStatus = true;
                if (m_ServiceCloudView.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    CurrentWcfConnectionType = m_ServiceCloudView.WcfConnectionType;
                    m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.Accessible, false);
                    if (_Disconnect)
                    {
                        m_Disconnect();
                    }
                    bRetVal = true;
                }
                else
                {
                    szDiagMsg = string.Format("CloudView::m_Initialize() IPAddress = {0} m_ServiceCloudView FAILED",
                                                                                                            IPAddress.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Initialize() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the notifier only once. If one already exists it just returns Success. The
        /// notifier id must be fetched first because the ConnectServiceNotifier constructor takes
        /// it. The status handler, keep alive and event subscriptions are set only after Connect
        /// succeeds.
        /// </summary>
        ReturnCodes.enumRetCodes m_InitNotifier()
        {
            string szDiagMsg;
            ReturnCodes.enumRetCodes RetVal = ReturnCodes.enumRetCodes.Failure;

            try
            {
                if (m_ServiceNotifier == null)
                {
                    m_InitNotifierId();
                    m_ServiceNotifier = new ConnectServiceNotifier(m_NotifierId, ComputerName, IPAddress, NetTcpPort,
                                                                    HttpPort, DefaultWcfConnectionType, SrcConn_SendTimeout);
                    if (m_ServiceNotifier.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        m_ServiceNotifier.OnConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                        m_ServiceNotifier.SendConnectionStatus = true;
                        m_ServiceNotifier.KeepConnectionAlive = true;
                        m_NotifierClientCreate();
                        RetVal = ReturnCodes.enumRetCodes.Success;
                    }
                }
                else
                {
                    RetVal = ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_InitNotifier() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return RetVal;
        }

        /// <summary>
        /// Builds a share with its own Diagnostics labelled with the share id and initialises it
        /// against the same server. The share is returned even when _RetCode reports failure, so
        /// callers test both. Login passes _Disconnect false, and m_Login_LoggedIn disconnects
        /// those shares later; ShareAdd and the ShareNew handler pass true.
        /// </summary>
        CloudViewShare m_ShareInit(Guid _ShareId, bool _Disconnect, ref int _RetCode)
        {
            string szDiagMsg;
            CloudViewShare Share = null;

            try
            {
                _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
                Share = new CloudViewShare();
                Share.v_SrcBase_Diagnostics(new Diagnostics(m_Diag.Enabled, m_Diag.Id, "Share: " + _ShareId.ToString()));
                _RetCode = (int)Share.i_Initialize(_ShareId, m_UserName, DefaultWcfConnectionType, ComputerName,
                                                    IPAddress, NetTcpPort, HttpPort, SrcConn_SendTimeout, _Disconnect);

                if (_RetCode != (int)ReturnCodes.enumRetCodes.Success)
                {
                    szDiagMsg = string.Format("CloudView::m_ShareInit() _RetCode = {0} ShareId = {1}",
                                                                                        _RetCode.ToString(),
                                                                                        _ShareId.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ShareInit() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return Share;
        }

        /// <summary>
        /// Disposes the share before removing its key, both under the m_Shares lock. An id that is
        /// not present is a no-op.
        /// </summary>
        ReturnCodes.enumRetCodes m_ShareRemove(Guid _ShareId)
        {
            string szDiagMsg;
            ReturnCodes.enumRetCodes RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                CloudViewShare Share;
                lock (m_Shares)
                {
                    if (m_Shares.ContainsKey(_ShareId))
                    {
                        Share = m_Shares[_ShareId];
                        Share.Dispose();
                        m_Shares.Remove(_ShareId);
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.SHARE_CTR], m_Shares.Count);
                        szDiagMsg = string.Format("CloudView::m_ShareRemove() ShareId = {0}", _ShareId.ToString());
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ShareRemove() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return RetCode;
        }

        /// <summary>
        /// Disposes and clears both maps, taking each lock in turn and never holding both at once.
        /// </summary>
        void m_SharesRelease()
        {
            string szDiagMsg;

            try
            {
                lock (m_Shares)
                {
                    foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                    {
                        CloudViewShare.Dispose();
                    }
                    m_Shares.Clear();
                }
                lock (m_LoginShares)
                {
                    foreach (CloudViewShare CloudViewShare in m_LoginShares.Values)
                    {
                        CloudViewShare.Dispose();
                    }
                    m_LoginShares.Clear();
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_SharesRelease() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Holding the m_Shares lock keeps shares from being added or removed while the same event
        /// is handed to each one in turn.
        /// </summary>
        void m_NotifierSharesEvent(ref EventArgs_NE _NotifierEvent)
        {
            string szDiagMsg;

            try
            {
                lock (m_Shares)
                {
                    foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                    {
                        CloudViewShare.i_NotifierEvent(ref _NotifierEvent);
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_SharesNotifierEvent() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Same as m_NotifierSharesEvent but for shares still loading. The lock also keeps this
        /// from overlapping m_Login_ShareClipsInitComplete moving a share out of the map.
        /// </summary>
        void m_NotifierLoginSharesEvent(ref EventArgs_NE _NotifierEvent)
        {
            string szDiagMsg;

            try
            {
                lock (m_LoginShares)
                {
                    foreach (CloudViewShare CloudViewShare in m_LoginShares.Values)
                    {
                        CloudViewShare.i_NotifierEvent(ref _NotifierEvent);
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_NotifierLoginSharesEvent() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Replaces the Id that Find generated with the server's reply, and keeps the old one if
        /// the command fails. It runs before the notifier exists because
        /// m_NE_CloudViewShareNewHandler compares incoming events against this Id.
        /// </summary>
        void m_InitId()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                byte[] ReqPkt = m_ServiceCloudView.Command(0, null, ref RetCode);

                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_Id CmdRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_Id(ReqPkt);
                    Id = CmdRet.Id;
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_InitId() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Overwrites ComputerName with the server's reply on success; on failure the address Find
        /// stored is kept.
        /// </summary>
        void m_InitComputerName()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                byte[] ReqPkt = m_ServiceCloudView.Command(1, null, ref RetCode);

                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_ComputerName CmndRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_ComputerName(ReqPkt);
                    ComputerName = CmndRet.ComputerName;
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_InitDisplayName() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// On failure m_NotifierId keeps its previous value, and m_InitNotifier builds the notifier
        /// with it anyway.
        /// </summary>
        void m_InitNotifierId()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                byte[] ReqPkt = m_ServiceCloudView.Command(5, null, ref RetCode);

                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_NotifierId CmdRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_NotifierId(ReqPkt);
                    m_NotifierId = CmdRet.Id;
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_InitNotifierId() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Sets m_UserId and its diagnostic property from the server's reply; on failure both keep
        /// their values.
        /// </summary>
        void m_InitUserId()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                byte[] ReqPkt = m_ServiceCloudView.Command(2, null, ref RetCode);

                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_UserId CmdRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_UserId(ReqPkt);
                    m_UserId = CmdRet.UserId;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_ID], m_UserId);
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_InitClipArchiveId() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Under LockAccessStatus, it first asks the base to record the new access state; if the
        /// base returns false nothing else happens. Gaining access updates the archive and shares
        /// before announcing it. Losing access announces first, then updates them with no property
        /// refresh, and then disconnects everything. Announcements run on a new thread, so handlers
        /// never run inside LockAccessStatus.
        /// </summary>
        bool m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus _AccessStatus, bool _SrcClip_InitProps)
        {
            string szDiagMsg;
            bool bRetVal = false;

            try
            {
                lock (LockAccessStatus)
                {
                    szDiagMsg = string.Format("CloudView::m_AccessStatusUpdate() AccessStatus = {0}, InitProps = {1}",
                                                                                                    _AccessStatus.ToString(),
                                                                                                    _SrcClip_InitProps.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                    if (bRetVal = SrcConn_AccessStatusUpdate(_AccessStatus))
                    {
                        if (_AccessStatus.Equals(WcfConnection.enumWcfAccessStatus.Accessible))
                        {
                            // _SrcClip_InitProps comes from the caller: true when the notifier
                            // reconnects, false from m_Initialize.
                            SrcClip_AccessStatusUpdate(_AccessStatus, _SrcClip_InitProps);
                            foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                            {
                                CloudViewShare.i_AccessStatusUpdate(_AccessStatus, _SrcClip_InitProps);
                            }
                            new Thread(e_SrcConn_AccessStatus).Start(new EventArgsAccessStatus(Id, _AccessStatus));
                        }
                        else
                        {
                            new Thread(e_SrcConn_AccessStatus).Start(new EventArgsAccessStatus(Id, _AccessStatus));
                            SrcClip_AccessStatusUpdate(_AccessStatus, _SrcClip_InitProps);
                            foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                            {
                                CloudViewShare.i_AccessStatusUpdate(_AccessStatus, false);
                            }

                            m_Disconnect();
                        }
                        bRetVal = true;
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_AccessStatusUpdate() catch (Exception) = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return bRetVal;
        }

        /// <summary>
        /// Records this view's status on the base and then derives one status for the archive and
        /// every share. Example: Connected gives children NotConnected; NotConnected or any other
        /// value gives NotAllowed. The change is announced on a new thread.
        /// </summary>
        bool m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus _ConnectionStatus)
        {
            string szDiagMsg;
            bool bRetVal = false;
            WcfConnection.enumWcfConnectionStatus SrcConnStatus = WcfConnection.enumWcfConnectionStatus.Unknown;

            try
            {
                szDiagMsg = string.Format("CloudView::m_ConnectionStatusUpdate() ConnectionStatus = {0}",
                                                                                                _ConnectionStatus.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                if (bRetVal = SrcConn_ConnectionStatusUpdate(_ConnectionStatus))
                {
                    SrcConnStatus = _ConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected
                        ? WcfConnection.enumWcfConnectionStatus.NotConnected
                        : WcfConnection.enumWcfConnectionStatus.NotAllowed;
                    SrcClip_ClipsConnectionStatusUpdate(SrcConnStatus);
                    foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                    {
                        CloudViewShare.i_ConnectionStatusUpdate(SrcConnStatus);
                    }
                    new Thread(e_SrcConn_ConnectionStatusChanged).Start(
                                new EventArgsConnectionStatusChanged(_ConnectionStatus));
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::v_SrcConn_ConnectionStatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            return bRetVal;
        }

        /// <summary>
        /// LockDisconnect serialises disconnects that can arrive together from Disconnect, a lost
        /// access status and m_Initialize. Children get their new status before their channels
        /// close.
        /// </summary>
        void m_Disconnect()
        {
            try
            {
                string szDiagMsg;
                try
                {
                    Monitor.Enter(LockDisconnect);

                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "CloudView::m_Disconnect() called");
                    m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus.NotConnected);
                    m_DisconnectServices();
                }
                catch (Exception e)
                {
                    szDiagMsg = string.Format("CloudView::m_Disconnect() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
                }
            }
            finally
            {
                Monitor.Exit(LockDisconnect);
            }
        }

        /// <summary>
        /// Closes the channels but keeps the objects, so Connect can reopen them: the command
        /// channel, the base archive's service, each share's service and then the notifier.
        /// Exceptions are logged at Info level.
        /// </summary>
        void m_DisconnectServices()
        {
            string szDiagMsg;

            try
            {
                if (m_ServiceCloudView != null)
                {
                    m_ServiceCloudView.Disconnect();
                }

                base.SrcClip_ServiceDisconnect();

                foreach (CloudViewShare CloudViewShare in m_Shares.Values)
                {
                    CloudViewShare.i_DisconnectService();
                }

                if (m_ServiceNotifier != null)
                {
                    m_ServiceNotifier.Disconnect();
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ServiceDisconnect() Exception = {0}",
                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
            }
        }

        /// <summary>
        /// Subscribes the dispatcher before registering ids so no event arrives without a handler.
        /// An id added here also needs a case in m_On_NE_EventHandler. Any exception is swallowed
        /// and reported only as false.
        /// </summary>
        bool m_NotifierClientCreate()
        {
            bool RetVal = false;

            try
            {
                m_NotifierClientEvents = new NotifierClientEvents(m_ServiceNotifier);
                m_NotifierClientEvents.On_NE_EventHandler += new NE_EventHandler(m_On_NE_EventHandler);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareNew);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareRemoved);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipNewAcknowledgeShare);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareUserPermissionChange);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipPercentComplete);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipNewAcknowledge);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipNew);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipComplete);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_CloudViewShareUsersAdded);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipCommentChange);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipGroupCommentChange);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipFolderIdChange);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipDelete);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete);
                m_NotifierClientEvents.I_EventAdd(NotifierEvents.enumNotifierEventIDs.ID_ClipArchiveFoldersChanged);
                // The adds are one-way calls that the service takes in order: its reply to this call
                // comes once it holds them all, so the clips-init event of the next step is not missed.
                m_ServiceNotifier.ConnectionStatus();
                RetVal = true;
            }
            catch (Exception)
            {
            }
            return RetVal;
        }

        /// <summary>
        /// Asks the server to create the share, then builds the local share from the returned id
        /// with its channel disconnected and stores it. The indexer assignment replaces any entry
        /// already held under that id. It returns null if any step fails.
        /// </summary>
        CloudViewShare m_ShareCreate(string _ShareName, string _Users, bool _EmailShareCreate, ref Guid _ShareId)
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] ReqPkt;
            CloudViewShare CloudViewShare = null;

            try
            {
                SharedCloudView.CMND_CLOUD_VIEW_REQ_ShareCreate CmndReq
                    = new SharedCloudView.CMND_CLOUD_VIEW_REQ_ShareCreate(_ShareName, _Users, _EmailShareCreate);
                ReqPkt = m_ServiceCloudView.Command(CmndReq.CommandId, CmndReq.ToByteArray(), ref RetCode);

                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_ShareCreate CmdRet 
                        = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_ShareCreate(ReqPkt);
                    _ShareId = CmdRet.ShareId;

                    CloudViewShare = m_ShareInit(_ShareId, true, ref RetCode);
                    if (RetCode == (int)ReturnCodes.enumRetCodes.Success && CloudViewShare != null)
                    {
                        CloudViewShare.OnShareConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                        lock (m_Shares)
                        {
                            m_Shares[_ShareId] = CloudViewShare;
                        }
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.SHARE_CTR], m_Shares.Count);
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ShareCreate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
            }
            return CloudViewShare;
        }
        #region Threads Login/Logout

        /// <summary>
        /// Every handle must exist before the thread starts, because t_Login passes the whole array
        /// to WaitAny at once. The thread runs at BelowNormal priority.
        /// </summary>
        void m_ThreadLoginCreate()
        {
            string szDiagMsg;

            try
            {
                m_LoginWO = new AutoResetEvent[(int)enumThreadLoginEvents.NumEvents];
                m_LoginComplete = new ManualResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.Exit] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.UserCredentialsValidate] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitRequest] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitPending] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.SharesInitRequest] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.ShareClipsInitRequest] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.Failed] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.LoggedIn] = new AutoResetEvent(false);
                m_LoginWO[(int)enumThreadLoginEvents.LoggedOut] = new AutoResetEvent(false);

                m_LoginThread = new Thread(t_Login);
                m_LoginThread.Priority = ThreadPriority.BelowNormal;
                m_LoginThread.Start();
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ThreadLoginCreate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Exit is index 0, so WaitAny picks it even if a step handle is also set. Join waits for
        /// the step in progress to return.
        /// </summary>
        void m_ThreadLoginRelease()
        {
            string szDiagMsg;

            try
            {
                if (m_LoginThread != null && m_LoginThread.IsAlive)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.Exit].Set();
                    m_LoginThread.Join();
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_ThreadLoginRelease() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// The server's Login writes m_UserId through the ref argument. Credentials are marked
        /// valid before Attach so that, if a later step fails, m_Login_Failed also logs the user
        /// out on the server. m_InitId runs before m_InitNotifier so incoming share events can be
        /// matched to this view. A server code not listed leaves the status at
        /// ValidatingUserCredentials but still signals Failed.
        /// </summary>
        void m_Login_UserCredentialsValidate()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                RetCode = m_ServiceCloudView.Login(m_UserName, m_UserPassword, ref m_UserId);
                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    m_bHasLoginCredentials = true;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_ID], m_UserId);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.HAS_USER_CREDENTIALS], m_bHasLoginCredentials.ToString());
                    RetCode = m_ServiceCloudView.Attach(m_UserId);
                    if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        m_InitId();
                        if(m_InitNotifier() == ReturnCodes.enumRetCodes.Success)
                        {
                            m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.ValidatedUserCredentials);
                            m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitRequest].Set();
                        }
                        else
                        {
                            m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoginGeneralError);
                            m_LoginWO[(int)enumThreadLoginEvents.Failed].Set();
                        }
                                            }
                    else
                    {
                        m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoginGeneralError);
                        m_LoginWO[(int)enumThreadLoginEvents.Failed].Set();
                    }
                }
                else
                {
                    // Example: LoginPasswordInvalid sets UserPasswordInvalid, then Failed is
                    // signalled. m_Login_Failed keeps that status, so a synchronous Login returns
                    // it.
                    if (RetCode == (int)ReturnCodes.enumRetCodes.LoginUserNameInvalid)
                    {
                        m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.UserNameInvalid);
                    }
                    else if (RetCode == (int)ReturnCodes.enumRetCodes.LoginPasswordInvalid)
                    {
                        m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.UserPasswordInvalid);
                    }
                    else if (RetCode == (int)ReturnCodes.enumRetCodes.LoginAccountInactive)
                    {
                        m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoginAccountInactive);
                    }
                    else if (RetCode == (int)ReturnCodes.enumRetCodes.LoginTimeout)
                    {
                        m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoginTimeout);
                    }
                    m_LoginWO[(int)enumThreadLoginEvents.Failed].Set();
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_UserCredentialsValidate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Reads the archive id from the reply and initialises the base archive against it. If the
        /// archive already holds its clips it jumps straight to shares; otherwise it requests them,
        /// and v_SrcClip_ClipsInitComplete later signals SharesInitRequest. The finally block fails
        /// the login whenever RetCode does not end as Success, such as a failed command or a failed
        /// SrcClip_ClipsInitRequest.
        /// </summary>
        void m_Login_SrcClipInitRequest()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.RetrievingClips);
                byte[] ReqPkt = m_ServiceCloudView.Command(8, null, ref RetCode);
                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_ClipArchiveInit CmdRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_ClipArchiveInit(ReqPkt);
                    if (SrcClip_InitializeRemoteEx(CmdRet.Id, false))
                    {
                        // The base archive's status reports then reach
                        // m_OnConnectionStatusHandler, so losing its connection also marks the
                        // view NotAccessible.
                        base.OnSrcClipConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                        if (!ClipsInitComplete)
                        {
                            RetCode = SrcClip_ClipsInitRequest();
                        }
                        else
                        {
                            m_LoginWO[(int)enumThreadLoginEvents.SharesInitRequest].Set();
                            RetCode = (int)ReturnCodes.enumRetCodes.Success;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_LoginClipArchiveInit() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            finally
            {
                if (RetCode != (int)ReturnCodes.enumRetCodes.Success)
                {
                    m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.RetrievingClipsFailed);
                    m_LoginWO[(int)enumThreadLoginEvents.Failed].Set();
                }
            }
        }

        /// <summary>
        /// Builds every share the server lists, each kept connected, into m_LoginShares, stopping
        /// at the first failure. Example: with three ids, if the second fails the login fails and
        /// m_Login_Failed disposes the first. An empty list still ends in Success, so the next step
        /// finds no shares and signals LoggedIn.
        /// </summary>
        void m_Login_SharesInitRequest()
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] ReqPkt;
            Guid[] ShareIds = null;

            try
            {
                m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.RetrievingShares);
                ReqPkt = m_ServiceCloudView.Command(7, null, ref RetCode);
                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    SharedCloudView.CMND_CLOUD_VIEW_REPLY_SharesInit CmdRet = new SharedCloudView.CMND_CLOUD_VIEW_REPLY_SharesInit(ReqPkt);
                    ShareIds = CmdRet.ShareIDs;
                    szDiagMsg = string.Format("CloudView::m_Login_SharesInitRequest() num Shares = {0}", ShareIds.Count());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
                    CloudViewShare Share;

                    foreach (Guid ShareId in ShareIds)
                    {
                        Share = m_ShareInit(ShareId, false, ref RetCode);
                        if (RetCode == (int)ReturnCodes.enumRetCodes.Success && Share != null)
                        {
                            Share.OnShareConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                            lock (m_LoginShares)
                            {
                                m_LoginShares[ShareId] = Share;
                            }
                        }
                        else
                        {
                            Share.Dispose();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_SharesInitRequest() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
            finally
            {
                if (RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.ShareClipsInitRequest].Set();
                }
                else
                {
                    m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.RetrievingSharesFailed);
                    m_LoginWO[(int)enumThreadLoginEvents.Failed].Set();
                }
            }
        }

        /// <summary>
        /// Handles one share per signal: it takes the first entry in m_LoginShares, in the
        /// dictionary's enumeration order, and either requests its clips or completes it at once.
        /// Example with shares A and B: A is requested, its completion moves A and signals; B
        /// follows the same way; the next pass finds the map empty and signals LoggedIn.
        /// RetrievingShareClips is announced only once because m_Login_StatusUpdate ignores
        /// repeats.
        /// </summary>
        void m_Login_ShareClipsInitRequest()
        {
            string szDiagMsg;
            try
            {
                KeyValuePair<Guid, CloudViewShare> ShareInit;
                Guid ShareId;
                CloudViewShare Share;

                lock (m_LoginShares)
                {
                    m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.RetrievingShareClips);

                    if (m_LoginShares.Count() != 0)
                    {
                        ShareInit = m_LoginShares.ElementAt(0);
                        ShareId = ShareInit.Key;
                        Share = ShareInit.Value;

                        if (!Share.ClipsInitComplete)
                        {
                            szDiagMsg = string.Format("CloudView::m_Login_ShareClipsInitRequest() Id = {0}",
                                                                                            ShareId.ToString());
                            m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
                            // These subscriptions stay on the share after login, which is why
                            // m_Login_ShareClipsInitComplete ignores ids no longer in
                            // m_LoginShares.
                            Share.OnClipsInitPendingHandler += new ClipsInitPendingEventHandler(m_OnCloudViewShare_ClipsInitPendingHandler);
                            Share.OnClipsInitCompleteHandler += new ClipsInitCompleteEventHandler(m_OnCloudViewShare_ClipsInitCompleteHandler);
                            Share.i_ClipsInitRequest();
                        }
                        else
                        {
                            // Called while this thread already holds the m_LoginShares lock;
                            // Monitor locks are reentrant, so the nested lock inside does not
                            // block.
                            m_Login_ShareClipsInitComplete(ShareId);
                        }
                    }
                    else
                    {
                        m_LoginWO[(int)enumThreadLoginEvents.LoggedIn].Set();
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_ShareClipsInitRequest() Exception = {0}",
                                                                                                e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Moves one finished share into m_Shares and wakes t_Login for the next. Reached from
        /// share events on other threads and directly from m_Login_ShareClipsInitRequest. An id not
        /// in m_LoginShares, for example a late event after login, is ignored and signals nothing.
        /// </summary>
        void m_Login_ShareClipsInitComplete(Guid _ShareId)
        {
            string szDiagMsg;
            CloudViewShare Share;

            try
            {
                lock (m_LoginShares)
                {
                    szDiagMsg = string.Format("CloudView::m_Login_ShareClipsInitComplete() Id = {0}", _ShareId.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
               
                    if (m_LoginShares.ContainsKey(_ShareId))
                    {
                        Share = m_LoginShares[_ShareId];
                        m_LoginShares.Remove(_ShareId);
                        m_Shares[_ShareId] = Share;
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.SHARE_CTR], m_Shares.Count);
                        m_LoginWO[(int)enumThreadLoginEvents.ShareClipsInitRequest].Set();
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_ShareClipsInitComplete() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// The shares stayed connected only to load their clips, so each is set NotConnected and
        /// its channel closed. The status is set before m_LoginComplete so a synchronous Login
        /// returns LoggedIn rather than an earlier step's status.
        /// </summary>
        void m_Login_LoggedIn()
        {
            string szDiagMsg;

            try
            {
                foreach (CloudViewShare Share in m_Shares.Values)
                {
                    Share.i_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus.NotConnected);
                    Share.i_DisconnectService();
                }
                m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoggedIn);

                m_LoginComplete.Set();
            }
            catch (Exception e)
            {
                
                    szDiagMsg = string.Format("CloudView::m_Login_LoggedIn() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        void m_Login_LoggedOut()
        {
        }

        /// <summary>
        /// Reached when t_Login waits 20 seconds with no step signal. The status is set before
        /// m_Login_Failed, which leaves it alone, so LoginTimeout is what callers see.
        /// </summary>
        void m_Login_Timeout()
        {
            string szDiagMsg;

            try
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "CloudView::m_Login_Timeout() called");
                m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus.LoginTimeout);
                m_Login_Failed();
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_Timeout() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
           }
        }

        /// <summary>
        /// Undoes every login step in reverse: notifier, event subscription, base archive, both
        /// share maps, the server session and the local credentials. The status set by the failing
        /// step is kept, and m_LoginComplete is set last so a synchronous Login returns with
        /// everything already cleared.
        /// </summary>
        void m_Login_Failed()
        {
            string szDiagMsg;
            try
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, "CloudView::m_Login_Failed() called");
                if (m_ServiceNotifier != null)
                {
                    m_ServiceNotifier.SendConnectionStatus = false;
                    m_ServiceNotifier.Disconnect();
                    m_ServiceNotifier.Dispose();
                    m_ServiceNotifier = null;
                }

                if (m_NotifierClientEvents != null)
                {
                    m_NotifierClientEvents.Dispose();
                    m_NotifierClientEvents = null;
                }

                base.SrcClip_Release();
                lock (m_Shares)
                {
                    foreach (CloudViewShare Share in m_Shares.Values)
                    {
                        Share.Dispose();
                    }
                    m_Shares.Clear();
                }
                lock (m_LoginShares)
                {
                    foreach (CloudViewShare Share in m_LoginShares.Values)
                    {
                        Share.Dispose();
                    }
                    m_LoginShares.Clear();
                }

                // m_bHasLoginCredentials is true only after the server accepted the credentials,
                // so a failure before that point sends no Logout.
                if (m_bHasLoginCredentials && m_UserId != 0)
                {
                    m_ServiceCloudView.Logout(m_UserId);
                }

                m_UserName = string.Empty;
                m_UserPassword = string.Empty;
                m_UserId = 0;
                m_bHasLoginCredentials = false;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_NAME], m_UserName);
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_PASSWORD], m_UserPassword);
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.USER_ID], m_UserId);
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.HAS_USER_CREDENTIALS], m_bHasLoginCredentials.ToString());

                m_LoginComplete.Set();
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_Failed() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Only a real change is stored and announced. Each announcement runs on its own new
        /// thread, so subscribers never block the login thread, but handlers can overlap and may
        /// run in a different order than the statuses were set. Nothing is raised while Id is
        /// Guid.Empty.
        /// </summary>
        void m_Login_StatusUpdate(SharedCloudView.enumCloudViewLoginStatus _LoginStatus)
        {
            string szDiagMsg;

            try
            {
                if (m_LoginStatus != _LoginStatus)
                {
                    m_LoginStatus = _LoginStatus;
                    szDiagMsg = string.Format("CloudView::m_Login_StatusUpdate() Status = {0}", m_LoginStatus.ToString());

                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                    if (Id != Guid.Empty)
                    {
                        new Thread(e_LoginStatus).Start(new EventArgsCloudViewLoginStatus(Id, m_LoginStatus));
                    }
                }
            }
            catch (Exception e)
            {
                szDiagMsg = string.Format("CloudView::m_Login_StatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Acts only on events whose CloudViewId equals this view's Id. It builds the share with
        /// its channel disconnected, stores it, and raises OnShareNewHandler on this same thread.
        /// </summary>
        void m_NE_CloudViewShareNewHandler(ref EventArgs_NE e)
        {
            string szDiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            NotifierEvents.NE_CloudViewShareNew CloudView
                = new NotifierEvents.NE_CloudViewShareNew(e.EventData);
            try
            {
                if (CloudView.CloudViewId.Equals(this.Id))
                {
                    szDiagMsg = string.Format("CloudView::m_NE_CloudViewShareNewHandler() ShareId = {0}", 
                                                                    CloudView.CloudViewShareId.ToString());
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);

                    CloudViewShare Share = m_ShareInit(CloudView.CloudViewShareId, true, ref RetCode);

                    if (RetCode == (int)ReturnCodes.enumRetCodes.Success && Share != null)
                    {
                        Share.OnShareConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);
                        lock (m_Shares)
                        {
                            m_Shares[CloudView.CloudViewShareId] = Share;
                        }
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.SHARE_CTR], m_Shares.Count);
                        e_ShareNew(new EventArgsCloudViewShareNew(Id, Share));
                    }
                }
            }
            catch (Exception ex)
            {
                szDiagMsg = string.Format("CloudView::m_NE_CloudViewShareNewHandler() Exception = {0}", ex.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Acts only on shares already in m_Shares, so ids of shares still loading in m_LoginShares
        /// are ignored. Subscribers are told before the share is disposed and removed.
        /// </summary>
        void m_NE_CloudViewShareRemovedHandler(ref EventArgs_NE e)
        {
            string szDiagMsg;
            
            NotifierEvents.NE_CloudViewShareRemoved CloudView
                = new NotifierEvents.NE_CloudViewShareRemoved(e.EventData);
            try
            {
                if (m_Shares.ContainsKey(CloudView.CloudViewShareId))
                {
                    szDiagMsg = string.Format("CloudView::m_NE_CloudViewShareRemovedHandler() ShareId = {0}", CloudView.CloudViewShareId);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, szDiagMsg);
                    e_ShareRemoved(new EventArgsCloudViewShareRemoved(Id, CloudView.CloudViewShareId));
                    m_ShareRemove(CloudView.CloudViewShareId);
                }
            }
            catch (Exception ex)
            {
                szDiagMsg = string.Format("CloudView::m_NE_CloudViewShareRemovedHandler() Exception = {0}", ex.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, szDiagMsg);
            }
        }

        /// <summary>
        /// Runs the login steps one at a time on this thread. Other threads mostly just set
        /// handles, but share completion events call m_Login_ShareClipsInitComplete directly. The
        /// wait is infinite while idle and 20 seconds from credential validation until LoggedIn or
        /// Failed, and each WaitAny call restarts that limit, so it bounds the idle time between
        /// steps rather than the whole login.
        /// </summary>
        void t_Login()
        {
            bool bDone = false;
            int WaitResult = 0;
            // -1 milliseconds is an infinite wait for WaitAny.
            TimeSpan Timeout = TimeSpan.FromMilliseconds(-1);

            while (bDone == false)
            {
                WaitResult = WaitHandle.WaitAny(m_LoginWO, Timeout);
                // 258 is WaitHandle.WaitTimeout, the value WaitAny returns when no handle was set
                // within Timeout.
                if (WaitResult == 258) // TIMEOUT!!
                {
                    m_Login_Timeout();
                    // Timeout goes back to infinite so a stalled login fails only once.
                    Timeout = TimeSpan.FromMilliseconds(-1);
                }
                else if (WaitResult == (int)enumThreadLoginEvents.UserCredentialsValidate)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.UserCredentialsValidate].Reset();
                    m_Login_UserCredentialsValidate();
                    // Armed even when validation failed; in that case Failed is already set, and
                    // its branch turns the limit off again on the next pass.
                    Timeout = TimeSpan.FromMilliseconds(20000); 
                }
                else if (WaitResult == (int)enumThreadLoginEvents.ClipArchiveInitRequest)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitRequest].Reset();
                    m_Login_SrcClipInitRequest();

                }
                else if (WaitResult == (int)enumThreadLoginEvents.ClipArchiveInitPending)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.ClipArchiveInitPending].Reset();
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "SrcClip::t_Login() ClipArchiveInitPending");
                }
                else if (WaitResult == (int)enumThreadLoginEvents.SharesInitRequest)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.SharesInitRequest].Reset();
                    m_Login_SharesInitRequest();
                }
                else if (WaitResult == (int)enumThreadLoginEvents.ShareClipsInitRequest)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.ShareClipsInitRequest].Reset();
                    m_Login_ShareClipsInitRequest();
                }
                else if (WaitResult == (int)enumThreadLoginEvents.Failed)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.Failed].Reset();
                    m_Login_Failed();
                    Timeout = TimeSpan.FromMilliseconds(-1);
                }
                else if (WaitResult == (int)enumThreadLoginEvents.LoggedIn)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.LoggedIn].Reset();
                    m_Login_LoggedIn();
                    Timeout = TimeSpan.FromMilliseconds(-1);
                }
                else if (WaitResult == (int)enumThreadLoginEvents.LoggedOut)
                {
                    m_LoginWO[(int)enumThreadLoginEvents.LoggedOut].Reset();
                }
                else if (WaitResult == (int)enumThreadLoginEvents.Exit)
                {
                    bDone = true;
                }


            }
        }

        #endregion
    }
}
