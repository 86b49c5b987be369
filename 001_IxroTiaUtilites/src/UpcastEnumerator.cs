using System.Collections;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Exposes an enumerator, which supports a simple iteration over a collection of a child type.
    /// The UpcastEnumerator will upcast child instances to their parent type.
    /// </summary>
    /// <typeparam name="TChild">The type of child objects to enumerate.</typeparam>
    /// <typeparam name="TParent">The type the child objects are exposed as.</typeparam>
    public class UpcastEnumerator<TChild, TParent> : DisposableBase, IEnumerator<TParent>
        where TChild : TParent
    {
        #region Attributes

        /// <summary>
        /// Owned by this wrapper and disposed along with it.
        /// </summary>
        private readonly IEnumerator<TChild> _childEnumerator;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UpcastEnumerator&lt;TChild,TParent&gt;"/> class.
        /// </summary>
        /// <param name="childEnumerator">The child enumerator.</param>
        public UpcastEnumerator(IEnumerator<TChild> childEnumerator)
        {
            // A null enumerator is not rejected here; it fails later on first use.
            _childEnumerator = childEnumerator;
        }

        #region IEnumerator Members

        #region Properties

        /// <summary>
        /// Gets the element in the collection at the current position of the enumerator.
        /// </summary>
        /// <value>The element in the collection at the current position of the enumerator.</value>
        public TParent Current
        {
            // Upcasts implicitly through the TChild : TParent constraint, so no runtime cast can
            // fail.
            get { return _childEnumerator.Current; }
        }

        #endregion

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed only on explicit dispose; the finalizer path leaves the child
                // enumerator to its own finalization.
                _childEnumerator.Dispose();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        public bool MoveNext()
        {
            // Each call goes straight to the child enumerator, so the child's behaviour after the
            // end, or after the collection changes, applies unchanged.
            return _childEnumerator.MoveNext();
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            // Many generated enumerators throw NotSupportedException from Reset, and that
            // exception passes through unchanged.
            _childEnumerator.Reset();
        }

        #endregion

        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <returns>The current element in the collection.</returns>
        object IEnumerator.Current
        {
            // Boxes a value-type TChild for the non-generic interface.
            get { return _childEnumerator.Current; }
        }
    }
}
