/*
 * Renders a DevExpress chart whose diagram, series, legend, title, palette and data labels are
 * rebuilt from a DynamicChartSettings object and a list of ChartSeries descriptions. Setting
 * ChartSettings fires OnChartSettingsChanged, which reruns OnApplyTemplate. That method calls
 * BuildDiagram to create a fresh diagram holding one library series per ChartSeries, applies
 * legend, title and palette, and then walks the new diagram's series to set label patterns. Series
 * is read only inside BuildDiagram and has no change callback, so it should hold its final value
 * before ChartSettings is set or the template is applied. Otherwise the chart keeps showing the
 * series built earlier. Together, SelectedDiagram and SelectedSeries decide which concrete series
 * class each ChartSeries becomes.
 */
using DevExpress.Xpf.Charts;
using System.Collections.Generic;
using System.Windows;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    public class MyChartControl : ChartControl
    {
        /// <summary>
        /// Registered with OnChartSettingsChanged as its change callback, so assigning a different
        /// settings object rebuilds the whole chart. Changing fields inside the same object does
        /// not raise the callback, because the property value itself stays the same reference.
        /// </summary>
        public static readonly DependencyProperty ChartSettingsProperty =
            DependencyProperty.Register("ChartSettings", typeof(DynamicChartSettings),
                typeof(MyChartControl), new PropertyMetadata(OnChartSettingsChanged));

        /// <summary>
        /// Holds the source series descriptions that BuildDiagram turns into library series. It has
        /// no change callback, so a new value is only picked up the next time OnApplyTemplate runs.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(IEnumerable<ChartSeries>), typeof(MyChartControl));

        public IEnumerable<ChartSeries> Series
        {
            get { return (IEnumerable<ChartSeries>)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public DynamicChartSettings ChartSettings
        {
            get { return (DynamicChartSettings)GetValue(ChartSettingsProperty); }
            set { SetValue(ChartSettingsProperty, value); }
        }

        /// <summary>
        /// Runs when the template is applied and also directly from OnChartSettingsChanged, so it
        /// must cope with running many times. Each run replaces Diagram, Legend and Palette and
        /// clears Titles before re-adding, so repeated calls do not pile up titles or keep old
        /// series.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // With no settings nothing is rebuilt, and whatever diagram the control already has
            // stays in place.
            if (ChartSettings != null)
            {
                var settings = ChartSettings;

                // OnLoad plays the library's load animation, while Disabled turns animation off
                // for this chart.
                if (settings.Animate)
                    AnimationMode = ChartAnimationMode.OnLoad;
                else
                    AnimationMode = ChartAnimationMode.Disabled;

                // Build new diagram and assign to Diagram
                Diagram = BuildDiagram(settings);

                // Legend on/off
                if (settings.ShowLegend)
                    Legend = new Legend();
                else
                    Legend = null;

                // Title
                this.Titles.Clear();
                // A null or empty title leaves Titles empty after the Clear above.
                if (!string.IsNullOrEmpty(settings.ChartTitle))
                {
                    this.Titles.Add(new Title() { Content = settings.ChartTitle, HorizontalAlignment = HorizontalAlignment.Center });
                }

                // set palette
                Palette = GetPalette(settings);


                // The label loop reads Diagram.Series, so it depends on the diagram having been
                // replaced earlier in this method. That way, labels are attached to the newly
                // built series rather than to the previous ones.
                if (settings.ShowSeriesLegend)
                {
                    // Set data labels (optional)
                    foreach (var innerSeries in Diagram.Series)
                    {
                        // Each label starts with an empty pattern. If SeriesSettings is null or
                        // PointView matches none of the branches below, labels are made visible
                        // but keep that empty pattern.
                        innerSeries.Label = new SeriesLabel() { TextPattern = "" };
                        innerSeries.LabelsVisibility = true;

                        if (settings.SeriesSettings != null)
                        {
                            // Patterns use the library's placeholders: {A} for the argument, {V}
                            // for the value, {VP} for the value as a share of the pie total and
                            // {S} for the series name. <NM> is a local marker that is replaced
                            // with a numeric format further down.
                            if (settings.SeriesSettings.PointView == MyPointView.Argument)
                            {
                                innerSeries.Label.TextPattern = "{A}";
                            }
                            else if (settings.SeriesSettings.PointView == MyPointView.ArgumentAndValues)
                            {
                                // Pie series show each point's share of the whole ({VP}) rather
                                // than the raw value, while every other series type shows {V}.
                                if (innerSeries is PieSeries2D)
                                {
                                    innerSeries.Label.TextPattern = "{A} {VP:<NM>}";
                                }
                                else
                                {
                                    innerSeries.Label.TextPattern = "{A} {V:<NM>}";
                                }
                            }
                            else if (settings.SeriesSettings.PointView == MyPointView.Values)
                            {
                                if (innerSeries is PieSeries2D)
                                {
                                    innerSeries.Label.TextPattern = "{VP:<NM>}";
                                }
                                else
                                {
                                    innerSeries.Label.TextPattern = "{V:<NM>}";
                                }
                            }
                            else if (settings.SeriesSettings.PointView == MyPointView.SeriesName)
                            {
                                innerSeries.Label.TextPattern = "{S}";
                            }
                            // The format chosen here is substituted for the <NM> marker. If
                            // ValueNumOptions matches none of the three cases, it stays empty.
                            string numFormat = "";
                            if (settings.SeriesSettings.ValueNumOptions == MyNumericFormat.Currency)
                            {
                                // The currency format string comes from the global currency
                                // configuration.
                                numFormat = GlobalVars.GlobalCurrency.MaskCurrency(false, true);
                            }
                            else if (settings.SeriesSettings.ValueNumOptions == MyNumericFormat.Percent)
                            {
                                // P0 is the .NET percent format with no decimals, so a share of
                                // 0.256 is shown as roughly 26 %, with spacing depending on the
                                // culture.
                                numFormat = "P0";
                            }
                            else if (settings.SeriesSettings.ValueNumOptions == MyNumericFormat.Number)
                            {
                                // Plain numbers use the quantity mask from the global
                                // configuration.
                                numFormat = GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask();
                            }

                            // Worked example: PointView ArgumentAndValues on a bar series with
                            // Percent produces "{A} {V:<NM>}", which becomes "{A} {V:P0}".
                            // Patterns without the marker, such as "{A}" or "{S}", pass through
                            // unchanged. With an empty format, "{V:<NM>}" becomes "{V:}".
                            innerSeries.Label.TextPattern = innerSeries.Label.TextPattern.Replace(":<NM>", ":" + numFormat);
                        }
                    }
                }
                else
                {
                    // With labels switched off, every series label is hidden, but the legend
                    // setting chosen above is left as it is.
                    foreach (var innerSeries in Diagram.Series)
                    {
                        innerSeries.LabelsVisibility = false;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the PaletteName enum onto the library's built-in palette classes and creates a new
        /// instance on each call. Any other value returns null, and OnApplyTemplate assigns that
        /// null to Palette as is.
        /// </summary>
        private Palette GetPalette(DynamicChartSettings settings)
        {
            switch (settings.SelectedPalette)
            {
                case PaletteName.Chameleon:
                    return new ChameleonPalette();
                case PaletteName.DXCharts:
                    return new DXChartsPalette();
                case PaletteName.InAFog:
                    return new InAFogPalette();
                case PaletteName.NatureColors:
                    return new NatureColorsPalette();
                case PaletteName.NorthernLights:
                    return new NorthernLightsPalette();
                case PaletteName.Office:
                    return new OfficePalette();
                case PaletteName.PastelKit:
                    return new PastelKitPalette();
                case PaletteName.TerracottaPie:
                    return new TerracottaPiePalette();
                case PaletteName.TheTrees:
                    return new TheTreesPalette();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a new diagram of the SelectedDiagram type and adds one library series for each
        /// item in Series. For each one it copies the data source, argument member, value member
        /// and display name, and turns on its legend entry. Within each diagram branch,
        /// SelectedSeries picks the series class, and only the series types that branch lists
        /// produce an object. Series is enumerated directly, so it needs a value whenever a known
        /// diagram type is selected. The method is public, but here it is called only from
        /// OnApplyTemplate, which assigns the result to Diagram.
        /// </summary>
        public Diagram BuildDiagram(DynamicChartSettings settings)
        {
            Diagram diagram = null;

            // Read once so most branches enumerate this local. The 3D pie branch reads the Series
            // property instead, which holds the same value.
            var cSeries = Series;
            var diagramOptions = settings.SelectedDiagram;

            switch (diagramOptions)
            {
                #region [   Simple diagram 2D   ]
                // Flat pie diagram that handles only the Donut and Pie types, both built as
                // PieSeries2D.
                case DiagramType.SimpleDiagram2D:
                    diagram = new SimpleDiagram2D();

                    foreach (var chSeries in cSeries)
                    {
                        PieSeries2D innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            case SeriesType.Donut:
                                innerSeries = new PieSeries2D();
                                // HoleRadiusPercent is a fraction of the pie radius. It is set to
                                // 0 here, and the trailing note gives 0.3 as a sample value.
                                innerSeries.HoleRadiusPercent = 0d; //for example: 0.3;                    
                                break;
                            case SeriesType.Pie:
                                innerSeries = new PieSeries2D();
                                break;
                        }

                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;
                        // Pie legend entries show argument and value together, for example "North:
                        // 120" for a slice with argument North and value 120.
                        innerSeries.LegendTextPattern = "{A}: {V}";

                        diagram.Series.Add(innerSeries);
                    }
                    return diagram;
                #endregion
                #region [   XY Diagram 2D   ]
                // Cartesian diagram. The switch below maps each area, bar, line, point, stock and
                // candlestick SeriesType onto a series class, and bitmap caching of series is
                // turned off on this diagram.
                case DiagramType.XYDiagram2D:
                    diagram = new XYDiagram2D();
                    ((XYDiagram2D)diagram).AllowSeriesBitmapCaching = false;

                    foreach (var chSeries in cSeries)
                    {
                        Series innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            #region [  2D Series  ]
                            //Area and area-resembling Series
                            case SeriesType.Area:
                                innerSeries = new AreaSeries2D();
                                break;
                            case SeriesType.StackedArea:
                                innerSeries = new AreaStackedSeries2D();
                                break;
                            case SeriesType.FullStackedArea:
                                innerSeries = new AreaFullStackedSeries2D();
                                break;
                            case SeriesType.StepArea:
                                innerSeries = new AreaStepSeries2D();
                                break;
                            case SeriesType.RadarArea:
                                innerSeries = new RadarAreaSeries2D();
                                break;
                            //Bar Series
                            case SeriesType.SideBySideBar:
                                innerSeries = new BarSideBySideSeries2D();
                                // Only side-by-side bars override the legend pattern, showing just
                                // the argument. The other types in this branch keep the library's
                                // default legend text.
                                innerSeries.LegendTextPattern = "{A}";
                                break;
                            case SeriesType.SideBySideStackedBar:
                                innerSeries = new BarSideBySideStackedSeries2D();
                                break;
                            case SeriesType.SideBySideFullStackedBar:
                                innerSeries = new BarSideBySideFullStackedSeries2D();
                                break;
                            case SeriesType.StackedBar:
                                innerSeries = new BarStackedSeries2D();
                                break;
                            case SeriesType.FullStackedBar:
                                innerSeries = new BarFullStackedSeries2D();
                                break;
                            case SeriesType.SideBySideRangeBar:
                                innerSeries = new RangeBarSideBySideSeries2D();
                                break;
                            case SeriesType.OverlappedRangeBar:
                                innerSeries = new RangeBarOverlappedSeries2D();
                                break;
                            //Bubble and Bubble-resembling Series
                            case SeriesType.Bubble:
                                innerSeries = new BubbleSeries3D();
                                break;
                            case SeriesType.Line:
                                innerSeries = new LineSeries2D();
                                break;
                            case SeriesType.StackedLine:
                                innerSeries = new LineStackedSeries2D();
                                break;
                            case SeriesType.FullStackedLine:
                                innerSeries = new LineFullStackedSeries2D();
                                break;
                            case SeriesType.StepLine:
                                innerSeries = new LineStepSeries2D();
                                break;
                            case SeriesType.ScatterLine:
                                innerSeries = new LineScatterSeries2D();
                                break;
                            case SeriesType.Point:
                                innerSeries = new PointSeries2D();
                                break;
                            case SeriesType.Stock:
                                innerSeries = new StockSeries2D();
                                break;
                            case SeriesType.CandleStick:
                                innerSeries = new CandleStickSeries2D();
                                break;
                            #endregion
                        }

                        // Same field copying as in the pie branch, but without a custom legend
                        // pattern, apart from the side-by-side bar case set above.
                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;

                        diagram.Series.Add(innerSeries);
                    }
                    return diagram;
                #endregion
                #region [   Radar XY Diagram   ]
                // Radar diagram that accepts only the RadarArea, RadarLine and RadarPoint series
                // types. RadarArea is also listed in the XY branch, where it builds the same
                // class.
                case DiagramType.RadarDiagram2D:
                    diagram = new RadarDiagram2D();

                    foreach (var chSeries in cSeries)
                    {
                        Series innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            case SeriesType.RadarArea:
                                innerSeries = new RadarAreaSeries2D();
                                break;
                            case SeriesType.RadarLine:
                                innerSeries = new RadarLineSeries2D();
                                break;
                            case SeriesType.RadarPoint:
                                innerSeries = new RadarPointSeries2D();
                                break;
                        }

                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;

                        diagram.Series.Add(innerSeries);
                    }
                    return diagram;
                #endregion
                #region [   Polar XY Diagram   ]
                // Polar diagram that accepts only the PolarArea, PolarLine and PolarPoint series
                // types.
                case DiagramType.PolarDiagram2D:

                    diagram = new PolarDiagram2D();

                    foreach (var chSeries in cSeries)
                    {
                        Series innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            case SeriesType.PolarArea:
                                innerSeries = new PolarAreaSeries2D();
                                break;
                            case SeriesType.PolarLine:
                                innerSeries = new PolarLineSeries2D();
                                break;
                            case SeriesType.PolarPoint:
                                innerSeries = new PolarPointSeries2D();
                                break;
                        }

                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;

                        diagram.Series.Add(innerSeries);
                    }
                    return diagram;

                #endregion
                #region [   Simple diagram 3D   ]
                //
                //IMPORTANT - All charts elements and series similar to Chart 2D
                //but use 3D diagram type
                //
                case DiagramType.SimpleDiagram3D:
                    // Three-dimensional counterpart of the flat pie branch, building PieSeries3D
                    // for both Donut and Pie.
                    diagram = new SimpleDiagram3D();

                    foreach (var chSeries in Series)
                    {
                        PieSeries3D innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            case SeriesType.Donut:
                                innerSeries = new PieSeries3D();
                                innerSeries.HoleRadiusPercent = 0d; //for example: 0.3;
                                // DepthTransform is set only in the Donut case, so Pie keeps the
                                // library's default depth.
                                innerSeries.DepthTransform = 0.5;
                                break;
                            case SeriesType.Pie:
                                innerSeries = new PieSeries3D();
                                break;
                        }

                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;

                        diagram.Series.Add(innerSeries);
                    }

                    return diagram;
                #endregion
                #region [   XY Diagram 3D   ]
                // 3D XY diagram. Several SeriesType values are listed here with a bare break, so
                // the only types that create a series are Area, StackedArea, FullStackedArea,
                // FullStackedBar, SideBySideBar, ManhattanBar, Bubble and Point.
                case DiagramType.XYDiagram3D:
                    diagram = new XYDiagram3D();

                    foreach (var chSeries in cSeries)
                    {
                        Series innerSeries = null;
                        switch (settings.SelectedSeries)
                        {
                            #region [  3D Series  ]
                            //Area and area-resembling Series
                            case SeriesType.Area:
                                innerSeries = new AreaSeries3D();
                                break;
                            case SeriesType.StackedArea:
                                innerSeries = new AreaStackedSeries3D();
                                break;
                            case SeriesType.FullStackedArea:
                                innerSeries = new AreaFullStackedSeries3D();
                                break;
                            //Bar Series
                            case SeriesType.FullStackedBar:
                                innerSeries = new BarFullStackedSeries2D();
                                break;
                            case SeriesType.SideBySideBar:
                                innerSeries = new BarSideBySideSeries3D();
                                break;
                            case SeriesType.ManhattanBar:
                                innerSeries = new BarSeries3D();
                                break;
                            case SeriesType.Bubble:
                                innerSeries = new BubbleSeries3D();
                                break;
                            case SeriesType.Point:
                                innerSeries = new PointSeries3D();
                                break;
                            case SeriesType.StepArea:
                                break;
                            case SeriesType.RadarArea:
                                break;
                            case SeriesType.SideBySideStackedBar:
                                break;
                            case SeriesType.SideBySideFullStackedBar:
                                break;
                            case SeriesType.StackedBar:
                                break;
                                #endregion
                        }

                        innerSeries.DataSource = chSeries.DataSource;
                        innerSeries.ArgumentDataMember = chSeries.ArgumentDataMember;
                        innerSeries.ValueDataMember = chSeries.ValueDataMember;
                        innerSeries.DisplayName = chSeries.DisplayName;
                        innerSeries.ShowInLegend = true;

                        diagram.Series.Add(innerSeries);
                    }
                    return diagram;
                #endregion
                #region [   Default   ]
                // Any diagram type not listed above returns the still-null diagram, which
                // OnApplyTemplate then assigns to Diagram.
                default:
                    return diagram;
                    #endregion
            }
        }

        /// <summary>
        /// Static change callback shared by all instances. It checks and casts the sender back to
        /// the control, then reruns OnApplyTemplate so that a new settings object rebuilds the
        /// chart straight away, even after the template was first applied.
        /// </summary>
        private static void OnChartSettingsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is MyChartControl)
            {
                MyChartControl ctrl = (MyChartControl)sender;
                ctrl.OnApplyTemplate();
            }
        }
    }
}
