using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace RalnoRa.Utils.Printing
{
    public abstract class GenericReport
    {
        [Browsable(false)]
        public object Header { get; set; }

        [Browsable(false)]
        public IEnumerable Details { get; set; }

        public Dictionary<string, object> HeaderVars { get; set; }
    }   

    /// <summary>
    /// A report with a THeader header and TDetail lines; its layouts are named after TDetail.
    /// </summary>
    public abstract class GenericReport<THeader, TDetail> : GenericReport
    {
    }
}
