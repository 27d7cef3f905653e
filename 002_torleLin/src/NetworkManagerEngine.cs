/*
 * Tracks the network adapters of a remote engine as NetworkAdapterEngine objects. It builds them
 * from adapter descriptions that come from discover responses or from an engine command, and
 * reports additions, removals, discovery state and connection-attempt requests to its owner
 * through events. Descriptions go into a pending map, and a worker thread turns them into new
 * engines or updates existing ones. A second worker runs a small Started/Complete state machine
 * for discovery. Any change on a local adapter drops every non-WAN engine and, unless a discovery
 * is already running, asks for a new one after a delay. Dispose stops both workers before
 * disposing the engines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using _calnoTo.Diagnostics;
using _calnoTo.DiscoveryMessages;
using _calnoTo.Engine;
using _calnoTo.NetworkAdapters;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using NetworkAdapterApi;

namespace _torleLin
{
  internal class NetworkManagerEngine
  {
    /// <summary>
    /// Live adapter engines keyed by adapter id. The map is also the lock for its own reads and
    /// writes. Monitor locks are reentrant, so code that already holds it, such as the local-change
    /// handlers, can call i_NetworkAdapterGet, which locks it again.
    /// </summary>
    private Dictionary<Guid, NetworkAdapterEngine> m_NetWorkAdapters;
    /// <summary>
    /// Pending adapter descriptions waiting for the t_AdapterInfo worker; every complete pass of
    /// m_AdapterInfoUpdate drains and clears it. When both maps are locked, this one is taken first
    /// and m_NetWorkAdapters second, so new code needing both should keep that order.
    /// </summary>
    private Dictionary<Guid, NetworkAdapterInfo> m_NetworkAdaptersInfo;
    private Thread m_DiscoverStatusThread;
    /// <summary>
    /// Wait handles for t_DiscoverStatus, indexed by enumDiscoverStatusEvents, so the slot index is
    /// also the value WaitAny returns.
    /// </summary>
    private AutoResetEvent[] m_DiscoverStatusWO;
    private NetworkManagerLocal m_NetworkManagerLocal;
    /// <summary>
    /// Fires once per arming: the Elapsed handler disables it again. Several arm requests within
    /// the 1 s interval therefore produce a single OnAttemptConnectionHandler event.
    /// </summary>
    private System.Timers.Timer m_AttemptConnectionTimer;
    private bool m_bWanEngine;
    /// <summary>
    /// Set by Shutdown; it suppresses the attempt-connection and discover-status events, but not
    /// the added and removed events.
    /// </summary>
    private bool m_Shutdown;
    private Thread m_AdapterInfoThread;
    /// <summary>
    /// Wait handles for t_AdapterInfo, indexed by enumNetworkAdapterEvents.
    /// </summary>
    private AutoResetEvent[] m_AdapterInfoWO;
    private bool m_DiagnosticsEnabled;
    /// <summary>
    /// Id of this object's diagnostic entry, filled in by DiagObjectCreate and passed as the parent
    /// id to the diagnostics of each adapter engine created later.
    /// </summary>
    private double m_DiagId;
    private System.Timers.Timer m_DiagTimer;
    private BraviVik.DiagCollectionFactory m_DiagFactory;
    private BraviVik.VelviVoDiagObject m_DiagObject;
    /// <summary>
    /// Heartbeat value that m_OnDiagTimerElapsed publishes and increments once a second.
    /// </summary>
    private int m_DiagCtr;

    internal event NetworkAdapterAddedEventHandler OnNetworkAdapterAddedHandler;
    internal event NetworkAdapterRemovedEventHandler OnNetworkAdapterRemovedHandler;
    internal event EventHandler OnAttemptConnectionHandler;
    internal event NetworkAdapterDiscoverStatusEventHandler OnNetworkAdapterDiscoverStatusHandler;

    /// <summary>
    /// Written only by t_DiscoverStatus; the local-change handlers read it to decide whether a new
    /// discovery must be started.
    /// </summary>
    private NetworkAdapterDiscoverStatus m_DiscoverStatus = NetworkAdapterDiscoverStatus.Complete;
    /// <summary>
    /// Only discover responses whose Id equals this value are taken by
    /// m_OnDiscoverResponseMsgHandler.
    /// </summary>
    private Guid m_EngineId = Guid.Empty;
    /// <summary>
    /// Target used by m_SendEngineCommand, and handed to every adapter engine when it is created or
    /// when i_SetConnectivityParameters runs.
    /// </summary>
    private ConnectivityParameters m_ConnectivityParameters = new ConnectivityParameters();

    /// <summary>
    /// The order of these steps matters. The discovery worker and both maps must exist before the
    /// adapter-info worker starts, because that worker reads both maps. m_InitLocalNetwork must run
    /// before the last step, because it sets m_NetworkManagerLocal. A failure is only logged, which
    /// leaves a partly built object.
    /// </summary>
    public NetworkManagerEngine()
    {
      try
      {
        // A System.Timers.Timer starts disabled, so nothing fires until an access change or an
        // adapter removal arms it.
        m_AttemptConnectionTimer = new System.Timers.Timer(1000.0);
        m_AttemptConnectionTimer.Elapsed += m_OnAttemptConnectionTimerElapsed;
        m_DiscoverStatusCreate();
        m_NetWorkAdapters = new Dictionary<Guid, NetworkAdapterEngine>();
        m_NetworkAdaptersInfo = new Dictionary<Guid, NetworkAdapterInfo>();
        m_AdpaterInfoCreate();
        m_InitLocalNetwork();
        m_NetworkManagerLocal.OnDiscoverResponseMsgHandler += m_OnDiscoverResponseMsgHandler;
      }
      catch (Exception ex)
      {
        string Msg = string.Format("NetworkManager::NetworkManagerLocal() catch (Exception e)\n{0}", ex.ToString());
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// COM class-factory lookup from ole32; m_DiagCreateSvcs uses it to reach the diagnostics
    /// collection.
    /// </summary>
    [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", CallingConvention = CallingConvention.StdCall)]
    public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

    /// <summary>
    /// Marks the engine as shutting down and shuts down each adapter engine. The worker threads and
    /// the map stay in place until Dispose.
    /// </summary>
    public virtual void Shutdown()
    {
      try
      {
        m_Shutdown = true;
        if (m_NetWorkAdapters != null)
        {
          foreach (NetworkAdapterEngine Adapter in m_NetWorkAdapters.Values)
            Adapter.Shutdown();
        }
      }
      catch (Exception ex)
      {
        string Msg = string.Format("Shutdown() catch (Exception e)\n{0}", ex.ToString());
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Stops the discovery worker and the adapter-info worker before disposing the adapters, so no
    /// new engine can be added while the map is walked. The LEAVE message is sent after
    /// m_DiagRelease has cleared m_DiagObject, so it reaches only Trace.
    /// </summary>
    public virtual void Dispose()
    {
      try
      {
        m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() ENTER", true);
        m_DiscoverStatusRelease();
        m_AdpaterInfoRelease();
        if (m_NetWorkAdapters != null)
        {
          foreach (NetworkAdapterEngine Adapter in m_NetWorkAdapters.Values)
            Adapter.Dispose();
        }
        m_DiagRelease();
        m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() LEAVE", true);
      }
      catch (Exception ex)
      {
        string Msg = string.Format("Dispose() catch (Exception e)\n{0}", ex.ToString());
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Publishes the counter, then increments it; the first value shown is 0, then 1, 2, and so on
    /// once a second.
    /// </summary>
    private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
    {
      if (m_DiagObject != null)
        m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
    }

    /// <summary>
    /// Called for each discover response that the local manager receives. A response that matches
    /// EngineId and is queued successfully signals Complete, which ends a running discovery;
    /// t_DiscoverStatus ignores that signal when no discovery is Started.
    /// </summary>
    private void m_OnDiscoverResponseMsgHandler(object Sender, EventArgsDiscoverResponseMsg _Event)
    {
      bool bDiscover = false;
      try
      {
        if (_Event.DiscoverResponseMsg.Id == m_EngineId)
        {
          bDiscover = i_ParseDiscoverResponseMsg(_Event.DiscoverResponseMsg, true);
          if (bDiscover)
            m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Complete].Set();
        }
      }
      catch (Exception ex)
      {
        string Msg = string.Format("m_OnDiscoverResponseMsgHandler() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Runs the connection attempt on its own thread so the timer callback returns at once. Because
    /// AutoReset keeps its default, disabling the timer here is what limits each arming to a single
    /// firing.
    /// </summary>
    private void m_OnAttemptConnectionTimerElapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        m_DiagSendMsg(enumDiagMsgType.Info, "m_OnAttemptConnectionTimerElapsed() called", false);
        new Thread(e_AttemptConnection).Start();
        m_AttemptConnectionTimer.Enabled = false;
      }
      catch (Exception ex)
      {
        string Msg = string.Format("m_OnAttemptConnectionTimerElapsed() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Any operational-status change on any local adapter removes every engine adapter that is not
    /// a WAN engine. A discovery follows only if none is Started. For example, with status
    /// Complete, bDiscover is true: Start is signalled and a discover request goes out about 4 s
    /// later.
    /// </summary>
    private void m_OnLocalNetworkAdapter_OperationalStatusChangeHandler(object Sender, EventArgsOperationalStatusChange _Event)
    {
      string Msg;
      List<Guid> RemoveAdapters = new List<Guid>();
      bool bDiscover = false;
      try
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_OperationalStatusChangeHandler() OperationalStatus = {0}, Adapter = '{1}'", _Event.Status, _Event.Name);
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adapter in m_NetWorkAdapters.Values)
          {
            if (Adapter.WanEngine == false)
              RemoveAdapters.Add(Adapter.Id);
          }
          if (RemoveAdapters.Count() > 0)
          {
            // While a discovery is already Started, the adapters are still removed, but no second
            // discovery is requested.
            bDiscover = m_DiscoverStatus == NetworkAdapterDiscoverStatus.Started ? false : true;
            m_RemoveNetworkAdapters(RemoveAdapters, bDiscover);
          }

        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_OperationalStatusChangeHandler() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Same removal and rediscovery as the operational-status handler, triggered by an IP settings
    /// change on a local adapter.
    /// </summary>
    private void m_OnLocalNetworkAdapter_IPSettingsChangedHandler(object Sender, EventArgsNetworkAdapter _Event)
    {
      string Msg;
      List<Guid> RemoveAdapters = new List<Guid>();
      bool bDiscover = false;
      try
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_IPSettingsChangedHandler() Adapter = {0}", _Event.Name);
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adapter in m_NetWorkAdapters.Values)
          {
            if (Adapter.WanEngine == false)
              RemoveAdapters.Add(Adapter.Id);
          }
          if (RemoveAdapters.Count() > 0)
          {
            bDiscover = m_DiscoverStatus == NetworkAdapterDiscoverStatus.Started ? false : true;
            m_RemoveNetworkAdapters(RemoveAdapters, bDiscover);
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_IPSettingsChangedHandler() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Same removal and rediscovery again, triggered by a connection change on a local adapter.
    /// </summary>
    private void m_OnLocalNetworkAdapter_ConnectionChangedHandler(object Sender, EventArgsConnectionChanged _Event)
    {
      string Msg;
      List<Guid> RemoveAdapters = new List<Guid>();
      bool bDiscover = false;
      try
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_ConnectionChangedHandler() Adapter = {0}", _Event.Name);
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adapter in m_NetWorkAdapters.Values)
          {
            if (Adapter.WanEngine == false)
              RemoveAdapters.Add(Adapter.Id);
          }
          if (RemoveAdapters.Count() > 0)
          {
            bDiscover = m_DiscoverStatus == NetworkAdapterDiscoverStatus.Started ? false : true;
            m_RemoveNetworkAdapters(RemoveAdapters, bDiscover);
          }
        }

      }
      catch (Exception ex)
      {
        Msg = string.Format("m_OnLocalNetworkAdapter_ConnectionChangedHandler() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Only arms the attempt-connection timer, so the owner learns of the change through
    /// OnAttemptConnectionHandler about a second later.
    /// </summary>
    private void m_OnEngineNetworkAdapter_AccessStatusChangeHandler(object Sender, EventArgsNetworkAdapterAccessStatus _Event)
    {
      string Msg;
      Msg = string.Format("m_OnEngineNetworkAdapter_AccessStatusChangeHandler() AccessStatus = {0}, Adapter = {1}", _Event.AccessStatus, _Event.Name);
      m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
      m_AttemptConnectionTimer.Enabled = true;
    }

    /// <summary>
    /// Lets an adapter engine ask for its own removal or for the removal of all adapters. The
    /// event's SendDiscover flag decides whether a discovery follows. Every removal here also arms
    /// the attempt-connection timer.
    /// </summary>
    private void m_OnEngineNetworkAdapter_RemoveNetworkAdapterHandler(object Sender, EventArgsRemoveNetworkAdapter _Event)
    {
      string Msg;
      List<Guid> RemoveAdapters = new List<Guid>();
      try
      {
        if (_Event.AllAdapters)
        {
          foreach (NetworkAdapter Adpt in m_NetWorkAdapters.Values)
            RemoveAdapters.Add(Adpt.Id);
        }
        else RemoveAdapters.Add(_Event.Id);
        m_RemoveNetworkAdapters(RemoveAdapters, _Event.SendDiscover);
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_OnEngineNetworkAdapter_RemoveNetworkAdapterHandler() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Thread entry that raises OnNetworkAdapterAddedHandler; _Param must be an
    /// EventArgsNetworkAdapterAdded, or the cast throws and the throw is only logged. It still
    /// fires after Shutdown.
    /// </summary>
    private void e_NetworkAdapterAdded(object _Param)
    {
      string Msg;
      try
      {
        if (OnNetworkAdapterAddedHandler != null)
          OnNetworkAdapterAddedHandler(this, (EventArgsNetworkAdapterAdded)_Param);
      }
      catch (Exception ex)
      {
        Msg = string.Format("e_NetworkAdapterAdded() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Thread entry for the removed event; _Param must be an EventArgsNetworkAdapter. Like the
    /// added event, it is not suppressed by Shutdown.
    /// </summary>
    private void e_NetworkAdapterRemoved(object _Param)
    {
      string Msg;
      try
      {
        if (OnNetworkAdapterRemovedHandler != null)
          OnNetworkAdapterRemovedHandler(this, (EventArgsNetworkAdapter)_Param);
      }
      catch (Exception ex)
      {
        Msg = string.Format("e_NetworkAdapterRemoved() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Thread entry started by the attempt-connection timer; it does nothing once Shutdown has set
    /// m_Shutdown.
    /// </summary>
    private void e_AttemptConnection()
    {
      string Msg;
      try
      {
        if (OnAttemptConnectionHandler != null && m_Shutdown == false)
          OnAttemptConnectionHandler(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        Msg = string.Format("e_AttemptConnection() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Thread entry started by t_DiscoverStatus on each state change. Each change gets its own
    /// thread, so two quick changes can reach subscribers in either order.
    /// </summary>
    private void e_NetworkAdapterDiscoverStatus(object _Param)
    {
      string Msg;
      try
      {
        EventArgsNetworkAdapterDiscoverStatus ea = (EventArgsNetworkAdapterDiscoverStatus)_Param;

        Msg = string.Format("e_NetworkAdapterDiscoverStatus() Status = {0}", ea.DiscoverStatus.ToString());
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
        if (OnNetworkAdapterDiscoverStatusHandler != null && m_Shutdown == false)
          OnNetworkAdapterDiscoverStatusHandler(this, ea);
      }
      catch (Exception ex)
      {
        Msg = string.Format("e_NetworkAdapterDiscoverStatus() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// The value reaches only adapter engines created after it is set, in m_AdapterInfoUpdate;
    /// engines that already exist keep their own setting.
    /// </summary>
    internal bool WanEngine
    {
      get { return m_bWanEngine; }
      set
      {
        m_bWanEngine = value;
        m_DiagSetProperty((int)enumDiagProps.DP_WAN_ENGINE, m_bWanEngine.ToString());
      }
    }

    internal Guid EngineId
    {
      get { return m_EngineId; }
      set { m_EngineId = value; }
    }

    /// <summary>
    /// Repeating the current setting does nothing. Enabling creates the diagnostic object;
    /// disabling only clears the flag, because m_DiagCreateSvcs does nothing when the flag is off.
    /// An existing object is released only in Dispose. Adapters already present are not told.
    /// </summary>
    internal void i_Diagnostics(bool _Enable, double _ParentId)
    {
      if (m_DiagnosticsEnabled == _Enable) return;
      m_DiagnosticsEnabled = _Enable;
      if (m_DiagCreateSvcs("Network Manager Engine", _ParentId) == enumRetCodes.Success)
        m_DiagSendMsg(enumDiagMsgType.Info, "Diagnostics() called", false);
    }

    /// <summary>
    /// Turns one discover response into a NetworkAdapterInfo and queues it through
    /// i_AdapterInfoAdd. It returns true only if it was queued. Any exception yields false.
    /// </summary>
    internal bool i_ParseDiscoverResponseMsg(DiscoverResponseMsg _DiscoverResponseMsg, bool _Delay)
    {
      bool bDiscover = false;
      string Msg;
      // Responses older than 1.1.0 carry no adapter fields. For example, 1.0.5 is below 1.1.0 and
      // takes the short path, while 1.1.0 or 2.0.0 takes the full path.
      Version VerNoPortParameters = new Version(1, 1, 0);
      // A negative version component makes the version 0.0, which also compares below 1.1.0 and
      // therefore uses the short path.
      Version VerResponse = (_DiscoverResponseMsg.VerMajor < 0 || _DiscoverResponseMsg.VerMinor < 0 || _DiscoverResponseMsg.VerRevision < 0)
        ? new Version(0, 0)
        : new Version(_DiscoverResponseMsg.VerMajor, _DiscoverResponseMsg.VerMinor, _DiscoverResponseMsg.VerRevision);

      try
      {
        NetworkAdapterInfo _NetworkAdapterInfo = new NetworkAdapterInfo();

        // On the short path the adapter is assumed to be Wired, its id is the message Id rather
        // than an adapter id, and Name stays unset, so the log line below shows whatever default
        // NetworkAdapterInfo has.
        if (VerResponse < VerNoPortParameters)
        {
          _NetworkAdapterInfo.Type = NetworkAdapterType.Wired;
          _NetworkAdapterInfo.Id = _DiscoverResponseMsg.Id;
          _NetworkAdapterInfo.IPAddress = _DiscoverResponseMsg.NetTcpIPAddress;
          _NetworkAdapterInfo.OperationalStatus = System.Net.NetworkInformation.OperationalStatus.Up;
          _NetworkAdapterInfo.ChangeIPSettings = false;
        }
        else
        {
          _NetworkAdapterInfo.Type = (NetworkAdapterType)_DiscoverResponseMsg.AdapterType;
          _NetworkAdapterInfo.Id = _DiscoverResponseMsg.AdapterId;
          _NetworkAdapterInfo.Name = _DiscoverResponseMsg.AdapterName;
          _NetworkAdapterInfo.Description = _DiscoverResponseMsg.AdapterDescription;
          _NetworkAdapterInfo.IPAddress = _DiscoverResponseMsg.NetTcpIPAddress;
          _NetworkAdapterInfo.MacAddress = _DiscoverResponseMsg.AdapterMacAddress;
          _NetworkAdapterInfo.SubnetMask = _DiscoverResponseMsg.AdapterSubnetMask;
          _NetworkAdapterInfo.Gateways = _DiscoverResponseMsg.AdapterGateways;
          _NetworkAdapterInfo.DhcpEnable = _DiscoverResponseMsg.AdapterDhcpEnable;
          _NetworkAdapterInfo.OperationalStatus = System.Net.NetworkInformation.OperationalStatus.Up;
          _NetworkAdapterInfo.DnsServers = _DiscoverResponseMsg.AdapterDnsServers;
          _NetworkAdapterInfo.DnsDhcpEnable = _DiscoverResponseMsg.AdapterDnsDhcpEnable;
          _NetworkAdapterInfo.WinServers = _DiscoverResponseMsg.AdapterWinServers;
          _NetworkAdapterInfo.WinDhcpEnable = _DiscoverResponseMsg.AdapterWinDhcpEnable;
        }

        Msg = string.Format("i_ParseDiscoverResponseMsg() AdapterName = {0}({1})\rIP Address = {2}",
          _NetworkAdapterInfo.Name, _NetworkAdapterInfo.Id.ToString(), _NetworkAdapterInfo.IPAddress.ToString());
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

        bDiscover = i_AdapterInfoAdd(_NetworkAdapterInfo, _Delay);
      }
      catch (Exception) { }
      return bDiscover;
    }

    /// <summary>
    /// Fetches the engine's adapter list with a NetworkAdaptersGet command and queues each entry
    /// with the delayed signal, so t_AdapterInfo handles the whole batch in one pass. When the
    /// command fails, nothing is queued and only the command failure is logged.
    /// </summary>
    internal void i_NetworkAdaptersInit()
    {
      string Msg;
      int RetCode = (int)enumRetCodes.Failure;
      byte[] _ReturnData = null;
      CMND_ENGINE_REPLY_NetworkAdaptersGet Reply = null;
      int j = 0;

      try
      {
        _ReturnData = m_SendEngineCommand((int)enumEngineCommands.NetworkAdaptersGet, null, ref RetCode);
        if (RetCode == (int)enumRetCodes.Success)
        {
          Reply = new CMND_ENGINE_REPLY_NetworkAdaptersGet(_ReturnData);

          Msg = string.Format("i_NetworkAdaptersInit() returned {0} NetworkAdapter(s)", Reply.Count);
          m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

          for (j = 0; j < Reply.Count; j++)
          {
            NetworkAdapterInfo NetworkAdapter = Reply.GetNetworkAdapterInfo(j);
            i_AdapterInfoAdd(NetworkAdapter, true);
          }
        }
      }
      catch (Exception e)
      {
        Msg = string.Format("i_NetworkAdaptersInit() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Returns a snapshot array taken under the lock, so callers can walk it while the map changes.
    /// It returns null only if the copy throws.
    /// </summary>
    internal NetworkAdapterApi.NetworkAdapter[] i_NetworkAdaptersGet()
    {
      string Msg;
      NetworkAdapterApi.NetworkAdapter[] Adpts = null;

      try
      {
        lock (m_NetWorkAdapters)
        {
          Adpts = m_NetWorkAdapters.Values.ToArray();
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("NetworkAdaptersGet() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }

      return Adpts;
    }

    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    internal NetworkAdapterApi.NetworkAdapter i_NetworkAdapterGet(Guid _NetworkAdapterId)
    {
      string Msg;
      NetworkAdapterApi.NetworkAdapter Adpt = null;
      try
      {
        lock (m_NetWorkAdapters)
        {
          if (m_NetWorkAdapters.Keys.Contains(_NetworkAdapterId))
            Adpt = m_NetWorkAdapters[_NetworkAdapterId];
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("NetworkAdapterGet() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }

      return Adpt;
    }

    /// <summary>
    /// Picks the adapter to report, in this order: an Accessible wired adapter, an Accessible
    /// wireless adapter, a NotAccessible wired adapter, then a NotAccessible wireless one. With no
    /// engine adapters at all, the result is NotAccessible with a null adapter. Otherwise the
    /// adapters exist but in some other state, and the local adapters are checked. On an exception
    /// the ref parameter is left unchanged and Unknown is returned.
    /// </summary>
    internal enumWcfAccessStatus i_GetAccessStatus(ref NetworkAdapterEngine _NetworkAdapterEngine)
    {
      string Msg;
      NetworkAdapterEngine NetworkAdapterWired = null;
      enumWcfAccessStatus WiredAccessStatus = enumWcfAccessStatus.Unknown;
      NetworkAdapterEngine NetworkAdapterWireless = null;
      enumWcfAccessStatus WirelessAccessStatus = enumWcfAccessStatus.Unknown;

      try
      {
        lock (m_NetWorkAdapters)
        {
          // The first adapter of a type in dictionary order is used; any further ones of the same
          // type are not looked at.
          NetworkAdapterWired = m_EngineNetworkAdapterByType(NetworkAdapterType.Wired);
          if (NetworkAdapterWired != null)
          {
            WiredAccessStatus = NetworkAdapterWired.AccessStatus;
            if (WiredAccessStatus == enumWcfAccessStatus.Accessible)
            {
              _NetworkAdapterEngine = NetworkAdapterWired;
              return WiredAccessStatus;
            }
          }

          NetworkAdapterWireless = m_EngineNetworkAdapterByType(NetworkAdapterType.Wireless);
          if (NetworkAdapterWireless != null)
          {
            WirelessAccessStatus = NetworkAdapterWireless.AccessStatus;
            if (WirelessAccessStatus == enumWcfAccessStatus.Accessible)
            {
              _NetworkAdapterEngine = NetworkAdapterWireless;
              return WirelessAccessStatus;
            }
          }

          if ((NetworkAdapterWired != null) && (WiredAccessStatus == enumWcfAccessStatus.NotAccessible))
          {
            _NetworkAdapterEngine = NetworkAdapterWired;
            return WiredAccessStatus;
          }

          if ((NetworkAdapterWireless != null) && (WirelessAccessStatus == enumWcfAccessStatus.NotAccessible))
          {
            _NetworkAdapterEngine = NetworkAdapterWireless;
            return WirelessAccessStatus;
          }

          if ((NetworkAdapterWired == null) && (NetworkAdapterWireless == null))
          {
            _NetworkAdapterEngine = null;
            return enumWcfAccessStatus.NotAccessible;
          }

          // Reached only when engine adapters exist but neither is Accessible or NotAccessible. A
          // local wired or wireless adapter that is Up yields NotLocallyAccessible, because the
          // local side has a link even though the remote state is unsettled.
          _NetworkAdapterEngine = null;
          NetworkAdapterApi.NetworkAdapterLocal LocalAdapter = m_LocalNetworkAdapterByType(NetworkAdapterType.Wired);
          if (LocalAdapter != null)
          {
            if (LocalAdapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
              return enumWcfAccessStatus.NotLocallyAccessible;
          }


          NetworkAdapterApi.NetworkAdapterLocal LocalAdapterWireless = m_LocalNetworkAdapterByType(NetworkAdapterType.Wireless);
          if (LocalAdapterWireless != null)
          {
            if (LocalAdapterWireless.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
              return enumWcfAccessStatus.NotLocallyAccessible;
          }

          return enumWcfAccessStatus.NotAccessible;
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("GetAccessStatus() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
      return enumWcfAccessStatus.Unknown;
    }

    /// <summary>
    /// Reports whether an engine exists for the id; an id still only in the pending map counts as
    /// absent.
    /// </summary>
    internal bool i_DoesNetworkAdapterExist(Guid _Id)
    {
      string Msg;
      bool bExist = false;

      try
      {
        lock (m_NetWorkAdapters)
        {
          bExist = m_NetWorkAdapters.ContainsKey(_Id);
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("DoesNetworkAdapterExist() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }

      return bExist;
    }

    /// <summary>
    /// Returns the id of the first engine whose address equals the given one, or the initial
    /// Guid.Empty when none matches.
    /// </summary>
    internal Guid i_GetNetworkAdapterIdFromIPAddress(System.Net.IPAddress _IPAddress)
    {
      string Msg;
      Guid AdapterId = Guid.Empty;

      try
      {
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adpt in m_NetWorkAdapters.Values)
          {
            if (Adpt.IPAddress.Equals(_IPAddress))
            {
              AdapterId = Adpt.Id;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("GetNetworkAdapterIdFromIPAddress() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }

      return AdapterId;
    }

    /// <summary>
    /// Stores the parameters for later commands and new engines, then pushes them to each existing
    /// engine under the map lock.
    /// </summary>
    internal void i_SetConnectivityParameters(ConnectivityParameters _ConnectivityParameters)
    {
      string Msg;
      try
      {
        m_ConnectivityParameters = _ConnectivityParameters;
        Msg = string.Format("i_SetConnectivityParameters() (CP) IP Address = {0}\r" +
                            "(CP) Computer Name = {1}\r" +
                            "(CP) WCF Connection Type = {2}\r" +
                            "(CP) Http Port = {3}\r" +
                            "(CP) NetTcp Port = {4}\r" +
                            "(CP) Network Adapter Id = {5}\r" +
                            "(CP) Network Adapter Type = {6}",
                             m_ConnectivityParameters.IPAddress.ToString(),
                             m_ConnectivityParameters.ComputerName,
                             m_ConnectivityParameters.WcfConnectionType.ToString(),
                             m_ConnectivityParameters.HttpPort,
                             m_ConnectivityParameters.NetTcpPort,
                             m_ConnectivityParameters.NetworkAdapterId.ToString(),
                             m_ConnectivityParameters.NetworkAdapterType.ToString());
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adpt in m_NetWorkAdapters.Values)
            Adpt.i_SetConnectivityParameters(m_ConnectivityParameters);
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("GetNetworkAdapterIdFromIPAddress() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Applies only to engines that already exist; engines created later are not given this flag
    /// here.
    /// </summary>
    internal void i_IPSettingsEnable(bool _EnableState)
    {
      string Msg;

      try
      {
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine Adpt in m_NetWorkAdapters.Values)
            Adpt.IPSettingsEnable = _EnableState;
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("i_IPSettingsEnable() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Queues a description for the adapter-info worker and returns true once it has been queued.
    /// The _Delay flag chooses between a pass after 250 ms and an immediate pass.
    /// </summary>
    internal bool i_AdapterInfoAdd(NetworkAdapterInfo _NetworkAdapterInfo, bool _Delay)
    {
      string Msg;
      bool bRet = false;

      try
      {
        lock (m_NetworkAdaptersInfo)
        {
          // If the same id is already pending, only the DHCP, address, mask, gateway, DNS and WINS
          // fields are overwritten; type, name, description and MAC keep the values of the first
          // entry. Merging happens only before the worker drains the map.
          if (m_NetworkAdaptersInfo.Keys.Contains(_NetworkAdapterInfo.Id))
          {
            Msg = string.Format("i_AdapterInfoAdd() UPDATED(m_NetworkAdaptersInfo) AdapterName = {0}({1})\rIP Address = {2}",
                                                                    _NetworkAdapterInfo.Name, _NetworkAdapterInfo.Id.ToString(), _NetworkAdapterInfo.IPAddress.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].DhcpEnable = _NetworkAdapterInfo.DhcpEnable;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].IPAddress = _NetworkAdapterInfo.IPAddress;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].SubnetMask = _NetworkAdapterInfo.SubnetMask;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].Gateways = _NetworkAdapterInfo.Gateways;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].DnsServers = _NetworkAdapterInfo.DnsServers;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].DnsDhcpEnable = _NetworkAdapterInfo.DnsDhcpEnable;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].WinServers = _NetworkAdapterInfo.WinServers;
            m_NetworkAdaptersInfo[_NetworkAdapterInfo.Id].WinDhcpEnable = _NetworkAdapterInfo.WinDhcpEnable;
          }
          else
          {
            Msg = string.Format("i_AdapterInfoAdd() ADDED(m_NetworkAdaptersInfo) AdapterName = {0}({1})\rIP Address = {2}",
                                                                    _NetworkAdapterInfo.Name, _NetworkAdapterInfo.Id.ToString(), _NetworkAdapterInfo.IPAddress.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
            m_NetworkAdaptersInfo.Add(_NetworkAdapterInfo.Id, _NetworkAdapterInfo);
          }
          // Auto-reset events collapse repeated signals, so many adds before the worker wakes lead
          // to one pass that handles all of them.
          if (_Delay)
            m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Delay].Set();
          else m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Immediate].Set();

          bRet = true;
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("i_AdapterInfoAdd() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
      return bRet;
    }

    /// <summary>
    /// Removes one engine without arming the attempt-connection timer and without starting a
    /// discovery; unknown ids are ignored.
    /// </summary>
    internal bool i_RemoveAdapter(Guid _AdapterId)
    {
      string Msg;
      bool bRet = false;

      try
      {
        foreach (NetworkAdapterEngine Adpt in m_NetWorkAdapters.Values)
        {
          if (_AdapterId == Adpt.Id)
          {
            m_RemoveNetworkAdapter(Adpt, false);
            // Removing from the dictionary invalidates the running enumerator, so the loop must
            // stop right after the removal.
            break;
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("i_RemoveAdapter() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
      return bRet;
    }

    /// <summary>
    /// Attaches the three change handlers to each local adapter known at construction time;
    /// adapters that appear later get no handlers here. Failures are swallowed.
    /// </summary>
    private void m_InitLocalNetwork()
    {
      try
      {
        m_NetworkManagerLocal = NetworkManagerLocal.Instance;

        // The cast requires the array returned by the local manager to actually be a
        // NetworkAdapterLocal array; otherwise the cast throws and no handlers are attached.
        NetworkAdapterApi.NetworkAdapterLocal[] LocalAdapters = (NetworkAdapterApi.NetworkAdapterLocal[])m_NetworkManagerLocal.i_NetworkAdaptersGet();
        foreach (NetworkAdapterApi.NetworkAdapterLocal Adpt in LocalAdapters)
        {
          Adpt.OnOperationalStatusChangeHandler += m_OnLocalNetworkAdapter_OperationalStatusChangeHandler;
          Adpt.OnIPSettingsChangedHandler += m_OnLocalNetworkAdapter_IPSettingsChangedHandler;
          Adpt.OnConnectionChangedHandler += m_OnLocalNetworkAdapter_ConnectionChangedHandler;
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Creates the handles in their enum slots before starting the thread, because t_AdapterInfo
    /// waits on the whole array right away. The null check makes a second call a no-op.
    /// </summary>
    private void m_AdpaterInfoCreate()
    {
      string Msg;

      try
      {
        if (m_AdapterInfoThread == null)
        {
          m_AdapterInfoWO = new AutoResetEvent[(int)enumNetworkAdapterEvents.NumEvents];
          m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Exit] = new AutoResetEvent(false);
          m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Delay] = new AutoResetEvent(false);
          m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Immediate] = new AutoResetEvent(false);
          m_AdapterInfoThread = new Thread(t_AdapterInfo);
          m_AdapterInfoThread.Start();
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_AdpaterInfoCreate() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Signals Exit and blocks until the worker has finished any pass it is running.
    /// </summary>
    private void m_AdpaterInfoRelease()
    {
      string Msg;

      try
      {
        if (m_AdapterInfoThread != null)
        {
          if (m_AdapterInfoThread.IsAlive)
          {
            m_AdapterInfoWO[(int)enumNetworkAdapterEvents.Exit].Set();
            m_AdapterInfoThread.Join();
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_AdpaterInfoRelease() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Drains the pending map. An unknown id gets a new engine, which is wired, configured, added
    /// to the live map and announced. A known id only gets its settings updated. If any step
    /// throws, Clear is skipped, so the remaining entries are handled again on the next signal, and
    /// false is returned.
    /// </summary>
    public bool m_AdapterInfoUpdate()
    {
      string Msg;
      bool bRet = false;
      NetworkAdapterEngine _NetworkAdapterEngine = null;

      try
      {
        lock (m_NetworkAdaptersInfo)
        {
          foreach (NetworkAdapterInfo _NetworkAdapterInfo in m_NetworkAdaptersInfo.Values)
          {
            if (!m_NetWorkAdapters.ContainsKey(_NetworkAdapterInfo.Id))
            {
              Msg = string.Format("m_AdapterInfoUpdate() ADDED(m_NetWorkAdapters) AdapterName = {0}({1})\rIP Address = {2}",
                                                                      _NetworkAdapterInfo.Name, _NetworkAdapterInfo.Id.ToString(), _NetworkAdapterInfo.IPAddress.ToString());
              m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
              // The engine is fully set up before it enters the live map. Connectivity parameters
              // come before the adapter settings, so readers never see a half-built engine.
              _NetworkAdapterEngine = new NetworkAdapterEngine(_NetworkAdapterInfo.Type);
              _NetworkAdapterEngine.OnAccessStatusChangeHandler += m_OnEngineNetworkAdapter_AccessStatusChangeHandler;
              _NetworkAdapterEngine.OnRemoveNetworkAdapterHandler += m_OnEngineNetworkAdapter_RemoveNetworkAdapterHandler;
              _NetworkAdapterEngine.Diagnostics(m_DiagnosticsEnabled, m_DiagId, _NetworkAdapterInfo.Name);
              _NetworkAdapterEngine.WanEngine = m_bWanEngine;
              _NetworkAdapterEngine.i_SetConnectivityParameters(m_ConnectivityParameters);
              _NetworkAdapterEngine.i_SetNetworkAdapter(_NetworkAdapterInfo);
              lock (m_NetWorkAdapters)
              {
                m_NetWorkAdapters.Add(_NetworkAdapterInfo.Id, _NetworkAdapterEngine);
              }
              // The added event runs on its own thread, so subscribers do not run while this
              // method holds the pending-map lock.
              new Thread(e_NetworkAdapterAdded).Start(new EventArgsNetworkAdapterAdded(_NetworkAdapterEngine));
            }
            else m_NetWorkAdapters[_NetworkAdapterInfo.Id].i_UpdateSettings(_NetworkAdapterInfo);
          }
          // Clearing under the same lock means an add that arrives during the pass waits and then
          // starts a fresh entry.
          m_NetworkAdaptersInfo.Clear();
        }
        bRet = true;
      }
      catch (Exception ex)
      {
        Msg = string.Format("NetworkAdapterAdd() Exception = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }

      return bRet;
    }

    /// <summary>
    /// Returns the first engine of the given type, or null; exceptions also give null.
    /// </summary>
    private NetworkAdapterEngine m_EngineNetworkAdapterByType(NetworkAdapterType _NetworkAdapterType)
    {
      try
      {
        lock (m_NetWorkAdapters)
        {
          foreach (NetworkAdapterEngine NetworkAdapter in m_NetWorkAdapters.Values)
          {
            if (NetworkAdapter.Type == _NetworkAdapterType)
              return NetworkAdapter;
          }
        }
      }
      catch (Exception) { }
      return null;
    }

    /// <summary>
    /// Locks the shared local manager while walking its adapters, and returns the first one of the
    /// given type. A failed cast or any other exception gives null.
    /// </summary>
    private NetworkAdapterApi.NetworkAdapterLocal m_LocalNetworkAdapterByType(NetworkAdapterType _NetworkAdapterType)
    {
      NetworkAdapterApi.NetworkAdapterLocal LocalAdpt;
      try
      {
        lock (m_NetworkManagerLocal)
        {
          foreach (NetworkAdapterApi.NetworkAdapter try_to_remove_adapter in m_NetworkManagerLocal.i_NetworkAdaptersGet())
          {
            LocalAdpt = (NetworkAdapterApi.NetworkAdapterLocal)try_to_remove_adapter;
            if (LocalAdpt.Type == _NetworkAdapterType)
              return LocalAdpt;
          }
        }
      }
      catch (Exception) { }
      return null;
    }

    /// <summary>
    /// Opens a new service connection for each command, then sends it, disconnects and disposes.
    /// _RetCode starts as Failure and stays so when the address is None or the connection fails, in
    /// which case the method returns null.
    /// </summary>
    private byte[] m_SendEngineCommand(int _CommandId, byte[] _CommandArray, ref int _RetCode)
    {
      string Msg;
      byte[] _ReturnBuffer = null;
      _RetCode = (int)enumRetCodes.Failure;

      try
      {
        // IPAddress.None marks parameters that have not been set, so no connection is tried.
        if (!m_ConnectivityParameters.IPAddress.Equals(System.Net.IPAddress.None))
        {
          ConnectServiceEngine _ServiceEngine = new ConnectServiceEngine(m_ConnectivityParameters.ComputerName,
                                      m_ConnectivityParameters.IPAddress,
                                      m_ConnectivityParameters.NetTcpPort,
                                      m_ConnectivityParameters.HttpPort,
                                      m_ConnectivityParameters.WcfConnectionType,
                                      m_ConnectivityParameters.SendTimeout);
          if (_ServiceEngine.Connect() == enumWcfConnectionStatus.Connected)
          {
            _ReturnBuffer = _ServiceEngine.Command(_CommandId, _CommandArray, ref _RetCode);
            if (_RetCode != (int)enumRetCodes.Success)
            {
              Msg = string.Format("m_SendEngineCommand() RetCode = {0}, Command Id = {1}", _RetCode, _CommandId);
              m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
            }

            _ServiceEngine.Disconnect();
          }
          else m_DiagSendMsg(enumDiagMsgType.Error, "Disconnect() _ServiceEngine.Connect() FAILED", false);

          _ServiceEngine.Dispose();
        }
        else
        {
          Msg = string.Format("Disconnect() INVALID (CP) IP Address = {0}", m_ConnectivityParameters.IPAddress.ToString());
          m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("Disconnect() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
      return _ReturnBuffer;
    }

    /// <summary>
    /// Removes each listed engine and arms the attempt-connection timer for each one. If asked, it
    /// then marks a discovery as Started and sends the discover request 4 s later on a separate
    /// thread, so the caller, which may hold the map lock, does not wait.
    /// </summary>
    private void m_RemoveNetworkAdapters(List<Guid> _RemoveAdapters, bool _SendDiscover)
    {
      string Msg;

      try
      {
        NetworkAdapterEngine RemoveAdapter;
        foreach (Guid AdapterId in _RemoveAdapters)
        {
          // An id that is no longer present gives null, and the removal step then only logs the
          // resulting exception.
          RemoveAdapter = (NetworkAdapterEngine)i_NetworkAdapterGet(AdapterId);
          m_RemoveNetworkAdapter(RemoveAdapter, true);
        }

        if (_SendDiscover)
        {
          // Start is signalled before the request is sent, so the 20 s discovery window opens
          // before any response can signal Complete.
          m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Start].Set();
          int Delay = 4000;
          new Thread(m_Async_DiscoverRequestMsg).Start(Delay);
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_RemoveNetworkAdapters() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Takes the engine out of the map under the lock, announces it on its own thread using only
    /// its id and name, and then disposes it.
    /// </summary>
    private void m_RemoveNetworkAdapter(NetworkAdapterEngine _NetworkAdapterEngine, bool _AttemptConnection)
    {
      string Msg;

      try
      {
        Msg = string.Format("m_RemoveNetworkAdapter() REMOVED NetworkAdapter[{0}] = '{1}' Type = {2}",
                              _NetworkAdapterEngine.Id.ToString(), _NetworkAdapterEngine.Name, _NetworkAdapterEngine.Type.ToString());
        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);

        lock (m_NetWorkAdapters)
        {
          m_NetWorkAdapters.Remove(_NetworkAdapterEngine.Id);
        }
        // The event arguments are built before Dispose runs, so subscribers get the id and name
        // without touching the disposed engine.
        new Thread(e_NetworkAdapterRemoved).Start(new EventArgsNetworkAdapter(_NetworkAdapterEngine.Id, _NetworkAdapterEngine.Name));
        _NetworkAdapterEngine.Dispose();
        if (_AttemptConnection)
          m_AttemptConnectionTimer.Enabled = true;
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_RemoveNetworkAdapter() EXCEPTION = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Thread entry; _Param must be a boxed int giving the wait in milliseconds before the discover
    /// request is sent.
    /// </summary>
    private void m_Async_DiscoverRequestMsg(object _Param)
    {
      int Delay = (int)_Param;
      Thread.Sleep(Delay);
      m_NetworkManagerLocal.i_DiscoverRequestMsg();
    }

    /// <summary>
    /// Fills the handle array in enum order before starting t_DiscoverStatus, which waits on it at
    /// once. A second call does nothing.
    /// </summary>
    private void m_DiscoverStatusCreate()
    {
      string Msg;

      try
      {
        if (m_DiscoverStatusThread == null)
        {
          m_DiscoverStatusWO = new AutoResetEvent[(int)enumDiscoverStatusEvents.NumEvents];
          m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Exit] = new AutoResetEvent(false);
          m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Start] = new AutoResetEvent(false);
          m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Complete] = new AutoResetEvent(false);
          m_DiscoverStatusThread = new Thread(t_DiscoverStatus);
          m_DiscoverStatusThread.Start();
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_DiscoverStatusCreate() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
      }
    }

    /// <summary>
    /// Signals Exit and joins, so the state machine is stopped before adapters are disposed.
    /// </summary>
    private void m_DiscoverStatusRelease()
    {
      string Msg;

      try
      {
        if (m_DiscoverStatusThread != null)
        {
          if (m_DiscoverStatusThread.IsAlive)
          {
            m_DiscoverStatusWO[(int)enumDiscoverStatusEvents.Exit].Set();
            m_DiscoverStatusThread.Join();
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("m_DiscoverStatusRelease() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Worker loop for adapter updates. WaitAny returns the lowest signalled index, so Exit in slot
    /// 0 wins over pending work.
    /// </summary>
    private void t_AdapterInfo()
    {
      bool bExit = false;
      int WaitReturn = 0;

      while (!bExit)
      {
        WaitReturn = AutoResetEvent.WaitAny(m_AdapterInfoWO);
        if (WaitReturn == (int)enumNetworkAdapterEvents.Delay)
        {
          // The pause lets a burst of delayed adds gather. For example, three adds within 250 ms
          // produce one pass that creates three engines. A signal set during the pause stays set
          // and causes one more pass, which may find the map empty.
          Thread.Sleep(250);
          m_AdapterInfoUpdate();
        }
        else if (WaitReturn == (int)enumNetworkAdapterEvents.Immediate)
          m_AdapterInfoUpdate();
        else if (WaitReturn == (int)enumNetworkAdapterEvents.Exit)
          bExit = true;
      }
    }

    /// <summary>
    /// Discovery state machine. Start moves Complete to Started and begins a 20 s timeout. Complete
    /// or the timeout moves Started back to Complete and sets the wait to infinite again. A signal
    /// that does not fit the current state is ignored. Each real change raises the status event on
    /// a new thread.
    /// </summary>
    private void t_DiscoverStatus()
    {
      bool bExit = false;
      int WaitReturn = 0;
      // A value of -1 ms is the infinite wait that WaitAny accepts.
      TimeSpan Timeout = TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite);

      while (!bExit)
      {
        // When Start and Complete are both signalled, Start has the lower index and is handled
        // first; Complete follows on the next loop.
        WaitReturn = AutoResetEvent.WaitAny(m_DiscoverStatusWO, Timeout);
        if (WaitReturn == (int)enumDiscoverStatusEvents.Start)
        {
          if (m_DiscoverStatus == NetworkAdapterDiscoverStatus.Complete)
          {
            m_DiscoverStatus = NetworkAdapterDiscoverStatus.Started;
            Timeout = TimeSpan.FromMilliseconds(20000);
            new Thread(e_NetworkAdapterDiscoverStatus).Start(new EventArgsNetworkAdapterDiscoverStatus(m_DiscoverStatus));
          }
        }
        else if ((WaitReturn == (int)enumDiscoverStatusEvents.Complete) ||
                 (WaitReturn == AutoResetEvent.WaitTimeout))
        {
          // A timeout after 20 s with no matching response closes the discovery just as Complete
          // does.
          if (m_DiscoverStatus == NetworkAdapterDiscoverStatus.Started)
          {
            m_DiscoverStatus = NetworkAdapterDiscoverStatus.Complete;
            Timeout = TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite);
            new Thread(e_NetworkAdapterDiscoverStatus).Start(new EventArgsNetworkAdapterDiscoverStatus(m_DiscoverStatus));
          }
        }
        else if (WaitReturn == (int)enumDiscoverStatusEvents.Exit)
          bExit = true;
      }
    }

    /// <summary>
    /// Runs only while diagnostics are enabled. It gets the collection's class factory through
    /// CoGetClassObject, creates this object's diagnostic entry under the parent id, registers its
    /// properties and starts the 1 s heartbeat. It returns Success only when the diagnostic object
    /// exists.
    /// </summary>
    private enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
    {
      string Msg;
      enumRetCodes ret = enumRetCodes.Failure;

      try
      {
        if (m_DiagnosticsEnabled)
        {
          Guid DiagCollectionId = typeof(BraviVik.DiagCollectionClass).GUID;
          Guid DiagCollectionFactoryId = typeof(BraviVik.DiagCollectionFactory).GUID;
          Guid DiagCollectionFactoryClassId = typeof(BraviVik.DiagCollectionFactoryClass).GUID;

          IntPtr pUnknowm;
          pUnknowm = new IntPtr();
          // The class context argument is passed as given. On failure the out pointer is expected
          // to stay zero, which the next check relies on.
          CoGetClassObject(ref DiagCollectionId, 4, IntPtr.Zero, ref DiagCollectionFactoryId, out pUnknowm);

          if (pUnknowm != (IntPtr)0)
          {
            m_DiagFactory = (BraviVik.DiagCollectionFactory)Marshal.GetObjectForIUnknown(pUnknowm);
            // Marshal.GetObjectForIUnknown takes its own reference for the runtime wrapper, so the
            // raw pointer's reference is released here.
            Marshal.Release(pUnknowm);
            if (m_DiagFactory != null)
            {
              m_DiagFactory.DiagObjectCreate(_DiagParentId, (short)0, DiagName, ref m_DiagId, ref m_DiagObject);

              if (m_DiagObject != null)
              {
                m_DiagCreateProperties();
                m_DiagTimer = new System.Timers.Timer(1000);
                m_DiagTimer.Elapsed += m_OnDiagTimerElapsed;
                m_DiagTimer.Enabled = true;
                ret = enumRetCodes.Success;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("NetworkManager::m_DiagCreateSvcs() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }

      return ret;
    }

    /// <summary>
    /// Stops the heartbeat before releasing, so the timer callback does not run against a released
    /// object, then frees the COM objects and nulls both fields. Later messages therefore go only
    /// to Trace.
    /// </summary>
    private void m_DiagRelease()
    {
      string Msg;

      try
      {
        if (m_DiagObject != null)
        {
          m_DiagTimer.Enabled = false;
          m_DiagFactory.DiagObjectRelease(m_DiagId);
          m_DiagObject.Shutdown();
          Marshal.ReleaseComObject(m_DiagObject);
          Marshal.ReleaseComObject(m_DiagFactory);
          m_DiagObject = null;
          m_DiagFactory = null;
        }
      }
      catch (Exception ex)
      {
        Msg = string.Format("NetworkManager::m_DiagRelease() catch (Exception) = {0}", ex.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
      }
    }

    /// <summary>
    /// Properties are added in the order of the enumDiagProps values, DP_CTR then DP_WAN_ENGINE,
    /// which m_DiagSetProperty and the heartbeat use as indices.
    /// </summary>
    private void m_DiagCreateProperties()
    {
      try
      {
        if (m_DiagObject != null)
        {
          int PropertyIndex;
          m_DiagObject.AddObjectProperty(out PropertyIndex, "Diag Ctr", m_DiagCtr);
          m_DiagObject.AddObjectProperty(out PropertyIndex, "WAN Engine", m_bWanEngine.ToString());
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Does nothing until diagnostics have been created.
    /// </summary>
    protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
    {
      if (m_DiagObject != null)
        m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
    }

    /// <summary>
    /// Can be called at any time: it goes to the diagnostic object when one exists, and to Trace
    /// with a class-name prefix when _bTrace is set.
    /// </summary>
    private void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
    {
      if (m_DiagObject != null)
        m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);

      if (_bTrace)
      {
        string Msg = string.Format("NetworkManagerEngine::{0}", _Msg);
        System.Diagnostics.Trace.WriteLine(Msg);
      }

    }

    /// <summary>
    /// Property indices in the order they are registered in m_DiagCreateProperties.
    /// </summary>
    private enum enumDiagProps : int
    {
      DP_CTR = 0,
      DP_WAN_ENGINE = 1,
      NUM_DIAG_PROPS = 2,
    }

    /// <summary>
    /// These values are slots in m_DiscoverStatusWO. Exit must stay 0 so WaitAny gives it priority,
    /// and NumEvents sets the array length.
    /// </summary>
    private enum enumDiscoverStatusEvents : int
    {
      Exit = 0,
      Start = 1,
      Complete = 2,
      NumEvents = 3,
    }

    /// <summary>
    /// These values are slots in m_AdapterInfoWO. Exit is 0 so shutdown wins over queued work, and
    /// NumEvents sets the array length.
    /// </summary>
    private enum enumNetworkAdapterEvents : int
    {
      Exit = 0,
      Delay = 1,
      Immediate = 2,
      NumEvents = 3,
    }
  }
}
