/*
 * Attribute for the "cell_fixedExpensesAndRevenues" template over the global fixed expenses and
 * revenues list. The object initializer sets Display to "Name" after the constructor runs.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class FixedExpensesAndRevenuesCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<FixedExpensesAndRevenues>(GlobalVars.GlobalListFixedExpensesAndRevenues, "cell_fixedExpensesAndRevenues") { Display = "Name" };
    }
}
