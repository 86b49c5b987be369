/*
 * Runs queued actions one at a time, in queue order, on a thread handed to ThreadUtil.Start at
 * construction. Execute adds to a blocking queue, and the thread's loop takes and invokes each
 * action. Failures are logged and swallowed, except ThreadInterruptedException, which ends the
 * loop. Dispose interrupts that thread, waits up to a second, then disposes the queue and the
 * cancellation source.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace IxroTia.Utilites
{
	public class TaskExecutor : DisposableBase
	{
		private bool _disposed = false;
		private Thread _executorThread;
		private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
		private BlockingCollection<Action> _taskQueue = new BlockingCollection<Action>();

		public TaskExecutor(string name)
		{
			_executorThread = ThreadUtil.Start(name, Run, true);
		}

		public void Execute(Action a)
		{
			if (_disposed)
			{
				Log.Error(this, "TaskExecutor is disposed, cannot execute action");
				return;
			}
			if (a == null) {
				// A null action is rejected on the caller's thread, not left to fail on the
				// executor thread.
				throw new NullReferenceException("Cannot executer null action");
			}
			try
			{
				_taskQueue.Add(a, _cancellationSource.Token);
			}
			catch (OperationCanceledException)
			{
				Log.Debug(this, _executorThread.Name + " cancelled while attempting to add to queue");
			}
		}

		private void Run() {
			try {
				while (true)
				{
					try
					{
						// Take blocks while the queue is empty. An interrupt from Dispose surfaces
						// here or inside the action, and is rethrown so the outer catch exits the
						// loop.
						var action = _taskQueue.Take(_cancellationSource.Token);
						try {
							action.Invoke();
						}
						catch (ThreadInterruptedException) {
							throw;
						}
						catch (Exception e) {
							Log.Warn(this, _executorThread.Name + " encountered exception executing task", e);
						}
					}
					catch (OperationCanceledException)
					{
						Log.Debug(this, _executorThread.Name + " task cancelled while attempting to execute");
					}
				}
			}
			catch (ThreadInterruptedException) {
				Log.Debug(this, _executorThread.Name + " interrupted, exiting");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			if (disposing)
			{
				try
				{
					_executorThread.Interrupt();
					_executorThread.Join(1000);
				}
				catch (Exception e) {
					Log.Warn(this, "Failed to " + _executorThread.Name + " end task executor thread" , e);
					try {
						// Abort runs only if Interrupt or Join threw. A Join that simply times out
						// after 1000 ms returns without aborting.
						_executorThread.Abort();
					}
					catch (Exception abortException) {
						Log.Warn(this, "Failed to abort " + _executorThread.Name + " taks executor thread", abortException);
					}
				}

				_cancellationSource.Dispose();
				_taskQueue.Dispose();
			}
			// After this, Execute sees _disposed and only logs an error.
			_executorThread = null;
			_cancellationSource = null;
			_taskQueue = null;
			_disposed = true;
		}
	}
}
