using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.EntityCreditLimit;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// The checks a sale, purchase or stock document must pass before it is saved: permissions,
    /// payment, lines and totals, series and billing source, fiscal rules of the client's country,
    /// the entity and its credit. A refusal throws <see cref="DocumentValidationException"/> with
    /// the reason; Validate returns false only when the user declines a question.
    /// </summary>
    public class ItemTransactionValidator
    {
        private const string FinalConsumerVat = "999999990";

        private readonly ItemTransactionDocument _document;
        private readonly ItemTransactionValidatorProperties _properties;
        private readonly DbUniversal _context;

        /// <summary>
        /// Asks the screen for a text, such as the emission reason of a credit or debit note.
        /// </summary>
        public static event EventHandler<TextInfoRequestEventArgs> RequestTextInfo;

        /// <summary>
        /// Asks the screen to pick one of the open global shipment documents.
        /// </summary>
        public static event EventHandler<ShipmentDocumentSelectionRequestEventArgs> RequestShipmentDocumentSelection;

        public ItemTransactionValidator(ItemTransactionDocument document, ItemTransactionValidatorProperties properties, DbUniversal context)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _properties = properties ?? new ItemTransactionValidatorProperties();
            _context = context;
        }

        private EDocumentType DocType => _document.TypeEntity == null ? EDocumentType.NotDefined : (EDocumentType)_document.TypeEntity.DocumentType;

        private bool IsSale => DocType == EDocumentType.Sales;

        #region Static checks

        /// <summary>
        /// True when the document moves stock in a direction that the batch or serial type covers:
        /// entry-and-exit types on any stock flow, entry types on ingoing documents and exit types
        /// on outgoing ones. Documents without stock flow, or that only reserve stock (order
        /// behaviour), never ask.
        /// </summary>
        public static bool CheckItemMovementType(ItemTransactionDocument document, ItemMovementType movementType)
        {
            if (document?.TypeEntity == null)
                return false;

            var type = document.TypeEntity;
            if (type.StockFlow == (int)StockFlow.none || type.StockBehaviour == (int)StockBehaviour.Order)
                return false;

            return movementType == ItemMovementType.EntryAndExit
                || (type.StockFlow == (int)StockFlow.ingoing && movementType == ItemMovementType.Entry)
                || (type.StockFlow == (int)StockFlow.outgoing && movementType == ItemMovementType.Exit);
        }

        /// <summary>
        /// The batch quantities a saved document already holds, by item, warehouse, attributes,
        /// stock-moving origin line and batch. Editing the document counts them as available
        /// again. Component lines count with their own item.
        /// </summary>
        public static Dictionary<BatchStockKey, decimal> GetOriginalDocumentBatches(ItemTransactionDocument document)
        {
            var batches = new Dictionary<BatchStockKey, decimal>(new BatchStockKeyComparer());
            if (document?.Details == null)
                return batches;

            foreach (SalesDocumentDetail detail in document.Details)
            {
                if (detail == null)
                    continue;

                Guid originBodyGuid = GetStockOriginBodyGuid(detail);
                AddBatches(batches, detail, originBodyGuid);

                if (detail.HasComponents)
                {
                    foreach (var component in detail.Components)
                        AddBatches(batches, component, originBodyGuid);
                }
            }

            return batches;
        }

        private static void AddBatches(Dictionary<BatchStockKey, decimal> batches, DocumentDetail detail, Guid originBodyGuid)
        {
            if (detail.Batches == null || detail.Batches.Count == 0)
                return;

            string attributeCode = detail.AttributesInfo != null
                ? ItemAttributeElement.GetKey(detail.AttributesInfo.Attributes)
                : string.Empty;

            foreach (var batch in detail.Batches)
            {
                var key = new BatchStockKey
                {
                    ItemKeyId = detail.ItemKeyId,
                    Warehouse = detail.OriginWarehouse,
                    AttributeKey = attributeCode,
                    OriginBodyGuid = originBodyGuid,
                    KeyId = batch.KeyId
                };

                batches.TryGetValue(key, out decimal quantity);
                batches[key] = quantity + batch.Quantity;
            }
        }

        /// <summary>
        /// The origin line whose document moved the stock this line takes: the first reference
        /// that has the line as destination, when the origin type moves stock and does not only
        /// reserve it. Otherwise Guid.Empty.
        /// </summary>
        private static Guid GetStockOriginBodyGuid(SalesDocumentDetail detail)
        {
            var reference = detail.DetailReferences?.FirstOrDefault(x => x.DestinationBodyGuid == detail.Guid
                && (x.RelationType == DocumentRelationType.ReferenceOrigin || x.RelationType == DocumentRelationType.Conversion));

            var originType = reference?.OriginDocIdentifier?.TypeEntity;
            if (originType != null && originType.StockBehaviour != (int)StockBehaviour.Order && originType.StockFlow != (int)StockFlow.none)
                return reference.OriginBodyGuid;

            return Guid.Empty;
        }

        /// <summary>
        /// A document needs at least one line, and one line that is not a comment, except the
        /// types that may go out empty (DI, NR).
        /// </summary>
        public static void ValidateItemCount(ItemTransactionDocument document)
        {
            string invoiceType = document.TypeEntity?.InvoiceType;
            if (invoiceType == "DI" || invoiceType == "NR")
                return;

            if (document.Details == null || document.Details.Count == 0)
                throw new DocumentValidationException(Language.Translate(34143));

            if (!document.Details.Any(x => x.Item == null || x.Item.ItemType != (int)ItemType.comment))
                throw new DocumentValidationException(Language.Translate(34144));
        }

        /// <summary>
        /// The header totals must equal the sums of the lines that count for them, to the cent.
        /// Tax-over-profit lines count through their child lines; eco-tax, return lines and
        /// cashier items sold outside a cashier document, which Calculate keeps out of the totals,
        /// are left out here too.
        /// </summary>
        public static void ValidateTotals(ItemTransactionDocument document)
        {
            decimal netAmount = 0, taxAmount = 0, amount = 0;

            foreach (SalesDocumentDetail detail in document.Details)
            {
                if (!CountsForTotals(document, detail))
                    continue;

                if (detail.Item.TaxOverProfit && detail.ChildDetails != null && detail.ChildDetails.Count > 0)
                {
                    foreach (var child in detail.ChildDetails)
                    {
                        netAmount += child.TotalNetAmount;
                        taxAmount += child.TotalTaxAmount;
                        amount += child.TotalAmount;
                    }
                }
                else
                {
                    netAmount += detail.TotalNetAmount;
                    taxAmount += detail.TotalTaxAmount;
                    amount += detail.TotalAmount;
                }
            }

            if (netAmount != document.TotalNetAmount || taxAmount != document.TotalTaxAmount || amount != document.TotalAmount)
                throw new DocumentValidationException(Language.Translate(34145));
        }

        private static bool CountsForTotals(ItemTransactionDocument document, SalesDocumentDetail detail)
        {
            if (detail.Item == null)
                return true;

            return detail.Item.ItemType != (int)ItemType.InsuranceDeductible
                && !detail.Item.IsInformativeEcoTax()
                && !detail.Item.IsUndeductableEcoTax()
                && !detail.IsReturn
                && !detail.CashierItemSoldWithoutCashierDocument(document);
        }

        /// <summary>
        /// A sale of an item that blocks sales below cost must not sell for less than its purchase
        /// net price. Quantity 3 at a purchase price of 10.00 needs a discounted net amount of at
        /// least 30.00. Lines offered at 100% discount, purchases and calls that switch the check
        /// off always pass.
        /// </summary>
        public static bool ValidateItemPrice(bool blockSalesBelowCostPrice, decimal purchaseNetPrice, decimal quantity,
            decimal discountedNetAmount, decimal discountPercentage, bool isSale, bool validateSalesBelowCostPrice)
        {
            if (!validateSalesBelowCostPrice || !isSale || !blockSalesBelowCostPrice)
                return true;

            if (quantity == 0 || discountPercentage >= 100)
                return true;

            return discountedNetAmount / quantity >= purchaseNetPrice;
        }

        /// <summary>
        /// Offers the open global shipment documents to the screen and returns the one picked, or
        /// null when there are none, nobody listens or the user cancels.
        /// </summary>
        public static ItemTransactionDocument RequestGlobalShipmentDocument(DbUniversal context)
        {
            var handler = RequestShipmentDocumentSelection;
            if (handler == null)
                return null;

            var documents = new SalesDocumentProvider(context).GetGlobalShipmentTransactions();
            if (documents == null || documents.Count == 0)
                return null;

            var args = new ShipmentDocumentSelectionRequestEventArgs(documents);
            handler(null, args);
            return args.Cancel ? null : args.SelectedDocument;
        }

        #endregion

        /// <summary>
        /// Runs every check. Returns false when the user declines a question (inactive payment
        /// type, zero prices, credit limit); throws <see cref="DocumentValidationException"/> when
        /// the document is refused.
        /// </summary>
        public bool Validate()
        {
            ValidatePermission();
            ValidateDocumentSetup();
            ValidateProgramLine();

            if (!ValidatePayment())
                return false;

            ValidateLines();
            ValidateItemCount(_document);
            ValidateTotals(_document);
            ValidateSeries();

            if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
            {
                if (!ValidatePortugueseRules())
                    return false;
            }
            else if (IsSale && Math.Round(_document.TypeEntity.FullInfoLimit, 2) < _document.TotalNetAmount
                && (string.IsNullOrWhiteSpace(_document.Account?.KeyId) || _document.Account.KeyId == "0"))
            {
                // Outside Portugal, sales above the full-information limit need a real customer.
                Refuse("A configuração deste documento obriga a indicação de um cliente.");
            }

            if (SolroMex.ClientCountryCode == (int)CountryCode.Espanha)
                ValidateSpanishRectifyingInvoice();

            ValidateEntity();
            ValidateTaxPointDate();

            return ValidateCredit();
        }

        private static void Refuse(string message)
        {
            throw new DocumentValidationException(message);
        }

        private void ValidatePermission()
        {
            var user = SystemSettings.CurrentUser;
            var action = _document.IsNew ? DocAction.New : DocAction.Edit;
            if (user != null && _document.TypeEntity != null && !user.CheckActionPermission(_document.TypeEntity, action))
                Refuse(Language.Translate(39165));
        }

        private void ValidateDocumentSetup()
        {
            if (_document.SeriesEntity == null)
                Refuse(Language.Translate(34146));

            if (_document.TypeEntity == null)
                Refuse(Language.Translate(34147));

            // Series of billing source Z cannot issue documents here.
            if (_document.SeriesEntity.SourceBilling == (int)SourceBilling.Z)
                Refuse(Language.Translate(38870));

            if (_document.TypeEntity.MandatoryExtraReference && string.IsNullOrWhiteSpace(_document.ExtraDocReference))
                Refuse(Language.Translate(39420));
        }

        /// <summary>
        /// A program whose licence has run out to the free version issues no sales, unless the
        /// caller skips the program check.
        /// </summary>
        private void ValidateProgramLine()
        {
            if (_properties.ValidateProgram && IsSale && SolroMex.XDProgramLine == XDProgLine.XDExpired
                && SolroMex.XDActualProgramLine == XDProgLine.FreeVersion)
                Refuse(Language.Translate(34140));
        }

        /// <summary>
        /// On documents that move available stock, the earliest ingoing line of normal behaviour
        /// may not be dated on or before an inventory that is already counted.
        /// </summary>
        private void ValidateTaxPointDate()
        {
            var type = _document.TypeEntity;
            if (type.StockFlow == (int)StockFlow.none || type.StockBehaviour != (int)StockBehaviour.Available)
                return;

            DateTime minTaxPointDate = DateTime.MaxValue;
            foreach (var detail in _document.Details)
            {
                if (detail.StockFlow == StockFlow.ingoing && detail.StockBehavior == StockBehaviour.Available && detail.TaxPointDate < minTaxPointDate)
                    minTaxPointDate = detail.TaxPointDate;
            }

            if (minTaxPointDate != DateTime.MaxValue && new ItemStockProvider(_context).HasPosteriorInventories(minTaxPointDate))
                Refuse(Language.Translate(34172));
        }

        /// <summary>
        /// An inactive payment type asks the user; checking-account payments are refused on
        /// invoice-receipts and on documents settled at once; cashier documents that settle at
        /// once need a payment type that posts to the checking account.
        /// </summary>
        private bool ValidatePayment()
        {
            var paymentType = _document.PaymentType;
            if (paymentType == null)
                return true;

            if (paymentType.Inactive && _properties.CanNotify)
            {
                if (MessageDispatcher.Show(Language.Translate(39227), Language.Translate(32275), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                    return false;
            }

            if (paymentType.SendToCheckingAccount && (_document.TypeEntity.InvoiceType == "FR" || _document.TypeEntity.MoveSetting == 2))
                Refuse(Language.Translate(34141));

            if (_document.TypeEntity.CashierFlow != 0 && _document.TypeEntity.MoveSetting == 1
                && (paymentType.Id == 0 || !paymentType.SendToCheckingAccount))
                Refuse(Language.Translate(39851));

            if (paymentType.PaymentMechanism != null
                && paymentType.PaymentMechanism.Equals(PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase)
                && (_document.Entity?.AccountList == null || !_document.Entity.AccountList.Any(x => x.RemittanceAccount)))
                Refuse(Language.Translate(34142));

            return true;
        }

        /// <summary>
        /// Drops the trailing blank entry row, refuses an empty document, negative totals and
        /// taxes, negative quantities on inventory documents and unknown items, and checks the
        /// stock of each line. Stock failures are reported together.
        /// </summary>
        private void ValidateLines()
        {
            if (_document.TotalNetAmount < 0)
                Refuse(Language.Translate(37876));

            var details = _document.Details;
            if (details.Count > 0 && string.IsNullOrEmpty(details[details.Count - 1].ItemKeyId))
                details.RemoveAt(details.Count - 1);

            if (details.Count == 0 && _document.InvoiceType != "NR")
                Refuse(Language.Translate(33788));

            var stockFailures = new List<string>();
            for (int i = 0; i < details.Count; i++)
            {
                var detail = details[i];

                if (_document.TypeEntity.StockFlow == (int)StockFlow.inventory && detail.Quantity < 0)
                    Refuse(Language.Translate(39421));

                if (!string.IsNullOrWhiteSpace(detail.ItemKeyId) && detail.ItemKeyId != "="
                    && !GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId))
                    Refuse(string.Format(Language.Translate(38842), detail.ItemKeyId, i + 1));

                if (_properties.ValidateDetails && _properties.DetailManager != null && !_properties.Suspending
                    && _document.TypeEntity.StockFlow != (int)StockFlow.none && !detail.StockWasValidated
                    && !_properties.DetailManager.ValidateDetailStock(detail, false, true, null))
                {
                    stockFailures.Add(Language.Translate(39173, (i + 1).ToString(), detail.ItemKeyId.ToUpper()));
                }
            }

            if (stockFailures.Count == 1)
                Refuse(stockFailures[0]);
            if (stockFailures.Count > 1)
                Refuse(Language.Translate(39422) + string.Join("\n", stockFailures));

            if (_document.Taxes != null && _document.Taxes.Any(t => t.TaxAmount < 0))
                Refuse(Language.Translate(37877));
        }

        /// <summary>
        /// Inactive series, billing source against the origin of the document (integrated series
        /// take only documents from external integration and the other way round), the external
        /// key those series need and its uniqueness, cash VAT regime and offline state.
        /// </summary>
        private void ValidateSeries()
        {
            var series = _document.SeriesEntity;

            if (series.Inactive)
                Refuse(Language.Translate(34148));

            bool integratedSeries = series.SourceBilling == (int)SourceBilling.I;
            if (integratedSeries && !_properties.ForExternalDocsIntegration && !_properties.AllowExternalSourceBilling)
                Refuse(Language.Translate(34149));

            if (!integratedSeries && _properties.ForExternalDocsIntegration)
                Refuse(Language.Translate(38076));

            if (series.SourceBilling == (int)SourceBilling.SOPIntegration && !_document.ExternalDocumentPrimaryKey.IsValid)
                Refuse(Language.Translate(34150));

            if (integratedSeries && !_document.ExternalDocumentPrimaryKey.IsValid)
                Refuse(Language.Translate(34151));

            if ((integratedSeries || series.SourceBilling == (int)SourceBilling.SOPIntegration) && _document.ExternalDocumentPrimaryKey.IsValid)
            {
                var provider = new SalesDocumentProvider(_context);
                if (provider.HasExternalDocumentPrimaryKey(_document.Guid, _document.ExternalDocumentPrimaryKey, out string externalNumber))
                    Refuse(Language.Translate(34152) + externalNumber);
            }

            if (!GlobalVars.GlobalXConfigBE.CashVatRegime && series.CashRegime == 1 && _document.TypeEntity.InvoiceType != "RE")
                Refuse(Language.Translate(34156));

            // The offline state of the program and of the series must match.
            if (GlobalVars.IsOffline && !series.Offline)
                Refuse(Language.Translate(38527));
            if (!GlobalVars.IsOffline && series.Offline)
                Refuse(Language.Translate(38528));
        }

        private bool ValidatePortugueseRules()
        {
            var type = _document.TypeEntity;
            var invoiceType = type.InvoiceType;

            if (_properties.ValidateProgram && _document.SeriesEntity.CertificationNumber != Convert.ToInt32(Constant.SoftwareCertificateNumber))
                Refuse(Language.Translate(34157) + " (" + _document.SeriesEntity.CertificationNumber + ").");

            if (invoiceType == "SUB" || invoiceType == "RE" || invoiceType == "DC")
                Refuse(Language.Translate(34158));

            if (invoiceType == "NC" || invoiceType == "ND")
            {
                if ((_document.DocumentReferences == null || _document.DocumentReferences.Count == 0) && _document.ExternalDocumentPrimaryKey.Number == 0)
                    Refuse(Language.Translate(34159));

                RequestEmissionReason();

                if (string.IsNullOrEmpty(_document.EmissionReason))
                    Refuse(Language.Translate(34160));
            }

            if (type.IsShipmentDocument() && string.IsNullOrEmpty(_document.LoadPlace?.Line1))
                Refuse(Language.Translate(34161));

            if (IsSale && _document.IsFiscalSaleDocument(true) && type.IsValued && !ValidateNullPrices())
                return false;

            if (_document.SeriesEntity.CashRegime == 1 && (invoiceType == "FR" || type.IsShipmentDocument()))
                Refuse(Language.Translate(34155));

            if (IsSale)
            {
                // Invoice-receipts and simplified invoices up to the limit of the type; above it
                // a normal invoice is needed. The limit is in euros.
                if (Math.Round(type.LimitValue * GlobalVars.GlobalActualCurrency.EuroConvertionRate, 2) <= _document.TotalNetAmount)
                {
                    if (invoiceType == "FS")
                        throw new SimplifiedInvoiceLimitExceededException(Language.Translate(34162));
                    Refuse(Language.Translate(34163));
                }

                // Above the full-information limit the customer needs complete data; below it,
                // above the VAT limit, a VAT number.
                if (Math.Round(type.FullInfoLimit, 2) < _document.TotalNetAmount)
                {
                    if (!FunctionValidation.ValidateFTCustomer(_document.Entity, _document.Address))
                        Refuse(Language.Translate(34165));
                }
                else if (Math.Round(type.NifLimit, 2) < _document.TotalNetAmount
                    && (string.IsNullOrEmpty(_document.Entity?.Vat) || _document.Entity.Vat == FinalConsumerVat))
                {
                    Refuse(Language.Translate(34166));
                }
            }

            FillAnonymousEntity();

            // Transport documents of a global account carry no customer VAT to check.
            bool globalShipment = type.GlobalDocument && type.IsShipmentDocument();
            if ((!globalShipment || !string.IsNullOrEmpty(_document.Entity?.Vat)) && DocType != EDocumentType.Stock
                && _document.Entity != null && !string.IsNullOrEmpty(_document.Entity.Country) && !string.IsNullOrEmpty(_document.Entity.KeyId)
                && _document.Entity.Country.Equals("PT") && !FunctionValidation.ValidateNIF(_document.Entity.Vat))
            {
                Refuse(Language.Translate(34167));
            }

            return true;
        }

        /// <summary>
        /// In POS mode the screen is asked for the emission reason (50 characters at most);
        /// cancelling or an empty answer keeps the previous reason.
        /// </summary>
        private void RequestEmissionReason()
        {
            var handler = RequestTextInfo;
            if (!_properties.PosMode || handler == null)
                return;

            var args = new TextInfoRequestEventArgs("Motivo de emissão", "Indique qual o motivo para a emissão deste documento", 50)
            {
                Data = _document.EmissionReason
            };
            handler(this, args);
            if (!args.Cancel && !string.IsNullOrWhiteSpace(args.Data))
                _document.EmissionReason = args.Data;
        }

        /// <summary>
        /// Fiscal sales must not give goods away at a zero price: with no priced line and a total
        /// of zero the document is refused; otherwise the user confirms.
        /// </summary>
        private bool ValidateNullPrices()
        {
            if (!_properties.CheckNullPrice)
                return true;

            bool anyNullPrice = _document.Details.Any(x => x.UnitPrice == 0M && x.Item != null && x.Item.ItemType != (int)ItemType.comment);
            if (!anyNullPrice)
                return true;

            if (_document.TotalAmount <= 0M)
            {
                if (!_document.Details.Any(x => x.UnitPrice != 0M))
                    Refuse(Language.Translate(34153));
                return true;
            }

            if (!_properties.CanNotify)
                return true;

            return MessageDispatcher.Show(Language.Translate(38442), Language.Translate(38443), MessageButton.YesNo, MessageImage.Question) != MessageResult.No;
        }

        /// <summary>
        /// Documents without a VAT number go to the final consumer (or the undifferentiated
        /// supplier on purchases), except transport documents of a global account.
        /// </summary>
        private void FillAnonymousEntity()
        {
            if (_document.Entity == null || !string.IsNullOrWhiteSpace(_document.Entity.Vat))
                return;

            string name = null;
            if (DocType == EDocumentType.Purchase)
                name = "Fornecedor Indiferenciado";
            else if (!(_document.TypeEntity.GlobalDocument && _document.TypeEntity.IsShipmentDocument()))
                name = "Consumidor final";
            else
                return;

            if (_document.Account != null && string.IsNullOrWhiteSpace(_document.Account.Name))
            {
                _document.Entity.Name = name;
                _document.Account.Name = name;
            }
            _document.Entity.Vat = FinalConsumerVat;
        }

        private void ValidateSpanishRectifyingInvoice()
        {
            if (_document.InvoiceType != "FRT")
                return;

            if ((_document.DocumentReferences == null || _document.DocumentReferences.Count == 0) && _document.ExternalDocumentPrimaryKey.Number == 0)
                Refuse(Language.Translate(34159));

            if (string.IsNullOrEmpty(_document.EmissionReason))
                Refuse(Language.Translate(34160));
        }

        /// <summary>
        /// A missing or blank entity becomes the generic account "0" of the document's side;
        /// credit sales need a real entity, which must exist and be of the document's side, and
        /// entities barred from documents cannot buy.
        /// </summary>
        private void ValidateEntity()
        {
            if (_document.Entity == null)
                _document.Entity = new Entity();

            if (string.IsNullOrWhiteSpace(_document.Entity.KeyId))
            {
                _document.Entity.KeyId = "0";
                if (_document.Account != null)
                    _document.Account.KeyId = "0";
                _document.Entity.Types = new Dictionary<int, EntityTypes>();

                if (DocType == EDocumentType.Sales)
                    _document.Entity.Types.Add(EntityTypes.CUSTOMER, EntityTypes.NewCustomerEntityType());
                else if (DocType == EDocumentType.Purchase || DocType == EDocumentType.Stock)
                    _document.Entity.Types.Add(EntityTypes.SUPPLIER, new EntityTypes { Id = EntityTypes.SUPPLIER, Description = Language.Translate(14366) });
            }

            bool genericEntity = _document.Entity.KeyId == "0";

            if (DocType != EDocumentType.Stock && genericEntity && IsOnCredit())
                Refuse(Language.Translate(34164));

            if (!genericEntity)
            {
                bool exists = GlobalVars.GlobalListEntity != null && GlobalVars.GlobalListEntity.Exists(x => x.KeyId == _document.Entity.KeyId);
                if (!exists)
                    exists = new EntityProvider(_context).CheckIfExists(_document.Entity.KeyId);
                if (!exists)
                    Refuse(Language.Translate(39864));
            }

            var types = _document.Entity.Types ?? new Dictionary<int, EntityTypes>();
            bool internalDocument = _document.TypeEntity.InvoiceType == "DI";
            if (DocType == EDocumentType.Sales && internalDocument && !types.ContainsKey(_document.TypeEntity.DefaultEntityType))
                Refuse(Language.Translate(36863));
            else if (DocType == EDocumentType.Sales && !internalDocument && !types.ContainsKey(EntityTypes.CUSTOMER))
                Refuse(Language.Translate(34169));
            else if (DocType == EDocumentType.Purchase && !genericEntity && !types.ContainsKey(EntityTypes.SUPPLIER))
                Refuse(Language.Translate(34170));

            if (_document.Entity.ForbiddenDocuments && IsSale)
                Refuse(Language.Translate(14019));
        }

        private bool IsOnCredit()
        {
            return (_document.PaymentMode != null && _document.PaymentMode.IncrementDays > 0)
                || (_document.PaymentType != null && _document.PaymentType.SendToCheckingAccount);
        }

        /// <summary>
        /// New, non-suspended credit sales that debit the customer's checking account are held
        /// against the customer's credit limit; the alert level only informs.
        /// </summary>
        private bool ValidateCredit()
        {
            if (_properties.Suspending || !IsSale || !_document.IsNew || _document.Entity == null
                || _document.TypeEntity.CheckingAccountFlow != (int)BalanceTypes.debit || !IsOnCredit())
                return true;

            var validator = new EntityCreditLimitValidator(_context);
            var response = validator.ValidateEntityCreditLimit(_document.Entity, _document.TotalAmount);
            if (!response.Success)
            {
                if (!_properties.CanNotify)
                    Refuse(response.GetErrorMessage());
                if (!response.ShowMessageByCurrentResponseType())
                    return false;
            }

            if (_properties.CanNotify)
            {
                var alert = validator.ValidateEntityCreditAlert(_document.Entity, _document.TotalAmount);
                if (!alert.Success)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(31290), alert.GetErrorMessage());
            }

            return true;
        }
    }
}
