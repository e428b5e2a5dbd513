using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Document
{
    /// <summary>
    /// Generates sales documents from sales made on the cashier.
    /// </summary>
    public class CashierDocumentGenerator
    {
        // DbContext instance used for all database operations
        private readonly DbUniversal _dbContext;

        /// <summary>
        /// Initializes  a new instance of the <see cref="CashierDocumentGenerator" /> class.
        /// </summary>
        /// <param name="dbContext">The database context used for data access operations.</param>
        public CashierDocumentGenerator(DbUniversal dbContext)
        {
            // Store the database context for later use in methods
            _dbContext = dbContext;
        }

        /// <summary>
        /// Generates the cashier documents and returns the result in a response.
        /// </summary>
        /// <param name="cashierDocumentRequest">
        /// The request containing the document data that will be generated, optional data and optional or general data.
        /// </param>
        /// <returns>Result of the request.</returns>
        public FunctionResponse<List<SalesDocument>> GenerateDocuments(CashierDocumentGenerationRequest cashierDocumentRequest)
        {
            // Verify cashier item types are correct
            if (cashierDocumentRequest.CashierDetails.Exists(c => !c.ItemType.IsCashierItem()))
            {
                throw new InvalidOperationException("CashierDetails must contains only DocumentBodyBEs that represents cashier items!");
            }

            var response = new FunctionResponse<List<SalesDocument>>
            {
                Success = true
            };

            try
            {
                // This can throw when an item key is unknown or a document fails validation. The
                // catch below turns that into an unsuccessful response.
                var salesDocumentManagers = CreateCashierSalesDocumentManagers(cashierDocumentRequest);

                // Invoice is going to be generated
                if (cashierDocumentRequest.CashierDetails is { Count: > 0 } && cashierDocumentRequest.InvoiceDocumentBodies is not { Count: > 0 })
                {
                    UpdateInvoiceDetails(salesDocumentManagers, cashierDocumentRequest);
                }

                // Each document is validated again just before its save. A failure here leaves
                // documents saved earlier in the loop in place, and the exception becomes an error
                // message in the response.
                foreach (var manager in salesDocumentManagers)
                {
                    if (!manager.Validate(false, false, true, false, false, false, false, true, false))
                    {
                        throw new Exception(Language.Translate(30392));
                    }
                    manager.Save();
                }

                response.ResponseData = salesDocumentManagers.Select(m => (SalesDocument)m.CurrentDocument).ToList();
            }
            catch (Exception e)
            {
                response.AppendError(e.Message);
            }

            return response;
        }

        /// <summary>
        /// Creates up to two sales document managers for specified set of documents.
        /// The first sales document manager is associated with the items that will be inserted in a sales
        /// document flagged with the <see cref="SalesDocument.CashierFlow"/> property to 1 property
        /// This property can either be one or two.
        /// </summary>
        /// <param name="cashierDocumentRequest">
        /// The request containing the document data that will be generated, optional data and optional or general data.
        /// </param>
        /// <returns>A list with the sales document managers that have details.</returns>
        private List<SalesDocumentManager> CreateCashierSalesDocumentManagers(CashierDocumentGenerationRequest cashierDocumentRequest)
        {
            // Searching for the two flagged cashier document types
            var cashierDocumentTypeFlow1 = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.IsCashierDocument() && x.CashierFlow == CashierDocumentFlowType.Type1);
            var cashierDocumentTypeFlow2 = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.IsCashierDocument() && x.CashierFlow == CashierDocumentFlowType.Type2);

            var invoiceHeader = cashierDocumentRequest.InvoiceHeader;

            // When an invoice is going to be created, we have to set the cashierFlow of document types to none
            // to avoid reference updates
            if (cashierDocumentRequest.InvoiceDocumentBodies is { Count: > 0 })
            {
                cashierDocumentTypeFlow1 = cashierDocumentTypeFlow1.Clone();
                cashierDocumentTypeFlow2 = cashierDocumentTypeFlow2.Clone();
                cashierDocumentTypeFlow1.CashierFlow = CashierDocumentFlowType.None;
                cashierDocumentTypeFlow2.CashierFlow = CashierDocumentFlowType.None;
            }

            var salesDocumentManagerFlow1 = CreateSalesDocumentManager(cashierDocumentRequest, cashierDocumentTypeFlow1);
            var salesDocumentManagerFlow2 = CreateSalesDocumentManager(cashierDocumentRequest, cashierDocumentTypeFlow2);

            // Assign cashier flow configuration to the new document
            salesDocumentManagerFlow1.CurrentDocument.CashierFlow = cashierDocumentTypeFlow1.CashierFlow;
            salesDocumentManagerFlow2.CurrentDocument.CashierFlow = cashierDocumentTypeFlow2.CashierFlow;

            // Create the sales document managers body(detail) lines
            foreach (var detail in cashierDocumentRequest.CashierDetails)
            {
                if (!GlobalVars.GlobalDictionaryItems.TryGetValue(detail.ItemKeyId, out var item))
                {
                    throw new Exception(Language.Translate(37813, detail.ItemKeyId)); // ItemNotFound
                }

                // Service items go to the flow 1 document and every other cashier item type goes
                // to flow 2. A document left with no lines is dropped below.
                var managerFlow = detail.ItemType == (int)ItemType.CashIn ? salesDocumentManagerFlow1 : salesDocumentManagerFlow2;

                var manager = managerFlow.DetailManager;
                manager.Init(false, true);
                var attributes = detail.AttributesInfo?.Attributes;
                manager.SetItem(item, attributes, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.noValidateItemType);
                manager.CurrentDetail.Guid = detail.Guid;
                manager.CurrentDetail.ParentGuid = detail.ParentGuid;

                manager.SetQuantity(detail.Quantity, true, true);

                // Documents are created with tax-included prices, so the retail price is the one
                // normally taken. The absolute value keeps the price positive, so any sign must
                // come from the quantity.
                if (managerFlow.CurrentDocument.HasTaxIncludedPrices)
                {
                    manager.SetPrice(Math.Abs(detail.RetailPrice));
                }
                else
                {
                    manager.SetPrice(Math.Abs(detail.NetPrice));
                }
                manager.CurrentDetail.SystemEntryDate = detail.CreationDate;
                manager.CurrentDetail.ServiceTaxValue = detail.ServiceTaxValue;
                manager.CurrentDetail.ServiceTaxUserId = detail.ServiceTaxUserId;
                manager.CurrentDetail.TaxPointDate = detail.CreationDate;
                manager.CurrentDetail.SortLevel = detail.SortLevel;
                manager.CurrentDetail.SortKey = detail.SortKey;
                // A single discount percentage is parsed from text into the first discount slot
                // only.
                manager.CurrentDetail.DiscountPercent = new DiscountPercentage { Percentage1 = StringUtils.StringToDecimal(detail.Discount) };
                manager.CurrentDetail.LastCostPrice = detail.LastCostPrice;
                manager.CurrentDetail.AverageCostPrice = detail.AverageCostPrice;
                manager.SetUserId(detail.CreationUserId);
                manager.SetCloseUserId(managerFlow.SalesmanId);

                manager.Commit(false, true, false);
            }

            // With invoice bodies, both documents point to the invoice header. Otherwise this
            // starts empty, so the flow 1 document gets no reference and flow 2 may be pointed at
            // flow 1 below.
            var targetReferenceGuid = cashierDocumentRequest.InvoiceDocumentBodies is { Count: > 0 } ? invoiceHeader.Guid : Guid.Empty;

            var salesDocumentManagers = new List<SalesDocumentManager>();
            if (salesDocumentManagerFlow1.CurrentDocument.Details.Count > 0)
            {
                CalculateValidateAndAddReferences(salesDocumentManagerFlow1, targetReferenceGuid);
                salesDocumentManagers.Add(salesDocumentManagerFlow1);
            }


            if (salesDocumentManagerFlow2.CurrentDocument.Details.Count > 0)
            {
                // The flow 1 document is added first, so index 0 is it when present. Example: a
                // service line plus a stock line without invoice bodies gives two documents, and
                // the second references the first by a shared payment.
                if (cashierDocumentRequest.InvoiceDocumentBodies is not { Count: > 0 } && salesDocumentManagers.Count > 0)
                {
                    targetReferenceGuid = salesDocumentManagers[0].CurrentDocument.Guid;
                }
                CalculateValidateAndAddReferences(salesDocumentManagerFlow2, targetReferenceGuid);
                salesDocumentManagers.Add(salesDocumentManagerFlow2);
            }

            return salesDocumentManagers;
        }

        /// <summary>
        /// Calculates the specified sales document manager, validates it and add a shared reference to <paramref name="targetDocumentGuid"/>.
        /// </summary>
        /// <param name="salesDocumentManager">Sales document manager</param>
        /// <param name="targetDocumentGuid">Target document guid</param>
        private void CalculateValidateAndAddReferences(SalesDocumentManager salesDocumentManager, Guid targetDocumentGuid)
        {
            salesDocumentManager.Calculate();
            // The same validation flags are used when generating, so a document that passes here
            // is checked the same way before saving.
            if (!salesDocumentManager.Validate(false, false, true, false, false, false, false, true, false))
            {
                throw new Exception(Language.Translate(30392));
            }
            // An empty guid means there is no target, and then no reference is added.
            if (targetDocumentGuid != Guid.Empty)
            {
                // Reference the generated sales document to the target document with a shared payment.
                var documentReferenceBE = new DocumentReferenceBE
                {
                    OriginBodyGuid = Guid.Empty,
                    OriginDocumentGuid = salesDocumentManager.CurrentDocument.Guid,
                    DestinationBodyGuid = Guid.Empty,
                    DestinationDocumentGuid = targetDocumentGuid,
                    RelationType = DocumentRelationType.SharedPayment,
                    Quantity = 1
                };
                salesDocumentManager.CurrentDocument.DocumentReferences.Add(documentReferenceBE);
            }
        }

        private SalesDocumentManager CreateSalesDocumentManager(CashierDocumentGenerationRequest cashierDocumentRequestDocument,
            XConfigDocumentsTypesBE cashierDocType)
        {
            var salesDocumentManager = new SalesDocumentManager(_dbContext, EDocumentType.Sales);
            var detailManager = new SalesDocumentDetailManager(salesDocumentManager, true, _dbContext);
            // Messages and the below-cost check are turned off so detail handling runs without
            // user interaction.
            detailManager.CanDisplayMessages = false;
            detailManager.ValidateSalesBelowCostPrice = false;
            var invoiceHeader = cashierDocumentRequestDocument.InvoiceHeader;

            salesDocumentManager.UsePosMode = true;
            salesDocumentManager.Init(cashierDocType.Id, invoiceHeader.SerieId);
            // This is forced to true no matter what the document type allows, so the price choice
            // in the detail loop always takes the retail price.
            salesDocumentManager.CurrentDocument.HasTaxIncludedPrices = true;
            salesDocumentManager.CurrentDocument.Table = invoiceHeader.SaleZoneAreaObjectId;
            salesDocumentManager.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
            salesDocumentManager.CurrentDocument.CreateDate = cashierDocumentRequestDocument.CreationDate;
            salesDocumentManager.SetSalesmanId(cashierDocumentRequestDocument.SalesManId);

            // The entity with key "0" is used as the account for every cashier document. It is
            // cloned so the copy set on the document is separate from the global list entry.
            var tmpEntity = GlobalVars.GlobalListEntity.Find(c => c.KeyId.Equals("0")).Clone();

            var account = new Account
            {
                KeyId = tmpEntity.KeyId,
                Name = tmpEntity.Name
            };

            salesDocumentManager.SetAccount(account);
            salesDocumentManager.SetEntity(tmpEntity, true);
            return salesDocumentManager;
        }

        /// <summary>
        /// Updates the invoice details including updating invoice and handling payment details.
        /// </summary>
        /// <param name="salesDocumentManagers">The sales document manager containing the document data to be updated.</param>
        /// <param name="cashierDocumentRequest">The cashier document request containing the details to update the invoice.</param>
        private void UpdateInvoiceDetails(List<SalesDocumentManager> salesDocumentManagers, CashierDocumentGenerationRequest cashierDocumentRequest)
        {
            var documentToUpdate = salesDocumentManagers.Find(doc => doc.CurrentDocument.CashierFlow == CashierDocumentFlowType.Type1)?.CurrentDocument;
            // Set to -1 only when no document with flow Type1 exists, so the payment totals and
            // tips below are sign-flipped. First() assumes at least one manager exists, which
            // holds because the caller only reaches this with CashierDetails non-empty and each
            // detail lands in one of the two documents.
            var invoiceMultiplier = 1;

            if (documentToUpdate == null)
            {
                invoiceMultiplier = -1; // The invoice will always be negative, used on invoice payment details update.
                documentToUpdate = salesDocumentManagers.First().CurrentDocument;
            }

            foreach (var detail in cashierDocumentRequest.InvoiceHeader.InvoicePaymentDetailsList)
            {
                detail.InvoiceNumber = documentToUpdate.Number;
                detail.SerieId = documentToUpdate.Series;
                detail.DocumentTypeId = documentToUpdate.Type;
                detail.Total *= invoiceMultiplier;
                detail.TipValue *= invoiceMultiplier;
                if (detail.BusinessAccountId == 0)
                {
                    // Falls back to the request's cashier account, or 0 if there is none, and a 0
                    // account skips the bank detail step.
                    detail.BusinessAccountId = cashierDocumentRequest?.CashierAccount?.Id ?? 0;
                }
                // Check if it's a Cheque (CH) or Bank Transfer (TB) payment and needs payment bank detail
                if (detail.BusinessAccountId > 0 && detail.PaymentMechanism is "CH" or "TB")
                {
                    detail.PaymentBankDetail ??= new PaymentBankDetail
                    {
                        BusinessAccountId = detail.BusinessAccountId,
                        DeferredDate = documentToUpdate.CreateDate
                    };
                }
            }

            // The header's list itself is assigned, so the changes made above also show in the
            // request object.
            documentToUpdate.PaymentDetails = cashierDocumentRequest.InvoiceHeader.InvoicePaymentDetailsList;
        }
    }
}
