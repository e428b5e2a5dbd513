using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// The views of a report widget's grid as the dashboard keeps them (ConfigHelper, under the
    /// rows' type): the views and the applied one.
    /// </summary>
    public class LayoutViewBase
    {
        public List<LayoutView> Views { get; set; } = new List<LayoutView>();

        public string AppliedView { get; set; }

        /// <summary>The grid's views, the default view taking the grid's current layout.</summary>
        public static LayoutViewBase GetViews(ILayoutViewData data, string layout)
        {
            var views = data.Views?.ToList() ?? new List<LayoutView>();
            LayoutView defaultView = views.FirstOrDefault(v => v.ViewID == LayoutView.DefaultViewId);
            if (defaultView != null)
                defaultView.LayoutSettings = layout;
            return new LayoutViewBase { Views = views, AppliedView = data.AppliedView };
        }

        public static void SetViews(LayoutViewBase stored, ILayoutViewData data)
        {
            data.Views = new ObservableCollection<LayoutView>(stored.Views);
            data.AppliedView = stored.AppliedView;
        }

        /// <summary>A default view of the grid's layout with the columns it shows (and its details').</summary>
        public static LayoutViewBase CreateDefaultView(ILayoutViewData data, IDetailDescriptorData details, string layout, Type modelType)
        {
            LayoutView view = LayoutView.CreateDefault();
            view.LayoutSettings = layout;
            view.Details = new Dictionary<string, GridDetailDescriptorSettings>
            {
                { modelType.FullName, new GridDetailDescriptorSettings { VisibleColumns = data.ModelColumns.Where(c => c.Visible).Select(c => c.FieldName).ToList() } }
            };
            foreach (GridDetailDescriptor detail in details?.BindingDetailDescriptor?.OfType<GridDetailDescriptor>() ?? Enumerable.Empty<GridDetailDescriptor>())
                view.Details[detail.ModelType.FullName] = new GridDetailDescriptorSettings { VisibleColumns = detail.Columns.Where(c => c.Visible).Select(c => c.FieldName).ToList(), AppliedFilter = detail.AppliedFilter };
            return new LayoutViewBase { Views = new List<LayoutView> { view }, AppliedView = view.ViewID };
        }
    }

    /// <summary>The filters of a report widget's grid as the dashboard keeps them, and the applied one.</summary>
    public class FilterBase
    {
        public List<Filter> Filters { get; set; } = new List<Filter>();

        public string AppliedFilter { get; set; }

        public static FilterBase GetFilters(IFilterData data)
        {
            return new FilterBase { Filters = data.Filters?.ToList() ?? new List<Filter>(), AppliedFilter = data.AppliedFilter };
        }

        public static void SetFilters(FilterBase stored, IFilterData data)
        {
            if (stored == null)
                return;
            data.Filters = new ObservableCollection<Filter>(stored.Filters);
            data.AppliedFilter = stored.AppliedFilter;
        }
    }
}
