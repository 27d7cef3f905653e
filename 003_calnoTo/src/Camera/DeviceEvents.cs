/*
 * Defines two event-argument types that carry camera device state to handlers as public fields:
 * the level and a 64-bit time for each of four GPIO inputs, and a source id with a camera access
 * status. The constructors only copy their arguments; nothing is checked or converted.
 */
using System;
namespace _calnoTo.Camera
{
    public class GpioInputEventArgs : EventArgs
    {
        public bool bGpio0;
        public UInt64 Gpio0Time;
        public bool bGpio1;
        public UInt64 Gpio1Time;
        public bool bGpio2;
        public UInt64 Gpio2Time;
        public bool bGpio3;
        public UInt64 Gpio3Time;

        public GpioInputEventArgs(bool _bGpio0, ulong _Gpio0Time, bool _bGpio1, ulong _Gpio1Time, bool _bGpio2, ulong _Gpio2Time, bool _bGpio3, ulong _Gpio3Time)
        {
            bGpio0 = _bGpio0;
            Gpio0Time = _Gpio0Time;
            bGpio1 = _bGpio1;
            Gpio1Time = _Gpio1Time;
            bGpio2 = _bGpio2;
            Gpio2Time = _Gpio2Time;
            bGpio3 = _bGpio3;
            Gpio3Time = _Gpio3Time;
        }
    }
    public class CameraAccessStatusEventArgs : EventArgs
    {
        public UInt64 SourceId;
        public enumCameraAccessStatus AccessStatus;

        public CameraAccessStatusEventArgs(UInt64 _SourceId,  enumCameraAccessStatus _AccessStatus)
        {
            SourceId = _SourceId;
            AccessStatus = _AccessStatus;
        }
    }

}
