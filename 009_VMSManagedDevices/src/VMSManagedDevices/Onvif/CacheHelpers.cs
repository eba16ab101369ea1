/*
 * Extension methods over a System.Runtime.Caching ObjectCache that read, lazily create and store
 * entries, and fall back to calling the factory directly when the cache is null. Because
 * ObjectCache cannot hold null, a null result is stored as DBNull.Value and turned back into null
 * on every read. Both GetOrCreate overloads insert through AddOrGetExisting, so when two callers
 * miss at once the value stored first is the one both return. GetPolicy marks entries with
 * infinite expiration as NotRemovable and attaches a change monitor on the given dependency keys,
 * so an entry is evicted when one of those keys changes.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using Logging;

#endregion

namespace VMSManagedDevices.Onvif
{
    internal static class CacheHelpers
    {
        public static object Get(this ObjectCache cache, string key)
        {
            // A null cache and a missing key both return null, and so does a stored null, because
            // DBNull.Value passes the check and is mapped back by GetRealValue.
            var value = cache?[key];
            if (value == null)
                return null;

            Logger.Default.LogTrace("Use cached " + key);
            return GetRealValue(value);
        }

        /// <summary>
        /// The factory returns an ICacheableValue, which supplies both the value and its absolute
        /// expiration for the policy.
        /// </summary>
        public static T GetOrCreate<T>(this ObjectCache cache, string key,
            Func<ICacheableValue<T>> create, params string[] dependencies)
        {
            if (cache == null)
            {
                Logger.Default.LogTrace("No cache. " + key);
                return create().Value;
            }

            var value = cache[key];
            if (value != null)
            {
                Logger.Default.LogTrace("Use cached " + key);
                return (T) GetRealValue(value);
            }

            Logger.Default.LogTrace("Key not found " + key);
            var cachable = create();
            // AddOrGetExisting returns null when this call inserted the entry and otherwise
            // returns the entry already there, in which case the freshly created value is
            // discarded.
            var existing = cache.AddOrGetExisting(key, GetCachableValue(cachable.Value),
                GetPolicy(cache, cachable.AbsoluteExpiration, dependencies));
            return (T) (existing == null ? cachable.Value : GetRealValue(existing));
        }

        /// <summary>
        /// Dependencies come from a callback that runs only on a miss and after create. The entry
        /// has no time expiration and is therefore NotRemovable.
        /// </summary>
        public static object GetOrCreate(this ObjectCache cache, string key,
            Func<object> create, Func<ICollection<string>> getDependencies)
        {
            if (cache == null)
            {
                Logger.Default.LogTrace("No cache. " + key);
                return create();
            }

            var value = cache[key];
            if (value != null)
            {
                Logger.Default.LogTrace("Use cached " + key);
                return GetRealValue(value);
            }

            Logger.Default.LogTrace("Key not found " + key);
            var cachable = create();
            var dependencies = getDependencies();
            var policy = GetPolicy(cache, ObjectCache.InfiniteAbsoluteExpiration, dependencies);
            var real = GetCachableValue(cachable);
            var existing = cache.AddOrGetExisting(key, real, policy);
            return (existing == null ? cachable : GetRealValue(existing));
        }

        /// <summary>
        /// Overwrites any existing entry without the DBNull wrapping used by GetOrCreate. With a
        /// null cache nothing is stored.
        /// </summary>
        public static void Set(this ObjectCache cache, string key, object value, DateTimeOffset absoluteExpiration,
            params string[] dependencies)
        {
            if (cache == null)
                return;

            Logger.Default.LogTrace("Set " + key);
            cache.Set(key, value, GetPolicy(cache, absoluteExpiration, dependencies));
        }

        private static object GetCachableValue(object value) => value ?? DBNull.Value;

        private static CacheItemPolicy GetPolicy(this ObjectCache cache,
            DateTimeOffset absoluteExpiration, ICollection<string> dependencies)
        {
            var policy = new CacheItemPolicy
            {
                Priority = absoluteExpiration == ObjectCache.InfiniteAbsoluteExpiration
                    ? CacheItemPriority.NotRemovable
                    : CacheItemPriority.Default,
                AbsoluteExpiration = absoluteExpiration
            };

            if (dependencies == null)
                return policy;

            // An empty dependency list adds no monitor. A non-empty one makes the entry depend on
            // all listed keys through a single monitor.
            if (dependencies.Count > 0)
                policy.ChangeMonitors.Add(cache.CreateCacheEntryChangeMonitor(dependencies));

            return policy;
        }

        private static object GetRealValue(object value) => value == DBNull.Value ? null : value;
    }
}
