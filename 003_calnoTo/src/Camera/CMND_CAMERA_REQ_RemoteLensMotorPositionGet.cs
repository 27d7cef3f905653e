/*
 * Asks for the position of one remote lens motor, carried as message id 5 with the motor as its
 * only payload. The motor enum is written as an integer in field 1 after the id in field 0, and
 * decoding throws ArgumentException unless field 0 is 5.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REQ_RemoteLensMotorPositionGet : ByteArrayBase
    {
        enumRemoteLensMotor m_Motor;

        public CMND_CAMERA_REQ_RemoteLensMotorPositionGet(enumRemoteLensMotor _Motor)
        {
            m_ByteArrayId = 5;
            m_Motor = _Motor;
        }
        public CMND_CAMERA_REQ_RemoteLensMotorPositionGet(Byte[] _Data)
        {
            // Must be set before m_FromByteArray runs, because its check reads this id.
            m_ByteArrayId = 5;
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int Id
        {
            get { return m_ByteArrayId; }
        }
        public enumRemoteLensMotor Motor
        {
            get { return m_Motor; }
        }

        public override string ToString()
        {
            return "Camera Cmnd Reply: Remote Lens Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            vAccessControl.ArrayAddField((int)m_Motor);

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);

            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                // No range check is made here: any integer becomes an enumRemoteLensMotor, even
                // one with no named member.
                m_Motor = (enumRemoteLensMotor)(int)vAccessControl.GetField(1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
