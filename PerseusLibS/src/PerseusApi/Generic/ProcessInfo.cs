using System;
using System.Collections.Generic;
using System.Threading;

namespace PerseusApi.Generic
{
    /// <summary>
    /// The run context of one plug-in call: callbacks, the thread budget and the error.
    /// </summary>
    public partial class ProcessInfo
    {
        private readonly List<Thread> threads = new List<Thread>();

        public ProcessInfo(Settings settings, Action<string> status, Action<int> progress, int maxThreads)
        {
            Settings = settings;
            Status = status;
            Progress = progress;
            NumThreads = Math.Max(1, Math.Min(maxThreads, settings.Nthreads));
        }

        public Settings Settings { get; }
        public Action<string> Status { get; }
        public Action<int> Progress { get; }
        public int NumThreads { get; }

        /// <summary>
        /// A non-empty value means the run failed.
        /// </summary>
        public string ErrString { get; set; }

        /// <summary>
        /// Records a worker thread so that the run can be stopped.
        /// </summary>
        public void RegisterThread(Thread t)
        {
            lock (threads) threads.Add(t);
        }

        public void Abort()
        {
            lock (threads)
            {
                foreach (Thread t in threads) t.Abort();
                threads.Clear();
            }
        }
    }

    public class Settings
    {
        public int Nthreads { get; set; } = Environment.ProcessorCount;
    }
}
