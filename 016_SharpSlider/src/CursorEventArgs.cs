using System;
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Cursor Event handlers
    /// </summary>
    internal class CursorEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Position of the cursor's left edge in the parent, after subtracting the point where the
        /// mouse grabbed it.
        /// </summary>
        public Point m_TruePoint;
        /// <summary>
        /// Equals the left edge of the cursor plus its locator offset, so it marks where the
        /// locator center would be.
        /// </summary>
        public int m_Locator; // pixel coordinate of locator horizontal position
        public Boolean m_bState; // true if captured


        public CursorEventArgs(Boolean bState, Point pos, int Locator, RoutedEvent CursorEvent, object source)
            : base(CursorEvent, source)
        {
            m_TruePoint = pos;
            m_bState = bState;
            m_Locator = Locator;
        }
    }
}
