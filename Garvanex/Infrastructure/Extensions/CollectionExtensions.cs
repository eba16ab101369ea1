using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Garvanex.Infrastructure.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Replaces the list's items with the given ones and tells its views once (a Reset).</summary>
        public static void Reset<T>(this BindingList<T> list, IEnumerable<T> items)
        {
            var raise = list.RaiseListChangedEvents;
            list.RaiseListChangedEvents = false;
            list.Clear();
            foreach (var item in items)
                list.Add(item);
            list.RaiseListChangedEvents = raise;
            list.ResetBindings();
        }
    }

    public static class SynchronizationContextExtensions
    {
        /// <summary>Runs the action asynchronously on the context's thread.</summary>
        public static void Post(this SynchronizationContext context, Action action)
        {
            context.Post(state => action(), null);
        }
    }
}
