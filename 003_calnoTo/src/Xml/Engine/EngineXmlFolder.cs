/*
 * Folder paths for engine XML: the root and the Engine folder.
 */
namespace _calnoTo.Xml.Engine
{
    public static class EngineXmlFolder
    {
        public const string Root   = @"\";
        public const string Engine = @"\Engine";
    }
}
