/*
 * Hands out one lock object per string key, creating it on the first request and returning the
 * same object afterwards, so callers can lock on a name. Entries are never removed.
 */
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class FlyweightLock
    {
        private readonly Dictionary<string, object> _locks = new Dictionary<string, object>() ;

        public object Aquire(string key)
        {
            object locker;
            using (new LockTimer("FlyweightLock.Acquire#locks", _locks)) {
                if (!_locks.TryGetValue(key, out locker))
                    return _locks[key] = new object();
            }

            return locker;
        }
    }
}
