namespace IxroTia.Utilites
{
    /// <summary>
    /// Tracks a per-thread value and restores the original value when diposed.
    /// This allows you to temporarily override a session context settings within 
    /// a block of code.
    /// </summary>
    public class SessionContextTracker<T> : DisposableBase
    {
        private readonly string _key;
        private readonly T _previousValue;

        public SessionContextTracker(string key, T val)
        {
            _key = key;
            // The previous value is captured before overriding, so disposing restores it. Nested
            // trackers must be disposed in reverse order.
            _previousValue = ContextStorage<T>.GetSession(key);
            ContextStorage<T>.SetSession(key, val);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ContextStorage<T>.SetSession(_key, _previousValue);
            }
        }
    }
}
