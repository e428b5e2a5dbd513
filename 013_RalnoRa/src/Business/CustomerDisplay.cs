namespace RalnoRa.Business
{
    /// <summary>Customer display numbers the display rules name (a terminal's DisplayDriver).</summary>
    public static class CustomerDisplay
    {
        /// <summary>No customer display.</summary>
        public const int NONE = 0;
    }
}
