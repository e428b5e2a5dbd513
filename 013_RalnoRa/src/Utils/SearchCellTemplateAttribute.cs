namespace RalnoRa.Utils
{
    /// <summary>
    /// A cell edited by picking a record of another type: the grid shows the records the
    /// parameters' presenter lists (Display shown, Value stored) and a search button. Its data
    /// template is the parameters' DataTemplate, or "cell_search".
    /// </summary>
    public class SearchCellTemplateAttribute : CellTemplateAttribute
    {
        private readonly SearchCellTemplateAttributeParameters _parameters;
        private readonly bool _isCellTemplate;

        public SearchCellTemplateAttribute(SearchCellTemplateAttributeParameters parameters, bool isCellTemplate = false)
        {
            _parameters = parameters;
            _isCellTemplate = isCellTemplate;
        }

        public override string DataTemplate => string.IsNullOrEmpty(_parameters?.DataTemplate) ? "cell_search" : _parameters.DataTemplate;

        public override bool IsCellTemplate => _isCellTemplate;

        public override object Parameters => _parameters;
    }

    /// <summary>
    /// The search cell of a user-defined field (an extra field whose values are records of another
    /// type).
    /// </summary>
    public class CustomSearchCellTemplateAttribute : SearchCellTemplateAttribute
    {
        public CustomSearchCellTemplateAttribute(SearchCellTemplateAttributeParameters parameters, bool isCellTemplate = false)
            : base(parameters, isCellTemplate)
        {
        }
    }
}
