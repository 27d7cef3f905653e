/*
 * Event data carrying two Guid identifiers, a clip archive and a clip, set once at construction
 * and exposed through read-only properties.
 */
using SharpView;
using System;
using System.Windows;
namespace ClipSharpView
{
    public class EventArgsClipViewer:EventArgs
	{
        private Guid m_ClipArchiveId=Guid.Empty;
        private Guid m_ClipId=Guid.Empty;
		/// <summary>
		/// Internal, so only this assembly creates instances; values are stored as passed, so
		/// Guid.Empty comes through unchanged.
		/// </summary>
		internal EventArgsClipViewer(Guid ClipArchiveId,Guid ClipId)
        {
            m_ClipArchiveId = ClipArchiveId;
            m_ClipId = ClipId;
        }
        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }
        public Guid ClipId
        {
            get { return m_ClipId; }
        }
	}
}
