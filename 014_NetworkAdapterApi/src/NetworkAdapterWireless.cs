/*
 * Adds wireless state to NetworkAdapter: the connected access point, the last scanned access
 * points keyed by MAC address, and the saved profile list. The public operations (Connect,
 * Disconnect, AddProfile, DeleteProfile, PositionProfile, ScanAccessPoint) call protected v_ hooks
 * inside try/catch and report exceptions through m_DiagSendMsg; most hooks just return false here,
 * so a derived class supplies the real work. That derived class reports results back through
 * v_UpdateConnectedAccessPoint, v_UpdateChannel, v_UpdateSignalQuality, v_UpdateAccessPoints and
 * v_UpdateProfiles. These update the shared state under locks, push diagnostic properties and
 * start a new thread per change that runs an e_ method to raise the matching event. Connected
 * access point state is guarded by m_ConnectedAccessPointLock, while the profile list and the
 * access point dictionary each serve as their own lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;

using _calnoTo.Diagnostics;
using _calnoTo.NetworkAdapters;
using BraviVik;

namespace NetworkAdapterApi
{
   public class NetworkAdapterWireless : NetworkAdapter
   {
      /// <summary>
      /// Backing delegates for the nine public events below. Each is changed only through its
      /// Synchronized add/remove accessors and invoked by the matching e_ method, which skips the
      /// call when it is null.
      /// </summary>
      private ScanAccessPointsEventHandler m_ScanAccessPointsHandler;

      private ConnectionChangedEventHandler m_ConnectionChangedHandler;

      private ConnectStatusEventHandler m_ConnectStatusHandler;

      private DisconnectStatusEventHandler m_DisconnectStatusHandler;

      private ProfileChangedEventHandler m_ProfileChangeHandler;

      private ProfileChangeStatusEventHandler m_ProfileChangeStatusHandler;

      private AccessPointSignalQualityChangeEventHandler m_AccessPointSignalQualityChangeHandler;

      private AccessPointChannelChangeEventHandler m_AccessPointChannelChangeHandler;

      private AccessPointChannelChangeStatusEventHandler m_AccessPointChannelChangeStatusHandler;

      /// <summary>
      /// Guards replacement of m_ConnectedAccessPoint and the in-place Channel and SignalQuality
      /// updates. It is created in the constructor, so no lock can be taken on it before
      /// construction finishes.
      /// </summary>
      protected object m_ConnectedAccessPointLock;

      /// <summary>
      /// Set only by e_ConnectStatus: true while the last reported connect status is Started, false
      /// after any other status.
      /// </summary>
      protected bool m_IsConnecting;

      /// <summary>
      /// Set only by e_DisconnectStatus, the same way as m_IsConnecting but for disconnect status.
      /// </summary>
      protected bool m_IsDisconnecting;

      /// <summary>
      /// Read by IsProfileListChanging and through it by IsChanging.
      /// </summary>
      protected bool m_IsProfileListChanging;

      /// <summary>
      /// Also used as the lock object for itself. v_UpdateProfiles clears and refills it in place,
      /// and Profiles hands out copies.
      /// </summary>
      protected List<WirelessProfileInfo> m_Profiles;

      /// <summary>
      /// Keyed by access point MAC address. v_UpdateAccessPoints rebuilds it from scratch on every
      /// scan, and Connect looks up its target here, so Connect can only reach an access point from
      /// the latest scan.
      /// </summary>
      protected Dictionary<PhysicalAddress, WirelessAccessPointInfo> m_WirelessAccessPoints;

      /// <summary>
      /// Enumeration of Wireless Adapter diagnostic properties.
      /// </summary>
      internal enum enumWirelessDiagProps
      {
         /// <summary>
         /// Ids run upward from 15: DP_IS_CONNECTING is 16, DP_RSSI is 23 and NUM_DIAG_PROPS is 24.
         /// They are passed as ints to m_DiagSetProperty, in the same order in which
         /// m_DiagCreateProperties adds the wireless properties.
         /// </summary>
         DP_IS_CONNECTED = 15,
         DP_IS_CONNECTING,
         DP_IS_DISCONNECTING,
         DP_SSID,
         DP_CHANNEL,
         DP_SIGNAL_QUALITY,
         DP_AUTHENICATION,
         DP_ENCRYPTION,
         DP_RSSI,
         NUM_DIAG_PROPS
      }

      public event ScanAccessPointsEventHandler OnScanAccessPointsHandler
      {
         // Synchronized on an instance accessor locks the adapter instance, so subscribe and
         // unsubscribe calls made at the same time cannot lose a combine or remove on the delegate
         // field.
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_ScanAccessPointsHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_ScanAccessPointsHandler -= value;
         }
      }

      public event ConnectionChangedEventHandler OnConnectionChangedHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_ConnectionChangedHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_ConnectionChangedHandler -= value;
         }
      }

      public event ConnectStatusEventHandler OnConnectStatusHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_ConnectStatusHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_ConnectStatusHandler -= value;
         }
      }

      public event DisconnectStatusEventHandler OnDisconnectStatusHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_DisconnectStatusHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_DisconnectStatusHandler -= value;
         }
      }

      public event ProfileChangedEventHandler OnProfileChangeHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_ProfileChangeHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_ProfileChangeHandler -= value;
         }
      }

      public event ProfileChangeStatusEventHandler OnProfileChangeStatusHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_ProfileChangeStatusHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_ProfileChangeStatusHandler -= value;
         }
      }

      public event AccessPointSignalQualityChangeEventHandler OnAccessPointSignalQualityChangeHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_AccessPointSignalQualityChangeHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_AccessPointSignalQualityChangeHandler -= value;
         }
      }

      public event AccessPointChannelChangeEventHandler OnAccessPointChannelChangeHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_AccessPointChannelChangeHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_AccessPointChannelChangeHandler -= value;
         }
      }

      public event AccessPointChannelChangeStatusEventHandler OnAccessPointChannelChangeStatusHandler
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            m_AccessPointChannelChangeStatusHandler += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            m_AccessPointChannelChangeStatusHandler -= value;
         }
      }

      /// <summary>
      /// Starts as a default object rather than null, so IsConnected, the SSID comparison in
      /// v_UpdateConnectedAccessPoint and m_DiagCreateProperties can read it before any update
      /// arrives.
      /// </summary>
      protected WirelessAccessPointInfo m_ConnectedAccessPoint = new WirelessAccessPointInfo();

      public NetworkAdapterWireless(NetworkAdapterType _Type)
         : base(_Type)
      {
         m_ConnectedAccessPointLock = new object();
         m_Profiles = new List<WirelessProfileInfo>();
         m_WirelessAccessPoints = new Dictionary<PhysicalAddress, WirelessAccessPointInfo>();
      }

      /// <summary>
      /// Only delegates to the base. Any exception is written with Trace rather than the diagnostic
      /// channel and is not rethrown.
      /// </summary>
      public override void Shutdown()
      {
         string sMessage = "";
         try
         {
            base.Shutdown();
         }
         catch (Exception e)
         {
            sMessage = string.Format("NetworkAdapterWireless::Shutdown() catch (Exception e)\n{0}", e.ToString());
            Trace.WriteLine(sMessage);
         }
      }

      /// <summary>
      /// Wraps base.Dispose with entry and exit traces. An exception is traced and swallowed, so
      /// the LEAVE line is missing when disposal fails.
      /// </summary>
      public override void Dispose()
      {
         string sMessage = "";
         try
         {
            Trace.WriteLine("NetworkAdapterWireless::Dispose() ENTER");
            base.Dispose();
            Trace.WriteLine("NetworkAdapterWireless::Dispose() LEAVE");
         }
         catch (Exception e)
         {
            sMessage = string.Format("NetworkAdapterWireless::Dispose() catch (Exception e)\n{0}", e.ToString());
            Trace.WriteLine(sMessage);
         }
      }

      /// <summary>
      /// Returns the stored reference itself, not a copy. The lock only makes the reference read
      /// consistent, so a later v_UpdateChannel or v_UpdateSignalQuality, which change this object
      /// in place, shows through an object already returned.
      /// </summary>
      public WirelessAccessPointInfo ConnectedAccessPoint
      {
         get
         {
            WirelessAccessPointInfo AccessPoint = null;
            lock (m_ConnectedAccessPointLock)
            {
               AccessPoint = m_ConnectedAccessPoint;
            }
            return AccessPoint;
         }
      }

      public bool IsConnecting
      {
         get { return m_IsConnecting; }
      }

      public bool IsDisconnecting
      {
         get { return m_IsDisconnecting; }
      }

      /// <summary>
      /// Reads the flag under the same lock that v_UpdateConnectedAccessPoint holds while swapping
      /// the object, so it always comes from one whole object.
      /// </summary>
      public bool IsConnected
      {
         get
         {
            bool IsConnected = false;
            lock (m_ConnectedAccessPointLock)
            {
               IsConnected = m_ConnectedAccessPoint.IsConnected;
            }
            return IsConnected;
         }
      }

      public bool IsProfileListChanging
      {
         get { return m_IsProfileListChanging; }
      }

      public override bool IsChanging
      {
         // True if the base reports a change or any connect, disconnect or profile list operation
         // is in progress.
         get { return base.IsChanging || IsConnecting || IsDisconnecting|| IsProfileListChanging; }
      }

      public IEnumerable<WirelessProfileInfo> Profiles
      {
         get
         {
            // A copy is taken under the lock, so callers enumerate it while v_UpdateProfiles
            // changes the list.
            lock (m_Profiles)
            {
               return m_Profiles.ToList();
            }
         }
      }

      public IEnumerable<WirelessAccessPointInfo> AccessPoints
      {
         get
         {
            // A copy of the Values is taken under the lock, so a scan update running at the same
            // time does not change it.
            lock (m_WirelessAccessPoints)
            {
               return m_WirelessAccessPoints.Values.ToList();
            }
         }
      }

      /// <summary>
      /// Runs on a thread started by v_UpdateSignalQuality with the event args boxed as object. A
      /// failed cast or a handler exception is caught and logged with its message only, so it never
      /// ends the thread with an unhandled exception. Nothing is raised once m_Shutdown is set.
      /// </summary>
      protected void e_AccessPointSignalQualityChange(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_AccessPointSignalQualityChangeHandler != null && !m_Shutdown)
            {
               m_AccessPointSignalQualityChangeHandler(this, (EventArgsAccessPointSignalQualityChange)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ConnectedSignalQualityChange() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Runs on the thread started by v_UpdateAccessPoints. It has the same null, shutdown and
      /// exception handling as the other e_ raisers.
      /// </summary>
      protected void e_ScanAccessPoints(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_ScanAccessPointsHandler != null && !m_Shutdown)
            {
               m_ScanAccessPointsHandler(this, (EventArgsScanAccessPoints)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ScanAccessPoints() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Runs on the thread started by v_UpdateConnectedAccessPoint after the connected access
      /// point changes.
      /// </summary>
      protected void e_ConnectionChanged(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_ConnectionChangedHandler != null && !m_Shutdown)
            {
               m_ConnectionChangedHandler(this, (EventArgsConnectionChanged)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ConnectionChanged() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Unlike the plain raisers, this updates m_IsConnecting, its diagnostic property and the log
      /// before the shutdown check. Those steps still run after shutdown; only the handler call is
      /// skipped.
      /// </summary>
      protected void e_ConnectStatus(Object _Param)
      {
         string sMessage = "";
         try
         {
            EventArgsConnectStatusChange args = (EventArgsConnectStatusChange)_Param;
            m_IsConnecting = (args.WirelessConnectStatus == WirelessConnectStatus.Started) ? true : false;
            m_DiagSetProperty((int)enumWirelessDiagProps.DP_IS_CONNECTING, m_IsConnecting.ToString());
            sMessage = String.Format("e_ConnectStatus() Status = {0}, IsConnecting = {1}", args.WirelessConnectStatus.ToString(), m_IsConnecting.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
            if (m_ConnectStatusHandler != null && !m_Shutdown)
            {
               m_ConnectStatusHandler(this, args);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ConnectStatus() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Updates m_IsDisconnecting from the status the same way e_ConnectStatus does. The handler
      /// receives the same object as args, cast a second time.
      /// </summary>
      protected void e_DisconnectStatus(Object _Param)
      {
         string sMessage = "";
         try
         {
            EventArgsDisconnectStatusChange args = (EventArgsDisconnectStatusChange)_Param;
            m_IsDisconnecting = (args.WirelessDisconnectStatus == WirelessDisconnectStatus.Started) ? true : false;
            m_DiagSetProperty((int)enumWirelessDiagProps.DP_IS_DISCONNECTING, m_IsDisconnecting.ToString());
            sMessage = String.Format("e_DisconnectStatus() Status = {0}, IsDisconnecting = {1}", args.WirelessDisconnectStatus.ToString(), m_IsDisconnecting.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
            if (m_DisconnectStatusHandler != null && !m_Shutdown)
            {
               m_DisconnectStatusHandler(this, (EventArgsDisconnectStatusChange)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_DisconnectStatus() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Runs on the thread started by v_UpdateProfiles, with a copy of the new profile list.
      /// </summary>
      protected void e_ProfileChange(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_ProfileChangeHandler != null && !m_Shutdown)
            {
               m_ProfileChangeHandler(this, (EventArgsProfilesChanged)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ProfileChange() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Runs on the thread started by v_UpdateChannel with the new channel number.
      /// </summary>
      protected void e_AccessPointChannelChange(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_AccessPointChannelChangeHandler != null && !m_Shutdown)
            {
               m_AccessPointChannelChangeHandler(this, (EventArgsAccessPointChannelChange)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_AccessPointChannelChange() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Raises the channel change status event with the same null, shutdown and exception handling
      /// as the other raisers.
      /// </summary>
      protected void e_AccessPointChannelChangeStatus(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_AccessPointChannelChangeStatusHandler != null && !m_Shutdown)
            {
               m_AccessPointChannelChangeStatusHandler(this, (EventArgsAccessPointChannelChangeStatus)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_AccessPointChannelChangeStatus() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Raises the profile change status event with the same null, shutdown and exception handling
      /// as the other raisers.
      /// </summary>
      protected void e_ProfileChangeStatus(Object _Param)
      {
         string sMessage = "";
         try
         {
            if (m_ProfileChangeStatusHandler != null && !m_Shutdown)
            {
               m_ProfileChangeStatusHandler(this, (EventArgsProfileChangeStatus)_Param);
            }
         }
         catch (Exception e)
         {
            sMessage = String.Format("e_ProfileChangeStatus() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
      }

      /// <summary>
      /// Returns false unless a derived class overrides it. Unlike the other public operations, it
      /// has no exception wrapper of its own.
      /// </summary>
      public virtual bool ChangeChannel(PhysicalAddress _MacAddress, uint _Channel)
      {
         return false;
      }

      /// <summary>
      /// Returns false without any log when the MAC address is not in the last scan. A null MAC
      /// makes ContainsKey throw, which the catch logs before returning false. An access point with
      /// a saved profile connects by profile name. Otherwise a temporary profile is built from the
      /// scanned details, an SSID and a security key.
      /// </summary>
      public bool Connect(PhysicalAddress _MacAddress, bool _ConnectAutomatically)
      {
         string sMessage = "";
         bool Success = false;
         WirelessAccessPointInfo AccessPoint = null;
         try
         {
            if (m_WirelessAccessPoints.ContainsKey(_MacAddress))
            {
               AccessPoint = m_WirelessAccessPoints[_MacAddress];
               if (!AccessPoint.HasProfile)
               {
                  // Build a temporary profile.
                  // Acquire the SSID.
                  // Acquire the security key.
                  string sSecurityKey = "";
                  string sSSID = "";
                  // m_GetSSID copies the SSID of a visible access point and asks v_GetSSID for a
                  // hidden one. m_GetSecurityKey asks v_GetSecurityKey only when security is
                  // enabled. A false result from either ends Connect with false before anything is
                  // logged.
                  if (m_GetSSID(AccessPoint, out sSSID) == false)
                  {
                     return false;
                  }
                  if (m_GetSecurityKey(AccessPoint, out sSecurityKey) == false)
                  {
                     return false;
                  }
                  // Build a temporary profile information object.
                  TemporaryWirelessProfileInfo TemporaryProfile = new TemporaryWirelessProfileInfo();
                  // The profile name is the SSID, so the temporary profile is identified by
                  // network name.
                  TemporaryProfile.ProfileName = sSSID;
                  TemporaryProfile.SSID = sSSID;
                  // The same flag that picks auto or manual mode is also passed on to
                  // v_ConnectTemporaryProfile.
                  TemporaryProfile.ConnectionMode = (_ConnectAutomatically == true) ? WirelessConnectionMode.auto : WirelessConnectionMode.manual;
                  TemporaryProfile.ConnectionType = AccessPoint.ConnectionType;
                  TemporaryProfile.Authentication = AccessPoint.Authentication;
                  TemporaryProfile.Encryption = AccessPoint.Encryption;
                  TemporaryProfile.SecurityKey = sSecurityKey;
                  // A hidden access point produces a non-broadcast profile.
                  TemporaryProfile.NonBroadcast = AccessPoint.IsHidden;
                  // Create a diagnostic message.
                  sMessage = string.Format("Connect() (Temporary Profile) ProfileName = {0}\rSSID = {1}\rConnectionType = {2}\rConnectionMode = {3}\rAuthentication = {4}\rEncryption = {5}\rSecurityKey = {6}\rNonBroadcast = {7}",
                     TemporaryProfile.ProfileName, TemporaryProfile.SSID, TemporaryProfile.ConnectionType.ToString(),
                     TemporaryProfile.ConnectionMode.ToString(), TemporaryProfile.Authentication.ToString(), TemporaryProfile.Encryption.ToString(),
                     string.IsNullOrEmpty(TemporaryProfile.SecurityKey) ? "" : "********", TemporaryProfile.NonBroadcast);
                  // In the message above, the key is masked as eight asterisks when non-empty and
                  // shown as empty otherwise, so the key text is not written to diagnostics.
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
                  // Connect to the specified wireless network.
                  Success = v_ConnectTemporaryProfile(TemporaryProfile, _ConnectAutomatically);
               }
               else
               {
                  // The profile name and connection type come from the scanned access point entry,
                  // not from m_Profiles.
                  sMessage = string.Format("m_Connect() (Profile) ProfileName = {0}, ConnectionType = {1}", AccessPoint.ProfileName, AccessPoint.ConnectionType.ToString());
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
                  // Connect to the specified wireless network.
                  Success = v_ConnectProfile(AccessPoint.ProfileName, AccessPoint.ConnectionType);
               }
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("Connect() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      public bool Disconnect()
      {
         bool Success = false;
         try
         {
            // Only a true result from the hook counts as success; an exception is logged and
            // reported as false.
            Success = v_Disconnect();
         }
         catch (Exception e)
         {
            string sMessage = string.Format("Disconnect() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      /// <summary>
      /// If v_GetProfile yields nothing, nothing is added and this returns false, as it does after
      /// an exception.
      /// </summary>
      public bool AddProfile(ref string _sWlanReasonCode)
      {
         // The numeric reason code from v_AddProfile stays local and is discarded. Only the text
         // form reaches the caller through _sWlanReasonCode, which is left unchanged when
         // v_GetProfile returns false.
         bool Success = false;
         WlanReasonCode WlanReasonCode = WlanReasonCode.UNKNOWN;
         try
         {
            TemporaryWirelessProfileInfo TemporaryProfile = new TemporaryWirelessProfileInfo();
            // v_GetProfile fills a fresh temporary profile by ref. It returns false here, so
            // nothing is added unless a derived class overrides it.
            if (v_GetProfile(ref TemporaryProfile))
            {
               Success = v_AddProfile(TemporaryProfile, ref WlanReasonCode, ref _sWlanReasonCode);
            }
         }
         catch (Exception e)
         {
            string sMessage = string.Format("AddProfile() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      public bool DeleteProfile(string _ProfileName)
      {
         bool Success = false;
         try
         {
            // Passes the name through unchanged; any exception becomes a logged false.
            Success = v_DeleteProfile(_ProfileName);
         }
         catch (Exception e)
         {
            string sMessage = string.Format("DeleteProfile() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      public bool PositionProfile(string _ProfileName, ulong _Position)
      {
         bool Success = false;
         try
         {
            // Passes the name and position through unchanged. A successful reorder is expected to
            // show up later through v_UpdateProfiles, which treats a change of order as a change.
            Success = v_PositionProfile(_ProfileName, _Position);
         }
         catch (Exception e)
         {
            string sMessage = string.Format("PositionProfile() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      public bool ScanAccessPoint()
      {
         bool Success = false;
         try
         {
            // Returns only whether the scan hook succeeded. The scanned list itself arrives
            // through v_UpdateAccessPoints and the ScanAccessPoints event.
            Success = v_ScanAccessPoint();
         }
         catch (Exception e)
         {
            string sMessage = string.Format("ScanAccessPoint() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      /// <summary>
      /// This hook and the other operation hooks through v_ScanAccessPoint return false here, so
      /// each public wrapper reports failure unless a derived class overrides the matching hook.
      /// </summary>
      protected virtual bool v_ConnectTemporaryProfile(TemporaryWirelessProfileInfo _TemporaryProfile, bool _ConnectAutomatically)
      {
         return false;
      }

      protected virtual bool v_ConnectProfile(string _ProfileName, WirelessConnectionType ConnectionType)
      {
         return false;
      }

      protected virtual bool v_Disconnect()
      {
         return false;
      }

      protected virtual bool v_GetProfile(ref TemporaryWirelessProfileInfo _TemporaryProfile)
      {
         return false;
      }

      protected virtual bool v_AddProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref WlanReasonCode _WlanReasonCode, ref string _sWlanReasonCode)
      {
         return false;
      }

      protected virtual bool v_DeleteProfile(string _ProfileName)
      {
         return false;
      }

      protected virtual bool v_PositionProfile(string _ProfileName, ulong _Position)
      {
         return false;
      }

      protected virtual bool v_ScanAccessPoint()
      {
         return false;
      }

      /// <summary>
      /// The default succeeds with an empty key. Without an override, Connect to a secured access
      /// point goes on with an empty SecurityKey.
      /// </summary>
      protected virtual bool v_GetSecurityKey(out string _SecurityKey)
      {
         _SecurityKey = "";
         return true;
      }

      /// <summary>
      /// The default succeeds with an empty SSID. Without an override, a hidden access point gets a
      /// temporary profile whose name and SSID are both empty.
      /// </summary>
      protected virtual bool v_GetSSID(out string _SSID)
      {
         _SSID = "";
         return true;
      }

      /// <summary>
      /// Only a change of SSID replaces the stored object and raises ConnectionChanged. With the
      /// same SSID, only the channel is taken from the argument, and the method returns false even
      /// if the channel changed. For example, a stored SSID "A" on channel 6 and an incoming "A" on
      /// channel 11 gives a channel change event and false. The incoming object's other fields are
      /// ignored in that case.
      /// </summary>
      protected virtual bool v_UpdateConnectedAccessPoint(WirelessAccessPointInfo _AccessPoint)
      {
         string sMessage = "";
         bool Success = false;
         try
         {
            if (_AccessPoint.SSID.Equals(m_ConnectedAccessPoint.SSID) == false)
            {
               lock (m_ConnectedAccessPointLock)
               {
                  m_ConnectedAccessPoint = _AccessPoint;
                  // All seven connected access point diagnostics are refreshed together while the
                  // lock is held, so they describe one object.
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_IS_CONNECTED, m_ConnectedAccessPoint.IsConnected.ToString());
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_SSID, m_ConnectedAccessPoint.SSID);
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_CHANNEL, m_ConnectedAccessPoint.Channel);
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_SIGNAL_QUALITY, m_ConnectedAccessPoint.SignalQuality);
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_AUTHENICATION, m_ConnectedAccessPoint.Authentication.ToString());
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_ENCRYPTION, m_ConnectedAccessPoint.Encryption.ToString());
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_RSSI, m_ConnectedAccessPoint.RSSI);
                  sMessage = string.Format("v_UpdateConnectedAccessPoint() Connected = {0}\rSSID = {1}\rChannel = {2}\rSignal Quality = {3}\rAuthenication = {4}\rEncryption = {5}",
                     m_ConnectedAccessPoint.IsConnected.ToString(), m_ConnectedAccessPoint.SSID, m_ConnectedAccessPoint.Channel,
                     m_ConnectedAccessPoint.SignalQuality, m_ConnectedAccessPoint.Authentication, m_ConnectedAccessPoint.Encryption);
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
                  Success = true;
               }
               // Started after the lock is released. The args read m_ConnectedAccessPoint at that
               // point, together with the base class m_Id and m_Name.
               new Thread(new ParameterizedThreadStart(e_ConnectionChanged)).Start(new EventArgsConnectionChanged(m_Id, m_Name, m_ConnectedAccessPoint));
            }
            else
            {
               v_UpdateChannel(_AccessPoint.Channel);
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("v_UpdateConnectedAccessPoint() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage, true);
         }
         return Success;
      }

      /// <summary>
      /// Changes the stored object in place only when it is connected and the channel differs.
      /// Connected on 6 with 6 passed gives false and no event; with 11 passed, the channel becomes
      /// 11 and the event carries 11. A disconnected access point is never updated.
      /// </summary>
      protected virtual bool v_UpdateChannel(uint _Channel)
      {
         string sMessage = "";
         bool Success = false;
         try
         {
            lock(m_ConnectedAccessPointLock)
            {
               if (m_ConnectedAccessPoint.IsConnected && m_ConnectedAccessPoint.Channel != _Channel)
               {
                  m_ConnectedAccessPoint.Channel = _Channel;
                  // The event thread is started while the lock is held, but it only receives the
                  // channel value, not the object.
                  new Thread(new ParameterizedThreadStart(e_AccessPointChannelChange)).Start(new EventArgsAccessPointChannelChange(m_Id, m_Name, m_ConnectedAccessPoint.Channel));
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_CHANNEL, m_ConnectedAccessPoint.Channel);
                  sMessage = string.Format("v_UpdateChannel() Channel = {0}", m_ConnectedAccessPoint.Channel);
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
                  Success = true;
               }
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("v_UpdateChannel() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage, true);
         }
         return Success;
      }

      /// <summary>
      /// Follows the same rule as v_UpdateChannel: the quality is updated and an event raised only
      /// when connected and the value differs. The event args carry the quality cast to int.
      /// </summary>
      protected virtual bool v_UpdateSignalQuality(uint _SignalQuality)
      {
         string sMessage = "";
         bool Success = false;
         try
         {
            lock (m_ConnectedAccessPointLock)
            {
               if (m_ConnectedAccessPoint.IsConnected && m_ConnectedAccessPoint.SignalQuality != _SignalQuality)
               {
                  m_ConnectedAccessPoint.SignalQuality = _SignalQuality;
                  new Thread(new ParameterizedThreadStart(e_AccessPointSignalQualityChange)).Start(new EventArgsAccessPointSignalQualityChange(m_Id, m_Name, (int)m_ConnectedAccessPoint.SignalQuality));
                  m_DiagSetProperty((int)enumWirelessDiagProps.DP_SIGNAL_QUALITY, m_ConnectedAccessPoint.SignalQuality);
                  sMessage = string.Format("v_UpdateSignalQuality() SignalQuality = {0}", m_ConnectedAccessPoint.SignalQuality);
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
                  Success = true;
               }
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("v_UpdateSignalQuality() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage, true);
         }
         return Success;
      }

      /// <summary>
      /// Always clears the dictionary and raises ScanAccessPoints, even when the list matches the
      /// last scan. An empty list leaves the dictionary empty and still returns true. Count() and
      /// the foreach each enumerate _AccessPoints, so a lazy sequence is evaluated twice.
      /// </summary>
      protected virtual bool v_UpdateAccessPoints(IEnumerable<WirelessAccessPointInfo> _AccessPoints)
      {
         string sMessage = "";
         bool Success = false;
         try
         {
            lock (m_WirelessAccessPoints)
            {
               m_WirelessAccessPoints.Clear();
               sMessage = string.Format("v_UpdateAccessPoints() Access Point count = {0}\r", _AccessPoints.Count());
               foreach (WirelessAccessPointInfo AccessPoint in _AccessPoints)
               {
                  sMessage += string.Format("SSID = {0}, Mac = {1}, Authentication = {2}, Encryption = {3}, Security = {4}\r",
                     AccessPoint.SSID, AccessPoint.MacAddress.ToString(), AccessPoint.Authentication.ToString(), AccessPoint.Encryption.ToString(), AccessPoint.Security);
                  // Add throws on a MAC already present, so a list with a duplicate MAC ends in
                  // the catch. The method then returns false, the dictionary keeps only the
                  // entries before the duplicate, and no event is raised.
                  m_WirelessAccessPoints.Add(AccessPoint.MacAddress, AccessPoint);
               }
               m_DiagSendMsg(enumDiagMsgType.Info, sMessage);
            }
            // The handler gets a copy of the Values, so a later scan that clears and refills the
            // dictionary does not change it.
            new Thread(new ParameterizedThreadStart(e_ScanAccessPoints)).Start(new EventArgsScanAccessPoints(m_Id, m_Name, m_WirelessAccessPoints.Values.ToList()));
            Success = true;
         }
         catch (Exception e)
         {
            sMessage = string.Format("v_UpdateAccessPoints() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage, true);
         }
         return Success;
      }

      /// <summary>
      /// Replaces the list only when the new one differs element by element, in order, using
      /// WirelessProfileInfo's default equality. An identical list returns false with no log and no
      /// event, while the same profiles in a new order count as a change. A null argument makes
      /// SequenceEqual throw, which the catch turns into false.
      /// </summary>
      protected virtual bool v_UpdateProfiles(List<WirelessProfileInfo> _Profiles)
      {
         string sMessage = "";
         bool Success = false;
         try
         {
            lock (m_Profiles)
            {
               // Clearing and refilling in place, rather than assigning a new list, keeps
               // m_Profiles the same object that Profiles and this method lock on.
               if (m_Profiles.SequenceEqual(_Profiles) == false)
               {
                  m_Profiles.Clear();
                  sMessage = string.Format("v_UpdateProfiles() Access Point count = {0}\r", _Profiles.Count());
                  foreach (WirelessProfileInfo Profile in _Profiles)
                  {
                     sMessage += string.Format("Profile Name = {0}, SSID = {1}, Connection Type = {2}, Connection Mode = {3}, Authentication = {4}, Encryption = {5}, Security = {6}\r",
                        Profile.ProfileName, Profile.SSID, Profile.ConnectionType.ToString(), Profile.ConnectionMode.ToString(), Profile.Authentication.ToString(), Profile.Encryption.ToString(), Profile.Security);
                     m_Profiles.Add(Profile);
                  }
                  m_DiagSendMsg(enumDiagMsgType.Info, sMessage);

                  // The event gets a copy of m_Profiles, so the next update does not change it.
                  new Thread(new ParameterizedThreadStart(e_ProfileChange)).Start(new EventArgsProfilesChanged(m_Id, m_Name, m_Profiles.ToList()));
                  Success = true;
               }
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("v_UpdateProfiles() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage, true);
         }
         return Success;
      }

      /// <summary>
      /// Starts from true with an empty key. An access point without security enabled therefore
      /// succeeds with an empty key, and only a secured one depends on v_GetSecurityKey.
      /// </summary>
      private bool m_GetSecurityKey(WirelessAccessPointInfo _WirelessAccessPointInfo, out string _SecurityKey)
      {
         string sMessage = "";
         bool Success = true;
         _SecurityKey = "";
         try
         {
            if (_WirelessAccessPointInfo.SecurityEnabled)
            {
               Success = v_GetSecurityKey(out _SecurityKey);
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("m_GetSecurityKey() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      /// <summary>
      /// Starts from true with an empty SSID. A visible access point yields its scanned SSID; only
      /// a hidden one depends on v_GetSSID.
      /// </summary>
      private bool m_GetSSID(WirelessAccessPointInfo _WirelessAccessPointInfo, out string _SSID)
      {
         string sMessage = "";
         bool Success = true;
         _SSID = "";
         try
         {
            if (_WirelessAccessPointInfo.IsHidden)
            {
               Success = v_GetSSID(out _SSID);
            }
            else
            {
               _SSID = _WirelessAccessPointInfo.SSID;
            }
         }
         catch (Exception e)
         {
            sMessage = string.Format("m_GetSSID() Exception = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, sMessage);
         }
         return Success;
      }

      /// <summary>
      /// Does nothing without a diagnostic object. The base properties are added first, and the
      /// wireless ones only when the adapter type is Wireless. They are added in the same order as
      /// the ids in enumWirelessDiagProps, from DP_IS_CONNECTED to DP_RSSI, with values read from
      /// the current connected access point and flags.
      /// </summary>
      protected override void m_DiagCreateProperties()
      {
         int iPropId = 0;
         // Ensure object is not null.
         if (m_DiagObject != null)
         {
            // Call base.
            base.m_DiagCreateProperties();
            // Wireless Network Adapter properties.            
            if (m_Type == NetworkAdapterType.Wireless)
            {
               m_DiagObject.AddObjectProperty(ref iPropId, "Is Connected", m_ConnectedAccessPoint.IsConnected.ToString());
               m_DiagObject.AddObjectProperty(ref iPropId, "Is Connecting", m_IsConnecting.ToString());
               m_DiagObject.AddObjectProperty(ref iPropId, "Is Disconnecting", m_IsDisconnecting.ToString());
               m_DiagObject.AddObjectProperty(ref iPropId, "SSID", m_ConnectedAccessPoint.SSID);
               m_DiagObject.AddObjectProperty(ref iPropId, "Channel", m_ConnectedAccessPoint.Channel);
               m_DiagObject.AddObjectProperty(ref iPropId, "Signal Quality", m_ConnectedAccessPoint.SignalQuality);
               m_DiagObject.AddObjectProperty(ref iPropId, "Authenication", m_ConnectedAccessPoint.Authentication.ToString());
               m_DiagObject.AddObjectProperty(ref iPropId, "Encryption", m_ConnectedAccessPoint.Encryption.ToString());
               m_DiagObject.AddObjectProperty(ref iPropId, "RSSI", m_ConnectedAccessPoint.RSSI);
            }
         }
      }
   }
}
