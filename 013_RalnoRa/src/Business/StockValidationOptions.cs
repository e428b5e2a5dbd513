namespace RalnoRa.Business
{
    /// <summary>
    /// How a line's stock is checked: whether negative stock is allowed, which warnings are shown (and whether any may be shown at all), and whether alternative items may be offered.
    /// </summary>
    public class StockValidationOptions
    {
        public bool AllowNegativeStock { get; set; }

        public bool ShowNegativeStockWarning { get; set; }

        public bool ShowRestockWarning { get; set; }

        /// <summary>Messages may be shown to the user at all.</summary>
        public bool ShowNotification { get; set; }

        /// <summary>Offer alternative items with stock when this one has none.</summary>
        public bool HandleAlternative { get; set; }
    }
}
