/*
 * Saves the sales documents produced when an account is split, one SalesDocumentManager per part.
 * Outside Brazil, each part is validated, cost-priced, saved, posted to the customer's checking
 * account and given its people count, all inside one transaction. In Brazil, every manager is
 * validated first. Then each part in turn goes through TEF authorization, fiscal issue, a save in
 * its own transaction, TEF confirmation and coupon printing, and a failed step stops the loop so
 * the current TEF flow is reversed. A bool passed by ref through every save makes only the first
 * saved document receive the extra people.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.Tef;
using System;

namespace XRest.DivAccount
{
    /// <summary>
    /// Bundles what one part needs to be saved; its manager's CurrentDocument is cast to
    /// SalesDocument wherever it is read.
    /// </summary>
    sealed class PartialDocument
    {
        public DivByQuantitySetupData SetupData { get; set; }
        public PartialAccountData PartialAccountData { get; set; }
        public SalesDocumentManager SalesDocumentManager { get; set; }
    }

    /// <summary>
    /// BRFiscalDocumentInfo is set only on the Brazil path, and it stays null there when the
    /// document type issues no fiscal document.
    /// </summary>
    sealed class SavedPartialDocument
    {
        public SalesDocument SalesDocument { get; set; }
        public BRFiscalDocumentInfo BRFiscalDocumentInfo { get; set; }
        public PartialAccountData PartialAccountData { get; set; }
    }

    /// <summary>
    /// Coordinates saving the partial <see cref="SalesDocument"/>s of a split account.
    /// For each document:
    /// 1. Validate the manager.
    /// 2. UpdateLastAverageCostPrice for each detail.
    /// 3. Save the manager.
    /// 4. UpdatePeopleCount; the extra people go to the first document only.
    /// </summary>
    class PartialDocumentManager
    {
        /// <summary>
        /// The one context used for every provider and transaction, so all writes of a call go
        /// through the same connection.
        /// </summary>
        private readonly DbUniversal _dbContext;

        public PartialDocumentManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// On failure in Brazil, the TEF authorization of the document being processed is undone.
        /// Exceptions thrown by the save paths propagate to the caller rather than becoming a
        /// failed response.
        /// </summary>
        public FunctionResponse<List<SavedPartialDocument>> SavePartialDocuments(List<PartialDocument> partialDocuments)
        {
            if (GlobalVars.GlobalIsBrazil)
            {
                var brazilianResponse = SaveDocumentsForBrazil(partialDocuments);
                if (!brazilianResponse.Success)
                {
                    // The field is copied into a local before the null check; it holds the flow
                    // set for the last document the loop reached.
                    var tefAuthorizationFlow = _tefAuthorizationFlow;
                    if (tefAuthorizationFlow != null)
                    {
                        tefAuthorizationFlow.ReverseWithFeedback();
                    }
                }

                return brazilianResponse;
            }

            return SaveDocuments(partialDocuments);
        }

        /// <summary>
        /// Wraps all parts in a single transaction, so they are committed together. Any failing
        /// step in SaveDocument throws instead of returning false.
        /// </summary>
        private FunctionResponse<List<SavedPartialDocument>> SaveDocuments(List<PartialDocument> partialDocuments)
        {
            List<SavedPartialDocument> savedPartialDocuments = new List<SavedPartialDocument>();
            _dbContext.StartTransaction();
            // Starts true and is flipped by UpdatePeopleCount when it writes the first count.
            bool first = true;

            foreach (PartialDocument partialDocument in partialDocuments)
            {
                SalesDocument currentDocument = SaveDocument(partialDocument, ref first);
                savedPartialDocuments.Add(new SavedPartialDocument
                {
                    SalesDocument = currentDocument,
                    PartialAccountData = partialDocument.PartialAccountData,
                });
            }

            _dbContext.CommitTransaction();

            return new FunctionResponse<List<SavedPartialDocument>>(true)
            {
                ResponseData = savedPartialDocuments,
            };
        }
        
        /// <summary>
        /// Steps shared by both paths. Each failure throws with the same translated message, which
        /// relies on the caller's transaction handling.
        /// </summary>
        private SalesDocument SaveDocument(PartialDocument partialDocument, ref bool first)
        {
            var salesDocumentManager = partialDocument.SalesDocumentManager;
            var currentDocument = (SalesDocument)salesDocumentManager.CurrentDocument;

            if (!salesDocumentManager.Validate())
            {
                throw new Exception(Language.Translate(43516));
            }

            // Runs before Save so the refreshed cost prices on the details are what gets
            // persisted.
            UpdateLastAverageCostPrice(currentDocument.Details);

            if (!salesDocumentManager.Save())
            {
                throw new Exception(Language.Translate(43516));
            }

            // Runs after Save because it reloads the header from the database by the document's
            // Guid.
            PostToCheckingAccountAsPosSales(currentDocument);
            UpdatePeopleCount(currentDocument, partialDocument.SetupData, ref first);
            return currentDocument;
        }

        /// <summary>
        /// The customer's account movement of a part is the one the POS's own sales write (its invoicing's
        /// SaveCheckingAccountDocument reads the type's flow as CheckingAccountFlow: an invoice is a Credit, C); the core's
        /// save reads the flow the other way round, so the movement it wrote is written again that way.
        /// </summary>
        private void PostToCheckingAccountAsPosSales(SalesDocument document)
        {
            // The Credit flow is posted as CheckingAccountType.Credit and the Debit flow as Debit;
            // any other flow, a missing entity or an entity whose KeyId is "0" posts nothing.
            int flow = document.TypeEntity.CheckingAccountFlow;
            if (document.Entity == null || document.Entity.KeyId == "0" || (flow != (int)CheckingAccountFlow.Credit && flow != (int)CheckingAccountFlow.Debit))
            {
                return;
            }

            if (!new SalesDocumentProvider(_dbContext).SendToCheckingAccount(new DocumentHeaderProvider(_dbContext).Get(document.Guid, "DocumentsHeaders"),
                    flow == (int)CheckingAccountFlow.Credit ? CheckingAccountType.Credit : CheckingAccountType.Debit, document.TypeEntity.Description, document.Entity, false))
            {
                throw new Exception(Language.Translate(43516));
            }
        }

        /// <summary>
        /// Builds one CostPriceUpdate per detail, keyed by the detail's Guid. After
        /// DocumentBodyManager runs, the second loop copies each entry's LastCostPrice and
        /// AverageCostPrice back onto the matching detail.
        /// </summary>
        private void UpdateLastAverageCostPrice(System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail> details)
        {
            var updateList = new List<CostPriceUpdate>();
            foreach (var detail in details)
            {
                var update = new CostPriceUpdate
                {
                    BodyGuid = detail.Guid,
                    ItemKeyId = detail.ItemKeyId,
                    WarehouseId = detail.OriginWarehouse,
                    Quantity = detail.Quantity,
                    ItemType = (ItemType)detail.Item.ItemType,
                    Components = detail.Components,
                    LastCostPrice = detail.LastCostPrice,
                    AverageCostPrice = detail.AverageCostPrice
                };
                updateList.Add(update);
            }

            DocumentBodyManager.UpdateLastAverageCostPrice(_dbContext, updateList, false);

            foreach (var detail in details)
            {
                var update = updateList.Find(c => c.BodyGuid == detail.Guid);
                // Find returns the default value when no entry has that Guid, and such a detail
                // keeps its prices.
                if (!update.Equals(default(CostPriceUpdate)))
                {
                    detail.LastCostPrice = update.LastCostPrice;
                    detail.AverageCostPrice = update.AverageCostPrice;
                }
            }
        }

        /// <summary>
        /// Example: with PeoplePerDoc 3, ExtraPeople 1 and three parts, the headers get 4, 3 and 3.
        /// If PeoplePerDoc is zero or negative, nothing is written and first stays true.
        /// </summary>
        private void UpdatePeopleCount(SalesDocument currentDocument, DivByQuantitySetupData setupData, ref bool first)
        {
            var documentHeaderProvider = new DocumentHeaderProvider(_dbContext);

            if (setupData.PeoplePerDoc <= 0)
            {
                return;
            }

            if (first)
            {
                documentHeaderProvider.UpdateNumberOfPeopleForDocGuid(
                    currentDocument.Guid,
                    setupData.PeoplePerDoc + setupData.ExtraPeople);

                first = false;
            }
            else
            {
                documentHeaderProvider.UpdateNumberOfPeopleForDocGuid(
                    currentDocument.Guid,
                    setupData.PeoplePerDoc);
            }
        }

        /// <summary>
        /// Set for every Brazilian document before its success check, so a failed authorization can
        /// still be reversed by SavePartialDocuments.
        /// </summary>
        private ITefAuthorizationFlow _tefAuthorizationFlow;

        /// <summary>
        /// Parts are processed in order, and the first failure returns at once. Parts completed
        /// before it stay saved and confirmed, and remain listed in ResponseData.
        /// </summary>
        private FunctionResponse<List<SavedPartialDocument>> SaveDocumentsForBrazil(List<PartialDocument> partialDocuments)
        {
            var response = new FunctionResponse<List<SavedPartialDocument>>(true)
            {
                ResponseData = new List<SavedPartialDocument>(),
            };

            // Merges the failing step's errors into the shared response, which still carries the
            // parts already completed, and puts a fixed header line before the error list.
            FunctionResponse<List<SavedPartialDocument>> SetupResponseOnFailure(FunctionResponse functionResponse)
            {
                response.Merge(functionResponse);
                response.ErrorList = new List<string>(response.ErrorList.Prepend("Erro na Linha 1:"));

                return response;
            }

            // Validates every part before any payment or fiscal step starts. An invalid part
            // throws, so nothing is authorized or issued; All stops at the first false.
            ValidateAllManagersBeforeSave(partialDocuments);

            bool first = true;
            foreach (var partialDocument in partialDocuments)
            {
                var currentDocument = (SalesDocument)partialDocument.SalesDocumentManager.CurrentDocument;

                // The order matters: payment is authorized before the fiscal document is issued,
                // and it is confirmed only after the document is persisted, so every earlier
                // failure leaves it reversible.
                var tefAuthorizationResponse = ProcessTefTransaction(currentDocument);
                _tefAuthorizationFlow = tefAuthorizationResponse.AuthorizationFlow;
                if (!tefAuthorizationResponse.Success)
                {
                    return SetupResponseOnFailure(tefAuthorizationResponse);
                }

                FunctionResponse<BRFiscalDocumentInfo> fiscalResponse = IssueBRFiscalDocument(currentDocument);
                if (!fiscalResponse.Success)
                {
                    return SetupResponseOnFailure(fiscalResponse);
                }

                FunctionResponse<SalesDocument> savedResponse = SaveDocumentForBrazil(partialDocument, fiscalResponse.ResponseData, ref first);
                if (!savedResponse.Success)
                {
                    return SetupResponseOnFailure(savedResponse);
                }

                // The flow is null when the document needed no TEF processing, and then nothing is
                // confirmed.
                TefFunctionResponse confirmResponse = _tefAuthorizationFlow?.Confirm();
                if (confirmResponse != null && !confirmResponse.Success)
                {
                    return SetupResponseOnFailure(confirmResponse);
                }

                // Coupons are printed only after a successful confirmation.
                TefCouponPrintManager.PrintCouponsIfNeeded(tefAuthorizationResponse.AuthorizedTransactions, _dbContext);

                response.ResponseData.Add(new SavedPartialDocument
                {
                    BRFiscalDocumentInfo = fiscalResponse.ResponseData,
                    SalesDocument = savedResponse.ResponseData,
                    PartialAccountData = partialDocument.PartialAccountData
                });
            }

            return response;
        }

        private static void ValidateAllManagersBeforeSave(List<PartialDocument> partialDocuments)
        {
            var managers = partialDocuments.Select(pd => pd.SalesDocumentManager).ToList();
            bool allValid = managers.All(m => m.Validate());
            if (!allValid)
            {
                throw new Exception(Language.Translate(43516));
            }
        }

        /// <summary>
        /// A document that does not request TEF gets a success carrying no authorization flow.
        /// Otherwise the asynchronous authorization is waited for in place through
        /// MessagePumpParallelWaiter.
        /// </summary>
        private TefAuthorizationResponse ProcessTefTransaction(SalesDocument salesDocument)
        {
            if (!TefTransactionManager.SaleRequestsTefProcessing(salesDocument))
            {
                return new TefAuthorizationResponse(true);
            }

            var tef = new TefGateway(_dbContext);

            var asyncMethod = tef.AuthorizeSaleAsync(salesDocument);
            var authorizationResponse = MessagePumpParallelWaiter.WaitFor(asyncMethod);

            return authorizationResponse;
        }

        /// <summary>
        /// A document type that issues no fiscal document yields a success with null ResponseData.
        /// An exception while issuing becomes an error on the response instead of propagating.
        /// </summary>
        private FunctionResponse<BRFiscalDocumentInfo> IssueBRFiscalDocument(SalesDocument salesDocument)
        {
            if (!BRFiscalDocumentManager.ShouldIssueFiscalDocument(salesDocument.TypeEntity))
            {
                return new FunctionResponse<BRFiscalDocumentInfo>(true);
            }

            FunctionResponse<BRFiscalDocumentInfo> fiscalDocumentResponse = new FunctionResponse<BRFiscalDocumentInfo>(true);
            try
            {
                var brFiscalDocumentManager = new BRFiscalDocumentManager(_dbContext);
                // Document references from the global dictionary are attached to the details
                // before issuing, so the issued document includes them.
                salesDocument.AddDocumentReferencesToDetails(GlobalVars.GlobalDictionaryDocumentReferences);
                fiscalDocumentResponse = brFiscalDocumentManager.IssueDocument(salesDocument);
            }
            catch (Exception ex)
            {
                fiscalDocumentResponse.AppendError(ex);
            }

            return fiscalDocumentResponse;

        }

        /// <summary>
        /// Each Brazilian part gets its own transaction because its fiscal document is already
        /// issued. A later failure therefore does not undo parts that were saved earlier.
        /// </summary>
        private FunctionResponse<SalesDocument> SaveDocumentForBrazil(
            PartialDocument partialDocument, 
            BRFiscalDocumentInfo fiscalDocumentInfo,
            ref bool first)
        {
            FunctionResponse<SalesDocument> savedResponse = new FunctionResponse<SalesDocument>(true);

            try
            {
                _dbContext.StartTransaction();

                SalesDocument savedDocument = SaveDocument(partialDocument, ref first);
                _dbContext.CommitTransaction();

                savedResponse.ResponseData = savedDocument;
            }
            catch (Exception ex)
            {
                // The rollback comes first, then the exception becomes an error response, and the
                // issued-but-unsaved case is logged.
                _dbContext.RollbackTransaction();
                savedResponse.AppendError(ex);
                LogFiscalIssuedButDocumentNotPersisted(ex, partialDocument, fiscalDocumentInfo);
            }

            return savedResponse;
        }
        
        /// <summary>
        /// Logs only when a fiscal document was actually issued. The entry holds the exception, a
        /// summary of the unsaved document and the fiscal info as JSON.
        /// </summary>
        private void LogFiscalIssuedButDocumentNotPersisted(Exception ex, PartialDocument partialDocument, BRFiscalDocumentInfo fiscalDocumentInfo)
        {
            if (fiscalDocumentInfo is null)
            {
                return;
            }

            var salesDocument = (SalesDocument)partialDocument.SalesDocumentManager.CurrentDocument;

            var logMessage = new StringBuilder();
            logMessage.AppendLine("CRITICAL | DivAccountUI.SaveDocument | Persistência falhou após emissão fiscal");
            logMessage.AppendLine("O documento de venda não foi salvo no banco, porém a emissão fiscal foi concluída.");
            logMessage.AppendLine("=== Erro ===");
            logMessage.AppendLine(ex.ToString());
            logMessage.AppendLine("=== SalesDocument (falhou ao salvar) ===");
            // The summary sums the quantities of all details and joins the item keys and payment
            // mechanisms with ", ".
            logMessage.AppendLine(new
            {
                salesDocument.Guid,
                salesDocument.CreateDate,
                salesDocument.DocumentIdentifier,
                salesDocument.TotalAmount,
                salesDocument.PaidAmount,
                TotalQuantity = salesDocument.Details.Sum(d => d.Quantity),
                Items = string.Join(", ", salesDocument.Details.Select(d => d.ItemKeyId)),
                PaymentModes = string.Join(", ", salesDocument.PaymentDetails.Select(p => p.PaymentMechanism)),
            }.ToJson());
            logMessage.AppendLine("=== FiscalDocument (emitido) ===");
            logMessage.Append(fiscalDocumentInfo.ToJson());

            Log.Write(logMessage.ToString());
        }
    }
}
