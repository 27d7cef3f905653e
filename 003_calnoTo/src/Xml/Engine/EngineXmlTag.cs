/*
 * Tag names for engine settings, each string equal to its identifier.
 */
namespace _calnoTo.Xml.Engine
{
    public static class EngineXmlTag
    {
        public const string Id                  = "Id";
        public const string DisplayName         = "DisplayName";
        public const string DiagnosticsEnabled  = "DiagnosticsEnabled";
        /// <summary>
        /// Four license tags keep product key, activation key, expiration and type as separate
        /// entries.
        /// </summary>
        public const string LicenseProductKey   = "LicenseProductKey";
        public const string LicenseActivationKey = "LicenseActivationKey";
        public const string LicenseExpiration   = "LicenseExpiration";
        public const string LicenseType         = "LicenseType";
        public const string StartupCaptureState = "StartupCaptureState";
        public const string PiuPreEvent         = "PiuPreEvent";
        public const string PiuPostEvent        = "PiuPostEvent";
        /// <summary>
        /// Only this event tag is engine-specific; the pre and post tags also exist in
        /// CameraXmlTag.
        /// </summary>
        public const string PiuOffsetEvent      = "PiuOffsetEvent";
    }
}
