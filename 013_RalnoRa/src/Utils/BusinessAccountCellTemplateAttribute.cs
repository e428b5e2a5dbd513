/*
 * Attribute for the "cell_businessAccount" template over the global business account list. Its
 * object initializer sets Display to "Name" after the constructor has run, replacing any display
 * value that the constructor set.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class BusinessAccountCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<BusinessAccount>(GlobalVars.GlobalListBusinessAccount, "cell_businessAccount") { Display = "Name" };
    }
}
