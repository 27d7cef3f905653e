/*
 * Event data wrapping a single enumROIZoom value, stored by the internal constructor and exposed
 * read-only afterwards.
 */
using CameraSharpView;
using SharpView;
using System;
using System.Windows;
namespace ClipSharpView
{
    public class EventArgsRegionOfInterestZoom: EventArgs
    {
        private enumROIZoom m_ROIZoom;
        internal EventArgsRegionOfInterestZoom(enumROIZoom ROIZoom)
        {
            m_ROIZoom = ROIZoom;
        }        
        public enumROIZoom ROIZoom
        {
            get { return m_ROIZoom; }
        }
    }
}
