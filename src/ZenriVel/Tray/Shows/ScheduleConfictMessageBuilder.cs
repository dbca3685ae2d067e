/*
 * Turns a ScheduleConflictInfo into a message for the user. Times and dates are formatted in the
 * current UI culture through TimeUtilities and inserted into localized resource format strings.
 * The kind of conflict picks both the format string and the values shown.
 */
using System;
using System.Globalization;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.UI;
using ZenriVel.UI.Properties;

namespace ZenriVel.Tray.Shows
{
    public static class ScheduleConfictMessageBuilder
    {
        /// <summary>
        /// RevesedTime shows the entry's own start and end times, and ReversedDates shows its own
        /// dates. The two overlap kinds show the entry's start or end time with the other show's
        /// name and time range.
        /// </summary>
        public static string GetMessage(this ScheduleConflictInfo conflictInfo)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;

            if (conflictInfo.Conflict == ScheduleConflict.RevesedTime)
            {
                string startTimeString = TimeUtilities.FormatTime(conflictInfo.ScheduleEntry.StartTime, culture);
                string endTimeString = TimeUtilities.FormatTime(conflictInfo.ScheduleEntry.EndTime, culture);
                return string.Format(Resources.ScheduleConflictReversedTimeFmt, startTimeString, endTimeString);
            }
            else if (conflictInfo.Conflict == ScheduleConflict.ReversedDates)
            {
                // An open start date is shown as DateOnly.MinValue and an open end date as
                // DateOnly.MaxValue, so a missing bound still gives a complete message.
                string startDateString = TimeUtilities.FormatDate(conflictInfo.ScheduleEntry.StartDate ?? DateOnly.MinValue, culture);
                string endDateString = TimeUtilities.FormatDate(conflictInfo.ScheduleEntry.EndDate ?? DateOnly.MaxValue, culture);
                return string.Format(Resources.ScheduleConflictReversedDates, startDateString, endDateString);
            }
            else if (conflictInfo.Conflict == ScheduleConflict.StartTimeOverlapsConflict)
            {
                string startTimeString = TimeUtilities.FormatTime(conflictInfo.ScheduleEntry.StartTime, culture);
                // Only the two overlap branches read ConflictingScheduleEntry and ConflictingShow.
                // The reversed-time and reversed-date branches never touch them.
                string conflictingTimeRange = TimeUtilities.FormatTimeRange(conflictInfo.ConflictingScheduleEntry.StartTime, conflictInfo.ConflictingScheduleEntry.EndTime, culture);
                return string.Format(Resources.ScheduleConflictStartTime, startTimeString, conflictInfo.ConflictingShow.Name, conflictingTimeRange);
            }
            else if (conflictInfo.Conflict == ScheduleConflict.EndTimeOverlapsConflict)
            {
                string endTimeString = TimeUtilities.FormatTime(conflictInfo.ScheduleEntry.EndTime, culture);
                string conflictingTimeRange = TimeUtilities.FormatTimeRange(conflictInfo.ConflictingScheduleEntry.StartTime, conflictInfo.ConflictingScheduleEntry.EndTime, culture);
                return string.Format(Resources.ScheduleConflictEndTime, endTimeString, conflictInfo.ConflictingShow.Name, conflictingTimeRange);
            }

            // Reached by any conflict value not handled above. The text is fixed and does not come
            // from the localized resources.
            return "Error";
        }
    }
}
