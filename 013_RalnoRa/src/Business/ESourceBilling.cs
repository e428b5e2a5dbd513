namespace RalnoRa.Business
{
    /// <summary>A series' source of billing (its SourceBilling column) as the advancement rules name it; same values as SourceBilling.</summary>
    public enum ESourceBilling
    {
        /// <summary>Documents produced by this invoicing program (SAF-T "P").</summary>
        Invoicing = 0,
        Integrated = 1,
        Manual = 2
    }
}
