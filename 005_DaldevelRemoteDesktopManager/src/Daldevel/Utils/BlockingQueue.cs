using System.Collections.Generic;
using System.Threading;

namespace Daldevel.Utils
{
    /// <summary>
    /// A queue shared by threads: Dequeue waits until an item is there, or the queue is stopped.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();

        public bool HasItems
        {
            get
            {
                lock (queue)
                {
                    return queue.Count > 0;
                }
            }
        }

        public bool IsStopped { get; private set; }

        public T Dequeue()
        {
            lock (queue)
            {
                while (queue.Count == 0 && !IsStopped)
                {
                    Monitor.Wait(queue);
                }

                return IsStopped ? default(T) : queue.Dequeue();
            }
        }

        /// <summary>
        /// Wakes the waiting readers, which get no item from then on.
        /// </summary>
        public void Stop()
        {
            lock (queue)
            {
                IsStopped = true;
                Monitor.PulseAll(queue);
            }
        }

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
                Monitor.PulseAll(queue);
            }
        }
    }
}
