/*
 * Edits one tax code record at a time and lets the user step through the presenter's list of codes
 * with first, previous, next and last. Setting TaxeCode is the central step: it calls
 * CheckModelEdition when the user has any permission, stores a JSON round-trip copy of the record,
 * recomputes its list position and hands the copy to the base class through SetModel. The _isnew
 * flag is set by Id lookups, NewEntity and navigation. It decides which permission a save checks,
 * whether the update prompt appears, which success text is shown and whether delete is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class XConfigTaxesCodeViewModel : EntityViewModel<XConfigTaxCodeBE>, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// One presenter per view model. It loads, saves and deletes records, and reports each
        /// record's position and the last valid position in its list.
        /// </summary>
        private XConfigTaxesCodePresenter _presenter = new XConfigTaxesCodePresenter();

        /// <summary>
        /// Working copy shown on screen, never the caller's instance; Model, Title and validation
        /// all read it.
        /// </summary>
        private XConfigTaxCodeBE _taxeCode;
        private List<XConfigTaxTypeBE> _typeTaxe;
        /// <summary>
        /// True while the current record has not been stored; unsaved records cannot be deleted and
        /// save under the ".new" permission.
        /// </summary>
        private bool _isnew;
        /// <summary>
        /// Zero-based position of _taxeCode in the presenter's list, compared with
        /// LastTaxeCodeIndex to enable and perform navigation.
        /// </summary>
        private int _currentIndex;

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public XConfigTaxesCodeViewModel()
            : base()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            // Captures the list reference at construction, so if GlobalVars.GlobalListTaxesTypes
            // is later reassigned, TypeTaxe keeps returning the earlier list.
            _typeTaxe = GlobalVars.GlobalListTaxesTypes;
        }

        protected override bool AllowExtraFieldsConfig { get { return false;} }

        public XConfigTaxCodeBE TaxeCode
        {
            get { return _taxeCode; }
            set
            {

                IsBeingEdited = false;
                //If the user can't edit the screen, just return it with no lock.
                if (Permission.Any)
                {
                    // Reads value.Id, so a null value throws here whenever the user has any
                    // permission.
                    CheckModelEdition(value.Id);
                }

                // The serialize-then-deserialize round trip yields a separate object, so edits on
                // screen change only this copy and not the instance the caller passed in.
                _taxeCode = JsonConvert.DeserializeObject<XConfigTaxCodeBE>(JsonConvert.SerializeObject(value));
                // Recomputed for every assignment so the navigation commands start from the record
                // now shown.
                _currentIndex = _presenter.GetTaxeCodeIndex(_taxeCode);
                RaisePropertyChanged("Id");
                RaisePropertyChanged("TaxeCode");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("TaxeCodeDescription");
                SetModel(_taxeCode);
            }
        }

        public List<XConfigTaxTypeBE> TypeTaxe
        {
            get { return _typeTaxe; }
        }

        public int Id
        {
            // With no record loaded this reports 1, not 0.
            get { return (Int32)(_taxeCode?.Id ?? 1); }
            set
            {
                // An unknown id starts a new record carrying that id: entering 42 when no code 42
                // is stored gives a blank record with Id 42 and _isnew true. _isnew is set before
                // TaxeCode so the Title notification inside the setter already sees the right
                // flag.
                XConfigTaxCodeBE model = _presenter.GetTaxeCode(value);
                if (model == null)
                {
                    model = new XConfigTaxCodeBE();
                    model.Id = value;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                TaxeCode = model;
                IsBeingEdited = false;
                //If the user can't edit the screen, just return it with no lock.
                if (Permission.Any)
                {
                    CheckModelEdition(model.Id);
                }
                RaisePropertyChanged("TaxeCode");
            }
        }

        public string TaxeCodeDescription
        {
            get { return _taxeCode?.Description ?? string.Empty; }
            set
            {
                // With no record the value is dropped, but the change notification is still
                // raised.
                if (_taxeCode != null)
                {
                    _taxeCode.Description = value;
                }
                RaisePropertyChanged("TaxeCodeDescription");
            }
        }

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (_isnew)
                {

                    // The permission key is the class name plus ".new", i.e.
                    // "XConfigTaxesCodeViewModel.new"; edits of stored records check the ".edit"
                    // key instead.
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigTaxesCodeViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36581), Language.Translate(36582));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigTaxesCodeViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36581), Language.Translate(36582));
                        return;
                    }
                }

                // Stops before any prompt if the record is invalid or the app is offline, showing
                // the collected warnings.
                if (!CanSaveTaxesCode(true))
                {
                    return;
                }

                MessageResult result = MessageResult.No;

                string strfonClose = string.Empty;
                // ExtraData "onClose" marks a save triggered by closing the view; any failure
                // reading it leaves the string empty and the save proceeds as a normal one.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        strfonClose = param.ExtraData.ToString();
                    }
                }
                catch
                {
                }

                // Only stored records are confirmed, only when the user's preference asks for it,
                // and never during a close, which counts as Yes.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && strfonClose != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate(36583), Language.Translate(36584), MessageButton.YesNo, MessageImage.Exclamation);
                }
                if (strfonClose == "onClose")
                {
                    result = MessageResult.Yes;
                }

                // New records always save; stored ones save on Yes or when the preference is off.
                // With the preference on and the answer No, nothing is saved and the model is not
                // refreshed.
                if (_isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    if (_isnew)
                    {

                        FunctionResponse ret = Validate(param);
                        if (ret.Success && _presenter.Save(_taxeCode, _isnew))
                        {
                            OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(36585), Language.Translate(36586) + " \"" + _taxeCode.Description + "\" " + Language.Translate(36587));
                            // After the first successful save the record counts as stored, and its
                            // index is fetched again because it now has a position in the list.
                            _isnew = false;
                            _currentIndex = _presenter.GetTaxeCodeIndex(_taxeCode);
                            OnEntitySaved(_taxeCode);
                        }
                        else
                        {
                            OnResponseUnsuccess(ret);
                        }
                    }
                    else
                    {
                        FunctionResponse ret = Validate(param);
                        if (ret.Success && _presenter.Save(_taxeCode, _isnew))
                        {
                            OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(36585), Language.Translate(36586) + " \"" + _taxeCode.Description + "\" " + Language.Translate(36588));
                            OnEntitySaved(_taxeCode);
                        }
                        else
                        {
                            OnResponseUnsuccess(ret);
                        }
                    }
                    // Runs after both success and failure, so the base model and listeners are
                    // refreshed either way.
                    SetModel(_taxeCode);
                    RaiseRefreshData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Collects every problem into one text instead of stopping at the first: Id 0 with an
        /// empty description adds both messages. A null record passes unless the app is offline.
        /// </summary>
        private bool CanSaveTaxesCode(bool showMessage = true)
        {
            var message = "";

            if (_taxeCode != null)
            {
                if (_taxeCode.Id <= 0)
                {
                    message += Language.Translate(36589);
                }

                if (string.IsNullOrEmpty(_taxeCode.Description))
                {
                    message += Language.Translate(36590);
                }
            }

            if (GlobalVars.IsOffline)
            {
                message += Language.Translate(38543);
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36591), message);
                }
                return false;
            }
            return true;
        }

        public override void NewEntity(CommandParameter param)
        {
            // Nothing happens unless the current record may be left.
            if (CanCloseRecord())
            {
                try
                {
                    // Set before assigning TaxeCode so the setter's Title notification already
                    // reflects a new record.
                    _isnew = true;
                    XConfigTaxCodeBE model = new XConfigTaxCodeBE();
                    TaxeCode = model;
                    RaisePropertyChanged("Id");
                    RaisePropertyChanged("TaxeCode");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("TaxeCodeDescription");
                    SetModel(_taxeCode);
                    // Prepares extra-field entries for the new record; DeleteEntity removes them
                    // after a successful delete.
                    NewExtraFieldsRegistries();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteTaxeCode(true))
                {
                    return;
                }
                // When the presenter reports failure, the view stays open on the same record with
                // no message from here.
                bool success = _presenter.Delete(_taxeCode);
                if (success)
                {
                    DeleteExtraFieldsRegistries();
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

        private bool CanDeleteTaxeCode(bool showMessage = true)
        {
            // An unsaved record has nothing stored to delete, so the command is refused.
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36592), Language.Translate(36593));
                }
                return false;
            }

            if (GlobalVars.IsOffline)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(38543));
                }
                return false;
            }
            return true;
        }

        public override XConfigTaxCodeBE Model
        {
            get { return _taxeCode; }
        }

        public override Framework.PresenterBase<XConfigTaxCodeBE> Presenter
        {
            get { return _presenter; }
        }
        public override Type ModelType
        {
            get { return typeof(XConfigTaxCodeBE); }
        }

        public override string Title
        {
            // SetTitle receives _isnew to choose between the new-record text and the label
            // followed by the current Id.
            get { return _taxeCode != null ? (Core.Utils.Utils.SetTitle(_isnew, Language.Translate(36594), Language.Translate(31131) + ": " + _taxeCode.Id)) : string.Empty; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // Without a parameter every command is enabled.
            if (param == null)
            {
                return true;
            }
            switch (param.Action)
            {
                case "save":
                    // Passes false so enablement checks never pop up warnings.
                    return CanSaveTaxesCode(false);
                case "delete":
                    return CanDeleteTaxeCode(false);
                case "next":
                    // LastTaxeCodeIndex below 0 means an empty list. With LastTaxeCodeIndex 2 and
                    // _currentIndex 2, "next" is disabled for a stored record but stays enabled
                    // while the record is new.
                    if (_currentIndex >= _presenter.LastTaxeCodeIndex || _presenter.LastTaxeCodeIndex < 0)
                    {
                        return _isnew;
                    }
                    return true;
                case "previous":
                    if (_currentIndex <= 0 || _presenter.LastTaxeCodeIndex < 0)
                    {
                        return _isnew;
                    }
                    return true;
                case "first":
                    if (_currentIndex <= 0 || _presenter.LastTaxeCodeIndex < 0)
                    {
                        return _isnew;
                    }
                    return true;
                case "last":
                    return (_currentIndex < _presenter.LastTaxeCodeIndex && _presenter.LastTaxeCodeIndex >= 0) || _isnew;
                default: return true;
            }
        }

        public override object BaseModel
        {
            get { return Model; }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override bool EntityIsBeingEdited(object id)
        {
            try
            {
                // The unboxing cast accepts only a boxed Int32; a null or differently typed id
                // lands in the catch and reports false.
                Int32 taxCodeId = (Int32)id;
                // Counts as edited only for a stored record with the same Id shown to a user with
                // some permission.
                return (_taxeCode != null && !_isnew && _taxeCode.Id == taxCodeId && Permission.Any);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string[] BindingEntityKeysValues
        {
            // Reports "0" as the key when no record is loaded.
            get { return Model != null ? new string[] { Model.Id.ToString() } : new string[] { "0" }; }
        }

        public override Type ModelKeyType
        {
            // Reads Model.Id, so a record must be loaded.
            get { return Model.Id.GetType(); }
        }

        public override string ModelKeyString
        {
            get { return Model.Id.ToString(); }
        }

        protected override void NavigateFirst()
        {
            // Does nothing when the list is empty.
            if (_presenter.LastTaxeCodeIndex >= 0)
            {
                TaxeCode = _presenter.GetTaxeCodeFromGlobalVars(0);
                // Set after the setter, which computed its own index, so the position always
                // matches the record just requested.
                _currentIndex = 0;
                // Cleared after the setter ran, so Title is raised again to reflect a stored
                // record.
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("TaxeCodeTypeKeyId");
                RaisePropertyChanged("TaxeCodeDescription");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastTaxeCodeIndex >= 0)
            {
                TaxeCode = _presenter.GetTaxeCodeFromGlobalVars(_presenter.LastTaxeCodeIndex);
                _currentIndex = _presenter.LastTaxeCodeIndex;
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("TaxeCodeTypeKeyId");
                RaisePropertyChanged("TaxeCodeDescription");
            }
        }

        protected override void NavigateNext()
        {
            // At the end of the list this wraps around: with LastTaxeCodeIndex 2 and _currentIndex
            // 2, "next" loads index 0 through NavigateFirst.
            if (_presenter.LastTaxeCodeIndex >= 0 && _currentIndex < _presenter.LastTaxeCodeIndex)
            {
                _currentIndex++;
                TaxeCode = _presenter.GetTaxeCodeFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("TaxeCodeTypeKeyId");
                RaisePropertyChanged("TaxeCodeDescription");
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            // At position 0 this wraps around to the last record through NavigateLast.
            if (_presenter.LastTaxeCodeIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                TaxeCode = _presenter.GetTaxeCodeFromGlobalVars(_currentIndex);
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("TaxeCodeTypeKeyId");
                RaisePropertyChanged("TaxeCodeDescription");
            }
            else
            {
                NavigateLast();
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Reports only one problem: an Id of 0 or less hides a missing description, unlike
        /// CanSaveTaxesCode, which lists both.
        /// </summary>
        public string Error
        {
            get
            {
                string message = string.Empty;
                if (_taxeCode != null)
                {
                    if (_taxeCode.Id <= 0)
                    {
                        message = Language.Translate(36595);
                    }
                    else if (string.IsNullOrEmpty(_taxeCode.Description))
                    {
                        message += Language.Translate(36596);
                    }
                }
                return message;
            }
        }

        /// <summary>
        /// Column names are the bound view-model property names; any other name, or no record,
        /// yields an empty string, meaning no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string message = string.Empty;
                if (_taxeCode != null)
                {
                    switch (columnName)
                    {
                        case "Id":
                            if (_taxeCode.Id <= 0)
                            {
                                message = Language.Translate(36595);
                            }
                            break;
                        case "TaxeCodeDescription":
                            if (string.IsNullOrEmpty(_taxeCode.Description))
                            {
                                message += Language.Translate(36596);
                            }
                            break;
                    }
                }

                return message;
            }
        }

        #endregion

        public override bool IsNew { get { return _isnew; } protected set { _isnew = value; } }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Other model types are ignored; accepted ones go through the TaxeCode setter, so they
            // are copied and their index refreshed.
            if (model is XConfigTaxCodeBE)
            {
                this.TaxeCode = (XConfigTaxCodeBE)model;

            }
        }
    }
}
