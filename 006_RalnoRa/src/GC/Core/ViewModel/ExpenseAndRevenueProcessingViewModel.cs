using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The rows the processing screen's grid shows, filtered and sorted as the user sees them.</summary>
    public class GetVisibleRows : EventArgs
    {
        public List<BusinessAccountLedgerBE> VisibleBusinessAccountLedgers { get; set; }
    }

    /// <summary>
    /// The processing of expenses and revenues (022 ExpenseAndRevenueProcessingView): the pending
    /// movements of the business accounts the user may see (those the fixed expenses and revenues
    /// leave due), filtered by account, heading and category; processing the rows shown makes them
    /// movements of the accounts (no longer pending).
    /// </summary>
    public class ExpenseAndRevenueProcessingViewModel : ViewModelBase, IFilterData
    {
        private readonly BusinessAccountLedgerPresenter _presenter = new BusinessAccountLedgerPresenter();
        private readonly ObservableCollection<Column> _columns = new ObservableCollection<Column>(typeof(BusinessAccountLedgerBE).GetColumns(BrowsableFlagTypes.List));
        private string _gridFilter;
        private string _appliedFilter;
        private MenuGroups _menu;

        public event EventHandler<RequestEventArgsViewModel> RequestGridFocus;
        public event EventHandler QuickFilterRequest;
        public event EventHandler ManageFiltersRequest;
        public event EventHandler SortColumnsRequest;
        public event EventHandler<GetVisibleRows> GetVisibleRowsRequest;
        public event EventHandler RequestGridFilterStringToCriteria;

        public ExpenseAndRevenueProcessingViewModel()
        {
            AllowMultipleInstances = false;
            ViewId = "ExpenseAndRevenueProcessing";
            Filters = new ObservableCollection<Filter>();
            BusinessAccounts = new List<BusinessAccount> { new BusinessAccount { Id = 0, Name = Language.Translate(14053) } };
            BusinessAccounts.AddRange(GlobalVars.GlobalListBusinessAccount);
            AccountHeadings = new List<AccountHeadingBE> { new AccountHeadingBE { Id = 0, Name = Language.Translate(14053) } };
            AccountHeadings.AddRange(GlobalVars.GlobalListAccountHeading ?? new List<AccountHeadingBE>());
            AccountCategories = new List<AccountCategoriesBE> { new AccountCategoriesBE { Id = 0, Name = Language.Translate(14053) } };
            AccountCategories.AddRange(GlobalVars.GlobalListAccountCategories ?? new List<AccountCategoriesBE>());
            LoadMovements();
        }

        /// <summary>The pending movements, by payment date.</summary>
        public List<BusinessAccountLedgerBE> MovementList { get; private set; }

        /// <summary>The filter choices, the first of each being no filter.</summary>
        public List<BusinessAccount> BusinessAccounts { get; }
        public List<AccountHeadingBE> AccountHeadings { get; }
        public List<AccountCategoriesBE> AccountCategories { get; }

        public void LoadMovements()
        {
            MovementList = _presenter.GetBusinessAccountLedgerWithRestrictions(_presenter.GetAccountRestrictionClause())
                .Where(l => l.IsPending).OrderBy(l => l.PaymentDate).ToList();
            RaisePropertyChanged("MovementList");
            RequestGridFocus?.Invoke(this, new RequestEventArgsViewModel());
        }

        /// <summary>The rows the grid shows stop being pending; false when one is not saved.</summary>
        public bool ProcessMovements()
        {
            var args = new GetVisibleRows { VisibleBusinessAccountLedgers = MovementList };
            GetVisibleRowsRequest?.Invoke(this, args);
            bool saved = true;
            foreach (BusinessAccountLedgerBE movement in args.VisibleBusinessAccountLedgers ?? new List<BusinessAccountLedgerBE>())
            {
                movement.IsPending = false;
                saved &= _presenter.Save(movement, false);
            }
            LoadMovements();
            return saved;
        }

        #region Filters

        public string GridFilter
        {
            get { return _gridFilter; }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
                RequestGridFilterStringToCriteria?.Invoke(this, EventArgs.Empty);
            }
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

        public string SaveId => "ExpenseAndRevenueProcessing";

        #endregion

        public override Type ModelType => typeof(BusinessAccountLedgerBE);

        public override string Title => Language.Translate(32685);

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => MovementList;

        protected override bool CanExecute(CommandParameter param) => true;

        public override MenuGroups Menu
        {
            get
            {
                if (_menu != null)
                    return _menu;
                var group = new MenuGroup("ExpenseAndRevenueProcessingGroup", Language.Translate(32685));
                group.Items.Add(CreateMenuButton("Load", Language.Translate(30057), "load", "16x16/refresh.png", "32x32/refresh.png", a => LoadMovements()));
                group.Items.Add(CreateMenuButton("Process", Language.Translate(32685), "process", "16x16/invoice-delay.png", "32x32/invoice-delay.png", a => ProcessMovements()));
                group.Items.Add(CreateMenuButton("QuickFilter", Language.Translate(31020), "quickFilter", "16x16/filter.png", "32x32/filter.png", a => QuickFilterRequest?.Invoke(this, EventArgs.Empty)));
                group.Items.Add(CreateMenuButton("ManageFilters", Language.Translate(31021), "manageFilters", "16x16/filter_edit.png", "32x32/filter_edit.png", a => ManageFiltersRequest?.Invoke(this, EventArgs.Empty)));
                group.Items.Add(CreateMenuButton("SortColumns", Language.Translate(31023), "sortColumns", "16x16/columns.png", "32x32/columns.png", a => SortColumnsRequest?.Invoke(this, EventArgs.Empty)));
                _menu = new MenuGroups();
                _menu.Items.Add(group);
                return _menu;
            }
        }
    }
}
