/*
 * Base AnotaAi reply carries a success flag; the generic subclass adds an info payload whose class
 * type the caller chooses.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiResponse
    {
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
    }

    public class AnotaAiOrderResponse<T> : AnotaAiResponse where T : class
    {
        [JsonProperty(PropertyName = "info")]
        public T Info { get; set; }
    }
}
