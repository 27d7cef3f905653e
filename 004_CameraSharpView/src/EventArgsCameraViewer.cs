namespace CameraSharpView

{
    /// <summary>
    /// Handlers receive the sender plus the viewer state, following the standard event pattern.
    /// </summary>
    public delegate void CameraViewerEventHandler(object sender, EventArgsCameraViewer e);

    public delegate void CameraViewerPropertyChanged(object sender, EventArgsCameraViewer e);

}
