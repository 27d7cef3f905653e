/*
 * Folder paths for slider-control XML: the root and its own folder.
 */
namespace _calnoTo.Xml.SliderControl
{
    public static class SliderControlXmlFolder
    {
        public const string Root       = @"\";
        public const string SliderControl = @"\SliderControl";
    }
}
