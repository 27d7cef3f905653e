/*
 * Tag names for the slider's pre-clip and post-clip times.
 */
namespace _calnoTo.Xml.SliderControl
{
    public static class SliderControlXmlTag
    {
        public const string PreClipTime  = "PreClipTime";
        public const string PostClipTime = "PostClipTime";
    }
}
