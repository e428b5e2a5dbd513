/*
 * Contract for data that exposes layout views: the initial and applied view identifiers, default
 * grid settings, the saved views and the model's columns.
 */
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.Model
{
    public interface ILayoutViewData
    {
        string IntialViewId { get; set; }
        string AppliedView { get; set; }
        string DefaultGridSettings { get; }
        ObservableCollection<LayoutView> Views { get; set; }
        ObservableCollection<RalnoRa.Framework.Column> ModelColumns { get; }
    }
}
