/*
 * Column attribute that only names the cell_tax template; every other member is inherited from
 * CellTemplateAttribute. The name sits in an instance field, not a constant.
 */
namespace RalnoRa.Utils
{
   public class PercentageCellTemplateAttribute : CellTemplateAttribute
    {

        #region Constructors

        public PercentageCellTemplateAttribute()
        {
        }

        #endregion

        #region Properties

        private string _dataTemplate = "cell_tax";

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
