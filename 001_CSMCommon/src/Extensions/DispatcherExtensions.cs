/*
 * Adds shorter BeginInvoke overloads and a one-shot delayed invoke to Dispatcher.
 */
using System;
using System.Windows.Threading;

namespace CSM.Common.Extensions
{
	public static class DispatcherExtensions
	{
		public static void BeginInvoke(this Dispatcher dispatcher, Action action)
		{
			// The Delegate cast binds the call to the Dispatcher's own (priority, Delegate)
			// overload.
			dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate) action);
		}

		public static void BeginInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
		{
			dispatcher.BeginInvoke(priority, (Delegate)action);
		}

		public static void DelayInvoke(this Dispatcher dispatcher, TimeSpan delay, DispatcherPriority priority, Action action)
		{
			var timer = new DispatcherTimer(priority, dispatcher)
				{
					Interval = delay
				};

			// The timer stops itself before calling action, so action runs once, on the
			// dispatcher's thread, after about delay.
			timer.Tick += (object s, EventArgs e) =>
				{
					timer.Stop();
					action();
				};
			timer.Start();
		}

		public static void DelayInvoke(this Dispatcher dispatcher, TimeSpan delay, Action action)
		{
			dispatcher.DelayInvoke(delay, DispatcherPriority.Normal, action);
		}
	}
}
