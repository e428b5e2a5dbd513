using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// The POS's print jobs, run one at a time and in order on a thread of their own, so that a
    /// slow printer never holds the screen and two jobs never print into each other. Each job's
    /// task ends with its FunctionResponse: successful, or with the job's error (which is also
    /// handed to the job's error logger).
    /// </summary>
    public sealed class PrintJobQueueService
    {
        private static readonly Lazy<PrintJobQueueService> _instance = new Lazy<PrintJobQueueService>(() => new PrintJobQueueService());

        private readonly BlockingCollection<PrintJobQueuedTask> _jobs = new BlockingCollection<PrintJobQueuedTask>();

        public static PrintJobQueueService Instance => _instance.Value;

        private PrintJobQueueService()
        {
            new Thread(Run) { IsBackground = true, Name = "PrintJobQueue" }.Start();
        }

        public Task<FunctionResponse> EnqueueTask(Action taskFunc, Action<FunctionResponse> taskToLogError = null)
        {
            var job = new PrintJobQueuedTask(taskFunc, taskToLogError, new TaskCompletionSource<FunctionResponse>());
            _jobs.Add(job);
            return job.TaskCompletionSource.Task;
        }

        private void Run()
        {
            foreach (PrintJobQueuedTask job in _jobs.GetConsumingEnumerable())
            {
                var response = new FunctionResponse(true);
                try
                {
                    job.TaskFunc();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    response.AppendError(ex);
                    try
                    {
                        job.TaskToLogError?.Invoke(response);
                    }
                    catch (Exception logError)
                    {
                        Log.Write(logError);
                    }
                }
                job.TaskCompletionSource.TrySetResult(response);
            }
        }
    }
}
