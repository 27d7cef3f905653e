/*
 * Adds discovery messaging and queued IP-setting changes to a local network adapter. Discovery
 * uses a Discover object that exists only while discovery has been requested and the operational
 * status is Up. Its response callbacks are re-raised to subscribers, each on its own thread. The
 * v_Cmnd_* overrides only queue IPCommand objects in m_IPCommands. v_IssueCommands wakes a worker
 * thread, which runs the whole queue under its lock, reports Started and Complete status, asks for
 * an adapter refresh and then empties the queue. Dispose stops the worker, then releases Discover,
 * then disposes the base.
 */
using NetworkAdapterApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Controls;
using _calnoTo.Diagnostics;
using _calnoTo.DiscoveryMessages;
using _calnoTo.NetworkAdapters;

namespace _torleLin
{
    internal class NetworkAdapterLocalEx : NetworkAdapterLocal
    {
        #region enum

        /// <summary>
        /// Values index m_IPCommandWO, so their order matters: WaitAny returns the lowest signalled
        /// index, so when both events are set Exit (0) is seen before Issue (1). NumEvents sizes
        /// the array.
        /// </summary>
        internal enum enumIPCommandEvents
        {
            Exit = 0,
            Issue = 1,
            NumEvents = 2
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Backing delegates for the two events below; the raising methods read them without taking
        /// the accessor lock.
        /// </summary>
        private DiscoverResponseMsgEventHandler m_DiscoverResponseMsgHandler;
        private EventHandler m_RequestNetworkAdapterRefreshHandler;
        /// <summary>
        /// Null until m_DiscoverCreate runs and again after m_DiscoverRelease; callers test for
        /// null and then lock on the instance itself.
        /// </summary>
        internal Discover m_Discover;

        // ip commands
        private List <IPCommand> m_IPCommands = new List<IPCommand>();

        // ip commands execution thread
        private Thread m_IPCommandThread = null;

        // IPCommand
        private AutoResetEvent[] m_IPCommandWO = null;

        #endregion

        #region Protected Data Members

        /// <summary>
        /// Set by i_DiscoverEnable and never cleared here, so discovery is re-created each time
        /// m_UpdateDiscover sees the status return to Up.
        /// </summary>
        protected bool m_bDiscover;
        /// <summary>
        /// Copied into Discover.Broadcast only when a Discover is created; a later value does not
        /// reach an existing instance.
        /// </summary>
        protected enumDiscoverBroadcast m_DiscoverBroadcast;

        #endregion

        #region Event Handlers

        /// <summary>
        /// MethodImplOptions.Synchronized makes add and remove lock on this, so concurrent
        /// subscriptions do not lose each other.
        /// </summary>
        internal event DiscoverResponseMsgEventHandler OnDiscoverResponseMsgHandler 
                                                    { [MethodImpl(MethodImplOptions.Synchronized)] add { m_DiscoverResponseMsgHandler += value; } 
                                                      [MethodImpl(MethodImplOptions.Synchronized)] remove { m_DiscoverResponseMsgHandler -= value; }}
        internal event EventHandler OnRequestNetworkAdapterRefreshHandler
                                                    { [MethodImpl(MethodImplOptions.Synchronized)] add { m_RequestNetworkAdapterRefreshHandler += value; } 
                                                      [MethodImpl(MethodImplOptions.Synchronized)] remove { m_RequestNetworkAdapterRefreshHandler -= value; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// The worker thread is started before the admin check, so it exists even when IP updates
        /// are disabled. Any exception here is swallowed without logging.
        /// </summary>
        public NetworkAdapterLocalEx(NetworkAdapterType _Type) : base(_Type)
        {
            try
            {
                ChannelChangeAllow = true;

                m_IPCommandCreate();

                // admin is allowed to update IP properties, so we determine if at startup existing user is an Admin.
                bool IsAdmin = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);

                // determine if at startup this computer is an XP computer.
                bool IsXP = m_IsXP();

                // IP updates are enabled only for an administrator on a version for which m_IsXP
                // returns false, e.g. admin on 6.1 gives true and admin on 5.1 gives false.
                v_UpdateIPSettingsEnable((IsAdmin && !IsXP) ? true : false);
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>
        /// Only forwards to the base; a base exception is logged and not rethrown.
        /// </summary>
        public override void Shutdown()
        {
            String LogMsg;
            try
            {
                base.Shutdown();
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("NetworkAdapterLocalEx::Shutdown() catch (Exception e)\n{0}", ex.ToString());
				m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }

        /// <summary>
        /// The order is needed. The worker thread is joined first, so no batch is still using
        /// adapter state when the base is disposed. Discover is released before base.Dispose for
        /// the same reason.
        /// </summary>
        public override void Dispose()
        {
            String LogMsg;
            try
            {
                System.Diagnostics.Trace.WriteLine("NetworkAdapterLocalEx::Dispose() ENTER");

		        // Blocks until any running batch ends, including its one-second sleep.
		        m_IPCommandRelease();
                m_DiscoverRelease();
                base.Dispose();

                System.Diagnostics.Trace.WriteLine("NetworkAdapterLocalEx::Dispose() LEAVE");
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("NetworkAdapterLocal::Dispose() catch (Exception e)\n{0}", ex.ToString());
				m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Discover's callback thread returns at once. Subscribers run on a new thread per
        /// response, so two responses may reach them concurrently and in any order.
        /// </summary>
        private void m_OnDiscoverResponseMsgHandler(object _Sender, EventArgsDiscoverResponseMsg _Event)
        {
            Thread DiscoverResponseMsgThread = new Thread(this.e_DiscoverResponseMsg);
            DiscoverResponseMsgThread.Start(_Event);
        }

        private void e_DiscoverResponseMsg(object _Param)
        {
            String LogMsg;
            try
            {
                // m_Shutdown suppresses delivery once shutdown has begun; a response already
                // queued on a thread is then dropped.
                if ((m_DiscoverResponseMsgHandler != null) && (!m_Shutdown))
                {
                    m_DiscoverResponseMsgHandler(this, (EventArgsDiscoverResponseMsg)_Param);
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("e_DiscoverResponseMsg() EXCEPTION = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }

        /// <summary>
        /// Started by the worker after each batch so subscribers can re-read adapter settings
        /// without blocking the worker.
        /// </summary>
        private void e_RequestNetworkAdapterRefresh() 
        {
			String LogMsg;
            try
            {
                if ((m_RequestNetworkAdapterRefreshHandler != null) && (!m_Shutdown))
                {
                    m_RequestNetworkAdapterRefreshHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("e_DiscoverResponseMsg() EXCEPTION = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Records the request even when the adapter is not Up, so m_UpdateDiscover can create
        /// Discover later. Returns true only if this call created Discover, e.g. false when the
        /// adapter is down or Discover already existed.
        /// </summary>
        internal bool i_DiscoverEnable(enumDiscoverBroadcast _DiscoverBroadcast)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                m_bDiscover = true;
                m_DiscoverBroadcast = _DiscoverBroadcast;
    

			    m_DiagSendMsg(enumDiagMsgType.Info, "DiscoverEnable() called", false);
                if (m_OperationalStatus == OperationalStatus.Up)
			    {
                    if ((RetVal = m_DiscoverCreate()) == true)
                    {
                        // A new Discover is handed the current address at once rather than waiting
                        // for the next v_UpdateIPAddress.
                        m_UpdateDiscoverIPAddress(m_IPAddress);
                    }
			    }     
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("DiscoverEnable() catch (Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Does nothing when discovery is not running; the lock serializes the request with create,
        /// release and address updates.
        /// </summary>
        internal bool i_DiscoverRequestMsg()
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                if (m_Discover != null)
                {
                    lock (m_Discover)
                    {
                        m_Discover.DiscoverRequestMsg();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("DiscoverMessage() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Returns Discover's own result, or false when there is no Discover or the call throws.
        /// </summary>
        internal bool i_DiscoverIPCmndAddMsg(DiscoverIPCmndAddMsg _DiscoverIPCmndAddMsg)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                if (m_Discover != null)
                {
                    lock (m_Discover)
                    {
                        m_DiagSendMsg(enumDiagMsgType.Info, "i_DiscoverIPCmndAddMsg() called", false);
                        RetVal = m_Discover.DiscoverIPCmndAddMsg(_DiscoverIPCmndAddMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("i_DiscoverIPCmndAddMsg() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Same pattern as i_DiscoverIPCmndAddMsg, for the issue message.
        /// </summary>
        internal bool i_DiscoverIPCmndIssueMsg(DiscoverIPCmndIssueMsg _DiscoverIPCmndIssueMsg)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                if (m_Discover != null)
                {
                    lock (m_Discover)
                    {
                        m_DiagSendMsg(enumDiagMsgType.Info, "i_DiscoverIPCmndIssueMsg() called", false);
                        RetVal = m_Discover.DiscoverIPCmndIssueMsg(_DiscoverIPCmndIssueMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("i_DiscoverIPCmndIssueMsg() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Discovery is re-evaluated only when the base call returns true: Up creates it if
        /// requested, any other status releases it.
        /// </summary>
        protected override bool v_UpdateOperationalStatus(OperationalStatus _OperationalStatus)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                if ((RetVal = base.v_UpdateOperationalStatus(_OperationalStatus)) == true)
                {
                    m_UpdateDiscover();
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("v_UpdateOperationalStatus() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Forwards the stored m_IPAddress, not the argument, after the base call and whatever the
        /// base returned.
        /// </summary>
        protected override bool v_UpdateIPAddress(IPAddress _IPAddress)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                RetVal = base.v_UpdateIPAddress(_IPAddress);
                m_UpdateDiscoverIPAddress(m_IPAddress);
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("v_UpdateIPAddress() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Shows a modal dialog, so it must run on a thread that can own WPF windows. A cancelled
        /// dialog returns false with an empty key.
        /// </summary>
        protected override bool v_GetSecurityKey(out String _SecurityKey)
        {
            String LogMsg;
            bool RetVal = true;
            _SecurityKey = "";

            try
            {
                AddWifiProfileDlg.SecurityKeyDlg SecurityKey = new AddWifiProfileDlg.SecurityKeyDlg();

                // ShowDialog returns bool?; .Value throws if it is null, and that exception is
                // caught and logged below.
                if (SecurityKey.ShowDialog().Value == true)
                {
                    _SecurityKey = SecurityKey.SecurityKey;
                }
                else
                {
                    RetVal = false;
                }
                SecurityKey.Close();
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("v_GetSecurityKey() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
            return RetVal;
        }		
		
        /// <summary>
        /// Same flow as v_GetSecurityKey, for an SSID.
        /// </summary>
        protected override bool v_GetSSID(out String _SSID)
        {
            String LogMsg;
            bool RetVal = true;
            _SSID = "";

            try
            {
                AddWifiProfileDlg.SSIDDlg SSID = new AddWifiProfileDlg.SSIDDlg();

                if (SSID.ShowDialog().Value == true)
                {
                    _SSID = SSID.SSID;
                }
                else
                {
                    RetVal = false;
                }
                SSID.Close();
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("v_GetSSID() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
            return RetVal;
        }

        /// <summary>
        /// The profile name is set to the entered SSID. On cancel the profile is left unchanged and
        /// the method returns false.
        /// </summary>
        protected override bool v_GetProfile(ref TemporaryWirelessProfileInfo _TemporaryProfile)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                AddWifiProfileDlg.AddProfileDlg AddProfile = new AddWifiProfileDlg.AddProfileDlg();

                if (AddProfile.ShowDialog() == true)
                {
                    // Only filled after the dialog is accepted, so a cancelled dialog leaves every
                    // field of the caller's profile as it was.
                    _TemporaryProfile.ProfileName = AddProfile.SSID;
                    _TemporaryProfile.SSID = AddProfile.SSID;
                    _TemporaryProfile.NonBroadcast = AddProfile.ConnectNotBroadcasting;
                    _TemporaryProfile.ConnectionType = AddProfile.ConnectionType;
                    _TemporaryProfile.ConnectionMode = AddProfile.ConnectionMode;
                    _TemporaryProfile.Authentication = AddProfile.Authentication;
                    _TemporaryProfile.Encryption = AddProfile.Encryption;
                    _TemporaryProfile.SecurityKey = AddProfile.SecurityKey;
                    RetVal = true;
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_GetProfile() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
            return RetVal;
        }

        /// <summary>
        /// Nothing is applied here; the command waits in m_IPCommands until v_IssueCommands wakes
        /// the worker. The lock makes a caller wait while a batch is running.
        /// </summary>
        protected override void v_Cmnd_SetIPConfig(bool _DhcpEnable, IPAddress _IPAddress, IPAddress _SubnetMask, IPAddress _Gateway)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    // In the DHCP case the address and mask arguments are not recorded; only the
                    // flag and gateway go into the command.
                    if (_DhcpEnable == true)
                    {
                        IPCommand IPCmnd_Dhcp = new IPCommand(enumIPCommands.IP_DHCP_ENABLE);
                        IPCmnd_Dhcp.AdapterName = m_Name;
                        IPCmnd_Dhcp.AdapterId = m_Id;
                        IPCmnd_Dhcp.IPDhcpEnable = _DhcpEnable;
                        IPCmnd_Dhcp.Gateway = _Gateway;
                        m_IPCommands.Add(IPCmnd_Dhcp);
                    }
                    else
                    {
                        IPCommand IPCmnd_StaticStaticIPConfig = new IPCommand(enumIPCommands.IP_STATIC_SETTINGS);
                        IPCmnd_StaticStaticIPConfig.AdapterName = m_Name;
                        IPCmnd_StaticStaticIPConfig.AdapterId = m_Id;
                        IPCmnd_StaticStaticIPConfig.IPAddress = _IPAddress;
                        IPCmnd_StaticStaticIPConfig.Subnet = _SubnetMask;
                        IPCmnd_StaticStaticIPConfig.Gateway = _Gateway;
                        m_IPCommands.Add(IPCmnd_StaticStaticIPConfig);
                    }
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_Cmnd_SetIPConfig() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }

        /// <summary>
        /// Queues a remove-all followed by one add per address, in enumeration order. For two
        /// gateways that is three commands; an empty list queues only the remove-all.
        /// </summary>
        protected override void v_Cmnd_ChangeGateways(IEnumerable<IPAddress> _Gateways)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    IPCommand IPCmnd = new IPCommand(enumIPCommands.GATEWAY_REMOVE_ALL);
                    IPCmnd.AdapterName = m_Name;
                    IPCmnd.AdapterId = m_Id;
                    m_IPCommands.Add(IPCmnd);

                    foreach (IPAddress gw in _Gateways)
                    {
                        IPCommand IPCmnd_GW_Add = new IPCommand(enumIPCommands.GATEWAY_ADD);
                        IPCmnd_GW_Add.AdapterName = m_Name;
                        IPCmnd_GW_Add.AdapterId = m_Id;
                        IPCmnd_GW_Add.Gateway = gw;
                        m_IPCommands.Add(IPCmnd_GW_Add);
                    }
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_Cmnd_ChangeGateways() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }

        /// <summary>
        /// Queues a single DNS_SOURCE command carrying the DHCP flag.
        /// </summary>
        protected override void v_Cmnd_SetDnsServerConfig(bool _DhcpEnable)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    IPCommand IPCmnd_DnsDHCP = new IPCommand(enumIPCommands.DNS_SOURCE);
                    IPCmnd_DnsDHCP.AdapterName = m_Name;
                    IPCmnd_DnsDHCP.AdapterId = m_Id;
                    IPCmnd_DnsDHCP.DnsDhcpEnable = _DhcpEnable;
                    m_IPCommands.Add(IPCmnd_DnsDHCP);
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_SetDnsServerConfiguration() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }
        
        /// <summary>
        /// Same remove-all-then-add pattern as v_Cmnd_ChangeGateways, for DNS servers.
        /// </summary>
        protected override void v_Cmnd_ChangeDnsServers(IEnumerable<IPAddress> _DnsServers)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    IPCommand IPCmnd = new IPCommand(enumIPCommands.DNS_REMOVE_ALL);
                    IPCmnd.AdapterName = m_Name;
                    IPCmnd.AdapterId = m_Id;
                    m_IPCommands.Add(IPCmnd);

                    foreach (IPAddress dns in _DnsServers)
                    {
                        IPCommand IPCmnd_Dns_Add = new IPCommand(enumIPCommands.DNS_ADD);
                        IPCmnd_Dns_Add.AdapterName = m_Name;
                        IPCmnd_Dns_Add.AdapterId = m_Id;
                        IPCmnd_Dns_Add.DnsServer = dns;
                        m_IPCommands.Add(IPCmnd_Dns_Add);
                    }
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_Cmnd_ChangeDnsServers() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }
       
        /// <summary>
        /// Queues a single WIN_SOURCE command carrying the DHCP flag.
        /// </summary>
        protected override void v_Cmnd_SetWinServerConfig(bool _DhcpEnable)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    IPCommand IPCmnd_WinDHCP = new IPCommand(enumIPCommands.WIN_SOURCE);
                    IPCmnd_WinDHCP.AdapterName = m_Name;
                    IPCmnd_WinDHCP.AdapterId = m_Id;
                    IPCmnd_WinDHCP.WinDhcpEnable = _DhcpEnable;
                    m_IPCommands.Add(IPCmnd_WinDHCP);
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_Cmnd_SetWinServerConfig() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }
        
        /// <summary>
        /// Same remove-all-then-add pattern, for Win servers.
        /// </summary>
        protected override void v_Cmnd_ChangeWinServers(IEnumerable<IPAddress> _WinServers)
        {
            String LogMsg;
            try
            {
                lock (m_IPCommands)
                {
                    IPCommand IPCmnd = new IPCommand(enumIPCommands.WIN_REMOVE_ALL);
                    IPCmnd.AdapterName = m_Name;
                    IPCmnd.AdapterId = m_Id;
                    m_IPCommands.Add(IPCmnd);

                    foreach (IPAddress wins in _WinServers)
                    {
                        IPCommand IPCmnd_Wins_Add = new IPCommand(enumIPCommands.WIN_ADD);
                        IPCmnd_Wins_Add.AdapterName = m_Name;
                        IPCmnd_Wins_Add.AdapterId = m_Id;
                        IPCmnd_Wins_Add.WinServer = wins;
                        m_IPCommands.Add(IPCmnd_Wins_Add);
                    }
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_Cmnd_ChangeWinServers() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }

        /// <summary>
        /// Wakes the worker only when at least one command is queued. AutoResetEvent folds several
        /// Set calls before the worker waits into one wake; this is enough because one pass drains
        /// the whole list.
        /// </summary>
        protected override void v_IssueCommands()
        {
            String LogMsg;
            try
            {
                if (m_IPCommands.Count() >= 1)
                {
                    m_IPCommandWO[(int)enumIPCommandEvents.Issue].Set();  
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("v_IssueCommands() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates Discover only when none exists. It returns true only in that case, so repeated
        /// calls are harmless and report false.
        /// </summary>
        private bool m_DiscoverCreate()
        {
            String LogMsg;
            bool RetVal = false;
            
            try
            {
                if (m_Discover == null)
                {
                    m_DiagSendMsg(enumDiagMsgType.Info, "DiscoverCreate() called", false);

                    m_Discover = new Discover();
                    lock (m_Discover)
                    {
                        // Settings are copied and the handler attached under the instance lock
                        // before other callers can use it.
                        m_Discover.Diagnostics(m_DiagnosticsEnabled, m_DiagId);
                        m_Discover.Broadcast = m_DiscoverBroadcast;
                        m_Discover.OnDiscoverResponseMsgHandler += new DiscoverResponseMsgEventHandler(this.m_OnDiscoverResponseMsgHandler);
                    }
                    RetVal = true;
                }
            }
		    catch(Exception ex)
            {
                LogMsg = String.Format("m_DiscoverCreate() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Disposes under the instance lock, then clears the field, so later callers see null and
        /// skip Discover.
        /// </summary>
        private void m_DiscoverRelease()
        {
            String LogMsg;
            try
            {
                if (m_Discover != null)
                {
                    lock (m_Discover)
                    {
                        m_DiagSendMsg(enumDiagMsgType.Info, "m_DiscoverRelease() called", false);
                        m_Discover.Dispose();
                    }
                    m_Discover = null;
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_DiscoverRelease() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }

        /// <summary>
        /// Called after a status change. Up with discovery requested creates Discover if absent;
        /// any other status releases it.
        /// </summary>
        private void m_UpdateDiscover()
        {
            String LogMsg;
            try
            {
                if (m_OperationalStatus == OperationalStatus.Up)
                {
                    if (m_bDiscover)
                    {
                        m_DiscoverCreate();
                    }
                }
                else
                {
                    m_DiscoverRelease();
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_UpdateDiscover() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
        }

        /// <summary>
        /// Skips quietly when discovery is not running.
        /// </summary>
        private bool m_UpdateDiscoverIPAddress(IPAddress _IPAddress)
        {
            String LogMsg;
            bool RetVal = false;

            try
            {
                if (m_Discover != null)
                {
                    lock (m_Discover)
                    {
                        m_Discover.UpdateIPAddress(_IPAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_UpdateDiscoverIPAddress() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }
            return RetVal;
        }

        /// <summary>
        /// Runs once: the null check stops a second thread. The events start unsignalled, so the
        /// worker blocks until Issue or Exit is set.
        /// </summary>
        private void m_IPCommandCreate()
        {
            String LogMsg;
            try
            {
                if (m_IPCommandThread == null)
                {
                    m_IPCommandWO = new AutoResetEvent[(int)enumIPCommandEvents.NumEvents];
                    m_IPCommandWO[(int)enumIPCommandEvents.Exit] = new AutoResetEvent(false);
                    m_IPCommandWO[(int)enumIPCommandEvents.Issue] = new AutoResetEvent(false);

                    m_IPCommandThread = new Thread(this.t_IPCommands);
                    m_IPCommandThread.Start();
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_IPCommandCreate() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
            }       
        }

        /// <summary>
        /// Signals Exit and waits for the worker. If Issue is also pending, WaitAny picks Exit
        /// first, so a queued but unissued batch is not run.
        /// </summary>
        private void m_IPCommandRelease()
        {
            String LogMsg;
            try
            {
                if ((m_IPCommandThread != null) && (m_IPCommandThread.IsAlive))
                {
                    m_IPCommandWO[(int)enumIPCommandEvents.Exit].Set();
                    m_IPCommandThread.Join();
                }
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_IPCommandRelease() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
        }

        /// <summary>
        /// True only for major version 5 with minor at least 1, e.g. 5.1 and 5.2 give true, while
        /// 5.0 and 6.1 give false. On exception it returns false.
        /// </summary>
        private bool m_IsXP()
        {
            bool RetVal = false;
            string LogMsg;

            try
            {
                RetVal = ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1)) ? true : false;
                LogMsg = String.Format("m_IsXP() {0}, Version = {1}.{2}", RetVal.ToString(), Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
                m_DiagSendMsg(enumDiagMsgType.Info, LogMsg, true);
            }
            catch (Exception ex)
            {
                LogMsg = String.Format("m_IsXP() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, true);
            }
            return RetVal;
        }

        /// <summary>
        /// Worker loop. Each wake handles one event: Issue runs the queued batch and Exit ends the
        /// loop.
        /// </summary>
        private void t_IPCommands()
        {
            String LogMsg;
            bool Shutdown = false;
            int EventId = 0;
            bool CmndStatus = false;

            while (!Shutdown)
            {
                // Blocks until an event is set; the returned index is the enumIPCommandEvents
                // value of the event that woke the thread.
                EventId = WaitHandle.WaitAny(m_IPCommandWO);
                if (EventId == (int)enumIPCommandEvents.Issue)
                {
                    // The lock is held for the whole batch, including the sleep, so commands
                    // queued meanwhile wait and join the next batch.
                    lock (m_IPCommands)
                    {
                        // Status events go out on their own threads so listeners cannot stall the
                        // batch.
                        Thread IPSettingsStatusThread = new Thread(this.e_IPSettingsChangeStatus);
                        IPSettingsStatusThread.Start(new EventArgsIPSettingsChangeStatus(m_Id, m_Name, NetworkAdapterIPSettingsChangeStatus.Started));
                    
                        foreach (IPCommand Command in m_IPCommands)
                        {
                            // Builds the command's arguments just before running it, so the logged
                            // arguments are the ones used.
                            Command.PrepareArgument();
                            LogMsg = String.Format("t_IPCommands() \"{0}\"\rArguments = {1}", Command.Command.ToString(), Command.CommandArguments);
                            m_DiagSendMsg(enumDiagMsgType.Info, LogMsg, false);

                            // continue issuing commands ignoring the failures
                            CmndStatus = Command.IssueCommand();
                            // A failed command is logged with its output and the loop goes on to
                            // the next one.
                            if (!CmndStatus)
                            {
                                LogMsg = String.Format("t_IPCommands() \"{0}\" failed Command Output = {1}", Command.Command.ToString(), Command.CommandOutput);
                                m_DiagSendMsg(enumDiagMsgType.Error, LogMsg, false);
                            }
                        }
                        // The refresh request runs on its own thread; the worker still holds the
                        // lock, so a subscriber that queues commands would wait until the batch
                        // ends.
                        Thread RefreshNetworkAdapter = new Thread(this.e_RequestNetworkAdapterRefresh);
                        RefreshNetworkAdapter.Start();

                        Thread.Sleep(1000 /* = 1 sec */);   // give time for windows NetworkChange_NetworkAddressChanged to kick in

                        IPSettingsStatusThread = new Thread(this.e_IPSettingsChangeStatus);
                        IPSettingsStatusThread.Start(new EventArgsIPSettingsChangeStatus(m_Id, m_Name, NetworkAdapterIPSettingsChangeStatus.Complete));

                        // Cleared only after the batch and Complete event, so the next Issue sees
                        // only commands added afterwards. A wake that finds the list empty still
                        // sends Started and Complete and requests a refresh.
                        m_IPCommands.Clear();
                    }
                }
                else
                    if (EventId == (int)enumIPCommandEvents.Exit)
                {
                    // Ends the loop so the Join in m_IPCommandRelease returns.
                    Shutdown = true;        
                }
            }
            
        }
        #endregion
    }
}
