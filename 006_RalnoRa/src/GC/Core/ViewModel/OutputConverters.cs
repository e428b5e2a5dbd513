using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum OutputConverters
    {
        /// <summary>
        /// No mode chosen yet (the default of saved settings).
        /// </summary>
        None = 0,
        Individual = 1,  
        Grouped = 2
    }
}
