/*
 * Tag names for clip-archive settings, each string equal to its identifier.
 */
namespace _calnoTo.Xml.ClipArchive
{
    public static class ClipArchiveXmlTag
    {
        public const string Id                  = "Id";
        public const string DisplayName         = "DisplayName";
        public const string Path                = "Path";
        public const string FileSizeLimit       = "FileSizeLimit";
        public const string DiagnosticsEnabled  = "DiagnosticsEnabled";
        /// <summary>
        /// This name carries its unit, MBytes, while FileSizeLimit names no unit.
        /// </summary>
        public const string DiskSpaceLimitMBytes = "DiskSpaceLimitMBytes";
        public const string Location            = "Location";
    }
}
