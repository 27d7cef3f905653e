/*
 * Backslash-separated folder paths for clip XML, Details nested under Properties under Root.
 */
namespace _calnoTo.Xml.Clip
{
    public static class ClipXmlFolder
    {
        public const string Root       = @"\";
        public const string Properties = @"\Properties";
        public const string Details    = @"\Properties\Details";
    }
}
