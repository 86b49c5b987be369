/*
 * Runs an action repeatedly on a long-running background task, with an optional start delay,
 * interval, iteration cap, time budget and cancellation. Start wraps the action in a cancellation
 * check and hands the loop to MainPeriodicTaskAction. Each run is a child task attached to the
 * loop task, so the returned task completes only after the runs finish. In synchronous mode each
 * run is awaited before the interval wait begins.
 */
using System.Diagnostics;
using System.Threading;
using System;
using System.Threading.Tasks;

namespace IxroTia.Utilites
{
    public static class PeriodicTaskFactory
    {
        #region Api Methods
        public static Task Start(
                Action action,
                int intervalInMilliseconds = Timeout.Infinite,
                int delayInMilliseconds = 0,
                int duration = Timeout.Infinite,
                int maxIterations = Timeout.Infinite,
                bool synchronous = false,
                CancellationToken cancelToken = new CancellationToken(),
                TaskCreationOptions periodicTaskCreationOptions = TaskCreationOptions.None)
        {
            Stopwatch stopWatch = new Stopwatch();

            // Action that gives us abort capabilities
            var wrapperAction = new Action(() =>
            {

                CheckIfCancelled(cancelToken);
                action();// the actual action

            });


            var mainAction = new Action(() => MainPeriodicTaskAction(intervalInMilliseconds, delayInMilliseconds, duration, maxIterations, cancelToken, stopWatch, synchronous, wrapperAction, periodicTaskCreationOptions));
            return Task.Factory.StartNew(mainAction, cancelToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }
        private static void MainPeriodicTaskAction(int intervalInMilliseconds, int delayInMilliseconds, int duration, int maxIterations, CancellationToken cancelToken, Stopwatch stopWatch, bool synchronous, Action wrapperAction, TaskCreationOptions periodicTaskCreationOptions)
        {

            TaskCreationOptions attachToParentCreationOptions = TaskCreationOptions.AttachedToParent | periodicTaskCreationOptions;

            CheckIfCancelled(cancelToken);

            if (delayInMilliseconds > 0)
            {
                // The start delay is a plain sleep and does not react to cancellation.
                Thread.Sleep(delayInMilliseconds);
            }

            // Zero means nothing runs, while negative values such as Timeout.Infinite mean there
            // is no cap.
            if (maxIterations == 0) return;

            int iteration = 0;

            using (var periodicResetEvent = new ManualResetEventSlim(false))
            {
                // The stopwatch runs only during synchronous runs and interval waits, so duration
                // limits that time alone; a duration of 0 or less sets no time limit.
                do
                {
                    CheckIfCancelled(cancelToken);

                    // Attaching to the parent keeps the outer loop task incomplete until this run
                    // ends.
                    var task = Task.Factory.StartNew(wrapperAction, cancelToken, attachToParentCreationOptions, TaskScheduler.Current);

                    if (synchronous)
                    {
                        stopWatch.Start();
                        // Any exception from the wait, whether from cancellation or a failing
                        // action, is swallowed here; cancellation is caught again by the interval
                        // wait or the next check.
                        try
                        {
                            task.Wait(cancelToken);
                        }
                        catch
                        { } //We catch here because want to reset our stopwatch on cancel
                        stopWatch.Stop();
                    }

                    //if we have no interval specified then  execute single task
                    if (intervalInMilliseconds == Timeout.Infinite)
                        break;
                    //increment iteration
                    iteration++;

                    // With interval 1000 and maxIterations 3, the action starts three times with
                    // two waits between runs, because this check follows the increment and comes
                    // before the wait.
                    if (maxIterations > 0)
                    {
                        //if maxIterations is reached, then exit
                        if (iteration >= maxIterations) break;
                    }

                    //gracefully handle user cancel
                    try
                    {
                        stopWatch.Start();
                        // The event is never set, so this acts as a sleep that cancellation can
                        // cut short by throwing OperationCanceledException.
                        periodicResetEvent.Wait(intervalInMilliseconds, cancelToken);
                        stopWatch.Stop();
                    }
                    finally
                    {
                        periodicResetEvent.Reset();
                    }

                    CheckIfCancelled(cancelToken);

                } while (duration <= 0 || stopWatch.ElapsedMilliseconds < duration);
            }
        }

        private static void CheckIfCancelled(CancellationToken cancellationToken)
        {
            // Throws OperationCanceledException once the token is cancelled, which ends the task
            // running this code.
            cancellationToken.ThrowIfCancellationRequested();
        }
        #endregion
    }
}
