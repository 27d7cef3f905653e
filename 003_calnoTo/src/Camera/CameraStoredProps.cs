/*
 * Camera settings laid out byte by byte for marshaling: MAC and ID bytes, a serial number, ROI
 * sizes and limits, gain as doubles, image quality limits, a lens flag, a display name, and tables
 * of frame and shutter rates. The layout is explicit with Pack 1, so no padding is added. Each
 * field sits exactly at its FieldOffset, and the last field ends at byte 304. Moving or resizing
 * any field means checking the offsets of the fields after it.
 */
using System;
using System.Runtime.InteropServices;

namespace _calnoTo.Camera
{
    //Equivalent to a C Struct, Use an attribute to choose a Conversion algorithm
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct CameraStoredProps
    {
        /// <summary>
        /// Marshaled as 8 inline bytes, from 0 to 7.
        /// </summary>
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] MAC;
        /// <summary>
        /// Marshaled as 16 inline bytes, from 8 to 23, so SN_Camera starts at 24.
        /// </summary>
        [FieldOffset(8)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] ID;
        [FieldOffset(24)]
        public UInt32 SN_Camera;
        [FieldOffset(28)]
        public Int32 ConfiguredKey;
        //---------------
        [FieldOffset(32)]
        public Int32 Version;
        //---------------
        //ROI Structure
        [FieldOffset(36)]
        public Int32 Width;
        /// <summary>
        /// The ROI values are Int32 fields packed every 4 bytes from 36 to 79.
        /// </summary>
        [FieldOffset(40)]
        public Int32 WidthMin;
        [FieldOffset(44)]
        public Int32 WidthMax;
        [FieldOffset(48)]
        public Int32 Height;
        [FieldOffset(52)]
        public Int32 HeightMin;
        [FieldOffset(56)]
        public Int32 HeightMax;
        [FieldOffset(60)]
        public Int32 OffsetX;
        [FieldOffset(64)]
        public Int32 OffsetXMax;
        [FieldOffset(68)]
        public Int32 OffsetY;
        [FieldOffset(72)]
        public Int32 OffsetYMax;
        [FieldOffset(76)]
        public Int32 ROIEnable;
        //---------------
        //Gain structure
        [FieldOffset(80)]
        public Double Gain;
        /// <summary>
        /// The gain values are 8-byte doubles at 80, 88, 96 and 104, so the block ends at 112 where
        /// ImageQuality begins.
        /// </summary>
        [FieldOffset(88)]
        public Double GainMin;
        [FieldOffset(96)]
        public Double GainMax;
        [FieldOffset(104)]
        public Double GainInc;
        //---------------
        //Image Quality Structure
        [FieldOffset(112)]
        public Int32 ImageQuality;
        [FieldOffset(116)]
        public Int32 ImageQualityMin;
        [FieldOffset(120)]
        public Int32 ImageQualityMax;
        [FieldOffset(124)]
        public Int32 ImageQualityInc;
        [FieldOffset(128)]
        public Int32 ImageQualityClientMax;

        //  Lens Control
        [FieldOffset(132)]
        public Int32 RemoteLensEnable;

        /// <summary>
        /// Fills bytes 136 to 139; bytes 140 to 143 belong to no field, because DisplayName starts
        /// at 144.
        /// </summary>
        [FieldOffset(136)]
        public Int32 DisplayNameCount;

        /// <summary>
        /// Marshaled as 52 inline bytes, from 144 to 195, and FixedFrameRate follows at 196.
        /// </summary>
        [FieldOffset(144)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 52)]
        public Byte[] DisplayName;

        [FieldOffset(196)]
        public Int32 FixedFrameRate;
        [FieldOffset(200)]
        public Int32 FixedFrameRateCount;
        /// <summary>
        /// FrameRate1 to FrameRate10 are ten Int32 slots, one every 4 bytes, from 204 to 243.
        /// </summary>
        [FieldOffset(204)]
        public Int32 FrameRate1;
        [FieldOffset(208)]
        public Int32 FrameRate2;
        [FieldOffset(212)]
        public Int32 FrameRate3;
        [FieldOffset(216)]
        public Int32 FrameRate4;
        [FieldOffset(220)]
        public Int32 FrameRate5;
        [FieldOffset(224)]
        public Int32 FrameRate6;
        [FieldOffset(228)]
        public Int32 FrameRate7;
        [FieldOffset(232)]
        public Int32 FrameRate8;
        [FieldOffset(236)]
        public Int32 FrameRate9;
        [FieldOffset(240)]
        public Int32 FrameRate10;

        [FieldOffset(244)]
        public Int32 FixedShutterRate;
        [FieldOffset(248)]
        public Int32 FixedShutterRateCount;
        /// <summary>
        /// ShutterRate1 to ShutterRate13 are thirteen Int32 slots from 252 to 303.
        /// </summary>
        [FieldOffset(252)]
        public Int32 ShutterRate1;
        [FieldOffset(256)]
        public Int32 ShutterRate2;
        [FieldOffset(260)]
        public Int32 ShutterRate3;
        [FieldOffset(264)]
        public Int32 ShutterRate4;
        [FieldOffset(268)]
        public Int32 ShutterRate5;
        [FieldOffset(272)]
        public Int32 ShutterRate6;
        [FieldOffset(276)]
        public Int32 ShutterRate7;
        [FieldOffset(280)]
        public Int32 ShutterRate8;
        [FieldOffset(284)]
        public Int32 ShutterRate9;
        [FieldOffset(288)]
        public Int32 ShutterRate10;
        [FieldOffset(292)]
        public Int32 ShutterRate11;
        [FieldOffset(296)]
        public Int32 ShutterRate12;
        /// <summary>
        /// Ends at byte 304, the offset where LupaStoredProps places its first field.
        /// </summary>
        [FieldOffset(300)]
        public Int32 ShutterRate13;
    }
}
