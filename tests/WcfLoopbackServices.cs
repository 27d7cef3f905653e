/*
 * Hosts three WCF services on loopback for client-library tests. CommandLoopbackService answers
 * the command contracts with predictable replies. NotifierLoopbackService passes posted events to
 * subscribers. UpgradeLoopbackService raises an event for each file created. WcfLoopbackHosts
 * builds one ServiceHost per service, adds the endpoints, grows the thread pool and opens the
 * hosts on one thread. The command service's I_PostEvent calls the notifier's static Post, so the
 * two hosts share one subscriber list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using _calnoTo.ConfigFile;
using ManagedVariant;
using MicrosoftWorkAround;
using WcfConnectionLib.ServiceCameraNamedPipes;
using WcfConnectionLib.ServiceCameraNetTcp;
using WcfConnectionLib.ServiceCameraWsHttp;
using WcfConnectionLib.ServiceClip;
using WcfConnectionLib.ServiceClipArchive;
using WcfConnectionLib.ServiceClipCreate;
using WcfConnectionLib.ServiceCloudView;
using WcfConnectionLib.ServiceCloudViewShare;
using WcfConnectionLib.ServiceConfigFile;
using WcfConnectionLib.ServiceEngine;
using WcfConnectionLib.ServiceNotifierDynamic;
using WcfConnectionLib.ServiceNotifierNamedPipes;
using WcfConnectionLib.ServiceNotifierNetTcp;
using WcfConnectionLib.ServiceNotifierPostEvent;
using WcfConnectionLib.ServiceNotifierWsHttp;
using WcfConnectionLib.ServiceUpgradeNetTcp;
using WcfConnectionLib.ServiceUpgradePostEvent;
using WcfConnectionLib.ServiceUpgradeWsHttp;

namespace Tests
{
    // Small services on 018's client contracts, standing in for the real ones (019-024, the engine
    // stand-in) in the 018 tests. I_Command answers with the request plus the command id, and a
    // return code of twice the id, so the test sees both travel back.
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class CommandLoopbackService : IServiceClip, IServiceClipArchive, IServiceClipCreate, IServiceCloudView,
        IServiceCloudViewShare, IServiceConfigFile, IServiceEngine, IServicevelvaLixeraNetTcp, IServicevelvaLixeraWsHttp,
        IServicevelvaLixeraNamedPipes, IServiceNotifierDynamic, IServiceNotifierPostEvent, IServiceUpgradePostEvent
    {
        /// <summary>
        /// Returned in each config file reply, whatever the command, so a client can compare the
        /// key it gets back.
        /// </summary>
        public static readonly Guid ConfigKey = new Guid("0c0f1f00-0000-4000-8000-000000000018");

        /// <summary>
        /// Appends the command id's 4 BitConverter bytes to the request. For example, request {1,
        /// 2} with id 7 gives {1, 2, 7, 0, 0, 0} on a little-endian machine.
        /// </summary>
        public static byte[] Reply(int _CommandId, byte[] _Request)
        {
            return _Request.Concat(BitConverter.GetBytes(_CommandId)).ToArray();
        }

        public int I_ConnectionStatus() { return 0; }
        public int I_Initialize(Guid _Id) { return 0; }
        /// <summary>
        /// Shared by each command contract except config file. The return code is twice the id, so
        /// id 7 gives 14.
        /// </summary>
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            _RetCode = _CommandId * 2;
            return Reply(_CommandId, _CommandRequest);
        }

        /// <summary>
        /// Config file gets its own explicit implementation. The return code is 0 only for Open and
        /// 1 for anything else, but the body is always an Open reply carrying ConfigKey.
        /// </summary>
        byte[] IServiceConfigFile.I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            _RetCode = _CommandId == (int)enumConfigFileCommands.Open ? 0 : 1;
            return new CMND_CONFIG_FILE_REPLY_Open(ConfigKey).ToByteArray();
        }

        // camera: the live image start is answered with one image on the callback
        public void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode)
        {
            _RetCode = 0;
            // OperationContext.Current is bound to the calling thread, so the callback channel is
            // read here and captured for the task. Taking it as object lets one method serve both
            // callback contracts.
            object cb = OperationContext.Current.GetCallbackChannel<object>();
            Task.Run(() =>
            {
                // The image bytes are the requested frame rate, so the value sent comes back as
                // the image. A callback that is not the NetTcp one is taken to be the named-pipe
                // one.
                byte[] image = BitConverter.GetBytes(_LiveFrameRate);
                if (cb is IServicevelvaLixeraNetTcpCallback) ((IServicevelvaLixeraNetTcpCallback)cb).I_OnEventLiveImage(image);
                else ((IServicevelvaLixeraNamedPipesCallback)cb).I_OnEventLiveImage(image);
            });
        }
        public byte[] I_LiveImageRequest(ref int _RetCode) { _RetCode = 0; return new byte[0]; }
        public void I_LiveImageStop() { }
        /// <summary>
        /// The boundary and image queries succeed with ret code 0. They return empty images or
        /// leave the ref values as passed.
        /// </summary>
        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode) { _RetCode = 0; }
        public void I_BoundariesStart(ref int _RetCode) { _RetCode = 0; }
        public void I_BoundariesStop(ref int _RetCode) { _RetCode = 0; }
        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode) { _RetCode = 0; return new byte[0]; }
        public byte[] I_ImageById(long _ImageId, ref int _RetCode) { _RetCode = 0; return new byte[0]; }
        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode) { _RetCode = 0; return new byte[0]; }
        public byte[] I_ImageUpper(ref int _RetCode) { _RetCode = 0; return new byte[0]; }
        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode) { _RetCode = 0; return new byte[0]; }

        public int I_Create(Guid _ClipArchiveId, byte[] _CreateRequest) { return 0; }
        public int I_WriteImage(byte[] _ByteArray) { return 0; }
        public int I_WriteXmlValue(string _Path, string _Tag, byte[] _ByteArray) { return 0; }
        public int I_Complete(int _Status) { return 0; }

        public int I_Login(string _UserName, string _UserPassword, ref int _UserId) { return 0; }
        public int I_Attach(int _UserId) { return 0; }
        public int I_Logout(int _UserId) { return 0; }
        public int I_Attach(Guid _ShareId) { return 0; }

        public int I_ConnectionAdd(string _ComputerName, string _IPAddress, string _Id) { return 0; }

        // notifier dynamic: Create answers with the diag parent id it was given
        public int I_Create(Guid _Id, bool _DiagEnable, double _DiagParentId) { return (int)_DiagParentId; }
        public int I_Release() { return 0; }

        // notifier post event: hands the event on to the notifier's subscribers
        public void I_PostEvent(int EventId, byte[] EventData) { NotifierLoopbackService.Post(EventId, EventData); }

        public void I_ProcessMonitor(int _Id, int _TimeoutSec, ref int _RetCode) { _RetCode = 0; }
        /// <summary>
        /// The progress value comes back as the return code.
        /// </summary>
        public void I_ProcessStatus(int _Id, string _Step, string _Status, int _Progress, ref int _RetCode) { _RetCode = _Progress; }
    }

    // The notifier: NetTcp and pipe subscribers get I_OnEventPosted, WsHttp ones poll I_GetEvents
    // (a Variant list of [id, bytes] Variants, as 019 writes it).
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class NotifierLoopbackService : IServiceNotifierNetTcp, IServiceNotifierNamedPipes, IServiceNotifierWsHttp
    {
        /// <summary>
        /// Static, so every notifier service instance and the command service's I_PostEvent see the
        /// same lists. Each entry pairs an event id with the callback channel that added it. The
        /// lock on this list also guards s_HttpIds and s_HttpEvents.
        /// </summary>
        static readonly List<KeyValuePair<int, object>> s_Subscribers = new List<KeyValuePair<int, object>>();
        /// <summary>
        /// Event ids that some WsHttp client has added. There is one pending list for all WsHttp
        /// clients, not one per client.
        /// </summary>
        static readonly HashSet<int> s_HttpIds = new HashSet<int>();
        static Variant s_HttpEvents = new Variant();

        // I_EventAdd is one-way: wait until the service has the subscription
        public static bool WaitForSubscriber(int _EventId)
        {
            // Checks up to 100 times and sleeps 50 ms after each miss, about 5 s in all. The lock
            // is held only during each check.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
                lock (s_Subscribers)
                    if (s_HttpIds.Contains(_EventId) || s_Subscribers.Any(s => s.Key == _EventId))
                        return true;
            return false;
        }

        public static void Post(int _EventId, byte[] _EventData)
        {
            lock (s_Subscribers)
            {
                // a subscriber of an earlier test that has gone away is dropped
                s_Subscribers.RemoveAll(s =>
                {
                    if (s.Key != _EventId) return false;
                    try
                    {
                        if (s.Value is IServiceNotifierNetTcpCallback) ((IServiceNotifierNetTcpCallback)s.Value).I_OnEventPosted(_EventId, _EventData);
                        else ((IServiceNotifierNamedPipesCallback)s.Value).I_OnEventPosted(_EventId, _EventData);
                        return false;
                    }
                    catch (CommunicationException) { return true; }
                    catch (TimeoutException) { return true; }
                });
                // One copy per post goes into the shared list, however many WsHttp clients added
                // the id.
                if (s_HttpIds.Contains(_EventId))
                    s_HttpEvents.ArrayAddField(new Variant(new object[] { _EventId, _EventData }));
            }
        }

        public int I_Initialize(Guid _Id) { return 0; }
        public int I_ConnectionStatus() { return 0; }
        /// <summary>
        /// Subscribe, Unsubscribe and EventRemove do nothing, so an entry leaves s_Subscribers only
        /// when a post to it fails.
        /// </summary>
        public void I_Subscribe() { }
        public void I_Unsubscribe() { }
        public void I_EventRemove(int EventId) { }
        public void I_EventAdd(int EventId)
        {
            lock (s_Subscribers)
                s_Subscribers.Add(new KeyValuePair<int, object>(EventId, OperationContext.Current.GetCallbackChannel<object>()));
        }
        /// <summary>
        /// A WsHttp client has no callback channel. Only the id is recorded, and its events wait in
        /// s_HttpEvents for I_GetEvents.
        /// </summary>
        void IServiceNotifierWsHttp.I_EventAdd(int EventId)
        {
            lock (s_Subscribers)
                s_HttpIds.Add(EventId);
        }
        public byte[] I_GetEvents()
        {
            lock (s_Subscribers)
            {
                // Returns null, not an empty array, when nothing is pending. Otherwise the whole
                // list is handed over and replaced, so each event goes to one poll only.
                if (s_HttpEvents.GetNumFields() == 0) return null;
                byte[] events = s_HttpEvents.ToByteArray();
                s_HttpEvents = new Variant();
                return events;
            }
        }
    }

    // The upgrade service: I_CreateFile posts event 1 with the file name, on the callback over
    // NetTcp and into the polled list over WsHttp.
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class UpgradeLoopbackService : IServiceUpgradeNetTcp, IServiceUpgradeWsHttp
    {
        /// <summary>
        /// Pending WsHttp events, static and guarded by a lock on the service type.
        /// </summary>
        static Variant s_HttpEvents = new Variant();
        /// <summary>
        /// Set on this instance by the NetTcp I_Subscribe. The WsHttp I_Subscribe leaves it null,
        /// so I_CreateFile then writes to s_HttpEvents.
        /// </summary>
        IServiceUpgradeNetTcpCallback m_Callback;

        public int I_ConnectionStatus() { return 0; }
        public void I_Subscribe() { m_Callback = OperationContext.Current.GetCallbackChannel<IServiceUpgradeNetTcpCallback>(); }
        void IServiceUpgradeWsHttp.I_Subscribe() { }
        public void I_Unsubscribe() { }
        public Guid I_CreateFile(string _FilePath, string _FileName, ref int _RetCode)
        {
            _RetCode = 0;
            byte[] name = System.Text.Encoding.UTF8.GetBytes(_FileName);
            if (m_Callback != null)
            {
                // The callback is copied to a local and sent from a pool task, so I_CreateFile
                // returns its key without waiting for the event to be delivered.
                IServiceUpgradeNetTcpCallback cb = m_Callback;
                Task.Run(() => cb.I_OnEventPosted(1, name));
            }
            else
            {
                lock (typeof(UpgradeLoopbackService))
                    s_HttpEvents.ArrayAddField(new Variant(new object[] { 1, name }));
            }
            return Guid.NewGuid();
        }
        public byte[] I_GetEvents()
        {
            lock (typeof(UpgradeLoopbackService))
            {
                if (s_HttpEvents.GetNumFields() == 0) return null;
                byte[] events = s_HttpEvents.ToByteArray();
                s_HttpEvents = new Variant();
                return events;
            }
        }
        /// <summary>
        /// Transfer, close, abort, execute and reboot all succeed without doing anything.
        /// </summary>
        public void I_TransferFile(Guid _Key, byte[] _FileData, ref int _RetCode) { _RetCode = 0; }
        public void I_CloseFile(Guid _Key, ref int _RetCode) { _RetCode = 0; }
        public void I_AbortFile(Guid _Key, ref int _RetCode) { _RetCode = 0; }
        public int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode) { _RetCode = 0; return 0; }
        public void I_RebootEngine() { }
    }

    // Hosts the three services the way the hosts of 021/024 do: one endpoint per contract and
    // transport, each passed through MonoWcfWorkaround.
    public class WcfLoopbackHosts : IDisposable
    {
        /// <summary>
        /// Fixed loopback ports, so the client tests can build addresses for these hosts.
        /// </summary>
        public const int NetTcpPort = 18000;
        public const int PipesPortBase = 18100;
        public const int HttpPort = 18200;
        public const int DeadPort = 18300;

        readonly List<ServiceHost> m_Hosts = new List<ServiceHost>();

        public WcfLoopbackHosts()
        {
            // Set before any binding or address below goes through MonoWcfWorkaround.
            MonoWcfWorkaround.NamedPipesPortBase = PipesPortBase;
            // Each Mono net.tcp and http listener holds a pool thread for good, and Mono 6.8 adds
            // pool threads about twice a second whatever SetMinThreads says: grow the pool before
            // the hosts open, or the first calls wait for threads
            using (CountdownEvent started = new CountdownEvent(40))
            using (ManualResetEvent release = new ManualResetEvent(false))
            {
                // Each work item signals and then blocks until release, so started reaches zero
                // only when 40 pool threads run at once. The wait gives up after 30 s.
                for (int i = 0; i < 40; i++)
                    ThreadPool.QueueUserWorkItem(_ => { started.Signal(); release.WaitOne(); });
                started.Wait(TimeSpan.FromSeconds(30));
                release.Set();
            }

            // Six contracts get both NetTcp and WsHttp endpoints. The velvaLixera contracts get
            // one endpoint per transport. The other five contracts are on named pipes only.
            ServiceHost commands = Host(typeof(CommandLoopbackService));
            foreach (var c in new[] {
                Tuple.Create(typeof(IServiceClip), "ServiceClip"), Tuple.Create(typeof(IServiceClipArchive), "ServiceClipArchive"),
                Tuple.Create(typeof(IServiceClipCreate), "ServiceClipCreate"), Tuple.Create(typeof(IServiceCloudView), "ServiceCloudView"),
                Tuple.Create(typeof(IServiceCloudViewShare), "ServiceCloudViewShare"), Tuple.Create(typeof(IServiceEngine), "ServiceEngine") })
            {
                NetTcp(commands, c.Item1, c.Item2);
                WsHttp(commands, c.Item1, c.Item2);
            }
            NetTcp(commands, typeof(IServicevelvaLixeraNetTcp), "ServicevelvaLixeraNetTcp");
            WsHttp(commands, typeof(IServicevelvaLixeraWsHttp), "ServicevelvaLixeraWsHttp");
            Pipe(commands, typeof(IServicevelvaLixeraNamedPipes), "ServicevelvaLixeraNamedPipes");
            Pipe(commands, typeof(IServiceConfigFile), "ServiceConfigFile");
            Pipe(commands, typeof(IServiceNotifierDynamic), "ServiceNotifierDynamic");
            Pipe(commands, typeof(IServiceNotifierPostEvent), "ServiceNotifierPostEvent");
            Pipe(commands, typeof(IServiceUpgradePostEvent), "ServiceUpgradePostEvent");

            // The notifier contracts are on all three transports and the upgrade ones on NetTcp
            // and WsHttp. Hosts share the ports above and differ only by path.
            ServiceHost notifier = Host(typeof(NotifierLoopbackService));
            NetTcp(notifier, typeof(IServiceNotifierNetTcp), "ServiceNotifierNetTcp");
            WsHttp(notifier, typeof(IServiceNotifierWsHttp), "ServiceNotifierWsHttp");
            Pipe(notifier, typeof(IServiceNotifierNamedPipes), "ServiceNotifierNamedPipes");

            ServiceHost upgrade = Host(typeof(UpgradeLoopbackService));
            NetTcp(upgrade, typeof(IServiceUpgradeNetTcp), "ServiceUpgradeNetTcp");
            WsHttp(upgrade, typeof(IServiceUpgradeWsHttp), "ServiceUpgradeWsHttp");

            // opened on a thread of their own, as the hosts of 021/024 do, away from the test's
            // synchronization context
            Thread open = new Thread(() => m_Hosts.ForEach(h => h.Open()));
            open.Start();
            // Join keeps the constructor from returning before every host has opened.
            open.Join();
        }

        /// <summary>
        /// Each host made here is kept in m_Hosts, the list the open thread and Dispose walk. All
        /// endpoints are added before that thread opens them.
        /// </summary>
        ServiceHost Host(Type _Service)
        {
            ServiceHost h = new ServiceHost(_Service);
            m_Hosts.Add(h);
            return h;
        }

        static void NetTcp(ServiceHost _Host, Type _Contract, string _Name)
        {
            NetTcpBinding b = new NetTcpBinding(SecurityMode.None);
            if (b.ReliableSession != null) b.ReliableSession.Enabled = true;
            b.MaxReceivedMessageSize = 700000;
            _Host.AddServiceEndpoint(_Contract, MonoWcfWorkaround.Binding(b),
                MonoWcfWorkaround.Address(string.Format("net.tcp://127.0.0.1:{0}/{1}", NetTcpPort, _Name)));
        }

        static void WsHttp(ServiceHost _Host, Type _Contract, string _Name)
        {
            WSHttpBinding b = new WSHttpBinding(SecurityMode.None);
            if (b.ReliableSession != null) b.ReliableSession.Enabled = true;
            b.MessageEncoding = WSMessageEncoding.Mtom;
            b.MaxReceivedMessageSize = 800000;
            _Host.AddServiceEndpoint(_Contract, MonoWcfWorkaround.Binding(b),
                MonoWcfWorkaround.Address(string.Format("http://127.0.0.1:{0}/{1}", HttpPort, _Name)));
        }

        static void Pipe(ServiceHost _Host, Type _Contract, string _Name)
        {
            NetNamedPipeBinding b = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            b.MaxReceivedMessageSize = 700000;
            _Host.AddServiceEndpoint(_Contract, MonoWcfWorkaround.Binding(b),
                MonoWcfWorkaround.Address("net.pipe://localhost/" + _Name));
        }

        public void Dispose()
        {
            // closed, not aborted: Mono's abort of an HTTP listener races its own dispatcher loop
            foreach (ServiceHost h in m_Hosts)
                h.Close();
        }
    }
}
