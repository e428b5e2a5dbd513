using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// A receipt (customers, nature "RE") or a payment to a supplier ("PF") being made: the entity's
    /// pending documents are its lines, each paid with its PaidAmount; the receipt takes the next
    /// number of its type and series and is stored by ReceiptDocumentProvider, which settles the
    /// documents and moves the entity's account.
    /// </summary>
    public class ReceiptDocumentManager : DocumentManager
    {
        private readonly string _natureId;

        public ReceiptDocumentManager(string natureId) : this(Db.CurrentDatabase, natureId)
        {
        }

        public ReceiptDocumentManager(DbUniversal context, string natureId) : base(EDocumentType.CheckingAccount)
        {
            DbContext = context;
            _natureId = natureId;
        }

        public DbUniversal DbContext { get; set; }

        /// <summary>Set by callers that report what failed themselves (the manager shows no message).</summary>
        public bool SilentMode { get; set; }

        public ReceiptDocument CurrentDocument { get; set; }

        /// <summary>The receipt types of the manager's nature.</summary>
        public List<XConfigDocumentsTypesBE> ReceiptDocuments
        {
            get { return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => string.Equals(x.InvoiceType, _natureId, StringComparison.InvariantCultureIgnoreCase)).ToList(); }
        }

        /// <summary>A new receipt of the nature's default type and series, dated now.</summary>
        public override bool Init()
        {
            CurrentDocument = new ReceiptDocument();
            CommonStructures.DocumentPrimaryKey key = GetDefaultDocumentKey(_natureId);
            SetSeries(key.Series);
            return SetType(key.Type);
        }

        /// <summary>The salesman is the user working, the currency the current one.</summary>
        public void SetDocDefaultconfig()
        {
            SetDefaultSalesman();
            CurrentDocument.Currency = GlobalVars.GlobalActualCurrency;
            CurrentDocument.DiscountOnNetAmount = GlobalVars.GlobalXConfigBE != null && GlobalVars.GlobalXConfigBE.OtherConfigurations.DiscountOnNetAmount;
        }

        public void SetDefaultSalesman()
        {
            SetSalesmanId(SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id : GlobalVars.GlobalEmployeeNumber);
        }

        public bool SetSalesmanId(int salesmanId)
        {
            CurrentDocument.SalesManId = salesmanId;
            CurrentDocument.Salesman = GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == salesmanId);
            return true;
        }

        public override bool SetType(int type)
        {
            XConfigDocumentsTypesBE typeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == type);
            if (typeEntity == null)
                return false;
            CurrentDocument.Type = type;
            CurrentDocument.TypeEntity = typeEntity;
            return true;
        }

        public override bool SetSeries(int series)
        {
            XConfigDocumentsSeriesBE seriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == series);
            if (seriesEntity == null)
                return false;
            CurrentDocument.Series = series;
            CurrentDocument.SeriesEntity = seriesEntity;
            return true;
        }

        /// <summary>Opens the stored receipt of the current type and series with this number; false when there is none.</summary>
        public override bool SetNumber(int number)
        {
            ReceiptDocument stored = new ReceiptDocumentProvider(DbContext).Get(CurrentDocument.Type, CurrentDocument.Series, number);
            if (stored == null)
                return false;
            CurrentDocument = stored;
            return true;
        }

        public override bool SetAccount(Account account)
        {
            CurrentDocument.Account = account;
            return true;
        }

        /// <summary>
        /// The receipt's entity; its pending documents become the lines (nothing paid yet) when asked,
        /// and its primary address the receipt's.
        /// </summary>
        public bool SetCustomer(Entity customer, bool loadPendingDocuments, bool setAddress)
        {
            if (customer == null)
                return false;
            CurrentDocument.Entity = customer;
            if (loadPendingDocuments)
            {
                List<ReceiptBodyBE> pending = new ReceiptDocumentProvider(DbContext).GetAllPendingDocuments(customer.KeyId, CurrentDocument.TypeEntity);
                SetDocumentDetails(pending.Select(x => new ReceiptDocumentDetail
                {
                    Guid = Guid.NewGuid(), InvoiceGuid = x.InvoiceGuid, Document = new DocumentIdentifier(x.DocumentTypeId, x.SerieId, x.Number),
                    DocumentTypeDescription = x.DocumentTypeDescription, ExtraDocReference = x.ExtraDocReference, DocumentObs = x.DocumentObs ?? string.Empty,
                    CreationDate = x.CreationDate, DueDate = x.DueDate, Total = x.Total, DueValue = x.DueValue, HoldingTaxAmount = x.TotalHoldingTaxes
                }).ToList());
            }
            if (setAddress)
            {
                EntityAddress address = customer.AllAddressList?.FirstOrDefault(x => x.PrimaryAddress) ?? customer.AllAddressList?.FirstOrDefault();
                if (address != null)
                    SetAddress(new Address { Line1 = address.AddressLine1, Line2 = address.AddressLine2, PostalCode = address.PostalCode, City = address.City, StateOrProvince = address.State, Country = address.Country });
            }
            return true;
        }

        public void SetDocumentDetails(List<ReceiptDocumentDetail> details)
        {
            CurrentDocument.Details = details ?? new List<ReceiptDocumentDetail>();
        }

        public void SetAddress(Address address)
        {
            CurrentDocument.Address = address;
        }

        /// <summary>The receipt is paid whole by the payment type (used when it has no payment lines).</summary>
        public void SetPaymentType(PaymentTypeBE paymentType)
        {
            CurrentDocument.PaymentType = paymentType;
        }

        /// <summary>The line the receipt screen works on (what SetMarkedForPaymentFlag and SetDetailAmountToPay change).</summary>
        public ReceiptDocumentDetail CurrentDetail { get; set; }

        /// <summary>The current line paid whole (what it owes) or not at all; the totals follow.</summary>
        public void SetMarkedForPaymentFlag(bool marked)
        {
            if (CurrentDetail == null)
                return;
            CurrentDetail.MarkedForPayment = marked;
            CurrentDetail.PaidAmount = marked ? CurrentDetail.DueValue : 0;
            Calculate();
        }

        /// <summary>The current line paid with the amount typed in; it is marked while something is paid.</summary>
        public void SetDetailAmountToPay(decimal amount)
        {
            if (CurrentDetail == null)
                return;
            CurrentDetail.PaidAmount = amount;
            CurrentDetail.MarkedForPayment = amount != 0;
            Calculate();
        }

        /// <summary>
        /// A line's paid amount split into net and tax in the proportion of the document's own
        /// (its taxes over its total); marked while something is paid; the receipt's totals follow
        /// when asked.
        /// </summary>
        public void UpdateDetailTotals(ReceiptDocumentDetail detail, bool calculate)
        {
            if (detail == null)
                return;
            detail.MarkedForPayment = detail.PaidAmount != 0;
            decimal taxes = detail.TaxValues?.Sum(x => x.TaxAmount) ?? 0;
            detail.PaidTaxAmount = detail.Total != 0 ? Math.Round(taxes * detail.PaidAmount / detail.Total, 2, MidpointRounding.AwayFromZero) : 0;
            detail.PaidNetAmount = detail.PaidAmount - detail.PaidTaxAmount;
            if (calculate)
                Calculate();
        }

        /// <summary>
        /// The receipt pays this amount: its lines are paid in their order, each with what it owes
        /// up to what is left (lines that owe in the other sign add to what is left), the rest
        /// with nothing; the totals follow.
        /// </summary>
        public void SetTotalAmountToPay(decimal amount)
        {
            decimal left = amount;
            foreach (ReceiptDocumentDetail detail in CurrentDocument.Details)
            {
                decimal paid = detail.DueValue < 0 ? detail.DueValue : Math.Min(detail.DueValue, Math.Max(left, 0));
                detail.PaidAmount = paid;
                left -= paid;
                UpdateDetailTotals(detail, false);
            }
            Calculate();
        }

        public void SetOtherValues(decimal otherValues)
        {
            CurrentDocument.OtherValues = otherValues;
        }

        public void SetHeaderDiscountAmount(decimal discount)
        {
            CurrentDocument.DiscountValue = discount;
        }

        /// <summary>
        /// Total: what the lines are paid with; what is paid: that less the discount plus the other
        /// values.
        /// </summary>
        public override void Calculate()
        {
            CurrentDocument.TotalAmount = CurrentDocument.Details.Sum(x => x.PaidAmount);
            CurrentDocument.VirtualTotalAmount = CurrentDocument.TotalAmount - CurrentDocument.DiscountValue + CurrentDocument.OtherValues;
            CurrentDocument.PaidAmount = CurrentDocument.VirtualTotalAmount;
        }

        /// <summary>An entity, a type, a series and at least one document paid.</summary>
        public override bool Validate()
        {
            return CurrentDocument.Entity != null && CurrentDocument.TypeEntity != null && CurrentDocument.Series > 0 && CurrentDocument.Details.Any(x => x.PaidAmount != 0);
        }

        public override int GetNextNumber(int type, int series, out DateTime createDate)
        {
            return new SalesDocumentProvider(DbContext).GetNextNumber(series, type, out createDate);
        }

        /// <summary>
        /// Reserves the next number of the type and series and stores the receipt with the lines
        /// that are paid and its payments (one line of its payment type for the whole when it has
        /// none); the number is given back when it could not be stored.
        /// </summary>
        public override bool Save()
        {
            if (!Validate())
                return false;

            var counters = new DocumentCounterProvider(DbContext);
            counters.VerifyAndLockCounter(CurrentDocument.Type, CurrentDocument.Series);
            XConfigDocumentsCountersBE counter = counters.GetDocumentCounter(CurrentDocument, false);
            if (!counters.VerifyLockedIncrementedCounter(counter))
            {
                counters.UnlockCounter(CurrentDocument.Type, CurrentDocument.Series);
                throw new LicenseMismatchException("CheckSum failed.");
            }
            CurrentDocument.Number = counter.Counter;

            bool saved = false;
            try
            {
                saved = new ReceiptDocumentProvider(DbContext).Save(GetReceiptHeader(), true);
            }
            finally
            {
                if (saved)
                    counters.Save(counter, false);
                else
                {
                    if (counter.Counter == 1 && string.IsNullOrEmpty(counter.DocumentSeriesId))
                        counters.Delete(counter);
                    CurrentDocument.Number = 0;
                }
                counters.UnlockCounter(CurrentDocument.Type, CurrentDocument.Series);
            }
            return saved;
        }

        /// <summary>Stores how many copies of the receipt are printed.</summary>
        public bool UpdateNumberCopies()
        {
            CurrentDocument.NumbersCopies++;
            return new ReceiptDocumentProvider(DbContext).SetNumbersCopies(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number, CurrentDocument.NumbersCopies);
        }

        private ReceiptHeaderBE GetReceiptHeader()
        {
            ReceiptDocument receipt = CurrentDocument;
            Entity entity = receipt.Entity;
            DocumentCurrencyBE currency = receipt.Currency ?? GlobalVars.GlobalActualCurrency;
            List<InvoicePaymentDetailsBE> payments = receipt.PaymentDetails;
            if ((payments == null || payments.Count == 0) && receipt.PaymentType != null)
                payments = new List<InvoicePaymentDetailsBE>
                {
                    new InvoicePaymentDetailsBE
                    {
                        PaymentTypeId = receipt.PaymentType.Id, PaymentMechanism = receipt.PaymentType.PaymentMechanism, Total = receipt.VirtualTotalAmount,
                        CurrencyId = currency != null ? currency.Id : 1, CurrencyRate = currency != null ? currency.EuroConvertionRate : 1
                    }
                };

            return new ReceiptHeaderBE
            {
                Guid = receipt.Guid, DocumentTypeId = receipt.Type, SerieId = receipt.Series, Number = receipt.Number, ATCUD = receipt.ATCUD ?? "0",
                OsDate = DateTime.Now, CreationDate = receipt.CreateDate, CreationUserId = receipt.SalesManId > 0 ? receipt.SalesManId : GlobalVars.GlobalEmployeeNumber,
                Terminal = IniFile.Terminal, EntityKeyId = entity.KeyId, EntityDescription = entity.Name, EntityVat = entity.Vat, ClientVat = entity.Vat,
                EntityAddress = receipt.Address?.Line1, EntityPostalCode = receipt.Address?.PostalCode, EntityCity = receipt.Address?.City, EntityState = receipt.Address?.StateOrProvince,
                CurrencyId = currency != null ? currency.Id : 1, CurrencyRate = currency != null ? currency.EuroConvertionRate : 1,
                DiscountValue = receipt.DiscountValue, DiscountOnNetAmount = receipt.DiscountOnNetAmount, OtherValues = receipt.OtherValues,
                Total = receipt.VirtualTotalAmount, TotalIncome = receipt.VirtualTotalAmount, Obs = receipt.Obs ?? string.Empty,
                InvoiceTypeHolder = receipt.TypeEntity.InvoiceType, DocumentTypeShortDescriptionHolder = receipt.TypeEntity.KeyId,
                ReceiptBodyList = receipt.Details.Where(x => x.PaidAmount != 0).Select(x => new ReceiptBodyBE
                {
                    Guid = x.Guid, InvoiceGuid = x.InvoiceGuid, DocumentTypeId = x.Document.Type, SerieId = x.Document.Series, Number = x.Document.Number,
                    DocumentTypeDescription = x.DocumentTypeDescription, ExtraDocReference = x.ExtraDocReference ?? string.Empty, DocumentObs = x.DocumentObs ?? string.Empty,
                    CreationDate = x.CreationDate, DueDate = x.DueDate, CurrencyId = currency != null ? currency.Id : 1, CurrencyRate = currency != null ? currency.EuroConvertionRate : 1,
                    Total = x.Total, DueValue = x.DueValue, NetAmount = x.PaidAmount, TotalIncome = x.PaidAmount, TotalHoldingTaxes = x.PaidHoldingTaxAmount,
                    ReceiptTaxDetailList = new List<ReceiptTaxDetailBE>()
                }).ToList(),
                ReceiptPaymentDetailList = new ReceiptDocumentProvider(DbContext).BuilFromInvoicePaymentDetails(payments, receipt.Guid)
            };
        }
    }
}
