/*
 * Extension methods that turn an int into a TimeSpan of that many units, used as e.g.
 * 1.ToSeconds() in throttle calls. Weeks, months and years are fixed day counts of 7, 30 and 365.
 * Months and years therefore do not follow the calendar.
 */
using System;

namespace Plugin.App.Extensions
{
    public static class IntExtension
    {
        public static TimeSpan ToMilliseconds(this int milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        public static TimeSpan ToSeconds(this int seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        public static TimeSpan ToMinutes(this int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }

        public static TimeSpan ToHours(this int hours)
        {
            return TimeSpan.FromHours(hours);
        }

        public static TimeSpan ToDays(this int days)
        {
            return TimeSpan.FromDays(days);
        }

        public static TimeSpan ToWeeks(this int weeks)
        {
            // Multiplied as int before conversion, so a value above int.MaxValue / 7 wraps around
            // unless checked arithmetic is on.
            return TimeSpan.FromDays(weeks * 7);
        }

        public static TimeSpan ToMonths(this int months)
        {
            // 30 days per month, e.g. 2 months gives 60 days whatever the calendar months.
            return TimeSpan.FromDays(months * 30);
        }

        public static TimeSpan ToYears(this int years)
        {
            // 365 days per year, with leap days ignored.
            return TimeSpan.FromDays(years * 365);
        }
    }
}
