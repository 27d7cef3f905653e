/*
 * Data path states: Unknown 0, Started 1, Stopped 2, sent as Int32.
 */
namespace _calnoTo.Camera
{
    public enum enumCameraDataPathState
    {
        Unknown = 0,
        Started,
        Stopped,
    }
}
