/*
 * Contract for a remote lens: it raises events for lens status, motor status and motor position
 * using the delegates in RemoteLensEventDelegates. It also offers calls to move a motor, read
 * status, read lens information and read motor positions, and to enable or shut down the lens.
 * Every call except Shutdown returns an enumRetCodes value, and the data it reads comes back
 * through out parameters.
 */
using _calnoTo.ReturnCodes;
using _calnoTo.Camera;

namespace _calnoTo.Camera
{
    public interface IRemoteLens
    {
        //Events
        event LensStatusEvent OnLensStatusEvent;
        event MotorStatusEvent OnMotorStatusEvent;
        event MotorPositionEvent OnMotorPositionEvent;

        //Methods
        enumRetCodes MoveMotor(enumRemoteLensMotor Motor, enumRemoteLensSpeed Speed, enumRemoteLensDirection Direction, enumRemoteLensDump bAdcDump);
        /// <summary>
        /// Returns the device status along with one status for each of three motors, numbered 0 to
        /// 2.
        /// </summary>
        enumRetCodes GetCurrentStatus(out enumRemoteLensDeviceStatus DeviceStatus, 
                                   out enumRemoteLensMotorStatus Motor0Status,
                                   out enumRemoteLensMotorStatus Motor1Status,
                                   out enumRemoteLensMotorStatus Motor2Status);

        /// <summary>
        /// _SupportsMotorPosition is reported alongside the lens details.
        /// </summary>
        enumRetCodes GetLensInfo(out enumRemoteLensManufacturer _Manufacturer,
                                    out int _Model,
                                    out string _HardwareVersion,
                                    out string _FirmwareVersion,
                                    out string _SoftwareVersion,
                                    out bool _SupportsMotorPosition 
                                    );

        /// <summary>
        /// Reports the minimum, maximum and current position for the one motor named by _Motor.
        /// </summary>
        enumRetCodes GetMotorPosition(enumRemoteLensMotor _Motor,
                                        out int _MotorMin,
                                        out int _MotorMax,
                                        out int _MotorCurrent
                                        );

        enumRetCodes Enable(bool _State);
        void Shutdown();
    }
}
