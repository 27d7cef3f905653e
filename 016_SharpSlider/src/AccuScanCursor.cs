/*
 * Draws a slider cursor as a diagonally shaded rectangle and animates its gradient between brushes
 * when the pointer enters, leaves, presses and releases it. The constructor builds the brushes and
 * four storyboards, and each storyboard animates CursorBrushProperty on this instance.
 * OnCursorBrushChanged passes each animated value to the CursorBrush setter, which stores it in
 * m_brCurrent and requests a redraw, so OnRender paints every frame. Enter and leave are
 * subscribed in the constructor, while press and release arrive through overrides of the base
 * Cursor handlers. Turning IsEnabled off stops the storyboards and makes OnRender paint a fixed
 * disabled brush instead of m_brCurrent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharpSlider
{
    class AccuScanCursor : Cursor
    {
        #region Variables

        /// <summary>
        /// Enabled flag that OnRender reads. It starts true in the constructor and this class
        /// changes it only through IsEnabled.
        /// </summary>
        bool m_bIsEnabled;
        /// <summary>
        /// Area that OnRender paints. The constructor and OnSizeSurface keep it equal to the full
        /// surface size.
        /// </summary>
        Rect m_rctCursor;
        Pen m_penBlack;

        Color m_clrCursorUpLight;
        Color m_clrCursorUpDark;
        Color m_clrCursorDownLight;
        Color m_clrCursorDownDark;
        Color m_clrCursorHighlightLight;
        Color m_clrCursorHighlightDark;
        Color m_clrCursorDisabledLight;
        Color m_clrCursorDisabledDark;

        /// <summary>
        /// Brush OnRender paints with while enabled. It starts as m_brCursorUp, and the CursorBrush
        /// setter replaces it, including on every animation frame.
        /// </summary>
        LinearGradientBrush m_brCurrent;
        LinearGradientBrush m_brCursorUp;
        LinearGradientBrush m_brCursorDown;
        LinearGradientBrush m_brCursorHighlight;
        LinearGradientBrush m_brCursorDisabled;

        /// <summary>
        /// Each animation has fixed From and To brushes, so a storyboard first jumps to its From
        /// brush whatever is shown at that moment. For example, leaving while pressed snaps to the
        /// highlight brush before fading back to up.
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
        /// Serves as the animation target: storyboards write animated brushes into it, and
        /// OnCursorBrushChanged forwards them to CursorBrush. The CLR CursorBrush property never
        /// reads or writes this property, so values flow only from it into the field.
        /// </summary>
        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register("CursorBrush",
                                                                                                    typeof(System.Windows.Media.Brush),
                                                                                                    typeof(AccuScanCursor),
                                                                                                    new PropertyMetadata(new LinearGradientBrush(), new PropertyChangedCallback(AccuScanCursor.OnCursorBrushChanged)));

        /// <summary>
        /// Runs on each change of CursorBrushProperty, including every animation frame. Because of
        /// the cast, any value given to the property must be a LinearGradientBrush.
        /// </summary>
        protected static void OnCursorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccuScanCursor asc = (AccuScanCursor)d;
            asc.CursorBrush = (LinearGradientBrush)e.NewValue;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Replaces the brush that OnRender uses and requests a redraw. It bypasses
        /// CursorBrushProperty, so a running storyboard can overwrite the value on its next frame.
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
        /// Acts only on a real change. Disabling stops the four storyboards and redraws with
        /// m_brCursorDisabled. Enabling resets the current brush to the up brush through
        /// CursorBrush, which also redraws.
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
        /// The locator starts at half the width, truncated by the int cast: a width of 15 gives 7.
        /// OnSizeSurface applies the same rule on resize.
        /// </summary>
        public AccuScanCursor(double SurfaceWidth, double SurfaceHeight) : base(SurfaceWidth, SurfaceHeight)
        {
            m_bIsEnabled = true;

            m_rctCursor = new Rect(0, 0, SurfaceWidth, SurfaceHeight);

            m_nLocator = (int)(SurfaceWidth / 2);

            m_penBlack = new Pen(Brushes.Black, 1);

            m_clrCursorUpLight = Color.FromArgb(255, 179, 199, 241);
            m_clrCursorUpDark = Color.FromArgb(255, 21, 39, 62);
            m_clrCursorDownLight = Color.FromArgb(255, 119, 154, 217);
            m_clrCursorDownDark = Color.FromArgb(255, 12, 23, 38);
            m_clrCursorHighlightLight = Color.FromArgb(255, 214, 225, 248);
            m_clrCursorHighlightDark = Color.FromArgb(255, 50, 105, 166);
            m_clrCursorDisabledLight = Color.FromArgb(255, 241, 179, 199);
            m_clrCursorDisabledDark = Color.FromArgb(255, 62, 21, 39);

            // Every gradient runs in relative brush coordinates from the top-left corner (offset
            // 0, light colour) to the bottom-right corner (offset 1, dark colour).
            m_brCursorUp = new LinearGradientBrush();
            m_brCursorUp.StartPoint = new Point(0, 0);
            m_brCursorUp.EndPoint = new Point(1, 1);
            m_brCursorUp.GradientStops.Add(new GradientStop(m_clrCursorUpLight, 0));
            m_brCursorUp.GradientStops.Add(new GradientStop(m_clrCursorUpDark, 1));

            // Assigned before any storyboard exists, so the first render has a brush to paint.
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
            // Entering fades from up to highlight over 250 ms. The leave animation below takes 500
            // ms to go back.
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
            // Press goes from highlight to down in 100 ms. Release goes from down back to
            // highlight, not to up, so after a click the cursor keeps the highlight brush until
            // the leave animation runs.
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


            // Only enter and leave are hooked here. Press and release are handled by the
            // Cursor_MouseDown and Cursor_MouseUp overrides.
            MouseEnter += new System.Windows.Input.MouseEventHandler(AccuScanCursor_MouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(AccuScanCursor_MouseLeave);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Keeps the painted rectangle and the locator in step with a new surface size. It does not
        /// request a redraw itself.
        /// </summary>
        protected override void OnSizeSurface(Size size)
        {
            m_rctCursor = new Rect(0, 0, size.Width, size.Height);
            m_nLocator = (int)(size.Width / 2);
        }


        /// <summary>
        /// While disabled, m_brCurrent is ignored rather than replaced, so the last current brush
        /// stays in the field until IsEnabled is set back to true.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (m_bIsEnabled == true)  dc.DrawRectangle(m_brCurrent, m_penBlack, m_rctCursor);
            else dc.DrawRectangle(m_brCursorDisabled, m_penBlack, m_rctCursor);
        }


        /// <summary>
        /// Starts the press animation, runs the base handling and then takes keyboard focus.
        /// Marking the event handled stops it from routing further to parent elements.
        /// </summary>
        protected override void Cursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_stbCursorDown.Begin();

            base.Cursor_MouseDown(sender, e);
            Focus();

            e.Handled = true;
        }


        /// <summary>
        /// Unlike the press handler, this leaves the event unhandled, so it keeps routing after the
        /// base handler runs.
        /// </summary>
        protected override void Cursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_stbCursorUp.Begin();

            base.Cursor_MouseUp(sender, e);
        }


        protected virtual void AccuScanCursor_MouseEnter(object sender, MouseEventArgs e)
        {
            m_stbCursorEnter.Begin();
        }


        protected virtual void AccuScanCursor_MouseLeave(object sender, MouseEventArgs e)
        {
            m_stbCursorLeave.Begin();
        }


        /// <summary>
        /// Called by IsEnabled when the cursor is disabled. It stops each of the four storyboards
        /// in turn.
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
