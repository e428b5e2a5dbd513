namespace RalnoRa.Business
{
    /// <summary>
    /// How a table line is split.
    /// </summary>
    public enum DocumentBodySplitOptions
    {
        SplitOnQuantity,
        SplitOnTotal
    }
}
