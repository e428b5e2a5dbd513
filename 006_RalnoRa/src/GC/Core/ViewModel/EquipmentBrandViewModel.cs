/*
 * Edits one equipment brand and the equipment models attached to it, for a bound view. The brand
 * is loaded, created, saved and deleted through the brand presenter. Its models are loaded through
 * a separate model presenter and edited in an in-memory collection, while removed models wait in a
 * pending-deletion list. Model edits reach storage only after a brand save succeeds; then the
 * models are saved, pending deletions are sent and both lists are reloaded. Navigation walks the
 * presenter's brand list by index, and the IDataErrorInfo members report the same key and
 * description rules that block saving.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// View model for a single brand record plus a grid of its equipment models, with its own form
    /// buffer for adding, replacing and removing models.
    /// </summary>
    public class EquipmentBrandViewModel : EntityViewModel<EquipmentBrand>, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Supplies the brand list used for navigation and key lookups, and performs brand saves,
        /// deletes and next-key generation.
        /// </summary>
        private EquipmentBrandPresenter _presenter;
        /// <summary>
        /// The brand being edited. It starts as an empty object, so the getters that read it have a
        /// target before any record is loaded.
        /// </summary>
        private EquipmentBrand _equipmentBrand;
        /// <summary>
        /// True while the brand is not yet stored. It makes presenter.Save insert, blocks deletion,
        /// skips the update confirmation and enables every navigation command.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Set to false at the start of each SaveEntity and to true only after the brand save
        /// succeeds. CanCloseRecord reads it to learn whether a save-on-close worked.
        /// </summary>
        private bool _lastSaveSucceeded;
        /// <summary>
        /// Position of the current brand in EquipmentBrandList. It is -1 for a new record or for a
        /// key that is not in the list.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Form buffer for the model being edited. After each model save, cancel or delete, and
        /// after a brand load, it is replaced with a fresh empty model.
        /// </summary>
        private EquipmentModel _selectedEquipmentModel;
        private EquipmentModelPresenter _equipModelPresenter;
        /// <summary>
        /// Models removed from the collection but not yet deleted from storage. They are sent only
        /// by a successful SaveEntity.
        /// </summary>
        private List<EquipmentModel> _equipmentModelsToDelete;
        private ObservableCollection<RalnoRa.Framework.Column> _equipmentModelColumns;
        private ObservableCollection<RalnoRa.Entities.EquipmentModel> _equipmentModels;
        #endregion

        /// <summary>
        /// Creates its own brand presenter for callers that supply none.
        /// </summary>
        public EquipmentBrandViewModel() : this(new EquipmentBrandPresenter())
        {
        }

        public EquipmentBrandViewModel(EquipmentBrandPresenter presenter)
        {
            this.SupportsNavigation = true;
            this._presenter = presenter;
            this._equipmentBrand = new EquipmentBrand();
            this._selectedEquipmentModel = new RalnoRa.Entities.EquipmentModel();
            this._equipModelPresenter = new EquipmentModelPresenter();
            this._equipmentModelsToDelete = new List<RalnoRa.Entities.EquipmentModel>();
            this._equipmentModels = new ObservableCollection<RalnoRa.Entities.EquipmentModel>();
            this._equipmentModelColumns = typeof(EquipmentModel).GetColumns(BrowsableFlagTypes.TableVisible);
        }

        public override bool CanReceivePresenter => true;

        protected override bool AllowExtraFieldsConfig => false;

        protected override bool AllowViewConfig => false;

        /// <summary>
        /// On an empty list this does nothing and leaves the current record in place.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (this._presenter.EquipmentBrandList.Count <= 0)
                return;
            this._currentIndex = 0;
            this.SetEquipmentBrand(this._presenter.EquipmentBrandList[this._currentIndex]);
        }

        protected override void NavigateLast()
        {
            if (this._presenter.EquipmentBrandList.Count <= 0)
                return;
            this._currentIndex = this._presenter.EquipmentBrandList.Count - 1;
            this.SetEquipmentBrand(this._presenter.EquipmentBrandList[this._currentIndex]);
        }

        /// <summary>
        /// Wraps around at the end. With three brands and index 2, the test 2 &lt; 2 fails, so it
        /// falls back to NavigateFirst and loads index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (this._currentIndex < this._presenter.EquipmentBrandList.Count - 1)
            {
                ++this._currentIndex;
                this.SetEquipmentBrand(this._presenter.EquipmentBrandList[this._currentIndex]);
            }
            else
                this.NavigateFirst();
        }

        /// <summary>
        /// Wraps the other way. With three brands, index 0 or -1 falls back to NavigateLast and
        /// loads index 2. An index left beyond the list end also goes to the last brand.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (this._currentIndex > 0 && this._currentIndex < this._presenter.EquipmentBrandList.Count)
            {
                --this._currentIndex;
                this.SetEquipmentBrand(this._presenter.EquipmentBrandList[this._currentIndex]);
            }
            else
                this.NavigateLast();
        }

        #region KeyId

        /// <summary>
        /// Entering a key either loads the stored brand with that key or starts a new record that
        /// carries the typed key.
        /// </summary>
        public string KeyId
        {
            get => this._equipmentBrand.KeyId;
            set
            {
                if (this._equipmentBrand == null)
                    return;

                // The result is tested by its KeyId rather than for null, so an unknown key is
                // expected to return an object with an empty KeyId.
                EquipmentBrand equipmentBrand = this._presenter.Get(value);
                
                if (string.IsNullOrEmpty(equipmentBrand.KeyId))
                {
                    equipmentBrand = new EquipmentBrand();
                    equipmentBrand.KeyId = value;
                    // A new record has no list position, so Next goes to the first brand and
                    // Previous to the last.
                    this._currentIndex = -1;
                    this._isNew = true;
                }
                else
                {
                    // FindIndex gives -1 when the stored brand is not in the presenter's list.
                    this._currentIndex = this._presenter.EquipmentBrandList
                        .FindIndex(x => x.KeyId == value);
                    this._isNew = false;
                }

                this._equipmentBrand = equipmentBrand;
                this.RaiseProperties();

                // Switching brands reloads its models and drops any unsaved model edits and
                // pending deletions of the previous brand.
                this._equipmentModels = new ObservableCollection<EquipmentModel>(this._equipModelPresenter.GetAllModels(this._equipmentBrand.KeyId));
                this._equipmentModelsToDelete.Clear();
                this.RaisePropertyChanged(nameof(this.EquipmentModels));
                this.SelectedEquipmentModel = new EquipmentModel();
            }
        }

        #endregion

        #region Description

        public string Description
        {
            get => this._equipmentBrand.Description;
            set
            {
                this._equipmentBrand.Description = value;
                RaisePropertyChanged(nameof(this.Description));
            }
        }

        #endregion

        /// <summary>
        /// Checks the brand rules, asks for update confirmation where needed, runs Validate, saves
        /// the brand, then writes the model changes and reloads the lists.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            // Reset first, so every early return counts as a failed save for CanCloseRecord.
            this._lastSaveSucceeded = false;
            if (!this.CanSaveBrand())
                return;
            try
            {
                MessageResult result = MessageResult.None;
                string extraData = string.Empty;
                // Reading ExtraData is guarded, so a failing ToString leaves extraData empty and
                // the save goes on.
                try
                {
                    if (param != null && param.ExtraData != null)
                        extraData = param.ExtraData.ToString();
                }
                catch
                {
                }
                // A save that comes from the close prompt is not confirmed a second time, because
                // CanCloseRecord has already asked the user.
                if (!this._isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                    result = MessageDispatcher.Show(Language.Translate(37473), Language.Translate(33433), MessageButton.YesNo, MessageImage.Question);
                
                if (extraData == "onClose")
                    result = MessageResult.Yes;

                // Goes ahead for new records, for confirmed updates, or when the confirmation
                // preference is off. Answering No leaves the record unsaved without any further
                // message.
                if (this._isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    FunctionResponse response = this.Validate(param);
                    
                    // The second argument tells the presenter whether to insert or update. Models
                    // are written only when both validation and the brand save succeed.
                    if (response.Success && this._presenter.Save(this._equipmentBrand, this._isNew))
                    {
                        this._lastSaveSucceeded = true;
                        // Every model in the collection is saved, whether it was edited or not.
                        this._equipModelPresenter.Save(this._equipmentModels.ToList());
                        // Pending deletions are filtered by key against the current collection. A
                        // model deleted and then re-added with the same key is therefore kept.
                        this._equipModelPresenter.Delete(this._equipmentModelsToDelete.Where(x => !this._equipmentModels.Any(m => m.KeyId == x.KeyId)).ToList());

                        if (this._isNew)
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37420));
                        else
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37421));
                        
                        // Cleared before the refresh and the Title notification, so the title
                        // switches to the edit form.
                        this._isNew = false;
                        this.RaiseRefreshData();
                        this.SetModel(this._equipmentBrand);
                        // The model list is reloaded from storage and the deletion list is emptied
                        // so that a later save does not send the same deletions again.
                        this._equipmentModels = new ObservableCollection<EquipmentModel>(this._equipModelPresenter.GetAllModels(this._equipmentBrand.KeyId));
                        this._equipmentModelsToDelete = new List<EquipmentModel>();
                        this.RaisePropertyChanged(nameof(this.EquipmentModels));
                        this.OnEntitySaved(this._equipmentBrand);
                        this.RaisePropertyChanged(nameof(this.Title));
                    }
                    else
                        this.OnResponseUnsuccess(response);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks CanCloseRecord first, so unsaved edits can be saved or the switch cancelled. It
        /// then starts a blank brand with the presenter's next free key and no models.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (!this.CanCloseRecord())
                return;

            this._equipmentBrand = new EquipmentBrand();
            this._equipmentBrand.KeyId = this._presenter.GetNextFreeKeyId();
            // A new collection object replaces the old one, and the EquipmentModels notification
            // below rebinds the grid to it.
            this._equipmentModels = new ObservableCollection<EquipmentModel>();
            this._equipmentModelsToDelete.Clear();
            this.SelectedEquipmentModel = new EquipmentModel();
            this._isNew = true;

            this.RaiseProperties();
            this.RaisePropertyChanged(nameof(this.EquipmentModels));
        }

        /// <summary>
        /// New records are refused by CanDeleteBrand. Models are removed through DeleteBrand only
        /// after the brand delete returns true, and then the view is closed.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!this.CanDeleteBrand())
                return;

            try
            {
                if (!this._presenter.Delete(this._equipmentBrand))
                    return;

                this._equipModelPresenter.DeleteBrand(_equipmentModels);
                this.RaiseRefreshData();
                this.SetModel(null);
                CloseView(null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool IsNew
        {
            get => this._isNew;
            protected set => this._isNew = value;
        }

        public override string[] BindingEntityKeysValues => null;
        
        public override EquipmentBrand Model => this._equipmentBrand;

        public override PresenterBase<EquipmentBrand> Presenter => this._presenter;

        public override Type ModelType => typeof(EquipmentBrand);

        /// <summary>
        /// Passes the new-record flag and two texts to SetTitle. The second text includes the
        /// current description, so Title is raised again after a save and in RaiseProperties.
        /// </summary>
        public override string Title => this._equipmentBrand == null ? string.Empty : RalnoRa.GC.Core.Utils.Utils.SetTitle(this._isNew, Language.Translate(37450), $"{Language.Translate(37451)}: {this._equipmentBrand.Description}");

        /// <summary>
        /// A null parameter enables the command. For the named actions, count is the last list
        /// index and is -1 for an empty list.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            int count = this._presenter.EquipmentBrandList.Count - 1;
            switch (param.Action)
            {
                case "save":
                    // Passing false keeps the silent enablement check from showing validation
                    // messages.
                    return CanSaveBrand(false);
                case "delete":
                    return CanDeleteBrand(false);
                case "next":
                    // With three brands and index 2, count is 2 and next is disabled. A new
                    // record, at index -1, enables every navigation action.
                    return (this._currentIndex < count && count >= 0) || this._isNew;
                case "previous":
                    return (this._currentIndex > 0 && count >= 0) || this._isNew;
                case "first":
                    return (this._currentIndex > 0 && count >= 0) || this._isNew;
                case "last":
                    return (this._currentIndex < count && count >= 0) || this._isNew;
                // Close is disabled while the view is Linked.
                case "close":
                    return !this.Linked;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Collects every rule broken: the key is required with at most 10 characters, and the
        /// description is required with at most 50. An 11-character key with an empty description
        /// gives two lines in one message.
        /// </summary>
        private bool CanSaveBrand(bool showMessage = true)
        {
            List<string> stringList = new List<string>();
            if (string.IsNullOrEmpty(this._equipmentBrand.KeyId))
                stringList.Add(Language.Translate(37423));
            else if (this._equipmentBrand.KeyId.Length > 10)
                stringList.Add(RalnoRa.Utils.Localization.Language.Translate(37572));
            if (string.IsNullOrEmpty(this._equipmentBrand.Description))
                stringList.Add(Language.Translate(37424));
            else if (this._equipmentBrand.Description.Length > 50)
                stringList.Add(RalnoRa.Utils.Localization.Language.Translate(37573));

            if (stringList.Count > 0)
            {
                if (showMessage)
                    RalnoRa.Utils.MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), stringList, ViewMessageImage.Alert, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The only rule is that an unsaved record cannot be deleted.
        /// </summary>
        private bool CanDeleteBrand(bool showMessage = true)
        {
            List<string> stringList = new List<string>();
            if (this._isNew)
                stringList.Add(Language.Translate(37425));

            if (stringList.Count > 0)
            {
                if (showMessage)
                    RalnoRa.Utils.MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), stringList, ViewMessageImage.Alert, false);
                return false;
            }

            return true;
        }

        public override PresenterBase BasePresenter => (PresenterBase) this._presenter;

        public override object BaseModel => (object) this._equipmentBrand;

        /// <summary>
        /// Returns true when the caller may leave the record. It prompts only when the preference
        /// is on and the record is dirty: Yes saves and returns the save result, No discards the
        /// edits and returns true, and Cancel returns false.
        /// </summary>
        public override bool CanCloseRecord()
        {
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && this.IsDirty())
            {
                MessageResult messageResult = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Warning);
                if (messageResult == MessageResult.Yes)
                {
                    try
                    {
                        CommandParameter param = new CommandParameter("save")
                        {
                            CommandId = "save",
                            ExtraData = (object) "onClose"
                        };
                        // The save action runs CanSaveBrand silently. A record that fails
                        // validation shows an alert and stays open.
                        if (this.CanExecute(param))
                        {
                            this.SaveEntity(param);
                            return this._lastSaveSucceeded;
                        }
                        MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32882), Language.Translate(32883));
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by the save are shown to the user, and closing is
                        // refused.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32884), $"{Language.Translate(32885)}{ex.Message}");
                        return false;
                    }
                }
                else if (messageResult == MessageResult.Cancel)
                    return false;
            }
            return true;
        }
        #region Methods

        /// <summary>
        /// Loads a brand as an independent copy made by a Json.NET round trip, so edits do not
        /// change the presenter's list entry until they are saved.
        /// </summary>
        public void SetEquipmentBrand(EquipmentBrand equipmentBrand)
        {
            this._isNew = false;
            this._equipmentBrand = JsonConvert.DeserializeObject<EquipmentBrand>(JsonConvert.SerializeObject((object) equipmentBrand));
            this.SetModel((object) this._equipmentBrand);

            // The index is looked up by key, so callers outside navigation also get a correct
            // position, or -1 when the brand is not in the list.
            this._currentIndex = this._presenter.EquipmentBrandList
                .FindIndex(x => x.KeyId == this._equipmentBrand.KeyId);

            this.RaiseProperties();

            this._equipmentModels = new ObservableCollection<EquipmentModel>(this._equipModelPresenter.GetAllModels(this._equipmentBrand.KeyId));
            this._equipmentModelsToDelete.Clear();
            this.RaisePropertyChanged(nameof(this.EquipmentModels));
            this.SelectedEquipmentModel = new EquipmentModel();
        }

        /// <summary>
        /// Notifies the three brand-level bindings after the underlying brand object changes.
        /// </summary>
        private void RaiseProperties()
        {
            this.RaisePropertyChanged(nameof(this.KeyId));
            this.RaisePropertyChanged(nameof(this.Description));
            this.RaisePropertyChanged(nameof(this.Title));
        }

        #endregion

        #region EquipmentModel

        #region EquipKeyId

        /// <summary>
        /// Reads from the form buffer and gives an empty string when there is no selected model.
        /// </summary>
        public string EquipModelKeyId
        {
            get
            {
                if (this._selectedEquipmentModel != null)
                    return this._selectedEquipmentModel.KeyId;

                return string.Empty;
            }

            set
            {
                // Resolves a typed key in three steps: stored models first, then unsaved entries
                // in the collection, and otherwise a new model carrying that key.
                if (this._selectedEquipmentModel != null)
                {
                    EquipmentModel equipmentModel = this._equipModelPresenter.Get(value);

                    if (string.IsNullOrEmpty(equipmentModel.KeyId))
                    {
                        // Selecting the instance already in the collection means later edits
                        // change the same object that the grid shows.
                        equipmentModel = this._equipmentModels.FirstOrDefault(x => x.KeyId.Equals(value));

                        if (equipmentModel == null)
                        {
                            equipmentModel = new EquipmentModel();
                            equipmentModel.KeyId = value;
                        }
                    }

                    this.SelectedEquipmentModel = equipmentModel;
                }
            }
        }

        #endregion

        #region EquipDescription

        public string EquipModelDescription
        {
            get
            {
                if (this._selectedEquipmentModel != null)
                    return this._selectedEquipmentModel.Description;

                return string.Empty;
            }

            // Writes straight into the selected model. When that model is an instance from the
            // collection, its grid row changes before SaveEquipModel is called.
            set
            {
                if (this._selectedEquipmentModel != null)
                    this._selectedEquipmentModel.Description = value;

                this.RaisePropertyChanged(nameof(this.EquipModelDescription));
            }
        }

        #endregion

        #region SelectedEquip

        /// <summary>
        /// Also raises the two derived properties, because they read from the selected model.
        /// </summary>
        public EquipmentModel SelectedEquipmentModel
        {
            get => this._selectedEquipmentModel;
            set
            {
                this._selectedEquipmentModel = value;
                this.RaisePropertyChanged(nameof(this.SelectedEquipmentModel));
                this.RaisePropertyChanged(nameof(this.EquipModelKeyId));
                this.RaisePropertyChanged(nameof(this.EquipModelDescription));
            }
        }

        #endregion

        public ObservableCollection<RalnoRa.Framework.Column> EquipmentModelColumns
        {
            get => this._equipmentModelColumns;            
        }

        public ObservableCollection<RalnoRa.Entities.EquipmentModel> EquipmentModels
        {
            get => this._equipmentModels;
        }

        #region Methods

        /// <summary>
        /// Adds the form model to the collection or replaces an entry with the same key. A model
        /// that belongs to another brand is moved here only if the user agrees, and the prompt
        /// defaults to No.
        /// </summary>
        public void SaveEquipModel()
        {
            string error = string.Empty;

            if (this.CanSaveEquipModel(out error))
            {
                // A model that names no brand is given the current brand's key.
                if (string.IsNullOrEmpty(this._selectedEquipmentModel.BrandKeyId))
                    this._selectedEquipmentModel.BrandKeyId = this._equipmentBrand.KeyId;

                MessageResult result = MessageResult.Yes;

                if (!this._selectedEquipmentModel.BrandKeyId.Equals(this._equipmentBrand.KeyId))
                {
                    result = MessageDispatcher.Show(string.Format(Language.Translate(37734), this._selectedEquipmentModel.BrandKeyId),
                        Language.Translate(37735),MessageButton.YesNo, MessageImage.Question, MessageResult.No);

                    // Answering No leaves the collection unchanged and keeps the form filled.
                    if(result == MessageResult.Yes)
                        this._selectedEquipmentModel.BrandKeyId = this._equipmentBrand.KeyId;
                }

                if (result == MessageResult.Yes)
                {
                    // Entries are matched by KeyId, so saving an existing key replaces that entry
                    // instead of listing the key twice.
                    EquipmentModel equipmentModel = this._equipmentModels.FirstOrDefault(x => x.KeyId.Equals(this._selectedEquipmentModel.KeyId));

                    if (equipmentModel != null)
                    {
                        int index = this._equipmentModels.IndexOf(equipmentModel);

                        if (index >= 0)
                            this._equipmentModels[index] = this._selectedEquipmentModel;
                    }
                    else
                        this._equipmentModels.Add(this._selectedEquipmentModel);

                    this.SelectedEquipmentModel = new EquipmentModel();
                }
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(37735), error);
        }

        public void CancelEquipModel()
        {
            this.SelectedEquipmentModel = new EquipmentModel();
        }

        /// <summary>
        /// When the selected model is not in the collection, IndexOf gives -1 and nothing happens.
        /// Otherwise the removal is queued until the next brand save.
        /// </summary>
        public void DeleteEquipModel()
        {
            if (this._selectedEquipmentModel != null)
            {
                int index = this._equipmentModels.IndexOf(this._selectedEquipmentModel);

                if (index >= 0)
                {
                    this._equipmentModelsToDelete.Add(this._selectedEquipmentModel);
                    this._equipmentModels.RemoveAt(index);
                    this.SelectedEquipmentModel = new EquipmentModel();
                }
            }
        }

        /// <summary>
        /// The checks run in order and a later failure overwrites the earlier message, so only the
        /// last message is returned. An empty key with an empty description reports the description
        /// message. A null selected model returns at once.
        /// </summary>
        public bool CanSaveEquipModel(out string error)
        {
            error = String.Empty;

            if (this._equipmentBrand == null)
                error = Language.Translate(37729);

            if (string.IsNullOrEmpty(this._equipmentBrand.KeyId))
                error = Language.Translate(37730);

            if (this._selectedEquipmentModel == null)
            {
                error = Language.Translate(37731);
                return false;
            }

            if (string.IsNullOrEmpty(this._selectedEquipmentModel.KeyId))
                error = Language.Translate(37732);

            if (string.IsNullOrEmpty(this._selectedEquipmentModel.Description))
                error = Language.Translate(37733);

            return string.IsNullOrEmpty(error);
        }
        #endregion

        #endregion
        
        #region IDataErrorInfo

        /// <summary>
        /// Applies the same rules as CanSaveBrand but returns one message, and a description
        /// problem overrides a key problem.
        /// </summary>
        public string Error
        {
            get
            {
                string error = string.Empty;

                if (this._equipmentBrand != null)
                {
                    if (string.IsNullOrEmpty(this._equipmentBrand.KeyId))
                        error = RalnoRa.Utils.Localization.Language.Translate(37568);
                    else if (this._equipmentBrand.KeyId.Length > 10)
                        error = RalnoRa.Utils.Localization.Language.Translate(37569);

                    if (string.IsNullOrEmpty(this._equipmentBrand.Description))
                        error = RalnoRa.Utils.Localization.Language.Translate(37570);
                    else if (this._equipmentBrand.Description.Length > 50)
                        error = RalnoRa.Utils.Localization.Language.Translate(37571);
                }

                return error;
            }
        }

        /// <summary>
        /// Validates a single bound column. Names other than KeyId and Description give an empty
        /// string, which means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;

                if (this._equipmentBrand != null)
                {
                    switch (columnName)
                    {
                        case "KeyId":
                            {
                                if (string.IsNullOrEmpty(this._equipmentBrand.KeyId))
                                    error = RalnoRa.Utils.Localization.Language.Translate(37568);
                                else if (this._equipmentBrand.KeyId.Length > 10)
                                    error = RalnoRa.Utils.Localization.Language.Translate(37569);

                                break;
                            }
                        case "Description":
                            {
                                if (string.IsNullOrEmpty(this._equipmentBrand.Description))
                                    error = RalnoRa.Utils.Localization.Language.Translate(37570);
                                else if (this._equipmentBrand.Description.Length > 50)
                                    error = RalnoRa.Utils.Localization.Language.Translate(37571);

                                break;
                            }
                    }
                }

                return error;
            }
        }

        #endregion
    }
}
