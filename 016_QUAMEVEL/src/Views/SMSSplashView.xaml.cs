/*
 * A splash window that cancels every close until its close flag is set. The flag is set either by
 * the 5-second timer, which also sets DialogResult to true, or from outside through CanClose.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace QUAMEVEL.Views
{
    /// <summary>
    /// Interaction logic for SMSSplashView.xaml
    /// </summary>
    public partial class SMSSplashView : Window
    {
        private System.Windows.Threading.DispatcherTimer timer;
        private bool _toClose;

        public SMSSplashView()
        {
            InitializeComponent();
        }

        private void StartTimer()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Tick += timer_Elapsed;

            timer.Start();
        }

        void timer_Elapsed(object sender, EventArgs e)
        {
            timer.Stop();
            _toClose = true;
            // _toClose is set first so Window_Closing lets the close through. Assigning
            // DialogResult on a window shown with ShowDialog closes it and makes ShowDialog return
            // true.
            this.DialogResult = true;
        }

        public bool CanClose
        {
            get { return _toClose; }
            set { _toClose = value; }
        }

        private void MoveWindow( object sender, MouseButtonEventArgs e )
        {
            this.DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_toClose == false)
                e.Cancel = true;
            else
                e.Cancel = false;
        }
    }
}
