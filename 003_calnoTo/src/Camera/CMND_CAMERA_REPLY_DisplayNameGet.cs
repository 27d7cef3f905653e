/*
 * Carries a camera's display name as a reply message, turning it into a byte array of two Variant
 * fields and back. Field 0 holds the message id 1 and field 1 the name string, and decoding
 * rejects with ArgumentException any array whose first field is not 1.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_DisplayNameGet : ByteArrayBase
    {
        string m_DisplayName;

        public CMND_CAMERA_REPLY_DisplayNameGet(String _DisplayName)
        {
            m_ByteArrayId = 1;
            m_DisplayName = _DisplayName;
        }
        public CMND_CAMERA_REPLY_DisplayNameGet(Byte[] _Data)
        {
            // The id is set before decoding because m_FromByteArray compares field 0 against it.
            m_ByteArrayId = 1;
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int CommandId { get { return m_ByteArrayId; } }
        // Display name from camera (string)
        public String DisplayName { get { return m_DisplayName; } }

        public override string ToString()
        {
            return "Camera Cmnd Reply: Display Name Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            // Order matters: the reader takes the id from index 0 and the name from index 1, so
            // both sides must keep this sequence.
            vAccessControl.ArrayAddField(m_DisplayName);

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);
            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                m_DisplayName = (String)vAccessControl.GetField(1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
