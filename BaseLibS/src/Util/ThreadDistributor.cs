using System;
using System.Threading;

namespace BaseLibS.Util
{
    /// <summary>
    /// Runs task(0) ... task(nTasks - 1) on at most nThreads threads. Start blocks until all are
    /// done and then throws the first exception a task threw.
    /// </summary>
    public class ThreadDistributor
    {
        private readonly int nThreads;
        private readonly int nTasks;
        private readonly Action<int> task;
        private int next = -1;
        private Exception error;

        public ThreadDistributor(int nThreads, int nTasks, Action<int> task)
        {
            this.nThreads = Math.Max(1, Math.Min(nThreads, nTasks));
            this.nTasks = nTasks;
            this.task = task;
        }

        public void Start()
        {
            Thread[] threads = new Thread[nThreads];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(Work);
                threads[i].Start();
            }
            foreach (Thread t in threads)
            {
                t.Join();
            }
            if (error != null)
            {
                throw error;
            }
        }

        private void Work()
        {
            int i;
            while ((i = Interlocked.Increment(ref next)) < nTasks)
            {
                try
                {
                    task(i);
                }
                catch (Exception e)
                {
                    Interlocked.CompareExchange(ref error, e, null);
                }
            }
        }
    }
}
