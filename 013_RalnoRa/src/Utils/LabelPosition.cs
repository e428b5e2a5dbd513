namespace RalnoRa.Utils
{
    /// <summary>
    /// Where a request item's caption stands; the numbers are those of the layout control's label
    /// position (left 0, top 1), which the data request panel casts them to.
    /// </summary>
    public enum LabelPosition
    {
        Left = 0,
        Top = 1,
        /// <summary>No caption is shown (the POS's request panel hides it).</summary>
        None = 2,
        /// <summary>The caption after the value (a link's text).</summary>
        Right = 3
    }
}
