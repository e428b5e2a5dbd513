/*
 * Attribute that links a column to the "cell_barcodeType" template and the global item barcode
 * type list. The parameters object is built per attribute instance and returned by Parameters.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class BarcodeTypeCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<ItemBarcodeTypeBE>(GlobalVars.GlobalListItemBarcodeTypeBE, "cell_barcodeType");
    }
}
