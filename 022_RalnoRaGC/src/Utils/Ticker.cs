/*
 * Exposes the current local time as a bindable Now property and raises PropertyChanged for it
 * every 10 seconds, so bound views refresh without polling.
 */
using System;
using System.ComponentModel;
using System.Timers;

namespace RalnoRa.GC.Utils
{
    public class Ticker : INotifyPropertyChanged
    {
        public Ticker()
        {
            var timer = new Timer() { Interval = 10000 };
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        public DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The Elapsed event runs on a thread-pool thread, so listeners are notified off the UI
            // thread.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Now"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
