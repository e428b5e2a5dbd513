/*
 * Shows a modal busy dialog on its own STA thread while a delegate runs on the calling thread's
 * dispatcher, then closes it. ShowWaitingDialog queues the dialog on a one-thread StaTaskScheduler
 * and invokes the method synchronously. It then cancels a token whether the method returns or
 * throws, and the token's registered callback closes the dialog through the dialog's own
 * dispatcher. A flag guarded by dialogLock covers the case where work ends before the dialog
 * exists. Separately, each dialog closes itself 5000 ms after loading.
 */
using DevExpress.Xpf.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using RalnoRa.Utils;
using System.Threading.Tasks.Schedulers;

namespace RalnoRa.UI.Utils.WaitingDialog
{
    public partial class WaitingDialog : DXWindow
    {
        #region [ Constructors ]

        public WaitingDialog(string caption) : this()
        {
            if (!string.IsNullOrEmpty(caption))
            {
                TextLabel.Text = caption;
            }
        }

        public WaitingDialog() => InitializeComponent();

        #endregion

        #region [ Events ]

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // System.Timers.Timer fires on a thread-pool thread, so t_Elapsed must marshal to the
            // dialog's dispatcher; disposing it on Closed stops it firing after a normal close.
            var t = new System.Timers.Timer { Interval = 5000 }; //In MiliSeconds here
            t.Elapsed += new ElapsedEventHandler(t_Elapsed);
            this.Closed += (s, args) => t.Dispose();
            t.Start();
        }

        private void t_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Log.Write("Waiting Dialog timer expired. Force closing");
                this.Close();
            }), DispatcherPriority.Render);
        }


        #endregion

        public static void ShowWaitingDialog(string caption, Delegate method, params object[] args)
        {
            Task task = null;
            WaitingDialog waitingDialog = null;
            bool closeRequested = false;
            object dialogLock = new object();


            Action showWaitingDialogAction = () =>
            {

                if (!string.IsNullOrEmpty(caption))
                {
                    waitingDialog = new WaitingDialog(caption);
                }
                else
                {
                    waitingDialog = new WaitingDialog();
                }
                lock (dialogLock)
                {
                    // If the close callback already ran and found no dialog, the dialog is not
                    // shown; otherwise it would stay up until its 5-second timer.
                    if (closeRequested) return;
                }
                waitingDialog.ShowDialog();
            };

            Action closeWaitingDialogAction = () =>
            {
                // The callback runs on the thread that calls Cancel and defers the check to that
                // thread's dispatcher at ContextIdle.
                Dispatcher.CurrentDispatcher.BeginInvoke((System.Delegate)new Action(() =>
                {
                    // The dialog may not exist yet if work finished before the STA thread built
                    // it; then the dialog is told not to open.
                    bool dialogExists;
                    lock (dialogLock)
                    {
                        dialogExists = waitingDialog != null;
                        if (!dialogExists) closeRequested = true;
                    }
                    if (dialogExists)
                    {
                        waitingDialog.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            waitingDialog.Close();
                        }), DispatcherPriority.ContextIdle);
                    }
                    else
                    {
                        Log.Write("Waiting Dialog is null");
                        if (task != null)
                        {
                            if (task.IsCompleted) task.Dispose();
                        }
                        else
                        {
                            Log.Write("Task is null");
                        }
                    }
                    
                }), DispatcherPriority.ContextIdle);
            };

            var waitingDialogScheduler = new StaTaskScheduler(1);

            CancellationTokenSource source = new CancellationTokenSource();
            source.Token.Register(closeWaitingDialogAction);

            // The task carries the token, so if cancellation comes before the STA thread starts
            // it, the show action never runs; the continuation disposes the scheduler in either
            // case.
            task = new Task(showWaitingDialogAction, source.Token);
            task.Start(waitingDialogScheduler);
            task.ContinueWith(_ => waitingDialogScheduler.Dispose(), TaskScheduler.Default);

            try
            {
                // Runs the caller's work synchronously at ContextIdle; an exception cancels the
                // token so the dialog closes, then propagates to the caller.
                Dispatcher.CurrentDispatcher.Invoke(method, DispatcherPriority.ContextIdle, args);
            }
            catch
            {
                source.Cancel();
                throw;
            }

            source.Cancel();
        }
    }
}
