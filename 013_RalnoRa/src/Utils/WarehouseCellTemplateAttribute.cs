/*
 * Attribute that links a column to the "cell_warehouse" template and the global warehouse list.
 * Parameters returns the object built per instance by the field initializer.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class WarehouseCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<WarehouseBE>(GlobalVars.GlobalListWarehouses, "cell_warehouse");
    }
}
