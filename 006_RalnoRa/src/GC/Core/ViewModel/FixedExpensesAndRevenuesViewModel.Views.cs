using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class FixedExpensesAndRevenuesViewModel
    {
        public void ShowAccountCategoryView()
        {
            Views.ShowEntityView(new AccountCategoriesViewModel(), null);
        }

        public void ShowBusinessAccounView()
        {
            Views.ShowEntityView(new BusinessAccountViewModel(), null);
        }
    }
}
