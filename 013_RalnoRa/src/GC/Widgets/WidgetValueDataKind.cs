namespace RalnoRa.GC.Widgets
{
    /// <summary>The kind of data a cloud widget value holds (decides its formatting and sorting).</summary>
    public enum WidgetValueDataKind
    {
        Text = 0,
        Integer = 1,
        Decimal = 2,
        Currency = 3,
        Percentage = 4,
        Date = 5,
        DateTime = 6,
        Boolean = 7
    }
}
