using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// How lists are sorted.
    /// </summary>
    public class SortConfig
    {
        public bool SortCustomerKeyIdAsNumber { get; set; }
    }
}
