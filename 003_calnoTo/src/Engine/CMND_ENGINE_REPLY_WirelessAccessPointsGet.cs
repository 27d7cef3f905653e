/*
 * Carries the wireless access points seen by one network adapter, identified by a Guid, as a
 * Variant message. On the sending side, the Guid constructor is followed by
 * AddWirelessAccessPointInfo, which appends one 14-column row per access point. ToByteArray then
 * writes the command id, the adapter Guid as a string and, only when rows exist, the row table as
 * a nested Variant. On the receiving side, the byte-array constructor is followed by Count and
 * GetWirelessAccessPointInfo, which rebuild each row, so the column order and types in the add and
 * get methods must stay the same.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_WirelessAccessPointsGet : ByteArrayBase
    {
        /// <summary>
        /// This table holds one row per access point. The Guid constructor creates it empty. After
        /// decoding, it is the nested Variant from field 2, or it stays null when the message
        /// carried no rows.
        /// </summary>
        private Variant m_vWirelessAccessPointsInfo;
        private Guid m_NetworkAdapterId = Guid.Empty;

        public CMND_ENGINE_REPLY_WirelessAccessPointsGet(Guid _NetworkAdapterId)
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessAccessPointsGet;
            m_NetworkAdapterId = _NetworkAdapterId;

            // The table is created here so that AddWirelessAccessPointInfo has something to append
            // to; the byte-array constructor creates none and takes the table from the message
            // instead.
            m_vWirelessAccessPointsInfo = new Variant();
        }
        public CMND_ENGINE_REPLY_WirelessAccessPointsGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessAccessPointsGet;
            m_FromByteArray(_Data);
        }
        public int EventId
        {
            get { return m_ByteArrayId; }
        }
        public Guid NetworkAdapterId
        {
            get { return m_NetworkAdapterId; }
        }
        public int Count
        {
            get
            {
                int Count = 0;

                // The table is null after decoding a message that was sent with no rows, and then
                // the count is 0.
                if (m_vWirelessAccessPointsInfo != null)
                {
                   Count = m_vWirelessAccessPointsInfo.GetNumRows();
                }

                return Count;
            }
        }
        
        /// <summary>
        /// Enums are stored as uint, and booleans and the MAC address as their ToString text,
        /// giving each column a fixed type that GetWirelessAccessPointInfo casts back to; for
        /// example, a connected point stores "True" in column 4.
        /// </summary>
        public void AddWirelessAccessPointInfo(WirelessAccessPointInfo _WirelessAccessPointInfo)
        {
            m_vWirelessAccessPointsInfo.ArrayAddRow(new object[] 
                                            { 
                                                _WirelessAccessPointInfo.SSID, 
                                                _WirelessAccessPointInfo.Channel,
                                                _WirelessAccessPointInfo.SignalQuality,
                                                _WirelessAccessPointInfo.MacAddress.ToString(),
                                                _WirelessAccessPointInfo.IsConnected.ToString(),
                                                _WirelessAccessPointInfo.ProfileName,
                                                (uint)_WirelessAccessPointInfo.Authentication,
                                                (uint)_WirelessAccessPointInfo.ConnectionType,
                                                (uint)_WirelessAccessPointInfo.Encryption,
                                                _WirelessAccessPointInfo.HasProfile.ToString(),
                                                _WirelessAccessPointInfo.IsHidden.ToString(),
                                                _WirelessAccessPointInfo.RSSI,
                                                _WirelessAccessPointInfo.SecurityEnabled.ToString(),
                                                _WirelessAccessPointInfo.ChannelChangeAllow.ToString(),
                                            });
        }
        /// <summary>
        /// Reads row _Index column by column, passing the column number as the first GetField
        /// argument and the row as the second; every cast must match the type written by
        /// AddWirelessAccessPointInfo for that column.
        /// </summary>
        public WirelessAccessPointInfo GetWirelessAccessPointInfo(int _Index)
        {
            WirelessAccessPointInfo info = new WirelessAccessPointInfo();

            info.SSID = (string)m_vWirelessAccessPointsInfo.GetField(0, _Index);
            info.Channel = (uint)m_vWirelessAccessPointsInfo.GetField(1, _Index);
            info.SignalQuality = (uint)m_vWirelessAccessPointsInfo.GetField(2, _Index);
            // PhysicalAddress.ToString writes the hex digits with no separators, a form that
            // PhysicalAddress.Parse accepts, so the MAC address round-trips.
            info.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((string)m_vWirelessAccessPointsInfo.GetField(3, _Index));
            // Convert.ToBoolean reads back the "True" or "False" text that bool.ToString wrote,
            // and it ignores case.
            info.IsConnected = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(4, _Index));
            info.ProfileName = (string)m_vWirelessAccessPointsInfo.GetField(5, _Index);
            info.Authentication = (WirelessAuthentication)((uint)m_vWirelessAccessPointsInfo.GetField(6, _Index));
            info.ConnectionType = (WirelessConnectionType)((uint)m_vWirelessAccessPointsInfo.GetField(7, _Index));
            info.Encryption = (WirelessEncryption)((uint)m_vWirelessAccessPointsInfo.GetField(8, _Index));
            info.HasProfile = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(9, _Index));
            info.IsHidden = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(10, _Index));
            // Column 11 is read as int, so the RSSI value must have been added as an int for the
            // cast to succeed.
            info.RSSI = (int)m_vWirelessAccessPointsInfo.GetField(11, _Index);
            info.SecurityEnabled = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(12, _Index));
            info.ChannelChangeAllow = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(13, _Index));
          
            return info;
        }
        
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            v.ArrayAddField((string)m_NetworkAdapterId.ToString());
            // An empty or missing table is left out, which gives a two-field message;
            // m_FromByteArray tells the two cases apart by counting fields.
            if (m_vWirelessAccessPointsInfo != null && m_vWirelessAccessPointsInfo.IsEmpty() == false)
            {
                v.ArrayAddField(m_vWirelessAccessPointsInfo);
            }

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                // The adapter Guid was sent as its string form, so the Guid string constructor
                // parses it back.
                m_NetworkAdapterId = new Guid((string)v.GetField(1));
                // Three fields means the row table was sent. With two fields,
                // m_vWirelessAccessPointsInfo keeps its null default and Count reports 0.
                if (v.GetNumFields() == 3)
                {
                    m_vWirelessAccessPointsInfo = (Variant)v.GetField(2);
                }
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

    }
}
