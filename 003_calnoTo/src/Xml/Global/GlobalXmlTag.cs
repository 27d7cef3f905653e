/*
 * Tag names for global switches, each ending in Enable and each string equal to its identifier.
 */
namespace _calnoTo.Xml.Global
{
    public static class GlobalXmlTag
    {
        public const string EngineEnable          = "EngineEnable";
        public const string ClipArchiveDefaultEnable = "ClipArchiveDefaultEnable";
        public const string NotifierDefaultEnable = "NotifierDefaultEnable";
        public const string CloudViewEnable = "CloudViewEnable";
    }
}
