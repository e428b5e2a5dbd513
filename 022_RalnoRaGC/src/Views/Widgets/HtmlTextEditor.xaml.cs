/*
 * Keeps an HTML string property in sync with a rich-text editor and with a text box bound to the
 * raw markup. Outside changes to HtmlText reload the rich editor only while tab 0 is selected.
 * Edits made in the rich editor push their HTML back into the property with fromOutside cleared,
 * so that push does not reload the editor. _htmlText caches the last known HTML so that an
 * unchanged value is not loaded again. The stream loaders fill the editor from HTML or RTF and
 * then publish the resulting HTML.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.RichEdit.UI;
using DevExpress.Xpf.Ribbon;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;


namespace RalnoRa.GC.Views.Widgets
{
    public partial class HtmlTextEditor
    {
        public static readonly DependencyProperty HtmlTextProperty = DependencyProperty.Register("HtmlText", typeof(string), typeof(HtmlTextEditor), new PropertyMetadata(string.Empty, OnTextChanged));

        private string _htmlText = null;
        private string _rtfText = null;

        public string HtmlText
        {
            get
            {
                return (string)GetValue(HtmlTextProperty);
            }
            set
            {
                SetValue(HtmlTextProperty, value);
                // When SetValue changed the value, OnTextChanged has already cached it in
                // _htmlText, so this call finds no difference and returns.
                LoadHtmlBody(value);
            }
        }
        /// <summary>
        /// True means the next HtmlText change came from outside the rich editor and should reload
        /// it.
        /// </summary>
        private bool fromOutside = true;
        public HtmlTextEditor()
        {
            InitializeComponent();
            // The two-way binding lets markup typed in the text box flow into HtmlText, and lets
            // rich-editor changes appear there.
            TxtEmailHtmlBody.SetBinding(DevExpress.Xpf.Editors.TextEdit.TextProperty, new System.Windows.Data.Binding { Path = new PropertyPath("HtmlText"), Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
        }
        public void InsertText(string text)
        {
            DocumentPosition position = richEdit.Document.CaretPosition;
            richEdit.Document.InsertText(position, text);
        }
        public void InsertText(string text,int index)
        {
            // index is a character offset into the document, not a caret position.
            DocumentPosition position = richEdit.Document.CreatePosition(index);
            richEdit.Document.InsertText(position, text);
        }

        private void LoadHtmlBody(string body)
        {
            // A value equal to the cache was produced here or already handled, so it causes no
            // reload.
            if (HtmlText != _htmlText)
            {
                _htmlText = body;
                // Other tabs get the editor loaded when tab 0 is selected again. When the change
                // came from the editor, reloading is skipped, which leaves its content and caret
                // alone, and the flag is set back to true.
                if (tabController.SelectedIndex == 0)
                    if (fromOutside)
                    {
                        LoadHtmlStream();
                    }
                    else
                        fromOutside = true;

            }
        }
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is ignored, which leaves the editor unchanged.
            if (d is HtmlTextEditor editor && ReferenceEquals(e.Property, HtmlTextProperty) && e.NewValue != null)
            {
                editor.LoadHtmlBody(e.NewValue.ToString());
            }
        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            if (e.NewSelectedIndex == 0)
            {
                LoadHtmlStream();
            }
        }

        private void LoadHtmlStream()
        {

            // An empty or null value clears the editor instead of parsing an empty document.
            if (!string.IsNullOrEmpty(HtmlText))
            {
                MemoryStream arrayOfBytesInHtmlStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(HtmlText ?? ""));
                richEdit.LoadDocument(arrayOfBytesInHtmlStream, DocumentFormat.Html);
            }
            else
                richEdit.Text = "";
        }
        public void LoadHtmlStream(Stream html)
        {
            if (html != null)
            {
                richEdit.LoadDocument(html, DocumentFormat.Html);
                // Clearing the flag and caching the editor's own serialized HTML before the
                // assignment makes LoadHtmlBody see a match, so the document just loaded is not
                // reloaded.
                fromOutside = false;
                _htmlText = richEdit.HtmlText;
                HtmlText = _htmlText;
                fromOutside = true;
            }
            else
                richEdit.Text = "";
        }
        public void LoadRtfStream(Stream stream)
        {
            if (stream != null)
            {
                // RTF input is published as the editor's HTML, so HtmlText never holds RTF.
                richEdit.LoadDocument(stream, DocumentFormat.Rtf);
                fromOutside = false;
                _htmlText = richEdit.HtmlText;
                HtmlText = _htmlText;
                fromOutside = true;
            }
            else
                richEdit.Text = "";
        }

        private void richEdit_TextChanged(object sender, EventArgs e)
        {
            // Skips change events whose HTML equals the cache, such as those raised by loading
            // that same HTML.
            if (richEdit.HtmlText != _htmlText)
            {
                fromOutside = false;
                HtmlText = richEdit.HtmlText;
            }
        }

        private void richEdit_SelectionChanged(object sender, EventArgs e)
        {
            bool isFloatingObjectSelected = richEdit.IsFloatingObjectSelected;
            // Returns when the visibility already matches, so the ribbon switches to the format
            // page only when the picture tools first appear.
            if ((catPictureTools.IsVisible == isFloatingObjectSelected)
                )
                return;
            catPictureTools.IsVisible = isFloatingObjectSelected;
            if (isFloatingObjectSelected)
                ribbonControl.SelectedPage = pagePictureToolsFormat;
        }
    }
}
