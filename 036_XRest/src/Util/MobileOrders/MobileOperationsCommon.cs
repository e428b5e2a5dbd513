using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

using NLog;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Entities.SyncServer.MobileEntities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using System.Threading.Tasks;
using System.Drawing.Printing;
using System.Globalization;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Data;
using XRest.LR_Business;
using RalnoRa.Data.Providers;
using System.Runtime.InteropServices;
using RalnoRa.Entities.Constants;

using XRest.LR_Business.InvoiceGeneration;
using XRest.Util.MobileOrders;
using RalnoRa.Business.SIBS;
using RalnoRa.PosDevices.MobilePrinter;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities.TorleDor.DataTypes;

#pragma warning disable CA1416

namespace XRest.Util.MobileOrders
{
    internal partial class MobileOperationsCommon
    {
        /// <summary>
        /// Logger for this class; the operations write a Debug entry on entry and on completion,
        /// with the method name and table id as structured properties.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The empty private constructor stops instances being created; every member here is static
        /// and is reached through the type name.
        /// </summary>
        private MobileOperationsCommon() { }

        /// <summary>
        /// Registers a prepayment on the card whose number travels in action.Table and returns the
        /// document produced by CheckingAccountCardsBO.RegisterPrePayment. The card must exist as a
        /// table and pass the state and DISCO checks. Its series type then decides which customer
        /// the top-up is booked to, and price-level cards are also pushed through ENVIA once the
        /// prepayment is stored. An unsupported series type, a missing checking-account customer or
        /// a nonzero fee on a prepaid or price-level card ends in MobileException with
        /// OrderProcessingError.
        /// </summary>
        internal static DocumentHeaderBE ChargeCard(DbUniversal dbContext, MobileAction action, PaymentFeeConfigurations paymentFeeConfiguration, RalnoRa.Entities.TorleDor.DataTypes.TotalWithFeesData feesAmount)
        {
            // Single throws InvalidOperationException when no employee or more than one employee
            // has this id, so an unknown EmployeeId stops the top-up before the card is read.
            UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == action.EmployeeId);

            // Card numbers and table numbers share one id space here: the card is looked up as a
            // sale-zone area object using the number in action.Table, and a missing record becomes
            // TableDoesNotExist below.
            var tmpTable = new SaleZoneAreaObjectBO(dbContext).DbSelect(action.Table);
            if (tmpTable != null)
            {
                // verifyFreeTable is false, so a card flagged FreeTable is still accepted; only
                // the inactive flag and the initial-user ownership rules can reject it.
                VerifyTableStateAndPermissions(dbContext, action, tmpTable, verifyFreeTable: false);
            }
            else
            {
                throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);
            }

            // Returns at once unless the licensed program is DISCO; under DISCO it can throw for
            // an inactive, locked, unknown or non-reusable card, so those checks run before any
            // customer or payment work.
            ValidateDiscoCards(dbContext, action, tmpTable);

            // The series attached to the card decides the booking path in the switch below; a card
            // whose series type is not one of the three handled types is refused by the default
            // branch.
            SeriesDiscountBE seriesDiscount = new TableManager(dbContext).GetSeriesDiscountForTable(tmpTable);
            CheckingAccountCardsBO checkingAccountCards = new CheckingAccountCardsBO(dbContext);
            Entity customer;
            switch (seriesDiscount.SerieType)
            {
                case SeriesDiscountType.CheckingAccountCard:
                    {
                        EntityProvider entityProvider = new EntityProvider(dbContext);
                        // A checking-account card must belong to a real customer: no match, or a
                        // match whose KeyId is "0" (the key used elsewhere in this class for the
                        // fallback customer), is refused with a translated message.
                        customer = entityProvider.GetCustomerByCardNumber(action.Table);
                        if (customer == null || customer.KeyId == "0")
                            throw new MobileException((int)ErrorCode.OrderProcessingError, Language.Translate(14142), action.Guid, action.Table);

                        // Before booking, the customer record is stamped with the current session
                        // date as card expiration and with this card number, then saved through
                        // DataOperationsManager with the insert flag false.
                        customer.CustomerCardExpirationDate = GlobalVars.GlobalXConfigBE.SessionDate;
                        customer.CustomerCardNumber = action.Table;
                        DataOperationsManager.Save(entityProvider, customer, false);
                    }
                    break;
                case SeriesDiscountType.PrepaidCard:
                case SeriesDiscountType.PriceLevelCard:
                    {
                        // Prepaid and price-level cards may not carry fees: with feesAmount given
                        // and GetTotalFees returning, say, 0.50, the top-up is refused; a null
                        // feesAmount or a fee total of 0 lets it continue.
                        if (feesAmount != null)
                        {
                            var cardRecharge = feesAmount.GetTotalFees();
                            if (cardRecharge > 0)
                                throw new MobileException((int)ErrorCode.OrderProcessingError, string.Empty, action.Guid, action.Table);
                        }
                        // Without a prepaid-card customer the KeyId "0" entry from
                        // GlobalListEntity is used, and the result is cloned so later use works on
                        // the copy Clone returns rather than on the listed instance.
                        customer = checkingAccountCards.GetPrepaidCardCustomer(action.Table) ?? GlobalVars.GlobalListEntity.Find(o => o.KeyId == "0");
                        customer = customer.Clone();
                    }
                    break;
                default:
                    throw new MobileException((int)ErrorCode.OrderProcessingError, string.Empty, action.Guid, action.Table);
            }

            new TerminalProvider(dbContext).NotifyTerminals_Configuration();
            // Only the first converted payment feeds Amount and PaymentType: with details of 10
            // and 5, Amount is 10 while both still travel in InvoicePaymentDetailsList. An empty
            // PaymentDetails list makes payments[0] throw before anything is registered.
            List<InvoicePaymentDetailsBE> payments = action.PaymentDetails.ToInvoicePaymentDetails();

            // Bonus is fixed at 0 and FromExternalDevice at true; card number, customer, employee,
            // fee configuration and fee amounts all come from the values resolved above.
            PrePaymentInfo prePaymentInfo = new PrePaymentInfo
            {
                XConf = GlobalVars.GlobalXConfigBE,
                CardNumber = action.Table,
                Amount = payments[0].Total,
                Bonus = 0,
                Description = Language.Translate(14136),
                PaymentType = payments[0].PaymentType(),
                FromExternalDevice = true,
                Customer = customer,
                EmployeeNumber = user.Id,
                InvoicePaymentDetailsList = payments,
                PaymentFeeConfig = paymentFeeConfiguration,
                FeesAmount = feesAmount
            };

            var doc = checkingAccountCards.RegisterPrePayment(prePaymentInfo);

            // Only price-level cards are sent on through ENVIA after the prepayment is registered,
            // using the card number and the employee id; prepaid and checking-account top-ups
            // return the document straight away.
            if (seriesDiscount.SerieType == SeriesDiscountType.PriceLevelCard)
            {
                ItemsSelectionWT.GetInstance().ENVIA(dbContext, action.Table, user.Id);
            }

            return doc;
        }

        /// <summary>
        /// Bills the whole table and returns the invoice header from the billing engine. In order:
        /// external payment details are stored, permissions and table state are checked, the person
        /// count may be saved, empty tables are refused, tables holding advance-delivery lines are
        /// diverted to PartialPay, document type, series and customer are chosen, payment data is
        /// normalised and advances added as payments, then PCONSUMO and FECHA_CONTA_N run inside a
        /// try that removes the queued print job on failure. waitForBillingEngineLockTimeout, 500
        /// by default, is passed to the billing properties unchanged.
        /// </summary>
        internal static DocumentHeaderBE CloseAccount(DbUniversal dbContext, MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob = null, bool antecipateMinimumConsumptionAndEntryPriceProcessing = false, bool sendDocumentByEmail = false, PaymentFeeConfigurations paymentFeeConfiguration = null, int waitForBillingEngineLockTimeout = 500)
        {
            UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == action.EmployeeId);

            // External payment records are written as new before any permission or table check, so
            // they exist even when closing fails later; after a successful bill
            // UpdateStoredExternalPaymentDetailsDocumentGuid saves them again with the document
            // Guid.
            if (HasValidExternalPaymentDetails(action))
            {
                StoreActionExternalPaymentDetail(action, isNew: true, dbContext);
            }

            // Both the permission entry OrdersCloseAccount and the named action permission must
            // pass; failing either one raises UserReportPermissionDenied before the table is read.
            if (!Function.ValidatePermission(user.Id, Permission.OrdersCloseAccount) || !user.CheckActionPermission("xdpos_mobile_closeaccount"))
                throw new MobileException((int)ErrorCode.UserReportPermissionDenied, string.Empty, action.Guid, action.Table);

            var saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider(dbContext);
            var currentSaleZoneAreaObject = saleZoneAreaObjectProvider.Get(action.Table);
            if (currentSaleZoneAreaObject == null)
                throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);
            
            // Passing false accepts tables flagged FreeTable; inactive tables and tables owned by
            // another employee are still refused.
            VerifyTableStateAndPermissions(dbContext, action, currentSaleZoneAreaObject, false);

            var docBodyBT = new DocumentBodyBO(dbContext);
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(CloseAccount), action.Table);
            // A person count is only written when the device sends a positive number; 0 or a
            // negative value leaves the stored NumberPersons as it is.
            if (action.PersonsNumber > 0)
            {
                currentSaleZoneAreaObject.NumberPersons = action.PersonsNumber;
                DataOperationsManager.Save(saleZoneAreaObjectProvider, currentSaleZoneAreaObject, false);
            }

            // A table whose discounted total and auxiliary total are both 0 has nothing to bill
            // and is refused, except when minimum-consumption and entry-price handling is
            // anticipated: PCONSUMO below may add those lines, after which the totals are read
            // again and the same check repeated.
            decimal tableTotal = docBodyBT.GetTableTotalWithDiscounts(action.Table, out decimal auxiliaryTotal, true, false, false);
            if (tableTotal == 0 && auxiliaryTotal == 0 && !antecipateMinimumConsumptionAndEntryPriceProcessing)
                throw new MobileException((int)ErrorCode.TableDoesNotHaveItems, string.Empty, action.Guid, action.Table);
            // Any AdvanceDelivery line on the table sends the whole close through PartialPay with
            // every line of the table; that return happens before the service-tax flag is touched
            // and before a print job is queued here.
            bool hasSpecialProduct = new DocumentBodyProvider(dbContext).TableHasLinesForProductType(action.Table, ItemType.AdvanceDelivery);
            if (hasSpecialProduct)
                return SwitchFromCloseAccountToPartialPay(action, mobilePrintJob);

            // The order-specific selectors pick the document type from the user and table and then
            // a series for that type, so the series depends on the type chosen first.
            int documentTypeId = DocumentTypeSelector.SelectForOrders(user, currentSaleZoneAreaObject);
            int documentSeriesId = DocumentSeriesSelector.SelectForOrders(documentTypeId, user, currentSaleZoneAreaObject);

            XConfigDocumentsTypesBE currentDocumentType = Function.GetDocumentTypeById(documentTypeId);
            XConfigDocumentsSeriesBE xconfigDocumentSerie = Function.GetDocumentSeriesById(documentSeriesId);

            // Customer resolution: the table's CustomerKeyId is matched in GlobalListEntity, and
            // when the key is empty or not found the KeyId "0" entry is used; a table holding key
            // "120" with no such entity falls back to "0".
            Entity customer = null;
            if (!string.IsNullOrEmpty(currentSaleZoneAreaObject.CustomerKeyId))
            {
                customer = GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals(currentSaleZoneAreaObject.CustomerKeyId));
            }
            if (customer == null)
            {
                customer = GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals("0"));
            }
            // May replace customer through ref and, for protocol versions below 2, rebuilds
            // action.PaymentDetails; it must run before the tip, change and delivered amounts are
            // read from that list below.
            PaymentTypeBE paymentTypeBE = ParseDataBasedOnProtocolVersion(dbContext, action, currentSaleZoneAreaObject, ref customer);
            // Adds one payment detail per advance line found on the table before deliveredValue is
            // summed, so advances count as money already delivered.
            ProcessAdvanceForTableProducts(dbContext, action);

            // GlobalCalculateServiceTax is process-wide state read by the billing engine; it is
            // switched to the configured UsingServiceTax for this bill and the saved value is
            // written back after the try block.
            var originalServiceTax = GlobalVars.GlobalCalculateServiceTax;
            GlobalVars.GlobalCalculateServiceTax = GlobalVars.GlobalXConfigBE.UsingServiceTax;

            // Tip comes from the first detail with a nonzero TipValue only, change from the first
            // IsChange detail, and delivered is the sum of all non-change amounts. Example: {cash
            // 30, tip 2} and {change 5} give tip 2, exchange 5, delivered 30.
            decimal tipAmount = action.PaymentDetails.Find(p => p.TipValue != 0)?.TipValue ?? 0;
            decimal exchangeValue = action.PaymentDetails.Find(p => p.IsChange)?.Amount ?? 0;
            decimal deliveredValue = action.PaymentDetails.Where(p => !p.IsChange).Sum(p => p.Amount);
            var pConsumoAmounts = new PConsumoAmounts
            {
                DeliveredValue = deliveredValue,
                TipValue = tipAmount,
                ExchangeValue = Math.Max(0, exchangeValue)
            };

            // Id 0 stands for no queued job; the catch below passes this id to
            // OSPrinterMobileJobsQueue.Remove in every failure, so the variable is set before the
            // try.
            int mobilePrintJobId = 0;
            if (mobilePrintJob != null)
                mobilePrintJobId = OSPrinterMobileJobsQueue.AddBillingJob(action.Table, mobilePrintJob);

            DocumentHeaderBE doc = null;
            try
            {
                // closeAccount is false and ExternalFunction true; the customer, document type and
                // series chosen above are handed over so PCONSUMO works with the same values
                // FECHA_CONTA_N receives below.
                ItemsSelectionWT.GetInstance().PCONSUMO(dbContext, action.Table, action.EmployeeId, paymentTypeBE.Id, closeAccount: false, pConsumoAmounts, new PConsumoExtraParameters()
                {
                    ExternalFunction = true,
                    Customer = customer,
                    DocumentType = currentDocumentType,
                    DocumentSeries = xconfigDocumentSerie
                });
                // Only in anticipate mode are the totals reread after PCONSUMO, so lines it added
                // for minimum consumption or entry price are counted; a table still at 0 and 0 is
                // refused with TableDoesNotHaveItems.
                if (antecipateMinimumConsumptionAndEntryPriceProcessing)
                {
                    tableTotal = docBodyBT.GetTableTotalWithDiscounts(action.Table, out auxiliaryTotal, true, false, false);
                    if (tableTotal == 0 && auxiliaryTotal == 0)
                        throw new MobileException((int)ErrorCode.TableDoesNotHaveItems, string.Empty, action.Guid, action.Table);
                    // Change is recomputed against the new total and clamped at 0. Example:
                    // delivered 50, tip 5, total 42 gives 3; delivered 40 gives 40 - 5 - 42 = -7,
                    // stored as 0.
                    pConsumoAmounts.ExchangeValue = Math.Max(0, deliveredValue - tipAmount - tableTotal);
                }

                // The billing properties combine the payment details, the amounts in
                // pConsumoAmounts, the resolved customer (GlobalCustomer only when it is null) and
                // the running total from ItemsSelectionWT, together with the type and series
                // chosen above.
                var invoicePaymentDetailsBE = action.PaymentDetails.ToInvoicePaymentDetails();
                var properties = InvoicingHelper.GenerateBillingProperties(action.Table, action.EmployeeId, paymentTypeBE,
                    true, IniFile.Terminal, 1, invoicePaymentDetailsBE, false, false, true,
                    pConsumoAmounts.ExchangeValue, pConsumoAmounts.DeliveredValue, pConsumoAmounts.TipValue,
                    customer ?? GlobalVars.GlobalCustomer, ItemsSelectionWT.GetInstance().GetTotalValue(),
                    documentType: currentDocumentType, documentSerie: xconfigDocumentSerie);
                // Fee configuration and the lock wait are set on the properties after they are
                // built, so they reach FECHA_CONTA_N with the rest.
                properties.PaymentFeeConfig = paymentFeeConfiguration;
                properties.WaitForBillingEngineLockTimeout = waitForBillingEngineLockTimeout;

                Logger.Debug("{Method}: tableID:{tableID}. calling FECHA_CONTA_N().", nameof(CloseAccount), action.Table);
                // A false result from FECHA_CONTA_N becomes OrderProcessingError; because the
                // throw is inside the try, the catch below also removes the queued print job.
                if (!ItemsSelectionWT.GetInstance().FECHA_CONTA_N(properties))
                    throw new MobileException((int)ErrorCode.OrderProcessingError, string.Empty, action.Guid, action.Table);
                // The header comes from OutputBoardInvoiceDetails filled by FECHA_CONTA_N; its
                // Guid links the stored external payment records to this document.
                doc = properties.OutputBoardInvoiceDetails.InvoiceHeader;
                UpdateStoredExternalPaymentDetailsDocumentGuid(action, dbContext, doc.Guid);

                if (sendDocumentByEmail)
                {
                    // The PDF is written synchronously, while the mail task is discarded, so
                    // CloseAccount returns without waiting for the email; SendPDFByEmail logs its
                    // own failures and does nothing for a blank address.
                    var filepath = SyvoVansUtil.ExportToPDF(dbContext, doc, properties.OutputBoardInvoiceDetails.InvoiceDetails, currentDocumentType, xconfigDocumentSerie);
                    _ = SendPDFByEmail(dbContext, filepath, customer?.ContactEmail);
                }
            }
            catch (Exception)
            {
                // The queued job is dropped on any exception from PCONSUMO, the recount, billing
                // or the PDF export, and the bare throw rethrows the same exception with its
                // stack.
                OSPrinterMobileJobsQueue.Remove(mobilePrintJobId);
                throw;
            }

            // Reached only when the try completed; the flag goes back to the value read before
            // billing.
            GlobalVars.GlobalCalculateServiceTax = originalServiceTax;
            Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(CloseAccount), action.Table);

            return doc;
        }

        /// <summary>
        /// Links a finished document to the action's external payment records: when the details are
        /// valid and the Guid is not empty, each detail gets DocumentGuid and the list is saved
        /// again as an update.
        /// </summary>
        private static void UpdateStoredExternalPaymentDetailsDocumentGuid(MobileAction mobileAction, DbUniversal dbContext, Guid documentGuid)
        {
            // An empty Guid would mean no document was produced, so the stored records are left as
            // they are.
            if (!HasValidExternalPaymentDetails(mobileAction) || documentGuid == Guid.Empty)
                return;

            mobileAction.ExternalPaymentDetails.ForEach(e => e.DocumentGuid = documentGuid);
            StoreActionExternalPaymentDetail(mobileAction, isNew: false, dbContext);
        }

        /// <summary>
        /// A list is valid only when it is non-null, has at least one entry and every entry has a
        /// non-empty Guid. With a null list the lifted comparison null &gt; 0 is false; with [g1,
        /// Guid.Empty] the All test fails, so nothing is stored.
        /// </summary>
        private static bool HasValidExternalPaymentDetails(MobileAction mobileAction)
        {
            var hasValidExternalPaymentDetails =
                mobileAction.ExternalPaymentDetails?.Count > 0 &&
                mobileAction.ExternalPaymentDetails?.All(e => e.Guid != Guid.Empty) == true;

            return hasValidExternalPaymentDetails;
        }

        /// <summary>
        /// Saves the action's external payment detail list as new rows or as updates depending on
        /// isNew. Any failure is swallowed and only a message with the action Guid is logged, so
        /// storing these records never stops the payment operation that called it.
        /// </summary>
        private static void StoreActionExternalPaymentDetail(MobileAction mobileAction, bool isNew, DbUniversal dbContext)
        {
            try
            {
                var mobileExternalPaymentDetailProvider = new MobileExternalPaymentDetailProvider(dbContext);
                mobileExternalPaymentDetailProvider.Save(mobileAction.ExternalPaymentDetails, isNew);
            }
            catch
            {
                Log.Write($"Unexpected error while storing {nameof(MobileExternalPaymentDetail)}. Action Guid: {mobileAction.Guid}");
            }
        }

        /// <summary>
        /// Turns advance lines of the table into payment details: each pending line whose ItemKeyId
        /// is "9017" adds a MobilePaymentDetail with that line's payment type and Total, appended
        /// to action.PaymentDetails.
        /// </summary>
        private static void ProcessAdvanceForTableProducts(DbUniversal dbContext, MobileAction action)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbContext);
            List<DocumentBodyBE> tmpDocumentBodies = salesDocumentProvider.GetAllTableDocuments("tmpdocumentstables", action.Table);
            // The null-conditional Where yields null only when the provider returns no list; an
            // empty list just produces no matches and adds no payments.
            var advanceDocuments = tmpDocumentBodies?.Where(x => x.ItemKeyId == "9017");
            if (advanceDocuments == null)
                return;
            foreach (var documentBody in advanceDocuments)
            {
                // The line's PaymentType field is read as a payment-type id; an id missing from
                // GlobalListPaymentType aborts with a translated error instead of adding an
                // untyped payment.
                var payType = GlobalVars.GlobalListPaymentType.Find(pay => pay.Id == documentBody.PaymentType) ?? throw new Exception(Language.Translate(5004));
                action.PaymentDetails.Add(new MobilePaymentDetail() { PaymentType = new MobilePaymentType() { Id = payType.Id, Name = payType.Description, PaymentMechanism = payType.PaymentMechanism }, Amount = documentBody.Total });
            }
        }

        /// <summary>
        /// Sends PDF attachment by email. Mobile Close Account aux method.
        /// </summary>
        private static async Task SendPDFByEmail(DbUniversal dbContext, string filepath, string customerEmail)
        {
            // Customers without an email address skip all mailing work, including the file wait.
            if (string.IsNullOrWhiteSpace(customerEmail))
            {
                return;
            }
            try
            {
                var mailingEngine = new HtmlMailingEngine(FunctionsMailling.DocumentSending, dbContext);
                // Mailing proceeds only when the DocumentSending configuration exists; otherwise
                // the translated exception below is thrown and logged by the catch.
                if (mailingEngine.IsEmailConfigured())
                {
                    // The exported file may still be busy, so it is polled once per second; when
                    // the counter reaches ten the method returns without sending.
                    int tries = 0;
                    while (!Utils.IsFileReady(filepath) && tries < 10)
                    {
                        await Task.Delay(1000);
                        tries++;
                    }
                    if (tries == 10)
                        return;
                    // The message uses the current mail configuration, carries the PDF as an
                    // attachment and goes to the single customer address as a To recipient.
                    var message = new MessageEntity(mailingEngine.GetCurrentConfigUsage(), RecipientType.To);
                    message.AddFileAttachment(filepath);

                    message.AddRecipient(customerEmail, RecipientType.To);

                    // A false send result is turned into an exception so the catch writes it to
                    // the log; the caller here discards the task, so nothing is reported back.
                    if (!mailingEngine.Send(message))
                        throw new System.Exception(Language.Translate(35902));
                }
                else
                {
                    throw new System.Exception(Language.Translate(36265));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Produces a subtotal of the table through SCONTA and returns its header and lines.
        /// Permission is checked only when permission groups are on, the table must exist and pass
        /// state checks, the series is chosen by fallback, the service-tax flag is set for the
        /// call, and a print job is queued unless printing is ignored; a throwing SCONTA removes
        /// that job.
        /// </summary>
        internal static (DocumentHeaderBE DocHeader, List<DocumentBodyBE> DocumentsBodys) SubTotal(DbUniversal dbContext, MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob, bool handleMinimumConsumptionAndEntryPrice = true, bool ignorePrintRequest = false, PaymentFeeConfigurations paymentFeeConfiguration = null)
        {
            UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == action.EmployeeId);

            // The subtotal permission is enforced only with PosUsesPermissionGroups on and for
            // non-supervisors; supervisors, and any user when groups are off, pass.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups && !user.Supervisor && !user.CheckActionPermission("xdpos_operations_subtotal"))
                throw new MobileException((int)ErrorCode.UserReportPermissionDenied, string.Empty, action.Guid, action.Table);

            var saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider(dbContext);
            var tmpTable = saleZoneAreaObjectProvider.Get(action.Table);
            if (tmpTable != null)
            {
                VerifyTableStateAndPermissions(dbContext, action, tmpTable, verifyFreeTable: false);

                // As in CloseAccount, a positive PersonsNumber replaces the stored count and is
                // saved; zero or less leaves it.
                if (action.PersonsNumber > 0)
                {
                    tmpTable.NumberPersons = action.PersonsNumber;
                    DataOperationsManager.Save(saleZoneAreaObjectProvider, tmpTable, false);
                }
            }
            else
            {
                throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);
            }
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(SubTotal), action.Table);

            // Series fallback: table default, then user default, then terminal default, each used
            // only when above 0, else series 1. Example: table 0, user 3, terminal 5 gives 3.
            int documentSeriesId = 0;
            if (tmpTable.DefaultSerieId > 0)
            {
                documentSeriesId = tmpTable.DefaultSerieId;
            }
            else if (user.DefaultSerieId > 0)
            {
                documentSeriesId = user.DefaultSerieId;
            }
            else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
            {
                documentSeriesId = IniFile.TerminalConfiguration.DefaultSerieId;
            }
            else
            {
                documentSeriesId = 1; //falback to default serie
            }
            XConfigDocumentsSeriesBE xconfigDocumentSerie = Function.GetDocumentSeriesById(documentSeriesId);

            var originalServiceTax = GlobalVars.GlobalCalculateServiceTax;
            GlobalVars.GlobalCalculateServiceTax = GlobalVars.GlobalXConfigBE.UsingServiceTax;

            int mobilePrintJobId = 0;
            // With ignorePrintRequest set no job is queued even when mobilePrintJob is given, and
            // the same flag is passed to SCONTA.
            if (mobilePrintJob != null && !ignorePrintRequest)
                mobilePrintJobId = OSPrinterMobileJobsQueue.AddSubTotalJob(action.Table, mobilePrintJob);

            (DocumentHeaderBE DocHeader, List<DocumentBodyBE> DocumentsBodys) result;
            try
            {
                // The series chosen above, the minimum-consumption and print flags and the fee
                // configuration reach SCONTA through SContaExtraParameters; the tuple it returns
                // is passed back unchanged.
                result = ItemsSelectionWT.GetInstance().SCONTA(dbContext, action.Table, action.EmployeeId, true, IniFile.Terminal, new SContaExtraParameters
                {
                    ExternalFunction = true,
                    DocumentSerie = xconfigDocumentSerie,
                    HandleMinimumConsumptionAndEntryPrice = handleMinimumConsumptionAndEntryPrice,
                    IgnorePrintRequest = ignorePrintRequest,
                    PaymentFeeConfig = paymentFeeConfiguration,
                });
            }
            catch (Exception)
            {
                // Removing by id 0 happens when no job was queued; the exception is then rethrown
                // unchanged.
                OSPrinterMobileJobsQueue.Remove(mobilePrintJobId);
                throw;
            }

            // Written back only after SCONTA returned normally.
            GlobalVars.GlobalCalculateServiceTax = originalServiceTax;

            Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(SubTotal), action.Table);
            return result;
        }

        /// <summary>
        /// True only when the payment type needs change handed back and a cash machine is
        /// configured; both callers in this class throw for such a type, so those payment types
        /// cannot be used on these mobile paths.
        /// </summary>
        internal static bool CashlogyInUse(PaymentTypeBE paymentType)
        {
            return paymentType.RequiresExchange && CashMachine.HasConfiguredMachine;
        }

        /// <summary>
        /// Return true se(nao nao esta bloqueado || (ExistemTerminaisAssociadosAMesa || (TerminalEAdmin || Supervisor || Manager))))
        /// </summary>
        internal static bool GetInitialUserPermission(DbUniversal context, MobileAction action, SaleZoneAreaObjectBE szao, out int employee)
        {
            // employee starts as the table's InitialUser and is overwritten when another owner is
            // found, so a false result carries the id to report. Three cases follow: zones marked
            // InitialUserOnly, then tables in status 4, 0 or 2 or users who are supervisor or
            // manager, then tables with their own InitialUserOnly flag; anything else returns
            // true.
            employee = szao.InitialUser;
            UserBE user = GlobalVars.GlobalListEmployee.Single(e => e.Id == action.EmployeeId);
            if (user == null) return true;

            if (szao != null)
            {
                // Zone membership is a numeric range test on the table id with both ends
                // inclusive: a zone covering 1 to 20 contains tables 15 and 20. With overlapping
                // ranges the first zone in the list wins.
                var boardZoneBE = GlobalVars.GlobalListBoardZone.FirstOrDefault(x => szao.Id >= x.InitialValue && szao.Id <= x.FinalValue);
                if (boardZoneBE != null && boardZoneBE.InitialUserOnly)
                {
                    int initialUser;
                    // When no other employee holds tables in this zone, the acting employee claims
                    // this table in the database and on the object; when another does, supervisors
                    // and managers pass without claiming and everyone else is refused with the
                    // other employee's id.
                    if (!new BoardZoneProvider(context).HasTablesInUseByAnotherEmployee(user.Id, szao.Id, out initialUser))
                    {
                        new SaleZoneAreaObjectBO(context).MarkBoardUserExclusivity(szao.Id, action.EmployeeId);
                        szao.InitialUser = action.EmployeeId;
                    }
                    else if (!user.Supervisor && !user.Manager)
                    {
                        employee = initialUser;
                        return false;
                    }
                }
                else if (szao.Status == 4 || szao.Status == 0 || szao.Status == 2 || user.Supervisor || user.Manager)
                {
                    if (user != null && szao.InitialUser != user.Id && szao.Status != 1 && szao.Status != 3)
                    {
                        new SaleZoneAreaObjectBO(context).MarkBoardUserExclusivity(szao.Id, action.EmployeeId);
                        szao.InitialUser = action.EmployeeId;
                    }
                }
                else if (szao.InitialUser > 0 && szao.InitialUser != user.Id && szao.InitialUserOnly)
                {
                    // Outside the two cases above, a table owned by someone else that flags
                    // InitialUserOnly refuses the action and reports that owner.
                    employee = szao.InitialUser;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the customer for an action's CustomerData. Returns null when the action or its
        /// data is missing; otherwise the VAT is trimmed and matched in GlobalListEntity, and when
        /// nothing matches a new, unsaved entity is filled from the data. Either way Types is set
        /// to a single translated type with id 0.
        /// </summary>
        internal static Entity LoadEntity(MobileAction action)
        {
            if (action == null || action.CustomerData == null) return null;
            string vat = string.IsNullOrEmpty(action.CustomerData.VATNumber) ? string.Empty : action.CustomerData.VATNumber.Trim();
            List<EntityTypes> list = new List<EntityTypes>
                                         {
                                             new EntityTypes
                                                 {
                                                     Id = 0,
                                                     Description = Language.Translate(4235)
                                                 }
                                         };

            // Matches the first entity whose VAT equals the given text, ignoring case. A match
            // is cloned so the global list is never changed.
            Entity entity = GlobalVars.GlobalListEntity.Find(x => string.Equals(x.Vat, vat, StringComparison.InvariantCultureIgnoreCase));
            // A new entity keeps KeyId "0"; ProcessActionCustomerData relies on that value to
            // decide whether a real customer id must be allocated and the entity inserted.
            if (entity == null)
            {
                entity = new Entity();
                entity.KeyId = "0";
                entity.Vat = vat;
                entity.Name = action.CustomerData.Name;
                entity.Address = action.CustomerData.Address;
                entity.City = action.CustomerData.City;
                entity.State = action.CustomerData.City;
                entity.PostalCode = action.CustomerData.ZipCode;
            }
            else
            {
                entity = entity.Clone();
            }
            // Types is replaced, not merged, so a cloned match also ends up with only key 0
            // whatever types it had in the list.
            entity.Types = new Dictionary<int, EntityTypes> { { 0, list[0] } };

            return entity;
        }


        /// <summary>
        /// Thin wrapper over TableManager: passes the release flag, 0 and the reentrancy flag, and
        /// when locking fails raises TableLocked with a translated message that includes the holder
        /// returned by VerifiyBoardExclusivity.
        /// </summary>
        internal static void MarkBoardExclusivityIfLockAreEnabled(TableManager saleZoneBO, int boardNumber, int virtualTerminalId, string actionGuid = "", bool releaseAllLocksForTerminalBeforeSettingNewLock = true, bool allowReentrantLock = true)
        {
            if (!saleZoneBO.MarkBoardExclusivityIfLocksAreEnabled(boardNumber, virtualTerminalId, releaseAllLocksForTerminalBeforeSettingNewLock, 0, allowReentrantLock))
                throw new MobileException((int)ErrorCode.TableLocked, Language.Translate(43309, saleZoneBO.VerifiyBoardExclusivity(boardNumber).ToString()), actionGuid, boardNumber);
        }

        /// <summary>
        /// Normalises payment and customer input for CloseAccount and PartialPay. Protocol versions
        /// below 2 send everything in AdditionalInfo, which is parsed and turned into a new
        /// PaymentDetails list; later versions send a detail list, which is only validated here.
        /// Both paths end with a customer carrying a customer type and return the payment type used
        /// for billing.
        /// </summary>
        private static PaymentTypeBE ParseDataBasedOnProtocolVersion(DbUniversal dbContext, MobileAction action, SaleZoneAreaObjectBE currentSaleZoneAreaObject, ref Entity customer)
        {
            if (action.ProtocolVersion < 2)
            {
                var paymentTypeBE = ParseAdditionalInfoAndCustomerData(dbContext, action, ref customer, out var paidAmount, out var tipAmount);

                // The paid amount is raised to the table total when lower: paid 20 on a total of
                // 25 becomes 25, so an underpayment never reaches billing as such.
                if (paidAmount < currentSaleZoneAreaObject.Total)
                    paidAmount = currentSaleZoneAreaObject.Total;

                // A negative tip from the text is treated as no tip.
                if (tipAmount < 0)
                    tipAmount = 0;

                // Any detail list the device sent is replaced by one detail carrying the paid
                // amount, the tip and the parsed payment type.
                action.PaymentDetails = new List<MobilePaymentDetail> {
                    new MobilePaymentDetail
                    {
                        Amount = paidAmount,
                        TipValue = tipAmount,
                        PaymentType = new MobilePaymentType
                        {
                            Id = paymentTypeBE.Id, Name = paymentTypeBE.Description, PaymentMechanism = paymentTypeBE.PaymentMechanism
                        }
                    }
                };

                // Add a change detail if there is change.
                var change = paidAmount - tipAmount - currentSaleZoneAreaObject.Total;
                // Change is paid minus tip minus total: paid 50, tip 5, total 40 adds a change
                // detail of 5 with the same payment type; paid 45 gives 0 and no change detail.
                if (change > 0)
                {
                    action.PaymentDetails.Add(new MobilePaymentDetail
                    {
                        Amount = change,
                        PaymentType = new MobilePaymentType
                        {
                            Id = paymentTypeBE.Id, Name = paymentTypeBE.Description, PaymentMechanism = paymentTypeBE.PaymentMechanism
                        },
                        IsChange = true
                    });
                }
                return paymentTypeBE;
            }
            else
            {
                bool generateNewCustomer = true;
                bool forPaymentRequiredCustomer = false;
                // Each sent payment type must exist and must not need a configured cash machine; a
                // single type with SendToCheckingAccount means the customer has to be a stored
                // one, which is passed on below.
                foreach (var payment in action.PaymentDetails)
                {
                    var payType = GlobalVars.GlobalListPaymentType.Find(pay => pay.Id == payment.PaymentType.Id) ?? throw new Exception(Language.Translate(5004));
                    if (CashlogyInUse(payType))
                    {
                        throw new Exception(Language.Translate(39962, payType.Description));
                    }

                    if (payType.SendToCheckingAccount)
                    {
                        forPaymentRequiredCustomer = true;
                    }
                }

                // True when the action carried customer data with a VAT number; customer was then
                // replaced by LoadEntity and, for checking-account payments, inserted if new.
                if (ProcessActionCustomerData(dbContext, action, ref customer, forPaymentRequiredCustomer))
                    generateNewCustomer = false;
                
                // Without customer data the current customer, the table's or the fallback, is
                // cloned so the type and phone edits below go to the copy returned by Clone.
                if (generateNewCustomer)
                {
                    customer = customer.Clone();
                }

                // An entity that is not yet a customer gets the new-customer type under key 0,
                // creating the Types dictionary first when it is null.
                if (!customer.IsCustomer)
                {
                    customer.Types ??= new Dictionary<int, EntityTypes> { };
                    customer.Types.Add(0, EntityTypes.NewCustomerEntityType());
                }

                // From protocol 2 on AdditionalInfo carries only a phone number; spaces are
                // removed before it is stored.
                if (!string.IsNullOrEmpty(action.AdditionalInfo))
                {
                    customer.MobilePhone1 = action.AdditionalInfo.Replace(" ", "");
                }

                // When a '#' is present only the second segment is kept: "12#345678" becomes
                // "345678", and "a#b#c" becomes "b".
                if (customer.MobilePhone1?.Contains("#") == true)
                {
                    customer.MobilePhone1 = customer.MobilePhone1.Split('#')[1];
                }

                // The returned type is built from the first non-change detail: with details
                // [change, card, cash] the card entry decides.
                return MainWindow.GeneratePaymentTypeBE(action.PaymentDetails.Find(p => !p.IsChange).PaymentType.Id);
            }
        }

        /// <summary>
        /// Parses the legacy AdditionalInfo text split on '|': field 0 payment type id, 1 VAT
        /// number, 2 paid amount, 3 tip, 4 phone. Example "2|AB1|30.50|1.50|12 34" gives type 2, a
        /// new customer with VAT "AB1", paid 30.50, tip 1.50 and phone "1234". Missing or empty
        /// fields keep their defaults: type 1, amounts 0, phone empty.
        /// </summary>
        private static PaymentTypeBE ParseAdditionalInfoAndCustomerData(DbUniversal dbContext, MobileAction action, ref Entity customer, out decimal paidAmount, out decimal tipAmount)
        {
            bool generateNewCustomer = true;
            paidAmount = 0;
            tipAmount = 0;

            string phoneNumber = string.Empty;
            int paymentTypeId = 1;
            if (!string.IsNullOrEmpty(action.AdditionalInfo))
            {
                string[] addInfoArray = action.AdditionalInfo.Split('|');

                // Split on a non-empty string returns at least one element, so a non-numeric first
                // field always throws a translated error.
                if (addInfoArray.Length != 0 && !int.TryParse(addInfoArray[0], out paymentTypeId))
                {
                    throw new Exception(Language.Translate(5004));
                }

                // The phone is read before the VAT field so it can be set on the customer created
                // from that field.
                if (addInfoArray.Length > 4 && !String.IsNullOrEmpty(addInfoArray[4]))
                {
                    phoneNumber = addInfoArray[4].Replace(" ", "");
                    if (phoneNumber.Contains("#"))
                    {
                        phoneNumber = phoneNumber.Split('#')[1];
                    }
                }

                // A VAT in field 1 creates a fresh entity with KeyId "0" and that VAT; structured
                // CustomerData, when present, replaces it below.
                if (addInfoArray.Length > 1 && !string.IsNullOrEmpty(addInfoArray[1]))
                {
                    customer = new Entity();
                    customer.KeyId = "0";
                    customer.Vat = addInfoArray[1];
                    customer.MobilePhone1 = phoneNumber;

                    generateNewCustomer = false;
                }

                if (addInfoArray.Length > 2 && !String.IsNullOrEmpty(addInfoArray[2]))
                {
                    // The '.' in the text is replaced by the current culture's currency separator
                    // before TryParse, so "30.50" reads as 30.50 also in cultures using ','. A
                    // value that still fails to parse leaves paidAmount at 0.
                    decimal.TryParse(addInfoArray[2].Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), out paidAmount);
                }
                if (addInfoArray.Length > 3 && !String.IsNullOrEmpty(addInfoArray[3]))
                {
                    decimal.TryParse(addInfoArray[3].Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), out tipAmount);
                }

            }
            // A payment type id that GeneratePaymentTypeBE cannot resolve, or one needing a
            // configured cash machine, stops parsing with a translated exception.
            PaymentTypeBE paymentType = MainWindow.GeneratePaymentTypeBE(paymentTypeId);

            if (paymentType == null)
            {
                throw new Exception(Language.Translate(5004));
            }

            if (CashlogyInUse(paymentType))
            {
                throw new Exception(Language.Translate(39962, paymentType.Description));
            }

            // Structured CustomerData wins over the VAT field; with a SendToCheckingAccount
            // payment type a customer not yet stored is given a new id and inserted.
            if (ProcessActionCustomerData(dbContext, action, ref customer, paymentType.SendToCheckingAccount))
                generateNewCustomer = false;

            // Cloning happens only when neither the VAT field nor CustomerData produced a
            // customer, so edits below go to the copy rather than the table's or fallback
            // instance.
            if (generateNewCustomer)
            {
                customer = customer.Clone();
            }

            if (!customer.IsCustomer)
            {
                customer.Types ??= new Dictionary<int, EntityTypes> { };
                customer.Types.Add(0, EntityTypes.NewCustomerEntityType());
            }

            // The phone from field 4 is assigned in every case, so without that field MobilePhone1
            // becomes an empty string even on a stored customer.
            customer.MobilePhone1 = phoneNumber;

            return paymentType;
        }

        /// <summary>
        /// Returns true and replaces customer when the action carries CustomerData with a VAT
        /// number; returns false and leaves customer untouched otherwise. When a checking-account
        /// payment is involved and the loaded entity still has KeyId "0", it gets the next free
        /// customer id and is inserted, and a failed insert throws a translated error.
        /// </summary>
        private static bool ProcessActionCustomerData(DbUniversal dbContext, MobileAction action, ref Entity customer, bool paymentsWithSendToCheckingAccount)
        {
            if (action.CustomerData != null && !string.IsNullOrEmpty(action.CustomerData.VATNumber))
            {
                customer = LoadEntity(action);
                if (paymentsWithSendToCheckingAccount && customer.KeyId.Equals("0"))
                {
                    var entityProvider = new EntityProvider(dbContext);
                    customer.KeyId = entityProvider.GetNextFreeCustomerId();
                    if (!entityProvider.Save(customer, true))
                        throw new Exception(Language.Translate(100) + ": " + Language.Translate(2060));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// DISCO-only card checks before a card is used: with unlimited tables the card must be
        /// activated, a locked card is refused with its lock description, and with series cards
        /// only a card without series is refused. The reuse rule then runs in throwing mode, so the
        /// method returns true or throws.
        /// </summary>
        internal static bool ValidateDiscoCards(DbUniversal dbContext, MobileAction action, SaleZoneAreaObjectBE szao)
        {
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.DISCO) return true;

            TableManager tableManager = new TableManager(dbContext);
            int cardNumber = action.Table;

            if (IniFile.TerminalConfiguration.UnlimitedNumberTables && !tableManager.VerifyCardActivated(cardNumber))
                throw new MobileException((int)ErrorCode.OrderCardOrTableIsInactive, Language.Translate(12282), action.Guid, action.Table);

            //verificar se esta bloqueado
            LockedCardsBE lockedCard = new LockedCardsProvider(dbContext).VerifyCardIsLocked(cardNumber.ToString());
            if (lockedCard != null)
            {
                throw new MobileException((int)ErrorCode.OrderCardIsLocked, $"{Language.Translate(6020)} {lockedCard.Description}", action.Guid, action.Table);
            }

            // With no table record yet, as when ProcessOrder meets a new card, a placeholder in
            // the FreeSell zone with Free status stands in, so the series lookup and reuse rule
            // still have a table to work with.
            var tableInfo = szao ?? new SaleZoneAreaObjectBE()
            {
                Id = cardNumber,
                SaleZoneAreaId = (int)DefaultSaleZones.FreeSell,
                Status = (int)BoardStatus.Free
            };

            SeriesDiscountBE seriesBE = tableManager.GetSeriesDiscountForTable(tableInfo);

            // A missing series is only fatal when unlimited tables and GlobalSerieCardsOnly are
            // both on; otherwise a null series passes and the reuse rule accepts it.
            if (IniFile.TerminalConfiguration.UnlimitedNumberTables && GlobalVars.GlobalSerieCardsOnly)
            {
                if (seriesBE == null)//nao encontrou Serie
                {
                    throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Format(Language.Translate(12284), cardNumber), action.Guid, action.Table);
                }
            }
            ValidateDiscoCardsCanReuseCard(action, tableInfo, seriesBE, true);
            return true;
        }

        /// <summary>
        /// A card whose series opens tables only once, is neither reserved to tables nor a prepaid
        /// series, and whose table is Closed cannot be reused. throwException chooses between
        /// returning false and raising OrderCardOrTableIsBusy; a null series or table returns true.
        /// </summary>
        internal static bool ValidateDiscoCardsCanReuseCard(MobileAction action, SaleZoneAreaObjectBE tmpTable, SeriesDiscountBE seriesBE, bool throwException)
        {
            if (seriesBE != null && seriesBE.OpenTablesOnce && tmpTable != null)
            {
                if (!seriesBE.ReservedToTables && !seriesBE.PrepaidCards && tmpTable.Status == (int)BoardStatus.Closed)
                {
                    if (!throwException)
                        return false;
                    throw new MobileException((int)ErrorCode.OrderCardOrTableIsBusy, $"{Language.Translate(12271)} : {tmpTable.Id} ({Language.Translate(12283)})", action?.Guid ?? string.Empty, tmpTable.Id);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run from cheapest to the one with side effects: inactive tables are refused
        /// first, FreeTable tables only when verifyFreeTable is set, and GetInitialUserPermission,
        /// which may claim the table for this employee, runs last so a table refused earlier is not
        /// claimed here.
        /// </summary>
        internal static void VerifyTableStateAndPermissions(DbUniversal context, MobileAction action, SaleZoneAreaObjectBE currentSaleZoneAreaObject, bool verifyFreeTable = false)
        {
            if (currentSaleZoneAreaObject.Inactive)
                throw new MobileException((int)ErrorCode.OrderCardOrTableIsInactive, string.Empty, action.Guid, action.Table);

            if (verifyFreeTable && currentSaleZoneAreaObject.FreeTable)
                throw new MobileException((int)ErrorCode.TableLocked, string.Empty, action.Guid, action.Table);

            if (!GetInitialUserPermission(context, action, currentSaleZoneAreaObject, out var employee))
                throw new MobileException((int)ErrorCode.TableLocked, Language.Translate(20339) + " " + employee.ToString(), action.Guid, action.Table);
        }

        /// <summary>
        /// Pays only the lines listed in action.Orders and leaves the rest on the table. Each order
        /// is matched by Guid to a pending line, copied into a new sales document, and the line is
        /// reduced or removed; after validation, an optional wallet payment, the Brazilian fiscal
        /// issue and the save, pending lines are written back, the table total and status
        /// recomputed and the document printed. Returns the stored header, or null when validation
        /// or saving fails without an exception.
        /// </summary>
        internal static DocumentHeaderBE PartialPay(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob)
        {
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(PartialPay), action.Table);
            UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == action.EmployeeId);

            // Works on its own clone of the current database context rather than one passed by the
            // caller.
            var dbContext = Db.CurrentDatabase.Clone();

            if (HasValidExternalPaymentDetails(action))
            {
                StoreActionExternalPaymentDetail(action, isNew: true, dbContext);
            }

            // Partial payment needs OrdersPartialpay plus the same named action permission that
            // closing uses.
            if (!Function.ValidatePermission(user.Id, Permission.OrdersPartialpay) || !user.CheckActionPermission("xdpos_mobile_closeaccount"))
                throw new MobileException((int)ErrorCode.UserReportPermissionDenied, string.Empty, action.Guid, action.Table);
            var tableManager = new SaleZoneAreaObjectBO(dbContext);

            //ler talao
            SaleZoneAreaObjectBE bttDb = tableManager.DbSelect(action.Table) ?? throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);

            VerifyTableStateAndPermissions(dbContext, action, bttDb, false);

            var docBodyBT = new DocumentBodyBO(dbContext);
            // Refuses tables with nothing to bill before any document is started.
            decimal tableTotal = docBodyBT.GetTableTotalWithDiscounts(action.Table, out decimal auxiliaryTotal, true, false, true);
            if (tableTotal == 0 && auxiliaryTotal == 0)
                throw new MobileException((int)ErrorCode.TableDoesNotHaveItems, string.Empty, action.Guid, action.Table);
            int documentTypeId = DocumentTypeSelector.Select(user, bttDb);
            int documentSeriesId = DocumentSeriesSelector.Select(documentTypeId, user, bttDb);

            XConfigDocumentsTypesBE currentDocumentType = Function.GetDocumentTypeById(documentTypeId);
            XConfigDocumentsSeriesBE xconfigDocumentSerie = Function.GetDocumentSeriesById(documentSeriesId);

            // The bill starts from the KeyId "0" customer; unlike CloseAccount the table's
            // CustomerKeyId is not read, so only customer data sent with the action changes it.
            Entity customer = GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals("0"));

            var paymentTypeBE = ParseDataBasedOnProtocolVersion(dbContext, action, bttDb, ref customer);

            // When no current user is set process-wide, the acting employee becomes
            // SystemSettings.CurrentUser and stays so after this call.
            if (SystemSettings.CurrentUser == null)
                SystemSettings.CurrentUser = GlobalVars.GlobalListEmployee.Find(x => x.Id == action.EmployeeId);

            // The detail manager is attached to the document manager, shows no messages and skips
            // the below-cost check; the document runs in POS mode with tax-included prices.
            SalesDocumentManager documentManager = new SalesDocumentManager(dbContext);
            SalesDocumentDetailManager documentDetailManager = new SalesDocumentDetailManager(documentManager, true, dbContext);
            documentDetailManager.CanDisplayMessages = false;
            documentDetailManager.ValidateSalesBelowCostPrice = false;
            documentManager.UsePosMode = true;
            documentManager.Init(documentTypeId, documentSeriesId);
            documentManager.CurrentDocument.HasTaxIncludedPrices = true;
            documentManager.CurrentDocument.Table = action.Table;
            documentManager.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
            // The create date is taken from GetSessionDateTime on the stored configuration for
            // this terminal's config id, not from the clock.
            documentManager.CurrentDocument.CreateDate = Function.GetSessionDateTime(new XConfigMemoryHelper(dbContext).Get(IniFile.ConfigID));
            documentManager.SetSalesmanId(action.EmployeeId);
            documentManager.SetCloseUserId(action.EmployeeId);
            // The account handed to the document carries only the customer's key and name; the
            // full entity is set separately on CurrentDocument.
            Account account = new Account();
            account.KeyId = customer.KeyId;
            account.Name = customer.Name;
            documentManager.SetAccount(account);
            documentManager.CurrentDocument.Entity = customer;
            documentManager.SetPaymentType(paymentTypeBE);
            documentManager.CurrentDocument.PaymentDetails = action.PaymentDetails.ToInvoicePaymentDetails();
            SalesDocumentProvider salesProvider = new SalesDocumentProvider(dbContext);

            // The clones taken before any change are the baseline compared after saving: lines
            // missing from the edited list are deleted and changed ones updated.
            List<DocumentBodyBE> tmpDocumentBodies = salesProvider.GetAllTableDocuments("TmpDocumentsTables", action.Table);
            var oldTmpDocumentBodies = tmpDocumentBodies.Select(x => x.Clone()).ToList();

            DocumentHeaderBE dh = null;
            if (tmpDocumentBodies != null && tmpDocumentBodies.Count > 0)
            {
                // Per-document accumulators: the sort level of the current menu group, the line
                // discount value and the total of advance-delivery lines paid here.
                ItemBE currentItem = null;
                int parentCommissionableSortKey = 1;
                // Holds the last positive DiscountValue seen, not a sum: lines with 10, then 0,
                // then 5 leave 5.
                decimal commissionableAmountDiscount = 0;
                decimal discountPercentage = 0;
                decimal notCommissionableAmountDiscount = 0;

                // Orders are processed in the sequence sent; a MenuPos order opens a new group
                // with a unique sort level, a top-level order resets it to 1, and children keep
                // the level of the group they follow.
                for (int i = 0; i < action.Orders.Count; i++)
                {
                    MobileOrder order = action.Orders[i];

                    // start new commissionable group
                    if (order.ItemType == (int)ItemType.MenuPos)
                    {
                        parentCommissionableSortKey = StringUtils.GetUniqueId();
                    }
                    else if (order.ParentPosition == -1)
                    {
                        parentCommissionableSortKey = 1;
                    }

                    // Every order must name a pending line of this table by Guid; one unknown Guid
                    // aborts the whole payment before anything is saved.
                    DocumentBodyBE tmpDocumentBody = tmpDocumentBodies.Find(a => a.Guid.ToString() == order.Guid);
                    if (tmpDocumentBody == null)
                        throw new Exception(Language.Translate(4209));
                    // MenuCond and TableCoverCharge lines, and items not in GlobalDictionaryItems,
                    // get no document detail of their own, yet their table quantities are still
                    // reduced below.
                    if (tmpDocumentBody.ItemType != (int)ItemType.MenuCond
                        && tmpDocumentBody.ItemType != (int)ItemType.TableCoverCharge
                        && GlobalVars.GlobalDictionaryItems.TryGetValue(order.ItemId, out currentItem)
                        )
                    {
                        // Advance-delivery items are not billed as details; their value becomes a
                        // header amount discount. Example: quantity 2 at 7.50 tax-included adds 15
                        // to notCommissionableAmountDiscount.
                        if (currentItem.ItemType == (int)ItemType.AdvanceDelivery)
                        {
                            notCommissionableAmountDiscount += documentManager.CurrentDocument.HasTaxIncludedPrices
                                ? order.Quantity * tmpDocumentBody.RetailPrice
                                : order.Quantity * tmpDocumentBody.NetPrice;
                        }
                        else
                        {
                            // Each billed line is rebuilt from the pending line: quantity from the
                            // order, discount percent, price (retail or net per
                            // HasTaxIncludedPrices), service tax, creation dates, sort data, costs
                            // and users, then committed to the document.
                            documentDetailManager.Init(false, true);
                            documentDetailManager.SetItem(currentItem, false, false, false, false, true, string.Empty, true);
                            documentDetailManager.SetQuantity(order.Quantity, true, true);
                            // Discount is stored as text; text that does not parse sets the
                            // percentage to 0 for this detail.
                            decimal.TryParse(tmpDocumentBody.Discount, out discountPercentage);
                            documentDetailManager.CurrentDetail.TotalDiscountPercent = discountPercentage;
                            if (tmpDocumentBody.DiscountValue > 0)
                            {
                                commissionableAmountDiscount = tmpDocumentBody.DiscountValue;
                            }
                            if (documentManager.CurrentDocument.HasTaxIncludedPrices)
                            {
                                documentDetailManager.SetPrice(tmpDocumentBody.RetailPrice);
                            }
                            else
                            {
                                documentDetailManager.SetPrice(tmpDocumentBody.NetPrice);
                            }
                            documentDetailManager.CurrentDetail.ServiceTaxValue = order.ServiceTaxValue;

                            documentDetailManager.CurrentDetail.SystemEntryDate = tmpDocumentBody.CreationDate;
                            documentDetailManager.CurrentDetail.TaxPointDate = tmpDocumentBody.CreationDate;
                            // SortLevel groups menu children under the group key tracked above,
                            // while SortKey keeps the pending line's own key.
                            documentDetailManager.CurrentDetail.SortLevel = parentCommissionableSortKey;
                            documentDetailManager.CurrentDetail.SortKey = tmpDocumentBody.SortKey;
                            documentDetailManager.CurrentDetail.LastCostPrice = tmpDocumentBody.LastCostPrice;
                            documentDetailManager.CurrentDetail.AverageCostPrice = tmpDocumentBody.AverageCostPrice;
                            documentDetailManager.SetUserId(tmpDocumentBody.CreationUserId);
                            documentDetailManager.SetCloseUserId(action.EmployeeId);
                            documentDetailManager.Commit(false, true, false);
                        }
                    }

                    // Ordering less than the pending quantity leaves the rest on the table:
                    // pending 3, ordered 1 leaves 2 with recalculated totals. Ordering the full
                    // quantity or more removes the line from the list.
                    if (order.Quantity < tmpDocumentBody.Quantity)
                    {
                        tmpDocumentBody.Quantity -= order.Quantity;
                        docBodyBT.CalculateBody(tmpDocumentBody, true);
                        tmpDocumentBodies[tmpDocumentBodies.IndexOf(tmpDocumentBody)] = tmpDocumentBody;
                    }
                    else
                    {
                        tmpDocumentBody.CloseUserId = action.EmployeeId;
                        tmpDocumentBodies.Remove(tmpDocumentBody);
                    }
                }

                var documentHeader = (SalesDocument)documentManager.CurrentDocument;

                // Only the first payment detail of the document gets the cashier account and, for
                // TB or CH mechanisms, a bank detail.
                InvoicePaymentDetailsBE paymentDetails = documentHeader.PaymentDetails[0];

                var cashierSalesDocsHelper = new CashierSalesDocumentHelper(dbContext);
                // The cashier is the selected one or the default for this user and terminal; an
                // authorization result with Success false aborts with its message or a translated
                // fallback, while a null result lets payment continue.
                BusinessAccount cashier = cashierSalesDocsHelper.GetSelectedCashierOrDefaultAsFallback(null, new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
                {
                    User = user,
                    Terminal = new TerminalProvider().Get(IniFile.Terminal)
                });

                var authorizationResult = cashierSalesDocsHelper.AuthorizeAndInitiateCashiersForExternalDevices(documentHeader, cashier, user);
                if (authorizationResult != null && !authorizationResult.Success)
                {
                    throw new Exception(authorizationResult.GetErrorMessage() ?? Language.Translate(10161));
                }

                paymentDetails.BusinessAccountId = cashier.Id;
                // For TB and CH mechanisms a bank detail is attached, using the cashier account
                // and the document create date as deferred date.
                if (paymentDetails.PaymentMechanism == RalnoRa.Utils.PaymentMechanism.TB.ToString() || paymentDetails.PaymentMechanism == RalnoRa.Utils.PaymentMechanism.CH.ToString())
                {
                    paymentDetails.PaymentBankDetail = new PaymentBankDetail
                    {
                        BusinessAccountId = paymentDetails.BusinessAccountId,
                        DeferredDate = documentHeader.CreateDate
                    };
                }

                // The percentage discount is set before Calculate runs and the advance amount only
                // afterwards, as a compound amount discount.
                if (commissionableAmountDiscount > 0)
                {
                    documentManager.SetHeaderDiscountPercentage(commissionableAmountDiscount);
                }

                documentManager.Calculate();

                if (notCommissionableAmountDiscount > 0)
                {
                    documentManager.SetHeaderDiscountAmountCompound(notCommissionableAmountDiscount);
                }

                // When Validate returns false nothing is charged or saved and dh stays null, which
                // is what the method returns.
                if (documentManager.Validate(false, false, true, false, false, false, false, true, false))
                {
                    if (paymentDetails.PaymentMechanism.Equals(PaymentMechanism.MW.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // HandheldTerminalsPayUsingMbway is async, so .Result blocks this thread
                        // until the wallet request settles. Only Accepted falls through to issuing
                        // and saving the document; any other status aborts the payment.
                        var mbwayStatus = HandheldTerminalsPayUsingMbway(customer.MobilePhone1, paymentDetails, documentManager.CurrentDocument, currentDocumentType, xconfigDocumentSerie);

                        // Statuses map to error codes: below the minimum amount to AmountBelowOne,
                        // expired to TransactionExpired, no response to NullResponse, and
                        // declined, timed out or any other status to GenericError.
                        switch (mbwayStatus.Result)
                        {
                            case EnumSIBSTransactionStatus.MonetaryValueLessThanPermitted:
                                throw new MobileException((int)ErrorCode.AmountBelowOne, Language.Translate(46434), action.Guid, action.Table);
                            case EnumSIBSTransactionStatus.ExpiredMomentForOperations:
                                throw new MobileException((int)ErrorCode.TransactionExpired, Language.Translate(46213), action.Guid, action.Table);
                            case EnumSIBSTransactionStatus.NullResponse:
                                throw new MobileException((int)ErrorCode.NullResponse, Language.Translate(46083), action.Guid, action.Table);
                            case EnumSIBSTransactionStatus.Declined:
                            case EnumSIBSTransactionStatus.TimedOut:
                                throw new MobileException((int)ErrorCode.GenericError, Language.Translate(46426), action.Guid, action.Table);
                            case EnumSIBSTransactionStatus.Accepted:
                                break;
                            default:
                                throw new MobileException((int)ErrorCode.GenericError, Language.Translate(46426), action.Guid, action.Table);
                        }
                    }
                    // Runs before Save; outside Brazil, or for document types that need no fiscal
                    // document, it returns without effect, and a failed issue throws so the
                    // document is not saved.
                    IssueBRFiscalDocument((SalesDocument)documentManager.CurrentDocument, dbContext);

                    // When Save returns false the pending lines stay untouched and dh remains
                    // null.
                    if (documentManager.Save(false, false))
                    {
                        UpdateStoredExternalPaymentDetailsDocumentGuid(action, dbContext, documentManager.CurrentDocument.Guid);

                        // Snapshot against edited list: a line still present and changed is
                        // updated, one no longer present is deleted, an unchanged one is left.
                        // Example: A(3) and B(1) with orders for 1 of A and all of B update A to 2
                        // and delete B.
                        foreach (var detail in oldTmpDocumentBodies)
                        {
                            var tmpdetail = tmpDocumentBodies.Find(x => x.Guid == detail.Guid);
                            if (tmpdetail != null)
                            {
                                if (!detail.Equals(tmpdetail))
                                    salesProvider.DocumentBodyUpdate(tmpdetail, "TmpDocumentsTables");
                            }
                            else
                                salesProvider.DocumentBodyDelete(detail, "TmpDocumentsTables");
                        }
                        // With no pending line left the table is closed and reset: totals,
                        // discount, references, observations, persons, customer key "0" and both
                        // location ids cleared, logout time set.
                        if (tmpDocumentBodies.Count == 0)
                        {
                            bttDb.Status = Convert.ToInt32(BoardStatus.Closed);
                            bttDb.Discount = 0;
                            bttDb.Total = 0.00M;
                            bttDb.SubTotalReference = "";
                            bttDb.InvoiceObs = "";
                            bttDb.NumberPersons = 0;
                            bttDb.FreeTable = false;
                            bttDb.LogoutDate = DateTime.Now;
                            bttDb.CustomerKeyId = "0";
                            bttDb.SaleZoneAreaObjectId1 = 0;
                            bttDb.SaleZoneAreaObjectId2 = 0;
                        }
                        else
                        {
                            // With lines left the table stays Busy and its total is the sum of
                            // line totals; with more than one line the list discount percentage is
                            // taken off and the result rounded to the currency's decimals,
                            // midpoint away from zero. Example: 10 + 20 with 10 percent gives
                            // 27.00.
                            bttDb.Status = Convert.ToInt32(BoardStatus.Busy);
                            bttDb.Total = tmpDocumentBodies.Sum(t => t.Total);
                            if (tmpDocumentBodies.Count > 1)
                            {
                                bttDb.Total = Math.Round(bttDb.Total - (bttDb.Total * (tmpDocumentBodies.GetDiscountValue() / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                            }
                        }
                        // The table record is saved as an update after the pending lines have been
                        // written.
                        DataOperationsManager.Save(new SaleZoneAreaObjectProvider(dbContext), bttDb, false);

                        // The saved header is read back by Guid, the payment type object attached
                        // to it and the stored lines loaded, so printing works from stored values.
                        var providerDocH = new DocumentHeaderProvider(dbContext);
                        dh = providerDocH.Get(documentManager.CurrentDocument.Guid);
                        dh.PaymentTypeEntity = paymentTypeBE;
                        List<DocumentBodyBE> closedTmpDocumentBodies = salesProvider.GetAllDocumentBodyOf(documentManager.CurrentDocument.Guid);

                        // Here the print job is queued only after the document is saved, whereas
                        // CloseAccount queues it before billing.
                        if (mobilePrintJob != null)
                            OSPrinterMobileJobsQueue.AddBillingJob(action.Table, mobilePrintJob);

                        // FCONTA_FLAG is raised around FCONTA_PRINT and lowered after it; it is
                        // lowered again before returning, so paths that skipped printing also
                        // leave it false.
                        MainWindow.FCONTA_FLAG = true;
                        ItemsSelectionWT.GetInstance().FCONTA_PRINT(dh, closedTmpDocumentBodies, 0, 0, "DocumentsBodys", "", "DocumentsHeaders", xconfigDocumentSerie, currentDocumentType, bttDb, user, customer);
                        MainWindow.FCONTA_FLAG = false;
                    }
                }
            }
            else
                throw new MobileException((int)ErrorCode.TableDoesNotHaveItems, string.Empty, action.Guid, action.Table);
            MainWindow.FCONTA_FLAG = false;
            Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(PartialPay), action.Table);
            return dh;
        }

        /// <summary>
        /// Requests a wallet payment from the handheld terminal for one payment detail and returns
        /// the transaction status. The phone is cut at '#' as elsewhere and sent behind the fixed
        /// prefix in the literal; only on Accepted is a PaymentMBWayDetail filled, created when
        /// absent, with the document's type, series, number, amount, phone, transaction id and
        /// Guid.
        /// </summary>
        private static async Task<EnumSIBSTransactionStatus> HandheldTerminalsPayUsingMbway(string phoneNumber, InvoicePaymentDetailsBE mbWayPayment, ItemTransactionDocument currentDocument, XConfigDocumentsTypesBE currentDocumentType, XConfigDocumentsSeriesBE xconfigDocumentSerie)
        {
            // The token source lives for the duration of this method and is disposed on return by
            // the using declaration.
            using var cts = new CancellationTokenSource();
            var sibsManager = new SIBSPaymentManager();
            if (phoneNumber?.Contains("#") == true)
            {
                phoneNumber = phoneNumber.Split('#')[1];
            }
            EnumSIBSTransactionStatus transactionStatus = await sibsManager.HandheldTerminalsPayUsingMbwayAsync($"351#{phoneNumber}", currentDocument.DocumentIdentifier, mbWayPayment.Total, mbWayPayment.OriginalCurrencyKeyId, cts);
            if (transactionStatus == EnumSIBSTransactionStatus.Accepted)
            {
                // ??= keeps a detail already on the payment and only fills its fields; this
                // payment is the document's first payment detail in PartialPay, so the saved
                // document carries the wallet data.
                mbWayPayment.PaymentMBWayDetail ??= new PaymentMBWayDetail();
                PaymentMBWayDetail paymetMbWayDetail = mbWayPayment.PaymentMBWayDetail;
                paymetMbWayDetail.Guid = Guid.NewGuid();
                paymetMbWayDetail.PaymentTypeId = currentDocument.PaymentType.Id;
                paymetMbWayDetail.DocumentTypeId = currentDocumentType.Id;
                paymetMbWayDetail.SerieId = xconfigDocumentSerie.Id;
                paymetMbWayDetail.Number = currentDocument.Number;
                paymetMbWayDetail.Date = DateTime.Now;
                paymetMbWayDetail.Amount = mbWayPayment.Total;
                paymetMbWayDetail.PhoneNumber = phoneNumber;
                paymetMbWayDetail.TransactionId = sibsManager.TransactionIdFromSIBS;
                paymetMbWayDetail.DocumentGuid = currentDocument.Guid;
            }
            return transactionStatus;
        }

        /// <summary>
        /// Replaces the action's orders with the full content of the table from
        /// MobileEntitiesProvider and pays them through PartialPay, so a close on a table with
        /// advance-delivery lines still settles every line; PartialPay opens its own database
        /// context.
        /// </summary>
        private static DocumentHeaderBE SwitchFromCloseAccountToPartialPay(MobileAction action, MobileDevicePrintJobConfiguration mobilePrintJob)
        {
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(SwitchFromCloseAccountToPartialPay), action.Table);
            var boardInfo = MobileEntitiesProvider.GetBoardInfo(action.Table, RequestType.Table);
            action.Orders = boardInfo.Content;
            return PartialPay(action, mobilePrintJob);
        }



        /// <summary>
        /// Exports the stored document to PDF on a clone of the PrinterOrder context and returns
        /// the file content as Base64 text, or an empty string when the path is blank or reading
        /// fails.
        /// </summary>
        internal static async Task<string> ExportToPDF(DocumentHeaderBE header)
        {
            return await ConvertFileToBase64(ExportToPDFInternal(DbContexts.PrinterOrder.Clone(), header));
        }

        /// <summary>
        /// Loads the stored lines, document type and series for the header and exports them; the
        /// returned value is the file path written by SyvoVansUtil.ExportToPDF.
        /// </summary>
        private static string ExportToPDFInternal(DbUniversal dbContext, DocumentHeaderBE header)
        {
            List<DocumentBodyBE> detailBE = new SalesDocumentProvider(dbContext).GetAllDocumentBodyOf(header.Guid);
            XConfigDocumentsTypesBE documentTypeBE = Function.GetDocumentTypeById(header.DocumentTypeId);
            XConfigDocumentsSeriesBE seriesBE = Function.GetDocumentSeriesById(header.SerieId);
            return SyvoVansUtil.ExportToPDF(dbContext, header, detailBE, documentTypeBE, seriesBE, null, true);
        }

        /// <summary>
        /// Waits up to ten one-second polls for the file to become ready, then reads it whatever
        /// the last poll said; a read error is logged and turns into an empty string.
        /// </summary>
        private static async Task<string> ConvertFileToBase64(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return string.Empty;
            }
            string filetobyEncoder;
            try
            {
                int counter = 0;
                while (!Utils.IsFileReady(filepath) && counter < 10)
                {
                    await Task.Delay(1000);
                    counter++;
                }
                filetobyEncoder = Convert.ToBase64String(File.ReadAllBytes(filepath));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                filetobyEncoder = string.Empty;
            }

            return filetobyEncoder;
        }

        /// <summary>
        /// Voids pending lines of a table: each order is matched by Guid or item key, a
        /// negative-quantity copy marked Deleted is inserted into this terminal's
        /// TmpDocumentsBodys, and the in-memory line is reduced or dropped. Warnings for items
        /// still pending on a terminal or not found are appended to warningMessages, and ENVIA runs
        /// once at the end. Returns true or throws.
        /// </summary>
        public static bool VoidOrder(MobileAction action, ref string warningMessages)
        {
            if (!Function.ValidatePermission(action.EmployeeId, Permission.OrdersVoid))
                throw new MobileException((int)ErrorCode.UserReportPermissionDenied, string.Empty, action.Guid, action.Table);
            var dbContext = DbContexts.NetworkSync.Clone();
            var tmpTable = new SaleZoneAreaObjectBO(dbContext).DbSelect(action.Table);
            if (tmpTable != null)
            {
                // verifyFreeTable is true, so a table flagged FreeTable is refused with
                // TableLocked before any line is voided.
                VerifyTableStateAndPermissions(dbContext, action, tmpTable, verifyFreeTable: true);
            }
            else
            {
                throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);
            }
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(VoidOrder), action.Table);
            //UTILIZAR ISTO PARA VERIFICAR SE ALGUM TERMINAL E QUE ESTA A SUBMETER MODIFICARA A MESA
            var salesProvider = new SalesDocumentProvider(dbContext);
            var docBodyBT = new DocumentBodyBO(dbContext);
            List<DocumentBodyBE> tmpDocumentBodysTerminal = null;
            // With a terminal list, pending lines from every terminal's TmpDocumentsBodys store
            // are collected; without one only this terminal's store is read.
            if (GlobalVars.GlobalListTerminals != null)
            {
                tmpDocumentBodysTerminal = new List<DocumentBodyBE>();
                foreach (var term in GlobalVars.GlobalListTerminals)
                {
                    var docsBodyTerminal = salesProvider.GetAllDocumentBody("TmpDocumentsBodys" + term.Id, action.Table);
                    if (docsBodyTerminal != null)
                    {
                        tmpDocumentBodysTerminal.AddRange(docsBodyTerminal);
                    }
                }
            }
            else
            {
                tmpDocumentBodysTerminal = salesProvider.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal, action.Table);
            }
            if (tmpDocumentBodysTerminal != null)
            {
                foreach (MobileOrder order in action.Orders)
                {
                    // A matching pending item only adds a fixed Portuguese-language warning per
                    // order; the void still goes ahead.
                    if (tmpDocumentBodysTerminal.Any(pt => pt.ItemKeyId == order.ItemId && pt.SaleZoneAreaObjectId == action.Table))
                    {
                        warningMessages += $"- Produto {order.ItemId} em espera no Terminal.\n";
                    }
                }
            }
            var tmpDocumentBodies = salesProvider.GetAllTableDocuments("TmpDocumentsTables", action.Table, false);
            if (tmpDocumentBodies.Count == 0)
                throw new MobileException((int)ErrorCode.TableDoesNotHaveItems, string.Empty, action.Guid, action.Table);

            foreach (MobileOrder order in action.Orders)
            {
                // Orders with an item id are matched by line Guid when given, else by the first
                // line with that item key; orders without item id but with a Guid go to the else
                // branch below.
                if (!string.IsNullOrEmpty(order.ItemId))
                {
                    DocumentBodyBE prod = null;
                    if (!string.IsNullOrEmpty(order.Guid))
                    {
                        prod = tmpDocumentBodies.Find(p => p.Guid.ToString() == order.Guid);
                    }
                    else
                    {
                        prod = tmpDocumentBodies.Find(p => p.ItemKeyId == order.ItemId);
                    }
                    DocumentBodyBE voidDb = null;
                    if (prod != null)
                    {
                        voidDb = prod.Clone();
                    }
                    if (voidDb != null)
                    {
                        // Void rows carry the negated quantity: pending 4 and order 1 gives a void
                        // of -1 and leaves 3; order 6 voids -4 and drops the line from the list.
                        if (order.Quantity < prod.Quantity)
                        {
                            voidDb.Quantity = order.Quantity * -1;
                            prod.Quantity -= order.Quantity;
                            docBodyBT.CalculateBody(prod, true);
                        }
                        else
                        {
                            voidDb.Quantity = prod.Quantity * -1;
                            tmpDocumentBodies.Remove(prod);
                        }

                        AddExternalCancellationReasonToDeletedDocumentBody(order, voidDb);

                        // Void rows are marked Deleted and stamped with this terminal, its
                        // NumDocCX and the acting employee before being recalculated.
                        voidDb.Deleted = true;
                        voidDb.Terminal = IniFile.Terminal;
                        voidDb.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                        voidDb.CloseUserId = action.EmployeeId;
                        //CALCULO AINDA E IMPORTANTE DAI O CAMPO RETAILPRICE!!!!!!
                        docBodyBT.CalculateBody(voidDb, true);

                        // Only the void rows are written; the reduced quantities on
                        // tmpDocumentBodies stay in memory and serve later matches within this
                        // call.
                        salesProvider.DocumentBodyInsert(voidDb, "TmpDocumentsBodys" + IniFile.Terminal);

                        // The item's active campaign, if any, is revalidated for the removal of
                        // this void row on this table.
                        CampaignManager campaignBO = new CampaignManager(dbContext);
                        PromoItemBE campaignBE = campaignBO.GetActiveCampaignForItem(voidDb.ItemKeyId);
                        if (campaignBE != null)
                            campaignBO.ValidateAppliedCampaignOnBodyRemoval(campaignBE, voidDb, action.Table);
                        // When an item is voided without a Guid, MenuCond and TableCoverCharge
                        // lines sharing its SortKey are voided with the same quantity rule and
                        // stamping.
                        if (string.IsNullOrEmpty(order.Guid))
                        {
                            var despesas = tmpDocumentBodies.Where(p => p.SortKey == prod.SortKey && (p.ItemType == (int)ItemType.MenuCond || p.ItemType == (int)ItemType.TableCoverCharge)).ToList();
                            if (despesas != null)
                            {
                                DocumentBodyBE despesaVoidDb = null;
                                foreach (var despesa in despesas)
                                {
                                    despesaVoidDb = despesa.Clone();
                                    if (order.Quantity < despesa.Quantity)
                                    {
                                        despesaVoidDb.Quantity = order.Quantity * -1;
                                        despesa.Quantity -= order.Quantity;
                                        docBodyBT.CalculateBody(despesa, true);
                                    }
                                    else
                                    {
                                        despesaVoidDb.Quantity = despesa.Quantity * -1;
                                        tmpDocumentBodies.Remove(despesa);
                                    }

                                    despesaVoidDb.Deleted = true;
                                    despesaVoidDb.Terminal = IniFile.Terminal;
                                    despesaVoidDb.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                                    despesaVoidDb.CloseUserId = action.EmployeeId;
                                    //CALCULO AINDA E IMPORTANTE DAI O CAMPO RETAILPRICE!!!!!!
                                    docBodyBT.CalculateBody(despesaVoidDb, true);

                                    salesProvider.DocumentBodyInsert(despesaVoidDb, "TmpDocumentsBodys" + IniFile.Terminal);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Items with no pending line on the table only add a translated warning
                        // with the item id.
                        warningMessages += "[" + order.ItemId + "] " + Language.Translate(20431) + "\n";
                    }
                }
                else if (!string.IsNullOrEmpty(order.Guid))
                {
                    // Entries without an item id are handled only when they are MenuCond or
                    // TableCoverCharge lines matched by Guid; any other such entry is ignored.
                    if (order.ItemType == (int)ItemType.MenuCond || order.ItemType == (int)ItemType.TableCoverCharge)
                    {
                        DocumentBodyBE despesa = tmpDocumentBodies.Find(p => p.Guid.ToString() == order.Guid);
                        DocumentBodyBE despesaVoidDb = null;
                        if (despesa != null)
                        {
                            despesaVoidDb = despesa.Clone();
                            if (order.Quantity < despesa.Quantity)
                            {
                                despesaVoidDb.Quantity = order.Quantity * -1;
                                despesa.Quantity -= order.Quantity;
                                docBodyBT.CalculateBody(despesa, true);
                            }
                            else
                            {
                                despesaVoidDb.Quantity = despesa.Quantity * -1;
                                tmpDocumentBodies.Remove(despesa);
                            }


                            AddExternalCancellationReasonToDeletedDocumentBody(order, despesaVoidDb);
                            despesaVoidDb.Deleted = true;
                            despesaVoidDb.Terminal = IniFile.Terminal;
                            despesaVoidDb.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                            despesaVoidDb.CloseUserId = action.EmployeeId;
                            //CALCULO AINDA E IMPORTANTE DAI O CAMPO RETAILPRICE!!!!!!
                            docBodyBT.CalculateBody(despesaVoidDb, true);

                            salesProvider.DocumentBodyInsert(despesaVoidDb, "TmpDocumentsBodys" + IniFile.Terminal);
                        }
                    }
                }
            }

            // ENVIA runs once after all voids, with the table and acting employee.
            ItemsSelectionWT.GetInstance().ENVIA(dbContext, action.Table, action.EmployeeId);
            Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(VoidOrder), action.Table);
            return true;
        }

        /// <summary>
        /// Copies the cancellation reason id from the order onto the void row; orders without a
        /// reason leave the row's field unchanged.
        /// </summary>
        private static void AddExternalCancellationReasonToDeletedDocumentBody(MobileOrder voidMobileOrder, DocumentBodyBE deletedDocumentBody)
        {
            var cancellationReason = voidMobileOrder.CancellationReason;
            if (cancellationReason == null)
                return;

            deletedDocumentBody.ReasonsCancellation = cancellationReason.Id;
        }

        /// <summary>
        /// Turns the device's orders into pending lines of a table and sends them. Each order is
        /// priced (menu composition, pizza configuration, asking price, price table, happy hour),
        /// converted to the current currency, taxed and given sort keys and levels that tie
        /// children to their menu or pizza; unknown, discontinued, unavailable, unauthorised or
        /// out-of-stock items are skipped with a warning. A missing table is created, the lines
        /// inserted into this terminal's TmpDocumentsBodys, campaigns applied and ENVIA run with
        /// terminal 1000 + action.Id.
        /// </summary>
        internal static bool ProcessOrder(MobileAction action, ref string warningMessage)
        {
            var dbContext = DbContexts.NetworkSync.Clone();
            var taxCodeProvider = new TaxCodeProvider(dbContext);
            var itemProvider = new ItemProvider(dbContext);
            var priceTableManager = new PriceTableManager(dbContext);
            var docCtrl = new DocumentControllerBO();

            // Lines built so far, in order; grouping, sort-key uniqueness and child sort levels
            // all look back at the last entries of this list.
            List <DocumentBodyBE> documentsBodysList = new List<DocumentBodyBE>();

            // Maps the order index of a pizza parent to the sort level given to it, so later child
            // orders whose ParentPosition is that index share the level.
            var pizzaParentIndexDict = new Dictionary<int, int>();

            var saleZoneAreaObjectBO = new SaleZoneAreaObjectBO(dbContext);
            var szao = saleZoneAreaObjectBO.DbSelect(action.Table);
            // An existing table gets the full check with FreeTable refused; a missing one only
            // goes through the ownership rule on a placeholder that carries just its id.
            if (szao != null)
            {
                VerifyTableStateAndPermissions(dbContext, action, szao, true);
            }
            else
            {
                if (!GetInitialUserPermission(dbContext, action, new SaleZoneAreaObjectBE { Id = action.Table }, out int employee))
                {
                    throw new MobileException((int)ErrorCode.TableLocked, Language.Translate(20339) + " " + employee.ToString(), action.Guid, action.Table);
                }
            }

            // szao may still be null here; ValidateDiscoCards then works on a FreeSell
            // placeholder.
            ValidateDiscoCards(dbContext, action, szao);

            decimal currentPrice = 0;

            decimal currentItemDiscount = 0;

            XConfigTaxesBE tc = null;
            XConfigTaxesBE tcNext = null;

            DocumentBodyBO docBO = new DocumentBodyBO(dbContext);
            var pizzaConfigProvider = new PizzaConfigProvider(dbContext);
            var pizzaConfigItemProviderConfig = new RalnoRa.Data.Providers.PizzaConfigItemProvider(dbContext);
            var saleZoneProvider = new SaleZoneAreaObjectProvider(dbContext);

            for (int i = 0; i < action.Orders.Count; i++)
            {
                // Reset for every order, so a price found for the previous order is not carried
                // into this one.
                currentPrice = 0;
                MobileOrder order = action.Orders[i];

                ItemBE biEntity;

                // A complement without item id is free text: a new item is created with the text
                // as description (cut to 200 characters) and short name (cut to 20), the region's
                // first tax in all five tax slots, and key "_" + terminal + "_" + unique id, so on
                // terminal 3 it starts "_3_", then inserted.
                if (string.IsNullOrEmpty(order.ItemId) && (order.ItemType == (int)ItemType.Complement || order.ItemType == (int)ItemType.ComplementScreen))
                {
                    biEntity = new ItemBE();
                    biEntity.StockControl = false;
                    biEntity.Description = order.AdditionalInfo.Length > 200 ? order.AdditionalInfo.Substring(0, 200) : order.AdditionalInfo;
                    biEntity.Tax1 = taxCodeProvider.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId).FirstOrDefault().Id;
                    biEntity.Tax2 = biEntity.Tax1;
                    biEntity.Tax3 = biEntity.Tax1;
                    biEntity.Tax4 = biEntity.Tax1;
                    biEntity.Tax5 = biEntity.Tax1;
                    biEntity.ShortName1 = order.AdditionalInfo.Length > 20 ? order.AdditionalInfo.Substring(0, 20) : order.AdditionalInfo;
                    biEntity.ItemType = order.ItemType;
                    biEntity.GroupOnKitchen = true;
                    biEntity.UnitOfSale = 1;
                    biEntity.FollowItem = true;
                    biEntity.KeyId = "_" + IniFile.Terminal.ToString() + "_" + StringUtils.GetUniqueId();

                    Thread.Sleep(1);

                    DataOperationsManager.Save(itemProvider, biEntity, true);
                }
                else
                {
                    // SingleOrDefault throws InvalidOperationException when two items share the
                    // key; no match gives null and a warning below.
                    biEntity = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == order.ItemId);
                }

                if (biEntity == null)
                {
                    warningMessage += Language.Translate(43310, order.ItemId) + "\n";
                    continue;
                }
                else if (biEntity.Discontinued)
                {
                    // A discontinued item is skipped; when it is a pizza or menu parent, the child
                    // orders pointing at position i are removed so they are not added without
                    // their parent.
                    warningMessage += Language.Translate(43311, biEntity.Description) + "\n";
                    if (biEntity.ItemType == (int)ItemType.PizzaPos || biEntity.ItemType == (int)ItemType.MenuPos)
                    {
                        //REMOVE FATHER ITEM
                        for (int j = action.Orders.Count - 1; j >= 0; j--)
                        {
                            // Children are removed from the end backwards, and ParentPosition
                            // values above the removed index are lowered by one so later links
                            // still point right. Example: [menu, a(0), b(0), c] with the menu
                            // skipped removes a and b, and c, now at index 1, is processed next.
                            if (action.Orders[j].ParentPosition == i)
                            {
                                action.Orders.RemoveAt(j);
                                //SHIFT CHILDREN BACK
                                for (int k = j; k < action.Orders.Count; k++)
                                {
                                    MobileOrder child = action.Orders[k];
                                    if (child.ParentPosition > j)
                                        child.ParentPosition--;
                                }
                            }
                        }
                    }
                    continue;
                }
                else if (biEntity.IsUnavailableTo((EDocumentType)docCtrl.GetDocumentTypeObjectToApply(action.Table, action.EmployeeId).DocumentType))
                {
                    // Same handling when the item is unavailable to the document type that would
                    // apply for this table and employee.
                    warningMessage += Language.Translate(43311, biEntity.Description) + "\n";
                    if (biEntity.ItemType == (int)ItemType.PizzaPos || biEntity.ItemType == (int)ItemType.MenuPos)
                    {
                        //REMOVE FATHER ITEM
                        for (int j = action.Orders.Count - 1; j >= 0; j--)
                        {
                            if (action.Orders[j].ParentPosition == i)
                            {
                                action.Orders.RemoveAt(j);
                                //SHIFT CHILDREN BACK
                                for (int k = j; k < action.Orders.Count; k++)
                                {
                                    MobileOrder child = action.Orders[k];
                                    if (child.ParentPosition > j)
                                        child.ParentPosition--;
                                }
                            }
                        }
                    }
                    continue;
                }
                else if (biEntity.ItemType == (int)ItemType.AdvanceDelivery && !UserActionManager.ValidatePermissionForDiscountProducts(action.EmployeeId, PermissionDiscountProducts.PlugUnplugDiscount))
                {
                    // Advance-delivery items also need the PlugUnplugDiscount permission; without
                    // it the order is skipped with a warning.
                    warningMessage += Language.Translate(46790, order.ItemId) + "\n";
                    continue;
                }

                DocumentBodyBE documentBody = new DocumentBodyBE();
                documentBody.SortLevel = 1;
                documentBody.Quantity = order.Quantity;
                // A device-sent Guid is kept so later voids, transfers and partial payments can
                // match this line; text that is not a Guid makes Guid.Parse throw FormatException.
                if (!String.IsNullOrEmpty(order.Guid))
                {
                    documentBody.Guid = Guid.Parse(order.Guid);
                }

                // A menu parent gets a sort level unique across the temporary tables, and its
                // child orders get their prices from the menu composition before they are
                // processed.
                if (biEntity.ItemType == (int)ItemType.MenuPos)
                {
                    //NEW PARENT FOR CHILDREN
                    documentBody.SortLevel = saleZoneProvider.EnsureUniqueSortLevelInTempTables();
                    if (GlobalVars.GlobalListMenuComposition != null && GlobalVars.GlobalListMenuComposition.Count > 0)
                    {
                        // The lambda finds children by comparing ParentPosition with the current
                        // index of this order; a direct composition entry gives its price,
                        // otherwise a "FAMI_" entry for the item's group at the same LineLevel
                        // does, using RetailPrice1 when IsFamiNZeroPrice is set. Example: entry
                        // "FAMI_7" matches an item in group 7.
                        action.Orders = action.Orders.Select(o =>
                        {
                            if (o.ParentPosition == action.Orders.IndexOf(order))
                            {
                                var menuCompostion = GlobalVars.GlobalListMenuComposition.Find(x => x.MenuId == biEntity.KeyId && x.ItemId == o.ItemId);
                                if (menuCompostion != null)
                                {
                                    o.Price = menuCompostion.ItemPrice;
                                }
                                else
                                {
                                    int itemGroupId = 0;
                                    var currentItem = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == o.ItemId);
                                    if (currentItem != null)
                                    {
                                        itemGroupId = currentItem.GroupId;

                                        menuCompostion = GlobalVars.GlobalListMenuComposition.Find(x => x.MenuId == biEntity.KeyId && x.ItemId.Contains("FAMI_") && Convert.ToInt32(x.ItemId.Split('_')[1]) == itemGroupId && x.LineLevel == o.LineLevel);

                                        if (menuCompostion != null)
                                        {
                                            if (menuCompostion.IsFamiNZeroPrice)
                                            {
                                                o.Price = currentItem.RetailPrice1;
                                            }
                                            else
                                                o.Price = menuCompostion.ItemPrice;
                                        }
                                    }
                                }

                                // MenuCond and TableCoverCharge children of a menu are priced at
                                // 0.
                                if (o.ItemType == (int)ItemType.MenuCond || o.ItemType == (int)ItemType.TableCoverCharge)
                                    o.Price = 0;
                            }
                            return o;
                        }).ToList();
                    }
                }
                else if (biEntity.ItemType == (int)ItemType.PizzaPos)
                {
                    //NEW PARENT FOR CHILDREN
                    documentBody.SortLevel = saleZoneProvider.EnsureUniqueSortLevelInTempTables(true);
                    // A pizza parent gets its own unique sort level, requested with true, and its
                    // index is recorded for its children.
                    documentBody.ItemType = (int)ItemType.PizzaPos;

                    pizzaParentIndexDict.Add(i, documentBody.SortLevel);
                }
                else if (action.Orders[i].ParentPosition > -1)
                {
                    // A child of a pizza takes its level from the parent, a PaymentType from
                    // Pizza.getType by LineLevel and the configured item count, and its price from
                    // the pizza configuration item of the matching type: PaymentType 5, 6 and 7
                    // map to types 2, 3 and 4, anything else to 1.
                    if (pizzaParentIndexDict.ContainsKey(action.Orders[i].ParentPosition))
                    {
                        var pconfig = pizzaConfigProvider.DbSelect(action.Orders[action.Orders[i].ParentPosition].ItemId, false);
                        var pizzaConfigItems = pizzaConfigItemProviderConfig.GetAllForPizzaConfig(pconfig.Id);
                        documentBody.SortLevel = pizzaParentIndexDict[action.Orders[i].ParentPosition];
                        documentBody.PaymentType = MobileOrder.Pizza.getType(action.Orders[i].LineLevel, pconfig.NumberItems);
                        int realDbType = 1;
                        if (documentBody.PaymentType == 5) realDbType = 2;
                        else if (documentBody.PaymentType == 6) realDbType = 3;
                        else if (documentBody.PaymentType == 7) realDbType = 4;
                        var pizzaConfigItem = pizzaConfigItems.Find(o => o.ItemKeyId == action.Orders[i].ItemId && o.Type == realDbType);
                        if (pizzaConfigItem != null)
                        {
                            currentPrice = pizzaConfigItem.Price;
                        }
                    }
                    else
                    {
                        // A child whose parent is not a pizza gets price 0 here; menu children are
                        // priced in the block below.
                        currentPrice = 0;
                    }
                }
                else
                {
                    // Top-level orders that are neither menu nor pizza use sort level 1 and
                    // PaymentType 1.
                    documentBody.SortLevel = 1;
                    documentBody.PaymentType = 1;
                }

                // A line whose SortLevel is negative and that is not a pizza parent skips this
                // block and keeps the price set above.
                if (documentBody.SortLevel >= 0 || documentBody.ItemType == (int)ItemType.PizzaPos)
                {
                    // Pricing precedence: MenuCond and TableCoverCharge are 0, then an
                    // asking-price item with a nonzero device price, then a menu composition price
                    // for normal, weight, time and service items, then the board's price table.
                    if (biEntity.ItemType == (int)ItemType.MenuCond || biEntity.ItemType == (int)ItemType.TableCoverCharge)
                    {
                        currentPrice = 0;
                    }
                    else if (biEntity.AskingPrice && order.Price != 0)
                    {
                        currentPrice = order.Price;
                    }
                    else
                    {
                        if ((biEntity.ItemType == (int)ItemType.Normal || biEntity.ItemType == (int)ItemType.Weight || biEntity.ItemType == (int)ItemType.Time || biEntity.ItemType == (int)ItemType.Service) && TryGetMenuCompositionPrice(action, order, out decimal menuCompositionPrice))
                        {
                            //skip for this one because it is a menu and we use the price from the global list
                            currentPrice = menuCompositionPrice;
                        }
                        else
                        {
                            int priceTable = 1;
                            try
                            {
                                // A failure to read the board's price table is ignored and price
                                // table 1 is used.
                                priceTable = BoardZoneBO.GetBoardItemPrice(action.Table);
                            }
                            catch (Exception) { }

                            // The tax-included price and the total discount percentage from that
                            // price table become the price and discount of this line.
                            PriceAndDiscounts priceDiscounts = priceTableManager.GetPriceAndDiscounts(priceTable, biEntity.KeyId);

                            Price prices = priceDiscounts.Prices;
                            currentPrice = prices.TaxIncludedPrice;

                            currentItemDiscount = priceDiscounts.Discounts.TotalPercentage;
                        }
                    }
                    // When MenuForcesZeroPrice is true, a happy-hour price does not replace the
                    // menu price; otherwise a successful happy-hour lookup replaces whatever price
                    // was found. Within this block PaymentType is reset to 1, replacing any value
                    // set for a pizza child above.
                    var menuForcesZeroPrice = MenuForcesZeroPrice(action, order);
                    //try to apply happyhour
                    var happyHourForItem = Function.VerifyPriceHappyHour(biEntity, dbContext);
                    if (happyHourForItem.Success && !menuForcesZeroPrice)
                        currentPrice = happyHourForItem.ResponseData;
                    //END: try to apply happyhour
                    documentBody.PaymentType = 1;
                }

                // The table's discount is read for every order and later stored as DiscountValue.
                decimal tableDiscount = docBO.GetTableDiscount(action.Table);

                // The price is converted from the base currency and rounded to 6 decimals, so
                // 1.23456789 becomes 1.234568; OriginalRetailPrice and RetailPrice both take this
                // value.
                currentPrice = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(currentPrice), 6);
                documentBody.OriginalRetailPrice = currentPrice;
                documentBody.SaleZoneAreaObjectId = action.Table;
                documentBody.SerieId = 1;
                documentBody.CreationUserId = action.EmployeeId;
                documentBody.CloseUserId = action.EmployeeId;
                documentBody.SortNumber = 1;
                documentBody.EntityKeyId = "0";
                documentBody.ItemKeyId = biEntity.KeyId;
                documentBody.ItemGroupId = biEntity.GroupId;
                documentBody.ItemType = biEntity.ItemType;
                documentBody.RetailPrice = currentPrice;
                documentBody.TotalDiscounts = 0;

                documentBody.Deleted = false;
                // Pending lines carry terminal 1000 + action.Id, the same number given to ENVIA at
                // the end; action.Id 4 gives 1004. Series is fixed at 1 and entity key at "0".
                documentBody.Terminal = 1000 + action.Id;
                documentBody.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                // The bar comes from the main window held by the ItemsSelectionWT singleton.
                documentBody.Bar = ItemsSelectionWT.GetInstance().mainWindow.GetBar();

                // Item type 23 gets no discount at all; advance-delivery items get 100 percent;
                // others take the price-table discount percentage, and both of these take the
                // table discount value.
                if (biEntity.ItemType == 23)
                {
                    documentBody.Discount = "0";
                    documentBody.DiscountValue = 0;
                }
                else
                {
                    if (biEntity.ItemType == (int)ItemType.AdvanceDelivery)
                    {
                        documentBody.Discount = "100";
                    }
                    else
                    {
                        documentBody.Discount = currentItemDiscount.ToString();
                    }

                    documentBody.DiscountValue = tableDiscount;
                }
                documentBody.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
                documentBody.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
                // The description may carry a prefix chosen from PaymentType and SortLevel by
                // GetDocumentBodyItemDescription.
                documentBody.ItemDescription = GetDocumentBodyItemDescription(documentBody, biEntity);

                // An alternative tax for the board replaces the primary code and clears the
                // secondary one; otherwise both codes come from the item's Tax1 for the configured
                // region.
                if (biEntity.Tax1 != 0)
                {
                    var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(action.Table, biEntity);
                    if (alternativeTax != null)
                    {
                        tc = alternativeTax;
                        tcNext = null;
                    }
                    else
                    {
                        tc = taxCodeProvider.GetPrimaryTax(biEntity.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                        tcNext = taxCodeProvider.GetSecondaryTax(biEntity.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    }
                }
                if (tc != null)
                {
                    documentBody.TaxId = tc.Id;
                    documentBody.TaxValue = tc.Tax;
                }
                if (tcNext != null)
                {
                    documentBody.SecondTaxId = tcNext.Id;
                    documentBody.SecondTaxValue = tcNext.Tax;
                }

                if (SolroMex.ClientCountryCode == 55)  //IF COUNTRY --- > BRASIL
                {
                    documentBody.ServiceTaxUserId = Function.GetServiceTaxUserId(documentsBodysList, biEntity, action.EmployeeId, dbContext);
                }
                // Totals are computed here, before the stock check and before grouping compares
                // and sums lines.
                docBO.CalculateBody(documentBody, true);
                // With online stock, a NoStockException adds its message and skips the order; any
                // other error adds its message but the line is still added.
                if (GlobalVars.GlobalXConfigBE.OnlineStock)
                {
                    try
                    {
                       ItemsSelectionWT.GetInstance().VerifyStock(biEntity, documentBody, order.Quantity, true, dbContext);
                    }
                    catch (NoStockException nse)
                    {
                        warningMessage += nse.Message;
                        continue;
                    }
                    catch (Exception ex)
                    {
                        warningMessage += ex.Message;
                    }
                }

                // Top-level orders may merge with an equal earlier line or become a new parent
                // with a fresh sort key; child orders take the else branch further down.
                if (order.ParentPosition == -1)
                {
                    //Document body grouping category - ON ORDERS (IN POSITIONS) - XDPOS UNIQUE - PARENT ITEM
                    //if the category of the new parent item is configured to group on Orders position, try to find 
                    // data row with identical items and price and sum the quantity to it
                    if (biEntity.GroupOnOrders && biEntity.ItemType != (int)ItemType.MenuPos && biEntity.ItemType != (int)ItemType.PizzaPos)
                    {
                        int index = -1;
                        if (documentsBodysList != null && documentsBodysList.Count > 0)
                        {
                            //try to find data row (with the higher possible index) document body with the 
                            //same item description and same sale price and higher or the same level (header of the 
                            //sale) the item sorting key must be considered than because we only want to group 
                            //the document ones
                            index = documentsBodysList.FindIndex(x => (x.ItemKeyId == documentBody.ItemKeyId) && (x.RetailPrice == currentPrice) && (x.SortLevel == 1));
                            //if an item with the the same key is found, check a few things:
                            if (index > -1)
                            {
                                //making sure the item found is not the last of a group where other items are sharing the same sort key
                                if (documentsBodysList.Count(x => x.SortKey == documentsBodysList[index].SortKey) > 1)
                                {
                                    index = -1;
                                }
                                //making sure that the found item is not followed by a child item (menu or pizza)
                                else if (action.Orders.Count > i + 1 && action.Orders[i + 1].ParentPosition == i)
                                {
                                    index = -1;
                                }
                            }
                        }
                        if (index > -1)
                        {
                            // A merge adds this order's quantity to the earlier line and
                            // recalculates it; this order's own line is dropped. Example: earlier
                            // 2, this 1, now 3.
                            documentsBodysList[index].Quantity += order.Quantity;
                            docBO.CalculateBody(documentsBodysList[index], true);
                        }
                        else
                        {
                            //parent
                            int commissionableSortKey = StringUtils.GetUniqueId();
                            // The new sort key is only compared with the last line in the list, so
                            // consecutive parents never share a key.
                            while (documentsBodysList.Count > 0 && documentsBodysList[documentsBodysList.Count - 1].SortKey == commissionableSortKey)
                            {
                                commissionableSortKey = StringUtils.GetUniqueId();
                            }
                            documentBody.SortKey = commissionableSortKey;
                            documentsBodysList.Add(documentBody);
                        }
                    }
                    else
                    {
                        //parent
                        int commissionableSortKey = StringUtils.GetUniqueId();
                        while (documentsBodysList.Count > 0 && documentsBodysList[documentsBodysList.Count - 1].SortKey == commissionableSortKey)
                        {
                            commissionableSortKey = StringUtils.GetUniqueId();
                        }
                        documentBody.SortKey = commissionableSortKey;
                        documentsBodysList.Add(documentBody);
                    }

                    // A voucher composite expands into component lines right after its parent; a
                    // voucher composite without details is refused with an exception.
                    if (biEntity.ItemType == (int)ItemType.Composite && biEntity.CompositeType == CompositeType.Vouchers)
                    {
                        if (biEntity.CompositeDetails != null && biEntity.CompositeDetails.Count > 0)
                        {
                            decimal compositeOriginalCostPrice = 0;
                            int compositeDetailsPriceTable = -1;
                            bool hasLines = false;
                            decimal attributeLinesPrices = 0;
                            decimal compositeOriginalCostTaxPrice = 0;
                            foreach (CompositeDetail compositeItem in biEntity.CompositeDetails)
                            {
                                if (documentBody.AttributesInfo != null)
                                    hasLines = true;
                                SalesDocumentDetailComponent componentDocDet = new SalesDocumentDetailComponent();
                                componentDocDet.ParentGuid = documentBody.Guid;
                                componentDocDet.Guid = Guid.NewGuid();
                                componentDocDet.Item = compositeItem.Component;
                                // With TotalQuantity and a needed-components count other than 1
                                // the component quantity is divided: 6 over 3 needed components
                                // gives 2 per parent.
                                if (biEntity.CompositeNeededComponents != 1 && compositeItem.QuantityType == CompositeDetailQuantityType.TotalQuantity)
                                {
                                    componentDocDet.Quantity = compositeItem.Quantity / biEntity.CompositeNeededComponents;
                                }
                                else
                                {
                                    componentDocDet.Quantity = compositeItem.Quantity;
                                }

                                componentDocDet.ComponentUnits = componentDocDet.Quantity;
                                componentDocDet.VolumeCount = componentDocDet.Quantity;
                                componentDocDet.OriginWarehouse = documentBody.OriginWarehouse;
                                componentDocDet.DestinationWarehouse = documentBody.DestinationWarehouse;

                                if (!string.IsNullOrWhiteSpace(compositeItem.AttributesKey))
                                {
                                    var attrs = ItemAttributeElement.FromKey(compositeItem.AttributesKey);
                                    componentDocDet.AttributesInfo = new ItemDocAttributeInfo() { Attributes = attrs };
                                }

                                componentDocDet.Batches = new List<ItemBatch>();
                                componentDocDet.ListItemSerialNumber = new List<ItemSerialNumber>();
                                if (biEntity.CompositePriceType == CompositePriceType.Auto)
                                {
                                    compositeDetailsPriceTable = (int)biEntity.CompositeDetailsPriceType;
                                    var componentPriceTableManager = new PriceTableManager(dbContext);
                                    PriceAndDiscounts itemPriceDiscount = componentPriceTableManager.GetPriceAndDiscounts(compositeDetailsPriceTable, componentDocDet.ItemKeyId);

                                    if (biEntity.TaxInclude)
                                    {
                                        if (hasLines && compositeDetailsPriceTable >= 1 && compositeDetailsPriceTable <= 5)
                                        {
                                            switch (compositeDetailsPriceTable)
                                            {
                                                case 5:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line5.TaxIncludedPrice * componentDocDet.Quantity;
                                                    break;
                                                case 4:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line4.TaxIncludedPrice * componentDocDet.Quantity;
                                                    break;
                                                case 3:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line3.TaxIncludedPrice * componentDocDet.Quantity;
                                                    break;
                                                case 2:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line2.TaxIncludedPrice * componentDocDet.Quantity;
                                                    break;
                                                default:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line1.TaxIncludedPrice * componentDocDet.Quantity;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            decimal priceWithTax = itemPriceDiscount.Prices.TaxIncludedPrice;
                                            decimal discountTotalValue = Math.Round(priceWithTax - (itemPriceDiscount.Prices.TaxIncludedPrice * (itemPriceDiscount.Discounts.TotalPercentage / 100)), documentBody.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                            attributeLinesPrices += discountTotalValue * componentDocDet.Quantity;
                                        }
                                    }
                                    else
                                    {
                                        if (hasLines && compositeDetailsPriceTable >= 1 && compositeDetailsPriceTable <= 5)
                                        {
                                            switch (compositeDetailsPriceTable)
                                            {
                                                case 5:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line5.NetPrice * componentDocDet.Quantity;
                                                    break;
                                                case 4:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line4.NetPrice * componentDocDet.Quantity;
                                                    break;
                                                case 3:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line3.NetPrice * componentDocDet.Quantity;
                                                    break;
                                                case 2:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line2.NetPrice * componentDocDet.Quantity;
                                                    break;
                                                default:
                                                    attributeLinesPrices += componentDocDet.AttributesInfo.PriceLines.Line1.NetPrice * componentDocDet.Quantity;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            decimal priceWithTax = itemPriceDiscount.Prices.NetPrice;
                                            decimal discountTotalValue = Math.Round(priceWithTax - (itemPriceDiscount.Prices.NetPrice * (itemPriceDiscount.Discounts.TotalPercentage / 100)), documentBody.OriginalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                                            attributeLinesPrices += discountTotalValue * componentDocDet.Quantity;
                                        }
                                    }
                                }

                                if (documentBody.Components == null)
                                {
                                    documentBody.Components = new List<SalesDocumentDetailComponent>();
                                }
                                documentBody.Components.Add(componentDocDet);

                                // Each component also becomes a pending line for the same table
                                // and terminal, appended after its parent so it follows it in the
                                // list.
                                DocumentBodyBE componentBody = new DocumentBodyBE();
                                componentBody.FillFromBodyComponent(componentDocDet, documentBody, false);
                                componentBody.SaleZoneAreaObjectId = action.Table;
                                componentBody.Terminal = 1000 + action.Id;
                                documentsBodysList.Add(componentBody);

                                // The parent's cost prices are sums over components: purchase
                                // price 1.50 times quantity 2 adds 3.00 to LastCostPrice.
                                compositeOriginalCostPrice += componentDocDet.Item.PurchaseNetPrice * componentDocDet.Quantity;
                                compositeOriginalCostTaxPrice += componentDocDet.Item.AverageCostPrice * componentDocDet.Quantity;
                            }
                            documentBody.LastCostPrice = compositeOriginalCostPrice;
                            documentBody.AverageCostPrice = compositeOriginalCostTaxPrice;
                        }
                        else
                        {
                            //WE DONT HAVE THE BRAIN TO HANDLE THIS!
                            throw new Exception("O XD Orders não suporta artigos compostos não fechados.");
                        }
                    }
                }
                else
                {
                    if (documentsBodysList.Count > 0)
                    {
                        // MenuCond and TableCoverCharge children join the last line's sort key,
                        // take its group when their own group is 0, and link to the device-sent
                        // ParentGuid.
                        if (biEntity.ItemType == (int)ItemType.MenuCond || biEntity.ItemType == (int)ItemType.TableCoverCharge)
                        {
                            documentBody.SortKey = documentsBodysList[documentsBodysList.Count - 1].SortKey;
                            if (biEntity.GroupId == 0)
                            {
                                //I dont know why this worked but it did, so i keept this here
                                documentBody.ItemGroupId = documentsBodysList[documentsBodysList.Count - 1].ItemGroupId;
                            }

                            if (!String.IsNullOrEmpty(order.ParentGuid))
                            {
                                documentBody.ParentGuid = Guid.Parse(order.ParentGuid);
                            }
                        }
                        else
                        {
                            //child
                            int j = 1;
                            // Other children step back over trailing MenuCond and TableCoverCharge
                            // lines and get a new sort key that differs from the line found.
                            while (documentsBodysList.Count - j >= 0 && (documentsBodysList[documentsBodysList.Count - j].ItemType == (int)ItemType.MenuCond || documentsBodysList[documentsBodysList.Count - j].ItemType == (int)ItemType.TableCoverCharge))
                            {
                                j++;
                            }

                            int commissionableSortKey = StringUtils.GetUniqueId();
                            while (documentsBodysList.Count > 0 && documentsBodysList[documentsBodysList.Count - j].SortKey == commissionableSortKey)
                            {
                                commissionableSortKey = StringUtils.GetUniqueId();
                            }
                            documentBody.SortKey = commissionableSortKey;
                        }
                        // The sort level is copied from the nearest earlier line that is not
                        // MenuCond or TableCoverCharge, so a child joins the group of the parent
                        // it follows.
                        int k = 1;
                        while (documentsBodysList.Count - k >= 0 && (documentsBodysList[documentsBodysList.Count - k].ItemType == (int)ItemType.MenuCond || documentsBodysList[documentsBodysList.Count - k].ItemType == (int)ItemType.TableCoverCharge))
                        {
                            k++;
                        }

                        documentBody.SortLevel = documentsBodysList[documentsBodysList.Count - k].SortLevel;
                    }
                    else
                    {
                        // A child arriving with no earlier line gets a fresh sort key and keeps
                        // the sort level set above.
                        int commissionableSortKey = StringUtils.GetUniqueId();
                        documentBody.SortKey = commissionableSortKey;
                    }

                    documentsBodysList.Add(documentBody);
                }
            }
            // When every order was skipped, true is returned without creating the table or sending
            // anything; the warnings carry the reasons back.
            if (documentsBodysList.Count == 0)
            { return true; }

            bool flagNewTable = false;
            // A card or table without a record is created as a FreeSell object in Free status,
            // owned by the acting employee, with the current time as login and this terminal.
            if (szao == null)
            {
                flagNewTable = true;

                documentsBodysList.Sum(x => x.Total);

                if (documentsBodysList != null && documentsBodysList.Count > 0)
                {
                    documentsBodysList.GetDiscountValue();
                }

                szao = new SaleZoneAreaObjectBE();
                szao.Id = action.Table;
                szao.SaleZoneAreaId = (int)DefaultSaleZones.FreeSell;

                szao.Description = action.Table.ToString();
                szao.Status = Convert.ToInt32(BoardStatus.Free);
                szao.Total = 0;
                szao.Terminal = IniFile.Terminal;
                szao.LoginDate = DateTime.Now;
                szao.LogoutDate = new DateTime();
                szao.InitialUser = action.EmployeeId;
            }

            // A table with no persons takes the device value even when it is 0; a table with
            // persons changes only for a positive value.
            if (szao.NumberPersons <= 0)
            {
                szao.NumberPersons = action.PersonsNumber;
            }
            else if (action.PersonsNumber > 0)
            {
                szao.NumberPersons = action.PersonsNumber;
            }

            //check if translate config is not null.
            if (GlobalVars.GlobalTranslateConfigLangBE != null)
            {
                // Location ids are copied only when the translation configuration requires them
                // and the device sent a nonzero value.
                if (GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired && action.TableLocation[0] != 0)
                {
                    szao.SaleZoneAreaObjectId1 = action.TableLocation[0];
                }

                if (GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired && action.TableLocation[1] != 0)
                {
                    szao.SaleZoneAreaObjectId2 = action.TableLocation[1];
                }
            }
            // Inserted when new, updated otherwise, before any line is added.
            DataOperationsManager.Save(saleZoneProvider, szao, flagNewTable);
            // Menu and pizza lines are processed as a batch, then DISCO limits are checked against
            // the sum of the new line totals; a rejection there leaves the table record saved but
            // inserts none of the new lines.
            docBO.ProcessMenuDocumentBodys(documentsBodysList);
            docBO.ProcessPizzaDocumentBodys(documentsBodysList);
            ValidateDiscoCardsConsumption(docBO, szao.Id, documentsBodysList.Sum(o => o.Total));

            var salesProvider = new SalesDocumentProvider(dbContext);
            // Maps an original sort key to the key of the menu a line was assigned to, so
            // following lines with that key move with it.
            Dictionary<int, int> parentSortKeyDic = new Dictionary<int, int>();
            foreach (DocumentBodyBE documentBody in documentsBodysList)
            {
                int parentSortKey = documentBody.SortKey;
                // With AssignToMenu on, a top-level non-menu line that AssignToMenuInDataBase
                // places into an existing menu is not inserted; its old key is recorded for the
                // lines after it.
                if (IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu && documentBody.SortLevel == 1 && documentBody.ItemType != (int)ItemType.MenuPos && docCtrl.AssignToMenuInDataBase(docBO, documentBody))
                {
                    parentSortKeyDic.Add(parentSortKey, documentBody.SortKey);
                }
                else
                {
                    if (parentSortKeyDic.TryGetValue(documentBody.SortKey, out parentSortKey))
                    {
                        documentBody.SortKey = parentSortKey;
                    }

                    // Lines go to this terminal's TmpDocumentsBodys store rather than straight to
                    // TmpDocumentsTables.
                    salesProvider.DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + IniFile.Terminal);

                    // Lines below a menu or pizza parent also store their original price as menu
                    // auxiliary data; failures are only logged.
                    if (documentBody.SortLevel > 1)
                    {
                        try
                        {
                            MenuAuxiliaryDataProvider menuAuxiliaryDataProvider = new MenuAuxiliaryDataProvider(dbContext);
                            MenuAuxiliaryData menuAuxiliaryData = new MenuAuxiliaryData();
                            menuAuxiliaryData.Guid = documentBody.Guid;
                            menuAuxiliaryData.Price = new Price();
                            menuAuxiliaryData.Price.TaxIncludedPrice = documentBody.OriginalRetailPrice;
                            menuAuxiliaryData.TableId = documentBody.SaleZoneAreaObjectId;

                            menuAuxiliaryDataProvider.Save(menuAuxiliaryData);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                }
            }

            // Campaigns are applied to the whole table after all lines are written, then ENVIA is
            // called with the table, the employee and the same 1000 + action.Id terminal.
            var campaignManager = new CampaignManager(dbContext);
            campaignManager.ApplyCampaigns(action.Table);

            ItemsSelectionWT.GetInstance().ENVIA(dbContext, action.Table, action.EmployeeId, false, true, action.Id + 1000);

            return true;
        }

        /// <summary>
        /// DISCO-only spending limits for a card's new lines. Prepaid series need a positive
        /// balance that covers the new total: balance 20 with new lines of 25 raises
        /// OrderCardBalanceInsufficient with the balance formatted N2. Other series with
        /// MaxConsumption above 0 refuse when current plus new exceeds it, as 80 + 25 against 100.
        /// </summary>
        private static void ValidateDiscoCardsConsumption(DocumentBodyBO documentBodyBO, int cardNumber, decimal newConsumptionTotal)
        {
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.DISCO)
            {
                SeriesDiscountBE seriesBE = new TableManager(documentBodyBO.CurrentDb).GetSeriesDiscountForTable(cardNumber);
                if (seriesBE != null)
                {
                    if (seriesBE.PrepaidCards)
                    {
                        decimal totalBalance = new CheckingAccountCardsBO(documentBodyBO.CurrentDb).GetBalance(cardNumber);
                        if (totalBalance <= 0m)
                        {
                            throw new MobileException((int)ErrorCode.OrderCardHasNoBalance, cardNumber);
                        }

                        if (totalBalance - newConsumptionTotal < 0m)
                        {
                            throw new MobileException((int)ErrorCode.OrderCardBalanceInsufficient, totalBalance.ToString("N2"), null, cardNumber);
                        }
                    }
                    else if (seriesBE.MaxConsumption > 0 && documentBodyBO.GetCurrentTotal(cardNumber) + newConsumptionTotal > seriesBE.MaxConsumption)
                    {
                        throw new MobileException((int)ErrorCode.OrderCardMaxConsumptionLimitReached, seriesBE.MaxConsumption.ToString("N2"), null, cardNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the line text: PaymentType 5 or 6 gets "+ ", a cover charge with a negative
        /// SortLevel gets "** ", other negative-level lines except pizza parents get "
        /// [S&lt;PaymentType&gt;] ", and all others the plain description. Example: PaymentType 3,
        /// SortLevel -5 and "Cola" give "  [S3] Cola".
        /// </summary>
        private static string GetDocumentBodyItemDescription(DocumentBodyBE documentBody, ItemBE item)
        {
            switch (documentBody.PaymentType)
            {
                case 5:
                case 6:
                    return "+ " + item.Description;
                default:
                    if (documentBody.SortLevel < 0 && documentBody.ItemType == (int)ItemType.TableCoverCharge)
                        return "** " + item.Description;
                    if (documentBody.SortLevel < 0 && documentBody.ItemType != (int)ItemType.PizzaPos)
                        return "  [S" + documentBody.PaymentType + "] " + item.Description;
                    else
                        return item.Description;
            }
        }

        /// <summary>
        /// Moves selected pending lines from action.Table to the table number in the first
        /// AdditionalInfo field. The destination is checked, created when missing, locked for the
        /// temporary terminal and checked for ownership and block flags; lines moved whole change
        /// table, and partial quantities are cloned onto the destination. Both tables' totals and
        /// statuses are then rewritten, the kitchen display informed and a transfer coupon printed
        /// when configured. With an empty AdditionalInfo nothing is moved and true is returned.
        /// </summary>
        internal static bool Transfer(MobileAction action, int mobileTemporaryTerminalId)
        {
            if (!Function.ValidatePermission(action.EmployeeId, Permission.OrdersTransfer))
                throw new MobileException((int)ErrorCode.UserReportPermissionDenied, string.Empty, action.Guid, action.Table);
            var dbContext = DbContexts.NetworkSync.Clone();
            var salezoneareao = new SaleZoneAreaObjectProvider(dbContext);
            var szao = salezoneareao.Get(action.Table);
            if (szao != null)
            {
                // The source table must not be flagged FreeTable.
                VerifyTableStateAndPermissions(dbContext, action, szao, verifyFreeTable: true);
            }
            else
            {
                throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, action.Table);
            }

            int tableDestino = 0;
            if (!String.IsNullOrEmpty(action.AdditionalInfo))
            {
                string[] addinfo = action.AdditionalInfo.Split('|');
                // A non-numeric destination fails with a translated error; a number above
                // GlobalMaxBoardNumber counts as a missing table, and an inactive board is
                // refused.
                if (addinfo.Length != 0 && !int.TryParse(addinfo[0], out tableDestino))
                {
                    throw new Exception(Language.Translate(14481));
                }

                if (tableDestino > GlobalVars.GlobalMaxBoardNumber)
                {
                    throw new MobileException((int)ErrorCode.TableDoesNotExist, string.Empty, action.Guid, tableDestino);
                }
                else if (salezoneareao.IsBoardInactive(tableDestino))
                {
                    throw new MobileException((int)ErrorCode.OrderCardOrTableIsInactive, string.Empty, action.Guid, tableDestino);
                }

                // A missing destination is created in FreeSell with Free status, owned by the
                // acting employee, with location ids set as in ProcessOrder.
                if (!salezoneareao.Exists(tableDestino))
                {
                    var originalSaleZoneAreaObject = new SaleZoneAreaObjectBE();
                    originalSaleZoneAreaObject.Id = tableDestino;
                    originalSaleZoneAreaObject.SaleZoneAreaId = (int)DefaultSaleZones.FreeSell;
                    originalSaleZoneAreaObject.Description = tableDestino.ToString();
                    originalSaleZoneAreaObject.Status = Convert.ToInt32(BoardStatus.Free);
                    originalSaleZoneAreaObject.Total = 0;
                    originalSaleZoneAreaObject.InitialUser = action.EmployeeId;

                    //check if translate config is not null.
                    if (GlobalVars.GlobalTranslateConfigLangBE != null)
                    {
                        if (GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired && action.TableLocation[0] != 0)
                        {
                            originalSaleZoneAreaObject.SaleZoneAreaObjectId1 = action.TableLocation[0];
                        }

                        if (GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired && action.TableLocation[1] != 0)
                        {
                            originalSaleZoneAreaObject.SaleZoneAreaObjectId2 = action.TableLocation[1];
                        }
                    }

                    DataOperationsManager.Save(salezoneareao, originalSaleZoneAreaObject, true);
                }

                // Locks the destination for the temporary terminal without releasing other locks
                // and without reentrancy; failure gives TableLocked.
                if (!new TableManager(dbContext).MarkBoardExclusivityIfLocksAreEnabled(tableDestino, mobileTemporaryTerminalId, false, 0, false))
                {
                    throw new MobileException((int)ErrorCode.TableLocked, string.Empty, action.Guid, tableDestino);
                }

                // The destination is read again so the checks below see the created or existing
                // record; a FreeTable destination is refused.
                SaleZoneAreaObjectBE szaoDetino = salezoneareao.Get(tableDestino);

                if (szaoDetino != null && szaoDetino.FreeTable)
                {
                    throw new MobileException((int)ErrorCode.TableLocked, string.Empty, action.Guid, tableDestino);
                }

                int initialUser;
                // Ownership of the destination is checked against a placeholder when no record
                // exists.
                if (!GetInitialUserPermission(dbContext, action, szaoDetino ?? new SaleZoneAreaObjectBE { Id = tableDestino }, out initialUser))
                {
                    throw new MobileException((int)ErrorCode.TableLocked, Language.Translate(20339) + " " + initialUser.ToString(), action.Guid, tableDestino);
                }

                // Leaving a BlockTransferFrom table needs a supervisor or manager; entering a
                // BlockTransferTo table is refused for everyone.
                if (szao != null && szao.BlockTransferFrom)
                {
                    UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == action.EmployeeId);
                    if (user == null || !user.Supervisor && !user.Manager)
                    {
                        throw new Exception(Language.Translate(20340));
                    }
                }

                if (szaoDetino != null && szaoDetino.BlockTransferTo)
                {
                    throw new Exception(Language.Translate(20341));
                }
                var docBodyBT = new DocumentBodyBO(dbContext);

                var itemProvider = new SalesDocumentProvider(dbContext);
                List<DocumentBodyBE> tmpDocumentBodies = itemProvider.GetAllTableDocuments("TmpDocumentsTables", action.Table);

                // bodysDest collects moved or cloned lines for the kitchen and coupon; trfBodies
                // pairs the source Guid with each clone; trfSortKey carries the key of the last
                // menu or pizza parent to its children.
                var bodysDest = new List<DocumentBodyBE>();
                List<TransferedBody> trfBodies = new List<TransferedBody>();
                int trfSortKey = 1;
                foreach (MobileOrder order in action.Orders)
                {
                    // Orders whose Guid matches no pending line are skipped.
                    var tmpb = tmpDocumentBodies.FirstOrDefault(x => x.Guid.ToString() == order.Guid);
                    if (tmpb == null)
                        continue;

                    // Moving the full quantity re-points the existing line: it takes the
                    // destination's table discount, the destination id and recalculated totals,
                    // and is updated in place.
                    if (tmpb.Quantity == order.Quantity)
                    {
                        tmpDocumentBodies.Remove(tmpb);
                        tmpb.DiscountValue = docBodyBT.GetTableDiscount(tableDestino);
                        tmpb.SaleZoneAreaObjectId = tableDestino;
                        docBodyBT.CalculateBody(tmpb, true);
                        itemProvider.DocumentBodyUpdate(tmpb, "TmpDocumentsTables");
                        bodysDest.Add(tmpb);
                    }
                    else if (tmpb.Quantity > order.Quantity)
                    {
                        // A partial move clones the line onto the destination with the ordered
                        // quantity, the destination discount and recalculated totals, and records
                        // the source Guid with the clone. An order quantity above the pending one
                        // matches neither branch, so that line stays where it is.
                        DocumentBodyBE newbody = tmpb.Clone(true);
                        trfBodies.Add(new TransferedBody(tmpb.Guid, newbody));
                        newbody.DiscountValue = docBodyBT.GetTableDiscount(tableDestino);
                        newbody.Quantity = order.Quantity;
                        newbody.SaleZoneAreaObjectId = tableDestino;
                        docBodyBT.CalculateBody(newbody, true);

                        // A menu parent gets a new unique key and a pizza parent the negated one,
                        // written to the source line's SortLevel; following orders with a parent
                        // position take the same key.
                        if (order.ItemType == (int)ItemType.MenuPos)
                        {
                            trfSortKey = StringUtils.GetUniqueId();
                            tmpb.SortLevel = trfSortKey;
                        }
                        else if (order.ItemType == (int)ItemType.PizzaPos)
                        {
                            trfSortKey = -1 * StringUtils.GetUniqueId();
                            tmpb.SortLevel = trfSortKey;
                        }
                        if (order.ParentPosition >= 0)
                        {
                            tmpb.SortLevel = trfSortKey;
                        }

                        // The source line is reduced and saved only when the insert call returns
                        // 0: pending 5 and order 2 leave 3.
                        if (itemProvider.DocumentBodyInsert(newbody, "TmpDocumentsTables") == 0)
                        {
                            tmpb.Quantity -= order.Quantity;
                            docBodyBT.CalculateBody(tmpb, true);
                            itemProvider.DocumentBodyUpdate(tmpb, "TmpDocumentsTables");
                        }

                        bodysDest.Add(newbody);
                    }
                    // With history on, each matched order records source, destination, employee,
                    // item, the line's quantity and total after the change, and function "ORDERS";
                    // transfers onto the same table are not recorded.
                    if (GlobalVars.GlobalTransactionHistory)
                    {
                        //Transaction History - Table Transfer History
                        TransactionHistoryBE transactionHistorybe = new TransactionHistoryBE();

                        if (GlobalVars.GlobalCustomer != null)
                        {
                            transactionHistorybe.EntityKeyId = GlobalVars.GlobalCustomer.KeyId;
                            transactionHistorybe.EntityDescription = GlobalVars.GlobalCustomer.Name;
                        }
                        transactionHistorybe.InitialTable = szao.Id;
                        transactionHistorybe.FinalTable = szaoDetino.Id;
                        transactionHistorybe.Employee = action.EmployeeId;
                        transactionHistorybe.ItemKeyId = tmpb.ItemKeyId;
                        transactionHistorybe.Quantity = tmpb.Quantity;
                        transactionHistorybe.TransactionValue = tmpb.Total;
                        transactionHistorybe.Date = DateTime.Now;
                        transactionHistorybe.Function = "ORDERS";
                        if (transactionHistorybe.InitialTable != transactionHistorybe.FinalTable)
                        {
                            new TransactionHistoryProvider(dbContext).Insert(transactionHistorybe);
                        }
                    }
                }

                // The source's subtotal references are kept for the destination before the source
                // record can be reset.
                string originalSaleZoneAreaObjectSubTotalReference = string.Empty;
                if (szao != null)
                {
                    originalSaleZoneAreaObjectSubTotalReference = szao.SubTotalReference;
                    // A source with lines left gets its total recalculated; one left empty is
                    // closed and reset as in PartialPay.
                    if (tmpDocumentBodies.Count > 0)
                    {
                        szao.Total = docBodyBT.GetTableTotalWithDiscounts(action.Table, true, false);
                    }
                    else
                    {
                        szao.Status = Convert.ToInt32(BoardStatus.Closed);
                        szao.Discount = 0;
                        szao.Total = 0.00M;
                        szao.SubTotalReference = "";
                        szao.InvoiceObs = "";
                        szao.NumberPersons = 0;
                        szao.FreeTable = false;
                        szao.LogoutDate = DateTime.Now;
                        szao.CustomerKeyId = "0";
                        szao.SaleZoneAreaObjectId1 = 0;
                        szao.SaleZoneAreaObjectId2 = 0;
                    }

                    DataOperationsManager.Save(salezoneareao, szao, false);
                }

                if (szaoDetino != null)
                {
                    // A destination whose total was 0 takes the source's login time, then its
                    // total is recomputed.
                    if (szaoDetino.Total == 0)
                    {
                        szaoDetino.LoginDate = szao.LoginDate;
                    }
                    szaoDetino.Total = docBodyBT.GetTableTotalWithDiscounts(tableDestino, true, false);

                    // Source subtotal references, split on ';', are appended with a trailing ';'
                    // unless the destination already contains them, and the destination is marked
                    // Subtotal; without references it is Busy. Example: source "A1;B2;" and
                    // destination "B2;" give "B2;A1;".
                    if (!String.IsNullOrEmpty(originalSaleZoneAreaObjectSubTotalReference))
                    {
                        string[] refs = originalSaleZoneAreaObjectSubTotalReference.Split(';');
                        if (refs != null)
                        {
                            for (int i = 0; i < refs.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(refs[i]) && !szaoDetino.SubTotalReference.Contains(refs[i]))
                                {
                                    szaoDetino.SubTotalReference = szaoDetino.SubTotalReference + refs[i] + ";";
                                }
                            }
                            szaoDetino.Status = (int)BoardStatus.Subtotal;
                        }
                    }
                    else
                    {
                        szaoDetino.Status = (int)BoardStatus.Busy;
                    }

                    DataOperationsManager.Save(salezoneareao, szaoDetino, false);
                }

                // The kitchen display gets the moved lines as a DataTable, the source table and
                // the clone pairs.
                if (bodysDest.Count > 0)
                {
                    KitchenDisplay.SendOrdersToTransfer(bodysDest.ToDataTable(), action.Table, trfBodies);
                }


                // The coupon lists the moved lines with the source table id.
                if (IniFile.TerminalConfiguration.TerminalMisc.TransferGuideMustBePrinted)
                {
                    XCPrintSystem.PrintTransferCoupon(bodysDest, szao.Id, dbContext);
                }
            }
            return true;
        }

        /// <summary>
        /// Exports the document and passes the result with the address to sendPDF; a missing
        /// callback, header or address skips everything. The value passed as file is the Base64
        /// text from ExportToPDF, and any failure is logged rather than thrown.
        /// </summary>
        internal static async Task ExportPDFAndSendIt(DocumentHeaderBE billingDocHeader, string emailTo, Func<XDEmailFileDto, Task> sendPDF)
        {
            try
            {
                if (sendPDF == null || billingDocHeader == null || string.IsNullOrWhiteSpace(emailTo))
                    return;
                var filepath = await MobileOperationsCommon.ExportToPDF(billingDocHeader);
                await sendPDF(new XDEmailFileDto(emailTo, filepath));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Issues the Brazilian fiscal document for a sale before it is saved: skipped outside
        /// Brazil or when the document type needs none; document references are added to the
        /// details first, and a failed issue throws BRFiscalDocumentException with the result's
        /// message.
        /// </summary>
        private static void IssueBRFiscalDocument(SalesDocument salesDocument, DbUniversal dbContext)
        {
            if (!GlobalVars.GlobalIsBrazil)
                return;

            if (!RalnoRa.Business.Brazil.BRFiscalDocumentManager.ShouldIssueFiscalDocument(salesDocument.TypeEntity))
                return;

            var brDocMgmt = new RalnoRa.Business.Brazil.BRFiscalDocumentManager(dbContext);
            salesDocument.AddDocumentReferencesToDetails(GlobalVars.GlobalDictionaryDocumentReferences);

            var issueResult = brDocMgmt.IssueDocument(salesDocument);
            if (!issueResult.Success)
            {
                throw new RalnoRa.Business.Brazil.BRFiscalDocumentException(issueResult.GetErrorMessage());
            }
        }

        /// <summary>
        /// Looks up the menu price for a child order: the parent position must be in range and the
        /// parent catalogue item a MenuPos. A direct composition entry for the item wins; otherwise
        /// a "FAMI_" entry for the item's group at the same LineLevel gives RetailPrice1 when
        /// IsFamiNZeroPrice is set, or the entry price. Returns false when neither matches.
        /// </summary>
        private static bool TryGetMenuCompositionPrice(MobileAction action, MobileOrder order, out decimal price)
        {
            price = 0;
            if (order.ParentPosition < 0 || order.ParentPosition >= action.Orders.Count)
                return false;

            var parentItem = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == action.Orders[order.ParentPosition].ItemId);
            if (parentItem == null || parentItem.ItemType != (int)ItemType.MenuPos)
                return false;

            var menuComposition = GlobalVars.GlobalListMenuComposition?.Find(x => x.MenuId == parentItem.KeyId && x.ItemId == order.ItemId);
            if (menuComposition != null)
            {
                price = menuComposition.ItemPrice;
                return true;
            }

            var currentItem = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == order.ItemId);
            if (currentItem == null)
                return false;

            menuComposition = GlobalVars.GlobalListMenuComposition?.Find(x => x.MenuId == parentItem.KeyId && x.ItemId.Contains("FAMI_") && Convert.ToInt32(x.ItemId.Split('_')[1]) == currentItem.GroupId && x.LineLevel == order.LineLevel);
            if (menuComposition == null)
                return false;

            price = menuComposition.IsFamiNZeroPrice ? currentItem.RetailPrice1 : menuComposition.ItemPrice;
            return true;
        }

        /// <summary>
        /// Tells ProcessOrder whether a menu child's composition price must stand against a
        /// happy-hour price. Entries are matched in the same two steps as
        /// TryGetMenuCompositionPrice, except that the parent's type is read from the order's
        /// ItemType rather than from the item list.
        /// </summary>
        private static bool MenuForcesZeroPrice(MobileAction action, MobileOrder order)
        {
            // Only children of an order whose ItemType is MenuPos are considered; any other order
            // returns false.
            if (!(order.ParentPosition >= 0 && action.Orders[order.ParentPosition].ItemType == (int)ItemType.MenuPos))
                return false;

            var parentMenuItem = action.Orders[order.ParentPosition];
            var parentMenuItemId = parentMenuItem.ItemId;
            
            // try to fetch item price, if its the product itself (not a family)
            MenuCompositionBE menuComposition = GlobalVars.GlobalListMenuComposition?.FirstOrDefault(m => m.MenuId == parentMenuItemId && m.ItemId == order.ItemId);
            if (menuComposition == null)
            {
                // try to fetch item price, if its a family it requires a parallel select
                var currentItem = GlobalVars.GlobalListItemBE.Find(i => i.KeyId == order.ItemId);
                if (currentItem != null)
                {
                    int itemGroupId = currentItem.GroupId;
                    menuComposition = GlobalVars.GlobalListMenuComposition?.FirstOrDefault(m => 
                        m.MenuId == parentMenuItemId
                        && m.ItemId.Contains("FAMI_") && Convert.ToInt32(m.ItemId.Split('_')[1]) == itemGroupId
                        && m.LineLevel == order.LineLevel
                    );
                }
            }

            // True only when a matching composition exists and is not flagged IsFamiNZeroPrice; a
            // family entry with the flag returns false, so a happy-hour price may then replace
            // RetailPrice1.
            return menuComposition != null && !menuComposition.IsFamiNZeroPrice;
        }
    }
}
#pragma warning restore CA1416
