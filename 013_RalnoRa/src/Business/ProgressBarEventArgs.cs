using System;

namespace RalnoRa.Business
{
    /// <summary>Progress of a long operation: the step reached (1-based) out of the total.</summary>
    public class ProgressBarEventArgs : EventArgs
    {
        public int MainProgress { get; set; }

        public int MainTotal { get; set; }

        public ProgressBarEventArgs()
        {
        }

        public ProgressBarEventArgs(int progress, int total)
        {
            MainProgress = progress;
            MainTotal = total;
        }
    }
}
