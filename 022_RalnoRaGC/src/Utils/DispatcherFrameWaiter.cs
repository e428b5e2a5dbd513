/*
 * Blocks a UI-thread caller until a task or BackgroundWorker finishes while the dispatcher keeps
 * processing messages. It does this by pushing a nested DispatcherFrame that a completion callback
 * ends. Each method rejects null, and the task methods log and rethrow any exception raised during
 * the wait or while reading the result.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Освобождает feedback loop, по пробуждению BackgroundWorker вызывая Dispatcher.PushFrame. Реализация описана в https://msdn.microsoft.com/en-us/library/gg575560.aspx
    /// </summary>
    public class DispatcherFrameWaiter : IMessagePumpParallelWaiter
    {
        public TResult WaitFor<TResult>(Task<TResult> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // A finished task skips the frame; GetResult rethrows its original exception rather
            // than an AggregateException.
            if (task.IsCompleted)
            {
                return task.GetAwaiter().GetResult();
            }

            var frame = new DispatcherFrame();
            // The continuation is queued to the current synchronization context, so it ends the
            // frame from inside the dispatcher loop; FromCurrentSynchronizationContext throws when
            // there is no context.
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.FromCurrentSynchronizationContext());
            try
            {
                // Returns only after the continuation sets Continue to false.
                Dispatcher.PushFrame(frame);
                return task.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        public void WaitFor(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
                return;
            }

            var frame = new DispatcherFrame();
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.FromCurrentSynchronizationContext());
            try
            {
                Dispatcher.PushFrame(frame);
                task.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        public TResult WaitFor<TResult>(BackgroundWorker backgroundWorker)
        {
            if (backgroundWorker == null)
            {
                throw new ArgumentNullException(nameof(backgroundWorker));
            }

            // The worker is not started here; the frame stays open until the caller's worker
            // raises RunWorkerCompleted.
            var frame = new DispatcherFrame();
            var result = default(TResult);

            backgroundWorker.RunWorkerCompleted += (_, e) =>
            {
                frame.Continue = false;

                // Checked first because reading e.Result when Error is set throws. On error or
                // cancellation, the result stays default(TResult) and nothing is thrown to the
                // caller.
                if ((e.Error != null) || e.Cancelled)
                {
                    return;
                }

                result = (TResult)e.Result;
            };

            try
            {
                Dispatcher.PushFrame(frame);
                return result;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        public void WaitFor(BackgroundWorker backgroundWorker)
        {
            if (backgroundWorker == null)
            {
                throw new ArgumentNullException(nameof(backgroundWorker));
            }

            var frame = new DispatcherFrame();

            // Completion ends the frame whatever the outcome; errors and cancellation are not
            // reported to the caller.
            backgroundWorker.RunWorkerCompleted += (_, __) => frame.Continue = false;

            try
            {
                Dispatcher.PushFrame(frame);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
    }
}
