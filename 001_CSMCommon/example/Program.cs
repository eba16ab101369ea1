/*
 * Runs a small console demo of the CSM.Common helpers. A dispatcher thread runs nested queued
 * actions and then a delayed one while Main blocks on an event. After that, date, time span,
 * dictionary, key and geometry extensions print their results.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CSM.Common.Extensions;

namespace CSM.Common.Example
{
	/// <summary>
	/// Runs a DispatcherThread, queues actions through a DispatcherQueue (one of them queues another
	/// from inside) and prints the results of a few extensions.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			// The event is set only by the last, delayed action, and Main waits on it before
			// leaving the using block.
			using (var done = new ManualResetEvent(false))
			using (var thread = new DispatcherThread(true, (s, e) => Console.WriteLine("dispatcher shutting down")))
			{
				Console.WriteLine("invoke required from Main: {0}", thread.IsInvokeRequired());
				thread.BeginInvoke(() =>
					{
						var queue = new DispatcherQueue(DispatcherPriority.Normal, thread.Dispatcher);
						queue.QueueInvoke(() =>
							{
								Console.WriteLine("action 1 on the dispatcher thread: {0}", !thread.IsInvokeRequired());
								queue.QueueInvoke(() => Console.WriteLine("action 2, queued by action 1"));
								queue.QueueInvoke(() =>
									{
										Console.WriteLine("action 3, queued by action 1");
										thread.Dispatcher.DelayInvoke(TimeSpan.FromMilliseconds(200), () =>
											{
												Console.WriteLine("delayed action after 200 ms");
												done.Set();
											});
									});
							});
					});
				// Without this wait, the using block would dispose the event and the thread while
				// actions could still be pending.
				done.WaitOne();
			}

			// 31 January 2024 is a Wednesday. Because it is the 31st, SetMonth(2) asks for a day
			// February lacks, so its output shows how the extension handles that.
			var date = new DateTime(2024, 1, 31, 17, 45, 10);
			Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss}: start of week (Monday) {1:yyyy-MM-dd}, week of month {2}, SetMonth(2) {3:yyyy-MM-dd}, RoundToHours {4:HH:mm}",
				date, date.StartOfWeek(DayOfWeek.Monday), date.GetWeekOfMonth(), date.SetMonth(2), date.RoundToHours());
			// Arithmetically, 90 min / 30 min is 3 and 1 h / 4 is 15 min.
			Console.WriteLine("90 min / 30 min = {0}, 1 h / 4 = {1}",
				TimeSpan.FromMinutes(90).Divide(TimeSpan.FromMinutes(30)), TimeSpan.FromHours(1).Divide(4));

			var cameras = new Dictionary<int, List<string>>();
			cameras.GetOrCreate(1).AddRange(new[] { "main", "sub" });
			// Arguments are evaluated left to right. Camera 1's streams are joined before
			// TryGetAndRemove takes the entry out, and cameras.Count is read last.
			Console.WriteLine("camera 1 streams: {0}, camera 2: {1}, removed 1: {2}, left: {3}",
				string.Join(",", cameras.GetOrCreate(1)), cameras.TryGetOrNull(2) == null ? "none" : "some",
				cameras.TryGetAndRemove(1).Count, cameras.Count);

			Console.WriteLine("NumPad7 is numeric: {0}, number {1}; Left is a horizontal arrow: {2}",
				Key.NumPad7.IsNumeric(), Key.NumPad7.GetNumber(), Key.Left.IsHorizontalArrow());

			var rect = new Rect(1.5, 2.4, 10.5, 20.49);
			rect.Round();
			var size = new Size(2.5, 3.5);
			size.Round(MidpointRounding.ToEven);
			Console.WriteLine("rounded rect {0}, size (to even) {1}", rect, size);
		}
	}
}
