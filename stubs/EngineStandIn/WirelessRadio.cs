// Stands in for the camera engine device's Wi-Fi adapter: a radio held in memory with the access
// points in its range, its ordered profile store and the network it is connected to. Commands
// change that state and report the outcome as the device does, by notifier events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using _calnoTo.NetworkAdapters;
using _calnoTo.NotifierEvents;

namespace EngineStandIn
{
    internal class WirelessRadio
    {
        private readonly EngineDevice m_Engine;
        private readonly object m_Lock = new object();
        private readonly List<WirelessAccessPointInfo> m_InRange = new List<WirelessAccessPointInfo>();
        private readonly List<TemporaryWirelessProfileInfo> m_Profiles = new List<TemporaryWirelessProfileInfo>();
        private WirelessAccessPointInfo m_Connected;

        public NetworkAdapterInfo Adapter { get; private set; }

        public WirelessRadio(EngineDevice _Engine, string _Name)
        {
            m_Engine = _Engine;
            Adapter = new NetworkAdapterInfo();
            Adapter.Type = NetworkAdapterType.Wireless;
            Adapter.Id = EngineDevice.IdFromName(_Name);
            Adapter.Name = _Name;
            Adapter.Description = "Wireless network adapter";
            // Every radio built here gets this same fixed MAC address, whereas a real adapter has
            // its own.
            Adapter.MacAddress = PhysicalAddress.Parse("020056AC0001");
            Adapter.OperationalStatus = OperationalStatus.Down;
            Adapter.DhcpEnable = true;
            Adapter.DnsDhcpEnable = true;
            Adapter.WinDhcpEnable = true;
            // The scan list is these three access points, fixed at construction, and their
            // channel, signal quality and RSSI never change, whereas a real adapter reports
            // whatever its radio hears at each scan. RSSI is derived from quality, so 90 gives 45
            // - 100 = -55.
            m_InRange.Add(m_AccessPoint("VELVALIX-CAM", "020056AC1001", 6, 90, WirelessAuthentication.WPA2PSK, WirelessEncryption.AES));
            m_InRange.Add(m_AccessPoint("Office", "020056AC1002", 11, 60, WirelessAuthentication.WPA2PSK, WirelessEncryption.AES));
            m_InRange.Add(m_AccessPoint("Guest", "020056AC1003", 1, 35, WirelessAuthentication.open, WirelessEncryption.none));
        }

        private static WirelessAccessPointInfo m_AccessPoint(string _Ssid, string _Mac, uint _Channel, uint _Quality, WirelessAuthentication _Auth, WirelessEncryption _Enc)
        {
            WirelessAccessPointInfo ap = new WirelessAccessPointInfo();
            ap.SSID = _Ssid;
            ap.MacAddress = PhysicalAddress.Parse(_Mac);
            ap.Channel = _Channel;
            ap.SignalQuality = _Quality;
            ap.RSSI = (int)(_Quality / 2) - 100;
            ap.Authentication = _Auth;
            ap.Encryption = _Enc;
            ap.SecurityEnabled = _Auth != WirelessAuthentication.open;
            ap.ConnectionType = WirelessConnectionType.ESS;
            return ap;
        }

        public WirelessAccessPointInfo[] AccessPoints
        {
            get
            {
                lock (m_Lock)
                {
                    foreach (WirelessAccessPointInfo ap in m_InRange)
                    {
                        ap.IsConnected = ap == m_Connected;
                        TemporaryWirelessProfileInfo profile = m_Profiles.FirstOrDefault(p => p.SSID == ap.SSID);
                        ap.ProfileName = profile != null ? profile.ProfileName : "";
                    }
                    return m_InRange.ToArray();
                }
            }
        }

        public WirelessAccessPointInfo ConnectedAccessPoint
        {
            get { lock (m_Lock) return m_Connected ?? new WirelessAccessPointInfo(); }
        }

        public WirelessProfileInfo[] Profiles
        {
            get { lock (m_Lock) return m_Profiles.ToArray(); }
        }

        public void Scan()
        {
            NE_WirelessAccessPoints ne = new NE_WirelessAccessPoints(m_Engine.Id, Adapter.Id);
            foreach (WirelessAccessPointInfo ap in AccessPoints)
                ne.AddWirelessAccessPointInfo(ap);
            m_Engine.PostEvent(123, ne.ToByteArray());
        }

        public WlanReasonCode ProfileAdd(TemporaryWirelessProfileInfo _Profile)
        {
            lock (m_Lock)
            {
                if (string.IsNullOrEmpty(_Profile.ProfileName) || string.IsNullOrEmpty(_Profile.SSID))
                    return WlanReasonCode.UNKNOWN;
                m_Profiles.RemoveAll(p => p.ProfileName == _Profile.ProfileName);
                m_Profiles.Add(_Profile);
            }
            m_ProfilesChanged();
            return WlanReasonCode.Success;
        }

        public bool ProfileDelete(string _ProfileName)
        {
            lock (m_Lock)
                if (m_Profiles.RemoveAll(p => p.ProfileName == _ProfileName) == 0)
                    return false;
            m_ProfilesChanged();
            return true;
        }

        public bool ProfilePosition(string _ProfileName, ulong _Position)
        {
            lock (m_Lock)
            {
                TemporaryWirelessProfileInfo profile = m_Profiles.FirstOrDefault(p => p.ProfileName == _ProfileName);
                if (profile == null)
                    return false;
                m_Profiles.Remove(profile);
                m_Profiles.Insert((int)Math.Min(_Position, (ulong)m_Profiles.Count), profile);
            }
            m_ProfilesChanged();
            return true;
        }

        /// <summary>Connects with a stored profile; it fails when no access point in range carries its SSID.</summary>
        public void ConnectProfile(string _ProfileName)
        {
            TemporaryWirelessProfileInfo profile;
            lock (m_Lock)
                profile = m_Profiles.FirstOrDefault(p => p.ProfileName == _ProfileName);
            m_Connect(profile);
        }

        /// <summary>Connects with a profile that is not stored, unless _Keep asks for it.</summary>
        public void ConnectTemporaryProfile(TemporaryWirelessProfileInfo _Profile, bool _Keep)
        {
            if (_Keep)
                ProfileAdd(_Profile);
            m_Connect(_Profile);
        }

        private void m_Connect(TemporaryWirelessProfileInfo _Profile)
        {
            m_Engine.PostEvent(127, new NE_WirelessConnectStatus(m_Engine.Id, Adapter.Id, WirelessConnectStatus.Started).ToByteArray());
            WirelessAccessPointInfo ap;
            lock (m_Lock)
            {
                // Only the SSID is matched and the profile's key and security settings are never
                // checked, so a connection succeeds where a real WPA2 network would refuse a wrong
                // key.
                ap = _Profile == null ? null : m_InRange.FirstOrDefault(a => a.SSID == _Profile.SSID);
                if (ap != null)
                {
                    m_Connected = ap;
                    ap.IsConnected = true;
                    ap.ProfileName = _Profile.ProfileName;
                    Adapter.OperationalStatus = OperationalStatus.Up;
                }
            }
            if (ap == null)
            {
                m_Engine.PostEvent(127, new NE_WirelessConnectStatus(m_Engine.Id, Adapter.Id, WirelessConnectStatus.Failed).ToByteArray());
                return;
            }
            m_Engine.PostEvent(124, new NE_WirelessConnectionChanged(m_Engine.Id, Adapter.Id, ConnectedAccessPoint).ToByteArray());
            m_Engine.PostEvent(127, new NE_WirelessConnectStatus(m_Engine.Id, Adapter.Id, WirelessConnectStatus.Complete).ToByteArray());
        }

        public void Disconnect()
        {
            m_Engine.PostEvent(128, new NE_WirelessDisconnectStatus(m_Engine.Id, Adapter.Id, WirelessDisconnectStatus.Started).ToByteArray());
            lock (m_Lock)
            {
                m_Connected = null;
                Adapter.OperationalStatus = OperationalStatus.Down;
            }
            m_Engine.PostEvent(124, new NE_WirelessConnectionChanged(m_Engine.Id, Adapter.Id, ConnectedAccessPoint).ToByteArray());
            m_Engine.PostEvent(128, new NE_WirelessDisconnectStatus(m_Engine.Id, Adapter.Id, WirelessDisconnectStatus.Complete).ToByteArray());
        }

        private void m_ProfilesChanged()
        {
            NE_WirelessProfiles ne = new NE_WirelessProfiles(m_Engine.Id, Adapter.Id);
            foreach (WirelessProfileInfo profile in Profiles)
                ne.AddWirelessProfileInfo(profile);
            m_Engine.PostEvent(126, ne.ToByteArray());
            m_Engine.PostEvent(133, new NE_NetworkAdapterProfileChangeStatus(m_Engine.Id, Adapter.Id, NetworkAdapterProfileChangeStatus.Complete).ToByteArray());
        }
    }
}
