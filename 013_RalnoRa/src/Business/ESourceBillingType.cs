namespace RalnoRa.Business
{
    /// <summary>A series' source of billing (its SourceBilling column); same values as SourceBilling (P, I, M, D, Z).</summary>
    public enum ESourceBillingType
    {
        Program = 0,
        Integrated = 1,
        /// <summary>Documents copied from another system (SAF-T "M").</summary>
        MultiSistema = 2,
        /// <summary>Duplicates of documents issued elsewhere (SAF-T "D").</summary>
        Db = 3,
        Z = 4
    }
}
