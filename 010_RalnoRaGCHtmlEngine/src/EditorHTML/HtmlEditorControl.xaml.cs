using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Bars;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.HtmlEngine.EditorHTML
{
    /// <summary>
    /// The layout editor: an e-mail is edited as rich text with its subject, an HTML layout, an SMS or a printer (dok)
    /// layout as source text. Variables of the edited object are inserted as &lt;&lt;Key&gt;&gt;; a dok layout also takes
    /// images, barcodes, QR codes and tables in the printer's commands.
    /// </summary>
    public partial class HtmlEditorControl
    {
        private object _obj;
        private List<TextVariable> _variables = new List<TextVariable>();
        private bool _allowEdit = true;
        private SaveTypes _currentSaveType = SaveTypes.NotSaved;

        public HtmlEditorControl()
        {
            InitializeComponent();
            SaveButton.Content = Language.Translate(LNGConst.SAVE);
            VariablesMenu.Content = Language.Translate(LNGConst.VARIABLES);
            InsertImageButton.Content = Language.Translate(45149);
            InsertTableButton.Content = Language.Translate(LNGConst.TABLE);
            InsertBarcodeButton.Content = DokInsert.InsertType.Barcode.ToString();
            InsertQrcodeButton.Content = DokInsert.InsertType.Qrcode.ToString();
        }

        public DesingTypes DesignType { get; private set; }

        /// <summary>The stream last loaded; the editor window writes the saved text back into it.</summary>
        public Stream Html { get; private set; }

        public Stream Thumbnail { get; private set; }

        public bool AllowTemporarySave { get; set; }

        public string EmailSubject
        {
            get => uiSubject.Text;
            set => uiSubject.Text = value;
        }

        /// <summary>The edited text: an e-mail's HTML, the source of any other layout.</summary>
        public string HtmlText
        {
            get => DesignType == DesingTypes.Email ? richEdit.HtmlText ?? string.Empty : textEditor.Text;
            set
            {
                if (DesignType == DesingTypes.Email)
                    richEdit.HtmlText = value;
                else
                    textEditor.Text = value;
            }
        }

        public string EditText => HtmlText;

        public string LastSaveHtmlText { get; private set; } = string.Empty;

        public string LastSaveText { get; private set; } = string.Empty;

        public bool AllowEdit
        {
            get => _allowEdit;
            set
            {
                _allowEdit = value;
                EditorArea.IsEnabled = value;
                uiSubject.IsReadOnly = !value;
                SaveGroup.IsVisible = value;
                InsertGroup.IsVisible = value;
            }
        }

        /// <summary>Setting SaveOnClose saves the current text, as the editor is closing with Yes to saving.</summary>
        public SaveTypes CurrentSaveType
        {
            get => _currentSaveType;
            set
            {
                if (value == SaveTypes.SaveOnClose)
                    Save();
                _currentSaveType = value;
            }
        }

        public void Initialize(object obj, List<ReportPrintParameter> injectableData, DesingTypes designType)
        {
            _obj = obj;
            DesignType = designType;
            _variables = obj == null ? new List<TextVariable>() : new TextVariableGenerator().GetVariables(obj);

            VariablesMenu.Items.Clear();
            foreach (var key in _variables.Select(v => v.Key).Concat(injectableData?.Select(p => p.Caption) ?? Enumerable.Empty<string>()))
            {
                var item = new BarButtonItem { Content = key };
                item.ItemClick += (sender, e) => InsertText("<<" + key + ">>");
                VariablesMenu.Items.Add(item);
            }

            bool email = designType == DesingTypes.Email;
            bool dok = designType == DesingTypes.Dok;
            uiSubject.Visibility = email ? Visibility.Visible : Visibility.Collapsed;
            richEdit.Visibility = email ? Visibility.Visible : Visibility.Collapsed;
            textEditor.Visibility = email ? Visibility.Collapsed : Visibility.Visible;
            InsertImageButton.IsVisible = InsertBarcodeButton.IsVisible = InsertQrcodeButton.IsVisible = InsertTableButton.IsVisible = dok;
        }

        /// <summary>Shows the stream's text (read as UTF-8) as the text last saved.</summary>
        public void LoadHtmlStream(Stream stream)
        {
            Html = stream;
            string text = string.Empty;
            if (stream != null)
            {
                stream.Position = 0;
                text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                stream.Position = 0;
            }
            HtmlText = text;
            LastSaveHtmlText = HtmlText;
            LastSaveText = EditText;
        }

        public void Save()
        {
            LastSaveHtmlText = HtmlText;
            LastSaveText = EditText;
            _currentSaveType = SaveTypes.Save;
        }

        /// <summary>A PNG picture of the edited text as it is shown.</summary>
        public void GenerateThumbnail()
        {
            var size = EditorArea.RenderSize;
            if (size.Width < 1 || size.Height < 1)
                return;

            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(EditorArea);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var thumbnail = new MemoryStream();
            encoder.Save(thumbnail);
            thumbnail.Position = 0;
            Thumbnail = thumbnail;
        }

        /// <summary>Takes the dok layout's picture; true when there is one.</summary>
        public bool SetDokThumbnail()
        {
            GenerateThumbnail();
            return Thumbnail != null;
        }

        private void InsertText(string text)
        {
            if (DesignType == DesingTypes.Email)
                richEdit.Document.InsertText(richEdit.Document.CaretPosition, text);
            else
                textEditor.Text += text;
        }

        private void SaveButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            Save();
        }

        private void InsertImage_ItemClick(object sender, ItemClickEventArgs e)
        {
            InsertDokItem(DokInsert.InsertType.Image, "IMAGE", "IMAGEWIDTH", "IMAGEHEIGHT");
        }

        private void InsertBarcode_ItemClick(object sender, ItemClickEventArgs e)
        {
            InsertDokItem(DokInsert.InsertType.Barcode, "BARCODE", "BARCODEWIDTH", "BARCODEHEIGHT");
        }

        private void InsertQrcode_ItemClick(object sender, ItemClickEventArgs e)
        {
            InsertDokItem(DokInsert.InsertType.Qrcode, "QRCODE", "QRSIZE", null);
        }

        /// <summary>
        /// Asks for the value or variable to print and its size, and writes the printer commands: the sizes first, then
        /// the command with the value, or with the variable as &lt;&lt;Key&gt;&gt; to be filled when printed.
        /// </summary>
        private void InsertDokItem(DokInsert.InsertType insertType, string command, string widthCommand, string heightCommand)
        {
            var dialog = new DokInsert(Window.GetWindow(this), new HashSet<string>(_variables.Select(v => v.Key)), insertType);
            if (dialog.ShowDialog() != true)
                return;

            var dok = new StringBuilder();
            if (dialog.SetSize)
            {
                dok.Append("<<" + widthCommand + "=" + dialog.WidthSize + ">>\n");
                if (heightCommand != null && dialog.HeightSize > 0)
                    dok.Append("<<" + heightCommand + "=" + dialog.HeightSize + ">>\n");
            }
            dok.Append("<<" + command + "=" + (dialog.Value ?? "<<" + dialog.Var + ">>") + ">>\n");
            InsertText(dok.ToString());
        }

        private void InsertTable_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_obj == null)
                return;

            var dialog = new DokListEdit(_obj.GetType()) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
                InsertText(dialog.GetDokCode());
        }
    }
}
