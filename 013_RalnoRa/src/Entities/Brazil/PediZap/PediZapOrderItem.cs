using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// An item of a PediZap order (ItemKeyId is the item KeyId here); its options are items of the same shape.
    /// </summary>
    public class PediZapOrderItem
    {
        [JsonProperty("codigoExterno")]
        public string ItemKeyId { get; set; }

        [JsonProperty("descricao")]
        public string ItemDescription { get; set; }

        [JsonProperty("quantidade")]
        public decimal Quantity { get; set; }

        [JsonProperty("preco")]
        public decimal Price { get; set; }

        [JsonProperty("desconto")]
        public decimal Discount { get; set; }

        [JsonProperty("observacao")]
        public string Observations { get; set; }

        [JsonProperty("itens")]
        public List<PediZapOrderItem> SubItems { get; set; }

        /// <summary>
        /// The unit price a document line gets.
        /// </summary>
        [JsonIgnore]
        public decimal RetailPrice
        {
            get { return _retailPrice ?? Price; }
            set { _retailPrice = value; }
        }

        private decimal? _retailPrice;

        /// <summary>
        /// The item may be linked by hand to a local item (its code names none, or it was linked
        /// by hand before).
        /// </summary>
        [JsonIgnore]
        public bool CanBeFixed { get; set; }
    }
}
