/*
 * Presents a sequence of a base type as a sequence of a derived type by casting each element when
 * Current is read. The object is its own enumerator, so every GetEnumerator call returns the same
 * position. The sequence can therefore be walked only once, unless the wrapped enumerator supports
 * Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class DowncastEnumerator<TChild, TParent> : DisposableBase, IEnumerator<TChild>, IEnumerable<TChild> where TChild : TParent
    {
        private readonly IEnumerator<TParent> _childEnumerator;

        public DowncastEnumerator(IEnumerator<TParent> childEnumerator)
        {
            _childEnumerator = childEnumerator;
        }

        public DowncastEnumerator(IEnumerable<TParent> childEnumerable)
        {
            _childEnumerator = childEnumerable.GetEnumerator();
        }

        public IEnumerator<TChild> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public TChild Current
        {
            get
            {
                try
                {
                    // Casting through object allows the generic conversion; a failure is replaced
                    // by an InvalidCastException whose message names both types.
                    return (TChild)(object)_childEnumerator.Current;
                }
                catch (InvalidCastException)
                {
                    throw new InvalidCastException(string.Format("Unable to downcast {0} to {1} during enumeration.", typeof(TParent).FullName, typeof(TChild).FullName));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The wrapped enumerator is disposed only on an explicit dispose, not from a finalizer
            // path.
            if (disposing)
                _childEnumerator.Dispose();
        }

        public bool MoveNext()
        {
            return _childEnumerator.MoveNext();
        }

        public void Reset()
        {
            _childEnumerator.Reset();
        }

        object IEnumerator.Current
        {
            // The non-generic Current returns the element without casting it.
            get { return _childEnumerator.Current; }
        }
    }
}
