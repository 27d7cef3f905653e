using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using _calnoTo.NetworkAdapters;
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
                UnicastIPAddressInformation ipv4 = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 == null)
                    continue;
                NetworkAdapterLocal adapter = new NetworkAdapterLocal(NetworkAdapterType.Wired);
                BlockingCollection<NetworkAdapterSettings> changed = new BlockingCollection<NetworkAdapterSettings>();
                adapter.OnIPSettingsChangedHandler += (s, e) => changed.Add(e.NetworkAdapterSettings);

                Assert.True(adapter.SetNetworkAdapter(ni));

                // A name such as "eth0" gives the same Guid every time, and different names differ.
                Assert.Equal(NetworkAdapterLocal.IdToGuid(ni.Id), adapter.Id);
                Assert.Equal(1, interfaces.Count(other => NetworkAdapterLocal.IdToGuid(other.Id) == adapter.Id));
                Assert.Equal(ni.Name, adapter.Name);
                Assert.Equal(ipv4.Address, adapter.IPAddress);
                Assert.Equal(ipv4.IPv4Mask, adapter.SubnetMask);
                Assert.Equal(ni.GetIPProperties().GatewayAddresses.Select(g => g.Address), adapter.GetGateways());
                Assert.Equal(ni.GetIPProperties().DnsAddresses, adapter.GetDnsServers());
                NetworkAdapterSettings settings;
                Assert.True(changed.TryTake(out settings, 5000));
                Assert.Equal(ipv4.Address, settings.IPAddress);
                loopbackSeen |= ipv4.Address.Equals(IPAddress.Loopback);

                // Read again with nothing changed: no change is reported.
                Assert.False(adapter.UpdateSettings(ni));
            }
            Assert.True(loopbackSeen);
        }
    }
}
