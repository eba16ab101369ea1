/*
 * Adds lookup helpers to Dictionary that return a fallback instead of throwing on a missing key.
 */
using System.Collections.Generic;

namespace CSM.Common.Extensions
{
	public static class DictionaryExtensions
	{
		public static TItem TryGetOrNull<TKey, TItem>(this Dictionary<TKey, TItem> dictionary, TKey key) where TItem : class
		{
			TItem result;
			if (!dictionary.TryGetValue(key, out result))
			{
				return null;
			}
		    return result;
		}

		public static TItem TryGetAndRemove<TKey, TItem>(this Dictionary<TKey, TItem> dictionary, TKey key, TItem def = null) where TItem : class
		{
			// Only a non-null result is removed. A key mapped to null stays, and an absent key
			// yields def without touching the dictionary.
			var result = dictionary.GetOrDefault(key, def);
			if (result != null)
			{
				dictionary.Remove(key);
			}					
			return result;
		}

		public static TItem GetOrCreate<TKey, TItem>(this Dictionary<TKey, TItem> dictionary, TKey key) where TItem : class, new()
		{
			var result = dictionary.TryGetOrNull(key);
			// A key stored with a null value also gets a fresh item.
			if (result == null)
			{
				result = new TItem();
				dictionary[key] = result;
			}
			return result;
		}		

		public static TItem GetOrDefault<TKey, TItem>(this Dictionary<TKey, TItem> dictionary, TKey key, TItem def = default(TItem))
		{
			TItem result;
			if (!dictionary.TryGetValue(key, out result))
			{
				return def;
			}
			return result;
		}
	}
}
