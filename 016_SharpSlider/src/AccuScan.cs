/*
 * Implements a two-track variable-speed slider drawn as a panel: a lower cursor that springs back
 * to center when released, and an upper grip that stays where it is left and drives the lower
 * cursor through the same move handler. ChildSurface supplies the layout, placing each child at
 * its own stored rectangle and calling OnSizeSurface when the arranged size changes, which
 * AccuScan uses to re-center both cursors. AccuScanCursor_CursorMoved clamps the position, picks a
 * bar index from the distance to the center, checks the step against an optional invalid limit and
 * raises the bubbling AccuScanChange event with the signed step. Release, grip focus loss, Stop
 * and limit changes set the step to zero or lower it, and two 20 ms timers animate the cursors
 * back to center. OnRender draws the speed bars from the shared index and limit fields.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

namespace SharpSlider
{
    /// <summary>
    /// Routed event data carrying the signed step chosen by AccuScan; reverse steps are table
    /// entries negated.
    /// </summary>
    class AccuScanEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Zero is raised whenever motion stops, including on a resize while moving.
        /// </summary>
        public Int32 StepOffset;
        public AccuScanEventArgs(Int32 _StepOffset, RoutedEvent AccuScanEvent, object source) :
            base(AccuScanEvent, source)
        {
            StepOffset = _StepOffset;
        }
    }
    /// <summary>
    /// Panel that lays out children by explicit rectangle rather than by measurement: each child
    /// carries its own position and size, and ArrangeOverride places it there.
    /// </summary>
    class ChildSurface : Panel
    {
        /// <summary>
        /// Top-left corner the parent's ArrangeOverride uses; starts at (1,1).
        /// </summary>
        Point m_Position;     // The ChildSurface position
        /// <summary>
        /// Size the parent arranges this surface at; the setters only store it, so changes show at
        /// the next arrange pass.
        /// </summary>
        Size m_Size;      // Requested ChildSurface size
        /// <summary>
        /// Starts at (2,2) so that a first arrange at any other size counts as a change and
        /// triggers OnSizeSurface.
        /// </summary>
        Size m_LastSize;  // Surface size (excluding scrollbars)
        public ChildSurface(double SurfaceWidth, double SurfaceHeight)
        {
            Focusable = true;
            m_Position = new Point(1, 1);
            m_Size = new Size(SurfaceWidth, SurfaceHeight);
            m_LastSize = new Size(2, 2);
        }
        public double GetLeft()
        {
            return m_Position.X;
        }
        public double GetTop()
        {
            return m_Position.Y;
        }
        public void SetLeft(double dLeft)
        {
            m_Position.X = dLeft;
        }
        public void SetTop(double dTop)
        {
            m_Position.Y = dTop;
        }
        public double GetWidth()
        {
            return m_Size.Width;
        }
        public double GetHeight()
        {
            return m_Size.Height;
        }
        public void SetWidth( double dWidth)
        {
            m_Size.Width = dWidth;
        }
        public void SetHeight( double dHeight)
        {
            m_Size.Height = dHeight;
        }
        public void SetRectangle( Rect rctSurface)
        {
            m_Position = rctSurface.Location;
            m_Size = rctSurface.Size;
        }
        /// <summary>
        /// Hit-tests against the surface's position combined with its last arranged size, not its
        /// requested size; before that surface is first arranged the rectangle is only 2 by 2.
        /// </summary>
        protected bool IsPtInChildRect(ChildSurface surface, Point pt)
        {
            Rect PtRect;
            PtRect = new Rect(surface.m_Position, surface.m_LastSize);
            return (PtRect.Contains(pt));
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {

            // The size check runs before the children are arranged, so OnSizeSurface can
            // reposition them and the loop below uses the new rectangles in the same pass.
            if (!arrangeSize.Equals( m_LastSize))
            {
                m_LastSize = arrangeSize;
                OnSizeSurface(arrangeSize);
            }
            // The foreach cast requires every child to be a ChildSurface; any other element type
            // would throw InvalidCastException here.
            foreach (ChildSurface child in Children)
            {
                child.Arrange(new Rect(child.m_Position, child.m_Size));
            }
            // Returns the full offered size, so the panel fills whatever space it is given.
            return arrangeSize;
        }
        // called when the surface size changes
        protected virtual void OnSizeSurface(Size size)
        {
        }
        // called only if the surface is invalidated
        protected override void OnRender(DrawingContext dc)
        {
        }
    }
    /// <summary>
    /// The top third of the surface holds the grip track and the rest holds the spring-loaded
    /// cursor and the colored speed bars that grow outward from the center.
    /// </summary>
    class AccuScan : ChildSurface {
        #region accuscan_event
        /// <summary>
        /// Bubbling strategy lets any container above the control handle step changes without a
        /// reference to it.
        /// </summary>
        public static readonly RoutedEvent AccuScanChangeEvent =
    EventManager.RegisterRoutedEvent("AccuScanChange", RoutingStrategy.Bubble,
    typeof(AccuScanChangeHandler), typeof(AccuScan));

        public event AccuScanChangeHandler AccuScanChange
        {
            add { AddHandler(AccuScanChangeEvent, value); }
            remove { RemoveHandler(AccuScanChangeEvent, value); }
        }
        #endregion  // event

        /// <summary>
        /// Speed levels on each side of the center; sizes the step table and all three brush arrays
        /// and divides each half width into equal bars.
        /// </summary>
        const int NUM_STEP_SIZES = 12;
        /// <summary>
        /// Pixels around the center within which the cursor counts as stopped.
        /// </summary>
        const int SIZE_DEAD_SPACE = 5;
        /// <summary>
        /// Step magnitudes per level, filled by SetFrameRate; the index is the bar number counted
        /// outward from the center.
        /// </summary>
        int[] m_StepArray;
        Pen m_penBlack;
        Pen m_penGray;
        Pen m_penDarkGray;
        Color m_clrBackLight;
        Color m_clrBackDark;
        LinearGradientBrush m_brBackground;
        /// <summary>
        /// Track split is the y dividing grip and cursor tracks, center is the zero-speed x,
        /// deflections are lefts relative to center scaled by center minus 2, and the spring steps
        /// are per-tick moves for the timers.
        /// </summary>
        double m_dTrackSplit, m_dCenter, m_CursorDeflection, m_GripDeflection, m_dSpringStep, m_dGripSpringStep;
        /// <summary>
        /// Step is the signed value last raised and AccuIndex its table index; CursorIndex is the
        /// bar under the cursor and can run past AccuIndex when a step is refused by the limit.
        /// </summary>
        int m_nAccuStep, m_nAccuIndex, m_nCursorIndex;
        DispatcherTimer m_SpringBackTimer, m_GripSpringBackTimer;
        uint m_nFrameRate;
        /// <summary>
        /// Positive values bar forward steps at or above it, negative values bar reverse steps at
        /// or below it, and 0 means no limit.
        /// </summary>
        int m_InvalidStepSize;
        SolidColorBrush[] m_StepBrushes, m_InvalidBrushes, m_InActiveStepBrushes;
        AccuScanCursor m_AccuScanCursor;
        AccuScanCursorGrip m_CursorGrip;

        /// <summary>
        /// Hides the element's own enabled flag and forwards to the lower cursor only, so the panel
        /// and grip are unaffected; used to grey out the cursor while a step is refused.
        /// </summary>
        public bool IsEnabled {
            get { return m_AccuScanCursor.IsEnabled; }
            set {
                if (m_AccuScanCursor.IsEnabled != value) {
                    m_AccuScanCursor.IsEnabled = value;
                }
            }
        }
        /// <summary>
        /// Read from the lower cursor; assignments are ignored.
        /// </summary>
        public bool CursorState
        {
            get { return m_AccuScanCursor.CursorState; }
            set { }
        }
        /// <summary>
        /// Read from the grip; assignments are ignored.
        /// </summary>
        public bool GripCursorState
        {
            get { return m_CursorGrip.CursorState; }
            set { }
        }

        /// <summary>
        /// Positions here use width / 2 - 6 as the center until the first arrange pass calls
        /// OnSizeSurface, which recomputes it as width / 2.
        /// </summary>
        public AccuScan(double SurfaceWidth, double SurfaceHeight) : base(SurfaceWidth, SurfaceHeight)
        {
            // Setup for SpringBack on release of Cursor
            m_SpringBackTimer = new DispatcherTimer();
            m_SpringBackTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);  // 50 frames/sec
            m_SpringBackTimer.Tick += new EventHandler(SpringBackTimer_Tick);
            m_GripSpringBackTimer = new DispatcherTimer();
            m_GripSpringBackTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);  // 50 frames/sec
            m_GripSpringBackTimer.Tick += new EventHandler(GripSpringBackTimer_Tick);
            m_CursorDeflection = 0.0;
            m_GripDeflection = 0.0;
            m_nAccuStep = 0;
            m_nAccuIndex = 0;
            m_nCursorIndex = 0;
            m_InvalidStepSize = 0;

            // Top 33% of the height is the grip track; a height of 30 gives a split at 9.9.
            m_dTrackSplit = SurfaceHeight * 0.33;
            // The table and brush arrays must exist before SetFrameRate and OnRender use them.
            m_StepArray = new Int32[NUM_STEP_SIZES];
            m_SetupBrushArray();
            m_dCenter = SurfaceWidth / 2 - 6;
            m_penBlack = new Pen(Brushes.Black, 1);
            m_penGray = new Pen(Brushes.LightGray, 1);
            m_penDarkGray = new Pen(Brushes.Gray, 1);
            m_clrBackLight = Color.FromArgb(255, 255, 255, 255);
            m_clrBackDark = Color.FromArgb(255, 220, 220, 220);
            m_brBackground = new LinearGradientBrush();
            m_brBackground.StartPoint = new Point(.5, 0);
            m_brBackground.EndPoint = new Point(.5, 1);
            m_brBackground.GradientStops.Add(new GradientStop(m_clrBackLight, 0));
            m_brBackground.GradientStops.Add(new GradientStop(m_clrBackDark, 1));

            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(AccuScan_MouseDown);
            this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(AccuScan_MouseUp);

            // Setup the Cursor
            m_AccuScanCursor = new AccuScanCursor(14, SurfaceHeight - m_dTrackSplit - 4);
            // Puts the cursor's locator offset on the center line.
            m_AccuScanCursor.SetLeft(m_dCenter - m_AccuScanCursor.GetLocator());
            m_AccuScanCursor.SetTop(m_dTrackSplit + 2);
            m_AccuScanCursor.ToolTip = "Accu-Scan: variable speed playback";
            Children.Add(m_AccuScanCursor);
            m_AccuScanCursor.CursorMoved += new CursorMovedHandler(AccuScanCursor_CursorMoved);
            m_AccuScanCursor.CursorReleased += new CursorReleasedHandler(AccuScanCursor_CursorReleased);

            m_CursorGrip = new AccuScanCursorGrip(14, m_dTrackSplit - 3);
            m_CursorGrip.SetLeft(m_dCenter - m_CursorGrip.GetLocator());
            m_CursorGrip.SetTop(2);
            m_CursorGrip.ToolTip = "Accu-Scan: 'hands free' variable speed playback";
            Children.Add(m_CursorGrip);
            // Grip moves feed the same speed logic as the cursor, but its release handler does
            // nothing, so the grip holds its speed until it loses focus or Stop is called.
            m_CursorGrip.CursorMoved += new CursorMovedHandler(CursorGrip_CursorMoved);
            m_CursorGrip.CursorReleased += new CursorReleasedHandler(CursorGrip_CursorReleased);
            // Losing focus is what returns the grip to center.
            m_CursorGrip.LostFocus += new RoutedEventHandler(CursorGrip_LostFocus);

            // The rate field starts at 0, so this call always fills the table: with 1750 the
            // levels are 1, 2, 4, 8, 16, 20, 175, 437, 875, 1312, 1750 and 17500.
            SetFrameRate(1750);
            // Uses the left edge, not the locator, so a centered cursor gives minus the locator
            // divided by center minus 2 rather than 0.
            m_CursorDeflection = (m_AccuScanCursor.GetLeft() - m_dCenter) / (m_dCenter - 2);
        }
        // Build the brush arrays used for drawing the speed bar.
        void m_SetupBrushArray()
        {
            int j;
            Byte rg, rr;
            Byte RG_START = 20;
            Byte RG_END = 50;
            Byte RR_START = 80;
            Byte RR_END = 250;

            m_StepBrushes = new SolidColorBrush[NUM_STEP_SIZES];
            rg = RG_START;
            rr = RR_START;
            // Integer division truncates: (50 - 20) / 12 = 2 and (250 - 80) / 12 = 14, so red runs
            // 20 to 42 and green 80 to 234 over the 12 levels, inside a byte.
            Byte rgInc = (byte) ((RG_END - RG_START) / NUM_STEP_SIZES);
            Byte rrInc = (byte) ((RR_END - RR_START) / NUM_STEP_SIZES);
            for (j = 0; j < NUM_STEP_SIZES; j++)
            {
                // rg feeds the red channel and rr the green channel; blue stays 1.
                m_StepBrushes[j] = new SolidColorBrush(Color.FromArgb(255, rg, rr, (byte)1));
                rg += rgInc;
                rr += rrInc;
            }
            m_InvalidBrushes = new SolidColorBrush[NUM_STEP_SIZES];
            RG_START = 80;
            RG_END = 250;
            RR_START = 20;
            RR_END = 50;
            // Same ramp with red and green swapped for bars at or past the limit: red 80 to 234,
            // green 20 to 42.
            rgInc = (byte)((RG_END - RG_START) / NUM_STEP_SIZES);
            rrInc = (byte)((RR_END - RR_START) / NUM_STEP_SIZES);
            rg = RG_START;
            rr = RR_START;
            for (j = 0; j < NUM_STEP_SIZES; j++)
            {
                m_InvalidBrushes[j] = new SolidColorBrush(Color.FromArgb(255, rg, rr, (byte)1));
                rg += rgInc;
                rr += rrInc;
            }
            m_InActiveStepBrushes = new SolidColorBrush[NUM_STEP_SIZES];
            RG_START = 250;
            RR_START = 160;
            // (250 - 160) / 12 = 7, so the grays run 160 to 237, lightening outward from the
            // center.
            rgInc = (byte)((RG_START - RR_START) / NUM_STEP_SIZES);
            rg = rr = RR_START;
            for (j = 0; j < NUM_STEP_SIZES; j++)
            {
                m_InActiveStepBrushes[j] = new SolidColorBrush(Color.FromArgb(255, rr, rr, rr));
                rr += rgInc;
            }
        }
        /// <summary>
        /// Recomputes center and split from the arranged size and snaps both cursors to the center
        /// without animation, so any active step is reset.
        /// </summary>
        protected override void OnSizeSurface(Size size)
        {
            m_dCenter = size.Width / 2;
            m_dTrackSplit = size.Height * 0.33;

            m_AccuScanCursor.SetTop(m_dTrackSplit + 2);
            m_AccuScanCursor.SetHeight(size.Height - m_dTrackSplit - 4);
            m_AccuScanCursor.SetLeft(m_dCenter - m_AccuScanCursor.GetLocator());

            m_CursorGrip.SetTop(2);
            m_CursorGrip.SetHeight(m_dTrackSplit - 4);
            m_CursorGrip.SetLeft(m_dCenter - m_CursorGrip.GetLocator());
            // Raised only on a real change, so resizing while stopped emits no event.
            if (m_nAccuStep != 0)
            {
                m_nAccuStep = 0;
                RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
            }
        }
        /// <summary>
        /// Draws in layers: background, gray bars on both sides, colored bars from the center up to
        /// the cursor, then the grip track and outlines. With width 300 the center is 150, bars are
        /// spaced 12.5 px apart and drawn 13.5 wide.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Int32 j;
            double d;
            SolidColorBrush solidBrush;
            // Width is one more than the spacing so neighbouring bars overlap and leave no gaps.
            Rect rectBar = new Rect(0, (m_dTrackSplit + 2), (m_dCenter / NUM_STEP_SIZES) + 1,
                GetHeight() - m_dTrackSplit - 4);
            double dCursorCenter = m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator();

            dc.DrawRoundedRectangle(m_brBackground, m_penBlack, new Rect(0, 0, GetWidth(), GetHeight()),
            3, 3);
            for (j = 0; j < NUM_STEP_SIZES; j++) {
                solidBrush = m_InActiveStepBrushes[j];
                rectBar.X = m_dCenter + j * (m_dCenter / NUM_STEP_SIZES);
                dc.DrawRectangle(solidBrush, null, rectBar);
                // Mirror bar on the left, offset by its own width so bar 0 ends at the center.
                rectBar.X = m_dCenter - (j * (m_dCenter / NUM_STEP_SIZES)) - rectBar.Width;
                dc.DrawRectangle(solidBrush, null, rectBar);
            }

            // Inside the dead space no colored bars are drawn, matching the zero step set by the
            // move handler.
            if (Math.Abs(dCursorCenter - m_dCenter) >= SIZE_DEAD_SPACE)
            {
                // Goes up to the bar under the cursor even when the raised step stopped short at
                // the limit; those outer bars get the invalid brushes.
                for (j = 0; j <= m_nCursorIndex; j++)
                {
                    rectBar.X = (dCursorCenter > m_dCenter) ? m_dCenter + j * (m_dCenter / NUM_STEP_SIZES) :
                        m_dCenter - (j * (m_dCenter / NUM_STEP_SIZES)) - rectBar.Width;
                    if (dCursorCenter > m_dCenter)
                    {
                        solidBrush = (m_InvalidStepSize > 0 && m_StepArray[j] >= m_InvalidStepSize) ?
                            m_InvalidBrushes[j] : m_StepBrushes[j];
                        // The last bar is cut at the cursor center: center 150, cursor center 190
                        // and bar 3 starting at 187.5 leave width 2.5.
                        if (rectBar.X + rectBar.Width > dCursorCenter)
                        {
                            rectBar.Width = (dCursorCenter - rectBar.X) > 0 ? dCursorCenter - rectBar.X :
                                0;
                        }
                    }
                    else
                    {
                        // Reverse side compares the negated step with the negative limit; limit
                        // -100 marks steps 175 and up.
                        solidBrush = (m_InvalidStepSize < 0 && m_StepArray[j] * -1 <= m_InvalidStepSize) ?
                            m_InvalidBrushes[j] : m_StepBrushes[j];
                        // On the left the bar keeps its right end and is trimmed to start at the
                        // cursor center.
                        if (rectBar.X < dCursorCenter)
                        {
                            d = rectBar.X + rectBar.Width;
                            rectBar.X = dCursorCenter;
                            rectBar.Width = (d - rectBar.X) > 0 ? d - rectBar.X : 0;
                        }
                    }
                    dc.DrawRectangle(solidBrush, null, rectBar);
                }
            }
            // Fills the grip track with the lightest gray.
            solidBrush = m_InActiveStepBrushes[NUM_STEP_SIZES - 1];
            dc.DrawRectangle(solidBrush, null, new Rect(0, 0, GetWidth(), m_dTrackSplit));
            // Outline is drawn again after the fills so they cannot cover it.
            dc.DrawRoundedRectangle(null, m_penBlack, new Rect(0, 0, GetWidth(), GetHeight()),
            3, 3);
            dc.DrawLine(m_penBlack, new Point(0, m_dTrackSplit), new Point(GetWidth() - 0, m_dTrackSplit));
        }
        protected void AccuScan_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Only acts when the grip is off center; the lower cursor is stopped and returned as well
        /// unless its GetState returns true.
        /// </summary>
        protected void CursorGrip_LostFocus(object sender, RoutedEventArgs e)
        {
            if (m_dCenter - (m_CursorGrip.GetLeft() + m_CursorGrip.GetLocator()) != 0)
            {
                if (!m_AccuScanCursor.GetState())
                {
                    m_nAccuStep = 0;
                    RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                    m_SpringBackAccuScanCursor();
                }
                m_SpringBackCursorGrip();
            }
        }
        protected void AccuScan_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        protected void AccuScan_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        /// <summary>
        /// Clamps the grip to 2 px inside each edge, moves it, then passes the same event on so the
        /// lower cursor follows and sets the speed.
        /// </summary>
        protected void CursorGrip_CursorMoved(object sender, CursorEventArgs e)
        {
            if (e.m_TruePoint.X < 2)
            {
                e.m_TruePoint.X = 2;
            }
            else if (e.m_TruePoint.X > GetWidth() - 2 - m_CursorGrip.GetWidth())
            {
                e.m_TruePoint.X = GetWidth() - 2 - m_CursorGrip.GetWidth();
            }
            m_CursorGrip.SetLeft(e.m_TruePoint.X);

            m_GripDeflection = (e.m_TruePoint.X - m_dCenter) / (m_dCenter - 2);

            // e is shared, so the already clamped X is clamped again for the lower cursor's width.
            AccuScanCursor_CursorMoved(sender, e);
        }
        protected void CursorGrip_CursorReleased(object sender, CursorEventArgs e)
        {
        }
        /// <summary>
        /// Turns a cursor position into a step: clamp, move, find the bar index from the locator
        /// distance, then raise the step if it changed and is allowed.
        /// </summary>
        protected void AccuScanCursor_CursorMoved(object sender, CursorEventArgs e)
        {
            if (e.m_TruePoint.X < 2)
            {
                e.m_TruePoint.X = 2;
            }
            else if (e.m_TruePoint.X > GetWidth() - 2 - m_AccuScanCursor.GetWidth())
            {
                e.m_TruePoint.X = GetWidth() - 2 - m_AccuScanCursor.GetWidth();
            }
            m_AccuScanCursor.SetLeft(e.m_TruePoint.X);

            m_CursorDeflection = (e.m_TruePoint.X - m_dCenter) / (m_dCenter - 2);

            // Distance is measured from the locator point, not the left edge.
            double dDistance2Center = Math.Abs((e.m_TruePoint.X + m_AccuScanCursor.GetLocator()) - m_dCenter);

            if (dDistance2Center > SIZE_DEAD_SPACE)
            {
                // Whole bars from the center: with center 150 each bar is 12.5 px, so distance 40
                // gives index 3 and step 8 with the default table.
                m_nCursorIndex = (Int32)(dDistance2Center / (m_dCenter / NUM_STEP_SIZES));
                // Direction comes from e.m_Locator compared with the center.
                int nAccuStep = (e.m_Locator > m_dCenter) ? m_StepArray[m_nCursorIndex] : m_StepArray[m_nCursorIndex] * -1;
                if (nAccuStep != m_nAccuStep)
                {
                    // Allowed with no limit, below a positive limit or above a negative one; with
                    // limit 500, step 437 passes and 875 is refused, while reverse steps pass a
                    // positive limit.
                    if (m_InvalidStepSize == 0 || (m_InvalidStepSize > 0 && nAccuStep < m_InvalidStepSize) ||
                        (m_InvalidStepSize < 0 && nAccuStep > m_InvalidStepSize))
                    {
                        m_nAccuIndex = m_nCursorIndex;
                        m_nAccuStep = nAccuStep;
                        RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                        IsEnabled = true;
                    }
                    else
                    {
                        // A refused step leaves the raised step and its index at the last allowed
                        // values and only greys out the cursor.
                        IsEnabled = false;
                    }
                }
            }
            else
            {
                // Dead zone, make sure no motion
                m_nCursorIndex = m_nAccuIndex = 0;
                // Stop is raised once on entering the dead zone, not on every move inside it.
                if (m_nAccuStep != 0)
                {
                    m_nAccuStep = 0;
                    Trace.WriteLine(String.Format("SharpSlider: STOP"));
                    RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                }
            }
            // InvalidateVisual also forces a layout pass, so ArrangeOverride moves the cursor to
            // its new left before the redraw.
            InvalidateVisual();
        }
        /// <summary>
        /// Splits the offset into six equal moves: an offset of 60 gives moves of 10 and a snap on
        /// the sixth tick, about 120 ms; nothing starts when already centered.
        /// </summary>
        protected void m_SpringBackAccuScanCursor()
        {
            if (m_dCenter - (m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator()) != 0)
            {
                m_dSpringStep = (m_dCenter - (m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator())) / 6;
                m_SpringBackTimer.Start();
            }
        }
        /// <summary>
        /// Same six-move animation for the grip.
        /// </summary>
        protected void m_SpringBackCursorGrip()
        {
            if (m_dCenter - (m_CursorGrip.GetLeft() + m_CursorGrip.GetLocator()) != 0)
            {
                m_dGripSpringStep = (m_dCenter - (m_CursorGrip.GetLeft() + m_CursorGrip.GetLocator())) / 6;
                m_GripSpringBackTimer.Start();
            }
        }
        /// <summary>
        /// Raises zero on every release, even when the step was already zero, then animates the
        /// cursor home.
        /// </summary>
        protected void AccuScanCursor_CursorReleased(object sender, CursorEventArgs e)
        {
            m_nAccuStep = 0;
            RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
            m_SpringBackAccuScanCursor();
        }
        /// <summary>
        /// Snaps exactly to the center once the remaining distance is no larger than one move, so
        /// the grip never overshoots.
        /// </summary>
        protected void GripSpringBackTimer_Tick(object sender, EventArgs e)
        {
            if (Math.Abs(m_CursorGrip.GetLeft() + m_CursorGrip.GetLocator() - m_dCenter) <= Math.Abs(m_dGripSpringStep))
            {
                m_CursorGrip.SetLeft(m_dCenter - m_CursorGrip.GetLocator());
                m_GripSpringBackTimer.Stop();
            }
            else
            {
                m_CursorGrip.SetLeft(m_CursorGrip.GetLeft() + m_dGripSpringStep);
            }
            // Only the deflection is updated; no step event is raised during the animation.
            m_GripDeflection = (m_CursorGrip.GetLeft() - m_dCenter) / (m_dCenter - 2);
            InvalidateVisual();
        }
        /// <summary>
        /// When the lower cursor arrives it is re-enabled, clearing any grey-out left by a refused
        /// step.
        /// </summary>
        protected void SpringBackTimer_Tick(object sender, EventArgs e)
        {
            if (Math.Abs(m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator() - m_dCenter) <= Math.Abs(m_dSpringStep))
            {
                m_AccuScanCursor.SetLeft(m_dCenter - m_AccuScanCursor.GetLocator());
                m_SpringBackTimer.Stop();
                if (!IsEnabled)
                {
                    IsEnabled = true;
                }
            }
            else
            {
                m_AccuScanCursor.SetLeft(m_AccuScanCursor.GetLeft() + m_dSpringStep);
            }

            double dDistance2Center = Math.Abs((m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator()) - m_dCenter);
            // Keeps the bar index in line with the animation so OnRender shrinks the colored bars
            // as the cursor returns, without raising any step event.
            m_nCursorIndex = (Int32)(dDistance2Center / (m_dCenter / NUM_STEP_SIZES));
            m_CursorDeflection = (m_AccuScanCursor.GetLeft() - m_dCenter) / (m_dCenter - 2);
            InvalidateVisual();
        }
        /// <summary>
        /// Rebuilds the table only when the rate changes: six fixed levels, then fractions and
        /// multiples of the rate truncated to int; 3000 gives 300, 750, 1500, 2250, 3000 and 30000.
        /// </summary>
        public void SetFrameRate(UInt32 FrameRate)
        {
            if (m_nFrameRate != FrameRate)
            {
                m_nFrameRate = FrameRate;
                m_StepArray[0] = 1;
                m_StepArray[1] = 2;
                m_StepArray[2] = 4;
                m_StepArray[3] = 8;
                m_StepArray[4] = 16;
                m_StepArray[5] = 20;
                m_StepArray[6] = (int)(m_nFrameRate * .10);
                m_StepArray[7] = (int)(m_nFrameRate * .25);
                m_StepArray[8] = (int)(m_nFrameRate * .50);
                m_StepArray[9] = (int)(m_nFrameRate * .75);
                m_StepArray[10] = (int)(m_nFrameRate * 1);
                m_StepArray[11] = (int)(m_nFrameRate * 10);
                // Re-raises the entry at the same index with the old sign kept, so speed follows
                // the new rate.
                if (m_AccuScanCursor.GetState() && m_nAccuStep != 0)
                {
                    // Jog and shuttle modes keep changing speed only, do not need to stop 
                    m_nAccuStep = (m_nAccuStep > 0) ? m_StepArray[m_nAccuIndex] : m_StepArray[m_nAccuIndex] * -1;
                    Trace.WriteLine(String.Format("SharpSlider: Change AccuStep {0}", m_nAccuStep));
                    RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                }
            }
        }
        public UInt32 GetFrameRate()
        {
            return m_nFrameRate;
        }
        /// <summary>
        /// Clears step, indices, limit and rate without raising an event or moving the cursors; the
        /// zero rate makes the next SetFrameRate rebuild the table for any nonzero value.
        /// </summary>
        public void Reset()
        {
            m_nAccuStep = 0;
            m_nAccuIndex = 0;
            m_nCursorIndex = 0;
            m_InvalidStepSize = 0;
            m_nFrameRate = 0;
        }
        /// <summary>
        /// Raises zero only when moving, but always animates both cursors home.
        /// </summary>
        public void Stop()
        {
            if (m_nAccuStep != 0)
            {
                m_nAccuStep = 0;
                RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
            }
            m_SpringBackAccuScanCursor();
            m_SpringBackCursorGrip();
        }
        // An InvalidStepSize of 0 means that there is no invalid region.
        public void SetInvalidStepSize(Int32 InvalidStepSize)
        {
            // Only four changes store the new limit: clearing it while not moving toward the old
            // one, setting one where there was none, or tightening an existing one toward zero on
            // the same side; loosening or switching sides leaves the stored limit as it was.
            if (m_InvalidStepSize != InvalidStepSize)
            {
                // Changes from valid to no invalid region, or forward invalid region
                if ((InvalidStepSize == 0 && m_InvalidStepSize < 0 && m_nAccuStep >= 0) ||
                    (InvalidStepSize == 0 && m_InvalidStepSize > 0 && m_nAccuStep <= 0))
                {
                    // No change, just update size
                    IsEnabled = true;
                    m_InvalidStepSize = InvalidStepSize;
                    InvalidateVisual();
                }
                // Changes from no invalid region to invalid region
                else if (m_InvalidStepSize == 0 && InvalidStepSize != 0)
                {
                    IsEnabled = true;
                    m_InvalidStepSize = InvalidStepSize;
                    InvalidateVisual();
                }
                // Changes from reverse region to change in size
                else if (m_InvalidStepSize != 0 && InvalidStepSize < 0 && InvalidStepSize > m_InvalidStepSize)
                {
                    m_InvalidStepSize = InvalidStepSize;
                    InvalidateVisual();
                }
                // Changes from forward region to change in size
                else if (m_InvalidStepSize != 0 && InvalidStepSize > 0 && InvalidStepSize < m_InvalidStepSize)
                {
                    m_InvalidStepSize = InvalidStepSize;
                    InvalidateVisual();
                }
                // Check to see if we need to fix the current step
                if (m_dCenter - (m_AccuScanCursor.GetLeft() + m_AccuScanCursor.GetLocator()) != 0 && InvalidStepSize != 0 && m_nAccuStep != 0 &&
                    ((InvalidStepSize > 0 && m_nAccuStep >= InvalidStepSize) || (InvalidStepSize < 0 && m_nAccuStep <= InvalidStepSize)))
                {
                    IsEnabled = false;
                    if (m_nAccuIndex > 0)
                    {
                        m_nAccuIndex--;
                        m_nAccuStep = (m_nAccuStep > 0) ? m_StepArray[m_nAccuIndex] : m_StepArray[m_nAccuIndex] * -1;
                        Trace.WriteLine(String.Format("SharpSlider: Downgrade AccuStep {0} InvalidStepSize {1}", m_nAccuStep, m_InvalidStepSize));
                        RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                    }
                    else
                    {
                        // At index 0 there is no lower entry, so motion stops and both cursors
                        // return.
                        m_nAccuStep = 0;
                        RaiseEvent(new AccuScanEventArgs(m_nAccuStep, AccuScanChangeEvent, this));
                        m_SpringBackAccuScanCursor();
                        m_SpringBackCursorGrip();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Value record pairing major and minor time units with their divisors and a format string; it
    /// has no behavior beyond its constructor.
    /// </summary>
    struct DivisorEntry
    {
        public TimeUnits MajorUnits;
        public TimeUnits MinorUnits;
        public int MajorDivisor;
        public int MinorDivisor;
        public string sFormat;
        public DivisorEntry(TimeUnits _MajorUnits, int _MajorDivisor,
            TimeUnits _MinorUnits, int _MinorDivisor, string _sFormat)
        {
            MajorUnits = _MajorUnits;
            MinorUnits = _MinorUnits;
            MajorDivisor = _MajorDivisor;
            MinorDivisor = _MinorDivisor;
            sFormat = _sFormat;
        }
    }
}
