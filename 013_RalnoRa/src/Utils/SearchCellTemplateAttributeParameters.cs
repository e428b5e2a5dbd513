/*
 * Generic search cell parameters that fill the non-generic base from a presenter of T. The type is
 * typeof(T), the value field is "Id" and the display field is "Description".
 */
namespace RalnoRa.Utils
{
    public class SearchCellTemplateAttributeParameters<T> : SearchCellTemplateAttributeParameters
    {
        /// <summary>
        /// Chains to the main constructor with a null presenter and a null template, so the fixed
        /// Id and Description defaults are still applied.
        /// </summary>
        public SearchCellTemplateAttributeParameters() : this(null, null)
        {
        }

        public SearchCellTemplateAttributeParameters(RalnoRa.Framework.PresenterBase<T> presenter, string dataTemplate = null) 
        {
            Presenter = presenter;
            Type = typeof(T);
            Value = "Id";
            Display = "Description";
            DataTemplate = dataTemplate;
        }
    }
}
