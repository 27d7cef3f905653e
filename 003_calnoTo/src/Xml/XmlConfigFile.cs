/*
 * Folder and file name of the XML configuration file, kept as two constants.
 */
namespace _calnoTo.Xml
{
    public static class XmlConfigFile
    {
        public const string Path     = "C:";
        public const string FileName = "MTCConfig.xml";
    }
}
