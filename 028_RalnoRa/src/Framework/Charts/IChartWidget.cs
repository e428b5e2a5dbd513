/*
 * Read-only chart widget settings: the series types it allows and whether a legend shows.
 */
using System.Collections.Generic;
namespace RalnoRa.Framework.Charts
{
    public interface IChartWidget
	{
		List<SeriesType> AllowedSeriesType { get; }
		bool ShowLegend { get; }
	}
}
