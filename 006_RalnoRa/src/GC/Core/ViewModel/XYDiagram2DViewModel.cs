using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A dashboard chart on X and Y axes (XYDiagram2D): a pie's points, with the report's legend shown or not.</summary>
    public class XYDiagram2DViewModel<T> : SimpleDiagram2DViewModel<T> where T : ChartReport
    {
        public XYDiagram2DViewModel(T model) : base(model)
        {
        }

        public bool ShowLegend => Model.ShowLegend;
    }
}
