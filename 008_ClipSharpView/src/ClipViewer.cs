using System;
using _torleLin;
using SharpView;

namespace ClipSharpView
{
    /// <summary>
    /// The viewer of one recorded clip behind the slider (016 AddClip).
    /// </summary>
    public class ClipViewer : ViewerBase
    {
        /// <summary>
        /// Called by the slider's clip source when the clip is added; the viewer shows the name
        /// of the computer that holds the clip. The diagnostics arguments are the source's own.
        /// </summary>
        public void AddClip(ISrcClip _SrcClip, Guid _ClipId, bool _DiagEnable, double _DiagParentId)
        {
            SetViewerText(_SrcClip.ComputerName);
        }
    }
}
