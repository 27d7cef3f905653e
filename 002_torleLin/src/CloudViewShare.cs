/*
 * Acts as the client of one cloud view share through two services: a share service keyed by the
 * share id, and the share's clip archive reached through the inherited SrcClip code. i_Initialize
 * must run first. It stores the connection settings, connects the share service, reads the name,
 * users and archive id, then opens that archive with the same settings. Afterwards the owner
 * pushes status into i_AccessStatusUpdate and i_ConnectionStatusUpdate and routes notifier events
 * to i_NotifierEvent, which keeps the user array current and passes other ids to the archive
 * handling.
 */
using System;
using System.Net;
using System.Threading;
using _calnoTo;
using _calnoTo.CloudViewShare;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;

namespace _torleLin
{
    /// <summary>
    /// One share of a cloud view: the client of ServiceCloudViewShare (attached to the share id)
    /// and, through SrcClipCloudShare, of the share's clip archive. CloudView creates it, drives
    /// its status and hands it the notifier events.
    /// </summary>
    public class CloudViewShare : SrcClipCloudShare
    {
        /// <summary>
        /// Fed by m_OnConnectionStatusHandler from the share service's own status event; being
        /// internal, only code in this assembly can subscribe.
        /// </summary>
        internal event ConnectionStatusEventHandler OnShareConnectionStatusHandler;
        public event CloudViewShareUserPermissionChangeEventHandler OnUserPermissionChangeHandler;
        public event CloudViewShareUsersAddedEventHandler OnUsersAddedHandler;

        private ConnectServiceCloudViewShare m_ServiceCloudViewShare;
        private string m_Name = "";
        /// <summary>
        /// Starts empty rather than null, so the loops and the array concatenation in
        /// i_NotifierEvent work before any list has been read. It is replaced by a new array when
        /// users are read or added.
        /// </summary>
        private CloudViewShare_User[] m_Users = new CloudViewShare_User[0];
        /// <summary>
        /// Set only by v_SrcBase_Diagnostics, which passes the same object to the base class; every
        /// catch block in this class logs through it.
        /// </summary>
        private Diagnostics m_Diag;

        public CloudViewShare()
        {
        }

        public override void Dispose()
        {
            try
            {
                // The share service is disposed and cleared before base.Dispose releases the clip
                // archive; clearing it makes a second Dispose skip this step.
                if (m_ServiceCloudViewShare != null)
                {
                    m_ServiceCloudViewShare.Dispose();
                    m_ServiceCloudViewShare = null;
                }
                base.Dispose();
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("CloudViewShare::Dispose() Exception = {0}", e.Message));
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public CloudViewShare_User[] Users
        {
            get { return m_Users; }
        }

        /// <summary>
        /// Attaches to the share, reads its name, users and clip archive id and opens the share's
        /// clip archive; with _Disconnect the sessions are closed again afterwards.
        /// </summary>
        internal enumRetCodes i_Initialize(Guid _ShareId, string _UserName, enumWcfConnectionType _WcfConnectionType, string _ComputerName,
            IPAddress _IPAddress, int _NetTcpPort, int _HttpPort, int _SendTimeout, bool _Disconnect)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            int cmndRetCode = (int)enumRetCodes.Failure;
            byte[] reply;

            try
            {
                // The inherited connection settings are written before any service object exists,
                // because both the share service below and the archive created by
                // SrcClip_InitializeRemoteEx are built from them.
                Id = _ShareId;
                SrcClipCloudShare_UserName = _UserName;
                ComputerName = _ComputerName;
                IPAddress = _IPAddress;
                NetTcpPort = _NetTcpPort;
                HttpPort = _HttpPort;
                DefaultWcfConnectionType = _WcfConnectionType;
                // Starts as the default and is overwritten with the type the share service
                // actually connected with; GetClip hands the current type on to each new Clip.
                CurrentWcfConnectionType = DefaultWcfConnectionType;
                SendTimeout = _SendTimeout;

                m_ServiceCloudViewShare = new ConnectServiceCloudViewShare(_ShareId, ComputerName, IPAddress, NetTcpPort, HttpPort,
                    DefaultWcfConnectionType, _SendTimeout);
                m_ServiceCloudViewShare.OnConnectionStatusHandler += m_OnConnectionStatusHandler;
                // The handler is attached and reporting enabled before the first Connect, so
                // status the service reports from then on is forwarded.
                m_ServiceCloudViewShare.SendConnectionStatus = true;
                if (m_ServiceCloudViewShare.Connect() == enumWcfConnectionStatus.Connected)
                {
                    CurrentWcfConnectionType = m_ServiceCloudViewShare.WcfConnectionType;
                    // Name and user list are optional: a failed command keeps the previous value
                    // (empty at first) and initialization carries on. cmndRetCode is reused, so
                    // each check reads the code of the command just before it.
                    reply = m_ServiceCloudViewShare.Command((int)enumCloudViewShareCommands.Name, null, ref cmndRetCode);
                    if (cmndRetCode == (int)enumRetCodes.Success)
                    {
                        m_Name = new CMND_CLOUD_VIEW_SHARE_REPLY_Name(reply).Name;
                    }
                    reply = m_ServiceCloudViewShare.Command((int)enumCloudViewShareCommands.ShareUsers, null, ref cmndRetCode);
                    if (cmndRetCode == (int)enumRetCodes.Success)
                    {
                        CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet usersGet = new CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet(reply);
                        // The reply is copied into a fresh array and m_Users is swapped in one
                        // assignment, so readers of Users get either the old list or the complete
                        // new one.
                        CloudViewShare_User[] users = new CloudViewShare_User[usersGet.Count];
                        for (int i = 0; i < users.Length; i++)
                        {
                            users[i] = usersGet.GetUser(i);
                        }
                        m_Users = users;
                    }
                    reply = m_ServiceCloudViewShare.Command((int)enumCloudViewShareCommands.ClipArchiveId, null, ref cmndRetCode);
                    // Only this step decides success. The archive id must be read and the archive
                    // opened with the same _Disconnect choice before the share is marked
                    // Accessible. _InitProps is false because SrcClip_InitializeRemoteEx has just
                    // read the properties.
                    if (cmndRetCode == (int)enumRetCodes.Success &&
                        SrcClip_InitializeRemoteEx(new CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId(reply).Id, _Disconnect))
                    {
                        i_AccessStatusUpdate(enumWcfAccessStatus.Accessible, false);
                        retCode = enumRetCodes.Success;
                    }
                    // The share session is closed whether or not the archive part succeeded; with
                    // _Disconnect set, the archive session was already closed inside
                    // SrcClip_InitializeRemoteEx.
                    if (_Disconnect)
                    {
                        m_ServiceCloudViewShare.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("CloudViewShare::i_Initialize() Exception = {0}", e.Message));
            }
            // Failure comes back when the share service does not reach Connected, when the archive
            // id or archive setup fails, or on any exception.
            return retCode;
        }

        /// <summary>
        /// User events of this share; everything else goes to the share's clip archive.
        /// </summary>
        internal void i_NotifierEvent(ref EventArgs_NE _NotifierEvent)
        {
            try
            {
                // Events carrying another share's id are parsed and dropped without raising
                // anything.
                if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_CloudViewShareUserPermissionChange)
                {
                    NE_CloudViewShareUserPermissionChange ne = new NE_CloudViewShareUserPermissionChange(_NotifierEvent.EventData);
                    if (ne.CloudViewShareId == Id)
                    {
                        // Every user entry with a matching name is changed in place. A name not in
                        // the array changes nothing locally, yet the event is still raised.
                        foreach (CloudViewShare_User user in m_Users)
                        {
                            if (user.UserName == ne.UserName)
                            {
                                user.Permissions = ne.Permission;
                            }
                        }
                        m_Raise(OnUserPermissionChangeHandler, new EventArgsCloudViewShareUserPermissionChange(Id, ne.UserName, ne.Permission));
                    }
                }
                else if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_CloudViewShareUsersAdded)
                {
                    NE_CloudViewShareUsersAdded ne = new NE_CloudViewShareUsersAdded(_NotifierEvent.EventData);
                    if (ne.CloudViewShareId == Id)
                    {
                        // Example: with 3 known users and an event of 2, a 5-element array is
                        // built with the old entries at 0 to 2 and the new ones at 3 and 4.
                        CloudViewShare_User[] added = new CloudViewShare_User[ne.Count];
                        for (int i = 0; i < added.Length; i++)
                        {
                            added[i] = ne.GetUser(i);
                        }
                        CloudViewShare_User[] users = new CloudViewShare_User[m_Users.Length + added.Length];
                        m_Users.CopyTo(users, 0);
                        added.CopyTo(users, m_Users.Length);
                        m_Users = users;
                        // Only the added users travel with the event, not the whole list.
                        m_Raise(OnUsersAddedHandler, new EventArgsCloudViewShareUsersAdded(Id, added));
                    }
                }
                else
                {
                    // Every other id, including ones no archive handles, goes to the archive
                    // handler; its bool result is not used here.
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                }
            }
            catch (Exception e)
            {
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, String.Format("CloudViewShare::i_NotifierEvent() Event ID = {0}, Exception = {1}",
                    _NotifierEvent.EventId, e.Message));
            }
        }

        /// <summary>
        /// Opens the share's sessions (share service and clip archive) that ShareAdd leaves closed,
        /// while the cloud view is connected (its shares then hold NotConnected).
        /// </summary>
        public override bool Connect(ref enumRetCodes _RetCode)
        {
            _RetCode = enumRetCodes.Failure;
            lock (LockPublicFunction)
            {
                // Evaluated left to right: the share must be Accessible and currently
                // NotConnected, then the share service must connect, then the archive session must
                // open. If the service connects but the archive does not, false is returned and
                // the share's status is left unchanged.
                if (AccessStatus == enumWcfAccessStatus.Accessible && ConnectionStatus == enumWcfConnectionStatus.NotConnected &&
                    m_ServiceCloudViewShare.Connect() == enumWcfConnectionStatus.Connected && SrcClip_Connect(ref _RetCode))
                {
                    // Only the share's own status becomes Connected; its clips keep whatever
                    // status was last given through i_ConnectionStatusUpdate.
                    SrcConn_ConnectionStatusUpdate(enumWcfConnectionStatus.Connected);
                    return true;
                }
            }
            return false;
        }

        internal void i_AccessStatusUpdate(enumWcfAccessStatus _AccessStatus, bool _InitProps)
        {
            // Only when the base update reports true are the archive and its clips told and the
            // access event raised. The event runs on its own thread, so subscribers do not block
            // the caller.
            if (SrcConn_AccessStatusUpdate(_AccessStatus))
            {
                SrcClip_AccessStatusUpdate(_AccessStatus, _InitProps);
                new Thread(e_SrcConn_AccessStatus).Start(new EventArgsAccessStatus(Id, _AccessStatus));
            }
        }

        /// <summary>
        /// The status CloudView gives its shares is also the one the share gives its clips.
        /// </summary>
        internal void i_ConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus)
        {
            // Same pattern as access status: the clips receive the status given to the share, and
            // the change event is raised on a separate thread.
            if (SrcConn_ConnectionStatusUpdate(_ConnectionStatus))
            {
                SrcClip_ClipsConnectionStatusUpdate(_ConnectionStatus);
                new Thread(e_SrcConn_ConnectionStatusChanged).Start(new EventArgsConnectionStatusChanged(_ConnectionStatus));
            }
        }

        /// <summary>
        /// Closes both sessions but keeps the service objects, which Connect uses to open them
        /// again.
        /// </summary>
        internal void i_DisconnectService()
        {
            if (m_ServiceCloudViewShare != null)
            {
                m_ServiceCloudViewShare.Disconnect();
            }
            SrcClip_ServiceDisconnect();
        }

        /// <summary>
        /// Delegates to the archive; the returned code is that of the ClipsInitRequest command.
        /// </summary>
        internal int i_ClipsInitRequest()
        {
            return SrcClip_ClipsInitRequest();
        }

        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            // The base class receives the same Diagnostics object first, so both levels log
            // through one instance.
            base.v_SrcBase_Diagnostics(_Diagnostics);
            m_Diag = _Diagnostics;
        }

        private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            // The delegate is copied to a local before the null check, so a subscriber removed on
            // another thread cannot empty it between check and call. Nothing is forwarded once
            // shutdown has begun.
            ConnectionStatusEventHandler handler = OnShareConnectionStatusHandler;
            if (handler != null && !SrcConn_Shutdown)
            {
                handler(Sender, _Event);
            }
        }
    }
}
