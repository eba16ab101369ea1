using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using ManagedReports.Counters;

namespace ManagedReports.Example
{
	/// <summary>
	/// Prints the display name of each grouping mode and value meaning, as a report settings list
	/// shows them.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			Console.OutputEncoding = new UTF8Encoding(false);
			Print<GroupingMode>();
			Print<ValueMeaning>();
		}

		private static void Print<T>() where T : struct
		{
			Console.WriteLine(typeof(T).Name + ":");
			foreach (var value in Enum.GetValues(typeof(T)))
			{
				var display = typeof(T).GetField(value.ToString()).GetCustomAttribute<DisplayAttribute>();
				Console.WriteLine("  {0} = {1}", value, display == null ? "(no display name)" : display.GetName());
			}
		}
	}
}
