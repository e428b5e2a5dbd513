/*
 * Edits one RMA record for a desktop view. It keeps a JSON-cloned working copy of the record,
 * exposes its fields as bindable properties and checks them through IDataErrorInfo. Saving goes
 * either through RMAPresenter or into the in-memory RMA list of a linked service order. The
 * constructor builds the presenters and calls LoadData, so the lookup lists exist before any
 * property is read. Most setters write to the working copy only when one exists and then raise
 * change notification. The key setters (RMA id, supplier, equipment, component) first resolve the
 * entered value through a presenter. Save, NewEntity and DeleteEntity are the base class entry
 * points, and they share the record, the IsNew flag and the list-mode flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.Data;
using Newtonsoft.Json;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo, so the view gets per-field messages from the indexer and a
    /// whole-record message from Error, both built from the same rules.
    /// </summary>
    public class RMAViewModel : EntityViewModel<RMA>, IDataErrorInfo
    {
        #region Attributes

        private bool _isNew;
        /// <summary>
        /// When true, Save adds or replaces the record in the current service order's RmaList
        /// instead of calling the presenter.
        /// </summary>
        private bool _saveToList;
        /// <summary>
        /// Working copy of the record; every field property reads and writes through it and returns
        /// a default value while it is null.
        /// </summary>
        private RMA _currentRMA;
        private MenuGroups _menu;
        private RMAPresenter _presenter;
        /// <summary>
        /// Resolved objects for the stored component key and equipment id; the record itself holds
        /// only the keys.
        /// </summary>
        private ItemBE _selectedComponent;
        private Equipment _selectedEquipment;
        private List<ReturnType> _returnTypes;
        private EntityPresenter _entityPresenter;
        private ServiceOrder _currentServiceOrder;
        private List<ReturnReason> _returnReasons;
        private ItemPresenter _componentPresenter;
        private Dictionary<RMAType, string> _rmaTypes;
        private EquipmentPresenter _equipmentPresenter;
        /// <summary>
        /// When false, CanSave fails with a fixed message, which also disables the save command
        /// through CanExecute.
        /// </summary>
        private bool _isEditable;
        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless form uses direct persistence through the presenter and an editable view.
        /// </summary>
        public RMAViewModel() : this(false)
        {

        }

        public RMAViewModel(bool saveToList, bool isEditable = true)
        {
            this.SupportsDigitalArchive = true;
            _saveToList = saveToList;
            _menu = this.Menu;
            _presenter = new RMAPresenter();
            _componentPresenter = new ItemPresenter();
            _equipmentPresenter = new EquipmentPresenter();
            _isEditable = isEditable;
            // LoadData runs after the presenter is created because it reads from it; no record
            // exists yet, so properties return defaults until NewEntity or SetRMA runs.
            LoadData();
        }

        #endregion

        #region Properties

        public int RmaQtd
        {
            // No range check happens here; a negative quantity is reported later by Error and the
            // indexer.
            get => _currentRMA != null ? _currentRMA.Quantity : 0;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.Quantity = value;

                this.RaisePropertyChanged("RmaQtd");
            }
        }
        public string RmaId
        {
            get => _currentRMA != null ? _currentRMA.RmaId : string.Empty;
            set
            {
                if (_currentRMA != null)
                {
                    if (_currentRMA.RmaId != value)
                    {
                        // The presenter is searched before the service order's list, so a stored
                        // record with the same id wins over an unsaved one.
                        RMA rma = _presenter.Get(value);
                        if (rma == null && _currentServiceOrder != null)
                            rma = _currentServiceOrder.RmaList.FirstOrDefault(x => x.RmaId.Equals(value));

                        // Example: with "R1" open, entering an existing "R7" loads R7 as a fresh
                        // copy and clears IsNew, while entering an unknown "R9" only renames the
                        // open record.
                        if (rma != null)
                        {
                            this.CurrentRMA = rma;
                            this.IsNew = false;
                            // A found record tied to another service order needs confirmation: Yes
                            // moves it to the current order in the working copy only, No drops it
                            // by starting a new record.
                            if (_currentServiceOrder != null && (rma.ServiceOrderGuid != _currentServiceOrder.Guid))
                            {
                                // CurrentRMA was already replaced above, so _currentRMA here is
                                // the found record and the message shows its id.
                                if(MessageDispatcher.Show(string.Format(Language.Translate(37625), _currentRMA.RmaId), Language.Translate(37626), MessageButton.YesNo) == MessageResult.Yes)
                                {
                                    _currentRMA.ServiceOrderGuid = _currentServiceOrder.Guid;
                                    _currentRMA.ServiceOrderDesignation = _currentServiceOrder.Designation;
                                }
                                else
                                {
                                    NewEntity(null);
                                }
                            }
                        }
                        else
                            _currentRMA.RmaId = value;
                    }
                }
                // Raised even when the id did not change, so the view re-reads the stored value.
                this.RaisePropertyChanged("RmaId");
            }
        }
        public string RmaObs
        {
            get => _currentRMA != null ? _currentRMA.Observations : string.Empty;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.Observations = value;

                this.RaisePropertyChanged("RmaObs");
            }
        }
        public RMA CurrentRMA
        {
            get => _currentRMA;
            set
            {
                // Editing state is reset before loading, and when any permission flag is set the
                // base class checks edition for value.Guid first.
                this.IsBeingEdited = false;
                if (Permission.Any)
                {
                    CheckModelEdition(value.Guid);
                }

                // The Newtonsoft round-trip makes a separate object, so edits here do not reach
                // the caller's instance, such as an entry in a service order's RmaList, until Save
                // writes the copy back.
                _currentRMA = JsonConvert.DeserializeObject<RMA>(JsonConvert.SerializeObject(value));
                SetModel(_currentRMA);
                this.RaisePropertyChanged("CurrentRMA");
                // All field properties read through _currentRMA, so each one must be refreshed
                // after the record is swapped.
                this.RaiseProperties();
            }
        }
        public RMAType RmaType
        {
            // With no record the getter reports Component (the reimbursement type), the same type NewEntity assigns.
            get => _currentRMA != null ? _currentRMA.RmaType : RMAType.Component;
            set
            {
                if (_currentRMA != null)
                {
                    _currentRMA.RmaType = value;
                    // Switching to Equipment clears the selected equipment and its id; any other
                    // type clears the component selection and key. Validation follows the same
                    // pairing: Component needs an equipment id and Equipment needs a component
                    // key.
                    if (_currentRMA.RmaType == RMAType.Equipment)
                    {
                        _selectedEquipment = null;
                        _currentRMA.EquipmentId = 0;
                    }
                    else
                    {
                        _selectedComponent = null;
                        _currentRMA.ComponentKeyId = string.Empty;
                    }
                }
                this.RaisePropertyChanged("RmaType");
            }
        }
        public DateTime RmaDate
        {
            // With no record the date shows the current time.
            get => _currentRMA != null ? _currentRMA.Date : DateTime.Now;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.Date = value;

                this.RaisePropertyChanged("RmaDate");
            }
        }
        /// <summary>
        /// Read-only here; the flag comes from the stored record.
        /// </summary>
        public bool IsAssociated => _currentRMA != null ? _currentRMA.IsAssociated : false;
        public string ReturnType
        {
            get => _currentRMA != null ? _currentRMA.ReturnType : string.Empty;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.ReturnType = value;

                this.RaisePropertyChanged("ReturnType");
            }
        }
        public bool WarrantyValid
        {
            get => _currentRMA != null ? _currentRMA.WarrantyValid : false;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.WarrantyValid = value;

                this.RaisePropertyChanged("WarrantyValid");
            }
        }
        public string ReturnReason
        {
            get => _currentRMA != null ? _currentRMA.ReturnReason : string.Empty;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.ReturnReason = value;

                this.RaisePropertyChanged("ReturnReason");
            }
        }
        public bool ItemNotModified
        {
            get => _currentRMA != null ? _currentRMA.ItemNotModified : false;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.ItemNotModified = value;

                this.RaisePropertyChanged("ItemNotModified");
            }
        }
        public bool InappropriateUsage
        {
            get => _currentRMA != null ? _currentRMA.InappropriateUsage : false;
            set
            {
                if (_currentRMA != null)
                    _currentRMA.InappropriateUsage = value;

                this.RaisePropertyChanged("InappropriateUsage");
            }
        }
        public List<ReturnType> ReturnTypes
        {
            get => _returnTypes;
            set
            {
                _returnTypes = value;
                this.RaisePropertyChanged("ReturnTypes");
            }
        }        
        public ServiceOrder CurrentServiceOrder
        {
            get => _currentServiceOrder;
            set
            {
                _currentServiceOrder = value;
                // Linking an order copies its Guid, designation and equipment into the working
                // copy. Without a record only the field is stored, and NewEntity does not copy
                // these values later.
                if (_currentServiceOrder != null && _currentRMA != null)
                {
                    _currentRMA.ServiceOrderGuid = _currentServiceOrder.Guid;
                    _currentRMA.ServiceOrderDesignation = _currentServiceOrder.Designation;
                    _currentRMA.Equipment = _currentServiceOrder.Equipment;
                    RaiseProperties();
                }
                this.RaisePropertyChanged("CurrentServiceOrder");
            }
        }
        public List<ReturnReason> ReturnReasons
        {
            get => _returnReasons;
            set
            {
                _returnReasons = value;
                this.RaisePropertyChanged("ReturnReasons");
            }
        }
        public Dictionary<RMAType, string> RmaTypes => _rmaTypes;
        public EntityPresenter EntityPresenter => _entityPresenter;
        /// <summary>
        /// A new list of three translated labels is built on every read; the values are display
        /// strings, not codes.
        /// </summary>
        public List<string> RmaStatusList => new List<string>() { Language.Translate(37627), Language.Translate(37628), Language.Translate(37629) };
        public string SelectedRmaStatus
        {
            get => _currentRMA != null ? _currentRMA.Status : string.Empty;
            set
            {
                if (_currentRMA != null)
                {
                    _currentRMA.Status = value;
                }

                this.RaisePropertyChanged("SelectedRmaStatus");
            }
        }
        public string SupplierKey
        {
            get => _currentRMA != null ? _currentRMA.SupplierKey : string.Empty;
            set
            {
                if (_currentRMA != null)
                {
                    _currentRMA.SupplierKey = value;
                    // The key is resolved among customer-type entities; if it points to an entity
                    // that is not flagged as a supplier, both key and supplier are cleared. An
                    // unknown key stays stored with a null Supplier.
                    _currentRMA.Supplier = _entityPresenter.GetCustomer(value);
                    if (_currentRMA.Supplier != null && !_currentRMA.Supplier.IsSuplier)
                    {
                        _currentRMA.Supplier = null;
                        _currentRMA.SupplierKey = string.Empty;
                        // SelectedSupplier is raised only on rejection; on success the view learns
                        // of the new supplier only by re-reading.
                        this.RaisePropertyChanged("SelectedSupplier");
                    }
                }
                this.RaisePropertyChanged("SupplierKey");
            }
        }
        public Entity SelectedSupplier
        {
            get => _currentRMA != null ? _currentRMA.Supplier : null;
            set
            {
                if (_currentRMA != null)
                {
                    // Keeps SupplierKey in step with the chosen object, with an empty key for
                    // null; nothing is raised when there is no record.
                    _currentRMA.Supplier = value;
                    if (_currentRMA.Supplier != null)
                        _currentRMA.SupplierKey = _currentRMA.Supplier.KeyId;
                    else
                        _currentRMA.SupplierKey = string.Empty;

                    this.RaisePropertyChanged("SupplierKey");
                    this.RaisePropertyChanged("SelectedSupplier");
                }
            }
        }
        public string ServiceOrderDesignation => _currentRMA != null ? _currentRMA.ServiceOrderDesignation : string.Empty;
        public bool IsEditable => _isEditable;
        public int EquipmentId
        {
            get => _currentRMA != null ? _currentRMA.EquipmentId : 0;
            set
            {
                // Only a changed id is resolved. An id with no matching equipment leaves the old
                // id in place, and both notifications make the view show it again.
                if (_currentRMA != null && _currentRMA.EquipmentId != value)
                {
                    _selectedEquipment = _equipmentPresenter.Get(value);
                    if (_selectedEquipment != null)
                        _currentRMA.EquipmentId = value;

                    this.RaisePropertyChanged("EquipmentId");
                    this.RaisePropertyChanged("SelectedEquipment");
                }
            }
        }
        public Equipment SelectedEquipment
        {
            get => _selectedEquipment;
            set
            {
                // A null selection keeps the stored id; the id is cleared only by the RmaType
                // setter.
                _selectedEquipment = value;
                if (_selectedEquipment != null && _currentRMA != null)
                    _currentRMA.EquipmentId = _selectedEquipment.Id;

                this.RaisePropertyChanged("EquipmentId");
                this.RaisePropertyChanged("SelectedEquipment");
            }
        }
        public EquipmentPresenter EquipmentPresenter => _equipmentPresenter;
        public string ComponentKeyId
        {
            get => _currentRMA != null ? _currentRMA.ComponentKeyId : string.Empty;
            set
            {
                // Empty keys are ignored. An unknown key leaves the old key, and the view re-reads
                // it as with EquipmentId.
                if (_currentRMA != null && !string.IsNullOrEmpty(value) && _currentRMA.ComponentKeyId != value)
                {
                    _selectedComponent = _componentPresenter.GetItem(value);
                    if (_selectedComponent != null)
                        _currentRMA.ComponentKeyId = value;

                    this.RaisePropertyChanged("ComponentKeyId");
                    this.RaisePropertyChanged("SelectedComponent");
                }
            }
        }
        public ItemBE SelectedComponent
        {
            get => _selectedComponent;
            set
            {
                // A null selection keeps the stored key; the RmaType setter is what clears it.
                _selectedComponent = value;
                if (_selectedComponent != null && _currentRMA != null)
                    _currentRMA.ComponentKeyId = _selectedComponent.KeyId;

                this.RaisePropertyChanged("ComponentKeyId");
                this.RaisePropertyChanged("SelectedComponent");
            }
        }
        public ItemPresenter ComponentPresenter => _componentPresenter;
        #endregion
        

        #region Methods
        /// <summary>
        /// Returns false when permission, CanSave, the update prompt or Validate stops it, and true
        /// once Validate succeeds, whichever storage branch follows.
        /// </summary>
        public bool Save()
        {
            string errorMessage = String.Empty;
            // Pending edits in the view are pushed into the properties first, so the checks below
            // see the latest values.
            this.RaiseForceCommitEditing();

            if(_isNew)
            {
                // Action names are the class name plus a suffix, for example "RMAViewModel.new"
                // for new records and "RMAViewModel.edit" otherwise.
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RMAViewModel).Name + ".new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32302), Language.Translate(32417));
                    return false;
                }
            }
            else if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RMAViewModel).Name + ".edit"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32302), Language.Translate(32417));
                return false;
            }

            if (CanSave(out errorMessage))
            {
                MessageResult messageResult = MessageResult.None;

                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    messageResult = MessageDispatcher.Show(Language.Translate(37459), Language.Translate(37460), MessageButton.YesNo, MessageImage.Question);

                // Example: editing an existing record with AskUpdateConfirmation on shows a Yes/No
                // prompt and only Yes continues. New records, and users with the preference off,
                // skip the prompt.
                if (_isNew || messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // Runs the base validation with no parameter; if it fails, nothing is stored
                    // and the method falls through to false.
                    FunctionResponse response = this.Validate(null);
                    if (response.Success)
                    {
                        // List mode only updates the service order's in-memory list. Nothing is
                        // written to storage here, and IsNew is cleared once the RMA is added.
                        if (_saveToList)
                        {
                            if (_currentServiceOrder != null)
                            {
                                if (_isNew)
                                {
                                    _currentServiceOrder.RmaList.Add(_currentRMA);
                                    this.IsNew = false;
                                }
                                else
                                {
                                    // Matched by Guid rather than RmaId, so a renamed record still
                                    // replaces its own entry; a record missing from the list is
                                    // appended.
                                    RMA rma = _currentServiceOrder.RmaList.FirstOrDefault(x => x.Guid == _currentRMA.Guid);
                                    if (rma != null)
                                    {
                                        int index = _currentServiceOrder.RmaList.IndexOf(rma);
                                        _currentServiceOrder.RmaList[index] = _currentRMA;
                                    }
                                    else
                                    {
                                        _currentServiceOrder.RmaList.Add(_currentRMA);
                                    }
                                }
                                this.OnEntitySaved(_currentRMA);
                            }
                        }
                        else if (_presenter.Save(_currentRMA, _isNew))
                        {                            
                            // IsNew is cleared so the next save uses the edit permission and the
                            // update prompt, and SetModel receives the saved record again.
                            this.OnResponseSuccess();
                            this.IsNew = false;                            
                            this.RaiseRefreshData();
                            this.SetModel(_currentRMA);
                            this.OnEntitySaved(_currentRMA);
                            MessageDispatcher.ViewMessage("", Language.Translate(37630));
                            this.RaisePropertyChanged("Title");
                        }
                        else
                        {
                            // A false result from the presenter is passed to the base class with
                            // the validation response.
                            this.OnResponseUnsuccess(response);
                        }

                        return true;
                    }                    
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37626), errorMessage);
            }
            return false;
        }

        /// <summary>
        /// Fills the lookup lists and builds the type labels. The fields are assigned directly, so
        /// no change notification is raised; it is public and can be called again to reload.
        /// </summary>
        public void LoadData()
        {
            _returnTypes = _presenter.GetAllReturnTypes();
            _returnReasons = _presenter.GetAllReturnReasons();
            // Suppliers are looked up through a presenter for customer entities; SupplierKey then
            // filters them by IsSuplier.
            _entityPresenter = new EntityPresenter(EntityTypes.CUSTOMER);            
 
            _rmaTypes = new Dictionary<RMAType, string>
            {
                { RMAType.Component, Language.Translate(37631)},
                { RMAType.Equipment, Language.Translate(37632)}
            };
        }

        /// <summary>
        /// Loads an existing record as a copy and marks it as not new, so Save will use the edit
        /// permission and the update path.
        /// </summary>
        public void SetRMA(RMA rma)
        {
            CurrentRMA = rma;
            IsNew = false;
        }
        
        /// <summary>
        /// Refreshes the record-backed properties; the CurrentRMA and CurrentServiceOrder setters
        /// call it after replacing or changing the record.
        /// </summary>
        void RaiseProperties()
        {
            this.RaisePropertyChanged("RmaType");
            this.RaisePropertyChanged("RmaId");
            this.RaisePropertyChanged("SupplierKey");
            this.RaisePropertyChanged("RmaQtd");
            this.RaisePropertyChanged("ReturnType");
            this.RaisePropertyChanged("ReturnReason");
            this.RaisePropertyChanged("EquipmentId");            
            this.RaisePropertyChanged("RmaObs");
            this.RaisePropertyChanged("ItemNotModified");
            this.RaisePropertyChanged("WarrantyValid");
            this.RaisePropertyChanged("InappropriateUsage");
            this.RaisePropertyChanged("SelectedRmaStatus");
            this.RaisePropertyChanged("IsAssociated");
            this.RaisePropertyChanged("ServiceOrderDesignation");
        }
        
        public void ShowServiceOrder()
        {
            // Acts only when the record is flagged as associated; the order Guid check below also
            // skips records without a linked order.
            if (_currentRMA != null && _currentRMA.IsAssociated)
            {
                // A missing view factory means nothing is opened and no message is shown.
                ViewFactory viewFactory = Services.ViewFactoryService.GetService(typeof(ServiceOrderViewModel));
                if(viewFactory != null)
                {
                    ViewModelBase viewModel = new ServiceOrderViewModel(_currentRMA.ServiceOrderGuid);
                    if(_currentRMA.ServiceOrderGuid != Guid.Empty)
                    {
                        // The order is loaded separately through ServiceOrderProvider and handed
                        // to the view model after the view is shown.
                        ServiceOrder serviceOrder = new ServiceOrderProvider().Get(_currentRMA.ServiceOrderGuid.ToString());
                        // An existing view with the same ViewId is brought forward instead of
                        // creating a second one, unless the view model allows several instances.
                        if (viewModel.AllowMultipleInstances || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                        {
                            viewFactory.CreateOrAppendView(viewModel).Show();
                            
                        }
                        else
                        {
                            viewFactory.ViewManager.ShowView(viewModel.ViewId);
                        }
                        viewModel.BaseSetModel(serviceOrder);
                    }
                }
            }
        }
        
        /// <summary>
        /// Matching is by exact, case-sensitive string. A known type is reused; an unknown one is
        /// saved through the presenter, added to the list and selected. A failed save clears
        /// ReturnType, and empty input does nothing.
        /// </summary>
        public void NewReturnType(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                ReturnType newReturnType = _returnTypes.FirstOrDefault(x => x.Type.Equals(value));
                if (newReturnType != null)
                    this.ReturnType = newReturnType.Type;
                else
                {
                    newReturnType = new ReturnType() { Type = value };
                    if (_presenter.SaveReturnType(newReturnType, true))
                    {
                        _returnTypes.Add(newReturnType);
                        this.ReturnType = newReturnType.Type;
                        this.RaisePropertyChanged("ReturnTypes");
                    }
                    else
                        this.ReturnType = string.Empty;
                }
            }
        }
        
        /// <summary>
        /// Same flow as NewReturnType for reasons; here the list notification is raised before the
        /// value is selected.
        /// </summary>
        public void NewReturnReason(string value)
        {
            if (!string.IsNullOrEmpty(value)){

                ReturnReason returnReason = _returnReasons.FirstOrDefault(x => x.Reason.Equals(value));
                if (returnReason != null)
                    this.ReturnReason = returnReason.Reason;
                else
                {
                    returnReason = new ReturnReason() { Reason = value };
                    if (_presenter.SaveReturnReason(returnReason, true))
                    {
                        _returnReasons.Add(returnReason);
                        this.RaisePropertyChanged("ReturnReasons");
                        this.ReturnReason = returnReason.Reason;                        
                    }
                    else
                        this.ReturnReason = string.Empty;
                }
            }
        }
        
        /// <summary>
        /// For an editable view the result comes from the whole-record Error; a read-only view
        /// fails with a fixed message whatever the data.
        /// </summary>
        bool CanSave(out string error)
        {
            if (_isEditable)
            {
                error = this.Error;
                if (string.IsNullOrEmpty(error))
                    return true;
            }
            else
            {
                error = Language.Translate(42590);
            }
            return false;
        }
        
        /// <summary>
        /// New records and records tied to a service order cannot be deleted; error is empty only
        /// when this returns true.
        /// </summary>
        bool CanDelete(out string error)
        {
            if (_isNew)
            {
                error = Language.Translate(37633);
                return false;
            }

            if (_currentRMA.ServiceOrderGuid != Guid.Empty)
            {
                error = Language.Translate(37634);
                return false;
            }
            error = String.Empty;
            return true;
        }
        /// <summary>
        /// Returns only the first failed rule, checked in this order: id, negative quantity,
        /// type-specific key, status, supplier key. It is empty when there is no record. Example:
        /// id "R1", quantity 0, type Component and EquipmentId 0 reports the equipment message even
        /// if status and supplier are also empty.
        /// </summary>
        public string Error
        {
            get
            {
                string error = string.Empty;

                if (_currentRMA != null)
                {
                    if (string.IsNullOrEmpty(_currentRMA.RmaId))
                        error = Language.Translate(37635);
                    else if (_currentRMA.Quantity < 0)
                        error = Language.Translate(37636);
                    else if(_currentRMA.RmaType == RMAType.Component && _currentRMA.EquipmentId == 0)
                        error = Language.Translate(37637);
                    else if (_currentRMA.RmaType == RMAType.Equipment && string.IsNullOrEmpty(_currentRMA.ComponentKeyId))
                        error = Language.Translate(37638);
                    else
                    {
                        if (string.IsNullOrEmpty(_currentRMA.Status))
                            error = Language.Translate(37640);
                        else if (string.IsNullOrEmpty(_currentRMA.SupplierKey))
                            error = Language.Translate(37641);
                    }
                }
                return error;
            }
        }
        /// <summary>
        /// Per-field messages keyed by property name for the view's binding. RmaType, RmaDate and
        /// any other name report nothing. Because the rules match Error, a field flagged here also
        /// blocks Save.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (_currentRMA != null)
                {
                    switch (columnName)
                    {
                        case "RmaType":
                            break;
                        case "RmaId":
                            if (string.IsNullOrEmpty(_currentRMA.RmaId))
                                result = Language.Translate(37635);
                            break;
                        case "RmaQtd":
                            if (_currentRMA.Quantity < 0)
                                result = Language.Translate(37636);
                            break;
                        case "EquipmentId":
                            if (_currentRMA.RmaType == RMAType.Component && _currentRMA.EquipmentId == 0)
                                result = Language.Translate(37637);
                            break;
                        case "ComponentKeyId":
                            if (_currentRMA.RmaType == RMAType.Equipment && string.IsNullOrEmpty(_currentRMA.ComponentKeyId))
                                result = Language.Translate(37638);
                            break;
                        case "RmaDate":
                            break;
                        case "SelectedRmaStatus":
                            if (string.IsNullOrEmpty(_currentRMA.Status))
                                result = Language.Translate(37640);
                            break;
                        case "SupplierKey":
                            if (string.IsNullOrEmpty(_currentRMA.SupplierKey))
                                result = Language.Translate(37641);
                            break;
                        default:
                            break;
                    }
                }
                return result;
            }
        }
        #endregion

        #region ViewModelBase Implementation
        /// <summary>
        /// The parameter is ignored and the result of Save is discarded.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            this.Save();
        }

        public override void NewEntity(CommandParameter param)
        {
            // Nothing changes unless the base class lets the current record be closed.
            if (CanCloseRecord())
            {
                _currentRMA = new RMA();
                // The id comes from the presenter, and the type starts as Component, matching the
                // RmaType getter's default.
                _currentRMA.RmaId = _presenter.GetNextFreeId();
                _currentRMA.RmaType = RMAType.Component;
                _currentRMA.IsNew = true;
                // Going through CurrentRMA replaces _currentRMA with a JSON copy of this new
                // instance and raises every field property.
                this.CurrentRMA = _currentRMA;
                IsNew = true;
                this.SetModel(_currentRMA);
                // Extra-field registries are created after the model is set, so they belong to the
                // new record.
                NewExtraFieldsRegistries();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            // Checks delete permission, then CanDelete, then the presenter; a false result from
            // the presenter shows no message here.
            if (this.Permission.Delete)
            {
                string error = string.Empty;
                if (this.CanDelete(out error))
                {
                    if (_presenter.Delete(_currentRMA))
                    {
                        MessageDispatcher.ViewMessage("", Language.Translate(37642));
                        this.DeleteExtraFieldsRegistries();
                        // After a delete the model is cleared and the view closed before lists are
                        // refreshed.
                        this.SetModel(null);
                        this.CloseView(null);
                        this.RaiseRefreshData();
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37626), error);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32302), Language.Translate(32306));
            }
        }

        public override RMA Model => _currentRMA;

        /// <summary>
        /// The setter is protected, so IsNew changes only through Save, NewEntity, SetRMA or the
        /// RmaId lookup.
        /// </summary>
        public override bool IsNew
        {
            get => _isNew;
            protected set
            {
                _isNew = value;
                this.RaisePropertyChanged("IsNew");
            }
        }

        public override string Title => "RMA";

        public override Type ModelType => typeof(RMA);

        public override object BaseModel => _currentRMA;

        /// <summary>
        /// The type is taken from the current key value at read time, so it needs a loaded record
        /// with an id.
        /// </summary>
        public override Type ModelKeyType => this.Model.RmaId.GetType();

        public override string ModelKeyString => this.Model.RmaId;

        public override bool AllowEntityModel => false;

        protected override bool AllowExtraFieldsConfig => true;

        /// <summary>
        /// Always a single element: the RMA id, or an empty string when no model is loaded.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (this.Model != null)
                    return new string[] { this.Model.RmaId };

                return new string[] { string.Empty };
            }
        }

        public override PresenterBase BasePresenter => _presenter;

        public override PresenterBase<RMA> Presenter => _presenter;

        /// <summary>
        /// Only the "save" action is gated, through CanSave, so a read-only view or any Error
        /// message disables saving; a null parameter and all other actions are allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                if (param.Action == "save")
                {
                    this.CanSave(out string error);
                    return string.IsNullOrEmpty(error);
                }
                return true;

            }
            return true;
        }

        #endregion
    }
}
