using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A dashboard chart on three axes (XYDiagram3D): the same points and legend as the 2D one.</summary>
    public class XYDiagram3DViewModel<T> : XYDiagram2DViewModel<T> where T : ChartReport
    {
        public XYDiagram3DViewModel(T model) : base(model)
        {
        }
    }
}
