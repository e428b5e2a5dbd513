/*
 * Implements the sales document commands for suspending and restoring a document, submitting an
 * invoice to a public platform, loading advancement receipts and pushing the edited document into
 * a covenant agreement, plus shipment code requests and extra-field validation. Every command
 * works on _presenter.CurrentDocument and its SalesManager, so the order in which a command
 * assigns the current document, recalculates and validates decides what gets stored. Several
 * commands catch exceptions and report them through MessageDispatcher instead of passing them to
 * the caller. The validation helpers return FunctionResponse objects whose ErrorList gathers
 * messages, so SaveSuspended can merge several results and show them in one dialog.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports;
using RalnoRa.PosDevices;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The Model of the presenter/viewmodel
    /// This class is a "Document + Presenter" that is, it manages directly some Model and themself as presenter/viewmodel
    /// </summary>
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        #region Commands
        /// <summary>
        /// Opens the Cash Drawer if any is connected
        /// </summary>
        protected void OpenDrawer()
        {
            // Any exception from the drawer is turned into an error message, so a missing or
            // failing drawer does not break the command that asked for it.
            try
            {
                Drawer.Open();
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38690), string.Format("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Only a new document whose CreateDate falls on a different calendar day than today is
        /// checked. In POS mode a past date is moved to now without asking; a future date, or any
        /// mismatch outside POS mode, asks the user with No as default, and Success becomes true
        /// only on Yes. Example: POS mode with CreateDate yesterday gives CreateDate = now and
        /// Success true; CreateDate tomorrow shows the question.
        /// </summary>
        private FunctionResponse CheckCreateDate()
        {
            FunctionResponse reponse = new FunctionResponse() { Success = true };

            if (_presenter.CurrentDocument.IsNew && _presenter.CurrentDocument.CreateDate.Date != DateTime.Now.Date)
            {
                if (_POSModeActive)
                {
                    // POS Mode
                    if (DateTime.Now.Date > _presenter.CurrentDocument.CreateDate.Date)
                    {
                        // The full current DateTime is stored, so the time of day changes as well
                        // as the date.
                        _presenter.CurrentDocument.CreateDate = DateTime.Now;
                    }
                    else
                    {
                        reponse.Success = MessageDispatcher.Show(Language.Translate(37302), Language.Translate(33789), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes;
                    }
                }
                else
                {
                    reponse.Success = MessageDispatcher.Show(Language.Translate(37302), Language.Translate(33789), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes;
                }
            }

            return reponse;
        }

        /// <summary>
        /// Runs only for new shipment documents and makes three independent checks: load date in
        /// the past, unload date in the past, unload before load. Each failing check asks Yes/No
        /// with No as default; any No sets Success to false, but the remaining checks still run, so
        /// the user can see up to three prompts. Example: load date one hour ago and unload before
        /// load gives two prompts, and answering No to either fails the response.
        /// </summary>
        private FunctionResponse CheckLoadUnloadDate()
        {
            FunctionResponse response = new FunctionResponse() { Success = true };
            if (_presenter.CurrentDocument.IsNew && _presenter.CurrentDocument.TypeEntity.IsShipmentDocument())
            {
                if(_presenter.CurrentDocument.LoadPlaceDate < DateTime.Now)
                {
                    if (MessageDispatcher.Show(Language.Translate(39855) + " " + Language.Translate(39854), Language.Translate(63), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
                    {
                        response.Success = false;
                    }
                }
                if (_presenter.CurrentDocument.UnloadPlaceDate < DateTime.Now)
                {
                    if (MessageDispatcher.Show(Language.Translate(39856) + " " + Language.Translate(39854), Language.Translate(63), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
                    {
                        response.Success = false;
                    }
                }
                // This check compares the two dates with each other, so it can fire even when both
                // dates lie in the future.
                if (_presenter.CurrentDocument.UnloadPlaceDate < _presenter.CurrentDocument.LoadPlaceDate)
                {
                    if (MessageDispatcher.Show(Language.Translate(39857) + " " + Language.Translate(39854), Language.Translate(63), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
                    {
                        response.Success = false;
                    }
                }
            }
           
            return response;
        }

        /// <summary>
        /// Save a Suspendend Document
        /// </summary>
        /// <param name="param">Optional parameter</param>
        public void SaveSuspended(CommandParameter param)
        {
            try
            {
                // Only a new document can be suspended; an existing one raises
                // DocumentValidationException, which the generic handler below logs and shows.
                if (!_presenter.CurrentDocument.IsNew)
                {
                    throw new DocumentValidationException(Language.Translate(36744));
                }

                // Each extra-field validation runs only while all earlier checks succeeded, so the
                // error list holds only the errors of the first failing stage.
                FunctionResponse canSaveResponse = _presenter.CanSaveDocument();
                if (canSaveResponse.Success)
                {
                    canSaveResponse.Merge(ValidateHeaderExtraFields());
                }

                if (canSaveResponse.Success)
                {
                    canSaveResponse.Merge(ValidateDetailExtraFields());
                }

                // Totals are recalculated whatever the validation outcome, so Validate below sees
                // current values.
                _presenter.SalesManager.Calculate(); // calculate once again

                if (canSaveResponse.Success && _presenter.SalesManager.Validate(true, true, true, true, false, false, false, false, true)) // suspended transactions DO NOT validate the AccountId
                {
                    // Extra table values and the extra field reference are written onto the
                    // document before SaveSuspended, so they are part of what is stored.
                    UpdateExtraTablesValues();
                    SetDocumentExtraFieldReference();

                    // to save the suspended transaction the logic is diferent than a normal document. We will use a different method!!
                    if (_presenter.SalesManager.SaveSuspended())
                    {
                        // Temp tickets are rebuilt and detail extra fields saved only after the
                        // suspended save succeeded.
                        if (_presenter.CurrentDocument.HasTempTickets())
                            RebuildTempTickets();
                        SaveDetailExtraFields();

                        // Initializes a new document after
                        IsNew = false;
                        // The screen is reset to a fresh document after a successful suspend;
                        // IsNew is cleared just before this call.
                        InitializeNewDocument(param, true, null, false, true);
                    }
                    else
                    {
                        // On failure the translated text is joined with the last logged error,
                        // when one exists, and thrown so the generic handler logs it and shows it.
                        string eMessage = Language.Translate(30392);
                        Exception lastDocError = Log.GetLastError();
                        if (lastDocError != null)
                            eMessage += "\n" + lastDocError.Message;
                        throw new DocumentValidationException(eMessage);
                    }
                }
                else if (!canSaveResponse.Success)
                {
                    // Shows the merged error text from the presenter and extra-field validations
                    // when any of them failed.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33789),
                        Language.Translate(33790) + canSaveResponse.GetErrorMessage());
                }
            }
            catch (LicenseMismatchException)
            {
                // A license mismatch gets its own warning dialog and is not logged, unlike other
                // exceptions.
                MessageDispatcher.ShowWin8Style(Language.Translate(33791), Language.Translate(33792), MessageButton.OK, MessageImage.Warning, MessageResult.OK);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Load a Suspended Document
        /// </summary>
        /// <param name="param">Optional parameter</param>
        public void LoadSuspended(CommandParameter param)
        {
            // The user picks a suspended document through a search built from the current
            // document; a null result means nothing was chosen and the command ends.
            var preenchido = Search.FindEntity<ItemTransactionDocument>(new SuspendedDocumentPresenter(_presenter.CurrentDocument), null, false, false);

            if (preenchido != null)
            {
                SalesDocumentProvider documentProvider = new SalesDocumentProvider(_context);
                ItemTransactionDocument salesDoc = null;
                // The stored document is read as a sales or purchase document to match the
                // manager; if the manager is neither, salesDoc stays null and the method returns
                // without changing anything.
                if (_presenter.SalesManager.IsSale)
                {
                    salesDoc = documentProvider.GetSuspended<SalesDocument>(preenchido.Guid);
                }
                else if (_presenter.SalesManager.IsPurchase)
                {
                    salesDoc = documentProvider.GetSuspended<PurchaseDocument>(preenchido.Guid);
                }

                if (salesDoc == null)
                {
                    return;
                }

                // A new document is initialized first so the loaded one can take its series, type,
                // number and creation date; every other field comes from the stored suspended
                // document.
                _presenter.InitializeNew(false);
                salesDoc.Series = _presenter.CurrentDocument.Series;
                salesDoc.Type = _presenter.CurrentDocument.Type;
                salesDoc.Number = _presenter.CurrentDocument.Number;
                salesDoc.CreateDate = _presenter.CurrentDocument.CreateDate;

                // Both flags are set so the restored document counts as suspended and is saved as
                // a new document.
                salesDoc.IsSuspended = true;
                salesDoc.IsNew = true;

                // The due date is recomputed from the new CreateDate when the document has a
                // payment mode.
                if (salesDoc.PaymentMode != null)
                {
                    salesDoc.DueDate = salesDoc.PaymentMode.CalculateDueDate(salesDoc.CreateDate);
                }

                // The loaded document becomes the current one; the SalesManager calls that follow
                // run after this assignment.
                _presenter.CurrentDocument = salesDoc;

                (DateTime originalLoadPlaceDate, DateTime originalUnloadPlaceDate, DateTime originalAvailableOnDate) = SalesDocumentManager.CalculateLoadAndUnloadDates(salesDoc.CreateDate, GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes, default);
                // Load and unload dates are recomputed from the new CreateDate plus the configured
                // minutes, replacing the dates stored with the suspended document.
                _presenter.SalesManager.SetOriginalLoadPlaceDate(originalLoadPlaceDate);
                _presenter.SalesManager.SetUnloadPlaceDate(originalUnloadPlaceDate);

                _presenter.SalesManager.Calculate();

                // The tax point date is set to the moment of loading, not taken from the stored
                // document.
                TaxPointDate = DateTime.Now;


                // Runs after Calculate and before the initialized notification, so lines whose
                // discount differs from their advanced discount setting are already flagged when
                // the view reacts.
                ValidateSuspendedAdvancedDiscountSettings();
                _presenter.OnDocumentInitialized(true);
            }

        }

        /// <summary>
        /// The cast requires the current document to be a SalesDocument, and it happens before any
        /// try block.
        /// </summary>
        public void SubmitInvoice(CommandParameter param)
        {
            bool startSubmission = true;
            SalesDocument currentDoc = (SalesDocument)_presenter.CurrentDocument;
            // The broker is found by matching the entity's FEAPBroker id; when none matches an
            // error is shown and nothing is submitted.
            IFEAPBroker brokerForAccount = PublicEntitiesDocumentSubmissionManager.FEAPBrokers.FirstOrDefault(x => x.Id == currentDoc.Entity.FEAPBroker);
            if (brokerForAccount == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Submissão de documento", string.Format("Não foi possível encontra o broker com id {0}", currentDoc.Entity.FEAPBroker));
                return;
            }

            // se o parametro foi nullo é chamado por parte da macro, logo não pede confirmação ao utilizador
            if (param != null && PublicEntitiesDocumentSubmissionManager.Config.AskBeforeSubmitting)
            {
                // The confirmation defaults to Yes; answering No leaves startSubmission false and
                // skips the whole submission.
                startSubmission = MessageDispatcher.Show("Pretende submeter o documento para a plataforma " + brokerForAccount.Name + "?", "Submissão de documento", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes;
            }

            if (startSubmission)
            {
                // The waiting dialog is closed by cancelling this token, which happens both after
                // SubmitDocument returns and in the exception handler.
                var submitingCancellationToken = MessageDispatcher.ShowWaitingDialog("A submeter o documento para plataforma " + brokerForAccount.Name, true);

                string exportedFileToAttach = null;

                try
                {
                    // A PDF is exported and attached unless the configuration disables it;
                    // otherwise exportedFileToAttach stays null and is passed as null.
                    if (!PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile)
                    {
                        Layout documentReportLayout = null;

                        // The terminal print configurations for this document type pick the
                        // layout: with none the type's default layout is used, otherwise the
                        // layout of the first matching configuration.
                        List<DocPrintConfig> docPrintConfigs = IniFile.TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == currentDoc.Type);
                        if (docPrintConfigs.Count == 0)
                        {
                            documentReportLayout = _layouts.GetDefaultLayout(_presenter.CurrentDocument.TypeEntity);
                        }
                        else
                        {
                            Core.Presenter.LayoutPresenter layoutPresenter = new Core.Presenter.LayoutPresenter();
                            documentReportLayout = layoutPresenter.GetLayout(docPrintConfigs[0].LayoutId);

                            // the DocTotalPrinter only works if the print config of an A4 document has the printer configured to the generic "Windows Printing System", so we cannot merge the redirection of the printer with
                            // the code below that checks if the config of documentwas to be printed in "Windows Printing System", so we will reset the Windows Printing Systemconfig to the redirection printer
                            if (documentReportLayout != null && documentReportLayout.ContentType == LayoutProjectType.Document && docPrintConfigs[0].Printer == "0")
                            {
                                // The redirection only happens when a DokTotalPrinter number above
                                // zero is configured; the printer value becomes that number as
                                // text.
                                if (IniFile.TerminalConfiguration.TerminalMisc.DokTotalPrinter > 0)
                                {
                                    docPrintConfigs[0].Printer = IniFile.TerminalConfiguration.TerminalMisc.DokTotalPrinter.ToString();
                                }
                            }
                        }

                        if (documentReportLayout != null)
                        {
                            // A layout missing its entity type or content gets them filled here
                            // before export.
                            if (documentReportLayout.EntityType == null)
                            {
                                documentReportLayout.EntityType = ModelType;
                            }

                            if (documentReportLayout.Content == null)
                            {
                                LayoutProvider provider = new LayoutProvider();
                                provider.FillContent(ref documentReportLayout);
                            }

                            // The file name joins type key, series id and number; for example key
                            // FT, series A and number 12 give tmpInvoices\FT_A_12.pdf, a path
                            // relative to the working directory.
                            exportedFileToAttach = Path.Combine("tmpInvoices", string.Format("{0}_{1}_{2}.pdf", currentDoc.TypeEntity.KeyId, currentDoc.SeriesEntity.Id, currentDoc.Number));
                            PrintEngine.Export(currentDoc, documentReportLayout, new PrintingSetting { PrintMode = PrintingMode.Export, LayoutName = exportedFileToAttach });
                        }
                    }

                    // SubmitDocument receives the exported path, or null when no PDF was produced.
                    FunctionResponse response = new PublicEntitiesDocumentSubmissionManager().SubmitDocument((SalesDocument)_presenter.CurrentDocument, exportedFileToAttach);
                    submitingCancellationToken.Cancel();
                    if (response.Success)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Success, "Submissão de documento", "Documento integrado na plataforma " + brokerForAccount.Name + " com sucesso!");
                        // Raising both properties lets the view refresh the submit state of the
                        // button after a successful submission.
                        RaisePropertyChanged("WasSubmitInvoiceToPublicPlatform"); // "Grey" the submit Button
                        RaisePropertyChanged("MustSubmitInvoiceToPublicPlatform");
                    }
                    else
                    {
                        // A failed response shows its own error list instead of the success
                        // message.
                        response.ShowErrorMessage(true, false);
                    }

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    submitingCancellationToken.Cancel();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Submissão de documento", "Erro ao integrar com " + brokerForAccount.Name + ":\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// For each advanced discount setting that changes a line's discount percentage, the line
        /// with the matching Guid is looked up; if its total discount differs from the setting, the
        /// line is marked as set by the user. Example: setting 10 and line total 15 mark the line;
        /// equal values leave it unchanged. Settings for missing lines are ignored.
        /// </summary>
        private void ValidateSuspendedAdvancedDiscountSettings()
        {

            var Settings = _presenter.SalesManager.DetailManager.GetAdvancedDiscountDetailsSettings();
            if (Settings != null && Settings.Count > 0)
                foreach (var setting in Settings)
                    if (setting.AffectedObjectType == AdvancedDiscountSettings.AffectedType.Line &&
                        setting.Changes == AdvancedDiscountSettings.ChangeType.DiscountPercentage)
                    {
                        var det = _presenter.CurrentDocument.Details.FirstOrDefault(x => x.Guid == setting.AffectedObjectId);
                        if (det != null)
                            if (setting.DiscountPercentage != det.TotalDiscountPercent)
                                det.DiscountSetByUser = true;

                    }
        }

        /// <summary>
        /// Load Advancements Receipts of the current Entity
        /// </summary>
        /// <param name="param">parameters of the command</param>
        public void LoadAdvancements(CommandParameter param)
        {
            // The first non-discontinued item of the advance type is used for the appended lines;
            // without one an error is shown and no search opens.
            ItemBE advancementItemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.ItemType == (int)ItemType.Advance && !x.Discontinued);

            if (advancementItemBE == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(42334));
                return;
            }

            // The user picks several advancement transactions of the current entity; the untyped
            // result list is copied into a typed list for the manager.
            IList transactions = Search.FindMultiple<ItemTransactionDocument>(new SalesDocumentProvider().GetAdvancementTransactions(_presenter.CurrentDocument.EntityId), string.Empty, false, null);
            if (transactions != null && transactions.Count > 0)
            {
                List<ItemTransactionDocument> itemTransactionDocuments = new List<ItemTransactionDocument>();
                foreach (ItemTransactionDocument item in transactions)
                {
                    itemTransactionDocuments.Add(item);
                }

                // Nothing is appended when the selection is null or empty; otherwise a new detail
                // is selected after appending.
                _presenter.SalesManager.AppendAdvancements(itemTransactionDocuments, advancementItemBE);
                SelectNewDetail();
            }
        }

        /// <summary>
        /// Apply Changes to the CovenantAgreement (OrigemDocumento)
        /// </summary>
        /// <param name="param">params</param>
        public void ApplyChangesToCovenantAgreement(CommandParameter param)
        {
            // BeforeApplyToCovenant fires first, then UpdateSourceBindings pushes pending view
            // edits onto the document before anything is checked.
            try
            {
                if (BeforeApplyToCovenant != null)
                {
                    BeforeApplyToCovenant(this, EventArgs.Empty);
                }

                // We need validate if Covenant Agreement can apply changes to database.
                // Because if we change the detail lines, RaisePropertyChanged can set Guid Changes.
                Guid previousDocumentGuid = _presenter.CurrentDocument.Guid;
                if (UpdateSourceBindings != null)
                {
                    UpdateSourceBindings(this, new EventArgs());
                }

                // If pushing the bindings replaced the document, the command stops without a
                // message and nothing is applied.
                if (previousDocumentGuid != _presenter.CurrentDocument.Guid)
                {
                    return;
                }

                // Validates if the Details (Artigos) Count is Zero.
                if (_presenter.CurrentDocument.Details.Count == 0)
                {
                    // The exception is caught below and shown as an error message.
                    throw new Exception(Language.Translate(33788));
                }

                // if the doc is new, it has to have a blank line, so, it has to be removed
                if (_presenter.CurrentDocument.Details.Count > 0 && string.IsNullOrEmpty(_presenter.CurrentDocument.Details[_presenter.CurrentDocument.Details.Count - 1].ItemKeyId))
                {
                    // After removing the trailing blank line the count is checked again, so a
                    // document holding only a blank line is rejected.
                    _presenter.CurrentDocument.Details.RemoveAt(_presenter.CurrentDocument.Details.Count - 1);
                    if (_presenter.CurrentDocument.Details.Count == 0) throw new Exception(Language.Translate(33788));
                }

                // The document is recalculated before validation, and nothing is applied unless an
                // agreement is set and validation passes.
                _presenter.Calculate();
                if (_agreement != null && _presenter.SalesManager.Validate())
                {
                    // We don't want to save a blank line with a new document, or add a blank line to covenantagreement
                    int n = _presenter.CurrentDocument.Details.Count;
                    // A trailing line still in the New state is also dropped before the agreement
                    // receives the document.
                    if (n > 0 && _presenter.CurrentDocument.Details[n - 1].State == DetailStateType.New)
                        _presenter.CurrentDocument.Details.RemoveAt(n - 1);

                    // The agreement's Document is replaced by the result of Clone on the current
                    // document.
                    _agreement.Document = _presenter.CurrentDocument.Clone(true, false, true);

                    // refresh the overview page if it's initialized
                    if (MainWindowViewModel.CovenantsAgreementDebitVM != null)
                    {
                        // The covenant overview is refreshed only when its view model already
                        // exists.
                        MainWindowViewModel.CovenantsAgreementDebitVM.OnRefreshData();
                    }

                    MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(37602), Language.Translate(37603));
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33793), ex.Message);
            }
        }
        #endregion

        #region Webservices
        /// <summary>
        /// Check if Shipment Documento Need and ATCodeId and request it if needed
        /// </summary>
        /// <param name="doc"></param>
        protected void CheckShipmentWebservice(ItemTransactionDocument doc)
        {
            //only for portugal
            if (doc.IsNew || string.IsNullOrWhiteSpace(doc.ATDocCodeId))
            {
                // Entities with this VAT value or holding tax type 1 skip the request, unless the
                // document type is a global document; a document that already has ATDocCodeId and
                // is not new skips the whole check.
                if ((doc.Entity.Vat == "999999990" || doc.Entity.HoldingTaxType == 1) && !doc.TypeEntity.GlobalDocument)
                {
                    return;
                }
                else if (SolroMex.ClientCountryCode != 351)
                {
                    // The request is made only when the client country code equals 351.
                    return;
                }

                var config = GlobalVars.GlobalXConfigBE;

                // Only shipment documents are handled, and only while the transportation
                // webservice is enabled in the configuration.
                if (config.UseTransportationWS && doc.TypeEntity.IsShipmentDocument())
                {
                    // Expired protection, missing credentials and a non-PT destination each end
                    // the method with a message; an empty destination country is allowed.
                    if (SolroMex.IsActiveProtectionExpired)
                    {
                        MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38338), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        return;
                    }

                    if (string.IsNullOrEmpty(config.UsernameAT) || string.IsNullOrEmpty(config.PasswordAT))
                    {
                        MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37797), Language.Translate(38702));
                        return;
                    }

                    // because we cannod request the AT code if the destination is not Portugal
                    if (!string.IsNullOrEmpty(doc.UnloadPlace.Country) && !doc.UnloadPlace.Country.Equals("PT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(37797), Language.Translate(42335));
                        return;
                    }

                    try
                    {
                        // A true result shows the obtained ATDocCodeId; exceptions become a
                        // warning and are not rethrown, so the caller continues.
                        if (new TransportationDocumentManager().ObtainWebserviceATCodeID(doc))
                        {
                            MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Success, "", Language.Translate(33794) + doc.ATDocCodeId);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33792), ex.Message.ToString());
                    }

                }
            }
        }
        #endregion

        #region Validations
        #region Extra Fields
        /// <summary>
        /// Validate the Header Extra Fields
        /// </summary>
        /// <returns>Result of Validation</returns>
        private FunctionResponse ValidateHeaderExtraFields()
        {
            // A table applies when its AllowedValuesKeys is null or contains the document key;
            // tables without a view model are skipped. Errors of every failing table are
            // collected, not only the first.
            FunctionResponse response = new FunctionResponse() { Success = true };
            foreach (ExtraFieldsTable table in _headerExtraFields.ExtraFieldsTables)
            {
                if (table.AllowedValuesKeys == null || table.AllowedValuesKeys.Contains(CurrentDocument.DocumentKeyId))
                {
                    if (HeaderExtraFields.ExtraFieldsViewModels.ContainsKey(table.Name))
                    {
                        ExtendableExtraFieldsViewModel viewModel = (ExtendableExtraFieldsViewModel)HeaderExtraFields.ExtraFieldsViewModels[table.Name];

                        // SuppressWriteBackToObject is true only while ExtObject is assigned, and
                        // is set back to false before validation runs.
                        viewModel.SuppressWriteBackToObject = true;
                        viewModel.ExtObject = _headerExtraFields.Document;
                        viewModel.SuppressWriteBackToObject = false;
                        // Validation runs against the header extra fields document just assigned
                        // to the view model.
                        var tempResponse = viewModel.ValidateExtraFields();
                        if (!tempResponse.Success)
                        {
                            response.Success = false;
                            response.ErrorList.AddRange(tempResponse.ErrorList);
                        }
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Validate the associated extra table (Headers)
        /// </summary>
        /// <returns>Result of the validation</returns>
        private FunctionResponse ValidateHeaderExtraTableReference()
        {
            // Enforced only when there is more than one header extra table setting and the
            // document type requires an extra table. It fails when no table is selected, the
            // selected table has Guid "-1", or the registry id is 0, and then a single message is
            // added.
            FunctionResponse response = new FunctionResponse();
            string errorMessage = Language.Translate(38703);
            response.Success = true;

            if (_extraHeaderTablesSettings != null && _extraHeaderTablesSettings.Count > 1 && _presenter.CurrentDocument.TypeEntity.ExtraTableRequired)
            {
                if (_selectedHeaderRelatedExtraTable == null || _selectedHeaderRelatedExtraTable.Guid == "-1")
                {
                    response.Success = false;
                }
                else if (_selectedHeaderRegistryId == 0)
                {
                    response.Success = false;
                }
            }

            if (!response.Success)
                response.ErrorList.Add(errorMessage);

            return response;
        }
        /// <summary>
        /// Validate the Associated extra table (Headers) & Associated ExtraFieldsRegistry (Headers)
        /// </summary>
        /// <param name="canShowErrorMsg">Bool indicating whether display error message or not</param>
        /// <returns>Result of the validation</returns>
        private FunctionResponse ValidateHeaderRelatedExtraTableAndValue(bool canShowErrorMsg)
        {
            // CanShowErrorMessage starts false and takes canShowErrorMsg only in the first error
            // branch. A registry id without a table is an error; with a table and a nonzero id the
            // registry must exist.
            FunctionResponse response = new FunctionResponse() { Success = true, CanShowErrorMessage = false };

            PresenterBase entityPresenter = null;
            if (_selectedHeaderRelatedExtraTable != null)
            {
                entityPresenter = HeaderExtraFieldsRegistryPresenter;
            }

            // Check if its empty
            if (_selectedHeaderRelatedExtraTable == null && _selectedHeaderRegistryId != 0)
            {
                response.ErrorList.Add(Language.Translate(33862));
                response.Success = false;
                response.CanShowErrorMessage = canShowErrorMsg;
            }
            else if (entityPresenter != null && entityPresenter is ExtraFieldsRegistryPresenter && _selectedHeaderRegistryId != 0) // Verify if as a related registry
            {
                var presenter = (ExtraFieldsRegistryPresenter)entityPresenter;

                object selectedEntity = null;
                Type entityType = null;
                // When the presenter returns no entity, the response stays successful.
                if (presenter.GetEntity(out selectedEntity, out entityType))
                {
                    if (selectedEntity is XDfreeBE)
                    {
                        // XDfree entities are checked by looking the id up directly.
                        var xdfree = new XDfreePresenter(entityType.Name).GetXDfreeById(_selectedHeaderRegistryId);
                        if (xdfree == null)
                        {
                            response.ErrorList.Add(Language.Translate(38704) + _selectedHeaderRelatedExtraTable.Description + ".");
                            response.Success = false;
                        }
                    }
                    else
                    {
                        // Other entities are checked by reading the registry values for the
                        // selected entity's keys; keyValues stays null when no entity is selected.
                        string[] keyNames = entityType.GetKeys(true).ToArray();
                        object[] keyValues = null;
                        if (selectedEntity != null)
                        {
                            keyValues = entityType.GetKeysValues(selectedEntity, true);
                        }

                        DataTable values = presenter.GetValues(keyNames, keyValues);

                        if (values != null)
                        {
                            bool found = false;

                            foreach (DataRow row in values.Rows)
                            {
                                // A row matches when its first column, as text, equals the
                                // registry id; the parsed registry is stored in
                                // _selectedHeaderRelatedRegistry as a side effect. A null table
                                // leaves the response successful.
                                if (row[0].ToString() == _selectedHeaderRegistryId.ToString())
                                {
                                    ExtraFieldsRegistry.TryParse(row.Table.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray(), row.ItemArray, out ExtraFieldsRegistry selectedRegistry);
                                    _selectedHeaderRelatedRegistry = selectedRegistry;
                                    found = true;
                                    break;
                                }
                            }


                            if (!found)
                            {
                                response.ErrorList.Add(Language.Translate(38704) + _selectedHeaderRelatedExtraTable.Description + ".");
                                response.Success = false;
                            }
                        }
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Validate the Detail Extra Fields
        /// </summary>
        /// <returns>Result of Validation</returns>
        private FunctionResponse ValidateDetailExtraFields()
        {
            // Uses the same table filter as the header check but validates the detail view models
            // without assigning an object first.
            FunctionResponse response = new FunctionResponse() { Success = true };
            foreach (ExtraFieldsTable table in _detailExtraFields.ExtraFieldsTables)
            {
                // First check if it applies to the current document
                if (table.AllowedValuesKeys == null || table.AllowedValuesKeys.Contains(CurrentDocument.DocumentKeyId))
                {
                    if (DetailExtraFields.ExtraFieldsViewModels.ContainsKey(table.Name))
                    {
                        FunctionResponse tempResponse = DetailExtraFields.ExtraFieldsViewModels[table.Name].ValidateExtraFields();
                        if (!tempResponse.Success)
                        {
                            response.Success = false;
                            response.ErrorList.AddRange(tempResponse.ErrorList);
                        }
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Validate the Associated extra table (Details)
        /// </summary>
        /// <returns>Result of the validation</returns>
        private FunctionResponse ValidateDetailRelatedExtraTable()
        {
            // When the current detail belongs to the document and a real table is selected, the
            // table must be among the detail's related tables, and an entity-type table also needs
            // an AccountId. A real table selected for a detail not in the document is an error; no
            // table selected succeeds.
            FunctionResponse response = new FunctionResponse() { Success = true };
            if (_presenter.CurrentDocument.Details.Contains(CurrentDetail))
            {
                if (_selectedDetailRelatedExtraTable != null && _selectedDetailRelatedExtraTable.Guid != "-1")
                {
                    if (_selectedDetailRelatedExtraTables.ContainsValue(_selectedDetailRelatedExtraTable))
                    {
                        if (AccountId == null && _selectedDetailRelatedExtraTable.TypeName == typeof(Entity).Name)
                        {
                            response.Success = false;
                            response.ErrorList.Add(Language.Translate(33862));
                        }
                    }
                    else
                    {
                        response.Success = false;
                        response.ErrorList.Add(Language.Translate(38705));
                    }
                }
            }
            else if (_selectedDetailRelatedExtraTable != null && _selectedDetailRelatedExtraTable.Guid != "-1")
            {
                response.Success = false;
                response.ErrorList.Add(Language.Translate(38706));
            }
            else
                response.Success = true;

            return response;
        }
        #endregion
        #endregion
    }

}
