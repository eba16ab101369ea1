/*
 * Checks the CSM.Common helpers: collection and dictionary extensions, date rounding and calendar
 * rules, key-to-digit mapping and in-place rounding of WPF Rect and Size. It also covers the two
 * dispatcher helpers, DispatcherThread and DispatcherQueue. Checks that depend on culture switch
 * to en-US and put the previous culture back in finally. The dispatcher tests wait with time
 * limits, so a stuck dispatcher fails instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CSM.Common;
using CSM.Common.Extensions;
using Xunit;

namespace Libraries.Tests
{
	public class CommonTests
	{
		[Fact]
		public void Extensions_give_the_expected_values()
		{
			var list = new List<int> { 1 };
			list.AddRange(new[] { 2, 3 });
			Assert.Equal(new[] { 1, 2, 3 }, list);
			// True as soon as one candidate, here 3, is in the list.
			Assert.True(list.ContainsAny(new[] { 9, 3 }));

			var map = new Dictionary<string, List<int>>();
			// A missing key gets a new empty list, and the stored instance is returned, as
			// Assert.Same confirms.
			map.GetOrCreate("a").Add(5);
			Assert.Same(map["a"], map.GetOrCreate("a"));
			// The value is handed back and its key removed, which leaves the map empty.
			Assert.Equal(new[] { 5 }, map.TryGetAndRemove("a"));
			Assert.Empty(map);

			// 13:47:59.500 is always truncated downwards. RoundToHours gives 13:00, not 14:00, and
			// RoundToMinutes gives 13:47.
			var t = new DateTime(2024, 3, 15, 13, 47, 59, 500);
			Assert.Equal(new DateTime(2024, 3, 1), t.RoundToMonths());
			Assert.Equal(new DateTime(2024, 3, 15, 13, 0, 0), t.RoundToHours());
			Assert.Equal(new DateTime(2024, 3, 15, 13, 47, 0), t.RoundToMinutes());
			Assert.Equal(t.Date, t.RoundToDays());
			Assert.Equal(t, t.Max(t.AddDays(-1)));
			// One span divided by another gives a ratio, 90 / 30 = 3; divided by a number it gives
			// a span, 60 min / 4 = 15 min.
			Assert.Equal(3.0, TimeSpan.FromMinutes(90).Divide(TimeSpan.FromMinutes(30)));
			Assert.Equal(TimeSpan.FromMinutes(15), TimeSpan.FromHours(1).Divide(4));

			// Day names come from the current culture, so it is pinned to en-US and restored even
			// if an assertion fails.
			var culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Assert.Equal("Monday", DayOfWeek.Monday.GetDayName());
				Assert.Equal("Sun", DayOfWeek.Sunday.GetAbbreviatedDayName());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			// A numeric-pad key and a top-row digit key both map to their digit.
			Assert.Equal(7, Key.NumPad7.GetNumber());
			Assert.Equal(0, Key.D0.GetNumber());
			Assert.True(Key.Up.IsVerticalArrow() && Key.Right.IsHorizontalArrow() && !Key.Up.IsHorizontalArrow());
		}

		[Fact]
		public void Date_rules_wrap_the_week_and_clamp_the_day()
		{
			// Sunday with a Monday start steps back six days; the time of day is dropped.
			Assert.Equal(new DateTime(2024, 9, 2), new DateTime(2024, 9, 8, 10, 0, 0).StartOfWeek(DayOfWeek.Monday));
			// When the week starts on Sunday, a Sunday is already the start and only its time is
			// dropped.
			Assert.Equal(new DateTime(2024, 9, 8), new DateTime(2024, 9, 8, 10, 0, 0).StartOfWeek(DayOfWeek.Sunday));
			// September 2024 starts on a Sunday, so Monday the 2nd is already in week 2.
			Assert.Equal(1, new DateTime(2024, 9, 1).GetWeekOfMonth());
			// Weeks run 1 (the 1st), 2 (2nd to 8th), 3 (9th to 15th), 4 (16th to 22nd), 5 (23rd to
			// 29th) and 6 (the 30th).
			Assert.Equal(2, new DateTime(2024, 9, 2).GetWeekOfMonth());
			Assert.Equal(6, new DateTime(2024, 9, 30).GetWeekOfMonth());

			// April has 30 days, so 31 is clamped to 30. Hours, minutes and seconds are kept, but
			// the 999 ms are dropped.
			Assert.Equal(new DateTime(2024, 4, 30, 8, 9, 10), new DateTime(2024, 4, 5, 8, 9, 10, 999).SetDay(31));
			// Jan 31 moved to February becomes Feb 29 in leap year 2024; below, Feb 29 moved to
			// 2023 becomes Feb 28.
			Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 1, 31).SetMonth(2));
			Assert.Equal(new DateTime(2023, 2, 28), new DateTime(2024, 2, 29).SetYear(2023));
		}

		[Fact]
		public void Dictionary_helpers_on_missing_keys_and_null_values()
		{
			// Key 1 is present with a null value, which the checks below keep apart from a missing
			// key.
			var map = new Dictionary<int, string> { { 1, null } };
			var def = "default";
			Assert.Null(map.TryGetOrNull(2));
			// For a missing key the given default comes back as the same instance, and no key is
			// added.
			Assert.Same(def, map.TryGetAndRemove(2, def));
			Assert.False(map.ContainsKey(2));
			// A present key with a null value is not removed.
			Assert.Null(map.TryGetAndRemove(1));
			Assert.True(map.ContainsKey(1));
			Assert.Equal("x", map.GetOrDefault(3, "x"));
			// The default is used only for a missing key; a stored null comes back as null.
			Assert.Null(map.GetOrDefault(1, "x"));

			// GetOrCreate treats a stored null like a missing key: it makes a list and stores it
			// under the key.
			var lists = new Dictionary<int, List<int>> { { 1, null } };
			Assert.NotNull(lists.GetOrCreate(1));
			Assert.NotNull(lists[1]);
		}

		[Fact]
		public void Guards_and_edges_of_the_helpers()
		{
			var target = new List<int>();
			// Each argument has its own null guard, told apart by ParamName.
			Assert.Equal("target", Assert.Throws<ArgumentNullException>(() => ((ICollection<int>) null).AddRange(new[] { 1 })).ParamName);
			Assert.Equal("source", Assert.Throws<ArgumentNullException>(() => ((ICollection<int>) target).AddRange(null)).ParamName);
			// An empty candidate set never matches.
			Assert.False(new List<int> { 1 }.ContainsAny(new int[0]));
			// Keys that are not digits throw instead of returning a number.
			Assert.Throws<ArgumentException>(() => Key.A.GetNumber());

			// Nulls are ordered without the native call (StrCmpLogicalW exists only on Windows).
			var comparer = new LogicalStringComparer();
			// The results are exactly -1, 0 and 1, with null ordered first.
			Assert.Equal(0, comparer.Compare(null, null));
			Assert.Equal(-1, comparer.Compare(null, "a"));
			Assert.Equal(1, comparer.Compare("a", null));
		}

		[Fact]
		public void Round_changes_the_callers_rect_and_size()
		{
			// The default rounding sends halves away from zero: 1.5 to 2, 2.5 to 3 and 4.5 to 5,
			// while 3.49 goes to 3. The struct held in the variable is changed in place.
			var rect = new Rect(1.5, 2.5, 3.49, 4.5);
			rect.Round();
			Assert.Equal(new Rect(2, 3, 3, 5), rect);
			var size = new Size(2.5, 3.5);
			// With ToEven, 2.5 goes to 2 and 3.5 to 4.
			size.Round(MidpointRounding.ToEven);
			Assert.Equal(new Size(2, 4), size);
		}

		[Fact]
		public void DispatcherThread_runs_actions_on_its_thread_and_stops()
		{
			var shutdown = 0;
			// The thread is already running after construction, as the check of IsInvokeRequired
			// and the failing Start below show; the handler counts each shutdown.
			var thread = new DispatcherThread(true, (s, e) => shutdown++);
			using (var ran = new ManualResetEvent(false))
			{
				bool? inline = null;
				var delayed = 0;
				// From the test thread, calls have to be marshalled.
				Assert.True(thread.IsInvokeRequired());
				Assert.True(thread.BeginInvoke(() =>
					{
						// On its own thread the caller runs the action itself, unless forced.
						inline = thread.BeginInvoke(() => { });
						// The 30 ms action runs before the 150 ms one that sets ran, so delayed is
						// 1 by the time the wait ends.
						thread.Dispatcher.DelayInvoke(TimeSpan.FromMilliseconds(30), () => delayed++);
						thread.Dispatcher.DelayInvoke(TimeSpan.FromMilliseconds(150), () => ran.Set());
					}));
				Assert.True(ran.WaitOne(5000));
				// On its own thread the nested call ran the action at once, and false reports that
				// it was not queued.
				Assert.False(inline);
				Assert.Equal(1, delayed);
			}
			// Starting a thread that is already running throws.
			Assert.Throws<Exception>(() => thread.Start());
			thread.Dispose();
			Assert.Equal(1, shutdown);
			// After Dispose the same object can be started again.
			thread.Start();
			// True forces the action onto the queue, so the call reports true.
			Assert.True(thread.BeginInvoke(() => { }, true));
			thread.Dispose();
			Assert.Equal(2, shutdown);
		}

		[Fact]
		public void DispatcherQueue_runs_an_action_queued_from_inside_in_the_same_chain()
		{
			var order = new List<int>();
			Exception error = null;
			var thread = new Thread(() =>
				{
					try
					{
						// With no dispatcher on the thread the queue cannot be built;
						// CurrentDispatcher below creates one first.
						Assert.Throws<InvalidOperationException>(() => new DispatcherQueue());
						var dispatcher = Dispatcher.CurrentDispatcher;
						var queue = new DispatcherQueue();
						queue.QueueInvoke(() =>
							{
								order.Add(1);
								// Actions queued from inside a queued action run after it in the
								// same chain, which gives the order 1, 2, 3.
								queue.QueueInvoke(() => order.Add(2));
								queue.QueueInvoke(() =>
									{
										order.Add(3);
										// Stops after anything still queued at normal priority.
										dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action) dispatcher.InvokeShutdown);
									});
							});
						// A frame of its own: Mono runs one Dispatcher.Run at a time per process.
						Dispatcher.PushFrame(new DispatcherFrame());
					}
					catch (Exception e)
					{
						// The exception is kept for the test thread, because a failed assertion on
						// this thread would not fail the test.
						error = e;
					}
				});
			thread.Start();
			// Joins within 5 s, which the shutdown queued inside the third action makes possible.
			Assert.True(thread.Join(5000));
			Assert.Null(error);
			Assert.Equal(new[] { 1, 2, 3 }, order);
		}
	}
}
