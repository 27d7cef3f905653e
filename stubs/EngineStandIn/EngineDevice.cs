// Stands in for the camera engine device: its state, kept in memory. Name, id, licence type and
// GPIO come from the device's settings (\Engine), its cameras from \Device\Cameras; the wired
// adapters are the host's own network interfaces, the Wi-Fi adapter is a radio held in memory.
// Changes are reported as the device reports them: notifier events posted through the device's
// own NotifierPostEvent service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ManagedVariant;
using WcfConnectionLib.ConnectService;
using _calnoTo.Engine;
using _calnoTo.License;
using _calnoTo.NetworkAdapters;
using _calnoTo.NotifierEvents;
using _calnoTo.WcfConnection;
using _calnoTo.Xml.Camera;
using _calnoTo.Xml.ClipArchive;
using _calnoTo.Xml.Device;
using _calnoTo.Xml.Engine;
using _calnoTo.Xml.NetWork;

namespace EngineStandIn
{
    internal class EngineDevice
    {
        public static readonly EngineDevice Instance = new EngineDevice();

        private readonly object m_Lock = new object();
        private ConnectServiceNotifierPostEvent m_PostEvent;
        private TimeSpan m_TimeOffset = TimeSpan.Zero;
        private readonly Dictionary<InstanceContext, IContextChannel> m_Connections = new Dictionary<InstanceContext, IContextChannel>();
        private readonly List<NetworkAdapterInfo> m_Adapters = new List<NetworkAdapterInfo>();
        private readonly Dictionary<Guid, List<IPCommand>> m_IPCommands = new Dictionary<Guid, List<IPCommand>>();

        public Guid Id { get; private set; }
        public string DisplayName { get; private set; }
        public string ComputerName { get; private set; }
        public Version Version { get; private set; }
        public int NetTcpPort { get; private set; }
        public int HttpPort { get; private set; }
        public int MaxConnections { get; private set; }
        public int WcfTimeout { get; private set; }
        public enumLicenseType LicenseType { get; private set; }
        public long InitializedTime { get; private set; }
        public int GpioPreEvent { get; private set; }
        public int GpioPostEvent { get; private set; }
        public int GpioOffsetEvent { get; private set; }
        public List<CameraDevice> Cameras { get; private set; }
        public WirelessRadio Radio { get; private set; }

        private EngineDevice()
        {
            ComputerName = Environment.MachineName;
            Version = new Version(1, 1, 0, 0);
            Cameras = new List<CameraDevice>();
        }

        /// <summary>The device's clock: the host's, moved by SystemTimeChange.</summary>
        public DateTime UtcNow
        {
            get { lock (m_Lock) return DateTime.UtcNow + m_TimeOffset; }
        }

        /// <summary>The device's disk holds its clip archive folder before the archive service starts.</summary>
        public static void ArchiveFolderCreate(string _SettingsPath, string _SettingsFileName)
        {
            Guid key = Guid.Empty;
            int rc = 0;
            using (ConnectServiceConfigFile cfg = new ConnectServiceConfigFile())
            {
                if (cfg.Connect() != enumWcfConnectionStatus.Connected || cfg.Open(System.IO.Path.Combine(_SettingsPath, _SettingsFileName), ref key) != 0)
                    throw new InvalidOperationException("the settings service cannot open " + _SettingsFileName);
                System.IO.Directory.CreateDirectory((string)cfg.GetValue(key, ClipArchiveXmlFolder.ClipArchive, ClipArchiveXmlTag.Path, ref rc));
                cfg.Close(key);
                cfg.Disconnect();
            }
        }

        public void Initialize(string _SettingsPath, string _SettingsFileName)
        {
            Guid key = Guid.Empty;
            int rc = 0;
            using (ConnectServiceConfigFile cfg = new ConnectServiceConfigFile())
            {
                if (cfg.Connect() != enumWcfConnectionStatus.Connected || cfg.Open(System.IO.Path.Combine(_SettingsPath, _SettingsFileName), ref key) != 0)
                    throw new InvalidOperationException("the settings service cannot open " + _SettingsFileName);

                NetTcpPort = (int)cfg.GetValue(key, NetworkXmlFolder.Network, NetworkXmlTag.NetTcpPort, ref rc);
                HttpPort = (int)cfg.GetValue(key, NetworkXmlFolder.Network, NetworkXmlTag.HttpPort, ref rc);
                MaxConnections = (int)cfg.GetValueEx(key, NetworkXmlFolder.Network, NetworkXmlTag.MaxConnections, new Variant(20), ref rc);
                WcfTimeout = (int)cfg.GetValueEx(key, NetworkXmlFolder.Network, NetworkXmlTag.WcfTimeout, new Variant(5), ref rc);

                Id = new Guid((string)cfg.GetValue(key, EngineXmlFolder.Engine, EngineXmlTag.Id, ref rc));
                DisplayName = (string)cfg.GetValue(key, EngineXmlFolder.Engine, EngineXmlTag.DisplayName, ref rc);
                LicenseType = (enumLicenseType)(int)cfg.GetValueEx(key, EngineXmlFolder.Engine, EngineXmlTag.LicenseType, new Variant(0), ref rc);
                GpioPreEvent = (int)cfg.GetValueEx(key, EngineXmlFolder.Engine, EngineXmlTag.PiuPreEvent, new Variant(0), ref rc);
                GpioPostEvent = (int)cfg.GetValueEx(key, EngineXmlFolder.Engine, EngineXmlTag.PiuPostEvent, new Variant(0), ref rc);
                GpioOffsetEvent = (int)cfg.GetValueEx(key, EngineXmlFolder.Engine, EngineXmlTag.PiuOffsetEvent, new Variant(0), ref rc);

                int count;
                cfg.NodeChildCount(key, DeviceXmlFolder.Cameras, out count);
                for (int i = 0; i < count; i++)
                {
                    string tag, value;
                    int nodeType, dataType;
                    cfg.EnumNodes(key, DeviceXmlFolder.Cameras, i, out tag, out nodeType, out dataType, out value);
                    string path = DeviceXmlFolder.Cameras + "\\" + tag;
                    Func<string, Variant> get = t => cfg.GetValue(key, path, t, ref rc);
                    Cameras.Add(new CameraDevice(this, new Guid((string)get(CameraXmlTag.Id)), (string)get(CameraXmlTag.DisplayName),
                        (int)get(CameraXmlTag.WidthMax), (int)get(CameraXmlTag.HeightMax), (int)get(CameraXmlTag.WidthMin), (int)get(CameraXmlTag.HeightMin),
                        (int)get(CameraXmlTag.FixedFrameRate),
                        (double)get(CameraXmlTag.GainMin), (double)get(CameraXmlTag.GainMax), (double)get(CameraXmlTag.GainInc), (double)get(CameraXmlTag.Gain),
                        (int)get(CameraXmlTag.ImageQualityMin), (int)get(CameraXmlTag.ImageQualityMax), (int)get(CameraXmlTag.ImageQualityInc), (int)get(CameraXmlTag.ImageQuality),
                        (int)get(CameraXmlTag.RemoteLensEnable) != 0));
                }
                cfg.Close(key);
                cfg.Disconnect();
            }

            m_AdaptersInit();
            InitializedTime = UtcNow.ToFileTimeUtc();
            m_PostEvent = new ConnectServiceNotifierPostEvent(Guid.Empty);
            m_PostEvent.Connect();
            foreach (CameraDevice camera in Cameras)
                camera.Start();
        }

        public void Close()
        {
            foreach (CameraDevice camera in Cameras)
                camera.Stop();
            if (m_PostEvent != null)
            {
                m_PostEvent.Disconnect();
                m_PostEvent.Dispose();
            }
        }

        public void PostEvent(int _EventId, byte[] _Event)
        {
            try
            {
                lock (m_PostEvent)
                {
                    if (m_PostEvent.WcfConnectionStatus != enumWcfConnectionStatus.Connected)
                        m_PostEvent.Connect();
                    m_PostEvent.PostEvent(_EventId, _Event);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("EngineStandIn: event {0} not posted: {1}", _EventId, e.Message);
            }
        }

        public CameraDevice Camera(Guid _Id)
        {
            return Cameras.FirstOrDefault(c => c.Id == _Id);
        }

        // ---------------- connections ----------------

        /// <summary>A client session registers itself; it is removed again when the session ends.</summary>
        public int ConnectionAdd(InstanceContext _Session, IContextChannel _Channel)
        {
            int count;
            lock (m_Lock)
            {
                if (m_Connections.ContainsKey(_Session))
                    return (int)_calnoTo.ReturnCodes.enumRetCodes.Success;
                if (m_Connections.Count >= MaxConnections)
                    return (int)_calnoTo.ReturnCodes.enumRetCodes.ExceededMaxConnectionLimit;
                m_Connections[_Session] = _Channel;
                count = m_Connections.Count;
            }
            EventHandler removed = (s, e) => m_ConnectionRemove(_Session);
            _Session.Closed += removed;
            _Session.Faulted += removed;
            PostEvent(121, new NE_EngineConnectionsChange(Id, count).ToByteArray());
            return (int)_calnoTo.ReturnCodes.enumRetCodes.Success;
        }

        public int CurrentConnections
        {
            get { lock (m_Lock) return m_Connections.Count; }
        }

        private void m_ConnectionRemove(InstanceContext _Session)
        {
            int count;
            lock (m_Lock)
            {
                if (!m_Connections.Remove(_Session))
                    return;
                count = m_Connections.Count;
            }
            PostEvent(121, new NE_EngineConnectionsChange(Id, count).ToByteArray());
        }

        // ---------------- administration ----------------

        public void SystemTimeChange(SystemTimeDescription _Time)
        {
            DateTime time = new DateTime(_Time.wYear, _Time.wMonth, _Time.wDay, _Time.wHour, _Time.wMinute, _Time.wSecond, _Time.wMilliseconds, DateTimeKind.Utc);
            lock (m_Lock)
                m_TimeOffset = time - DateTime.UtcNow;
            // Frames already taken carry the old clock; the buffer starts again on the new one.
            ResetBuffer();
        }

        /// <summary>
        /// The device starts again once the command is answered: client sessions are dropped,
        /// buffers emptied, and it has a new start time.
        /// </summary>
        public void Reboot()
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(500);
                List<IContextChannel> channels;
                lock (m_Lock)
                    channels = m_Connections.Values.ToList();
                foreach (IContextChannel channel in channels)
                    channel.Abort();
                ResetBuffer();
                InitializedTime = UtcNow.ToFileTimeUtc();
            });
        }

        public void ResetBuffer()
        {
            foreach (CameraDevice camera in Cameras)
                camera.ResetBuffer();
        }

        public void GpioChange(int _Pre, int _Post, int _Offset)
        {
            GpioPreEvent = _Pre;
            GpioPostEvent = _Post;
            GpioOffsetEvent = _Offset;
            PostEvent(118, new NE_EngineGPIOEventChange(Id, _Pre, _Post, _Offset).ToByteArray());
        }

        public int CombinedFrameRates
        {
            get { return Cameras.Sum(c => c.FixedFrameRate); }
        }

        public int CombinedFrameRatesLimit
        {
            get { return Cameras.Sum(c => c.FixedFrameRates.Max()); }
        }

        public string BufferSize
        {
            get { return Cameras.Sum(c => (long)c.BufferBytes).ToString(); }
        }

        // ---------------- network adapters ----------------

        public NetworkAdapterInfo[] Adapters
        {
            get { lock (m_Lock) return m_Adapters.ToArray(); }
        }

        public NetworkAdapterInfo Adapter(Guid _Id)
        {
            lock (m_Lock) return m_Adapters.FirstOrDefault(a => a.Id == _Id);
        }

        /// <summary>The wired adapter whose subnet holds _Address (the one a discovery request came in on).</summary>
        public NetworkAdapterInfo AdapterFor(IPAddress _Address)
        {
            byte[] remote = _Address.GetAddressBytes();
            lock (m_Lock)
                return m_Adapters.FirstOrDefault(a => a.Type == NetworkAdapterType.Wired && m_SameSubnet(a.IPAddress.GetAddressBytes(), remote, a.SubnetMask.GetAddressBytes()));
        }

        private static bool m_SameSubnet(byte[] _A, byte[] _B, byte[] _Mask)
        {
            for (int i = 0; i < 4; i++)
                if ((_A[i] & _Mask[i]) != (_B[i] & _Mask[i]))
                    return false;
            return true;
        }

        /// <summary>The same Guid 014 NetworkAdapterLocal and the ManagedWifi stand-in make from an interface name.</summary>
        public static Guid IdFromName(string _Name)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(_Name)));
        }

        private void m_AdaptersInit()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.OperationalStatus != OperationalStatus.Up)
                    continue;
                UnicastIPAddressInformation ip = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ip == null)
                    continue;
                NetworkAdapterInfo info = new NetworkAdapterInfo();
                info.Type = NetworkAdapterType.Wired;
                info.Id = IdFromName(ni.Id);
                info.Name = ni.Name;
                info.Description = ni.Description;
                info.IPAddress = ip.Address;
                info.SubnetMask = ip.IPv4Mask;
                info.MacAddress = ni.GetPhysicalAddress();
                info.OperationalStatus = OperationalStatus.Up;
                info.DhcpEnable = false;
                info.Gateways = string.Join(",", ni.GetIPProperties().GatewayAddresses.Select(g => g.Address.ToString()));
                info.DnsServers = "";
                info.WinServers = "";
                m_Adapters.Add(info);
            }
            Radio = new WirelessRadio(this, "wlan0");
            m_Adapters.Add(Radio.Adapter);
        }

        public void IPCommandAdd(Guid _AdapterId, IPCommand _IPCommand)
        {
            lock (m_Lock)
            {
                if (!m_IPCommands.ContainsKey(_AdapterId))
                    m_IPCommands[_AdapterId] = new List<IPCommand>();
                m_IPCommands[_AdapterId].Add(_IPCommand);
            }
        }

        /// <summary>Applies the queued IP commands to the adapter's settings, in order.</summary>
        public int IPCommandIssue(Guid _AdapterId)
        {
            NetworkAdapterInfo adapter = Adapter(_AdapterId);
            List<IPCommand> commands;
            lock (m_Lock)
            {
                if (adapter == null || !m_IPCommands.TryGetValue(_AdapterId, out commands))
                    return (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
                m_IPCommands.Remove(_AdapterId);
            }
            PostEvent(129, new NE_NetworkAdapterIPSettingsChangeStatus(Id, _AdapterId, NetworkAdapterIPSettingsChangeStatus.Started).ToByteArray());
            lock (m_Lock)
            {
                foreach (IPCommand c in commands)
                {
                    switch (c.Command)
                    {
                        case enumIPCommands.IP_DHCP_ENABLE: adapter.DhcpEnable = true; break;
                        case enumIPCommands.IP_STATIC_SETTINGS: adapter.DhcpEnable = false; adapter.IPAddress = c.IPAddress; adapter.SubnetMask = c.Subnet; break;
                        case enumIPCommands.GATEWAY_ADD: adapter.Gateways = m_ListAdd(adapter.Gateways, c.Gateway); break;
                        case enumIPCommands.GATEWAY_REMOVE_ALL: adapter.Gateways = ""; break;
                        case enumIPCommands.DNS_SOURCE: adapter.DnsDhcpEnable = c.DnsDhcpEnable; break;
                        case enumIPCommands.DNS_ADD: adapter.DnsServers = m_ListAdd(adapter.DnsServers, c.DnsServer); break;
                        case enumIPCommands.DNS_REMOVE_ALL: adapter.DnsServers = ""; break;
                        case enumIPCommands.WIN_SOURCE: adapter.WinDhcpEnable = c.WinDhcpEnable; break;
                        case enumIPCommands.WIN_ADD: adapter.WinServers = m_ListAdd(adapter.WinServers, c.WinServer); break;
                        case enumIPCommands.WIN_REMOVE_ALL: adapter.WinServers = ""; break;
                    }
                }
            }
            PostEvent(125, new NE_NetworkAdapterIPSettingsChanged(Id, _AdapterId, adapter).ToByteArray());
            PostEvent(129, new NE_NetworkAdapterIPSettingsChangeStatus(Id, _AdapterId, NetworkAdapterIPSettingsChangeStatus.Complete).ToByteArray());
            return (int)_calnoTo.ReturnCodes.enumRetCodes.Success;
        }

        private static string m_ListAdd(string _List, IPAddress _Address)
        {
            return string.IsNullOrEmpty(_List) ? _Address.ToString() : _List + "," + _Address;
        }
    }
}
