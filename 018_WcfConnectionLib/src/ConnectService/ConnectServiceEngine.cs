using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.Threading;

using WcfConnectionLib.ServiceEngine;

using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
  {
  public class ConnectServiceEngine : ConnectServiceBase
    {
    private ServiceEngineClient m_ProxyEngine;


    public ConnectServiceEngine()
    : base(false, 0.0, "CS_Engine")
      {
      m_DiagName = string.Format("WCF::Engine ({0})", m_DiagName);
      m_ServiceNameNamedPipes = "ServiceEngine";
      }


    public ConnectServiceEngine(string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort, enumWcfConnectionType _WcfConnectionType, int _SendTimeout)
    : base(_ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0.0, "CS_Engine")
      {
      m_DiagName = string.Format("WCF::Engine ({0})", m_DiagName);
      m_ServiceNameNetTcp = "ServiceEngine";
      m_ServiceNameWsHttp = "ServiceEngine";
      m_ServiceNameNamedPipes = "ServiceEngine";
      }


    public int ConnectionStatus()
      {
      string Msg;
      int iRetStatus = 1;


      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        iRetStatus = (int)m_ProxyEngine.I_ConnectionStatus();

        if(iRetStatus != 0)
          m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }


      catch(Exception e)
        {
        Msg = string.Format("ConnectionStatus() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }


    public int ConnectionAdd(string _ComputerName, string _IPAddress, string _ConnectionId)
      {
      string Msg;
      int iRetStatus = 1;


      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        iRetStatus = (int)m_ProxyEngine.I_ConnectionAdd(_ComputerName, _IPAddress, _ConnectionId);
        }

      catch(Exception e)
        {
        Msg = string.Format("ConnectionAdd() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }


    public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
      {
      string Msg;
      byte[] bRetStatus = null;

      _RetCode = 1;


      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        bRetStatus = m_ProxyEngine.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }


      catch(Exception e)
        {
        Msg = string.Format("Command() catch(Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return bRetStatus;
      }


    public override void IPAddressUpdate(IPAddress _IPAddress, bool _TestImmediately)
      {
      string Msg;
      try
        {
        base.IPAddressUpdate(_IPAddress, _TestImmediately);
        m_DiagName = string.Format("WCF::Engine ({0}({1}))", m_ComputerName, m_IPAddress != null ? m_IPAddress.ToString() : "?");
        }
      catch(Exception e)
        {
        Msg = string.Format("IPAddressUpdate() catch (Exception e)\n{0}", e.ToString());
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        }
      }


    #region

    protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
      {
      enumWcfConnectionStatus esRetState = enumWcfConnectionStatus.Unknown;
      string sUri;
      string Msg;

      try
        {
        EndpointAddress eaAddress;
        if(m_IPAddress != null)
          lock(m_IPAddress)
            sUri = string.Format(@"net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp);
        else
          sUri = string.Format(@"net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);

        eaAddress = new EndpointAddress(sUri);

        NetTcpBinding ntBinding = new NetTcpBinding();

        ntBinding.Security.Mode = SecurityMode.None;

        if (ntBinding.ReliableSession != null) ntBinding.ReliableSession.Enabled = true;
        if (ntBinding.ReliableSession != null) ntBinding.ReliableSession.Ordered = true;

        ntBinding.OpenTimeout = _ConnectionTO;
        ntBinding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
        ntBinding.CloseTimeout = TimeSpan.FromSeconds(2);

        ntBinding.MaxReceivedMessageSize = 700000;
        ntBinding.ReaderQuotas.MaxArrayLength = 700000;

        Monitor.Enter(m_ProxyLock);

        m_ProxyEngine = new ServiceEngineClient(MonoWcfWorkaround.Binding(ntBinding), MonoWcfWorkaround.Address(eaAddress));

        if(m_ProxyEngine != null)
          {
          m_ProxyBase = m_ProxyEngine;
          m_ProxyEngine.Open();
          int iRetStatus = (int)m_ProxyEngine.I_ConnectionStatus();
          if(iRetStatus == 0) // SUCCESS
            esRetState = enumWcfConnectionStatus.Connected;
          else
            m_ProxyEngine.Close();
          }
        }


      catch(Exception e)
        {
        if(m_ProxyEngine.State == CommunicationState.Opened) m_ProxyEngine.Close();
        Msg = string.Format("v_ConnectionNetTcpCreate() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return esRetState;
      }


    protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
      {
      enumWcfConnectionStatus esRetState = enumWcfConnectionStatus.Unknown;
      bool LockTaken = false;
      string sUri;
      string Msg;

      try
        {
        EndpointAddress eaAddress;
        if(m_IPAddress != null)
          lock(m_IPAddress)
            sUri = string.Format(@"http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp);
        else
          sUri = string.Format(@"http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);

        eaAddress = new EndpointAddress(sUri);

        WSHttpBinding whBinding = new WSHttpBinding();

        whBinding.Security.Mode = SecurityMode.None;

        if (whBinding.ReliableSession != null) whBinding.ReliableSession.Enabled = true;
        whBinding.UseDefaultWebProxy = false;

        whBinding.OpenTimeout = _ConnectionTO;
        whBinding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
        whBinding.CloseTimeout = TimeSpan.FromSeconds(2);

        whBinding.MessageEncoding = WSMessageEncoding.Mtom;
        whBinding.MaxReceivedMessageSize = 800000;
        whBinding.ReaderQuotas.MaxArrayLength = 800000;

        Monitor.Enter(m_ProxyLock, ref LockTaken);

        m_ProxyEngine = new ServiceEngineClient(MonoWcfWorkaround.Binding(whBinding), MonoWcfWorkaround.Address(eaAddress));

        if(m_ProxyEngine != null)
          {
          m_ProxyBase = m_ProxyEngine;
          m_ProxyEngine.Open();
          int iRetStatus = (int)m_ProxyEngine.I_ConnectionStatus();
          if(iRetStatus == 0) // SUCCESS
            esRetState = enumWcfConnectionStatus.Connected;
          else
            m_ProxyEngine.Close();
          }
        }


      catch(Exception e)
        {
        if(m_ProxyEngine != null && m_ProxyEngine.State == CommunicationState.Opened) m_ProxyEngine.Close();
        Msg = string.Format("v_ConnectHttp() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        }

      finally
        {
        if (LockTaken) Monitor.Exit(m_ProxyLock);
        }

      return esRetState;
      }


    protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
      {
      enumWcfConnectionStatus esRetState = enumWcfConnectionStatus.Unknown;
      string sUri;
      string Msg;


      try
        {
        sUri = string.Format(@"net.pipe://localhost/{0}", m_ServiceNameNamedPipes);
        EndpointAddress eaAddress = new EndpointAddress(sUri);


        NetNamedPipeBinding ee = new NetNamedPipeBinding();
        ee.Security.Mode = NetNamedPipeSecurityMode.None;

        ee.OpenTimeout = _ConnectionTO;
        ee.SendTimeout = TimeSpan.FromSeconds(5);
        ee.CloseTimeout = TimeSpan.FromSeconds(2);

        ee.MaxReceivedMessageSize = 700000;
        ee.ReaderQuotas.MaxArrayLength = 700000;


        Monitor.Enter(m_ProxyLock);

        m_ProxyEngine = new ServiceEngineClient(MonoWcfWorkaround.Binding(ee), MonoWcfWorkaround.Address(eaAddress));

        if(m_ProxyEngine != null)
          {
          m_ProxyBase = m_ProxyEngine;
          m_ProxyEngine.Open();
          int iRetStatus = (int)m_ProxyEngine.I_ConnectionStatus();
          if(iRetStatus == 0) // SUCCESS
            esRetState = enumWcfConnectionStatus.Connected;
          else
            m_ProxyEngine.Close();
          }
        }


      catch(Exception e)
        {
        if(m_ProxyEngine.State == CommunicationState.Opened) m_ProxyEngine.Close();
        Msg = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return esRetState;
      }


    protected override int v_TestConnection()
      {
      return ConnectionStatus();
      }


    protected override void v_Connected()
      {
      }
    #endregion

    }


  }



namespace WcfConnectionLib.ServiceCloudViewShare
  {
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
  public class ServiceCloudViewShareClient : System.ServiceModel.ClientBase<IServiceCloudViewShare>, IServiceCloudViewShare
    {
    public ServiceCloudViewShareClient()
      {
      }


    public ServiceCloudViewShareClient(string endpointConfigurationName)
    : base(endpointConfigurationName)
      {
      }


    public ServiceCloudViewShareClient(string endpointConfigurationName, string remoteAddress)
    : base(endpointConfigurationName, remoteAddress)
      {
      }


    public ServiceCloudViewShareClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
    : base(endpointConfigurationName, remoteAddress)
      {
      }


    public ServiceCloudViewShareClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
    : base(binding, remoteAddress)
      {
      }


    public int I_ConnectionStatus()
      {
      return base.Channel.I_ConnectionStatus();
      }


    public int I_Attach(System.Guid _ShareId)
      {
      return base.Channel.I_Attach(_ShareId);
      }


    public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
      {
      return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
      }
    }
  }
