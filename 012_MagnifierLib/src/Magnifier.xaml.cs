/*
 * A WPF user control shows an enlarged part of another visual through the VisualBrush that fills
 * m_RectMag, and lets the user drag, resize and zoom that view over a parent element.
 * MagnifyVisual must be called first: it stores the visual and the parent, sizes and places the
 * control, and hooks the parent's mouse moves that drive dragging. Zoom buttons, their repeat
 * timers and the mouse wheel change m_Magnification. Each change of zoom, size or position ends in
 * m_MagnificationLevelChange or the same recentring code, which centres a square brush viewbox of
 * that size on the control's centre in parent coordinates. The drag and resize handlers share
 * m_StartPoint, m_ClickPoint and two mode flags, which are set on button down and cleared on
 * button up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace MagnifierLib
{
    /// <summary>
    /// Interaction logic for Magnifier.xaml
    /// </summary>
    public partial class Magnifier : System.Windows.Controls.UserControl
    {
        #region Privates

        /// <summary>
        /// The visual painted into the magnifier's brush; only MagnifyVisual sets it.
        /// </summary>
        private Visual m_Visual;
        /// <summary>
        /// Element the magnifier moves over; the viewbox, margins and size limits all use its
        /// coordinates. It must be a visual ancestor of this control, since TransformToAncestor
        /// throws otherwise. It stays null until MagnifyVisual runs, which is why several methods
        /// check it.
        /// </summary>
        private FrameworkElement m_Parent;

        /// <summary>
        /// Upper bound on the viewbox size, approached by zooming out; m_MagnifyZoomOut only steps
        /// while the result stays strictly below it, so from 120 in steps of 5 it stops at 150.
        /// </summary>
        private double m_MagnificationLevelMin = 155;
        /// <summary>
        /// Lower bound on the viewbox size, approached by zooming in; m_MagnifyZoomIn only steps
        /// while the result stays strictly above it, so from 120 in steps of 5 it stops at 45. Both
        /// bounds also set the span used for the percent text.
        /// </summary>
        private double m_MagnificationLevelMax = 40;
        /// <summary>
        /// Amount added to or removed from m_Magnification per wheel notch, button press or timer
        /// tick.
        /// </summary>
        private double m_MagnificationStep = 5;

        /// <summary>
        /// Set when the left button goes down on m_RectMag and cleared on its button up; the
        /// parent's mouse-move handler only drags while it is set.
        /// </summary>
        private bool m_MoveMagnifier = false;
        /// <summary>
        /// Set by any resize handle on button down and cleared by
        /// m_ResizeRectangles_PreviewMouseLeftButtonUp; the edge resize methods do nothing without
        /// it.
        /// </summary>
        private bool m_ResizeMagnifier = false;

        /// <summary>
        /// Button-down position relative to the window (GetPosition(null)); it is compared with the
        /// current cursor to decide when a drag has passed the system drag threshold.
        /// </summary>
        private Point m_StartPoint = new Point();
        /// <summary>
        /// For m_RectMag this is the grab point inside the control, so the dragged control keeps
        /// that point under the cursor. For resize handles it is the last cursor position in parent
        /// coordinates and is refreshed after every move, so each move applies only the delta since
        /// the previous one.
        /// </summary>
        private Point m_ClickPoint = new Point();

        /// <summary>
        /// Fires every 100 ms on a thread-pool thread while the zoom-in button is held; its handler
        /// hands the work to the UI thread.
        /// </summary>
        private System.Timers.Timer m_TimerZoomIn = new System.Timers.Timer(100);
        private System.Timers.Timer m_TimerZoomOut = new System.Timers.Timer(100);

        /// <summary>
        /// Smallest size a resize can leave; MagnifyVisual and ResetMagnifierLocation replace these
        /// defaults with a quarter of the parent's size.
        /// </summary>
        private double m_MinHeight = 200;
        private double m_MinWidth = 200;
        #endregion

        #region Publics

        /// <summary>
        /// Zoemedvalue
        /// </summary>
        public double m_Magnification = 120;

        #endregion

        #region CTOR

        /// <summary>
        /// CTOR
        /// </summary>
        public Magnifier()
        {
            InitializeComponent();
            // Loaded refreshes the viewbox and percent text once layout exists, but only if
            // MagnifyVisual has already set the parent.
            Loaded += new RoutedEventHandler(Magnifier_Loaded);
            MouseWheel += new MouseWheelEventHandler(m_Magnifier_MouseWheel);

            // These timers repeat by default, so each keeps firing until its button-up handler
            // stops it.
            m_TimerZoomIn.Elapsed += new System.Timers.ElapsedEventHandler(m_TimerZoomIn_Elapsed);
            m_TimerZoomOut.Elapsed += new System.Timers.ElapsedEventHandler(m_TimerZoomOut_Elapsed);
        }

        #endregion

        #region Props

        /// <summary>
        /// Gets or sets the MagnificationStep
        /// </summary>
        public double MagnificationStep
        {
            get { return m_MagnificationStep; }
            set { m_MagnificationStep = value; }
        }

        /// <summary>
        /// Gets or sets the max magnifiation level
        /// </summary>
        public double MagnificationLevelMax
        {
            get { return m_MagnificationLevelMax; }
            set { m_MagnificationLevelMax = value; }
        }

        /// <summary>
        /// Gets or sets the minmagnifiation level
        /// </summary>
        public double MagnificationLevelMin
        {
            get { return m_MagnificationLevelMin; }
            set { m_MagnificationLevelMin = value; }
        }

        /// <summary>
        /// Gets the current magnifiation level
        /// </summary>
        public double MagnificationLevel
        {
            // Reads the public field directly, so a value written to that field skips the zoom
            // bounds and reaches the viewbox only at the next m_MagnificationLevelChange.
            get { return m_Magnification; }
        }

        #endregion

        #region Events


        /// <summary>
        /// One step is applied at once on press, then the timer repeats it every 100 ms until
        /// release; without the immediate call a click shorter than one interval would not zoom.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //threading peg IT, zoomins if holding
            m_MagnifyZoomIn();
            m_TimerZoomIn.Start();
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_TimerZoomIn.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread, where WPF elements may not be touched, so the step is
        /// queued onto the control's Dispatcher; BeginInvoke returns without waiting for it.
        /// </summary>
        private void m_TimerZoomIn_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                m_MagnifyZoomIn();
                return null;
            }), null);
        }

        /// <summary>
        /// Same press-and-hold pattern as the zoom-in button, with its own timer.
        /// </summary>
        private void m_ButtonZoomOut_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //threading peg IT, zoomouts if holding
            m_MagnifyZoomOut();
            m_TimerZoomOut.Start();
        }

        private void m_ButtonZoomOut_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_TimerZoomOut.Stop();
        }

        /// <summary>
        /// Hands each tick to the UI thread in the same way as the zoom-in timer.
        /// </summary>
        private void m_TimerZoomOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                m_MagnifyZoomOut();
                return null;
            }), null);
        }

        /// <summary>
        /// Zooming in lowers the viewbox size toward the bound in m_MagnificationLevelMax. The
        /// second test rejects a step that would land on or below that bound, so at level 45 with
        /// step 5 and bound 40 nothing changes.
        /// </summary>
        private void m_MagnifyZoomIn()
        {
            if (MagnificationLevel > MagnificationLevelMax && m_Magnification - MagnificationStep > m_MagnificationLevelMax)
            {
                m_Magnification -= MagnificationStep;
                m_MagnificationLevelChange();
            }
        }
        /// <summary>
        /// Zooming out raises the viewbox size toward the bound in m_MagnificationLevelMin; at
        /// level 150 with step 5 and bound 155 the step is rejected.
        /// </summary>
        private void m_MagnifyZoomOut()
        {
            if (MagnificationLevel < MagnificationLevelMin && m_Magnification + MagnificationStep < m_MagnificationLevelMin)
            {
                m_Magnification += MagnificationStep;
                m_MagnificationLevelChange();
            }
        }

        #endregion

        #region Methods Exposed

        /// <summary>
        /// Vis/Bring alt eller del af det visual element der vises
        /// </summary>
        /// <param name="MagnifyVisual">Det overliggende visual w. magniphy support</param>
        /// <param name="ParentElement">Det element der skal magnifiyes</param>
        /// <example>MagnifierInstans.MagnifyVisual(m_VisualMagnify,grdMain);</example>
        public void MagnifyVisual(Visual MagnifyVisual, FrameworkElement ParentElement)
        {
            // Call only after the parent has been laid out: size, margin and minimums come from
            // its ActualWidth and ActualHeight, which are zero before layout.
            m_Visual = MagnifyVisual;
            m_Parent = ParentElement;
            m_Parent.PreviewMouseMove += new MouseEventHandler(OnMoveOverMainUI);
            // Half the parent's size, offset by a quarter, puts the control in the middle when
            // measured from the parent's top-left; an 800 by 600 parent gives a 400 by 300 control
            // at margin 200, 150.
            Height = m_Parent.ActualHeight / 2;
            Width = m_Parent.ActualWidth / 2;

            double m_DefaultMargin = (m_Parent.ActualWidth / 2) / 2;
            double m_DefaultheightMargin = (m_Parent.ActualHeight / 2) / 2;

            Margin = new Thickness(m_DefaultMargin, m_DefaultheightMargin, 0, 0);

            // The cast requires the rectangle's Fill to be a VisualBrush and throws otherwise.
            VisualBrush m_MagFill = (VisualBrush)m_RectMag.Fill;
            m_MagFill.Visual = m_Visual;

            // Resizing cannot go below a quarter of the parent, which is 200 by 150 for an 800 by
            // 600 parent.
            m_MinHeight = m_Parent.ActualHeight * 0.25;
            m_MinWidth = m_Parent.ActualWidth * 0.25;

            m_Parent.UpdateLayout();
        }

        /// <summary>
        /// Restores the size and position MagnifyVisual sets and recentres the viewbox without
        /// changing its size or the percent text. It does nothing until MagnifyVisual has set the
        /// parent.
        /// </summary>
        public void ResetMagnifierLocation()
        {
            if (m_Parent != null)
            {
                Height = m_Parent.ActualHeight / 2;
                Width = m_Parent.ActualWidth / 2;

                double m_DefaultMargin = (m_Parent.ActualWidth / 2) / 2;
                double m_DefaultheightMargin = (m_Parent.ActualHeight / 2) / 2;

                Margin = new Thickness(m_DefaultMargin, m_DefaultheightMargin, 0, 0);
                // This layout pass is needed so that ActualWidth, ActualHeight and the transform
                // below reflect the new size and place rather than the old ones.
                UpdateLayout();

                VisualBrush m_MagFill = (VisualBrush)m_RectMag.Fill;
                Rect m_FillRect = m_MagFill.Viewbox;
                // Top-left corner of this control in parent coordinates; adding half the actual
                // size gives its centre.
                Point p0 = TransformToAncestor(m_Parent).Transform(new Point(0.0, 0.0));

                Point m_PositionRelativeToControl = new Point(p0.X + ActualWidth / 2, p0.Y + ActualHeight / 2);

                //magnifyfillArea eller zoomed position til matche center omkring mus posution
                double halfwidth = m_FillRect.Width / 2;
                double halfheight = m_FillRect.Height / 2;

                // Centres the viewbox on the control's centre; a centre at 400, 300 with a viewbox
                // of 120 gives X 340 and Y 240.
                m_FillRect.X = m_PositionRelativeToControl.X - halfwidth;
                m_FillRect.Y = m_PositionRelativeToControl.Y - halfheight;

                //rectangle base sætte x,y,width og height
                m_MagFill.Viewbox = m_FillRect;

                m_MinHeight = m_Parent.ActualHeight * 0.25;
                m_MinWidth = m_Parent.ActualWidth * 0.25;
            }
        }


        /// <summary>
        /// Wheel away from the user (positive delta) zooms in and wheel toward the user zooms out;
        /// a zero delta does nothing.
        /// </summary>
        private void m_Magnifier_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
            {
                m_MagnifyZoomOut();
            }
            if (e.Delta > 0)
            {
                m_MagnifyZoomIn();
            }
        }

        private void Magnifier_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped before MagnifyVisual, because the viewbox is placed in the parent's
            // coordinates.
            if (m_Parent != null)
            {
                m_MagnificationLevelChange();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the viewbox to a MagnificationLevel-sized square centred on the control's centre,
        /// then updates the percent text. The resize methods also call it, because moving an edge
        /// moves the centre. It does nothing before MagnifyVisual or before the rectangle exists.
        /// </summary>
        private void m_MagnificationLevelChange()
        {
            if (m_RectMag != null && m_Parent != null)
            {
                VisualBrush m_MagFill = (VisualBrush)m_RectMag.Fill;
                Rect m_FillRect = m_MagFill.Viewbox;
                m_FillRect.Width = MagnificationLevel;
                m_FillRect.Height = MagnificationLevel;
                Point p0 = TransformToAncestor(m_Parent).Transform(new Point(0.0, 0.0));

                Point m_PositionRelativeToControl = new Point(p0.X + ActualWidth / 2, p0.Y + ActualHeight / 2);

                //magnifyfillArea eller zoomed position til matche center omkring mus posution
                double halfwidth = m_FillRect.Width / 2;
                double halfheight = m_FillRect.Height / 2;

                m_FillRect.X = m_PositionRelativeToControl.X - halfwidth;
                m_FillRect.Y = m_PositionRelativeToControl.Y - halfheight;

                //rectangle base sætte x,y,width og height
                m_MagFill.Viewbox = m_FillRect;

                // Maps the level to a percentage with the bounds inverted, so a smaller viewbox
                // reads higher. With the defaults the span is 115: level 120 gives 1 − 80/115 =
                // 0.304, minus 0.05 is 0.254, divided by 0.9 is 0.283, shown as 28%. Level 45
                // shows 100%, and level 150 gives −0.007, which the int cast truncates to 0%.
                double magnifactorSpan = m_MagnificationLevelMin - m_MagnificationLevelMax;
                double magnifactorTxt = 1 - ((MagnificationLevel - m_MagnificationLevelMax) / magnifactorSpan);
                magnifactorTxt -= 0.05;
                magnifactorTxt /= 0.9;
                m_TextBlockPercent.Text = ((int)(magnifactorTxt * 100)) + "%";
            }
        }
        /// <summary>
        /// MagnifyVisual hooks this to the parent's PreviewMouseMove, so dragging continues while
        /// the cursor is anywhere over the parent, not only over the magnifier.
        /// </summary>
        private void OnMoveOverMainUI(object sender, MouseEventArgs e)
        {
            m_PerformMagnifierMove();
        }
        /// <summary>
        /// Acts only while a drag started on m_RectMag and the left button is still down. It first
        /// recentres the viewbox on the control's current centre. Once the cursor has moved past
        /// the system drag distance from m_StartPoint, it moves the control by setting its margin.
        /// </summary>
        private void m_PerformMagnifierMove()
        {
            if (m_MoveMagnifier && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                VisualBrush m_MagFill = (VisualBrush)m_RectMag.Fill;
                Point m_EllipsePos = Mouse.GetPosition(m_Parent);

                Rect m_FillRect = m_MagFill.Viewbox;
                Point p0 = TransformToAncestor(m_Parent).Transform(new Point(0.0, 0.0));

                Point m_PositionRelativeToControl = new Point(p0.X + ActualWidth / 2, p0.Y + ActualHeight / 2);

                //magnifyfillArea eller zoomed position til matche center omkring mus posution
                double halfwidth = m_FillRect.Width / 2;
                double halfheight = m_FillRect.Height / 2;

                m_FillRect.X = m_PositionRelativeToControl.X - halfwidth;
                m_FillRect.Y = m_PositionRelativeToControl.Y - halfheight;

                //rectangle base sætte x,y,width og height
                m_MagFill.Viewbox = m_FillRect;

                //if mouse moves appy translatetransform to rect pos
                Point m_MousePosition = Mouse.GetPosition(null);
                // Both points are window-relative, so the difference is the cursor's total travel
                // since the button went down.
                var diff = m_StartPoint - m_MousePosition;

                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    Point newpos = Mouse.GetPosition(m_Parent);
                    // Subtracting the grab point inside the control keeps that spot under the
                    // cursor; a cursor at 500, 300 in the parent with grab point 50, 40 gives a
                    // margin of 450, 260.
                    double left = newpos.X - m_ClickPoint.X;
                    double top = newpos.Y - m_ClickPoint.Y;

                    // Receives the unclamped margin, so the zoom buttons switch side as soon as
                    // the control would run past a parent edge.
                    m_MoveZoomControls(left, top);

                    //right
                    if (left + (ActualWidth / 2) > m_Parent.ActualWidth)
                    {
                        // These clamps let the control stick out of the parent by at most half its
                        // size on any side; a 400 wide control in an 800 wide parent keeps left
                        // between −200 and 600.
                        left = m_Parent.ActualWidth - (ActualWidth / 2);
                    }
                    //bottom
                    if (top + (ActualHeight / 2) > m_Parent.ActualHeight)
                    {
                        top = m_Parent.ActualHeight - (ActualHeight / 2);
                    }
                    //left
                    if (left < (ActualWidth / 2) * -1)
                    {
                        left = (ActualWidth / 2) * -1;
                    }
                    //top
                    if (top < (ActualHeight / 2) * -1)
                    {
                        top = (ActualHeight / 2) * -1;
                    }

                    // Left and top margins measure from the parent's top-left only under Left and
                    // Top alignment, which the next block switches to once the control moves right
                    // or down.
                    Margin = new Thickness(left, top, 0, 0);

                    if (left > 0 || top > 0)
                    {
                        if (HorizontalAlignment != HorizontalAlignment.Left)
                        {
                            HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        if (VerticalAlignment != VerticalAlignment.Top)
                        {
                            VerticalAlignment = VerticalAlignment.Top;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the zoom buttons panel away from any edge the control crosses: running past the
        /// right or bottom edge sends it left or top, and a negative margin sends it right or
        /// bottom. When both tests on an axis hold, the later one wins. No test restores the
        /// previous alignment, so the panel stays put until another edge is crossed.
        /// </summary>
        private void m_MoveZoomControls(double LeftMargin, double TopMargin)
        {
            if (LeftMargin + this.ActualWidth > m_Parent.ActualWidth)
            {
                m_StackPanelZoomControls.HorizontalAlignment = HorizontalAlignment.Left;
            }
            if (TopMargin + this.ActualHeight > m_Parent.ActualHeight)
            {
                m_StackPanelZoomControls.VerticalAlignment = VerticalAlignment.Top;
            }
            if (LeftMargin < 0)
            {
                m_StackPanelZoomControls.HorizontalAlignment = HorizontalAlignment.Right;
            }
            if (TopMargin < 0)
            {
                m_StackPanelZoomControls.VerticalAlignment = VerticalAlignment.Bottom;
            }
        }

        /// <summary>
        /// Starts a drag: the window-relative point feeds the drag-threshold test, and the point
        /// inside the control becomes the grab offset. The movement itself is handled by the
        /// parent's mouse-move handler.
        /// </summary>
        private void m_RectMag_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = e.GetPosition(this);
            m_MoveMagnifier = true;
        }

        /// <summary>
        /// Ends the drag; the move handler also stops by itself once the left button is up.
        /// </summary>
        private void m_RectMag_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_MoveMagnifier = false;
        }

        /// <summary>
        /// Shared start of each edge resize: records the cursor in parent coordinates and captures
        /// the mouse to the handle, so its move events keep arriving after the cursor leaves the
        /// thin handle.
        /// </summary>
        private void m_RectRightMiddle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle m_SenderRect = sender as Rectangle;

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
            // The sender must be a Rectangle; for any other element 'as' yields null and this call
            // throws.
            m_SenderRect.CaptureMouse();
        }

        /// <summary>
        /// m_ClickPoint is refreshed after each step, so the next move uses only the new delta;
        /// moving 10 pixels right in two moves of 5 widens the control twice by 5.
        /// </summary>
        private void m_RectRightMiddle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeRightSide(e);
            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }


        /// <summary>
        /// Moving right grows the width by the delta while the right edge would stay inside the
        /// parent. Moving left shrinks it, but not below m_MinWidth and only while the cursor is
        /// more than 5 pixels from the parent's left edge. The viewbox is then recentred because
        /// the centre moved.
        /// </summary>
        private void m_ResizeRightSide(MouseEventArgs e)
        {
            if (m_ResizeMagnifier && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                //mous position
                Point m_MousePosition = Mouse.GetPosition(m_Parent);

                if (m_MousePosition.X > m_ClickPoint.X)
                {
                    double m_DifferencePlusX = m_MousePosition.X - m_ClickPoint.X;
                    if ((this.Width + m_DifferencePlusX) + this.Margin.Left < m_Parent.ActualWidth)
                    {
                        Width = this.ActualWidth + m_DifferencePlusX;
                    }
                }
                else if (m_MousePosition.X < m_ClickPoint.X)
                {
                    double m_DifferenceMinusX = m_ClickPoint.X - m_MousePosition.X;

                    if (m_MousePosition.X > 5)
                    {
                        // Clamps instead of skipping: a 210 wide control with minimum 200 dragged
                        // 30 pixels left becomes exactly 200 wide.
                        if ((this.ActualWidth - m_DifferenceMinusX) < m_MinWidth)
                        {
                            Width = m_MinWidth;
                        }
                        else
                        {
                            Width = this.ActualWidth - m_DifferenceMinusX;
                        }
                    }
                }
                m_MagnificationLevelChange();
            }
        }

        /// <summary>
        /// Same start as the right edge: records the cursor in parent coordinates, sets the resize
        /// flag and captures the mouse to the handle.
        /// </summary>
        private void m_RectBottomCenter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle m_SenderRect = sender as Rectangle;
            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
            m_SenderRect.CaptureMouse();
        }

        private void m_RectBottomCenter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeBottomCenter(e);
            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Vertical counterpart of m_ResizeRightSide: the bottom edge grows only while it stays
        /// inside the parent. It shrinks no lower than m_MinHeight, and only while the cursor is
        /// more than 5 pixels below the parent's top.
        /// </summary>
        private void m_ResizeBottomCenter(MouseEventArgs e)
        {
            if (m_ResizeMagnifier && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point m_MousePosition = Mouse.GetPosition(m_Parent);

                if (m_MousePosition.Y > m_ClickPoint.Y)
                {
                    double m_DifferencePlusY = m_MousePosition.Y - m_ClickPoint.Y;
                    if ((this.Margin.Top + this.ActualHeight) + m_DifferencePlusY < m_Parent.ActualHeight)
                    {
                        Height = this.ActualHeight + m_DifferencePlusY;
                    }
                }
                else if (m_MousePosition.Y < m_ClickPoint.Y)
                {
                    double m_DifferenceMinusY = m_ClickPoint.Y - m_MousePosition.Y;

                    if (m_MousePosition.Y > 5)
                    {
                        if ((this.ActualHeight - m_DifferenceMinusY) < m_MinHeight)
                        {
                            Height = m_MinHeight;
                        }
                        else
                        {
                            Height = this.ActualHeight - m_DifferenceMinusY;
                        }
                    }
                }
                m_MagnificationLevelChange();
            }
        }

        private void m_RectLeftMiddle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle m_SenderRect = sender as Rectangle;

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
            m_SenderRect.CaptureMouse();
        }

        private void m_RectLeftMiddle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeLeftMiddle(e);
            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Keeps the right edge fixed by changing the left margin and the width together; margin
        /// 200 and width 400 moved 10 right become 210 and 390. Moving right is allowed while the
        /// width stays above m_MinWidth and the margin stays below the parent width minus 5. Moving
        /// left is allowed while the new margin stays positive. It reads Width rather than
        /// ActualWidth, relying on the explicit width MagnifyVisual sets.
        /// </summary>
        private void m_ResizeLeftMiddle(MouseEventArgs e)
        {
            if (m_ResizeMagnifier && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point m_MousePosition = Mouse.GetPosition(m_Parent);

                if (m_MousePosition.X > m_ClickPoint.X)
                {
                    double m_DifferencePlusX = m_MousePosition.X - m_ClickPoint.X;
                    if (this.Margin.Left + m_DifferencePlusX < m_Parent.ActualWidth - 5 && this.Width - m_DifferencePlusX > m_MinWidth)
                    {
                        this.Margin = new Thickness(this.Margin.Left + m_DifferencePlusX, this.Margin.Top, 0, 0);
                        this.Width = this.Width - m_DifferencePlusX;
                    }
                }
                else if (m_MousePosition.X < m_ClickPoint.X)
                {
                    double m_DifferenceMinusX = m_ClickPoint.X - m_MousePosition.X;
                    if (this.Margin.Left - m_DifferenceMinusX > 0)
                    {
                        this.Margin = new Thickness(this.Margin.Left - m_DifferenceMinusX, this.Margin.Top, 0, 0);
                        this.Width = this.Width + m_DifferenceMinusX;
                    }
                }
                m_MagnificationLevelChange();
            }
        }

        private void m_RectTopCenter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle m_SenderRect = sender as Rectangle;

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
            m_SenderRect.CaptureMouse();
        }

        private void m_RectTopCenter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeTopCenter(e);
            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Top counterpart of m_ResizeLeftMiddle: shifts the top margin and the height together so
        /// the bottom edge stays put. Its guard for moving down tests the last cursor position
        /// against the parent height minus 5 rather than the margin.
        /// </summary>
        private void m_ResizeTopCenter(MouseEventArgs e)
        {
            if (m_ResizeMagnifier && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point m_MousePosition = Mouse.GetPosition(m_Parent);

                if (m_MousePosition.Y > m_ClickPoint.Y)
                {
                    double m_DifferencePlusY = m_MousePosition.Y - m_ClickPoint.Y;
                    if (m_ClickPoint.Y < m_Parent.ActualHeight - 5 && this.Height - m_DifferencePlusY > m_MinHeight)
                    {
                        this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + m_DifferencePlusY, 0, 0);
                        this.Height = this.Height - m_DifferencePlusY;
                    }
                }
                else if (m_MousePosition.Y < m_ClickPoint.Y)
                {
                    double m_DifferenceMinusY = m_ClickPoint.Y - m_MousePosition.Y;
                    if (this.Margin.Top - m_DifferenceMinusY > 0)
                    {
                        this.Margin = new Thickness(this.Margin.Left, this.Margin.Top - m_DifferenceMinusY, 0, 0);
                        this.Height = this.Height + m_DifferenceMinusY;
                    }
                }
                m_MagnificationLevelChange();
            }
        }

        /// <summary>
        /// Corner handles are Borders, not Rectangles; each corner reuses the two edge methods that
        /// meet there.
        /// </summary>
        private void m_RectBottomRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border m_SenderRect = sender as Border;
            m_SenderRect.CaptureMouse();

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
        }

        /// <summary>
        /// Both edge methods read the same m_ClickPoint, which is refreshed only after both have
        /// run, so the horizontal and vertical deltas come from one move. Each edge method
        /// recentres the viewbox itself.
        /// </summary>
        private void m_RectBottomRight_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeRightSide(e);
            m_ResizeBottomCenter(e);

            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Same start as the other corner handles.
        /// </summary>
        private void m_RectTopLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border m_SenderRect = sender as Border;
            m_SenderRect.CaptureMouse();

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
        }

        /// <summary>
        /// Left and top edges together, so the bottom-right corner stays fixed.
        /// </summary>
        private void m_RectTopLeft_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeLeftMiddle(e);
            m_ResizeTopCenter(e);

            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Same start as the other corner handles.
        /// </summary>
        private void m_RectTopRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border m_SenderRect = sender as Border;
            m_SenderRect.CaptureMouse();

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
        }

        /// <summary>
        /// Top and right edges together, so the bottom-left corner stays fixed.
        /// </summary>
        private void m_RectTopRight_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeTopCenter(e);
            m_ResizeRightSide(e);

            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Same start as the other corner handles.
        /// </summary>
        private void m_RectBottomLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border m_SenderRect = sender as Border;
            m_SenderRect.CaptureMouse();

            m_StartPoint = e.GetPosition(null);
            m_ClickPoint = Mouse.GetPosition(m_Parent);

            m_ResizeMagnifier = true;
        }

        /// <summary>
        /// Left and bottom edges together, so the top-right corner stays fixed.
        /// </summary>
        private void m_RectBottomLeft_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            m_ResizeLeftMiddle(e);
            m_ResizeBottomCenter(e);

            m_ClickPoint = Mouse.GetPosition(m_Parent);
        }

        /// <summary>
        /// Shared button-up for the resize handles: clears the resize flag and releases mouse
        /// capture so other elements receive mouse input again.
        /// </summary>
        private void m_ResizeRectangles_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_ResizeMagnifier = false;
            Mouse.Capture(null);
        }

        #endregion
    }
}
