/*
 * Hosts a service order configuration view model as a WPF user control and exposes it through the
 * IView contract with its ribbon, window type and view id. Both Show overloads rebind the
 * DataContext and make the control visible, and one of them first loads an entity into the model.
 * Close marks the hosting docking panel closed, notifies the view model, then raises ViewClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ServiceOrderConfigurationView.xaml
    /// </summary>
    public partial class ServiceOrderConfigurationView : UserControl, IView<ServiceOrderConfigurationViewModel>
    {
        private readonly ServiceOrderConfigurationViewModel _viewModel;

        public ServiceOrderConfigurationView(ServiceOrderConfigurationViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        public object Ribbon => MainRibbon;

        public WindowTypes Type => WindowTypes.Entity;

        public string ViewId => _viewModel.ViewId;

        public ServiceOrderConfigurationViewModel ViewModel => _viewModel;

        ViewModelBase IView.ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            try
            {
                var docPanel = this.Parent as System.Windows.Controls.ContentPresenter;
                // The panel is closed only when the direct parent is a ContentPresenter inside a
                // DocumentPanel; any exception here is swallowed so the notifications below still
                // run.
                if (docPanel != null && docPanel.Parent is DevExpress.Xpf.Docking.DocumentPanel)
                {
                    ((DevExpress.Xpf.Docking.DocumentPanel)docPanel.Parent).Closed = true;
                }
            }
            catch (Exception) { }

            // The view model hears of the close before ViewClosed listeners do.
            _viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var arg = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, arg);
            }
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {
            SetBinding();
            // A non-matching entity throws InvalidCastException before the control becomes
            // visible; null passes and clears Model.
            _viewModel.Model = (Entities.ServiceOrderConfigurationData)Entity;
            this.Visibility = Visibility.Visible;
        }
    }
}
