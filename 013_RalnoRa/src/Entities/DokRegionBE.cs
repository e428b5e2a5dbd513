using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A region (variable) of a fixed printer layout line: its text, whether it is printed and the
    /// translated description it shows.
    /// </summary>
    public class DokRegionBE
    {
        public int LineNumber { get; set; }
        public string FullLine { get; set; }
        public string ResultLine { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public int IsTranslatedWithNumber { get; set; }
    }
}
