/*
 * Reads hosting settings from a configuration file, then runs a WCF service host for the shared
 * view on its own background thread. The constructor opens the file through
 * ConnectServiceConfigFile and copies the enable flag, transport flags, ports, connection limit,
 * timeout and share paths into fields and into the CloudViewShareManager singleton. Open starts a
 * worker thread that builds a ServiceHost with one endpoint per allowed transport, opens it,
 * records m_OpenStatus and signals m_HostOpenEvent, which a synchronous caller waits on. Close and
 * Dispose signal the Exit event and join the thread, which closes the host and disposes the
 * manager on the way out.
 */
using System;
using System.Threading;
using System.ServiceModel;
using System.Diagnostics;
using MicrosoftWorkAround;
using WcfConnectionLib;
using _calnoTo;
using ManagedVariant;

namespace WcfServiceClipArchiveLib
{

    public class CreateServiceCloudViewShare
    {

        #region Private Members

        private bool m_CloudViewEnable;
        private bool m_AllowNetTcp;
        private bool m_AllowHttp;
        private bool m_AllowNamedPipes;
        private int m_NetTcpPort;
        private int m_HttpPort;
        private int m_MaxConnections;
        /// <summary>
        /// Derived in the constructor as m_MaxConnections * 1000, e.g. the fallback 20 gives 20000.
        /// Used for the net.tcp MaxConnections and both throttling limits.
        /// </summary>
        private int m_ServiceConnections;
        /// <summary>
        /// Timeout in seconds for the net.tcp and http bindings only; the named pipe binding uses a
        /// fixed 5 seconds.
        /// </summary>
        private int m_WcfTimeout;

        private string m_XmlFilePath;
        private string m_XmlFileName;

        /// <summary>
        /// Created and opened on the worker thread, and closed there too by m_HostServiceClose when
        /// the Exit event fires.
        /// </summary>
        private ServiceHost m_HostService;
        private WcfServiceCloudView.CloudViewShareManager m_CloudViewShareManager;

        private Thread m_HostServiceThread;
        /// <summary>
        /// Indexed by enumThreadHostServiceEvents, so each enum value must equal its slot for
        /// WaitAny's returned index to map back to the right case.
        /// </summary>
        private AutoResetEvent[] m_HostServiceWO;
        /// <summary>
        /// Manual reset, so once set it stays signaled and a later WaitOne returns at once.
        /// </summary>
        private ManualResetEvent m_HostOpenEvent;
        /// <summary>
        /// Written by the worker before it sets m_HostOpenEvent, and read by Open only after
        /// WaitOne, so the synchronous caller sees the final value.
        /// </summary>
        private ReturnCodes.enumRetCodes m_OpenStatus;

        /// <summary>
        /// If both events are signaled at once, WaitAny returns the lowest index, so Exit at 0
        /// takes priority over Start.
        /// </summary>
        internal enum enumThreadHostServiceEvents
        {
            Exit,   // Must be 0;
            Start,  // Must be 1;
            NumEvents
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Any failure is caught and traced, not thrown, so the object is still built with
        /// m_CloudViewEnable false, and Open then returns Failure.
        /// </summary>
        public CreateServiceCloudViewShare(string _XmlFilePath, string _XmlFileName)
        {
            int lCtxError = 0;
            string lMsg;
            Guid lConfigHandle = Guid.Empty;

            try
            {
                ThreadPoolTimeoutWorkaround.DoWorkaround();
                // Raises the thread pool's minimum worker and I/O thread counts to 10, so the pool
                // can create that many threads on demand without its usual ramp-up delay.
                ThreadPool.SetMinThreads(10, 10);

                m_XmlFilePath = _XmlFilePath;
                m_XmlFileName = _XmlFileName;

                string lConfigFile = System.IO.Path.Combine(m_XmlFilePath, m_XmlFileName);

                string lMsgCtx = string.Format("CreateServiceCloudView::CreateServiceCloudView() ConfigFile = {0}", lConfigFile);
                Trace.WriteLine(lMsgCtx);
                // get bool enableCloudView
                WcfConnectionLib.ConnectService.ConnectServiceConfigFile lConfigFileApp = new WcfConnectionLib.ConnectService.ConnectServiceConfigFile();
                // The exception thrown when Connect fails is caught by this constructor's own
                // catch and only traced.
                if (WcfConnection.enumWcfConnectionStatus.Connected == lConfigFileApp.Connect())
                {
                    // A result of 0 means success, and lConfigHandle then identifies the open file
                    // for the GetValue calls.
                    lCtxError = lConfigFileApp.Open(lConfigFile, ref lConfigHandle);
                    if (0 == lCtxError)
                    {
                        // get bool enableCloudView
                        m_CloudViewEnable = (bool)Convert.ToBoolean(lConfigFileApp.GetValue(lConfigHandle, "\\Global", "CloudViewEnable", ref lCtxError));
                        // The network and share settings are read only when the flag reads true
                        // without error; otherwise ports stay 0 and transport flags stay false.
                        if (0 == lCtxError && m_CloudViewEnable)
                        {
                            // if true, read bAllowNetTcp, bAllowHttp, bAllowNamedPipes

                            m_NetTcpPort = (int)lConfigFileApp.GetValue(lConfigHandle, "\\Network", "NetTcpPort", ref lCtxError);
                            m_HttpPort = (int)lConfigFileApp.GetValue(lConfigHandle, "\\Network", "HttpPort", ref lCtxError);

                            m_AllowNetTcp = (bool)Convert.ToBoolean(lConfigFileApp.GetValue(lConfigHandle, "\\Network", "AllowNetTcp", ref lCtxError));
                            m_AllowHttp = (bool)Convert.ToBoolean(lConfigFileApp.GetValue(lConfigHandle, "\\Network", "AllowHttp", ref lCtxError));
                            m_AllowNamedPipes = (bool)Convert.ToBoolean(lConfigFileApp.GetValue(lConfigHandle, "\\Network", "AllowNamedPipes", ref lCtxError));
                            // GetValueEx is passed a fallback Variant here: 20 for MaxConnections,
                            // and 5 for WcfTimeout on the next line.
                            m_MaxConnections = (int)Convert.ToInt32(lConfigFileApp.GetValueEx(lConfigHandle, "\\Network", "MaxConnections", new Variant(20), ref lCtxError));
                            m_WcfTimeout = (int)Convert.ToInt32(lConfigFileApp.GetValueEx(lConfigHandle, "\\Network", "WcfTimeout", new Variant(5), ref lCtxError));
                            m_ServiceConnections = m_MaxConnections * 1000;
                            WcfServiceCloudView.CloudViewShareManager.Instance.Path = (string)lConfigFileApp.GetValue(lConfigHandle, "\\CloudView", "SharePath", ref lCtxError);
                            WcfServiceCloudView.CloudViewShareManager.Instance.MailPickupDirectory = (string)lConfigFileApp.GetValue(lConfigHandle, "\\CloudView", "MailPickupDirectory", ref lCtxError);
                            // CreateDirectory also creates any missing parent folders, and does
                            // nothing if the folder already exists.
                            System.IO.Directory.CreateDirectory(WcfServiceCloudView.CloudViewShareManager.Instance.MailPickupDirectory);

                            lConfigFileApp.Close(lConfigHandle);
                        }
                        lMsg = string.Format("CreateServiceCloudViewShare::CreateServiceCloudViewShare() CloudViewEnable = {0}", m_CloudViewEnable.ToString());
                        Trace.WriteLine(lMsg);
                    }

                    // Runs whether or not the file opened, as long as Connect succeeded and
                    // nothing threw earlier.
                    lConfigFileApp.Disconnect();
                    lConfigFileApp.Dispose();

                }
                else throw new InvalidOperationException("File does not exist");
            }
            catch (Exception lException)
            {
                lMsg = string.Format("CreateServiceCloudViewShare::CreateServiceCloudViewShare() Exception = {0}", lException.Message);
                Trace.WriteLine(lMsg);
            }
        }

        /// <summary>
        /// A plain method, not an IDisposable implementation; it delegates to Close and only traces
        /// any exception.
        /// </summary>
        public void Dispose()
        {
            string lMsg;

            try
            {
                System.Diagnostics.Trace.WriteLine("CreateServiceCloudViewShare::Dispose() enter");
                Close();
                System.Diagnostics.Trace.WriteLine("CreateServiceCloudViewShare::Dispose() leave");
            }
            catch (Exception lException)
            {
                lMsg = string.Format("CreateServiceCloudViewShare::Dispose() Exception = {0}", lException.Message);
                Trace.WriteLine(lMsg);
            }
        }
        #endregion

        #region Public methods

        public bool CloudViewEnable
        {
            get { return m_CloudViewEnable; }
        }
        public bool AllowNetTcp
        {
            get { return m_AllowNetTcp; }
        }
        public bool AllowHttp
        {
            get { return m_AllowHttp; }
        }
        public bool AllowNamedPipes
        {
            get { return m_AllowNamedPipes; }
        }
        public int NetTcpPort
        {
            get { return m_NetTcpPort; }
        }
        public int HttpPort
        {
            get { return m_HttpPort; }
        }

        /// <summary>
        /// Returns Failure without starting any thread when the configuration did not enable the
        /// service.
        /// </summary>
        public ReturnCodes.enumRetCodes Open(bool _bSynchrounous)
        {
            ReturnCodes.enumRetCodes lResult = ReturnCodes.enumRetCodes.Success;

            if (!m_CloudViewEnable) return ReturnCodes.enumRetCodes.Failure;

            // activate service host
            m_HostServiceCreate();
            // wait for signal to open the service host
            if (_bSynchrounous)
            {
                // Blocks until the worker has tried to open the host; m_HostServiceOpen sets this
                // event on both success and failure. In asynchronous mode Open returns Success at
                // once, even if the later open fails.
                m_HostOpenEvent.WaitOne();
                lResult = m_OpenStatus;
            }

            return lResult;
        }

        public void Close()
        {
            System.Diagnostics.Trace.WriteLine("CreateServiceCloudViewShare::Close() enter");
            // close services
            m_HostServiceRelease();
            System.Diagnostics.Trace.WriteLine("CreateServiceCloudViewShare::Close() leave");
        }

        #endregion

        #region thread methods

        /// <summary>
        /// Worker loop that handles Start by opening the host and Exit by closing it, ending only
        /// after Exit.
        /// </summary>
        void t_HostService()
        {
            bool lLeaveThread = false;
            int lThreadID = 0;

            while (!lLeaveThread)
            {
                // Waits with no timeout; the returned value is the array index of the signaled
                // event.
                lThreadID = AutoResetEvent.WaitAny(m_HostServiceWO, Timeout.Infinite, false);

                switch (lThreadID)
                {
                    // The Start event is created already signaled, so the first wait lands here
                    // immediately. Being auto-reset, it opens the host only once.
                    case (int)enumThreadHostServiceEvents.Start:
                        {
                            try
                            {
                                m_HostServiceOpen();
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    // Closes the host on the same thread that opened it before the loop ends.
                    case (int)enumThreadHostServiceEvents.Exit:
                        {
                            m_HostServiceClose();
                            lLeaveThread = true;
                            break;
                        }
                }
            }
        }

        #endregion
        #region protected Methods

        /// <summary>
        /// Builds fresh events and a new worker thread each time it is called.
        /// </summary>
        protected void m_HostServiceCreate()
        {
            m_HostOpenEvent = new ManualResetEvent(false);
            m_HostServiceWO = new AutoResetEvent[2];

            m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] = new AutoResetEvent(false);
            // Initial state true makes the worker start opening the host as soon as it runs.
            m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] = new AutoResetEvent(true);

            m_HostServiceThread = new Thread(t_HostService);

            m_HostServiceThread.Start();
        }

        protected void m_HostServiceRelease()
        {
            string lMsg;

            try
            {
                // Only signals Exit if the worker is still running, so calling Close before Open
                // or twice does nothing. Join waits until the host is closed.
                if ((m_HostServiceThread != null) && (m_HostServiceThread.IsAlive == true))
                {
                    m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
                    m_HostServiceThread.Join();
                }
            }
            catch (Exception lException)
            {
                lMsg = string.Format("CreateServiceCloudViewShare::m_HostServiceRelease() Exception = {0}", lException.Message);
                Trace.WriteLine(lMsg);
            }
        }

        protected void m_HostServiceOpen()
        {
            // Preset to Failure so an exception, or no allowed transport, leaves Failure for the
            // caller.
            m_OpenStatus = ReturnCodes.enumRetCodes.Failure;
            string lMsg;
            try
            {
                if (m_AllowNetTcp || m_AllowHttp || m_AllowNamedPipes)
                {
                    m_CloudViewShareManager = WcfServiceCloudView.CloudViewShareManager.Instance;
                    // The host is built for the service type, not an instance, so WCF creates
                    // service objects itself.
                    m_HostService = new ServiceHost(typeof(WcfServiceCloudView.ServiceCloudViewShare));

                    if (m_AllowNetTcp)
                    {
                        // net.tcp
                        var lNetTcpBinding = new NetTcpBinding();
                        // No transport or message security. Reliable ordered sessions are turned
                        // on where the binding exposes them, and port sharing lets the port be
                        // shared with other processes.
                        lNetTcpBinding.Security.Mode = SecurityMode.None;
                        if (lNetTcpBinding.ReliableSession != null) lNetTcpBinding.ReliableSession.Enabled = true;
                        if (lNetTcpBinding.ReliableSession != null) lNetTcpBinding.ReliableSession.Ordered = true;
                        lNetTcpBinding.PortSharingEnabled = true;
                        lNetTcpBinding.SendTimeout = new TimeSpan(0, 0, m_WcfTimeout);
                        lNetTcpBinding.ReceiveTimeout = new TimeSpan(0, 0, m_WcfTimeout);
                        // Caps incoming messages and array lengths at 700,000 bytes.
                        lNetTcpBinding.MaxReceivedMessageSize = 700 * 1000;
                        lNetTcpBinding.ReaderQuotas.MaxArrayLength = 700 * 1000;

                        lNetTcpBinding.MaxConnections = m_ServiceConnections;

                        string lNetTcpStrBase = string.Format("net.tcp://localhost:{0}/ServiceCloudViewShare", m_NetTcpPort.ToString());
                        m_HostService.AddServiceEndpoint(typeof(WcfServiceCloudView.IServiceCloudViewShare), MonoWcfWorkaround.Binding(lNetTcpBinding), MonoWcfWorkaround.Address(lNetTcpStrBase));

                    }
                    if (m_AllowHttp)
                    {
                        // http
                        WSHttpBinding lHttpBinding = new WSHttpBinding();
                        lHttpBinding.Security.Mode = SecurityMode.None;
                        if (lHttpBinding.ReliableSession != null) lHttpBinding.ReliableSession.Enabled = true;
                        lHttpBinding.UseDefaultWebProxy = false;
                        lHttpBinding.SendTimeout = new TimeSpan(0, 0, m_WcfTimeout);
                        lHttpBinding.ReceiveTimeout = new TimeSpan(0, 0, m_WcfTimeout);
                        // MTOM encoding, with an 800,000-byte cap on messages and arrays.
                        lHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                        lHttpBinding.MaxReceivedMessageSize = 800 * 1000;
                        lHttpBinding.ReaderQuotas.MaxArrayLength = 800 * 1000;
                        string lHttpBase = string.Format("http://localhost:{0}/ServiceCloudViewShare", m_HttpPort.ToString());
                        m_HostService.AddServiceEndpoint(typeof(WcfServiceCloudView.IServiceCloudViewShare), MonoWcfWorkaround.Binding(lHttpBinding), MonoWcfWorkaround.Address(lHttpBase));
                    }
                    if (m_AllowNamedPipes)
                    {
                        NetNamedPipeBinding lNetPipeBinding = new NetNamedPipeBinding();
                        lNetPipeBinding.Security.Mode = NetNamedPipeSecurityMode.None;
                        // Fixed 5-second timeouts, independent of the configured WcfTimeout.
                        lNetPipeBinding.SendTimeout = new System.TimeSpan(0, 0, 5);
                        lNetPipeBinding.ReceiveTimeout = new System.TimeSpan(0, 0, 5);
                        lNetPipeBinding.MaxReceivedMessageSize = 700 * 1000;
                        lNetPipeBinding.ReaderQuotas.MaxArrayLength = 700 * 1000;
                        string lNetPipeBase = string.Format("net.pipe://localhost/ServiceCloudViewShare");
                        m_HostService.AddServiceEndpoint(typeof(WcfServiceCloudView.IServiceCloudViewShare), MonoWcfWorkaround.Binding(lNetPipeBinding), MonoWcfWorkaround.Address(lNetPipeBase));
                    }

                    // Concurrent sessions and calls are both capped at m_ServiceConnections.
                    System.ServiceModel.Description.ServiceThrottlingBehavior lServiceThrottling = new System.ServiceModel.Description.ServiceThrottlingBehavior();

                    lServiceThrottling.MaxConcurrentSessions = m_ServiceConnections;
                    lServiceThrottling.MaxConcurrentCalls = m_ServiceConnections;
                    m_HostService.Description.Behaviors.Add(lServiceThrottling);

                    // Failures here, such as a port already in use, are caught below, so
                    // m_OpenStatus stays Failure.
                    m_HostService.Open();

                    m_OpenStatus = ReturnCodes.enumRetCodes.Success;
                }

            }
            catch (Exception lException)
            {
                lMsg = string.Format("CloudViewShareManager::Open() catch (Exception e)\n{0}", lException.ToString());
                Trace.WriteLine(lMsg);
            }
            // Set outside the try so a synchronous Open never waits forever.
            m_HostOpenEvent.Set();
        }

        protected void m_HostServiceClose()
        {
            if (null != m_HostService)
            {
                try
                {
                    // If a graceful Close throws, Abort tears the host down immediately.
                    m_HostService.Close();
                }
                catch (Exception)
                {
                    m_HostService.Abort();
                }
            }

            // Disposes the singleton fetched in m_HostServiceOpen, if that method got far enough
            // to fetch it.
            if (null != m_CloudViewShareManager) m_CloudViewShareManager.Dispose();
        }


        #endregion
    }
}
