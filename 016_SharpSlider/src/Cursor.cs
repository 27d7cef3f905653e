/*
 * A draggable marker that reports its drag but never moves itself. A mouse press sets the captured
 * flag, records where inside the marker it was grabbed, and captures the mouse. Each later move
 * raises the bubbling CursorMoved event, and the button release raises CursorReleased. Each event
 * carries the marker's would-be left edge and its locator pixel in parent coordinates. The owner
 * must position the marker itself and store its time and latch state through the setters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SharpSlider
{
    /// <summary>
    /// This class is a graphical cursor used to mark a reference time.
    /// </summary>
    internal class Cursor : ChildSurface
    {
        //
        // void CursorMove(object sender, CursorEventArgs e);
        //
        public static readonly RoutedEvent CursorMovedEvent =
            EventManager.RegisterRoutedEvent("CursorMove", RoutingStrategy.Bubble, typeof(CursorMovedHandler), typeof(Cursor));
        public event CursorMovedHandler CursorMoved
        {
            add { AddHandler(CursorMovedEvent, value); }
            remove { RemoveHandler(CursorMovedEvent, value); }
        }


        //
        // void CursorReleasedHandler(object sender, CursorEventArgs e);
        //
        public static readonly RoutedEvent CursorReleasedEvent =
            EventManager.RegisterRoutedEvent("CursorReleased", RoutingStrategy.Bubble, typeof(CursorReleasedHandler), typeof(Cursor));
        public event CursorReleasedHandler CursorReleased
        {
            add { AddHandler(CursorReleasedEvent, value); }
            remove { RemoveHandler(CursorReleasedEvent, value); }
        }


        /// <summary>
        /// True only between a press on this marker and the matching release; owners read it
        /// through GetState to avoid moving the marker mid-drag.
        /// </summary>
        protected Boolean m_bState; // cursor captured state

        /// <summary>
        /// Grab offset inside the marker, subtracted from the parent-relative mouse position so the
        /// marker does not jump to put its left edge under the pointer.
        /// </summary>
        Point m_ClickPoint;
        long m_nTime; // reference time of the center of locator
        /// <summary>
        /// Stays 0 unless a derived class sets it; it is added to the left edge to give the locator
        /// pixel reported in events.
        /// </summary>
        protected int m_nLocator; // horizontal pixel offset of the locator center
        protected int m_nLocatorPos;  // zero based cursor position on resource level
        CursorLatchStates m_LatchState;




        public Cursor(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_bState = false;
            m_LatchState = CursorLatchStates.CURSOR_LATCH_NONE;
            m_nLocatorPos = 0;

            // Press, move and release are all handled by this instance, so the captured flag and
            // grab offset stay consistent across a drag.
            this.MouseDown += new MouseButtonEventHandler(Cursor_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(Cursor_MouseUp);
            this.MouseMove += new MouseEventHandler(Cursor_MouseMove);
        }



        //
        // Mouse Down, Mouse Move, Mouse Out, Mouse Up
        //
        protected virtual void Cursor_MouseDown(object sender, MouseButtonEventArgs e) {
            // Marking the press handled keeps it from bubbling to the parent's MouseDown handlers,
            // so a click on the marker does not also count as a click on the scale behind it.
            e.Handled = true;
            m_bState = true;

            // store touch point relative to cursor location
            m_ClickPoint = e.GetPosition(this);

            // capture mouse movements until button is Released
            CaptureMouse();
        }
        protected virtual void Cursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (m_bState) {
                // Cleared before the event args are built, so CursorReleased always reports a
                // state of false.
                m_bState = false;

                Point pos = e.GetPosition((IInputElement)(this.Parent));
                // Example: grabbed 5 px from its left edge and released at parent x 105 gives a
                // left edge of 100; with a locator of 11 the event reports 111.
                double x = pos.X - m_ClickPoint.X;

                CursorEventArgs args = new CursorEventArgs(m_bState, new Point(x, pos.Y - m_ClickPoint.Y),
                    (int)x + m_nLocator, CursorReleasedEvent, this);

                RaiseEvent(args);
            }

            // stop capturing mouse movements
            ReleaseMouseCapture();
        }
        protected virtual void Cursor_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (m_bState) {
                // Only moves during a drag raise events; hovering over the marker does nothing
                // beyond marking the event handled.
                Point pos = e.GetPosition((IInputElement)(this.Parent));

                double x = pos.X - m_ClickPoint.X;

                CursorEventArgs args = new CursorEventArgs(m_bState, new Point(x, pos.Y - m_ClickPoint.Y),
                    (int)x + m_nLocator, CursorMovedEvent, this);

                RaiseEvent(args);
            }
        }

        protected override void OnSizeSurface(Size size)
        {
            base.OnSizeSurface(size);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        public void SetTime(long nTime)
        {
            m_nTime = nTime;
        }

        public long GetTime()
        {
            return m_nTime;
        }

        public int GetLocator()
        {
            return m_nLocator;
        }

        public int GetLocatorPos()
        {
            return m_nLocatorPos;
        }

        public CursorLatchStates GetLatchState()
        {
            return m_LatchState;
        }

        public void SetLatchState(CursorLatchStates LatchState)
        {
            m_LatchState = LatchState;
        }

        public Boolean GetState()
        {
            return m_bState;
        }

    }
}
