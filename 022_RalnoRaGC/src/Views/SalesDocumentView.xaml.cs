using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;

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
            presenter.DocumentStatusReasonRequest += new EventHandler<DocumentStatusReasonRequestEventArgs>(_presenter_DocumentStatusReasonRequest);
            presenter.DocumentPaymentDetailsRequest += new EventHandler<DocumentPaymentDetailsRequestEventArgs>(_presenter_DocumentPaymentDetailsRequest);
            presenter.DocumentReferenceDetailsRequest += new EventHandler<DocumentReferenceRequestEventArgs>(_presenter_DocumentReferenceDetailsRequest);
        }

        // Request the document reference.
        private void _presenter_DocumentReferenceDetailsRequest(object sender, DocumentReferenceRequestEventArgs e)
        {
            SalesDocumentPresenter presenter = _viewModel.PresenterRetail;
            DocumentReferenceViewModel documentReferenceModel = new DocumentReferenceViewModel(e.Action, presenter, e.OriginDocument);
            DocumentReferenceView viewDocumentReference = new DocumentReferenceView(documentReferenceModel);

            // Credit notes ("NC") open the reference dialog with converter option 2.
            if (presenter.CurrentDocument?.InvoiceType?.Equals("NC") == true)
            {
                documentReferenceModel.SalesmanDocConverterOption = 2;
            }

            e.Handled = viewDocumentReference.ShowDialog() == true;
            e.NewDetails = documentReferenceModel.AddedDetailsList;
            e.NewDocumentType = documentReferenceModel.CurrentDocumentType;
            e.NewDocumentSeries = documentReferenceModel.CurrentDocumentSerie;
        }

        // Request the document payment details.
        private void _presenter_DocumentPaymentDetailsRequest(object sender, DocumentPaymentDetailsRequestEventArgs e)
        {
            PaymentDetailsViewModel viewModel = new PaymentDetailsViewModel(_viewModel.Model);
            viewModel.SelectedCurrency = _viewModel.Model.Currency;
            viewModel.PhoneNumber = _viewModel.Model.Entity.MobilePhone1;

            PaymentDetailsView view = new PaymentDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentDetails = viewModel.PaymentDetailsList;
                e.ViewModel = viewModel;
            }
        }

        // Request the status description/reason.
        private void _presenter_DocumentStatusReasonRequest(object sender, DocumentStatusReasonRequestEventArgs e)
        {
            TextRequestView textRequest = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33865), RalnoRa.Utils.Localization.Language.Translate(33866), null, e.TextMaxLength, Window.GetWindow(this));

            if (textRequest.ShowDialog() == true)
            {
                e.Handled = true;
                e.StatusReason = textRequest.Text;
            }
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
