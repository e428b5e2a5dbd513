using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// An image sent to PediZap as a form upload (description, photo_filename, photo_data in base64).
    /// </summary>
    public class PediZapImage
    {
        [JsonProperty("descricao")]
        public string Description { get; set; }

        [JsonProperty("photo_filename")]
        public string FileName { get; set; }

        [JsonProperty("photo_data")]
        public string Data { get; set; }
    }
}
