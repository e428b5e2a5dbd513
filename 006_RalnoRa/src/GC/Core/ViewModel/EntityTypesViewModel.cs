/*
 * Edits one entity type record at a time for a view, backed by an EntityTypesPresenter that looks
 * up, indexes, saves and deletes records. Most ways of loading a record (Id, NewEntity,
 * UpdateModel and the navigation methods) go through the EntityType setter, which stores a JSON
 * copy, looks up the record's position in the presenter's list into _currentIndex and raises
 * change notifications. _isnew, _isModel and _currentIndex are shared state: _isnew drives the
 * title, the save permission and the delete rules, while _currentIndex decides which navigation
 * commands are enabled and where they move. Saving checks permissions and fields, may ask for
 * confirmation, then pushes the new sensitive level to cached entities.
 */
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Presenter;
using Newtonsoft.Json;
using CoreUtils = RalnoRa.GC.Core.Utils.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public class EntityTypesViewModel : EntityViewModel<EntityTypes> 
    {
        /// <summary>
        /// Working copy of the loaded record; null until one is set, and several getters below fall
        /// back to a default in that case.
        /// </summary>
        private EntityTypes _entityType;
        private EntityTypesPresenter _presenter = new EntityTypesPresenter();
        private bool _isnew;
        /// <summary>
        /// Position of the loaded record in the presenter's list, compared with LastEntityTypeIndex
        /// by CanExecute and the navigation methods.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Set by UpdateModel when the loaded record is an entity model; the EntityType setter
        /// clears it, and the Id setter uses it to renumber an unsaved model in place instead of
        /// replacing it.
        /// </summary>
        private bool _isModel;

        /// <summary>
        /// Defaults to a view that is not for the entity list.
        /// </summary>
        public EntityTypesViewModel() : this(false)
        {
        }

        public EntityTypesViewModel(bool forEntityList)
        {
            this.ForEntityList = forEntityList;
            this.AllowMultipleInstances = true;
            this.SupportsNavigation = true;
        }



        /// <summary>
        /// Extra-field and view configuration are both turned off for entity types.
        /// </summary>
        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }

        protected override bool AllowViewConfig
        {
            get
            {
                return false;
            }
        }

        public override string ColumnGenerator {
            get {
                return "columnGeneratorStyleWithWidth";
            }
        }

        public bool CanEditEntity
        {
            get
            {   
                if (_entityType != null)
                {
                    // The Unknow and Common built-in types are read-only; with nothing loaded the
                    // record counts as editable.
                    if (_entityType.Id == (int)EntityTypesDefault.Unknow || _entityType.Id == (int)EntityTypesDefault.Common)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Exposes the Bitwise SensitiveLevel as an int for binding: 0 when nothing is loaded, and
        /// in that case the setter does nothing and raises no notification.
        /// </summary>
        public int SensitiveLevel
        {
            get
            {
                if (_entityType == null)
                {
                    return 0;
                }
                else
                {
                    return (int)_entityType.SensitiveLevel;
                }
            }
            set
            {
                if (_entityType != null)
                {
                    _entityType.SensitiveLevel = (Bitwise)value;
                    RaisePropertyChanged("SensitiveLevel");
                }
            }
        }

        public int Id 
        {
            get
            {
                if (_entityType != null)
                {
                    return _entityType.Id;
                }
                else
                {
                    // With nothing loaded, reports the Common built-in id.
                    return (int)EntityTypesDefault.Common;
                }
            }
            set
            {

                // An unknown id yields a fresh record with that id, marked new before the
                // EntityType setter runs so the Title it raises already shows the new-record form.
                EntityTypes et = _presenter.GetEntityType(value);
                if (et == null)
                {
                    et = new EntityTypes();
                    et.Id = value;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // For an unsaved entity model only the current record's id changes, keeping its
                // other fields and the _isModel flag; otherwise the record is replaced, which also
                // clears _isModel.
                if (_isModel && _isnew)
                {
                    _entityType.Id = value;
                }
                else
                {
                    this.EntityType = et;
                }

                IsBeingEdited = false;
                // CheckModelEdition runs only when the user holds any permission here, with the id
                // of the record found or created.
                if (Permission.Any)
                {
                    CheckModelEdition(et.Id);
                }
                RaisePropertyChanged("Id");
            }
        }

        public EntityTypes EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                IsBeingEdited = false;
                if (Permission.Any)
                {
                    CheckModelEdition(value.Id);
                }
                // Stores a new instance built by a JSON round trip, so edits in the view are made
                // on this copy and not on the object passed in.
                _entityType = JsonConvert.DeserializeObject<EntityTypes>(JsonConvert.SerializeObject(value));

                // Refreshes _currentIndex for the new record; the navigation methods then
                // overwrite it with the index they moved to.
                _currentIndex = _presenter.GetEntityTypeIndex(_entityType);

                RaisePropertyChanged("Id");
                RaisePropertyChanged("EntityType");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("CanEditEntity");
                RaisePropertyChanged("SensitiveLevel");

                // Loading any record ends model mode; UpdateModel sets the flag again afterwards
                // when needed.
                if (_isModel)
                {
                    _isModel = false;
                }

                SetModel(_entityType);
            } 
        }

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                // New records need the EntityTypesViewModel.new action permission and existing
                // ones EntityTypesViewModel.edit; without it a warning is shown and nothing is
                // saved.
                if (this.IsNew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityTypesViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityTypesViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }

                // Field and offline checks run after permissions and show their own warning.
                if (!CanSaveEntityType())
                {
                    return;
                }

                // ExtraData of "onClose" marks a save made while closing the view: it skips the
                // confirmation prompt and counts as a Yes.
                MessageResult answer = MessageResult.None;
                string extra = string.Empty;
                try
                {
                    if (param != null)
                    {
                        if (param.ExtraData != null)
                        {
                            extra = param.ExtraData.ToString();
                        }
                    }
                }
                catch {
                }
                // The prompt appears only for an existing record when the user's
                // AskUpdateConfirmation preference is on; a No answer leaves the record unsaved
                // with no further message.
                if (!this.IsNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extra != "onClose")
                {
                    answer = MessageDispatcher.Show(Language.Translate(32418),Language.Translate(32419),MessageButton.YesNo,MessageImage.Question);
                }
                if (extra == "onClose")
                {
                    answer = MessageResult.Yes;
                }
                if (this.IsNew || (answer == MessageResult.Yes) || (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == false))
                {
                    FunctionResponse response = Validate(param);
                    // The && keeps the presenter from saving when validation fails; either failure
                    // goes to OnResponseUnsuccess.
                    if (response.Success && _presenter.Save(_entityType, this.IsNew))
                    {
                        OnResponseSuccess();

                        if (this.IsNew)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32420) + " \"" + _entityType.Description + "\" " + Language.Translate(32421));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(32296),Language.Translate(32420) + " \"" +  _entityType.Description + "\" " + Language.Translate(32422));
                        }

                        // Cleared before SetModel and the index lookup so the saved record is
                        // treated as existing from here on.
                        IsNew = false;

                        // Copies the saved SensitiveLevel into each cached entity whose Types
                        // contain this type's id.
                        foreach (Entity ent in GlobalVars.GlobalListEntity)
                        {
                            if (ent.Types.ContainsKey(_entityType.Id))
                            {
                                ent.Types[_entityType.Id].SensitiveLevel = _entityType.SensitiveLevel;
                            }
                        }
                        SensitiveDataManager.RefreshBruteForce(typeof(Entity));

                        RaiseRefreshData();

                        SetModel(_entityType);
                        // A newly saved record now has a place in the presenter's list, so the
                        // index is looked up again for navigation.
                        _currentIndex = _presenter.GetEntityTypeIndex(_entityType);

                        OnEntitySaved(_entityType);
                    }
                    else
                    {
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Collects a message line for every failed rule and returns false if any failed;
        /// CanExecute passes showMessage false, so the warning appears only on an actual save. With
        /// no record loaded no rule runs and it returns true.
        /// </summary>
        bool CanSaveEntityType(bool showMessage = true)
        {
            string result = "";
            if (_entityType != null)
            {
                if (string.IsNullOrEmpty(_entityType.Description))
                {
                    result += Language.Translate(32423) + "\n";
                }
                // Numbering rules apply only when UseConfig is set: StartingNumber must be
                // positive, and Padding between 1 and 9 and no shorter than StartingNumber's digit
                // count, e.g. StartingNumber 1234 with Padding 3 fails because 3 < 4, while
                // Padding 4 passes.
                if (_entityType.UseConfig)
                {
                    if (_entityType.StartingNumber <= 0)
                    {
                        result += Language.Translate(32424) + "\n";
                    }
                    if (_entityType.Padding <= 0)
                    {
                        result += Language.Translate(32425) + "\n";
                    }
                    if (_entityType.Padding > 9)
                    {
                        result += Language.Translate(32426) + "\n";
                    }
                    if (_entityType.Padding < _entityType.StartingNumber.ToString().Length)
                    {
                        result += Language.Translate(32427) + "\n";
                    }
                }

                // Saving is refused while offline.
                if (GlobalVars.IsOffline)
                {
                    result += Language.Translate(38543);
                }
            }
            if (result != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(32301), result);
                }
                return false;
            }
            return true;
        }

        public override void NewEntity(CommandParameter param)
        {
            // Does nothing when CanCloseRecord refuses to leave the current record.
            if (CanCloseRecord())
            {
                try
                {
                    // _isnew is set before the EntityType setter so the title it raises already
                    // shows the new-record form; the id comes from the presenter's next free id.
                    _isnew = true;
                    EntityTypes et = new EntityTypes() { Id = _presenter.GetNextFreeEntityTypeId() };
                    this.EntityType = et;
                    RaisePropertyChanged("KeyId");
                    RaisePropertyChanged("Title");
                    NewExtraFieldsRegistries();
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if(!CanDeleteEntityType()){
                return;
            }
            try
            {
                // After a successful delete the base model is cleared and the view closed; a false
                // result from the presenter leaves the view as it is.
                if (_presenter.Delete(_entityType))
                {
                    RaiseRefreshData();
                    SetModel(null);
                    CloseView();
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refuses deleting an unsaved new record, the Unknow or Common built-ins, or anything
        /// while offline, joining all reasons into one warning; with no record loaded it returns
        /// false without a message.
        /// </summary>
        bool CanDeleteEntityType(bool showMessage = true)
        {
            string result = "";
            if (_isnew)
            {
                result += Language.Translate(32428);
            }
            if (_entityType != null)
            {
                if (_entityType.Id == (int)EntityTypesDefault.Unknow || _entityType.Id == (int)EntityTypesDefault.Common)
                {
                    result += Language.Translate(32305);
                }
            }
            else
            {
                return false;
            }
            if (GlobalVars.IsOffline)
            {
                result += Language.Translate(38543);
            }
            if (result != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,Language.Translate(32305), result);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The record's Id as text, or one empty string when nothing is loaded.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get 
            {
                if(this.Model != null){
                    return new string[] { this.Model.Id.ToString() };
                }
                return new string[]{""};
            }
        }

        public override EntityTypes Model
        {
            get { return _entityType; }
        }

        public override PresenterBase<EntityTypes> Presenter
        {
            get { return _presenter; }
        }


        public override System.Type ModelType
        {
            get { return typeof(RalnoRa.Entities.EntityTypes); }
        }

        public override string Title
        {
            get 
            {
                if (_entityType != null)
                {
                    return CoreUtils.SetTitle(_isnew, Language.Translate(32429), Language.Translate(32430) + _entityType.Description);
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Enables commands by their Action text; save and delete reuse their checks without
        /// messages, and any other or missing action is enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            string action =  param == null ? "" : param.Action;
            switch (action)
            {
                case "save":
                    return CanSaveEntityType(false);
                case "delete":
                    return CanDeleteEntityType(false);
                // Navigation is enabled when the list is non-empty and there is a record after the
                // current one (next, last) or before it (previous, first); otherwise it stays
                // enabled only while a new record is open. E.g. with LastEntityTypeIndex 4 and
                // _currentIndex 4, next and last are disabled for an existing record.
                case "next":
                    if (_currentIndex < _presenter.LastEntityTypeIndex && _presenter.LastEntityTypeIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return IsNew;
                    }
                case "previous":
                    if (_currentIndex > 0 && _presenter.LastEntityTypeIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return IsNew;
                    }
                case "first":
                    if (_currentIndex > 0 && _presenter.LastEntityTypeIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return IsNew;
                    }
                case "last":
                    if (_currentIndex < _presenter.LastEntityTypeIndex && _presenter.LastEntityTypeIndex >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return IsNew;
                    }
                default:
                    return true;
            }
        }
        public override RalnoRa.Framework.PresenterBase BasePresenter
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
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Loads the record through the EntityType setter first, which clears _isModel, and only
        /// then stores the flag; the reverse order would lose it. Models of any other type are
        /// ignored.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is RalnoRa.Entities.EntityTypes)
            {
                EntityType = (RalnoRa.Entities.EntityTypes)model;
                _isModel = isEntityModel;
            }
        }


        /// <summary>
        /// Each navigation method does nothing when LastEntityTypeIndex is negative, and sets
        /// _currentIndex to the position it moved to after the EntityType setter has run.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastEntityTypeIndex >= 0)
            {
                EntityType = _presenter.GetEntityTypeList(0);
                _currentIndex = 0;
                IsNew = false;
                this.RaisePropertyChanged("Title");
                this.RaisePropertyChanged("KeyId");
            }
        }
        protected override void NavigateLast()
        {
            if (_presenter.LastEntityTypeIndex >= 0)
            {
                EntityType = _presenter.GetEntityTypeList(_presenter.LastEntityTypeIndex);
                _currentIndex = _presenter.LastEntityTypeIndex;
                IsNew = false;
                this.RaisePropertyChanged("Title");
                this.RaisePropertyChanged("KeyId");
            }
        }
        protected override void NavigateNext()
        {
            if (_presenter.LastEntityTypeIndex >= 0)
            {
                // Steps forward and wraps to the first record at the end: with LastEntityTypeIndex
                // 4 and _currentIndex 4 the next record is index 0.
                if ((_currentIndex) < _presenter.LastEntityTypeIndex)
                {
                    _currentIndex++;
                    EntityType = _presenter.GetEntityTypeList(_currentIndex);
                    IsNew = false;
                    this.RaisePropertyChanged("Title");
                    this.RaisePropertyChanged("KeyId");
                }
                else
                {
                    NavigateFirst();
                }
            }
        }
        protected override void NavigatePrevious()
        {
            if (_presenter.LastEntityTypeIndex >= 0)
            {
                // Steps back and wraps to the last record when already at index 0.
                if (_currentIndex > 0)
                {
                    _currentIndex--;
                    EntityType = _presenter.GetEntityTypeList(_currentIndex);
                    IsNew = false;
                    this.RaisePropertyChanged("Title");
                    this.RaisePropertyChanged("KeyId");
                }
                else
                {                    
                    NavigateLast();
                }
            }
        }
    }
}
