/*
 * Runs an export with a progress display. On first load it asks for a target folder, then runs the
 * view model's Export on a BackgroundWorker and moves the progress bar as the worker reports. On
 * success it shows a completion message and closes with DialogResult true. On failure it shows the
 * error text and waits for the close button, which yields false. Cancelling the folder choice
 * starts nothing.
 */
using System;
using System.Windows;
using System.ComponentModel;
using static RalnoRa.Utils.Localization;
using System.Windows.Threading;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using System.Windows.Controls;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class ExportChooserProgressDialog : DevExpress.Xpf.Core.DXWindow
    {
        ExportChooserViewModel _viewModel;
        public ExportChooserProgressDialog(ExportChooserViewModel viewModel)
        {
            DXToolWindow _window = new DXToolWindow(this,new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/car.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();
            this._viewModel = viewModel;
            // Hidden until RunWorkerCompleted, so the close button only appears once the export
            // has finished or failed.
            this.uiClose.Visibility = Visibility.Hidden;

            Loaded += ExportChooserProgressDialog_Loaded;
        }

        private void ExportChooserProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so the folder prompt and the export start only on the first Loaded.
            Loaded -= ExportChooserProgressDialog_Loaded;
            string exportFolder = string.Empty;
            FolderBrowserEventArgs evArgs;
            evArgs = new FolderBrowserEventArgs()
            {
                Description = Language.Translate(41334),
                ShowNewFolderButton = true
            };
            FolderBrowserDialogResult dr = MainWindowViewModel.ShowFolderBrowserDialog(this, evArgs);
            if (dr.DialogResult == Core.ViewModel.DialogResult.OK)
            {
                exportFolder = dr.SelectedPath;
                this.uiText.Text = Language.Translate(41335);
                this.uiProgressBar.Maximum = 100;

                // The worker is set up through a dispatcher call at ContextIdle priority. Because
                // RunWorkerAsync is called on the UI thread, the progress and completion handlers
                // are raised back on it.
                this.uiProgressBar.Dispatcher.Invoke(() =>
                {
                    BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
                    bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
                    bw.RunWorkerAsync(exportFolder);
                }, DispatcherPriority.ContextIdle);
            }
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Export receives the worker so it can call ReportProgress. An exception thrown here
            // surfaces as e.Error in the completion handler.
            _viewModel.Export((BackgroundWorker)sender, (string)e.Argument);
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.uiProgressBar.Dispatcher.Invoke(() =>
            {
                this.uiProgressBar.Value = e.ProgressPercentage;
            });
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.uiClose.Visibility = Visibility.Visible;
            // On error the message is appended under the translated heading, and DialogResult is
            // not set, so the dialog stays open.
            if (e.Error != null)
            {
                this.uiText.Text = string.Format(Language.Translate(41336) + "\n {0}", e.Error.Message);
                return;
            }
            this.uiText.Text = Language.Translate(41337);
            this.uiProgressBar.Dispatcher.Invoke(() =>
            {
                this.uiProgressBar.Value = 100;
            });

            MessageDispatcher.ViewMessage("", Language.Translate(41337));
            // Success sets the progress bar to 100 even if the export never reported that value.
            this.DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
