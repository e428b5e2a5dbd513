/*
 * Edits one sales zone at a time for a detail view. It holds its own copy of the zone and loads
 * zones by id or by 1-based position through SalesZonePresenter. It saves or deletes through the
 * same presenter after permission, field and offline checks. The shared state is _model, _isnew
 * and _currentIndex: the SalesZone setter, the KeyId setter, NewEntity and the four Navigate
 * methods all rewrite it, and CanExecute reads it to enable save, delete and navigation commands.
 * IDataErrorInfo and CanSaveSaleZone both flag a default salesman id that does not resolve to an
 * active seller in ListSellers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SalesZoneViewModel : EntityViewModel<SalesZone>, IDataErrorInfo
    {
        #region Private Members

        /// <summary>
        /// The zone being edited: either a copy made by the SalesZone setter or a new instance
        /// created by NewEntity.
        /// </summary>
        private SalesZone _model;
        private SalesZonePresenter _presenter = null;
        
        /// <summary>
        /// Set by NewEntity and by KeyId for an id with no stored zone, and cleared by a successful
        /// save and by navigation. It decides whether SaveEntity checks the .new or the .edit
        /// permission, blocks deletion, and enables all navigation commands.
        /// </summary>
        private bool _isnew = false;
        /// <summary>
        /// Navigation position, 1-based: NavigateFirst uses 1 and NavigateLast uses
        /// LastSaleZoneIndex. It is 0 when the presenter's lookup returns a negative index.
        /// </summary>
        private int _currentIndex = 0;

        /// <summary>
        /// Read only in the KeyId setter, where it makes a new id overwrite the current model's id
        /// instead of replacing the model. The SalesZone setter clears it.
        /// </summary>
        private bool _isModel = false;
        #endregion

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // An empty string keeps the key array at one element while no zone is loaded.
                if (this._model == null)
                    return new String[] { "" };

                return new string[] { this._model.Id.ToString() };
            }
        }

        #region Public Members

        /// <summary>
        /// Gets the SalesZone instance associated with the current ViewModel
        /// </summary>
        public override SalesZone Model
        {
            get
            {
                return _model;
            }
        }

        public SalesZone SalesZone
        {
            get
            {
                return _model;
            }
            set
            {
                // The JSON round trip gives the view model its own object, so later edits do not
                // change the instance the caller passed in.
                _model = JsonConvert.DeserializeObject<SalesZone>(JsonConvert.SerializeObject(value));

                //buscar indice de la zona
                _currentIndex = _presenter.GetSaleZoneIndex(_model);

                // A negative index is stored as 0, which CanExecute treats as before the first
                // zone. With five zones, next and last are enabled while first and previous are
                // not.
                if (_currentIndex < 0)
                    _currentIndex = 0;

                RaisePropertyChanged("SalesZone");
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("DefaultSalesmanId");
                RaisePropertyChanged("Title");

                if (_isModel)
                    _isModel = false;

                SetModel(this._model);
            }
        }

        public override PresenterBase<SalesZone> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(SalesZone); }
        }

        public override string Title
        {
            get
            {
                // The new-zone text and the edit text with the zone name are both passed to
                // SetTitle together with _isnew. With no zone loaded the title is empty.
                if (_model != null)
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(39461), Language.Translate(39462) + this._model.Name);
                else
                    return String.Empty;
            }
        }

        public override PresenterBase BasePresenter { get { return _presenter; } }

        public override object BaseModel { get { return this._model; } }

        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

        #endregion
        /// <summary>
        /// Called when View is closed.
        /// </summary>
        public override void ViewClosed()
        {
            // The presenter is detached from SubscriberManager before the base close logic runs.
            SubscriberManager.Detach(_presenter);
            base.ViewClosed();
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesZoneViewModel"/> class.
        /// </summary>
        public SalesZoneViewModel() : this(false)
        {

        }

        public SalesZoneViewModel(bool forEntityList)
        {
            this.ForEntityList = forEntityList;
            // Each instance creates its own presenter, and every load, save, delete and navigation
            // goes through it.
            _presenter = new SalesZonePresenter();
            SupportsNavigation = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Establece el valor de la zona a partir de su campo KeyId
        /// </summary>
        public int KeyId
        {
            get
            {
                // With no zone loaded the getter reports 1, not 0.
                if (_model != null)
                    return _model.Id;
                else
                    return 1;
            }
            set
            {
                // Nothing happens when no zone is loaded or the id is unchanged. For this reason
                // NewEntity creates the model before it assigns KeyId, and the Navigate methods'
                // assignment of the id just loaded leaves the model as it is.
                if (this._model != null && this._model.Id != value)
                {
                    if (value > 0)
                    {
                        //cargar zona con codigo especificado
                        SalesZone salesZone = _presenter.GetSaleZone(value);

                        // An id with no stored zone starts a new one with that id. For example,
                        // entering 7 when zone 7 does not exist gives a new zone 7, and SaveEntity
                        // then checks it against the .new permission.
                        if (salesZone == null)
                        {
                            salesZone = new SalesZone();
                            salesZone.Id = value;
                            _isnew = true;
                        }
                        else
                        {
                            _isnew = false;
                        }

                        // With _isModel set and a new id, only the current model's id changes and
                        // its other fields are kept. Otherwise the loaded or new zone replaces the
                        // model through the SalesZone setter, which copies it and updates the
                        // index.
                        if (_isModel && _isnew)
                        {
                            _model.Id = value;
                        }
                        else
                        {
                            SalesZone = salesZone;
                        }


                        // Loading clears the editing flag. CheckModelEdition then runs for the new
                        // id only when Permission.Any is true.
                        this.IsBeingEdited = false;

                        if (Permission.Any)
                            CheckModelEdition(_model.Id);

                        this.SetModel(this._model);

                        RaisePropertyChanged("SalesZone");
                        RaisePropertyChanged("DefaultSalesmanId");
                        RaisePropertyChanged("Title");
                    }
                    else
                    {
                        // Zero or a negative id starts a new zone with the presenter's next id and
                        // shows a warning instead of loading anything.
                        NewEntity(new CommandParameter("new"));
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(32449));
                    }
                }
            }
        }


        /// <summary>
        /// Saves the changes of the entity stored in the current ViewModel
        /// </summary>
        /// <param name="param"></param>
        public override void SaveEntity(CommandParameter param)
        {
            // Raised before the permission and field checks, so any model changes its handlers
            // make are covered by those checks and by the save.
            RaiseForceCommitEditing();

            // A new zone needs the SalesZoneViewModel.new action permission and an existing one
            // needs SalesZoneViewModel.edit. Without it a warning is shown and nothing is saved.
            if (_isnew)
            {
                //si es una nueva zona, preguntar si tiene permiso para crearla
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(SalesZoneViewModel).Name + ".new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                    return;
                }
            }
            else
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(SalesZoneViewModel).Name + ".edit"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                    return;
                }
            }

            // CanSaveSaleZone shows its own warning listing every failed rule, so this line only
            // stops the save.
            if (!CanSaveSaleZone())
                return;


            MessageResult result = MessageResult.Yes;

            string extraData = String.Empty;
            // If ExtraData is missing or its ToString throws, extraData stays empty and the normal
            // confirmation rules apply.
            try
            {
                if (param != null && param.ExtraData != null)
                    extraData = param.ExtraData.ToString();
            }
            catch { }

            // Confirmation is asked only when updating an existing zone, the user's preference
            // asks for it, and the save does not come with the onClose marker.
            if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                result = MessageDispatcher.Show(Language.Translate(32450), Language.Translate(32451), MessageButton.YesNo);

            //si se ha cerrado el detalle con su boton de cerrar, ignorar el mensaje de confirmacion
            if (extraData == "onClose")
                result = MessageResult.Yes;

            // The save goes ahead for a new zone, after a Yes, or when the preference is off. An
            // existing zone with the preference on and a No answer is left unsaved with no further
            // message.
            if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                FunctionResponse response = Validate(param);

                // Save is called only when Validate succeeds. A failed validation and a false from
                // Save both end in OnResponseUnsuccess with the validation response.
                if (response.Success && _presenter.Save(this._model))
                {
                    OnResponseSuccess();
                    // From here the zone counts as stored, so the next save checks the .edit
                    // permission and deletion is allowed.
                    _isnew = false;

                    _currentIndex = _presenter.GetSaleZoneIndex(this._model);           // Actualiza el índice para así mismo actualizar el status de los botones de navegación

                    RaiseRefreshData();
                    this.SetModel(this._model);

                    OnEntitySaved(this._model);
                    RaisePropertyChanged("Title");
                }
                else
                {
                    OnResponseUnsuccess(response);
                }
            }
        }


        /// <summary>
        /// Creates a new Entity of type T.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            // The model must exist before KeyId is assigned, because the KeyId setter ignores
            // assignments while no zone is loaded. _isnew is set again afterwards because the
            // setter clears it when the id belongs to a stored zone.
            this._model = new SalesZone();
            this.KeyId = _presenter.GetNextId();
            this._isnew = true;

            RaisePropertyChanged("KeyId");
            this.SetModel(this._model);

            // Runs after SetModel, once the new zone is in place.
            NewExtraFieldsRegistries();

            RaisePropertyChanged("Title");
        }

        /// <summary>
        /// Deletes an Entity of type T.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            // New zones and offline mode block deletion, each with a warning.
            if (!CanDeleteSaleZone())
                return;

            // The extra-field records, the list refresh and closing the view happen only when the
            // presenter reports the zone deleted. Otherwise the view stays open unchanged.
            if (_presenter.Delete(_model))
            {
                DeleteExtraFieldsRegistries();

                RaiseRefreshData();

                CloseView();
            }
        }


        /// <summary>
        /// Establece sales zone 
        /// </summary>
        /// <param name="salesZone"></param>
        public void SetSalesZone(SalesZone salesZone)
        {
            // Goes through the SalesZone setter, so the zone is copied and its index is
            // recomputed.
            SalesZone = salesZone;
        }

        public int DefaultSalesmanId
        {
            get
            {
                // Every read raises a change for SalesmanName, so a binding that reads the id also
                // refreshes the displayed name. The getter expects a loaded zone.
                RaisePropertyChanged("SalesmanName");
                return _model.DefaultSalesmanId;
            }
            set
            {
                _model.DefaultSalesmanId = value;
                RaisePropertyChanged("DefaultSalesmanId");
            }
        }

        public List<UserBE> ListSellers
        {
            get
            {
                // Builds a new list on each read with every user whose profile is not
                // UserProfile.User. It reads the global employee list when that is loaded and
                // UserProvider otherwise, and it returns an empty list if the provider throws.
                List<UserBE> list = new List<UserBE>();

                if (RalnoRa.Utils.GlobalVars.GlobalListEmployee != null)
                {
                    list.AddRange(RalnoRa.Utils.GlobalVars.GlobalListEmployee.Where(x => x.Profile != UserProfile.User));
                    
                    return list;
                }
                else
                {
                    UserProvider userProvider = new UserProvider();

                    try
                    {
                        list.AddRange(userProvider.GetAll().Where(x => x.Profile != UserProfile.User));
                        return list;
                    }
                    catch
                    {
                        return new List<UserBE>();
                    }
                }
            }
        }

        public string SalesmanName
        {
            get
            {
                if (this._model != null)
                {
                    // The name resolves from the seller list (the global list, or the users read
                    // from the provider when it is not loaded), and only for an active user.
                    UserBE userBE = ListSellers.FirstOrDefault(x => x.Id == _model.DefaultSalesmanId && !x.Inactive);

                    // A salesman id of 0, an unknown id or an inactive user all give an empty
                    // name. When the id is not 0, CanSaveSaleZone and the error checks treat that
                    // as an unresolved salesman.
                    if (userBE != null)
                        return userBE.Name;
                }
                return "";
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Informs wether a given command could be executed or not.
        /// </summary>
        /// <param name="param"></param>
        /// <returns>True if command could be executed, False otherwise.</returns>
        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter enables the command.
            if (param == null) return true;

            switch (param.Action)
            {
                // Save and delete use the silent checks, so working out command state shows no
                // warnings.
                case "save":
                    return CanSaveSaleZone(false);

                case "delete":
                    return CanDeleteSaleZone(false);

                // Next and last need a later position and at least one zone. With
                // LastSaleZoneIndex 5, index 5 disables them and index 4 enables them, while a new
                // zone enables them at any index.
                case "next":
                    return (_currentIndex < _presenter.LastSaleZoneIndex && _presenter.LastSaleZoneIndex >= 1) || (_isnew);

                // Previous and first need a position after 1: index 1 disables them and index 2
                // enables them.
                case "previous":
                    return (_currentIndex > 1 && _presenter.LastSaleZoneIndex >= 1) || (_isnew);

                case "first":
                    return (_currentIndex > 1 && _presenter.LastSaleZoneIndex >= 1) || (_isnew);

                case "last":
                    return (_currentIndex < _presenter.LastSaleZoneIndex && _presenter.LastSaleZoneIndex >= 1) || (_isnew);

                // Any other action is enabled.
                default:
                    return true;
            }
        }

        private bool CanSaveSaleZone(bool showMessage = true)
        {
            // Collects one line per failed rule, so a single warning lists every problem; an empty
            // Name in offline mode gives two entries. With no zone loaded only the offline rule
            // applies.
            string message = "";
            if (this._model != null)
            {
                // An id of 0 is rejected.
                if (_model.Id == 0)
                {
                    message += Language.Translate(32452) + "\n";
                }

                if (String.IsNullOrEmpty(_model.Name))
                {
                    message += Language.Translate(32453) + "\n";
                }

                if (String.IsNullOrEmpty(_model.Description))
                {
                    message += Language.Translate(32454) + "\n";
                }

                // 0 means no default salesman and is allowed. Any other id must resolve to an
                // active seller.
                if (_model.DefaultSalesmanId != 0 && string.IsNullOrEmpty(SalesmanName))
                    message += Language.Translate(38347) + "\n";
            }

            if (GlobalVars.IsOffline)
            {
                message += Language.Translate(38543);
            }

            if (message != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301), message);
                return false;
            }

            return true;
        }

        private bool CanDeleteSaleZone(bool showMessage = true)
        {
            // A new zone cannot be deleted.
            if (_isnew)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(32455));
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


        /// <summary>
        /// Navigation to the first element of the collection.
        /// </summary>
        protected override void NavigateFirst()
        {
            // Does nothing when the presenter has no zones. Otherwise it loads position 1 and
            // marks the zone as not new.
            if (_presenter.LastSaleZoneIndex >= 1)
            {
                SalesZone = _presenter.GetSaleZoneFromGlobalVars(1);

                KeyId = this._model.Id;

                // Set explicitly after the SalesZone setter's own lookup, so the position is 1
                // whatever that lookup returned.
                _currentIndex = 1;
                _isnew = false;

                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("Title");
            }
        }


        /// <summary>
        /// Navigation to the last element of the collection.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.LastSaleZoneIndex >= 1)
            {
                SalesZone = _presenter.GetSaleZoneFromGlobalVars(_presenter.LastSaleZoneIndex);

                KeyId = this._model.Id;

                // Likewise forced to the last position, whatever the setter's lookup returned.
                _currentIndex = _presenter.LastSaleZoneIndex;
                _isnew = false;

                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Navigation to next element of the collection.
        /// </summary>
        protected override void NavigateNext()
        {
            // Moves one step when a later zone exists. From the last position it wraps to
            // NavigateFirst, so with 5 zones, next from index 5 shows index 1.
            if (_presenter.LastSaleZoneIndex >= 1 && _currentIndex < _presenter.LastSaleZoneIndex)
            {
                // The index advances before loading, and the SalesZone setter then resets it from
                // the presenter's lookup of the loaded zone.
                _currentIndex++;

                SalesZone = _presenter.GetSaleZoneFromGlobalVars(_currentIndex);

                KeyId = this._model.Id;

                _isnew = false;
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("Title");
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Navigation to the previous element of the collection.
        /// </summary>
        protected override void NavigatePrevious()
        {
            // From position 1 or below it wraps to NavigateLast, so index 0 goes straight to the
            // last zone.
            if (_presenter.LastSaleZoneIndex >= 1 && _currentIndex > 1)
            {
                _currentIndex--;

                SalesZone = _presenter.GetSaleZoneFromGlobalVars(_currentIndex);

                KeyId = this._model.Id;

                _isnew = false;
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("Title");
            }
            else
            {
                NavigateLast();
            }
        }


        /// <summary>
        /// The same flag that SaveEntity, DeleteEntity and CanExecute read; derived classes may set
        /// it.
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
            get
            {
                return true;
            }
        }

        string IDataErrorInfo.Error
        {
            get
            {
                return GetError();
            }
        }

        private string GetError()
        {
            // Reports the unresolved-salesman error for the whole object and expects a loaded
            // zone.
            if (_model.DefaultSalesmanId != 0 && string.IsNullOrEmpty(SalesmanName))
                return Language.Translate(31615);

            return String.Empty;
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                string result = String.Empty;
                if (this._model != null)
                {
                    // Only DefaultSalesmanId is checked. Every other column, and any column while
                    // no zone is loaded, reports no error.
                    switch (columnName)
                    {
                        case "DefaultSalesmanId":
                            if (_model.DefaultSalesmanId != 0 && string.IsNullOrEmpty(SalesmanName))
                                result = Language.Translate(31615);
                            break;
                    }

                    return result;
                }
                return result;
            }
        }
        #endregion
    }
}
