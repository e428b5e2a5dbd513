/*
 * Backs the bindable fields of a service-order edit screen, such as customer entity, equipment,
 * responsible employee, VAT, country, status and contract, by reading and writing the wrapped
 * `_serviceOrder`. Setters look values up in the shared caches on `GlobalVars`, fall back to
 * placeholder objects, and raise change notifications for every dependent field so the view
 * rebinds together. `CanExecute` gates commands first by user permission and then by the ordered
 * checks in `CanSaveServiceOrder` and `CanDeleteServiceOrder`. `SaveServiceOrder` pushes pending
 * bindings, validates, records a state-history entry, persists through `_presenter` and then runs
 * its post-save steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ServiceOrderViewModel : EntityViewModel<ServiceOrder>, IDataErrorInfo
    {
        /// <summary>
        /// A new presenter built with argument 0 is returned on every read and nothing is cached,
        /// so each binding read gets its own instance.
        /// </summary>
        public Presenter.EntityPresenter EntityPresenter
        {
            get { return new Presenter.EntityPresenter(0); }
        }

        public EquipmentPresenter EquipmentPresenter
        {
            get
            {
                // The presenter is limited to the current customer only when `EntityId` is not "0"
                // and that key exists in `GlobalListEntity`. With no entity selected, `EntityId`
                // yields "", which passes the "0" test but then usually fails the lookup and gets
                // the unfiltered presenter.
                if (EntityId != "0" && GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == EntityId) != null)
                    return new EquipmentPresenter(EntityId);
                else
                    return new EquipmentPresenter();
            }
        }

        public UserPresenter UserPresenter
        {
            // A fresh user presenter is built per read, with inactive users hidden.
            get { return new UserPresenter() { HideInactiveUser = true }; }
        }
        public ServiceOrderPresenter ServiceOrderPresenter
        {
            get { return _presenter; }
        }

        private ObservableCollection<Accessory> _allAccessories;
        public ObservableCollection<Accessory> AllAccessories
        {
            get { return _allAccessories; }
            set
            {
                _allAccessories = value;
                RaisePropertyChanged("AllAccessories");
            }
        }

        public ObservableCollection<Accessory> SelectedAccessories
        {
            // Reads and writes go straight to the order's own accessory collection, so assigning
            // here replaces the order's accessories. `_serviceOrder` must already exist.
            get { return _serviceOrder.Accessories; }
            set
            {
                _serviceOrder.Accessories = value;
                RaisePropertyChanged("SelectedAccessories");
            }
        }

        private List<InterventionTask> _defaultTasks;
        public List<InterventionTask> DefaultTasks
        {
            // The default-task list and selected task are plain holders without notifications.
            // `RaiseProperties` raises "DefaultTasks" when the view must refresh them.
            get { return _defaultTasks; }
            set { _defaultTasks = value; }
        }

        private InterventionTask _selectedDefaultTask;
        public InterventionTask SelectedDefaultTask
        {
            get { return _selectedDefaultTask; }
            set { _selectedDefaultTask = value; }
        }

        public int EquipmentKeyId
        {
            get
            {
                // With no equipment on the order the key reads as 0, the same value the setter
                // treats as "no equipment".
                if (_serviceOrder.Equipment != null)
                    return _serviceOrder.Equipment.Id;
                else
                    return 0;
            }
            set
            {
                Equipment tempEquipment = new Equipment() { Id = value };
                try
                {
                    // Equipment is resolved by id against the shared global equipment collection.
                    Equipment temp = GlobalVars.GlobalListEquipment.FirstOrDefault(x => x.Id == value);
                    if (temp != null)
                    {
                        // A cached equipment whose model is missing from the current model list
                        // has that model appended with `Temporary` set, so the model selector can
                        // still show it. This is skipped when the list is null or the model key is
                        // empty.
                        if (temp.Model != null && !string.IsNullOrEmpty(temp.Model.KeyId) && _equipmentModelList != null && _equipmentModelList.FirstOrDefault(x => x.KeyId == temp.Model.KeyId) == null)
                        {
                            temp.Model.Temporary = true;
                            _equipmentModelList.Add(temp.Model);
                            RaisePropertyChanged("EquipmentModelList");
                        }
                        // A known equipment is assigned as the cached instance itself and locked
                        // for editing. A value of 0 instead installs a blank `Equipment` with Id 0
                        // and unlocks editing. A non-zero id missing from the cache leaves the
                        // current equipment in place, yet the notifications and
                        // `LoadAccessories(true)` below still run.
                        _serviceOrder.Equipment = temp;
                        _canEditEquipment = false;
                    }
                    else if (tempEquipment.Id == 0)
                    {
                        _serviceOrder.Equipment = tempEquipment;
                        _canEditEquipment = true;
                    }

                    RaisePropertyChanged("ServiceOrder");
                    RaisePropertyChanged("ServiceOrderStatusKeyId");
                    RaisePropertyChanged("Equipment");
                    RaisePropertyChanged("CanEditEquipment");
                    RaisePropertyChanged("EquipmentTypeKeyId");
                    RaisePropertyChanged("CurrentEquipmentBrandKeyId");
                    RaisePropertyChanged("CurrentEquipmentModelKeyId");

                    // `LoadAccessories(true)` runs after every non-throwing path, including the
                    // case where the equipment did not change.
                    LoadAccessories(true);
                }
                catch (Exception ex)
                {
                    // Failures are reported to the user and swallowed, so the binding engine never
                    // sees an exception from this setter.
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }

        public bool CanEditEquipment
        {
            get { return _canEditEquipment; }
        }

        public bool IsExpandedEntityInfo
        {
            get { return _isExpandedEntityInfo; }
            set { _isExpandedEntityInfo = value; }
        }

        public bool IsExpandedEquipmentInfo
        {
            get { return _isExpandedEquipmentInfo; }
            set { _isExpandedEquipmentInfo = value; }
        }

        public string EntityId
        {
            get
            {
                // Yields "" when no entity is set. `IsEntitySelected` and
                // `VerifyCustomerEquipment` treat "" as "nothing selected".
                if (_serviceOrder.Entity != null)
                    return _serviceOrder.Entity.KeyId;
                else
                    return "";
            }
            set
            {
                Entity tempEntity = new Entity() { KeyId = value };
                try
                {
                    // Only keys present in `GlobalDictionaryEntities` change the order. Empty or
                    // unknown values change nothing, but the notifications below still fire.
                    // Reaching the "0" branch therefore also needs key "0" in that dictionary.
                    if (!string.IsNullOrEmpty(tempEntity.KeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(tempEntity.KeyId))
                    {
                        // The cached entity is cloned, so later edits to the order's customer
                        // (VAT, country) act on the clone.
                        _serviceOrder.Entity = GlobalVars.GlobalDictionaryEntities[tempEntity.KeyId].Clone();
                        // An inactive customer triggers a warning but is still assigned.
                        if (_serviceOrder.Entity.Inactive)
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Cliente inativa! Deixará de poder selecionar esta entidade!"), Language.Translate("Para poder selecionar deve definir como ativa na nota do cliente."));

                        if (tempEntity.KeyId != "0")
                        {
                            // Picking a real customer resets equipment through the
                            // `EquipmentKeyId` setter, which installs blank equipment and reloads
                            // accessories. It then points the contract presenter at the new
                            // customer. Any existing contract is cleared through the
                            // `EntityContractId` setter, which finds no match for "" and zeroes
                            // the id.
                            EquipmentKeyId = 0;
                            RaisePropertyChanged("EquipmentKeyId");
                            //reset contrato se existente
                            EntityContractPresenter.SetEntityId(tempEntity.KeyId);
                            if (_serviceOrder.EntityContractId != 0)
                                EntityContractId = "";
                            
                        }
                        else
                        {
                            // Key "0" swaps the clone for a fresh `IsNew` entity with no types.
                            // Its country comes from `CustomerCountryCode`, which at this point
                            // still reads the clone assigned above, or the client default.
                            // Equipment is not reset in this branch.
                            Entity ent = new Entity() { KeyId = "0", IsNew = true, Types = new Dictionary<int, EntityTypes>(), Country = CustomerCountryCode.Key };
                            _serviceOrder.Entity = ent;
                            //reset contrato se existente
                            EntityContractPresenter.SetEntityId(tempEntity.KeyId);
                            if (_serviceOrder.EntityContractId != 0)
                                EntityContractId = "";
                        }
                    }

                    RaisePropertyChanged("ServiceOrder");
                    RaisePropertyChanged("ServiceOrderStatusKeyId");
                    RaisePropertyChanged("CustomerVat");
                    RaisePropertyChanged("CustomerDocumentEditEnable");
                    RaisePropertyChanged("PostalCodeRegex");
                    RaisePropertyChanged("IsEntitySelected");
                    RaisePropertyChanged("EntityContractId");
                }
                catch (Exception ex)
                {
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }

        public string EmployeeId
        {
            get
            {
                // Displays as "id (name)", for example "12 (Name)". The setter compares against
                // `Id.ToString()` alone, so it expects "12"; the display form matches no employee.
                if (_serviceOrder.UserResponsible != null)
                    return _serviceOrder.UserResponsible.Id.ToString() + " (" + _serviceOrder.UserResponsible.Name + ")";
                else
                    return "";
            }
            set
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        UserBE EmployeeDB = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id.ToString() == value);
                        // Unknown ids, inactive employees and empty input all keep the previous
                        // responsible user. The notification is raised anyway so the view shows
                        // the kept value again.
                        if (EmployeeDB != null && !EmployeeDB.Inactive)
                            _serviceOrder.UserResponsible = EmployeeDB;
                    }
                    RaisePropertyChanged("EmployeeId");
                }
                catch (Exception ex)
                {
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }

        public bool CustomerDocumentEditEnable
        {
            get
            {
                // Customer document fields are editable when the client country code is not 351,
                // when the customer is the "0" placeholder, or on a new order whose VAT is
                // non-empty and not "999999990". Every other case is read-only. An entity must be
                // set on the order.
                if (SolroMex.ClientCountryCode != 351)
                    return true;

                if (this._serviceOrder.Entity.KeyId == "0")
                    return true;

                if (this.IsNew && !String.IsNullOrEmpty(this._serviceOrder.Entity.Vat) && !this._serviceOrder.Entity.Vat.Equals("999999990"))
                    return true;

                return false;
            }
        }

        public Dictionary<string, string> Countries
        {
            get
            {
                return _countries;
            }
        }

        public KeyValuePair<string, string> CustomerCountryCode
        {
            get
            {
                if (this._serviceOrder.Entity != null)
                {
                    string temp;
                    // An empty or null country is turned into "" before lookup, because
                    // `Dictionary.TryGetValue` throws on a null key. A missing, empty or unknown
                    // country falls back to the code derived from `SolroMex.ClientCountryCode`.
                    // That code must be a key in `Countries`, or the indexer throws
                    // `KeyNotFoundException`.
                    if (!Countries.TryGetValue((string.IsNullOrEmpty(this._serviceOrder.Entity.Country)) ? "" : this._serviceOrder.Entity.Country, out temp))
                    {
                        return new KeyValuePair<string, string>(RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode), this.Countries[RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode)]);
                    }
                    return new KeyValuePair<string, string>(this._serviceOrder.Entity.Country, this.Countries[this._serviceOrder.Entity.Country]);
                }
                // With no entity at all, the same client-default country pair is returned.
                return new KeyValuePair<string, string>(RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode), this.Countries[RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode)]);
            }
            set
            {
                // A non-empty VAT is checked against the newly chosen country. If it fails, the
                // user is told, the VAT is cleared through the `CustomerVat` setter (so its lookup
                // and notifications run too) and the country is left unchanged. Otherwise only the
                // country key is stored on the entity.
                if (!String.IsNullOrEmpty(this.CustomerVat) && !RalnoRa.Utils.FunctionValidation.ValidateVat(this.CustomerVat, value.Key))
                {
                    MessageDispatcher.Show(Language.Translate("Identificador inválido!"));
                    this.CustomerVat = string.Empty;
                }
                else
                {
                    this._serviceOrder.Entity.Country = value.Key;
                }

                this.RaisePropertyChanged("CustomerCountryCode");
                this.RaisePropertyChanged("PostalCodeRegex");
            }
        }

        public string PostalCodeRegex
        {
            get
            {
                // Passes null when there is no entity, otherwise the entity's stored country as
                // is, without the default fallback `CustomerCountryCode` applies.
                return Localization.GetCountryPostalCodeRegex(this._serviceOrder.Entity == null ? null : this._serviceOrder.Entity.Country);
            }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get { return _documentsSeriesList; }
            set
            {
                // Null assignments are ignored, so the list `CanSaveServiceOrder` scans with
                // `SingleOrDefault` is never replaced by null here.
                if (value != null)
                {
                    _documentsSeriesList = value;
                    RaisePropertyChanged("DocumentsSeriesList");
                }
            }
        }

        public int Series
        {
            get { return _serviceOrder.SerieId; }
            set
            {
                _serviceOrder.SerieId = value;

                // On an order that is already saved, changing the series calls `NewEntity(null)`
                // right after storing the new `SerieId`. The setter raises no notification of its
                // own.
                if (!IsNew)
                {
                    NewEntity(null);
                }
            }
        }

        public string CustomerVat
        {
            get
            {
                if (_serviceOrder.Entity != null && !string.IsNullOrEmpty(_serviceOrder.Entity.Vat))
                    return _serviceOrder.Entity.Vat;
                else
                    return "";
            }
            set
            {
                // Any entity in `GlobalListEntity` with the same VAT triggers a prompt. Answering
                // Yes switches the whole customer through the `EntityId` setter instead of storing
                // the VAT.
                Entity EntityDB = GlobalVars.GlobalListEntity.FirstOrDefault(c => c.Vat == value);

                if (EntityDB != null && MessageDispatcher.Show(Language.Translate("Já existe outra entidade na base de dados com o NIF indicado. Este regista foi preenchido automaticamente.\nPretende alterar a informação e selecionar a outra entidade já registada na base de dados?"), Language.Translate("Assistência"), MessageButton.YesNo, MessageImage.Warning) == MessageResult.Yes)
                {
                    EntityId = EntityDB.KeyId;
                }
                else
                {
                    try
                    {
                        // With no customer yet, `EntityId` is set to "0" so a placeholder entity
                        // can receive the VAT. That setter only creates it when key "0" is in
                        // `GlobalDictionaryEntities`; otherwise `Entity` stays null, the
                        // assignment throws, and the catch reports it.
                        if (string.IsNullOrEmpty(EntityId))
                            EntityId = "0";
                     
                        _serviceOrder.Entity.Vat = value;
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.Show(ex.Message);
                    }
                }

                RaisePropertyChanged("ServiceOrder");
                RaisePropertyChanged("ServiceOrderStatusKeyId");
                RaisePropertyChanged("CustomerDocumentEditEnable");
                RaisePropertyChanged("PostalCodeRegex");
                RaisePropertyChanged("EntityId");
            }
        }

        public string ServiceOrderStatusKeyId
        {
            get
            {
                // Assumes `Status` is set; the save check treats a null status as an error before
                // any save.
                return _serviceOrder.Status.KeyId;
            }
            set
            {
                // Keys are matched case-insensitively against the loaded state list. An unknown
                // key leaves the status unchanged and raises nothing.
                ServiceOrderState newServiceOrderStatus = _serviceOrderStatesList.FirstOrDefault(x => x.KeyId.Equals(value, StringComparison.InvariantCultureIgnoreCase));

                if (newServiceOrderStatus != null)
                {
                    _serviceOrder.Status = newServiceOrderStatus;
                    RaisePropertyChanged("ServiceOrderStatusKeyId");
                }
            }
        }

        public bool DocumentEditionEnabled
        {
            get
            {
                return !_serviceOrder.Closed;
            }
        }

        public double AccessoryDescriptionWidth
        {
            get
            {
                return _accessoryDescriptionWidth;
            }
            set
            {
                // The width only grows: 120 followed by 90 keeps 120. The stored value ends up as
                // the largest width ever reported.
                if (value > _accessoryDescriptionWidth)
                {
                    _accessoryDescriptionWidth = value;
                    RaisePropertyChanged("AccessoryDescriptionWidth");
                }
            }
        }

        public List<ServiceOrderState> ServiceOrderStatesList
        {

            get { return _serviceOrderStatesList; }
        }

        public ObservableCollection<Equipment> EquipmentList
        {
            // Returns the shared global equipment collection itself, so changes to it are seen by
            // every view bound here.
            get { return GlobalVars.GlobalListEquipment; }
        }

        public List<ServiceOrderPriority> ServiceOrderPriorityList
        {
            get { return _serviceOrderPriorityList; }
        }

        public ObservableCollection<EquipmentBrand> EquipmentBrandList
        {
            get { return _equipmentBrandList; }
        }

        public ObservableCollection<EquipmentModel> EquipmentModelList
        {
            get { return _equipmentModelList; }
        }

        public List<EquipmentType> EquipmentTypeList
        {
            get { return _equipmentTypeList; }
        }

        public List<AssistanceType> AssistanceTypeList
        {
            get { return _assistanceTypeList; }
        }

        public string AssistanceTypeKeyId
        {
            get { return _serviceOrder.AssistanceType != null ? _serviceOrder.AssistanceType.KeyId : null; }
            set
            {
                // Assigns through the `ServiceOrder` property. An unknown key yields null, which
                // `CanSaveServiceOrder` then reports as a missing assistance type.
                ServiceOrder.AssistanceType = _assistanceTypeList.FirstOrDefault(x => x.KeyId == value);
            }
        }

        public bool IsEntitySelected
        {
            // True only for a real customer key. "" (none) and "0" (new placeholder customer) both
            // count as not selected.
            get { return EntityId != null && EntityId != string.Empty && EntityId != "0"; }
        }

        private RalnoRa.Presenter.EntityContractPresenter _entityContractPresenter;
        public RalnoRa.Presenter.EntityContractPresenter EntityContractPresenter
        {
            get { return _entityContractPresenter; }
            set { _entityContractPresenter = value; }
        }

        public string EntityContractId
        {
            get { return _serviceOrder.EntityContractId == 0 ? "" : _serviceOrder.EntityContractId.ToString(); }
            set
            {
                // Contracts are looked up by id text in the list from
                // `EntityContractPresenter.GetEntityList(false)`, so `EntityContractPresenter`
                // must be set. No match, including "", zeroes the order's contract id and clears
                // the cached contract.
                EntityContract obj = EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id.ToString() == value);
                if (obj != null && obj != null)
                {
                    _serviceOrder.EntityContractId = obj.Id;
                    _entityContract = obj;
                }
                else
                {
                    _serviceOrder.EntityContractId = 0;
                    _entityContract = null;
                }
                RaisePropertyChanged("EntityContractDescription");
            }
        }

        public string EntityContractDescription
        {
            // The cached contract is refetched when it is null or its id differs from the order's,
            // for example order id 7 while the cache still holds contract 3. The result is empty
            // for id 0 or when nothing is found. Otherwise the contract type's description is
            // returned.
            get { if (_serviceOrder.EntityContractId != 0) { if (_entityContract == null || _entityContract.Id != _serviceOrder.EntityContractId) { _entityContract = EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id == _serviceOrder.EntityContractId); } if (_entityContract == null) { return String.Empty; } return _entityContract.ContractType.Description; } return String.Empty; }
        }

        public EntityContract EntityContract
        {
            get { return _entityContract; }
            set
            {
                // A non-null contract is routed through `EntityContractId`, which syncs the
                // order's id and replaces `_entityContract` with the presenter's instance, or null
                // if that list lacks it. Assigning null only clears the cache and keeps the
                // order's contract id.
                _entityContract = value;
                if (_entityContract != null)
                    EntityContractId = _entityContract.Id.ToString();
            }
        }

        public ServiceOrderConfigurationData ServiceOrderConfig
        {
            get
            {
                // Configuration is loaded once, on first access, by filling a new data object
                // through a `ConfigProvider` kept in `_serviceOrderConfigProvider`. Later reads
                // return the same object.
                if (_serviceOrderConfig == null)
                {
                    _serviceOrderConfig = new ServiceOrderConfigurationData();
                    _serviceOrderConfigProvider = new ConfigProvider();
                    _serviceOrderConfigProvider.Get(_serviceOrderConfig);
                }
                return _serviceOrderConfig;
            }
        }

        public void AddNewBrand(string displayText)
        {
            // The typed text serves as both key and description of a `Temporary` brand set on the
            // current equipment, which must not be null. `Model` returns `_serviceOrder`, so the
            // brand added to the list is that same object. The model list is then rebuilt for the
            // new brand.
            _serviceOrder.Equipment.Brand = new EquipmentBrand() { KeyId = displayText, Description = displayText, Temporary = true };
            _equipmentBrandList.Add(Model.Equipment.Brand);
            RaisePropertyChanged("EquipmentBrandList");
            RaisePropertyChanged("CurrentEquipmentBrandKeyId");
            LoadModelList();
        }

        public void AddNewModel(string displayText)
        {
            // Same pattern for a typed model, but no list is rebuilt afterwards.
            _serviceOrder.Equipment.Model = new EquipmentModel() { KeyId = displayText, Description = displayText, Temporary = true };
            _equipmentModelList.Add(Model.Equipment.Model);
            RaisePropertyChanged("EquipmentModelList");
            RaisePropertyChanged("CurrentEquipmentModelKeyId");
            RaisePropertyChanged("EquipmentModelList");
        }

        private void RaiseProperties()
        {
            // Raises change notifications for every bound property of the view in one call, for
            // when the underlying order changes as a whole rather than field by field.
            RaisePropertyChanged("EquipmentBrandList");
            RaisePropertyChanged("EquipmentModelList");
            RaisePropertyChanged("SerieId");
            RaisePropertyChanged("Number");
            RaisePropertyChanged("EntityId");
            RaisePropertyChanged("EmployeeId");
            RaisePropertyChanged("EquipmentKeyId");
            RaisePropertyChanged("ServiceOrder");
            RaisePropertyChanged("ServiceOrderStatusKeyId");
            RaisePropertyChanged("AssistanceTypeKeyId");
            RaisePropertyChanged("Equipment");
            RaisePropertyChanged("ShowStamp");
            RaisePropertyChanged("StampText");
            RaisePropertyChanged("CanReopen");
            RaisePropertyChanged("InterventionData");
            RaisePropertyChanged("RmaData");
            RaisePropertyChanged("CanEditEquipment");
            RaisePropertyChanged("CurrentEquipmentBrandKeyId");
            RaisePropertyChanged("CurrentEquipmentModelKeyId");
            RaisePropertyChanged("IsNew");
            RaisePropertyChanged("DetailsList");
            RaisePropertyChanged("AllAccessories");
            RaisePropertyChanged("SelectedAccessories");
            RaisePropertyChanged("CustomerVat");
            RaisePropertyChanged("CustomerDocumentEditEnable");
            RaisePropertyChanged("CustomerCountryCode");
            RaisePropertyChanged("PostalCodeRegex");
            RaisePropertyChanged("IsEntitySelected");
            RaisePropertyChanged("EntityContractId");
            RaisePropertyChanged("EntityContractDescription");
            RaisePropertyChanged("DefaultTasks");
            RaisePropertyChanged("ModelDigitalArchive");
            RaisePropertyChanged("EquipmentTypeKeyId");
            RaisePropertyChanged("PriorityKeyId");
        }

        private bool _saved = false;
        /// <summary>
        /// Set true only after the presenter reports a successful save in `SaveServiceOrder`.
        /// </summary>
        public bool Saved
        {
            get { return _saved; }
            set { _saved = value; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        protected override bool AllowViewConfig
        {
            get { return true; }
        }

        public override object BaseModel
        {
            // Every model and presenter override below exposes the same `_serviceOrder` and
            // `_presenter` instances.
            get { return _serviceOrder; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override ServiceOrder Model
        {
            get { return _serviceOrder; }
        }

        public override Type ModelType
        {
            get { return typeof(ServiceOrder); }
        }

        public override PresenterBase<ServiceOrder> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate("Assistência"); }
        }

        public override bool IsNew
        {
            get { return _isnew; }
            protected set { _isnew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // The order's `Guid` is the single binding key when a model exists and `Number`'s
                // text is non-empty. Otherwise a single "" is returned.
                if (this.Model != null)
                {
                    if (!String.IsNullOrEmpty(this.Model.Number.ToString()))
                    {
                        return new string[] { this.Model.Guid.ToString() };
                    }
                }
                return new string[] { "" };
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                // Permission is checked first. A non-empty `CommandId` is prefixed with "SAT_SO_",
                // so "delete" checks "SAT_SO_delete". Only after that does the action decide.
                if (!string.IsNullOrEmpty(param.CommandId) && !SystemSettings.CurrentUser.CheckActionPermission("SAT_SO_" + param.CommandId))
                {
                    return false;
                }

                switch (param.Action)
                {
                    // Save and delete are enabled only when their validators return an empty
                    // message. Those validators run on every command requery.
                    case "save": return string.IsNullOrEmpty(CanSaveServiceOrder());
                    case "delete": return string.IsNullOrEmpty(CanDeleteServiceOrder());
                    // Lock needs a saved order; duplicate also needs it open. The document actions
                    // FAC, FS, FT, FR and ORC are off while `ShowStamp` is true. Unlisted actions,
                    // and a null parameter, are always allowed.
                    case "lock": return !_isnew;
                    case "duplicate": return (!_isnew && !_serviceOrder.Closed);
                    case "FAC": return !ShowStamp;
                    case "FS": return !ShowStamp;
                    case "FT": return !ShowStamp;
                    case "FR": return !ShowStamp;
                    case "ORC": return !ShowStamp;
                    default: return true;
                }
            }

            return true;
        }

        private string CanSaveServiceOrder()
        {
            // Checks run in order and the first failure message is returned. The null checks on
            // `Priority`, `AssistanceType` and `Status` come before anything reads them, which is
            // why the later `Status.CloseServiceOrder` access has a status to read.
            if (_serviceOrder == null)
            {
                return Language.Translate("Não existe O.A.T.!");
            }
            else if (_serviceOrder.Closed)
            {
                return Language.Translate("O.A.T. fechada");
            }
            else if (_serviceOrder.Priority == null)
            {
                return Language.Translate("Necessário definir a prioridade da assistência!");
            }
            else if (_serviceOrder.AssistanceType == null)
            {
                return Language.Translate("Necessário definir o tipo de assistência!");
            }
            else if (string.IsNullOrEmpty(_serviceOrder.AssistanceType.KeyId) || string.IsNullOrEmpty(_serviceOrder.AssistanceType.Description))
            {
                return Language.Translate("Necessário definir o tipo de assistência!");
            }
            else if (_serviceOrder.Status == null || string.IsNullOrWhiteSpace(_serviceOrder.Status.KeyId))
            {
                return Language.Translate("Necessário definir o estado da assistência!");
            }

            if (!String.IsNullOrEmpty(this.CustomerVat))
            {
                // A non-empty VAT must be valid for the country `CustomerCountryCode` resolves,
                // including its client-default fallback.
                if (!RalnoRa.Utils.FunctionValidation.ValidateVat(this.CustomerVat, this.CustomerCountryCode.Key))
                {
                    return Language.Translate("Identificador inválido!");
                }
            }

            // A `SerieId` with no matching series passes this block. A matching series must agree
            // with the online/offline mode and be active. `SingleOrDefault` throws if two series
            // share the id.
            XConfigDocumentsSeriesBE selectedSerie = _documentsSeriesList.SingleOrDefault(s => s.Id == _serviceOrder.SerieId);
            if (selectedSerie != null)
            {
                if (GlobalVars.IsOffline && !selectedSerie.Offline)
                    return Language.Translate("Não pode utilizar séries online em ambiente offline!");
                else if (!GlobalVars.IsOffline && selectedSerie.Offline)
                    return Language.Translate("Não pode utilizar séries offline em ambiente online!");
                else if (selectedSerie.Inactive)
                    return Language.Translate("A série selecionada não está ativa!");
            }

            // Saving with a status that closes the order requires the "SAT_SO_lockSO" permission
            // on top of the save permission.
            if (_serviceOrder.Status.CloseServiceOrder && !SystemSettings.CurrentUser.CheckActionPermission("SAT_SO_lockSO"))
            {
                return Language.Translate("Não tem permissões para Regularizar/Fechar uma O.A.T.!");
            }

            // A responsible employee is required only when the configuration demands it.
            if (_serviceOrder.UserResponsible == null && ServiceOrderConfig.IsEmployeeFillObligatory)
            {
                return Language.Translate("O colaborador responsável tem de ser preenchido!");
            }

            return string.Empty;
        }

        private string CanDeleteServiceOrder()
        {
            // Deletion needs an existing order that is not already deleted and has been saved at
            // least once.
            if (_serviceOrder == null)
            {
                return Language.Translate("Não existe O.A.T. para eliminar");
            }
            else if (_serviceOrder.Deleted)
            {
                return Language.Translate("O.A.T. já foi eliminada");
            }
            else if (_isnew)
            {
                return Language.Translate("Não existe O.A.T. para eliminar!");
            }

            return string.Empty;
        }

        public override void SaveEntity(CommandParameter param)
        {
            // A normal save: no status override, with update passed as the override operation.
            SaveServiceOrder(false, OperationTypes.update, true);
        }

        private bool SaveServiceOrder(bool OverrideStatus, OperationTypes OperationForOverride, bool initNewAfer, bool IsAutoSave = false)
        {
            try
            {
                // Subscribers are asked to push pending control edits into the model first, so
                // validation sees the latest values.
                if (UpdateSourceBindings != null)
                    UpdateSourceBindings(this, EventArgs.Empty);

                // Errors are gathered before the customer/equipment prompt. Answering No there
                // aborts without any message. The licence limit check can then add to `errors`
                // through its `ref` parameter.
                string errors = CanSaveServiceOrder();

                if (!VerifyCustomerEquipment())
                    return false;

                CheckMaximumLimitCreatingSOLicenceDemo(ref errors);

                if (string.IsNullOrEmpty(errors))
                {
                    // The operation starts as create or update from `_isnew`. The override and
                    // reason checks that follow may change it through `ref` before it is recorded.
                    OperationTypes opType = _isnew ? OperationTypes.create : OperationTypes.update;
                    bool bErrorContratoCliente = true;

                    string StateChangeReason = string.Empty;
                    //temporary variables to not change object (OperationForOverride) if not saved into db

                    CheckOverrideStatus(OverrideStatus, ref opType, OperationForOverride);

                    CheckRequestReasonAndOriginalStatus(ref StateChangeReason, ref bErrorContratoCliente, ref opType);

                    ValidContractErro(ref bErrorContratoCliente);

                    // Only when the contract check leaves this flag true does the save go ahead.
                    // If it turns false, nothing is saved and the method still reaches its final
                    // `return true`.
                    if (bErrorContratoCliente)
                    {
                        // The history entry is captured before persisting, with an empty original
                        // state for a new order, and travels with the order into
                        // `_presenter.Save`.
                        _serviceOrder.StateHistory = new ServiceOrderStateHistory()
                        {
                            ChangeDate = DateTime.Now,
                            ChangedBy = SystemSettings.CurrentUser,
                            NewState = _serviceOrder.Status.KeyId,
                            OperationType = opType,
                            OriginalState = _isnew ? "" : _serviceOrder.OriginalStatus,
                            ServiceOrderGuid = _serviceOrder.Guid,
                            StateChangeReason = StateChangeReason
                        };

                        // Mandatory extra fields are checked after the history entry is built but
                        // before anything is written.
                        if (!MandatoryExtraFieldsToFillIn(OverrideStatus))
                            return false;

                        if (_presenter.Save(_serviceOrder, _isnew))
                        {
                            // After a successful save, the saved flag and contract hours are
                            // updated, then `OnSaved` runs while `_isnew` still reports whether
                            // this was a creation.
                            _saved = true;

                            UpdateEntityContractHours();

                            OnSaved(_serviceOrder, _isnew);

                            // `_isnew` is cleared only after `OnSaved`, and "Number" is re-raised
                            // because a new order gets its number on save.
                            if (_isnew)
                            {
                                RaisePropertyChanged("Number");
                                _isnew = false;
                            }

                            RaisePropertyChanged("Saved");

                            OnResponseSuccess();

                            // Notifications, printing and unlocking all run after success is
                            // reported. Unlocking receives the possibly adjusted operation type.
                            NotifyCustomerAndUserOnStatusChange(OperationForOverride);

                            PrintServiceOrder(IsAutoSave);

                            // The scheduler is refreshed only when some intervention is flagged
                            // for it.
                            UnlockSO(OverrideStatus, opType);

                            // Update scheduler
                             if (_serviceOrder.Interventions != null && _serviceOrder.Interventions.Any(x => x.ToScheduler))
                                RalnoRa.ViewModel.SchedulerViewModel.RefreshData(false);
                        }
                        else
                        {
                            // The presenter's failure is explained with the last logged error
                            // message.
                            MessageDispatcher.ViewMessage(
                                ViewMessageImage.Warning,
                                Language.Translate("Aviso"),
                                Language.Translate("Ocorreu um erro ao tentar guardar a O.A.T.") + ":\n" + Log.GetLastError().Message);
                            return false;
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(
                                ViewMessageImage.Warning,
                                Language.Translate("Aviso"),
                                errors
                                );
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, including the post-save steps after the presenter
                // has already saved, is shown as critical and returns false.
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Critical,
                    Language.Translate("Aviso"),
                    ex.Message);
                return false;
            }
            return true;
        }

        private bool VerifyCustomerEquipment()
        {
            // Prompts only when a customer key is set, the equipment has an owning entity, and
            // their keys differ. "" skips the check, while the "0" placeholder can still prompt.
            // Only a No answer returns false; Yes, or no prompt at all, lets the save continue.
            if (!String.IsNullOrEmpty(this.EntityId))
                if (this.Equipment?.Entity != null)
                    if (this.Equipment?.Entity?.KeyId != this.EntityId)
                        if (MessageDispatcher.Show(Language.Translate("A Entidade do equipamento é diferente da Entidade da assistência. Deseja manter a Entidade?"), Language.Translate("Assistência Técnica"), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                            return false;

            return true;
        }
    }
}
