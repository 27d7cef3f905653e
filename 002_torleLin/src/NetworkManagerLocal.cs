/*
 * Keeps a process-wide table of the local wired and wireless adapters, keyed by Guid, in step with
 * the operating system's interface list, and fans discovery messages out to every adapter while
 * funnelling their responses back through one worker thread. i_Initialize starts the adapter
 * thread; its first wake creates the WlanClient and scans, and later NetworkChange events and
 * adapter refresh requests wake it to rescan. i_DiscoverEnable starts a second thread that drains
 * a queue filled by adapter callbacks and raises OnDiscoverResponseMsgHandler once per response.
 * Both threads block on arrays of AutoResetEvents indexed by the enums below, and Dispose signals
 * Exit on each and joins it before disposing adapters. Diagnostics go to an optional COM object
 * once i_Diagnostics creates one, and to Trace when a message asks for it.
 */
using BraviVik;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using _calnoTo.NetworkAdapters;
using NetworkAdapterApi;
using ManagedWifi;
using System.Net.NetworkInformation;
using _calnoTo.ReturnCodes;
using _calnoTo.Diagnostics;
using System.Runtime.InteropServices;
using _calnoTo.DiscoveryMessages;
using System.Timers;

// The tests start network managers of their own, as LocalComputer starts the shared one.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace _torleLin
{
    /// <summary>
    /// Internal, so only this assembly and the Tests assembly named above can use it; the
    /// constructor is public, so Instance gives a shared object but other instances can still be
    /// built.
    /// </summary>
    internal class NetworkManagerLocal
    {
        /// <summary>
        /// volatile makes a thread that reads a non-null value here in Instance's unlocked check
        /// see the finished object.
        /// </summary>
        static volatile NetworkManagerLocal m_Instance = null;
        static object m_InstanceLock = new Object();

        /// <summary>
        /// Raised on a new thread for each scan that adds or removes an adapter, and not raised
        /// once Shutdown has run.
        /// </summary>
        public event EventHandler OnNetworkAdaptersChangedHandler;

        /// <summary>
        /// Raised from the discovered-engines thread, one call per queued response, in the order
        /// the responses were enqueued.
        /// </summary>
        internal event DiscoverResponseMsgEventHandler OnDiscoverResponseMsgHandler;

        /// <summary>
        /// The values are used as property indexes, and m_DiagCreateProperties adds "Diag Ctr" and
        /// then "Discovery" without using the returned index, so this order must stay the same as
        /// that one.
        /// </summary>
        enum enumDiagProps
        {
            DP_CTR,
            DP_DISCOVER,

            NUM_DIAG_PROPS
        }
        /// <summary>
        /// Values are positions in m_DiscoveredEnginesWO. WaitHandle.WaitAny returns the lowest
        /// signalled index, so Exit wins when both events are set.
        /// </summary>
        internal enum enumDiscoveredEnginesEvents
        {
            Exit,
            Process,

            NumEvents
        }
        /// <summary>
        /// Positions in m_NetworkAdapterWO; Exit at index 0 takes priority over the three events
        /// that trigger a scan.
        /// </summary>
        enum enumNetworkAdapterEvents
        {
            Exit,
            Start,
            Immediate,
            Delay,

            NumEvents
        }

        /// <summary>
        /// Values are NetworkAdapterLocalEx objects made in m_NetworkAdaptersUpdate, which the
        /// discovery loops cast back to. The dictionary is also the lock that keeps scans, lookups
        /// and discovery fan-out from overlapping.
        /// </summary>
        private Dictionary<Guid, NetworkAdapterLocal> m_NetWorkAdapters;
        /// <summary>
        /// Created on the adapter thread when it handles Start, so it stays null until that first
        /// wake; m_IsWlanAdapter treats null as no wireless interfaces.
        /// </summary>
        private WlanClient m_WlanClient;
        /// <summary>
        /// Set by Shutdown and checked only before raising the two public events; the worker
        /// threads do not read it.
        /// </summary>
        private bool m_Shutdown;

        private Thread m_DiscoveredEnginesThread;
        private AutoResetEvent[] m_DiscoveredEnginesWO;
        /// <summary>
        /// Created just before the discovered-engines thread and also used as its own lock; the
        /// response handler drops responses while this is null.
        /// </summary>
        private Queue<EventArgsDiscoverResponseMsg> m_DiscoveredEnginesQueue;

        /// <summary>
        /// Set by i_DiscoverEnable and never cleared here. It gates the request, add and issue
        /// methods and decides whether adapters found later are wired for discovery.
        /// </summary>
        private bool m_bDiscover;
        enumDiscoverBroadcast m_DiscoverBroadcast;

        private Thread m_NetworkAdapterThread;
        private AutoResetEvent[] m_NetworkAdapterWO;

        private bool m_DiagnosticsEnabled;
        /// <summary>
        /// Filled by DiagObjectCreate and handed to each new adapter as its parent diagnostics id.
        /// </summary>
        double m_DiagId;
        private System.Timers.Timer m_DiagTimer;
        private DiagCollectionFactory m_DiagFactory;
        VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Incremented by the diagnostics timer and published as DP_CTR.
        /// </summary>
        int m_DiagCtr;

        /// <summary>
        /// Builds only the dictionary; the threads, WlanClient and diagnostics are created later by
        /// i_Initialize, i_DiscoverEnable and i_Diagnostics.
        /// </summary>
        public NetworkManagerLocal()
        {
            string Msg;
            try {
                m_NetWorkAdapters = new Dictionary<Guid, NetworkAdapterLocal>();
            }
            catch (Exception e) {
                Msg = string.Format("NetworkManagerLocal() catch (Exception e)\n{0}", e.ToString());
                // No diagnostics object can exist yet, so this message reaches Trace only.
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Sets the flag that silences both public events and passes Shutdown to every adapter; the
        /// threads keep running until Dispose.
        /// </summary>
        internal virtual void Shutdown()
        {
            m_Shutdown = true;
            if (m_NetWorkAdapters != null) {
                foreach (var NetWorkAdapter in m_NetWorkAdapters.Values) {
                    NetWorkAdapter.Shutdown();
                }
            }
        }
        internal virtual void Dispose()
        {
            string Msg;
            try {
                m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() ENTER", true);

                // Stopping the response thread first means no response is dispatched while
                // adapters are disposed.
                m_DiscoveredEnginesRelease();
                // Stopping the adapter thread before the loop below means no scan changes the
                // dictionary while it is being enumerated.
                m_NetworkAdpaterRelease();
                if (m_NetWorkAdapters != null) {
                    foreach (var NetWorkAdapter in m_NetWorkAdapters.Values) {
                        NetWorkAdapter.Dispose();
                    }
                }
                m_WlanClient.Dispose();

                // Diagnostics are released last so the steps above can still log to the COM
                // object; an exception in any earlier step skips the rest and is logged instead.
                m_DiagRelease();

                m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() LEAVE", true);
            }
            catch (Exception e) {
                Msg = string.Format("Dispose() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Only enqueues and signals, so the adapter raising the callback is not held up by
        /// subscribers. Process is an AutoResetEvent, so several Sets before the worker wakes give
        /// a single wake, which is why t_DiscoveredEngines drains the whole queue each time.
        /// </summary>
        private void m_OnDiscoverResponseMsgHandler(object _Sender, EventArgsDiscoverResponseMsg _Event)
        {
            try {
                if (m_DiscoveredEnginesQueue != null) {
                    lock (m_DiscoveredEnginesQueue) {
                        m_DiscoveredEnginesQueue.Enqueue(_Event);
                        m_DiscoveredEnginesWO[(int)enumDiscoveredEnginesEvents.Process].Set();
                    }
                }
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Both NetworkChange handlers set Immediate, so the rescan starts without the Delay sleep.
        /// </summary>
        protected void m_OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            string Msg = string.Format("OnNetworkAvailabilityChanged() network {0}", e.IsAvailable.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, Msg, true);
            m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Immediate].Set();
        }
        private void m_OnNetworkAddressChanged(object sender, EventArgs e)
        {
            m_DiagSendMsg(enumDiagMsgType.Info, "m_OnNetworkAddressChanged() called", false);
            m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Immediate].Set();
        }
        /// <summary>
        /// Publishes the counter before incrementing it: with m_DiagCtr at 0, the first tick sets
        /// DP_CTR to 0 and leaves the counter at 1.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_DiagObject != null) {
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
            }
        }
        /// <summary>
        /// Uses Delay, so the adapter thread sleeps 250 ms before rescanning after an adapter asks
        /// for a refresh.
        /// </summary>
        private void m_OnRequestNetworkAdapterRefreshHandler(object sender, EventArgs e)
        {
            m_DiagSendMsg(enumDiagMsgType.Info, "m_OnRequestNetworkAdapterRefreshHandler() called", false);
            m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Delay].Set();
        }
        /// <summary>
        /// Called directly by t_DiscoveredEngines with each dequeued item; subscriber exceptions
        /// are logged so they do not end the worker loop.
        /// </summary>
        private void e_DiscoverResponseMsg(object _Param)
        {
            string Msg;
            try {
                if ((OnDiscoverResponseMsgHandler != null) && (!m_Shutdown)) {
                    OnDiscoverResponseMsgHandler(this, (EventArgsDiscoverResponseMsg)_Param);
                }
            }
            catch (Exception e) {
                Msg = string.Format("e_DiscoverResponseMsg() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Used as the start method of a new thread in m_NetworkAdaptersUpdate, so subscribers run
        /// outside the dictionary lock and off the adapter thread.
        /// </summary>
        private void e_NetworkAdaptersChanged()
        {
            string Msg;
            try {
                if ((OnNetworkAdaptersChangedHandler != null) && (!m_Shutdown)) {
                    OnNetworkAdaptersChangedHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception e) {
                Msg = string.Format("e_NetworkAdaptersChanged() EXCEPTION = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Double-checked locking: the unlocked read skips the lock once the object exists, and the
        /// second read inside the lock stops two threads from each creating one.
        /// </summary>
        public static NetworkManagerLocal Instance
        {
            get
            {
                if (m_Instance == null) {
                    lock (m_InstanceLock) {
                        if (m_Instance == null) {
                            m_Instance = new NetworkManagerLocal();
                        }
                    }
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// Used by m_DiagCreateSvcs to get the class factory for the diagnostics COM object.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// Acts only when the flag changes. Enabling creates the diagnostics services; disabling
        /// stores false, and m_DiagCreateSvcs then returns Failure without creating anything.
        /// </summary>
        internal void i_Diagnostics(bool _Enable, double _ParentId)
        {
            if (m_DiagnosticsEnabled != _Enable) {
                m_DiagnosticsEnabled = _Enable;
                if (m_DiagCreateSvcs("Network Manager Local", _ParentId) == enumRetCodes.Success) {
                    m_DiagSendMsg(enumDiagMsgType.Info, "Diagnostics() called", false);
                }
            }
        }
        /// <summary>
        /// Starts the adapter thread; a second call does nothing because m_NetworkAdpaterCreate
        /// checks whether the thread already exists.
        /// </summary>
        internal void i_Initialize()
        {
            m_NetworkAdpaterCreate();
        }
        /// <summary>
        /// Copies the values under the lock, so the caller can walk the array while the adapter
        /// thread changes the dictionary; the elements are the live adapter objects.
        /// </summary>
        internal NetworkAdapter[] i_NetworkAdaptersGet()
        {
            NetworkAdapter[] NetworkAdapters;
            lock (m_NetWorkAdapters) {
                NetworkAdapters = m_NetWorkAdapters.Values.ToArray();
            }
            return NetworkAdapters;
        }
        /// <summary>
        /// Compares each adapter's Id instead of using a dictionary lookup and returns null when no
        /// adapter matches.
        /// </summary>
        internal NetworkAdapter i_NetworkAdapterGet(Guid _Id)
        {
            lock (m_NetWorkAdapters) {
                foreach (var NetworkAdapter in m_NetWorkAdapters.Values) {
                    if (NetworkAdapter.Id == _Id) {
                        return NetworkAdapter;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The first call creates the queue and the response thread; every call then rewires the
        /// adapters present now. Removing the handler before adding it leaves exactly one
        /// subscription even if this runs more than once, because removing an absent handler does
        /// nothing. Returns true unless something throws.
        /// </summary>
        internal bool i_DiscoverEnable(enumDiscoverBroadcast _DiscoverBroadcast)
        {
            string Msg;
            bool bRet = false;
            try {
                m_bDiscover = true;
                m_DiscoverBroadcast = _DiscoverBroadcast;
                m_DiagSetProperty((int)enumDiagProps.DP_DISCOVER, m_bDiscover.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, "DiscoverEnable() called", false);
                if (m_DiscoveredEnginesThread == null) {
                    // The queue is created before handlers are wired below, so the handler's null
                    // check passes for the first response.
                    m_DiscoveredEnginesQueue = new Queue<EventArgsDiscoverResponseMsg>();
                    m_DiscoveredEnginesCreate();
                }
                if (m_NetWorkAdapters != null) {
                    lock (m_NetWorkAdapters) {
                        foreach (NetworkAdapterLocalEx NetworkAdapter in m_NetWorkAdapters.Values) {
                            NetworkAdapter.OnDiscoverResponseMsgHandler -= m_OnDiscoverResponseMsgHandler;
                            NetworkAdapter.OnDiscoverResponseMsgHandler += m_OnDiscoverResponseMsgHandler;
                            NetworkAdapter.i_DiscoverEnable(m_DiscoverBroadcast);
                        }
                    }
                }
                bRet = true;
            }
            catch (Exception e) {
                Msg = string.Format("DiscoverEnable() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
            return bRet;
        }
        /// <summary>
        /// Sends a request through every adapter only after discovery is enabled; holding the lock
        /// keeps the set fixed during the loop.
        /// </summary>
        internal void i_DiscoverRequestMsg()
        {
            string Msg;
            try {
                if ((m_bDiscover) && (m_NetWorkAdapters != null)) {
                    lock (m_NetWorkAdapters) {
                        foreach (NetworkAdapterLocalEx NetworkAdapter in m_NetWorkAdapters.Values) {
                            NetworkAdapter.i_DiscoverRequestMsg();
                        }
                    }
                }
            }
            catch (Exception e) {
                Msg = string.Format("DiscoverMessage() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
            }
        }
        /// <summary>
        /// Returns false when discovery is not enabled or something throws, and true otherwise,
        /// even with no adapters.
        /// </summary>
        internal bool i_DiscoverIPCmndAddMsg(DiscoverIPCmndAddMsg _DiscoverIPCmndAddMsg)
        {
            string Msg;
            bool bRet = false;
            try {
                if (m_bDiscover) {
                    m_DiagSendMsg(enumDiagMsgType.Info, "i_DiscoverIPCmndAddMsg() called", false);
                    if (m_NetWorkAdapters != null) {
                        lock (m_NetWorkAdapters) {
                            foreach (NetworkAdapterLocalEx NetworkAdapter in m_NetWorkAdapters.Values) {
                                NetworkAdapter.i_DiscoverIPCmndAddMsg(_DiscoverIPCmndAddMsg);
                            }
                        }
                    }
                    bRet = true;
                }
            }
            catch (Exception e) {
                Msg = string.Format("DiscoverMessage() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
            }
            return bRet;
        }
        /// <summary>
        /// Same pattern as i_DiscoverIPCmndAddMsg: false unless discovery is enabled, and the
        /// message goes to every adapter under the lock.
        /// </summary>
        internal bool i_DiscoverIPCmndIssueMsg(DiscoverIPCmndIssueMsg _DiscoverIPCmndIssueMsg)
        {
            string Msg;
            bool bRet = false;
            try {
                if (m_bDiscover) {
                    m_DiagSendMsg(enumDiagMsgType.Info, "i_DiscoverIPCmndIssueMsg() called", false);
                    if (m_NetWorkAdapters != null) {
                        lock (m_NetWorkAdapters) {
                            foreach (NetworkAdapterLocalEx NetworkAdapter in m_NetWorkAdapters.Values) {
                                NetworkAdapter.i_DiscoverIPCmndIssueMsg(_DiscoverIPCmndIssueMsg);
                            }
                        }
                    }
                    bRet = true;
                }
            }
            catch (Exception e) {
                Msg = string.Format("i_DiscoverIPCmndIssueMsg() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
            }
            return bRet;
        }
        private void m_DiscoveredEnginesCreate()
        {
            try {
                // Both events start unsignalled, so the new thread blocks until a response arrives
                // or Exit is set.
                m_DiscoveredEnginesWO = new AutoResetEvent[(int)enumDiscoveredEnginesEvents.NumEvents];
                m_DiscoveredEnginesWO[(int)enumDiscoveredEnginesEvents.Exit] = new AutoResetEvent(false);
                m_DiscoveredEnginesWO[(int)enumDiscoveredEnginesEvents.Process] = new AutoResetEvent(false);
                m_DiscoveredEnginesThread = new Thread(t_DiscoveredEngines);
                m_DiscoveredEnginesThread.Start();
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Returns only after the thread has ended; clearing the field lets a later
        /// i_DiscoverEnable start a new thread and queue.
        /// </summary>
        private void m_DiscoveredEnginesRelease() 
        {
            if ((m_DiscoveredEnginesThread != null) && (m_DiscoveredEnginesThread.IsAlive)) {
                m_DiscoveredEnginesWO[(int)enumDiscoveredEnginesEvents.Exit].Set();
                m_DiscoveredEnginesThread.Join();
                m_DiscoveredEnginesThread = null;
            }
        }
        /// <summary>
        /// Subscribes to NetworkChange events and starts the thread once; the check on the thread
        /// field makes repeat calls do nothing.
        /// </summary>
        private void m_NetworkAdpaterCreate()
        {
            string Msg;
            try {
                if (m_NetworkAdapterThread == null) {
                    NetworkChange.NetworkAddressChanged += m_OnNetworkAddressChanged;
                    NetworkChange.NetworkAvailabilityChanged += m_OnNetworkAvailabilityChanged;

                    m_NetworkAdapterWO = new AutoResetEvent[(int)enumNetworkAdapterEvents.NumEvents];
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Exit] = new AutoResetEvent(false);
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Immediate] = new AutoResetEvent(false);
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Delay] = new AutoResetEvent(false);
                    // Start is created signalled, so the thread's first WaitAny returns at once
                    // and performs the first scan without any network change.
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Start] = new AutoResetEvent(true);

                    m_NetworkAdapterThread = new Thread(t_NetworkAdapters);
                    m_NetworkAdapterThread.Start();
                }
            }
            catch (Exception e) {
                Msg = string.Format("m_NetworkAdpaterCreate() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, false);
            }
        }
        /// <summary>
        /// Signals Exit and waits for the thread to finish its current pass and leave its loop.
        /// </summary>
        private void m_NetworkAdpaterRelease()
        {
            string Msg;
            try {
                if ((m_NetworkAdapterThread != null) && (m_NetworkAdapterThread.IsAlive)) {

                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Exit].Set();
                    m_NetworkAdapterThread.Join();
                }
            }
            catch (Exception e) {
                Msg = string.Format("m_NetworkAdpaterRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Collects every known adapter that has no Ethernet or Wireless80211 interface with the
        /// same Guid, then disposes and removes them in a second loop, because removing entries
        /// while enumerating Values would throw. Example: known A and B, the system lists only A,
        /// so B is removed and true is returned. An interface whose type is no longer one of those
        /// two counts as removed.
        /// </summary>
        private bool m_NetworkAdaptersRemoved()
        {
            string Msg;
            List<Guid> NetworkInterfacesToDelete = new List<Guid>();
            try {
                lock (m_NetWorkAdapters) {
                    // The interface list is read inside the lock, so it is compared against a
                    // dictionary that cannot change during the comparison.
                    NetworkInterface[] NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var KnownNetWorkInterface in m_NetWorkAdapters.Values) {
                        bool bFound = false;
                        foreach (var NetworkInterface in NetworkInterfaces) {
                            if ((NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                                (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)) {
                                if (KnownNetWorkInterface.Id.Equals(NetworkAdapterLocal.IdToGuid(NetworkInterface.Id))) {
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                        if (!bFound) {
                            NetworkInterfacesToDelete.Add(KnownNetWorkInterface.Id);
                        }
                    }

                    foreach (var delId in NetworkInterfacesToDelete) {
                        NetworkAdapterLocalEx RemovedNetWorkAdapter = (NetworkAdapterLocalEx)m_NetWorkAdapters[delId];
                        Msg = string.Format("m_NetworkAdaptersRemoved() REMOVED NetworkAdapter[{0}] = '{1}', IP = {2}, Type = {3}",
                        RemovedNetWorkAdapter.Id.ToString(), RemovedNetWorkAdapter.Name, RemovedNetWorkAdapter.IPAddress.ToString(),
                        RemovedNetWorkAdapter.Type.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                        RemovedNetWorkAdapter.Dispose();
                        m_NetWorkAdapters.Remove(delId);
                    }
                }
            }
            catch (Exception e) {
                Msg = string.Format("m_NetworkAdaptersRemoved() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
            return (NetworkInterfacesToDelete.Count > 0);
        }
        /// <summary>
        /// Known interfaces get UpdateSettings; unknown ones become new adapters. The change event
        /// is raised once per pass when this pass added an adapter or the removal pass reported
        /// true: with _bRemoved true and nothing new it still fires, while settings updates alone
        /// never raise it.
        /// </summary>
        private void m_NetworkAdaptersUpdate(bool _bRemoved)
        {
            string Msg;
            bool bChanged = _bRemoved;
            try {
                lock (m_NetWorkAdapters) {
                    NetworkInterface[] NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var NetworkInterface in NetworkInterfaces) {
                        if ((NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                            (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)) {

                            var bHasId = false;
                            NetworkAdapterLocalEx NewNetworkAdapter = null;
                            WlanInterface WlanAdapter = null;
                            // NetworkInterface.Id is turned into a Guid (IdToGuid). Both this scan and
                            // m_NetworkAdaptersRemoved key the dictionary by the parsed Guid.
                            Guid Id = NetworkAdapterLocal.IdToGuid(NetworkInterface.Id);

                            // Scans values by Id and then indexes by the same Id, since entries
                            // are stored under each adapter's Id.
                            foreach (var KnownNetWorkInterface in m_NetWorkAdapters.Values) {
                                if (KnownNetWorkInterface.Id == Id) {
                                    m_NetWorkAdapters[Id].UpdateSettings(NetworkInterface);
                                    bHasId = true;
                                    break;
                                }
                            }
                            if (!bHasId) {
                                // Wireless is decided by a match in the WLAN client's interface
                                // list, so an interface reported as Wireless80211 with no WLAN
                                // match becomes Wired.
                                var bIsWlanAdapter = m_IsWlanAdapter(Id, ref WlanAdapter);
                                NetworkAdapterType Type = (bIsWlanAdapter) ? NetworkAdapterType.Wireless  : NetworkAdapterType.Wired;
                                NewNetworkAdapter = new NetworkAdapterLocalEx(Type);
                                NewNetworkAdapter.Diagnostics(m_DiagnosticsEnabled, m_DiagId, NetworkInterface.Name);
                                NewNetworkAdapter.OnRequestNetworkAdapterRefreshHandler += m_OnRequestNetworkAdapterRefreshHandler;

                                // Adapters found after i_DiscoverEnable get the same handler and
                                // broadcast mode here, because that method only reached adapters
                                // present when it ran.
                                if (m_bDiscover) {
                                    NewNetworkAdapter.OnDiscoverResponseMsgHandler += m_OnDiscoverResponseMsgHandler;
                                    NewNetworkAdapter.i_DiscoverEnable(m_DiscoverBroadcast);
                                }

                                NewNetworkAdapter.SetNetworkAdapter(NetworkInterface);
                                if (bIsWlanAdapter) {
                                    NewNetworkAdapter.SetWlanAdapter(WlanAdapter);
                                }

                                // Stored under NewNetworkAdapter.Id; later scans find this entry
                                // only if that equals the Guid computed from NetworkInterface.Id
                                // above. Add throws on a duplicate key, and the catch then skips
                                // the remaining interfaces and the change event.
                                m_NetWorkAdapters.Add(NewNetworkAdapter.Id, NewNetworkAdapter);
                                Msg = string.Format("m_NetworkAdaptersUpdate() FOUND NetworkAdapter[{0}] = '{1}', IP = {2}, Type = {3}",
                                NewNetworkAdapter.Id.ToString(), NewNetworkAdapter.Name, NewNetworkAdapter.IPAddress.ToString(), NewNetworkAdapter.Type.ToString());
                                m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                                bChanged = true;
                            }
                        }
                    }
                }
                if (bChanged) {
                    // Raising on a separate thread keeps subscribers from running inside the
                    // dictionary lock or stalling the adapter thread.
                    Thread thread = new Thread(e_NetworkAdaptersChanged);
                    thread.Start();
                }
            }
            catch (Exception e) {
                Msg = string.Format("m_NetworkAdaptersIterate() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Sets the ref argument only on a match; returns false when the client is null, nothing
        /// matches or enumeration throws.
        /// </summary>
        private bool m_IsWlanAdapter(Guid _NetworkInterfaceId, ref WlanInterface _WlanAdapter)
        {
            string Msg;
            bool bRet = false;
            try {
                if (m_WlanClient != null) {
                    foreach (var WlanInterface in m_WlanClient.Interfaces) {
                        if (WlanInterface.InterfaceGuid == _NetworkInterfaceId) {
                            _WlanAdapter = WlanInterface;
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e) {
                Msg = string.Format("m_IsWlanAdapter() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
            return bRet;
        }

        /// <summary>
        /// On Process, drains the queue until empty: each item is taken under the lock but
        /// dispatched outside it, so adapters can keep enqueueing while subscribers run. Exit ends
        /// the loop.
        /// </summary>
        private void t_DiscoveredEngines()
        {
            bool bExit = false;
            int RetEvent = 0;

            while (!bExit) {

                RetEvent = WaitHandle.WaitAny(m_DiscoveredEnginesWO);

                if (RetEvent == (int)enumDiscoveredEnginesEvents.Process) {
                    while (true) {
                        EventArgsDiscoverResponseMsg _EventArgsDiscoverResponseMsg = null;
                        lock (m_DiscoveredEnginesQueue) {
                            if (m_DiscoveredEnginesQueue.Count() == 0) {
                                break;
                            }
                            _EventArgsDiscoverResponseMsg = m_DiscoveredEnginesQueue.Dequeue();
                        }
                        e_DiscoverResponseMsg(_EventArgsDiscoverResponseMsg);
                    }
                }
                else if (RetEvent == (int)enumDiscoveredEnginesEvents.Exit) {
                    bExit = true;
                }
            }
        }
        /// <summary>
        /// Every wake except Exit runs one removal-then-update pass. Start also creates the
        /// WlanClient on this thread before the first scan, and Delay waits 250 ms first.
        /// </summary>
        private void t_NetworkAdapters()
        {
            string Msg;
            bool bExit = false;
            int RetEvent = 0;

            while (!bExit) {

                RetEvent = WaitHandle.WaitAny(m_NetworkAdapterWO);
                if ((RetEvent == (int)enumNetworkAdapterEvents.Start) ||
                    (RetEvent == (int)enumNetworkAdapterEvents.Immediate) ||
                    (RetEvent == (int)enumNetworkAdapterEvents.Delay)) {

                    Msg = string.Format("t_NetworkAdapters() _RetEvent = {0} called", RetEvent);
                    m_DiagSendMsg(enumDiagMsgType.Info, Msg, false);
                    if (RetEvent == (int)enumNetworkAdapterEvents.Start) {
                        if (m_WlanClient == null) {
                            m_WlanClient = new WlanClient();
                        }
                    }
                    else if (RetEvent == (int)enumNetworkAdapterEvents.Delay){
                        Thread.Sleep(250);
                    }
                    // Removal runs before update. Adapters that vanished are disposed and dropped
                    // before new ones are added, so the change event raised by the update, for a
                    // removal as for an addition, sees the pruned set.
                    m_NetworkAdaptersUpdate(m_NetworkAdaptersRemoved());

                    // Clears Delay and Immediate signals that arrived while this pass ran, so
                    // those notifications do not start another pass right after it.
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Delay].Reset();
                    m_NetworkAdapterWO[(int)enumNetworkAdapterEvents.Immediate].Reset();
                    continue;
                }
                else if (RetEvent == (int)enumNetworkAdapterEvents.Exit) {
                    bExit = true;
                }
            }
        }
        /// <summary>
        /// Only when diagnostics are enabled. It gets the class factory through CoGetClassObject
        /// using the interop types' GUIDs, creates the diagnostics object under the parent id, adds
        /// its properties and starts the counter timer. Returns Success only when the object was
        /// created.
        /// </summary>
        private enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            string Msg;
            enumRetCodes RetCode = enumRetCodes.Failure;
            try {
                if (m_DiagnosticsEnabled) {
                    Guid _clsidCollection = typeof(DiagCollectionClass).GUID;
                    Guid _IIDCollection = typeof(DiagCollectionFactory).GUID;
                    Guid _IIDCallback = typeof(DiagCollectionFactoryClass).GUID;
                    var pp = new IntPtr();
                    CoGetClassObject(ref _clsidCollection, 4, IntPtr.Zero, ref _IIDCollection, out pp);
                    if (pp != IntPtr.Zero) {
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(pp);
                        // GetObjectForIUnknown takes its own reference for the wrapper, so
                        // releasing the raw pointer balances the one CoGetClassObject returned.
                        Marshal.Release(pp);
                        if (m_DiagFactory != null) {
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null) {
                                m_DiagCreateProperties();
                                // create timer
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                RetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Msg = string.Format("NetworkManager::m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
            return RetCode;
        }
        /// <summary>
        /// Disables the timer before releasing so no tick uses the object being torn down; nulling
        /// the fields makes m_DiagSendMsg and m_DiagSetProperty fall back to Trace or nothing.
        /// </summary>
        private void m_DiagRelease()
        {
            string Msg;
            try {
                if (m_DiagObject != null) {
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e) {
                Msg = string.Format("NetworkManager::m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, Msg, true);
            }
        }
        /// <summary>
        /// Adds the properties in the order enumDiagProps expects, starting from the current
        /// counter and discovery flag.
        /// </summary>
        private void m_DiagCreateProperties()
        {
            if (m_DiagObject != null) {
                int PropIdx;
                m_DiagObject.AddObjectProperty(out PropIdx, "Diag Ctr", m_DiagCtr);
                m_DiagObject.AddObjectProperty(out PropIdx, "Discovery", m_bDiscover.ToString());
            }
        }
        /// <summary>
        /// Does nothing until m_DiagCreateSvcs has created the diagnostics object.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, Object _Propery)
        {
            if (m_DiagObject != null) {
                m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
            }
        }
        /// <summary>
        /// Each message goes to the diagnostics object when one exists and to Trace, prefixed with
        /// the class name, when _bTrace is true. A call with _bTrace false and no diagnostics
        /// object is dropped.
        /// </summary>
        private void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            if (m_DiagObject != null) {
                m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
            }
            if (_bTrace) {
                string DbgMsg = string.Format("NetworkManagerLocal::{0}", _Msg);
                Trace.WriteLine(DbgMsg);
            }
        }
    }
}
