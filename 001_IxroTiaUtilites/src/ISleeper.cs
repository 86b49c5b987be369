using System;

namespace IxroTia.Utilites
{
    public interface ISleeper
    {
        void Sleep(TimeSpan sleepTimeSpan);
        void Wakeup();
    }
}
