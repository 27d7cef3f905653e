// Stands in for the camera engine device's discovery responder: it listens on UDP port 2104 for
// the clients' broadcasts and answers a DiscoverRequestMsg from port 2105 to the sender's port 2102
// with a DiscoverResponseMsg describing the engine and the adapter the request came in on. IP
// commands sent the same way (DiscoverIPCmndAddMsg, DiscoverIPCmndIssueMsg) go to that adapter.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ManagedVariant;
using _calnoTo.DiscoveryMessages;
using _calnoTo.NetworkAdapters;

namespace EngineStandIn
{
    internal class Discovery
    {
        private readonly EngineDevice m_Engine;
        private Socket m_Receive;
        private Socket m_Send;
        private Thread m_Thread;

        public Discovery(EngineDevice _Engine)
        {
            m_Engine = _Engine;
        }

        public void Start()
        {
            m_Receive = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_Receive.Bind(new IPEndPoint(IPAddress.Any, (int)enumDiscoverPorts.ServiceRcv));
            m_Send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_Send.Bind(new IPEndPoint(IPAddress.Any, (int)enumDiscoverPorts.ServiceSend));
            m_Thread = new Thread(t_Receive);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        public void Stop()
        {
            m_Receive.Close();
            m_Send.Close();
            m_Thread.Join();
        }

        private void t_Receive()
        {
            byte[] buffer = new byte[2048];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = m_Receive.ReceiveFrom(buffer, ref remote);
                }
                catch (Exception)
                {
                    return;     // closed by Stop
                }
                try
                {
                    m_Received(buffer.Take(count).ToArray(), ((IPEndPoint)remote).Address);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("EngineStandIn: discovery datagram from {0} dropped: {1}", remote, e.Message);
                }
            }
        }

        private void m_Received(byte[] _Data, IPAddress _From)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);
            NetworkAdapterInfo adapter = m_Engine.AdapterFor(_From);
            if (adapter == null)
                return;     // not on a subnet of this device

            switch ((int)v.GetField(0))
            {
                case 1:
                    if (new DiscoverRequestMsg(_Data).DiscoverType == enumDiscoverType.Engine)
                        m_Respond(adapter, _From);
                    break;
                case 3:
                    {
                        DiscoverIPCmndAddMsg msg = new DiscoverIPCmndAddMsg(_Data);
                        m_Engine.IPCommandAdd(msg.AdapterId, msg.IPCommand);
                    }
                    break;
                case 4:
                    m_Engine.IPCommandIssue(new DiscoverIPCmndIssueMsg(_Data).AdapterId);
                    break;
            }
        }

        private void m_Respond(NetworkAdapterInfo _Adapter, IPAddress _To)
        {
            DiscoverResponseMsg msg = new DiscoverResponseMsg(enumDiscoverType.Engine);
            msg.Id = m_Engine.Id;
            msg.ComputerName = m_Engine.ComputerName;
            msg.DisplayName = m_Engine.DisplayName;
            msg.HttpPort = m_Engine.HttpPort;
            msg.NetTcpIPAddress = _Adapter.IPAddress;
            msg.NetTcpPort = m_Engine.NetTcpPort;
            msg.VerMajor = m_Engine.Version.Major;
            msg.VerMinor = m_Engine.Version.Minor;
            msg.VerRevision = m_Engine.Version.Build;
            msg.VerBuild = m_Engine.Version.Revision;
            msg.AdapterType = _Adapter.Type;
            msg.AdapterId = _Adapter.Id;
            msg.AdapterName = _Adapter.Name;
            msg.AdapterDescription = _Adapter.Description;
            msg.AdapterMacAddress = _Adapter.MacAddress;
            msg.AdapterSubnetMask = _Adapter.SubnetMask;
            msg.AdapterGateways = _Adapter.Gateways;
            msg.AdapterDhcpEnable = _Adapter.DhcpEnable;
            msg.AdapterDnsServers = _Adapter.DnsServers;
            msg.AdapterDnsDhcpEnable = _Adapter.DnsDhcpEnable;
            msg.AdapterWinServers = _Adapter.WinServers;
            msg.AdapterWinDhcpEnable = _Adapter.WinDhcpEnable;
            m_Send.SendTo(msg.ToByteArray(), new IPEndPoint(_To, (int)enumDiscoverPorts.ClientRcv));
        }
    }
}
