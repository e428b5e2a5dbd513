/*
 * Backs the screen for a points-discount document, exposing the current document's fields as
 * bindable properties that read from a PointsDiscountPresenter and write back through its setters.
 * Each change is followed by property-change notifications, and changes raised by the presenter's
 * PointsManager are forwarded with "CurrentDocument" renamed to "Model". Setting the points
 * movement runs the discount calculation against the loaded discount configurations and lets the
 * user trim the movement when points remain. A lazily built menu routes cancel, save, delete,
 * print, preview, import and close to private handlers. Saving, voiding and importing each end by
 * starting a new document.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// View model over PointsDiscountDocument; every bound value is read live from the presenter's
    /// CurrentDocument, so replacing that document is seen by the view once the names are raised
    /// again.
    /// </summary>
    public class PointsDiscountViewModel : ViewModelBase<PointsDiscountDocument>
    {
        #region fields

        /// <summary>
        /// Built on first access of Menu and reused afterwards.
        /// </summary>
        private MenuGroups _menu;
        private PointsDiscountPresenter _presenter;
        /// <summary>
        /// Discount configurations loaded at construction and reloaded after the configuration view
        /// is shown; the PointsMovement setter only calculates when this list has entries.
        /// </summary>
        private List<PointsConfigDiscount> _configDiscountList;
        private List<XConfigDocumentsTypesBE> _documentsTypesList;
        private List<XConfigDocumentsSeriesBE> _documentSeriesList;
        private PointsConfigDiscountPresenter _pointsConfigPresenter;
        /// <summary>
        /// Passed with the "no configuration" warning so the user can open the configuration view
        /// from it.
        /// </summary>
        private DelegateCommand<CommandParameter> _createConfigCommand;
        /// <summary>
        /// Raised once per print run when a layout asks for mail, letting the host supply the
        /// recipient addresses.
        /// </summary>
        public EventHandler<RequestMailSelectionEventArgs> RequestMailSelection;
        #endregion

        #region .ctor

        /// <summary>
        /// The presenter must exist before LoadVars, which reads the series, types and
        /// configuration lists through it.
        /// </summary>
        public PointsDiscountViewModel()
        {
            this._presenter = new PointsDiscountPresenter();
            this._presenter.PointsManager.PropertyChanged +=
                new PropertyChangedEventHandler(PointsManager_PropertyChanged);
            this.LoadVars();
        }

        /// <summary>
        /// Clears the command and the mail-selection handler when the object is finalized.
        /// </summary>
        ~PointsDiscountViewModel()
        {
            this._createConfigCommand = null;
            this.RequestMailSelection = null;
        }
        #endregion

        #region private void methods


        /// <summary>
        /// Maps presenter-side names onto this view model's names, e.g. "CurrentDocument" becomes
        /// "Model"; every occurrence in the name is replaced.
        /// </summary>
        private void PointsManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName.Replace("CurrentDocument", "Model"));
        }
        #endregion

        #region  Properties

        /// <summary>
        /// Setting it raises every bound name, since all of them read from the document the
        /// presenter has just changed.
        /// </summary>
        public int Type
        {
            get { return this._presenter.CurrentDocument.Type; }

            set
            {
                this._presenter.SetType(value);
                this.RaiseProperties();
            }
        }

        public int Series
        {
            get { return this._presenter.CurrentDocument.Series; }

            set
            {
                this._presenter.SetSeries(value);
                this.RaiseProperties();
            }
        }

        /// <summary>
        /// Only when the presenter accepts the number is the edit state reset and the view
        /// refreshed; a rejected number leaves everything as it was.
        /// </summary>
        public int Number
        {
            get { return this._presenter.CurrentDocument.Number; }
            set
            {
                if (this._presenter.SetNumber(value))
                {
                    this.IsBeingEdited = false;
                    this.CheckModelEdition(value);
                    this.RaiseProperties();
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification of its own.
        /// </summary>
        public int SalesManId
        {
            get
            {
                return this._presenter.CurrentDocument.SalesManId;
            }
            set
            {
                this._presenter.SetSalesmanId(value);
            }
        }

        /// <summary>
        /// Setting an account that passes CheckAccountId starts a fresh document but keeps the type
        /// and series the user had chosen; a rejected account shows a warning and leaves the
        /// document untouched.
        /// </summary>
        public string AccountId
        {
            get { return _presenter.CurrentDocument.Account.KeyId; }

            set
            {
                if (this._presenter.PointsManager.CheckAccountId(value))
                {
                    // Captured before the reset so they can be applied to the new document.
                    int type = this._presenter.CurrentDocument.Type;
                    int series = this._presenter.CurrentDocument.Series;

                    this.InitializeNewDocument();

                    // Assigned through the properties so the presenter setters and notifications
                    // run for the new document.
                    this.Type = type;
                    this.Series = series;

                    var account = new Account { KeyId = value };

                    this._presenter.PointsManager.SetAccount(account);

                    RaiseProperties();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(33973), Language.Translate(33974));
                }
            }
        }

        public string ItemKeyId
        {
            get { return this._presenter.CurrentDocument.ItemKeyId; }
            set
            {
                // Model is raised as well because the item change is visible through the whole
                // document.
                this._presenter.SetItemKeyId(value);
                this.RaisePropertyChanged("ItemKeyId");
                this.RaisePropertyChanged("Model");
            }
        }

        public string MaskCurrency
        {
            get
            {
                return GlobalVars.GlobalCurrency.MaskCurrency();
            }
        }

        public string EntityCaption
        {
            get { return Language.Translate(30811); }
        }

        public decimal ItemQuantity
        {
            get { return this._presenter.CurrentDocument.ItemQuantity; }
            set
            {
                this._presenter.SetItemQuantity(value);
                this.RaisePropertyChanged("ItemQuantity");
            }
        }

        /// <summary>
        /// Reads zero when the document has no voucher yet.
        /// </summary>
        public decimal VoucherValue
        {
            get
            {
                if (this._presenter.CurrentDocument.Voucher != null)
                {
                    return this._presenter.CurrentDocument.Voucher.TotalValue;
                }
                return decimal.Zero;
            }

            set
            {
                this._presenter.SetVoucherValue(value);
                this.RaisePropertyChanged("VoucherValue");
            }
        }

        public decimal DocumentValue
        {
            get
            {
                return this._presenter.CurrentDocument.TotalAmount;
            }

            set
            {
                this._presenter.SetTotalAmount(value);
                this.RaisePropertyChanged("DocumentValue");
            }
        }

        /// <summary>
        /// For percentage and value discounts the movement drives the voucher; for other discount
        /// types it is stored without any calculation.
        /// </summary>
        public decimal PointsMovement
        {
            get
            {
                return this._presenter.CurrentDocument.PointsMovement;
            }
            set
            {
                if (this._presenter.CurrentDocument.DiscountType == PointsDiscountType.Percentage ||
                    this._presenter.CurrentDocument.DiscountType == PointsDiscountType.Value)
                {
                    // With no discount configuration there is nothing to calculate against, so the
                    // user is offered the create-configuration command instead.
                    if (this._configDiscountList.Count>0)
                    {
                        _presenter.CurrentDocument.PointsMovement = value;
                        // The movement is assigned first so CalculateDiscount works from it, and
                        // then the points left unused are read back.
                        this._presenter.CalculateDiscount();

                        decimal remaining = this._presenter.PointsManager.GetPointsRemainingValue();

                        // A positive remainder means the entered points exceed what the discount
                        // can use; the user chooses between trimming and clearing.
                        if (remaining > decimal.Zero)
                        {
                            // The message shows the entered movement, the movement minus the
                            // remainder and the voucher total; No is the default answer.
                            var option = MessageDispatcher.Show(
                                string.Format(
                                    Language.Translate(37094),
                                    this._presenter.CurrentDocument.PointsMovement,
                                    this._presenter.CurrentDocument.PointsMovement - remaining,
                                    this._presenter.CurrentDocument.Voucher.TotalValue), 
                                    Language.Translate(37095),
                                    MessageButton.YesNo, 
                                    MessageImage.Warning,
                                    MessageResult.No);

                            if (option == MessageResult.Yes)
                            {
                                // Trims the movement to the used part, e.g. 500 entered with 120
                                // remaining becomes 380.
                                this._presenter.SetPointsMovement(_presenter.CurrentDocument.PointsMovement-remaining);
                            }
                            else
                            {
                                // Declining clears both the voucher value and the movement rather
                                // than keeping a partial discount.
                                this._presenter.SetVoucherValue(decimal.Zero);
                                this._presenter.SetPointsMovement(decimal.Zero);
                            }
                        }
                        // Raised after either answer because both branches can change the voucher
                        // and the document total.
                        this.RaisePropertyChanged("VoucherValue");
                        this.RaisePropertyChanged("DocumentValue");
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(
                            Language.Translate(37095),
                            Language.Translate(37096),
                            Language.Translate(37097),
                            this._createConfigCommand,
                            ViewMessageImage.Warning);
                    }
                }
                else
                {
                    _presenter.CurrentDocument.PointsMovement = value;
                }
                // Raised in every branch, including the no-configuration warning, so the bound
                // field rereads the stored value.
                RaisePropertyChanged("PointsMovement");
            }
        }

        /// <summary>
        /// Builds a numeric mask with one zero per configured quantity decimal, e.g. 3 places gives
        /// "#,###,###,###,##0.000".
        /// </summary>
        public string ItemQuantityDecimalMask
        {
            get
            {
                return string.Format("#,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces));
            }
        }

        /// <summary>
        /// Only switching to a percentage discount recalculates at once; other types wait for the
        /// points movement to be set.
        /// </summary>
        public PointsDiscountType DiscountType
        {
            get
            {
                return this._presenter.CurrentDocument.DiscountType;
            }

            set
            {
                this._presenter.SetDiscountType(value);
                this.RaisePropertyChanged("DiscountType");
                if (this._presenter.CurrentDocument.DiscountType == PointsDiscountType.Percentage)
                {
                    this._presenter.CalculateDiscount();
                    this.RaisePropertyChanged("Model");
                    this.RaisePropertyChanged("VoucherValue");
                    this.RaisePropertyChanged("DocumentValue");
                }
            }
        }

        /// <summary>
        /// A null assignment is ignored, so the list keeps its previous value.
        /// </summary>
        public List<XConfigDocumentsTypesBE> DocumentTypesList
        {
            get { return this._documentsTypesList; }
            set
            {
                if (value != null)
                {
                    this.SetProperty(ref this._documentsTypesList, value, "DocumentsTypesList");
                }
            }
        }

        /// <summary>
        /// As with the types list, null is ignored.
        /// </summary>
        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get { return this._documentSeriesList; }
            set
            {
                if (value != null)
                {
                    this.SetProperty(ref this._documentSeriesList, value, "DocumentSeriesList");
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Searches items through the shared search dialog and sets the item only when one is
        /// found.
        /// </summary>
        public void GetItem(string searchString)
        {
            var item = Search.FindEntity(new ItemPresenter(), null, searchString);

            if (item != null)
            {
                this._presenter.SetItem(item);
            }

            // Raised in either case so the bound field rereads the document's current item even
            // when the search found nothing.
            this.RaisePropertyChanged("ItemKeyId");
            this.RaisePropertyChanged("Model");
        }

        /// <summary>
        /// The salesman is set only when the presenter reports success and returns a user.
        /// </summary>
        public void FindUser(string searchString)
        {
            UserBE saleman;
            if (this._presenter.FindUser(out saleman, searchString) && saleman != null)
            {
                _presenter.PointsManager.SetSalesman(saleman);
            }
        }
        
        #endregion

        /// <summary>
        /// Creates the configuration command and loads the lookup lists; called once from the
        /// constructor after the presenter exists.
        /// </summary>
        private void LoadVars()
        {
            this._createConfigCommand = new DelegateCommand<CommandParameter>(
                "CreateNewPointsConfig",
                ShowPointsConfigView);

            _documentSeriesList = _presenter.GetDocumentSeriesList();
            _pointsConfigPresenter = new PointsConfigDiscountPresenter();
            // Kept on a field-held presenter so ShowPointsConfigView can reload the same list
            // later.
            _configDiscountList = _pointsConfigPresenter.GetEntityList(true);
            _documentsTypesList = _presenter.GetDocumentsTypesList();
        }

        /// <summary>
        /// Goes through the AccountId setter, so the chosen account is validated and a new document
        /// is started with the current type and series.
        /// </summary>
        public void FindEntity(string searchString)
        {
            Entity account;
            if (this._presenter.FindEntity(out account, searchString))
            {
                this.AccountId = account.KeyId;
            }
        }

        /// <summary>
        /// Builds one top group holding four subgroups: options, print, data and close. The preview
        /// button reaches PrintDocument too; there any action other than "print" takes the
        /// view-only branch.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(36987);

            MenuGroup group1 = new MenuGroup("PointsDiscount", Language.Translate(36987));

            //options
            MenuGroup group2 = new MenuGroup("Options", Language.Translate(31100));
            group2.Items.Add(this.CreateMenuButton("cancel", Language.Translate(31101), "cancel", "16x16/cancel.png",
                "32x32/cancel.png", ResetDocument));
            group2.Items.Add(this.CreateMenuButton("save", Language.Translate(31102), "save", "16x16/save.png",
                "32x32/save.png", SaveDocument));
            group2.Items.Add(this.CreateMenuButton("delete", Language.Translate(31103), "delete", "16x16/delete.png",
                "32x32/delete.png", DeleteDocument));

            //print
            MenuGroup group3 = new MenuGroup("Print", Language.Translate(31104));
            group3.Items.Add(this.CreateMenuButton("print", Language.Translate(31105), "print", "16x16/print.png",
                "32x32/print.png", PrintDocument));
            // Appends the shortcut caption for the layout preview command to the preview button.
            group3.Items.Add(this.CreatePrintPreviewButton(this.CreateMenuButton("preview", Language.Translate(31106),
                "preview", "16x16/print_preview.png", "32x32/print_preview.png", PrintDocument)));


            MenuGroup group8 = new MenuGroup("data", Language.Translate(37784));
            group8.Items.Add(this.CreateMenuButton("import", Language.Translate(41347), "import", "16x16/invoice.png", "32x32/invoice.png", ImportData));

            //close
            MenuGroup group9 = new MenuGroup("Close", Language.Translate(31108));
            group9.Items.Add(this.CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png",
                CloseView));

            group1.Items.Add(group2);
            group1.Items.Add(group3);
            group1.Items.Add(group8);
            group1.Items.Add(group9);

            this._menu.Items.Add(group1);
        }

        /// <summary>
        /// Blocks the import with a warning while the active protection is expired; otherwise it
        /// asks the main window to run the import for this presenter.
        /// </summary>
        private void ImportData(CommandParameter parameter)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                        SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }
            
            SwiftImportRequestEventArgs args = new SwiftImportRequestEventArgs(_presenter);
            MainWindowViewModel.OnShowSwiftImportRequest(this, args);
            // A completed import starts a new document; a cancelled one leaves the current
            // document as it was.
            if (!args.Cancel)
            {
                InitializeNewDocument();
            }
        }

        /// <summary>
        /// Loads a found document by setting its number on the presenter, then refreshes the edit
        /// state using the document's Guid.
        /// </summary>
        public void FindDocument(string searchString)
        {
            var document = Search.FindEntity(_presenter, this._presenter.CurrentDocument, searchString);

            if (document != null)
            {
                this._presenter.SetNumber(document.Number);
                this.IsBeingEdited = false;
                this.CheckModelEdition(_presenter.CurrentDocument.Guid);
                this.RaiseProperties();
            }
        }

        /// <summary>
        /// Raises every bound name, with Model last, so the view rereads all fields after the
        /// current document changes.
        /// </summary>
        public void RaiseProperties()
        {
            this.RaisePropertyChanged("Type");
            this.RaisePropertyChanged("Number");
            this.RaisePropertyChanged("Series");
            this.RaisePropertyChanged("AccountId");
            this.RaisePropertyChanged("SalesManId");
            this.RaisePropertyChanged("ItemKeyId");
            this.RaisePropertyChanged("DiscountType");
            this.RaisePropertyChanged("VoucherValue");
            this.RaisePropertyChanged("ItemQuantity");
            this.RaisePropertyChanged("DocumentValue");
            this.RaisePropertyChanged("PointsMovement");
            this.RaisePropertyChanged("SelectedVoucher");
            this.RaisePropertyChanged("ItemQuantityDecimalMask");
            this.RaisePropertyChanged("Model");
        }

        /// <summary>
        /// Opens the customer view only for a document whose entity has a non-empty key.
        /// </summary>
        public void EditCustomerInfo()
        {
            if (this._presenter.PointsManager.CurrentDocument.Entity != null && this._presenter.PointsManager.CurrentDocument.Entity.KeyId != null && this._presenter.PointsManager.CurrentDocument.Entity.KeyId != "")
            {
                CustomerViewModel viewModel = new CustomerViewModel();
                // Links this AccountId to the customer view model's KeyId before the view is
                // shown.
                this.LinkTo(viewModel, "AccountId", "KeyId", false);
                Views.ShowEntityView(viewModel, this._presenter.PointsManager.CurrentDocument.Entity);
            }
        }

        /// <summary>
        /// Every rule is checked without stopping at the first failure, so each broken rule shows
        /// its own warning before false is returned.
        /// </summary>
        private bool CanSaveDocument()
        {
            bool val = true;
            // Only the calendar date is compared, so a document created on the series' initial
            // date passes whatever its time; one day earlier fails.
            if (_presenter.CurrentDocument.CreateDate.Date < _presenter.CurrentDocument.SeriesEntity.InitialDate.Date)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(45784));
                val = false;
            }
            // A final date of DateTime.MinValue means the series has no end date and this check is
            // skipped.
            if (_presenter.CurrentDocument.SeriesEntity.FinalDate != DateTime.MinValue)
            {
                if (_presenter.CurrentDocument.CreateDate.Date > _presenter.CurrentDocument.SeriesEntity.FinalDate.Date)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(45785));
                    val = false;
                }
            }
            if (_presenter.CurrentDocument.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(33873));
                val = false;
            }
            // Documents in a series whose billing source is SourceBilling.Z cannot be saved here.
            if (_presenter.CurrentDocument.SeriesEntity.SourceBilling == (int)SourceBilling.Z)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(38870));
                val = false;
            }
            return val;
        }

        /// <summary>
        /// Asks the presenter for a new document and raises every property so the view shows it.
        /// </summary>
        private void InitializeNewDocument()
        {
            this._presenter.InitializeNewDocument();
            this.RaiseProperties();
        }

        public void SetDocument(PointsDiscountDocument document)
        {
            this._presenter.SetDocument(document);
        }

        /// <summary>
        /// Mutates the given button's caption and returns the same instance.
        /// </summary>
        private MenuButton CreatePrintPreviewButton(MenuButton button)
        {
            button.Caption += Utils.Utils.GetCommandShortcutCaption(WindowTypes.None, "PreviewLayout");
            return button;
        }

        private void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest();
        }

        /// <summary>
        /// Runs Calculate, then Validate, then Save; each step runs only when the previous one
        /// passed, and a failed check simply returns without starting a new document.
        /// </summary>
        public void SaveDocument(CommandParameter param)
        {
            try
            {
                if (this.CanSaveDocument())
                {
                    this._presenter.PointsManager.Calculate();

                    if (this._presenter.PointsManager.Validate())
                    {
                        if (this._presenter.PointsManager.Save())
                        {
                            // After a save the user is asked whether to print, with Yes as the
                            // default.
                            var response = MessageDispatcher.Show(Language.Translate(34072), Language.Translate(34073),
                                MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);

                            if (response == MessageResult.Yes)
                            {
                                // Marked not new because the print path refuses new documents.
                                this._presenter.PointsManager.CurrentDocument.IsNew = false;
                                PrintDocument(new CommandParameter("print"));
                            }

                            // Captured before the reset, which replaces the current document, so
                            // the update notification carries the saved entity.
                            var savedEntity = this._presenter.PointsManager.CurrentDocument.Entity;
                            this.InitializeNewDocument();
                            DataOperationsManager.OnUpdate(savedEntity);
                        }
                    }
                }
            }
            catch (LicenseMismatchException)
            {
                MessageDispatcher.ShowWin8Style(Language.Translate(34074),
                    Language.Translate(34075), MessageButton.OK,
                    MessageImage.Warning, MessageResult.OK);
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.Message);
            }
        }

        private void ResetDocument(CommandParameter param)
        {
            this.InitializeNewDocument();
        }

        /// <summary>
        /// Prints, mails, exports or previews the current document; the print action requires a
        /// saved document and asks the main window for layout options, while any other action
        /// builds a single view-only option.
        /// </summary>
        private void PrintDocument(CommandParameter param)
        {
            PrintLayoutOptsRequestEventArgs requestOpts = null;
            LayoutPresenter presenter = new LayoutPresenter();
            List<string> mailAuxLst = null;
            bool mailRequested = false;

            if (param.Action == "print")
            {
                if (_presenter.CurrentDocument.IsNew)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33799), Language.Translate(33800));
                    return;
                }
                requestOpts = MainWindowViewModel.OnPrintLayoutOptsRequest(ModelType, _presenter.CurrentDocument, this); 
            }
            else
            {
                // Preview builds its own handled option from the document type's instances and
                // report layout.
                requestOpts = new PrintLayoutOptsRequestEventArgs(this.ModelType.GetLayoutPath());
                requestOpts.Handled = true;
                requestOpts.PrintLayoutOpts = new List<PrintLayoutOpt>();
                Guid guid;
                PrintLayoutOpt printOpt = new PrintLayoutOpt(
                   _presenter.CurrentDocument.TypeEntity.Instances,
                    null,
                    null,
                    true,
                    false,
                    false,
                    null);
                // A parsable, non-empty layout Guid selects that layout; an unparsable or empty
                // value falls back to the default layout for PointsDiscountDocument.
                if (Guid.TryParse(_presenter.CurrentDocument.TypeEntity.ReportLayout,out guid))
                {
                    if(guid!=Guid.Empty)
                        printOpt.Layout = presenter.GetLayout(guid);
                    else
                        printOpt.Layout = presenter.GetLayout(typeof(PointsDiscountDocument));
                }
                else
                    printOpt.Layout = presenter.GetLayout(typeof(PointsDiscountDocument));
                requestOpts.PrintLayoutOpts.Add(printOpt);
            }
            // Unhandled options mean the layout request was not completed, so nothing is printed.
            if (!requestOpts.Handled)
            {
                return;
            }

            // The entity is restored after the loop, on success and on failure alike, so changes
            // made to it while printing or emailing don't stay on the document.
            var originalEntity = _presenter.CurrentDocument.Entity;
            try
            {
                List<MessageOption> printVoucherOptions = null;
                MessageOption messageOption = null;
                // With a voucher the user picks what to print; reading the checks below, option 0
                // prints the document, option 1 the voucher and option 2 both, which is the
                // default. Closing the dialog cancels the whole run, including previews.
                if (_presenter.CurrentDocument.Voucher != null)
                {
                    printVoucherOptions = new List<MessageOption>();
                    printVoucherOptions.Add(new MessageOption(Language.Translate(32242)));
                    printVoucherOptions.Add(new MessageOption(Language.Translate(42276)));
                    printVoucherOptions.Add(new MessageOption(Language.Translate(39848)));
                    messageOption = MessageDispatcher.ShowOptionsMessage(true, Language.Translate(41544),
                        Language.Translate(42275), string.Empty,
                        printVoucherOptions, printVoucherOptions[2]);
                    if (messageOption==null)
                    {
                        return;
                    }
                }

                for (int i = 0; i < requestOpts.PrintLayoutOpts.Count; i++)
                {
                    var layout = requestOpts.PrintLayoutOpts[i].Layout;

                    PrintingSetting setting = requestOpts.PrintLayoutOpts[i].ToSettings();
                    
                    if (param.Action == "print")
                    {
                        // Layouts without content are filled first; the local copy is needed
                        // because the property cannot be passed by ref.
                        if (requestOpts.PrintLayoutOpts[i].Layout.Content == null)
                        {
                            var layoutAux = requestOpts.PrintLayoutOpts[i].Layout;
                            presenter.FillContent(ref layoutAux);
                            requestOpts.PrintLayoutOpts[i].Layout = layoutAux;
                        }

                        if (requestOpts.PrintLayoutOpts[i].PrintToPrinter)
                        {
                            setting.PrintMode = PrintingMode.Bitmap;
                            // Without a voucher both values are null and the document is printed;
                            // otherwise it is printed for options 0 and 2.
                            if(printVoucherOptions==null && messageOption==null || printVoucherOptions != null && messageOption!=null && (messageOption == printVoucherOptions[0] || messageOption == printVoucherOptions[2]))
                            {
                                PrintEngine.Print<PointsDiscountDocument>(_presenter.CurrentDocument, layout, setting);
                            }
                            // Prints the voucher for options 1 and 2 using its default layout,
                            // loading the content first when it is missing.
                            if(printVoucherOptions == null && messageOption == null || printVoucherOptions != null && messageOption != null && (messageOption == printVoucherOptions[1] || messageOption == printVoucherOptions[2]))
                            {
                                if (_presenter.CurrentDocument.Voucher != null)
                                {
                                    var l = presenter.GetDefaultLayout(typeof(Voucher).GetLayoutPath());
                                    if (l.Content == null)
                                    {
                                        presenter.FillContent(ref l);
                                    }
                                    PrintEngine.Print(_presenter.CurrentDocument.Voucher, l, setting);
                                }
                            }
                        }

                        if (requestOpts.PrintLayoutOpts[i].SendToMail || requestOpts.PrintLayoutOpts[i].PrintToPdf)
                        {
                            // Mail recipients are requested at most once per run, however many
                            // layouts ask for mail; an unhandled request yields an empty list.
                            if (requestOpts.PrintLayoutOpts[i].SendToMail && !mailRequested && RequestMailSelection != null)
                            {
                                var args = new RequestMailSelectionEventArgs(_presenter.CurrentDocument.Entity);
                                RequestMailSelection(this, args);
                                if (args.Handled)
                                {
                                    mailAuxLst = args.ListMailSelection;
                                }
                                else
                                {
                                    mailAuxLst = new List<string>();
                                }
                                mailRequested = true;
                            }
                            _presenter.CurrentDocument.EmailOrExportDocument(
                                requestOpts.PrintLayoutOpts[i], this, listEmailsToSend: mailAuxLst);
                        }
                    }
                    else
                    {
                        // Non-print actions only display the document and ignore the mail, PDF and
                        // voucher choices.
                        setting.PrintMode = PrintingMode.ViewOnly;
                        PrintEngine.Print(_presenter.CurrentDocument, layout, setting);
                    }
                }
                mailRequested = false;
                _presenter.CurrentDocument.Entity = originalEntity;
            }
            catch (Exception ex)
            {
                _presenter.CurrentDocument.Entity = originalEntity;
                string message1 = Language.Translate(30393);
                MessageDispatcher.Show(message1 + ": " + ex.Message, message1, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                return;
            }
        }

        /// <summary>
        /// Refuses new or already deleted documents; otherwise asks for confirmation with Yes as
        /// the default.
        /// </summary>
        private void DeleteDocument(CommandParameter param)
        {
            if (_presenter.CurrentDocument.IsNew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34076),
                    Language.Translate(34077));
            }
            else if (_presenter.CurrentDocument.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34076),
                    Language.Translate(34078));
            }
            else
            {
                var response = MessageDispatcher.Show(Language.Translate(37065), Language.Translate(37066),
                    MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);

                if (response == MessageResult.Yes)
                {
                    // The reason from the presenter is stored on the document before Void runs.
                    var reason = this._presenter.OnDocumentStatusReasonRequest();

                    this._presenter.PointsManager.CurrentDocument.StatusReason = reason;
                    try
                    {
                        // A new document is started only when Void reports success; an exception
                        // shows its message and keeps the current document.
                        if(this._presenter.PointsManager.Void())
                        {
                            this.InitializeNewDocument();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34080), ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the main window's configuration-view request if anything subscribes, then reloads
        /// the configuration list so the PointsMovement setter sees configurations created there.
        /// </summary>
        private void ShowPointsConfigView(CommandParameter param)
        {
            if(MainWindowViewModel.ShowPointsConfigDiscountViewRequest != null)
                MainWindowViewModel.ShowPointsConfigDiscountViewRequest(this, EventArgs.Empty);
            _configDiscountList = _pointsConfigPresenter.GetEntityList(true);
        }

        #region override methods

        public override string Title
        {
            get
            {
                return Language.Translate(37067);
            }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(PointsDiscountDocument);
            }
        }

        /// <summary>
        /// Built on first read and cached in _menu.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (this._menu == null)
                    CreateMenu();
                return this._menu;
            }
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        public override PresenterBase BasePresenter
        {
            get { return this._presenter; }
        }

        /// <summary>
        /// Always the presenter's current document, so it follows every replacement the presenter
        /// makes.
        /// </summary>
        public override PointsDiscountDocument Model
        {
            get { return this._presenter.CurrentDocument; }
        }

        public override PresenterBase<PointsDiscountDocument> Presenter
        {
            get { return this._presenter; }
        }

        /// <summary>
        /// Commands from this view model are never disabled here.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion
    }
}
