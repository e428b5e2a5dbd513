/*
 * Dialog window for editing how extracts are imported for one business account, with the work done
 * by a view model it creates and binds as DataContext. The view model asks for clipboard text
 * through its RequestClipboard event, and the window answers by handing the text back. The paste
 * and example-data buttons parse the clipboard into a row and forward it only when it has at least
 * three fields. The regex buttons open child dialogs while this window is hidden and disabled,
 * then reload the config details when a child returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class BusinessAccountExtractImportConfigView : DXWindow
    {
        private BusinessAccountExtractImportConfigViewModel _viewModel;
        /// <summary>
        /// Account id kept so it can be passed on to the child regex dialogs.
        /// </summary>
        private int businessAccount;

        public BusinessAccountExtractImportConfigView(int businessAccount)
        {
            var windowCustomIcon = new RalnoRa.GC.Utils.DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document-import.png",
                IconPathType = UriKind.Absolute
            });

            this.businessAccount = businessAccount;
            InitializeComponent();
            // The view model is built after InitializeComponent, so the XAML elements exist before
            // bindings start resolving against it.
            this._viewModel = new BusinessAccountExtractImportConfigViewModel(businessAccount);
            this._viewModel.RequestClipboard += RequestClipboard;
            this.DataContext = this._viewModel;
            // Called last so that the DataContext and the RequestClipboard handler are already in
            // place when initialisation runs.
            this._viewModel.initConfigView();
        }

        private void RequestClipboard(object sender, RequestEventArgsViewModel e)
        {
            string clipboardText = Clipboard.GetText();
            this._viewModel.ClipboardUpdate(clipboardText);
            // Marks the request as answered once the clipboard text has been passed to the view
            // model.
            e.Handled = true;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Saved before DialogResult is set, because setting it on a window shown with
            // ShowDialog closes that window.
            this._viewModel.SaveModelConfig();
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btAddCategoryRegex_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.IsEnabled = false;
            // Passes 2 here, where the heading button passes 1, together with the same account id.
            BusinessAccountRegexDictionaryView v = new BusinessAccountRegexDictionaryView(2, businessAccount);
            // Config details are reloaded only when the child dialog returns true, so that new
            // entries show up.
            if (v.ShowDialog() == true)
                _viewModel.LoadConfigDetails();
            this.IsEnabled = true;
            this.ShowDialog();
        }

        private void btAddHeadingRegex_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.IsEnabled = false;
            BusinessAccountRegexDictionaryView v = new BusinessAccountRegexDictionaryView(1, businessAccount);
            if (v.ShowDialog() == true)
                _viewModel.LoadConfigDetails();
            this.IsEnabled = true;
            this.ShowDialog();
        }

        private void PasteAction_Click(object sender, RoutedEventArgs e)
        {
            string clipboardText = Clipboard.GetText();
            string[] content = this._viewModel.ClipboardParserRow(clipboardText);
            // A null parse or a row with fewer than three fields gets a warning and is not passed
            // on.
            if (content != null && content.Length >= 3)
            {
                this._viewModel.PasteAction_Click(content);
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(14481) + ".\n" + Language.Translate(37127),
                        Language.Translate(63),
                        MessageButton.OK,
                        MessageImage.Warning
                    );
            }
        }

        private void btVerify_Click(object sender, RoutedEventArgs e)
        {
            // The helper opens only if the view model's check passes, and it receives the current
            // TypeAmountRegex.
            if (_viewModel.checkBalanceTypeRegex())
            {
                this.IsEnabled = false;
                BusinessAccountRegexHelperView v = new BusinessAccountRegexHelperView(_viewModel.TypeAmountRegex, null);
                v.ShowDialog();
                this.IsEnabled = true;
            }
        }

        private void RenewExampleDataAction_Click(object sender, RoutedEventArgs e)
        {
            string clipboardText = Clipboard.GetText();
            string[] content = this._viewModel.ClipboardParserRow(clipboardText);
            // Uses the same parse and three-field check as the paste handler, but the row renews
            // the example data instead.
            if (content != null && content.Length >= 3)
            {
                this._viewModel.RenewExampleData(content);
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(14481) + ".\n" + Language.Translate(37127),
                        Language.Translate(63),
                        MessageButton.OK,
                        MessageImage.Warning
                    );
            }
        }
    }

}
