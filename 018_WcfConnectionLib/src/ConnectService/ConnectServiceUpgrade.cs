/*
 * Wraps a remote upgrade service that is reached over either NetTcp or WsHttp, chosen by the
 * connection type given to the constructor. Every public call needs Connected status, holds
 * m_ProxyLock during the remote call and sends it to whichever proxy matches the type; any
 * exception is traced and the status is reported as ConnectionLost. The connect overrides build
 * the endpoint, open the proxy, call I_ConnectionStatus and then I_Subscribe. Events the service
 * posts arrive through the NetTcp callback or are polled for WsHttp in v_TestConnection. They are
 * queued and then delivered one by one to OnPostEventHandler subscribers on a handler thread,
 * which the constructor starts and Dispose stops.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using _calnoTo.WcfConnection;
using MicrosoftWorkAround;



namespace WcfConnectionLib.ConnectService {

	/// <summary>
	/// Implementing the NetTcp callback interface lets v_ConnectNetTcp pass this object as the
	/// duplex InstanceContext, so the service's I_OnEventPosted calls land on this instance.
	/// </summary>
	public class ConnectServiceUpgrade : ConnectServiceBase, ServiceUpgradeNetTcp.IServiceUpgradeNetTcpCallback {

		// ==== Private Events ====  

		private UpgradePostEventHandler m_PostEventHandler;

		// ==== Private Data ====  

		private bool							m_bDispose;
		/// <summary>
		/// Only the proxy that matches m_WcfConnectionType is created by the connect overrides, and
		/// each call picks the proxy by that same type, so the other proxy is not touched.
		/// </summary>
		private ServiceUpgradeNetTcp.ServiceUpgradeNetTcpClient		m_ProxyUpgradeNetTcp;
		private ServiceUpgradeWsHttp.ServiceUpgradeWsHttpClient		m_ProxyUpgradeWsHttp;

		// == Post Event Call Handler ==
		private Thread				m_CallHandlerThread;
		/// <summary>
		/// Indexed by enumThreadCallHandlerEvents; when several handles are signalled, WaitAny
		/// returns the lowest index, so Exit at index 0 wins over a pending Start.
		/// </summary>
		private AutoResetEvent[]		m_CallHandlerWO;
		/// <summary>
		/// Shared between the threads that post events and the handler thread; every access locks
		/// on the queue object itself.
		/// </summary>
		private Queue<EventArgsUpgradePostEvent>	m_CallHandlerEvents;
		private enum enumThreadCallHandlerEvents {
			Exit			= 0,						// Exit Thread
			Start			= 1,						// Start Process
			/// <summary>
			/// Count of the real signals, used to size m_CallHandlerWO (2 here).
			/// </summary>
			NumEvents		= (Start + 1),				// Number of Actions

		}



		// ==== Public Events ====  

		public event UpgradePostEventHandler OnPostEventHandler {
			// Synchronized on an instance accessor locks on this, so concurrent subscribe and
			// unsubscribe calls do not lose each other's delegate combination.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_PostEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_PostEventHandler -= value;
			}
		}



		/****
		// Construct
		 ****/

		public ConnectServiceUpgrade( string _ComputerName, System.Net.IPAddress _DeviceIPAddress, int _NetTcpPort, int _HttpPort, enumWcfConnectionType _WcfConnectionType,
								int _SendTimeout ) :
			base( _ComputerName, _DeviceIPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0, "CS_Upgrade" ) {
			DiagName			= " Upgrade";

			m_ServiceNameNetTcp = "ServiceUpgradeNetTcp";
			m_ServiceNameWsHttp = "ServiceUpgradeWsHttp";

			// == Post Event Call Handler ==
			m_CallHandlerCreate();

		}



		/****
		// Dispose
		 ****/

		public override void Dispose() {

			try {

				try {
					// Makes a repeated Dispose skip stopping the thread again; the handler thread
					// also reads this flag and stops dequeuing once it is set.
					if (m_bDispose == false) {
						m_bDispose = true;
						// == Post Event Call Handler ==
						m_CallHandlerRelease();
					}
				} catch (InvalidOperationException) {
				}

				// Call base class Dispose()
				base.Dispose();

			} catch (Exception e) {
				string s = string.Format("ConnectServiceBase::Dispose() catch (Exception e)\n{0}", e .ToString());
				System.Diagnostics.Trace.WriteLine(s);
			}

		}



		/****
		// ConnectionStatus
		 ****/

	public int ConnectionStatus() {
		// Stays 1 when the remote call throws or the connection type is neither NetTcp nor Http,
		// so 1 also serves as the failure value.
		int				Ret			= 1;


		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {
			
			string s;

			try {

				// Lock during Call
				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					Ret	= m_ProxyUpgradeNetTcp.I_ConnectionStatus();
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					Ret	= m_ProxyUpgradeWsHttp.I_ConnectionStatus();
				}

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::ConnectionStatus() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				// The exception is not rethrown, so the caller sees only the default return value,
				// while the status change lets later calls throw "Not connected".
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

			return Ret;
		}
	}



	/****
	// CreateFile
	 ****/

	public Guid CreateFile( string _FilePath, string _FileName, ref int _RetCode ) {
		string s;
		// Guid.Empty comes back when the call fails; otherwise the returned Guid is the key that
		// TransferFile and CloseFile take.
		Guid Response		= Guid.Empty;

		// Preset to 1 before any check, so a failed or skipped call leaves 1, and only a completed
		// service call overwrites it through ref.
		_RetCode			= 1;

		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {

			// Lock during Call
			try {

				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					Response	= m_ProxyUpgradeNetTcp.I_CreateFile( _FilePath, _FileName, ref _RetCode );
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					Response	= m_ProxyUpgradeWsHttp.I_CreateFile( _FilePath, _FileName, ref _RetCode );
				}

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::CreateFile() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

		}

		return Response;

	}




	/****
	// TransferFile
	 ****/

	public void TransferFile( Guid _Key, Byte[] _FileData, ref int _RetCode ) {
		string s;

		// Same convention as CreateFile: 1 unless the service writes a code back.
		_RetCode			= 1;

		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {

			// Lock during Call
			try {

				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					    m_ProxyUpgradeNetTcp.I_TransferFile( _Key, _FileData, ref _RetCode );
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					    m_ProxyUpgradeWsHttp.I_TransferFile( _Key, _FileData, ref _RetCode );
				}

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::TransferFile() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

		}

	}



	/****
	// CloseFile
	 ****/

	public void CloseFile( Guid _Key, ref int _RetCode ) {
		string s;

		_RetCode			= 1;

		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {

			// Lock during Call
			try {

				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					    m_ProxyUpgradeNetTcp.I_CloseFile( _Key, ref _RetCode );
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					    m_ProxyUpgradeWsHttp.I_CloseFile( _Key, ref _RetCode );
				}

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::CloseFile() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

		}

	}



	/****
	// ExecuteFile
	 ****/

	public int ExecuteFile( string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitorProcess,
							int  _MonitorTimeout, ref int _RetCode ) {
		string s;
		// Returned as 0 when the call fails or is not made.
		int	ProcessId		= 0;


		_RetCode			= 1;

		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {

			// Lock during Call
			try {

				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					ProcessId	= m_ProxyUpgradeNetTcp.I_ExecuteFile( _FilePath, _FileName, _CmndLineParam, _bMonitorProcess, _MonitorTimeout, ref _RetCode );
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					ProcessId	= m_ProxyUpgradeWsHttp.I_ExecuteFile( _FilePath, _FileName, _CmndLineParam, _bMonitorProcess, _MonitorTimeout, ref _RetCode );
				}

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::ExecuteFile() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

		}

		return ProcessId;
	}



	/****
	// RebootEngine
	 ****/

	public void RebootEngine( ref int _RetCode ) {
		string s;

		_RetCode			= 1;

		if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
			throw new InvalidOperationException("Not connected to service");
		} else {

			// Lock during Call
			try {

				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) {
					    m_ProxyUpgradeNetTcp.I_RebootEngine();
				} else if (m_WcfConnectionType == enumWcfConnectionType.Http) {
					    m_ProxyUpgradeWsHttp.I_RebootEngine();
				}

				// The reboot call returns no code, so 0 is set here only when the call returned
				// without throwing; any exception skips this and leaves 1.
				_RetCode	= 0;

			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::RebootEngine() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
				m_ConnectionUpdate(enumWcfConnectionStatus.ConnectionLost);
			} finally {
				Monitor .Exit(m_ProxyLock);
			}

		}

	}



		/****
		// I_OnEventPosted - Call by event Post
		// Signal one Post Event Handler request in thread
		 ****/

		public void I_OnEventPosted( int _EventId, byte[] _EventData ) {
			string s;

			// Post Event Data
			try {
				// Queue Posted Event Data
				if (m_CallHandlerEvents != null) {
					// Enqueue under the queue lock because the handler thread dequeues from the
					// same queue.
					lock (m_CallHandlerEvents) {
						m_CallHandlerEvents .Enqueue(new EventArgsUpgradePostEvent(_EventId, _EventData));
					}
				// Signal Call Handler thread to call Handler
					if (m_CallHandlerThread != null) {
						// Several posts before the handler wakes collapse into one auto-reset
						// signal; t_CallHandler makes up for this by signalling itself again while
						// the queue is not empty.
						m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Start].Set();
					}
				}
			} catch (Exception e) {
				s		= string.Format("ConnectServiceUpgrade::I_OnEventPosted() Exception = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
			}

		}



		/****
		// I_OnWatchDog
		 ****/

          public void I_OnWatchDog() {

          }



		// ==== Private functions ====


		/****
		// v_ConnectNetTcp - Cast to Upgrade NetTcp proxy
		 ****/

		protected override enumWcfConnectionStatus v_ConnectNetTcp( TimeSpan _ConnectionTO ) {
			string		s1;
			string		s;
			bool		bLockTaken	= false;

			enumWcfConnectionStatus Ret = enumWcfConnectionStatus.UnableToConnect;

			try {

				if (m_IPAddress != null) {
					lock (m_IPAddress) {
						// The address object is locked while it is turned into text; with no
						// address, the computer name below is used as the host instead.
						s1		= string.Format("net.tcp://{0}:{1}/{2}", m_IPAddress.ToString( ), m_NetTcpPort, m_ServiceNameNetTcp);
					}
				} else {
					s1		= string.Format("net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);
				}

				var EndPoint = new EndpointAddress(s1);

				// The second argument turns on reliable sessions; security stays off.
				NetTcpBinding Binding = new NetTcpBinding(SecurityMode.None, true);
				Binding.Security.Mode   = SecurityMode.None;
				Binding.OpenTimeout     = _ConnectionTO;
				// Only the open timeout follows _ConnectionTO; the send and close timeouts are
				// fixed at 5 s and 2 s here.
				Binding.SendTimeout     = TimeSpan.FromSeconds(5);
				Binding.CloseTimeout    = TimeSpan.FromSeconds(2);

				// Ties the duplex channel to this object so that service callbacks reach
				// I_OnEventPosted and I_OnWatchDog.
				InstanceContext InstConext = new System.ServiceModel.InstanceContext(this);

				// Open proxy
				Monitor .Enter(m_ProxyLock, ref bLockTaken);
					m_ProxyUpgradeNetTcp	= new ServiceUpgradeNetTcp.ServiceUpgradeNetTcpClient(InstConext, MonoWcfWorkaround.Binding(Binding), MonoWcfWorkaround.Address(EndPoint));

					if (m_ProxyUpgradeNetTcp != null) {
						// Shares the opened proxy with the base class through m_ProxyBase.
						m_ProxyBase			= m_ProxyUpgradeNetTcp;
						// Open Proxy
						m_ProxyUpgradeNetTcp.Open();
						// ConnectionStatus call before Subscribe
						m_ProxyUpgradeNetTcp.I_ConnectionStatus();
						// Subscribe for events
						m_ProxyUpgradeNetTcp.I_Subscribe();
						// Reached only when Open, the status call and I_Subscribe all succeed; a
						// throw from any of them leaves UnableToConnect.
						Ret					= enumWcfConnectionStatus.Connected;
					}

			} catch (Exception e) {
				// A proxy that got as far as Opened before a later step failed is closed; a proxy
				// in any other state is left as it is.
				if (m_ProxyUpgradeNetTcp != null && m_ProxyUpgradeNetTcp .State == System.ServiceModel.CommunicationState.Opened) {
					m_ProxyUpgradeNetTcp.Close();
				}
				s		= string.Format("ConnectServiceUpgrade::v_ConnectNetTcp() catch (Exception) = {0}", e.Message);
				System .Diagnostics .Trace .WriteLine(s);
			} finally {
				// bLockTaken is false when an exception came before Monitor.Enter, such as a bad
				// endpoint string, so Exit is only called when the lock is held.
				if (bLockTaken) {
					Monitor .Exit(m_ProxyLock);
				}
			}


			return Ret;
		}



		/****
		// v_ConnectHttp - Cast to Upgrade Http proxy
		 ****/

		protected override enumWcfConnectionStatus v_ConnectHttp( TimeSpan _ConnectionTO ) {
			string		s1;
			string		s;
			bool		bLockTaken	= false;

			enumWcfConnectionStatus Ret = enumWcfConnectionStatus.UnableToConnect;

			try {

				if (m_IPAddress != null) {
					lock (m_IPAddress) {
						s1		= string.Format("http://{0}:{1}/{2}", m_IPAddress.ToString( ), m_HttpPort, m_ServiceNameWsHttp);
					}
				} else {
					s1		= string.Format("http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);
				}

				var EndPoint = new EndpointAddress(s1);

				// No InstanceContext is passed for WsHttp, so there are no callbacks;
				// v_TestConnection polls for events instead.
				WSHttpBinding Binding = new WSHttpBinding(SecurityMode.None, true);
				// Requests go straight to the device instead of through the system's default web
				// proxy.
				Binding.UseDefaultWebProxy	= false;
				Binding.OpenTimeout			= _ConnectionTO;
				Binding.SendTimeout			= TimeSpan.FromSeconds(5);
				Binding.CloseTimeout		= TimeSpan.FromSeconds(2);

				// Open
				Monitor .Enter(m_ProxyLock, ref bLockTaken);
					m_ProxyUpgradeWsHttp		= new ServiceUpgradeWsHttp.ServiceUpgradeWsHttpClient(MonoWcfWorkaround.Binding(Binding), MonoWcfWorkaround.Address(EndPoint));
					if (m_ProxyUpgradeWsHttp != null) {
						m_ProxyBase				= m_ProxyUpgradeWsHttp;
						// Open Proxy
						m_ProxyUpgradeWsHttp.Open();
						// ConnectionStatus call before Subscribe
						m_ProxyUpgradeWsHttp.I_ConnectionStatus();
						// Subscribe for events
						m_ProxyUpgradeWsHttp.I_Subscribe();
						Ret					= enumWcfConnectionStatus.Connected;
					}

			} catch (Exception e) {
				if (m_ProxyUpgradeWsHttp != null && m_ProxyUpgradeWsHttp .State == System.ServiceModel.CommunicationState.Opened) {
					m_ProxyUpgradeWsHttp.Close();
				}
				s		= string.Format("ConnectServiceUpgrade::v_ConnectHttp() catch (Exception) = {0}", e .Message);
				System .Diagnostics .Trace .WriteLine(s);
			} finally {
				if (bLockTaken) {
					Monitor .Exit(m_ProxyLock);
				}
			}

			return Ret;
		}


		/****
		// v_TestConnection
		 ****/

		protected override int v_TestConnection( ) {
			// WsHttp has no callback: fetch the events posted since the last test and queue them
			// as I_OnEventPosted does for NetTcp
			if (m_WcfConnectionType == enumWcfConnectionType.Http) {
				try {
					// The returned bytes hold a Variant whose fields are events; each event is
					// itself a Variant with the id in field 0 and the data in field 1.
					byte[] Events = m_ProxyUpgradeWsHttp.I_GetEvents();
					if (Events != null) {
						ManagedVariant.Variant vEvents = new ManagedVariant.Variant();
						vEvents.FromByteArray(Events);
						for (int i = 0; i < vEvents.GetNumFields(); i++) {
							ManagedVariant.Variant vEvent = (ManagedVariant.Variant)vEvents.GetField(i);
							// Sending polled events through I_OnEventPosted gives both transports
							// the same queue and handler thread.
							I_OnEventPosted((int)vEvent.GetField(0), (byte[])vEvent.GetField(1));
						}
					}
				} catch (Exception e) {
					// A polling failure is only traced, so the status check below still runs and
					// decides the result.
					System .Diagnostics .Trace .WriteLine(string.Format("ConnectServiceUpgrade::v_TestConnection() Exception = {0}", e .Message));
				}
			}
			// Call this class ConnectionStatus
			return ConnectionStatus();
		}



		/****
		// Post Event Handler - for Trigger
		 ****/

		// Create Call Handler
		private void m_CallHandlerCreate( ) {
            // Guards against making a second thread and second set of handles.
            if (m_CallHandlerThread == null) {

				// Create events used to kill Call Handler thread
				m_CallHandlerWO			= new AutoResetEvent[(int) enumThreadCallHandlerEvents.NumEvents];
				m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Exit	]	        = new AutoResetEvent(false);
				m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Start	]	        = new AutoResetEvent(false);

				// Create thread
				m_CallHandlerThread		= new Thread(t_CallHandler);

				// Start Call Handler thread
				m_CallHandlerThread		.Start();

				// Any I_OnEventPosted that arrives while this is still null skips queuing because
				// of its null check.
				m_CallHandlerEvents		= new Queue<EventArgsUpgradePostEvent>();
			}
		}

		// Release Call Handler
		private void m_CallHandlerRelease( ) {

			// Kill thread if running, by signaling exit
			if (m_CallHandlerThread != null) {
				// Exit makes the loop end, and Join waits for it; clearing the field afterwards
				// stops I_OnEventPosted from signalling Start.
				if (m_CallHandlerThread.IsAlive) {
					m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Exit	].Set();
					m_CallHandlerThread			.Join();
					m_CallHandlerThread			= null;
				}
			}

		}


		// Call Handler thread waits for events signal
		// signal type Start: posted call backs to application layer request handler
		// signal type Exit: thread exits
		private void t_CallHandler( ) {
			bool ExitThread			= false;
			TimeSpan ts;
			int	WaitRet;

			// With an infinite wait the thread wakes only on a signal, never on a timeout.
			ts						= TimeSpan.FromMilliseconds(Timeout.Infinite); 
			WaitRet					= 0;

			while (!ExitThread) {
				WaitRet				= System.Threading.WaitHandle.WaitAny(m_CallHandlerWO, ts);

				if (WaitRet == (int) enumThreadCallHandlerEvents.Start) {

					m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Start].Reset();
					EventArgsUpgradePostEvent Event = null;
					lock (m_CallHandlerEvents) {
						// Once Dispose has set the flag, queued events are left undelivered.
						if (m_bDispose == false && m_CallHandlerEvents.Count > 0) {
							Event = m_CallHandlerEvents.Dequeue();
						}
					}

					// The subscribers run outside the queue lock, so a slow handler does not block
					// threads that are posting new events.
					if (Event != null) {
						if (m_PostEventHandler != null) {
							m_PostEventHandler(this, Event);
						}
					}

					lock (m_CallHandlerEvents) {
						// One event is handled per wake-up; for example, with three events queued
						// under a single signal, this re-signals after the first and after the
						// second, and the third empties the queue.
						if (m_CallHandlerEvents.Count > 0) {
							m_CallHandlerWO[(int) enumThreadCallHandlerEvents.Start].Set();
						}
					}

				}
				
				// Exit Call Handler thread
				if (WaitRet == (int) enumThreadCallHandlerEvents.Exit) {
					// Exit is checked after Start, but WaitAny returns a single index, so one pass
					// handles only one of them.
					ExitThread = true;
				}
			}

		}



	}
}
