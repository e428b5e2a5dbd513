/*
 * Shows a modal dialog that closes a cashier's account session, or corrects the declarations of a
 * session that was already closed, and saves the result through CashierClosingOperator. The
 * constructor picks the mode from whether a session to edit was given, fills the cashier lists,
 * builds the widgets in MyBuild and then preloads values: TEF totals for a new closing, saved
 * declarations for a correction. The user enters one cash amount per currency plus card and
 * other-card totals, and can open count windows whose breakdown per payment type is kept in two
 * lists. On OK the entries are validated and parsed, turned into declarations, attached to a new
 * or rebuilt closing operation, saved, printed, and the dialog is destroyed. Combo box indices
 * must stay aligned with the cashier lists, because selections are resolved by position.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.BusinessAccountFlow;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using System.IO;
using System.Text;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.PosDevices;
using RalnoRa.BusinessAccountFlow.BlindClosing;

namespace XRest
{
    public partial class CashierClosingUI : CommonFormUI
    {
        #region TypeListIndices

        /// <summary>
        /// Two currencies count as the same key when both Id and KeyId match; both currency
        /// dictionaries use this comparer.
        /// </summary>
        private readonly GenericEqualityComparer<DocumentCurrencyBE> _currencyComparer = new GenericEqualityComparer<DocumentCurrencyBE>((x, y) => x.Id == y.Id && x.KeyId == y.KeyId);

        #endregion TypeListIndices

        #region Attributes

        private readonly Window _parent;

        private readonly TerminalProvider _terminalProvider = new TerminalProvider();
        private readonly BusinessAccountProvider _businessAccountProvider = new BusinessAccountProvider();
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider = new BusinessAccountLedgerProvider();
        private readonly PaymentTypeProvider _paymentTypeProvider = new PaymentTypeProvider();

        /// <summary>
        /// Entry holding the total declared for the card group; its text is parsed on OK and
        /// compared with the sum of _declaredCardValues.
        /// </summary>
        private EntryXD _declaredCardValuesEntryXD;
        private EntryXD _declaredOtherValuesEntryXD;
        /// <summary>
        /// One decimal entry per currency of GlobalVars.GlobalCurrencyList, added in MyBuild in
        /// list order; validation, loading and saving all walk this dictionary.
        /// </summary>
        private readonly Dictionary<DocumentCurrencyBE, EntryXD> _declaredCurrencyValueEntrysXD;

        /// <summary>
        /// Card breakdown as payment type id to amount, filled by the TEF preload or the count
        /// window; it is saved per payment type only while its sum equals the entry total.
        /// </summary>
        private List<KeyValuePair<int, decimal>> _declaredCardValues = new List<KeyValuePair<int, decimal>>();
        private List<KeyValuePair<int, decimal>> _declaredOtherValues = new List<KeyValuePair<int, decimal>>();

        /// <summary>
        /// Its Active index is a position in _onlineCashiersToClose online, or 0 for the single
        /// offline default account.
        /// </summary>
        private ComboBoxXD _cashierToCloseComboBox;
        /// <summary>
        /// Its Active index is a position in _onlineDestinationCashiers, where index 0 is the
        /// "none" placeholder with Id 0.
        /// </summary>
        private ComboBoxXD _destinationCashierComboBox;
        /// <summary>
        /// Created only in correction mode, so it is null for a new closing; every read of it is
        /// guarded by !_isNew.
        /// </summary>
        private EntryXD _correctionReasonEntry;

        /// <summary>
        /// Cloned copies used only for names and ids; the account actually saved is re-read from
        /// the provider in GetSelectedOperationCashier.
        /// </summary>
        private List<BusinessAccount> _onlineCashiersToClose;
        private List<BusinessAccount> _onlineDestinationCashiers;
        /// <summary>
        /// Set only when offline, from the terminal's OfflineDefaultAccountId; offline it is the
        /// one choice in the cashier combo.
        /// </summary>
        private readonly BusinessAccount _offlineDefaultAccount;
        private readonly BusinessAccount _cashierToClose;

        /// <summary>
        /// Copied into ShouldValidateBlindClose of a new closing; a correction always sends false.
        /// </summary>
        private readonly bool _shouldValidateBlindCloseConfig;

        /// <summary>
        /// Built from the currency entries on OK before either Build*Operation method runs, since
        /// both read its first entry.
        /// </summary>
        private Dictionary<DocumentCurrencyBE, decimal> _declaredCurrencyValues;
        private CashierAccountSession _sessionToEditDeclarations;

        /// <summary>
        /// True for a new closing, false when correcting an existing session's declarations.
        /// </summary>
        private bool _isNew;

        #endregion Attributes

        #region Constructors

        public CashierClosingUI(Window parent, string title, BusinessAccount cashierToClose = null, CashierAccountSession sessionToEditDeclarations = null, bool shouldValidateBlindCloseConfig = true) : base(parent, 525, 630, "CashierClosingUI", title)
        {
            // Initialize sets up the OK/Cancel frame, including FormButtonOK, which MyBuild
            // relabels and wires.
            Initialize(FormType.OkCancelForm, true);

            _parent = parent;
            _shouldValidateBlindCloseConfig = shouldValidateBlindCloseConfig;
            _cashierToClose = cashierToClose;
            Parent = parent;
            Decorated = false;
            DeleteEvent += OnCashierClosureUIDeleted;

            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;

            TypeHint = Gdk.WindowTypeHint.Dialog;

            _declaredCurrencyValueEntrysXD = new Dictionary<DocumentCurrencyBE, EntryXD>(_currencyComparer);

            // A null session to edit means a new closing; any session switches the whole dialog
            // into correction mode.
            _isNew = sessionToEditDeclarations == null;
            _sessionToEditDeclarations = sessionToEditDeclarations;

            if (GlobalVars.IsOffline)
            {
                // The terminal configuration names the account that stands in for the cashier
                // while the application is offline.
                var terminal = _terminalProvider.Get(IniFile.Terminal);
                _offlineDefaultAccount = _businessAccountProvider.Get(Convert.ToInt32(terminal.OfflineDefaultAccountId));
            }

            // A null result from GetAll becomes an empty list, so the combos are simply empty
            // rather than failing.
            var mutableCashierList = (_businessAccountProvider.GetAll() ?? new List<BusinessAccount>()).Where(b => b.IsOnlineCashier()).ToList();
            _onlineCashiersToClose = mutableCashierList.Select(o => o.Clone()).ToList();

            // Capacity is one more than the cashiers because the "none" placeholder with Id 0 sits
            // at index 0 and is what selection 0 means when building the operation.
            _onlineDestinationCashiers = new List<BusinessAccount>(1 + mutableCashierList.Count){
                new BusinessAccount
                {
                    Id = 0,
                    Name = Language.Translate(10493) // "Nenhum"
                }
            };
            _onlineDestinationCashiers.AddRange(mutableCashierList.Select(o => o.Clone()));

            // MyBuild has to run after both lists exist, because the combo contents and default
            // selections are taken from them.
            MyBuild();

            // A new closing may start from TEF totals; a correction starts from the amounts saved
            // with the session.
            if (_isNew)
            {
                LoadTefPaymentValues();
            }
            else
            {
                LoadCashierClosingValues();
            }
        }

        #endregion Constructors

        #region Methods

        #region Load
        /// <summary>
        /// Builds the header rows (cashier to close, destination, correction reason in correction
        /// mode) and a scrollable table with one row per currency plus card and other-card rows,
        /// then applies the default cashier selection.
        /// </summary>
        private void MyBuild()
        {
            // BEGIN GUI CONSTANTS

            int entrySmallHeight = ViewUtils.scaleHeight(30);
            int entryWidth = ViewUtils.scale(210);
            int dataListWidth = ViewUtils.scale(180);

            // END GUI CONSTANTS

            var cashierClosingTypeHBox = new VBox(false, 25);

            var cashierToCloseLabel = new Label(Language.Translate(41147));
            cashierToCloseLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(cashierToCloseLabel, true, SkinUtilsUI.Font.FontSize.H2);
            _cashierToCloseComboBox = new ComboBoxXD(ConstructCashierToCloseComboboxContent());
            _cashierToCloseComboBox.HeightRequest = entrySmallHeight;
            _cashierToCloseComboBox.WidthRequest = entryWidth;
            _cashierToCloseComboBox.HasEntry = false;
            // Offline the destination combo is disabled and holds only "none", so there is no list
            // to rebuild on change.
            if (!GlobalVars.IsOffline)
            {
                _cashierToCloseComboBox.Changed += OnCashierToCloseComboBoxChanged;
            }

            var cashierToCloseLabelHBox = new HBox(false, spacing: 5);
            cashierToCloseLabelHBox.PackStart(cashierToCloseLabel, false, false, 0);
            cashierToCloseLabelHBox.PackEnd(_cashierToCloseComboBox, false, false, 0);
            cashierClosingTypeHBox.PackStart(cashierToCloseLabelHBox, false, false, 0);

            var destinationCashierLabel = new Label(Language.Translate(41148));
            destinationCashierLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(destinationCashierLabel, true, SkinUtilsUI.Font.FontSize.H2);
            _destinationCashierComboBox = new ComboBoxXD(ConstructDestinationCashierComboboxContent());
            _destinationCashierComboBox.HeightRequest = entrySmallHeight;
            _destinationCashierComboBox.WidthRequest = entryWidth;
            _destinationCashierComboBox.HasEntry = false;
            // Selects the placeholder and, when offline, disables the combo; it runs before the
            // row is packed but after the content exists.
            ManageDestinationCashierConfiguration();

            var destinationCashierLabelHBox = new HBox(false, spacing: 5);
            destinationCashierLabelHBox.PackStart(destinationCashierLabel, false, false, 0);
            destinationCashierLabelHBox.PackEnd(_destinationCashierComboBox, false, false, 0);
            cashierClosingTypeHBox.PackStart(destinationCashierLabelHBox, false, false, 0);

            // The correction reason row exists only when editing a closed session, and validation
            // then requires it.
            if (!_isNew)
            {
                var correctionReasonLabel = new Label(Language.Translate(46947) + ":");
                correctionReasonLabel.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(correctionReasonLabel, true, SkinUtilsUI.Font.FontSize.H2);
                _correctionReasonEntry = new EntryXD();
                _correctionReasonEntry.HeightRequest = entrySmallHeight;
                _correctionReasonEntry.WidthRequest = ViewUtils.scale(210);

                var correctionReasonHBox = new HBox(false, spacing: 5);
                correctionReasonHBox.PackStart(correctionReasonLabel, false, false, 0);
                correctionReasonHBox.PackEnd(_correctionReasonEntry, false, false, 0);
                cashierClosingTypeHBox.PackStart(correctionReasonHBox, false, false, 0);
            }

            cashierClosingTypeHBox.PackStart(new HSeparator(), false, false, 5);

            var valuesTable = new VBox();

            foreach (var currency in GlobalVars.GlobalCurrencyList)
            {
                var currencyLabel = new Label();
                currencyLabel.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(currencyLabel, true, SkinUtilsUI.Font.FontSize.H2);
                currencyLabel.Text = GetCurrencyLabelText(currency);

                // Every currency row gets its own entry and count button; the closure below
                // captures this iteration's currency and entry, so each button writes only to its
                // own row.
                var currencyEntryXD = GetNewEntryDecimal(decimal.Zero, false, -1, true);
                currencyEntryXD.Name = currency.Id.ToString();
                currencyEntryXD.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
                currencyEntryXD.HeightRequest = entrySmallHeight;

                var currencyFormButtonCount = new XDctrButtonWT();
                currencyFormButtonCount.Text = Language.Translate(13567); //CONTAR
                currencyFormButtonCount.CanFocus = true;
                currencyFormButtonCount.Clicked += a =>
                {
                    // The count window works on the cash group in this row's currency with nothing
                    // preloaded; only an OK result copies the counted amount into the entry.
                    var args = new ShowPaymentTypeCountEventArgs(PaymentTypeGroup.Cash, currency, null);
                    var paymentTypeCountView = new XRest.UI_Forms.PaymentTypeCountView(new RalnoRa.ViewModel.PaymentTypeCountViewModel(args));

                    if (paymentTypeCountView.Run() == (int)ResponseType.Ok)
                    {
                        currencyEntryXD.Text = Convert.ToString(args.Amount);
                    }
                };
                currencyFormButtonCount.HeightRequest = entrySmallHeight;

                var cashierValueDataListHBox = new HBox(false, 5);
                cashierValueDataListHBox.PackStart(currencyEntryXD, true, true, 0);
                cashierValueDataListHBox.WidthRequest = dataListWidth;
                // The count button is offered only for currencies that IsKnownCurrency accepts;
                // other currencies are typed by hand.
                if (currency.IsKnownCurrency())
                {
                    cashierValueDataListHBox.PackStart(currencyFormButtonCount, false, false, 0);
                }

                var cashierValueTableHBox = new HBox();
                cashierValueTableHBox.PackStart(currencyLabel, false, false, 20);
                cashierValueTableHBox.PackEnd(cashierValueDataListHBox, false, false, 15);

                valuesTable.PackStart(cashierValueTableHBox, false, false, 15);
                _declaredCurrencyValueEntrysXD.Add(currency, currencyEntryXD);
            }

            var declaredCardLabel = new Label();
            declaredCardLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(declaredCardLabel, true, SkinUtilsUI.Font.FontSize.H2);
            declaredCardLabel.Text = Language.Translate(14191) + ":";

            _declaredCardValuesEntryXD = GetNewEntryDecimal(decimal.Zero, false, -1, true);
            _declaredCardValuesEntryXD.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            // Starting at "0" keeps the field parseable when the user never touches it.
            _declaredCardValuesEntryXD.Text = "0";
            _declaredCardValuesEntryXD.Name = "cardEntryXD";
            _declaredCardValuesEntryXD.HeightRequest = entrySmallHeight;

            var declaredCardFormButtonCount = new XDctrButtonWT();
            declaredCardFormButtonCount.Text = Language.Translate(13567); //CONTAR
            declaredCardFormButtonCount.CanFocus = true;
            // Card and other-card counting share one handler that picks the list and entry by
            // group.
            declaredCardFormButtonCount.Clicked += _ => OnCardOrOthersPaymentCountButtonClicked(PaymentTypeGroup.Card);
            declaredCardFormButtonCount.HeightRequest = entrySmallHeight;

            var cardValueDataListHBox = new HBox(false, 5);
            cardValueDataListHBox.PackStart(_declaredCardValuesEntryXD, true, true, 0);
            cardValueDataListHBox.PackStart(declaredCardFormButtonCount, false, false, 0);

            cardValueDataListHBox.WidthRequest = dataListWidth;
            var cardValueTableHBox = new HBox();
            cardValueTableHBox.PackStart(declaredCardLabel, false, false, 20);
            cardValueTableHBox.PackEnd(cardValueDataListHBox, false, false, 15);
            valuesTable.PackStart(cardValueTableHBox, false, false, 15);

            var othersLabel = new Label();
            othersLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(othersLabel, true, SkinUtilsUI.Font.FontSize.H2);
            othersLabel.Text = Language.Translate(14192) + ":";

            _declaredOtherValuesEntryXD = GetNewEntryDecimal(decimal.Zero, false, -1, true);
            _declaredOtherValuesEntryXD.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            _declaredOtherValuesEntryXD.HeightRequest = entrySmallHeight;
            _declaredOtherValuesEntryXD.Text = "0";
            _declaredOtherValuesEntryXD.Name = "othersEntryXD";

            var othersFormButtonCount = new XDctrButtonWT();
            othersFormButtonCount.Text = Language.Translate(13567); //CONTAR
            othersFormButtonCount.CanFocus = true;
            othersFormButtonCount.Clicked += _ => OnCardOrOthersPaymentCountButtonClicked(PaymentTypeGroup.OtherCards);
            othersFormButtonCount.HeightRequest = entrySmallHeight;

            var othersValueDataListHBox = new HBox(false, 5);
            othersValueDataListHBox.PackStart(_declaredOtherValuesEntryXD, true, true, 0);
            othersValueDataListHBox.PackStart(othersFormButtonCount, false, false, 0);

            othersValueDataListHBox.WidthRequest = dataListWidth;
            var othersValueTableHBox = new HBox();
            othersValueTableHBox.PackStart(othersLabel, false, false, 20);
            othersValueTableHBox.PackEnd(othersValueDataListHBox, false, false, 15);
            valuesTable.PackStart(othersValueTableHBox, false, false, 15);

            FormButtonOK.Text = Language.Translate(10159);
            FormButtonOK.Clicked += OnFormButtonOKClicked;

            SkinBE mySkin = SkinBO.GetInstance().SkinBE;

            Viewport vPortAux = new Viewport();
            WidgetUtil.SetBackgroundColor(vPortAux, mySkin.SkinBox.BackgroundColor);
            vPortAux.ShadowType = ShadowType.EtchedIn;

            vPortAux.Add(valuesTable);

            var scrollWindow = new ScrolledWindow();
            scrollWindow.HscrollbarPolicy = PolicyType.Automatic;
            scrollWindow.ShadowType = ShadowType.None;
            scrollWindow.Add(vPortAux);
            scrollWindow.HeightRequest = ViewUtils.scaleHeight(260);

            var vBox = new VBox(false, 20);
            vBox.PackStart(cashierClosingTypeHBox, false, false, 0);
            vBox.PackStart(scrollWindow, false, false, 0);

            Content.PackStart(vBox, false, false, 15);
            new Drawer(GlobalVars.GlobalEmployeeNumber);

            // Run last, because it may set both combos and disable them.
            ActivateCashierToCloseComboBoxByDefaultCashierConfiguration();
        }

        /// <summary>
        /// Chooses and locks the cashier to close by the first rule that applies: an offline
        /// default account, an explicitly passed cashier, the user or terminal default for a new
        /// closing, or the edited session's cashier for a correction. With none of these the combo
        /// stays free and unselected.
        /// </summary>
        private void ActivateCashierToCloseComboBoxByDefaultCashierConfiguration()
        {
            var defaultBusinessAccountConfig = new RalnoRa.BusinessAccountFlow.Utils.DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration
            };
            var defaultBusinessAccountGetter = new RalnoRa.BusinessAccountFlow.Utils.DefaultBusinessAccountGetter(_businessAccountProvider);
            var defaultCashierAccount = defaultBusinessAccountGetter.GetDefaultBusinessAccount(defaultBusinessAccountConfig);

            // When the default account is an offline one, the first combo item is chosen.
            if (defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _cashierToCloseComboBox.Active = 0;
                _cashierToCloseComboBox.Sensitive = false;
            }
            else if (_cashierToClose != null)
            {
                // FindIndex returns -1 when the id is not in the list, which leaves nothing
                // selected; ValidateFormFields then reports the missing cashier on OK.
                _cashierToCloseComboBox.Active = _onlineCashiersToClose.FindIndex(x => x.Id == _cashierToClose.Id);
                _cashierToCloseComboBox.Sensitive = false;
            }
            else if (defaultCashierAccount != null && _isNew)
            {
                _cashierToCloseComboBox.Active = _onlineCashiersToClose.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _cashierToCloseComboBox.Sensitive = false;
            }
            else if (!_isNew)
            {
                // A correction keeps the session's original cashier and destination, so both
                // combos are locked.
                _cashierToCloseComboBox.Active = _onlineCashiersToClose.FindIndex(x => x.Id == _sessionToEditDeclarations.CashierAccountId);
                _cashierToCloseComboBox.Sensitive = false;
                _destinationCashierComboBox.Sensitive = false;

                var destinationCashierMovement = _businessAccountLedgerProvider.GetDestinationCashierMovement(_sessionToEditDeclarations);
                // With no destination movement the id falls back to 0, which selects the "none"
                // placeholder.
                var destinationMovementCashierId = destinationCashierMovement?.BusinessAccountId ?? 0;
                // The destination is chosen last: a change of cashier handled by
                // OnCashierToCloseComboBoxChanged rebuilds the destination list and resets it to
                // index 0.
                _destinationCashierComboBox.Active = _onlineDestinationCashiers.FindIndex(x => x.Id == destinationMovementCashierId);
            }
        }


        /// <summary>
        /// Fills the entries with the totals saved for the edited session, per payment group,
        /// formatted with two decimals; the count breakdown lists stay empty until a count window
        /// is opened.
        /// </summary>
        private void LoadCashierClosingValues()
        {
            var declarationProvider = new CashierAccountSessionDeclarationProvider();

            // The last argument is 0 for card groups and the currency id for cash rows, as in the
            // currency loop below.
            decimal cardDeclaredValue = declarationProvider.GetTotalDeclaredInSessionByPaymentGroup(_sessionToEditDeclarations.Guid, PaymentTypeGroup.Card, 0);
            decimal otherCardsDeclaredValue = declarationProvider.GetTotalDeclaredInSessionByPaymentGroup(_sessionToEditDeclarations.Guid, PaymentTypeGroup.OtherCards, 0);

            _declaredCardValuesEntryXD.Text = cardDeclaredValue.ToString("0.00");
            _declaredOtherValuesEntryXD.Text = otherCardsDeclaredValue.ToString("0.00");

            foreach (var entry in _declaredCurrencyValueEntrysXD)
            {
                entry.Value.Text = declarationProvider.GetTotalDeclaredInSessionByPaymentGroup(_sessionToEditDeclarations.Guid, PaymentTypeGroup.Cash, entry.Key.Id).ToString("0.00");
            }
        }

        #endregion Load

        #region Events

        /// <summary>
        /// Rebuilds the destination list so that the cashier being closed cannot also be its own
        /// destination. Example: cashiers A(1), B(2), C(3) and B selected give [none, A, C]. The
        /// placeholder is taken from the old list's first item, which every rebuild puts back
        /// first. With Active at -1, ElementAtOrDefault gives null and no cashier is removed.
        /// </summary>
        private void OnCashierToCloseComboBoxChanged(object sender, EventArgs e)
        {
            _onlineDestinationCashiers = _onlineCashiersToClose.Select(o => o.Clone()).Where(o => o.Id != _onlineCashiersToClose.ElementAtOrDefault(_cashierToCloseComboBox.Active)?.Id)
                .Prepend(_onlineDestinationCashiers.First()).ToList();
            _destinationCashierComboBox.ModifyList(ConstructDestinationCashierComboboxContent());
            // The destination is reset to "none" after each cashier change, since the old index
            // may now point at a different cashier.
            _destinationCashierComboBox.Active = 0;
        }

        /// <summary>
        /// Validates the form, then builds, saves and prints the closing; any exception in the save
        /// path is shown and logged, and the dialog stays open.
        /// </summary>
        private void OnFormButtonOKClicked(object sender)
        {
            FunctionResponse formValidationResponse = ValidateFormFields();

            if (formValidationResponse != null && !formValidationResponse.Success)
            {
                // Shows only the first 3 errors
                var qtyErrorsToShow = 3;
                // Only the first three errors are kept, so the message box stays readable.
                formValidationResponse.ErrorList = formValidationResponse.ErrorList.Take(qtyErrorsToShow).ToList();

                MessageDG.ShowExclamation(this, Language.Translate(63), formValidationResponse.GetErrorMessage());
                return;
            }

            // A temporary orders file on disk means pending orders exist; answering No cancels the
            // closing.
            if (File.Exists(Constant.PathXml + "TemporaryOrders.Xml") && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14058)) == MessageDG.MessageResponse.No)
            {
                return; //a pendente tem compras, mas não deseja continuar com o fechamento do caixa
            }

            try
            {
                var cashierToClose = GetSelectedOperationCashier();
                // IsOpenCashier also returns the open session; for a new closing that session is
                // the one closed.
                bool openCashier = new CashierAccountSessionProvider().IsOpenCashier(cashierToClose.Id, out var cashierSession);
                // A correction works on the session passed in, even though the cashier has no open
                // session any more.
                cashierSession = _isNew ? cashierSession : _sessionToEditDeclarations;

                // An open session is required only for a new closing.
                if (!openCashier && _isNew)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46372)); //Não há caixas abertos para pagamentos.
                    return;
                }

                // Rebuilt on every OK so that repeated attempts after an error do not hit
                // duplicate keys.
                _declaredCurrencyValues = new Dictionary<DocumentCurrencyBE, decimal>(_currencyComparer);

                foreach (var entry in _declaredCurrencyValueEntrysXD)
                {
                    _declaredCurrencyValues.Add(entry.Key, entry.Value.Text.StringToDecimal());
                }


                var otherDeclaredValue = _declaredOtherValuesEntryXD.Text.StringToDecimal();
                var cardDeclaredValue = _declaredCardValuesEntryXD.Text.StringToDecimal();

                // The dictionary must be filled before this call, because both builders put its
                // first currency into the operation's initial cash declaration.
                var operation = _isNew ? BuildNewOperation(cashierSession) : BuildExistOperation(cashierSession);
                // The first currency is already declared by the builder, even when zero; the
                // remaining currencies are added only when their amount is not zero. Example:
                // currencies X=100, Y=0, Z=20 give declarations X=100 (from the builder) and Z=20.
                var currenciesDeclarations = _declaredCurrencyValues.Skip(1).Where(d => d.Value != decimal.Zero).Select(d => new CashierAccountSessionDeclaration
                {
                    CashierAccountSessionGuid = cashierSession.Guid,
                    Amount = d.Value,
                    CurrencyId = d.Key.Id,
                    Description = Language.Translate(10163), //Dinheiro
                    PaymentGroupId = (int)PaymentTypeGroup.Cash
                }).ToList();

                operation.SessionClosingDeclaration.CurrencyDeclarations.AddRange(currenciesDeclarations);

                // Each group yields either its per payment type breakdown or one total line, as
                // GetDeclarations decides.
                var cardDeclarations = GetDeclarations(_declaredCardValues, cardDeclaredValue, PaymentTypeGroup.Card);
                var otherCardsDeclarations = GetDeclarations(_declaredOtherValues, otherDeclaredValue, PaymentTypeGroup.OtherCards);
                var cardsDeclarations = cardDeclarations.Concat(otherCardsDeclarations).ToList();

                // The concatenated list holds the same objects that are added below, so setting
                // the session guid here reaches both the card and the other-card lists.
                foreach (var declaration in cardsDeclarations)
                {
                    declaration.CashierAccountSessionGuid = cashierSession.Guid;
                }

                operation.SessionClosingDeclaration.CardDeclarations.AddRange(cardDeclarations);
                operation.SessionClosingDeclaration.OthersDeclarations.AddRange(otherCardsDeclarations);

                var businessAccountFlowOperator = new CashierClosingOperator();
                // The operator may ask for an account password through this UI requester while
                // saving.
                businessAccountFlowOperator.BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester();
                var response = businessAccountFlowOperator.SaveBusinessAccountFlowOperation(operation) as CashierClosingOperationResponse;

                if (response != null && !response.Success)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), response.GetErrorMessage());
                    return;
                }

                if (response.ContainsWarnings)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), response.GetWarningMessage());
                }

                // Printing happens only after a successful save; a print failure is reported
                // inside CashierClosurePrint and does not undo the saved closing.
                CashierClosurePrint(operation, response.PrincipalOperationResult.FirstOrDefault());

                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(10160));
                // The parent is shown again before this dialog is destroyed and disposed.
                _parent?.ShowAll();
                Destroy();
                Dispose();
            }
            catch (Exception ex)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10161));
                Log.Write(Language.Translate(46373) /* Erro ao inserir dados de fechamento do caixa */ + ": " + ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds the closing of an already closed session for a correction: the id, session date
        /// and shift are taken from the saved close movement so the operation refers to it, IsNew
        /// is false, the correction reason is attached and blind close validation is turned off.
        /// </summary>
        private CashierClosingOperation BuildExistOperation(CashierAccountSession currentSession)
        {
            TerminalBE terminalToClose = _terminalProvider.Get(IniFile.Terminal);
            // Index 0 is the "none" placeholder, so it maps to no destination instead of the Id 0
            // dummy account.
            var destinationCashier = _destinationCashierComboBox.Active == 0 ? null : GetSelectedDestinationCashier();
            var closeCashierMovement = _businessAccountLedgerProvider.GetCloseCashierMovement(currentSession);

            return new CashierClosingOperation(currentSession)
            {
                Id = closeCashierMovement.Id,
                ApplicationSessionDate = closeCashierMovement.ApplicationSessionDate,
                Shift = closeCashierMovement.Shift,
                BusinessAccount = GetSelectedOperationCashier(),
                DestinationCashier = destinationCashier,
                Currency = GlobalVars.GlobalActualCurrency,
                PaymentType = GetPaymentType(),
                Terminal = terminalToClose,
                User = SystemSettings.CurrentUser,
                OsDate = DateTime.Now,
                IsNew = false,
                CorrectionReason = _correctionReasonEntry.Text,
                ShouldValidateBlindClose = false,
                SessionClosingDeclaration = new CashierSessionClosingDeclaration
                {
                    CardDeclarations = new List<CashierAccountSessionDeclaration>(),
                    OthersDeclarations = new List<CashierAccountSessionDeclaration>(),
                    CurrencyDeclarations = new List<CashierAccountSessionDeclaration>(1)
                    {
                        new CashierAccountSessionDeclaration
                        {
                            CashierAccountSessionGuid = currentSession.Guid,
                            Amount = _declaredCurrencyValues.First().Value,
                            CurrencyId = _declaredCurrencyValues.First().Key.Id,
                            Description = Language.Translate(10163), //Dinheiro
                            PaymentGroupId = (int)PaymentTypeGroup.Cash
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds a new closing: the id is the next free ledger id and the session date and shift
        /// come from the current configuration held in memory; blind close validation follows the
        /// constructor flag.
        /// </summary>
        private CashierClosingOperation BuildNewOperation(CashierAccountSession currentSession)
        {
            var currentParameters = new XConfigMemoryHelper().Get(IniFile.ConfigID);
            TerminalBE terminalToClose = _terminalProvider.Get(IniFile.Terminal);
            var destinationCashier = _destinationCashierComboBox.Active == 0 ? null : GetSelectedDestinationCashier();

            return new CashierClosingOperation(currentSession)
            {
                Id = (new BusinessAccountLedgerProvider()).GetNextFreeAccountId(),
                ApplicationSessionDate = currentParameters.SessionDate,
                Shift = currentParameters.Shift,
                BusinessAccount = GetSelectedOperationCashier(),
                DestinationCashier = destinationCashier,
                Currency = GlobalVars.GlobalActualCurrency,
                PaymentType = GetPaymentType(),
                Terminal = terminalToClose,
                User = SystemSettings.CurrentUser,
                OsDate = DateTime.Now,
                IsNew = true,
                ShouldValidateBlindClose = _shouldValidateBlindCloseConfig,
                SessionClosingDeclaration = new CashierSessionClosingDeclaration
                {
                    CardDeclarations = new List<CashierAccountSessionDeclaration>(),
                    OthersDeclarations = new List<CashierAccountSessionDeclaration>(),
                    CurrencyDeclarations = new List<CashierAccountSessionDeclaration>(1)
                    {
                        new CashierAccountSessionDeclaration
                        {
                            CashierAccountSessionGuid = currentSession.Guid,
                            Amount = _declaredCurrencyValues.First().Value,
                            CurrencyId = _declaredCurrencyValues.First().Key.Id,
                            Description = Language.Translate(10163), //Dinheiro
                            PaymentGroupId = (int)PaymentTypeGroup.Cash
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Counts the card or other payments of the closing per payment type: the count window
        /// opens with the breakdown entered so far (or, when the declarations of a closed session
        /// are being corrected and none was entered yet, the one saved with it); on OK the group's
        /// entry takes the counted total and the breakdown is kept to be saved per payment type.
        /// </summary>
        private void OnCardOrOthersPaymentCountButtonClicked(PaymentTypeGroup paymentGroup)
        {
            // These are the field lists themselves, not copies, so the Clear and AddRange below
            // update the stored breakdown.
            var declaredValues = paymentGroup == PaymentTypeGroup.Card ? _declaredCardValues : _declaredOtherValues;
            var entry = paymentGroup == PaymentTypeGroup.Card ? _declaredCardValuesEntryXD : _declaredOtherValuesEntryXD;

            List<(int, decimal)> preloaded = declaredValues.Select(v => (v.Key, v.Value)).ToList();
            if (preloaded.Count == 0 && !_isNew && _sessionToEditDeclarations != null)
            {
                preloaded = GetTotalDeclaredByPaymentType()
                    .Where(d => _paymentTypeProvider.Get(d.paymentTypeId)?.Group == (int)paymentGroup)
                    .Select(d => (d.paymentTypeId, d.value)).ToList();
            }

            // An empty preload is passed as null, so the count window opens without any prefilled
            // breakdown.
            var args = new ShowPaymentTypeCountEventArgs(paymentGroup, GlobalVars.GlobalActualCurrency, preloaded.Count > 0 ? preloaded : null);
            var paymentTypeCountView = new XRest.UI_Forms.PaymentTypeCountView(new RalnoRa.ViewModel.PaymentTypeCountViewModel(args));

            // Cancelling leaves both the breakdown and the entry unchanged.
            if (paymentTypeCountView.Run() != (int)ResponseType.Ok)
            {
                return;
            }

            declaredValues.Clear();
            if (args.ListPaymentType != null)
            {
                declaredValues.AddRange(args.ListPaymentType.Select(p => new KeyValuePair<int, decimal>(p.Key.Id, p.Value)));
            }
            entry.Text = args.Amount.ToString("0.00");
        }

        /// <summary>
        /// Turns one group into declarations. When a breakdown exists and its sum equals the typed
        /// total exactly, one declaration per payment type is made with that type's currency,
        /// description and group. Otherwise a single line with the typed total in the current
        /// currency is made. Example: a breakdown of 30 and 20 with the entry at 50 gives two
        /// lines; editing the entry to 60 gives one line of 60.
        /// </summary>
        private List<CashierAccountSessionDeclaration> GetDeclarations(List<KeyValuePair<int, decimal>> declaredValues, decimal totalDeclaredValue, PaymentTypeGroup paymentGroup)
        {
            var declarations = new List<CashierAccountSessionDeclaration>();

            if (declaredValues != null && declaredValues.Count > 0 && declaredValues.Sum(d => d.Value) == totalDeclaredValue)
            {
                foreach (var declaration in declaredValues)
                {
                    // The payment type is looked up by the id stored as the breakdown key.
                    PaymentTypeBE paymentMethod = _paymentTypeProvider.Get(declaration.Key);
                    declarations.Add(new CashierAccountSessionDeclaration
                    {
                        Amount = declaration.Value,
                        CurrencyId = paymentMethod.CurrencyId,
                        Description = paymentMethod.Description,
                        PaymentGroupId = paymentMethod.Group,
                        PaymentTypeId = paymentMethod.Id
                    });
                }
            }
            else
            {
                declarations.Add(new CashierAccountSessionDeclaration
                {
                    Amount = totalDeclaredValue,
                    CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                    Description = paymentGroup == PaymentTypeGroup.Cash ? Language.Translate(10163) : paymentGroup.GetEnumDisplayName(), //Dinheiro
                    PaymentGroupId = (int)paymentGroup
                });
            }

            return declarations;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first: a missing correction reason in
        /// correction mode, no cashier selected, and any non-empty amount entry that
        /// decimal.TryParse rejects under the current culture. An empty entry passes here.
        /// </summary>
        private FunctionResponse ValidateFormFields()
        {
            var functionResponse = new FunctionResponse(true) { CanShowErrorMessage = true };

            if (!_isNew && string.IsNullOrWhiteSpace(_correctionReasonEntry.Text))
            {
                functionResponse.AppendError(Language.Translate(46948));
            }

            if (_cashierToCloseComboBox.Active < 0)
            {
                functionResponse.AppendError(Language.Translate(46374));
            }

            var allTextEntries = new List<(string header, EntryXD entry)>
            {
                (Language.Translate(14191), _declaredCardValuesEntryXD),
                (Language.Translate(14192), _declaredOtherValuesEntryXD)
            };

            foreach (var entry in _declaredCurrencyValueEntrysXD)
            {
                allTextEntries.Add((GetCurrencyLabelText(entry.Key), entry.Value));
            }

            // Each rejected entry is reported by its row header, so the message names the field to
            // fix.
            var entriesWithInvalidValues = allTextEntries.Where(e => !String.IsNullOrEmpty(e.entry.Text) && !decimal.TryParse(e.entry.Text, out decimal result));
            foreach (var entry in entriesWithInvalidValues)
            {
                var entryHeader = entry.header;
                functionResponse.AppendError(Language.Translate(46375, entryHeader)); //Valor incorreto no campo {0}.
            }

            return functionResponse;
        }

        #endregion Events

        #region External Methods
        /// <summary>
        /// Offline the combo holds just the default account, matching index 0 used when it is
        /// selected.
        /// </summary>
        private string[] ConstructCashierToCloseComboboxContent()
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashiersToClose.Select(c => c.Name).ToArray();
            }
            return new string[] { _offlineDefaultAccount.Name };
        }

        private string[] ConstructDestinationCashierComboboxContent()
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineDestinationCashiers.Select(c => c.Name).ToArray();
            }
            return new string[] { Language.Translate(10493) }; //"None"
        }

        /// <summary>
        /// Re-reads the account by id from the provider, so the operation gets current data rather
        /// than the clone shown in the combo. Reached from OK only after validation has rejected a
        /// negative selection.
        /// </summary>
        private BusinessAccount GetSelectedOperationCashier()
        {
            var cashierReferenceToClose = GlobalVars.IsOffline ? _offlineDefaultAccount : _onlineCashiersToClose.ElementAtOrDefault(_cashierToCloseComboBox.Active);
            return _businessAccountProvider.Get(cashierReferenceToClose.Id);
        }

        /// <summary>
        /// Both callers test for index 0 first, so the placeholder is not returned to them.
        /// </summary>
        private BusinessAccount GetSelectedDestinationCashier()
        {
            if (GlobalVars.IsOffline)
            {
                return null;
            }
            return _onlineDestinationCashiers.ElementAtOrDefault(_destinationCashierComboBox.Active);
        }

        private void ManageDestinationCashierConfiguration()
        {
            if (GlobalVars.IsOffline)
            {
                _destinationCashierComboBox.Sensitive = false;
            }
            _destinationCashierComboBox.Active = 0;
        }

        #endregion External Methods
        /// <summary>
        /// Builds the row header from the cash label; with more than one currency the currency
        /// description is added in parentheses before the colon, otherwise only the colon.
        /// </summary>
        private string GetCurrencyLabelText(DocumentCurrencyBE currency)
        {
            var currencyText = new StringBuilder();
            currencyText.Append(Language.Translate(10163));
            if (GlobalVars.GlobalCurrencyList.Count > 1)
            {
                currencyText.Append($" ({currency.Description}):");
            }
            else
            {
                currencyText.Append(":");
            }
            return currencyText.ToString();
        }

        /// <summary>
        /// Picks the first payment type whose mechanism is "NU" in the current currency; null when
        /// none matches.
        /// </summary>
        private PaymentTypeBE GetPaymentType()
        {
            return GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
        }

        private void OnCashierClosureUIDeleted(object sender, DeleteEventArgs args)
        {
            _parent?.ShowAll();
            Destroy();
            Dispose();
            // RetVal true marks the delete event handled, since the window has already been
            // destroyed and disposed above.
            args.RetVal = true;
        }

        /// <summary>
        /// Prints the closing slip with the declared total and the session's opening time, then
        /// creates a Drawer for the current employee; a print error is shown and logged instead of
        /// being thrown.
        /// </summary>
        private void CashierClosurePrint(CashierClosingOperation closingOperation, BusinessAccountLedgerBE closingOperationResult)
        {
            var session = closingOperation.CurrentSession;
            var declaredSessionValue = closingOperation.SessionClosingDeclaration.GetTotalDeclared();
            // EndDate.Value requires the session to carry an end date at this point.
            var openingMovement = _businessAccountLedgerProvider.GetOpeningMovementByDateAccount(session.StartDate, session.EndDate.Value, session.CashierAccountId);
            // The opening time combines the opening movement's session date with the time of day
            // of its creation. Example: session date at midnight plus a creation time of 08:15
            // gives that date at 08:15. Without an opening movement the current time is used.
            var openningTime = openingMovement?.ApplicationSessionDate.AddTicks(openingMovement.CreationDate.TimeOfDay.Ticks) ?? DateTime.Now;

            var title = _isNew ? Language.Translate(20052) /* FECHAMENTO DE CAIXA */ : Language.Translate(46981) /* RETIFICAÇÃO DE FECHAMENTO DE CAIXA */;

            try
            {
                XCPrintSystem.PrintFunctionCAIXAFECHO(closingOperationResult, declaredSessionValue, openningTime.ToString("yyyy-MM-dd HH:mm"), session, title);
                new Drawer(GlobalVars.GlobalEmployeeNumber);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2011));
                Log.Write(Language.Translate(2011) + " (" + ex.Message.ToString() + ")");
            }
        }

        /// <summary>
        /// Preloads a new closing from TEF totals when automatic declaration is enabled: card and
        /// other-card totals each fill their breakdown list and their entry with the sum. Payment
        /// types of other groups are ignored. Example: card types 5 → 100 and 7 → 50 give entry
        /// "150.00" and two breakdown pairs.
        /// </summary>
        private void LoadTefPaymentValues()
        {
            var tefTotalsByPaymentType = GetTefTotalsByPaymentType();
            if (tefTotalsByPaymentType == null || tefTotalsByPaymentType.Count <= 0)
            {
                return;
            }

            var tefCardPaymentsValues = tefTotalsByPaymentType.FindAll(x => _paymentTypeProvider.Get(x.paymentTypeId).Group == (int)PaymentTypeGroup.Card);
            var tefOtherCardPaymentsValues = tefTotalsByPaymentType.FindAll(x => _paymentTypeProvider.Get(x.paymentTypeId).Group == (int)PaymentTypeGroup.OtherCards);

            if (tefCardPaymentsValues != null && tefCardPaymentsValues.Count > 0)
            {
                tefCardPaymentsValues.ForEach(c => _declaredCardValues.Add(new KeyValuePair<int, decimal>(c.paymentTypeId, c.value)));
                _declaredCardValuesEntryXD.Text = tefCardPaymentsValues.Sum(t => t.value).ToString("0.00");
            }
            if (tefOtherCardPaymentsValues != null && tefOtherCardPaymentsValues.Count > 0)
            {
                tefOtherCardPaymentsValues.ForEach(o => _declaredOtherValues.Add(new KeyValuePair<int, decimal>(o.paymentTypeId, o.value)));
                _declaredOtherValuesEntryXD.Text = tefOtherCardPaymentsValues.Sum(t => t.value).ToString("0.00");
            }
        }

        /// <summary>
        /// Returns an empty list when TEF automatic declaration in the cashier is not enabled, so
        /// LoadTefPaymentValues stops early.
        /// </summary>
        private List<(int paymentTypeId, decimal value)> GetTefTotalsByPaymentType()
        {
            if (!TefRequestAutomaticDeclarationInCashier())
            {
                return new List<(int paymentTypeId, decimal value)>();
            }

            var provider = new TefTransactionDetailProvider();
            return provider.GetTefTotalsByPaymentType();
        }

        /// <summary>
        /// Lists the saved declarations of the edited session as (payment type id, amount) pairs,
        /// one per declaration and without merging, in the order the provider returns them.
        /// </summary>
        private List<(int paymentTypeId, decimal value)> GetTotalDeclaredByPaymentType()
        {
            var providerDeclaration = new CashierAccountSessionDeclarationProvider();
            var cashierDeclarations = providerDeclaration.GetAllBySessionGuid(_sessionToEditDeclarations.Guid);

            if (cashierDeclarations != null && cashierDeclarations.Count == 0)
            {
                return new List<(int paymentTypeId, decimal value)>();
            }

            var totalDeclaredByPayment = new List<(int paymentTypeId, decimal value)>();

            foreach (var declaration in cashierDeclarations)
            {
                var value = (declaration.PaymentTypeId, declaration.Amount);
                totalDeclaredByPayment.Add(value);
            }

            return totalDeclaredByPayment;
        }

        /// <summary>
        /// All of these are needed: some TEF must be active, the SiTef configuration must load, and
        /// it must be both active and set to declare automatically in the cashier.
        /// </summary>
        private bool TefRequestAutomaticDeclarationInCashier()
        {
            var configuration = new SiTefConfig();
            var configurationsActive = TefUtils.AnyTefActive && (new ConfigProvider()).Get(configuration);
            return configurationsActive && configuration?.Active == true && configuration.AutomaticDeclarationInCashier;
        }

        #endregion Methods
    }
}
