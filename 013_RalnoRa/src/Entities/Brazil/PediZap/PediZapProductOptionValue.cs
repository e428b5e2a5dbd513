using Newtonsoft.Json;
using RalnoRa.Business.Brazil.PediZap;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A choice of a pizza option (an edge or a topping), made from a pizza configuration item.
    /// </summary>
    public class PediZapProductOptionValue
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("nome")]
        public string Name { get; set; }

        [JsonProperty("descricao")]
        public string Description { get; set; }

        [JsonProperty("preco")]
        public double Price { get; set; }

        public static explicit operator PediZapProductOptionValue(PizzaConfigItemBE item)
        {
            return new PediZapProductOptionValue().Update(item);
        }
    }
}
