/*
 * Routed event arguments carrying the main cursor's time and latch state; the routed event and its
 * source pass straight to RoutedEventArgs.
 */
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Cursor Event handlers
    /// </summary>
    internal class MainCursorEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Time with the time zone offset already removed, or -1 when the cursor is latched to
        /// either end.
        /// </summary>
        public long CursorTime;
        public CursorLatchStates CursorLatch;

        public MainCursorEventArgs(long _CursorTime, CursorLatchStates _CursorLatch, RoutedEvent _MainCursorEvent, object _source)
            : base(_MainCursorEvent, _source)
        {
            CursorTime = _CursorTime;
            CursorLatch = _CursorLatch;
        }
    }
}
