/*
 * Defines event messages that a server builds from values and turns into a byte array, and that a
 * client rebuilds from that array. Each class writes its fields in a fixed order into a Variant
 * field list with ToByteArray, and m_FromByteArray reads them back by the same positions. Field 0
 * carries the class's m_ByteArrayId, and decoding only proceeds when it matches the id the client
 * constructor set. The writer and reader of a class must therefore change together, including the
 * exact numeric type each enum is stored as. Most classes catch and trace decoding errors, but
 * NE_EngineCombinedFrameRatesChange lets them propagate.
 */
using System;
using System.Diagnostics;

using _calnoTo;
using _calnoTo.ByteArrayBaseClass;

using _calnoTo.NetworkAdapters;

using ManagedVariant;

namespace _calnoTo
{
    namespace NotifierEvents {

        #region NE_NetworkAdapterIPSettingsChanged
        /// <summary>
        /// Carries a full set of IP settings for one adapter of one engine, flattened into 13
        /// Variant fields: the id, two Guids, then eleven settings values.
        /// </summary>
        public class NE_NetworkAdapterIPSettingsChanged : ByteArrayBase {

            /// <summary>
            /// Set by the server constructor, or rebuilt as a new object during decoding; it stays
            /// null if decoding fails before index 3 is reached.
            /// </summary>
            private NetworkAdapterSettings m_NetworkAdapterSettings = null;
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_NetworkAdapterIPSettingsChanged(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                NetworkAdapterSettings _NetworkAdapterSettings)
            {
                // 125 is written as field 0 and compared on decode, so bytes produced by another
                // event class, with a different id, are rejected here.
                m_ByteArrayId = 125;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_NetworkAdapterSettings = _NetworkAdapterSettings;
            }
            //  Client Side
            public NE_NetworkAdapterIPSettingsChanged(Byte[] _Data)
            {
                // The id must be assigned before m_FromByteArray runs, because the decoder
                // compares field 0 against it.
                m_ByteArrayId = 125;
                m_FromByteArray(_Data);
            }

            /// <summary>
            /// Exposes the wire id so a receiver can tell which event class to build from a buffer.
            /// </summary>
            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public NetworkAdapterSettings NetworkAdapterSettings { get { return m_NetworkAdapterSettings; } }

            /// <summary>
            /// Requires m_NetworkAdapterSettings to be non-null, since every settings field is
            /// dereferenced here; the write order below defines the indices m_FromByteArray reads,
            /// 0 through 12.
            /// </summary>
            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                //  convert enum to int by casting enum to uint
                //  convert int to enum by casting int to uint
                //  don't try to cast directly to an enum defined as uint, the types are different

                v.ArrayAddField(m_ByteArrayId);
                // Guids travel as text; Guid.ToString gives the hyphenated form that new
                // Guid(string) in the decoder accepts.
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                v.ArrayAddField(m_NetworkAdapterSettings.Id.ToString());
                v.ArrayAddField(m_NetworkAdapterSettings.IPAddress.ToString());
                v.ArrayAddField(m_NetworkAdapterSettings.SubnetMask.ToString());
                // Gateways is stored as-is and read back with a string cast, so it must hold a
                // string.
                v.ArrayAddField(m_NetworkAdapterSettings.Gateways);
                // bool.ToString yields "True" or "False", which Convert.ToBoolean(string) parses
                // back case-insensitively at index 7.
                v.ArrayAddField(m_NetworkAdapterSettings.DhcpEnable.ToString());
                // Stored as uint, so the decoder at index 8 must unbox it as uint before
                // converting to int and then to the enum.
                v.ArrayAddField((uint)m_NetworkAdapterSettings.OperationalStatus);
                v.ArrayAddField(m_NetworkAdapterSettings.DnsServers);
                v.ArrayAddField(m_NetworkAdapterSettings.DnsDhcpEnable.ToString());
                v.ArrayAddField(m_NetworkAdapterSettings.WinServers);
                v.ArrayAddField(m_NetworkAdapterSettings.WinDhcpEnable.ToString());
                return v.ToByteArray();
            }

            /// <summary>
            /// Reads by position only, so a buffer with fields missing or of other types throws
            /// inside the try. Because fields are assigned in order, a failure part way leaves
            /// earlier fields set and later ones at their defaults. For example, an unparsable
            /// address at index 4 still leaves both Guids and Settings.Id filled.
            /// </summary>
            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    // Only a buffer whose field 0 equals 125 is decoded; anything else goes to the
                    // else branch.
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));

                        // A new settings object is built here rather than reused, so a partially
                        // decoded result never shares state with the server-side instance.
                        m_NetworkAdapterSettings = new NetworkAdapterSettings();
                        m_NetworkAdapterSettings.Id = new Guid((String)v.GetField(3));
                        m_NetworkAdapterSettings.IPAddress = System.Net.IPAddress.Parse((String)v.GetField(4));
                        m_NetworkAdapterSettings.SubnetMask = System.Net.IPAddress.Parse((String)v.GetField(5));
                        m_NetworkAdapterSettings.Gateways = (String)(v.GetField(6));
                        m_NetworkAdapterSettings.DhcpEnable = Convert.ToBoolean((String)v.GetField(7));

                        // The value was written as uint, so it is taken out as uint first, then
                        // narrowed to int and cast to OperationalStatus.
                        m_NetworkAdapterSettings.OperationalStatus = (System.Net.NetworkInformation.OperationalStatus)(int)(uint)v.GetField(8);
                        m_NetworkAdapterSettings.DnsServers = (String)(v.GetField(9));
                        m_NetworkAdapterSettings.DnsDhcpEnable = Convert.ToBoolean((String)v.GetField(10));
                        m_NetworkAdapterSettings.WinServers = (String)(v.GetField(11));
                        m_NetworkAdapterSettings.WinDhcpEnable = Convert.ToBoolean((String)v.GetField(12));
                    } else {
                        // This exception is caught by the handler just below, so the caller of the
                        // client constructor gets an object with empty ids instead of an
                        // exception.
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    // The failure is only written to the trace listeners; nothing signals it to
                    // the caller.
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_NetworkAdapterIPSettingsChanged
        #endregion
        #region NE_WirelessProfiles
        /// <summary>
        /// Carries a variable number of wireless profiles for one adapter by nesting a Variant
        /// table, one row per profile, as the fourth field. The server adds rows with
        /// AddWirelessProfileInfo before calling ToByteArray, and the client reads them with Count
        /// and GetWirelessProfileInfo.
        /// </summary>
        public class NE_WirelessProfiles : ByteArrayBase {
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Variant used to combine variable sized data in a single byte array
            private Variant m_vWirelessProfiles = null;
            //--------------------------------------------------------------------------------
            //  Server side
            //--------------------------------------------------------------------------------
            public NE_WirelessProfiles(
                Guid _EngineId,
                Guid _NetworkAdapterId)
            {
                // 126 is the wire id for this event, checked against field 0 on decode.
                m_ByteArrayId = 126;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;

                // Only the server constructor creates the table, so rows can be added straight
                // away; a client-built instance gets the table only if the buffer held one.
                m_vWirelessProfiles = new Variant();
            }

            //--------------------------------------------------------------------------------
            //  Client side
            //--------------------------------------------------------------------------------
            public NE_WirelessProfiles(Byte[] _Data)
            {
                // Set before decoding because m_FromByteArray compares field 0 with it.
                m_ByteArrayId = 126;

                m_FromByteArray(_Data);
            }
            //--------------------------------------------------------------------------------
            //  Properties
            //--------------------------------------------------------------------------------
            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            //--------------------------------------------------------------------------------
            public int Count {
                // Returns 0 when the table is null, which is the case on the client when the
                // sender had no profiles and so sent only three fields.
                get {
                    int Count = 0;
                    if (m_vWirelessProfiles != null) {
                        // Each row is one profile, so the row count is the number of profiles.
                        Count = m_vWirelessProfiles.GetNumRows();
                    }
                    return Count;
                }
            }

            /// <summary>
            /// The six columns are added in the order 0 to 5 that GetWirelessProfileInfo reads
            /// back, with each enum widened to uint.
            /// </summary>
            public void AddWirelessProfileInfo(WirelessProfileInfo _WirelessProfileInfo) {
                m_vWirelessProfiles.ArrayAddRow(
                    _WirelessProfileInfo.ProfileName,
                    _WirelessProfileInfo.SSID,
                    (uint)_WirelessProfileInfo.ConnectionType,
                    (uint)_WirelessProfileInfo.ConnectionMode,
                    (uint)_WirelessProfileInfo.Authentication,
                    (uint)_WirelessProfileInfo.Encryption
                    );
            }

            //--------------------------------------------------------------------------------
            public WirelessProfileInfo GetWirelessProfileInfo(int _Index) {
                // Rebuilds one profile from row _Index, which should lie in 0 to Count-1. GetField
                // takes the column first and the row second.
                WirelessProfileInfo wpi = new WirelessProfileInfo();
                wpi.ProfileName = (String)m_vWirelessProfiles.GetField(0, _Index);
                wpi.SSID = (String)m_vWirelessProfiles.GetField(1, _Index);
                // Each enum column was stored as uint, so it is unboxed as uint before the cast to
                // the enum type.
                wpi.ConnectionType = (WirelessConnectionType)(uint)m_vWirelessProfiles.GetField(2, _Index);
                wpi.ConnectionMode = (WirelessConnectionMode)(uint)m_vWirelessProfiles.GetField(3, _Index);
                wpi.Authentication = (WirelessAuthentication)(uint)m_vWirelessProfiles.GetField(4, _Index);
                wpi.Encryption = (WirelessEncryption)(uint)m_vWirelessProfiles.GetField(5, _Index);
                return wpi;
            }
            //--------------------------------------------------------------------------------
            //  byte[] 
            public override Byte[] ToByteArray() {
                // Produces three fixed fields, plus the profile table as a fourth field only when
                // it has rows.
                Variant v = new Variant();

                //  convert enum to int by casting enum to uint
                //  convert int to enum by casting int to uint
                //  don't try to cast directly to an enum defined as uint, the types are different
                try {
                    // If any step in this block throws, the exception is discarded and the fields
                    // already added are still serialized below.
                    v.ArrayAddField(m_ByteArrayId);
                    v.ArrayAddField(m_EngineId.ToString());
                    v.ArrayAddField(m_NetworkAdapterId.ToString());

                    // An empty table is left out entirely, which is why the decoder decides by
                    // field count whether profiles are present.
                    if (!m_vWirelessProfiles.IsEmpty()) {
                        v.ArrayAddField(m_vWirelessProfiles);
                    }
                } catch (Exception e) { }
                return v.ToByteArray();
            }

            /// <summary>
            /// Expects either three fields, meaning no profiles, or four, with the nested table at
            /// index 3.
            /// </summary>
            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));

                        // A field count other than 4 leaves m_vWirelessProfiles null, and Count
                        // then reports 0.
                        if (v.GetNumFields() == 4) {
                            // The nested Variant is taken over as-is as the row table, so the
                            // column layout written by AddWirelessProfileInfo applies directly.
                            m_vWirelessProfiles = (Variant)v.GetField(3);
                        }

                    } else {
                        // Caught by the handler below, which traces it; the object keeps empty
                        // Guids.
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("m_FromByteArray():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_WirelessProfiles
        #endregion
        #region NE_WirelessConnectStatus
        /// <summary>
        /// Reports a wireless connect result for one adapter as four fields: the id 127, two Guid
        /// strings, and the status as uint.
        /// </summary>
        public class NE_WirelessConnectStatus : ByteArrayBase {

            private WirelessConnectStatus m_WirelessConnectStatus;
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_WirelessConnectStatus(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                WirelessConnectStatus _WirelessConnectStatus)
            {
                // 127 identifies this event on the wire; the client constructor repeats it so the
                // check in m_FromByteArray can match.
                m_ByteArrayId = 127;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_WirelessConnectStatus = _WirelessConnectStatus;
            }
            //  Client Side
            public NE_WirelessConnectStatus(Byte[] _Data)
            {
                m_ByteArrayId = 127;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public WirelessConnectStatus WirelessConnectStatus { get { return m_WirelessConnectStatus; } }

            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                // The enum is widened to uint; the decoder at index 3 must unbox the same type.
                v.ArrayAddField((uint)m_WirelessConnectStatus);
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    // A buffer that lacks field 0, or holds a non-int there, throws here and ends
                    // up in the trace like a mismatched id.
                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                        // Converts the stored uint straight to the enum, so a number with no named
                        // member still decodes to that raw value.
                        m_WirelessConnectStatus = (WirelessConnectStatus)(uint)v.GetField(3);
                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_WirelessConnectStatus
        #endregion
        #region NE_WirelessDisconnectStatus
        /// <summary>
        /// Same four-field layout as the connect-status event, with id 128 and a disconnect status
        /// enum.
        /// </summary>
        public class NE_WirelessDisconnectStatus : ByteArrayBase {

            private WirelessDisconnectStatus m_WirelessDisconnectStatus;
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_WirelessDisconnectStatus(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                WirelessDisconnectStatus _WirelessDisconnectStatus)
            {
                m_ByteArrayId = 128;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_WirelessDisconnectStatus = _WirelessDisconnectStatus;
            }
            //  Client Side
            public NE_WirelessDisconnectStatus(Byte[] _Data)
            {
                m_ByteArrayId = 128;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public WirelessDisconnectStatus WirelessDisconnectStatus { get { return m_WirelessDisconnectStatus; } }

            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                // Stored as uint and read back as uint at index 3.
                v.ArrayAddField((uint)m_WirelessDisconnectStatus);
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                        // If decoding fails earlier, this field keeps the enum's zero value, since
                        // it was never assigned.
                        m_WirelessDisconnectStatus = (WirelessDisconnectStatus)(uint)v.GetField(3);
                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_WirelessDisconnectStatus
        #endregion
        #region NE_NetworkAdapterIPSettingsChangeStatus
        /// <summary>
        /// Reports the outcome of an IP settings change as id 129, two Guid strings and a status
        /// stored as uint.
        /// </summary>
        public class NE_NetworkAdapterIPSettingsChangeStatus : ByteArrayBase {

            private NetworkAdapterIPSettingsChangeStatus m_IPSettingsChangeStatus;
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_NetworkAdapterIPSettingsChangeStatus(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                NetworkAdapterIPSettingsChangeStatus _IPSettingsChangeStatus)
            {
                m_ByteArrayId = 129;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_IPSettingsChangeStatus = _IPSettingsChangeStatus;
            }
            //  Client Side
            public NE_NetworkAdapterIPSettingsChangeStatus(Byte[] _Data)
            {
                m_ByteArrayId = 129;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public NetworkAdapterIPSettingsChangeStatus IPSettingsChangeStatus { get { return m_IPSettingsChangeStatus; } }

            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                // Must stay a uint write to match the uint unboxing at index 3 in m_FromByteArray.
                v.ArrayAddField((uint)m_IPSettingsChangeStatus);
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                        // The status is restored from the uint at index 3; the Guids at indices 1
                        // and 2 are set before it, so they survive a failure here.
                        m_IPSettingsChangeStatus = (NetworkAdapterIPSettingsChangeStatus)(uint)v.GetField(3);
                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_NetworkAdapterIPSettingsChangeStatus
        #endregion
        #region NE_WirelessChannelChanged
        /// <summary>
        /// Reports a new wireless channel number for one adapter, id 130.
        /// </summary>
        public class NE_WirelessChannelChanged : ByteArrayBase {
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            /// <summary>
            /// Kept as uint on both sides, so no enum conversion is needed when writing or reading.
            /// </summary>
            uint m_Channel = 0;

            //  Server side
            public NE_WirelessChannelChanged(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                uint _Channel)
            {
                m_ByteArrayId = 130;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_Channel = _Channel;
            }
            //  Client Side
            public NE_WirelessChannelChanged(Byte[] _Data)
            {
                m_ByteArrayId = 130;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public UInt32 Channel { get { return m_Channel; } }

            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                // Written as a uint, so the decoder's uint cast at index 3 matches; changing this
                // type on one side only makes decoding throw.
                v.ArrayAddField(m_Channel);
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                        // Stays 0 when decoding fails before this point, since 0 is the field's
                        // initializer.
                        m_Channel = (uint)v.GetField(3);

                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessChannelChanged():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_WirelessChannelChanged
        #endregion
        #region NE_NetworkAdapterRemoved
        //  This event is raised when the NetworkAdapter Monitor finds that the network adapter
        //  is no longer available. Sent to all clients so that user can be notified.
        public class NE_NetworkAdapterRemoved : ByteArrayBase {
            /// <summary>
            /// This event carries only the engine and adapter ids, so its buffer is three fields
            /// long under id 131.
            /// </summary>
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_NetworkAdapterRemoved(
                Guid _EngineId,
                Guid _NetworkAdapterId)
            {
                m_ByteArrayId = 131;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
            }
            //  Client Side
            public NE_NetworkAdapterRemoved(Byte[] _Data)
            {
                m_ByteArrayId = 131;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                // Field order is id, engine Guid, adapter Guid, matching indices 0 to 2 in the
                // decoder.
                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    // Only the ids are restored; there is no payload beyond index 2.
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_NetworkAdapterRemoved
        #endregion
        #region NE_NetworkAdapterAdded
        //  This event is raised when the NetworkAdapter Monitor finds a new network adapter
        //  that is added to the network adapter candidate list. Sent to all clients so that
        //  user can be notified.
        public class NE_NetworkAdapterAdded : ByteArrayBase {
            /// <summary>
            /// Announces an added adapter together with its full description, 17 fields under id
            /// 132.
            /// </summary>
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            /// <summary>
            /// Must be non-null before ToByteArray, which dereferences each of its members.
            /// </summary>
            private NetworkAdapterInfo m_NetworkAdapterInfo = null;
            //  Server side
            public NE_NetworkAdapterAdded(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                NetworkAdapterInfo _NetworkAdapterInfo)
            {
                m_ByteArrayId = 132;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;
                m_NetworkAdapterInfo = _NetworkAdapterInfo;
            }
            //  Client Side
            public NE_NetworkAdapterAdded(Byte[] _Data)
            {
                m_ByteArrayId = 132;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public NetworkAdapterInfo NetworkAdapterInfo { get { return m_NetworkAdapterInfo; } }
            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());

                // Unlike the other events, Type and OperationalStatus are written as int here, and
                // the decoder reads them as int at indices 3 and 9; both sides must keep that
                // type.
                v.ArrayAddField((int)m_NetworkAdapterInfo.Type);
                v.ArrayAddField(m_NetworkAdapterInfo.Id.ToString());
                v.ArrayAddField(m_NetworkAdapterInfo.Name);
                v.ArrayAddField(m_NetworkAdapterInfo.Description);
                v.ArrayAddField(m_NetworkAdapterInfo.IPAddress.ToString());
                // PhysicalAddress.ToString gives the bytes as hex digits with no separators, a
                // form PhysicalAddress.Parse accepts at index 8.
                v.ArrayAddField(m_NetworkAdapterInfo.MacAddress.ToString());
                v.ArrayAddField((int)m_NetworkAdapterInfo.OperationalStatus);
                // "True" or "False" text, parsed back with Convert.ToBoolean at index 10; the DNS
                // and WINS flags at 566 and 568 follow the same scheme.
                v.ArrayAddField(m_NetworkAdapterInfo.DhcpEnable.ToString());
                v.ArrayAddField(m_NetworkAdapterInfo.SubnetMask.ToString());
                v.ArrayAddField(m_NetworkAdapterInfo.Gateways);
                v.ArrayAddField(m_NetworkAdapterInfo.DnsServers);
                v.ArrayAddField(m_NetworkAdapterInfo.DnsDhcpEnable.ToString());
                v.ArrayAddField(m_NetworkAdapterInfo.WinServers);
                v.ArrayAddField(m_NetworkAdapterInfo.WinDhcpEnable.ToString());
                return v.ToByteArray();
            }

            /// <summary>
            /// Adapter data starts at index 3 after the id and two Guids, so field k of the write
            /// order is read from index k, up to 16.
            /// </summary>
            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));

                        // A fresh info object is filled field by field, so a parse failure leaves
                        // the members after the failing one at their defaults.
                        m_NetworkAdapterInfo = new NetworkAdapterInfo();
                        m_NetworkAdapterInfo.Type = (NetworkAdapterType)(int)v.GetField(3);
                        m_NetworkAdapterInfo.Id = new Guid((String)v.GetField(4));
                        m_NetworkAdapterInfo.Name = (String)v.GetField(5);
                        m_NetworkAdapterInfo.Description = (String)v.GetField(6);
                        m_NetworkAdapterInfo.IPAddress = System.Net.IPAddress.Parse((String)v.GetField(7));
                        m_NetworkAdapterInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((String)v.GetField(8));
                        // Read as int to mirror the int write, unlike the uint handling of the
                        // same status in the IP settings event.
                        m_NetworkAdapterInfo.OperationalStatus = (System.Net.NetworkInformation.OperationalStatus)(int)v.GetField(9);
                        m_NetworkAdapterInfo.DhcpEnable = Convert.ToBoolean((String)v.GetField(10));
                        m_NetworkAdapterInfo.SubnetMask = System.Net.IPAddress.Parse((String)v.GetField(11));
                        m_NetworkAdapterInfo.Gateways = (String)v.GetField(12);
                        m_NetworkAdapterInfo.DnsServers = (String)v.GetField(13);
                        m_NetworkAdapterInfo.DnsDhcpEnable = Convert.ToBoolean((String)v.GetField(14));
                        m_NetworkAdapterInfo.WinServers = (String)v.GetField(15);
                        m_NetworkAdapterInfo.WinDhcpEnable = Convert.ToBoolean((String)v.GetField(16));

                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_NetworkAdapterAdded
        #endregion
        #region NE_NetworkAdapterProfileChangeStatus
        /// <summary>
        /// Reports the result of a profile change as id 133, two Guid strings and a status stored
        /// as uint.
        /// </summary>
        public class NE_NetworkAdapterProfileChangeStatus : ByteArrayBase {
            private NetworkAdapterProfileChangeStatus m_ProfileChangeStatus;
            private Guid m_EngineId = Guid.Empty;
            private Guid m_NetworkAdapterId = Guid.Empty;

            //  Server side
            public NE_NetworkAdapterProfileChangeStatus(
                Guid _EngineId,
                Guid _NetworkAdapterId,
                NetworkAdapterProfileChangeStatus _ProfileChangeStatus)
            {
                m_ByteArrayId = 133;

                m_EngineId = _EngineId;
                m_NetworkAdapterId = _NetworkAdapterId;

                m_ProfileChangeStatus = _ProfileChangeStatus;
            }
            //  Client Side
            public NE_NetworkAdapterProfileChangeStatus(Byte[] _Data)
            {
                m_ByteArrayId = 133;
                m_FromByteArray(_Data);
            }

            public int EventId { get { return m_ByteArrayId; } }
            public Guid EngineId { get { return m_EngineId; } }
            public Guid NetworkAdapterId { get { return m_NetworkAdapterId; } }
            public NetworkAdapterProfileChangeStatus ProfileChangeStatus { get { return m_ProfileChangeStatus; } }

            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                v.ArrayAddField(m_ByteArrayId);
                v.ArrayAddField(m_EngineId.ToString());
                v.ArrayAddField(m_NetworkAdapterId.ToString());
                // The uint write here pairs with the uint unboxing at index 3 in m_FromByteArray.
                v.ArrayAddField((uint)m_ProfileChangeStatus);
                return v.ToByteArray();
            }

            protected override void m_FromByteArray(Byte[] _Data) {
                try {
                    Variant v = new Variant();
                    v.FromByteArray(_Data);

                    int Id = (int)v.GetField(0);
                    if (Id == m_ByteArrayId) {
                        m_EngineId = new Guid((String)v.GetField(1));
                        m_NetworkAdapterId = new Guid((String)v.GetField(2));
                        // Any cast failure here is caught and traced, leaving the status at the
                        // enum's zero value.
                        m_ProfileChangeStatus = (NetworkAdapterProfileChangeStatus)(uint)v.GetField(3);
                    } else {
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                } catch (Exception e) {
                    String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", e.Message);
                    Trace.WriteLine(s);
                }
            }
        }  //  NE_NetworkAdapterProfileChangeStatus
        #endregion
        #region NE_EngineCombinedFrameRatesChange
        /// <summary>
        /// Reports an engine's combined frame rate and its limit, id 142. Unlike the other events,
        /// its header is written and checked by the base class helpers, and decoding errors are not
        /// caught.
        /// </summary>
        public class NE_EngineCombinedFrameRatesChange : ByteArrayBase {
            private Guid m_EngineId = Guid.Empty;
            private int m_CombinedFrameRates = 0;
            private int m_CombinedFrameRatesLimit = 0;

            /// <summary>
            /// Server side constructor; the id must be set before ToByteArray, which relies on the
            /// base class to write the header.
            /// </summary>
            public NE_EngineCombinedFrameRatesChange(Guid _EngineId, int _CombinedFrameRates, int _CombinedFrameRatesLimit) {
                m_ByteArrayId = 142;
                m_EngineId = _EngineId;
                m_CombinedFrameRates = _CombinedFrameRates;
                m_CombinedFrameRatesLimit = _CombinedFrameRatesLimit;
            }

            //  Client side
            public NE_EngineCombinedFrameRatesChange(Byte[] _Data) {
                // Set before m_FromByteArray so the base check in m_FromVariant has the expected
                // id to compare with.
                m_ByteArrayId = 142;
                m_FromByteArray(_Data);
            }

            public Guid EngineId { get { return m_EngineId; } }
            public int CombinedFrameRates { get { return m_CombinedFrameRates; } }
            public int CombinedFrameRatesLimit { get { return m_CombinedFrameRatesLimit; } }

            public override String ToString() {
                // Returns a fixed label that does not include any of the carried values.
                return "NotifierEvent: Engine Combined Frame Rates Change";
            }

            //  byte[] 
            public override Byte[] ToByteArray() {
                Variant v = new Variant();

                // The base class writes the header fields first; the fields below are read back
                // from index 1, so this layout relies on the header taking exactly field 0.
                base.m_ToVariant(ref v);

                v.ArrayAddField(m_EngineId.ToString());
                // Both counts are stored as int and read back with int casts at indices 2 and 3.
                v.ArrayAddField(m_CombinedFrameRates);
                v.ArrayAddField(m_CombinedFrameRatesLimit);
                return v.ToByteArray();
            }
            
            protected override void m_FromByteArray(Byte[] _Data) {
                Variant v = new Variant();
                // Uses FromByteArrayEx, not FromByteArray as the other events do, so buffers for
                // this event must come from the matching writer.
                v.FromByteArrayEx(_Data);
                // A false result means the header did not match. The exception then leaves the
                // client constructor, as do any cast or parse errors below, because there is no
                // try block here.
                if (m_FromVariant(ref v)) {
                    m_EngineId = new Guid((String)v.GetField(1));
                    m_CombinedFrameRates = (int)v.GetField(2);
                    m_CombinedFrameRatesLimit = (int)v.GetField(3);
                } else {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }  //  NE_EngineCombinedFrameRatesChange
        #endregion
    }  //  namespace NotifierEvents
}  //  namespace _calnoTo
