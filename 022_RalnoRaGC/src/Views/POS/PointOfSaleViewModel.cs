using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Retail;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// The back office's point of sale screen (PointOfSaleView, the /pos mode): a sales document
    /// screen in POS mode that can switch to a receipt of the customer's pending documents
    /// (ReceiptRetail.IsOpen while it is shown), with its command buttons (PosCommand), the
    /// closing slip, the salesman, document type and customer choosers, and the requests it makes
    /// to the screen (menus, dialogs, grid layout).
    /// </summary>
    public class PointOfSaleViewModel : SalesDocumentViewModel
    {
        /// <summary>The second screen closes with the point of sale.</summary>
        public static event EventHandler CloseSecondScreenViewRequest;

        public event EventHandler ConfigDiscountRequest;
        public event EventHandler<DocumentEntityArgs> ChangeCustomerInfoRequest;
        public event EventHandler ShowDocumentInfoRequest;
        public event EventHandler<ShowMenuArgs> ShowMenuRequest;
        public event EventHandler ChangeUserRequest;
        public event EventHandler<RequestShortcutKeysEventArgs> RequestShortcutKeysPOS;
        public event EventHandler ReceiptDocumentRequest;
        public event EventHandler SalesDocumentRequest;
        public event EventHandler SaveLayoutGridControlRequest;
        public event EventHandler<DeleteWithTPAEventArgs> DeleteWithTPARequest;
        public event EventHandler OnForceGridCommit;

        public PointOfSaleViewModel(IView<PointOfSaleViewModel> view)
            : base(EDocumentType.Sales, null, StockFlow.Neutral, true, nameof(PointOfSaleViewModel), true)
        {
            ReceiptDocumentViewModel = new ReceiptDocumentViewModel("RE");
            // The line being typed is committed before the payment is asked, so the totals the
            // payment screen shows include it.
            ((SalesDocumentPresenter)Presenter).DocumentPaymentDetailsRequest += (s, e) => OnForceGridCommit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The receipt shown instead of the sale (receipt mode).</summary>
        public ReceiptDocumentViewModel ReceiptDocumentViewModel { get; }

        public ReceiptDocument ReceiptModel => ReceiptDocumentViewModel.Model;

        public bool MarkedForPaymentHeader
        {
            get { return ReceiptDocumentViewModel.MarkedForPaymentHeader; }
            set
            {
                ReceiptDocumentViewModel.MarkedForPaymentHeader = value;
                RaisePropertyChanged(nameof(MarkedForPaymentHeader));
                ReceiptDocumentRaiseProperties();
            }
        }

        /// <summary>The amount the receipt pays.</summary>
        public decimal VirtualTotalAmountReceipt => ReceiptModel.PaymentAmount;

        /// <summary>The quick buttons of the main menu: the first of the commands in the configured order.</summary>
        public List<PosCommand> OtherOptions { get; private set; } = new List<PosCommand>();

        /// <summary>Every command of the screen in the configured order (the other options dialog).</summary>
        public List<PosCommand> OtherOptions2 { get; private set; } = new List<PosCommand>();

        /// <summary>The main menu's quick buttons.</summary>
        private const int QuickCommands = 11;

        /// <summary>
        /// Builds the screen's buttons (once), in the order set in the retail commands
        /// configuration (XDRetailCommandsConfigView; every command in its enum order when none is
        /// stored). A command this screen has no action for gets no button.
        /// </summary>
        public void AddCommands()
        {
            if (OtherOptions2.Count > 0)
                return;

            var config = new XDRetailCommandsConfig();
            if (!new ConfigProvider().Get(config) || config.ListCommands.Count == 0)
                config.ListCommands = new System.Collections.ObjectModel.ObservableCollection<XDRetailCommands>(Enum.GetValues(typeof(XDRetailCommands)).Cast<XDRetailCommands>());

            MenuGroups menu = Menu; // the document menu registers the screen's commands
            foreach (XDRetailCommands retailCommand in config.ListCommands.Distinct())
            {
                PosCommand command = Command(retailCommand);
                if (command != null)
                    OtherOptions2.Add(command);
            }
            OtherOptions = OtherOptions2.Take(QuickCommands).ToList();
        }

        private PosCommand Command(XDRetailCommands retailCommand)
        {
            switch (retailCommand)
            {
                case XDRetailCommands.NewCommand: return MenuCommand("new");
                case XDRetailCommands.SaveCommand: return MenuCommand("save");
                case XDRetailCommands.SaveCreditCommand: return MenuCommand("savecredit");
                case XDRetailCommands.PrintCommand: return MenuCommand("print");
                case XDRetailCommands.PrintTicketsCommand: return MenuCommand("printTickets");
                case XDRetailCommands.DeleteCommand: return MenuCommand("delete");
                case XDRetailCommands.ConvertCommand: return MenuCommand("conversion");
                case XDRetailCommands.DocReferenceCommand: return MenuCommand("origin");
                case XDRetailCommands.LockWindowCommand: return MenuCommand("lock");
                case XDRetailCommands.SaveSuspended: return MenuCommand("saveSuspended");
                case XDRetailCommands.OpenSuspended: return MenuCommand("loadSuspended");
                case XDRetailCommands.ImportPDT: return MenuCommand("importPDT");
                case XDRetailCommands.ProfitFunction: return MenuCommand("profitFunction");
                case XDRetailCommands.EditItem: return Command("editItem", p => EditItem.Execute(p));
                case XDRetailCommands.DeleteRowCommand: return Command("deleteRow", DeleteCurrentRow);
                case XDRetailCommands.QuantityRequestCommand: return Command("numericQuantityValue", GetNumericValue);
                case XDRetailCommands.PriceRequestCommand: return Command("askingPrice", GetNumericValue);
                case XDRetailCommands.ShowDiscountCommand: return Command("discount", p => ConfigDiscountRequest?.Invoke(this, EventArgs.Empty));
                case XDRetailCommands.ShowDocInfoCommand: return Command("documentInfo", p => ShowDocumentInfoRequest?.Invoke(this, EventArgs.Empty));
                case XDRetailCommands.IssueReceiptCommand: return Command("receipt", p => { if (ReceiptRetail.IsOpen) SalesDocumentRequest?.Invoke(this, EventArgs.Empty); else ReceiptDocumentRequest?.Invoke(this, EventArgs.Empty); });
                case XDRetailCommands.ShowShortcutConfigCommand: return Command("shortcutKeys", p => RequestShortcutKeysPOS?.Invoke(this, new RequestShortcutKeysEventArgs(IniFile.Terminal)));
                default: return null;
            }
        }

        /// <summary>The document menu's command of that key.</summary>
        private PosCommand MenuCommand(string key)
        {
            DelegateCommand<CommandParameter> command = CommandBroker.Command(key, ViewId);
            return command == null ? null : new PosCommand { Id = key, Parameter = new CommandParameter(key), Command = command };
        }

        private static PosCommand Command(string id, Action<CommandParameter> execute)
        {
            return new PosCommand { Id = id, Parameter = new CommandParameter(id), Command = new DelegateCommand<CommandParameter>(id, execute, p => true) };
        }

        /// <summary>The window is shown (again, or for another user): the salesman is asked and the user's fields refreshed.</summary>
        public void OnShowWindow()
        {
            SetSalesmanToPosMode();
            RaisePropertyChanged(nameof(CustomerBalance));
            RaisePropertyChanged(nameof(CanChangeAccount));
        }

        /// <summary>Sets the document's salesman; without one, the salesman is chosen as at the start.</summary>
        public void SetSalesperson(UserBE salesman)
        {
            if (salesman == null)
            {
                CurrentSalesmanPosMode = null;
                SetSalesmanToPosMode();
                return;
            }
            var presenter = (SalesDocumentPresenter)Presenter;
            if (presenter.SalesManager.SetSalesman(salesman))
            {
                presenter.SalesManager.UpdateDetailsSalesmanId();
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>Sets the type of the document being sold; without one, the next type of the list.</summary>
        public void SetDocument(XConfigDocumentsTypesBE documentType)
        {
            List<XConfigDocumentsTypesBE> types = DocumentTypesList;
            if (documentType == null && types != null && types.Count > 0)
            {
                int index = types.FindIndex(x => x.Id == Model.Type);
                documentType = types[(index + 1) % types.Count];
            }
            if (documentType != null)
                Type = documentType.Id;
        }

        /// <summary>Asks the screen for the customer data of the sale (or of the receipt in receipt mode).</summary>
        public void ChangeCustomerInfo()
        {
            Entity entity = ReceiptRetail.IsOpen ? ReceiptModel.Entity : Model.Entity;
            var args = new DocumentEntityArgs(entity, ReceiptRetail.IsOpen ? null : Model.Address, ReceiptRetail.IsOpen);
            ChangeCustomerInfoRequest?.Invoke(this, args);
            if (args.Handled && args.Entity != null)
            {
                if (ReceiptRetail.IsOpen)
                    ReceiptDocumentViewModel.ReceiptManager.SetCustomer(args.Entity, true, true);
                else
                    ((SalesDocumentPresenter)Presenter).SalesManager.SetEntity(args.Entity);
                RaisePropertyChanged(nameof(Model));
                ReceiptDocumentRaiseProperties();
            }
        }

        /// <summary>Prints the closing slip of the session days from..to.</summary>
        public void ClosureSlip(DateTime from, DateTime to)
        {
            new ClosureSlipViewModel(TipoFecho.FDIA).ClosureSlip(from, to);
        }

        /// <summary>Receipt mode: a receipt for the sale's customer with the customer's pending documents.</summary>
        public void SetDocumentToReceipt()
        {
            ReceiptRetail.IsOpen = true;
            if (Model.Entity != null)
                ReceiptDocumentViewModel.ReceiptManager.SetCustomer(Model.Entity, true, true);
            ReceiptDocumentRaiseProperties();
        }

        /// <summary>Back to the sale.</summary>
        public void SetDocumentToSales()
        {
            ReceiptRetail.IsOpen = false;
            RaisePropertyChanged(nameof(Model));
        }

        public void ReceiptDocumentRaiseProperties()
        {
            ReceiptDocumentViewModel.RaiseProperties();
            RaisePropertyChanged(nameof(ReceiptModel));
            RaisePropertyChanged(nameof(VirtualTotalAmountReceipt));
            RaisePropertyChanged(nameof(CustomerBalance));
        }
    }
}
