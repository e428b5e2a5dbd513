/*
 * Holds a static lookup from each chart diagram type to the series types that may be drawn on it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalnoRa.Framework.Charts
{
    /// <summary>
    /// Only a static field; nothing is instantiated or computed here.
    /// </summary>
    public class MCC
    {
        /// <summary>
        /// Six diagram types are keyed. Each value is its own ObservableCollection, so the
        /// identical Pie and Donut lists for the 2D and 3D simple diagrams are separate objects,
        /// and editing one leaves the other unchanged. The 2D XY list has 21 entries and the 3D one
        /// has 7, with ManhattanBar only in 3D. The field is public and writable and the
        /// collections are mutable, so a change made anywhere affects every reader. Indexing with a
        /// type that is not a key throws KeyNotFoundException; TryGetValue avoids that.
        /// </summary>
        public static Dictionary<DiagramType, ObservableCollection<SeriesType>> SeriesTypeCompatibility =
         new Dictionary<DiagramType, ObservableCollection<SeriesType>>()
            {
                {
                    DiagramType.SimpleDiagram2D,
                    new ObservableCollection<SeriesType>() { SeriesType.Pie, SeriesType.Donut}
                },
                {
                    DiagramType.XYDiagram2D,
                    new ObservableCollection<SeriesType>(){SeriesType.Area, SeriesType.StackedArea, SeriesType.FullStackedArea,
                                        SeriesType.StepArea,SeriesType.RangeArea,SeriesType.SideBySideBar,SeriesType.SideBySideStackedBar,
                                        SeriesType.SideBySideFullStackedBar,SeriesType.StackedBar,SeriesType.FullStackedBar,
                                        SeriesType.SideBySideRangeBar,SeriesType.OverlappedRangeBar,SeriesType.Bubble,SeriesType.Line, 
                                        SeriesType.StackedLine,SeriesType.FullStackedLine,SeriesType.StepLine,
                                        SeriesType.ScatterLine,SeriesType.Point,SeriesType.Stock,SeriesType.CandleStick}
                },
                {
                    DiagramType.RadarDiagram2D,
                    new ObservableCollection<SeriesType>() { SeriesType.RadarArea, SeriesType.RadarLine,SeriesType.RadarPoint}
                },
                {
                    DiagramType.PolarDiagram2D,
                    new ObservableCollection<SeriesType>(){SeriesType.PolarArea, SeriesType.PolarLine, SeriesType.PolarPoint}
                },
                {
                    DiagramType.SimpleDiagram3D,
                    new ObservableCollection<SeriesType>() { SeriesType.Pie, SeriesType.Donut}
                },
                {
                    DiagramType.XYDiagram3D,
                    new ObservableCollection<SeriesType>() {SeriesType.Area, SeriesType.StackedArea, SeriesType.FullStackedArea, SeriesType.SideBySideBar, SeriesType.ManhattanBar, SeriesType.Bubble, SeriesType.Point}
                }
            };
    }
}
