/*
 * Wraps a WCF client for the CloudViewShare service. Each connect method builds a net.tcp, WSHttp
 * or named-pipe channel, opens it, calls I_ConnectionStatus and then I_Attach with the stored
 * Guid, and returns Connected only when I_Attach answers 0. The connect methods swap the proxy
 * under m_ProxyLock, and ConnectionStatus and Command take the same lock before using it. Both
 * forward calls only while m_WcfConnectionStatus is Connected, and otherwise return the preset 14.
 * Any exception is logged and passes UnableToConnect to m_ConnectionUpdate.
 */
using System;
using System.ServiceModel;
using System.Net;
using System.Threading;
using WcfConnectionLib.ServiceCloudViewShare;
using _calnoTo.WcfConnection;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
    public class ConnectServiceCloudViewShare : ConnectServiceBase
    {
        /// <summary>
        /// Each connect call replaces this proxy, and the same instance is also stored in
        /// m_ProxyBase.
        /// </summary>
        ServiceCloudViewShareClient m_ProxyCloudViewShare;
        /// <summary>
        /// Sent to the service through I_Attach on every connect path. It stays Guid.Empty when the
        /// parameterless constructor is used.
        /// </summary>
        Guid m_Id = Guid.Empty;
        /// <summary>
        /// Only the named-pipe service name is set here. The net.tcp and HTTP names stay as the
        /// base leaves them.
        /// </summary>
        public ConnectServiceCloudViewShare()
            : base(false, 0, "CS_CloudViewShare")
        {
            // Wraps whatever name the base set. For example, "X" becomes "WCF::CloudViewShare
            // (X)".
            this.m_DiagName = string.Format("WCF::CloudViewShare ({0})", this.m_DiagName);
            this.m_ServiceNameNamedPipes = "ServiceCloudViewShare";
        }

        public ConnectServiceCloudViewShare(Guid _Id, string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort, enumWcfConnectionType _WcfConnectionType, int _SendTimeout)
            : base(_ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0, "CS_CloudViewShare")
        {
            this.m_DiagName = string.Format("WCF::CloudViewShare ({0})", this.m_DiagName);
            this.m_Id = _Id;
            this.m_ServiceNameNetTcp = "ServiceCloudViewShare";
            this.m_ServiceNameWsHttp = "ServiceCloudViewShare";
            this.m_ServiceNameNamedPipes = "ServiceCloudViewShare";
        }

        public int ConnectionStatus()
        {
            // Stays 14 when the status is not Connected or when the remote call throws.
            int RetVal = 14;
            try
            {
                // Taking the lock keeps this call from running while a connect method is replacing
                // m_ProxyCloudViewShare.
                Monitor.Enter(this.m_ProxyLock);
                if (this.m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    RetVal = this.m_ProxyCloudViewShare.I_ConnectionStatus();
                }
            }
            catch (Exception Ex)
            {
                string Msg = string.Format("ConnectionStatus() Exception = {0}", Ex.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg, true);
                // RetVal is not touched here, so the caller still receives 14 after a failure.
                this.m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                Monitor.Exit(this.m_ProxyLock);
            }
            return RetVal;
        }

        /// <summary>
        /// The reply is null and _RetCode is 14 unless the service is reached while Connected.
        /// </summary>
        public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            byte[] CommandReply = null;
            _RetCode = 14;
            try
            {
                Monitor.Enter(this.m_ProxyLock);
                if (this.m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // _RetCode goes by ref, so the service's own code overwrites the preset 14.
                    CommandReply = this.m_ProxyCloudViewShare.I_Command(_CommandId, _CommandRequest, ref _RetCode);
                }
            }
            catch (Exception Ex)
            {
                string Msg = string.Format("Command() catch(Exception) = {0}", Ex.Message);
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg, true);
                this.m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                Monitor.Exit(this.m_ProxyLock);
            }
            return CommandReply;
        }

        protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
        {
            string Msg;
            enumWcfConnectionStatus RetVal = enumWcfConnectionStatus.UnableToConnect;
            // Passing LockTaken to Monitor.Enter lets the finally block release the lock only if
            // it was acquired. An exception while building the URI or binding happens before the
            // lock is taken.
            bool LockTaken = false;
            try
            {
                string Uri;
                if (this.m_IPAddress != null)
                {
                    lock (this.m_IPAddress)
                    {
                        Uri = string.Format("net.tcp://{0}:{1}/{2}", this.m_IPAddress.ToString(), this.m_NetTcpPort, this.m_ServiceNameNetTcp);
                    }
                }
                else
                {
                    Uri = string.Format("net.tcp://{0}:{1}/{2}", this.m_ComputerName, this.m_NetTcpPort, this.m_ServiceNameNetTcp);
                }
                EndpointAddress epa = new EndpointAddress(Uri);
                NetTcpBinding netBin = new NetTcpBinding();
                // Sets no transport security and turns on a reliable, ordered session when the
                // binding exposes one.
                netBin.Security.Mode = SecurityMode.None;
                if (netBin.ReliableSession != null) netBin.ReliableSession.Enabled = true;
                if (netBin.ReliableSession != null) netBin.ReliableSession.Ordered = true;
                // The open timeout comes from the caller. The send timeout reads m_WcfSendTimeout
                // as seconds, so 30 gives 30 s.
                netBin.OpenTimeout = _ConnectionTO;
                netBin.SendTimeout = TimeSpan.FromSeconds(this.m_WcfSendTimeout);
                netBin.CloseTimeout = TimeSpan.FromSeconds(2.0);
                // Replies or byte arrays over 700000 bytes exceed these quotas and make the call
                // throw into the catch below.
                netBin.MaxReceivedMessageSize = 700000;
                netBin.ReaderQuotas.MaxArrayLength = 700000;
                Monitor.Enter(this.m_ProxyLock, ref LockTaken);
                this.m_ProxyCloudViewShare = new ServiceCloudViewShareClient(MonoWcfWorkaround.Binding(netBin), MonoWcfWorkaround.Address(epa));
                if (this.m_ProxyCloudViewShare != null)
                {
                    // m_ProxyBase points at the new proxy before Open, so it refers to this
                    // channel even when opening fails.
                    this.m_ProxyBase = this.m_ProxyCloudViewShare;
                    this.m_ProxyCloudViewShare.Open();
                    // The result is discarded. Any failure of this first round trip throws and
                    // leads to the catch.
                    this.m_ProxyCloudViewShare.I_ConnectionStatus();
                    int RetCode = this.m_ProxyCloudViewShare.I_Attach(this.m_Id);
                    // Only a 0 from I_Attach counts as success. Any other code closes the channel
                    // and leaves UnableToConnect.
                    if (RetCode == 0)
                    {
                        RetVal = enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        this.m_ProxyBase.Close();
                    }
                }
            }
            catch (Exception Ex)
            {
                // Only an Opened proxy is closed. One left in any other state is not touched
                // before the error is logged.
                if (this.m_ProxyCloudViewShare != null && this.m_ProxyCloudViewShare.State == CommunicationState.Opened)
                {
                    this.m_ProxyCloudViewShare.Close();
                }
                Msg = $"v_ConnectionNetTcpCreate() catch (Exception) = {Ex.Message}";
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg, true);
            }
            finally
            {
                if (LockTaken) Monitor.Exit(this.m_ProxyLock);
            }
            return RetVal;
        }

        /// <summary>
        /// Follows the same sequence as the net.tcp path with a WSHttp binding.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
        {
            string Msg;
            enumWcfConnectionStatus RetVal = enumWcfConnectionStatus.UnableToConnect;
            bool LockTaken = false;
            try
            {
                string Uri;
                if (this.m_IPAddress != null)
                {
                    lock (this.m_IPAddress)
                    {
                        Uri = string.Format("http://{0}:{1}/{2}", this.m_IPAddress.ToString(), this.m_HttpPort, this.m_ServiceNameWsHttp);
                    }
                }
                else
                {
                    Uri = string.Format("http://{0}:{1}/{2}", this.m_ComputerName, this.m_HttpPort, this.m_ServiceNameWsHttp);
                }
                EndpointAddress epa = new EndpointAddress(Uri);
                WSHttpBinding httpBin = new WSHttpBinding();
                httpBin.Security.Mode = SecurityMode.None;
                // The reliable-session order flag is left at the binding default here.
                if (httpBin.ReliableSession != null) httpBin.ReliableSession.Enabled = true;
                // Stops calls from going through the system's default web proxy.
                httpBin.UseDefaultWebProxy = false;
                httpBin.OpenTimeout = _ConnectionTO;
                httpBin.SendTimeout = TimeSpan.FromSeconds(this.m_WcfSendTimeout);
                httpBin.CloseTimeout = TimeSpan.FromSeconds(2.0);
                // Uses MTOM encoding and 800000-byte limits, a little above the 700000 used by the
                // other transports.
                httpBin.MessageEncoding = WSMessageEncoding.Mtom;
                httpBin.MaxReceivedMessageSize = 800000;
                httpBin.ReaderQuotas.MaxArrayLength = 800000;
                Monitor.Enter(this.m_ProxyLock, ref LockTaken);
                this.m_ProxyCloudViewShare = new ServiceCloudViewShareClient(MonoWcfWorkaround.Binding(httpBin), MonoWcfWorkaround.Address(epa));
                if (this.m_ProxyCloudViewShare != null)
                {
                    this.m_ProxyBase = this.m_ProxyCloudViewShare;
                    this.m_ProxyCloudViewShare.Open();
                    this.m_ProxyCloudViewShare.I_ConnectionStatus();
                    int RetCode = this.m_ProxyCloudViewShare.I_Attach(this.m_Id);
                    if (RetCode == 0)
                    {
                        RetVal = enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        this.m_ProxyBase.Close();
                    }
                }
            }
            catch (Exception Ex)
            {
                if (this.m_ProxyCloudViewShare != null && this.m_ProxyCloudViewShare.State == CommunicationState.Opened)
                {
                    this.m_ProxyCloudViewShare.Close();
                }
                Msg = $"v_ConnectHttp() catch (Exception) = {Ex.Message}";
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg, true);
            }
            finally
            {
                if (LockTaken) Monitor.Exit(this.m_ProxyLock);
            }
            return RetVal;
        }

        /// <summary>
        /// The pipe always targets localhost, so the computer name, IP address and ports are
        /// ignored.
        /// </summary>
        protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
        {
            string Msg;
            enumWcfConnectionStatus RetVal = enumWcfConnectionStatus.UnableToConnect;
            try
            {
                string Uri = string.Format("net.pipe://localhost/{0}", this.m_ServiceNameNamedPipes);
                EndpointAddress epa = new EndpointAddress(Uri);
                NetNamedPipeBinding netBin = new NetNamedPipeBinding();
                netBin.Security.Mode = NetNamedPipeSecurityMode.None;
                netBin.OpenTimeout = _ConnectionTO;
                // The send timeout is fixed at 5 seconds here instead of using m_WcfSendTimeout.
                netBin.SendTimeout = TimeSpan.FromSeconds(5.0);
                netBin.CloseTimeout = TimeSpan.FromSeconds(2.0);
                netBin.MaxReceivedMessageSize = 700000;
                netBin.ReaderQuotas.MaxArrayLength = 700000;
                // The lock is taken without a LockTaken flag, and the finally below exits it
                // unconditionally.
                Monitor.Enter(this.m_ProxyLock);
                this.m_ProxyCloudViewShare = new ServiceCloudViewShareClient(MonoWcfWorkaround.Binding(netBin), MonoWcfWorkaround.Address(epa));
                if (this.m_ProxyCloudViewShare != null)
                {
                    this.m_ProxyBase = this.m_ProxyCloudViewShare;
                    this.m_ProxyCloudViewShare.Open();
                    this.m_ProxyCloudViewShare.I_ConnectionStatus();
                    // As in the other paths, a non-zero attach code closes the channel and the
                    // method returns UnableToConnect.
                    int RetCode = this.m_ProxyCloudViewShare.I_Attach(this.m_Id);
                    if (RetCode == 0)
                    {
                        RetVal = enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        this.m_ProxyBase.Close();
                    }
                }
            }
            catch (Exception Ex)
            {
                if (this.m_ProxyCloudViewShare.State == CommunicationState.Opened)
                {
                    this.m_ProxyCloudViewShare.Close();
                }
                Msg = $"v_ConnectNamedPipes() catch (Exception) = {Ex.Message}";
                this.m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg, true);
            }
            finally
            {
                Monitor.Exit(this.m_ProxyLock);
            }
            return RetVal;
        }

        /// <summary>
        /// Returns the service's status code, or 14 when not Connected or when the call fails.
        /// </summary>
        protected override int v_TestConnection()
        {
            return this.ConnectionStatus();
        }

        /// <summary>
        /// Nothing extra is done once a connection is made.
        /// </summary>
        protected override void v_Connected()
        {

        }
    }
}
