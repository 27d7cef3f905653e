/*
 * Wraps one wireless interface object and keeps two views of it: a dictionary of access points
 * keyed by physical address and a dictionary of profiles keyed by profile name. Both are refreshed
 * from the interface whenever a WLAN notification reports a disconnect, connection, scan or
 * profile change. Results are passed to subscribers through public events, each raised on its own
 * new thread. A channel change is handed to a router library, and a pending flag is resolved later
 * by a roaming-end notification, a disconnect or a router failure callback. Init must run before
 * the connect, profile and scan calls do anything, and Dispose undoes its subscriptions and the
 * optional COM diagnostics.
 */
namespace WirelessAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using _calnoTo;
    using _calnoTo.Diagnostics;
    using _calnoTo.NetworkAdapters;
    using ManagedWifi;
    using static ManagedWifi.Wlan;
    using AccessPointsDictionary = global::System.Collections.Generic.Dictionary<global::System.Net.NetworkInformation.PhysicalAddress, AccessPointInfo>;
    using ProfilesDictionary = global::System.Collections.Generic.Dictionary<string, _calnoTo.NetworkAdapters.WirelessProfileInfo>;

    /// <summary>
    /// Uses two separate lock objects. The m_AccessPoints dictionary guards itself and
    /// m_ConnectedAccessPoint, and the m_Profiles dictionary guards the profile list. Notification
    /// processing also locks the instance itself, so two notifications are never handled at the
    /// same time. Every public event is raised on a newly started thread, so handlers may run at
    /// the same time as each other, as later notifications and as the statistics timer. Subscribers
    /// must do their own synchronization.
    /// </summary>
    public class WirelessAccessManaged : IWirelessAccess, IDisposable
    {
        // Event handler for Wifi Adapter Scan Complete 
        public event EventHandler OnScanCompleteHandler = null;

        // Event handler for Wireless Network Adapter Disconnected
        public event EventHandler OnDisconnectedHandler = null;

        // Event handler for Wireless Network Adapter Connected
        public event ConnectedEventHandler OnConnectedHandler = null;

        // Event handler for Wireless Network Adapter Signal Quality Changed
        public event SignalQualityChangeEventHandler OnSignalQualityChangedHandler = null;

        // Fires every time the profile list changes
        public event EventHandler OnProfileChangeHandler = null;

        // Event handler for Wireless Network Adapter Channel Change Complete
        public event ChangeChannelCompleteEventHandler OnChangeChannelCompleteHandler = null;

        // Instance of WlanInterface
        private WlanInterface m_Interface = null;

        // List of available networks
        private IEnumerable<WlanBssEntryN> m_WlanBssList = null;

        // List of visible networks
        private IEnumerable<WlanAvailableNetwork> m_WlanAvailableNetworkList = null;

        // Dictionary holding wireless access point entries, MAC Address is the lookup key
        private AccessPointsDictionary m_AccessPoints = null;

        // This is the access point the wireless adapter is connected to.
        private AccessPointInfo m_ConnectedAccessPoint = null;

        // List of wireless profile entries, Profile friendly name is the lookup key
        private ProfilesDictionary m_Profiles = null;

        // Indicates that the next successful connection should add the temporary profile, m_ConnectAutomaticallyProfile
        private bool m_ConnectAutomatically = false;

        // Profile to be converted to temporary once a successful connection occurs.
        private String m_ConnectAutomaticallyProfile = null;

        // Wireless router .net COM object that performs channel changes.
        private WirelessRouterLib.RouterLib m_RouterLib = null;

        // Indicates that the driver plans to change the channel.
        private bool m_ChannelChanged = false;

        // Shutdown mode.
        private bool m_Shutdown = false;

        // Diagnostics enable flag
        private bool m_DiagnosticsEnabled = false;

        // Diagnostics properties
        private enum enumDiagProps : int
        {
            /// <summary>
            /// Index of the one diagnostics property. It must match the index that
            /// m_DiagCreateProperties passes to AddObjectProperty, which starts at 0.
            /// NUM_DIAG_PROPS is the count of entries listed before it, which is 1.
            /// </summary>
            DP_CTR = 0,
            NUM_DIAG_PROPS = 1,
        }

        // Unique Diag Id to identify this instance of Diagnostics
        private double m_DiagId = 0;
        /// <summary>
        /// Created only in m_DiagCreateSvcs, after the diagnostics object exists. It fires every
        /// 1000 ms to push the alive counter, and m_DiagRelease disables it before the object is
        /// torn down.
        /// </summary>
        private System.Timers.Timer m_DiagTimer = null;

        // Statistics query timer
        private System.Timers.Timer m_StatisticsTimer = null;

        // Diagnostics variables
        private BraviVik.DiagCollectionFactory m_DiagFactory = null;
        /// <summary>
        /// Stays null while diagnostics are off or when creating them failed. Every diagnostics
        /// helper checks it for null first, so sending messages and setting properties quietly do
        /// nothing in that state.
        /// </summary>
        private BraviVik.VelviVoDiagObject m_DiagObject = null;

        // Diagnostics counter to demonstrate that we are alive
        private Int32 m_DiagCtr = 0;

        //==============================================================================
        // Constructors
        //==============================================================================
        public WirelessAccessManaged()
        {
            // Both dictionaries are created here and never replaced anywhere below. This is what
            // lets the properties and refresh methods lock on them, because every thread sees the
            // same lock object for the whole lifetime of the instance.
            m_AccessPoints = new AccessPointsDictionary();
            m_Profiles = new ProfilesDictionary();
        }

        /// <summary>
        /// Shutdown only raises a flag. It leaves the timers running and the notification
        /// subscription in place, so refreshes keep happening until Dispose, but the public events
        /// stop being raised.
        /// </summary>
        public virtual void Shutdown()
        {
            try
            {
                // Each e_On... thread tests this flag just before calling its handler. An event
                // whose thread already passed that test is still delivered after Shutdown returns.
                m_Shutdown = true;
            }
            catch (Exception e)
            {
                string strDiagMsg = string.Format("Shutdown() catch (Exception e)\n{0}", e.ToString());
                this.m_DiagSendMsg(enumDiagMsgType.Error, strDiagMsg, true);
            }
        }

        //==============================================================================
        // Dispose()
        //==============================================================================
        public virtual void Dispose()
        {
            // Order matters here. The notification subscription is dropped first so no new refresh
            // starts, then the statistics timer is stopped, then diagnostics are released. If Init
            // never ran, m_Interface is null and the first step throws. That exception is caught
            // and logged, and the timer and diagnostics steps are skipped.
            try
            {
                System.Diagnostics.Trace.WriteLine("WirelessAccessManaged::Dispose() ENTER");

                // Get rid of notification handlers
                m_Interface.WlanNotification -= m_OnWlanNotification;
                // Disabling the timer stops further m_QueryStatistics calls, but a tick that has
                // already started on a pool thread may still finish.
                m_StatisticsTimer.Enabled = false;

                // Release diagnostics
                // Get rid of diagnostics
                this.m_DiagRelease();

                // Only reached when every teardown step above succeeded. Otherwise the catch block
                // writes the error trace instead.
                System.Diagnostics.Trace.WriteLine("WirelessAccessManaged::Dispose() LEAVE");
            }
            catch (Exception e)
            {
                string strDiagMsg = string.Format("Dispose() catch (Exception e)\n{0}", e.ToString());
                // Passes true for tracing, so the failure reaches Trace output even when no
                // diagnostics object exists to receive it.
                this.m_DiagSendMsg(enumDiagMsgType.Error, strDiagMsg, true);
            }
        }

        //==============================================================================
        // Diagnostics
        //==============================================================================
        //==============================================================================
        // m_OnDiagTimerElapsed()
        //==============================================================================
        private void m_OnDiagTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Writes the current counter value and then increments it. Successive ticks therefore
            // publish 0, 1, 2 and so on, once a second, showing that the instance is still alive.
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty
                (
                    (Int32)enumDiagProps.DP_CTR,
                    m_DiagCtr++
                );
        }

        //==============================================================================
        // Event Handlers
        //==============================================================================
        //==============================================================================
        // m_OnWlanNotification
        //==============================================================================
        private unsafe void m_OnWlanNotification(WlanNotificationData _NotifyData)
        {
            // Called by the WLAN interface for every notification it raises. Each refresh call
            // below sleeps at least one second per attempt, and can retry up to four times, so one
            // notification may hold the instance lock for several seconds. Notifications that
            // arrive during that time wait for the lock.
            string strWlanNotify;
            bool bSuccess = false;
            uint uiSignalQuality;

            // Serializes all notification handling on the instance. Refreshes triggered by
            // different notification codes therefore never interleave their updates to the access
            // point and profile dictionaries.
            lock (this)
            {
                // Every notification is logged, including codes that none of the branches below
                // act on.
                strWlanNotify = string.Format("m_OnWlanNotification() Source = {0}, Code = {1}", _NotifyData.notificationSource.ToString(), _NotifyData.NotificationCode.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, strWlanNotify, false);
                // Only ACM and MSM notifications are acted on. Notifications from any other source
                // are logged above and otherwise ignored.
                if (_NotifyData.notificationSource == WlanNotificationSource.ACM)
                {
                    switch ((WlanNotificationCodeAcm)_NotifyData.NotificationCode)
                    {
                        // A disconnect ends any pending channel change as a failure before the
                        // access point list is rebuilt. A later RoamingEnd then finds the flag
                        // cleared and does not report success.
                        case WlanNotificationCodeAcm.Disconnected:
                            {
                                // Since we are disconnecting, lets see if the Channel Change succeeded
                                m_CheckChannelChangeFailure();
                                // Since we are disconnecting, this is a good time to update the list of access points.
                                bSuccess = m_GetAccessPointsEx(4);
                                // The refresh gives up after four attempts. When it fails, a new
                                // scan is requested, and the ScanComplete or ScanFail branch below
                                // refreshes the list again once that scan finishes.
                                if (!bSuccess)
                                {
                                    this.ScanNetworks();
                                }
                                // Raised on a separate thread so subscriber code runs outside the
                                // instance lock. A handler that calls back into this class
                                // therefore does not hold up the notification thread.
                                new System.Threading.Thread(e_OnDisconnected).Start();
                            }
                            break;

                        // A successful connection first consumes the one-shot
                        // connect-automatically request, saving the temporary profile when one is
                        // pending. The access point refresh then sees the new connection, so
                        // ConnectedAccessPoint is current when OnConnectedHandler fires.
                        case WlanNotificationCodeAcm.ConnectionComplete:
                            {
                                // If the Connected to Temporary Profile flag is set, we want to save the profile
                                // to our profile list and potentially mark it as connectable.  It might be a good
                                // idea to check the Connectable state and Connection Mode to see if it
                                // is set properly.
                                m_CheckConnectAutomatically(true);
                                // Since we are connecting, this is a good time to update the list of access points.
                                bSuccess = m_GetAccessPointsEx(4);
                                if (!bSuccess)
                                {
                                    this.ScanNetworks();
                                }
                                // The thread start passes an EventArgsConnected object as its
                                // parameter, and e_OnConnected casts it back. A value of true
                                // reports success.
                                new System.Threading.Thread(e_OnConnected).Start(new EventArgsConnected(true));
                            }
                            break;

                        // A failed attempt clears the pending connect-automatically request
                        // without saving anything. Subscribers then receive
                        // EventArgsConnected(false), and the access point list is left unchanged.
                        case WlanNotificationCodeAcm.ConnectionAttemptFail:
                            {
                                // If the Connected to Temporary Profile flag is, set, we want to clear it here.
                                m_CheckConnectAutomatically(false);
                                new System.Threading.Thread(e_OnConnected).Start(new EventArgsConnected(false));
                            }
                            break;

                        // Both a completed scan and a failed scan trigger a refresh. This keeps
                        // the list moving forward even when a scan fails.
                        case WlanNotificationCodeAcm.ScanComplete:
                        case WlanNotificationCodeAcm.ScanFail:
                            {
                                // This event driven update is used to automatically update our access point
                                // list based on available networks (visible and non-visible).
                                bSuccess = m_GetAccessPointsEx(4);
                                if (!bSuccess)
                                {
                                    this.ScanNetworks();
                                }
                                new System.Threading.Thread(e_OnScanComplete).Start();
                            }
                            break;

                        // Profiles are reloaded before access points because each access point
                        // entry carries HasProfile and ProfileName. Reloading profiles first lets
                        // the refresh reflect the new profile set.
                        case WlanNotificationCodeAcm.ProfileChange:
                            {
                                // This event driven update is used to automatically update our profile
                                // list everytime the Wireless Profile list changes.
                                m_GetProfiles();
                                // Since we are changing profiles, this is a good point to update the nonbroadcast info
                                bSuccess = m_GetAccessPointsEx(4);
                                if (!bSuccess)
                                {
                                    this.ScanNetworks();
                                }
                                new System.Threading.Thread(e_OnProfileChange).Start();
                            }
                            break;
                    }
                }
                else
                {
                    if (_NotifyData.notificationSource == WlanNotificationSource.MSM)
                    {
                        switch ((WlanNotificationCodeMsm)_NotifyData.NotificationCode)
                        {
                            // These MSM codes are recognized but do nothing. Connection state
                            // changes are handled through the ACM codes above instead.
                            case WlanNotificationCodeMsm.Connected:
                            case WlanNotificationCodeMsm.RoamingStart:
                            case WlanNotificationCodeMsm.RadioStateChange:
                            case WlanNotificationCodeMsm.Disassociating:
                            case WlanNotificationCodeMsm.Disconnected:
                            case WlanNotificationCodeMsm.AdapterOperationModeChange:
                                break;

                            case WlanNotificationCodeMsm.SignalQualityChange:
                                {
                                    // For this code the notification data is read as a single
                                    // unsigned 32-bit signal quality value. The raw pointer is
                                    // dereferenced directly, so this line depends on dataPtr
                                    // pointing at at least four readable bytes.
                                    uiSignalQuality = *(uint*)(void*)_NotifyData.dataPtr;
                                    new System.Threading.Thread(e_OnSignalQualityChanged).Start(new EventArgsSignalQualityChange(uiSignalQuality));
                                }
                                break;

                            // RoamingEnd matters only while a channel change is pending. Roaming
                            // that happens at any other time is ignored here.
                            case WlanNotificationCodeMsm.RoamingEnd:
                                {
                                    // This case is the catch point for when a channel change has successfully finished.
                                    if (m_ChannelChanged)
                                    {
                                        // The flag is cleared before the refresh. A Disconnected
                                        // notification handled after this point therefore cannot
                                        // also report the same change as a failure.
                                        m_ChannelChanged = false;
                                        // Since we are connecting, this is a good time to update the list of access points.
                                        bSuccess = m_GetAccessPointsEx(4);
                                        if (!bSuccess)
                                        {
                                            this.ScanNetworks();
                                        }

                                        // Success is reported only when the refreshed list found a
                                        // connected access point, and the event carries that
                                        // access point's channel. If the adapter is not connected
                                        // after roaming, the flag is still cleared but no
                                        // completion event is raised.
                                        if (this.IsAccessPointConnected == true)
                                        {
                                            new System.Threading.Thread(e_OnChangeChannelComplete).Start(new EventArgsChangeChannelComplete(true, this.ConnectedAccessPoint.Channel));
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        //==============================================================================
        // m_OnRouterChannelChanged
        //==============================================================================
        private void m_OnRouterChannelChanged(WirelessRouterLib.EventArgsChangeWifiChannel _Event)
        {
            // Callback from the router library for a channel change request. A RetCode of 0 is
            // only logged. Any other value ends the pending change as a failure through
            // m_CheckChannelChangeFailure.
            try
            {
                // If the result is sent here, the command has failed.
                string strRouterEventMsg = string.Format("m_OnRouterChannelChanged() RetCode = {0}\rDescription = {1}", _Event.RetCode, _Event.Exception);
                // The message type follows the return code, so failures show up as errors in
                // diagnostics.
                m_DiagSendMsg((_Event.RetCode == 0) ? enumDiagMsgType.Info : enumDiagMsgType.Error, strRouterEventMsg, false);
                // Exceptions thrown anywhere in this callback are swallowed by the empty catch
                // below, so they never reach the router library.
                if (_Event.RetCode != 0)
                    m_CheckChannelChangeFailure();
            }
            catch
            {
            }
        }

        //==============================================================================
        // m_OnStatisticsTimerElapsed
        //==============================================================================
        private void m_OnStatisticsTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs every second on a timer thread. It does not take the instance lock, so it can
            // run at the same time as notification handling.
            m_QueryStatistics();
        }

        //==============================================================================
        // Event Handler Threads
        //==============================================================================
        //==============================================================================
        // e_OnScanComplete
        //==============================================================================
        private void e_OnScanComplete()
        {
            // Every e_On... method follows the same pattern. It runs on its own thread, checks
            // that a subscriber exists and that Shutdown has not been called, and then invokes the
            // handler with this instance as sender.
            if (OnScanCompleteHandler != null && !m_Shutdown)
                OnScanCompleteHandler(this, EventArgs.Empty);
        }

        //==============================================================================
        // e_OnDisconnected
        //==============================================================================
        private void e_OnDisconnected()
        {
            // Carries no data. Subscribers who want the refreshed state read AccessPoints or
            // ConnectedAccessPoint themselves.
            if (OnDisconnectedHandler != null && !m_Shutdown)
                OnDisconnectedHandler(this, EventArgs.Empty);
        }

        //==============================================================================
        // e_OnConnected
        //==============================================================================
        private void e_OnConnected(Object _Param)
        {
            // The thread start parameter arrives as an Object and must be the EventArgsConnected
            // built by the notification handler. Any other type would throw InvalidCastException
            // on this thread.
            if (OnConnectedHandler != null && !m_Shutdown)
                OnConnectedHandler(this, (EventArgsConnected)_Param);
        }

        //==============================================================================
        // e_OnSignalQualityChanged
        //==============================================================================
        private void e_OnSignalQualityChanged(Object _Param)
        {
            // The parameter holds the raw signal quality value read from the MSM notification
            // data.
            if (OnSignalQualityChangedHandler != null && !m_Shutdown)
                OnSignalQualityChangedHandler(this, (EventArgsSignalQualityChange)_Param);
        }

        //==============================================================================
        // e_OnProfileChange
        //==============================================================================
        private void e_OnProfileChange()
        {
            // Raised after both the profile dictionary and the access point list have been
            // reloaded.
            if (OnProfileChangeHandler != null && !m_Shutdown)
                OnProfileChangeHandler(this, EventArgs.Empty);
        }

        //==============================================================================
        // e_OnChangeChannelComplete
        //==============================================================================
        private void e_OnChangeChannelComplete(Object _Param)
        {
            // On success the argument holds the connected channel. On failure it holds false with
            // channel 0.
            if ((OnChangeChannelCompleteHandler != null) && !m_Shutdown)
                OnChangeChannelCompleteHandler(this, (EventArgsChangeChannelComplete)_Param);
        }

        //==============================================================================
        // Properties
        //==============================================================================
        #region Properties

        //==============================================================================
        // ConnectedAccessPoint
        //==============================================================================
        public AccessPointInfo ConnectedAccessPoint
        {
            // Takes the access point lock because m_GetAccessPointsEx sets m_ConnectedAccessPoint
            // to null and then reassigns it under that lock. Reading without the lock could return
            // the temporary null in the middle of a refresh.
            get
            {
                AccessPointInfo _ConnectedAccessPoint;

                lock (m_AccessPoints)
                {
                    _ConnectedAccessPoint = m_ConnectedAccessPoint;
                }

                return _ConnectedAccessPoint;
            }
        }

        //==============================================================================
        // IsAccessPointConnected
        //==============================================================================
        public bool IsAccessPointConnected
        {
            get
            {
                bool bConnected;

                lock (m_AccessPoints)
                {
                    // The connected state is derived only from whether the last refresh found an
                    // access point marked connected. No separate connection flag is kept.
                    bConnected = (m_ConnectedAccessPoint != null) ? true : false;
                }

                return bConnected;
            }
        }

        //==============================================================================
        // AccessPoints
        //==============================================================================
        public IEnumerable<AccessPointInfo> AccessPoints
        {
            get
            {
                IEnumerable<AccessPointInfo> _AccessPoints;

                lock (m_AccessPoints)
                {
                    // This returns a copy of the Values taken under the lock, so enumerating it
                    // after the lock is released is not affected by a refresh that changes the
                    // dictionary.
                    _AccessPoints = m_AccessPoints.Values.ToList();
                }

                return _AccessPoints;
            }
        }

        //==============================================================================
        // Profiles
        //==============================================================================
        public IEnumerable<WirelessProfileInfo> Profiles
        {
            get
            {
                IEnumerable<WirelessProfileInfo> _Profiles;

                lock (m_Profiles)
                {
                    // This returns a copy of the Values taken under the lock. A profile reload that
                    // clears and refills the dictionary does not change it while a caller is enumerating.
                    _Profiles = m_Profiles.Values.ToList();
                }

                return _Profiles;
            }
        }

        #endregion

        //==============================================================================
        // Methods
        //==============================================================================
        #region Methods

        //==============================================================================
        // Diagnostics()
        //==============================================================================
        public void Diagnostics(bool _Enable, double _ParentId)
        {
            // Acts only when the requested state differs from the current one. When enabling,
            // diagnostics services are created and a start message is sent. When disabling,
            // m_DiagCreateSvcs returns Failure at once because the flag is already false, so the
            // existing diagnostics object stays in place until Dispose releases it.
            if (m_DiagnosticsEnabled != _Enable)
            {
                m_DiagnosticsEnabled = _Enable;
                // The start message is sent only when creation succeeded, because m_DiagSendMsg
                // needs a diagnostics object to deliver it.
                if (m_DiagCreateSvcs("WirelessAccessManaged", _ParentId) == ReturnCodes.enumRetCodes.Success)
                    m_DiagSendMsg(enumDiagMsgType.Info, "Diagnostics() called", false);
            }
        }

        //==============================================================================
        // Init
        //==============================================================================
        public void Init(Object _Interface, out Exception _Error)
        {
            // Reports a null interface through _Error instead of throwing. A non-null object that
            // is not a WlanInterface makes the cast below throw, and Init does not catch that
            // exception.
            _Error = null;
            if (_Interface != null)
            {
                // The subscription below is made before the first refresh, so changes that happen
                // while Init is running still arrive as notifications.
                m_Interface = (WlanInterface)_Interface;

                // Register for Notifications
                m_Interface.WlanNotification += m_OnWlanNotification;

                // Allocate the Router Lib used for channel change.
                m_RouterLib = new WirelessRouterLib.RouterLib();
                // Failures from ChangeWifiChannel come back through this callback. They clear the
                // pending channel change flag and raise the failure event.
                m_RouterLib.OnWifiChannelChanged += m_OnRouterChannelChanged;

                // Force a refresh of the access point dictionary.
                m_GetAccessPointsEx(4);

                // Force a refresh of the profile dictionary
                this.m_GetProfiles();

                // Query the interface statistics once a second.
                m_StatisticsTimer = new System.Timers.Timer(1000);
                // The statistics timer is started last, after the access point list exists.
                // m_QueryStatistics checks m_ConnectedAccessPoint before querying the interface.
                m_StatisticsTimer.Elapsed += m_OnStatisticsTimerElapsed;
                // Setting Enabled starts the timer. From here on m_QueryStatistics runs every 1000
                // ms until Dispose disables it.
                m_StatisticsTimer.Enabled = true;
            }
            else
            {
                // Init leaves every other field untouched in this case, so a later Dispose will
                // fail at its first step.
                _Error = new System.ArgumentException("Invalid wireless interface", "wlanInterface");
            }
        }

        //==============================================================================
        // ScanNetworks()
        //==============================================================================
        public void ScanNetworks()
        {
            string strScanNetwork;
            try
            {
                // Without an interface the call does nothing and reports nothing. The caller
                // cannot tell that case apart from a successful request.
                if (m_Interface != null)
                {
                    m_DiagSendMsg(enumDiagMsgType.Info, "ScanNetworks() called", false);
                    // The scan result is not returned here. It is picked up when a ScanComplete or
                    // ScanFail notification triggers the refresh in m_OnWlanNotification.
                    m_Interface.Scan();
                }
            }
            catch (Exception x)
            {
                strScanNetwork = string.Format("ScanNetworks() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strScanNetwork, false);
            }
        }

        //==============================================================================
        // ConnectTemporaryProfile
        //==============================================================================
        public bool ConnectTemporaryProfile(TemporaryWirelessProfileInfo _TemporaryProfile, bool _ConnectAutomatically)
        {
            // Returns true once the connect request was issued without throwing. Whether the
            // connection succeeded arrives later through OnConnectedHandler. If the call throws,
            // the connect-automatically flag set below stays as it was set.
            string strConnectTemporaryProfile;
            bool bResult = false;

            try
            {
                // Recorded before the connect request is sent, because the ConnectionComplete
                // notification that reads this flag can arrive on another thread as soon as the
                // request is made. Passing false clears the flag but leaves the previously stored
                // profile name as it was.
                m_ConnectAutomatically = _ConnectAutomatically;
                if (m_ConnectAutomatically)
                    m_ConnectAutomaticallyProfile = _TemporaryProfile.ProfileName;

                // Convert the profile into an Xml structure
                WlanXml tempProf = new WlanXml();
                // The XML builder is filled field by field from the caller's profile. The same
                // mapping is used in m_SetProfile, so both paths produce the same profile XML.
                tempProf.ProfileName = _TemporaryProfile.ProfileName;
                tempProf.SSID = _TemporaryProfile.SSID;
                tempProf.ConnectionMode = _TemporaryProfile.ConnectionMode;
                tempProf.ConnectionType = _TemporaryProfile.ConnectionType;
                tempProf.Authentication = _TemporaryProfile.Authentication;
                tempProf.Encryption = _TemporaryProfile.Encryption;
                tempProf.SecurityKey = _TemporaryProfile.SecurityKey;
                tempProf.NonBroadcast = _TemporaryProfile.NonBroadcast;
                // CreateXml has to run before GetXmlString, because GetXmlString returns the text
                // that CreateXml produced.
                tempProf.CreateXml();
                var xmlProf = tempProf.GetXmlString();
                // The security key is masked both in its own field and everywhere it appears
                // inside the generated XML. Diagnostics therefore show eight asterisks wherever
                // the key would have been.
                strConnectTemporaryProfile = string.Format("ConnectTemporaryProfile() XmlProfileName = {0}\rXmlSSID = {1}\rXmlConnectionType = {2}\rXmlConnectionMode = {3}\rXmlAuthentication = {4}\rXmlEncryption = {5}\rXmlSecurityKey = {6}\rTemp Xml Profile = {7}", tempProf.ProfileName, tempProf.SSID, tempProf.ConnectionType.ToString(), tempProf.ConnectionMode.ToString(), tempProf.Authentication.ToString(), tempProf.Encryption.ToString(), m_MaskSecurityKey(tempProf.SecurityKey, tempProf.SecurityKey), m_MaskSecurityKey(xmlProf, tempProf.SecurityKey));
                m_DiagSendMsg(enumDiagMsgType.Info, strConnectTemporaryProfile, false);

                // A null m_Interface throws a NullReferenceException here. The catch block turns
                // that into a false return.
                m_Interface.ConnectUsingTemporaryProfile(xmlProf, tempProf.ConnectionType, WlanConnectionFlags.None);
                bResult = true;
            }
            catch (Exception x)
            {
                strConnectTemporaryProfile = string.Format("ConnectTemporaryProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strConnectTemporaryProfile, false);
            }

            return bResult;
        }

        //==============================================================================
        // ConnectProfile
        //==============================================================================
        public bool ConnectProfile(String _ProfileName, WirelessConnectionType _ConnectionType)
        {
            // This method has no interface null check, unlike the other profile methods. A missing
            // interface surfaces as a caught exception and a false return.
            string strConnectProfile;
            bool bResult = false;

            try
            {
                // As with the temporary profile, the outcome is reported later through the ACM
                // ConnectionComplete or ConnectionAttemptFail notification.
                m_Interface.ConnectUsingProfile(_ProfileName, _ConnectionType, WlanConnectionFlags.None);
                bResult = true;
            }
            catch (Exception x)
            {
                strConnectProfile = string.Format("ConnectProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strConnectProfile, false);
            }

            return bResult;
        }

        //==============================================================================
        // Disconnect
        //==============================================================================
        public bool Disconnect()
        {
            string strDisconnect;
            bool bResult = false;

            try
            {
                // The connected access point is checked and the disconnect issued under the same
                // lock. A refresh therefore cannot set m_ConnectedAccessPoint to null between the
                // check and the call.
                lock (m_AccessPoints)
                {
                    m_DiagSendMsg(enumDiagMsgType.Info, "Disconnect() called", false);
                    if (m_ConnectedAccessPoint != null)
                        m_Interface.Disconnect();
                }
                // Returns true even when no access point was connected and nothing was sent. False
                // means only that an exception was thrown.
                bResult = true;
            }
            catch (Exception x)
            {
                strDisconnect = string.Format("Disconnect() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strDisconnect, false);
            }

            return bResult;
        }

        //==============================================================================
        // DeleteProfile
        //==============================================================================
        public bool DeleteProfile(String _ProfileName)
        {
            string strDeleteProfile;
            bool bResult = false;

            try
            {
                // Returns false without trying anything when Init has not supplied an interface.
                // The local profile dictionary is not changed here. It is reloaded when the
                // ProfileChange notification arrives.
                if (m_Interface != null)
                {
                    strDeleteProfile = string.Format("DeleteProfile() called Profile Name = {0}", _ProfileName);
                    m_DiagSendMsg(enumDiagMsgType.Info, strDeleteProfile, false);
                    // Profile names are passed to the interface exactly as given, with no check
                    // against the cached dictionary.
                    m_Interface.DeleteProfile(_ProfileName);
                    bResult = true;
                }
            }
            catch (Exception x)
            {
                strDeleteProfile = string.Format("DeleteProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strDeleteProfile, false);
            }

            return bResult;
        }

        //==============================================================================
        // AddProfile
        //==============================================================================
        public bool AddProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref WlanReasonCode _WlanReasonCode, ref String _sWlanReasonCode)
        {
            string strAddProfile;
            bool bResult = false;

            try
            {
                if (m_Interface != null)
                {
                    // The reason code outputs are set only if m_SetProfile runs. When the
                    // interface is null, both ref arguments keep whatever values the caller passed
                    // in.
                    bResult = m_SetProfile(_TemporaryProfile, ref _WlanReasonCode, ref _sWlanReasonCode);
                }
            }
            catch (Exception x)
            {
                strAddProfile = string.Format("AddProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strAddProfile, false);
            }

            return bResult;
        }

        //==============================================================================
        // PositionProfile
        //==============================================================================
        public bool PositionProfile(String _ProfileName, UInt64 _Position)
        {
            string strProfilePosition;
            bool bResult = false;

            try
            {
                if (m_Interface != null)
                {
                    strProfilePosition = string.Format("PositionProfile() called Profile Name = {0}, Position = {1}", _ProfileName, _Position.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, strProfilePosition, false);
                    // The position is forwarded unchanged. Any range checking is left to the
                    // interface, and a rejected value shows up as a caught exception and a false
                    // return.
                    m_Interface.PositionProfile(_ProfileName, _Position);
                    bResult = true;
                }
            }
            catch (Exception x)
            {
                strProfilePosition = string.Format("PositionProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strProfilePosition, false);
            }

            return bResult;
        }

        //==============================================================================
        // ChangeChannel
        //==============================================================================
        public bool ChangeChannel(UInt32 _Channel, IPAddress _RouterIPAddress, String _SSID)
        {
            string strChangeChannel;
            bool bResult = false;
            // The pending state from before this call is saved. A request that fails or throws
            // puts the flag back to this value, so an earlier pending change is not lost.
            bool bChannelChanged = m_ChannelChanged;

            try
            {
                if (m_RouterLib != null)
                {
                    // Set the flag the channel change is in process.
                    m_ChannelChanged = true;
                    // The flag is set before the request is sent, because the router can drop the
                    // link or finish roaming before ChangeWifiChannel returns. A call that starts
                    // nothing puts the flag back as it was.
                    bResult = m_RouterLib.ChangeWifiChannel("NetgearWNDR4500", _RouterIPAddress.ToString(), (int)_Channel, _SSID);
                    // The log message repeats the model string passed to the router library above,
                    // so diagnostics show exactly what was sent.
                    strChangeChannel = string.Format("ChangeChannel() Channel = {0}, SSID = {1}\rRouter IP Address = {2}\rRouter Model = {3}", _Channel.ToString(), _SSID, _RouterIPAddress.ToString(), "NetgearWNDR4500");
                    // The message type follows the library's return value. A false result is
                    // logged as an error, and the flag is restored below.
                    m_DiagSendMsg((bResult == true) ? enumDiagMsgType.Info : enumDiagMsgType.Error, strChangeChannel, false);
                }
            }
            catch (Exception x)
            {
                strChangeChannel = string.Format("ChangeChannel() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strChangeChannel, false);
            }

            // This covers three cases: no router library, a false return and an exception. In each
            // of them no change was started, so the saved state is restored.
            if (!bResult)
                m_ChannelChanged = bChannelChanged;

            return bResult;
        }

        #endregion

        //==============================================================================
        // Private Methods
        //==============================================================================
        #region Private Methods

        //==============================================================================
        // m_FindNetwork
        //==============================================================================
        private static bool m_FindNetwork(string _Ssid, IEnumerable<WlanAvailableNetwork> _Networks, ref WlanAvailableNetwork _FoundNetwork)
        {
            // Linear search that stops at the first network whose SSID matches exactly.
            // _FoundNetwork is written only on a match, so it keeps the caller's value when false
            // is returned. A null list also returns false.
            WlanAvailableNetwork _Network;
            string strNetSsid;
            bool bFound = false;

            if (_Networks != null)
            {
                foreach (WlanAvailableNetwork wlanNetwork in _Networks)
                {
                    _Network = wlanNetwork;
                    // Only the first SSIDLength bytes are decoded, so padding after the SSID in
                    // the fixed buffer is ignored. Bytes outside the ASCII range turn into
                    // question marks under ASCII decoding.
                    strNetSsid = System.Text.Encoding.ASCII.GetString(_Network.dot11Ssid.SSID, 0, (int)_Network.dot11Ssid.SSIDLength);
                    // Networks with an empty decoded SSID never match, even when _Ssid is empty.
                    // String.Equals is an ordinal, case-sensitive comparison.
                    if ((String.IsNullOrEmpty(strNetSsid) == false) && strNetSsid.Equals(_Ssid))
                    {
                        _FoundNetwork = _Network;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }

        //==============================================================================
        // m_GetAccessPointsEx
        //
        // This method is used to query the available networks and combine them into
        // an   dictionary of access points.  The dictionary is keyed on the wireless
        // adapter MAC address.  The method will detect unreachable and non-broadcast
        // networks depending on configurability of the networks IE Auto Connect Enabled,
        // Hidden and Visible.
        //==============================================================================
        private bool m_GetAccessPointsEx(Int32 _RetryCount)
        {
            string strGetAP;
            bool bSuccess = false;
            bool bNetworkListEmpty = false;

            try
            {
                // With no interface the method returns false at once. Each attempt sleeps one
                // second before querying, because the loop counter starts at 1 and the zero check
                // never blocks the sleep. A refresh that succeeds on the first try still takes one
                // second, and four tries take four.
                if (m_Interface != null)
                {
                    // Attempt to retrieve list of networks up to _RetryCount
                    for (int iRetry = 1; iRetry <= _RetryCount; iRetry++)
                    {
                        // We wait for 1 second for any network shifts.
                        if (iRetry != 0)
                            Thread.Sleep(1000);

                        // Need to lock this resource since we are deleting or updating entries.
                        lock (m_AccessPoints)
                        {
                            // Retrieve all BSS entries (WlanBssEntryN - extended base entry)
                            m_WlanBssList = m_Interface.GetNetworkBssList();

                            // Retrieve all visible networks. Hidden networks are not visible.
                            m_WlanAvailableNetworkList = m_Interface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles);

                            // Networks lists must be nonempty.
                            // We define this to be a catestrophic failure.
                            if ((m_WlanBssList != null) && (m_WlanAvailableNetworkList != null))
                            {
                                // The list counts as empty only when no BSS entries exist while
                                // the available network list has entries. For example, BSS 0 and
                                // available 3 causes a retry, BSS 5 and available 3 is accepted,
                                // and BSS 0 and available 0 is accepted at once and leaves no
                                // access point connected. If either list is null, the attempt is
                                // skipped and the loop moves on to the next one.
                                if ((m_WlanBssList.Count() == 0) && (m_WlanAvailableNetworkList.Count() > 0))
                                    bNetworkListEmpty = true;
                                else
                                    bNetworkListEmpty = false;

                                // Count() enumerates each list again. The counts are taken here
                                // only for the log message.
                                strGetAP = string.Format("m_GetAccessPointsEx() Try = {0}, m_WlanBssList({1}) and m_WlanAvailableNetworkList({2})", iRetry, m_WlanBssList.Count(), m_WlanAvailableNetworkList.Count());
                                m_DiagSendMsg((bNetworkListEmpty == true) ? enumDiagMsgType.Error : enumDiagMsgType.Info, strGetAP, false);

                                // If the scan page list is not empty or we have reached retry count limit.
                                if ((bNetworkListEmpty == false) || (iRetry == _RetryCount))
                                {
                                    // Now that we are going to update our access point list, we could have
                                    // a list of APs that are no longer visible, this next step marks them as not updated.
                                    foreach (AccessPointInfo apInfo in m_AccessPoints.Values)
                                    {
                                        // Entries not seen again in this pass keep IsUpdated
                                        // false. Nothing in this method removes dictionary
                                        // entries, so access points that have gone away stay
                                        // listed with IsUpdated false.
                                        apInfo.IsUpdated = false;
                                    }

                                    // Clear connected AP var.
                                    m_ConnectedAccessPoint = null;

                                    // First iterate thru the list of BSS entries
                                    foreach (WlanBssEntryN bssEntry in m_WlanBssList)
                                    {
                                        // Next we iterate thru the available network list.
                                        foreach (WlanAvailableNetwork availableNetwrk in m_WlanAvailableNetworkList)
                                        {
                                            // Copied to a local because AccessPointInfo is built
                                            // from this value.
                                            var availNetwrk = availableNetwrk;
                                            // If the base entry SSID is the same as the available network SSID.
                                            if (bssEntry.BaseEntry.dot11Ssid.SSID.SequenceEqual(availNetwrk.dot11Ssid.SSID))
                                            {
                                                // Found a match!
                                                AccessPointInfo accessPoint = new AccessPointInfo(bssEntry, availNetwrk);
                                                // Marks the new entry as seen in this pass. The
                                                // checks below use this to tell a stale stored entry
                                                // from one already replaced in the same pass.
                                                accessPoint.IsUpdated = true;
                                                // If more than one BSS entry reports itself
                                                // connected, the last one processed becomes
                                                // m_ConnectedAccessPoint.
                                                if (accessPoint.IsConnected)
                                                    m_ConnectedAccessPoint = accessPoint;

                                                // Update the dictionary based on the SSID IsHidden State
                                                if (!m_AccessPoints.ContainsKey(accessPoint.MacAddress))
                                                {
                                                    strGetAP = "m_GetAccessPointsEx() ADD ";
                                                    // A physical address seen for the first time is
                                                    // always added, whether or not the network is
                                                    // hidden.
                                                    m_AccessPoints.Add(accessPoint.MacAddress, accessPoint);
                                                }
                                                else
                                                {
                                                    // Access point is in dictionary - there are two cases.
                                                    // 1) Access point somehow is stale (was not flagged as updated), we first make sure
                                                    //    its not stale and then replace else
                                                    // 2) Access point is not hidden, we replace the entry in the dictionary because
                                                    //    its more accurate.
                                                    AccessPointInfo stored_access_point = m_AccessPoints[accessPoint.MacAddress];
                                                    // After the reset above, the first sighting of an
                                                    // existing address in this pass always replaces the
                                                    // stored entry. A second BSS entry with the same
                                                    // address in the same pass finds IsUpdated true, so
                                                    // it replaces the entry only when it is not hidden,
                                                    // and a hidden duplicate is discarded.
                                                    if (!stored_access_point.IsUpdated)
                                                    {
                                                        strGetAP = "m_GetAccessPointsEx() REPLACE ";
                                                        m_AccessPoints[accessPoint.MacAddress] = accessPoint;		// Case #1
                                                    }
                                                    else if (!accessPoint.IsHidden)
                                                    {
                                                        strGetAP = "m_GetAccessPointsEx() REPLACE ";
                                                        m_AccessPoints[accessPoint.MacAddress] = accessPoint;		// Case #2
                                                    }
                                                    else
                                                        strGetAP = "m_GetAccessPointsEx() DISCARD ";
                                                }

                                                // Logged for every matched pair, with the action
                                                // taken: ADD, REPLACE or DISCARD.
                                                string strApInfo = strGetAP + string.Format("Mac address = {0}, SSID = {1}\rConnected = {2}\rHas Profile = {3}\rProfileName = {4}\rHidden = {5}\rChannel = {6}\rSignal Quality = {7}\rLink Quality = {8}\rRSSI = {9}\rRSSI(raw) = {10}",
                                                    accessPoint.MacAddress.ToString(),
                                                    accessPoint.SSID,
                                                    accessPoint.IsConnected.ToString(),
                                                    accessPoint.HasProfile.ToString(),
                                                    accessPoint.ProfileName,
                                                    accessPoint.IsHidden.ToString(),
                                                    accessPoint.Channel.ToString(),
                                                    accessPoint.SignalQuality.ToString(),
                                                    accessPoint.LinkQuality.ToString(),
                                                    accessPoint.RSSI.ToString(),
                                                    accessPoint.RawRSSI.ToString()
                                                    );
                                                m_DiagSendMsg(enumDiagMsgType.Info, strApInfo, false);
                                                // Stops at the first matching available network, so
                                                // each BSS entry produces at most one access point.
                                                break;
                                            }
                                        }
                                    }

                                    // Leaves the retry loop once the dictionary has been rebuilt.
                                    // Attempts that are not used are skipped.
                                    break;
                                }
                            }
                        }
                    }

                    // Returns true unless the last completed comparison found the list empty, or
                    // an exception was thrown, or no interface was set.
                    if (!bNetworkListEmpty)
                        bSuccess = true;
                }
            }
            catch (Exception x)
            {
                strGetAP = string.Format("m_GetAccessPointsEx() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strGetAP, false);
            }

            return bSuccess;
        }

        //==============================================================================
        // m_GetProfiles
        //==============================================================================
        private void m_GetProfiles()
        {
            // Rebuilds the profile dictionary from scratch under its lock, reading and parsing
            // each stored profile's XML. The dictionary is cleared first, so an exception partway
            // through leaves it empty or partly filled until the next ProfileChange notification.
            string strGetProf;
            WlanProfileInfo[] wlanProfiles = null;

            try
            {
                if (m_Interface != null)
                {
                    lock (m_Profiles)
                    {
                        // Cleared inside the lock, so readers of the Profiles property see either
                        // the old snapshot or the fully rebuilt one. A failed reload is the
                        // exception, as noted above.
                        m_Profiles.Clear();
                        wlanProfiles = m_Interface.GetProfiles();
                        foreach (WlanProfileInfo wlanProfInfo in wlanProfiles)
                        {
                            // Convert current profile to Xml
                            string wlanXml = m_Interface.GetProfileXml(wlanProfInfo.profileName);
                            WlanXml wlanProf = new WlanXml();
                            // Profile fields come from parsing the stored XML rather than from the
                            // profile info record. The security key is not copied into the cached
                            // entry.
                            wlanProf.ParseXml(wlanXml);

                            // Create a new profile entry
                            WirelessProfileInfo tempProf = new WirelessProfileInfo();
                            tempProf.ProfileName = wlanProf.ProfileName;
                            tempProf.SSID = wlanProf.SSID;
                            tempProf.ConnectionType = wlanProf.ConnectionType;
                            tempProf.ConnectionMode = wlanProf.ConnectionMode;
                            tempProf.Authentication = wlanProf.Authentication;
                            tempProf.Encryption = wlanProf.Encryption;
                            // Keyed by the name parsed from the XML. Dictionary.Add throws
                            // ArgumentException on a duplicate key, which ends the reload through
                            // the catch block.
                            m_Profiles.Add(tempProf.ProfileName, tempProf);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                strGetProf = string.Format("m_GetProfiles() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strGetProf, false);
            }
        }

        //==============================================================================
        // m_CheckConnectAutomatically
        //==============================================================================
        private void m_CheckConnectAutomatically(bool _Connected)
        {
            // Consumes the one-shot request set by ConnectTemporaryProfile. The flag is cleared in
            // both outcomes, but the temporary profile is saved only after a successful
            // connection. On failure the stored name is left in place, and a later request
            // overwrites it.
            string strCheck;
            try
            {
                if (m_ConnectAutomatically)
                {
                    // Cleared before the save is attempted, so a save that throws is not tried
                    // again on the next connection.
                    m_ConnectAutomatically = false;
                    if (_Connected)
                    {
                        strCheck = string.Format("m_CheckConnectAutomatically() saving temporary profile = {0}", m_ConnectAutomaticallyProfile);
                        // Saves the temporary profile used for the current connection under the
                        // name recorded when the connection was requested.
                        m_Interface.SaveTemporaryProfile(m_ConnectAutomaticallyProfile);
                        m_ConnectAutomaticallyProfile = "";
                    }
                }
            }
            catch (Exception x)
            {
                strCheck = string.Format("m_CheckConnectAutomatically() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strCheck, false);
            }
        }

        //==============================================================================
        // m_CheckChannelChangeFailure
        //==============================================================================
        private void m_CheckChannelChangeFailure()
        {
            // Called when a Disconnected notification arrives and when the router library reports
            // a non-zero code. Because the flag is cleared here, a pending change can be reported
            // as failed at most once, and a later RoamingEnd does not report it as successful.
            if (m_ChannelChanged)
            {
                // Clear the flag that the channel change is in process.
                m_ChannelChanged = false;
                m_DiagSendMsg(enumDiagMsgType.Error, "m_CheckChannelChangeFailure() found failure condition", false);
                // The failure event always carries channel 0, since no new channel was confirmed.
                new System.Threading.Thread(e_OnChangeChannelComplete).Start(new EventArgsChangeChannelComplete(false, 0));
            }
        }

        //==============================================================================
        // m_SetProfile
        //==============================================================================
        private bool m_SetProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref WlanReasonCode _WlanReasonCode, ref String _sWlanReasonCode)
        {
            string strDiagMsg;
            bool bResult = false;
            // The 1024-character buffer receives the readable reason text. Its capacity is passed
            // as the buffer length, so the text is cut off at that size.
            StringBuilder sbReasonCode = new StringBuilder(1024);

            // Preset so that an exception thrown before SetProfile returns leaves the caller with
            // AP_Not_Available instead of the value it passed in. The string output is not preset,
            // so it keeps the caller's value in that case.
            _WlanReasonCode = WlanReasonCode.AP_Not_Available;
            try
            {
                // Convert the profile into an Xml structure
                WlanXml tempProf = new WlanXml();
                tempProf.ProfileName = _TemporaryProfile.ProfileName;
                tempProf.SSID = _TemporaryProfile.SSID;
                tempProf.ConnectionMode = _TemporaryProfile.ConnectionMode;
                tempProf.ConnectionType = _TemporaryProfile.ConnectionType;
                tempProf.Authentication = _TemporaryProfile.Authentication;
                tempProf.Encryption = _TemporaryProfile.Encryption;
                tempProf.SecurityKey = _TemporaryProfile.SecurityKey;
                tempProf.NonBroadcast = _TemporaryProfile.NonBroadcast;
                tempProf.CreateXml();
                var xmlProf = tempProf.GetXmlString();

                // Stores the profile for all users and overwrites an existing profile with the
                // same name. The returned reason code decides the result below.
                _WlanReasonCode = m_Interface.SetProfile(WlanProfileFlags.AllUser, xmlProf, true);
                // Converts the reason code into readable text for both the caller and the log.
                WlanReasonCodeToString(_WlanReasonCode, sbReasonCode.Capacity, sbReasonCode, IntPtr.Zero);
                _sWlanReasonCode = sbReasonCode.ToString();

                strDiagMsg = string.Format("m_SetProfile() XmlProfileName = {0}, WlanReasonCode = {1}\rXmlSSID = {2}\rXmlConnectionType = {3}\rXmlConnectionMode = {4}\rXmlAuthentication = {5}\rXmlEncryption = {6}\rXmlSecurityKey = {7}\rTemp Xml Profile = {8}", tempProf.ProfileName, _sWlanReasonCode, tempProf.SSID, tempProf.ConnectionType.ToString(), tempProf.ConnectionMode.ToString(), tempProf.Authentication.ToString(), tempProf.Encryption.ToString(), m_MaskSecurityKey(tempProf.SecurityKey, tempProf.SecurityKey), m_MaskSecurityKey(xmlProf, tempProf.SecurityKey));
                m_DiagSendMsg(enumDiagMsgType.Info, strDiagMsg, false);
                // Only an exact Success reason code counts as success. Every other code returns
                // false, with the text available in _sWlanReasonCode.
                if (_WlanReasonCode == WlanReasonCode.Success)
                    bResult = true;
            }
            catch (Exception x)
            {
                strDiagMsg = string.Format("m_SetProfile() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strDiagMsg, false);
            }

            return bResult;
        }

        //==============================================================================
        // m_MaskSecurityKey
        //
        // Hides the security key in text written to diagnostics
        //==============================================================================
        private static string m_MaskSecurityKey(string _Text, string _SecurityKey)
        {
            // Returns the text unchanged when either argument is null or empty, so an empty key
            // never masks anything.
            if (String.IsNullOrEmpty(_Text) || String.IsNullOrEmpty(_SecurityKey))
                return _Text;

            // Replaces every occurrence with a fixed eight asterisks, which also hides the key's
            // length. For example, text "<key>abc123</key>" with key "abc123" becomes
            // "<key>********</key>".
            return _Text.Replace(_SecurityKey, "********");
        }

        //==============================================================================
        // m_QueryStatistics
        //==============================================================================
        private void m_QueryStatistics()
        {
            string strStatistics;
            int iResult;
            IntPtr pData = new IntPtr();
            WlanOpcodeValueType stOpcodeValueType = new WlanOpcodeValueType();
            int iDataSize = 0;
            WlanStatistics stStatistics = new WlanStatistics();

            try
            {
                // Runs only while a connected access point is known. The field is read without the
                // access point lock, so a refresh that is running may briefly show null and skip
                // one tick.
                if (this.m_ConnectedAccessPoint != null)
                {
                    // On success, pData points to a buffer owned by the interface, and it must be
                    // freed after reading. A non-zero result means nothing was allocated and
                    // nothing is read.
                    iResult = m_Interface.QueryInterface(WlanIntfOpcode.Statistics, ref iDataSize, ref pData, ref stOpcodeValueType);
                    if (iResult == 0)
                    {
                        // The buffer starts with one WlanStatistics header. NumberOfPhys
                        // WlanPhyFrameStatistics records follow directly after it, with no padding
                        // assumed between them.
                        stStatistics = (WlanStatistics)Marshal.PtrToStructure(pData, typeof(WlanStatistics));
                        long i64Offset = pData.ToInt64();
                        strStatistics = string.Format("m_QueryStatistics() Num structures = {0}, Offset = {1}, sizeof(WlanStatistics) = {2}", stStatistics.NumberOfPhys, i64Offset, Marshal.SizeOf(stStatistics));
                        // The address is moved past the header using its marshaled size. For
                        // example, with NumberOfPhys 2, header size S and record size P, the
                        // records are read at base+S and base+S+P.
                        i64Offset += Marshal.SizeOf(stStatistics);
                        // The loop counter is compared as a long against the header's count of
                        // records.
                        for (int i = 0; i < (long)stStatistics.NumberOfPhys; i++)
                        {
                            // We need to add each additional structure to get the data
                            WlanPhyFrameStatistics stPhyFrameStat = (WlanPhyFrameStatistics)Marshal.PtrToStructure(new IntPtr(i64Offset), typeof(WlanPhyFrameStatistics));
                            strStatistics += string.Format("\rIndex = {0}, Offset = {1}, _PhyFrameStatistics.TransmittedFrameCount = {2} ", i, i64Offset, stPhyFrameStat.TransmittedFrameCount);
                            // Each step adds the marshaled record size, so the layout of the
                            // managed structures must match the native buffer exactly.
                            i64Offset += Marshal.SizeOf(stPhyFrameStat);
                        }

                        // One log message covers the header and every record in the buffer.
                        m_DiagSendMsg(enumDiagMsgType.Info, strStatistics, false);

                        // Free the structure allocated by call, must be done or memory will be lost
                        m_Interface.FreeMemory(pData);
                    }
                }
            }
            catch (Exception x)
            {
                strStatistics = string.Format("m_QueryStatistics() Exception = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strStatistics, false);
            }
        }

        //==============================================================================
        // Diagnostics
        //==============================================================================
        //==============================================================================
        // m_DiagCreateSvcs()
        //==============================================================================
        private ReturnCodes.enumRetCodes m_DiagCreateSvcs(String DiagName, double _DiagParentId)
        {
            // Does nothing and returns Failure unless diagnostics are enabled. It gets a class
            // factory through CoGetClassObject, wraps it as a managed object and creates one
            // diagnostics object under the given parent id. On success it adds the counter
            // property and starts the one-second timer.
            string strStatistics;
            ReturnCodes.enumRetCodes eRetCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled)
                {
                    // Set up to allocate diagnostics
                    Guid guidClass = typeof(BraviVik.DiagCollectionClass).GUID;
                    Guid guidFactory = typeof(BraviVik.DiagCollectionFactory).GUID;
                    Guid guidFactoryClass = typeof(BraviVik.DiagCollectionFactoryClass).GUID;
                    IntPtr pDiagFactory = new IntPtr();
                    IntPtr pError = new IntPtr();
                    // Success is judged by the pointer that comes back rather than by the return
                    // value of the call.
                    WirelessAccessManaged.CoGetClassObject
                    (
                        ref guidClass,
                        4,
                        pError,
                        ref guidFactory,
                        out pDiagFactory
                    );

                    if (pDiagFactory != System.IntPtr.Zero)
                    {
                        // GetObjectForIUnknown adds its own reference for the wrapper. Releasing
                        // the raw pointer balances the reference that CoGetClassObject returned,
                        // so the wrapper becomes the only owner.
                        m_DiagFactory = (BraviVik.DiagCollectionFactory)Marshal.GetObjectForIUnknown(pDiagFactory);
                        Marshal.Release(pDiagFactory);
                        if (m_DiagFactory != null)
                        {
                            // Create new diagnostics
                            m_DiagFactory.DiagObjectCreate
                            (
                                _DiagParentId,
                                (short)0,   // visibility
                                DiagName,
                                ref m_DiagId,
                                ref m_DiagObject
                            );

                            // DiagObjectCreate fills m_DiagId and m_DiagObject through its ref
                            // parameters. A null object leaves the method returning Failure, with
                            // no timer started.
                            if (m_DiagObject != null)
                            {
                                this.m_DiagCreateProperties();
                                // The timer is created only after the counter property exists, so
                                // the first tick always finds a property to update.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += m_OnDiagTimerElapsed;
                                this.m_DiagTimer.Enabled = true;
                                eRetCode = ReturnCodes.enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                strStatistics = string.Format("NetworkManager::m_DiagCreateSvcs() catch (Exception) = {0}", x.Message);
                // Passes true for tracing, because a failure here may leave no diagnostics object
                // to receive the message.
                m_DiagSendMsg(enumDiagMsgType.Error, strStatistics, true);
            }


            return eRetCode;
        }

        //==============================================================================
        // m_DiagRelease()
        //==============================================================================
        private void m_DiagRelease()
        {
            // Teardown order matters. The timer is stopped first so a tick cannot touch the object
            // being released. The id is then released from the factory, the object is shut down,
            // and both COM references are dropped. Setting the fields to null turns later
            // diagnostics calls into no-ops.
            string strStatistics;
            try
            {
                if (m_DiagObject != null)
                {
                    // The timer is created in the same branch that sets m_DiagObject, so it is
                    // expected to exist whenever the object does.
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease
                    (
                        m_DiagId
                    );
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception x)
            {
                strStatistics = string.Format("NetworkManager::m_DiagRelease() catch (Exception) = {0}", x.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, strStatistics, true);
            }
        }

        //==============================================================================
        // m_DiagCreateProperties()
        //==============================================================================
        private void m_DiagCreateProperties()
        {
            // The property index is passed by reference, starting at 0, which matches the value of
            // DP_CTR. The property starts with the current counter value.
            int iPropIndex = 0;
            if (m_DiagObject != null)
            {
                // Add Diag Ctr Properties
                m_DiagObject.AddObjectProperty
                (
                    ref iPropIndex,
                    "Diag Ctr",
                    m_DiagCtr
                );
            }
        }

        //==============================================================================
        // m_DiagSetProperty()
        //
        // Wrapper to set Diag Properties
        //==============================================================================
        protected void m_DiagSetProperty(Int32 _PropertyIndex, System.Object _Propery)
        {
            // Protected wrapper that does nothing when diagnostics are off, so callers need no
            // null check of their own.
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty
                (
                    _PropertyIndex,
                    _Propery
                );
            }
        }

        //==============================================================================
        // m_DiagSendMsg()
        //==============================================================================
        private void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            // Sends to the diagnostics object when one exists. Separately, it writes to Trace,
            // with a class-name prefix, when _bTrace is true. With diagnostics off and _bTrace
            // false, the message is dropped.
            if (m_DiagObject != null)
            {
                m_DiagObject.SendDiagMsg
                (
                    0,
                    (int)_MsgType,
                    _Msg
                );
            }
            if (_bTrace)
            {
                string strTrace = string.Format("WirelessAccessManaged::{0}", _Msg);
                System.Diagnostics.Trace.WriteLine(strTrace);
            }
        }
        #endregion

        #region DLL Links

        /// <summary>
        /// P/Invoke of the COM class factory lookup. The function returns an HRESULT, and on
        /// success ppv holds an interface pointer that the caller must release, which
        /// m_DiagCreateSvcs does after wrapping it.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject([In] ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, [Out] out IntPtr ppv);
        #endregion
    }

}
