/*
 * Picks a date template from two flags. No flags give cell_date, isDateTime gives cell_dateTime,
 * and isDateTime together with JustTimeValue gives cell_dateTime2.
 */
namespace RalnoRa.Utils
{
    public class DateCellTemplateAttribute : CellTemplateAttribute
    {

        #region Constructors

		public DateCellTemplateAttribute(bool isDateTime = false, bool JustTimeValue = false)
        {
            if (isDateTime)
            {
				_dataTemplate = "cell_dateTime";

				// JustTimeValue matters only inside this branch; on its own it leaves cell_date.
				if(JustTimeValue)
					_dataTemplate = "cell_dateTime2";
            }
        }

        #endregion

        #region Properties

        private string _dataTemplate = "cell_date";

        #endregion

        #region Getters / Setters

        public override string DataTemplate
        {
            get
            {
                return _dataTemplate;
            }
        }

        #endregion
    }
}
