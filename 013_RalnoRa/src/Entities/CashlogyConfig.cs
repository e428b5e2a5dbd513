using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of the Cashlogy cash machine: where its connector runs and listens, and where its
    /// second screen is shown.
    /// </summary>
    public partial class CashlogyConfig
    {
        public bool Active { get; set; }
        public bool ActivateCashlogyOnBackOffice { get; set; }
        public string ConnectorPath { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public bool ShowSecondScreen { get; set; }
        public int SecondScreenStartX { get; set; }
        public int SecondScreenStartY { get; set; }
        public int SecondScreenWidth { get; set; }
        public int SecondScreenHeight { get; set; }
    }
}
