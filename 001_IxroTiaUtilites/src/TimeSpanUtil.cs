/*
 * Compares times of day and elapsed intervals: Between tests inclusive bounds, Min and Max pick a
 * span, and the four comparers measure end minus start against a target span.
 */
using System;

namespace IxroTia.Utilites
{
    public static class TimeSpanUtil
    {
        #region Methods

        /// <summary>
        /// Only TimeOfDay is passed on, so the date is dropped and the same clock time on any day
        /// gives the same answer.
        /// </summary>
        public static bool Between(DateTime value, TimeSpan fromTime, TimeSpan toTime)
        {
            return Between(value.TimeOfDay, fromTime, toTime);
        }

        public static bool Between(TimeSpan value, TimeSpan fromTime, TimeSpan toTime)
        {
            // Both ends count, and a window that wraps midnight, such as 22:00 to 02:00, never
            // matches, since no value is both at least 22:00 and at most 02:00.
            return value >= fromTime && value <= toTime;
        }

        public static TimeSpan Max(TimeSpan x, TimeSpan y)
        {
            return x > y ? x : y;
        }

        public static TimeSpan Min(TimeSpan x, TimeSpan y)
        {
            return x < y ? x : y;
        }

        public static bool GreaterThan(TimeSpan targetTime, DateTime end, DateTime start)
        {
            // Elapsed is end minus start, negative if end comes first; with a 5-minute gap and a
            // 5-minute target this is false while GreaterThanEqualTo is true.
            return (end - start) > targetTime;
        }

        public static bool LessThan(TimeSpan targetTime, DateTime end, DateTime start)
        {
            return (end - start) < targetTime;
        }

        public static bool GreaterThanEqualTo(TimeSpan targetTime, DateTime end, DateTime start)
        {
            return (end - start) >= targetTime;
        }

        public static bool LessThanEqualTo(TimeSpan targetTime, DateTime end, DateTime start)
        {
            return (end - start) <= targetTime;
        }

        #endregion
    }
}
