/*
 * Declares region-of-interest status, zoom and zoom-toggle callback types, and an event argument
 * carrying one of four states.
 */
using System;
using System.Windows;
using ClipSharpView;

namespace CameraSharpView

{
    public delegate void RegionOfInterestStatusChangeHandler(EventArgsRegionOfInterest e);

    public delegate void RegionOfInterestZoomHandler(EventArgsRegionOfInterestZoom e);

    /// <summary>
    /// Takes no parameters, so handlers learn nothing about the toggle.
    /// </summary>
    public delegate void RegionOfInterestZoomToggleHandler();

		


    public enum enumRegionOfInterst { Begin, Complete, Cancel, Incomplete };

    public class EventArgsRegionOfInterest : EventArgs
    {
        private enumRegionOfInterst m_RegionOfInterestStatus;
        /// <summary>
        /// Internal, so only this assembly can create these arguments, and the status stays
        /// read-only afterwards.
        /// </summary>
        internal EventArgsRegionOfInterest(enumRegionOfInterst RegionOfInterestStatus)
        {
            m_RegionOfInterestStatus = RegionOfInterestStatus;
        }
        public enumRegionOfInterst RegionOfInterestStatus
        {
            get { return m_RegionOfInterestStatus; }
        }
    }

}
