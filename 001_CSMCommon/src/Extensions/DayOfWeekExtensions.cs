/*
 * Gives the current culture's full or abbreviated name for a day by indexing the name arrays with
 * the enum value, where Sunday is 0.
 */
using System.Globalization;

namespace CSM.Common.Extensions
{
	public static class DayOfWeekExtensions
	{
		public static string GetDayName(this System.DayOfWeek day)
		{
			return DateTimeFormatInfo.CurrentInfo.DayNames[(int) day];
		}

		public static string GetAbbreviatedDayName(this System.DayOfWeek day)
		{
			return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[(int) day];
		}
	}
}
