/*
 * Hosts the notifier WCF service over up to three transports: net.tcp, WS-HTTP and named pipes.
 * The constructor reads ports, transport switches, timeout and connection limits once from an XML
 * file through ConnectServiceConfigFile. Open starts a dedicated host thread whose Start event is
 * created signaled, so the thread at once builds and opens every enabled host, then attaches
 * NotifierManager.Instance and may create a default Notifier. A synchronous Open blocks on
 * m_HostOpenEvent until that attempt ends and returns its status. Close, which Dispose also calls,
 * signals Exit and joins the thread; the thread closes or aborts each host and disposes the
 * manager.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using _calnoTo;
using ManagedVariant;
using WcfConnectionLib.ConnectService;
using WcfServiceNotifier;
using MicrosoftWorkAround;


namespace WcfServiceNotifierLib
{
    /// <summary>
    /// 
    /// </summary>
    public class CreateServiceNotifier : IDisposable
    {
		/// <summary>
		/// 
		/// </summary>
		/// <param name="_XmlFilePath"></param>
		/// <param name="_XmlFileName"></param>
		public CreateServiceNotifier(string _XmlFilePath, string _XmlFileName)
		{
			// The transport switches start on. If the config service does not connect, or Open
			// does not return 0, all three stay enabled while ports, timeout and connection count
			// keep their zero defaults.
			m_AllowNetTcp = true;
			m_AllowHttp = true;
			m_AllowNamedPipes = true;

			string sMsg;
			int iStatus;
			string sXmlFileName;
			Guid guidFileId = Guid.Empty;
			try
			{
				Trace.WriteLine("CreateServiceNotifier::CreateServiceNotifier() called");

				// workaround to keep the threadpool alive
				// This function has problems waiting in 
				// the WaitOrTimerCallback clause , 
				// using ManualResetEvent is much safer.
				// It consumes one unused thread.
				ThreadPoolTimeoutWorkaround.DoWorkaround();

				// Adjust number of minimum threads in pool.  
				// This was in initial sample for perhaps the same problem totally dead threadpool
				ThreadPool.SetMinThreads(10, 10);

				// Init Class Members
				m_XmlFilePath = _XmlFilePath;
                m_XmlFileName = _XmlFileName;
				// Same combination that m_CheckNotifierStartup rebuilds later, so both fields must
				// hold the path parts. For example, "C:\cfg" and "n.xml" give "C:\cfg\n.xml".
				sXmlFileName = System.IO.Path.Combine(m_XmlFilePath, m_XmlFileName);

				// Get Notifier Host URIs and AddressResolver
				ConnectServiceConfigFile cfg = new ConnectServiceConfigFile();
				if (cfg.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
				{
					// On 0, Open fills guidFileId with the handle that every following GetValue
					// call and Close use.
					iStatus = cfg.Open(sXmlFileName, ref guidFileId);
					if (iStatus == 0)
					{
						// iStatus is passed to each read but not checked between reads. An
						// exception from any read or int cast jumps to the catch, so later fields
						// keep what they already held.
						m_NetTcpPort = (int)cfg.GetValue(guidFileId, @"\Network", "NetTcpPort", ref iStatus);
						m_HttpPort = (int)cfg.GetValue(guidFileId, @"\Network", "HttpPort", ref iStatus);
						// Switches are stored as integers. Convert.ToBoolean maps 0 to false and
						// any other value to true, so 1 enables NetTcp.
						m_AllowNetTcp = Convert.ToBoolean((int)cfg.GetValue(guidFileId, @"\Network", "AllowNetTcp", ref iStatus));
						m_AllowHttp = Convert.ToBoolean((int)cfg.GetValue(guidFileId, @"\Network", "AllowHttp", ref iStatus));
						m_AllowNamedPipes = Convert.ToBoolean((int)cfg.GetValue(guidFileId, @"\Network", "AllowNamedPipes", ref iStatus));

						// These two reads pass a default Variant of 20 connections and 5 seconds
						// along with the key.
						m_MaxConnections = (int)cfg.GetValueEx(guidFileId, @"\Network", "MaxConnections", new Variant(20), ref iStatus);
						m_WcfTimeout = (int)cfg.GetValueEx(guidFileId, @"\Network", "WcfTimeout", new Variant(5), ref iStatus);
						// With MaxConnections 20 this gives 2000. That value caps the TCP
						// binding's connections and both the sessions and calls of every host's
						// throttle.
						m_ServiceConnections = m_MaxConnections * 100;

						// The file handle is released before Disconnect. cfg is disposed only on
						// the connected path.
						cfg.Close(guidFileId);
					}
					cfg.Disconnect();
					cfg.Dispose();
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("CreateServiceNotifier::CreateServiceNotifier() Exception = {0}", e.Message);
				Trace.WriteLine(sMsg);
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public void Dispose()
		{
			Trace.WriteLine("CreateServiceNotifier::Dispose() enter");
			// Dispose only delegates to Close. Once the host thread has exited, further calls do
			// nothing.
			Close();
			Trace.WriteLine("CreateServiceNotifier::Dispose() leave");
		}


		/// <summary>
		/// 
		/// </summary>
		public bool AllowNetTcp { get { return m_AllowNetTcp; } }
		
		/// <summary>
		/// 
		/// </summary>
		public bool AllowHttp { get { return m_AllowHttp; } }

		/// <summary>
		/// 
		/// </summary>
		public bool AllowNamedPipes { get { return m_AllowNamedPipes; } }

		/// <summary>
		/// 
		/// </summary>
		public int NetTcpPort { get { return m_NetTcpPort; } }

		/// <summary>
		/// 
		/// </summary>
		public int HttpPort { get { return m_HttpPort; } }


		/// <summary>
		/// 
		/// </summary>
		/// <param name="_bSynchrounous"></param>
		/// <returns></returns>
		public ReturnCodes.enumRetCodes Open(bool _bSynchrounous)
        {
			// Asynchronous callers get Success at once, whatever the later open attempt does.
			// Synchronous callers get the status written by m_HostServiceOpen.
			ReturnCodes.enumRetCodes iStatus = ReturnCodes.enumRetCodes.Success;
			
			// Each call creates fresh events and a new thread and overwrites the fields holding
			// the earlier ones. Close therefore reaches only the thread from the latest call.
			m_HostServiceCreate();
            if (_bSynchrounous)
            {
                // m_HostOpenEvent is set once at the end of every open attempt, whether it
                // succeeded or failed. So this wait always returns, and the status read afterwards
                // is the one written on the host thread.
                m_HostOpenEvent.WaitOne();
                iStatus = m_OpenStatus;
            }

			return iStatus;
        }


		/// <summary>
		/// 
		/// </summary>
		public void Close()
        {
			Trace.WriteLine("CreateServiceNotifier::Close() enter");
			// Blocks until the host thread has closed the hosts and disposed the manager. Nothing
			// happens if Open was never called.
			m_HostServiceRelease();
			Trace.WriteLine("CreateServiceNotifier::Close() leave");
        }


		/// <summary>
		/// 
		/// </summary>
		private void t_HostService()
        {
			// Runs only on the dedicated host thread. It loops until Exit is seen, so the same
			// thread both opens and closes the hosts.
			bool bExitLoop = false;
			int nWaitObject = 0;
			while (!bExitLoop)
            {
				// WaitAny returns the index of a signaled event, and the lowest index when several
				// are signaled, so Exit (index 0) wins over Start. Start auto-resets after the
				// first pass, so later passes just wait for Exit.
				nWaitObject = EventWaitHandle.WaitAny(m_HostServiceWO);
				if (nWaitObject == (int)enumThreadHostServiceEvents.Start)
				{
					// Errors are swallowed here so a failed open never ends the thread before Exit
					// arrives.
					try { m_HostServiceOpen(); }
					catch (Exception) { }
				} 
				else if (nWaitObject == (int)enumThreadHostServiceEvents.Exit)
				{
					// Once the hosts are closed the loop ends, which lets Join in
					// m_HostServiceRelease return.
					m_HostServiceClose();
					bExitLoop = true;
				}
            }
        }


		/// <summary>
		/// 
		/// </summary>
		internal enum enumThreadHostServiceEvents
        {
            /// <summary>
            /// Values double as indexes into m_HostServiceWO, and NumEvents sizes that array, so
            /// any new event must come before NumEvents.
            /// </summary>
            Exit,
            Start,
            NumEvents
        };

		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceCreate()
		{
			// A new, unsignaled event for each Open, so a synchronous wait cannot be released by
			// an earlier attempt.
			m_HostOpenEvent = new ManualResetEvent(false);
			m_HostServiceWO = new AutoResetEvent[(int)enumThreadHostServiceEvents.NumEvents];
			m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] = new AutoResetEvent(false);
			// Start begins signaled, so the new thread opens the hosts without any further call.
			m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] = new AutoResetEvent(true);
			m_HostServiceThread = new Thread(this.t_HostService);
			m_HostServiceThread.Start();
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceRelease()
		{
			// Skips signalling when no thread was ever started or it has already exited.
			if (m_HostServiceThread != null && m_HostServiceThread.IsAlive)
			{
				m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
				// Join has no timeout; it returns only after m_HostServiceClose finishes on the
				// host thread.
				m_HostServiceThread.Join();
			}
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceOpen()
		{
			// Status stays Failure unless every enabled host opened and the startup check ran.
			// With all three switches off, nothing is opened and Failure is returned.
			m_OpenStatus = ReturnCodes.enumRetCodes.Failure;

			string sMsg;
			try
			{
				if (m_AllowNetTcp || m_AllowHttp || m_AllowNamedPipes)
				{
					//// Here we create Open the NetTcp WCF Service 
					//// This is used for Service to Service processing
					if (m_AllowNetTcp)
					{
						NetTcpBinding tcpNotifier = new NetTcpBinding();
						// No Security
						tcpNotifier.Security.Mode = SecurityMode.None;
						if (tcpNotifier.ReliableSession != null) tcpNotifier.ReliableSession.Enabled = true;
						if (tcpNotifier.ReliableSession != null) tcpNotifier.ReliableSession.Ordered = true;
						// Lets this TCP host share its port with other processes through the
						// Windows Net.TCP port sharing service.
						tcpNotifier.PortSharingEnabled = true;

						// With WcfTimeout 5, send and receive time out after 5 seconds.
						tcpNotifier.SendTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
						tcpNotifier.ReceiveTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
						tcpNotifier.MaxReceivedMessageSize = 700000;
						tcpNotifier.ReaderQuotas.MaxArrayLength = 700000;
						// Uses the same m_ServiceConnections as the throttles, for example 2000.
						tcpNotifier.MaxConnections = m_ServiceConnections;

						m_HostNotifierNetTcp = new ServiceHost(typeof(ServiceNotifierNetTcp));
						// Only the TCP host reports Closed to m_OnClosed, which just writes a
						// trace line.
						m_HostNotifierNetTcp.Closed += new EventHandler(m_OnClosed);
						// Add a service endpoint
						string uriNotifierNetTcp = string.Format(@"net.tcp://localhost:{0}/ServiceNotifierNetTcp", m_NetTcpPort.ToString());
						m_HostNotifierNetTcp.AddServiceEndpoint(typeof(IServiceNotifierNetTcp), MonoWcfWorkaround.Binding(tcpNotifier), MonoWcfWorkaround.Address(uriNotifierNetTcp));

						// Adjust Concurrency
						ServiceThrottlingBehavior throttleNotifierNetTcp = new ServiceThrottlingBehavior();
						throttleNotifierNetTcp.MaxConcurrentSessions = m_ServiceConnections;
						throttleNotifierNetTcp.MaxConcurrentCalls = m_ServiceConnections;
						// The throttle must be in the description before Open, because WCF reads
						// the description when the host opens.
						m_HostNotifierNetTcp.Description.Behaviors.Add(throttleNotifierNetTcp);

						// If this or any later Open throws, the catch skips the remaining hosts
						// and the manager setup. Hosts already open stay open until
						// m_HostServiceClose.
						m_HostNotifierNetTcp.Open();
					}


					//// Here is an Open for the Notifier WCF Service using wsHttpBinding 
					if (m_AllowHttp)
					{
						WSHttpBinding httpNotifier = new WSHttpBinding();
						httpNotifier.Security.Mode = SecurityMode.None;
						if (httpNotifier.ReliableSession != null) httpNotifier.ReliableSession.Enabled = true;
						// Keeps the HTTP binding from routing calls through the system default
						// proxy.
						httpNotifier.UseDefaultWebProxy = false;

						httpNotifier.SendTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
						httpNotifier.ReceiveTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
						httpNotifier.MaxReceivedMessageSize = 800000;
						httpNotifier.ReaderQuotas.MaxArrayLength = 800000;

						m_HostNotifierWsHttp = new ServiceHost(typeof(ServiceNotifierWsHttp));
						// Add a service endpoint
						string uriNotifierWsHttp = string.Format(@"http://localhost:{0}/ServiceNotifierWsHttp", m_HttpPort.ToString());
						m_HostNotifierWsHttp.AddServiceEndpoint(typeof(IServiceNotifierWsHttp), MonoWcfWorkaround.Binding(httpNotifier), MonoWcfWorkaround.Address(uriNotifierWsHttp));

						// Adjust Concurrency
						ServiceThrottlingBehavior throttleNotifierWsHttp = new ServiceThrottlingBehavior();
						throttleNotifierWsHttp.MaxConcurrentSessions = m_ServiceConnections;
						throttleNotifierWsHttp.MaxConcurrentCalls = m_ServiceConnections;
						m_HostNotifierWsHttp.Description.Behaviors.Add(throttleNotifierWsHttp);

						m_HostNotifierWsHttp.Open();
					}

					//// Here we create Open the NetNamedPipe WCF Service 
					//// This is used for the web application ( Web to Service processing on same machine )
					if (m_AllowNamedPipes)
					{
						NetNamedPipeBinding netNamedPipeNotifier = new NetNamedPipeBinding();

						netNamedPipeNotifier.Security.Mode = NetNamedPipeSecurityMode.None;
						// Named-pipe timeouts are fixed at 5 seconds and ignore WcfTimeout.
						netNamedPipeNotifier.SendTimeout = TimeSpan.FromSeconds(5);
						netNamedPipeNotifier.ReceiveTimeout = TimeSpan.FromSeconds(5);
						netNamedPipeNotifier.MaxReceivedMessageSize = 700000;
						netNamedPipeNotifier.ReaderQuotas.MaxArrayLength = 700000;

						m_HostNotifierNamedPipes = new ServiceHost(typeof(ServiceNotifierNamedPipes));
						string uriNotifierNamedPipes = @"net.pipe://localhost/ServiceNotifierNamedPipes";
						// The pipe address is fixed and uses no configured port.
						m_HostNotifierNamedPipes.AddServiceEndpoint(typeof(IServiceNotifierNamedPipes), MonoWcfWorkaround.Binding(netNamedPipeNotifier), MonoWcfWorkaround.Address(uriNotifierNamedPipes));
						
						// Adjust Concurrency
						ServiceThrottlingBehavior throttleNotifierNamedPipes = new ServiceThrottlingBehavior();
						throttleNotifierNamedPipes.MaxConcurrentSessions = m_ServiceConnections;
						throttleNotifierNamedPipes.MaxConcurrentCalls = m_ServiceConnections;
						m_HostNotifierNamedPipes.Description.Behaviors.Add(throttleNotifierNamedPipes);

						m_HostNotifierNamedPipes.Open();
					}

					// Create Control of Notifier Processes.
					m_NotifierManager = NotifierManager.Instance;
					// m_CheckNotifierStartup must run after m_NotifierManager is set, because it
					// stores the default notifier through it. It catches its own errors, so a
					// failure there still leaves Success.
					m_CheckNotifierStartup();

					m_OpenStatus = ReturnCodes.enumRetCodes.Success;
				}
			}
			catch (Exception exception)
			{
				sMsg = string.Format("CreateServiceNotifier::m_HostServiceOpen() catch (Exception e)\n{0}", exception.Message);
				Trace.WriteLine(sMsg);
			}
			// The event is set outside the try, so a synchronous Open is released on success and
			// failure alike.
			m_HostOpenEvent.Set();
		}


		/// <summary>
		/// 
		/// </summary>
		private void m_OnClosed(object sender, EventArgs e)
        {
			Trace.WriteLine("CreateServiceNotifier::m_OnClosed() called");
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceClose()
		{
			// Hosts are closed in the order they were opened, skipping any never created. The
			// manager reference, NotifierManager.Instance, is disposed last.
			if (m_HostNotifierNetTcp != null)
			{
				m_CloseHost(m_HostNotifierNetTcp);
			}
			if (m_HostNotifierWsHttp != null)
			{
				m_CloseHost(m_HostNotifierWsHttp);
			}
			if (m_HostNotifierNamedPipes != null)
			{
				m_CloseHost(m_HostNotifierNamedPipes);
			}
			if (m_NotifierManager != null)
			{
				m_NotifierManager.Dispose();
			}
		}


		/// <summary>
		/// A faulted host cannot close gracefully, so it is aborted. A Close that throws also falls
		/// back to Abort.
		/// </summary>
		private static void m_CloseHost(ServiceHost host)
		{
			if (host.State == CommunicationState.Faulted)
			{
				host.Abort();
				return;
			}
			try { host.Close(); }
			catch (Exception) { host.Abort(); }
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_CheckNotifierStartup()
		{
			string sMsg;
			// iStatus starts nonzero so nothing counts as read until Open and GetValue report 0.
			int iStatus = 1;
			ConnectServiceConfigFile cfgNotifier = null;
			Guid guidFileId = Guid.Empty;
			string sXmlFileName;
			bool bEnable;
			Notifier notifierDefault;
			try
			{
				Trace.WriteLine("CreateServiceNotifier::m_CheckNotifierStartup() called");

                sXmlFileName = System.IO.Path.Combine(m_XmlFilePath, m_XmlFileName);
				cfgNotifier = new ConnectServiceConfigFile();
				if (cfgNotifier.Connect() == WcfConnection.enumWcfConnectionStatus.Connected)
				{
					iStatus = cfgNotifier.Open(sXmlFileName, ref guidFileId);
					if (iStatus == 0)
					{
						// A default Notifier is created only when the service connects, the file
						// opens, this read returns status 0 and the value is nonzero, for example
						// 1.
						bEnable = Convert.ToBoolean((int)cfgNotifier.GetValue(guidFileId, @"\Global", "NotifierDefaultEnable", ref iStatus));
						if (iStatus == 0)
						{
							if (bEnable)
                            {
								// Notifier Assumes Manager is Running
								notifierDefault = new Notifier(Guid.NewGuid());
								// The notifier gets a fresh Guid, diagnostics under the manager's
								// DiagId and one AddRef before the manager holds it as
								// NotifierDefault.
								notifierDefault.g_Diagnostics(true, NotifierManager.Instance.DiagId, "Notifier: Default");
								notifierDefault.g_AddRef();
								m_NotifierManager.NotifierDefault = notifierDefault;
								Trace.WriteLine("CreateServiceNotifier::m_CheckNotifierStartup() Created default Notifier");
							}
						}

						// The file is closed and the service disconnected whether or not the flag
						// read succeeded.
						cfgNotifier.Close(guidFileId);
					}
					cfgNotifier.Disconnect();
					cfgNotifier.Dispose();
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("CreateServiceClipArchive::m_CheckClipArchiveStartup() Exception = {0}", e.Message);
				Trace.WriteLine(sMsg);
			}
		}


		/// <summary>
		/// Ports, limits and timeout are set only by the constructor's config read and stay 0 if it
		/// did not happen.
		/// </summary>
		private int m_NetTcpPort;
		private int m_HttpPort;
		private int m_MaxConnections;
		/// <summary>
		/// MaxConnections times 100. It is shared by the TCP binding and all three throttles.
		/// </summary>
		private int m_ServiceConnections;
		private int m_WcfTimeout;
		private string m_XmlFilePath;
        private string m_XmlFileName;

        private ServiceHost m_HostNotifierNetTcp;
		private ServiceHost m_HostNotifierWsHttp;
		private ServiceHost m_HostNotifierNamedPipes;
		private NotifierManager m_NotifierManager;

		private Thread m_HostServiceThread;
		/// <summary>
		/// Indexed by enumThreadHostServiceEvents: Exit at 0, Start at 1.
		/// </summary>
		private AutoResetEvent[] m_HostServiceWO;
		private ManualResetEvent m_HostOpenEvent;
		/// <summary>
		/// Written on the host thread before m_HostOpenEvent is set. Open reads it only after
		/// waiting on that event.
		/// </summary>
		private ReturnCodes.enumRetCodes m_OpenStatus;

		/// <summary>
		/// Set to true by the constructor before the config read and then overwritten by the read
		/// when it succeeds.
		/// </summary>
		private bool m_AllowNetTcp;
		private bool m_AllowHttp;
		private bool m_AllowNamedPipes;
	}
}
