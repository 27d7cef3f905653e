/*
 * Folder paths for notifier XML: the root and the Notifier folder.
 */
namespace _calnoTo.Xml.Notifier
{
    public static class NotifierXmlFolder
    {
        public const string Root     = @"\";
        public const string Notifier = @"\Notifier";
    }
}
