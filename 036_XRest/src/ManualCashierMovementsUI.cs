/*
 * Shows a modal GTK dialog that records one manual cashier movement of the type held in _movType.
 * The constructor loads cashier accounts, account headings and account categories from providers,
 * putting a placeholder entry with Id 0 at the front of the extra-cashier, heading and category
 * lists. MyBuild then lays out the rows and selects the default cashier. When the user confirms,
 * HandleBtConfirm validates the input and may run a cash machine transaction. It then builds a
 * CashierManualMovementOperation, saves it through CashierManualMovementOperator, prints the
 * results and clears the form for another entry. In offline mode the cashier list is a single
 * account taken from the terminal's configuration, and the extra-cashier choice is disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gdk;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;
using FontDescription = Pango.FontDescription;
using static RalnoRa.Utils.DocumentCurrencyExtension;
using RalnoRa.PosDevices;
using RalnoRa.Business;

namespace XRest
{
    public class ManualCashierMovementsUI : CommonFormUI
    {
        #region Atributtes
        readonly BusinessAccountProvider _businessAccountProvider = new BusinessAccountProvider();
        readonly TerminalProvider _terminalProvider = new TerminalProvider();
        private Gtk.Window _parent;
        EntryXD _valueEntryXD;
        EntryXD _dateEntryXD;
        TextView _observationTextView;
        ComboBoxXD _currentCashierComboBox;
        ComboBoxXD _extraCashierComboBox;
        ComboBoxXD _accountCategoriesComboBox;
        ComboBoxXD _accountHeadingsComboBox;
        int _movType;
        /// <summary>
        /// Online cashiers in the same order as the current-cashier combo entries, so a combo index
        /// maps straight to an account here. Offline, the combo shows only the offline account, and
        /// GetSelectedAccount ignores this list.
        /// </summary>
        List<BusinessAccount> _onlineCurrentCashierAccounts;
        /// <summary>
        /// Index 0 is always the Id 0 placeholder meaning "no other cashier".
        /// OnCurrentCashierComboBoxChanged rebuilds this list so it stays index-aligned with the
        /// extra-cashier combo.
        /// </summary>
        List<BusinessAccount> _onlineExtraCashierAccounts;
        /// <summary>
        /// Index 0 is the Id 0 placeholder, so reading the combo's Active through
        /// ElementAtOrDefault gives the placeholder rather than null when nothing specific was
        /// chosen.
        /// </summary>
        List<AccountHeadingBE> _accountHeadings;
        List<AccountCategoriesBE> _accountCategories;
        /// <summary>
        /// Set only when the constructor runs offline; every offline branch that reads it depends
        /// on that.
        /// </summary>
        BusinessAccount _offlineDefaultAccount;
        #endregion
        /// <summary>
        /// The base form is sized 650 by 600, and its title joins a translated caption with the
        /// caller's title.
        /// </summary>
        public ManualCashierMovementsUI(Gtk.Window parent, string title, int movtype) : base(parent, 650, 600, nameof(ManualCashierMovementsUI), $"{Language.Translate(39363)} - {title}")
        {
            _movType = movtype;
            _parent = parent;
            if (GlobalVars.IsOffline)
            {
                // Loaded before MyBuild because ConstructCashierComboboxContent reads this
                // account's Name when offline.
                _offlineDefaultAccount = _businessAccountProvider.Get(Convert.ToInt32(_terminalProvider.Get(IniFile.Terminal).OfflineDefaultAccountId));
            }
            // A null result from GetAll is treated as an empty list, and only accounts for which
            // IsOnlineCashier is true are kept.
            _onlineCurrentCashierAccounts = (_businessAccountProvider.GetAll() ?? new List<BusinessAccount>()).Where(b => b.IsOnlineCashier()).ToList();
            // For example, cashiers [A, B] become [placeholder, A, B], so combo index 0 means no
            // origin or destination cashier.
            _onlineExtraCashierAccounts = new[] { new BusinessAccount { Id = 0, Name = Language.Translate(10493) } }.Concat(_onlineCurrentCashierAccounts).ToList();
            _accountHeadings = new[] { new AccountHeadingBE { Id = 0, Name = Language.Translate(10493) } }.Concat(new AccountHeadingProvider().GetAll() ?? new List<AccountHeadingBE>()).ToList();
            _accountCategories = new[] { new AccountCategoriesBE { Id = 0, Name = Language.Translate(10493) } }.Concat(new AccountCategoryProvider().GetAll() ?? new List<AccountCategoriesBE>()).ToList();
            // Runs before MyBuild, which goes on to use FormButtonOK and Content.
            Initialize(FormType.OkCancelForm, true);
            Parent = parent;
            Decorated = false;
            DeleteEvent += ManualCashierMovementsUI_Delete;

            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;

            MyBuild();
        }

        #region MyBuild
        /// <summary>
        /// Builds each form row as an HBox, pairs the rows side by side, and stacks the pairs in a
        /// VBox inside Content. It finishes by selecting the default cashier.
        /// </summary>
        private void MyBuild()
        {
            #region PostOne
            int labelWidth = ViewUtils.scale(120);
            int labelWidth2 = ViewUtils.scale(133);
            int envWidth = ViewUtils.scaleHeight(30);
            Gtk.Label currentCashierLabel = new Gtk.Label(Language.Translate(39850) + ":")
            {
                Xalign = 0,
                WidthRequest = labelWidth,
            };

            SkinUtilsUI.Font.SetLabelFont(currentCashierLabel, true, SkinUtilsUI.Font.FontSize.H2);

            _currentCashierComboBox = new ComboBoxXD(ConstructCashierComboboxContent())
            {
                HasEntry = false,
                HeightRequest = envWidth,
                WidthRequest = ViewUtils.scale(160)
            };
            // The handler is attached only online, because offline the extra-cashier combo holds a
            // single empty entry and is disabled.
            if (!GlobalVars.IsOffline)
            {
                _currentCashierComboBox.Changed += OnCurrentCashierComboBoxChanged;
            }
            Gtk.HBox postOne = new Gtk.HBox();
            postOne.PackStart(currentCashierLabel, false, false, 0);
            postOne.PackEnd(_currentCashierComboBox, false, false, 0);
            // Movement type 2 uses a different caption for the second-cashier label than the other
            // types.
            var extraCashierLabelTranslateId = (_movType == 2) ? 41431 : 41148;
            #endregion
            #region PostTwo
            Gtk.Label cashierCashierLabel = new Gtk.Label(Language.Translate(extraCashierLabelTranslateId))
            {
                Xalign = 0,
                WidthRequest = labelWidth2
            };

            SkinUtilsUI.Font.SetLabelFont(cashierCashierLabel, true, SkinUtilsUI.Font.FontSize.H2);

            _extraCashierComboBox = new ComboBoxXD(ConstructExtraCashierComboboxContent())
            {
                HasEntry = false,
                HeightRequest = envWidth,
                WidthRequest = ViewUtils.scale(160)
            };

            // Must run after _extraCashierComboBox is created, since it sets the combo's Sensitive
            // and Active.
            ManageExtraCashierConfiguration();

            Gtk.HBox postTwo = new Gtk.HBox(false, ViewUtils.scale(30));
            postTwo.PackStart(cashierCashierLabel, false, false, 0);
            postTwo.PackEnd(_extraCashierComboBox, true, true, 0);

            Gtk.HBox postOnePosTwo = new Gtk.HBox(false, ViewUtils.scale(30));
            postOnePosTwo.PackStart(postOne, false, false, 0);
            // The second-cashier row is packed only for type 4. For other types the combo still
            // exists at Active 0, so GetSelectedExtraCashier returns null.
            if (_movType == 4)
            {
                postOnePosTwo.PackEnd(postTwo, true, true, 0);
            }
            #endregion
            #region PostThree
            Gtk.Label accountHeadingLabel = new Gtk.Label(Language.Translate(34308) + ":")
            {
                Xalign = 0,
                WidthRequest = labelWidth,
            };
            SkinUtilsUI.Font.SetLabelFont(accountHeadingLabel, true, SkinUtilsUI.Font.FontSize.H2);

            // Active 0 selects the placeholder heading by default; the category combo below does
            // the same.
            _accountHeadingsComboBox = new ComboBoxXD(_accountHeadings.Select(c => c.Name).ToArray())
            {
                HasEntry = false,
                HeightRequest = envWidth,
                WidthRequest = ViewUtils.scale(160),
                Active = 0,
            };

            Gtk.HBox postThree = new Gtk.HBox();
            postThree.PackStart(accountHeadingLabel, false, false, 0);
            postThree.PackEnd(_accountHeadingsComboBox, false, false, 0);
            #endregion
            #region PostFour
            Gtk.Label accountCategoryLabel = new Gtk.Label(Language.Translate(34309) + ":")
            {
                Xalign = 0,
                WidthRequest = labelWidth2
            };

            SkinUtilsUI.Font.SetLabelFont(accountCategoryLabel, true, SkinUtilsUI.Font.FontSize.H2);

            _accountCategoriesComboBox = new ComboBoxXD(_accountCategories.Select(c => c.Name).ToArray())
            {
                HasEntry = false,
                HeightRequest = envWidth,
                Active = 0,
            };

            Gtk.HBox postFour = new Gtk.HBox(false, ViewUtils.scale(30));
            postFour.PackStart(accountCategoryLabel, false, false, 0);
            postFour.PackEnd(_accountCategoriesComboBox, true, true, 0);

            Gtk.HBox postThreePosFour = new HBox(false, ViewUtils.scale(30));
            postThreePosFour.PackStart(postThree, false, false, 0);
            postThreePosFour.PackEnd(postFour, true, true, 0);

            #endregion
            #region PostSeven
            Gtk.Label dateLabel = new Gtk.Label(Language.Translate(10151) + ":")
            {
                Xalign = 0,
                WidthRequest = labelWidth,
            };

            SkinUtilsUI.Font.SetLabelFont(dateLabel, true, SkinUtilsUI.Font.FontSize.H2);

            // Display only: the saved operation takes its session date from the configuration, not
            // from this text.
            _dateEntryXD = new EntryXD
            {
                Text = DateUtils.FormatDateTime(Function.GetSessionDateTime()),
                HeightRequest = envWidth,
                WidthRequest = ViewUtils.scale(160),
                Sensitive = false,
                IsEditable = false,
            };
            _dateEntryXD.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(12).ToString()));

            Gtk.HBox postSeven = new Gtk.HBox();
            postSeven.PackStart(dateLabel, false, false, 0);
            postSeven.PackEnd(_dateEntryXD, false, false, 0);

            #endregion

            #region PostEight
            Gtk.Label typeLabel = new Gtk.Label(Language.Translate(43752) + ":")
            {
                WidthRequest = labelWidth2,
                Xalign = 0,
            };

            SkinUtilsUI.Font.SetLabelFont(typeLabel, true, SkinUtilsUI.Font.FontSize.H2);

            Gtk.Entry typeEntry = new Gtk.Entry
            {
                HeightRequest = envWidth,
                IsEditable = false,
                Sensitive = false,
            };
            typeEntry.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(12).ToString()));

            // Type 2 shows the alternative caption; every other type keeps this one.
            typeEntry.Text = Language.Translate(10425);
            if (_movType == 2)
            {
                typeEntry.Text = Language.Translate(10424);
            }

            Gtk.HBox postEight = new HBox(false, ViewUtils.scale(30));
            postEight.PackStart(typeLabel, false, false, 0);
            postEight.PackEnd(typeEntry, true, true, 0);

            Gtk.HBox postSevenPosEight = new HBox(false, ViewUtils.scale(30));
            postSevenPosEight.PackStart(postSeven, false, false, 0);
            postSevenPosEight.PackEnd(postEight, true, true, 0);
            #endregion

            #region PostTen
            Gtk.Label observationLabel = new Gtk.Label(Language.Translate(10154) + ":")
            {
                Xalign = 0,
                WidthRequest = labelWidth,
            };

            SkinUtilsUI.Font.SetLabelFont(observationLabel, true, SkinUtilsUI.Font.FontSize.H2);

            _observationTextView = GetNewEntryTextMultiLine("", -1, -1, 500);
            _observationTextView.WrapMode = Gtk.WrapMode.WordChar;
            _observationTextView.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(12).ToString()));

            ScrolledWindow scrolledWindow = new ScrolledWindow();
            scrolledWindow.Add(_observationTextView);

            Gtk.HBox postTen = new Gtk.HBox();
            postTen.PackStart(observationLabel, false, false, 0);
            postTen.PackStart(scrolledWindow);

            #endregion

            #region BottomBox & Entry
            Gtk.Label valueLabel = new Gtk.Label(Language.Translate(10153).ToUpper() + ":")
            {
                Xalign = 1,
                WidthRequest = ViewUtils.scale(425)
            };

            SkinUtilsUI.Font.SetLabelFont(valueLabel, true, SkinUtilsUI.Font.FontSize.H2);

            // The amount entry starts at 0, which HandleBtConfirm rejects until the user changes
            // it.
            _valueEntryXD = GetNewEntryDecimal(0m, false, -1, true);
            _valueEntryXD.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(14).ToString()));
            _valueEntryXD.HeightRequest = envWidth;

            Gtk.HBox bottomBox = new Gtk.HBox();

            // The count button is offered only when the active currency is known.
            if (GlobalVars.GlobalActualCurrency.IsKnownCurrency())
            {
                var countDocumentButton = new XDctrButtonWT()
                {
                    Text = Language.Translate(13567),
                    CanFocus = true
                };
                countDocumentButton.Clicked += delegate
                {
                    // The args object is handed to the view model, and after OK its Amount is read
                    // back from that same object into the value entry.
                    var paymentTypeSessionsAmountArgs = new ShowPaymentTypeCountEventArgs(0, GlobalVars.GlobalActualCurrency);
                    var paymentTypeCountView = new UI_Forms.PaymentTypeCountView(new RalnoRa.ViewModel.PaymentTypeCountViewModel(paymentTypeSessionsAmountArgs));
                    int responseResult = paymentTypeCountView.Run();
                    if (responseResult == (int)ResponseType.Ok)
                        _valueEntryXD.Text = Convert.ToString(paymentTypeSessionsAmountArgs.Amount);
                };
                bottomBox.PackEnd(countDocumentButton, false, false, 5);

            }
            bottomBox.PackEnd(_valueEntryXD, true, true, 5);
            bottomBox.PackEnd(valueLabel, false, false, 0);

            FormButtonOK.CanFocus = true;
            FormButtonOK.Text = Language.Translate(10159);
            // Confirmation is handled by HandleBtConfirm; the dialog stays open after a successful
            // save.
            FormButtonOK.Clicked += HandleBtConfirm;

            Gtk.VBox vbox = new VBox(false, 25);
            vbox.PackStart(postOnePosTwo, false, false, 0);
            vbox.PackStart(postThreePosFour, false, false, 0);
            vbox.PackStart(postSevenPosEight, false, false, 0);
            vbox.PackStart(postTen, true, true, 0);
            vbox.PackStart(bottomBox, false, false, 25);
            vbox.PackStart(new Gtk.HSeparator(), false, false, 0);

            Content.PackStart(vbox, true, true, 20);
            #endregion

            // Runs last, after the Changed handler is attached, so selecting an online default
            // cashier also rebuilds the extra-cashier list without that cashier.
            ActivateCurrentCashierComboBoxByDefaultCashierConfiguration();
        }
        #endregion

        /// <summary>
        /// Gets the default business account for the current user and terminal. An offline default
        /// selects entry 0, the only offline entry. An online default selects its index in
        /// _onlineCurrentCashierAccounts. Either way the combo is locked. With no default, the
        /// combo stays editable.
        /// </summary>
        private void ActivateCurrentCashierComboBoxByDefaultCashierConfiguration()
        {
            DefaultBusinessAccountConfig defaultAccountConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = _terminalProvider.Get(IniFile.Terminal)
            };
            BusinessAccount defaultCashierAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider()).GetDefaultBusinessAccount(defaultAccountConfig);
            if (defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _currentCashierComboBox.Active = 0;
                _currentCashierComboBox.Sensitive = false;
            }
            else if (defaultCashierAccount != null)
            {
                // If the default's Id is not among the online cashiers, FindIndex yields -1 and
                // nothing is selected, which HandleBtConfirm then rejects.
                _currentCashierComboBox.Active = _onlineCurrentCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _currentCashierComboBox.Sensitive = false;
            }
        }

        /// <summary>
        /// Offline the extra-cashier combo is disabled. In both modes entry 0 is selected: the
        /// placeholder online, the empty string offline.
        /// </summary>
        private void ManageExtraCashierConfiguration()
        {
            if (GlobalVars.IsOffline)
            {
                _extraCashierComboBox.Sensitive = false;
            }
            _extraCashierComboBox.Active = 0;
        }

        /// <summary>
        /// Rebuilds the extra-cashier choices as the placeholder followed by clones of every online
        /// cashier except the selected one. For example, [A, B, C] with B chosen (Active 1) gives
        /// [placeholder, A, C]. If Active is -1, ElementAtOrDefault yields null, so no account is
        /// excluded. The extra combo is then reset to the placeholder.
        /// </summary>
        private void OnCurrentCashierComboBoxChanged(object sender, EventArgs e)
        {
            _onlineExtraCashierAccounts = new[] {
                _onlineExtraCashierAccounts.First()
            }.Concat(_onlineCurrentCashierAccounts.Select(o => o.Clone())
            .Where(o => o.Id != _onlineCurrentCashierAccounts.ElementAtOrDefault(_currentCashierComboBox.Active)?.Id))
            .ToList();
            _extraCashierComboBox.ModifyList(ConstructExtraCashierComboboxContent());
            _extraCashierComboBox.Active = 0;
        }

        /// <summary>
        /// Offline, the list has the single offline account; online, it lists cashier names in
        /// _onlineCurrentCashierAccounts order.
        /// </summary>
        private string[] ConstructCashierComboboxContent()
        {
            return GlobalVars.IsOffline
            ? new[] { _offlineDefaultAccount.Name }
            : _onlineCurrentCashierAccounts.Select(c => c.Name).ToArray();
        }

        private string[] ConstructExtraCashierComboboxContent()
        {
            return GlobalVars.IsOffline
            ? new[] { string.Empty }
            : _onlineExtraCashierAccounts.Select(c => c.Name).ToArray();
        }

        /// <summary>
        /// Offline, the index and list are ignored and the offline default account is returned;
        /// online, an out-of-range index yields null.
        /// </summary>
        private BusinessAccount GetSelectedAccount(int selectedAccount, List<BusinessAccount> accountList)
        {
            return GlobalVars.IsOffline
            ? _offlineDefaultAccount
            : accountList.ElementAtOrDefault(selectedAccount);
        }

        /// <summary>
        /// Checks run in order: a cashier is selected, the amount parses and is non-zero, then the
        /// cash machine step succeeds. Only then is the movement built and saved. Any exception
        /// while saving or printing is logged and shown, and the form is left unchanged.
        /// </summary>
        private void HandleBtConfirm(object sender)
        {
            if (_currentCashierComboBox.Active < 0)
            {
                MessageDG.ShowError(this, Language.Translate(65), Language.Translate(46229));
                return;
            }
            // Dots are replaced with the current culture's decimal separator, so "12.50" becomes
            // "12,50" under a comma culture before parsing. A parse failure or a zero amount stops
            // here; negative amounts pass.
            if (!StringUtils.TryGetDecimal(_valueEntryXD.Text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out decimal amount) || amount == 0)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(10172));
                return;
            }
            // If the cash machine transaction does not complete, nothing is saved.
            if (!CallCashMachine(amount))
                return;

            try
            {
                BusinessAccount selectedCashierAccount = GetSelectedAccount(_currentCashierComboBox.Active, _onlineCurrentCashierAccounts);
                BusinessAccount selectedExtraCashierAccount = GetSelectedExtraCashier();
                // The session initiator is chosen by the selected cashier's CashierControl value.
                var sessionIniciator = new CashierSessionInitiatorFactory(new CashierOpeningRequester(), null).Create(selectedCashierAccount.CashierControl);
                // A cloned connection is shared by the operator, the configuration lookup and the
                // ledger id provider, so all of them use the same connection.
                var databaseConnection = Db.CurrentDatabase.Clone();
                var businessAccountFlowOperator = new CashierManualMovementOperator(sessionIniciator, databaseConnection)
                {
                    BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester(),
                };
                XConfigBE config = new XConfigMemoryHelper(databaseConnection).Get(IniFile.ConfigID);
                // The movement type passed to the dialog is cast straight to CashierMovementType.
                // Heading and category come from the placeholder-led lists, so index 0 gives the
                // placeholder.
                CashierManualMovementOperation manualMovementOperation = new CashierManualMovementOperation((CashierMovementType)_movType)
                {
                    Id = new BusinessAccountLedgerProvider(databaseConnection).GetNextFreeAccountId(),
                    BusinessAccount = selectedCashierAccount,
                    User = SystemSettings.CurrentUser,
                    Terminal = _terminalProvider.Get(IniFile.Terminal),
                    Shift = config.Shift,
                    Amount = amount,
                    ApplicationSessionDate = config.SessionDate,
                    PaymentType = GetPaymentType(),
                    AccountHeading = _accountHeadings.ElementAtOrDefault(_accountHeadingsComboBox.Active),
                    AccountCategory = _accountCategories.ElementAtOrDefault(_accountCategoriesComboBox.Active),
                    Comments = GetComments(),
                    OriginOrDestinationCashier = selectedExtraCashierAccount,
                };

                BusinessAccountFlowResponse response = businessAccountFlowOperator.SaveBusinessAccountFlowOperation(manualMovementOperation);
                // Only a non-null unsuccessful response stops here; when GetErrorMessage returns
                // null, a generic translated message is shown.
                if (response != null && !response.Success)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), response.GetErrorMessage() ?? Language.Translate(10161));
                    return;
                }

                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(10160));
                CashierPrint(response.PrincipalOperationResult.FirstOrDefault());
                // A second receipt, for the transferred side, is printed only for type 4 when
                // another cashier was chosen.
                if (_movType == 4 && selectedExtraCashierAccount != null)
                {
                    CashierPrint(response.TransferredOperationResult);
                }
                if (_parent != null)
                {
                    _parent.ShowAll();
                }
                // Clears amount, comment, heading and category, and refreshes the date; the
                // cashier selections are kept.
                RefreshForm();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }
        }

        private RalnoRa.Entities.BusinessAccount GetSelectedExtraCashier()
        {
            // Offline, or with the placeholder at index 0 selected, there is no origin or
            // destination cashier and null is returned.
            return (GlobalVars.IsOffline || _extraCashierComboBox.Active == 0) ? null : _onlineExtraCashierAccounts.ElementAtOrDefault(_extraCashierComboBox.Active);
        }

        private string GetComments()
        {
            // An empty comment is stored as null rather than an empty string.
            return !string.IsNullOrEmpty(_observationTextView.Buffer.Text) ? _observationTextView.Buffer.Text : null;
        }

        private PaymentTypeBE GetPaymentType()
        {
            // Picks the first payment type whose mechanism is "NU" and whose currency matches the
            // active currency; returns null if none matches.
            return GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
        }

        private void RefreshForm()
        {
            _accountCategoriesComboBox.Active = 0;
            _accountHeadingsComboBox.Active = 0;
            _dateEntryXD.Text = DateUtils.FormatDateTime(Function.GetSessionDateTime());
            _observationTextView.Buffer.Text = string.Empty;
            _valueEntryXD.Text = string.Empty;
        }

        /// <summary>
        /// Shows the parent again, destroys this dialog, and sets RetVal to true so GTK's default
        /// delete handling does not run.
        /// </summary>
        private void ManualCashierMovementsUI_Delete(object sender, DeleteEventArgs e)
        {
            if (_parent != null)
            {
                _parent.ShowAll();
            }
            Destroy();
            e.RetVal = true;
        }

        /// <summary>
        /// The ledger entry is printed first and the Drawer is created afterwards, so a print
        /// exception skips the Drawer step. Failures are logged and reported, not rethrown, so a
        /// saved movement is never reported as failed because of printing.
        /// </summary>
        private void CashierPrint(BusinessAccountLedgerBE manualMovementOperation)
        {
            try
            {
                XCPrintSystem.PrintFunctionCAIXA(manualMovementOperation);

                new Drawer(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2011));
                Log.Write(Language.Translate(2011) + " (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Returns true, letting the save go ahead, when no cash machine is configured or the
        /// amount is not positive. Otherwise it runs a Sale when the movement's balance type is
        /// Sale and a Payment for any other type. The result of WaitForCompletion decides whether
        /// HandleBtConfirm continues.
        /// </summary>
        private bool CallCashMachine(decimal amount)
        {
            if (!RalnoRa.Business.CashMachine.HasConfiguredMachine || amount <= 0)
                return true;

            var cashMachineTransactionManager = new RalnoRa.Business.CashMachineTransactionManager();
            var moviment = (CashierMovementType)_movType;
            if (moviment.GetCorrespondingBalanceType() == BalanceTypes.Sale)
                cashMachineTransactionManager.Sale(amount);
            else
                cashMachineTransactionManager.Payment(amount);

            return cashMachineTransactionManager.WaitForCompletion();
        }
    }
}
