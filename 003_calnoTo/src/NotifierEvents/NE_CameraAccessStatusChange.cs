/*
 * Carries a change in a camera's access status as a byte-array event. One constructor takes the
 * engine id, camera id and new status. The other rebuilds the event from bytes made by
 * ToByteArray. When serializing, the camera-event base writes its fields into a ManagedVariant
 * first and the status is appended as an int. When decoding, the status is read back from field 3
 * only if base.m_FromVariant accepts the variant; otherwise ArgumentException is thrown.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_CameraAccessStatusChange : NE_CameraEvent
    {
        /// <summary>
        /// Only set by the id constructor or by m_FromByteArray; no setter exists, so the value is
        /// fixed once the event is built.
        /// </summary>
        Camera.enumCameraAccessStatus m_AccessStatus;
        

        public NE_CameraAccessStatusChange(Guid _EngineId,Guid _CameraId,Camera.enumCameraAccessStatus _AccessStatus):base(_EngineId,_CameraId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraAccessStatusChange;
            m_AccessStatus=_AccessStatus;
        }

        public NE_CameraAccessStatusChange(byte[] _Data)
        {
            // The id is assigned before decoding starts, so it is in place when the base examines
            // the variant; this constructor does not pass ids to the base, so every value must
            // come from _Data.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraAccessStatusChange;
            m_FromByteArray(_Data);
        }
        public Camera.enumCameraAccessStatus AccessStatus
        {
            get { return m_AccessStatus; }
        }
        public override string ToString()
        {
            string s="NotifierEvent: Fixed Frame Rate Change";
            return s;
        }

        public override byte[] ToByteArray()
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            base.m_ToVariant(ref _V);
            

            // Appended after the base fields, so its position depends on how many fields
            // m_ToVariant writes.
            _V.ArrayAddField((int)m_AccessStatus);
            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            if (base.m_FromVariant(ref _V))
            {
                // Reading index 3 assumes the base fields fill indices 0 to 2; the int is cast to
                // the enum without checking that it names a defined member.
                m_AccessStatus = (Camera.enumCameraAccessStatus)((int)_V.GetField(3));
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
