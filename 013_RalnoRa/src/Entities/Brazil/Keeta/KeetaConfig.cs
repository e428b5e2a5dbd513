/*
 * Holds the settings of one Open Delivery integration on top of OpenDeliveryConfig, with
 * credentials, endpoints and platform fixed in code and the merchant and order-handling settings
 * taken from stored JSON. The credential getters check GlobalVars.SpecialSettings.KeetaTest on
 * every read, so changing that flag changes the returned pair without rebuilding the object.
 * Serialize writes this object as JSON. Deserialize parses such text into a temporary KeetaConfig
 * and copies its settings onto this instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaConfig : OpenDeliveryConfig, IConfig
    {
        /// <summary>
        /// Read afresh on each access and marked JsonIgnore, so the value is never written to the
        /// stored JSON and always follows the current KeetaTest flag.
        /// </summary>
        [JsonIgnore]
        public override string ClientId
        {
            get
            {
                if (!GlobalVars.SpecialSettings.KeetaTest)
                {
                    return "<KEETA_CLIENT_ID>";
                }

                return "<KEETA_TEST_CLIENT_ID>";
            }
        }

        /// <summary>
        /// Same rule as ClientId: chosen on each read by KeetaTest and kept out of the JSON.
        /// </summary>
        [JsonIgnore]
        public override string ClientSecret
        {
            get
            {
                if (!GlobalVars.SpecialSettings.KeetaTest)
                {
                    return "<KEETA_CLIENT_SECRET>";
                }

                return "<KEETA_TEST_CLIENT_SECRET>";
            }
        }

        /// <summary>
        /// The fixed endpoints are also get-only and JsonIgnore, so stored JSON has no effect on
        /// them.
        /// </summary>
        [JsonIgnore]
        public override string BaseUrl => "https://open.mykeeta.com/api/open/opendelivery/v1/";

        [JsonIgnore]
        public override string TokenUrl => "https://open.mykeeta.com/api/open/opendelivery/oauth/token";

        [JsonIgnore]
        public override OpenDeliveryPlatform OpenDeliveryPlatform => OpenDeliveryPlatform.Keeta;

        /// <summary>
        /// Id, SecondaryId and Serialize below are Keeta's own (the class implements IConfig again
        /// so that they answer for it); the payment matches are the Open Delivery ones.
        /// </summary>
        new public string Id => "KeetaConfig";
        new public string SecondaryId { get; set; }

        /// <summary>
        /// Any exception from JsonConvert is swallowed and becomes an empty string, so callers must
        /// treat "" as a failed write.
        /// </summary>
        new public string Serialize()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false and leaves this instance untouched when the text is not valid JSON for
        /// KeetaConfig or parses to null. On success it overwrites the listed settings in place, so
        /// references that already hold this object see the new values.
        /// </summary>
        public override bool Deserialize(string objectString)
        {
            KeetaConfig configKeeta;

            try
            {
                configKeeta = JsonConvert.DeserializeObject<KeetaConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (configKeeta != null)
            {
                Active = configKeeta.Active;
                MerchantId = configKeeta.MerchantId;
                IsMerchantIdAlreadyAssociated = configKeeta.IsMerchantIdAlreadyAssociated;
                PaymentsMatch = configKeeta.PaymentsMatch;
                PriceLine = configKeeta.PriceLine;
                BeepOnNewOrder = configKeeta.BeepOnNewOrder;
                CustomSoundInfo = configKeeta.CustomSoundInfo;
                AutoAccept = configKeeta.AutoAccept;
                PrintScontaInAutoAccept = configKeeta.PrintScontaInAutoAccept;
                UpdateObjectsId = configKeeta.UpdateObjectsId;

                // Stored JSON without PaymentsMatch, or with null there, would leave the list
                // null. An empty list lets later code enumerate it without a null check.
                if (PaymentsMatch == null)
                {
                    PaymentsMatch = new List<OpenDeliveryPaymentMatch>();
                }

                return true;
            }

            return false;
        }
    }
}
