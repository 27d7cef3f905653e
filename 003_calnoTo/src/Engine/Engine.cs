/*
 * Defines engine command and reply messages that convert between typed values and byte arrays
 * through a Variant field list. Most classes have two constructors. The builder stores the values
 * it is given. The parser sets the message id and then calls m_FromByteArray, which decodes the
 * bytes, checks that field 0 equals that id and reads the rest by position. ToByteArray writes the
 * id first and then the fields in the same order the parser reads them. Guids, booleans, MAC and
 * IP addresses travel as strings, and enums travel as int or UInt32. The network adapter reply
 * instead keeps a row-per-adapter table with no id field.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;
using ManagedVariant;

namespace _calnoTo.Engine
{
    //////////////////////////////////////////////////////////////////////////
    // Commands

    // ------------------
    // -- CmndEngineReqSystemTimeChange
    // ------------------
    public class CMND_ENGINE_REQ_SystemTimeChange : ByteArrayBase
    {
        /// <summary>
        /// Time fields carried by the request; the parser constructor creates an empty one before
        /// decoding so m_FromByteArray has an object to fill.
        /// </summary>
        private SystemTimeDescription m_SystemTimeDescription;

        // Constructor | Builder
        public CMND_ENGINE_REQ_SystemTimeChange(SystemTimeDescription _SystemTimeDescription)
        {
            // Id 8 is written as field 0 by ToByteArray and compared against field 0 when parsing,
            // so builder and parser must use the same value.
            m_ByteArrayId = 8;
            m_SystemTimeDescription = _SystemTimeDescription;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_SystemTimeChange(byte[] _Data)
        {
            // The id must be set before m_FromByteArray runs, because that method rejects input
            // whose field 0 differs from it.
            m_ByteArrayId = 8;
            // Allocated before parsing because m_FromByteArray writes into this object's fields
            // instead of creating one.
            m_SystemTimeDescription = new SystemTimeDescription();
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            // Same value that ToByteArray puts in field 0.
            get { return (int)m_ByteArrayId; }
        }

        // Methods
        public SystemTimeDescription SystemTimeGet()
        {
            // Returns the stored description: the one passed to the builder, or the one filled in
            // by the parser.
            return m_SystemTimeDescription;
        }

        // ToString override
        public override string ToString()
        {
            return "Discovery Cmnd Request: System Time Change";
        }

        /// <summary>
        /// Wire layout, by field index: 0 id (8), 1 year, 2 month, 3 day, 4 hour, 5 minute, 6
        /// second, 7 milliseconds, 8 day of week; m_FromByteArray reads these exact indices, so
        /// both must change together.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_SystemTimeDescription.wYear);
            v.ArrayAddField(m_SystemTimeDescription.wMonth);
            v.ArrayAddField(m_SystemTimeDescription.wDay);
            v.ArrayAddField(m_SystemTimeDescription.wHour);
            v.ArrayAddField(m_SystemTimeDescription.wMinute);
            v.ArrayAddField(m_SystemTimeDescription.wSecond);
            v.ArrayAddField(m_SystemTimeDescription.wMilliseconds);
            v.ArrayAddField(m_SystemTimeDescription.wDayOfWeek);

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Decodes the bytes into a Variant and reads field 0 as an int; only when it equals 8 are
        /// fields 1 to 8 cast to UInt16 and copied into the description, e.g. field 1 becomes
        /// wYear.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_SystemTimeDescription.wYear = (UInt16)v.GetField(1);
                m_SystemTimeDescription.wMonth = (UInt16)v.GetField(2);
                m_SystemTimeDescription.wDay = (UInt16)v.GetField(3);
                m_SystemTimeDescription.wHour = (UInt16)v.GetField(4);
                m_SystemTimeDescription.wMinute = (UInt16)v.GetField(5);
                m_SystemTimeDescription.wSecond = (UInt16)v.GetField(6);
                m_SystemTimeDescription.wMilliseconds = (UInt16)v.GetField(7);
                m_SystemTimeDescription.wDayOfWeek = (UInt16)v.GetField(8);
            }
            else
            {
                // Input whose field 0 holds another id, such as 10 from a version reply, is
                // rejected here instead of being misread as time fields.
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReplyVersionGet
    // ------------------
    public class CMND_ENGINE_REPLY_VersionGet : ByteArrayBase
    {
        /// <summary>
        /// Version parts carried in the reply; they are set either by the builder arguments or from
        /// fields 1 to 4 of a parsed array.
        /// </summary>
        private int m_Major;
        private int m_Minor;
        private int m_Revision;
        private int m_Build;

        // Constructor | Builder
        public CMND_ENGINE_REPLY_VersionGet(int _Major, int _Minor, int _Revision, int _Build)
        {
            // Id 10 identifies this reply on the wire and is checked when parsing.
            m_ByteArrayId = 10;
            m_Major = _Major;
            m_Minor = _Minor;
            m_Revision = _Revision;
            m_Build = _Build;
        }

        // Constructor | Parser
        public CMND_ENGINE_REPLY_VersionGet(byte[] _Data)
        {
            // Set before parsing so the id check in m_FromByteArray compares against 10.
            m_ByteArrayId = 10;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public int Major
        {
            get { return (int)m_Major; }
        }

        public int Minor
        {
            get { return (int)m_Minor; }
        }

        /// <summary>
        /// Returns the revision stored in m_Revision.
        /// </summary>
        public int Revsion
        {
            get { return (int)m_Revision; }
        }

        public int Build
        {
            get { return (int)m_Build; }
        }


        // ToString override
        public override string ToString()
        {
            return "Discovery Cmnd Reply: Version Get";
        }

        public override byte[] ToByteArray()
        {
            Variant v = new Variant();
         
            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Major);
            v.ArrayAddField(m_Minor);
            v.ArrayAddField(m_Revision);
            v.ArrayAddField(m_Build);

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Reads field 0 and, when it is 10, takes fields 1 to 4 as major, minor, revision and
        /// build in that order; any other id throws ArgumentException.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Major = (int)v.GetField(1);
                m_Minor = (int)v.GetField(2);
                m_Revision = (int)v.GetField(3);
                m_Build = (int)v.GetField(4);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReplyFpgaPropertiesGet
    // ------------------
    public class CMND_ENGINE_REPLY_FpgaPropertiesGet : ByteArrayBase
    {
        private int m_Major;
        private int m_Minor;
        private int m_Revision;
        /// <summary>
        /// Stored as the enum but sent on the wire as its int value.
        /// </summary>
        private enumEngineTypes m_EngineType;

        // Constructor | Builder
        public CMND_ENGINE_REPLY_FpgaPropertiesGet(int _Major, int _Minor, enumEngineTypes _EngineType)
        {
            // Id 11 is written as field 0 and checked on parse.
            m_ByteArrayId = 11;
            m_Major = _Major;
            m_Minor = _Minor;
            m_EngineType = _EngineType;
        }

        // Constructor | Parser
        public CMND_ENGINE_REPLY_FpgaPropertiesGet(byte[] _Data)
        {
            // The id has to be in place before m_FromByteArray compares field 0 against it.
            m_ByteArrayId = 11;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public int Major
        {
            get { return (int)m_Major; }
        }

        public int Minor
        {
            get { return (int)m_Minor; }
        }

        public enumEngineTypes EngineType
        {
            // Returns the engine type as decoded or as passed to the builder.
            get { return (enumEngineTypes)m_EngineType; }
        }


        // ToString override
        public override string ToString()
        {
            return "Discovery Cmnd Reply: Version Get";
        }

        /// <summary>
        /// Layout: 0 id (11), 1 major, 2 minor, 3 engine type as int; the parser reads the same
        /// four indices.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Major);
            v.ArrayAddField(m_Minor);
            v.ArrayAddField((int)m_EngineType);

            // Return Array
            return v.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            // Only an array whose field 0 is 11 is accepted; other ids throw ArgumentException.
            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Major = (int)v.GetField(1);
                m_Minor = (int)v.GetField(2);
                // Field 3 is read as an int and cast to the enum; C# enum casts do not validate,
                // so an int that matches no defined member is stored unchanged.
                m_EngineType = (enumEngineTypes)(int)v.GetField(3);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReplyNetworkAdaptersGet
    // ------------------
    public class CMND_ENGINE_REPLY_NetworkAdaptersGet : ByteArrayBase
    {
        /// <summary>
        /// Table with one row per adapter and 14 columns in the order written by
        /// AddNetworkAdapterInfo; it is the whole message, since ToByteArray and m_FromByteArray
        /// serialize it directly.
        /// </summary>
        private Variant m_vNetworkAdapterInfo;

        // Constructor | Builder
        public CMND_ENGINE_REPLY_NetworkAdaptersGet()
        {
            // The builder starts with an empty table, so Count is 0 until AddNetworkAdapterInfo
            // appends rows.
            m_vNetworkAdapterInfo = new Variant();
        }

        // Constructor | Parser
        public CMND_ENGINE_REPLY_NetworkAdaptersGet(byte[] _Data)
        {
            // The table must exist before m_FromByteArray loads the bytes into it.
            m_vNetworkAdapterInfo = new Variant();
            m_FromByteArray(_Data);
        }

        // Properties
        public int Count
        {
            get
            {
                // Number of adapter rows; valid indices for GetNetworkAdapterInfo run from 0 to
                // Count minus 1.
                return m_vNetworkAdapterInfo.GetNumRows();
            }
        }

        // Methods
        public void AddNetworkAdapterInfo(NetworkAdapterInfo _NetworkAdapterInfo)
        {
            // Appends one row. Columns: 0 type as int, 1 Id Guid text, 2 name, 3 description, 4 IP
            // address text, 5 MAC text, 6 operational status as int, 7 DhcpEnable text, 8 subnet
            // mask text, 9 gateways, 10 DNS servers, 11 DnsDhcpEnable text, 12 WinServers, 13
            // WinDhcpEnable text; GetNetworkAdapterInfo reads these same column numbers.
            m_vNetworkAdapterInfo.ArrayAddRow(

                (int)_NetworkAdapterInfo.Type,
                _NetworkAdapterInfo.Id.ToString(),
                _NetworkAdapterInfo.Name,
                _NetworkAdapterInfo.Description,
                _NetworkAdapterInfo.IPAddress.ToString(),
                _NetworkAdapterInfo.MacAddress.ToString(),
                (int)_NetworkAdapterInfo.OperationalStatus,
                _NetworkAdapterInfo.DhcpEnable.ToString(),
                _NetworkAdapterInfo.SubnetMask.ToString(),
                _NetworkAdapterInfo.Gateways,
                _NetworkAdapterInfo.DnsServers,
                _NetworkAdapterInfo.DnsDhcpEnable.ToString(),
                _NetworkAdapterInfo.WinServers,
                _NetworkAdapterInfo.WinDhcpEnable.ToString());
        }

        /// <summary>
        /// Rebuilds a NetworkAdapterInfo from row _Index, reading GetField(column, row) and parsing
        /// the string columns back to their types; a text value the parsers do not accept raises
        /// their exception.
        /// </summary>
        public NetworkAdapterInfo GetNetworkAdapterInfo(int _Index)
        {
            NetworkAdapterInfo networkAdapterInfo = new NetworkAdapterInfo();
            networkAdapterInfo.Type = ((NetworkAdapterType)(int)m_vNetworkAdapterInfo.GetField(0, _Index));
            // Guid text produced by Guid.ToString in AddNetworkAdapterInfo is parsed back by the
            // Guid string constructor.
            networkAdapterInfo.Id = new Guid((string)m_vNetworkAdapterInfo.GetField(1, _Index));
            networkAdapterInfo.Name = (string)m_vNetworkAdapterInfo.GetField(2, _Index);
            networkAdapterInfo.Description = (string)m_vNetworkAdapterInfo.GetField(3, _Index);
            networkAdapterInfo.IPAddress = System.Net.IPAddress.Parse((string)m_vNetworkAdapterInfo.GetField(4, _Index));
            // PhysicalAddress.ToString writes bare hex with no separators, e.g. 00-11-22-33-44-55
            // travels as "001122334455", which PhysicalAddress.Parse accepts.
            networkAdapterInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((string)m_vNetworkAdapterInfo.GetField(5, _Index));
            networkAdapterInfo.OperationalStatus = (System.Net.NetworkInformation.OperationalStatus)(int)m_vNetworkAdapterInfo.GetField(6, _Index);
            // bool.ToString sends "True" or "False", and Convert.ToBoolean accepts either,
            // whatever the case.
            networkAdapterInfo.DhcpEnable = System.Convert.ToBoolean((string)m_vNetworkAdapterInfo.GetField(7, _Index));
            networkAdapterInfo.SubnetMask = System.Net.IPAddress.Parse((string)m_vNetworkAdapterInfo.GetField(8, _Index));
            networkAdapterInfo.Gateways = (string)m_vNetworkAdapterInfo.GetField(9, _Index);
            networkAdapterInfo.DnsServers = (string)m_vNetworkAdapterInfo.GetField(10, _Index);
            networkAdapterInfo.DnsDhcpEnable = System.Convert.ToBoolean((string)m_vNetworkAdapterInfo.GetField(11, _Index));
            networkAdapterInfo.WinServers = (string)m_vNetworkAdapterInfo.GetField(12, _Index);
            networkAdapterInfo.WinDhcpEnable = System.Convert.ToBoolean((string)m_vNetworkAdapterInfo.GetField(13, _Index));
            return networkAdapterInfo;
        }

        // ToString override
        public override string ToString()
        {
            return "Engine Cmnd Reply: Network Adapter Get";
        }

        public override byte[] ToByteArray()
        {
            // Serializes the whole table; no id field is added in front of it.
            return m_vNetworkAdapterInfo.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            // Loads the table from the bytes without checking an id; rows are read later through
            // GetNetworkAdapterInfo.
            m_vNetworkAdapterInfo.FromByteArray(_Data);
        }
    }

    // ------------------
    // -- CmndEngineReplyWirelessAccessPointConnectedGet
    // ------------------
    public class CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet : ByteArrayBase
    {
        /// <summary>
        /// Access point details; the parser creates a new object only after the id check passes.
        /// </summary>
        private WirelessAccessPointInfo m_WirelessAccessPointInfo;

        // Constructor | Builder
        public CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet(WirelessAccessPointInfo _WirelessAccessPointInfo)
        {
            // Id 13 is written as field 0 and checked on parse.
            m_ByteArrayId = 13;
            m_WirelessAccessPointInfo = _WirelessAccessPointInfo;
        }

        // Constructor | Parser
        public CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet(byte[] _Data)
        {
            // Set before parsing so m_FromByteArray compares field 0 against 13.
            m_ByteArrayId = 13;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public WirelessAccessPointInfo WirelessAccessPointInfo
        {
            // Returns the stored access point details.
            get { return (WirelessAccessPointInfo)m_WirelessAccessPointInfo; }
        }

        // ToString override
        public override string ToString()
        {
            return "Engine Cmnd Reply: Network Adapter Get";
        }

        /// <summary>
        /// Layout: 0 id (13), 1 SSID, 2 channel, 3 signal quality, 4 MAC text, 5 IsConnected text,
        /// 6 profile name, 7 authentication, 8 connection type, 9 encryption (these three as
        /// UInt32), 10 HasProfile, 11 IsHidden, 12 RSSI, 13 SecurityEnabled, 14 ChannelChangeAllow
        /// (booleans as text).
        /// </summary>
        public byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_WirelessAccessPointInfo.SSID);
            v.ArrayAddField(m_WirelessAccessPointInfo.Channel);
            v.ArrayAddField(m_WirelessAccessPointInfo.SignalQuality);
            // Sent as bare hex text and turned back into a PhysicalAddress by Parse at field 4.
            v.ArrayAddField(m_WirelessAccessPointInfo.MacAddress.ToString());
            v.ArrayAddField(m_WirelessAccessPointInfo.IsConnected.ToString());
            v.ArrayAddField(m_WirelessAccessPointInfo.ProfileName);
            v.ArrayAddField((UInt32)m_WirelessAccessPointInfo.Authentication);
            v.ArrayAddField((UInt32)m_WirelessAccessPointInfo.ConnectionType);
            v.ArrayAddField((UInt32)m_WirelessAccessPointInfo.Encryption);
            v.ArrayAddField(m_WirelessAccessPointInfo.HasProfile.ToString());
            v.ArrayAddField(m_WirelessAccessPointInfo.IsHidden.ToString());
            v.ArrayAddField(m_WirelessAccessPointInfo.RSSI);
            v.ArrayAddField(m_WirelessAccessPointInfo.SecurityEnabled.ToString());
            v.ArrayAddField(m_WirelessAccessPointInfo.ChannelChangeAllow.ToString());

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Decodes the bytes and checks field 0 for id 13, then reads fields 1 to 14 in the order
        /// ToByteArray wrote them; a mismatched id throws ArgumentException and
        /// m_WirelessAccessPointInfo is left unset.
        /// </summary>
        protected void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                m_WirelessAccessPointInfo = new WirelessAccessPointInfo();

                // Extract fields
                m_WirelessAccessPointInfo.SSID = (string)v.GetField(1);
                m_WirelessAccessPointInfo.Channel = (UInt32)v.GetField(2);
                m_WirelessAccessPointInfo.SignalQuality = (UInt32)v.GetField(3);
                m_WirelessAccessPointInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((string)v.GetField(4));
                m_WirelessAccessPointInfo.IsConnected = System.Convert.ToBoolean((string)v.GetField(5));
                m_WirelessAccessPointInfo.ProfileName = (string)v.GetField(6);
                // Enum fields arrive as UInt32 and are cast straight to the enum, in the same way
                // they were cast out in ToByteArray.
                m_WirelessAccessPointInfo.Authentication = (WirelessAuthentication)(UInt32)v.GetField(7);
                m_WirelessAccessPointInfo.ConnectionType = (WirelessConnectionType)(UInt32)v.GetField(8);
                m_WirelessAccessPointInfo.Encryption = (WirelessEncryption)(UInt32)v.GetField(9);
                m_WirelessAccessPointInfo.HasProfile = System.Convert.ToBoolean((string)v.GetField(10));
                m_WirelessAccessPointInfo.IsHidden = System.Convert.ToBoolean((string)v.GetField(11));
                // RSSI is the one signed numeric field here and is read as int.
                m_WirelessAccessPointInfo.RSSI = (int)v.GetField(12);
                m_WirelessAccessPointInfo.SecurityEnabled = System.Convert.ToBoolean((string)v.GetField(13));
                m_WirelessAccessPointInfo.ChannelChangeAllow = System.Convert.ToBoolean((string)v.GetField(14));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReplyCombinedFrameRatesGet
    // ------------------
    public class CMND_ENGINE_REPLY_CombinedFrameRatesGet : ByteArrayBase
    {
        /// <summary>
        /// Frame rate value and its limit, sent as fields 1 and 2.
        /// </summary>
        private int m_CombinedFrameRates;
        private int m_CombinedFrameRatesLimit;

        // Constructor | Builder
        public CMND_ENGINE_REPLY_CombinedFrameRatesGet(int _CombinedFrameRates, int _CombinedFrameRatesLimit)
        {
            // Id 36 identifies this reply on the wire.
            m_ByteArrayId = 36;
            m_CombinedFrameRates = _CombinedFrameRates;
            m_CombinedFrameRatesLimit = _CombinedFrameRatesLimit;
        }

        // Constructor | Parser
        public CMND_ENGINE_REPLY_CombinedFrameRatesGet(byte[] _Data)
        {
            // Set before parsing because m_FromByteArray checks field 0 against it.
            m_ByteArrayId = 36;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public int CombinedFrameRates
        {
            get { return (int)m_CombinedFrameRates; }
        }

        public int CombinedFrameRatesLimit
        {
            get { return (int)m_CombinedFrameRatesLimit; }
        }


        // ToString override
        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Combined Frame Rates Get";
        }

        /// <summary>
        /// Layout: 0 id (36), 1 combined frame rates, 2 limit; e.g. values 45 and 60 become the
        /// fields 36, 45, 60.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_CombinedFrameRates);
            v.ArrayAddField(m_CombinedFrameRatesLimit);

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Accepts only field 0 equal to 36, then reads the rate and the limit from fields 1 and 2.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_CombinedFrameRates = (int)v.GetField(1);
                m_CombinedFrameRatesLimit = (int)v.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessScan
    // ------------------
    public class CMND_ENGINE_REQ_WirelessScan : ByteArrayBase
    {
        /// <summary>
        /// Starts as Guid.Empty; the builder or the parser replaces it.
        /// </summary>
        private Guid m_Id = Guid.Empty;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessScan(Guid _Id)
        {
            // Id 14 is written as field 0 and checked on parse.
            m_ByteArrayId = 14;
            m_Id = _Id;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessScan(byte[] _Data)
        {
            m_ByteArrayId = 14;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
            // Can be changed after construction; ToByteArray sends whatever value is set at call
            // time.
            set { m_Id = (Guid)value; }
        }

        // ToString override
        public override string ToString()
        {
            return "Engine Cmnd Request: Network Adapter Settings Change";
        }

        /// <summary>
        /// Layout: 0 id (14), 1 Guid text; Guid.ToString gives the default 36-character hyphenated
        /// form that the parser's Guid constructor reads back.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Checks for id 14, then parses field 1 into m_Id; a mismatched id throws
        /// ArgumentException.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                string guidText = (string)v.GetField(1);
                // new Guid throws FormatException when the text is not a valid Guid.
                m_Id = new Guid(guidText);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessConnectTemporaryProfile
    // ------------------
    public class CMND_ENGINE_REQ_WirelessConnectTemporaryProfile : ByteArrayBase
    {
        /// <summary>
        /// Target Guid, temporary profile details, and two flags that travel as "True" or "False"
        /// text.
        /// </summary>
        private Guid m_Id = Guid.Empty;
        private TemporaryWirelessProfileInfo m_TemporaryWirelessProfileInfo;
        private bool m_ConnectAutomatically;
        private bool m_Asynchronous;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessConnectTemporaryProfile(Guid _Id,
                                                               TemporaryWirelessProfileInfo _TemporaryWirelessProfileInfo,
                                                               bool _ConnectAutomatically, 
                                                               bool _Asynchronous)
        {
            // Id 17 identifies this request and is checked on parse.
            m_ByteArrayId = 17;
            m_Id = _Id;
            m_TemporaryWirelessProfileInfo = _TemporaryWirelessProfileInfo;
            m_ConnectAutomatically = _ConnectAutomatically;
            m_Asynchronous = _Asynchronous;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessConnectTemporaryProfile(byte[] _Data)
        {
            // Set before m_FromByteArray so its id check compares against 17.
            m_ByteArrayId = 17;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public TemporaryWirelessProfileInfo TemporaryWirelessProfileInfo
        {
            get { return m_TemporaryWirelessProfileInfo; }
        }

        public bool ConnectAutomatically
        {
            get { return m_ConnectAutomatically; }
        }

        public bool Asynchronous
        {
            get { return m_Asynchronous; }
        }

        /// <summary>
        /// Layout: 0 id (17), 1 Guid text, 2 profile name, 3 SSID, 4 connection type, 5 connection
        /// mode, 6 authentication, 7 encryption (enums as UInt32), 8 security key, 9 NonBroadcast,
        /// 10 ConnectAutomatically, 11 Asynchronous (booleans as text).
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.ProfileName);
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.SSID);
            v.ArrayAddField((UInt32)m_TemporaryWirelessProfileInfo.ConnectionType);
            v.ArrayAddField((UInt32)m_TemporaryWirelessProfileInfo.ConnectionMode);
            v.ArrayAddField((UInt32)m_TemporaryWirelessProfileInfo.Authentication);
            v.ArrayAddField((UInt32)m_TemporaryWirelessProfileInfo.Encryption);
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.SecurityKey);
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.NonBroadcast.ToString());
            v.ArrayAddField(m_ConnectAutomatically.ToString());
            v.ArrayAddField(m_Asynchronous.ToString());

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// After the id check passes, creates a new TemporaryWirelessProfileInfo and fills it from
        /// fields 2 to 9; the flags come from fields 10 and 11.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Id = new Guid((string)v.GetField(1));
                m_TemporaryWirelessProfileInfo = new TemporaryWirelessProfileInfo();
                m_TemporaryWirelessProfileInfo.ProfileName = (string)v.GetField(2);
                m_TemporaryWirelessProfileInfo.SSID = (string)v.GetField(3);
                m_TemporaryWirelessProfileInfo.ConnectionType = (WirelessConnectionType)(UInt32)v.GetField(4);
                m_TemporaryWirelessProfileInfo.ConnectionMode = (WirelessConnectionMode)(UInt32)v.GetField(5);
                m_TemporaryWirelessProfileInfo.Authentication = (WirelessAuthentication)(UInt32)v.GetField(6);
                m_TemporaryWirelessProfileInfo.Encryption = (WirelessEncryption)(UInt32)v.GetField(7);
                m_TemporaryWirelessProfileInfo.SecurityKey = (string)v.GetField(8);
                // Boolean text written by bool.ToString ("True" or "False") is turned back into a
                // bool by Convert.ToBoolean.
                m_TemporaryWirelessProfileInfo.NonBroadcast = System.Convert.ToBoolean((string)v.GetField(9));
                m_ConnectAutomatically = System.Convert.ToBoolean((string)v.GetField(10));
                m_Asynchronous = System.Convert.ToBoolean((string)v.GetField(11));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessConnectProfile
    // ------------------
    public class CMND_ENGINE_REQ_WirelessConnectProfile : ByteArrayBase
    {
        private Guid m_Id = Guid.Empty;
        private string m_ProfileName = string.Empty;
        /// <summary>
        /// Default ESS is replaced by both constructors, by the builder argument or by field 3.
        /// </summary>
        private WirelessConnectionType m_ConnectionType = WirelessConnectionType.ESS;
        private bool m_Asynchronous;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessConnectProfile(Guid _Id, string _ProfileName, WirelessConnectionType _ConnectionType, bool _Asynchronous)
        {
            // Id 18 is written as field 0 and checked on parse.
            m_ByteArrayId = 18;
            m_Id = _Id;
            m_ProfileName = _ProfileName;
            m_ConnectionType = _ConnectionType;
            m_Asynchronous = _Asynchronous;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessConnectProfile(byte[] _Data)
        {
            // The id must be set before parsing because m_FromByteArray rejects other ids.
            m_ByteArrayId = 18;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public string ProfileName
        {
            get { return m_ProfileName; }
        }

        public WirelessConnectionType ConnectionType
        {
            get { return m_ConnectionType; }
        }

        public bool Asynchronous
        {
            get { return m_Asynchronous; }
        }

        /// <summary>
        /// Layout: 0 id (18), 1 Guid text, 2 profile name, 3 connection type as UInt32, 4
        /// Asynchronous text.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_ProfileName);
            v.ArrayAddField((UInt32)m_ConnectionType);
            v.ArrayAddField(m_Asynchronous.ToString());

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Accepts only id 18, then reads fields 1 to 4 in the order ToByteArray wrote them.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Id = new Guid((string)v.GetField(1));
                m_ProfileName = (string)v.GetField(2);
                // Reads the UInt32 written by ToByteArray and casts it back to the enum.
                m_ConnectionType = (WirelessConnectionType)(UInt32)v.GetField(3);
                m_Asynchronous = System.Convert.ToBoolean((string)v.GetField(4));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessDisconnect
    // ------------------
    public class CMND_ENGINE_REQ_WirelessDisconnect : ByteArrayBase
    {
        /// <summary>
        /// Target Guid and a flag sent as boolean text.
        /// </summary>
        private Guid m_Id = Guid.Empty;
        private bool m_Asynchronous;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessDisconnect(Guid _Id, bool _Asynchronous)
        {
            // Id 19 identifies this request on the wire.
            m_ByteArrayId = 19;
            m_Id = _Id;
            m_Asynchronous = _Asynchronous;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessDisconnect(byte[] _Data)
        {
            // Set before parsing so the id check compares against 19.
            m_ByteArrayId = 19;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public bool Asynchronous
        {
            get { return m_Asynchronous; }
        }

        /// <summary>
        /// Layout: 0 id (19), 1 Guid text, 2 Asynchronous text.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_Asynchronous.ToString());

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Accepts only id 19, then parses the Guid from field 1 and the flag from field 2.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Id = new Guid((string)v.GetField(1));
                m_Asynchronous = System.Convert.ToBoolean((string)v.GetField(2));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessProfileDelete
    // ------------------
    public class CMND_ENGINE_REQ_WirelessProfileDelete : ByteArrayBase
    {
        /// <summary>
        /// Target Guid and the name of the profile to delete.
        /// </summary>
        private Guid m_Id = Guid.Empty;
        private string m_ProfileName = String.Empty;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessProfileDelete(Guid _Id, string _ProfileName)
        {
            // Id 21 is written as field 0 and checked on parse.
            m_ByteArrayId = 21;
            m_Id = _Id;
            m_ProfileName = _ProfileName;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessProfileDelete(byte[] _Data)
        {
            // The id must be in place before m_FromByteArray compares field 0 with it.
            m_ByteArrayId = 21;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public string ProfileName
        {
            get { return m_ProfileName; }
        }

        /// <summary>
        /// Layout: 0 id (21), 1 Guid text, 2 profile name.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_ProfileName);

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Accepts only id 21, then reads the Guid from field 1 and the name from field 2.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Id = new Guid((string)v.GetField(1));
                m_ProfileName = (string)v.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    // ------------------
    // -- CmndEngineReqWirelessProfilePosition
    // ------------------
    public class CMND_ENGINE_REQ_WirelessProfilePosition : ByteArrayBase
    {
        private Guid m_Id = Guid.Empty;
        private string m_ProfileName = string.Empty;
        /// <summary>
        /// Unsigned 64-bit position, sent in its native type rather than as text.
        /// </summary>
        private ulong m_Position;

        // Constructor | Builder
        public CMND_ENGINE_REQ_WirelessProfilePosition(Guid _Id, string _ProfileName, ulong _Position)
        {
            // Id 22 identifies this request and is checked on parse.
            m_ByteArrayId = 22;
            m_Id = _Id;
            m_ProfileName = _ProfileName;
            m_Position = _Position;
        }

        // Constructor | Parser
        public CMND_ENGINE_REQ_WirelessProfilePosition(byte[] _Data)
        {
            // Set before parsing so m_FromByteArray compares field 0 against 22.
            m_ByteArrayId = 22;
            m_FromByteArray(_Data);
        }

        // Properties
        public int CommandId
        {
            get { return (int)m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public string ProfileName
        {
            get { return m_ProfileName; }
        }

        public ulong Position
        {
            get { return m_Position; }
        }

        /// <summary>
        /// Layout: 0 id (22), 1 Guid text, 2 profile name, 3 position as ulong; e.g. position 2 for
        /// a named profile becomes the fields 22, Guid text, name, 2.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            // ID and Session ID
            v.ArrayAddField(m_ByteArrayId);

            // Message
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_ProfileName);
            v.ArrayAddField(m_Position);

            // Return Array
            return v.ToByteArray();
        }

        /// <summary>
        /// Accepts only id 22, then reads the Guid, the profile name and the ulong position from
        /// fields 1 to 3.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int id = (int)v.GetField(0);
            if (id == this.m_ByteArrayId)
            {
                // Extract fields
                m_Id = new Guid((string)v.GetField(1));
                m_ProfileName = (string)v.GetField(2);
                // Read back with the same ulong type that ToByteArray added at field 3.
                m_Position = (ulong)v.GetField(3);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
