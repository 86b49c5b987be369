/*
 * Wraps thread-pool work, dedicated threads and polling waits so that exceptions raised in
 * background work are logged or handed to a callback instead of escaping. GenericEndInvoke
 * completes an asynchronous delegate call by reflection, provided the delegate itself was passed
 * as the async state. Every Start overload funnels into one that names the thread and routes
 * failures. The sleep and wait helpers poll a caller's predicate in short steps, 100 ms by
 * default, until it turns true or the time runs out.
 */
using System;
using System.Reflection;
using System.Threading;

namespace IxriLor.MeteorPlugin.Util 
{
    public static class ThreadUtil
    {
        /// <summary>
        /// Can be passed as isBackground to Start. A background thread does not keep the process
        /// running.
        /// </summary>
        public const bool BACKGROUND = true;

        /// <summary>
        /// Intended as the AsyncCallback for a delegate's BeginInvoke. It looks up the public
        /// EndInvoke method on the async state by reflection and calls it with the result, which
        /// completes the call and raises any exception the delegate threw. Every failure is logged
        /// through ErrorOnce and swallowed, so the caller never sees an exception.
        /// </summary>
        public static void GenericEndInvoke(IAsyncResult result)
        {
            try
            {
                // The async state should be the async delegate, so we can call EndInvoke on it
                var asyncState = result.AsyncState;

                // async state needs to not be null
                if (asyncState == null)
                {
                    Log.ErrorOnce(typeof(ThreadUtil), "GenericEndInvoke used but the source delegate was not passed as async state (state was null).");
                    return;
                }

                // Looking the method up by name lets one helper serve any delegate type, since
                // each delegate type has its own EndInvoke signature.
                var endInvokeMethod = asyncState.GetType().GetMethod("EndInvoke", BindingFlags.Instance | BindingFlags.Public);

                // make sure state has an "EndInvoke" method
                if (endInvokeMethod == null)
                {
                    Log.ErrorOnce(typeof(ThreadUtil), "GenericEndInvoke used but the source delegate was not passed as async state (state was {0} and didn't have an EndInvoke method).", asyncState.GetType().FullName);
                    return;
                }

                // Because the call goes through reflection, an exception from EndInvoke arrives
                // wrapped in a TargetInvocationException, and the catch below logs that wrapper.
                endInvokeMethod.Invoke(asyncState, new object[] { result });
            }
            catch (Exception e)
            {
                Log.ErrorOnce(typeof(ThreadUtil), "GenericEndInvoke used but the source delegate generated an error from EndInvoke", e);
            }
        }

        /// <summary>
        /// Queues the callback on the thread pool inside a try/catch, so an exception it throws is
        /// logged against the callback instead of ending the process. Returns whatever
        /// QueueUserWorkItem returns.
        /// </summary>
        public static bool SafeQueueUserWorkItem(Action callback)
        {
            return ThreadPool.QueueUserWorkItem(new WaitCallback(innerState =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        Log.Error(callback, "Exception in " + callback, e);
                    }
                }));
        }

        /// <summary>
        /// Works like the Action overload, but the captured state argument is handed to the
        /// callback. The pool's own innerState is unused.
        /// </summary>
        public static bool SafeQueueUserWorkItem(WaitCallback callback, object state)
        {
            return ThreadPool.QueueUserWorkItem(new WaitCallback(innerState =>
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Log.Error(callback, "Exception in " + callback, e);
                    }
                }));
        }
        /// <summary>
        /// Starts a foreground thread whose exceptions are logged.
        /// </summary>
        public static Thread Start(string threadName, ThreadStart threadStart)
        {
            return Start(threadName, threadStart, false, null);
        }

        public static Thread Start(string threadName, ThreadStart threadStart, bool isBackground)
        {
            return Start(threadName, threadStart, isBackground, null);
        }

        public static Thread Start(string threadName, ThreadStart threadStart, Action<Exception> onException)
        {
            return Start(threadName, threadStart, false, onException);
        }
        /// <summary>
        /// Creates and starts the thread immediately, then returns it so callers can Join or
        /// inspect it. The thread is named after the given name plus its managed id, for example
        /// Worker-12. An exception from threadStart goes to onException when one is given, and to
        /// the log otherwise. If that handler itself throws, the error is written to the console,
        /// so nothing escapes the thread.
        /// </summary>
        public static Thread Start(string threadName, ThreadStart threadStart, bool isBackground, Action<Exception> onException)
        {
            var thread = new Thread(() =>
            {
            try
            {
                Thread.CurrentThread.Name = string.Format("{0}-{1}", threadName, Thread.CurrentThread.ManagedThreadId);
                threadStart();
            }
            catch (Exception e)
            {
                try
                {
                    if (onException == null)
                    {
                        Log.Error(typeof(ThreadUtil), e, "Exception thrown in thread {0}.", threadName);
                    }
                    else
                    {
                        onException(e);
                    }
                }
                catch (Exception firstE)
                {
                    Console.WriteLine(firstE);
                }
            }
            }) { IsBackground = isBackground };
            thread.Start();
            return thread;
        }
		
        /// <summary>
        /// Sleeps up to timeToSleep and checks wakeupReceived every 100 ms. Returns true as soon as
        /// the predicate is true, or false if time ran out.
        /// </summary>
        public static bool InteruptibleSleep(TimeSpan timeToSleep, Func<bool> wakeupReceived)
        {
            return InteruptibleSleep(timeToSleep, wakeupReceived, TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Each pass sleeps the smaller of sleepIncrement and the time left, then checks the
        /// predicate. With 250 ms and a 100 ms step, it sleeps 100, 100 and 50 ms, checking after
        /// each. The predicate is checked at least once even for a zero or negative time, because
        /// the loop is do-while and the sleep is skipped when no time remains.
        /// </summary>
        public static bool InteruptibleSleep(TimeSpan timeToSleep, Func<bool> wakeupReceived, TimeSpan sleepIncrement)
        {
            DateTime end = DateTime.Now.Add(timeToSleep);

            do
            {
                var sleepTime = end - DateTime.Now;
                var timeToSleepNow = sleepTime > sleepIncrement ? sleepIncrement : sleepTime;
                if (timeToSleepNow.Ticks > 0) { Thread.Sleep(timeToSleepNow); }
                if (wakeupReceived()) return true;
            }
            while (end > DateTime.Now);

            return false;
        }

        public static bool WaitUntil(Func<bool> condition, TimeSpan timeToWait)
        {
            return WaitUntil(condition, timeToWait, TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Unlike InteruptibleSleep, this checks the condition before sleeping and always sleeps
        /// the full increment, so it can run past the deadline by up to one increment. The final
        /// check after the loop still returns true for a condition that became true during the last
        /// sleep. A zero timeToWait checks only once.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeToWait, TimeSpan sleepIncrement)
        {
            var end = DateTime.Now + timeToWait;
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(sleepIncrement);
            }
            return condition();
        }
    }
}
