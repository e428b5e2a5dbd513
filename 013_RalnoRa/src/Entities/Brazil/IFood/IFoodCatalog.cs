/*
 * Newtonsoft.Json shapes for iFood catalog payloads: a catalog header, an item bundled with lists
 * of products, option groups and options, per-context price modifiers, and a name and percentage
 * pair. Items and options refer to other records through string ids instead of nesting them, so a
 * complete item carries flat lists that are linked by id. Status properties that have only a
 * getter always serialize as "AVAILABLE" and take no value from incoming JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodCatalog
    {
        [JsonProperty("catalogId")]
        public string CatalogId { get; set; }

        [JsonProperty("context")]
        public List<string> Context { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("modifiedAt")]
        public DateTime ModifiedAt { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }
    }


    public class IFoodCompleteItem
    {
        [JsonProperty("item")]
        public IFoodItem Item { get; set; }

        [JsonProperty("products")]
        public List<IFoodProduct> Products { get; set; }

        [JsonProperty("optionGroups")]
        public List<IFoodOptionGroup> OptionGroups { get; set; }

        [JsonProperty("options")]
        public List<IFoodOption> Options { get; set; }
    }

    public class IFoodContextModifier
    {
        [JsonProperty("catalogContext")]
        public string CatalogContext { get; set; }

        /// <summary>
        /// Computed getter: it is always written as "AVAILABLE", and Newtonsoft has no setter to
        /// fill from input.
        /// </summary>
        [JsonProperty("status")]
        public string Status => "AVAILABLE";

        [JsonProperty("price")]
        public IFoodPrice Price { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty("parentOptionId")]
        public string ParentOptionId { get; set; }
    }

    public class IFoodItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("status")]
        public string Status => "AVAILABLE";

        [JsonProperty("price")]
        public IFoodPrice Price { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        /// <summary>
        /// A plain int, so a missing index reads as 0.
        /// </summary>
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("shifts")]
        public List<IFoodShift> Shifts { get; set; }

        [JsonProperty("contextModifiers")]
        public List<IFoodContextModifier> ContextModifiers { get; set; }
    }

    public class IFoodLiabilities
    {
        /// <summary>
        /// Without JsonProperty attributes these serialize under their C# names, Name and
        /// Percentage.
        /// </summary>
        public string Name { get; set; }
        public double Percentage { get; set; }
    }
}
