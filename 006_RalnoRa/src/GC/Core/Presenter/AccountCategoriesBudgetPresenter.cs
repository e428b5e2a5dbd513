using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Budget presenter whose figures are the business account movements of each account category.</summary>
    public class AccountCategoriesBudgetPresenter : AccountHeadingBudgetPresenter
    {
        protected override int EntityOf(BusinessAccountLedgerBE ledger)
        {
            return ledger.AccountCategoryId;
        }
    }
}
