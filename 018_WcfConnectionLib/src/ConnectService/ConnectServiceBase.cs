/*
 * Keeps one WCF client connection to a service host alive through a background thread that derived
 * classes supply transport-specific connect and test methods to. Connect, Disconnect, Dispose,
 * IPAddressUpdate and network-availability changes only set ManualResetEvents in
 * m_TestConnectionWO, and the thread picks one with WaitHandle.WaitAny, then connects, tests or
 * tears down. Each status change goes through m_ConnectionUpdate under m_ProxyLock, which re-arms
 * the thread's poll interval (2 s while connected, 10 s while retrying) or stops it, and can raise
 * ConnectionStatus on a new thread. When enabled, a COM diagnostics object is created first in
 * each constructor, gets the connection status as a property and is refreshed by a one-second
 * timer.
 */
using System;
using System.Linq;
using System.Threading;
using _calnoTo;
using BraviVik;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net;
using System.ServiceModel;
using System.Diagnostics;
using System.Timers;
using WcfConnectionLib.ConnectService;

namespace WcfConnectionLib.ConnectService
{
    /// <summary>
    /// Base for a client that owns one proxy (m_ProxyBase). Derived classes implement the NetTcp,
    /// Http and test calls and may override the named-pipe connect and the diagnostics hooks. The
    /// constructors start the test thread, so Dispose must be called to stop it.
    /// </summary>
    public abstract class ConnectServiceBase : IDisposable
    {
        #region Events
        /// <summary>
        /// Handlers are added and removed under MethodImplOptions.Synchronized, so concurrent
        /// subscriptions don't race on the private ConnectionStatus delegate. They are invoked on a
        /// thread created by m_ConnectionUpdate, never on the caller's thread.
        /// </summary>
        public event ConnectionStatusEventHandler OnConnectionStatusHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ConnectionStatus += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ConnectionStatus -= value;
            }
        }
        #endregion

        #region Win32 API
        /// <summary>
        /// Used only by m_DiagCreateSvcs to get the diagnostics class factory by CLSID. The HRESULT
        /// it returns is ignored, and a zero pointer is treated as failure.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject([In]ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, [In]ref Guid riid, out IntPtr ppv);
        #endregion

        #region Variables
        /// <summary>
        /// Used for the WCF ping and shown in m_DiagName. The named-pipe constructor sets it to
        /// "LocalComputer".
        /// </summary>
        protected string m_ComputerName = "";
        /// <summary>
        /// Ports and service names are read by WcfNetTcpPing and, presumably, by the derived
        /// v_Connect* methods. -1 and "" are what they hold until set.
        /// </summary>
        protected int m_NetTcpPort = -1;
        protected int m_HttpPort = -1;
        protected string m_ServiceNameNetTcp = "";
        protected string m_ServiceNameWsHttp = "";
        protected string m_ServiceNameNamedPipes = "";
        /// <summary>
        /// Auto means m_AutoConnection chooses. Once it connects, it overwrites this with NetTcp or
        /// Http, so later reconnects reuse that transport.
        /// </summary>
        protected WcfConnection.enumWcfConnectionType m_WcfConnectionType = WcfConnection.enumWcfConnectionType.Auto;
        /// <summary>
        /// Written only by m_ConnectionUpdate under m_ProxyLock. Other readers such as the test
        /// thread and the WcfConnectionStatus property read it without the lock.
        /// </summary>
        protected WcfConnection.enumWcfConnectionStatus m_WcfConnectionStatus = WcfConnection.enumWcfConnectionStatus.NotConnected;
        #endregion

        #region Constructors
        /// <summary>
        /// Local named-pipe setup: no address or ports, a 5 second send timeout, and the
        /// diagnostics name "LocalComputer". Diagnostics are created before m_DiagName is set, so
        /// any error traced from m_DiagCreateSvcs has an empty name prefix.
        /// </summary>
        public ConnectServiceBase(bool _DiagEnable, double _DiagParentId, string _DiagName)
        {
            m_DiagnosticsEnabled = _DiagEnable;
            m_DiagCreateSvcs(_DiagName, _DiagParentId);
            m_ComputerName = "LocalComputer";
            m_WcfConnectionType = WcfConnection.enumWcfConnectionType.NamedPipes;
            m_WcfSendTimeout = 5;
            m_DiagName = string.Format("{0}", m_ComputerName);
            m_ProxyLock = new object();
            m_WcfConnectionStatusLock = new object();
            m_TestConnectionThreadCreate();
        }
        public ConnectServiceBase(
            string _ComputerName,
            IPAddress _IPAddress,
            int _NetTcpPort,
            int _HttpPort, 
            WcfConnection.enumWcfConnectionType _WcfConnectionType,
            int _SendTimeout,
            bool _DiagEnable,
            double _DiagParentId,
            string _DiagName)
        {
            m_DiagnosticsEnabled = _DiagEnable;
            m_DiagCreateSvcs(_DiagName, _DiagParentId);
            m_ComputerName = _ComputerName;
            m_IPAddress = _IPAddress;
            m_NetTcpPort = _NetTcpPort;
            m_HttpPort = _HttpPort;
            m_WcfConnectionType = _WcfConnectionType;
            m_WcfSendTimeout = _SendTimeout;
            m_DiagName = string.Format("{0}({1})", m_ComputerName, m_IPAddress != null ? m_IPAddress.ToString() : "?");
            m_ProxyLock = new object();
            m_WcfConnectionStatusLock = new object();
            m_TestConnectionThreadCreate();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Teardown order matters: Disconnect needs the test thread alive to run, then Exit ends
        /// the thread, and diagnostics are released last so the steps before can still log. Errors
        /// are only traced.
        /// </summary>
        public virtual void Dispose()
        {
            string msg;

            try
            {
                // Any status other than NotConnected (Connected or UnableToConnect) goes through
                // Disconnect. That waits up to 15 s for the thread to close the proxy.
                if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.NotConnected)
                {
                    Disconnect();
                }

                if (m_TestConnectionThread != null && m_TestConnectionThread.IsAlive == true)
                {
                    // Exit has the lowest index, so WaitAny picks it even when other events are
                    // still set. The 15 s Join bounds the wait if the thread is busy inside a
                    // connect attempt.
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Exit].Set();
                    m_TestConnectionThread.Join(TimeSpan.FromSeconds(15));
                    m_TestConnectionThread = null;
                }
                m_DiagRelease();
            }
            catch (Exception e)
            {
                msg = string.Format("ConnectServiceBase::Dispose() catch (Exception e)\n{0}", e.ToString());
                Trace.WriteLine(msg);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// When false, losing or failing a connection makes m_ConnectionUpdate set Stop, which
        /// parks the test thread until Connect or an Immediate signal. When true, the thread keeps
        /// retrying every 10 s and also reacts to network-availability changes.
        /// </summary>
        public bool KeepConnectionAlive
        {
            get
            {
                return m_KeepConnectionAlive;
            }
            set
            {
                m_KeepConnectionAlive = value;
            }
        }

        public string ComputerName
        {
            get
            {
                return m_ComputerName;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                return m_IPAddress;
            }
        }

        public int NetTcpPort
        {
            get
            {
                return m_NetTcpPort;
            }
        }

        public int HttpPort
        {
            get
            {
                return m_HttpPort;
            }
        }

        public WcfConnection.enumWcfConnectionType WcfConnectionType
        {
            get
            {
                return m_WcfConnectionType;
            }
        }

        public WcfConnection.enumWcfConnectionStatus WcfConnectionStatus
        {
            get
            {
                return m_WcfConnectionStatus;
            }
        }

        /// <summary>
        /// Must be true for m_ConnectionUpdate to raise the ConnectionStatus event at all.
        /// </summary>
        public bool SendConnectionStatus
        {
            get 
            { 
                return m_SendConnectionStatus; 
            }
            set 
            { 
                m_SendConnectionStatus = value; 
            }
        }

        public string DiagName
        {
            get
            {
                return m_DiagName;
            }
            set
            {
                m_DiagName += value;
            }
        }

        /// <summary>
        /// Seconds, as given to the constructor (5 for the named-pipe one). Only stored here, for
        /// derived classes to use.
        /// </summary>
        public int WcfSendTimeout
        {
            get
            {
                return m_WcfSendTimeout;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Entry point of the thread started by m_ConnectionUpdate. _Param must be an
        /// EventArgsConnectionStatus, or the cast throws on that thread.
        /// </summary>
        protected void e_DeviceConnectionStatus(object _Param)
        {
            if (ConnectionStatus != null)
            {
                ConnectionStatus(this, (EventArgsConnectionStatus)_Param);
            }
        }
        /// <summary>
        /// Registered only for non-named-pipe connections. Repeated notifications with the same
        /// availability are ignored.
        /// </summary>
        protected void m_OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs _Event)
        {
            try
            {
                if (m_IsNetworkAvailable != _Event.IsAvailable)
                {
                    m_IsNetworkAvailable = _Event.IsAvailable;

                    // Only with keep-alive on does a change wake the thread at once. That is also
                    // true when the network goes down: the Immediate pass then sees it unavailable
                    // and reports UnableToConnect.
                    if (m_KeepConnectionAlive == true)
                    {
                        if (m_TestConnectionThread != null && m_TestConnectionThread.IsAlive == true)
                        {
                            string msg = string.Format("m_OnNetworkAvailabilityChanged() called", m_DiagName);
                            m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, msg, true);
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate].Set();
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Runs on a timer thread every 1000 ms. It bumps the "Diag Ctr" property so the
        /// diagnostics side can see this object is alive, then lets derived classes refresh their
        /// own properties.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            string msg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty((int)DP_Base.DP_CTR, m_DiagCtr++);
                    v_DiagPropsUpdate();
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("m_OnDiagTimerElapsed() EXCEPTION = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, msg, true);
            }
        }
        #endregion

        #region Connection thread
        /// <summary>
        /// Synchronous connect. It hands the attempt to the test thread and blocks up to 15 s for
        /// m_Connect to set m_ConnectEvent. If the thread isn't running, it just returns the
        /// current status without trying.
        /// </summary>
        public WcfConnection.enumWcfConnectionStatus Connect()
        {
            string msg;
            WcfConnection.enumWcfConnectionStatus retStatus = WcfConnection.enumWcfConnectionStatus.NotConnected;
            // Must exceed m_Connect's worst case: a 3 s attempt plus the 6 s watch on a stuck
            // Open.
            TimeSpan connectionTO = TimeSpan.FromMilliseconds(15000);

            try
            {
                // Reads the status under the same lock m_Connect holds, so a caller arriving
                // mid-attempt waits for that attempt's outcome.
                Monitor.Enter(m_ProxyLock);
                retStatus = m_WcfConnectionStatus;
                Monitor.Exit(m_ProxyLock);

                if (retStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    // Signal thread to connect
                    if (m_TestConnectionThread != null && m_TestConnectionThread.IsAlive == true)
                    {
                        // The event is reset first so a Set left over from an earlier m_Connect
                        // can't release this wait early.
                        m_ConnectEvent.Reset();
                        m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate].Set();

                        // block until connection made or timeout
                        if (!m_ConnectEvent.WaitOne(connectionTO))
                        {
                            // On timeout the status is forced to UnableToConnect. With keep-alive
                            // off, this also parks the test thread.
                            m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
                        }
                    }
                }
                else
                {
                    return retStatus;
                }
            }
            catch (Exception e)
            {
                msg = string.Format("Connect() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, msg, true);
            }
            finally
            {
                msg = string.Format("Connect() WcfConnectionStatus = {0}", m_WcfConnectionStatus.ToString());
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, msg, false);
            }

            // Returns whatever the thread left in place, which may differ from retStatus read at
            // the start.
            return m_WcfConnectionStatus;
        }
        /// <summary>
        /// Returns true only if the test thread handled the Disconnect event within 15 s. False
        /// when the thread isn't running or is busy too long.
        /// </summary>
        public bool Disconnect()
        {
            string msg;
            TimeSpan eventTimeout = TimeSpan.FromMilliseconds(15000);
            bool bRet = false;

            try
            {
                if (m_TestConnectionThread != null && m_TestConnectionThread.IsAlive == true)
                {
                    // Signal TestConnection thread to Disconnect
                    m_DisconnectEvent.Reset();
                    // The thread answers by setting NotConnected (which closes the proxy) and then
                    // m_DisconnectEvent. It stays idle until another event arrives.
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Disconnect].Set();

                    // Wait for notification of thread disconnect
                    if (m_DisconnectEvent.WaitOne(eventTimeout) == true)
                    {
                        bRet = true;
                   }
                }
                    
            }
            catch (Exception e)
            {
                msg = string.Format("Disonnect() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, msg, true);
            }
            finally
            {
                msg = string.Format("Disonnect() bRet = {0}, WcfConnectionStatus = {1}",
                    bRet.ToString(), 
                    m_WcfConnectionStatus.ToString());
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, msg, false);
            }
            return bRet;
        }
        /// <summary>
        /// Needs m_IPAddress to be non-null (set by the address constructor). Otherwise the lock
        /// throws, the error is logged and the address isn't stored. The new address is only used
        /// by the next ping or connect.
        /// </summary>
        public virtual void IPAddressUpdate(IPAddress _IPAddress, bool _TestImmediately)
        {
            string msg;

            try
            {
                // Locking on the current address object means a caller replacing it takes a lock
                // on the old instance.
                lock (m_IPAddress)
                {
                    if (m_IPAddress.Equals(_IPAddress) == false)
                    {
                        m_IPAddress = _IPAddress;
                    }
                }

                // Without an immediate test, the new address is first tried at the next poll
                // timeout, if the thread is polling at all.
                if (_TestImmediately == true)
                {
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate].Set();
                }
            }
            catch (Exception e)
            {
                msg = string.Format("IPAddressUpdate() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, msg, true);
            }
        }
        /// <summary>
        /// Test-thread loop. The wait timeout serves as the poll timer: infinite when idle, 2000 ms
        /// when connected, 10000 ms when retrying. A timeout is handled the same as an Immediate
        /// signal. Each event is a ManualResetEvent, so every branch resets its own event, or
        /// WaitAny would return it again at once.
        /// </summary>
        private void t_TestConnection()
        {
            int eventIndex = 0;
            // Starts idle: no connect is tried until Connect, IPAddressUpdate or a network change
            // signals Immediate.
            TimeSpan waitTO = Timeout.InfiniteTimeSpan;
            NetworkStateSingleton networkState = NetworkStateSingleton.Instance;
            // Seeds availability once, so m_OnNetworkAvailabilityChanged only has to track later
            // changes.
            m_IsNetworkAvailable = networkState.IsNetworkAvailable;

            while (true)
            {
                // WaitAny returns the lowest signalled index, so Exit wins over Stop, and Stop
                // over the rest. WaitHandle.WaitTimeout is returned when the interval passes with
                // nothing set.
                eventIndex = WaitHandle.WaitAny(m_TestConnectionWO, waitTO);

                // Set by m_ConnectionUpdate when keep-alive is off and the connection is lost.
                // Polling stops until the next Immediate.
                if (eventIndex == (int)enumThreadTestConnectionEvents.Stop)
                {
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Stop].Reset();
                    waitTO = Timeout.InfiniteTimeSpan;
                }

                // The status change runs on this thread, so the proxy is closed here before
                // Disconnect's waiter is released.
                if (eventIndex == (int)enumThreadTestConnectionEvents.Disconnect)
                {
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Disconnect].Reset();
                    m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.NotConnected);
                    waitTO = Timeout.InfiniteTimeSpan;
                    m_DisconnectEvent.Set();
                }
                else if (eventIndex == (int)enumThreadTestConnectionEvents.Connected)
                {
                    // Set by m_ConnectionUpdate after a successful connect. Each later 2000 ms
                    // timeout runs v_TestConnection.
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Connected].Reset();
                    waitTO = TimeSpan.FromMilliseconds(2000);
                }
                else if (eventIndex == (int)enumThreadTestConnectionEvents.NotConnected)
                {
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.NotConnected].Reset();
                    // Set on loss with keep-alive on. Each later 10000 ms timeout makes a new
                    // m_Connect attempt.
                    waitTO = TimeSpan.FromMilliseconds(10000);
                }
                else if (eventIndex == (int)enumThreadTestConnectionEvents.Immediate || eventIndex == WaitHandle.WaitTimeout)
                {
                    // Covers both an explicit Immediate and a poll timeout.
                    m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate].Reset();

                    // Named pipes don't depend on the network, so they are tried even when
                    // m_IsNetworkAvailable is false.
                    if (m_WcfConnectionType == WcfConnection.enumWcfConnectionType.NamedPipes || m_IsNetworkAvailable == true)
                    {
                        if (m_WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                        {
                            // TryEnter skips this poll if a caller holds the proxy lock, rather
                            // than blocking the thread. The int returned by v_TestConnection is
                            // not used. Any status change has to come through m_ConnectionUpdate.
                            if (Monitor.TryEnter(m_ProxyLock))
                            {
                                v_TestConnection();
                                Monitor.Exit(m_ProxyLock);
                            }
                        }
                        else
                        {
                            // Attempts a connect and always sets m_ConnectEvent, which releases a
                            // waiting Connect call.
                            m_Connect();
                        }
                    }
                    else
                    {
                        // No network for NetTcp, Http or Auto. The status is reported without an
                        // attempt. Because m_Connect isn't called, a pending Connect waits out its
                        // 15 s.
                        m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
                    }
                }
                else if (eventIndex == (int)enumThreadTestConnectionEvents.Exit)
                {
                    // Leaves the loop for good. The thread can't be restarted, because
                    // m_TestConnectionThreadCreate only runs when no thread exists.
                    break;
                }
            }
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Each connect method is called from m_Connect or m_AutoConnection with m_ProxyLock held
        /// and a 3 s timeout. The status it returns is passed to m_ConnectionUpdate.
        /// </summary>
        abstract protected WcfConnection.enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO);
        /// <summary>
        /// Default for classes without a named-pipe endpoint: the named-pipe connection type never
        /// connects.
        /// </summary>
        virtual protected WcfConnection.enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
        {
            return WcfConnection.enumWcfConnectionStatus.UnableToConnect;
        }
        abstract protected WcfConnection.enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO);
        /// <summary>
        /// Called every 2000 ms while connected, with m_ProxyLock held.
        /// </summary>
        abstract protected int v_TestConnection(); 
        /// <summary>
        /// Hook run inside m_ConnectionUpdate, under m_ProxyLock, right after the status becomes
        /// Connected and before the poll is re-armed.
        /// </summary>
        virtual protected void v_Connected()
        {
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Builds the events before starting the thread, since t_TestConnection waits on them at
        /// once. The null check makes a second call do nothing.
        /// </summary>
        protected void m_TestConnectionThreadCreate()
        {
            if (m_TestConnectionThread == null)
            {
                m_ConnectEvent = new AutoResetEvent(false);
                m_DisconnectEvent = new AutoResetEvent(false);
                // One event per enumThreadTestConnectionEvents value below NumEvents, indexed by
                // that value. All start unsignalled.
                m_TestConnectionWO = new ManualResetEvent[(int)enumThreadTestConnectionEvents.NumEvents];
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Exit] = new ManualResetEvent(false);
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Stop] = new ManualResetEvent(false);
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate] = new ManualResetEvent(false);
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Connected] = new ManualResetEvent(false);
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.NotConnected] = new ManualResetEvent(false);
                m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Disconnect] = new ManualResetEvent(false);

                // Runs above normal priority so poll timeouts and Exit are handled promptly.
                m_TestConnectionThread = new Thread(new ThreadStart(t_TestConnection));
                m_TestConnectionThread.Priority = ThreadPriority.AboveNormal;
                m_TestConnectionThread.Start();

                // Availability changes only matter to transports that use the network. Named pipes
                // never subscribe.
                if (m_WcfConnectionType != WcfConnection.enumWcfConnectionType.NamedPipes)
                {
                    // Subscribe to network connectivity events
                    NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(m_OnNetworkAvailabilityChanged);
                }
            }
        }
        /// <summary>
        /// Temporary WCF connection attempt
        /// </summary>
        protected WcfConnection.enumWcfConnectionStatus m_AutoConnection(TimeSpan _ConnectionTO)
        {
            // Probes NetTcp first with a ping, then falls back to Http while the type is still
            // Auto. On success the type is fixed, so m_Connect reuses that transport. An exception
            // returns the last status obtained, or UnableToConnect.
            WcfConnection.enumWcfConnectionStatus wcfStatus = WcfConnection.enumWcfConnectionStatus.UnableToConnect;

            try
            {
                // WCF netTcp
                WcfNetTcpPing wcfPing = new WcfNetTcpPing(m_ComputerName, m_IPAddress, m_ServiceNameNetTcp, m_NetTcpPort, _ConnectionTO);
                // The ping keeps the full NetTcp connect from running against a host that doesn't
                // answer.
                if (wcfPing.Ping() == true)
                {
                    wcfStatus = v_ConnectNetTcp(_ConnectionTO);
                    if (wcfStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        // Once set to NetTcp, the Http check below is skipped.
                        m_WcfConnectionType = WcfConnection.enumWcfConnectionType.NetTcp;
                    }
                }

                // WCF http
                if (m_WcfConnectionType == WcfConnection.enumWcfConnectionType.Auto)
                {
                    // Reached when the ping failed or the NetTcp connect failed. If both
                    // transports fail, the Http status is returned.
                    wcfStatus = v_ConnectHttp(_ConnectionTO);
                    if (wcfStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        m_WcfConnectionType = WcfConnection.enumWcfConnectionType.Http;
                    }
                }
            }
            catch (Exception)
            {
            }

            return wcfStatus;
        }
        /// <summary>
        /// One connect attempt on the test thread, holding m_ProxyLock for its whole length so
        /// callers and the poll can't touch the proxy meanwhile. It picks the method by
        /// m_WcfConnectionType. Monitor locks are re-entrant, so the nested m_ConnectionUpdate can
        /// take the same lock.
        /// </summary>
        protected WcfConnection.enumWcfConnectionStatus m_Connect()
        {
            WcfConnection.enumWcfConnectionStatus wcfStatus = WcfConnection.enumWcfConnectionStatus.UnableToConnect;
            // Kept short so one attempt plus the 6 s watch fits well inside Connect's 15 s wait.
            TimeSpan ConnectionTO = TimeSpan.FromMilliseconds(3000);
            // On Mono an Open that never returns is aborted after 6 to 12 seconds, within Connect's wait.
            IDisposable openWatch = MicrosoftWorkAround.MonoWcfWorkaround.AbortStuckOpen(() => m_ProxyBase, ConnectionTO + ConnectionTO);

            try
            {
                Monitor.Enter(m_ProxyLock);

                // When already connected, nothing is tried and UnableToConnect is returned.
                // Connect's waiter is still released below.
                if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                {
                    // WCF netTcp
                    if (m_WcfConnectionType == WcfConnection.enumWcfConnectionType.NetTcp)
                    {
                        WcfNetTcpPing wcfPing = new WcfNetTcpPing(m_ComputerName, m_IPAddress, m_ServiceNameNetTcp, m_NetTcpPort, ConnectionTO);
                        if (wcfPing.Ping() == true)
                        {
                            wcfStatus = v_ConnectNetTcp(ConnectionTO);
                        }
                    }
                    // WCF http
                    else if (m_WcfConnectionType == WcfConnection.enumWcfConnectionType.Http)
                    {
                        wcfStatus = v_ConnectHttp(ConnectionTO);
                    }
                    // Named pipes
                    else if (m_WcfConnectionType == WcfConnection.enumWcfConnectionType.NamedPipes)
                    {
                        wcfStatus = v_ConnectNamedPipes(ConnectionTO);
                    }
                    else
                    {
                        wcfStatus = m_AutoConnection(ConnectionTO);
                    }

                    // Reports every attempt's result. That sets the next poll interval or stops
                    // the thread.
                    m_ConnectionUpdate(wcfStatus);
                }

                // Set even when the attempt failed, so Connect returns at once with the new status
                // instead of timing out.
                m_ConnectEvent.Set();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The watch is disposed before the lock is released, so it can't act on a later
                // attempt's proxy.
                openWatch?.Dispose();
                Monitor.Exit(m_ProxyLock);
            }

            return wcfStatus;
        }
        /// <summary>
        /// Sole writer of m_WcfConnectionStatus. Repeating the current status does nothing, so
        /// events and diagnostics fire only on real changes. On leaving Connected, the proxy is
        /// closed if open, and the thread is either stopped or switched to the retry interval.
        /// </summary>
        protected void m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus _WcfConnectionStatus)
        {
            try
            {
                Monitor.Enter(m_ProxyLock);

                if (m_WcfConnectionStatus != _WcfConnectionStatus)
                {
                    m_WcfConnectionStatus = _WcfConnectionStatus;
                    m_DiagSetProperty((int)DP_Base.DP_CONNECTION_STATUS, m_WcfConnectionStatus.ToString());
                    string msg = string.Format("m_ConnectionUpdate() WcfConnectionStatus = {0}", m_WcfConnectionStatus.ToString());
                    m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, msg, true);

                    // v_Connected runs before the Connected event is set, so derived setup
                    // finishes before the first 2000 ms test.
                    if (m_WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        v_Connected();
                        m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Connected].Set();
                    }
                    else
                    {
                        try
                        {
                            // Only an opened proxy is closed. Errors here, including a null
                            // m_ProxyBase, are swallowed so the state change still completes.
                            if (m_ProxyBase.State == CommunicationState.Opened)
                            {
                                MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyBase);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Clearing Immediate, Connected and NotConnected first means the thread's
                        // next WaitAny returns Stop, not a stale request. Stop then leaves it
                        // waiting indefinitely.
                        if (m_KeepConnectionAlive == false)
                        {
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Immediate].Reset();
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Connected].Reset();
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.NotConnected].Reset();
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.Stop].Set();
                        }
                        else
                        {
                            // The thread switches to 10000 ms retries on its next wait.
                            m_TestConnectionWO[(int)enumThreadTestConnectionEvents.NotConnected].Set();
                        }
                    }


                    // A new thread per change keeps subscriber code from running under
                    // m_ProxyLock. It also means two quick changes can be delivered out of order.
                    if (m_SendConnectionStatus == true)
                    {
                        Thread sendConnectionStatus = new Thread(new ParameterizedThreadStart(e_DeviceConnectionStatus));
                        sendConnectionStatus.Start(new EventArgsConnectionStatus(
                            m_WcfConnectionStatus,
                            m_WcfConnectionType,
                            m_DiagName));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
        }
        /// <summary>
        /// Called once from m_DiagCreateProperties, after the two base properties are added.
        /// </summary>
        virtual protected void v_DiagPropsCreate()
        {
        }
        /// <summary>
        /// Called every second from the diagnostics timer, while m_DiagObject exists.
        /// </summary>
        virtual protected void v_DiagPropsUpdate()
        {
        }
        /// <summary>
        /// Creates the diagnostics object only when diagnostics are enabled. It returns Success
        /// only when the object exists and its properties and timer are set up. Any other path
        /// returns Failure and leaves m_DiagObject null, which makes every other diagnostics call a
        /// no-op.
        /// </summary>
        protected ReturnCodes.enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            string sMsg;
            ReturnCodes.enumRetCodes eRetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                if (m_DiagnosticsEnabled == true)
                {
                    // Instantiate Diagnostics server
                    Guid clsid = typeof(DiagCollectionClass).GUID;
                    Guid iid = typeof(DiagCollectionFactory).GUID;
                    Guid IID_VelviVoDiagObject = typeof(DiagCollectionFactoryClass).GUID;
                    IntPtr obj_ptr;

                    // Class context 4 is passed as given. Failure shows up only as obj_ptr staying
                    // zero.
                    CoGetClassObject(ref clsid, 4, IntPtr.Zero, ref iid, out obj_ptr);
                    if (obj_ptr != IntPtr.Zero)
                    {
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(obj_ptr);
                        // GetObjectForIUnknown holds its own reference, so the raw pointer from
                        // CoGetClassObject is released here.
                        Marshal.Release(obj_ptr);
                        if (m_DiagFactory != null)
                        {
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, (short)DiagnosticCollection.enumVelviVoDiagSeverityLevel.VIDXDIAG_SEVERITY_LUDICROUS, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                // Started only after the properties exist, because the first tick
                                // writes DP_CTR.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                eRetCode = ReturnCodes.enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                sMsg = string.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, sMsg, true);
            }

            return eRetCode;
        }
        /// <summary>
        /// Stops the timer before releasing, so a tick can't use the object mid-release. Both COM
        /// references are then dropped and the fields cleared, so a second call does nothing.
        /// </summary>
        protected void m_DiagRelease()
        {
            string sMsg;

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
            catch (Exception e)
            {
                sMsg = string.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, sMsg, false);
            }
        }
        /// <summary>
        /// The DP_Base values used later by SetObjectProperty follow this add order: the counter
        /// first, then the connection status. The indexes returned here aren't kept.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            string msg;

            try
            {
                if (m_DiagObject != null)
                {
                    int PropertyIndex;
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Diag Ctr", m_DiagCtr);
                    m_DiagObject.AddObjectProperty(out PropertyIndex, "Connection Status", m_WcfConnectionStatus.ToString());
                    v_DiagPropsCreate();
                }
            }
            catch (Exception e)
            {
                msg = string.Format("m_DiagCreateProperties() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, msg, false);
            }
        }
        /// <summary>
        /// Silently ignored when diagnostics are off. Errors are logged without tracing.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            string sMsg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception e)
            {
                sMsg = string.Format("m_DiagSetProperty() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, sMsg, false);
            }
        }
        protected void m_DiagSendMsg(Diagnostics.enumDiagMsgType _MsgType, string _Msg, bool _bTrace = true)
        {
            string sMsg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0.0, (int)_MsgType, _Msg);
                }

                if (_bTrace == true)
                {
                    sMsg = string.Format("{0}::{1}", m_DiagName, _Msg);
                    Trace.WriteLine(sMsg);
                }
            }
            catch (Exception e)
            {
                sMsg = string.Format("m_DiagSendMsg() catch (Exception) = {0}", e.Message);
                Trace.WriteLine(sMsg);
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Each value is the index of its event in m_TestConnectionWO. The order also sets WaitAny
        /// priority, since the lowest signalled index wins. NumEvents is the array length and has
        /// no event.
        /// </summary>
        private enum enumThreadTestConnectionEvents
        {
            Exit = 0,
            Stop = 1,
            Immediate = 2,
            Connected = 3,
            NotConnected = 4,
            Disconnect = 5,
            NumEvents = 6
        };
        /// <summary>
        /// Backing delegate for OnConnectionStatusHandler, invoked by e_DeviceConnectionStatus.
        /// </summary>
        private ConnectionStatusEventHandler ConnectionStatus;
        /// <summary>
        /// Set by derived classes. m_ConnectionUpdate closes it on any non-Connected status, and
        /// the Mono watch in m_Connect reads it.
        /// </summary>
        protected ICommunicationObject m_ProxyBase;
        /// <summary>
        /// Guards connection attempts, status changes and the periodic test. Connect also takes it
        /// briefly to read the status.
        /// </summary>
        protected object m_ProxyLock;
        protected object m_LockPublic;
        private bool m_SendConnectionStatus = false;
        private bool m_KeepConnectionAlive = false;
        protected IPAddress m_IPAddress = null;
        protected object m_WcfConnectionStatusLock;
        protected int m_WcfSendTimeout;
        private Thread m_TestConnectionThread = null;
        /// <summary>
        /// Written by the test thread at start and by the network-change handler afterwards.
        /// </summary>
        protected bool m_IsNetworkAvailable = false;
        /// <summary>
        /// Diagnostics
        /// </summary>
        protected string m_DiagName;
        /// <summary>
        /// Wait objects for the test thread, built once by m_TestConnectionThreadCreate.
        /// </summary>
        private ManualResetEvent[] m_TestConnectionWO;
        /// <summary>
        /// Auto-reset handshakes: m_Connect answers Connect's wait with the first, and the thread
        /// answers Disconnect's wait with the second.
        /// </summary>
        private AutoResetEvent m_ConnectEvent;
        private AutoResetEvent m_DisconnectEvent;
        protected bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Indexes of the base diagnostics properties. NUM_DIAG_PROPS is the count of base entries
        /// ahead of any property a derived class adds.
        /// </summary>
        protected enum DP_Base
        {
            DP_CTR = 0,
            DP_CONNECTION_STATUS,
            NUM_DIAG_PROPS
        }
        protected double m_DiagId = 0.0;
        protected System.Timers.Timer m_DiagTimer;
        protected DiagCollectionFactory m_DiagFactory = null;
        protected VelviVoDiagObject m_DiagObject = null;
        /// <summary>
        /// Incremented once per diagnostics timer tick.
        /// </summary>
        protected int m_DiagCtr = 0;
        #endregion
    }
}
