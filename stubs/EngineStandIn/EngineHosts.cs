// Stands in for the camera engine device's service hosts of the engine, camera and upgrade
// services: the same addresses and bindings as the device's other hosts (021/024), on the device's
// NetTcpPort and HttpPort, each endpoint passed through MonoWcfWorkaround.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MicrosoftWorkAround;
using UpgradeSharedLib;
using WcfConnectionLib.ServiceCameraNamedPipes;
using WcfConnectionLib.ServiceCameraNetTcp;
using WcfConnectionLib.ServiceCameraWsHttp;
using WcfConnectionLib.ServiceEngine;
using WcfConnectionLib.ServiceUpgradeNetTcp;
using WcfConnectionLib.ServiceUpgradePostEvent;
using WcfConnectionLib.ServiceUpgradeWsHttp;

namespace EngineStandIn
{
    internal class EngineHosts
    {
        private readonly EngineDevice m_Engine;
        private readonly List<ServiceHost> m_Hosts = new List<ServiceHost>();

        public EngineHosts(EngineDevice _Engine)
        {
            m_Engine = _Engine;
        }

        public void Open()
        {
            ServiceHost engine = new ServiceHost(typeof(ServiceEngine));
            m_Add(engine, typeof(IServiceEngine), m_NetTcp(), m_TcpUri("ServiceEngine"));
            m_Add(engine, typeof(IServiceEngine), m_WsHttp(WSMessageEncoding.Mtom), m_HttpUri("ServiceEngine"));
            m_Add(engine, typeof(IServiceEngine), m_NamedPipes(), "net.pipe://localhost/ServiceEngine");

            ServiceHost camera = new ServiceHost(typeof(ServiceCamera));
            m_Add(camera, typeof(IServicevelvaLixeraNetTcp), m_NetTcp(), m_TcpUri("ServicevelvaLixeraNetTcp"));
            m_Add(camera, typeof(IServicevelvaLixeraWsHttp), m_WsHttp(WSMessageEncoding.Mtom), m_HttpUri("ServicevelvaLixeraWsHttp"));
            m_Add(camera, typeof(IServicevelvaLixeraNamedPipes), m_NamedPipes(), "net.pipe://localhost/ServicevelvaLixeraNamedPipes");

            ServiceHost upgrade = new ServiceHost(typeof(ServiceUpgrade));
            NetTcpBinding upgradeTcp = new NetTcpBinding(SecurityMode.None, true);
            upgradeTcp.MaxReceivedMessageSize = (long)enumServiceUpgrade.MaxReceivedMessageSize;
            upgradeTcp.ReaderQuotas.MaxArrayLength = (int)enumServiceUpgrade.MaxArrayLength;
            upgradeTcp.ReceiveTimeout = TimeSpan.FromSeconds(m_Engine.WcfTimeout);
            m_Add(upgrade, typeof(IServiceUpgradeNetTcp), upgradeTcp, m_TcpUri("ServiceUpgradeNetTcp"));
            WSHttpBinding upgradeHttp = m_WsHttp(WSMessageEncoding.Text);
            upgradeHttp.MaxReceivedMessageSize = (long)enumServiceUpgrade.MaxReceivedMessageSize;
            upgradeHttp.ReaderQuotas.MaxArrayLength = (int)enumServiceUpgrade.MaxArrayLength;
            m_Add(upgrade, typeof(IServiceUpgradeWsHttp), upgradeHttp, m_HttpUri("ServiceUpgradeWsHttp"));

            ServiceHost upgradePostEvent = new ServiceHost(typeof(ServiceUpgradePostEvent));
            m_Add(upgradePostEvent, typeof(IServiceUpgradePostEvent), m_NamedPipes(), "net.pipe://localhost/ServiceUpgradePostEvent");

            foreach (ServiceHost host in new[] { engine, camera, upgrade, upgradePostEvent })
            {
                host.Open();
                m_Hosts.Add(host);
            }
        }

        public void Close()
        {
            foreach (ServiceHost host in m_Hosts)
            {
                try
                {
                    host.Close(TimeSpan.FromSeconds(2));
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
        }

        private string m_TcpUri(string _Service)
        {
            return string.Format("net.tcp://localhost:{0}/{1}", m_Engine.NetTcpPort, _Service);
        }

        private string m_HttpUri(string _Service)
        {
            return string.Format("http://localhost:{0}/{1}", m_Engine.HttpPort, _Service);
        }

        private static void m_Add(ServiceHost _Host, Type _Contract, Binding _Binding, string _Uri)
        {
            _Host.AddServiceEndpoint(_Contract, MonoWcfWorkaround.Binding(_Binding), MonoWcfWorkaround.Address(_Uri));
        }

        private NetTcpBinding m_NetTcp()
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            if (binding.ReliableSession != null) binding.ReliableSession.Enabled = true;
            if (binding.ReliableSession != null) binding.ReliableSession.Ordered = true;
            binding.PortSharingEnabled = true;
            binding.SendTimeout = TimeSpan.FromSeconds(m_Engine.WcfTimeout);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(m_Engine.WcfTimeout);
            binding.MaxReceivedMessageSize = 700000;
            binding.ReaderQuotas.MaxArrayLength = 700000;
            return binding;
        }

        private WSHttpBinding m_WsHttp(WSMessageEncoding _Encoding)
        {
            WSHttpBinding binding = new WSHttpBinding();
            binding.Security.Mode = SecurityMode.None;
            if (binding.ReliableSession != null) binding.ReliableSession.Enabled = true;
            binding.UseDefaultWebProxy = false;
            binding.SendTimeout = TimeSpan.FromSeconds(m_Engine.WcfTimeout);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(m_Engine.WcfTimeout);
            binding.MessageEncoding = _Encoding;
            binding.MaxReceivedMessageSize = 800000;
            binding.ReaderQuotas.MaxArrayLength = 800000;
            return binding;
        }

        private static NetNamedPipeBinding m_NamedPipes()
        {
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.Security.Mode = NetNamedPipeSecurityMode.None;
            binding.SendTimeout = TimeSpan.FromSeconds(5);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(5);
            binding.MaxReceivedMessageSize = 700000;
            binding.ReaderQuotas.MaxArrayLength = 700000;
            return binding;
        }
    }
}
