/*
 * Wraps a WCF client for the clip-creation service inside the connection lifecycle of
 * ConnectServiceBase. The v_Connect overrides build a binding and endpoint from the base's host,
 * port, timeout and service-name fields. Each one opens a new proxy and probes it before reporting
 * Connected. Once m_WcfConnectionStatus reads Connected, the public methods forward calls to that
 * proxy. Connecting and every call are serialized on m_ProxyLock, so only one call at a time
 * reaches the service. A failing call is logged through m_DiagSendMsg, reported as UnableToConnect
 * through m_ConnectionUpdate, and answered with the Failure return code rather than an exception.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ServiceModel;
using System.Net;
using System.Threading;

using _calnoTo;
using _calnoTo.Diagnostics;

using ManagedVariant;

using WcfConnectionLib;
using WcfConnectionLib.ServiceClipCreate;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
	/// <summary>
	/// Only the net.tcp and HTTP connect overrides build a proxy; the named-pipe override never
	/// does.
	/// </summary>
	public class ConnectServiceClipCreate:ConnectServiceBase
	{
		
		// service connection //
		private Guid m_Id;
		/// <summary>
		/// Replaced by each connect attempt and also published as m_ProxyBase; it is created and
		/// used only while m_ProxyLock is held.
		/// </summary>
		private ServiceClipCreateClient m_ProxyClipCreate;

		/// <summary>
		/// Passes the base only the three fixed arguments, so the host, ports and send timeout that
		/// the connect overrides read are whatever the base holds for this form.
		/// </summary>
		public ConnectServiceClipCreate(Guid _Id)
			: base(false, 0, "CS_ClipCreate")
		{
			// Wraps the diagnostic name set by the base constructor, so log text from this
			// instance carries the WCF::ClipCreate prefix.
			m_DiagName = string.Format("WCF::ClipCreate ({0})", m_DiagName);
			m_Id = _Id;

			m_ServiceNameNetTcp = "ServiceClipCreate";
			m_ServiceNameWsHttp = "ServiceClipCreate";
			m_ServiceNameNamedPipes = "ServiceClipCreate";
		}

		/// <summary>
		/// Full form: the host name, address, both ports, transport type and send timeout (in
		/// seconds, later turned into a TimeSpan) all go to the base.
		/// </summary>
		public ConnectServiceClipCreate(string _ComputerName, IPAddress _IPAddress, int _NetTcpPort, int _HttpPort,WcfConnection.enumWcfConnectionType _WcfConnectionType, int _SendTimeout, Guid _Id)
			: base(_ComputerName, _IPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout,false, 0, "CS_ClipCreate")
		{
			m_DiagName = string.Format("WCF::ClipCreate ({0})", m_DiagName);
			m_Id = _Id;
			m_ServiceNameNetTcp = "ServiceClipCreate";
			m_ServiceNameWsHttp = "ServiceClipCreate";
			m_ServiceNameNamedPipes = "ServiceClipCreate";
			
		}

		//////////////////////////////////
		///// External Functions /////////
		//////////////////////////////////
		#region External Functions
		public int ConnectionStatus()
		{
			// Stays Failure whenever the proxy call throws, since only a returned result
			// overwrites it.
			int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
			string ExMessage=null;

			// Checked before the lock is taken, so the caller gets an exception rather than a
			// return code when no connection is up.
			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				RetCode = m_ProxyClipCreate.I_ConnectionStatus();
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("ConnectionStatus() Exception = {0}", Ex.Message);

				// Any exception marks the connection UnableToConnect, including one raised by the
				// service operation itself.
				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			return RetCode;
		}
		public int Create(Guid _ClipArchiveId, byte[] _ClipCreateByteArray)
		{
			int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
			string ExMessage = null;

			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				// The archive id and the serialized create request travel in one message, bounded
				// by the binding limits of 700000 bytes (net.tcp) or 800000 bytes (HTTP).
				RetCode = m_ProxyClipCreate.I_Create(_ClipArchiveId, _ClipCreateByteArray);
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("Command() catch(Exception) = {0}", Ex.Message);

				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			return RetCode;
		}
		public int WriteImages(byte[] _ByteArray)
		{
			int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
			string ExMessage = null;

			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				// Like Create, the whole array goes in a single message and is subject to the
				// binding's MaxArrayLength.
				RetCode = m_ProxyClipCreate.I_WriteImage(_ByteArray);
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("WriteImage() catch(Exception) = {0}", Ex.Message);

				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			return RetCode;
		}
		public int WriteXmlValue(string _Path, string _Tag, byte[] _ByteArray)
		{
			int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
			string ExMessage = null;

			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				// Path and tag are passed through unchanged; the service decides how they address
				// the XML value.
				RetCode = m_ProxyClipCreate.I_WriteXmlValue(_Path, _Tag, _ByteArray);
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("WriteXmlValue() catch(Exception) = {0}", Ex.Message);

				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			return RetCode;
		}
		public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
		{
			byte[] RetVal = null;
			string ExMessage = null;

			// Set before the connection check, so the caller's variable reads Failure even when
			// the method throws. A reply from the service overwrites it through the ref parameter.
			_RetCode = (int)ReturnCodes.enumRetCodes.Failure;

			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				RetVal = m_ProxyClipCreate.I_Command(_CommandId, _CommandRequest, ref _RetCode);
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("Command() catch(Exception) = {0}", Ex.Message);

				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			// Null after a failure, so callers should check _RetCode as well.
			return RetVal;
		}
		public int Complete(int _Status)
		{
			int RetCode = (int)ReturnCodes.enumRetCodes.Failure;
			string ExMessage = null;

			if (m_WcfConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
			{
				throw (new InvalidOperationException("Not connected to service"));
			}

			try
			{
				System.Threading.Monitor.Enter(m_ProxyLock);
				// Passes the caller's status straight to the service; nothing in this class
				// changes afterward.
				RetCode = m_ProxyClipCreate.I_Complete(_Status);
			}
			catch (System.Exception Ex)
			{
				ExMessage = string.Format("Complete() catch(Exception) = {0}", Ex.Message);

				m_DiagSendMsg(enumDiagMsgType.Error,ExMessage,true);
				m_ConnectionUpdate(WcfConnection.enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_ProxyLock);
			}

			return RetCode;
		}
		#endregion

		///////////////////////////////////
		////// Protected Methods //////////
		///////////////////////////////////
		#region Protected Methods
		protected override WcfConnection.enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
		{
			string HostAddress;
			// Tells the finally block whether the Monitor was actually acquired, so Exit runs only
			// for a lock that is held.
			bool LockTaken = false;
			System.Text.StringBuilder Diagnostics = new System.Text.StringBuilder();

			WcfConnection.enumWcfConnectionStatus RetVal = WcfConnection.enumWcfConnectionStatus.NotConnected;

			try
			{
				// A configured IP address takes priority over the computer name, and the address
				// object is locked while it is formatted.
				if (m_IPAddress != null)
				{
					lock (m_IPAddress)
					{
						HostAddress = string.Format("net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp);
					}
				}
				else
				{
					HostAddress = string.Format("net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);
				}

				var endpointAddress = new EndpointAddress(HostAddress);

				var binding = new NetTcpBinding();
				// No transport security, and a reliable, ordered session whenever the binding
				// exposes one.
				binding.Security.Mode = SecurityMode.None;
				if (binding.ReliableSession != null) binding.ReliableSession.Enabled = true;
				if (binding.ReliableSession != null) binding.ReliableSession.Ordered = true;
				binding.OpenTimeout = _ConnectionTO;
				// m_WcfSendTimeout is in seconds, e.g. 30 gives a 30 s limit per call; closing
				// waits at most 2 s.
				binding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
				binding.CloseTimeout = TimeSpan.FromSeconds(2);
				// Largest accepted message and byte array over net.tcp: 700000 bytes.
				binding.MaxReceivedMessageSize = 700000;
				binding.ReaderQuotas.MaxArrayLength = 700000;
				
				// Held from proxy creation through the probe, so no External Function call sees a
				// half-opened proxy.
				System.Threading.Monitor.Enter(m_ProxyLock, ref LockTaken);
				m_ProxyClipCreate = new ServiceClipCreateClient(MonoWcfWorkaround.Binding(binding), MonoWcfWorkaround.Address(endpointAddress));
				
				if (m_ProxyClipCreate != null)
				{
					// Published to the base before Open, so the base holds the new proxy even if
					// opening fails.
					m_ProxyBase = m_ProxyClipCreate;
					m_ProxyClipCreate.Open();
					// Round-trip probe: Connected is returned only after the service actually
					// answers, not merely after Open succeeds.
					m_ProxyClipCreate.I_ConnectionStatus();
					RetVal = WcfConnection.enumWcfConnectionStatus.Connected;
				}
			}
			catch (System.Exception Ex)
			{
				// Only an opened proxy is closed; one that failed while opening is left as it is.
				if (m_ProxyClipCreate != null && m_ProxyClipCreate.State == System.ServiceModel.CommunicationState.Opened)
				{
					m_ProxyClipCreate.Close();
				}

				Diagnostics.AppendFormat("ConnectServiceClipCreate::v_ConnectionNetTcpCreate() catch (Exception) = {0}", Ex.Message);
				System.Diagnostics.Trace.WriteLine(Diagnostics.ToString());
			}
			finally
			{
				if (LockTaken)
				{
					System.Threading.Monitor.Exit(m_ProxyLock);
				}
			}

			// NotConnected on any failure; the exception is only traced.
			return (RetVal);

		}
		protected override WcfConnection.enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
		{
			// Same flow as the net.tcp connect, using an http URI on m_HttpPort and a
			// WSHttpBinding.
			string HostAddress;
			bool LockTaken = false;
			System.Text.StringBuilder Diagnostics = new System.Text.StringBuilder();

			WcfConnection.enumWcfConnectionStatus RetVal = WcfConnection.enumWcfConnectionStatus.NotConnected;

			try
			{
				if (m_IPAddress != null)
				{
					lock (m_IPAddress)
					{
						HostAddress = string.Format("http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp);
					}
				}
				else
				{
					HostAddress = string.Format("http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);
				}
			
				EndpointAddress endpointAddress = new EndpointAddress(HostAddress);

				WSHttpBinding binding = new WSHttpBinding();
				binding.Security.Mode = SecurityMode.None;
				if (binding.ReliableSession != null) binding.ReliableSession.Enabled = true;
				// Bypasses the system default web proxy, so requests go straight to the host.
				binding.UseDefaultWebProxy = false;
				binding.OpenTimeout = _ConnectionTO;
				binding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
				binding.CloseTimeout = TimeSpan.FromSeconds(2);
				// MTOM sends byte arrays as binary parts; the size limits here are 800000 bytes.
				binding.MessageEncoding = WSMessageEncoding.Mtom;
				binding.MaxReceivedMessageSize = 800000;
				binding.ReaderQuotas.MaxArrayLength = 800000;

				System.Threading.Monitor.Enter(m_ProxyLock, ref LockTaken);
				m_ProxyClipCreate = new ServiceClipCreateClient(MonoWcfWorkaround.Binding(binding), MonoWcfWorkaround.Address(endpointAddress));
				
				if (m_ProxyClipCreate != null)
				{
					m_ProxyBase = m_ProxyClipCreate;
					m_ProxyClipCreate.Open();
					m_ProxyClipCreate.I_ConnectionStatus();
					RetVal = WcfConnection.enumWcfConnectionStatus.Connected;
				}
			}
			catch (System.Exception Ex)
			{
				if (m_ProxyClipCreate != null && m_ProxyClipCreate.State == System.ServiceModel.CommunicationState.Opened)
				{
					m_ProxyClipCreate.Close();
				}

				Diagnostics.AppendFormat("ConnectServiceClipCreate::v_ConnectHttp() catch (Exception) = {0}", Ex.Message);
				System.Diagnostics.Trace.WriteLine(Diagnostics.ToString());
			}
			finally
			{
				if (LockTaken)
				{
					System.Threading.Monitor.Exit(m_ProxyLock);
				}
			}

			return (RetVal);

		}
		protected override WcfConnection.enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
		{
			// This transport always reports NotConnected.
			return WcfConnection.enumWcfConnectionStatus.NotConnected;
		}
		protected override int v_TestConnection()
		{
			// Uses the public probe, which throws InvalidOperationException when the status is not
			// Connected and returns Failure if the call itself fails.
			return (ConnectionStatus());
		}
		/// <summary>
		/// Does nothing once a connection is established.
		/// </summary>
		protected override void v_Connected()
		{
			// nothing //
		}
		#endregion
		
	}
}
