namespace RalnoRa.Utils
{
    /// <summary>
    /// How the lines of an open document are ordered, as kept in the terminal's DocumentSortMode:
    /// 0 orders by sort level, item group and item printing order, then entry.
    /// </summary>
    public enum DocumentSortMenuButtonMode
    {
        SortKeyOrderEntryDate = 0
    }
}
