/*
 * Drives a local wireless adapter, through the WifiAdapter subclass of NetworkAdapterLocal,
 * against the Wi-Fi device WlanClient exposes, and checks scans, profile changes, connect and
 * disconnect, and channel changes made through router pages. Join writes a copy of Routers.xml,
 * pointing the router at a per-test localhost port, into a temporary directory and makes that the
 * current directory while the device and adapter start, then restores it. The adapter's statuses
 * are queued in arrival order and taken one at a time with Next. xUnit makes a new instance per
 * test, so Dispose releases only that test's device.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using _calnoTo.NetworkAdapters;
using ManagedVariant;
using ManagedWifi;
using NetworkAdapterApi;
using XmlTreeLib;
using Xunit;

namespace Tests
{
    public class WirelessTests : IDisposable
    {
        // The local adapter as a program joins it: the user's answers (key, profile to add) and the
        // channel change setting come from the subclass.
        class WifiAdapter : NetworkAdapterLocal
        {
            /// <summary>
            /// Handed out by v_GetSecurityKey; the Connect helper sets it before each join.
            /// </summary>
            public string Key = "";
            public TemporaryWirelessProfileInfo ProfileToAdd;
            /// <summary>
            /// Statuses of all four kinds share this queue in the order raised; a Count of 0 at the
            /// end of a test shows nothing further was raised.
            /// </summary>
            public BlockingCollection<object> Events = new BlockingCollection<object>();

            public WifiAdapter() : base(NetworkAdapterType.Wireless)
            {
                // Channel changes are switched on here, which the router tests rely on.
                ChannelChangeAllow = true;
                OnConnectStatusHandler += (s, e) => Events.Add(e.WirelessConnectStatus);
                OnDisconnectStatusHandler += (s, e) => Events.Add(e.WirelessDisconnectStatus);
                OnProfileChangeStatusHandler += (s, e) => Events.Add(e.ProfileChangeStatus);
                OnAccessPointChannelChangeStatusHandler += (s, e) => Events.Add(e.Status);
            }

            /// <summary>
            /// Always answers with Key and true, so the adapter never sees the key prompt
            /// cancelled.
            /// </summary>
            protected override bool v_GetSecurityKey(out string _SecurityKey)
            {
                _SecurityKey = Key;
                return true;
            }

            // No profile to add stands for the dialog cancelled.
            protected override bool v_GetProfile(ref TemporaryWirelessProfileInfo _TemporaryProfile)
            {
                _TemporaryProfile = ProfileToAdd;
                return ProfileToAdd != null;
            }

            /// <summary>
            /// Takes the oldest queued status, failing the test if none arrives within 15 s.
            /// </summary>
            public object Next()
            {
                object e;
                Assert.True(Events.TryTake(out e, 15000), "no event");
                return e;
            }

            // A caller waits for the adapter to finish one change before the next.
            public void WaitIdle()
            {
                // Polls IsChanging every 100 ms for at most 100 rounds, about 10 s, then fails if
                // a change is still running.
                for (int i = 0; i < 100 && IsChanging; i++)
                    Thread.Sleep(100);
                Assert.False(IsChanging);
            }

            public PhysicalAddress Mac(string ssid)
            {
                // Single throws if no access point, or more than one, has this SSID, so the tests
                // rely on unique network names in the scan.
                return AccessPoints.Single(ap => ap.SSID == ssid).MacAddress;
            }
        }

        /// <summary>
        /// The MAC address the scan must report for the camera network.
        /// </summary>
        static readonly byte[] CamBssid = { 0x02, 0x00, 0x56, 0x4C, 0x58, 0x01 };
        /// <summary>
        /// The device of the current test, created in Join and released in Dispose.
        /// </summary>
        WlanClient m_Device;

        public void Dispose()
        {
            m_Device?.Dispose();
        }

        // Joins the Wi-Fi device, as the program starts it with the router pages it serves, to a
        // local adapter, with Routers.xml (the shipped one, changed as given or else for a test
        // port) in the current directory while the device and the router library (and _InDir) read it.
        WifiAdapter Join(Action<XmlTree> routers = null, Action _InDir = null)
        {
            // A new directory per call, named by a GUID, so no two tests share a Routers.xml.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            XmlTree tree = new XmlTree();
            // The shipped file is read from the test binaries' directory, not the current one.
            Assert.Equal(0, tree.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Routers.xml")));
            (routers ?? Router(26083))(tree);
            Assert.Equal(0, tree.SaveFile(Path.Combine(dir, "Routers.xml"), true, false));
            string cwd = Directory.GetCurrentDirectory();
            WifiAdapter adapter = new WifiAdapter();
            try
            {
                // The directory is current only inside try; finally restores the old one and
                // deletes the copy even when a step fails, so WlanClient, SetWlanAdapter and
                // _InDir must read the file before Join returns.
                Directory.SetCurrentDirectory(dir);
                m_Device = new WlanClient();
                // Single requires the device to expose exactly one interface.
                Assert.True(adapter.SetWlanAdapter(m_Device.Interfaces.Single()));
                if (_InDir != null) _InDir();
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
            return adapter;
        }

        static Action<XmlTree> Router(int port, string password = "password", int rebootSeconds = -1)
        {
            return tree =>
            {
                tree.SetVariant(@"\RouterTypes\NetgearWNDR4500", "Address", new Variant("127.0.0.1:" + port));
                tree.SetVariant(@"\RouterTypes\NetgearWNDR4500\Authentication", "Password", new Variant(password));
                if (rebootSeconds >= 0)
                {
                    tree.SetVariant(@"\RouterTypes\NetgearWNDR4500\RebootPost", "Required", new Variant(1));
                    tree.SetVariant(@"\RouterTypes\NetgearWNDR4500\RebootPost", "Timer", new Variant(rebootSeconds));
                }
            };
        }

        // Started and the outcome are raised on threads of their own, so they come in either order:
        // returns the outcome.
        object Connect(WifiAdapter adapter, string ssid, string key)
        {
            // The key must be in place before Connect, since v_GetSecurityKey hands it out during
            // the join.
            adapter.Key = key;
            Assert.True(adapter.Connect(adapter.Mac(ssid), false));
            // Exactly two statuses are taken; if both were Started, First would throw and fail the
            // test.
            object[] statuses = { adapter.Next(), adapter.Next() };
            Assert.Contains(WirelessConnectStatus.Started, statuses);
            return statuses.First(s => !s.Equals(WirelessConnectStatus.Started));
        }

        [Fact]
        public void ScanListsTheAccessPointsInRange()
        {
            WifiAdapter adapter = Join();
            BlockingCollection<WirelessAccessPointInfo[]> scans = new BlockingCollection<WirelessAccessPointInfo[]>();
            adapter.OnScanAccessPointsHandler += (s, e) => scans.Add(e.AccessPoints.ToArray());

            Assert.True(adapter.ScanAccessPoint());

            WirelessAccessPointInfo[] seen;
            Assert.True(scans.TryTake(out seen, 15000));
            // The three networks are compared as SSID:channel strings, sorted so the scan's order
            // does not matter.
            Assert.Equal(new[] { "Guest:1", "Office:11", "VELVALIX-CAM:6" }, seen.Select(ap => ap.SSID + ":" + ap.Channel).OrderBy(x => x));
            WirelessAccessPointInfo cam = seen.Single(ap => ap.SSID == "VELVALIX-CAM");
            Assert.Equal(new PhysicalAddress(CamBssid), cam.MacAddress);
            Assert.True(cam.SecurityEnabled);
            Assert.False(seen.Single(ap => ap.SSID == "Guest").SecurityEnabled);
            // Nothing has been joined yet after Join, so the camera network is listed but not
            // connected.
            Assert.False(cam.IsConnected);
        }

        [Fact]
        public void ProfileIsAddedPositionedAndDeleted()
        {
            WifiAdapter adapter = Join();
            string reason = "";
            foreach (string ssid in new[] { "Office", "Guest" })
            {
                // Both profiles use WPA2-PSK with AES in auto mode; only the names differ.
                adapter.ProfileToAdd = new TemporaryWirelessProfileInfo { ProfileName = ssid, SSID = ssid, ConnectionType = WirelessConnectionType.ESS, ConnectionMode = WirelessConnectionMode.auto, Authentication = WirelessAuthentication.WPA2PSK, Encryption = WirelessEncryption.AES, SecurityKey = "k" };
                Assert.True(adapter.AddProfile(ref reason));
                // Each change raises Started then Complete, and WaitIdle lets it finish before the
                // next change is asked for.
                Assert.Equal(NetworkAdapterProfileChangeStatus.Started, adapter.Next());
                Assert.Equal(NetworkAdapterProfileChangeStatus.Complete, adapter.Next());
                adapter.WaitIdle();
            }
            // Added profiles follow the existing camera profile, in the order they were added.
            Assert.Equal(new[] { "VELVALIX-CAM", "Office", "Guest" }, adapter.Profiles.Select(p => p.ProfileName));
            Assert.Equal(WirelessConnectionMode.auto, adapter.Profiles.Single(p => p.ProfileName == "Office").ConnectionMode);
            Assert.True(adapter.AccessPoints.Single(ap => ap.SSID == "Office").HasProfile);

            // Moving Guest to position 0 shifts the other two down one place without changing
            // their order.
            Assert.True(adapter.PositionProfile("Guest", 0));
            Assert.Equal(NetworkAdapterProfileChangeStatus.Started, adapter.Next());
            Assert.Equal(NetworkAdapterProfileChangeStatus.Complete, adapter.Next());
            adapter.WaitIdle();
            Assert.Equal(new[] { "Guest", "VELVALIX-CAM", "Office" }, adapter.Profiles.Select(p => p.ProfileName));

            // Deleting Office also clears HasProfile on its access point.
            Assert.True(adapter.DeleteProfile("Office"));
            Assert.Equal(NetworkAdapterProfileChangeStatus.Started, adapter.Next());
            Assert.Equal(NetworkAdapterProfileChangeStatus.Complete, adapter.Next());
            adapter.WaitIdle();
            Assert.Equal(new[] { "Guest", "VELVALIX-CAM" }, adapter.Profiles.Select(p => p.ProfileName));
            Assert.False(adapter.AccessPoints.Single(ap => ap.SSID == "Office").HasProfile);

            // A profile that is not there, a position past the end, or no profile given (the dialog
            // cancelled) is refused without a status.
            Assert.False(adapter.DeleteProfile("Office"));
            // With two profiles left, the valid positions are 0 and 1, so 2 is past the end.
            Assert.False(adapter.PositionProfile("Guest", 2));
            adapter.ProfileToAdd = null;
            Assert.False(adapter.AddProfile(ref reason));
            // None of the three refused calls queued a status.
            Assert.Equal(0, adapter.Events.Count);
        }

        [Fact]
        public void ConnectAndDisconnectReportTheirStatus()
        {
            WifiAdapter adapter = Join();
            // After Complete the adapter must report itself connected, to the camera network.
            Assert.Equal(WirelessConnectStatus.Complete, Connect(adapter, "VELVALIX-CAM", "velvalix2020"));
            Assert.True(adapter.IsConnected);
            Assert.Equal("VELVALIX-CAM", adapter.ConnectedAccessPoint.SSID);

            Assert.True(adapter.Disconnect());
            // A disconnect's statuses are checked in strict order, Started before Complete, unlike
            // a connect's.
            Assert.Equal(WirelessDisconnectStatus.Started, adapter.Next());
            Assert.Equal(WirelessDisconnectStatus.Complete, adapter.Next());
            Assert.False(adapter.AccessPoints.Single(ap => ap.SSID == "VELVALIX-CAM").IsConnected);

            // A wrong key: the device refuses the network.
            Assert.Equal(WirelessConnectStatus.Failed, Connect(adapter, "Office", "not-the-key"));
            // The failed join leaves the Office network not connected.
            Assert.False(adapter.AccessPoints.Single(ap => ap.SSID == "Office").IsConnected);
        }

        [Fact]
        public void ChannelChangeGoesThroughTheRouterPages()
        {
            // Router at port 26080 with the default password argument.
            WifiAdapter adapter = Join(Router(26080));
            Assert.Equal(WirelessConnectStatus.Complete, Connect(adapter, "VELVALIX-CAM", "velvalix2020"));

            // The change is asked for on the connected network's MAC and goes through the router
            // pages configured in Routers.xml.
            Assert.True(adapter.ChangeChannel(adapter.Mac("VELVALIX-CAM"), 11));

            Assert.Equal(WirelessChannelChangeStatus.Started, adapter.Next());
            Assert.Equal(WirelessChannelChangeStatus.Complete, adapter.Next());
            // Both the scanned access point and the connected one must show channel 11 afterwards.
            Assert.Equal(11u, adapter.AccessPoints.Single(ap => ap.SSID == "VELVALIX-CAM").Channel);
            Assert.Equal(11u, adapter.ConnectedAccessPoint.Channel);
        }

        [Fact]
        public void ANetworkNameWithSpacesAndFormCharactersReachesTheRouterWhole()
        {
            WirelessRouterLib.RouterLib router = null;
            // The router library is made inside Join, while the test Routers.xml is the current
            // directory's copy, so it reads port 26084.
            WifiAdapter adapter = Join(Router(26084), () => router = new WirelessRouterLib.RouterLib());
            BlockingCollection<int> done = new BlockingCollection<int>();
            router.OnWifiChannelChanged += e => done.Add(e.RetCode);
            // The network name holds spaces, & and =, which separate fields in a form-encoded
            // body; the scan below shows whether the router stored it whole.
            Assert.True(router.ChangeWifiChannel("NetgearWNDR4500", "", 6, "Cam & Co = 2"));
            int rc;
            // A RetCode of 0 from OnWifiChannelChanged is taken as the change having gone through.
            Assert.True(done.TryTake(out rc, 15000));
            Assert.Equal(0, rc);

            BlockingCollection<WirelessAccessPointInfo[]> scans = new BlockingCollection<WirelessAccessPointInfo[]>();
            adapter.OnScanAccessPointsHandler += (s, e) => scans.Add(e.AccessPoints.ToArray());
            Assert.True(adapter.ScanAccessPoint());
            WirelessAccessPointInfo[] seen;
            Assert.True(scans.TryTake(out seen, 15000));
            // The renamed network must appear under exactly the name sent.
            Assert.Contains("Cam & Co = 2", seen.Select(ap => ap.SSID));
        }

        [Fact]
        public void RouterThatRefusesTheLoginFailsTheChannelChange()
        {
            // Port 26081 with a wrong password, so the router refuses the login.
            WifiAdapter adapter = Join(Router(26081, password: "wrong"));
            Assert.Equal(WirelessConnectStatus.Complete, Connect(adapter, "VELVALIX-CAM", "velvalix2020"));

            Assert.True(adapter.ChangeChannel(adapter.Mac("VELVALIX-CAM"), 11));

            Assert.Equal(WirelessChannelChangeStatus.Started, adapter.Next());
            Assert.Equal(WirelessChannelChangeStatus.Failed, adapter.Next());
            // The connected network keeps channel 6, the one the scan reported before the attempt.
            Assert.Equal(6u, adapter.ConnectedAccessPoint.Channel);
        }

        [Fact]
        public void ChangeRefusedWhileTheRouterRebootsLeavesNoChangePending()
        {
            // Port 26082 with the reboot keys set and a 4 s timer, so after a change the router
            // library waits out the reboot.
            WifiAdapter adapter = Join(Router(26082, rebootSeconds: 4));
            Assert.Equal(WirelessConnectStatus.Complete, Connect(adapter, "VELVALIX-CAM", "velvalix2020"));
            Assert.True(adapter.ChangeChannel(adapter.Mac("VELVALIX-CAM"), 11));
            Assert.Equal(WirelessChannelChangeStatus.Started, adapter.Next());
            Assert.Equal(WirelessChannelChangeStatus.Complete, adapter.Next());

            // The router library is still waiting out the reboot: the second change is refused,
            // and the disconnect that follows is not taken for its failure.
            Assert.False(adapter.ChangeChannel(adapter.Mac("VELVALIX-CAM"), 1));
            Assert.True(adapter.Disconnect());
            Assert.Equal(WirelessDisconnectStatus.Started, adapter.Next());
            Assert.Equal(WirelessDisconnectStatus.Complete, adapter.Next());
            // The 500 ms pause gives a late status time to arrive; an empty queue afterwards shows
            // that no channel change status followed the disconnect.
            Thread.Sleep(500);
            Assert.Equal(0, adapter.Events.Count);
        }
    }
}
