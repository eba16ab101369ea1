/*
 * Collects objects from any caller into a batch and hands the whole batch to one action when the
 * deferred invoker fires.
 */
using System.Collections.Generic;
using System.Windows.Threading;

namespace CSM.Common
{
	public class ObjectListDeferredDispatcher<TObject>
	{
		private readonly DeferredDispatcherInvoker _invoker;
		private readonly object _syncRoot = new object();
		private readonly global::System.Action<List<TObject>> _action;
		private List<TObject> _objects = new List<TObject>();

		public ObjectListDeferredDispatcher(DispatcherPriority priority, System.TimeSpan interval, global::System.Action<List<TObject>> action)
		{
			_invoker = new DeferredDispatcherInvoker(priority, interval, OnInvoke);
			_action = action;
		}

		public void DispatchObject(TObject @object)
		{
			lock (_syncRoot)
			{
				_objects.Add(@object);
				_invoker.BeginDeferredInvoke();
			}			
		}

		public void DispatchObjects(IEnumerable<TObject> objects)
		{
			lock (_syncRoot)
			{				
				_objects.AddRange(objects);
				_invoker.BeginDeferredInvoke();
			}			
		}

		private void OnInvoke()
		{
			var newList = new List<TObject>();
			List<TObject> list;
			// The list is swapped under the lock and the action runs outside it, so producers keep
			// adding to a fresh list while the batch is handled; an empty batch is skipped.
			lock (_syncRoot)
			{
				list = _objects;
				_objects = newList;
				newList = list; 
			}

			if (newList.Count == 0)
			{
				return;
			}

			_action(newList);
		}
	}
}
