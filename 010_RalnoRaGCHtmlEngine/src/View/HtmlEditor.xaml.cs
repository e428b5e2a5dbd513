/*
 * A ribbon window hosts the HTML editor control for one design type and decides on closing whether
 * to keep the edits. It compares the last saved HTML and text with the current content to decide
 * whether to ask. Dok designs save directly and report the thumbnail result. Other designs write
 * the saved content back into the control's Html stream for the caller to read. The window is
 * owned by the application's main window, and maximising or minimising it is mirrored onto that
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using DevExpress.Xpf.Ribbon;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using System.Windows;
using RalnoRa.GC.HtmlEngine.EditorHTML;

namespace RalnoRa.GC.HtmlEngine.View
{
    public partial class HtmlEditor : DXRibbonWindow
    {
        public HtmlEditor(DesingTypes designType) : this(null, null, designType)
        {
        }

        public HtmlEditor(object obj, List<ReportPrintParameter> injectableData, DesingTypes designType)
        {
            InitializeComponent();

            this.Title = Language.Translate(LNGConst.HTML_EDITOR_READ_NO_EDIT_TITLE, designType.ToString().ToUpper());
            this.htmlEditorControl.Initialize(obj, injectableData, designType);

            // Any exception from assigning the main window as owner is ignored, and the editor
            // opens without an owner.
            try { this.Owner = Application.Current.MainWindow; }
            catch { }

            this.Closing += HtmlEditor_Closing;
        }

        private void HtmlEditor_Closing(object sender, CancelEventArgs e)
        {
            // Defaults to Yes, so unchanged content closes as an accepted result.
            MessageBoxResult result = MessageBoxResult.Yes;
            var currentEditText = this.htmlEditorControl.EditText;
            if (this.htmlEditorControl.DesignType == DesingTypes.Dok)
            {
                // For Dok, the prompt appears only when editing is allowed and the HTML or the
                // text differs from the last save; Yes saves at once.
                if (this.htmlEditorControl.AllowEdit && (this.htmlEditorControl.LastSaveHtmlText != this.htmlEditorControl.HtmlText ||
                    this.htmlEditorControl.LastSaveText != currentEditText))
                {
                    result = MessageBox.Show(Language.Translate(LNGConst.HTML_EDITOR_CLOSE_QUESTION),
                        Language.Translate(LNGConst.HTML_EDITOR_READ_NO_EDIT_TITLE, this.htmlEditorControl.DesignType.ToString().ToUpper()),
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        this.htmlEditorControl.Save();
                    }
                }
            }
            else
            {
                // When everything is empty on both sides, the result is No, so the dialog closes
                // with false.
                if (string.IsNullOrEmpty(this.htmlEditorControl.LastSaveHtmlText) && string.IsNullOrEmpty(this.htmlEditorControl.HtmlText) &&
                   string.IsNullOrEmpty(this.htmlEditorControl.LastSaveText) && string.IsNullOrEmpty(currentEditText))
                {
                    result = MessageBoxResult.No;
                }
                else if (this.htmlEditorControl.LastSaveHtmlText != this.htmlEditorControl.HtmlText ||
                    this.htmlEditorControl.LastSaveText != currentEditText)
                {
                    result = MessageBox.Show(Language.Translate(LNGConst.HTML_EDITOR_CLOSE_QUESTION),
                        Language.Translate(LNGConst.HTML_EDITOR_READ_NO_EDIT_TITLE, this.htmlEditorControl.DesignType.ToString().ToUpper()),
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Yes only marks the save type here; the content written below comes from
                        // LastSave values.
                        this.htmlEditorControl.CurrentSaveType = SaveTypes.SaveOnClose;
                    }
                }
            }

            if (result == MessageBoxResult.Yes)
            {
                if (this.htmlEditorControl.DesignType == DesingTypes.Dok)
                {
                    // A read-only Dok always closes with false.
                    this.DialogResult = this.htmlEditorControl.AllowEdit ? this.htmlEditorControl.SetDokThumbnail() : false;
                }
                else
                {
                    // The result is written back only when Html is a MemoryStream; otherwise
                    // DialogResult is left unset.
                    var stream = this.htmlEditorControl.Html as MemoryStream;
                    if (stream != null)
                    {
                        // GetBuffer throws unless the stream exposes its buffer. Clearing the
                        // whole buffer, including capacity beyond the current length, leaves no
                        // old bytes behind before the stream is truncated.
                        var data = stream.GetBuffer();
                        Array.Clear(data, 0, data.Length);
                        stream.Seek(0, SeekOrigin.Begin);
                        stream.SetLength(0);

                        // The writer is flushed but not disposed, because disposing it would also
                        // close the stream the caller reads.
                        var sw = new StreamWriter(stream);

                        if (this.htmlEditorControl.DesignType == DesingTypes.Email ||
                            this.htmlEditorControl.DesignType == DesingTypes.Dok)
                        {
                            sw.Write(this.htmlEditorControl.LastSaveHtmlText);
                        }
                        else
                        {
                            sw.Write(this.htmlEditorControl.LastSaveText);
                        }

                        sw.Flush();
                        // Rewinds the stream so the caller reads it from the start.
                        stream.Seek(0, SeekOrigin.Begin);

                        this.htmlEditorControl.GenerateThumbnail();

                        this.DialogResult = true;
                    }
                }
            }
            else if (result == MessageBoxResult.No)
            {
                this.DialogResult = false;
            }
            else
            {
                // Cancel, or any result other than Yes or No, keeps the window open.
                e.Cancel = true;
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            // Only Minimized and Maximized are copied to the main window; returning to Normal is
            // not.
            if (Application.Current.MainWindow != null && this.WindowState != WindowState.Normal)
            {
                Application.Current.MainWindow.WindowState = this.WindowState;
            }
        }
    }
}
