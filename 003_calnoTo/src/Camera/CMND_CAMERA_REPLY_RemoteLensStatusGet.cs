/*
 * Reports the remote lens state in one reply message with id 2: whether the lens is enabled, its
 * connection status, and a status for each of the iris, focus and zoom motors. ToByteArray writes
 * six Variant fields, the id followed by the five enum values as integers, and m_FromByteArray
 * reads them back from indexes 1 to 5 in the same order. The byte-array constructor sets the id
 * first because decoding compares field 0 with it and throws ArgumentException on a mismatch.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_RemoteLensStatusGet : ByteArrayBase
    {
        // Is the lens enabled?
        enumRemoteLensEnable m_Enable;
        // Is lens currently connected to camera?
        enumRemoteLensDeviceStatus m_LensStatus;
        // Is the motor enabled?
        enumRemoteLensMotorStatus m_IrisMotorStatus;
        /// <summary>
        /// Focus and zoom use the same motor status enum as the iris motor, one field per motor.
        /// </summary>
        enumRemoteLensMotorStatus m_FocusMotorStatus;
        enumRemoteLensMotorStatus m_ZoomMotorStatus;

        public CMND_CAMERA_REPLY_RemoteLensStatusGet(
            enumRemoteLensEnable _Enable, enumRemoteLensDeviceStatus _LensStatus, enumRemoteLensMotorStatus _IrisMotorStatus, enumRemoteLensMotorStatus _FocusMotorStatus,
            enumRemoteLensMotorStatus _ZoomMotorStatus)
        {
            m_ByteArrayId = 2;
            m_Enable = _Enable;
            m_LensStatus = _LensStatus;
            m_IrisMotorStatus = _IrisMotorStatus;
            m_FocusMotorStatus = _FocusMotorStatus;
            m_ZoomMotorStatus = _ZoomMotorStatus;
        }
        public CMND_CAMERA_REPLY_RemoteLensStatusGet(Byte[] _Data)
        {
            m_ByteArrayId = 2;
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int Id
        {
            get { return m_ByteArrayId; }
        }
        public enumRemoteLensEnable Enable
        {
            get { return m_Enable; }
        }
        public enumRemoteLensDeviceStatus LensStatus
        {
            get { return m_LensStatus; }
        }
        public enumRemoteLensMotorStatus IrisMotorStatus
        {
            get { return m_IrisMotorStatus; }
        }
        public enumRemoteLensMotorStatus FocusMotorStatus
        {
            get { return m_FocusMotorStatus; }
        }
        public enumRemoteLensMotorStatus ZoomMotorStatus
        {
            get { return m_ZoomMotorStatus; }
        }

        public override string ToString()
        {
            return "Camera Cmnd Reply: Remote Lens Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            // Each enum is cast to int and stored as a plain integer; the reader casts back to the
            // matching enum type at the same index, so reordering these lines on one side only
            // would silently swap values.
            vAccessControl.ArrayAddField((int)m_Enable);
            vAccessControl.ArrayAddField((int)m_LensStatus);
            vAccessControl.ArrayAddField((int)m_IrisMotorStatus);
            vAccessControl.ArrayAddField((int)m_FocusMotorStatus);
            vAccessControl.ArrayAddField((int)m_ZoomMotorStatus);

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);

            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                // Casting an int to an enum does not check that a member exists, so an unknown
                // value from the sender is kept as an undefined enum value rather than rejected.
                m_Enable = (enumRemoteLensEnable)(int)vAccessControl.GetField(1);
                m_LensStatus = (enumRemoteLensDeviceStatus)(int)vAccessControl.GetField(2);
                m_IrisMotorStatus = (enumRemoteLensMotorStatus)(int)vAccessControl.GetField(3);
                m_FocusMotorStatus = (enumRemoteLensMotorStatus)(int)vAccessControl.GetField(4);
                m_ZoomMotorStatus = (enumRemoteLensMotorStatus)(int)vAccessControl.GetField(5);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
