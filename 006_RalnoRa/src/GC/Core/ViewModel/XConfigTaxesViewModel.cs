/*
 * Edits one tax configuration record for a bound view, exposing flat properties (description,
 * code, rate, exemption key) that read and write a private working copy of the entity. A record
 * arrives through the Id setter, NewEntity, navigation over the presenter's indexed list, or
 * UpdateModel, and every path goes through the Taxe setter, which stores a JSON deep copy, resets
 * the exemption-edit flag and recomputes the list position. SaveEntity checks the new or edit
 * permission, runs CanSaveTaxes, may ask for confirmation, sets the tax type and hands the copy to
 * the presenter. The _isnew flag is shared by saving, deleting, titles and navigation, so it must
 * be set before Taxe is assigned. Field errors are also reported through IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Data;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    public class XConfigTaxesViewModel : EntityViewModel<XConfigTaxesBE>, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Compared with SolroMex.ClientCountryCode to choose the tax code list, to turn on the
        /// exemption rules in CanSaveTaxes and to compute ShowPT.
        /// </summary>
        private const int PortugalCountryCode = 351;
        private const int AngolaCountryCode = 244;

        /// <summary>
        /// Working copy held by the view; the Taxe setter stores a serialized round-trip clone, so
        /// edits do not reach the object passed in until the presenter saves it.
        /// </summary>
        private XConfigTaxesBE _taxe;
        private XConfigTaxesPresenter _presenter = new XConfigTaxesPresenter();
        /// <summary>
        /// Rebuilt on every TaxesCode read, so it always matches the current client country.
        /// </summary>
        private List<string> _taxesCode;
        /// <summary>
        /// Loaded once in the constructor; ExemptionKeyId finds the selected entry by matching the
        /// start of each string against the stored key.
        /// </summary>
        private List<String> _reasonExemption;

        /// <summary>
        /// True while the record is not yet persisted; set by NewEntity and by an Id lookup that
        /// finds nothing, and cleared after a successful save and on every navigation step.
        /// </summary>
        private bool _isnew = false;
        /// <summary>
        /// Position of the current record in the presenter's list, normally 0 to LastTaxeIndex;
        /// NewEntity sets it one past the end.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// When false, the next ExemptionKeyId read leaves DocumentDescription as stored; the Taxe
        /// setter clears it so a freshly loaded record keeps its own description, and the getter
        /// sets it back to true.
        /// </summary>
        private bool _isEditExemption = true;

        #endregion

        #region Constructors

        public XConfigTaxesViewModel()
        {
            // The view may be opened several times at once and supports first/previous/next/last
            // navigation.
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            // The exemption list is fetched here once, so its contents stay fixed for the life of
            // this view model.
            _reasonExemption = new TaxProvider().GetTaxExemptions(true);
        }

        #endregion

        #region Properties

        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }

        public XConfigTaxesBE Taxe
        {
            get
            {
                return _taxe;
            }
            set
            {
                // Loading a record always starts in the not-edited state; CheckModelEdition then
                // reapplies the edit check for the incoming id when any permission is held.
                IsBeingEdited = false;

                if (Permission.Any)
                {
                    // Uses the incoming value before it is copied, so value must not be null here.
                    CheckModelEdition(value.Id);
                }

                // Serialize-then-deserialize gives an independent copy; changes in the view stay
                // local until SaveEntity passes _taxe to the presenter.
                _taxe = JsonConvert.DeserializeObject<XConfigTaxesBE>(JsonConvert.SerializeObject(value));
                // Prevents the ExemptionKeyId getter, raised just below, from overwriting the
                // loaded DocumentDescription on its first read.
                _isEditExemption = false;
                // The index comes from the presenter, so navigation continues from wherever this
                // record sits in its list.
                _currentIndex = _presenter.GetTaxeIndex(_taxe);

                RaisePropertyChanged("Id");
                RaisePropertyChanged("Taxe");
                // Title depends on _isnew, so callers set _isnew before assigning Taxe to get the
                // right new or existing title.
                RaisePropertyChanged("Title");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
                RaisePropertyChanged("ExemptionKeyId");
                SetModel(_taxe);
            }
        }

        /// <summary>
        /// Returns 1 when no record is loaded; the setter loads the record with that id, or starts
        /// a new one carrying that id when the presenter has none.
        /// </summary>
        public int Id
        {
            get
            {
                if (_taxe != null)
                {
                    return _taxe.Id;
                }
                return 1;
            }
            set
            {
                XConfigTaxesBE taxe = _presenter.GetTaxe(value);

                if (taxe == null)
                {
                    // No match means creation: the id typed by the user becomes the key of the
                    // record to be inserted.
                    taxe = new XConfigTaxesBE { Id = value };
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // _isnew is set above before this assignment so the Title notification inside the
                // setter already reflects it.
                Taxe = taxe;
                IsBeingEdited = false;

                if (Permission.Any)
                {
                    CheckModelEdition(taxe.Id);
                }

                RaisePropertyChanged("Id");
                RaisePropertyChanged("Taxe");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
            }
        }

        /// <summary>
        /// The three wrappers below map bound names onto _taxe fields; with no record loaded the
        /// getters return empty or zero and the setters drop the value but still notify.
        /// </summary>
        public string TaxeDescription
        {
            get
            {
                if (_taxe != null)
                {
                    return _taxe.Description;
                }
                return string.Empty;
            }
            set
            {
                if (_taxe != null)
                {
                    _taxe.Description = value;
                }
                RaisePropertyChanged("TaxeDescription");
            }
        }

        public string TaxeTaxCode
        {
            get
            {
                if (_taxe != null)
                {
                    return _taxe.TaxCode;
                }
                return string.Empty;
            }
            set
            {
                if (_taxe != null)
                {
                    _taxe.TaxCode = value;
                }
                RaisePropertyChanged("TaxeTaxCode");

            }
        }

        public decimal TaxeTax
        {
            get
            {
                if (_taxe != null)
                {
                    return _taxe.Tax;
                }
                return 0;
            }
            set
            {
                if (_taxe != null)
                {
                    _taxe.Tax = value;
                }
                RaisePropertyChanged("TaxeTax");
            }
        }

        /// <summary>
        /// Each read builds a fresh list: with the Angola code the "INT" entry is left out, giving
        /// five codes instead of six.
        /// </summary>
        public List<string> TaxesCode
        {
            get
            {
                if (SolroMex.ClientCountryCode != AngolaCountryCode)
                {
                    this._taxesCode = new List<string>() { "NOR", "INT", "RED", "ISE", "OUT", "NS" };
                }   
                else
                {
                    this._taxesCode = new List<string>() { "NOR", "RED", "ISE", "OUT", "NS" };
                }

                return _taxesCode;
            }
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        /// <summary>
        /// Source list for the exemption selector; replacing it notifies the view.
        /// </summary>
        public List<string> ReasonExemption
        {
            get { return _reasonExemption; }
            set
            {
                _reasonExemption = value;
                RaisePropertyChanged("ReasonExemption");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs permission check, field checks, optional confirmation, tax type assignment, base
        /// validation, then the presenter save, stopping at the first step that fails.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (_isnew)
                {
                    // The action name is the class name plus a suffix, for example
                    // "XConfigTaxesViewModel.new" for inserts and ".edit" for updates.
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigTaxesViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("warning", 0), Language.Translate("messageCanNotAddTaxe", 0));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigTaxesViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("warning", 0), Language.Translate("messageCanNotAddTaxe", 0));
                        return;
                    }
                }

                if (CanSaveTaxes())
                {
                    MessageResult resultEdit = MessageResult.None;

                    string executeParam = string.Empty;
                    try
                    {
                        // ExtraData of "onClose" marks a save triggered while closing the view;
                        // reading it is wrapped so any failure simply leaves executeParam empty.
                        if (param != null && param.ExtraData != null)
                        {
                            executeParam = param.ExtraData.ToString();
                        }
                    }
                    catch
                    {
                    }

                    // Only updates are confirmed, and only when the user preference asks for it
                    // and the save is not coming from closing.
                    if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && executeParam != "onClose")
                    {
                        resultEdit = MessageDispatcher.Show(Language.Translate("acceptEditDescription", 0), Language.Translate("acceptEdit", 0), MessageButton.YesNo, MessageImage.Question);
                    }

                    // A save on close counts as an accepted confirmation.
                    if (executeParam == "onClose")
                    {
                        resultEdit = MessageResult.Yes;
                    }

                    // New records save without a prompt; existing ones need a Yes or the
                    // preference turned off, so answering No ends the method without saving.
                    if (_isnew || resultEdit == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    {

                        // Every record is stored with tax type "IVA" except code "NS", which gets
                        // type "NS".
                        _taxe.TaxType = "IVA";
                        if (_taxe.TaxCode == "NS")
                        {
                            _taxe.TaxType = "NS";
                        }


                        FunctionResponse response = Validate(param);
                        if (response.Success)
                        {
                            // The _isnew flag tells the presenter whether to insert or update.
                            if (_presenter.Save(_taxe, _isnew))
                            {
                                OnResponseSuccess();
                                if (_isnew)
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate("messageSaveTitle", 0), Language.Translate("messageSaveSuccessTaxe", 0) + " \"" + _taxe.Description + "\" " + Language.Translate("messageCreate", 0));
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate("messageSaveTitle", 0), Language.Translate("messageSaveSuccessTaxe", 0) + " \"" + _taxe.Description + "\" " + Language.Translate("messageEdit", 0));
                                }

                                // The model is rebound and _isnew cleared before the refresh and
                                // saved event, so listeners see the record as existing.
                                SetModel(_taxe);
                                _isnew = false;

                                RaiseRefreshData();
                                OnEntitySaved(_taxe);
                            }
                            else
                            {
                                OnResponseUnsuccess(response);
                            }
                        }
                        else
                        {
                            OnResponseUnsuccess(response);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Collects all problems into one message; with showMessage false, as used by CanExecute,
        /// it only answers whether saving is possible.
        /// </summary>
        private bool CanSaveTaxes(bool showMessage = true)
        {
            string invalidMessage = "";
            int invalidCount = 0;
            if (_taxe != null)
            {
                // Id here is the property, which reads _taxe.Id because _taxe is non-null in this
                // block.
                if (Id == 0)
                {
                    invalidMessage += Language.Translate("messageEmptyTaxeId", 0);
                    invalidCount++;
                }
                if (string.IsNullOrEmpty(_taxe.Description))
                {
                    invalidMessage += Language.Translate("messageEmptyTaxeDescription", 0);
                    invalidCount++;
                }
                if (_taxe.Tax < 0)
                {
                    invalidMessage += Language.Translate("messageEmptyTaxeTax", 0);
                    invalidCount++;
                }
                if (string.IsNullOrEmpty(_taxe.TaxCode))
                {
                    invalidMessage += Language.Translate("messageEmptyTaxeCode", 0);
                    invalidCount++;
                }

                // For the two listed countries, a zero rate needs both an exemption key and a
                // document description, and a positive rate must have neither; for example a rate
                // of 23 with a key set adds the deny message.
                if (SolroMex.ClientCountryCode == PortugalCountryCode || SolroMex.ClientCountryCode == AngolaCountryCode)
                {
                    if (_taxe.Tax == 0 && (string.IsNullOrWhiteSpace(_taxe.ExemptionKeyId) || string.IsNullOrWhiteSpace(_taxe.DocumentDescription)))
                    {
                        // The exemption and offline messages add text but do not raise
                        // invalidCount, so they always fall into the short warning unless four
                        // field checks also fail.
                        invalidMessage += Language.Translate("MustSelectReasonExemption", 0) + "\n";
                    }
                    else if (_taxe.Tax > 0 && (!string.IsNullOrWhiteSpace(_taxe.ExemptionKeyId) || !string.IsNullOrWhiteSpace(_taxe.DocumentDescription)))
                    {
                        invalidMessage += Language.Translate("DenySelectReasonExemption", 0) + "\n";
                    }
                }               
            }

            // Saving is refused while offline even when every field is valid.
            if (GlobalVars.IsOffline)
            {
                invalidMessage += Language.Translate("cantSaveOfflineMode", 0);
            }

            if (invalidMessage != "")
            {
                if (showMessage)
                {
                    // Up to three counted problems go into a simple warning; four counted problems
                    // use the detailed message built by MessageValidation.
                    if (invalidCount <= 3)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("MessagenInformationRequired", 0), invalidMessage);
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate("messageRequestNotCompleted", 0), Language.Translate("completeInformation", 0), Language.Translate("messageNotCompleteDocument", 0), MessageValidation.Message(invalidMessage), ViewMessageImage.Warning);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only runs when the current record may be left; _isnew is set before Taxe is assigned so
        /// the title shown during the setter is the new record title.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                try
                {
                    _isnew = true;

                    XConfigTaxesBE taxe = new XConfigTaxesBE();
                    // The presenter suggests the next id; the user may still change it through the
                    // Id property.
                    taxe.Id = _presenter.GetNextSugestedIdTaxe();
                    Taxe = taxe;

                    // Placing the index one past the end means the index checks in CanExecute fail
                    // for next and last, and those commands stay enabled only through _isnew;
                    // NavigateNext then wraps to the first record.
                    _currentIndex = _presenter.LastTaxeIndex + 1;

                    RaisePropertyChanged("Id");
                    RaisePropertyChanged("TaxeDescription");
                    RaisePropertyChanged("TaxeTaxCode");
                    RaisePropertyChanged("TaxeTax");
                    RaisePropertyChanged("Taxe");
                    RaisePropertyChanged("Title");

                    SetModel(_taxe);

                    // Starts empty extra field entries for the new record after the model is
                    // bound.
                    NewExtraFieldsRegistries();
                }
                catch (Exception exp)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Deletes the current record only after CanDeleteTaxe passes; on success extra fields are
        /// removed, lists refresh, the model is cleared and the view asks to close.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteTaxe())
                {
                    return;
                }

                if (_presenter.Delete(_taxe))
                {
                    DeleteExtraFieldsRegistries();
                    RaiseRefreshData();

                    SetModel(null);
                    CloseView(null);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// A record never saved cannot be deleted, and a saved one is refused when the presenter's
        /// CanDelete says no.
        /// </summary>
        private bool CanDeleteTaxe(bool showMessage = true)
        {
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("messageNotDeleteTitle", 0), Language.Translate("messageLineHasNotBeenAdded", 0));
                }
                return false;
            }

            // The cast calls the CanDelete defined on the non-generic PresenterBase.
            if (_taxe != null && !((PresenterBase)_presenter).CanDelete(_taxe))
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("messageNotDeleteTitle", 0), Language.Translate("messageNotDeleteCurrentRecord", 0));
                }
                return false;
            }

            return true;
        }

        #endregion

        #region Entity Methods

        public override XConfigTaxesBE Model
        {
            get { return _taxe; }
        }

        public override PresenterBase<XConfigTaxesBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(XConfigTaxesBE); }
        }

        /// <summary>
        /// Shows the new-record title while _isnew is true, otherwise the tax title followed by the
        /// tax code.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_taxe != null)
                {
                    return Utils.Utils.SetTitle(_isnew, Language.Translate("titleNewTaxe", 0), Language.Translate("titleTaxe", 0) + ": " + _taxe.TaxCode);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Enables commands by action name; a null parameter or any other action returns true.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                switch (param.Action)
                {
                    case "save":
                        {
                            return CanSaveTaxes(false);
                        }
                    case "delete":
                        {
                            return CanDeleteTaxe(false);
                        }
                    case "next":
                        {
                            // Forward moves need a non-empty list and a current index below the
                            // last; for example with LastTaxeIndex 4 and index 4 next is disabled
                            // unless the record is new.
                            if (_currentIndex < _presenter.LastTaxeIndex && _presenter.LastTaxeIndex >= 0)
                            {
                                return true;
                            }
                            return _isnew;
                        }

                    case "previous":
                        {
                            // Backward moves need an index above zero; a new record enables them
                            // regardless.
                            if (_currentIndex > 0 && _presenter.LastTaxeIndex >= 0)
                            {
                                return true;
                            }
                            return _isnew;

                        }
                    case "first":
                        {
                            if (_currentIndex > 0 && _presenter.LastTaxeIndex >= 0)
                            {
                                return true;
                            }
                            return _isnew;
                        }
                    case "last":
                        {
                            if (_currentIndex < _presenter.LastTaxeIndex && _presenter.LastTaxeIndex >= 0)

                            {
                                return true;
                            }
                            return _isnew;
                        }
                }
            }
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return Model; }
        }

        /// <summary>
        /// True only when this view holds the saved record whose id text equals KeyId and some
        /// permission is held; any exception, such as a non-string KeyId, gives false.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string keyId = (string)KeyId;
                string currentItemId = _taxe.Id.ToString();

                if (_taxe != null && !_isnew && currentItemId == keyId && Permission.Any)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void CloseView(CommandParameter param)
        {
            // Asks the host to close this view; the parameter is not used.
            RaiseViewClosureRequest(false);
        }

        public override string[] BindingEntityKeysValues
        {
            // Always a one-element array, holding the id text or an empty string when no model is
            // loaded.
            get { return Model != null ? new string[] { Model.Id.ToString() } : new string[] { "" }; }
        }

        /// <summary>
        /// Both key members below read Model.Id, so they require a loaded record.
        /// </summary>
        public override Type ModelKeyType
        {
            get
            {
                return Model.Id.GetType();
            }
        }

        public override string ModelKeyString
        {
            get
            {
                return Model.Id.ToString();
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Does nothing on an empty list, where LastTaxeIndex is below zero.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastTaxeIndex >= 0)
            {
                Taxe = _presenter.GetTaxeFromGlobalVars(0);
                // The index is set again after the Taxe setter computed it, pinning navigation to
                // the list position.
                _currentIndex = 0;
                _isnew = false;

                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastTaxeIndex >= 0)
            {
                // Loads the entry at LastTaxeIndex and treats it as saved.
                Taxe = _presenter.GetTaxeFromGlobalVars(_presenter.LastTaxeIndex);
                _currentIndex = _presenter.LastTaxeIndex;
                _isnew = false;

                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
            }
        }

        /// <summary>
        /// Moves one step forward, wrapping to the first record at the end; with LastTaxeIndex 2
        /// and index 2 the next call shows record 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastTaxeIndex >= 0 && _currentIndex < _presenter.LastTaxeIndex)
            {
                // The index moves before the fetch so the loaded record matches the new position.
                _currentIndex++;

                Taxe = _presenter.GetTaxeFromGlobalVars(_currentIndex);
                _isnew = false;

                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// Moves one step back, wrapping to the last record when already at position 0 or beyond an
        /// empty list.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastTaxeIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;

                Taxe = _presenter.GetTaxeFromGlobalVars(_currentIndex);
                _isnew = false;

                RaisePropertyChanged("Title");
                RaisePropertyChanged("Id");
                RaisePropertyChanged("TaxeDescription");
                RaisePropertyChanged("TaxeTaxCode");
                RaisePropertyChanged("TaxeTax");
            }
            else
            {
                NavigateLast();
            }
        }

        #endregion

        #region Errors Validation

        /// <summary>
        /// Reports only the first failing rule, checked in the order id, description, code, rate;
        /// the exemption and offline checks of CanSaveTaxes are not included.
        /// </summary>
        public string Error
        {
            get
            {
                string message = string.Empty;

                if (_taxe != null)
                {
                    if (_taxe.Id == 0)
                    {
                        message = Language.Translate("validateId", 0);
                    }
                    else if (string.IsNullOrEmpty(_taxe.Description))
                    {
                        message = Language.Translate("validation_EnterDescription", 0);
                    }
                    else if (string.IsNullOrEmpty(_taxe.TaxCode))
                    {
                        message = Language.Translate("validateTaxCode", 0);
                    }
                    else if (_taxe.Tax < 0)
                    {
                        message = Language.Translate("validateInsertIVAPercentage", 0);
                    }
                }
                return message;
            }
        }

        /// <summary>
        /// Keyed by the bound property names; any other column name, or no loaded record, gives an
        /// empty message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string message = string.Empty;
                if (_taxe != null)
                {
                    switch (columnName)
                    {
                        case ("Id"):
                            {
                                if (_taxe.Id == 0)
                                {
                                    message = Language.Translate("validateId", 0);
                                }
                                break;
                            }
                        case ("TaxeDescription"):
                            {
                                if (string.IsNullOrEmpty(_taxe.Description))
                                {
                                    message = Language.Translate("validation_EnterDescription", 0);
                                }
                                break;
                            }
                        case ("TaxeTaxCode"):
                            {
                                if (string.IsNullOrEmpty(_taxe.TaxCode))
                                {
                                    message = Language.Translate("validateTaxCode", 0);
                                }
                                break;
                            }
                        case ("TaxeTax"):
                            {
                                if (_taxe.Tax < 0)
                                {
                                    message = Language.Translate("validateInsertIVAPercentage", 0);
                                }
                                break;
                            }
                    }
                }
                return message;
            }
        }

        #endregion


        public override bool IsNew
        {
            get
            {
                return _isnew;
            }
            // Lets the base class set the same _isnew flag used for saves, deletes and navigation.
            protected set
            {
                _isnew = value;
            }
        }

        /// <summary>
        /// Objects of any other type are ignored; a matching one is copied in through the Taxe
        /// setter.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is XConfigTaxesBE)
            {
                Taxe = (XConfigTaxesBE)model;
            }
        }
        /// <summary>
        /// True only outside the two listed countries, the opposite of where the exemption rules in
        /// CanSaveTaxes apply.
        /// </summary>
        public bool ShowPT      
        { 
            get
            {
                return SolroMex.ClientCountryCode != PortugalCountryCode && SolroMex.ClientCountryCode != AngolaCountryCode;
            }
        }

        /// <summary>
        /// Reading has side effects: an empty key clears DocumentDescription, and a matching entry
        /// may overwrite it; for example key "K01" matches "K01 Some text", the full entry is
        /// returned and the description becomes "Some text". Requires a loaded record.
        /// </summary>
        public string ExemptionKeyId
        {
            get
            {
                string reason = "";

                foreach (var item in _reasonExemption)
                {
                    if (string.IsNullOrEmpty(_taxe.ExemptionKeyId))
                    {
                        _taxe.DocumentDescription = "";
                        break;
                    }
                    if (item.StartsWith(_taxe.ExemptionKeyId))
                    {
                        reason = item;
                        if (_isEditExemption)
                        {
                            // The description is the entry text from index 4 onward, skipping the
                            // three-character key and the character after it.
                            _taxe.DocumentDescription = reason.Substring(4, reason.Length - 4);
                        }
                        break;
                    }                    
                }

                RaisePropertyChanged("Taxe");
                // After the first read following a load, later reads copy the selected entry text
                // into DocumentDescription.
                _isEditExemption = true;
                return reason;
            }
            // Stores only the first three characters of the chosen entry, so "K01 Some text"
            // becomes "K01"; null or shorter input clears the key, and no change notification is
            // raised.
            set
            {
                if (value?.Length >= 3)
                { 
                    Taxe.ExemptionKeyId = value.Substring(0, 3);
                }
                else
                {
                    Taxe.ExemptionKeyId = "";
                }
                
            }
        }
    }
}
