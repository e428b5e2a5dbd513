/*
 * Holds the WooCommerce integration settings and stores them through IConfig as JSON. Id and
 * SecondaryId return the type names "WooCommerceSettings" and "IOnlineShopClient", read from
 * public static fields at call time. Serialize writes every public property, and Deserialize
 * parses into a temporary instance and copies each property onto this one.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Plugins;

namespace RalnoRa.Entities.WooCommerce
{
    public class WooCommerceSettings : IConfig
    {
        public string WebsiteUrl { get; set; }
        public string Schema { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// WooCommerceProduct.From compares this with "Privado" to publish every product as
        /// private.
        /// </summary>
        public string ProductVisibility { get; set; }
        public bool SyncCategories { get; set; }

        public bool UpdatePricesIfExists { get; set; }
        public bool UpdateImagesIfExists { get; set; }
        public bool SyncObservations { get; set; }
        public bool SyncIdentifier { get; set; }
        public bool SyncAttributesIndividually { get; set; }
        public bool SyncPricesWithoutTax { get; set; }
        public bool SyncImages { get; set; }

        public string StoreUsername { get; set; }
        public string StorePassword { get; set; }

        public bool UseDefaultAttributes { get; set; } 
        public string ShippingItem { get; set; }
        public string FeeItem { get; set; }
        public string OrderState { get; set; }

        public bool BatchUpdateProducts { get; set; }
        /// <summary>
        /// This value survives loading when the stored JSON omits BatchSize, because Deserialize
        /// reads through a default-constructed instance.
        /// </summary>
        public int BatchSize { get; set; } = 100;

        /// <summary>
        /// Not readonly, so assigning either static changes Id or SecondaryId for every instance.
        /// </summary>
        public static String IConfigId = typeof(WooCommerceSettings).Name;
        public static String IConfigSecondaryId = typeof(IOnlineShopClient).Name;

        public string Id 
        {
            get
            {
                return IConfigId;
            }
        }

        public string SecondaryId
        {
            get
            {
                return IConfigSecondaryId;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                
                // Json.NET builds the temporary instance through the default constructor, so
                // properties missing from the JSON keep their defaults: false, null, or 100 for
                // BatchSize.
                var obj = JsonConvert.DeserializeObject<WooCommerceSettings>(objectString);
                if(obj != null)
                {
                    // A new property must also be copied here, or Serialize writes it but loading
                    // loses it.
                    this.WebsiteUrl = obj.WebsiteUrl;
                    this.Schema = obj.Schema;
                    this.Username = obj.Username;
                    this.Password = obj.Password;
                    this.ProductVisibility = obj.ProductVisibility;
                    this.SyncCategories = obj.SyncCategories;
                    this.UpdatePricesIfExists = obj.UpdatePricesIfExists;
                    this.UpdateImagesIfExists = obj.UpdateImagesIfExists;
                    this.SyncObservations = obj.SyncObservations;
                    this.SyncIdentifier = obj.SyncIdentifier;
                    this.SyncImages = obj.SyncImages;
                    this.StoreUsername = obj.StoreUsername;
                    this.StorePassword = obj.StorePassword;
                    this.SyncAttributesIndividually = obj.SyncAttributesIndividually;
                    this.SyncPricesWithoutTax = obj.SyncPricesWithoutTax;
                    this.UseDefaultAttributes = obj.UseDefaultAttributes;
                    this.ShippingItem = obj.ShippingItem;
                    this.FeeItem = obj.FeeItem;
                    this.OrderState = obj.OrderState;
                    this.BatchUpdateProducts = obj.BatchUpdateProducts;
                    this.BatchSize = obj.BatchSize;
                    return true;
                }

                
            }
            catch{ }

            // Reached on a parse error or on a null result such as the JSON "null". This instance
            // is then left unchanged, since copying starts only after parsing succeeds.
            return false;
            
        }
    }
}
