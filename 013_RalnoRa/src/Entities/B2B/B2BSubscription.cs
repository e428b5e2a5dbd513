/*
 * Describes a B2B subscription by VAT number and entity key, with state and timestamps.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities.B2B
{
    public class B2BSubscription
    {
        private string _vat;

        public string Vat
        {
            get => _vat;
            // Null is kept as null instead of being passed to GetAlphaNumeric.
            set => _vat = value != null ? value.GetAlphaNumeric() : null;
        }

        public string KeyId { get; set; }

        public bool IsValid
        {
            // Also requires KeyId to be present in the global entity dictionary.
            get { return !string.IsNullOrEmpty(Vat) && !string.IsNullOrEmpty(KeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(KeyId); }
        }
        
        public B2BSubscriptionState SubscriptionState { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
    }
}
