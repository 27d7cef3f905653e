/*
 * Carries a TemporaryWirelessProfileInfo and a Guid as a ten-field Variant request. ToByteArray
 * writes the command id, the Guid text, the profile name and SSID, four enum settings as uint, the
 * security key, and the NonBroadcast flag as text. m_FromByteArray, reached through the byte-array
 * constructor, reads the fields back by position into a new TemporaryWirelessProfileInfo and
 * throws ArgumentException on a different command id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.Engine
{
    public class CMND_ENGINE_REQ_WirelessProfileAdd : ByteArrayBase
    {
        /// <summary>
        /// These two fields have no access modifier, so they are private by C# default, like the
        /// explicit private fields in the other classes.
        /// </summary>
        TemporaryWirelessProfileInfo m_TemporaryWirelessProfileInfo;
        Guid m_Id = Guid.Empty;

        public CMND_ENGINE_REQ_WirelessProfileAdd(Guid _Id, TemporaryWirelessProfileInfo _TemporaryWirelessProfileInfo)
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessProfileAdd;
            m_Id = _Id;
            m_TemporaryWirelessProfileInfo = _TemporaryWirelessProfileInfo;
        }
        public CMND_ENGINE_REQ_WirelessProfileAdd(byte[] _Data)
        {
            m_ByteArrayId = (int)enumEngineCommands.WirelessProfileAdd;
            m_FromByteArray(_Data);
        }
        public int CommandId
        {
            get { return m_ByteArrayId; }
        }

        public Guid Id
        {
            get { return m_Id; }
        }
        public TemporaryWirelessProfileInfo TemporaryWirelessProfileInfo
        {
            get { return m_TemporaryWirelessProfileInfo; }
        }
        public override byte[] ToByteArray()
        {
            Variant v = new Variant();

            v.ArrayAddField((int)m_ByteArrayId);
            // The Guid is written as text in field 1, ahead of the profile settings in fields 2 to
            // 9.
            v.ArrayAddField(m_Id.ToString());
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.ProfileName);
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.SSID);
            // The four enums are written as uint in the order type, mode, authentication,
            // encryption, and fields 4 to 7 are read back in that same order.
            v.ArrayAddField((uint)m_TemporaryWirelessProfileInfo.ConnectionType);
            v.ArrayAddField((uint)m_TemporaryWirelessProfileInfo.ConnectionMode);
            v.ArrayAddField((uint)m_TemporaryWirelessProfileInfo.Authentication);
            v.ArrayAddField((uint)m_TemporaryWirelessProfileInfo.Encryption);
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.SecurityKey);
            // The flag is sent as "True" or "False" text, and field 9 is turned back into a bool
            // with Convert.ToBoolean.
            v.ArrayAddField(m_TemporaryWirelessProfileInfo.NonBroadcast.ToString());
            

            return v.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant v = new Variant();
            v.FromByteArray(_Data);

            int EventId = (int)v.GetField(0);
            if (EventId == m_ByteArrayId)
            {
                m_Id = new Guid((string)v.GetField(1));
                // A new profile object is created for each decode, because the byte-array
                // constructor sets no profile before this call.
                m_TemporaryWirelessProfileInfo = new TemporaryWirelessProfileInfo();
                m_TemporaryWirelessProfileInfo.ProfileName = (string)v.GetField(2);
                m_TemporaryWirelessProfileInfo.SSID = (string)v.GetField(3);
                // Each enum field is unboxed as uint before the cast, matching the uint values
                // written by ToByteArray.
                m_TemporaryWirelessProfileInfo.ConnectionType = (WirelessConnectionType)((uint)v.GetField(4));
                m_TemporaryWirelessProfileInfo.ConnectionMode = (WirelessConnectionMode)((uint)v.GetField(5));
                m_TemporaryWirelessProfileInfo.Authentication = (WirelessAuthentication)((uint)v.GetField(6));
                m_TemporaryWirelessProfileInfo.Encryption = (WirelessEncryption)((uint)v.GetField(7));
                m_TemporaryWirelessProfileInfo.SecurityKey = (string)v.GetField(8);
                m_TemporaryWirelessProfileInfo.NonBroadcast = Convert.ToBoolean((string)v.GetField(9));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
