using System;

namespace CameraSharpView

{
    /// <summary>
    /// Handlers receive the sender plus the viewer state, following the standard event pattern.
    /// </summary>
    public delegate void CameraViewerEventHandler(object sender, EventArgsCameraViewer e);

    public delegate void CameraViewerPropertyChanged(object sender, EventArgsCameraViewer e);

    /// <summary>
    /// Raised by CameraViewer when the user asks for the live picture; carries the camera shown.
    /// </summary>
    public class EventArgsCameraViewer : EventArgs
    {
        private Guid m_CameraId = Guid.Empty;
        internal EventArgsCameraViewer(Guid CameraId)
        {
            m_CameraId = CameraId;
        }
        public Guid CameraId
        {
            get { return m_CameraId; }
        }
    }

}
