/*
 * Contract for a filterable data source: its saved filters, the applied filter string, the columns
 * and model type to filter on, and a save key.
 */
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.Model
{
    public interface IFilterData
    {
        ObservableCollection<Filter> Filters { get; set; }
        string AppliedFilter { get; set; }
        ObservableCollection<RalnoRa.Framework.Column> GetColumnsToFilter();
        System.Type GetColumnsModelType();
        string SaveId { get; }
    }
}
