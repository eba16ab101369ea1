/*
 * Restarts a timer so that its full interval counts again from now.
 */
using System.Windows.Threading;

namespace CSM.Common.Extensions
{
	public static class DispatcherTimerExtensions
	{
		public static void Restart(this DispatcherTimer timer)
		{
			timer.Stop();
			timer.Start();
		}
	}
}
