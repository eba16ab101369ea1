using System;
using System.Collections.Generic;

namespace Garvanex.Infrastructure.Utililities
{
    public static class ObjectExtensions
    {
        /// <summary>What the selector reads from the object, or the default when the object is null.</summary>
        public static TResult Get<T, TResult>(this T value, Func<T, TResult> selector)
            where T : class
        {
            return value == null ? default(TResult) : selector(value);
        }

        /// <summary>The value as the formatter writes it.</summary>
        public static string FormatWith(this object value, IFormatProvider formatter)
        {
            return string.Format(formatter, "{0}", value);
        }

        /// <summary>The index of the first item that matches, or -1.</summary>
        public static int IndexOfFirst<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (var i = 0; i < list.Count; i++)
                if (predicate(list[i]))
                    return i;
            return -1;
        }
    }
}
