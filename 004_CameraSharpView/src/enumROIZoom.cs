/*
 * Enumerates two zoom directions, ZoomIn and ZoomOut, as a plain value.
 */
namespace CameraSharpView

{
	public enum enumROIZoom { ZoomIn, ZoomOut };

}
