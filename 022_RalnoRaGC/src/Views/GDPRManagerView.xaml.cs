using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The GDPR settings screen (GDPRManagerViewFactory): the consent questions, the logs kept and the
    /// types whose data can be sensitive.
    /// </summary>
    public partial class GDPRManagerView : UserControl, IView<GDPRManagerViewModel>
    { 
        private GDPRManagerViewModel _viewModel;

        /// <summary>
        /// The data context is bound at once, so the view works before Show is called.
        /// </summary>
        public GDPRManagerView(GDPRManagerViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            uiSensitiveDataTypes.ItemsSource = GDPRManagerViewModel.SensitiveDataTypes;
            uiOperationLog.Content = new UserControls.DataOperationLogConfigUC(_viewModel.DataOperationConfigVM);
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

        public GDPRManagerViewModel ViewModel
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
