/*
 * Binds one AnotaAi order line with its quantity, unit price, total and sub-items, which use this
 * same type recursively. IdParent holds the id of a parent line.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiOrderItem
    {
        [JsonProperty(PropertyName = "id")]
        public int ID { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }
        [JsonProperty(PropertyName = "observation")]
        public string Observation { get; set; }
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }
        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }
        [JsonProperty(PropertyName = "total")]
        public decimal Total { get; set; }
        [JsonProperty(PropertyName = "subItems")]
        public List<AnotaAiOrderItem> SubItems { get; set; }
        [JsonProperty(PropertyName = "id_parent")]
        public int IdParent { get; set; }
        /// <summary>
        /// Has no JSON key attribute, so it binds only by its own name and otherwise stays false.
        /// </summary>
        public bool CanBeFixed { get; set; }
    }
}
