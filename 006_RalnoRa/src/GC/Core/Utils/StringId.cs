namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Text ids (for Language.Translate) named after what they say, for the presenters that call them by name.
    /// </summary>
    public static class StringId
    {
        /// <summary>"Production order" (the ribbon's button and the ProductionOrder class caption).</summary>
        public const int GC_ProdOrder = 39776;

        /// <summary>The delete confirmation the other presenters ask before removing a record.</summary>
        public const int ConfirmOrderRemoval = 32377;
    }
}
