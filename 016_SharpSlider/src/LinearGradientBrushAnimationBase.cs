namespace SharpSlider {
	using System;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	/// <summary>
	/// Base class for animations that produce <see cref="LinearGradientBrush"/> values.
	/// </summary>
	public abstract class LinearGradientBrushAnimationBase : AnimationTimeline {

		protected LinearGradientBrushAnimationBase() : base() {
		}

		/// <summary>
        /// Implementation of <see cref="System.Windows.Freezable.Clone()"/>.
        /// </summary>
        /// <returns>The copy.</returns>
        public new LinearGradientBrushAnimationBase Clone() {
            // Hides the base Clone so callers receive the typed copy without casting.
            return (LinearGradientBrushAnimationBase)base.Clone();
        }

		/// <summary>
		/// Override of <seealso cref="System.Windows.Media.Animation.AnimationTimeline.GetCurrentValue"/>.
		/// </summary>
		/// <param name="defaultOriginValue">
		/// The suggested origin value, used if the animation does not have its own explicit value or 
		/// a base value.
		/// </param>
		/// <param name="defaultDestinationValue">
		/// The suggested destination value, used if the animation does not have its own explicit value 
		/// or a base value.
		/// </param>
		/// <param name="animationClock">
		/// The AnimationClock which can generate the CurrentTimeState.
		/// </param>
		/// <returns>
		/// The calculated value of the animation.
		/// </returns>
		public sealed override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock) {
			// Null origin or destination values are rejected before the cast, so derived classes
			// never receive nulls through this path.
			if (defaultOriginValue == null) {
				throw new ArgumentNullException("defaultOriginValue");
			}
			if (defaultDestinationValue == null) {
				throw new ArgumentNullException("defaultDestinationValue");
			}
			// The untyped values are cast, so origin and destination values that are not
			// LinearGradientBrush throw InvalidCastException.
			return GetCurrentValue((LinearGradientBrush)defaultOriginValue, (LinearGradientBrush)defaultDestinationValue, animationClock);
		}

		/// <summary>
		/// When implemented in a derived class, creates a new animation value for this animation.
		/// </summary>
		/// <param name="defaultOriginValue">
		/// The suggested origin value, used if the animation does not have its own explicit value or 
		/// a base value.
		/// </param>
		/// <param name="defaultDestinationValue">
		/// The suggested destination value, used if the animation does not have its own explicit value 
		/// or a base value.
		/// </param>
		/// <param name="animationClock">
		/// The AnimationClock which can generate the CurrentTimeState.
		/// </param>
		/// <returns>
		/// The new animation value for this animation.
		/// </returns>
		protected abstract LinearGradientBrush GetCurrentValueCore(LinearGradientBrush defaultOriginValue, LinearGradientBrush defaultDestinationValue, AnimationClock animationClock);

		/// <summary>
		/// Returns the animated value of the property that the current animation is changing.
		/// </summary>
		/// <param name="defaultOriginValue">
		/// The suggested origin value, used if the animation does not have its own explicit value or 
		/// a base value.
		/// </param>
		/// <param name="defaultDestinationValue">
		/// The suggested destination value, used if the animation does not have its own explicit value 
		/// or a base value.
		/// </param>
		/// <param name="animationClock">
		/// The AnimationClock which can generate the CurrentTimeState.
		/// </param>
		/// <returns>
		/// The animated value of the property.
		/// </returns>
		public new LinearGradientBrush GetCurrentValue(LinearGradientBrush defaultOriginValue, LinearGradientBrush defaultDestinationValue, AnimationClock animationClock) {
			// ReadPreamble verifies thread access before the animation state is read.
			this.ReadPreamble();
			if (animationClock == null) {
				throw new ArgumentNullException("animationClock");
			}

			// A stopped clock yields the destination value unchanged, so GetCurrentValueCore runs
			// only while the clock is active or filling.
			if (animationClock.CurrentState == ClockState.Stopped) {
				return defaultDestinationValue;
			}

            return this.GetCurrentValueCore(defaultOriginValue, defaultDestinationValue, animationClock);
		}

		/// <summary>
		/// Gets the type of value produced by this timeline. 
		/// </summary>
		/// <value>The type of value produced by the timeline.</value>
		public override Type TargetPropertyType {
			get {
				// This tells the animation system that the timeline may only animate properties of
				// type LinearGradientBrush.
				return typeof(LinearGradientBrush);
			}
		}
	}
}
