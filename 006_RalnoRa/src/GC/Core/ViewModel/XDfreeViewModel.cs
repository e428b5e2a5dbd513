/*
 * Edits records of the free tables XDfree01, XDfree02 and XDfree03, with the entity subtype chosen
 * from the table id given at construction. The view model holds one working copy in _xdfree. The
 * XDfree setter copies a record into it, and save, new, delete and navigation all act on that copy
 * through the XDfreePresenter, which stores records and maps them to positions. _isnew drives the
 * key setter, save and navigation, and the XDfree setter clears it, so callers that must keep it
 * save it and restore it around the assignment. A private locator fills vehicle data from a web
 * page, and the three subclasses fix the table id.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Base for the per-table view models below; the table id decides the entity subtype, the
    /// extra-field settings and the title.
    /// </summary>
    public class XDfreeViewModel : EntityViewModel<XDfreeBE>
    {
        /// <summary>
        /// Set by UpdateModel after the XDfree assignment; while true, the key setter edits the
        /// current record instead of loading or creating another.
        /// </summary>
        private bool _isModel;
        private string _tableId;
        /// <summary>
        /// Last character of the table id, "2" for "XDfree02", used in the fallback title.
        /// </summary>
        private string _freeTableIndex;
        private XDfreeBE _xdfree;
        private XDfreePresenter _presenter;
        private bool _isnew;
        /// <summary>
        /// Position of the shown record in the presenter's list; navigation moves it between 0 and
        /// LastXDfreeIndex.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Filled only when Title is read, then used in the delete error message.
        /// </summary>
        private string _nameTable;

        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";


        /// <summary>
        /// A record with no KeyId yields a single empty string rather than null.
        /// </summary>
        public override string[] EntityKeysValues => new[] { _xdfree.KeyId ?? string.Empty };

        public XDfreeViewModel()
            : this(false, "XDfree01")
        {
        }

        public XDfreeViewModel(string tableId)
            : this(false, tableId)
        {
        }

        public XDfreeViewModel(bool forEntityList)
            : this(forEntityList, "XDfree01")
        {
        }

        public XDfreeViewModel(bool forEntityList, string tableId)
            : this(forEntityList, tableId, null)
        {
        }

        /// <summary>
        /// Every other constructor ends here. A passed presenter must be an XDfreePresenter or the
        /// cast throws; without one, a new presenter is built for the table id.
        /// </summary>
        public XDfreeViewModel(bool forEntityList, string tableId, object presenter)
        {
            this.SupportsNavigation = true;
            SupportsDigitalArchive = true;

            this.ForEntityList = forEntityList;

            this._tableId = tableId;

            if (presenter == null)
            {
                this._presenter = new XDfreePresenter(this._tableId);
            }
            else
            {
                this._presenter = (XDfreePresenter)presenter;
            }

            // Takes the last character of the table id, so "XDfree03" gives "3"; an empty id makes
            // Substring throw.
            this._freeTableIndex = this._tableId.Substring(_tableId.Length - 1, 1);

            this._xdfree = XDfreeBE.CreateNew(this._tableId);

            // Extra-field settings load only for these three exact runtime types; any other
            // subtype gets none.
            if (_xdfree.GetType() == typeof(XDfree01))
            {
                EntityExtraFieldHelper.LoadSettings<XDfree01>(this);
            }
            else if (_xdfree.GetType() == typeof(XDfree02))
            {
                EntityExtraFieldHelper.LoadSettings<XDfree02>(this);
            }
            else if (_xdfree.GetType() == typeof(XDfree03))
            {
                EntityExtraFieldHelper.LoadSettings<XDfree03>(this);
            }

            AllowMultipleInstances = false;
            AllowEntityReports = true;
            SupportsDigitalArchive = true;
            // List instances skip the menu and Initialize, so only an editor view gets reports and
            // the vehicle search.
            if (!forEntityList)
            {
                CreateReportsMenu();
                this.Initialize(this);
            }
        }

        public override bool CanReceivePresenter => true;

        private void CreateReportsMenu()
        {
            var reportsGroup = new MenuGroup("ReportsGroup", Language.Translate(31463));
            reportsGroup.Items.Add(CreateMenuButton("IssuedSales", Language.Translate(37321), new CommandParameter(typeof(XDFreeIssuedSalesReport))
            {
                ExtraData = EDocumentType.None
            }, "16x16/report_open.png", "32x32/report_open.png", ShowReportView));
            reportsGroup.Items.Add(CreateMenuButton("IssuedSalesDetails", Language.Translate(37322), new CommandParameter(typeof(XDFreeDetailSalesReport))
            {
                ExtraData = EDocumentType.None
            }, "16x16/report_open.png", "32x32/report_open.png", ShowReportView));

            // The vehicle search group appears only for the auto repair business area, for table
            // 01 records, and when a locator is already set at this point; it is added to the
            // first menu group before the reports group.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == (int)BusinessArea.AutoRepair &&
                _xdfree.GetType() == typeof(XDfree01) && Vehicle.Locator != null)
            {
                var automaticSearch = new MenuGroup("AutoSearch", "");
                automaticSearch.Items.Add(CreateMenuButton("searchVehicle", Language.Translate(42832), new CommandParameter("searchVehicle"),
                    "16x16/globe_browse.png", "32x32/globe_browse.png", SearchVehicleOnline));
                Menu.Items[0].Items.Add(automaticSearch);
            }

            Menu.Items[0].Items.Add(reportsGroup);
        }

        public string TableId => _tableId;

        public XDfreeBE XDfree
        {
            get => this._xdfree;
            set
            {
                try
                {
                    // Null starts a new record through NewEntity, which first asks CanCloseRecord.
                    if (value == null)
                    {
                        this.NewEntity(null);
                    }
                    else
                    {
                        IsBeingEdited = false;
                        CheckModelEdition(value.KeyId);

                        // A JSON round trip with the runtime type gives a separate object of the
                        // same subtype, so later edits do not touch the instance passed in.
                        this._xdfree = (XDfreeBE)Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(value), value.GetType());

                        // The position is looked up for the copy, so navigation continues from the
                        // loaded record.
                        _currentIndex = this._presenter.GetXDfreeIndex(this._xdfree);
                        // Any record assigned here is treated as stored; callers loading an
                        // unsaved record restore the flag afterwards, as the key setter and
                        // SearchVehicleOnline do.
                        this.IsNew = false;
                        SetModel(this._xdfree);
                        // Keeps the key as loaded so SaveEntity can tell whether the user changed
                        // it.
                        PreviousKeyId = _xdfree.KeyId;

                        RaisePropertyChanged(nameof(XDfree));
                        RaisePropertyChanged(nameof(XDfreeId));
                        RaisePropertyChanged(nameof(this.XDfreeKeyId));
                        RaisePropertyChanged(nameof(this.XDfreeName));
                        RaisePropertyChanged(nameof(Title));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// An Id of 0 shows as no value.
        /// </summary>
        public int? XDfreeId => _xdfree.Id == 0 ? (int?)null : _xdfree.Id;

        public string XDfreeKeyId
        {
            get => this._xdfree?.KeyId;
            set
            {
                // Typing a key looks it up first. For an unknown key, a new record keeps its data
                // and only takes the key; otherwise a fresh record with that key is created and
                // loaded unless the view is bound to a model, and IsNew becomes true. For a known
                // key, IsNew becomes false.
                var xdFree = _presenter.GetEntity(value);

                if (xdFree == null)
                {
                    if (IsNew && _xdfree != null)
                    {
                        this._xdfree.KeyId = value;
                        RaisePropertyChanged(nameof(XDfreeKeyId));
                    }
                    else
                    {
                        xdFree = XDfreeBE.CreateNew(this._tableId);

                        xdFree.KeyId = value;
                        if (!_isModel)
                            XDfree = xdFree;
                    }

                    IsNew = true;
                }
                else
                {
                    IsNew = false;
                }

                // Second pass: when bound to a model and new, it renames the current record;
                // otherwise it loads the found or fresh record. The XDfree setter clears IsNew, so
                // the value is kept and restored. For example, an unknown key on a saved record
                // ends with a fresh record and IsNew true.
                if (_isModel && _isnew)
                {
                    this._xdfree.KeyId = value;
                    RaisePropertyChanged(nameof(XDfreeKeyId));
                }
                else if (xdFree != null)
                {
                    var isNew = _isnew;
                    XDfree = xdFree;
                    IsNew = isNew;
                }
            }
        }

        public string XDfreeName
        {
            get => this._xdfree.Name;
            set => this._xdfree.Name = value;
        }

        public override Type ModelKeyType => typeof(string);

        /// <summary>
        /// With no record, the key string is empty.
        /// </summary>
        public override string ModelKeyString => _xdfree != null ? _xdfree.KeyId : string.Empty;

        public string PreviousKeyId { get; set; }

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                // The permission checked is XDfreeViewModel.new or XDfreeViewModel.edit, depending
                // on _isnew; a refusal shows an error and stops.
                if (this._isnew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(nameof(XDfreeViewModel) + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(34054), Language.Translate(34055));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(nameof(XDfreeViewModel) + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(34054), Language.Translate(34055));
                        return;
                    }
                }

                // A missing key or name shows the missing fields and stops.
                if (!CanSaveXDfree())
                { return; }

                MessageResult messageResult = MessageResult.Yes;
                string notify = string.Empty;

                // ExtraData "onClose" marks a save triggered while closing; a failure reading it
                // is ignored and leaves notify empty.
                try
                {
                    if (param != null && param.ExtraData != null)
                        notify = param.ExtraData.ToString();
                }
                catch { }

                // Only edits of stored records ask for confirmation, and only when the user
                // preference asks for it and the save does not come from closing.
                if (!this._isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && notify != "onClose")
                {
                    messageResult = MessageDispatcher.Show(Language.Translate(34056), Language.Translate(34057), MessageButton.YesNo, MessageImage.Question);
                }

                if (notify == "onClose")
                {
                    messageResult = MessageResult.Yes;
                }

                // Goes on for new records, for a Yes answer, or when confirmations are off; a No
                // to the prompt ends the save with no message.
                if (this._isnew || messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    var response = this.Validate(param);
                    bool hasChangePrimaryKeyId = false;

                    // A changed key on a stored record needs its own confirmation, and No ends the
                    // save. When the provider reports PreviousKeyId as existing, an error is
                    // appended to the validation response.
                    if (PreviousKeyId != this._xdfree.KeyId && !this._isnew)
                    {
                        if (MessageDispatcher.Show(Language.Translate(40774), Language.Translate(32275),
                                MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
                        {
                            return;
                        }

                        if (_presenter.Provider.Exists(PreviousKeyId))
                        {
                            response.AppendError(Language.Translate(40775));
                        }

                        hasChangePrimaryKeyId = true;
                    }

                    if (response.Success)
                    {
                        string tempKeyId = string.Empty;

                        // The presenter gets the record under its old key with the new key in
                        // tempKeyId, which stays empty when the key did not change.
                        if (hasChangePrimaryKeyId)
                        {
                            tempKeyId = this._xdfree.KeyId;
                            this._xdfree.KeyId = PreviousKeyId;
                        }

                        response.Success = this._presenter.Save(this._xdfree, this._isnew, tempKeyId);
                    }

                    if (response.Success)
                    {
                        OnResponseSuccess();

                        // A new record is read again by KeyId so the view model holds the stored
                        // copy, and XDfreeId is raised for it.
                        if (this._isnew)
                        {
                            this._xdfree = _presenter.GetEntity(this._xdfree.KeyId);
                            RaisePropertyChanged(nameof(XDfreeId));
                            MessageDispatcher.ViewMessage(Language.Translate(34058), Language.Translate(34059));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(34058), Language.Translate(34060));
                        }

                        // Captured before IsNew is cleared so OnSaved can tell a creation from an
                        // update.
                        var wasNew = this._isnew;
                        this.IsNew = false;
                        SetModel(this._xdfree);
                        RaiseRefreshData();
                        OnEntitySaved(_xdfree);

                        OnSaved(this._xdfree, wasNew);

                        RaisePropertyChanged(nameof(Title));
                        RaisePropertyChanged(nameof(XDfreeId));
                    }
                    else
                    {
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the save shows an error with its message instead of
                // propagating.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(34061), Language.Translate(34062) + ex.Message);
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            // CanCloseRecord can cancel, which keeps the current record.
            if (!this.CanCloseRecord()) return;

            try
            {
                this._xdfree = XDfreeBE.CreateNew(this._tableId);

                this.IsNew = true;
                // The fresh record's own key becomes PreviousKeyId, so the key-change check in
                // SaveEntity starts from it.
                PreviousKeyId = _xdfree.KeyId;
                RaisePropertyChanged(nameof(XDfreeId));
                RaisePropertyChanged(nameof(XDfreeKeyId));
                RaisePropertyChanged(nameof(XDfreeName));
                RaisePropertyChanged(nameof(Model));
                RaisePropertyChanged(nameof(Title));
                SetModel(this._xdfree);

                //Registar extra campos
                NewExtraFieldsRegistries();

                OnCreate(_xdfree);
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
                // New, unsaved records cannot be deleted.
                if (!this.CanDeleteXDfree())
                { return; }

                var response = ValidateDeletion();

                if (!response.Success)
                {
                    OnResponseUnsuccess(response);
                    return;
                }

                // Extra-field entries are removed, events raised and the model cleared only after
                // the presenter reports success; then the list refreshes and the view closes. A
                // false result changes nothing.
                if (this._presenter.Delete(this._xdfree))
                {
                    DeleteExtraFieldsRegistries();
                    OnDelete(_xdfree);
                    SetModel(null);
                    RaiseRefreshData();
                    this.CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override XDfreeBE Model => this._xdfree;

        public override PresenterBase<XDfreeBE> Presenter => this._presenter;

        public override Type ModelType
        {
            get
            {
                if (_xdfree == null)
                    return null;

                // The is tests also match types derived from the three subtypes and report the
                // subtype; anything else reports its own runtime type.
                if (_xdfree is XDfree01)
                    return typeof(XDfree01);
                if (_xdfree is XDfree02)
                    return typeof(XDfree02);
                if (_xdfree is XDfree03)
                    return typeof(XDfree03);

                return _xdfree.GetType();
            }
        }

        public override string Title
        {
            get
            {
                if (_xdfree != null)
                {
                    // Each subtype takes its table name from the global configuration, stores it
                    // in _nameTable, and passes _isnew with the new-record text and the
                    // name-plus-record text to SetTitle.
                    if (_xdfree.GetType() == typeof(XDfree01))
                    {
                        _nameTable = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1;
                        return Utils.Utils.SetTitle(
                            _isnew,
                            Language.Translate(34063) + GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1,
                            GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1 + ": " + _xdfree.Name);
                    }

                    if (_xdfree.GetType() == typeof(XDfree02))
                    {
                        _nameTable = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2;
                        return Utils.Utils.SetTitle(
                            _isnew,
                            Language.Translate(34063) + GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2,
                            GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2 + ": " + _xdfree.Name);
                    }

                    if (_xdfree.GetType() == typeof(XDfree03))
                    {
                        _nameTable = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3;
                        return Utils.Utils.SetTitle(
                            _isnew,
                            Language.Translate(34063) + GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3,
                            GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3 + ": " + _xdfree.Name);
                    }
                }
                else
                    return string.Empty;

                // Reached only for a record of another type; with table id "XDfree02", "2" is
                // appended to the translated text.
                return Language.Translate(34064) + _freeTableIndex;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            // Save and delete use the checks without messages. Navigation is always allowed for a
            // new record, since next and previous then jump to the first or last. Otherwise, with
            // LastXDfreeIndex 4 and the record at 4, next and last are off while previous and
            // first are on.
            switch (param.Action)
            {
                case "save": return CanSaveXDfree(false);
                case "delete": return CanDeleteXDfree(false);
                case "next": return (this._currentIndex < this._presenter.LastXDfreeIndex && this._presenter.LastXDfreeIndex >= 0) || this._isnew;
                case "previous": return (this._currentIndex > 0 && this._presenter.LastXDfreeIndex >= 0) || this._isnew;
                case "first": return (this._currentIndex > 0 && this._presenter.LastXDfreeIndex >= 0) || this._isnew;
                case "last": return (this._currentIndex < this._presenter.LastXDfreeIndex && this._presenter.LastXDfreeIndex >= 0) || this._isnew;
                default: return true;
            }
        }

        protected override void NavigateFirst()
        {
            // Moves only when LastXDfreeIndex is zero or more; the XDfree setter then recomputes
            // _currentIndex from the loaded record.
            if (this._presenter.LastXDfreeIndex >= 0)
            {
                this._currentIndex = 0;
                this.XDfree = this._presenter.GetXDfreeByIndex(0);
            }
        }

        protected override void NavigatePrevious()
        {
            // From a new record, previous goes to the last stored record, just as next goes to the
            // first.
            if (this._isnew)
            {
                this.NavigateLast();
                return;
            }

            if (this._currentIndex > 0)
            {
                this._currentIndex--;
                this.XDfree = this._presenter.GetXDfreeByIndex(this._currentIndex);
            }
        }

        protected override void NavigateNext()
        {
            if (this._isnew)
            {
                this.NavigateFirst();
                return;
            }

            // At the last position nothing changes.
            if (this._currentIndex < this._presenter.LastXDfreeIndex)
            {
                this._currentIndex++;
                this.XDfree = this._presenter.GetXDfreeByIndex(this._currentIndex);
            }
        }

        protected override void NavigateLast()
        {
            var lastIndex = this._presenter.LastXDfreeIndex;

            if (this._presenter.LastXDfreeIndex >= 0)
            {
                this._currentIndex = lastIndex;
                this.XDfree = this._presenter.GetXDfreeByIndex(lastIndex);
            }
        }

        public override PresenterBase BasePresenter => this._presenter;

        public override object BaseModel => this._xdfree;

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        private bool CanDeleteXDfree(bool showMessage = true)
        {
            // CanExecute passes showMessage false so that button state checks stay silent.
            if (_isnew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(34065), _nameTable + Language.Translate(34066));
                }

                return false;
            }

            return true;
        }

        private bool CanSaveXDfree(bool showMessage = true)
        {
            // Collects the translated names of empty fields into one string, and an empty result
            // allows the save; an empty PreviousKeyId also counts as a missing key.
            string missingFields = "";
            if (string.IsNullOrEmpty(this.PreviousKeyId))
                missingFields += Language.Translate(34067);
            if (string.IsNullOrEmpty(this._xdfree.KeyId))
                missingFields += Language.Translate(34067);
            if (string.IsNullOrEmpty(this._xdfree.Name))
                missingFields += Language.Translate(34068);

            if (missingFields != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(34069), missingFields);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// With no model, the binding key is one empty string.
        /// </summary>
        public override string[] BindingEntityKeysValues => Model != null ? new[] { Model.KeyId } : new[] { "" };

        public override bool IsNew
        {
            get { return _isnew; }
            // Raises a change notice; code that writes _isnew directly, as SearchVehicleOnline
            // does, sends none.
            protected set
            {
                _isnew = value;
                RaisePropertyChanged(nameof(IsNew));
            }
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Models that are not XDfreeBE are ignored. _isModel changes only after the XDfree
            // setter has run, so the load itself still sees the previous flag.
            if (model is XDfreeBE)
            {
                XDfree = (XDfreeBE)model;
                _isModel = isEntityModel;
            }
        }

        private void ShowReportView(CommandParameter Param)
        {
            // Parameter1 holds the report type; without it a message is shown.
            if (Param.Parameter1 == null)
            {
                MessageDispatcher.Show(Language.Translate(32287));
            }
            else
            {
                var viewFactory = Services.ViewFactoryService.GetService<ReportViewModel>();

                if (viewFactory != null)
                {
                    ReportViewModel vm = null;

                    // The two sales reports also get the document type from ExtraData and the
                    // table id; other reports get only their type.
                    if (Param.Parameter1 == typeof(XDFreeIssuedSalesReport) || Param.Parameter1 == typeof(XDFreeDetailSalesReport))
                        vm = new ReportViewModel(Param.Parameter1, (EDocumentType)Param.ExtraData, _tableId);
                    else
                        vm = new ReportViewModel(Param.Parameter1);

                    var report = (ReportBase)vm.BaseModel;
                    report.BindingObject = _xdfree;

                    // Links the report's BindingObject to XDfree so that a later record change
                    // reaches the report.
                    LinkTo(vm, nameof(XDfree), nameof(report.BindingObject), false);

                    var rpf = new ReportParameterFactory(report, this);

                    // Reports with declared parameters get those created; the rest get dynamic
                    // parameters.
                    if (report.HasParameters())
                    {
                        rpf.CreateParameters();
                    }
                    else
                    {
                        rpf.CreateDynamicParameters();
                    }

                    // A new view opens when both the report and the user allow multiple views, or
                    // when no view with this id exists; otherwise the existing view is shown.
                    if ((vm.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) ||
                        !viewFactory.ViewManager.ViewExists(vm.ViewId))
                    {
                        viewFactory.CreateOrAppendView(vm).Show();
                    }
                    else
                    {
                        viewFactory.ViewManager.ShowView(vm.ViewId, null);
                    }

                    // Reports that do not generate on their own are refreshed once here.
                    if (!report.AutoGenerate)
                    {
                        vm.Refresh(null);
                    }
                }
            }
        }

        private void SearchVehicleOnline(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired == true)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290),
                    SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), Language.Translate(42835));
                return;
            }

            // Extra-field values are pushed into the record first, so the indexer below reads the
            // value currently entered.
            UpdateExtraFieldsValues();
            // A locator is created on first use when none is set.
            if (Vehicle.Locator == null)
                Vehicle.Locator = new VehicleLocator();

            var matriculaObj = _xdfree["BaseInfo.Matricula"];
            // A missing or blank plate ends with an error before any request.
            if (matriculaObj == null || string.IsNullOrWhiteSpace(matriculaObj.ToString()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), Language.Translate(42836));
                return;
            }
            // The cast needs a table 01 record, and the menu that calls this is only created for
            // XDfree01.
            var vehicle = new Vehicle((XDfree01)_xdfree);

            // On success the record is loaded again through UpdateModel to refresh the bindings;
            // that clears IsNew and _isModel, so _isnew is put back directly.
            if (Vehicle.Locator.FillVehicleInfo(vehicle))
            {
                var isNew = _isnew;
                UpdateModel(_xdfree, false);
                _isnew = isNew;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290),
                    Language.Translate(42837, vehicle.LicensePlate));
            }
        }

        public override bool AllowEntityModel => true;

        #region Classes

        /// <summary>
        /// Looks up a plate by posting it as form data to a fixed page and copying labelled lines
        /// from the returned HTML into the Vehicle.
        /// </summary>
        private class VehicleLocator : IVehicleLocator
        {
            [Obsolete]
            public bool FillVehicleInfo(Vehicle car)
            {
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(@"http://matriculas.pt/pesquisa-de-matricula/");
                    // The request times out after 30 seconds.
                    req.Timeout = 30 * 1000;
                    var poststring = $"matricula={car.LicensePlate}";
                    var postBytes = Encoding.ASCII.GetBytes(poststring);

                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength matches the ASCII byte count of the form body.
                    req.ContentLength = postBytes.Length;

                    using (Stream stream = req.GetRequestStream())
                    {
                        stream.Write(postBytes, 0, postBytes.Length);
                    }

                    var webPageText = new StreamReader(((HttpWebResponse)req.GetResponse()).GetResponseStream()).ReadToEnd();

                    var doc = new HtmlDocument();
                    doc.LoadHtml(webPageText);
                    var modelo = string.Empty;
                    var designacaoComercial = string.Empty;
                    bool found = false;
                    // Only divs with this exact inline style are read; their form child is
                    // removed, and the rest is split at <br> tags.
                    foreach (var node in doc.DocumentNode.SelectNodes("//div[@style=\"width:330px; margin: 0 auto;\"]"))
                    {
                        node.Element("form").Remove();
                        foreach (var item in node.InnerHtml.Split(new[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Only fragments with <strong> count, and found becomes true for any
                            // of them, even when no label below matches.
                            if (item.Contains("<strong>"))
                            {
                                found = true;
                                var text = item.Replace("<strong>", "").Replace("</strong>", "").Trim();
                                // Labels are matched by prefix, ignoring case, in this order, and
                                // the first match wins.
                                if (text.StartsWith("vin", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    car.VIN = text.Replace("VIN: ", string.Empty);
                                }
                                else if (text.StartsWith("marca", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    car.Brand = text.Replace("Marca: ", string.Empty);
                                }
                                else if (text.StartsWith("Desig. Comercial", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    designacaoComercial = text.Replace("Desig. Comercial: ", string.Empty);
                                }
                                else if (text.StartsWith("modelo", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    modelo = text.Replace("Modelo: ", string.Empty);
                                }
                                else if (text.StartsWith("cilindrada", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A capacity that is not numeric is skipped.
                                    if (int.TryParse(text.Replace("Cilindrada: ", string.Empty), out var cylinder))
                                        car.CylinderCapacity = cylinder;
                                }
                                else if (text.StartsWith("Potência", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Power is read between '(' and "cv", so "Potência: 110 kW
                                    // (150cv)" gives 150; unless both marks appear in that order,
                                    // nothing is set.
                                    var potIndex = text.IndexOf('(');
                                    var potIndexFinal = text.IndexOf("cv");

                                    if (potIndex < potIndexFinal && potIndex >= 0)
                                    {
                                        car.HorsePower = Convert.ToInt32(text.Substring(potIndex + 1, (potIndexFinal - potIndex - 1)));
                                    }
                                }
                                else if (text.StartsWith("Data da matrícula", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The date is parsed with the current culture, and a parse
                                    // failure ends in the catch.
                                    car.LicensePlateDate = Convert.ToDateTime(text.Replace("Data da matrícula: ", string.Empty));
                                }
                                else if (text.StartsWith("cor", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    car.Colour = text.Replace("Cor: ", string.Empty);
                                }
                                else if (text.StartsWith("Combustivel", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    car.Fuel = text.Replace("Combustivel: ", string.Empty);
                                }
                            }

                        }

                    }

                    if (found)
                    {
                        // Joins model and commercial designation; with only a model such as
                        // "Golf", Trim drops the trailing space.
                        car.Model = (modelo + " " + designacaoComercial).Trim();
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception e)
                {
                    // Any exception, including a failed conversion or a page without the expected
                    // markup, shows an error and returns false.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), Language.Translate(42834) + "\n" + e.Message);
                }
                return false;
            }
        }

        #endregion
    }
    /// <summary>
    /// Fixes the table id to XDfree01 and reports XDfree01 as ModelType whatever record is loaded.
    /// </summary>
    public class XDfreeViewModel01 : XDfreeViewModel
    {
        public XDfreeViewModel01()
            : base(false, "XDfree01")
        {
        }

        public XDfreeViewModel01(bool forEntityList)
            : base(forEntityList, "XDfree01")
        {
        }

        public XDfreeViewModel01(object presenter)
            : base(false, "XDfree01", presenter)
        {
        }

        public override Type ModelType => typeof(XDfree01);
    }

    /// <summary>
    /// Same as the table 01 class, for XDfree02.
    /// </summary>
    public class XDfreeViewModel02 : XDfreeViewModel
    {
        public XDfreeViewModel02()
            : base(false, "XDfree02")
        {
        }

        public XDfreeViewModel02(bool forEntityList)
            : base(forEntityList, "XDfree02")
        {
        }

        public XDfreeViewModel02(object presenter)
            : base(false, "XDfree02", presenter)
        {
        }

        public override Type ModelType => typeof(XDfree02);
    }

    /// <summary>
    /// Same as the table 01 class, for XDfree03.
    /// </summary>
    public class XDfreeViewModel03 : XDfreeViewModel
    {
        public XDfreeViewModel03()
            : base(false, "XDfree03")
        {
        }

        public XDfreeViewModel03(bool forEntityList)
            : base(forEntityList, "XDfree03")
        {
        }

        public XDfreeViewModel03(object presenter)
            : base(false, "XDfree03", presenter)
        {
        }

        public override Type ModelType => typeof(XDfree03);
    }
}
