/*
 * Runs an action when the pointer button is held on a widget for one second. A press starts a 1000
 * ms timer and a release stops it. If the timer elapses first, the action runs on the GTK thread
 * when long press is enabled, the application is online and no row activation was seen.
 */
using System;
using System.Timers;
using Gtk;
using RalnoRa.Utils;
using Action = System.Action;

namespace XRest
{
    public class LongPress
    {
        /// <summary>
        /// Evaluated on every use, so a settings or offline change applies even between the timer
        /// firing and the action running.
        /// </summary>
        private bool            _canExecute => IniFile.TerminalConfiguration.TerminalMisc.UseButtonLongPress && !GlobalVars.IsOffline;
        /// <summary>
        /// System.Timers fires on a pool thread, so the action is passed to the GTK thread.
        /// </summary>
        private Timer           _timer      = new Timer(1000);
        private Action          _action;
        /// <summary>
        /// Set by RowActivated so a double-click does not also count as a long press; cleared on
        /// release and after each timer run.
        /// </summary>
        private bool _doubleClick;
        public LongPress(Widget w, Action action, bool activateOnlyOnRow = false)
        {
            if (w != null)
            {
                w.Destroyed += Destroy;
                if (action != null)
                {
                    _action = action;
                    if (w is TreeViewXD)
                    {
                        if (activateOnlyOnRow)
                        {
                            ((TreeViewXD)w).ButtonLeftPressedOnRowEvent    += Start;
                        }
                        else
                        {
                            ((TreeViewXD)w).ButtonLeftPressedEvent += Start;
                        }
                        ((TreeViewXD)w).RowActivated += (a, b) => _doubleClick = true;
                    }
                    else
                    {
                        w.ButtonPressEvent += Start;
                    }
                    w.ButtonReleaseEvent   += Stop;
                    _timer.Elapsed         += Execute;
                }
            }
        }

        /// <summary>
        /// Press args start the timer only for button 1 or a missing event; other args, such as the
        /// TreeViewXD events, start it unconditionally.
        /// </summary>
        void Start(object sender, EventArgs e)
        {
            if (_canExecute)
            {
                if (e != null && e is ButtonPressEventArgs)
                {
                    ButtonPressEventArgs tmp = (ButtonPressEventArgs)e;
                    if (tmp.Event == null || tmp.Event.Button == 1)
                        _timer.Start();
                }
                else
                    _timer.Start();
            }
        }

        void Stop(object sender, EventArgs e)
        {
            _timer.Stop();
            _doubleClick = false;
        }

        private void Execute(object sender, EventArgs e)
        {
            // Stopping first makes the auto-resetting timer fire once per press.
            _timer.Stop();
            Gtk.Application.Invoke(delegate
            {
                if (_action != null && _canExecute && !_doubleClick)
                {
                    _action.Invoke();
                } 
                _doubleClick = false;
            });
        }

        private void Destroy(object sender, EventArgs e)
        {
            // _action is nulled so a run already queued with Gtk.Application.Invoke does nothing.
            _timer.Dispose();
            _timer  = null;
            _action = null;
        }
    }

    public static class LongPressExtension
    {
        /// <summary>
        /// The instance is not stored; the widget's event subscriptions keep it alive.
        /// </summary>
        public static void LongPress(this Widget w, Action action)
        {
            new LongPress(w, action);
        }
        public static void RowLongPress(this TreeViewXD tree, Action action)
        {
            new LongPress(tree, action, true);
        }
    }
}
