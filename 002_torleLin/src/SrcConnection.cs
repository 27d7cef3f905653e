using System;
using System.Net;
using _calnoTo;

namespace _torleLin
{
    /// <summary>
    /// Implements the connection behaviors for a source class.
    /// </summary>
    public class SrcConnection : SrcBase, ISrcConnection
    {
        // Diagnostic Properties.
        private enum DiagProps
        {
            COMPUTER_NAME = 0,
            IP_ADDRESS,
            IS_LOCAL_COMPUTER,
            NET_TCP_PORT,
            HTTP_PORT,
            SEND_TIMEOUT,
            WCF_CONNECTION_TYPE_DEFAULT,
            WCF_CONNECTION_TYPE_CURR,
            ACCESS_STATUS,
            CONNECTION_STATUS,
            /// <summary>
            /// NUM sizes m_DiagProps; keep it last, and add a matching AddProperty call for any new
            /// entry or its slot stays 0.
            /// </summary>
            NUM                         // * Exact count of properties.
        }




        // Events.
        public event AccessStatusEventHandler OnAccessStatusHandler;
        public event ConnectionStatusChangedEventHandler OnConnectionStatusChangedHandler;




        object m_LockDisconnect;
        object m_LockAccessStatus;

        // Private fields.
        private string                                  m_ComputerName = "";            // Contains the name of the computer responding to this connection.
        private IPAddress                               m_IPAddress = IPAddress.Parse("0.0.0.0");   // Contains the IP address of the computer responding to this connection.
        /// <summary>
        /// -1 means no port has been set yet.
        /// </summary>
        private int                                     m_HttpPort = -1;                // Contains the network HTTP port identifier.
        private int                                     m_NetTcpPort = -1;              // Contains the network TCP port identifier.
        private WcfConnection.enumWcfConnectionType     m_DefaultWcfConnectionType = WcfConnection.enumWcfConnectionType.NetTcp;// Default connection type to be used.
        private WcfConnection.enumWcfConnectionType     m_CurrentWcfConnectionType = WcfConnection.enumWcfConnectionType.NetTcp;// Current connection type being used.
        private WcfConnection.enumWcfAccessStatus       m_AccessStatus = WcfConnection.enumWcfAccessStatus.Unknown;// Contains the current access status of the connection.
        private WcfConnection.enumWcfConnectionStatus   m_ConnectionStatus = WcfConnection.enumWcfConnectionStatus.NotConnected;// Contains the current connection status.
        /// <summary>
        /// Timeout is in seconds; with the default of 5, a send waits up to five seconds.
        /// </summary>
        private int                                     m_SendTimeout = 5;              // Contains the WCF send timeout in seconds.
        private bool                                    m_bIsLocalComputer;
        private bool                                    m_Shutdown;

        // Diagnostic support.
        private Diagnostics m_Diag;
        private int[]       m_DiagProps;



        /// <summary>
        /// Constructor.
        /// </summary>
        public SrcConnection()
        {
            string stLog;
            try {
                m_LockDisconnect = new object();
                m_LockAccessStatus = new object();
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::SrcConnection() catch (Exception) = {0}", e.Message);
                // m_Diag is not attached until v_SrcBase_Diagnostics runs, so it is null at
                // construction and this report would throw.
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
        }

        /// <summary>
        /// Called to dispose of the object.
        /// </summary>
        public override void Dispose()
        {
            string stLog;
            try {
                base.Dispose();
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::Dispose() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
            return;
        }




        /// <summary>
        /// Called when the access state of the local SrcConnection has been changed.
        /// </summary>
        /// <param name="_Param"></param>
        internal void e_SrcConn_AccessStatus(object _Param)
        {
            try {
                if (OnAccessStatusHandler != null) {
                    // _Param must be an EventArgsAccessStatus; the object signature lets this be
                    // queued as a callback, and a failed cast or a handler exception is swallowed.
                    OnAccessStatusHandler(this, (EventArgsAccessStatus)_Param);
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Called when the connection state of the local SrcConnection has been changed.
        /// </summary>
        /// <param name="_Param"></param>
        internal void e_SrcConn_ConnectionStatusChanged(object _Param)
        {
            try {
                if (OnConnectionStatusChangedHandler != null) {
                    // _Param must be an EventArgsConnectionStatusChanged; a failed cast or an
                    // exception thrown by any subscriber is swallowed here.
                    OnConnectionStatusChangedHandler(this, (EventArgsConnectionStatusChanged)_Param);
                }
            }
            catch (Exception) {
            }
        }








        /// <summary>
        /// Gets the computer name of the connection.
        /// </summary>
        public string ComputerName
        {
            get { return m_ComputerName; }
            protected set
            {
                m_ComputerName = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.COMPUTER_NAME], m_ComputerName);
            }
        }


        /// <summary>
        /// Gets the IP address of the connection.
        /// </summary>
        public IPAddress IPAddress
        {
            get { return m_IPAddress; }
            protected set
            {
                m_IPAddress = value;
                // A null address is stored but not shown, so the diagnostics row keeps the
                // previous address.
                if (m_IPAddress != null) {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.IP_ADDRESS], IPAddress.ToString());
                }
            }
        }


        /// <summary>
        /// Gets the HTTP port of the connection.
        /// </summary>
        public int HttpPort
        {
            get { return m_HttpPort; }
            protected set
            {
                m_HttpPort = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.HTTP_PORT], m_HttpPort);
            }
        }


        /// <summary>
        /// Gets the .NET TCP port of the connection.
        /// </summary>
        public int NetTcpPort
        {
            get { return m_NetTcpPort; }
            protected set
            {
                m_NetTcpPort = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.NET_TCP_PORT], m_NetTcpPort);
            }
        }


        /// <summary>
        /// Gets default WCF connection type of the connection.
        /// </summary>
        public WcfConnection.enumWcfConnectionType DefaultWcfConnectionType
        {
            get { return m_DefaultWcfConnectionType; }
            protected set
            {
                m_DefaultWcfConnectionType = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.WCF_CONNECTION_TYPE_DEFAULT], m_DefaultWcfConnectionType.ToString());
            }
        }


        /// <summary>
        /// Gets the current type of connection being used by the connection.
        /// </summary>
        public WcfConnection.enumWcfConnectionType CurrentWcfConnectionType
        {
            get { return m_CurrentWcfConnectionType; }
            protected set
            {
                m_CurrentWcfConnectionType = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.WCF_CONNECTION_TYPE_CURR], m_CurrentWcfConnectionType.ToString());
            }
        }


        /// <summary>
        /// Gets the access status for this connection.
        /// </summary>
        public WcfConnection.enumWcfAccessStatus AccessStatus
        {
            get
            {
                WcfConnection.enumWcfAccessStatus returnValue;
                // The same lock guards the status update methods, so readers never see a status
                // mid-change.
                lock (LockPublicFunction) {
                    returnValue = m_AccessStatus;
                }
                return returnValue;
            }
        }


        /// <summary>
        /// Gets the connection status for this connection.
        /// </summary>
        public WcfConnection.enumWcfConnectionStatus ConnectionStatus
        {
            get
            {
                WcfConnection.enumWcfConnectionStatus returnValue;
                lock (LockPublicFunction) {
                    returnValue = m_ConnectionStatus;
                }
                return returnValue;
            }
        }


        /// <summary>
        /// Gets a flag which indicates if the connection can be accessed by us.
        /// </summary>
        public virtual bool IsAccessible
        {
            get
            {
                bool returnValue;
                lock (LockPublicFunction) {
                    returnValue = (m_AccessStatus == WcfConnection.enumWcfAccessStatus.Accessible ? true : false);
                }
                return returnValue;
            }
        }


        /// <summary>
        /// Gets a flag which indicates if the connection can be established by us in its current state.
        /// </summary>
        public bool IsConnectionAllowed
        {
            get
            {
                bool returnValue;
                lock (LockPublicFunction) {
                    // Every status except CONNECT_FAILED_WCF_CHANNEL_FAULT permits a connection
                    // attempt, including DISCONNECTED and UNKNOWN-like states.
                    returnValue = (m_ConnectionStatus == WcfConnection.enumWcfConnectionStatus.NotAllowed ? false : true);
                }
                return returnValue;
            }
        }


        /// <summary>
        /// Gets a flag which indicates if the connection has been established by us.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool returnValue;
                lock (LockPublicFunction) {
                    returnValue = (m_ConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected ? true : false);
                }
                return returnValue;
            }
        }


        /// <summary>
        /// Gets a flag which indicates if the connection is for the local computer.
        /// </summary>
        public bool IsLocalComputer
        {
            get
            {
                bool returnValue;
                lock (LockPublicFunction) {
                    returnValue = m_bIsLocalComputer;
                }
                return returnValue;
            }
            protected set
            {
                // The setter writes without taking LockPublicFunction, while the getter reads
                // under it.
                m_bIsLocalComputer = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.IS_LOCAL_COMPUTER], m_bIsLocalComputer.ToString());
            }
        }


        /// <summary>
        /// Gets/sets the WCF send timeout in seconds.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                int returnValue;
                lock (LockPublicFunction) {
                    returnValue = m_SendTimeout;
                }
                return returnValue;
            }
            protected set
            {
                m_SendTimeout = value;
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.SEND_TIMEOUT], m_SendTimeout);
            }
        }


        /// <summary>
        /// Gets the send timeout without taking LockPublicFunction, for the worker threads that
        /// run while a caller holds it.
        /// </summary>
        protected int SrcConn_SendTimeout
        {
            get { return m_SendTimeout; }
        }


        /// <summary>
        /// Gets if shutdown in progress.
        /// </summary>
        protected bool SrcConn_Shutdown
        {
            get { return m_Shutdown; }
        }


        /// <summary>
        /// Gets the object used to synchronize the Disconnect functions so that only one client at a time (in multiple threads) can run them.
        /// </summary>
        protected object LockDisconnect
        {
            get { return m_LockDisconnect; }
        }


        /// <summary>
        /// Gets the object used to synchronize the AccessStatus functions so that only one client at a time (in multiple threads) can run them.
        /// </summary>
        protected object LockAccessStatus
        {
            get { return m_LockAccessStatus; }
        }




        /// <summary>
        /// Called to open the connection.
        /// </summary>
        /// <returns>True = connection opened, False = connection operation failed.</returns>
        public virtual bool Connect(ref _calnoTo.ReturnCodes.enumRetCodes _RetCode)
        {
            // The base class cannot connect; derived classes override this, and the default always
            // reports FAIL_CONNECT.
            _RetCode = _calnoTo.ReturnCodes.enumRetCodes.Failure;
            return false;
        }


        /// <summary>
        /// Called to close the connection.
        /// </summary>
        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// Called to signal that this method is to clean up before shutdown.
        /// </summary>
        protected virtual void v_SrcConn_Shutdown()
        {
            string stLog;
            try {
                // This flag is only set, never cleared, so a shut-down connection stays shut down.
                m_Shutdown = true;
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::v_SrcConn_Shutdown() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
        }


        /// <summary>
        /// Called to enable or disable the sending of a service status report.
        /// </summary>
        /// <param name="_Enable">True = enable, false = disable.</param>
        protected virtual void v_SrcConn_ServiceSendStatusEnable(bool _Enable)
        {
        }


        /// <summary>
        /// Diagnostics.
        /// </summary>
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string stLog;
            try {
                // The base registers its rows first, so the base ID row and its blank separator
                // appear above these rows.
                base.v_SrcBase_Diagnostics(_Diagnostics);

                // This class keeps its own m_Diag and slot array, separate from the base class's
                // private copies; both point at the same Diagnostics.
                m_Diag = _Diagnostics;
                m_DiagProps = new int[(int)DiagProps.NUM];
                if (m_Diag.Enabled) {
                    m_DiagProps[(int)DiagProps.COMPUTER_NAME] = m_Diag.AddProperty("SrcConn:  Computer Name", m_ComputerName);
                    // m_IPAddress must not be null here, or ToString throws and the remaining rows
                    // are skipped.
                    m_DiagProps[(int)DiagProps.IP_ADDRESS] = m_Diag.AddProperty("SrcConn:  IP Address", m_IPAddress.ToString());
                    m_DiagProps[(int)DiagProps.IS_LOCAL_COMPUTER] = m_Diag.AddProperty("SrcConn:  Is Local Computer", m_bIsLocalComputer.ToString());
                    m_DiagProps[(int)DiagProps.NET_TCP_PORT] = m_Diag.AddProperty("SrcConn:  NetTcp Port", m_NetTcpPort);
                    m_DiagProps[(int)DiagProps.HTTP_PORT] = m_Diag.AddProperty("SrcConn:  Http Port", m_HttpPort);
                    m_DiagProps[(int)DiagProps.SEND_TIMEOUT] = m_Diag.AddProperty("SrcConn:  Send Timeout", m_SendTimeout);
                    m_DiagProps[(int)DiagProps.WCF_CONNECTION_TYPE_DEFAULT] = m_Diag.AddProperty("SrcConn:  WCF Connection Type (Default)", m_DefaultWcfConnectionType.ToString());
                    m_DiagProps[(int)DiagProps.WCF_CONNECTION_TYPE_CURR] = m_Diag.AddProperty("SrcConn:  WCF Connection Type (Current)", m_CurrentWcfConnectionType.ToString());
                    m_DiagProps[(int)DiagProps.ACCESS_STATUS] = m_Diag.AddProperty("SrcConn:  Access Status", m_AccessStatus.ToString());
                    m_DiagProps[(int)DiagProps.CONNECTION_STATUS] = m_Diag.AddProperty("SrcConn:  Connection Status", m_ConnectionStatus.ToString());
                    m_Diag.AddBlankProperty();
                }
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
        }

        /// <summary>
        /// Updates the access status.
        /// </summary>
        /// <param name="_AccessStatus">The new access status.</param>
        /// <returns>True if the access status was changed, false otherwise.</returns>
        protected bool SrcConn_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus _AccessStatus)
        {
            string stLog;
            bool returnValue = false;
            try {
                lock (LockPublicFunction) {
                    // Setting the same value again is a no-op with no log, so callers can use the
                    // return value to decide whether to raise OnAccessStatusHandler.
                    if (m_AccessStatus != _AccessStatus) {
                        m_AccessStatus = _AccessStatus;
                        // Diagnostics calls run while the lock is held, so they must not call back
                        // into a locked member on another thread.
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ACCESS_STATUS], m_AccessStatus.ToString());
                        stLog = String.Format("SrcConnection::SrcConn_AccessStatusUpdate() {0}", _AccessStatus.ToString());
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, stLog);
                        returnValue = true;
                    }
                }
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::SrcConn_AccessStatusUpdate() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
            return returnValue;
        }

        /// <summary>
        /// Updates the connection status.
        /// </summary>
        /// <param name="_ConnectionStatus">The new connection status.</param>
        /// <returns>True if the connection status was changed, false otherwise.</returns>
        protected bool SrcConn_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus _ConnectionStatus)
        {
            string stLog;
            bool returnValue = false;

            try {
                lock (LockPublicFunction) {
                    // Only a real change is logged and reported as true; repeating the current
                    // status returns false.
                    if (m_ConnectionStatus != _ConnectionStatus) {
                        m_ConnectionStatus = _ConnectionStatus;
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CONNECTION_STATUS], m_ConnectionStatus.ToString());
                        stLog = String.Format("SrcConnection::SrcConn_ConnectionStatusUpdate() ConnectionStatus = {0}", m_ConnectionStatus.ToString());
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, stLog);
                        returnValue = true;
                    }
                }
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::SrcConn_ConnectionStatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
            return returnValue;
        }

        /// <summary>
        /// Attempts to parse the input IP address or Source Name.
        /// </summary>
        /// <param name="_SourceName">IPv4 address or Source Name</param>
        /// <param name="_IPAddress">If successful, holds the parsed IP address.</param>
        /// <returns>True = success, false = failure.</returns>
        protected bool SrcConn_IPAddressParse(string _SourceName, ref IPAddress _IPAddress)
        {
            string stLog;
            IPHostEntry IPHostEntry = null;
            bool returnValue = false;
            try {
                if (!IPAddress.TryParse(_SourceName, out _IPAddress)) {
                    // A name is resolved through DNS; an unknown host throws and the method
                    // returns false after logging an alarm.
                    IPHostEntry = Dns.GetHostEntry(_SourceName);
                    if (IPHostEntry != null) {
                        // The first address returned is taken, which may be IPv6 even though the
                        // parameter is documented as IPv4; an empty list throws and yields false.
                        _IPAddress = IPHostEntry.AddressList[0];
                        stLog = String.Format("SrcConnection::ScrConn_IPAddressParse() Source Name = {0}, IP Address = {1}", _SourceName, _IPAddress.ToString());
                        m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, stLog);
                        returnValue = true;
                    }
                }
                else {
                    // On a failed TryParse, _IPAddress is left null, which the caller sees if the
                    // DNS step then fails.
                    returnValue = true;
                }
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection::SrcConn_IPAddressParse() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
            return returnValue;
        }
    }
}
