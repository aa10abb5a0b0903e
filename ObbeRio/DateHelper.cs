/*
 * Computes the difference between two dates in a chosen unit, with enums choosing the unit and,
 * for week counts, which weekday starts a week. DateDiff switches on the unit, and its week case
 * calls GetDayRule to turn the start-of-week choice into a System.DayOfWeek. When System is
 * chosen, that falls back to the current culture's first day. Results are positive when Date2 is
 * later and negative when it is earlier.
 */
using System;
using System.Globalization;

namespace ObbeRio
{
    class DateHelper
    {
        public enum DateInterval
        {
            Year,
            Quarter,
            Month,
            DayOfYear,
            Day,
            WeekOfYear,
            Weekday,
            Hour,
            Minute,
            Second
        }
        public enum FirstDayOfWeek
        {
            System,
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }

        public enum FirstWeekOfYear
        {
            System,
            Jan1,
            FirstFourDays,
            FirstFullWeek
        }

        /// <summary>
        /// Year, Quarter and Month compare only the date fields, so 31 Dec 2020 to 1 Jan 2021 is
        /// one year. The other units use the exact TimeSpan. Any unit outside the handled cases
        /// throws ArgumentException.
        /// </summary>
        public static long DateDiff(
            DateInterval Interval, 
            DateTime Date1, 
            DateTime Date2, 
            FirstDayOfWeek DayOfWeek = FirstDayOfWeek.Sunday, 
            FirstWeekOfYear WeekOfYear = FirstWeekOfYear.Jan1)
        {
            int yearDiff = 0;
            // This culture default is used only when the caller passes FirstDayOfWeek.System.
            DayOfWeek dayOfWeek = DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
            long intWk;

            switch (Interval)
            {
                case DateInterval.Year:
                    return Date2.Year - Date1.Year;
                case DateInterval.Quarter:
                    yearDiff = (Date2.Year - Date1.Year) * 4;
                    // Each month is turned into a quarter index from 0 to 3, and four quarters are
                    // added per year of difference: November 2020 to February 2021 gives 0 - 3 + 4
                    // = 1.
                    return Convert.ToInt64(System.Math.Floor((double)(Date2.Month - 1) / 3) - System.Math.Floor((double)(Date1.Month - 1) / 3) + yearDiff);
                case DateInterval.Month:
                    yearDiff = (Date2.Year - Date1.Year) * 12;
                    return Date2.Month - Date1.Month + yearDiff;
                case DateInterval.WeekOfYear:
                    // Integer division gives whole weeks elapsed, and the checks below add one
                    // when the span crosses a week start that this count misses. With weeks
                    // starting Sunday, a Saturday to the following Sunday gives 0 whole weeks, and
                    // the second check returns 1 because Saturday (6) is after Sunday (0).
                    intWk = Convert.ToInt64(Date2.Subtract(Date1).Days / 7);
                    dayOfWeek = GetDayRule(DayOfWeek, dayOfWeek);
                    // DayOfWeek values compare as numbers from Sunday (0) to Saturday (6).
                    if (Date2.DayOfWeek >= dayOfWeek && Date1.DayOfWeek < dayOfWeek)
                        return intWk + 1;
                    if (Date2.DayOfWeek >= dayOfWeek && Date1.DayOfWeek > Date2.DayOfWeek)
                        return intWk + 1;
                    if (Date1.DayOfWeek >= dayOfWeek && Date2.DayOfWeek < dayOfWeek)
                        return intWk;
                    if (Date2.DayOfWeek < Date1.DayOfWeek)
                        return intWk + 1;
                    return intWk;
                case DateInterval.Weekday:
                    // This counts whole seven-day spans, the same figure as the week count before
                    // its adjustments.
                    return Convert.ToInt64(Date2.Subtract(Date1).Days / 7);
                case DateInterval.DayOfYear:
                case DateInterval.Day:
                    // TimeSpan.Days truncates toward zero, so 23 hours gives 0 days and minus 25
                    // hours gives -1.
                    return Date2.Subtract(Date1).Days;
                case DateInterval.Hour:
                    // Convert.ToInt64 on a double rounds to the nearest whole number with ties to
                    // even: 90 minutes gives 2 hours, and 150 minutes also gives 2.
                    return Convert.ToInt64(Date2.Subtract(Date1).TotalHours);
                case DateInterval.Minute:
                    return Convert.ToInt64(Date2.Subtract(Date1).TotalMinutes);
                case DateInterval.Second:
                    return Convert.ToInt64(Date2.Subtract(Date1).TotalSeconds);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// A System choice returns DayRule unchanged, so the caller supplies the fallback day.
        /// </summary>
        internal static DayOfWeek GetDayRule(FirstDayOfWeek StartOfWeek, DayOfWeek DayRule)
        {
            switch (StartOfWeek)
            {
                case FirstDayOfWeek.System:
                    return DayRule;
                case FirstDayOfWeek.Sunday:
                    return DayOfWeek.Sunday;
                case FirstDayOfWeek.Monday:
                    return DayOfWeek.Monday;
                case FirstDayOfWeek.Tuesday:
                    return DayOfWeek.Tuesday;
                case FirstDayOfWeek.Wednesday:
                    return DayOfWeek.Wednesday;
                case FirstDayOfWeek.Thursday:
                    return DayOfWeek.Thursday;
                case FirstDayOfWeek.Friday:
                    return DayOfWeek.Friday;
                case FirstDayOfWeek.Saturday:
                    return DayOfWeek.Saturday;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
