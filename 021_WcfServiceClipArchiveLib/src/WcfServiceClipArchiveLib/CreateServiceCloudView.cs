/*
 * Hosts a cloud-view service over the TCP, HTTP and named-pipe transports the configuration file
 * allows, but only when its CloudViewEnable flag is set. The constructor loads network settings
 * and passes the database connection and upload path to the CloudViewManager singleton. Open
 * starts a host thread whose initially signaled Start event makes it build and open the
 * ServiceHost, record m_OpenStatus and set m_HostOpenEvent. Close signals Exit and joins the
 * thread, which closes or aborts the host and then disposes the manager.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

using System.ServiceModel;
using System.ServiceModel.Channels;

using M = ManagedVariant;
using RC = _calnoTo.ReturnCodes;
using SWC = _calnoTo.WcfConnection;
using WCFCV = WcfServiceCloudView;
using WCFCON = WcfConnectionLib.ConnectService;


namespace WcfServiceClipArchiveLib
{
public class CreateServiceCloudView
{
	/// <summary>
	/// Values index m_HostServiceWO and match WaitAny results; Exit at index 0 wins when both
	/// events are signaled.
	/// </summary>
	internal enum enumThreadHostServiceEvents
	{
		Exit = 0,
		Start,
		NumEvents
	}

	#region Private member data

	// Settings from configuration file
	private bool m_CloudViewEnable;
	private bool m_AllowNetTcp;
	private bool m_AllowHttp;
	private bool m_AllowNamedPipes;
	private int m_NetTcpPort;
	private int m_HttpPort;
	private int m_MaxConnections;
	/// <summary>
	/// MaxConnections times 100; a value of 20 gives 2000 for the TCP connection limit and for both
	/// throttle limits.
	/// </summary>
	private int m_ServiceConnections;
	private int m_WcfTimeout;
	private string m_XmlFilePath;
	private string m_XmlFileName;

	// HostService and thread
	private ServiceHost m_HostService;
	/// <summary>
	/// Set only once a host is being built, so m_HostServiceClose disposes the manager only after
	/// such an attempt.
	/// </summary>
	private WCFCV.CloudViewManager m_CloudViewManager;
	private Thread m_HostServiceThread;
	private AutoResetEvent[] m_HostServiceWO;
	private System.Threading.ManualResetEvent m_HostOpenEvent;
	/// <summary>
	/// Written on the host thread before m_HostOpenEvent is set, and read by Open only after
	/// waiting on that event.
	/// </summary>
	private RC.enumRetCodes	m_OpenStatus;

	#endregion

	#region Public constructor

	/// <summary>
	/// Failures while loading settings are only traced. CloudViewEnable then stays false, so Open
	/// reports Failure.
	/// </summary>
	public CreateServiceCloudView(
		string _XmlFilePath,
		string _XmlFileName
	)
	{
		string	sMsg;
		int		iStatus;
		string	sFilePathName;
		System.Guid	guFile = Guid.Empty;

		try
		{
			MicrosoftWorkAround.ThreadPoolTimeoutWorkaround.DoWorkaround();
			System.Threading.ThreadPool.SetMinThreads(10, 10);

			//--- Load configuration data
			m_XmlFilePath = _XmlFilePath;
			m_XmlFileName = _XmlFileName;
			sFilePathName = System.IO.Path.Combine(m_XmlFilePath, m_XmlFileName);
			sMsg = string.Format("CreateServiceCloudView::CreateServiceCloudView() ConfigFile = {0}",
					sFilePathName);
			System.Diagnostics.Trace.WriteLine(sMsg);

			WCFCON.ConnectServiceConfigFile	ufCfg = new WCFCON.ConnectServiceConfigFile();
			if (ufCfg.Connect() == SWC.enumWcfConnectionStatus.Connected)
			{
				// Status 0 means the file opened and guFile names it. Otherwise nothing is read,
				// but the connection is still disconnected.
				iStatus = ufCfg.Open(sFilePathName, ref guFile);
				if (iStatus == 0)
				{
					m_CloudViewEnable = Convert.ToBoolean((int)ufCfg.GetValue(guFile, "\\Global", "CloudViewEnable", ref iStatus));
					// Network settings are read only when the CloudViewEnable read itself
					// succeeded and returned nonzero.
					if ((iStatus == 0) && (m_CloudViewEnable == true))
					{
						m_NetTcpPort = (int)ufCfg.GetValue(guFile, "\\Network", "NetTcpPort", ref iStatus);
						m_HttpPort = (int)ufCfg.GetValue(guFile, "\\Network", "HttpPort", ref iStatus);
						m_AllowNetTcp = Convert.ToBoolean((int)ufCfg.GetValue(guFile, "\\Network", "AllowNetTcp", ref iStatus));
						m_AllowHttp = Convert.ToBoolean((int)ufCfg.GetValue(guFile, "\\Network", "AllowHttp", ref iStatus));
						m_AllowNamedPipes = Convert.ToBoolean((int)ufCfg.GetValue(guFile, "\\Network", "AllowNamedPipes", ref iStatus));
						m_MaxConnections = (int)ufCfg.GetValueEx(guFile, "\\Network", "MaxConnections", new M.Variant(20), ref iStatus);
						m_WcfTimeout = (int)ufCfg.GetValueEx(guFile, "\\Network", "WcfTimeout", new M.Variant(5), ref iStatus);
						m_ServiceConnections = m_MaxConnections * 100;
						// The database connection and upload path go straight onto the
						// CloudViewManager singleton, so they are in place before the
						// ServiceCloudView host opens.
						WCFCV.CloudViewManager.Instance.DBConnection = (string)ufCfg.GetValue(guFile, "\\CloudView", "DBConnection", ref iStatus);
						WCFCV.CloudViewManager.Instance.UploadPath = (string)ufCfg.GetValue(guFile, "\\CloudView", "UploadPath", ref iStatus);
						ufCfg.Close(guFile);
					}

					sMsg = string.Format("CreateServiceCloudView::CreateServiceCloudView() CloudViewEnable = {0}",
													m_CloudViewEnable.ToString());
					System.Diagnostics.Trace.WriteLine(sMsg);
				}
				// Reached only when Connect succeeded; an exception from a read above jumps to the
				// catch and skips this cleanup.
				ufCfg.Disconnect();
				ufCfg.Dispose();
			}
			else
				throw new InvalidOperationException("File does not exist");
		}
		catch (Exception ex)
		{
			sMsg = string.Format("CreateServiceCloudView::CreateServiceCloudView() Exception = {0}",
						ex.Message);
			System.Diagnostics.Trace.WriteLine(sMsg);
		}
	}

	#endregion

	#region Dispose Pattern

	/// <summary>
	/// The class does not declare IDisposable, so a using statement cannot call this; callers
	/// invoke Dispose or Close directly. Repeated calls do nothing more once the host thread has
	/// ended.
	/// </summary>
	public void Dispose()
	{
		string	sMsg;

		try
		{
			System.Diagnostics.Trace.WriteLine("CreateServiceCloudView::Dispose() enter");

			Close();
			
			System.Diagnostics.Trace.WriteLine("CreateServiceCloudView::Dispose() leave");
		}
		catch (Exception ex)
		{
			sMsg = string.Format("CreateServiceClipArchive::Dispose() Exception = {0}",
						ex.Message);
			System.Diagnostics.Trace.WriteLine(sMsg);
		}
	}	

	#endregion

	#region Public Properties

	public bool CloudViewEnable
	{
		get { return (m_CloudViewEnable); }
	}

	public bool AllowNetTcp
	{
		get { return (m_AllowNetTcp); }
	}

	public bool AllowHttp
	{
		get { return (m_AllowHttp); }
	}

	public bool AllowNamedPipes
	{
		get { return (m_AllowNamedPipes); }
	}

	public Int32 NetTcpPort
	{
		get { return (m_NetTcpPort); }
	}

	public Int32 HttpPort
	{
		get { return (m_HttpPort); }
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// A disabled service returns Failure before any thread or event exists, which makes a later
	/// Close a no-op. Otherwise, with _bSynchrounous false it returns Success without waiting; with
	/// true it returns the host thread's result.
	/// </summary>
	public RC.enumRetCodes Open(bool _bSynchrounous)
	{
		RC.enumRetCodes OpenStatus = RC.enumRetCodes.Success;

		if(!m_CloudViewEnable)
		{
			// Service is disabled in set up
			return(RC.enumRetCodes.Failure);
		}
		
		//--- Create host service
		m_HostServiceCreate();
		if (_bSynchrounous)
		{
			// wait for event to be signaled
			m_HostOpenEvent.WaitOne();
			OpenStatus = m_OpenStatus;
		}
		return (OpenStatus);
	}

	public void Close()
	{
		System.Diagnostics.Trace.WriteLine("CreateServiceCloudView::Close() enter");

		//--- Close  host service
		m_HostServiceRelease();
		
		System.Diagnostics.Trace.WriteLine("CreateServiceCloudView::Close() leave");
	}

	#endregion
	
	#region HostService thread
	
	private void t_HostService()
	{
		bool	bExit = false;
		int		iEvent = 0;

		while (!bExit)
		{
			// Start fires only once because it is auto-reset; after the open attempt the loop just
			// waits for Exit.
			iEvent = WaitHandle.WaitAny(m_HostServiceWO);

			if (iEvent == (int)enumThreadHostServiceEvents.Start)
			{
				try
				{
					m_HostServiceOpen();
				}
				catch (Exception)
				{
				}
			}
			else if (iEvent == (int)enumThreadHostServiceEvents.Exit)
			{
				m_HostServiceClose();
				bExit = true;
			}
		}
	}

	protected void m_HostServiceCreate()
	{
		// ManualResetEvent to create event to monitor if host open
		m_HostOpenEvent = new System.Threading.ManualResetEvent(false); 

		m_HostServiceWO = new AutoResetEvent [(int)enumThreadHostServiceEvents.NumEvents];
		m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] =
					 new AutoResetEvent(false);
		// Initially signaled, so the thread's first wait returns Start and opening begins
		// immediately.
		m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] =
					 new AutoResetEvent(true);

		// Start HostService thread
		m_HostServiceThread = new Thread(new ThreadStart(t_HostService));
		m_HostServiceThread.Start();
	}
	
	protected void m_HostServiceRelease()
	{
		string	sMsg;

		try
		{
			if (m_HostServiceThread != null  &&  m_HostServiceThread.IsAlive)
			{
				//--- Exit thread and wait for it to terminate
				m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
				// No timeout, so this waits for as long as the host close and the manager disposal
				// take.
				m_HostServiceThread.Join();
			}
		}
		catch (Exception ex)
		{
			sMsg = string.Format("CreateServiceCloudView::m_HostServiceRelease() Exception = {0}",
						ex.Message);
			System.Diagnostics.Trace.WriteLine(sMsg);
		}
	}
	
	protected void m_HostServiceOpen()
	{
		m_OpenStatus = RC.enumRetCodes.Failure;
		string	sMsg;
		string	sUri;

		try
		{
			// With no transport allowed, neither the manager nor the host is touched, and the
			// status stays Failure.
			if((m_AllowNetTcp) || (m_AllowHttp) || (m_AllowNamedPipes))
			{
				// Taken before the host is created, so the manager is still disposed at exit if
				// building or opening the host throws.
				m_CloudViewManager = WcfServiceCloudView.CloudViewManager.Instance;
				m_HostService = new ServiceHost(typeof(WCFCV.ServiceCloudView));
				if(m_AllowNetTcp)
				{
					NetTcpBinding TcpBind = new NetTcpBinding();
					TcpBind.Security.Mode = SecurityMode.None;
					if (TcpBind.ReliableSession != null) TcpBind.ReliableSession.Enabled = true;
					if (TcpBind.ReliableSession != null) TcpBind.ReliableSession.Ordered = true;
					TcpBind.PortSharingEnabled = true;
					TcpBind.SendTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
					TcpBind.ReceiveTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
					TcpBind.MaxReceivedMessageSize = 700000;
					TcpBind.ReaderQuotas.MaxArrayLength = 700000;
					TcpBind.MaxConnections = m_ServiceConnections;

					sUri = string.Format("net.tcp://localhost:{0}/ServiceCloudView", m_NetTcpPort.ToString() );
					m_HostService.AddServiceEndpoint(typeof(WCFCV.IServiceCloudView), MicrosoftWorkAround.MonoWcfWorkaround.Binding(TcpBind), MicrosoftWorkAround.MonoWcfWorkaround.Address(sUri));
				}

				if(m_AllowHttp)
				{
					WSHttpBinding WSHttp = new WSHttpBinding();
					WSHttp.Security.Mode = SecurityMode.None;
					if (WSHttp.ReliableSession != null) WSHttp.ReliableSession.Enabled = true;
					WSHttp.UseDefaultWebProxy = false;
					WSHttp.SendTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
					WSHttp.ReceiveTimeout = TimeSpan.FromSeconds(m_WcfTimeout);
					// MTOM sends binary content as raw MIME parts instead of base64 text; HTTP
					// also allows 800000 bytes against 700000 for the other transports.
					WSHttp.MessageEncoding = WSMessageEncoding.Mtom;
					WSHttp.MaxReceivedMessageSize = 800000;
					WSHttp.ReaderQuotas.MaxArrayLength = 800000;

					sUri = string.Format("http://localhost:{0}/ServiceCloudView", m_HttpPort.ToString() );
					m_HostService.AddServiceEndpoint(typeof(WCFCV.IServiceCloudView), MicrosoftWorkAround.MonoWcfWorkaround.Binding(WSHttp), MicrosoftWorkAround.MonoWcfWorkaround.Address(sUri));
				}

				if(m_AllowNamedPipes)
				{
					NetNamedPipeBinding netPipeBind = new NetNamedPipeBinding();
					netPipeBind.Security.Mode = NetNamedPipeSecurityMode.None;
					// Named pipes use a fixed 5 seconds rather than m_WcfTimeout.
					netPipeBind.SendTimeout = TimeSpan.FromSeconds(5);
					netPipeBind.ReceiveTimeout = TimeSpan.FromSeconds(5);
					netPipeBind.MaxReceivedMessageSize = 700000;
					netPipeBind.ReaderQuotas.MaxArrayLength = 700000;

					sUri = "net.pipe://localhost/ServiceCloudView";
					m_HostService.AddServiceEndpoint(typeof(WCFCV.IServiceCloudView), MicrosoftWorkAround.MonoWcfWorkaround.Binding(netPipeBind), MicrosoftWorkAround.MonoWcfWorkaround.Address(sUri));
				}

				System.ServiceModel.Description.ServiceThrottlingBehavior throttle =
					new System.ServiceModel.Description.ServiceThrottlingBehavior();
				throttle.MaxConcurrentSessions = m_ServiceConnections;  // Maximum number of Sessions
				throttle.MaxConcurrentCalls = m_ServiceConnections;		// Maximum number of calls
				m_HostService.Description.Behaviors.Add(throttle);

				//--- Open host service
				m_HostService.Open();

				// Only reached when Open returned normally; any exception keeps the Failure set at
				// the top.
				m_OpenStatus = RC.enumRetCodes.Success;
			}
		}
		catch (Exception e)
		{
				sMsg = string.Format("CreateServiceCloudView::Open() catch (Exception e)\n{0}", 
							e.ToString());
				System.Diagnostics.Trace.WriteLine(sMsg);
		}
		// Set on every path so a synchronous Open is released whether or not the host opened.
		m_HostOpenEvent.Set();
	}
	
	protected void m_HostServiceClose()
	{
		// Close if open
		if (m_HostService != null)
		{
			// A Faulted host cannot close gracefully and is aborted; other states get a normal
			// Close.
			if (m_HostService.State == CommunicationState.Faulted)
				m_HostService.Abort();
			else
				m_HostService.Close();
		}
		// Disposes the shared singleton after the host is down, so the same instance serves only
		// this host's lifetime.
		if (m_CloudViewManager != null)
			m_CloudViewManager.Dispose();
	}
	
	#endregion
}
}
