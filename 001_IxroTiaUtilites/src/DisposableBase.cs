using System;
using System.Diagnostics;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Encapsulates the typical implementation of the IDisposable pattern.
    /// The includes avoiding exceptions being propagated from the finalizer, logging the
    /// error, and raising the appropriate events.
    /// </summary>
    [Serializable]
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// Occurs when the object has been disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>True if the object has been disposed; otherwise false.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }

            private set { _isDisposed = value; }
        }

        /// <summary>
        /// Subclasses should implement this method
        /// to dispose resources safely.
        /// </summary>
        /// <param name="disposing">
        /// If true, the object was manually disposed (including
        /// dispose performed by code outside the class).  If false,
        /// the Dispose method was called from the finalizer.
        /// </param>
        protected abstract void Dispose(bool disposing);

        #region Attributes

        /// <summary>
        /// Filled only when allocation tracking was on at construction.
        /// </summary>
        private readonly string _allocStack;

        [NonSerialized]
        private volatile bool _isDisposed;

        /// <summary>
        /// Off until the first object is finalized without being disposed; from then on, every
        /// later construction captures a stack trace.
        /// </summary>
        private static volatile bool _trackAllocStacks;

        #endregion

        protected DisposableBase()
        {
            if (_trackAllocStacks)
            {
                // A stack trace with file information is expensive, which is why it is captured
                // only while tracking is on.
                _allocStack = new StackTrace(true).ToString();
            }
        }

        #region Methods

        /// <summary>
        /// Throws an ObjectDisposedException if the
        /// object has already been disposed.
        /// </summary>
        public void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Disposes resources (see IDisposable).
        /// </summary>
        public void Dispose()
        {
            DisposeImpl(true);
            // Skips the finalizer after an explicit dispose, because its cleanup has already run.
            GC.SuppressFinalize(this);
        }

        ~DisposableBase()
        {
            DisposeImpl(false);
        }

        void DisposeImpl(bool disposing)
        {
            // Read and set are not atomic, so two threads disposing at once can both run
            // Dispose(bool).
            bool disposed = IsDisposed;
            IsDisposed = true;

            try
            {
                if (!disposing)
                {
                    // Reaching this path means the object was finalized without Dispose being
                    // called; _allocStack is empty unless tracking was already on.
                    Log.Debug(this, "Disposable object not disposed.\r\n\r\n" + _allocStack);
                    _trackAllocStacks = true;
                }

                // Using documented approach for differentiating between finalization and manual dispose
                // See http://stackoverflow.com/questions/151051
                if (!disposed)
                {
                    // Runs at most once on any single thread, and the Disposed event fires only on
                    // explicit dispose.
                    Dispose(disposing);

                    if (disposing)
                    {
                        EventUtil.SafeTrigger(Disposed, this);
                    }
                }
            }
            catch (Exception e)
            {
                // Logging can itself fail during finalization; this nested catch keeps the
                // finalizer from throwing, which would end the process.
                try
                {
                    Log.Fatal(this, "Error thrown during dispose.", e);
                }
                catch (Exception e2)
                {
                    Console.WriteLine("***** Secondary error during dispose.");
                    Console.WriteLine("   ** First error: ");
                    Console.WriteLine(e);
                    Console.WriteLine("   ** Second error:");
                    Console.WriteLine(e2);
                }
            }
        }

        #endregion
    }
}
