using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A product of the PediZap menu, made from an item (KeyId is the item KeyId). The JSON names follow the PediZap API's Portuguese camelCase (as in PediZapOrderResponse).
    /// </summary>
    public class PediZapProduct
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("codigoExterno")]
        public string KeyId { get; set; }

        [JsonProperty("categoriaId")]
        public string CategoryId { get; set; }

        [JsonProperty("nome")]
        public string Name { get; set; }

        [JsonProperty("resumo")]
        public string Resume { get; set; }

        [JsonProperty("preco")]
        public decimal Price { get; set; }

        [JsonProperty("imagem")]
        public PediZapImage Image { get; set; }

        /// <summary>
        /// Address of the image as PediZap stores it (the upload's answer).
        /// </summary>
        [JsonProperty("foto")]
        public string ImagePath { get; set; }
    }
}
