namespace RalnoRa.Business
{
    /// <summary>
    /// The fixed printing layouts of a terminal, by the code they are stored under.
    /// </summary>
    public enum POSPrinterCodes
    {
        SubTotal = 1,
        Total = 2,
        Closure = 3
    }
}
