// DevExpress WPF stand-in: DevExpress.Xpf.Charts (chart control, diagrams, series of every kind the charts build,
// labels, legend, titles, palettes, axes), plain WPF types with the members the back office's code and XAML use. A
// chart keeps its diagram, series and data; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Charts.Native;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Diagram))]
    public class ChartControl : Control, DevExpress.Xpf.Printing.IPrintableControl
    {
        public static readonly DependencyProperty DataSourceProperty = Dp.Of<ChartControl, object>(nameof(DataSource));
        public static readonly DependencyProperty DiagramProperty = Dp.Of<ChartControl, Diagram>(nameof(Diagram));
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public Diagram Diagram { get => (Diagram)GetValue(DiagramProperty); set => SetValue(DiagramProperty, value); }
        public Legend Legend { get; set; }
        public ObservableCollection<Title> Titles { get; } = new ObservableCollection<Title>();
        public Palette Palette { get; set; }
        public void UpdateData() { }
        public ChartAnimationMode AnimationMode { get; set; }
        public ChartPrintOptions PrintOptions { get; set; }
        public bool CrosshairEnabled { get; set; }

        public void Animate() { }

        /// <summary>What lies under a point of the chart: nothing is drawn here, so no element.</summary>
        public ChartHitInfo CalcHitInfo(Point point) => new ChartHitInfo();

        public event RoutedEventHandler BoundDataChanged;
    }

    public class ChartHitInfo
    {
        public SeriesPoint SeriesPoint { get; set; }
        public Series Series { get; set; }
    }

    public enum ChartAnimationMode { Disabled, OnLoad, OnDataChanged }

    public abstract class Diagram : FrameworkElement
    {
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
        public Series SeriesTemplate { get; set; }
        public string SeriesDataMember { get; set; }
    }

    public abstract class Diagram2D : Diagram
    {
    }

    public abstract class Diagram3D : Diagram
    {
        public bool RuntimeRotation { get; set; }
    }

    public class SimpleDiagram2D : Diagram2D
    {
    }

    public class SimpleDiagram3D : Diagram3D
    {
    }

    public class XYDiagram2D : Diagram2D
    {
        public bool Rotated { get; set; }
        public bool AllowSeriesBitmapCaching { get; set; }
        public Pane DefaultPane { get; set; }
        public ObservableCollection<Pane> Panes { get; } = new ObservableCollection<Pane>();
        public ObservableCollection<SecondaryAxisY2D> SecondaryAxesY { get; } = new ObservableCollection<SecondaryAxisY2D>();
    }

    public class XYDiagram3D : Diagram3D
    {
    }

    public class RadarDiagram2D : Diagram2D
    {
    }

    public class PolarDiagram2D : Diagram2D
    {
    }

    public class Pane : FrameworkElement
    {
    }

    public class SecondaryAxisY2D : FrameworkElement
    {
    }

    public class Title : ContentControl
    {
        public Dock Dock { get; set; }
    }

    public class Legend : ContentControl
    {
    }

    public class SeriesLabel : FrameworkElement
    {
        public string TextPattern { get; set; }
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; }
    }

    public enum ResolveOverlappingMode { None, Default, HideOverlapped, JustifyAroundPoint, JustifyAllAroundPoint }

    public class SeriesPoint : DependencyObject
    {
        public string Argument { get; set; }
        public double Value { get; set; }
        public DateTime DateTimeArgument { get; set; }
    }

    public class PointOptions : DependencyObject
    {
        public PointView PointView { get; set; }
        public NumericOptions ValueNumericOptions { get; set; }
        public NumericOptions ArgumentNumericOptions { get; set; }
    }

    public class NumericOptions : DependencyObject
    {
        public NumericFormat Format { get; set; }
    }

    public enum PointView { ArgumentOnly, ValuesOnly, ArgumentAndValues, SeriesOnly, SeriesValuesAndPercent }
    public enum NumericFormat { General, Scientific, Currency, Percent, Number }

    /// <summary>A series of points taken from its data source by argument and value members.</summary>
    public abstract class Series : FrameworkElement
    {
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
        public string DisplayName { get; set; }
        public SeriesLabel Label { get; set; }
        public bool LabelsVisibility { get; set; }
        public bool ShowInLegend { get; set; }
        public string LegendTextPattern { get; set; }
        public PointOptions PointOptions { get; set; }
        public ObservableCollection<SeriesPoint> Points { get; } = new ObservableCollection<SeriesPoint>();

        protected abstract bool ActualColorEach { get; }
        protected abstract CompatibleViewType CompatibleViewType { get; }
        protected abstract bool Is3DView { get; }
        protected abstract Type PointInterfaceType { get; }
        protected abstract Type SupportedDiagramType { get; }
        protected abstract Series CreateObjectForClone();
        protected abstract void FillPredefinedPointAnimationKinds(List<AnimationKind> animationKinds);
        protected abstract double GetRefinedPointAbsMin(RefinedPoint point);
        protected abstract double GetRefinedPointMax(RefinedPoint point);
        protected abstract double GetRefinedPointMin(RefinedPoint point);
        protected abstract PatternDataProvider GetDataProvider(string patternConstant);
        protected abstract bool IsCorrectValueLevel(ValueLevelInternal valueLevel);
        protected abstract bool GetRefinedPointMinMaxValuesAreSame();
        protected abstract Point CalculateAnnotationPoint(SeriesPoint point);
    }

    /// <summary>A series of one kind: what the chart draws it as is its type.</summary>
    public abstract class TypedSeries : Series
    {
        protected override bool ActualColorEach => false;
        protected override CompatibleViewType CompatibleViewType => default;
        protected override bool Is3DView => this is Series3DBase;
        protected override Type PointInterfaceType => typeof(object);
        protected override Type SupportedDiagramType => typeof(Diagram);
        protected override Series CreateObjectForClone() => (Series)Activator.CreateInstance(GetType());
        protected override void FillPredefinedPointAnimationKinds(List<AnimationKind> animationKinds) { }
        protected override double GetRefinedPointAbsMin(RefinedPoint point) => double.NaN;
        protected override double GetRefinedPointMax(RefinedPoint point) => double.NaN;
        protected override double GetRefinedPointMin(RefinedPoint point) => double.NaN;
        protected override PatternDataProvider GetDataProvider(string patternConstant) => null;
        protected override bool IsCorrectValueLevel(ValueLevelInternal valueLevel) => false;
        protected override bool GetRefinedPointMinMaxValuesAreSame() => false;
        protected override Point CalculateAnnotationPoint(SeriesPoint point) => new Point();
    }

    public abstract class Series3DBase : TypedSeries
    {
    }

    public class LineSeries2D : TypedSeries { }
    public class LineStackedSeries2D : TypedSeries { }
    public class LineFullStackedSeries2D : TypedSeries { }
    public class LineStepSeries2D : TypedSeries { }
    public class LineScatterSeries2D : TypedSeries { }
    public class PointSeries2D : TypedSeries { }
    public class AreaSeries2D : TypedSeries { }
    public class AreaStackedSeries2D : TypedSeries { }
    public class AreaFullStackedSeries2D : TypedSeries { }
    public class AreaStepSeries2D : TypedSeries { }
    public class BarSideBySideSeries2D : TypedSeries { public bool ColorEach { get; set; } }
    public class BarSideBySideStackedSeries2D : TypedSeries { }
    public class BarSideBySideFullStackedSeries2D : TypedSeries { }
    public class BarStackedSeries2D : TypedSeries { }
    public class BarFullStackedSeries2D : TypedSeries { }
    public class RangeBarSideBySideSeries2D : TypedSeries { }
    public class RangeBarOverlappedSeries2D : TypedSeries { }
    public class BubbleSeries2D : TypedSeries { }
    public class StockSeries2D : TypedSeries { }
    public class CandleStickSeries2D : TypedSeries { }
    public class PieSeries : TypedSeries
    {
        public static readonly DependencyProperty ExplodedDistanceProperty = Dp.Attached<PieSeries, double>("ExplodedDistance");
        public static double GetExplodedDistance(SeriesPoint point) => (double)point.GetValue(ExplodedDistanceProperty);
        public static void SetExplodedDistance(SeriesPoint point, double value) => point.SetValue(ExplodedDistanceProperty, value);
        public ObservableCollection<Title> Titles { get; } = new ObservableCollection<Title>();
        public double HoleRadiusPercent { get; set; }
    }

    public class PieSeries2D : PieSeries { }
    public class RadarAreaSeries2D : TypedSeries { }
    public class RadarLineSeries2D : TypedSeries { }
    public class RadarPointSeries2D : TypedSeries { }
    public class PolarAreaSeries2D : TypedSeries { }
    public class PolarLineSeries2D : TypedSeries { }
    public class PolarPointSeries2D : TypedSeries { }
    public class PieSeries3D : Series3DBase
    {
        public double HoleRadiusPercent { get; set; }
        public double DepthTransform { get; set; }
    }
    public class AreaSeries3D : Series3DBase { }
    public class AreaStackedSeries3D : Series3DBase { }
    public class AreaFullStackedSeries3D : Series3DBase { }
    public class BarSideBySideSeries3D : Series3DBase { }
    public class BarSeries3D : Series3DBase { }
    public class BubbleSeries3D : Series3DBase { }
    public class PointSeries3D : Series3DBase { }

    public abstract class Palette
    {
    }

    public class ChameleonPalette : Palette { }
    public class DXChartsPalette : Palette { }
    public class InAFogPalette : Palette { }
    public class NatureColorsPalette : Palette { }
    public class NorthernLightsPalette : Palette { }
    public class OfficePalette : Palette { }
    public class PastelKitPalette : Palette { }
    public class TerracottaPiePalette : Palette { }
    public class TheTreesPalette : Palette { }

    public class ChartPrintOptions
    {
        public PrintSizeMode SizeMode { get; set; }
    }

    public enum PrintSizeMode { None, Zoom, Stretch }

    public enum AnimationKind { None }

    public class PatternDataProvider
    {
    }
}

namespace DevExpress.Charts.Native
{
    public class RefinedPoint
    {
    }

    public enum CompatibleViewType { }

    public enum ValueLevelInternal { }
}
