/*
 * Groups disposables so that one Dispose call disposes them all in list order. The non-generic
 * class fixes the item type to IDisposable, and the Wrap helpers build either form from their
 * arguments. The generic class keeps the list, allows adding and removing before disposal, and
 * keeps disposing the remaining items after one of them throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class Disposables : Disposables<IDisposable>
    {
        public Disposables(params IDisposable[] disposables)
            : base(disposables)
        {
        }

        public static Disposables Wrap(params IDisposable[] disposables)
        {
            return new Disposables(disposables);
        }

        public static Disposables<T> Wrap<T>(params T[] disposables) where T : IDisposable
        {
            return new Disposables<T>(disposables);
        }
    }

    public class Disposables<T> : DisposableBase, IEnumerable<T> where T : IDisposable
    {
        private readonly List<T> _disposables;

        public Disposables(params T[] disposables)
        {
            _disposables = new List<T>(disposables);
        }

        public Disposables(List<T> disposables)
        {
            // The given list is stored as is, so items the caller later adds to it are also
            // disposed here.
            _disposables = disposables;
        }

        public T[] Items
        {
            // Returns a copy, so changing the array does not change the group.
            get { return _disposables.ToArray(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _disposables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _disposables.GetEnumerator();
        }

        public void Add(T disposable)
        {
            _disposables.Add(disposable);
        }

        public bool Remove(T disposable)
        {
            return _disposables.Remove(disposable);
        }

        protected override void Dispose(bool disposing)
        {
            Exception exception = null;
            if (_disposables != null)
            {
                foreach (T disposable in _disposables)
                {
                    // Casting to IDisposable lets a null item be skipped with one check.
                    var defaultedDisposable = (IDisposable)disposable;
                    try
                    {
                        if (defaultedDisposable != null)
                            defaultedDisposable.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Only the first exception is kept and thrown after every item has been
                        // tried; later exceptions are dropped.
                        if (exception == null)
                            exception = ex;
                    }
                }
            }
            if (exception != null)
                throw exception;
        }
    }
}
