using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    /// <summary>
    /// A two-ended queue. AddFront items sit in a LIFO stack, so the newest front item comes out
    /// first. AddBack items keep FIFO order.
    /// </summary>
    public class BlockingQueue<T> : IEnumerable<T>    
    {
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>(new ConcurrentQueue<T>());
        private readonly BlockingCollection<T> _stack = new BlockingCollection<T>(new ConcurrentStack<T>());

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerating consumes items and blocks while both sides are empty. It ends only after
            // CompleteAdding once both sides are drained, also when that comes while it waits.
            while (!IsCompleted)
            {
                T item;
                if (BlockingCollection<T>.TryTakeFromAny(new[] {_stack, _queue}, out item, System.Threading.Timeout.Infinite) < 0) yield break;
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void AddFront(T item)
        {
            // After CompleteAdding, adds are silently dropped instead of throwing.
            if (_stack.IsAddingCompleted) return;
            // CompleteAdding on another thread can still come between the check and the add.
            try { _stack.Add(item); } catch (System.InvalidOperationException) { }
        }

        public void AddBack(T item)
        {
            if (_queue.IsAddingCompleted) return;
            try { _queue.Add(item); } catch (System.InvalidOperationException) { }
        }

        public bool IsCompleted { get { return _stack.IsCompleted && _queue.IsCompleted; } }

        public void CompleteAdding()
        {
            _stack.CompleteAdding();
            _queue.CompleteAdding();
        }
    }
}
