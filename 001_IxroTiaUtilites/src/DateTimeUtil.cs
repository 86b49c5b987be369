using System;
using System.Collections.Generic;
using System.Linq;


namespace IxroTia.Utilites
{
	/// <summary>
	/// Utilities for <see cref="System.DateTime"/>.
	/// </summary>
	public static class DateTimeUtil
	{
		/// <summary>
		/// Removes <paramref name="roundTicks"/> number of <see cref="TimeSpan.Ticks">ticks</see> from <paramref name="date"/> until it
		/// becomes a multiple of <paramref name="roundTicks"/>.
		/// </summary>
		/// <param name="date">The original date.</param>
		/// <param name="roundTicks">The minimum date increment.</param>
		/// <returns>A date that is a multiple of <paramref name="roundTicks"/>.</returns>
		public static DateTime Trim(this DateTime date, long roundTicks)
		{
			// Subtracts the remainder, so 10:45 trimmed by TimeSpan.TicksPerHour gives 10:00. Kind
			// becomes Unspecified. A roundTicks of zero throws DivideByZeroException.
			return new DateTime(date.Ticks - date.Ticks % roundTicks);
		}

		/// <summary>
		/// Creates a new date using the day and time from the selected parameters.
		/// </summary>
		/// <param name="day">The source of year, month, and day.</param>
		/// <param name="time">The source of hour, minute second, milliseconds, and date kind.</param>
		/// <returns></returns>
		public static DateTime ChangeTime(DateTime day, DateTime time)
		{
			// Kind comes from time, not day. Ticks finer than a millisecond in time are dropped.
			return new DateTime(day.Year, day.Month, day.Day, time.Hour, time.Minute, time.Second, time.Millisecond, time.Kind);
		}

		/// <summary>
		/// Gets the first date of the month.
		/// </summary>
		/// <param name="day">The day.</param>
		/// <returns>Returns the first day of the month for the given <paramref name="day"/>.</returns>
		public static DateTime FirstDayOfMonth(DateTime day)
		{
			// The result is at midnight with Kind Unspecified, whatever the time and Kind of day.
			return new DateTime(day.Year, day.Month, 1);
		}

		/// <summary>
		/// Gets the last date of the month.
		/// </summary>
		/// <param name="day">The day.</param>
		/// <returns>Returns the last day of the month for the given <paramref name="day"/>.</returns>
		public static DateTime LastDayOfMonth(DateTime day)
		{
			// Stepping to the next month's first day and back one day fits every month length:
			// February 2024 goes to March 1, then to February 29.
			DateTime firstOfNextMonth = FirstDayOfMonth(day).AddMonths(1);
			return firstOfNextMonth.AddDays(-1);
		}

		/// <summary>
		/// Returns a string representing the start and end dates as a range.
		/// </summary>
		/// <param name="startDate">The start of the date range.</param>
		/// <param name="endDate">The end of the date range.</param>
		/// <returns>
		/// A date range formatted as 'MMM dd - MMM dd'.
		/// </returns>
		/// <exception cref="System.NullReferenceException">
		/// if 'startDate' is null and 'endDate' is null.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// If 'startDate' or 'endDate' cannot be converted to datetime values. For example, if 'endDate' has
		/// the value of 'False'.
		/// </exception>
		public static string GetDateRange(object startDate, object endDate)
		{
			// DBNull counts as null, so data row values can be passed in directly.
			bool isStartNull = (startDate == null || startDate == DBNull.Value);
			bool isEndNull = (endDate == null || endDate == DBNull.Value);

			if (isStartNull && isEndNull) 
			{
				return string.Empty;
			}

			// With only one end given, both ends match, so the result is a single date such as
			// "Mar 5, 24".
			if (isStartNull)
			{
				startDate = endDate;
			}
			else if (isEndNull) 
			{
				endDate = startDate;
			}

			//If the given data cannot be converted to a datetime value the
			//Convert.ToDateTime method will throw a FormatException.
			DateTime start;
			try 
			{
				// Only FormatException is turned into ArgumentException. Any other conversion
				// failure propagates as thrown.
				start = Convert.ToDateTime(startDate);
				// Dropping the time makes values on the same day compare equal in the DateTime
				// overload.
				start = start.Date;
			}
			catch (FormatException)
			{
				throw new ArgumentException(String.Format("Start date '{0}' is not a valid date.", startDate));
			}

			DateTime end;
			try
			{
				end = Convert.ToDateTime(endDate);
				end = end.Date;
			}
			catch (FormatException)
			{
				throw new ArgumentException(String.Format("End date '{0}' is not a valid date.", endDate));
			}

			return GetDateRange(start, end);
		}

		public static string GetDateRange(DateTime startDate, DateTime endDate)
		{
			string format = "MMM d";
			// The same day gives one date with its year instead of a range.
			if (startDate.Date == endDate.Date) 
			{
				return startDate.ToString("MMM d, yy");
			}

			// The year check does not depend on order, so it may run before the swap. The start
			// shows a year only across years: "Dec 30, 23 - Jan 2, 24" but "Mar 1 - Mar 5, 24".
			if (startDate.Year != endDate.Year)
			{
				format = "MMM d, yy";
			}

			//Make sure start is the lesser value
			if (startDate > endDate)
			{
				DateTime temp = endDate;
				endDate = startDate;
				startDate = temp;
			}

			// Month names follow the current culture.
			return startDate.ToString(format) + " - " + endDate.ToString("MMM d, yy");
		}

		/// <summary>
		/// Parse <paramref name="s"/> using <see cref="DateTime.ParseExact(string,string,System.IFormatProvider)"/>.
		/// </summary>
		/// <param name="s">String to parse.</param>
		/// <param name="format">Format to use.</param>
		/// <returns></returns>
		public static DateTime ParseExact(string s, string format)
		{
			try
			{
				// A null provider means the current culture is used.
				return DateTime.ParseExact(s, format, null);
			}
			catch (Exception ex)
			{
				throw ExceptionUtil.Rethrow(ex, "Unable to parse '{0}' using DateTime format '{1}'.", s, format);
			}
		}

		public static string UrlFormat(DateTime date)
		{
			return date.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Joined with a bare comma, as in "2024-03-01,2024-03-02". Null or empty input gives an
		/// empty string.
		/// </summary>
		public static string UrlFormat(DateTime[] dates)
		{
			if (dates == null || dates.Length == 0) return "";

			string[] parts = new string[dates.Length];
			for (int i = 0; i < dates.Length; i++)
				parts[i] = UrlFormat(dates[i]);

			return String.Join(",", parts);
		}

		public static string Format(DateTime[] dates, string format)
		{
			if (dates == null || dates.Length == 0) return "";

			string[] parts = new string[dates.Length];
			for (int i = 0; i < dates.Length; i++)
				parts[i] = dates[i].ToString(format);

			return String.Join(", ", parts);
		}

		/// <summary>
		/// Pretty format <paramref name="duration"/> into days, hours, and minutes.
		/// </summary>
		/// <param name="duration">Amount of time to format.</param>
		/// <returns></returns>
		public static string PrettyFormatDuration(TimeSpan duration)
		{
			// Seconds are ignored, and negative components are skipped. Under one minute, or any
			// negative span, yields an empty string. 1 day 2 hours 0 minutes gives "1 day, 2
			// hours".
			int days = duration.Days;
			int hours = duration.Hours;
			int minutes = duration.Minutes;

			List<string> parts = new List<string>();

			if (days > 0) parts.Add(days + (days > 1 ? " days" : " day"));
			if (hours > 0) parts.Add(hours + (hours > 1 ? " hours" : " hour"));
			if (minutes > 0) parts.Add(minutes + (minutes > 1 ? " minutes" : " minute"));

			return string.Join(", ", parts);
		}

		/// <summary>
		/// Converts a <see cref="DateTimeOffset"/> to a local or UTC time.
		/// </summary>
		/// <param name="dateTimeOffset">The offset time to be converted.</param>
		/// <returns>If the offset is UTC, then a UTC time. Otherwise it will be local time.</returns>
		/// <remarks>
		/// Kind				  |   Local (DateTime)	Local (TimeZoneInfo)	Offset (DTO)		UTC (DTO)
		/// DateKind = UTC		  | 	1/1/20-7PM			1/1/20-7AM				1/1/20-7AM-7        1/1/20-7PM
		/// DateKind = Local      | 	1/1/20-12AM			1/1/20-12AM				1/1/20-12AM		    1/1/20-7PM
		/// DateKind = Unspecified| 	1/1/20-7PM			1/1/20-7AM				1/1/20-7AM-7        1/1/20-7AM
		/// GlobalOffset          |     7                   7                       6                   6
		/// </remarks>
		public static DateTime ConvertFromDateTimeOffset(DateTimeOffset dateTimeOffset)
		{
			// A zero offset gives Kind Utc. An offset equal to the local zone's offset at that
			// wall time gives Kind Local. Any other offset keeps the offset's wall time with Kind
			// Unspecified.
			if (dateTimeOffset.Offset.Equals(TimeSpan.Zero))
				return dateTimeOffset.UtcDateTime;
			else if (dateTimeOffset.Offset.Equals(TimeZoneInfo.Local.GetUtcOffset(dateTimeOffset.DateTime)))
				return DateTime.SpecifyKind(dateTimeOffset.DateTime, DateTimeKind.Local);
			else
				return dateTimeOffset.DateTime;
		}

		/// <summary>
		/// Returns an interval from <see cref="DateTime.Now"/> and the provided date.
		/// </summary>
		/// <param name="time">Previous time to get the interval from.</param>
		/// <returns>A time span representing the difference between <see cref="DateTime.Now"/> and <paramref name="time"/>.</returns>
		public static TimeSpan SinceNow(this DateTime time)
		{
			// Positive when time lies in the past.
			return Since(DateTime.Now, time);
		}

		/// <summary>
		/// Return an interval from a specified time to the provided date.
		/// </summary>
		/// <param name="time">Previous time to get the interval from.</param>
		/// <param name="compareTo">The second date.</param>
		/// <returns>A time span representing the difference between <paramref name="compareTo"/> and <paramref name="time"/>.</returns>
		public static TimeSpan Since(this DateTime time, DateTime compareTo)
		{
			// Equals time minus compareTo, so it is positive when compareTo is earlier.
			return time - compareTo;
		}

		/// <summary>
		/// Determines whether a <paramref name="time"/> is between <paramref name="dtStart"/> and <paramref name="dtEnd"/>
		/// ignoring dates and only comparing time of days.
		/// </summary>
		/// <param name="time">Time to check.</param>
		/// <param name="dtStart">Start of range.</param>
		/// <param name="dtEnd">End of range.</param>
		/// <returns>true if between, false if not.</returns>
		public static bool IsIn24HourRange(this DateTime time, DateTime dtStart, DateTime dtEnd)
		{
			// if long equal return true
			if (dtStart.TimeOfDay == dtEnd.TimeOfDay)
				return true;

			// Equal start and end times count as the whole day. A normal range is half-open:
			// 08:00-17:00 excludes 17:00. A range that wraps midnight includes both ends:
			// 22:00-06:00 includes 06:00.
			if (dtStart.TimeOfDay < dtEnd.TimeOfDay &&
				(time.TimeOfDay < dtEnd.TimeOfDay &&
				 time.TimeOfDay >= dtStart.TimeOfDay))
				return true;
			else if (dtStart.TimeOfDay > dtEnd.TimeOfDay && (
					 time.TimeOfDay <= dtEnd.TimeOfDay ||
					 time.TimeOfDay >= dtStart.TimeOfDay))
				return true;

			return false;
		}

		/// <summary>
		/// Determines whether <paramref name="time"/> is between <paramref name="dtStart"/> and
		/// <paramref name="dtEnd"/> once the day passes midnight.
		/// </summary>
		/// <param name="time">Time to check.</param>
		/// <param name="dtStart">Start of range.</param>
		/// <param name="dtEnd">End of range.</param>
		/// <returns>true if between, false if not.</returns>
		public static bool In24HourRangeCrossMidnight(this DateTime time, DateTime dtStart, DateTime dtEnd)
		{
			// if long equal return true
			if (dtStart.TimeOfDay == dtEnd.TimeOfDay)
				return true;

			// Only ranges that wrap past midnight can match. A range like 08:00-17:00 always
			// returns false.
			if (dtStart.TimeOfDay > dtEnd.TimeOfDay && (
					 time.TimeOfDay <= dtEnd.TimeOfDay ||
					 time.TimeOfDay >= dtStart.TimeOfDay))
				return true;

			return false;
		}

		/// <summary>
		/// Compares the time between specified start time to the specified end time.
		/// <para>
		/// Also takes midnight into account in case the start date is larger than the end date.
		/// Example: start is 8PM, end is 6AM. If the current time is found to be in this range than
		/// we returns the duration until then.
		/// </para>
		/// </summary>
		/// <param name="time">Start time</param>
		/// <param name="end">End time</param>
		/// <returns>Duration of time between both times.</returns>
		public static TimeSpan DurationFrom24HourRange(this DateTime time, DateTime end)
		{
			// Midnight of the same day, with Kind dropped. If end's time of day has already
			// passed, the next day's occurrence is used: time 22:00 and end 06:00 give 8 hours. An
			// equal time gives zero.
			DateTime justDay = DateTimeUtil.Trim(new DateTime(time.Ticks), TimeSpan.TicksPerDay);
			var endTimeOfDay = justDay.Add(end.TimeOfDay);
			if (time.TimeOfDay > end.TimeOfDay)
				return endTimeOfDay.AddDays(1) - time;
			return endTimeOfDay - time;
		}

		/// <summary>
		/// Tests if a given date is between.
		/// </summary>
		/// <param name="time">The given date.</param>
		/// <param name="comparison">Date to compare to.</param>
		/// <param name="duration">The duration.</param>
		/// <returns></returns>
		public static bool Within(this DateTime time, DateTime comparison, TimeSpan duration)
		{
			// Absolute difference, so order does not matter and the boundary counts as within.
			TimeSpan span = time - comparison;
			long diff = span.Ticks;
			if (diff < 0)
				span = TimeSpan.FromTicks(-diff);
			return span <= duration;
		}

		/// <summary>
		/// Tests if a given date is between <see cref="DateTime.Now"/>.
		/// </summary>
		/// <param name="comparison">Date to compare to.</param>
		/// <param name="duration">The duration.</param>
		/// <returns></returns>
		public static bool Within(this DateTime comparison, TimeSpan duration)
		{
			// Compared against local DateTime.Now, so comparison should be local time.
			TimeSpan span = DateTime.Now - comparison;
			long diff = span.Ticks;
			if (diff < 0)
				span = TimeSpan.FromTicks(-diff);
			return span <= duration;
		}
	}
}
