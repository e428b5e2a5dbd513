/*
 * Shows the receipt documents recorded for one CRM customer and prints or previews the selected
 * one. Assigning a different customer clears the list and loads that customer's receipts on a
 * background worker. Results that arrive for a customer who is no longer current are ignored.
 * Choosing a receipt fetches its payment details on first selection, and PaymentsAmount totals the
 * loaded receipts. The print and preview menu buttons both run PrintDocument, which reloads the
 * selected receipt, trims it for output and restores it afterwards, while CanExecute keeps both
 * disabled until a receipt is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using Extensions = RalnoRa.GC.Core.Utils.Extensions;

namespace RalnoRa.GC.Core.ViewModel
{
    [ClassTranslation(37208)]
    public class CrmPaymentsViewModel : ViewModelBase, ICRMView
    {
        /// <summary>
        /// One presenter instance serves both the customer's receipt list and each receipt's
        /// payment details.
        /// </summary>
        private CrmPresenter _presenter = new CrmPresenter();
        private MenuGroups _menu;

        /// <summary>
        /// Receipts of the current customer; the list is only replaced as a whole through
        /// DocumentList, which is what refreshes the grid and the total.
        /// </summary>
        private List<ReceiptDocument> _documentList;
        private ObservableCollection<RalnoRa.Framework.Column> _tableDocumentColumns;
        private Entities.Entity _customer;
        /// <summary>
        /// Cache for PaymentsAmount; the getter recomputes it on every read.
        /// </summary>
        private decimal _total;
        private bool _isLoading;
        /// <summary>
        /// Backing field of CurrentDocument; the Customer setter resets it directly, which skips
        /// the payment-detail fetch and the change notifications.
        /// </summary>
        private ReceiptDocument _receiptDocument;
        /// <summary>
        /// Explicit PaymentDetail selection; while it is null the getter falls back to the first
        /// payment detail.
        /// </summary>
        private InvoicePaymentDetailsBE _paymenDetail;
        
        public CrmPaymentsViewModel(RalnoRa.Entities.Entity customer)
        {
            AllowMultipleInstances = false;
            // The customer is stored in the field rather than through Customer, so constructing
            // the view starts no load; receipts are only fetched when Customer later receives a
            // different non-null value.
            _customer = customer;
            
            _tableDocumentColumns = FillColumnDocumentList();
            
        }
        /// <summary>
        /// Grid columns are bound by property path, so Salesman.Name reads a nested property; the
        /// DocumentIdentifier column uses an entity-link template given the Type, Series and Number
        /// fields.
        /// </summary>
        private ObservableCollection<Column> FillColumnDocumentList()
        {
            return new ObservableCollection<Column>
            {
                new Column("DocumentIdentifier", Language.Translate(34664), readOnly: true,
                    cellTemplateAttribute: new EntityLinkCellTemplateAttribute("Type", DocTypeField.Id, "Series", "Number"), width: 90,
                    isEditable: true, isVisible: true),
                new Column("CreateDate", Language.Translate(34623), true, new DateCellTemplateAttribute(false), 80d,
                    true, true),
                new Column("TotalAmount", Language.Translate(40044), true, new AmountCellTemplateAttribute(),
                    width: 100, isEditable: true, isVisible: true),
                new Column("OtherValues", Language.Translate(40045), true, new AmountCellTemplateAttribute(),
                    width: 100, isEditable: true, isVisible: true),
                new Column("VirtualTotalAmount", Language.Translate(40046), true, new AmountCellTemplateAttribute(),
                    width: 100, isEditable: true, isVisible: true),
                new Column("Salesman.Name", Language.Translate(34625), true, null, 150d, true, true),
                new Column("Observation", Language.Translate(34626), true, null, 300d, true, true),
            };
        }
        public ReceiptDocument CurrentDocument
        {
            get
            {
                // Reading the selected receipt also announces PaymentDetails, so bindings re-query
                // the details list.
                RaisePropertyChanged("PaymentDetails");
                return _receiptDocument;
            }
            set
            {
                // Selections made while a customer's receipts are loading are ignored, leaving the
                // previous selection in place.
                if (!IsLoading)
                {
                    _receiptDocument = value;
                    // Details are fetched once per receipt object: the first selection fills
                    // PaymentDetails from the presenter by Type, Series and Number, and later
                    // selections reuse it; a fetch that returns null is repeated on the next
                    // selection.
                    if (_receiptDocument != null && _receiptDocument.PaymentDetails == null)
                    {
                        _receiptDocument.PaymentDetails =
                            _presenter.GetReceiptPaymentsDetails(_receiptDocument.Type, _receiptDocument.Series,
                                _receiptDocument.Number);
                    }

                    RaisePropertyChanged("CurrentDocument");
                    // PaymentDetails is announced as well because its getter reads
                    // _receiptDocument.
                    RaisePropertyChanged("PaymentDetails");
                }
            }
        }
        /// <summary>
        /// True from the start of a customer load until the matching worker completes; it gates the
        /// CurrentDocument setter.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        public System.Collections.Generic.List<ReceiptDocument> DocumentList
        {
            get { return _documentList; }
            set
            {
                _documentList = value;
                RaisePropertyChanged("DocumentList");
                // PaymentsAmount is announced here because it is derived from this list.
                RaisePropertyChanged("PaymentsAmount");
            }
        }
        public decimal PaymentsAmount
        {
            get
            {
                // Example: receipts of 10.005 and 5.000 sum to 15.005, which rounds away from zero
                // to 15.01; with no list the total is 0.
                if (DocumentList != null)
                {
                    _total = Math.Round(DocumentList.Sum(x => x.TotalAmount), 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _total = 0;
                }

                return _total;
            }
            set
            {
                // A value set here is replaced on the next read, which recomputes the total from
                // DocumentList.
                _total = value;
                RaisePropertyChanged("PaymentsAmount");
            }
        }
        public RalnoRa.Entities.Entity Customer
        {
            get { return _customer; }
            set
            {
                // Assigning the same customer or null does nothing, so no reload runs.
                if (_customer != value && value != null)
                {
                    _customer = value;
                   
                    RaisePropertyChanged("Customer");
                    // Clearing the list first also drops PaymentsAmount to 0 while the new
                    // receipts load.
                    DocumentList = new List<ReceiptDocument>();
                    _receiptDocument = new ReceiptDocument();
                    var tempList = new List<ReceiptDocument>();
                    // The customer is captured in a local so the completion handler can tell
                    // whether it still matches _customer.
                    var loadCustomer = value;
                    
                    BackgroundWorker _bgw = new BackgroundWorker();
                    IsLoading = true;
                    _bgw.DoWork += delegate (object o, DoWorkEventArgs args)
                    {
                        // The worker only writes tempList; all view state is updated in the
                        // completion handler.
                        tempList = _presenter.GetPaymentsForCustomer(loadCustomer.KeyId);
                    };

                    _bgw.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
                    {
                        // Stale-result guard: if customer A is replaced by B before A's load
                        // finishes, A's completion returns here without touching the list or
                        // IsLoading, and B's completion clears IsLoading later.
                        if (loadCustomer != _customer) return;
                        DocumentList = tempList;
                        IsLoading = false;
                    };

                    _bgw.RunWorkerAsync();
                }
            }
        }
        public ObservableCollection<RalnoRa.Framework.Column> DocumentColumns
        {
            get
            {
                return _tableDocumentColumns;
            }
        }
        public override Type ModelType
        {
            get
            {
                return typeof(ReceiptDocument);
            }
        }
        public override string Title
        {
            get { return Language.Translate(34627); }
        }
        public override MenuGroups Menu
        {
            get
            {
                // The menu is built on first read and cached for the life of the view.
                if (_menu == null)
                {
                    CreateMenu();
                }

                return _menu;
            }
        }
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(31081);

            MenuGroup menuGroup1 = new MenuGroup("General", Language.Translate(34627));

            MenuGroup menuPrintingGroup = new MenuGroup("Print", Language.Translate(31104));
            // Both buttons call PrintDocument; only the action string, "print" or "preview", tells
            // them apart inside it and in CanExecute.
            menuPrintingGroup.Items.Add(CreateMenuButton("print", Language.Translate(31105), "print", "16x16/print.png",
                 "32x32/print.png", PrintDocument));
            menuPrintingGroup.Items.Add(CreateMenuButton("preview", Language.Translate(31106), "preview",
                "16x16/print_preview.png", "32x32/print_preview.png",PrintDocument));

            menuGroup1.Items.Add(menuPrintingGroup);


            _menu.Items.Add(menuGroup1);
        }
        private void PrintDocument(CommandParameter param)
        {
            List<ReceiptDocumentDetail> realdetails = null;
            ReceiptDocumentProvider _provider = new ReceiptDocumentProvider();
            // The receipt is reloaded by Type, Series and Number through the CurrentDocument
            // setter, so output uses the stored document, and its payment details are fetched if
            // they are missing.
            CurrentDocument = _provider.Get(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number);
            // Entity and Details are captured so that finally can put them back, because both are
            // changed only for output.
            var realEntity = CurrentDocument.Entity;

            try
            {
                //Para visualizar e imprimir, só visualizar os que têm pagamentos
                realdetails = CurrentDocument.Details;
                // Example: detail lines paid 50, 0 and 20 are output as two lines; the full list
                // comes back in finally.
                CurrentDocument.Details = CurrentDocument.Details.Where(x => x.PaidAmount != 0).ToList();

                PrintLayoutOptsRequestEventArgs args = null;
                LayoutPresenter _layoutPresenter = new LayoutPresenter();
                //Substitui-se o titular pelo Cliente Demo caso o utilizador seja DEMO
                CurrentDocument.SetDemoEntity();

                if (param.Action == "print")
                {
                    // Print asks the main window for layout options, which may cover several
                    // layouts and destinations.
                    args = MainWindowViewModel.OnPrintLayoutOptsRequest(ModelType, CurrentDocument, this,
                        CurrentDocument.TypeEntity.Instances, null);
                }
                else
                {
                    // Preview builds a single option itself and marks it handled, without going
                    // through the main window request.
                    args = new PrintLayoutOptsRequestEventArgs(ModelType.GetLayoutPath());
                    args.Handled = true;

                    args.PrintLayoutOpts = new List<PrintLayoutOpt>();

                    Guid reportLayout;
                    var printLayoutOpt = new PrintLayoutOpt(CurrentDocument.TypeEntity.Instances, null, sendToMail: true)
                    {
                    };

                    // The document type's ReportLayout is used only when it parses as a non-empty
                    // Guid; an unparsable or empty value falls back to the default ReceiptDocument
                    // layout.
                    if (Guid.TryParse(CurrentDocument.TypeEntity.ReportLayout, out reportLayout))
                    {
                        if (reportLayout != Guid.Empty)
                        {
                            printLayoutOpt.Layout = _layoutPresenter.GetLayout(reportLayout);
                        }
                        else
                        {
                            printLayoutOpt.Layout = _layoutPresenter.GetLayout(typeof(ReceiptDocument));
                        }
                    }
                    else
                    {
                        printLayoutOpt.Layout = _layoutPresenter.GetLayout(typeof(ReceiptDocument));
                    }

                    args.PrintLayoutOpts.Add(printLayoutOpt);
                }

                // An unhandled request produces no output, and finally still restores the
                // document.
                if (!args.Handled)
                {
                    return;
                }

                bool printed = false;

                for (int i = 0; i < args.PrintLayoutOpts.Count; i++)
                {
                    Layout layout = args.PrintLayoutOpts[i].Layout;
                    PrintingSetting settings = args.PrintLayoutOpts[i].ToSettings(false, false, true);

                    if (param.Action == "print")
                    {
                        // Layouts from the request may arrive without content; the content is
                        // filled by ref and written back to the option before printing.
                        if (args.PrintLayoutOpts[i].Layout.Content == null)
                        {
                            Layout l = args.PrintLayoutOpts[i].Layout;
                            _layoutPresenter.FillContent(ref l);
                            args.PrintLayoutOpts[i].Layout = l;
                            layout = l;
                        }

                        // Printer, mail and PDF are checked independently for each option, so one
                        // option can both print and be sent or exported.
                        if (args.PrintLayoutOpts[i].PrintToPrinter)
                        {
                            settings.PrintMode = PrintingMode.Print;
                            printed = PrintEngine.Print(CurrentDocument, layout, settings);
                        }

                        if (args.PrintLayoutOpts[i].SendToMail || args.PrintLayoutOpts[i].PrintToPdf)
                            Extensions.EmailOrExportDocument(CurrentDocument, args.PrintLayoutOpts[i], this);
                    }
                    else
                    {
                        // Preview shows every option's layout without filling its content first.
                        settings.PrintMode = PrintingMode.Preview;
                        PrintEngine.Print(CurrentDocument, layout, settings);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is shown as an error message with the exception text appended, and
                // it is not rethrown.
                MessageDispatcher.Show(Language.Translate(34628) + e.Message,
                    Language.Translate(34629), MessageButton.OK, MessageImage.Error);
            }
            finally
            {
                CurrentDocument.Entity = realEntity;
                // Details are restored only when they were captured, which is after the reload has
                // succeeded.
                if (realdetails != null) CurrentDocument.Details = realdetails;
            }
        }
        protected override bool CanExecute(CommandParameter param)
        {
            // Print and preview need a selected receipt; any other action or a null parameter is
            // allowed.
            if(param != null)
                if (param.Action == "print" || param.Action == "preview")
                {
                    if (CurrentDocument == null)
                    {
                        return false;
                    }
                }

            return true;
        }
        public override PresenterBase BasePresenter
        {
            get { return null; }
        }
        public override object BaseModel
        {
            // The customer is the model of this view.
            get { return _customer; }
        }

        Entity ICRMView.CurrentEntity
        {
            // Setting the entity through ICRMView goes through Customer, so it triggers the same
            // reload.
            get { return Customer; }
            set { Customer = value; }
        }
        bool ICRMView.CreateReportsMenu
        {
            get
            { return true; }
        }
        bool ICRMView.IsDefaultView
        {
            get
            { return true; }
        }
        bool ICRMView.Hide
        {
            get
            { return false; }
        }

        public List<InvoicePaymentDetailsBE> PaymentDetails
        {
            get
            {
                // The result is never null: with no receipt or no fetched details a new empty list
                // is returned, so items added to it are not kept.
                if (_receiptDocument != null)
                {
                    if (_receiptDocument.PaymentDetails == null)
                    {
                        return new List<InvoicePaymentDetailsBE>();
                    }

                    return _receiptDocument.PaymentDetails;
                }

                return new List<InvoicePaymentDetailsBE>();
            }
        }
        public InvoicePaymentDetailsBE PaymentDetail
        {
            get
            {
                // Falls back to the first detail while nothing has been chosen, without storing
                // it, so _paymenDetail stays null until it is set.
                if (_paymenDetail == null && PaymentDetails.Count>0)
                {
                    return PaymentDetails[0];
                }
                return _paymenDetail;
            }
            set
            {
                SetProperty(ref _paymenDetail, value, "PaymentDetail");
            }
        }
    }
}
