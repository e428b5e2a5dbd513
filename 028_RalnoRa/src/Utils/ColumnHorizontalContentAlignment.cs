namespace RalnoRa.Utils
{
    /// <summary>
    /// Default, the last member, is not the zero value. Left is.
    /// </summary>
    public enum ColumnHorizontalContentAlignment
    {
		Left,
        Center,
        Right,
        Stretch,
        Default
    }
}
