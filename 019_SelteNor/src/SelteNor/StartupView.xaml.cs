using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SelteNor
{
    /// <summary>
    /// Interaction logic for StartupView.xaml
    /// </summary>
    public partial class StartupView : Window
    {
        /// <summary>
        /// Fires on a thread-pool thread 5000 ms after being enabled. Only CloseSplash enables it,
        /// so the window never closes by itself before loading says it is done.
        /// </summary>
        private System.Timers.Timer _closeByTimer = new System.Timers.Timer()
        {
            Interval = 5000  //Wait 5 seconds to close startup window
        };

        private int _progressValue;
        private bool _progressCompleted;

        public StartupView(int actionCount)
        {
            InitializeComponent();
            ApplicationVersion.Text = "v" + RalnoRa.Utils.Constant.ApplicationVersion;
            Progress.Maximum = actionCount;
            _closeByTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
        }

        public void UpdateProgressBar(string text, int progressValue)
        {
            _progressValue = progressValue;
            ActionDescription.Text = text;

            // A value above Maximum changes only the text. It leaves the bar and the close logic
            // untouched.
            if (_progressValue < Progress.Maximum)
            {
                Progress.Value = _progressValue;
            }
            else if (_progressValue == Progress.Maximum)
            {
                Progress.Value = _progressValue;

                //Close splash if the close window timer is running (because the startup completed before the startup window has timed out)
                //Or if the timer is no longer running (because the startup completed after the startup window has timed out)
                if (_closeByTimer.Enabled)
                {
                    Close();
                }
                else
                {
                    // Remembered so that a later CloseSplash(false) closes the window at once
                    // instead of starting the timer.
                    _progressCompleted = true;
                }
            }
        }

        /// <summary>
        /// Force close startup window (e.g. an error has occurred)
        /// </summary>
        public void CloseSplash(bool forceClose)
        {
            //Force close
            if (forceClose)
            {
                Close();
            }
            //The last action has completed. Close startup window
            else if (_progressCompleted)
            {
                Close();
            }
            //Otherwise, close startup when the timer elapses
            else
            {
                _closeByTimer.Enabled = true;
            }
        }

        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Close has to run on the window's own thread. ContextIdle lets pending progress
            // updates render first.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Close();
            }), DispatcherPriority.ContextIdle);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops the timer so an already closed window is not closed a second time when the
            // interval elapses.
            _closeByTimer.Enabled = false;
        }
    }
}
