/*
 * Contract for any source that supplies a list of chart data records.
 */
using System.Collections.Generic;

namespace RalnoRa.Presenter.Charts
{
    public interface ChartDataProvider
    {
        List<ChartDataRecord> getChartData();
    }
}
