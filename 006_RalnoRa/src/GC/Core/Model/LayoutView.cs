using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// A view saved for a grid (stored as JSON in a FilterAndViewSettings of its screen): the
    /// grid's layout, the columns shown in its details, who made it and who may use it. The view
    /// with ViewID "0" is the screen's default view.
    /// </summary>
    public class LayoutView
    {
        public const string DefaultViewId = "0";

        public string ViewID { get; set; }
        public string Description { get; set; }

        /// <summary>The grid's layout as the grid saves it.</summary>
        public string LayoutSettings { get; set; }

        /// <summary>The settings of the detail grids, by the detail rows' type.</summary>
        public Dictionary<string, GridDetailDescriptorSettings> Details { get; set; }

        public string Observations { get; set; }

        /// <summary>The view the screen opens with (its user's initial view).</summary>
        public bool IsDefault { get; set; }

        /// <summary>The grid's filter (its filter criteria as text).</summary>
        public string AppliedFilter { get; set; }

        public string FilterDescription { get; set; }

        /// <summary>The filter as the filter editor shows it.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria
        {
            get { return string.IsNullOrEmpty(AppliedFilter) ? null : DevExpress.Data.Filtering.CriteriaOperator.Parse(AppliedFilter); }
            set { AppliedFilter = value?.ToString(); }
        }

        /// <summary>The grid's sorting, by column field name, in the order it is applied.</summary>
        public Dictionary<string, DevExpress.Data.ColumnSortOrder> ColumnsSort { get; set; } = new Dictionary<string, DevExpress.Data.ColumnSortOrder>();

        public bool AutoGenerateReport { get; set; }
        public int PermissionType { get; set; }
        public int UserCreation { get; set; }

        public static LayoutView CreateDefault()
        {
            return new LayoutView { ViewID = DefaultViewId, Description = RalnoRa.Utils.Localization.Language.Translate(33098) };
        }
    }
}
