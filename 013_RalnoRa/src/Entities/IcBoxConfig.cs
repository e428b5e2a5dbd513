using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of the IcBox card reader of a terminal.
    /// </summary>
    public class IcBoxConfig
    {
        public int TerminalId { get; set; }
        public string SelectedPort { get; set; }
        public int InitialNumberIndexReader { get; set; }
    }
}
