// DevExpress WPF stand-in: printing links, preview window and export options (DevExpress.Xpf.Printing,
// DevExpress.XtraPrinting, DevExpress.Export), plain types with the members the back office's code uses. A link keeps
// its page settings; it renders and prints nothing.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Printing
{
    /// <summary>A control whose content a link can print: the grid views.</summary>
    public interface IPrintableControl
    {
    }

    public abstract class LinkBase
    {
        public PaperKind PaperKind { get => PrintingSystem.PageSettings.PaperKind; set => PrintingSystem.PageSettings.PaperKind = value; }
        public bool Landscape { get => PrintingSystem.PageSettings.Landscape; set => PrintingSystem.PageSettings.Landscape = value; }
        public Margins Margins { get => PrintingSystem.PageSettings.Margins; set => PrintingSystem.PageSettings.Margins = value; }
        public DevExpress.XtraPrinting.PrintingSystemBase PrintingSystem { get; } = new DevExpress.XtraPrinting.PrintingSystemBase();
        public DataTemplate PageHeaderTemplate { get; set; }
        public DataTemplate PageFooterTemplate { get; set; }
        public DataTemplate ReportHeaderTemplate { get; set; }
        public object ReportHeaderData { get; set; }
        public object PageFooterData { get; set; }
        public void CreateDocument(bool buildPagesInBackground = false) => CreateDocumentFinished?.Invoke(this, EventArgs.Empty);
        public event EventHandler CreateDocumentFinished;
    }

    public class PrintableControlLink : TemplatedLink
    {
        public PrintableControlLink(IPrintableControl printableControl) { PrintableControl = printableControl; }
        public IPrintableControl PrintableControl { get; }
    }

    public class TemplatedLink : LinkBase
    {
    }

    public class SimpleLink : TemplatedLink
    {
        public SimpleLink() { }
        public SimpleLink(string documentName) { DocumentName = documentName; }
        public string DocumentName { get; }
        public int DetailCount { get; set; }
        public DataTemplate DetailTemplate { get; set; }
        public event EventHandler<CreateAreaEventArgs> CreateDetail;
    }

    public class CreateAreaEventArgs : EventArgs
    {
        public CreateAreaEventArgs(int detailIndex) { DetailIndex = detailIndex; }
        public int DetailIndex { get; }
        public object Data { get; set; }
    }

    public class DocumentPreviewControl : Control
    {
        public object DocumentSource { get; set; }
    }

    public class DocumentPreviewWindow : Window
    {
        public DocumentPreviewControl PreviewControl { get; } = new DocumentPreviewControl();
    }
}

namespace DevExpress.XtraPrinting
{
    public class PrintingSystemBase
    {
        public XtraPageSettingsBase PageSettings { get; } = new XtraPageSettingsBase();
        public Document Document { get; } = new Document();

        /// <summary>The printable area of a page, in hundredths of an inch: the paper less its margins.</summary>
        public RectangleF PageBounds
        {
            get
            {
                var size = PageSettings.PaperSize;
                var (width, height) = PageSettings.Landscape ? (size.Height, size.Width) : (size.Width, size.Height);
                var m = PageSettings.Margins;
                return new RectangleF(m.Left, m.Top, width - m.Left - m.Right, height - m.Top - m.Bottom);
            }
        }
    }

    /// <summary>A created document: its pages.</summary>
    public class Document
    {
        public System.Collections.Generic.List<Page> Pages { get; } = new System.Collections.Generic.List<Page>();
    }

    public class Page
    {
    }

    public class XtraPageSettingsBase
    {
        public PaperKind PaperKind { get; set; } = PaperKind.A4;
        public bool Landscape { get; set; }
        public Margins Margins { get; set; } = new Margins(100, 100, 100, 100);

        internal System.Drawing.Size PaperSize => PaperKind == PaperKind.Letter ? new System.Drawing.Size(850, 1100) : new System.Drawing.Size(827, 1169);
    }

    public enum TextExportMode { Value, Text }

    public abstract class ExportOptionsBase
    {
    }

    public class XlsExportOptions : ExportOptionsBase
    {
        public XlsExportOptions() { }
        public XlsExportOptions(TextExportMode textExportMode) { TextExportMode = textExportMode; }
        public TextExportMode TextExportMode { get; set; }
        public bool RawDataMode { get; set; }
        public string SheetName { get; set; }
        public bool ShowGridLines { get; set; }
    }

    public class XlsxExportOptions : XlsExportOptions
    {
        public XlsxExportOptions() { }
        public XlsxExportOptions(TextExportMode textExportMode) : base(textExportMode) { }
    }

    public class XlsExportOptionsEx : XlsExportOptions
    {
        public XlsExportOptionsEx() { }
        public XlsExportOptionsEx(TextExportMode textExportMode) : base(textExportMode) { }
        public DevExpress.Export.ExportType ExportType { get; set; }
        public DevExpress.Export.GroupState GroupState { get; set; }
    }

    public class XlsxExportOptionsEx : XlsxExportOptions
    {
        public XlsxExportOptionsEx() { }
        public XlsxExportOptionsEx(TextExportMode textExportMode) : base(textExportMode) { }
        public DevExpress.Export.ExportType ExportType { get; set; }
        public DevExpress.Export.GroupState GroupState { get; set; }
    }

    public class CsvExportOptions : ExportOptionsBase
    {
        public TextExportMode TextExportMode { get; set; }
    }
}

namespace DevExpress.Export
{
    public enum ExportType { Default, DataAware, WYSIWYG }
    public enum GroupState { Default, ExpandAll, CollapseAll }
}

namespace DevExpress.Xpf.Printing
{
    public static class PrintHelper
    {
        public static void ShowPrintPreviewDialog(Window owner, object source) => new DocumentPreviewWindow { Owner = owner }.ShowDialog();
    }
}
