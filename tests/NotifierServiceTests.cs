/*
 * Runs the notifier end to end over real loopback connections. A fixture opens the settings
 * service and the three notifier hosts once for the whole class. Each test then connects
 * Subscriber objects and a post-event producer and checks what each subscriber's handler
 * collected. Delivery is asynchronous, so the tests poll with WaitUntil. SubscriberCount reads the
 * notifier's private subscriber list by reflection to see when a closed channel has been removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using WcfServiceConfigFileLib;
using WcfServiceNotifier;
using WcfServiceNotifierLib;
using Xunit;

namespace Tests
{
    // The settings service and the three notifier hosts, started as LocalComputer starts them, with the shipped settings.
    public sealed class NotifierHosts : IDisposable
    {
        public readonly CreateServiceConfigFile Config = new CreateServiceConfigFile();
        public CreateServiceNotifier Notifier;
        public CreateServiceNotifierPostEvent PostEvent;
        public CreateServiceNotifierDynamic Dynamic;

        public NotifierHosts()
        {
            // The settings service opens first and each Open must report Success; one failure
            // fails the fixture and so every test in the class.
            Assert.Equal(enumRetCodes.Success, Config.Open(true));
            string settings = ConfigFileServiceTests.ShippedSettings("MTCConfig.xml");
            // The notifier host takes the shipped settings as a directory and a bare file name, so
            // the path is split here. Its NetTcpPort and HttpPort are what Subscriber connects to
            // later.
            Notifier = new CreateServiceNotifier(Path.GetDirectoryName(settings), Path.GetFileName(settings));
            Assert.Equal(enumRetCodes.Success, Notifier.Open(true));
            PostEvent = new CreateServiceNotifierPostEvent();
            Assert.Equal(enumRetCodes.Success, PostEvent.Open(true));
            Dynamic = new CreateServiceNotifierDynamic();
            Assert.Equal(enumRetCodes.Success, Dynamic.Open(true));
        }

        public void Dispose()
        {
            // Hosts are closed in the reverse of the open order, and the settings service goes
            // last. The null checks skip any host that was never assigned.
            if (Dynamic != null) Dynamic.Close();
            if (PostEvent != null) PostEvent.Close();
            if (Notifier != null) Notifier.Close();
            Config.Close();
        }
    }

    public class NotifierServiceTests : IClassFixture<NotifierHosts>
    {
        /// <summary>
        /// Two distinct event ids. Subscribers to IdX must see a posted IdX, and a subscriber to
        /// IdY must see nothing of it.
        /// </summary>
        const int IdX = (int)enumNotifierEventIDs.ID_ClipNew, IdY = (int)enumNotifierEventIDs.ID_ClipComplete;
        readonly NotifierHosts m_Hosts;

        public NotifierServiceTests(NotifierHosts _Hosts) { m_Hosts = _Hosts; }

        // A subscriber as a client program holds one: the connection and the per-event handler list on it.
        sealed class Subscriber : IDisposable
        {
            public readonly ConnectServiceNotifier Connection;
            readonly NotifierClientEvents m_Events;
            public readonly List<EventArgs_NE> Received = new List<EventArgs_NE>();

            /// <summary>
            /// The tests pass Guid.Empty for the notifier the fixture hosts, and the created id for
            /// a dynamic notifier.
            /// </summary>
            public Subscriber(NotifierHosts _Hosts, Guid _NotifierId, enumWcfConnectionType _Type, int _EventId)
            {
                Connection = new ConnectServiceNotifier(_NotifierId, "127.0.0.1", IPAddress.Loopback,
                    _Hosts.Notifier.NetTcpPort, _Hosts.Notifier.HttpPort, _Type, 5);
                Assert.Equal(enumWcfConnectionStatus.Connected, Connection.Connect());
                m_Events = new NotifierClientEvents(Connection);
                // The handler runs on a connection thread while the test reads Count and Received,
                // so each access to the list goes through its lock.
                m_Events.On_NE_EventHandler += (s, e) => { lock (Received) Received.Add(e); };
                m_Events.I_EventAdd((enumNotifierEventIDs)_EventId);
                // a call that waits for its reply, so the one-way subscribe and event-add ahead of it are done
                Assert.Equal(0, Connection.ConnectionStatus());
            }

            public int Count { get { lock (Received) return Received.Count; } }

            public void Dispose()
            {
                // The event handler list is disposed before the connection it was built on.
                m_Events.Dispose();
                Connection.Dispose();
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 5000 ms, then asserts once more so that a condition that
        /// never held fails the test. A condition that turns true at 120 ms is seen at the next
        /// check, at most about 50 ms later.
        /// </summary>
        static void WaitUntil(Func<bool> _Done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!_Done() && sw.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            Assert.True(_Done());
        }

        /// <summary>
        /// Gets the notifier with the given id through the private method i_NotifierGet on
        /// NotifierManager.Instance, then reads the private field m_Subscribers on Notifier.
        /// Renaming either member breaks this helper at run time rather than at compile time. The
        /// count is taken under the collection's SyncRoot.
        /// </summary>
        static int SubscriberCount(Guid _NotifierId)
        {
            object notifier = typeof(NotifierManager).GetMethod("i_NotifierGet", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(NotifierManager.Instance, new object[] { _NotifierId });
            var subscribers = (System.Collections.ICollection)typeof(Notifier)
                .GetField("m_Subscribers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifier);
            lock (subscribers.SyncRoot) return subscribers.Count;
        }

        [Fact]
        public void PostedEventReachesEachSubscriberThatAddedItOnceWithItsPayload()
        {
            // Three subscribers are on the same notifier: two for IdX over NetTcp and Http, and
            // one for IdY, which must receive nothing.
            using (Subscriber tcp = new Subscriber(m_Hosts, Guid.Empty, enumWcfConnectionType.NetTcp, IdX))
            using (Subscriber http = new Subscriber(m_Hosts, Guid.Empty, enumWcfConnectionType.Http, IdX))
            using (Subscriber other = new Subscriber(m_Hosts, Guid.Empty, enumWcfConnectionType.NetTcp, IdY))
            using (ConnectServiceNotifierPostEvent producer = new ConnectServiceNotifierPostEvent())
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, producer.Connect());
                producer.PostEvent(IdX, new byte[] { 7, 8, 9 });

                // This waits only for the first copy at each subscriber; the exact counts are
                // checked after the pause below.
                WaitUntil(() => tcp.Count >= 1 && http.Count >= 1);
                Thread.Sleep(600); // more than two WsHttp polls: a second copy would have arrived
                foreach (Subscriber s in new[] { tcp, http })
                {
                    Assert.Single(s.Received);
                    Assert.Equal(IdX, s.Received[0].EventId);
                    Assert.Equal(new byte[] { 7, 8, 9 }, s.Received[0].EventData);
                }
                // Checked after the pause, so a wrongly routed event would have had time to
                // arrive.
                Assert.Empty(other.Received);
            }
        }

        [Fact]
        public void HttpSubscribersOneAfterTheOtherEachGetEveryEvent()
        {
            using (ConnectServiceNotifierPostEvent producer = new ConnectServiceNotifierPostEvent())
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, producer.Connect());
                // Two HTTP subscribers, each created after the previous one is disposed. Both must
                // see the three events posted during their own lifetime.
                for (int i = 0; i < 2; i++)
                    using (Subscriber http = new Subscriber(m_Hosts, Guid.Empty, enumWcfConnectionType.Http, IdX))
                    {
                        for (byte n = 0; n < 3; n++) producer.PostEvent(IdX, new byte[] { n });
                        // Waits for exactly 3. If the second subscriber also got the first round's
                        // events, its count would pass 3 and the wait would fail.
                        WaitUntil(() => http.Count == 3);
                    }
            }
        }

        [Fact]
        public void ASubscriberForAnUnknownNotifierFailsAtOnce()
        {
            // A fresh Guid names no notifier. Connect must return UnableToConnect, and in under
            // 5000 ms.
            Stopwatch sw = Stopwatch.StartNew();
            using (ConnectServiceNotifier unknown = new ConnectServiceNotifier(Guid.NewGuid(), "127.0.0.1", IPAddress.Loopback,
                m_Hosts.Notifier.NetTcpPort, m_Hosts.Notifier.HttpPort, enumWcfConnectionType.NetTcp, 5))
                Assert.Equal(enumWcfConnectionStatus.UnableToConnect, unknown.Connect());
            Assert.True(sw.ElapsedMilliseconds < 5000, sw.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void DynamicNotifierDropsASubscriberWhoseChannelClosedAndIsGoneAfterRelease()
        {
            Guid id = Guid.NewGuid();
            using (ConnectServiceNotifierDynamic owner = new ConnectServiceNotifierDynamic())
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, owner.Connect());
                // Creates a dynamic notifier under the fresh id; the call must return 0.
                Assert.Equal(0, owner.Create(id, false, 0));
                using (Subscriber onId = new Subscriber(m_Hosts, id, enumWcfConnectionType.NetTcp, IdX))
                using (Subscriber onDefault = new Subscriber(m_Hosts, Guid.Empty, enumWcfConnectionType.NetTcp, IdX))
                using (ConnectServiceNotifierPostEvent producer = new ConnectServiceNotifierPostEvent(id))
                {
                    Assert.Equal(enumWcfConnectionStatus.Connected, producer.Connect());
                    producer.PostEvent(IdX, new byte[] { 1 });
                    WaitUntil(() => onId.Count == 1);
                    // Only onId is registered on the dynamic notifier; onDefault subscribed to the
                    // default one.
                    Assert.Equal(1, SubscriberCount(id));

                    Assert.True(onId.Connection.Disconnect()); // the channel closes without an unsubscribe
                    // No unsubscribe was sent, so the notifier must notice the closed channel by
                    // itself and remove the subscriber.
                    WaitUntil(() => SubscriberCount(id) == 0);
                    producer.PostEvent(IdX, new byte[] { 2 });
                    // ConnectionStatus waits for its reply, so the post ahead of it has been
                    // handled by then. The producer must still answer after posting to a notifier
                    // with no subscribers.
                    Assert.Equal(0, producer.ConnectionStatus());
                    // An event posted on the dynamic notifier must not reach a subscriber of the
                    // default notifier, even for the same event id.
                    Assert.Empty(onDefault.Received);
                }
                // After Release the id is gone, so a new producer on it must not reach Connected.
                Assert.Equal(0, owner.Release());
            }
            using (ConnectServiceNotifierPostEvent late = new ConnectServiceNotifierPostEvent(id))
                Assert.NotEqual(enumWcfConnectionStatus.Connected, late.Connect());
        }
    }
}
