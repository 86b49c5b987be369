using System;
using System.Threading;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Static retry helpers. Every overload lets the exception from the final attempt escape,
    /// except the async ones, which log it instead.
    /// </summary>
    public static class RetryUtil
    {
        /// <summary>
        /// Retries an action a specified number of times, with a fixed wait to be performed between attempts
        /// </summary>
        /// <param name="times">The number of times to retry</param>
        /// <param name="tryWait">Fixed wait time between retries</param>
        /// <param name="description">Desctription of the action being tried to include in error logs</param>
        /// <param name="action">The delegate to call</param>
        public static void RetryFixedWait(int times, TimeSpan tryWait, string description, Action action)
        {
            var warned = false;

            // With times of zero or less the action never runs and nothing is thrown.
            for (var i = 0; i < times; i++)
            {
                try
                {
                    action();
                    // The success line is logged only when an earlier attempt failed, so
                    // first-time success stays quiet.
                    if (warned) LogSuccess(i, description);
                    break;
                }
                catch (Exception ex)
                {
                    // The last attempt rethrows the original exception and skips the wait that
                    // would come after it.
                    if (i == times - 1) throw;
                    LogWarning(i, times, description, tryWait, ex);
                    // The wait is the same after every failure. With 3 tries and 2s, a failing
                    // action waits 2s, then 2s, then throws.
                    Thread.Sleep((int)tryWait.TotalMilliseconds);
                    warned = true;
                }
            }
        }

        /// <summary>
        /// Retries an action a specified number of times, with increasingly larger waits to be performed between attempts
        /// </summary>
        /// <param name="times">The number of times to retry</param>
        /// <param name="tryWait">Wait time between retries</param>
        /// <param name="description">Desctription of the action being tried to include in error logs</param>
        /// <param name="action">The delegate to call</param>
        public static void Retry(int times, TimeSpan tryWait, string description, Action action)
        {
            RetryImpl(times, tryWait, description, action, null, isAsync: false, warned: false);
        }
        
        /// <summary>
        /// Retries an action a specified number of times, with increasingly larger waits to be performed between attempts. 
        ///  exceptionAction  is ensured to run only once.
        /// </summary>
        /// <param name="times">The number of times to retry</param>
        /// <param name="tryWait">Wait time between retries</param>
        /// <param name="description">Desctription of the action being tried to include in error logs</param>
        /// <param name="action">The delegate to call</param>
        /// <param name="exceptionAction">Action to call after an initial failure (one-time only)</param>
        public static void Retry(int times, TimeSpan tryWait, string description, Action action, Action exceptionAction)
        {
            RetryImpl(times, tryWait, description, action, exceptionAction, isAsync: false, warned: false);
        }

        /// <summary>
        /// Async version of <see cref="Retry(int,System.TimeSpan,string,System.Action,System.Action)"/>.  Schedules the first retry and returns immediately.
        /// </summary>        
        public static void RetryAsync(int times, TimeSpan tryWait, string description, Action action)
        {
            ThreadUtil.SafeQueueUserWorkItem(() => RetryImpl(times, tryWait, description, action, null, isAsync: true, warned: false));
        }

        /// <summary>
        /// Async version of <see cref="Retry(int,System.TimeSpan,string,System.Action,System.Action)"/>.  Schedules the first retry and returns immediately.
        ///  exceptionAction  is ensured to run only once.
        /// </summary>        
        public static void RetryAsync(int times, TimeSpan tryWait, string description, Action action, Action exceptionAction)
        {
            ThreadUtil.SafeQueueUserWorkItem(() => RetryImpl(times, tryWait, description, action, exceptionAction, isAsync: true, warned: false));
        }

        /// <summary>
        /// This is the shared body for the sync and async Retry overloads. In async mode each
        /// failure schedules a new call with one fewer attempt instead of looping.
        /// </summary>
        private static void RetryImpl(int times, TimeSpan tryWait, string description, Action action, Action exceptionAction, bool isAsync, bool warned)
        {
            for (var i = 0; i < times; i++)
            {
                try
                {
                    action();
                    if (warned) LogSuccess(i, description);
                    break;
                }
                catch (Exception ex)
                {
                    if (i == times - 1)
                    {
                        // Async callers have nowhere to catch an exception, so in async mode the
                        // final failure is logged rather than rethrown.
                        if (!isAsync) throw;
                        Log.Error(typeof(RetryUtil), ex, "All retries exhausted for {0}. Failed.", description);
                        break;
                    }

                    // This runs once, after the first failed attempt that is not the last, so a
                    // failing exceptionAction cannot stop the retries.
                    try
                    {
                        if (exceptionAction != null) exceptionAction();
                    }
                    catch (Exception ex2)
                    {
                        //log it, but we don't want this to impact anything else
                        Log.Error(typeof(RetryUtil), "Exception handler threw an exception", ex2);
                    }
                    exceptionAction = null;

                    // In async mode i is always 0 because each call starts a fresh loop. The
                    // sentinel makes the warning report remaining tries instead of a count.
                    LogWarning(isAsync ? NullValue.Integer : i, times, description, tryWait, ex);
                    if (isAsync)
                    {
                        // The remaining attempts run on a pool thread after tryWait with times-1.
                        // With times 3 the calls get 3, then 2, then 1. The wait stays fixed and
                        // is not scaled as in sync mode.
                        ThreadUtil.ScheduleToThreadPool(tryWait, () => RetryImpl(times-1, tryWait, description, action, exceptionAction, isAsync, warned: false));
                        break;
                    }
                    // The wait grows linearly. With 1s the waits are 1s, 2s, 3s and so on, so 4
                    // tries sleep 6s in all before the final throw.
                    Thread.Sleep((int)(tryWait.TotalMilliseconds * (i + 1)));
                    warned = true;
                }
            }
        }

        /// <summary>
        /// Retries a function a specified number of times, with increasingly larger waits to be performed between attempts
        /// </summary>
        /// <typeparam name="TResult">The return type of the function</typeparam>
        /// <param name="times">The number of times to retry</param>
        /// <param name="tryWait">Wait time between retries</param>
        /// <param name="description">Desctription of the action being tried to include in error logs</param>
        /// <param name="function">The delegate to call</param>
        /// <returns>The result of calling the delegate</returns>
        public static TResult Retry<TResult>(int times, TimeSpan tryWait, string description, Func<TResult> function)
        {
            var warned = false;                

            for (var i = 0; i < times; i++)
            {
                try
                {
                    var result = function();
                    if (warned) LogSuccess(i, description);
                    return result;
                }
                catch(Exception ex)
                {
                    if (i == times - 1) throw;
                    LogWarning(i, times, description, tryWait, ex);
                    Thread.Sleep((int)(tryWait.TotalMilliseconds * (i + 1)));
                    warned = true;
                }                
            }
            // This is reached only when times is zero or less, because every attempt either
            // returns or throws on the last pass.
            throw new InvalidOperationException(string.Format("An intenral error occurred retrying {0}.  We didn't throw an error on last run but didn't successfully run either.", description));
        }

        private static void LogWarning(int count, int times, string description, TimeSpan tryWait, Exception ex)
        {
            // NullValue.Integer marks the async path, where the loop index is not a real attempt
            // count.
            var attemptMessage = count == NullValue.Integer ? string.Format("Will try {0} more times.", times - 1) : string.Format("Already tried {0} out of {1}.", count + 1, times);
            Log.Warn(typeof(RetryUtil), string.Format("Executing {0} failed. {1} Retrying after {2} ms wait.", description, attemptMessage, tryWait.TotalMilliseconds), ex);
        }

        private static void LogSuccess(int count, string description)
        {
            // count is the zero-based index of the successful attempt, so it equals the number of
            // earlier failures.
            Log.Debug(typeof(RetryUtil), "Successfully executed {0} after {1} attempts.", description, count);
        }

        /// <summary>
        /// Retry till a condition succeeds  or until maximum time of retry is exceeded, returns true if condition succeeds and false otherwise
        /// This method will re-verify the condition only after every <paramref name="timeBetweenTries"/>
        /// Useful to wait for a condition to be true
        /// </summary>
        /// <param name="condition">Condition to wait for</param>
        /// <param name="timeBetweenTries">time between retries</param>
        /// <param name="maxTimeToTry">max time to wait</param>
        /// <returns>true if condition was satisfied, within maxTimeToTry, false otherwise</returns>
        public static bool RetryTill(Func<bool> condition, TimeSpan timeBetweenTries, TimeSpan maxTimeToTry)
        {
            var totalTimeWaited = TimeSpan.Zero;
            // The condition is checked once before any sleep, so one that is already true returns
            // at once.
            if (condition()) return true;
            while (totalTimeWaited < maxTimeToTry)
            {
                Thread.Sleep(timeBetweenTries);
                if (condition()) return true;
                // Only sleep time is counted, not the time spent evaluating the condition, so the
                // real wait can exceed maxTimeToTry. With 1s steps and a 3s maximum the condition
                // is checked 4 times.
                totalTimeWaited += timeBetweenTries;
            }

            return false;
        }
    }
}
