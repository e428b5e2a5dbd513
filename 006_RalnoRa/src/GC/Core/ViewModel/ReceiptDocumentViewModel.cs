using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.PosDevices;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The receipt screen (ribbon "ReceiptDocument" with nature "RE" for customers,
    /// "SupplierReceiptDocument" with "PF" for suppliers; a sales document issues one for its
    /// entity): the entity's pending documents are the lines, each marked to be paid whole or paid
    /// with an amount typed in; saving asks the screen how it is paid and stores the receipt through
    /// the presenter's ReceiptDocumentManager. A stored receipt opens read-only.
    /// </summary>
    public class ReceiptDocumentViewModel : ViewModelBase<ReceiptDocument>
    {
        private readonly ReceiptDocumentPresenter _presenter;
        private MenuGroups _menu;
        private bool _markedForPaymentHeader;

        public EventHandler<CashMachineReturnArgs> CashDroRequest;

        public ReceiptDocumentViewModel()
            : this("RE")
        {
        }

        /// <summary>RE and PF screens can be open side by side: the nature is part of the view's id.</summary>
        public ReceiptDocumentViewModel(string invoiceType)
        {
            _presenter = new ReceiptDocumentPresenter(invoiceType);
            ViewId = GetType().Name + "_" + invoiceType;
            DocumentSeriesList = _presenter.GetDocumentSeriesListForNew();
        }

        /// <summary>A receipt for the entity with the given documents of its pending ones marked to be paid.</summary>
        public ReceiptDocumentViewModel(string invoiceType, Entity entity, List<DocumentIdentifier> documents)
            : this(invoiceType)
        {
            ReceiptManager.SetCustomer(entity, true, true);
            foreach (ReceiptDocumentDetail detail in Model.Details.Where(x => documents.Any(d => d.Equals(x.Document))))
            {
                CurrentReceiptDocumentDetail = detail;
                ReceiptManager.SetMarkedForPaymentFlag(true);
            }
            UpdateMarkedForPaymentHeader();
        }

        public ReceiptDocumentPresenter ReceiptPresenter => _presenter;

        public ReceiptDocumentManager ReceiptManager => _presenter.ReceiptManager;

        public PaymentDetailsPresenter PaymentDetailsPresenter { get; } = new PaymentDetailsPresenter();

        public InvoicePaymentDetailsBE PaymentDetail => PaymentDetailsPresenter.PaymentDetail;

        public List<InvoicePaymentDetailsBE> PaymentDetails => Model.PaymentDetails;

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList { get; private set; }

        public int Number => Model.Number;

        /// <summary>Only a receipt not stored yet is edited.</summary>
        public bool CanEditDocument => Model.IsNew;

        /// <summary>The customer's (supplier's) key: setting it starts the receipt over with the entity's pending documents.</summary>
        public string AccountId
        {
            get { return Model.EntityId ?? string.Empty; }
            set
            {
                if (ReceiptManager.SetCustomer(new EntityProvider().Get(value), true, true))
                    ReceiptManager.Calculate();
                UpdateMarkedForPaymentHeader();
                RaiseProperties();
            }
        }

        /// <summary>The line the screen works on (the grid's selected row).</summary>
        public ReceiptDocumentDetail CurrentReceiptDocumentDetail
        {
            get { return ReceiptManager.CurrentDetail; }
            set { ReceiptManager.CurrentDetail = value; }
        }

        /// <summary>The check of the grid's header: every line paid whole; setting it marks or clears them all.</summary>
        public bool MarkedForPaymentHeader
        {
            get { return _markedForPaymentHeader; }
            set
            {
                ReceiptManager.SetOtherValues(0);
                foreach (ReceiptDocumentDetail detail in Model.Details)
                {
                    CurrentReceiptDocumentDetail = detail;
                    ReceiptManager.SetMarkedForPaymentFlag(value);
                }
                UpdateMarkedForPaymentHeader();
                RaiseProperties();
            }
        }

        public void UpdateMarkedForPaymentHeader()
        {
            _markedForPaymentHeader = Model.Details.Count > 0 && Model.Details.All(x => x.MarkedForPayment);
            RaisePropertyChanged("MarkedForPaymentHeader");
        }

        /// <summary>A new receipt of the screen's nature.</summary>
        public void ResetDocument(CommandParameter param)
        {
            _presenter.InitializeNewDocument();
            ReceiptManager.SetDocDefaultconfig();
            UpdateMarkedForPaymentHeader();
            RaiseProperties();
        }

        /// <summary>
        /// Stores the receipt (ribbon or F10): something must be paid; the screen is asked how it is
        /// paid, then the cash machine when one is set up and the type moves the cashier.
        /// </summary>
        public void SaveDocument(CommandParameter param)
        {
            if (!CanEditDocument)
                return;
            ReceiptManager.Calculate();
            if (!ReceiptManager.Validate() || !_presenter.ShowPaymentDetails())
                return;
            if (CashMachine.HasConfiguredMachine && CashDroRequest != null && Model.TypeEntity.CashierFlow != (int)CashierFlow.NoAction)
            {
                CashMachineReturnArgs cashMachineArgs = new CashMachineReturnArgs();
                CashDroRequest(this, cashMachineArgs);
                if (cashMachineArgs.WentThroughCashMachine && !cashMachineArgs.Handled)
                    return;
            }
            if (ReceiptManager.Save())
            {
                _presenter.AddDocumentToMemory(Model);
                RaiseProperties();
            }
        }

        public void EditCustomerInfo()
        {
            if (Model.Entity != null)
                Views.ShowEntityView(new CustomerViewModel(), Model.Entity);
        }

        public void RaiseProperties()
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged("AccountId");
            RaisePropertyChanged("Number");
            RaisePropertyChanged("CanEditDocument");
            RaisePropertyChanged("DocumentSeriesList");
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest();
        }

        public override ReceiptDocument Model => _presenter.CurrentDocument;

        public override PresenterBase<ReceiptDocument> Presenter => _presenter;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => Model;

        public override Type ModelType => typeof(ReceiptDocument);

        public override string Title => Language.Translate(30026);

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    MenuGroup general = new MenuGroup("General", Language.Translate(37747));
                    general.Items.Add(CreateMenuButton("new", Language.Translate(37774), "new", "16x16/new.png", "32x32/new.png", ResetDocument));
                    general.Items.Add(CreateMenuButton("save", Language.Translate(31102), "save", "16x16/save.png", "32x32/save.png", SaveDocument));
                    general.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
                    _menu.Items.Add(general);
                }
                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "save" || CanEditDocument;
        }
    }
}
