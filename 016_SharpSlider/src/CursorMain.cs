/*
 * Draws a slider's cursor as a near-invisible fill, a rounded gradient frame and a thin vertical
 * locator line, and animates the frame between normal, highlight and pressed gradients as the
 * mouse enters, leaves, presses and releases. The constructor builds the three gradients and four
 * storyboards, each aimed at the CursorBrush dependency property of this same instance. When a
 * storyboard changes that property, the change callback passes the new brush to the CursorBrush
 * setter, which stores it in m_brCurrent and invalidates the visual so OnRender redraws with it.
 * The locator's x position is set in the constructor and again whenever the surface is resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharpSlider
{
    class CursorMain : Cursor
    {
        /// <summary>
        /// Registered with type Brush, but the change callback casts every new value to
        /// LinearGradientBrush, so anything assigned or animated onto it must be a
        /// LinearGradientBrush.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CursorBrushProperty;

        private System.Windows.Media.Color m_clrNormalLight;
        private System.Windows.Media.Color m_clrNormalDark;
        private System.Windows.Media.Color m_clrHighLightLight;
        private System.Windows.Media.Color m_clrHighLightDark;
        private System.Windows.Media.Color m_clrPressedLight;
        private System.Windows.Media.Color m_clrPressedDark;
        private System.Windows.Media.Color m_clrTranslucent;

        /// <summary>
        /// The alpha of 1 out of 255 keeps the fill almost invisible, yet it is a real non-null
        /// brush, so WPF treats the painted interior as hit-testable for mouse events.
        /// </summary>
        private System.Windows.Media.SolidColorBrush m_brTranslucent;
        private System.Windows.Media.LinearGradientBrush m_brNormalGradient;
        private System.Windows.Media.LinearGradientBrush m_brHighLightGradient;
        private System.Windows.Media.LinearGradientBrush m_brPressedGradient;
        /// <summary>
        /// Holds the brush the frame is drawn with; it starts as the normal gradient and is then
        /// replaced on every animation step via the CursorBrush setter.
        /// </summary>
        private System.Windows.Media.LinearGradientBrush m_brCurrent;

        private LinearGradientBrushAnimation m_brEnterAnimation;
        private LinearGradientBrushAnimation m_brLeaveAnimation;
        private Storyboard m_stbMouseEnter;
        private Storyboard m_stbMouseLeave;

        private LinearGradientBrushAnimation m_brMouseDownAnimation;
        private LinearGradientBrushAnimation m_brMouseUpAnimation;
        private Storyboard m_stbMouseDown;
        private Storyboard m_stbMouseUp;

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);

            // For a 40 by 20 surface, the fill covers x 3 to 40 and y 3 to 20, while the frame
            // below outlines 0 to 37 by 0 to 17 with a 6 pixel pen centred on that edge.
            dc.DrawRectangle(m_brTranslucent, null, new Rect(3, 3, GetWidth() - 3, GetHeight() - 3));
            dc.DrawRoundedRectangle(null, new System.Windows.Media.Pen(m_brCurrent, 6), new Rect(0, 0, GetWidth() - 3, GetHeight() - 3), 5, 5);
            // The line runs from y 3 to GetHeight() - 6, so on a 20 pixel high surface it spans y
            // 3 to 14.
            dc.DrawLine(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1), new Point(m_nLocator, 3), new Point(m_nLocator, GetHeight() - 6));
        }

        protected override void OnSizeSurface(Size size)
        {
            // Centres the locator: width 40 gives 40 / 2 - 1 = 19, and width 41 gives 19.5, which
            // the int cast truncates to 19.
            m_nLocator = (int)(size.Width / 2.0 - 1.0);
        }

        protected virtual void CursorMain_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The enter animation has a fixed From of the normal gradient, so it starts there even
            // if a leave animation is still running.
            m_stbMouseEnter.Begin();
        }

        protected virtual void CursorMain_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_stbMouseLeave.Begin();
        }
        protected override void Cursor_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Focus is taken before the pressed animation starts and before the base class handles
            // the press.
            this.Focus();

            m_stbMouseDown.Begin();

            base.Cursor_MouseDown(sender, e);
        }

        protected override void Cursor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_stbMouseUp.Begin();

            base.Cursor_MouseUp(sender, e);
        }

        public System.Windows.Media.LinearGradientBrush CursorBrush
        {
            get { return m_brCurrent; }
            // Invalidating here makes each animated value visible, since OnRender reads
            // m_brCurrent rather than the dependency property.
            set { m_brCurrent = value;  this.InvalidateVisual(); }
        }

        /// <summary>
        /// This is the only link from the animated dependency property back to m_brCurrent: each
        /// new value is cast and routed through the CursorBrush setter.
        /// </summary>
        protected static void
        OnCursorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CursorMain)d).CursorBrush = (System.Windows.Media.LinearGradientBrush)e.NewValue;
        }

        public CursorMain(double SurfaceWidth, double SurfaceHeight) : base(SurfaceWidth, SurfaceHeight)
        {
            m_nLocator = (int)(SurfaceWidth / 2.0 - 1.0);

            m_clrTranslucent = System.Windows.Media.Color.FromArgb(1, 255, 255, 255);
            m_brTranslucent = new SolidColorBrush(m_clrTranslucent);

            m_clrNormalLight = System.Windows.Media.Color.FromArgb(255, 255, 213, 162);
            m_clrNormalDark = System.Windows.Media.Color.FromArgb(255, 252, 129, 8);

            m_brNormalGradient = new LinearGradientBrush();
            m_brNormalGradient.StartPoint = new Point(0.5, 0);
            m_brNormalGradient.EndPoint = new Point(0.5, 1);
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalLight, 0));
            // With StartPoint and EndPoint both at x 0.5 the gradient is vertical: light at the
            // top, darkest one third of the way down, and light again at the bottom.
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalDark, 0.33));
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalLight, 1));

            m_clrHighLightLight = System.Windows.Media.Color.FromArgb(255, 255, 223, 153);
            m_clrHighLightDark = System.Windows.Media.Color.FromArgb(255, 253, 172, 17);

            m_brHighLightGradient = new LinearGradientBrush();
            m_brHighLightGradient.StartPoint = new Point(0.5, 0);
            m_brHighLightGradient.EndPoint = new Point(0.5, 1);
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighLightLight, 0));
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighLightDark, 0.33));
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighLightLight, 1));

            m_clrPressedLight = System.Windows.Media.Color.FromArgb(255, 255, 164, 67);
            m_clrPressedDark = System.Windows.Media.Color.FromArgb(255, 187, 95, 5);

            m_brPressedGradient = new LinearGradientBrush();
            m_brPressedGradient.StartPoint = new Point(0.5, 0);
            m_brPressedGradient.EndPoint = new Point(0.5, 1);
            m_brPressedGradient.GradientStops.Add(new GradientStop(m_clrPressedLight, 0));
            m_brPressedGradient.GradientStops.Add(new GradientStop(m_clrPressedDark, 0.33));
            m_brPressedGradient.GradientStops.Add(new GradientStop(m_clrPressedLight, 1));

            // All four animations read these gradient objects as fixed From and To values, so they
            // are built before the storyboards.
            m_brCurrent = m_brNormalGradient;

            m_brEnterAnimation = new LinearGradientBrushAnimation();
            m_brEnterAnimation.From = m_brNormalGradient;
            m_brEnterAnimation.To = m_brHighLightGradient;
            // Durations differ by transition: entering takes 250 ms, leaving 500 ms, and pressing
            // and releasing 100 ms each.
            m_brEnterAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
            // Targeting the element object directly lets each storyboard be started with a plain
            // Begin() call, with no named element to look up.
            Storyboard.SetTarget(m_brEnterAnimation, this);
            // CursorBrushProperty is already set here because the static constructor runs before
            // any instance constructor.
            Storyboard.SetTargetProperty(m_brEnterAnimation, new PropertyPath(CursorBrushProperty));
            m_stbMouseEnter = new Storyboard();
            m_stbMouseEnter.Children.Add(m_brEnterAnimation);

            m_brLeaveAnimation = new LinearGradientBrushAnimation();
            m_brLeaveAnimation.From = m_brHighLightGradient;
            m_brLeaveAnimation.To = m_brNormalGradient;
            m_brLeaveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(m_brLeaveAnimation, this);
            Storyboard.SetTargetProperty(m_brLeaveAnimation, new PropertyPath(CursorBrushProperty));
            m_stbMouseLeave = new Storyboard();
            m_stbMouseLeave.Children.Add(m_brLeaveAnimation);

            m_brMouseDownAnimation = new LinearGradientBrushAnimation();
            m_brMouseDownAnimation.From = m_brHighLightGradient;
            m_brMouseDownAnimation.To = m_brPressedGradient;
            m_brMouseDownAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(m_brMouseDownAnimation, this);
            Storyboard.SetTargetProperty(m_brMouseDownAnimation, new PropertyPath(CursorBrushProperty));
            m_stbMouseDown = new Storyboard();
            m_stbMouseDown.Children.Add(m_brMouseDownAnimation);

            m_brMouseUpAnimation = new LinearGradientBrushAnimation();
            m_brMouseUpAnimation.From = m_brPressedGradient;
            m_brMouseUpAnimation.To = m_brHighLightGradient;
            m_brMouseUpAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(m_brMouseUpAnimation, this);
            Storyboard.SetTargetProperty(m_brMouseUpAnimation, new PropertyPath(CursorBrushProperty));
            m_stbMouseUp = new Storyboard();
            m_stbMouseUp.Children.Add(m_brMouseUpAnimation);

            // Only enter and leave are hooked here; press and release come in through the
            // overridden Cursor_MouseDown and Cursor_MouseUp.
            MouseEnter += new System.Windows.Input.MouseEventHandler(CursorMain_MouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(CursorMain_MouseLeave);

        }

        static CursorMain()
        {
            // The default value is a new empty LinearGradientBrush, so the property holds a value
            // of the type the change callback casts to before any animation runs.
            CursorMain.CursorBrushProperty = DependencyProperty.Register("CursorBrush", typeof(Brush), typeof(CursorMain), new PropertyMetadata(new LinearGradientBrush(), new PropertyChangedCallback(OnCursorBrushChanged)));
        }
    }
}
