using System.Collections.Generic;

namespace RalnoRa.Utils.Printing
{
    /// <summary>
    /// How one print, preview or export of a layout runs: the printer, the copies (or the document
    /// instances chosen, e.g. original and duplicate), the label offset and the export file.
    /// </summary>
    public class PrintingSetting
    {
        public PrintingMode PrintMode { get; set; } = PrintingMode.Print;
        public string PrinterName { get; set; }
        public int CopyNumber { get; set; } = 1;

        /// <summary>The instance printed now (1 original, 2 duplicate...), read by the layout.</summary>
        public int IssueNumber { get; set; } = 1;

        /// <summary>The document instances chosen for this print; each one is printed once.</summary>
        public List<int> ChekedInstancesList { get; set; }

        public bool ShowPrintDialog { get; set; }
        public bool AllowPrint { get; set; } = true;
        public bool AllowExport { get; set; } = true;
        public int LabelOffset { get; set; }

        /// <summary>The export file (a name alone asks where to save it).</summary>
        public string LayoutName { get; set; }

        public ExportFormats ExportFormat { get; set; } = ExportFormats.PDF;
    }

    /// <summary>The printer settings saved with a layout by its designer.</summary>
    public class PrinterSetting
    {
        public System.IO.Stream Content { get; set; }
        public string PrinterName { get; set; }
    }
}
