/*
 * Dialog for loading a value onto a numbered card. The constructor classifies the card with
 * LoadStatus, builds every widget with MyBuild, then calls Refresh, which picks one Set* method to
 * show or hide sections and fill in card and customer details. The _current fields hold the shared
 * state: status, card series, customer, payment type and cashier account. Pressing OK, or Enter in
 * the value entry, runs FormButtonOK_Clicked. It picks a payment type, calls Validate, saves the
 * customer, registers the prepayment with a cloned database, and closes the dialog.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.License;


namespace XRest
{
  /// <summary>
  /// Section containers are built once in MyBuild. After that, only their Visible and Sensitive
  /// flags change, driven by the card status.
  /// </summary>
  public class CheckingAccountCardsUI : CommonFormUI
  {
    // Vbox´s
    private VBox vboxWarning;
    private VBox vboxCustomer;
    private VBox vboxCard;
    private VBox vboxValues;

    // Label´s
    private Label labelWarning;
    private Label labelCardNumber;
    private Label labelCardSerie;
    private Label labelCardBalance;

    // CheckButton´s
    private HBox hboxFinalConsumer;
    /// <summary>
    /// When checked, its Toggled handler hides the search, name and VAT rows. Setting Active from
    /// code fires the same handler whenever the state actually changes.
    /// </summary>
    private CheckButton checkFinalConsumer;

    // SearchSection´s
    private HBox hboxSearchCustomer;
    private EntryXD entryCustomerKeyId;
    private XDctrButtonWT buttonFindCustomer;

    // Customer label´s 
    private HBox hboxCustomerName;
    private HBox hboxCustomerVat;
    private Label labelCustomerName;
    private Label labelCustomerVat;

    // RalnoRa framework values ui.
    private EntryXD entryValue;

    // Bonus interface
    private EntryXD entryBonus;
    private HBox hboxBonus;

    // Enum for forms status.
    public enum CheckingAccountCardsUIStatus
    {
      /// <summary>
      /// Refresh maps each value to one Set* method. InvalidCard and InvalidVersion both leave only
      /// the warning visible and disable OK.
      /// </summary>
      InvalidCard = 0,
      InvalidVersion = 1,
      VIPCard = 2,
      PrepaidCard = 3,
      PrepaidCardSimplified = 4
    }

    // Current vars for validation.
    private CheckingAccountCardsUIStatus _currentStatus = CheckingAccountCardsUIStatus.InvalidVersion;
    /// <summary>
    /// Non-null and active whenever the status is VIPCard, PrepaidCard or PrepaidCardSimplified,
    /// because LoadStatus only sets those statuses under that condition. SetInformation depends on
    /// this.
    /// </summary>
    private SeriesDiscountBE _currentSerieDiscount;
    private int _currentCardNumber;
    /// <summary>
    /// Set by SetVIPCard or the prepaid Set* methods, replaced by the find button, and filled with
    /// the key "0" entity by Validate for prepaid cards. FormButtonOK_Clicked saves it.
    /// </summary>
    private Entity _currentCustomer;
    /// <summary>
    /// Stays null unless SelectPaymentTypeAndCashierAccount assigns it. Validate rejects a null
    /// value.
    /// </summary>
    private PaymentTypeBE _currentPaymentType;
    private BusinessAccount _currentCashierAccount;

    /*
     * New values to generate a card transaction.
     */
    private bool _canChangeValues;
    private decimal _currentCreditValue;
    private decimal _currentBonusValue;

    /// <summary>
    /// Forms constructor, set´s as defult a kind of form OKCancel.
    /// </summary>
    /// <param name="parent">Form parent.</param>
    /// <param name="cardNumber">Card number.</param>
    /// <param name="creditValue">Credit value</param>
    /// <param name="bonusValue">Bonus value</param>
    public CheckingAccountCardsUI(Window parent, int cardNumber, decimal creditValue = 0.00M, decimal bonusValue = 0M) : base(parent, 400, 500, "XRest.CheckingAccountCardsUI", Language.Translate(14466))
    {
      // Default form configuration.
      Initialize(CommonFormUI.FormType.OkCancelForm, true);

      // Initialize values.
      _currentCardNumber = cardNumber;
      // Must run before the bonus check below, because _currentStatus is still its InvalidVersion
      // default until this call.
      LoadStatus();

      _currentCreditValue = creditValue;

      // Only bonus for vip card´s.
      if (_currentStatus == CheckingAccountCardsUIStatus.VIPCard)
      {
        // For any other status _currentBonusValue stays 0. The hidden bonus entry then shows "0",
        // and that is what FormButtonOK_Clicked reads as the bonus.
        _currentBonusValue = bonusValue;
      }

      // Check if can change values, only prepaid.
      if (creditValue > 0.00M)
      {
        // Example: creditValue 10.00 gives false, so the entries show the passed amounts locked.
        // The default 0.00 gives true, so both entries are editable.
        _canChangeValues = false;
      }
      else
      {
        _canChangeValues = true;
      }

      // Rebuild private objects.
      MyBuild();
      // ShowAll makes every widget visible. Refresh must come after it, otherwise ShowAll would
      // undo the sections that Refresh hides for the current status.
      ShowAll();

      // Refresh form status.
      Refresh();
    }

    /// <summary>
    /// My build private objects.
    /// </summary>
    public void MyBuild()
    {
      /*
       * Build warning.
       */
      this.vboxWarning = new VBox();
      // Packed with expand and fill, unlike the other sections, so the warning takes the free
      // space when it is the only visible section.
      this.labelWarning = GetNewLabel(Language.Translate(41942), -1, 0.5F, true, SkinUtilsUI.Font.FontSize.H1);

      this.vboxWarning.PackStart(this.labelWarning, true, true, 6U);
      // Sections are packed into Content in this order: warning, card, customer, values. That
      // order is the order they appear on screen.
      this.Content.PackStart(this.vboxWarning, true, true, 6U);

      /*
       * Card information.
       */
      this.vboxCard = new VBox();

      HBox hboxCardNumber = new HBox();
      Label labelCardNumberTitle = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(13015) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      // Empty placeholder. SetInformation fills in the card number.
      this.labelCardNumber = GetNewLabel("", 300, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      hboxCardNumber.PackStart(labelCardNumberTitle, false, false, 6U);
      hboxCardNumber.PackStart(this.labelCardNumber, false, false, 6U);

      HBox hboxCardSerie = new HBox();
      Label labelCardSerieTitle = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(20029) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      // Filled by SetInformation as "Id - Name" of the series discount.
      this.labelCardSerie = GetNewLabel("", 300, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      hboxCardSerie.PackStart(labelCardSerieTitle, false, false, 6U);
      hboxCardSerie.PackStart(this.labelCardSerie, false, false, 6U);

      HBox hboxCardBalance = new HBox();
      Label labelCardBalanceTitle = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(31284) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      // Filled by SetInformation with the balance from CheckingAccountCardsBO.
      this.labelCardBalance = GetNewLabel("", 300, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      hboxCardBalance.PackStart(labelCardBalanceTitle, false, false, 6U);
      hboxCardBalance.PackStart(this.labelCardBalance, false, false, 6U);

      this.vboxCard.PackStart(hboxCardNumber, false, false, 6U);
      this.vboxCard.PackStart(hboxCardSerie, false, false, 6U);
      this.vboxCard.PackStart(hboxCardBalance, false, false, 6U);

      this.Content.PackStart(this.vboxCard, false, false, 6U);

      /*
       * Customer search.
       */
      this.vboxCustomer = new VBox();

      // HBox checkFinalConsumer
      this.hboxFinalConsumer = new HBox();
      this.checkFinalConsumer = GetNewCheckBox(RalnoRa.Utils.Localization.Language.Translate(33334), 300, true);
      // Hides the customer rows when the box is checked and shows them again when it is unchecked.
      // The prepaid Set* methods rely on this to hide and then re-show the rows.
      this.checkFinalConsumer.Toggled += delegate (object sender, EventArgs e)
      {
        this.hboxSearchCustomer.Visible = !this.checkFinalConsumer.Active;
        this.hboxCustomerName.Visible = !this.checkFinalConsumer.Active;
        this.hboxCustomerVat.Visible = !this.checkFinalConsumer.Active;
      };

      this.hboxFinalConsumer.PackStart(this.checkFinalConsumer, false, false, 6U);
      this.vboxCustomer.PackStart(this.hboxFinalConsumer, false, false, 6U);

      // HBox HSearchCustomer
      hboxSearchCustomer = new HBox();

      // Filled with the customer's KeyId by SetCustomerInformation. It is not read back anywhere;
      // the customer is picked only through the find button.
      entryCustomerKeyId = GetNewEntryText("");

      buttonFindCustomer = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Lookup)
      {
        Text = "",
        HeightRequest = 32
      };
      // Opens the customer chooser. The handler rejects customers that already hold a card number.
      buttonFindCustomer.Clicked += ButtonFindCustomer_Clicked;

      hboxSearchCustomer.PackStart(GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(33747) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6U);
      hboxSearchCustomer.PackStart(this.entryCustomerKeyId, false, false, 6U);
      hboxSearchCustomer.PackStart(this.buttonFindCustomer, false, false, 6U);

      this.vboxCustomer.PackStart(this.hboxSearchCustomer, false, false, 6U);

      // HBox hboxCustomerName
      hboxCustomerName = new HBox();

      labelCustomerName = GetNewLabel("", 300, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      hboxCustomerName.PackStart(GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(33993) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6U);
      hboxCustomerName.PackStart(this.labelCustomerName, false, false, 6U);

      this.vboxCustomer.PackStart(this.hboxCustomerName, false, false, 6U);

      // HBox hboxCustomerVat
      hboxCustomerVat = new HBox();

      labelCustomerVat = GetNewLabel("", 300, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
      hboxCustomerVat.PackStart(GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4262) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6U);
      hboxCustomerVat.PackStart(this.labelCustomerVat, false, false, 6U);

      this.vboxCustomer.PackStart(this.hboxCustomerVat, false, false, 6U);
      this.Content.PackStart(this.vboxCustomer, false, false, 6U);

      /*
       * Values section;
       */
      this.vboxValues = new VBox();

      // Credit value.
      HBox hboxCreditValue = new HBox();

      this.entryValue = GetNewEntryDecimal(0.00M, false, -1, false);
      // Reads _canChangeValues, so MyBuild must run after the constructor has set it.
      this.entryValue.Sensitive = _canChangeValues;
      // Shows the constructor's credit value. With the default of 0.00M the entry starts as
      // "0.00".
      this.entryValue.Text = _currentCreditValue.ToString();
      // Enter in this entry submits the form the same way as the OK button.
      this.entryValue.KeyPressEvent += EntryValue_KeyPressEvent;

      hboxCreditValue.PackStart(GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(10153) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6U);
      hboxCreditValue.PackStart(this.entryValue, false, false, 6U);

      // Bonus interface
      hboxBonus = new HBox();

      entryBonus = GetNewEntryDecimal(0.00M, false, -1, false);
      // Uses the same sensitivity rule as the credit entry.
      entryBonus.Sensitive = _canChangeValues;
      entryBonus.Text = _currentBonusValue.ToString();

      hboxBonus.PackStart(GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(41961) + ": ", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6U);
      hboxBonus.PackStart(entryBonus, false, false, 6U);

      // Pack´s
      this.vboxValues.PackStart(hboxCreditValue, false, false, 6U);
      // The bonus row is always packed. Only SetVIPCard keeps it visible.
      this.vboxValues.PackStart(hboxBonus, false, false, 6U);

      this.Content.PackStart(this.vboxValues, false, false, 6U);
    }

    /// <summary>
    /// Check's the card number serie to know what kind of validations to need to do.
    /// </summary>
    public void LoadStatus()
    {
      // Check for ralnora framework version.
      if (RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.xPeopleTactil)
      {
        _currentStatus = CheckingAccountCardsUIStatus.InvalidVersion;

        return;
      }

      // Default to invalid card.
      _currentStatus = CheckingAccountCardsUIStatus.InvalidCard;

      // By calculated number-
      _currentSerieDiscount = RalnoRa.Business.TableManager.GetInstance().GetSeriesDiscountForTable(_currentCardNumber);

      // A missing or inactive series leaves the status as InvalidCard. So does an active series
      // whose SerieType matches none of the three branches below.
      if (_currentSerieDiscount != null && _currentSerieDiscount.Active == true)
      {
        if (_currentSerieDiscount.SerieType == RalnoRa.Utils.SeriesDiscountType.VipCard)
        {
          _currentStatus = CheckingAccountCardsUIStatus.VIPCard;
        }
        else if (_currentSerieDiscount.SerieType == RalnoRa.Utils.SeriesDiscountType.PrepaidCardValue)
        {
          _currentStatus = CheckingAccountCardsUIStatus.PrepaidCard;
        }
        else if (_currentSerieDiscount.SerieType == RalnoRa.Utils.SeriesDiscountType.PrepaidCardSimplified)
        {
          _currentStatus = CheckingAccountCardsUIStatus.PrepaidCardSimplified;
        }
      }
    }

    /// <summary>
    /// Refresh instance by status control.
    /// </summary>
    public void Refresh()
    {
      // Only dispatches on the status set by LoadStatus. Any value not matched explicitly falls
      // through to SetInvalidCard.
      if (_currentStatus == CheckingAccountCardsUIStatus.InvalidVersion)
      {
        SetInvalidVersion();
      }
      else if (_currentStatus == CheckingAccountCardsUIStatus.VIPCard)
      {
        SetVIPCard();
      }
      else if (_currentStatus == CheckingAccountCardsUIStatus.PrepaidCard)
      {
        SetPrepaidCard();
      }
      else if (_currentStatus == CheckingAccountCardsUIStatus.PrepaidCardSimplified)
      {
        SetPrepaidCardSimplified();
      }
      else
      {
        // Default to invalid card.
        SetInvalidCard();
      }
    }

    /// <summary>
    /// Sets the interface to the invalid card context.
    /// </summary>
    private void SetInvalidCard()
    {
      // Shows only the warning section and disables OK, so a card that cannot be used cannot be
      // submitted by the button.
      this.labelWarning.LabelProp = Language.Translate(41943);

      this.vboxWarning.Visible = true;
      this.vboxCustomer.Visible = false;
      this.vboxCard.Visible = false;
      this.vboxValues.Visible = false;

      FormButtonOK.Sensitive = false;
    }

    /// <summary>
    /// Sets the interface to the invalid ralnora tactil time, possible other xd version.
    /// </summary>
    private void SetInvalidVersion()
    {
      // Same layout as SetInvalidCard but with a different warning text.
      this.labelWarning.LabelProp = Language.Translate(14124);

      this.vboxWarning.Visible = true;
      this.vboxCustomer.Visible = false;
      this.vboxCard.Visible = false;
      this.vboxValues.Visible = false;

      FormButtonOK.Sensitive = false;
    }

    /// <summary>
    /// Sets the interface to a vip card serie.
    /// </summary>
    private void SetVIPCard()
    {
      // Clear warning.
      this.labelWarning.LabelProp = "";
      this.vboxWarning.Visible = false;

      // Show sections.
      this.vboxCustomer.Visible = true;
      this.vboxCard.Visible = true;
      this.vboxValues.Visible = true;

      // Hide final consumer.
      this.hboxFinalConsumer.Visible = false;

      // Bonus visible
      this.hboxBonus.Visible = true;

      // Unlike the invalid states, VIP and prepaid layouts enable OK.
      FormButtonOK.Sensitive = true;

      // Load card customer.
      _currentCustomer = new EntityProvider().GetCustomerByCardNumber(_currentCardNumber);
      if (_currentCustomer != null)
      {
        // Dont allow to change customer.
        this.entryCustomerKeyId.Sensitive = false;
        // A customer already linked to the card cannot be swapped from this dialog.
        this.buttonFindCustomer.Sensitive = false;
      }

      // Refresh information.
      SetInformation();
    }

    /// <summary>
    /// Sets the interface to a prepaid card serie.
    /// </summary>
    private void SetPrepaidCard()
    {
      // Clear warning.
      this.labelWarning.LabelProp = Language.Translate(14124);

      // Checking the box fires Toggled, which hides the search, name and VAT rows. By default the
      // card is treated as final consumer.
      this.checkFinalConsumer.Active = true;

      // Show sections.
      this.vboxWarning.Visible = false;
      this.vboxCustomer.Visible = true;
      this.hboxSearchCustomer.Visible = false;
      this.vboxCard.Visible = true;
      this.vboxValues.Visible = true;

      // Hide final consumer.
      this.hboxFinalConsumer.Visible = true;

      // Bonus not visible
      this.hboxBonus.Visible = false;

      FormButtonOK.Sensitive = true;

      // Prepaid cards get their customer from CheckingAccountCardsBO, not from EntityProvider as
      // VIP cards do.
      _currentCustomer = CheckingAccountCardsBO.GetInstance().GetPrepaidCardCustomer(_currentCardNumber);
      if (_currentCustomer != null)
      {
        // Once the card has a customer, the final-consumer choice is locked.
        this.checkFinalConsumer.Sensitive = false;

        if (_currentCustomer.KeyId != "0")
        {
          // A customer whose KeyId is not "0" unchecks the box, which re-shows the name and VAT
          // rows through Toggled. The search row is then shown read-only.
          this.checkFinalConsumer.Active = false;
          this.hboxSearchCustomer.Visible = true;
          this.hboxSearchCustomer.Sensitive = false;
          this.vboxCustomer.Visible = true;
        }
      }

      // Refresh information.
      SetInformation();
    }

    /// <summary>
    /// Sets the interface to a prepaid simplified card serie.
    /// </summary>
    private void SetPrepaidCardSimplified()
    {
      // Clear warning.
      this.labelWarning.LabelProp = Language.Translate(14124);

      // Fires Toggled to hide the customer rows. The whole customer section is also hidden just
      // below.
      this.checkFinalConsumer.Active = true;

      // Show sections.
      this.vboxWarning.Visible = false;
      // Unlike SetPrepaidCard, the customer section starts hidden and the final-consumer row is
      // never shown.
      this.vboxCustomer.Visible = false;
      this.hboxSearchCustomer.Visible = false;
      this.vboxCard.Visible = true;
      this.vboxValues.Visible = true;

      // Hide final consumer.
      this.hboxFinalConsumer.Visible = false;

      // Bonus not visible
      this.hboxBonus.Visible = false;

      FormButtonOK.Sensitive = true;

      _currentCustomer = CheckingAccountCardsBO.GetInstance().GetPrepaidCardCustomer(_currentCardNumber);
      if (_currentCustomer != null)
      {
        this.checkFinalConsumer.Sensitive = false;

        if (_currentCustomer.KeyId != "0")
        {
          this.checkFinalConsumer.Active = false;
          this.hboxSearchCustomer.Visible = true;
          this.hboxSearchCustomer.Sensitive = false;
          // A customer with a KeyId other than "0" makes the customer section visible again,
          // showing that customer read-only.
          this.vboxCustomer.Visible = true;
        }
      }

      // Refresh information.
      SetInformation();
    }

    /// <summary>
    /// Sets the form information with the class local vars.
    /// </summary>
    private void SetInformation()
    {
      // Card information.
      this.labelCardNumber.LabelProp = _currentCardNumber.ToString();
      // Only reached from the VIP and prepaid layouts, where _currentSerieDiscount is non-null.
      // Example: Id 3 and Name "Gold" give "3 - Gold".
      this.labelCardSerie.LabelProp = _currentSerieDiscount.Id.ToString() + " - " + _currentSerieDiscount.Name;
      // The balance is re-read on every call. Example: a balance of 12.5 shows as "12.50".
      this.labelCardBalance.LabelProp = CheckingAccountCardsBO.GetInstance().GetBalance(_currentCardNumber).ToString("0.00");

      // Customer information.
      SetCustomerInformation();
    }

    /// <summary>
    /// Sets the customer information.
    /// </summary>
    private void SetCustomerInformation()
    {
      // Clear all informations first.
      this.entryCustomerKeyId.Text = "";
      // The fields are cleared first, so a null customer leaves them blank instead of showing
      // values from an earlier customer.
      this.labelCustomerName.LabelProp = "";
      this.labelCustomerVat.LabelProp = "";

      // Set information.
      if (_currentCustomer != null)
      {
        this.entryCustomerKeyId.Text = _currentCustomer.KeyId;
        this.labelCustomerName.LabelProp = _currentCustomer.Name;
        this.labelCustomerVat.LabelProp = _currentCustomer.Vat;
      }
    }

    /// <summary>
    /// Selects the checking account cards payment type.
    /// </summary>
    private void SelectPaymentTypeAndCashierAccount()
    {
      // Runs the payment dialog modally. Only an Accept response updates the payment type and
      // cashier account. Any other response keeps the previous values, which can leave
      // _currentPaymentType null for Validate to reject.
      void SelectPaymentAndCashierFromPaymentMethodsUIByShowOption(PaymentMethodsUI.ShowOptions showOption)
      {
        PaymentMethodsUI frmPaymentType = new PaymentMethodsUI(this, showOption);
        frmPaymentType.Modal = true;

        if (frmPaymentType.Run() == (int)ResponseType.Accept)
        {
          // The dialog returns an Id. SingleOrDefault resolves it against the global payment type
          // list and gives null if no entry matches.
          _currentPaymentType = GlobalVars.GlobalListPaymentType.SingleOrDefault(o => o.Id == frmPaymentType.Return);
          _currentCashierAccount = frmPaymentType.CashierAccount;
        }
      }

      // Loaded on every call, so it reflects the payment types at the moment OK is pressed.
      List<PaymentTypeBE> paymentTypeList = new PaymentTypeProvider().GetAll(); // Carrega as formas de pagamento.
      #region chequeamento

      // For simplified prepaid cards the dialog is always shown, excluding checking-account
      // payment types. The count rule below does not apply.
      if (_currentStatus == CheckingAccountCardsUIStatus.PrepaidCardSimplified)
      {
        // Recharge simplified - automatic select excluding checking account.
        SelectPaymentAndCashierFromPaymentMethodsUIByShowOption(PaymentMethodsUI.ShowOptions.ExcludeCheckingAccount);
      }
      else
      {
        // Example: exactly one type with SendToCheckingAccount is taken silently, with no dialog,
        // and the cashier account stays as it was. Zero, two or more such types open the dialog
        // instead.
        if (paymentTypeList.Count(o => o.SendToCheckingAccount) == 1) // Quantidade de pagamentos com envio é igual a 01.
        {
          _currentPaymentType = paymentTypeList.FirstOrDefault(o => o.SendToCheckingAccount); // Automaticamente atribui o uńico para a forma de pagamento.
        }
        else
        {
          // Mostar formas de pagamento so de cuenta corriente.
          SelectPaymentAndCashierFromPaymentMethodsUIByShowOption(PaymentMethodsUI.ShowOptions.CheckingAccount);
        }
      }
      #endregion
    }

    /// <summary>
    /// Validate form values to process the checking account transaction.
    /// </summary>
    public void Validate()
    {
      // Each failure throws an Exception carrying a translated message. FormButtonOK_Clicked
      // catches it, shows the message and re-enables OK.
      if (_currentPaymentType == null)
      {
        throw new Exception(Language.Translate(14146));
      }

      // The credit value must be strictly positive. Example: 0.00 or -5 is rejected.
      if (this.entryValue.GetDecimal() <= 0.00M)
      {
        throw new Exception(Language.Translate(14149));
      }

      // Vip card - need to check customer values.
      if (_currentStatus == CheckingAccountCardsUIStatus.VIPCard)
      {
        // A VIP card needs a real customer. A null customer and the key "0" entity are both
        // rejected, with different messages.
        if (_currentCustomer == null)
        {
          throw new Exception(Language.Translate(14143));
        }
        else if (_currentCustomer.KeyId == "0")
        {
          throw new Exception(Language.Translate(14142));
        }

        // A bonus of zero is allowed for VIP cards. Only negative bonuses are rejected, and they
        // reuse the invalid-value message.
        if (this.entryBonus.GetDecimal() < 0.00M)
        {
          throw new Exception(Language.Translate(14149));
        }
      }
      else if (_currentStatus == CheckingAccountCardsUIStatus.PrepaidCard || _currentStatus == CheckingAccountCardsUIStatus.PrepaidCardSimplified)
      {
        if (_currentCustomer == null)
        {
          // Without a chosen customer, a prepaid card falls back to a clone of the global entity
          // with KeyId "0". If no such entity exists, the next check throws.
          _currentCustomer = GlobalVars.GlobalListEntity.Find(o => o.KeyId == "0")?.Clone();
        }

        if (_currentCustomer == null)
        {
          throw new Exception(Language.Translate(14143));
        }
      }
      else
      {
        // Reached only for the invalid statuses. Their layouts disable OK, so this guards direct
        // calls.
        throw new Exception("Invalid Form Status!");
      }

      // Publishes a copy of the validated customer. FormButtonOK_Clicked sets it again after
      // saving.
      GlobalVars.GlobalCustomer = _currentCustomer.Clone();
    }

    protected void ButtonFindCustomer_Clicked(XDctrButtonWT button)
    {
      // Find entity.
      CustomerChooserUI frmCustomerChooser = new CustomerChooserUI("Procurar Cliente", this, true, DialogFlags.DestroyWithParent);
      frmCustomerChooser.Run();

      if (frmCustomerChooser.Entity != null)
      {
        // A customer that already has a card number is refused, and the current selection is kept.
        if (frmCustomerChooser.Entity.CustomerCardNumber != 0)
        {
          MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14151));
          return;
        }

        // The customer is reloaded by KeyId, so the saved entity is the full stored record and not
        // the chooser's copy. SetInformation then refreshes both the card labels and the customer
        // fields.
        _currentCustomer = new EntityProvider().Get(frmCustomerChooser.Entity.KeyId); // Entidade selecionada pelo usuario.
        SetInformation();                                                            // Atualiza as informações exibidas.
      }
    }

    /// <summary>
    /// ConnectBefore makes this handler run before the entry's default key handling, so Enter is
    /// seen here.
    /// </summary>
    [GLib.ConnectBefore]
    private void EntryValue_KeyPressEvent(object o, KeyPressEventArgs args)
    {
      // Both the keypad Enter and the main Return key trigger the same path as clicking OK.
      if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
      {
        FormButtonOK_Clicked(FormButtonOK);
      }
    }

    public override void FormButtonOK_Clicked(XDctrButtonWT button)
    {
      try
      {
        // OK is disabled for the whole operation so that a repeated click or Enter cannot start a
        // second transaction. The catch block re-enables it.
        FormButtonOK.Sensitive = false;

        // The payment type must be chosen before Validate, which rejects a missing one.
        SelectPaymentTypeAndCashierAccount();
        Validate();

        XConfigMemoryHelper xct = new XConfigMemoryHelper();
        // The configuration provides the session date for VIP cards and travels with the
        // prepayment record.
        XConfigBE config = xct.Get(IniFile.ConfigID);

        if (_currentStatus == CheckingAccountCardsUIStatus.VIPCard)
        {
          // A VIP card is linked to the customer here, with the session date stored as its
          // expiration date, before the customer is saved.
          _currentCustomer.CustomerCardExpirationDate = config.SessionDate;
          _currentCustomer.CustomerCardNumber = _currentCardNumber;
        }

        // The customer is saved for every card type, and terminals are notified of the change
        // afterwards.
        DataOperationsManager.Save(new EntityProvider(), _currentCustomer);
        new TerminalProvider().NotifyTerminals_Configuration();
        GlobalVars.GlobalCustomer = _currentCustomer.Clone();

        PrePaymentInfo sb = new PrePaymentInfo();
        sb.XConf = config;
        sb.CardNumber = _currentCardNumber;
        sb.Amount = this.entryValue.GetDecimal();
        // For non-VIP cards the bonus row is hidden and started at 0, so this normally sends 0.
        sb.Bonus = this.entryBonus.GetDecimal();
        sb.Description = RalnoRa.Utils.Localization.Language.Translate(14136);
        sb.PaymentType = _currentPaymentType;
        sb.FromExternalDevice = false;
        sb.CashierAccount = _currentCashierAccount;
        sb.EmployeeNumber = GlobalVars.GlobalEmployeeNumber;
        sb.Customer = GlobalVars.GlobalCustomer;

        // A cloned database is used for the prepayment. The same clone is passed to ENVIA below
        // for simplified cards.
        var db = Db.CurrentDatabase.Clone();
        var costumerCheckingAccountCardsBO = new CheckingAccountCardsBO(db);
        costumerCheckingAccountCardsBO.RegisterPrePayment(sb, true);

        if (_currentStatus == CheckingAccountCardsUIStatus.PrepaidCardSimplified)
        {
          // Only simplified prepaid cards make this extra call, using the global board number,
          // employee number and the terminal from IniFile.
          ItemsSelectionWT.GetInstance().ENVIA(db, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, (DeliveryPrintBE)null);
        }

        // The dialog is destroyed only after every step has succeeded.
        this.Destroy();
      }
      catch (Exception ex)
      {
        // Any exception from the steps above, including Validate's messages, is shown on the
        // parent form. OK is then re-enabled so the user can correct the input and retry.
        MessageDG.ShowExclamation(this.ParentForm, Constant.ApplicationName, ex.Message);
        FormButtonOK.Sensitive = true;
      }
    }
  }
}
