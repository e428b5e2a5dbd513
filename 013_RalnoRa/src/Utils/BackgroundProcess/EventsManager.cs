/*
 * Event argument types for background processing: one carries a concurrent bag of process items to
 * show, the other a newly registered process.
 */
using System;

namespace RalnoRa.Utils.BackgroundProcess
{
    public class ViewProgressRequestEventArgs : EventArgs
    {
        public ViewProgressRequestEventArgs(System.Collections.Concurrent.ConcurrentBag<BackgroundProcessItem> processToShow)
        {
            // The bag reference is kept as given, not copied.
            ProcessToShow = processToShow;
        }

        public System.Collections.Concurrent.ConcurrentBag<BackgroundProcessItem> ProcessToShow { get; private set; }
    }

    public class NewProcessRegisteredEventArgs : EventArgs
    {
        public NewProcessRegisteredEventArgs(BackgroundProcess process)
        {
            Process = process;
        }
        public BackgroundProcess Process { get; private set; }
    }
}
