/*
 * Checks the WCF connection wrappers end to end against the loopback hosts of the WcfLoopbackHosts
 * class fixture, whose net.tcp, HTTP and dead ports the tests take as constants. Wrappers() pairs
 * a factory for each wrapper with an action that makes one call and checks the reply, and one
 * theory connects, runs that action and disposes the wrapper. The event tests subscribe a handler
 * that stores the payload and sets a ManualResetEvent, then trigger the service and wait with a
 * timeout, so a lost event fails the test instead of hanging it. The remaining tests cover the
 * transport Auto settles on, host names that make no address, and ports where nothing listens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using _calnoTo.NotifierEvents;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using Xunit;

namespace Tests
{
    public class WcfConnectionTests : IClassFixture<WcfLoopbackHosts>
    {
        const string Host = "127.0.0.1";
        static readonly IPAddress Loopback = IPAddress.Parse(Host);
        /// <summary>
        /// Tcp and Http are the ports the fixture's services are reached on; Dead stands in
        /// wherever a connection must fail.
        /// </summary>
        const int Tcp = WcfLoopbackHosts.NetTcpPort, Http = WcfLoopbackHosts.HttpPort, Dead = WcfLoopbackHosts.DeadPort;
        const enumWcfConnectionType NetTcp = enumWcfConnectionType.NetTcp, WsHttp = enumWcfConnectionType.Http;

        /// <summary>
        /// The fixture is taken only so xUnit creates it, once for the whole class, before any test
        /// runs; nothing here keeps a reference to it.
        /// </summary>
        public WcfConnectionTests(WcfLoopbackHosts _Hosts) { }

        /// <summary>
        /// Func and Action cannot carry a ref parameter, so the wrappers' Command methods are
        /// adapted through this delegate instead.
        /// </summary>
        delegate byte[] CommandCall(int _CommandId, byte[] _Request, ref int _RetCode);

        /// <summary>
        /// Returns a check for one wrapper type: it casts to T, which throws InvalidCastException
        /// if a row pairs the wrong factory and command, sends command 21 with the bytes 1, 2, 3,
        /// and expects the reply CommandLoopbackService.Reply computes for that same input along
        /// with return code 42.
        /// </summary>
        static Action<ConnectServiceBase> Sends<T>(Func<T, CommandCall> _Command) where T : ConnectServiceBase
        {
            return cs =>
            {
                byte[] request = { 1, 2, 3 };
                int rc = 0;
                byte[] reply = _Command((T)cs)(21, request, ref rc);
                Assert.Equal(CommandLoopbackService.Reply(21, request), reply);
                Assert.Equal(42, rc);
            };
        }

        /// <summary>
        /// Packs one MemberData row in the parameter order of WrapperConnectsAndCallsItsService;
        /// the name only labels the case in test output.
        /// </summary>
        static object[] Row(string _Name, Func<ConnectServiceBase> _Make, Action<ConnectServiceBase> _Call)
        {
            return new object[] { _Name, _Make, _Call };
        }

        /// <summary>
        /// Yields seven remote wrappers for each of NetTcp and WsHttp, the transport appended to
        /// each name so the 14 rows are told apart, then three local wrappers: 17 rows in all.
        /// </summary>
        public static IEnumerable<object[]> Wrappers()
        {
            foreach (enumWcfConnectionType t in new[] { NetTcp, WsHttp })
            {
                yield return Row("Engine " + t, () => new ConnectServiceEngine(Host, Loopback, Tcp, Http, t, 5), Sends<ConnectServiceEngine>(c => c.Command));
                yield return Row("Camera " + t, () => new ConnectServicevelvaLixera(Host, Loopback, Tcp, Http, t, 5, Guid.NewGuid()), Sends<ConnectServicevelvaLixera>(c => c.Command));
                yield return Row("Clip " + t, () => new ConnectServiceClip(Host, Loopback, Tcp, Http, t, 5, Guid.NewGuid()), Sends<ConnectServiceClip>(c => c.Command));
                yield return Row("ClipArchive " + t, () => new ConnectServiceClipArchive(Host, Loopback, Tcp, Http, t, 5, false, 0), Sends<ConnectServiceClipArchive>(c => c.Command));
                yield return Row("ClipCreate " + t, () => new ConnectServiceClipCreate(Host, Loopback, Tcp, Http, t, 5, Guid.NewGuid()), Sends<ConnectServiceClipCreate>(c => c.Command));
                yield return Row("CloudView " + t, () => new ConnectServiceCloudView(Host, Loopback, Tcp, Http, t, 5, false, 0), Sends<ConnectServiceCloudView>(c => c.Command));
                yield return Row("CloudViewShare " + t, () => new ConnectServiceCloudViewShare(Guid.NewGuid(), Host, Loopback, Tcp, Http, t, 5), Sends<ConnectServiceCloudViewShare>(c => c.Command));
            }
            // the local, named-pipe-only wrappers (net.tcp on loopback under Mono)
            yield return Row("ConfigFile", () => new ConnectServiceConfigFile(), cs =>
            {
                // Open returns the key through ref, so it starts at Guid.Empty and must come back
                // as the service's ConfigKey, with result 0.
                Guid key = Guid.Empty;
                Assert.Equal(0, ((ConnectServiceConfigFile)cs).Open("settings.xml", ref key));
                Assert.Equal(CommandLoopbackService.ConfigKey, key);
            });
            // The last argument 17 must come back as the result, which shows the call reached the
            // service and returned.
            yield return Row("NotifierDynamic", () => new ConnectServiceNotifierDynamic(), cs =>
                Assert.Equal(17, ((ConnectServiceNotifierDynamic)cs).Create(Guid.NewGuid(), false, 17)));
            yield return Row("UpgradePostEvent", () => new ConnectServiceUpgradePostEvent(), cs =>
            {
                // rc starts at 0 and must hold 33 afterwards, so the service's reply was actually
                // written back.
                int rc = 0;
                ((ConnectServiceUpgradePostEvent)cs).ProcessStatus(1, "step", "status", 33, ref rc);
                Assert.Equal(33, rc);
            });
        }

        [Theory]
        [MemberData(nameof(Wrappers))]
        public void WrapperConnectsAndCallsItsService(string _Name, Func<ConnectServiceBase> _Make, Action<ConnectServiceBase> _Call)
        {
            // The using block disposes the wrapper even when Connect or the call's assertions
            // fail, so a failed row leaves no connection open.
            using (ConnectServiceBase cs = _Make())
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, cs.Connect());
                _Call(cs);
            }
        }

        /// <summary>
        /// Rows name their source by prefix, which ServiceEventsReachTheSubscriber branches on; any
        /// name not starting with Camera or Notifier goes to the Upgrade branch.
        /// </summary>
        public static IEnumerable<object[]> EventSources()
        {
            yield return new object[] { "Camera NetTcp", NetTcp };
            yield return new object[] { "Camera pipe", enumWcfConnectionType.NamedPipes };
            yield return new object[] { "Notifier NetTcp", NetTcp };
            yield return new object[] { "Notifier WsHttp", WsHttp };
            yield return new object[] { "Notifier pipe", enumWcfConnectionType.NamedPipes };
            yield return new object[] { "Upgrade NetTcp", NetTcp };
            yield return new object[] { "Upgrade WsHttp", WsHttp };
        }

        [Theory]
        [MemberData(nameof(EventSources))]
        public void ServiceEventsReachTheSubscriber(string _Name, enumWcfConnectionType _Type)
        {
            // got is read only after WaitOne has returned true, so the handler, which runs on
            // another thread, has stored the payload by then.
            byte[] got = null;
            ManualResetEvent arrived = new ManualResetEvent(false);
            // NamedPipes selects the local constructors, which take no host, address or ports.
            bool pipe = _Type == enumWcfConnectionType.NamedPipes;

            if (_Name.StartsWith("Camera"))
            {
                using (var camera = pipe ? new ConnectServicevelvaLixera(Guid.NewGuid()) : new ConnectServicevelvaLixera(Host, Loopback, Tcp, Http, _Type, 5, Guid.NewGuid()))
                {
                    camera.OnLiveImageDataHandler += (s, e) => { got = e.Data; arrived.Set(); };
                    Assert.Equal(enumWcfConnectionStatus.Connected, camera.Connect());
                    // rc starts at 1 so that the 0 check afterwards proves LiveImageStart wrote
                    // it.
                    int rc = 1;
                    camera.LiveImageStart(25, ref rc);
                    Assert.Equal(0, rc);
                    Assert.True(arrived.WaitOne(5000));
                    // The image data must be the value 25 in BitConverter's byte form, tying the
                    // event to this LiveImageStart call.
                    Assert.Equal(BitConverter.GetBytes(25), got);
                    Assert.True(camera.Disconnect());
                }
            }
            else if (_Name.StartsWith("Notifier"))
            {
                // The event is posted over a second connection and must arrive through the first
                // one's subscription.
                using (var notifier = pipe ? new ConnectServiceNotifier() : new ConnectServiceNotifier(Host, Loopback, Tcp, Http, _Type, 5))
                using (var poster = new ConnectServiceNotifierPostEvent())
                {
                    Assert.Equal(enumWcfConnectionStatus.Connected, notifier.Connect());
                    Assert.Equal(enumWcfConnectionStatus.Connected, poster.Connect());
                    NotifierClientEvents client = new NotifierClientEvents(notifier);
                    client.On_NE_EventHandler += (s, e) => { got = e.EventData; arrived.Set(); };
                    // an event id of its own per row, so no subscriber of another row interferes
                    enumNotifierEventIDs id = enumNotifierEventIDs.ID_Test + (int)_Type;
                    client.I_EventAdd(id);
                    // Posting waits until the service lists the subscriber; posting earlier would
                    // race the subscription and could leave the wait below to time out.
                    Assert.True(NotifierLoopbackService.WaitForSubscriber((int)id));
                    poster.PostEvent((int)id, new byte[] { 9, 8 });
                    Assert.True(arrived.WaitOne(5000));
                    Assert.Equal(new byte[] { 9, 8 }, got);
                    client.Dispose();
                    Assert.True(notifier.Disconnect());
                }
            }
            else
            {
                // Upgrade rows are built only with the remote constructor, which is why
                // EventSources has no pipe row for it.
                using (var upgrade = new ConnectServiceUpgrade(Host, Loopback, Tcp, Http, _Type, 5))
                {
                    upgrade.OnPostEventHandler += (s, e) => { got = e.EventData; arrived.Set(); };
                    Assert.Equal(enumWcfConnectionStatus.Connected, upgrade.Connect());
                    // As for the camera, rc starts nonzero so the 0 check proves CreateFile wrote
                    // it; the returned id must also be non-empty.
                    int rc = 1;
                    Assert.NotEqual(Guid.Empty, upgrade.CreateFile("dir", "setup.bin", ref rc));
                    Assert.Equal(0, rc);
                    // over WsHttp the event comes with the next poll, at most one test interval (2 s) away
                    Assert.True(arrived.WaitOne(6000));
                    // The event data is the file name in UTF-8, so it ties the event to this
                    // CreateFile call.
                    Assert.Equal(System.Text.Encoding.UTF8.GetBytes("setup.bin"), got);
                    // a duplex proxy is let go at once on Mono, not after its 60 s close
                    Assert.True(upgrade.Disconnect());
                }
            }
        }

        [Fact]
        public void NotifierEventPostedWhileTheSubscriptionListIsBusyIsNotDropped()
        {
            // The event must be delayed while the private subscription list is locked, and still
            // delivered once the lock is released.
            byte[] got = null;
            ManualResetEvent arrived = new ManualResetEvent(false);
            using (var notifier = new ConnectServiceNotifier(Host, Loopback, Tcp, Http, NetTcp, 5))
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, notifier.Connect());
                NotifierClientEvents client = new NotifierClientEvents(notifier);
                client.On_NE_EventHandler += (s, e) => { got = e.EventData; arrived.Set(); };
                client.I_EventAdd(enumNotifierEventIDs.ID_Test);
                Assert.True(NotifierLoopbackService.WaitForSubscriber((int)enumNotifierEventIDs.ID_Test));

                // hold the list as a resubscribe after a reconnect does while the event comes in
                object eventIds = typeof(ConnectServiceNotifier).GetField("m_EventIds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifier);
                lock (eventIds)
                {
                    // Posted straight to the service while the lock is held: nothing may arrive
                    // within 500 ms, then the event must come within 5 s of the release, delayed
                    // rather than lost.
                    NotifierLoopbackService.Post((int)enumNotifierEventIDs.ID_Test, new byte[] { 7 });
                    Assert.False(arrived.WaitOne(500));
                }
                Assert.True(arrived.WaitOne(5000));
                Assert.Equal(new byte[] { 7 }, got);
                client.Dispose();
            }
        }

        /// <summary>
        /// With the live net.tcp port, Auto settles on NetTcp; with Dead in its place it must fall
        /// back to HTTP, and WcfConnectionType reports the transport Connect chose.
        /// </summary>
        [Theory]
        [InlineData(Tcp, enumWcfConnectionType.NetTcp)]
        [InlineData(Dead, enumWcfConnectionType.Http)]
        public void AutoPicksNetTcpAndFallsBackToHttp(int _NetTcpPort, enumWcfConnectionType _Expected)
        {
            using (var clip = new ConnectServiceClip(Host, Loopback, _NetTcpPort, Http, enumWcfConnectionType.Auto, 5, Guid.NewGuid()))
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, clip.Connect());
                Assert.Equal(_Expected, clip.WcfConnectionType);
            }
        }

        [Fact]
        public void HostNameThatMakesNoAddressFailsOverHttpWithoutEndingTheProgram()
        {
            // a name with a space makes no endpoint address: each wrapper reports the failure at
            // once, and its connection thread goes on (before, it ended the whole program)
            const string NoAddress = "no such host";
            // Each wrapper gets null for the address and WsHttp as the transport, and each is
            // disposed before the next is made.
            foreach (Func<ConnectServiceBase> make in new Func<ConnectServiceBase>[]
            {
                () => new ConnectServiceEngine(NoAddress, null, Tcp, Http, WsHttp, 5),
                () => new ConnectServiceClip(NoAddress, null, Tcp, Http, WsHttp, 5, Guid.NewGuid()),
                () => new ConnectServiceClipArchive(NoAddress, null, Tcp, Http, WsHttp, 5, false, 0),
                () => new ConnectServiceCloudView(NoAddress, null, Tcp, Http, WsHttp, 5, false, 0),
                () => new ConnectServiceCloudViewShare(Guid.NewGuid(), NoAddress, null, Tcp, Http, WsHttp, 5),
                () => new ConnectServiceNotifier(NoAddress, null, Tcp, Http, WsHttp, 5),
            })
            {
                using (ConnectServiceBase cs = make())
                {
                    // The 10 s bound on Connect catches a wrapper that waits instead of reporting
                    // the failure.
                    Stopwatch sw = Stopwatch.StartNew();
                    Assert.NotEqual(enumWcfConnectionStatus.Connected, cs.Connect());
                    Assert.True(sw.Elapsed < TimeSpan.FromSeconds(10), sw.Elapsed.ToString());
                }
            }
        }

        [Theory]
        [InlineData(enumWcfConnectionType.NetTcp)]
        [InlineData(enumWcfConnectionType.Http)]
        public void NothingListeningReportsTheFailureWithoutHanging(enumWcfConnectionType _Type)
        {
            EventArgsConnectionStatus reported = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            // Both ports are Dead, so neither transport finds a listener.
            using (var engine = new ConnectServiceEngine(Host, Loopback, Dead, Dead, _Type, 5))
            {
                // Status events are switched on and subscribed before Connect, so the failure is
                // raised to the handler as well as returned; the event must carry the same status
                // Connect returned.
                engine.SendConnectionStatus = true;
                engine.OnConnectionStatusHandler += (s, e) => { reported = e; raised.Set(); };
                Stopwatch sw = Stopwatch.StartNew();
                enumWcfConnectionStatus status = engine.Connect();
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(10), sw.Elapsed.ToString());
                Assert.NotEqual(enumWcfConnectionStatus.Connected, status);
                Assert.True(raised.WaitOne(5000));
                Assert.Equal(status, reported.WcfConnectionStatus);
                int rc = 0;
                // A command on a wrapper that failed to connect must throw
                // InvalidOperationException rather than block or return.
                Assert.Throws<InvalidOperationException>(() => engine.Command(1, new byte[0], ref rc));
            }
        }
    }
}
