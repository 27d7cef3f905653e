/*
 * Wraps a client proxy for a remote clip service that serves images and commands, reachable over
 * net.tcp, WS-HTTP or named pipes. The three v_Connect overrides build a binding and endpoint,
 * create a ServiceClipClient and store it in both m_ProxyClip and m_ProxyBase. Each then opens it,
 * makes one status round-trip and registers m_Id through I_Initialize; Connected is returned only
 * when that call returns 0. Every public request enters m_ProxyLock and forwards to the proxy only
 * while m_WcfConnectionStatus is Connected; otherwise the preset code 14 and a null or unchanged
 * result come back. Any exception is logged and reported through
 * m_ConnectionUpdate(UnableToConnect), and v_TestConnection reuses ConnectionStatus for the base
 * class's connection test.
 */
using System;
using System.Net;
using System.ServiceModel;
using WcfConnectionLib.ServiceClip;
using _calnoTo;
using _calnoTo.WcfConnection;
using _calnoTo.Diagnostics;
using _calnoTo.CommonImageSource;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
  /// <summary>
  /// Implements ICommonImageSource, so callers can hold this object through that interface and use
  /// the image and boundary requests without knowing which transport is in use.
  /// </summary>
  public class ConnectServiceClip : ConnectServiceBase, ICommonImageSource
  {
    /// <summary>
    /// Guid sent to the server by I_Initialize on every connect; it is set once in the constructor
    /// and never changes afterwards.
    /// </summary>
    private Guid                m_Id;
    /// <summary>
    /// Replaced on each connect while m_ProxyLock is held; the same object is also stored in
    /// m_ProxyBase so the base class can reach it.
    /// </summary>
    private ServiceClipClient   m_ProxyClip = null;

    /// <summary>
    /// Sets only the Guid, the diagnostic name prefix and the service names; host, address, ports,
    /// transport and send timeout are left to the base constructor, which is given diagnostics off,
    /// parent id 0 and the name "CS_Clip".
    /// </summary>
    public ConnectServiceClip( Guid _Id) : base( false, 0, "CS_Clip" )
    {
      // initialize vars
      m_DiagName = string.Format("WCF::Clip ({0})", m_DiagName);
      m_Id = _Id;
      
      m_ServiceNameNetTcp = "ServiceClip";
      m_ServiceNameWsHttp = "ServiceClip";
      m_ServiceNameNamedPipes = "ServiceClip";
    }

    /// <summary>
    /// Passes all endpoint settings to the base class, which the v_Connect methods later read as
    /// m_ComputerName, m_IPAddress, m_NetTcpPort, m_HttpPort and m_WcfSendTimeout.
    /// </summary>
    public ConnectServiceClip( string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort,
                                      enumWcfConnectionType _WcfConnectionType, int _SendTimeout, Guid _Id )
                                      : base( _ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0, "CS_Clip" )
    {
      // initialize vars
      m_DiagName = string.Format( "WCF::Clip ({0})", m_DiagName );
      m_Id = _Id;

      m_ServiceNameNetTcp = "ServiceClip";
      m_ServiceNameWsHttp = "ServiceClip";
      m_ServiceNameNamedPipes = "ServiceClip";
    }

    /// <summary>
    /// Returns the server's own status value while connected; when not connected, or if the call
    /// throws, the preset 14 is returned, so callers cannot tell those two cases apart from the
    /// value alone.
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
          rtnVal = m_ProxyClip.I_ConnectionStatus();
      }
      catch (Exception e)
      {
        // Any failure, including a timeout or a faulted channel, is logged and marks the
        // connection UnableToConnect, which takes it out of the Connected state that every request
        // here checks.
        msgTxt = string.Format( "ConnectionStatus() Exception = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Forwards an opaque command id and request bytes unchanged. The reply is null and _RetCode
    /// stays 14 unless the service is connected and answers.
    /// </summary>
    public byte[] Command( int _CommandId, byte[] _CommandRequest, ref int _RetCode )
    {
      byte[] CommandReply = null;
      string msgTxt;

      // The code is preset before the lock is taken, so it holds 14 even when the guarded call is
      // skipped or throws partway.
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        // Status is read under m_ProxyLock, which the connect methods also hold while they swap
        // the proxy, so a request never runs against a half-built proxy.
        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          CommandReply =  m_ProxyClip.I_Command( _CommandId, _CommandRequest, ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "Command() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Outputs only through ref arguments: the boundary values keep whatever the caller passed in
    /// unless the connected server sets them, so callers should trust them only when _RetCode has
    /// been changed from 14.
    /// </summary>
    public void BoundariesRequest( ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode )
    {
      string msgTxt;

      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          m_ProxyClip.I_BoundariesRequest( ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "BoundariesRequest() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
        m_ConnectionUpdate( enumWcfConnectionStatus.UnableToConnect );
      }
      finally
      {
        //
        // UnLock(m_ProxyLock) 
        //
        System.Threading.Monitor.Exit(m_ProxyLock);
      }
    }

    /// <summary>
    /// Asks for _NumImages images starting at _Offset, together with _PrevImageId. The packed image
    /// bytes come back as one array, or null when the service is not connected or the call fails.
    /// </summary>
    public byte[] ImageByOffset( int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode)
    {
      byte[] rtnVal = null;
      string msgTxt;
      
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClip.I_ImageByOffset( _Offset, _NumImages, _PrevImageId,  ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "ImageByOffset() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Fetches a single image by its id; the result is null with _RetCode 14 when the service is
    /// not connected.
    /// </summary>
    public byte[] ImageById( long _ImageId, ref int _RetCode )
    {
      byte[] rtnVal = null;
      string msgTxt;
      
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClip.I_ImageById( _ImageId, ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "ImageById() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Fetches the image for _TimeStamp, passing along _PrevImageId; it follows the same lock,
    /// state check and fallback pattern as the other image requests.
    /// </summary>
    public byte[] ImageByTime( long _TimeStamp, long _PrevImageId, ref int _RetCode)
    {
      byte[] rtnVal = null;
      string msgTxt;
      
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClip.I_ImageByTime( _TimeStamp, _PrevImageId, ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "ImageByTime() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Takes no selector besides _RetCode; the choice of image is made entirely by the server.
    /// </summary>
    public byte[] ImageUpper( ref int _RetCode)
    {
      byte[] rtnVal = null;
      string msgTxt;
      
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClip.I_ImageUpper( ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "ImageUpper() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Same shape as ImageByOffset, but without a previous-image id.
    /// </summary>
    public byte[] ImageLower( int _Offset, int _NumImages, ref int _RetCode )
    {
      byte[] rtnVal = null;
      string msgTxt;
      
      _RetCode = 14;
      try
      {
        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        if( m_WcfConnectionStatus == enumWcfConnectionStatus.Connected )
          rtnVal = m_ProxyClip.I_ImageLower( _Offset, _NumImages, ref _RetCode );
      }
      catch( Exception e )
      {
        msgTxt = string.Format( "ImageLower() catch(Exception) = {0}", e.Message );
        m_DiagSendMsg( enumDiagMsgType.Error, msgTxt, true );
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
    /// Connects over TCP: it builds the URI from the address or the host name, sets up an unsecured
    /// binding, then creates, opens and registers the proxy while holding m_ProxyLock. It returns
    /// NotConnected on any failure or a non-zero I_Initialize result.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectNetTcp( TimeSpan _ConnectionTO)
    {
      enumWcfConnectionStatus rtnVal = enumWcfConnectionStatus.NotConnected;
      EndpointAddress endpAddr;
      NetTcpBinding   tcbinding;
      string uriTxt;
      string msgTxt;
      int ret = 99;

      // The finally block checks Monitor.IsEntered because an exception in URI or binding setup
      // happens before the lock is entered, and Exit without ownership would throw.
      try
      {
        // create the endpoint address
        if( m_IPAddress != null )
        {
          // The IPAddress object itself is locked while it is formatted, which serializes this
          // read with any other code that locks the same instance.
          lock( m_IPAddress )
            uriTxt = string.Format( @"net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp );
        }
        else
          uriTxt = string.Format( @"net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp );

        endpAddr = new EndpointAddress( uriTxt );

        tcbinding = new NetTcpBinding();
        // Security None means messages are neither signed nor encrypted; reliable, ordered
        // sessions are set only when the binding exposes a ReliableSession object.
        tcbinding.Security.Mode                   = SecurityMode.None;
        if (tcbinding.ReliableSession != null) tcbinding.ReliableSession.Enabled         = true;
        if (tcbinding.ReliableSession != null) tcbinding.ReliableSession.Ordered         = true;
        tcbinding.OpenTimeout                     = _ConnectionTO;
        // The send timeout comes from the constructor's _SendTimeout in seconds; for example, 10
        // gives each request 10 seconds before it throws into the request's catch.
        tcbinding.SendTimeout                     = TimeSpan.FromSeconds( m_WcfSendTimeout );
        tcbinding.CloseTimeout                    = TimeSpan.FromSeconds( 2 );                 // 2 second close timeout
        // Limits replies to 700000 bytes. A larger image makes the call throw, and the request's
        // catch then marks the connection UnableToConnect.
        tcbinding.MaxReceivedMessageSize          = 700000;                                           // Max image size
        tcbinding.ReaderQuotas.MaxArrayLength     = 700000;                                           // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        m_ProxyClip = new ServiceClipClient( MonoWcfWorkaround.Binding(tcbinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClip != null )
        {
          // Stored before Open so the base reference points at the new proxy even if Open throws.
          m_ProxyBase = m_ProxyClip;

          m_ProxyClip.Open();
          
          // The status result is discarded; the call only proves a round trip works before
          // registration, and a failure throws into the catch.
          m_ProxyClip.I_ConnectionStatus();

          // Only 0 counts as success. Any other value closes the proxy through m_ProxyBase and
          // leaves rtnVal NotConnected.
          ret = m_ProxyClip.I_Initialize( m_Id );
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
        // Only an Opened proxy is closed here; a proxy left Created or Faulted by the exception is
        // left as it is.
        if( m_ProxyClip != null && m_ProxyClip.State == CommunicationState.Opened )
          m_ProxyClip.Close();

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
    /// HTTP variant of v_ConnectNetTcp. It uses the same proxy steps with a WSHttpBinding, MTOM
    /// encoding and a larger 800000-byte limit, and it tracks the lock with a LockTaken flag
    /// instead of IsEntered.
    /// </summary>
    protected override enumWcfConnectionStatus v_ConnectHttp( TimeSpan _ConnectionTO )
    {
      enumWcfConnectionStatus rtnVal = enumWcfConnectionStatus.NotConnected;
      // Set by Monitor.Enter(obj, ref bool) only once the lock is actually held, so the finally
      // block releases it only then.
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
        // Turns off the system default web proxy, so requests go straight to the host and port in
        // httpUri.
        wsbinding.UseDefaultWebProxy        = false;
        wsbinding.OpenTimeout               = _ConnectionTO;
        wsbinding.SendTimeout               = TimeSpan.FromSeconds( m_WcfSendTimeout ); ;
        wsbinding.CloseTimeout              = TimeSpan.FromSeconds( 2 );                // 2 second close timeout
        // MTOM sends large binary fields such as image arrays as raw MIME parts instead of base64
        // text.
        wsbinding.MessageEncoding           = System.ServiceModel.WSMessageEncoding.Mtom;
        wsbinding.MaxReceivedMessageSize    = 800000;     // Max image size
        wsbinding.ReaderQuotas.MaxArrayLength = 800000;   // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock, ref LockTaken);

        m_ProxyClip = new ServiceClipClient( MonoWcfWorkaround.Binding(wsbinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClip != null )
        {
          m_ProxyBase = m_ProxyClip;

          m_ProxyClip.Open();

          m_ProxyClip.I_ConnectionStatus();

          ret = m_ProxyClip.I_Initialize(m_Id);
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
        if( m_ProxyClip != null && m_ProxyClip.State == CommunicationState.Opened )
          m_ProxyClip.Close();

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
        // Unlike TCP and HTTP, the pipe send timeout is fixed at 5 seconds and ignores
        // m_WcfSendTimeout.
        npBinding.SendTimeout                   = System.TimeSpan.FromSeconds( 5 );     // 5 second send timeout (this may be too long)
        npBinding.CloseTimeout                  = System.TimeSpan.FromSeconds( 2 );     // 2 second close timeout
        npBinding.MaxReceivedMessageSize        = 700000;                               // Max image size
        npBinding.ReaderQuotas.MaxArrayLength   = 700000;                               // Max image size

        //
        // Lock(m_ProxyLock) 
        //
        System.Threading.Monitor.Enter(m_ProxyLock);

        m_ProxyClip = new ServiceClipClient( MonoWcfWorkaround.Binding(npBinding), MonoWcfWorkaround.Address(endpAddr));

        if( m_ProxyClip != null )
        {
          m_ProxyBase = m_ProxyClip;
          
          m_ProxyClip.Open();

          m_ProxyClip.I_ConnectionStatus();

          ret = m_ProxyClip.I_Initialize( m_Id );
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
        if( m_ProxyClip != null && m_ProxyClip.State == CommunicationState.Opened )
          m_ProxyClip.Close();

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
    /// The base class's connection test gets the same value as ConnectionStatus, including 14 when
    /// not connected.
    /// </summary>
    protected override int v_TestConnection()
    {
      return ConnectionStatus();
    }

    /// <summary>
    /// No extra work is done after a successful connect.
    /// </summary>
    protected override void v_Connected()
    {
    }
  }
}
