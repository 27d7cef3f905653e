/*
 * Defines the read-only payload types that this program's events carry: camera add and remove,
 * engine connection counts and frame-rate totals, cloud view login and share changes, clip counts,
 * network adapter and discovery status, and process progress. It also defines
 * ConnectivityParameters, which bundles the address, ports and timeout for a WCF connection. Each
 * type keeps its values in private fields that an internal constructor sets, and exposes them only
 * through get-only properties, so only this assembly can create them and holders can only read
 * them. Some derive from EventArgs, two from EventArgsNetworkAdapter, which takes the id and name,
 * and the rest from no base.
 */
using System;
using System.Net;
using System.Net.Sockets;

using _calnoTo;
using _calnoTo.DiscoveryMessages;
using _calnoTo.CloudView;
using _calnoTo.CloudViewShare;
using _calnoTo.Engine;
using NetworkAdapterApi;
using _calnoTo.NetworkAdapters;
using _calnoTo.WcfConnection;
namespace _torleLin
{
    #region Event Arugments
    /// <summary>
    /// Reports which cloud view changed login state and its new status. The NotLoggedIn and
    /// Guid.Empty field defaults never reach a reader, because the only constructor overwrites
    /// both.
    /// </summary>
    public class EventArgsCloudViewLoginStatus
    {
        private Guid m_Id = Guid.Empty;
        private enumCloudViewLoginStatus m_LoginStatus = enumCloudViewLoginStatus.NotLoggedIn;
        internal EventArgsCloudViewLoginStatus(Guid _Id, enumCloudViewLoginStatus _LoginStatus)
        {
            m_Id = _Id;
            m_LoginStatus = _LoginStatus;
        }
        public Guid Id
        {
            get { return m_Id; }
        }
        public enumCloudViewLoginStatus LoginStatus
        {
            get { return m_LoginStatus; }
        }
    }

    /// <summary>
    /// Announces a new share by passing the share object itself together with the id it belongs to.
    /// </summary>
    public class EventArgsCloudViewShareNew
    {
        private Guid m_Id = Guid.Empty;
        private CloudViewShare m_Share = null;
        internal EventArgsCloudViewShareNew( Guid _Id, CloudViewShare _Share )
        {
            m_Id = _Id;
            m_Share = _Share;
        }
        public Guid Id
        {
            get { return m_Id; }
        }
        public CloudViewShare Share
        {
            get { return m_Share; }
        }
    }
    /// <summary>
    /// Identifies a removed share by two ids, the owning cloud view and the share, because no share
    /// object is passed once it is gone.
    /// </summary>
    public class EventArgsCloudViewShareRemoved
    {
        private Guid m_CloudViewId = Guid.Empty;
        private Guid m_CloudViewShareId = Guid.Empty;
        internal EventArgsCloudViewShareRemoved(Guid _CloudViewId, Guid _CloudViewShareId)
        {
            m_CloudViewId = _CloudViewId;
            m_CloudViewShareId = _CloudViewShareId;
        }
        public Guid CloudViewId
        {
            get { return m_CloudViewId; }
        }
        public Guid CloudViewShareId
        {
            get { return m_CloudViewShareId; }
        }
    }

    /// <summary>
    /// Carries the new-clip count for one clip archive as an unsigned 64-bit value, so it cannot be
    /// negative.
    /// </summary>
    public class EventArgsClipNewCountChange
    {
        private ulong m_NewClipCnt = 0;
        private Guid m_ClipArchiveId = Guid.Empty;
        internal EventArgsClipNewCountChange(Guid _ClipArchiveId, ulong _NewClipCnt)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_NewClipCnt = _NewClipCnt;
        }
        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }
        public ulong NewClipCnt
        {
            get { return m_NewClipCnt; }
        }
    }

    /// <summary>
    /// Names a single acknowledged clip by its archive id and clip id.
    /// </summary>
    public class EventArgsClipNewAcknowledge
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        internal EventArgsClipNewAcknowledge(Guid _ClipArchiveId, Guid _ClipId)
        {
            m_ClipArchiveId = _ClipArchiveId;
            m_ClipId = _ClipId;
        }
        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }
        public Guid ClipId
        {
            get { return m_ClipId; }
        }

    }

    


    /// <summary>
    /// Pairs an integer process id with a display name; the same int Id field appears in
    /// EventArgsProcessStatus and EventArgsProcessComplete, so subscribers can match the three
    /// events on it.
    /// </summary>
    public class EventArgsProcessStarted : EventArgs
    {
        private int m_Id = 0;
        private string m_Name = "";

        internal EventArgsProcessStarted(int _Id, string _Name)
        {
            m_Id = _Id;
            m_Name = _Name;
        }

        public int Id
        {
            get { return m_Id; }
        }

        public string Name
        {
            get { return m_Name; }
        }


    }
    public class EventArgsProcessComplete : EventArgs
    {

        private int m_Id = 0;
        private int m_Status = 0;

        internal EventArgsProcessComplete( int _Id, int _Status )
        {
            m_Id = _Id;
            m_Status = _Status;
        }

        public int Id
        {
            get { return m_Id; }
        }

        public int Status
        {
            get { return m_Status; }
        }

    }
    /// <summary>
    /// Reports progress for a running process: a step label, a status text and an integer progress
    /// value, all tied to the process Id.
    /// </summary>
    public class EventArgsProcessStatus : EventArgs
    {
        private int m_Id = 0;
        private string m_Step = "";
        private string m_Status = "";
        private int m_Progress = 0;

        internal EventArgsProcessStatus(int _Id, string _Step, string _Status, int _Progress)
        {
            m_Id = _Id;
            m_Step = _Step;
            m_Status = _Status;
            m_Progress = _Progress;
        }

        public int Id
        {
            get { return m_Id; }
        }

        public string Step
        {
            get { return m_Step; }
        }

        public string Status
        {
            get { return m_Status; }
        }

        public int Progress
        {
            get { return m_Progress; }
        }

    }

    /// <summary>
    /// Adds a WCF access status to the adapter id and name held by the EventArgsNetworkAdapter
    /// base; the field default is Unknown until the constructor sets it.
    /// </summary>
    public class EventArgsNetworkAdapterAccessStatus : EventArgsNetworkAdapter
    {
        private enumWcfAccessStatus m_AccessStatus = enumWcfAccessStatus.Unknown;

        internal EventArgsNetworkAdapterAccessStatus( Guid _Id, String _Name, enumWcfAccessStatus _AccessStatus  )
            : base( _Id, _Name)
        {
            m_AccessStatus = _AccessStatus;
        }


        public enumWcfAccessStatus AccessStatus
        {
            get { return m_AccessStatus; }
        }


    }

    /// <summary>
    /// Carries only a discovery status and no adapter id, so it describes the discovery run as a
    /// whole.
    /// </summary>
    public class EventArgsNetworkAdapterDiscoverStatus
    {
        private NetworkAdapterDiscoverStatus m_DiscoverStatus = NetworkAdapterDiscoverStatus.Started;


        internal EventArgsNetworkAdapterDiscoverStatus( NetworkAdapterDiscoverStatus _DiscoverStatus )
        {
            m_DiscoverStatus = _DiscoverStatus;
        }

      

        public NetworkAdapterDiscoverStatus DiscoverStatus
        {
            get { return m_DiscoverStatus; }
        }

    }

    /// <summary>
    /// Internal wrapper that passes a received DiscoverResponseMsg on unchanged as an EventArgs
    /// payload.
    /// </summary>
    internal class EventArgsDiscoverResponseMsg : EventArgs
    {
        private DiscoverResponseMsg m_DiscoverResponseMsg;

        internal EventArgsDiscoverResponseMsg(DiscoverResponseMsg _DiscoverResponseMsg)
        {
            m_DiscoverResponseMsg = _DiscoverResponseMsg;
        }
        public DiscoverResponseMsg DiscoverResponseMsg
        {
            get { return m_DiscoverResponseMsg; }
        }
    }

    /// <summary>
    /// Reports the current number of connections for the engine named by EngineId.
    /// </summary>
    public class EventArgsEngineConnectionCountChanged : EventArgs
    {
        private Guid m_EngineId = System.Guid.Empty;
        private int m_ConnectionCount = 0;

        internal EventArgsEngineConnectionCountChanged( Guid _EngineId, int _ConnectionCount )
        {
            m_EngineId = _EngineId;
            m_ConnectionCount = _ConnectionCount;
        }

        public Guid EngineId
        {
            get { return m_EngineId; }
        }
        public int ConnectionCount
        {
            get { return m_ConnectionCount; }
        }
    }
    public class EventArgsConnectionStatusChanged : EventArgs
    {
        /// <summary>
        /// A literal 0 converts to any enum implicitly in C#, so this starts at the enum's zero
        /// value; the constructor always replaces it.
        /// </summary>
        private enumWcfConnectionStatus m_ConnectionStatus = 0;
        internal EventArgsConnectionStatusChanged( enumWcfConnectionStatus _ConnectionStatus )
        {
            m_ConnectionStatus = _ConnectionStatus;
        }

        public enumWcfConnectionStatus ConnectionStatus
        {
            get { return m_ConnectionStatus; }
        }
    }

    /// <summary>
    /// Carries the added adapter object itself rather than an id, so handlers can use it directly.
    /// </summary>
    public class EventArgsNetworkAdapterAdded
    {
        private NetworkAdapter m_NetworkAdapter = null;
        internal EventArgsNetworkAdapterAdded( NetworkAdapter _NetworkAdapter )
        {
            m_NetworkAdapter = _NetworkAdapter;
        }
        public NetworkAdapter NetworkAdapter
        {
            get { return m_NetworkAdapter; }
        }
    }
    /// <summary>
    /// Names a newly found camera together with the engine it belongs to, because camera ids are
    /// given per engine here.
    /// </summary>
    public class EventArgsNewCamera
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;

        internal EventArgsNewCamera(Guid _EngineId, Guid _CameraId)
        {
            m_EngineId = _EngineId;
            m_CameraId = _CameraId;
        }

        public Guid EngineId
        {
            get { return m_EngineId; }
        }
        public Guid CameraId
        {
            get { return m_CameraId; }
        }
    }

    /// <summary>
    /// Mirrors EventArgsNewCamera for removal, with the same pair of engine id and camera id.
    /// </summary>
    public class EventArgsRemoveCamera
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_CameraId = Guid.Empty;
        internal EventArgsRemoveCamera(Guid _EngineId, Guid _CameraId)
        {
            m_EngineId = _EngineId;
            m_CameraId = _CameraId;
        }
        public Guid EngineId
        {
            get { return m_EngineId; }
        }
        public Guid CameraId
        {
            get { return m_CameraId; }
        }

    }

    /// <summary>
    /// Adds two flags to the adapter id and name from the base class; both stay false unless the
    /// caller passes true.
    /// </summary>
    public class EventArgsRemoveNetworkAdapter : EventArgsNetworkAdapter
    {
        private bool m_AllAdapters = false;
        private bool m_SendDiscover = false;
        internal EventArgsRemoveNetworkAdapter( Guid _Id, string _Name, bool _AllAdapters, bool _SendDiscover)
            :base( _Id, _Name)
        {
            m_AllAdapters = _AllAdapters;
            m_SendDiscover = _SendDiscover;
        }


        public bool AllAdapters
        {
            get { return m_AllAdapters; }
        }

        public bool SendDiscover
        {
            get { return m_SendDiscover; }
        }
    }

    /// <summary>
    /// Reports an engine's combined frame rate together with its limit, so a handler can compare
    /// the two, for example 45 against 60.
    /// </summary>
    public class EventArgsCombinedFrameRatesChange : EventArgs
    {
        private int m_CombinedFrameRates = 0;
        private int m_CombinedFrameRatesLimit = 0;
        private Guid m_EngineId = Guid.Empty;

        internal EventArgsCombinedFrameRatesChange(Guid _EngineId, int _CombinedFrameRates, int _CombinedFrameRatesLimit)
        {
            m_EngineId = _EngineId;
            m_CombinedFrameRates = _CombinedFrameRates;
            m_CombinedFrameRatesLimit = _CombinedFrameRatesLimit;
        }

        public Guid EngineId
        {
            get { return m_EngineId; }
        }
        public int CombinedFrameRates
        {
            get { return m_CombinedFrameRates; }
        }
        public int CombinedFrameRatesLimit
        {
            get { return m_CombinedFrameRatesLimit; }
        }
    }

    /// <summary>
    /// Records one user's new permission on one share, identified by share id and user name.
    /// </summary>
    public class EventArgsCloudViewShareUserPermissionChange : EventArgs
    {
        private Guid m_ShareId = Guid.Empty;
        private string m_UserName = String.Empty;
        private _calnoTo.CloudViewShare.UserPermissions m_Permission = _calnoTo.CloudViewShare.UserPermissions.Unknown;
        internal EventArgsCloudViewShareUserPermissionChange(Guid _ShareId, string _UserName, _calnoTo.CloudViewShare.UserPermissions _Permission)
        {
            m_ShareId = _ShareId;
            m_UserName = _UserName;
            m_Permission = _Permission;
        }

        public Guid ShareId
        {
            get { return m_ShareId; }
        }
        public string UserName
        {
            get { return m_UserName; }
        }
        public _calnoTo.CloudViewShare.UserPermissions Permission
        {
            get { return m_Permission; }
        }
    }

    public class EventArgsCloudViewShareUsersAdded : EventArgs
    {
        private Guid m_ShareId = Guid.Empty;
        /// <summary>
        /// Holds the caller's array reference as passed, so later changes to that array show
        /// through the Users property.
        /// </summary>
        private CloudViewShare_User[] m_Users = null;
        internal EventArgsCloudViewShareUsersAdded(Guid _ShareId, CloudViewShare_User[] _Users)
        {
            m_ShareId = _ShareId;
            m_Users = _Users;
        }

        public Guid ShareId
        {
            get { return m_ShareId; }
        }
        public CloudViewShare_User[] Users
        {
            get { return m_Users; }
        }
    }
    /// <summary>
    /// Gathers the settings needed to open one WCF connection; every member is internal, so it
    /// stays inside this assembly.
    /// </summary>
    public class ConnectivityParameters
    {
        private NetworkAdapterType m_NetworkAdapterType;
        private string m_ComputerName = "";
        private System.Net.IPAddress m_IPAddress = System.Net.IPAddress.Parse("0.0.0.0");
        private enumWcfConnectionType m_WcfConnectionType = enumWcfConnectionType.Auto;
        /// <summary>
        /// The ports and the send timeout default to -1; only the parameterless constructor leaves
        /// them at that value.
        /// </summary>
        private int m_HttpPort = -1;
        private int m_NetTcpPort = -1;
        private int m_SendTimeout = -1;
        private Guid m_NetworkAdapterId = Guid.Empty;

        internal ConnectivityParameters()
        {

        }

        /// <summary>
        /// Leaves NetworkAdapterId at Guid.Empty and NetworkAdapterType at the enum's zero value;
        /// use the eight-argument overload when the adapter matters.
        /// </summary>
        internal ConnectivityParameters(
           string _ComputerName,
           IPAddress _IPAddress,
           enumWcfConnectionType _WcfConnectionType,
           int _HttpPort,
           int _NetTcpPort,
           int _SendTimeout)
        {
            m_ComputerName = _ComputerName;
            m_IPAddress = _IPAddress;
            m_WcfConnectionType = _WcfConnectionType;
            m_HttpPort = _HttpPort;
            m_NetTcpPort = _NetTcpPort;
            m_SendTimeout = _SendTimeout;
        }

        internal ConnectivityParameters(
            string _ComputerName,
            IPAddress _IPAddress,
            enumWcfConnectionType _WcfConnectionType,
            int _HttpPort,
            int _NetTcpPort,
            int _SendTimeout,
            Guid _NetworkAdapterId,
            NetworkAdapterType _NetworkAdapterType)
        {
            m_ComputerName = _ComputerName;
            m_IPAddress = _IPAddress;
            m_WcfConnectionType = _WcfConnectionType;
            m_HttpPort = _HttpPort;
            m_NetTcpPort = _NetTcpPort;
            m_SendTimeout = _SendTimeout;
            m_NetworkAdapterId = _NetworkAdapterId;
            m_NetworkAdapterType = _NetworkAdapterType;

        }

        internal string ComputerName
        {
            get { return m_ComputerName; }
        }

        internal IPAddress IPAddress
        {
            get { return m_IPAddress; }
        }

        internal enumWcfConnectionType WcfConnectionType
        {
            get { return m_WcfConnectionType; }
        }
        internal int HttpPort
        {
            get { return m_HttpPort; }
        }
        internal int NetTcpPort
        {
            get { return m_NetTcpPort; }
        }

        internal int SendTimeout
        {
            get { return m_SendTimeout; }
        }
        internal Guid NetworkAdapterId
        {
            get { return m_NetworkAdapterId; }
        }

        internal NetworkAdapterType NetworkAdapterType
        {
            get { return m_NetworkAdapterType; }
        }
    }
    /// <summary>
    /// Internal notice carrying only the id whose clips were initialized.
    /// </summary>
    internal class EventArgsClipsInit
    {
        private Guid m_Id = System.Guid.Empty;

        internal EventArgsClipsInit(Guid _Id)
        {
            m_Id = _Id;
        }

        internal Guid Id
        {
            get { return m_Id; }
        }

    }
    /// <summary>
    /// Internal notice carrying only the id of the engine that finished initializing.
    /// </summary>
    internal class EventArgsEngineInitialized
    {
        Guid m_Id = System.Guid.Empty;
        internal EventArgsEngineInitialized(Guid _Id)
        {
            m_Id = _Id;
        }

        internal Guid Id
        {
            get { return m_Id; }
        }

    }
    #endregion All Event Args

 

}
