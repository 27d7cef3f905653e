/*
 * Draws a clickable white box with a gradient-filled triangle in it and raises a bubbling
 * LatchClick routed event when it is clicked while enabled. A subclass sets the pen and the four
 * colors, then calls m_SetupLatchAnimation, then SetEnable, and builds the triangle in its size
 * handler. The colors must be set before m_SetupLatchAnimation because the gradients copy them at
 * that point. Mouse enter and leave start storyboards that animate the LatchBrush dependency
 * property. Its change callback copies each animated value into m_brCurrent, which OnRender uses
 * to paint the triangle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace SharpSlider
{
    #region Latch Class

    class Latch : ChildSurface
    {
        #region Events

        /// <summary>
        /// Bubbling, so any ancestor element can handle the click; it is raised only from
        /// Latch_MouseDown, and only while the latch is enabled.
        /// </summary>
        public static readonly RoutedEvent LatchClickEvent = EventManager.RegisterRoutedEvent("LatchClick",
                                                             RoutingStrategy.Bubble, typeof(LatchClickHandler), typeof(Latch));

        public event LatchClickHandler LatchClick
        {
            add { AddHandler(LatchClickEvent, value); }
            remove { RemoveHandler(LatchClickEvent, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Both storyboards animate this property. AffectsRender makes each animated value schedule
        /// a redraw, and the callback mirrors the value into m_brCurrent for OnRender.
        /// </summary>
        public static readonly DependencyProperty LatchBrushProperty = DependencyProperty.Register("LatchBrush",
                                                                        typeof(LinearGradientBrush), typeof(Latch), new FrameworkPropertyMetadata(
                                                                        new LinearGradientBrush(), FrameworkPropertyMetadataOptions.AffectsRender,
                                                                        new PropertyChangedCallback(OnLatchBrushChanged)));

        public LinearGradientBrush LatchBrush
        {
            set { SetValue(LatchBrushProperty, value); }
            get { return (LinearGradientBrush)GetValue(LatchBrushProperty); }
        }

        /// <summary>
        /// Runs on every change, including each animation tick, so m_brCurrent always holds the
        /// brush currently being shown.
        /// </summary>
        protected static void OnLatchBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Latch latch = (Latch)d;
            latch.m_brCurrent = (LinearGradientBrush)e.NewValue;
        }

        /// <summary>
        /// Defaults to false; the callback mirrors the value into m_bEnabled, which the mouse
        /// handlers and OnRender test instead of reading the property.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled",
                                                                    typeof(bool), typeof(Latch), new FrameworkPropertyMetadata(
                                                                    false, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                    new PropertyChangedCallback(OnEnabledChanged)));

        public bool Enabled
        {
            set { SetValue(EnabledProperty, value); }
            get { return (bool)GetValue(EnabledProperty); }
        }

        protected static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Latch latch = (Latch)d;
            latch.m_bEnabled = (bool)e.NewValue;
        }
        #endregion

        #region Data Members
        protected bool m_bEnabled;
        /// <summary>
        /// Built by the subclass's OnSizeSurface and rebuilt on each resize; OnRender fills and
        /// outlines it.
        /// </summary>
        protected StreamGeometry m_Triangle;
        protected Pen m_penBlack;

        // Colors for rendering
        protected Color m_clrNormalLight;
        protected Color m_clrNormalDark;
        protected Color m_clrHighlightLight;
        protected Color m_clrHighlightDark;

        /// <summary>
        /// Written only by OnLatchBrushChanged, so it has no brush until LatchBrush is first
        /// assigned in m_SetupLatchAnimation.
        /// </summary>
        protected LinearGradientBrush m_brCurrent;
        /// <summary>
        /// A fixed grey gradient that replaces m_brCurrent whenever the latch is disabled; it is
        /// never animated.
        /// </summary>
        protected LinearGradientBrush m_brDisabled;

        private LinearGradientBrush m_brNormalGradient;
        private LinearGradientBrush m_brHighLightGradient;

        private LinearGradientBrushAnimation m_brEnterAnimation;
        private LinearGradientBrushAnimation m_brLeaveAnimation;

        /// <summary>
        /// These stay null until m_SetupLatchAnimation runs, so that call must come before the
        /// latch is enabled, because the enter and leave handlers start them while enabled.
        /// </summary>
        private Storyboard m_stbMouseEnter;
        private Storyboard m_stbMouseLeave;
        #endregion

        #region Init
        /// <summary>
        /// Builds only the disabled brush and hooks the mouse handlers; the color-dependent brushes
        /// and the animations are left to m_SetupLatchAnimation, called by the subclass.
        /// </summary>
        public Latch(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_brDisabled = new LinearGradientBrush();
            m_brDisabled.StartPoint = new Point(0.5, 0);
            m_brDisabled.EndPoint = new Point(0.5, 1);
            // The vertical gradient runs from top to bottom: light at the top, darkest at 30% of
            // the height, and light again at the bottom. The normal and highlight brushes use the
            // same stop layout.
            m_brDisabled.GradientStops.Add(new GradientStop(Color.FromArgb(255, 185, 185, 185), 0));
            m_brDisabled.GradientStops.Add(new GradientStop(Color.FromArgb(255, 64, 64, 64), 0.3));
            m_brDisabled.GradientStops.Add(new GradientStop(Color.FromArgb(255, 185, 185, 185), 1));

            MouseDown += new MouseButtonEventHandler(Latch_MouseDown);
            MouseEnter += new MouseEventHandler(Latch_MouseEnter);
            MouseLeave += new MouseEventHandler(Latch_MouseLeave);
        }

        /// <summary>
        /// Builds the normal and highlight gradients from the four colors. It wraps a 250 ms
        /// normal-to-highlight animation and a 500 ms highlight-to-normal animation in separate
        /// storyboards, both aimed at LatchBrush on this element.
        /// </summary>
        protected void m_SetupLatchAnimation()
        {
            m_brNormalGradient = new LinearGradientBrush();
            m_brNormalGradient.StartPoint = new Point(0.5, 0);
            m_brNormalGradient.EndPoint = new Point(0.5, 1);
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalLight, 0));
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalDark, 0.3));
            m_brNormalGradient.GradientStops.Add(new GradientStop(m_clrNormalLight, 1));

            m_brHighLightGradient = new LinearGradientBrush();
            m_brHighLightGradient.StartPoint = new Point(0.5, 0);
            m_brHighLightGradient.EndPoint = new Point(0.5, 1);
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighlightLight, 0));
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighlightDark, 0.3));
            m_brHighLightGradient.GradientStops.Add(new GradientStop(m_clrHighlightLight, 1));

            m_brEnterAnimation = new LinearGradientBrushAnimation();
            m_brEnterAnimation.From = m_brNormalGradient;
            m_brEnterAnimation.To = m_brHighLightGradient;
            m_brEnterAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
            // Targeting the element object directly lets Begin() run without a name scope.
            Storyboard.SetTarget(m_brEnterAnimation, this);
            Storyboard.SetTargetProperty(m_brEnterAnimation, new PropertyPath(LatchBrushProperty));

            m_stbMouseEnter = new Storyboard();
            m_stbMouseEnter.Children.Add(m_brEnterAnimation);

            m_brLeaveAnimation = new LinearGradientBrushAnimation();
            m_brLeaveAnimation.From = m_brHighLightGradient;
            m_brLeaveAnimation.To = m_brNormalGradient;
            m_brLeaveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(m_brLeaveAnimation, this);
            Storyboard.SetTargetProperty(m_brLeaveAnimation, new PropertyPath(LatchBrushProperty));

            m_stbMouseLeave = new Storyboard();
            m_stbMouseLeave.Children.Add(m_brLeaveAnimation);

            // This assignment fires OnLatchBrushChanged, which gives m_brCurrent its first brush.
            LatchBrush = m_brNormalGradient;
        }
        #endregion

        #region Mouse actions
        /// <summary>
        /// Marks the event handled and takes focus even when disabled, so a click on a disabled
        /// latch still stops there but raises no LatchClick.
        /// </summary>
        protected virtual void Latch_MouseDown(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            Focus();

            if (m_bEnabled)
                RaiseEvent(new RoutedEventArgs(LatchClickEvent, this));
        }

        /// <summary>
        /// From is fixed, so starting this animation always begins at the normal gradient, even if
        /// a leave animation is still running.
        /// </summary>
        protected virtual void Latch_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (m_bEnabled)
                m_stbMouseEnter.Begin();
        }

        protected virtual void Latch_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (m_bEnabled)
                m_stbMouseLeave.Begin();
        }
        #endregion

        #region Externally available functions
        /// <summary>
        /// The property's callback updates m_bEnabled, and the redraw switches the triangle between
        /// m_brCurrent and the grey brush. A storyboard that is already running is neither stopped
        /// nor reset.
        /// </summary>
        public void SetEnable(bool bEnabled)
        {
            Enabled = bEnabled;

            InvalidateVisual();
        }

        public bool GetEnable()
        {
            return Enabled;
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Draws a white rectangle bordered with m_penBlack over the whole surface, then fills and
        /// outlines the triangle with the same brush, using a 1 px pen.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            dc.DrawRectangle(Brushes.White, m_penBlack, new Rect(0, 0, GetWidth(), GetHeight()));

            if (m_bEnabled)
                dc.DrawGeometry(m_brCurrent, new Pen(m_brCurrent, 1), m_Triangle);
            else
                dc.DrawGeometry(m_brDisabled, new Pen(m_brDisabled, 1), m_Triangle);
        }
        #endregion
    }
    #endregion

    #region MainLatchRight Class

    /// <summary>
    /// A green latch that points right; it starts disabled because its constructor ends with
    /// SetEnable(false).
    /// </summary>
    class MainLatchRight : Latch
    {
        #region Constructor
        public MainLatchRight(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_penBlack = new Pen(Brushes.Black, 1);
            m_clrNormalLight = Color.FromArgb(255, 150, 255, 150);
            m_clrNormalDark = Color.FromArgb(255, 3, 185, 3);
            m_clrHighlightLight = Color.FromArgb(255, 183, 255, 183);
            m_clrHighlightDark = Color.FromArgb(255, 10, 232, 10);

            m_SetupLatchAnimation();
            SetEnable(false);
        }
        #endregion

        #region Events
        /// <summary>
        /// Rebuilds a right-pointing triangle inset 4 px from the edges. For a 20x30 surface: the
        /// tip is at (16,15) and the base runs from (4,4) to (4,26).
        /// </summary>
        protected override void OnSizeSurface(Size size)
        {
            m_Triangle = new StreamGeometry();
            StreamGeometryContext sgc = m_Triangle.Open();
            sgc.BeginFigure(new Point(size.Width - 4, size.Height / 2), true, true);
            sgc.LineTo(new Point(4, 4), true, false);
            sgc.LineTo(new Point(4, size.Height - 4), true, false);
            sgc.LineTo(new Point(size.Width - 4, size.Height / 2), true, false);

            sgc.Close();
            m_Triangle.FillRule = FillRule.Nonzero;
        }
        #endregion
    }
    #endregion
}
