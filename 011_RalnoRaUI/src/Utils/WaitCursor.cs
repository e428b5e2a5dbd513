/*
 * Shows the wait cursor for the lifetime of an instance: the constructor saves
 * Mouse.OverrideCursor and sets the wait cursor, and Dispose restores the saved value. A 100 ms
 * timer polls the thread and restores the cursor early once a modal window is open, so a modal
 * dialog shows the normal cursor.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RalnoRa.UI.Utils
{
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;
        private DispatcherTimer _executionTimer;

        public WaitCursor()
        {
            _executionTimer = new DispatcherTimer();
            _executionTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _executionTimer.Tick += new EventHandler(OnTimerElapsed);

            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            _executionTimer.Start();
        }

        /// <summary>
        /// Any failure while polling only stops the timer, leaving the wait cursor in place until
        /// Dispose.
        /// </summary>
        private void OnTimerElapsed(object sender, EventArgs e)
        {
            try
            {
                if (ComponentDispatcher.IsThreadModal)
                {
                    _executionTimer.Stop();
                    Dispose();
                }
            }
            catch
            {
                _executionTimer.Stop();
            }

        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
            _executionTimer.Stop();
        }

        private bool IsModalWindowOpen()
        {
            return ComponentDispatcher.IsThreadModal;
        }
    }
}
