/*
 * Provides a process-wide shutdown hook. Disposing an instance raises the static
 * ApplicationShutdown event and then disposes everything passed to RegisterForDisposal. Its
 * IRunAtStartup members only place it in the startup list, with priority 5000 and asynchronous;
 * Execute itself does nothing.
 */
using System;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    public class ApplicationShutdownNotifier : DisposableBase, IRunAtStartup
    {
        public static event EventHandler ApplicationShutdown;
        public void Execute()
        {
            //do nothing
        }

        /// <summary>
        /// Static, so the list is shared by every instance; disposing any instance disposes all
        /// registered objects.
        /// </summary>
        private static readonly Disposables _thingsToDispose = new Disposables();
        public static void RegisterForDisposal(IDisposable disposable)
        {
            _thingsToDispose.Add(disposable);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Info(this, "ApplicationShutdownNotifier shutting down and disposing registered disposables.");
                // Handlers run before the registered objects are disposed.
                EventUtil.SafeTrigger(ApplicationShutdown, null);
                _thingsToDispose.Dispose();
            }
        }

        public int Priority
        {
            get { return 5000; }
        }

        public bool Asynchronous
        {
            get { return true; }
        }
    }
}
