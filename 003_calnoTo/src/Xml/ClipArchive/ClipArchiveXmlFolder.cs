/*
 * Folder paths for clip-archive XML: the root and one folder beneath it.
 */
namespace _calnoTo.Xml.ClipArchive
{
    public static class ClipArchiveXmlFolder
    {
        public const string Root        = @"\";
        public const string ClipArchive = @"\ClipArchive";
    }
}
