// DevExpress WPF stand-in: DevExpress.Xpf.Spreadsheet (spreadsheet control, formula bar, its command resource and the
// function menus of its ribbon), plain WPF types with the members the back office's code and XAML use.
using System.Windows;
using System.Windows.Controls;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Bars;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/spreadsheet", "DevExpress.Xpf.Spreadsheet")]

namespace DevExpress.Xpf.Spreadsheet
{
    public class SpreadsheetControl : Control
    {
        public static readonly DependencyProperty BarManagerProperty = Dp.Of<SpreadsheetControl, BarManager>(nameof(BarManager));
        public static readonly DependencyProperty RibbonProperty = Dp.Of<SpreadsheetControl, DevExpress.Xpf.Ribbon.RibbonControl>(nameof(Ribbon));
        public BarManager BarManager { get => (BarManager)GetValue(BarManagerProperty); set => SetValue(BarManagerProperty, value); }
        public DevExpress.Xpf.Ribbon.RibbonControl Ribbon { get => (DevExpress.Xpf.Ribbon.RibbonControl)GetValue(RibbonProperty); set => SetValue(RibbonProperty, value); }

        readonly Workbook _workbook = new Workbook();
        public IWorkbook Document => _workbook;
        public Cell ActiveCell => _workbook.Worksheets.ActiveWorksheet.Cells[0, 0];

        public void LoadDocument(string fileName) => _workbook.LoadDocument(fileName);
        public void LoadDocument(byte[] content, DocumentFormat format) => _workbook.LoadDocument(content, format);
        public void LoadDocument(System.IO.Stream stream, DocumentFormat format) => _workbook.LoadDocument(stream, format);
        public void SaveDocument(string fileName) { }
        public void CreateNewDocument() => _workbook.CreateNewDocument();
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void CloseCellEditor(DevExpress.XtraSpreadsheet.CellEditorEnterValueMode mode) { }

        public event System.EventHandler DocumentLoaded { add => _workbook.DocumentLoaded += value; remove => _workbook.DocumentLoaded -= value; }
    }

    public class SpreadsheetFormulaBarControl : Control
    {
        public static readonly DependencyProperty SpreadsheetControlProperty = Dp.Of<SpreadsheetFormulaBarControl, SpreadsheetControl>(nameof(SpreadsheetControl));
        public SpreadsheetControl SpreadsheetControl { get => (SpreadsheetControl)GetValue(SpreadsheetControlProperty); set => SetValue(SpreadsheetControlProperty, value); }
    }

    /// <summary>The spreadsheet's commands, as a resource that bar items bind their commands to.</summary>
    public class SpreadsheetUICommand : DependencyObject
    {
    }
}

namespace DevExpress.Xpf.Spreadsheet.UI
{
    public class PaperKindBarListItem : BarItem { }
    public class InsertFinancialFunctionsBarSubItem : BarSubItem { }
    public class InsertLogicalFunctionsBarSubItem : BarSubItem { }
    public class InsertTextFunctionsBarSubItem : BarSubItem { }
    public class InsertDateAndTimeFunctionsBarSubItem : BarSubItem { }
    public class InsertLookupAndReferenceFunctionsBarSubItem : BarSubItem { }
    public class InsertMathAndTrigonometryFunctionsBarSubItem : BarSubItem { }
    public class InsertStatisticalFunctionsBarSubItem : BarSubItem { }
    public class InsertEngineeringFunctionsBarSubItem : BarSubItem { }
    public class InsertCubeFunctionsBarSubItem : BarSubItem { }
    public class InsertInformationFunctionsBarSubItem : BarSubItem { }
    public class InsertCompatibilityFunctionsBarSubItem : BarSubItem { }
}
