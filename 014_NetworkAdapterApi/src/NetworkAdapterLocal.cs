/*
 * Manages one local network adapter. It reads the adapter's IPv4, gateway, DNS and WINS settings
 * from the Windows registry under the Tcpip and NetBT keys, or from the NetworkInterface itself
 * where no such key exists. It also wraps a wireless access object that handles scanning,
 * connecting, channel changes and profile edits. SetNetworkAdapter must run first, because it sets
 * m_Id and every registry path is built from it; SetWlanAdapter then creates the wireless object
 * and subscribes to its events. A request raises a Started status and sets a flag, and the
 * matching event handler later raises Complete or Failed. Each status or settings notification is
 * raised on a new thread, and most methods catch errors and send them as diagnostic messages
 * instead of throwing.
 */
namespace NetworkAdapterApi
{
    using System;
    using System.Collections.Generic; 
    using System.Threading; 
    using System.Net; 
    using System.Net.NetworkInformation;
    using System.Diagnostics;
    using System.Linq;

    using _calnoTo.Diagnostics;
    using _calnoTo.NetworkAdapters;

    using WirelessAccess;

    using Microsoft.Win32;

    public class NetworkAdapterLocal: NetworkAdapterWireless
    {
        /// <summary>
        /// Stays null until SetWlanAdapter creates it on a system other than XP. While it is null,
        /// every wireless request in this class returns false and does nothing, and
        /// m_UpdateAccessPoints leaves the access point list as it is.
        /// </summary>
        protected IWirelessAccess
            m_IWirelessAccess;

        /// <summary>
        /// Each flag records that this object started an operation and is waiting for its result
        /// event. m_ConnectCalled and m_DisconnectCalled are set only when the wireless layer
        /// accepts the request, and they are cleared by the matching handler. m_ChannelChangeAllow
        /// is copied into each access point on every refresh.
        /// </summary>
        protected bool
            m_ChannelChangeAllow = false,
            m_DisconnectCalled = false,
            m_ConnectCalled = false;

        /// <summary>
        /// Takes no wireless or interface data here. SetNetworkAdapter, and for wireless adapters
        /// SetWlanAdapter, must follow before the settings or the access points mean anything.
        /// </summary>
        public NetworkAdapterLocal(NetworkAdapterType _Type)
            : base(_Type)
        {
        }

        /// <summary>
        /// Stops the wireless layer before the base adapter. Both calls share one try block, so an
        /// exception from the wireless layer means base.Shutdown is not reached; the exception is
        /// only reported as a diagnostic message.
        /// </summary>
        public override void Shutdown()
        {
            string
                lMsg = string.Empty;

            try
            {
                if (m_IWirelessAccess != null)
                    m_IWirelessAccess.Shutdown();
                base.Shutdown();
            }
            catch (Exception e)
            {
                lMsg = string.Format("Shutdown::Dispose() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
        }

        /// <summary>
        /// Same order as Shutdown: the wireless object is disposed first, then the base. An
        /// exception from either is caught and reported, and the Trace lines show whether LEAVE was
        /// reached.
        /// </summary>
        public override void Dispose()
        {
            string
                lMsg = string.Empty;

            try
            {
                Trace.WriteLine("NetworkAdapterLocal::Dispose() ENTER");

                if (m_IWirelessAccess != null)
                    m_IWirelessAccess.Dispose();
                
                base.Dispose();

                Trace.WriteLine("NetworkAdapterLocal::Dispose() LEAVE");
            }
            catch (Exception e)
            {
                lMsg = string.Format("NetworkAdapterLocal::Dispose() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
        }

        /// <summary>
        /// Publishes a heartbeat counter as diagnostic property 0. The post-increment sends the
        /// current value and then advances it, so successive ticks send 0, 1, 2 when the counter
        /// starts at 0.
        /// </summary>
        protected override void m_OnDiagTimerElapsed(object sender, System.Timers.ElapsedEventArgs e) 
        {
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty(0, m_DiagCtr++);
        }

        /// <summary>
        /// Runs when the wireless layer finishes a scan started by v_ScanAccessPoint or by some
        /// other source. It only rebuilds the access point list; no status event is raised for
        /// scans.
        /// </summary>
        private void m_OnScanCompleteHandler(object sender, EventArgs e)
        {
            string
                lMsg = string.Empty;

            try
            {
                m_DiagSendMsg(enumDiagMsgType.Info, "m_OnScanCompleteHandler() called", false);
                m_UpdateAccessPoints();
            }
            catch (Exception ex)
            {
                lMsg = string.Format("m_OnScanCompleteHandler() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// Handles the wireless layer's connect result. A successful connect always refreshes the
        /// access points. The Complete or Failed status is raised only when m_ConnectCalled shows
        /// that this object asked for the connect, so connects started elsewhere change only the
        /// list. The flag is cleared in both cases, so one request yields at most one result event.
        /// </summary>
        private void m_OnConnectedHandler(object Sender, EventArgsConnected _Event)
        {
            string
                lMsg = string.Empty;

            try
            {
                lMsg = string.Format("m_OnConnectedHandler() called Pass = {0}", _Event.Pass);
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);
                if (_Event.Pass)
                {
                    m_UpdateAccessPoints();
                    if (m_ConnectCalled)
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                        t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Complete));
                    }
                }
                else
                {
                    if (m_ConnectCalled)
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                        t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Failed));

                    }
                }
                m_ConnectCalled = false;
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_OnConnectedHandler() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// The access points are refreshed on every disconnect, wherever it came from. Complete is
        /// raised only after a v_Disconnect that the wireless layer accepted. Clearing the flag
        /// afterwards keeps a later, unrequested disconnect from reporting Complete a second time.
        /// </summary>
        private void m_OnDisconnectedHandler(object sender, EventArgs e)
        {
            string
                lMsg = string.Empty;

            try
            {
                m_DiagSendMsg(enumDiagMsgType.Info, "m_OnDisconnectedHandler() called", false);
                m_UpdateAccessPoints();
                if (m_DisconnectCalled)
                {
                    Thread t = new Thread(new ParameterizedThreadStart(e_DisconnectStatus));
                    t.Start(new EventArgsDisconnectStatusChange(m_Id, m_Name, WirelessDisconnectStatus.Complete));
                }
                m_DisconnectCalled = false;
            }
            catch (Exception ex)
            {
                lMsg = string.Format("m_OnDisconnectedHandler() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// Forwards the new signal quality to the base class. No access point refresh happens here,
        /// so the list keeps the quality from its last rebuild.
        /// </summary>
        private void m_OnSignalQualityChangedHandler(object _Sender, EventArgsSignalQualityChange _Event)
        {
            try
            {
                this.v_UpdateSignalQuality(_Event.SignalQuality);
            }
            catch (Exception e)
            {
                string lMsg = string.Format("m_OnSignalQualityChangedHandler() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// Reloads the profile list whenever the wireless layer reports a change. Complete is
        /// raised only if v_AddProfile, v_DeleteProfile or v_PositionProfile set
        /// m_IsProfileListChanging. The access points are rebuilt after the profiles so that their
        /// ProfileName and HasProfile values are read again, and only then is the flag cleared.
        /// </summary>
        private void m_OnProfileChangeHandler(object sender, EventArgs e)
        {
            string
                lMsg = string.Empty;

            try
            {
                lMsg = string.Format("m_OnProfileChangedHandler() called");
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);
                // The profiles are copied into a new list before they are handed to the base
                // class, so the stored list does not share the enumerable returned by the wireless
                // layer.
                v_UpdateProfiles(new List<WirelessProfileInfo>(m_IWirelessAccess.Profiles));
                if (m_IsProfileListChanging)
                {
                    Thread t = new Thread(new ParameterizedThreadStart(e_ProfileChangeStatus));
                    t.Start(new EventArgsProfileChangeStatus(this.m_Id, this.m_Name, NetworkAdapterProfileChangeStatus.Complete));
                }
                m_UpdateAccessPoints();
                m_IsProfileListChanging = false;
            }
            catch (Exception ex)
            {
                lMsg = string.Format("m_OnProfileChangeHandler() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// Unlike connect and disconnect, this handler has no request flag: every channel change
        /// result is reported as Complete or Failed. The access points are rebuilt only on success,
        /// because only then can their channels have moved.
        /// </summary>
        private void m_OnChangeChannelCompleteHandler(object Sender, EventArgsChangeChannelComplete _Event)
        {
            string
                lMsg = string.Empty;

            try
            {
                if (_Event.Pass)
                {
                    m_UpdateAccessPoints();
                    Thread t = new Thread(new ParameterizedThreadStart(e_AccessPointChannelChangeStatus));
                    t.Start(new EventArgsAccessPointChannelChangeStatus(this.m_Id, this.m_Name, WirelessChannelChangeStatus.Complete));
                }
                else
                {
                    Thread t = new Thread(new ParameterizedThreadStart(e_AccessPointChannelChangeStatus));
                    t.Start(new EventArgsAccessPointChannelChangeStatus(this.m_Id, this.m_Name, WirelessChannelChangeStatus.Failed));
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_OnChangeChannelCompleteHandler() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

        }

        /// <summary>
        /// A change takes effect only when m_UpdateAccessPoints runs again, because the value is
        /// copied into each WirelessAccessPointInfo at rebuild time.
        /// </summary>
        protected bool ChannelChangeAllow
        {
            get { return m_ChannelChangeAllow; }
            set { m_ChannelChangeAllow = value; }
        }

        /// <summary>
        /// Asks the wireless layer to move the access point with this MAC to a new channel. It
        /// returns false if there is no wireless object, if the MAC is not in the current access
        /// point list, if that entry is not channel changeable, or if the layer refuses the
        /// request. Only Started is raised here; Complete or Failed comes later from
        /// m_OnChangeChannelCompleteHandler.
        /// </summary>
        public override bool ChangeChannel(PhysicalAddress _MacAddress, uint _Channel)
        {
            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            WirelessAccessPointInfo
                lAp = null;

            try
            {
                if (m_IWirelessAccess != null)
                {
                    if (m_WirelessAccessPoints.ContainsKey(_MacAddress))
                    {
                        lAp = m_WirelessAccessPoints[_MacAddress];
                        if (lAp.IsChannelChangeable)
                        {
                            byte[]
                                vIp = m_IPAddress.GetAddressBytes();
                            vIp[3] = 1;
                            IPAddress
                                vGateway = new IPAddress(vIp);

                            lRetVal = m_IWirelessAccess.ChangeChannel(_Channel, vGateway, lAp.SSID);

                            if (lRetVal)
                            {
                                Thread t = new Thread(new ParameterizedThreadStart(e_AccessPointChannelChangeStatus));
                                t.Start(new EventArgsAccessPointChannelChangeStatus(this.m_Id, this.m_Name, WirelessChannelChangeStatus.Started));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("ChangeChannel() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Takes over the interface's identity and then reads its IP settings. It returns true once
        /// the identity is stored, even if UpdateSettings finds nothing changed. Diagnostic
        /// properties 2 to 5 carry the Id, name, description and MAC.
        /// </summary>
        public bool SetNetworkAdapter(NetworkInterface _NetworkInterface)
        {
            string
                lMsg = string.Empty;

            bool lRetVal = false;

            try
            {
                // NetworkInterface.Id is a GUID string in braces on Windows and a name on Mono;
                // IdToGuid gives the same Guid for it every time.
                m_Id = IdToGuid(_NetworkInterface.Id);
                // These members must be set before UpdateSettings runs, because every registry key
                // path used there is built from m_Id.
                m_Name = _NetworkInterface.Name;
                m_Description = _NetworkInterface.Description;
                m_MacAddress = _NetworkInterface.GetPhysicalAddress();

                m_DiagSetProperty(2, m_Id.ToString());
                m_DiagSetProperty(3, m_Name);
                m_DiagSetProperty(4, m_Description);
                m_DiagSetProperty(5, m_MacAddress.ToString());

                UpdateSettings(_NetworkInterface);

                lRetVal = true;
            }
            catch (Exception e)
            {
                lMsg = string.Format("SetNetworkAdapter() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// The adapter Id for a NetworkInterface.Id. On Windows that is a Guid string; on Mono it is a
        /// name such as "eth0", and the Guid is then made from the MD5 hash of the name, so it stays
        /// the same from run to run.
        /// </summary>
        public static Guid IdToGuid(string _NetworkInterfaceId)
        {
            Guid lId;
            // Guid.TryParse accepts the braced form that Windows uses, so a Windows Id is returned
            // unchanged as a Guid.
            if (Guid.TryParse(_NetworkInterfaceId, out lId))
                return lId;
            // MD5 always yields 16 bytes, which is exactly the length the Guid(byte[]) constructor
            // needs. The same name therefore always maps to the same Guid.
            return new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(_NetworkInterfaceId)));
        }

        /// <summary>
        /// Creates the wireless access object once. On XP (OS version 5.1 or later within major 5)
        /// or on any later call, it does nothing and returns false. If Init reports an error
        /// through e, the method returns false and no handlers are attached; the object is still
        /// kept, so a further call will not create it again.
        /// </summary>
        public bool SetWlanAdapter(ManagedWifi.WlanInterface _WlanInterface)
        {
            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            Exception
                e = null;

            try
            {
                if ((m_IWirelessAccess == null) && (!m_IsXP()))
                {
                    m_IWirelessAccess = new WirelessAccess.WirelessAccessManaged();

                    // Diagnostics is set before Init so that any messages the wireless layer sends
                    // during Init carry this adapter's diagnostic settings.
                    m_IWirelessAccess.Diagnostics(m_DiagnosticsEnabled, m_DiagId);
                    m_IWirelessAccess.Init(_WlanInterface, out e);
                    if (e == null)
                    {
                        // Handlers are attached only after a successful Init. The initial access
                        // point list and profile list are then pulled directly, because no event
                        // has fired yet to fill them.
                        m_IWirelessAccess.OnScanCompleteHandler += new EventHandler(m_OnScanCompleteHandler);
                        m_IWirelessAccess.OnConnectedHandler += new ConnectedEventHandler(m_OnConnectedHandler);
                        m_IWirelessAccess.OnDisconnectedHandler += new EventHandler(m_OnDisconnectedHandler);
                        m_IWirelessAccess.OnSignalQualityChangedHandler += new SignalQualityChangeEventHandler(m_OnSignalQualityChangedHandler);
                        m_IWirelessAccess.OnProfileChangeHandler += new EventHandler(m_OnProfileChangeHandler);
                        m_IWirelessAccess.OnChangeChannelCompleteHandler += new ChangeChannelCompleteEventHandler(m_OnChangeChannelCompleteHandler);
                        m_UpdateAccessPoints();
                        v_UpdateProfiles(new List<WirelessProfileInfo>(m_IWirelessAccess.Profiles));
                        lRetVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                lMsg = string.Format("SetWlanAdapter() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Runs all five updates in turn with no short-circuit, so each setting is read even after
        /// an earlier one reports a change. The operational status result is not counted. Any other
        /// change flushes the registry and sends the UI a full settings snapshot on a new thread.
        /// The IP update must precede the DNS and WINS updates, because their fallbacks read
        /// DhcpEnable.
        /// </summary>
        public bool UpdateSettings(NetworkInterface _NetworkInterface)
        {
            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            try
            {
                   m_NI_UpdateOperationalStatus(_NetworkInterface);
                   if (m_NI_UpdateIPSettings(_NetworkInterface))
                        lRetVal = true;
                   if (m_NI_UpdateGateways(_NetworkInterface))
                        lRetVal = true;
                   if (m_NI_UpdateDnsServers(_NetworkInterface))
                        lRetVal = true;
                   if (m_NI_UpdateWinServers())
                        lRetVal = true;

                if (lRetVal)
                {
                    m_RegistryFlush();
                    // notify the UI
                    Thread t = new Thread(new ParameterizedThreadStart(e_IPSettingsChanged));
                    // The snapshot is built from the properties after the update, so listeners
                    // receive the new values. Each address list is flattened to a string by
                    // IPAddress_ListToString.
                    t.Start(new EventArgsIPSettingsChanged(this.Id, this.Name,
                                                        new NetworkAdapterSettings(this.Id,
                                                                             this.IPAddress,
                                                                             this.SubnetMask,
                                                                             this.IPAddress_ListToString(new List<IPAddress>(this.GetGateways())),
                                                                             this.DhcpEnable,
                                                                             this.OperationalStatus,
                                                                             this.IPAddress_ListToString(new List<IPAddress>(this.GetDnsServers())),
                                                                             this.DnsDhcpEnable,
                                                                             this.IPAddress_ListToString(new List<IPAddress>(this.GetWinServers())),
                                                                             this.WinDhcpEnable)));
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("v_UpdateSettings() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return lRetVal;
        }

        /// <summary>
        /// Copies the current state into a new NetworkAdapterInfo. If a getter throws, the error is
        /// reported and the partly filled object is still returned, never null.
        /// </summary>
        public NetworkAdapterInfo GetNetworkAdapterInfo()
        {
            string
                lMsg = string.Empty;
            NetworkAdapterInfo
                lNetworkAdapterInfo = new NetworkAdapterInfo();

            try
            {
                lNetworkAdapterInfo.Type = Type;
                lNetworkAdapterInfo.Id = Id;
                lNetworkAdapterInfo.Name = Name;
                lNetworkAdapterInfo.Description = Description;
                lNetworkAdapterInfo.IPAddress = IPAddress;
                lNetworkAdapterInfo.MacAddress = MacAddress;
                lNetworkAdapterInfo.OperationalStatus = OperationalStatus;
                lNetworkAdapterInfo.SubnetMask = SubnetMask;
                lNetworkAdapterInfo.Gateways = IPAddress_ListToString(new List<IPAddress>(GetGateways()));
                lNetworkAdapterInfo.DhcpEnable = DhcpEnable;
                lNetworkAdapterInfo.DnsServers = IPAddress_ListToString(new List<IPAddress>(GetDnsServers()));
                lNetworkAdapterInfo.DnsDhcpEnable = DnsDhcpEnable;
                lNetworkAdapterInfo.WinServers = IPAddress_ListToString(new List<IPAddress>(GetWinServers()));
                lNetworkAdapterInfo.WinDhcpEnable = WinDhcpEnable;
            }
            catch (Exception e)
            {
                lMsg = string.Format("GetNetworkAdapterInfo() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return lNetworkAdapterInfo;
        }

        /// <summary>
        /// Raises Started when the wireless layer accepts the request and Failed when it refuses.
        /// Nothing is raised and false is returned if there is no wireless object. Exceptions from
        /// the wireless layer are not caught here.
        /// </summary>
        protected override bool v_ConnectTemporaryProfile(TemporaryWirelessProfileInfo _TemporaryProfile, bool _ConnectAutomatically)
        {
            bool
                lRetVal = false;

            if (m_IWirelessAccess != null)
            {
                lRetVal = m_IWirelessAccess.ConnectTemporaryProfile(_TemporaryProfile, _ConnectAutomatically);
                if (lRetVal)
                {
                    // The flag is set only when the connect request is accepted, so the later
                    // Complete or Failed event belongs to this request. A rejected request
                    // reports Failed at once.
                    m_ConnectCalled = true;
                    Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                    t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Started));
                }
                else
                {
                    Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                    t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Failed));

                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Same pattern as v_ConnectTemporaryProfile, for a stored profile chosen by name.
        /// Accepting the request sets m_ConnectCalled, so the later connect event turns into
        /// Complete or Failed.
        /// </summary>
        protected override bool v_ConnectProfile(string _ProfileName, WirelessConnectionType _ConnectionType)
        {
            bool
                lRetVal = false;

            if (m_IWirelessAccess != null)
            {
                lRetVal = m_IWirelessAccess.ConnectProfile(_ProfileName, _ConnectionType);
                if (lRetVal)
                {
                    m_ConnectCalled = true;
                    Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                    t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Started));
                }
                else
                {
                    Thread t = new Thread(new ParameterizedThreadStart(e_ConnectStatus));
                    t.Start(new EventArgsConnectStatusChange(m_Id, m_Name, WirelessConnectStatus.Failed));
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// A refused disconnect returns false without raising any status. This differs from the
        /// connect methods, which raise Failed at once.
        /// </summary>
        protected override bool v_Disconnect()
        {
            bool
                lRetVal = false;

            if (m_IWirelessAccess != null)
            {
                lRetVal = m_IWirelessAccess.Disconnect();
                if (lRetVal)
                {
                    // Only Started is raised here; Complete follows from
                    // m_OnDisconnectedHandler once the wireless layer confirms.
                    m_DisconnectCalled = true;
                    Thread t = new Thread(new ParameterizedThreadStart(e_DisconnectStatus));
                    t.Start(new EventArgsDisconnectStatusChange(m_Id, m_Name, WirelessDisconnectStatus.Started));
                }
           }

            return lRetVal;
        }

        /// <summary>
        /// The reason code is set to UnKnown before anything else, so the caller gets a defined
        /// value even when there is no wireless object or the call throws. On success
        /// m_IsProfileListChanging is set, and the next profile change event turns it into
        /// Complete. A refused add is logged with its reason code, and no status is raised.
        /// </summary>
        protected override bool v_AddProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref WlanReasonCode _WlanReasonCode, ref string _sWlanReasonCode)
        {
            bool
                lRetVal = false;

            _WlanReasonCode = WlanReasonCode.UnKnown;

            try
            {
                if (m_IWirelessAccess != null)
                {
                    lRetVal = m_IWirelessAccess.AddProfile(_TemporaryProfile, ref _WlanReasonCode, ref _sWlanReasonCode);
                    if (lRetVal)
                    {
                        m_IsProfileListChanging = true;
                        Thread t = new Thread(new ParameterizedThreadStart(e_ProfileChangeStatus));
                        t.Start(new EventArgsProfileChangeStatus(this.m_Id, this.m_Name, NetworkAdapterProfileChangeStatus.Started));
                    }
                    else
                    {
                        string lMsg = string.Format("v_AddProfile() FAILED WlanReasonCode = {0}", _WlanReasonCode.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
                    }
                }
            }
            catch (Exception e)
            {
                string lMsg = string.Format("v_AddProfile() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Starts a profile delete. It follows the same flag and Started pattern as v_AddProfile;
        /// Complete comes from m_OnProfileChangeHandler once the wireless layer reports the changed
        /// list.
        /// </summary>
        protected override bool v_DeleteProfile(string _ProfileName)
        {
            bool
                lRetVal = false;

            try
            {
                if (m_IWirelessAccess != null)
                {
                    lRetVal = m_IWirelessAccess.DeleteProfile(_ProfileName);
                    if (lRetVal)
                    {
                        m_IsProfileListChanging = true;
                        Thread t = new Thread(new ParameterizedThreadStart(e_ProfileChangeStatus));
                        t.Start(new EventArgsProfileChangeStatus(this.m_Id, this.m_Name, NetworkAdapterProfileChangeStatus.Started));
                    }
                }
            }
            catch (Exception e)
            {
                string lMsg = string.Format("v_DeleteProfile() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Moves a profile to a new place in the profile order and reports it like an add or
        /// delete. Started is raised here, and Complete follows from the profile change event.
        /// </summary>
        protected override bool v_PositionProfile(string _ProfileName, ulong _Position)
        {
            bool
                lRetVal = false;

            try
            {
                if (m_IWirelessAccess != null)
                {
                    lRetVal = m_IWirelessAccess.PositionProfile(_ProfileName, _Position);
                    if (lRetVal)
                    {
                        m_IsProfileListChanging = true;
                        Thread t = new Thread(new ParameterizedThreadStart(e_ProfileChangeStatus));
                        t.Start(new EventArgsProfileChangeStatus(this.m_Id, this.m_Name, NetworkAdapterProfileChangeStatus.Started));
                    }
                }
            }
            catch (Exception e)
            {
                string lMsg = string.Format("v_PositionProfile() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Passes the list to the base class and flushes the registry only when the base reports
        /// that something changed.
        /// </summary>
        protected override bool v_UpdateProfiles(List<WirelessProfileInfo> _Profiles)
        {
            bool
                lRetVal = false;

            try
            {
                if (base.v_UpdateProfiles(_Profiles))
                {
                    m_RegistryFlush();
                }
            }
            catch (Exception e)
            {
                string lMsg = string.Format("v_DeleteProfile() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// True means only that a scan was requested. The results arrive later through
        /// m_OnScanCompleteHandler, which rebuilds the access point list.
        /// </summary>
        protected override bool v_ScanAccessPoint()
        {
            String
                lMsg = string.Empty;

            bool
                lRetVal = false;

            try
            {
                if (m_IWirelessAccess != null)
                {
                    m_IWirelessAccess.ScanNetworks();
                    lRetVal = true;
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("v_ScanAccessPoint() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// True for OS version major 5 with minor 1 or higher, for example 5.1 or 5.2. Version 6.0
        /// and later, and 5.0, give false.
        /// </summary>
        private bool m_IsXP()
        {
            bool
                lRetVal = false;
            OperatingSystem
                vOp = System.Environment.OSVersion;

            try
            {
                lRetVal = ((vOp.Version.Major == 5) &&
                        (vOp.Version.Minor >= 1)) ? true : false;
            }
            catch (Exception e)
            {
                string lMsg = string.Format("m_IsXP() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Its result is not counted by UpdateSettings, so a status change alone does not flush the
        /// registry or notify the UI.
        /// </summary>
        private bool m_NI_UpdateOperationalStatus(NetworkInterface _NetworkInterface)
        {
            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            try
            {
                if (v_UpdateOperationalStatus(_NetworkInterface.OperationalStatus))
                    lRetVal = true;
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateOperationalStatus() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return lRetVal;
        }

        private bool m_NI_UpdateIPSettings(NetworkInterface _NetworkInterface)
        {
            string
                lMsg = string.Empty;

            bool
                lRetVal = false,
                lIsDhcpEnable = false;

            string
                lRegKeyString;

            String[]
                lIpAddress;

            IPAddress
                lIp = IPAddress.Parse("0.0.0.0"),
                lIpSubnet = IPAddress.Parse("0.0.0.0");

            try
            {
                // get IP Address info from the registry
                lRegKeyString = String.Format(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\{{{0}}}", m_Id.ToString());
                RegistryKey
                    lRegKey = Registry.LocalMachine.OpenSubKey(lRegKeyString);
                // Without the Windows registry (Mono) the settings are the interface's own.
                if (lRegKey == null)
                {
                    lIsDhcpEnable = _NetworkInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
                    lIp = m_NI_UpdateIPAddress(_NetworkInterface);
                    lIpSubnet = m_NI_UpdateSubnetMask(_NetworkInterface);
                }
                else
                {
                // A static address is read from the multi-string IPAddress value. An all-zero
                // first entry, or a missing value, means the address comes from DHCP.
                lIpAddress = (String[])lRegKey.GetValue("IPAddress", new string[] { "0.0.0.0" });

                // A present but empty IPAddress value takes the DHCP path in the else branch
                // below, the same as a zero first entry.
                if (lIpAddress.Count() >= 1)
                {
                    lIp = IPAddress.Parse(lIpAddress[0]);
                    if (!lIp.Equals(IPAddress.Parse("0.0.0.0")))
                    {
                        lIsDhcpEnable = false;
                        lIpSubnet = IPAddress.Parse(((String[])lRegKey.GetValue("SubnetMask", new string[] { "0.0.0.0" }))[0]);
                    }
                    else
                    {
                        lIsDhcpEnable = true;
                        if (_NetworkInterface.OperationalStatus == OperationalStatus.Up)
                        {
                            lIp = IPAddress.Parse((String)lRegKey.GetValue("DhcpIPAddress", "0.0.0.0"));

                            if (lIp.Equals(IPAddress.Parse("0.0.0.0")))
                            {
                                lIp = m_NI_UpdateIPAddress(_NetworkInterface);
                                lIpSubnet = m_NI_UpdateSubnetMask(_NetworkInterface);
                            }
                            else
                            {
                                lIpSubnet = IPAddress.Parse((String)lRegKey.GetValue("DhcpSubnetMask", "0.0.0.0"));
                            }
                        }
                    }
                }
                else
                {
                    lIsDhcpEnable = true;
                    if (_NetworkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        lIp = IPAddress.Parse((String)lRegKey.GetValue("DhcpIPAddress", "0.0.0.0"));

                        if (lIp.Equals(IPAddress.Parse("0.0.0.0")))
                        {
                            lIp = m_NI_UpdateIPAddress(_NetworkInterface);
                            lIpSubnet = m_NI_UpdateSubnetMask(_NetworkInterface);
                        }
                        else
                        {
                            lIpSubnet = IPAddress.Parse((String)lRegKey.GetValue("DhcpSubnetMask", "0.0.0.0"));
                        }
                    }
                }
                }

                // All three updates are evaluated separately, so a change in any one of them makes
                // the method return true.
                if (v_UpdateDhcpEnable(lIsDhcpEnable))
                    lRetVal = true;

                if (v_UpdateSubnetMask(lIpSubnet))
                    lRetVal = true;

                if (v_UpdateIPAddress(lIp))
                    lRetVal = true;

                lRegKey?.Close();
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateIPSettings() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Reads the registry's DefaultGateway multi-string and turns each entry into an IPAddress.
        /// The full list, which may be empty, replaces the stored gateways through
        /// v_UpdateGateways, whose result decides the return value.
        /// </summary>
        private bool m_NI_UpdateGateways(NetworkInterface _NetworkInterface)
        {

            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            List<IPAddress>
                lGateway = new List<IPAddress>();

            try
            {
                // get gateway info from the registry
                string
                    lRegKeyString = String.Format(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\{{{0}}}", m_Id.ToString());

                RegistryKey
                    lRegKey = Registry.LocalMachine.OpenSubKey(lRegKeyString);

                // A missing DefaultGateway value gives an empty list, which clears the stored
                // gateways. An entry that is not an address makes Parse throw, and the whole
                // update is skipped. Without the Windows registry (Mono) they are the interface's own.
                string[]
                    lGateways = (lRegKey == null) ? _NetworkInterface.GetIPProperties().GatewayAddresses.Select(g => g.Address.ToString()).ToArray()
                                                  : (string[])lRegKey.GetValue("DefaultGateway", new string[0]);

                lRegKey?.Close();

                // The count and every entry are gathered into one Info message, with each entry on
                // its own line, before the list is stored.
                lMsg = string.Format("m_NI_UpdateGateways() Gateway(s) count = {0}",
                                            lGateways.Count());
                foreach (String lIp in lGateways)
                {
                    lGateway.Add(IPAddress.Parse(lIp));
                    lMsg += string.Format("\rNameServer = {0}", lIp);
                }
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                if (v_UpdateGateways(lGateway))
                    lRetVal = true;
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateGateways() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return lRetVal;
        }

        private bool m_NI_UpdateDnsServers(NetworkInterface _NetworkInterface)
        {

            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            List<IPAddress>
                lDns = new List<IPAddress>();

            try
            {
                // get IP Address info from the registry
                string
                    lRegKeyString = String.Format(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\{{{0}}}", m_Id.ToString());

                RegistryKey lRegKey = Registry.LocalMachine.OpenSubKey(lRegKeyString);

                // Without the Windows registry (Mono) the interface's DNS servers count as given by
                // DHCP when its address is, and as static ones otherwise.
                string lIfDns = (lRegKey == null) ? string.Join(",", _NetworkInterface.GetIPProperties().DnsAddresses) : "";
                // On Mono a DHCP adapter sends its interface DNS servers down the DHCP branch. The
                // Replace below turns the commas into the spaces that branch splits on.
                string lNameServer = (lRegKey == null) ? (this.DhcpEnable ? "" : lIfDns) : (string)lRegKey.GetValue("NameServer", "");
                // RemoveEmptyEntries makes an empty NameServer string give zero entries, so it
                // reaches the DHCP branch instead of making Parse fail on an empty string.
                string[] lNameServers = lNameServer.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                if (lNameServers.Count() >= 1)
                {
                    lMsg = string.Format("m_NI_UpdateDnsServers() NameServer count = {0}",
                                                lNameServers.Count());
                    foreach (String lIp in lNameServers)
                    {
                        lDns.Add(IPAddress.Parse(lIp));
                        lMsg += string.Format("\rNameServer = {0}", lIp);
                    }
                    m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                    this.v_UpdateDnsDhcpEnable(false);
                }
                else
                {
                    String lDhcpNameServer = (lRegKey == null) ? lIfDns.Replace(",", " ") : (string)lRegKey.GetValue("DhcpNameServer", "");
                    string[]
                        lDhcpNameServers = lDhcpNameServer.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    if (lDhcpNameServers.Count() >= 1)
                    {
                        lMsg = string.Format("m_NI_UpdateDnsServers() DhcpNameServer count = {0}",
                                                                lDhcpNameServers.Count());
                        foreach (String lIp in lDhcpNameServers)
                        {
                            lMsg += string.Format("\rDhcpNameServer = {0}", lIp);
                        }
                        m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                        v_UpdateDnsDhcpEnable(true);
                    }
                    else
                    {
                        if (this.DhcpEnable)
                            v_UpdateDnsDhcpEnable(true);
                        else
                            v_UpdateDnsDhcpEnable(false);
                    }
                }

                lRegKey?.Close();

                if (v_UpdateDnsServers(lDns))
                    lRetVal = true;
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateDnsServers() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        /// <summary>
        /// Follows the same rules as the DNS update, but reads the NetBT key, where both lists are
        /// multi-strings. A static NameServerList is stored, and WinDhcpEnable is set false. A
        /// DhcpNameServerList that is present, even if empty, only sets WinDhcpEnable true. If both
        /// are missing, WinDhcpEnable follows DhcpEnable.
        /// </summary>
        private bool m_NI_UpdateWinServers()
        {

            string
                lMsg = string.Empty;

            bool
                lRetVal = false;

            List<IPAddress>
                lWins = new List<IPAddress>();

            string[]
                lNameServers, lDhcpNameServers;

            try
            {
                // get IP Address info from the registry
                string
                    lRegKeyString = String.Format(@"SYSTEM\CurrentControlSet\services\NetBT\Parameters\Interfaces\Tcpip_{{{0}}}", m_Id.ToString());

                RegistryKey
                    lRegKey = Registry.LocalMachine.OpenSubKey(lRegKeyString);

                // The WINS settings live under the NetBT key, not under Tcpip. A missing value
                // returns null, which is checked before use; so does a missing key (Mono).
                lNameServers = (string[])lRegKey?.GetValue("NameServerList");

                // An empty static list goes to the DHCP branch, the same as a missing one.
                if ((null != lNameServers) && (lNameServers.Count() >= 1))
                {
                    lMsg = string.Format("m_NI_UpdateWinServers() NameServer count = {0}",
                                                lNameServers.Count());
                    foreach (String lIp in lNameServers)
                    {
                        lWins.Add(IPAddress.Parse(lIp));
                        lMsg += string.Format("\rNameServer = {0}", lIp);
                    }
                    m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                    this.v_UpdateWinDhcpEnable(false);
                }
                else
                {
                    lDhcpNameServers = (string[])lRegKey?.GetValue("DhcpNameServerList");

                    if (lDhcpNameServers != null)
                    {
                        lMsg = string.Format("m_NI_UpdateWinServers() DhcpNameServer count = {0}",
                                                                lDhcpNameServers.Count());
                        foreach (String lIp in lDhcpNameServers)
                        {
                            lMsg += string.Format("\rDhcpNameServer = {0}", lIp);
                        }
                        m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                        this.v_UpdateWinDhcpEnable(true);
                    }
                    else
                    {
                        if (this.DhcpEnable)
                            v_UpdateWinDhcpEnable(true);
                        else
                            v_UpdateWinDhcpEnable(false);
                    }
                }

                lRegKey?.Close();

                // In the DHCP and fallback branches lWins is still empty, so the stored WINS list
                // is cleared.
                if (v_UpdateWinServers(lWins))
                    lRetVal = true;
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateWinServers() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lRetVal;
        }

        private IPAddress m_NI_UpdateIPAddress(NetworkInterface _NetworkInterface)
        {
            string
                lMsg = string.Empty;

            IPAddress
                lIp = IPAddress.Parse("0.0.0.0");

            try
            {
                if (_NetworkInterface != null)
                {
                    IPInterfaceProperties lIpProperties = _NetworkInterface.GetIPProperties();
                    foreach (IPAddressInformation lUnicast in lIpProperties.UnicastAddresses)
                    {
                        if (!lUnicast.Address.IsIPv6LinkLocal)
                        {
                            lIp = lUnicast.Address;
                            break;
                        }
                        m_DiagSendMsg(enumDiagMsgType.Error, "m_NI_UpdateIPAddress() NO IPv4 address", false);
                    }
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateIPAddress() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }

            return lIp;
        }

        /// <summary>
        /// Only the first unicast address is checked, because the break runs whatever its mask is.
        /// A null IPv4Mask on that entry, an empty list or a null interface leaves 0.0.0.0.
        /// </summary>
        private IPAddress m_NI_UpdateSubnetMask(NetworkInterface _NetworkInterface)
        {

            string
                lMsg = string.Empty;

            IPAddress
                lSubnet = IPAddress.Parse("0.0.0.0");


            try
            {
                if (_NetworkInterface != null)
                {
                    IPInterfaceProperties lIpProperties = _NetworkInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation lUnicast in lIpProperties.UnicastAddresses)
                    {
                        if (lUnicast.IPv4Mask != null)
                            lSubnet = lUnicast.IPv4Mask;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_NI_UpdateSubnetMask() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return lSubnet;
        }

        /// <summary>
        /// Rebuilds the whole access point list from the wireless layer, then refreshes the
        /// connected access point. Each entry gets the current m_ChannelChangeAllow. A null list
        /// from the layer is logged, and both the stored list and the connected entry are left
        /// unchanged.
        /// </summary>
        private void m_UpdateAccessPoints()
        {
            string
                lMsg = string.Empty;

            IEnumerable<AccessPointInfo>
                lAccessPoints = null;

            List<WirelessAccessPointInfo>
                lWirlessAccessPoints = new List<WirelessAccessPointInfo>();

            try
            {
                if (m_IWirelessAccess != null)
                {
                    lAccessPoints = m_IWirelessAccess.AccessPoints;
                    if (lAccessPoints != null)
                    {
                        m_DiagSendMsg(enumDiagMsgType.Info, "m_ProcessAccessPoints() called", false);
                        foreach (AccessPointInfo
                                        lAp in lAccessPoints
                                )
                        {
                            WirelessAccessPointInfo
                                lWirelessAccessPoint = new WirelessAccessPointInfo();

                            lWirelessAccessPoint.ChannelChangeAllow = m_ChannelChangeAllow;
                            lWirelessAccessPoint.SSID = lAp.SSID;
                            lWirelessAccessPoint.Channel = lAp.Channel;
                            lWirelessAccessPoint.MacAddress = lAp.MacAddress;
                            lWirelessAccessPoint.SignalQuality = lAp.SignalQuality;
                            lWirelessAccessPoint.IsConnected = lAp.IsConnected;
                            lWirelessAccessPoint.SecurityEnabled = lAp.SecurityEnabled;
                            lWirelessAccessPoint.ConnectionType = lAp.ConnectionType;
                            lWirelessAccessPoint.Authentication = lAp.Authentication;
                            lWirelessAccessPoint.Encryption = lAp.Encryption;
                            lWirelessAccessPoint.RSSI = lAp.RSSI;
                            lWirelessAccessPoint.ProfileName = lAp.ProfileName;
                            lWirelessAccessPoint.UpdateTime = lAp.UpdateTime;
                            lWirelessAccessPoint.HasProfile = lAp.HasProfile;
                            lWirelessAccessPoint.IsHidden = lAp.IsHidden;

                            lWirlessAccessPoints.Add(lWirelessAccessPoint);
                        }
                        // The list goes to the base class before the connected access point is
                        // refreshed, so the base holds the new list by the time the connected
                        // entry is updated.
                        v_UpdateAccessPoints(lWirlessAccessPoints);
                        m_UpdateConnectedAccessPoint();
                    }
                    else
                    {
                        m_DiagSendMsg(enumDiagMsgType.Info, "m_ProcessAccessPoints() _AccessPoints == null", false);
                    }
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_ProcessAccessPoints() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// When no access point is connected, a new, unfilled WirelessAccessPointInfo is still
        /// passed on, so the stored connected entry is reset instead of keeping the old one.
        /// m_IWirelessAccess must be set; the only caller checks this first.
        /// </summary>
        private void m_UpdateConnectedAccessPoint()
        {
            WirelessAccessPointInfo
                lWirelessAccessPoint = new WirelessAccessPointInfo();

            try
            {
                if (m_IWirelessAccess.IsAccessPointConnected)
                {
                    AccessPointInfo
                        lAccessPoint = m_IWirelessAccess.ConnectedAccessPoint;

                    lWirelessAccessPoint.SSID = lAccessPoint.SSID;
                    lWirelessAccessPoint.Channel = lAccessPoint.Channel;
                    lWirelessAccessPoint.SignalQuality = lAccessPoint.SignalQuality;
                    lWirelessAccessPoint.MacAddress = lAccessPoint.MacAddress;
                    lWirelessAccessPoint.IsConnected = lAccessPoint.IsConnected;
                    lWirelessAccessPoint.SecurityEnabled = lAccessPoint.SecurityEnabled;
                    lWirelessAccessPoint.Authentication = lAccessPoint.Authentication;
                    lWirelessAccessPoint.Encryption = lAccessPoint.Encryption;
                    lWirelessAccessPoint.RSSI = lAccessPoint.RSSI;
                    lWirelessAccessPoint.ProfileName = lAccessPoint.ProfileName;
                    lWirelessAccessPoint.UpdateTime = lAccessPoint.UpdateTime;
                    lWirelessAccessPoint.HasProfile = lAccessPoint.HasProfile;
                    lWirelessAccessPoint.IsHidden = lAccessPoint.IsHidden;
                }

                // Notify
                v_UpdateConnectedAccessPoint(lWirelessAccessPoint);
            }
            catch (Exception e)
            {
                string lMsg = string.Format("m_UpdateConnectedAccessPoint() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
        }

        /// <summary>
        /// Asks RegistryHelper to flush the registry and logs the code it returns. Both the result
        /// and any exception are only logged, so a failed flush does not stop the settings or
        /// profile update that triggered it.
        /// </summary>
        private void m_RegistryFlush()
        {
            string
                lMsg = string.Empty;

            long
                lRetCode = 0;

            try
            {
                lRetCode = RegistryHelper.DoFlushRegistry();
                lMsg = string.Format("m_RegistryFlush() RetCode = {0}", lRetCode.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, true);
            }
            catch (Exception e)
            {
                lMsg = string.Format("m_RegistryFlush() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
        }

    }
    
}
