/*
 * Defines four event-argument types for remote lens notifications, each a set of public fields
 * filled by its constructor without checks: a motor's minimum, maximum and current position, a
 * motor's status, a source id with an IntSources value, and the lens connection status.
 */
using System;
namespace _calnoTo.Camera
{
    public class LensMotorPositionEventArgs : EventArgs
    {
        public enumRemoteLensMotor LensMotor;
        /// <summary>
        /// The three position values are stored as given; the constructor does not require
        /// MotorCurrent to lie between MotorMin and MotorMax.
        /// </summary>
        public int MotorMin;
        public int MotorMax;
        public int MotorCurrent;
        public LensMotorPositionEventArgs(enumRemoteLensMotor _LensMotor, int _MotorMin, int _MotorMax, int _MotorCurrent)
        {
            LensMotor = _LensMotor;
            MotorMin = _MotorMin;
            MotorMax = _MotorMax;
            MotorCurrent = _MotorCurrent;
        }
    }
    public class LensMotorStatusEventArgs : EventArgs
    {
        public enumRemoteLensMotor LensMotor;
        public enumRemoteLensMotorStatus MotorStatus;
        public LensMotorStatusEventArgs(enumRemoteLensMotor _LensMotor, enumRemoteLensMotorStatus _MotorStatus)
        {
            LensMotor = _LensMotor;
            MotorStatus = _MotorStatus;
        }
    }
    public class RemoteLensEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike CameraAccessStatusEventArgs, whose SourceId is UInt64, this SourceId is an int.
        /// </summary>
        public int SourceId;
        public uint IntSources;
        public RemoteLensEventArgs(int _SourceId, uint _IntSources)
        {
            SourceId = _SourceId;
            IntSources = _IntSources;
        }
    }
    public class LensStatusEventArgs : EventArgs
    {
        public enumRemoteLensDeviceStatus LensStatus;
        public LensStatusEventArgs(enumRemoteLensDeviceStatus _LensStatus)
        {
            LensStatus = _LensStatus;
        }
    }
}
