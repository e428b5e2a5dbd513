/*
 * Attribute that only supplies the fixed "cell_barcodeAttributeMask" template name for a column.
 */
namespace RalnoRa.Utils
{
    public class BarcodeAttributeMaskCellTemplateAttribute : CellTemplateAttribute
    {
        public override string DataTemplate
        {
            get => "cell_barcodeAttributeMask";              
        }
    }
}
