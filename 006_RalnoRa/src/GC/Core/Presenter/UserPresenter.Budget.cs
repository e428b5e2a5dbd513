using RalnoRa.Data;

namespace RalnoRa.GC.Core.Presenter
{
    public partial class UserPresenter
    {
        partial void DeleteUserBudgets(int userId)
        {
            BudgetProvider bp = new BudgetProvider();
            // Budget rows keyed by the user id under the "UserFamilies" description are removed
            // with the user.
            bp.DeleteByDescriptionSecundaryId(userId, "UserFamilies");
        }
    }
}
