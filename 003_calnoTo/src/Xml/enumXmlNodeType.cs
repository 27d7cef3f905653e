/*
 * Kinds of XML node; a default-initialized value is 0, meaning Folder.
 */
namespace _calnoTo.Xml
{
    public enum enumXmlNodeType
    {
        None   = -1,
        Folder = 0,
        Value  = 1
    }
}
