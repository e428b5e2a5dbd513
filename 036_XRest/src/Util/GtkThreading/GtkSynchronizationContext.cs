using System.Threading;

namespace XRest.Util.GtkThreading
{
    /// <summary>
    /// Runs the work posted to it on the Gtk main loop, the thread that made this context (the screens' thread),
    /// so work done elsewhere can update the widgets. Send waits for the work, or runs it at once on that thread.
    /// </summary>
    public class GtkSynchronizationContext : SynchronizationContext
    {
        private readonly Thread _uiThread = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Gtk.Application.Invoke((sender, e) => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _uiThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Gtk.Application.Invoke((sender, e) =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
