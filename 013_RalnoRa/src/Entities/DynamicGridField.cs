using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A field shown in a configurable grid.
    /// </summary>
    public class DynamicGridField
    {
        public string Name { get; set; }
    }
}
