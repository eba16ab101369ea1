/*
 * Runs queued actions one after another on a WPF dispatcher, each as its own dispatcher operation
 * at a fixed priority. Only an action added to an empty queue starts a chain; each run then posts
 * the next until the queue drains, so at most one operation is pending.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace CSM.Common
{
	public class DispatcherQueue
	{
		private readonly DispatcherPriority _priority;
		private readonly Dispatcher _dispatcher;
		private readonly Queue<System.Action> _queuedActions = new Queue<System.Action>();
		private DispatcherOperation _invokedDispatcherOperation;
	    

	    /// <summary>
	    /// With no dispatcher given, it binds to the calling thread's dispatcher and throws when
	    /// that thread has none.
	    /// </summary>
	    public DispatcherQueue(DispatcherPriority priority = DispatcherPriority.Normal, Dispatcher dispatcher = null)
		{
			if (dispatcher == null)
			{
				dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);				
				if (dispatcher == null)
				{
					throw new InvalidOperationException();
				}		
			}
			_priority = priority;
			_dispatcher = dispatcher;
		}		
		
		public void QueueInvoke(System.Action a)
		{
			_queuedActions.Enqueue(a);
			// Example: queueing a and then b posts one operation for a; after a runs, Invoke posts
			// b.
			if (_queuedActions.Count == 1)
			{
				BeginInvoke();
			}
		}

		public void Cancel()
		{
			if (_invokedDispatcherOperation != null)
			{
				_invokedDispatcherOperation.Abort();
			}
			_queuedActions.Clear();
		}

		private void BeginInvoke()
		{		    			
				_invokedDispatcherOperation = _dispatcher.BeginInvoke(_priority, (Action) Invoke);				
		}

		private void Invoke()
		{			
			// The action stays at the head of the queue until it has run, which keeps Count non-zero
			// and stops QueueInvoke from scheduling a second chain.
			var a = _queuedActions.Peek();
			a();
			_queuedActions.Dequeue();
			if (_queuedActions.Count == 0)
			{
				_invokedDispatcherOperation = null;
			}
			else
			{
				BeginInvoke();
			}
		}
	}
}
