/*
 * Checks that the members of the report counter enums GroupingMode and ValueMeaning carry Display
 * attributes. Their names are read through reflection and compared with the expected resource
 * texts.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ManagedReports.Counters;
using Xunit;

namespace Libraries.Tests
{
	public class ReportsTests
	{
		/// <summary>
		/// Looks up the enum field named by the value's ToString and returns its Display name, or
		/// null when it has no attribute.
		/// </summary>
		private static string DisplayName(object value)
		{
			return value.GetType().GetField(value.ToString()).GetCustomAttribute<DisplayAttribute>()?.GetName();
		}

		[Fact]
		public void Counters_enums_take_their_display_names_from_the_resources()
		{
			// None has no Display attribute, so it has no name.
			Assert.Null(DisplayName(GroupingMode.None));
			Assert.Equal("По времени", DisplayName(GroupingMode.ByTime));
			Assert.Equal("По счётчикам", DisplayName(GroupingMode.ByCounters));
			Assert.Equal("Абсолютные значения", DisplayName(ValueMeaning.Absolute));
			Assert.Equal("Относительные значения", DisplayName(ValueMeaning.Relative));
			Assert.Equal("Среднее значение", DisplayName(ValueMeaning.Average));
			Assert.Equal("Минимальное значение", DisplayName(ValueMeaning.Minimum));
			Assert.Equal("Максимальное значение", DisplayName(ValueMeaning.Maximum));
		}
	}
}
