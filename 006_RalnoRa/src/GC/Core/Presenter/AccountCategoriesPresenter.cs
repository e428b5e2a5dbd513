using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the treasury account categories (the categories tree screen), kept in GlobalVars.GlobalListAccountCategories.</summary>
    public class AccountCategoriesPresenter : GlobalListPresenter<AccountCategoriesBE>
    {
        private readonly AccountCategoriesBO _categories = new AccountCategoriesBO();

        protected override List<AccountCategoriesBE> List
        {
            get
            {
                if (GlobalVars.GlobalListAccountCategories == null)
                    GlobalVars.LoadListAccountCategories();
                return GlobalVars.GlobalListAccountCategories;
            }
        }

        protected override bool Same(AccountCategoriesBE a, AccountCategoriesBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(AccountCategoriesBE value, bool isNew) => new AccountCategoryProvider().Save(value, isNew);

        protected override bool DeleteFromDatabase(AccountCategoriesBE value) => new AccountCategoryProvider().Delete(value);

        public AccountCategoriesBE GetAccountCategoryByid(int id) => List.Find(x => x.Id == id);

        public int GetNextFreeAccountCategoryId() => _categories.GetNextSugestedId();

        /// <summary>Treasury movements were entered under this category (it can no longer be deleted).</summary>
        public bool HasDocumentsAssociated(int accountCategoryId) => _categories.HasDocumentsAssociated(accountCategoryId);
    }
}
