// Stand-in for combit List & Label 25 (proprietary, Windows-only), under the namespaces the back office names
// (evrilix.ListLabel25). Written from PrintEngine's calls: a ListLabel gathers variables and data providers; Print
// renders them (every variable and every row of the data) to a PDF file, the printer here: one file per job in
// ListLabel.PrinterFolder/<printer name>/; Export writes the file the export configuration names (PDF, HTML or
// RTF). There is no designer and no viewer: Design returns as if the designer were closed without saving, the
// print dialogs keep the current options, and a preview is written to ListLabel.PreviewFolder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using evrilix.ListLabel25.DataProviders;
using evrilix.ListLabel25.DesignerExtensions;
using evrilix.ListLabel25.Dom;

namespace evrilix.ListLabel25
{
    public enum LlLanguage { Default = 0, English = 1, Portuguese = 2, Spanish = 3 }

    public enum LlProject { Label = 1, List = 2, Card = 3 }

    [Flags]
    public enum LlPrintMode { Normal = 0x100, Preview = 0x200, File = 0x400, Export = 0x800 }

    public enum LlAutoMasterMode { None = 0, AsFields = 1, AsVariables = 2 }

    public enum LlOptionString { Currency = 1 }

    public enum LlViewerAction { Print = 1, PrintDialog, Export, ExportDialog, DesignMode, OfflineMode, SendMailDialog }

    public enum LlPrintOption { Offset = 1, Copies = 2 }

    public enum LlExportTarget { Pdf = 1, Html = 2, Rtf = 3 }

    public enum LlExtensionType { Export = 1 }

    public enum LlFieldType { Text = 1, Numeric, Date, Boolean, Drawing, Barcode }

    public enum LlParamType { Double = 1, Date, String, Bool, Drawing, Barcode, All }

    /// <summary>The user cancelled a print, export or dialog.</summary>
    public class LL_User_Aborted_Exception : Exception
    {
        public LL_User_Aborted_Exception() : base("Aborted by the user.") { }
    }

    public class DrawPageEventArgs : EventArgs
    {
        public DrawPageEventArgs(Graphics graphics, bool isBeforePaint, bool isDesignerPreview)
        {
            Graphics = graphics;
            IsBeforePaint = isBeforePaint;
            IsDesignerPreview = isDesignerPreview;
        }

        public Graphics Graphics { get; }
        public bool IsBeforePaint { get; }
        public bool IsDesignerPreview { get; }
    }

    public class ViewerButtonClickedEventArgs : EventArgs
    {
        public LlViewerAction Action { get; set; }
    }

    public class SaveFilenameEventArgs : EventArgs
    {
        public string SaveFilename { get; set; }
        public bool SavedInDesigner { get; set; }
    }

    public class ExportConfiguration
    {
        public ExportConfiguration(LlExportTarget target, string path, Stream projectFile, Stream printerSettings)
        {
            Target = target;
            Path = path;
            ProjectFile = projectFile;
            PrinterSettings = printerSettings;
        }

        public LlExportTarget Target { get; }
        public string Path { get; }
        public Stream ProjectFile { get; }
        public Stream PrinterSettings { get; }
        public bool ShowResult { get; set; }
        public LlProject ProjectType { get; set; }
    }

    /// <summary>The variables of a print job, by name, in the order they were added.</summary>
    public class VariableCollection
    {
        private readonly ListLabel _owner;
        internal readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();

        internal VariableCollection(ListLabel owner)
        {
            _owner = owner;
        }

        public void Add(string name, object value)
        {
            int index = Items.FindIndex(x => x.Key == name);
            if (index >= 0) Items[index] = new KeyValuePair<string, object>(name, value);
            else Items.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Add(string name, object value, LlFieldType type)
        {
            Add(name, value);
        }

        /// <summary>Adds the object's readable properties as name.Property (nested objects to the recursion depth).</summary>
        public void AddFromObject(string name, object value)
        {
            foreach (var pair in ObjectFlattener.Flatten(value, Math.Min(_owner.MaximumDataDefinitionRecursionDepth, 2)))
                Add(name + "." + pair.Key, pair.Value);
        }

        public bool Contains(string name)
        {
            return Items.Any(x => x.Key == name);
        }

        public object this[string name]
        {
            get { return Items.FirstOrDefault(x => x.Key == name).Value; }
            set { Add(name, value); }
        }
    }

    public class LlDictionary
    {
        public Dictionary<string, string> StaticTexts { get; } = new Dictionary<string, string>();

        public void Clear()
        {
            StaticTexts.Clear();
        }
    }

    public class DesignerWorkspace
    {
        public List<CultureInfo> DesignerLanguages { get; } = new List<CultureInfo>();
    }

    /// <summary>The engine's option calls and print dialogs (no dialogs here: the current options stay).</summary>
    public class LlCore
    {
        private readonly ListLabel _owner;
        internal readonly Dictionary<LlOptionString, string> OptionStrings = new Dictionary<LlOptionString, string>();
        internal readonly HashSet<int> ProhibitedActions = new HashSet<int>();
        internal readonly Dictionary<int, int> PreviewOptions = new Dictionary<int, int>();
        internal readonly Dictionary<LlPrintOption, int> PrintOptions = new Dictionary<LlPrintOption, int>();
        internal readonly Dictionary<string, string> ExportParameters = new Dictionary<string, string>();

        internal LlCore(ListLabel owner)
        {
            _owner = owner;
        }

        public void LlSetOptionString(LlOptionString option, string value) { OptionStrings[option] = value; }

        public void LlViewerProhibitAction(int action) { ProhibitedActions.Add(action); }

        public void LlSetPreviewOption(int option, int value) { PreviewOptions[option] = value; }

        public void LlPrintSetOption(LlPrintOption option, int value) { PrintOptions[option] = value; }

        public int LlPrintGetOption(LlPrintOption option)
        {
            return PrintOptions.TryGetValue(option, out int value) ? value : 0;
        }

        public void LlXSetParameter(LlExtensionType type, string extension, string key, string value)
        {
            ExportParameters[extension + "|" + key] = value;
        }

        public void LlPrintSelectOffsetEx(IntPtr parentWindow) { }

        public void LlPrintOptionsDialog(IntPtr parentWindow, string text) { }

        public void LlPrintGetPrinterInfo(ref string printerName, ref string printerPort)
        {
            printerName = _owner.Project.DeviceName;
            printerPort = Path.Combine(ListLabel.PrinterFolder, printerName);
        }

        /// <summary>Writes the project's page sketch beside it (.lst gives .lsv, .lbl .lbv, .crd .crv): a blank page.</summary>
        public void LlCreateSketch(LlProject type, string projectFile)
        {
            string sketch = projectFile.Substring(0, projectFile.Length - 1) + "v";
            using (var bitmap = new Bitmap(210, 297))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                bitmap.Save(sketch, ImageFormat.Jpeg);
            }
        }
    }

    public class ListLabel : Component
    {
        /// <summary>The printer of this stand-in: each print job is a PDF in PrinterFolder/&lt;printer name&gt;/.</summary>
        public static string PrinterFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ListLabel25", "printers");

        /// <summary>Where a preview is written (there is no viewer).</summary>
        public static string PreviewFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ListLabel25", "preview");

        public const string DefaultPrinterName = "Default";

        internal ProjectState Project = new ProjectState();

        public ListLabel(CultureInfo culture)
        {
            Culture = culture;
            Core = new LlCore(this);
            Variables = new VariableCollection(this);
        }

        public ListLabel(LlLanguage language) : this(CultureInfo.CurrentCulture)
        {
        }

        public CultureInfo Culture { get; }
        public string LicensingInfo { get; set; }
        public bool CompressStorage { get; set; }
        public bool AutoFileAlsoNew { get; set; }
        public bool AutoShowSelectFile { get; set; }
        public bool AutoShowPrintOptions { get; set; }
        public int MaximumDataDefinitionRecursionDepth { get; set; } = 10;
        public LlAutoMasterMode AutoMasterMode { get; set; }
        public LlPrintMode AutoDestination { get; set; } = LlPrintMode.Normal;
        public string AutoProjectFile { get; set; }
        public string DataMember { get; set; }
        public object DataSource { get; set; }
        public LlCore Core { get; }
        public VariableCollection Variables { get; }
        public DesignerFunctionCollection DesignerFunctions { get; } = new DesignerFunctionCollection();
        public LlDictionary Dictionary { get; } = new LlDictionary();
        public DesignerWorkspace DesignerWorkspace { get; } = new DesignerWorkspace();

        public event EventHandler<DrawPageEventArgs> DrawPage;
        public event EventHandler<ViewerButtonClickedEventArgs> ViewerButtonClicked;
        public event EventHandler DefinePrintOptions;
        public event EventHandler<SaveFilenameEventArgs> SaveFilename;

        /// <summary>Prints the project with the variables and data given: to the printer, or to a preview file.</summary>
        public void Print(LlProject type, Stream projectFile, Stream printerSettings)
        {
            Project = ProjectState.Read(projectFile, type);
            DefinePrintOptions?.Invoke(this, EventArgs.Empty);

            string file;
            if ((AutoDestination & LlPrintMode.Preview) == LlPrintMode.Preview)
            {
                Directory.CreateDirectory(PreviewFolder);
                file = Path.Combine(PreviewFolder, FileStamp() + ".pdf");
            }
            else
            {
                string folder = Path.Combine(PrinterFolder, Project.DeviceName);
                Directory.CreateDirectory(folder);
                file = Path.Combine(folder, FileStamp() + ".pdf");
            }
            Render(LlExportTarget.Pdf, file);
        }

        /// <summary>Writes the project with its variables and data to the configured file.</summary>
        public void Export(ExportConfiguration configuration)
        {
            Project = ProjectState.Read(configuration.ProjectFile, configuration.ProjectType);
            DefinePrintOptions?.Invoke(this, EventArgs.Empty);
            string folder = Path.GetDirectoryName(Path.GetFullPath(configuration.Path));
            Directory.CreateDirectory(folder);
            Render(configuration.Target, configuration.Path);
        }

        /// <summary>No designer here: it is as if the designer were closed without saving.</summary>
        public void Design(LlProject type)
        {
        }

        public void Design(LlProject type, Stream projectFile, Stream printerSettings)
        {
            Project = ProjectState.Read(projectFile, type);
        }

        internal void RaiseDrawPage(Graphics graphics)
        {
            DrawPage?.Invoke(this, new DrawPageEventArgs(graphics, false, false));
        }

        private void Render(LlExportTarget target, string file)
        {
            string title;
            Core.ExportParameters.TryGetValue("PDF|PDF.Title", out title);
            var report = new RenderedReport
            {
                Title = string.IsNullOrEmpty(DataMember) ? title : DataMember,
                Copies = Math.Max(1, Project.CopyCount),
                Variables = Variables.Items.Select(x => new KeyValuePair<string, string>(x.Key, ObjectFlattener.Format(x.Value, Culture))).ToList(),
                Tables = DataProviderCollection.TablesOf(DataSource, Culture),
                PageWidth = Project.PaperWidth,
                PageHeight = Project.PaperHeight,
                Owner = this
            };
            report.Write(target, file);
        }

        private static int _jobNumber;

        private static string FileStamp()
        {
            return DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + System.Threading.Interlocked.Increment(ref _jobNumber);
        }
    }
}
