/*
 * Represents one network adapter on a remote engine and relays its settings, wireless state and IP
 * changes between this application and that engine over a WCF service connection. Incoming
 * settings flow through i_UpdateSettings into the base class's v_Update methods, and a change
 * raises an IP-settings event and asks for a reachability test. Two worker threads do the slow
 * work. One tests whether the engine can be reached and publishes the access status. The other
 * sends queued IP commands to the engine, or hands them to the local network manager when the
 * adapter can no longer be reached locally. Listener events are raised on short-lived threads, so
 * callers never wait on a handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using WcfConnectionLib.ConnectService;
using UpgradeSharedLib;
using _calnoTo;
using _calnoTo.NetworkAdapters;
using _calnoTo.WcfConnection;
using _calnoTo.Engine;
using _calnoTo.Diagnostics;
using _calnoTo.DiscoveryMessages;
using NetworkAdapterApi;
using AddWifiProfileDlg;
using BraviVik;

namespace _torleLin
{
	/// <summary>
	/// Each instance is bound to one remote adapter through m_Id. Its two worker threads start in
	/// the constructor and run until Dispose signals them to exit and joins them.
	/// </summary>
	internal class NetworkAdapterEngine : NetworkAdapterWireless
	{
		#region NetworkAdapterLocalEventHandler

		/// <summary>
		/// Backing delegate for OnAccessStatusChangeHandler. It is read by e_AccessStatusChange on
		/// a separate thread, so the accessors below must be atomic with respect to each other.
		/// </summary>
		private NetworkAdapterAccessStatusEventHandler										m_AccessStatusChangeHandler;
		internal event NetworkAdapterAccessStatusEventHandler								OnAccessStatusChangeHandler
		{
			// On an instance member, Synchronized makes add and remove lock this instance, so
			// concurrent subscribe and unsubscribe calls cannot lose a handler from the combined
			// delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_AccessStatusChangeHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_AccessStatusChangeHandler -= value; }
		}

		/// <summary>
		/// Backing delegate for removal requests. It is invoked through e_RemoveNetworkAdapter
		/// after a disconnect, after a profile connect, after an IP command issue, or after
		/// commands are forwarded to the local manager.
		/// </summary>
		private RemoveNetworkAdapterEventHandler											m_RemoveNetworkAdapterHandler;
		internal event RemoveNetworkAdapterEventHandler										OnRemoveNetworkAdapterHandler
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_RemoveNetworkAdapterHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_RemoveNetworkAdapterHandler -= value; }
		}
		#endregion

		/// <summary>
		/// The values index m_IPCommandWO. Exit is 0, and WaitHandle.WaitAny reports the lowest
		/// signalled index, so exit wins when several events are set together. NumEvents gives the
		/// array size, 2.
		/// </summary>
		internal enum enumIPCommandEvents : int { Exit = 0, Issue, NumEvents };
		/// <summary>
		/// The values index m_TestAccessWO. Immediate runs a test at once, Delay arms a 2000 ms
		/// retry, and Exit ends the thread. Exit at index 0 takes priority when signalled together
		/// with the others.
		/// </summary>
		internal enum enumTestAccessEvents : int { Exit = 0, Immediate, Delay, NumEvents };

		/// <summary>
		/// Tells the engine commands and access tests where and how to connect. It is replaced by
		/// i_SetConnectivityParameters. While its IPAddress equals IPAddress.None,
		/// m_SendEngineCommand sends nothing, and t_IPCommands takes the forwarding or idle branch.
		/// </summary>
		private ConnectivityParameters														m_ConnectivityParameters = new ConnectivityParameters();
		/// <summary>
		/// Chooses the WAN test path in m_TestAccessStatus and forces IPSettingsEnable to false.
		/// </summary>
		private bool																		m_bWanEngine;
		/// <summary>
		/// The last published reachability. Only i_UpdateAccessStatus changes it, and each change
		/// raises the access-status event. t_IPCommands reads it to pick the forwarding branch.
		/// </summary>
		private enumWcfAccessStatus															m_AccessStatus = enumWcfAccessStatus.Unknown;
		/// <summary>
		/// Serializes i_UpdateSettings, so two updates cannot interleave their comparisons, engine
		/// fetches and change events.
		/// </summary>
		private object																		m_UpdateSettingsLock;
		/// <summary>
		/// Counts consecutive failed tests. It is reset to 0 on a successful connect, and the test
		/// routines use it to log only the first failure in a run.
		/// </summary>
		private uint																		m_FailedConnectionCtr;
		private Thread																		m_TestAccessThread;
		private AutoResetEvent[]															m_TestAccessWO;
		private Thread																		m_IPCommandThread;
		private AutoResetEvent[]															m_IPCommandWO;
		/// <summary>
		/// Holds IP commands queued by the v_Cmnd_ methods until t_IPCommands sends them. Queuing
		/// and sending both lock the list itself, so a batch is never sent while it is half-built.
		/// </summary>
		private List<IPCommand>																m_IPCommands = new List<IPCommand>();
		/// <summary>
		/// These diagnostic property indices are filled by m_DiagCreateProperties through
		/// AddObjectProperty out parameters, and later passed to m_DiagSetProperty to update the
		/// matching entry.
		/// </summary>
		private int																			DP_ACCESS_STATUS;
		private int																			DP_WAN_ENGINE;
		private int																			DP_CP_COMPUTER_NAME;
		private int																			DP_CP_IP_ADDRESS;
		private int																			DP_CP_WCF_CONNECTION_TYPE;
		private int																			DP_CP_HTTP_PORT;
		private int																			DP_CP_NETTCP_PORT;
		private int																			DP_CP_ADAPTER_ID;
		private int																			DP_CP_ADAPTER_TYPE;
		private int																			DP_FAILED_CONNECT_CTR;

		/// <summary>
		/// Both worker threads start here. From construction on, the instance answers test requests
		/// and waits for IP command issues, so Dispose must run to stop the threads.
		/// </summary>
		public NetworkAdapterEngine(NetworkAdapterType _Type) : base(_Type)
		{
			try
			{
				m_UpdateSettingsLock = new object();
				m_TestAccessCreate();
				m_IPCommandCreate();
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Only forwards to the base. The worker threads and event raisers check m_Shutdown before
		/// testing or invoking handlers.
		/// </summary>
		public override void Shutdown()
		{
			string sMsg;
			try
			{
				base.Shutdown();
			}
			catch (Exception e)
			{
				sMsg = string.Format("NetworkAdapterEngine::Shutdown() catch (Exception e)\n{0}", e.ToString());
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// The worker threads are told to exit and are joined before base.Dispose. Neither thread
		/// is then still running a test or sending a command when the base is torn down.
		/// </summary>
		public override void Dispose()
		{
			string sMsg;
			try
			{
				Trace.WriteLine("NetworkAdapterEngine::Dispose() ENTER");
				//Release AutoResetEvent sObjects
				m_TestAccessRelease();
				m_IPCommandRelease();
				base.Dispose();
				Trace.WriteLine("NetworkAdapterEngine::Dispose() LEAVE");
			}
			catch (Exception e)
			{
				sMsg = string.Format("NetworkAdapterLocalWired::Dispose() catch (Exception e)\n{0}", e.ToString());
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// Each tick writes the current counter into diagnostic property 0 and then increments it.
		/// The value therefore grows by one per tick: 0, then 1, then 2.
		/// </summary>
		protected override void m_OnDiagTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
		{
			if (m_DiagObject != null)
				m_DiagObject.SetObjectProperty(0, m_DiagCtr++);
		}
		/// <summary>
		/// Thread entry for access-status events; _Param must be an
		/// EventArgsNetworkAdapterAccessStatus. No caller waits on this thread, so exceptions from
		/// the cast or the handlers are logged here instead of propagating.
		/// </summary>
		private void e_AccessStatusChange(object _Param)
		{
			string sMsg;
			try
			{
				//Local(Passive)
				if (m_AccessStatusChangeHandler != null && m_Shutdown != true)
				{
					//Local(Passive)
					m_AccessStatusChangeHandler(this, (EventArgsNetworkAdapterAccessStatus)_Param);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("e_AccessStatusChange() EXCEPTION = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// Thread entry for removal requests; _Param must be an EventArgsRemoveNetworkAdapter. As
		/// with access-status events, nothing is raised once m_Shutdown is true, and handler
		/// exceptions are only logged.
		/// </summary>
		private void e_RemoveNetworkAdapter(object _Param)
		{
			string sMsg;
			try
			{
				//Local(Passive)
				if (m_RemoveNetworkAdapterHandler != null && m_Shutdown != true)
				{
					//Local(Passive)
					m_RemoveNetworkAdapterHandler(this, (EventArgsRemoveNetworkAdapter)_Param);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("e_RemoveNetworkAdapter() EXCEPTION = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}

		/// <summary>
		/// The setter also mirrors the flag into diagnostics. The new value decides the test path
		/// from the next access test on.
		/// </summary>
		internal bool																		WanEngine
		{
			get { return m_bWanEngine; }
			set { m_bWanEngine = value; m_DiagSetProperty(DP_WAN_ENGINE, m_bWanEngine.ToString()); }
		}

		internal enumWcfAccessStatus														AccessStatus
		{
			get { return m_AccessStatus; }
		}
		/// <summary>
		/// Returns true only when the base allows IP changes and this is not a WAN engine. For
		/// example, base true with WanEngine true yields false. Every read writes an info message.
		/// </summary>
		public override bool																IPSettingsEnable
		{
			get
			{
				string sMsg;
				bool bChangeIPSettings = false;
				if (base.IPSettingsEnable == true && m_bWanEngine != true)
					bChangeIPSettings = true;
				sMsg = string.Format("IPSettingsEnable() {0} ", bChangeIPSettings.ToString());
				m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
				return (bChangeIPSettings);
			}
		}
		/// <summary>
		/// Queues a command and does not send it; v_IssueCommands must follow. The DHCP command
		/// carries only the gateway, while the static command carries the address, mask and
		/// gateway.
		/// </summary>
		protected override void v_Cmnd_SetIPConfig(bool _DhcpEnable, IPAddress _IPAddress, IPAddress _SubnetMask, IPAddress _Gateway)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					if (_DhcpEnable == true)
					{
						IPCommand E = new IPCommand(enumIPCommands.IP_DHCP_ENABLE);
						E.AdapterName = m_Name;
						E.AdapterId = m_Id;
						E.IPDhcpEnable = _DhcpEnable;
						E.Gateway = _Gateway;
						m_IPCommands.Add(E);
					}
					else
					{
						IPCommand E = new IPCommand(enumIPCommands.IP_STATIC_SETTINGS);
						E.AdapterName = m_Name;
						E.AdapterId = m_Id;
						E.IPAddress = _IPAddress;
						E.Subnet = _SubnetMask;
						E.Gateway = _Gateway;
						m_IPCommands.Add(E);
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Cmnd_SetIPConfig() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}

		/// <summary>
		/// Queues GATEWAY_REMOVE_ALL and then one GATEWAY_ADD per address. Two gateways give three
		/// commands, and an empty list only clears. All queuing methods lock the same list, so one
		/// call's sequence cannot interleave with another's.
		/// </summary>
		protected override void v_Cmnd_ChangeGateways(IEnumerable<IPAddress> _Gateways)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					IPCommand E = new IPCommand(enumIPCommands.GATEWAY_REMOVE_ALL);
					E.AdapterName = m_Name;
					E.AdapterId = m_Id;
					m_IPCommands.Add(E);
					foreach (IPAddress F in _Gateways)
					{
						E = new IPCommand(enumIPCommands.GATEWAY_ADD);
						E.AdapterName = m_Name;
						E.AdapterId = m_Id;
						E.Gateway = F;
						m_IPCommands.Add(E);
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Cmnd_ChangeGateways() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Queues one DNS_SOURCE command telling the engine whether DNS servers come from DHCP.
		/// </summary>
		protected override void v_Cmnd_SetDnsServerConfig(bool _DhcpEnable)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					IPCommand E = new IPCommand(enumIPCommands.DNS_SOURCE);
					E.AdapterName = m_Name;
					E.AdapterId = m_Id;
					E.DnsDhcpEnable = _DhcpEnable;
					m_IPCommands.Add(E);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_SetDnsServerConfiguration() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}

		/// <summary>
		/// Uses the same remove-all-then-add sequence as v_Cmnd_ChangeGateways, with DNS_REMOVE_ALL
		/// followed by one DNS_ADD per server.
		/// </summary>
		protected override void v_Cmnd_ChangeDnsServers(IEnumerable<IPAddress> _DnsServers)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					IPCommand E = new IPCommand(enumIPCommands.DNS_REMOVE_ALL);
					E.AdapterName = m_Name;
					E.AdapterId = m_Id;
					m_IPCommands.Add(E);
					foreach (IPAddress F in _DnsServers)
					{
						E = new IPCommand(enumIPCommands.DNS_ADD);
						E.AdapterName = m_Name;
						E.AdapterId = m_Id;
						E.DnsServer = F;
						m_IPCommands.Add(E);
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Cmnd_ChangeDnsServers() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Queues one WIN_SOURCE command telling the engine whether the Win servers come from DHCP.
		/// </summary>
		protected override void v_Cmnd_SetWinServerConfig(bool _DhcpEnable)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					IPCommand E = new IPCommand(enumIPCommands.WIN_SOURCE);
					E.AdapterName = m_Name;
					E.AdapterId = m_Id;
					E.WinDhcpEnable = _DhcpEnable;
					m_IPCommands.Add(E);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Cmnd_SetWinServerConfig() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Uses the remove-all-then-add sequence for Win servers: WIN_REMOVE_ALL, then one WIN_ADD
		/// per address.
		/// </summary>
		protected override void v_Cmnd_ChangeWinServers(IEnumerable<IPAddress> _WinServers)
		{
			string sMsg;
			try
			{
				lock (m_IPCommands)
				{
					IPCommand E = new IPCommand(enumIPCommands.WIN_REMOVE_ALL);
					E.AdapterName = m_Name;
					E.AdapterId = m_Id;
					m_IPCommands.Add(E);
					foreach (IPAddress F in _WinServers)
					{
						E = new IPCommand(enumIPCommands.WIN_ADD);
						E.AdapterName = m_Name;
						E.AdapterId = m_Id;
						E.WinServer = F;
						m_IPCommands.Add(E);
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Cmnd_ChangeWinServers() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}

		/// <summary>
		/// Only wakes the IP command thread, and does nothing while the queue is empty. The event
		/// auto-resets, so several calls made before the thread wakes lead to a single send of the
		/// whole queue.
		/// </summary>
		protected override void v_IssueCommands()
		{
			string sMsg;
			try
			{
				if (m_IPCommands.Count() >= 1)
					m_IPCommandWO[(int)enumIPCommandEvents.Issue].Set();
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_IssueCommands() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// Copies the adapter identity into the base fields, mirrors it to diagnostics, and then
		/// applies the settings. The result is true unless an exception escapes one of these steps.
		/// i_UpdateSettings catches its own errors, so its outcome does not change the result.
		/// </summary>
		internal bool																		i_SetNetworkAdapter( NetworkAdapterInfo _NetworkAdapterInfo)
		{
			bool bRetVal = false;
			try
			{
				// Must come before the diagnostic writes and the settings update, which read m_Id,
				// m_Name and the other copied fields.
				m_Id = _NetworkAdapterInfo.Id;
				m_Name = _NetworkAdapterInfo.Name;
				m_Description = _NetworkAdapterInfo.Description;
				m_MacAddress = _NetworkAdapterInfo.MacAddress;
				m_IPSettingsEnable = _NetworkAdapterInfo.ChangeIPSettings;
				m_DiagSetProperty(2, m_Id.ToString());
				m_DiagSetProperty(3, m_Name);
				m_DiagSetProperty(4, m_Description);
				m_DiagSetProperty(8, m_IPAddress.ToString());
				m_DiagSetProperty(5, m_MacAddress.ToString());
				m_DiagSetProperty(6, m_OperationalStatus.ToString());
				m_DiagSetProperty(13, m_IPSettingsEnable.ToString());
				i_UpdateSettings(_NetworkAdapterInfo);
				bRetVal = true;
			}
			catch (Exception) { }
			return (bRetVal);
		}
		/// <summary>
		/// Applies each field through the base comparisons under the settings lock. Any IP-related
		/// field that reports a change makes the result true. Wireless data is then fetched from
		/// the engine, and the access thread is asked for a test.
		/// </summary>
		internal bool																		i_UpdateSettings(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				lock (m_UpdateSettingsLock)
				{
					// The operational status is applied first, but its result does not count as an
					// IP change.
					m_UpdateOperationalStatus(_NetworkAdapterSettings);
					if (m_UpdateGateways(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateDnsServers(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateDnsDhcpEnable(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateWinServers(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateWinDhcpEnable(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateSubnetMask(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateDhcpEnabled(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					if (m_UpdateIPAddress(_NetworkAdapterSettings) == true)
						bUpdateIPCommandGenerated = true;
					// These three calls fetch fresh data from the engine, and only for wireless
					// adapters. Their results do not affect the return value.
					m_UpdateConnectedAccessPoint();
					m_UpdateAccessPoints();
					m_UpdateProfiles();
					//If connectted to this Network Adapter check access status.
					//Prevents freezing of App Wfc Connection Types, ie. TCP To Http connection changes (8/16/20)
					if (m_AccessStatus != enumWcfAccessStatus.Accessible)
						i_TestAccessStatus(false);
					//Send network adapter changed change
					if (bUpdateIPCommandGenerated == true)
					{
						// Requests a test even when the status is already Accessible, unlike the
						// check above. If both requests arrive before the thread wakes, the
						// auto-reset event produces one test.
						i_TestAccessStatus(false);
						// The event carries a snapshot read back from the base properties after
						// all updates, with the gateway, DNS and Win lists flattened to strings.
						// It is raised on its own thread.
						new Thread(new ParameterizedThreadStart(e_IPSettingsChanged)).Start(
							new EventArgsIPSettingsChanged(Id, Name,
								new NetworkAdapterSettings(Id, IPAddress, SubnetMask,
								IPAddress_ListToString(new List<IPAddress>(GetGateways())), DhcpEnable, OperationalStatus,
								IPAddress_ListToString(new List<IPAddress>(GetDnsServers())), DnsDhcpEnable,
								IPAddress_ListToString(new List<IPAddress>(GetWinServers())), WinDhcpEnable)));
					}
				}
            }
			catch (Exception e)
			{
				sMsg = string.Format("UpdateSettings() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			// True when at least one IP-related field changed. If an exception is thrown, the flag
			// keeps whatever value it had reached before the throw.
			return (bUpdateIPCommandGenerated);
		}
		/// <summary>
		/// Only signals the access thread, which runs the test itself. With _Delay true the test
		/// waits 2000 ms; with false it runs as soon as the thread wakes.
		/// </summary>
		internal void i_TestAccessStatus(bool _Delay)
		{
			string sMsg;
			try
			{
				if (_Delay)
					m_TestAccessWO[(int)enumTestAccessEvents.Delay].Set();
				else
					m_TestAccessWO[(int)enumTestAccessEvents.Immediate].Set();
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_TestAccessStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// Acts only on a real change, so repeated identical results raise no event.
		/// _TestAccessStatus true also requests an immediate retest. The test routines pass false,
		/// so a test never requests another test through this method.
		/// </summary>
		internal bool																		i_UpdateAccessStatus(enumWcfAccessStatus _AccessStatus, bool _TestAccessStatus)
		{
			bool bUpdated = false;
			string sMsg;
			try
			{
				if (m_AccessStatus != _AccessStatus)
				{
					m_AccessStatus = _AccessStatus;
					m_DiagSetProperty(DP_ACCESS_STATUS, m_AccessStatus.ToString());
					sMsg = string.Format("i_UpdateAccessStatus() m_AccessStatus = {0}", m_AccessStatus.ToString());
					m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
					//Send access status change
					new Thread(new ParameterizedThreadStart(e_AccessStatusChange)).Start(
						new EventArgsNetworkAdapterAccessStatus(m_Id, m_Name, m_AccessStatus));
					//If changed to failure restart test access thread
					if (_TestAccessStatus)
						i_TestAccessStatus(false);
					bUpdated = true;
				}
            }
			catch (Exception e)
			{
				sMsg = string.Format("UpdateAccessStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdated);
		}

		/// <summary>
		/// Replaces the parameter reference. The worker threads use the new values on their next
		/// command or test. Every field is mirrored to diagnostics and written to one info message.
		/// </summary>
		internal void i_SetConnectivityParameters( ConnectivityParameters _ConnectivityParameters)
		{
			string sMsg;
			m_ConnectivityParameters = _ConnectivityParameters;
			m_DiagSetProperty(DP_CP_COMPUTER_NAME, _ConnectivityParameters.ComputerName);
			m_DiagSetProperty(DP_CP_IP_ADDRESS, _ConnectivityParameters.IPAddress.ToString());
			m_DiagSetProperty(DP_CP_WCF_CONNECTION_TYPE, _ConnectivityParameters.WcfConnectionType.ToString());
			m_DiagSetProperty(DP_CP_HTTP_PORT, _ConnectivityParameters.HttpPort);
			m_DiagSetProperty(DP_CP_NETTCP_PORT, _ConnectivityParameters.NetTcpPort);
			m_DiagSetProperty(DP_CP_ADAPTER_ID, _ConnectivityParameters.NetworkAdapterId.ToString());
			m_DiagSetProperty(DP_CP_ADAPTER_TYPE, _ConnectivityParameters.NetworkAdapterType.ToString());
			sMsg = string.Format("i_SetConnectivityParameters() IP Address = {0}\rComputerName = {1}\rWcf Connection Type = {2}\rHttp Port = {3}\rNetTcp Port = {4}\rAdapter Id = {5}\rAdapter Type = {6}",
				_ConnectivityParameters.IPAddress.ToString(), _ConnectivityParameters.ComputerName,
				_ConnectivityParameters.WcfConnectionType.ToString(), _ConnectivityParameters.HttpPort.ToString(), _ConnectivityParameters.NetTcpPort.ToString(),
				_ConnectivityParameters.NetworkAdapterId.ToString(), _ConnectivityParameters.NetworkAdapterType.ToString());
			m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
		}
		/// <summary>
		/// The signed value is cast to uint in an unchecked context before it reaches the base. 75
		/// passes through as 75, while -1 becomes 4294967295.
		/// </summary>
		internal void i_UpdateSignalQuality(int _SignalQuality)
		{
			string sMsg;
			try
			{
				v_UpdateSignalQuality((uint)_SignalQuality);
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_UpdateSignalQuality() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Passes the engine-reported access point list straight to the base; failures are logged,
		/// not thrown.
		/// </summary>
		internal void i_UpdateWirelessAccessPoints(List<WirelessAccessPointInfo> _WirelessAccessPoints)
		{
			string sMsg;
			try
			{
				v_UpdateAccessPoints(_WirelessAccessPoints);
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_UpdateWirelessAccessPoints() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Passes the newly connected access point to the base, with the same error handling.
		/// </summary>
		internal void i_WirelessConnectionChange(WirelessAccessPointInfo _WirelessAccessPointInfo)
		{
			string sMsg;
			try
			{
				v_UpdateConnectedAccessPoint(_WirelessAccessPointInfo);
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_WirelessConnectionChange() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Passes the engine-reported profile list to the base, with the same error handling.
		/// </summary>
		internal void i_UpdateWirelessProfiles(List<WirelessProfileInfo> _WirelessProfiles)
		{
			string sMsg;
			try
			{
				v_UpdateProfiles(_WirelessProfiles);
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_UpdateWirelessProfiles() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}

		/// <summary>
		/// Raises the connect status on a new thread, tagged with this adapter's id and name, so
		/// the caller returns at once.
		/// </summary>
		internal void i_ConnectStatus(WirelessConnectStatus  _WirelessConnectStatus)
		{
			string sMsg;
			try
			{
				new Thread(new ParameterizedThreadStart(e_ConnectStatus)).Start(
					new EventArgsConnectStatusChange(m_Id, m_Name, _WirelessConnectStatus));
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_ConnectStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Raises the disconnect status on a new thread in the same way.
		/// </summary>
		internal void i_DisconnectStatus(WirelessDisconnectStatus _WirelessDisconnectStatus)
		{
			string sMsg;
			try
			{
				new Thread(new ParameterizedThreadStart(e_DisconnectStatus)).Start(
					new EventArgsDisconnectStatusChange(m_Id, m_Name, _WirelessDisconnectStatus));
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_DisconnectStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Raises the IP settings change status on a new thread. t_IPCommands raises the same kind
		/// of event after it sends a batch.
		/// </summary>
		internal void i_IPSettingsChangeStatus(NetworkAdapterIPSettingsChangeStatus _IPSettingsChangeStatus)
		{
			string sMsg;
			try
			{
				new Thread(new ParameterizedThreadStart(e_IPSettingsChangeStatus)).Start(
					new EventArgsIPSettingsChangeStatus(m_Id, m_Name, _IPSettingsChangeStatus));
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_IPSettingsChangeStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Passes the channel to the base and logs failures.
		/// </summary>
		internal void i_UpdateChannel(uint _Channel)
		{
			string sMsg;
			try
			{
				v_UpdateChannel(_Channel);
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_UpdateChannel() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Raises the profile change status on a new thread.
		/// </summary>
		internal void i_ProfileChangeStatus(NetworkAdapterProfileChangeStatus _ProfileChangeStatus)
		{
			string sMsg;
			try
			{
				new Thread(new ParameterizedThreadStart(e_ProfileChangeStatus)).Start(
					new EventArgsProfileChangeStatus(m_Id, m_Name, _ProfileChangeStatus));
			}
			catch (Exception e)
			{
				sMsg = string.Format("i_ProfileChangeStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}

		/// <summary>
		/// Asks the engine to scan, and returns true only when the engine replies with code 0.
		/// retcode starts at 1, and m_SendEngineCommand also resets it to 1, so a send that never
		/// reaches the engine reads as a failure.
		/// </summary>
		protected override bool v_ScanAccessPoint()
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				CMND_ENGINE_REQ_WirelessScan E = new CMND_ENGINE_REQ_WirelessScan(m_Id);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					bRetVal = true;
				}
				else
				{
					sMsg = string.Format("v_ScanAccessPoint()::m_SendEngineCommand() RetCode = {0:X}", retcode);
					m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_ScanAccessPoint() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}

		protected override bool v_Disconnect()
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				// True when the connectivity parameters name this adapter. The engine request
				// receives the same flag, and after success the removal event below is raised
				// under the same condition.
				bool bDeleteAdapter = (m_ConnectivityParameters.NetworkAdapterId == m_Id) ? true : false;
				CMND_ENGINE_REQ_WirelessDisconnect E = new CMND_ENGINE_REQ_WirelessDisconnect(m_Id, bDeleteAdapter);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					//This engine is being disconnect
					if (m_ConnectivityParameters.NetworkAdapterId == m_Id)
					{
						//Delete local adapter thread
						new System.Threading.Thread(new ParameterizedThreadStart(e_RemoveNetworkAdapter)).Start(
							new EventArgsRemoveNetworkAdapter(m_Id, m_Name, true, true));
					}
					bRetVal = true;
				}
				else
				{
					sMsg = string.Format("v_Disconnect()::m_SendEngineCommand() RetCode = {0:X}", retcode);
					m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_Disconnect() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}

		/// <summary>
		/// Deletes the named profile on the engine. A non-zero code is logged in hex; for example,
		/// 26 appears as 1A.
		/// </summary>
		protected override bool v_DeleteProfile(string _ProfileName)
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				CMND_ENGINE_REQ_WirelessProfileDelete E = new CMND_ENGINE_REQ_WirelessProfileDelete(m_Id, _ProfileName);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					bRetVal = true;
				}
				else
				{
					sMsg = string.Format("v_DeleteProfile()::m_SendEngineCommand() RetCode = {0:X}", retcode);
					m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_DeleteProfile() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Sends the profile name and position to the engine unchanged. Success depends only on the
		/// return code.
		/// </summary>
		protected override bool v_PositionProfile(string _ProfileName, ulong _Position)
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				CMND_ENGINE_REQ_WirelessProfilePosition E = new CMND_ENGINE_REQ_WirelessProfilePosition(m_Id, _ProfileName, _Position);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					bRetVal = true;
				}
				else
				{
					sMsg = string.Format("v_PositionProfile()::m_SendEngineCommand() RetCode = {0:X}", retcode);
					m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_PositionProfile() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}

		/// <summary>
		/// Shows a modal dialog and copies the key only when the user confirms. On cancel the
		/// result is false and the key is an empty string.
		/// </summary>
		protected override bool v_GetSecurityKey(out string _SecurityKey)
		{
			string sMsg;
			bool bRetVal = true;
			_SecurityKey = "";
			try
			{
				SecurityKeyDlg E = new SecurityKeyDlg();
				if ((bool)E.ShowDialog() == true)
				{
					_SecurityKey = E.SecurityKey;
				}
				else
				{
					bRetVal = false;
				}
				E.Close();
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_GetSecurityKey() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Works like v_GetSecurityKey, but asks for an SSID.
		/// </summary>
		protected override bool v_GetSSID(out string _SSID)
		{
			string sMsg;
			bool bRetVal = true;
			_SSID = "";
			try
			{
				SSIDDlg E = new SSIDDlg();
				if ((bool)E.ShowDialog() == true)
				{
					_SSID = E.SSID;
				}
				else
				{
					bRetVal = false;
				}
				E.Close();
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_GetSSID() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}
		/// <summary>
		/// On confirmation, fills the caller's profile from the dialog, using the SSID as both
		/// profile name and SSID. On cancel the result is false and the profile is left as passed
		/// in.
		/// </summary>
		protected override bool v_GetProfile(ref TemporaryWirelessProfileInfo _TemporaryProfile)
		{
			string sMsg;
			bool bRetVal = false;
			try
			{
				AddProfileDlg E = new AddProfileDlg();
				if (E.ShowDialog() == true)
				{
					_TemporaryProfile.ProfileName = E.SSID; ;
					_TemporaryProfile.SSID = E.SSID; ;
					_TemporaryProfile.NonBroadcast = E.ConnectNotBroadcasting;
					_TemporaryProfile.ConnectionType = E.ConnectionType;
					_TemporaryProfile.ConnectionMode = E.ConnectionMode;
					_TemporaryProfile.Authentication = E.Authentication;
					_TemporaryProfile.Encryption = E.Encryption;
					_TemporaryProfile.SecurityKey = E.SecurityKey;
					bRetVal = true;
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_GetProfile() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Connects with an unsaved profile. When the parameters name this adapter, the removal
		/// event is raised after success. A non-zero code is not logged here, but
		/// m_SendEngineCommand has already logged it.
		/// </summary>
		protected override bool v_ConnectTemporaryProfile(TemporaryWirelessProfileInfo _TemporaryProfile,
														  bool _ConnectAutomatically)
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				bool bDeleteAdapter = (m_ConnectivityParameters.NetworkAdapterId == m_Id) ? true : false;
				CMND_ENGINE_REQ_WirelessConnectTemporaryProfile E = new CMND_ENGINE_REQ_WirelessConnectTemporaryProfile(m_Id, _TemporaryProfile, 
						_ConnectAutomatically, bDeleteAdapter);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					//This engine will be dropped from my network adapter list.
					if (m_ConnectivityParameters.NetworkAdapterId == m_Id)
					{
						//Drop this network adapter from this application gui.
						new System.Threading.Thread(new ParameterizedThreadStart(e_RemoveNetworkAdapter)).Start(
							new EventArgsRemoveNetworkAdapter(m_Id, m_Name, true, true));
					}
					bRetVal = true;
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_ConnectTemporaryProfile() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Works like v_ConnectTemporaryProfile, but with a stored profile name and connection
		/// type.
		/// </summary>
		protected override bool v_ConnectProfile(string _ProfileName, WirelessConnectionType _ConnectionType)
		{
			string sMsg;
			bool bRetVal = false;
			int retcode = 1;
			try
			{
				bool bDeleteAdapter = (m_ConnectivityParameters.NetworkAdapterId == m_Id) ? true : false;
				CMND_ENGINE_REQ_WirelessConnectProfile E = new CMND_ENGINE_REQ_WirelessConnectProfile(m_Id, _ProfileName, _ConnectionType,
					bDeleteAdapter);
				m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (retcode == 0)
				{
					//This engine will be dropped from my network adapter list.
					if (m_ConnectivityParameters.NetworkAdapterId == m_Id)
					{
						//Drop this network adapter from this application gui.
						new System.Threading.Thread(new ParameterizedThreadStart(e_RemoveNetworkAdapter)).Start(
							new EventArgsRemoveNetworkAdapter(m_Id, m_Name, true, true));
					}
					bRetVal = true;
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_ConnectProfile() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Success is judged from the reason code in the reply, not from retcode. When the reply is
		/// null, the result is false and both ref outputs keep the values the caller passed in.
		/// </summary>
		protected override bool v_AddProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref _calnoTo.NetworkAdapters.WlanReasonCode _WlanReasonCode,
																		ref string _sWlanReasonCode )
		{
			string sMsg;
			bool bRetVal = false;
			byte[] bRxArray = null;
			int retcode = 1;
			try
			{
				CMND_ENGINE_REQ_WirelessProfileAdd E = new CMND_ENGINE_REQ_WirelessProfileAdd(m_Id, _TemporaryProfile);
				bRxArray = m_SendEngineCommand(E.CommandId, E.ToByteArray(), ref retcode);
				if (bRxArray != null)
				{
					CMND_ENGINE_REPLY_WlanReasonCode F = new CMND_ENGINE_REPLY_WlanReasonCode(bRxArray);
					_WlanReasonCode = F.WlanReasonCode;
					_sWlanReasonCode = F.WlanReasonCodeAsString;
					sMsg = string.Format("v_AddProfile() WlanReasonCode = {0}", _sWlanReasonCode);
					// The reason code decides both the log level and the result: only the success
					// code gives Info and true.
					m_DiagSendMsg((_WlanReasonCode == WlanReasonCode.WLAN_REASON_CODE_SUCCESS) ? enumDiagMsgType.Info : enumDiagMsgType.Error,
								sMsg, false);
					if (_WlanReasonCode == WlanReasonCode.WLAN_REASON_CODE_SUCCESS)
						bRetVal = true;
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("v_AddProfile() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}

		/// <summary>
		/// The events are created before the thread starts, because the thread waits on this array
		/// as soon as it runs. The null check on the thread makes repeated calls do nothing.
		/// </summary>
		private void m_TestAccessCreate()
		{
			string sMsg;
			try
			{
				if (m_TestAccessThread == null)
				{
					m_TestAccessWO = new AutoResetEvent[(int)enumTestAccessEvents.NumEvents];
					m_TestAccessWO[(int)enumTestAccessEvents.Exit] = new AutoResetEvent(false);
					m_TestAccessWO[(int)enumTestAccessEvents.Immediate] = new AutoResetEvent(false);
					m_TestAccessWO[(int)enumTestAccessEvents.Delay] = new AutoResetEvent(false);
					m_TestAccessThread = new Thread(t_TestAccess);
					m_TestAccessThread.Start();
				}
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_TestAccessCreate() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Sets Exit and then joins. Join blocks until any test in progress ends, and that can
		/// include a WCF connect attempt. A thread that has already ended is skipped.
		/// </summary>
		private void m_TestAccessRelease()
		{
			string sMsg;
			try
			{
				if (m_TestAccessThread != null)
				{
					if (m_TestAccessThread.IsAlive)
					{
						m_TestAccessWO[(int)enumTestAccessEvents.Exit].Set();
						m_TestAccessThread.Join();
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_DiscoverRelease() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}

		/// <summary>
		/// Dispatches by m_bWanEngine. Each test routine publishes its own status through
		/// i_UpdateAccessStatus.
		/// </summary>
		protected bool																		m_TestAccessStatus()
		{
			string sMsg;
			bool bRetVal = false;
			try
			{
				if (m_bWanEngine)
					m_TestWanAccessStatus();
				else
					m_TestLanAccessStatus();
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_TestAccessStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Looks for a local adapter on the same subnet as this adapter. That adapter must be up,
		/// and then a WCF connection to the engine is opened and closed as the reachability proof.
		/// The status stays Unknown only if an exception occurs early.
		/// </summary>
		private enumWcfAccessStatus															m_TestLanAccessStatus()
		{
			string sMsg;
			NetworkAdapterLocal E = null;
			enumWcfAccessStatus AccessStatus = enumWcfAccessStatus.Unknown;
			try
			{
				//Determine access status
				E = m_GetNetworkAdapterLocal();
				// A null result means no local adapter shares this adapter's network address, or
				// the lookup failed. In either case the status is NotLocallyAccessible, which
				// t_IPCommands treats as the forwarding case.
				if (E != null)
				{
					//If local adapter is up, check if engine is accessable
					if (E.OperationalStatus == OperationalStatus.Up)
					{
						// Connects to m_IPAddress, this adapter's own address. m_SendEngineCommand
						// uses the address in the connectivity parameters instead. The ports,
						// connection type and timeout still come from the parameters.
						ConnectServiceEngine F = new ConnectServiceEngine(m_ConnectivityParameters.ComputerName, m_IPAddress,
																				m_ConnectivityParameters.NetTcpPort, m_ConnectivityParameters.HttpPort,
																				m_ConnectivityParameters.WcfConnectionType, m_ConnectivityParameters.SendTimeout);
						if (F.Connect() == enumWcfConnectionStatus.Connected)
						{
							// The connection type is read before Disconnect, so the log can show
							// the type actually used next to the configured default.
							enumWcfConnectionType E1 = F.WcfConnectionType;
							F.Disconnect();
							AccessStatus = enumWcfAccessStatus.Accessible;
							sMsg = string.Format("TestAccessStatus() Access Status = {0}, Local Adapter Operational Status = {1}, connection SUCCEEDED\rWCF Default Connection Type = {2}\rWCF Connection Type = {3}",
								AccessStatus.ToString(), E.OperationalStatus.ToString(), m_ConnectivityParameters.WcfConnectionType.ToString(), E1.ToString());
							m_FailedConnectionCtr = 0;
						}
						else
						{
							AccessStatus = enumWcfAccessStatus.NotAccessible;
							sMsg = string.Format("TestAccessStatus() Access Status = {0}, Local Adapter Operational Status = {1}, connection FAILED\rWCF Default Connection Type = {2}",
								AccessStatus.ToString(), E.OperationalStatus.ToString(), m_ConnectivityParameters.WcfConnectionType.ToString());
							// Setting Delay makes the loop in t_TestAccess retry after about 2000
							// ms. A run of failures therefore tests roughly every 2 s until a
							// connect succeeds and resets the counter.
							m_FailedConnectionCtr++;	
							m_TestAccessWO[(int)enumTestAccessEvents.Delay].Set();
						}
						F.Dispose();
					}
					else
					{
						// When the local adapter is not up, the status is NotAccessible, the
						// counter is unchanged and no retry is scheduled. The next test waits for
						// an outside request.
						AccessStatus = enumWcfAccessStatus.NotAccessible;
						sMsg = string.Format("TestAccessStatus() Access Status = {0}, Local Adapter Operational Status = {1}",
							AccessStatus.ToString(), E.OperationalStatus.ToString());
					}
				}
				else
				{
					AccessStatus = enumWcfAccessStatus.NotLocallyAccessible;
					sMsg = string.Format("TestAccessStatus() Access Status = {0}, Local Adapter  = null", AccessStatus.ToString());
				}

				//If first failed connection or this is a connection are working fine, no log message if last sMsg was also the same.
				if (m_FailedConnectionCtr <= 1)
					m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
				//Update failed connection counter
				m_DiagSetProperty(DP_FAILED_CONNECT_CTR, m_FailedConnectionCtr);
				// Because of the counter check above, a status reached with counter 0 (after a
				// success) or 1 (a first failure) is logged, and failures 2, 3 and so on are
				// silent. false here means publishing a change does not request another test.
				i_UpdateAccessStatus(AccessStatus, false);
            }
			catch (Exception e)
			{
				sMsg = string.Format("TestAccessStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			// An exception after the status was chosen returns that status without publishing it.
			return (AccessStatus);
		}
		/// <summary>
		/// The WAN test only needs some local adapter to be up, with no subnet match. It then
		/// connects to m_IPAddress the same way as the LAN test and publishes the result.
		/// </summary>
		private enumWcfAccessStatus															m_TestWanAccessStatus()
		{
			string sMsg;
			enumWcfAccessStatus AccessStatus = enumWcfAccessStatus.NotAccessible;
			try
			{
				//Determine access status
				if (m_IsNetworkAdapterLocalOperationalStatusUp() == true)
				{
					ConnectServiceEngine F = new ConnectServiceEngine(m_ConnectivityParameters.ComputerName, m_IPAddress,
																			m_ConnectivityParameters.NetTcpPort, m_ConnectivityParameters.HttpPort,
																			m_ConnectivityParameters.WcfConnectionType, m_ConnectivityParameters.SendTimeout);
					if (F.Connect() == enumWcfConnectionStatus.Connected)
					{
						enumWcfConnectionType E = F.WcfConnectionType;
						F.Disconnect();
						AccessStatus = enumWcfAccessStatus.Accessible;
						sMsg = string.Format("TestAccessStatus() Access Status = {0} connection SUCCEEDED\rWCF Default Connection Type = {1}\rWCF Connection Type = {2}",
							AccessStatus.ToString(), m_ConnectivityParameters.WcfConnectionType.ToString(), E.ToString());
						m_FailedConnectionCtr = 0;
					}
					else
					{
						AccessStatus = enumWcfAccessStatus.NotAccessible;
						sMsg = string.Format("TestAccessStatus() Access Status = {0} connection FAILED\rWCF Default Connection Type = {1}",
							AccessStatus.ToString(), m_ConnectivityParameters.WcfConnectionType.ToString());
						m_FailedConnectionCtr++;
						m_TestAccessWO[(int)enumTestAccessEvents.Delay].Set();
					}
					F.Dispose();
				}
				else
				{
					AccessStatus = enumWcfAccessStatus.NotAccessible;
					sMsg = string.Format("TestAccessStatus() Access Status = {0}, Local Adapter Operational Status = DOWN", AccessStatus.ToString());
					// Unlike the LAN path, a down local side counts as a failure. No Delay is set,
					// though, so no 2 s retry follows.
					m_FailedConnectionCtr++;
				}

				//If first failed connection or this is a connection are working fine, no log message if last sMsg was also the same.
				if (m_FailedConnectionCtr <= 1)
					m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
				//Update failed connection counter
				m_DiagSetProperty(DP_FAILED_CONNECT_CTR, m_FailedConnectionCtr);
				// Uses the same logging rule as the LAN test, then publishes without requesting
				// another test.
				i_UpdateAccessStatus(AccessStatus, false);
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_TestWanAccessStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (AccessStatus);
		}
		/// <summary>
		/// This and the following wrappers pass one field to the matching base v_Update method and
		/// return whether the base reports a change. An exception is logged and counts as no
		/// change.
		/// </summary>
		private bool																		m_UpdateIPAddress(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				IPAddress E = _NetworkAdapterSettings.IPAddress;
				bUpdateIPCommandGenerated = v_UpdateIPAddress(E);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateIPAddress() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateSubnetMask(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				IPAddress E = _NetworkAdapterSettings.SubnetMask;
				bUpdateIPCommandGenerated = v_UpdateSubnetMask(E);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateSubnetMask() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		/// <summary>
		/// The gateways arrive as one string, which IPAddress_StringToList parses into addresses
		/// before the base compares them. The DNS and Win server wrappers work the same way.
		/// </summary>
		private bool																		m_UpdateGateways(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bUpdateIPCommandGenerated = v_UpdateGateways(IPAddress_StringToList(_NetworkAdapterSettings.Gateways));
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateGateway() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateDnsServers(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bUpdateIPCommandGenerated = v_UpdateDnsServers(IPAddress_StringToList(_NetworkAdapterSettings.DnsServers));
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateDnsServers() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateDnsDhcpEnable(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bUpdateIPCommandGenerated = v_UpdateDnsDhcpEnable(_NetworkAdapterSettings.DnsDhcpEnable);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateDnsDhcpEnable() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateWinServers(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bUpdateIPCommandGenerated = v_UpdateWinServers(IPAddress_StringToList(_NetworkAdapterSettings.WinServers));
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateWinServers() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateWinDhcpEnable(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bUpdateIPCommandGenerated = v_UpdateWinDhcpEnable(_NetworkAdapterSettings.WinDhcpEnable);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateWinDhcpEnable() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		private bool																		m_UpdateDhcpEnabled(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdateIPCommandGenerated = false;
			try
			{
				bool E = _NetworkAdapterSettings.DhcpEnable;
				bUpdateIPCommandGenerated = v_UpdateDhcpEnable(E);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateIPAddress() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdateIPCommandGenerated);
		}
		/// <summary>
		/// i_UpdateSettings discards this result, so operational status changes never mark the
		/// update as an IP change.
		/// </summary>
		private bool																		m_UpdateOperationalStatus(NetworkAdapterSettings _NetworkAdapterSettings)
		{
			string sMsg;
			bool bUpdated = false;
			try
			{
				OperationalStatus E = _NetworkAdapterSettings.OperationalStatus;
				bUpdated = v_UpdateOperationalStatus(E);
            }
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateOperationalStatus() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdated);
		}
		/// <summary>
		/// Runs only for wireless adapters. The command is sent with no payload, and on code 0 the
		/// reply bytes are parsed as the connected access point. Any other code leaves the base
		/// state as it was.
		/// </summary>
		private bool																		m_UpdateConnectedAccessPoint()
		{
			string sMsg;
			bool bUpdated = false;
			int retcode = 1;
			byte[] bRxArray = null;
			WirelessAccessPointInfo WirelessAccessPoint = new WirelessAccessPointInfo();
			try
            {
				if (m_Type == NetworkAdapterType.Wireless)
                {
					//Get from Engine.
					bRxArray = m_SendEngineCommand(13, null, ref retcode);
					if (retcode == 0)
                    {
						CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet E = new CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet(bRxArray);
						bUpdated = v_UpdateConnectedAccessPoint(E.WirelessAccessPointInfo);
                    }
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateConnectedAccessPoint() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdated);
		}
		/// <summary>
		/// Rebuilds the list from the reply by index 0 to Count-1. A Count of 0 passes an empty
		/// list to the base.
		/// </summary>
		private bool																		m_UpdateAccessPoints()
		{
			string sMsg;
			bool bUpdated = false;
			int retcode = 1;
			byte[] bRxArray = null;
			List<WirelessAccessPointInfo> WirelessAccessPoints = new List<WirelessAccessPointInfo>();
			try
			{
				if (m_Type == NetworkAdapterType.Wireless)
                {
					//Get from Engine.
					bRxArray = m_SendEngineCommand(31, null, ref retcode);
					if (retcode == 0)
                    {
						CMND_ENGINE_REPLY_WirelessAccessPointsGet E = new CMND_ENGINE_REPLY_WirelessAccessPointsGet(bRxArray);
						for (int idx = 0; idx < E.Count; idx++)
							WirelessAccessPoints.Add(E.GetWirelessAccessPointInfo(idx));
						bUpdated = v_UpdateAccessPoints(WirelessAccessPoints);
                    }

				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateAccessPoints() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdated);
		}
		/// <summary>
		/// Rebuilds the profile list from the reply in the same way as m_UpdateAccessPoints.
		/// </summary>
		private bool																		m_UpdateProfiles()
		{
			string sMsg;
			bool bUpdated = false;
			int retcode = 1;
			byte[] bRxArray = null;
			List<WirelessProfileInfo> WirelessProfiles = new List<WirelessProfileInfo>();
			try
			{
				if (m_Type == NetworkAdapterType.Wireless)
				{
					//Get from Engine.
					bRxArray = m_SendEngineCommand(23, null, ref retcode);
					if (retcode == 0)
					{
						CMND_ENGINE_REPLY_WirelessProfilesGet E = new CMND_ENGINE_REPLY_WirelessProfilesGet(bRxArray);
						for (int idx = 0; idx < E.Count; idx++)
							WirelessProfiles.Add(E.GetWirelessProfileInfo(idx));
						bUpdated = v_UpdateProfiles(WirelessProfiles);
					}

				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_UpdateProfiles() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bUpdated);
		}

		private NetworkAdapterLocal															m_GetNetworkAdapterLocal()
		{
			string sMsg;
			NetworkAdapterLocal[] NetworkAdapters = null;
			NetworkAdapterLocal E = null;
			IPAddress MyAddress;
			IPAddress NetAddress;
			try
			{
				// IPAddress.Address is defined only for IPv4 and throws for other address
				// families. That exception is caught below, and the method then returns null.
				MyAddress = new IPAddress(m_IPAddress.Address & m_SubnetMask.Address);
				NetworkAdapters = (NetworkAdapterLocal[])NetworkManagerLocal.Instance.i_NetworkAdaptersGet();
				foreach (NetworkAdapterLocal N in NetworkAdapters)
				{
					NetAddress = new IPAddress(N.IPAddress.Address & N.SubnetMask.Address);
					if (NetAddress.Equals(MyAddress))
					{
						E = N;
						break;
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_GetNetworkAdapterLocal() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (E);
		}
		/// <summary>
		/// Returns true if any local adapter reports Up. An empty list or all adapters down give
		/// false.
		/// </summary>
		private bool																		m_IsNetworkAdapterLocalOperationalStatusUp()
		{
			string sMsg;
			bool bRetVal = false;
			NetworkAdapterLocal[] NetworkAdapters = null;
			try
			{
				NetworkAdapters = (NetworkAdapterLocal[])NetworkManagerLocal.Instance.i_NetworkAdaptersGet();
				foreach (NetworkAdapterLocal E in NetworkAdapters)
				{
					if (E.OperationalStatus == OperationalStatus.Up)
					{
						bRetVal = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_IsNetworkAdapterLocalOperationalStatusUp() Exception = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Opens a fresh connection for each call and closes it afterwards. _RetCode is set to 1
		/// first and changes only when the engine replies, so an unset address, a failed connect or
		/// an exception all leave 1. Returns the reply bytes, or null.
		/// </summary>
		private byte[]																		m_SendEngineCommand(int _CommandId, Byte[] _CommandArray, ref int _RetCode)
		{
			string sMsg;
			byte[] bRetVal = null;
			_RetCode = 1;
			try
			{
				// IPAddress.None means the parameters do not yet say where the engine is. Equals
				// compares the address value.
				if (!m_ConnectivityParameters.IPAddress.Equals(IPAddress.None))
                {
					ConnectServiceEngine E = new ConnectServiceEngine(m_ConnectivityParameters.ComputerName, m_ConnectivityParameters.IPAddress,
																			m_ConnectivityParameters.NetTcpPort, m_ConnectivityParameters.HttpPort,
																			m_ConnectivityParameters.WcfConnectionType, m_ConnectivityParameters.SendTimeout);
					if (E.Connect() == enumWcfConnectionStatus.Connected)
					{
						// Non-zero codes are logged here together with the command id, so callers
						// do not need to log them again.
						bRetVal = E.Command(_CommandId, _CommandArray, ref _RetCode);
						if (_RetCode != 0)
						{
							sMsg = string.Format("m_SendEngineCommand() RetCode = {0}, Command Id = {1}", _RetCode, _CommandId);
							m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
						}
						E.Disconnect();
					}
					else
					{
						m_DiagSendMsg(enumDiagMsgType.Error, "m_SendEngineCommand() _ServiceEngine.Connect() FAILED", false);
					}
					E.Dispose();
				}
				else
                {
					sMsg = string.Format("m_SendEngineCommand() INVALID (CP) IP Address = {0}", m_ConnectivityParameters.IPAddress.ToString());
					m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
                }
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_SendEngineCommand() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
			return (bRetVal);
		}
		/// <summary>
		/// Creates the events before starting the thread, with the same single-creation check as
		/// m_TestAccessCreate.
		/// </summary>
		private void																		m_IPCommandCreate()
		{
			string sMsg;
			try
			{
				if (m_IPCommandThread == null)
				{
					m_IPCommandWO = new AutoResetEvent[(int)enumIPCommandEvents.NumEvents];
					m_IPCommandWO[(int)enumIPCommandEvents.Exit] = new AutoResetEvent(false);
					m_IPCommandWO[(int)enumIPCommandEvents.Issue] = new AutoResetEvent(false);
					m_IPCommandThread = new Thread(t_IPCommands);
					m_IPCommandThread.Start();
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_IPCommandCreate() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, false);
			}
		}
		/// <summary>
		/// Sets Exit and joins. A batch in progress finishes before the join returns.
		/// </summary>
		private void																		m_IPCommandRelease()
		{
			string sMsg;
			try
			{
				if (m_IPCommandThread != null)
				{
					if (m_IPCommandThread.IsAlive)
					{
						m_IPCommandWO[(int)enumIPCommandEvents.Exit].Set();
						m_IPCommandThread.Join();
					}
				}
			}
			catch (Exception e)
			{
				sMsg = string.Format("m_IPCommandRelease() catch (Exception) = {0}", e.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, sMsg, true);
			}
		}
		/// <summary>
		/// WaitPeriod starts at Timeout.Infinite (-1 ms), which waits with no timeout. A Delay
		/// signal switches it to 2000 ms. When that period runs out, the timeout is handled like
		/// Immediate.
		/// </summary>
		private void																		t_TestAccess()
		{
			bool bExitThread = false;
			int WaitStatus = (int)enumTestAccessEvents.Exit;
			TimeSpan WaitPeriod = TimeSpan.FromMilliseconds(Timeout.Infinite);
			while (bExitThread != true)
			{
				// Returns the lowest signalled index, or WaitHandle.WaitTimeout once an armed 2000
				// ms period runs out with no signal.
				WaitStatus = WaitHandle.WaitAny(m_TestAccessWO, WaitPeriod);
				if (WaitStatus == (int)enumTestAccessEvents.Immediate || WaitStatus == WaitHandle.WaitTimeout)
				{
					if (m_Shutdown != true)
					{
						m_TestAccessStatus();
                    }
					// Resetting to infinite after each test means a retry only happens when a new
					// Delay is signalled. A failing test signals Delay itself, so the next wait
					// returns Delay, arms 2000 ms, and the wait after that times out into another
					// test.
					WaitPeriod = TimeSpan.FromMilliseconds(Timeout.Infinite);
				}
				// Delay does not test; it only arms the timer. An Immediate signal arriving first
				// tests sooner and clears the timer through the reset above.
				if (WaitStatus == (int)enumTestAccessEvents.Delay)
				{
					WaitPeriod = TimeSpan.FromMilliseconds(2000);
				}
				else
				{
					if (WaitStatus == (int)enumTestAccessEvents.Exit)
						bExitThread = true;
				}

			}
		}
		/// <summary>
		/// Waits for issue requests with no timeout and sends the whole queue as one batch,
		/// followed by a single issue request.
		/// </summary>
		private void																		t_IPCommands()
		{
			string sMsg;
			bool bThreadExit = false;
			int retcode = 1;
			int WaitStatus = (int)enumIPCommandEvents.Exit;

			while (!bThreadExit)
			{
				// No timeout is given, so this blocks until Issue or Exit is set.
				WaitStatus = WaitHandle.WaitAny(m_IPCommandWO);
				if (WaitStatus == (int)enumIPCommandEvents.Issue)
				{
					//Locally(Active) added by user
					if (!m_ConnectivityParameters.IPAddress.Equals(IPAddress.None))
					{
						// The lock is held for the whole batch, so commands queued meanwhile wait
						// and go out with the next issue.
						lock (m_IPCommands)
						{
							// bAccepted ANDs every return code. For example, if three adds return
							// 0 and the issue returns 2, the status is Failed.
							bool bAccepted = true;
							foreach (IPCommand E in m_IPCommands)
							{
								CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd F = new CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd(m_Id, E);
								m_SendEngineCommand(F.CommandId, F.ToByteArray(), ref retcode);
								bAccepted &= (retcode == 0);
								sMsg = string.Format("t_IPCommands() sending IPCommand = {0}", E.Command.ToString());
								m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
							}
							// Every queued command is sent before this issue request. The status
							// below is Failed when the engine refused any of them or the issue.
							CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue D = new
								CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue(m_Id);
							// Sent only after every queued command, so the engine receives the
							// full set before it is told to apply them.
							m_SendEngineCommand(D.CommandId, D.ToByteArray(), ref retcode);
							bAccepted &= (retcode == 0);
							//This engine is being disconnect due to Ip Setting changes
							if (m_ConnectivityParameters.NetworkAdapterId == m_Id)
							{
								//Delete local adapter thread
								new System.Threading.Thread(new ParameterizedThreadStart(e_RemoveNetworkAdapter)).Start(
									new EventArgsRemoveNetworkAdapter(m_Id, m_Name, true, true));
							}

							// Raised once per batch, after the removal request (if any) has been
							// started.
							new System.Threading.Thread(new ParameterizedThreadStart(
								e_IPSettingsChangeStatus)).Start(
								new EventArgsIPSettingsChangeStatus(m_Id, m_Name, bAccepted ? NetworkAdapterIPSettingsChangeStatus.Complete : NetworkAdapterIPSettingsChangeStatus.Failed));

							// Cleared only after the send, so a batch is never sent twice in this
							// branch.
							m_IPCommands.Clear();
						}
					}
					//Locally(Active) added by user, Network Adapter has been dropped --- special case
					else if (m_AccessStatus == enumWcfAccessStatus.NotLocallyAccessible)
					{
						//Dropped Network Adapter can not handle m_SendEngineCommand();
						//Save since may be used later to send to correct adapter
						lock (m_IPCommands)
						{
							// The engine cannot be reached here, so each command is wrapped in a
							// discovery message keyed by Id and MacAddress and passed to the local
							// manager. An issue message follows, and then this adapter asks to be
							// removed.
							NetworkManagerLocal M = NetworkManagerLocal.Instance;
							foreach (IPCommand E in m_IPCommands)
							{
								sMsg = string.Format("t_IPCommands() sending IPCommand = {0}", E.Command.ToString());
								m_DiagSendMsg(enumDiagMsgType.Info, sMsg, false);
								DiscoverIPCmndAddMsg F = new DiscoverIPCmndAddMsg(Id, MacAddress, E);
								M.i_DiscoverIPCmndAddMsg(F);
							}
							DiscoverIPCmndIssueMsg D = new DiscoverIPCmndIssueMsg(Id, MacAddress);
							M.i_DiscoverIPCmndIssueMsg(D);
							//delete this adapter
							new System.Threading.Thread(new ParameterizedThreadStart(e_RemoveNetworkAdapter)).Start(
							new EventArgsRemoveNetworkAdapter(m_Id, m_Name, true, true));
						}
					}
				}
				else if (WaitStatus == (int)enumIPCommandEvents.Exit)
				{
					// Exit ends the loop. Any commands still queued are not sent.
					bThreadExit = true;
				}
			}
		}
		/// <summary>
		/// Runs only when a diagnostic object exists. Base properties are created first, and then
		/// this class's ten, each index returned through an out parameter into its DP_ field for
		/// later m_DiagSetProperty calls.
		/// </summary>
		protected override void																m_DiagCreateProperties()
		{
			if (m_DiagObject != null)
			{
				base.m_DiagCreateProperties();
				m_DiagObject.AddObjectProperty(out DP_ACCESS_STATUS, "Access Status", m_AccessStatus.ToString());
				m_DiagObject.AddObjectProperty(out DP_WAN_ENGINE, "WAN Engine", m_bWanEngine.ToString());
				m_DiagObject.AddObjectProperty(out DP_CP_COMPUTER_NAME, "(CP)Computer Name", m_ConnectivityParameters.ComputerName);
				m_DiagObject.AddObjectProperty(out DP_CP_IP_ADDRESS, "(CP)IP Address", m_ConnectivityParameters.IPAddress);
				m_DiagObject.AddObjectProperty(out DP_CP_WCF_CONNECTION_TYPE, "(CP)WCF Connection Type", m_ConnectivityParameters.WcfConnectionType.ToString());
				m_DiagObject.AddObjectProperty(out DP_CP_HTTP_PORT, "(CP)HTTP Port", m_ConnectivityParameters.HttpPort);
				m_DiagObject.AddObjectProperty(out DP_CP_NETTCP_PORT, "(CP)NETTCP Port", m_ConnectivityParameters.NetTcpPort);
				m_DiagObject.AddObjectProperty(out DP_CP_ADAPTER_ID, "(CP)Adapter ID", m_ConnectivityParameters.NetworkAdapterId.ToString());
				m_DiagObject.AddObjectProperty(out DP_CP_ADAPTER_TYPE, "(CP)Adapter Type", m_ConnectivityParameters.NetworkAdapterType.ToString());
				m_DiagObject.AddObjectProperty(out DP_FAILED_CONNECT_CTR, "Connection Currently Failing Ctr", m_FailedConnectionCtr);
			}
		}
	}
}
