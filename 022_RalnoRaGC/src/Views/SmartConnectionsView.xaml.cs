using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The smart connections screen (SmartConnectionsViewFactory): the connections on the left, the one
    /// being edited on the right (device credentials, the cloud account, the SMS account; a new cloud or
    /// SMS account is confirmed in a dialog); the view model's background work comes back on the screen's
    /// thread.
    /// </summary>
    public partial class SmartConnectionsView : UserControl, IView<SmartConnectionsViewModel>
    { 
        private SmartConnectionsViewModel _viewModel;

        /// <summary>
        /// The data context is bound at once, so the view works before Show is called.
        /// </summary>
        public SmartConnectionsView(SmartConnectionsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            _viewModel.ExecuteDispatcherRequest += (sender, e) => Dispatcher.Invoke((Action)sender);
            _viewModel.CreateNewSmartConnectionRequest += CreateNewSmartConnection;
            _viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "SmartConnectionEditing")
                    uiEditor.Content = Editor(_viewModel.SmartConnectionEditing);
            };
        }

        /// <summary>The editor of a connection: device credentials edit in place; the others show their own control.</summary>
        private static object Editor(SmartConnection connection)
        {
            if (connection is TorveVoCredentials)
            {
                var credentials = (TorveVoCredentials)connection;
                return new SmartConnectCredentials(ref credentials);
            }
            if (connection is XDCloud)
                return new XDCloudView((XDCloud)connection, false);
            if (connection is SmsSettings)
            {
                var sms = (SmsSettings)connection;
                return new SmartConnectQUAMEVEL(sms.Password, sms.Email, sms.PhoneNumber);
            }
            return null;
        }

        /// <summary>A new cloud or SMS account is confirmed in a dialog showing its editor; closing it cancels.</summary>
        private void CreateNewSmartConnection(object sender, CancelEventArgs e)
        {
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            ok.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(ok);
            panel.Children.Add(new ContentControl { Content = Editor(_viewModel.SmartConnectionEditing) });
            var dialog = new Window { Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen, Owner = Window.GetWindow(this) };
            ok.Click += (s, a) => dialog.DialogResult = true;
            e.Cancel = dialog.ShowDialog() != true;
        }

        #region IView

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public SmartConnectionsViewModel ViewModel
        {
            get { return _viewModel; }
        }

        ViewModelBase IView.ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Errors while closing the hosting document panel are swallowed, so the view model and
        /// listeners are still notified.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter p = this.Parent as ContentPresenter;
                if (p != null)
                {
                    DocumentPanel panel = p.Parent as DocumentPanel;
                    if (panel != null)
                    {
                        panel.Closed = true;
                    }
                }
            }
            catch (Exception ex) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// The event is raised only when something is subscribed, and it carries the view model's
        /// ViewId.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }


        #endregion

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
            Show();
        }
    }
}
