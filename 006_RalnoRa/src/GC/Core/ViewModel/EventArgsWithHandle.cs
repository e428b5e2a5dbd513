using System;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A request to a view that tells back whether it was done (the view sets Handle).</summary>
    public class EventArgsWithHandle : EventArgs
    {
        public bool Handle { get; set; }
    }
}
