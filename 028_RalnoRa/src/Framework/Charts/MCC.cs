/*
 * The static constructor fills SeriesTypeCompatibility, a lookup from six DiagramType values to
 * the SeriesType values allowed on each. The table is built once, before the class is first used,
 * so readers need no setup. For example, SeriesTypeCompatibility[DiagramType.Radar] yields
 * RadarArea, RadarLine and RadarPoint. A DiagramType outside the six throws KeyNotFoundException
 * from the indexer, so such values need TryGetValue or ContainsKey.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalnoRa.Framework.Charts
{
    public class MCC
    {
        static MCC()
        {
            // Dictionary.Add throws on a repeated key, so each DiagramType can be added only once;
            // supporting another diagram means adding another Add block here.
            SeriesTypeCompatibility = new Dictionary<DiagramType, ObservableCollection<SeriesType>>();
            // XYCircular and FreeCircular get separate collections with the same two members, so
            // editing one list leaves the other unchanged.
            SeriesTypeCompatibility.Add(DiagramType.XYCircular,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.Pie,
                                                SeriesType.Donut
                                            });

            // The Cartesian list is the broadest, with 21 series types. Several of them, such as
            // Area, StackedArea, FullStackedArea, SideBySideBar, Bubble and Point, are also
            // allowed on Manhattan, so a series type can appear under more than one diagram.
            SeriesTypeCompatibility.Add(DiagramType.XYCartesian,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.Area,
                                                SeriesType.StackedArea,
                                                SeriesType.FullStackedArea,
                                                SeriesType.StepArea,
                                                SeriesType.RangeArea,
                                                SeriesType.SideBySideBar,
                                                SeriesType.SideBySideStackedBar,
                                                SeriesType.SideBySideFullStackedBar,
                                                SeriesType.StackedBar,
                                                SeriesType.FullStackedBar,
                                                SeriesType.SideBySideRangeBar,
                                                SeriesType.OverlappedRangeBar,
                                                SeriesType.Bubble,
                                                SeriesType.Line,
                                                SeriesType.StackedLine,
                                                SeriesType.FullStackedLine,
                                                SeriesType.StepLine,
                                                SeriesType.ScatterLine,
                                                SeriesType.Point,
                                                SeriesType.Stock,
                                                SeriesType.CandleStick
                                            });

            SeriesTypeCompatibility.Add(DiagramType.Radar,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.RadarArea,
                                                SeriesType.RadarLine,
                                                SeriesType.RadarPoint
                                            });

            SeriesTypeCompatibility.Add(DiagramType.Polar,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.PolarArea,
                                                SeriesType.PolarLine,
                                                SeriesType.PolarPoint
                                            });

            SeriesTypeCompatibility.Add(DiagramType.FreeCircular,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.Pie,
                                                SeriesType.Donut
                                            });

            // ManhattanBar appears only in this list, so it is compatible with Manhattan diagrams
            // alone. All the other six types here are also in the Cartesian list.
            SeriesTypeCompatibility.Add(DiagramType.Manhattan,
                                        new ObservableCollection<SeriesType>()
                                            {
                                                SeriesType.Area,
                                                SeriesType.StackedArea,
                                                SeriesType.FullStackedArea,
                                                SeriesType.SideBySideBar,
                                                SeriesType.ManhattanBar,
                                                SeriesType.Bubble,
                                                SeriesType.Point
                                            });
        }

        /// <summary>
        /// The field is public static and not readonly. Reassigning it, or adding or removing items
        /// in one of its collections, changes the compatibility answer for every reader in the
        /// process.
        /// </summary>
        public static Dictionary<DiagramType, ObservableCollection<SeriesType>> SeriesTypeCompatibility;
    }
}
