/*
 * A push button drawn as a rounded rectangle with two geometries on top, the first filled with the
 * current brush and the second with a white-to-grey arrow brush. It uses the up look when m_bState
 * is false or the button is disabled, and the down look otherwise. It draws nothing until Visible
 * is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using _calnoTo.Diagnostics;

namespace SharpSlider
{
    class RealTimeButton : PushButton
    {
        private LinearGradientBrush m_brArrow;
        /// <summary>
        /// Starts false, so OnRender draws nothing until Visible is set to true.
        /// </summary>
        private bool         m_bVisible;

        internal RealTimeButton(double _SurfaceWidth, double _SurfaceHeight) : base (_SurfaceWidth, _SurfaceHeight)
        {
            // Diagonal gradient from opaque white at the top-left to light grey at the
            // bottom-right, used only for the second shape.
            m_brArrow = new LinearGradientBrush();

            m_brArrow.StartPoint = new Point(0, 0);
            m_brArrow.EndPoint = new Point(1, 1);

            m_brArrow.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 0));
            m_brArrow.GradientStops.Add(new GradientStop(Color.FromArgb(255, 212, 212, 212), 1));
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (m_bVisible == true)
            {
                // The up look is used whenever m_bState is false or the button is disabled, so a
                // disabled button never appears pressed.
                if ((m_bState == false) || (m_bIsEnabled == false))
                {
                    //
                    //Draw button outline
                    //
                    dc.DrawRoundedRectangle(m_brButtonUp,
                                            new Pen(Brushes.Black, 0.5),
                                            new Rect(0, 0, GetWidth(), GetHeight()),
                                            3,
                                            3);

                    if (m_geoShapeUp != null)
                    {
                        dc.DrawGeometry(m_brCurrent,
                                        new Pen(m_brCurrent, 1),
                                        m_geoShapeUp[0]);
                        dc.DrawGeometry(m_brArrow,
                                        new Pen(m_brArrow, 1),
                                        m_geoShapeUp[1]);
                    }
                }
                else
                {
                    //
                    //Draw button outline
                    //
                    dc.DrawRoundedRectangle(m_brButtonDown,
                                            new Pen(Brushes.Black, 0.5),
                                            new Rect(0, 0, GetWidth(), GetHeight()),
                                            3,
                                            3);

                    if (m_geoShapeUp != null)
                    {
                        dc.DrawGeometry(m_brCurrent,
                                        new Pen(m_brCurrent, 1),
                                        m_geoShapeDown[0]);
                        dc.DrawGeometry(m_brArrow,
                                        new Pen(m_brArrow, 1),
                                        m_geoShapeDown[1]);
                    }
                }
            }
        }

        public bool Visible
        {
            get { return (m_bVisible); }
            // InvalidateVisual makes WPF call OnRender again, so showing or hiding takes effect at
            // once.
            set { m_bVisible = value; this.InvalidateVisual(); }
        }
    }
}
