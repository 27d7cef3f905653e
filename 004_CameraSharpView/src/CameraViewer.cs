using System;
using System.Windows.Input;
using _torleLin;
using SharpView;

namespace CameraSharpView
{
    /// <summary>
    /// The viewer of one camera behind the slider (016 AddCamera). A double click asks for the
    /// live picture: the slider's camera source turns OnCameraViewerPropertyChanged into go-live.
    /// </summary>
    public class CameraViewer : ViewerBase
    {
        private Guid m_CameraId = Guid.Empty;

        public event CameraViewerEventHandler OnCameraViewerPropertyChanged;

        public CameraViewer()
        {
            MouseDoubleClick += new MouseButtonEventHandler(m_OnMouseDoubleClick);
        }

        /// <summary>
        /// Called by the slider's camera source when the camera is added; the viewer shows the
        /// engine's name. The diagnostics arguments are the source's own (diagnostics are off here).
        /// </summary>
        public void AddCamera(Engine _Engine, Guid _CameraId, bool _DiagEnable, double _DiagParentId)
        {
            m_CameraId = _CameraId;
            SetViewerText(_Engine.DisplayName);
        }

        private void m_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CameraViewerEventHandler Handler = OnCameraViewerPropertyChanged;
            if (Handler != null)
                Handler(this, new EventArgsCameraViewer(m_CameraId));
        }
    }
}
