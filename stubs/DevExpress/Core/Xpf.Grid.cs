// DevExpress WPF stand-in: DevExpress.Xpf.Grid (grid and tree list controls, their views, columns, summaries, detail
// descriptors, events), each a plain WPF type with the members the back office's code and XAML use. Rows are the
// items of ItemsSource in their order: a row handle is the item's index, as when nothing is grouped or sorted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataControlBase : Control
    {
        public event PastingFromClipboardEventHandler PastingFromClipboard;
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = -2147483647;

        public static readonly DependencyProperty ItemsSourceProperty = Dp.Of<DataControlBase, object>(nameof(ItemsSource));
        public static readonly DependencyProperty SelectedItemProperty = Dp.Of<DataControlBase, object>(nameof(SelectedItem));
        public static readonly DependencyProperty SelectedItemsProperty = Dp.Of<DataControlBase, IList>(nameof(SelectedItems));
        public static readonly DependencyProperty CurrentItemProperty = Dp.Of<DataControlBase, object>(nameof(CurrentItem));
        public static readonly DependencyProperty FilterCriteriaProperty = Dp.Of<DataControlBase, CriteriaOperator>(nameof(FilterCriteria));
        public static readonly DependencyProperty ColumnsSourceProperty = Dp.Of<DataControlBase, IEnumerable>(nameof(ColumnsSource));
        public static readonly DependencyProperty ColumnGeneratorStyleProperty = Dp.Of<DataControlBase, Style>(nameof(ColumnGeneratorStyle));
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = Dp.Of<DataControlBase, DataTemplate>(nameof(ColumnGeneratorTemplate));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public Style ColumnGeneratorStyle { get => (Style)GetValue(ColumnGeneratorStyleProperty); set => SetValue(ColumnGeneratorStyleProperty, value); }
        public DataTemplate ColumnGeneratorTemplate { get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty); set => SetValue(ColumnGeneratorTemplateProperty, value); }
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; }
        public MultiSelectMode SelectionMode { get; set; }
        public ColumnBase CurrentColumn { get; set; }
        public string FilterString { get; set; }
        public bool ShowLoadingPanel { get; set; }
        public bool ShowBorder { get; set; }
        public bool AllowMRUFilterList { get; set; }

        IList Rows => ItemsSource as IList ?? (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        public int VisibleRowCount => Rows.Count;
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;
        public int GetRowHandleByVisibleIndex(int visibleIndex) => visibleIndex;
        public int GetRowHandleByListIndex(int listIndex) => listIndex;
        public int GetListIndexByRowHandle(int rowHandle) => rowHandle;
        public object CurrentCellValue => CurrentColumn == null ? null : GetCellValue(GetListIndexByRowHandle(Rows.IndexOf(CurrentItem)), CurrentColumn.FieldName);

        public object GetCellValue(int rowHandle, ColumnBase column) => GetCellValue(rowHandle, column.FieldName);

        public object GetCellValue(int rowHandle, string fieldName)
        {
            var row = GetRow(rowHandle);
            return row == null ? null : TypeDescriptor.GetProperties(row)[fieldName]?.GetValue(row);
        }

        public void SetCellValue(int rowHandle, ColumnBase column, object value) => SetCellValue(rowHandle, column.FieldName, value);

        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            var row = GetRow(rowHandle);
            if (row != null)
                TypeDescriptor.GetProperties(row)[fieldName]?.SetValue(row, value);
        }

        public void RefreshData() { }
        public void RefreshRow(int rowHandle) { }
        public void BeginDataUpdate() { }
        public void EndDataUpdate() { }
        public void SaveLayoutToStream(Stream stream) { }
        public void RestoreLayoutFromStream(Stream stream) { }
        public void ClearSorting() { }
        public void SortBy(ColumnBase column, ColumnSortOrder sortOrder) => column.SortOrder = sortOrder;
        public void GroupBy(ColumnBase column, ColumnSortOrder sortOrder) { column.SortOrder = sortOrder; column.IsGrouped = true; }
        public void GroupBy(ColumnBase column, bool resetGroupIndex) => column.IsGrouped = true;
        public void UngroupBy(string fieldName) { }
        public void UngroupBy(ColumnBase column) => column.IsGrouped = false;
        public void SelectItem(int rowHandle) => SelectedItem = GetRow(rowHandle);
        public int GetMasterRowHandle() => InvalidRowHandle;

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;
        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event CurrentItemChangedEventHandler CurrentItemChanged;
        public event CurrentColumnChangedEventHandler CurrentColumnChanged;
        public event GridSelectionChangedEventHandler SelectionChanged;
        public event RoutedEventHandler FilterChanged;
    }

    public abstract class GridDataControlBase : DataControlBase
    {
    }

    public class GridControl : GridDataControlBase
    {
        public static readonly DependencyProperty ViewProperty = Dp.Of<GridControl, DataViewBase>(nameof(View));
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public void CollapseAllGroups() { }
        public void GroupBy(string fieldName) { foreach (var c in Columns) if (c.FieldName == fieldName) c.IsGrouped = true; }
        public GridSummaryItemCollection TotalSummary { get; } = new GridSummaryItemCollection();
        public DetailDescriptorBase DetailDescriptor { get; set; }

        public bool IsGroupRowHandle(int rowHandle) => rowHandle < 0 && rowHandle != NewItemRowHandle && rowHandle != InvalidRowHandle;
        public bool IsGroupRowExpanded(int rowHandle) => false;
        public int GetChildRowCount(int groupRowHandle) => 0;
        public int GetChildRowHandle(int groupRowHandle, int childIndex) => InvalidRowHandle;
        public void ExpandAllGroups() { }
        public bool IsMasterRowExpanded(int rowHandle) => false;
        public void ExpandMasterRow(int rowHandle) { }
        public void CollapseMasterRow(int rowHandle) { }
        public DataControlBase GetDetail(int rowHandle) => null;
        public DataControlBase GetDetail(int rowHandle, DetailDescriptorBase descriptor) => null;
        public void UpdateTotalSummary() { }
        public void PopulateColumns() { }

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CustomSummaryEventHandler CustomSummary;
        public event GridColumnDataEventHandler CustomUnboundColumnData;
        public event RoutedEventHandler EndGrouping;
        public event RoutedEventHandler EndSorting;
        public event RowAllowEventHandler MasterRowExpanding;
    }

    public class TreeListControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = Dp.Of<TreeListControl, TreeListView>(nameof(View));
        public TreeListView View { get => (TreeListView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
        public TreeListNode[] GetSelectedNodes() => new TreeListNode[0];
    }

    public abstract class DataViewBase : Control, DevExpress.Xpf.Printing.IPrintableControl
    {
        public static bool DisableOptimizedModeVerification { get; set; }
        public event GridMenuEventHandler ShowGridMenu;
        public FormatConditionCollection FormatConditions { get; } = new FormatConditionCollection();

        public static readonly DependencyProperty SearchStringProperty = Dp.Of<DataViewBase, string>(nameof(SearchString));
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }
        public bool AllowEditing { get; set; }
        public bool AllowSorting { get; set; }
        public bool AutoWidth { get; set; }
        public bool ShowIndicator { get; set; }
        public GridViewNavigationStyle NavigationStyle { get; set; }
        public ShowSearchPanelMode ShowSearchPanelMode { get; set; }
        public string SearchColumns { get; set; }
        public FilterCondition SearchPanelFindFilter { get; set; }
        public DevExpress.Xpf.Editors.CriteriaOperatorType SearchPanelCriteriaOperatorType { get; set; }
        public SearchControl SearchControl { get; set; }
        public DataControlBase DataControl { get; set; }
        public BaseEdit ActiveEditor { get; set; }
        public int FocusedRowHandle { get; set; }
        public object FocusedRow { get; set; }
        public RowData FocusedRowData { get; } = new RowData();
        public int TopRowIndex { get; set; }
        public bool EnterMoveNextColumn { get; set; }
        public BaseValidationError ValidationError { get; set; }
        public bool HasValidationError => ValidationError != null;

        public void ShowEditor() { }
        public void HideEditor() { }
        public void CloseEditor() { }
        public void PostEditor() { }
        public void ValidateEditor() { }
        public bool CommitEditing() => !HasValidationError;
        public void CancelRowEdit() { }
        public void AddNewRow() => FocusedRowHandle = DataControlBase.NewItemRowHandle;
        public void AddNewRow(bool focusNewRow) => AddNewRow();
        public void MoveNextRow() => FocusedRowHandle++;
        public void MoveFirstRow() => FocusedRowHandle = 0;
        /// <summary>The presenter of the scrolled rows: none, nothing is laid out here.</summary>
        public object ScrollContentPresenter => null;
        /// <summary>The row under the mouse: nothing is laid out here, so the focused row.</summary>
        public int GetRowHandleByMouseEventArgs(System.Windows.Input.MouseEventArgs e) => FocusedRowHandle;
        public void MoveLastRow() { }
        public void MoveFocusedRow(int visibleIndex) => FocusedRowHandle = visibleIndex;
        public void ScrollIntoView(int rowHandle) { }
        public void SelectCell(int rowHandle, ColumnBase column) { FocusedRowHandle = rowHandle; if (DataControl != null) DataControl.CurrentColumn = column; }
        public void MoveColumnTo(ColumnBase column, int index, HeaderPresenterType source, HeaderPresenterType target, MergeGroupPosition position = MergeGroupPosition.None) => column.VisibleIndex = index;
        public FrameworkElement GetRowElementByRowHandle(int rowHandle) => null;

        public void ExportToPdf(string filePath) { }
        public void ExportToXls(string filePath) { }
        public void ExportToXls(string filePath, XlsExportOptions options) { }
        public void ExportToXls(Stream stream, XlsExportOptions options) { }
        public void ExportToXlsx(string filePath, XlsxExportOptions options) { }
        public void ExportToCsv(string filePath, CsvExportOptions options = null) { }
        public void ExportToHtml(string filePath) { }

        public event CellValueChangedEventHandler CellValueChanged;
        public event RowDoubleClickEventHandler RowDoubleClick;
    }

    public abstract class GridViewBase : DataViewBase
    {
        public bool AllowGrouping { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowColumnHeaders { get; set; }
        public bool ShowTotalSummary { get; set; }
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public GridControl Grid => DataControl as GridControl;

        public event CellValueChangedEventHandler CellValueChanging;
        public event CustomFilterDisplayTextEventHandler CustomFilterDisplayText;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event InitNewRowEventHandler InitNewRow;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event FilterPopupEventHandler ShowFilterPopup;
        public event ShowingEditorEventHandler ShowingEditor;
        public event EditorEventHandler ShownEditor;
        public event GridRowValidationEventHandler ValidateRow;
    }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty RowIndicatorContentTemplateProperty = Dp.Of<TableView, DataTemplate>(nameof(RowIndicatorContentTemplate));
        public DataTemplate RowIndicatorContentTemplate { get => (DataTemplate)GetValue(RowIndicatorContentTemplateProperty); set => SetValue(RowIndicatorContentTemplateProperty, value); }
        public bool AllowDragDrop { get; set; }
        public DataTemplate DragDropHintTemplate { get; set; }
        public bool AllowColumnMoving { get; set; }
        public bool AllowConditionalFormattingMenu { get; set; }
        public DefaultBoolean AllowFilterEditor { get; set; }
        public bool AllowFixedColumnMenu { get; set; }
        public bool AllowMoveColumnToDropArea { get; set; }
        public bool AllowPerPixelScrolling { get; set; }
        public bool IsColumnMenuEnabled { get; set; }
        public bool IsGroupPanelMenuEnabled { get; set; }
        public DataTemplateSelector CellTemplateSelector { get; set; }
        public object DetailHeaderContent { get; set; }
        public double IndicatorWidth { get; set; }
        public Style RowStyle { get; set; }
        public Style PrintColumnHeaderStyle { get; set; }
        public Style PrintGroupRowStyle { get; set; }
        public Style PrintGroupFooterStyle { get; set; }
        public Style PrintCellStyle { get; set; }
        public Style PrintTotalSummaryStyle { get; set; }
        public Style PrintFixedTotalSummaryStyle { get; set; }
        public UseLightweightTemplates UseLightweightTemplates { get; set; }
        public RowsContainer RootRowsContainer { get; set; }
        public IList SelectedRows => DataControl?.SelectedItems;

        public event DragRecordOverEventHandler DragRecordOver;
        public event StartRecordDragEventHandler StartRecordDrag;
    }

    public class SelectionView : TableView
    {
    }

    public class TreeListView : DataViewBase
    {
        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        public bool AutoExpandAllNodes { get; set; }
        public bool ShowCheckboxes { get; set; }
        public DataTemplate RowTemplate { get; set; }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();

        public TreeListNode GetNodeByKeyValue(object keyValue) => null;
        public TreeListNode GetNodeByRowHandle(int rowHandle) => null;
        public TreeListNode GetNodeByVisibleIndex(int visibleIndex) => null;
        public TreeListNode FocusedNode { get; set; }
        public void ExpandNode(int rowHandle) { }
        public void CollapseNode(int rowHandle) { }
        public void ExpandAllNodes() { }
        public void CollapseAllNodes() { }

        public event TreeList.TreeListNodeFilterEventHandler CustomNodeFilter;
        public event TreeList.TreeListNodeChangedEventHandler NodeChanged;
    }

    public class TreeListNode
    {
        public object Content { get; set; }
        public bool IsExpanded { get; set; }
        public bool? IsChecked { get; set; }
        public bool IsCheckBoxEnabled { get; set; } = true;
        public DevExpress.Utils.DefaultBoolean IsExpandButtonVisible { get; set; }
        public int RowHandle { get; set; }
        public TreeListNode ParentNode { get; set; }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();
        public bool HasChildren => Nodes.Count > 0;
    }

    public class TreeListNodeCollection : Collection<TreeListNode>
    {
    }

    /// <summary>The rows shown by a view, as its row data.</summary>
    public class RowsContainer
    {
        public ObservableCollection<RowData> Items { get; } = new ObservableCollection<RowData>();
    }

    public class RowData : DependencyObject
    {
        public DataViewBase View { get; set; }
        public object Row { get; set; }
        public int RowHandle { get; set; }
    }

    public class TreeListRowData : RowData
    {
        public TreeListNode Node { get; set; }
    }

    public class EditGridCellData : DependencyObject
    {
        public RowData RowData { get; set; }
        public object Value { get; set; }
        public object Row { get; set; }
        public ColumnBase Column { get; set; }
    }

    public class GridRow : ContentControl
    {
    }

    public class GridRowContent : ContentControl
    {
    }

    public class LightweightCellEditor : ContentControl
    {
    }

    public class GridViewHitInfoBase
    {
        public int RowHandle { get; set; }
    }

    /// <summary>What every column has: its header, width and visibility.</summary>
    public abstract class BaseColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = Dp.Of<BaseColumn, object>("Header");
        public static readonly DependencyProperty WidthProperty = Dp.Of<BaseColumn, double>("Width");
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(BaseColumn), new PropertyMetadata(true));
        static readonly DependencyPropertyKey ActualHeaderWidthPropertyKey = DependencyProperty.RegisterReadOnly("ActualHeaderWidth", typeof(double), typeof(BaseColumn), new PropertyMetadata(0d));
        /// <summary>The width the column's header is drawn with (read-only).</summary>
        public static readonly DependencyProperty ActualHeaderWidthProperty = ActualHeaderWidthPropertyKey.DependencyProperty;
        public double ActualHeaderWidth => (double)GetValue(ActualHeaderWidthProperty);
    }

    public abstract class ColumnBase : BaseColumn
    {
        public static readonly DependencyProperty FieldNameProperty = Dp.Of<ColumnBase, string>(nameof(FieldName));
        public static readonly DependencyProperty AllowEditingProperty = Dp.Of<ColumnBase, DefaultBoolean>(nameof(AllowEditing));
        public static readonly DependencyProperty EditSettingsProperty = Dp.Of<ColumnBase, BaseEditSettings>(nameof(EditSettings));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        /// <summary>The settings in use: the column's, or plain text settings it is given when it has none.</summary>
        public BaseEditSettings ActualEditSettings => EditSettings ?? (EditSettings = new TextEditSettings());
        public DefaultBoolean AllowResizing { get; set; }
        public DefaultBoolean AllowSorting { get; set; }
        public DefaultBoolean AllowColumnFiltering { get; set; }
        public DefaultBoolean AllowGrouping { get; set; }
        public DefaultBoolean AllowMoving { get; set; }
        public DefaultBoolean AllowSearchPanel { get; set; }
        public bool AllowUnboundExpressionEditor { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInColumnChooser { get; set; }
        public bool ShowCheckBoxInHeader { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public string UnboundExpression { get; set; }
        public BindingBase Binding { get; set; }
        public Type FieldType { get; set; }
        public FixedStyle Fixed { get; set; }
        public BestFitArea BestFitArea { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public bool IsGrouped { get; set; }
        public int VisibleIndex { get; set; }
        public object HeaderCaption => Header ?? FieldName;
        public object HeaderToolTip { get; set; }
        public HorizontalAlignment HorizontalHeaderContentAlignment { get; set; }
        public double ActualWidth => Width;
        public double ActualDataWidth => Width;
        public double ActualHeaderWidth => Width;
        public DataViewBase View { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate GroupValueTemplate { get; set; }
        public ControlTemplate DisplayTemplate { get; set; }
        public Style PrintCellStyle { get; set; }
        public Style CellStyle { get; set; }

        public event GridCellValidationEventHandler Validate;
    }

    public class GridColumn : ColumnBase
    {
    }

    public class TreeListColumn : ColumnBase
    {
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => GetColumnByFieldName(fieldName);
        public GridColumn GetColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);
        public GridColumn GetColumnByName(string name) => this.FirstOrDefault(c => c.Name == name);
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public class TreeListColumnCollection : ObservableCollection<TreeListColumn>
    {
    }

    /// <summary>Edits the total summaries of the column that it is given.</summary>
    public class GridTotalSummaryHelper
    {
        public GridTotalSummaryHelper(DataViewBase view, Func<ColumnBase> getColumn) { View = view; GetColumn = getColumn; }
        protected DataViewBase View { get; }
        protected Func<ColumnBase> GetColumn { get; }
        protected DevExpress.Data.Summary.ISummaryItemsController CreateSummaryItemController() => new DevExpress.Data.Summary.SummaryItemsController();
    }

    public class GridSummaryItem : FrameworkContentElement
    {
        public string FieldName { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
    }

    public abstract class DetailDescriptorBase : FrameworkContentElement
    {
        public bool ShowHeader { get; set; }
    }

    [ContentProperty(nameof(DataControl))]
    public class DataControlDetailDescriptor : DetailDescriptorBase
    {
        public static readonly DependencyProperty ItemsSourceBindingProperty = Dp.Of<DataControlDetailDescriptor, BindingBase>(nameof(ItemsSourceBinding));
        public BindingBase ItemsSourceBinding { get => (BindingBase)GetValue(ItemsSourceBindingProperty); set => SetValue(ItemsSourceBindingProperty, value); }
        public string ItemsSourcePath { get; set; }
        public DataControlBase DataControl { get; set; }
    }

    public class TabViewDetailDescriptor : DetailDescriptorBase
    {
        public Collection<DetailDescriptorBase> DetailDescriptors { get; } = new Collection<DetailDescriptorBase>();
    }

    public class ContentDetailDescriptor : DetailDescriptorBase
    {
        public object HeaderContent { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }

    /// <summary>What a row's indicator shows.</summary>
    public enum IndicatorState { None, Focused, Changed, NewItemRow, Editing, Error, FocusedError, AutoFilterRow }
    public enum MultiSelectMode { None, Row, Cell, MultipleRow }
    public enum GridViewNavigationStyle { None, Row, Cell }
    public enum ShowSearchPanelMode { Default, Always, Never }
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum FixedStyle { None, Left, Right }
    public enum BestFitArea { None, Header, Rows, All }
    public enum HeaderPresenterType { Headers, GroupPanel, ColumnChooser, LeftFixed, RightFixed, Empty }
    public enum MergeGroupPosition { None, Left, Right, Top, Bottom }
    public enum UseLightweightTemplates { None, Row, All }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);
    public delegate void CurrentColumnChangedEventHandler(object sender, CurrentColumnChangedEventArgs e);
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);
    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);
    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);
    public delegate void CustomFilterDisplayTextEventHandler(object sender, CustomFilterDisplayTextEventArgs e);
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);
    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);
    public delegate void FilterPopupEventHandler(object sender, FilterPopupEventArgs e);
    public delegate void ShowingEditorEventHandler(object sender, ShowingEditorEventArgs e);
    public delegate void EditorEventHandler(object sender, EditorEventArgs e);
    public delegate void GridRowValidationEventHandler(object sender, GridRowValidationEventArgs e);
    public delegate void GridCellValidationEventHandler(object sender, GridCellValidationEventArgs e);
    public delegate void DragRecordOverEventHandler(object sender, DragRecordOverEventArgs e);
    public delegate void StartRecordDragEventHandler(object sender, StartRecordDragEventArgs e);

    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
        public object OldItemsSource { get; set; }
        public object NewItemsSource { get; set; }
    }

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public object OldItem { get; set; }
        public object NewItem { get; set; }
    }

    public class SelectedItemChangedEventArgs : CurrentItemChangedEventArgs
    {
    }

    public class CurrentColumnChangedEventArgs : RoutedEventArgs
    {
        public GridColumn OldColumn { get; set; }
        public GridColumn NewColumn { get; set; }
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public object Value { get; set; }
        public string DisplayText { get; set; }
        public int RowHandle { get; set; }
        public object Row { get; set; }
    }

    public class CustomColumnSortEventArgs : RoutedEventArgs
    {
        public GridColumn Column { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public int Result { get; set; }
    }

    public class CustomSummaryEventArgs : EventArgs
    {
        public object Item { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public object FieldValue { get; set; }
        public object TotalValue { get; set; }
        public bool TotalValueReady { get; set; }
        public int RowHandle { get; set; }
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public bool IsGetData { get; set; }
        public bool IsSetData { get; set; }
        public object Value { get; set; }
        public int ListSourceRowIndex { get; set; }
    }

    public class RowAllowEventArgs : RoutedEventArgs
    {
        public int RowHandle { get; set; }
        public bool Allow { get; set; }
        public object Row { get; set; }
    }

    public class RowEventArgs : RoutedEventArgs
    {
        public int RowHandle { get; set; }
        public object Row { get; set; }
    }

    public class CellValueEventArgs : RowEventArgs
    {
        public ColumnBase Column { get; set; }
        public new DataViewBase Source { get => base.Source as DataViewBase; set => base.Source = value; }
        public object Value { get; set; }
    }

    public class GridCell
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class CellValueChangedEventArgs : CellValueEventArgs
    {
        public CellValueChangedEventArgs() { }
        public CellValueChangedEventArgs(RoutedEvent routedEvent, DataViewBase view, int rowHandle, ColumnBase column, object value, object oldValue)
            : base() { RoutedEvent = routedEvent; Source = view; RowHandle = rowHandle; Column = column; Value = value; OldValue = oldValue; }
        public object OldValue { get; set; }
        public GridCell Cell { get; set; }
    }

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public GridViewHitInfoBase HitInfo { get; set; }
    }

    public class CustomFilterDisplayTextEventArgs : RoutedEventArgs
    {
        public object Value { get; set; }
    }

    public class FocusedRowChangedEventArgs : RoutedEventArgs
    {
        public object OldRow { get; set; }
        public object NewRow { get; set; }
    }

    public class InitNewRowEventArgs : RoutedEventArgs
    {
        public int RowHandle { get; set; }
    }

    public class InvalidRowExceptionEventArgs : RowEventArgs
    {
        public string ErrorText { get; set; }
        public string WindowCaption { get; set; }
        public ExceptionMode ExceptionMode { get; set; }
        public Exception Exception { get; set; }
    }

    public enum ExceptionMode { DisplayError, ThrowException, NoAction, Ignore }

    /// <summary>An entry of a column's filter list: what it shows and the filter it applies.</summary>
    public class CustomComboBoxItem
    {
        public object DisplayValue { get; set; }
        public object EditValue { get; set; }
    }

    public class FilterPopupEventArgs : RoutedEventArgs
    {
        public ColumnBase Column { get; set; }
        public ComboBoxEdit ComboBoxEdit { get; set; }
    }

    public class ShowingEditorEventArgs : CellValueEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class EditorEventArgs : CellValueEventArgs
    {
        public BaseEdit Editor { get; set; }
    }

    public class GridRowValidationEventArgs : ValidationEventArgs
    {
        public GridRowValidationEventArgs(object value) : base(value) { }
        public int RowHandle { get; set; }
        public object Row { get; set; }
    }

    public class GridCellValidationEventArgs : GridRowValidationEventArgs
    {
        public GridCellValidationEventArgs(object value) : base(value) { }
        public ColumnBase Column { get; set; }
    }

    public class DragRecordOverEventArgs : RoutedEventArgs
    {
        public object TargetRecord { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public class StartRecordDragEventArgs : RoutedEventArgs
    {
        public object[] Records { get; set; }
        public bool AllowDrag { get; set; }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public delegate void TreeListNodeFilterEventHandler(object sender, TreeListNodeFilterEventArgs e);
    public delegate void TreeListNodeChangedEventHandler(object sender, TreeListNodeChangedEventArgs e);

    public class TreeListNodeFilterEventArgs : RoutedEventArgs
    {
        public TreeListNode Node { get; set; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    public class TreeListNodeChangedEventArgs : RoutedEventArgs
    {
        public TreeListNode Node { get; set; }
        public DevExpress.Data.TreeList.NodeChangeType ChangeType { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    /// <summary>What a drag over a grid points at (the drag hint's data).</summary>
    public class DragDropViewInfo
    {
        public object DropTargetRow { get; set; }
        public DropTargetType DropTargetType { get; set; }
    }

    public enum DropTargetType { None, InsertRowsBefore, InsertRowsAfter, InsertRowsIntoNode, DataArea }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public class TreeListDragDropManager : DevExpress.Mvvm.UI.Interactivity.Behavior
    {
        public DragDropViewInfo ViewInfo { get; } = new DragDropViewInfo();
        public event TreeListDragOverEventHandler DragOver;
        public event TreeListDropEventHandler Drop;
    }

    public delegate void TreeListDragOverEventHandler(object sender, TreeListDragOverEventArgs e);
    public delegate void TreeListDropEventHandler(object sender, TreeListDropEventArgs e);

    public class TreeListDragOverEventArgs : RoutedEventArgs
    {
        public bool AllowDrop { get; set; }
        public GridViewHitInfoBase HitInfo { get; set; }
        public TreeListDragDropManager Manager { get; set; }
    }

    /// <summary>Rows were dropped; Handled stops the default drop.</summary>
    public class DropEventArgs : RoutedEventArgs
    {
    }

    public class TreeListDropEventArgs : DropEventArgs
    {
        public IList DraggedRows { get; set; }
        public DropTargetType DropTargetType { get; set; }
        public TreeListNode TargetNode { get; set; }
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum CustomSummaryProcess { Start, Calculate, Finalize }
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Data.TreeList
{
    public enum NodeChangeType { Add, Remove, Expand, Collapse, CheckBox, Content }
}

namespace DevExpress.Data.Filtering
{
    public enum FilterCondition { Default, Contains, StartsWith, Like, Equals }
}

namespace DevExpress.Data.Summary
{
    public interface ISummaryItemsController
    {
        void Apply();
    }

    public class SummaryItemsController : ISummaryItemsController
    {
        public void Apply() { }
    }

    public enum SummaryEditorType { Regular, Group }
}

namespace DevExpress.Xpf.Grid.Themes
{
    /// <summary>The row indicator's templates in a theme.</summary>
    public enum RowIndicatorThemeKeys
    {
        FocusedRowIndicatorContentTemplate, ChangedRowIndicatorContentTemplate, NewItemRowIndicatorContentTemplate,
        EditingRowIndicatorContentTemplate, ErrorIconRowIndicatorContentTemplate, FocusedErrorIconRowIndicatorContentTemplate,
        AutoFilterRowIndicatorContentTemplate
    }

    public class RowIndicatorThemeKeyExtension : DevExpress.Xpf.Utils.Themes.ThemeKeyExtensionBase<RowIndicatorThemeKeys>
    {
    }

    /// <summary>The grid row's resources in a theme.</summary>
    public enum GridRowThemeKeys
    {
        RowStyle
    }

    public class GridRowThemeKeyExtension : DevExpress.Xpf.Utils.Themes.ThemeKeyExtensionBase<GridRowThemeKeys>
    {
    }
}

namespace DevExpress.Xpf.Utils.Themes
{
    /// <summary>The theme part of a theme resource key (ThemeName), whatever the resource's kind.</summary>
    public abstract class ThemeKeyExtensionGeneric : System.Windows.ResourceKey
    {
        public string ThemeName { get; set; }
    }

    /// <summary>The key of a theme resource: which resource (ResourceKey) of which theme (ThemeName).</summary>
    public abstract class ThemeKeyExtensionBase<T> : ThemeKeyExtensionGeneric
    {
        public T ResourceKey { get; set; }
        public bool IsThemeIndependent { get; set; }
        public override System.Reflection.Assembly Assembly => typeof(ThemeKeyExtensionBase<T>).Assembly;
        public override object ProvideValue(System.IServiceProvider serviceProvider) => this;
        public override bool Equals(object obj) => obj is ThemeKeyExtensionBase<T> other && other.GetType() == GetType() && Equals(other.ResourceKey, ResourceKey) && other.ThemeName == ThemeName;
        public override int GetHashCode() => (ResourceKey?.GetHashCode() ?? 0) ^ (ThemeName?.GetHashCode() ?? 0);
    }
}

namespace DevExpress.Xpf.Editors.Themes
{
    /// <summary>The calculator's button styles in a theme.</summary>
    public enum CalculatorThemeKeys
    {
        ButtonOperationStyle, ButtonDigitStyle, ButtonCEStyle
    }

    public class CalculatorThemeKeyExtension : DevExpress.Xpf.Utils.Themes.ThemeKeyExtensionBase<CalculatorThemeKeys>
    {
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>The grids' data controller settings.</summary>
    public static class DXGridDataController
    {
        /// <summary>Turns off the check that the grid's data is changed on its own thread.</summary>
        public static bool DisableThreadingProblemsDetection { get; set; }
    }
}

namespace DevExpress.Data
{
    /// <summary>Runs an action once an element has waited a delay (on its dispatcher).</summary>
    public static class DelayedExecutionExtension
    {
        public static void DelayedExecute(this System.Windows.DependencyObject owner, int delayMilliseconds, System.Action action)
        {
            var timer = new System.Windows.Threading.DispatcherTimer(System.TimeSpan.FromMilliseconds(delayMilliseconds), System.Windows.Threading.DispatcherPriority.Normal, null, owner.Dispatcher);
            timer.Tick += (sender, e) => { timer.Stop(); action(); };
            timer.Start();
        }
    }
}
