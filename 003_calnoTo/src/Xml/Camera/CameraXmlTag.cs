/*
 * Collects the XML tag names for camera settings, and each constant's text equals its identifier,
 * so the tag in the file reads the same as the name in code. Several strings, such as Type, Id,
 * DisplayName, PiuPreEvent and PiuPostEvent, also appear with identical text in other tag classes,
 * so the same text can name settings of different groups.
 */
namespace _calnoTo.Xml.Camera
{
    public static class CameraXmlTag
    {
        // Camera type
        public const string Type                    = "Type";
        public const string Id                      = "Id";
        /// <summary>
        /// IdInternal is a separate tag with its own text, not derived from Id.
        /// </summary>
        public const string IdInternal              = "IdInternal";
        // Name of camera
        public const string DisplayName             = "DisplayName";

        // Camera width
        public const string Width    = "Width";
        /// <summary>
        /// Width and height each have three entries: the current value plus its Max and Min tags.
        /// </summary>
        public const string WidthMax = "WidthMax";
        public const string WidthMin = "WidthMin";
        // Camera height
        public const string Height    = "Height";
        public const string HeightMax = "HeightMax";
        public const string HeightMin = "HeightMin";
        // Offset from edge
        public const string OffsetX    = "OffsetX";
        /// <summary>
        /// Offsets carry only a Max tag per axis, with no Min counterpart like width and height
        /// have.
        /// </summary>
        public const string OffsetXMax = "OffsetXMax";
        public const string OffsetY    = "OffsetY";
        public const string OffsetYMax = "OffsetYMax";
        public const string PixelFormat        = "PixelFormat";
        /// <summary>
        /// The enable flag and the rate value are stored under two separate tags.
        /// </summary>
        public const string FixedFrameRateMaxEnable = "FixedFrameRateMaxEnable";
        public const string FixedFrameRate = "FixedFrameRate";

        // CameraLupa and CameraTelemetrics
        public const string CompressionMode       = "CompressionMode";
        /// <summary>
        /// The three compression tags are grouped for the two camera kinds named above.
        /// </summary>
        public const string CompressionWhiteBalance = "CompressionWhiteBalance";
        public const string CompressionRatio      = "CompressionRatio";

        // CameraTelemetrics
        public const string GainMin         = "GainMin";
        public const string GainMax         = "GainMax";
        public const string GainInc         = "GainInc";
        public const string Gain            = "Gain";
        public const string ImageQualityMin = "ImageQualityMin";
        public const string ImageQualityMax = "ImageQualityMax";
        /// <summary>
        /// ImageQualityClientMax is a second upper-limit tag alongside ImageQualityMax.
        /// </summary>
        public const string ImageQualityClientMax = "ImageQualityClientMax";
        public const string ImageQualityInc = "ImageQualityInc";
        public const string ImageQuality    = "ImageQuality";

        /// <summary>
        /// EngineXmlTag declares these same two strings with identical text.
        /// </summary>
        public const string PiuPreEvent    = "PiuPreEvent";
        public const string PiuPostEvent   = "PiuPostEvent";
        // Camera shutter rate
        public const string FixedShutterRate = "FixedShutterRate";
        /// <summary>
        /// Diagnostics and live diagnostics are toggled by separate tags.
        /// </summary>
        public const string DiagEnabled = "DiagEnabled";
        public const string DiagLiveEnabled = "DiagLiveEnabled";
        // lens
        public const string RemoteLensEnable = "RemoteLensEnable";
    }
}
