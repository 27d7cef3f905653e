/*
 * Wraps one client connection to a remote upgrade service and turns its callbacks into public
 * events. Initialize stores the address and ports and creates the client. It then tries one
 * connection; only if that succeeds does it subscribe the event handlers, disconnect again and
 * mark the endpoint Accessible. The public file, execute and reboot calls share one lock, and each
 * requires both the Accessible and Connected states, which Connect, Disconnect, AccessStatusUpdate
 * and client status events maintain. Events posted by the service arrive as byte arrays, are
 * dispatched by ID, deserialized through a binder that accepts three event types, and re-raised.
 * Optional diagnostics get a COM factory, create a diag object whose properties are indexed by
 * enumDiagProps, and bump a counter every second.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Timers;

using System.Runtime.InteropServices;

using _calnoTo;
using _calnoTo.WcfConnection;
using _calnoTo.Diagnostics;

using WcfConnectionLib.ConnectService;
using BraviVik;

using UpgradeSharedLib;

namespace _torleLin
{
    /// <summary>
    /// Every public operation except the property getters dereferences m_ServiceUpgrade, which only
    /// Initialize creates. Connect and the remote calls check the access state first, but
    /// Disconnect does not, so Disconnect must not run before Initialize.
    /// </summary>
    public class Upgrade : IDisposable
    {
        /// <summary>
        /// Used only by m_DiagCreateSvcs to fetch the diagnostics class factory. Its HRESULT return
        /// is ignored there, and success is judged by whether the out pointer is non-zero.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(
            ref Guid rclsid,
            uint dwClsContext,
            IntPtr pServerInfo,
            ref Guid riid,
            out IntPtr ppv);

        // PUBLIC DATA

        // PLTF Event Handler
        public event AccessStatusEventHandler OnAccessStatusHandler;

        // UpgradePostEvent Event Handlers

        // Indicates the process has started
        public event ProcessStartedEventHandler OnProcessStartedHandler;
        // Indicates the process has completed
        public event ProcessCompleteEventHandler OnProcessCompleteHandler;
        // Provides progress status for an upgrade process
        public event ProcessStatusEventHandler OnProcessStatusHandler;

        // Advanced Data Types... usually not required but available for flexibility
        // WcfConnectionStatus Event Handler
        internal event ConnectionStatusEventHandler OnConnectionStatusHandler;


        // Private Data Members
        private String m_ComputerName = "";
        /// <summary>
        /// -1 means unset until Initialize stores the caller's port; the same holds for
        /// m_NetTcpPort below.
        /// </summary>
        private Int32 m_HttpPort = -1;
        /// <summary>
        /// Placeholder until Initialize or IPAddressUpdate replaces it; it is also formatted into
        /// trace and diag text, so it must never be null.
        /// </summary>
        private IPAddress m_IPAddress = IPAddress.Parse("0.0.0.0");
        private Int32 m_NetTcpPort = -1;
        /// <summary>
        /// Timeout in seconds handed to the client constructor; Initialize sets it to 5 before
        /// creating the client.
        /// </summary>
        private Int32 m_SendTimeout = -1;

        /// <summary>
        /// Created once in the constructor; it identifies this instance in every access status
        /// event and in the DP_ID diag property.
        /// </summary>
        private Guid m_Id;

        private bool m_Shutdown;

        /// <summary>
        /// Connect, Disconnect and the five remote operations hold this monitor for their whole
        /// call, so only one of them uses m_ServiceUpgrade at a time. Initialize,
        /// AccessStatusUpdate, IPAddressUpdate and the event handlers do not take it.
        /// </summary>
        private Object m_PublicFunctionLock;

        // WCF Services and connection status
        private ConnectServiceUpgrade m_ServiceUpgrade;
        // Diagnostic Data Members
        protected Boolean m_DiagnosticsEnabled;
        /// <summary>
        /// Filled by DiagObjectCreate and passed back to DiagObjectRelease in m_DiagRelease.
        /// </summary>
        protected double m_DiagId;
        /// <summary>
        /// Fires m_OnDiagTimerElapsed every 1000 ms once diagnostics are created; m_DiagRelease
        /// disables it before releasing the diag object.
        /// </summary>
        protected System.Timers.Timer m_DiagTimer;
        protected DiagCollectionFactory m_DiagFactory;
        /// <summary>
        /// Stays null while diagnostics are off or creation failed. Every diag helper checks it
        /// first, so diag calls do nothing until it exists.
        /// </summary>
        protected VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Pushed into DP_CTR and then incremented on each timer tick, so successive ticks send 0,
        /// 1, 2 and so on.
        /// </summary>
        protected Int32 m_DiagCtr;

        // WCF Connection Types
        private enumWcfConnectionType
            m_DefaultWcfConnectionType = enumWcfConnectionType.Auto,
            m_CurrentWcfConnectionType = enumWcfConnectionType.Auto;

        /// <summary>
        /// Becomes Accessible after Initialize's test connection succeeds, or whenever
        /// AccessStatusUpdate sets it. Connect and every remote operation refuse to proceed unless
        /// it is Accessible.
        /// </summary>
        private enumWcfAccessStatus m_AccessStatus = enumWcfAccessStatus.Unknown;

        /// <summary>
        /// Set from Connect's return value, forced to NotConnected by Disconnect, and overwritten
        /// by status events whose sender is m_ServiceUpgrade.
        /// </summary>
        private enumWcfConnectionStatus m_ConnectionStatus = enumWcfConnectionStatus.NotConnected;

        // Diagnostic Data
        internal enum enumDiagProps
        {
            /// <summary>
            /// These values are passed as indexes to SetObjectProperty, and m_DiagCreateProperties
            /// adds the properties in this same order while ignoring the returned index. Adding or
            /// reordering a member here therefore needs the matching change there.
            /// </summary>
            DP_CTR = 0, // required Diagnostics property maintained by the Diag service. This MUST be the first index.
            DP_ID,
            DP_COMPUTER_NAME,
            DP_IP_ADDRESS,
            DP_HTTP_PORT,
            DP_NETTCP_PORT,
            DP_WCF_CONNECTION_TYPE_CURRENT,
            DP_ACCESS_STATUS,
            DP_CONNECTION_STATUS,
            /// <summary>
            /// Counts the nine properties above it (value 9) and is not a property itself.
            /// </summary>
            NUM_DIAG_PROPS
        }

        // Restricts deserialization of posted event data to the known upgrade event types
        private sealed class UpgradeEventBinder : SerializationBinder
        {
            /// <summary>
            /// Matches on the full type name only and ignores the assembly name. Any name other
            /// than the three event classes makes Deserialize fail.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(UpgradeEventProcessStarted).FullName)
                    return typeof(UpgradeEventProcessStarted);
                if (typeName == typeof(UpgradeEventProcessComplete).FullName)
                    return typeof(UpgradeEventProcessComplete);
                if (typeName == typeof(UpgradeEventProcessStatus).FullName)
                    return typeof(UpgradeEventProcessStatus);

                // This exception propagates out of ByteArrayToObject into the m_UPE_* handler,
                // which traces it and drops the event.
                throw new SerializationException(string.Format("Type {0} is not allowed", typeName));
            }
        }

        // PUBLIC INTERFACES
        public Upgrade()
        {
            // The lock must exist before any public method runs, and the Id stays fixed for the
            // object's lifetime.
            m_PublicFunctionLock = new Object();
            m_Id = Guid.NewGuid();
        }
        /// <summary>
        /// Only raises the m_Shutdown flag; it neither disconnects the client nor releases
        /// diagnostics, which Dispose does.
        /// </summary>
        public void Shutdown()
        {
            string lMsg;

            try
            {
                // Set m_Shutdown to diable any additional interface calls
                m_Shutdown = true;

            }
            catch (Exception e)
            {
                lMsg = string.Format("Shutdown() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
            return;
        }

        /// <summary>
        /// Releases the client if Initialize created one, then the diagnostics COM objects. It does
        /// not take m_PublicFunctionLock.
        /// </summary>
        public void Dispose()
        {
            string lMsg;

            try
            {
                m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() ENTER", true);

                if (m_ServiceUpgrade != null)
                    m_ServiceUpgrade.Dispose();

                m_DiagRelease();

                // After m_DiagRelease has nulled m_DiagObject, this message reaches only Trace.
                m_DiagSendMsg(enumDiagMsgType.Info, "Dispose() LEAVE", true);

            }
            catch (Exception e)
            {
                lMsg = string.Format("Dispose() catch (Exception e)\n{0}", e.ToString());
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }
            return;
        }

        // PRIVATE METHODS
        private void m_OnDiagTimerElapsed(
           Object sender,
           ElapsedEventArgs e)
        {
            // Send out diagnostic info
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
        }

        // WCF Event Handlers
        private void m_OnConnectionStatusHandler(
             Object Sender,
             EventArgsConnectionStatus _Event)
        {
            string lMsg;

            // Sent with tracing off, so it goes only to the diag object, when one exists.
            lMsg = string.Format("OnConnectionStatusHandler() {0} ConnectionStatus({1}) = {2}",
                                                                          _Event.DiagName,
                                                                          _Event.WcfConnectionType,
                                                                          _Event.WcfConnectionStatus.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

            // Only want to handle status from the sender
            if (Sender == m_ServiceUpgrade)
            {
                // Only status from this instance's own client changes IsConnected and the diag
                // property, but every event, whatever its sender, is still forwarded below.
                m_ConnectionStatus = _Event.WcfConnectionStatus;
                m_DiagSetProperty((int)enumDiagProps.DP_CONNECTION_STATUS, m_ConnectionStatus.ToString());
            }

            // FWD event
            e_ConnectionStatus(_Event);

            return;
        }

        private void m_OnPostEventHandler(
             Object Sender,
             EventArgsUpgradePostEvent _PostedEvent)
        {
            // The raw EventId is cast to the upgrade event enum; IDs outside the three handled
            // cases are silently ignored. Each handler reads only EventData from the args passed
            // by ref.
            switch ((enumUpgradeEventIDs)_PostedEvent.EventId)
            {

                case enumUpgradeEventIDs.ID_ProcessStarted:
                    m_UPE_ProcessStarted(ref _PostedEvent);
                    break;
                case enumUpgradeEventIDs.ID_ProcessComplete:
                    m_UPE_ProcessComplete(ref _PostedEvent);
                    break;
                case enumUpgradeEventIDs.ID_ProcessStatus:
                    m_UPE_ProcessStatus(ref _PostedEvent);
                    break;
                default:
                    break;
            }
            return;
        }

        // FWD Notifications

        // Notify external interface of device access changes
        private void e_AccessStatus(
            Guid _Id,
            enumWcfAccessStatus _AccessStatus)
        {
            string lMsg;

            // No subscriber means no event and also no trace line, since the trace is written only
            // inside this branch; the three e_UPE_* forwarders below follow the same pattern.
            if (OnAccessStatusHandler != null)
            {
                // Carries this instance's m_Id, so a subscriber watching several instances can
                // tell which one changed.
                EventArgsAccessStatus lArgs = new EventArgsAccessStatus(_Id, _AccessStatus);
                OnAccessStatusHandler(this, lArgs);

                lMsg = string.Format("EngineUpgrade()::e_DeviceAccessStatus() Computer Name = {0}({1}) {2}",
                        m_ComputerName,
                        m_IPAddress.ToString(),
                        _AccessStatus.ToString());
                System.Diagnostics.Trace.WriteLine(lMsg);

            }

            return;
        }

        // Notify external interface of WCF connection status change
        internal void e_ConnectionStatus(EventArgsConnectionStatus _Event)
        {
            // Forwards the client's event args object unchanged, with this instance as the sender.
            if (OnConnectionStatusHandler != null)
            {
                OnConnectionStatusHandler(this, _Event);
            }
            return;
        }

        // UPGRADE POST Event FWDs
        private void e_UPE_ProcessStarted(
            int _Id,
            string _Name)
        {
            string lMsg;

            if (OnProcessStartedHandler != null)
            {
                // Id and Name come straight from the deserialized UpgradeEventProcessStarted.
                EventArgsProcessStarted lArgs = new EventArgsProcessStarted(_Id, _Name);
                OnProcessStartedHandler(this, lArgs);

                lMsg = string.Format("EngineUpgrade()::e_UPE_ProcessStarted() Id = {0}, Name = {1}",
                        _Id, _Name);
                System.Diagnostics.Trace.WriteLine(lMsg);

            }
            return;
        }
        private void e_UPE_ProcessComplete(
            int _Id,
            int _Status)
        {
            string lMsg;

            if (OnProcessCompleteHandler != null)
            {
                // The status value is forwarded as an int without interpretation.
                EventArgsProcessComplete lArgs = new EventArgsProcessComplete(_Id, _Status);
                OnProcessCompleteHandler(this, lArgs);

                lMsg = string.Format("EngineUpgrade()::e_UPE_ProcessComplete() Id = {0}, Status = {1}",
                        _Id, _Status);
                System.Diagnostics.Trace.WriteLine(lMsg);

            }
            return;
        }
        private void e_UPE_ProcessStatus(
            int _Id,
            string _Step,
            string _Status,
            int _Progress)
        {
            string lMsg;

            if (OnProcessStatusHandler != null)
            {
                // Progress is passed through as received; no range check is made here.
                EventArgsProcessStatus lArgs = new EventArgsProcessStatus(_Id, _Step, _Status, _Progress);
                OnProcessStatusHandler(this, lArgs);

                lMsg = string.Format("EngineUpgrade()::e_UPE_ProcessStatus() Id = {0}, Step = {1}, Status = {2}, Progress = {3}",
                        _Id, _Step, _Status, _Progress);
                System.Diagnostics.Trace.WriteLine(lMsg);

            }
            return;
        }

        // Public Properties
        //   These are unique values set during upgrade object initialization -- read-only
        public Guid Id
        {
            get { return m_Id; }
        }

        public string ComputerName
        {
            get { return this.m_ComputerName; }
        }

        public Int32 HttpPort
        {
            get { return this.m_HttpPort; }
        }

        public IPAddress IPAddress
        {
            get { return this.m_IPAddress; }
        }

        public Int32 NetTcpPort
        {
            get { return this.m_NetTcpPort; }
        }

        public enumWcfConnectionType CurrentWcfConnectionType
        {
            get { return this.m_CurrentWcfConnectionType; }
        }

        public Boolean IsAccessible
        {
            get
            {
                // Any other state, including the initial Unknown, reads as not accessible.
                if (this.m_AccessStatus == enumWcfAccessStatus.Accessible)
                    return true;
                else
                    return false;
            }
        }

        public Boolean IsConnected
        {
            get
            {
                // Only Connected counts; every other status reads as false.
                if (this.m_ConnectionStatus == enumWcfConnectionStatus.Connected)
                    return true;
                else
                    return false;
            }
        }

        public int FileTransferMaxSize
        {
            get
            {
                // A constant returned whatever the connection or service state.
                return 350000;
            }
        }
        /// <summary>
        /// Returns false without touching the client when access is not Accessible. Otherwise the
        /// client's Connect result is stored even on failure, so a failed attempt also updates
        /// IsConnected.
        /// </summary>
        public Boolean Connect()
        {
            bool lbRetVal = false;

            Monitor.Enter(m_PublicFunctionLock);
            try
            {
                if (this.m_AccessStatus != enumWcfAccessStatus.Accessible)
                    return false;

                // The assignment inside the condition keeps m_ConnectionStatus equal to the last
                // result the client returned.
                if ((m_ConnectionStatus = m_ServiceUpgrade.Connect()) == enumWcfConnectionStatus.Connected)
                    lbRetVal = true;

                return lbRetVal;
            }
            finally
            {
                // Releasing in finally lets the early return on the access check also free the
                // lock.
                Monitor.Exit(m_PublicFunctionLock);
            }
        }

        public void Disconnect()
        {
            Monitor.Enter(m_PublicFunctionLock);
            try
            {
                // Cleared before the client call, so IsConnected reads false even if the client's
                // Disconnect throws.
                m_ConnectionStatus = enumWcfConnectionStatus.NotConnected;
                m_ServiceUpgrade.Disconnect();
                return;
            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);
            }
        }

        /// <summary>
        /// Follows the pattern shared by the remote operations: preset _RetCode to Failure, take
        /// the lock, then check the state. The state checks throw InvalidOperationException to the
        /// caller because they sit outside the inner try. Exceptions from the client itself are
        /// only traced, and the method returns Guid.Empty with _RetCode still at Failure unless the
        /// client set it before throwing.
        /// </summary>
        public Guid CreateFile(string _Path, string _Name, ref int _RetCode)
        {
            string lMsg;
            Guid lFileKey = Guid.Empty;

            // Presetting the code means every path that skips the client call, including the
            // thrown state checks, leaves Failure for the caller.
            _RetCode = (int)enumRetCodes.Failure;

            Monitor.Enter(m_PublicFunctionLock);

            try
            {
                if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("EngineUpgrade is NOT accessible");

                if (m_ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("EngineUpgrade is NOT connected");

                // Return the Reference Id or Reference GUID (Wfc)
                try
                {
                    // The returned key is what TransferFile and CloseFile take to address the same
                    // remote file.
                    lFileKey = m_ServiceUpgrade.CreateFile(_Path, _Name,  ref _RetCode);
                }
                catch (Exception e)
                {
                    lMsg = string.Format("EngineUpgrade::ClipDownLoad() Exception = {0}",
                                                             e.Message);
                    System.Diagnostics.Trace.WriteLine(lMsg);

                }
            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);
            }

            // Guid.Empty here means the client call was never made or threw.
            return lFileKey;
        }

        /// <summary>
        /// Uses the same guards as CreateFile; the outcome is reported only through _RetCode, since
        /// nothing is returned.
        /// </summary>
        public void TransferFile(Guid _FileKey, byte[] _FileData, ref int _RetCode)
        {
            string lMsg;

            _RetCode = (int)enumRetCodes.Failure;

            Monitor.Enter(m_PublicFunctionLock);

            try
            {
                if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("EngineUpgrade is NOT accessible");

                if (m_ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("EngineUpgrade is NOT connected");

                try
                {
                    // The key must come from an earlier CreateFile on this service.
                    m_ServiceUpgrade.TransferFile(_FileKey, _FileData, ref _RetCode);
                }
                catch (Exception e)
                {
                    lMsg = string.Format("EngineUpgrade::TransferFile() Exception = {0}", e.Message);
                    System.Diagnostics.Trace.WriteLine(lMsg);
                }
            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);
            }

            return;
        }

        /// <summary>
        /// Ends the CreateFile/TransferFile sequence for the given key; its errors are handled as
        /// in CreateFile.
        /// </summary>
        public void CloseFile(Guid _FileKey, ref int _RetCode)
        {
            string lMsg;

            _RetCode = (int)enumRetCodes.Failure;

            Monitor.Enter(m_PublicFunctionLock);

            try
            {
                if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("EngineUpgrade is NOT accessible");

                if (m_ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("EngineUpgrade is NOT connected");

                try
                {
                    // A client exception is traced only, so the caller learns of it from _RetCode
                    // still being Failure.
                    m_ServiceUpgrade.CloseFile(_FileKey, ref _RetCode);
                }
                catch (Exception e)
                {
                     lMsg = string.Format("EngineUpgrade::CloseFile() Exception = {0}",
                        e.Message);
                    System.Diagnostics.Trace.WriteLine(lMsg);
                }
            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);
            }

            return;
        }


        /// <summary>
        /// Returns the process id reported by the client, or 0 when the client was not called or
        /// threw. The monitor flag and timeout are passed through unchanged.
        /// </summary>
        public int ExecuteFile(string _Path, string _Name, string _CmndLineParam, bool _bMonitorProcess, int _MonitorTimeout, ref int _RetCode)
        {
            string lMsg;
            int lProcessId = 0;

            _RetCode = (int)enumRetCodes.Failure;

            Monitor.Enter(m_PublicFunctionLock);

            try
            {
                if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("EngineUpgrade is NOT accessible");

                if (m_ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("EngineUpgrade is NOT connected");

                try
                {
                     // The whole call runs under m_PublicFunctionLock, so while the client is busy
                     // here, transfers and other operations on this instance wait.
                     lProcessId = m_ServiceUpgrade.ExecuteFile(_Path, _Name, _CmndLineParam, _bMonitorProcess, _MonitorTimeout, ref _RetCode);
                }
                catch (Exception e)
                {
                    lMsg = string.Format("EngineUpgrade::ExecuteFile() Exception = {0}",
                                                             e.Message);
                    System.Diagnostics.Trace.WriteLine(lMsg);

                }

            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);

            }

            // Callers should check _RetCode as well, because 0 is returned on any failure.
            return lProcessId; 
        }

        /// <summary>
        /// Sends the reboot request through the client; the connection state fields are not changed
        /// here.
        /// </summary>
        public void Reboot(ref int _RetCode)
        {
            string lMsg;

            _RetCode = (int)enumRetCodes.Failure;

            Monitor.Enter(m_PublicFunctionLock);

            try
            {
                if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("EngineUpgrade is NOT accessible");

                if (m_ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("EngineUpgrade is NOT connected");

                try
                {
                    // Any exception is traced and swallowed, leaving _RetCode at Failure unless
                    // the client set it.
                    m_ServiceUpgrade.RebootEngine(ref _RetCode);
                }
                catch (Exception e)
                {
                    lMsg = string.Format("EngineUpgrade::Reboot() Exception = {0}",
                        e.Message);
                    System.Diagnostics.Trace.WriteLine(lMsg);

                }
            }
            finally
            {
                Monitor.Exit(m_PublicFunctionLock);
            }

            return;
         }

        // Methods internal
        internal bool Initialize(
            enumWcfConnectionType _WcfConnectionType,
            String _ComputerName,
            IPAddress _IPAddress,
            Int32 _NetTcpPort,
            Int32 _HttpPort)
        {
            // Returns true only when the test connection succeeded and the endpoint was marked
            // Accessible.
            string lMsg;
            bool lbRetVal = false;

            try
            {
                // The connection type given here is passed to the client constructor below.
                m_DefaultWcfConnectionType = _WcfConnectionType;
                // Set the unique Upgrade computer name -- read-only for connection types that can do IP and DNS
                m_ComputerName = _ComputerName;

                // Set the unique Upgrade IP address (ever-changing) -- IP Address is read-only for connection types that can do IP and DNS
                m_IPAddress = _IPAddress;

                // Set the NetTcp port
                m_NetTcpPort = _NetTcpPort;

                // Set the HTTP port
                m_HttpPort = _HttpPort;

                // Set the WCF service send timeout.  WCF defaut is 1 minute.  Specify 5 seconds.
                m_SendTimeout = 5;     // WCF SendTimeout (seconds)

                // Service to be intialized, setup the diagnostic properties
                m_DiagSetProperty((int)enumDiagProps.DP_COMPUTER_NAME, m_ComputerName);
                // These diag writes do nothing if diagnostics are not yet created. When
                // Diagnostics runs later, m_DiagCreateProperties reads the same fields, so the
                // values still appear.
                m_DiagSetProperty((int)enumDiagProps.DP_IP_ADDRESS, m_IPAddress.ToString());
                m_DiagSetProperty((int)enumDiagProps.DP_NETTCP_PORT, m_NetTcpPort);
                m_DiagSetProperty((int)enumDiagProps.DP_HTTP_PORT, m_HttpPort);
                m_DiagSetProperty((int)enumDiagProps.DP_WCF_CONNECTION_TYPE_CURRENT, m_CurrentWcfConnectionType.ToString());

                lMsg = string.Format("Initialize() attempting to initialize {0}({1})",
                        this.m_ComputerName, this.m_IPAddress.ToString());
                // Traced as well, so the attempt is logged even when diagnostics are off.
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, true);

                // Create the WCF service client
                m_ServiceUpgrade = new ConnectServiceUpgrade(m_ComputerName, m_IPAddress, m_NetTcpPort, m_HttpPort, m_DefaultWcfConnectionType, m_SendTimeout);

                // Enable ConnectionStatus messages
                m_ServiceUpgrade.SendConnectionStatus = true;

                // Connect
                if (m_ServiceUpgrade.Connect() == enumWcfConnectionStatus.Connected)
                {
                    // Handlers are subscribed only after the first Connect succeeds. If it fails,
                    // Initialize returns false, access status stays unchanged, and the created
                    // client's posted events and status changes are not handled.
                    m_ServiceUpgrade.OnPostEventHandler += new UpgradePostEventHandler(m_OnPostEventHandler);

                    // Registered after the successful Connect and before the Disconnect that
                    // follows it.
                    m_ServiceUpgrade.OnConnectionStatusHandler += new ConnectionStatusEventHandler(m_OnConnectionStatusHandler);

                    // Disconnect until a connection is requested
                    m_ServiceUpgrade.Disconnect();

                    // Set access to available
                    AccessStatusUpdate(enumWcfAccessStatus.Accessible);

                    // Logged only on the success path; a failed Connect leaves just the
                    // "attempting" message.
                    lMsg = string.Format("Initialize() initialized {0}({1})",
                            this.m_ComputerName, this.m_IPAddress.ToString());

                    m_DiagSendMsg(enumDiagMsgType.Info, lMsg, true);

                    // Stays false if anything above throws, including the client constructor.
                    lbRetVal = true;

                }
            }
            catch (Exception e)
            {
                // Exceptions are reported through the diag channel and Trace, and the caller sees
                // only the false return value.
                lMsg = string.Format("Initialize() catch Exception  = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);

            }

            // A false result can leave m_ServiceUpgrade created but the state not Accessible, so
            // the remote operations keep refusing.
            return lbRetVal;
        }

        /// <summary>
        /// Acts only when the enabled flag actually changes. Turning diagnostics on creates the
        /// services. Turning them off clears the flag, and m_DiagCreateSvcs then does nothing; any
        /// existing diag object and timer remain until Dispose calls m_DiagRelease.
        /// </summary>
        internal void Diagnostics(bool _Enable, double _ParentId, String _Name)
        {
            if (m_DiagnosticsEnabled != _Enable)
            {
                m_DiagnosticsEnabled = _Enable;

                // The confirmation message is sent only when creation fully succeeded, so the diag
                // object is known to exist here.
                if (m_DiagCreateSvcs(_Name, _ParentId) == enumRetCodes.Success)
                {
                    m_DiagSendMsg(enumDiagMsgType.Info, "Diagnostics() called", false);
                }
            }
        }

        /// <summary>
        /// Stores the new state, reports it, disconnects the client when the state is anything but
        /// Accessible, and then raises OnAccessStatusHandler. The event is raised even when the
        /// value did not change. A non-Accessible value requires m_ServiceUpgrade to exist. When
        /// Initialize passes Accessible, for example, the Disconnect is skipped and subscribers
        /// receive m_Id with Accessible.
        /// </summary>
        internal void AccessStatusUpdate(enumWcfAccessStatus _AccessStatus)
        {
            string lMsg;

            // Stored before the disconnect and the event, so subscribers reading IsAccessible
            // inside the handler see the new state.
            m_AccessStatus = _AccessStatus;

            // Update Diagnostics
            m_DiagSetProperty((int)enumDiagProps.DP_ACCESS_STATUS, m_AccessStatus.ToString());

            lMsg = string.Format("AccessStatusUpdate() {0}", _AccessStatus.ToString());
            m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

            // If the access is not accessible, disconnect
            if (m_AccessStatus != enumWcfAccessStatus.Accessible)
                m_ServiceUpgrade.Disconnect();

            // Access State chnaged, so notify FWD the event
            e_AccessStatus(m_Id, m_AccessStatus);

            return;
        }

        /// <summary>
        /// Acts only when the address differs, as compared by IPAddress.Equals. Before Initialize
        /// only the field and diag property change, and Initialize later overwrites m_IPAddress
        /// with its own argument.
        /// </summary>
        internal void IPAddressUpdate(IPAddress _IPAddress)
        {
            string lMsg;

            // Update IPAddress if necessary
            if (m_IPAddress.Equals(_IPAddress) != true)
            {
                // The new address is stored before the client is told, so diag and trace text
                // already show it.
                m_IPAddress = _IPAddress;

                // Update Diagnostics
                m_DiagSetProperty((int)enumDiagProps.DP_IP_ADDRESS, m_IPAddress.ToString());

                lMsg = string.Format("IPAddressUpdate() {0}", m_IPAddress.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, lMsg, false);

                // Before Initialize there is no client, so the change is only recorded locally.
                if (m_ServiceUpgrade != null)
                    m_ServiceUpgrade.IPAddressUpdate(m_IPAddress, false);

            }
            return;
        }

        /// <summary>
        /// Has no effect before Initialize, which always turns status messages on when it creates
        /// the client.
        /// </summary>
        internal void ServiceSendStatusEnable(bool _SendConnectionStatus)
        {
            if (m_ServiceUpgrade != null)
                m_ServiceUpgrade.SendConnectionStatus = _SendConnectionStatus;
        }

        // State Handlers

        // Upgrade Post Event Handling
        private void m_UPE_ProcessStarted(ref EventArgsUpgradePostEvent _PostedEvent)
        {
            string lMsg;
            try
            {
                // The cast cannot fail for foreign types, because the binder has already rejected
                // them, but a stream holding a different allowed event type would throw
                // InvalidCastException here. Null or malformed EventData also throws, and the
                // catch below traces it.
                UpgradeEventProcessStarted lData = (UpgradeEventProcessStarted)ByteArrayToObject(_PostedEvent.EventData);

                // Raised only after full deserialization, so subscribers never see a partially
                // read event.
                e_UPE_ProcessStarted(lData.Id, lData.Name);
            }
            catch (Exception e)
            {
                lMsg = string.Format("EngineUpgrade::m_UPE_ProcessStarted() Exception = {0}",
                 e.Message);
                System.Diagnostics.Trace.WriteLine(lMsg);
            }
           
        }

        private void m_UPE_ProcessComplete(ref EventArgsUpgradePostEvent _PostedEvent)
        {
            string lMsg;
            try
            {
                // Traced on every call, before deserializing, unlike the two sibling handlers.
                lMsg = string.Format("EngineUpgrade::m_UPE_ProcessComplete() called");
                System.Diagnostics.Trace.WriteLine(lMsg);

                // Deserialized through the same binder-restricted path as the other events.
                UpgradeEventProcessComplete lData = (UpgradeEventProcessComplete)ByteArrayToObject(_PostedEvent.EventData);

                e_UPE_ProcessComplete(lData.Id, lData.Status);
            }
            catch (Exception e)
            {
                lMsg = string.Format("EngineUpgrade::m_UPE_ProcessComplete() Exception = {0}",
                 e.Message);
                System.Diagnostics.Trace.WriteLine(lMsg);
            }
            
        }

        private void m_UPE_ProcessStatus(ref EventArgsUpgradePostEvent _PostedEvent)
        {
            string lMsg;
            try
            {
                // Step, Status and Progress are forwarded exactly as deserialized.
                UpgradeEventProcessStatus lData = (UpgradeEventProcessStatus)ByteArrayToObject(_PostedEvent.EventData);

                // The e_UPE_* forwarder raises nothing and writes no trace when nobody subscribes.
                e_UPE_ProcessStatus(lData.Id, lData.Step, lData.Status, lData.Progress);
            }
            catch (Exception e)
            {
                lMsg = string.Format("EngineUpgrade::m_UPE_ProcessComplete() Exception = {0}",
                 e.Message);
                System.Diagnostics.Trace.WriteLine(lMsg);
            }
           
        }

        /// <summary>
        /// Copies the bytes into a new MemoryStream and deserializes with the restricting binder. A
        /// null array throws on Length, and an empty array makes Deserialize throw
        /// SerializationException. Both reach the caller's catch.
        /// </summary>
        private Object ByteArrayToObject(byte[] _ByteArray)
        {

            MemoryStream lMemoryStream = new MemoryStream();
            BinaryFormatter lBinaryFormatter = new BinaryFormatter();
            lBinaryFormatter.Binder = new UpgradeEventBinder();

            // Write leaves the position at the end of the data.
            lMemoryStream.Write(_ByteArray, 0, _ByteArray.Length);
            // Rewinding is required; without it Deserialize would start at the end of the stream
            // and fail.
            lMemoryStream.Seek(0, SeekOrigin.Begin);

            // The result is one of the three binder-allowed event types or an exception.
            Object lObject = (Object)lBinaryFormatter.Deserialize(lMemoryStream);

            return lObject;
        }

        #region DIAGNOSTICS

        /// <summary>
        /// Does work only while diagnostics are enabled. It gets the class factory through
        /// CoGetClassObject, wraps it, creates a diag object under the parent id, adds the
        /// properties and starts the one-second timer. Success is returned only when every step
        /// completes, and an exception at any step leaves the fields set so far in place.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            string lMsg;
            enumRetCodes lRetCode = enumRetCodes.Failure;

            try
            {
                if (m_DiagnosticsEnabled)
                {
                    // The class and interface GUIDs come from the COM interop types' GuidAttribute
                    // values.
                    Guid DiagFact_ClassGuid = typeof(DiagCollectionClass).GUID;
                    Guid DiagFact_InterfaceGuid = typeof(DiagCollectionFactory).GUID;

                    Guid theSingletonGuid = typeof(DiagCollectionFactoryClass).GUID;

                    IntPtr pFactory = IntPtr.Zero;
                    // The HRESULT is not checked; a zero pointer alone signals failure.
                    CoGetClassObject(ref DiagFact_ClassGuid, 4U, IntPtr.Zero, ref DiagFact_InterfaceGuid, out pFactory);
                    if (pFactory != IntPtr.Zero)
                    {
                        // The runtime wrapper holds its own reference, so the raw reference from
                        // CoGetClassObject is released right after wrapping.
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(pFactory);
                        Marshal.Release(pFactory);
                        if (m_DiagFactory != null)
                        {
                            // Fills m_DiagId and m_DiagObject through ref; m_DiagRelease later
                            // passes m_DiagId back to the factory.
                            m_DiagFactory.DiagObjectCreate(_DiagParentId,
                                                    (short)0,               // Diag Reference Base
                                                    DiagName,
                                                    ref m_DiagId,
                                                    ref m_DiagObject);
                            // A null object leaves lRetCode at Failure, and no properties or timer
                            // are set up.
                            if (m_DiagObject != null)
                            {


                                // Properties must be added before the timer starts, because the
                                // tick writes DP_CTR by index.
                                m_DiagCreateProperties();

                                // Create the busy timer
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new ElapsedEventHandler(m_OnDiagTimerElapsed);
                                // Elapsed runs on a thread-pool thread; the handler only checks
                                // m_DiagObject and sets one property.
                                m_DiagTimer.Enabled = true;
                                // Success is reached only once the timer is running.
                                lRetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Traced as well, because the diag object may not exist to receive it.
                lMsg = string.Format("NetworkManager::m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, true);
            }

            return (lRetCode);
        }

        /// <summary>
        /// Stops the timer first so no tick calls into a released object, then releases the id,
        /// shuts down the diag object and frees both wrappers. Nulling the fields turns every later
        /// diag call into a no-op.
        /// </summary>
        protected void m_DiagRelease()
        {
            string lMsg;
            try
            {
                if (m_DiagObject != null)
                {
                    // Assumes the timer exists whenever m_DiagObject does, which m_DiagCreateSvcs
                    // ensures by creating both in the same branch.
                    m_DiagTimer.Enabled = false;

                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);

                    // After this, m_DiagSendMsg only traces and m_DiagSetProperty does nothing.
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                lMsg = string.Format("NetworkManager::m_DiagRelease() catch (Exception) = {0}", e.Message);
                // If release failed partway, m_DiagObject may still be non-null and this message
                // can still reach it.
                m_DiagSendMsg(enumDiagMsgType.Error, lMsg, false);
            }
        }

        /// <summary>
        /// Adds one property per enumDiagProps member in index order, seeded from the current field
        /// values. Exceptions are swallowed, so a partial failure goes unreported and
        /// m_DiagCreateSvcs still returns Success.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    int propIndex;

                    // The out index is overwritten each time and never used; the enum order is
                    // relied on instead.
                    m_DiagObject.AddObjectProperty(out propIndex, "Diag Ctr", m_DiagCtr);
                    m_DiagObject.AddObjectProperty(out propIndex, "Id", m_Id.ToString());
                    m_DiagObject.AddObjectProperty(out propIndex, "Computer Name", m_ComputerName);
                    m_DiagObject.AddObjectProperty(out propIndex, "IP Address", m_IPAddress.ToString());
                    m_DiagObject.AddObjectProperty(out propIndex, "Http Port", m_HttpPort);
                    m_DiagObject.AddObjectProperty(out propIndex, "NetTcp Port", m_NetTcpPort);
                    m_DiagObject.AddObjectProperty(out propIndex, "WCF Connection Type (Current)", m_CurrentWcfConnectionType.ToString());
                    m_DiagObject.AddObjectProperty(out propIndex, "Access Status", m_AccessStatus.ToString());
                    m_DiagObject.AddObjectProperty(out propIndex, "Connection Status", m_ConnectionStatus.ToString());

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// _PropertyIndex must be an enumDiagProps value, matching the order used in
        /// m_DiagCreateProperties.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, Object _Propery)
        {
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
        }

        /// <summary>
        /// Sends to the diag object when one exists and, independently, to Trace when _bTrace is
        /// true. Before Initialize m_ComputerName is empty, so a traced "Dispose() ENTER" reads
        /// "UPGRADE[]::Dispose() ENTER".
        /// </summary>
        protected void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {

            if (m_DiagObject != null)
                m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);

            if (_bTrace == true)
            {
                // The computer name prefix separates the trace lines of several instances that
                // share one Trace listener.
                string lLocalMsg = string.Format("UPGRADE[{0}]::{1}",
                     m_ComputerName,
                    _Msg);
                System.Diagnostics.Trace.WriteLine(lLocalMsg);
            }
        }


        #endregion

    }
}
