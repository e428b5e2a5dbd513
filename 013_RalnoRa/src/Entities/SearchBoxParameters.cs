/*
 * Plain auto-property bag: one untyped Source object, eight string names and six boolean flags. It
 * has no logic, so every value is used exactly as set by the caller.
 */
namespace RalnoRa.Entities
{
    public class SearchBoxParameters
    {
        /// <summary>
        /// Typed as object, so consumers must cast Source to whatever type they expect.
        /// </summary>
        public object Source             { get; set; }
        public string EntityField        { get; set; }
        public string EntityDescriptionField { get; set; }
        public string EntityDescriptionHolder { get; set; }
        public string CurrentEntityHolder { get; set; }
        public string GlobalListHolder { get; set; }
        public string PresenterHolder { get; set; }
        /// <summary>
        /// Each bool defaults to false, so every option is off unless explicitly set.
        /// </summary>
        public bool NewEntityButtonVisible { get; set; }
        public string ReturnEntityHolder { get; set; }
        public bool AllowFilteredSearch { get; set; }
        public bool FocusNextEnabled { get; set; }
        public bool SearchWhenZero { get; set; }
        public bool SearchExtraTable { get; set; }
        public bool SearchDynamicReport { get; set; }
        public string DynamicReportGuidHolder { get; set; }
        
        public SearchBoxParameters() { }
    }
}
