/*
 * Two Int32 settings at offsets 304 and 308, which start where CameraStoredProps' last field ends.
 */
using System;
using System.Runtime.InteropServices;

namespace _calnoTo.Camera
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct LupaStoredProps
    {
        [FieldOffset(304)]
        public Int32 LvdsMainClockPhase;
        [FieldOffset(308)]
        public Int32 DacVRefAdc;
    }
}
