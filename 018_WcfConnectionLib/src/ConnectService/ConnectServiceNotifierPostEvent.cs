/*
 * Connects to a local named-pipe service that receives posted events, and then forwards status
 * queries and events to it through one proxy. The connection hooks overridden here are the entry
 * points: named pipes build the proxy, open it and initialize it with m_Id, while TCP and HTTP
 * always report NotConnected. The proxy is created and called only while m_ProxyLock is held, so
 * connecting, status queries and posts never use it at the same time. A failed call is logged and
 * reported as UnableToConnect instead of being thrown.
 */
using System;
using System.ServiceModel;
using System.Threading;
using _calnoTo;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ServiceNotifierPostEvent;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService {
    public class ConnectServiceNotifierPostEvent : ConnectServiceBase {
        private ServiceNotifierPostEventClient m_ProxyNotifierPostEvent;
        /// <summary>
        /// Stays Guid.Empty when the parameterless constructor is used, and is sent to the service
        /// by I_Initialize on every named-pipe connect.
        /// </summary>
        private Guid m_Id = Guid.Empty;

        public ConnectServiceNotifierPostEvent()
                : base(false, 0.0, "CS_NotifierPostEvent") {
            // Wraps whatever name the base constructor left in m_DiagName, so a name X becomes
            // "WCF::NotifierPostEvent (X)".
            m_DiagName = string.Format("WCF::NotifierPostEvent ({0})", m_DiagName);
            m_ServiceNameNamedPipes = "ServiceNotifierPostEvent";
        }

        public ConnectServiceNotifierPostEvent(Guid _Id)
                : base(false, 0.0, "CS_NotifierPostEvent") {
            m_DiagName = String.Format("WCF::NotifierPostEvent ({0})", m_DiagName);
            m_Id = _Id;
            m_ServiceNameNamedPipes = "ServiceNotifierPostEvent";
        }

        /// <summary>
        /// Throws if not connected. Otherwise returns the service's code, or 1 if the call throws,
        /// after logging it and marking the connection UnableToConnect.
        /// </summary>
        public int ConnectionStatus() {
            int retCode = 1;
            if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
                throw new InvalidOperationException("Not connected to service");
            }
            try {
                // Shared with PostEvent and the connect method, so only one thread at a time uses
                // the proxy.
                Monitor.Enter(m_ProxyLock);
                retCode = m_ProxyNotifierPostEvent.I_ConnectionStatus();
            } catch (Exception ex) {
                string logString = string.Format("ConnectionStatus() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCode;
        }

        /// <summary>
        /// Exceptions from the service call are not passed on, so a caller finds out about the
        /// failure only through the connection status change.
        /// </summary>
        public void PostEvent(int EventId, byte[] EventData) {
            // Check for connection first!
            if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected) {
                throw new InvalidOperationException("Not connected to service");
            }
            try {
                Monitor.Enter(m_ProxyLock);
                m_ProxyNotifierPostEvent.I_PostEvent(EventId, EventData);
            } catch (Exception ex) {
                string logString = string.Format("PostEvent() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
        }

        /// <summary>
        /// TCP is not offered for this service, so a TCP connect never succeeds.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO) {
            return enumWcfConnectionStatus.NotConnected;
        }

        protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO) {
            return enumWcfConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Returns Connected only when the proxy opens and I_Initialize returns 0. Any other result
        /// or exception leaves NotConnected.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO) {
            string logString;
            int retCode;
            enumWcfConnectionStatus retStatus = enumWcfConnectionStatus.NotConnected;
            try {
                // Create proxy
                string strNamedPipesServiceAddress = "net.pipe://localhost/ServiceNotifierPostEvent";
                var wcfEndpoint = new EndpointAddress(strNamedPipesServiceAddress);
                // No transport security. The open timeout comes from the caller, sends time out
                // after 5 seconds and closes after 2, and received messages and arrays are both
                // limited to 700000.
                var wcfBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) {
                    OpenTimeout = _ConnectionTO,
                    SendTimeout = TimeSpan.FromSeconds(5),
                    CloseTimeout = TimeSpan.FromSeconds(2),
                    MaxReceivedMessageSize = 700000,
                    ReaderQuotas = {MaxArrayLength = 700000},
                };
                Monitor.Enter(m_ProxyLock);
                m_ProxyNotifierPostEvent = new ServiceNotifierPostEventClient(MonoWcfWorkaround.Binding(wcfBinding), MonoWcfWorkaround.Address(wcfEndpoint));
                if (m_ProxyNotifierPostEvent != null) {
                    // The proxy is also stored as m_ProxyBase, which the failure branch below uses
                    // to close it.
                    m_ProxyBase = m_ProxyNotifierPostEvent;
                    // Create a connection
                    m_ProxyNotifierPostEvent.Open();
                    // Initialize service
                    retCode = m_ProxyNotifierPostEvent.I_ConnectionStatus();
                    retCode = m_ProxyNotifierPostEvent.I_Initialize(m_Id);
                    // 0 is the only code treated as a successful initialization.
                    if (retCode == 0) {
                        retStatus = enumWcfConnectionStatus.Connected;
                    } else {
                        m_ProxyBase.Close();
                    }
                }
            } catch (Exception ex) {
                // The proxy is closed only if it got as far as Opened, and retStatus stays
                // NotConnected.
                if (m_ProxyNotifierPostEvent.State == CommunicationState.Opened) {
                    m_ProxyNotifierPostEvent.Close();
                }
                logString = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retStatus;
        }

        /// <summary>
        /// Connection testing reuses the status call, so it throws when the status is not
        /// Connected.
        /// </summary>
        protected override int v_TestConnection() {
            return ConnectionStatus();
        }

        protected override void v_Connected() {
            // State Notifier has no connection callbacks
        }
    }
}
