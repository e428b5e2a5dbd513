/*
 * Event arguments for a background run: ProcessEventArgs carries input, cancel and error flags,
 * result and a window flag during work; ProcessCompletedEventArgs reports the outcome.
 */
using System;

namespace RalnoRa.Utils.BackgroundProcess
{
    public class ProcessEventArgs : EventArgs
    {
        public object Argument { get; set; }
        public bool Cancel { get; set; }
        public bool HasErrors { get; set; }
        /// <summary>
        /// Settable only within this assembly, so outside handlers can read it but not change it.
        /// </summary>
        public bool CancellationPending { get; internal set; }
        public object Result { get; set; }
        public bool ShowWindow { get; set; }
    }
    public class ProcessCompletedEventArgs : EventArgs
    {
        public bool Cancelled { get; set; }
        public Exception Error { get; set; }
        public object Result { get; set; }
    }
}
