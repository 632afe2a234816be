/*
 * A SyncQueue whose Push also sets an AutoResetEvent so a waiting consumer thread wakes up.
 */
using System.Threading;

namespace SharpLib
{
    public class SyncEventQueue<T> : SyncQueue<T>
    {
        private AutoResetEvent _event;
        public AutoResetEvent Event   //событие для синхронизации 
        {
            get { return _event; }
            set { _event = value; }
        }
        public SyncEventQueue()
            :base()
        {
            // Event starts null, so it must be assigned before the first Push or Set will fail.
            _event = null;            
        }

        /// <summary>
        /// Declared with new, not override, so a call made through a SyncQueue&lt;T&gt; reference
        /// runs the base Push and signals nothing.
        /// </summary>
        public new void Push(T item)
        {
            lock (_locker)
            {
                _queue.Enqueue(item);
                _event.Set();
            }
        }

    }
}
