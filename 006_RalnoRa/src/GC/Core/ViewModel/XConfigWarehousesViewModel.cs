/*
 * Drives the warehouse editing screen: it holds a working copy of one warehouse, tracks whether
 * that copy is new and where it sits in the presenter's warehouse list, and routes save, new,
 * delete and navigation commands to WarehousePresenter. Loading a record, whether by Id, by
 * navigation or through UpdateModel, goes through the Warehouse setter, which copies the entity,
 * recomputes the list index and raises the change notifications the bindings need. CanExecute
 * reuses the save and delete checks without messages and applies the navigation bounds, while the
 * command methods repeat the checks with user messages before acting.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class XConfigWarehousesViewModel : EntityViewModel<WarehouseBE>
    {
        WarehouseBE _warehouse = null;
        WarehousePresenter _presenter = new WarehousePresenter();
        /// <summary>
        /// True while the working copy has not been saved; it selects the ".new" or ".edit"
        /// permission, the confirmation prompt and the success wording in SaveEntity.
        /// </summary>
        bool _isnew = false;
        /// <summary>
        /// Position of the current warehouse in the presenter's list: 0 to LastWarehouseIndex for
        /// stored records, LastWarehouseIndex + 1 for a new one.
        /// </summary>
        int _currentIndex = 0;
        /// <summary>
        /// Set by UpdateModel when the loaded warehouse serves as an entity model; the Warehouse
        /// setter clears it and the Id setter reads it.
        /// </summary>
        bool _isModel = false;

        public XConfigWarehousesViewModel() : this(false) { }
        /// <summary>
        /// forEntityList is stored in ForEntityList; the parameterless constructor passes false.
        /// </summary>
        public XConfigWarehousesViewModel(bool forEntityList)
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            ForEntityList = forEntityList;
        }

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                // Check if the user has permission to save this entity
                if (_isnew)
                {
                    // The permission key is the class name plus ".new" here and ".edit" below; a
                    // denied check shows a warning and returns before any validation.
                    if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigWarehousesViewModel).Name + ".new"))
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                          Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigWarehousesViewModel).Name + ".edit"))
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }

                // Check if we can save this Warehouse
                if (!CanSaveWarehouse()) return;

                MessageResult result = MessageResult.None;
                string postOperation = string.Empty;
                // ExtraData is optional; when it reads "onClose" the update confirmation is
                // skipped and treated as answered Yes.
                try
                {
                    if (param != null && param.ExtraData != null)
                        postOperation = param.ExtraData.ToString();
                }
                catch { }
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation
                    && postOperation != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate(32573),
                        Language.Translate(32574),
                        MessageButton.YesNo,
                        MessageImage.Question);
                }

                if (postOperation == "onClose") result = MessageResult.Yes;

                // The save runs for a new record, after a Yes answer, or when the user preference
                // does not ask for confirmation; an existing record with the preference on and a
                // No answer is left unsaved without any message.
                if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    FunctionResponse response = this.Validate(param);
                    // The presenter's Save is called only after Validate succeeds, and either
                    // failure reaches OnResponseUnsuccess with the validation response.
                    if (response.Success && _presenter.Save(_warehouse, _isnew))
                    {
                        this.OnResponseSuccess();
                        // _isnew still holds the pre-save value here, so the message picks the
                        // created or the updated wording before the flag is cleared below.
                        if (_isnew)
                            MessageDispatcher.ViewMessage(Language.Translate(32296),
                                                          Language.Translate(32575) + " \"" + this._warehouse.Description + "\" " + Language.Translate(32576));
                        else
                            MessageDispatcher.ViewMessage(Language.Translate(32296),
                                                          Language.Translate(32575) + " \"" + this._warehouse.Description + "\" " + Language.Translate(32577));

                        SetModel(_warehouse);
                        _isnew = false;
                        RaiseRefreshData();

                        this.OnEntitySaved(_warehouse);
                    }
                    else
                    {
                        this.OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                try
                {
                    _isnew = true;
                    // The suggested Id comes from the presenter; the Warehouse setter copies the
                    // new entity and computes its index, which the next line overrides.
                    this.Warehouse = new WarehouseBE() { Id = _presenter.GetNextSugestedIdWarehouse() };
                    // A new record sits one past the last stored one: with LastWarehouseIndex 4
                    // the index becomes 5, so Previous is enabled and moves to index 4, while Next
                    // wraps to the first record.
                    this._currentIndex = _presenter.LastWarehouseIndex + 1;
                    RaisePropertyChanged("Id");
                    RaisePropertyChanged("Warehouse");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("AllowNegativeStock");
                    RaisePropertyChanged("ShowNegativeStockWarning");
                    SetModel(_warehouse);
                    this.NewExtraFieldsRegistries();
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }
        }
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                // Check if we can delete this Warehouse
                if (!CanDeleteWarehouse()) return;
                // Extra-field registries are removed, the list is refreshed and the view is closed
                // only when the presenter reports that the delete succeeded.
                if (_presenter.Delete(_warehouse))
                {
                    this.DeleteExtraFieldsRegistries();
                    this.RaiseRefreshData();
                    this.SetModel(null);
                    this.CloseView(null);
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        #region MEMBERS

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Without a model the key array holds one empty string rather than being empty.
                if (this.Model != null) return new string[] { this.Model.Id.ToString() };
                else return new string[] { "" };
            }
        }
        public override WarehouseBE Model
        {
            get { return this._warehouse; }
        }
        public override RalnoRa.Framework.PresenterBase<WarehouseBE> Presenter { get { return this._presenter; } }

        public override Type ModelType { get { return typeof(WarehouseBE); } }
        public override string Title
        {
            get
            {
                // Both the new-record title and the edit title are passed to Utils.SetTitle along
                // with _isnew; with no warehouse the title is empty.
                if (_warehouse != null)
                    return Utils.Utils.SetTitle(
                        _isnew,
                        Language.Translate(32578),
                        Language.Translate(32579) + ": " + _warehouse.Description);

                return string.Empty;
            }
        }

        // The override if the CanExecute method is used to determine if actions are allowed.
        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter enables everything; the save and delete checks run with showMessage
            // false so that polling command state shows no dialogs.
            if (param == null) return true;
            switch (param.Action)
            {
                case "save": return CanSaveWarehouse(false);
                case "delete": return CanDeleteWarehouse(false);
                // At an end of the list, or when the list is empty (LastWarehouseIndex below 0), a
                // move is enabled only for a new record; with LastWarehouseIndex 4 and an existing
                // record at index 4, Next and Last are disabled.
                case "next": if (this._currentIndex >= _presenter.LastWarehouseIndex || _presenter.LastWarehouseIndex < 0) return _isnew; return true;
                case "previous": if (this._currentIndex <= 0 || _presenter.LastWarehouseIndex < 0) return _isnew; return true;
                case "first": if (this._currentIndex <= 0 || _presenter.LastWarehouseIndex < 0) return _isnew; return true; ;
                case "last": if (this._currentIndex >= _presenter.LastWarehouseIndex || _presenter.LastWarehouseIndex < 0) return _isnew; return true;
                default: return true;
            }
        }

        private bool CanSaveWarehouse(bool showMessage = true)
        {
            // Error texts accumulate, each field error ending in a newline, so one warning lists
            // every problem; the offline check applies even when no warehouse is loaded.
            string messageError = "";

            if (_warehouse != null)
            {
                if (Id == 0)
                    messageError += Language.Translate(32580) + "\n";
                if (string.IsNullOrEmpty(_warehouse.Description))
                    messageError += Language.Translate(32581) + "\n";
            }

            if (GlobalVars.IsOffline)
                messageError += Language.Translate(38543);

            if (messageError != "")
            {
                if (showMessage) MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(32301), messageError);
                return false;
            }

            return true;
        }

        private bool CanDeleteWarehouse(bool showMessage = true)
        {
            // A record not yet saved cannot be deleted, and nothing can be deleted while offline.
            if (_isnew)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(32305),
                        Language.Translate(32582));
                return false;
            }
            if (GlobalVars.IsOffline)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(32305), Language.Translate(38543));
                return false;
            }

            return true;
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return this._presenter;
            }
        }

        public override object BaseModel
        {
            get
            {
                return this.Model;
            }
        }

        public int Id
        {
            // With no warehouse loaded the getter returns 1, not 0.
            get { if (_warehouse != null) return _warehouse.Id; return 1; }
            set
            {
                // An Id with no stored warehouse yields a new entity with that Id and marks the
                // record as new; a found warehouse marks it as existing.
                WarehouseBE warehouse = _presenter.GetWarehouse(value);
                if (warehouse == null)
                {
                    warehouse = new WarehouseBE() { Id = value };
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // When the loaded warehouse is an entity model and the Id is unused, only the Id
                // of the working copy changes, so the model's other values carry over to the new
                // record.
                if (_isModel && _isnew)
                {
                    _warehouse.Id = value;
                }
                else
                {
                    this.Warehouse = warehouse;
                }

                this.IsBeingEdited = false;
                if (this.Permission.Any)
                {
                    this.CheckModelEdition(warehouse.Id);
                }

                RaisePropertyChanged("Id");
                RaisePropertyChanged("Warehouse");
                RaisePropertyChanged("AllowNegativeStock");
                RaisePropertyChanged("ShowNegativeStockWarning");
            }
        }
        public WarehouseBE Warehouse
        {
            get { return this._warehouse; }
            set
            {
                this.IsBeingEdited = false;
                if (this.Permission.Any)
                {
                    this.CheckModelEdition(value.Id);
                }

                // The JSON round trip gives an independent copy, so edits on screen do not touch
                // the instance passed in; the index lookup on the next line uses the copy.
                this._warehouse = Newtonsoft.Json.JsonConvert.DeserializeObject<WarehouseBE>(Newtonsoft.Json.JsonConvert.SerializeObject(value));
                _currentIndex = _presenter.GetWarehouseIndex(this._warehouse);
                RaisePropertyChanged("Warehouse");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("AllowNegativeStock");
                RaisePropertyChanged("ShowNegativeStockWarning");

                // Loading any record ends model mode, which is why UpdateModel sets _isModel only
                // after assigning the warehouse.
                if (_isModel)
                    _isModel = false;

                SetModel(_warehouse);
            }
        }

        public bool AllowNegativeStock
        {
            get { return _warehouse != null && _warehouse.AllowNegativeStock; }
            set
            {
                if (_warehouse != null)
                {
                    _warehouse.AllowNegativeStock = value;
                    // Turning negative stock off also clears ShowNegativeStockWarning, while
                    // turning it on leaves the warning as it was; without a warehouse only the
                    // notification is raised.
                    if (!_warehouse.AllowNegativeStock)
                    {
                        ShowNegativeStockWarning = false;
                    }
                }
                RaisePropertyChanged("AllowNegativeStock");
            }
        }

        public bool ShowNegativeStockWarning
        {
            get { return _warehouse != null && _warehouse.ShowNegativeStockWarning; }
            set
            {
                if (_warehouse != null)
                {
                    _warehouse.ShowNegativeStockWarning = value;
                }
                RaisePropertyChanged("ShowNegativeStockWarning");
            }
        }

        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

        protected override void NavigateFirst()
        {
            if (_presenter.LastWarehouseIndex >= 0)
            {
                // Does nothing when the list is empty; the index is set explicitly after loading
                // rather than taken from the setter's lookup.
                this.Warehouse = _presenter.GetWarehouseFromGlobalVars(0);
                _currentIndex = 0;
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastWarehouseIndex >= 0)
            {
                this.Warehouse = _presenter.GetWarehouseFromGlobalVars(_presenter.LastWarehouseIndex);
                _currentIndex = _presenter.LastWarehouseIndex;
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
            }
        }

        protected override void NavigateNext()
        {
            // At the last record, or with an empty list, this wraps to NavigateFirst, which itself
            // does nothing on an empty list.
            if (_presenter.LastWarehouseIndex >= 0 && _currentIndex < _presenter.LastWarehouseIndex)
            {
                _currentIndex++;
                this.Warehouse = _presenter.GetWarehouseFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            // At index 0 this wraps to the last record; from a new record at LastWarehouseIndex +
            // 1 it steps back onto the last stored one.
            if (_presenter.LastWarehouseIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                this.Warehouse = _presenter.GetWarehouseFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
            }
            else
            {
                NavigateLast();
            }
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
            get
            {
                return true;
            }
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Models of any other type are ignored.
            if (model is WarehouseBE)
            {
                this.Warehouse = (WarehouseBE)model;
                _isModel = isEntityModel;
            }
        }

        public bool AllowBatches
        {
            get
            {
                // Asks SolroMex whether the Batches license module is active, and the value is
                // read again on each access.
                return SolroMex.IsModuleActive(LicenseModules.Batches);
            }
        }
        #endregion MEMBERS
    }
}
