/*
 * Maps one document's status from camelCase JSON: document number, status as plain text, and a
 * list of Details errors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class DocumentStatusItem
    {
        [JsonProperty("documentNo")]
        public string DocumentNo { get; set; }

        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; }

        [JsonProperty("errorList")]
        public List<Details> ErrorList { get; set; }
    }
}
