/*
 * Raises events without letting a subscriber's exception reach the caller, either on the calling
 * thread or on a work item queued through ThreadUtil. The synchronous methods do nothing for a
 * null handler. While ExecutionEnvironment reports that unit tests are running, they call the
 * handler directly so its exceptions reach the test. Otherwise they log and swallow any exception
 * along with the sender's type. The asynchronous methods queue a call to the matching synchronous
 * method.
 */
using System;

namespace IxroTia.Utilites
{
    public static class EventUtil
    {
        [System.Diagnostics.DebuggerStepThrough()]
        public static void SafeTrigger(EventHandler ev, object sender)
        {
            if (ev == null)
                return;
            if (ExecutionEnvironment.UnitTestsRunning)
            {
                ev(sender, EventArgs.Empty);
                return;
            }
            try
            {
                // In a multicast handler, a subscriber that throws stops the subscribers after it
                // from being called for this raise.
                ev(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // A null sender is logged as <NULL>, so logging cannot fail on it.
                Log.Error(typeof(EventUtil), string.Format("An unexpected error occurred triggering event on {0}",sender == null ? "<NULL>" : sender.GetType().FullName), ex);
            }
        }

        [System.Diagnostics.DebuggerStepThrough()]
        public static void SafeTrigger<TEventArgs>(EventHandler<TEventArgs> ev, object sender, TEventArgs args)
            where TEventArgs : EventArgs
        {
            if (ev == null)
                return;
            if (ExecutionEnvironment.UnitTestsRunning)
            {
                ev(sender, args);
                return;
            }
            try
            {
                ev(sender, args);
            }
            catch (Exception ex)
            {
                Log.Error(typeof(EventUtil), string.Format("An unexpected error occurred triggering event on {0} with args of type {1}",
                                                                sender == null ? "<NULL>" : sender.GetType().FullName,
                                                                typeof(TEventArgs).FullName), ex);
            }
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static void SafeTriggerAsync(EventHandler ev, object sender)
        {
            if (ev == null)
                return;
            // The handler is captured when queued; delegates are immutable, so later subscription
            // changes do not affect this raise.
            ThreadUtil.SafeQueueUserWorkItem(() => SafeTrigger(ev, sender));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void SafeTriggerAsync<TEventArgs>(EventHandler<TEventArgs> ev, object sender, TEventArgs args)
            where TEventArgs : EventArgs
        {
            if (ev == null)
                return;
            ThreadUtil.SafeQueueUserWorkItem(() => SafeTrigger(ev, sender, args));
        }
    }
}
