/*
 * A chart widget's allowed series types and whether it shows a legend.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Framework.Charts
{
    public interface IChartWidget
    {
        List<SeriesType> AllowedSeriesType { get; }
        Boolean ShowLegend { get; }
    }
}
