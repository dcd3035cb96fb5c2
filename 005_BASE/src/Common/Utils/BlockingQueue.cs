/*
 * Hands items from producer threads to consumer threads. Enqueue, Dequeue, Stop and the counts
 * share one lock, Enqueue and Stop wake all waiters, and Dequeue sleeps until an item or the stop
 * arrives. Items queued before Stop are still returned; default(T) comes only once the queue is
 * empty and stopped, and nothing here clears the stop.
 */
using System.Collections.Generic;
using System.Threading;

namespace Daldevel.Utils
{
    /// <summary>
    /// A queue whose Dequeue waits until an item arrives (or the queue is stopped, then it returns the default value).
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> items = new Queue<T>();
        private readonly object sync = new object();

        public bool HasItems
        {
            get
            {
                lock (sync)
                {
                    return items.Count > 0;
                }
            }
        }

        public bool IsStopped { get; private set; }

        public int Count
        {
            get
            {
                lock (sync)
                {
                    return items.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (sync)
            {
                items.Enqueue(item);
                Monitor.PulseAll(sync);
            }
        }

        public T Dequeue()
        {
            lock (sync)
            {
                // This is a loop, not a single Wait, because PulseAll wakes every waiter: once one
                // of them takes the item, the others find the queue empty again and go back to
                // waiting.
                while (items.Count == 0 && !IsStopped)
                {
                    Monitor.Wait(sync);
                }

                return items.Count > 0 ? items.Dequeue() : default(T);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                IsStopped = true;
                Monitor.PulseAll(sync);
            }
        }
    }
}
