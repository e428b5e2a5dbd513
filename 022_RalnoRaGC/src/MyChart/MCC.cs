/*
 * Holds one static table that lists, for each diagram type, the series types that diagram accepts.
 * The table is built the first time the class is used, and every caller shares the same instance.
 * Its lists are ObservableCollections, so UI code can bind to them and see any change made to
 * them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Framework.Charts;

namespace MyChart
{
    public class MCC
    {
        public MCC()
        {

        }

        /// <summary>
        /// Simple2d and Simple3d list the same two types, Pie2d and Donut2d. The field is public,
        /// static and not readonly, so any code can replace the whole table or edit one of its
        /// lists, and every reader then sees that change.
        /// </summary>
        public static Dictionary<DiagramType, ObservableCollection<SeriesType>> SeriesTypeCompatibility = new Dictionary<DiagramType, ObservableCollection<SeriesType>>() 
        { { DiagramType.Simple2d, new ObservableCollection<SeriesType>() { SeriesType.Pie2d, SeriesType.Donut2d } },

                        { DiagramType.Cartesian2d, new ObservableCollection<SeriesType>() { SeriesType.AreaSideBySide,
                            SeriesType.AreaStacked, SeriesType.AreaFullStacked,
                            SeriesType.Radar, SeriesType.Area, SeriesType.BarSideBySide, SeriesType.BarSideBySideStacked,
                            SeriesType.BarSideBySideFullStacked, SeriesType.BarStacked, SeriesType.BarFullStacked, SeriesType.RangeBarSideBySide,
                            SeriesType.RangeBarOverlapped, SeriesType.Bubble, SeriesType.Line, SeriesType.LineStacked, SeriesType.LineFullStacked,
                            SeriesType.LineStep, SeriesType.LineScatter, SeriesType.Point, SeriesType.Stock, SeriesType.CandleStick } }, 
                        
                        { DiagramType.Radar2d, new ObservableCollection<SeriesType>() { SeriesType.RadarArea, SeriesType.RadarLine, SeriesType.RadarPoint } }, 
                        { DiagramType.Radar3d, new ObservableCollection<SeriesType>() { SeriesType.PolarArea, SeriesType.PolarLine, SeriesType.PolarPoint } }, 
                        { DiagramType.Simple3d, new ObservableCollection<SeriesType>() { SeriesType.Pie2d, SeriesType.Donut2d } }, 
        { DiagramType.Cartesian3d, new ObservableCollection<SeriesType>() { SeriesType.AreaSideBySide, SeriesType.AreaStacked,
            SeriesType.AreaFullStacked, SeriesType.BarSideBySide, SeriesType.BarSeries3D, SeriesType.Bubble,
            SeriesType.Point } } };
    }
}
