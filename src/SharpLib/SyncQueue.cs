/*
 * A Queue<T> wrapper whose operations each take the same lock, so one call is atomic but a Count
 * check followed by Pop is not.
 */
using System;
using System.Collections.Generic;
namespace SharpLib
{
    public class SyncQueue<T>
    {
        /// <summary>
        /// Protected so SyncEventQueue can lock the same object when it enqueues and signals.
        /// </summary>
        protected readonly object _locker;
        protected readonly Queue<T> _queue;

        public int Count
        {
            get { lock (_locker) return _queue.Count; }
        }

        public SyncQueue()
        {
            _locker = new Object();
            _queue = new Queue<T>();
        }

        public void Push(T item)
        {
            lock (_locker) _queue.Enqueue(item);
        }

        public T Pop()
        {
            // Queue<T>.Dequeue throws InvalidOperationException when empty, and that reaches the
            // caller.
            lock (_locker) return _queue.Dequeue();
        }

        public T Peek()
        {
            // Like Pop, Peek throws on an empty queue rather than returning a default.
            lock (_locker) return _queue.Peek();
        }

        public void Clear()
        {
            lock (_locker) _queue.Clear();
        }       
        
    }
}
