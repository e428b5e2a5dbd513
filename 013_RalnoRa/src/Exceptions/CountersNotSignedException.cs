using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The counters of the fiscal documents carry no valid signature; the database check refuses to open it.</summary>
    public class CountersNotSignedException : Exception
    {
        public CountersNotSignedException() : base("Document counters are not signed.") { }
    }
}
