namespace RalnoRa.Utils
{
    /// <summary>
    /// Switches for beta testers and for testing against the integrations' test services; all off
    /// unless the program's configuration turns them on.
    /// </summary>
    public class SpecialSettings
    {
        public bool IsBetaTester { get; set; }
        public bool TPADebugMode { get; set; }
        public bool EditSaleLayouts { get; set; }
        public bool ShowReportSQL { get; set; }
        public bool ShowSignatureValidation { get; set; }
        public bool CommunicationSeriesTestMode { get; set; }
        public bool IncludeCurrentDateAccumulatedTotalsUpdate { get; set; }
        public bool DocumentImporterIATestMode { get; set; }
        public bool SIBSTestMode { get; set; }
        public bool AnotaAiTest { get; set; }
        public bool KeetaTest { get; set; }
        public bool PediZapTest { get; set; }
    }
}
