/*
 * Tag names for devices; StartupCaptureState also appears identically in EngineXmlTag.
 */
namespace _calnoTo.Xml.Device
{
    public static class DeviceXmlTag
    {
        public const string Id                  = "Id";
        public const string DisplayName         = "DisplayName";
        public const string StartupCaptureState = "StartupCaptureState";
    }
}
