/*
 * Bundles one queued print job: the action to run, an optional callback for logging a failed
 * FunctionResponse, and the TaskCompletionSource that delivers the job's FunctionResponse to any
 * awaiting caller.
 */
using System;
using System.Threading.Tasks;
using RalnoRa.Entities;

namespace RalnoRa.PosDevices
{
    public sealed class PrintJobQueuedTask
    {
        public Action TaskFunc { get; }
        public TaskCompletionSource<FunctionResponse> TaskCompletionSource { get; }
        public Action<FunctionResponse> TaskToLogError { get; set; }

        public PrintJobQueuedTask(Action taskFunc, Action<FunctionResponse> taskToLogError, TaskCompletionSource<FunctionResponse> taskCompletionSource)
        {
            TaskFunc = taskFunc ?? throw new ArgumentNullException(nameof(taskFunc));
            TaskCompletionSource = taskCompletionSource ?? throw new ArgumentNullException(nameof(taskCompletionSource));
            // Only the action and the completion source are required; the error callback may be
            // null and can be replaced later through its setter.
            TaskToLogError = taskToLogError;
        }
    }
}
