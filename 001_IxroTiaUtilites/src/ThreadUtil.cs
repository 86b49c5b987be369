/*
 * Helpers that run work on Rx schedulers, the thread pool or new named threads, each wrapping the
 * user callback so that an exception is logged rather than left to escape on a worker thread.
 * Asynchronous delegate calls are completed through GenericEndInvoke, which is passed as the
 * callback with the delegate as async state. Two polling loops, InteruptibleSleep and WaitUntil,
 * sleep in fixed slices and check a caller-supplied predicate between slices. None of the methods
 * share mutable state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Threading;

namespace IxroTia.Utilites
{
    public static class ThreadUtil
    {
        /// <summary>
        /// Named constant for the isBackground argument of Start, so call sites read Start(name,
        /// work, ThreadUtil.BACKGROUND).
        /// </summary>
        public const bool BACKGROUND = true;

        /// <summary>
        /// Runs the action once on a new thread at the current local time plus executeTime, logging
        /// any exception. Disposing the returned handle before the due time cancels the run.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Wrapping method")]
        public static IDisposable ScheduleToNewThread(TimeSpan executeTime, Action action)
        {
            return NewThreadScheduler.Default.Schedule(DateTime.Now.Add(executeTime), () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(typeof(ThreadUtil), "Exception in thread pool thread", e);
                }
            });
        }

        public static IDisposable ScheduleToThreadPool(TimeSpan executeTime, Action action)
        {
            // Declared before the call so the closure can capture it and dispose its own schedule
            // after running.
            IDisposable schedule = null;
#pragma warning disable 618
            schedule = ThreadPoolScheduler.Instance.Schedule(DateTime.Now.Add(executeTime), () =>
#pragma warning restore 618
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(typeof(ThreadUtil), "Exception in thread pool thread", e);
                }

                // The closure reads schedule only after the action finishes. If the work runs
                // before Schedule has returned, the variable is still null and the dispose is
                // skipped, and any error from Dispose is ignored.
                try
                {
                    if (schedule != null)
                    {
                        schedule.Dispose();
                    }
                }
                catch
                {
                }
            });

            return schedule;
        }

        /// <summary>
        /// Meant to be passed as the AsyncCallback of a delegate's BeginInvoke, with that same
        /// delegate as the async state. It completes the call by calling the delegate's EndInvoke
        /// through reflection.
        /// </summary>
        public static void GenericEndInvoke(IAsyncResult result)
        {
            try
            {
                var state = result.AsyncState;
                if (state == null)
                {
                    Log.ErrorOnce(typeof(ThreadUtil), "GenericEndInvoke used but the source delegate was not passed as async state (state was null).");
                    return;
                }

                // Delegate types expose a public instance EndInvoke taking the IAsyncResult, so
                // the method is found by name on the runtime type of the state.
                var endInvokeMethodInfo = state.GetType().GetMethod("EndInvoke", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (endInvokeMethodInfo == null)
                {
                    Log.ErrorOnce(typeof (ThreadUtil), "GenericEndInvoke used but the source delegate was not passed as async state (state was {0} and didn't have an EndInvoke method).", state.GetType().FullName);
                    return;
                }

                // An exception thrown by the delegate surfaces here, wrapped by MethodInfo.Invoke
                // in a TargetInvocationException, and is logged by the catch below.
                endInvokeMethodInfo.Invoke(state, new object[] { result });
            }
            catch (Exception exc)
            {
                Log.ErrorOnce(typeof(ThreadUtil), "GenericEndInvoke used but the source delegate generated an error from EndInvoke", exc);
            }
        }

        /// <summary>
        /// Returns the value of ThreadPool.QueueUserWorkItem, which reports whether the item was
        /// queued, not whether the callback succeeded.
        /// </summary>
        public static bool SafeQueueUserWorkItem(Action callback)
        {
            return ThreadPool.QueueUserWorkItem(innerState =>
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Log.Error(typeof(ThreadUtil), "Exception in thread pool thread", e);
                }
            });
        }

        public static bool SafeQueueUserWorkItem(WaitCallback callback, object state)
        {
            // The pool's own state argument is ignored, and the captured state from the caller is
            // passed to callback instead.
            return ThreadPool.QueueUserWorkItem(innerState =>
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Log.Error(typeof(ThreadUtil), "Exception in thread pool thread", e);
                }
            });
        }

        /// <summary>
        /// Starts a foreground thread, which keeps the process alive until threadStart returns.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is the same as constructor")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Returning newly created non-started thread")]
        public static Thread Start(string threadName, ThreadStart threadStart)
        {
            return Start(threadName, threadStart, false, null);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is the same as constructor")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Argument validation is covered by the constructor")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Final disposition unknown at this point")]
        public static Thread Start(string threadName, ThreadStart threadStart, bool isBackground)
        {
            return Start(threadName, threadStart, isBackground, null);
        }

        public static Thread Start(string threadName, ThreadStart threadStart, Action<Exception> onException)
        {
            return Start(threadName, threadStart, false, onException);
        }

        /// <summary>
        /// Creates the thread, names it and starts it before returning, so the returned Thread is
        /// already running.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is the same as constructor")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Argument validation is covered by the constructor")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Final disposition unknown at this point")]
        public static Thread Start(string threadName, ThreadStart threadStart, bool isBackground, Action<Exception> onException)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    // The name is built on the new thread itself so it can include its managed id.
                    // For example, threadName "Worker" on a thread with id 12 becomes "Worker-12".
                    Thread.CurrentThread.Name = string.Format("{0}-{1}", threadName, Thread.CurrentThread.ManagedThreadId);
                    threadStart();
                }
                catch (Exception exception)
                {
                    // With no onException handler the exception is logged. A handler that throws
                    // is caught again and written to the console, so nothing escapes the thread.
                    try
                    {
                        if (onException == null)
                        {
                            Log.Error(typeof(ThreadUtil), exception, "Exception thrown in thread {0}.", threadName);
                        }
                        else
                        {
                            onException(exception);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            })
            {IsBackground = isBackground};
            thread.Start();
            return thread;
        }

        public static bool InteruptibleSleep(TimeSpan timeToSleep, Func<bool> wakeupReceived)
        {
            return InteruptibleSleep(timeToSleep, wakeupReceived, TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Sleeps until timeToSleep has passed, in slices of at most sleepIncrement, and calls
        /// wakeupReceived after every slice. It returns true as soon as that call returns true, and
        /// false once the end time is reached. For example, 250 ms with a 100 ms increment sleeps
        /// 100, 100 and then 50 ms, with a check after each slice.
        /// </summary>
        public static bool InteruptibleSleep(TimeSpan timeToSleep, Func<bool> wakeupReceived, TimeSpan sleepIncrement)
        {
            var nowTime = DateTime.Now;
            var end = nowTime.Add(timeToSleep);
            do
            {
                // The last slice is clipped to the time remaining. When that remaining time is
                // zero or negative the sleep is skipped, but because the loop is do-while,
                // wakeupReceived is still called at least once, even for a zero timeToSleep.
                var timeToSleepRemaining = end - DateTime.Now;
                var timeToSleepNow = timeToSleepRemaining > sleepIncrement ? sleepIncrement : timeToSleepRemaining;
                if (timeToSleepNow.Ticks > 0)
                {
                    Thread.Sleep(timeToSleepNow);
                }
                if (wakeupReceived())
                {
                    return true;
                }
            }
            while (end > DateTime.Now);

            return false;
        }

        public static bool WaitUntil(Func<bool> condition, TimeSpan timeToWait)
        {
            return WaitUntil(condition, timeToWait, TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Polls condition every sleepIncrement until timeToWait has passed, then checks it one
        /// final time. A zero timeToWait skips the loop and returns that single check.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeToWait, TimeSpan sleepIncrement)
        {
            var endWaitTime = DateTime.Now + timeToWait;

            while (DateTime.Now < endWaitTime)
            {
                if (condition())
                {
                    return true;
                }
                // The full increment is always slept, so the final check can come up to one
                // increment past the deadline. For example, 250 ms with a 100 ms increment checks
                // at about 0, 100, 200 and 300 ms.
                Thread.Sleep(sleepIncrement);
            }

            return condition();
        }
    }
}
