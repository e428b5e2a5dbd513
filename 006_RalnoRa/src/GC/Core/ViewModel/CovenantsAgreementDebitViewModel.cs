using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The covenants' debits (ribbon "CovenantsAgreementDebit", 022 CovenantsAgreementDebitView; opened at
    /// start with the user's preference): the agreements due on the process date, the customers between
    /// two codes; the checked (and visible) ones each get their document (SalesDocumentManager.GenerateDocument),
    /// saved, and move on to their next date, in the background with the screen's progress.
    /// </summary>
    public class CovenantsAgreementDebitViewModel : ViewModelBase, IFilterData, IRefreshableViewModel
    {
        public class EventArgsWithHandle : EventArgs
        {
            public bool Handle { get; set; }
        }

        public class GetVisibleRows : EventArgs
        {
            public List<CovenantsAgreement> VisibleCovenantAgreements { get; set; }
        }

        private readonly CovenantsAgreementPresenter _presenter = new CovenantsAgreementPresenter();
        private readonly ObservableCollection<Column> _columns;
        private BackgroundActionsWorker _worker;
        private bool _allowEditColumn = true;
        private bool _columnProcessVisible;
        private string _gridFilter;
        private string _appliedFilter;
        private MenuGroups _menu;

        public CovenantsAgreementDebitViewModel()
        {
            AllowMultipleInstances = false;
            _columns = new ObservableCollection<Column>(typeof(CovenantsAgreement).GetColumns(BrowsableFlagTypes.List));
            Filters = new ObservableCollection<Filter>();
            ProcessDate = DateTime.Today;
            CustomerInitial = CustomerFinal = string.Empty;
            LoadAgreements();
        }

        public event EventHandler ProgressBar;
        public event EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        public event EventHandler<EventArgsWithHandle> QuickFilterRequest;
        public event EventHandler<EventArgsWithHandle> ManageFiltersRequest;
        public event EventHandler<GetVisibleRows> GetVisibleRowsRequest;
        public event EventHandler SaveActualFilterRequest;
        public event EventHandler<ColumnChooserViewModelArgs> ColumnChooserViewRequest;
        public event EventHandler UpdateColumnsRequest;
        public event EventHandler SetFilterNoValideToGridRequest;

        public List<CovenantsAgreement> CovenantAgreements { get; private set; }

        public DateTime ProcessDate { get; set; }

        public string CustomerInitial { get; set; }

        public string CustomerFinal { get; set; }

        /// <summary>The check column is editable while no run is going.</summary>
        public bool AllowEditColumn
        {
            get { return _allowEditColumn; }
            set { _allowEditColumn = value; RaisePropertyChanged("AllowEditColumn"); }
        }

        /// <summary>The document, its total and the result columns show once a run has been made.</summary>
        public bool ColumnProcessVisible
        {
            get { return _columnProcessVisible; }
            set { _columnProcessVisible = value; RaisePropertyChanged("ColumnProcessVisible"); }
        }

        public CovenantsAgreement SelectedAgreement { get; set; }

        public override Type ModelType => typeof(CovenantsAgreement);

        public override string Title => Language.Translate(32674);

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => CovenantAgreements;

        protected override bool CanExecute(CommandParameter param) => param == null || param.Action != "generate" || _worker == null || !_worker.IsBusy;

        public override MenuGroups Menu
        {
            get
            {
                if (_menu != null)
                    return _menu;
                var group = new MenuGroup("CovenantsAgreementDebitGroup", Language.Translate(32674));
                group.Items.Add(CreateMenuButton("Load", Language.Translate(30057), "load", "16x16/refresh.png", "32x32/refresh.png", a => LoadAgreements()));
                group.Items.Add(CreateMenuButton("Generate", Language.Translate(32674), "generate", "16x16/invoice-to_customer.png", "32x32/invoice-to_customer.png", a => GenerateDebits()));
                group.Items.Add(CreateMenuButton("QuickFilter", Language.Translate(31020), "quickFilter", "16x16/filter.png", "32x32/filter.png", a => QuickFilterRequest?.Invoke(this, new EventArgsWithHandle())));
                group.Items.Add(CreateMenuButton("ManageFilters", Language.Translate(31021), "manageFilters", "16x16/filter_edit.png", "32x32/filter_edit.png", a => ManageFiltersRequest?.Invoke(this, new EventArgsWithHandle())));
                group.Items.Add(CreateMenuButton("SaveFilter", Language.Translate(31022), "saveFilter", "16x16/filter_save.png", "32x32/filter_save.png", a => SaveActualFilterRequest?.Invoke(this, EventArgs.Empty)));
                group.Items.Add(CreateMenuButton("Columns", Language.Translate(31023), "columns", "16x16/columns.png", "32x32/columns.png", a => ChooseColumns()));
                _menu = new MenuGroups();
                _menu.Items.Add(group);
                return _menu;
            }
        }

        /// <summary>The agreements due on the process date for the customers chosen, all checked.</summary>
        public void LoadAgreements()
        {
            CovenantAgreements = _presenter.GetCovenantsAgreementFiltered(CustomerInitial, CustomerFinal, ProcessDate);
            CovenantAgreements.ForEach(x => x.IsChecked = true);
            ColumnProcessVisible = false;
            RaisePropertyChanged("CovenantAgreements");
            RaiseRefreshData();
        }

        /// <summary>Opened at start: the screen stays only when agreements are due.</summary>
        public void VerifyListAtStartUp()
        {
            if (CovenantAgreements.Count == 0)
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Title, Language.Translate(32675));
        }

        /// <summary>
        /// Each checked agreement the grid shows gets its document, one background action each; the
        /// screen follows the worker (the worker when it starts, then "ActionStarted",
        /// "ActionCompleted" and "WorkCompleted").
        /// </summary>
        public void GenerateDebits()
        {
            var args = new GetVisibleRows { VisibleCovenantAgreements = CovenantAgreements };
            GetVisibleRowsRequest?.Invoke(this, args);
            var processed = new HashSet<KeyValuePair<string, int>>();
            _worker = new BackgroundActionsWorker();
            foreach (CovenantsAgreement agreement in args.VisibleCovenantAgreements.Where(x => x.IsChecked))
                _worker.AddAction(a => GenerateDebit(a, processed), agreement, agreement.EntityName + " - " + agreement.Name);
            if (_worker.ActionCount == 0)
                return;
            _worker.BackgroundActionStarted += (s, e) => ProgressBar?.Invoke("ActionStarted", e);
            _worker.BackgroundActionCompleted += (s, e) => ProgressBar?.Invoke("ActionCompleted", e);
            _worker.WorkCompleted += (s, e) => WorkCompleted();
            _worker.WorkCanceled += (s, e) => WorkCompleted();
            ProgressBar?.Invoke(_worker, EventArgs.Empty);
            _worker.RunWithCancellationSupport();
        }

        /// <summary>
        /// The agreement's document of the process date is made, validated and saved; the agreement's
        /// last date becomes the process date and its next date moves one period on. A document that
        /// cannot be made or saved leaves the agreement as it was, with the reason in Validate.
        /// </summary>
        private void GenerateDebit(CovenantsAgreement agreement, HashSet<KeyValuePair<string, int>> processed)
        {
            var manager = new SalesDocumentManager(Db.CurrentDatabase.Clone(), EDocumentType.Sales);
            try
            {
                if (!manager.GenerateDocument(agreement, ProcessDate, ProcessDate, ProcessDate, agreement.LastProcessDate, processed)
                    || !manager.Validate(false, false, true, false, false, false, false, true, false) || !manager.Save())
                {
                    agreement.Validate = Language.Translate(32676);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                agreement.Validate = ex.Message;
                return;
            }
            agreement.Document = manager.CurrentDocument;
            agreement.Validate = string.Empty;
            agreement.IsChecked = false;
            agreement.LastProcessDate = ProcessDate;
            _presenter.UpdateLastProcessDate(agreement);
            if (_presenter.GetNewNextDate(agreement, ProcessDate))
                _presenter.UpdateNextProcessDate(agreement);
        }

        private void WorkCompleted()
        {
            AllowEditColumn = true;
            ColumnProcessVisible = true;
            ProgressBar?.Invoke("WorkCompleted", EventArgs.Empty);
            if (CovenantAgreements.Any(x => !x.IsValid))
                SetFilterNoValideToGridRequest?.Invoke(this, EventArgs.Empty);
            RaiseRefreshData();
        }

        public void CancelWorkerSaveCovenants()
        {
            _worker?.CancelWorker();
        }

        /// <summary>The document made for the selected agreement opens in its screen.</summary>
        public void EditSaleDocument()
        {
            if (SelectedAgreement?.Document != null)
                new ViewHelper().ShowView(SelectedAgreement.Document);
        }

        /// <summary>Rows the grid's filter hides are not generated: they are unchecked.</summary>
        public void UpdateSelectedFieldIfValid()
        {
            var args = new GetVisibleRows { VisibleCovenantAgreements = CovenantAgreements };
            GetVisibleRowsRequest?.Invoke(this, args);
            CovenantAgreements.Where(x => !args.VisibleCovenantAgreements.Contains(x)).ToList().ForEach(x => x.IsChecked = false);
            RaiseRefreshData();
        }

        public void CheckCovenantAgreementsAtStartUpFlagChanged()
        {
            SystemSettings.CurrentUser.Preferences.CheckCovenantAgreementsAtStartUp = !SystemSettings.CurrentUser.Preferences.CheckCovenantAgreementsAtStartUp;
            ConfigHelper.Save(SystemSettings.CurrentUser.Preferences, SecondaryIdMode.Terminal);
        }

        private void ChooseColumns()
        {
            var args = new ColumnChooserViewModelArgs { ViewModel = new ColumnChooserViewModel { Columns = _columns.ToList() } };
            ColumnChooserViewRequest?.Invoke(this, args);
        }

        public void UpdateColumns(List<Column> columns)
        {
            foreach (Column column in columns)
            {
                Column own = _columns.FirstOrDefault(x => x.FieldName == column.FieldName);
                if (own != null)
                    own.Visible = column.Visible;
            }
            UpdateColumnsRequest?.Invoke(this, EventArgs.Empty);
        }

        public void SaveColumnsSettings(List<ColumnSetting> settings)
        {
            ConfigHelper.Save(ModelType.FullName + ".DebitColumns", settings);
        }

        public void OnRefreshData()
        {
            LoadAgreements();
        }

        public string GridFilter
        {
            get { return _gridFilter; }
            set { _gridFilter = value; RaisePropertyChanged("GridFilter"); }
        }

        public ObservableCollection<Filter> Filters { get; set; }

        public string AppliedFilter
        {
            get { return _appliedFilter; }
            set
            {
                _appliedFilter = value;
                GridFilter = Filters.FirstOrDefault(x => x.FilterID.Equals(value))?.FilterString;
            }
        }

        public ObservableCollection<Column> GetColumnsToFilter() => _columns;

        public Type GetColumnsModelType() => ModelType;

        public string SaveId => "CovenantsAgreementDebit";
    }
}
