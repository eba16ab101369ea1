/*
 * Builds adjusted DateTime values: min and max, replacing one date field, truncating to a unit,
 * the start of a week and the week of the month. The Set methods clamp the day to the target
 * month's length through GetDays.
 */
using System;
using System.Globalization;

namespace CSM.Common.Extensions
{
	public static class DateTimeExtensions
	{
		private static GregorianCalendar _gc = new GregorianCalendar();

		public static DateTime Min(this DateTime current, DateTime other)
		{
			return current > other ? other : current;
		}

		public static DateTime Max(this DateTime current, DateTime other)
		{
			return current > other ? current : other;
		}

		public static DateTime SetDay(this DateTime current, int day)
		{
			return new DateTime(current.Year, current.Month, GetDays(current.Year, current.Month, day),
				current.Hour, current.Minute, current.Second);
		}

		/// <summary>
		/// Example: SetMonth(2) on 31 January 2023 clamps the day to 28. Like the other Set
		/// methods, it keeps only whole seconds.
		/// </summary>
		public static DateTime SetMonth(this DateTime current, int month)
		{
			return new DateTime(current.Year, month, GetDays(current.Year, month, current.Day),
				current.Hour, current.Minute, current.Second);
		}

		public static DateTime SetYear(this DateTime current, int year)
		{
			return new DateTime(year, current.Month, GetDays(year, current.Month, current.Day), current.Hour,
				current.Minute, current.Second);
		}

		public static DateTime GetDatePart(this DateTime current)
		{
			return new DateTime(current.Year, current.Month, current.Day);
		}

		public static TimeSpan GetTimePart(this DateTime current)
		{
			return current.TimeOfDay;
		}

		public static DateTime RoundToMonths(this DateTime current)
		{
			return new DateTime(current.Year, current.Month, 1);
		}

		public static DateTime RoundToWeeks(this DateTime current)
		{
			return StartOfWeek(current, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
		}

		/// <summary>
		/// Counts back to the last firstDayOfWeek and wraps negatives by 7: Sunday with a Monday
		/// start gives -1, so 6 days back. Date then drops the time.
		/// </summary>
		public static DateTime StartOfWeek(this DateTime dt, DayOfWeek firstDayOfWeek)
		{
			int diff = dt.DayOfWeek - firstDayOfWeek;
			if (diff < 0)
				diff += 7;
			return dt.AddDays(-1 * diff).Date;			
		}

		public static DateTime StartOfWeek(this DateTime dt)
		{
			return StartOfWeek(dt, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
		}

		/// <summary>
		/// Which week of its month does this date fall in?
		/// <remarks>
		/// Weeks start on Monday; the week holding the first day of the month is week 1.
		/// </remarks>		
		/// </summary>
		/// <param name="time">Current date time</param>
		/// <returns>Week of the month, starting at 1</returns>		
		public static int GetWeekOfMonth(this DateTime time)
		{
			// Both dates use weeks that start on Monday, with week 1 holding 1 January. In a month
			// that starts on a Wednesday, the following Monday is week 2.
			DateTime first = new DateTime(time.Year, time.Month, 1);
			return time.GetWeekOfYear() - first.GetWeekOfYear() + 1;
		}

		private static int GetWeekOfYear(this DateTime time)
		{
			return _gc.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
		}

		public static DateTime RoundToDays(this DateTime current)
		{
			return current.GetDatePart();
		}

		/// <summary>
		/// Truncates rather than rounds: 10:59:40 becomes 10:00:00.
		/// </summary>
		public static DateTime RoundToHours(this DateTime current)
		{
			return new DateTime(current.Year, current.Month, current.Day, current.Hour, 0, 0);
		}

		public static DateTime RoundToMinutes(this DateTime current)
		{
			return new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0);
		}

		/// <summary>
		/// Clamps day to the month's length: February 2024 with day 31 gives 29.
		/// </summary>
		private static int GetDays(int year, int month, int day)
		{
			return Math.Min(DateTime.DaysInMonth(year, month), day);
		}
	}
}
