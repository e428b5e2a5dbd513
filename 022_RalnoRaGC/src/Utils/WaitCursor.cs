/*
 * Shows the wait cursor application-wide from construction until Dispose, restoring whatever
 * override cursor was active before. A 100 ms DispatcherTimer on the creating thread polls whether
 * that thread has entered a modal state. If it has, the cursor is restored early, so a modal
 * dialog is not covered by the wait cursor. Use it in a using block on the UI thread.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils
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

            // The previous override cursor is saved so that nested WaitCursor instances restore
            // each other's cursor in reverse order.
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            _executionTimer.Start();
        }

        void OnTimerElapsed(object sender, EventArgs e)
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
                // Any exception only stops polling. The wait cursor stays until Dispose is called.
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
