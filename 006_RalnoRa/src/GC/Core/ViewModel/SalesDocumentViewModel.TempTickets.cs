/*
 * Keeps the sales document screen's state in step with its presenter and sales manager: rounding
 * bounds, payment details, per-field validation, header paid amount, lock and unlock, document
 * nature and type, restoring from the view cache, and change notifications from other modules. The
 * largest part manages temporary tickets. SaveTempTicket parks the current document as a
 * TempTicket in the shared _tempTickets list, writes the whole list to a JSON file and starts a
 * new document. LoadTempTickets reads that file back. GetTempTicket and RestoreTempTicket copy a
 * parked ticket's lines into the current document and add document references back to the ticket.
 * GetAvailableTempTickets, SaveTempTicket and RebuildTempTickets use those references to tell
 * which tickets the current document has already taken in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
  
        /// <summary>
        /// Lower bound for rounding adjustments. On Sales documents it is -1.50 when
        /// ClientCountryCode is 351 or 34, and -15 for any other code; every other document type
        /// gets -999999. For example, a Sales document with code 34 gives -1.50, and a Purchase
        /// document gives -999999.
        /// </summary>
        public decimal MinimumRoundValue
        {
            get
            {
                return _presenter.DocumentType == EDocumentType.Sales ? SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 34 ? -1.50m : -15m : -999999m;
            }
        }

        /// <summary>
        /// Upper bound that mirrors MinimumRoundValue with the signs flipped. For example, a Sales
        /// document with code 351 gives 1.50, a Sales document with another code gives 15, and any
        /// non-Sales type gives 999999.
        /// </summary>
        public decimal MaximumRoundValue
        {
            get
            {
                return _presenter.DocumentType == EDocumentType.Sales ? SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 34 ? 1.50m : 15m : 999999m;
            }
        }

        #region Extra Fields Header
        /// <summary>
        /// Reacts only to HasDetailExtraTables and ignores every other property change. The null
        /// check means nothing is raised when no listener is attached.
        /// </summary>
        void _detailExtraFields_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasDetailExtraTables"))
            {
                if (RefreshExtraTablesPanelVisibility != null)
                    RefreshExtraTablesPanelVisibility(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Header counterpart of the detail handler. Both raise the same
        /// RefreshExtraTablesPanelVisibility event, so one listener handles header and detail
        /// changes alike.
        /// </summary>
        void _headerExtraFields_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasHeaderExtraTables"))
            {
                if (RefreshExtraTablesPanelVisibility != null)
                    RefreshExtraTablesPanelVisibility(this, EventArgs.Empty);

            }

        }
        #endregion Extra Fields Header

        #region Invoice Payment fields
        /// <summary>
        /// Returns the document's own list when it has one. Otherwise it returns a fresh empty list
        /// that is not stored on the document, so items added to that list never reach the
        /// document.
        /// </summary>
        public List<InvoicePaymentDetailsBE> PaymentDetails
        {
            get
            {
                if (_presenter.CurrentDocument.PaymentDetails != null)
                    return _presenter.CurrentDocument.PaymentDetails ?? new List<InvoicePaymentDetailsBE>();
                else
                    return new List<InvoicePaymentDetailsBE>();
            }
        }


        /// <summary>
        /// The getter returns the document's first payment detail when there is at least one, and
        /// otherwise the _paymenDetail backing field. The setter only writes the backing field, so
        /// while the document has payment details, a set value is not what the getter returns.
        /// </summary>
        public InvoicePaymentDetailsBE PaymentDetail
        {
            get
            {
                if (_presenter.CurrentDocument.PaymentDetails != null && PaymentDetails.Count > 0)
                    return PaymentDetails[0];
                else
                    return _paymenDetail;
            }
            set
            {
                SetProperty(ref _paymenDetail, value, "PaymentDetail");
            }
        }

        /// <summary>
        /// Shown only for documents that are already saved (not IsNew) and whose sales manager is
        /// not in stock mode (IsStock false).
        /// </summary>
        public Boolean IsPaymentDetailVisible
        {
            get
            {
                return _presenter.CurrentDocument.IsNew ? false : _presenter.SalesManager.IsStock ? false : true;
            }
        }


        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Always null, so the view reports no object-level error and relies only on the per-column
        /// indexer below.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Per-property validation for data binding, where null means valid. Only three bound
        /// property names are checked, and each one only when the matching _headerPresenter or
        /// _detailPresenter flag is set. Any other column name returns null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "SelectedHeaderRegistryId":
                        if (_headerPresenter)
                            result = ValidateHeaderRelatedExtraTableAndValue(true).ShowErrorMessage(false, false);
                        break;

                    case "SelectedDetailRelatedExtraTable":
                        if (_detailPresenter)
                        {
                            // With no current detail line there is nothing to validate against, so
                            // a fixed translated message is returned instead of a validation
                            // result.
                            if (CurrentDetail != null)
                                result = ValidateDetailRelatedExtraTable().ShowErrorMessage(false, false);
                            else
                                result = Language.Translate(38733);
                        }
                        break;

                    case "SelectedDetailRegistryId":
                        if (_detailPresenter)
                        {
                            if (CurrentDetail != null)
                                result = ValidateDetailRelatedExtraTableValue().ShowErrorMessage(false, false);
                            else
                                result = Language.Translate(38733);
                        }
                        break;
                }

                return result;
            }
        }
        #endregion

        #region Header Amounts
        public decimal HeaderPaidAmount
        {
            get { return _presenter.CurrentDocument.PaidAmount; }
            // Acts only when the value really changes, so a binding that writes back the same
            // amount does not call SetHeaderPaidAmount again. After the manager applies the
            // amount, Model and the header discount properties are raised so the bindings re-read
            // values the manager may have recalculated.
            set
            {
                if (_presenter.CurrentDocument.PaidAmount != value)
                {
                    _presenter.SalesManager.SetHeaderPaidAmount(value);

                    RaisePropertyChanged("Model");

                    RaisePropertyChanged("HeaderPaidAmount");
                    RaisePropertyChanged("HeaderDiscountAmount");
                    RaisePropertyChanged("HeaderDiscountPercentage1");
                    RaisePropertyChanged("HeaderDiscountPercentage2");
                    RaisePropertyChanged("HeaderDiscountPercentage3");
                }
            }
        }
        /// <summary>
        /// Lets callers that changed header discounts some other way refresh the same set of
        /// bindings, plus VirtualTotalAmount.
        /// </summary>
        public void RaisePropertiesDiscount()
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged("HeaderDiscountPercentage1");
            RaisePropertyChanged("HeaderDiscountPercentage2");
            RaisePropertyChanged("HeaderDiscountPercentage3");
            RaisePropertyChanged("HeaderDiscountAmount");
            RaisePropertyChanged("VirtualTotalAmount");
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command property returns its backing field, so the view gets the same command
        /// instance on every read.
        /// </summary>
        public DelegateCommand<CommandParameter> RefDocCommand
        {
            get { return _refDocCommand; }
        }

        public DelegateCommand<CommandParameter> LoadSuspendedCommand
        {
            get { return _loadSuspended; }
        }

        public DelegateCommand<CommandParameter> SubmitInvoiceCommand
        {
            get { return _submitInvoice; }
        }
        #endregion


        #region

        public DelegateCommand<CommandParameter> LoadAdvancementsCommand { get { return _loadAdvancement; } }

        #endregion LoadAdvances


        /// <summary>
        /// Always true, so the reference-document command is never disabled.
        /// </summary>
        private bool CanRefDoc(CommandParameter arg)
        {
            return true;
        }

        /// <summary>
        /// Sends an "origin" parameter to DefineOrigins, which does the work of choosing origin
        /// documents.
        /// </summary>
        private void RefDocOption(CommandParameter obj)
        {
            DefineOrigins(new CommandParameter("origin", "origin"));
        }
        /// <summary>Opens a receipt for the document's customer (in SalesDocumentViewModel.Receipts.cs).</summary>
        partial void IssueReceiptPOS(CommandParameter obj);

        #region Document Locks

        /// <summary>
        /// Clears the closed flag through the sales manager and then syncs the presenter's
        /// in-memory copy, in that order. The lock and unlock buttons and the warning bindings are
        /// raised only on success. On failure the error is logged and shown, and nothing is raised.
        /// </summary>
        private void UnlockTransaction(CommandParameter obj)
        {
            try
            {
                _presenter.SalesManager.SetDocumentClosedFlag(false);
                _presenter.UpdateFlagInMemory();
                RaisePropertyChanged("ShowLockButton");
                RaisePropertyChanged("ShowUnlockButton");
                RaisePropertyChanged("WarningText");
                RaisePropertyChanged("ShowWarningText");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38734), Language.Translate(38735) + ex.Message);
            }
        }

        /// <summary>
        /// Mirror of UnlockTransaction: it sets the closed flag instead of clearing it, and uses
        /// its own error texts.
        /// </summary>
        private void LockTransaction(CommandParameter obj)
        {
            try
            {
                _presenter.SalesManager.SetDocumentClosedFlag(true);
                _presenter.UpdateFlagInMemory();
                RaisePropertyChanged("ShowLockButton");
                RaisePropertyChanged("ShowUnlockButton");
                RaisePropertyChanged("WarningText");
                RaisePropertyChanged("ShowWarningText");
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                    Language.Translate(38736),
                    Language.Translate(38737) + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Asks the view whether a named element is visible, by raising IsUIElementVisibleRequest
        /// with an args object that the handler fills in. Returns false when no handler is
        /// attached. With several handlers, the value set by the last one to run wins.
        /// </summary>
        private bool IsUIElemtVisible(string elementName)
        {
            bool yes = false;
            if (IsUIElementVisibleRequest != null)
            {
                UIElementVisibleRequestEventArgs e = new UIElementVisibleRequestEventArgs();
                e.ElementName = elementName;
                IsUIElementVisibleRequest(this, e);
                yes = e.IsElementVisible;
            }
            return yes;
        }

        #region Temporary Tickets
        /// <summary>
        /// A ticket counts as available when no reference in the current document has it as its
        /// origin, which means it has not been restored into this document yet. Order is kept. For
        /// example, with three tickets of which one is already restored, the other two are
        /// returned.
        /// </summary>
        protected List<TempTicket> GetAvailableTempTickets()
        {
            List<TempTicket> availableTickets = new List<TempTicket>();
            for (int i = 0; i < _tempTickets.Count; i++)
            {
                if (!_presenter.CurrentDocument.DocumentReferences.Exists(x => x.OriginDocumentGuid == _tempTickets[i].TicketGuid))
                {
                    availableTickets.Add(_tempTickets[i]);
                }
            }

            return availableTickets;
        }

        /// <summary>
        /// Refuses when editing is disabled, and shows an error when no ticket is available. With
        /// exactly one available ticket, that ticket is restored at once without asking the user.
        /// </summary>
        protected void GetTempTicket(CommandParameter obj)
        {
            if (!DocumentEditionEnabled)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(38690),
                    Language.Translate(38738));

                return;
            }

            var availableTickets = GetAvailableTempTickets();
            if (availableTickets.Count == 0)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(38690),
                    Language.Translate(38739));

                return;
            }
            else if (availableTickets.Count == 1)
            {
                RestoreTempTicket(availableTickets[0]);
                return;
            }

            // With several tickets and a real customer on the document (not empty and not "0"), a
            // ticket is picked automatically only when exactly one of them belongs to that
            // customer. Otherwise the picker is shown with every available ticket, not just that
            // customer's. If the user cancels the picker (null), nothing is restored.
            TempTicket selectedTicket = null;
            if (!string.IsNullOrWhiteSpace(CurrentDocument.EntityId) && CurrentDocument.EntityId != "0")
            {
                List<TempTicket> filteredByCustomer = availableTickets.FindAll(x => x.CustomerKeyId.Equals(CurrentDocument.EntityId, StringComparison.InvariantCultureIgnoreCase));
                if (filteredByCustomer.Count == 1)
                    selectedTicket = filteredByCustomer[0];
            }
            if (selectedTicket == null)
            {
                selectedTicket = Utils.Search.FindEntity<TempTicket>(availableTickets, null, null, false, null);
            }
            if (selectedTicket != null)
            {
                RestoreTempTicket(selectedTicket);
            }
        }

        /// <summary>
        /// Sets the ticket's salesman first. If the document has no customer yet (empty or "0"), it
        /// takes the ticket's customer. If both have customers and they differ, the user picks an
        /// option: index 0 or closing the dialog aborts the restore, index 1 keeps the current
        /// customer and goes on, and index 2 switches to the ticket's customer. When the ticket's
        /// customer is empty, "0" or the same as the document's, the document's customer is kept.
        /// </summary>
        private void RestoreTempTicket(TempTicket ticket)
        {
            _presenter.SalesManager.SetSalesmanId(ticket.SalesmanId);

            if (string.IsNullOrWhiteSpace(_presenter.CurrentDocument.EntityId))
                _presenter.SalesManager.SetEntity(ticket.Customer, false);
            else if (_presenter.CurrentDocument.EntityId == "0")
                _presenter.SalesManager.SetEntity(ticket.Customer, false);
            else if (!string.IsNullOrWhiteSpace(ticket.CustomerKeyId) && ticket.CustomerKeyId != "0" &&
                     !_presenter.CurrentDocument.EntityId.Equals(ticket.CustomerKeyId, StringComparison.InvariantCultureIgnoreCase))
            {
                List<MessageOption> options = new List<MessageOption>();
                options.Add(new MessageOption(Language.Translate(38740)));
                options.Add(new MessageOption(Language.Translate(38741)));
                options.Add(new MessageOption(Language.Translate(38742)));

                MessageOption option = MessageDispatcher.ShowOptionsMessage(
                    true,
                    null,
                    Language.Translate(38643),
                    Language.Translate(38743),
                    options,
                    options[0]);
                if (option == null)
                    return;

                int i = options.IndexOf(option);
                if (i == 0)
                    return;
                if (i == 2)
                    _presenter.SalesManager.SetEntity(ticket.Customer, false);
            }

            // Drops a trailing line still in New state before appending, so the ticket's lines
            // follow the real lines and do not sit behind an empty one.
            RalnoRa.Entities.SalesDocumentDetail lastDetail = _presenter.CurrentDocument.Details.LastOrDefault();
            if (lastDetail != null && lastDetail.State == DetailStateType.New)
                _presenter.CurrentDocument.Details.Remove(lastDetail);

            // Each ticket line is deep-cloned, moved onto this document and marked New. Quantity
            // and the three discounts are read before DetailManager.Init and set again afterwards,
            // so the ticket's values are what end up on the line, whatever Init sets.
            for (int i = 0; i < ticket.Details.Count; i++)
            {
                SalesDocumentDetail detail = ticket.Details[i].Clone(true, true, true);
                detail.DocumentGuid = _presenter.CurrentDocument.Guid;
                detail.State = DetailStateType.New;

                decimal quantity = detail.Quantity;
                decimal discount1 = detail.DiscountPercent.Percentage1;
                decimal discount2 = detail.DiscountPercent.Percentage2;
                decimal discount3 = detail.DiscountPercent.Percentage3;

                _presenter.SalesManager.DetailManager.Init(detail, true, false);
                // The price is taken in the document's own mode: the tax-included price when the
                // document uses tax-included prices, and the net price otherwise.
                if (_presenter.CurrentDocument.HasTaxIncludedPrices)
                {
                    _presenter.SalesManager.DetailManager.SetPrice(detail.Price.TaxIncludedPrice);
                }
                else
                {
                    _presenter.SalesManager.DetailManager.SetPrice(detail.Price.NetPrice);
                }
                _presenter.SalesManager.DetailManager.SetQuantity(quantity, true, true);
                _presenter.SalesManager.DetailManager.SetDiscountPercentage1(discount1);
                _presenter.SalesManager.DetailManager.SetDiscountPercentage2(discount2);
                _presenter.SalesManager.DetailManager.SetDiscountPercentage3(discount3);

                // Links the ticket line, as origin, to the new line with a Generate reference. The
                // reference is added both to the document and to the line. That document reference
                // is what later marks the ticket as used. The line then moves to Edit state.
                DocumentReferenceBE docRef = new DocumentReferenceBE(ticket.Details[i], _presenter.CurrentDocument, detail, DocumentRelationType.Generate);
                _presenter.CurrentDocument.DocumentReferences.Add(docRef);
                detail.DetailReferences = new List<DocumentReferenceBE> { docRef };
                detail.State = DetailStateType.Edit;
            }

            // Header discounts are offered only when the ticket has a total percentage above zero,
            // and they are applied only if the user answers Yes, which is the default button.
            if (ticket.HeaderDiscountPercentage.TotalPercentage > 0 &&
                MessageDispatcher.Show(Language.Translate(42371), 
                Language.Translate(32047), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
            {
                _presenter.SalesManager.SetHeaderDiscountPercentage1(ticket.HeaderDiscountPercentage.Percentage1);
                _presenter.SalesManager.SetHeaderDiscountPercentage2(ticket.HeaderDiscountPercentage.Percentage2);
                _presenter.SalesManager.SetHeaderDiscountPercentage3(ticket.HeaderDiscountPercentage.Percentage3);
            }

            // Totals are recalculated once, after all lines and discounts are in. HasTempTickets
            // is raised because the set of available tickets has changed.
            _presenter.SalesManager.Calculate();
            SelectNewDetail();
            RaisePropertyChanged("HasTempTickets");
        }

        /// <summary>
        /// Needs at least one detail line. Tickets already restored into this document are removed
        /// first, because the new ticket will contain their lines. Ids are then renumbered from 1,
        /// for example ids 1, 2, 3 with 2 restored become 1, 3 and the new ticket, renumbered 1, 2,
        /// 3. The file is written and a new document is started.
        /// </summary>
        protected void SaveTempTicket(CommandParameter obj)
        {
            ItemTransactionDocument document = _presenter.CurrentDocument;

            if (!document.HasDetails(false, false))
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(37797),
                    Language.Translate(38695));

                return;
            }

            for (int i = _tempTickets.Count - 1; i >= 0; i--)
            {
                if (document.DocumentReferences.Exists(x => x.OriginDocumentGuid == _tempTickets[i].TicketGuid))
                {
                    _tempTickets.RemoveAt(i);
                }
            }

            TempTicket ticket = new TempTicket(document);
            _tempTickets.Add(ticket);
            try
            {
                for (int i = 0; i < _tempTickets.Count; i++)
                {
                    _tempTickets[i].Id = i + 1;
                }

                SaveTempTicketsFile();
                _presenter.InitializeNew(true);
                RaisePropertyChanged("HasTempTickets");
            }
            catch
            {
                _tempTickets.Remove(ticket);
            }
        }

        /// <summary>
        /// Serializes the whole list as compact JSON, using the same two struct converters that
        /// LoadTempTickets uses. The two sets must stay matched for price and discount values to
        /// read back. The folder is created if it is missing, and the file is overwritten in full
        /// each time.
        /// </summary>
        private void SaveTempTicketsFile()
        {
            Newtonsoft.Json.JsonSerializerSettings jSetting = new Newtonsoft.Json.JsonSerializerSettings();
            jSetting.Converters.Add(new PriceStructConverter());
            jSetting.Converters.Add(new DiscountPercentageStructConverter());
            string JSONresult = Newtonsoft.Json.JsonConvert.SerializeObject(_tempTickets, Newtonsoft.Json.Formatting.None, jSetting);
            if (!System.IO.Directory.Exists(RalnoRa.Utils.Constant.PathTempTickets))
            {
                System.IO.Directory.CreateDirectory(RalnoRa.Utils.Constant.PathTempTickets);
            }
            System.IO.File.WriteAllText(System.IO.Path.Combine(RalnoRa.Utils.Constant.PathTempTickets, "tempTickets.tmp"), JSONresult);
        }

        /// <summary>
        /// When the file exists, the list is replaced by its contents, and JSON that cannot be read
        /// gives an empty list while the file is left as it is. When the file is missing, the
        /// current list is kept. ReadAllText sits outside the try, so read errors reach the caller.
        /// </summary>
        protected void LoadTempTickets()
        {
            string filePath = System.IO.Path.Combine(RalnoRa.Utils.Constant.PathTempTickets, "tempTickets.tmp");
            if (System.IO.File.Exists(filePath))
            {
                string JSONresult = System.IO.File.ReadAllText(filePath);
                try
                {
                    Newtonsoft.Json.JsonSerializerSettings jSetting = new Newtonsoft.Json.JsonSerializerSettings();
                    jSetting.Converters.Add(new PriceStructConverter());
                    jSetting.Converters.Add(new DiscountPercentageStructConverter());
                    _tempTickets = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TempTicket>>(JSONresult, jSetting);
                }
                catch
                {
                    _tempTickets = new List<TempTicket>();
                }
            }
            RaisePropertyChanged("HasTempTickets");
        }

        /// <summary>
        /// Removes the tickets the current document has taken in, renumbers the rest from 1 and
        /// rewrites the file. It does nothing, and writes no file, when the list is null or empty.
        /// Errors are only logged.
        /// </summary>
        private void RebuildTempTickets()
        {
            try
            {
                if (_tempTickets != null && _tempTickets.Count > 0)
                {
                    _tempTickets = GetAvailableTempTickets();

                    for (int i = 0; i < _tempTickets.Count; i++)
                    {
                        _tempTickets[i].Id = i + 1;
                    }

                    SaveTempTicketsFile();
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        #endregion

        /// <summary>
        /// Read by ViewRestoredFromCache to decide whether a fresh document is started when the
        /// view comes back from the cache.
        /// </summary>
        public bool ResetDoc
        {
            get
            {
                return _resetDoc;
            }
            set
            {
                _resetDoc = value;
            }
        }

        #region Documents Types
        /// <summary>
        /// Looks up the nature by KeyId in the global list for the presenter's document type, which
        /// is indexed by the enum's integer value, and takes the first match. When the key is empty
        /// or not found, the previous _nature stays and is still applied to the sales manager.
        /// </summary>
        public void SetNatureKeyId(
            string natureKeyId, StockFlow stockflow = StockFlow.None, bool initDocument = false)
        {
            if (!string.IsNullOrEmpty(natureKeyId))
            {
                foreach (DocumentNature nature in GlobalVars.GlobalListDocumentTypes2[(int)_presenter.DocumentType].DocumentNatures)
                {
                    if (nature.KeyId == natureKeyId)
                    {
                        _nature = nature;
                        break;
                    }
                }
            }
            _presenter.SalesManager.SetDocumentNature(_nature);
            if (initDocument)
                InitializeNewDocument(true);
        }

        /// <summary>
        /// Takes the first configured document type whose InvoiceType matches, ignoring case, and
        /// sets it as the temporary default. A saved document is replaced by a new one, while a new
        /// document only has its initialization event raised again. When no type matches, nothing
        /// changes.
        /// </summary>
        public void SetTypeByNatureKeyId(string natureKeyId)
        {
            XConfigDocumentsTypesBE type = _documentsTypesList.FirstOrDefault(x => x.InvoiceType.Equals(natureKeyId, StringComparison.InvariantCultureIgnoreCase));
            if (type != null)
            {
                _presenter.SalesManager.SetTempDefaultType(type.Id);
                if (!_presenter.CurrentDocument.IsNew)
                    InitializeNewDocument(false);
                else
                    _presenter.OnDocumentInitialized(false);
                RaisePropertyChanged("EntityCaption");
                RaisePropertyChanged("ModelDigitalArchive");
            }
        }

        /// <summary>
        /// Null until a nature has been selected.
        /// </summary>
        public string NatureKeyId
        {
            get
            {
                if (_nature != null)
                    return _nature.KeyId;
                else
                    return null;
            }
        }
        #endregion Documents Types

        #region ViewModelBase Members



        /// <summary>
        /// Performs necessary operations when the view loads a previously loaded back to cache 
        /// </summary>
        public void ViewRestoredFromCache()
        {
            // Stops before reloading anything when a new document cannot be started. Otherwise it
            // reloads vars and the tax summary, clears the extra-table selections, starts a new
            // document if ResetDoc is set, and raises the list properties so the view rebinds.
            if (!CanInitializeNewDocument(null, false))
                return;

            LoadVars();
            FillCollumnResumeTaxList();
            SelectedHeaderRelatedExtraTable = null;
            SelectedDetailRelatedExtraTable = null;

            if (_resetDoc == true)
            {
                _presenter.InitializeNew(true);
            }

            RaisePropertyChanged("ExtraTablesSettings");
            RaisePropertyChanged("ExtraHeaderTablesSettings");
            RaisePropertyChanged("ExtraDetailTablesSettings");
            RaisePropertyChanged("Layouts");
            RaisePropertyChanged("ModelDigitalArchive");
            RaisePropertyChanged("DocumentTypesList");
            RaisePropertyChanged("CompleteDocumentTypesKeyIdList");
            RaisePropertyChanged("DocumentsTypesKeyIdList");
            RaisePropertyChanged("DocumentsSeriesList");
        }
        #endregion

        #region ISubscriber Members
        /// <summary>
        /// Dispatches on the notifying type. Layout changes count only for layouts of this
        /// ModelType. Create, update, delete and reload change _layouts, then the print menu is
        /// rebuilt and republished as "PrintGroup". An update for an unknown Guid changes nothing
        /// but still rebuilds the menu, and any other action skips the rebuild.
        /// </summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(Layout))
            {
                bool refresh = true;
                Layout layout = entity as Layout;
                if (layout != null && layout.EntityType == ModelType)
                {
                    switch (action)
                    {
                        case NotifyingAction.Create:
                            _layouts.Add((Layout)entity);
                            break;
                        case NotifyingAction.Update:
                            int idx = _layouts.FindIndex(x => x.Guid == layout.Guid);
                            if (idx >= 0)
                            {
                                _layouts[idx] = layout;
                            }
                            break;
                        case NotifyingAction.Delete:
                            _layouts.RemoveAll(x => x.Guid.Equals(layout.Guid));
                            break;
                        case NotifyingAction.Reload:
                            _layouts = GetDefinedLayouts();
                            break;
                        default:
                            refresh = false;
                            break;
                    }
                    if (refresh)
                    {
                        CreatePrintMenu();
                        MainWindowViewModel.OnMenuChanged(this, "PrintGroup", _printGroup, ViewId);
                    }
                }
            }
            else if (notifyingType == typeof(ExtraTablesAndFieldsSettings))
            {
                // Accepts only extra-table settings of a tracked type that are allowed in
                // documents. ItemBE settings go to the detail list and Entity settings to the
                // header list. Update adds the setting when its Guid is not found. The index is
                // looked up on a list copy in the same order and then applied to the collection.
                ExtraTablesAndFieldsSettings settings = entity as ExtraTablesAndFieldsSettings;
                if (settings != null && _extraTableTypes.Contains(settings.TypeName) &&
                    settings.AssetsType == AssetsType.ExtraTable && settings.AllowInDocuments)
                {
                    switch (action)
                    {
                        case NotifyingAction.Create:
                            if (settings.TypeName == typeof(ItemBE).Name)
                            {
                                _extraDetailTablesSettings.Add(settings);
                            }
                            else if (settings.TypeName == typeof(Entity).Name)
                            {
                                _extraHeaderTablesSettings.Add(settings);
                            }
                            break;

                        case NotifyingAction.Update:
                            if (settings.TypeName == typeof(ItemBE).Name)
                            {
                                int idx = _extraDetailTablesSettings.ToList().FindIndex(x => x.Guid == settings.Guid);
                                if (idx >= 0)
                                {
                                    _extraDetailTablesSettings[idx] = settings;
                                }
                                else
                                    _extraDetailTablesSettings.Add(settings);
                            }
                            else if (settings.TypeName == typeof(Entity).Name)
                            {
                                int idx = _extraHeaderTablesSettings.ToList().FindIndex(x => x.Guid == settings.Guid);
                                if (idx >= 0)
                                {
                                    _extraHeaderTablesSettings[idx] = settings;
                                }
                                else
                                    _extraHeaderTablesSettings.Add(settings);
                            }
                            break;

                        case NotifyingAction.Delete:
                            if (settings.TypeName == typeof(ItemBE).Name)
                            {
                                int idx = _extraDetailTablesSettings.ToList().FindIndex(x => x.Guid == settings.Guid);
                                if (idx >= 0)
                                {
                                    _extraDetailTablesSettings.RemoveAt(idx);
                                }
                            }
                            else if (settings.TypeName == typeof(Entity).Name)
                            {
                                int idx = _extraHeaderTablesSettings.ToList().FindIndex(x => x.Guid == settings.Guid);
                                if (idx >= 0)
                                {
                                    _extraHeaderTablesSettings.RemoveAt(idx);
                                }
                            }
                            break;
                    }
                }
            }
            else if (notifyingType == typeof(TaxFreeSettings))
            {
                // Copies the new tax-free settings into the manager's existing instance, and
                // ignores them when the manager has none.
                if (_presenter.SalesManager.TaxFreeSetting != null)
                {
                    _presenter.SalesManager.TaxFreeSetting.UpdateFrom((TaxFreeSettings)entity);
                }
            }
            else if (notifyingType == typeof(XConfigDocumentsTypesBE))
            {
                // Reloads the document types and raises the three lists bound to them.
                LoadDocumentTypes();
                RaisePropertyChanged("DocumentTypesList");
                RaisePropertyChanged("DocumentsTypesKeyIdList");
                RaisePropertyChanged("CompleteDocumentTypesKeyIdList");
            }
            else if (notifyingType == typeof(ObservableCollection<ItemSupplier>)) //suppliers
            {
                // Only a supplier reload matters here, and only on a purchase document whose
                // account KeyId matches one of the suppliers, ignoring case. In that case the item
                // supplier data is reloaded.
                ObservableCollection<ItemSupplier> suppliers = (ObservableCollection<ItemSupplier>)entity;
                if (action == NotifyingAction.Reload
                    && _presenter.CurrentDocument != null
                    && _presenter.DocumentType == EDocumentType.Purchase)
                {
                    Account acc = _presenter.CurrentDocument.Entity;
                    if (acc != null && suppliers.Any(x => x.SupplierId.Equals(acc.KeyId, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        _presenter.SalesManager.LoadItemSupplierData();
                    }
                }
            }
        }


        /// <summary>
        /// Types this view model registers to be notified about, which are dispatched in Update.
        /// </summary>
        IEnumerable<Type> ISubscriber.SubscribingTypes
        {
            get
            {
                return _subscribingTypes;
            }
        }

        /// <summary>
        /// Key that identifies this subscriber to the notifier.
        /// </summary>
        string ISubscriber.SubscriberKey
        {
            get
            {
                return _subscriberKey;
            }
        }

        #endregion
    }
}
