/*
 * Hosts the ServiceClipCreate WCF service on its own background thread, exposing the
 * IServiceClipCreate contract over whichever of net.tcp, WS-HTTP and named pipes a configuration
 * file enables. The constructor reads ports, enable flags, a connection limit and a timeout from
 * that file through a config-file service connection and keeps them in fields. Open starts a
 * worker thread that builds and opens the ServiceHost, stores the result in m_OpenStatus and
 * signals m_HostOpenEvent, which a synchronous Open waits on. Close or Dispose signals the
 * thread's Exit event and joins it, and the thread closes the host on its way out.
 */
using System;
using System.Linq;
using System.Threading;
using System.ServiceModel;

namespace WcfServiceClipArchiveLib
{
    /// <summary>
    /// Expected use is construct, then Open once, then Close or Dispose; the host lives only on the
    /// worker thread between those calls.
    /// </summary>
    public class CreateServiceClipCreate : IDisposable
    {
        private bool m_AllowNetTcp = false;
        private bool m_AllowHttp = false;
        private bool m_AllowNamedPipes = false;
        private int m_NetTcpPort = 0;
        private int m_HttpPort = 0;
        private int m_MaxConnections = 0;
        /// <summary>
        /// Derived in the constructor as m_MaxConnections * 100, so the default of 20 gives 2000,
        /// used for both the net.tcp connection limit and the throttle limits.
        /// </summary>
        private int m_ServiceConnections = 0;
        /// <summary>
        /// In seconds; applied as both send and receive timeout on every binding.
        /// </summary>
        private int m_WcfTimeout = 0;
        private ServiceHost m_HostService = null;
        // signalling
        private Thread m_HostServiceThread = null;
        /// <summary>
        /// Values double as indexes into m_HostServiceWO, so WaitAny's return value maps straight
        /// back to an event; when both are signalled WaitAny returns the lowest index, so Exit wins
        /// over Start.
        /// </summary>
        internal enum enumThreadHostServiceEvents
        {
            Exit = 0,        // exit thread event
            Start,			 // open the host service
            NumEvents        // number of events
        };
        /// <summary>
        /// Auto-reset, so each signal wakes the worker once and then clears itself.
        /// </summary>
        private AutoResetEvent[] m_HostServiceWO = null;
        /// <summary>
        /// Manual-reset so it stays set after the open attempt, letting a later WaitOne return at
        /// once.
        /// </summary>
        private ManualResetEvent m_HostOpenEvent = null;
        /// <summary>
        /// Starts as Failure and is only set to Success after ServiceHost.Open returns.
        /// </summary>
        private _calnoTo.ReturnCodes.enumRetCodes m_OpenStatus = _calnoTo.ReturnCodes.enumRetCodes.Failure;

        public CreateServiceClipCreate(string _XmlFilePath, string _XmlFileName)
        {
            string strMessage;
            int iRetCode;
            Guid _SubscriberId = Guid.Empty;

            try
            {
                // SetMinThreads raises the number of worker and I/O completion threads the pool
                // creates on demand before it starts throttling thread creation.
                MicrosoftWorkAround.ThreadPoolTimeoutWorkaround.DoWorkaround();
                ThreadPool.SetMinThreads(10, 10);

                string ConfigFile = System.IO.Path.Combine(_XmlFilePath, _XmlFileName);
                strMessage = String.Format("CreateServiceClipCreate::CreateServiceClipCreate() ConfigFile = {0}", ConfigFile);
                System.Diagnostics.Trace.WriteLine(strMessage);
                // read the main config file
                using (WcfConnectionLib.ConnectService.ConnectServiceConfigFile pConfgFl = new WcfConnectionLib.ConnectService.ConnectServiceConfigFile())
                {
                    // connect to the config file service
                    if (pConfgFl.Connect() == _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected)
                    {
                        // On success this fills _SubscriberId, which every following GetValue call
                        // and Close use as the handle for the opened file.
                        iRetCode = pConfgFl.Open(ConfigFile, ref _SubscriberId);
                        if (iRetCode == (int)_calnoTo.ReturnCodes.enumRetCodes.Success)
                        {
                            // ports to use
                            m_NetTcpPort = (int)pConfgFl.GetValue(_SubscriberId, @"\Network", @"NetTcpPort", ref iRetCode);
                            m_HttpPort = (int)pConfgFl.GetValue(_SubscriberId, @"\Network", @"HttpPort", ref iRetCode);

                            // what ports are enabled
                            m_AllowNetTcp = Convert.ToBoolean((int)pConfgFl.GetValue(_SubscriberId, @"\Network", @"AllowNetTcp", ref iRetCode));
                            m_AllowHttp = Convert.ToBoolean((int)pConfgFl.GetValue(_SubscriberId, @"\Network", @"AllowHttp", ref iRetCode));
                            m_AllowNamedPipes = Convert.ToBoolean((int)pConfgFl.GetValue(_SubscriberId, @"\Network", @"AllowNamedPipes", ref iRetCode));
                            // GetValueEx is given 20 here and 5 for WcfTimeout as the default
                            // values.
                            m_MaxConnections = (int)pConfgFl.GetValueEx(_SubscriberId, @"\Network", @"MaxConnections", new ManagedVariant.Variant(20), ref iRetCode);
                            m_WcfTimeout = (int)pConfgFl.GetValueEx(_SubscriberId, @"\Network", @"WcfTimeout", new ManagedVariant.Variant(5), ref iRetCode);
                            m_ServiceConnections = m_MaxConnections * 100;
                            // close the file
                            pConfgFl.Close(_SubscriberId);
                        }
                        // disconnect from the file service
                        pConfgFl.Disconnect();
                    }
                    else
                    {
                        // This exception and any failure reading the file are caught below, so the
                        // object is still built with every flag false and every number zero; Open
                        // then adds no endpoint and reports Failure.
                        throw new System.InvalidOperationException("File does not exist");
                    }
                }
            }
            catch (Exception exExcep)
            {
                // trace error
                strMessage = String.Format("CreateServiceClipCreate::CreateServiceClipCreate() Exception = {0}", exExcep.Message);
                // Only the message is traced; the exception is not rethrown to the caller.
                System.Diagnostics.Trace.WriteLine(strMessage);
            }
        }

        #region IDispose
        /// <summary>
        /// Shuts the host down through Close; any exception is traced rather than thrown.
        /// </summary>
        public void Dispose()
        {
            string strMessage;
            try
            {
                System.Diagnostics.Trace.WriteLine("CreateServiceClipCreate::Dispose() enter");
                Close();
                System.Diagnostics.Trace.WriteLine("CreateServiceClipCreate::Dispose() leave");
            }
            catch (Exception exExcep)
            {
                // trace error
                strMessage = String.Format("CreateServiceClipCreate::Dispose() Exception = {0}", exExcep.Message);
                System.Diagnostics.Trace.WriteLine(strMessage);
            }
        }
        #endregion

        //*********************************************************************
        // // // PUBLIC METHODS
        //*********************************************************************
        #region PUBLIC_METHODS
        public bool AllowNetTcp { get { return m_AllowNetTcp; } }
        public bool AllowHttp { get { return m_AllowHttp; } }
        public bool AllowNamedPipes { get { return m_AllowNamedPipes; } }
        public int NetTcpPort { get { return m_NetTcpPort; } }
        public int HttpPort { get { return m_HttpPort; } }
        /// <summary>
        /// With _bSynchrounous false it returns Success as soon as the thread starts, whatever the
        /// later open attempt does; only the synchronous path reports the real outcome.
        /// </summary>
        public _calnoTo.ReturnCodes.enumRetCodes Open(bool _bSynchrounous)
        {
            _calnoTo.ReturnCodes.enumRetCodes iRetCode = _calnoTo.ReturnCodes.enumRetCodes.Success;
            m_HostServiceCreate();
            // synchrounous, wait for the thread to open the
            // server connection
            if (_bSynchrounous)
            {
                // Blocks until m_HostServiceOpen sets the event, which it does after both success
                // and failure, so this wait ends either way.
                m_HostOpenEvent.WaitOne();
                iRetCode = m_OpenStatus;
            }
            return iRetCode;
        }
        /// <summary>
        /// Safe to call before Open, since release does nothing when no thread exists.
        /// </summary>
        public void Close()
        {
            System.Diagnostics.Trace.WriteLine("CreateServiceClipCreate::Close() enter");
            m_HostServiceRelease();
            System.Diagnostics.Trace.WriteLine("CreateServiceClipCreate::Close() leave");
        }
        #endregion

        //*********************************************************************
        // // // PRIVATE METHODS
        //*********************************************************************
        #region PRIVATE_METHODS
        private void t_HostService()
        {
            // Runs until Exit is signalled; each Start signal triggers one open attempt, and the
            // Exit branch closes the host before the loop ends.
            bool bExit = false;
            int iEventSignaled = 0;
            while (!bExit)
            {
                // wait for a signal
                iEventSignaled = WaitHandle.WaitAny(m_HostServiceWO);
                // Start work
                if (iEventSignaled == (int)enumThreadHostServiceEvents.Start)
                {
                    try
                    {
                        // m_HostServiceOpen traces its own errors; anything escaping it is dropped
                        // here so the loop keeps running and can still handle Exit.
                        m_HostServiceOpen();
                    }
                    catch (System.Exception)
                    {
                    }
                }
                // exit
                else if (iEventSignaled == (int)enumThreadHostServiceEvents.Exit)
                {
                    // close
                    m_HostServiceClose();
                    // Set only after the host is closed, so a Join in m_HostServiceRelease returns
                    // with the host already shut.
                    bExit = true;
                }
            }
        }
        // Create the server thread and events
        // threaded
        protected void m_HostServiceCreate()
        {
            // to signal when the host service is open
            m_HostOpenEvent = new ManualResetEvent(false);
            // what events to wait for
            m_HostServiceWO = new AutoResetEvent[(int)enumThreadHostServiceEvents.NumEvents];
            // Exit starts unsignalled; only m_HostServiceRelease sets it.
            m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] = new AutoResetEvent(false);
            // Start is created signalled, so the new thread opens the host on its first wait with
            // no separate Set call.
            m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] = new AutoResetEvent(true);
            // server thread
            m_HostServiceThread = new System.Threading.Thread(t_HostService);
            // The thread must start after both arrays entries and m_HostOpenEvent exist, since it
            // reads them at once.
            m_HostServiceThread.Start();
        }

        // Release the server thread and events
        protected void m_HostServiceRelease()
        {
            string strMessage;
            try
            {
                // Nothing to stop when Open was never called.
                if (m_HostServiceThread != null)
                {
                    // If the thread has already left its loop the Exit signal and Join are
                    // skipped.
                    if (m_HostServiceThread.IsAlive)
                    {
                        // wait for the thread to stop
                        m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
                        // Blocks the caller until the thread has closed the host and returned.
                        m_HostServiceThread.Join();
                    }
                }
            }
            catch (System.Exception exExcep)
            {
                // trace error
                strMessage = String.Format("CreateServiceClipCreate::m_HostServiceRelease() Exception = {0}", exExcep.Message);
                System.Diagnostics.Trace.WriteLine(strMessage);
            }
        }
        /// <summary>
        /// Builds one ServiceHost with an endpoint per enabled transport, throttles it and opens
        /// it; m_HostOpenEvent is set at the end whether or not this succeeded.
        /// </summary>
        protected void m_HostServiceOpen()
        {
            // Reset first so a configuration with no transport enabled, which skips all the work
            // below, reports Failure.
            m_OpenStatus = _calnoTo.ReturnCodes.enumRetCodes.Failure;
            // make sure we don't abort 
            string strMessage;
            try
            {
                // if there are any connections required
                if (m_AllowNetTcp || m_AllowHttp || m_AllowNamedPipes)
                {
                    // create the service
                    m_HostService = new ServiceHost(typeof(WcfServiceClip.ServiceClipCreate));

                    // add net.tcp endpoint
                    if (m_AllowNetTcp)
                    {
                        // Each endpoint is built with security mode None.
                        NetTcpBinding netTcpBinding = new NetTcpBinding();
                        netTcpBinding.Security.Mode = System.ServiceModel.SecurityMode.None;
                        // Reliable sessions are enabled and ordered only when the binding exposes
                        // a ReliableSession object.
                        if (netTcpBinding.ReliableSession != null) netTcpBinding.ReliableSession.Enabled = true;
                        if (netTcpBinding.ReliableSession != null) netTcpBinding.ReliableSession.Ordered = true;
                        // Port sharing lets several processes listen on the same TCP port through
                        // the Net.TCP port sharing service.
                        netTcpBinding.PortSharingEnabled = true;
                        netTcpBinding.SendTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        netTcpBinding.ReceiveTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        // Messages and arrays larger than 700000 bytes are rejected on this
                        // endpoint; the HTTP endpoint allows 800000.
                        netTcpBinding.MaxReceivedMessageSize = (long)700000;
                        netTcpBinding.ReaderQuotas.MaxArrayLength = (int)700000;
                        netTcpBinding.MaxConnections = m_ServiceConnections;

                        string strTcpUri = String.Format("net.tcp://localhost:{0}/ServiceClipCreate", m_NetTcpPort.ToString());

                        m_HostService.AddServiceEndpoint(typeof(WcfServiceClip.IServiceClipCreate),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Binding(netTcpBinding),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Address(strTcpUri));
                    }
                    // add http endpoint
                    if (m_AllowHttp)
                    {
                        WSHttpBinding wsHttpBinding = new WSHttpBinding();
                        wsHttpBinding.Security.Mode = System.ServiceModel.SecurityMode.None;
                        if (wsHttpBinding.ReliableSession != null) wsHttpBinding.ReliableSession.Enabled = true;
                        // The default system proxy is not used for this binding.
                        wsHttpBinding.UseDefaultWebProxy = false;
                        wsHttpBinding.SendTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        wsHttpBinding.ReceiveTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        // mtom makes more efficant use of data buffers
                        wsHttpBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                        // Larger than the 700000 used on the other transports.
                        wsHttpBinding.MaxReceivedMessageSize = (long)800000;
                        wsHttpBinding.ReaderQuotas.MaxArrayLength = (int)800000;

                        // Same path as the TCP endpoint, on HttpPort.
                        string strHttpUri = String.Format("http://localhost:{0}/ServiceClipCreate", m_HttpPort.ToString());

                        m_HostService.AddServiceEndpoint(typeof(WcfServiceClip.IServiceClipCreate),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Binding(wsHttpBinding),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Address(strHttpUri));
                    }
                    // add names pipe endpoint
                    if (m_AllowNamedPipes)
                    {
                        System.ServiceModel.NetNamedPipeBinding pipeBinding = new System.ServiceModel.NetNamedPipeBinding();
                        // Named pipes use their own security mode enum, set to None.
                        pipeBinding.Security.Mode = System.ServiceModel.NetNamedPipeSecurityMode.None;
                        pipeBinding.SendTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        pipeBinding.ReceiveTimeout = TimeSpan.FromSeconds((double)m_WcfTimeout);
                        pipeBinding.MaxReceivedMessageSize = (long)700000;
                        pipeBinding.ReaderQuotas.MaxArrayLength = (int)700000;

                        // Needs no port; the pipe address is fixed, so only one host with this
                        // address can listen at a time on a machine.
                        string strPipeUri = "net.pipe://localhost/ServiceClipCreate";

                        m_HostService.AddServiceEndpoint(typeof(WcfServiceClip.IServiceClipCreate),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Binding(pipeBinding),
                                                      MicrosoftWorkAround.MonoWcfWorkaround.Address(strPipeUri));
                    }

                    // set throttling
                    System.ServiceModel.Description.ServiceThrottlingBehavior throttle = new System.ServiceModel.Description.ServiceThrottlingBehavior();
                    // Both limits use m_ServiceConnections, e.g. 2000 concurrent sessions and 2000
                    // concurrent calls with the default MaxConnections of 20.
                    throttle.MaxConcurrentSessions = m_ServiceConnections;
                    throttle.MaxConcurrentCalls = m_ServiceConnections;
                    m_HostService.Description.Behaviors.Add(throttle);

                    // open the service
                    m_HostService.Open();
                    // opened with success
                    m_OpenStatus = _calnoTo.ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception exExcep)
            {
                // ToString includes the exception type and stack trace, not just the message.
                strMessage = String.Format("CreateServiceClipCreate::Open() catch (Exception e)\n{0}", exExcep.ToString());
                System.Diagnostics.Trace.WriteLine(strMessage);
            }
            // notify the thread has opened
            m_HostOpenEvent.Set();
        }

        /// <summary>
        /// Runs on the worker thread when Exit is signalled; does nothing if no host was created.
        /// </summary>
        protected void m_HostServiceClose()
        {
            if (m_HostService != null)
            {
                try
                {
                    m_HostService.Close();
                }
                catch (Exception)
                {
                    // Abort tears the host down without a graceful shutdown, used when a graceful
                    // Close throws.
                    m_HostService.Abort();
                }
            }
        }
        #endregion

    }
}
