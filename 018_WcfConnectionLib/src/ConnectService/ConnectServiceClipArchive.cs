/*
 * Wraps a client proxy for a remote clip archive service, reached over net.tcp, WS-HTTP or named
 * pipes. It offers only a status query and an opaque byte command. The three v_Connect overrides
 * create a ServiceClipArchiveClient under m_ProxyLock and share it through m_ProxyBase, then open
 * it, make one status round-trip and register m_Id with I_Initialize, returning Connected only for
 * result 0. Requests forward only while m_WcfConnectionStatus is Connected; otherwise they return
 * the preset 14, and exceptions are logged and switch the state to UnableToConnect.
 * IPAddressUpdate defers to the base class and then rebuilds the diagnostic name from the updated
 * host and address.
 */
using System;
using System.Net;
using System.ServiceModel;
using WcfConnectionLib.ServiceClipArchive;
using _calnoTo;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
  /// <summary>
  /// Unlike ConnectServiceClip, this class exposes no image requests and does not implement
  /// ICommonImageSource.
  /// </summary>
  public class ConnectServiceClipArchive : ConnectServiceBase
  {
    /// <summary>
    /// Replaced on every connect while m_ProxyLock is held, and mirrored into m_ProxyBase.
    /// </summary>
    private ServiceClipArchiveClient    m_ProxyClipArchive = null;
    /// <summary>
    /// Guid.Empty unless the Guid constructor is used; that value is still sent to I_Initialize on
    /// each connect.
    /// </summary>
    private Guid                        m_Id = Guid.Empty;

    /// <summary>
    /// Sets only m_ServiceNameNamedPipes, so the TCP and HTTP service names are left as the base
    /// class set them.
    /// </summary>
    public ConnectServiceClipArchive( bool _DiagEnable, double _DiagParentId ) : base( _DiagEnable, _DiagParentId, "CS_ClipArchive" )
    {
      // initialize vars
      m_DiagName = string.Format("WCF::ClipArchive ({0})", m_DiagName);
      // All three constructors log this same info text, so the log entry does not show which
      // overload ran.
      m_DiagSendMsg(enumDiagMsgType.Info, "ConnectServiceConfigFile() called", true);

      m_ServiceNameNamedPipes = "ServiceClipArchive";
    }

    /// <summary>
    /// Takes endpoint settings like ConnectServiceClip, but forwards the caller's diagnostics flag
    /// and parent id and leaves m_Id at Guid.Empty.
    /// </summary>
    public ConnectServiceClipArchive( string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort,
                                      enumWcfConnectionType _WcfConnectionType, int _SendTimeout, bool _DiagEnable, double _DiagParentId)
                                      : base( _ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, _DiagEnable, _DiagParentId, "CS_ClipArchive" )
    {
      // initialize vars
      m_DiagName = string.Format("WCF::ClipArchive ({0})", m_DiagName);
      m_DiagSendMsg(enumDiagMsgType.Info, "ConnectServiceConfigFile() called", true);
      
      m_ServiceNameNetTcp = "ServiceClipArchive";
      m_ServiceNameWsHttp = "ServiceClipArchive";
      m_ServiceNameNamedPipes = "ServiceClipArchive";
    }

    /// <summary>
    /// The only overload that sets m_Id, so it is the one to use when the server must receive a
    /// specific id from I_Initialize.
    /// </summary>
    public ConnectServiceClipArchive( Guid _Id, string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort,
                                      enumWcfConnectionType _WcfConnectionType, int _SendTimeout, bool _DiagEnable, double _DiagParentId)
                                      : base( _ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, _DiagEnable, _DiagParentId, "CS_ClipArchive" )
    {
      // initialize vars
      m_DiagName = string.Format("WCF::ClipArchive ({0})", m_DiagName);
      m_DiagSendMsg(enumDiagMsgType.Info, "ConnectServiceConfigFile() called", true);
      m_Id = _Id;

      m_ServiceNameNetTcp = "ServiceClipArchive";
      m_ServiceNameWsHttp = "ServiceClipArchive";
      m_ServiceNameNamedPipes = "ServiceClipArchive";
    }


    /// <summary>
    /// Returns the server's status while connected and 14 otherwise or on an exception;
    /// v_TestConnection relies on this.
    /// </summary>
    public int ConnectionStatus()
    {
      int rtnVal = 14;
      string msgTxt;

      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        // set the WCF connection status
        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClipArchive.I_ConnectionStatus();
      }
      catch( Exception e )
      {
        // Logging and moving to UnableToConnect drops the Connected state, so later requests skip
        // the proxy until a new connect succeeds.
        msgTxt = string.Format("ConnectionStatus() Exception = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
        m_ConnectionUpdate( enumWcfConnectionStatus.UnableToConnect );
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        System.Threading.Monitor.Exit(m_ProxyLock);
      }

      return rtnVal;
    }

    /// <summary>
    /// Passes the command id and request bytes through unchanged; the reply is null and _RetCode
    /// stays 14 unless a connected server answers.
    /// </summary>
    public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
    {
      byte[]    CommandReply = null;
      string    msgTxt;

      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          CommandReply =  m_ProxyClipArchive.I_Command(_CommandId, _CommandRequest, ref _RetCode);
      }
      catch( Exception e )
      {
        msgTxt = string.Format("Command() catch(Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
        m_ConnectionUpdate( enumWcfConnectionStatus.UnableToConnect );
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        System.Threading.Monitor.Exit(m_ProxyLock);
      }
      return CommandReply;
    }

    /// <summary>
    /// Lets the base class apply the new address first, then rebuilds the diagnostic name from the
    /// fields it just updated. For example, host HOST with a null address gives "WCF::ClipArchive
    /// (HOST(?))".
    /// </summary>
    public override void IPAddressUpdate( IPAddress _IPAddress, bool _TestImmediately )
    {
      string msgTxt;

      try
      {
        base.IPAddressUpdate( _IPAddress, _TestImmediately );

        // update the diag name to bettter reflect the host computer and IP
        m_DiagName = string.Format("WCF::ClipArchive ({0}({1}))", m_ComputerName, m_IPAddress != null ? m_IPAddress.ToString() : "?");
      }
      catch( Exception e )
      {
        // Logs the full exception text including the stack, and does not rethrow, so callers never
        // see a failure from this override.
        msgTxt = string.Format("IPAddressUpdate() catch (Exception e)\n{0}", e.ToString());
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
      }
    }

    /// <summary>
    /// Same steps as the TCP connect in ConnectServiceClip, but it creates a
    /// ServiceClipArchiveClient and registers m_Id, which may be Guid.Empty.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectNetTcp( TimeSpan _ConnectionTO)
    {
      enumWcfConnectionStatus rtnVal = enumWcfConnectionStatus.NotConnected;
      EndpointAddress endpAddr;
      NetTcpBinding   tcbinding;
      string uriTxt;
      string msgTxt;
      int ret = 99;

      // The finally block checks IsEntered because failures while building the URI or binding
      // happen before the lock is taken.
      try
      {
        // create the endpoint address
        if( m_IPAddress != null )
        {
          lock( m_IPAddress )
            uriTxt = string.Format( @"net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp );
        }
        else
          uriTxt = string.Format( @"net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp );

        endpAddr = new EndpointAddress( uriTxt );

        tcbinding = new NetTcpBinding();
        tcbinding.Security.Mode                   = SecurityMode.None;
        if (tcbinding.ReliableSession != null) tcbinding.ReliableSession.Enabled         = true;
        if (tcbinding.ReliableSession != null) tcbinding.ReliableSession.Ordered         = true;
        tcbinding.OpenTimeout                     = _ConnectionTO;
        // Uses the constructor's send timeout in seconds; the 700000-byte limits below make any
        // larger reply throw during the call.
        tcbinding.SendTimeout                     = TimeSpan.FromSeconds( m_WcfSendTimeout );
        tcbinding.CloseTimeout                    = TimeSpan.FromSeconds( 2 );                 // 2 second close timeout
        tcbinding.MaxReceivedMessageSize          = 700000;                                           // Max image size
        tcbinding.ReaderQuotas.MaxArrayLength     = 700000;                                           // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        m_ProxyClipArchive = new ServiceClipArchiveClient( MonoWcfWorkaround.Binding(tcbinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClipArchive != null )
        {
          // Assigned before Open so the base class already refers to the new proxy if opening
          // fails.
          m_ProxyBase = m_ProxyClipArchive;

          m_ProxyClipArchive.Open();
          
          m_ProxyClipArchive.I_ConnectionStatus();

          // Any non-zero result closes the proxy and leaves the method returning NotConnected.
          ret = m_ProxyClipArchive.I_Initialize( m_Id );
          if( ret == 0 )
            rtnVal =  enumWcfConnectionStatus.Connected;
          else
          {
            // after error in Initialize, close connection.
            m_ProxyBase.Close();
          }
          
        }
      }
      catch( Exception e )
      {
        // Closes the proxy only if it reached the Opened state; other states are left untouched.
        if( m_ProxyClipArchive != null && m_ProxyClipArchive.State == CommunicationState.Opened )
          m_ProxyClipArchive.Close();

        msgTxt = string.Format("v_ConnectionNetTcpCreate() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        if( System.Threading.Monitor.IsEntered(m_ProxyLock) )
          System.Threading.Monitor.Exit(m_ProxyLock);
      }

      return rtnVal;
    }

    /// <summary>
    /// WS-HTTP variant with MTOM encoding, an 800000-byte limit, no default web proxy and a
    /// LockTaken flag that decides whether the finally block releases m_ProxyLock.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectHttp( TimeSpan _ConnectionTO )
    {
      enumWcfConnectionStatus rtnVal = enumWcfConnectionStatus.NotConnected;
      bool LockTaken = false;
      EndpointAddress endpAddr;
      WSHttpBinding   wsbinding;
      string          httpUri;
      string          msgTxt;
      int ret = 99;

      try
      {
        
        // create the endpoint address
        if( m_IPAddress != null )
        {
          lock( m_IPAddress )
            httpUri = string.Format( @"http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp );
        }
        else
          httpUri = string.Format( @"http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp );
  
        endpAddr = new EndpointAddress( httpUri );

        wsbinding = new WSHttpBinding();
        wsbinding.Security.Mode             = SecurityMode.None;
        if (wsbinding.ReliableSession != null) wsbinding.ReliableSession.Enabled   = true;
        // Requests go directly to the host and port in httpUri instead of through the system
        // proxy.
        wsbinding.UseDefaultWebProxy        = false;
        wsbinding.OpenTimeout               = _ConnectionTO;
        wsbinding.SendTimeout               = TimeSpan.FromSeconds( m_WcfSendTimeout );   
        wsbinding.CloseTimeout              = TimeSpan.FromSeconds( 2 );      
        wsbinding.MessageEncoding           = System.ServiceModel.WSMessageEncoding.Mtom;
        wsbinding.MaxReceivedMessageSize    = 800000;     // Max image size
        wsbinding.ReaderQuotas.MaxArrayLength = 800000;   // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock, ref LockTaken);

        m_ProxyClipArchive = new ServiceClipArchiveClient( MonoWcfWorkaround.Binding(wsbinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClipArchive != null )
        {
          m_ProxyBase = m_ProxyClipArchive;

          m_ProxyClipArchive.Open();

          m_ProxyClipArchive.I_ConnectionStatus();

          ret = m_ProxyClipArchive.I_Initialize(m_Id);
          if( ret == 0 )
            rtnVal =  enumWcfConnectionStatus.Connected;
          else
          {
            // after error in Initialize, close connection.
            m_ProxyBase.Close();
          }
          
        }
      }
      catch( Exception e )
      {
        if( m_ProxyClipArchive != null && m_ProxyClipArchive.State == CommunicationState.Opened )
          m_ProxyClipArchive.Close();

        msgTxt = string.Format("v_ConnectHttp() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        if( LockTaken )
          System.Threading.Monitor.Exit(m_ProxyLock);
      }

      return rtnVal;
    }

    /// <summary>
    /// Always targets a pipe on localhost, so host, address and ports are ignored and the send
    /// timeout is a fixed 5 seconds.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectNamedPipes( TimeSpan _ConnectionTO )
    {
      enumWcfConnectionStatus rtnVal = enumWcfConnectionStatus.NotConnected;
      EndpointAddress endpAddr;
      NetNamedPipeBinding npBinding;
      string pipeUri;
      string msgTxt;
      int ret = 99;

      try
      {
        // create the endpoint address
        pipeUri = string.Format("net.pipe://localhost/{0}", m_ServiceNameNamedPipes);
        endpAddr = new EndpointAddress( pipeUri );

        npBinding = new System.ServiceModel.NetNamedPipeBinding();
        npBinding.Security.Mode                 = NetNamedPipeSecurityMode.None;
        npBinding.OpenTimeout                   = _ConnectionTO;
        npBinding.SendTimeout                   = System.TimeSpan.FromSeconds( 5 );     // 5 second send timeout (this may be too long)
        npBinding.CloseTimeout                  = System.TimeSpan.FromSeconds( 2 );     // 2 second close timeout
        npBinding.MaxReceivedMessageSize        = 700000;                               // Max image size
        npBinding.ReaderQuotas.MaxArrayLength   = 700000;                               // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        m_ProxyClipArchive = new ServiceClipArchiveClient( MonoWcfWorkaround.Binding(npBinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClipArchive != null )
        {
          m_ProxyBase = m_ProxyClipArchive;
          
          m_ProxyClipArchive.Open();

          m_ProxyClipArchive.I_ConnectionStatus();

          ret = m_ProxyClipArchive.I_Initialize( m_Id );
          if( ret == 0 )
            rtnVal =  enumWcfConnectionStatus.Connected;
          else
          {
            // after error in Initialize, close connection.
            m_ProxyBase.Close();
          }
          
        }
      }
      catch( Exception e )
      {
        if( m_ProxyClipArchive != null && m_ProxyClipArchive.State == CommunicationState.Opened )
          m_ProxyClipArchive.Close();

        msgTxt = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", e.Message);
        m_DiagSendMsg(enumDiagMsgType.Error, msgTxt, true);
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        if( System.Threading.Monitor.IsEntered(m_ProxyLock) )
          System.Threading.Monitor.Exit(m_ProxyLock);
      }

      return rtnVal;
    }

    /// <summary>
    /// The base class's connection test receives the ConnectionStatus result, 14 when not
    /// connected.
    /// </summary>
    protected override int v_TestConnection()
    {
      return ConnectionStatus();
    }

    /// <summary>
    /// No work is done after a connect; the three empty overrides below only satisfy the base
    /// class's abstract or virtual hooks.
    /// </summary>
    protected override void v_Connected()
    {
    }

    /// <summary>
    /// No diagnostic properties are created for this connection.
    /// </summary>
    protected override void v_DiagPropsCreate()
    {
    }

    protected override void v_DiagPropsUpdate()
    {
    }

  }
}
