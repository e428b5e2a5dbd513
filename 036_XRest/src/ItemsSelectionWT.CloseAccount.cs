/*
 * Closes a table's account by turning the call's arguments into invoice properties, running the
 * invoicing engine, and then putting the board and shared state back for the next sale. FCONTA and
 * the shorter FECHA_CONTA_N overloads fill in default values and pass them down to the overload
 * that takes XRestInvoiceProperties. That overload holds a process-wide engine lock, pauses the
 * auto-send timer and the bulk update service, and raises MainWindow.FCONTA_FLAG while the engine
 * validates and runs. On failure it refunds gateway payments, rolls back item contracts, unlocks
 * the document counter and clears the GlobalVars and MainWindow statics, and it rethrows for
 * prepayment and external-function callers. The reset methods clear the board record and those
 * same statics, and SCONTA packs its optional arguments into SContaExtraParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using XRest.LR_Business.InvoiceGeneration;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.Util;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Returns to the initial item page, first destroying the famiXDG widget if one is open.
        /// </summary>
        public void VOLTAR()
        {
            if (this.famiXDG != null)
            {
                this.famiXDG.Destroy();
                // Nulling the field matters because the check above only tests for null, so a
                // destroyed widget would otherwise be destroyed again on the next call.
                this.famiXDG = null;
            }

            this.LoadPage(GlobalVars.GlobalInitialPageNumber, "");
        }

        /// <summary>
        /// Closes the account with the terminal's defaults: a payment type built from 1, payment
        /// mode 1, the terminal from the ini file, the global customer and the cashier chosen for
        /// the next invoice.
        /// </summary>
        private void FCONTA(int boardNumber, int employeeNumber)
        {
            this.FECHA_CONTA_N(boardNumber, employeeNumber,
                MainWindow.GeneratePaymentTypeBE(1), false,
                IniFile.Terminal, 1,
                GlobalVars.GlobalCustomer, GlobalVars.NextInvoiceDestinationCashier);
        }

        /// <summary>
        /// Overload with no payment detail list; it passes null for the list.
        /// </summary>
        public void FECHA_CONTA_N(int boardNumber, int employeeNumber, PaymentTypeBE paymentTypeBE,
            bool fromExternalDevice, int terminal, int paymentModeId, Entity customer, BusinessAccount cashier = null)
        {
            FECHA_CONTA_N(boardNumber, employeeNumber, paymentTypeBE, fromExternalDevice, terminal, paymentModeId, null,
                customer, cashier);
        }

        /// <summary>
        /// Overload for an ordinary sale; prepayment and prepayment consumption are both passed as
        /// false.
        /// </summary>
        public void FECHA_CONTA_N(int boardNumber, int employeeNumber, PaymentTypeBE paymentTypeBE,
            bool fromExternalDevice, int terminal, int paymentModeId, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList,
            Entity customer, BusinessAccount cashier = null)
        {
            FECHA_CONTA_N(boardNumber, employeeNumber, paymentTypeBE, fromExternalDevice, terminal, paymentModeId,
                invoicePaymentDetailsList, false, false, customer, cashier);
        }

        /// <summary>
        /// Overload that is not an external function; it also passes no context window.
        /// </summary>
        public void FECHA_CONTA_N(int boardNumber, int employeeNumber, PaymentTypeBE paymentTypeBE,
            bool fromExternalDevice, int terminal, int paymentModeId, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList,
            bool prepayment, bool prepaymentConsumption, Entity customer, BusinessAccount cashier = null)
        {
            FECHA_CONTA_N(boardNumber, employeeNumber, paymentTypeBE, fromExternalDevice, terminal, paymentModeId,
                invoicePaymentDetailsList, prepayment, prepaymentConsumption, false, customer, null, cashier);
        }

        /// <summary>
        /// Overload with no change, delivered or tip amounts; all three go down as 0.
        /// </summary>
        public void FECHA_CONTA_N(int boardNumber, int employeeNumber, PaymentTypeBE paymentTypeBE,
            bool fromExternalDevice, int terminal, int paymentModeId, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList,
            bool prepayment, bool prepaymentConsumption, bool externalFunction, Entity customer, Window contextWindow = null, BusinessAccount cashier = null)
        {
            FECHA_CONTA_N(boardNumber, employeeNumber, paymentTypeBE, fromExternalDevice, terminal, paymentModeId,
                invoicePaymentDetailsList, prepayment, prepaymentConsumption, externalFunction, 0, 0, 0, customer, cashier, null, contextWindow);
        }

        /// <summary>
        /// Builds the full property set from the arguments plus GetTotalValue(), so the current
        /// on-screen total is captured before the engine runs. Returns what the properties overload
        /// returns.
        /// </summary>
        public bool FECHA_CONTA_N(int boardNumber, int employeeNumber, PaymentTypeBE paymentTypeBE,
            bool fromExternalDevice, int terminal, int paymentModeId, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList,
            bool prepayment, bool prepaymentConsumption, bool externalFunction,
            decimal exchangeValue, decimal deliveredValue, decimal tipValue,
            Entity customer,
            BusinessAccount cashier = null, DeliveryPrintBE deliveryPrinter = null, Window contextWindow = null,
            XConfigDocumentsTypesBE documentType = null, XConfigDocumentsSeriesBE documentSerie = null, bool allowContractValidation = true,
            bool allowVatRequest = true)
        {
            var properties = InvoicingHelper.GenerateBillingProperties(boardNumber, employeeNumber, paymentTypeBE, fromExternalDevice, terminal, paymentModeId, invoicePaymentDetailsList, prepayment, prepaymentConsumption, externalFunction,
                exchangeValue, deliveredValue, tipValue, customer, GetTotalValue(), cashier, deliveryPrinter, contextWindow, documentType, documentSerie, allowContractValidation, allowVatRequest);

            return FECHA_CONTA_N(properties);
        }

        /// <summary>
        /// Runs the engine under a global lock and returns true only if validation and the run both
        /// succeed. On failure it cleans up, shows a message to local users and returns false.
        /// Prepayment and external-function callers get the exception instead.
        /// </summary>
        public bool FECHA_CONTA_N(XRestInvoiceProperties properties)
        {
            // Waits up to the configured timeout for the engine lock. False means another close is
            // still in progress.
            if (!XRestInvoicingEngine.IsRunningLockSet(properties.WaitForBillingEngineLockTimeout))
            {
                Logger.Debug("{Method}: XRestInvoicingEngine is busy.", nameof(FECHA_CONTA_N));
                // Prepayment and external-function callers are thrown an exception rather than
                // given false, so they cannot carry on as if the invoice had been issued.
                if (properties.PrePayment || properties.ExternalFunction)
                {
                    throw new Exception(Language.Translate(45753));
                }

                return false;
            }

            XRestInvoicingEngine engine = null;
            // The table id is read once here so every log line, and the contract rollback below,
            // use the same board even if the properties change while the engine runs.
            var tableID = properties.Board.Id;
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(FECHA_CONTA_N), tableID);
            // If building or setting up the engine fails, the lock is released here and the
            // exception rethrown. The finally block further down belongs to the second try and
            // would never run.
            try
            {
                MainWindow.StopAutoSendTimer();

                engine = new XRestInvoicingEngine();
                engine.Setup(properties);

                MainWindow.FCONTA_FLAG = true;
                BulkUpdateService.StopService();
            }
            catch (Exception)
            {
                XRestInvoicingEngine.IsRunningLockReset();
                throw;
            }

            try
            {
                // Run is only called when Validate returns true. A failed validation returns false
                // without the catch cleanup, but the finally block still releases the lock and
                // restarts the service.
                return engine.Validate() && engine.Run();
            }
            catch (DocumentDetailReferenceException regEx)
            {
                // Handles a document detail reference error. Compared with the general handler
                // below, it skips the item contract rollback and the clearing of document globals.
                engine.DumpEngineTrace(regEx);

                // Gateway payments already taken are refunded only when the gateway module is
                // licensed and the engine has loaded its own properties. The payment list is read
                // from the engine's copy, not from the argument.
                if (engine != null && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.GatewayTPA) && engine.ArePropertiesLoaded<XRestInvoiceProperties>()) {
                    XRestInvoiceProperties defaultProperties = engine.GetProperties<XRestInvoiceProperties>();
                    if (defaultProperties.InvoicePaymentDetailsList != null)
                        TpaMachineTransactionHelpers.Refund(defaultProperties.InvoicePaymentDetailsList, true, defaultProperties.DbContext);
                }

                // Releases the document counter and removes the payment fees added for this
                // attempt, so a retry starts without them.
                new DocumentCounterProvider(properties.DbContext).UnlockCounter();
                XDOperations.DeletePaymentFees(properties, false);

                MainWindow.FCONTA_FLAG = false;
                Log.Write(regEx);
                Logger.Error(regEx, "{Method}: tableID:{tableID}.", nameof(FECHA_CONTA_N), tableID);

                if (!properties.FromExternalDevice)
                {
                    MessageDG.ShowInfo(properties.ContextWindow ?? this.mainWindow, Constant.ApplicationName, regEx.Message);
                }

                if (properties.PrePayment || properties.ExternalFunction)
                {
                    throw;
                }

                // Reloads the table's requests for the globally selected board, not for
                // properties.Board.
                ReloadAirMenuRequest(GlobalVars.GlobalBoardNumber, properties.DbContext);
                return false;
            }
            catch (Exception ex)
            {
                engine.DumpEngineTrace(ex);

                if (engine != null && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.GatewayTPA) && engine.ArePropertiesLoaded<XRestInvoiceProperties>())
                {
                    XRestInvoiceProperties defaultProperties = engine.GetProperties<XRestInvoiceProperties>();
                    if (defaultProperties.InvoicePaymentDetailsList != null)
                        TpaMachineTransactionHelpers.Refund(defaultProperties.InvoicePaymentDetailsList, true, defaultProperties.DbContext);
                }

                // Contract rollback only happens when the engine has loaded contract properties.
                if (engine.ArePropertiesLoaded<ItemContractProperties>())
                {
                    var itemContractProperties = engine.GetProperties<ItemContractProperties>();
                    var contractManager = itemContractProperties.ContractManager;
                    var contractDocumentManager = itemContractProperties.ContractDocumentManager;
                    // The managers go through ref locals and are then written back. Because the
                    // rollback nulls them, the engine's contract properties end up null and no
                    // contract is inserted later.
                    ItemContractRollBack(tableID, ref contractManager, ref contractDocumentManager, properties.DbContext);
                    itemContractProperties.ContractManager = contractManager;
                    itemContractProperties.ContractDocumentManager = contractDocumentManager;
                }

                new DocumentCounterProvider(properties.DbContext).UnlockCounter();
                XDOperations.DeletePaymentFees(properties, false);

                // The selected series is always cleared. The selected document type is cleared
                // only outside Brazil, where it is kept for the next attempt.
                GlobalVars.GlobalSelectedSerieId = 0;
                if (!GlobalVars.GlobalIsBrazil)
                {
                    GlobalVars.GlobalSelectedDocumentTypeId = 0;
                }

                MainWindow.FCONTA_FLAG = false;
                GlobalVars.DueDateInvoice = DateTime.MinValue;
                GlobalVars.LoadPlaceDate = DateTime.MinValue;
                GlobalVars.UnloadPlaceDate = DateTime.MinValue;
                GlobalVars.LoadPlaceDescription = String.Empty;
                GlobalVars.CarrierDescription = String.Empty;
                GlobalVars.UnloadPlaceDescription = String.Empty;
                GlobalVars.GlobalListDocRelations = null;
                GlobalVars.GlobalDictionaryDocumentReferences = null;
                MainWindow.GlobalDocumentExtraInfo = null;

                if (!properties.FromExternalDevice)
                {
                    DFeIssueData.Clear();
                    GlobalVars.ForcedServiceTax = -1;
                    GlobalVars.ForcedServiceTaxValue = -1;

                    // The total shown before the attempt is restored. A numeric text is set as a
                    // decimal; any other text goes to the overload that takes the raw string with
                    // 22 and the database context.
                    if (Decimal.TryParse(properties.OriginalDisplayValue, out decimal oldDisplayValue))
                    {
                        this.SetTotalValue(oldDisplayValue);
                    }
                    else
                    {
                        this.SetTotalValue(properties.OriginalDisplayValue, 22, properties.DbContext);
                    }

                    // The exact-type comparison means only InvoicingAnomalyException itself is
                    // shown as an error. Any type derived from it falls to the info dialog.
                    if (ex.GetType() == typeof(InvoicingAnomalyException))
                    {
                        MessageDG.ShowError(properties.ContextWindow ?? this.mainWindow, Constant.ApplicationName, ex.Message);
                    }
                    else
                    {
                        MessageDG.ShowInfo(properties.ContextWindow ?? this.mainWindow, Constant.ApplicationName, ex.Message);
                    }
                }

                Log.Write(ex);
                Logger.Error(ex, "{Method}: tableID:{tableID}.", nameof(FECHA_CONTA_N), tableID);

                if (properties.PrePayment || properties.ExternalFunction)
                {
                    throw;
                }

                ReloadAirMenuRequest(GlobalVars.GlobalBoardNumber, properties.DbContext);
                return false;
            }
            finally
            {
                // Runs after success and after every failure, so the flag is cleared, the lock
                // released and the bulk update service restarted in all cases.
                MainWindow.FCONTA_FLAG = false;
                XRestInvoicingEngine.IsRunningLockReset();
                BulkUpdateService.StartService();
                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(FECHA_CONTA_N), tableID);
            }
        }

        /// <summary>
        /// Undoes the item contract changes and brings the table's temporary lines back in line
        /// with the contract document. When the module is active and contracts exist, it nulls both
        /// managers through ref. Any exception is only logged, so callers carry on with their own
        /// cleanup.
        /// </summary>
        internal void ItemContractRollBack(int boardNumber, ref ItemContractManager contractManager,
            ref SalesDocumentManager contractDocumentManager, DbUniversal dbContext = null) {
            try {
                // Without a context it works on a clone of Db.CurrentDatabase.
                if (dbContext == null) {
                    dbContext = Db.CurrentDatabase.Clone();
                }

                if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemContracts) && contractManager != null &&
                    contractManager.EntityContracts.Count > 0) {
                    var salesDocumentProvider = new SalesDocumentProvider(dbContext);
                    contractManager.UndoItemContractChanges(contractDocumentManager);
                    var bodyBO = new DocumentBodyBO(dbContext);

                    // The temporary lines are read again on each pass, so rows inserted in earlier
                    // passes are also matched by ItemKeyId.
                    foreach (var item in contractDocumentManager.CurrentDocument.Details) {
                        var allBodyList = salesDocumentProvider.GetAllTableDocuments("tmpdocumentstables", boardNumber, false);

                        if (allBodyList.Any(x => x.ItemKeyId == item.ItemKeyId)) {
                            var found = allBodyList.Find(x => x.ItemKeyId == item.ItemKeyId);

                            // When the quantities differ, the difference is added as a new line.
                            // For example, a detail of 5 against a temporary line of 3 sets the
                            // clone's quantity to 5 − 3 = 2 and adds it.
                            if (found != null && found.Quantity != item.Quantity) {
                                found.Quantity = item.Quantity - found.Quantity;
                                this.documentController.AddDocumentBody(found.Clone(), bodyBO);
                            }
                        } else {
                            var body = new DocumentBodyBE();
                            body.FillFromSalesDocumentDetail(item, contractDocumentManager.CurrentDocument);
                            body.SaleZoneAreaObjectId = GlobalVars.GlobalBoardNumber;
                            bodyBO.CalculateBody(body, true);
                            salesDocumentProvider.DocumentBodyInsert(body, "tmpdocumentstables");
                        }
                    }

                    // Reloads and recalculates after the inserts, so the table totals include the
                    // restored lines.
                    this.documentController.ReloadAndRecalculateAll(false, false, dbContext);
                    // Null the contract objects when rolling back (avoid inexistent contract insertion)
                    contractDocumentManager = null;
                    contractManager = null;
                }
            } catch (Exception ex) {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Frees a board record by setting its status and clearing totals, guests, customer, links
        /// and service tax suspension, then saves it. A null board is ignored.
        /// </summary>
        public void ResetBoardStatus(DbUniversal dbContext, SaleZoneAreaObjectBE currentSaleZoneAreaObject, SeriesDiscountBE serieDiscount) {
            if (currentSaleZoneAreaObject == null) return;
            // A serie discount flagged for prepaid cards whose type is not PrepaidCards leaves the
            // board at status 4. Every other case sets it to Free.
            if (serieDiscount != null && serieDiscount.PrepaidCards && serieDiscount.SerieType != SeriesDiscountType.PrepaidCards) {
                currentSaleZoneAreaObject.Status = 4;
            } else {
                currentSaleZoneAreaObject.Status = Convert.ToInt32(BoardStatus.Free);
            }

            currentSaleZoneAreaObject.Discount = 0;
            currentSaleZoneAreaObject.Total = 0.00M;
            currentSaleZoneAreaObject.SubTotalReference = "";
            currentSaleZoneAreaObject.InvoiceObs = "";
            currentSaleZoneAreaObject.NumberPersons = 0;
            currentSaleZoneAreaObject.FreeTable = false;
            currentSaleZoneAreaObject.LogoutDate = DateTime.Now;
            currentSaleZoneAreaObject.CustomerKeyId = "0";
            currentSaleZoneAreaObject.SaleZoneAreaObjectId1 = 0;
            currentSaleZoneAreaObject.SaleZoneAreaObjectId2 = 0;
            currentSaleZoneAreaObject.PublicRelationsId = 0;
            currentSaleZoneAreaObject.ServiceTxSuspended = false;

            // Tables named after their customer get their number back as the description.
            if (IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer)
            {
                currentSaleZoneAreaObject.Description = currentSaleZoneAreaObject.Id.ToString();
            }

            //quando saimos das mesas devemos meter a descrição no número da mesa outra vez.
            if (GlobalVars.GlobalAirMenuConfig?.ExportMode != ExportModes.None
                && GlobalVars.GlobalAirMenuConfig?.ZoneId > 0)
            {
                var currentZone = GlobalVars.GlobalListBoardZone?.Find(
                    x => x.Id == GlobalVars.GlobalAirMenuConfig.ZoneId);

                // The zone range check is inclusive. For example, with a zone of 100–199, table
                // 150 gets the description "150" and table 200 keeps its own.
                if (currentZone != null &&
                    currentSaleZoneAreaObject.Id >= currentZone.InitialValue &&
                    currentSaleZoneAreaObject.Id <= currentZone.FinalValue)
                {
                    currentSaleZoneAreaObject.Description = currentSaleZoneAreaObject.Id.ToString();
                }
            }

            DataOperationsManager.Save(new SaleZoneAreaObjectProvider(dbContext), currentSaleZoneAreaObject, false);
        }

        /// <summary>
        /// Prepares the terminal for the next operation after a close. It frees the board in the UI
        /// and in the database, recomputes the service tax flag, clears display and customer data,
        /// and for local use reloads the default board, employee and page.
        /// </summary>
        public void ResetAndPrepareForNewOperation(DbUniversal dbContext, bool fromExternalDevice, int boardNumber, SaleZoneAreaObjectBE currentSaleZoneAreaObject, XConfigBE xConfigBE, UserBE currentUser, ResetAndPrepareForNewOperationParameters extraParameters = null)
        {
            MainWindow.FCONTA_FLAG = false;

            if (extraParameters == null)
            {
                // A null parameter object is replaced with an empty one so the fields can be read
                // below without null checks.
                extraParameters = new ResetAndPrepareForNewOperationParameters();
            }

            var serieDiscount = extraParameters.SerieDiscount;
            var documentHeader = extraParameters.DocumentHeader;
            var currentDocumentCounter = extraParameters.CurrentDocumentCounter;
            var oldDisplayValue = extraParameters.OldDisplayValue;
            var exchange = extraParameters.Exchange;
            var resetAllFlags = extraParameters.ResetAllFlags;

            if (!fromExternalDevice)
            {
                this.mainWindow.UpdateBoards(boardNumber, -1, BoardStatus.Free);
            }

            // On non-exclusive boards the board record is reset only when the table's discounted
            // total is 0, that is, when nothing is left on the table. Exclusive boards are always
            // reset.
            if (!xConfigBE.ExclusiveBoards)
            {
                var totalBody = 0.0M;
                new DocumentBodyBO(dbContext).GetTableTotalWithDiscounts(boardNumber, out totalBody, false, false, false);
                if (totalBody == 0)
                {
                    this.ResetBoardStatus(dbContext, currentSaleZoneAreaObject, serieDiscount);
                }
            }
            else
            {
                this.ResetBoardStatus(dbContext, currentSaleZoneAreaObject, serieDiscount);
            }

            if (!fromExternalDevice)
            {
                this.mainWindow.SetStartRequest(false);
            }

            // Service tax is forced on when this is not a Paymany setup and VerifyServiceTax
            // reports it for the board. Otherwise it follows the configuration's UsingServiceTax.
            if (!GlobalVars.GlobalPaymany && Function.VerifyServiceTax(dbContext, boardNumber))
            {
                GlobalVars.GlobalCalculateServiceTax = true;
            }
            else
            {
                GlobalVars.GlobalCalculateServiceTax = GlobalVars.GlobalXConfigBE.UsingServiceTax;
            }

            this.totalPriceValue = 0;
            this.totalTaxesValue = 0;

            if (!fromExternalDevice)
            {
                MainWindow.SetCustomer("0", dbContext);
                MainWindow.SetCustomerLabel("");

                // With a document counter, the display shows the paid amount with the series,
                // counter and description. Without one, it goes back to the old display text.
                if (currentDocumentCounter != null && GlobalVars.GlobalIsBrazil)
                {
                    this.SetTotalValue(documentHeader.PaidAmount, currentDocumentCounter.SerieId, currentDocumentCounter.Counter, currentDocumentCounter.DocumentDescriptionHolder, currentSaleZoneAreaObject, currentUser);
                }
                else if (currentDocumentCounter != null)
                {
                    this.SetTotalValue(documentHeader.PaidAmount, currentDocumentCounter.SerieId, currentDocumentCounter.Counter, currentDocumentCounter.DocumentDescriptionHolder, currentSaleZoneAreaObject, currentUser);
                }
                else
                {
                    this.SetTotalValue(oldDisplayValue, 32, null);
                }
            }

            // Any loyalty movement still held for this sale is cancelled.
            if (GlobalVars.IsLoyaltySystemActive) {
                LoyaltyProcessor.Current.CancelHoldMovement();
            }

            GlobalVars.GlobalDocRef = String.Empty;
            GlobalVars.DueDateInvoice = DateTime.MinValue;
            GlobalVars.LoadPlaceDate = DateTime.MinValue;
            GlobalVars.UnloadPlaceDate = DateTime.MinValue;
            GlobalVars.LoadPlaceDescription = String.Empty;
            GlobalVars.CarrierDescription = String.Empty;
            GlobalVars.UnloadPlaceDescription = String.Empty;
            GlobalVars.GlobalPriceRangeFixed = false;
            GlobalVars.GlobalPriceRange = 0;

            if (!fromExternalDevice)
            {
                // A forced reset to board zero skips loading the default board's requests and is
                // passed to SetBoardNumber. The lock release before the new lock defaults to true.
                var forceResetBoard = resetAllFlags?.ResetBoardForceBoardZero ?? false;

                if (IniFile.TerminalConfiguration.DefaultObjectId != 0 && !forceResetBoard)
                {
                    this.documentController.ClearGrandValues();

                    this.GetBoardRequests(IniFile.TerminalConfiguration.DefaultObjectId, true, dbContext);
                }

                // The argument is true when no change was given, that is, when exchange is 0 or
                // less.
                this.mainWindow.itemsSelectionWT.ClearTableArrow(exchange <= 0);
                this.mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId, forceResetBoard,
                    resetAllFlags?.ReleaseBoardsLockForTerminalBeforeSettingNewLock ?? true, dbContext);

                if (!GlobalVars.GlobalFixedEmployee)
                {
                    // SingleOrDefault gives null when no employee has the default user id and
                    // throws when more than one does.
                    var employee = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
                    this.mainWindow.SetEmployee(employee, true, false, false, false, true, false, dbContext);
                }

                // Both branches load the initial page; only StartWithTables then opens the table
                // view.
                if (IniFile.TerminalConfiguration.StartWithTables)
                {
                    LoadPage(GlobalVars.GlobalInitialPageNumber, "");
                    OpenTables();
                }
                else
                {
                    LoadPage(GlobalVars.GlobalInitialPageNumber, "");
                }
            }
        }

        /// <summary>
        /// Clears the series, document type, re-edit and extra document statics so the next sale
        /// starts fresh. Forced service tax and the series display are reset only for local use.
        /// </summary>
        public void ResetGlobalVariables(DbUniversal dbContext, bool fromExternalDevice)
        {
            MainWindow.FCONTA_FLAG = false;
            GlobalVars.GlobalSelectedSerieId = 0;
            GlobalVars.GlobalSelectedDocumentTypeId = 0;
            GlobalVars.GlobalListDocRelations = null;
            GlobalVars.GlobalDictionaryDocumentReferences = null;
            MainWindow.GlobalReEditCustomerKeyId = "";
            MainWindow.GlobalReEditDocumentNumber = 0;
            MainWindow.GlobalReEditDocumentSerieId = 0;
            MainWindow.GlobalReEditDocumentTypeId = 0;
            MainWindow.GlobalReEditSaleZoneAreaObjectId = 0;
            GlobalVars.GlobalCurrentDocumentDate = DateTime.MinValue;
            MainWindow.GlobalDocumentExtraInfo = null;

            if (!fromExternalDevice)
            {
                GlobalVars.ForcedServiceTax = -1;
                GlobalVars.ForcedServiceTaxValue = -1;
            }

            GlobalVars.NextInvoiceDestinationCashier = null;
            GlobalVars.GlobalDiscountPercentage = 0;
            if (!fromExternalDevice)
            {
                this.SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, dbContext);
            }
            

            DFeIssueData.Clear();
        }

        /// <summary>
        /// Packs the optional arguments into SContaExtraParameters and passes them to the overload
        /// that takes that object.
        /// </summary>
        public (DocumentHeaderBE, List<DocumentBodyBE>) SCONTA(DbUniversal dbContext, int boardNumber, int employeeNumber,
            bool fromExternalDevice, int terminal, DeliveryPrintBE deliveryPrint = null, bool externalFunction = false,
            XConfigDocumentsSeriesBE documentSerie = null, string listTables = null, bool handleMinimumConsumptionAndEntryPrice = false)
        {
            return SCONTA(dbContext, boardNumber, employeeNumber, fromExternalDevice, terminal, new SContaExtraParameters
            {
                DeliveryPrint = deliveryPrint,
                ExternalFunction = externalFunction,
                DocumentSerie = documentSerie,
                ListTables = listTables,
                HandleMinimumConsumptionAndEntryPrice = handleMinimumConsumptionAndEntryPrice
            });
        }
    }
}
