using System;

namespace IxroTia.Utilites
{
    public interface ITimer
    {
        event EventHandler TimerTick;
        void Start(TimeSpan period);
        void Stop();
    }
}
