// Stand-in for the maker's time formatting helpers (ZenriVel.UI).
using System.Globalization;

namespace ZenriVel.UI.Properties;

public static class TimeUtilities
{
    public static string FormatTime(TimeOnly time, CultureInfo culture) => time.ToString("t", culture);

    public static string FormatDate(DateOnly date, CultureInfo culture) => date.ToString("d", culture);

    public static string FormatTimeRange(TimeOnly start, TimeOnly end, CultureInfo culture) =>
        $"{FormatTime(start, culture)} - {FormatTime(end, culture)}";

    public static string FormatDuration(TimeSpan duration, CultureInfo culture) =>
        duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss", culture);
}
