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
}
