using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of documentsheaders: the stored form of a document header, beside DocumentBodyBE for
    /// its lines. FromItemTransaction fills it from a document; SalesDocumentProvider's
    /// BuildFromOldEntities turns it back into one.
    /// </summary>
    public class DocumentHeaderBE
    {
        public DocumentHeaderBE()
        {
            Guid = Guid.NewGuid();
            EntityKeyId = "0";
            CurrencyId = 1;
            CurrencyRate = 1;
            // Prices include tax unless the document says otherwise, as the column's default.
            HasTaxIncludedPrices = true;
            InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
        }

        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int DocumentTypeId { get; set; }
        public int SerieId { get; set; }
        public int Number { get; set; }
        public string DocumentKeyId { get; set; }
        public string InvoiceType { get; set; }
        public string DocumentTypeDescriptionHolder { get; set; }
        public string DocumentSeriesId { get; set; }
        public string ATCUD { get; set; }

        public int Terminal { get; set; }
        public int Session { get; set; }
        public int Shift { get; set; }
        public int NumDocCX { get; set; }
        public int IdShop { get; set; }
        public int SaleZoneAreaObjectId { get; set; }
        public int NumberPersons { get; set; }
        public int TotalCustomers { get; set; }
        public int NumberCopies { get; set; }
        public bool DocumentCopy { get; set; }

        public DateTime CreationDate { get; set; }
        /// <summary>The creation day as text, the column the POS's document lists show (as DocumentBodyBE's).</summary>
        public string CreationDateDate => CreationDate.ToString("yyyy-MM-dd");
        /// <summary>The creation time as text, beside CreationDateDate (as DocumentBodyBE's).</summary>
        public string CreationDateHour => CreationDate.ToString("HH:mm:ss");
        public int CreationUserId { get; set; }
        public DateTime CloseDate { get; set; }
        public int CloseUserId { get; set; }
        public bool Closed { get; set; }
        public DateTime OsDate { get; set; }
        public DateTime SyncStamp { get; set; }
        public bool Deleted { get; set; }
        public string StatusReason { get; set; }
        public string EmissionReason { get; set; }

        public string EntityKeyId { get; set; }
        public string EntityDescription { get; set; }
        public string EntityVat { get; set; }
        public string EntityAddress { get; set; }
        public string EntityPostalCode { get; set; }
        public string EntityCity { get; set; }
        public string EntityState { get; set; }
        public string EntityCountry { get; set; }
        public int EntityAddressId { get; set; }
        public string ClientVat { get; set; }
        public int PublicRelationsId { get; set; }
        public string EACCode { get; set; }

        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        private DocumentCurrencyBE _originalCurrency;

        /// <summary>The document's currency: the one it was made in, else (a header read back) the program's currency of CurrencyId, as its lines find it.</summary>
        public DocumentCurrencyBE OriginalCurrency
        {
            get { return _originalCurrency ?? GlobalVars.GlobalCurrencyList?.FirstOrDefault(x => x.Id == CurrencyId); }
            set { _originalCurrency = value; }
        }
        public string OriginalCurrencyKeyId { get; set; }
        public bool HasTaxIncludedPrices { get; set; }

        /// <summary>
        /// The header discount as text (its total percentage), and its three cascaded parts.
        /// </summary>
        public string Discount { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountPercent1 { get; set; }
        public decimal DiscountPercent2 { get; set; }
        public decimal DiscountPercent3 { get; set; }
        public decimal PaymentDivisionDiscount { get; set; }
        public decimal LineDiscountAmount { get; set; }
        public decimal TotalDiscounts { get; set; }
        public decimal LoyaltyDiscountAmount { get; set; }

        public decimal TotalIncome { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal TotalNetAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public decimal Total { get; set; }
        public decimal TotalServiceTax { get; set; }
        public decimal HoldingTaxValue { get; set; }
        public decimal TotalHoldingTaxes { get; set; }
        public decimal RoundValue { get; set; }
        public decimal AdvancementAmount { get; set; }
        public decimal Points { get; set; }

        public int PaymentType { get; set; }
        public int PaymentModeId { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime DueDate { get; set; }
        public decimal DueValue { get; set; }
        public List<InvoicePaymentDetailsBE> InvoicePaymentDetailsList { get; set; }
        public MBReference MBReference { get; set; }

        public int CashierFlow { get; set; }
        public int CheckingAccountFlow { get; set; }
        public int TaxRegionId { get; set; }
        public int CashRegime { get; set; }

        public string Obs { get; set; }
        public string DocReference { get; set; }
        public string ExtraDocReference { get; set; }
        public string SubTotalReference { get; set; }
        public string SourceBilling { get; set; }
        public string InvoiceStatus { get; set; }
        public string ATDocCodeId { get; set; }

        /// <summary>The row's check mark in the transport documents list (the documents acted on).</summary>
        public bool SignedToPayHolder { get; set; }
        public string CarrierDescription { get; set; }
        public string LoadPlaceDescription { get; set; }
        public DateTime LoadPlaceDate { get; set; }
        public string UnloadPlaceDescription { get; set; }
        public DateTime UnloadPlaceDate { get; set; }

        public string SignatureHashPT { get; set; }
        public string SignatureStampPT { get; set; }
        public int SignatureVersionPT { get; set; }
        public string CheckSum { get; set; }

        public string SatAccessKeyHolder { get; set; }
        public string SatQrcodeHolder { get; set; }
        public string NFCeReceiptNumberHolder { get; set; }
        public NFCeStatus NFCeStatusHolder { get; set; }

        /// <summary>The NFC-e state as the POS's lists show it (as BRExtractBE.StatusHolder).</summary>
        public string NFCeStatusStringHolder
        {
            get
            {
                switch (NFCeStatusHolder)
                {
                    case NFCeStatus.None: return "Não gerada";
                    case NFCeStatus.Pending: return "Pendente";
                    case NFCeStatus.Contingency: return "Contingência";
                    case NFCeStatus.Sent: return "Autorizado";
                    case NFCeStatus.Canceled: return "Anulado";
                    case NFCeStatus.Archived: return "Arquivado";
                    case NFCeStatus.ArchivedError: return "Arquivado (Erro)";
                    case NFCeStatus.Denied: return "Não autorizado";
                    default: return "Desconhecido";
                }
            }
        }

        /// <summary>
        /// The documents this one refers to (credit note to invoice, receipt to invoices...), as the
        /// printers and the second copy list them.
        /// </summary>
        public List<DocumentsRelationsBE> RelationDocumentsList { get; set; } = new List<DocumentsRelationsBE>();

        /// <summary>
        /// The payment type of PaymentType, when the caller has loaded it.
        /// </summary>
        public PaymentTypeBE PaymentTypeEntity { get; set; }

        /// <summary>
        /// The payment mode (due days) of PaymentModeId; a document saved without one (0) has mode 1, as the sales
        /// manager gives a customer without a default mode.
        /// </summary>
        public PaymentModeBE PaymentModeEntity
        {
            get
            {
                int id = PaymentModeId == 0 ? 1 : PaymentModeId;
                return GlobalVars.GlobalListPaymentMode != null ? GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == id) : new Data.PaymentModeProvider().Get(id);
            }
        }

        /// <summary>
        /// The change given back: the change payment lines are stored negative.
        /// </summary>
        public decimal Change => Math.Abs(InvoicePaymentDetailsList?.Where(x => x.IsChange).Sum(x => x.Total) ?? 0m);

        /// <summary>
        /// The tip left with the payment, carried on the payment lines.
        /// </summary>
        public decimal TipValue => InvoicePaymentDetailsList?.Sum(x => x.TipValue) ?? 0m;

        /// <summary>
        /// The payment lines of the document.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetInvoicePaymentDetails => InvoicePaymentDetailsList;

        /// <summary>
        /// Ticked in a selection grid (the documents the user chose).
        /// </summary>
        public bool Signed { get; set; }

        public string OriginalCurrencySymbol => OriginalCurrency?.Symbol ?? GlobalVars.GlobalCurrencyList?.FirstOrDefault(x => x.Id == CurrencyId)?.Symbol;

        /// <summary>
        /// The program's own currency, in which the totals are kept.
        /// </summary>
        public string ActualCurrencySymbol => GlobalVars.GlobalActualCurrency?.Symbol;

        public string ActualCurrencyKeyId => GlobalVars.GlobalActualCurrency?.KeyId;

        /// <summary>
        /// The total in the program's currency as text, with that currency's decimal places.
        /// </summary>
        public string ActualCurrencyTotal => Math.Round(Total, GlobalVars.GlobalActualCurrency?.DecimalPlaces ?? 2, MidpointRounding.AwayFromZero).ToString();

        /// <summary>The total as text in the program's currency mask (as DocumentBodyBE's).</summary>
        public string StringTotal => string.Format("{0:" + GlobalVars.GlobalActualCurrency?.MaskCurrency(false, false) + "}", Total);

        public string DueValueString => DueValue.ToString("0.00");

        /// <summary>
        /// The customer's phone or card by which a loyalty programme knows the buyer.
        /// </summary>
        public string LoyaltyCustomerIdentifier { get; set; }

        /// <summary>
        /// The service charge percentage and the total without it, set where the service charge is added.
        /// </summary>
        public decimal ServiceTaxPercentageHolder { get; set; }
        public decimal TotalWithoutServiceTaxHolder { get; set; }

        /// <summary>
        /// Brazil: the approximate taxes line (Law 12.741), the SAT device and CF-e numbers, and the
        /// fiscal document (NFC-e or SAT) issued for this sale.
        /// </summary>
        public string Law12741Holder { get; set; }
        public string SatNumberHolder { get; set; }
        public string SatNCFeHolder { get; set; }
        public Brazil.BRFiscalDocumentInfo BrFiscalDocumentInfo { get; set; }

        public bool IsNFe => GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == DocumentTypeId)?.IsNFe ?? false;

        /// <summary>
        /// A document that replaces one issued by hand (series source M) prints the legal expression
        /// in place of the signature.
        /// </summary>
        public bool PrintLegalExpression()
        {
            return SourceBilling == ((int)Utils.SourceBilling.M).ToString() || SourceBilling == Utils.SourceBilling.M.ToString();
        }

        /// <summary>
        /// The tip suggested on the bill: the configured percentage of the total.
        /// </summary>
        public decimal GetSuggestedTipValue()
        {
            decimal percent = GlobalVars.GlobalXConfigBE?.OtherConfigurations?.SuggestedTipPercent ?? 0m;
            return Math.Round(Total * percent / 100m, GlobalVars.GlobalActualCurrency?.DecimalPlaces ?? 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// External document key, stored in DocReference as its concatenated string.
        /// </summary>
        public ExternalDocumentPrimaryKey ExternalDocumentPrimaryKey
        {
            get => new ExternalDocumentPrimaryKey { ConcatenatedString = DocReference };
            set => DocReference = value.ConcatenatedString;
        }

        /// <summary>
        /// "KEY series/number", e.g. "FT 1/25".
        /// </summary>
        public string DocumentIdentifier => Entities.DocumentIdentifier.GenerateIdentifier(DocumentKeyId, SerieId, Number);

        /// <summary>
        /// The entity of a purchase document is a supplier.
        /// </summary>
        public bool EntityIsSupplier()
        {
            var type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == DocumentTypeId);
            return type != null && type.DocumentType == (int)EDocumentType.Purchase;
        }

        /// <summary>
        /// Fills the row from a document, the reverse of SalesDocumentProvider.BuildFromOldEntities.
        /// </summary>
        public void FromItemTransaction(ItemTransactionDocument document)
        {
            Guid = document.Guid;
            DocumentTypeId = document.Type;
            SerieId = document.Series;
            Number = document.Number;
            DocumentKeyId = document.DocumentKeyId;
            InvoiceType = document.InvoiceType;
            DocumentSeriesId = document.DocumentSeriesId;
            Session = document.CashierAccountSessionId;
            SaleZoneAreaObjectId = document.Table;
            NumberCopies = document.NumbersCopies;

            CreationDate = document.CreateDate;
            // Closed when created, as its lines (DocumentBodyBE.ClosedDate) and the POS's own headers are.
            CloseDate = document.CreateDate;
            CreationUserId = document.SalesManId;
            CloseUserId = document.CloseUserId;
            Closed = document.Closed;
            OsDate = document.OsDate;
            SyncStamp = document.LastChange;
            Deleted = document.Deleted;
            StatusReason = document.StatusReason;
            EmissionReason = document.EmissionReason;

            var account = document.Account;
            EntityKeyId = account?.KeyId ?? "0";
            EntityDescription = account?.Name;
            EntityVat = document.Entity?.Vat;
            EntityAddressId = document.EntityAddressId;
            ClientVat = document.ClientVat;
            if (document.Address != null) {
                EntityAddress = document.Address.Line1;
                EntityPostalCode = document.Address.PostalCode;
                EntityCity = document.Address.City;
                EntityState = document.Address.StateOrProvince;
                EntityCountry = document.Address.Country;
            } else if (document.Entity != null) {
                EntityAddress = document.Entity.Address;
                EntityPostalCode = document.Entity.PostalCode;
                EntityCity = document.Entity.City;
                EntityState = document.Entity.State;
                EntityCountry = document.Entity.Country;
            }

            if (document.Currency != null) {
                CurrencyId = document.Currency.Id;
                CurrencyRate = document.Currency.EuroConvertionRate;
                OriginalCurrency = document.Currency;
                OriginalCurrencyKeyId = document.Currency.KeyId;
            }
            HasTaxIncludedPrices = document.HasTaxIncludedPrices;

            var discount = document.HeaderDiscountPercentage;
            DiscountPercent1 = discount.Percentage1;
            DiscountPercent2 = discount.Percentage2;
            DiscountPercent3 = discount.Percentage3;
            DiscountValue = discount.TotalPercentage;
            Discount = discount.TotalPercentage.ToString();
            LineDiscountAmount = document.LineDiscountAmount;
            TotalDiscounts = document.TotalDiscountAmount;
            LoyaltyDiscountAmount = document.LoyaltyDiscountAmount;

            TotalIncome = document.TotalIncome;
            TotalTaxes = document.TotalTaxes;
            TotalNetAmount = document.TotalNetAmount;
            TotalTaxAmount = document.TotalTaxAmount;
            Total = document.TotalAmount;
            TotalServiceTax = document.TotalServiceTax;
            HoldingTaxValue = document.HoldingTaxPercentage;
            TotalHoldingTaxes = document.HoldingTaxAmount;
            RoundValue = document.RoundValue;
            AdvancementAmount = document.AdvancementAmount;
            Points = document.Points;

            PaymentType = document.PaymentType?.Id ?? 0;
            PaymentModeId = document.PaymentMode?.Id ?? 0;
            PaidAmount = document.PaidAmount;
            DueDate = document.DueDate;
            DueValue = document.DueValue;
            InvoicePaymentDetailsList = document.PaymentDetails ?? new List<InvoicePaymentDetailsBE>();

            CashierFlow = document.CashierFlow;
            CheckingAccountFlow = document.CheckingAccountFlow;
            TaxRegionId = document.TaxRegion?.Id ?? 0;
            CashRegime = document.SeriesEntity?.CashRegime ?? 0;
            SourceBilling = document.SeriesEntity?.SourceBilling.ToString();

            Obs = document.Observation;
            DocReference = document.ExternalDocumentPrimaryKey.ConcatenatedString;
            ExtraDocReference = document.ExtraDocReference;
            ATDocCodeId = document.ATDocCodeId;
            CarrierDescription = document.CarrierDescription;
            LoadPlaceDescription = document.LoadPlace == null ? string.Empty : FunctionValidation.SetAddress(document.LoadPlace);
            LoadPlaceDate = document.LoadPlaceDate;
            UnloadPlaceDescription = document.UnloadPlace == null ? string.Empty : FunctionValidation.SetAddress(document.UnloadPlace);
            UnloadPlaceDate = document.UnloadPlaceDate;

            SignatureHashPT = document.SignatureHashPT;
            SignatureStampPT = document.SignatureStampPT;
            SignatureVersionPT = document.SignatureVersionPT;
            CheckSum = document.CheckSum;
        }
    }
}
