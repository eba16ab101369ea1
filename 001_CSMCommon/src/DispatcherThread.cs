/*
 * Owns a dedicated thread running a WPF dispatcher loop that other code posts work to. Start
 * blocks until that thread has created its dispatcher. Stop shuts the loop down and joins the
 * thread, and since it clears _thread, Start may run again. An optional handler is told when
 * shutdown begins.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Ralsavel.Diagnostics;

namespace CSM.Common
{
	public sealed class DispatcherThread : IDisposable
	{
		private readonly EventHandler _shutdownHandler;
		private Thread _thread;				
		private int _threadIdentifier;		

		public DispatcherThread(bool start = true, System.EventHandler shutdownHandler = null)
		{
			_shutdownHandler = shutdownHandler;
			if (start)
			{
				Start();
			}
		}
		
		public Dispatcher Dispatcher { get; private set; }
		
		public void Start()
		{
			if (_thread != null)
			{
				throw new Exception("DispatcherThread is already started");				
			}
			using (var started = new ManualResetEvent(false))
			{
				_thread = new Thread(
					() =>
						{
							Dispatcher = Dispatcher.CurrentDispatcher;														
							Dispatcher.ShutdownStarted += OnShutdownStarted;
							started.Set();
							Dispatcher.Run();							
						});
				_thread.Start();
				_threadIdentifier = _thread.ManagedThreadId;

				// Waiting here means Dispatcher is set before Start returns, and the event is
				// disposed only after the thread has signalled it.
				started.WaitOne();
				Trace.Assert(Dispatcher != null);
			}
		}

		public void Stop()
		{
			if (_thread == null)
			{
				return;
			}			

			// stopping using priority = normal to process all context dependent threads
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) Dispatcher.InvokeShutdown);
			_thread.Join();
			_thread = null;
		}

		public bool IsInvokeRequired()
		{
			return _threadIdentifier != Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Returns false without posting when the caller is already on the dispatcher thread, so
		/// the caller runs the work itself; force posts anyway.
		/// </summary>
		public bool BeginInvoke(System.Action a, bool force = false)
		{
			if (force || IsInvokeRequired())
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, a);
				return true;
			}
			return false;
		}

		public void Dispose()
		{
			Stop();
		}

		private void OnShutdownStarted(object sender, System.EventArgs e)
		{
			if (_shutdownHandler != null)
			{
				_shutdownHandler(this, e);
			}
		}
	}
}
