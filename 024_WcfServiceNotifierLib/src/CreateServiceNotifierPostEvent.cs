using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;
using System.Threading;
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
    public class CreateServiceNotifierPostEvent : IDisposable
    {
		/// <summary>
		/// 
		/// </summary>
		public CreateServiceNotifierPostEvent()
		{
			// Unlike the other constructors there is no try, so an exception from the thread-pool
			// calls reaches the caller.
			Trace.WriteLine("CreateServiceNotifierPostEvent::CreateServiceNotifierPostEvent() called");

			// Default Value of Concurrent Connections
			m_ServiceConnections = 100;

			// workaround to keep the threadpool alive
			// This function has problems waiting in 
			// the WaitOrTimerCallback clause , 
			// using ManualResetEvent is much safer.
			// It consumes one unused thread.
			ThreadPoolTimeoutWorkaround.DoWorkaround();

			// Adjust number of minimum threads in pool.  
			// This was in initial sample for perhaps the same problem totally dead threadpool
			ThreadPool.SetMinThreads(10, 10);

		}


		/// <summary>
		/// 
		/// </summary>
		public void Dispose()
		{
			Trace.WriteLine("CreateServiceNotifierPostEvent::Dispose() enter");
			Close();
			Trace.WriteLine("CreateServiceNotifierPostEvent::Dispose() leave");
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
		/// <param name="_bSynchrounous"></param>
		/// <returns></returns>
		public ReturnCodes.enumRetCodes Open(bool _bSynchrounous)
        {
			// Asynchronous callers get Success at once. Synchronous callers wait for the host
			// thread's result.
			ReturnCodes.enumRetCodes iStatus = ReturnCodes.enumRetCodes.Success;
			
			m_HostServiceCreate();
			if (_bSynchrounous)
            {
				// The open attempt sets this event whether it succeeds or fails, so the wait ends.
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
			Trace.WriteLine("CreateServiceNotifierPostEvent::Close() enter");
			m_HostServiceRelease();
			Trace.WriteLine("CreateServiceNotifierPostEvent::Close() leave");
        }


		/// <summary>
		/// 
		/// </summary>
		private void t_HostService()
        {
			bool bExitLoop = false;
			int nWaitObject = 0;
			while (!bExitLoop)
            {
				// Exit (index 0) is returned before Start when both are signaled. Start fires only
				// once, from its initial signaled state.
				nWaitObject = EventWaitHandle.WaitAny(m_HostServiceWO);
				if (nWaitObject == (int)enumThreadHostServiceEvents.Start)
				{
					try { m_HostServiceOpen(); }
					catch (Exception) { }
				} 
				else if (nWaitObject == (int)enumThreadHostServiceEvents.Exit)
				{
					// Closing runs on the host thread; the loop then ends, so Join in
					// m_HostServiceRelease returns.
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
			Exit,
			Start,
			NumEvents
		};


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceCreate()
		{
			m_HostOpenEvent = new ManualResetEvent(false);
			m_HostServiceWO = new AutoResetEvent[(int)enumThreadHostServiceEvents.NumEvents];
			m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] = new AutoResetEvent(false);
			// Created signaled so the new thread opens the host without further calls.
			m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] = new AutoResetEvent(true);
			m_HostServiceThread = new Thread(this.t_HostService);
			m_HostServiceThread.Start();
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceRelease()
		{
			if (m_HostServiceThread != null && m_HostServiceThread.IsAlive)
			{
				// Join has no timeout and returns after the host has been closed or aborted.
				m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
				m_HostServiceThread.Join();
			}
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceOpen()
		{
			// Becomes Success only once the pipe host has opened.
			m_OpenStatus = ReturnCodes.enumRetCodes.Failure;

			string sMsg;
			try
			{
				if (m_AllowNamedPipes)
				{
					NetNamedPipeBinding netNamedPipeNotifier = new NetNamedPipeBinding();

					netNamedPipeNotifier.Security.Mode = NetNamedPipeSecurityMode.None;
					netNamedPipeNotifier.SendTimeout = TimeSpan.FromSeconds(5);
					netNamedPipeNotifier.ReceiveTimeout = TimeSpan.FromSeconds(5);
					// Unlike the dynamic notifier, this pipe binding raises the message and array
					// size limits.
					netNamedPipeNotifier.MaxReceivedMessageSize = 700000;
					netNamedPipeNotifier.ReaderQuotas.MaxArrayLength = 700000;

					m_HostService = new ServiceHost(typeof(ServiceNotifierPostEvent));
					string uriNotifierNamedPipes = @"net.pipe://localhost/ServiceNotifierPostEvent";
					m_HostService.AddServiceEndpoint(typeof(IServiceNotifierPostEvent), MonoWcfWorkaround.Binding(netNamedPipeNotifier), MonoWcfWorkaround.Address(uriNotifierNamedPipes));

					// Adjust Concurrency
					ServiceThrottlingBehavior throttleNotifierNamedPipes = new ServiceThrottlingBehavior();
					throttleNotifierNamedPipes.MaxConcurrentSessions = m_ServiceConnections;
					throttleNotifierNamedPipes.MaxConcurrentCalls = m_ServiceConnections;
					m_HostService.Description.Behaviors.Add(throttleNotifierNamedPipes);

					// If Open throws, the catch logs it and the status stays Failure.
					m_HostService.Open();
					m_OpenStatus = ReturnCodes.enumRetCodes.Success;
				}
			}
			catch (Exception exception)
			{
				sMsg = string.Format("CreateServiceNotifierPostEvent catch (Exception e)\n{0}", exception.Message);
				Trace.WriteLine(sMsg);
			}
			// Set outside the try, so a synchronous Open is released whether or not the host
			// opened.
			m_HostOpenEvent.Set();
		}


		/// <summary>
		/// 
		/// </summary>
		protected void m_HostServiceClose()
		{
			if (m_HostService != null)
			{
				// A faulted host is aborted, since Close would not succeed on it. Any other state
				// gets a normal Close.
				if (m_HostService.State == CommunicationState.Faulted)
					m_HostService.Abort();
				else
					m_HostService.Close();
			}
		}


		private int m_ServiceConnections;

		private ServiceHost m_HostService;

		private Thread m_HostServiceThread;
		private AutoResetEvent[] m_HostServiceWO;
		private ManualResetEvent m_HostOpenEvent;
		private ReturnCodes.enumRetCodes m_OpenStatus;

		private bool m_AllowNetTcp;
		private bool m_AllowHttp;
		/// <summary>
		/// The only switch that is true; m_HostServiceOpen hosts nothing without it.
		/// </summary>
		private bool m_AllowNamedPipes = true;
	}
}
