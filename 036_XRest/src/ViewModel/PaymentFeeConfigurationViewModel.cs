/*
 * Edits a PaymentFeeConfiguration in place for a settings form: every bound property writes
 * straight into the object passed to the constructor, so the caller sees edits even if Save is
 * never run. Changing the currency or any fee amount re-raises ExampleText, which recomputes a
 * sample fee on an amount of 50. The product code can be picked from an item search dialog, or
 * typed and resolved on focus loss or Enter, which fills ProductDescription from the global item
 * dictionary. Save runs Validate and raises OnSaved only when every check passes; storing the
 * configuration is left to OnSaved's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Constants;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;

namespace XRest.ViewModel
{
    public class PaymentFeeConfigurationViewModel : BindableBase
    {
        #region Properties

        public PaymentFeeConfiguration PaymentFeeConfig { get; private set; }
        public ICommand<CommandParameter> SaveCommand { get; set; }
        public ICommand<CommandParameter> SearchProducts { get; private set; }
        public ICommand<CommandParameter> ProductSkuFocusOut { get; private set; }
        public List<DocumentCurrencyBE> CurrencyList { get; set; }

        public event EventHandler OnSaved;

        /// <summary>
        /// Computed on each read: CalculatePaymentFeeAmount runs on the current configuration for
        /// an amount of 50 in the selected currency, and the result is formatted with that
        /// currency's mask before it goes, with the currency key, into translated text 47183.
        /// CurrencySelected has to resolve to an entry of CurrencyList for this to work.
        /// </summary>
        public string ExampleText
        {
            get => Language.Translate(
                    47183,
                    new[]
                    {
                        "50", // Do not translate.
                        CurrencySelected.KeyId,
                        string.Format(
                            "{0:" + CurrencySelected.MaskCurrency(true, true) + "}",
                            XDOperations.CalculatePaymentFeeAmount(
                                PaymentFeeConfig,
                                50,
                                CurrencySelected,
                                1))
                    }
                );
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The private constructor only copies the global currency list and builds the commands;
        /// the public one chains to it, so both are ready before PaymentFeeConfig is set.
        /// </summary>
        private PaymentFeeConfigurationViewModel()
        {
            CurrencyList = new List<DocumentCurrencyBE>(GlobalVars.GlobalCurrencyList);
            InitializeCommands();
        }

        public PaymentFeeConfigurationViewModel(PaymentFeeConfiguration paymentFeeConfiguration)
            : this()
        {
            PaymentFeeConfig = paymentFeeConfiguration;
            // When the configured currency is not in the list, its id is replaced with the global
            // current currency's id, so CurrencySelected and ExampleText have a currency to look
            // up; this change is written into the caller's object.
            if (CurrencyList.FirstOrDefault(x => x.Id == PaymentFeeConfig.CurrencyId) == null)
            {
                PaymentFeeConfig.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            }
            // LoadProduct fills ProductDescription for an existing SKU before
            // RaiseAllPropertyChanged pushes every value to the view.
            LoadProduct();
            RaiseAllPropertyChanged();
        }

        #endregion

        #region Private methods

        private void InitializeCommands()
        {
            SaveCommand = new DelegateCommand<CommandParameter>("SaveCommand", parameter => Save());
            SearchProducts = new DelegateCommand<CommandParameter>("SearchProducts", OnSearchProducts);
            ProductSkuFocusOut = new DelegateCommand<CommandParameter>("ProductSkuFocusOut", OnProductSkuFocusOutEvent);
        }

        /// <summary>
        /// Used after a search pick; the description comes from the dialog, not from the item
        /// dictionary.
        /// </summary>
        private void SetProduct(
            string itemKeyId,
            string itemDescription)
        {
            PaymentFeeConfig.ProductSku = itemKeyId;
            ProductDescription = itemDescription;
            RaisePropertyChangedForProduct();
        }

        #endregion
        #region Properties

        /// <summary>
        /// The getter returns null when CurrencyId matches no entry in CurrencyList; the setter
        /// stores only the Id.
        /// </summary>
        public DocumentCurrencyBE CurrencySelected
        {
            get
            {
                return CurrencyList.FirstOrDefault(x => x.Id == PaymentFeeConfig.CurrencyId);
            }

            set
            {
                PaymentFeeConfig.CurrencyId = value.Id;
                RaisePropertyChangedExampleText();
            }
        }

        /// <summary>
        /// Each fee setter writes the configuration and re-raises only ExampleText, so the sample
        /// fee follows every edit.
        /// </summary>
        public decimal FeeFlatAmount
        {
            get
            {
                return PaymentFeeConfig.FeeFlatAmount;
            }

            set
            {
                PaymentFeeConfig.FeeFlatAmount = value;
                RaisePropertyChangedExampleText();
            }
        }

        public decimal FeeRatio
        {
            get
            {
                return PaymentFeeConfig.FeeRatio;
            }

            set
            {
                PaymentFeeConfig.FeeRatio = value;
                RaisePropertyChangedExampleText();
            }
        }

        public decimal FeeRatioMaximumAmount
        {
            get
            {
                return PaymentFeeConfig.FeeRatioMaximumAmount;
            }

            set
            {
                PaymentFeeConfig.FeeRatioMaximumAmount = value;
                RaisePropertyChangedExampleText();
            }
        }

        public decimal FeeRatioMinimumAmount
        {
            get
            {
                return PaymentFeeConfig.FeeRatioMinimumAmount;
            }

            set
            {
                PaymentFeeConfig.FeeRatioMinimumAmount = value;
                RaisePropertyChangedExampleText();
            }
        }

        public string ProductSku
        {
            get
            {
                return PaymentFeeConfig.ProductSku;
            }

            // Unlike the fee setters, this raises nothing; the description is refreshed only when
            // LoadProduct runs on focus out or Enter.
            set
            {
                PaymentFeeConfig.ProductSku = value;
            }
        }

        public string ProductDescription { get; private set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Raises every bound property, including the product pair and the example text; the public
        /// constructor calls it once the configuration is in place.
        /// </summary>
        public void RaiseAllPropertyChanged()
        {
            RaisePropertyChanged("CurrencySelected");
            RaisePropertyChanged("FeeFlatAmount");
            RaisePropertyChanged("FeeRatio");
            RaisePropertyChanged("FeeRatioMaximumAmount");
            RaisePropertyChanged("FeeRatioMinimumAmount");
            RaisePropertyChangedForProduct();
            RaisePropertyChangedExampleText();
        }

        #endregion

        #region Private methods

        private void RaisePropertyChangedExampleText()
        {
            RaisePropertyChanged("ExampleText");
        }

        private void RaisePropertyChangedForProduct()
        {
            RaisePropertyChanged("ProductSku");
            RaisePropertyChanged("ProductDescription");
        }

        /// <summary>
        /// Exceptions thrown by Validate or by OnSaved handlers are shown as an error message
        /// instead of propagating to the command.
        /// </summary>
        private void Save()
        {
            try
            {
                if (!Validate())
                {
                    return;
                }

                OnSaved?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(63),
                    ex.Message);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows one warning and returns
        /// false. The SKU must be non-blank, exist in the global item dictionary, be of class
        /// OTHERS and not be reserved; after that each amount must be zero or more.
        /// </summary>
        private bool Validate()
        {
            #region Item part

            // Item empty.
            if (string.IsNullOrWhiteSpace(PaymentFeeConfig.ProductSku))
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(47185));
                return false;
            }

            // Item not found.
            if (!GlobalVars.GlobalDictionaryItems.ContainsKey(PaymentFeeConfig.ProductSku))
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(43310, PaymentFeeConfig.ProductSku));
                return false;
            }

            // Item validations.
            ItemBE itemBE = GlobalVars.GlobalDictionaryItems[PaymentFeeConfig.ProductSku];
            if (itemBE.ItemType != ItemBE.ItemClass.OTHERS)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(47175, 47200));
                return false;
            }

            // Reserved item.
            if (ItemBE.Reserved.ReservedItems.Contains(itemBE.KeyId.Trim()))
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(14214).Replace("|BR|", "\n"));
                return false;
            }

            #endregion

            #region Fees and commission

            // FeeFlatAmount.
            if (PaymentFeeConfig.FeeFlatAmount < 0)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(46782, new[] { "FeeFlatAmount" }));
                return false;
            }

            // FeeRatio.
            if (PaymentFeeConfig.FeeRatio < 0)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(46782, new[] { "FeeRatio" }));
                return false;
            }

            // FeeRatioMaximumAmount.
            if (PaymentFeeConfig.FeeRatioMaximumAmount < 0)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(46782, new[] { "FeeRatioMaximumAmount" }));
                return false;
            }

            // FeeRatioMinimumAmount.
            if (PaymentFeeConfig.FeeRatioMinimumAmount < 0)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(46782, new[] { "FeeRatioMininumAmount" }));
                return false;
            }

            // Compared only when both bounds are above zero, so a zero on either side skips the
            // check: maximum 5 with minimum 10 fails, maximum 0 with minimum 10 passes.
            if (PaymentFeeConfig.FeeRatioMaximumAmount > 0
                && PaymentFeeConfig.FeeRatioMinimumAmount > 0
                && PaymentFeeConfig.FeeRatioMaximumAmount < PaymentFeeConfig.FeeRatioMinimumAmount)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(63),
                    Language.Translate(47176));
                return false;
            }
            #endregion

            return true;
        }

        private void OnSearchProducts(CommandParameter parameter)
        {
            try
            {
                // The dialog gets the currently active window; an empty or null key from
                // SelectItem means nothing was chosen, and the product stays as it was.
                var sui = new ItemSearchUI(WidgetUtil.GetActiveWindow(), "", false, false);
                string itemKeyId = sui.SelectItem(out string itemDescription);
                if (string.IsNullOrEmpty(itemKeyId))
                {
                    return;
                }

                SetProduct(itemKeyId, itemDescription);
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the user sees no message, unlike in LoadProduct.
                Log.Write(ex);
            }
        }

        public void OnProductSkuFocusOutEvent(CommandParameter parameter)
        {
            LoadProduct();
        }

        /// <summary>
        /// Enter and keypad Enter both resolve the typed SKU at once; other keys leave the
        /// description as it is.
        /// </summary>
        public void OnProductSkuReleaseEvent(
            object o,
            Gtk.KeyReleaseEventArgs args)
        {
            Gdk.Key key = args.Event.Key;

            if (key == Gdk.Key.Return 
                || key == Gdk.Key.KP_Enter)
            {
                LoadProduct();
            }
        }

        /// <summary>
        /// An unknown SKU clears the description rather than keeping the previous item's text; in
        /// both cases ProductSku and ProductDescription are raised together.
        /// </summary>
        private void LoadProduct()
        {
            try
            {
                if (!GlobalVars.GlobalDictionaryItems.ContainsKey(PaymentFeeConfig.ProductSku))
                {
                    ProductDescription = string.Empty;
                    RaisePropertyChangedForProduct();
                    return;
                }

                ItemBE itemBE = GlobalVars.GlobalDictionaryItems[PaymentFeeConfig.ProductSku];
                ProductDescription = itemBE.Description;

                RaisePropertyChangedForProduct();
            }
            catch (Exception ex)
            {
                // The error is both shown to the user and logged.
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(63),
                    ex.Message);
                Log.Write(ex);
            }
        }
        #endregion
    }
}
