/*
 * Shows CRM sales documents for a customer in a user control that exposes a CrmSalesViewModel
 * through IView. The view-model constructor chains to the parameterless one, which loads the XAML
 * and hooks Loaded. Loaded then tells the view model once that the view is up. Show binds the
 * DataContext and can set the customer, grid selection sets the current document only while the
 * control is visible, and Close flags the hosting panel before notifying the view model and
 * ViewClosed subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using DevExpress.Xpf.Docking;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmSalesView.xaml
    /// </summary>
    public partial class CrmSalesView : UserControl, IView<CrmSalesViewModel>
    {
        #region Local variables
        private CrmSalesViewModel _viewModel;
        #endregion

        #region Construction

        public CrmSalesView()
        {
            InitializeComponent();
            // View_Loaded reads _viewModel, which only the view-model constructor assigns, so the
            // control must be built through that constructor before it is loaded.
            this.Loaded += View_Loaded;
        }
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }
        public CrmSalesView(CrmSalesViewModel ViewModel)
            : this()
        {
            _viewModel = ViewModel;
        }
        #endregion
        #region Public Methods

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        #endregion
        #region Public Properties
        public CrmSalesViewModel ViewModel { get { return _viewModel; } }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion
        #region IView
        public object Ribbon { get { return this.MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }

        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
        }
        public void Show(object Entity)
        {
            SetBinding();
            // The argument is cast to Entity and becomes the view model's Customer.
            _viewModel.Customer = (Entity)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // A Parent that is not a DocumentPanel throws at the cast and is caught, so closing
            // notifications still run.
            try { ((DocumentPanel)Parent).Closed = true; }
            catch (Exception ex) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
        }
        #endregion
        #region IView implementation
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection changes while the control is hidden leave CurrentDocument unchanged;
            // visible rows that are not a SalesDocument set it to null.
            if (this.IsVisible)
            {
                SalesDocument curDoc = ((CurrentItemChangedEventArgs)e).NewItem as SalesDocument;
                _viewModel.CurrentDocument = curDoc;
            }
        }
        #endregion
    }
}
