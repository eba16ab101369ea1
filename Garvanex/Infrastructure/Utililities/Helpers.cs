using System;
using System.Threading;
using System.Threading.Tasks;

namespace Garvanex.Infrastructure.Utililities
{
    public static class Helpers
    {
        /// <summary>
        /// Runs the function later on the calling thread's synchronization context (at once when it has
        /// none), so that a command can ask the user without blocking its caller; the task gives the result.
        /// </summary>
        public static Task<T> ToAsync<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>();
            SendOrPostCallback run = state =>
            {
                try
                {
                    completion.SetResult(function());
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            };
            var context = SynchronizationContext.Current;
            if (context == null)
                run(null);
            else
                context.Post(run, null);
            return completion.Task;
        }
    }
}
