/*
 * Attribute that draws a column with the "cell_accountType" template and offers choices from the
 * global account type list. Each constructor builds the parameters object once, and Parameters
 * returns it unchanged.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class AccountTypeCellTemplateAttribute : ListCellTemplateAttribute
    {
        public AccountTypeCellTemplateAttribute()
        {
            _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<AccountTypeBE>(GlobalVars.GlobalListAccountType, "cell_accountType");
        }

        /// <summary>
        /// The displayField is passed on as a third argument to the parameters constructor, which
        /// the parameterless constructor leaves out.
        /// </summary>
        public AccountTypeCellTemplateAttribute(string displayField)
        {
            _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<AccountTypeBE>(GlobalVars.GlobalListAccountType, "cell_accountType", displayField);
        }
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters;
    }
}
