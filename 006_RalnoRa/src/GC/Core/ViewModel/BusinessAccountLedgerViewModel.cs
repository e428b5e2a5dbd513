using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The treasury movements screen (ribbon "BusinessAccountLedger", 022 BusinessAccountLedgerView):
    /// the movements of the chosen business account, a movement entered by hand (new, saved, deleted),
    /// its pending and reconciled flags, transfers to another account (the view asks for the account),
    /// bank statements pasted or dropped (the view's import dialogs), through BusinessAccountLedgerPresenter.
    /// </summary>
    public class BusinessAccountLedgerViewModel : ViewModelBase
    {
        private readonly BusinessAccountLedgerPresenter _presenter = new BusinessAccountLedgerPresenter();
        private int _businessAccountId;
        private BusinessAccountLedgerBE _model;
        private List<Layout> _layouts;

        public BusinessAccountLedgerViewModel()
        {
            AllowMultipleInstances = false;
            BusinessAccountId = GlobalVars.GlobalListBusinessAccount?.FirstOrDefault()?.Id ?? 0;
        }

        public event EventHandler<RequestEventArgsViewModel> RequestFocusNewForm;
        public event EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;
        public event EventHandler<RequestBusinessAccountSelectionEventArgs> RequestBusinessAccountSelection;
        public event EventHandler<RequestNewClipboardImportModelEventArgs> RequestConfigClipboardImport;
        public event EventHandler<RequestNewClipboardImportModelEventArgs> RequestClipboardImport;
        public event EventHandler<PasswordSelectionEventArgs> RequestPasswordSelection;
        public event EventHandler<RequestGridSelectedItemEventArgs> RequestGridLedgerDocumentsSelectedItem;
        /// <summary>Asks the screen for the print jobs of a movement (the retail movement screen shows the printing options).</summary>
        public event EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        /// <summary>Asks the screen for a count of the amount by payment type (as the cashier screens do).</summary>
        public event EventHandler<ShowPaymentTypeCountEventArgs> ShowPaymentTypeCountRequest;

        /// <summary>The account shown; a password protected one is shown once its password is given.</summary>
        public int BusinessAccountId
        {
            get { return _businessAccountId; }
            set
            {
                BusinessAccount account = GlobalVars.GlobalListBusinessAccount?.FirstOrDefault(x => x.Id == value);
                if (account != null && !string.IsNullOrEmpty(account.Password))
                {
                    var args = new PasswordSelectionEventArgs(new List<string> { account.Password });
                    RequestPasswordSelection?.Invoke(this, args);
                    if (!args.Handled)
                        return;
                }
                _businessAccountId = value;
                LedgerDocuments = _presenter.GetBusinessAccountLedgerByAccount(value);
                RaisePropertyChanged("BusinessAccountId");
                RaisePropertyChanged("LedgerDocuments");
                RaisePropertyChanged("Balance");
            }
        }

        public List<BusinessAccountLedgerBE> LedgerDocuments { get; private set; }

        public decimal Balance => _presenter.GetBusinessAccountBalance(_businessAccountId);

        /// <summary>The movement in the details form (new or the one selected in the grid).</summary>
        public BusinessAccountLedgerBE SelectedDocument
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("SelectedDocument"); }
        }

        public List<BusinessAccountLedgerBE> SelectedDocuments { get; set; }

        /// <summary>The date of the movement in the form (today when there is none).</summary>
        public DateTime CreationDate
        {
            get { return _model?.CreationDate ?? DateTime.Today; }
            set { if (_model != null) _model.CreationDate = value; RaisePropertyChanged("CreationDate"); }
        }

        /// <summary>The payment date of the movement in the form (today when there is none).</summary>
        public DateTime PaymentDate
        {
            get { return _model?.PaymentDate ?? DateTime.Today; }
            set { if (_model != null) _model.PaymentDate = value; RaisePropertyChanged("PaymentDate"); }
        }

        public List<Layout> Layouts => _layouts ?? (_layouts = new LayoutProvider().GetAll(typeof(BusinessAccountLedgerBE)));

        public override Type ModelType => typeof(BusinessAccountLedgerBE);

        public override string Title => Language.Translate(32684);

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _model;

        protected override bool CanExecute(CommandParameter param) => true;

        public override MenuGroups Menu
        {
            get
            {
                var group = new MenuGroup("BusinessAccountLedgerGroup", Language.Translate(32684));
                group.Items.Add(CreateMenuButton("New", Language.Translate(30003), "new", "16x16/new.png", "32x32/new.png", a => NewEntityRequest()));
                group.Items.Add(CreateMenuButton("Save", Language.Translate(30004), "save", "16x16/save.png", "32x32/save.png", a => Save()));
                group.Items.Add(CreateMenuButton("Delete", Language.Translate(30005), "delete", "16x16/delete.png", "32x32/delete.png", a => Delete()));
                group.Items.Add(CreateMenuButton("Transfer", Language.Translate(32686), "transfer", "16x16/transfer.png", "32x32/transfer.png", a => Transfer()));
                group.Items.Add(CreateMenuButton("ImportConfig", Language.Translate(37196), "importConfig", "16x16/settings.png", "32x32/settings.png",
                    a => RequestConfigClipboardImport?.Invoke(this, new RequestNewClipboardImportModelEventArgs(_businessAccountId, this))));
                var menu = new MenuGroups();
                menu.Items.Add(group);
                return menu;
            }
        }

        /// <summary>A movement entered by hand on the account, dated today.</summary>
        public void NewEntityRequest()
        {
            SelectedDocument = new BusinessAccountLedgerBE
            {
                BusinessAccountId = _businessAccountId, IsManual = true, BalanceType = BalanceTypes.credit, CreationDate = DateTime.Today, PaymentDate = DateTime.Today,
                CreationUserId = SystemSettings.CurrentUser?.Id ?? 0, Comments = string.Empty, DocReferences = string.Empty, EntityKeyId = string.Empty, CurrencyRate = 1
            };
            RequestFocusNewForm?.Invoke(this, new RequestEventArgsViewModel());
        }

        public bool Save()
        {
            if (_model == null || !_presenter.Save(_model, _model.Id == 0))
                return false;
            BusinessAccountId = _businessAccountId;
            return true;
        }

        public bool Delete()
        {
            if (_model == null || _model.Id == 0 || !_presenter.Delete(_model))
                return false;
            SelectedDocument = null;
            BusinessAccountId = _businessAccountId;
            return true;
        }

        /// <summary>The grid's pending ('P') or reconciled ('R') flag of the selected movement, saved at once.</summary>
        public void SaveIsPending(bool value, char field)
        {
            if (_model == null || _model.Id == 0)
                return;
            if (field == 'P')
                _model.IsPending = value;
            else if (field == 'R')
                _model.IsReconciled = value;
            _presenter.Save(_model, false);
        }

        /// <summary>The selected movements (or the one in the form) go to the account the view asks for.</summary>
        public void Transfer()
        {
            List<BusinessAccountLedgerBE> movements = SelectedDocuments ?? (_model != null && _model.Id != 0 ? new List<BusinessAccountLedgerBE> { _model } : new List<BusinessAccountLedgerBE>());
            if (movements.Count == 0)
                return;
            var args = new RequestBusinessAccountSelectionEventArgs(_businessAccountId, false, movements);
            RequestBusinessAccountSelection?.Invoke(this, args);
            if (!args.Handled)
                return;
            foreach (BusinessAccountLedgerBE movement in movements)
                _presenter.AccountTransfer(movement, args.BusinessAccountTo, DateTime.Today);
            BusinessAccountId = _businessAccountId;
        }

        /// <summary>A bank statement pasted (or dropped) on the screen: the view's import dialog reads it.</summary>
        public void PasteCommand()
        {
            var args = new RequestNewClipboardImportModelEventArgs(_businessAccountId, this);
            RequestClipboardImport?.Invoke(this, args);
            if (args.Handled)
                BusinessAccountId = _businessAccountId;
        }

        public void ShowBusinessAccountView()
        {
            new ViewHelper().ShowView(GlobalVars.GlobalListBusinessAccount?.FirstOrDefault(x => x.Id == _businessAccountId));
        }

        public void ShowAccountHeadingView()
        {
            new ViewHelper().ShowView(GlobalVars.GlobalListAccountHeading?.FirstOrDefault(x => x.Id == _model?.AccountHeadingId));
        }

        public void ShowAccountCategoryView()
        {
            new ViewHelper().ShowView(GlobalVars.GlobalListAccountCategories?.FirstOrDefault(x => x.Id == _model?.AccountCategoryId));
        }
    }
}
