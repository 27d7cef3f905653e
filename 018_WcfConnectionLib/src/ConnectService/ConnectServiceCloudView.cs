/*
 * Wraps a WCF client proxy for the service path "ServiceCloudView" and lets the base connection
 * class reach it over net.tcp, HTTP or named pipes. Each of the three protected connect overrides
 * builds its own endpoint and binding, creates a new proxy under m_ProxyLock and also stores it in
 * m_ProxyBase. It then opens the proxy and makes one I_ConnectionStatus round trip before
 * reporting Connected. The public calls take the same lock and forward to the proxy only while
 * m_WcfConnectionStatus is Connected; otherwise they return their default code. Any exception is
 * logged and reported through m_ConnectionUpdate as UnableToConnect.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using _calnoTo;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ServiceCloudView;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService {
    public class ConnectServiceCloudView : ConnectServiceBase {
        /// <summary>
        /// Current proxy; each connect attempt replaces it. In this file it is created and called
        /// only while m_ProxyLock is held.
        /// </summary>
        private ServiceCloudViewClient m_ProxyCloudView;

        /// <summary>
        /// Sets only the named-pipe service name, so the net.tcp and HTTP service names keep
        /// whatever the base constructor gives them.
        /// </summary>
        public ConnectServiceCloudView(bool _DiagEnable, double _DiagParentId)
                : base(_DiagEnable, _DiagParentId, "CS_CloudView") {
            // Wraps the name set by the base constructor, so a base name N becomes "WCF::CloudView
            // (N)".
            m_DiagName = string.Format("WCF::CloudView ({0})", m_DiagName);
            m_ServiceNameNamedPipes = "ServiceCloudView";
        }

        /// <summary>
        /// All three transports use the same service path, so only the scheme, host and port differ
        /// between endpoints.
        /// </summary>
        public ConnectServiceCloudView(string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort, enumWcfConnectionType _WcfConnectionType, int _SendTimeout, bool _DiagEnable, double _DiagParentId)
                : base(_ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, _DiagEnable, _DiagParentId, "CS_CloudView") {
            m_DiagName = string.Format("WCF::CloudView ({0})", m_DiagName);
            m_ServiceNameNetTcp = "ServiceCloudView";
            m_ServiceNameWsHttp = "ServiceCloudView";
            m_ServiceNameNamedPipes = "ServiceCloudView";
        }

        /// <summary>
        /// Returns the service's own code when connected, else 14. The lock is held across the
        /// remote call, so the other calls wait for it, possibly up to the send timeout.
        /// </summary>
        public int ConnectionStatus() {
                                   //                 Firewall/        Connection
                                   //       Success        Failure  Failure
                                   // ----  -------------  -------  ----------
                                   // Sync  0              14       14
            int retCode = 14;
            try {
                Monitor.Enter(m_ProxyLock);
                // When not connected the proxy is never touched, so a stale or failed proxy is not
                // called.
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected) {
                    retCode = m_ProxyCloudView.I_ConnectionStatus();
                }
            } catch (Exception ex) {
                string logString = string.Format("ConnectionStatus() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                // A failed call is treated as a lost connection, so the base can react to the
                // UnableToConnect status.
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCode;
        }

        /// <summary>
        /// Unlike the other calls, an exception here returns 12 rather than 14, so a caller can
        /// tell a thrown call from a not-connected state. _UserId is passed by reference to the
        /// service and keeps its incoming value when no call is made.
        /// </summary>
        public int Login(string _UserName, string _UserPassword, ref int _UserId) {
            int retCode = 14;
            try {
                Monitor.Enter(m_ProxyLock);
                // Note: not closing connection if currently connected, to enable being attached!!
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected) {
                    // Calls the service even if it is already connected, leaving the existing
                    // session open.
                    retCode = m_ProxyCloudView.I_Login(_UserName, _UserPassword, ref _UserId);
                }
            } catch (Exception ex) {
                retCode = 12;
                string logString = string.Format("Login() catch(Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCode;
        }

        /// <summary>
        /// Same lock, status check and failure handling as Login, but an exception leaves the
        /// return value at 14.
        /// </summary>
        public int Attach(int _UserId) {
            int retCode = 14;
            try {
                Monitor.Enter(m_ProxyLock);
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected) {
                    retCode = m_ProxyCloudView.I_Attach(_UserId);
                }
            } catch (Exception ex) {
                string logString = string.Format("Attach() catch(Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCode;
        }

        /// <summary>
        /// Follows the Attach pattern: returns 14 when not connected or when the call throws.
        /// </summary>
        public int Logout(int _UserId) {
            int retCode = 14;
            try {
                Monitor.Enter(m_ProxyLock);
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected) {
                    retCode = m_ProxyCloudView.I_Logout(_UserId);
                }
            } catch (Exception ex) {
                string logString = string.Format("Logout() catch(Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCode;
        }

        /// <summary>
        /// Returns the service's response bytes, or null when not connected or when the call
        /// throws. The service's code comes back through _RetCode.
        /// </summary>
        public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            byte[] retCommandResponse = null;
            // Set before the lock is taken, so _RetCode reads 14 whenever the proxy is not called.
            _RetCode = 14;
            try {
                Monitor.Enter(m_ProxyLock);
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected) {
                    retCommandResponse = m_ProxyCloudView.I_Command(_CommandId, _CommandRequest, ref _RetCode);
                }
            } catch (Exception ex) {
                string logString = string.Format("Command() catch(Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retCommandResponse;
        }

        protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO) {
            string logString, strNetTcpServiceAddress;
            enumWcfConnectionStatus retStatus = enumWcfConnectionStatus.NotConnected;
            try {
                // Create proxy
                if (m_IPAddress != null) {
                    // Locks on the address object while formatting it, so the address is read
                    // under that lock.
                    lock (m_IPAddress) {
                        strNetTcpServiceAddress = string.Format("net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp);
                    }
                } else {
                    strNetTcpServiceAddress = string.Format("net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);
                }
                var wcfEndpoint = new EndpointAddress(strNetTcpServiceAddress);
                // No transport security. The open timeout comes from the caller, and the send
                // timeout is m_WcfSendTimeout seconds (for example 30 gives 30 s). Received
                // messages and arrays are capped at 700000.
                var wcfBinding = new NetTcpBinding {
                    Security = {Mode = SecurityMode.None},
                    // Set timeouts & buffer sizes
                    OpenTimeout = _ConnectionTO,
                    SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout),
                    CloseTimeout = TimeSpan.FromSeconds(2),
                    MaxReceivedMessageSize = 700000,
                    ReaderQuotas = {MaxArrayLength = 700000},
                };
                // Explicitly allow reliableSession (eleiminate warning for MS5015); Mono has none on NetTcp
                if (wcfBinding.ReliableSession != null) { wcfBinding.ReliableSession.Enabled = true; wcfBinding.ReliableSession.Ordered = true; }
                // The lock is taken only after the address and binding are built, so that setup
                // does not block the public calls.
                Monitor.Enter(m_ProxyLock);
                m_ProxyCloudView = new ServiceCloudViewClient(MonoWcfWorkaround.Binding(wcfBinding), MonoWcfWorkaround.Address(wcfEndpoint));
                if (m_ProxyCloudView != null) {
                    // The base class sees the same object through m_ProxyBase.
                    m_ProxyBase = m_ProxyCloudView;
                    // Create a connection
                    m_ProxyCloudView.Open();
                    // Ensure that the service is created and available
                    m_ProxyCloudView.I_ConnectionStatus();
                    // Connected is reported only after both Open and the I_ConnectionStatus round
                    // trip succeed. Any failure on the way leaves NotConnected.
                    retStatus = enumWcfConnectionStatus.Connected;
                }
            } catch (Exception ex) {
                // Closes the channel only if Open had already succeeded before the later step
                // threw.
                if (m_ProxyCloudView.State == CommunicationState.Opened) {
                    m_ProxyCloudView.Close();
                }
                logString = string.Format("v_ConnectionNetTcpCreate() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retStatus;
        }

        /// <summary>
        /// Differs from net.tcp in four ways: the system web proxy is bypassed, messages use Mtom
        /// encoding, the size limits are 800000, and the lock is taken with a flag.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO) {
            string logString, strWsHttpServiceAddress;
            enumWcfConnectionStatus retStatus = enumWcfConnectionStatus.NotConnected;
            bool LockTaken = false;
            try {
                // Create proxy
                if (m_IPAddress != null) {
                    lock (m_IPAddress) {
                        strWsHttpServiceAddress = string.Format("http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp);
                    }
                } else {
                    strWsHttpServiceAddress = string.Format("http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);
                }
                var wcfEndpoint = new EndpointAddress(strWsHttpServiceAddress);
                var wcfBinding = new WSHttpBinding {
                    Security = {Mode = SecurityMode.None},
                    // Disable web proxy
                    UseDefaultWebProxy = false,
                    // Set timeouts & buffer sizes
                    OpenTimeout = _ConnectionTO,
                    SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout),
                    CloseTimeout = TimeSpan.FromSeconds(2),
                    // WSMessageEncoding.Mtom, is much faster than !Mtom
                    // but !Mtom increases MaxReceivedMessageSize limit
                    // from 800000 to 816400
                    MessageEncoding = WSMessageEncoding.Mtom,
                    MaxReceivedMessageSize = 800000,
                    ReaderQuotas = {MaxArrayLength = 800000},
                };
                // Explicitly allow reliableSession (eleiminate warning for MS5015)
                if (wcfBinding.ReliableSession != null) wcfBinding.ReliableSession.Enabled = true;
                // LockTaken records whether the lock was acquired, so the finally block releases
                // it only in that case.
                Monitor.Enter(m_ProxyLock, ref LockTaken);
                m_ProxyCloudView = new ServiceCloudViewClient(MonoWcfWorkaround.Binding(wcfBinding), MonoWcfWorkaround.Address(wcfEndpoint));
                if (m_ProxyCloudView != null) {
                    m_ProxyBase = m_ProxyCloudView;
                    // Create a connection
                    m_ProxyCloudView.Open();
                    // Facilitates debug breakpoint
                    m_ProxyCloudView.I_ConnectionStatus();
                    retStatus = enumWcfConnectionStatus.Connected;
                }
            } catch (Exception ex) {
                // Checks for null before reading State, so an exception thrown before a proxy
                // exists is only logged.
                if (m_ProxyCloudView != null && m_ProxyCloudView.State == CommunicationState.Opened) {
                    m_ProxyCloudView.Close();
                }
                logString = string.Format("v_ConnectHttp() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
            } finally {
                // Releases the lock only if this call acquired it.
                if (LockTaken) Monitor.Exit(m_ProxyLock);
            }
            return retStatus;
        }

        /// <summary>
        /// Always targets the local machine, ignoring m_IPAddress and m_ComputerName. Its send
        /// timeout is fixed at 5 s instead of m_WcfSendTimeout.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO) {
            string logString;
            enumWcfConnectionStatus retStatus = enumWcfConnectionStatus.NotConnected;
            try {
                // Create proxy
                string strNamedPipesServiceAddress = string.Format("net.pipe://localhost/{0}", m_ServiceNameNamedPipes);
                var wcfEndpoint = new EndpointAddress(strNamedPipesServiceAddress);
                var wcfBinding = new NetNamedPipeBinding {
                    Security = {Mode = NetNamedPipeSecurityMode.None},
                    OpenTimeout = _ConnectionTO,
                    SendTimeout = TimeSpan.FromSeconds(5),
                    CloseTimeout = TimeSpan.FromSeconds(2),
                    MaxReceivedMessageSize = 700000,
                    ReaderQuotas = {MaxArrayLength = 700000},
                };
                // Like net.tcp, the lock is held from proxy creation until the status check ends.
                Monitor.Enter(m_ProxyLock);
                m_ProxyCloudView = new ServiceCloudViewClient(MonoWcfWorkaround.Binding(wcfBinding), MonoWcfWorkaround.Address(wcfEndpoint));
                if (m_ProxyCloudView != null) {
                    m_ProxyBase = m_ProxyCloudView;
                    // Create a connection
                    m_ProxyCloudView.Open();
                    // Ensure that the service is created and available
                    m_ProxyCloudView.I_ConnectionStatus();
                    retStatus = enumWcfConnectionStatus.Connected;
                }
            } catch (Exception ex) {
                // As in the other transports, an opened channel is closed before the failure is
                // logged.
                if (m_ProxyCloudView.State == CommunicationState.Opened) {
                    m_ProxyCloudView.Close();
                }
                logString = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, logString, true);
            } finally {
                Monitor.Exit(m_ProxyLock);
            }
            return retStatus;
        }

        /// <summary>
        /// The base's connection test uses the same status call, so it returns the service code
        /// when connected and 14 when not connected or when the call throws.
        /// </summary>
        protected override int v_TestConnection() {
            return ConnectionStatus();
        }

        /// <summary>
        /// Does nothing, because this service defines no callbacks to register after connecting.
        /// </summary>
        protected override void v_Connected() {
            // State CloudView has no connection callbacks
        }
    }
}
