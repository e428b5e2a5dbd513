/*
 * Attribute that picks one of three date templates from its two constructor flags.
 */
namespace RalnoRa.Utils
{
    public class DateCellTemplateAttribute : CellTemplateAttribute
    {
        private string _dataTemplate = "cell_date";

        public DateCellTemplateAttribute(bool isDateTime = false, bool JustTimeValue = false)
        {
            if(isDateTime)
            {
                _dataTemplate = "cell_dateTime";
                // JustTimeValue counts only inside this branch. With (false, true) the template
                // stays "cell_date", (true, false) gives "cell_dateTime" and (true, true) gives
                // "cell_dateTime2".
                if(JustTimeValue)
                {
                    _dataTemplate = "cell_dateTime2";
                }
            }
        }

        public override string DataTemplate
        {
            get => _dataTemplate;
        }
    }
}
