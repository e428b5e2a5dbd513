using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The making of the sales document view model (constructors and commands), its menus, its
    /// printing to the print engine and the stepping through the customer's addresses.
    /// </summary>
    public partial class SalesDocumentViewModel
    {
        #region Constructors

        public SalesDocumentViewModel(EDocumentType DocType) : this(DocType, (string)null)
        {
        }

        /// <summary>A document view with its own view id (an embedded editor, such as the Excel import's).</summary>
        public SalesDocumentViewModel(EDocumentType DocType, bool allowMultipleInstances, string viewId)
            : this(DocType, null, RalnoRa.Entities.StockFlow.Neutral, false, viewId, true)
        {
            base.AllowMultipleInstances = allowMultipleInstances;
        }

        /// <summary>
        /// A document view for documents of the type group DocType (sales, purchases, stock...):
        /// of the nature NatureKeyId when given, of the stock flow stockFlow for stock documents,
        /// in the point of sale mode when usePOSMode. With initialize, a new document is started.
        /// </summary>
        public SalesDocumentViewModel(EDocumentType DocType, string NatureKeyId, RalnoRa.Entities.StockFlow stockFlow, bool usePOSMode, string viewId, bool initialize)
        {
            _settingsViewId = viewId;
            if (!string.IsNullOrEmpty(viewId))
                ViewId = viewId;
            _POSModeActive = usePOSMode;
            AllowMultipleInstances = true;
            SupportsDigitalArchive = true;

            _nature = FindNature(DocType, NatureKeyId);
            _presenter = new SalesDocumentPresenter(_context, DocType, _nature, stockFlow, usePOSMode);
            _paymentDetailsPresenter = _presenter.PaymentDetailsPresenter;
            _documentImporterManager = new DocumentImporterManager(_context);

            _headerExtraFields = new SalesDocumentExtraFieldsData(DocType);
            _detailExtraFields = new SalesDocumentDetailExtraFieldsData(DocType);
            _headerExtraFields.PropertyChanged += _headerExtraFields_PropertyChanged;
            _detailExtraFields.PropertyChanged += _detailExtraFields_PropertyChanged;
            _extraHeaderTablesSettings = new ObservableCollection<ExtraTablesAndFieldsSettings>();
            _extraDetailTablesSettings = new ObservableCollection<ExtraTablesAndFieldsSettings>();

            _presenter.DocumentInitialized += _presenter_DocumentInitialized;
            _presenter.SalesManager.PropertyChanged += SalesManager_PropertyChanged;
            _presenter.SalesManager.DetailManager.NewDetailInitialized += DetailManager_NewDetailInitialized;

            CreateCommands();
            SubscriberManager.Attach(this);

            _layouts = GetDefinedLayouts();
            LoadVars();

            if (initialize)
                InitializeNewDocument(true, true);
        }

        private static DocumentNature FindNature(EDocumentType docType, string natureKeyId)
        {
            if (string.IsNullOrEmpty(natureKeyId) || GlobalVars.GlobalListDocumentTypes2 == null)
                return null;
            foreach (var documentTypes in GlobalVars.GlobalListDocumentTypes2)
            {
                if (documentTypes?.DocumentNatures == null)
                    continue;
                DocumentNature nature = documentTypes.DocumentNatures.FirstOrDefault(x => x.KeyId == natureKeyId);
                if (nature != null && ((int)docType < 0 || GlobalVars.GlobalListDocumentTypes2.IndexOf(documentTypes) == (int)docType))
                    return nature;
            }
            return null;
        }

        private void DetailManager_NewDetailInitialized(object sender, DetailUpdatedEventArgs e)
        {
            NewDetailInitialized?.Invoke(this, e);
        }

        private void CreateCommands()
        {
            _editItem = new DelegateCommand<CommandParameter>("editItem", EditCurrentItem, CanEditItem);
            _deleteRow = new DelegateCommand<CommandParameter>("deleteRow", DeleteCurrentRow, CanDeleteRow);
            _addressIdUp = new DelegateCommand<CommandParameter>("addressIdUp", ChangeAddressIdUp, CanChangeAddressIdUp);
            _addressIdDown = new DelegateCommand<CommandParameter>("addressIdDown", ChangeAddressIdDown, CanChangeAddressIdDown);
            _findAddress = new DelegateCommand<CommandParameter>("findAddress", FindCustomerAddress, CanFindAddress);
            _loadPlaceAddressIdUp = new DelegateCommand<CommandParameter>("loadPlaceAddressIdUp", p => StepLoadPlace(true, 1), CanChangeLoadPlaceAddressIdUp);
            _loadPlaceAddressIdDown = new DelegateCommand<CommandParameter>("loadPlaceAddressIdDown", p => StepLoadPlace(true, -1), CanChangeLoadPlaceAddressIdDown);
            _findLoadPlaceAddress = new DelegateCommand<CommandParameter>("findLoadPlaceAddress", FindCustomerLoadPlaceAddress, CanFindLoadPlaceAddress);
            _unLoadPlaceAddressIdUp = new DelegateCommand<CommandParameter>("unLoadPlaceAddressIdUp", p => StepLoadPlace(false, 1), CanChangeUnLoadPlaceAddressIdUp);
            _unLoadPlaceAddressIdDown = new DelegateCommand<CommandParameter>("unLoadPlaceAddressIdDown", p => StepLoadPlace(false, -1), CanChangeUnLoadPlaceAddressIdDown);
            _findUnLoadPlaceAddress = new DelegateCommand<CommandParameter>("findUnLoadPlaceAddress", FindCustomerUnLoadPlaceAddress, CanFindUnLoadPlaceAddress);
            _refDocCommand = new DelegateCommand<CommandParameter>("refDoc", RefDocOption, CanRefDoc);
            _loadSuspended = new DelegateCommand<CommandParameter>("loadSuspended", LoadSuspended, p => DocumentEditionEnabled && _presenter.CurrentDocument.IsNew);
            _loadAdvancement = new DelegateCommand<CommandParameter>("loadAdvancement", LoadAdvancements, p => DocumentEditionEnabled && HasAdvancementDocuments);
            _submitInvoice = new DelegateCommand<CommandParameter>("submitInvoice", SubmitInvoice, p => MustSubmitInvoiceToPublicPlatform);
            _editBatchesCommand = new DelegateCommand<CommandParameter>("editBatches", p => EditCurrentItem(new CommandParameter("batches")), p => CurrentDetail?.Item != null && CurrentDetail.Item.BatchTypeId > 0);
            _editSerialNumbersCommand = new DelegateCommand<CommandParameter>("editSerialNumbers", p => EditCurrentItem(new CommandParameter("serialNumbers")), p => CurrentDetail?.Item != null && CurrentDetail.Item.SerialNumberTypeId > 0);
        }



        #endregion

        #region ICachedViewModel

        /// <summary>The view is kept in the view cache when closed (and restored by ViewRestoredFromCache).</summary>
        public bool Cached
        {
            get => _cached;
            set => _cached = value;
        }

        #endregion

        #region New document

        /// <summary>
        /// Starts a new document: with keepOptions, of the same type and series as the current one;
        /// with setDefaultContacts, for the final consumer when no customer is set.
        /// </summary>
        public bool InitializeNewDocument(bool keepOptions = false, bool setDefaultContacts = false, CommandParameter commandParameter = null)
        {
            bool initialized = InitializeNewDocument(commandParameter, !keepOptions, null);
            if (initialized && setDefaultContacts && string.IsNullOrEmpty(_presenter.CurrentDocument?.Account?.KeyId))
            {
                Entity finalConsumer = GlobalVars.GlobalListEntity?.OfType<Entity>().FirstOrDefault(x => x.KeyId == "0");
                if (finalConsumer != null)
                    _presenter.SalesManager.SetEntity(finalConsumer);
            }
            if (initialized)
                RaiseProperties();
            return initialized;
        }

        /// <summary>
        /// Checks the action of a command against the user's permissions on the document type:
        /// deleting needs Delete, cancelling Cancel, saving New (a new document) or Edit.
        /// </summary>
        private bool CheckDocumentActionPermission(string action)
        {
            XConfigDocumentsTypesBE type = CurrentDocument?.TypeEntity;
            if (type == null || string.IsNullOrEmpty(action))
                return true;
            switch (action)
            {
                case "delete":
                    return SystemSettings.CurrentUser.CheckActionPermission(type, DocAction.Delete);
                case "cancel":
                    return SystemSettings.CurrentUser.CheckActionPermission(type, DocAction.Cancel);
                case "save":
                case "savecredit":
                case "saveSuspended":
                    return SystemSettings.CurrentUser.CheckActionPermission(type, CurrentDocument.IsNew ? DocAction.New : DocAction.Edit);
                default:
                    return true;
            }
        }

        /// <summary>Asks for the documents the lines come from (origin references).</summary>
        public void DefineOrigins(CommandParameter param)
        {
            if (!DocumentEditionEnabled || !_presenter.CanAskForOrigins())
                return;
            string action = string.IsNullOrEmpty(param?.Action) || param.Action == "origin" ? ViewCommandParameters.Origin : param.Action;
            if (_presenter.ShowDocumentReferenceDetails(action))
            {
                _presenter.Calculate();
                RaiseProperties();
            }
        }

        private void ShowConversion(CommandParameter param)
        {
            string action = ViewCommandParameters.Conversion;
            switch (param?.Action)
            {
                case "convertTo":
                    action = ViewCommandParameters.ConvertTo;
                    break;
                case "returnGoods":
                case "refundTo":
                    action = ViewCommandParameters.ReturnGoods;
                    break;
                case "copy":
                    action = ViewCommandParameters.Copy;
                    break;
            }
            if (_presenter.ShowDocumentReferenceDetails(action, action == ViewCommandParameters.ConvertTo ? _presenter.SalesManager.OriginalDocument : null))
            {
                _presenter.Calculate();
                RaiseProperties();
            }
        }

        /// <summary>The drawer opens after a sale paid now in the point of sale, when the terminal has a drawer.</summary>
        private bool CanOpenDrawer()
        {
            ItemTransactionDocument document = _presenter.CurrentDocument;
            return _POSModeActive && document?.TypeEntity != null && document.TypeEntity.CashierFlow != (int)CashierFlow.NoAction
                && document.PaymentType != null && !document.PaymentType.SendToCheckingAccount
                && !string.IsNullOrEmpty(IniFile.TerminalConfiguration?.TerminalMisc?.DrawerPrinterName);
        }

        #endregion

        #region Menu

        /// <summary>The ribbon of the document screen: document, lines, tools and printing.</summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups { Caption = Title };
            var general = new MenuGroup("General", Language.Translate(31070));

            var operations = new MenuGroup("Operations", Language.Translate(31069));
            operations.Items.Add(CreateMenuButton("new", Language.Translate(30058), "new", "16x16/document_new.png", "32x32/document_new.png", ResetDocument));
            operations.Items.Add(CreateMenuButton("save", Language.Translate(30057), "save", "16x16/save.png", "32x32/save.png", SaveDocument));
            if (_presenter.SalesManager.IsSale)
                operations.Items.Add(CreateMenuButton("savecredit", Language.Translate(34139), "savecredit", "16x16/save_credit.png", "32x32/save_credit.png", SaveDocument));
            operations.Items.Add(CreateMenuButton("delete", Language.Translate(30059), "delete", "16x16/delete.png", "32x32/delete.png", DeleteDocument));
            operations.Items.Add(CreateMenuButton("duplicate", Language.Translate(33793), "duplicate", "16x16/copy.png", "32x32/copy.png", DuplicateDocument));
            operations.Items.Add(CreateMenuButton("saveSuspended", Language.Translate(33794), "saveSuspended", "16x16/document_pause.png", "32x32/document_pause.png", SaveSuspended));
            operations.Items.Add(CreateMenuButton("loadSuspended", Language.Translate(33795), "loadSuspended", "16x16/document_play.png", "32x32/document_play.png", LoadSuspended));
            general.Items.Add(operations);

            _lockUnlockGroup = new MenuGroup("LockGroup", Language.Translate(39127));
            _lockButton = CreateMenuButton("lock", Language.Translate(39127), "lock", "16x16/lock.png", "32x32/lock.png", LockTransaction);
            _unlockButton = CreateMenuButton("unlock", Language.Translate(39128), "unlock", "16x16/unlock.png", "32x32/unlock.png", UnlockTransaction);
            _lockUnlockGroup.Items.Add(_lockButton);
            _lockUnlockGroup.Items.Add(_unlockButton);
            general.Items.Add(_lockUnlockGroup);

            var documents = new MenuGroup("Documents", Language.Translate(32142));
            documents.Items.Add(CreateMenuButton("origin", Language.Translate(33796), "origin", "16x16/document_link.png", "32x32/document_link.png", DefineOrigins));
            documents.Items.Add(CreateMenuButton("conversion", Language.Translate(33797), "conversion", "16x16/document_convert.png", "32x32/document_convert.png", ShowConversion));
            documents.Items.Add(CreateMenuButton("convertTo", Language.Translate(41301), "convertTo", "16x16/document_convert.png", "32x32/document_convert.png", ShowConversion));
            documents.Items.Add(CreateMenuButton("copy", Language.Translate(33798), "copy", "16x16/copy.png", "32x32/copy.png", ShowConversion));
            if (_presenter.SalesManager.IsSale)
            {
                documents.Items.Add(CreateMenuButton("returnGoods", Language.Translate(45870), "returnGoods", "16x16/document_return.png", "32x32/document_return.png", ShowConversion));
                documents.Items.Add(CreateMenuButton("loadAdvancement", Language.Translate(42790), "loadAdvancement", "16x16/money.png", "32x32/money.png", LoadAdvancements));
                documents.Items.Add(CreateMenuButton("receipt", Language.Translate(31187), "receipt", "16x16/receipt.png", "32x32/receipt.png", p => IssueReceiptPOS(p)));
            }
            general.Items.Add(documents);

            var tools = new MenuGroup("Tools", Language.Translate(31462));
            tools.Items.Add(CreateMenuButton("importPDT", Language.Translate(33805), "importPDT", "16x16/import.png", "32x32/import.png", ImportPDT));
            tools.Items.Add(CreateMenuButton("profitFunction", Language.Translate(41719), "profitFunction", "16x16/chart.png", "32x32/chart.png", ShowProfitFunction));
            if (_presenter.SalesManager.IsSale)
            {
                tools.Items.Add(CreateMenuButton("printTickets", Language.Translate(37599), "printTickets", "16x16/gift.png", "32x32/gift.png", PrintOfferTickets));
                tools.Items.Add(CreateMenuButton("ExportCiusPT", "CIUS-PT", "ExportCiusPT", "16x16/export.png", "32x32/export.png", ExportToCiusPT));
                tools.Items.Add(CreateMenuButton("setTaxFree", Language.Translate(44450), "setTaxFree", "16x16/tax_free.png", "32x32/tax_free.png", SetTaxFree));
            }
            if (_presenter.SalesManager.IsPurchase)
            {
                _distributeCostsMB = CreateMenuButton("distributeCosts", Language.Translate(40957), "distributeCosts", "16x16/distribute.png", "32x32/distribute.png", DistributeCosts);
                _reverseDistributeCostsMB = CreateMenuButton("reverseDistributeCosts", Language.Translate(40958), "reverseDistributeCosts", "16x16/distribute.png", "32x32/distribute.png", ReverseDistributeCosts);
                tools.Items.Add(_distributeCostsMB);
                tools.Items.Add(_reverseDistributeCostsMB);
                tools.Items.Add(CreateMenuButton("importNFCe", "NFC-e", "importNFCe", "16x16/import.png", "32x32/import.png", ImportNFCePurchaseFile));
                AddDocumentImportMenu(tools);
            }
            if (_presenter.SalesManager.IsStock)
                tools.Items.Add(CreateMenuButton("showStockDeviation", Language.Translate(42117), "showStockDeviation", "16x16/chart.png", "32x32/chart.png", ShowStockDeviation));
            tools.Items.Add(CreateMenuButton("swiftImport", Language.Translate(41106), "swiftImport", "16x16/import.png", "32x32/import.png", OpenSwiftImport));
            tools.Items.Add(CreateMenuButton("tabOrder", Language.Translate(37137), "tabOrder", "16x16/table.png", "32x32/table.png", OnShowTabOrderSetup));
            tools.Items.Add(CreateMenuButton("panels", Language.Translate(36874), new CommandParameter("panels") { ExtraData = _settingsViewId }, "16x16/layout.png", "32x32/layout.png", ShowPanelsConfiguration));
            tools.Items.Add(CreateMenuButton("terminal", Language.Translate(30247), "terminal", "16x16/computer.png", "32x32/computer.png", p => EditCurrentTerminal(p)));
            general.Items.Add(tools);

            CreatePrintMenu();
            general.Items.Add(_printGroup);

            var close = new MenuGroup("Close", Language.Translate(31071));
            close.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
            general.LastItem = close;

            _menu.Items.Add(general);
        }

        /// <summary>Adds the AI document import buttons (in SalesDocumentViewModel.IAImport.cs).</summary>
        partial void AddDocumentImportMenu(MenuGroup group);

        /// <summary>The print group: print, send by e-mail, preview and design of the defined layouts.</summary>
        private void CreatePrintMenu()
        {
            _printGroup = new MenuGroup("PrintGroup", Language.Translate(30388));
            _printGroup.Items.Add(CreateMenuButton("print", Language.Translate(30388), "print", "16x16/print.png", "32x32/print.png", PrintCurrentDocument));
            _printGroup.Items.Add(CreateMenuButton("email", Language.Translate(34083), "email", "16x16/mail.png", "32x32/mail.png", PrintCurrentDocument));
            if (_layouts != null && _layouts.Count > 0)
            {
                _printGroup.Items.Add(CreatePreviewLayoutMenu("preview", Language.Translate(30389), true));
                if (SystemSettings.CurrentUser.CheckActionPermission(ModelType.Name + ".layoutDesign"))
                    _printGroup.Items.Add(CreateDesignLayoutMenu("design", Language.Translate(31060)));
            }
        }

        /// <summary>The layouts defined for the view's document type (content not loaded).</summary>
        private List<Layout> GetDefinedLayouts()
        {
            try
            {
                string path = ModelType.GetLayoutPath();
                return string.IsNullOrEmpty(path) ? new List<Layout>() : new LayoutPresenter().GetAll(path) ?? new List<Layout>();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<Layout>();
            }
        }

        public List<Layout> Layouts => _layouts;

        #endregion

        #region Printing

        /// <summary>Prints (or sends) the saved document: the one on screen, or the last one saved in the point of sale.</summary>
        private void PrintCurrentDocument(CommandParameter param)
        {
            ItemTransactionDocument document = _presenter.CurrentDocument.IsNew ? _presenter.CurrentDocument : _presenter.SalesManager.OriginalDocument ?? _presenter.CurrentDocument;
            ValidateHeaderExtraFields();
            UpdateExtraTablesValues();
            SetDocumentExtraFieldReference();
            HandlePrintingOptions(document, false);
        }

        /// <summary>
        /// Prints the document with the options chosen (layout, printer, copies), sends it by
        /// e-mail or keeps it as PDF, through PrintEmailExport; printed tells whether it was printed.
        /// </summary>
        private void PrintDocument(PrintLayoutOpt option, ItemTransactionDocument docToPrint, out bool printed)
        {
            printed = false;
            if (option == null || docToPrint == null || (option.Layout == null && option.HtmlLayout == null))
                return;
            if (option.Layout != null && option.Layout.EntityType == null)
                option.Layout.EntityType = docToPrint.GetType();

            var settings = docToPrint.GetSettings(option, option.ToSettings(PrintingMode.Print), null, GetDocumentEmails(docToPrint), option.LayoutNameSuffix);
            var response = docToPrint.PrintOrEmailOrExport(settings);
            printed = response?.ResponseData != null && (response.ResponseData.Printed || response.ResponseData.Exported || response.ResponseData.EmailSent);
        }

        /// <summary>Prints a voucher the sale issued or was paid with, with the options chosen.</summary>
        private void PrintDocumentVoucher(PrintLayoutOpt option, Voucher voucher, ItemTransactionDocument document)
        {
            if (option?.Layout == null || voucher == null)
                return;
            Layout layout = option.Layout;
            if (layout.Content == null)
                new LayoutPresenter().FillContent(ref layout);
            layout.EntityType ??= typeof(Voucher);
            PrintEngine.Print(voucher, layout, option.ToSettings(PrintingMode.Print));
        }

        /// <summary>Prints a receipt with the options chosen; printed tells whether it was printed.</summary>
        private void PrintReceiptDocument(ReceiptDocument receiptDocument, PrintLayoutOpt option, out bool printed)
        {
            printed = false;
            if (option == null || receiptDocument == null || option.Layout == null)
                return;
            option.Layout.EntityType ??= typeof(ReceiptDocument);
            var settings = receiptDocument.GetSettings(option, option.ToSettings(PrintingMode.Print), null, GetDocumentEmails(receiptDocument), option.LayoutNameSuffix);
            var response = receiptDocument.PrintOrEmailOrExport(settings);
            printed = response?.ResponseData != null && (response.ResponseData.Printed || response.ResponseData.Exported || response.ResponseData.EmailSent);
        }

        /// <summary>The e-mail addresses the document goes to: its customer's.</summary>
        private static List<string> GetDocumentEmails(Document document)
        {
            string email = (document?.Account as Entity)?.ContactEmail;
            return string.IsNullOrWhiteSpace(email) ? new List<string>() : email.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        /// <summary>Asks the screen how to print the gift tickets of the sale, then prints them.</summary>
        private void PrintOfferTickets(CommandParameter param)
        {
            ItemTransactionDocument document = _presenter.CurrentDocument.IsNew ? _presenter.CurrentDocument : _presenter.SalesManager.OriginalDocument ?? _presenter.CurrentDocument;
            var layoutPresenter = new LayoutPresenter();
            List<Layout> layouts = layoutPresenter.GetAll(typeof(OfferTicketDocument).GetLayoutPath()) ?? new List<Layout>();
            var option = new PrintLayoutOpt(1, layouts.GetDefaultLayout(document.TypeEntity))
            {
                LayoutsList = new ObservableCollection<Layout>(layouts.Where(x => !x.Inactive)),
                PrintersList = new ObservableCollection<string>(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>()),
                CupponPrintersList = new ObservableCollection<string>(new DokPrinterProvider().GetAllPrinters().Select(x => x.Description))
            };
            var args = new OfferTicketPrintArgs(document, option);
            PrintOfferTicketRequest?.Invoke(this, args);
            if (!args.Handled || args.PrintOpt?.Layout == null)
                return;

            Layout layout = args.PrintOpt.Layout;
            if (layout.Content == null)
                layoutPresenter.FillContent(ref layout);
            layout.EntityType ??= typeof(OfferTicketDocument);
            foreach (OfferTicketDocument ticket in args.Tickets.Count > 0 ? args.Tickets.ToList() : new List<OfferTicketDocument> { args.Document })
                PrintEngine.Print(ticket, layout, args.PrintOpt.ToSettings(PrintingMode.Print));
        }

        /// <summary>Asks the screen to show the profit of the document's lines (costs against net values).</summary>
        private void ShowProfitFunction(CommandParameter param)
        {
            if (!CanViewCostPrice)
                return;
            var lines = _presenter.CurrentDocument.Details
                .Where(x => !string.IsNullOrEmpty(x.ItemKeyId) && x.State != DetailStateType.Removed)
                .Select(x => new ProfitFunctionLine
                {
                    ItemKeyId = x.ItemKeyId,
                    Description = x.Description,
                    Quantity = x.Quantity,
                    UnitCost = x.ProfitCostPrice,
                    NetValue = x.Total
                });
            ProfitFunctionRequest?.Invoke(this, new RequestProfitFunctionEventArgs(_presenter.CurrentDocument, lines));
        }

        /// <summary>Sets the sale as tax free (VAT refund) with the tax free settings.</summary>
        private void SetTaxFree(CommandParameter param)
        {
            if (!TaxFreeCanBeSet)
                return;
            _presenter.SalesManager.TaxFreeActivate();
            _presenter.Calculate();
            RaiseProperties();
        }

        #endregion

        #region Customer addresses

        /// <summary>The customer's other addresses the document address steps through (the main one is index 0).</summary>
        private List<EntityAddress> CustomerAddresses => _presenter.CurrentDocument?.Entity?.AddressList?.ToList() ?? new List<EntityAddress>();

        private bool CanChangeAddressIdUp(CommandParameter arg)
        {
            return CustomerDocumentEditEnable && _presenter.CurrentDocument.Address != null && _presenter.CurrentDocument.Address.Index < CustomerAddresses.Count;
        }

        private bool CanChangeAddressIdDown(CommandParameter arg)
        {
            return CustomerDocumentEditEnable && _presenter.CurrentDocument.Address != null && _presenter.CurrentDocument.Address.Index > 0;
        }

        private bool CanFindAddress(CommandParameter arg)
        {
            return CustomerDocumentEditEnable && CustomerAddresses.Count > 0;
        }

        private void ChangeAddressIdUp(CommandParameter param) => SetCustomerAddress((_presenter.CurrentDocument.Address?.Index ?? 0) + 1);

        private void ChangeAddressIdDown(CommandParameter param) => SetCustomerAddress((_presenter.CurrentDocument.Address?.Index ?? 0) - 1);

        /// <summary>Index 0 is the customer's main address; 1 to N the other addresses.</summary>
        private void SetCustomerAddress(int index)
        {
            Entity entity = _presenter.CurrentDocument.Entity;
            if (entity == null)
                return;
            List<EntityAddress> addresses = CustomerAddresses;
            Address address;
            if (index <= 0 || addresses.Count == 0)
            {
                address = new Address { Line1 = entity.Address, PostalCode = entity.PostalCode, City = entity.City, StateOrProvince = entity.State, Country = entity.Country };
                index = 0;
            }
            else
            {
                index = Math.Min(index, addresses.Count);
                address = addresses[index - 1].ToAddress();
            }
            address.Index = index;
            _presenter.SalesManager.SetAddress(address);
            RaisePropertyChanged("Model");
            RaisePropertyChanged(nameof(UnloadPlaceNullAddress));
            RaisePropertyChanged(nameof(UnLoadPlaceNullCountry));
        }

        private void FindCustomerAddress(CommandParameter param)
        {
            Entity entity = _presenter.CurrentDocument.Entity;
            if (entity == null)
                return;
            EntityAddress found = Search.FindEntity<EntityAddress>(new EntityAddressPresenter(entity.KeyId, true, true), null, false, false);
            if (found != null)
                SetCustomerAddress(CustomerAddresses.FindIndex(x => x.Id == found.Id) + 1);
        }

        private void FindCustomerLoadPlaceAddress(CommandParameter param)
        {
            bool fromPlaces = !_presenter.SalesManager.SwapLoadAndUnloadAddress || string.IsNullOrEmpty(_presenter.CurrentDocument.Entity?.Vat);
            Address address = null;
            int index = 0;
            if (fromPlaces)
            {
                LoadUnloadPlaceBE place = Search.FindEntity<LoadUnloadPlaceBE>(new LoadUnloadAddressPresenter(), null, false, false);
                if (place != null)
                {
                    address = place.ToAddress();
                    index = GlobalVars.GlobalListLoadUnloadPlace.IndexOf(place) + 1;
                }
            }
            else
            {
                EntityAddress found = Search.FindEntity<EntityAddress>(new EntityAddressPresenter(_presenter.CurrentDocument.Entity.KeyId, true, true), null, false, false);
                if (found != null)
                {
                    address = found.ToAddress();
                    index = CustomerAddresses.FindIndex(x => x.Id == found.Id) + 1;
                }
            }
            if (address == null)
                return;
            address.Index = index;
            _presenter.SalesManager.SetLoadPlace(address);
            RaiseLoadPlaceProperties();
        }

        /// <summary>
        /// Steps the load (or unload) place through its list by delta: the shared load and unload
        /// places, or the customer's addresses (as the Can... rules of each side choose). Index 0
        /// leaves the place empty (its null address applies).
        /// </summary>
        private void StepLoadPlace(bool loadPlace, int delta)
        {
            ItemTransactionDocument document = _presenter.CurrentDocument;
            Address current = loadPlace ? document.LoadPlace : document.UnloadPlace;
            int index = Math.Max(0, (current?.Index ?? 0) + delta);

            bool swap = _presenter.SalesManager.SwapLoadAndUnloadAddress;
            bool noVat = string.IsNullOrEmpty(document.Entity?.Vat);
            bool fromPlaces = loadPlace ? (!swap || noVat) : (swap || noVat);

            Address address;
            if (index == 0)
            {
                address = new Address();
            }
            else if (fromPlaces && GlobalVars.GlobalListLoadUnloadPlace != null && GlobalVars.GlobalListLoadUnloadPlace.Count > 0)
            {
                index = Math.Min(index, GlobalVars.GlobalListLoadUnloadPlace.Count);
                address = GlobalVars.GlobalListLoadUnloadPlace[index - 1].ToAddress();
            }
            else if (CustomerAddresses.Count > 0)
            {
                index = Math.Min(index, CustomerAddresses.Count);
                address = CustomerAddresses[index - 1].ToAddress();
            }
            else
            {
                return;
            }

            address.Index = index;
            if (loadPlace)
                _presenter.SalesManager.SetLoadPlace(address);
            else
                _presenter.SalesManager.SetUnloadPlace(address);
            RaiseLoadPlaceProperties();
        }

        /// <summary>
        /// Asks the screen for a number for the current line: its price (askingPrice: an item sold
        /// at the price asked for; numericPriceValue) or else its quantity.
        /// </summary>
        public void GetNumericValue(CommandParameter param)
        {
            bool price = param != null && (param.Action == "askingPrice" || param.Action == "numericPriceValue");
            var request = new NumericRequestEventArgs(Language.Translate(price ? 38640 : 38639), string.Empty, price);
            NumericDataRequest?.Invoke(this, request);
            if (request.Cancel)
                return;
            if (price)
                _presenter.SalesManager.DetailManager.SetPrice(request.Value);
            else
                _presenter.SalesManager.DetailManager.SetQuantity(request.Value);
            RaisePropertyChanged("Model");
        }

        /// <summary>A line of the document on this screen holds the item (it may not be deleted meanwhile).</summary>
        public bool ItemInUse(string keyId)
        {
            return _presenter.CurrentDocument != null && _presenter.CurrentDocument.Details.Any(x => x.ItemKeyId == keyId);
        }

        private void RaiseLoadPlaceProperties()
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged(nameof(LoadPlaceNullAddress));
            RaisePropertyChanged(nameof(UnloadPlaceNullAddress));
            RaisePropertyChanged(nameof(LoadPlaceCountry));
            RaisePropertyChanged(nameof(UnLoadPlaceCountry));
        }

        #endregion
    }
}
