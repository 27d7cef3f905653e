// Stand-in for a Windows Wi-Fi adapter as ManagedWifi shows it (WlanClient, WlanInterface), and for
// the access points in its range; there is no Wi-Fi device on this machine. The device keeps its
// state in memory: the access points it sees, its ordered profile store, the temporary profile and
// the network it is connected to. Requests return at once; what they lead to is reported later
// through WlanNotification, raised in order on the device's own thread, as the native API does.
// The VELVALIX-CAM access point is the radio of a router whose web pages WlanClient serves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using _calnoTo.NetworkAdapters;
using static ManagedWifi.Wlan;

namespace ManagedWifi
{
    /// <summary>An access point in range: the radio side of a router.</summary>
    internal class AccessPoint
    {
        public AccessPoint(string ssid, byte[] bssid, uint channel, WirelessAuthentication authentication, WirelessEncryption encryption, string key, uint signalQuality)
        {
            Ssid = ssid;
            Bssid = bssid;
            Channel = channel;
            Authentication = authentication;
            Encryption = encryption;
            Key = key;
            SignalQuality = signalQuality;
        }

        public string Ssid { get; private set; }
        public byte[] Bssid { get; private set; }
        public uint Channel { get; private set; }
        public WirelessAuthentication Authentication { get; private set; }
        public WirelessEncryption Encryption { get; private set; }
        public string Key { get; private set; }
        public uint SignalQuality { get; private set; }

        internal event Action<AccessPoint> Changed;

        /// <summary>Takes new radio settings, as the router does when its settings page is posted;
        /// stations connected to it roam over to them.</summary>
        public void Change(uint channel, string ssid)
        {
            Channel = channel;
            Ssid = ssid;
            Changed?.Invoke(this);
        }
    }

    public class WlanClient : IDisposable
    {
        readonly Router m_Router;

        public WlanClient()
        {
            // The one adapter of this machine's stand-in, named as its network interface would be,
            // and the access points it sees; the camera's network has a profile saved from an
            // earlier connection.
            AccessPoint camera = new AccessPoint("VELVALIX-CAM", new byte[] { 0x02, 0x00, 0x56, 0x4C, 0x58, 0x01 }, 6, WirelessAuthentication.WPA2PSK, WirelessEncryption.AES, "velvalix2020", 90);
            Interfaces = new[]
            {
                new WlanInterface("wlan0", camera,
                    new AccessPoint("Office", new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00, 0x02 }, 11, WirelessAuthentication.WPA2PSK, WirelessEncryption.AES, "office-wifi", 60),
                    new AccessPoint("Guest", new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00, 0x03 }, 1, WirelessAuthentication.open, WirelessEncryption.none, "", 35)),
            };
            Interfaces[0].SetProfile(WlanProfileFlags.AllUser,
                "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>VELVALIX-CAM</name><SSIDConfig><SSID><name>VELVALIX-CAM</name></SSID></SSIDConfig>" +
                "<connectionType>ESS</connectionType><connectionMode>manual</connectionMode><MSM><security><authEncryption><authentication>WPA2PSK</authentication>" +
                "<encryption>AES</encryption></authEncryption><sharedKey><keyMaterial>velvalix2020</keyMaterial></sharedKey></security></MSM></WLANProfile>", false);

            // The camera's router serves its pages on the address that Routers.xml in the current
            // directory, where 026 RouterLib reads it, names; without that address no router is reached.
            XmlDocument routers = new XmlDocument();
            if (File.Exists("Routers.xml"))
                routers.Load("Routers.xml");
            XmlNode address = routers.SelectSingleNode("/ROOT/RouterTypes/NetgearWNDR4500/Address");
            if (address != null)
                m_Router = new Router(address.InnerText, camera);
        }

        public WlanInterface[] Interfaces { get; private set; }

        public void Dispose()
        {
            m_Router?.Dispose();
            foreach (WlanInterface wlanInterface in Interfaces)
                wlanInterface.Dispose();
        }
    }

    public class WlanInterface : IDisposable
    {
        const int ERROR_INVALID_PARAMETER = 87, ERROR_ALREADY_EXISTS = 183, ERROR_NOT_FOUND = 1168, ERROR_BAD_PROFILE = 1206;

        class Profile
        {
            public string Name, Ssid, Key, Xml;
            public WirelessAuthentication Authentication;
            public WirelessEncryption Encryption;
        }

        readonly object m_Lock = new object();
        readonly List<AccessPoint> m_InRange;
        readonly List<Profile> m_Profiles = new List<Profile>();
        Profile m_TemporaryProfile;
        AccessPoint m_Connected;
        string m_ConnectedProfileName;
        ulong m_TransmittedFrames;
        readonly BlockingCollection<Action> m_Notifications = new BlockingCollection<Action>();

        internal WlanInterface(string name, params AccessPoint[] inRange)
        {
            // The Guid 014 NetworkAdapterLocal.IdToGuid makes from a network interface name.
            InterfaceGuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(name)));
            m_InRange = new List<AccessPoint>(inRange);
            foreach (AccessPoint accessPoint in m_InRange)
                accessPoint.Changed += m_OnAccessPointChanged;
            Thread thread = new Thread(() =>
            {
                foreach (Action notify in m_Notifications.GetConsumingEnumerable())
                    notify();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public Guid InterfaceGuid { get; private set; }

        public event WlanNotificationEventHandler WlanNotification;

        public void Dispose()
        {
            m_Notifications.CompleteAdding();
        }

        public void Scan()
        {
            lock (m_Lock)
                m_TransmittedFrames++;   // probe request
            m_Post(() => m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ScanComplete));
        }

        /// <summary>
        /// Every entry reports an HT PHY whatever the access point, and fields not set here keep
        /// their defaults; the native BSS list gives each network's own PHY type and values.
        /// </summary>
        public IEnumerable<WlanBssEntryN> GetNetworkBssList()
        {
            lock (m_Lock)
                return m_InRange.Select(ap => new WlanBssEntryN
                {
                    BaseEntry = new WlanBssEntry
                    {
                        dot11Ssid = m_Ssid(ap.Ssid),
                        dot11Bssid = ap.Bssid,
                        dot11BssType = WirelessConnectionType.ESS,
                        dot11BssPhyType = Dot11PhyType.HT,
                        linkQuality = ap.SignalQuality,
                        rssi = Utilities.ComputeRssi(ap.SignalQuality),
                        chCenterFrequency = Utilities.ConvertToFrequency(ap.Channel),
                    }
                }).ToArray();
        }

        /// <summary>
        /// flags is ignored, so each access point in range gives exactly one entry, naming at most
        /// the first stored profile with its SSID; in the native call these flags decide whether ad
        /// hoc and hidden-network profiles are also listed.
        /// </summary>
        public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
        {
            lock (m_Lock)
                return m_InRange.Select(ap =>
                {
                    Profile profile = m_Profiles.FirstOrDefault(p => p.Ssid == ap.Ssid);
                    bool connected = (ap == m_Connected);
                    return new WlanAvailableNetwork
                    {
                        profileName = connected ? m_ConnectedProfileName : (profile != null ? profile.Name : ""),
                        dot11Ssid = m_Ssid(ap.Ssid),
                        dot11BssType = WirelessConnectionType.ESS,
                        wlanSignalQuality = ap.SignalQuality,
                        securityEnabled = ap.Authentication != WirelessAuthentication.open,
                        dot11DefaultAuthAlgorithm = ap.Authentication,
                        dot11DefaultCipherAlgorithm = ap.Encryption,
                        flags = (connected ? (uint)WlanAvailableNetworkFlags.Connected : 0) | (profile != null ? (uint)WlanAvailableNetworkFlags.HasProfile : 0),
                    };
                }).ToArray();
        }

        public WlanProfileInfo[] GetProfiles()
        {
            lock (m_Lock)
                return m_Profiles.Select(p => new WlanProfileInfo { profileName = p.Name }).ToArray();
        }

        /// <summary>
        /// Returns the XML exactly as it was set, key in plain text; Windows returns its own
        /// rewrite of the profile, with the key protected unless plain text is asked for.
        /// </summary>
        public string GetProfileXml(string profileName)
        {
            lock (m_Lock)
                return m_FindProfile(profileName).Xml;
        }

        /// <summary>
        /// flags is ignored, so all-user and per-user profiles share one ordered store. The XML is
        /// only checked for a name, an SSID and known authentication and encryption values, not
        /// against the WLANProfile schema as Windows does.
        /// </summary>
        public WlanReasonCode SetProfile(WlanProfileFlags flags, string profileXml, bool overwrite)
        {
            Profile profile = m_ParseProfile(profileXml);
            lock (m_Lock)
            {
                int index = m_Profiles.FindIndex(p => p.Name == profile.Name);
                if (index < 0)
                    m_Profiles.Add(profile);
                else if (overwrite)
                    m_Profiles[index] = profile;
                else
                    throw new Win32Exception(ERROR_ALREADY_EXISTS);
            }
            m_Post(() => m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ProfileChange));
            return WlanReasonCode.Success;
        }

        public void DeleteProfile(string profileName)
        {
            lock (m_Lock)
                m_Profiles.Remove(m_FindProfile(profileName));
            m_Post(() => m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ProfileChange));
        }

        public void PositionProfile(string profileName, ulong position)
        {
            lock (m_Lock)
            {
                Profile profile = m_FindProfile(profileName);
                if (position >= (ulong)m_Profiles.Count)
                    throw new Win32Exception(ERROR_INVALID_PARAMETER);
                m_Profiles.Remove(profile);
                m_Profiles.Insert((int)position, profile);
            }
            m_Post(() => m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ProfileChange));
        }

        /// <summary>
        /// connectionType and flags are ignored. The profile is looked up now, so a later overwrite
        /// of it does not change this attempt.
        /// </summary>
        public void ConnectUsingProfile(string profileName, WirelessConnectionType connectionType, WlanConnectionFlags flags)
        {
            Profile profile;
            lock (m_Lock)
                profile = m_FindProfile(profileName);
            m_Post(() => m_Connect(profile));
        }

        public void ConnectUsingTemporaryProfile(string profileXml, WirelessConnectionType connectionType, WlanConnectionFlags flags)
        {
            Profile profile = m_ParseProfile(profileXml);
            lock (m_Lock)
                m_TemporaryProfile = profile;
            m_Post(() => m_Connect(profile));
        }

        /// <summary>Stores the temporary profile of the current connection under the given name.</summary>
        public void SaveTemporaryProfile(string profileName)
        {
            lock (m_Lock)
            {
                if (m_TemporaryProfile == null)
                    throw new Win32Exception(ERROR_NOT_FOUND);
                m_TemporaryProfile.Name = profileName;
                m_Profiles.RemoveAll(p => p.Name == profileName);
                m_Profiles.Add(m_TemporaryProfile);
                m_TemporaryProfile = null;
            }
            m_Post(() => m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ProfileChange));
        }

        public void Disconnect()
        {
            m_Post(() =>
            {
                lock (m_Lock)
                {
                    if (m_Connected == null)
                        return;
                    m_TransmittedFrames++;   // disassociation
                    m_Connected = null;
                    m_ConnectedProfileName = null;
                }
                m_Notify(WlanNotificationSource.MSM, (int)WlanNotificationCodeMsm.Disconnected);
                m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.Disconnected);
            });
        }

        /// <summary>
        /// opCode is ignored: while connected, every query returns one statistics block with a
        /// single PHY whose only non-zero counter is TransmittedFrameCount, and 5023 otherwise; the
        /// native call returns the data of the opcode asked for.
        /// </summary>
        public int QueryInterface(WlanIntfOpcode opCode, ref int dataSize, ref IntPtr ppData, ref WlanOpcodeValueType wlanOpcodeValueType)
        {
            ulong transmitted;
            lock (m_Lock)
            {
                if (m_Connected == null)
                    return 5023;   // ERROR_INVALID_STATE
                transmitted = m_TransmittedFrames;
            }
            int headerSize = Marshal.SizeOf(typeof(WlanStatistics));
            dataSize = headerSize + Marshal.SizeOf(typeof(WlanPhyFrameStatistics));
            ppData = Marshal.AllocHGlobal(dataSize);
            Marshal.StructureToPtr(new WlanStatistics { NumberOfPhys = 1 }, ppData, false);
            Marshal.StructureToPtr(new WlanPhyFrameStatistics { TransmittedFrameCount = transmitted }, ppData + headerSize, false);
            wlanOpcodeValueType = WlanOpcodeValueType.QueryOnly;
            return 0;
        }

        /// <summary>
        /// Frees with FreeHGlobal to match the AllocHGlobal in QueryInterface; the native API frees
        /// the memory it returns with WlanFreeMemory.
        /// </summary>
        public void FreeMemory(IntPtr pMemory)
        {
            Marshal.FreeHGlobal(pMemory);
        }

        // Runs on the device thread: associates when the profile's network is in range and its
        // security and key are the access point's.
        void m_Connect(Profile profile)
        {
            AccessPoint accessPoint;
            lock (m_Lock)
            {
                m_TransmittedFrames += 2;   // authentication and association requests
                accessPoint = m_InRange.FirstOrDefault(ap => ap.Ssid == profile.Ssid &&
                    ap.Authentication == profile.Authentication && ap.Encryption == profile.Encryption &&
                    (ap.Authentication == WirelessAuthentication.open || ap.Key == profile.Key));
                if (accessPoint != null)
                {
                    m_Connected = accessPoint;
                    m_ConnectedProfileName = profile.Name;
                }
            }
            if (accessPoint == null)
            {
                m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ConnectionAttemptFail);
                return;
            }
            m_Notify(WlanNotificationSource.MSM, (int)WlanNotificationCodeMsm.Connected);
            m_Notify(WlanNotificationSource.ACM, (int)WlanNotificationCodeAcm.ConnectionComplete);
            IntPtr quality = Marshal.AllocHGlobal(sizeof(uint));
            Marshal.WriteInt32(quality, (int)accessPoint.SignalQuality);
            m_Notify(WlanNotificationSource.MSM, (int)WlanNotificationCodeMsm.SignalQualityChange, quality);
            Marshal.FreeHGlobal(quality);
        }

        void m_OnAccessPointChanged(AccessPoint accessPoint)
        {
            m_Post(() =>
            {
                lock (m_Lock)
                {
                    if (m_Connected != accessPoint)
                        return;
                }
                m_Notify(WlanNotificationSource.MSM, (int)WlanNotificationCodeMsm.RoamingStart);
                m_Notify(WlanNotificationSource.MSM, (int)WlanNotificationCodeMsm.RoamingEnd);
            });
        }

        void m_Post(Action notify)
        {
            if (!m_Notifications.IsAddingCompleted)
                m_Notifications.Add(notify);
        }

        void m_Notify(WlanNotificationSource source, int code, IntPtr data = default(IntPtr))
        {
            WlanNotification?.Invoke(new WlanNotificationData { notificationSource = source, notificationCode = code, dataPtr = data });
        }

        Profile m_FindProfile(string profileName)
        {
            Profile profile = m_Profiles.FirstOrDefault(p => p.Name == profileName);
            if (profile == null)
                throw new Win32Exception(ERROR_NOT_FOUND);
            return profile;
        }

        static Dot11Ssid m_Ssid(string ssid)
        {
            byte[] bytes = new byte[32];
            int length = Encoding.ASCII.GetBytes(ssid, 0, ssid.Length, bytes, 0);
            return new Dot11Ssid { SSIDLength = (uint)length, SSID = bytes };
        }

        // Reads a WLANProfile document (the schema 025 WlanXml writes).
        static Profile m_ParseProfile(string profileXml)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(profileXml);
                Func<string, string, string> value = (parent, tag) =>
                    document.GetElementsByTagName(tag).Cast<XmlNode>().Where(n => n.ParentNode.Name == parent).Select(n => n.InnerText).LastOrDefault();
                Profile profile = new Profile
                {
                    Xml = profileXml,
                    Name = value("WLANProfile", "name"),
                    Ssid = value("SSID", "name"),
                    Key = value("sharedKey", "keyMaterial") ?? "",
                    Authentication = (WirelessAuthentication)Enum.Parse(typeof(WirelessAuthentication), value("authEncryption", "authentication")),
                    Encryption = (WirelessEncryption)Enum.Parse(typeof(WirelessEncryption), value("authEncryption", "encryption")),
                };
                if (string.IsNullOrEmpty(profile.Name) || string.IsNullOrEmpty(profile.Ssid))
                    throw new FormatException();
                return profile;
            }
            catch (Exception e) when (!(e is Win32Exception))
            {
                throw new Win32Exception(ERROR_BAD_PROFILE);
            }
        }
    }
}
