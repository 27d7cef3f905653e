/*
 * A time scale whose main cursor marks a reference time, with a latch control in each side margin
 * that can pin the cursor to that end. Cursor times are stored with m_nTimeZoneOffset included:
 * public getters and events subtract it and SetCursorTime adds it. The cursor is placed by latch
 * state. With no latch, its time maps to a pixel through the base class's m_GetPixelForTime. A low
 * latch puts its left edge at 4, and a high latch puts it at width minus margin plus 3. Clicks on
 * the scale, drags of the cursor and latch clicks all update the cursor and raise the bubbling
 * MainCursorMoved event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SharpSlider
{
    /// <summary>
    /// This class is an extended version of TimeScale that contains additional user interface
    /// artifacts, including a main cursor control (for reference time), and Left and Right Latch controls
    /// that together form a time boundary for the main cursor.
    /// </summary>
    internal class TimeScaleMain : TimeScale
    {


        //
        // void MainCursorMovedHandler(object sender, MainCursorEventArgs e);
        //
        public static readonly RoutedEvent MainCursorMovedEvent =
            EventManager.RegisterRoutedEvent("MainCursorMoved", RoutingStrategy.Bubble, 
                    typeof(MainCursorMovedHandler), typeof(TimeScaleMain));


        CursorMain m_Cursor;
        MainLatchLeft m_LatchLeft;
        MainLatchRight m_LatchRight;
        /// <summary>
        /// When true, clicks on the scale no longer move the cursor, but dragging the cursor itself
        /// still works because Cursor_CursorMoved does not check this flag.
        /// </summary>
        bool m_DisableMouseDown; // disable main timescale cursor operation.
    

        public TimeScaleMain(double SurfaceWidth, double SurfaceHeight, Brush brBackground, Brush brMajorTickMark)
            : base(SurfaceWidth, SurfaceHeight, brBackground, brMajorTickMark)
        {
            m_bShowMinorTickMarks = true;
            // The 27-pixel side margins are also the latch widths and the limits used to decide
            // when a dragged cursor enters a latch zone.
            m_nSideMargins = 27;

            m_LatchLeft = new MainLatchLeft(m_nSideMargins, SurfaceHeight);
            m_LatchLeft.SetLeft(0);
            m_LatchLeft.SetTop(0);
            Children.Add(m_LatchLeft);

            m_LatchRight = new MainLatchRight(m_nSideMargins, SurfaceHeight);
            m_LatchRight.SetLeft(SurfaceWidth - m_nSideMargins);
            m_LatchRight.SetTop(0);
            Children.Add(m_LatchRight);

            m_Cursor = new CursorMain(23, SurfaceHeight - 3);
            m_Cursor.SetTop(3);
            m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
            // The cursor starts at the high-latch pixel position while its state is no latch and
            // its time is still 0, until a resize, boundary change or SetCursorTime places it by
            // time.
            m_Cursor.SetLeft(GetWidth() - m_nSideMargins + 3);
            Children.Add(m_Cursor);

            m_Cursor.CursorMoved += new CursorMovedHandler(Cursor_CursorMoved);
            this.MouseDown += new MouseButtonEventHandler(TimeScaleMain_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(TimeScaleMain_MouseUp);
            this.MouseMove += new MouseEventHandler(TimeScaleMain_MouseMove);
            this.MouseLeave += new MouseEventHandler(TimeScaleMain_MouseLeave);
            m_LatchRight.LatchClick += new LatchClickHandler(LatchRight_LatchClick);
            m_LatchLeft.LatchClick += new LatchClickHandler(LatchLeft_LatchClick);
        }


        /// <summary>
        /// Routed event to notify of Main Cursor changes.
        /// </summary>
        public event MainCursorMovedHandler MainCursorMoved
        {
            add { AddHandler(MainCursorMovedEvent, value); }
            remove { RemoveHandler(MainCursorMovedEvent, value); }
        }



        protected override void OnSizeSurface(Size size)
        {
            base.OnSizeSurface(size);

            if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE) {
                // Subtracting the locator offset puts the cursor's marker line, not its left edge,
                // on the time's pixel.
                m_Cursor.SetLeft(m_GetPixelForTime(m_Cursor.GetTime()) - m_Cursor.GetLocator());
            } else if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_LOW) {
                m_Cursor.SetLeft(4);
            } else if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_HIGH) {
                m_Cursor.SetLeft(size.Width - m_nSideMargins + 3);
            }

            
            // The right latch is re-anchored to the new right edge; the left latch stays at 0.
            m_LatchRight.SetLeft(GetWidth() - m_nSideMargins);
        }

        // this is invoked from base.OnResourceSizeChange().
        // resource controls buffer and boundary changes.
        protected override void OnBoundaryTimesChanged(long nBeginTime, long nEndTime)
        {
            if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE) {

                // make sure cursor stays at the edge
                if (m_Cursor.GetTime() < nBeginTime) {
                    m_Cursor.SetTime(nBeginTime);
                } else if (m_Cursor.GetTime() > nEndTime) {
                    m_Cursor.SetTime(nEndTime);
                }

                // don't change this if the cursor has captured mouse input
                if (m_Cursor.GetState() == false) {
                    m_Cursor.SetLeft(m_GetPixelForTime(m_Cursor.GetTime()) - m_Cursor.GetLocator());
                }

            } else if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_LOW) {
                m_Cursor.SetLeft(4);
            } else if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_HIGH) {
                m_Cursor.SetLeft(GetWidth() - m_nSideMargins + 3);
            }
        }



        protected override void OnRender(DrawingContext dc)
        {
            // Rendering is skipped when the width is 0 or less.
            if (GetWidth() > 0) {
                base.OnRender(dc);
            }
        }


        /// <summary>
        /// TimeScaleMain_MouseDown: It is important toditch the mouse at this point if sliding the 
        /// main timescale becomes enabled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TimeScaleMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Disable main timescale cursor operation.
            if (!m_DisableMouseDown)
            {
                // A press on the cursor itself never reaches this handler, because the cursor
                // marks it handled and this handler is not registered for handled events.
                Point pt = e.GetPosition(this);
                // moves marker to current position
                if (m_Cursor.GetLatchState() != CursorLatchStates.CURSOR_LATCH_NONE) {
                    m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                }

                long nTime = m_GetTimeForPixel((int)pt.X);

                m_Cursor.SetTime(nTime);
                m_Cursor.SetLeft((int)pt.X - m_Cursor.GetLocator());
                // The event time has the time zone offset removed, matching GetCursorTime.
                RaiseEvent(new MainCursorEventArgs(nTime - m_nTimeZoneOffset, CursorLatchStates.CURSOR_LATCH_NONE, MainCursorMovedEvent, this));
                this.InvalidateVisual();
            }
        }
        protected virtual void TimeScaleMain_MouseUp(object sender, MouseButtonEventArgs e) { }
        protected virtual void TimeScaleMain_MouseMove(object sender, MouseEventArgs e) { }
        protected virtual void TimeScaleMain_MouseLeave(object sender, MouseEventArgs e) { }


        /// <summary>
        /// Cursor Callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Cursor_CursorMoved(object sender, CursorEventArgs e)
        {
            e.Handled = true;

            // The locator pixel picks one of three zones: with a width of 500, below 27 is the
            // left margin, above 473 is the right margin, and anything else is the scale.
            if (e.m_Locator < m_nSideMargins) {
                if (m_LatchLeft.GetEnable()) {
                    // line up with left scale boundary
                    m_Cursor.SetLeft(4);

                    if (m_Cursor.GetLatchState() != CursorLatchStates.CURSOR_LATCH_LOW) {
                        m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_LOW);

                        // Raised only when the cursor first becomes latched low, so further drags
                        // inside the margin send no repeated events.
                        RaiseEvent(new MainCursorEventArgs(-1, CursorLatchStates.CURSOR_LATCH_LOW, MainCursorMovedEvent, this));
                    }

                } else {
                    // With the left latch disabled, the cursor is held at the earliest time with
                    // its locator on the margin edge, and no event is raised.
                    long nEarliest = m_nBeginTime;

                    m_Cursor.SetTime(nEarliest);

                    m_Cursor.SetLeft(m_nSideMargins - m_Cursor.GetLocator());
                }
            } else if (e.m_Locator > GetWidth() - m_nSideMargins) {
                if (m_LatchRight.GetEnable()) {

                    m_Cursor.SetLeft(GetWidth() - m_nSideMargins + 3);

                    if (m_Cursor.GetLatchState() != CursorLatchStates.CURSOR_LATCH_HIGH) {
                        m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_HIGH);

                        RaiseEvent(new MainCursorEventArgs(-1, CursorLatchStates.CURSOR_LATCH_HIGH, MainCursorMovedEvent, this));
                    }
                } else {
                    long nLatest = m_nEndTime;

                    m_Cursor.SetTime(nLatest);

                    m_Cursor.SetLeft(GetWidth() - m_nSideMargins - m_Cursor.GetLocator());
                }
            } else {
                if (m_Cursor.GetLatchState() != CursorLatchStates.CURSOR_LATCH_NONE) {
                    m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                }

                // The reported left edge already has the grab offset removed, so the cursor
                // follows the pointer while its time comes from the locator pixel.
                m_Cursor.SetLeft(e.m_TruePoint.X);

                long nTime = m_GetTimeForPixel(e.m_Locator);

                m_Cursor.SetTime(nTime);

                // Raised on every move inside the scale, so listeners receive a continuous stream
                // of times during a drag.
                RaiseEvent(new MainCursorEventArgs(nTime - m_nTimeZoneOffset, CursorLatchStates.CURSOR_LATCH_NONE, 
                    MainCursorMovedEvent, this));
            }

            // repaint
            this.InvalidateVisual();
        }



        protected void LatchRight_LatchClick(object sender, RoutedEventArgs e)
        {
            m_Cursor.SetLeft(GetWidth() - m_nSideMargins + 3);
            m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_HIGH);

            // Unlike a drag, a latch click raises the event every time, even if the cursor was
            // already latched high.
            RaiseEvent(new MainCursorEventArgs(-1, CursorLatchStates.CURSOR_LATCH_HIGH, MainCursorMovedEvent, this));

            this.InvalidateVisual();
        }



        protected void LatchLeft_LatchClick(object sender, RoutedEventArgs e)
        {
            m_Cursor.SetLeft(4);
            m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_LOW);

            RaiseEvent(new MainCursorEventArgs(-1, CursorLatchStates.CURSOR_LATCH_LOW, MainCursorMovedEvent, this));

            this.InvalidateVisual();
        }

        //
        // Main Cursor Methods
        //

        public bool DisableMouseDown
        {
            get
            {
                return m_DisableMouseDown;
            }
            set
            {
                m_DisableMouseDown = value;
            }
        }

        public CursorLatchStates GetLatchState()
        {
            return m_Cursor.GetLatchState();
        }


        /// <summary>
        /// Setting no latch leaves the cursor where it was and raises no event; it is placed by
        /// time on the next resize, boundary change or SetCursorTime.
        /// </summary>
        public void SetLatchState(CursorLatchStates LatchState)
        {
            if (LatchState == CursorLatchStates.CURSOR_LATCH_HIGH) {
                m_Cursor.SetLeft(GetWidth() - m_nSideMargins + 3);

            } else if (LatchState == CursorLatchStates.CURSOR_LATCH_LOW) {
                m_Cursor.SetLeft(4);
            }
            m_Cursor.SetLatchState(LatchState);
        }


        public long GetCursorTime()
        {
            return m_Cursor.GetTime() - m_nTimeZoneOffset;
        }


        public void SetCursorTime(long nTime)
        {
            // Calls made during a drag are ignored completely, so outside updates cannot pull the
            // cursor away from the pointer.
            if (m_Cursor.GetState() == false) // if not currently dragging
            {
                nTime += m_nTimeZoneOffset;
                // The time is stored even while latched, but the cursor only moves when it is not
                // latched.
                m_Cursor.SetTime(nTime);

                if (m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE) {
                    m_Cursor.SetLeft(m_GetPixelForTime(nTime) - m_Cursor.GetLocator());

                    // repaint
                    this.InvalidateVisual();
                }
            }
        }


        //
        // Left and Right Cursor
        //
        public void EnableLatchHigh(Boolean bEnable)
        {
            // Only a change in the enable state has any effect; repeating the same value does
            // nothing.
            if(bEnable != m_LatchRight.GetEnable()) {
                m_LatchRight.SetEnable(bEnable);

                // Disabling the latch the cursor rests on releases it to the end time; its pixel
                // position follows on the next resize or boundary change.
                if (bEnable == false && m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_HIGH) {
                    m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                    m_Cursor.SetTime(m_nEndTime);
                }
            }
        }


        public Boolean GetLatchHighEnable()
        {
            return m_LatchRight.GetEnable();
        }


        public void EnableLatchLow(Boolean bEnable)
        {
            if(bEnable != m_LatchLeft.GetEnable()) {
                m_LatchLeft.SetEnable(bEnable);

                if (bEnable == false && m_Cursor.GetLatchState() == CursorLatchStates.CURSOR_LATCH_LOW) {
                    m_Cursor.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                    m_Cursor.SetTime(m_nBeginTime);
                }
                this.InvalidateVisual();
            }
        }


        //
        // Buffer and Boundary methods
        //
        public void GetBoundaryTimes(out long BeginTime, out long EndTime)
        {
            // Both boundaries are returned with the time zone offset removed, in the same frame as
            // GetCursorTime and the event times.
            BeginTime = m_nBeginTime - m_nTimeZoneOffset;
            EndTime = m_nEndTime - m_nTimeZoneOffset;
        }




        internal void BufferEnableSet(bool _Enable)
        {
            m_BufferEnable = _Enable;
            // Each enable or disable restarts progress at 0.
            m_BufferPercentComplete = 0;

            string dtxt = string.Format("TimeScaleMain::BufferEnableSet() BufferEnable = {0}, PercentComplete = {1}"
                , m_BufferEnable.ToString(), m_BufferPercentComplete);
            System.Diagnostics.Trace.WriteLine(dtxt);
            this.InvalidateVisual();
        }
        internal void BufferPercentCompleteSet(double _PercentComplete)
        {
            // The incoming percentage becomes a fraction, e.g. 45 becomes 0.45.
            m_BufferPercentComplete = (double)_PercentComplete * 0.01;
            this.InvalidateVisual();
        }
    }
}
