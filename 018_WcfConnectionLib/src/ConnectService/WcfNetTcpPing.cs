/*
 * Tests whether a net.tcp endpoint accepts plain TCP connections, without any WCF exchange. The
 * constructor builds the same net.tcp URI form the connect classes use, preferring an IP address
 * over the host name. Ping then resolves that URI's host and tries a socket connect within the
 * stored timeout.
 */
using System;
using System.Net.Sockets;
using System.Net;

using System.ServiceModel;
using System.ServiceModel.Channels;


namespace WcfConnectionLib.ConnectService
{
	public class WcfNetTcpPing
	{
		private EndpointAddress m_Endpoint;
		private TimeSpan m_ConnectionTO;

		public WcfNetTcpPing(string _HostName,IPAddress _HostIPAddress, string _ServiceName, int _Port, TimeSpan _ConnectionTO)
		{
			string HostAddress;

			if (_HostIPAddress != null)
			{
                HostAddress = string.Format("net.tcp://{0}:{1}/{2}", _HostIPAddress.ToString(), _Port, _ServiceName);
			}
			else
			{
				HostAddress = string.Format("net.tcp://{0}:{1}/{2}", _HostName, _Port, _ServiceName);
			}
			m_Endpoint = MicrosoftWorkAround.MonoWcfWorkaround.Address(new EndpointAddress(HostAddress));
		
			m_ConnectionTO = _ConnectionTO;
		}
		public bool Ping()
		{
			bool RetVal = false;

			TcpClient TcpClient = new TcpClient();

			try
			{
				// The host is read back out of the endpoint URI, so the workaround-adjusted
				// address is what gets tested.
				var HostName = m_Endpoint.Uri.DnsSafeHost;
				var HostPort = m_Endpoint.Uri.Port;
				IPAddress HostIPAddress = null;
				IPHostEntry HostEntry = null;

				if (!IPAddress.TryParse(HostName, out HostIPAddress))
				{
					HostEntry = Dns.GetHostEntry(HostName);
					if (HostEntry != null)
					{
						// Prefers an IPv4 address, otherwise the first resolved one.
						HostIPAddress = Array.Find(HostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? HostEntry.AddressList[0];
					}
				}

				// A default TcpClient is IPv4, so an IPv6 target needs a client created for that
				// address family.
				if (HostIPAddress.AddressFamily != AddressFamily.InterNetwork)
				{
					TcpClient.Close();
					TcpClient = new TcpClient(HostIPAddress.AddressFamily);
				}

				var connection = TcpClient.BeginConnect(HostIPAddress, HostPort, null, null);
				// True only if the connect completes within m_ConnectionTO; a timed-out attempt is
				// abandoned when the finally block closes the client.
				if (connection.AsyncWaitHandle.WaitOne(m_ConnectionTO, false))
				{
					if (TcpClient.Client != null)
					{
						TcpClient.EndConnect(connection);
						RetVal = true;
					}
				}
				else
				{
					RetVal = false;
				}
			}
			catch (System.Exception)
			{
				RetVal = false;
			}
			finally
			{
				TcpClient.Close();
			}


			return (RetVal);
		}
	}
}
