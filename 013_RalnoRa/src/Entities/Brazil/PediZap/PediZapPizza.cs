using Newtonsoft.Json;
using RalnoRa.Business.Brazil.PediZap;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A pizza product: a product with its edges and toppings (the pizza_config of the API).
    /// </summary>
    public class PediZapPizza : PediZapProduct
    {
        [JsonProperty("pizza_config")]
        public PediZapPizzaConfigJson PizzaConfig => new PediZapPizzaConfigJson { Edges = Edges, Toppings = Toppings };

        [JsonIgnore]
        public PediZapPizzaEdges Edges { get; set; }

        [JsonIgnore]
        public PediZapPizzaToppings Toppings { get; set; }

        public static explicit operator PediZapPizza(PizzaConfigBE item)
        {
            return new PediZapPizza().Update(item);
        }

        public class PediZapPizzaConfigJson
        {
            [JsonProperty("bordas")]
            public PediZapPizzaEdges Edges { get; set; }

            [JsonProperty("sabores")]
            public PediZapPizzaToppings Toppings { get; set; }
        }
    }
}
