// DevExpress WPF stand-in: DevExpress.Xpf.PivotGrid (pivot grid, its fields and events), plain WPF types with the
// members the back office's code and XAML use. The grid keeps its data source and fields; it aggregates nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.PivotGrid
{
    public class PivotGridControl : Control, DevExpress.Xpf.Printing.IPrintableControl
    {
        public static readonly DependencyProperty DataSourceProperty = Dp.Of<PivotGridControl, object>(nameof(DataSource));
        public static readonly DependencyProperty ChartSelectionOnlyProperty = Dp.Of<PivotGridControl, bool>(nameof(ChartSelectionOnly));
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public bool ChartSelectionOnly { get => (bool)GetValue(ChartSelectionOnlyProperty); set => SetValue(ChartSelectionOnlyProperty, value); }
        public BarItemCollection FieldValueMenuCustomizations { get; } = new BarItemCollection();
        public static readonly RoutedEvent BrushChangedEvent = EventManager.RegisterRoutedEvent(
            "BrushChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PivotGridControl));

        public ObservableCollection<PivotGridField> Fields { get; } = new ObservableCollection<PivotGridField>();
        public System.Drawing.Point FocusedCell { get; set; }
        public SelectMode SelectMode { get; set; }
        public bool ChartProvideDataByColumns { get; set; }
        public bool ChartProvideEmptyCells { get; set; }
        public Brush CellBackground { get; set; }
        public Brush CellForeground { get; set; }
        public Brush CellSelectedBackground { get; set; }
        public Brush CellSelectedForeground { get; set; }
        public Brush CellTotalBackground { get; set; }
        public Brush CellTotalForeground { get; set; }
        public Brush CellTotalSelectedBackground { get; set; }
        public Brush CellTotalSelectedForeground { get; set; }
        public Brush ValueSelectedBackground { get; set; }

        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void RefreshData() { }
        public void BestFit(bool fitRowArea, bool fitDataArea) { }
        public void ExportToPdf(string filePath) { }
        public void ExportToXls(string filePath) { }
        public void SaveLayoutToStream(System.IO.Stream stream) { }
        public void RestoreLayoutFromStream(System.IO.Stream stream) { }
        public void ShowUnboundExpressionEditor(PivotGridField field) { }
        public PivotCellBaseEventArgs GetCellInfo(int columnIndex, int rowIndex) => new PivotCellBaseEventArgs { ColumnIndex = columnIndex, RowIndex = rowIndex };

        public event PivotCellEventHandler CellDoubleClick;
        public event PivotCustomCellAppearanceEventHandler CustomCellAppearance;
        public event PivotCustomChartDataSourceDataEventHandler CustomChartDataSourceData;
        public event PivotCustomSummaryEventHandler CustomSummary;
        public event PivotCustomValueAppearanceEventHandler CustomValueAppearance;
        public event PivotFieldEventHandler FieldUnboundExpressionChanged;
        public event RoutedEventHandler FocusedCellChanged;
    }

    public class PivotGridField : FrameworkContentElement
    {
        public PivotGridField() { }
        public PivotGridField(string fieldName, FieldArea area) { FieldName = fieldName; Area = area; }
        public string FieldName { get; set; }
        public object Caption { get; set; }
        public FieldArea Area { get; set; }
        public bool Visible { get; set; } = true;
        public string CellFormat { get; set; }
        public bool ShowSummaryTypeName { get; set; }
        public FieldSummaryType SummaryType { get; set; }
        public FieldUnboundColumnType UnboundType { get; set; }
        public string UnboundExpression { get; set; }
        public string UnboundFieldName { get; set; }
        public string ExpressionFieldName { get; set; }
        public DataTemplate ValueTemplate { get; set; }
        public FieldSortOrder SortOrder { get; set; }
        public PivotGridField SortByField { get; set; }
        public double Width { get; set; }
        public int TopValueCount { get; set; }
        public bool TopValueShowOthers { get; set; }
    }

    public enum FieldSortOrder { Ascending, Descending }

    public enum FieldArea { RowArea, ColumnArea, FilterArea, DataArea }
    public enum FieldSummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, Custom }
    public enum FieldUnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
    public enum SelectMode { None, SolidSelection, MultiSelection }
    public enum PivotBrushType { CellBrush, ValueBrush }
    public enum PivotChartItemDataMember { Argument, Series, Value }

    /// <summary>A cell or field value of the grid, as the value's context menu sees it.</summary>
    public class FieldValueItem
    {
        public PivotGridField Field { get; set; }
    }

    public class PivotGridFieldValueMenuInfo
    {
        public FieldValueItem ValueItem { get; set; }
    }

    public class PivotDrillDownDataSource : System.Collections.Generic.List<object>
    {
    }

    public class PivotSummaryValue
    {
        public object Summary { get; set; }
    }

    public class PivotBrushChangedEventArgs : RoutedEventArgs
    {
        public PivotBrushChangedEventArgs(RoutedEvent routedEvent, object source, PivotBrushType brushType) : base(routedEvent, source) { BrushType = brushType; }
        public PivotBrushType BrushType { get; }
    }

    public delegate void PivotCellEventHandler(object sender, PivotCellEventArgs e);
    public delegate void PivotCustomCellAppearanceEventHandler(object sender, PivotCustomCellAppearanceEventArgs e);
    public delegate void PivotCustomChartDataSourceDataEventHandler(object sender, PivotCustomChartDataSourceDataEventArgs e);
    public delegate void PivotCustomSummaryEventHandler(object sender, PivotCustomSummaryEventArgs e);
    public delegate void PivotCustomValueAppearanceEventHandler(object sender, PivotCustomValueAppearanceEventArgs e);
    public delegate void PivotFieldEventHandler(object sender, PivotFieldEventArgs e);

    public class PivotCellBaseEventArgs : RoutedEventArgs
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public int ColumnValueType { get; set; }
        public int RowValueType { get; set; }
        public PivotDrillDownDataSource CreateDrillDownDataSource() => new PivotDrillDownDataSource();
    }

    public class PivotCellEventArgs : PivotCellBaseEventArgs
    {
    }

    public class PivotCustomCellAppearanceEventArgs : PivotCellBaseEventArgs
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public class PivotCustomChartDataSourceDataEventArgs : EventArgs
    {
        public PivotChartItemDataMember ItemDataMember { get; set; }
        public object Value { get; set; }
    }

    public class PivotCustomSummaryEventArgs : EventArgs
    {
        public PivotSummaryValue SummaryValue { get; set; } = new PivotSummaryValue();
        public object CustomValue { get; set; }
    }

    public class PivotCustomValueAppearanceEventArgs : RoutedEventArgs
    {
        public bool IsColumn { get; set; }
        public int MinIndex { get; set; }
        public int MaxIndex { get; set; }
        public Brush Background { get; set; }
    }

    public class PivotFieldEventArgs : RoutedEventArgs
    {
        public PivotGridField Field { get; set; }
    }
}

namespace DevExpress.Xpf.PivotGrid.Internal
{
    using System.Collections.Generic;

    /// <summary>Stand-in: the names taken by a pivot grid's fields, and the next free default name (prefix + number).</summary>
    public class NamesController
    {
        private readonly string _prefix;
        private readonly HashSet<string> _names = new HashSet<string>();

        public NamesController(string prefix) { _prefix = prefix; }

        public void RegisterAvailableName(string name) { if (name != null) _names.Add(name); }

        public void UnRegisterAvailableName(string name) { _names.Remove(name); }

        public string GetNextDefaultName()
        {
            int i = 1;
            while (_names.Contains(_prefix + i)) i++;
            return _prefix + i;
        }
    }
}
