using System.Collections;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A dashboard pie (SimpleDiagram2D): the points of its chart report, read from the database when it is made; the
    /// series takes each point's argument and value by these members' names.
    /// </summary>
    public class SimpleDiagram2DViewModel<T> where T : ChartReport
    {
        protected readonly T Model;

        public SimpleDiagram2DViewModel(T model)
        {
            Model = model;
            Model.Refresh();
        }

        public string ArgDataMember => nameof(ChartPointData.Argument);

        public string ValueDataMember => nameof(ChartPointData.Value);

        public IList Values => Model.Values;
    }
}
