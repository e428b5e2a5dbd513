/*
 * Shows a splash window with a step counter on its own STA thread while the caller keeps working.
 * The constructor starts the window's modal loop, UpdateProgressBar pushes each step's translated
 * text and running count into it, and Close ends it, either at once when forced or through the
 * window's own completion and timer rules.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Windows.Threading;
using RalnoRa.UI.Views;

namespace SelteNor
{
    public class Startup
    {
        private StartupView _startup;
        private Task _task;
        private CancellationTokenSource cancelStartup = new CancellationTokenSource();
        private bool _cancel;
        private bool _forceClose;
        private int _progressValue;

        public Startup(int actionCount)
        {
            // Cancel runs this callback on the thread that calls Close, and the callback queues
            // the actual close onto the splash window's dispatcher.
            cancelStartup.Token.Register(() =>
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    _startup.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _startup.CloseSplash(_forceClose);
                    }), DispatcherPriority.ContextIdle);
                }), DispatcherPriority.ContextIdle);
            });

            _task = new Task(new Action(() =>
            {
                _startup = new StartupView(actionCount);
                // Close may run before the window exists; this flag then stops the dialog from
                // ever opening.
                if (!_cancel)
                {
                    _startup.ShowDialog();
                }
                else
                {
                    _startup = null;
                }
            }), cancelStartup.Token);

            // One dedicated STA thread, because WPF windows need one; ShowDialog keeps that thread
            // busy until the window closes.
            _task.Start(new StaTaskScheduler(1));
        }

        public void Close(bool forceClose = false)
        {
            _cancel = true;
            _forceClose = forceClose;
            if (_startup != null)
            {
                cancelStartup.Cancel();
            }
        }

        public void UpdateProgressBar(Int32 translate)
        {
            // Counted even while the window is null, so a step reported early still advances the
            // later values.
            _progressValue++;
            if (_startup != null)
            {
                _startup.Dispatcher.Invoke(new Action(() =>
                {
                    _startup.UpdateProgressBar(Utils.Language.Translate(translate), _progressValue);
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Update Loading ProgressBar (INTERFACE)
        /// </summary>
        internal void UpdateProgressBar(object sender, UpdateLoadingProgressBarEventArgs e)
        {
            UpdateProgressBar(e.Description);
        }
    }
}
