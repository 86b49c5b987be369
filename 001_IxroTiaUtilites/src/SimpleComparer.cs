using System;
using System.Collections.Generic;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Simple implementation of comparer which uses a delegate as comparison parameter
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SimpleComparer<T> : Comparer<T>
    {
        /// <summary>
        /// The comparison delegate is not checked for null, so Compare fails if none was given.
        /// </summary>
        private readonly Comparison<T> _comparision;

        public SimpleComparer(Comparison<T> comparision)
        {
            _comparision = comparision;
        }

        public override int Compare(T x, T y)
        {
            return _comparision(x, y);
        }
    }
}
