/*
 * Animates a LinearGradientBrush from From to To by linear interpolation at the clock's progress
 * p. The start and end points, and each gradient stop's colour and offset, become From + (To −
 * From) × p. Stops are paired by index, so both brushes need the same number of stops; otherwise
 * the animation stays on From. A new brush is built on every tick.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace SharpSlider
{
    public class LinearGradientBrushAnimation : LinearGradientBrushAnimationBase
    {
        /// <summary>
        /// Both defaults are new brushes with no stops, so an unset pair matches in count and
        /// animates to a brush that has points but no stops.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From",
                                        typeof(LinearGradientBrush),
                                        typeof(LinearGradientBrushAnimation),
                                        new PropertyMetadata(new LinearGradientBrush(), AnimationFunction_Changed));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To",
                                        typeof(LinearGradientBrush),
                                        typeof(LinearGradientBrushAnimation),
                                        new PropertyMetadata(new LinearGradientBrush(), AnimationFunction_Changed));

        private static void AnimationFunction_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearGradientBrush brush = (LinearGradientBrush)e.NewValue;
        }

        public LinearGradientBrush From
        {
            get { return (LinearGradientBrush)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public LinearGradientBrush To
        {
            get { return (LinearGradientBrush)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public LinearGradientBrushAnimation()
            : base()
        {
        }

        public LinearGradientBrushAnimation(LinearGradientBrush fromValue, LinearGradientBrush toValue, Duration duration)
            : this()
        {
            From = fromValue;
            To = toValue;
            Duration = duration;
        }

        /// <summary>
        /// defaultOriginValue and defaultDestinationValue are ignored; only From and To drive the
        /// result.
        /// </summary>
        protected override LinearGradientBrush GetCurrentValueCore(
            LinearGradientBrush defaultOriginValue,
            LinearGradientBrush defaultDestinationValue,
            AnimationClock animationClock)
        {
            if (From.GradientStops.Count != To.GradientStops.Count)
            {
                return From;
            }

            // Progress is null when the clock is not active, so From is shown then.
            if (animationClock.CurrentProgress == null)
            {
                return From;
            }

            LinearGradientBrush result = new LinearGradientBrush();
            result.StartPoint = From.StartPoint +
                                (To.StartPoint - From.StartPoint) * (double)animationClock.CurrentProgress.Value;
            result.EndPoint = From.EndPoint +
                              (To.EndPoint - From.EndPoint) * (double)animationClock.CurrentProgress.Value;

            for (int i = 0; i < From.GradientStops.Count; i++)
            {
                GradientStop firstGradienstop = From.GradientStops[i];
                GradientStop secondGradienstop = To.GradientStops[i];

                Color color1 = firstGradienstop.Color;
                Color color2 = secondGradienstop.Color;

                // Colour blend is (c2 − c1) × p + c1, channel by channel, alpha included.
                Color newColor = Color.Subtract(color2, color1);
                newColor = Color.Multiply(newColor, (float)animationClock.CurrentProgress.Value);
                newColor = Color.Add(newColor, color1);

                double offset1 = (double)firstGradienstop.Offset;
                double offset2 = (double)secondGradienstop.Offset;
                // Example: offsets 0.2 and 0.6 at p = 0.25 give 0.2 + 0.4 × 0.25 = 0.3.
                double offset = offset1 +
                                 (offset2 - offset1) * (double)animationClock.CurrentProgress.Value;

                result.GradientStops.Add(new GradientStop(newColor, offset));
            }

            return result;
        }

        /// <summary>
        /// Freezable needs this to make copies of the animation; WPF then copies the dependency
        /// property values onto the new instance.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new LinearGradientBrushAnimation();
        }
    }

}
