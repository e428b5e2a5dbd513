/*
 * Holds the AnotaAi integration settings and moves them to and from JSON. Deserialize parses into
 * a temporary instance and copies each field into this one. It then normalizes payment matches:
 * null brands become empty strings, a null list becomes an empty list, and an empty list turns
 * Active off. When parsing throws or yields null, it returns false and leaves the current values
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiConfig : IConfig
    {
        public bool Active { get; set; }
        public string Token { get; set; }
        public bool AutoAccept { get; set; }
        public List<AnotaAiPaymentMatch> PaymentsMatch { get; set; }
        public bool BeepOnNewOrder { get; set; }
        public MediaProcessInfo CustomSoundInfo { get; set; }
        public bool PrintScontaInAutoAccept { get; set; }
        public string BaseUrl { get; set; } = "https://api-parceiros.anota.ai/";

        public AnotaAiConfig()
        {
            // Starts with an empty list, so a new config has a non-null PaymentsMatch before any
            // load.
            PaymentsMatch = new List<AnotaAiPaymentMatch>();
        }

        public bool Deserialize(string objectString)
        {
            AnotaAiConfig anotaAiConfig;
            try
            {
                anotaAiConfig = JsonConvert.DeserializeObject<AnotaAiConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (anotaAiConfig != null)
            {
                Active = anotaAiConfig.Active;
                Token = anotaAiConfig.Token;
                PaymentsMatch = anotaAiConfig.PaymentsMatch;
                // An empty brand is what AnotaAiPaymentMatchConfig stores and checks for the "any
                // brand" choice, so null brands are read back as that choice.
                PaymentsMatch?.ForEach(paymentMatch =>
                {
                    if (paymentMatch.PaymentBrand == null) paymentMatch.PaymentBrand = "";
                });
                BeepOnNewOrder = anotaAiConfig.BeepOnNewOrder;
                CustomSoundInfo = anotaAiConfig.CustomSoundInfo;
                AutoAccept = anotaAiConfig.AutoAccept;
                PrintScontaInAutoAccept = anotaAiConfig.PrintScontaInAutoAccept;
                // A missing baseUrl key keeps the initializer default in the parsed instance, but
                // an explicit null overwrites it with null.
                BaseUrl = anotaAiConfig.BaseUrl;
                if (PaymentsMatch == null) PaymentsMatch = new List<AnotaAiPaymentMatch>();
                if (!PaymentsMatch.Any()) Active = false;

                return true;
            }
            
            return false;
        }
        
        public string Serialize()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch
            {
                // A serialization failure yields an empty string instead of an exception.
                return "";
            }
        }
        
        public string Id => "AnotaAiConfig";
        public string SecondaryId { get; set; }
    }
}
