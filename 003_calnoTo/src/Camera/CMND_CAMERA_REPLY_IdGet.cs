/*
 * Carries a camera's Guid as a reply message with id 0, written as two Variant fields. The Guid
 * travels as its string form and is rebuilt with the Guid constructor on decode, so a malformed
 * string throws FormatException while a first field other than 0 throws ArgumentException.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_IdGet : ByteArrayBase
    {
        Guid m_Id = Guid.Empty;

        public CMND_CAMERA_REPLY_IdGet(Guid _Id)
        {
            m_ByteArrayId = 0;
            m_Id = _Id;
        }
        public CMND_CAMERA_REPLY_IdGet(Byte[] _Data)
        {
            // Set before decoding, which compares field 0 to this value.
            m_ByteArrayId = 0;
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int CommandId { get { return m_ByteArrayId; } }
        // Id from camera. (Guid)
        public Guid Id { get { return m_Id; } }

        public override string ToString()
        {
            return "Camera Cmnd Reply: Id Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            // Guid.ToString gives the default hyphenated form of 32 hex digits in 8-4-4-4-12
            // groups, which new Guid(string) parses back on the other side.
            vAccessControl.ArrayAddField(m_Id.ToString());

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);
            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                String strId =(string)vAccessControl.GetField(1);
                m_Id = new Guid(strId);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
