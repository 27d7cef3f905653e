/*
 * Represents the machine running the application as a clip source and is the root that holds the
 * engines and cloud views it finds. The config-path constructor first opens five self-hosted WCF
 * services; both constructors then connect a notifier client, subscribe to clip notifier events,
 * initialize local clips, and mark the source accessible and connected. NetworkingEnable attaches
 * the shared NetworkManagerLocal, which reports adapter changes and, once discovery is enabled,
 * discover responses that become Engine objects keyed by Id. Engines and cloud views found by
 * explicit lookup go into the same dictionaries. Public operations serialize on
 * LockPublicFunction, and NetworkingEnable must run before discovery or adapter queries do
 * anything.
 */
using System;
using System.Collections.Generic;
using _calnoTo;
using _calnoTo.DiscoveryMessages;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using NetworkAdapterApi;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using WcfServiceClipArchiveLib;
using WcfServiceConfigFileLib;
using WcfServiceNotifierLib;

namespace _torleLin {
	public class LocalComputer : SrcClipLocal {
		/// <summary>
		/// Notifier connection created in m_Init; its reference is also compared against the sender
		/// in m_OnConnectionStatusHandler.
		/// </summary>
		WcfConnectionLib.ConnectService.ConnectServiceNotifier m_ServiceNotifier;

		/// <summary>
		/// The five service hosts are set only by m_SelfHostedServicesCreate, so they stay null for
		/// the parameterless constructor; m_SelfHostedServicesRelease checks each for null.
		/// </summary>
		CreateServiceConfigFile    m_CreateServiceConfigFile;
		CreateServiceClipArchive   m_CreateServiceClipArchive;
		CreateServiceClip          m_CreateServiceClip;
		CreateServiceNotifier      m_CreateServiceNotifier;
		CreateServiceNotifierPostEvent m_CreateServiceNotifierPostEvent;

		/// <summary>
		/// Each of these four events is raised on its own new thread by an e_ dispatcher, and never
		/// once SrcConn_Shutdown is true.
		/// </summary>
		public event EngineNewEventHandler OnEngineNewHandler;
		public event AccessStatusEventHandler OnEngineAccessStatusHandler;
		public event AccessStatusEventHandler OnUpgradeAccessStatusHandler;
		public event EventHandler OnNetworkAdaptersChangedHandler;

		NotifierClientEvents m_NotifierClientEvents = null;
		/// <summary>
		/// Keyed by Engine.Id and filled by both discovery and EngineFindMessage; Dictionary.Add
		/// throws on a repeated Id, which the callers' catch blocks absorb.
		/// </summary>
		Dictionary<Guid,Engine> m_EngineDictionary;
		Dictionary<Guid,CloudView> m_CloudViewDictionary;
		bool m_bNetworkingEnabled;
		NetworkManagerLocal m_NetworkManagerLocal;
		bool m_bDiscoverEngines;
		/// <summary>
		/// Set by EngineDiscoverEnable and passed to i_DiscoverEnable; only read when discovery is
		/// first enabled.
		/// </summary>
		enumDiscoverBroadcast m_DiscoverBroadcast;
		/// <summary>
		/// Stays Auto until EngineDiscoverEnable sets it; every engine created from a discover
		/// response connects with this type.
		/// </summary>
		WcfConnection.enumWcfConnectionType m_DiscoverWcfConnectionType = WcfConnection.enumWcfConnectionType.Auto;

		Diagnostics m_Diag;
		bool m_DiagEnabled;

		/// <summary>
		/// Builds the source without opening self-hosted services; the m_Init result is discarded,
		/// so a failed notifier connection leaves a constructed object that was never marked
		/// accessible.
		/// </summary>
		public LocalComputer(bool _DiagEnabled) {
			m_DiagEnabled = _DiagEnabled;
			// Diagnostics must be set first because the override assigns m_Diag, which every catch
			// block in this class writes to.
			v_SrcBase_Diagnostics(new Diagnostics(_DiagEnabled, 0d, "Local Computer"));
			// A fresh Id per instance; it is the Id carried by this source's access status events.
			Id = Guid.NewGuid();
			ComputerName = Environment.MachineName;
			m_EngineDictionary   = new Dictionary<Guid, Engine>();
			m_CloudViewDictionary = new Dictionary<Guid, CloudView>();
			m_Init();
		}

		/// <summary>
		/// m_InitEx runs m_Init only when all five self-hosted services open, so one failed service
		/// leaves the source uninitialized without throwing.
		/// </summary>
		public LocalComputer(string _XmlConfigPath, string _XmlConfigFile, bool _DiagEnabled) {
			m_DiagEnabled = _DiagEnabled;
			v_SrcBase_Diagnostics(new Diagnostics(_DiagEnabled, 0d, "Local Computer"));
			Id = Guid.NewGuid();
			ComputerName = Environment.MachineName;
			m_EngineDictionary   = new Dictionary<Guid, Engine>();
			m_CloudViewDictionary = new Dictionary<Guid, CloudView>();
			m_InitEx(_XmlConfigPath,_XmlConfigFile);
		}

		/// <summary>
		/// Shutdown runs first so the network manager, engines and cloud views are stopped before
		/// any of them is disposed.
		/// </summary>
		public override void Dispose() {
			try {
				Shutdown();
				base.Dispose();

				if (m_NetworkManagerLocal != null) {
					m_NetworkManagerLocal.Dispose();
				}

				foreach (var eng in m_EngineDictionary.Values) {
					eng.Dispose();
				}

				foreach (var clouds in m_CloudViewDictionary.Values) {
					clouds.Dispose();
				}

				if (m_ServiceNotifier != null) m_ServiceNotifier.Dispose();
				if (m_NotifierClientEvents != null) m_NotifierClientEvents.Dispose();
				// Services are closed after the notifier client objects that connect to them are
				// disposed.
				m_SelfHostedServicesRelease();
				// Diagnostics are disposed last because every earlier step may report through
				// m_Diag.
				m_Diag.Dispose();
			} catch (Exception e) {
				var s = String.Format("Dispose() catch (Exception e)\n{0}", e.ToString());
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Also called from Dispose, so a caller that already shut down reaches this a second time;
		/// no flag guards it.
		/// </summary>
		public void Shutdown() {
			try {
				base.v_SrcConn_Shutdown();
				// The e_ dispatchers stop raising events while SrcConn_Shutdown is true, so app
				// handlers are not called during teardown.
				v_SrcConn_ServiceSendStatusEnable(false);

				if (m_NetworkManagerLocal != null) {
					m_NetworkManagerLocal.Shutdown();
				}

				foreach (var eng in m_EngineDictionary.Values) {
					eng.Shutdown();
				}

				foreach (var clouds in m_CloudViewDictionary.Values) {
					clouds.Shutdown();
				}
			} catch (Exception e) {
				var s = String.Format("m_Shutdown() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Receives statuses only because m_Init sets SendConnectionStatus on m_ServiceNotifier
		/// after subscribing.
		/// </summary>
		private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event) {
			var s = String.Format("OnConnectionStatusHandler() {0} ConnectionStatus({1}) = {2}",
				_Event.DiagName,_Event.WcfConnectionType,_Event.WcfConnectionStatus.ToString());
			m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, s);

			// A Connected status only grants access when it comes from m_ServiceNotifier, and the
			// method returns at once so no later status check runs. UnableToConnect (dropped) or
			// NotConnected (closed) from any sender withdraws access with init props set to false. Every
			// other status is only traced.
			if (Sender == m_ServiceNotifier && _Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected) {
				m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.Accessible,true);	// Entry to App
				return;
			}

			if (_Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.UnableToConnect || 
				_Event.WcfConnectionStatus == WcfConnection.enumWcfConnectionStatus.NotConnected) {
					m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.NotAccessible,false);
			}
		}

		/// <summary>
		/// Each case forwards the event unchanged by ref to v_SrcClip_NotifierEvent; any other Id
		/// is dropped. The cases mirror the IDs subscribed in m_NotifierClientCreate, so a new
		/// event needs both an I_EventAdd and a case here.
		/// </summary>
		private void m_On_NE_EventHandler(object Sender, EventArgs_NE _NotifierEvent) {
			switch ( _NotifierEvent.EventId) {
				// Retransmit these events from here
			case (int)enumNotifierEventIDs.ID_ClipNew: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipPercentComplete: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipComplete: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipCommentChange: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipDelete: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ExportClipsZipFileStatus: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ExportClipsZipFileAddStatus: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ExportClipsZipFileCopyStatus: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ExportClipsZipFileCopyPercent: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;

			case (int)enumNotifierEventIDs.ID_ExportClipsZipFileAddPercent: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;

			case (int)enumNotifierEventIDs.ID_ClipArchiveFoldersChanged: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;
			case (int)enumNotifierEventIDs.ID_ClipGroupCommentChange: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;

			case (int)enumNotifierEventIDs.ID_ClipFolderIdChange: 
				v_SrcClip_NotifierEvent(ref _NotifierEvent); break;

			case (int)enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete:
				v_SrcClip_NotifierEvent(ref _NotifierEvent);
				break;
			case (int)enumNotifierEventIDs.ID_ClipNewAcknowledge:
				v_SrcClip_NotifierEvent(ref _NotifierEvent);
				break;
			default: 
				break;
			}
		}

		/// <summary>
		/// Only engines built in m_OnDiscoverResponseMsgHandler subscribe to this; an Id not in the
		/// dictionary is ignored and any exception is swallowed without a trace.
		/// </summary>
		private void m_OnEngine_EngineInitializedHandler(object Sender, EventArgsEngineInitialized _Event) {
			try {
				if (m_EngineDictionary.ContainsKey(_Event.Id)) {
					var eng = m_EngineDictionary[_Event.Id];
					// Access handlers are attached only after initialization, so an engine's
					// status changes reach the app only from this point on.
					eng.OnAccessStatusHandler += m_OnEngineAccessStatusHandler;
					eng.OnUpgradeAccessStatusHandler += m_OnUpgradeAccessStatusHandler;

					// Send notify event of new connection
					new System.Threading.Thread(e_EngineNew).Start(
						new EventArgsEngineNew(eng));
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Copies the Id and status into new args and raises them on a separate thread, with this
		/// object as the sender instead of the engine.
		/// </summary>
		private void m_OnEngineAccessStatusHandler(object Sender,EventArgsAccessStatus e) {
			new System.Threading.Thread(e_EngineAccessStatus).Start(
				new EventArgsAccessStatus(e.Id,e.AccessStatus));
		}

		/// <summary>
		/// Same pattern as the engine access handler, for the upgrade access status.
		/// </summary>
		private void m_OnUpgradeAccessStatusHandler(object Sender,EventArgsAccessStatus e) {
			new System.Threading.Thread(e_UpgradeAccessStatus).Start(
				new EventArgsAccessStatus(e.Id,e.AccessStatus));
		}

		/// <summary>
		/// Based on the Discover best method, discover the engine
		/// </summary>
		private void m_OnDiscoverResponseMsgHandler(object _Sender, EventArgsDiscoverResponseMsg _Event) {
			Engine eng = null;
			DiscoverResponseMsg drmsg = null;

			try {
				drmsg = _Event.DiscoverResponseMsg;
				// Repeated responses from the same engine are skipped by the ContainsKey check, so
				// each engine Id is created at most once.
				if (drmsg.DiscoverType == enumDiscoverType.Engine && 
					// If engine already exist, then skip
					m_EngineDictionary.ContainsKey(drmsg.Id) == false) {
					// EngineDiscoverCallback has been passed responsed message, 
					// now we send request to engine to commnunicate 
					eng = new Engine();
					eng.v_SrcBase_Diagnostics(new Diagnostics(m_Diag.Enabled, m_Diag.Id, drmsg.DisplayName));
					eng.OnEngineInitializedHandler += m_OnEngine_EngineInitializedHandler;
					// On success the engine is stored under eng.Id; on failure it is disposed at
					// once and never enters the dictionary.
					if (eng.i_Discover(m_DiscoverWcfConnectionType,ref drmsg) == true) {
						m_EngineDictionary.Add(eng.Id, eng);
					} else {
						eng.Dispose();
					}
				}
			} catch (Exception e) {
				var s = String.Format("m_OnDiscoverResponseMsgHandler() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		private void m_OnNetworkAdaptersChangedHandler(object sender, EventArgs _Event) {
			// Adapter changes are forwarded on a new thread with no arguments; the app must call
			// GetNetworkAdapters to read the new list.
			new System.Threading.Thread(e_NetworkAdaptersChanged).Start();
		}

		/// <summary>
		/// The casts assume the thread was started with EventArgsEngineNew, as
		/// m_OnEngine_EngineInitializedHandler does; an exception thrown by an app handler is
		/// logged rather than ending the thread.
		/// </summary>
		private void e_EngineNew(object _Param) {
			try {
				if (OnEngineNewHandler != null && SrcConn_Shutdown == false ) {
					OnEngineNewHandler(this, (EventArgsEngineNew)_Param);
				}
			} catch (Exception e) {
				var s = String.Format("e_EngineNew() EXCEPTION = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Same pattern as e_EngineNew, for engine access status.
		/// </summary>
		private void e_EngineAccessStatus(object _Param) {
			try {
				if (OnEngineAccessStatusHandler != null && SrcConn_Shutdown == false ) {
					OnEngineAccessStatusHandler(this, (EventArgsAccessStatus)_Param);
				}
			} catch (Exception e) {
				var s = String.Format("e_EngineAccessStatus() EXCEPTION = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Same pattern as e_EngineNew, for upgrade access status.
		/// </summary>
		private void e_UpgradeAccessStatus(object _Param) {
			try {
				if (OnUpgradeAccessStatusHandler != null && SrcConn_Shutdown == false ) {
					OnUpgradeAccessStatusHandler(this, (EventArgsAccessStatus)_Param);
				}
			} catch (Exception e) {
				var s = String.Format("e_UpgradeAccessStatus() EXCEPTION = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Same pattern as e_EngineNew, with empty event args.
		/// </summary>
		private void e_NetworkAdaptersChanged() {
			try {
				if (OnNetworkAdaptersChangedHandler != null && SrcConn_Shutdown == false ) {
					OnNetworkAdaptersChangedHandler(this, EventArgs.Empty);
				}
			} catch (Exception e) {
				var s = String.Format("e_NetworkAdaptersChanged() EXCEPTION = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		public bool DiscoverEngines { get { return m_bDiscoverEngines; } }
		public bool IsNetworkingEnabled { get { return m_bNetworkingEnabled; } }

		/// <summary>
		/// Does nothing and returns false until NetworkingEnable has created the network manager. A
		/// later call still overwrites the connection type used for new engines, but
		/// m_InitDiscoverEngines skips re-registration, so a new broadcast setting is not passed
		/// on.
		/// </summary>
		public bool EngineDiscoverEnable(
			WcfConnection.enumWcfConnectionType _WcfConnectionType, enumDiscoverBroadcast _DiscoverBroadcast) {
			bool bRet = false;

			lock (LockPublicFunction) {
				try {
					if (m_NetworkManagerLocal != null) {
						m_DiscoverWcfConnectionType = _WcfConnectionType;
						m_DiscoverBroadcast = _DiscoverBroadcast;
						bRet = m_InitDiscoverEngines();
					}
				}  catch (Exception e) {
					var s = String.Format("EngineDiscoverEnable() catch (Exception) = {0}", e.Message);
					m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
				}
			}
			return (bRet);
		}

		/// <summary>
		/// Sends one discover request; responses arrive later through
		/// m_OnDiscoverResponseMsgHandler. Returns true without sending anything if networking is
		/// not enabled.
		/// </summary>
		public bool EngineDiscoverMessage() {
			bool bRet = false;
			lock (LockPublicFunction) {
				try {
					if (m_NetworkManagerLocal != null) {
						m_NetworkManagerLocal.i_DiscoverRequestMsg();
					}
					bRet = true;
				}  catch (Exception e) {
					var s = String.Format("EngineDiscoverMessage() catch (Exception) = {0}", e.Message);
					m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
				}
			}
			return (bRet);
		}

		/// <summary>
		/// The caller supplies the Engine; on a failed find or any exception, including a repeated
		/// Id in Add, that engine is disposed and must not be reused.
		/// </summary>
		public bool EngineFindMessage(WcfConnection.enumWcfConnectionType _WcfConnectionType,
			string _EngineName, int _NetTcpPort, int _HttpPort, ref Engine _Engine) {
			bool bRet = false;
			lock (LockPublicFunction) {
				try {
					// Diagnostics are named after the engine so its messages can be told apart in
					// the shared log.
					_Engine.v_SrcBase_Diagnostics(new Diagnostics(m_Diag.Enabled, m_Diag.Id, _EngineName));
					// Engine.Find connects and validates engine for notification
					if ( _Engine.i_Find(_WcfConnectionType,_EngineName,_NetTcpPort,_HttpPort) ) {
						m_EngineDictionary.Add(_Engine.Id,_Engine);

						_Engine.OnAccessStatusHandler += m_OnEngineAccessStatusHandler;
						_Engine.OnUpgradeAccessStatusHandler += m_OnUpgradeAccessStatusHandler;
						bRet = true;
						}
					else {
						_Engine.Dispose();
					}
				}  catch (Exception e) {
					_Engine.Dispose();
					var s = String.Format("EngineFindMessage() catch (Exception) = {0}", e.Message);
					m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
				}
			}
			return (bRet);
		}

		/// <summary>
		/// Unlike EngineFindMessage, a cloud view whose Find returns false is not disposed here and
		/// stays with the caller; only an exception disposes it.
		/// </summary>
		public bool CloudViewFindMessage(WcfConnection.enumWcfConnectionType _WcfConnectionType,
			string _ServerUrl, int _NetTcpPort, int _HttpPort, ref CloudView _CloudView) {
			bool bRet = false;
			lock (LockPublicFunction) {
				try {
					_CloudView.v_SrcBase_Diagnostics(new Diagnostics(m_DiagEnabled, m_Diag.Id, "Cloud View"));
					if ( _CloudView.Find(_WcfConnectionType,_ServerUrl,_NetTcpPort,_HttpPort) ) {
						m_CloudViewDictionary.Add(_CloudView.Id,_CloudView);
						bRet = true;
					}
				}  catch (Exception e) {
					_CloudView.Dispose();
					var s = String.Format("CloudViewFindMessage() catch (Exception) = {0}", e.Message);
					m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
				}
			}
			return (bRet);
		}

		/// <summary>
		/// One-shot: the flag is set before m_InitNetworkManager runs, so a failed init is not
		/// retried and any later call returns false.
		/// </summary>
		public bool NetworkingEnable() {
			bool bRet = false;
			lock (LockPublicFunction) {
				try {
					if (m_bNetworkingEnabled == false) {
						m_bNetworkingEnabled = true;
						bRet = m_InitNetworkManager();
					}
				}  catch (Exception e) {
					var s = String.Format("NetworkEnable() catch (Exception) = {0}", e.Message);
					m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
				}
			}
			return (bRet);
		}

		/// <summary>
		/// Returns null when networking is not enabled or the query throws.
		/// </summary>
		public NetworkAdapter[] GetNetworkAdapters() {
			NetworkAdapter[] networkAdapters = null;
			lock (LockPublicFunction) {
				try {
					if (m_NetworkManagerLocal != null) {
						networkAdapters = m_NetworkManagerLocal.i_NetworkAdaptersGet();
						return networkAdapters;
					}
				}  catch (Exception) {}
			}
			return networkAdapters;
		}

		/// <summary>
		/// Called from both constructors and keeps m_Diag in step with the base class diagnostics.
		/// </summary>
		internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics) {
			try {
				base.v_SrcBase_Diagnostics(_Diagnostics);
				m_Diag = _Diagnostics;
				var bEnabled = m_Diag.Enabled;
			} catch (Exception e) {
				var s = String.Format("v_SrcBase_Diagnostics() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// NetworkManagerLocal.Instance is shared, so the handler and diagnostics set here act on
		/// that one object; a second call finds the field set and returns false.
		/// </summary>
		internal bool m_InitNetworkManager() {
			bool bRet = false;
			try {
				if (m_NetworkManagerLocal == null) {
					m_NetworkManagerLocal = NetworkManagerLocal.Instance;

					// m_NetworkManagerLocal is static instance, so can't set up in constructor
					m_NetworkManagerLocal.i_Diagnostics(m_Diag.Enabled,m_Diag.Id);

					// To be noticed when network adapters change
					m_NetworkManagerLocal.OnNetworkAdaptersChangedHandler +=
						m_OnNetworkAdaptersChangedHandler;

					// Start to listen for discover messages
					m_NetworkManagerLocal.i_Initialize();

					bRet = true;
				}
			} catch (Exception e) {
				var s = String.Format("m_InitNetworkManager() catch (Exception) = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// The config path and file go to three of the five services; m_Init is reached only if all
		/// of them open.
		/// </summary>
		internal bool m_InitEx(string _XmlConfigPath, string _XmlConfigFile) {
			bool bRet = false;
			try {
				if (m_SelfHostedServicesCreate(_XmlConfigPath, _XmlConfigFile)) {
					bRet = m_Init();
				}
			} catch (Exception e) {
				var s = String.Format("LocalComputer::m_InitEx() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// Init a device connection
		/// </summary>
		internal bool m_Init() {
			bool bRet = false;
			try {
				// Marks the source as local, and Http becomes the default until Connect reports
				// the type actually used.
				IsLocalComputer = true;

				DefaultWcfConnectionType = WcfConnection.enumWcfConnectionType.Http;
				CurrentWcfConnectionType = DefaultWcfConnectionType;

				// Get a connection to the engine and secondly to the engine events server.
				// This connection is required so send/receive event notifications.
				m_ServiceNotifier = new ConnectServiceNotifier();
				m_ServiceNotifier.KeepConnectionAlive = true;

				// The status handler is attached only after Connect succeeds, so that first
				// Connected is handled here rather than through m_OnConnectionStatusHandler.
				if (m_ServiceNotifier.Connect() == WcfConnection.enumWcfConnectionStatus.Connected) {
					CurrentWcfConnectionType = m_ServiceNotifier.WcfConnectionType;

					// Connected, register event handlers
					m_ServiceNotifier.OnConnectionStatusHandler += new
						ConnectionStatusEventHandler(m_OnConnectionStatusHandler);

					m_ServiceNotifier.SendConnectionStatus = true;
					// The notifier client must exist before clip initialization so clip events are
					// delivered from the start.
					m_NotifierClientCreate();
					if (SrcClip_InitializeLocal(false)) {
						// Access to application was granted because device is local to app
						m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus.Accessible,false);
						m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus.Connected);
						bRet= true;
					}
				}
			} catch (Exception e) {
				var s = String.Format("LocalComputer::m_Init() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// The discover response handler is attached only once, guarded by m_bDiscoverEngines, so
		/// responses are not handled twice.
		/// </summary>
		bool m_InitDiscoverEngines() {
			bool bRet = false;
			try {
				if (m_bDiscoverEngines == false && m_NetworkManagerLocal != null) {
					m_NetworkManagerLocal.OnDiscoverResponseMsgHandler +=
						m_OnDiscoverResponseMsgHandler;
					bRet = m_NetworkManagerLocal.i_DiscoverEnable(m_DiscoverBroadcast);
					m_bDiscoverEngines = true;
					bRet=true;
				}
			} catch (Exception e) {
				var s = String.Format("m_InitDiscoverEngines() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// Opens the services in a fixed order with the config file service first and stops at the
		/// first failure; services already opened stay open until m_SelfHostedServicesRelease runs
		/// from Dispose.
		/// </summary>
		bool m_SelfHostedServicesCreate(string _XmlConfigPath, string _XmlConfigFile) {
			bool bRet = false;
			try {
				m_CreateServiceConfigFile = new CreateServiceConfigFile();
				if (m_CreateServiceConfigFile.Open(true) != enumRetCodes.Success)
					return (false);

				m_CreateServiceNotifier = new CreateServiceNotifier(
					_XmlConfigPath,_XmlConfigFile);
				if (m_CreateServiceNotifier.Open(true) != enumRetCodes.Success)
					return (false);

				m_CreateServiceNotifierPostEvent = new CreateServiceNotifierPostEvent();
				if (m_CreateServiceNotifierPostEvent.Open(true) != enumRetCodes.Success)
					return (false);

				m_CreateServiceClipArchive = new CreateServiceClipArchive(
					_XmlConfigPath,_XmlConfigFile);
				if (m_CreateServiceClipArchive.Open(true) != enumRetCodes.Success)
					return (false);

				m_CreateServiceClip = new CreateServiceClip(
					_XmlConfigPath,_XmlConfigFile);
				if (m_CreateServiceClip.Open(true) != enumRetCodes.Success)
					return (false);
				bRet = true;
			} catch (Exception e) {
				var s = String.Format("m_SelfHostedServicesCreate() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// Closes the services in the reverse of their opening order.
		/// </summary>
		void m_SelfHostedServicesRelease() {
			try {
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "m_SelfHostedServicesRelease() ENTER");
				if (m_CreateServiceClip != null)
					m_CreateServiceClip.Close();
				if (m_CreateServiceClipArchive != null)
					m_CreateServiceClipArchive.Close();
				if (m_CreateServiceNotifierPostEvent != null)
					m_CreateServiceNotifierPostEvent.Close();
				if (m_CreateServiceNotifier != null)
					m_CreateServiceNotifier.Close();
				// Must be closed last, config file is shared
				if (m_CreateServiceConfigFile != null)
					m_CreateServiceConfigFile.Close();
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, "m_SelfHostedServicesRelease() LEAVE");
			} catch (Exception e) {
				var s = String.Format("m_SelfHostedServicesRelease() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
		}

		/// <summary>
		/// Subscribes to the sixteen clip event IDs that m_On_NE_EventHandler forwards, then
		/// attaches that handler.
		/// </summary>
		internal bool m_NotifierClientCreate() {
			bool bRet = false;
			try {
				m_NotifierClientEvents = new NotifierClientEvents(m_ServiceNotifier);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ExportClipsZipFileAddPercent);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipNew);

				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipPercentComplete);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ExportClipsZipFileStatus);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ExportClipsZipFileCopyStatus);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipCommentChange);

				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipComplete);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ExportClipsZipFileAddStatus);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ExportClipsZipFileCopyPercent);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipDelete);

				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipFolderIdChange);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveFoldersChanged);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipGroupCommentChange);
				m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipNewAcknowledge);

				m_NotifierClientEvents.On_NE_EventHandler +=
					m_On_NE_EventHandler;
				bRet = true;
			} catch (Exception e) {
				var s = String.Format("m_NotifierClientCreate() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// Clips are updated and the event is raised only when SrcConn_AccessStatusUpdate returns
		/// true; the event carries this source's Id and runs on a new thread.
		/// </summary>
		bool m_AccessStatusUpdate(WcfConnection.enumWcfAccessStatus _AccessStatus, 
			bool _SrcClip_InitProps) {
			bool bRet = false;
			try {
				if (bRet = SrcConn_AccessStatusUpdate(_AccessStatus)) {
					SrcClip_AccessStatusUpdate(_AccessStatus,_SrcClip_InitProps);
					new System.Threading.Thread(e_SrcConn_AccessStatus).Start(
						new EventArgsAccessStatus(Id, _AccessStatus));
				}
			} catch (Exception e) {
				var s = String.Format("m_AccessStatusUpdate() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}

		/// <summary>
		/// Clips and the status changed event are touched only when SrcConn_ConnectionStatusUpdate
		/// returns true, and the event runs on its own thread.
		/// </summary>
		bool m_ConnectionStatusUpdate(WcfConnection.enumWcfConnectionStatus _ConnectionStatus) {
			bool bRet = false;
			WcfConnection.enumWcfConnectionStatus cn = WcfConnection.enumWcfConnectionStatus.Unknown;
			try {
				if (bRet=SrcConn_ConnectionStatusUpdate(_ConnectionStatus)) {
					cn = ( _ConnectionStatus == WcfConnection.enumWcfConnectionStatus.Connected ) ? 
						WcfConnection.enumWcfConnectionStatus.NotConnected : WcfConnection.enumWcfConnectionStatus.NotAllowed;
					SrcClip_ClipsConnectionStatusUpdate(cn);
					new System.Threading.Thread(e_SrcConn_ConnectionStatusChanged).Start(
						new EventArgsConnectionStatusChanged(_ConnectionStatus));
				}
			} catch (Exception e) {
				var s = String.Format("m_ConnectionStatusUpdate() Exception = {0}", e.Message);
				m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
			}
			return (bRet);
		}
	}
}
