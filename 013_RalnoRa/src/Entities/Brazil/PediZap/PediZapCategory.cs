using System;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.PediZap;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A category of the PediZap menu, made from an item group (KeyId is the group id). The JSON names follow the PediZap API's Portuguese camelCase (as in PediZapOrderResponse).
    /// </summary>
    public class PediZapCategory
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("codigoExterno")]
        public string KeyId { get; set; }

        [JsonProperty("nome")]
        public string Name { get; set; }

        [JsonProperty("imagem")]
        public PediZapImage Image { get; set; }

        /// <summary>
        /// Address of the image as PediZap stores it (the upload's answer).
        /// </summary>
        [JsonProperty("foto")]
        public string ImagePath { get; set; }

        public static implicit operator PediZapCategory(ItemGroupBE family)
        {
            return new PediZapCategory().Update(family);
        }
    }
}
