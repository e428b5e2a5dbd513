/*
 * Binds one page of an AnotaAi order listing: the orders under the docs key, plus count, limit and
 * current page number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiInfo
    {
        [JsonProperty(PropertyName = "docs")]
        public List<AnotaAiOrder> Orders { get; set; }
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }
        [JsonProperty(PropertyName = "limit")]
        public int Limit { get; set; }
        [JsonProperty(PropertyName = "currentpage")]
        public int PageNum { get; set; }
    }
}
