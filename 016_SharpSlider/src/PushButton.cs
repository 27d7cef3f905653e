/*
 * Draws a clickable button as a rounded gradient rectangle holding either a centred bitmap or a
 * set of stream geometries, and switches between released and pressed drawings in response to the
 * mouse. The content is supplied after construction by SetGeometery or SetUriSources. Each of
 * these builds storyboards that drive the ButtonBrush or HighlightOpacity dependency properties,
 * whose change callbacks copy the animated value into plain fields and redraw. The mouse handlers
 * flip m_bState and start those storyboards, while IsEnabled and IsAnimated stop them and restore
 * the brushes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SharpSlider {
	/// <summary>
	/// A push button drawn with a gradient background and either an image or geometry.
	/// </summary>
	internal class PushButton : ChildSurface {

		#region dependency properties

		/// <summary>
		/// Defines the ButtonBrushProperty
		/// </summary>
		public static readonly DependencyProperty ButtonBrushProperty =
							DependencyProperty.Register("ButtonBrush",
							typeof(Brush), typeof(PushButton),
							new PropertyMetadata(new LinearGradientBrush(), OnButtonBrushChanged));

		/// <summary>
		/// Change callback for the ButtonBrush property.
		/// </summary>
		protected static void OnButtonBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((PushButton)d).ButtonBrush = (LinearGradientBrush)e.NewValue;
		}

		/// <summary>
		/// Defines the HighlightOpacityProperty
		/// </summary>
		public static readonly DependencyProperty HighlightOpacityProperty =
							DependencyProperty.Register("HighlightOpacity",
							typeof(double), typeof(PushButton),
							new PropertyMetadata((double)0.0f, OnHighlightOpacityChanged));

		/// <summary>
		/// Change callback for the HighlightOpacity property.
		/// </summary>
		protected static void OnHighlightOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((PushButton)d).BmpHighlightOpacity = (double)e.NewValue;
		}

		#endregion dependency properties

		/// <summary>
		/// Starts released, enabled and not animated. The background brushes run top to bottom from
		/// light to dark, and the pressed pair is darker than the released one: 255 to 220 per
		/// channel released, versus 230 to 180 pressed.
		/// </summary>
		public PushButton(double SurfaceWidth, double SurfaceHeight) :
						base(SurfaceWidth, SurfaceHeight) {

			m_bState = false;
			m_dBmpHighlightOpacity = 0.0f;
			m_bIsAnimated = false;
			m_bIsEnabled = true;

			m_clrUpLight = Color.FromArgb(255, 255, 255, 255);
			m_clrUpDark = Color.FromArgb(255, 220, 220, 220);
			m_clrDownLight = Color.FromArgb(255, 230, 230, 230);
			m_clrDownDark = Color.FromArgb(255, 180, 180, 180);
			m_brButtonUp = new LinearGradientBrush();
			m_brButtonUp.StartPoint = new Point(0.5f, 0.0f);
			m_brButtonUp.EndPoint = new Point(0.5f, 1.0f);
			m_brButtonUp.GradientStops.Add(new GradientStop(m_clrUpLight, 0.0f));
			m_brButtonUp.GradientStops.Add(new GradientStop(m_clrUpDark, 1.0f));

			m_brButtonDown = new LinearGradientBrush();
			m_brButtonDown.StartPoint = new Point(0.5f, 0.0f);
			m_brButtonDown.EndPoint = new Point(0.5f, 1.0f);
			m_brButtonDown.GradientStops.Add(new GradientStop(m_clrDownLight, 0.0f));
			m_brButtonDown.GradientStops.Add(new GradientStop(m_clrDownDark, 1.0f));

			//register mouse callbacks
			MouseDown += new MouseButtonEventHandler(this.PushButton_MouseDown);
			// The handlers are attached once here, and each reads m_bIsEnabled and m_bIsAnimated
			// when it runs, so later changes to those flags need no re-registration.
			MouseUp += new MouseButtonEventHandler(this.PushButton_MouseUp);
			MouseEnter += new MouseEventHandler(this.PushButton_MouseEnter);
			MouseLeave += new MouseEventHandler(this.PushButton_MouseLeave);
		}

		/// <summary>
		/// Internal method for stopping all button animations.
		/// </summary>
		protected void m_StopAllAnimations() {
			// Each storyboard stays null until SetGeometery or SetUriSources creates it, so every
			// Stop is guarded.
			if (m_stbShapeDown != null)
				m_stbShapeDown.Stop();

			if (m_stbShapeUp != null)
				m_stbShapeUp.Stop();

			if (m_stbShapeEnter != null)
				m_stbShapeEnter.Stop();

			if (m_stbShapeLeave != null)
				m_stbShapeLeave.Stop();
		}

		/// <summary>
		/// Draws the button background and its image or geometry.
		/// </summary>
		/// <param name="dc">drawing context</param>
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			//draw button
			if ((m_bState == false) || (m_bIsEnabled == false)) {
				// A disabled button uses the released layout regardless of m_bState. The outline
				// is a black pen 0.5 wide with a corner radius of 3.
				dc.DrawRoundedRectangle(m_brButtonUp, new Pen(Brushes.Black, 0.5), new Rect(0, 0, GetWidth(), GetHeight()), 3, 3);

				if (m_bmpButton != null) {
					// The bitmap is centred by subtracting half its size from half the surface
					// size; for example, a 16-wide image on a 40-wide surface lands at x = 20 - 8
					// = 12.
					dc.DrawImage(m_bmpButton, new Rect(GetWidth() / 2.0 - m_bmpButton.Width / 2.0, GetHeight() / 2.0 - m_bmpButton.Height / 2.0, m_bmpButton.Width, m_bmpButton.Height));

					if (m_bmpHighlightButton != null) {
						// The highlight image is drawn over the normal one at the animated
						// opacity, so at 0 only the normal image shows and at 1 the highlight
						// shows fully on top.
						dc.PushOpacity(m_dBmpHighlightOpacity);
						dc.DrawImage(m_bmpHighlightButton, new Rect(GetWidth() / 2.0 - m_bmpHighlightButton.Width / 2.0, GetHeight() / 2.0 - m_bmpHighlightButton.Height / 2.0, m_bmpHighlightButton.Width, m_bmpHighlightButton.Height));
					}
				}
				else if (m_geoShapeUp != null) {
					// Geometries are filled and outlined with m_brCurrent, which the enter, leave,
					// down and up animations keep replacing through ButtonBrush.
					for (int i = 0; i < m_geoShapeUp.Length; i++)
						dc.DrawGeometry(m_brCurrent, new Pen(m_brCurrent, 1.0f), m_geoShapeUp[i]);
				}
			}
			else {
				dc.DrawRoundedRectangle(m_brButtonDown, new Pen(Brushes.Black, 0.5), new Rect(0, 0, GetWidth(), GetHeight()), 3, 3);

				if (m_bmpButton != null) {
					// In the pressed layout the image shifts one unit right and one unit down, and
					// no highlight image is drawn.
					dc.DrawImage(m_bmpButton, new Rect(GetWidth() / 2.0 - m_bmpButton.Width / 2.0 + 1.0, GetHeight() / 2.0 - m_bmpButton.Height / 2.0 + 1.0, m_bmpButton.Width, m_bmpButton.Height));
				}
				else if (m_geoShapeUp != null) {
					for (int i = 0; i < m_geoShapeDown.Length; i++)
						dc.DrawGeometry(m_brCurrent, new Pen(m_brCurrent, 1.0f), m_geoShapeDown[i]);
				}
			}
		}

		/// <summary>
		/// Mouse down callback.
		/// </summary>
		protected void PushButton_MouseDown(object sender, MouseButtonEventArgs e) {
			// Enabled presses are left unhandled so the event keeps routing to parents, while the
			// else branch marks disabled presses handled to stop them there.
			if (m_bIsEnabled) {
				e.Handled = false;
				m_bState = true;

				if (m_bIsAnimated) {
					// Without a down storyboard, for example after only SetUriSources, the pressed
					// look only needs a redraw that picks up the new m_bState.
					if (m_stbShapeDown != null)
						m_stbShapeDown.Begin();
					else
						this.InvalidateVisual();
				}
				else {
					this.InvalidateVisual();
				}

				// Capturing the mouse makes the matching MouseUp arrive here even if the button is
				// released with the pointer outside it, so m_bState returns to false.
				CaptureMouse();
			}
			else {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Mouse up callback.
		/// </summary>
		protected void PushButton_MouseUp(object sender, MouseButtonEventArgs e) {
			// Mirrors the press handler: it clears the pressed state, animates or redraws, then
			// releases the capture taken on MouseDown.
			if (m_bIsEnabled) {
				e.Handled = false;
				m_bState = false;

				if (m_bIsAnimated) {
					// After SetGeometery the up animation ends on the highlight brush rather than
					// the plain up brush, which is the same brush the enter animation ends on.
					if (m_stbShapeUp != null)
						m_stbShapeUp.Begin();
					else
						this.InvalidateVisual();
				}
				else {
					this.InvalidateVisual();
				}

				ReleaseMouseCapture();
			}
			else {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Mouse enter callback.
		/// </summary>
		protected void PushButton_MouseEnter(object sender, MouseEventArgs e) {
			// Enter and leave are always marked handled, even when the button is disabled or not
			// animated.
			e.Handled = true;
			if ((m_bIsAnimated == true) && (m_bIsEnabled == true)) {
				// This storyboard animates ButtonBrush if SetGeometery ran last, or
				// HighlightOpacity if SetUriSources ran last.
				if (m_stbShapeEnter != null)
					m_stbShapeEnter.Begin();
			}
		}

		/// <summary>
		/// Mouse leave callback.
		/// </summary>
		protected void PushButton_MouseLeave(object sender, MouseEventArgs e) {
			e.Handled = true;
			if ((m_bIsAnimated == true) && (m_bIsEnabled == true)) {
				if (m_stbShapeLeave != null)
					m_stbShapeLeave.Begin();
			}
		}

		/// <summary>
		/// Sets the internal geometry and loads associated brushes.
		/// </summary>
		public void SetGeometery(StreamGeometry[] ShapeUp, StreamGeometry[] ShapeDown, Color clrUpDark, Color clrUpLight, Color clrDownDark, Color clrDownLight, Color clrHighlightDark, Color clrHighlightLight, Color clrDisabledDark, Color clrDisabledLight) {

			// The arrays are kept by reference. ShapeDown must be non-null whenever ShapeUp is,
			// because the pressed drawing iterates it.
			m_geoShapeUp = ShapeUp;
			m_geoShapeDown = ShapeDown;
			m_clrShapeUpDark = clrUpDark;
			m_clrShapeUpLight = clrUpLight;
			m_clrShapeDownDark = clrDownDark;
			m_clrShapeDownLight = clrDownLight;
			m_clrShapeHighlightDark = clrHighlightDark;
			m_clrShapeHighlightLight = clrHighlightLight;
			m_clrDisabledDark = clrDisabledDark;
			m_clrDisabledLight = clrDisabledLight;

			// The shape brushes run diagonally from light at the top left to dark at the bottom
			// right, unlike the vertical background brushes.
			m_brShapeDisabled = new LinearGradientBrush();
			m_brShapeDisabled.StartPoint = new Point(0.0f, 0.0f);
			m_brShapeDisabled.EndPoint = new Point(1.0f, 1.0f);
			m_brShapeDisabled.GradientStops.Add(new GradientStop(m_clrDisabledLight, 0.0f));
			m_brShapeDisabled.GradientStops.Add(new GradientStop(m_clrDisabledDark, 1.0f));

			//initialize brushes
			m_brShapeUp = new LinearGradientBrush();
			m_brShapeUp.StartPoint = new Point(0.0f, 0.0f);
			m_brShapeUp.EndPoint = new Point(1.0f, 1.0f);
			m_brShapeUp.GradientStops.Add(new GradientStop(m_clrShapeUpLight, 0.0f));
			m_brShapeUp.GradientStops.Add(new GradientStop(m_clrShapeUpDark, 1.0f));
			// Starting with the up brush makes the geometry visible before any animation or state
			// change.
			m_brCurrent = m_brShapeUp;

			m_brShapeDown = new LinearGradientBrush();
			m_brShapeDown.StartPoint = new Point(0.0f, 0.0f);
			m_brShapeDown.EndPoint = new Point(1.0f, 1.0f);
			m_brShapeDown.GradientStops.Add(new GradientStop(m_clrShapeDownLight, 0.0f));
			m_brShapeDown.GradientStops.Add(new GradientStop(m_clrShapeDownDark, 1.0f));

			m_brShapeHighLight = new LinearGradientBrush();
			m_brShapeHighLight.StartPoint = new Point(0.0f, 0.0f);
			m_brShapeHighLight.EndPoint = new Point(1.0f, 1.0f);
			m_brShapeHighLight.GradientStops.Add(new GradientStop(m_clrShapeHighlightLight, 0.0f));
			m_brShapeHighLight.GradientStops.Add(new GradientStop(m_clrShapeHighlightDark, 1.0f));

			//initialize animation

			//bounce into highlight state
			m_brEnterAnimation = new LinearGradientBrushAnimation();
			// All four brush animations target ButtonBrushProperty on this button: enter goes from
			// up to highlight in 250 ms, leave from highlight to up in 150 ms, down from highlight
			// to pressed in 150 ms, and up from pressed back to highlight in 500 ms.
			m_brEnterAnimation.From = m_brShapeUp;
			m_brEnterAnimation.To = m_brShapeHighLight;
			m_brEnterAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
			Storyboard.SetTarget(m_brEnterAnimation, this);
			Storyboard.SetTargetProperty(m_brEnterAnimation, new PropertyPath(PushButton.ButtonBrushProperty));

			// Each animation sits alone in its own storyboard, so the handlers can start and stop
			// each transition independently.
			m_stbShapeEnter = new Storyboard();
			m_stbShapeEnter.Children.Add(m_brEnterAnimation);

			//bounce into up state
			m_brLeaveAnimation = new LinearGradientBrushAnimation();
			m_brLeaveAnimation.From = m_brShapeHighLight;
			m_brLeaveAnimation.To = m_brShapeUp;
			m_brLeaveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));
			Storyboard.SetTarget(m_brLeaveAnimation, this);
			Storyboard.SetTargetProperty(m_brLeaveAnimation, new PropertyPath(PushButton.ButtonBrushProperty));

			m_stbShapeLeave = new Storyboard();
			m_stbShapeLeave.Children.Add(m_brLeaveAnimation);

			//animate into down state
			m_brDownAnimation = new LinearGradientBrushAnimation();
			// Because From is set explicitly, a press always starts from the highlight brush,
			// whatever brush is showing at that moment.
			m_brDownAnimation.From = m_brShapeHighLight;
			m_brDownAnimation.To = m_brShapeDown;
			m_brDownAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));
			Storyboard.SetTarget(m_brDownAnimation, this);
			Storyboard.SetTargetProperty(m_brDownAnimation, new PropertyPath(PushButton.ButtonBrushProperty));

			m_stbShapeDown = new Storyboard();
			m_stbShapeDown.Children.Add(m_brDownAnimation);

			//animate into up state
			m_brUpAnimation = new LinearGradientBrushAnimation();
			m_brUpAnimation.From = m_brShapeDown;
			m_brUpAnimation.To = m_brShapeHighLight;
			m_brUpAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
			Storyboard.SetTarget(m_brUpAnimation, this);
			Storyboard.SetTargetProperty(m_brUpAnimation, new PropertyPath(PushButton.ButtonBrushProperty));

			m_stbShapeUp = new Storyboard();
			m_stbShapeUp.Children.Add(m_brUpAnimation);

			// Setting the flag here turns animation on even if IsAnimated was set to false
			// earlier, and the redraw shows the new geometry at once.
			m_bIsAnimated = true;

			this.InvalidateVisual();
		}

		/// <summary>
		/// Sets the internal sources and loads associated brushes.
		/// </summary>
		public void SetUriSources(string sBmpNormal, string sBmpHighlight) {

			//bounce the highlight image on
			m_dblEnterAnimation = new DoubleAnimation();
			// These opacity storyboards overwrite m_stbShapeEnter and m_stbShapeLeave, replacing
			// any brush animations that SetGeometery built, while the down and up storyboards are
			// left as they were.
			m_dblEnterAnimation.From = (double)0.0f;
			m_dblEnterAnimation.To = 1.0f;
			m_dblEnterAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
			Storyboard.SetTarget(m_dblEnterAnimation, this);
			Storyboard.SetTargetProperty(m_dblEnterAnimation, new PropertyPath(PushButton.HighlightOpacityProperty));

			m_stbShapeEnter = new Storyboard();
			m_stbShapeEnter.Children.Add(m_dblEnterAnimation);

			//fade off the highlight image
			m_dblLeaveAnimation = new DoubleAnimation();
			// The fade-out takes 500 ms, twice the 250 ms fade-in.
			m_dblLeaveAnimation.From = 1.0f;
			m_dblLeaveAnimation.To = (double)0.0f;
			m_dblLeaveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
			Storyboard.SetTarget(m_dblLeaveAnimation, this);
			Storyboard.SetTargetProperty(m_dblLeaveAnimation, new PropertyPath(PushButton.HighlightOpacityProperty));

			m_stbShapeLeave = new Storyboard();
			m_stbShapeLeave.Children.Add(m_dblLeaveAnimation);

			// Both strings must be absolute URIs. A relative one makes the Uri constructor throw,
			// leaving the storyboards above already replaced.
			m_bmpButton = new BitmapImage(new Uri(sBmpNormal, UriKind.Absolute));
			m_bmpHighlightButton = new BitmapImage(new Uri(sBmpHighlight, UriKind.Absolute));

			m_bIsAnimated = true;
		}

		/// <summary>
		/// The main button brush.
		/// </summary>
		public LinearGradientBrush ButtonBrush {
			get { return m_brCurrent; }
			set {
				// Writes are dropped while the button is disabled, so an animation tick arriving
				// through OnButtonBrushChanged cannot replace the disabled brush.
				if (m_bIsEnabled) {
					m_brCurrent = value;
					InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// The opacity property for the highlight image.
		/// </summary>
		public double BmpHighlightOpacity {
			get {
				return m_dBmpHighlightOpacity;
			}
			set {
				// Every opacity change, including each animation tick that arrives through
				// OnHighlightOpacityChanged, triggers a redraw.
				m_dBmpHighlightOpacity = value;
				InvalidateVisual();
			}
		}

		/// <summary>
		/// The Uri Source property for the button image.
		/// </summary>
		public Uri UriSource {
			// Reading this requires an image to have been loaded, since m_bmpButton starts as
			// null.
			get { return m_bmpButton.UriSource; }
			set {
				// Setting this replaces only the normal image; the highlight image and the
				// storyboards stay as SetUriSources left them.
				m_bmpButton = new BitmapImage(value);
				InvalidateVisual();
			}
		}

		/// <summary>
		/// The IsAnimated property.
		/// </summary>
		public bool IsAnimated {
			get {
				return m_bIsAnimated;
			}
			set {
				// Turning animation off stops every storyboard. Turning it back on starts nothing
				// until the next mouse event.
				m_bIsAnimated = value;
				if (!m_bIsAnimated)
					m_StopAllAnimations();
			}
		}

		/// <summary>
		/// The IsEnabled property.
		/// </summary>
		public bool IsEnabled {
			get {
				return m_bIsEnabled;
			}
			set {
				// Disabling stops the animations before the brushes are swapped, so no running
				// animation writes over them. A pressed button also gives up its mouse capture and
				// returns to released.
				m_bIsEnabled = value;
				if (m_bIsEnabled == false) {

					m_StopAllAnimations();

					if (m_bState == true) {
						ReleaseMouseCapture();
						m_bState = false;
					}

					// The disabled and up brushes exist only after SetGeometery, so for an
					// image-only button the brush swap and this redraw are skipped.
					if (m_brShapeDisabled != null) {
						m_brCurrent = m_brShapeDisabled;
						this.InvalidateVisual();
					}
				}
				else {
					if (m_brShapeUp != null) {
						m_brCurrent = m_brShapeUp;
						this.InvalidateVisual();
					}
				}
			}
		}

		/// <summary>
		/// True while an enabled button is held down; it selects the pressed layout in OnRender.
		/// </summary>
		protected bool m_bState;

		protected Color m_clrUpLight;
		protected Color m_clrUpDark;
		protected Color m_clrDownLight;
		protected Color m_clrDownDark;

		protected Color m_clrShapeUpLight;
		protected Color m_clrShapeUpDark;
		protected Color m_clrShapeDownLight;
		protected Color m_clrShapeDownDark;

		protected Color m_clrShapeHighlightLight;
		protected Color m_clrShapeHighlightDark;

		protected Color m_clrDisabledLight;
		protected Color m_clrDisabledDark;

		protected LinearGradientBrush m_brButtonUp;
		protected LinearGradientBrush m_brButtonDown;

		protected LinearGradientBrush m_brShapeUp;
		protected LinearGradientBrush m_brShapeDown;
		protected LinearGradientBrush m_brShapeHighLight;
		protected LinearGradientBrush m_brShapeDisabled;

		/// <summary>
		/// The brush used to draw the geometries; it is set by ButtonBrush, IsEnabled and
		/// SetGeometery.
		/// </summary>
		protected LinearGradientBrush m_brCurrent;

		protected LinearGradientBrushAnimation m_brEnterAnimation;
		protected LinearGradientBrushAnimation m_brLeaveAnimation;
		protected LinearGradientBrushAnimation m_brDownAnimation;
		protected LinearGradientBrushAnimation m_brUpAnimation;

		protected Storyboard m_stbShapeEnter;
		protected Storyboard m_stbShapeLeave;
		protected Storyboard m_stbShapeDown;
		protected Storyboard m_stbShapeUp;

		protected StreamGeometry[] m_geoShapeUp;
		protected StreamGeometry[] m_geoShapeDown;

		/// <summary>
		/// When this is non-null, OnRender draws the bitmap and ignores the geometries.
		/// </summary>
		protected BitmapImage m_bmpButton;
		protected BitmapImage m_bmpHighlightButton;

		protected DoubleAnimation m_dblEnterAnimation;
		protected DoubleAnimation m_dblLeaveAnimation;

		/// <summary>
		/// The highlight image's opacity, which the opacity animations move between 0 and 1.
		/// </summary>
		protected double m_dBmpHighlightOpacity;

		protected bool m_bIsEnabled;
		protected bool m_bIsAnimated;
	}
}
