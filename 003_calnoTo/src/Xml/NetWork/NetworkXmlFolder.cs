/*
 * Folder paths for network XML: the root and the Network folder.
 */
namespace _calnoTo.Xml.NetWork
{
    public static class NetworkXmlFolder
    {
        public const string Root     = @"\";
        public const string Network  = @"\Network";
    }
}
