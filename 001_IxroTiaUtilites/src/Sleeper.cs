/*
 * Provides an interruptible sleep. Sleep blocks on a manual-reset event for up to the given time;
 * Wakeup sets the event to end it early. Disposing wakes any sleeper before closing the handle.
 */
using System;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    public class Sleeper : DisposableBase, ISleeper
    {
        private readonly SmartManualResetEvent _waitHandle = new SmartManualResetEvent(false);

        public void Sleep(TimeSpan sleepTimeSpan)
        {
            if (IsDisposed)
            {
                Log.Debug(this, "Sleep called on disposed object. NOT SLEEPING");
                return;
            }
            // Resetting first means a Wakeup that came before this Sleep does not end it at once.
            _waitHandle.Reset();
            _waitHandle.WaitOne(sleepTimeSpan);
        }

        public void Wakeup()
        {
            if (!_waitHandle.IsClosed)
            {
                _waitHandle.Set();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting the event releases any thread blocked in Sleep before the handle is
                // disposed.
                Wakeup();
                _waitHandle.Dispose();
            }
        }
    }
}
