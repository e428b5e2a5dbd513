/*
 * Edits one Intervention for a bound view. The CurrentIntervention setter makes a deep copy of the
 * incoming object through a JSON round trip and stores its concluded flag, contract id and spent
 * hours as loaded. It restarts the hours timer when the last log entry is open and raises change
 * notifications for the bound properties. Detail lines are edited through _detail: Init or
 * SelectNewDetail makes a line current, and SetItem, SetPrice, SetTaxId and SetQuantity fill it.
 * Save runs permission, validation and contract checks. It then writes a copy either into the
 * owning ServiceOrder's Interventions list or through InterventionPresenter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Presenter;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel {
    /// <summary>
    /// Implements IDataErrorInfo so the view can ask Error for the whole record and the indexer for
    /// single fields. Both read the same checks on _currentIntervention, so a rule changed in one
    /// has to be changed in the other to keep field marks and save blocking consistent.
    /// </summary>
    public class InterventionViewModel : EntityViewModel<Intervention>, IDataErrorInfo {
        #region "Fields"
        /// <summary>
        /// Backs IsNew. It decides whether Save checks the ".new" or ".edit" permission and whether
        /// list mode appends or replaces. CanDelete refuses while it is set.
        /// </summary>
        private bool _isNew = false;
        /// <summary>
        /// When true, Save only puts the record into _currentServiceOrder.Interventions in memory
        /// and never calls the presenter, so persistence is left to the code that saves the service
        /// order.
        /// </summary>
        private bool _saveToList;
        /// <summary>
        /// The detail line being edited. SetItem, SetPrice, SetTaxId, SetQuantity, SetTaxValue and
        /// SetItemDescription all read or write this object, so Init, SelectNewDetail or
        /// CurrentDetail must have set it before they are called.
        /// </summary>
        private ServiceOrderDetail _detail;
        private UserPresenter _userPresenter;
        private InterventionPresenter _presenter;
        private EntityPresenter _entityPresenter;
        /// <summary>
        /// Working copy of the intervention. The CurrentIntervention setter replaces it with a deep
        /// copy, and NewEntity replaces it with a fresh object. Many getters dereference it
        /// directly, so one of these must run before the view reads the record properties.
        /// </summary>
        private Intervention _currentIntervention;
        /// <summary>
        /// Owning service order when the intervention is edited inside one. Its header values are
        /// copied into the intervention, and in list mode it receives the saved copy.
        /// </summary>
        private ServiceOrder _currentServiceOrder;
        private EquipmentPresenter _equipmentPresenter;
        private List<InterventionType> _interventionTypes;
        private List<InterventionStatus> _interventionStatuses;
        private ObservableCollection<Framework.Column> _tableViewColumns;
        private ItemPresenter _itemPresenter;
        private EntityContractPresenter _entityContractPresenter;
        /// <summary>
        /// Fixed at construction. When false, CanSave always fails with a translated message, so
        /// Save and the "save" command never proceed.
        /// </summary>
        private bool _isEditable = false;
        private EntityContract _entityContract;
        /// <summary>
        /// Concluded flag as it was when the record was assigned. OnConcludedPress uses it to
        /// decide whether its first call may push counted hours into SpentHours.
        /// </summary>
        private bool _originalConcludedValue = false;
        private int _originalEntityContractId = 0;
        private decimal _originalSpentHours = 0;
        /// <summary>
        /// Created anew by each StartTimer call. It ticks every second to refresh CounterLabel, and
        /// TimeCounterPause stops and disposes it.
        /// </summary>
        private Timer Timer;
        /// <summary>
        /// Sum of all closed hours-log periods (closure minus opening), rebuilt by
        /// UpdatePreviousCountedHours. CounterLabel adds the open period on top. Example: closed
        /// periods of 1:30 and 0:45 give 2:15.
        /// </summary>
        private TimeSpan _previousCountedHours;
        /// <summary>
        /// Cached sum of quantity times net price over the detail lines. Only
        /// CalculatePriceTotalComponents rebuilds it, and TotalComponentsPrice formats it.
        /// </summary>
        private decimal _priceTotalComponents = 0;
        /// <summary>
        /// Set once OnConcludedPress has run for this view model. Together with
        /// _originalConcludedValue, it decides whether that call copies the counted hours into
        /// SpentHours.
        /// </summary>
        private bool _firstRaiseDone;
        private DigitalArchiveViewModel _digitalArquiveViewModel;
        /// <summary>
        /// Raised by OnConcludedPress after it may have paused the counter, so the view can redraw
        /// the counter button to match.
        /// </summary>
        public event EventHandler CounterGlyphUpdateRequest;
        /// <summary>
        /// Default construction saves through the presenter (SaveToList false) and allows editing.
        /// </summary>
        public InterventionViewModel() : this(false, true)
        {

        }

        #endregion

        /// <summary>
        /// Creates the presenters it works with, then the digital archive view model and its
        /// property links, then loads the type and status lists. No intervention exists yet, so
        /// CurrentIntervention, SetIntervention or NewEntity must run before the record properties
        /// are read.
        /// </summary>
        public InterventionViewModel(bool SaveToList, bool isEditable = true)
        {
            _saveToList = SaveToList;

            _userPresenter = new UserPresenter();
            _presenter = new InterventionPresenter();
            _entityPresenter = new EntityPresenter(0);
            _equipmentPresenter = new EquipmentPresenter();
            _itemPresenter = new ItemPresenter(true);
            _entityContractPresenter = new EntityContractPresenter(false);
            _isEditable = isEditable;
            SetDigitalArquiveViewModel();
            LoadData();
        }

        #region "Attributes"

        public string EntityId
        {
            get
            {
                // Returns the customer's KeyId, or empty text when no customer is set.
                // IsEntitySelected and EquipmentPresenter are both derived from this value.
                if (_currentIntervention.Customer != null)
                {
                    return _currentIntervention.Customer.KeyId;
                }
                else
                {
                    return string.Empty;
                }
            }
            // Only a non-empty key found in GlobalVars.GlobalDictionaryEntities replaces the
            // customer. It then points the contract presenter at that entity and clears the
            // contract. An unknown key clears the contract presenter's entity and the contract but
            // keeps the previous customer. An empty key changes nothing except the two
            // notifications.
            set
            {
                Entity entity = new Entity();
                entity.KeyId = value;

                try
                {
                    if (!string.IsNullOrEmpty(entity.KeyId))
                    {
                        if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entity.KeyId))
                        {
                            _currentIntervention.Customer = GlobalVars.GlobalDictionaryEntities[entity.KeyId];
                            this.EntityContractPresenter.SetEntityId(entity.KeyId);
                            // Goes through the EntityContractId setter rather than the field. No
                            // contract id matches empty text, so the id is reset to 0,
                            // _entityContract to null, and the contract notifications are raised.
                            EntityContractId = "";
                        }
                        else
                        {
                            this.EntityContractPresenter.SetEntityId(string.Empty);
                            EntityContractId = string.Empty;
                        }
                    }

                    base.RaisePropertyChanged("IsEntitySelected");
                    base.RaisePropertyChanged("EntityName");
                }
                catch (System.Exception ex)
                {
                    // Lookup failures are shown to the user in a message and are not passed back
                    // to the binding.
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }
        public string UserName
        {
            get
            {
                if (_currentIntervention != null)
                {
                    return _currentIntervention.User.Name;
                }
                else
                {
                    return string.Empty;
                }

            }
        }

        public int EquipmentId
        {
            get
            {
                if (_currentIntervention.Equipment != null)
                {
                    return _currentIntervention.Equipment.Id;
                }
                else
                {
                    return 0;
                }
            }
            // Loads the equipment by id through the constructor's equipment presenter and stores
            // whatever it returns. Any exception is shown in a message, and the id and description
            // notifications are then skipped.
            set
            {
                try
                {
                    Equipment equipment = _equipmentPresenter.Get(value);
                    _currentIntervention.Equipment = equipment;

                    this.RaisePropertyChanged("EquipmentId");
                    this.RaisePropertyChanged("EquipmentDesc");
                }
                catch (System.Exception ex)
                {
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }

        public string EmployeeId
        {
            get
            {
                if (_currentIntervention.User != null)
                {
                    // Display form is the user id followed by the name in parentheses. For
                    // example, a user with Id 7 shows as "7 (" + name + ")".
                    return _currentIntervention.User.Id.ToString() + " (" + _currentIntervention.User.Name + ")";
                }
                else
                {
                    return "";
                }
            }
            // The setter expects the bare id as text and compares it with Id.ToString() for each
            // entry in GlobalVars.GlobalListEmployee. Empty text, or text that matches no
            // employee, keeps the current user, and both notifications are still raised.
            set
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        UserBE employee = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id.ToString() == value);
                        if (employee != null)
                        {
                            _currentIntervention.User = employee;
                        }
                    }
                    base.RaisePropertyChanged("EmployeeId");
                    base.RaisePropertyChanged("UserName");
                }
                catch (System.Exception ex)
                {
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }
        public string EntityName
        {
            get
            {
                // When the intervention's customer differs by Id from the service order's entity,
                // the intervention's own customer name is shown; otherwise the order's entity name
                // is shown. Without a service order the result is empty, even when a customer is
                // set.
                if (_currentIntervention != null && _currentServiceOrder != null)
                {
                    if (_currentIntervention.Customer.Id != _currentServiceOrder.Entity.Id)
                    {
                        return _currentIntervention.Customer.Name;
                    }
                    else
                    {
                        return _currentServiceOrder.Entity.Name;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public int InterventionId
        {
            get
            {
                if (_currentIntervention != null)
                {
                    return _currentIntervention.Id;
                }
                else
                {
                    return 0;
                }
            }
            // An id that belongs to a stored intervention loads that record through
            // CurrentIntervention, so it is deep-copied, and switches to edit mode. An id the
            // presenter returns null for only renumbers the current record. Nothing changes when
            // no record is loaded or the id is the same.
            set
            {
                if (_currentIntervention != null)
                {
                    if (_currentIntervention.Id != value)
                    {
                        Intervention existing = _presenter.Get(value);
                        if (existing != null)
                        {
                            this.CurrentIntervention = existing;
                            this.IsNew = false;
                        }
                        else
                        {
                            _currentIntervention.Id = value;
                        }
                    }
                }
                RaisePropertyChanged("InterventionId");
            }
        }

        public string EquipmentDesc
        {
            get
            {
                if (_currentIntervention != null && _currentIntervention.Equipment != null)
                {
                    return _currentIntervention.Equipment.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public DateTime? ClosureTime
        {
            get
            {
                // DateTime.MinValue is the stored marker for no closure time. The property maps it
                // to null and back so the date editor shows empty. Error and OnConcludedPress test
                // the same marker.
                if (_currentIntervention.ClosureTime == DateTime.MinValue)
                {
                    return null;
                }
                else
                {
                    return _currentIntervention.ClosureTime;
                }
            }
            set
            {
                if (value == null)
                {
                    _currentIntervention.ClosureTime = DateTime.MinValue;
                    return;
                }
                _currentIntervention.ClosureTime = (DateTime)value;
            }
        }
        public string InterventionType
        {
            get
            {
                if (_currentIntervention != null)
                {
                    return _currentIntervention.Type;
                }
                else
                {
                    return string.Empty;
                }
            }
            // Stores the text as given and does not check it against InterventionTypes.
            // NewInterventionType is the path that also creates a type that is not in the list.
            set
            {
                if (_currentIntervention != null)
                {
                    _currentIntervention.Type = value;
                }
                RaisePropertyChanged("InterventionType");
            }
        }
        public bool HasTaxIncludedPrices
        {
            // Always false here. SetPrice therefore always goes through SetNetPrice, and SetItem
            // always takes the NetPriceN column for the customer's price line.
            get { return false; }
        }
        public string InterventionStatus
        {
            get
            {
                if (_currentIntervention != null)
                {
                    return _currentIntervention.Status;
                }
                else
                {
                    return string.Empty;
                }
            }
            // Stores the status text as given. NewInterventionStatus is the path that also saves a
            // status that is not yet in the list.
            set
            {
                if (_currentIntervention != null)
                {
                    _currentIntervention.Status = value;
                }

                RaisePropertyChanged("InterventionStatus");
            }
        }


        public bool DocumentEditionEnabled
        {
            // Always true, so RemoveDetail always goes on to its row checks.
            get { return true; }
        }
        #endregion

        #region "Properties"

        public UserPresenter UserPresenter
        {
            get { return _userPresenter; }
        }

        public string InterventionDescription
        {
            get
            {
                if (_currentIntervention != null)
                {
                    return _currentIntervention.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_currentIntervention != null)
                {
                    _currentIntervention.Description = value;
                }

                RaisePropertyChanged("InterventionDescription");
            }

        }

        public EntityPresenter EntityPresenter
        {
            get { return _entityPresenter; }
        }

        public Intervention CurrentIntervention
        {
            get
            {
                return _currentIntervention;
            }
            set
            {
                // The JSON round trip yields a deep copy, so edits stay off the caller's object
                // until Save hands over its own copy. Reference identity with the passed object is
                // therefore lost.
                _currentIntervention = JsonConvert.DeserializeObject<Intervention>(JsonConvert.SerializeObject(value));
                _originalConcludedValue = _currentIntervention.Concluded;
                _originalEntityContractId = _currentIntervention.EntityContractId;
                _originalSpentHours = _currentIntervention.SpentHours;

                // Guarantees HoursLog is non-null for the counter methods. When any entry is
                // already closed, the closed periods are summed so CounterLabel shows the earlier
                // total at once.
                if (_currentIntervention.HoursLog == null)
                {
                    _currentIntervention.HoursLog = new ObservableCollection<InterventionHoursLog>();
                }
                else
                {
                    if (_currentIntervention.HoursLog.Any(x => x.ClosureTime.HasValue))
                    {
                        this.UpdatePreviousCountedHours();
                    }
                }

                // Restarts the per-second label refresh when the last log entry is still open, as
                // with a record saved while its counter was running.
                if (this.IsCounterRunning)
                {
                    this.StartTimer();
                }

                // Registers the copy, not value, as the base model, so the base class and this
                // view model work on the same object.
                base.SetModel(_currentIntervention);

                // Properties are raised before the component total is recalculated, and
                // CalculatePriceTotalComponents raises TotalComponentsPrice itself.
                this.RaiseProperties();

                this.CalculatePriceTotalComponents();
            }
        }
        public ServiceOrder CurrentServiceOrder
        {
            get
            {
                return _currentServiceOrder;
            }
            set
            {
                // Assigning an order with a record present overwrites the intervention's order
                // link, responsible user, customer and equipment with the order's values. Changes
                // made to those fields before this assignment are lost. Unlike NewEntity, this
                // setter does not copy the order's contract id.
                _currentServiceOrder = value;
                if (_currentServiceOrder != null && _currentIntervention != null)
                {
                    _currentIntervention.ServiceOrderGuid = _currentServiceOrder.Guid;
                    _currentIntervention.ServiceOrderNumber = _currentServiceOrder.Number;
                    _currentIntervention.ServiceOrderSerie = _currentServiceOrder.SerieId;
                    _currentIntervention.User = _currentServiceOrder.UserResponsible;
                    _currentIntervention.Customer = _currentServiceOrder.Entity;
                    _currentIntervention.Equipment = _currentServiceOrder.Equipment;

                    RaiseProperties();
                }
                RaisePropertyChanged("CurrentServiceOrder");
            }
        }
        public ServiceOrderDetail CurrentDetail
        {
            get
            {
                return _detail;
            }
            set
            {
                // Null is replaced by a new empty detail, so this setter never leaves _detail
                // null. A value equal to the current detail is not reassigned, and the
                // notification is raised in every case.
                if (value == null)
                {
                    _detail = new ServiceOrderDetail();
                }
                else if (!value.Equals(_detail))
                {
                    _detail = value;
                }
                RaisePropertyChanged("CurrentDetail");
            }
        }
        public List<XConfigTaxesBE> AvailableTaxList
        {
            // Rebuilt on every read. The zero-tax entry with Id 0 comes first. It is followed by a
            // clone of each configured tax that has a tax group row for the region: the
            // intervention's TaxRegion when it is set with an Id above 0, otherwise
            // GlobalVars.GlobalXConfigBE.RegionId.
            get
            {
                // Creates a list that contains zero-tax
                List<XConfigTaxesBE> list = new List<XConfigTaxesBE>();
                list.Add(new XConfigTaxesBE() { Id = 0, Tax = 0, Description = Language.Translate(32258) });

                // Creates a temporary list to hold the current region's taxes
                XConfigTaxesBE xConfigTaxesBE;
                foreach (XConfigTaxesBE xConfigTaxes in GlobalVars.GlobalListTaxes)
                {
                    xConfigTaxesBE = ((XConfigTaxesBE)xConfigTaxes.Clone());
                    // A tax is added once per matching group row. Two group rows that link the
                    // same tax and region add the same clone twice.
                    foreach (XConfigTaxGroupBE xConfigGroup in GlobalVars.GlobalListTaxesGroups)
                    {
                        if (_currentIntervention.TaxRegion != null && _currentIntervention.TaxRegion.Id > 0)
                        {
                            if (xConfigGroup.TaxId == xConfigTaxes.Id && xConfigGroup.RegionId == _currentIntervention.TaxRegion.Id)
                            {
                                list.Add(xConfigTaxesBE);
                            }
                        }
                        else if (xConfigGroup.TaxId == xConfigTaxes.Id && xConfigGroup.RegionId == GlobalVars.GlobalXConfigBE.RegionId)
                        {
                            list.Add(xConfigTaxesBE);
                        }
                    }
                }

                return list;
            }
        }
        public EquipmentPresenter EquipmentPresenter
        {
            // With a customer selected, each read builds a new presenter from the customer's key.
            // Without one, the read returns the instance created in the constructor.
            get
            {
                if (string.IsNullOrEmpty(this.EntityId))
                {
                    return _equipmentPresenter;
                }
                else
                {
                    return new EquipmentPresenter(this.EntityId);
                }
            }
        }
        public List<InterventionType> InterventionTypes
        {
            get
            {
                return _interventionTypes;
            }
            set
            {
                _interventionTypes = value;
                this.RaisePropertyChanged("InterventionTypes");
            }
        }
        public ItemPresenter ItemPresenter
        {
            get { return _itemPresenter; }
        }
        public string KmsItemId
        {
            get
            {
                return _currentIntervention.KmsItemId;
            }
            // Only keys found in GlobalVars.GlobalListItemBE are kept. Any other value, including
            // null, stores empty text.
            set
            {
                ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == value);
                if (item != null && item != null)
                {
                    _currentIntervention.KmsItemId = item.KeyId;
                }
                else
                {
                    _currentIntervention.KmsItemId = string.Empty;
                }

                this.RaisePropertyChanged("KmsItemId");
            }
        }
        public string SpentHoursItemId
        {
            get
            {
                return _currentIntervention.SpentHoursItemId;
            }
            // Same rule as KmsItemId: a key missing from GlobalVars.GlobalListItemBE is stored as
            // empty text rather than rejected.
            set
            {
                ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == value);
                if (item != null && item != null)
                {
                    _currentIntervention.SpentHoursItemId = item.KeyId;
                }
                else
                {
                    _currentIntervention.SpentHoursItemId = string.Empty;
                }

                this.RaisePropertyChanged("SpentHoursItemId");
            }
        }
        public bool IsEntitySelected
        {
            get
            {
                // Treats null, empty text and the literal "0" as no entity selected.
                return this.EntityId != null && this.EntityId != string.Empty && this.EntityId != "0";
            }
        }
        public EntityContractPresenter EntityContractPresenter
        {
            get
            {
                return _entityContractPresenter;
            }
            set { _entityContractPresenter = value; }
        }
        public string EntityContractId
        {
            get
            {
                // A contract id of 0 means no contract and is shown as empty text.
                if (_currentIntervention.EntityContractId == 0)
                {
                    return "";
                }
                else
                {
                    return _currentIntervention.EntityContractId.ToString();
                }
            }
            // Compares the text with Id.ToString() of each contract the contract presenter lists.
            // A match stores both the id and the contract object; any other value resets them to 0
            // and null. Both the id and description notifications follow.
            set
            {
                EntityContract ec = this.EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id.ToString() == value);
                if (ec != null && ec != null)
                {
                    _currentIntervention.EntityContractId = ec.Id;
                    _entityContract = ec;
                }
                else
                {
                    _currentIntervention.EntityContractId = 0;
                    _entityContract = null;
                }

                this.RaisePropertyChanged("EntityContractId");
                this.RaisePropertyChanged("EntityContractDescription");
            }
        }
        public string EntityContractDescription
        {
            // Refreshes the cached _entityContract when it is missing or holds another id, for
            // example after a record with a different contract is loaded. It then returns the
            // contract type's description. An id not found in the presenter's list yields empty
            // text.
            get
            {
                if (_currentIntervention.EntityContractId != 0)
                {
                    if (_entityContract == null || _entityContract.Id != _currentIntervention.EntityContractId)
                    {
                        _entityContract = this.EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id == _currentIntervention.EntityContractId);
                    }

                    if (_entityContract == null)
                    {
                        return string.Empty;
                    }

                    return _entityContract.ContractType.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public EntityContract EntityContract
        {
            get { return _entityContract; }
            // A non-null contract is routed through EntityContractId so the stored id and
            // notifications follow. Assigning null only clears the cached object and leaves the
            // stored id unchanged.
            set
            {
                _entityContract = value;
                if (_entityContract != null)
                {
                    this.EntityContractId = _entityContract.Id.ToString();
                }
            }
        }

        private bool _askSaveConfirmation = true;
        private List<EntityContract> _contractsToUpdate = new List<EntityContract>();

        /// <summary>
        /// Lets callers suppress the plain update confirmation in Save. The contract warning
        /// prompts are still shown.
        /// </summary>
        public bool AskSaveConfirmation
        {
            get { return _askSaveConfirmation; }
            set { _askSaveConfirmation = value; }
        }

        public bool IsCounterRunning
        {
            // Running means the last hours-log entry has no closure time, either null or MinValue.
            // An empty or null log makes the lookup throw; that is caught and read as not running.
            get
            {
                try
                {
                    InterventionHoursLog hoursLog = _currentIntervention.HoursLog.Last();
                    if (hoursLog != null)
                    {
                        return hoursLog.ClosureTime == null || hoursLog.ClosureTime == DateTime.MinValue;
                    }
                }
                catch (System.Exception)
                {
                    //Do nothing
                }

                return false;
            }
        }

        public string CounterLabel
        {
            // While running, the label shows the open entry's elapsed time plus the closed total.
            // For example, 10 minutes open plus 2:15 closed prints 00.02:25:00 after the
            // translated prefix. When stopped, the closed total is appended in parentheses only
            // when it is not zero.
            get
            {
                if (this.IsCounterRunning)
                {
                    InterventionHoursLog hoursLog = _currentIntervention.HoursLog.Last();
                    TimeSpan timeCounted = DateTime.Now - hoursLog.OpeningTime;
                    timeCounted = timeCounted.Add(_previousCountedHours);

                    return Language.Translate(42587) + " " + timeCounted.ToString(@"dd\.hh\:mm\:ss");
                }
                else
                {
                    if (_previousCountedHours != TimeSpan.Zero)
                    {
                        return String.Format(Language.Translate(42588) + " ({0})", _previousCountedHours.ToString(@"dd\.hh\:mm\:ss"));
                    }
                    else
                    {
                        return Language.Translate(42588);
                    }
                }
            }
        }

        public ObservableCollection<Framework.Column> TableViewColumns
        {
            get
            {
                // Built once, on first read. VisibleIndex sets the order of the six columns.
                // GetNextEditableColumn walks the _tableViewColumns field directly, so this getter
                // must have run before that method is used.
                if (_tableViewColumns == null)
                {
                    _tableViewColumns = new ObservableCollection<Framework.Column>();
                    _tableViewColumns.Add(new Framework.Column("ItemKeyId", Language.Translate(33902), false, null, 0, true, true) { Width = 75, VisibleIndex = 1 });
                    _tableViewColumns.Add(new Framework.Column("Description", Language.Translate(33903), false, new TextCellTemplateAttribute(200), 0, true, true) { Width = 150, VisibleIndex = 2 });
                    _tableViewColumns.Add(new Framework.Column("Quantity", Language.Translate(33904), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 50, VisibleIndex = 3 });
                    _tableViewColumns.Add(new Framework.Column("UnitPrice", Language.Translate(33905), false, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 75, VisibleIndex = 4 });
                    _tableViewColumns.Add(new Framework.Column("SerialNumber", Language.Translate(40193), false, null, 0, true, true) { Width = 120, VisibleIndex = 5 });
                    _tableViewColumns.Add(new Framework.Column("Imei", Language.Translate(37484), false, null, 0, true, true) { Width = 120, VisibleIndex = 6 });
                }

                return _tableViewColumns;
            }
        }
        public List<InterventionStatus> InterventionStatuses
        {
            get
            {
                return _interventionStatuses;
            }
            set
            {
                _interventionStatuses = value;
                RaisePropertyChanged("InterventionStatuses");
            }
        }
        public ObservableCollection<ServiceOrderDetail> DetailsList
        {
            get
            {
                // Returns the intervention's own Details collection, not a copy, so rows the grid
                // adds or removes change the working copy directly.
                return _currentIntervention.Details;
            }
        }
        public bool IsEditable
        {
            get { return _isEditable; }
        }
        #endregion
        #region "Methods"
        /// <summary>
        /// Steps run in this order: commit pending edits, permission check, CanSave, the two
        /// contract checks, the equipment owner prompt, confirmation prompts, Validate, then
        /// hand-off. Any No answer or failed check returns false before anything is written.
        /// </summary>
        public Boolean Save()
        {
            string err = string.Empty;
            // Makes the view commit any cell still being edited, so the checks below see the
            // latest values.
            base.RaiseForceCommitEditing();

            // Verificar permissões
            if (_isNew)
            {
                // The permission key is the class name plus the action. For example, an existing
                // record needs "InterventionViewModel.edit".
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(InterventionViewModel).Name + ".new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32302),
                        Language.Translate(32417));
                    // Mensagem de falta de permissão
                    return false;
                }
            }
            else
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(InterventionViewModel).Name + ".edit"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32302),
                        Language.Translate(32417)); // Mensagem de falta de permissão
                    return false;
                }
            }

            if (CanSave(out err))
            {
                MessageResult result = MessageResult.None;
                // Both contract checks run before any prompt. Each returns empty text when there
                // is nothing to report, otherwise the translated text to put in front of the
                // confirmation question.
                var contractHoursExceeded = CheckEntityContractTotalHoursExceeded();
                var checkEntityContractValidation = CheckEntityContractValidation();

                // Verifica se o equipamento está ligado a outra entidade e pergunta se quer substituir pela do documento
                if (!string.IsNullOrEmpty(this.EntityId))
                {
                    // Asks only when the equipment is tied to an entity whose key differs from the
                    // intervention's customer. A No aborts the save.
                    if (this.SelectedEquipment?.Entity != null)
                    {
                        if (this.SelectedEquipment?.Entity?.KeyId != this.EntityId)
                        {
                            result = MessageDispatcher.Show(Language.Translate(46284), Language.Translate(37532), MessageButton.YesNo, MessageImage.Question);
                            if (result == MessageResult.No)
                            {
                                return false;
                            }
                        }
                    }
                }

                // The plain update question is asked only for existing records, when both the user
                // preference and AskSaveConfirmation allow it, and only when there is no hours
                // warning, since that warning asks its own question below.
                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && this.AskSaveConfirmation && contractHoursExceeded == string.Empty)
                {
                    result = MessageDispatcher.Show(Language.Translate(37533), Language.Translate(37532), MessageButton.YesNo, MessageImage.Question);
                    if (result == MessageResult.No)
                    {
                        return false;
                    }
                }

                // Each contract warning is placed in front of the same confirmation question, and
                // a No on any of them aborts the save.
                if ( checkEntityContractValidation.ToString() != string.Empty && result != MessageResult.OK)
                {
                    result = MessageDispatcher.Show(checkEntityContractValidation + Language.Translate(37533), Language.Translate(37532), MessageButton.YesNo, MessageImage.Question);
                    if (result == MessageResult.No)
                    {
                        return false;
                    }
                }

                if (contractHoursExceeded != string.Empty && result != MessageResult.OK)
                {
                    result = MessageDispatcher.Show(contractHoursExceeded + Language.Translate(37533), Language.Translate(37532), MessageButton.YesNo, MessageImage.Question);
                    if (result == MessageResult.No)
                    {
                        return false;
                    }
                }

                // Writing proceeds for new records, after a Yes on the last prompt shown, or when
                // either confirmation switch is off. An existing record with both switches on
                // therefore needs a Yes from one of the prompts above.
                if (_isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation || !(this.AskSaveConfirmation))
                {
                    // Validate is inherited. Only its Success decides whether anything is written;
                    // a failure returns false without a message here.
                    FunctionResponse response = Validate(null);

                    if (response.Success)
                    {
                        // Clone the full object before removing the temporary row, so the UI row stays in the editable grid.
                        Intervention tmp = JsonConvert.DeserializeObject<Intervention>(JsonConvert.SerializeObject(_currentIntervention));

                        // A trailing row still in New state is the blank row added by
                        // SelectNewDetail/Init. Only the last row is checked, so an untouched row
                        // elsewhere in the list is kept.
                        if (tmp.Details != null && tmp.Details.Count > 0 && tmp.Details[tmp.Details.Count - 1].State == DetailStateType.New)
                        {
                            tmp.Details.RemoveAt(tmp.Details.Count - 1);
                        }

                        // List mode changes the order only in memory. A new record is appended. An
                        // existing one replaces the entry with the same Guid and keeps its
                        // position; if that Guid is not in the list, nothing is added.
                        if (_saveToList)
                        {
                            if (_currentServiceOrder != null)
                            {
                                if (_isNew)
                                {
                                    _currentServiceOrder.Interventions.Add(tmp);
                                }
                                else
                                {
                                    Intervention tmpIntervention = _currentServiceOrder.Interventions.FirstOrDefault(x => x.Guid == tmp.Guid);
                                    if (tmpIntervention != null)
                                    {
                                        int index = _currentServiceOrder.Interventions.IndexOf(tmpIntervention);
                                        _currentServiceOrder.Interventions[index] = tmp;
                                    }
                                }
                                // The list receives tmp, without the trailing blank row, while the
                                // saved-event receives the working copy, which still has that row.
                                this.OnEntitySaved(_currentIntervention);
                            }
                        }
                        else
                        {
                            // Direct mode persists tmp through the presenter. On success the
                            // record stops being new, listeners are told to refresh, and the
                            // working copy stays the base model.
                            if (_presenter.Save(tmp, _isNew))
                            {
                                OnResponseSuccess();
                                this.IsNew = false;
                                this.RaiseRefreshData();
                                base.SetModel(_currentIntervention);
                                this.OnEntitySaved(_currentIntervention);
                            }
                            else
                            {
                                OnResponseUnsuccess(response);
                            }
                        }
                        return true;
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37674), err);
            }

            return false;
        }
        /// <summary>
        /// Called once from the constructor. NewInterventionType and NewInterventionStatus search
        /// these lists and append to them, so they must be loaded first.
        /// </summary>
        private void LoadData()
        {
            _interventionTypes = _presenter.GetAllInterventionTypes();
            _interventionStatuses = _presenter.GetAllInterventionStatus();
        }
        /// <summary>
        /// A line is valid with a non-empty item key and description, a non-zero quantity and a
        /// unit price of at least 0. A negative quantity passes only for returnable packages, and
        /// Item is read only in that case. Example: quantity -2 on a returnable package passes,
        /// while quantity 0 never does.
        /// </summary>
        public bool ValidateDetail()
        {
            if (_detail == null) { return false; }
            if (_detail.ItemKeyId == null) { return false; }
            if (_detail.ItemKeyId == "") { return false; }
            if (_detail.Quantity < 0 && _detail.Item.ItemType != (int)ItemType.ReturnablePackage) { return false; }
            if (_detail.Quantity == 0) { return false; }
            if (_detail.UnitPrice < 0) { return false; }
            if (string.IsNullOrEmpty(_detail.Description)) { return false; }

            return true;
        }
        /// <summary>
        /// Keeps exactly one blank row at the end. A trailing New (untouched) row is reused, and a new
        /// one is appended only when the last row has been edited.
        /// </summary>
        public void SelectNewDetail()
        {
            if (this._currentIntervention.Details.Count > 0)
            {
                ServiceOrderDetail lastDetail = this._currentIntervention.Details[this._currentIntervention.Details.Count - 1];
                if (lastDetail.State == DetailStateType.New)
                {
                    this.CurrentDetail = lastDetail;
                }
                else
                {
                    // Init with AddToHeader creates a blank line, makes it _detail and appends it
                    // to Details.
                    this.Init(null, true);
                }
            }
            else
            {
                this.Init(null, true);
            }

            // The total is recalculated even when no row was added, so it reflects edits made to
            // the row that was just left.
            CalculatePriceTotalComponents();
        }
        #endregion

        /// <summary>
        /// Command entry point. The result of Save is not used here.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            Save();
        }
        /// <summary>
        /// Runs only when CanCloseRecord allows leaving the current record. The fresh intervention
        /// takes the order's header values, including its contract id, the next free id from the
        /// presenter, an opening time of now, and ToScheduler from the service-order configuration
        /// when that loads.
        /// </summary>
        public override void NewEntity(CommandParameter param = null)
        {
            if (CanCloseRecord())
            {
                _currentIntervention = new Intervention();

                if (_currentServiceOrder != null)
                {
                    _currentIntervention.ServiceOrderGuid = _currentServiceOrder.Guid;
                    _currentIntervention.ServiceOrderNumber = _currentServiceOrder.Number;
                    _currentIntervention.ServiceOrderSerie = _currentServiceOrder.SerieId;
                    _currentIntervention.User = _currentServiceOrder.UserResponsible;
                    _currentIntervention.Customer = _currentServiceOrder.Entity;
                    _currentIntervention.Equipment = _currentServiceOrder.Equipment;
                    _currentIntervention.EntityContractId = _currentServiceOrder.EntityContractId;
                }

                _currentIntervention.Id = _presenter.GetNextFreeId();
                _currentIntervention.OpeningTime = DateTime.Now;
                // Estimated conclusion is the opening time plus one day. For example, an opening
                // at 09:00 gives 09:00 on the following day.
                _currentIntervention.EstimatedConclusion = _currentIntervention.OpeningTime.AddDays(1);

                // Usa a configuração do serviço para o estado do agendamento
                ServiceOrderConfigurationData conf = new ServiceOrderConfigurationData();
                ConfigProvider prov = new ConfigProvider();
                if (prov.Get(conf))
                {
                    _currentIntervention.ToScheduler = conf.InterventionToScheduler;
                }

                // Assigning through CurrentIntervention deep-copies the new object and sets up the
                // hours log, timer state, base model and notifications. IsNew is set afterwards
                // because that setter leaves it unchanged.
                CurrentIntervention = _currentIntervention;

                IsNew = true;

                base.SetModel(_currentIntervention);

                NewExtraFieldsRegistries();

                this.CalculatePriceTotalComponents();
            }
        }
        /// <summary>
        /// New records cannot be deleted. After a successful presenter delete, this method removes
        /// the extra fields, closes the view and asks listeners to refresh. A delete the presenter
        /// refuses shows no message here.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            string err = string.Empty;

            if (CanDelete(out err))
            {
                if (_presenter.Delete(_currentIntervention))
                {
                    MessageDispatcher.ViewMessage("", Language.Translate(37674));
                    DeleteExtraFieldsRegistries();
                    CloseView();
                    this.RaiseRefreshData();
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37675), err);
            }
        }

        #region "IEntity"

        public override Boolean IsNew
        {
            get { return _isNew; }
            // Raising IsNew also matters to the digital archive, since SetDigitalArquiveViewModel
            // links this name to the archive's IsNewEntityEditable.
            protected set { _isNew = value; RaisePropertyChanged("IsNew"); }
        }

        public override string Title
        {
            get { return Language.Translate(38763); }
        }

        public override Type ModelType
        {
            get { return typeof(Intervention); }
        }

        public override Object BaseModel
        {
            get { return _currentIntervention; }
        }

        public override Intervention Model
        {
            get { return _currentIntervention; }
        }

        public override bool AllowEntityModel
        {
            get { return false; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        /// <summary>
        /// Models of any other type are ignored. An Intervention goes through CurrentIntervention,
        /// so it is deep-copied.
        /// </summary>
        public override void BaseSetModel(Object model)
        {
            if (model is Intervention)
                CurrentIntervention = (Intervention)model;
        }
        public override string[] BindingEntityKeysValues
        {
            get
            {
                string[] keys = { };
                return keys;
            }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override PresenterBase<Intervention> Presenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Only the "save" action is gated, by the same CanSave that Save uses. Every other action,
        /// and a null parameter, is allowed.
        /// </summary>
        protected override Boolean CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                if (param.Action == "save")
                {
                    String err;
                    CanSave(out err);

                    return String.IsNullOrEmpty(err);
                }
                else { return true; }
            }
            else { return true; }
        }

        #endregion

        #region "ModelViews"
        /// <summary>
        /// On an editable view the error text is Error's first failing rule, and empty text means
        /// the record can be saved.
        /// </summary>
        private bool CanSave(out string error)
        {
            if (_isEditable)
            {
                error = Error;
                if (String.IsNullOrEmpty(error))
                {
                    return true;
                }
                return false;
            }
            else
            {
                error = Language.Translate(42590);
                return false;
            }
        }
        private Boolean CanDelete(out string error)
        {
            if (_isNew)
            {
                error = Language.Translate(37666);
                return false;
            }
            else
            {
                error = string.Empty;
                return true;
            }
        }
        #endregion

        #region "Error"
        public string Error
        {
            get
            {
                // Rules run in a fixed order and only the first failure is reported. For example,
                // a record with id 0 and no description reports only the id message. The last rule
                // rejects a closure at or before the opening time, unless the closure is the
                // MinValue marker for none.
                string errors = string.Empty;

                if (_currentIntervention.Id <= 0)
                {
                    errors = Language.Translate(37667);
                }
                else if (string.IsNullOrEmpty(_currentIntervention.Status))
                {
                    errors = Language.Translate(37668);
                }
                else if (string.IsNullOrEmpty(_currentIntervention.Description))
                {
                    errors = Language.Translate(37669);
                }
                else if (string.IsNullOrEmpty(_currentIntervention.Type))
                {
                    errors = Language.Translate(37670);
                }
                else if (string.IsNullOrEmpty(_currentIntervention.EntityKeyId))
                {
                    errors = Language.Translate(37671);
                }
                else if (_currentIntervention.UserId <= 0)
                {
                    errors = Language.Translate(37672);
                }
                else if (_currentIntervention.ClosureTime != DateTime.MinValue && _currentIntervention.ClosureTime <= _currentIntervention.OpeningTime)
                {
                    errors = Language.Translate(37673);
                }

                return errors;
            }
        }

        public string this[string columnName]
        {
            // Per-field messages for the bound field names, using the same texts as Error.
            // ClosureTime has no per-field rule here, and any other name returns empty text.
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "InterventionId":
                        if (_currentIntervention.Id <= 0)
                        {
                            result = Language.Translate(37667);
                        }
                        break;
                    case "InterventionStatus":
                        if (string.IsNullOrEmpty(_currentIntervention.Status))
                        {
                            result = Language.Translate(37668);
                        }
                        break;
                    case "InterventionDescription":
                        if (string.IsNullOrEmpty(_currentIntervention.Description))
                        {
                            result = Language.Translate(37669);
                        }
                        break;
                    case "InterventionType":
                        if (string.IsNullOrEmpty(_currentIntervention.Type))
                        {
                            result = Language.Translate(37670);
                        }
                        break;
                    case "EntityId":
                        if (string.IsNullOrEmpty(_currentIntervention.EntityKeyId))
                        {
                            result = Language.Translate(37671);
                        }
                        break;
                    case "EmployeeId":
                        if (_currentIntervention.UserId <= 0)
                        {
                            result = Language.Translate(37672);
                        }
                        break;
                }
                return result;
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Comment and returnable-package lines accept only tax 0, which applies an empty TaxValue.
        /// Other items reject 0. A non-zero tax is turned into a tax code through the first group
        /// row with that TaxId, whatever its region, and the rates for that code are then loaded.
        /// Example: tax 0 on a normal item returns false and leaves the tax as it was.
        /// </summary>
        public bool SetTaxId(int taxId)
        {
            if (_detail.Item.ItemType == (int)ItemType.comment || _detail.Item.ItemType == (int)ItemType.ReturnablePackage)
            {
                if (taxId != 0)
                {
                    return false;
                }
                else
                {
                    return this.SetTaxValue(new TaxValue());
                }
            }
            else
            {
                if (taxId == 0)
                {
                    return false;
                }
                XConfigTaxGroupBE taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxId);
                return taxGroup != null && this.SetTaxCodeId(taxGroup.TaxCodeId);
            }
        }

        /// <summary>
        /// "=" builds a provisional item with KeyId "=" instead of looking one up. Otherwise an
        /// exact key is looked up. A key that finds nothing is parsed as a barcode, and the result
        /// of HandleItemBarcode is returned.
        /// </summary>
        public Boolean SetItem(String keyId)
        {
            ItemBE item;
            if (keyId == "=")
            {
                //cria um novo item
                item = new ItemBE();
                item.ItemType = 12;
                item.KeyId = "="; //provisóriamente.
            }
            else
            {
                item = this.FindItem(keyId, false);
            }
            if (item == null)
            {
                ItemBarcodeBE parsedBarCode = BarcodeGenerator.ParseBarcode(keyId);
                if (parsedBarCode != null)
                {
                    return this.HandleItemBarcode(parsedBarCode);
                }
            }
            return item != null && this.SetItem(item);
        }

        /// <summary>
        /// Looks up the dictionary by key. With SearchBarcode, a miss is parsed as a barcode and
        /// the item key inside it is looked up. The result is null when neither lookup finds an
        /// item.
        /// </summary>
        private ItemBE FindItem(string keyId, bool SearchBarcode)
        {
            ItemBE item = null;

            if (GlobalVars.GlobalDictionaryItems.ContainsKey(keyId))
            {
                item = GlobalVars.GlobalDictionaryItems[keyId];
            }


            //Provavelmente é um código de barras....
            if (item == null && SearchBarcode)
            {
                ItemBarcodeBE barCode = BarcodeGenerator.ParseBarcode(keyId);

                if (barCode != null && !string.IsNullOrEmpty(barCode.ItemKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(barCode.ItemKeyId))
                {
                    item = GlobalVars.GlobalDictionaryItems[barCode.ItemKeyId];
                }
            }

            return item;
        }

        /// <summary>
        /// Applies the barcode's item, then its quantity when that quantity is not zero. A zero
        /// quantity keeps the line's current quantity, for example the 1 set by Init.
        /// </summary>
        private bool HandleItemBarcode(ItemBarcodeBE barcode)
        {
            ItemBE item = this.FindItem(barcode.ItemKeyId, false);

            if (this.SetItem(item))
            {
                Boolean result = true;
                if (barcode.Quantity != 0)
                {
                    result = this.SetQuantity(barcode.Quantity);
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Rejects negative prices and any non-zero price on a comment line. Other prices go to the
        /// net or the tax-included setter according to HasTaxIncludedPrices.
        /// </summary>
        public Boolean SetPrice(Decimal price)
        {
            if (_detail != null && _detail.Item.ItemType == (int)ItemType.comment && price != 0)
            {
                return false;
            }

            if (price < 0)
            {
                return false;
            }
            if (HasTaxIncludedPrices)
            {
                return SetTaxIncludedPrice(price);
            }
            else
            {
                return SetNetPrice(price);
            }
        }

        /// <summary>
        /// When base.SetProperty reports a change, the tax-included price is built from the primary
        /// plus secondary tax percent, rounded to two places away from zero. Example: 10.00 at 23%
        /// plus 0% gives 2.30 tax and 12.30 total, and a tax of 0.125 rounds to 0.13. A line
        /// without a TaxValue returns false.
        /// </summary>
        private Boolean SetNetPrice(Decimal price)
        {
            Decimal oldPrice = _detail.Price.NetPrice;
            if (base.SetProperty(ref oldPrice, price, "CurrentDetail.Price"))
            {
                if (_detail.TaxValue != null)
                {
                    decimal taxes = ((XConfigTaxesBE)_detail.TaxValue).Tax + _detail.TaxValue.SecondaryTax;
                    decimal priceWithTax = Math.Round(price * (taxes / 100), 2, MidpointRounding.AwayFromZero);
                    Price p = new Price { NetPrice = price, TaxIncludedPrice = price + priceWithTax };
                    _detail.Price = p;
                    _detail.Item.RetailPrice1 = price;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Loads the rates for the code and applies them. Returns false when no primary rate is
        /// found.
        /// </summary>
        private Boolean SetTaxCodeId(int taxCodeId)
        {
            TaxValue taxValue = this.GetTaxValue(taxCodeId);
            return taxValue != null && this.SetTaxValue(taxValue);
        }

        /// <summary>
        /// Zero and negative values are refused here, even though ValidateDetail accepts negative
        /// quantities on returnable packages.
        /// </summary>
        public Boolean SetQuantity(Decimal quantity)
        {
            Decimal quantityOld = _detail.Quantity;
            if (quantity <= 0)
            {
                return false;
            }
            if (base.SetProperty(ref quantityOld, quantity, "CurrentDetail.Quantity"))
            {
                _detail.Quantity = quantityOld;
                return true;
            }

            return true;
        }
        /// <summary>
        /// Writes the tax to the line only when base.SetProperty reports a change, and returns
        /// false otherwise.
        /// </summary>
        public Boolean SetTaxValue(TaxValue taxValue)
        {
            TaxValue taxValueOld = _detail.TaxValue;
            if (base.SetProperty(ref taxValueOld, taxValue, "CurrentDetail.TaxValue"))
            {
                _detail.TaxValue = taxValueOld;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Looks up the primary and secondary rates for the code in the intervention's tax region,
        /// or in the configured default region when there is none. Only the primary rate is
        /// required: without it the result is null. A secondary rate only adds SecondaryId and
        /// SecondaryTax. All amounts start at 0, and any provider exception also yields null.
        /// </summary>
        public TaxValue GetTaxValue(Int32 taxCodeId)
        {
            XConfigTaxesBE taxValue = null;
            XConfigTaxesBE taxValueSec = null;

            try
            {
                TaxCodeProvider provider = new TaxCodeProvider();
                if (_currentIntervention.TaxRegion != null)
                {
                    taxValue = provider.GetPrimaryTax(taxCodeId, _currentIntervention.TaxRegion.Id);
                    taxValueSec = provider.GetSecondaryTax(taxCodeId, _currentIntervention.TaxRegion.Id);
                }
                else
                {
                    taxValue = provider.GetPrimaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                    taxValueSec = provider.GetSecondaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                }

                TaxValue tax = null;
                if (taxValue != null)
                {
                    tax = new TaxValue
                    {
                        Id = taxValue.Id,
                        Tax = taxValue.Tax,
                        TaxCode = taxValue.TaxCode,
                        TaxType = taxValue.TaxType,
                        Description = taxValue.Description,
                        DocumentDescription = taxValue.DocumentDescription,
                        ExemptionKeyId = taxValue.ExemptionKeyId
                    };

                    tax.TaxAmount = 0;
                    tax.TaxIncidenceAmount = 0;
                    tax.TaxTotalAmount = 0;

                    if (taxValueSec != null)
                    {
                        tax.SecondaryId = taxValueSec.Id;
                        tax.SecondaryTax = taxValueSec.Tax;
                    }
                }

                return tax;
            }
            catch
            {
            }

            return null;
        }
        /// <summary>
        /// Selects an existing type whose description matches exactly and case-sensitively.
        /// Otherwise it saves a new type through the presenter, adds it to the list and selects it;
        /// if saving fails, the selection is cleared. Null or empty input does nothing.
        /// </summary>
        public void NewInterventionType(String value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                InterventionType intervType = _interventionTypes.FirstOrDefault(x => x.Description.Equals(value));
                if (intervType != null)
                {
                    this.InterventionType = intervType.Description;
                }
                else
                {
                    intervType = new InterventionType();
                    intervType.Description = value;

                    if (_presenter.SaveInterventionType(intervType, true))
                    {
                        _interventionTypes.Add(intervType);
                        RaisePropertyChanged("InterventionTypes");
                        InterventionType = intervType.Description;
                    }
                    else
                    {
                        InterventionType = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Derives the net price by dividing out the combined tax. Example: 12.30 at 23% gives
        /// 12.30 / 1.23 = 10.00, rounded to two places.
        /// </summary>
        private Boolean SetTaxIncludedPrice(Decimal price)
        {
            Decimal priceOld = _detail.Price.TaxIncludedPrice;
            if (base.SetProperty(ref priceOld, price, "CurrentDetail.Price"))
            {
                Price p = new Price();
                decimal taxes = ((XConfigTaxesBE)_detail.TaxValue).Tax + _detail.TaxValue.SecondaryTax;
                p.TaxIncludedPrice = price;
                p.NetPrice = Math.Round(price / ((decimal)1 + taxes / 100), 2, MidpointRounding.AwayFromZero);
                _detail.Price = p;
                _detail.Item.RetailPrice1 = price;
            }

            return true;
        }

        /// <summary>
        /// Same flow as NewInterventionType, matched on Status: an exact match selects, a new
        /// status is saved and added, and a failed save clears the status.
        /// </summary>
        public void NewInterventionStatus(String value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                InterventionStatus status = _interventionStatuses.FirstOrDefault(x => x.Status.Equals(value));
                if (status != null)
                {
                    this.InterventionStatus = status.Status;
                }
                else
                {
                    status = new InterventionStatus();
                    status.Status = value;

                    if (_presenter.SaveInterventionStatus(status, true))
                    {
                        _interventionStatuses.Add(status);
                        RaisePropertyChanged("InterventionStatuses");
                        InterventionStatus = status.Status;
                    }
                    else
                    {
                        InterventionStatus = string.Empty;
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Rows still in New state, such as the blank entry row, are never removed. If the
        /// collection ends up empty, SelectNewDetail adds a fresh blank row so the grid keeps an
        /// entry point. The totals are recalculated afterwards.
        /// </summary>
        public void RemoveDetail(ServiceOrderDetail detail)
        {
            if (this.DocumentEditionEnabled)
            {
                if (detail.State == DetailStateType.New)
                {
                    return;
                }
                if (_currentIntervention.Details.Remove(detail))
                {
                    Console.WriteLine("Linha Removida");
                }

                if (_currentIntervention.Details.Count == 0)
                {
                    SelectNewDetail();
                }

                this.CalculatePriceTotalComponents();
            }
        }

        /// <summary>
        /// Writes the new description to the line's item only when base.SetProperty reports a
        /// change, and returns false otherwise.
        /// </summary>
        public bool SetItemDescription(string itemDescription)
        {
            string description = _detail.Item.Description;
            if (base.SetProperty(ref description, itemDescription, "CurrentDetail.Item.Description"))
            {
                _detail.Item.Description = description;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty name returns the first column that is both editable and visible. Otherwise the
        /// method returns the first such column after the named one, matched case-insensitively, or
        /// null when the name is unknown or nothing follows it. Example: after "quantity" it
        /// returns UnitPrice if that column is editable and visible.
        /// </summary>
        public Framework.Column GetNextEditableColumn(string fieldName)
        {
            if (fieldName == "")
            {
                foreach (Framework.Column c in _tableViewColumns)
                {
                    if (c.Editable && c.Visible)
                    {
                        return c;
                    }
                }
            }
            else
            {
                bool takeNext = false;
                foreach (Framework.Column column in _tableViewColumns)
                {
                    if (column.FieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        takeNext = true;
                    }
                    else if (takeNext)
                    {
                        if (column.Editable && column.Visible)
                        {
                            return column;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads an existing record: CurrentIntervention makes a deep copy, then the record is
        /// marked as not new.
        /// </summary>
        public void SetIntervention(Intervention intervention)
        {
            this.CurrentIntervention = intervention;
            this.IsNew = false;
        }

        /// <summary>
        /// Applies an item to the current line. A key that base.SetProperty treats as unchanged
        /// leaves the line as it is and still returns true. ItemKeyId is filled only when empty,
        /// and the line keeps a clone of the item, not the shared instance.
        /// </summary>
        public Boolean SetItem(ItemBE item)
        {
            string keyId = _detail.Item.KeyId;
            if (base.SetProperty(ref keyId, item.KeyId, "CurrentDetail.Item.KeyId"))
            {
                var old = this._detail.Item;
                if (string.IsNullOrEmpty(this._detail.ItemKeyId))
                {
                    this._detail.ItemKeyId = item.KeyId;
                }
                _detail.Item = item.Clone();

                // Comment items get price 0 and no tax lookup. Returnable packages skip the tax
                // lookup. Other items must resolve their Tax1 code; if they cannot, the old item
                // is restored and an exception with a translated message is thrown.
                if (item.ItemType != (int)ItemType.comment)
                {
                    Boolean result = false;
                    if (item.ItemType == (int)ItemType.ReturnablePackage)
                    {
                        result = true;
                    }
                    else
                    {
                        result = SetTaxCodeId(item.Tax1);
                    }

                    if (result)
                    {
                        int priceLine = 0;
                        if (this._currentIntervention.Customer != null)
                        {
                            priceLine = _currentIntervention.Customer.PriceLine;
                        }
                        if (priceLine <= 0)
                        {
                            priceLine = 1;
                        }

                        if (_detail.Item.StockControl)
                        {
                            _detail.StockFlow = StockFlow.None;
                        }
                        else
                        {
                            _detail.StockFlow = StockFlow.None;
                        }

                        switch (priceLine)
                        {
                            case 1:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice1);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice1);
                                }
                                break;

                            case 2:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice2);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice2);
                                }
                                break;
                            case 3:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice3);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice3);
                                }
                                break;
                            case 4:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice4);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice4);
                                }
                                break;
                            case 5:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice5);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice5);
                                }
                                break;
                            default:
                                if (this.HasTaxIncludedPrices)
                                {
                                    this.SetPrice(item.RetailPrice1);
                                }
                                else
                                {
                                    this.SetPrice(item.NetPrice1);
                                }
                                break;
                        }
                    }
                    else
                    {
                        this._detail.Item = old;
                        base.RaisePropertyChanged("CurrentDetail.Item.Description");
                        throw new System.Exception(Language.Translate(36288));
                    }
                }
                else
                {
                    this.SetPrice(0);
                }
                ItemGroupBE group;
                // SingleOrDefault throws when two groups share the Id. A missing group becomes an
                // empty ItemGroupBE.
                group = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == item.GroupId);
                this._detail.ItemGroup = group != null ? group : new ItemGroupBE();
                base.RaisePropertyChanged("CurrentDetail.Item.Description");
                return true;
            }
            return true;
        }

        /// <summary>
        /// Opens the item search through Search.FindEntity, starting from the current line's item
        /// when a line is set. Returns true when the search returns an item.
        /// </summary>
        public bool FindItem(out ItemBE item, string baseFilter = "")
        {

            var iPresenter = new ItemPresenter();

            if (_detail != null)
            {
                item = Search.FindEntity(iPresenter, _detail.Item, baseFilter);
            }
            else
            {
                item = Search.FindEntity(iPresenter, null, baseFilter);
            }
            return item != null;
        }

        /// <summary>
        /// Accepts a key, or a barcode that resolves to an item. Empty and unknown keys get
        /// different translated messages.
        /// </summary>
        public bool ValidateItem(string ItemId, out string errorMessage)
        {
            errorMessage = "";
            if (ItemId == null || ItemId == "")
            {
                errorMessage = Language.Translate(33884);
                return false;
            }

            ItemBE fnd = this.FindItem(ItemId, true);

            if (fnd == null)
            {
                errorMessage = Language.Translate(33885);
                return false;
            }
            return true;
        }
        #endregion #region Public Methods

        /// <summary>
        /// Makes the given line, or a new one when null is passed, the current line. A line in New
        /// state gets quantity 1 and the intervention's Guid. Lines in any other state are left as
        /// they are. With AddToHeader the line is also appended to Details.
        /// </summary>
        public void Init(ServiceOrderDetail detail, bool AddToHeader = false)
        {
            if (detail == null)
            {
                detail = new ServiceOrderDetail();
            }

            _detail = detail;

            if (_detail.State == DetailStateType.New)
            {
                _detail.Quantity = 1;
    
                _detail.DocumentGuid = this._currentIntervention.Guid;
            }

            if (AddToHeader)
            {
                this._currentIntervention.Details.Add(_detail);
            }
        }
        public void SetListInterventionStatuses(List<InterventionStatus> interventionStatuses)
        {
            _interventionStatuses = interventionStatuses;
            RaisePropertyChanged("InterventionStatuses");
        }

        public DigitalArchiveViewModel DigitalArchiveViewModel
        {
            get { return _digitalArquiveViewModel; }
        }

        /// <summary>
        /// Creates the archive view model and links this view model's ModelDigitalArchive, IsNew
        /// and Saved properties by name to the archive's CurrentEntity, IsNewEntityEditable and
        /// Saved, so the archive follows the record.
        /// </summary>
        private void SetDigitalArquiveViewModel()
        {
            _digitalArquiveViewModel = new DigitalArchiveViewModel(typeof(Intervention), true);
            base.LinkTo(_digitalArquiveViewModel, "ModelDigitalArchive", "CurrentEntity", false);
            base.LinkTo(_digitalArquiveViewModel, "IsNew", "IsNewEntityEditable", false);
            base.LinkTo(_digitalArquiveViewModel, "Saved", "Saved", false);
        }
        public DigitalArchiveEntity ModelDigitalArchive
        {
            // Builds a new DigitalArchiveEntity on every read. Its key is the intervention Guid
            // and its description is the numeric id.
            get
            {
                if (_currentIntervention != null)
                {
                    return new DigitalArchiveEntity { KeyId = _currentIntervention.Guid.ToString(), Description = _currentIntervention.Id.ToString() };
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Notifies the view of the record-bound properties after a record or service order is
        /// swapped in. A new bound property that reads _currentIntervention needs its name here as
        /// well, or the view keeps showing the old value.
        /// </summary>
        private void RaiseProperties()
        {
            base.RaisePropertyChanged("UserName");
            base.RaisePropertyChanged("EntityId");
            base.RaisePropertyChanged("EntityName");
            base.RaisePropertyChanged("EmployeeId");
            base.RaisePropertyChanged("EquipmentId");
            base.RaisePropertyChanged("DetailsList");
            base.RaisePropertyChanged("EquipmentDesc");
            base.RaisePropertyChanged("InterventionId");
            base.RaisePropertyChanged("InterventionType");
            base.RaisePropertyChanged("InterventionStatus");
            base.RaisePropertyChanged("CurrentIntervention");
            base.RaisePropertyChanged("InterventionDescription");
            base.RaisePropertyChanged("IsEntitySelected");
            base.RaisePropertyChanged("ToScheduler");
            base.RaisePropertyChanged("IsCounterRunning");
            base.RaisePropertyChanged("CounterLabel");
            base.RaisePropertyChanged("IsNew");
            base.RaisePropertyChanged("IsEditable");
            base.RaisePropertyChanged("ModelDigitalArchive");
            base.RaisePropertyChanged("EntityContractDescription");
        }

        private string CheckEntityContractValidation()
        {
            string result = string.Empty;

            var hoursExceeded = false;
            var entityContractCanceled = false;

            // Nothing is checked when the record has no contract and is not concluded, has zero
            // spent hours, or has empty text as its spent-hours item.
            if ((this._currentIntervention.EntityContractId == 0 && !this._currentIntervention.Concluded)
                || this._currentIntervention.SpentHours == 0
                || this._currentIntervention.SpentHoursItemId == string.Empty)
            {
                return result;
            }


            EntityContractProvider provider = new EntityContractProvider();
            try
            {
                var ec = provider.Get(this._currentIntervention.EntityContractId);

                if (ec != null)
                {
                    if (ec.Canceled)
                    {
                        entityContractCanceled = true;
                    }

                    // Flags an opening before the contract start or a closure after the contract
                    // end. A MinValue closure is never after the end.
                    if (ec.StartDate > _currentIntervention.OpeningTime || ec.EndDate < _currentIntervention.ClosureTime)
                        hoursExceeded = true;
                }
            }
            catch (System.Exception)
            {
                // A failed contract lookup returns its own translated message and skips the other
                // two messages.
                return Language.Translate(42593);
            }

       

            // Both messages can be returned together, joined into one text, when the contract is
            // cancelled and the dates fall outside it.
            if (entityContractCanceled)
            {
                result += Language.Translate(39649);
            }
            if (hoursExceeded)
            {
                result += Language.Translate(39650);
            }

            return result; 
        }
        #region "Timer Counter Methods"

        /// <summary>
        /// Starts a counting period. On the first start, it creates the log and sets the
        /// intervention's opening time to now. It then appends an open entry stamped now and starts
        /// the label timer.
        /// </summary>
        public void TimeCounterPlay()
        {
            if (_currentIntervention.HoursLog == null)
            {
                _currentIntervention.HoursLog = new ObservableCollection<InterventionHoursLog>();
                _currentIntervention.OpeningTime = DateTime.Now;
            }
            _currentIntervention.HoursLog.Add(new InterventionHoursLog() { InterventionGuid = _currentIntervention.Guid, OpeningTime = DateTime.Now });

            this.RaisePropertyChanged("IsCounterRunning");
            this.StartTimer();
        }

        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, so CounterLabel
        /// notifications are raised off the UI thread.
        /// </summary>
        private void StartTimer()
        {
            Timer = new Timer();
            Timer.Interval = 1000;
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();
        }

        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            this.RaisePropertyChanged("CounterLabel");
        }
        /// <summary>
        /// Closes the last log entry at the current time. Assigning it back by index makes the
        /// collection report a replacement. The timer is then stopped and disposed and the closed
        /// total is recomputed. Example: an entry opened at 10:00 and paused at 10:20 adds 20
        /// minutes.
        /// </summary>
        public void TimeCounterPause()
        {
            InterventionHoursLog hoursLog = _currentIntervention.HoursLog.Last();
            if (hoursLog != null)
            {
                int index = _currentIntervention.HoursLog.IndexOf(hoursLog);
                hoursLog.ClosureTime = DateTime.Now;
                _currentIntervention.HoursLog[index] = hoursLog;
            }
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Dispose();
            }

            this.UpdatePreviousCountedHours();

            this.RaisePropertyChanged("IsCounterRunning");
            this.RaisePropertyChanged("CounterLabel");

        }

        public void OnConcludedPress()
        {
            // Acts only when the record is concluded. It pauses a running counter, lets the view
            // update its glyph, and recomputes the closed total before using it.
            if (_currentIntervention.Concluded)
            {
                if (this.IsCounterRunning)
                {
                    this.TimeCounterPause();
                }
                {
                    if (this.CounterGlyphUpdateRequest != null)
                        this.CounterGlyphUpdateRequest(this, new EventArgs());
                }
                this.UpdatePreviousCountedHours();

                // For a record that was not concluded when loaded, the first call already applies
                // the hours. For one loaded as concluded, the first call skips them and only sets
                // the flag at the end, so later calls apply them.
                if (!_firstRaiseDone && !_originalConcludedValue)
                {
                    _firstRaiseDone = true;
                }

                // Counted time becomes decimal hours rounded to two places, for example 2:15 gives
                // 2.25. With no spent hours yet, that value is stored directly. Otherwise a Yes
                // replaces the existing value and a No adds to it, for example 1.50 plus 2.25
                // gives 3.75.
                if (_firstRaiseDone)
                {
                    if (_previousCountedHours != TimeSpan.Zero)
                    {
                        if (_currentIntervention.SpentHours == 0)
                        {
                            _currentIntervention.SpentHours = Convert.ToDecimal(Math.Round(_previousCountedHours.TotalHours, 2));
                        }
                        else if (MessageDispatcher.Show(Language.Translate(42594), Language.Translate(42595), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                        {
                            _currentIntervention.SpentHours = Convert.ToDecimal(Math.Round(_previousCountedHours.TotalHours, 2));
                        }
                        else
                        {
                            _currentIntervention.SpentHours = _currentIntervention.SpentHours + Convert.ToDecimal(Math.Round(_previousCountedHours.TotalHours, 2));
                        }
                    }
                }

                // Sets the closure time to now only when none is set, so a closure time entered
                // earlier is kept.
                if (this.ClosureTime == null)
                {
                    _currentIntervention.ClosureTime = DateTime.Now;
                    this.RaisePropertyChanged("ClosureTime");
                }
                if (!_firstRaiseDone)
                {
                    _firstRaiseDone = true;
                }

                this.RaisePropertyChanged("CurrentIntervention");
            }
        }

        /// <summary>
        /// Sums closed entries only. A null or empty log returns early and leaves the previous
        /// total unchanged rather than resetting it to zero.
        /// </summary>
        private void UpdatePreviousCountedHours()
        {
            if (_currentIntervention.HoursLog == null || _currentIntervention.HoursLog.Count == 0)
            {
                return;
            }

            _previousCountedHours = new TimeSpan();
            foreach (InterventionHoursLog hourLog in _currentIntervention.HoursLog)
            {
                if (hourLog.ClosureTime != null)
                {
                    TimeSpan countedHours = (DateTime)hourLog.ClosureTime - hourLog.OpeningTime;
                    _previousCountedHours = _previousCountedHours.Add(countedHours);
                }
            }
        }
        #endregion
        #region "Methods"

        public decimal PriceTotalComponents
        {
            get { return _priceTotalComponents; }
            set { _priceTotalComponents = value; }
        }

        public string TotalComponentsPrice
        {
            // Formats the cached total with the currency mask from GlobalVars.GlobalCurrency. The
            // value changes only when CalculatePriceTotalComponents runs.
            get
            {
                return
                    String.Format("{0:" + GlobalVars.GlobalCurrency.MaskCurrency(false, true) + "}", _priceTotalComponents);
            }

        }

        /// <summary>
        /// Sums quantity times net price over every row, including any blank row. Example: 2 x
        /// 10.00 plus 1 x 5.50 gives 25.50. Only TotalComponentsPrice is raised, not
        /// PriceTotalComponents.
        /// </summary>
        public void CalculatePriceTotalComponents()
        {
            if (this._currentIntervention != null && this._currentIntervention.Details != null && this._currentIntervention.Details.Count > 0)
            {
                _priceTotalComponents = 0;

                foreach (ServiceOrderDetail detail in this._currentIntervention.Details)
                {
                    _priceTotalComponents += detail.Quantity * detail.Price.NetPrice;
                }
            }
            else
            {
                this._priceTotalComponents = 0;
            }

            this.RaisePropertyChanged("TotalComponentsPrice");
        }

        #endregion

        public string CheckEntityContractTotalHoursExceeded()
        {
            string result = string.Empty;

            // Runs only for a concluded intervention with a contract and an empty InvoiceGuid. The
            // contract lookup and type test below sit outside the try block.
            if (this._currentIntervention.EntityContractId == 0 || !this._currentIntervention.Concluded || this._currentIntervention.InvoiceGuid != Guid.Empty)
            {
                return string.Empty;
            }

            EntityContractProvider provider = new EntityContractProvider();
            var contract = provider.Get(this._currentIntervention.EntityContractId);

            // Per-service contracts are not limited by hours here.
            if (contract.ContractType.ContractType == RalnoRa.Utils.ContractServiceType.PerService)
            {
                return string.Empty;
            }

            decimal hoursLeft = 0;
            decimal otherSpentHours = 0;

            try
            {
                // From here on, any exception, including one raised when there is no service
                // order, ends the check with no warning.
                var links = new DocumentReferenceProvider().GetAllForDocumentFromServiceOrder(this._currentServiceOrder.Guid, DocumentRelationType.ServiceOrderInterventionHours);

                // Looks at every other intervention on the order that has an invoice, and at its
                // hours link to that invoice. When the linked quantity differs from the spent
                // hours, only the difference counts; otherwise the full spent hours count.
                // Example: 5 spent with 3 linked adds 2, and 4 spent with 4 linked adds 4.
                foreach (var intervention in this._currentServiceOrder.Interventions)
                {
                    if (this._currentIntervention.Id != intervention.Id && intervention.InvoiceGuid != Guid.Empty)
                    {
                        var link = links.FirstOrDefault(x => x.DestinationDocumentGuid == intervention.InvoiceGuid && x.RelationType == DocumentRelationType.ServiceOrderInterventionHours && x.OriginBodyGuid == intervention.Guid);

                        if (link != null && link != null)
                        {
                            if (link.Quantity != intervention.SpentHours)
                            {
                                otherSpentHours += intervention.SpentHours - link.Quantity;
                            }
                            else
                            {
                                otherSpentHours += intervention.SpentHours;
                            }
                        }
                    }
                }

                otherSpentHours += this._currentIntervention.SpentHours;

                // The current intervention's hours are included in the total, which is then
                // subtracted from the hours the provider reports as available outside this order.
                // A negative remainder gives a warning with the contract id and the excess rounded
                // to three places. For example, 10 available and 12.5 used gives 2.5.
                hoursLeft = provider.GetHoursAvailableOutsideServiceOrder(this._currentIntervention.ServiceOrderGuid, this._currentIntervention.EntityContractId, false) - otherSpentHours;

                if (hoursLeft < 0)
                {
                    result = String.Format(Language.Translate(42597), this._currentIntervention.EntityContractId, Math.Round(Math.Abs(hoursLeft), 3).ToString());
                }

            }
            catch (System.Exception)
            {
                //Do nothing
                return string.Empty;
            }

            return result;
        }

        public Equipment SelectedEquipment
        {
            get
            {
                return _currentIntervention.Equipment;
            }
            // Null is ignored, so equipment cannot be cleared through this property. EquipmentId
            // or CurrentServiceOrder can replace it.
            set
            {
                if (value != null)
                {
                    _currentIntervention.Equipment = value;
                }
            }
        }

        public string DecimalMask
        {
            // Quantity format with as many fixed decimals as the sales configuration sets. For
            // example, 2 places gives "#,###,###,###,##0.00".
            get
            {
                return "#,###,###,###,##0." + new String('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces);
            }
        }
    }
}
