/*
 * Lets a form edit one service order priority at a time. The presenter supplies the list and does
 * the lookups, saves and deletes. The view model keeps a working copy in _serviceOrderPriority,
 * that copy's position in the presenter's list in _currentIndex, and whether it has never been
 * saved in _isNew. Navigation, the KeyId setter, NewEntity and SetServiceOrderPriority each
 * replace the working copy, set those two fields and re-raise property changes so the bindings
 * refresh. Saving checks that KeyId has 1 to 10 characters and Description 1 to 50, may ask for
 * confirmation, and then calls the presenter; CanCloseRecord can start a save itself and reads
 * _lastSaveSucceeded afterwards.
 */
using Newtonsoft.Json;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.GC.Core.Utils;


namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Also implements IDataErrorInfo, so data binding can ask for per-field error text through
    /// Error and the string indexer.
    /// </summary>
    public class ServiceOrderPriorityViewModel : EntityViewModel<ServiceOrderPriority>, IDataErrorInfo
    {
        #region Variables

        /// <summary>
        /// The working copy the form edits. Navigation gives it a JSON copy of a list entry, so
        /// edits stay out of the presenter's list until a save.
        /// </summary>
        private ServiceOrderPriority _serviceOrderPriority;
        /// <summary>
        /// Replaced by the constructor's presenter argument.
        /// </summary>
        private ServiceOrderPriorityPresenter _presenter = new ServiceOrderPriorityPresenter();
        private bool _isNew;
        /// <summary>
        /// Position of the working copy in the presenter's list, or -1 when the record is not in
        /// it, such as a new key typed into KeyId.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Set only after the presenter save succeeds. CanCloseRecord reads it to learn the outcome
        /// of the save it starts.
        /// </summary>
        private bool _lastSaveSucceeded;

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the other constructor with a fresh presenter.
        /// </summary>
        public ServiceOrderPriorityViewModel()
            : this(new ServiceOrderPriorityPresenter())
        {

        }

        public ServiceOrderPriorityViewModel(ServiceOrderPriorityPresenter presenter)
        {
            // Turns on record navigation in the base class, which the Navigate overrides below
            // carry out.
            SupportsNavigation = true;
            this._presenter = presenter;
            // Starts with an empty entity, because the property getters dereference it without a
            // null check.
            _serviceOrderPriority = new ServiceOrderPriority();
        }

        #endregion

        #region Properties

        public override bool CanReceivePresenter => true;
        protected override bool AllowExtraFieldsConfig => false;
        protected override bool AllowViewConfig => false;

        #endregion

        #region Navigate Methods

        /// <summary>
        /// Does nothing on an empty list; otherwise it loads the entry at index 0.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.ServiceOrderPriorityList.Count > 0)
            {
                _currentIndex = 0;
                SetServiceOrderPriority(_presenter.ServiceOrderPriorityList[0]);
            }
        }

        /// <summary>
        /// Does nothing on an empty list; otherwise it loads the final entry.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.ServiceOrderPriorityList.Count > 0)
            {
                _currentIndex = _presenter.ServiceOrderPriorityList.Count - 1;
                SetServiceOrderPriority(_presenter.ServiceOrderPriorityList[_currentIndex]);
            }
        }

        /// <summary>
        /// Wraps around. Example: with three entries and _currentIndex 2, the test 2 &lt; 2 fails
        /// and NavigateFirst loads index 0. A new record at -1 passes the test and moves to index
        /// 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if(_currentIndex < _presenter.ServiceOrderPriorityList.Count - 1)
            {
                _currentIndex++;
                SetServiceOrderPriority(_presenter.ServiceOrderPriorityList[_currentIndex]);
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Wraps the other way: at index 0, or at -1 for a record outside the list, it goes to the
        /// last entry. The upper-bound test also sends an index that is past the end of a shorter
        /// list to the last entry.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if(_currentIndex > 0 && _currentIndex < _presenter.ServiceOrderPriorityList.Count)
            {
                _currentIndex--;
                SetServiceOrderPriority(_presenter.ServiceOrderPriorityList[_currentIndex]);
            }
            else
            {
                NavigateLast();
            }
        }

        #endregion

        #region Public Properties

        public string KeyId
        {
            get { return _serviceOrderPriority.KeyId; }
            // Typing a key loads the stored priority with that key, or starts a new record
            // carrying that key when none is found.
            set
            {
                if (_serviceOrderPriority != null)
                {
                    ServiceOrderPriority priority = _presenter.Get(value);

                    // A returned priority whose KeyId is null or empty counts as not found.
                    if (string.IsNullOrEmpty(priority.KeyId))
                    {
                        priority = new ServiceOrderPriority();
                        priority.KeyId = value;
                        // At -1, NavigateNext goes to index 0 and NavigatePrevious goes to the
                        // last entry.
                        _currentIndex = -1;
                        _isNew = true;
                    }
                    else
                    {
                        // Takes the first list entry with the same key. The result is -1 if the
                        // presenter found the key but the list does not hold it.
                        _currentIndex = _presenter.ServiceOrderPriorityList.FindIndex(x => x.KeyId == value);
                        _isNew = false;
                    }
                    _serviceOrderPriority = priority;

                    // The whole record changed, so KeyId, Description and Title are all re-raised.
                    RaiseProperties();
                }
            }
        }

        public string Description
        {
            get { return _serviceOrderPriority.Description; }
            set
            {
                _serviceOrderPriority.Description = value;
                // Only Description is raised, so Title keeps showing the old description until
                // RaiseProperties runs or a save raises Title.
                RaisePropertyChanged("Description");
            }
        }

        #endregion

        #region Entity Methods

        /// <summary>
        /// Saves the working copy and records the outcome in _lastSaveSucceeded, because callers
        /// get no return value.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            // Reset first, so every early return below reports failure.
            _lastSaveSucceeded = false;

            // Shows the user the list of missing or too-long fields and stops.
            if (!CanSavePriority())
            {
                return;
            }

            try
            {
                MessageResult result = MessageResult.None;
                string extra = string.Empty;

                // ExtraData of any type is turned into text; if that throws, extra stays empty.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        extra = param.ExtraData.ToString();
                    }
                }
                catch { }

                // Confirmation is asked only for an update, only when the user preference is on,
                // and never for a save started by CanCloseRecord, where the user has already
                // answered Yes.
                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extra != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate(37475), Language.Translate(33433), MessageButton.YesNo, MessageImage.Question);

                }

                // A close-triggered save counts as confirmed.
                if (extra == "onClose")
                {
                    result = MessageResult.Yes;
                }

                // Goes on for a new record, a confirmed update, or when the preference is off.
                // Example: for an existing record with the preference on, a No answer leaves
                // result at No, so nothing is saved and _lastSaveSucceeded stays false.
                if (_isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // Base-class validation runs after the local field checks; the presenter save
                    // is tried only when it succeeds.
                    FunctionResponse functionResponse = Validate(param);

                    if (functionResponse.Success && _presenter.Save(_serviceOrderPriority, _isNew))
                    {
                        if (_isNew)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37430));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37431));
                        }

                        // Cleared before Title is raised, so the title and the delete check treat
                        // the record as stored.
                        _isNew = false;
                        _lastSaveSucceeded = true;

                        RaiseRefreshData();
                        SetModel(_serviceOrderPriority);
                        OnEntitySaved(_serviceOrderPriority);

                        RaisePropertyChanged("Title");
                    }
                    else
                    {
                        // Reached both when validation fails and when the presenter save returns
                        // false.
                        OnResponseUnsuccess(functionResponse);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// CanCloseRecord runs first, so unsaved edits can be saved, discarded or kept (by
        /// cancelling) before the working copy is replaced.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                _serviceOrderPriority = new ServiceOrderPriority();
                // The presenter proposes the key; the user can still change it through KeyId.
                _serviceOrderPriority.KeyId = _presenter.GetNextFreeKeyId();

                _isNew = true;

                RaiseProperties();
            }
        }

        /// <summary>
        /// Refuses a record that was never saved. After a successful delete it clears the model and
        /// closes the view.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeletePriority())
            {
                return;
            }

            try
            {
                if (_presenter.Delete(_serviceOrderPriority))
                {
                    RaiseRefreshData();

                    SetModel(null);
                    CloseView(null);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Overridden Properties

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { this._isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return null; }
        }

        public override ServiceOrderPriority Model => _serviceOrderPriority;

        public override PresenterBase<ServiceOrderPriority> Presenter => _presenter;

        public override Type ModelType => typeof(ServiceOrderPriority);

        /// <summary>
        /// Passes _isNew to SetTitle together with one translated text and another followed by the
        /// current description.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_serviceOrderPriority != null)
                {
                    return Utils.Utils.SetTitle(_isNew, Language.Translate(37454), Language.Translate(37432) + ": " + _serviceOrderPriority.Description);
                }

                return string.Empty;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Decides whether a command is enabled; a null parameter enables every command.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                // Last valid list position; -1 for an empty list.
                int index = _presenter.ServiceOrderPriorityList.Count - 1;

                switch (param.Action)
                {
                    // Uses the silent checks, so working out whether a command is enabled never
                    // opens a message box.
                    case "save": return CanSavePriority(false);
                    case "delete": return CanDeletePriority(false);

                    // Next and last are enabled while the record is before the final entry, and
                    // previous and first while it is after the first; a new record enables all
                    // four. Example: a three-entry list at index 0 enables only next and last. An
                    // empty list gives index -1, which disables all four unless the record is new.
                    case "next": return (_currentIndex < index && index >= 0) || _isNew;
                    case "previous": return (_currentIndex > 0 && index >= 0) || _isNew;

                    case "first": return (_currentIndex > 0 && index >= 0) || _isNew;
                    case "last": return (_currentIndex < index && index >= 0) || _isNew;

                    // Closing is blocked while the view is Linked.
                    case "close": return !Linked;
                    default: return true;
                }
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collects every field error before reporting, so a single message lists all of them;
        /// returns false if there is any.
        /// </summary>
        private bool CanSavePriority(bool showMessage = true)
        {
            List<string> errors = new List<string>();

            // Empty and too-long are exclusive for each field, so each field adds at most one
            // entry.
            if (string.IsNullOrEmpty(_serviceOrderPriority.KeyId)) errors.Add(Language.Translate(37423)); // KeyID
            else if(_serviceOrderPriority.KeyId.Length > 10) errors.Add(Language.Translate(37597)); // KeyID longitud máx, 10 caracteres

            if (string.IsNullOrEmpty(_serviceOrderPriority.Description)) errors.Add(Language.Translate(37424)); // Descripcion
            else if (_serviceOrderPriority.Description.Length > 50) errors.Add(Language.Translate(37598)); // Descripcion longitud máx, 50 caracteres

            if (errors.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), errors, ViewMessageImage.Warning);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a new, unsaved record is refused.
        /// </summary>
        private bool CanDeletePriority(bool showMessage = true)
        {
            List<string> errores = new List<string>();

            if (_isNew) errores.Add(Language.Translate(37433));

            if (errores.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), errores, ViewMessageImage.Warning);
                }
                return false;
            }

            return true;
        }

        #endregion

        #region Overridden Properties: IViewModel

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _serviceOrderPriority;

        #endregion

        #region Can close record

        /// <summary>
        /// Returns whether the current record may be left. The prompt appears only when the
        /// preference is on and the record is dirty: Yes saves, No discards and returns true,
        /// Cancel returns false.
        /// </summary>
        public override bool CanCloseRecord()
        {
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && IsDirty())
            {
                MessageResult msgResult = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Warning);

                if (msgResult == MessageResult.Yes)
                {
                    try
                    {
                        // The "onClose" marker tells SaveEntity to skip the update confirmation.
                        CommandParameter cp = new CommandParameter("save") { CommandId = "save", ExtraData = "onClose" };

                        if (CanExecute(cp))
                        {
                            SaveEntity(cp);
                            // SaveEntity returns nothing, so success is read from the flag it
                            // sets. A failed save keeps the user on the record.
                            return _lastSaveSucceeded;
                        }

                        // Reached when the save command is disabled, for example because a field
                        // is empty or too long.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32882), Language.Translate(32883));
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from saving are shown to the user and keep the record open
                        // instead of propagating.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32884), Language.Translate(32885) + ex.Message);
                        return false;
                    }
                }

                if (msgResult == MessageResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Others
        /// <summary>
        /// Loads a list entry as the working copy and marks it as already stored.
        /// </summary>
        public void SetServiceOrderPriority(ServiceOrderPriority serviceOrderPriority)
        {
            this._isNew = false;

            // The JSON round trip makes a separate object, so typing in the form does not change
            // the presenter's list entry before a save.
            _serviceOrderPriority = JsonConvert.DeserializeObject<ServiceOrderPriority>(JsonConvert.SerializeObject(serviceOrderPriority));

            SetModel(_serviceOrderPriority);

            // The position is found by key: -1 if the key is not in the list, and the first match
            // if it appears twice.
            this._currentIndex = _presenter.ServiceOrderPriorityList.FindIndex(x => x.KeyId == serviceOrderPriority.KeyId);

            RaiseProperties();
        }

        /// <summary>
        /// Refresca en la vista las propiedades
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("Description");
            RaisePropertyChanged("Title");
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Later checks overwrite earlier ones, so only one message comes back and a Description
        /// problem hides a KeyId problem. Example: an empty KeyId with a 60-character Description
        /// returns the Description length message.
        /// </summary>
        public string Error
        {
            get
            {
                string error = string.Empty;
                if (_serviceOrderPriority != null)
                {
                    if (string.IsNullOrEmpty(_serviceOrderPriority.KeyId)) error = Language.Translate(37592); //KeyId
                    else if (_serviceOrderPriority.KeyId.Length > 10) error = Language.Translate(37593); //KeyId longitud maxima

                    if (string.IsNullOrEmpty(_serviceOrderPriority.Description)) error = Language.Translate(37594); //Descripción
                    else if (_serviceOrderPriority.Description.Length > 50) error = Language.Translate(37595); // Descripción longitud máxima
                }

                return error;
            }
        }

        /// <summary>
        /// Gives per-field error text for binding. Only KeyId and Description are checked; any
        /// other name gets an empty string. The limits match CanSavePriority, but the message texts
        /// differ.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (_serviceOrderPriority != null)
                {
                    switch (columnName)
                    {
                        case "KeyId":
                            if (string.IsNullOrEmpty(_serviceOrderPriority.KeyId)) result = Language.Translate(37592); //KeyId
                            else if (_serviceOrderPriority.KeyId.Length > 10) result = Language.Translate(37593); //KeyId longitud maxima
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(this._serviceOrderPriority.Description)) result = Language.Translate(37594); //Descripción
                            else if (_serviceOrderPriority.Description.Length > 50) result = Language.Translate(37595); // Descripción longitud máxima
                            break;
                    }
                }
                return result;
            }
        }

        #endregion
    }
}
