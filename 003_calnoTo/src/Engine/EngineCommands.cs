/*
 * Defines the replies an engine sends for its ID, display name, computer name, ports, connection
 * counts and time zones, plus one request asking it to change time zone. Each class derives from
 * ByteArrayBase and stores its enumEngineCommands value in m_ByteArrayId. One constructor takes
 * values to send; the other takes received bytes and decodes them through m_FromByteArray.
 * ToByteArray builds a Variant whose field 0 is that ID, followed by payload fields in a fixed
 * order. m_FromByteArray reads the same indices back after checking field 0 and throws
 * ArgumentException when the ID belongs to another message, so each class's writer and reader must
 * change together.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

// Engine messages are messages that are send to or are replied to by an Engine.
namespace _calnoTo.Engine
{
    /// <summary>
    /// Engine Id Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_IdGet : ByteArrayBase
    {
        /// <summary>
        /// Sent as its string form rather than as a Guid value, so the reader has to parse it back
        /// with new Guid(string).
        /// </summary>
        private Guid m_Id = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_IdGet(Guid _Id)
        {
            m_ByteArrayId = (int)enumEngineCommands.IdGet;
            m_Id = _Id;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_IdGet(byte[] _Data)
        {
            // Must be assigned before m_FromByteArray runs, because decoding compares field 0 of
            // the incoming data against this value; otherwise the comparison would use whatever
            // value m_ByteArrayId held before.
            m_ByteArrayId = (int)enumEngineCommands.IdGet;
            // On an ID mismatch the exception leaves this constructor, so no instance is ever
            // built from another message's bytes.
            m_FromByteArray(_Data);
        }

        /// <summary>
        /// Returns m_ByteArrayId, which both constructors fix to enumEngineCommands.IdGet, so it is
        /// the same value written as field 0.
        /// </summary>
        public int CommandId { get { return m_ByteArrayId; } }
        public Guid Id { get { return m_Id; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Id Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            // Field order here defines the wire layout: field 0 is the command ID and field 1 the
            // Guid in Guid.ToString's default hyphenated form, which new Guid(string) accepts on
            // the way back.
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_Id.ToString());

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            // Only this ID is checked; the later fields are read by position with no further test
            // of their count or type.
            int nMsgId = (int)vMessage.GetField(0);

            if (nMsgId == m_ByteArrayId)
            {
                string strTemp = (string)vMessage.GetField(1);
                // new Guid(string) throws FormatException when the text is not a valid GUID, so a
                // malformed field 1 surfaces as that exception rather than ArgumentException.
                m_Id = new Guid(strTemp);
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine Display Name Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_DisplayNameGet : ByteArrayBase
    {
        private string m_DisplayName;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_DisplayNameGet(string _DisplayName)
        {
            m_ByteArrayId = (int)enumEngineCommands.DisplayNameGet;
            m_DisplayName = _DisplayName;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_DisplayNameGet(byte[] _Data)
        {
            // Same ordering rule as the other byte constructors: the ID must be in place before
            // decoding compares field 0 against it.
            m_ByteArrayId = (int)enumEngineCommands.DisplayNameGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public string DisplayName { get { return m_DisplayName; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Camera Cmnd Reply: Display Name Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // Layout is [command ID, display name]; m_FromByteArray reads index 1 as a string, so
            // both methods must keep this order.
            vMessage.ArrayAddField(m_DisplayName);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // Field 1 is taken by a direct string cast, mirroring the single string ToByteArray
            // writes after the ID.
            if (nMsgId == m_ByteArrayId)
                m_DisplayName = (string)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine Computer Name Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_ComputerNameGet : ByteArrayBase
    {
        private string m_ComputerName;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_ComputerNameGet(string _ComputerName)
        {
            m_ByteArrayId = (int)enumEngineCommands.ComputerNameGet;
            m_ComputerName = _ComputerName;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_ComputerNameGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.ComputerNameGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public string ComputerName { get { return m_ComputerName; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Computer Name Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // Layout is [command ID, computer name]; the reader expects the name at index 1.
            vMessage.ArrayAddField(m_ComputerName);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // On a matching ID only field 1 is read; any extra fields in the data are ignored.
            if (nMsgId == m_ByteArrayId)
                m_ComputerName = (string)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine NetTcp Port Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_NetTcpPortGet : ByteArrayBase
    {
        private int m_NetTcpPort;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_NetTcpPortGet(int _NetTcpPort)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetTcpPortGet;
            m_NetTcpPort = _NetTcpPort;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_NetTcpPortGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.NetTcpPortGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public int NetTcpPort { get { return m_NetTcpPort; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: NetTcp Port Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // The port travels as an int, not a string, and is read back with an int cast; neither
            // side checks the range, so a value outside 0 to 65535 passes through unchanged.
            vMessage.ArrayAddField(m_NetTcpPort);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // Index 1 must hold an int to match what ToByteArray wrote.
            if (nMsgId == m_ByteArrayId)
                m_NetTcpPort = (int)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine HttpPort Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_HttpPortGet : ByteArrayBase
    {
        private int m_HttpPort;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_HttpPortGet(int _HttpPort)
        {
            m_ByteArrayId = (int)enumEngineCommands.HttpPortGet;
            m_HttpPort = _HttpPort;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_HttpPortGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.HttpPortGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public int HttpPort { get { return m_HttpPort; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Http Port Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // Written as an int and read back with an int cast at index 1, like the NetTcp port,
            // with no range check on either side.
            vMessage.ArrayAddField(m_HttpPort);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            if (nMsgId == m_ByteArrayId)
                m_HttpPort = (int)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }

    /// <summary>
    /// Engine Max Connections Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_MaxConnectionsGet : ByteArrayBase
    {
        private int m_MaxConnections;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_MaxConnectionsGet(int _MaxConnections)
        {
            m_ByteArrayId = (int)enumEngineCommands.MaxConnectionsGet;
            m_MaxConnections = _MaxConnections;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_MaxConnectionsGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.MaxConnectionsGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public int MaxConnections { get { return m_MaxConnections; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Engine Cmnd Reply: Max Connections Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // Any int, including zero or a negative number, is carried unchanged; nothing here
            // limits the value.
            vMessage.ArrayAddField(m_MaxConnections);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            if (nMsgId == m_ByteArrayId)
                m_MaxConnections = (int)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine Current Connections Get Reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_CurrentConnectionsGet : ByteArrayBase
    {
        private int m_CurrentConnections;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_CurrentConnectionsGet(int _CurrentConnections)
        {
            m_ByteArrayId = (int)enumEngineCommands.CurrentConnectionsGet;
            m_CurrentConnections = _CurrentConnections;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_CurrentConnectionsGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.CurrentConnectionsGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public int CurrentConnections { get { return m_CurrentConnections; } }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Engine Cmnd Reply: Current Connections Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // Layout is [command ID, current connection count]; the count is not compared with the
            // maximum connections reply.
            vMessage.ArrayAddField(m_CurrentConnections);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // A matching ID lets field 1 overwrite the count; a different ID throws before the
            // field is read.
            if (nMsgId == m_ByteArrayId)
                m_CurrentConnections = (int)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine available time zones reply class.
    /// </summary>
    public class CMND_ENGINE_REPLY_AvailableTimeZonesGet : ByteArrayBase
    {
        /// <summary>
        /// Holds one row per time zone, each row being [StandardName, DisplayName] as added by
        /// AddTimeZoneDescription; the whole Variant travels as a single nested field.
        /// </summary>
        private Variant m_vTimeZones;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_AvailableTimeZonesGet()
        {
            m_ByteArrayId = (int)enumEngineCommands.AvailableTimeZonesGet;
            // Starts empty so Count and AddTimeZoneDescription work before any row is added; an
            // empty list still serializes as field 1.
            m_vTimeZones = new Variant();
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_AvailableTimeZonesGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.AvailableTimeZonesGet;
            // Created before decoding; a successful decode replaces it wholesale with the nested
            // Variant from field 1.
            m_vTimeZones = new Variant();
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        /// <summary>
        /// Row count of the nested Variant, so valid indexes for GetTimeZoneDescription run from 0
        /// to Count - 1.
        /// </summary>
        public int Count { get { return m_vTimeZones.GetNumRows(); } }

        /// <summary>
        /// Appends a row with StandardName at position 0 and DisplayName at position 1;
        /// GetTimeZoneDescription reads them back by those positions, so the two must stay in step.
        /// </summary>
        public void AddTimeZoneDescription(TimeZoneDescription _TimeZoneDescription) { m_vTimeZones.ArrayAddRow(_TimeZoneDescription.StandardName, _TimeZoneDescription.DisplayName); }

        /// <summary>
        /// Builds a new TimeZoneDescription from row _Index; the first GetField argument picks the
        /// position within the row and the second the row. Example: after two
        /// AddTimeZoneDescription calls, index 1 returns the second zone's names.
        /// </summary>
        public TimeZoneDescription GetTimeZoneDescription(int _Index)
        {
            TimeZoneDescription TimeZoneDescription = new TimeZoneDescription();
            if (m_vTimeZones != null)
            {
                TimeZoneDescription.StandardName = (string)m_vTimeZones.GetField(0, _Index);
                TimeZoneDescription.DisplayName = (string)m_vTimeZones.GetField(1, _Index);
            }

            return TimeZoneDescription;
        }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Discovery Cmnd Reply: Available Time Zones Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            // The list is added as one field holding the whole Variant, so the message has exactly
            // two top-level fields however many zones it carries.
            vMessage.ArrayAddField(m_vTimeZones);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // On a matching ID the nested Variant in field 1 replaces the list the constructor
            // made, so rows are not merged with earlier ones.
            if (nMsgId == m_ByteArrayId)
                m_vTimeZones = (Variant)vMessage.GetField(1);
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Engine Get Current Time Zone class.
    /// </summary>
    public class CMND_ENGINE_REPLY_TimeZoneGet : ByteArrayBase
    {
        private string m_StandardName;
        private string m_DisplayName;
        /// <summary>
        /// Carried on the wire as its int value in field 3.
        /// </summary>
        private enumDayLightSavings m_DayLightSavings;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REPLY_TimeZoneGet(string _StandardName, string _DisplayName, enumDayLightSavings _DayLightSavings)
        {
            m_ByteArrayId = (int)enumEngineCommands.TimeZoneGet;
            m_StandardName = _StandardName;
            m_DisplayName = _DisplayName;
            m_DayLightSavings = _DayLightSavings;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REPLY_TimeZoneGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.TimeZoneGet;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        /// <summary>
        /// Returns a new TimeZoneDescription on every call holding the two names; the daylight
        /// saving setting is not part of it and is read through DayLightSavings() instead.
        /// </summary>
        public TimeZoneDescription TimeZoneGet() 
        {
            TimeZoneDescription TimeZone = new TimeZoneDescription();
            TimeZone.StandardName = m_StandardName;
            TimeZone.DisplayName = m_DisplayName;
            return TimeZone; 
        }
        public enumDayLightSavings DayLightSavings() { return m_DayLightSavings; }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Discovery Cmnd Reply: Current Time Zone Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_StandardName);
            vMessage.ArrayAddField(m_DisplayName);
            // Layout is [command ID, StandardName, DisplayName, daylight saving as int]; indices 1
            // to 3 in m_FromByteArray follow this order.
            vMessage.ArrayAddField((int)m_DayLightSavings);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            if (nMsgId == m_ByteArrayId)
            {
                m_StandardName = (string)vMessage.GetField(1);
                m_DisplayName = (string)vMessage.GetField(2);
                // The enum is rebuilt by casting the int field, and C# does not check that the
                // value is a defined member of enumDayLightSavings.
                m_DayLightSavings = (enumDayLightSavings)((int)vMessage.GetField(3));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// Change Time Zone class.
    /// </summary>
    public class CMND_ENGINE_REQ_TimeZoneChange : ByteArrayBase
    {
        /// <summary>
        /// Both constructors overwrite this: the first with the caller's value, the second with
        /// field 1 of the decoded message.
        /// </summary>
        private string m_StandardName = "";
        private enumDayLightSavings m_DayLightSavings;

        /// <summary>
        /// Constructor
        /// </summary>
        public CMND_ENGINE_REQ_TimeZoneChange(string _StandardName, enumDayLightSavings _DayLightSavings)
        {
            // Unlike the time zone reply, this request carries only the standard name and the
            // daylight saving setting, with no display name.
            m_ByteArrayId = (int)enumEngineCommands.TimeZoneChange;
            m_StandardName = _StandardName;
            m_DayLightSavings = _DayLightSavings;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public CMND_ENGINE_REQ_TimeZoneChange(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.TimeZoneChange;
            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public string StandardName { get { return m_StandardName; } }
        public enumDayLightSavings DayLightSavings() { return m_DayLightSavings; }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Discovery Cmnd Request: Time Zone Change";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_StandardName);
            // Layout is [command ID, StandardName, daylight saving as int], three fields in all.
            vMessage.ArrayAddField((int)m_DayLightSavings);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            if (nMsgId == m_ByteArrayId)
            {
                m_StandardName = (string)vMessage.GetField(1);
                // Index 2 here, not 3 as in CMND_ENGINE_REPLY_TimeZoneGet, because this message
                // has no display name field; the enum cast again accepts any int.
                m_DayLightSavings = (enumDayLightSavings)((int)vMessage.GetField(2));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
}
