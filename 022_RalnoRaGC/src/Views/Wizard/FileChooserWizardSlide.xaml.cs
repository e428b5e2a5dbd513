/*
 * Lets the user enter a file path or pick one through the application's file chooser dialog,
 * opened by double-clicking the box or by pressing Return while it is empty. The wizard only moves
 * forward when the typed path names an existing file. Otherwise a translated error appears under
 * the box and is cleared again as soon as the text is edited. Result is the raw text of the path
 * box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views.Wizard
{
    public partial class FileChooserWizardSlide : UserControl, IWizardSlide
    {
        string _title;
        string _filter;

        public FileChooserWizardSlide(string caption, string title, string filter, string keyId)
        {
            KeyId = keyId;
            // Title and filter are only kept for SearchFile; the caption is shown directly once
            // the XAML has loaded.
            _title = title;
            _filter = filter;
            InitializeComponent();

            Caption.Text = caption;
        }

        private void filePath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SearchFile(sender, e);
        }

        private void filePath_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return on an empty box opens the dialog; on a filled box it hands focus to the Next
            // button instead.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(filePath.Text))
                    SearchFile(sender, e);
                else
                    if (RequestNextButtonFocus != null)
                        RequestNextButtonFocus(this, null);
                // Marking the key handled stops Return from going on to the editor or the window
                // after one of these actions has run.
                e.Handled = true;
            }
        }

        void SearchFile(object sender, RoutedEventArgs e)
        {
            // The dialog is opened in Open mode with this slide's title and filter. The chosen
            // name is read back from the same args object once the result is OK.
            FileChooserEventArgs fileChooserArgs = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open);
            fileChooserArgs.Title = _title;
            fileChooserArgs.Filter = _filter;
            // A cancelled dialog leaves the box and any error message as they were.
            if (MainWindowViewModel.ShowFileChooserDialogWithResult(this, fileChooserArgs).DialogResult == RalnoRa.GC.Core.ViewModel.DialogResult.OK)
            {
                filePath.Text = fileChooserArgs.Filename;
                ErrorMessage.Text = null;
                RequestNextButtonFocus(this, null);
            }
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event System.EventHandler RequestFinishWizard;

        public event System.EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                // Returned unchecked; validation happens only in CanNavigateNextSlide.
                return filePath.Text;
            }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {
            filePath.Focus();
        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            // File.Exists returns false for an empty or badly formed path as well as a missing
            // file, so all of these show the error.
            if (System.IO.File.Exists(filePath.Text))
                return true;
            else
            {
                ErrorMessage.Text = Language.Translate(44421);
                return false;
            }
        }

        private void filePath_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            // Runs on every edit, so a stale error disappears as soon as the user changes the
            // path.
            ErrorMessage.Text = null;
        }

    }
}
