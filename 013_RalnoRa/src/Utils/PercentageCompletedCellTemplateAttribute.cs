/*
 * Attribute that always returns the fixed "cell_percentage_completed" template name, held in a
 * field that is never reassigned.
 */
namespace RalnoRa.Utils
{
    public class PercentageCompletedCellTemplateAttribute : CellTemplateAttribute
    {
        public override string DataTemplate
        {
            get => _dataTemplate;
        }

        private string _dataTemplate = "cell_percentage_completed";
    }
}
