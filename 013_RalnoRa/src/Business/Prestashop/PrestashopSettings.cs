/*
 * Holds the online-shop connection and sync options, persisted as JSON through the IConfig
 * interface under Id and SecondaryId. Serialize writes the public properties except CanUpdate.
 * Deserialize parses into a temporary instance and copies its fields onto this one, so a failed
 * parse leaves this object unchanged. Clone and IsEqual work on the same set of fields, and the
 * comparison covers each of them.
 */
using Newtonsoft.Json;
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Prestashop
{
    class PrestashopSettings : Entities.IConfig
    {
        /// <summary>
        /// Id is the name of the IOnlineShopClient interface and SecondaryId is this class's name;
        /// both are the same for every instance.
        /// </summary>
        public static string IConfigId = typeof(Plugins.IOnlineShopClient).Name;
        public static string IConfigSecondaryId = typeof(PrestashopSettings).Name;
        public string WebsiteUrl { get; set; }
        public string Protocol { get; set; }
        public string Apikey { get; set; }
        /// <summary>
        /// Defaults apply when a field is missing, because Deserialize copies from a fresh
        /// instance. Saved JSON without UseObsAsDescription therefore yields true, while a missing
        /// UpdateImages yields false.
        /// </summary>
        private bool _useObsAsDescription = true;
        public bool UseObsAsDescription { get => _useObsAsDescription; set => _useObsAsDescription = value; }
        private bool _useFamilyAsCategory = true;
        public bool UseFamilyAsCategory { get => _useFamilyAsCategory; set => _useFamilyAsCategory = value; }
        private bool _updateFamilyAsCategory = true;
        public bool UpdateFamilyAsCategory { get => _updateFamilyAsCategory; set => _updateFamilyAsCategory = value; }
        private bool _sendImages = true;
        public bool SendImages { get => _sendImages; set => _sendImages = value; }
        private bool _updateDescription = true;
        public bool UpdateDescription { get => _updateDescription; set => _updateDescription = value; }
        private bool _updatePrice = true;
        public bool UpdatePrice { get => _updatePrice; set => _updatePrice = value; }
        private bool _updateImages;
        public bool UpdateImages { get => _updateImages; set => _updateImages = value; }
        /// <summary>
        /// Derived, so it is excluded from JSON. True when any of UseObsAsDescription,
        /// UpdateDescription or UpdatePrice is set; the image and category flags don't count.
        /// </summary>
        [JsonIgnore]
        public bool CanUpdate { get => _useObsAsDescription || _updateDescription || _updatePrice;}
        public int OrderStateId { get; set; }


        /// <summary>
        /// Read-only, so Newtonsoft.Json writes it but skips it when reading back.
        /// </summary>
        public string Id => IConfigId;

        public string SecondaryId => IConfigSecondaryId;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
        public bool Deserialize(string objectString)
        {
            try
            {
                // Any exception, or the JSON text "null", returns false before anything is copied.
                PrestashopSettings? config = JsonConvert.DeserializeObject<PrestashopSettings>(objectString);
                if (config != null)
                {
                    WebsiteUrl = config.WebsiteUrl;
                    Protocol = config.Protocol;
                    Apikey = config.Apikey;
                    UseObsAsDescription = config.UseObsAsDescription;
                    UseFamilyAsCategory = config.UseFamilyAsCategory;
                    UpdateFamilyAsCategory = config.UpdateFamilyAsCategory;
                    SendImages = config.SendImages;
                    UpdateDescription = config.UpdateDescription;
                    UpdatePrice = config.UpdatePrice;
                    UpdateImages = config.UpdateImages;
                    OrderStateId = config.OrderStateId;
                    return true;
                }
            }
            catch { }
            return false;
        }
        public PrestashopSettings Clone()
        {
            // A shallow copy. Every field is a string, bool or int, so changing the copy's
            // properties leaves the original as is.
            return (PrestashopSettings)MemberwiseClone();
        }
        /// <summary>
        /// Used to compare saved and edited settings. Every persisted field is compared.
        /// </summary>
        public bool IsEqual(Object? obj)
        {
            // Null or any other type gives false. Strings are compared by value with ==.
            if (obj != null)
            {
                if(obj is PrestashopSettings )
                {
                    PrestashopSettings x = (PrestashopSettings)obj;
                    return WebsiteUrl == x.WebsiteUrl &&
                            Protocol == x.Protocol &&
                            Apikey == x.Apikey &&
                            UseObsAsDescription == x.UseObsAsDescription &&
                            UseFamilyAsCategory == x.UseFamilyAsCategory &&
                            SendImages == x.SendImages &&
                            UpdateDescription == x.UpdateDescription &&
                            UpdatePrice == x.UpdatePrice &&
                            UpdateImages == x.UpdateImages &&
                            UpdateFamilyAsCategory == x.UpdateFamilyAsCategory &&
                            OrderStateId == x.OrderStateId;
                }
            }
            return false;
        }
    }
}
