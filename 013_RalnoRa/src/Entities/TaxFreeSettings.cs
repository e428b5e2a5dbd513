using System;
using Newtonsoft.Json;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The company's tax free setup: how VAT is handled (<see cref="TransactionType"/>), the
    /// exemption tax and surety item the exempt modes use, the refund share and refunding company,
    /// and where the tax free XML files are written. Stored as JSON through IConfig. The settings
    /// of an external tax free provider ride along in memory only.
    /// </summary>
    public class TaxFreeSettings : IConfig
    {
        public TaxFreeTransactionType TransactionType { get; set; } = TaxFreeTransactionType.None;

        /// <summary>Tax free documents can be issued.</summary>
        [JsonIgnore]
        public bool IsActive => TransactionType != TaxFreeTransactionType.None;

        /// <summary>Classification of the items that carry none of their own; NotElegible makes the lines be checked one by one.</summary>
        public TaxFreeClassification GeneralTaxFreeClassification { get; set; }

        /// <summary>Folder the tax free XML files are written to.</summary>
        public string DefaultFilePath { get; set; } = string.Empty;

        /// <summary>Tax number of the company that refunds the VAT (blank: this company).</summary>
        public string RefundableCompany { get; set; } = string.Empty;

        /// <summary>Share of the VAT refunded, in percent (0: all of it).</summary>
        public decimal RefundablePercentage { get; set; }

        /// <summary>Exemption tax used by the exempt modes; -1 or 0 when none is set.</summary>
        public int VatExemptTaxId { get; set; } = -1;

        /// <summary>Item whose line carries the VAT surety in the surety mode.</summary>
        public string SuretyItemKeyId { get; set; } = string.Empty;

        /// <summary>An external provider's own settings, loaded on first use; never stored with these.</summary>
        [JsonIgnore]
        public IConfig ProviderSettings { get; set; }

        public string Id => "TaxFreeSettings";

        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>Copies the stored values onto this instance; false (values unchanged) when the text cannot be read.</summary>
        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;

            TaxFreeSettings stored;
            try
            {
                stored = JsonConvert.DeserializeObject<TaxFreeSettings>(objectString);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }

            if (stored == null)
                return false;

            TransactionType = stored.TransactionType;
            GeneralTaxFreeClassification = stored.GeneralTaxFreeClassification;
            DefaultFilePath = stored.DefaultFilePath;
            RefundableCompany = stored.RefundableCompany;
            RefundablePercentage = stored.RefundablePercentage;
            VatExemptTaxId = stored.VatExemptTaxId;
            SuretyItemKeyId = stored.SuretyItemKeyId;
            return true;
        }

        /// <summary>
        /// Takes every setting of other (the settings saved elsewhere), provider settings included.
        /// </summary>
        public void UpdateFrom(TaxFreeSettings other)
        {
            if (other == null)
                return;
            TransactionType = other.TransactionType;
            GeneralTaxFreeClassification = other.GeneralTaxFreeClassification;
            DefaultFilePath = other.DefaultFilePath;
            RefundableCompany = other.RefundableCompany;
            RefundablePercentage = other.RefundablePercentage;
            VatExemptTaxId = other.VatExemptTaxId;
            SuretyItemKeyId = other.SuretyItemKeyId;
            ProviderSettings = other.ProviderSettings;
        }
    }
}
