/*
 * Builds a subtotal bill document from a table's pending lines, and clears the sale in progress.
 * SCONTA first flushes the terminal's temp lines with ENVIA and loads the table's header and
 * bodies. It then filters and discounts the lines, computes totals and rejects empty bills. Next
 * it resolves a document type and series, locks and checks a counter, and signs the header. It
 * inserts bodies and header into the Sub tables, saves the counter, prints and marks the table as
 * subtotaled. Both methods share static state in GlobalVars and MainWindow, including SCONTA_FLAG
 * and the selected serie and type ids. APAGAT resets that state and the temp tables, then
 * reinitializes the employee and board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Executes the complete document calculation workflow: header creation, body insertion, print, storage, and
        /// counter updates.
        /// </summary>
        /// <param name="dbContext">
        /// Database connection used by the operation.
        /// </param>
        /// <param name="boardNumber">Table number containing the items to invoice.</param>
        /// <param name="employeeNumber">Identifier of the employee registering the bill.</param>
        /// <param name="fromExternalDevice">
        /// When true, the request originates from an external device (e.g., mobile) and suppresses UI interactions.
        /// </param>
        /// <param name="terminal">Identifier of the terminal sending the request.</param>
        /// <param name="extraParameters">
        /// Optional additional parameters (delivery info, external call flag, serie override).
        /// </param>
        /// <returns>
        /// Document header and body items when the flow succeeds; otherwise <see langword="null"/> tuples when the
        /// operation is aborted or fails.
        /// </returns>
        public (RalnoRa.Entities.DocumentHeaderBE documentHeader, List<RalnoRa.Entities.DocumentBodyBE> documentBodies) SCONTA(
            RalnoRa.Data.DbUniversal dbContext,
            int boardNumber,
            int employeeNumber,
            bool fromExternalDevice,
            int terminal,
            SContaExtraParameters extraParameters)
        {
            // A null argument is replaced with a default instance, so every later property read on
            // extraParameters works without null checks.
            if (extraParameters == null)
            {
                extraParameters = new SContaExtraParameters();
            }
            
            // The options are copied into locals. A non-null DocumentSerie later overrides the
            // series chosen by the selector, and a non-empty ListTables stops the table record
            // from being updated.
            var deliveryPrintBE = extraParameters.DeliveryPrint;
            var externalFunction = extraParameters.ExternalFunction;
            var documentSerieSelected = extraParameters.DocumentSerie;
            var listTables = extraParameters.ListTables;
            var handleMinimumConsumptionAndEntryPrice = extraParameters.HandleMinimumConsumptionAndEntryPrice;

            // Minimum consumption and entry price handling applies only to external-device calls;
            // a local UI call forces it off whatever the caller passed.
            if (!fromExternalDevice)
            {
                handleMinimumConsumptionAndEntryPrice = false;
            }

            MainWindow.StopAutoSendTimer();
            // In consultation mode the bill is refused with an error dialog, and the null tuple is
            // returned before the flag, the counter or any table is touched.
            if (RalnoRa.Utils.GlobalVars.ConsultationMode)
            {
                MessageDG.ShowError(mainWindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.SolroMex.GetConsultationModeMessage());
                return (null, null);
            }

            // The subtotal permission is checked only for local calls with a positive employee id;
            // an id not found in the global list skips the check.
            if (!fromExternalDevice && employeeNumber > 0)
            {
                var currentUserFunctionDisableActionSUBALL = RalnoRa.Utils.GlobalVars.GlobalListEmployee.Find(o => o.Id == employeeNumber);
                if (currentUserFunctionDisableActionSUBALL != null && !currentUserFunctionDisableActionSUBALL.CheckActionPermission("xdpos_operations_subtotal"))
                {
                    MessageDG.ShowExclamation(mainWindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(57));
                    return (null, null);
                }
            }

            RalnoRa.Entities.DocumentHeaderBE headerController = null;
            // The static flag marks a subtotal in progress; the empty-bill, counter-mismatch,
            // board-kept, normal-end and exception paths below clear it again.
            MainWindow.SCONTA_FLAG = true;
            List<RalnoRa.Entities.DocumentBodyBE> documentItemsList = null;
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(SCONTA), boardNumber);
            // Created outside the try so that the catch can call UnlockCounter after any failure
            // that follows GetDocumentCounter's lock.
            var documentCounterProvider = new RalnoRa.Data.DocumentCounterProvider(dbContext);
            
            try
            {
                // Check if current table is valid and has employee assigned.
                if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
                {
                    // Everything from here to the end of this block runs only when board and
                    // employee validation passes; otherwise header and list stay null and the
                    // method returns the null tuple.
                    Logger.Debug("{Method}: tableID:{tableID}. Inside main block.", nameof(SCONTA), boardNumber);

                    var documentBodyController = new RalnoRa.Business.DocumentBodyBO(dbContext);
                    // The temp table name carries the terminal number, e.g. terminal 3 reads
                    // "TmpDocumentsBodys3"; lines still pending there are sent first so the load
                    // below includes them.
                    if (documentBodyController.CountTableDocuments("TmpDocumentsBodys" + RalnoRa.Utils.IniFile.Terminal, boardNumber) != 0)
                    {
                        //Send current board registers
                        ENVIA(dbContext, boardNumber, employeeNumber, true, fromExternalDevice, terminal, null);
                    }

                    headerController = new RalnoRa.Entities.DocumentHeaderBE();
                    
                    // The header is passed by ref and filled by the call, which also produces the
                    // body list that every later step reads and changes.
                    documentBodyController.GetHeaderAndBodysFromTable(boardNumber, 1, 1, ref headerController, out documentItemsList);

                    // Remove scan documents
                    documentItemsList.RemoveAll(body => body.ItemType == (int)RalnoRa.Utils.ItemType.Complement);

                    // Remove payment fees document lines
                    if (!string.IsNullOrEmpty(extraParameters.PaymentFeeConfig?.LocalFees?.ProductSku))
                        documentItemsList.RemoveAll(body => body.ItemKeyId == extraParameters.PaymentFeeConfig.LocalFees.ProductSku);

                    // Lines matching a configured fee SKU are dropped because fees are inserted
                    // again, and the header recalculated, when the fee config is active further
                    // down; keeping them would count the fee twice.
                    if (!string.IsNullOrEmpty(extraParameters.PaymentFeeConfig?.TorleDorFees?.ProductSku))
                        documentItemsList.RemoveAll(body => body.ItemKeyId == extraParameters.PaymentFeeConfig.TorleDorFees.ProductSku);

                    // Set default currency of document
                    headerController.CurrencyId = RalnoRa.Utils.GlobalVars.GlobalActualCurrency.Id;
                    // The currency rate later divides the total that goes into the signature hash.
                    headerController.CurrencyRate = RalnoRa.Utils.GlobalVars.GlobalActualCurrency.EuroConvertionRate;

                    //Apply advanced discounts
                    var totalValue = ApplyAdvancedDiscounts(boardNumber, headerController, documentItemsList);

                    // True when no line is a billable catalogue item: lines with the three listed
                    // keys, keys missing from GlobalDictionaryItems and both kinds of eco-tax line
                    // don't count. A table holding only an import line and an informative eco-tax
                    // line gives true. It is computed before minimum consumption lines are
                    // inserted, so those lines never make the bill non-empty.
                    var emptyBodyValidation = documentItemsList
                        .Where(x =>
                            x.ItemKeyId != "9017" && // SCAN document item
                            x.ItemKeyId != "9011" && // IMPORT document item
                            x.ItemKeyId != "9012" && // Consumption document item
                            RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) &&
                            !RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax() && // Not EcoTax
                            !RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax())
                        .ToList().Count == 0;

                    if (handleMinimumConsumptionAndEntryPrice)
                    {
                        // Attribute table number (tableid) to document header (necessary to minimum spent proccess)
                        headerController.SaleZoneAreaObjectId = boardNumber;
                        // The list is handed over before CalculateHeader runs, so whatever this
                        // call changes in it is part of the header totals.
                        LR_Business.XDOperations.InsertMinimumConsumptionAndEntryPriceForExternalDevice(dbContext, boardNumber, employeeNumber, documentItemsList);
                    }
                    
                    var documentHeaderController = new RalnoRa.Business.DocumentHeaderBO(dbContext);
                    // Fills the header totals from the bodies. A non-null result is a set of
                    // bodies whose final sale price is written back with AdjustMatchDocumentBody,
                    // but only after the header insert succeeds.
                    var adjustFinalSalePriceDocumentBodies = documentHeaderController.CalculateHeader(headerController, documentItemsList, false);

                    Logger.Debug("{Method}: tableID:{tableID}. Document header created with Guid:{DocumentGuid}, Number:{DocumentNumber}, Serie:{DocumentSerie}, DocumentTypeId:{DocumentTypeId}, Total:{Total}, PaidAmount:{PaidAmount}, ItemsCount:{ItemsCount}.",
                        nameof(SCONTA), boardNumber,
                        headerController.Guid, headerController.Number, headerController.SerieId, headerController.DocumentTypeId, headerController.Total, headerController.PaidAmount, documentItemsList.Count);
                    
                    //No empty bill validations
                    if (emptyBodyValidation)
                    {
                        // The flag is cleared here because the throws below leave the method
                        // through the catch without reaching the normal end.
                        MainWindow.SCONTA_FLAG = false;
                        // For these program editions the empty-bill message is text 2012,
                        // otherwise 11000; external callers get MobileException code 810 and local
                        // callers a plain Exception, which the catch shows as a dialog.
                        if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDMovel ||
                            RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDMovelPRO ||
                            RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XREST)
                        {
                            if (fromExternalDevice)
                            {
                                if (handleMinimumConsumptionAndEntryPrice)
                                {
                                    // The only way past an empty bill: an external call with
                                    // minimum consumption handling whose list holds an item keyed
                                    // "9002" or "9016" gets the header and bodies back unnumbered,
                                    // unsigned, unstored and unprinted.
                                    if (documentItemsList.Exists(body =>
                                            body.ItemKeyId == "9002" || 
                                            body.ItemKeyId == "9016"))
                                    {
                                        return (headerController, documentItemsList);
                                    }
                                }

                                throw new RalnoRa.Entities.MobileException(810, RalnoRa.Utils.Localization.Language.Translate(2012), null, boardNumber);
                            }

                            // The UI's chosen serie and type are cleared so the next bill starts
                            // from the defaults.
                            RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = 0;
                            RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = 0;
                            throw new Exception(RalnoRa.Utils.Localization.Language.Translate(2012));
                        }

                        if (fromExternalDevice)
                        {
                            throw new RalnoRa.Entities.MobileException(810, RalnoRa.Utils.Localization.Language.Translate(11000), null, boardNumber);
                        }

                        RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = 0;
                        RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = 0;
                        throw new Exception(RalnoRa.Utils.Localization.Language.Translate(11000));
                    }

                    //Checks if is to calculate ServiceTax
                    decimal serviceTaxValue = default;

                    // Service tax is calculated only when both globals are set; otherwise it stays
                    // zero and TotalWithoutServiceTaxHolder equals Total.
                    if (RalnoRa.Utils.GlobalVars.GlobalCalculateServiceTax && RalnoRa.Utils.GlobalVars.GlobalIsBrazil)
                    {
                        serviceTaxValue = documentBodyController.CalculateServiceTax(documentItemsList, false, true, fromExternalDevice);
                    }

                    // Account object created to ease manipulation of the document ticket lines
                    // (the bill to client doesn't matter at this point)
                    var entityAccount = new RalnoRa.Entities.Entity
                    {
                        KeyId = "0",
                        Name = "Consumidor Final",
                        Vat = "999999990"
                    };

                    //Check if Session is Auto and Close Session if neccessary
                    RalnoRa.Entities.XConfigBE xconfig = new RalnoRa.Entities.XConfigBE();
                    RalnoRa.Data.XConfigMemoryHelper xConfigMemoryHelper = new RalnoRa.Data.XConfigMemoryHelper(dbContext);
                    // The config record supplies session, shift, region, service tax percentage
                    // and LockAfterSCONTA for the header and table, and it is passed to the
                    // counter lookup.
                    xconfig = xConfigMemoryHelper.Get(RalnoRa.Utils.IniFile.ConfigID);
                    
                    // Session auto close is checked here, before the counter is read with the same
                    // config object.
                    AutoCloseSessionManager.AutoCloseSession(dbContext, xconfig, Function.DeleteKitchenMessages);

                    /* Update document counter and check if the document number is within the current session range */
                    var documentSerieId = 0;
                    var documentTypeId = 0;

                    RalnoRa.Data.SaleZoneAreaObjectProvider saleZoneAreaObjectProvider = new(dbContext);
                    // The table record supplies the default document type, NumberPersons and the
                    // series choice, and is updated with the subtotal reference at the end.
                    var currentSaleZoneAreaObject = saleZoneAreaObjectProvider.Get(boardNumber);

                    // Single throws when the employee id is not in the global list exactly once,
                    // for example id 0; the catch then reports the message.
                    var currentUser = RalnoRa.Utils.GlobalVars.GlobalListEmployee.Single(l => l.Id == employeeNumber);

                    //Get the correct DocumentsTypes info
                    RalnoRa.Entities.XConfigDocumentsTypesBE selectedDocumentType = null;

                    // Document type resolution tries, in turn, the type chosen in the UI, the
                    // table default and the user default, accepting each only if its InvoiceType
                    // upper-cases to "CM". For example, a table default whose type is "FT" is
                    // skipped and the user default is tried next.
                    if (RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId > 0)
                    {
                        selectedDocumentType = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.Id == RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId);

                        if (selectedDocumentType != null && selectedDocumentType.InvoiceType.ToUpper() == "CM")
                        {
                            documentTypeId = selectedDocumentType.Id;
                        }
                    }

                    if (currentSaleZoneAreaObject.DefaultDocumentTypeId > 0 && documentTypeId == 0)
                    {
                        selectedDocumentType = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.Id == currentSaleZoneAreaObject.DefaultDocumentTypeId);

                        if (selectedDocumentType != null && selectedDocumentType.InvoiceType.ToUpper() == "CM")
                        {
                            documentTypeId = selectedDocumentType.Id;
                        }
                    }

                    if (currentUser.DefaultDocumentTypeId > 0 && documentTypeId == 0)
                    {
                        selectedDocumentType = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.Id == currentUser.DefaultDocumentTypeId);

                        if (selectedDocumentType != null && selectedDocumentType.InvoiceType.ToUpper() == "CM")
                        {
                            documentTypeId = selectedDocumentType.Id;
                        }
                    }

                    if (documentTypeId == 0)
                    {
                        // The last fallback takes the first type in the list whose InvoiceType is
                        // exactly "CM", compared case-sensitively, unlike the ToUpper checks
                        // above.
                        selectedDocumentType = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.InvoiceType == "CM");
                        
                        if (selectedDocumentType != null)
                        {
                            documentTypeId = selectedDocumentType.Id;
                        }
                    }

                    if (documentTypeId == 0)
                    {
                        // Without any usable "CM" type, the user gets a warning and the null tuple
                        // is returned.
                        MessageDG.ShowExclamation(mainWindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(14071));
                        return (null, null);
                    }
                
                    //Test for valued setting
                    if (selectedDocumentType.IsValued)
                    {
                        // A valued type rejects a bill in which every line has zero retail price
                        // and is not a comment. Two zero-price items throw, and one item at 2.50
                        // passes. Any comment line makes TrueForAll false, so the check passes.
                        if (documentItemsList.TrueForAll(body => body.RetailPrice == 0 && body.ItemType != (int)RalnoRa.Utils.ItemType.comment))
                            throw new RalnoRa.Business.DocumentValidationException(RalnoRa.Utils.Localization.Language.Translate(34153));
                    }
                    
                    //Get and test DocumentSerie
                    documentSerieId = RalnoRa.Business.DocumentSeriesSelector.Select(documentTypeId, currentUser,
                        currentSaleZoneAreaObject);

                    // A series passed in by the caller wins over the selector's result.
                    var documentSerieObject = documentSerieSelected ?? Function.GetDocumentSeriesById(documentSerieId);
                    
                    RalnoRa.Data.DocumentSeriesProvider documentSeriesProvider = new(dbContext);
                    // Checks that the chosen series may be used with this type, user and
                    // final-consumer entity before the counter is locked.
                    documentSeriesProvider.VerifySerieUse(selectedDocumentType, documentSerieObject, currentUser,
                        entityAccount);

                    // From here on the counter is locked, so any failure must reach the catch,
                    // where UnlockCounter releases it.
                    RalnoRa.Entities.XConfigDocumentsCountersBE documentCounter =
                        documentCounterProvider.GetDocumentCounter(documentTypeId, documentSerieObject.Id,
                            xconfig); // Locks the counter

                    // When the locked, incremented counter fails verification, the bill is aborted
                    // with LicenseMismatchException text 33791.
                    if (!documentCounterProvider.VerifyLockedIncrementedCounter(documentCounter))
                    {
                        // A counter still at 1 with no DocumentSeriesId is deleted before
                        // aborting, which leaves no half-created counter behind.
                        if (documentCounter.Counter == 1 && string.IsNullOrEmpty(documentCounter.DocumentSeriesId))
                        {
                            documentCounterProvider.Delete(documentCounter);
                        }

                        MainWindow.SCONTA_FLAG = false;
                        throw new RalnoRa.Business.LicenseMismatchException(RalnoRa.Utils.Localization.Language.Translate(33791));
                    }

                    headerController.Terminal = RalnoRa.Utils.IniFile.Terminal;
                    headerController.ServiceTaxPercentageHolder = xconfig.ServiceTxtTax;
                    // Service tax is split off here; the header Total itself includes it.
                    headerController.TotalWithoutServiceTaxHolder = headerController.Total - serviceTaxValue;
                    headerController.TotalServiceTax = serviceTaxValue;
                    headerController.Session = xconfig.Session;
                    headerController.Shift = xconfig.Shift;
                    headerController.SaleZoneAreaObjectId = boardNumber;
                    headerController.IdShop = RalnoRa.Utils.IniFile.TerminalConfiguration.IdShop;
                    headerController.DocumentTypeDescriptionHolder = documentCounter.DocumentDescriptionHolder;
                    headerController.DocumentKeyId = documentCounter.DocumentShortDescriptionHolder;
                    headerController.CashierFlow= selectedDocumentType.CashierFlow;
                    headerController.CheckingAccountFlow = selectedDocumentType.CheckingAccountFlow;
                    headerController.InvoiceType = selectedDocumentType.InvoiceType;
                    headerController.NumberPersons = currentSaleZoneAreaObject.NumberPersons;
                    headerController.DocumentTypeId = documentTypeId;
                    headerController.SerieId = documentSerieObject.Id;
                    // The document number is the counter value read under the lock.
                    headerController.Number = documentCounter.Counter;
                    // Formatting as "HH:mm:ss" and parsing back keeps only the time of day, on
                    // today's date, without fractions; 14:05:09.734 becomes today at 14:05:09.
                    headerController.OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
                    // Creation and close dates come from the session date, not the machine clock.
                    headerController.CreationDate = Function.GetSessionDateTime(xconfig);
                    headerController.CreationUserId = employeeNumber;
                    headerController.CloseUserId = employeeNumber;
                    headerController.CloseDate = Function.GetSessionDateTime(xconfig);
                    headerController.EntityKeyId = entityAccount.KeyId;
                    headerController.EntityDescription = entityAccount.Name;
                    headerController.EntityAddress = entityAccount.Address;
                    headerController.EntityPostalCode = entityAccount.PostalCode;
                    headerController.EntityCity = entityAccount.City;
                    headerController.EntityState = entityAccount.State;
                    headerController.EntityVat = entityAccount.Vat;
                    headerController.EntityCountry = entityAccount.Country;
                    headerController.Discount = "0";
                    // For example, Total 100, holding taxes 0 and service tax 10 give PaidAmount
                    // 110.
                    headerController.PaidAmount = headerController.Total - headerController.TotalHoldingTaxes +
                                                  headerController.TotalServiceTax;
                    headerController.RoundValue = 0;
                    headerController.TotalCustomers = 1;
                    headerController.PaymentType = 0;
                    headerController.DocumentCopy = false;
                    headerController.Deleted = false;

                    // With active fees, the fee lines are added to the list only (insertInTable
                    // false). The header is then recalculated, and its adjustment set replaces the
                    // earlier one. PaidAmount is recomputed because Total changed.
                    if (extraParameters.PaymentFeeConfig?.IsActive() ?? false)
                    {
                        LR_Business.XDOperations.InsertPaymentFee(dbContext: dbContext, boardNumber: boardNumber, employeeNumber: employeeNumber,
                            boardContent: documentItemsList, documentHeader: headerController, paymentFeeConfiguration: extraParameters.PaymentFeeConfig, insertInTable: false);

                        //Calculate header info with added payment fees lines
                        adjustFinalSalePriceDocumentBodies = 
                            documentHeaderController.CalculateHeader(headerController, documentItemsList, true);
                        
                        //Header fields to be recalculated after adding payment fees
                        headerController.PaidAmount =
                            headerController.Total - headerController.TotalHoldingTaxes + headerController.TotalServiceTax;
                    }
                    
                    // Runs after the totals are final; the header then takes the series id held on
                    // the counter.
                    documentHeaderController.ValidateDocumentSerieId(documentCounter, headerController, selectedDocumentType, documentSerieObject);
                    headerController.DocumentSeriesId = documentCounter.DocumentSeriesId;

                    // Set the signature fields in the document and the new document counter
                    var documentTypeKeyId = headerController.DocumentKeyId;
                    var serieDocTypeKey = headerController.SerieId.ToString();
                    // For client country code 244 the signature uses the invoice type as type key
                    // and DocumentKeyId plus serie id as series key; otherwise DocumentKeyId and
                    // the serie id alone. For example, "FS" and serie 3 give "FS3" instead of "3".
                    if (RalnoRa.Utils.SolroMex.ClientCountryCode == 244)
                    {
                        documentTypeKeyId = headerController.InvoiceType;
                        serieDocTypeKey = headerController.DocumentKeyId + headerController.SerieId;
                    }

                    // The hash chains on the counter's previous SignatureHashPT and uses the total
                    // converted by the currency rate; the counter stores this new hash only after
                    // the header insert succeeds.
                    headerController.SignatureHashPT = RalnoRa.Utils.XDCrypt.GetInstance()
                        .GetSignatureHash(headerController.CreationDate, headerController.OsDate, headerController.Number,
                            headerController.Total / headerController.CurrencyRate,
                            documentCounter.SignatureHashPT,
                            documentTypeKeyId, serieDocTypeKey,
                            0.52931m);

                    headerController.SignatureVersionPT = RalnoRa.Utils.XDCrypt.GetInstance().GetKeyVersion();
                    // The stamp is derived from the hash just computed, so it must follow the hash
                    // assignment.
                    headerController.SignatureStampPT =
                        RalnoRa.Utils.XDCrypt.GetInstance().GetSignatureStamp(headerController.SignatureHashPT);

                    headerController.NumDocCX = RalnoRa.Utils.IniFile.TerminalConfiguration.NumDocCX;

                    // The entity's region wins when positive; otherwise the config region applies.
                    headerController.TaxRegionId = entityAccount.RegionId > 0 ? entityAccount.RegionId : xconfig.RegionId;

                    //Ensure that the totals are the same (rounding problems)
                    if (headerController.TotalNetAmount + headerController.TotalTaxAmount != headerController.Total)
                    {
                        // The check uses exact decimal equality: net 81.30 plus tax 18.70 must
                        // make exactly 100.00. Any cent of difference aborts before anything is
                        // inserted.
                        throw new Exception(RalnoRa.Utils.Localization.Language.Translate(14025));
                    }

                    Logger.Debug("{Method}: tableID:{tableID}. Before inserting document header created with Guid:{DocumentGuid}, Number:{DocumentNumber}, Serie:{DocumentSerie}, DocumentTypeId:{DocumentTypeId}, Total:{Total}, PaidAmount:{PaidAmount} ItemsCount:{ItemsCount}.",
                        nameof(SCONTA), boardNumber,
                        headerController.Guid, headerController.Number, headerController.SerieId, headerController.DocumentTypeId, headerController.Total, headerController.PaidAmount, documentItemsList.Count);
                    
                    //Insert Header and body into database  
                    RalnoRa.Data.Providers.DocumentBodyProvider documentBodyProvider = new(dbContext);
                    // Bodies are inserted first and the header only if they succeed. A failed
                    // header insert rolls the bodies back, and the counter is saved only when both
                    // are stored.
                    if (documentBodyProvider.DocumentBodySubInsert(headerController, documentItemsList))
                    {
                        headerController.ClientVat = RalnoRa.Utils.SolroMex.ClientVat;
                        // The checksum is SHA-256 over the type id, number, serie id and client
                        // VAT joined without separators; type 2, number 15 and serie 1 start the
                        // input with "2151".
                        headerController.CheckSum = RalnoRa.Utils.Hash.GetHash(headerController.DocumentTypeId.ToString() + headerController.Number + headerController.SerieId + RalnoRa.Utils.SolroMex.ClientVat,
                            RalnoRa.Utils.Hash.HashType.SHA256, Encoding.UTF8);
                        
                        // A result of 0 is treated as success.
                        if (documentHeaderController.DbInsert(headerController, "DocumentsHeadersSub") == 0)
                        {
                            documentCounter.SignatureHashPT = headerController.SignatureHashPT;
                            documentCounter.SignatureVersionPT = headerController.SignatureVersionPT;
                            
                            // The counter, with its new hash and version, is saved only after both
                            // inserts succeed, so the number and hash chain advance only for
                            // stored documents.
                            documentCounterProvider.Save(documentCounter, false);

                            if (adjustFinalSalePriceDocumentBodies != null)
                            {
                                // The final sale prices returned by the last CalculateHeader call
                                // are written into the stored Sub bodies.
                                documentBodyProvider.AdjustMatchDocumentBody(headerController, 
                                    adjustFinalSalePriceDocumentBodies, "DocumentsBodysSub");
                            }
                        }
                        else
                        {
                            // The bodies already inserted are removed before the failure
                            // propagates to the catch.
                            documentBodyProvider.RollBackDocumentBodies("DocumentsBodysSub", headerController);
                            throw new Exception(RalnoRa.Utils.Localization.Language.Translate(14025));
                        }
                    }
                    else
                    {
                        throw new Exception(RalnoRa.Utils.Localization.Language.Translate(14025));
                    }
                
                    // Lines keyed "9017" are collected and passed to the print as additional
                    // services.
                    var listAdditionalServices = documentItemsList.Where(o => o.ItemKeyId == "9017").ToList();
                    // For client country code 55 with no delivery data supplied, the print data is
                    // built from the global customer and the header totals.
                    if (deliveryPrintBE == null && RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                    {
                        deliveryPrintBE = new RalnoRa.Entities.DeliveryPrintBE();
                        deliveryPrintBE.CustomerName = RalnoRa.Utils.GlobalVars.GlobalCustomer.Name;
                        deliveryPrintBE.CustomerAddress = RalnoRa.Utils.GlobalVars.GlobalCustomer.Address;
                        deliveryPrintBE.CustomerAddressNumber = RalnoRa.Utils.GlobalVars.GlobalCustomer.PortNumber;
                        deliveryPrintBE.CustomerAddressNeighborhood = RalnoRa.Utils.GlobalVars.GlobalCustomer.State;
                        // Phone1 is used when set; otherwise the first mobile number.
                        deliveryPrintBE.CustomerPhone = String.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.GlobalCustomer.Phone1) ? RalnoRa.Utils.GlobalVars.GlobalCustomer.MobilePhone1 : RalnoRa.Utils.GlobalVars.GlobalCustomer.Phone1;
                        deliveryPrintBE.CustomerCity = RalnoRa.Utils.GlobalVars.GlobalCustomer.City;
                        deliveryPrintBE.Total = headerController.PaidAmount;
                        deliveryPrintBE.SubTotal = headerController.Total;
                        deliveryPrintBE.Tax = headerController.TotalServiceTax;
                        deliveryPrintBE.Discount = headerController.TotalDiscounts;
                    }

                    // When the print is skipped, the document is still stored and the table still
                    // updated.
                    if (!extraParameters.IgnorePrintRequest)
                    {
                        SCONTA_PRINT(headerController, documentItemsList, documentSerieObject, selectedDocumentType, currentSaleZoneAreaObject,
                            currentUser, deliveryPrintBE, listAdditionalServices, listTables);
                    }

                    // The shown total adds service tax back onto Total.
                    var totalDocument = headerController.Total + headerController.TotalServiceTax;

                    // The table is updated only for a single-table request. Each subtotal appends
                    // "type/serie/number;", e.g. "2/1/15;". Total is replaced only when
                    // ApplyAdvancedDiscounts returned false.
                    if (currentSaleZoneAreaObject != null && string.IsNullOrEmpty(listTables))
                    {
                        if (!totalValue)
                            currentSaleZoneAreaObject.Total = totalDocument;
                        
                        currentSaleZoneAreaObject.SubTotalReference += $"{headerController.DocumentTypeId}/{headerController.SerieId}/{headerController.Number};"; 
                        currentSaleZoneAreaObject.Status = Convert.ToInt32(RalnoRa.Utils.BoardStatus.SubTotal);

                        // With LockAfterSCONTA, tables numbered below GlobalDeliveryBoard are
                        // marked free.
                        if (xconfig.LockAfterSCONTA && boardNumber < RalnoRa.Utils.GlobalVars.GlobalDeliveryBoard)
                        {
                            currentSaleZoneAreaObject.FreeTable = true;
                        }

                        RalnoRa.Framework.DataOperationsManager.Save(saleZoneAreaObjectProvider, currentSaleZoneAreaObject);

                        if (!fromExternalDevice)
                        {
                            // Only local calls repaint the board button with the new total and
                            // subtotal status.
                            mainWindow.UpdateBoards(boardNumber, currentSaleZoneAreaObject.Total, RalnoRa.Utils.BoardStatus.SubTotal);
                        }
                    }

                    //This line is used to reset start request flag that may cause trouble
                    mainWindow.SetStartRequest(false);

                    // Local calls only: the UI leaves the subtotaled table and returns to the
                    // terminal's defaults.
                    if (!fromExternalDevice)
                    {
                        //Check if after subtotal is locked and lock if condition is true
                        if (RalnoRa.Utils.IniFile.TerminalConfiguration.SubtotalMaintainsBoard)
                        {
                            // With SubtotalMaintainsBoard the method returns here, keeping the
                            // current board; the chosen serie and type globals are not cleared on
                            // this path.
                            mainWindow.SetStartRequest(false);
                            MainWindow.SCONTA_FLAG = false;
                            return (headerController, documentItemsList);
                        }

                        // Switches to the terminal's default board before the total and the
                        // initial page are shown.
                        mainWindow.SetBoardNumber(RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultObjectId, false, true, dbContext);
                        ClearTableArrow();

                        // The total display is set only when ApplyAdvancedDiscounts returned
                        // false.
                        if (!totalValue)
                            SetTotalValue(totalDocument);

                        LoadPage(RalnoRa.Utils.GlobalVars.GlobalInitialPageNumber, "");

                        if (!RalnoRa.Utils.GlobalVars.GlobalFixedEmployee)
                        {
                            // SingleOrDefault gives null when the default user id is absent, and
                            // that null is passed on to SetEmployee.
                            RalnoRa.Entities.UserBE userSelected = RalnoRa.Utils.GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultUserId);
                            mainWindow.SetEmployee(userSelected, true, false, false, false, true, false);
                        }

                        // check if we are in fixed table mode, if so, reload the requests of the table that was left
                        if (RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultObjectId != 0)
                        {
                            // In fixed table mode the default table's requests are reloaded;
                            // otherwise the table list opens, or the customer is reset to final
                            // consumer.
                            GetBoardRequests(RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultObjectId, true, dbContext);
                        }
                        else if (RalnoRa.Utils.IniFile.TerminalConfiguration.StartWithTables)
                        {
                            OpenTables();
                        }
                        else
                        {
                            MainWindow.SetCustomer("0", dbContext);
                            MainWindow.SetCustomerLabel("");
                        }
                    }
                }

                // Also reached when board validation failed, and then it returns the null tuple.
                MainWindow.SCONTA_FLAG = false;
                if (!fromExternalDevice)
                {
                    // External calls keep the UI's chosen serie and type untouched.
                    RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = 0;
                    RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = 0;
                }
                
                return (headerController, documentItemsList);
            }
            catch (Exception ex)
            {
                // Releases any counter lock taken by GetDocumentCounter before the error is logged
                // and reported.
                documentCounterProvider.UnlockCounter();
                MainWindow.SCONTA_FLAG = false;
                
                Logger.Error(ex, "{Method}: tableID:{tableID}.", nameof(SCONTA), boardNumber);
                if (!fromExternalDevice)
                {
                    RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = 0;
                    RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = 0;
                    
                    // Local callers see the exception message and have their chosen serie and type
                    // cleared; external callers get no dialog.
                    MessageDG.ShowExclamation(mainWindow, RalnoRa.Utils.Constant.ApplicationName, ex.Message.ToString());
                }
                
                RalnoRa.Utils.Log.Write(ex);
                
                if (externalFunction)
                {
                    // When ExternalFunction is set, the exception reaches the caller; otherwise
                    // the method falls through to the null tuple.
                    throw;
                }
            }
            finally
            {
                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(SCONTA), boardNumber);
            }

            return (null, null);
        }

        /// <summary>
        /// Discards the sale in progress. With showMessage it first asks for confirmation, and only
        /// Yes clears anything. It empties the terminal's temp bodies, re-edit state, totals and
        /// discounts. It also resets the customer, serie, type and price range, then reinitializes
        /// the employee and board, optionally logging the user off.
        /// </summary>
        public void APAGAT(bool showMessage = false, bool logoffUser = false, RalnoRa.Data.DbUniversal dbContext = null)
        {
            var delete = true;
            
            // Falls back to the current database when no context is given.
            if (dbContext == null)
                dbContext = RalnoRa.Data.Db.CurrentDatabase;
            
            try
            {
                if (showMessage)
                {
                    // Any answer other than Yes leaves delete false, and nothing is cleared.
                    delete = (MessageDG.ShowQuestionYesNo(mainWindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(2086)) == MessageDG.MessageResponse.Yes);
                }

                if (delete)
                {
                    // Clear document controller
                    this.documentController.ClearListsAndVars();

                    // Set quantity
                    mainWindow.SetQuantity(1);

                    // Reset GlobalVars
                    RalnoRa.Utils.GlobalVars.SetGlobalPrice(0, false);

                    // Reset Lists
                    RalnoRa.Business.DocumentBodyBO documentBodyBO = new RalnoRa.Business.DocumentBodyBO(dbContext);
                    // Deletes every pending line in this terminal's temp body table.
                    documentBodyBO.DeleteAllDocuments("TmpDocumentsBodys" + RalnoRa.Utils.IniFile.Terminal.ToString());

                    // A re-edit in progress also has its table rows in TmpDocumentsTables removed,
                    // and every re-edit global and the document date are reset.
                    if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
                    {
                        documentBodyBO.DeleteAllTableDocuments("TmpDocumentsTables", MainWindow.GlobalReEditSaleZoneAreaObjectId);
                        MainWindow.GlobalReEditDocumentNumber = 0;
                        MainWindow.GlobalReEditSaleZoneAreaObjectId = 0;
                        MainWindow.GlobalReEditDocumentTypeId = 0;
                        MainWindow.GlobalReEditCustomerKeyId = "";
                        RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate = DateTime.MinValue;
                    }
                    
                    if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDPOS)
                    {
                        // XDPOS uses the terminal number as the table id for its temp table rows.
                        documentBodyBO.DeleteAllTableDocuments("TmpDocumentsTables", RalnoRa.Utils.IniFile.Terminal);
                    }

                    ClearTableArrow();

                    // The running totals are zeroed before SetTotalValue so that the display shows
                    // 0.00.
                    totalPriceValue = 0.00m;
                    totalTaxesValue = 0.00m;
                    RalnoRa.Utils.GlobalVars.GlobalDiscountValue = 0;
                    RalnoRa.Utils.GlobalVars.GlobalDiscountPercentage = 0;
                    RalnoRa.Utils.GlobalVars.GlobalListDocRelations = null;
                    RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences = null;

                    // Zero's subtotal, total and payment fields
                    SetTotalValue(totalPriceValue);
                    // Zeroes the subtotal and service fields through the same database context.
                    SetSubTotalAndServices(0, false, dbContext);

                    // The bill should be issued to end customers
                    MainWindow.SetCustomer("0", dbContext);
                    MainWindow.SetCustomerLabel("");

                    // Resets Start Transaction cleaning the old request numbers
                    mainWindow.SetStartRequest(false);

                    // Reset Bill type
                    RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = 0;
                    RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = 0;
                    RalnoRa.Utils.GlobalVars.GlobalPriceRangeFixed = false;
                    RalnoRa.Utils.GlobalVars.GlobalPriceRange = 0;

                    // Runs last, after customer, serie and price state are reset, so the default
                    // employee and board start from a clean sale.
                    InitializeDefaultEmployeeAndBoard(logoffUser, mainWindow, dbContext);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown as a dialog, and the remaining reset steps are
                // skipped.
                RalnoRa.Utils.Log.Write(ex);
                MessageDG.ShowExclamation(mainWindow, RalnoRa.Utils.Constant.ApplicationName, ex.Message);
            }
        }
    }
}
