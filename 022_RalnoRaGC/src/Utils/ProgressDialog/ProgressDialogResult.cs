/*
 * Turns a BackgroundWorker completion event into a result where at most one of Cancelled, Error or
 * Result is set, checked in that order.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.GC.Utils.ProgressDialog
{
    public class ProgressDialogResult
    {
        public object Result { get; private set; }
        public bool Cancelled { get; private set; } 
        public Exception Error { get; private set; } 
        /// <summary>
        /// This is true only when the worker threw, so a cancelled run reports false here.
        /// </summary>
        public bool OperationFailed => Error != null; 

        public ProgressDialogResult(RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Cancelled = true;
            }
            else if (e.Error != null)
            {
                Error = e.Error;
            }
            else
            {
                Result = e.Result;
            }
        }
    }
}
