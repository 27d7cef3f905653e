/*
 * Runs an endless spinner animation for a user control. The constructor builds one storyboard that
 * turns the spinner canvas's RenderTransform angle from 0 to 360 degrees every 2.5 seconds. The
 * storyboard starts when the control loads. It stops on unload or through StopAnimationManually,
 * and both check the loaded flag and the clock state before stopping. A static constructor lowers
 * the default frame rate of timelines to 30.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace CircularProgressBar
{
    /// <summary>
    /// Interaction logic for CircularBar.xaml
    /// </summary>
    public partial class CircularBar : UserControl
    {
        public CircularBar()
        {
            InitializeComponent();

            // The animation must be built after InitializeComponent, because it targets
            // m_CanvasSpinner, which the XAML creates.
            this.m_CreateAnimation();
            this.Loaded += new RoutedEventHandler(this.CircularBar_Loaded);
            this.Unloaded += new RoutedEventHandler(this.CircularBar_Unloaded);
        }

        /// <summary>
        /// Create and initialize animation.
        /// </summary>
        private void m_CreateAnimation()
        {
            DoubleAnimation oAnimation = new DoubleAnimation();
            // The arguments are 0 days, 0 hours, 0 minutes, 2 seconds and 500 ms, so each full
            // turn takes 2.5 seconds.
            oAnimation.Duration = new TimeSpan(0, 0, 0, 2, 500);
            oAnimation.RepeatBehavior = RepeatBehavior.Forever;
            oAnimation.From = 0.0;
            oAnimation.To = 360;
            Storyboard.SetTarget(oAnimation, m_CanvasSpinner);
            Storyboard.SetTargetProperty(oAnimation, new PropertyPath("RenderTransform.Angle"));

            m_StoryBoard.Children.Add(oAnimation);
        }

        /// <summary>
        /// Carry on the animation when the control is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CircularBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true makes the storyboard controllable, which the later GetCurrentState and
            // Stop calls on m_CanvasSpinner rely on.
            m_StoryBoard.Begin(m_CanvasSpinner, true);
            m_IsLoaded = true;
        }

        /// <summary>
        /// Unloaded the control and stop the animation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CircularBar_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stop is only attempted once Begin has run and the clock is still active.
            if (m_IsLoaded)
            {
                if (m_StoryBoard.GetCurrentState(m_CanvasSpinner) == ClockState.Active)
                    m_StoryBoard.Stop(m_CanvasSpinner);
            }
        }

        /// <summary>
        /// Stop the animation manually.
        /// </summary>
        public void StopAnimationManually()
        {
            if (m_IsLoaded)
            {
                if (m_StoryBoard.GetCurrentState(m_CanvasSpinner) == ClockState.Active)
                    m_StoryBoard.Stop(m_CanvasSpinner);
            }
        }

        static CircularBar()
        {
            // This changes the default for every Timeline in the application, not just this
            // control's, so animations without their own rate run at 30 frames per second.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
        }

        #region Field Members
        private Storyboard m_StoryBoard = new Storyboard();
        private bool m_IsLoaded = false;
        #endregion
    }
}
