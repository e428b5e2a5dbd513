/*
 * Imports tabular data pasted from the clipboard into the Swift import view model, then previews
 * and applies it. Clipboard text is parsed into a SwiftImportDataSource and handed to the view
 * model; if its header hash differs from the saved configuration hash, the mapping dialog must
 * succeed before PreProcess runs and the second tab opens. Preview enlarges and recentres the
 * window, switches to the third tab and shows a loading panel until the view model raises
 * PreviewCompleted. Apply goes through the view model, which raises ShowApplyProgressDialog so
 * that a progress window runs on its own STA thread, and ImportCompleted closes this window with a
 * true result.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System.Threading.Tasks.Schedulers;
using System.Threading;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;
using System.Windows.Threading;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SwiftImportApplyView.xaml
    /// </summary>
    public partial class SwiftImportApplyView : DXWindow
    {
        #region Content
        /// <summary>
        /// Created in the constructor and used as DataContext; every handler below works through
        /// it.
        /// </summary>
        private SwiftImportApplyViewModel _viewModel;
        #endregion


        #region Constructor
        public SwiftImportApplyView(ISwiftImport iSwiftImport )
        {
            // The tool-window helper is not stored; it is given this window and a style with the
            // gear icon and CloseButton set to false.
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle() { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = UriKind.Absolute, CloseButton = false });
            InitializeComponent();
            _viewModel = new SwiftImportApplyViewModel(iSwiftImport);
            // Handlers are attached before the window is shown, so Apply and Preview can raise
            // them on their first use.
            _viewModel.ShowApplyProgressDialog += ShowApplyProgressDialog;
            this.DataContext = _viewModel;
            _viewModel.ImportCompleted += _viewModel_ImportCompleted;
            _viewModel.PreviewCompleted += _viewModel_PreviewCompleted;
        }

        /// <summary>
        /// The source is set on the view model before the hash check, so even when the mapping
        /// dialog is cancelled the parsed data stays set but PreProcess is not run and the tab does
        /// not change.
        /// </summary>
        public void GetFromClipboard()
        {
            string data = System.Windows.Clipboard.GetText();
            SwiftImportDataSource dataSource = new SwiftImportDataSource();
            if (dataSource.Parse(data))
            {
                _viewModel.SetSource(dataSource);
                // An equal hash means the pasted header matches the stored mapping, so it can be
                // reused without asking.
                if (!dataSource.GetHeaderHash().Equals(_viewModel.Config.Hash))
                {
                    // Passes false as loadConfig, whereas the Mapping button passes true.
                    RalnoRa.GC.Views.SwiftImportMappingView mapping = new RalnoRa.GC.Views.SwiftImportMappingView(_viewModel.ISwiftImport, false);
                    mapping.ShowDialog();
                    if (mapping.DialogResult == true)
                    {
                        _viewModel.PreProcess();
                        // Index 1 is the second tab, which shows the pre-processed result.
                        uiTabControl.SelectedIndex = 1;
                    }
                }
                else
                {
                    _viewModel.PreProcess();
                    uiTabControl.SelectedIndex = 1;
                }
            }
            else
            {
                // Reached when Parse returns false; the view model and the selected tab are left
                // unchanged.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(37843), RalnoRa.Utils.Localization.Language.Translate(37842));
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Toggles the error expander and swaps the label between two translated texts to match its
        /// new state.
        /// </summary>
        private void ShowErrors(object sender, RoutedEventArgs e)
        {
            uiErrorExpander.IsExpanded = !uiErrorExpander.IsExpanded;
            if (uiErrorExpander.IsExpanded)
            {
                uiErrorText.Text = RalnoRa.Utils.Localization.Language.Translate(43788);
            }
            else
            {
                uiErrorText.Text = RalnoRa.Utils.Localization.Language.Translate(43789);
            }
        }

        private void ImportClick(object sender, RoutedEventArgs e)
        {
            GetFromClipboard();
        }

        private void uiClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void uiApply_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Apply();
        }

        private void uiCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void uiPreview_Click(object sender, RoutedEventArgs e)
        {
            ShowPreviewWindow();
        }

        /// <summary>
        /// Opens the mapping dialog with loadConfig true and, on success, pre-processes the current
        /// source again.
        /// </summary>
        private void uiMapping_Click(object sender, RoutedEventArgs e)
        {
            SwiftImportMappingView mapping = new SwiftImportMappingView(_viewModel.ISwiftImport, true);
            mapping.ShowDialog();
            if (mapping.DialogResult == true)
            {
                _viewModel.PreProcess();
                uiTabControl.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Setting DialogResult on this dialog closes it and reports success to the caller.
        /// </summary>
        private void _viewModel_ImportCompleted(object sender, EventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Handled in the preview phase so Ctrl+V always triggers an import instead of reaching the
        /// focused control; only Control alone matches, not Ctrl+Shift+V.
        /// </summary>
        private void DXWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                GetFromClipboard();
            }
        }

        private void _viewModel_PreviewCompleted(object sender, EventArgs e)
        {
            uiEntityGrid.ShowLoadingPanel = false;
        }

        #endregion


        #region Private functions

        /// <summary>
        /// StaTaskScheduler(1) gives the progress dialog its own single STA thread, where
        /// ShowDialog blocks and pumps messages while this thread stays free. The view model's
        /// progress events are forwarded to the dialog only for as long as it is open.
        /// </summary>
        private void ShowApplyProgressDialog(object sender, SwiftImportAppyProgressEventArgs e)
        {
            StaTaskScheduler scheduler = new StaTaskScheduler(1);
            System.Threading.Tasks.Task _task = null;
            SwiftImportApplyProgressView dialog = null;
            // Captured by both lambdas: if cancellation fires before the task reaches ShowDialog,
            // the dialog is created but never shown.
            bool cancelled = false;
            Action action = () =>
            {
                dialog = new SwiftImportApplyProgressView(e);
                // These subscriptions are attached inside the task and removed once the dialog
                // closes.
                _viewModel.ReportProgressRequest += dialog.ViewModel_ProgressChanged;
                _viewModel.SetProgressMaximum += dialog.ViewModel_SetProgressMaximum;
                if (!cancelled)
                    dialog.ShowDialog();

                _viewModel.ReportProgressRequest -= dialog.ViewModel_ProgressChanged;
                _viewModel.SetProgressMaximum -= dialog.ViewModel_SetProgressMaximum;
            };

            // Registered on the token, so it runs on whichever thread calls Cancel and queues its
            // work on that thread's dispatcher at ContextIdle priority. The close itself is sent
            // to the dialog's own dispatcher because the dialog belongs to the STA thread.
            Action cancel = () =>
            {
                cancelled = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    if (dialog != null)
                    {
                        dialog.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            dialog.Close();
                        }), DispatcherPriority.ContextIdle);
                    }
                    else
                    {
                        Log.Write("Waiting Dialog is null");
                        if (_task != null)
                        {
                            // With no dialog created yet, the task is disposed only after it
                            // finishes, through a continuation.
                            _task.ContinueWith(t => t.Dispose());
                        }
                        else
                        {
                            Log.Write("Task is null");
                        }
                    }
                }), DispatcherPriority.ContextIdle);
            };

            // Continuation that shows a translated message with the exception text and logs it
            // when the dialog task faults.
            Action<System.Threading.Tasks.Task> action2 = (task) =>
            {
                if (task.Exception != null)
                {
                    MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37844) + task.Exception.Message);
                    Log.Write(task.Exception);
                }
            };

            // The token source is stored in the event args so the view model that raised the event
            // can later cancel and close the dialog.
            CancellationTokenSource tokenSurce = new CancellationTokenSource();
            tokenSurce.Token.Register(cancel);
            e.CancellationToken = tokenSurce;
            // Created unstarted so that _task is assigned and the continuation is attached before
            // any code runs on the STA thread.
            _task = new System.Threading.Tasks.Task(action);
            _task.ContinueWith(action2);
            _task.Start(scheduler);
        }

        /// <summary>
        /// Replaces the clipboard text with the pre-processing errors, each ending in "\n"; does
        /// nothing when the list is null or empty.
        /// </summary>
        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            if (_viewModel.PreErrorList != null && _viewModel.PreErrorList.Count > 0)
            {
                System.Windows.Clipboard.Clear();
                StringBuilder sb = new StringBuilder();
                foreach (string str in _viewModel.PreErrorList)
                {
                    sb.Append(str + "\n");
                }

                System.Windows.Clipboard.SetText(sb.ToString());
            }
        }
        #endregion

        #region public functions

        public void ShowPreviewWindow()
        {
            uiMainGrid.Width = 800;
            uiMainGrid.Height = 500;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centres the 800×500 grid in the work area; for example, a 1920×1040 work area at 0,0
            // gives Left 560 and Top 270.
            this.Left = (SystemParameters.WorkArea.Width - 800) / 2 + SystemParameters.WorkArea.Left;
            this.Top = (SystemParameters.WorkArea.Height - 500) / 2 + SystemParameters.WorkArea.Top;
            // The loading panel stays visible until PreviewCompleted hides it; index 2 is the
            // third tab.
            uiEntityGrid.ShowLoadingPanel = true;
            uiTabControl.SelectedIndex = 2;
            _viewModel.Preview();
        }

        public void Apply()
        {
            // Lets callers start the same apply that the Apply button starts.
            _viewModel.Apply();
        }
        #endregion
    }
}
