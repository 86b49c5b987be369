/*
 * Wraps System.Threading.Timer for one-shot and repeating callbacks that run on pool threads.
 * OneTime hands a shared callback a container holding the action and, once created, the timer
 * itself, so the callback can run the action and then dispose that timer. StartTimer wraps the
 * action so its exceptions are logged and the timer keeps firing.
 */
using System;
using System.Threading;

namespace IxroTia.Utilites
{
    public static class TimerUtil
    {
        #region Nested types

        /// <summary>
        /// Carries the timer to its own callback, because the timer object does not exist yet when
        /// the state argument is passed to its constructor.
        /// </summary>
        private class TimerContainer
        {
            #region Properties

            public Timer Timer { get; set; }
            public Action Callback { get; set; }

            #endregion
        }

        #endregion

        #region Methods

        public static Timer OneTime(TimeSpan due, Action callback)
        {
            TimerContainer container = new TimerContainer() {Callback = callback};
            // The timer starts only once the container holds it, so even a zero due time finds
            // Timer set and disposes it. A period of -1 ms disables repeating, so the callback
            // fires only once.
            Timer timer = new Timer(OneTimeCallback, container, Timeout.Infinite, Timeout.Infinite);
            container.Timer = timer;
            timer.Change(due, TimeSpan.FromMilliseconds(-1));
            return timer;
        }

        private static void OneTimeCallback(object state)
        {
            TimerContainer container = null;
            try
            {
                container = (TimerContainer)state;
                container.Callback();
            }
            catch (Exception e)
            {
                Log.Error(typeof(TimerUtil), "An error occurred invoking a one-time callback.", e);
            }
            finally
            {
                // Runs even when the callback throws, so a failed one-shot timer is still
                // disposed; the null checks cover a failed cast, which leaves container null.
                container?.Timer?.Dispose();
            }
        }

        public static Timer StartTimer(string timerName, TimeSpan period, Action callback)
        {
            // A zero due time makes the first call fire right away and then once per period.
            return StartTimer(timerName, period, TimeSpan.Zero, callback);
        }

        public static Timer StartTimer(string timerName, TimeSpan period, TimeSpan dueTime, Action callback)
        {
            var timer = new Timer(
                o =>
                    {
                        try
                        {
                            callback();
                        }
                        catch (Exception e)
                        {
                            // The exception is caught here, so it never escapes onto the pool
                            // thread, and the timer's name is put into the logged message.
                            Log.ErrorOnce(typeof(TimerUtil), string.Format("Exception in timer {0}", timerName), e);
                        }
                    },
                null,
                dueTime,
                period);

            return timer;
        }

        #endregion
    }
}
