/*
 * Runs a modal wizard for configuring dynamic reports on extra tables, using the tabs of
 * uiExtraReportsTabControl as steps: 0 lists the reports, 1 edits the selected report, 2 picks
 * fields and columns, and 3 holds the query, preview and save. Handlers move the tab index only
 * after ExtraTablesDynamicReportConfigViewModel accepts the step, so the rules for each step live
 * there.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ExtraTablesDynamicReportConfigView.xaml
    /// </summary>
    public partial class ExtraTablesDynamicReportConfigView: DXWindow
    {
        /// <summary>
        /// Assigned only by the constructor that takes extra-field data; the parameterless
        /// constructor leaves it null.
        /// </summary>
        readonly ExtraTablesDynamicReportConfigViewModel _viewModel;

        public ExtraTablesDynamicReportConfigView()
        {
            // Created before InitializeComponent and not kept; only its construction against this
            // window is used.
            _ = new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/report-gear.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();
        }


        /// <summary>
        /// Chains to the parameterless constructor, so the tool-window style and the XAML exist
        /// before the DataContext is set.
        /// </summary>
        public ExtraTablesDynamicReportConfigView(IEntityExtraFieldData _iEntityExtraFieldData) : this()
        {
            _viewModel = new ExtraTablesDynamicReportConfigViewModel(_iEntityExtraFieldData);

            DataContext = _viewModel;
        }

        private void uiOkBt_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private void uiNewExtraReportBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            uiExtraReportsTabControl.SelectedIndex = 1;
            _viewModel.New();
        }

        private void uiEditExtraReportBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Editing needs a selection; the same two localized warning texts are shown here and
            // for delete.
            if (_viewModel.SelectedExtraReport != null)
            {
                uiExtraReportsTabControl.SelectedIndex = 1;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35609), Language.Translate(35610));
            }
        }

        private void uiDeleteExtraReportBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedExtraReport != null)
            {
                _viewModel.Delete();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35609), Language.Translate(35610));
            }
        }

        private void uiExtraReportBackBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Discards the pending edit before going back to the list tab.
            _viewModel.Cancel();
            uiExtraReportsTabControl.SelectedIndex = 0;
        }

        private void uiExtraReportNextBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.ValidateExtraReportFields())
            {
                // Fields are fetched only after the report passes validation, so tab 2 always
                // lists fields for a valid report.
                _viewModel.GetExtraTableReportFields();
                uiExtraReportsTabControl.SelectedIndex = 2;
            }
        }

        private void uiExtraReportFieldsBackBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            uiExtraReportsTabControl.SelectedIndex = 1;
        }

        private void uiExtraReportFieldsNextBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The current selections of the three lists are copied into the view model before
            // validation, so it checks what the user picked on this tab.
            _viewModel.SelectedExtraTableFields = uiExtraTableFields.SelectedItems;
            _viewModel.SelectedEntityColumns = uiExtraTableEntityFields.SelectedItems;
            _viewModel.SelectedDocumentColumns = uiExtraTableDocumentFields.SelectedItems;

            if (_viewModel.ValidateSelectedExtraTableFields())
            {
                uiExtraReportsTabControl.SelectedIndex = 3;
                _viewModel.SetupDynamicReport();
            }
        }

        private void uiExtraReportQueryBackBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            uiExtraReportsTabControl.SelectedIndex = 2;
        }

        private void uiExtraReportQuerySaveBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // When Save returns false, the wizard stays on the query tab so the user can correct
            // it.
            if (_viewModel.Save())
            {
                uiExtraReportsTabControl.SelectedIndex = 0;
            }
        }

        private void uiExtraReportPreviewBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.ExecuteReport();
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control; PreviewKeyDown handles it before the focused
            // child sees the key.
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }
    }
}
