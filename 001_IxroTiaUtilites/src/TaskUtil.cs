/*
 * Waits for a task to finish, optionally with a timeout, and unwraps failures. A timeout becomes
 * TimeoutException, and an AggregateException is replaced by its first inner exception.
 */
using System;
using System.Threading.Tasks;

namespace IxroTia.Utilites
{
	public static class TaskUtil
	{
		public static T RunSynchronously<T>(Task<T> task)
		{
			// -1 ms is Task.Wait's infinite timeout.
			return RunSynchronously(task, TimeSpan.FromMilliseconds(-1));
		}

		public static T RunSynchronously<T>(Task<T> task, TimeSpan timeout)
		{
			RunSynchronously((Task) task, timeout);
			try {
				return task.Result;
			}
			catch (AggregateException ae) {
				if (ae.InnerExceptions.Count > 0) {
					// Only the first inner exception surfaces. Throwing it with throw restarts its
					// stack trace at this line.
					throw ae.InnerExceptions[0];
				}
				throw;
			}
		}

		public static void RunSynchronously(Task task)
		{
			RunSynchronously(task, TimeSpan.FromMilliseconds(-1));
		}

		public static void RunSynchronously(Task task, TimeSpan timeout) {
			try {
				if (!task.Wait(timeout)) {
					throw new TimeoutException();
				}
			}
			catch (AggregateException ae) {
				if (ae.InnerExceptions.Count > 0) {
					throw ae.InnerExceptions[0];
				}
				throw;
			}
		}
	}
}
