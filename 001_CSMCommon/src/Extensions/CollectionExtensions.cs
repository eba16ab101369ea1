/*
 * Adds bulk insertion and an any-match membership test to ICollection.
 */
using System;
using System.Collections.Generic;

namespace CSM.Common.Extensions
{
	public static class CollectionExtensions
	{

		/// <summary>
		/// Elements are added one at a time, in the order source yields them.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			foreach (var element in source)
			{
				target.Add(element);
			}
		}

		/// <summary>
		/// Stops at the first element found in the collection; an empty elements sequence returns
		/// false.
		/// </summary>
		public static bool ContainsAny<T>(this ICollection<T> collection, IEnumerable<T> elements)
		{
			foreach (var element in elements)
			{
				if (collection.Contains(element))
				{
					return true;
				}
			}
			return false;
		}
	}
}
