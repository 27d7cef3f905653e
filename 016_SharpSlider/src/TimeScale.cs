/*
 * Draws a horizontal time axis with labelled major ticks and optional minor ticks over a visible
 * window whose bounds are file-time ticks (100 ns units since 1601). SetBoundaryTimes shifts both
 * bounds by the local time-zone offset, stores the range and picks a divisor entry. OnSizeSurface
 * turns the margins into a pixel span and picks again, because the number of ticks that fit
 * depends on the width. m_DetermineScaleUnits walks a finest-to-coarsest divisor table and takes
 * the first entry whose major intervals fit. It also rounds the start time up to the first major
 * and first minor tick. Subclasses set the margins, the minor-tick flag and the buffer fields, and
 * may override OnBoundaryTimesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SharpSlider
{
    class TimeScale : ChildSurface
    {
    #region Constants

        /// <summary>
        /// The fewest pixels allowed per major interval. Width divided by this gives the largest
        /// number of major ticks; for example, 600 px gives 10.
        /// </summary>
        private const int MINIMUM_UNIT_SPACING = 60;

        private const string SCALE_FORMAT_TIME_MICROSEC = "HH:mm:ss.ffff";
        private const string SCALE_FORMAT_TIME_MILLISEC = "HH:mm:ss.fff";
        private const string SCALE_FORMAT_TIME          = "HH:mm:ss";
        private const string SCALE_FORMAT_DATE          = "MM/dd/yyyy";
        private const string SCALE_FORMAT_YEAR          = "yyyy";

    #endregion

    #region Data members

        // Calculated data members
        protected long m_nBeginTime;                    // Beginning of visible time
        protected long m_nEndTime;                      // End of visible time
        /// <summary>
        /// Added to both bounds so that formatting with FromFileTimeUtc shows local wall-clock
        /// time.
        /// </summary>
        protected long m_nTimeZoneOffset;               // Difference between UTC and local time zone

        // Set by subclass
        protected bool m_bShowMinorTickMarks;           // Whether or not minor tick marks will be visible

        /// <summary>
        /// The tick length of the visible window after the offset. It is the denominator in
        /// pixel-to-time conversion.
        /// </summary>
        protected long m_nValueRange;                   // Total time span represented by this control
        private long m_nMajorStart;                     // Time of first major tick mark
        /// <summary>
        /// Starts at 0, and OnRender treats any value of 0 or less as "no divisor chosen yet" and
        /// draws only the background. m_Divisor is assigned together with this field.
        /// </summary>
        private long m_nMinorStart;                     // Time of first minor tick mark

        protected int m_nMinPixel;                      // Minimum pixel value
        protected int m_nMaxPixel;                      // Maximum pixel value
        private int m_nPixelRange;                      // Total pixel span represented by this control

        /// <summary>
        /// The top of the drawn band, copied from m_nTopMargin on each resize.
        /// </summary>
        protected int m_nTopPixel;

        // Colors and Graphics
        private Brush m_brBackground;
        private Pen m_penDarkGray;
        private Brush m_brMajorTickMark;
        private Pen m_penMajorTickMark;

        /// <summary>
        /// Order matters: m_DetermineScaleUnits takes the first entry that fits, so entries must
        /// run from finest to coarsest.
        /// </summary>
        private List<DivisorEntry> m_lstDivisors;
        private DivisorEntry m_Divisor;

        /// <summary>
        /// OnSizeSurface reads these, so a subclass must set them before the surface is sized.
        /// </summary>
        protected int m_nSideMargins;
        protected int m_nTopMargin;

        // Buffer indicator
        protected bool m_BufferEnable;
        /// <summary>
        /// The fraction (0 to 1) of the band drawn in the background brush while buffering; the
        /// rest shows grey.
        /// </summary>
        protected double m_BufferPercentComplete;

    #endregion

    #region Init / Sizing

        /// <summary>
        /// Times and margins start at 0, so nothing but the background is drawn until both a size
        /// and a pair of boundary times arrive.
        /// </summary>
        public TimeScale(double SurfaceWidth, double SurfaceHeight, Brush brBackground, Brush brMajorTickMark)
            : base(SurfaceWidth, SurfaceHeight)
        {
            m_nBeginTime = 0;
            m_nEndTime = 0;
            m_nMinorStart = 0;
            m_nMajorStart = 0;

            m_nSideMargins = 0;
            m_nTopMargin = 0;

            // Take care of timezone offset between local time and what we get from camera
            DateTime dtLocal = DateTime.UtcNow;
            DateTime dtUtc = dtLocal.ToLocalTime();
            // Local time minus UTC, taken once at construction; at UTC+2 it is 72,000,000,000
            // ticks (2 h).
            m_nTimeZoneOffset = dtUtc.Ticks - dtLocal.Ticks;

            // Ticks and labels past the edges are clipped instead of overflowing into neighbouring
            // elements.
            this.ClipToBounds = true;

            m_brBackground = brBackground;
            m_brMajorTickMark = brMajorTickMark;

            m_penDarkGray = new Pen(Brushes.DarkGray, 1);
            m_penMajorTickMark = new Pen(m_brMajorTickMark, 1);

            m_lstDivisors = new List<DivisorEntry>();
            m_SetPossibleScaleUnits();
        }

        /// <summary>
        /// With width 800 and margins of 10, the band runs from pixel 10 to 790, a range of 780.
        /// The scale is then picked again for the new width.
        /// </summary>
        protected override void OnSizeSurface(Size size)
        {
            // Calculate range of pixl values
            m_nMinPixel = m_nSideMargins;
            m_nMaxPixel = (int)size.Width - m_nSideMargins;
            m_nPixelRange = m_nMaxPixel - m_nMinPixel;

            m_nTopPixel = m_nTopMargin;

            m_DetermineScaleUnits((int)size.Width);
        }

    #endregion

    #region Rendering

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // If not sized yet, don't draw anything
            if (ActualWidth <= 0)
                return;

            // Draw background 
            if (!m_BufferEnable)
                dc.DrawRectangle(m_brBackground, new Pen(m_brMajorTickMark, 1), new Rect(m_nMinPixel, m_nTopPixel, m_nPixelRange, ActualHeight - m_nTopPixel));
            else
            {
                // The full band is drawn grey unless buffering is complete, then overdrawn in the
                // background brush from m_nMinPixel with width m_nMaxPixel × fraction. For
                // example, 790 × 0.5 gives 395 px.
                if (m_BufferPercentComplete != 1)
                    dc.DrawRectangle(Brushes.Gray, new Pen(m_brMajorTickMark, 1), new Rect(m_nMinPixel, m_nTopPixel, m_nPixelRange, ActualHeight - m_nTopPixel));

                double nToPixel = m_nMaxPixel * m_BufferPercentComplete;
                dc.DrawRectangle(m_brBackground, new Pen(m_brMajorTickMark, 1), new Rect(m_nMinPixel, m_nTopPixel, nToPixel, ActualHeight - m_nTopPixel));
            }

            // If no divisor set, nothing more to do
            if (m_nMinorStart <= 0)
                return;

            Typeface myTypeface = new Typeface("Arial");

            // Set up drawing points
            Point pToDraw = new Point(0, m_nTopPixel);
            // Minor ticks run from the top of the band to half the height; major ticks run to the
            // full height. pToDraw2 also serves as the label anchor.
            Point pToDraw2 = new Point(0, GetHeight() * 0.5);
            Point majorLineBottom = new Point(0, GetHeight());

            long lTime;
            FormattedText ftText;

            // Draw minor tick marks
            lTime = m_nMinorStart;
            // do-while, so at least one minor tick is drawn even if the first one already lies at
            // or past the end time.
            if (m_bShowMinorTickMarks)
            {
                do
                {
                    pToDraw2.X = pToDraw.X = m_GetPixelForTime(lTime);
                    dc.DrawLine(m_penDarkGray, pToDraw, pToDraw2);

                    lTime = m_AddTimeByUnits(lTime, m_Divisor.MinorUnits, m_Divisor.MinorDivisor);
                }
                while (lTime < m_nEndTime);
            }
            else
                pToDraw2.Y = m_nTopPixel + (GetHeight() - m_nTopPixel) * 0.1;

            // Draw Major tick marks
            lTime = m_nMajorStart;
            // The label sits 3 px right of each major line. Its Y is half the height when minor
            // ticks are shown; otherwise it is 10% down the band.
            do
            {
                pToDraw2.X = majorLineBottom.X = pToDraw.X = m_GetPixelForTime(lTime);
                dc.DrawLine(m_penMajorTickMark, pToDraw, majorLineBottom);

                // Generate text for selected time span
                if (lTime % 864000000000L != 0)
                {
                    // A tick on an exact multiple of one day (864,000,000,000 ticks) gets a date
                    // label; other ticks use the divisor's format. Because of the offset, that
                    // boundary is local midnight.
                    DateTime dtTime = DateTime.FromFileTimeUtc(lTime);
                    // A fixed en-US culture keeps separators and digits the same on every machine;
                    // labels are 10-point Arial.
                    ftText = new FormattedText(dtTime.ToString(m_Divisor.sFormat), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                               FlowDirection.LeftToRight, myTypeface, 10, m_brMajorTickMark);
                }
                else
                {
                    ftText = new FormattedText(DateTime.FromFileTimeUtc(lTime).ToString(SCALE_FORMAT_DATE), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                               FlowDirection.LeftToRight, myTypeface, 10, m_brMajorTickMark);
                }

                pToDraw2.X += 3;
                dc.DrawText(ftText, pToDraw2);

                lTime = m_AddTimeByUnits(lTime, m_Divisor.MajorUnits, m_Divisor.MajorDivisor);
            }
            while (lTime < m_nEndTime);
        }
        #endregion

    #region Virtual Functions

        /// <summary>
        /// Called from SetBoundaryTimes after the scale is chosen, with times that already include
        /// the time-zone offset.
        /// </summary>
        protected virtual void OnBoundaryTimesChanged(long nBeginTime, long nEndTime)
        {
        }
        #endregion

    #region Time conversion

        /// <summary>
        /// A linear map, truncated toward zero. With begin 0, range 600,000,000 (60 s), pixel range
        /// 780 and min pixel 10: time 300,000,000 gives 10 + 0.5 × 780 = 400. Times outside the
        /// window map outside the band.
        /// </summary>
        protected int m_GetPixelForTime(long nTime)
        {
            return (m_nMinPixel + (int)((double)(nTime - m_nBeginTime) / m_nValueRange * m_nPixelRange));
        }

        /// <summary>
        /// The inverse of m_GetPixelForTime, clamped to [begin, end]; pixel 400 in the example
        /// above gives 300,000,000.
        /// </summary>
        protected long m_GetTimeForPixel(int nPixel)
        {
            long lRightTime = (long)(m_nBeginTime + ((double)nPixel - m_nMinPixel) / m_nPixelRange * m_nValueRange);
            if (lRightTime < m_nBeginTime)
                lRightTime = m_nBeginTime;
            else if (lRightTime > m_nEndTime)
                lRightTime = m_nEndTime;

            return lRightTime;
        }
        #endregion

    #region Divisor functions

        /// <summary>
        /// Rounds up to a multiple of Divisor. For positive values, 25 with divisor 10 gives 30,
        /// while 30 stays 30.
        /// </summary>
        protected long m_RoundToDivisor(long Value, long Divisor)
        {
            if (Value % Divisor != 0)
                return ((Value / Divisor) + 1) * Divisor;

            return Value;
        }

        protected void m_AddDivisor(TimeUnits MajorUnits, int MajorDivisor, TimeUnits MinorUnits, int MinorDivisor,
                                    string sFormat)
        {
            DivisorEntry newDivisor = new DivisorEntry(MajorUnits, MajorDivisor, MinorUnits, MinorDivisor, sFormat);
            m_lstDivisors.Add(newDivisor);
        }

        /// <summary>
        /// Fixed-length units add a tick count; one tick is 100 ns, so 1 ms is 10,000 ticks. Months
        /// and years go through DateTime so that calendar lengths apply; AddMonths clamps, so Jan
        /// 31 plus one month lands on the last day of February. An unlisted unit returns 0.
        /// </summary>
        protected long m_AddTimeByUnits(long InitialTime, TimeUnits Units, int nValue)
        {

            long lTime = 0;
            switch (Units)
            {
                case TimeUnits.TIME_UNIT_MICROSECOND:
                    lTime = InitialTime + (nValue * 10L);
                    break;
                case TimeUnits.TIME_UNIT_MILLISECOND:
                    lTime = InitialTime + (nValue * 10000L);
                    break;
                case TimeUnits.TIME_UNIT_SECOND:
                    lTime = InitialTime + (nValue * 10000000L);
                    break;
                case TimeUnits.TIME_UNIT_MINUTE:
                    lTime = InitialTime + (nValue * 600000000L);
                    break;
                case TimeUnits.TIME_UNIT_HOUR:
                    lTime = InitialTime + (nValue * 36000000000L);
                    break;
                case TimeUnits.TIME_UNIT_DAY:
                    lTime = InitialTime + (nValue * 864000000000L);
                    break;
                case TimeUnits.TIME_UNIT_WEEK:
                    lTime = InitialTime + (nValue * 6048000000000L);
                    break;
                case TimeUnits.TIME_UNIT_MONTH:
                    DateTime dtMonth = DateTime.FromFileTimeUtc(InitialTime);
                    dtMonth = dtMonth.AddMonths(nValue);
                    lTime = dtMonth.ToFileTimeUtc();
                    break;
                case TimeUnits.TIME_UNIT_YEAR:
                    DateTime dtYear = DateTime.FromFileTimeUtc(InitialTime);
                    dtYear = dtYear.AddYears(nValue);
                    lTime = dtYear.ToFileTimeUtc();
                    break;
            }

            return lTime;
        }

        /// <summary>
        /// Rounds up to the next multiple of nDivisor units counted from the file-time epoch. For
        /// example, 12:00:07.3 with a 5 s divisor becomes 12:00:10. Weeks and months need calendar
        /// handling instead.
        /// </summary>
        protected long m_RoundUpByUnits(long InitialTime, TimeUnits Units, int nDivisor)
        {
            long lTime = 0;

            switch (Units)
            {
                case TimeUnits.TIME_UNIT_MICROSECOND:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 10);
                    break;
                case TimeUnits.TIME_UNIT_MILLISECOND:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 10000);
                    break;
                case TimeUnits.TIME_UNIT_SECOND:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 10000000);
                    break;
                case TimeUnits.TIME_UNIT_MINUTE:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 600000000L);
                    break;
                case TimeUnits.TIME_UNIT_HOUR:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 36000000000L);
                    break;
                case TimeUnits.TIME_UNIT_DAY:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 864000000000L);
                    break;
                case TimeUnits.TIME_UNIT_WEEK:
                    lTime = m_RoundToDivisor(InitialTime, nDivisor * 864000000000L);
                    DateTime dtWeek = DateTime.FromFileTimeUtc(lTime);
                    // Rounds up to a whole day, then moves to the next Sunday: 7 − DayOfWeek days,
                    // so a Wednesday (3) moves 4 days and a Sunday a full 7. It then adds
                    // (nDivisor − 1) weeks.
                    dtWeek = dtWeek.AddDays(8 - ((int)dtWeek.DayOfWeek + 1) + (((nDivisor - 1) * 7)));
                    lTime = dtWeek.ToFileTimeUtc();
                    break;
                case TimeUnits.TIME_UNIT_MONTH:
                    // Month and year units give 0 rather than a rounded time.
                    lTime = 0;
                    break;
                case TimeUnits.TIME_UNIT_YEAR:
                    lTime = 0;
                    break;
            }

            return lTime;
        }

        /// <summary>
        /// The length of one interval starting at BeginTime; for months and years it depends on
        /// which month or year it starts in.
        /// </summary>
        protected long m_GetDivisorSpan(long BeginTime, TimeUnits Units, int Divisor)
        {
            long lValue = m_AddTimeByUnits(BeginTime, Units, Divisor);
            return lValue - BeginTime;
        }

        /// <summary>
        /// Width ≤ 60 leaves the previous choice in place. Example: width 600 allows 10 majors, and
        /// a 1-minute window checks 1 ms→60000, 100 ms→600, 200 ms→300, 500 ms→120, 1 s→60, 2 s→30,
        /// 5 s→12, then 10 s→6, which fits, so 10 s majors with 2 s minors are chosen. If nothing
        /// fits, the last (yearly) entry is used.
        /// </summary>
        protected void m_DetermineScaleUnits(int nPixelWidth)
        {
            if (nPixelWidth <= MINIMUM_UNIT_SPACING)
                return;

            int sizeIdx;
            int nMaxMajorUnits = nPixelWidth / MINIMUM_UNIT_SPACING;

            DivisorEntry entry = m_lstDivisors[0];

            for (sizeIdx = 0; sizeIdx < m_lstDivisors.Count; sizeIdx++)
            {
                entry = m_lstDivisors[sizeIdx];

                if ((m_nEndTime - m_nBeginTime) / m_GetDivisorSpan(m_nBeginTime, entry.MajorUnits, entry.MajorDivisor) <= nMaxMajorUnits)
                    break;
            }

            // Both start times are rounded up from the window start, so the first ticks fall on
            // whole multiples of their interval.
            m_nMajorStart = m_RoundUpByUnits(m_nBeginTime, entry.MajorUnits, entry.MajorDivisor);
            m_nMinorStart = m_RoundUpByUnits(m_nBeginTime, entry.MinorUnits, entry.MinorDivisor);
            m_Divisor = entry;
        }

        /// <summary>
        /// Each entry pairs a major step, a minor step and a label format, from 1 ms up to a year.
        /// Minor steps are mostly a quarter to a fifth of the major step.
        /// </summary>
        protected void m_SetPossibleScaleUnits()
        {
            m_AddDivisor(TimeUnits.TIME_UNIT_MILLISECOND, 1, TimeUnits.TIME_UNIT_MICROSECOND, 250, SCALE_FORMAT_TIME_MILLISEC);      //   1 Millisecond
            m_AddDivisor(TimeUnits.TIME_UNIT_MILLISECOND, 100, TimeUnits.TIME_UNIT_MILLISECOND, 25, SCALE_FORMAT_TIME_MILLISEC);    // 100 Milliseconds
            m_AddDivisor(TimeUnits.TIME_UNIT_MILLISECOND, 200, TimeUnits.TIME_UNIT_MILLISECOND, 50, SCALE_FORMAT_TIME_MILLISEC);    // 200 Milliseconds
            m_AddDivisor(TimeUnits.TIME_UNIT_MILLISECOND, 500, TimeUnits.TIME_UNIT_MILLISECOND, 125, SCALE_FORMAT_TIME_MILLISEC);   // 500 Milliseconds

            m_AddDivisor(TimeUnits.TIME_UNIT_SECOND, 1, TimeUnits.TIME_UNIT_MILLISECOND, 250, SCALE_FORMAT_TIME);      //   1 Second
            m_AddDivisor(TimeUnits.TIME_UNIT_SECOND, 2, TimeUnits.TIME_UNIT_MILLISECOND, 500, SCALE_FORMAT_TIME);      //   2 Seconds
            m_AddDivisor(TimeUnits.TIME_UNIT_SECOND, 5, TimeUnits.TIME_UNIT_SECOND, 1, SCALE_FORMAT_TIME);            //   5 Seconds
            m_AddDivisor(TimeUnits.TIME_UNIT_SECOND, 10, TimeUnits.TIME_UNIT_SECOND, 2, SCALE_FORMAT_TIME);           //  10 Seconds
            m_AddDivisor(TimeUnits.TIME_UNIT_SECOND, 30, TimeUnits.TIME_UNIT_SECOND, 10, SCALE_FORMAT_TIME);           //  30 Seconds

            m_AddDivisor(TimeUnits.TIME_UNIT_MINUTE, 1, TimeUnits.TIME_UNIT_SECOND, 20, SCALE_FORMAT_TIME);            //   1 Minute
            m_AddDivisor(TimeUnits.TIME_UNIT_MINUTE, 2, TimeUnits.TIME_UNIT_SECOND, 30, SCALE_FORMAT_TIME);            //   2 Minutes
            m_AddDivisor(TimeUnits.TIME_UNIT_MINUTE, 5, TimeUnits.TIME_UNIT_MINUTE, 1, SCALE_FORMAT_TIME);             //   5 Minutes
            m_AddDivisor(TimeUnits.TIME_UNIT_MINUTE, 10, TimeUnits.TIME_UNIT_MINUTE, 2, SCALE_FORMAT_TIME);            //  10 Minutes
            m_AddDivisor(TimeUnits.TIME_UNIT_MINUTE, 30, TimeUnits.TIME_UNIT_MINUTE, 10, SCALE_FORMAT_TIME);           //  30 Minutes

            m_AddDivisor(TimeUnits.TIME_UNIT_HOUR, 1, TimeUnits.TIME_UNIT_MINUTE, 15, SCALE_FORMAT_TIME);              //   1 Hour
            m_AddDivisor(TimeUnits.TIME_UNIT_HOUR, 2, TimeUnits.TIME_UNIT_MINUTE, 30, SCALE_FORMAT_TIME);              //   2 Hours
            m_AddDivisor(TimeUnits.TIME_UNIT_HOUR, 6, TimeUnits.TIME_UNIT_HOUR, 1, SCALE_FORMAT_TIME);                 //   6 Hours
            m_AddDivisor(TimeUnits.TIME_UNIT_HOUR, 12, TimeUnits.TIME_UNIT_HOUR, 2, SCALE_FORMAT_TIME);                //  12 Hours

            m_AddDivisor(TimeUnits.TIME_UNIT_DAY, 1, TimeUnits.TIME_UNIT_HOUR, 6, SCALE_FORMAT_DATE);                  //   1 Day

            m_AddDivisor(TimeUnits.TIME_UNIT_WEEK, 1, TimeUnits.TIME_UNIT_DAY, 1, SCALE_FORMAT_DATE);                  //   Week
            m_AddDivisor(TimeUnits.TIME_UNIT_WEEK, 2, TimeUnits.TIME_UNIT_DAY, 4, SCALE_FORMAT_DATE);                  //   2 Weeks

            m_AddDivisor(TimeUnits.TIME_UNIT_MONTH, 1, TimeUnits.TIME_UNIT_WEEK, 1, SCALE_FORMAT_DATE);                //   Month
            m_AddDivisor(TimeUnits.TIME_UNIT_MONTH, 3, TimeUnits.TIME_UNIT_WEEK, 2, SCALE_FORMAT_DATE);                //   Quarter year

            m_AddDivisor(TimeUnits.TIME_UNIT_YEAR, 1, TimeUnits.TIME_UNIT_MONTH, 3, SCALE_FORMAT_YEAR);               //   Year

        }
        #endregion

    #region Timeframe

        /// <summary>
        /// Bounds are file-time ticks in UTC. The divisor is picked here only once the control has
        /// a width; otherwise OnSizeSurface picks it when the first size arrives.
        /// </summary>
        public void SetBoundaryTimes(long BeginTime, long EndTime)
        {
            m_nBeginTime = BeginTime + m_nTimeZoneOffset;
            m_nEndTime = EndTime + m_nTimeZoneOffset;

            m_nValueRange = m_nEndTime - m_nBeginTime;

            if (ActualWidth > 0)
                m_DetermineScaleUnits((int)GetWidth());

            OnBoundaryTimesChanged(m_nBeginTime, m_nEndTime);

            InvalidateVisual();
        }
        #endregion
    }
}
