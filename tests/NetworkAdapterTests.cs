/*
 * Tests the local network adapter and network manager against the machine's real interfaces. The
 * first test copies each IPv4 interface into a NetworkAdapterLocal and compares its id, name,
 * addresses, gateways and DNS servers with the system's values. The other two create veth pairs
 * with the ip command, as root. They use a separate NetworkManagerLocal per test and check that
 * link changes and added or removed interfaces are reported. Each such test removes its interface
 * in a finally block, and the removal is allowed to fail.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using _calnoTo.NetworkAdapters;
using _torleLin;
using NetworkAdapterApi;
using Xunit;

namespace Tests
{
    public class NetworkAdapterTests
    {
        [Fact]
        public void LocalAdaptersAreListedWithTheirAddresses()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            bool loopbackSeen = false;
            foreach (NetworkInterface ni in interfaces)
            {
                // Interfaces without an IPv4 unicast address are skipped, since the adapter's
                // address and mask are compared with the first IPv4 one.
                UnicastIPAddressInformation ipv4 = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 == null)
                    continue;
                NetworkAdapterLocal adapter = new NetworkAdapterLocal(NetworkAdapterType.Wired);
                BlockingCollection<NetworkAdapterSettings> changed = new BlockingCollection<NetworkAdapterSettings>();
                // BlockingCollection lets the test wait, with a timeout, for a settings event
                // raised while SetNetworkAdapter runs or later.
                adapter.OnIPSettingsChangedHandler += (s, e) => changed.Add(e.NetworkAdapterSettings);

                Assert.True(adapter.SetNetworkAdapter(ni));

                // A name such as "eth0" gives the same Guid every time, and different names differ.
                Assert.Equal(NetworkAdapterLocal.IdToGuid(ni.Id), adapter.Id);
                // Exactly one interface maps to this Guid, so ids built from different interface
                // names do not collide on this machine.
                Assert.Equal(1, interfaces.Count(other => NetworkAdapterLocal.IdToGuid(other.Id) == adapter.Id));
                Assert.Equal(ni.Name, adapter.Name);
                Assert.Equal(ipv4.Address, adapter.IPAddress);
                Assert.Equal(ipv4.IPv4Mask, adapter.SubnetMask);
                Assert.Equal(ni.GetIPProperties().GatewayAddresses.Select(g => g.Address), adapter.GetGateways());
                Assert.Equal(ni.GetIPProperties().DnsAddresses, adapter.GetDnsServers());
                NetworkAdapterSettings settings;
                // SetNetworkAdapter must report the settings change within 5 s, carrying the same
                // IPv4 address.
                Assert.True(changed.TryTake(out settings, 5000));
                Assert.Equal(ipv4.Address, settings.IPAddress);
                loopbackSeen |= ipv4.Address.Equals(IPAddress.Loopback);

                // Read again with nothing changed: no change is reported.
                Assert.False(adapter.UpdateSettings(ni));
            }
            // At least one listed interface must carry the IPv4 loopback address 127.0.0.1.
            Assert.True(loopbackSeen);
        }

        // Runs ip (iproute2; the tests that change interfaces run as root); a failed command fails
        // the test, unless it only cleans up.
        static void Ip(string _Args, bool _Cleanup = false)
        {
            // Standard error is redirected only for cleanup calls, so a failing cleanup's message
            // stays off the test output.
            using (Process ip = Process.Start(new ProcessStartInfo("ip", _Args) { UseShellExecute = false, RedirectStandardError = _Cleanup }))
            {
                ip.WaitForExit();
                Assert.True(_Cleanup || ip.ExitCode == 0, "ip " + _Args);
            }
        }

        // A veth pair with both ends up, the named end with an address on a documentation network.
        static void AddVeth(string _Name, string _Address)
        {
            // The peer end is named after the given name with "p" appended, for example cslink0p.
            Ip("link add " + _Name + " type veth peer name " + _Name + "p");
            Ip("link set " + _Name + "p up");
            Ip("link set " + _Name + " up");
            Ip("addr add " + _Address + " dev " + _Name);
        }

        // 002's network manager is started as LocalComputer.NetworkingEnable starts it, but one of
        // its own per test: the shared one stops for good when a LocalComputer is disposed.
        [Fact]
        public void LinkDownAndUpReachTheNetworkManager()
        {
            AddVeth("cslink0", "192.0.2.1/30");
            NetworkManagerLocal manager = new NetworkManagerLocal();
            try
            {
                // The manager starts listing interfaces only after i_Initialize, so the test polls
                // until cslink0 shows up.
                manager.i_Initialize();
                NetworkAdapter adapter = null;
                // The assignment inside the condition keeps the adapter found by the last,
                // successful poll.
                LocalComputerTests.WaitFor(() => (adapter = manager.i_NetworkAdaptersGet().FirstOrDefault(a => a.Name == "cslink0")) != null);
                Assert.Equal(OperationalStatus.Up, adapter.OperationalStatus);
                BlockingCollection<OperationalStatus> statuses = new BlockingCollection<OperationalStatus>();
                // The handler is attached after the adapter is seen as Up, so only the changes
                // caused below are queued.
                adapter.OnOperationalStatusChangeHandler += (s, e) => statuses.Add(e.Status);

                OperationalStatus status;
                // Each link change must produce one status event within 10 s, first Down and then
                // Up.
                Ip("link set cslink0 down");
                Assert.True(statuses.TryTake(out status, 10000), "no status change");
                Assert.Equal(OperationalStatus.Down, status);
                Ip("link set cslink0 up");
                Assert.True(statuses.TryTake(out status, 10000), "no status change");
                Assert.Equal(OperationalStatus.Up, status);
            }
            finally
            {
                manager.Dispose();
                // Deleting one end of a veth pair removes both. The cleanup flag keeps an
                // already-deleted link from failing the test.
                Ip("link del cslink0", true);
            }
        }

        [Fact]
        public void AddedAndRemovedInterfacesRaiseNetworkAdaptersChanged()
        {
            NetworkManagerLocal manager = new NetworkManagerLocal();
            BlockingCollection<string[]> changes = new BlockingCollection<string[]>();
            // The handler takes the names at the moment of each event, so each queued array shows
            // the list as it was then.
            manager.OnNetworkAdaptersChangedHandler += (s, e) => changes.Add(manager.i_NetworkAdaptersGet().Select(a => a.Name).ToArray());
            try
            {
                manager.i_Initialize();
                string[] names;
                AddVeth("csadd0", "198.51.100.1/30");
                // AddVeth adds two interfaces and changes their state, so several events may
                // arrive. The loop waits for the first list that contains csadd0.
                do Assert.True(changes.TryTake(out names, 10000), "no NetworkAdaptersChanged");
                while (!names.Contains("csadd0"));

                // This removes csadd0 and its peer; the loop then waits for a list without csadd0,
                // with each wait limited to 10 s.
                Ip("link del csadd0");
                do Assert.True(changes.TryTake(out names, 10000), "no NetworkAdaptersChanged");
                while (names.Contains("csadd0"));
            }
            finally
            {
                manager.Dispose();
                // This only matters if the test failed before its own delete; otherwise ip fails
                // and the failure is ignored.
                Ip("link del csadd0", true);
            }
        }
    }
}
