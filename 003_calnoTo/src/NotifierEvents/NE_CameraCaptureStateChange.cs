/*
 * Reports a change in an engine's capture state for one camera, and converts it to and from a
 * ManagedVariant byte array. The id constructor stores the engine and camera ids through the base
 * plus the capture state. ToByteArray lets the base write its fields and then appends the state as
 * an int. The byte-array constructor hands the data to m_FromByteArray, which reads the state back
 * from field 3 once the base accepts the variant.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_CameraCaptureStateChange : NE_CameraEvent
    {
        Engine.enumCaptureState m_CaptureState;

        public NE_CameraCaptureStateChange(Guid _EngineId, Guid _CameraId, Engine.enumCaptureState _CaptureState )
            : base(_EngineId,_CameraId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraCaptureStateChange;
            m_CaptureState = _CaptureState;
        }

        public NE_CameraCaptureStateChange(byte[] _Data)
        {
            // The event id must be set before m_FromByteArray runs, so it is assigned first in
            // this constructor.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CameraCaptureStateChange;
            m_FromByteArray(_Data);
        }

        public Engine.enumCaptureState CaptureState
        {
            get { return m_CaptureState; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Capture State Change";
            return s;
        }

        public override byte[] ToByteArray()
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            base.m_ToVariant(ref _V);
            // The enum goes onto the wire as its int value; renumbering enumCaptureState would
            // change how existing byte arrays decode.
            _V.ArrayAddField((int)m_CaptureState);
            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            if (base.m_FromVariant(ref _V))
            {
                // Field 3 follows the base fields; any int is accepted here, even one with no
                // matching enum member.
                m_CaptureState=(Engine.enumCaptureState)((int)_V.GetField(3));
            }
            else
            {
                // A variant that the base rejects is not partly loaded: m_CaptureState stays at
                // its default and construction fails with this exception.
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
