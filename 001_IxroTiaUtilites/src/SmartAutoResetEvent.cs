using System.Threading;

namespace IxroTia.Utilites
{
    /// <summary>
    /// An auto-reset event that knows whether it has been closed, so late callers can skip it.
    /// </summary>
    public class SmartAutoResetEvent : EventWaitHandle
    {
        public SmartAutoResetEvent(bool initialState) : base(initialState, EventResetMode.AutoReset) { }

        public bool IsClosed { get; private set; }

        protected override void Dispose(bool explicitDisposing)
        {
            IsClosed = true;
            base.Dispose(explicitDisposing);
        }
    }
}
