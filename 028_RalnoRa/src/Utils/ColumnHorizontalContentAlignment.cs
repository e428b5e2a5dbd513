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
        Default,
        /// <summary>The start (left) side, as the grids of the POS (036) name it.</summary>
        Near = Left,
        /// <summary>The end (right) side.</summary>
        Far = Right
    }
}
