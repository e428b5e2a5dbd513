/*
 * ProcessEventArgs travels with a background run. DoWork receives it, and the manager copies its
 * Cancel and Result to the worker. ProcessCompletedEventArgs reports the outcome to
 * RunWorkerCompleted.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Utils.BackgroundProcess
{
    public class ProcessEventArgs : EventArgs
    {

        public ProcessEventArgs()
        {
        }

        public object Argument { get; set; }
        public bool Cancel { get; set; }
        /// <summary>
        /// Internal get property, this property should never be set in the UI
        /// </summary>
        public bool CancellationPending { get; internal set; }
        public object Result { get; set; }
        public bool ShowWindow { get; set; }
    }
 
    public class ProcessCompletedEventArgs : EventArgs
    {
        public ProcessCompletedEventArgs()
        {
        }
        public bool Cancelled { get; set; }
        public Exception Error { get; set; }
        /// <summary>
        /// Remains null when the run was cancelled.
        /// </summary>
        public object Result { get; set; }
    }

}
