/*
 * Holds and edits one address at a time for an entity, or for any entity when the view runs in
 * list mode. Selecting an address stores a JSON-round-tripped copy, so bound fields edit that copy
 * and leave the caller's object untouched until save. Validation, through CanSave and
 * IDataErrorInfo, checks the address type and first line, and checks the entity key only in list
 * mode. Save and delete go through the presenter, then reload the entity's address list, store the
 * entity back in global memory and refresh the view. The same class also serves as a CRM tab, a
 * map qualifier and a Bing Maps geocoding trigger.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.MapControl;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    [ClassTranslation(32281)]
    public class EntityAddressViewModel : EntityViewModel<EntityAddress>, IDataErrorInfo, ICRMView, IMapQualifier
    {
        /// <summary>
        /// The working copy of the selected address that every field property reads and writes;
        /// null when nothing is selected, and most setters assume it is not null.
        /// </summary>
        private EntityAddress _address;
        private EntityAddressPresenter _presenter;
        private List<AddressType> _listAddressTypes;
        private List<DeliveryRegionBE> _listDeliveryRegion;
        /// <summary>
        /// True between NewEntity and a successful save; it picks the ".new" or ".edit" permission
        /// key and blocks delete.
        /// </summary>
        private bool _isnew;
        private Dictionary<string, string> _countries;
        private MenuGroups _menu;
        private ObservableCollection<Column> _tableAddressColumns;
        private Entity _currentEntity;
        /// <summary>
        /// When set by the host, SaveEntity shows a stop message instead of saving.
        /// </summary>
        private bool _isLinkedEntityNew;
        /// <summary>
        /// Position of the current address in the presenter's list, used by the card navigation
        /// methods; it is reset by the Address setter and by each navigate step.
        /// </summary>
        private int _currentIndex;
        private AddressTypePresenter _presenterAddressType = new AddressTypePresenter();
        private DeliveryRegionPresenter _presenterDeliveryRegion = new DeliveryRegionPresenter();
        private bool _loadInCustomer;
        private bool _loadInCrm;
        private bool _isEntityList;
        /// <summary>
        /// Stays null until GetColor fills it, so Colors returns null before the first map color
        /// request.
        /// </summary>
        private List<Color> _colors;
        private DelegateCommand<CommandParameter> _geoLocalizer;

        public event EventHandler UpdateBinding;
        /// <summary>
        /// Raised after a saved address is selected or saved, but never in list mode.
        /// </summary>
        public event EventHandler SelectedAddressChanged;

        /// <summary>
        /// The parameterless form opens the view in list mode.
        /// </summary>
        public EntityAddressViewModel() : this(false) { }

        /// <summary>
        /// The chained constructor skips its per-entity setup, so this body supplies the presenter
        /// and then switches list mode on.
        /// </summary>
        public EntityAddressViewModel(bool forEntityList) : this(null, false, false, forEntityList)
        {
            _isEntityList = true;
            _presenter = new EntityAddressPresenter(string.Empty, true, false);
        }

        public EntityAddressViewModel(Entity entity) : this(entity, false) { }

        public EntityAddressViewModel(Entity entity, bool loadInCrm) : this(entity, loadInCrm, false, false) { }

        /// <summary>
        /// The per-entity setup runs only when forEntityList is false; the country table, the
        /// geocoding command and both lookup lists are loaded in every mode.
        /// </summary>
        public EntityAddressViewModel(Entity entity, bool loadInCrm, bool loadInCustomer, bool forEntityList)
        {
            AllowMultipleInstances = false;
            SupportsNavigation = true;
            SupportsDigitalArchive = true;
            
            this.ForEntityList = forEntityList;
            if (!forEntityList)
            {
                // Define o entity na variavel atual
                _currentEntity = entity;
                _loadInCrm = loadInCrm;
                _loadInCustomer = loadInCustomer;

                // The presenter is bound to the entity's key when an entity is given, and
                // otherwise to an empty key with flags that depend on CRM mode.
                if (_currentEntity != null)
                _presenter = new EntityAddressPresenter(_currentEntity.KeyId, true, true);
                else
                    if(_loadInCrm)
                        _presenter = new EntityAddressPresenter("", true, true);
                    else
                        _presenter = new EntityAddressPresenter(string.Empty, true, false);

                // Preenche a lista de colunas para o digital archieve
                _tableAddressColumns = FillColumnAddressList();

                // In CRM mode the inherited Menu is relabelled, and its first item gets the
                // address class display name; otherwise a full operations menu is built.
                if (loadInCrm)
                {
                    ViewId = "CustomerAddressViewCrm";
                    Menu.Caption = Language.Translate(45066);
                    Menu.Items[0].Caption = typeof(EntityAddress).GetClassDisplayName();
                }
                else
                    CreateMenu();

                //Popula os dados, caso não cria um novo address
                if (_currentEntity != null)
                {
                    // The entity's first address is shown when one exists; an entity with no
                    // addresses starts on a blank new record.
                    if (_currentEntity.AddressList != null && _currentEntity.AddressList.Count > 0 && _currentEntity.AddressList[0] != null)
                        Address = _currentEntity.AddressList[0];
                    else
                        NewEntity(new CommandParameter("new"));
                }
                    
            }
            // ISO 3166-1 alpha-2 code to country name map, which backs the Country property and
            // its default.
            _countries = Localization.GetISO31661Alpha2();
            _geoLocalizer = new DelegateCommand<CommandParameter>("GeoLocalize", new Action<CommandParameter>(GeoLocalize));

            // Updating list types of address
            UpdateListAddressTypes();

            UpdateListDeliveryRegion();
        }

        /// <summary>
        /// Drops the command and both event handler lists when the object is finalized.
        /// </summary>
        ~EntityAddressViewModel()
        {
            _geoLocalizer          = null;
            UpdateBinding          = null;
            SelectedAddressChanged = null;
        }

        #region
        public EntityAddress Address
        {
            get { return _address; }
            set
            {
                // Each new selection starts out as not being edited.
                IsBeingEdited = false;
                if (value != null)
                {
                    // An edition check is made for the selected Id when the user has any
                    // permission on this view.
                    if (Permission.Any)
                    {
                        CheckModelEdition(value.Id);
                    }

                    // A serialize-then-deserialize round trip builds a separate EntityAddress, so
                    // edits change only _address until SaveEntity persists them.
                    _address = JsonConvert.DeserializeObject<EntityAddress>(JsonConvert.SerializeObject(value));

                    // Find parent entity to update EntityKeyHolder
                    if (!string.IsNullOrEmpty(_address.EntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(_address.EntityKeyId))
                    {
                        // The current entity is switched only when the address belongs to a
                        // different key, compared case-insensitively, and that key is already in
                        // the global dictionary.
                        if (_currentEntity == null || !_currentEntity.KeyId.Equals(_address.EntityKeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _currentEntity = GlobalVars.GlobalDictionaryEntities[_address.EntityKeyId];
                        }
                    }
                    
                    // The presenter turns the address into a list position; navigation methods may
                    // overwrite this right afterwards.
                    _currentIndex = _presenter.GetAddressIndex(_address);
                    _isnew = false;
                }
                else
                {
                    // Clearing the selection resets the position to 0 but leaves _isnew as it was.
                    _currentIndex = 0;
                    _address = null;
                }

                // IsNew reads _isnew, which the branch above set to false for any non-null value,
                // so the event fires for every non-null selection outside list mode.
                if (!IsNew && !_isEntityList)
                {
                    SelectedAddressChanged?.Invoke(this, EventArgs.Empty);
                }

                // Every bound field is re-announced because they all read through _address, which
                // has just been replaced.
                RaisePropertyChanged("Address");
                RaisePropertyChanged("AddressLine1");
                RaisePropertyChanged("AddressTypeSelected");
                RaisePropertyChanged("Country");
                RaisePropertyChanged("PostCodeRegex");
                RaisePropertyChanged("EntityKeyId");
                RaisePropertyChanged("CurrentEntity");
                RaisePropertyChanged("City");
                RaisePropertyChanged("State");
                RaisePropertyChanged("PortNumber");
                RaisePropertyChanged("Neighborhood");
                RaisePropertyChanged("Complement");
                RaisePropertyChanged("Reference");
                RaisePropertyChanged("DeliveryRegionSelected");
                // The base class gets the same copy, so extra fields and the digital archive
                // follow the new selection.
                SetModel(_address);
            }
        }

        /// <summary>
        /// Pushes the current copy to the base class again without re-copying it or raising
        /// notices.
        /// </summary>
        public void BaseSetModel()
        {
            if (_address != null)
            {
                SetModel(_address);
            }
        }

        /// <summary>
        /// Address Line 1
        /// </summary>
        public string AddressLine1
        {
            get
            {
                if (_address != null)
                {
                    return _address.AddressLine1;
                }
                return string.Empty;
            }
            set
            {
                // The setter writes straight into the copy, so it needs an address to be selected.
                _address.AddressLine1 = value;
                RaisePropertyChanged("AddressLine1");
            }
        }

        /// <summary>
        /// Number port
        /// </summary>
        public string PortNumber
        {
            get
            {
                if(_address != null)
                {
                    return _address.PortNumber;
                }

                return "";
            }
            // Writes only into the copy; the view rereads this field when the Address setter
            // raises its name.
            set
            {
                _address.PortNumber = value;
            }
        }

        /// <summary>
        /// Neighborhood
        /// </summary>
        public string Neighborhood
        {
            get
            {
                if (_address != null)
                {
                    return _address.Neighborhood;
                }

                return "";
            }
            set
            {
                _address.Neighborhood = value;
            }
        }

        /// <summary>
        /// Complement
        /// </summary>
        public string Complement
        {
            get
            {
                if (_address != null)
                {
                    return _address.Complement;
                }

                return "";
            }
            set
            {
                _address.Complement = value;
            }
        }

        /// <summary>
        /// Points of reference
        /// </summary>
        public string Reference
        {
            get
            {
                if (_address != null)
                {
                    return _address.Reference;
                }

                return "";
            }
            set
            {
                _address.Reference = value;
            }
        }

        public Entity SensitiveDataParentEntityValue
        {
            get
            {
                // The parent is returned only for a loaded address whose EntityKeyId is present in
                // the global dictionary, because the indexer throws for an unknown key.
                if (!_isnew && _address != null && !string.IsNullOrEmpty(_address.EntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(_address.EntityKeyId))
                {
                    return GlobalVars.GlobalDictionaryEntities[_address.EntityKeyId];
                }

                return null;
            }
        }

        /// <summary>
        /// Exposes the working copy, including an unsaved new one.
        /// </summary>
        public EntityAddress SensitiveDataEntityValue
        {
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// Returns null for a new, unsaved record so that sensitive-data handling only sees stored
        /// addresses.
        /// </summary>
        public EntityAddress SensitiveDataAddressEntityValue
        {
            get
            {
                if (!_isnew)
                {
                    return _address;
                }

                return null;
            }
        }

        /// <summary>
        /// With no address selected the level reads as NoReadNoWrite.
        /// </summary>
        public int SensitiveDataLevel
        {
            get
            {
                if (_address == null)
                {
                    return (int)Bitwise.NoReadNoWrite;
                }
                else
                {
                    return (int)_address.SensitiveDataLevel;
                }
            }
            set
            {
                if (_address != null)
                {
                    int sensitiveData = value;
                    // When the incoming level is above ReadNoWrite and contains all of its bits,
                    // one is subtracted before the level is stored; lower values are stored
                    // unchanged.
                    if (sensitiveData > (int)Bitwise.ReadNoWrite)
                    {
                        if ((sensitiveData & (int)Bitwise.ReadNoWrite) == (int)Bitwise.ReadNoWrite)
                        {
                            sensitiveData--;
                        }
                    }

                    _address.SensitiveDataLevel = (Bitwise)sensitiveData;
                }
                RaisePropertyChanged("SensitiveDataLevel");
            }
        }

        /// <summary>
        /// Lets the host refresh all four sensitive-data bindings in one call, for example after a
        /// selection or save.
        /// </summary>
        public void RaiseSensitiveData()
        {
            RaisePropertyChanged("SensitiveDataParentEntityValue");
            RaisePropertyChanged("SensitiveDataEntityValue");
            RaisePropertyChanged("SensitiveDataAddressEntityValue");
            RaisePropertyChanged("SensitiveDataLevel");
        }

        public Entity CurrentEntity
        {
            get { return _currentEntity; }
            set
            {
                // A null value keeps the previous entity; a new entity also repoints the presenter
                // so later list loads use its key.
                if (_currentEntity != value && value != null)
                {
                    _currentEntity = value;
                    _presenter.CurrentEntityKeyId = _currentEntity.KeyId;
                }

                // AddressList lazily loads the entity's addresses, so this check can hit the
                // presenter; with no addresses a blank new record is started, otherwise the first
                // address is selected.
                if (_currentEntity == null || AddressList.Count == 0)
                {
                    NewEntity(new CommandParameter("new"));
                }
                else if (_currentEntity != null || _currentEntity.AddressList.Count > 0)
                {
                    Address = _currentEntity.AddressList[0];
                }

                RaisePropertyChanged("AddressList");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("EntityKeyId");
            }
        }

        public bool IsEntityList
        {
            get { return _isEntityList; }
        }

        public string EntityKeyId
        {
            get
            {
                if (_address != null)
                {
                    return _address.EntityKeyId;
                }

                return string.Empty;
            }
            // Ignored when no address is selected; a key that is not in the global dictionary
            // unlinks the address by storing an empty key.
            set
            {
                if (_address != null)
                {
                    if (GlobalVars.GlobalDictionaryEntities.ContainsKey(value))
                    {
                        _currentEntity = GlobalVars.GlobalDictionaryEntities[value];
                        _address.EntityKeyId = value;
                    }
                    else
                    {
                        _address.EntityKeyId = string.Empty;
                    }

                    RaisePropertyChanged("CurrentEntity");
                    RaisePropertyChanged("EntityKeyId");
                }
            }
        }

        /// <summary>
        /// List of address.
        /// </summary>
        public List<EntityAddress> AddressList
        {
            // On first access the entity's addresses are fetched from the presenter and cached on
            // the entity itself.
            get
            {
                if (_currentEntity != null)
                {
                    if (_currentEntity.AddressList == null)
                    {
                        _currentEntity.AddressList = _presenter.GetEntityList(true);
                    }
                    return _currentEntity.AddressList;
                }

                // A fresh empty list is returned without an entity, so callers can read Count
                // without a null check.
                return new List<EntityAddress>();
            }
        }

        /// <summary>
        /// Bound command that runs GeoLocalize.
        /// </summary>
        public DelegateCommand<CommandParameter> GeoLocalizer
        {
            get { return _geoLocalizer; }
            set { _geoLocalizer = value; }
        }
        #endregion

        /// <summary>
        /// List of countries, with ISO 3166-1.
        /// </summary>
        public Dictionary<string, string> Countries
        {
            get { return _countries; }
        }

        /// <summary>
        /// List address types loaded from database.
        /// </summary>
        public List<AddressType> ListAddressTypes
        {
            get
            {
                return _listAddressTypes;
            }
        }

        /// <summary>
        /// List delivery regions loaded from database.
        /// </summary>
        public List<DeliveryRegionBE> ListDeliveryRegion
        {
            get
            {
                return _listDeliveryRegion;
            }
        }

        /// <summary>
        /// This update the list of address types loading from database again.
        /// </summary>
        public void UpdateListAddressTypes()
        {
            _listAddressTypes = _presenterAddressType.GetEntityList(true);
            RaisePropertyChanged("ListAddressTypes");
        }

        /// <summary>
        /// Country.
        /// </summary>
        public KeyValuePair<string, string> Country
        {
            get
            {
                string country;
                // The default is the client's country code looked up in Countries with the
                // indexer, so that code must be a key there.
                KeyValuePair<string, string> defaultCountry = new KeyValuePair<string, string>(Localization.GetCountryCode(SolroMex.ClientCountryCode), Countries[Localization.GetCountryCode(SolroMex.ClientCountryCode)]);

                if (_address != null)
                {
                    // A null or empty country is looked up as "", which finds no entry.
                    if (Countries.TryGetValue(string.IsNullOrEmpty(Address.Country) ? "" : Address.Country, out country))
                    {
                        return new KeyValuePair<string, string>(Address.Country, Countries[Address.Country]);
                    }
                    else
                    {
                        // The getter writes as well as reads: an unknown or empty country is
                        // replaced with the default code. For example, Country "" becomes the
                        // client's code on the first read.
                        _address.Country = defaultCountry.Key;
                    }
                }

                return defaultCountry;
            }
            // Raises PostCodeRegex with the country, because the postal code pattern depends on
            // it.
            set
            {
                Address.Country = value.Key;
                RaisePropertyChanged("Country");
                RaisePropertyChanged("PostCodeRegex");
                RaisePropertyChanged("IsPT");
            }
        }

        /// <summary>
        /// Address type selected.
        /// </summary>
        public AddressType AddressTypeSelected
        {
            get
            {
                AddressType result = null;
                if (_address != null)
                {
                    // The stored type Id is matched against the loaded list; an Id of 0 or one
                    // missing from the list gives null.
                    result = ListAddressTypes.FirstOrDefault(x => x.Id == Address.AddressType);
                }

                return result;
            }
            set
            {
                Address.AddressType = value.Id;
                RaisePropertyChanged("AddressTypeSelected");
            }
        }
        /// <summary>
        /// Delivery Region selected.
        /// </summary>
        public DeliveryRegionBE DeliveryRegionSelected
        {
            get
            {
                DeliveryRegionBE result = null;
                if (_address != null)
                {
                    result = ListDeliveryRegion.FirstOrDefault(x => x.Id == _address.DeliveryRegionId);
                }

                return result;
            }
            set
            {
                // Clearing the selection stores 0 as the region Id.
                _address.DeliveryRegionId = value?.Id ?? 0;
                RaisePropertyChanged("DeliveryRegionSelected");
            }
        }

        /// <summary>
        /// Gets the regular expression of the postal code for a selected country.
        /// </summary>
        public string PostCodeRegex
        {
            get
            {
                if (_address != null && !string.IsNullOrEmpty(_address.Country))
                {
                    return Localization.GetCountryPostalCodeRegex(_address.Country);
                }

                // With no country the pattern accepts any text.
                return ".*";
            }
        }

        public bool LoadInCustomer
        {
            get { return _loadInCustomer; }
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public override void SaveEntity(CommandParameter param = null)
        {
            //Validate permissions
            string auxName = _isnew ? ".new" : ".edit";
            // The permission key is the class name plus ".new" or ".edit", for example
            // EntityAddressViewModel.edit when editing a saved address.
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityAddressViewModel).Name + auxName))
            {
                if (!CanSave()) { return; }

                // Default result
                MessageResult mResult = MessageResult.None;

                // The "onClose" value in ExtraData marks a save requested while the view closes;
                // it skips the confirmation and counts as Yes.
                string types = string.Empty;
                // verifica se existem parametros

                if (param?.ExtraData != null)
                {
                    types = param.ExtraData.ToString();
                }

                // Only updates of saved addresses ask for confirmation, and only when the user
                // preference asks for it.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && (types != "onClose"))
                {
                    //Question : Do you want to update
                    mResult = MessageDispatcher.Show(Language.Translate(38036),
                        Language.Translate(38037), MessageButton.YesNo, MessageImage.Question);
                }

                if (types == "onClose")
                {
                    mResult = MessageResult.Yes;
                }

                // New records carry Id -1 from NewEntity, so any other Id is treated as an update
                // even if _isnew was set.
                if (Address.Id != -1)
                    _isnew = false;

                // The address is always linked to the current entity before saving, so a current
                // entity must be set here.
                _address.EntityKeyId = _currentEntity.KeyId;
                //Save
                try
                {
                    // A No answer to the confirmation falls through this check and nothing is
                    // saved or shown.
                    if (_isnew || mResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    {
                        if (!_isLinkedEntityNew)
                        {
                            var response = Validate(param);
                            // Base validation runs first; the presenter save happens only when it
                            // succeeds, and both failures go to OnResponseUnsuccess.
                            if (response.Success && _presenter.Save(_address, _isnew))
                            {
                                OnResponseSuccess();
                                MessageDispatcher.ViewMessage(Language.Translate(33278), Language.Translate(33279));
                                // A fresh presenter reloads the entity's addresses so the cached
                                // list includes the saved row with its stored Id.
                                EntityAddressPresenter newPresenter = new EntityAddressPresenter(_currentEntity.KeyId, true, true);
                                _currentEntity.AddressList = newPresenter.GetEntityList(true);

                                // Update customer in memory
                                GlobalVars.AddEntityToMemory(_currentEntity);

                                _isnew = false;
                                // The base data refresh runs before the model is set again and the
                                // list position is recomputed from the reloaded list.
                                base.RaiseRefreshData();
                                SetModel(_address);
                                _currentIndex = _presenter.GetAddressIndex(_address);
                                OnEntitySaved(_address);
                                RaisePropertyChanged("AddressList");

                                // Outside list mode the host is told that the selection now refers
                                // to a saved address.
                                if (!_isEntityList)
                                {
                                    SelectedAddressChanged?.Invoke(this, EventArgs.Empty);
                                }
                            }
                            else
                            {
                                OnResponseUnsuccess(response);
                            }
                        }
                        else
                        {
                            // A linked entity that has not been saved yet blocks the save.
                            MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33280),
                            Language.Translate(33281));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and shown as a generic save error; the working copy
                    // keeps its edits.
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33280),
                        Language.Translate(33282));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33276), Language.Translate(33277));
            }
            
        }

        /// <summary>
        /// Verifica se os campos obrigatórios estão preenchidos
        /// </summary>
        /// <returns></returns>
        private bool CanSave(bool showMessage = true)
        {
            // Nothing is selected, so there is nothing to save; no message is shown.
            if (_address == null)
            {
                return false;
            }

            // Translated names of missing fields are concatenated here and shown together in one
            // message.
            string camposEmFalta = string.Empty;
            // Type Id 0 means no address type was chosen.
            if (_address.AddressType == 0)
            {
                camposEmFalta += Language.Translate(33283);
            }
            if (string.IsNullOrEmpty(_address.AddressLine1))
            {
                camposEmFalta += Language.Translate(33284);
            }
            // Only list mode requires an owning entity, since a per-entity view links the address
            // in SaveEntity.
            if(_isEntityList && string.IsNullOrEmpty(_address.EntityKeyId))
            {
                camposEmFalta += Language.Translate(38035);
            }

            if (!string.IsNullOrEmpty(camposEmFalta))
            {
                // CanExecute passes false so that enabling the command never opens a dialog.
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(Language.Translate(33285), Language.Translate(33286),
                        Language.Translate(33287), MessageValidation.Message(camposEmFalta),
                        ViewMessageImage.Stop);
                }
                return false;
            }

            return true;
        }

        public override void NewEntity(CommandParameter param = null)
        {
            // The base class decides whether the current record may be left, for example when it
            // has pending changes.
            if (this.CanCloseRecord())
            {
                try
                {
                    // Id -1 marks an unsaved record; the country defaults to the client's, and
                    // city, coordinates and postal code start empty instead of null.
                    Address = new EntityAddress
                    {
                        Id = -1,
                        Country = Localization.GetCountryCode(SolroMex.ClientCountryCode),
                        City = string.Empty,
                        Latitude = string.Empty,
                        Longitude = string.Empty,
                        PostalCode = string.Empty,
                    };
                    // Set after the assignment, because the Address setter resets _isnew to false.
                    _isnew = true;
                    NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33280),
                       Language.Translate(33288));
                }
            }
        }

        public override void DeleteEntity(CommandParameter param = null)
        {
            // A new record cannot be deleted; CanDelete explains why.
            if (!CanDelete()) { return; }

            try
            {
                // Extra-field rows are removed only after the presenter reports the address
                // deleted.
                if (_presenter.Delete(_address))
                {
                    base.DeleteExtraFieldsRegistries();
                    // In list mode the view clears its model and closes, because no entity address
                    // list remains to show.
                    if (_isEntityList)
                    {
                        RaiseRefreshData();
                        SetModel(null);
                        CloseView(null);
                    }
                    else
                    {
                        // Otherwise the presenter is rebuilt for the entity and the list reloaded,
                        // so navigation indexes match the remaining addresses.
                        _presenter = new EntityAddressPresenter(_currentEntity.KeyId, true, true);
                        _currentEntity.AddressList = _presenter.GetEntityList(true);

                        // Update customer in memory
                        GlobalVars.AddEntityToMemory(_currentEntity);

                        // The last remaining address is selected, or a blank new record when none
                        // remain.
                        if (_currentEntity.AddressList.Count > 0)
                        {
                            Address = _currentEntity.AddressList.Last();
                        }
                        else
                        {
                            NewEntity(null);
                        }

                        RaisePropertyChanged("AddressList");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33280),
                   Language.Translate(33289));
            }
        }

        private bool CanDelete(bool showMessage = true)
        {
            string camposEmFalta = string.Empty;
            // The only blocking condition is an unsaved record, whose reason text is appended to
            // the stop message.
            if (_isnew)
            {
                camposEmFalta += Language.Translate(33290);
            }

            if (!string.IsNullOrEmpty(camposEmFalta))
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33285),
                    Language.Translate(33291) + camposEmFalta);
                }

                return false;
            }

            return true;
        }

        #region Crm view

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Binding keys are the address Id as text, or a single empty string without a
                // model.
                if (this.Model != null)
                {
                    return new string[] { this.Model.Id.ToString() };
                }

                return new string[] { "" };
            }
        }

        public override EntityAddress Model
        {
            get { return _address; }
        }

        public override PresenterBase<EntityAddress> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(EntityAddress);
            }
        }

        public override string Title
        {
            get
            {
                //Correção para o titulo das janelas de morada.
                if (!_isEntityList)
                {
                    // A per-entity view titles itself with the entity's name, or a generic title
                    // without an entity; list mode uses the list caption.
                    if (_currentEntity != null)
                        return Utils.Utils.SetTitle(false, "", Language.Translate(33292) + _currentEntity.Name);
                    else
                        return Language.Translate(33293);
                }
                else
                    return Language.Translate(45066);
            }
        }

        /// <summary>
        /// Save and delete enabling mirror CanSave and CanDelete without messages; every other
        /// action stays enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                switch (param.Action)
                {
                    case "save":
                        return CanSave(false);
                    case "delete":
                        return CanDelete(false);
                    default:
                        return true;
                }
            }

            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        protected override bool AllowViewConfig
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Creates the menu of the view.
        /// </summary>
        private void CreateMenu()
        {
            // Builds one General group with new, save and delete buttons wired to this view
            // model's methods, and a close button set as the group's last item.
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31065);

            MenuGroup general = new MenuGroup("General", Language.Translate(31066));

            MenuGroup operations = new MenuGroup("Operations", Language.Translate(33274));
            operations.Items.Add(CreateMenuButton("new", Language.Translate(31068), "new", "16x16/application-add.png",
                "32x32/application-add.png", NewEntity));
            operations.Items.Add(CreateMenuButton("save", Language.Translate(31069), "save", "16x16/save.png",
                "32x32/save.png", SaveEntity));
            operations.Items.Add(CreateMenuButton("delete", Language.Translate(31070), "delete", "16x16/delete.png",
                "32x32/delete.png", DeleteEntity));

            MenuGroup close = new MenuGroup("Close", Language.Translate(31071));
            close.Items.Add(CreateMenuButton("close", "",
               "close", "16x16/close_window.png", "32x32/close_window.png",
               CloseView));

            general.Items.Add(operations);
            general.LastItem = close;
            _menu.Items.Add(general);
        }

        /// <summary>
        /// Search for address.
        /// </summary>
        /// <param name="searchString">The string for filter.</param>
        public void FindEntity(string searchString)
        {
            Entity result;
            // A found entity links the address through the EntityKeyId setter; a failed search
            // clears the link the same way.
            if (_presenter.FindEntity(out result, searchString))
            {
                EntityKeyId = result.KeyId;
               
            }
            else
            {
                EntityKeyId = string.Empty;
            }
        }

        /// <summary>
        /// This columns are used for digitalarchive of address.
        /// Main: AddressLine1
        /// 2nd: City
        /// 3rd: PostalCode
        /// 4th: Country
        /// </summary>
        public ObservableCollection<Column> AddressColumns
        {
            get { return _tableAddressColumns; }
        }

        /// <summary>
        /// This columns are used for digitalarchive of address.
        /// Main: AddressLine1
        /// 2nd: City
        /// 3rd: PostalCode
        /// 4th: Country
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<Column> FillColumnAddressList()
        {
            // The four digital-archive columns, in this order, are first line, city, postal code
            // and country, 250, 150, 100 and 100 wide, each rendered through a sensitive-data cell
            // template.
            return new ObservableCollection<Column>()
                  {
                    new Column(nameof(EntityAddress.AddressLine1), Language.Translate(33270), true, new SensitiveDataCellTemplateAttribute(typeof(EntityAddress), nameof(EntityAddress.AddressLine1), false), 250, true, true),
                    new Column(nameof(EntityAddress.City), Language.Translate(33271), true, new SensitiveDataCellTemplateAttribute(typeof(EntityAddress), nameof(EntityAddress.City), false), 150, true, true),
                    new Column(nameof(EntityAddress.PostalCode), Language.Translate(33272), true, new SensitiveDataCellTemplateAttribute(typeof(EntityAddress), nameof(EntityAddress.PostalCode), false), 100, true, true),
                    new Column(nameof(EntityAddress.Country), Language.Translate(33273), true, new SensitiveDataCellTemplateAttribute(typeof(EntityAddress), nameof(EntityAddress.Country), false), 100, true, true),
                  };
        }

        /// <summary>
        /// Fills the latitude and longitude of the working copy from Bing Maps; any exception is
        /// caught and nothing is shown for it.
        /// </summary>
        public void GeoLocalize(CommandParameter param)
        {
            try
            {
                // City and country are required; without them the method returns silently.
                if (_address != null
                    && !string.IsNullOrWhiteSpace(_address.City)
                    && !string.IsNullOrWhiteSpace(_address.Country))
                {
                    var apiKey = GlobalVars.GlobalXConfigBE.OtherConfigurations.BingMapsApiKey;
                    // An internet check comes first, then a configured API key, and each missing
                    // one shows its own stop message.
                    if(NetworkUtils.CheckForInternetConnection(true))
                    {
                        if (!string.IsNullOrWhiteSpace(apiKey))
                        {
                            // Line breaks are stripped from the first address line so it goes as a
                            // single line of the query.
                            var res = Business.BingMaps.GetCoordinates(_address.AddressLine1.Replace("\n", "").Replace("\r", ""), _address.City, _address.Country, apiKey);
                            if (res != null)
                            {
                                // Element 0 is stored as latitude and element 1 as longitude, with
                                // commas turned into dots so the stored text keeps a dot decimal
                                // separator whatever the culture.
                                _address.Latitude = res[0].ToString().Replace(",", ".");
                                _address.Longitude = res[1].ToString().Replace(",", ".");
                                RaisePropertyChanged("Address");
                            }
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32290), Language.Translate(40090));
                        }

                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32290), Language.Translate(13061));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the delivery regions so DeliveryRegionSelected matches against current data.
        /// </summary>
        public void UpdateListDeliveryRegion()
        {
            _listDeliveryRegion = _presenterDeliveryRegion.GetEntityList(true);
            RaisePropertyChanged("ListDeliveryRegion");
        }

        #region Validator

        /// <summary>
        /// IDataErrorInfo summary that checks the same fields as CanSave, reports only the first
        /// problem, and reads _address directly.
        /// </summary>
        public string Error
        {
            get
            {
                //No linked account, no model initialized.
                if (string.IsNullOrEmpty(_address.AddressLine1))
                {
                    return Language.Translate(33275);
                }

                if (_address.AddressType == 0)
                {
                    return Language.Translate(33275);
                }

                if (_isEntityList && string.IsNullOrEmpty(_address.EntityKeyId))
                {
                    return Language.Translate(38035);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Per-property IDataErrorInfo check used by binding; only the three validated property
        /// names can return text, and no selection gives no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                //No linked account, no model initialized.
                string result = string.Empty;
                if (_address != null)
                {
                    switch (columnName)
                    {
                        case "AddressLine1":
                            if (string.IsNullOrEmpty(_address.AddressLine1))
                            {
                                result = Language.Translate(33275);
                            }
                            break;
                        case "AddressTypeSelected":
                            if (_address.AddressType == 0)
                            {
                                result = Language.Translate(33275);
                            }
                            break;
                        case "EntityKeyId":
                            if (_isEntityList && string.IsNullOrEmpty(_address.EntityKeyId))
                            {
                                result = Language.Translate(38035);
                            }

                            break;
                    }
                }
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Set by the host so that SaveEntity can refuse to save until the linked entity exists.
        /// </summary>
        public bool IsLinkedEntityNew
        {
            get { return _isLinkedEntityNew; }
            set { _isLinkedEntityNew = value; }
        }

        public override bool IsCRM
        {
            get { return _loadInCrm; }
        }

        /// <summary>
        /// Reads and writes _isnew, so derived code changing IsNew also affects permissions,
        /// confirmation and delete checks.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isnew;
            }

            protected set
            {
                _isnew = value;
            }
        }

        public override bool AllowEntityModel
        {
            get { return true; }
        }

        /// <summary>
        /// The interface setter goes through CurrentEntity so that the presenter key and the
        /// selection update as well.
        /// </summary>
        Entity ICRMView.CurrentEntity
        {
            get
            {
                return _currentEntity;
            }
            set
            {
                CurrentEntity = value;
            }
        }

        bool ICRMView.CreateReportsMenu
        {
            get
            {
                return true;
            }
        }

        bool ICRMView.IsDefaultView
        {
            get
            {
                return true;
            }
        }

        bool ICRMView.Hide
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Only an EntityAddress is taken, and it goes through the Address setter so it is copied;
        /// other model types are ignored.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is EntityAddress)
            {
                Address = (EntityAddress)model;
            }
        }

        public string Header
        {
            get
            {
                return Language.Translate(32153);
            }
        }

        public string Description
        {
            get
            {
                return string.Empty;
            }
        }

        public string Format
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The map qualifier reads the entity name holder field; width 400 and geocoded points come
        /// from the members below.
        /// </summary>
        public string QualifierField
        {
            get
            {
                return "EntityNameHolder";
            }
        }

        public string ToolTipDataField
        {
            get { return "EntityAddress"; }
        }

        public string ToolTipContentTemplateKey
        {
            get { return "Address_ToolTipTemplate"; }
        }

        public bool UseLegendCaption
        {
            get { return true; }
        }

        public double Width
        {
            get { return 400; }
        }

        /// <summary>
        /// No value ranges are used, so an empty list is returned each time.
        /// </summary>
        public IEnumerable<double> Ranges
        {
            get { return new List<double>(); }
        }

        public IEnumerable<Color> Colors
        {
            get { return _colors; }
        }

        public MapQualifierType Type
        {
            get { return MapQualifierType.geocodedPoint; }
        }

        /// <summary>
        /// Copies only city, the source's Address text into AddressLine1, and state into the
        /// selected copy; other fields are kept, and an address must already be selected.
        /// </summary>
        public void SetEntityAddress(EntityAddress entityAddress)
        {
            _address.City = entityAddress.City;
            _address.AddressLine1 = entityAddress.Address;
            _address.State = entityAddress.State;
            RaisePropertyChanged("Address");
            RaisePropertyChanged("AddressLine1");
        }

        #region Navigate-Card
        protected override void NavigateFirst()
        {
            // A negative last index means the presenter has no addresses, so navigation does
            // nothing.
            if (_presenter.LastAddressIndex >= 0)
            {
                Address = _presenter.GetAddressFromIndex(0);
                _currentIndex = 0;
                _isnew = false;
                base.RaisePropertyChanged("Title");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastAddressIndex >= 0)
            {
                Address = _presenter.GetAddressFromIndex(_presenter.LastAddressIndex);
                _currentIndex = _presenter.LastAddressIndex;
                _isnew = false;
                base.RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Wraps around: with last index 2 and current index 2, NavigateFirst moves to index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastAddressIndex >= 0 && _currentIndex < _presenter.LastAddressIndex)
            {
                _currentIndex++;
                Address = _presenter.GetAddressFromIndex(_currentIndex);
                _isnew = false;
                base.RaisePropertyChanged("Title");
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Wraps the other way: from index 0 with last index 2, NavigateLast moves to index 2.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastAddressIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                Address = _presenter.GetAddressFromIndex(_currentIndex);
                _isnew = false;
                base.RaisePropertyChanged("Title");
            }
            else
            {
                NavigateLast();
            }
        }
        #endregion
        /// <summary>
        /// Reloads the palette for the geocoded-point map type on every call and returns its first
        /// color, whatever qualifier is passed.
        /// </summary>
        public Color GetColor(object qualifier)
        {
            _colors = MapControls.getColor((int)Type);
            return _colors[0];
        }

        /// <summary>
        /// Legend captions are not provided for this qualifier; any call throws
        /// NotSupportedException.
        /// </summary>
        public string GetLegendCaption(double legendValue)
        {
            throw new NotSupportedException();
        }
    }
}
