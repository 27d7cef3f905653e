/*
 * Tag names for network settings, each string equal to its identifier.
 */
namespace _calnoTo.Xml.NetWork
{
    public static class NetworkXmlTag
    {
        public const string HttpPort        = "HttpPort";
        public const string NetTcpPort      = "NetTcpPort";
        /// <summary>
        /// One Allow tag per transport, matching NetTcp, Http and NamedPipes in
        /// enumWcfConnectionType; its Auto member has no Allow tag.
        /// </summary>
        public const string AllowNetTcp     = "AllowNetTcp";
        public const string AllowHttp       = "AllowHttp";
        public const string AllowNamedPipes = "AllowNamedPipes";
        public const string MaxConnections = "MaxConnections";
        public const string WcfTimeout = "WcfTimeout";
        
    }
}
