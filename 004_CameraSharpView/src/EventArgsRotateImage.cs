/*
 * Declares an image rotation callback that passes a single double value.
 */
namespace CameraSharpView

{
    public delegate void RotateImageHandler(double _Degree);
}
