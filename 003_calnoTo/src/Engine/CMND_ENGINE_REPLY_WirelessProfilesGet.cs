/*
 * Carries the list of stored wireless profiles as a Variant message. The message holds a command
 * id, followed by a nested table of six-column rows only when profiles were added. The
 * parameterless constructor creates the empty table that AddWirelessProfileInfo fills before
 * ToByteArray. The byte-array constructor decodes a message so that Count and
 * GetWirelessProfileInfo can read the rows back in the same column order.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REPLY_WirelessProfilesGet : ByteArrayBase
    {
        /// <summary>
        /// The table holds one row per profile. It is set by the parameterless constructor or taken
        /// from field 1 when decoding, and it stays null if the decoded message had no table.
        /// </summary>
        private Variant m_vWirelessProfiles;

        public CMND_ENGINE_REPLY_WirelessProfilesGet()
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessProfilesGet;

            // The table is created only here, because the byte-array constructor takes it from the
            // message instead.
            m_vWirelessProfiles = new Variant();
        }
        public CMND_ENGINE_REPLY_WirelessProfilesGet(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessProfilesGet;

            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }

        public int Count
        {
            get
            {
                int Count = 0;

                // The table is null after decoding a message whose profile table was left out, and
                // then the count is 0.
                if (m_vWirelessProfiles != null)
                {
                    Count = m_vWirelessProfiles.GetNumRows();
                }

                return Count;
            }
        }

        /// <summary>
        /// The four enum columns are written as uint, and GetWirelessProfileInfo reads columns 0 to
        /// 5 in exactly this order, so a new column has to be added to both methods at the same
        /// position.
        /// </summary>
        public void AddWirelessProfileInfo(WirelessProfileInfo _WirelessProfileInfo)
        {
            m_vWirelessProfiles.ArrayAddRow(new object[] 
                                            { 
                                                _WirelessProfileInfo.ProfileName,
                                                _WirelessProfileInfo.SSID,
                                                (uint)_WirelessProfileInfo.ConnectionType,
                                                (uint)_WirelessProfileInfo.ConnectionMode,
                                                (uint)_WirelessProfileInfo.Authentication,
                                                (uint)_WirelessProfileInfo.Encryption
                                            });
        }
        /// <summary>
        /// GetField takes the column first and the row second, so row _Index is read through
        /// columns 0 to 5, and each column is cast back to the type written by
        /// AddWirelessProfileInfo.
        /// </summary>
        public WirelessProfileInfo GetWirelessProfileInfo(int _Index)
        {
            WirelessProfileInfo info = new WirelessProfileInfo();

            info.ProfileName = (string)m_vWirelessProfiles.GetField(0, _Index);
            info.SSID = (string)m_vWirelessProfiles.GetField(1, _Index);
            info.ConnectionType = (WirelessConnectionType)((uint)m_vWirelessProfiles.GetField(2, _Index));
            info.ConnectionMode = (WirelessConnectionMode)((uint)m_vWirelessProfiles.GetField(3, _Index));
            info.Authentication = (WirelessAuthentication)((uint)m_vWirelessProfiles.GetField(4, _Index));
            info.Encryption = (WirelessEncryption)((uint)m_vWirelessProfiles.GetField(5, _Index));

            return info;
        }

        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // With no rows, only the command id is written, which produces a one-field message.
            if (m_vWirelessProfiles != null && m_vWirelessProfiles.IsEmpty() == false)
            {
                v.ArrayAddField(m_vWirelessProfiles);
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
                // Two fields means the profile table is present. A one-field message leaves
                // m_vWirelessProfiles null, and Count returns 0.
                if (v.GetNumFields() == 2)
                {
                    m_vWirelessProfiles = (Variant)v.GetField(1);
                }
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
