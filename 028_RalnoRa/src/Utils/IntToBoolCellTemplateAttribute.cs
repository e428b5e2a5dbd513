/*
 * Names the cell_int_to_bool template for a column and overrides nothing else. Parameters,
 * alignment and IsCellTemplate come from CellTemplateAttribute.
 */
namespace RalnoRa.Utils
{
  public  class IntToBoolCellTemplateAttribute : CellTemplateAttribute
    {

               #region Constructors

        public IntToBoolCellTemplateAttribute()
        {
        }

        #endregion

        #region Properties

        private const string _dataTemplate = "cell_int_to_bool";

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
