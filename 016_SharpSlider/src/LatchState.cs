/*
 * Declares the live-image handler signature and two enums: time units ordered from microsecond up
 * to year, and image source kinds, where -1 means no source.
 */
namespace SharpSlider
{
    internal delegate void LiveImageAvailableEventHandler(object sender,
      LiveImageAvailableEventArgs e);

    internal enum TimeUnits
    {
        TIME_UNIT_MICROSECOND = 0,
        TIME_UNIT_MILLISECOND = 1,
        TIME_UNIT_SECOND = 2,
        TIME_UNIT_MINUTE = 3,
        TIME_UNIT_HOUR = 4,
        TIME_UNIT_DAY = 5,
        TIME_UNIT_WEEK = 6,
        TIME_UNIT_MONTH = 7,
        TIME_UNIT_YEAR = 8
    }

    internal enum enumImageSourceType
    {
        SourceTypeNone = -1,
        Camera = 0,
        Clip = 1
    }
}
