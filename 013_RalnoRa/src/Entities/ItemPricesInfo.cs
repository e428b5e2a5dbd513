/*
 * Holds one price line of an item, setting current price and margin beside a reference margin and
 * a new margin and price; KeyId and PriceLine are flagged to stay out of lists.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    public class ItemPricesInfo {
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string KeyId { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int PriceLine { get; set; }
        public string FieldCaption { get; set; }
        public decimal Price { get; set; }
        public decimal CurrentMargin { get; set; }
        public decimal MarginRef { get; set; }
        public decimal NewMargin { get; set; }
        public decimal NewPrice { get; set; }
    }
}
