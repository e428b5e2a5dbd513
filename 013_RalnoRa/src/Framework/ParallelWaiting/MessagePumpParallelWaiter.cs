using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace RalnoRa.Framework.ParallelWaiting
{
    /// <summary>
    /// Waits for background work from the UI thread without freezing the screen: the UI installs
    /// a waiter that keeps its message loop running (<see cref="ParallelWaiter"/>); without one the
    /// calling thread simply blocks until the work ends.
    /// </summary>
    public static class MessagePumpParallelWaiter
    {
        /// <summary>The UI's waiter; null for a plain blocking wait.</summary>
        public static IMessagePumpParallelWaiter ParallelWaiter { get; set; }

        public static TResult WaitFor<TResult>(Task<TResult> task)
        {
            if (ParallelWaiter != null)
                return ParallelWaiter.WaitFor(task);
            return task.GetAwaiter().GetResult();
        }

        public static void WaitFor(Task task)
        {
            if (ParallelWaiter != null)
            {
                ParallelWaiter.WaitFor(task);
                return;
            }
            task.GetAwaiter().GetResult();
        }

        public static void WaitFor(BackgroundWorker backgroundWorker)
        {
            if (ParallelWaiter != null)
            {
                ParallelWaiter.WaitFor(backgroundWorker);
                return;
            }
            while (backgroundWorker.IsBusy)
                Thread.Sleep(10);
        }

        /// <summary>Waits for the worker and returns what its DoWork put in Result (default when it already ended).</summary>
        public static TResult WaitFor<TResult>(BackgroundWorker backgroundWorker)
        {
            if (ParallelWaiter != null)
                return ParallelWaiter.WaitFor<TResult>(backgroundWorker);

            TResult result = default(TResult);
            RunWorkerCompletedEventHandler handler = (s, e) =>
            {
                if (e.Error == null && !e.Cancelled && e.Result is TResult value)
                    result = value;
            };
            backgroundWorker.RunWorkerCompleted += handler;
            try
            {
                while (backgroundWorker.IsBusy)
                    Thread.Sleep(10);
            }
            finally
            {
                backgroundWorker.RunWorkerCompleted -= handler;
            }
            return result;
        }
    }
}
