using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum OutputConverters
    {
        /// <summary>
        /// Members start at 1, so the default 0 matches neither member.
        /// </summary>
        Individual = 1,  
        Grouped = 2
    }
}
