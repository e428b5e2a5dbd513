/*
 * Holds the state and behaviour behind the item editing view. The constructor builds presenters,
 * grid column sets, and the item-type and tax lists. For a standalone non-retail view it also
 * extends the inherited menu with duplicate, extra-description, barcode and label-printing
 * entries. Each instance registers with SubscriberManager under a fresh GUID key, for settings,
 * unit, tax, batch and serial-number types plus the base class's types. ViewClosed or the
 * finalizer detaches it again and clears the view-request events. ValidateDescriptionChange asks
 * the user to confirm a changed description or short name before it is accepted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.XPath;
using Entities = RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Collections;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using MySqlConnector;

namespace RalnoRa.GC.Core.ViewModel
{
    [ClassTranslation(30010)]
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        #region Private Fields -------------------------------------------------------------------------------
        /// <summary>
        /// Item being edited; the constructor starts with an empty ItemBE, and
        /// ValidateDescriptionChange compares its KeyId, Description and ShortName1 against the
        /// global item cache.
        /// </summary>
        private ItemBE _item;

        private ItemPresenter _presenter;
        private FamiliesPresenter _familiesPresenter;
        private EntityPresenter _entityPresenter;
        private Stream _itemPicture;
        private Bitmap _itemBitmap;
        private bool _loadedPicsFromResource;
        private bool _isnew;
        private bool _whithoutDocuments;
        private string _itemGroupDescription;
        private decimal _margin1;
        private decimal _margin2;
        private decimal _margin3;
        private decimal _margin4;
        private decimal _margin5;
        private bool _isModel;
        private int _printerNumber;
        private bool _supportStock;
        private string _itemBarcodeSearch;

        /// <summary>
        /// Set only for non-entity-list instances: true when no document series in the global list
        /// has a certification number other than 2123, which includes the case where that list is
        /// empty.
        /// </summary>
        private bool _licenceOnlyGC;

        private bool _itemTypeNotComplement;


        #region Alternative Products

        private ObservableCollection<Column> _alternativeProductsColumns;
        private ObservableCollection<RalnoRa.Entities.ItemComplementBE> _alternativeProducts;
        private RalnoRa.Entities.ItemComplementBE _selectedAlternativeProduct;

        #endregion

        #region Associated Products

        private ObservableCollection<Column> _associatedProductsColumns;
        private ObservableCollection<RalnoRa.Entities.ItemComplementBE> _associatedProducts;
        private RalnoRa.Entities.ItemComplementBE _selectedAssociatedProducts;

        #endregion

        #region Eco Taxes

        private ObservableCollection<Column> _ecoTaxesColumns;
        private ObservableCollection<RalnoRa.Entities.ItemComplementBE> _ecoTaxes;
        private RalnoRa.Entities.ItemComplementBE _selectedEcoTax;

        #endregion

        #region Item supplier

        private ItemSupplier _selectedItemSupplier;
        private ObservableCollection<Column> _itemSupplierColumns;
        private ObservableCollection<Entities.ItemSupplier> _itemSupplierData;
        /// <summary>
        /// Starts at -1 in the constructor.
        /// </summary>
        private int _currentIndex;

        #endregion

        private ObservableCollection<XConfigTaxCodeBE> _taxes;
        private ObservableCollection<XConfigTaxesBE> _alternativeTaxes;
        private XConfigTaxesBE _itemTax;

        private bool _isDuplicate;

        #region Stocks

        private ItemStock _selectedItemStock;
        private ItemStock _selectedWareHouseItemStock;

        private ItemStockProvider _itemStockProvider;

        private Dictionary<string, string> _itemStocksHash;

        private ObservableCollection<ItemStock> _itemStockData;
        private Dictionary<int, List<ItemStock>> _itemStockWareHouseAttributesData;
        private List<ItemStock> _itemStockAttributesData;

        private Dictionary<int, string> _itemTypes;

        #region Serial Number Stock

        private List<ItemSerialNumberStock> _itemSerialNumbersStockData;
        private ItemSerialNumberPresenter _itemSerialNumberPresenter;

        #endregion

        #region Batches

        private ObservableCollection<Column> _itemBatchesStockColumns;

        #endregion

        #endregion

        #region Factsheet

        private ObservableCollection<Column> _factsheetColumns;

        private ObservableCollection<ItemCompositionBE> _factsheet;
        private ItemCompositionBE _selectedFactsheetElement;

        #endregion

        #region Extra tables

        private bool _isFactsheetAttachment;
        private bool _entityListExtraMenuSet;

        private MenuGroups _baseentityListExtraMenu;

        private ObservableCollection<ExtraTablesAndFieldsSettings> _extraTables;
        private ExtraTablesAndFieldsSettings _selectedExtraTable;
        private ExtraTablesAndFieldsSettings _nullExtraTable;

        #endregion

        /// <summary>
        /// Holds the type names of ItemBE and Entity, filled once in the constructor.
        /// </summary>
        private HashSet<string> _extraTableTypes;

        #region subscriber

        /// <summary>
        /// A new GUID string per instance, so every view model registers under its own subscriber
        /// key.
        /// </summary>
        private string _subscriberKey;
        /// <summary>
        /// The constructor fills six entity types here and then appends base.SubscribingTypes
        /// before calling SubscriberManager.Attach.
        /// </summary>
        private List<Type> _subscribingTypes;

        #endregion

        /// <summary>
        /// Wraps the static TaxUseGoodsConfiguration handler under the command name
        /// TaxUseGoodsConfiguration.
        /// </summary>
        private readonly DelegateCommand<CommandParameter> delegateTaxUseGoodsConfiguration;

        /// <summary>
        /// Static, so one handler serves every ItemViewModel; TaxUseGoodsConfiguration raises it
        /// with a null sender.
        /// </summary>
        public static EventHandler<RequestEventArgsViewModel> RequestTaxUseGoodsConfiguration;

        public EventHandler ItemAttributesQuantityRequest;

        /// <summary>
        /// Created unsignalled in the constructor.
        /// </summary>
        private ManualResetEventSlim _manualRESlim;

        #region Attribute prices

        private bool _attributeTaxIncludedPrices;
        private List<ExpandoObject> _bindingAttributePrices;
        private ObservableCollection<Column> _attributePricesColumns;
        /// <summary>
        /// Starts at 1 in the constructor.
        /// </summary>
        private int _selectedAttributesPriceLine;

        #endregion

        #region Batch stock

        private List<ItemBatchStock> _itemBatchStockData;
        private ItemBatchStockProvider _itemBatchStockProvider;

        #endregion

        #region Composite details

        private CompositeDetailDummy _selectedCompositeDetail;
        private CompositeDetail _currentCompositeDetail;
        private ObservableCollection<Column> _compositeDetailsColumns;
        private ItemCategoriesPresenter _itemCategoriesPresenter;
        private List<CompositeDetailDummy> _compositeDetailsDummyList;

        #endregion

        #region Item contract details

        private ObservableCollection<Column> _itemContractDetailsColumns;
        private ItemContractDetail _selectedItemContractDetail;
        /// <summary>
        /// Template for a new contract line: item detail type, a fresh Guid, and zero maximum
        /// quantity and value.
        /// </summary>
        private ItemContractDetail _newItemContractDetail;

        #endregion

        #endregion

        #region Events ---------------------------------------------------------------------------------------

        public event EventHandler ShowItemBarcodesConfigRequest;
        public event EventHandler ShowExtraDescriptionsRequest;
        public event CheckUIErrorsEventHandler CheckUIErrorsEventHandlerRequest;
        public event EventHandler<ProgressBarEventArgs> ProgressBarStockRequest;
        public event EventHandler<EventArgs> ProgressBarStockCloseRequest;

        public event EventHandler<EventArgs> CompositeDetailsGridUpdateRequest;
        public event EventHandler<EventArgs> CompositeDetailFormInitFocus;

        public event EventHandler<EventArgs> CompositeDetailActivateCompositeTab;

        public event EventHandler<EventArgs> ItemContractDetailsGridUpdateRequest;
        public event EventHandler<EventArgs> ItemContractDetailsFormInitFocus;

        #endregion ------------------------------------------------------------------------------------------

        #region Protected Properties

        #endregion // Protected Properties

        #region Public Properties ----------------------------------------------------------------------------

        string _selectedSupplierKeyId;
        string _selectedSupplierName;

        #endregion

        #region Constructors ---------------------------------------------------------------------------------

        /// <summary>
        /// Parameterless form: a standalone, non-retail view.
        /// </summary>
        public ItemViewModel()
            : this(false, false)
        { }

        public ItemViewModel(bool forEntityList)
            : this(forEntityList, false)
        { }

        /// <summary>
        /// The subscribing list is completed, including base types, before SubscriberManager.Attach
        /// is called. Initialize(this) is the last step, after taxes, menu, column sets, item
        /// types, extra tables and supplier columns are in place.
        /// </summary>
        public ItemViewModel(bool forEntityList, bool forRetail)
        {
            _item = new ItemBE();
            _presenter = new ItemPresenter();
            _familiesPresenter = new FamiliesPresenter();
            _entityPresenter = new EntityPresenter(EntityTypes.SUPPLIER);
            _whithoutDocuments = true;
            // Stock support is read here from the Stocks licence module.
            _supportStock = SolroMex.IsModuleActive(LicenseModules.Stocks);
            _currentIndex = -1;
            _itemSerialNumberPresenter = new ItemSerialNumberPresenter();
            _itemTypeNotComplement = true;
            _extraTableTypes = new HashSet<string> { typeof(ItemBE).Name, typeof(Entity).Name };

            #region subscriptions
            _subscriberKey = Guid.NewGuid().ToString();
            _subscribingTypes = new List<Type>()
            {
                typeof(ExtraTablesAndFieldsSettings),
                typeof(ItemUnitBE),
                typeof(XConfigTaxGroupBE),
                typeof(XConfigTaxesBE),
                typeof(RalnoRa.Entities.BatchType),
                typeof(RalnoRa.Entities.SerialNumberType)
            };
            #endregion

            delegateTaxUseGoodsConfiguration = new DelegateCommand<CommandParameter>("TaxUseGoodsConfiguration", TaxUseGoodsConfiguration);

            _manualRESlim = new ManualResetEventSlim(false);

            _attributeTaxIncludedPrices = true;

            _selectedAttributesPriceLine = 1;

            _selectedCompositeDetail = new CompositeDetailDummy();
            _currentCompositeDetail = new CompositeDetail();

            _itemCategoriesPresenter = new ItemCategoriesPresenter();

            _newItemContractDetail = new ItemContractDetail()
            {
                DetailType = ItemContractDetailType.Item,
                Guid = Guid.NewGuid(),
                MaxQuantity = 0,
                MaxValue = 0,
            };

            // Set before the branch below, which runs the view, licence, tax and menu setup only
            // when this is false.
            ForEntityList = forEntityList;

            _subscribingTypes.AddRange(base.SubscribingTypes);
            #region subscriptions
            SubscriberManager.Attach(this);
            #endregion

            // Retail views get no digital archive; the same forRetail flag below also turns off
            // multiple instances, navigation and entity reports.
            SupportsDigitalArchive = !forRetail;

            // Entity-list instances skip the view ID, licence flag, tax loading and menu setup,
            // but still get the stock provider, column sets, item types, extra tables and supplier
            // columns below.
            if (ForEntityList == false)
            {
                if (forRetail)
                {
                    // Retail views use their own view ID; other standalone views keep the
                    // inherited one.
                    ViewId = "ItemViewModelRetail";
                }

                AllowMultipleInstances = !forRetail;
                SupportsNavigation = !forRetail;
                AllowEntityReports = !forRetail;

                // Example: with series certification numbers {2123, 2123} the lookup finds nothing
                // and _licenceOnlyGC becomes true; a single series with any other number makes it
                // false.
                if (GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.CertificationNumber != 2123) != null)
                {
                    _licenceOnlyGC = false;
                }
                else
                {
                    _licenceOnlyGC = true;
                }

                // Taxes and alternative taxes are loaded for every standalone view, retail
                // included.
                LoadTaxes();
                LoadAlternativeTaxes();


                if (!forRetail)
                {
                    #region Menu Buttons

                    // Uses the inherited menu layout: the first tab's first group holds the add,
                    // edit and delete buttons at positions 0, 1 and 2.
                    MenuGroup itemGroup = Menu.Items[0].Items[0] as MenuGroup;

                    MenuButton addItem = itemGroup.Items[0] as MenuButton;
                    // Only the icons are replaced; the keys and commands of the inherited buttons
                    // are left as they are.
                    addItem.SmallIcon = Resources.ResourceManager.GetImage("16x16/item-add.png");
                    addItem.Icon = Resources.ResourceManager.GetImage("32x32/item-add.png");

                    MenuButton editItem = itemGroup.Items[1] as MenuButton;
                    editItem.SmallIcon = Resources.ResourceManager.GetImage("16x16/item-edit.png");
                    editItem.Icon = Resources.ResourceManager.GetImage("32x32/item-edit.png");

                    MenuButton deleteItem = itemGroup.Items[2] as MenuButton;
                    deleteItem.SmallIcon = Resources.ResourceManager.GetImage("16x16/item-delete.png");
                    deleteItem.Icon = Resources.ResourceManager.GetImage("32x32/item-delete.png");

                    // Duplicate is appended after the three standard buttons and runs
                    // DuplicateItem.
                    itemGroup.Items.Add(CreateMenuButton(
                        "duplicateItem",
                        Language.Translate(42182),
                        "duplicate",
                        "16x16/clip_copy.png",
                        "32x32/clip_copy.png",
                        DuplicateItem));

                    #region Reports

                    CreateReportsMenu();

                    #endregion

                    #region Others group to compete items

                    MenuGroup otherGroup = new MenuGroup("ItemOthersGroup", Language.Translate(32351));

                    // The alternative-barcode button appears only with its licence module; the
                    // extra-description button below is added in every case.
                    if (SolroMex.IsModuleActive(LicenseModules.AlternativeBarcode))
                    {
                        otherGroup.Items.Add(
                            CreateMenuButton("alternativeBarcode",
                            Language.Translate(32352),
                            "AlternativeBarcode",
                            "16x16/barcode.png",
                            "32x32/barcode.png",
                            ShowItemBarcodesConfig));
                    }

                    otherGroup.Items.Add(
                        CreateMenuButton("itemExtraDescription",
                        Language.Translate(40690),
                        "itemExtraDescription",
                        "16x16/shipment-info.png",
                        "32x32/shipment-info.png",
                        ShowItemExtraDescriptionConfig));

                    // Inserted at index 2 of the first tab, so it sits after the first two groups
                    // and shifts later groups one place to the right.
                    Menu.Items[0].Items.Insert(2, otherGroup);

                    // Stops at the first group keyed printingEntity; the label entry is added only
                    // if that group has a printingSplit split button that already holds items.
                    foreach (var a in Menu.Items[0].Items)
                    {
                        if (a is MenuGroup && ((MenuGroup)a).Key == "printingEntity")
                        {
                            if (((MenuGroup)a).Items.FirstOrDefault(x => x is SplitMenuButton && ((MenuButton)x).Key == "printingSplit") is SplitMenuButton splitButton && splitButton.Items != null && splitButton.Items.Count > 0)
                            {
                                // A separator divides the inherited print entries from the label
                                // entry.
                                splitButton.Items.Add(new MenuItemSeparator());

                                // Opens PrintLabelsViewModel through ShowView with the action
                                // editCurrentItem.
                                splitButton.Items.Add(CreateMenuButton("PrintLabels", Language.Translate(32373),
                                    new CommandParameter(typeof(PrintLabelsViewModel)) { Action = "editCurrentItem" },
                                    "16x16/barcode-print.png", "32x32/barcode-print.png", ShowView));
                            }

                            break;
                        }
                    }

                    #endregion

                    #endregion // Menu
                }          }

            // Created in every mode, entity list included.
            _itemStockProvider = new ItemStockProvider();

            _alternativeProductsColumns = FillAlternativeProductsColumns();
            _associatedProductsColumns = FillAssociatedProductsColumns();
            _factsheetColumns = FillFactsheetColumns();
            _ecoTaxesColumns = FillEcoTaxesColumns();

            LoadItemTypes();
            LoadExtraTableList();
            GetItemSupplierColumns();

            // Runs after every list and column set above has been filled.
            Initialize(this);
        }

        /// <summary>
        /// Repeats ViewClosed's cleanup on finalization: it calls Finalize(this) first, detaches
        /// from SubscriberManager and clears the same five events, but does not call base.Dispose.
        /// </summary>
        ~ItemViewModel()
        {
            Finalize(this);

            #region subscriptions
            SubscriberManager.Detach(this);
            #endregion

            ShowItemBarcodesConfigRequest = null;
            ShowExtraDescriptionsRequest = null;

            CheckUIErrorsEventHandlerRequest = null;
            ProgressBarStockRequest = null;
            ProgressBarStockCloseRequest = null;
        }

        /// <summary>
        /// Undoes the constructor's SubscriberManager.Attach and clears the five view-request
        /// events, which drops references to handlers of the closed view. It then disposes the
        /// base.
        /// </summary>
        public override void ViewClosed()
        {
            #region subscriptions
            SubscriberManager.Detach(this);
            #endregion

            ShowItemBarcodesConfigRequest = null;
            ShowExtraDescriptionsRequest = null;

            CheckUIErrorsEventHandlerRequest = null;
            ProgressBarStockRequest = null;
            ProgressBarStockCloseRequest = null;

            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the map from item-type id to translated name on every call. Example: without
        /// the contract licence, Contract is removed even though its id lies within the kept range.
        /// </summary>
        public void LoadItemTypes()
        {
            _itemTypes = new Dictionary<int, string>();

            // The back office's item types are the first ones of the list (normal up to the
            // tax-free surety); the rest are the POS's own kinds of line.
            foreach (ItemType value in Enum.GetValues(typeof(ItemType)))
            {
                int id = (int)value;
                // The ContainsKey check skips enum members that share a value with one already
                // added; without it Dictionary.Add would throw on the repeated key.
                if (id > (int)RalnoRa.Utils.ItemType.TaxFreeSurety || _itemTypes.ContainsKey(id))
                {
                    continue;
                }
                _itemTypes.Add(id, value.GetEnumTranslation());
            }

            // Licence-gated types are removed after the list is built.
            if (!SolroMex.IsModuleActive(LicenseModules.XDGC_ContractItemsModule))
            {
                _itemTypes.Remove((int)RalnoRa.Utils.ItemType.Contract);
            }

            // Composite stays if either the Production module or the composite-items module is
            // active.
            if (!SolroMex.IsModuleActive(LicenseModules.XDGC_Production) && !SolroMex.IsModuleActive(LicenseModules.GC_COMPOSITE_ITEMS))
            {
                _itemTypes.Remove((int)RalnoRa.Utils.ItemType.Composite);
            }
        }

        #endregion ------------------------------------------------------------------------------------------

        #region Public Presenter

        public FamiliesPresenter FamiliesPresenter
        {
            get { return _familiesPresenter; }
        }

        public EntityPresenter EntityPresenter
        {
            get { return _entityPresenter; }
        }

        #endregion // Public Presenter

        #region Columns Generator

        /// <summary>
        /// Fixed key of the column generator style used for this view's grids.
        /// </summary>
        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        #endregion Columns Generator

        #region Exist Cameras and Scanners

        /// <summary>
        /// Loads the camera settings on each read and is true when at least one camera is returned.
        /// </summary>
        public bool ExistCameras
        {
            get
            {
                if (CamerasSettings.LoadCameras().Count > 0)
                    return true;
                return false;
            }
        }

        public bool ExistScans
        {
            get
            {
                // Asks WIAScanner on each read whether any scanner is available.
                return WIAScanner.HaveScanners();
            }
        }
        #endregion // Exist Cameras and Scanners

        #region Private Behaviour -----------------------------------------------------------------------------
        /// <summary>
        /// Raises RequestTaxUseGoodsConfiguration only when a handler is attached, passing a null
        /// sender and arguments wrapping a new XConfigViewModel; with no handler, no view model is
        /// created.
        /// </summary>
        private static void TaxUseGoodsConfiguration(CommandParameter obj)
        {
            if (RequestTaxUseGoodsConfiguration != null)
            {
                RequestEventArgsViewModel args = new RequestEventArgsViewModel(new XConfigViewModel());
                RequestTaxUseGoodsConfiguration(null, args);
            }
        }

        /// <summary>
        /// Returns false only when the user declines the prompt; every other path returns true. The
        /// prompt appears only if all of these hold: the client country code is 351 or 244, and the
        /// item's KeyId is in GlobalDictionaryItems, so items not yet cached pass.
        /// _whithoutDocuments must also be false, the KeyId must not be reserved, and the
        /// description or short name must differ. Example: changing "Bolt" to "BOLT" passes without
        /// a prompt because the comparison ignores case.
        /// </summary>
        private bool ValidateDescriptionChange()
        {
            if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244)
            {
                ItemBE itemBeforeEdit;
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(_item.KeyId, out itemBeforeEdit))
                {
                    if (!_whithoutDocuments && !ItemBE.Reserved.ReservedItems.Contains(_item.KeyId))
                    {
                        if (ItemDescriptionsAreDifferent(_item, itemBeforeEdit))
                        {
                            if (MessageDispatcher.Show(
                                Language.Translate(37806),
                                Language.Translate(37797),
                                MessageButton.YesNo) != MessageResult.Yes)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares only Description and ShortName1, using the invariant culture and ignoring case;
        /// two nulls count as equal, while null and an empty string differ.
        /// </summary>
        private static bool ItemDescriptionsAreDifferent(ItemBE item1, ItemBE item2)
            => !string.Equals(item1.Description, item2.Description, StringComparison.InvariantCultureIgnoreCase) ||
                !string.Equals(item1.ShortName1, item2.ShortName1, StringComparison.InvariantCultureIgnoreCase);

        #endregion // Private Behaviour

        #region IExtendableScriptEnabled Members

        /// <summary>
        /// Reports IEntityScript as the interface type for scripts attached to this view model.
        /// </summary>
        public Type ScriptInterfaceType
        {
            get { return typeof(IEntityScript); }
        }

        #endregion
    }
}
