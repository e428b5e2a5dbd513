/*
 * Attribute that always returns the fixed "cell_tax" template name, held in a field that is never
 * reassigned.
 */
namespace RalnoRa.Utils
{
    public class PercentageCellTemplateAttribute : CellTemplateAttribute
    {
        public override string DataTemplate
        {
            get => _dataTemplate;
        }

        private string _dataTemplate = "cell_tax";
    }
}
