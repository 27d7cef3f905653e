/*
 * Wraps a client for a local upgrade event service behind the shared connection base class,
 * reachable only over a localhost named pipe; the TCP and HTTP hooks return Unknown. Public calls
 * require the Connected status and run their proxy call inside m_ProxyLock, the same lock
 * v_ConnectNamedPipes holds while it replaces the proxy. Failures are written with Trace.WriteLine
 * rather than the diagnostics channel, and every failed proxy call marks the connection
 * UnableToConnect. The two process calls return their outcome only through the ref code.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

using WcfConnectionLib.ServiceUpgradePostEvent;

using _calnoTo.WcfConnection;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
  {
  public class ConnectServiceUpgradePostEvent : ConnectServiceBase
    {
    /// <summary>
    /// Set by v_ConnectNamedPipes and mirrored into m_ProxyBase; null until a named-pipe connect
    /// has run.
    /// </summary>
    private ServiceUpgradePostEventClient m_ProxyUpgradePostEvent;


    public ConnectServiceUpgradePostEvent()
    : base(false, 0.0, "ServiceUpgradePostEvent")
      {
      // Sets the name through the base DiagName property instead of wrapping m_DiagName.
      DiagName = @" UpgradePostEvent";
      m_ServiceNameNamedPipes = "ServiceUpgradePostEvent";
      }

 
    public int ConnectionStatus()
      {
      string Msg;
      // Returned as 1 when the proxy call throws; otherwise the service's value is passed through.
      int iRetStatus = 1;

      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");

      try
        {
        Monitor.Enter(m_ProxyLock);

        iRetStatus = m_ProxyUpgradePostEvent.I_ConnectionStatus();
        }

      catch(Exception e)
        {
        Msg = string.Format(@"ConnectServiceUpgradePostEvent::ConnectionStatus() Exception = {0}", e.Message);
        Trace.WriteLine(Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }

      return iRetStatus;
      }


    /// <summary>
    /// _RetCode is passed to the service by reference; if the call throws, the caller's value is
    /// left as it was, since this method never assigns it.
    /// </summary>
    public void ProcessMonitor(int _ProcessId, int _Timeout, ref int _RetCode)
      {
      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");
      
      try
        {
        Monitor.Enter(m_ProxyLock);

        m_ProxyUpgradePostEvent.I_ProcessMonitor(_ProcessId, _Timeout, ref _RetCode);
        }


      catch(Exception e)
        {
        string Msg = string.Format(@"ConnectServiceUpgradePostEvent::ProcessMonitor() Exception = {0}", e.Message);
        Trace.WriteLine(Msg);
        // Any exception, including a timeout from the 5 second send limit set at connect, marks
        // the connection as lost.
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }
      }


    /// <summary>
    /// Passes step text, status text and progress for one process to the service; the outcome comes
    /// back only in _RetCode.
    /// </summary>
    public void ProcessStatus(int _ProcessId, string _Step, string _Status, int _Progress, ref int _RetCode)
      {
      if(m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
        throw new InvalidOperationException(@"Not connected to service");

      try
        {
        Monitor.Enter(m_ProxyLock);

        m_ProxyUpgradePostEvent.I_ProcessStatus(_ProcessId, _Step, _Status, _Progress, ref _RetCode);
        }


      catch(Exception e)
        {
        string Msg = string.Format(@"ConnectServiceUpgradePostEvent::ProcessStatus() Exception = {0}", e.Message);
        Trace.WriteLine(Msg);
        m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
        }

      finally
        {
        Monitor.Exit(m_ProxyLock);
        }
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
    /// Success means the proxy opened and one I_ConnectionStatus call returned without throwing.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
      {
      string Msg;
      enumWcfConnectionStatus esRetState = enumWcfConnectionStatus.Unknown;


      try
        {
        // Fixed address; m_ServiceNameNamedPipes from the constructor is not read here.
        string sUri = @"net.pipe://localhost/ServiceUpgradePostEvent";
        EndpointAddress eaAddress = new EndpointAddress(sUri);

        NetNamedPipeBinding nnBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

        nnBinding.OpenTimeout = _ConnectionTO;
        nnBinding.SendTimeout = TimeSpan.FromSeconds(5);
        nnBinding.CloseTimeout = TimeSpan.FromSeconds(2);

        // Taken before the proxy is replaced so public calls holding m_ProxyLock never see a proxy
        // still being opened.
        Monitor.Enter(m_ProxyLock);

        m_ProxyUpgradePostEvent = new ServiceUpgradePostEventClient(MonoWcfWorkaround.Binding(nnBinding), MonoWcfWorkaround.Address(eaAddress));

        if(m_ProxyUpgradePostEvent != null)
          {
          m_ProxyBase = m_ProxyUpgradePostEvent;
          m_ProxyUpgradePostEvent.Open();
          m_ProxyUpgradePostEvent.I_ConnectionStatus();
          // The returned status value is not checked; any reply counts as connected.
          esRetState = enumWcfConnectionStatus.Connected;
          }
        }


      catch(Exception e)
        {
        if(m_ProxyUpgradePostEvent.State == CommunicationState.Opened) m_ProxyUpgradePostEvent.Close();
        Msg = string.Format(@"ConnectServiceUpgradePostEvent::v_ConnectNamedPipes() catch (Exception) = {0}", e.Message);
        Trace.WriteLine(Msg);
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
