/*
 * Drives the service order editing screen: it loads, creates and navigates service orders through
 * ServiceOrderPresenter, and exposes their fields as bindable properties. The constructor captures
 * the base menu and inserts option, lock and barcode-search groups, then loads lookup lists,
 * accessories, columns and the digital archive link before creating a default model. Moving to
 * another order goes through the Number setter or BarcodeSearch, which replace _serviceOrder and
 * then refresh issued documents, accessories, the selected detail, the barcode and raised
 * properties. Equipment brand and model lists are shared with loaded orders through entries
 * flagged Temporary, which are removed again on each navigation.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ServiceOrderViewModel : EntityViewModel<ServiceOrder>, IDataErrorInfo
    {
        #region Fields

        private const int MAX_SERVICE_ORDER_COUNT = 100;
        
        /// <summary>
        /// Holds base.Menu captured at construction; the Menu override returns this instance, so
        /// every group inserted later lands in the same menu tree.
        /// </summary>
        private MenuGroups _menu;
        /// <summary>
        /// The single group whose one button is swapped between lock and unlock to match the
        /// current order's Closed state.
        /// </summary>
        private MenuGroup _lockUnlockGroup;
        
        private DigitalArchiveViewModel _digitalArquiveViewModel;
        private ConfigProvider _configProvider = new ConfigProvider();
        private SimpleObjectProvider<Accessory> _accessoryProvider = new SimpleObjectProvider<Accessory>();

        private ServiceOrder _serviceOrder;
        private ServiceOrderPresenter _presenter;
        private LayoutProvider _layoutProvider;
        private EquipmentModelPresenter _equipPresenter;
        private ConfigProvider _serviceOrderConfigProvider;
        
        private List<Accessory> _commonAccessories;
        private List<Accessory> _equipmentTypeAccessories;
        
        private ServiceOrderConfigurationData _serviceOrderConfig;
        /// <summary>
        /// True while the current order was built in memory by the Number setter and not read from
        /// the presenter.
        /// </summary>
        private bool _isnew;
        /// <summary>
        /// For loaded orders this is true only when their equipment has Id 0.
        /// </summary>
        private bool _canEditEquipment = true;
        /// <summary>
        /// Cleared whenever a new order is assigned through the ServiceOrder property.
        /// </summary>
        private bool _isModel;
        /// <summary>
        /// Holds the saved expanded state of the entity and equipment panels, read by the
        /// constructor into the two flags below, which default to expanded.
        /// </summary>
        private SATExpandersConfig _satExpanderConfig = new SATExpandersConfig();
        private bool _isExpandedEntityInfo = true;
        private bool _isExpandedEquipmentInfo = true;
        
        private EntityContract _entityContract;
        private decimal _priceTotalComponents;

        private ServiceOrderDetail _detail;
        private ObservableCollection<Column> _tableViewColumns;
        private List<XConfigDocumentsSeriesBE> _documentsSeriesList;
        private ObservableCollection<SalesDocument> _issuedDocuments = new ObservableCollection<SalesDocument>();
        private Dictionary<string, string> _countries;
        private string _serviceOrderBarcodeSearch;
        private string _barcode;
        private double _accessoryDescriptionWidth;

        private RMA _selectedRma;
        private ObservableCollection<Column> _rmaColumns;

        private Intervention _selectedIntervention;
        private ObservableCollection<Column> _pitColumns;

        private List<Layout> _layouts;

        private List<ServiceOrderState> _serviceOrderStatesList;
        private List<ServiceOrderPriority> _serviceOrderPriorityList;
        /// <summary>
        /// Brand and model lists may hold entries flagged Temporary, added so a loaded order's
        /// brand or model can be shown even when the lists lack it.
        /// </summary>
        private ObservableCollection<EquipmentBrand> _equipmentBrandList;
        private ObservableCollection<EquipmentModel> _equipmentModelList;
        private List<EquipmentType> _equipmentTypeList;
        private List<AssistanceType> _assistanceTypeList;
        private ObservableCollection<Column> _issuedDocumentsColumns;
        private SalesDocument _selectedDocument;

        #endregion

        #region Events

        /// <summary>
        /// Events through which the view model asks the view for input or tells it to refresh.
        /// </summary>
        public event EventHandler<StatusChangeEventArgs> RequestStatusChangeReason;
        public event EventHandler<RequestMailSelectionEventArgs> RequestMailSelection;
        public event EventHandler UpdateCurrentDetail;
        public event EventHandler RefreshIsDocumentCanceled;
        public event EventHandler RequestPrintLabels;
        public event EventHandler UpdateSourceBindings;
        public event EventHandler InterventionEditRequest;
        public event EventHandler AfterPrint;

        #endregion
        
        #region Constructors
        /// <summary>
        /// Order matters here: the base menu is captured before any group is inserted, the options
        /// group goes in at index 1, the lock group at 2 and the search group at 4, so each insert
        /// depends on the items already placed.
        /// </summary>
        public ServiceOrderViewModel()
        {
            _serviceOrder = new ServiceOrder();
            _presenter = new ServiceOrderPresenter();
            // The series list comes from the presenter here, while the guid constructor takes the
            // global series list.
            _documentsSeriesList = _presenter.GetDocumentsSeriesList();
            _countries = Localization.GetISO31661Alpha2();
            _menu = base.Menu;
            _serviceOrderConfig = new ServiceOrderConfigurationData();
            _serviceOrderConfigProvider = new ConfigProvider();
            _serviceOrderConfigProvider.Get(_serviceOrderConfig);
            _equipPresenter = new EquipmentModelPresenter();
            _entityContractPresenter = new EntityContractPresenter(false);
            // Panel expansion defaults to true and is overwritten only when the expander config is
            // present.
            _configProvider.Get(_satExpanderConfig);
            if (_satExpanderConfig != null)
            {
                _isExpandedEntityInfo = _satExpanderConfig.IsExpandedEntityInfo;
                _isExpandedEquipmentInfo = _satExpanderConfig.IsExpandedEquipmentInfo;
            }
            ((MenuGroup) Menu.Items[0].Items[0]).Items.Add(CreateMenuButton("duplicate", Language.Translate(42357), "duplicate", "16x16/clip_copy.png", "32x32/clip_copy.png", DuplicateItem));

            //Quotes and invoices
            BuildOptionsMenu();

            _lockUnlockGroup = new MenuGroup("LockGroup", "Fechar");
            _lockUnlockGroup.Items.Add(CreateMenuButton("lockSO", Language.Translate(42629), "lock", "16x16/document-lock.png", "32x32/document-lock.png", LockServiceOrder));
            Menu.Items[0].Items.Insert(2, _lockUnlockGroup);
              
            _layoutProvider = new LayoutProvider();
            // The layout list is filled before BuildPrintMenu runs.
            _layouts = _layoutProvider.GetLayoutsForPath(Utils.Extensions.GetLayoutPath(typeof(ServiceOrder)), false, true, true, true, true);    
            BuildPrintMenu();

            //Search bar code
            MenuGroup searcheBarCodehGroup = new MenuGroup("SearchGroup", Language.Translate(40182));
            searcheBarCodehGroup.Items.Add(CreateSearchMenuButton("barcodeSearch", Language.Translate(42632), "barcodeSearch", "16x16/barcode.png", "32x32/barcode.png", 0, new BindingOperation(this, "ServiceOrderBarcodeSearch"), BarcodeSearch, Language.Translate(42633)));
            Menu.Items[0].Items.Insert(4, searcheBarCodehGroup);

            //ViewModel Driven
            LoadLists();
            LoadAccessories(false);
            GetRmaColumns();           
            SetDigitalArquiveViewModel();
            LoadIssuedDocumentsColumns();
            Initialize(this);

            NewDefaultModel();

        }//END constructor

        /// <summary>
        /// Clears the event delegates when the object is finalized.
        /// </summary>
        ~ServiceOrderViewModel()
        {
            RequestStatusChangeReason = null;
            RequestMailSelection = null;
            UpdateCurrentDetail = null;
            RefreshIsDocumentCanceled = null;
            RequestPrintLabels = null;
            UpdateSourceBindings = null;
            AfterPrint = null;
        }//END deconstructor
        
        /// <summary>
        /// Builds a split button of quote documents and one of invoice documents from the global
        /// document type configuration, and inserts them as a group at index 1 of the first menu
        /// tab.
        /// </summary>
        private void BuildOptionsMenu()
        {
             MenuGroup optionsGroup = new MenuGroup("optionGroup", Language.Translate(40873));      
             // Counts only active types, so button keys run IssueQuote0, IssueQuote1 and so on
             // with no gaps; each button carries the type's KeyId as its action.
             var ordemQuote = 0;
             SplitMenuButton quotes = CreateSplitMenuButton("IssueQuote", Language.Translate(42637), "16x16/invoice.png", "32x32/invoice.png", new List<MenuButton>());
             var natureQuote = GlobalVars.GlobalListDocumentTypes2.FirstOrDefault(x => x.KeyId == GlobalConsts.DOC_NATURE_ORCAMENTO).DocumentNatures.FirstOrDefault(d => d.RecapType == DocumentRecapType.InternalDocuments);

             // Quote buttons come from document types in group "DocumentStageOpen"; inactive types
             // are skipped.
             foreach (XConfigDocumentsTypesBE StaticDocument in GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.Group == "DocumentStageOpen").ToList())
             {
                 if (StaticDocument.Inactive == false)
                 {
                     quotes.Items.Add(CreateMenuButton("IssueQuote" + ordemQuote, StaticDocument.Description, StaticDocument.KeyId, "16x16/invoice.png", "32x32/invoice.png", IssueQuote));
                     ordemQuote++;
                 }
             }
            optionsGroup.Items.Add(quotes);                      

             //Invoice
            var ordemInvoice = 0;
            SplitMenuButton invoice = CreateSplitMenuButton("IssueInvoice", Language.Translate(42638), "16x16/invoice.png", "32x32/invoice.png", new List<MenuButton>());
            var documenType = GlobalVars.GlobalListDocumentTypes2.FirstOrDefault(x => x.KeyId == GlobalConsts.DOC_RECAP_TYPE_SAL);
            var natureInv1 = documenType.DocumentNatures.FirstOrDefault(d => d.IsInvoiceSheet == true);
            var natureInv2 = documenType.DocumentNatures.FirstOrDefault(d => d.RecapType == DocumentRecapType.ProFormaIntrastat);
            var natureInv3 = documenType.DocumentNatures.FirstOrDefault(d => d.RecapType == DocumentRecapType.InvoiceReceipts);
            // Invoice buttons come from types in group "DocumentStageProcessed" or
            // "DocumentStageConference".
            foreach (XConfigDocumentsTypesBE StaticDocument in GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.Group == "DocumentStageProcessed" || x.Group == "DocumentStageConference").ToList())
            {
                if (StaticDocument.Inactive == false)
                {
                    invoice.Items.Add(CreateMenuButton("IssueInvoice" + ordemInvoice, StaticDocument.Description, StaticDocument.KeyId, "16x16/invoice.png", "32x32/invoice.png", IssueInvoice));
                    ordemInvoice++;
                }
            }
            optionsGroup.Items.Add(invoice);
            
            Menu.Items[0].Items.Insert(1, optionsGroup);
        }
        

        /// <summary>
        /// Both quote and invoice buttons pass the document type KeyId stored as the button action
        /// to IssueDocument; a null parameter or action does nothing.
        /// </summary>
        private void IssueQuote(CommandParameter obj)
        {
            if (obj != null && obj.Action != null)
                IssueDocument(obj.Action);
        }

        private void IssueInvoice(CommandParameter obj)
        {
            if (obj != null && obj.Action != null)
                IssueDocument(obj.Action);
        }//END Issue Invoice


        /// <summary>
        /// Bound to the search box of the barcode menu button; BarcodeSearch clears it after each
        /// search.
        /// </summary>
        public string ServiceOrderBarcodeSearch
        {
            get { return _serviceOrderBarcodeSearch; }
            set { _serviceOrderBarcodeSearch = value; RaisePropertyChanged(nameof(ServiceOrderBarcodeSearch)); }
        }//END ServiceOrderBarcodeSearch
        
        /// <summary>
        /// Only codes starting with "3" are searched; the digits after the first give the series
        /// suffix and the order number, and the box is cleared whether or not an order is found.
        /// </summary>
        private void BarcodeSearch(CommandParameter obj)
       {
           if (!string.IsNullOrEmpty(_serviceOrderBarcodeSearch))
           {
               if (_serviceOrderBarcodeSearch.StartsWith("3"))
               {
                   string barcodeSerie = "0";
                   string barcodeNumber = "0";
                   // An 8-digit code gives a 2-digit series and a 4-digit number, and a 13-digit
                   // code gives 4 and 7; the last digit is not read. Example: "31200457" gives
                   // series "12" and number "0045", parsed as 45.
                   if (_serviceOrderBarcodeSearch.Length == 8)
                   {
                       barcodeSerie = _serviceOrderBarcodeSearch.Substring(1, 2);
                       barcodeNumber = _serviceOrderBarcodeSearch.Substring(3, 4);
                   }
                   else if (_serviceOrderBarcodeSearch.Length == 13)
                   {
                       barcodeSerie = _serviceOrderBarcodeSearch.Substring(1, 4);
                       barcodeNumber = _serviceOrderBarcodeSearch.Substring(5, 7);
                   }
                   int number;
                   // Each series id is padded to five digits and matched by suffix, taking the
                   // first hit: for "12", id 12 gives "00012" and matches, and so would id 112.
                   XConfigDocumentsSeriesBE documentserie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => string.Format("{0:00000}", x.Id).EndsWith(barcodeSerie));
                   if (documentserie != null && int.TryParse(barcodeNumber, out number))
                   {
                       ServiceOrder so = _presenter.Get(documentserie.Id, number);
                       // Navigation happens only when the order exists and CanCloseRecord allows
                       // leaving the current record.
                       if (so != null && CanCloseRecord())
                       {
                           // Assigning through the property also updates the presenter's series
                           // and raises the bound properties.
                           ServiceOrder = so;
                           _isnew = false;
                           LoadIssuedDocuments();
                           GenerateNewBarcode();
                           SelectNewDetail();
                           RaiseProperties();
                       }
                   }
               }
               //Clear the textbox
               ServiceOrderBarcodeSearch = null;
           }
       }//END BarcodeSearch
        
        /// <summary>
        /// Opens an existing order by its guid, so no default model is created; the lock and search
        /// groups are appended at the end of the first menu tab instead of inserted at fixed
        /// positions.
        /// </summary>
        public ServiceOrderViewModel(Guid serviceOrderGuid)
        {
            _presenter = new ServiceOrderPresenter();
            _serviceOrder = _presenter.Get(serviceOrderGuid);
            _documentsSeriesList = GlobalVars.GlobalListXConfigDocumentsSeries;
            _countries = Localization.GetISO31661Alpha2();
            _menu = base.Menu;
            _serviceOrderConfig = new ServiceOrderConfigurationData();
            _serviceOrderConfigProvider = new ConfigProvider();
            _serviceOrderConfigProvider.Get(_serviceOrderConfig);
            
            LoadLists();
            
            _lockUnlockGroup = new MenuGroup("LockGroup", Language.Translate(38713));
            _lockUnlockGroup.Items.Add(CreateMenuButton("lockSO", Language.Translate(42641), "lock", "16x16/document-lock.png", "32x32/document-lock.png", LockServiceOrder));
            Menu.Items[0].Items.Add(_lockUnlockGroup);

            _layoutProvider = new LayoutProvider();
            // Takes layouts by entity type rather than by layout path as the default constructor
            // does.
            _layouts = _layoutProvider.GetAll(typeof(ServiceOrder), true, false, false);
            BuildPrintMenu();

            //Search bar code
            MenuGroup searcheBarCodehGroup = new MenuGroup("SearchGroup", Language.Translate(40182));
            searcheBarCodehGroup.Items.Add(CreateSearchMenuButton("barcodeSearch", Language.Translate(42642), "barcodeSearch", "16x16/barcode.png", "32x32/barcode.png", 0, new BindingOperation(this, "ServiceOrderBarcodeSearch"), BarcodeSearch, Language.Translate(45103)));
            Menu.Items[0].Items.Add(searcheBarCodehGroup);
            
            LoadAccessories(false);
            GetRmaColumns();
            SetDigitalArquiveViewModel();
            LoadIssuedDocumentsColumns();
        }
        
        #endregion
        #region Properties
        public DigitalArchiveViewModel DigitalArchiveViewModel
        {
            get
            {
                return _digitalArquiveViewModel;
            }
        }
        /// <summary>
        /// Creates the digital archive view model for service orders and links it to this one by
        /// property-name pairs, so the archive follows the current order, its new state, saves and
        /// the stamp state.
        /// </summary>
        private void SetDigitalArquiveViewModel()
        {
            _digitalArquiveViewModel = new DigitalArchiveViewModel(typeof(ServiceOrder), true);
            LinkTo(_digitalArquiveViewModel, "ModelDigitalArchive", "CurrentEntity", false);
            LinkTo(_digitalArquiveViewModel, "IsNew", "IsNewEntityEditable", false);
            LinkTo(_digitalArquiveViewModel, "Saved", "Saved", false);
            LinkTo(_digitalArquiveViewModel, "ShowStamp", "Editable", false);
        }
        public override MenuGroups Menu
        {
            get
            {
                return _menu;
            }
        }
        public ServiceOrder ServiceOrder
        {
            get
            {
                return _serviceOrder;
            }
            // Keeps the presenter's SerieId in step with the assigned order, so later next-number
            // and Get calls use its series; ModelDigitalArchive is raised so the archive picks up
            // the new order.
            set
            {
                _serviceOrder = value;
                if (_serviceOrder != null)
                {
                    _presenter.SerieId = _serviceOrder.SerieId;
                }
                if (_isModel)
                {
                    _isModel = false;
                }
                RaisePropertyChanged("ServiceOrder");
                RaisePropertyChanged("ServiceOrderStatusKeyId");
                RaisePropertyChanged("ModelDigitalArchive");
            }
        }
        /// <summary>
        /// Builds a new archive entity on each read from the current order's guid and document
        /// identifier.
        /// </summary>
        public DigitalArchiveEntity ModelDigitalArchive
        {
            get
            {
                return new DigitalArchiveEntity
                {
                    KeyId = _serviceOrder.Guid.ToString(),
                    Description = _serviceOrder.DocIdentifier
                };
            }
        }

        public string EquipmentDescription { get; set; }

        public Equipment Equipment
        {
            get
            {
                return _serviceOrder.Equipment;
            }
            // Raises the brand and model key properties too, since they are read through the
            // equipment, and reloads accessories for it.
            set
            {
                _serviceOrder.Equipment = value;
                RaisePropertyChanged("Equipment");
                RaisePropertyChanged("CanEditEquipment");
                RaisePropertyChanged("CurrentEquipmentBrandKeyId");
                RaisePropertyChanged("CurrentEquipmentModelKeyId");
                LoadAccessories(true);
            }
        }
        
        public string EquipmentTypeKeyId
        {
            get
            {
                return _serviceOrder.Equipment.Type.KeyId;
            }
            // An unknown key leaves the type unchanged; a match also reloads accessories for the
            // new type.
            set
            {
                EquipmentType equipmentType = _equipmentTypeList.FirstOrDefault(x => x.KeyId == value);
                if (equipmentType != null)
                {
                    _serviceOrder.Equipment.Type = equipmentType;
                    LoadAccessories(true);
                }
            }
        }

        public int SerieId
        {
            get
            {
                return _serviceOrder.SerieId;
            }
            // Selecting a series starts a new order in it at the presenter's next free number.
            set
            {
                int nextFreeNumber = _presenter.GetNextFreeNumber(value);
                NewServiceOrder(value, nextFreeNumber);
            }
        }

        public int Number
        {
            get
            {
                return _serviceOrder.Number;
            }
            // Central navigation: a value of 0 or less, or a refused CanCloseRecord, leaves
            // everything as is, and any exception is shown as a message instead of being thrown.
            set
            {
                try
                {
                    if (value <= 0)
                        return;
                    if (!CanCloseRecord())
                        return;                    
                    int number = value;
                    int newSerie = _serviceOrder.SerieId;
                    _presenter.SerieId = newSerie;
                    int nextFreeNumber = _presenter.GetNextFreeNumber(newSerie);
                    ServiceOrder serviceOrder = null;
                    // With numeration intervals allowed, a number past the next free one becomes
                    // the new order's number; otherwise it is pulled back. Example with next free
                    // 10 and value 12: intervals give a new order 12, otherwise a new order 10.
                    if (number > nextFreeNumber)
                    {
                        if (_serviceOrderConfig.AllowNumerationIntervals)
                        {
                            nextFreeNumber = number;
                        }
                        else
                        {
                            number = nextFreeNumber;
                        }
                    }
                    // After the adjustment above, the number is never above nextFreeNumber here.
                    if (number <= nextFreeNumber)
                    {
                        // Removes the Temporary brand and model entries added for the previously
                        // shown order, walking backwards so removals do not shift unvisited
                        // indexes.
                        for (int i = _equipmentModelList.Count - 1; i >= 0 && i < _equipmentModelList.Count; i--)
                        {
                            if (_equipmentModelList[i].Temporary)
                                _equipmentModelList.Remove(_equipmentModelList[i]);
                        }
                        for (int i = _equipmentBrandList.Count - 1; i >= 0 && i < _equipmentBrandList.Count; i--)
                        {
                            if (_equipmentBrandList[i].Temporary)
                                _equipmentBrandList.Remove(_equipmentBrandList[i]);
                        }
                        // Only numbers below the next free one can name a stored order; if none is
                        // found, for example value 5 with no order 5, a new order is built with
                        // the next free number instead.
                        if (number < nextFreeNumber)
                        {
                            serviceOrder = _presenter.Get(_serviceOrder.SerieId, number);
                        }

                        if (serviceOrder == null)
                        {
                            number = nextFreeNumber;

                            serviceOrder = new ServiceOrder();
                            serviceOrder.Guid = Guid.NewGuid();
                            serviceOrder.SerieId = newSerie;
                            serviceOrder.Number = number;
                            serviceOrder.CreationDate = DateTime.Now;
                            serviceOrder.DeliveryForecast = DateTime.Now;
                            serviceOrder.User = SystemSettings.CurrentUser;
                            // A new order takes the first entry of the state and priority lists,
                            // when they are not empty.
                            if (_serviceOrderStatesList.Count > 0)
                                serviceOrder.Status = _serviceOrderStatesList[0];
                            if (_serviceOrderPriorityList.Count > 0)
                                serviceOrder.Priority = _serviceOrderPriorityList[0];
                            _isnew = true;
                            _canEditEquipment = true;
                            // A new order always starts unlocked, so the group gets the lock
                            // button.
                            _lockUnlockGroup.Items.Clear();
                            _lockUnlockGroup.Items.Add(CreateMenuButton("lockSO", Language.Translate(42641), "lock", "16x16/document-lock.png", "32x32/document-lock.png", LockServiceOrder));
                        }
                        else
                        {
                            // Adds the loaded order's model and brand to the lists when missing,
                            // flagged Temporary so the next navigation removes them.
                            if (!_equipmentModelList.Any(x => x.KeyId == serviceOrder.Equipment.Model.KeyId))
                            {
                                serviceOrder.Equipment.Model.Temporary = true;
                                _equipmentModelList.Add(serviceOrder.Equipment.Model);
                            }
                            if (!_equipmentBrandList.Any(x => x.KeyId == serviceOrder.Equipment.Brand.KeyId))
                            {
                                serviceOrder.Equipment.Brand.Temporary = true;
                                _equipmentBrandList.Add(serviceOrder.Equipment.Brand);
                            }

                            _canEditEquipment = serviceOrder.Equipment.Id == 0;
                            _isnew = false;
                            _entityContract = null;
                            // The contract is looked up only for a positive EntityContractId and
                            // stays null when no match is found.
                            if (serviceOrder.EntityContractId > 0)
                            {
                                EntityContract entCont = EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id == serviceOrder.EntityContractId);
                                if (entCont != null)
                                    if (entCont != null)
                                        _entityContract = entCont;
                            }

                            // A loaded order whose entity is inactive still opens, but an error
                            // message is shown.
                            if ((serviceOrder.Entity != null) && serviceOrder.Entity.Inactive)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33805),
                                    Language.Translate(33809));
                            }
                        }

                        // The contract presenter is pointed at the order's entity before the order
                        // replaces _serviceOrder and the dependent data is refreshed.
                        EntityContractPresenter.SetEntityId(serviceOrder.EntityKeyId);
                        _serviceOrder = serviceOrder;
                        if (_isnew)
                        {
                            NewExtraFieldsRegistries();
                        }
                        LoadIssuedDocuments();
                        LoadAccessories(true);
                        SelectNewDetail();
                        GenerateNewBarcode();
                        RaiseProperties();
                
                        if (this.RefreshIsDocumentCanceled != null)
                            RefreshIsDocumentCanceled(this, new System.EventArgs());

                        // The lock group is rebuilt last, from the Closed flag of the order now
                        // shown.
                        UpdateLockGroupServiceOrder();
                    }
                    // Runs even when the early returns above are not taken, so the model always
                    // matches _serviceOrder after the setter completes.
                    SetModel(_serviceOrder);
                }
                catch (Exception e)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(39803), Language.Translate(42650) + "\n" + e.Message);
                }
            }
        }
        /// <summary>
        /// Shows unlock for a closed order and lock otherwise, then tells the main window the group
        /// changed, by its key and this ViewId, so the displayed menu updates.
        /// </summary>
        private void UpdateLockGroupServiceOrder()
        {
            _lockUnlockGroup.Items.Clear();
            if (_serviceOrder.Closed)
            {
                _lockUnlockGroup.Items.Add(CreateMenuButton("unlockSO", Language.Translate(42649), "lock", "16x16/document-unlock.png", "32x32/document-unlock.png", UnlockServiceOrder));
            }
            else
            {
                _lockUnlockGroup.Items.Add(CreateMenuButton("lockSO", Language.Translate(42641), "lock", "16x16/document-lock.png", "32x32/document-lock.png", LockServiceOrder));
            }
            MainWindowViewModel.OnMenuChanged(this, _lockUnlockGroup.Key, _lockUnlockGroup, ViewId);
        }

        /// <summary>
        /// Does nothing if CanCloseRecord refuses; otherwise the bare order is registered, then
        /// assigning Number runs the Number setter, which for the next free number builds the full
        /// new order with guid, dates, user, default status and priority.
        /// </summary>
        private void NewServiceOrder(int serieid, int number)
        {
            if (CanCloseRecord())
            {
                _serviceOrder = new ServiceOrder();
                _serviceOrder.SerieId = serieid;
                _serviceOrder.Number = number;
                NewExtraFieldsRegistries();
                SetModel(_serviceOrder);
                OnCreate(_serviceOrder);
                Number = number;
            }
        }
        public string PriorityKeyId
        {
            get
            {
                ServiceOrderPriority priority = _serviceOrder.Priority;
                if (priority != null)
                {
                    return priority.KeyId;
                }
                return string.Empty;
            }
            // An unknown key sets the priority to null, which the getter reports as an empty
            // string.
            set
            {
                _serviceOrder.Priority = _serviceOrderPriorityList.FirstOrDefault(x => x.KeyId == value);
            }
        }

        public string CurrentEquipmentBrandKeyId
        {
            get
            {
                EquipmentBrand equipmentBrand = _serviceOrder.Equipment.Brand;
                if (equipmentBrand != null)
                {
                    return equipmentBrand.KeyId;
                }
                return string.Empty;
            }
            // An unknown key yields null, which CurrentEquipmentBrand ignores, so the brand stays
            // as it was.
            set
            {
                CurrentEquipmentBrand = _equipmentBrandList.FirstOrDefault(x => x.KeyId == value);
            }
        }

        public EquipmentBrand CurrentEquipmentBrand
        {
            get
            {
                return _serviceOrder.Equipment.Brand;
            }
            set
            {
                // A new brand reloads the model list for it.
                if (value != null)
                {
                    _serviceOrder.Equipment.Brand = value;
                    LoadModelList();
                }
            }
        }

        public string CurrentEquipmentModelKeyId
        {
            get
            {
                EquipmentModel equipmentModel = _serviceOrder.Equipment.Model;
                if (equipmentModel != null)
                {
                    return equipmentModel.KeyId;
                }
                return string.Empty;
            }
            // Unlike the brand, an unknown model key clears the model, because the
            // CurrentEquipmentModel setter accepts null.
            set
            {
                CurrentEquipmentModel = _equipmentModelList.FirstOrDefault(x => x.KeyId == value);
            }
        }

        public EquipmentModel CurrentEquipmentModel
        {
            get
            {
                return _serviceOrder.Equipment.Model;
            }
            set
            {            
                    _serviceOrder.Equipment.Model = value;
            }
        }

        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                _barcode = value;
                RaisePropertyChanged("Barcode");
            }
        }

        /// <summary>
        /// The stamp shows for closed or deleted orders, and only closed orders that are not
        /// deleted can be reopened.
        /// </summary>
        public bool ShowStamp
        {
            get
            {
                return _serviceOrder.Closed || _serviceOrder.Deleted;
            }
        }

        public bool CanReopen
        {
            get
            {
                return _serviceOrder.Closed && !_serviceOrder.Deleted;
            }
        }

        public string StampText
        {
            get
            {
                // Deleted is checked first, so a closed and deleted order shows the deleted text.
                if (_serviceOrder.Deleted)
                    return Language.Translate(30791);
                if (_serviceOrder.Closed)
                    return Language.Translate(42651);
                return string.Empty;
            }
        }

        #endregion//Properties
    }
}
