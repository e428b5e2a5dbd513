/*
 * Backs a dialog where the amount for one payment group is counted. For cash it offers one entry
 * per banknote or coin of the document currency. Otherwise it offers one entry per active card or
 * other payment type of that group. The constructor fills the source lists, wraps each item in an
 * observable entry and links every entry's changes to a "Total" notification. On save, the amounts
 * are written back into the event-args object given to the constructor and SaveCommandEvent is
 * raised, so the caller reads the result from that same object.
 */
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    public class PaymentTypeCountViewModel : BindableBase
    {
        private System.Collections.Generic.List<string> _currencyList = null;
        private System.Collections.Generic.List<CurrencyPaymentType> _listCurrencyPaymentType = null;
        private System.Collections.Generic.List<PaymentTypeBE> _cardOtherList = null;
        private System.Collections.Generic.List<CardOtherPaymentType> _listCardOtherPaymentType = null;
        private string _countryCurrency = null;

        private readonly PaymentTypeGroup _ptg;
        private readonly ShowPaymentTypeCountEventArgs _eventArgs;
        private readonly DocumentCurrencyBE _currency;

        public event System.EventHandler SaveCommandEvent;

        /// <summary>
        /// Pairs of payment type id and amount from an earlier declaration. When this is null the
        /// declaration is new, and every card or other entry starts at zero.
        /// </summary>
        private readonly System.Collections.Generic.List<(int, decimal)> __preloadedPaymentDeclarations;
        private readonly bool _isNewDeclaration;

        private readonly string _imagePath;

        public ICommand<CommandParameter> SaveCommand { get; set; }

        public DocumentCurrencyBE Currency
        {
            // Falls back to the global currency when the event args carried none.
            get { return _currency ?? GlobalVars.GlobalCurrency; }
        }

        public PaymentTypeCountViewModel(ShowPaymentTypeCountEventArgs e)
        {
            _ptg = e.PaymentTypeGroup;
            _currency = e.Currency;
            _eventArgs = e;
            __preloadedPaymentDeclarations = e.PreloadedPaymentDeclarations;
            _isNewDeclaration = e.PreloadedPaymentDeclarations == null;
            _imagePath = (SolroMex.IsGC ? @"pack://application:,,,/RalnoRa.GC;component/Images/POS/currency"  : Constant.PathImageCurrency);
            // BuildLists must run first, because both builders read the lists and the currency
            // name it fills. The builder for the other group then finds a null list and returns
            // null.
            BuildLists();
            _listCurrencyPaymentType = BuildCurrencyListObject();
            _listCardOtherPaymentType = BuildCardOtherListObject();

            // The command parameter is ignored; saving depends only on the current group and
            // entries.
            SaveCommand = new DelegateCommand<CommandParameter>("SaveCommand",
    __ => SaveCommandMethod());
        }

        private void SaveCommandMethod()
        {
            if (_ptg == PaymentTypeGroup.Cash)
            {
                UpdateCurrencyValues();
            }
            else
            {
                UpdateCardOtherValues();
            }
            // Handlers read the results from the args object that was just updated.
            SaveCommandEvent?.Invoke(this, System.EventArgs.Empty);
        }

        private System.Collections.Generic.List<CardOtherPaymentType> BuildCardOtherListObject()
        {
            if (_cardOtherList == null)
                return null;

            return _cardOtherList.Select(item =>
            {
                // When the earlier declaration has no pair for this type's id, FirstOrDefault
                // yields a default tuple, so the amount falls back to 0.
                var cardOtherPaymentType = new CardOtherPaymentType
                {
                    PaymentType = item,
                    Amount = _isNewDeclaration ? 0m : __preloadedPaymentDeclarations.FirstOrDefault(o => o.Item1 == item.Id).Item2
                };
                // Any change on an entry re-raises Total, so the bound sum is recomputed.
                cardOtherPaymentType.PropertyChanged += (s, e) => RaisePropertyChanged("Total");
                return cardOtherPaymentType;
            }).ToList();
        }

        private System.Collections.Generic.List<CurrencyPaymentType> BuildCurrencyListObject()
        {
            if (_currencyList == null)
                return null;
            
            return _currencyList.Select(currencyValue =>
                                            {
                                                // For a currency value "50", the image is the image
                                                // folder, then the currency name, then "50.png".
                                                var currencyPaymentType = new CurrencyPaymentType()
                                                {
                                                    Image = _imagePath + "/" + _countryCurrency + "/" + currencyValue + ".png",
                                                    Quantity = 0,
                                                    CurrencyValue = StringUtils.StringToDecimal(currencyValue)
                                                };
                                                currencyPaymentType.PropertyChanged += (s, e) => RaisePropertyChanged("Total");
                                                return currencyPaymentType;
                                            }).ToList();
        }

        public PaymentTypeGroup PaymentTypeGroup
        {
            get { return _ptg; }
        }

        public System.Collections.Generic.List<CurrencyPaymentType> ListCurrencyPaymentType
        {
            get { return _listCurrencyPaymentType; }
            set
            {
                _listCurrencyPaymentType = value;
            }
        }
        public System.Collections.Generic.List<CardOtherPaymentType> ListCardOtherPaymentType
        {
            get { return _listCardOtherPaymentType; }
            set
            {
                _listCardOtherPaymentType = value;
            }
        }

        public string Total
        {
            get
            {
                // Only the list of the current group is read, because the other list is null.
                var result = _ptg == PaymentTypeGroup.Cash
                    ? _listCurrencyPaymentType.Sum(x => x.Total)
                    : _listCardOtherPaymentType.Sum(x => x.Amount);
                var currency = _currency ?? GlobalVars.GlobalCurrency;
                // The currency's mask becomes the format string for the decimal sum.
                return string.Format("{0:" + currency.MaskCurrency(false, true) + "}", result);
            }
        }

        private void BuildLists()
        {
            if (this._ptg == PaymentTypeGroup.Cash)
            {
                _countryCurrency = _currency.GetCurrencyName();
                _currencyList = this._currency.GetBanknoteAndCoins();
            }
            else
            {
                // Keeps the types whose Group equals this group's numeric value, that are not sent
                // to a checking account and that are not inactive.
                _cardOtherList = GlobalVars.GlobalListPaymentType.FindAll
            (
              delegate(PaymentTypeBE x)
              {
                     return x.Group == (int)this._ptg && x.SendToCheckingAccount == false && !x.Inactive;
                  }
                );
            }
        }

        public void UpdateCardOtherValues()
        {
            // Only entries with a nonzero amount are passed on, each paired with its payment type.
            // Dropping the zeros does not change the Amount sum below.
            _eventArgs.ListPaymentType = _listCardOtherPaymentType.Where(l => l?.Amount != 0).Select(c => new System.Collections.Generic.KeyValuePair<PaymentTypeBE, decimal>(c.PaymentType, c.Amount)).ToList();
            _eventArgs.Amount = _listCardOtherPaymentType.Sum(x => x.Amount);
        }

        /// <summary>
        /// Cash passes only the summed amount; this method leaves ListPaymentType untouched.
        /// </summary>
        public void UpdateCurrencyValues()
        {
            _eventArgs.Amount = _listCurrencyPaymentType.Sum(x => x.Total);
        }
    }
}
