/*
 * Folder paths for device XML, with Cameras beneath Device beneath the root.
 */
namespace _calnoTo.Xml.Device
{
    public static class DeviceXmlFolder
    {
        public const string Root    = @"\";
        public const string Device  = @"\Device";
        public const string Cameras = @"\Device\Cameras";
    }
}
