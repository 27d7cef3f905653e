/*
 * Connects to a remote camera service over NetTcp, WsHttp or named pipes and forwards its calls:
 * commands, live images, boundary values and image lookups. Each API method first requires
 * m_WcfConnectionStatus to be Connected, then takes m_ProxyLock and calls the proxy that matches
 * m_WcfConnectionType. Most failures are logged and passed to m_ConnectionUpdate as
 * UnableToConnect instead of being thrown. The v_Connect* overrides build a binding and endpoint,
 * replace the matching proxy under the same lock, open it, ping it and register m_Id. Duplex
 * callbacks arrive through I_OnEvent*, and each one is raised to subscribers on its own new
 * thread.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using _calnoTo;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ServiceCameraNamedPipes;
using WcfConnectionLib.ServiceCameraNetTcp;
using WcfConnectionLib.ServiceCameraWsHttp;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
	/// <summary>
	/// WCF dispatches callbacks into this instance one at a time (Single).
	/// UseSynchronizationContext lets WCF post them to the synchronization context that is current
	/// when the channel opens, if there is one.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = true)]
	public class ConnectServicevelvaLixera : ConnectServiceBase, _calnoTo.CommonImageSource.ICommonImageSource, IServicevelvaLixeraNetTcpCallback, IServicevelvaLixeraNamedPipesCallback
	{

		/// <summary>
		/// Identifier sent to I_Initialize on every connect attempt, whichever transport is used.
		/// </summary>
		private Guid m_Id;
		/// <summary>
		/// Only the proxy that matches m_WcfConnectionType is called by the API methods; the other
		/// two can stay null for the whole life of the object.
		/// </summary>
		private ServicevelvaLixeraNetTcpClient m_ProxyvelvaLixeraNetTcp;
		private ServicevelvaLixeraWsHttpClient m_ProxyvelvaLixeraWsHttp;
		private ServicevelvaLixeraNamedPipesClient m_ProxyvelvaLixeraNamedPipes;

		/// <summary>
		/// Raised on a new worker thread per image, not on the WCF callback thread, so handlers
		/// must do their own marshalling.
		/// </summary>
		public event LiveImageDataEventHandler OnLiveImageDataHandler;
		public event BoundariesDataEventHandler OnBoundariesDataHandler;

		/// <summary>
		/// Constructor without address details; the base arguments are passed through unchanged.
		/// The three service names set here become the last path segment of the endpoint URIs built
		/// in the v_Connect* methods.
		/// </summary>
		public ConnectServicevelvaLixera(Guid _Id)
			: base(false, 0.0, "CS_Camera")
		{
			// Wraps whatever name the base set. For example, "X" becomes "WCF::Camera (X)".
			// IPAddressUpdate later replaces it with a name built from the computer name and IP.
			m_DiagName = string.Format("WCF::Camera ({0})", m_DiagName);
			m_Id = _Id;
            m_ServiceNameNetTcp = "ServicevelvaLixeraNetTcp";
            m_ServiceNameWsHttp = "ServicevelvaLixeraWsHttp";
            m_ServiceNameNamedPipes = "ServicevelvaLixeraNamedPipes";
		}

		/// <summary>
		/// Same as the other constructor, but the computer name, device IP, ports, transport and
		/// send timeout go to the base for use when connecting.
		/// </summary>
		public ConnectServicevelvaLixera(string _ComputerName, IPAddress _DeviceIPAddress, int _NetTcpPort, int _HttpPort,
			enumWcfConnectionType _WcfConnectionType, int _SendTimeout, Guid _Id)
			: base(_ComputerName, _DeviceIPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0.0, "CS_Camera")
		{
			m_DiagName = string.Format("WCF::Camera ({0})", m_DiagName);
			m_Id = _Id;
            m_ServiceNameNetTcp = "ServicevelvaLixeraNetTcp";
            m_ServiceNameWsHttp = "ServicevelvaLixeraWsHttp";
            m_ServiceNameNamedPipes = "ServicevelvaLixeraNamedPipes";
		}

		#region ******************** API ********************


		/// <summary>
		/// Pings the service to check the link. It returns 1 on every path, so callers learn of a
		/// failure through the UnableToConnect status update, not through the return value.
		/// </summary>
		public int ConnectionStatus()
		{
			int retCode = 1;

			// Checked before the try block, so the InvalidOperationException reaches the caller
			// directly and the lock is never touched.
			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				// Serializes proxy use with the v_Connect* methods, which replace the proxy fields
				// under this same lock.
				Monitor.Enter(m_ProxyLock);
				// If m_WcfConnectionType matches none of the three branches, no call is made and
				// no error is raised.
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_ConnectionStatus(); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_ConnectionStatus(); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_ConnectionStatus(); }
			}
			catch (Exception ex)
			{
				string s = string.Format("ConnectionStatus() Exception = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				// Any failure of the call, such as a timeout or a faulted channel, is treated as a
				// lost connection.
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return retCode;
		}

		/// <summary>
		/// Sends an opaque command id and payload, and returns the service's reply bytes. _RetCode
		/// is preset to 1, so on failure the caller sees a null reply with _RetCode 1, unless the
		/// proxy already changed it.
		/// </summary>
		public byte[] Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
		{
			byte[] commandResp = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { commandResp = m_ProxyvelvaLixeraNetTcp.I_Command(_CommandId, _CommandRequest, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { commandResp = m_ProxyvelvaLixeraWsHttp.I_Command(_CommandId, _CommandRequest, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { commandResp = m_ProxyvelvaLixeraNamedPipes.I_Command(_CommandId, _CommandRequest, ref _RetCode); }
			}
			catch (Exception ex)
			{
				string s = string.Format("Command() Exception = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return commandResp;
		}

		/// <summary>
		/// Fetches one live image. An ArgumentException from the proxy is swallowed without logging
		/// or a status change; the method then returns null and _RetCode keeps whatever value it
		/// had.
		/// </summary>
		public byte[] LiveImageRequest(ref int _RetCode)
		{
			byte[] liveImage = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { liveImage = m_ProxyvelvaLixeraNetTcp.I_LiveImageRequest(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { liveImage = m_ProxyvelvaLixeraWsHttp.I_LiveImageRequest(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { liveImage = m_ProxyvelvaLixeraNamedPipes.I_LiveImageRequest(ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("LiveImageRequest() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return liveImage;
		}

		/// <summary>
		/// Passes _LiveImageRate through unchanged. _RetCode is 1 unless the service call sets it.
		/// </summary>
		public void LiveImageStart(int _LiveImageRate, ref int _RetCode)
		{
			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_LiveImageStart(_LiveImageRate, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_LiveImageStart(_LiveImageRate, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_LiveImageStart(_LiveImageRate, ref _RetCode); }
			}
			catch (Exception ex)
			{
				string s = string.Format("LiveImageStart() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
		}

		/// <summary>
		/// Takes no return code; a failure shows up only as the status update to UnableToConnect.
		/// </summary>
		public void LiveImageStop()
		{
			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_LiveImageStop(); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_LiveImageStop(); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_LiveImageStop(); }
			}
			catch (Exception ex)
			{
				string s = string.Format("LiveImageStop() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
		}

		/// <summary>
		/// The service fills the three boundary values through ref. If the call fails or throws
		/// ArgumentException, they keep the values the caller passed in.
		/// </summary>
		public void BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode)
		{
			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("BoundariesRequest() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
		}

		/// <summary>
		/// _RetCode is preset to 1 before the connection check, so it reads 1 even when the method
		/// throws InvalidOperationException.
		/// </summary>
		public void BoundariesStart(ref int _RetCode)
		{
			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_BoundariesStart(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_BoundariesStart(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_BoundariesStart(ref _RetCode); }
			}
			catch (Exception ex)
			{
				string s = string.Format("BoundariesStart() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
		}

		/// <summary>
		/// Unlike BoundariesStart, this does not preset _RetCode, so the caller's value is kept if
		/// the call fails.
		/// </summary>
		public void BoundariesStop(ref int _RetCode)
		{
			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { m_ProxyvelvaLixeraNetTcp.I_BoundariesStop(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { m_ProxyvelvaLixeraWsHttp.I_BoundariesStop(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { m_ProxyvelvaLixeraNamedPipes.I_BoundariesStop(ref _RetCode); }
			}
			catch (Exception ex)
			{
				string s = string.Format("BoundariesStop() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
		}

		/// <summary>
		/// The offset, count and previous image id are passed to the service as given. The result
		/// is null on failure or on a swallowed ArgumentException.
		/// </summary>
		public byte[] ImageByOffset(int _Offset, int _NumImages, Int64 _PrevImageId, ref int _RetCode)
		{
			byte[] imgArray = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { imgArray = m_ProxyvelvaLixeraNetTcp.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { imgArray = m_ProxyvelvaLixeraWsHttp.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { imgArray = m_ProxyvelvaLixeraNamedPipes.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("ImageByOffset() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return imgArray;
		}

		public byte[] ImageById(Int64 _ImageId, ref int _RetCode)
		{
			byte[] imgArray = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("ImageById() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}

			return imgArray;
		}

		/// <summary>
		/// Looks up images by timestamp, relative to _PrevImageId. Same locking, ArgumentException
		/// handling and null-on-failure result as ImageByOffset.
		/// </summary>
		public byte[] ImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref int _RetCode)
		{
			byte[] imgArray = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { imgArray = m_ProxyvelvaLixeraNetTcp.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { imgArray = m_ProxyvelvaLixeraWsHttp.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { imgArray = m_ProxyvelvaLixeraNamedPipes.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("ImageByTime() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return imgArray;
		}

		/// <summary>
		/// Needs no arguments beyond the return code. Returns null when the call fails.
		/// </summary>
		public byte[] ImageUpper(ref int _RetCode)
		{
			byte[] imgArray = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);
				
				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { imgArray = m_ProxyvelvaLixeraNetTcp.I_ImageUpper(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { imgArray = m_ProxyvelvaLixeraWsHttp.I_ImageUpper(ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { imgArray = m_ProxyvelvaLixeraNamedPipes.I_ImageUpper(ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("ImageUpper() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return imgArray;
		}

		/// <summary>
		/// Returns null when the call fails. An ArgumentException is swallowed without changing the
		/// connection status.
		/// </summary>
		public byte[] ImageLower(int _Offset, int _NumImages, ref int _RetCode)
		{
			byte[] imgArray = null;

			_RetCode = 1;

			if (m_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
			{ throw new InvalidOperationException("Not connected to service"); }

			try
			{
				Monitor.Enter(m_ProxyLock);

				if (m_WcfConnectionType == enumWcfConnectionType.NetTcp) { imgArray = m_ProxyvelvaLixeraNetTcp.I_ImageLower(_Offset, _NumImages, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.Http) { imgArray = m_ProxyvelvaLixeraWsHttp.I_ImageLower(_Offset, _NumImages, ref _RetCode); }
				else if (m_WcfConnectionType == enumWcfConnectionType.NamedPipes) { imgArray = m_ProxyvelvaLixeraNamedPipes.I_ImageLower(_Offset, _NumImages, ref _RetCode); }
			}
			catch (ArgumentException) { ; }
			catch (Exception ex)
			{
				string s = string.Format("ImageLower() catch(Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
				m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
			}
			finally
			{
				Monitor.Exit(m_ProxyLock);
			}
			return imgArray;
		}

		#endregion

		#region ******************** cALLBACKS ********************

		/// <summary>
		/// Duplex callback from the NetTcp or named-pipe service. Starting a thread per image keeps
		/// a slow handler from holding the single callback dispatcher, but two images may reach
		/// handlers in either order. A failure to start the thread is ignored and that image is
		/// dropped.
		/// </summary>
		public void I_OnEventLiveImage(byte[] _Image)
		{
			try
			{
				Thread t = new Thread(new ParameterizedThreadStart(e_LiveImageData));
				t.Start(new EventArgsLiveImageData(_Image));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Boundary values are packed into EventArgsBoundariesData and raised on a new thread, with
		/// the same ordering and dropped-on-failure behaviour as I_OnEventLiveImage.
		/// </summary>
		public void I_OnEventBoundaries(long _BoundaryUpper, long _BoundaryLower, bool _BoundaryWrapped)
		{
			try
			{
				Thread t = new Thread(new ParameterizedThreadStart(e_BoundariesData));
				t.Start(new EventArgsBoundariesData(_BoundaryUpper, _BoundaryLower, _BoundaryWrapped));
			}
			catch (Exception)
			{
			}
		}

		#endregion


		#region ******************** gENERAL ********************

		/// <summary>
		/// Runs on the thread started by I_OnEventLiveImage, which always passes an
		/// EventArgsLiveImageData, so the cast matches. With no subscribers, the image is
		/// discarded.
		/// </summary>
		protected void e_LiveImageData(object _Param)
		{
			if (OnLiveImageDataHandler != null) { OnLiveImageDataHandler(this, (EventArgsLiveImageData)_Param); }
		}

        /// <summary>
        /// Thread entry for I_OnEventBoundaries; _Param is always the EventArgsBoundariesData that
        /// the callback created.
        /// </summary>
        protected void e_BoundariesData(object _Param)
		{
			if (OnBoundariesDataHandler != null) { OnBoundariesDataHandler(this, (EventArgsBoundariesData)_Param); }
		}

		/// <summary>
		/// Lets the base apply the new address, then rebuilds the diagnostic name. For example,
		/// computer name "PC1" with a null IP gives "WCF::Camera (PC1(?))". Exceptions are logged
		/// with full detail and not rethrown.
		/// </summary>
		public override void IPAddressUpdate(IPAddress _IPAddress, Boolean _TestImmediately)
		{
			string s;
			try
			{
				base.IPAddressUpdate(_IPAddress, _TestImmediately);
				m_DiagName = string.Format("WCF::Camera ({0}({1}))", m_ComputerName, m_IPAddress != null ? m_IPAddress.ToString() : "?");
			}
			catch (Exception ex)
			{
				s = string.Format("IPAddressUpdate() catch (Exception e)\n{0}", ex.ToString());
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
			}
		}

		#endregion

		#region ******************** pROTECTED / pRIVATE ********************

		protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
		{
            string s;
			int retCode;
			bool proxyLockTaken = false;
			enumWcfConnectionStatus status = enumWcfConnectionStatus.UnableToConnect;

			try
			{
				if (m_IPAddress != null)
				{
					// The IPAddress instance itself is used as the lock object while it is
					// formatted.
					lock (m_IPAddress)
					{
						s = string.Format("net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp);
					}
				}
				else
				{
					s = string.Format("net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);
				}
				EndpointAddress endPointAddr = new EndpointAddress(s);

				NetTcpBinding netTcpBinding = new NetTcpBinding();
				// No transport or message security is applied to this channel.
				netTcpBinding.Security.Mode = SecurityMode.None;
				// Reliable, ordered sessions are switched on only where the binding exposes a
				// ReliableSession object.
				if (netTcpBinding.ReliableSession != null) netTcpBinding.ReliableSession.Enabled = true;
				if (netTcpBinding.ReliableSession != null) netTcpBinding.ReliableSession.Ordered = true;
				// Only the open timeout comes from the caller. Each later API call is bounded by
				// the 5-second send timeout.
				netTcpBinding.OpenTimeout = _ConnectionTO;
				netTcpBinding.SendTimeout = TimeSpan.FromSeconds(5);
				netTcpBinding.CloseTimeout = TimeSpan.FromSeconds(2);
				// Replies larger than 700000 bytes, for example big image arrays, fail at receive.
				// The API method then catches the error and reports UnableToConnect.
				netTcpBinding.MaxReceivedMessageSize = 700000;
				netTcpBinding.ReaderQuotas.MaxArrayLength = 700000;

				// Makes this object the duplex callback target, so service events land in
				// I_OnEventLiveImage and I_OnEventBoundaries.
				InstanceContext cxt = new InstanceContext(this);

				// The lockTaken flag lets the finally block release the lock only if it was
				// actually acquired.
				Monitor.Enter(m_ProxyLock, ref proxyLockTaken);
				m_ProxyvelvaLixeraNetTcp = new ServicevelvaLixeraNetTcpClient(cxt, MonoWcfWorkaround.Binding(netTcpBinding), MonoWcfWorkaround.Address(endPointAddr));
				if (m_ProxyvelvaLixeraNetTcp != null)
				{
					// m_ProxyBase is set before Open, so it refers to the new proxy even if
					// opening fails.
					m_ProxyBase = m_ProxyvelvaLixeraNetTcp;
					m_ProxyvelvaLixeraNetTcp.Open();
					// Ping first, then register m_Id. A non-zero result, for example 3, closes the
					// proxy and leaves the status at UnableToConnect.
					m_ProxyvelvaLixeraNetTcp.I_ConnectionStatus();
					retCode = m_ProxyvelvaLixeraNetTcp.I_Initialize(m_Id);
					if (retCode == 0)
					{
						status = enumWcfConnectionStatus.Connected;
					}
					else { m_ProxyBase.Close(); }
				}
			}
			catch (Exception ex)
			{
				// Closes only a proxy that reached Opened. A proxy that failed earlier is left in
				// its current state.
				if (m_ProxyvelvaLixeraNetTcp != null && m_ProxyvelvaLixeraNetTcp.State == CommunicationState.Opened) { m_ProxyvelvaLixeraNetTcp.Close(); }

				s = string.Format("v_ConnectionNetTcpCreate() catch (Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
			}
			finally
			{
				if (proxyLockTaken) { Monitor.Exit(m_ProxyLock); }
			}
			return status;
		}

		/// <summary>
		/// Same sequence as v_ConnectNetTcp, but no InstanceContext is passed. The WsHttp client
		/// therefore receives no callbacks, and live image and boundary events do not arrive over
		/// this transport.
		/// </summary>
		protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
		{
            string s;
			int retCode;
			bool proxyLockTaken = false;
			enumWcfConnectionStatus status = enumWcfConnectionStatus.UnableToConnect;

			try
			{
				if (m_IPAddress != null)
				{
					lock (m_IPAddress)
					{
						s = string.Format("http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp);
					}
				}
				else
				{
					s = string.Format("http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);
				}
				EndpointAddress endPointAddr = new EndpointAddress(s);

				WSHttpBinding httpBinding = new WSHttpBinding();
				httpBinding.Security.Mode = SecurityMode.None;
				// The reliable session is enabled, but Ordered is left at the binding's default.
				if (httpBinding.ReliableSession != null) httpBinding.ReliableSession.Enabled = true;
				// Requests go straight to the device instead of through the system's default web
				// proxy.
				httpBinding.UseDefaultWebProxy = false;
				httpBinding.OpenTimeout = _ConnectionTO;
				httpBinding.SendTimeout = TimeSpan.FromSeconds(5);
				httpBinding.CloseTimeout = TimeSpan.FromSeconds(2);
				// MTOM sends byte arrays as binary parts instead of base64 text. The size limits
				// are 800000 bytes, above the 700000 used by the other two transports.
				httpBinding.MessageEncoding = WSMessageEncoding.Mtom;
				httpBinding.MaxReceivedMessageSize = 800000;
				httpBinding.ReaderQuotas.MaxArrayLength = 800000;

				Monitor.Enter(m_ProxyLock, ref proxyLockTaken);
				m_ProxyvelvaLixeraWsHttp = new ServicevelvaLixeraWsHttpClient(MonoWcfWorkaround.Binding(httpBinding), MonoWcfWorkaround.Address(endPointAddr));
				if (m_ProxyvelvaLixeraWsHttp != null)
				{
					m_ProxyBase = m_ProxyvelvaLixeraWsHttp;
					m_ProxyvelvaLixeraWsHttp.Open();
					m_ProxyvelvaLixeraWsHttp.I_ConnectionStatus();
					retCode = m_ProxyvelvaLixeraWsHttp.I_Initialize(m_Id);
					if (retCode == 0)
					{
						status = enumWcfConnectionStatus.Connected;
					}
					else { m_ProxyBase.Close(); }
				}
			}
			catch (Exception ex)
			{
				if (m_ProxyvelvaLixeraWsHttp != null && m_ProxyvelvaLixeraWsHttp.State == CommunicationState.Opened) { m_ProxyvelvaLixeraWsHttp.Close(); }

				s = string.Format("v_ConnectHttp() catch (Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
			}
			finally
			{
				if (proxyLockTaken) { Monitor.Exit(m_ProxyLock); }
			}
			return status;
		}

		/// <summary>
		/// Always targets a pipe on the local machine; the IP address, computer name and ports are
		/// ignored. Connection succeeds only when I_Initialize returns 0.
		/// </summary>
		protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
		{
			string s;
			int retCode;
			bool proxyLockTaken = false;
			enumWcfConnectionStatus status = enumWcfConnectionStatus.UnableToConnect;

			try
			{
                s = string.Format("net.pipe://localhost/{0}", m_ServiceNameNamedPipes);
				EndpointAddress endPointAddr = new EndpointAddress(s);

				NetNamedPipeBinding namedPipesBinding = new NetNamedPipeBinding();
				// Security is off, and this binding sets no reliable-session options.
				namedPipesBinding.Security.Mode = NetNamedPipeSecurityMode.None;
				namedPipesBinding.OpenTimeout = _ConnectionTO;
				namedPipesBinding.SendTimeout = TimeSpan.FromSeconds(5);
				namedPipesBinding.CloseTimeout = TimeSpan.FromSeconds(2);
				namedPipesBinding.MaxReceivedMessageSize = 700000;
				namedPipesBinding.ReaderQuotas.MaxArrayLength = 700000;

				// Duplex callback target, as for NetTcp, so events also arrive over named pipes.
				InstanceContext cxt = new InstanceContext(this);

				Monitor.Enter(m_ProxyLock, ref proxyLockTaken);
				m_ProxyvelvaLixeraNamedPipes = new ServicevelvaLixeraNamedPipesClient(cxt, MonoWcfWorkaround.Binding(namedPipesBinding), MonoWcfWorkaround.Address(endPointAddr));
				if (m_ProxyvelvaLixeraNamedPipes != null)
				{
					m_ProxyBase = m_ProxyvelvaLixeraNamedPipes;
					m_ProxyvelvaLixeraNamedPipes.Open();
					m_ProxyvelvaLixeraNamedPipes.I_ConnectionStatus();
					retCode = m_ProxyvelvaLixeraNamedPipes.I_Initialize(m_Id);
					if (retCode == 0)
					{
						status = enumWcfConnectionStatus.Connected;
					}
					else { m_ProxyBase.Close(); }
				}
			}
			catch (Exception ex)
			{
				// Closes the proxy only if it reached Opened before the failure; the error text is
				// then logged.
				if (m_ProxyvelvaLixeraNamedPipes != null && m_ProxyvelvaLixeraNamedPipes.State == CommunicationState.Opened) { m_ProxyvelvaLixeraNamedPipes.Close(); }

				s = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", ex.Message);
				m_DiagSendMsg(enumDiagMsgType.Error, s, true);
			}
			finally
			{
				if (proxyLockTaken) { Monitor.Exit(m_ProxyLock); }
			}
			return status;
		}

		/// <summary>
		/// Reuses ConnectionStatus, so it throws InvalidOperationException when not connected. A
		/// failed ping is reported through the status update, because the return value is always 1.
		/// </summary>
		protected override int v_TestConnection()
		{
			return ConnectionStatus();
		}

		/// <summary>
		/// Nothing extra happens after a connection succeeds.
		/// </summary>
		protected override void v_Connected() { ; }

		#endregion
	}
}
