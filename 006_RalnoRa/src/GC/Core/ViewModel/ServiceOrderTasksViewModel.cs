/*
 * Edits one InterventionTask record (key, description, default duration and duration type) for a
 * data-bound form, handing lookup, persistence and key generation to an
 * InterventionTasksPresenter. Setting KeyId or navigating loads a record from the presenter's
 * TaskList, or starts a new one when the key is unknown, and each switch raises change
 * notifications for every bound property. Save and delete go through the presenter, then reset the
 * form to a new record with the next free key and ask for a data refresh. CanExecute enables
 * commands from the same key and description limits that the IDataErrorInfo members report to
 * bindings, and closing a dirty record can prompt the user to save first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Presenter;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ServiceOrderTasksViewModel : EntityViewModel<InterventionTask>, IDataErrorInfo
    {
        /// <summary>
        /// Passed to the presenter's Save to choose between insert and update, and blocks deletion
        /// while true.
        /// </summary>
        bool _isNew = false;
        /// <summary>
        /// Result of the last SaveEntity call, read back by CanCloseRecord because SaveEntity
        /// returns nothing.
        /// </summary>
        bool _saveSucceeded = false;
        /// <summary>
        /// Position of the current record in the presenter's TaskList; the Navigate methods and the
        /// next/previous/first/last checks in CanExecute all read it.
        /// </summary>
        int _currentIndex = 0;
        InterventionTask _model;
        InterventionTasksPresenter _presenter;

        public string KeyId { 
            get {
                return _model.KeyId;
            }
            set
            {
                // Empty or null input is ignored, so clearing the field leaves the current record
                // loaded.
                if (!string.IsNullOrEmpty(value))
                {
                    InterventionTask what = _presenter.GetEntity<string>(value);
                    // A key with no stored task starts a new record that already carries the typed
                    // key, so the user can enter a fresh code directly.
                    if (what == null || string.IsNullOrEmpty(what.KeyId))
                    {
                        what = new InterventionTask();
                        what.KeyId = value;
                        _isNew = true;
                    }
                    else
                    {
                        _isNew = false;
                    }

                    _model = what;
                    // Realigns navigation with the loaded record; for a key not in the list, this
                    // is whatever IndexOf gives for a missing item.
                    _currentIndex = _presenter.TaskList.IndexOf(_model);
                    RaiseProperties();
                }
            }   
        }

        public string Description
        {
            get
            {
                return _model.Description;
            }
            set
            {
                _model.Description = value;
            }
        }

        public override object BaseModel => _model;
        public override PresenterBase BasePresenter => _presenter;
        public override string[] BindingEntityKeysValues => null;

        public override bool IsNew { get => _isNew; protected set => _isNew = value; }

        public override InterventionTask Model => _model;

        public override Type ModelType => typeof(InterventionTask);

        public override PresenterBase<InterventionTask> Presenter => _presenter;

        public override string Title {
            get {
                if (_model != null || !string.IsNullOrEmpty(_model.Description))
                {
                    return Utils.Utils.SetTitle(_isNew, Language.Translate(38907), Language.Translate(38907) + ": " + _model.Description);
                }
                else
                {
                    return Language.Translate(42605);
                }
            }
        }
        public override bool CanReceivePresenter => true;

        public ServiceOrderTasksViewModel():this(new InterventionTasksPresenter())
        {
            SupportsNavigation = true;
            _model = new InterventionTask();
            _presenter = new InterventionTasksPresenter();
        }

        public ServiceOrderTasksViewModel(InterventionTasksPresenter presenter):base()
        {
            _model = new InterventionTask();
            _presenter = presenter;
            SupportsNavigation = true;
        }

        /// <summary>
        /// Loads an entity without a lookup; a null entity or one without a key is replaced by a
        /// blank new task and flagged as new.
        /// </summary>
        public void SetEntity(InterventionTask entity)
        {
            if (entity != null && !string.IsNullOrEmpty(entity.KeyId))
            {
                _model = entity;
                _isNew = false;
            }
            else
            {
                _model = new InterventionTask();
                _isNew = true;
            }
            RaiseProperties();
        }

        /// <summary>
        /// Gathers every failure before reporting, so a missing key and an over-long description
        /// appear together in one message. Limits: key 1 to 10 characters, description 1 to 50; an
        /// 11-character key gives the "too long" message rather than the "required" one.
        /// </summary>
        private bool CanSave(bool showMessage = true)
        {
            List<string> messages = new List<string>();

            if (string.IsNullOrEmpty(_model.KeyId))
            {
                messages.Add(Language.Translate(37423));
            }
            else if (_model.KeyId.Length > 10)
            {
                messages.Add(Language.Translate(37572));
            }

            if (string.IsNullOrEmpty(_model.Description))
            {
                messages.Add(Language.Translate(37424));
            }
            else if (_model.Description.Length > 50)
            {
                messages.Add(Language.Translate(37573));
            }
            
            if (messages.Count > 0)
            {
                // CanExecute passes false so command enabling stays silent; only an explicit check
                // with the default shows the dialog.
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), messages, ViewMessageImage.Exclamation, false);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The only rule is that an unsaved record cannot be deleted.
        /// </summary>
        private bool CanDelete(bool showMessage = true)
        {
            List<string> messages = new List<string>();

            if (_isNew)
            {
                messages.Add(Language.Translate(42607));
            }

            if (messages.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), messages, ViewMessageImage.Exclamation, false);
                }

                return false;
            }

            return true;
        }
        public override bool CanCloseRecord()
        {
            // Without the user preference, closing never prompts and always returns true, even
            // with unsaved edits.
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty)
            {
                if (this.IsDirty())
                {
                    MessageResult result = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Exclamation);
                    // Yes saves first and lets the save result decide; No falls through and
                    // closes, discarding edits; Cancel keeps the record open.
                    if (result == MessageResult.Yes)
                    {
                        try
                        {
                            // The save is routed through CanExecute so the silent CanSave checks
                            // run before the presenter is called.
                            CommandParameter param = new CommandParameter("save") { CommandId = "save", ExtraData = "onClose" };
                            if (CanExecute(param))
                            {
                                SaveEntity(param);
                                return _saveSucceeded;
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(32882), Language.Translate(32883));
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(32884), Language.Translate(32885) + ex.Message); ;
                            return false;
                        }
                    }
                    else if (result == MessageResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The names must match the public property names exactly or bound controls will not
        /// refresh after the model is swapped.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("Description");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("DefaultDuration");
            RaisePropertyChanged("SelectedDurationType");
        }

        protected override void NavigateFirst()
        {
            // An empty list leaves the current record and index unchanged.
            if (_presenter.TaskList.Count > 0)
            {
                _currentIndex = 0;
                this.SetEntity(_presenter.TaskList[0]);
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.TaskList.Count > 0)
            {
                _currentIndex = _presenter.TaskList.Count - 1;
                this.SetEntity(_presenter.TaskList[_currentIndex]);
            }
        }

        protected override void NavigateNext()
        {
            // Past the last record it wraps to the first; e.g. with 3 tasks and index 2, the next
            // step loads index 0.
            if (_currentIndex < _presenter.TaskList.Count -1 )
            {
                _currentIndex += 1;
                this.SetEntity(_presenter.TaskList[_currentIndex]);
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            // Any index outside 1..Count-1, including one past a shortened list, wraps to the last
            // record instead.
            if (_currentIndex > 0 && _currentIndex < _presenter.TaskList.Count)
            {
                _currentIndex -= 1;
                this.SetEntity(_presenter.TaskList[_currentIndex]);
            }
            else
            {
                NavigateLast();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            // After a successful delete the form moves to a new record with a fresh key before the
            // list is refreshed, so nothing still points at the removed task.
            if(_presenter.Delete(_model))
            {
                NewEntity(null);
                RaiseRefreshData();
                RaiseProperties();
                MessageDispatcher.ViewMessage(Title, Language.Translate(42608));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Title, Language.Translate(42609));
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            // NewEntity goes through the same dirty-record prompt as closing, so cancelling that
            // prompt keeps the current record.
            if (CanCloseRecord())
            {
                _model = new InterventionTask();
                // The presenter supplies the key, so a new record starts with a code rather than
                // empty.
                _model.KeyId = _presenter.GetNextFreeKeyId();
                _isNew = true;
                RaiseProperties();
            }
        }

        public override void SaveEntity(CommandParameter param)
        {
            // The result is stored before anything else so CanCloseRecord can report it after
            // calling this method.
            _saveSucceeded = _presenter.Save(_model, _isNew);
            if (_saveSucceeded)
            {
                // On success the form is reset to a new record and the refresh and notifications
                // follow it; on failure the model and new-record flag stay as they were so the
                // user can correct and retry.
                NewEntity(null);
                RaiseRefreshData();
                RaiseProperties();
                MessageDispatcher.ViewMessage(Title, Language.Translate(42610));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Title, Language.Translate(42611));
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                // nre is the last valid index, or -1 for an empty list.
                int nre = _presenter.TaskList.Count - 1;
                switch (param.Action)
                {
                    case "save":
                        return CanSave(false);
                    case "delete":
                        return CanDelete(false);
                    case "next":
                        // A new record can always step into the list; otherwise next and last are
                        // enabled only before the final index, e.g. with 4 tasks at index 3 both
                        // are disabled.
                        return (_currentIndex < nre && nre >= 0) || _isNew;
                    case "previous":
                        return (_currentIndex > 0 && nre >= 0) || _isNew;
                    case "first":
                        return (_currentIndex > 0 && nre >= 0) || _isNew;
                    case "last":
                        return (_currentIndex < nre && nre >= 0) || _isNew;
                    case "close":
                        // Closing is refused while the view is linked.
                        return !Linked;
                    default:
                        return true;
                }
            }
            return true;
        }
		
		public int DefaultDuration
        {
			get 
            {
                // Returns 0 when there is no model so the binding always has a value.
                if (this._model != null)
                {
                    return this._model.DefaultDuration;
                }
                else
                {
                    return 0;
                }
            }
			set
            {
                if (this._model != null)
                {
                    this._model.DefaultDuration = value;
                }
                // Notification is raised even when there is no model to write to.
                this.RaisePropertyChanged("DefaultDuration");
            }
		}
        
        public TaskDurationType SelectedDurationType
        {
			get
            {
				return this._model.DefaultDurationType;
            }
			set
            {
                if (this._model != null)
                {
                    this._model.DefaultDurationType = value;
                }
				this.RaisePropertyChanged("SelectedDurationType");
            }
		}

        #region IDataErrorInfo

        /// <summary>
        /// Checks run in order and each assignment overwrites the previous one, so when both fields
        /// fail the description message is the one returned.
        /// </summary>
        public string Error
        {
            get {
                string error = string.Empty;

                if (_model != null)
                {
                    if (string.IsNullOrEmpty(_model.KeyId))
                    {
                        error = Language.Translate(37568);
                    }
                    else if (_model.KeyId.Length > 10)
                    {
                        error = Language.Translate(37569);
                    }

                    if (string.IsNullOrEmpty(_model.Description))
                    {
                        error = Language.Translate(37570);
                    }
                    else if (_model.Description.Length > 50)
                    {
                        error = Language.Translate(37571);
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// Returns an empty string for valid fields and for any column other than KeyId and
        /// Description, which WPF-style bindings treat as no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;

                if (_model != null)
                {
                    switch (columnName)
                    {
                        case "KeyId":
                            if (string.IsNullOrEmpty(_model.KeyId))
                            {
                                error = Language.Translate(37568);
                            }
                            else if (_model.KeyId.Length > 10)
                            {
                                error = Language.Translate(37569);
                            }
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(_model.Description))
                            {
                                error = Language.Translate(37570);
                            }
                            else if (_model.Description.Length > 50)
                            {
                                error = Language.Translate(37571);
                            }
                            break;
                    }
                }


                return error;
            }
        }

        #endregion
    }
}
