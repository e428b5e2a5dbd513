/*
 * Opens the same busy dialog through a pair of calls: Run shows it on a dedicated STA thread and
 * returns at once, and a later Close cancels the stored token to shut it. The cancellation
 * callback is queued on the dispatcher of the thread calling Close, and it then closes the dialog
 * through the dialog's own dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Threading.Tasks.Schedulers;
using System.Windows.Threading;
using RalnoRa.Utils;

namespace RalnoRa.UI.Utils.WaitingDialog
{
    public class WaitingDialogTask
    {
        #region [ Attributes ]

        /// <summary>
        /// Holds only the most recent Run's source; a second Run replaces it, and Close cancels
        /// just that one and clears the field.
        /// </summary>
        static CancellationTokenSource _tokenSource;

        #endregion

        public static void Run(string caption = null)
        {
            Task task = null;
            WaitingDialog waitingDialog = null;
            var tokenSource = new CancellationTokenSource();
            

            Action showWaitingDialogAction = () =>
            {
                waitingDialog = new WaitingDialog(caption);
                // Checked after construction so that a Close arriving while the dialog was being
                // built keeps ShowDialog from blocking.
                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }
                waitingDialog.ShowDialog();
            };

            Action closeWaitingDialogAction = () =>
            {
                Dispatcher.CurrentDispatcher.BeginInvoke((System.Delegate)new Action(() =>
                {
                    if (waitingDialog != null)
                    {
                        waitingDialog.Dispatcher.BeginInvoke((System.Delegate)new Action(() =>
                        {
                            waitingDialog.Close();
                        }), DispatcherPriority.ContextIdle);
                    }
                    else
                    {
                        Log.Write("Waiting Dialog is null");
                        if (task != null && task.IsCompleted)
                        {
                            task.Dispose();
                        }
                        else
                        {
                            Log.Write("Task is null");
                        }
                    }                    
                }), DispatcherPriority.ContextIdle);
            };

            var waitingDialogScheduler = new StaTaskScheduler(1);

            _tokenSource = tokenSource;
            _tokenSource.Token.Register(closeWaitingDialogAction);

            task = new Task(showWaitingDialogAction, _tokenSource.Token);            
            task.Start(waitingDialogScheduler);
            task.ContinueWith(t => waitingDialogScheduler.Dispose(), TaskScheduler.Default);
        }

        /// <summary>
        /// Does nothing when Run was never called or Close already ran.
        /// </summary>
        public static void Close()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource = null;
            }
        }
    }
}
