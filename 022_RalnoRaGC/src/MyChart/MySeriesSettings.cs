/*
 * Describes how series labels read: which parts of a point to show, plus the numeric options for
 * values and arguments. MyChartControl uses it when ShowSeriesLabel is on.
 */
using DevExpress.Xpf.Charts;

namespace MyChart
{
    public class MySeriesSettings
    {
        private PointView _PointView;
        private NumericOptions _ValueNumOptions;
        private NumericOptions _ArgNumOptions;

        public NumericOptions ValueNumOptions
        {
            get { return _ValueNumOptions; }
            set { _ValueNumOptions = value; }
        }

        public NumericOptions ArgNumOptions
        {
            get { return _ArgNumOptions; }
            set { _ArgNumOptions = value; }
        }
        public PointView PointView { get { return _PointView; } set { _PointView = value; } }

        /// <summary>
        /// MyChartControl's label switch does not match SeriesValuesAndPercent, so labels get an
        /// empty pattern. ValueNumOptions stays null, yet MyChartControl reads its Format whenever
        /// labels are on.
        /// </summary>
        public MySeriesSettings()
        {
            PointView = PointView.SeriesValuesAndPercent;
        }
        /// <summary>
        /// Sets only the point view, so both numeric options stay null.
        /// </summary>
        public MySeriesSettings(PointView pv)
        {
            _PointView = pv;
        }

        public MySeriesSettings(PointView pv, NumericOptions valueNumOption, NumericOptions argNumOptions)
        {
            _PointView = pv;
            _ValueNumOptions = valueNumOption;
            ArgNumOptions = argNumOptions;
        }

    }
}
