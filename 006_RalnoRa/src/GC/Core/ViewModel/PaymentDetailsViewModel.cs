/*
 * Builds and tracks the payment rows for one document's payment dialog. The Document constructor
 * creates one row per active payment type that does not go to the checking account and whose
 * mechanism is not "NA", then merges in the document's existing payments that are not change. The
 * presenter holds the selected row. Totals, change and delivered amounts are recomputed on every
 * read from the row totals, each converted through its payment type's currency. Most members read
 * the document and presenter, and only the Document constructor sets those, so that constructor
 * must be the one used before binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System;
using System.Data;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Presenter;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    public class PaymentDetailsViewModel : ViewModelBase<InvoicePaymentDetailsBE>
    {
        #region Variaveis

        /// <summary>
        /// Holds the selected payment row; PaymentDetail, Model and BaseModel all read and write
        /// through it rather than through a field here.
        /// </summary>
        private PaymentDetailsPresenter _presenter;

        /// <summary>
        /// Filled once in the constructor from the global payment types, keeping only active ones
        /// that are not sent to the checking account.
        /// </summary>
        private List<PaymentTypeBE> _paymentTypeList;

        private PaymentTypeBE _paymentType;

        /// <summary>
        /// One row per payment type, plus rows inserted after a row of the same type, either from
        /// the document's existing payments or by AddNewPayment, so row order follows the selected
        /// row.
        /// </summary>
        private List<InvoicePaymentDetailsBE> _paymentDetailsList;

        private ObservableCollection<Column> _tablePaymentsColumns = null;

        private Document _currentDocument = null;

        /// <summary>
        /// Kept in step with the rows' BusinessAccountId by the CashierAccountId setter; read
        /// directly by CanSelectCashierAccount.
        /// </summary>
        private int _cashierAccountId;

        private string _phoneNumber;

        /// <summary>
        /// Used only by BusinessAccounts to look up the offline account for the terminal.
        /// </summary>
        private TerminalPresenter _terminalPresenter = new TerminalPresenter();
        #endregion

        #region Propriedades

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                RaisePropertyChanged("PhoneNumber");
            }
        }

        public List<PaymentTypeBE> PaymentTypeList
        {
            get => _paymentTypeList;
            set
            {
                SetProperty(ref _paymentTypeList, value, "PaymentTypeList");
            }
        }

        public PaymentTypeBE PaymentType
        {
            get => _paymentType;
            set
            {
                SetProperty(ref _paymentType, value, "PaymentType");
            }
        }

        public List<InvoicePaymentDetailsBE> PaymentDetailsList
        {
            get
            {
                return _paymentDetailsList;
            }
            set
            {
                SetProperty(ref _paymentDetailsList, value, "PaymentDetailsList");
            }
        }

        public ObservableCollection<Column> TablePaymentsColumns { get => _tablePaymentsColumns; }

        /// <summary>
        /// The selected row lives on the presenter; the setter raises the flags and lists that
        /// derive from the selection so bound controls refresh together.
        /// </summary>
        public InvoicePaymentDetailsBE PaymentDetail
        {
            get => _presenter.PaymentDetail;
            set
            {
                _presenter.PaymentDetail = value;
                RaisePropertyChanged("PaymentDetail");
                RaisePropertyChanged("CanAddPayment");
                RaisePropertyChanged("CanAddNotes");
                RaisePropertyChanged("CanResetValue");
                RaisePropertyChanged("PaymentDetailsList");
                RaisePropertyChanged("HasPaymentsToChashierAccount");
            }
        }

        #endregion

        #region Construtores

        public PaymentDetailsViewModel()
        {

        }

        /// <summary>
        /// Steps run in order: filter payment types, build one row per type, select a first row,
        /// merge the document's existing payments, build the columns, then apply the default
        /// cashier account to the rows built so far.
        /// </summary>
        public PaymentDetailsViewModel(Document document)
        {
            this.AllowMultipleInstances = false;
            _currentDocument = document;
            if (GlobalVars.GlobalListPaymentType != null)
            {
                this._paymentTypeList = GlobalVars.GlobalListPaymentType.Where(x => !x.SendToCheckingAccount && !x.Inactive).ToList();
            }
            else
            {
                this._paymentTypeList = new List<PaymentTypeBE>();
            }
            _paymentDetailsList = new List<InvoicePaymentDetailsBE>();
            _presenter = new PaymentDetailsPresenter();
            // Set before the loop because each row falls back to this currency when its payment
            // type has none.
            _selectedCurrency = _currentDocument.Currency;
            foreach (PaymentTypeBE item in _paymentTypeList)
            {
                // Currency falls back from the payment type, to the document's currency, to the
                // global actual currency, to the global currency; the row takes its id and rate
                // from whichever is first non-null.
                DocumentCurrencyBE currency = item.Currency() ?? _selectedCurrency ?? GlobalVars.GlobalActualCurrency ?? GlobalVars.GlobalCurrency;

                InvoicePaymentDetailsBE paymentDetail = new InvoicePaymentDetailsBE();
                paymentDetail.CurrencyId = currency.Id;
                paymentDetail.CurrencyRate = currency.EuroConvertionRate;
                paymentDetail.DocumentTypeId = document.Type;
                paymentDetail.SerieId = document.Series;
                paymentDetail.InvoiceNumber = document.Number;
                paymentDetail.PaymentTypeId = item.Id;
                paymentDetail.PaymentMechanism = item.PaymentMechanism;
                paymentDetail.IsCheckingAccount = item.SendToCheckingAccount;
                // With no image name the path uses the type id, so type 7 maps to
                // "Images/paymentstypes/7.png".
                if (string.IsNullOrEmpty(item.ImageName))
                {
                    paymentDetail.ImagePath = Resources.ResourceManager.GetUri("Images/paymentstypes/" + item.Id.ToString() + ".png").OriginalString;
                }
                else
                {
                    paymentDetail.ImagePath = Resources.ResourceManager.GetUri("Images/paymentstypes/" + item.ImageName).OriginalString;
                }
                // Types whose mechanism is "NA" get a row built but not added, so they never
                // appear in the list.
                if (!paymentDetail.PaymentMechanism.Equals("NA"))
                {
                    _paymentDetailsList.Add(paymentDetail);
                }
            }

            // The presenter was created just above, so this selects the first row when any exist,
            // or an empty detail when the list is empty.
            if (_presenter.PaymentDetail == null && _paymentDetailsList != null && _paymentDetailsList.Count > 0)
            {
                _presenter.PaymentDetail = _paymentDetailsList[0];
            }
            else
            {
                _presenter.PaymentDetail = new InvoicePaymentDetailsBE();
            }

            // Merges payments already on an item transaction document so they reappear in the
            // dialog.
            if (_currentDocument is ItemTransactionDocument && (_currentDocument as ItemTransactionDocument).PaymentDetails != null && (_currentDocument as ItemTransactionDocument).PaymentDetails.Count > 0)
            {
                foreach (var item in (_currentDocument as ItemTransactionDocument).PaymentDetails)
                {
                    // Change entries are skipped, so only amounts actually paid come back as rows.
                    if (!item.IsChange)
                    {
                        // FindLastIndex places repeated payments of one type after the previous
                        // one. With rows [A(type 1, total 0), B(type 2)] and existing payments
                        // d1(type 1, 10) and d2(type 1, 5): d1 replaces the empty A, then d2 finds
                        // d1 at 0 with a total and goes in at 1, giving [d1, d2, B].
                        var paymentIndex = _paymentDetailsList.FindLastIndex(x => x.PaymentTypeId == item.PaymentTypeId);
                        if (paymentIndex > -1)
                        {
                            item.ImagePath = _paymentDetailsList[paymentIndex].ImagePath;
                            if (_paymentDetailsList[paymentIndex].Total == 0)
                            {
                                // Keeps the selection pointing at a row that is still in the list
                                // after the empty row is swapped out.
                                if (_presenter.PaymentDetail == _paymentDetailsList[paymentIndex])
                                {
                                    _presenter.PaymentDetail = item;
                                }
                                _paymentDetailsList[paymentIndex] = item;
                            }
                            else
                            {
                                _paymentDetailsList.Insert(paymentIndex + 1, item);
                            }
                        }
                    }
                }
            }


            _tablePaymentsColumns = FillCollumnPaymentDetailsList();

            // The default account is resolved from the terminal configuration and current user,
            // with the offline flag passed in.
            DefaultBusinessAccountGetter defaultBusinessAccountGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider());
            var defaultAccount = defaultBusinessAccountGetter.GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                Terminal = IniFile.TerminalConfiguration,
                User = SystemSettings.CurrentUser
            });

            if (defaultAccount != null)
            {
                // Assigned through the property, not the field, so every row except TB and CH
                // receives the account id.
                CashierAccountId = defaultAccount.Id;
            }
        }

        private ObservableCollection<Column> FillCollumnPaymentDetailsList()
        {
            return new ObservableCollection<Column>()
            {
                new Column("Description", Language.Translate(31092), true),
                new Column("Total", Language.Translate(31093), false)
            };
        }

        #endregion

        #region Reactive

        /// <summary>
        /// Shows Missing with the selected currency's mask; it goes negative once the rows exceed
        /// the document amount.
        /// </summary>
        public string Total
        {
            get { return string.Format("{0: " + MaskCurrency + "}", Missing); }
        }

        /// <summary>
        /// Document amount converted with the selected rate, minus the sum of each row's total
        /// converted through its own payment type's currency, both rounded to the selected
        /// currency's decimals, midpoint away from zero. If the conversions leave values unchanged,
        /// amount 20.00 with rows 15.00 and 0 gives 5.00.
        /// </summary>
        public decimal Missing
        {
            get
            {
                var docValueInBase = Math.Round(_currentDocument.Currency.ToBaseCurrency(_currentDocument.PaymentAmount, this.SelectedCurrency.EuroConvertionRate), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                var totalDetailsBase = Math.Round(PaymentDetailsList.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, this.SelectedCurrency.EuroConvertionRate)), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return docValueInBase - totalDetailsBase;
            }
        }

        /// <summary>
        /// Sum of all rows minus the selected row's converted total, giving what the other rows
        /// already cover. Rows 10 and 4 with the 4 selected give 10. The subtracted part is not
        /// rounded. Passed to the presenter by ShowVoucherPayment.
        /// </summary>
        public decimal DeliveredAmount
        {
            get
            {
                decimal delivered = Math.Round(PaymentDetailsList.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, this.SelectedCurrency.EuroConvertionRate)), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                if (_presenter.PaymentDetail != null)
                {
                    delivered -= _presenter.PaymentDetail.PaymentType().Currency().ToBaseCurrency(_presenter.PaymentDetail.Total, this.SelectedCurrency.EuroConvertionRate);
                }

                return delivered;
            }
        }

        /// <summary>
        /// Same rounded sum as DeliveredAmount before it removes the selected row, formatted with
        /// the currency mask.
        /// </summary>
        public string Delivered
        {
            get
            {
                var totalConvertedToDocumentCurrency = Math.Round(PaymentDetailsList.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, this.SelectedCurrency.EuroConvertionRate)), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return string.Format("{0: " + MaskCurrency + "}", totalConvertedToDocumentCurrency);
            }
        }

        /// <summary>
        /// Absolute value of Missing's calculation, so it reads the same whether under- or
        /// overpaid; ShowChange and ShowTotal decide which label is shown.
        /// </summary>
        public string Change
        {
            get
            {
                var docValueInBase = Math.Round(_currentDocument.Currency.ToBaseCurrency(_currentDocument.PaymentAmount, this.SelectedCurrency.EuroConvertionRate), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                var totalDetailsBase = Math.Round(PaymentDetailsList.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, this.SelectedCurrency.EuroConvertionRate)), this.SelectedCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                var change = Math.Abs(docValueInBase - totalDetailsBase);
                return string.Format("{0: " + MaskCurrency + "}", change);
            }
        }

        /// <summary>
        /// Always the opposite of ShowChange, so exactly one of total and change is shown.
        /// </summary>
        public bool ShowTotal
        {
            get
            {
                if (this.ShowChange)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Compares with FromTargetToBaseCurrency, which takes no selected rate, and without
        /// rounding, unlike the displayed totals. It is true when the rows reach or pass the
        /// document amount, so an exact payment shows a change of zero.
        /// </summary>
        public bool ShowChange
        {
            get
            {
                if (PaymentDetailsList.Count > 0)
                {
                    if (PaymentDetailsList.Sum(x => x.PaymentType().Currency().FromTargetToBaseCurrency(x.Total)) >= _currentDocument.Currency.FromTargetToBaseCurrency(_currentDocument.PaymentAmount))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Starts as the document's currency, set in the constructor; the converted totals all use
        /// its rate and decimal places.
        /// </summary>
        DocumentCurrencyBE _selectedCurrency;

        /// <summary>
        /// Currency can be chosen only when more than one currency is configured globally.
        /// </summary>
        public bool CurrencyIsEditable
        {
            get
            {
                if (GlobalVars.GlobalCurrencyList.Count > 1)
                    return true;

                else
                    return false;

            }
        }

        public List<DocumentCurrencyBE> AvailableCurrencys
        {
            get
            {
                return GlobalVars.GlobalCurrencyList;
            }
        }

        /// <summary>
        /// Null assignments are ignored. On a change, rows still at zero take the new currency id
        /// and rate, while rows holding an amount keep theirs; the totals are then re-raised.
        /// </summary>
        public DocumentCurrencyBE SelectedCurrency
        {
            get
            {
                return _selectedCurrency;
            }
            set
            {
                if (value != null)
                {
                    SetProperty(ref _selectedCurrency, value, "SelectedCurrency");

                    for (int i = 0; i < PaymentDetailsList.Count; i++)
                    {
                        if (PaymentDetailsList[i].Total == 0)
                        {
                            PaymentDetailsList[i].CurrencyId = SelectedCurrency.Id;
                            PaymentDetailsList[i].CurrencyRate = SelectedCurrency.EuroConvertionRate;
                        }
                    }


                    RaisePropertyChanged("ShowChange");
                    RaisePropertyChanged("ShowTotal");
                    RaisePropertyChanged("Change");
                    RaisePropertyChanged("Delivered");
                    RaisePropertyChanged("Total");
                    RaisePropertyChanged("PaymentDetailsList");
                }
            }
        }

        /// <summary>
        /// Empty when no currency is selected; otherwise the selected currency's mask feeds the
        /// format strings above.
        /// </summary>
        public string MaskCurrency
        {
            get
            {
                if (this.SelectedCurrency == null)
                {
                    return "";
                }

                return this.SelectedCurrency.MaskCurrency();
            }
        }

        /// <summary>
        /// Sums raw row totals without conversion, rounded to the document currency's decimals
        /// using Math.Round's default to-even mode. Equal to the amount gives true. Over the amount
        /// gives true if any row with a total uses a type that requires exchange; otherwise it
        /// shows a stop message and gives false. Under the amount gives false silently. Amount 10
        /// with rows 6 and 5 is 11, so it is true only with an exchange type, else the message
        /// shows on each read.
        /// </summary>
        public bool IsPayed
        {
            get
            {
                if (PaymentDetailsList.Count > 0)
                {
                    List<InvoicePaymentDetailsBE> payedDetails = PaymentDetailsList.Where(x => x.Total > 0).ToList();

                    var paymentDetailsWithTotal = Math.Round(PaymentDetailsList.Sum(x => x.Total), _currentDocument.Currency.DecimalPlaces);
                    var hasOneOfTypeExchange = payedDetails.Exists(x => x.PaymentType().RequiresExchange);

                    if (paymentDetailsWithTotal == _currentDocument.PaymentAmount)
                    {
                        return true;
                    }
                    else if (paymentDetailsWithTotal > _currentDocument.PaymentAmount && hasOneOfTypeExchange)
                    {
                        return true;
                    }
                    else if (paymentDetailsWithTotal > _currentDocument.PaymentAmount)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Stop, string.Empty, Language.Translate(40094));
                    }


                }
                return false;
            }
        }

        /// <summary>
        /// Reset is offered only when the selected row holds a positive amount.
        /// </summary>
        public bool CanResetValue
        {
            get { return _presenter.PaymentDetail != null && _presenter.PaymentDetail.Total > 0; }
        }

        /// <summary>
        /// Another row can be added only for MB, MOW or CL with a positive amount on the selected
        /// row; AddNewPayment itself also accepts MW.
        /// </summary>
        public bool CanAddPayment
        {
            get
            {
                if (_presenter.PaymentDetail != null && _presenter.PaymentDetail.Total > 0)
                {
                    if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MB.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MOW.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CL.ToString()))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Notes are offered for MB, MOW, CP, TB, CH and CL; AddNewNotes dispatches MB and MOW to
        /// bank details and sends the rest, apart from MW and GA, to the voucher path.
        /// </summary>
        public bool CanAddNotes
        {
            get
            {

                if (_presenter.PaymentDetail != null
                    && !string.IsNullOrEmpty(_presenter.PaymentDetail.PaymentMechanism))
                {
                    if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MB.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MOW.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CP.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.TB.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CH.ToString())
                        || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CL.ToString()))
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// Built fresh on every read. When offline it holds only the terminal's offline account.
        /// When online it starts with an id-0 entry with a translated name, followed by non-null
        /// cashier accounts that are not offline.
        /// </summary>
        public List<BusinessAccount> BusinessAccounts
        {
            get
            {
                List<BusinessAccount> accounts = new List<BusinessAccount>();

                if (GlobalVars.IsOffline)
                {
                    accounts.Add(this._terminalPresenter.GetOfflineAccountFromTerminal(IniFile.Terminal));
                }
                else
                {
                    accounts.Add(new BusinessAccount() { Id = 0, Name = Language.Translate(14053) });
                    accounts.AddRange(GlobalVars.GlobalListBusinessAccount.FindAll(x => (x != null && x.Type == (int)BusinessAccountType.Cashier && !x.Offline)));
                }

                return accounts;
            }
        }

        /// <summary>
        /// Writes the id to every row except TB and CH; no change notification is raised here.
        /// </summary>
        public int CashierAccountId
        {
            get => _cashierAccountId;
            set
            {
                _cashierAccountId = value;

                _paymentDetailsList.FindAll(p => p.PaymentMechanism != "TB" && p.PaymentMechanism != "CH").ForEach(p =>
                {
                    p.BusinessAccountId = value;
                });
            }
        }

        /// <summary>
        /// Offline gives false. With more than one account it also gives false when every row is CH
        /// or TB, which includes an empty list because All is true there. It also gives false when
        /// the chosen account has CashierControl equal to 1. Otherwise it gives true.
        /// </summary>
        public bool CanSelectCashierAccount
        {
            get
            {
                if (GlobalVars.IsOffline)
                {
                    return false;
                }

                if (this.BusinessAccounts.Count > 1)
                {
                    if (_paymentDetailsList.All(p => p.PaymentMechanism == "CH" || p.PaymentMechanism == "TB"))
                    {
                        return false;
                    }
                }

                if (_cashierAccountId != 0)
                {
                    BusinessAccount account = this.BusinessAccounts.Find(b => b.Id == _cashierAccountId);
                    if (account != null && account.CashierControl == 1)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public Document CurrentDocument { get => _currentDocument; }

        #region Methods

        /// <summary>
        /// Clears only the selected row's amount and re-raises the totals that depend on it.
        /// </summary>
        public void ResetSelectedPayment()
        {
            if (this.PaymentDetail != null)
            {
                PaymentDetail.Total = 0;
                RaisePropertyChanged("PaymentDetail");
                RaisePropertyChanged("PaymentDetailsList");
                RaisePropertyChanged("ShowTotal");
                RaisePropertyChanged("Change");
                RaisePropertyChanged("Delivered");
                RaisePropertyChanged("Total");
            }
        }

        /// <summary>
        /// Opens the detail dialog that matches the selected row's mechanism and returns its
        /// result. Notifications are raised only when that result is true. Any mechanism not listed
        /// falls through to ShowVoucherPayment, which itself returns false unless the mechanism is
        /// CL.
        /// </summary>
        public bool AddNewNotes()
        {
            bool showChange = false;
            if (_presenter.PaymentDetail != null)
            {
                if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MB.ToString()) || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MOW.ToString()))
                {
                    showChange = _presenter.ShowPaymentBankDetail(false);

                }
                else if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MW.ToString()))
                {
                    showChange = _presenter.ShowPaymentMBWayDetail(false);
                }
                else if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.GA.ToString()))
                {
                    showChange = _presenter.ShowPaymentGuitaDetail(false);
                }
                else
                {
                    showChange = ShowVoucherPayment();
                }

                if (showChange)
                {
                    RaisePropertyChanged("PaymentDetail");
                    RaisePropertyChanged("PaymentDetailsList");
                    RaisePropertyChanged("ShowTotal");
                    RaisePropertyChanged("Change");
                    RaisePropertyChanged("Delivered");
                    RaisePropertyChanged("Total");
                    RaisePropertyChanged("CanAddPayment");
                }
            }
            return showChange;
        }

        /// <summary>
        /// The presenter's voucher dialog is reached only for CL rows on a document type with
        /// CashierFlow equal to 1, because the &amp;&amp; stops at the first false condition. It
        /// receives DeliveredAmount, the amount the other rows already cover.
        /// </summary>
        public bool ShowVoucherPayment()
        {
            if (_presenter.PaymentDetail != null && _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CL.ToString()) && this.CurrentDocument.TypeEntity.CashierFlow == 1 && 
                _presenter.ShowVoucherPayment(_currentDocument, this.DeliveredAmount))
            {
                RaisePropertyChanged("PaymentDetail");
                RaisePropertyChanged("PaymentDetailsList");
                RaisePropertyChanged("ShowTotal");
                RaisePropertyChanged("Change");
                RaisePropertyChanged("Delivered");
                RaisePropertyChanged("Total");
                RaisePropertyChanged("CanAddPayment");

                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an empty copy of the selected row right after it, with bank, voucher and MB Way
        /// details cleared and total set to zero. With [A, B, C] and B selected the list becomes
        /// [A, B, B', C], and the selection stays on B. If the selected row is not found in the
        /// list, index stays 0 and the copy goes first.
        /// </summary>
        public void AddNewPayment()
        {
            if (_presenter.PaymentDetail != null)
            {
                if (_presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MB.ToString())
                    || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MOW.ToString())
                    || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.CL.ToString())
                    || _presenter.PaymentDetail.PaymentMechanism.Equals(PaymentMechanism.MW.ToString()))
                {
                    InvoicePaymentDetailsBE newDetail = _presenter.PaymentDetail.Clone();
                    newDetail.PaymentBankDetail = null;
                    newDetail.VoucherPaymentDetail = null;
                    newDetail.PaymentMBWayDetail = null;
                    newDetail.Total = 0;
                    int index = 0;

                    for (int i = 0; i < _paymentDetailsList.Count; i++)
                    {
                        if (_paymentDetailsList[i] == _presenter.PaymentDetail)
                        {
                            index = i + 1;
                            break;
                        }
                    }

                    _paymentDetailsList.Insert(index, newDetail);
                    RaisePropertyChanged("PaymentDetailsList");
                }
            }
        }

        #endregion

        #region IViewModel

        /// <summary>
        /// The model is the selected row, so it changes whenever PaymentDetail is reassigned.
        /// </summary>
        public override InvoicePaymentDetailsBE Model
        {
            get { return _presenter.PaymentDetail; }

        }

        public override PresenterBase<InvoicePaymentDetailsBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter => _presenter;

        /// <summary>
        /// Uses ?. so this returns null when the presenter is unset, as after the parameterless
        /// constructor.
        /// </summary>
        public override object BaseModel => _presenter?.PaymentDetail;

        public override Type ModelType => typeof(InvoicePaymentDetailsBE);

        public override string Title => Language.Translate("Payments");

        /// <summary>The payments are edited in a dialog: no menu.</summary>
        public override MenuGroups Menu => null;

        /// <summary>
        /// Every command parameter is accepted; no checks are made here.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        #endregion
    }
}
