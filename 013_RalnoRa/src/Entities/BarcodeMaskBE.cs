using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A barcode mask: how a weight or price barcode is read; masks are tried by MaskOrder. Each
    /// mask is one configuration record (Id "BarcodeMask", its own id as the secondary id).
    /// </summary>
    public class BarcodeMaskBE : IConfig
    {
        public int Id { get; set; }
        public int MaskOrder { get; set; }

        string IConfig.Id => "BarcodeMask";

        string IConfig.SecondaryId => Id.ToString();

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
