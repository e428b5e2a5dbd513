using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.PediZap;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// The toppings (flavours) a pizza may take, up to Max.
    /// </summary>
    public class PediZapPizzaToppings
    {
        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("itens")]
        public List<PediZapProductOptionValue> Items { get; set; }

        public static explicit operator PediZapPizzaToppings(PizzaConfigBE item)
        {
            return new PediZapPizzaToppings().Update(item);
        }
    }
}
