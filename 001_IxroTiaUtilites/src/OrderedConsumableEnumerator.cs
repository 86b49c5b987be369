/*
 * Hands out list items in index order, wrapping around and skipping those already consumed, so
 * items put back with ReProcess come round again on a later pass. Reading Current marks the item
 * consumed and counts it, and MoveNext returns false once that count equals the list length. Every
 * member that touches the shared state takes the same lock through LockTimer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
    //http://stackoverflow.com/questions/18552228/how-to-iterate-through-all-collection-items-then-back-through-all-collection-ite - Enumerate through collection more than once, then in reverse order
    public class OrderedConsumableEnumerator<T> : IEnumerator<T>
    {
        #region Constructor/s

        /// <summary>
        /// Processed starts with one false flag per item, and Length is fixed here, so the list is
        /// expected to keep its size afterwards.
        /// </summary>
        public OrderedConsumableEnumerator(IList<T> list)
        {
            List = list;
            Index = 0;
            ConsumedCount = 0;
            Length = List.Count;
            Processed = List.Select(f => false).ToList();
        }
        #endregion
        #region Non-Public Members

        private IList<T> List { get; set; }
        private int Index { get; set; }
        private List<bool> Processed { get; set; }
        private int Length { get; set; }
        private int ConsumedCount { get; set; }

        #endregion
        #region Fields

        private readonly object _locker = new Object();

        #endregion
        #region IEnumerator<T> Implementation

        public void Dispose()
        {
            
        }

        public bool MoveNext()
        {
            using (new LockTimer("OrderedConsumable.MoveNext#locker", _locker))
            {
                if (!CompletelyConsumed)
                {
                    // Scans forward from Index to the first unconsumed slot; e.g. with 3 items,
                    // slots 0 and 1 consumed and Index 0, it stops at 2.
                    while (Processed[Index % Length])
                    {
                        Index++;
                        if (Index >= Length) Index = 0;
                    }
                    return true;
                }
                return false;
            }
        }

        public void Reset()
        {
            using (new LockTimer("OrderedConsumable.Reset#locker", _locker))
            {
                Index = 0;
                ConsumedCount = 0;
                // Builds a fresh all-false list of the same length, so Length still matches.
                Processed = Processed.Select(i => false).ToList();
            }
        }

        public void SetIndexTo(int indx)
        {
            using (new LockTimer("OrderedConsumable.SetIndexTo#locker", _locker))
            {
                Index = indx;
            }
        }
        public T Current
        {
            get
            {
                using (new LockTimer("OrderedConsumable.Current#locker", _locker))
                {
                    // Each read marks the slot and adds one to ConsumedCount, so callers read
                    // Current once per MoveNext.
                    Processed[Index] = true;
                    ConsumedCount++;
                    return List[Index];
                }
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// For an empty list 0 equals 0, so MoveNext returns false at once.
        /// </summary>
        public bool CompletelyConsumed { get { return ConsumedCount == Length; } }

        public void ReProcess(int idx)
        {
            using (new LockTimer("OrderedConsumable.ReProcess#locker", _locker))
            {
                // Puts a consumed item back into the pool; MoveNext reaches it again when its scan
                // passes that slot.
                Processed[idx] = false;
                ConsumedCount--;
            }
        }

        public bool HasProcessed(int indx)
        {
            using (new LockTimer("OrderedConsumable.HasProcessed#locker", _locker))
            {
                return Processed[indx];
            }
            
        }

        #endregion
    }
}
