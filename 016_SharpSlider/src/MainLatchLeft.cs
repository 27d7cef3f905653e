using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace SharpSlider
{
    //*****************************************************************************
    // Public event delegates


    internal delegate void LatchClickHandler(object sender, RoutedEventArgs e);

    //*****************************************************************************


    /// <summary>
    /// Displays a latch drawn as a left-pointing triangle on the surface.
    /// </summary>
    internal class MainLatchLeft : Latch
    {
        //*****************************************************************************
        // Constructors and Finalizers


        /// <summary>
        /// Constructs an instance of the MainLatchLeft class for a surface of the
        /// given size.
        /// </summary>
        /// <param name="SurfaceWidth">The width of the surface on which the latch is drawn.</param>
        /// <param name="SurfaceHeight">The height of the surface on which the latch is drawn.</param>
        public MainLatchLeft(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
         
            // Light and dark shades are used for the normal and highlighted latch fills; each pair
            // is light then dark.
            m_penBlack = new Pen(Brushes.Black, 1);
            m_clrNormalLight = Color.FromArgb(255, 255, 150, 150);
            m_clrNormalDark = Color.FromArgb(255, 185, 3, 3);
            m_clrHighlightLight = Color.FromArgb(255, 255, 210, 210);
            m_clrHighlightDark = Color.FromArgb(255, 245, 50, 50);

            // The animation is set up before SetEnable, which may rely on it, and the latch starts
            // disabled.
            m_SetupLatchAnimation();

            SetEnable(false);
        }

        //*****************************************************************************
        // Protected methods


        /// <summary>
        /// Adjusts the geometry that defines the Latch appearance in response to
        /// the surface resize.
        /// </summary>
        /// <param name="size">The new size of the surface.</param>
        protected override void OnSizeSurface(Size size)
        {
            // Reconstruct the Latch geometry based on the surface size
            m_Triangle = new StreamGeometry();
            StreamGeometryContext ctx = m_Triangle.Open();

            // The point sits at the left middle, and the base runs down the right edge, inset 4
            // units from every side so the 1-unit pen is not clipped.
            ctx.BeginFigure(new Point(4, size.Height/2), true, true);
            ctx.LineTo(new Point(size.Width - 4, 4), true, false);
            ctx.LineTo(new Point(size.Width - 4, size.Height - 4), true, false);
            ctx.LineTo(new Point(4, size.Height / 2), true, false);

            ctx.Close();
            m_Triangle.FillRule = FillRule.Nonzero;
        }
    }
}
