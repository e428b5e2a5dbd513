/*
 * Builds a DevExpress ChartControl from a diagram type and a list of MySeries descriptions, with
 * an optional MyChartSetting for styling. Each constructor calls BuildDiagram, which picks the
 * DevExpress diagram class for the diagram type and creates one library series per MySeries,
 * copying its data source, argument member, value member and display name. The settings
 * constructor then applies animation, the legend, a label pattern with a number format for each
 * series, the titles and the palette. It stores _setting before calling BuildDiagram, because the
 * XY 2D branch reads the Rotated flag from it.
 */
using System.Collections.Generic;
using DevExpress.Xpf.Charts;
using RalnoRa.Framework.Charts;
using RalnoRa.Utils;

namespace MyChart
{

    public class MyChartControl : ChartControl
    {
        /// <summary>
        /// Only the settings constructor assigns this field. While it is null, BuildDiagram builds
        /// XY 2D diagrams unrotated.
        /// </summary>
        MyChartSetting _setting;

        public MyChartControl() : base()
        {

        }


        /// <summary>
        /// Without settings, the chart animates on data change and always shows a legend.
        /// </summary>
        public MyChartControl(DiagramType diagramType, List<MySeries> series) : base()
        {
            // Each pass builds the diagram from the whole list rather than from s alone, and the
            // diagram from the last pass is the one kept. An empty list leaves Diagram,
            // AnimationMode and Legend unset.
            foreach (MySeries s in series)
            {
                SeriesType st = s.SeriesType;
                this.Diagram = BuildDiagram(diagramType, series);
                this.AnimationMode = DevExpress.Xpf.Charts.ChartAnimationMode.OnDataChanged;
                this.Legend = new DevExpress.Xpf.Charts.Legend();
            }
        }

        /// <summary>
        /// settings and its Titles list must be non-null. SeriesSettings and its ValueNumOptions
        /// must also be non-null whenever ShowSeriesLabel is true.
        /// </summary>
        public MyChartControl(DiagramType diagramType, List<MySeries> series, MyChartSetting settings)
            : base()
        {
            // This is assigned before BuildDiagram runs so that the XY 2D branch can read Rotated.
            _setting = settings;

            foreach (MySeries s in series)
            {
                SeriesType st = s.SeriesType;
                // Animation and the legend are only ever switched on here. A false flag leaves the
                // control's own default in place.
                if (settings.Animate)
                {this.AnimationMode = DevExpress.Xpf.Charts.ChartAnimationMode.OnDataChanged;}
                this.Diagram = BuildDiagram(diagramType, series);
                if (settings.ShowLegend)
                {this.Legend = new DevExpress.Xpf.Charts.Legend();}
                if (settings.ShowSeriesLabel)
                {
                    // Labels go on the series of the diagram built just above, so each pass labels
                    // a freshly created set of series.
                    foreach (DevExpress.Xpf.Charts.Series ser in Diagram.Series)
                    {
                        // The pattern starts empty. A PointView that none of the branches below
                        // matches leaves it empty, and SeriesValuesAndPercent, the
                        // MySeriesSettings default, is such a value.
                        ser.Label = new SeriesLabel() { TextPattern = "" };
                        ser.LabelsVisibility = true;
                        if (settings.SeriesSettings.PointView == PointView.ArgumentOnly)
                        { ser.Label.TextPattern = "{A}"; }
                        else if (settings.SeriesSettings.PointView == PointView.ArgumentAndValues)
                        {
                            // Pie series use {VP}, the point's share of the whole, and other
                            // series use {V}, the raw value. The <NM> marker shows where the
                            // number format is inserted further down.
                            if (ser is DevExpress.Xpf.Charts.PieSeries2D) { ser.Label.TextPattern = ("{A} {VP:<NM>}"); }
                            else { ser.Label.TextPattern = ("{A} {V:<NM>}"); }
                        }
                        else if (settings.SeriesSettings.PointView == PointView.ValuesOnly)
                        {
                            if (ser is DevExpress.Xpf.Charts.PieSeries2D) { ser.Label.TextPattern = ("{VP:<NM>}"); }
                            else { ser.Label.TextPattern = ("{V:<NM>}"); }
                        }
                        else if (settings.SeriesSettings.PointView == PointView.SeriesOnly)
                        {
                            // {S} shows the series name. It has no <NM> marker, so the format step
                            // below leaves it unchanged.
                            ser.Label.TextPattern = "{S}";
                        }

                        // The number format that replaces the <NM> marker is chosen from
                        // ValueNumOptions.Format.
                        string numFormat = "";
                        if (settings.SeriesSettings.ValueNumOptions.Format == NumericFormat.Currency)
                        { numFormat = RalnoRa.Utils.GlobalVars.GlobalCurrency.MaskCurrency(false, true); }
                        else if (settings.SeriesSettings.ValueNumOptions.Format == NumericFormat.Percent)
                        { numFormat = "P0"; }
                        else if (settings.SeriesSettings.ValueNumOptions.Format == NumericFormat.Number)
                        { numFormat = GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask(); }
                        // Example: with Percent on a bar series in ArgumentAndValues mode, "{A}
                        // {V:<NM>}" becomes "{A} {V:P0}". A format that none of the branches
                        // matches leaves numFormat empty, which gives "{A} {V:}".
                        ser.Label.TextPattern = ser.Label.TextPattern.Replace(":<NM>", ":" + numFormat);
                    }
                }
            }

            // Titles are added after the series loop, so they are added once however many series
            // there are.
            foreach (MyTitle t in settings.Titles)
            { this.Titles.Add(t); }

            // getPalette returns null for any PaletteName it has no case for, and that null is
            // then assigned to Palette.
            this.Palette = getPalette(settings.Palette);

        }
        /// <summary>
        /// Returns a new diagram that holds one library series per MySeries, or null for a diagram
        /// type without a case. The MySeries objects serve only as descriptions and are never added
        /// to the diagram themselves.
        /// </summary>
        public Diagram BuildDiagram(DiagramType diagramType, List<MySeries> mySeries)
        {
            Diagram diagram = null;
            switch (diagramType)
            {
                case DiagramType.SimpleDiagram2D:
                    {
                        diagram = new SimpleDiagram2D();
                        foreach (MySeries s in mySeries)
                        {
                            // LineSeries2D is the fallback here, so in a simple diagram any type
                            // other than Pie or Donut becomes a line series.
                            Series ser = new LineSeries2D();
                            switch (s.SeriesType)
                            {
                                case SeriesType.Pie:
                                    // Donut maps to the same pie series as Pie, so the two
                                    // look the same.
                                    ser = new PieSeries2D();
                                    break;
                                case SeriesType.Donut:
                                    ser = new PieSeries2D();
                                    break;
                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            // Unlike the other branches, this one names the series after its
                            // argument member rather than the MySeries display name.
                            ser.DisplayName = s.ArgumentDataMember;
                            ser.ShowInLegend = true;
                            // Legend items show each point's argument and value, for example
                            // "North: 120".
                            ser.LegendTextPattern = "{A}: {V}";
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }
                case DiagramType.XYDiagram2D:
                    {
                        // Rotated is false when no settings were stored. Bitmap caching of the
                        // series is switched off.
                        diagram = new XYDiagram2D()
                        {
                            Rotated = _setting != null && _setting.Rotated,
                            AllowSeriesBitmapCaching = false
                        };
                        foreach (MySeries s in mySeries)
                        {
                            // A SeriesType with no case in this switch leaves ser null, and the
                            // DataSource assignment below then throws NullReferenceException.
                            Series ser = null;
                            switch (s.SeriesType)
                            {
                                case SeriesType.Area:
                                    ser = new AreaSeries2D();
                                    break;
                                case SeriesType.StackedArea:
                                    ser = new AreaStackedSeries2D();
                                    break;
                                case SeriesType.FullStackedArea:
                                    ser = new AreaFullStackedSeries2D();
                                    break;

                                case SeriesType.RadarLine:
                                    // RadarLine maps to a full-stacked area series, not to a radar
                                    // series.
                                    ser = new AreaFullStackedSeries2D();
                                    break;
                                case SeriesType.RadarArea:
                                    ser = new RadarAreaSeries2D();
                                    break;
                                case SeriesType.SideBySideBar:
                                    ser = new BarSideBySideSeries2D();
                                    (ser as BarSideBySideSeries2D).ColorEach = true;
                                    (ser as BarSideBySideSeries2D).LegendTextPattern = "{A}";
                                    break;
                                case SeriesType.SideBySideStackedBar:
                                    ser = new BarSideBySideStackedSeries2D();
                                    break;
                                case SeriesType.SideBySideFullStackedBar:
                                    ser = new BarSideBySideFullStackedSeries2D();
                                    break;
                                case SeriesType.StackedBar:
                                    ser = new BarStackedSeries2D();
                                    break;
                                case SeriesType.FullStackedBar:
                                    ser = new BarFullStackedSeries2D();
                                    break;
                                case SeriesType.SideBySideRangeBar:
                                    ser = new RangeBarSideBySideSeries2D();
                                    break;
                                case SeriesType.OverlappedRangeBar:
                                    ser = new RangeBarOverlappedSeries2D();
                                    break;
                                case SeriesType.Bubble:
                                    ser = new BubbleSeries2D();
                                    break;
                                case SeriesType.Line:
                                    ser = new LineSeries2D();
                                    break;
                                case SeriesType.StackedLine:
                                    ser = new LineStackedSeries2D();
                                    break;
                                case SeriesType.FullStackedLine:
                                    ser = new LineFullStackedSeries2D();
                                    break;
                                case SeriesType.StepLine:
                                    ser = new LineStepSeries2D();
                                    break;
                                case SeriesType.ScatterLine:
                                    ser = new LineScatterSeries2D();
                                    break;
                                case SeriesType.Point:
                                    ser = new PointSeries2D();
                                    break;
                                case SeriesType.Stock:
                                    ser = new StockSeries2D();
                                    break;
                                case SeriesType.CandleStick:
                                    ser = new CandleStickSeries2D();
                                    break;

                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            // From this branch on, every series is named from
                            // MySeries.DisplayName.
                            ser.DisplayName = s.DisplayName;
                            ser.ShowInLegend = true;
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }
                case DiagramType.RadarDiagram2D:
                    {
                        diagram = new RadarDiagram2D();
                        foreach (MySeries s in mySeries)
                        {
                            // Only Area, RadarLine and RadarPoint are handled here, and Area
                            // produces a radar area series.
                            Series ser = null;
                            switch (s.SeriesType)
                            {
                                case SeriesType.Area:
                                    ser = new RadarAreaSeries2D();
                                    break;
                                case SeriesType.RadarLine:
                                    ser = new RadarLineSeries2D();
                                    break;
                                case SeriesType.RadarPoint:
                                    ser = new RadarPointSeries2D();
                                    break;
                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            ser.DisplayName = s.DisplayName;
                            ser.ShowInLegend = true;
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }
                case DiagramType.PolarDiagram2D:
                    {
                        diagram = new PolarDiagram2D();
                        foreach (MySeries s in mySeries)
                        {
                            // Only the three polar types have cases, so any other type leaves ser
                            // null.
                            Series ser = null;
                            switch (s.SeriesType)
                            {
                                case SeriesType.PolarArea:
                                    ser = new PolarAreaSeries2D();
                                    break;
                                case SeriesType.PolarLine:
                                    ser = new PolarLineSeries2D();
                                    break;
                                case SeriesType.PolarPoint:
                                    ser = new PolarPointSeries2D();
                                    break;
                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            ser.DisplayName = s.DisplayName;
                            ser.ShowInLegend = true;
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }
                case DiagramType.SimpleDiagram3D:
                    {
                        diagram = new SimpleDiagram3D();
                        foreach (MySeries s in mySeries)
                        {
                            Series ser = null;
                            switch (s.SeriesType)
                            {
                                // Pie and Donut both produce a PieSeries3D.
                                case SeriesType.Pie:
                                    ser = new PieSeries3D();
                                    break;
                                case SeriesType.Donut:
                                    ser = new PieSeries3D();
                                    break;
                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            ser.DisplayName = s.DisplayName;
                            ser.ShowInLegend = true;
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }
                case DiagramType.XYDiagram3D:
                    {
                        diagram = new XYDiagram3D();
                        foreach (MySeries s in mySeries)
                        {
                            Series ser = null;
                            switch (s.SeriesType)
                            {
                                case SeriesType.Area:
                                    ser = new AreaSeries3D();
                                    break;
                                case SeriesType.StackedArea:
                                    ser = new AreaStackedSeries3D();
                                    break;
                                case SeriesType.FullStackedArea:
                                    ser = new AreaFullStackedSeries3D();
                                    break;
                                case SeriesType.FullStackedBar:
                                    ser = new BarFullStackedSeries2D();
                                    break;
                                case SeriesType.SideBySideBar:
                                    ser = new BarSideBySideSeries3D();
                                    break;
                                // ManhattanBar produces the plain 3D bar series.
                                case SeriesType.ManhattanBar:
                                    ser = new BarSeries3D();
                                    break;
                                case SeriesType.Bubble:
                                    ser = new BubbleSeries3D();
                                    break;

                                case SeriesType.Point:
                                    ser = new PointSeries3D();
                                    break;
                                case SeriesType.RadarLine:
                                    break;
                                case SeriesType.RadarArea:
                                    break;

                                case SeriesType.SideBySideStackedBar:
                                    break;
                                case SeriesType.SideBySideFullStackedBar:
                                    break;
                                case SeriesType.StackedBar:
                                    break;

                            }
                            ser.DataSource = s.DataSource;
                            ser.ArgumentDataMember = s.ArgumentDataMember;
                            ser.ValueDataMember = s.ValueDataMember;
                            ser.DisplayName = s.DisplayName;
                            ser.ShowInLegend = true;
                            diagram.Series.Add(ser);
                        }

                        return diagram;
                    }

                // The diagram is still null here, and that null is what the constructors assign to
                // Diagram.
                default:
                    {
                        return diagram;
                    }
            }
        }

        /// <summary>
        /// Creates a new palette instance on every call, so callers never share one. Any name
        /// without a case returns null.
        /// </summary>
        public Palette getPalette(PaletteName palette)
        {
            switch (palette)
            {
                case PaletteName.Chameleon: return new ChameleonPalette();
                case PaletteName.DXCharts: return new DXChartsPalette();
                case PaletteName.InAFog: return new InAFogPalette();
                case PaletteName.NatureColors: return new NatureColorsPalette();
                case PaletteName.NorthernLights: return new NorthernLightsPalette();
                case PaletteName.Office: return new OfficePalette();
                case PaletteName.PastelKit: return new PastelKitPalette();
                case PaletteName.TerracottaPie: return new TerracottaPiePalette();
                case PaletteName.TheTrees: return new TheTreesPalette();
                default: return null;
            }
        }
    }
}
