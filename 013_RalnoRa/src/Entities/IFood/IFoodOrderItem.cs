using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// An item of an iFood order; its chosen options (SubItems) are items of the same shape.
    /// </summary>
    public class IFoodOrderItem
    {
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The item's KeyId here, as the catalog sent it.
        /// </summary>
        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("unitPrice")]
        public decimal Price { get; set; }

        /// <summary>
        /// Price of the options of one unit.
        /// </summary>
        [JsonProperty("optionsPrice")]
        public decimal SubItemsPrice { get; set; }

        [JsonProperty("addition")]
        public decimal Addition { get; set; }

        [JsonProperty("totalPrice")]
        public decimal TotalPrice { get; set; }

        [JsonProperty("observations")]
        public string Observations { get; set; }

        [JsonProperty("options")]
        public List<IFoodOrderItem> SubItems { get; set; }

        /// <summary>
        /// The unit price a document line gets.
        /// </summary>
        [JsonIgnore]
        public decimal RetailPrice => Price;

        /// <summary>
        /// The item may be linked by hand to a local item (its code names none, or it was linked
        /// by hand before).
        /// </summary>
        [JsonIgnore]
        public bool CanBeFixed { get; set; }
    }
}
