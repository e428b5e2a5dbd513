using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities.AirMenu.Payment;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Utils;

namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Settings of the AirMenu / Dralano online menu link (stored as config): the terminal that runs
    /// it, the account, what is exported and how orders come in.
    /// </summary>
    public class AirMenuConfig : IConfig
    {
        public AirMenuConfig()
        {
            LoginData = new AmJSONLogin();
            EnterpriseData = new AmJSONEnterprise();
            DralanoBusinessModel = new List<string>();
            DralanoCategories = new List<int>();
            Payments = new List<AirMenuPayment>();
            Schedule = new AirMenuBooking();
        }

        public string Id => "AirMenuConfig";

        public string SecondaryId => string.Empty;

        public int Terminal { get; set; }
        public ExportModes ExportMode { get; set; }
        public AmJSONLogin LoginData { get; set; }
        public string EnterpriseId { get; set; }
        public AmJSONEnterprise EnterpriseData { get; set; }
        public string EnterpriseImageBase64 { get; set; }
        public bool IsDralano { get; set; }
        public List<string> DralanoBusinessModel { get; set; }
        public List<int> DralanoCategories { get; set; }
        public RestaurantMode RestaurantMode { get; set; }
        public int PriceLine { get; set; }
        public int MenuPriceLine { get; set; }
        public bool UsePriceItem { get; set; }
        public bool UseObservationAsDescription { get; set; }
        public bool SendFavoritesAsDayMenu { get; set; }
        public int DefaultTax { get; set; }

        /// <summary>
        /// The board zone whose panel opens when several AirMenu table orders are confirmed at once
        /// (0: none).
        /// </summary>
        public int ZoneId { get; set; }
        public int AlternativeTaxId { get; set; }
        public bool CreateItem { get; set; }
        public bool Confirmation { get; set; }
        public bool OpenInDelivery { get; set; }
        public bool AllowDigitalMenu { get; set; }
        public bool AllowCustomerOrderOnDigitalMenu { get; set; }
        public bool CustomerOrderOnDigitalMenuConfirmation { get; set; }
        public bool AllowTableReservation { get; set; }
        public AirMenuBooking Schedule { get; set; }
        public DeliveryRanges DeliveryRanges { get; set; }
        public List<AirMenuPayment> Payments { get; set; }
        public bool BeepOnNewOrder { get; set; }
        public MediaProcessInfo CustomSoundInfo { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns false on bad JSON, leaving this instance unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                if (JsonConvert.DeserializeObject<AirMenuConfig>(objectString) == null)
                {
                    return false;
                }
                JsonConvert.PopulateObject(objectString, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
