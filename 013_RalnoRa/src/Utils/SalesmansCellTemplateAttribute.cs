/*
 * Attribute for the "cell_salesmans" template over the global employee list. The object
 * initializer sets Display to "Name" once the constructor has run.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class SalesmansCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters {
            get => _listCellTemplateAttributeParameters; }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<UserBE>(GlobalVars.GlobalListEmployee, "cell_salesmans")
        {
            Display = "Name"
        };

    }
}
