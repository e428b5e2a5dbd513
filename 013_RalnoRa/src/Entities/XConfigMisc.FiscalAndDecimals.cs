using System;
using System.Globalization;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class XConfigMisc
    {
        /// <summary>The back office hides its sales documents tab.</summary>
        public bool HideSalesMenu { get; set; }

        /// <summary>The installation's key to the Bing Maps geocoding of addresses (BingMaps).</summary>
        public string BingMapsApiKey { get; set; }

        /// <summary>
        /// Decimal places of quantities on sales, purchase and stock documents.
        /// </summary>
        public int SalesQuantityDecimalsPlaces { get; set; } = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;

        public int PurchaseQuantityDecimalsPlaces { get; set; } = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;

        public int StockQuantityDecimalsPlaces { get; set; } = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;

        /// <summary>
        /// Document type, series and payment type of advance documents.
        /// </summary>
        public AdvancementFunctionSettings AdvancementFunctionSettings { get; set; } = new AdvancementFunctionSettings();

        /// <summary>
        /// Creating unknown items from imported lines, and the model they are built from.
        /// </summary>
        public ItemAutoCreationSettings ItemAutoCreationSettings { get; set; } = new ItemAutoCreationSettings();

        /// <summary>
        /// The advanced options that are on (see FlagSettingsManager).
        /// </summary>
        public AdvancedFlags AdvancedFlags { get; set; }

        /// <summary>
        /// Key of the document type that consumes item contracts.
        /// </summary>
        public string ItemContractDocumentType { get; set; }

        /// <summary>
        /// Minimum service net amount from which holding tax is withheld.
        /// </summary>
        public decimal HoldingTaxLimit { get; set; }

        /// <summary>
        /// Date of the last SAF-T submitted to the tax authority.
        /// </summary>
        public DateTime LastSaftSubmissionDate { get; set; }

        /// <summary>
        /// Minutes added to the document date to get the load date of shipments.
        /// </summary>
        public int LoadDateAdditionMinutes { get; set; }

        public bool PrintQRCode { get; set; }

        public int DefaultXDOrdersPort { get; set; }

        /// <summary>
        /// Percentage of the total suggested as a tip on the bill, the change screen and the second
        /// screen (0: no suggestion).
        /// </summary>
        public decimal SuggestedTipPercent { get; set; }

        /// <summary>
        /// The door terminal of a night club may activate cards again once they are paid.
        /// </summary>
        public bool AllowCardReactivationOnDiscoP { get; set; }

        /// <summary>
        /// Angola: the VAT regime of the business, the deductible VAT percentage, and whether the
        /// year goes into the document identifiers.
        /// </summary>
        public AOTaxRegime AOTaxRegime { get; set; }

        /// <summary>
        /// Angola: the VAT regime as printed on the documents.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string TaxRegimePrintMessage => AOTaxRegime.GetEnumDisplayName();

        public decimal DeductibleTax { get; set; }

        public bool AO_IncludeYearInDocIdentifiers { get; set; }

        /// <summary>
        /// The chosen Multibanco reference service (ServiceId of GlobalVars.GlobalListMBReferenceService).
        /// </summary>
        public string MBReferenceServiceId { get; set; }

        /// <summary>
        /// The chosen online shop client (its ServiceId).
        /// </summary>
        public string OnlineShopId { get; set; }

        /// <summary>
        /// Script run to build the day-close e-mail.
        /// </summary>
        public string EmailDayCloseScriptFilePath { get; set; }

        /// <summary>
        /// Portugal: the series identification code (ATCUD) is mandatory from SeriesIdentificationCodeDate.
        /// </summary>
        public bool MandatorySeriesIdentificationCode { get; set; }

        public DateTime SeriesIdentificationCodeDate { get; set; }
    }
}
