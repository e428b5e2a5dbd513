namespace RalnoRa.Entities
{
    /// <summary>
    /// Where the card terminal receipt is printed: on the terminal itself or on the POS printer.
    /// </summary>
    public enum TPAPrintOption
    {
        TPA = 0,
        XD = 1
    }
}
