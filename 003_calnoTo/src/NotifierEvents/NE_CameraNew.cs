/*
 * Signals that a camera has been added, identified only by engine id and camera id. It therefore
 * has no fields of its own. Encoding and decoding delegate entirely to the camera-event base's
 * ManagedVariant routines.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_CameraNew : NE_CameraEvent
    {

        public NE_CameraNew(Guid _EngineId, Guid _CameraId)
            : base(_EngineId, _CameraId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraNew;
        }

        public NE_CameraNew(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraNew;
            m_FromByteArray(_Data);
        }
         public override string ToString()
        {
            string s = "NotifierEvent: Camera New";
            return s;
        }

        public override byte[] ToByteArray()
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            // Only the base fields are written; the event carries nothing beyond the ids held by
            // the base.
            base.m_ToVariant(ref _V);
            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            // Nothing further to read, so success leaves just the base's decoded values and
            // failure throws below.
            if (base.m_FromVariant(ref _V))
            {
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
