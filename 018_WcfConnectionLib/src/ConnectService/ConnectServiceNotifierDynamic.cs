/*
 * Wraps a client for a local notifier service behind the shared connection base class. Only
 * v_ConnectNamedPipes builds a proxy; the TCP and HTTP hooks return Unknown, so a connection can
 * come only over a net.pipe address on localhost. Each public call first requires the Connected
 * status, then makes its proxy call inside m_ProxyLock so it cannot overlap a reconnect that
 * replaces the proxy. On any exception the call logs the message, marks the connection
 * UnableToConnect and returns the default result 1.
 */
using System;
using System.Threading;
using System.ServiceModel;

using WcfConnectionLib.ServiceNotifierDynamic;

using _calnoTo;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using MicrosoftWorkAround;


namespace WcfConnectionLib.ConnectService
  {
  public class ConnectServiceNotifierDynamic : ConnectServiceBase
    {
    /// <summary>
    /// Set by v_ConnectNamedPipes, which also stores it in m_ProxyBase; it is null until a
    /// named-pipe connect has run.
    /// </summary>
    private ServiceNotifierDynamicClient m_ProxyNotifierDynamic;


    public ConnectServiceNotifierDynamic()
    : base(false, 0.0, "CS_NotifierDynamic")
      {
      // Wraps whatever name the base constructor left in m_DiagName, so log lines from this class
      // carry the notifier prefix.
      m_DiagName = string.Format("WCF::NotifierDynamic ({0})", m_DiagName);
      m_ServiceNameNamedPipes = "ServiceNotifierDynamic";
      }

 
    public int ConnectionStatus()
      {
      string Msg;
      // Returned as 1 when the proxy call throws; a value sent back by the service is passed
      // through unchanged.
      int iRetStatus = 1;


      // Calling before a connection exists throws instead of reporting through the return value.
      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        iRetStatus = m_ProxyNotifierDynamic.I_ConnectionStatus();
        }


      catch(Exception e)
        {
        Msg = string.Format("ConnectionStatus() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        // Any failure of a proxy call is treated as a lost connection, not just a failed request.
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }


    public int Create(Guid _Id, Boolean _DiagEnable, double _DiagParentId)
      {
      string Msg;
      int iRetStatus = 1;


      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        // Forwards the id, diagnostics flag and parent id to the service unchanged.
        iRetStatus = m_ProxyNotifierDynamic.I_Create(_Id, _DiagEnable, _DiagParentId);
        }

      catch(Exception e)
        {
        Msg = string.Format("Create() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }


    public int Release()
      {
      string Msg;
      int iRetStatus = 1;


      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");


      try
        {
        Monitor.Enter(m_ProxyLock);

        iRetStatus = m_ProxyNotifierDynamic.I_Release();
        }

      catch(Exception e)
        {
        Msg = string.Format("Release() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }

 
    #region

    protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
      {
      return enumWcfConnectionStatus.Unknown;
      }


    protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
      {
      return enumWcfConnectionStatus.Unknown;
      }


    /// <summary>
    /// Success means the proxy opened and one I_ConnectionStatus call came back without throwing.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
      {
      string Msg;
      enumWcfConnectionStatus esRetState = enumWcfConnectionStatus.Unknown;

      try
        {
        // The address is fixed here and does not read m_ServiceNameNamedPipes.
        string sUri = @"net.pipe://localhost/ServiceNotifierDynamic";
        EndpointAddress eaAddress = new EndpointAddress(sUri);

        NetNamedPipeBinding ee = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

        ee.OpenTimeout = _ConnectionTO;
        ee.SendTimeout = TimeSpan.FromSeconds(5);
        ee.CloseTimeout = TimeSpan.FromSeconds(2);

        // The proxy is replaced under m_ProxyLock so the public calls, which take the same lock,
        // never use a proxy that is still being opened.
        Monitor.Enter(m_ProxyLock);

        m_ProxyNotifierDynamic = new ServiceNotifierDynamicClient(MonoWcfWorkaround.Binding(ee), MonoWcfWorkaround.Address(eaAddress));

        if(m_ProxyNotifierDynamic != null)
          {
          m_ProxyBase = m_ProxyNotifierDynamic;
          m_ProxyNotifierDynamic.Open();
          m_ProxyNotifierDynamic.I_ConnectionStatus();
          // The status value returned just above is not checked; any reply counts as connected.
          esRetState = enumWcfConnectionStatus.Connected;
          }
        }


      catch(Exception e)
        {
        if(m_ProxyNotifierDynamic.State == CommunicationState.Opened) m_ProxyNotifierDynamic.Close();
        Msg = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, Msg);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return esRetState;
      }


    /// <summary>
    /// Delegates to ConnectionStatus, which throws when the status is not Connected.
    /// </summary>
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
