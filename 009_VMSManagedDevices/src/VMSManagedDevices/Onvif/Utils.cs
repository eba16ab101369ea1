/*
 * Lazily fills a shared field under a lock, calling create only while it is still null.
 */
namespace VMSManagedDevices.Onvif
{
	using System;

	internal static class Utils
	{

		public static T GetOrCreateWithLock<T>(ref T value, object sync, Func<T> create) where T : class
		{
			lock (sync)
			{
				return value ?? (value = create());
			}
		}

	}

}
