/*
 * Reports whether another thread holds an object's monitor by trying a zero-wait TryEnter and
 * releasing the lock at once if it was acquired.
 */
using System.Threading;

namespace IxroTia.Utilites
{
    public static class MonitorUtil
    {
        public static bool IsEntered(object obj)
        {
            if (!Monitor.TryEnter(obj))
            {
                return true;
            }
            Monitor.Exit(obj);
            return false;
        }
    }
}
