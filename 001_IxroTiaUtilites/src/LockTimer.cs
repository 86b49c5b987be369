using System;
using System.Diagnostics;
using System.Threading;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Takes the lock on construction and releases it on Dispose, as a lock statement does; a
    /// wait longer than a second for the lock is logged with the lock's name.
    /// </summary>
    public sealed class LockTimer : IDisposable
    {
        private static readonly TimeSpan SlowWait = TimeSpan.FromSeconds(1);
        private readonly object _lockObject;
        private bool _released;

        public LockTimer(string name, object lockObject)
        {
            _lockObject = lockObject ?? throw new ArgumentNullException(nameof(lockObject));
            var watch = Stopwatch.StartNew();
            Monitor.Enter(_lockObject);
            if (watch.Elapsed > SlowWait)
                Log.Warn(typeof(LockTimer), "Waited {0} for lock {1}", watch.Elapsed, name);
        }

        public void Dispose()
        {
            if (_released) return;
            _released = true;
            Monitor.Exit(_lockObject);
        }
    }
}
