/*
 * Cancels a finished sales document by running an ordered list of steps, each returning a
 * FunctionResponse, and stopping at the first one that fails. Two entry points build that list:
 * the delivery flow uses a short set, and the table flow adds a voucher confirmation, card
 * terminal, TEF, casino, prepaid-card and cash-machine steps. LoadPaymentDetails must run first,
 * because later steps read the payment data it puts on the header. VoidSalesDocument copies the
 * bodies and header into the cancelled tables and removes the originals. Only when every step
 * succeeds does CompleteCancellationProcess clear links, notify terminals and print from those
 * cancelled tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.Util;

namespace XRest.LR_Business
{
    /// <summary>
    /// Holds one database context and the provider and business objects built from it, so every
    /// step works on the same context.
    /// </summary>
    public class SalesDocumentVoider
    {
        /// <summary>
        /// Database context handed to every provider and business object this class creates.
        /// </summary>
        private readonly RalnoRa.Data.DbUniversal _currentDb;
        /// <summary>
        /// Status of the last refund made by RefundTransactionProcessor; that method resets and
        /// fills it, and RefundPaymentGuita reads it to build its error text.
        /// </summary>
        private TransactionDataResponse _transactionDataResponse;
        /// <summary>
        /// Built once from the context; used to read bodies, clear the conversion flag and read the
        /// sale's extra loyalty info.
        /// </summary>
        private readonly SalesDocumentProvider _salesDocumentProvider;
        /// <summary>
        /// Deletes every row of a document number from a named table, both to roll back cancelled
        /// copies and to remove the originals.
        /// </summary>
        private readonly RalnoRa.Business.DocumentBodyBO _documentBodyBO;

        /// <summary>
        /// The two helpers are created here so they share the caller's context; the header business
        /// object is instead created per call in each entry point.
        /// </summary>
        public SalesDocumentVoider(RalnoRa.Data.DbUniversal dbContext)
        {
            _currentDb = dbContext;
            _salesDocumentProvider = new SalesDocumentProvider(dbContext);
            _documentBodyBO = new RalnoRa.Business.DocumentBodyBO(dbContext);
        }

        public RalnoRa.Entities.FunctionResponse VoidDeliveryDocument(RalnoRa.Entities.DocumentHeaderBE documentHeader)
        {
            // Returned only when all steps pass; a failing step returns its own response instead,
            // so the caller sees that step's error.
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            try
            {
                // Created once and passed to both the payment loading step and the void step, so
                // both use the same object.
                var documentHeaderBO = new RalnoRa.Business.DocumentHeaderBO(_currentDb);

                // Order matters: the payment data load comes first because RefundPayment reads it,
                // the checks and reason prompt come before any money moves, and the database void
                // comes after the refund. Steps that already ran are not reversed when a later one
                // fails.
                var steps = new List<Func<RalnoRa.Entities.FunctionResponse>>
                {
                    () => LoadPaymentDetails(documentHeader, documentHeaderBO),
                    () => VerifyCanCancelDocument(documentHeader),
                    () => AddCancelationReasonIfRequired(documentHeader),
                    () => ExecuteFiscalCancelationForBrazil(documentHeader),
                    () => RefundPayment(documentHeader),
                    () => VoidSalesDocument(documentHeader, documentHeaderBO),
                };

                // Each step runs in list order only when reached; the loop returns the first
                // response whose Success is false, and no later step runs.
                foreach (var step in steps)
                {
                    var result = step();
                    if (!result.Success) return result;
                }

                // Runs only after every step passed; it reads the cancelled body table that
                // VoidSalesDocument filled.
                CompleteCancellationProcess(documentHeader);

                return response;
            }
            catch (System.Exception ex)
            {
                // Exceptions from any step are logged here and rethrown unchanged, so the caller
                // still receives them.
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Voids a Table sales document, meaning that it will be converted into a document marked as deleted.
        /// </summary>
        /// <param name="documentHeader">The document header to void</param>
        public RalnoRa.Entities.FunctionResponse VoidTableSalesDocument(RalnoRa.Entities.DocumentHeaderBE documentHeader)
        {
            // Uses the same step loop as VoidDeliveryDocument with more steps; on success the same
            // completion runs.
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            try
            {
                var documentHeaderBO = new RalnoRa.Business.DocumentHeaderBO(_currentDb);

                // Compared with the delivery flow, CheckVoucherUsage asks the user before anything
                // changes, and the terminal, TEF, casino and prepaid-card steps run after the
                // generic refund. The cash-machine step runs after the document has already moved
                // to the cancelled tables. A cash-machine failure therefore returns an error with
                // the void already stored and the completion step skipped.
                var steps = new List<Func<RalnoRa.Entities.FunctionResponse>>
                {
                    () => LoadPaymentDetails(documentHeader, documentHeaderBO),
                    () => VerifyCanCancelDocument(documentHeader),
                    () => CheckVoucherUsage(documentHeader),
                    () => AddCancelationReasonIfRequired(documentHeader),
                    () => ExecuteFiscalCancelationForBrazil(documentHeader),
                    () => RefundPayment(documentHeader),
                    () => RefundTPAIngenico(documentHeader),
                    () => RefundTef(documentHeader),
                    () => TryAnnulCasinoCustomerDiscount(documentHeader),
                    () => RefundPrepaidCardBalance(documentHeader),
                    () => VoidSalesDocument(documentHeader, documentHeaderBO),
                    () => ProcessCashMachinePaymentIfApplicable(documentHeader),
                };

                // Stops at the first failing step and returns that step's response.
                foreach (var step in steps)
                {
                    var result = step();
                    if (!result.Success) return result;
                }

                CompleteCancellationProcess(documentHeader);

                return response;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the caller still handles it.
                Log.Write(ex);
                throw;
            }
        }

        private RalnoRa.Entities.FunctionResponse VerifyCanCancelDocument(DocumentHeaderBE documentHeader)
        {
            // Checks run in a fixed order and the first failure returns at once, so a refused
            // document reports only one reason.
            var fr = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            // Either lookup is null when the id is absent from the global lists; the rules below
            // test for null and then do not apply.
            var fiscalDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.Id == documentHeader.DocumentTypeId);
            var fiscalDocSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Find(x => x.Id == documentHeader.SerieId);

            // Documents of a series filled by automatic billing (source 5) are always refused, before
            // any other check is made.
            if (fiscalDocSerie != null && fiscalDocSerie.SourceBilling == 5)
            {
                fr.AppendError(Language.Translate(40144));
                return fr;
            }

            // This rule needs all three conditions: a known document type, a signed document, and
            // the advanced flag set.
            if (fiscalDocType != null && fiscalDocType.IsSignedDocument() && RalnoRa.Business.FlagSettingsManager.HasFlag<RalnoRa.Entities.AdvancedFlags>(RalnoRa.Entities.AdvancedFlags.RestrictNonConformSaftAnnulment))
            {
                // Compares dates only, ignoring time, and refuses when the last submission day is
                // on or after the creation day. For example, a document created on the same day as
                // the last submission is refused.
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate.Date >= documentHeader.CreationDate.Date)
                {
                    fr.AppendError("Está tentar anular um documento cuja data de emissão é inferior à data de submissão do último SAFT. Não é permitido anular este documento.");
                    return fr;
                }
            }

            // A document that other documents were created from cannot be cancelled.
            if (DocumentHasDestinations(documentHeader))
            {
                fr.AppendError(Language.Translate(14548));
                return fr;
            }

            // A document already settled through a receipt is also refused; this provider is
            // created without the context.
            if (new ReceiptDocumentProvider().ReceiptContainsDocument(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number))
            {
                fr.AppendError(Language.Translate(14305));
                return fr;
            }

            return fr;
        }

        private RalnoRa.Entities.FunctionResponse RefundPayment(DocumentHeaderBE documentHeader)
        {
            // This reads PaymentTypeEntity, which LoadPaymentDetails sets from the global
            // list. That step must run first. A payment type missing from that list passes through.
            switch (documentHeader.PaymentTypeEntity?.PaymentMechanism)
            {
                case "MW":
                    return RefundPaymentMBWay(documentHeader);
                case "GA":
                    return RefundPaymentGuita(documentHeader);
                // Any other mechanism, and a null one, returns success with error display off, so
                // this step has no effect for them.
                default:
                    return new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = false };
            }
        }

        private RalnoRa.Entities.FunctionResponse RefundPaymentMBWay(DocumentHeaderBE documentHeader)
        {
            // Three conditions are checked in order, each becoming an error: no stored MW payment
            // detail for the document, no internet connection, or a refund the remote call did not
            // confirm.
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
            var paymentDetail = new RalnoRa.Data.PaymentMBWayDetailsProvider(_currentDb).GetByDocumentGuid(documentHeader.Guid);
            if (paymentDetail == null)
            {
                response.AppendError(Language.Translate(2083));
                return response;
            }

            if (!RalnoRa.Utils.NetworkUtils.CheckForInternetConnection(true))
            {
                response.AppendError(Language.Translate(46096));
                return response;
            }

            // Blocks on the async call through Result. The total is stored as text and parsed with
            // decimal.Parse, which uses the current culture and throws on text it cannot read;
            // such an exception reaches the entry point's catch.
            if (!ExecuteRefundMBway(documentHeader.DocumentIdentifier, decimal.Parse(documentHeader.ActualCurrencyTotal), documentHeader.ActualCurrencyKeyId, paymentDetail.TransactionId).Result)
            {
                response.AppendError(Language.Translate(46095));
                return response;
            }
            return response;
        }

        private RalnoRa.Entities.FunctionResponse RefundPaymentGuita(DocumentHeaderBE documentHeader)
        {
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            // The token returned with the waiting dialog is cancelled in the finally block, so the
            // dialog closes on every path, including early returns and exceptions.
            var cancellationToken = MessageDispatcher.ShowWaitingDialog("Processando reembolso...", true);

            try
            {
                // The refund needs the stored GA transaction of this document; without it the step
                // fails with the same message as the MW path.
                var paymentDetail = new RalnoRa.Data.Providers.GuitaPaymentDetailProvider(_currentDb).GetByDocumentGuid(documentHeader.Guid);

                if (paymentDetail == null)
                {
                    response.AppendError(Language.Translate(2083));
                    return response;
                }

                if (!RalnoRa.Utils.NetworkUtils.CheckForInternetConnection(true))
                {
                    response.AppendError(Language.Translate(46096));
                    return response;
                }

                // Blocks on the async refund; the transaction id is passed as text.
                if (!RefundTransactionProcessor(paymentDetail.TransactionId.ToString()).Result)
                {
                    // When the status call returned a reason, its description and message are
                    // shown joined by a period; otherwise the generic refund error is used. This
                    // relies on RefundTransactionProcessor having just set
                    // _transactionDataResponse.
                    response.AppendError(_transactionDataResponse?.StatusReason != null ? $"{_transactionDataResponse.StatusReason.Description}. {_transactionDataResponse.StatusReason.Message}" : Language.Translate(46095));
                    return response;
                }
            }
            finally
            {
                cancellationToken.Cancel();
            }

            return response;
        }

        /// <summary>
        /// True when either store links the document onward; VerifyCanCancelDocument treats that as
        /// grounds to refuse.
        /// </summary>
        private bool DocumentHasDestinations(RalnoRa.Entities.DocumentHeaderBE document)
        {
            // The relations table is checked first by type, series and number, and a hit returns
            // without loading references.
            if (new DocumentsRelationsProvider(_currentDb).DocumentIsRelated(document.DocumentTypeId, document.SerieId, document.Number))
                return true;

            var references = new DocumentReferenceProvider(_currentDb).GetAllForDocument(document.Guid, DocumentRelationType.SalesDocument);

            // Only references whose origin is this same document count, and a null list counts as
            // none.
            return references != null && references.Exists(reference => reference.OriginDocumentGuid == document.Guid);
        }

        private async Task<bool> ExecuteRefundMBway(String DocumentIdentifier, decimal ActualCurrencyTotal, String ActualCurrencyKeyId, String TransactionId)
        {
            // Sends the document identifier, amount, currency and original transaction id; the
            // current time is passed as text in the current culture's format.
            var queryExecutePayment = await new RalnoRa.Business.SIBS.SIBSPaymentManager().ExecutePaymentEndpointBackOfficeAsync("RefundPayment", System.DateTime.Now.ToString(), DocumentIdentifier, ActualCurrencyTotal, ActualCurrencyKeyId, TransactionId);
            // Returns true only when the call succeeded, data is present and the payment status is
            // exactly "Success"; anything else, including other casing, returns false.
            if (queryExecutePayment.Success && queryExecutePayment.Data != null && queryExecutePayment.Data.PaymentStatus == "Success")
            {
                return true;
            }

            return false;
        }

        private async Task<bool> RefundTransactionProcessor(string parentTransactionId)
        {
            RalnoRa.Business.Guita.ApiManager apiManager = new RalnoRa.Business.Guita.ApiManager();
            // Reset before each call, so a failure before the status query leaves no status from
            // an earlier refund for RefundPaymentGuita to show.
            _transactionDataResponse = null;

            try
            {
                var refund = new GenerateRefund()
                {
                    ParentTransactionId = parentTransactionId,
                };

                // Creating the refund returns a location; without one the refund counts as failed
                // and no status is read.
                LocationResponse createRefund = await apiManager.GenerateRefundPayment(refund);
                if (createRefund.Location == null)
                {
                    return false;
                }

                // The status is read once, straight after creation, with no retry.
                _transactionDataResponse = await apiManager.GetPaymentStatus(createRefund.Location);

                if (_transactionDataResponse == null)
                {
                    return false;
                }

                // Only type "refund" with status "accepted" counts as success. Any other state
                // returns false but stays in the field for the error text.
                if (_transactionDataResponse.Type == "refund" && _transactionDataResponse.Status == "accepted")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown; RefundPaymentGuita's finally block still closes the waiting
                // dialog.
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        private RalnoRa.Entities.FunctionResponse RefundTPAIngenico(RalnoRa.Entities.DocumentHeaderBE documentHeader)
        {
            // The helper's result is wrapped into a FunctionResponse with error display on, so its
            // outcome decides whether the table flow continues.
            var response = TpaMachineTransactionHelpers.Refund(documentHeader, false, _currentDb);
            return new RalnoRa.Entities.FunctionResponse(response) { CanShowErrorMessage = true };
        }

        /// <summary>
        /// Refunds the TEF data associated with the provided document identifier, if any exists.
        /// </summary>
        /// <param name="documentHeader">The document containing the Tef transaction.</param>
        /// <returns></returns>
        private RalnoRa.Entities.FunctionResponse RefundTef(DocumentHeaderBE documentHeader)
        {
            // Sales that did not go through TEF skip this step with a plain success.
            if (!RalnoRa.Business.Brazil.Tef.TefTransactionManager.SaleRequestsTefProcessing(documentHeader))
                return new FunctionResponse(true);

            var gateway = new Tef.TefGateway(_currentDb);

            // Waits for the async refund, found by the document Guid, before continuing.
            var response = MessagePumpParallelWaiter.WaitFor(gateway.RefundWithFeedbackAsync(documentHeader.Guid));

            // Coupons are handled from the response data before Success is looked at, so a failed
            // refund can still print.
            Tef.TefCouponPrintManager.PrintCouponsIfNeeded(response.ResponseData, null);

            // The gateway's response is the step result, so a failed TEF refund stops the table
            // flow.
            return response;
        }

        private RalnoRa.Entities.FunctionResponse TryAnnulCasinoCustomerDiscount(DocumentHeaderBE documentHeader)
        {
            // If using the casino customer card and we are deleting a document that has already a Customer attached
            if (GlobalVars.GlobalUsingCustomerBarDiscount && documentHeader.EntityKeyId != "0" && GlobalVars.GlobalDictionaryEntities.ContainsKey(documentHeader.EntityKeyId))
            {
                var casino = new RalnoRa.Business.CasinoAPI();
                var customer = GlobalVars.GlobalDictionaryEntities[documentHeader.EntityKeyId];

                // The stored card value is decrypted before it goes to the casino service,
                // together with the document identifier and a fresh Guid for the request.
                if (!string.IsNullOrWhiteSpace(customer.CustomerCard))
                {
                    casino.RequestDiscountAnnulment(SimpleCrypt.Decrypt(customer.CustomerCard, "CUSTOMER_CARD_PASSWORD_PLACEHOLDER"), documentHeader.DocumentIdentifier, Guid.NewGuid().ToString());
                }
            }

            // Always returns success, whatever the annulment request did, so a casino problem
            // never stops the void.
            return new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
        }

        private RalnoRa.Entities.FunctionResponse RefundPrepaidCardBalance(RalnoRa.Entities.DocumentHeaderBE documentHeader)
        {
            // The discount series comes from the table object the sale was made on.
            var discountSerie = new RalnoRa.Business.TableManager(_currentDb).GetSeriesDiscountForTable(documentHeader.SaleZoneAreaObjectId);

            // Credits the card only for documents keyed "FCN" with a positive total, and only when
            // the table's series uses prepaid cards and is not of the Discount type. For a total
            // of 12.00, the card gets 12.00 back with no bonus.
            if (documentHeader.DocumentKeyId == "FCN" && documentHeader.Total > 0 && discountSerie?.PrepaidCards == true && discountSerie.SerieType != SeriesDiscountType.Discount)
            {
                // Falls back to the first payment type when the document's type is missing from
                // the global list; an empty list makes that index throw.
                var paymentType = GlobalVars.GlobalListPaymentType.Find(o => o.Id == documentHeader.PaymentType) ?? GlobalVars.GlobalListPaymentType[0];

                // The card number used is the table object id itself, and the current employee and
                // global customer are recorded on the movement.
                var prePaymentInfo = new PrePaymentInfo
                {
                    XConf = GlobalVars.GlobalXConfigBE,
                    CardNumber = documentHeader.SaleZoneAreaObjectId,
                    Amount = documentHeader.Total,
                    Bonus = 0,
                    Description = Language.Translate(42439),
                    PaymentType = paymentType,
                    FromExternalDevice = false,
                    EmployeeNumber = GlobalVars.GlobalEmployeeNumber,
                    Customer = GlobalVars.GlobalCustomer
                };

                var prepaidCardsManager = new CheckingAccountCardsBO(_currentDb);

                // Its result is not read, and the step returns success either way.
                prepaidCardsManager.RegisterPrePayment(prePaymentInfo, true);
            }

            return new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
        }

        /// <summary>
        /// If the client country is Portugal or Angola, or a Brazilian fiscal document exists, asks for a cancelation reason
        /// </summary>
        /// <param name="documentHeader"></param>
        private RalnoRa.Entities.FunctionResponse AddCancelationReasonIfRequired(DocumentHeaderBE documentHeader)
        {
            // A prompt appears only for country code 351 or 244, or when a Brazilian fiscal
            // generator is active and this document has NFC-e records. The NFC-e lookup runs only
            // when a generator is active.
            var fr = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244 || (RalnoRa.Business.Brazil.BRFiscalDocumentManager.HasActiveDocumentGenerator && new RalnoRa.Business.Brazil.SalesNFCeProvider().Get(documentHeader.Guid).Count != 0))
            {
                if (SolroMex.ClientCountryCode == 351)
                {
                    // For country code 351, a transport document (invoice type GT, GR, GA, GC or
                    // GD) that already has an AT code and whose load time has passed is refused,
                    // and no reason is asked for.
                    if ((documentHeader.InvoiceType == "GT" || documentHeader.InvoiceType == "GR" || documentHeader.InvoiceType == "GA" || documentHeader.InvoiceType == "GC" || documentHeader.InvoiceType == "GD")
                        && documentHeader.LoadPlaceDate <= DateTime.Now && !string.IsNullOrEmpty(documentHeader.ATDocCodeId))
                    {
                        fr.AppendError("O Documento que pretende anular já foi comunicado à AT e a hora de carga é inferior á data atual.");
                        return fr;
                    }
                }

                var reason = new ReasonUI(Language.Translate(12286), WidgetUtil.GetActiveWindow());
                // Only a -3 result stores the text. Closing the dialog any other way leaves
                // StatusReason as it was and the step still succeeds, so a reason is never
                // required.
                if (reason.Run() == -3) //response == ok
                {
                    // Kept on the header, which InsertCanceledHeader later writes to the cancelled
                    // header table.
                    documentHeader.StatusReason = reason.ReasonText;
                }
            }

            return fr;
        }

        /// <summary>
        /// Cancels the associated fiscal document when a Brazilian fiscal document generator is active
        /// </summary>
        /// <param name="documentHeader"></param>
        private RalnoRa.Entities.FunctionResponse ExecuteFiscalCancelationForBrazil(DocumentHeaderBE documentHeader)
        {
            var fr = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
            // Runs only with an active Brazilian generator; otherwise the step succeeds.
            if (RalnoRa.Business.Brazil.BRFiscalDocumentManager.HasActiveDocumentGenerator)
            {
                var nfce = new RalnoRa.Business.Brazil.BRFiscalDocumentManager(_currentDb);
                var response = nfce.VoidDocument(documentHeader);

                if (!response.Success)
                {
                    // The fiscal manager's error text is copied into this step's response, which
                    // stops the flow before any refund step.
                    fr.AppendError(response.GetErrorMessage());
                    return fr;
                }
            }

            return fr;
        }

        /// <summary>
        /// Runs after a successful void; the calls here return no result that is checked.
        /// </summary>
        private void CompleteCancellationProcess(RalnoRa.Entities.DocumentHeaderBE documentHeader)
        {
            // Clearing order conversion
            _salesDocumentProvider.ClearConversionFlag(documentHeader.Guid);
            // Clearing order delivery
            new DocumentReferenceProvider(_currentDb).DeleteAllForDocument(documentHeader.Guid);
            // Notify other terminals
            var terminalProvider = new TerminalProvider(_currentDb);
            terminalProvider.NotifyTerminals_Configuration();
            // Printing comes last because it reads the cancelled tables.
            HandleCancelationPrinting(documentHeader);
        }

        private RalnoRa.Entities.FunctionResponse ProcessCashMachinePaymentIfApplicable(DocumentHeaderBE documentHeader)
        {
            // The step succeeds unless the cash machine was started and did not complete.
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
            var docType = GlobalVars.GlobalListXConfigDocumentsTypes.LastOrDefault(o => o.Id == documentHeader.DocumentTypeId);
            var paymentType = GlobalVars.GlobalListPaymentType.Find(x => x.Id == documentHeader.PaymentType);

            // All conditions must hold: a nonzero total, a known invoice type, a payment type
            // whose mechanism is NU, and a configured cash machine.
            if (documentHeader.Total != 0 && docType != null && docType.IsInvoice() && paymentType != null && paymentType.PaymentMechanism == PaymentMechanism.NU.ToString() && RalnoRa.Business.CashMachine.HasConfiguredMachine)
            {
                var transactionManager = new RalnoRa.Business.CashMachineTransactionManager(_currentDb);
                // Passes the document total as is, sign included; WaitForCompletion then blocks,
                // and false becomes an error carrying the global cash-machine message.
                transactionManager.Payment(documentHeader.Total);
                var success = transactionManager.WaitForCompletion();

                if (!success)
                {
                    response.AppendError(GlobalVars.GlobalCashMachineError);
                    return response;
                }
            }

            return response;
        }

        private RalnoRa.Entities.FunctionResponse CheckVoucherUsage(DocumentHeaderBE documentHeader)
        {
            var response = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
            // Looks up a voucher issued by this document.
            var voucher = new VoucherProvider(_currentDb).GetForDocument(documentHeader.Guid);

            // Only a voucher with part of its value already spent needs confirmation; an unspent
            // or missing voucher passes.
            if (voucher != null && voucher.SpentValue > 0)
            {
                // The message shows the voucher's total and spent values, formatted with its
                // currency mask.
                var message = Language.Translate(46925, voucher.TotalValue.ToString(voucher.Currency.MaskCurrency(false, true)), voucher.SpentValue.ToString(voucher.Currency.MaskCurrency(false, true)));

                // Only an explicit No stops the flow; any other answer continues to the void,
                // which later marks the voucher void.
                if (MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, message) == MessageDG.MessageResponse.No)
                {
                    response.AppendError("Operação cancelada pelo utilizador devido ao uso prévio do voucher.");
                    return response;
                }
            }

            return response;
        }

        /// <summary>
        /// Handle the priting of the cancellation receipt
        /// </summary>
        /// <param name="documentHeader"></param>
        private void HandleCancelationPrinting(DocumentHeaderBE documentHeader)
        {
            // The document type is the last match in the global list.
            var docType = GlobalVars.GlobalListXConfigDocumentsTypes.LastOrDefault(o => o.Id == documentHeader.DocumentTypeId);
            var serie = new DocumentSeriesProvider(_currentDb).Get(documentHeader.SerieId);
            // Bodies are read from DocBodysCanceled, so lines exist here only after
            // CancelDocumentBodies has written them.
            var listDocBodys = new SalesDocumentProvider().GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, "DocBodysCanceled");

            // Print system type 1 uses a configured report. Otherwise the basic template is used,
            // unless the country code is 55, in which case nothing prints here.
            if (docType != null && docType.PrintSystemType == 1)
            {
                PrintUsingSyvoVans(documentHeader, listDocBodys, docType, serie);
            }
            else if (SolroMex.ClientCountryCode != 55)
            {
                PrintCancelationViaBasicTemplate(documentHeader, listDocBodys, docType, serie);
            }
        }

        private void PrintUsingSyvoVans(DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocBodys, XConfigDocumentsTypesBE docType, XConfigDocumentsSeriesBE serie)
        {
            try
            {
                var reportProvider = new RalnoRa.Data.Providers.ReportProvider(_currentDb);
                // Picks the last visible report of this terminal named "FCONTA," plus the document
                // type key, for example "FCONTA,FS" for key FS; with no match nothing prints.
                var docReport = reportProvider.GetAll(IniFile.Terminal).LastOrDefault(o => o.Name.Equals("FCONTA," + docType.KeyId) && o.Visible);
                if (docReport != null)
                {
                    SyvoVansUtil.Print(docReport, documentHeader, listDocBodys, docType, serie);
                }
            }
            catch (Exception ex)
            {
                // Print errors are logged and not rethrown, so a print failure does not affect the
                // finished cancellation.
                Log.Write(ex);
            }
        }

        private void PrintCancelationViaBasicTemplate(DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocBodys, XConfigDocumentsTypesBE docType, XConfigDocumentsSeriesBE serie)
        {
            // An entity missing from the global list is replaced by an empty one so printing can
            // go on.
            var entity = GlobalVars.GlobalListEntity.Find(x => x.KeyId == documentHeader.EntityKeyId) ?? new Entity();
            // A null key is passed to the balance query as an empty string.
            entity.Balance = new EntityProvider(_currentDb).GetCustomerBalance(documentHeader.EntityKeyId ?? "");
            var tableArea = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(documentHeader.SaleZoneAreaObjectId);
            var user = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
            // Adds the change back to the total; a total of 8.50 with 1.50 change prints 10.00.
            var TotalAmount = documentHeader.Total + documentHeader.Change;
            var serieRegime = Language.Translate(5040);
            // Passes the cancelled body and header table names, so the template reads the
            // cancelled copies.
            XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, documentHeader, listDocBodys, TotalAmount,
                documentHeader.Change, "DocBodysCanceled", serieRegime, true, "DocHeadersCanceled", serie, docType, tableArea, user, entity);
        }

        private RalnoRa.Entities.FunctionResponse VoidSalesDocument(DocumentHeaderBE documentHeader, RalnoRa.Business.DocumentHeaderBO documentHeaderBO)
        {
            var fr = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };

            try
            {
                string headerTableName;
                string bodyTableName;
                // The out names record which table pair held the bodies, regular or manual, so the
                // originals are later deleted from the right tables.
                var docBodys = LoadDocumentBodies(documentHeader, _salesDocumentProvider, out headerTableName, out bodyTableName);

                // A document with no bodies in either pair cannot be voided.
                if (docBodys == null || docBodys.Count == 0)
                {
                    fr.AppendError(Language.Translate(2083));
                    return fr;
                }

                // These four steps run on the bodies as stored, before their values are made
                // positive. They are not undone if writing the cancelled copies fails.
                UpdateItemContractDetails(documentHeader, docBodys);
                InactivateItemContracts(documentHeader, docBodys);
                UpdateItemStock(documentHeader);
                VoidVoucher(documentHeader);

                // On failure the cancelled bodies have already been removed and the originals are
                // untouched.
                if (!CancelDocumentBodies(documentHeader, docBodys, _salesDocumentProvider))
                {
                    fr.AppendError(Language.Translate(2083));
                    return fr;
                }

                // On success the originals are deleted; on failure the cancelled bodies are
                // removed again.
                if (!InsertCanceledHeader(documentHeader, documentHeaderBO, headerTableName, bodyTableName))
                {
                    fr.AppendError(Language.Translate(2083));
                    return fr;
                }

                // These run only after the document has moved; the bodies they receive now carry
                // positive values and the deleted flag set by CancelDocumentBodies.
                SendCanceledSalesDocumentToAgt(documentHeader, docBodys);
                ClearAccountingRecords(documentHeader);
                RestoreVoucherBalance(documentHeader);
                UpdateLoyaltySystem(documentHeader, docBodys);

                return fr;
            }
            catch (System.Exception ex)
            {
                // Logged and rethrown to the entry point, which logs it again.
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        private void SendCanceledSalesDocumentToAgt(DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodies)
        {
            try
            {
                // Applies only when the AO electronic invoice setting is on and the transaction
                // history shows the document was sent before.
                if (!RalnoRa.Utils.GlobalVars.IsElectronicInvoiceAOConfigured)
                {
                    return;
                }

                var agtHistoryProvider = new RalnoRa.Data.Providers.AgtTransactionHistoryProvider();
                if (!agtHistoryProvider.Exists(documentHeader.Guid))
                {
                    return;
                }

                // Recalculates the header from the now-positive bodies before sending it as
                // cancelled.
                new RalnoRa.Business.DocumentHeaderBO(_currentDb).CalculateHeader(documentHeader, documentBodies, false);
                var manager = new RalnoRa.Business.AgtDocumentManager();
                manager.SendSalesDocument(documentHeader, documentBodies, RalnoRa.Business.AgtDocumentType.Cancelled, null, true);
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so sending the cancellation cannot fail the
                // void.
                RalnoRa.Utils.Log.Write(exception);
            }
        }

        private List<DocumentBodyBE> LoadDocumentBodies(DocumentHeaderBE documentHeader, SalesDocumentProvider provider, out string headerTableName, out string bodyTableName)
        {
            // The regular tables are tried first.
            headerTableName = "DocumentsHeaders";
            bodyTableName = "DocumentsBodys";

            var result = provider.GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, bodyTableName);

            // An empty or null result switches both names to the manual tables. If those are empty
            // too, the manual result is returned with the manual names.
            if (result == null || result.Count == 0)
            {
                headerTableName = "DocHeadersManual";
                bodyTableName = "DocBodysManual";

                result = provider.GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, bodyTableName);
            }

            return result;
        }

        /// <summary>
        /// Loads the invoice payment details into the header that is about to void.
        /// </summary>
        private RalnoRa.Entities.FunctionResponse LoadPaymentDetails(DocumentHeaderBE header, RalnoRa.Business.DocumentHeaderBO headerBO)
        {
            // This step always succeeds.
            var fr = new RalnoRa.Entities.FunctionResponse(true) { CanShowErrorMessage = true };
            // RestoreVoucherBalance later iterates this list.
            header.InvoicePaymentDetailsList = headerBO.SelectInvoicePaymentDetailsHeaderList(header.Number, header.SerieId, header.DocumentTypeId);
            // Null when the payment type id is not in the global list, which makes RefundPayment
            // skip.
            header.PaymentTypeEntity = GlobalVars.GlobalListPaymentType.Find(x => x.Id == header.PaymentType);
            return fr;
        }

        private void UpdateItemContractDetails(DocumentHeaderBE header, List<DocumentBodyBE> docBodies)
        {
            var references = new DocumentReferenceProvider(_currentDb).GetAllForItemContractFromDocument(header.Guid);
            var docType = GlobalVars.GlobalListXConfigDocumentsTypes.LastOrDefault(o => o.Id == header.DocumentTypeId);

            // Only document types with invoice type "DI" and at least one sales-to-contract
            // reference rewind contract totals.
            if (docType == null || !references.Any(x => x.RelationType == DocumentRelationType.SalesDocumentToItemContract) || docType.InvoiceType != "DI")
                return;

            var itemContractDetailProvider = new RalnoRa.Data.ItemContractDetailRecordProvider(_currentDb);
            var itemContractManager = new RalnoRa.Business.ItemContractManager(_currentDb);

            foreach (var item in references.Where(x => x.RelationType == DocumentRelationType.SalesDocumentToItemContract))
            {
                //Loads the Item Contract Detail
                var detailRecord = itemContractDetailProvider.Get(item.OriginBodyGuid);

                //Gets the DocumentBodyBE to update
                var body = docBodies.Find(x => x.Guid == item.DestinationBodyGuid);

                // A reference whose body is not on this document, or whose item is missing from
                // the global dictionary, is skipped.
                if (body != null && GlobalVars.GlobalDictionaryItems.ContainsKey(detailRecord.ItemKeyId))
                {
                    var taxInclude = GlobalVars.GlobalDictionaryItems[detailRecord.ItemKeyId].TaxInclude;

                    //Update Item Contract Detail Record with the rewind values
                    detailRecord.TotalQuantity -= body.Quantity;
                    // Subtracts the gross total for items priced with tax included, and the net
                    // amount otherwise.
                    detailRecord.TotalValue -= taxInclude ? body.Total : body.TotalNetAmount;

                    // Totals never go below zero: a detail with quantity 3 and a body of 5 gives
                    // -2, which is stored as 0.
                    detailRecord.TotalQuantity = Math.Max(0, detailRecord.TotalQuantity);
                    detailRecord.TotalValue = Math.Max(0, detailRecord.TotalValue);

                    itemContractDetailProvider.Save(detailRecord, false);
                }
            }

            // Each distinct origin document across all the references has its record values
            // recomputed once, after all details are saved.
            foreach (Guid guid in references.Select(x => x.OriginDocumentGuid).Distinct())
            {
                itemContractManager.UpdateItemContractRecordValues(guid);
            }
        }

        private void InactivateItemContracts(DocumentHeaderBE header, List<DocumentBodyBE> docBodies)
        {
            // Selects only the lines whose item type is ItemContract.
            var itemContractBodies = docBodies.Where(x => x.ItemType == (int)ItemType.ItemContract).ToList();
            if (!itemContractBodies.Any())
                return;

            var itemContractManager = new RalnoRa.Business.ItemContractManager(_currentDb);

            // The manager is called once per contract line, each time with the header.
            foreach (var body in itemContractBodies)
            {
                itemContractManager.InactiveItemContractRecord(header);
            }
        }

        private void UpdateItemStock(DocumentHeaderBE header)
        {
            // The stock update reads the document's stock orders, so it runs before they are
            // deleted.
            var provider = new RalnoRa.Data.ItemStockProvider(_currentDb);

            // Update @ItemsStock from @DocBodyOrders
            provider.UpdateItemStockFromDocument(header.Guid, true);

            // Clear bodies @DocBodyOrders referring to guid
            provider.DeleteStockOrders(header.Guid);

            // Also update batch stock and clean leftovers
            if (_currentDb.DbType == DbTypes.MYSQL)
            {
                // Batch stock is handled only on MySQL, in the same order: update quantities, then
                // dates, then delete the batch orders.
                var batchProvider = new RalnoRa.Data.ItemBatchStockOrdersProvider(_currentDb);

                // Update @ItemsBatchStock from @ItemsBatchStockOrders
                batchProvider.UpdateItemBatchStockFromDocument(header.Guid, true);

                // Update @ItemsBatchStock Stock Entrance/Exit Date
                batchProvider.UpdateItemBatchStockDatesFromDocument(header.Guid);

                // Clears bodies @ItemsBatchStockOrders referring to guid
                batchProvider.DeleteBatchStockOrders(header.Guid);
            }
        }

        private void VoidVoucher(DocumentHeaderBE header)
        {
            var endValeProvider = new VoucherProvider(_currentDb);
            // Marks the vouchers linked to this document's Guid as void.
            endValeProvider.SetVoidFromDocGuid(header.Guid);
        }

        private bool CancelDocumentBodies(DocumentHeaderBE header, List<DocumentBodyBE> docBodies, SalesDocumentProvider provider)
        {
            // Every body is changed in place, so the caller's list holds the positive values
            // afterwards.
            foreach (var body in docBodies)
            {
                //  Have to make the values positive before inserting in the db
                body.Quantity = Math.Abs(body.Quantity);
                body.Total = Math.Abs(body.Total);
                body.TotalTaxes = Math.Abs(body.TotalTaxes);
                body.TotalIncome = Math.Abs(body.TotalIncome);
                body.TotalDiscounts = Math.Abs(body.TotalDiscounts);
                body.RetailPrice = Math.Abs(body.RetailPrice);
                body.Deleted = true;
                body.DeletedDate = DateTime.Now;

                // A nonzero return means failure. All cancelled rows for this number are then
                // removed, including lines written earlier in this loop, and the loop stops.
                if (provider.DocumentBodyInsert(body, "DocBodysCanceled") != 0)
                {
                    //Delete if something goes wrong
                    _documentBodyBO.DeleteAllDocumentsOfNumber("DocBodysCanceled", header.DocumentTypeId, header.SerieId, header.Number);
                    return false;
                }
            }

            return true;
        }

        private bool InsertCanceledHeader(DocumentHeaderBE header, RalnoRa.Business.DocumentHeaderBO headerBO, string headerTable, string bodyTable)
        {
            // The header is flagged before the insert; the closing employee is written only when
            // the logged-in number is positive.
            header.Deleted = true;
            header.CloseDate = DateTime.Now;
            if (GlobalVars.GlobalEmployeeNumber > 0) header.CloseUserId = GlobalVars.GlobalEmployeeNumber;

            // Try to insert the header into the @DocHeadersCanceled table
            if (headerBO.DbInsert(header, "DocHeadersCanceled") == 0)
            {
                // If everything is okay, delete the original document
                // from its original header and body tables
                _documentBodyBO.DeleteAllDocumentsOfNumber(headerTable, header.DocumentTypeId, header.SerieId, header.Number);
                _documentBodyBO.DeleteAllDocumentsOfNumber(bodyTable, header.DocumentTypeId, header.SerieId, header.Number);
                // Ledger entries linked to the document Guid are removed as well.
                var ledgerProvider = new RalnoRa.Data.BusinessAccountLedgerProvider(_currentDb);
                ledgerProvider.DeleteByDocumentGuid(header.Guid);
                return true;
            }
            else
            {
                // When fails to insert header delete the canceled document body @DocBodysCanceled
                _documentBodyBO.DeleteAllDocumentsOfNumber("DocBodysCanceled", header.DocumentTypeId, header.SerieId, header.Number);
                return false;
            }
        }

        private void ClearAccountingRecords(DocumentHeaderBE documentHeader)
        {
            // One command removes the document's customer account movements and recomputes that
            // customer's balance as credits minus debits, each rounded to two places. It also
            // removes loyalty points and marks the document's vouchers deleted. With remaining
            // movements C 10.00 and D 4.00, the balance becomes 6.00.
            String query = "DELETE FROM CheckingAccountCustomers WHERE DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND DocNumber = <<DOCNUMBER>>;" +
            "UPDATE Entities SET balance = (" +
            "    SELECT SUM(CASE" +
            "        WHEN Type = 'C' THEN ROUND(Total, 2)" +
            "        WHEN Type = 'D' THEN -1 * ROUND(Total, 2)" +
            "        ELSE 0.000000" +
            "    END)" +
            "    FROM CheckingAccountCustomers AS CAC" +
            "    WHERE CAC.CustomerKeyId = '<<KEYID>>'" +
            ") WHERE KeyId = '<<KEYID>>' AND EntityType = 0;" +
            "DELETE FROM EntityPointsLedger WHERE DocGuid = '<<DOCGUID>>';" +
            "UPDATE Voucher SET Deleted = 1 WHERE DocGuid = '<<DOCGUID>>';";

            // Tokens are replaced as plain text; numbers go in unquoted, and the Guid and key go
            // inside the quotes already in the query.
            query = query.Replace("<<DOCUMENTTYPEID>>", documentHeader.DocumentTypeId.ToString());
            query = query.Replace("<<SERIEID>>", documentHeader.SerieId.ToString());
            query = query.Replace("<<DOCNUMBER>>", documentHeader.Number.ToString());
            query = query.Replace("<<TOTAL>>", documentHeader.Total.ToString("0.00").Replace(",", "."));
            // Single quotes in the key are doubled to stay inside the SQL literal; a null key
            // removes the token, leaving an empty literal.
            query = query.Replace("<<KEYID>>", documentHeader.EntityKeyId?.Replace("'", "''"));
            query = query.Replace("<<DOCGUID>>", documentHeader.Guid.ToString());

            // Runs all statements in one call.
            _currentDb.ExecuteCommand(query);
        }

        private void RestoreVoucherBalance(DocumentHeaderBE documentHeader)
        {
            var voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
            var voucherProvider = new VoucherProvider(_currentDb);

            // Walks the payment list loaded by LoadPaymentDetails.
            foreach (var item in documentHeader.InvoicePaymentDetailsList)
            {
                // Only voucher payments (mechanism VU) with a linked detail Guid are handled.
                if (item.PaymentMechanism != PaymentMechanism.VU.ToString() || item.ChildGuid == Guid.Empty) continue;

                var paymentDetail = voucherPaymentDetailProvider.Get(item.ChildGuid);
                if (paymentDetail == null) continue;

                // The payment detail is deleted even when no voucher is attached to it.
                voucherPaymentDetailProvider.Delete(paymentDetail);

                if (paymentDetail.Voucher == null) continue;

                // Gives the paid amount back: a voucher with 30.00 spent and a 20.00 payment ends
                // with 10.00 spent.
                paymentDetail.Voucher.SpentValue -= item.Total;
                voucherProvider.VoucherUpdate(paymentDetail.Voucher);
            }
        }

        private void UpdateLoyaltySystem(DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodies)
        {
            // Documents whose entity key is not in the global dictionary skip loyalty.
            if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(documentHeader.EntityKeyId))
            {
                return;
            }

            var entity = GlobalVars.GlobalDictionaryEntities[documentHeader.EntityKeyId];

            var docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == documentHeader.DocumentTypeId);

            // For the generic customer (empty key or "0"), a loyalty identifier stored with the
            // sale turns the entity into a subscriber with that identifier as phone, so the
            // processor can match the loyalty customer.
            if (String.IsNullOrEmpty(entity.KeyId) || entity.KeyId == "0")
            {
                var salesDocExtraInfo = _salesDocumentProvider.GetExtraInfo(documentHeader.Guid);
                if (salesDocExtraInfo != null && !string.IsNullOrEmpty(salesDocExtraInfo.LoyaltyCustomerIdentifier))
                {
                    entity.QeroSubscriber = true;
                    entity.QeroSubscriptionDate = DateTime.MinValue;
                    entity.MobilePhone1 = salesDocExtraInfo.LoyaltyCustomerIdentifier;
                }
            }

            // Refunds loyalty only for a validated subscriber on an invoice type; the document
            // type here is the first match in the list.
            if (RalnoRa.Loyalty_Processor.LoyaltyProcessor.Current.ValidateSubscriber(entity) && docType != null && docType.IsInvoice())
            {
                var relationForCustomer = new DocumentReferenceProvider(_currentDb).GetAllForDocument(documentHeader.Guid, DocumentRelationType.LoyaltyCard);

                // Sends one refund object carrying the entity, the header, the positive bodies and
                // the document's loyalty card references.
                RalnoRa.Loyalty_Processor.LoyaltyProcessor.Current.RefundDocument(new List<RalnoRa.Loyalty_Processor.LoyaltyProcessorReturnObject>
                {
                    new RalnoRa.Loyalty_Processor.LoyaltyProcessorReturnObject(entity, documentHeader, documentBodies, relationForCustomer, true, "")
                });
            }
        }
    }
}
