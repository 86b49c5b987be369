using System.Threading;

namespace IxroTia.Utilites
{
    /// <summary>
    /// A manual-reset event that knows whether it has been closed, so late callers can skip it.
    /// </summary>
    public class SmartManualResetEvent : EventWaitHandle
    {
        public SmartManualResetEvent(bool initialState) : base(initialState, EventResetMode.ManualReset) { }

        public bool IsClosed { get; private set; }

        protected override void Dispose(bool explicitDisposing)
        {
            IsClosed = true;
            base.Dispose(explicitDisposing);
        }
    }
}
