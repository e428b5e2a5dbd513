/*
 * Binds the pdv block of an AnotaAi order, holding only its status text.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.AnotaAi;

public class AnotaAiPdv
{
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }
}
