namespace RalnoRa.Utils
{
    /// <summary>
    /// The series origin (SourceBilling) of documents issued through the fiscal print form: the
    /// fiscal sale documents of such series are printed by the fiscal printer (electronic invoice),
    /// cannot be offline and are changed only by an administrator.
    /// </summary>
    public static class FiscalPrinter
    {
        public const int FiscalPrintForm = 5;
    }
}
