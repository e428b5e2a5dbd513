/*
 * Window that waits for an offline device to connect. The constructor creates
 * OfflineSmartConnectViewModel, subscribes to its OfflineConnectionReceived event and starts
 * listening. When a connection arrives, or the button is clicked, the view model stops its
 * connection and the window closes.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Threading;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para OfflineSmartConnectView.xaml
    /// </summary>
    public partial class OfflineSmartConnectView : DXWindow
    {

        public OfflineSmartConnectViewModel ViewModel { get; set; }

        public OfflineSmartConnectView()
         {
            new Utils.DXToolWindow(this, new Utils.DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/globe.png",
                IconPathType = UriKind.Absolute,
            });

            this.InitializeComponent();
            this.ViewModel = new OfflineSmartConnectViewModel();
            this.ViewModel.OfflineConnectionReceived += ViewModel_OfflineConnectionReceived;
            this.DataContext = this.ViewModel;
            // Listening starts only after the handler is attached, so an early connection is still
            // seen.
            this.ViewModel.StartListeningForOfflineDevices();
        }

        private void ViewModel_OfflineConnectionReceived()
        {
           
            // Dispatcher.Invoke runs the stop and close on the window's thread and waits for them
            // to finish, so this works whichever thread raises the event.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ViewModel.StopConnection();
                this.Close();
            }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.StopConnection();
            this.Close();
        }
    }
}
