/*
 * Handles the steps around finishing a sales document: credit notes for advancements and returned
 * goods, separate cashier documents for cashier items, payment amounts for cashier sales, checks
 * before saving, a switch to a replacement document type, opening the cashier session and the
 * default business account. Every method reads and changes the shared
 * `_presenter.CurrentDocument`, and the generation methods use `_context` for the documents they
 * create. The `Generation*` and `GenerateCashierDocuments` methods return a `StopSaleGeneration`
 * value: `Stop` when creating a document failed or when the current document was used up and
 * reset, `NotStop` otherwise. After removing lines, they call `_presenter.Calculate` so the totals
 * match the lines that remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Business.Document;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// For a document that is already saved and has been used as the origin of a Transfer
        /// relation, removes the payment line whose type is the configured advancement payment
        /// type. Unsaved documents are left as they are.
        /// </summary>
        private void VerifyAdvancementUsage()
        {
            if (_presenter.CurrentDocument.IsNew)
                return;

            if (_presenter.CurrentDocument.HasBeenUsedForOriginReferences(DocumentRelationType.Transfer))
            {
                // `FindIndex` returns -1 when no line matches, so nothing is removed then. Only
                // the first matching payment line is removed.
                int ind = _presenter.CurrentDocument.PaymentDetails.FindIndex(x =>
                    x.PaymentTypeId == GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancementFunctionSettings.PaymentType);

                if (ind >= 0)
                    _presenter.CurrentDocument.PaymentDetails.RemoveAt(ind);
            }
        }

        //////////////////////////////////////// BEGIN: Function ////////////////////////////////////////
        private enum StopSaleGeneration { Stop, NotStop }

        /// <summary>
        /// This function is the responsible by generation payment details
        /// called from "Advancement function", and if it success will generate a credit note.
        /// And remove the "Advancement amount" making the document set _presenter.CurrentDocument.Details
        /// with the details without the Advancement Item Detail
        /// </summary>
        /// <returns><see cref="T:RalnoRa.GC.Core.ViewModel.SalesDocumentViewModel.StopSaleGeneration"/></returns>
        private StopSaleGeneration GenerationAdvancementFunction()
        {
            // An advancement amount of zero or less means there is nothing to generate, and the
            // document is not changed.
            if (_presenter.CurrentDocument.AdvancementAmount <= 0)
            {
                return StopSaleGeneration.NotStop;
            }

            AdvancementFunction advancementFunction = new AdvancementFunction(_context, _presenter.CurrentDocument);
            // A saved document only gets payment details generated from the advancement. No credit
            // note is created, and its lines and totals stay as they are.
            if (_presenter.CurrentDocument.IsNew == false)
            {
                advancementFunction.GeneratePaymentDetails();
                return StopSaleGeneration.NotStop;
            }

            // For a new document the credit note must be created first. If that fails, the error
            // is shown and `Stop` is returned so the sale is not generated without it.
            FunctionResponse<SalesDocument> creditQuote = advancementFunction.GenerateCreditNote();
            if (!creditQuote.Success)
            {
                MessageDispatcher.Show(string.Format("Não foi possível gerar o documento:\n\n{0}\n", creditQuote.GetErrorMessage()), "Função Adiantamento", MessageButton.OK, icon: MessageImage.Information);
                return StopSaleGeneration.Stop;
            }

            PrintCreditNoteGenerated(creditQuote);
            // Once the credit note exists, the advancement amounts are set to zero and the
            // Advance-type lines are filtered out, so the sale no longer carries the advancement.
            // `Details` is replaced with a new collection instead of being changed in place.
            _presenter.CurrentDocument.AdvancementNetAmount = 0;
            _presenter.CurrentDocument.AdvancementTaxIncludedAmount = 0;

            _presenter.CurrentDocument.Details = new ObservableCollection<SalesDocumentDetail>(
                _presenter.CurrentDocument.Details.Where(x => x.Item.ItemType != (int)ItemType.Advance)
            );
            // The amount due is set back to the amount paid, and `Calculate` then recomputes the
            // totals for the lines that remain.
            _presenter.CurrentDocument.TotalDueValue = _presenter.CurrentDocument.PaymentAmount;
            _presenter.Calculate();

            return StopSaleGeneration.NotStop;
        }

        /// <summary>
        /// Works like the advancement flow, but for returned goods. If `TotalReturnedGoods` is
        /// positive, a credit note is generated and offered for printing, and the lines flagged
        /// `IsReturn` are dropped from the sale.
        /// </summary>
        private StopSaleGeneration GenerationItemReturnFunction()
        {
            if (_presenter.CurrentDocument.TotalReturnedGoods <= 0)
            {
                return StopSaleGeneration.NotStop;
            }

            var itemReturnFunction = new ItemReturnFunction(_context, _presenter.CurrentDocument);
            var response = itemReturnFunction.GenerateCreditNote();

            if (!response.Success)
            {
                // The error text from the response is placed after a translated heading, so the
                // user sees why the credit note failed. `Stop` then keeps the sale from going on.
                MessageDispatcher.Show(
                    string.Format("{0}\n\n{1}\n", Language.Translate(46216), response.GetErrorMessage()),
                    Language.Translate(46217),
                    MessageButton.OK,
                    icon: MessageImage.Information);
                return StopSaleGeneration.Stop;
            }

            PrintCreditNoteGenerated(response);

            // The returned total is set to zero at the same moment the return lines are removed,
            // so the document does not keep an amount for lines it no longer has.
            _presenter.CurrentDocument.TotalReturnedGoods = 0;
            _presenter.CurrentDocument.Details = new ObservableCollection<SalesDocumentDetail>(
                _presenter.CurrentDocument.Details.Where(x => x.IsReturn == false)
            );

            // if all details were returned abort sale
            bool emptyDetails = _presenter.CurrentDocument.Details != null && _presenter.CurrentDocument.Details.Count == 0;
            // The document is replaced with a new one holding default contacts and default
            // settings, and `Stop` keeps the empty sale from being saved. Example: with two lines
            // both flagged `IsReturn`, no lines are left after filtering, so the credit note is
            // the only document produced.
            if (emptyDetails)
            {
                InitializeNewDocument(setDefaultContacts: true);
                _presenter.SalesManager.SetDocDefaultconfig();
                return StopSaleGeneration.Stop;
            }

            // The amount due is overwritten only when a positive payment amount was entered.
            // Otherwise the existing value goes into `Calculate` unchanged.
            if (_presenter.CurrentDocument.PaymentAmount > 0)
                _presenter.CurrentDocument.TotalDueValue = _presenter.CurrentDocument.PaymentAmount;

            _presenter.Calculate();

            return StopSaleGeneration.NotStop;
        }

        /// <summary>
        /// Splits the lines into ordinary lines and cashier-item lines, turns both into document
        /// bodies and sends them to `CashierDocumentGenerator`. The request also carries a header
        /// built from the current document, the cashier account, the creation date and the
        /// salesman.
        /// </summary>
        private StopSaleGeneration GenerateCashierDocuments()
        {
            // Builds one body per detail, in the same order, each filled using the current
            // document as context.
            List<DocumentBodyBE> GetBodiesFromSalesDocumentDetails(IEnumerable<SalesDocumentDetail> salesDocumentDetails)
            {
                return salesDocumentDetails.Select(d =>
                {
                    var body = new DocumentBodyBE();
                    body.FillFromSalesDocumentDetail(d, _presenter.CurrentDocument);
                    return body;
                }).ToList();
            }

            // `All` is true for an empty line list as well, so a document with no lines, like one
            // with no cashier items, goes on untouched.
            if (_presenter.CurrentDocument.Details.All(d => d.Item.ItemType.IsCashierItem() == false))
            {
                return StopSaleGeneration.NotStop;
            }

            // The two queries use opposite conditions, so every line ends up in exactly one of the
            // two lists.
            var docLines = GetBodiesFromSalesDocumentDetails(_presenter.CurrentDocument.Details.Where(d => !d.Item.ItemType.IsCashierItem()));
            var cashierLines = GetBodiesFromSalesDocumentDetails(_presenter.CurrentDocument.Details.Where(d => d.Item.ItemType.IsCashierItem()));

            var invoiceHeader = new DocumentHeaderBE();
            invoiceHeader.FromItemTransaction(_presenter.CurrentDocument);

            var request = new CashierDocumentGenerationRequest
            {
                CashierAccount = _presenter.CurrentDocument.GetCurrentCashierInDocument(),
                InvoiceHeader = invoiceHeader,
                InvoiceDocumentBodies = docLines,
                CashierDetails = cashierLines,
                CreationDate = _presenter.CurrentDocument.CreateDate,
                SalesManId = _presenter.CurrentDocument.SalesManId
            };

            var result = new CashierDocumentGenerator(_context).GenerateDocuments(request);
            if (result.Success == false)
            {
                // Generation errors are shown to the user, and `Stop` halts the sale.
                MessageDispatcher.Show(result.GetErrorMessage(), Language.Translate(42770), MessageButton.OK, MessageImage.Information);
                return StopSaleGeneration.Stop;
            }
            // True when the sale held only cashier items. Example: three lines that are all
            // cashier items leave `docLines` empty, so the cashier documents are printed, the
            // document is cleared and reset, and `Stop` is returned because nothing is left to
            // invoice. One ordinary line plus one cashier line returns `NotStop` with `Details`
            // unchanged.
            var cashierLinesProcessed = docLines != null && docLines.Count == 0;
            if (cashierLinesProcessed)
            {
                PrintGeneratedCashierDocuments(result.ResponseData);
                _presenter.CurrentDocument.Details.Clear();
                InitializeNewDocument(setDefaultContacts: true);
                _presenter.SalesManager.SetDocDefaultconfig();
                return StopSaleGeneration.Stop;
            }
            return StopSaleGeneration.NotStop;
        }

        /// <summary>
        /// Applies only when the document's invoice type is "CAS". It sets the payment amount to
        /// `TotalToPay`. When there is exactly one payment line, that line gets the same total.
        /// With no lines, several lines or a null list, the lines are left alone.
        /// </summary>
        private void SetUpPaymentAmountsForCashierDocumentSale()
        {
            var saleIsCashier = _presenter.CurrentDocument.InvoiceType == "CAS";

            if (!saleIsCashier)
                return;

            _presenter.CurrentDocument.PaymentAmount = TotalToPay;

            if (_presenter.CurrentDocument.PaymentDetails?.Count == 1)
                _presenter.CurrentDocument.PaymentDetails.First().Total = TotalToPay;
        }

        /// <summary>
        /// True only when the payment amount is negative and the document has at least one cashier
        /// item.
        /// </summary>
        private bool IsNegativeSaleWithAnyCashierItem()
        {
            return _presenter.CurrentDocument.PaymentAmount < 0 && _presenter.CurrentDocument.HasAnyCashierItem;
        }

        /// <summary>
        /// For a negative sale with a cashier item, switches the payment type to the one whose
        /// mechanism is "NU". The first payment line then gets the document's negative payment
        /// amount and the default business account of the current user and terminal.
        /// </summary>
        private void SetNuPaymentForNegativeSaleWithCashierItem()
        {
            if (!IsNegativeSaleWithAnyCashierItem())
                return;

            var cashPayment = GlobalVars.GlobalListPaymentType.Find(pay => pay.PaymentMechanism == "NU");
            _presenter.SalesManager.SetPaymentType(cashPayment);

            var businessAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider()).GetDefaultBusinessAccount(
                new DefaultBusinessAccountConfig(GlobalVars.IsOffline) { User = SystemSettings.CurrentUser, Terminal = IniFile.TerminalConfiguration });
            // assert the document payment amount is the same as the total to pay to avoid negative payment values
            var setPayment = _presenter.CurrentDocument.PaymentAmount;
            var paymentDetail = _presenter.CurrentDocument.PaymentDetails.First();
            paymentDetail.Total = setPayment;
            // When no default account is found, the account id is set to 0.
            paymentDetail.BusinessAccountId = businessAccount?.Id ?? 0;

            // When some lines are not cashier items, the user is told the `VirtualTotalAmount`.
            // This message only informs and changes nothing on the document.
            var allDetailesAreCashierItems = _presenter.CurrentDocument.Details.All(d => d.Item.ItemType.IsCashierItem());
            if (!allDetailesAreCashierItems)
            {
                MessageDispatcher.Show(Language.Translate(44499) + ": " + VirtualTotalAmount, Language.Translate(63), MessageButton.OK, icon: MessageImage.Information);
            }
        }

        /// <summary>
        /// The user is asked about printing the credit note only when the AdvancedDocuments license
        /// module is active and the sales manager allows printing. On Yes, the generated document
        /// goes to `HandlePrintingOptions`.
        /// </summary>
        private void PrintCreditNoteGenerated(FunctionResponse<SalesDocument> creditNoteResponse)
        {
            if (SolroMex.IsModuleActive(LicenseModules.AdvancedDocuments))
            {
                if (_presenter.SalesManager.AllowPrintDocument)
                {
                    if (MessageDispatcher.Show(Language.Translate(46218), Language.Translate(46217), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                    {
                        HandlePrintingOptions(creditNoteResponse.ResponseData, false);
                    }
                }
            }
        }

        /// <summary>
        /// Asks whether to print. It then checks the ledger type's layout-design permission, loads
        /// the listing layouts for the ledger type and turns the generated documents into ledger
        /// entries. Finally it asks the main window for print options, with the e-mail, PDF and
        /// print checks hidden.
        /// </summary>
        private void PrintGeneratedCashierDocuments(List<SalesDocument> generatedCashierDocuments)
        {
            Type ledgerType = typeof(BusinessAccountLedgerBE);
            if (MessageDispatcher.Show(Language.Translate(39365), Language.Translate(39364), MessageButton.YesNo,
                        MessageImage.Question) == MessageResult.No)
            {
                return;
            }

            // The permission name is the ledger type name followed by ".layoutDesign". Without it,
            // an error is shown and nothing prints.
            if (SystemSettings.CurrentUser.CheckActionPermission(ledgerType.Name + ".layoutDesign") == false)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32878),
                        Language.Translate(32879));
                return;
            }

            try
            {
                List<Layout> layouts = new LayoutProvider().GetLayoutsForPath(ledgerType.GetListingsLayoutPath());
                List<BusinessAccountLedgerBE> ledgers = MapCashierSalesDocumentsToLedgers(generatedCashierDocuments);
                var args = new PrintLayoutOptsRequestEventArgs(new ObservableCollection<Layout>(layouts))
                {
                    PrintToPrinter = true,
                    Controls = new PrintLayoutControls
                    {
                        HideSendEmailCheck = true,
                        HidePdfCheck = true,
                        HidePrintCheck = true
                    }
                };

                // The options are requested with a null sender. The handler fills
                // `args.PrintLayoutOpts` and sets `Handled`.
                MainWindowViewModel.OnPrintLayoutOptsRequest((object)null, args);

                // If no handler marked the request as handled, nothing is printed.
                if (!args.Handled)
                    return;

                foreach (PrintLayoutOpt printOption in args.PrintLayoutOpts)
                {
                    var settings = printOption.ToSettings(pdf: false, printer: true, email: true);
                    var layout = printOption.Layout;

                    // A chosen layout may arrive without its content, and `FillContent` loads it
                    // through the ref before printing.
                    if (layout.Content == null)
                        new LayoutProvider().FillContent(ref layout);

                    if (printOption.PrintToPrinter)
                    {
                        settings.PrintMode = PrintingMode.Print;
                        // Each ledger entry is printed on its own with the same layout and
                        // settings. Example: two chosen options and three entries give six prints.
                        foreach (BusinessAccountLedgerBE ledger in ledgers)
                        {
                            PrintEngine.Print(ledger, layout, settings);
                        }
                    }
                }
            }
            catch (System.Exception err)
            {
                // Any exception thrown while printing is logged and not rethrown, so it does not
                // reach the caller.
                Log.Write(err);
            }
        }

        /// <summary>
        /// Makes one ledger entry for each line of each document. A CashIn line gives a positive
        /// amount, a credit and an Inlet. Any other item type gives the negated total, a debit and
        /// an Outlet. Example: a CashIn line of 50 gives Amount 50, credit; any other line of 20
        /// gives -20, debit.
        /// </summary>
        private List<BusinessAccountLedgerBE> MapCashierSalesDocumentsToLedgers(List<SalesDocument> salesDocuments)
        {
            // An empty input returns an empty list right away.
            if (!salesDocuments.Any())
            {
                return new List<BusinessAccountLedgerBE>();
            }

            // `SelectMany` pairs each line with its parent document, so the header fields (dates,
            // cashier, currency, number, series, type) come from the document that owns the line.
            var ledgers = salesDocuments.SelectMany(s => s.Details, (s, detail) => new { SD = s, Detail = detail })
                .Select(d => new BusinessAccountLedgerBE
                {
                    Amount = d.Detail.Item.ItemType == (int)ItemType.CashIn ? d.Detail.Total : -d.Detail.Total,
                    Comments = d.Detail.Item.Description,
                    CreationDate = d.SD.CreateDate,
                    ApplicationSessionDate = d.SD.CreateDate.Date,
                    BalanceType = d.Detail.Item.ItemType == (int)ItemType.CashIn ? BalanceTypes.credit : BalanceTypes.debit,
                    BusinessAccountId = d.SD.GetCurrentCashierInDocument()?.Id ?? 0,
                    CreationUserId = d.SD.CloseUserId,
                    DocumentGuid = d.SD.Guid,
                    AccountHeadingId = d.SD.TypeEntity.GetDefaultAccountHeading()?.Id ?? 0,
                    CurrencyId = d.SD.Currency.Id,
                    CurrencyRate = d.SD.Currency.EuroConvertionRate,
                    DocumentNumber = d.SD.Number,
                    DocumentSerieId = d.SD.Series,
                    DocumentTypeId = d.SD.TypeEntity.Id,
                    MovementType = d.Detail.Item.ItemType == (int)ItemType.CashIn ? CashierMovementType.Inlet : CashierMovementType.Outlet,
                }).ToList();
            return ledgers;
        }

        /// <summary>
        /// Runs the save checks in order, starting with the presenter's own check. Each later check
        /// runs only if `Success` is still true after merging the earlier ones, so later checks are
        /// skipped once one fails.
        /// </summary>
        private FunctionResponse CanSaveDocument(CommandParameter param)
        {
            FunctionResponse response = _presenter.CanSaveDocument();
            if (response.Success)
                response.Merge(ValidateDetailsDiscounts());

            if (response.Success)
                response.Merge(RalnoRa.Utils.Utils.ValidateSerieATCUD(CurrentDocument));

            if (response.Success)
                response.Merge(ValidateHeaderExtraFields());

            if (response.Success)
                response.Merge(ValidateDetailExtraFields());

            if (response.Success)
                response.Merge(ValidateHeaderExtraTableReference());

            if (response.Success)
                response.Merge(ValidateHeaderRelatedExtraTableAndValue(false));

            if (response.Success)
                response.Merge(ValidateDetailsRelatedExtraTableAndValue());
            if (response.Success)
                response.Merge(CheckCreateDate());
            if (response.Success)
                response.Merge(CheckLoadUnloadDate());

            if (response.Success)
                response.Merge(_presenter.SalesManager.ValidateDuplicateItems());

            // The tax-free check runs only when tax-free is active. It is skipped when the
            // parameter's action category is "taxfreeset". A null parameter still runs it.
            if (response.Success && _presenter.SalesManager.IsTaxFreeActive())
                if (param == null || param.ActionCategory != "taxfreeset")
                    response.Merge(_presenter.SalesManager.ValidateTaxFree());

            return response;
        }

        /// <summary>
        /// For sales only, checks each discounted line against the maximum discount of the operator
        /// found by the line's `UserId`. It stops at the first line that breaks the rule, so at
        /// most one error is added.
        /// </summary>
        private FunctionResponse ValidateDetailsDiscounts()
        {
            FunctionResponse response = new FunctionResponse(true);
            if (_presenter.SalesManager.IsSale)
            {
                foreach (SalesDocumentDetail detail in _presenter.CurrentDocument.Details)
                {
                    if (detail.DiscountPercent.TotalPercentage == 0)
                        continue;

                    // When no employee matches the line's user id, that line is not checked.
                    UserBE behalfOfOperator = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == detail.UserId);

                    if (behalfOfOperator != null)
                    {
                        // Only discounts set by the user are limited. Example: with a maximum of
                        // 10, a 15% discount set by the user fails; the same 15% not set by the
                        // user passes.
                        if (detail.DiscountPercent.TotalPercentage > behalfOfOperator.MaxDiscount && detail.DiscountSetByUser == true)
                        {
                            response.AppendError(Language.Translate(46413));
                            break;
                        }
                    }
                }
            }
            return response;
        }

        private void UploadDocumentToBunker()
        {
            // The current document is uploaded only when the FTP repository configuration is
            // active, using a `BunkerDocumentPrinter` to produce the uploaded form.
            if (GlobalVars.GlobalFTPRepositoryConfig.Active)
            {
                var repository = new FTPDocumentManager();
                repository.UploadDocument(_presenter.CurrentDocument, new BunkerDocumentPrinter());
            }
        }

        private bool HaveTPAConfiguration
        {
            get
            {
                // Checks each level for null before reading the next one. The result is true only
                // when the whole chain exists and `UseTPAConfiguration` is set.
                return IniFile.TerminalConfiguration != null
                       && IniFile.TerminalConfiguration.TerminalMisc != null
                       && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig != null
                       && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration;
            }
        }

        /// <summary>
        /// For a sale of type "FS" that has a replacement type, offers to switch when the net total
        /// reaches the type's limit. The limit is converted from the base currency and rounded to 2
        /// decimals. Example: a converted limit of 1000.00 and a net total of 1200 brings up the
        /// question. It returns true only when the document was moved to a new view.
        /// </summary>
        private bool ReplacementDocumentType()
        {
            if (_presenter.SalesManager.IsSale &&
                Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_presenter.SalesManager.CurrentDocument.TypeEntity.LimitValue), 2) <= _presenter.SalesManager.CurrentDocument.TotalNetAmount &&
                _presenter.SalesManager.CurrentDocument.TypeEntity.InvoiceType == "FS" &&
                _presenter.SalesManager.CurrentDocument.TypeEntity.ReplacementDocumentTypeId > 0)
            {
                if (MessageDispatcher.Show(Language.Translate(34162) + "\n\n" + Language.Translate(42331), Language.Translate(42330), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                {
                    // When documents are shown by nature outside POS mode, a clone is retyped in a
                    // separate manager and opened in its own view. Otherwise the type is changed
                    // on the current document.
                    if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature && !POSModeActive)
                    {
                        // The new manager works on a clone of the current database object.
                        SalesDocumentManager newSalesDocumentManager = new SalesDocumentManager(Db.CurrentDatabase.Clone());
                        //ignore required settings validation
                        newSalesDocumentManager.CurrentDocument = _presenter.SalesManager.CurrentDocument.Clone();
                        newSalesDocumentManager.SetType(_presenter.SalesManager.CurrentDocument.TypeEntity.ReplacementDocumentTypeId);
                        newSalesDocumentManager.SetDocDefaultToChangeAuto();
                        // The current manager is reinitialised only after its document has been
                        // cloned and retyped in the new manager.
                        _presenter.SalesManager.Init();

                        SalesDocumentViewModel salesDocumentViewModel = new SalesDocumentViewModel();
                        LinkTo(salesDocumentViewModel, "Model", "Model");

                        salesDocumentViewModel.CurrentDocument = newSalesDocumentManager.CurrentDocument;

                        ViewFactory viewFactory = ViewFactoryService.GetService(typeof(SalesDocumentViewModel));

                        // If a view with this view id already exists, it is shown again instead of
                        // a new one being created.
                        if (viewFactory.ViewManager.ViewExists(salesDocumentViewModel.ViewId))
                        {
                            viewFactory.ViewManager.ShowView(salesDocumentViewModel.ViewId, null);
                        }
                        else
                        {
                            viewFactory.CreateOrAppendView(salesDocumentViewModel).Show();
                        }

                        return true;
                    }
                    else
                    {
                        // The in-place switch retypes the current document and raises property
                        // changes so the bound type, payment type and observations refresh. The
                        // method then still returns false.
                        _presenter.SalesManager.SetType(_presenter.SalesManager.CurrentDocument.TypeEntity.ReplacementDocumentTypeId);
                        _presenter.SalesManager.SetDocDefaultToChangeAuto();
                        RaisePropertyChanged("Type");
                        RaisePropertyChanged("PaymentTypeId");
                        RaisePropertyChanged("Observations");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the error from the document's cashier-session authorization and returns false when
        /// it fails. It returns true when it succeeds.
        /// </summary>
        private bool AuthorizeAndInitiateCashierSession()
        {
            FunctionResponse response = _presenter.CurrentDocument.AuthorizeAndInitiateCashierSession();
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), response.GetErrorMessage());
                return false;
            }

            return true;
        }

        private void SetDefaultAccountWhenPaymentDetailViewWasNotShown()
        {
            // if there is no payment operation to register or the payment mechanism is check or transfer bank account is required
            // those payment operations will be handled on the payment detail view
            bool noPayment = _presenter.CurrentDocument.PaymentType.Id == 0 || _presenter.CurrentDocument.PaymentType.RequiresExchange;
            string settlementMechanism = _presenter.CurrentDocument.PaymentType.PaymentMechanism;
            bool definedBankAccount = settlementMechanism == "CH" || settlementMechanism == "TB";
            if (noPayment || definedBankAccount)
                return;

            // Sets the default business account of the current user and terminal on the first
            // payment line. The id is 0 when no account is found, and nothing is set when there
            // are no payment lines.
            DefaultBusinessAccountGetter defaultBusinessAccountGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_context));
            BusinessAccount businessAccount = defaultBusinessAccountGetter.GetDefaultBusinessAccount(
                new DefaultBusinessAccountConfig(GlobalVars.IsOffline) { User = SystemSettings.CurrentUser, Terminal = IniFile.TerminalConfiguration });
            if (_presenter.CurrentDocument.PaymentDetails.Count > 0)
                _presenter.CurrentDocument.PaymentDetails[0].BusinessAccountId = businessAccount?.Id ?? 0;
        }

        /// <summary>
        /// In purchase documents, if option is enabled, shows all items cost changes (in
        /// SalesDocumentViewModel.CostChanges.cs).
        /// </summary>
        partial void ShowItemCostChanges();

        //////////////////////////////////////// END: Function ////////////////////////////////////////
    }
}
