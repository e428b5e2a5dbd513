/*
 * Edits assistance-type records one at a time. A presenter supplies the list, key lookup, next
 * free key, save and delete, and this view model holds a working copy of the chosen record plus
 * its position in that list. A record is chosen by navigation or by typing a key into KeyId, and
 * either way the view model records its index so first, previous, next and last can move through
 * the presenter's list. SaveEntity and DeleteEntity run local checks first, then call the
 * presenter and refresh the view. CanCloseRecord can save a dirty record before leaving it and
 * learns whether that worked through a flag that SaveEntity sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can show per-field messages for KeyId and Description,
    /// next to the dialog-based checks used when saving.
    /// </summary>
    public class ServiceOrderAssistanceTypeViewModel : EntityViewModel<AssistanceType>, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Working copy being edited; it is replaced on navigation, key entry or a new record, and
        /// it is the object passed to the presenter on save and delete.
        /// </summary>
        private AssistanceType _serviceOrderAssistanceType;
        /// <summary>
        /// True while the working copy has not been stored: it puts save into insert mode, skips
        /// the update confirmation, blocks delete and enables every navigation action.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Position of the working copy in the presenter's list, or -1 when it is new or no list
        /// entry has its key.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Lets SaveEntity report to CanCloseRecord; it is set true only after both validation and
        /// the presenter's save succeed.
        /// </summary>
        private bool _closeSaveSucceeded;
        #region Constructors and Init

        /// <summary>
        /// Chains to the injecting constructor with a fresh presenter.
        /// </summary>
        public ServiceOrderAssistanceTypeViewModel() : this(new ServiceOrderAssistanceTypePresenter())
        {

        }

        /// <summary>
        /// The constructor overwrites this with its argument, so the presenter in use is the one
        /// passed in.
        /// </summary>
        private ServiceOrderAssistanceTypePresenter _presenter = new ServiceOrderAssistanceTypePresenter();

        public ServiceOrderAssistanceTypeViewModel(ServiceOrderAssistanceTypePresenter presenter)

        {
            // Turns on the inherited first/previous/next/last commands that the Navigate overrides
            // below serve.
            SupportsNavigation = true;
            _presenter = presenter;
            // Starts with an empty record so KeyId and Description can be read before any record
            // is chosen.
            _serviceOrderAssistanceType = new AssistanceType();
        }

        public override bool CanReceivePresenter
        {
            get { return true; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        protected override bool AllowViewConfig
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing on an empty list, leaving the current record and index as they were.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.ServiceOrderAssistanceTypeList.Count > 0)
            {
                _currentIndex = 0;
                SetServiceOrderAssistanceType(_presenter.ServiceOrderAssistanceTypeList[0]);
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.ServiceOrderAssistanceTypeList.Count > 0)
            {
                _currentIndex = _presenter.ServiceOrderAssistanceTypeList.Count - 1;
                SetServiceOrderAssistanceType(_presenter.ServiceOrderAssistanceTypeList[_currentIndex]);
            }
        }

        /// <summary>
        /// Wraps around: at the last record it falls back to NavigateFirst, which does nothing if
        /// the list is empty. From a new record (index -1) in a three-item list, -1 &lt; 2, so the
        /// index becomes 0 and the first record is shown.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_currentIndex < _presenter.ServiceOrderAssistanceTypeList.Count - 1)
            {
                _currentIndex++;
                SetServiceOrderAssistanceType(_presenter.ServiceOrderAssistanceTypeList[_currentIndex]);
            }
            else
                NavigateFirst();

        }

        /// <summary>
        /// Wraps to the last record when the index is 0, or -1 for a new record; the upper-bound
        /// check also sends an index beyond the list to NavigateLast.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_currentIndex > 0 && _currentIndex < _presenter.ServiceOrderAssistanceTypeList.Count)
            {
                _currentIndex--;
                SetServiceOrderAssistanceType(_presenter.ServiceOrderAssistanceTypeList[_currentIndex]);
            }
            else
                NavigateLast();
        }

        public string KeyId
        {
            get
            {

                return _serviceOrderAssistanceType.KeyId;
            }
            set
            {
                if (_serviceOrderAssistanceType != null)
                {
                    // Typing a key switches records. If the presenter finds a stored record with
                    // that key, it is loaded and its index located; otherwise a blank record with
                    // that key starts in new mode.
                    var item = _presenter.Get(value);

                    // An empty KeyId on the returned item is how a missing record is recognised
                    // here.
                    if (string.IsNullOrEmpty(item.KeyId))
                    {
                        item = new AssistanceType();
                        item.KeyId = value;
                        // The new record is not in the list yet, so it has no position (-1).
                        _currentIndex = -1;
                        _isNew = true;
                    }
                    else
                    {
                        // FindIndex gives -1 when no list entry matches the key.
                        _currentIndex = _presenter.ServiceOrderAssistanceTypeList.FindIndex(delegate (AssistanceType x)
                        {
                            return x.KeyId == value;
                        });
                        _isNew = false;
                    }
                    // The presenter's object is used directly here, unlike
                    // SetServiceOrderAssistanceType, which works on a JSON copy.
                    _serviceOrderAssistanceType = item;
                    //Reload the references in case of key change
                    RaiseProperties();
                }
            }
        }

        public string Description
        {
            get
            {

                return _serviceOrderAssistanceType.Description;
            }
            set
            {
                // Writes straight into the working copy; nothing is stored until SaveEntity runs.
                _serviceOrderAssistanceType.Description = value;
                RaisePropertyChanged(() => Description);
            }
        }


        #endregion

        #region IEntityViewModel Members

        /// <summary>
        /// Checks the fields, asks for confirmation when updating an existing record, then saves
        /// through the presenter and refreshes the view.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            // Stops with a warning dialog that lists the missing or too-long fields.
            if (!CanServiceOrderAssistanceType())
                return;

            try
            {
                MessageResult result = MessageResult.None;
                string source = string.Empty;
                // ExtraData tells where the call came from. CanCloseRecord passes "onClose"
                // because the user has already chosen to save, and any failure while reading it
                // leaves source empty.
                try
                {
                    if (param != null && param.ExtraData != null)
                        source = param.ExtraData.ToString();
                }
                catch
                {

                }

                // The update prompt appears only for existing records and only when the user
                // preference asks for it. It never appears during a save triggered on close.
                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && source != "onClose")
                    result = MessageDispatcher.Show(Language.Translate(42598), Language.Translate(33433), MessageButton.YesNo, MessageImage.Question);

                if (source == "onClose")
                    result = MessageResult.Yes;

                // Goes ahead for new records, after a Yes, or when confirmation is off; a No on
                // the prompt ends the method without saving.
                if (_isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // Validate comes from the base class; its response and the presenter's save
                    // must both succeed.
                    var response = Validate(param);

                    if (response.Success && _presenter.Save(_serviceOrderAssistanceType, _isNew))
                    {
                        if (_isNew)
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(42599));
                        else
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(42600));

                        // Clearing _isNew before Title is raised lets the title leave its
                        // new-record form, and the flag tells CanCloseRecord the save worked.
                        _isNew = false;
                        _closeSaveSucceeded = true;

                        RaiseRefreshData();
                        SetModel(_serviceOrderAssistanceType);
                        OnEntitySaved(_serviceOrderAssistanceType);
                        RaisePropertyChanged(() => Title);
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
        /// Leaves the current record only if CanCloseRecord allows it, then starts a blank record
        /// whose key comes from the presenter's next free key.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                _serviceOrderAssistanceType = new AssistanceType();
                _serviceOrderAssistanceType.KeyId = _presenter.GetNextFreeKeyId();
                _isNew = true;

                RaiseProperties();
            }
        }

        /// <summary>
        /// A new, unsaved record cannot be deleted. After a successful delete the list is
        /// refreshed, the model cleared and the view closed; if the presenter returns false,
        /// nothing changes.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeleteServiceOrderAssistanceType())
                return;

            try
            {
                if (_presenter.Delete(_serviceOrderAssistanceType))
                {
                    RaiseRefreshData();
                    SetModel(null);
                    CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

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

        public override string[] BindingEntityKeysValues
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region abstract Members

        public override AssistanceType Model
        {
            get
            {
                return _serviceOrderAssistanceType;
            }
        }

        public override PresenterBase<AssistanceType> Presenter
        {
            get
            {
                return _presenter;
            }
        }


        public override Type ModelType
        {
            get
            {
                return typeof(AssistanceType);
            }
        }

        /// <summary>
        /// Passes _isNew and both texts to SetTitle, so Title has to be raised again whenever
        /// _isNew or Description changes.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_serviceOrderAssistanceType != null)
                    return Utils.Utils.SetTitle(_isNew, Language.Translate(42601), string.Format("{0}: {1}", Language.Translate(37495), _serviceOrderAssistanceType.Description));

               
                return string.Empty;
            }
        }

        /// <summary>
        /// Decides whether actions are enabled without showing dialogs. totalRecords is the last
        /// valid index: with 3 items it is 2, so next and last are enabled at indexes 0 and 1, and
        /// previous and first at 1 and 2. A new record enables all four navigation actions, close
        /// is disabled while the view is linked, and unknown actions are allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                int totalRecords = _presenter.ServiceOrderAssistanceTypeList.Count - 1;

                switch (param.Action)
                {
                    case "save":
                        return CanServiceOrderAssistanceType(false);

                    case "delete":
                        return CanDeleteServiceOrderAssistanceType(false);

                    case "next":
                        return (_currentIndex < totalRecords && totalRecords >= 0) || _isNew;

                    case "previous":
                        return (_currentIndex > 0 && totalRecords >= 0) || _isNew;

                    case "first":
                        return (_currentIndex > 0 && totalRecords >= 0) || _isNew;

                    case "last":
                        return (_currentIndex < totalRecords && totalRecords >= 0) || _isNew;

                    case "close":
                        return !Linked;

                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects one message per failing field: KeyId must be 1 to 10 characters and Description
        /// 1 to 50. An 11-character key such as ABCDEFGHIJK adds the too-long message. Passing
        /// false suppresses the dialog, which is how CanExecute checks silently.
        /// </summary>
        private bool CanServiceOrderAssistanceType(bool showMessage = true)
        {
            List<string> itemsToFill = new List<string>();
            if (string.IsNullOrEmpty(_serviceOrderAssistanceType.KeyId))
            {
                itemsToFill.Add(Language.Translate(37423));
            }
            else if (_serviceOrderAssistanceType.KeyId.Length > 10)
            {
                itemsToFill.Add(Language.Translate(37572));
            }

            if (string.IsNullOrEmpty(_serviceOrderAssistanceType.Description))
            {
                itemsToFill.Add(Language.Translate(37424));
            }
            else if (_serviceOrderAssistanceType.Description.Length > 50)
            {
                itemsToFill.Add(Language.Translate(37573));
            }

            if (itemsToFill.Count > 0)
            {
                if (showMessage)
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), itemsToFill, ViewMessageImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same message pattern as the save check, with one rule: a new record cannot be deleted.
        /// </summary>
        private bool CanDeleteServiceOrderAssistanceType(bool showMessage = true)
        {
            List<string> itemsToFill = new List<string>();
            if (_isNew)
            {
                itemsToFill.Add(Language.Translate(42602));
            }

            if (itemsToFill.Count > 0)
            {
                if (showMessage)
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), itemsToFill, ViewMessageImage.Warning);
                return false;
            }
            return true;
        }

        #endregion

        #region Extra Fields

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _serviceOrderAssistanceType; }
        }

        #endregion

        /// <summary>
        /// Prompts only when the preference is on and the record is dirty. Yes saves and returns
        /// whether that save succeeded, No returns true and drops the edits, and Cancel returns
        /// false.
        /// </summary>
        public override bool CanCloseRecord()
        {
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && this.IsDirty())
            {
                var result = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Warning);
                if (result == MessageResult.Yes)
                {
                    try
                    {
                        // The "onClose" marker makes SaveEntity skip its own update confirmation.
                        CommandParameter param = new CommandParameter("save") { CommandId = "save", ExtraData = "onClose" };
                        if (CanExecute(param))
                        {
                            // Reset before saving so a true left over from an earlier save cannot
                            // report success when this save fails or is turned down.
                            _closeSaveSucceeded = false;
                            SaveEntity(param);
                            return _closeSaveSucceeded;
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32882), Language.Translate(32883));
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions raised while saving are shown to the user and keep the record
                        // open.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32884), Language.Translate(32885) + ex.Message);
                        return false;
                    }
                }
                else if (result == MessageResult.Cancel)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Loads an existing record as a copy; navigation calls this.
        /// </summary>
        public void SetServiceOrderAssistanceType(AssistanceType serviceOrderAssistanceType)
        {
            _isNew = false;
            // The JSON round trip produces a separate object, so edits to the working copy leave
            // the list entry unchanged until saved.
            _serviceOrderAssistanceType = JsonConvert.DeserializeObject<AssistanceType>(JsonConvert.SerializeObject(serviceOrderAssistanceType));
            SetModel(_serviceOrderAssistanceType);

            // Matched by key rather than by reference, because the working copy is a new object.
            _currentIndex = _presenter.ServiceOrderAssistanceTypeList.FindIndex(delegate (AssistanceType x)
            {
                return x.KeyId == serviceOrderAssistanceType.KeyId;
            });

            RaiseProperties();
        }


        /// <summary>
        /// Refreshes every bound field after the working record is replaced.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged(() => KeyId);
            RaisePropertyChanged(() => Description);
            RaisePropertyChanged(() => Title);
        }


        /// <summary>
        /// Object-level message for IDataErrorInfo. It holds one message, and when both fields
        /// fail, the Description message is the one returned.
        /// </summary>
        public string Error
        {
            get
            {
                string error = string.Empty;

                if (_serviceOrderAssistanceType != null)
                {
                    if (string.IsNullOrEmpty(_serviceOrderAssistanceType.KeyId))
                    {
                        error = Language.Translate(37568);
                    }
                    else if (_serviceOrderAssistanceType.KeyId.Length > 10)
                    {
                        error = Language.Translate(37569);
                    }

                    if (string.IsNullOrEmpty(_serviceOrderAssistanceType.Description))
                    {
                        error = Language.Translate(37570);
                    }
                    else if (_serviceOrderAssistanceType.Description.Length > 50)
                    {
                        error = Language.Translate(37571);
                    }
                }

                return error; 
            }
        }

        /// <summary>
        /// Per-field check for bindings. Column names match the property names KeyId and
        /// Description, and any other name yields an empty string, meaning no error. The limits are
        /// the same as the save check: 10 and 50 characters.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;

                if (_serviceOrderAssistanceType != null)
                {
                    switch (columnName)
                    {
                        case "KeyId":
                            if (string.IsNullOrEmpty(_serviceOrderAssistanceType.KeyId))
                            {
                                error = Language.Translate(37568);
                            }
                            else if (_serviceOrderAssistanceType.KeyId.Length > 10)
                            {
                                error = Language.Translate(37569);
                            }
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(_serviceOrderAssistanceType.Description))
                            {
                                error = Language.Translate(37570);
                            }
                            else if (_serviceOrderAssistanceType.Description.Length > 50)
                            {
                                error = Language.Translate(37571);
                            }
                            break;
                    }
                }

                return error;
            }
        }
    }
}
