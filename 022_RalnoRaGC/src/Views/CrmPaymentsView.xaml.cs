/*
 * Displays receipt documents in a grid for a customer passed to Show(object). The parameterless
 * constructor wires Loaded and IsVisibleChanged. The view-model constructor chains to it and then
 * stores the view model. DataContext is set only when Show is called. The grid selection is
 * remembered in currentDocument and pushed to the view model only while the view is visible; on
 * becoming visible again, the remembered document is pushed. As a result, the view model's
 * CurrentDocument catches up with selections made while the view was hidden.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    public partial class CrmPaymentsView : UserControl, IView<CrmPaymentsViewModel>
    {
        private CrmPaymentsViewModel _viewModel;
        /// <summary>
        /// The latest ReceiptDocument selected in the grid, kept even while the view is hidden.
        /// </summary>
        private ReceiptDocument currentDocument;

        /// <summary>
        /// The handlers are attached before _viewModel is assigned. They read it only when their
        /// events fire.
        /// </summary>
        public CrmPaymentsView()
        {
            InitializeComponent();
            Loaded += View_Loaded;
            this.IsVisibleChanged += CrmPaymentsView_IsVisibleChanged;
        }

        private void View_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= View_Loaded;
            // Notifies the view model once; the handler removes itself first so a repeated Loaded
            // does nothing.
            _viewModel.OnViewLoaded();
        }

        /// <summary>
        /// `: this()` runs InitializeComponent and the event wiring before the view model is
        /// stored.
        /// </summary>
        public CrmPaymentsView(CrmPaymentsViewModel ViewModel)
            : this()
        {
            _viewModel = ViewModel;
        }

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        public CrmPaymentsViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #region IView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public void Show()
        {
            SetBinding();
            Visibility = Visibility.Visible;

        }

        public void Show(object Entity)
        {
            SetBinding();
            // The argument is cast to Entity and becomes the view model's Customer; a non-Entity
            // argument throws InvalidCastException.
            _viewModel.Customer = (Entity)Entity;
            Visibility = Visibility.Visible;

        }

        public void Close()
        {
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            // The view model is closed first, then the ViewClosed event is raised through the
            // helper below.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        #endregion

        #region IViewWindow Members

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
        }

        #endregion


        #region IView<CrmPaymentsViewModel> Members


        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion


        /// <summary>
        /// Raises ViewClosed with the view model's id, and only when something is subscribed.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }
        private void GridControl_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            // A null NewItem, such as a cleared selection, leaves the previously remembered
            // document untouched. A non-null item that is not a ReceiptDocument sets
            // currentDocument to null.
            if (e.NewItem != null)
            {
                currentDocument = e.NewItem as ReceiptDocument;
                // While hidden, the selection is only remembered; for example, picking document B
                // while hidden leaves the view model on A until the view is shown.
                if (this.IsVisible)
                {
                    _viewModel.CurrentDocument = currentDocument;
                }
            }
        }

        private void CrmPaymentsView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The event fires on both hiding and showing; only the change to visible pushes the
            // remembered document, and only if one exists.
            if (this.IsVisible)
            {
                if (currentDocument != null)
                {
                    _viewModel.CurrentDocument = currentDocument;
                }
            }
        }

    }
}
