using System;
using System.Globalization;

namespace RalnoRa.Entities
{
    public partial class XConfigMisc
    {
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
        /// Closed cards of every series may be reopened at the card terminal (a series may allow
        /// it on its own).
        /// </summary>
        public bool AllowCardReactivationOnDiscoP { get; set; }
    }
}
