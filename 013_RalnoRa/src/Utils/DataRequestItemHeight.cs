namespace RalnoRa.Utils
{
    /// <summary>
    /// The size a request entry's control takes.
    /// </summary>
    public enum DataRequestItemHeight
    {
        Normal,
        Default,
        Single,
        SingleLine,
        SingleRow,
        Double,
        TwoRows,
        ThreeRows,
        X2,
        Normal4,
        Big,
        Address,
        Megastory,
        Dynamic
    }
}
