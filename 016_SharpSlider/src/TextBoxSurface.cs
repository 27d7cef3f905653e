/*
 * Paints a rounded box with centred black text on a child surface. SetText builds the formatted
 * text and requests a redraw, and Visible turns the drawing on or off without removing the
 * surface.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharpSlider
{
    class TextBoxSurface : ChildSurface
    {
        #region Variables

        Pen m_penBlack;

        string m_sText;
        FormattedText m_TextFormat;
        Typeface m_Typeface;

        Brush m_brBackground;

        Boolean m_bVisible;

        #endregion


        #region Properties

        /// <summary>
        /// Setting this does not request a redraw, so a new brush appears only on the next render.
        /// </summary>
        public Brush BackgroundBrush
        {
            get { return m_brBackground; }
            set { m_brBackground = value; }
        }


        public Boolean Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; InvalidateVisual(); }
        }


        #endregion


        #region Constructors

        public TextBoxSurface(double SurfaceWidth, double SurfaceHeight)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_bVisible = true;
            m_penBlack = new Pen(Brushes.Black, 1);

            m_Typeface = new Typeface("Arial");

            m_brBackground = Brushes.White;
        }

        #endregion


        #region Methods

        /// <summary>
        /// m_TextFormat stays null until SetText runs, so SetText is expected before any visible
        /// render. The text is centred: a width of 60 and a text width of 20 put it at x 20.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (m_bVisible == true)
            {
                dc.DrawRoundedRectangle(m_brBackground, m_penBlack, new Rect(0, 0, GetWidth(), GetHeight()), 3, 3);
                dc.DrawText(m_TextFormat, new Point((GetWidth() / 2) - (m_TextFormat.Width / 2), (GetHeight() / 2) - (m_TextFormat.Height / 2)));
            }
        }


        public void SetText(string sText)
        {
            m_sText = sText;
            // Lays the text out in Arial, size 13, black, using the en-US culture and
            // left-to-right flow. Each call replaces the previous layout.
            m_TextFormat = new FormattedText(m_sText,
                                                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                System.Windows.FlowDirection.LeftToRight,
                                                m_Typeface,
                                                13,
                                                Brushes.Black);

            InvalidateVisual();
        }

        #endregion
    }
}
