using System;
using System.Threading;

namespace IxroTia.Utilites
{
    public class EventTimer : ITimer
    {
        private Timer _timer;
        public event EventHandler TimerTick;

        public void Start(TimeSpan period)
        {
            // The first tick fires after one period. Calling Start again disposes the old timer
            // and replaces it.
            _timer?.Dispose();
            _timer = new Timer(CallBack, null, period, period);
        }

        private void CallBack(object state)
        {
            // This runs on a thread-pool thread, and ticks can overlap if a handler runs longer
            // than the period.
            TimerTick?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            _timer?.Dispose();
        }
    }
}
