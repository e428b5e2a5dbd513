using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The printers a terminal uses for the bills of delivery boards: subtotal (SCONTA) and total
    /// (FCONTA). Stored as JSON in Config under "DeliveryPrinterConfig", one per terminal (the
    /// terminal number is the secondary id).
    /// </summary>
    public class DeliveryPrinterConfig : IConfig
    {
        public int SContaPrinterId { get; set; }
        public int FContaPrinterId { get; set; }

        [JsonIgnore]
        public string Id { get { return "DeliveryPrinterConfig"; } }

        [JsonIgnore]
        public string SecondaryId { get; set; } = string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
