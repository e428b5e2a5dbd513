/*
 * Holds one region record (country id, key and description) for editing in a form. It checks
 * permissions, asks for confirmation, validates, and saves or deletes through a RegionsPresenter.
 * Assigning Region stores a JSON deep copy of the given entity and finds its position in the
 * presenter's list. The form edits only that copy through the Region* wrapper properties, and
 * SaveEntity hands it to the presenter. CanExecute reuses the same save and delete checks without
 * showing messages, so commands can be enabled or disabled. Navigation moves a zero-based
 * _currentIndex between 0 and the presenter's LastRegionIndex, and next and previous wrap around
 * at the ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Newtonsoft.Json;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;

using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo, so bound fields can show which required value is missing.
    /// </summary>
    public class RegionsViewModel : EntityViewModel<XConfigRegionBE>, IDataErrorInfo
    {
        public RegionsViewModel()
        {
            base.AllowMultipleInstances = true;
            this.SupportsNavigation = true;
            // The country list comes from GlobalVars and is exposed through Countries for the
            // country selector.
            _countries = GlobalVars.GlobalListCountries;
        }

        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }

        XConfigRegionBE _region;
        public XConfigRegionBE Region
        {
            get
            {
                return _region;
            }
            set
            {

                // The edit flag is reset before each new record is loaded.
                this.IsBeingEdited = false;
                // When Permission.Any is true, value.Id is read here, so this path needs a
                // non-null value.
                if (Permission.Any)
                {
                    base.CheckModelEdition(value.Id);
                }

                // Serializing and then deserializing makes a separate object, so edits in the form
                // change only this copy until SaveEntity passes it to the presenter.
                _region = Newtonsoft.Json.JsonConvert.DeserializeObject<XConfigRegionBE>(JsonConvert.SerializeObject(value));

                // The position is found again on every assignment, so CanExecute and the Navigate
                // methods start from the record that is actually loaded.
                _currentIndex = _presenter.GetRegionIndex(_region);
                
                RaisePropertyChanged("Region");
                RaisePropertyChanged("Title");
                
                RaisePropertyChanged("RegionCountryId");
                RaisePropertyChanged("RegionKeyId");
                RaisePropertyChanged("RegionDescription");

                SetModel(_region);
            }
        }

        RegionsPresenter _presenter = new RegionsPresenter();

        #region Properties
        /// <summary>
        /// Each wrapper returns 0 or an empty string when no region is loaded, and its setter skips
        /// the assignment in that case. It still raises the change notification, and the indexer
        /// below validates against these property names.
        /// </summary>
        public int RegionCountryId
        {
            get
            {
                if (_region != null)
                {
                    return _region.CountryId;
                }

                return 0;
            }
            set
            {
                if (_region != null)
                {
                    _region.CountryId = value;
                }

                RaisePropertyChanged("RegionCountryId");
            }
        }

        public string RegionKeyId
        {
            get
            {
                if (_region != null)
                {
                    return _region.KeyId;
                }

                return string.Empty;
            }
            set
            {
                if (_region != null)
                {
                    _region.KeyId = value;
                }

                RaisePropertyChanged("RegionKeyId");
            }
        }

        public string RegionDescription
        {
            get
            {
                if (_region != null)
                {
                    return _region.Description;
                }

                return string.Empty;
            }
            set
            {
                if (_region != null)
                {
                    _region.Description = value;
                }

                RaisePropertyChanged("RegionDescription");
            }
        }

        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }
        #endregion

        /// <summary>
        /// Checks permission, required fields, the confirmation prompt and the final validation in
        /// that order. Each step can stop the save quietly or with a message, before the presenter
        /// is called.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                // Verifica se o usuário tem permissão pela ação definida.
                if (_isnew)
                {
                    // The action key is built from the type name, giving "RegionsViewModel.new"
                    // here and "RegionsViewModel.edit" below.
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RegionsViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36620), Language.Translate(36621));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RegionsViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36620), Language.Translate(36621));
                        return;
                    }
                }

                // Missing required fields are reported as one warning before any confirmation
                // prompt is shown.
                if (!this.CanSaveRegion(true)) { return; }

                MessageResult resultMessage = MessageResult.None;
                
                string strExtraData = string.Empty;
                // A missing or unreadable ExtraData leaves the string empty, because any exception
                // during the conversion is swallowed.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        strExtraData = param.ExtraData.ToString();
                    }
                }
                catch { }

                // Only edits of existing records prompt the user, and only when the preference is
                // on and the save was not triggered by closing the view.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && strExtraData != "onClose")
                {
                    resultMessage = MessageDispatcher.Show(Language.Translate(36622), Language.Translate(36623), MessageButton.YesNo, MessageImage.Question);
                }

                // A save that happens while the view is closing counts as confirmed, so no prompt
                // appears during closure.
                if (strExtraData == "onClose")
                {
                    resultMessage = MessageResult.Yes;
                }

                // New records always continue, and edits continue when the user answered Yes or
                // the preference is off. A No answer ends the method with no message.
                if (_isnew || resultMessage == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    // faz a última validação (é importante que não fique no começo por causa da mudança do foco do campo).
                    FunctionResponse validate = Validate(param);
                    if (validate.Success)
                    {
                        if (_presenter.Save(_region, _isnew))
                        {
                            OnResponseSuccess();

                            if (_isnew)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(36624), Language.Translate(36625) + " \"" + _region.CountryDescriptionHolder + " - " + _region.Description + "\" " + Language.Translate(36626));
                                // Only a newly inserted region needs its list position looked up
                                // again, so navigation continues from the new row.
                                _currentIndex = _presenter.GetRegionIndex(_region);
                            }
                            else // edição
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(36624), Language.Translate(36625) + " \"" + _region.CountryDescriptionHolder + " - " + _region.Description + "\" " + Language.Translate(36627));
                            }

                            // _isnew is cleared after SetModel, so any later save of this record
                            // takes the edit path and permission.
                            SetModel(_region);
                            _isnew = false;
                            RaiseRefreshData();

                            OnEntitySaved(_region);
                        }
                        else
                        {
                            OnResponseUnsuccess(validate);
                        }
                    }
                    else
                    {
                        OnResponseUnsuccess(validate);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Every field is checked and the messages are joined, so a single warning lists all
        /// missing fields. A null Region passes. CanExecute calls this with showMessage false to
        /// enable or disable Save without showing a popup.
        /// </summary>
        private bool CanSaveRegion(bool showMessage = true)
        {
            string message = "";

            if (this.Region != null)
            {
                // A CountryId of zero or below counts as not selected.
                if (this.Region.CountryId <= 0)
                {
                    message += Language.Translate(36628);
                }
                if (string.IsNullOrEmpty(this.Region.KeyId))
                {
                    message += Language.Translate(36629);
                }
                if (string.IsNullOrEmpty(this.Region.Description))
                {
                    message += Language.Translate(36630);
                }
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36631), message);
                }

                return false;
            }
            return true;
        }

        public override void NewEntity(CommandParameter param)
        {
            // Returns with nothing changed when CanCloseRecord returns false.
            if (!this.CanCloseRecord()) { return; } 

            try
            {
                // The flag is set before Region is assigned, so the Title notification raised
                // inside the setter already shows new-record state.
                _isnew = true;

                XConfigRegionBE region = new XConfigRegionBE();
               
                Region = region;


                RaisePropertyChanged("Region");
                RaisePropertyChanged("Title");

                RaisePropertyChanged("RegionCountryId");
                RaisePropertyChanged("RegionKeyId");
                RaisePropertyChanged("RegionDescription");

                SetModel(_region);
                
                this.NewExtraFieldsRegistries();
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
                // A record that has never been saved cannot be deleted, so the check rejects it
                // before the presenter is called.
                if (!this.CanDeleteRegion(true)) { return; }

                // Extra fields are removed, data refreshed, the model cleared and the view closed
                // only when the presenter reports success. If Delete returns false, nothing else
                // happens.
                if (_presenter.Delete(_region))
                {
                    this.DeleteExtraFieldsRegistries();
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
        /// <summary>
        /// The only rule applied is that the record must already be saved. showMessage false is
        /// used by CanExecute.
        /// </summary>
        private bool CanDeleteRegion(bool showMessage = true)
        {
            string message = "";
            if (_isnew)
            {
                message += Language.Translate(36632);
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36633), message);
                }

                return false;
            }
            return true;
        }

        public override XConfigRegionBE Model
        {
            get { return _region; }
        }

        public override PresenterBase<XConfigRegionBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(XConfigRegionBE); }
        }

        public override string Title
        {
            get
            {
                if (_region != null)
                {
                    // The title text depends on _isnew, which is why the code raises Title again
                    // whenever that flag changes.
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(36634), Language.Translate(31308) + ": " + _region.Description);
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// A null parameter leaves the command enabled. Actions not listed below also fall through
        /// to true.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {

            if (param == null) { return true; }

            switch (param.Action)
            {
                case "save":
                    return this.CanSaveRegion(false);

                case "delete":
                    return this.CanDeleteRegion(false);

                // Example: with 5 regions, LastRegionIndex is 4. At _currentIndex 4, next is
                // disabled unless a new record is open. An empty list gives LastRegionIndex -1,
                // which disables the command the same way.
                case "next":
                    if (_currentIndex >= _presenter.LastRegionIndex || _presenter.LastRegionIndex < 0) { return _isnew; }
                    return true;

                case "previous":
                    if (_currentIndex <= 0 || _presenter.LastRegionIndex < 0) { return _isnew; }
                    return true;

                case "first":
                    if (_currentIndex <= 0 || _presenter.LastRegionIndex < 0) { return _isnew; }
                    return true;

                case "last":
                    // Last is enabled while the current index is below the final index of a
                    // non-empty list, or while a new record is open.
                    if ((_currentIndex < _presenter.LastRegionIndex && _presenter.LastRegionIndex >= 0) || _isnew) { return true; }
                    return false;
            }

            return true;
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        private void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest(false);
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return this._presenter;
            }
        }

        /// <summary>
        /// Zero-based position of the loaded region in the presenter's list. The Region setter sets
        /// it, and the Navigate methods overwrite it.
        /// </summary>
        int _currentIndex;

        /// <summary>
        /// Matches when the string key equals the loaded region's Id as text, the record is saved
        /// and Permission.Any is true. A non-string key, or a null region (whose Id is read before
        /// the null test), throws and is caught, so the method returns false.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string aux = (string)KeyId;

                string viewRegionId = this._region.Id.ToString();

                return this._region != null && !_isnew && viewRegionId == aux && Permission.Any;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns one element: the model's KeyId, or an empty string when there is no model.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (this.Model != null)
                {
                    return new string[] { this.Model.KeyId };
                }
                else
                {
                    return new string[] { "" };
                }
            }
        }

        /// <summary>
        /// Reads the runtime type of KeyId, so it needs both Model and KeyId to be non-null.
        /// </summary>
        public override Type ModelKeyType
        {
            get
            {
                return this.Model.KeyId.GetType();
            }
        }

        public override string ModelKeyString
        {
            get { return this.Model.KeyId; }
        }

        protected override void NavigateFirst()
        {
            if (_presenter.LastRegionIndex >= 0)
            {
                // The index is set after the assignment because the Region setter has already set
                // it from GetRegionIndex, and this sets it directly to the requested position.
                Region = _presenter.GetRegionFromGlobalVars(0);
                _currentIndex = 0;
                
                // Title is raised again because the setter raised it while _isnew could still be
                // true.
                _isnew = false;
                RaisePropertyChanged("Title");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastRegionIndex >= 0)
            {
                Region = _presenter.GetRegionFromGlobalVars(_presenter.LastRegionIndex);
                _currentIndex = _presenter.LastRegionIndex;
                _isnew = false;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Past the end, navigation wraps to the first record. Example: with 3 regions
        /// (LastRegionIndex 2), next at index 2 calls NavigateFirst and loads index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastRegionIndex >= 0 && _currentIndex < _presenter.LastRegionIndex)
            {
                // The index moves before loading, so GetRegionFromGlobalVars receives the target
                // position.
                _currentIndex++;
                Region = _presenter.GetRegionFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
            }
            else this.NavigateFirst();
        }

        /// <summary>
        /// At index 0, or when the list is empty, this calls NavigateLast, which wraps to the final
        /// record. On an empty list NavigateLast loads nothing.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastRegionIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                Region = _presenter.GetRegionFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
            }
            else this.NavigateLast();
        }


        /// <summary>
        /// Reports only the first failing field, in the order country, key, description. This
        /// differs from CanSaveRegion, which lists every failing field. Here only a CountryId of
        /// exactly 0 is flagged, while saving also rejects negative ids.
        /// </summary>
        public string Error
        {
            get
            {
                string msg = string.Empty;

                if (_region != null)
                {
                    if (_region.CountryId == 0) { msg = Language.Translate(36635); }
                    else if (string.IsNullOrEmpty(_region.KeyId)) { msg = Language.Translate(36636); }
                    else if (string.IsNullOrEmpty(_region.Description)) { msg += Language.Translate(36637); }
                }

                return msg;
            }
        }

        /// <summary>
        /// The column names match the wrapper property names bound in the view. An unknown name, or
        /// no loaded region, yields an empty string, meaning no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string msg = string.Empty;

                if (_region != null)
                {
                    switch (columnName)
                    {
                        case "RegionCountryId":
                            if (_region.CountryId == 0) { msg = Language.Translate(36635); }
                            break;
                        case "RegionKeyId":
                            if (string.IsNullOrEmpty(_region.KeyId)) { msg = Language.Translate(36636); }
                            break;
                        case "RegionDescription":
                            if (string.IsNullOrEmpty(_region.Description)) { msg += Language.Translate(36637); }
                            break;

                    }
                }

                return msg;
            }
        }

        private List<XConfigCountryBE> _countries = new List<XConfigCountryBE>();
        public List<XConfigCountryBE> Countries { get { return _countries; } }

        bool _isnew;
        /// <summary>
        /// Backed by _isnew, which NewEntity sets, and which a successful save or any navigation
        /// clears.
        /// </summary>
        public override bool IsNew
        {
            get { return this._isnew; }
            protected set { _isnew = value; }
        }

        /// <summary>
        /// Models of any other type are ignored. A region goes through the Region setter, so it is
        /// copied and the notifications are raised.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is XConfigRegionBE)
            {
                this.Region = (XConfigRegionBE)model;
            }
        }
    }
}
