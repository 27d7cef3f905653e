/*
 * Holds one network adapter's IP settings (address, mask, gateway list, DNS and WIN server lists,
 * DHCP flags, operational status) and publishes each change as an event. Derived classes pass new
 * values into the protected v_Update methods. Each one compares the value with the stored field,
 * stores it, starts a new thread that raises the matching event through an e_ method, and mirrors
 * the value to an optional COM diagnostics object. The public Cmnd_ methods only wrap the empty
 * v_Cmnd_ hooks in exception logging, so derived classes do the actual work of applying settings.
 * Diagnostics() must enable the COM services before properties or messages reach them. Shutdown
 * stops event delivery, and Dispose releases the diagnostics objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Net;
using System.Net.NetworkInformation;

using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using _calnoTo.NetworkAdapters;

namespace NetworkAdapterApi
{
    /// <summary>
    /// An instance is built with only its type. Every other field keeps its initializer value until
    /// a derived class or a v_Update call changes it. The v_ methods are virtual, so a derived type
    /// can replace the command hooks or the compare-and-notify logic.
    /// </summary>
    public class NetworkAdapter : IDisposable
    {
        #region NetworkAdapter Enumerations

        /// <summary>
        /// Indexes of the diagnostics properties, from DP_CTR = 0 to DP_IP_SETTINGS_CHANGING = 14.
        /// They are passed as the index to m_DiagSetProperty, so they must stay in the same order
        /// as the AddObjectProperty calls in m_DiagCreateProperties.
        /// </summary>
        public enum enumDiagProps
        {
            DP_CTR = 0,
            DP_TYPE,
            DP_ID,
            DP_NAME,
            DP_DESCRIPTION,
            DP_MAC_ADDRESS,
            DP_OPERATIONAL_STATUS,
            DP_DHCP_ENABLE,
            DP_IP_ADDRESS,
            DP_SUBNET_MASK,
            DP_DEFAULT_GATEWAY,
            DP_DNS_DHCP_ENABLE,
            DP_WIN_DHCP_ENABLE,
            DP_IP_SETTINGS_ENABLE,
            DP_IP_SETTINGS_CHANGING,
            /// <summary>
            /// Counts the entries before it, so it equals 15. A new property must be inserted
            /// before this entry.
            /// </summary>
            NUM_DIAG_PROPS
        };

        #endregion NetworkAdapter Enumerations

        #region NetworkAdapter Public Events

        /// <summary>
        /// Backing delegate for the event below. The explicit add and remove accessors write to
        /// this field, and the e_ methods read it to raise the event.
        /// </summary>
        private OperationalStatusChangeEventHandler m_OperationalStatusChangeHandler;
        public event OperationalStatusChangeEventHandler OnOperationalStatusChangeHandler
        {
            // Synchronized makes the accessor lock on this instance, so two threads subscribing or
            // unsubscribing at the same moment cannot lose a handler from the combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_OperationalStatusChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_OperationalStatusChangeHandler -= value; }
        }

        /// <summary>
        /// Raised by e_IPAddressChange after v_UpdateIPAddress has stored a different address.
        /// </summary>
        private IPAddressChangeEventHandler m_IPAddressChangeHandler;
        public event IPAddressChangeEventHandler OnIPAddressChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_IPAddressChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_IPAddressChangeHandler -= value; }
        }

        /// <summary>
        /// Raised by e_SubnetMaskChange after v_UpdateSubnetMask has stored a different mask.
        /// </summary>
        private SubnetMaskChangeEventHandler m_SubnetMaskChangeHandler;
        public event SubnetMaskChangeEventHandler OnSubnetMaskChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_SubnetMaskChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_SubnetMaskChangeHandler -= value; }
        }
        /// <summary>
        /// Raised after v_UpdateDefaultGateway stores a new gateway. This includes the call that
        /// v_UpdateGateways makes when the list's first entry changes.
        /// </summary>
        private DefaultGatewayChangeEventHandler m_DefaultGatewayChangeHandler;
        public event DefaultGatewayChangeEventHandler OnDefaultGatewayChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_DefaultGatewayChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_DefaultGatewayChangeHandler -= value; }
        }

        /// <summary>
        /// Raised with the whole new list whenever v_UpdateGateways sees a different sequence of
        /// gateways.
        /// </summary>
        private GatewaysChangeEventHandler m_GatewaysChangeHandler;
        public event GatewaysChangeEventHandler OnGatewaysChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_GatewaysChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_GatewaysChangeHandler -= value; }
        }
        /// <summary>
        /// Raised by e_DhcpEnableChange when v_UpdateDhcpEnable flips the DHCP flag.
        /// </summary>
        private DhcpEnableChangeEventHandler m_DhcpEnableChangeHandler;
        public event DhcpEnableChangeEventHandler OnDhcpEnableChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_DhcpEnableChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_DhcpEnableChangeHandler -= value; }
        }
        /// <summary>
        /// Raised with the new list when v_UpdateDnsServers sees a different sequence of DNS
        /// servers.
        /// </summary>
        private DnsServersChangeEventHandler m_DnsServersChangeHandler;
        public event DnsServersChangeEventHandler OnDnsServersChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_DnsServersChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_DnsServersChangeHandler -= value; }
        }
        /// <summary>
        /// Raised when v_UpdateDnsDhcpEnable flips the flag for DNS servers from DHCP.
        /// </summary>
        private DnsDhcpEnableChangeEventHandler m_DnsDhcpEnableChangeHandler;
        public event DnsDhcpEnableChangeEventHandler OnDnsDhcpEnableChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_DnsDhcpEnableChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_DnsDhcpEnableChangeHandler -= value; }
        }

        /// <summary>
        /// Raised with the new list when v_UpdateWinServers sees a different sequence of WIN
        /// servers.
        /// </summary>
        private WinServersChangeEventHandler m_WinServersChangeHandler;
        public event WinServersChangeEventHandler OnWinServersChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_WinServersChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_WinServersChangeHandler -= value; }
        }

        /// <summary>
        /// Raised when v_UpdateWinDhcpEnable flips the WIN DHCP flag.
        /// </summary>
        private WinDhcpEnableChangeEventHandler m_WinDhcpEnableChangeHandler;
        public event WinDhcpEnableChangeEventHandler OnWinDhcpEnableChangeHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_WinDhcpEnableChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_WinDhcpEnableChangeHandler -= value; }
        }

        /// <summary>
        /// Raised after e_IPSettingsChangeStatus has updated m_IPSettingsChanging, so handlers
        /// already read IsIPSettingsChanging in step with the status they receive.
        /// </summary>
        private IPSettingsChangeStatusEventHandler m_IPSettingsChangeStatusHandler;
        public event IPSettingsChangeStatusEventHandler OnIPSettingsChangeStatusHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_IPSettingsChangeStatusHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_IPSettingsChangeStatusHandler -= value; }
        }

        /// <summary>
        /// Raised through the protected e_IPSettingsChanged, using whatever
        /// EventArgsIPSettingsChanged its caller passes in.
        /// </summary>
        private IPSettingsChangedEventHandler m_IPSettingsChangedHandler;
        public event IPSettingsChangedEventHandler OnIPSettingsChangedHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_IPSettingsChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_IPSettingsChangedHandler -= value; }
        }

        /// <summary>
        /// Raised when v_UpdateIPSettingsEnable changes the flag. Writes to the IPSettingsEnable
        /// property go through that same method.
        /// </summary>
        private IPSettingsEnableChangedEventHandler m_IPSettingsEnableChangedHandler;
        public event IPSettingsEnableChangedEventHandler OnIPSettingsEnableChangedHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_IPSettingsEnableChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_IPSettingsEnableChangedHandler -= value; }
        }

        /// <summary>
        /// Carries EventArgs.Empty. e_RequestNetworkAdapterRefresh raises it directly on its
        /// caller's thread, not on a new thread.
        /// </summary>
        private EventHandler m_RequestNetworkAdapterRefreshHandler;
        public event EventHandler OnRequestNetworkAdapterRefreshHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_RequestNetworkAdapterRefreshHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_RequestNetworkAdapterRefreshHandler -= value;
            }
        }
        #endregion NetworkAdapter Public Events

        #region NetworkAdapter Protected Properties
        /// <summary>
        /// This class never writes m_Id, m_Name or m_Description; derived classes set them. Every
        /// event args object is built from their current values.
        /// </summary>
        protected Guid m_Id = Guid.Empty;
        protected string m_Name = "NA";
        protected string m_Description = "NA";
        /// <summary>
        /// The address fields start as 0.0.0.0. v_UpdateGateways assigns that same value to the
        /// default gateway when the gateway list becomes empty.
        /// </summary>
        protected IPAddress m_IPAddress = IPAddress.Parse("0.0.0.0");
        protected IPAddress m_SubnetMask = IPAddress.Parse("0.0.0.0");
        protected IPAddress m_DefaultGateway = IPAddress.Parse("0.0.0.0");
        /// <summary>
        /// The v_Update methods replace these three lists by reference instead of filling them in
        /// place. The Get methods return these same list objects.
        /// </summary>
        protected List<IPAddress> m_Gateways = new List<IPAddress>();
        protected List<IPAddress> m_DnsServers = new List<IPAddress>();
        protected List<IPAddress> m_WinServers = new List<IPAddress>();
        protected PhysicalAddress m_MacAddress = PhysicalAddress.Parse("00-00-00-00-00-00");
        protected OperationalStatus m_OperationalStatus = OperationalStatus.Unknown;
        /// <summary>
        /// Set once by the constructor. No property setter writes it afterwards.
        /// </summary>
        protected NetworkAdapterType m_Type;
        protected bool m_DhcpEnable = false;
        protected bool m_DnsDhcpEnable = false;
        protected bool m_WinDhcpEnable = false;
        protected bool m_IPSettingsEnable = false;
        /// <summary>
        /// True only from a Started status until the next status of any other kind arrives in
        /// e_IPSettingsChangeStatus.
        /// </summary>
        protected bool m_IPSettingsChanging = false;
        /// <summary>
        /// Once true, every e_ method skips its handler call. Later updates still change fields and
        /// diagnostics but raise no events. Nothing in this class sets it back to false.
        /// </summary>
        protected bool m_Shutdown = false;

        /// <summary>
        /// Switched by Diagnostics(). m_DiagCreateSvcs does nothing while it is false.
        /// </summary>
        protected bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Receives the id that DiagObjectCreate assigns, and m_DiagRelease hands it back to
        /// DiagObjectRelease.
        /// </summary>
        protected double m_DiagId = 0;
        /// <summary>
        /// Created only after a diagnostics object has been obtained. m_DiagRelease relies on this,
        /// because it disables the timer only when m_DiagObject is set.
        /// </summary>
        protected System.Timers.Timer m_DiagTimer;
        /// <summary>
        /// Both COM references stay null until m_DiagCreateSvcs succeeds. Every diagnostics helper
        /// checks m_DiagObject for null first, so the adapter works the same without diagnostics.
        /// </summary>
        protected BraviVik.DiagCollectionFactory m_DiagFactory = null;
        protected BraviVik.VelviVoDiagObject m_DiagObject = null;

        /// <summary>
        /// Published as the initial value of the DP_CTR property.
        /// </summary>
        protected int m_DiagCtr = 0;
        #endregion NetworkAdapter Protected Properties

        /// <summary>
        /// Stores only the type. Identity, addresses and flags keep their initializer values until
        /// they are updated.
        /// </summary>
        public NetworkAdapter(NetworkAdapterType _Type)
        {
            m_Type = _Type;
        }

        /// <summary>
        /// P/Invoke declaration of the COM CoGetClassObject function. It returns an HRESULT and
        /// writes the requested class factory interface pointer to ppv. m_DiagCreateSvcs uses it.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int CoGetClassObject(
            [In] ref Guid rclsid,
            [In] uint dwClsContext,
            [In] IntPtr pServerInfo,
            [In] ref Guid riid,
            [Out] out IntPtr ppv);

        #region NetworkAdapter Public Methods

        /// <summary>
        /// Only sets m_Shutdown. Fields and diagnostics keep updating afterwards. An event thread
        /// that has already passed its m_Shutdown check can still deliver after this returns.
        /// </summary>
        public virtual void Shutdown()
        {
            string DiagMsg;
            try
            {
                m_Shutdown = true;

            }
            catch (Exception E)
            {
                DiagMsg = string.Format("NetworkAdapter::Shutdown() catch (Exception e)\n{0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }
        /// <summary>
        /// Releases only the diagnostics objects and timer. It does not set m_Shutdown, so callers
        /// that want events to stop must call Shutdown too. A second call finds m_DiagObject null
        /// and does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            string DiagMsg;
            try
            { 
                Trace.WriteLine("NetworkAdapter::Dispose() ENTER");
                m_DiagRelease();
                Trace.WriteLine("NetworkAdapter::Dispose() LEAVE");
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("NetworkAdapter::Dispose() catch (Exception e)\n{0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Runs about once a second on a thread-pool thread while diagnostics are active. The base
        /// body is empty, and overrides can refresh diagnostics properties here.
        /// </summary>
        protected virtual void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
        }
        #endregion NetworkAdapter Public Methods
        #region NetworkAdapter Private Methods

        /// <summary>
        /// Thread entry point started by v_UpdateOperationalStatus. ParameterizedThreadStart passes
        /// one object, so the argument is cast back to its args type. A wrong type throws
        /// InvalidCastException, which the catch logs and traces like a handler failure.
        /// </summary>
        private void e_OperationalStatusChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                // Both checks run on the worker thread. A Shutdown issued after the value changed,
                // but before this thread gets here, still suppresses the event.
                if ((null != m_OperationalStatusChangeHandler) && (!m_Shutdown))
                {
                    // Handlers run on this worker thread, not on the thread that changed the
                    // value. An exception in one handler skips the handlers after it in the
                    // invocation list and is only logged.
                    m_OperationalStatusChangeHandler(this, (EventArgsOperationalStatusChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_OperationalStatusChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }
        /// <summary>
        /// Same null, shutdown and cast pattern as e_OperationalStatusChange, started on its own
        /// thread by v_UpdateIPAddress.
        /// </summary>
        private void e_IPAddressChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_IPAddressChangeHandler) && (!m_Shutdown))
                {
                    m_IPAddressChangeHandler(this, (EventArgsIPAddressChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_IPAddressChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateSubnetMask. It forwards the args object that thread
        /// received to the subnet mask handlers.
        /// </summary>
        private void e_SubnetMaskChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_SubnetMaskChangeHandler) && (!m_Shutdown))
                {
                    m_SubnetMaskChangeHandler(this, (EventArgsSubnetMaskChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_SubnetMaskChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }
        /// <summary>
        /// Worker entry started by v_UpdateDhcpEnable for each flip of the DHCP flag.
        /// </summary>
        private void e_DhcpEnableChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_DhcpEnableChangeHandler) && (!m_Shutdown))
                {
                    m_DhcpEnableChangeHandler(this, (EventArgsDhcpEnableChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_DhcpEnableChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateDefaultGateway, which can run because of a direct call
        /// or because the gateway list changed.
        /// </summary>
        private void e_DefaultGatewayChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_DefaultGatewayChangeHandler) && (!m_Shutdown))
                {
                    m_DefaultGatewayChangeHandler(this, (EventArgsDefaultGatewayChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_DefaultGatewayChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateGateways. The args hold the list reference that was
        /// stored at the time of the change.
        /// </summary>
        private void e_GatewaysChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_GatewaysChangeHandler) && (!m_Shutdown))
                {
                    m_GatewaysChangeHandler(this, (EventArgsGatewaysChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_GatewaysChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Unlike the other e_ methods, this one updates state before forwarding. The flag and the
        /// DP_IP_SETTINGS_CHANGING property change even with no subscribers or after Shutdown, so
        /// IsChanging stays accurate in both cases.
        /// </summary>
        protected void e_IPSettingsChangeStatus(object _Param)
        {
            string DiagMsg;
            try
            { 
                EventArgsIPSettingsChangeStatus args = (EventArgsIPSettingsChangeStatus)_Param;
                // Only Started counts as changing. Every other status clears the flag.
                m_IPSettingsChanging = (args.IPSettingsChangeStatus == NetworkAdapterIPSettingsChangeStatus.Started) ? true : false;
                // Mirrors the flag as text, for example "True" after a Started status.
                m_DiagSetProperty((int)enumDiagProps.DP_IP_SETTINGS_CHANGING, m_IPSettingsChanging.ToString());
                DiagMsg = string.Format("e_IPSettingsChangeStatus() Status = {0}, m_IPSettingsChanging = {1}", args.IPSettingsChangeStatus.ToString(), m_IPSettingsChanging.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);

                // Handlers are called only after the flag is stored, so a handler that reads
                // IsChanging gets the value that matches args.
                if ((null != m_IPSettingsChangeStatusHandler) && (!m_Shutdown))
                {
                    m_IPSettingsChangeStatusHandler(this, args);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_IPSettingsChangeStatus catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Only forwards the args. It stores nothing, so whatever changed must already be in the
        /// fields before this is called.
        /// </summary>
        protected void e_IPSettingsChanged(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_IPSettingsChangedHandler) && (!m_Shutdown))
                {
                    m_IPSettingsChangedHandler(this, (EventArgsIPSettingsChanged)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_IPSettingsChanged catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateIPSettingsEnable. The args carry the value that was
        /// passed in, which equals the stored flag at that moment.
        /// </summary>
        protected void e_IPSettingsEnableChanged(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_IPSettingsEnableChangedHandler) && (!m_Shutdown))
                {
                    m_IPSettingsEnableChangedHandler(this, (EventArgsIPSettingsEnableChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_IPSettingsEnableChanged catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateDnsServers. Handlers receive the list object that
        /// m_DnsServers held when the thread started.
        /// </summary>
        private void e_DnsServersChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_DnsServersChangeHandler) && (!m_Shutdown))
                {
                    m_DnsServersChangeHandler(this, (EventArgsDnsServersChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_GatewaysChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateDnsDhcpEnable for each flip of the flag for DNS servers
        /// from DHCP.
        /// </summary>
        private void e_DnsDhcpEnableChange(object _Param)
        {
            string DiagMsg;
            try
            {
                if ((null != m_DnsDhcpEnableChangeHandler) && (!m_Shutdown))
                {
                    m_DnsDhcpEnableChangeHandler(this, (EventArgsDnsDhcpEnableChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_DhcpEnableChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Worker entry started by v_UpdateWinServers. It forwards the WIN server list from the
        /// args.
        /// </summary>
        private void e_WinServersChange(object _Param)
        {
            string DiagMsg;
            try
            { 
                if ((null != m_WinServersChangeHandler) && (!m_Shutdown))
                {
                    m_WinServersChangeHandler(this, (EventArgsWinServersChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_WinServersChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }
        /// <summary>
        /// Worker entry started by v_UpdateWinDhcpEnable for each flip of the WIN DHCP flag.
        /// </summary>
        private void e_WinDhcpEnableChange(object _Param)
        {
            string DiagMsg;
            try
            {
                if ((null != m_WinDhcpEnableChangeHandler) && (!m_Shutdown))
                {
                    m_WinDhcpEnableChangeHandler(this, (EventArgsWinDhcpEnableChange)_Param);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_WinDhcpEnableChange catch Exception = {0}", E.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }
        /// <summary>
        /// Called directly, so handlers run synchronously on the caller's thread. This catch logs
        /// only E.Message, not the full exception text.
        /// </summary>
        protected void e_RequestNetworkAdapterRefresh()
        {
            string DiagMsg;
            try
            { 
                if ((null != m_RequestNetworkAdapterRefreshHandler) && (!m_Shutdown))
                {
                    m_RequestNetworkAdapterRefreshHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("e_DiscoverResponseMsg() EXCEPTION = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        #endregion NetworkAdapter Private Methods
        #region NetworkAdapter Public Properties
        public Guid Id
        {
            get { return m_Id; }
        }
        public NetworkAdapterType Type
        {
            get { return m_Type; }
        }

        public string Name
        {
            get { return m_Name; }
        }
        public string Description
        {
            get { return m_Description; }
        }
        public IPAddress IPAddress
        {
            get { return m_IPAddress; }
        }
        public IPAddress SubnetMask
        {
            get { return m_SubnetMask; }
        }
        /// <summary>
        /// Mirrors the first entry of the last gateway list stored by v_UpdateGateways, unless
        /// v_UpdateDefaultGateway was called on its own since then.
        /// </summary>
        public IPAddress DefaultGateway
        {
            get { return m_DefaultGateway; }
        }

        public OperationalStatus OperationalStatus
        {
            get { return m_OperationalStatus; }
        }
        public PhysicalAddress MacAddress
        {
            get { return m_MacAddress; }
        }
        public bool DhcpEnable
        {
            get { return m_DhcpEnable; }
        }

        /// <summary>
        /// Mirrors the flag that e_IPSettingsChangeStatus maintains.
        /// </summary>
        public bool IsIPSettingsChanging
        {
            get { return m_IPSettingsChanging; }
        }

        /// <summary>
        /// Virtual so a derived class can fold more pending work into the answer. The base version
        /// returns IsIPSettingsChanging.
        /// </summary>
        public virtual bool IsChanging
        {
            get { return IsIPSettingsChanging; }
        }

        /// <summary>
        /// The setter does not write the field directly; it calls v_UpdateIPSettingsEnable. A new
        /// value therefore raises OnIPSettingsEnableChangedHandler on a new thread, and the same
        /// value does nothing. Overriding that method changes what this setter does.
        /// </summary>
        public virtual bool IPSettingsEnable
        {
            get
            {
                return m_IPSettingsEnable;
            }
            set
            {
                v_UpdateIPSettingsEnable(value);
            }
        }
        public bool DnsDhcpEnable
        {
            get { return m_DnsDhcpEnable; }
        }

        public bool WinDhcpEnable
        {
            get { return m_WinDhcpEnable; }
        }

        #endregion NetworkAdapter Public Properties
        #region NetworkAdapter Public Commands
        /// <summary>
        /// Acts only when _Enable differs from the current state. Enabling builds the COM services
        /// named _Name under _ParentId. Disabling clears the flag, after which m_DiagCreateSvcs
        /// returns at once. Objects created earlier stay in place until m_DiagRelease runs from
        /// Dispose.
        /// </summary>
        public void Diagnostics(bool _Enable, double _ParentId, string _Name)
        {
            if(m_DiagnosticsEnabled != _Enable)
            { 
                m_DiagnosticsEnabled = _Enable;
                m_DiagCreateSvcs(_Name, _ParentId);
            }
        }

        /// <summary>
        /// Forwards to v_Cmnd_SetIPConfig, which is empty in this class. Any exception becomes a
        /// logged and traced error message, so the caller never sees a failure.
        /// </summary>
        public void Cmnd_SetIPConfig(bool _DhcpEnable, IPAddress _IPAddress, IPAddress _Subnet, IPAddress _Gateway)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_SetIPConfig(_DhcpEnable, _IPAddress, _Subnet, _Gateway);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_SetIPConfig() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Forwards the gateway list to v_Cmnd_ChangeGateways. A failure in the hook is only logged
        /// and traced.
        /// </summary>
        public void Cmnd_ChangeGateways(IEnumerable<IPAddress> _Gateways)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_ChangeGateways(_Gateways);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_ChangeGateways() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            };
        }

        /// <summary>
        /// Returns the list object held in m_Gateways, not a copy. v_UpdateGateways swaps the
        /// reference, so a list handed out earlier keeps its old contents, and a caller must call
        /// again to see a newer list.
        /// </summary>
        public IEnumerable<IPAddress> GetGateways()
        {
            string DiagMsg;
            var result = new List<IPAddress>();
            try
            {
                result = m_Gateways;
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("GetGateways() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return result;
        }

        /// <summary>
        /// Forwards the DHCP choice for DNS servers to v_Cmnd_SetDnsServerConfig. Exceptions are
        /// logged and traced.
        /// </summary>
        public void Cmnd_SetDnsServerConfig(bool _DhcpEnable)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_SetDnsServerConfig(_DhcpEnable);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_SetDnsServerConfig() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Forwards the DNS server list to v_Cmnd_ChangeDnsServers, with the same exception
        /// handling as the other commands.
        /// </summary>
        public void Cmnd_ChangeDnsServers(IEnumerable<IPAddress> _DnsServers)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_ChangeDnsServers(_DnsServers);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_ChangeDnsServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Returns the list object in m_DnsServers itself. It is replaced, not changed in place,
        /// when v_UpdateDnsServers sees a new sequence.
        /// </summary>
        public IEnumerable<IPAddress> GetDnsServers()
        {
            string DiagMsg;
            var result = new List<IPAddress>();
            try
            {
                result = m_DnsServers;
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("GetDnsServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return result;
        }

        /// <summary>
        /// Forwards the WIN DHCP choice to v_Cmnd_SetWinServerConfig. Exceptions are logged and
        /// traced.
        /// </summary>
        public void Cmnd_SetWinServerConfig(bool _DhcpEnable)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_SetWinServerConfig(_DhcpEnable);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_SetWinServerConfig() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Forwards the WIN server list to v_Cmnd_ChangeWinServers.
        /// </summary>
        public void Cmnd_ChangeWinServers(IEnumerable<IPAddress> _WinServers)
        {
            string DiagMsg;
            try
            { 
                v_Cmnd_ChangeWinServers(_WinServers);
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("Cmnd_ChangeWinServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        /// <summary>
        /// Returns the list object held in m_WinServers, as the other Get methods do.
        /// </summary>
        public IEnumerable<IPAddress> GetWinServers()
        {
            string DiagMsg;
            var result = new List<IPAddress>();
            try
            {
                result = m_WinServers;
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("GetWinServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return result;
        }

        /// <summary>
        /// Calls the v_IssueCommands hook, which is empty here, inside the usual exception logging.
        /// </summary>
        public void IssueCommands()
        {
            string DiagMsg;
            try
            {
                v_IssueCommands();
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("IssueCommands() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
        }

        public string IPAddress_ListToString(List<IPAddress> _ListToConvert)
        {
            string DiagMsg;
            // Despite its name, this becomes true after the first address is written, and it makes
            // every later address get a leading comma.
            bool FirstItem = false;
            string result = "";
            try
            {
                foreach (IPAddress EachIPAddress in _ListToConvert)
                {
                    if (!FirstItem)
                    {
                        result += string.Format("{0}", EachIPAddress);
                        FirstItem = true;
                    }
                    else
                    {
                        result += string.Format(",{0}", EachIPAddress);
                    }
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("IPAddress_ListToString() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return result;
        }

        public List<IPAddress> IPAddress_StringToList(string _StringToConvert)
        {
            string DiagMsg;
            var result = new List<IPAddress>();
            try
            {
                var entries = _StringToConvert.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string Each in entries)
                {
                    result.Add(IPAddress.Parse(Each));
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("IPAddress_StringToList() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return result;
        }
        #endregion NetworkAdapter Public Commands

        #region NetworkAdapter For Implementors
        /// <summary>
        /// Command hooks, empty in this class. On a plain NetworkAdapter every Cmnd_ call and
        /// IssueCommands do nothing. Exceptions thrown by overrides are caught in the public
        /// wrappers.
        /// </summary>
        protected virtual void v_Cmnd_SetIPConfig(bool _DhcpEnable, IPAddress _IPAddress, IPAddress _Subnet, IPAddress _Gateway) { }
        protected virtual void v_Cmnd_ChangeGateways(IEnumerable<IPAddress> _Gateways) { }
        protected virtual void v_Cmnd_SetDnsServerConfig(bool _DhcpEnable) { }
        protected virtual void v_Cmnd_ChangeDnsServers(IEnumerable<IPAddress> _DnsServers) { }
        protected virtual void v_Cmnd_SetWinServerConfig(bool _DhcpEnable) { }
        protected virtual void v_Cmnd_ChangeWinServers(IEnumerable<IPAddress> _WinServers) { }
        protected virtual void v_IssueCommands() { }
        /// <summary>
        /// Pattern shared by the v_Update methods: compare with the stored value, store it, raise
        /// the event on a new thread, mirror it to diagnostics, log it, and return true. The method
        /// returns false when the value is unchanged or a step throws. After a throw, the field may
        /// already hold the new value.
        /// </summary>
        protected virtual bool v_UpdateOperationalStatus(OperationalStatus _OperationalStatus)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (m_OperationalStatus != _OperationalStatus)
                {
                    m_OperationalStatus = _OperationalStatus;
                    // The args are built on the calling thread from the value just stored, so the
                    // event reports this change even if another update lands before the worker
                    // runs. Each change gets its own thread, so handlers for two quick changes can
                    // run in either order.
                    new Thread(new ParameterizedThreadStart(e_OperationalStatusChange)).Start(new EventArgsOperationalStatusChange(m_Id, m_Name, m_OperationalStatus));
                    m_DiagSetProperty((int)enumDiagProps.DP_OPERATIONAL_STATUS, m_OperationalStatus.ToString());
                    DiagMsg = string.Format("v_UpdateOperationalStatus() change to {0}", m_OperationalStatus.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateOperationalStatus() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }

        /// <summary>
        /// IPAddress.Equals compares address family and bytes. The same address parsed twice counts
        /// as unchanged and returns false.
        /// </summary>
        protected virtual bool v_UpdateIPAddress(IPAddress _IPAddress)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_IPAddress.Equals(_IPAddress))
                {
                    m_IPAddress = _IPAddress;
                    new Thread(new ParameterizedThreadStart(e_IPAddressChange)).Start(new EventArgsIPAddressChange(m_Id, m_Name, m_IPAddress));
                    m_DiagSetProperty((int)enumDiagProps.DP_IP_ADDRESS, m_IPAddress.ToString());
                    DiagMsg = string.Format("v_UpdateIPAddress() change to {0}", m_IPAddress.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateIPAddress() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }

        /// <summary>
        /// Same compare-and-notify steps as v_UpdateIPAddress, applied to the mask and
        /// DP_SUBNET_MASK.
        /// </summary>
        protected virtual bool v_UpdateSubnetMask(IPAddress _SubnetMask)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_SubnetMask.Equals(_SubnetMask))
                {
                    m_SubnetMask = _SubnetMask;
                    new Thread(new ParameterizedThreadStart(e_SubnetMaskChange)).Start(new EventArgsSubnetMaskChange(m_Id, m_Name, m_SubnetMask));
                    m_DiagSetProperty((int)enumDiagProps.DP_SUBNET_MASK, m_SubnetMask.ToString());
                    DiagMsg = string.Format("v_UpdateSubnetMask() change to {0}", m_SubnetMask.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateSubnetMask() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        /// <summary>
        /// SequenceEqual compares in order, so [A, B] after [B, A] counts as a change. The caller's
        /// list is stored by reference, not copied. A null argument makes SequenceEqual throw
        /// ArgumentNullException, which is logged, and false is returned.
        /// </summary>
        protected virtual bool v_UpdateGateways(List<IPAddress> _Gateways)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_Gateways.SequenceEqual(_Gateways))
                {
                    m_Gateways = _Gateways;
                    DiagMsg = string.Format("v_UpdateGateways() count = {0} gateways", m_Gateways.Count());
                    // Builds one message with each gateway on its own line, separated by a
                    // carriage return.
                    foreach (IPAddress Each in _Gateways)
                    {
                        DiagMsg += (string.Format("\rGateway = {0}", Each.ToString()));
                    }
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);

                    // The list event and the default gateway event start on separate threads, so
                    // subscribers cannot rely on which arrives first.
                    new Thread(new ParameterizedThreadStart(e_GatewaysChange)).Start(new EventArgsGatewaysChange(m_Id, m_Name, m_Gateways));
                    if (m_Gateways.Count() >= 1)
                    {
                        v_UpdateDefaultGateway(_Gateways[0]);
                    }
                    else
                    {
                        // An empty list resets the default gateway to 0.0.0.0. No event fires if
                        // it already was 0.0.0.0.
                        v_UpdateDefaultGateway(IPAddress.Parse("0.0.0.0"));
                    }
                    // True reports the list change even when the default gateway stayed the same.
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateGateways() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        /// <summary>
        /// Called both by derived classes and by v_UpdateGateways. Calling it directly sets a
        /// default gateway that need not match m_Gateways[0].
        /// </summary>
        protected virtual bool v_UpdateDefaultGateway(IPAddress _DefaultGateway)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_DefaultGateway.Equals(_DefaultGateway))
                {
                    m_DefaultGateway = _DefaultGateway;
                    new Thread(new ParameterizedThreadStart(e_DefaultGatewayChange)).Start(new EventArgsDefaultGatewayChange(m_Id, m_Name, m_DefaultGateway));
                    m_DiagSetProperty((int)enumDiagProps.DP_DEFAULT_GATEWAY, m_DefaultGateway.ToString());
                    DiagMsg = string.Format("v_UpdateDefaultGateway() change to {0}", m_DefaultGateway.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateDefaultGateway() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        /// <summary>
        /// Flips m_DhcpEnable only when the value differs, then notifies on a new thread and
        /// mirrors to DP_DHCP_ENABLE.
        /// </summary>
        protected virtual bool v_UpdateDhcpEnable(bool _DhcpEnable)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            {
                if (!m_DhcpEnable.Equals(_DhcpEnable))
                {
                    m_DhcpEnable = _DhcpEnable;
                    new Thread(new ParameterizedThreadStart(e_DhcpEnableChange)).Start(new EventArgsDhcpEnableChange(m_Id, m_Name, m_DhcpEnable));
                    m_DiagSetProperty((int)enumDiagProps.DP_DHCP_ENABLE, m_DhcpEnable.ToString());
                    DiagMsg = string.Format("v_UpdateDhcpEnable() change to {0}", m_DhcpEnable.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateDhcpEnable() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }

        /// <summary>
        /// Also reached through the IPSettingsEnable setter. The event args are built from the
        /// parameter, which equals the field just assigned.
        /// </summary>
        protected virtual bool v_UpdateIPSettingsEnable(bool _IPSettingsEnable)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            {
                if (!m_IPSettingsEnable.Equals(_IPSettingsEnable))
                {
                    m_IPSettingsEnable = _IPSettingsEnable;
                    new Thread(new ParameterizedThreadStart(e_IPSettingsEnableChanged)).Start(new EventArgsIPSettingsEnableChange(m_Id, m_Name, _IPSettingsEnable));
                    m_DiagSetProperty((int)enumDiagProps.DP_IP_SETTINGS_ENABLE, m_IPSettingsEnable.ToString());
                    DiagMsg = string.Format("v_UpdateIPSettingsEnable() change to {0}", m_IPSettingsEnable.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateIPSettingsEnable() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }

        /// <summary>
        /// Same in-order comparison and by-reference storage as v_UpdateGateways. The list goes
        /// only into a log message, with no diagnostics property, and there is no derived single
        /// value.
        /// </summary>
        protected virtual bool v_UpdateDnsServers(List<IPAddress> _DnsServers)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_DnsServers.SequenceEqual(_DnsServers))
                {
                    m_DnsServers = _DnsServers;
                    DiagMsg = string.Format("v_UpdateDnsServers() count = {0} DNS server(s)", m_DnsServers.Count());
                    foreach(IPAddress Each in m_DnsServers)
                    {
                        DiagMsg += (string.Format("\rDNS server = {0}", Each.ToString()));
                    }
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    new Thread(new ParameterizedThreadStart(e_DnsServersChange)).Start(new EventArgsDnsServersChange(m_Id, m_Name, m_DnsServers));
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateDnsServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        /// <summary>
        /// Compare-and-notify for the flag for DNS servers from DHCP, mirrored to
        /// DP_DNS_DHCP_ENABLE.
        /// </summary>
        protected virtual bool v_UpdateDnsDhcpEnable(bool _DnsDhcpEnable)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            {
                if (!m_DnsDhcpEnable.Equals(_DnsDhcpEnable))
                {
                    m_DnsDhcpEnable = _DnsDhcpEnable;
                    new Thread(new ParameterizedThreadStart(e_DnsDhcpEnableChange)).Start(new EventArgsDnsDhcpEnableChange(m_Id, m_Name, m_DnsDhcpEnable));
                    m_DiagSetProperty((int)enumDiagProps.DP_DNS_DHCP_ENABLE, m_DnsDhcpEnable.ToString());
                    DiagMsg = string.Format("v_UpdateDnsDhcpEnable() change to {0}", m_DnsDhcpEnable.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateDnsDhcpEnable() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        /// <summary>
        /// Same pattern as v_UpdateDnsServers, except that the event thread starts before the log
        /// message is built, so handlers may run while it is being formatted.
        /// </summary>
        protected virtual bool v_UpdateWinServers(List<IPAddress> _WinServers)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_WinServers.SequenceEqual(_WinServers))
                {
                    m_WinServers = _WinServers;
                    new Thread(new ParameterizedThreadStart(e_WinServersChange)).Start(new EventArgsWinServersChange(m_Id, m_Name, m_WinServers));
                    DiagMsg = string.Format("v_UpdateWinServers() count = {0} WIN server(s)", m_WinServers.Count());
                    foreach (IPAddress Each in m_WinServers)
                    {
                        DiagMsg += (string.Format("\rWIN server = {0}", Each.ToString()));
                    }
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateWinServers() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }

        /// <summary>
        /// Compare-and-notify for the WIN DHCP flag, mirrored to DP_WIN_DHCP_ENABLE.
        /// </summary>
        protected virtual bool v_UpdateWinDhcpEnable(bool _WinDhcpEnable)
        {
            string DiagMsg;
            bool bStatusUpdate = false;
            try
            { 
                if (!m_WinDhcpEnable.Equals(_WinDhcpEnable))
                {
                    m_WinDhcpEnable = _WinDhcpEnable;
                    new Thread(new ParameterizedThreadStart(e_WinDhcpEnableChange)).Start(new EventArgsWinDhcpEnableChange(m_Id, m_Name, m_WinDhcpEnable));
                    m_DiagSetProperty((int)enumDiagProps.DP_WIN_DHCP_ENABLE, m_WinDhcpEnable.ToString());
                    DiagMsg = string.Format("v_UpdateWinDhcpEnable() change to {0}", m_WinDhcpEnable.ToString());
                    m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg, false);
                    bStatusUpdate = true;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("v_UpdateWinDhcpEnable() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return bStatusUpdate;
        }
        #endregion NetworkAdapter For Implementors

        #region NetworkAdapter Diagnostics
        /// <summary>
        /// Connects to the diagnostics COM service, publishes the property set and starts a
        /// one-second timer. It returns Success only when a diagnostics object was obtained.
        /// Otherwise it returns Failure and leaves diagnostics inert.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            string DiagMsg;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled)
                {
                    // The class id and interface id passed to CoGetClassObject come from the GUID
                    // attributes of the interop types.
                    Guid Clsid = typeof(BraviVik.DiagCollectionClass).GUID;
                    Guid IId_IClassFactory = typeof(BraviVik.DiagCollectionFactory).GUID;
                    Guid IId_CIClassFactory = typeof(BraviVik.DiagCollectionFactoryClass).GUID;
                    IntPtr pClassObject;
                    pClassObject = IntPtr.Zero;
                    // Success here is judged only by whether a pointer came back. The HRESULT kept
                    // in PossibleNull decides nothing below.
                    int PossibleNull = CoGetClassObject(ref Clsid, (uint)4, IntPtr.Zero, ref IId_IClassFactory, out pClassObject);
                    if (pClassObject != IntPtr.Zero)
                    {
                        // GetObjectForIUnknown takes its own reference for the runtime wrapper, so
                        // the raw reference from CoGetClassObject is released at once. The wrapper
                        // keeps the factory alive until ReleaseComObject in m_DiagRelease.
                        m_DiagFactory = (BraviVik.DiagCollectionFactory)Marshal.GetObjectForIUnknown(pClassObject);
                        Marshal.Release(pClassObject);
                        if (null != m_DiagFactory)
                        {
                            // Creates this adapter's node under _DiagParentId. m_DiagId and
                            // m_DiagObject are filled through the ref arguments.
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (null != m_DiagObject)
                            {
                                // Properties are added before the timer starts, so an override of
                                // m_OnDiagTimerElapsed can set them from its first tick.
                                m_DiagCreateProperties();
                                // Fires every 1000 ms and repeats, since AutoReset is left at its
                                // default. Elapsed runs on thread-pool threads, so ticks can
                                // overlap each other or v_Update calls.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                RetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("NetworkManager::m_DiagCreateSvcs() catch (Exception) = {0}", E.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, true);
            }
            return RetCode;
        }

        /// <summary>
        /// Teardown order: stop the timer, release the node id through the factory, shut the object
        /// down, drop both COM references, then clear the fields. If any step throws, the remaining
        /// steps are skipped and the error is only logged.
        /// </summary>
        protected void m_DiagRelease()
        {
            string DiagMsg;
            try
            { 
                if (null != m_DiagObject)
                {
                    // Stopping the timer first means no new tick starts while the object is being
                    // torn down.
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    // Clearing these makes every diagnostics helper a no-op and makes a second
                    // call skip the teardown.
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception E)
            {
                DiagMsg = string.Format("NetworkManager::m_DiagRelease() catch (Exception) = {0}", E.Message);
                // Passes false for tracing, so this error reaches only a diagnostics object if one
                // is still set.
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg, false);
            }
        }

        /// <summary>
        /// The adds run in the same order as enumDiagProps: Diag Ctr is 0, Type is 1, and so on to
        /// IP Settings Changing at 14. m_DiagSetProperty uses those enum values as indexes, so
        /// reordering one without the other sends updates to the wrong property.
        /// </summary>
        protected virtual void m_DiagCreateProperties()
        {
            // PropIdx is passed by ref to each add, and the diagnostics object may update it.
            int PropIdx = 0;
            if (null != m_DiagObject)
            {
                m_DiagObject.AddObjectProperty(ref PropIdx, "Diag Ctr", m_DiagCtr);
                m_DiagObject.AddObjectProperty(ref PropIdx, "Type", m_Type.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "Id", m_Id.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "Name", m_Name);
                m_DiagObject.AddObjectProperty(ref PropIdx, "Description", m_Description);
                m_DiagObject.AddObjectProperty(ref PropIdx, "MAC Address", m_MacAddress.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "Operational Status", m_OperationalStatus.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "DHCP Enable", m_DhcpEnable.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "IP Address", m_IPAddress.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "Subnet Mask", m_SubnetMask.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "Default Gateway", m_DefaultGateway.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "DNS DHCP Enable", m_DnsDhcpEnable.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "WIN DHCP Enable", m_WinDhcpEnable.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "IP Settings Enable", m_IPSettingsEnable.ToString());
                m_DiagObject.AddObjectProperty(ref PropIdx, "IP Settings Changing", m_IPSettingsChanging.ToString());
            }
        }

        /// <summary>
        /// No-op until m_DiagCreateSvcs has produced an object. The index comes from enumDiagProps,
        /// and callers pass values as strings from ToString.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            if (null != m_DiagObject)
            {
                m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
            }
        }
        /// <summary>
        /// The two outputs are independent. Error paths pass true, so they reach Trace even without
        /// diagnostics, while Info messages pass false and are dropped when no object exists. For
        /// example, a failing hook traces "NetworkAdapter::Cmnd_SetIPConfig() catch (Exception) = "
        /// followed by the exception message.
        /// </summary>
        protected virtual void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace = false)
        {
            if(null != m_DiagObject)
            {
                m_DiagObject.SendDiagMsg(0.0, (int)_MsgType, _Msg);
            }
            if(_bTrace)
            {
                string SS =string.Format("NetworkAdapter::{0}", _Msg);
                System.Diagnostics.Trace.WriteLine(SS);
            }
        }

        #endregion NetworkAdapter Diagnostics
    }
}
