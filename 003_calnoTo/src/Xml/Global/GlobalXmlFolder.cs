/*
 * Folder paths for global XML: the root and the Global folder.
 */
namespace _calnoTo.Xml.Global
{
    public static class GlobalXmlFolder
    {
        public const string Root   = @"\";
        public const string Global = @"\Global";
    }
}
