/*
 * Modal progress dialog that runs a task's Execute on a BackgroundWorker once the window has
 * loaded, then closes itself when the work ends. The worker is handed to Execute so the task can
 * report progress, which is shown in the progress bar. Any exception from the work is kept in
 * Error for the caller to check after ShowDialog returns, because DialogResult is set to true
 * whether or not the task failed. The window is styled without a close button, so it only closes
 * when the work completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for AppTaskExecuteDialog.xaml
    /// </summary>
    public partial class AppTaskExecuteDialog
    {
        #region Private members

        private Exception _error;
        private BaseAppTask _appTask;
        private object _executeResult;

        #endregion

        #region Public properties

        public AppTaskExecuteDialog()
        {
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle { IconPathType = UriKind.Absolute, CloseButton = false, IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/calendar.png" });
            InitializeComponent();
            this.DataContext = this;
        }

        public AppTaskExecuteDialog(BaseAppTask appTask)
            : this()
        {
            _appTask = appTask;
            this.DataContext = null;
            this.DataContext = this;
            // Work starts only from Loaded, so the completion handler cannot set DialogResult
            // before the window is showing as a dialog.
            Loaded += AppTaskExecuteDialog_Loaded;
        }

        void AppTaskExecuteDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the worker is started once even if Loaded is raised again.
            Loaded -= AppTaskExecuteDialog_Loaded;

            uiProgressBar.Maximum = 100;
            // Queued at ContextIdle so the worker starts only after the dispatcher has finished
            // its pending layout and render work for the new window.
            uiProgressBar.Dispatcher.Invoke(
                (Action)(() =>
                {
                    var bw = new BackgroundWorker { WorkerReportsProgress = true };
                    bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
                    bw.RunWorkerAsync();
                }), DispatcherPriority.ContextIdle);
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            _appTask.Execute((BackgroundWorker)sender);
        }

        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values from the task are expected in the 0 to 100 range set as Maximum in the Loaded
            // handler; for example, 25 shows a quarter-filled bar.
            uiProgressBar.Dispatcher.Invoke((Action)(() => uiProgressBar.Value = e.ProgressPercentage));
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is null when Execute returned without throwing.
            _error = e.Error;
            this.DialogResult = true;
        }

        public Exception Error { get { return _error; } }

        public string LabelContent { get { return string.Format(Language.Translate(43728), _appTask.Description); } }

        public object ExecuteResult { get { return _executeResult; } }

        #endregion
    }
}
