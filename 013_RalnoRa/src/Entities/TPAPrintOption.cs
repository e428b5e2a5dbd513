namespace RalnoRa.Entities
{
    /// <summary>
    /// Where the card terminal receipt is printed: on the terminal itself, on the POS printer, or
    /// not at all.
    /// </summary>
    public enum TPAPrintOption
    {
        TPA = 0,
        XD = 1,
        Disabled = 2,
        DontPrintReceipt = Disabled
    }
}
