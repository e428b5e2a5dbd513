/*
 * JSON shape of a decrypt reply: plainInfos holds one entry per ciphertext, carrying the
 * cipherText with either its plainText or an errorCode and errorMsg.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaDecryptResponse
    {
        /// <summary>
        /// Starts empty, so a reply that omits plainInfos gives an empty list instead of null.
        /// </summary>
        [JsonProperty(PropertyName = "plainInfos")]
        public List<KeetaDecryptData> PlainInfos { get; set; } = new List<KeetaDecryptData>();
    }

    public class KeetaDecryptData
    {
        [JsonProperty(PropertyName = "errorMsg")]
        public string ErrorMessage { get; set; }

        [JsonProperty(PropertyName = "plainText")]
        public string PlainText { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty(PropertyName = "cipherText")]
        public string CipherText { get; set; }
    }
}
