/*
 * Backs an editor for tax group records, each of which ties together a tax type key, a tax code, a
 * region and a tax, and lets the same view create or edit those four referenced records inline.
 * The tax group goes through the base EntityViewModel flow. TaxGroup or UpdateModel loads a
 * JSON-cloned working copy, and the TaxGroup* wrapper properties edit it. CanSaveTaxGroup and
 * IDataErrorInfo check that all four references are set, and SaveEntity or DeleteEntity hand the
 * copy to XConfigTaxGroupPresenter and then raise RefreshListRequest. Each inline editor keeps its
 * own working copy and an is-new flag, and its Save method writes through its own presenter, then
 * copies the saved key into the tax group. Tax type, tax code and region lists are rebuilt from
 * GlobalVars on each read, while available taxes are cached and reloaded after saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;


namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so that bound fields can show a message while one of the four tax
    /// group references is still missing.
    /// </summary>
    public class XConfigTaxGroupViewModel : EntityViewModel<XConfigTaxGroupBE>, IDataErrorInfo
    {
        /// <summary>
        /// Working copy of the tax group being edited. The TaxGroup setter always replaces it with
        /// a JSON clone, so edits made here stay off the object that was passed in until a save.
        /// </summary>
        XConfigTaxGroupBE _taxGroup;
        /// <summary>
        /// Taxes offered for selection. They are loaded at construction and reloaded after a tax
        /// group save or delete and after an inline tax save, each time followed by a change notice
        /// for Taxes.
        /// </summary>
        List<XConfigTaxesBE> _taxes;

        /// <summary>
        /// Working copy for the inline tax editor. Together with _isNewTax it decides whether
        /// SaveXConfigTaxes inserts or updates.
        /// </summary>
        XConfigTaxesBE _xConfigTaxes;
        /// <summary>
        /// Refilled on every read of ListTaxesCode, so it holds only the list most recently
        /// returned.
        /// </summary>
        List<string> _listTaxesCode;
        List<string> _reasonExemption;


        /// <summary>
        /// True when the tax id was not found or a blank tax was started, so the presenter is told
        /// to insert rather than update.
        /// </summary>
        bool _isNewTax;
        /// <summary>
        /// Working copy for the inline region editor, replaced by a JSON clone whenever Region is
        /// set.
        /// </summary>
        XConfigRegionBE _region;
        List<XConfigCountryBE> _countries;
        /// <summary>
        /// Set by RegionKeyId and NewEntityXConfigRegion. It tells the region presenter whether to
        /// insert or update.
        /// </summary>
        bool _isNewRegion;
        XConfigTaxCodeBE _taxeCode;
        /// <summary>
        /// Set by IDXConfigTaxCode, NewEntityXConfigTaxesCode and FindTaxCode. It is passed to the
        /// tax code presenter's Save.
        /// </summary>
        bool _isNewTaxCode;

        XConfigTaxTypeBE _taxType;
        /// <summary>
        /// Set by KeyIdTaxType and NewEntityXConfigTaxType to choose insert or update for the
        /// working tax type.
        /// </summary>
        bool _isNewTaxType;

        /// <summary>
        /// Evaluated on every read. It is true when the current user may edit or delete tax groups,
        /// and only then does loading a group call CheckModelEdition and EntityIsBeingEdited report
        /// a match.
        /// </summary>
        bool _permission =>
              SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxGroupViewModel)}.edit") ||
              SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxGroupViewModel)}.delete");

        /// <summary>
        /// Whether the current tax group counts as new. SaveEntity uses it to pick the permission
        /// it requires, then recomputes it from the database before saving.
        /// </summary>
        bool _isnew;
        public override string ColumnGenerator { get { return "columnGeneratorStyleWithWidth"; } }

        /// <summary>
        /// Built lazily by Columns and then reused for the lifetime of this object.
        /// </summary>
        ObservableCollection<Column> _columns;

        /// <summary>
        /// One presenter per entity type. The tax group presenter also supplies the available taxes
        /// and the group list, and the others back the inline editors.
        /// </summary>
        XConfigTaxGroupPresenter _presenter = new XConfigTaxGroupPresenter();
        XConfigTaxesPresenter _presenterXConfigTaxes = new XConfigTaxesPresenter();
        RegionsPresenter _presenterXConfigRegion = new RegionsPresenter();
        XConfigTaxesCodePresenter _presenterXConfigTaxesCode = new XConfigTaxesCodePresenter();
        XConfigTaxTypePresenter _presenterTaxType = new XConfigTaxTypePresenter();

        /// <summary>
        /// Loads the taxes, countries and exemption reasons first, so they are in place when
        /// NewEntity puts the editor on an empty new tax group.
        /// </summary>
        public XConfigTaxGroupViewModel()
        {
            //Multiple Views
            AllowMultipleInstances = true;

            _taxes = _presenter.GetAvailableTaxes();
            _countries = GlobalVars.GlobalListCountries;
            // Exemption reason strings are matched later by their leading characters against a
            // tax's ExemptionKeyId; see ReasonExemptionSelected.
            _reasonExemption = new TaxProvider().GetTaxExemptions(true);
            NewEntity(null);
        }

        /// <summary>
        /// Drops every RefreshListRequest subscriber when the object is finalized.
        /// </summary>
        ~XConfigTaxGroupViewModel()
        {
            RefreshListRequest = null;
          
        }

        public XConfigTaxGroupBE TaxGroup
        {
            get { return _taxGroup; }
            set
            {
                // A null assignment is ignored and leaves the current group loaded.
                if (value != null)
                {
                    // Resets the editing flag. For users with edit or delete rights it then checks
                    // whether this group is open elsewhere, using the key
                    // TaxCodeId.TaxTypeKeyId.RegionId; for example, codes 3, "A" and 7 give
                    // "3.A.7". EntityIsBeingEdited builds the same format.
                    IsBeingEdited = false;
                    if (_permission)
                        CheckModelEdition(string.Format("{0}.{1}.{2}", value.TaxCodeId, value.TaxTypeKeyId, value.RegionId));

                    // Round-trips the value through JSON to get a separate object graph, so
                    // unsaved edits never reach the instance held by the list or the caller.
                    _taxGroup = JsonConvert.DeserializeObject<XConfigTaxGroupBE>(JsonConvert.SerializeObject(value));
                    // Any group assigned here is treated as existing. NewEntity sets _isnew back
                    // to true after it assigns its blank group.
                    _isnew = false;

                    // Notifies every wrapper bound to the group before SetModel hands the copy to
                    // the base class.
                    RaisePropertyChanged("TaxGroup");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("TaxGroupTaxTypeKeyId");
                    RaisePropertyChanged("TaxGroupTaxCodeId");
                    RaisePropertyChanged("TaxGroupRegionId");
                    RaisePropertyChanged("TaxGroupTaxId");
                    SetModel(_taxGroup);
                }
            }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        public ObservableCollection<XConfigTaxTypeBE> TypeTaxes
        {
            // Copies the global list on each read, so raising TypeTaxes makes bindings read
            // GlobalVars again.
            get { return new ObservableCollection<XConfigTaxTypeBE>(GlobalVars.GlobalListTaxesTypes); }
        }

        public ObservableCollection<XConfigTaxCodeBE> TaxesCode
        {
            // Copies the global list on each read. SaveEntityXConfigTaxesCode raises TaxesCode to
            // rebind.
            get { return new ObservableCollection<XConfigTaxCodeBE>(GlobalVars.GlobalListTaxesCodes); }
        }

        public ObservableCollection<XConfigRegionBE> Regions
        {
            // Copies the global list on each read. SaveXConfigRegion raises Regions to rebind.
            get { return new ObservableCollection<XConfigRegionBE>(GlobalVars.GlobalListRegions); }
        }

        public List<XConfigTaxesBE> Taxes
        {
            get { return _taxes; }
        }

        /// <summary>
        /// Queries the presenter on every read. SaveEntity and DeleteEntity raise this property so
        /// bindings fetch the list again.
        /// </summary>
        public List<XConfigTaxGroupBE> ListXConfigTaxGroup
        {
            get { return _presenter.GetEntityList(); }
        }


        public ObservableCollection<Column> Columns
        {
            get
            {
                // On first read the columns are built from ModelType with the Visible flag and
                // cached in _columns.
                if (_columns == null)
                {
                    _columns = ModelType.GetColumns(BrowsableFlagTypes.Visible);

                }

                return _columns;
            }
        }

        /// <summary>
        /// Wrapper over the working copy's tax type key. It returns empty when no group is loaded,
        /// and the setter raises its change notice even then.
        /// </summary>
        public string TaxGroupTaxTypeKeyId
        {
            get
            {
                if (_taxGroup != null)
                    return _taxGroup.TaxTypeKeyId;

                return string.Empty;
            }
            set
            {
                if (_taxGroup != null)
                    _taxGroup.TaxTypeKeyId = value;

                RaisePropertyChanged("TaxGroupTaxTypeKeyId");
            }
        }

        /// <summary>
        /// Returns 0 when no group is loaded. CanSaveTaxGroup and Error treat 0 or less as not
        /// chosen, so the default always counts as missing.
        /// </summary>
        public int TaxGroupTaxCodeId
        {
            get
            {
                if (_taxGroup != null)
                    return _taxGroup.TaxCodeId;

                return 0;
            }
            set
            {
                if (_taxGroup != null)
                    _taxGroup.TaxCodeId = value;

                RaisePropertyChanged("TaxGroupTaxCodeId");
            }
        }

        /// <summary>
        /// Returns 0 when no group is loaded. SaveXConfigRegion writes the saved region's Id here.
        /// </summary>
        public int TaxGroupRegionId
        {
            get
            {
                if (_taxGroup != null)
                    return _taxGroup.RegionId;

                return 0;
            }
            set
            {
                if (_taxGroup != null)
                    _taxGroup.RegionId = value;

                RaisePropertyChanged("TaxGroupRegionId");
            }
        }

        /// <summary>
        /// Returns 0 when no group is loaded. SaveXConfigTaxes writes the saved tax's Id here.
        /// </summary>
        public int TaxGroupTaxId
        {
            get
            {
                if (_taxGroup != null)
                    return _taxGroup.TaxId;

                return 0;
            }
            set
            {
                if (_taxGroup != null)
                    _taxGroup.TaxId = value;

                RaisePropertyChanged("TaxGroupTaxId");
            }
        }

        /// <summary>
        /// Checks the new or edit permission, then the four references, and optionally asks for
        /// confirmation. It then decides between insert and update by looking up the Id, and saves
        /// through the presenter.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                // A new group needs the ".new" action permission and an existing one needs
                // ".edit". Without it a warning is shown and nothing is saved.
                if (_isnew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxGroupViewModel)}.new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36532), Language.Translate(36534));
                        return;
                    }

                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxGroupViewModel)}.edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36533), Language.Translate(36535));
                        return;
                    }


                }

                // Shows a warning listing the missing references and stops when any reference is
                // unset.
                if (!CanSaveTaxGroup(true))
                    return;


                bool creatingNew = false;
                var result = MessageResult.None;
                var resultcommand = "";
                // ExtraData carries a command name, and "onClose" marks a save started by closing
                // the view. Any failure while reading it leaves the command empty.
                try
                {
                    if (param != null && param.ExtraData != null)
                        resultcommand = param.ExtraData.ToString();
                }
                catch { }
                // confirmation requested?
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && resultcommand != "onClose")
                    result = MessageDispatcher.Show(Language.Translate(36536), Language.Translate(36537),
                                                                               MessageButton.YesNo,
                                                                               MessageImage.Question);

                // A save started on close always counts as confirmed. Otherwise, for existing
                // groups with AskUpdateConfirmation on, the Yes/No answer above decides.
                if (resultcommand == "onClose")
                    result = MessageResult.Yes;
                // Proceeds for new groups, for a Yes answer, or when the preference is off. A No
                // answer leaves the record unsaved and shows no message.
                if (_isnew || result == MessageResult.Yes ||
                    !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {

                    // The insert-or-update choice is made again from the database. If GetTaxGroup
                    // finds the Id, the group is updated and creatingNew is set; if it does not,
                    // the group is inserted even when it was opened from the list. creatingNew
                    // picks the success message pair below.
                    if (_presenter.GetTaxGroup(_taxGroup.Id) != null)
                    {
                        creatingNew = true;
                        _isnew = false;
                    }
                    else
                    {
                        _isnew = true;
                    }

                    // Base validation runs before the presenter save. If either fails,
                    // OnResponseUnsuccess receives the validation response.
                    var response = Validate(param);
                    if (response.Success && _presenter.Save(_taxGroup, _isnew))
                    {

                        OnResponseSuccess();
                        if (creatingNew)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(36538), Language.Translate(36540));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(36539), Language.Translate(36541));
                        }

                        // After a successful save it reloads the available taxes, passes the model
                        // to the base again and tells bindings to reload the list. It then fires
                        // RefreshListRequest and OnEntitySaved, in that order.
                        _taxes = _presenter.GetAvailableTaxes();
                        RaisePropertyChanged("Taxes");

                        SetModel(_taxGroup);
                        RaisePropertyChanged("ListXConfigTaxGroup");

                        if (RefreshListRequest != null)
                        {
                            RefreshListRequest(this, new EventArgs());
                        }

                        OnEntitySaved(_taxGroup);
                    }
                    else
                    {
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds one message that names every missing reference: an empty TaxTypeKeyId, or a
        /// TaxCodeId, RegionId or TaxId of zero or less. It returns true when no group is loaded.
        /// With showMessage false, as CanExecute calls it, it only reports the result.
        /// </summary>
        bool CanSaveTaxGroup(bool showMessage = true)
        {
            var message = "";

            var countMessage = 0;
            if (_taxGroup != null)
            {

                if (string.IsNullOrEmpty(_taxGroup.TaxTypeKeyId))
                {
                    message = message + Language.Translate(36542);
                    countMessage++;
                }

                if (_taxGroup.TaxCodeId <= 0)
                {
                    message += Language.Translate(36543);
                    countMessage++;
                }

                if (_taxGroup.RegionId <= 0)
                {
                    message += Language.Translate(36544);
                    countMessage++;
                }

                if (_taxGroup.TaxId <= 0)
                {
                    message += Language.Translate(36545);
                    countMessage++;
                }
            }

            if (message != "")
            {
                if (showMessage)
                {
                    // One to three problems go into a short warning. When all four are missing, as
                    // on a blank new group, the longer dialog is used with the message passed
                    // through Message().
                    if (countMessage <= 3)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                            Language.Translate(36546), message);
                    else
                        MessageDispatcher.ViewMessage(Language.Translate(36547), 
                            Language.Translate(36548),
                        Language.Translate(36549), message.Message(), ViewMessageImage.Warning);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns without any change when CanCloseRecord is false. Otherwise it loads a blank
        /// group marked as new.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (!this.CanCloseRecord())
                return;

            try
            {

                XConfigTaxGroupBE newTaxGroup = new XConfigTaxGroupBE()
                {
                };
                // The blank group is assigned through TaxGroup so that the clone, the edit check
                // and SetModel all run. _isnew is set afterwards because that setter marks every
                // group as existing.
                TaxGroup = newTaxGroup;
                _isnew = true;

                RaisePropertyChanged("TaxGroup");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("TaxGroupTaxTypeKeyId");
                RaisePropertyChanged("TaxGroupTaxCodeKeyId");
                RaisePropertyChanged("TaxGroupRegionId");
                RaisePropertyChanged("TaxGroupTaxId");
                SetModel(_taxGroup);

                // Resets the extra-field registries for the blank record.
                NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refuses new groups through CanDeleteTaxGroup. After a successful delete it reloads the
        /// taxes, removes the extra-field registries and asks lists to refresh. The working copy
        /// stays loaded afterwards.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteTaxGroup(true))
                    return;

                if (_presenter.Delete(_taxGroup))
                {
                    _taxes = _presenter.GetAvailableTaxes();
                    RaisePropertyChanged("Taxes");

                    DeleteExtraFieldsRegistries();
                    RaisePropertyChanged("ListXConfigTaxGroup");

                    if (RefreshListRequest != null)
                        RefreshListRequest(this, new EventArgs());
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only a group not yet saved is refused. The warning is shown only when showMessage is
        /// true.
        /// </summary>
        bool CanDeleteTaxGroup( bool showMessage = true)
        {
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                                  Language.Translate(36550),
                                                                  Language.Translate(36551));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Model and BaseModel expose the working copy, not the object originally assigned to
        /// TaxGroup.
        /// </summary>
        public override XConfigTaxGroupBE Model
        {
            get { return _taxGroup; }
        }

        public override PresenterBase<XConfigTaxGroupBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(XConfigTaxGroupBE); }
        }

        public override string Title
        {
            get
            {
                // Passes _isnew, a translated label and a text ending in the group's TaxId to
                // SetTitle; for TaxId 5 that text ends in ": 5". The title is empty when no group
                // is loaded.
                if (_taxGroup!=null)
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(_isnew, Language.Translate(36552), Language.Translate(1053) + ": " + _taxGroup.TaxId);

                return string.Empty;
            }
        }

        /// <summary>
        /// A null parameter and unknown actions are allowed. Save and delete reuse the check
        /// methods without messages, so command enablement follows the same rules as the commands
        /// themselves.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            switch (param.Action)
            {
                case "save": return CanSaveTaxGroup(false);
                case "delete": return CanDeleteTaxGroup(false);
                default: return true;
            }
        }

        /// <summary>
        /// Raised after successful saves and deletes so that listening list views can reload.
        /// </summary>
        public event EventHandler<EventArgs> RefreshListRequest;

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }
        public override object BaseModel
        {
            get { return this.Model; }
        }

        /// <summary>
        /// Compares the given key with this editor's TaxCodeId.TaxTypeKeyId.RegionId key, and
        /// matches only for users with edit or delete rights. A key that is not a string, or any
        /// exception, gives false.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string key = (string)KeyId;
                string keyModel = $"{_taxGroup.TaxCodeId}.{_taxGroup.TaxTypeKeyId}.{_taxGroup.RegionId}";

                return _taxGroup != null && keyModel == key && _permission;
            }
            catch (Exception)
            {
                return false;
            }
        }

        void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Key values in the order TaxCodeId, TaxId, RegionId. With no model loaded it
                // returns a single empty string.
                if (Model != null)
                    return new string[] { Model.TaxCodeId.ToString(), Model.TaxId.ToString(), Model.RegionId.ToString() };
                else
                    return new string[] { "" };
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Used for error reporting in GUI on Main Edit Entity tab
        /// </summary>
        public string Error
        {
            // Reports only the first missing reference, in the order tax type, tax code, region,
            // tax. CanSaveTaxGroup, by contrast, lists all of them.
            get
            {
                string message = string.Empty;

                if (_taxGroup != null)
                {
                    if (string.IsNullOrEmpty(_taxGroup.TaxTypeKeyId))
                    {
                        message = Language.Translate(36553);
                    }
                    else if (_taxGroup.TaxCodeId <= 0)
                    {
                        message = Language.Translate(36554);
                    }
                    else if (_taxGroup.RegionId <= 0)
                    {
                        message = Language.Translate(36555);
                    }
                    else if (_taxGroup.TaxId <= 0)
                    {
                        message = Language.Translate(36556);
                    }
                }

                return message;
            }
        }

        /// <summary>
        /// Maps bound property names to the same per-field checks, and any name not listed returns
        /// no error. The tax code check answers to the name "TaxGroupTaxCodeKeyId".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string message = string.Empty;

                if (_taxGroup != null)
                {
                    switch (columnName)
                    {
                        case "TaxGroupTaxTypeKeyId":
                            if (string.IsNullOrEmpty(_taxGroup.TaxTypeKeyId))
                            {
                                message = Language.Translate(36553);
                            }
                            break;
                        case "TaxGroupTaxCodeKeyId":
                            if (_taxGroup.TaxCodeId <= 0)
                            {
                                message = Language.Translate(36554);
                            }
                            break;
                        case "TaxGroupRegionId":
                            if (_taxGroup.RegionId <= 0)
                            {
                                message = Language.Translate(36555);
                            }
                            break;
                        case "TaxGroupTaxId":
                            if (_taxGroup.TaxId <= 0)
                            {
                                message = Language.Translate(36556);
                            }
                            break;
                    }
                }

                return message;
            }
        }

        #endregion
        /// <summary>
        /// XConfigTaxes
        /// </summary>
        #region XConfigTaxes

        public XConfigTaxesPresenter PresenterXConfigTaxes
        {
            get { return _presenterXConfigTaxes; }
        }

        /// <summary>
        /// Starts the inline tax editor on a new tax with the next suggested id.
        /// </summary>
        public void InitializeXConfigTaxes()
        {
            NewEntityXConfigTaxes();
        }

        public XConfigTaxesBE XConfigTaxes
        {
            get
            {

                return _xConfigTaxes;
            }
            set
            {
                // Stores a JSON clone, then assigns an empty reason through
                // ReasonExemptionSelected. That sets ExemptionKeyId to empty on the clone, so an
                // exemption key loaded with a tax is cleared in the working copy and must be
                // chosen again.
                _xConfigTaxes = JsonConvert.DeserializeObject<XConfigTaxesBE>(JsonConvert.SerializeObject(value));
                ReasonExemptionSelected = "";
                RaisePropertyChanged("IdXConfigTaxes");
                RaisePropertyChanged("XConfigTaxes");
                RaisePropertyChanged("XConfigTaxesDescription");
                RaisePropertyChanged("XConfigTaxesTaxCode");
                RaisePropertyChanged("XConfigTaxesTax");

            }
        }

        public int IdXConfigTaxes
        {
            // Returns 1 when no tax is loaded.
            get
            {
                if (_xConfigTaxes != null)
                    return _xConfigTaxes.Id;

                return 1;
            }
            set
            {
                // Looks the id up. An unknown id starts a new tax that carries only that id and
                // marks it for insert; a known id loads a copy for update.
                XConfigTaxesBE taxe = _presenterXConfigTaxes.GetTaxe(value);
                if (taxe == null)
                {
                    taxe = new XConfigTaxesBE()
                    {
                        Id = value
                    };
                    _isNewTax = true;
                }
                else
                {
                    _isNewTax = false;
                }

                XConfigTaxes = taxe;

                RaisePropertyChanged("IdXConfigTaxes");
                RaisePropertyChanged("XConfigTaxes");
                RaisePropertyChanged("XConfigTaxesDescription");
                RaisePropertyChanged("XConfigTaxesTaxCode");
                RaisePropertyChanged("XConfigTaxesTax");

            }
        }

        public string XConfigTaxesDescription
        {
            get
            {
                // The null test reads through the XConfigTaxes property, while the value and the
                // setter use the field directly; both refer to the same working tax.
                if (XConfigTaxes != null)
                    return _xConfigTaxes.Description;
                return string.Empty;
            }
            set
            {
                if (_xConfigTaxes != null)
                    _xConfigTaxes.Description = value;

                RaisePropertyChanged("XConfigTaxesDescription");
            }
        }

        public string XConfigTaxesTaxCode
        {
            get
            {
                if (XConfigTaxes != null)
                    return _xConfigTaxes.TaxCode;
                return string.Empty;
            }
            set
            {
                if (_xConfigTaxes != null)
                    _xConfigTaxes.TaxCode = value;

                RaisePropertyChanged("XConfigTaxesTaxCode");
            }
        }

        public decimal XConfigTaxesTax
        {
            get
            {
                // Returns 0 when no tax is loaded. CanSaveXConfigTaxes rejects only negative
                // rates, so 0 itself is accepted.
                if (XConfigTaxes != null)
                    return _xConfigTaxes.Tax;

                return 0;
            }
            set
            {
                if (_xConfigTaxes != null)
                    _xConfigTaxes.Tax = value;

                RaisePropertyChanged("XConfigTaxesTax");
            }
        }

        public List<string> ListTaxesCode
        {
            get
            {
                // Rebuilt on each read. "INT" is offered only when ClientCountryCode is not 244.
                _listTaxesCode = SolroMex.ClientCountryCode != 244
                    ? new List<string> { "NOR", "INT", "RED", "ISE", "OUT", "NS" }
                    : new List<string> { "NOR", "RED", "ISE", "OUT", "NS" };

                return _listTaxesCode;
            }
        }

        public List<string> ReasonExemption
        {
            get
            {
                return _reasonExemption;
            }
            set
            {
                _reasonExemption = value;
                RaisePropertyChanged("ReasonExemption");
            }
        }


        /// <summary>
        /// Sets the DocumentDescription that CanSaveXConfigTaxes checks against the rate when
        /// ClientCountryCode is 351. It does nothing when no tax is loaded.
        /// </summary>
        public void setDocumentDescription(string description)
        {
            if (_xConfigTaxes != null)
            {
                _xConfigTaxes.DocumentDescription = description;
                RaisePropertyChanged("XConfigTaxes");
            }
        }


        /// <summary>
        /// Requires the XConfigTaxesViewModel ".new" permission for updates as well as inserts. It
        /// validates, derives TaxType, saves, and then selects the saved tax in the current group.
        /// </summary>
        public bool SaveXConfigTaxes()
        {
            try
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxesViewModel)}.new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36557), Language.Translate(36558));
                    return false;
                }
                if (!CanSaveXConfigTaxes())
                    return false;

                // TaxType is derived rather than edited: it is "NS" when TaxCode is "NS" and "IVA"
                // otherwise.
                _xConfigTaxes.TaxType = "IVA";
                if (_xConfigTaxes.TaxCode == "NS")
                    _xConfigTaxes.TaxType = "NS";

                if (_presenterXConfigTaxes.Save(_xConfigTaxes, _isNewTax))
                {
                    // Reloads the available taxes so the new tax is listed, then points the tax
                    // group at the saved tax id.
                    _taxes = _presenter.GetAvailableTaxes();
                    RaisePropertyChanged("Taxes");
                    TaxGroupTaxId = _xConfigTaxes.Id;
                    RaisePropertyChanged("TaxGroupTaxId");
                    return true;
                }
                else
                {
                    return false;
                }
                    

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Collects every problem in the working tax: an id of 0, an empty description, a negative
        /// rate or an empty tax code. It returns true when no tax is loaded.
        /// </summary>
        bool CanSaveXConfigTaxes()
        {
            var message = string.Empty;
            var countMessage = 0;
            if (_xConfigTaxes != null)
            {

                if (IdXConfigTaxes == 0)
                {
                    message = message + Language.Translate(36559);
                    countMessage++;
                }

                if (string.IsNullOrEmpty(_xConfigTaxes.Description))
                {
                    message = message + Language.Translate(36560);
                    countMessage++;
                }

                if (_xConfigTaxes.Tax < 0)
                {
                    message = message + Language.Translate(36561);
                    countMessage++;
                }

                if (string.IsNullOrEmpty(_xConfigTaxes.TaxCode))
                {
                    message = message + Language.Translate(36562);
                    countMessage++;
                }


                // For ClientCountryCode 351, a zero rate needs both an exemption key and a
                // document description, and a positive rate must have neither. Tax 0 with a key
                // but no description fails, and so does Tax 23 with a description. These two
                // messages are not counted in countMessage.
                if (SolroMex.ClientCountryCode == 351)
                {
                    if (_xConfigTaxes.Tax == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_xConfigTaxes.ExemptionKeyId) ||
                            string.IsNullOrWhiteSpace(_xConfigTaxes.DocumentDescription))
                        {
                            message = message + Language.Translate(42830) + "\n";
                        }

                    }

                    if (_xConfigTaxes.Tax > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(_xConfigTaxes.ExemptionKeyId) ||
                            !string.IsNullOrWhiteSpace(_xConfigTaxes.DocumentDescription))
                        {
                            message = message + Language.Translate(42831) + "\n";
                        }

                    }

                }

            }
            if (!string.IsNullOrWhiteSpace(message))
            {
                // Up to three counted problems give the short warning, and four give the longer
                // dialog. The uncounted country-specific messages never push a case to the longer
                // form.
                if (countMessage <= 3)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, 
                        Language.Translate(36563), message);
                else
                    MessageDispatcher.ViewMessage(Language.Translate(36564), 
                        Language.Translate(36565),
                        Language.Translate(36566), message.Message(), ViewMessageImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a blank tax with the presenter's next suggested id and marks it for insert.
        /// ReasonExemptionSelected is raised so the exemption selector shows empty.
        /// </summary>
        public void NewEntityXConfigTaxes()
        {
            try
            {

                XConfigTaxesBE xConfigTaxes = new XConfigTaxesBE
                {
                    Id = _presenterXConfigTaxes.GetNextSugestedIdTaxe()
                };
                
                XConfigTaxes = xConfigTaxes;
                _isNewTax = true;
                RaisePropertyChanged("IdXConfigTaxes");
                RaisePropertyChanged("XConfigTaxes");
                RaisePropertyChanged("XConfigTaxesDescription");
                RaisePropertyChanged("XConfigTaxesTaxCode");
                RaisePropertyChanged("XConfigTaxesTax");
                RaisePropertyChanged("ReasonExemptionSelected");
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public string ReasonExemptionSelected
        {
            get
            {
                // Returns the first non-empty reason that starts with the tax's ExemptionKeyId.
                // For example, with key "ABC" and reasons "ABC first" and "ABD second", it returns
                // "ABC first". It returns empty when there is no tax, no key or no match.
                string selectedReason = "";

                foreach (var reason in _reasonExemption)
                {
                    if (!string.IsNullOrEmpty(reason) && _xConfigTaxes != null &&
                        !string.IsNullOrWhiteSpace(_xConfigTaxes.ExemptionKeyId) &&
                        reason.StartsWith(_xConfigTaxes.ExemptionKeyId))
                    {
                        selectedReason = reason;
                        break;
                    }
                }

                return selectedReason;
            }
            set
            {
                // Keeps only the first three characters as ExemptionKeyId, so "ABC first" stores
                // "ABC", which the getter then matches again by prefix. Shorter or null values
                // clear the key.
                if (value?.Length >= 3)
                    _xConfigTaxes.ExemptionKeyId = value.Substring(0, 3);
                else
                    _xConfigTaxes.ExemptionKeyId = "";
            }
        }



        #endregion


        /// <summary>
        /// XConfigTaxRegion
        /// </summary>
        #region XConfigTaxRegion
        public RegionsPresenter PresenterXConfigRegion
        {
            get { return _presenterXConfigRegion; }
        }

        /// <summary>
        /// Starts the inline region editor on a blank region marked for insert.
        /// </summary>
        public void InitializeXConfigRegion()
        {   
            NewEntityXConfigRegion();
        }


        public XConfigRegionBE Region
        {
            get
            {
                return _region;
            }
            set {

                // Stores a JSON clone and notifies every region wrapper, so all bound fields show
                // the new copy.
                _region = JsonConvert.DeserializeObject<XConfigRegionBE>(JsonConvert.SerializeObject(value));

                RaisePropertyChanged("Region");
                RaisePropertyChanged("RegionCountryId");
                RaisePropertyChanged("RegionKeyId");
                RaisePropertyChanged("RegionDescription");

            }
        }


        /// <summary>
        /// Returns 0 when no region is loaded. CanSavePaymentMode requires a value above 0.
        /// </summary>
        public int RegionCountryId
        {
            get
            {
                if (_region != null)
                    return _region.CountryId;
                return 0;
            }
            set
            {
                if (_region != null)
                    _region.CountryId = value;

                RaisePropertyChanged("RegionCountryId");
            }
        }

        public string RegionKeyId
        {
            get
            {
                if (_region != null)
                    return _region.KeyId;
                return string.Empty;
            }
            set
            {
                // Looks the region up by KeyId. A match loads a copy for update. With no match, a
                // new region holding only the key is created for insert, which discards any
                // country and description entered before the key.
                XConfigRegionBE region = _presenterXConfigRegion.GetRegionByKeyId(value);
                if (region == null)
                {
                    region = new XConfigRegionBE()
                    {
                        KeyId = value
                    };
                    _isNewRegion = true;
                }
                else
                {
                    _isNewRegion = false;
                }

                Region = region;
            }
        }

        public string RegionDescription
        {
            get
            {
                if (_region != null)
                    return _region.Description;
                return string.Empty;
            }
            set
            {
                if (_region != null)
                    _region.Description = value;

                RaisePropertyChanged("RegionDescription");
            }
        }

        /// <summary>
        /// Set once from GlobalVars in the constructor.
        /// </summary>
        public List<XConfigCountryBE> Countries
        {
            get
            {
                return _countries;
            }
        }

        

        /// <summary>
        /// Requires the RegionsViewModel ".new" permission and validates with CanSavePaymentMode.
        /// On success it sets the tax group's RegionId to _region.Id as read after the save.
        /// </summary>
        public bool SaveXConfigRegion()
        {
            try
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(RegionsViewModel)}.new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36567), Language.Translate(36568));
                    return false;
                }

                if (!CanSavePaymentMode())
                    return false;

                if (_presenterXConfigRegion.Save(_region, _isNewRegion))
                {
                    // Raising Regions makes bindings copy the global region list again.
                    RaisePropertyChanged("Regions");
                    TaxGroupRegionId = _region.Id;
                    RaisePropertyChanged("TaxGroupRegionId");
                    return true;
                }
                else
                {
                    return false;
                }
                    

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks the working region for a key, a country above 0 and a description. Each problem
        /// appends a message, and any problem stops the save with one warning. It returns true when
        /// no region is loaded.
        /// </summary>
        bool CanSavePaymentMode()
        {
            var message = "";

            if (Region != null)
            {

                if (string.IsNullOrEmpty(Region.KeyId))
                {
                    message = message + Language.Translate(36569);
                }

                if (Region.CountryId <= 0)
                {
                    message = message + Language.Translate(36570);
                }

                if (string.IsNullOrEmpty(Region.Description))
                {
                    message = message + Language.Translate(36571);
                }

            }

            if (message != "")
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36572), message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns a blank region through Region so the clone and notices run, then marks it for
        /// insert.
        /// </summary>
        public void NewEntityXConfigRegion()
        {
            try
            {

                XConfigRegionBE xConfigRegion = new XConfigRegionBE
                {
                };
                Region = xConfigRegion;
                _isNewRegion = true;
                RaisePropertyChanged("Region");
                RaisePropertyChanged("RegionCountryId");
                RaisePropertyChanged("RegionKeyId");
                RaisePropertyChanged("RegionDescription");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion

        /// <summary>
        /// XConfigTaxesCode
        /// </summary>
        #region XConfigTaxesCode
        public XConfigTaxesCodePresenter PresenterXConfigTaxesCode
        {
            get { return _presenterXConfigTaxesCode; }
        }

        /// <summary>
        /// Starts the inline tax code editor on a new code with the next suggested id.
        /// </summary>
        public void InitializeXConfigTaxesCode()
        {
            NewEntityXConfigTaxesCode();
        }

        public XConfigTaxCodeBE TaxeCode
        {
            get
            {
                return _taxeCode;
            }

            set
            {
                // Unlike the other inline editors, loading a tax code resets IsBeingEdited and,
                // when Permission.Any holds, runs CheckModelEdition with the code's Id before the
                // JSON clone is stored.
                IsBeingEdited = false;
                if (Permission.Any)
                    CheckModelEdition(value.Id);
                _taxeCode = JsonConvert.DeserializeObject<XConfigTaxCodeBE>(JsonConvert.SerializeObject(value));

                RaisePropertyChanged("IDXConfigTaxCode");
                RaisePropertyChanged("TaxeCode");
                RaisePropertyChanged("TaxeCodeDescription");

            }
        }

        public string TaxeCodeDescription
        {
            get
            {
                if (_taxeCode != null)
                    return _taxeCode.Description;
                return string.Empty;
            }
            set
            {
                if (_taxeCode != null)
                    _taxeCode.Description = value;

                RaisePropertyChanged("TaxeCodeDescription");
            }
        }


        public int IDXConfigTaxCode
        {
            // Returns 1 when no tax code is loaded.
            get
            {
                if (_taxeCode != null)
                    return _taxeCode.Id;

                return 1;
            }
            set
            {
                // Looks the id up. An unknown id starts a new code that carries only that id,
                // marked for insert; a known id loads a copy for update.
                XConfigTaxCodeBE xConfigTaxCode = _presenterXConfigTaxesCode.GetTaxeCode(value);
                if (xConfigTaxCode == null)
                {
                    xConfigTaxCode = new XConfigTaxCodeBE()
                    {
                        Id = value
                    };
                    _isNewTaxCode = true;
                }
                else
                {
                    _isNewTaxCode = false;
                }

                TaxeCode = xConfigTaxCode;
            }
        }

        /// <summary>
        /// Requires the XConfigTaxesCodeViewModel ".new" permission. On success it refreshes the
        /// code list binding and sets the tax group's TaxCodeId to the saved code's Id.
        /// </summary>
        public bool SaveEntityXConfigTaxesCode()
        {
            try
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxesCodeViewModel)}.new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36573), Language.Translate(36574));
                    return false;
                }

                if (!CanSaveTaxesCode())
                    return false;

                if (_presenterXConfigTaxesCode.Save(_taxeCode, _isNewTaxCode))
                {
                    RaisePropertyChanged("TaxesCode");
                    TaxGroupTaxCodeId = _taxeCode.Id;
                    RaisePropertyChanged("TaxGroupTaxCodeId");

                    return true;
                }
                else
                {
                    return false;
                }
                    

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fails when the code's Id is 0 or less or its description is empty, showing one combined
        /// warning. It returns true when no code is loaded.
        /// </summary>
        bool CanSaveTaxesCode()
        {
            var message = "";

            if (_taxeCode != null)
            {

                if (_taxeCode.Id <= 0)
                {
                    message = message + Language.Translate(36575);
                }

                if (string.IsNullOrEmpty(_taxeCode.Description))
                {
                    message = message + Language.Translate(36576);
                }

            }

            if (message != "")
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36577), message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a blank code with the presenter's next suggested id and marks it for insert.
        /// </summary>
        public void NewEntityXConfigTaxesCode()
        {
            try
            {

                XConfigTaxCodeBE taxeCode = new XConfigTaxCodeBE
                {
                    Id = _presenterXConfigTaxesCode.GetNextSugestedIdTaxeCode()
                };
                TaxeCode = taxeCode;
                _isNewTaxCode = true;
                RaisePropertyChanged("IDXConfigTaxCode");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Searches tax codes with the given text through the shared Search helper. A found code is
        /// loaded as an existing one to update, and a null result leaves the editor unchanged.
        /// </summary>
        public void FindTaxCode(string searchString)
        {
            
            // Find tax code
            var taxCode = Utils.Search.FindEntity(_presenterXConfigTaxesCode, null, searchString);

            if (taxCode != null)
            {
                TaxeCode = taxCode;
                _isNewTaxCode = false;
            }
        }

        #endregion

        /// <summary>
        /// XConfigTaxType
        /// </summary>
        #region XConfigTaxType

        public XConfigTaxTypePresenter PresenterTaxType
        {
            get { return _presenterTaxType; }
        }

        /// <summary>
        /// Starts the inline tax type editor on a blank type with no key.
        /// </summary>
        public void InitializeXConfigTaxType()
        {
            NewEntityXConfigTaxType();
        }

        public XConfigTaxTypeBE TaxType
        {
            get
            {
                return _taxType;
            }
            set
            {
                // Stores a JSON clone and notifies TaxType and KeyIdTaxType.
                _taxType = JsonConvert.DeserializeObject<XConfigTaxTypeBE>(JsonConvert.SerializeObject(value));
                RaisePropertyChanged("TaxType");
                RaisePropertyChanged("KeyIdTaxType");

            }
        }

        public string KeyIdTaxType
        {
            get
            {
                // Returns "1" when no tax type is loaded.
                if (_taxType != null)
                    return _taxType.KeyId;

                return "1";
            }
            set
            {
                // Looks the key up. An unknown key starts a new type that carries only that key,
                // marked for insert; a known key loads a copy for update.
                XConfigTaxTypeBE xConfigTaxType = _presenterTaxType.Get(value);
                if (xConfigTaxType == null)
                {
                    xConfigTaxType = new XConfigTaxTypeBE()
                    {
                        KeyId = value
                    };
                    _isNewTaxType = true;
                }
                else
                {
                    _isNewTaxType = false;
                }

                TaxType = xConfigTaxType;
            }
        }

        /// <summary>
        /// Checked against the tax group's own ".new" permission and its messages. On success it
        /// refreshes the type list binding and copies the saved KeyId into the group's
        /// TaxTypeKeyId.
        /// </summary>
        public bool SaveEntityXConfigTaxType()
        {
            try
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission($"{nameof(XConfigTaxGroupViewModel)}.new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36532), Language.Translate(36534));
                    return false;
                }

                if (!CanSaveTaxType())
                    return false;

                if (_presenterTaxType.Save(_taxType, _isNewTaxType))
                {

                    RaisePropertyChanged("TypeTaxes");
                    TaxGroupTaxTypeKeyId = _taxType.KeyId;
                    RaisePropertyChanged("TaxGroupTaxTypeKeyId");

                    return true;
                }
                else
                {
                    return false;
                }
                    

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fails when the key or the description is empty, showing one combined warning. It returns
        /// true when no type is loaded.
        /// </summary>
        bool CanSaveTaxType()
        {
            var message = "";

            if (_taxType != null)
            {

                if (string.IsNullOrEmpty(_taxType.KeyId))
                {
                    message = message + Language.Translate(36578);
                }

                if (string.IsNullOrEmpty(_taxType.Description))
                {
                    message = message + Language.Translate(36579);
                }

            }

            if (message != "")
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36580), message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns a blank tax type through TaxType and marks it for insert. Unlike taxes and tax
        /// codes, no suggested key is filled in.
        /// </summary>
        public void NewEntityXConfigTaxType()
        {
            try
            {

                XConfigTaxTypeBE xConfigTaxType = new XConfigTaxTypeBE
                {
                };
                TaxType = xConfigTaxType;
                _isNewTaxType = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


        /// <summary>
        /// Backed by the same _isnew flag that SaveEntity, CanDeleteTaxGroup and Title read.
        /// </summary>
        public override bool IsNew { get => _isnew; protected set => _isnew = value; }

        /// <summary>
        ///  This method updates child view model models
        /// </summary>
        /// <param name="model"></param>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Only tax group models are applied, and they go through the TaxGroup setter so the
            // clone and edit check happen. Any other model type is ignored.
            if (model is XConfigTaxGroupBE)
                TaxGroup = (XConfigTaxGroupBE)model;
        }

        public bool ShowPT
        {
            get
            {
                // True unless ClientCountryCode is 351 or 244.
                return SolroMex.ClientCountryCode != 351 && SolroMex.ClientCountryCode != 244;
            }
        }

       
    }
}
