/*
 * Edits load/unload place records (LoadUnloadPlaceBE) and also supplies the settings the map
 * control uses to draw them as pins. Selecting a record stores a JSON-cloned copy, so edits stay
 * off the selected object until a save. It also records that record's index in the presenter's
 * list, which the navigation commands and CanExecute rely on. _isnew marks a record created by
 * NewEntity and chooses between the "new" and "edit" paths for permissions, the title, navigation
 * and deletion. Saving runs permission, required-field, offline, duplicate-description and
 * confirmation checks before handing the record to LoadUnloadAddressPresenter. GeoLocalize fills
 * latitude and longitude from Bing Maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Reports.MapControl;
using RalnoRa.Utils;
using System.Drawing;
using RalnoRa.Business;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Core.ViewModel {
    public class LoadUnloadAddressViewModel : EntityViewModel<LoadUnloadPlaceBE>, IMapQualifier{
        /// <summary>
        /// Overwrite this to use different grid column generator mode
        /// </summary>
        public override string ColumnGenerator
        {
            // Returns the key of the grid column generator to use instead of the base default.
            get { return "columnGeneratorStyleWithWidth"; }
        }

        ///------------------------------------------------------------
        #region Fields
        private LoadUnloadPlaceBE _loadUnloadPlace;
        /// <summary>
        /// True from NewEntity until a successful save; the LoadUnloadPlace setter resets it to
        /// false.
        /// </summary>
        private bool _isnew = false;
        /// <summary>
        /// Position of the current record in the presenter's list, bounded by 0 and
        /// LastAddressIndex during navigation.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Maps ISO 3166-1 alpha-2 codes to country names; keys are the values stored in
        /// LoadUnloadPlaceBE.Country.
        /// </summary>
        private Dictionary<string, string> _countries;
        /// <summary>
        /// Set by UpdateModel after the record is assigned; the next LoadUnloadPlace assignment
        /// clears it.
        /// </summary>
        private bool _isModel = false;
        private DelegateCommand<CommandParameter> _geoLocalizer;
        #endregion

        #region MapConfiguration
        /// <summary>
        /// Filled only by GetColor, so Colors returns null until GetColor has run at least once.
        /// </summary>
        private List<Color> _colors;
        #endregion

        #region PresenterDeclaration
        LoadUnloadAddressPresenter _presenter = new LoadUnloadAddressPresenter();
        #endregion
        /// ------------------------------------------------------------
        #region Constructors

        public LoadUnloadAddressViewModel()
            : this(false)
        {
            
        }

        public LoadUnloadAddressViewModel(bool forEntityList)
        {
            AllowMultipleInstances = true;
            this.SupportsNavigation = true;
            this.ForEntityList = forEntityList;
            _countries = Localization.GetISO31661Alpha2();
            // The command exposed through GeoLocalizer is named "GeoLocalize" and calls
            // GeoLocalize.
            _geoLocalizer = new DelegateCommand<CommandParameter>("GeoLocalize", GeoLocalize);
        }

        ~LoadUnloadAddressViewModel()
        {
            _geoLocalizer = null;
        }
        #endregion

        /// ------------------------------------------------------------
        #region Public Methods

        public void GeoLocalize(CommandParameter param)
        {
            try
            {
                // Returns silently when there is no record, or when description, city or country
                // is empty. Because City must be non-empty here, State is only sent to the lookup
                // when City holds whitespace alone.
                if (_loadUnloadPlace != null && !string.IsNullOrEmpty(_loadUnloadPlace.Description)
                    && !string.IsNullOrEmpty(_loadUnloadPlace.City) && !string.IsNullOrEmpty(_loadUnloadPlace.Country))
                {
                    string apyKey = GlobalVars.GlobalXConfigBE.OtherConfigurations.BingMapsApiKey;
                    
                    // Connectivity is checked before the API key, so offline users get message
                    // 13061 even when no key is configured.
                    bool b = NetworkUtils.CheckForInternetConnection(true);
                    if (b)
                    {
                        if (!string.IsNullOrWhiteSpace(apyKey))
                        {
                            // Line breaks are stripped from the address so a multi-line address is
                            // sent as a single line.
                            var result = Business.BingMaps.GetCoordinates(_loadUnloadPlace.Address.Replace("\n", "").Replace("\r", ""),
                                                                          string.IsNullOrWhiteSpace(_loadUnloadPlace.City) ? _loadUnloadPlace.State : _loadUnloadPlace.City,
                                                                          _loadUnloadPlace.Country, 
                                                                          apyKey);
                            if (result != null)
                            {
                                // The lookup returns latitude first and longitude second. Commas
                                // become dots so the stored text always uses a dot as the decimal
                                // separator; 38,7223 is stored as "38.7223".
                                _loadUnloadPlace.Latitude = result[0].ToString().Replace(",", ".");
                                _loadUnloadPlace.Longitude = result[1].ToString().Replace(",", ".");
                                // Notifying on the whole record makes bindings reread the new
                                // coordinates.
                                RaisePropertyChanged("LoadUnloadPlace");
                            }
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(40090));
                        }

                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(13061));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the web lookup, is logged and shown along with the
                // exception message instead of propagating.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(32311) + "\n" + ex.Message);
            }
        }

        #endregion

        /// ------------------------------------------------------------
        #region Properties

        /// <summary>
        /// Gets or sets loaded Postal Code
        /// </summary>
        public LoadUnloadPlaceBE LoadUnloadPlace
        {
            get { return _loadUnloadPlace; }
            set
            {
                // The setter runs these steps in order: clear the edit flag, optionally check
                // whether the record is being edited elsewhere, store a copy, find its index,
                // clear _isnew, notify, then pass the copy to SetModel.
                IsBeingEdited = false;
                // value.Id is read here, so a null value fails on this line whenever
                // Permission.Any is true.
                if (Permission.Any)
                    CheckModelEdition(value.Id);

                // The serialize/deserialize round trip makes a separate instance, so edits do not
                // touch the passed object, such as an entry in a global list, until saved.
                _loadUnloadPlace = Newtonsoft.Json.JsonConvert.DeserializeObject<LoadUnloadPlaceBE>(Newtonsoft.Json.JsonConvert.SerializeObject(value));
                // The index comes from the presenter's list, so after this assignment the
                // navigation commands continue from the selected record.
                _currentIndex = _presenter.GetLoadUnloadPlaceIndex(_loadUnloadPlace);
                _isnew = false;
                RaisePropertyChanged("LoadUnloadPlace");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("IsPTOrBR");
                if (_isModel)
                {
                    _isModel = false;
                }
                SetModel(_loadUnloadPlace);
            }
        }

        public Dictionary<string, string> Countries
        {
            get { return _countries; }
        }

        public KeyValuePair<string, string> Country
        {
            get 
            {
                string value;
                // The fallback pair is the client's own country code and its name from Countries.
                var ret = new KeyValuePair<string, string>(Localization.GetCountryCode(SolroMex.ClientCountryCode), Countries[Localization.GetCountryCode(SolroMex.ClientCountryCode)]);

                if (_loadUnloadPlace != null)
                {
                    // When the record's country is missing from the map, including null or empty,
                    // this getter writes the fallback code into the record. Reading Country, or
                    // PostCodeRegex which reads it, can therefore change the record, for example
                    // turning "" into the client's code.
                    if (Countries.TryGetValue(String.IsNullOrEmpty(this.LoadUnloadPlace.Country) ? "" : this.LoadUnloadPlace.Country, out value))
                    {
                        return new KeyValuePair<string, string>(this.LoadUnloadPlace.Country, Countries[this.LoadUnloadPlace.Country]);
                    }
                    else
                    {
                        _loadUnloadPlace.Country = ret.Key;
                    }
                }
                return ret;
            }
            set
            {
                // Only the code is stored; the name is looked up again on the next read.
                // PostCodeRegex and IsPTOrBR depend on the code, so they are notified too.
                this.LoadUnloadPlace.Country = value.Key;
                RaisePropertyChanged("Country");
                RaisePropertyChanged("PostCodeRegex");
                RaisePropertyChanged("IsPTOrBR");
            }
        }

        public List<WarehouseBE> Warehouses
        {
            get 
            {
                // The list is rebuilt on each read. It starts with a placeholder entry with Id 0
                // (text 32647), followed by the global warehouses.
                var warehouses = new List<WarehouseBE>() 
                    {
                        new WarehouseBE()
                        {
                            Id = 0,
                            Description = Language.Translate(32647)
                        }
                    };

                foreach (var warehouse in GlobalVars.GlobalListWarehouses)
                {
                    warehouses.Add(warehouse);
                }

                return warehouses;

            }
        }

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                //Check permitions
                if (_isnew)
                {
                    // Permission keys are the class name plus a suffix, for example
                    // "LoadUnloadAddressViewModel.new" or "LoadUnloadAddressViewModel.edit".
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(LoadUnloadAddressViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(LoadUnloadAddressViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }

                // Runs the required-field and offline checks with their warning shown; nothing is
                // saved when they fail.
                if (!CanSaveLoadUnloadAdress()) return;

                MessageResult resultDialog = MessageResult.None;

                string operation = string.Empty;
                try
                {
                    // An ExtraData value of "onClose" marks a save triggered by closing the view,
                    // which skips the update confirmation.
                    if (param != null && param.ExtraData != null)
                        operation = param.ExtraData.ToString();
                }
                catch {}

                // The update confirmation is only asked for existing records, when the user
                // preference requests it, and outside an onClose save.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && operation != "onClose")
                {
                    resultDialog = MessageDispatcher.Show(Language.Translate(32648), Language.Translate(32649), MessageButton.YesNo, MessageImage.Question);
                }

                /// Verify if this description already exists in database, only a warning displayed
                foreach (var unloadPlace in GlobalVars.GlobalListLoadUnloadPlace)
                {
                    // Asks at the first other place in the same warehouse with the same description
                    // (different Id, equal WarehouseId and Description); No aborts the save, any other answer continues it.
                    if (unloadPlace.Id != _loadUnloadPlace.Id && unloadPlace.WarehouseId == _loadUnloadPlace.WarehouseId
                        && unloadPlace.Description == _loadUnloadPlace.Description)
                    {
                        if (MessageDispatcher.Show(Language.Translate(32650) + "\n" + Language.Translate(32651),
                            Language.Translate(32649), MessageButton.YesNo, MessageImage.Question) != MessageResult.No)
                            break;
                        
                        return;
                    }
                }

                // The onClose save is treated as confirmed only after the duplicate-description
                // check, so that question can still abort it.
                if (operation == "onClose")
                    resultDialog = MessageResult.Yes;

                // An edit with the confirmation preference on proceeds only when the answer was
                // Yes. A No answer ends the method without saving or refreshing.
                if (_isnew || resultDialog == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    if (_isnew)
                    {
                        // Because of the && short-circuit, the presenter's Save is not called when
                        // Validate fails; both failures go to OnResponseUnsuccess.
                        var response = Validate(param);
                        if (response.Success && _presenter.Save(_loadUnloadPlace, _isnew))
                        {
                            OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32652) + " \"" +
                               _loadUnloadPlace.Description + "\" " + Language.Translate(32653));
                            // The index is looked up again because the new record now has a place
                            // in the list. _isnew is cleared only after a successful save, so a
                            // failed save stays on the new-record path.
                            _currentIndex = _presenter.GetLoadUnloadPlaceIndex(_loadUnloadPlace);
                            OnEntitySaved(_loadUnloadPlace);
                            _isnew = false;
                        }
                        else
                            OnResponseUnsuccess(response);

                    }
                    else
                    {
                        var response = Validate(param);
                        if (response.Success && _presenter.Save(_loadUnloadPlace, _isnew))
                        {
                            OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32652) + " \"" +
                                _loadUnloadPlace.Description + "\" " + Language.Translate(32654));
                            // The edit path keeps the existing _currentIndex, since the record is
                            // already in the list.
                            OnEntitySaved(_loadUnloadPlace);
                        }
                        else
                            OnResponseUnsuccess(response);
                    }

                    // These run whether or not the save succeeded and trigger a refresh.
                    SetModel(_loadUnloadPlace);
                    RaiseRefreshData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            // CanCloseRecord decides whether the current record may be left; when it says no,
            // nothing changes.
            if (!CanCloseRecord())
            {
                return;
            }

            try
            {
                // The assignment goes through the LoadUnloadPlace setter, which clones the record
                // and resets _isnew to false. That is why _isnew is set back to true only after
                // it.
                LoadUnloadPlace = new LoadUnloadPlaceBE()
                {
                    Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
                };
                _isnew = true;
                RaisePropertyChanged("LoadUnloadPlace");
                RaisePropertyChanged("Country");
                RaisePropertyChanged("PostCodeRegex");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("IsPTOrBR");
                // Prepares extra-field entries for the new record.
                NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteLoadUnloadAdress())
                {
                    return;
                }

                // The cleanup runs only when the presenter reports the delete succeeded: extra
                // fields are removed, the model is cleared, a refresh is raised and the view asks
                // to close.
                if (_presenter.Delete(this._loadUnloadPlace))
                {
                    DeleteExtraFieldsRegistries();
                    this.SetModel(null);
                    this.RaiseRefreshData();
                    CloseView(null);
                }
            }
            catch 
            {
                throw;
            }
        }

        #region IEntityForm

        public override LoadUnloadPlaceBE Model
        {
            get { return _loadUnloadPlace; }

        }

        public override PresenterBase<LoadUnloadPlaceBE> Presenter
        {
            get { return _presenter; }

        }

        public override Type ModelType
        {
            get { return typeof(LoadUnloadPlaceBE); }
        }

        public override string Title
        {
            get
            {
                // With no record loaded, the title is empty.
                if (_loadUnloadPlace != null)
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(32655),
                        Language.Translate(31090) + ": " + _loadUnloadPlace.Description);

                return string.Empty;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter enables the command.
            if (param == null)
                return true;

            // Save and delete use their checks without showing messages, so these calls only
            // decide enablement. Each navigation action is enabled when there is room to move that
            // way and the list is non-empty; otherwise it is enabled only while the record is new.
            // For example, with LastAddressIndex 4 and _currentIndex 4, "next" and "last" are
            // disabled unless _isnew. With an empty list (LastAddressIndex -1), every navigation
            // action depends on _isnew alone.
            switch (param.Action)
            {
                case "save":
                    return CanSaveLoadUnloadAdress(false);
                case "delete":
                    return CanDeleteLoadUnloadAdress(false);
                case "next":
                    if (_currentIndex < _presenter.LastAddressIndex && _presenter.LastAddressIndex >= 0)
                        return true;
                    else
                        return this._isnew;
                case "previous":
                    if (_currentIndex > 0 && _presenter.LastAddressIndex >= 0)
                        return true;
                    else
                        return this._isnew;
                case "first":
                    if (_currentIndex > 0 && _presenter.LastAddressIndex >= 0)
                        return true;
                    else
                        return this._isnew;
                case "last":
                    if (_currentIndex < _presenter.LastAddressIndex && _presenter.LastAddressIndex >= 0)
                        return true;
                    else
                        return this._isnew;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Description, postal code and city are required, and the app must be online. All failing
        /// reasons are joined into one newline-separated message. With no record loaded, only the
        /// offline check applies.
        /// </summary>
        private bool CanSaveLoadUnloadAdress(bool showMessage = true)
        {
            string message = "";
            int msgItms = 0;
            if (this.LoadUnloadPlace != null)
            {
                if (string.IsNullOrEmpty(this.LoadUnloadPlace.Description))
                    message += Language.Translate(32656) + "\n";
                msgItms++;
                if (string.IsNullOrEmpty(this.LoadUnloadPlace.PostalCode))
                    message += Language.Translate(32657) + "\n";
                msgItms++;
                if (string.IsNullOrEmpty(this.LoadUnloadPlace.City))
                    message += Language.Translate(32658) + "\n";
                msgItms++;
            }
            if (GlobalVars.IsOffline)
                message += Language.Translate(38543);
            if (message != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301), message);

                return false;
            }

            return true;
        }

        private bool CanDeleteLoadUnloadAdress(bool showMessage = true)
        {
            // A record that has not been saved yet cannot be deleted, and no deletion is allowed
            // while offline.
            if (_isnew)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(32659));

                return false;
            }

            if (GlobalVars.IsOffline)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(38543));
                return false;
            }
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return Model; }
        }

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

        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is LoadUnloadPlaceBE)
            {
                // The record is assigned first because the setter clears _isModel; the flag passed
                // in is recorded only afterwards.
                this.LoadUnloadPlace = (LoadUnloadPlaceBE)model;
                this._isModel = isEntityModel;
            }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// returns true if this object is currently open in another program instaance
        /// and this instance is a read-only model
        /// </summary>
        /// <param name="KeyId">KeyId, type: string, to identify which entity is being edited</param>
        /// <returns>true if the object is currently open in another program instance</returns>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // A KeyId that is not a string, or any other failure, makes the method return
                // false. A match needs a loaded, saved record whose Id text equals the key, with
                // Permission.Any set.
                string id = (string)KeyId;
                string currentId = _loadUnloadPlace.Id.ToString();
                return _loadUnloadPlace != null && !_isnew && currentId == id && Permission.Any;
            }
            catch (Exception) { return false; }
        }

        public override string[] BindingEntityKeysValues
        {
            get 
            {
                // With no model, a single empty-string key is returned instead of an empty array.
                if (this.Model != null)
                    return new string[] { this.Model.Id.ToString() };
                else
                    return new string[] { "" };
            }
        }

        public override Type ModelKeyType
        {
            get
            {
                // Both this and ModelKeyString read Model.Id, so they need a loaded record.
                return this.Model.Id.GetType();
            }
        }

        public override string ModelKeyString
        {
            get
            {
                return this.Model.Id.ToString();
            }
        }
        #region Regex
        public string PostCodeRegex
        {
            get
            {
                // Reading Country can write the fallback country into the record (see its getter).
                // Without a country key, the pattern ".*" accepts any postal code.
                if (!string.IsNullOrWhiteSpace(Country.Key))
                    return Localization.GetCountryPostalCodeRegex(Country.Key);

                return ".*";
            }
        }

        #endregion

        #region Navegation
        protected override void NavigateFirst()
        {
            // Navigation does nothing when the list is empty, which LastAddressIndex -1 signals.
            if (this._presenter.LastAddressIndex >= 0)
            {
                LoadUnloadPlace = this._presenter.GetAddressFromGlobalVars(0);
                // This overwrites the index the setter looked up, so the navigation position
                // always matches the requested slot.
                _currentIndex = 0;
            }
        }

        protected override void NavigateLast()
        {
            if (this._presenter.LastAddressIndex >= 0)
            {
                LoadUnloadPlace = this._presenter.GetAddressFromGlobalVars(this._presenter.LastAddressIndex);
                _currentIndex = this._presenter.LastAddressIndex;
            }
        }

        /// <summary>
        /// Navigation wraps around: "next" from the last record goes to the first, and "previous"
        /// from index 0 goes to the last. For example, with LastAddressIndex 2 and _currentIndex 2,
        /// next moves to index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (this._presenter.LastAddressIndex >= 0 && _currentIndex < this._presenter.LastAddressIndex)
            {
                // The index is advanced before the assignment; the setter then sets it again from
                // the presenter's lookup of the loaded record.
                _currentIndex += 1;
                LoadUnloadPlace = this._presenter.GetAddressFromGlobalVars(_currentIndex);
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            if (this._presenter.LastAddressIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex -= 1;
                LoadUnloadPlace = this._presenter.GetAddressFromGlobalVars(_currentIndex);
            }
            else
            {
                NavigateLast();
            }
        }
        #endregion

        #region Canada
        //to show province fields countries that use it (br & PTR)
        public bool IsPTOrBR
        {
            get
            {
                // This is an exact, case-sensitive match, so "pt" returns false.
                if (_loadUnloadPlace == null || string.IsNullOrEmpty(_loadUnloadPlace.Country)) return false;
                if (_loadUnloadPlace.Country.Equals("PT") || _loadUnloadPlace.Country.Equals("BR")) return true;
                return false;
            }
        }
        #endregion

        public void SetEntityAddress(EntityAddress entityAddress)
        {
            // The incoming Address goes into the place's Description, and City is copied as well;
            // a record must already be loaded.
            _loadUnloadPlace.Description = entityAddress.Address;
            _loadUnloadPlace.City = entityAddress.City;
            RaisePropertyChanged("LoadUnloadPlace");
        }
        #endregion
        #endregion

        #region MapDefinition
       

        public Color GetColor(object qualifier)
        {
            // The qualifier is ignored. Each call fetches one color and keeps the list so that
            // Colors can return it.
            _colors = MapControls.getColor(1);
            return _colors[0];
        }

        public string GetLegendCaption(double legendValue)
        {
            // Every legend value maps to an empty caption.
            return string.Empty;
        }

        public DelegateCommand<CommandParameter> GeoLocalizer
        {
            get
            {
                return _geoLocalizer;
            }
            set
            {
                _geoLocalizer = value;
            }
        }

        public String Header
        {
            get { return Language.Translate(32153);}
        }

        public String Description
        {
            get { return string.Empty; }
        }

        public String Format
        {
            get { return string.Empty; }
        }

        public String QualifierField
        {
            // Names the record property, Description, that the map uses as the qualifier.
            get { return "Description";}
        }

        public String ToolTipDataField
        {
            get { return "LoadUnloadPlaceBE";}
        }

        public String ToolTipContentTemplateKey
        {
            get { return "LoadUnLoadPlace_ToolTipTemplate";}
        }

        public Boolean UseLegendCaption
        {
            get { return true;}
        }

        public Double Width
        {
            // The width is fixed at 400.
            get { return 400;}
        }

        public IEnumerable<double> Ranges
        {
            // A new empty list on every read, so no value ranges are defined.
            get { return new List<double>(); }
        }

        public IEnumerable<Color> Colors
        {
            get { return _colors; }
        }

        public MapQualifierType Type
        {
            // Places are always drawn as pins.
            get { return MapQualifierType.PIN; }
        }
        #endregion
    }
}
