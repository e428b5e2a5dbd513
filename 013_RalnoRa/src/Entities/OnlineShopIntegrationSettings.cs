using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// How items are synchronised with the online shop: the price line and warehouse sent, whether
    /// the warehouse is shared with the shop, whether the work runs without showing its progress,
    /// and when the last synchronisation ran.
    /// </summary>
    public class OnlineShopIntegrationSettings : IConfig
    {
        public int PriceLine { get; set; } = 1;

        public int DefaultWarehouse { get; set; } = 1;

        public bool SharedWarehouse { get; set; }

        public bool SilentMode { get; set; }

        public bool SendItemMainImage { get; set; }

        public DateTime? SyncStamp { get; set; }

        [JsonIgnore]
        public string Id
        {
            get { return typeof(OnlineShopIntegrationSettings).Name; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return string.Empty; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            OnlineShopIntegrationSettings o;
            try
            {
                o = JsonConvert.DeserializeObject<OnlineShopIntegrationSettings>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (o == null)
            {
                return false;
            }

            PriceLine = o.PriceLine;
            DefaultWarehouse = o.DefaultWarehouse;
            SharedWarehouse = o.SharedWarehouse;
            SilentMode = o.SilentMode;
            SendItemMainImage = o.SendItemMainImage;
            SyncStamp = o.SyncStamp;
            return true;
        }
    }
}
