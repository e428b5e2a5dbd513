using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.PediZap;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// The edges (borders) a pizza may take, up to Max.
    /// </summary>
    public class PediZapPizzaEdges
    {
        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("itens")]
        public List<PediZapProductOptionValue> Items { get; set; }

        public static explicit operator PediZapPizzaEdges(PizzaConfigBE item)
        {
            return new PediZapPizzaEdges().Update(item);
        }
    }
}
