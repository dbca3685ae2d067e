/*
 * Builds a multi-line text describing a schedule conflict, as an extension method on
 * ScheduleConflict. It writes one line each for the show, the conflicting show, the time range,
 * the date range and the days of week. Each line joins a looked-up label to a value, and the days
 * use the current culture, so the output varies with the user's locale.
 */
using System.Globalization;
using System.Text;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.UI;

namespace ZenriVel.Tray.Shows
{
    public static class ScheduleConflictMessageBuilder
    {
        public static string GetMessage(this ScheduleConflict ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-441326179 ^ -441321673) + ex.Show.Name);
            sb.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(1528881012 ^ 1528876494) + ex.ConflictingShow.Name);
            sb.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(unchecked(-(-338516830)) ^ 338512316) + TimeUtilities.FormatTimeRange(ex.StartTime, ex.EndTime));
            sb.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(961142986 << 3 ^ -900786854) + TimeUtilities.FormatDateRange(ex.StartDate, ex.EndDate));
            sb.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-294735549 ^ -294739337) + TimeUtilities.FormatDaysOfWeek(ex.DaysOfWeek, CultureInfo.CurrentCulture));

            return sb.ToString();
        }
    }
}
