using System.Collections.Generic;

namespace Garvanex.Infrastructure.Utililities.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>The value of the key, or the type's default when the key is missing.</summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
