/*
 * Attribute that links a column to the "cell_family" template and the global item group list.
 * Parameters returns the object built by the field initializer.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class FamilyCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<ItemGroupBE>(GlobalVars.GlobalListItemGroups, "cell_family");
    }
}
