/*
 * Lists the chart series kinds, each with a Description attribute; for most of them the
 * description is the member's own name.
 */
using System.ComponentModel;

namespace RalnoRa.Framework.Charts
{
    /// <summary>
    /// No member has an explicit value, so each one's number is its position counting from Pie = 0
    /// (PolarPoint is 28); inserting or reordering members renumbers every member after that point.
    /// </summary>
    public enum SeriesType
    {
        /// <summary>
        /// Pie and Donut carry the diagram name SimpleDiagram2D as their description instead of
        /// their own names, the same text as DiagramType.SimpleDiagram2D's display name.
        /// </summary>
        [Description("SimpleDiagram2D")]
        Pie,

        [Description("SimpleDiagram2D")]
        Donut,

        [Description("Area")]
        Area,

        [Description("StackedArea")]
        StackedArea,

        [Description("FullStackedArea.")]
        FullStackedArea,

        [Description("Bubble")]
        Bubble,

        [Description("Point")]
        Point,

        [Description("StepArea")]
        StepArea,

        [Description("RangeArea")]
        RangeArea,

        [Description("SideBySideBar")]
        SideBySideBar,

        [Description("SideBySideStackedBar")]
        SideBySideStackedBar,

        [Description("SideBySideFullStackedBar")]
        SideBySideFullStackedBar,

        [Description("StackedBar")]
        StackedBar,

        [Description("FullStackedBar")]
        FullStackedBar,

        [Description("SideBySideRangeBar")]
        SideBySideRangeBar,

        [Description("OverlappedRangeBar")]
        OverlappedRangeBar,

        [Description("Line")]
        Line,

        [Description("StackedLine")]
        StackedLine,

        [Description("FullStackedLine")]
        FullStackedLine,

        [Description("StepLine")]
        StepLine,

        [Description("ScatterLine")]
        ScatterLine,

        [Description("Stock")]
        Stock,

        [Description("CandleStick")]
        CandleStick,

        [Description("ManhattanBar")]
        ManhattanBar,

        /// <summary>
        /// The three Radar members come before the three Polar members and use the same Area, Line
        /// and Point variants in the same order.
        /// </summary>
        [Description("RadarArea")]
        RadarArea,

        [Description("RadarLine")]
        RadarLine,

        [Description("RadarPoint")]
        RadarPoint,

        [Description("PolarArea")]
        PolarArea,

        [Description("PolarLine")]
        PolarLine,

        [Description("PolarPoint")]
        PolarPoint
    }

}
