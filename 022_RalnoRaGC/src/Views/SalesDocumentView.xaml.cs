using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.Helpers;

namespace RalnoRa.GC.Views
{
    public partial class SalesDocumentView : UserControl, IView<SalesDocumentViewModel>
    { 
        private SalesDocumentViewModel _viewModel;

        /// <summary>
        /// The data context is bound at once, so the view works before Show is called. The
        /// presenter's requests (payment details, status reason, reference details) are answered
        /// by their dialogs, as the point of sale view answers them.
        /// </summary>
        public SalesDocumentView(SalesDocumentViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;

            SalesDocumentPresenter presenter = _viewModel.PresenterRetail;
            presenter.DocumentStatusReasonRequest += (sender, e) => SalesViewHelper.HandleStatusReason(e, Window.GetWindow(this));
            presenter.DocumentPaymentDetailsRequest += (sender, e) => SalesViewHelper.HandlePaymentDetails(e, _viewModel);
            presenter.DocumentReferenceDetailsRequest += (sender, e) => SalesViewHelper.HandleDocumentReference(e, _viewModel.PresenterRetail);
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
            get { return RalnoRa.Utils.WindowTypes.Sale; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public SalesDocumentViewModel ViewModel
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

        /// <summary>
        /// Show with no entity keeps the document the view model holds (a new one when it was just created).
        /// </summary>
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The entity must be an ItemTransactionDocument (ViewHelper loads it by its key); the view model takes it
        /// as its current document.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            _viewModel.CurrentDocument = (Entities.ItemTransactionDocument)Entity;
            this.Visibility = Visibility.Visible;
        }
    }
}
