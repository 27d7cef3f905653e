/*
 * Sends a discovery request as message id 1, carrying the kind of discovery wanted and a broadcast
 * setting. Both enums are written as integers in fields 1 and 2 after the id, and decoding
 * restores them by casting back, throwing ArgumentException when field 0 is not 1.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;
using System.Net.NetworkInformation;
using _calnoTo.NetworkAdapters;

namespace _calnoTo.DiscoveryMessages
{
    public class DiscoverRequestMsg : ByteArrayBase
    {
        private enumDiscoverType m_DiscoverType;
        private enumDiscoverBroadcast m_Broadcast;

        public DiscoverRequestMsg(enumDiscoverType _DiscoverType, enumDiscoverBroadcast _Broadcast)
        {
            m_ByteArrayId = 1;
            m_DiscoverType = _DiscoverType;
            m_Broadcast = _Broadcast;
        }
        public DiscoverRequestMsg(Byte[] _Data)
        {
            // Set ahead of decoding, which compares field 0 against this value.
            m_ByteArrayId = 1;
            m_FromByteArray(_Data);
        }
        public enumDiscoverType DiscoverType
        {
            get { return m_DiscoverType; }
        }
        public enumDiscoverBroadcast Broadcast
        {
            get { return m_Broadcast; }
        }
        public override string ToString()
        {
            // Only the discovery type appears in the text; the broadcast setting is left out.
            return string.Format("Discover Request Message: {0}", m_DiscoverType.ToString());
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            vAccessControl.ArrayAddField((int)m_DiscoverType);
            vAccessControl.ArrayAddField((int)m_Broadcast);

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);

            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                // Unchecked casts: an integer that matches no enum member is kept rather than
                // rejected.
                m_DiscoverType = (enumDiscoverType)(int)vAccessControl.GetField(1);
                m_Broadcast = (enumDiscoverBroadcast)(int)vAccessControl.GetField(2);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }
    }
}
