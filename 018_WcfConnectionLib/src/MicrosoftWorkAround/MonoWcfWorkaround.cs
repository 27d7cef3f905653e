using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MicrosoftWorkAround
{
    /// <summary>
    /// Adapts a WCF endpoint to Mono on Unix, which has no net.pipe transport, cannot share one
    /// net.tcp port between two service hosts, and whose MTOM encoder kills an HTTP host. Every host
    /// and every client passes each endpoint's address and binding through here:
    /// <code>
    /// host.AddServiceEndpoint(typeof(IServiceX), MonoWcfWorkaround.Binding(binding), MonoWcfWorkaround.Address(uri));
    /// proxy = new ServiceXClient(MonoWcfWorkaround.Binding(binding), MonoWcfWorkaround.Address(endpointAddress));
    /// </code>
    /// On Unix: net.pipe://localhost/Name becomes net.tcp://127.0.0.1:(NamedPipesPortBase + offset)/Name,
    /// net.tcp://host:port/Name becomes net.tcp://host:(port + offset)/Name, http://host:port/Name gets a
    /// trailing slash (else one service host hands .../ServiceClipArchive to .../ServiceClip), a NetNamedPipeBinding becomes
    /// a NetTcpBinding with the same timeouts and sizes, and MTOM becomes Text. The offset belongs to
    /// the service name (first path segment, see s_ServiceNames); a name not listed gets 0.
    /// Mono's duplex proxies also never finish Close() (it waits 60 s, whatever the binding's
    /// CloseTimeout), so a proxy is closed through Close(proxy), which aborts a duplex one on Unix.
    /// On Windows everything is returned unchanged.
    /// </summary>
    public static class MonoWcfWorkaround
    {
        /// <summary>
        /// Where the net.tcp ports standing in for named pipes start on Unix; each service takes
        /// NamedPipesPortBase + its offset. Set it before the first host or client is built.
        /// </summary>
        public static int NamedPipesPortBase = 8700;

        public static readonly bool IsUnix =
            Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;

        // The offset of a service is its index here plus 1. Append new names at the end only.
        private static readonly string[] s_ServiceNames =
        {
            "ServiceConfigFile",
            "ServiceNotifierNetTcp",
            "ServiceNotifierNamedPipes",
            "ServiceNotifierDynamic",
            "ServiceNotifierPostEvent",
            "ServiceClipArchive",
            "ServiceClip",
            "ServiceClipCreate",
            "ServiceCloudView",
            "ServiceCloudViewShare",
            "ServiceEngine",
            "ServicevelvaLixeraNetTcp",
            "ServicevelvaLixeraNamedPipes",
            "ServiceUpgradeNetTcp",
            "ServiceUpgradePostEvent",
        };

        public static int PortOffset(string _ServiceName)
        {
            return Array.FindIndex(s_ServiceNames, s => string.Equals(s, _ServiceName, StringComparison.OrdinalIgnoreCase)) + 1;
        }

        public static string Address(string _Address)
        {
            if (!IsUnix)
                return _Address;

            Uri uri = new Uri(_Address);
            string name = uri.AbsolutePath.Trim('/').Split('/')[0];
            if (uri.Scheme == "net.pipe")
                return string.Format("net.tcp://127.0.0.1:{0}{1}", NamedPipesPortBase + PortOffset(name), uri.AbsolutePath);
            if (uri.Scheme == "net.tcp")
                return new UriBuilder(uri) { Port = uri.Port + PortOffset(name) }.Uri.ToString();
            if (uri.Scheme == "http" && !uri.AbsolutePath.EndsWith("/"))
                return _Address + "/";
            return _Address;
        }

        public static EndpointAddress Address(EndpointAddress _Address)
        {
            return IsUnix ? new EndpointAddress(Address(_Address.Uri.ToString())) : _Address;
        }

        public static void Close(ICommunicationObject _Proxy)
        {
            for (Type t = _Proxy.GetType(); IsUnix && t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DuplexClientBase<>))
                {
                    _Proxy.Abort();
                    return;
                }
            }
            _Proxy.Close();
        }

        private static readonly object s_SendLock = new object();

        /// <summary>
        /// Mono's net.tcp channels of one endpoint share one binary encoder, so a message sent while
        /// another session's is encoded can go out with that session's dictionary, and the client drops
        /// it ("XmlDictionaryString ID n not defined"). On Unix the sends a service makes from threads of
        /// its own (callbacks) go through here one at a time.
        /// </summary>
        public static void Send(Action _Send)
        {
            if (!IsUnix)
            {
                _Send();
                return;
            }
            lock (s_SendLock)
                _Send();
        }

        /// <summary>
        /// Mono's net.tcp client waits for the service's answer to its preamble with no timeout, and
        /// Mono's listener now and then loses a connection it has accepted, so Open can block for ever
        /// whatever the binding's OpenTimeout. On Unix the returned timer aborts the proxy that _Proxy
        /// gives when it is still opening at two ticks _Timeout apart; Open then throws, as an open
        /// that times out does. Dispose it when the attempt is over. Null on Windows.
        /// </summary>
        public static IDisposable AbortStuckOpen(Func<ICommunicationObject> _Proxy, TimeSpan _Timeout)
        {
            if (!IsUnix)
                return null;
            ICommunicationObject opening = null;
            return new System.Threading.Timer(state =>
            {
                ICommunicationObject proxy = _Proxy();
                if (proxy != null && proxy == opening && proxy.State == CommunicationState.Opening)
                    proxy.Abort();
                opening = proxy;
            }, null, _Timeout, _Timeout);
        }

        public static Binding Binding(Binding _Binding)
        {
            if (!IsUnix)
                return _Binding;

            NetNamedPipeBinding pipe = _Binding as NetNamedPipeBinding;
            if (pipe != null)
            {
                NetTcpBinding tcp = new NetTcpBinding(SecurityMode.None);
                tcp.OpenTimeout = pipe.OpenTimeout;
                tcp.SendTimeout = pipe.SendTimeout;
                tcp.ReceiveTimeout = pipe.ReceiveTimeout;
                tcp.CloseTimeout = pipe.CloseTimeout;
                tcp.MaxReceivedMessageSize = pipe.MaxReceivedMessageSize;
                pipe.ReaderQuotas.CopyTo(tcp.ReaderQuotas);
                return tcp;
            }

            WSHttpBinding http = _Binding as WSHttpBinding;
            if (http != null && http.MessageEncoding == WSMessageEncoding.Mtom)
                http.MessageEncoding = WSMessageEncoding.Text;
            return _Binding;
        }
    }
}
