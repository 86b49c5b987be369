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
            // CompleteAdding once both sides are drained.
            while (!IsCompleted)
            {
                T item;
                BlockingCollection<T>.TakeFromAny(new[] {_stack, _queue}, out item);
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
            _stack.Add(item);
        }

        public void AddBack(T item)
        {
            if (_queue.IsAddingCompleted) return;
            _queue.Add(item);
        }

        public bool IsCompleted { get { return _stack.IsCompleted && _queue.IsCompleted; } }

        public void CompleteAdding()
        {
            _stack.CompleteAdding();
            _queue.CompleteAdding();
        }
    }
}
