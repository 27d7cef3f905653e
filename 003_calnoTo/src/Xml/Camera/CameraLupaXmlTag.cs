/*
 * Holds one extra camera XML tag name, kept apart from CameraXmlTag.
 */
namespace _calnoTo.Xml.Camera
{
    public static class CameraLupaXmlTag
    {
        public const string DacVRefAdc = "DacVRefAdc";
    }
}
