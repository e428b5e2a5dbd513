/*
 * Holds the options that MyChartControl reads when it builds a chart: titles, legend and label
 * switches, animation, series label settings, palette and rotation. The constructors fill growing
 * subsets of these options. Every constructor except the parameterless one sets Animate to true,
 * and ShowSeriesLabel is true only in the titles-only constructor or when it is passed in.
 */
using System.Collections.Generic;
using DevExpress.Xpf.Charts;
using RalnoRa.Framework.Charts;

namespace MyChart
{
    public class MyChartSetting
    {
        private MySeriesSettings _SeriesSettings;
        private List<MyTitle> _Titles;
        private bool _ShowLegend;
        private bool _ShowSeriesLabel;
        private bool _Animate;

        private PaletteName _Palette;
        private int _NumPanes;

        public int NumPanes
        {
            get { return _NumPanes; }
            set { _NumPanes = value; }
        }

        public PaletteName Palette
        {
            get { return _Palette; }
            set { _Palette = value; }
        }

        public bool Animate
        {
            get { return _Animate; }
            set { _Animate = value; }
        }

        public bool ShowSeriesLabel
        {
            get { return _ShowSeriesLabel; }
            set { _ShowSeriesLabel = value; }
        }
        public bool ShowLegend
        {
            get { return _ShowLegend; }
            set { _ShowLegend = value; }
        }

        public List<MyTitle> Titles
        {
            get { return _Titles; }
            set { _Titles = value; }
        }

        public MySeriesSettings SeriesSettings
        {
            get { return _SeriesSettings; }
            set { _SeriesSettings = value; }
        }

        // Whether the chart's axes are to be transformed to a different orientation, where arguments are displayed along the y-axis, and values are displayed along the x-axis.
        private bool _rotated;
        /// <summary>
        /// No constructor sets Rotated, so it stays false unless it is assigned through this
        /// property.
        /// </summary>
        public bool Rotated
        {
            get { return _rotated; }
            set { _rotated = value; }
        }

        /// <summary>
        /// Leaves every field at its default, so Titles and SeriesSettings are null.
        /// MyChartControl's settings constructor needs Titles set before use.
        /// </summary>
        public MyChartSetting()
        {
        }

        /// <summary>
        /// This is the only constructor that turns series labels on without being asked. The new
        /// MySeriesSettings starts with the SeriesValuesAndPercent point view.
        /// </summary>
        public MyChartSetting(List<MyTitle> titles)
        {
            this.Titles = titles;
            this._ShowLegend = true;
            this.ShowSeriesLabel = true;
            this._SeriesSettings = new MySeriesSettings();
            Animate = true;
        }

        /// <summary>
        /// Series labels stay off here, because _ShowSeriesLabel keeps its default of false.
        /// </summary>
        public MyChartSetting(List<MyTitle> titles, bool showLegend)
        {
            this.Titles = titles;
            this._ShowLegend = showLegend;
            this._SeriesSettings = new MySeriesSettings();
            Animate = true;
        }

        public MyChartSetting(List<MyTitle> titles, bool showLegend, bool showSeriesLabel)
        {
            this.Titles = titles;
            this._ShowLegend = showLegend;
            this._ShowSeriesLabel = showSeriesLabel;
            this._SeriesSettings = new MySeriesSettings();
            Animate = true;
        }

        /// <summary>
        /// seriesSettings is stored as given, so the caller and this object share the same
        /// instance. A null value fails once labels are built.
        /// </summary>
        public MyChartSetting(List<MyTitle> titles, bool showLegend, bool showSeriesLabel, MySeriesSettings seriesSettings)
        {
            this.Titles = titles;
            this._ShowLegend = showLegend;
            this._ShowSeriesLabel = showSeriesLabel;
            this._SeriesSettings = seriesSettings;
            Animate = true;
        }

        /// <summary>
        /// Palette is set only in this constructor. The other constructors leave it at the enum's
        /// default value.
        /// </summary>
        public MyChartSetting(List<MyTitle> titles, bool showLegend, bool showSeriesLabel, MySeriesSettings seriesSettings, PaletteName palette)
        {
            this.Titles = titles;
            this._ShowLegend = showLegend;
            this._ShowSeriesLabel = showSeriesLabel;
            this._SeriesSettings = seriesSettings;
            Animate = true;
            _Palette = palette;
        }
    }
}
