using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The choice of the treasury's starter records (TreasuryBaseData: 1 a company's, 2 a
    /// person's): account types, accounts, headings and categories, each in its grid, each grid
    /// with a check of all its rows. SaveBaseData creates those picked that do not exist yet (by
    /// name); an account takes the type its starter record names, made when missing.
    /// </summary>
    public class BusinessAccountBaseDataSelectionViewModel : BindableBase
    {
        private string _title;
        private bool? _typesChecked = false, _accountsChecked = false, _headingsChecked = false, _categoriesChecked = false;

        public event EventHandler<RequestEventArgsViewModel> RequestDialogResult;
        /// <summary>Raised after each record made.</summary>
        public event EventHandler ProgressBar;

        public BusinessAccountBaseDataSelectionViewModel(List<TreasuryBaseDataObject> availableData, int windowType)
        {
            WindowType = windowType;
            var data = availableData ?? new List<TreasuryBaseDataObject>();
            TypeData = data.Where(x => x.Type == EnumTreasuryBaseData.Type).ToList();
            AccountData = data.Where(x => x.Type == EnumTreasuryBaseData.Account).ToList();
            HeadingsData = data.Where(x => x.Type == EnumTreasuryBaseData.Heading).ToList();
            CategoriesData = data.Where(x => x.Type == EnumTreasuryBaseData.Category).ToList();
        }

        public int WindowType { get; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, "Title"); }
        }

        public List<TreasuryBaseDataObject> TypeData { get; }
        public List<TreasuryBaseDataObject> AccountData { get; }
        public List<TreasuryBaseDataObject> HeadingsData { get; }
        public List<TreasuryBaseDataObject> CategoriesData { get; }

        /// <summary>Checking (or unchecking) a grid's header picks (or leaves) all its rows; null is a partial pick.</summary>
        private bool? CheckAll(List<TreasuryBaseDataObject> rows, bool? value, string grid)
        {
            if (value.HasValue)
                rows.ForEach(x => x.Ispicked = value.Value);
            RaisePropertyChanged(grid);
            return value;
        }

        public bool? GridBaseDataAccountTypeGridHeaderIsChecked
        {
            get { return _typesChecked; }
            set { _typesChecked = CheckAll(TypeData, value, "TypeData"); RaisePropertyChanged("GridBaseDataAccountTypeGridHeaderIsChecked"); }
        }

        public bool? GridBaseDataAccountsGridHeaderIsChecked
        {
            get { return _accountsChecked; }
            set { _accountsChecked = CheckAll(AccountData, value, "AccountData"); RaisePropertyChanged("GridBaseDataAccountsGridHeaderIsChecked"); }
        }

        public bool? GridBaseDataHeadingsGridHeaderIsChecked
        {
            get { return _headingsChecked; }
            set { _headingsChecked = CheckAll(HeadingsData, value, "HeadingsData"); RaisePropertyChanged("GridBaseDataHeadingsGridHeaderIsChecked"); }
        }

        public bool? GridBaseDataCategoriesGridHeaderIsChecked
        {
            get { return _categoriesChecked; }
            set { _categoriesChecked = CheckAll(CategoriesData, value, "CategoriesData"); RaisePropertyChanged("GridBaseDataCategoriesGridHeaderIsChecked"); }
        }

        /// <summary>Makes the records picked (those not there yet), then asks the screen to close.</summary>
        public void SaveBaseData()
        {
            var types = new AccountTypePresenter();
            foreach (var type in TypeData.Where(x => x.Ispicked))
                TypeId(types, type.Name);

            var headings = new AccountHeadingBO();
            List<string> headingNames = (headings.GetAllAccountHeadings() ?? new List<AccountHeadingBE>()).Select(x => x.Name).ToList();
            foreach (var heading in HeadingsData.Where(x => x.Ispicked && !headingNames.Contains(x.Name)))
            {
                headings.DbInsert(new AccountHeadingBE { Name = heading.Name, Description = heading.Description });
                ProgressBar?.Invoke(this, EventArgs.Empty);
            }

            var categories = new AccountCategoriesBO();
            List<string> categoryNames = (categories.GetAllAccountCategories() ?? new List<AccountCategoriesBE>()).Select(x => x.Name).ToList();
            foreach (var category in CategoriesData.Where(x => x.Ispicked && !categoryNames.Contains(x.Name)))
            {
                categories.DbInsert(new AccountCategoriesBE { Name = category.Name, Description = category.Description });
                ProgressBar?.Invoke(this, EventArgs.Empty);
            }

            var accounts = new BusinessAccountProvider();
            List<string> accountNames = (accounts.GetAll() ?? new List<BusinessAccount>()).Select(x => x.Name).ToList();
            foreach (var account in AccountData.Where(x => x.Ispicked && !accountNames.Contains(x.Name)))
            {
                accounts.Save(new BusinessAccount
                {
                    Id = accounts.GetNextFreeBusinessAccountId(), Name = account.Name, Description = account.Description,
                    Type = TypeId(types, account.AccountType), CreditorSchemeId = string.Empty
                }, true);
                ProgressBar?.Invoke(this, EventArgs.Empty);
            }
            GlobalVars.LoadListBusinessAccount();
            RequestDialogResult?.Invoke(this, new RequestEventArgsViewModel());
        }

        /// <summary>The id of the account type of that name, made when missing.</summary>
        private int TypeId(AccountTypePresenter types, string name)
        {
            AccountTypeBE type = types.GetEntityList().FirstOrDefault(x => string.Equals(x.Description, name, StringComparison.OrdinalIgnoreCase));
            if (type != null || string.IsNullOrEmpty(name))
                return type?.Id ?? 0;
            type = new AccountTypeBE { Id = types.GetNextFreeId(), Description = name };
            types.Save(type, true);
            ProgressBar?.Invoke(this, EventArgs.Empty);
            return type.Id;
        }
    }
}
