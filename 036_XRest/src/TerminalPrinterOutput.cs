namespace XRest
{
    /// <summary>
    /// The terminal's fixed printers by the code PrinterFixedBO.GetPrinterCode takes: the subtotal
    /// (SCONTA), the total (FCONTA) and the other documents.
    /// </summary>
    public static class TerminalPrinterOutput
    {
        public enum PrinterEnum
        {
            PrinterSubTotal = 1,
            PrinterTotal = 2,
            PrinterOther = 3
        }
    }
}
