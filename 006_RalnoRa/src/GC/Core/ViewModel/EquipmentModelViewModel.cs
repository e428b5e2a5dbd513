/*
 * Drives a form that edits one equipment model record through an EquipmentModelPresenter, which
 * supplies the record list, lookups by key, the next free key, saving and deleting. The view model
 * keeps a working copy of the record, a flag saying whether it is unsaved, and its position in the
 * presenter's list. Navigation commands move that position through the list with wrap-around.
 * Setting KeyId either loads a stored record or starts a new one with that key. Save and delete
 * may ask for confirmation, based on user preferences, before calling the presenter and then
 * refreshing the bound properties. Key and description length rules are checked both before saving
 * and through IDataErrorInfo, which drives field-level error display.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bound fields can show per-property messages from the indexer
    /// and a form-level message from Error.
    /// </summary>
    public class EquipmentModelViewModel : EntityViewModel<EquipmentModel>, IDataErrorInfo
    {
        /// <summary>
        /// Working copy bound to the view; loading, creating or saving replaces it with a whole new
        /// instance rather than editing the old one in place.
        /// </summary>
        private EquipmentModel _equipmentModel;
        private bool _isNew;
        /// <summary>
        /// Position of the current record in the presenter's EquipmentModelList; it is -1 for a new
        /// record or for a key that FindIndex cannot locate in that list.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Constructor class
        /// </summary>
        public EquipmentModelViewModel() : this(new EquipmentModelPresenter()) { }

        /// <summary>
        /// RalnoRa presenters used
        /// </summary>
        private EquipmentModelPresenter _presenter = new EquipmentModelPresenter();

        /// <summary>
        /// Constructor set presenter
        /// </summary>
        /// <param name="presenter"></param>
        public EquipmentModelViewModel(EquipmentModelPresenter presenter)
        {
            // Enable data pager
            SupportsNavigation = true;
            // Get parameters
            _presenter = presenter;
            // Entity model
            _equipmentModel = new EquipmentModel();
        }

        /// <summary>
        /// Allows receiving presenter
        /// </summary>
        public override bool CanReceivePresenter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Not allow extra fields config
        /// </summary>
        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Not allow view config
        /// </summary>
        protected override bool AllowViewConfig
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Navigate to first
        /// </summary>
        protected override void NavigateFirst()
        {
            // Does nothing on an empty list, so the current record and index stay as they are.
            if (_presenter.EquipmentModelList.Count > 0)
            {
                _currentIndex = 0;
                SetEquipmentModel(_presenter.EquipmentModelList[0]);
            }
        }

        /// <summary>
        /// Navigate to last
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.EquipmentModelList.Count > 0)
            {
                _currentIndex = _presenter.EquipmentModelList.Count - 1;
                SetEquipmentModel(_presenter.EquipmentModelList[_currentIndex]);
            }
        }

        /// <summary>
        /// Navigate to next
        /// </summary>
        protected override void NavigateNext()
        {
            // Wraps around at the end: with three records, index 2 goes back to index 0 through
            // NavigateFirst, and index -1 for a new record moves to index 0.
            if (_currentIndex < (_presenter.EquipmentModelList.Count - 1))
            {
                _currentIndex++;
                SetEquipmentModel(_presenter.EquipmentModelList[_currentIndex]);
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Navigate to previous
        /// </summary>
        protected override void NavigatePrevious()
        {
            // An index of -1 or one past the end of the list also falls to NavigateLast: with
            // three records, index 0 wraps to index 2.
            if ((_currentIndex > 0 && _currentIndex < _presenter.EquipmentModelList.Count))
            {
                _currentIndex--;
                SetEquipmentModel(_presenter.EquipmentModelList[_currentIndex]);
            }
            else
            {
                NavigateLast();
            }
        }

        /// <summary>
        /// KeyId data to view and search
        /// </summary>
        public string KeyId
        {
            get
            {
                return _equipmentModel.KeyId;
            }
            set
            {
                if (_equipmentModel != null)
                {
                    // A key that is not found is detected by an empty KeyId on the returned
                    // object, so this code expects Get to return an object rather than null.
                    EquipmentModel dbmodel = _presenter.Get(value);
                    if (string.IsNullOrEmpty(dbmodel.KeyId))
                    {
                        dbmodel = new EquipmentModel();
                        dbmodel.KeyId = value;
                        // A new record has no list position, so Next goes to the first record
                        // and Previous to the last.
                        _currentIndex = -1;
                        _isNew = true;
                    }
                    else
                    {
                        // FindIndex returns -1 if the record exists but is missing from the loaded
                        // list; navigation then treats it like a new record.
                        _currentIndex = _presenter.EquipmentModelList.FindIndex(x => x.KeyId == value);
                        _isNew = false;
                    }

                    _equipmentModel = dbmodel;
                    // The whole model was swapped, so every bound property, including Title, must
                    // be raised again.
                    RaiseProperties();
                }
            }
        }

        /// <summary>
        /// Description of equipment model
        /// </summary>
        public string Description
        {
            get
            {
                return _equipmentModel.Description;
            }
            set
            {
                _equipmentModel.Description = value;
                // Only the working copy changes; nothing is persisted until SaveEntity succeeds.
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Property selected item of equipment brand
        /// </summary>
        public string SelectedBrand
        {            
            get
            {
                // Returns an empty string when no model is loaded, so the brand selector shows no
                // selection.
                if (_equipmentModel != null)
                {
                    return _equipmentModel.BrandKeyId;
                }
                return string.Empty;
            }
            set
            {
                if (_equipmentModel != null)
                {
                    _equipmentModel.BrandKeyId = value;
                }
                RaisePropertyChanged("SelectedBrand");
            }
        }

        /// <summary>
        /// Return dictionary of equipment brand
        /// </summary>
        public Dictionary<string, EquipmentBrand> Brands
        {
            get
            {
                // The list comes from a shared global dictionary, and the chosen brand is stored
                // on the model as BrandKeyId.
                return RalnoRa.Utils.GlobalVars.GlobalDictionaryEquipmentBrand;
            }
        }

        /// <summary>
        /// Save the EquipmentModel
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            // With default arguments, CanSaveModel shows the warning that lists the validation
            // problems before returning false.
            if (!CanSaveModel())
                return;

            try
            {
                MessageResult messageResponse = new MessageResult();
                // A save started while the view is closing passes the text "onClose" in ExtraData;
                // such a save skips the prompt and counts as confirmed.
                string onClose = "";

                // Any error while reading ExtraData is swallowed, leaving onClose empty so the
                // save proceeds as an ordinary save.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        onClose = param.ExtraData.ToString();
                    }
                }
                catch { }

                // The update prompt appears only for existing records, only when the user's
                // preference asks for confirmation, and only when the view is not closing.
                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && onClose != "onClose")
                    messageResponse = MessageDispatcher.Show(Language.Translate(37474), Language.Translate(33433), MessageButton.YesNo, MessageImage.Question);

                if (onClose == "onClose")
                    messageResponse = MessageResult.Yes;

                // Saving goes ahead for new records, after a Yes, or when confirmation is turned
                // off; if the user answers No, nothing is saved.
                if (_isNew || messageResponse == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // Validate equipment model before save
                    FunctionResponse response = Validate(param);

                    // Because of the short-circuit &&, the presenter's Save runs only after
                    // Validate succeeds; _isNew tells the presenter whether to insert or to
                    // update.
                    if ((response.Success && _presenter.Save(_equipmentModel, _isNew)))
                    {
                        OnResponseSuccess();
                        if (_isNew)
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37426));
                        else
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37427));

                        // The new flag is cleared before the refresh and the notifications, so
                        // Title and command states show the record as saved.
                        _isNew = false;
                        RaiseRefreshData();
                        SetModel(_equipmentModel);
                        OnEntitySaved(_equipmentModel);
                        // The title changes from the new-record caption to the edit caption with
                        // the description.
                        RaisePropertyChanged("Title");
                    }
                    else
                        OnResponseUnsuccess(response);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// New equipment model
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            // CanCloseRecord decides whether the current record may be left; only then is it
            // replaced by an empty record with the next free key.
            if (CanCloseRecord())
            {
                _equipmentModel = new EquipmentModel();
                _equipmentModel.KeyId = _presenter.GetNextFreeKeyId();
                _isNew = true;
                RaiseProperties();
            }
        }

        /// <summary>
        /// Delete the EquipmentModel
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            // Unsaved records cannot be deleted; CanDeleteModel shows why and returns false.
            if (!CanDeleteModel())
                return;

            try
            {
                MessageResult messageResponse = new MessageResult();
                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    messageResponse = MessageDispatcher.Show(Language.Translate(37442), Language.Translate(37443), MessageButton.YesNo, MessageImage.Question);

                // Uses the same confirmation rule as saving: the user must answer Yes, unless
                // confirmation is turned off.
                if (messageResponse == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // The presenter is cast to PresenterBase<EquipmentModel> to call that type's
                    // Delete with the current model.
                    if (((PresenterBase<EquipmentModel>)_presenter).Delete(_equipmentModel))
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(37441));
                        RaiseRefreshData();
                        // After a successful delete, the model is cleared and the view is closed,
                        // because no record is left to show.
                        SetModel(null);
                        CloseView(null);
                    }
                    else
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36153), Language.Translate(36155));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Is new entity
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isNew;
            }
            protected set
            {
                _isNew = value;
            }
        }

        /// <summary>
        /// Keys of data binding
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Returns null, so this view exposes no entity key values for binding.
                return null;
            }
        }

        /// <summary>
        /// Model viewmodel
        /// </summary>
        public override EquipmentModel Model
        {
            get
            {
                return _equipmentModel;
            }
        }

        /// <summary>
        /// Presenter viewmodel
        /// </summary>
        public override PresenterBase<EquipmentModel> Presenter
        {
            get
            {
                return _presenter;
            }
        }

        /// <summary>
        /// Return base model type
        /// </summary>
        public override Type ModelType
        {
            get
            {
                return typeof(EquipmentModel);
            }
        }

        /// <summary>
        /// Returns title of window
        /// </summary>
        public override string Title
        {
            get
            {

                if (_equipmentModel != null)
                {
                    // SetTitle takes the new-record flag along with a caption for new records and
                    // an edit caption that has the description appended.
                    return (Core.Utils.Utils.SetTitle(_isNew, Language.Translate(37453), Language.Translate(37452) + ": " + _equipmentModel.Description));
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Validates if action control is executable
        /// </summary>
        /// <param name="param">Action to be validated</param>
        /// <returns></returns>
        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter leaves every command enabled.
            if (param != null)
            {
                // Holds the last valid index, which is -1 when the list is empty.
                int count = _presenter.EquipmentModelList.Count - 1;
                switch (param.Action)
                {
                    case "save":
                        return CanSaveModel(false);
                    case "delete":
                        return CanDeleteModel(false);
                    case "next":
                        // With three records, count is 2: Next is enabled at index 1 but not at
                        // index 2. While a record is new, Next stays enabled even on an empty
                        // list, where NavigateFirst then does nothing.
                        return ((_currentIndex < count && count >= 0) || _isNew);
                    case "previous":
                        return ((_currentIndex > 0 && count >= 0) || _isNew);
                    case "first":
                        // First uses the same test as Previous, so it is disabled only when the
                        // current record is already at index 0 and is not new.
                        return ((_currentIndex > 0 && count >= 0) || _isNew);
                    case "last":
                        // Last uses the same test as Next, so it is disabled once the current
                        // record is already the last one.
                        return ((_currentIndex < count && count >= 0) || _isNew);
                    case "close":
                        // The view cannot be closed while it is Linked.
                        return (!Linked);
                    default:
                        // Actions not listed here are always enabled.
                        return true;
                }
            }

            return true;
        }

        /// <summary>
        /// KeyId must have 1 to 10 characters and Description 1 to 50. Both fields are checked so
        /// that all problems are reported together. CanExecute passes false so that button states
        /// can be evaluated without showing dialogs.
        /// </summary>
        private bool CanSaveModel(bool showMessage = true)
        {
            List<string> validations = new List<string>();
            //code
            if (string.IsNullOrEmpty(_equipmentModel.KeyId))
            {
                validations.Add(Language.Translate(37423));
            }
            else if (_equipmentModel.KeyId.Length > 10)
            {
                validations.Add(Language.Translate(37578));
            }
            //Description
            if (string.IsNullOrEmpty(_equipmentModel.Description))
            {
                validations.Add(Language.Translate(37424));
            }
            else if (_equipmentModel.Description.Length > 50)
            {
                validations.Add(Language.Translate(37579));
            }
            if (validations.Count > 0)
            {
                if (showMessage)
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), validations, ViewMessageImage.Warning);

                return false;
            }

            return true;
        }

        /// <summary>
        /// The only rule is that the record must already be saved; the list pattern matches
        /// CanSaveModel so that more rules can join the same message.
        /// </summary>
        private bool CanDeleteModel(bool showMessage = true)
        {
            List<string> validations = new List<string>();
            if (_isNew)
                validations.Add(Language.Translate(37429));

            if (validations.Count > 0)
            {
                if (showMessage)
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), validations, ViewMessageImage.Warning);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Return base presenter
        /// </summary>
        public override PresenterBase BasePresenter
        {
            get
            {
                return _presenter;
            }
        }

        /// <summary>
        /// Returns associated model
        /// </summary>
        public override object BaseModel
        {
            get { return _equipmentModel; }
        }

        /// <summary>
        /// Sets current model and raise properties to fatch model to view model
        /// </summary>
        /// <param name="equipmentModel"></param>
        public void SetEquipmentModel(EquipmentModel equipmentModel)
        {
            // The record is marked as existing before loading, because it comes from the
            // presenter's list.
            _isNew = false;
            // Round-tripping through JSON creates a separate copy, so edits do not touch the
            // presenter's list entry until a save; only members that Json.NET serializes are
            // copied.
            _equipmentModel = JsonConvert.DeserializeObject<EquipmentModel>(JsonConvert.SerializeObject(equipmentModel));
            SetModel(_equipmentModel);
            // The index is found by KeyId in the list and is -1 if the key is not there.
            _currentIndex = _presenter.EquipmentModelList.FindIndex(x => x.KeyId == equipmentModel.KeyId);
            RaiseProperties();
        }

        /// <summary>
        /// Raise properties ifc change model
        /// </summary>
        private void RaiseProperties()
        {
            // Any new bound property that depends on the model must be added here, or the view
            // keeps showing the values from the previous record.
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("Description");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("SelectedBrand");
        }

        /// <summary>
        /// Clear brand property
        /// </summary>
        public void ClearBrand()
        {
            // Leaves the model unchanged when none is loaded, but still raises SelectedBrand after
            // clearing it so the selector empties.
            if (_equipmentModel != null)
            {
                _equipmentModel.BrandKeyId = string.Empty;
                RaisePropertyChanged("SelectedBrand");
            }
        }
        /// <summary>
        /// Display error 
        /// </summary>
        public string Error
        {
            // Only one message is kept: a description problem overwrites a key problem, so an
            // empty key together with an empty description yields the description message.
            get
            {
                string ErrorMsg = string.Empty;
                if (_equipmentModel != null)
                {
                    if (string.IsNullOrEmpty(_equipmentModel.KeyId))
                    {
                        ErrorMsg = Language.Translate(37574);
                    }
                    else if (_equipmentModel.KeyId.Length > 10)
                    {
                        ErrorMsg = Language.Translate(37575);
                    }

                    if (string.IsNullOrEmpty(_equipmentModel.Description))
                    {
                        ErrorMsg = Language.Translate(37576);
                    }
                    else if (_equipmentModel.Description.Length > 50)
                    {
                        ErrorMsg = Language.Translate(37577);
                    }
                }

                return ErrorMsg;
            }
        }

        /// <summary>
        /// Applies validation rules for each property in form
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            // Returns a message only for KeyId and Description, using the same limits as
            // CanSaveModel; every other column gets an empty string, which means valid.
            get
            {
                string ErrorMsg = string.Empty;
                if (_equipmentModel != null)
                {
                    switch (columnName)
                    {
                        case "KeyId":
                            if (string.IsNullOrEmpty(_equipmentModel.KeyId))
                            {
                                ErrorMsg = Language.Translate(37574);
                            }
                            else if (_equipmentModel.KeyId.Length > 10)
                            {
                                ErrorMsg = Language.Translate(37575);
                            }
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(_equipmentModel.Description))
                            {
                                ErrorMsg = Language.Translate(37576);
                            }
                            else if (_equipmentModel.Description.Length > 50)
                            {
                                ErrorMsg = Language.Translate(37577);
                            }
                            break;
                    }
                }

                return ErrorMsg;
            }
        }
    }
}
