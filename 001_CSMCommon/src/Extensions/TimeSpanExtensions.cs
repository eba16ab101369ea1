/*
 * Divides a span by a number or by another span.
 */
using System;

namespace CSM.Common.Extensions
{
	public static class TimeSpanExtensions
	{
		public static TimeSpan Divide(this TimeSpan span, double divider)
		{
			return TimeSpan.FromTicks((long) ((double) span.Ticks/divider));
		}

		public static double Divide(this TimeSpan span, TimeSpan divider)
		{
			// Gives the ratio of the two spans: 90 minutes over 30 is 3.
			return span.TotalMinutes / divider.TotalMinutes;
		}
	}
}
