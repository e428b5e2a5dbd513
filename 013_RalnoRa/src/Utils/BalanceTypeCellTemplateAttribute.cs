/*
 * Attribute that links a column to the "cell_balanceType" template and the global balance type
 * list. The field initializer builds the parameters, and C# runs it before the base(true) call.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class BalanceTypeCellTemplateAttribute: ListCellTemplateAttribute
    {
        public BalanceTypeCellTemplateAttribute():base(true)
        {
        }

        public override object Parameters
        {
            get => this._listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<BalanceType>(GlobalVars.GlobalListBalanceType, "cell_balanceType");
        

    }
}
