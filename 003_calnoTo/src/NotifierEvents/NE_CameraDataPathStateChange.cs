/*
 * Wraps a camera's data-path state change so it can be sent as bytes and rebuilt on the other
 * side. Building from values passes the engine and camera ids to the camera-event base and keeps
 * the state. ToByteArray asks the base to fill a ManagedVariant, adds the state as an int and
 * returns the bytes. Rebuilding from bytes sets the event id, then m_FromByteArray lets the base
 * decode its part and takes the state from field 3, throwing ArgumentException if the base
 * declines.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_CameraDataPathStateChange : NE_CameraEvent
    {
        Camera.enumCameraDataPathState m_DataPathState;

        public NE_CameraDataPathStateChange(Guid _EngineId, Guid _CameraId, Camera.enumCameraDataPathState _DataPathState)
            : base(_EngineId, _CameraId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraDataPathStateChange;
            m_DataPathState=_DataPathState;
        }

        public NE_CameraDataPathStateChange(byte[] _Data)
        {
            // Set ahead of m_FromByteArray so the event id is already correct while the bytes are
            // decoded.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraDataPathStateChange;
            m_FromByteArray(_Data);
        }
        public Camera.enumCameraDataPathState DataPathState
        {
            get { return m_DataPathState; }
        }
        public override string ToString()
        {
            string s = "NotifierEvent: Data Path State Change";
            return s;
        }

        public override byte[] ToByteArray()
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            base.m_ToVariant(ref _V);
            // Written last, after whatever the base adds, which is why decoding looks for it at
            // index 3.
            _V.ArrayAddField((int)m_DataPathState);
            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            if (base.m_FromVariant(ref _V))
            {

                // The stored int is cast to the enum unchecked, so an unknown number comes through
                // as an undefined enum value rather than an error.
                m_DataPathState = (Camera.enumCameraDataPathState)((int)_V.GetField(3));
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
