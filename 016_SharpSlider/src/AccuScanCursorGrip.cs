/*
 * Draws a grip-style slider cursor: a rounded, diagonally shaded rectangle with three grey
 * vertical ridges, whose gradient is animated between brushes on pointer enter, leave, press and
 * release. Each of four storyboards animates CursorBrushProperty on this instance. The change
 * callback pushes every animated value through the CursorBrush setter into m_brCurrent and
 * requests a redraw, so OnRender paints each frame. Enter and leave are subscribed in the
 * constructor, while press and release come through overrides of the base Cursor handlers.
 * Disabling through IsEnabled stops the storyboards and makes OnRender use a fixed disabled brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharpSlider
{
    class AccuScanCursorGrip : Cursor
    {
        #region Variables

        /// <summary>
        /// Enabled flag that OnRender uses to pick its brush. It starts true and this class changes
        /// it only through IsEnabled.
        /// </summary>
        Boolean m_bIsEnabled;
        Rect m_rctCursor;
        /// <summary>
        /// The black pen outlines the body, and the grey pen draws the three ridge lines.
        /// </summary>
        Pen m_penBlack;
        Pen m_penGrey;

        Color m_clrCursorUpLight;
        Color m_clrCursorUpDark;
        Color m_clrCursorDownLight;
        Color m_clrCursorDownDark;
        Color m_clrCursorHighlightLight;
        Color m_clrCursorHighlightDark;
        Color m_clrCursorDisabledLight;
        Color m_clrCursorDisabledDark;

        /// <summary>
        /// Brush painted while enabled. It starts as the up brush and the CursorBrush setter
        /// replaces it on each animation frame.
        /// </summary>
        LinearGradientBrush m_brCurrent;
        LinearGradientBrush m_brCursorUp;
        LinearGradientBrush m_brCursorDown;
        LinearGradientBrush m_brCursorHighlight;
        LinearGradientBrush m_brCursorDisabled;

        /// <summary>
        /// Each animation has fixed From and To brushes, so starting a storyboard first jumps to
        /// its From brush, whatever is shown at that moment.
        /// </summary>
        LinearGradientBrushAnimation m_brEnterAnimation;
        LinearGradientBrushAnimation m_brLeaveAnimation;
        LinearGradientBrushAnimation m_brDownAnimation;
        LinearGradientBrushAnimation m_brUpAnimation;

        Storyboard m_stbCursorEnter;
        Storyboard m_stbCursorLeave;
        Storyboard m_stbCursorDown;
        Storyboard m_stbCursorUp;

        #endregion


        #region DependencyProperties

        /// <summary>
        /// Serves as the storyboard target. Values flow one way, from this property into
        /// m_brCurrent through OnCursorBrushChanged. Setting the CLR CursorBrush property does not
        /// update this property.
        /// </summary>
        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register("CursorBrush",
                                                                                                    typeof(System.Windows.Media.Brush),
                                                                                                    typeof(AccuScanCursorGrip),
                                                                                                    new PropertyMetadata(new LinearGradientBrush(), new PropertyChangedCallback(AccuScanCursorGrip.OnCursorBrushChanged)));

        /// <summary>
        /// Called for every value change, animation frames included. The cast requires each value
        /// to be a LinearGradientBrush.
        /// </summary>
        protected static void OnCursorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccuScanCursorGrip asc = (AccuScanCursorGrip)d;
            asc.CursorBrush = (LinearGradientBrush)e.NewValue;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Stores the brush and requests a redraw. Because it bypasses CursorBrushProperty, a
        /// running storyboard may replace the value on its next tick.
        /// </summary>
        public LinearGradientBrush CursorBrush
        {
            get { return m_brCurrent; }
            set { m_brCurrent = value; InvalidateVisual(); }
        }

        public Boolean CursorState
        {
            get { return m_bState; }
            set { }
        }

        /// <summary>
        /// Setting the current value has no effect. False stops the storyboards and redraws with
        /// the disabled brush. True restores the up brush through CursorBrush, which also redraws.
        /// </summary>
        public Boolean IsEnabled
        {
            get { return m_bIsEnabled; }
            set
            {
                if (m_bIsEnabled != value)
                {
                    m_bIsEnabled = value;

                    if (m_bIsEnabled == false)
                    {
                        m_StopAllAnimations();
                        InvalidateVisual();
                    }
                    else
                    {
                        CursorBrush = m_brCursorUp;
                    }
                }
            }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// The locator starts at half the width, truncated toward zero by the int cast: a width of
        /// 15 gives 7. OnSizeSurface repeats this on resize.
        /// </summary>
        public AccuScanCursorGrip(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_bIsEnabled = true;

            m_rctCursor = new Rect(0, 0, SurfaceWidth, SurfaceHeight);

            m_nLocator = (int)(SurfaceWidth / 2);

            m_penBlack = new Pen(Brushes.Black, 1);
            m_penGrey = new Pen(new SolidColorBrush(Color.FromRgb(99,95,89)), 1);

            m_clrCursorUpLight = Color.FromArgb(255, 255, 213, 162);
            m_clrCursorUpDark = Color.FromArgb(255, 252, 129, 8);
            m_clrCursorDownLight = Color.FromArgb(255, 255, 164, 67);
            m_clrCursorDownDark = Color.FromArgb(255, 187, 95, 5);
            m_clrCursorHighlightLight = Color.FromArgb(255, 255, 223, 153);
            m_clrCursorHighlightDark = Color.FromArgb(255, 253, 172, 17);
            // The disabled colour pair is the same as AccuScanCursor's. The up, down and highlight
            // pairs differ from it.
            m_clrCursorDisabledLight = Color.FromArgb(255, 241, 179, 199);
            m_clrCursorDisabledDark = Color.FromArgb(255, 62, 21, 39);

            // All four gradients share one axis in relative coordinates, from top-left (offset 0,
            // light colour) to bottom-right (offset 1, dark colour).
            m_brCursorUp = new LinearGradientBrush();
            m_brCursorUp.StartPoint = new Point(0, 0);
            m_brCursorUp.EndPoint = new Point(1, 1);
            m_brCursorUp.GradientStops.Add(new GradientStop(m_clrCursorUpLight, 0));
            m_brCursorUp.GradientStops.Add(new GradientStop(m_clrCursorUpDark, 1));

            // Assigned before the storyboards are built, so the first render has a brush.
            m_brCurrent = m_brCursorUp;

            m_brCursorDown = new LinearGradientBrush();
            m_brCursorDown.StartPoint = new Point(0, 0);
            m_brCursorDown.EndPoint = new Point(1, 1);
            m_brCursorDown.GradientStops.Add(new GradientStop(m_clrCursorDownLight, 0));
            m_brCursorDown.GradientStops.Add(new GradientStop(m_clrCursorDownDark, 1));

            m_brCursorHighlight = new LinearGradientBrush();
            m_brCursorHighlight.StartPoint = new Point(0, 0);
            m_brCursorHighlight.EndPoint = new Point(1, 1);
            m_brCursorHighlight.GradientStops.Add(new GradientStop(m_clrCursorHighlightLight, 0));
            m_brCursorHighlight.GradientStops.Add(new GradientStop(m_clrCursorHighlightDark, 1));

            m_brCursorDisabled = new LinearGradientBrush();
            m_brCursorDisabled.StartPoint = new Point(0, 0);
            m_brCursorDisabled.EndPoint = new Point(1, 1);
            m_brCursorDisabled.GradientStops.Add(new GradientStop(m_clrCursorDisabledLight, 0));
            m_brCursorDisabled.GradientStops.Add(new GradientStop(m_clrCursorDisabledDark, 1));

            //Enter animation
            m_brEnterAnimation = new LinearGradientBrushAnimation();
            // Entering fades from up to highlight in 250 ms. Leaving reverses it in 500 ms.
            m_brEnterAnimation.From = m_brCursorUp;
            m_brEnterAnimation.To = m_brCursorHighlight;
            m_brEnterAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(m_brEnterAnimation, this);
            Storyboard.SetTargetProperty(m_brEnterAnimation, new PropertyPath(CursorBrushProperty));

            m_stbCursorEnter = new Storyboard();
            m_stbCursorEnter.Children.Add(m_brEnterAnimation);

            //Leave animation
            m_brLeaveAnimation = new LinearGradientBrushAnimation();
            m_brLeaveAnimation.From = m_brCursorHighlight;
            m_brLeaveAnimation.To = m_brCursorUp;
            m_brLeaveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(m_brLeaveAnimation, this);
            Storyboard.SetTargetProperty(m_brLeaveAnimation, new PropertyPath(CursorBrushProperty));

            m_stbCursorLeave = new Storyboard();
            m_stbCursorLeave.Children.Add(m_brLeaveAnimation);

            //Down animation
            m_brDownAnimation = new LinearGradientBrushAnimation();
            // Press and release each take 100 ms. Release ends on the highlight brush, so after a
            // click the up brush returns only when the leave animation runs.
            m_brDownAnimation.From = m_brCursorHighlight;
            m_brDownAnimation.To = m_brCursorDown;
            m_brDownAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(m_brDownAnimation, this);
            Storyboard.SetTargetProperty(m_brDownAnimation, new PropertyPath(CursorBrushProperty));

            m_stbCursorDown = new Storyboard();
            m_stbCursorDown.Children.Add(m_brDownAnimation);

            //Up animation
            m_brUpAnimation = new LinearGradientBrushAnimation();
            m_brUpAnimation.From = m_brCursorDown;
            m_brUpAnimation.To = m_brCursorHighlight;
            m_brUpAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(m_brUpAnimation, this);
            Storyboard.SetTargetProperty(m_brUpAnimation, new PropertyPath(CursorBrushProperty));

            m_stbCursorUp = new Storyboard();
            m_stbCursorUp.Children.Add(m_brUpAnimation);


            // Only enter and leave are hooked here. Press and release arrive through the overrides
            // below.
            MouseEnter += new System.Windows.Input.MouseEventHandler(AccuScanCursorGrip_MouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(AccuScanCursorGrip_MouseLeave);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Updates the painted rectangle and the locator for a new size without requesting a
        /// redraw.
        /// </summary>
        protected override void OnSizeSurface(Size size)
        {
            m_rctCursor = new Rect(0, 0, size.Width, size.Height);
            m_nLocator = (int)(size.Width / 2);
        }


        /// <summary>
        /// The body uses corner radii of 1. The three ridges sit at the horizontal centre and 3
        /// units to either side, inset 2 from the top and bottom. With GetWidth() 20 and
        /// GetHeight() 30, they run at x 7, 10 and 13 from y 2 to 28. The ridges are drawn whether
        /// or not the cursor is enabled.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (m_bIsEnabled == true) dc.DrawRoundedRectangle(m_brCurrent, m_penBlack, m_rctCursor, 1, 1);
            else dc.DrawRoundedRectangle(m_brCursorDisabled, m_penBlack, m_rctCursor, 1, 1);

            dc.DrawLine(m_penGrey, new Point(GetWidth() / 2, 2), new Point(GetWidth() / 2, this.GetHeight() - 2));
            dc.DrawLine(m_penGrey, new Point(GetWidth() / 2 - 3, 2), new Point(GetWidth() / 2 - 3, this.GetHeight() - 2));
            dc.DrawLine(m_penGrey, new Point(GetWidth() / 2 + 3, 2), new Point(GetWidth() / 2 + 3, this.GetHeight() - 2));
        }


        /// <summary>
        /// Takes focus before starting the press animation, then runs the base handling. Unlike
        /// AccuScanCursor, it leaves e.Handled unset, so the event keeps routing.
        /// </summary>
        protected override void Cursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
            m_stbCursorDown.Begin();
            
            base.Cursor_MouseDown(sender, e);
        }


        /// <summary>
        /// Starts the release animation from the down brush, then defers to the base handler.
        /// </summary>
        protected override void Cursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_stbCursorUp.Begin();
            
            base.Cursor_MouseUp(sender, e);
        }


        protected virtual void AccuScanCursorGrip_MouseEnter(object sender, MouseEventArgs e)
        {
            m_stbCursorEnter.Begin();
        }


        protected virtual void AccuScanCursorGrip_MouseLeave(object sender, MouseEventArgs e)
        {
            m_stbCursorLeave.Begin();
        }


        /// <summary>
        /// Called by IsEnabled on disable to stop each storyboard in turn.
        /// </summary>
        protected void m_StopAllAnimations()
        {
            m_stbCursorDown.Stop();
            m_stbCursorUp.Stop();
            m_stbCursorEnter.Stop();
            m_stbCursorLeave.Stop();
        }

        #endregion
    }
}
