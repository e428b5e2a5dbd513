// Stand-in for ParallelExtensionsExtras' StaTaskScheduler (not served): a task scheduler that runs its tasks
// on a fixed number of its own single-threaded-apartment threads, which UI and COM work need.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Threading.Tasks.Schedulers
{
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> _queue = new BlockingCollection<Task>();
        private readonly List<Thread> _threads;

        public StaTaskScheduler(int numberOfThreads)
        {
            if (numberOfThreads < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfThreads));
            }

            _threads = Enumerable.Range(0, numberOfThreads).Select(_ =>
            {
                Thread thread = new Thread(() =>
                {
                    foreach (Task task in _queue.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                return thread;
            }).ToList();
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _threads.Count; }
        }

        protected override void QueueTask(Task task)
        {
            _queue.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _queue.ToArray();
        }

        /// <summary>
        /// A task runs inline only when asked from one of this scheduler's own threads.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && _threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);
        }

        /// <summary>
        /// Lets the queued tasks finish and ends the threads.
        /// </summary>
        public void Dispose()
        {
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            _queue.CompleteAdding();
            foreach (Thread thread in _threads)
            {
                thread.Join();
            }

            _queue.Dispose();
        }
    }
}
