using System;
using _calnoTo.Camera;

namespace _calnoTo.Camera
{
    /// <summary>
    /// Parameter definitions for Lens Status Event.
    /// 
    /// <item>1. Reference to the object that is sending the event.</item>
    /// <item>2. LensStatusEventArgs- Lens status code and additional object deferred data.</item>
    /// </summary>
    public delegate void LensStatusEvent(Object Sender, LensStatusEventArgs e);

    /// <summary>
    /// Parameter definitions for Motor Status Event
    /// 
    /// <item>1. Reference to the object that is sending the event.</item>
    /// <item>2. Remote Lens Motor position event args- Motor state and current position information.</item>
    /// </summary>
    public delegate void MotorStatusEvent(Object Sender, LensMotorStatusEventArgs e);

    /// <summary>
    /// Parameter definitions for Motor Position Event.
    /// 
    /// <item>1. Reference to the object that is sending the event.</item>
    /// <item>2. LensMotorPositionEventArgs- reportes current lens motor position.</item>
    /// </summary>
    public delegate void MotorPositionEvent(Object Sender, LensMotorPositionEventArgs e);
}
