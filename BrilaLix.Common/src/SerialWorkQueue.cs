/*
 * Runs delegates one at a time, in enqueue order, on a single background thread. The queue doubles
 * as the monitor: Enqueue adds and pulses under its lock, and the worker waits on it while it is
 * empty. Work queued before Start waits until Start is called.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrilaLix.Common
{
    /// <summary>
    /// Runs queued work one piece at a time, in order, on its own background thread.
    /// </summary>
    public class SerialWorkQueue
    {
        public delegate void Work();

        private readonly Queue<Work> mQueue = new Queue<Work>();

        public void Start()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Enqueue(Work work)
        {
            lock (mQueue)
            {
                mQueue.Enqueue(work);
                Monitor.Pulse(mQueue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Work work;
                lock (mQueue)
                {
                    // A loop rather than a single wait, so the worker rechecks the count after
                    // every wake-up.
                    while (mQueue.Count == 0)
                        Monitor.Wait(mQueue);
                    work = mQueue.Dequeue();
                }
                // Called outside the lock, so Enqueue is never held up by running work; exceptions
                // from the work are not caught here.
                work();
            }
        }
    }
}
