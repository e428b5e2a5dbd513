/*
 * Makes a DevExpress TableView flash one of its visible rows when a data item is assigned to the
 * attached Row property. The change callback searches the view's root rows for the RowData that
 * holds that item. Two one-shot timers then raise and clear the attached Blink flag on that
 * RowData. The second timer also resets Row on the view to null, so assigning the same item again
 * starts a new blink.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Grid;
using System.Timers;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils
{    /// <summary>
     /// Класс мигающих строк
     /// </summary>
    public class RowBlinking : DependencyObject
    {
        /// <summary>
        /// This wrapper only applies to RowBlinking instances; a TableView gets the attached form
        /// through SetValue.
        /// </summary>
        public object Row
        {
            get { return (object)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        /// <summary>
        /// Because it is registered as attached, it is normally set on a TableView; the callback
        /// ignores any other target.
        /// </summary>
        public static DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(object), typeof(RowBlinking), new PropertyMetadata(null, UpdateValue));

        /// <summary>
        /// Set on a RowData rather than on the view; it is true only between the two timer ticks.
        /// </summary>
        public static DependencyProperty BlinkProperty =
            DependencyProperty.RegisterAttached("Blink", typeof(bool), typeof(RowBlinking));

        static void UpdateValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DependencyObject obj = d;
            if (obj != null)
            {
                if (obj is TableView table)
                {
                    // With no realized root rows there is nothing to search, and the change is
                    // dropped.
                    if (
                        (table.RootRowsContainer != null) &&
                        (table.RootRowsContainer.Items != null) &&
                        (table.RootRowsContainer.Items.Count > 0)
                       )
                    {
                        foreach (RowData rdb in table.RootRowsContainer.Items)
                        {
                            // Both sides are typed object, so this is a reference comparison; only
                            // the first match blinks before the method returns.
                            if (rdb.Row == e.NewValue)
                            {
                                // System.Timers raises Elapsed on a pool thread, so each handler
                                // goes through the view's Dispatcher before touching dependency
                                // properties. For example, if Row is set at 0 ms, the row lights
                                // at 200 ms and clears at 300 ms, about 100 ms on.
                                var t1 = new Timer(200);
                                t1.AutoReset = false;
                                t1.Elapsed += delegate
                                {
                                    d.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            rdb.SetValue(BlinkProperty, true);
                                        }
                                        catch { }
                                    }));
                                    t1.Dispose();
                                };
                                t1.Start();

                                var t2 = new Timer(300);
                                t2.AutoReset = false;
                                t2.Elapsed += delegate
                                {
                                    d.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            rdb.SetValue(BlinkProperty, false);
                                            // A dependency property fires its callback only when
                                            // the value changes, so clearing it lets the same item
                                            // blink again. This line re-enters the callback with a
                                            // null new value.
                                            table.SetValue(RowProperty, null);
                                        }
                                        catch { }
                                    }));
                                    t2.Dispose();
                                };
                                t2.Start();

                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
