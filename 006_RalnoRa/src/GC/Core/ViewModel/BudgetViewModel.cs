using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The budget screens (022 BudgetView): one row per entity of the screen's kind (headings,
    /// categories, business accounts, item families) with its twelve monthly amounts and balance
    /// types, a budget per year (PreviousBudget/NextBudget), saved and deleted through the screen's
    /// BudgetPresenter. The amounts can be generated (CreateNewBudget) by the mode picked: 0 copies
    /// another year's budget, the others are the screen's own (GetValues), each with its
    /// parameter groups (NewParamsGroup).
    /// </summary>
    public abstract class BudgetViewModel : ViewModelBase, ILayoutViewData, IDetailDescriptorData
    {
        private readonly Dictionary<int, List<BudgetParameterGroup>> _paramsGroups = new Dictionary<int, List<BudgetParameterGroup>>();
        private readonly List<Column> _columnList = new List<Column>();
        private readonly Dictionary<int, EntityAccessResult> _access = new Dictionary<int, EntityAccessResult>();
        private ObservableCollection<BusinessAccountBudget> _budgetEntriesList = new ObservableCollection<BusinessAccountBudget>();
        private ObservableCollection<LayoutView> _views = new ObservableCollection<LayoutView>();
        private int _selectedMode;
        private string _appliedView;

        public event EventHandler UpdateViewRequest;
        public event EventHandler<RequestEventArgsViewModel> RequestGridRefreshData;
        public event EventHandler<ReportMenuChangedEventArgs> MenuChanged;
        public event Func<object, EventArgs, string> GetLayoutSettings;
        public event EventHandler SetGridSettings;
        public event EventHandler ManageViewsRequest;
        public event EventHandler SaveActualViewRequest;
        public event Func<object, EventArgs, string> GetOriginalGridSettings;
        public event EventHandler<PasswordSelectionEventArgs> RequestPasswordSelection;

        protected BudgetViewModel()
        {
            SelectedYear = DateTime.Today.Year;
            var copy = new BudgetParameterGroup(Language.Translate(37691), Language.Translate(37691));
            copy.Parameters.Add(new ReportParameterList<int> { Name = "BudgetYearList", Description = "", Caption = Language.Translate(32985), ParamHolder = "@BudgetYear", Value = 0, Dynamic = false, ValueWidth = 100, CaptionWidth = 140, ViewType = ReportParameter.ParameterViewType.ComboBox });
            copy.Parameters.Add(GrowthParameter("GrowthTax"));
            NewParamsGroup(0, copy);
            if (AllowDescriminatedTaxes)
                NewParamsGroup(0, SetupDescriminatedTax());
        }

        #region What each budget screen gives

        public abstract string EntityDataTableName { get; }
        /// <summary>The kind of the budget's rows (and of its owner) as stored.</summary>
        public abstract string EntityDescription { get; }
        public abstract BudgetPresenter Presenter { get; }
        /// <summary>The key column of the entity table; null for "Id".</summary>
        public abstract string EntityIdName { get; }
        /// <summary>The filter of the entity table's rows (it names the table).</summary>
        public abstract string WhereClause { get; }
        public abstract string SecundaryId { get; }
        public abstract string BudgetTitle { get; }
        public abstract List<BusinessAccountBudget> GetValues();
        public abstract bool CheckParams();
        public abstract void LoadedBudgetEntries();
        /// <summary>Expenses and revenues get their own growth rates (SetupDescriminatedTax).</summary>
        public abstract bool AllowDescriminatedTaxes { get; }
        public abstract Type EntityBase { get; }
        /// <summary>Each row's entity is checked (CheckEntityAccess) before it is shown.</summary>
        public abstract bool EntityIsPasswordProtected { get; }
        public abstract EntityAccessResult CheckEntityAccess(string id);
        /// <summary>A row for what has no entity (EntityId -1).</summary>
        public abstract bool AddNullEntity { get; }

        #endregion

        #region Budget

        public int SelectedYear { get; private set; }

        public int CurrentBudgetId { get; private set; }

        /// <summary>The years that have a budget.</summary>
        public List<int> Budgets { get; private set; } = new List<int>();

        public ObservableCollection<BusinessAccountBudget> BudgetEntriesList
        {
            get { return _budgetEntriesList; }
            private set { _budgetEntriesList = value; RaisePropertyChanged("BudgetEntriesList"); }
        }

        public BusinessAccountBudget SelectedEntry { get; set; }

        public bool HasChanges { get; set; }

        public string BudgetDescription => SelectedYear.ToString();

        public IEnumerable<Column> ColumnList => _columnList;

        /// <summary>The access given to each row's entity when it was loaded.</summary>
        protected EntityAccessResult AccessOf(int entityId)
        {
            EntityAccessResult access;
            return _access.TryGetValue(entityId, out access) ? access : EntityAccessResult.Full;
        }

        /// <summary>The entity column followed by each month's amount and balance type.</summary>
        protected void FillColumnList(Column entityColumn)
        {
            _columnList.Clear();
            _columnList.Add(entityColumn);
            for (int month = 1; month <= 12; month++)
            {
                _columnList.Add(new Column("M" + month, CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month), false, new AmountCellTemplateAttribute(), 90));
                _columnList.Add(new Column("T" + month, Language.Translate(32088), false, null, 40));
            }
            ModelColumns = new ObservableCollection<Column>(_columnList.Select(c => (Column)c.Clone()));
        }

        /// <summary>Called by each screen once its keys are set: its view id, the budget years and the current budget.</summary>
        protected void OnBudgetViewModelLoaded()
        {
            ViewId = GetType().Name + "." + EntityDescription;
            LoadBudget();
        }

        public void LoadBudget()
        {
            Budgets = Presenter.getBudgetList(EntityDescription, SecundaryId);
            CurrentBudgetId = Presenter.getCurrentBudgetID(EntityDescription, SelectedYear, SecundaryId);
            List<BusinessAccountBudget> entries = Presenter.getBudgetFullEntriesList(EntityDescription, SelectedYear, EntityDataTableName, SecundaryId, EntityIdName ?? "Id", WhereClause);
            if (AddNullEntity)
                entries.Add(Presenter.GetNullEntity(EntityDescription, SelectedYear, SecundaryId, WhereClause));
            if (EntityIsPasswordProtected)
            {
                foreach (BusinessAccountBudget entry in entries.Where(e => !_access.ContainsKey(e.EntityId)).ToList())
                    _access[entry.EntityId] = CheckEntityAccess(entry.EntityId.ToString());
                entries.RemoveAll(e => _access[e.EntityId] == EntityAccessResult.None);
            }
            BudgetEntriesList = new ObservableCollection<BusinessAccountBudget>(entries);
            LoadedBudgetEntries();
            HasChanges = false;
        }

        /// <summary>Stores the rows of the budget of the year shown (new empty rows are left out).</summary>
        public bool SaveBudget()
        {
            bool saved = true;
            foreach (BusinessAccountBudget entry in BudgetEntriesList)
            {
                if (entry.Id == 0 && Presenter.CheckIsEmpty(entry))
                    continue;
                entry.BudgetId = CurrentBudgetId;
                entry.Year = SelectedYear;
                entry.EntityDescription = EntityDescription;
                entry.SecundaryId = SecundaryId;
                saved &= Presenter.Save(entry, entry.Id == 0);
            }
            LoadBudget();
            return saved;
        }

        public void DeleteBudget()
        {
            if (Presenter.DeleteByBudgetId(CurrentBudgetId))
                LoadBudget();
        }

        public void PreviousBudget()
        {
            SelectedYear--;
            LoadBudget();
        }

        public void NextBudget()
        {
            SelectedYear++;
            LoadBudget();
        }

        /// <summary>
        /// Fills the rows with the amounts of the mode picked (mode 0 copies another year's budget);
        /// "save" stores them at once.
        /// </summary>
        public void CreateNewBudget(CommandParameter param)
        {
            if (!CheckParams())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37691), Language.Translate(32985));
                return;
            }
            List<BusinessAccountBudget> values = SelectedMode == 0 ? GetDefaultValues() : GetValues();
            if (values == null)
                return;
            foreach (BusinessAccountBudget value in values)
            {
                BusinessAccountBudget entry = BudgetEntriesList.FirstOrDefault(e => e.EntityId == value.EntityId);
                if (entry == null || ReferenceEquals(entry, value))
                    continue;
                for (int month = 1; month <= 12; month++)
                {
                    Set(entry, "M" + month, Get(value, "M" + month));
                    Set(entry, "T" + month, Get(value, "T" + month));
                }
            }
            HasChanges = true;
            RequestGridRefreshData?.Invoke(this, new RequestEventArgsViewModel());
            RaisePropertyChart();
            if (param != null && Equals(param.Action, "save"))
                SaveBudget();
        }

        private List<BusinessAccountBudget> GetDefaultValues()
        {
            List<BudgetParameterGroup> groups = GetSelectedParameterGroup();
            int year = (int)groups[0].GetParamValue(0);
            decimal growth = Rate(groups[0].GetParamValue(1));
            decimal expenses = groups.Count > 1 ? Rate(groups[1].GetParamValue(0)) : 0;
            decimal revenues = groups.Count > 1 ? Rate(groups[1].GetParamValue(1)) : 0;
            List<BusinessAccountBudget> values = Presenter.getBudgetEntriesList(EntityDescription, year, SecundaryId);
            foreach (BusinessAccountBudget value in values)
                Presenter.applyMultipleTax(value, growth, expenses, revenues);
            return values;
        }

        private static decimal Rate(object percent)
        {
            decimal value = percent == null ? 0 : (decimal)percent;
            return value / 100;
        }

        /// <summary>The budget's balance (revenues less expenses) of each month, January first.</summary>
        public List<BudgetChartData> ChartData =>
            Enumerable.Range(1, 12).Select(m => new BudgetChartData { BudgetName = BudgetTitle, Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(m), Total = BudgetEntriesList.Sum(e => Presenter.getValueByMonth(e, new DateTime(2000, m, 1))) }).ToList();

        public void RaisePropertyChart()
        {
            RaisePropertyChanged("ChartData");
        }

        public int SelectedColumnIndex { get; set; }

        /// <summary>The grid's current column (M1..M12 or T1..T12 for a month).</summary>
        public string SelectedColumnProperty { get; set; }

        private int SelectedMonth
        {
            get
            {
                int month;
                return SelectedColumnProperty != null && SelectedColumnProperty.Length > 1 && int.TryParse(SelectedColumnProperty.Substring(1), out month) && month >= 1 && month <= 12 ? month : 0;
            }
        }

        public decimal SummaryRevenues { get; private set; }
        public decimal SummaryExpenses { get; private set; }
        public decimal SummaryBalance => SummaryRevenues - SummaryExpenses;

        /// <summary>The revenues, expenses and balance of the month of the grid's current column.</summary>
        public void UpdateSummaryMonthData()
        {
            int month = SelectedMonth;
            List<decimal> values = month == 0 ? new List<decimal>() : BudgetEntriesList.Select(e => Presenter.getValueByMonth(e, new DateTime(2000, month, 1))).ToList();
            SummaryRevenues = values.Where(v => v > 0).Sum();
            SummaryExpenses = -values.Where(v => v < 0).Sum();
            RaisePropertyChanged("SummaryRevenues");
            RaisePropertyChanged("SummaryExpenses");
            RaisePropertyChanged("SummaryBalance");
        }

        /// <summary>Turns the current row's month of the current column from credit to debit or back, its amount kept positive.</summary>
        public void switchBalanceType()
        {
            int month = SelectedMonth;
            if (SelectedEntry == null || month == 0)
                return;
            Set(SelectedEntry, "T" + month, (int)Get(SelectedEntry, "T" + month) == 2 ? 1 : 2);
            Set(SelectedEntry, "M" + month, Math.Abs((decimal)Get(SelectedEntry, "M" + month)));
            HasChanges = true;
            RequestGridRefreshData?.Invoke(this, new RequestEventArgsViewModel());
        }

        private static object Get(BusinessAccountBudget entry, string property)
        {
            return typeof(BusinessAccountBudget).GetProperty(property).GetValue(entry);
        }

        private static void Set(BusinessAccountBudget entry, string property, object value)
        {
            typeof(BusinessAccountBudget).GetProperty(property).SetValue(entry, value);
        }

        /// <summary>Asks the screen for the password of a protected entity; true once it is given.</summary>
        protected bool AskPassword(string hashedPassword)
        {
            var args = new PasswordSelectionEventArgs(new List<string> { hashedPassword });
            RequestPasswordSelection?.Invoke(this, args);
            return args.Handled;
        }

        #endregion

        #region Generation modes

        /// <summary>The modes (their first group's caption), 0 being the copy of another year.</summary>
        public List<KeyValuePair<int, string>> Modes => _paramsGroups.Select(m => new KeyValuePair<int, string>(m.Key, m.Value[0].Caption)).ToList();

        public int SelectedMode
        {
            get { return _selectedMode; }
            set
            {
                _selectedMode = value;
                foreach (KeyValuePair<int, List<BudgetParameterGroup>> mode in _paramsGroups)
                    mode.Value.ForEach(g => g.IsVisible = mode.Key == value);
                RaisePropertyChanged("SelectedMode");
                RaisePropertyChanged("ParameterGroups");
            }
        }

        public List<BudgetParameterGroup> ParameterGroups => GetSelectedParameterGroup();

        /// <summary>Adds a parameter group to the mode (a mode's first group names it).</summary>
        protected void NewParamsGroup(int localId, BudgetParameterGroup group)
        {
            group.LocalId = localId;
            if (!_paramsGroups.ContainsKey(localId))
                _paramsGroups[localId] = new List<BudgetParameterGroup>();
            _paramsGroups[localId].Add(group);
            group.IsVisible = localId == _selectedMode;
        }

        protected List<BudgetParameterGroup> GetSelectedParameterGroup()
        {
            if (_selectedMode == 0)
                ((ReportParameterList<int>)_paramsGroups[0][0].Parameters[0]).ValueList = Budgets.Select(y => new KeyValuePair<int, string>(y, y.ToString())).ToList();
            return _paramsGroups[_selectedMode];
        }

        /// <summary>Mode 0 needs the year of the budget copied.</summary>
        protected bool CheckDefaultParams(List<BudgetParameterGroup> groups)
        {
            object year = groups[0].GetParamValue(0);
            return year != null && (int)year != 0;
        }

        /// <summary>The growth rates of expenses (first) and revenues (second), in percent.</summary>
        protected BudgetParameterGroup SetupDescriminatedTax()
        {
            var group = new BudgetParameterGroup(Language.Translate(37214), Language.Translate(32685));
            group.Parameters.Add(GrowthParameter("ExpensesGrowthTax"));
            group.Parameters.Add(GrowthParameter("RevenuesGrowthTax"));
            return group;
        }

        private static ReportParameter GrowthParameter(string name)
        {
            return new ReportParameter<decimal> { Name = name, Description = "", Caption = Language.Translate(37214), CaptionWidth = 140, ValueWidth = 100, ParamHolder = "@" + name, Value = 0, Dynamic = false, Mask = @"##0.00\%", ViewType = ReportParameter.ParameterViewType.TextBoxControl };
        }

        #endregion

        #region Views of the grid

        public ObservableCollection<Column> ModelColumns { get; private set; } = new ObservableCollection<Column>();

        public ObservableCollection<DetailDescriptor> BindingDetailDescriptor { get; set; }

        public string GridSettings { get; set; }

        public string IntialViewId
        {
            get { return ConfigHelper.Load<string>(EntityBase.Name + ".InitialView", SystemSettings.CurrentUser.Id.ToString(), true); }
            set { ConfigHelper.Save<string>(EntityBase.Name + ".InitialView", SystemSettings.CurrentUser.Id.ToString(), value, true); }
        }

        public string AppliedView
        {
            get { return _appliedView; }
            set
            {
                _appliedView = value;
                if (value != null)
                    UpdateViewRequest?.Invoke(this, EventArgs.Empty);
                RaisePropertyChanged("AppliedView");
            }
        }

        public string DefaultGridSettings => GetLayoutSettings?.Invoke(this, EventArgs.Empty) ?? GetOriginalGridSettings?.Invoke(this, EventArgs.Empty) ?? string.Empty;

        public ObservableCollection<LayoutView> Views
        {
            get { return _views; }
            set { _views = value; RaisePropertyChanged("Views"); }
        }

        /// <summary>The user's default view of the grid (made from the grid the first time) and the views stored for the entity.</summary>
        public void LoadViews()
        {
            LayoutView defaultView = null;
            try
            {
                defaultView = ConfigHelper.Load<LayoutView>(ViewId + ".DefaultView", SecondaryIdMode.User);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            if (defaultView == null)
            {
                SetGridSettings?.Invoke(this, EventArgs.Empty);
                defaultView = LayoutView.CreateDefault();
                defaultView.LayoutSettings = GridSettings;
                defaultView.Details = new Dictionary<string, GridDetailDescriptorSettings> { { EntityBase.FullName, new GridDetailDescriptorSettings { VisibleColumns = ModelColumns.Where(c => c.Visible).Select(c => c.FieldName).ToList() } } };
                ConfigHelper.Save(ViewId + ".DefaultView", defaultView, SecondaryIdMode.User);
            }
            var views = new ObservableCollection<LayoutView> { defaultView };
            foreach (FilterAndViewSettings stored in new FilterAndViewSettingsPresenter().GetAll(EntityBase.Name, AssetsType.View))
            {
                LayoutView view = JsonConvert.DeserializeObject<LayoutView>(stored.FilterAndViewData);
                view.PermissionType = stored.PermissionType;
                view.UserCreation = stored.UserId;
                views.Add(view);
            }
            Views = views;
            string initialViewId = string.IsNullOrEmpty(IntialViewId) ? LayoutView.DefaultViewId : IntialViewId;
            if (Views.Any(v => v.ViewID == initialViewId))
                AppliedView = initialViewId;
        }

        #endregion

        #region ViewModelBase

        public override Type ModelType => typeof(BusinessAccountBudget);

        public override string Title => BudgetTitle;

        public override PresenterBase BasePresenter => Presenter;

        public override object BaseModel => SelectedEntry;

        protected override bool CanExecute(CommandParameter param) => true;

        public override MenuGroups Menu
        {
            get
            {
                var budget = new MenuGroup("BudgetGroup", Language.Translate(37691));
                budget.Items.Add(CreateMenuButton("Save", Language.Translate(30004), "save", "16x16/save.png", "32x32/save.png", p => SaveBudget()));
                budget.Items.Add(CreateMenuButton("Delete", Language.Translate(30005), "delete", "16x16/delete.png", "32x32/delete.png", p => DeleteBudget()));
                var views = new MenuGroup("ViewsGroup", Language.Translate(30378));
                views.Items.Add(CreateMenuButton("ManageViews", Language.Translate(30378), "ManageViews", "16x16/view.png", "32x32/view.png", p => ManageViewsRequest?.Invoke(this, EventArgs.Empty)));
                views.Items.Add(CreateMenuButton("SaveActualView", Language.Translate(30377), "SaveActualView", "16x16/view-save.png", "32x32/view-save.png", p => SaveActualViewRequest?.Invoke(this, EventArgs.Empty)));
                var menu = new MenuGroups();
                menu.Items.Add(budget);
                menu.Items.Add(views);
                return menu;
            }
        }

        #endregion
    }
}
