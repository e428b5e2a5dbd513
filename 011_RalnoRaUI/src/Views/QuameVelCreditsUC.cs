/*
 * A user control that creates its own QuameVelCreditsViewModel as DataContext and defers loading
 * credits until the control is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para QuameVelCreditsUC.xaml
    /// </summary>
    public partial class QuameVelCreditsUC : UserControl
    {
        QuameVelCreditsViewModel _viewModel;
        public QuameVelCreditsUC()
        {
            InitializeComponent();
            _viewModel = new GC.Core.ViewModel.QuameVelCreditsViewModel();
            this.DataContext = _viewModel;
            Loaded += QuameVelCreditsUC_Loaded;
            
        }

        private void QuameVelCreditsUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Loaded priority so the handler returns first. Loaded is never unsubscribed
            // here, so LoadCredits runs again each time the control re-enters the visual tree.
            Dispatcher.BeginInvoke((Action)(() => _viewModel.LoadCredits()),System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
