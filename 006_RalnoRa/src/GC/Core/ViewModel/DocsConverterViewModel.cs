/*
 * Drives a screen that searches existing sales or purchase documents, converts the chosen ones
 * into new documents of another type and series, then saves and prints them; subclasses do the
 * search, convert, save and print work. The constructor works out the document direction from the
 * model type's name. It then loads the allowed destination document types, the origin and
 * destination series and a warehouse list, restores stored settings and builds the grid and detail
 * columns. ResetData fills the search and form defaults. ChangeNextStep moves the screen through
 * the search, convert, save and print steps by switching which forms, grid columns and edits are
 * enabled. Most option setters also write into the shared _settings object, which LoadFormSettings
 * reads and SaveFormSettings persists, so setters that reset one another also change what is
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Subclasses supply the grid rows through DocsInGrid, the four step commands, the filter
    /// command handlers and the per-line edit rules; this base holds the shared form state and the
    /// step switching.
    /// </summary>
    public abstract class DocsConverterViewModel : ViewModelBase, IFilterData
    {
        /// <summary>
        /// Event data for QuickFilterRequest and ManageFiltersRequest; a subscriber may set Handle
        /// to report that it dealt with the request.
        /// </summary>
        public class EventArgsWithHandle : EventArgs
        {
            public bool Handle { get; set; }
        }

        /// <summary>
        /// Steps of the conversion workflow in the order the screen moves through them;
        /// ChangeNextStep turns each value into a set of enabled forms and columns.
        /// </summary>
        protected enum step
        {
            search = 1,
            convert = 2,
            save = 3,
            print = 4
        };

        /// <summary>
        /// Model type passed to the constructor; its Name picks the document direction in
        /// setDocType and is the key GetAllFilters uses to load saved filters.
        /// </summary>
        private Type _modelType;
        private string _title;
        private MenuGroups _menu;
        private string _entityTypeLabel;
        private string _entityLabelIni;
        private string _entityLabelEnd;

        private ObservableCollection<Column> _columns;

        /// <summary>
        /// Header rows shown in the main grid, supplied by the subclass.
        /// </summary>
        public abstract List<DocHeaderToConvert> DocsInGrid { get; }
        private ObservableCollection<Column> _detailsColumns;
        /// <summary>
        /// Filter menu group, created in CreateMenu; the Filters setter passes it to the main
        /// window so the rebuilt submenu is shown.
        /// </summary>
        private MenuGroup filters;
        private ObservableCollection<Column> _columnsToFilter;

        /// <summary>
        /// Apply-filter split button kept so UpdateFilterMenu can rebuild its items when the filter
        /// list changes.
        /// </summary>
        private SplitMenuButton _applyFilterMenu;
        private string _appliedFilter;

        /// <summary>
        /// Filter string bound to the grid; ChangeNextStep, CleanFilter and AppliedFilter set it,
        /// and null shows all rows.
        /// </summary>
        private string _gridFilter;
        private EntityPresenter _entityPresenter;
        private bool _showValidateColumn = false;
        private bool _showReferenceColumn = false;
        private bool _showCreditNoteDocType = false;
        private bool _convertFormIsEnable = false;
        private bool _saveFormIsEnable = false;
        private bool _showWarehouseDestination = false;

        /// <summary>
        /// Database clone made by the field initializer, so it exists before the constructor body
        /// runs setDocType and passes it to the SalesDocumentManager.
        /// </summary>
        protected DbUniversal _context = Db.CurrentDatabase.Clone();

        /// <summary>
        /// Destination document types for the current direction, filtered through
        /// IsDestinationAllowed in setDocType.
        /// </summary>
        private List<XConfigDocumentsTypesBE> _docTypes;
        /// <summary>
        /// Series that new documents can be written to: the active origin series whose
        /// certification number matches the software certificate number.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _destinationSeries;
        /// <summary>
        /// Series that documents are searched in; inactive ones are included only when the user
        /// preference allows them.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _originSeries;
        /// <summary>
        /// Current origin series selection as a list of objects bound to a multi-select control;
        /// the setter derives _seriesToSearch from it.
        /// </summary>
        private List<object> _selectedSeries;
        private List<object> _selectedInvoiceTypes;
        /// <summary>
        /// Invoice types that the selected destination type may be converted from, as returned by
        /// DocumentNature.GetAllowedConversionNatures.
        /// </summary>
        private List<string> _invoiceTypesAllowed;
        private ObservableCollection<Filter> _filters = new ObservableCollection<Filter>();
        private FilterAndViewSettingsPresenter _filterAndViewsPresenter = new FilterAndViewSettingsPresenter();

        /// <summary>
        /// True while a step is running; SetIsProcessing sets it, ChangeNextStep clears it, and the
        /// filter commands do nothing while it is set.
        /// </summary>
        protected bool _isProcessing = false;
        protected EDocumentType _docType;
        /// <summary>
        /// Per-user settings for this direction; the option setters write into it, so it must be
        /// loaded before any of them run.
        /// </summary>
        protected DocsConverterSettings _settings;
        protected SalesDocumentManager _manager;
        private ItemStockProvider _inventoryProvider = new ItemStockProvider();
        private DocumentCounterProvider _coutersProvider = new DocumentCounterProvider();

        protected XConfigDocumentsSeriesBE _selectedSerie;
        protected XConfigDocumentsTypesBE _selectedDocType;
        protected XConfigDocumentsTypesBE _selectedCreditNoteDocType;
        protected WarehouseBE _selectedWarehouseOrigin;
        protected WarehouseBE _selectedWarehouseDestination;
        /// <summary>
        /// Series ids passed to the search, built by unboxing each entry of SelectedSeries.
        /// </summary>
        protected List<int> _seriesToSearch;
        /// <summary>
        /// Invoice type codes passed to the search, built from SelectedInvoiceTypes.
        /// </summary>
        protected List<string> _invoiceTypesToSearch;
        protected string _entityInitial;
        protected string _entityFinal;
        protected DateTime _dateEmInitial;
        protected DateTime _dateEmFinal;
        protected DateTime _dateEmission;
        protected DateTime _dateStock;
        protected DateTime _dateLoad;
        protected bool _applyCurrentDiscounts;
        protected OutputConverters _selectedOutputConverter;
        protected bool _groupItems;
        protected bool _convertHeaderExtraTable;
        protected bool _convertHeaderRelatedExtraTable;
        protected bool _convertDetailsExtraTable;
        protected bool _convertDetailsRelatedExtraTable;
        protected bool _withReferenceDescription;
        protected bool _withReferenceDate;

        /// <summary>
        /// Inverse of AllowEditIsChecked, kept in step by that setter and set once in the
        /// constructor.
        /// </summary>
        public bool IsReadOnlyIsChecked { get; set; }
        private bool _allowEditIsChecked = true;

        /// <summary>
        /// Step commands run from the menu buttons built in CreateMenu; each subclass implements
        /// the actual search, conversion, save, reset and print.
        /// </summary>
        protected abstract void SearchDocsToConvert(CommandParameter param);
        protected abstract void ConvertDocuments(CommandParameter param);
        protected abstract void SaveDocuments(CommandParameter param);
        protected abstract void ResetBtn(CommandParameter param);
        protected abstract void PrintDocuments(CommandParameter param);
        protected abstract bool CanApplyFilter(CommandParameter param);
        protected abstract void FilterSelected(CommandParameter param);

        /// <summary>
        /// Per-line hooks the grid calls; subclasses decide the quantity shown for a detail and
        /// whether a field or a line's check box may be changed.
        /// </summary>
        public abstract decimal GetQuantity(int masterIndex, DocHeaderToConvert header, int detailIndex, SalesDocumentDetail detail);
        public abstract bool CanEditField(string FieldName, SalesDocumentDetail salesDocumentDetail);
        public abstract bool CanCheckUncheckLine(SalesDocumentDetail salesDocumentDetail);

        /// <summary>
        /// Tri-state check bound to the grid; UnSetItemTimeTypeChecked sets it to null during the
        /// convert step.
        /// </summary>
        public abstract Nullable<bool> ItemTimeTypeChecked { get; set; }

        /// <summary>
        /// Tri-state header check box of the grid; ChangeNextStep sets it false on search and true
        /// on every later step.
        /// </summary>
        protected Nullable<bool> _gridHeaderIsChecked = false;
        public Nullable<bool> GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set
            {
                _gridHeaderIsChecked = value;
                RaisePropertyChanged("GridHeaderIsChecked");
            }
        }

        /// <summary>
        /// Progress notifications raised by ActionStarted, ActionCompleted and WorkCanceled; the
        /// string sender tells the view which stage was reached.
        /// </summary>
        public EventHandler ProgressBar;
        public EventHandler<EventArgsWithHandle> QuickFilterRequest;
        public EventHandler<EventArgsWithHandle> ManageFiltersRequest;

        /// <summary>
        /// Builds the view model for the model type given, such as SalesDocument or
        /// PurchaseDocument; any other type name gives the DocAll direction.
        /// </summary>
        public DocsConverterViewModel(Type T)
        {
            _modelType = T;
            // Must run first: ViewId, LoadFormSettings and StringsTranslate all read _docType,
            // which setDocType sets.
            setDocType();

            // For the Income direction ViewId becomes "DocsConverter_Income", so only one
            // converter view per direction can exist.
            ViewId = "DocsConverter_" + _docType.ToString();
            AllowMultipleInstances = false;

            // _allowEditIsChecked starts true, so the grid check column starts editable and
            // IsReadOnlyIsChecked starts false.
            IsReadOnlyIsChecked = !_allowEditIsChecked;

            _settings = LoadFormSettings();

            // StringsTranslate must precede FillColumns, because the account key column takes its
            // header from _entityTypeLabel.
            StringsTranslate();
            FillColumns();
            // GetAllFilters reads ModelType, which is already set, so the saved filters load here;
            // the apply-filter submenu is built from them later, when Menu is first read.
            _filters = GetAllFilters();
        }

        /// <summary>
        /// Finalizer that clears the three event delegates so the view model holds no handlers once
        /// it is collected.
        /// </summary>
        ~DocsConverterViewModel()
        {
            this.ProgressBar = null;
            QuickFilterRequest = null;
            ManageFiltersRequest = null;
        }

        /// <summary>
        /// Besides the direction, loads the destination types, origin and destination series, the
        /// SalesDocumentManager and the warehouse list; it throws when there is no destination
        /// series, so construction fails in that case.
        /// </summary>
        private void setDocType()
        {
            switch (_modelType.Name)
            {
                case "SalesDocument":
                    _docType = EDocumentType.Income;
                    _entityPresenter = new EntityPresenter(EDocumentType.Income);
                    break;
                case "PurchaseDocument":
                    _docType = EDocumentType.Expense;
                    _entityPresenter = new EntityPresenter(EDocumentType.Expense);
                    break;
                default:
                    _docType = EDocumentType.DocAll;
                    _entityPresenter = new EntityPresenter(EDocumentType.DocAll);
                    break;
            }

            // IsDestinationAllowed returns the code itself when it is allowed and null otherwise,
            // so the equality keeps allowed types; a type whose InvoiceType is null also passes,
            // since null equals null.
            _docTypes = GlobalVars.GlobalListXConfigDocumentsTypes.FindAll(delegate (XConfigDocumentsTypesBE x) {
                return x.DocumentType == (int)_docType && x.InvoiceType == IsDestinationAllowed(x.InvoiceType);
            });

            if (!GlobalVars.IsOffline)
            {
                // Online, every series counts as an origin, and inactive ones count only when the
                // current user's preference shows them.
                _originSeries = new List<XConfigDocumentsSeriesBE>(GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Inactive || SystemSettings.CurrentUser.Preferences.ShowInactiveSeriesInDocuments));
                // Destination series must carry this software's certificate number and be active,
                // whatever the inactive-series preference says.
                _destinationSeries = _originSeries.FindAll(delegate (XConfigDocumentsSeriesBE x) {
                    return x.CertificationNumber.ToString() == Constant.SoftwareCertificateNumber && !x.Inactive;
                });
            }
            else
            {
                // Offline, both lists are further limited to series marked Offline.
                _originSeries = new List<XConfigDocumentsSeriesBE>(GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => (!x.Inactive || SystemSettings.CurrentUser.Preferences.ShowInactiveSeriesInDocuments) && x.Offline));
                _destinationSeries = _originSeries.FindAll(delegate (XConfigDocumentsSeriesBE x) {
                    return x.CertificationNumber.ToString() == Constant.SoftwareCertificateNumber && !x.Inactive && x.Offline;
                });
            }

            // Defaults the credit note type to the first type with invoice type "NC", or null when
            // there is none.
            _selectedCreditNoteDocType = CreditNoteDocTypes.FirstOrDefault();

            // With no destination series the screen cannot convert anything, so it throws an
            // exception whose action command opens the series list view through
            // ShowDocumentsSeriesView.
            if (_destinationSeries == null || _destinationSeries.Count == 0)
                throw new XDGeneralException(Language.Translate(37063)) { ActionCommand = new DelegateCommand<CommandParameter>("showDocSeries", ShowDocumentsSeriesView), HelpLink = Language.Translate(37064) };

            // Starts with every origin series selected; these entries are the series objects
            // themselves, while ResetData later replaces them with boxed ids.
            _selectedSeries = new List<object>(Enumerable.Cast<object>(_originSeries));
            _manager = new SalesDocumentManager(_context, _docType);
            // Batch and serial number requests from the manager go to the main window's handlers.
            _manager.RequestItemBatchInfo += MainWindowViewModel.RequestItemBatchInfo;
            _manager.RequestItemSerialNumberInfo += MainWindowViewModel.RequestItemSerialNumberInfo;

            // The JSON round trip creates new warehouse objects in a new list, so inserting the
            // placeholder entry below leaves the global warehouse list untouched.
            _listWarehouses = JsonConvert.DeserializeObject<List<WarehouseBE>>(JsonConvert.SerializeObject(GlobalVars.GlobalListWarehouses));
            // Placeholder warehouse with Id 0 at index 0; ResetData and SelectedDocType fall back
            // to it, and SelectedWarehouseOrigin returns it when nothing is selected.
            _listWarehouses.Insert(0, new WarehouseBE() { Id = 0, Description = Language.Translate(37561) });
        }

        private void FillColumns()
        {
            // Header grid columns bound to the header rows; the bindings go through the Doc
            // property, so "Doc.Account.Name" shows the document account's name.
            _columns = new ObservableCollection<Column>()
            {
                    new Column("IsChecked", "IsChecked", false, null, 0, true, true) { Width = 25},
                    new Column("Doc.Tag", Language.Translate(33453), false, null, 0, true, true) { Width = 120},
                    new Column("Doc.DocumentKeyId", Language.Translate(33454), false, null, 0, true, true){ Width = 45},
                    new Column("Doc.Series", Language.Translate(33455), true, new DocumentSeriesCellTemplateAttribute(), 0, true, true) { Width = 60},
                    new Column("Doc.Number", Language.Translate(33456), false, null, 0, true, true) { Width = 80},
                    new Column("Doc.Account.KeyId", _entityTypeLabel, false, null, 0, true, true) { Width = 80, CustomSortMode = ColumnCustomSort.ColumnCustomSortMode.AsNumber, CellTemplateAttribute = new EntityLinkCellTemplateAttribute(typeof(Entities.Entity)) },
                    new Column("Doc.Account.Name", Language.Translate(33457), false, null, 0, true, true) { Width = 150},
                    new Column("Doc.SalesManId", Language.Translate(33458), false, null, 0, true, true) { Width = 80, CellTemplateAttribute = new EntityLinkCellTemplateAttribute(typeof(UserBE)) },
                    new Column("Doc.SalesMan.Name", Language.Translate(33459), false, null, 0, true, true) { Width = 150},
                    new Column("Doc.CreateDate", Language.Translate(33460), false, null, 0, true, true) { Width = 100},
                    new Column("Doc.ExtraDocReference", Language.Translate(32071), false, null, 0, true, true) { Width = 100},
                    new Column("Doc.ExtraInfo.Status", Language.Translate(41931), false, null, 0, true, true) { Width = 100 },
                    new Column("Validate", Language.Translate(33461), false, null, 0, true, true) { Width = 200 }
            };
            // Must come after _columns is filled, because the filter columns are copied from it.
            FillFilterColumns();

            // Detail grid columns for the lines of each document; unit price and quantity use
            // amount and quantity cell templates, and the discount uses a percentage template.
            _detailsColumns = new ObservableCollection<Column>()
            {
                new Column("IsChecked", "", false, null, 0, true, true) { Width = 25},
                new Column("ItemKeyId", Language.Translate(33462), true, null, 0, true, false) { Width = 120, CellTemplateAttribute = new EntityLinkCellTemplateAttribute(typeof(ItemBE) ) },
                new Column("Item.Description", Language.Translate(33463), true, null, 0, true, false) { Width = 250 },
                new Column("UnitPrice", Language.Translate(33464), false, new AmountCellTemplateAttribute(true), 0, true, true){ Width = 100},
                new Column("Quantity", Language.Translate(33465), false, new QuantityCellTemplateAttribute(), 0, true, true){ Width = 100},
                new Column("TotalDiscountPercent", Language.Translate(30163), false, new PercentageCellTemplateAttribute(), 0, true, true) { Width = 100 },
                new Column("DetailReferences", Language.Translate(33467), false, null, 0, true, false){ Width = 130}
            };
        }

        /// <summary>
        /// Builds the column list offered to the filter editor through GetColumnsToFilter.
        /// </summary>
        private void FillFilterColumns()
        {
            // The ObservableCollection constructor copies the items into a new collection, so the
            // RemoveAt below does not affect the grid columns.
            _columnsToFilter = new ObservableCollection<Column>(_columns);

            // Drops the first column, the IsChecked check box, so it cannot be filtered on.
            _columnsToFilter.RemoveAt(0);
        }

        /// <summary>
        /// Builds the title and the entity labels from translated text; each range label is the
        /// entity label followed by a start or end suffix.
        /// </summary>
        private void StringsTranslate()
        {
            if (_docType == EDocumentType.Income)
            {
                _title = Language.Translate(33499) + Language.Translate(33500);
                _entityTypeLabel = Language.Translate(33502);
                _entityLabelIni = Language.Translate(33502) + Language.Translate(33505);
                _entityLabelEnd = Language.Translate(33502) + Language.Translate(33506);
            }
            else if (_docType == EDocumentType.Expense)
            {
                _title = Language.Translate(33499) + Language.Translate(33501);
                _entityTypeLabel = Language.Translate(33503);
                _entityLabelIni = Language.Translate(33503) + Language.Translate(33505);
                _entityLabelEnd = Language.Translate(33503) + Language.Translate(33506);
            }
            else
            {
                // DocAll uses only the base title text, with no direction suffix.
                _title = Language.Translate(33499);
                _entityTypeLabel = Language.Translate(33504);
                _entityLabelIni = Language.Translate(33504) + Language.Translate(33505);
                _entityLabelEnd = Language.Translate(33504) + Language.Translate(33506);
            }

        }

        public EntityPresenter EntityPresenter { get { return _entityPresenter; } }

        public string EntityLabelIni
        {
            get { return _entityLabelIni; }
        }

        public string EntityLabelEnd
        {
            get { return _entityLabelEnd; }
        }

        /// <summary>
        /// Bound filter expression of the grid; setting it raises a change so the grid refilters.
        /// </summary>
        public string GridFilter
        {
            get
            {
                return _gridFilter;
            }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
            }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public ObservableCollection<Column> DetailsColumns
        {
            get { return _detailsColumns; }
        }

        private bool _allowEditDetailIsChecked = true;
        /// <summary>
        /// Toggles editing of the grid check column and keeps IsReadOnlyIsChecked as its inverse,
        /// raising both changes so bindings to either update.
        /// </summary>
        public bool AllowEditIsChecked
        {
            get { return _allowEditIsChecked; }
            set
            {
                _allowEditIsChecked = value;
                IsReadOnlyIsChecked = !_allowEditIsChecked;
                RaisePropertyChanged("AllowEditIsChecked");
                RaisePropertyChanged("IsReadOnlyIsChecked");
            }
        }

        public bool AllowEditDetailIsChecked
        {
            get { return _allowEditDetailIsChecked; }
            set
            {
                _allowEditDetailIsChecked = value;
                RaisePropertyChanged("AllowEditDetailIsChecked");
            }
        }

        private bool _allowEditUnitPrice = true;
        public bool AllowEditUnitPrice
        {
            get { return _allowEditUnitPrice; }
            set
            {
                _allowEditUnitPrice = value;
                RaisePropertyChanged("AllowEditUnitPrice");
            }
        }

        private bool _allowEditQuantity = true;
        public bool AllowEditQuantity
        {
            get { return _allowEditQuantity; }
            set
            {
                _allowEditQuantity = value;
                RaisePropertyChanged("AllowEditQuantity");
            }
        }

        public bool ShowValidateColumn
        {
            get { return _showValidateColumn; }
            set
            {
                _showValidateColumn = value;
                RaisePropertyChanged("ShowValidateColumn");
            }
        }

        public bool ShowReferenceColumn
        {
            get { return _showReferenceColumn; }
            set
            {
                _showReferenceColumn = value;
                RaisePropertyChanged("ShowReferenceColumn");
            }
        }

        private bool _searchFormIsEnable = true;
        public bool SearchFormIsEnable
        {
            get { return _searchFormIsEnable; }
            set
            {
                _searchFormIsEnable = value;
                RaisePropertyChanged("SearchFormIsEnable");
            }
        }

        private bool _docDatesFormIsEnable = true;
        public bool DocDatesFormIsEnable
        {
            get { return _docDatesFormIsEnable; }
            set
            {
                _docDatesFormIsEnable = value;
                RaisePropertyChanged("DocDatesFormIsEnable");
            }
        }

        public bool ConvertFormIsEnable
        {
            get { return _convertFormIsEnable; }
            set
            {
                _convertFormIsEnable = value;
                RaisePropertyChanged("ConvertFormIsEnable");
            }
        }

        public bool SaveFormIsEnable
        {
            get { return _saveFormIsEnable; }
            set
            {
                _saveFormIsEnable = value;
                RaisePropertyChanged("SaveFormIsEnable");
            }
        }

        public bool ShowWarehouseDestination
        {
            get { return _showWarehouseDestination; }
            set
            {
                _showWarehouseDestination = value;
                RaisePropertyChanged("ShowWarehouseDestination");
            }
        }

        /// <summary>
        /// An empty or null entry becomes "0", so the lower bound of the entity range is never
        /// blank.
        /// </summary>
        public string EntityInitial
        {
            get { return _entityInitial; }
            set
            {
                _entityInitial = value;
                if (String.IsNullOrEmpty(_entityInitial))
                    _entityInitial = "0";
                RaisePropertyChanged("EntityInitial");
            }
        }

        public string EntityFinal
        {
            get { return _entityFinal; }
            set
            {
                _entityFinal = value;
                RaisePropertyChanged("EntityFinal");
            }
        }

        public DateTime DateEmInitial
        {
            get { return _dateEmInitial; }
            set
            {
                _dateEmInitial = value;
                RaisePropertyChanged("DateEmInitial");
            }
        }

        public DateTime DateEmFinal
        {
            get { return _dateEmFinal; }
            set
            {
                _dateEmFinal = value;
                RaisePropertyChanged("DateEmFinal");
            }
        }

        public List<XConfigDocumentsTypesBE> DocTypes
        {
            get { return _docTypes; }
        }

        /// <summary>
        /// Selecting a destination type stores its id in the settings, recomputes the origin
        /// invoice types allowed, shows the destination warehouse for types "GR" and "GT", and
        /// applies the terminal defaults for warehouse and series.
        /// </summary>
        public XConfigDocumentsTypesBE SelectedDocType
        {
            get { return _selectedDocType; }
            set
            {
                // Null is ignored, so a failed lookup in ResetData keeps the previous type.
                if (value != null)
                {
                    _selectedDocType = value;
                    _settings.SelectedDocType = _selectedDocType.Id;

                    // Setting this may replace SelectedInvoiceTypes with the full new list of
                    // allowed types.
                    InvoiceTypesAllowed = DocumentNature.GetAllowedConversionNatures(_selectedDocType.InvoiceType);

                    if (_selectedDocType.InvoiceType == "GR" || _selectedDocType.InvoiceType == "GT")
                    {
                        // Assigns the field directly rather than through the property; the change
                        // is raised at the end of this setter.
                        _showWarehouseDestination = true;
                    }
                    else
                    {
                        _showWarehouseDestination = false;
                    }

                    // Without a terminal configuration the warehouse and series are left as they
                    // are.
                    if (IniFile.TerminalConfiguration != null)
                    {
                        DocDefaultsConfig docDefaultconfig = IniFile.TerminalConfiguration.GetDocDefaultsConfig(_selectedDocType.Id);

                        if (docDefaultconfig != null)
                        {
                            if (docDefaultconfig.WarehouseId > 0)
                            {
                                // A type with its own warehouse uses it; otherwise the terminal's
                                // default warehouse is used.
                                SelectedWarehouseOrigin = _listWarehouses.FirstOrDefault(x => x.Id == docDefaultconfig.WarehouseId);
                            }
                            else
                            {
                                // When no warehouse matches, null is stored and the getter then
                                // falls back to the first list entry, the placeholder.
                                SelectedWarehouseOrigin = _listWarehouses.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultWarehouseId);
                            }

                            // The per-type series default applies only online and only when set;
                            // otherwise the manager's default series is used.
                            if (!GlobalVars.IsOffline && docDefaultconfig.SerieId > 0)
                            {
                                // The lookup runs over all series, not only _destinationSeries; a
                                // miss gives null, which SelectedSerie ignores, so the earlier
                                // series stays.
                                SelectedSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == docDefaultconfig.SerieId);
                            }
                            else
                            {
                                SelectedSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _manager.GetDefaultSerie());
                            }
                        }
                        else
                        {
                            // With a terminal configuration but no defaults for this type, the
                            // placeholder warehouse is chosen.
                            SelectedWarehouseOrigin = _listWarehouses[0];
                            SelectedSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _manager.GetDefaultSerie());
                        }
                    }

                    RaisePropertyChanged("SelectedDocType");
                    RaisePropertyChanged("ShowWarehouseDestination");
                }
            }
        }

        public List<XConfigDocumentsSeriesBE> DestinationSeries
        {
            get { return _destinationSeries; }
        }

        /// <summary>
        /// Destination series for new documents; the setter ignores null and stores the chosen id
        /// in the settings.
        /// </summary>
        public XConfigDocumentsSeriesBE SelectedSerie
        {
            get { return _selectedSerie; }
            set
            {
                if (value != null)
                {
                    _selectedSerie = value;
                    _settings.SelectedSerie = _selectedSerie.Id;
                    RaisePropertyChanged("SelectedSerie");
                }
            }
        }

        /// <summary>
        /// Replaces the allowed invoice types only when the new list differs from the current one
        /// by position and text, and then selects all of them.
        /// </summary>
        public List<string> InvoiceTypesAllowed
        {
            get { return _invoiceTypesAllowed; }
            set
            {
                if (!AreListsEquals(value, _invoiceTypesAllowed))
                {
                    _invoiceTypesAllowed = value;
                    // Each code is cast to object, since the multi-select binding works with
                    // object lists.
                    SelectedInvoiceTypes = new List<object>(Enumerable.Cast<object>(_invoiceTypesAllowed));
                    RaisePropertyChanged("InvoiceTypesAllowed");
                }
            }
        }

        /// <summary>
        /// Accepts only a non-empty selection and rebuilds _invoiceTypesToSearch from it; an empty
        /// or null selection shows an alert and keeps the previous selection.
        /// </summary>
        public List<object> SelectedInvoiceTypes
        {
            get { return _selectedInvoiceTypes; }
            set
            {
                if (value != null && value.Count > 0)
                {
                    _selectedInvoiceTypes = value;
                    // Cast<string> requires every selected entry to be a string code.
                    _invoiceTypesToSearch = new List<string>(Enumerable.Cast<string>(_selectedInvoiceTypes));
                    RaisePropertyChanged("SelectedInvoiceTypes");
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33468), Language.Translate(33469));
            }
        }

        public List<XConfigDocumentsSeriesBE> OriginSeries
        {
            get { return _originSeries; }
        }

        /// <summary>
        /// Accepts only a non-empty selection; an empty or null one shows an alert and keeps the
        /// previous selection.
        /// </summary>
        public List<object> SelectedSeries
        {
            get { return _selectedSeries; }
            set
            {
                if (value != null && value.Count > 0)
                {
                    _selectedSeries = value;
                    // Cast<int> unboxes each entry, so the entries must be boxed int ids like
                    // those ResetData supplies.
                    _seriesToSearch = new List<int>(Enumerable.Cast<int>(_selectedSeries));
                    RaisePropertyChanged("SelectedSeries");
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33468), Language.Translate(33470));
            }
        }

        /// <summary>
        /// Emission date of the new documents; for the Income direction it may not fall before the
        /// last increment date of the counter for the selected type and series.
        /// </summary>
        public DateTime DateEmission
        {
            get { return _dateEmission; }
            set
            {
                // Reads the counter of the currently selected type and series, so both must be
                // chosen before this date is set.
                XConfigDocumentsCountersBE lastCounter = _coutersProvider.Get(_selectedDocType.Id, _selectedSerie.Id);

                // Example: a counter last incremented on 10 March rejects 9 March 23:00 but
                // accepts 10 March 08:00, since the counter date is taken at midnight; other
                // directions and a missing counter skip the check.
                if (_docType != EDocumentType.Income || lastCounter == null || lastCounter.LastIncrementDate.Date <= value)
                {
                    _dateEmission = value;
                    RaisePropertyChanged("DateEmission");
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33468), Language.Translate(33471) + lastCounter.LastIncrementDate.ToString("D"));
            }
        }

        /// <summary>
        /// Stock date of the new documents; a date before the last inventory date is rejected with
        /// an alert that shows that date.
        /// </summary>
        public DateTime DateStock
        {
            get { return _dateStock; }
            set
            {
                DateTime LastInventoryDate = _inventoryProvider.GetLastInventoryDate();

                if (LastInventoryDate <= value)
                {
                    _dateStock = value;
                    RaisePropertyChanged("DateStock");
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33468), Language.Translate(33472) + LastInventoryDate.ToString("D"));
            }
        }

        /// <summary>
        /// Load date; it must be no earlier than the current emission date, so setting the emission
        /// date later can leave an older load date in place.
        /// </summary>
        public DateTime DateLoad
        {
            get { return _dateLoad; }
            set
            {
                if (_dateEmission <= value)
                {
                    _dateLoad = value;
                    RaisePropertyChanged("DateLoad");
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33468), Language.Translate(33473) + _dateEmission.ToString("g"));
            }
        }

        /// <summary>
        /// Stores the flag in the settings as well, so SaveFormSettings persists it.
        /// </summary>
        public bool ApplyCurrentDiscounts
        {
            get { return _applyCurrentDiscounts; }
            set
            {
                _applyCurrentDiscounts = value;
                _settings.ApplyCurrentDiscounts = _applyCurrentDiscounts;
                RaisePropertyChanged("ApplyCurrentDiscounts");
            }

        }
        /// <summary>
        /// Choosing the Grouped output turns off both header extra-table options, and choosing
        /// Individual turns off item grouping; these resets also write through to _settings.
        /// </summary>
        public OutputConverters SelectedOutputConverter
        {
            get { return _selectedOutputConverter; }
            set
            {
                _settings.SelectedOutputConverter = _selectedOutputConverter = value;

                if (_selectedOutputConverter == OutputConverters.Grouped)
                {
                    this.ConvertHeaderExtraTable = false;
                    this.ConvertHeaderRelatedExtraTable = false;
                }
                else if (_selectedOutputConverter == OutputConverters.Individual)
                {
                    this.GroupItems = false;
                }

                RaisePropertyChanged("SelectedOutputConverter");
            }
        }

        /// <summary>
        /// Grouping items turns off the reference description and both detail extra-table options,
        /// and through WithReferenceDescription the reference date too.
        /// </summary>
        public bool GroupItems
        {
            get { return _groupItems; }
            set
            {
                _settings.GroupItems = _groupItems = value;

                if (value)
                {
                    this.WithReferenceDescription = false;
                    this.ConvertDetailsExtraTable = false;
                    this.ConvertDetailsRelatedExtraTable = false;
                }

                RaisePropertyChanged("GroupItems");
            }
        }

        /// <summary>
        /// Recomputed on each read: every configured document type whose invoice type is "NC",
        /// whatever the direction.
        /// </summary>
        public List<XConfigDocumentsTypesBE> CreditNoteDocTypes
        {
            get { return GlobalVars.GlobalListXConfigDocumentsTypes.FindAll(delegate (XConfigDocumentsTypesBE x) { return x.InvoiceType == "NC"; }); }
        }

        /// <summary>
        /// Chosen credit note type; the setter raises no change notification.
        /// </summary>
        public XConfigDocumentsTypesBE SelectedCreditNoteDocType
        {
            get { return _selectedCreditNoteDocType; }
            set
            {
                _selectedCreditNoteDocType = value;
            }
        }

        public bool ShowCreditNoteDocType
        {
            get { return _showCreditNoteDocType; }
            set
            {
                _showCreditNoteDocType = value;
                RaisePropertyChanged("ShowCreditNoteDocType");
            }
        }

        /// <summary>
        /// Replaced in setDocType by a copy with the placeholder warehouse at index 0; this
        /// initializer only covers the time before that call.
        /// </summary>
        private List<WarehouseBE> _listWarehouses = new List<WarehouseBE>();
        public List<WarehouseBE> ListWarehousesOrigin
        {
            get { return _listWarehouses; }
        }

        /// <summary>
        /// The getter falls back to the first list entry, the placeholder, when no origin warehouse
        /// is selected, and stores that fallback.
        /// </summary>
        public WarehouseBE SelectedWarehouseOrigin
        {
            get
            {
                if (_selectedWarehouseOrigin == null)
                {
                    _selectedWarehouseOrigin = _listWarehouses.FirstOrDefault();
                }
                return _selectedWarehouseOrigin;
            }
            set
            {
                _selectedWarehouseOrigin = value;
                RaisePropertyChanged("SelectedWarehouseOrigin");
            }
        }

        /// <summary>
        /// Destination warehouses come straight from the global list, without the placeholder entry
        /// that the origin list has.
        /// </summary>
        public List<WarehouseBE> ListWarehousesDestination
        {
            get { return GlobalVars.GlobalListWarehouses; }
        }

        /// <summary>
        /// Destination warehouse, shown only for the types that set ShowWarehouseDestination; the
        /// setter raises no change notification.
        /// </summary>
        public WarehouseBE SelectedWarehouseDestination
        {
            get
            {
                return _selectedWarehouseDestination;
            }
            set
            {
                _selectedWarehouseDestination = value;
            }
        }

        /// <summary>
        /// With Grouped output this option is forced off whatever value is assigned, and the forced
        /// value is what goes into the settings.
        /// </summary>
        public bool ConvertHeaderExtraTable
        {
            get { return _convertHeaderExtraTable; }
            set
            {
                if (_selectedOutputConverter == OutputConverters.Grouped)
                {
                    _convertHeaderExtraTable = false;
                }
                else
                {
                    _convertHeaderExtraTable = value;
                }

                _settings.ConvertHeaderExtraTable = _convertHeaderExtraTable;

                RaisePropertyChanged("ConvertHeaderExtraTable");
            }
        }

        /// <summary>
        /// Same rule as ConvertHeaderExtraTable: Grouped output forces it off.
        /// </summary>
        public bool ConvertHeaderRelatedExtraTable
        {
            get { return _convertHeaderRelatedExtraTable; }
            set
            {
                if (_selectedOutputConverter == OutputConverters.Grouped)
                {
                    _convertHeaderRelatedExtraTable = false;
                }
                else
                {
                    _convertHeaderRelatedExtraTable = value;
                }

                _settings.ConvertHeaderRelatedExtraTable = _convertHeaderRelatedExtraTable;

                RaisePropertyChanged("ConvertHeaderRelatedExtraTable");
            }
        }

        public bool ConvertDetailsExtraTable
        {
            get { return _convertDetailsExtraTable; }
            set
            {
                _settings.ConvertDetailsExtraTable = _convertDetailsExtraTable = value;
                RaisePropertyChanged("ConvertDetailsExtraTable");
            }
        }

        public bool ConvertDetailsRelatedExtraTable
        {
            get { return _convertDetailsRelatedExtraTable; }
            set
            {
                _settings.ConvertDetailsRelatedExtraTable = _convertDetailsRelatedExtraTable = value;
                RaisePropertyChanged("ConvertDetailsRelatedExtraTable");
            }
        }



        /// <summary>
        /// Turning this off also turns off WithReferenceDate, so the reference date is only kept
        /// together with the description.
        /// </summary>
        public bool WithReferenceDescription
        {
            get { return _withReferenceDescription; }
            set
            {
                _settings.WithReferenceDescription = _withReferenceDescription = value;
                RaisePropertyChanged("WithReferenceDescription");

                // The change for this property is raised before the cascade, so bindings see the
                // description change first.
                if (!value)
                {
                    this.WithReferenceDate = false;
                }
            }
        }

        public bool WithReferenceDate
        {
            get { return _withReferenceDate; }
            set
            {
                _settings.WithReferenceDate = _withReferenceDate = value;
                RaisePropertyChanged("WithReferenceDate");
            }
        }

        /// <summary>
        /// Built on the first read of Menu: an operations group with search, convert, save and
        /// reset, a print group, the filter group and a close button as the last item.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = _title;
            MenuGroup GeneralMenuGroup = new MenuGroup("General", Language.Translate(31066));
            MenuGroup opertationsMenuGroup = new MenuGroup("Operations", Language.Translate(33474));
            opertationsMenuGroup.Items.Add(CreateMenuButton("search", Language.Translate(33475), "search", "16x16/invoice-execute.png", "32x32/invoice-execute.png", SearchDocsToConvert));
            opertationsMenuGroup.Items.Add(CreateMenuButton("convert", Language.Translate(33476), "convert", "16x16/invoice-ok.png", "32x32/invoice-ok.png", ConvertDocuments));
            opertationsMenuGroup.Items.Add(CreateMenuButton("save", Language.Translate(33477), "save", "16x16/invoice-ok.png", "32x32/invoice-save.png", SaveDocuments));
            opertationsMenuGroup.Items.Add(CreateMenuButton("reset", Language.Translate(33478), "reset", "16x16/invoice-delete.png", "32x32/invoice-delete.png", ResetBtn));

            MenuGroup printMenuGroup = new MenuGroup("Print", Language.Translate(33479));
            printMenuGroup.Items.Add(CreateMenuButton("print", Language.Translate(33479), "print", "16x16/print.png", "32x32/invoice-print.png", PrintDocuments));

            // Stored in a field because the Filters setter later passes this group to the main
            // window.
            filters = new MenuGroup("FilterGroup", Language.Translate(30336));
            // Fills the filter group just created above, so this call must follow that line.
            CreateFiltersMenuGroup();

            MenuGroup closeMenuGroup = new MenuGroup("Close", Language.Translate(31071));
            closeMenuGroup.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            GeneralMenuGroup.Items.Add(opertationsMenuGroup);
            GeneralMenuGroup.Items.Add(printMenuGroup);
            GeneralMenuGroup.Items.Add(filters);
            GeneralMenuGroup.LastItem = closeMenuGroup;
            _menu.Items.Add(GeneralMenuGroup);
        }

        /// <summary>
        /// Clears and refills the filter group with quick filter, manage filters, the apply-filter
        /// submenu and clean filter; the captions include the main window's shortcut for the
        /// command.
        /// </summary>
        private void CreateFiltersMenuGroup()
        {
            string quickCaption = Language.Translate(31542) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.MainWindow, "quickfilter");
            string cleanCaption = Language.Translate(30351) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.MainWindow, "CleanFilter");
            filters.Items.Clear();
            filters.Items.Add(CreateMenuButton("quickfilter", quickCaption, "quickfilter", "16x16/filter-execute.png", "32x32/zoom.png", OnQuickFilterRequest));
            filters.Items.Add(CreateMenuButton("ManagerFilters", Language.Translate(30349), "ManagerFilters", "16x16/filter.png", "32x32/filter.png", ManageFilters));
            filters.Items.Add(CreateFiltersMenu("ApplyFilter", Language.Translate(30350)));
            filters.Items.Add(CreateMenuButton("CleanFilter", cleanCaption, "cleanFilter", "16x16/filter-delete2.png", "32x32/filter-delete2.png", CleanFilter));
        }
        /// <summary>
        /// Builds the split button listing the saved filters; the button command has no execute
        /// handler and is enabled through CanApplyFilter, while each item runs FilterSelected.
        /// </summary>
        private SplitMenuButton CreateFiltersMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);

            menu.CommandID = key;
            menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/filter-ok.png");
            menu.Icon = Resources.ResourceManager.GetImage("32x32/filter-ok.png");

            // Registered under this view's ViewId so the button's enabled state follows
            // CanApplyFilter.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, null, CanApplyFilter));

            int i = 0;
            foreach (Filter filter in _filters)
            {
                // Item keys are "Filter0", "Filter1" and so on in list order, and the filter
                // string is passed as the item's command argument.
                menu.Items.Add(CreateMenuButton("Filter" + i.ToString(), filter.Description, filter.FilterString, "", "", FilterSelected));
                i++;
            }

            // Kept so UpdateFilterMenu can rebuild these items when Filters changes.
            _applyFilterMenu = menu;
            return menu;
        }

        /// <summary>
        /// Ignored while a step is processing; otherwise the view handles the quick filter through
        /// the event, and with no subscriber the command does nothing.
        /// </summary>
        private void OnQuickFilterRequest(CommandParameter param)
        {
            if (_isProcessing)
                return;

            if (QuickFilterRequest != null)
            {
                EventArgsWithHandle args = new EventArgsWithHandle();
                QuickFilterRequest(this, args);
                if (args.Handle)
                    return;
            }
        }

        /// <summary>
        /// Same pattern as the quick filter: ignored while processing, otherwise handed to the view
        /// through ManageFiltersRequest.
        /// </summary>
        private void ManageFilters(CommandParameter param)
        {
            if (_isProcessing)
                return;

            if (ManageFiltersRequest != null)
            {
                EventArgsWithHandle args = new EventArgsWithHandle();
                ManageFiltersRequest(this, args);
                if (args.Handle)
                    return;
            }
        }

        /// <summary>
        /// Clears the grid filter so all rows show again; ignored while processing.
        /// </summary>
        private void CleanFilter(CommandParameter param)
        {
            if (_isProcessing)
                return;

            GridFilter = null;
        }

        /// <summary>
        /// Asks the view to close, passing false to the base closure request.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            base.RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Forwards the start of a background action to ProgressBar with "ActionStarted" as the
        /// sender tag.
        /// </summary>
        protected void ActionStarted(object sender, BackgroundActionStartedArgs e)
        {
            if (ProgressBar != null)
                ProgressBar("ActionStarted", e);
        }

        protected void ActionCompleted(object sender, BackgroundActionCompletedArgs e)
        {
            if (ProgressBar != null)
                ProgressBar("ActionCompleted", e);
        }

        /// <summary>
        /// Reports a cancellation as "WorkCompleted" with null arguments, so a ProgressBar
        /// subscriber must allow for null event data.
        /// </summary>
        protected void WorkCanceled(object sender, EventArgs e)
        {
            if (ProgressBar != null)
                ProgressBar("WorkCompleted", null);
        }

        public override Type ModelType
        {
            get { return _modelType; }
        }

        public override string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// The menu is built lazily on first read, so the filter group and the apply-filter command
        /// registration do not exist before then.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// Every command of this view is always enabled at this level; step handlers guard
        /// themselves with _isProcessing where needed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        /// <summary>
        /// This screen has no single presenter or model object, so both return null.
        /// </summary>
        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }
        /// <summary>
        /// Locks the whole screen while a step runs: every edit, form and extra column is turned
        /// off, until ChangeNextStep re-enables the parts of the next step.
        /// </summary>
        protected void SetIsProcessing()
        {
            _isProcessing = true;
            AllowEditIsChecked = false;
            AllowEditDetailIsChecked = false;
            AllowEditUnitPrice = false;
            AllowEditQuantity = false;
            ShowValidateColumn = false;
            ShowReferenceColumn = false;
            SearchFormIsEnable = false;
            DocDatesFormIsEnable = false;
            ConvertFormIsEnable = false;
            SaveFormIsEnable = false;
        }

        /// <summary>
        /// Step the screen is waiting for; starts at search and is read by
        /// UnSetItemTimeTypeChecked.
        /// </summary>
        protected step _nextstep = step.search;
        /// <summary>
        /// Records the next step, clears _isProcessing and sets which forms and edits are enabled
        /// for it, then clears the grid filter.
        /// </summary>
        protected void ChangeNextStep(step step)
        {
            _nextstep = step;

            switch (step)
            {
                // Search: the search and date forms are on; check boxes are editable but price and
                // quantity are not.
                case step.search:
                    _isProcessing = false;
                    AllowEditIsChecked = true;
                    AllowEditDetailIsChecked = true;
                    AllowEditUnitPrice = false;
                    AllowEditQuantity = false;
                    ShowValidateColumn = false;
                    ShowReferenceColumn = false;
                    SearchFormIsEnable = true;
                    DocDatesFormIsEnable = true;
                    ConvertFormIsEnable = false;
                    SaveFormIsEnable = false;
                    GridHeaderIsChecked = false;
                    break;
                // Convert: price and quantity become editable, the search form is locked, and the
                // date and conversion options stay enabled.
                case step.convert:
                    _isProcessing = false;
                    AllowEditIsChecked = true;
                    AllowEditDetailIsChecked = true;
                    AllowEditUnitPrice = true;
                    AllowEditQuantity = true;
                    ShowValidateColumn = false;
                    ShowReferenceColumn = false;
                    SearchFormIsEnable = false;
                    DocDatesFormIsEnable = true;
                    ConvertFormIsEnable = true;
                    SaveFormIsEnable = false;
                    GridHeaderIsChecked = true;
                    break;
                // Save: detail edits are locked, the validation and reference columns appear, and
                // only the save form is enabled.
                case step.save:
                    _isProcessing = false;
                    AllowEditIsChecked = true;
                    AllowEditDetailIsChecked = false;
                    AllowEditUnitPrice = false;
                    AllowEditQuantity = false;
                    ShowValidateColumn = true;
                    ShowReferenceColumn = true;
                    SearchFormIsEnable = false;
                    DocDatesFormIsEnable = false;
                    ConvertFormIsEnable = false;
                    SaveFormIsEnable = true;
                    GridHeaderIsChecked = true;
                    break;
                // Print: like save, but the save form is also off, so nothing but the check boxes
                // remains editable.
                case step.print:
                    _isProcessing = false;
                    AllowEditIsChecked = true;
                    AllowEditDetailIsChecked = false;
                    AllowEditUnitPrice = false;
                    AllowEditQuantity = false;
                    ShowValidateColumn = true;
                    ShowReferenceColumn = true;
                    SearchFormIsEnable = false;
                    DocDatesFormIsEnable = false;
                    ConvertFormIsEnable = false;
                    SaveFormIsEnable = false;
                    GridHeaderIsChecked = true;
                    break;
            }

            // Any filter from the previous step is dropped, so every row of the new step is
            // visible.
            GridFilter = null;
        }

        /// <summary>
        /// Restores defaults and returns the screen to the search step; resetSearch resets the
        /// entity range and the one-month date range, and resetForm reselects the series, type,
        /// dates and stored options.
        /// </summary>
        protected virtual void ResetData(bool resetSearch = false, bool resetForm = false)
        {
            if (resetSearch)
            {
                // The field is assigned directly and the change raised by hand; through the setter
                // the result would be the same "0".
                _entityInitial = "0";
                RaisePropertyChanged("EntityInitial");
                EntityFinal = "999999";
                // The search range defaults to the month ending now, for example 15 April to 15
                // May when run on 15 May.
                DateEmInitial = DateTime.Now.AddMonths(-1);
                DateEmFinal = DateTime.Now;
            }

            if (resetForm)
            {
                if (_destinationSeries != null && _destinationSeries.Count > 0)
                {
                    // Series precedence: the terminal's default series, then the series saved in
                    // the settings, then the first destination series.
                    SelectedSerie = IniFile.TerminalConfiguration == null ? null : _destinationSeries.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);

                    // SelectedSerie ignores null, so after a failed lookup the field still holds
                    // any earlier selection, and these fallbacks run only when no series has been
                    // chosen yet.
                    if (_selectedSerie == null)
                    {
                        SelectedSerie = _destinationSeries.FirstOrDefault(x => x.Id == _settings.SelectedSerie);
                    }

                    if (_selectedSerie == null)
                    {
                        SelectedSerie = _destinationSeries[0];
                    }
                }

                // Type precedence: the saved type, then the first type with invoice type "FT",
                // then the first type; the SelectedDocType setter may then replace the series
                // chosen above with the terminal defaults for that type.
                if (_docTypes != null && _docTypes.Count > 0)
                {
                    SelectedDocType = _docTypes.FirstOrDefault(x => x.Id == _settings.SelectedDocType);

                    if (_selectedDocType == null)
                    {
                        SelectedDocType = _docTypes.FirstOrDefault(x => x.InvoiceType == "FT");
                    }

                    if (_selectedDocType == null)
                    {
                        SelectedDocType = DocTypes[0];
                    }
                }

                // Selects every origin series again, this time as boxed ids so the SelectedSeries
                // setter can build _seriesToSearch.
                if (_originSeries != null && _originSeries.Count > 0)
                {
                    SelectedSeries = new List<object>(Enumerable.Select(_originSeries, x => x.Id as object).ToList());
                }

                // The provider returns the emission date through the out argument; the field is
                // filled directly, skipping the DateEmission setter's counter check.
                _salesDocProvider.GetNextNumber(_selectedSerie.Id, _selectedDocType.Id, out _dateEmission);
                RaisePropertyChanged("DateEmission");
                DateTime LastInventoryDate = _inventoryProvider.GetLastInventoryDate();

                // The stock date is the later of now and the last inventory date, so it always
                // meets the DateStock rule.
                if (LastInventoryDate < DateTime.Now)
                {
                    _dateStock = DateTime.Now;
                }
                else
                {
                    _dateStock = LastInventoryDate;
                }

                // The load date is 15 minutes after now when emission is today or earlier,
                // otherwise 15 minutes after emission; an emission tomorrow at 09:00 gives a load
                // date tomorrow at 09:15.
                if (_dateEmission.Date <= DateTime.Now.Date)
                {
                    _dateLoad = DateTime.Now.AddMinutes(15);
                }
                else
                {
                    _dateLoad = _dateEmission.AddMinutes(15);
                }

                // The setters below write back into _settings and reset one another, so a later
                // line can read a value that an earlier line has already changed.
                this.ConvertHeaderExtraTable = _settings.ConvertHeaderExtraTable;
                this.ConvertHeaderRelatedExtraTable = _settings.ConvertHeaderRelatedExtraTable;
                this.ConvertDetailsExtraTable = _settings.ConvertDetailsExtraTable;
                this.ConvertDetailsRelatedExtraTable = _settings.ConvertDetailsRelatedExtraTable;
                this.ApplyCurrentDiscounts = _settings.ApplyCurrentDiscounts;
                // With no stored output mode, Individual is used, which also writes GroupItems
                // false into the settings before the next line reads it.
                if (_settings.SelectedOutputConverter == OutputConverters.None)
                {
                    this.SelectedOutputConverter = OutputConverters.Individual;
                }
                else
                {
                    this.SelectedOutputConverter = _settings.SelectedOutputConverter;
                }
                // GroupItems true clears the reference description, and WithReferenceDescription
                // false clears the reference date, both in the settings, before those values are
                // read.
                this.GroupItems = _settings.GroupItems;
                this.WithReferenceDescription = _settings.WithReferenceDescription;
                this.WithReferenceDate = _settings.WithReferenceDate;
            }

            // Every reset ends on the search step, with editing unlocked and the grid filter
            // cleared.
            this.ChangeNextStep(step.search);
        }

        /// <summary>
        /// Settings are stored per direction under an id such as "DocsConverterSettings.Income",
        /// with the RoomPcAndUser secondary id mode.
        /// </summary>
        private DocsConverterSettings LoadFormSettings()
        {
            string id = typeof(DocsConverterSettings).Name + "." + _docType.ToString();
            DocsConverterSettings settings = ConfigHelper.Load<DocsConverterSettings>(id, SecondaryIdMode.RoomPcAndUser);

            if (settings != null)
                return settings;

            // With nothing stored, a fresh settings object with this id is used, so
            // SaveFormSettings writes it under the same id later.
            return new DocsConverterSettings() { Id = id };
        }

        /// <summary>
        /// Persists the current settings under the id they were loaded with.
        /// </summary>
        protected void SaveFormSettings()
        {
            ConfigHelper.Save(_settings.Id, _settings, SecondaryIdMode.RoomPcAndUser);
        }

        /// <summary>
        /// Returns the code itself when it may be a destination type for the current direction and
        /// null otherwise; DocAll allows no code.
        /// </summary>
        private string IsDestinationAllowed(string invoiceType)
        {
            if (_docType == EDocumentType.Income)
            {
                switch (invoiceType)
                {
                    case "FT":
                    case "GT":
                    case "FS":
                    case "VD":
                    case "GD":
                    case "FR":
                    case "GR":
                    case "NR":
                    case "NE":
                    case "DI":
                    case "FC":
                    case "ORC":
                        return invoiceType;
                }
            }
            else if (_docType == EDocumentType.Expense)
            {
                switch (invoiceType)
                {
                    case "FTF":
                    case "GTF":
                    case "FSF":
                    case "VDF":
                    case "GDF":
                    case "FRF":
                    case "GRF":
                    case "GAF":
                    case "GCF":
                    case "NEF":
                    case "DIF":
                        return invoiceType;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares two lists in order by the ToString of each element; a null list and an empty
        /// list count as equal to each other.
        /// </summary>
        private bool AreListsEquals<T, K>(List<T> a, List<K> b)
        {
            bool result = false;

            // Example: ["A","B"] against ["A","B"] is equal, while ["A","B"] against ["B","A"] is
            // not, because elements are compared position by position.
            if (a != null && a.Count > 0 && b != null && b.Count > 0 && a.Count == b.Count)
            {
                result = true;
                for (int i = 0; i < b.Count; i++)
                {
                    if (a[i].ToString() != b[i].ToString())
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if ((a == null || a.Count == 0) && (b == null || b.Count == 0))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Opens the series list view; it is the action command of the exception thrown in
        /// setDocType when no destination series exists.
        /// </summary>
        private void ShowDocumentsSeriesView(CommandParameter parameter)
        {
            try
            {
                ViewFactory mainFactory = ViewFactoryService.GetService(typeof(EntityListViewModel));

                if (mainFactory != null)
                {
                    EntityListViewModel vm = new EntityListViewModel(typeof(XConfigDocumentsSeriesViewModel));

                    // Creates a new view when multiple instances are allowed by both the view
                    // model and the user preference, or when no view with this id is open;
                    // otherwise the open view is shown.
                    if ((vm.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !mainFactory.ViewManager.ViewExists(vm.ViewId))
                    {
                        IView view = mainFactory.CreateOrAppendView(vm);
                        mainFactory.ViewManager.ShowNewView(null, view);
                    }
                    else
                    {
                        mainFactory.ViewManager.ShowView(vm.ViewId, null);
                    }
                }
            }
            catch (Exception excep)
            {
                // Errors are logged and then shown with their stack trace instead of being raised.
                Log.Write(excep);
                MessageDispatcher.ViewMessage(Language.Translate(32763), excep.StackTrace);
            }
        }

        /// <summary>
        /// Clears the tri-state check only while the screen waits for the convert step; in any
        /// other step the call has no effect.
        /// </summary>
        public void UnSetItemTimeTypeChecked()
        {
            if (_nextstep == step.convert)
            {
                this.ItemTimeTypeChecked = null;
            }
        }

        protected SalesDocumentProvider _salesDocProvider = new SalesDocumentProvider();

        /// <summary>
        /// Translated once, when the object is created, and kept for use by subclasses.
        /// </summary>
        protected string _convertOk = Language.Translate(33451);
        protected string _saveOk = Language.Translate(33452);

        /// <summary>
        /// Loads the saved filters for the model type's name and the AssetsDocStock asset type and
        /// maps each one to a Filter with its id, permission, filter string, description and
        /// creator.
        /// </summary>
        protected ObservableCollection<Filter> GetAllFilters()
        {
            List<FilterAndViewSettings> filterList = _filterAndViewsPresenter.GetAll(ModelType.Name, AssetsType.AssetsDocStock);
            ObservableCollection<Filter> list = new ObservableCollection<Filter>();
            Filter f;

            foreach (FilterAndViewSettings item in filterList)
            {
                f = new Filter();
                f.FilterID = item.Guid;
                f.PermissionType = item.PermissionType;
                f.FilterString = item.FilterAndViewData;
                f.Description = item.Description;
                f.UserCreation = item.UserId;
                list.Add(f);
            }

            return list;
        }

        /// <summary>
        /// Rebuilds the apply-filter items from _filters with the same "Filter" plus index keys; it
        /// does nothing until the menu has been built.
        /// </summary>
        private void UpdateFilterMenu()
        {
            if (_applyFilterMenu != null)
            {
                _applyFilterMenu.Items.Clear();

                int i = 0;
                foreach (Filter filter in _filters)
                {
                    _applyFilterMenu.Items.Add(CreateMenuButton("Filter" + i.ToString(), filter.Description, filter.FilterString, "", "", FilterSelected));
                    i++;
                }
            }
        }

        public ObservableCollection<Filter> Filters
        {
            get
            {
                return _filters;
            }
            // Replacing the list rebuilds the apply-filter submenu and tells the main window that
            // the filter group changed under this view's id.
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");

                UpdateFilterMenu();
                MainWindowViewModel.OnMenuChanged(this, filters.Key, filters, ViewId);
            }
        }

        public string AppliedFilter
        {
            get
            {
                return _appliedFilter;
            }
            // Null clears the grid filter; otherwise the filter with that id supplies the grid
            // filter, and an unknown id leaves the grid filter as it was.
            set
            {
                _appliedFilter = value;
                if (_appliedFilter != null)
                {
                    // SingleOrDefault throws an InvalidOperationException if two filters share the
                    // same id.
                    Filter f = _filters.SingleOrDefault(x => x.FilterID.Equals(_appliedFilter));
                    if (f != null)
                    {
                        GridFilter = f.FilterString;
                    }
                }
                else
                {
                    GridFilter = null;
                }
            }
        }

        /// <summary>
        /// Columns offered to the filter editor: the grid columns without the check box column.
        /// </summary>
        public ObservableCollection<Column> GetColumnsToFilter()
        {
            return _columnsToFilter;
        }

        public Type GetColumnsModelType()
        {
            return ModelType;
        }

        /// <summary>
        /// This screen has no save id, so null is returned.
        /// </summary>
        public String SaveId
        {
            get { return null; }
        }
    }
}
