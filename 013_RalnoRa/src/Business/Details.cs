/*
 * JSON error body returned by the AGT service, mapped from camelCase property names, with a
 * ToString that formats it for display.
 */
using Newtonsoft.Json;
using System;

namespace RalnoRa.Business
{
    public class Details
    {
        [JsonProperty("idError")]
        public string IdError { get; set; }
        
        [JsonProperty("descriptionError")]
        public string DescriptionError { get; set; }
        
        [JsonProperty("documentNo")]
        public string DocumentNo { get; set; }

        /// <summary>
        /// Example: IdError "E1", DescriptionError "Falha" and DocumentNo "FT 1" give "[E1] Falha
        /// (Doc: FT 1)". Trim removes the trailing space when only IdError is set.
        /// </summary>
        public override string ToString()
        {
            var error = string.IsNullOrEmpty(IdError) ? "" : $"[{IdError}] ";
            var doc = string.IsNullOrEmpty(DocumentNo) ? "" : $" (Doc: {DocumentNo})";
            return $"{error}{DescriptionError}{doc}".Trim();
        }
    }

}
