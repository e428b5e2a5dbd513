/*
 * Column attribute that only supplies the cell_percentage_completed template name. Parameters,
 * alignment and IsCellTemplate are left to CellTemplateAttribute, and the constructor takes no
 * arguments.
 */
namespace RalnoRa.Utils
{
  public  class PercentageCompletedCellTemplateAttribute : CellTemplateAttribute
    {

                #region Constructors

        public PercentageCompletedCellTemplateAttribute()
        {
        }

        #endregion

        #region Properties

        private string _dataTemplate = "cell_percentage_completed";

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
