/*
 * Runs a one-time import of a bundle file behind a modal progress window that the user cannot
 * close until the import ends. Once the window has loaded, it opens the file and hands the stream
 * to a BackgroundWorker, whose DoWork passes it to BundleManager.Import on a worker thread.
 * Progress reports drive the progress bar, and completion shows either an error or a success
 * message. The completion step also re-shows the close button and records the outcome in
 * _wasImported. Button_Click reads that flag to choose the dialog result and whether to restart
 * the application.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using RalnoRa.Business;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class ImportDialog : DXWindow
    {
        /// <summary>
        /// Set only by the open-failure path and the worker completion handler; it stays false if
        /// the button is clicked before either runs.
        /// </summary>
        private bool _wasImported;
        string _filePath;
        #region "Initializers"

        public ImportDialog(string filePath)
        {
            _filePath = filePath;
            DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/zip.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            uiClose.Visibility = Visibility.Hidden; //we don't want to let the user close the window before import finishes
            Loaded += ImportDialog_Loaded;
        }

        #endregion

        private void ImportDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so a second Loaded event cannot open the file and start another
            // import.
            Loaded -= ImportDialog_Loaded;
            Stream stream = null;
            try
            {
                // Opens read-only but allows other handles to read and write, so a file already
                // open elsewhere can still be imported.
                stream = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception ex)
            {
                // The message is the translated text followed by the exception message on a new
                // line.
                uiText.Text = String.Format(RalnoRa.Utils.Localization.Language.Translate(44125) + "\n {0}", ex.Message);
                _wasImported = false;
                Log.Write(ex);
            }

            if (stream != null)
            {
                uiText.Text = RalnoRa.Utils.Localization.Language.Translate(44127);
                uiProgressBar.Maximum = 100;
                // The worker is started through the dispatcher at ContextIdle priority, which is
                // below layout and render priority, so the status text and bar can be processed
                // first.
                uiProgressBar.Dispatcher.Invoke(new Action(() =>
                {
                    // WorkerReportsProgress must be true, or any ReportProgress call on this
                    // worker throws.
                    BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true };
                    bw.DoWork += bw_DoWork;
                    bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                    bw.ProgressChanged += bw_ProgressChanged;
                    bw.RunWorkerAsync(stream); //start importing

                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker itself is passed to BundleManager, which runs on the background thread
            // and must not touch UI controls directly.
            BundleManager bundleManager = new BundleManager((BackgroundWorker)sender);
            bundleManager.Import((Stream)e.Argument);
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            uiProgressBar.Dispatcher.Invoke(new Action(() =>
            {
                // Maximum is 100, so the percentage maps one to one onto the bar, for example 40
                // fills it to 40 percent.
                uiProgressBar.Value = e.ProgressPercentage;
            }));
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            uiClose.Visibility = Visibility.Visible; //allow the user to continue

            // e.Error is set when Import throws inside DoWork, and the exception is carried here
            // instead of being rethrown.
            if (e.Error != null)
            {
                uiText.Text = String.Format(RalnoRa.Utils.Localization.Language.Translate(44125) + "\n {0}", e.Error.Message);
                _wasImported = false;
            }
            else
            {
                uiText.Text = RalnoRa.Utils.Localization.Language.Translate(44128);
                uiProgressBar.Dispatcher.Invoke(new Action(() =>
                {
                    // The bar is forced to full even if the last report was below 100.
                    uiProgressBar.Value = 100;
                }));
                _wasImported = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_wasImported)
            {
                // For a window shown with ShowDialog, setting DialogResult closes it, and the
                // restart follows only after a successful import.
                DialogResult = true;
				
				Shutdown.RestartGC();
            }
            else
                DialogResult = false;
        }
    }
}
