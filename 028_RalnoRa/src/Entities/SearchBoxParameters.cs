/*
 * A plain property bag of search box settings: a source object, field and holder names as strings,
 * and behaviour flags. It has no logic, so what each value means depends on the code that reads
 * it.
 */
namespace RalnoRa.Entities
{
    public class SearchBoxParameters
    {        
        public SearchBoxParameters()
        {
        }

        /// <summary>
        /// Typed as object, so no shape of the source is checked here.
        /// </summary>
        public object Source { get; set; }

        public string EntityField { get; set; }

        public string EntityDescriptionField { get; set; }

        public string EntityDescriptionHolder { get; set; }

        public string CurrentEntityHolder { get; set; }

        public string GlobalListHolder { get; set; }

        public string PresenterHolder { get; set; }

        public bool NewEntityButtonVisible { get; set; }

        public string ReturnEntityHolder { get; set; }

        public bool AllowFilteredSearch { get; set; }

        public bool FocusNextEnabled { get; set; }

        public bool SearchWhenZero { get; set; }

        public bool SearchExtraTable { get; set; }

        public bool SearchDynamicReport { get; set; }

        public string DynamicReportGuidHolder { get; set; }
    }
}
