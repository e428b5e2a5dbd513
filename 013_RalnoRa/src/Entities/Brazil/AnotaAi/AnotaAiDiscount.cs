/*
 * Binds one AnotaAi order discount: a decimal amount and its tag.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiDiscount
    {
        [JsonProperty(PropertyName = "amount")]
        public decimal Amount { get; set; }
        [JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }
    }
}
