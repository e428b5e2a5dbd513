/*
 * Modal dialog that opens a cashier business account, or edits the opening movement of a cashier
 * whose session is already open, and saves the result through CashierOpeningOperator. The
 * constructor loads the accounts through a cloned database context, builds the online cashier
 * lists, builds the widgets, and then preselects a cashier from the accountId argument or from the
 * default business account configuration. In online mode, picking a cashier runs
 * HandleCashierToOpenComboBox, which fills the origin, date, observation and amount fields from
 * the open session's movements or from the account's working capital, and sets the _isNew and
 * _isSessionOpenWithoutOpeningMovement flags. HandleBtConfirm reads those flags and the widgets,
 * builds a CashierOpeningOperation, saves it, prints the resulting movements and closes the
 * dialog. In offline mode a single default account taken from the terminal replaces the lists, and
 * the origin selector is disabled.
 */
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DateUtils = RalnoRa.Business.DateUtils;
using Drawer = RalnoRa.PosDevices.Drawer;
using StringUtils = RalnoRa.Utils.StringUtils;
using Window = Gtk.Window;
using WrapMode = Gtk.WrapMode;
using RalnoRa.PosDevices;

namespace XRest.UI_Dialog
{
    public class CashierOpeningUI : CommonFormUI
    {
        /// <summary>
        /// Window that gets ShowAll again when the dialog closes, either by confirming or by the
        /// delete event.
        /// </summary>
        private Window _parent;
        private EntryXD _amountEntryXD;
        private TextView _observationTextView;
        private EntryXD _dateEntryXD;
        private ComboBoxXD _cashierToOpenComboBox;
        private ComboBoxXD _originCashierComboBox;
        /// <summary>
        /// Source of the cashier-to-open combo, so a combo Active index is also an index into this
        /// list.
        /// </summary>
        private List<BusinessAccount> _onlineCashiersToOpen;
        /// <summary>
        /// Source of the origin combo. Index 0 is a placeholder account with Id 0 that means no
        /// origin. The list is rebuilt on each cashier selection without the selected cashier.
        /// </summary>
        private List<BusinessAccount> _onlineOriginCashiers;
        /// <summary>
        /// Every online cashier account. It is the base from which both combo lists are rebuilt and
        /// is not changed after the constructor.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;
        /// <summary>
        /// Set only when offline, from the terminal's OfflineDefaultAccountId. It stays null
        /// online.
        /// </summary>
        private BusinessAccount _offlineDefaultAccount;

        /// <summary>
        /// Clone of the current database shared by the three providers and by
        /// CashierOpeningOperator, so the reads and the save go through one context.
        /// </summary>
        private readonly DbUniversal _dbContext;
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        private readonly TerminalProvider _terminalProvider;

        /// <summary>
        /// True when the selected cashier has no open session, so the save creates a new opening.
        /// False makes HandleBtConfirm ask for confirmation before overwriting, and blocks sending
        /// an origin cashier.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// True when a session is open but has no opening movement. HandleBtConfirm then skips
        /// copying the existing movement's id and dates into the operation.
        /// </summary>
        private bool _isSessionOpenWithoutOpeningMovement;

        /// <summary>
        /// An accountId above zero locks the combo to that cashier when online. Otherwise the
        /// default account configuration decides the preselection.
        /// </summary>
        public CashierOpeningUI(Window parent, string title, int accountId = 0)
            : base(parent, 475, 550, "OpenCashierUI", title)
        {
            _parent = parent;
            Initialize(FormType.OkCancelForm, true);

            _dbContext = Db.CurrentDatabase.Clone();
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(_dbContext);
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);
            _terminalProvider = new TerminalProvider(_dbContext);

            var businessAccountProvider = new BusinessAccountProvider(_dbContext);

            // Offline mode resolves the single account from the current terminal record.
            // Convert.ToInt32 turns its OfflineDefaultAccountId into the account key.
            if (GlobalVars.IsOffline)
            {
                _offlineDefaultAccount = businessAccountProvider.Get(Convert.ToInt32(_terminalProvider.Get(IniFile.Terminal).OfflineDefaultAccountId));
            }

            // A null result from GetAll is treated as an empty list, so the combos are simply
            // built empty.
            var businessAccounts = businessAccountProvider.GetAll() ?? new List<BusinessAccount>();
            _onlineCashierAccounts = businessAccounts.Where(b => b.IsOnlineCashier()).ToList();
            _onlineCashiersToOpen = new List<BusinessAccount>(_onlineCashierAccounts);
            // The placeholder takes index 0, so origin combo index n maps to
            // _onlineOriginCashiers[n] with no offset.
            _onlineOriginCashiers = new List<BusinessAccount>(1 + _onlineCashierAccounts.Count) {new BusinessAccount {Id = 0, Name = Language.Translate(10493)}};
            _onlineOriginCashiers.AddRange(_onlineCashierAccounts);

            Parent = parent;
            Decorated = false;
            DeleteEvent += CashierOpeningUI_Delete;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;

            // MyBuild has to run after the lists are filled, because both combos are built from
            // them, and before the Changed handler and preselection below use the combos.
            MyBuild();

            if (!GlobalVars.IsOffline)
            {
                // The handler is attached only online. Offline there is one fixed entry, and
                // ManageOfflineCashierToOpenConfiguration loads its data instead.
                _cashierToOpenComboBox.Changed += HandleCashierToOpenComboBox;
            }
            
            if (accountId > 0 && !GlobalVars.IsOffline)
            {
                // Changing Active fires the Changed handler attached above, which loads that
                // cashier's data. An id missing from the list gives FindIndex -1 and leaves
                // nothing selected.
                _cashierToOpenComboBox.Active = _onlineCashiersToOpen.FindIndex(x => x.Id == accountId);
                _cashierToOpenComboBox.Sensitive = false;
            }
            else
            {
                ManageCashierToOpenConfiguration();
            }
        }

        private void MyBuild()
        {
            // Shared label width and row height, scaled to the screen, so all rows line up.
            var defaultWidth = 250.scale();
            var defaultHeight = 30.scaleHeight();
            
            var cashierToOpenLabel = new Label(Language.Translate(41429))
            {
                WidthRequest = defaultWidth,
                HeightRequest = defaultHeight,
                Xalign = 0,
            };
            cashierToOpenLabel.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);

            _cashierToOpenComboBox = new ComboBoxXD(ConstructCashierToOpenComboboxContent())
            {
                HasEntry = false,
                HeightRequest = defaultHeight
            };
            var cashierToOpenHBox = new HBox();
            cashierToOpenHBox.PackStart(cashierToOpenLabel, false, false, 0);
            cashierToOpenHBox.PackEnd(_cashierToOpenComboBox, true, true, 0);

            var originCashierLabel = new Label(Language.Translate(41431))
            {
                WidthRequest = defaultWidth,
                HeightRequest = defaultHeight,
                Xalign = 0,
            };
            originCashierLabel.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);

            _originCashierComboBox = new ComboBoxXD(ConstructOriginCashierComboboxContent())
            {
                HasEntry = false,
                HeightRequest = defaultHeight
            };

            // Selects index 0, which is the placeholder online and the single empty entry offline,
            // and disables the combo offline.
            ManageOriginCashierConfiguration();

            var setOriginCashierHBox = new HBox();
            setOriginCashierHBox.PackStart(originCashierLabel, false, false, 0);
            setOriginCashierHBox.PackEnd(_originCashierComboBox, true, true, 0);

            var dateLabel = new Label(Language.Translate(41947) + ":")
            {
                WidthRequest = defaultWidth,
                HeightRequest = defaultHeight,
                Xalign = 0,
            };
            dateLabel.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);
            // Shows the session date only for reading. It is replaced by the opening movement's
            // date when editing. The save takes its date from the config, not from this field.
            _dateEntryXD = new EntryXD
            {
                HeightRequest = defaultHeight,
                Text = DateUtils.FormatDateTime(Function.GetSessionDateTime()),
                IsEditable = false,
                Sensitive = false
            };
            _dateEntryXD.ModifyFont(FontDescription.FromString("Arial " + 12.scale()));
            var dateHbox = new HBox();
            dateHbox.PackStart(dateLabel, false, false, 0);
            dateHbox.PackEnd(_dateEntryXD, true, true, 0);

            var observationLabel = new Label(Language.Translate(10154) + ":")
            {
                WidthRequest = defaultWidth,
                HeightRequest = defaultHeight,
                Xalign = 0,
            };
            observationLabel.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);
            _observationTextView = this.GetNewEntryTextMultiLine("", -1, -1, 500, true);
            _observationTextView.WrapMode = WrapMode.WordChar;
            _observationTextView.ModifyFont(FontDescription.FromString("Arial " + 12.scale()));
            var viewObservationTextView = new ScrolledWindow();
            viewObservationTextView.Add(_observationTextView);
            var observationHBox = new HBox();
            observationHBox.PackStart(observationLabel, false, false, 0);
            observationHBox.PackEnd(viewObservationTextView, true, true, 0);

            var amountLabel = new Label(Language.Translate(41430))
            {
                WidthRequest = defaultWidth,
                HeightRequest = defaultHeight,
                Xalign = 0
            };
            amountLabel.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);
            var amountHBox = new HBox();
            var amountHBoxEntry = new HBox(false, 5);

            amountHBox.PackStart(amountLabel, false, false, 0);
            // Decimal entry that HandleBtConfirm parses. Its text is overwritten with N2-formatted
            // amounts when a cashier is selected.
            _amountEntryXD = this.GetNewEntryDecimal(0, false);
            _amountEntryXD.HeightRequest = defaultHeight;
            _amountEntryXD.ModifyFont(FontDescription.FromString("Arial " + 14.scale()));
            // The count button exists only for a known currency. It opens PaymentTypeCountView on
            // args and, when the view returns Ok, copies args.Amount into the amount entry.
            if (GlobalVars.GlobalActualCurrency.IsKnownCurrency())
            {
                var knowCurrencyButton = new XDctrButtonWT
                {
                    Text = Language.Translate(13567),
                    CanFocus = true
                };
                knowCurrencyButton.Clicked += xdCtrButtonWt =>
                {
                    var args = new ShowPaymentTypeCountEventArgs(PaymentTypeGroup.Undefined, GlobalVars.GlobalActualCurrency);
                    var paymentTypeCountView = new XRest.UI_Forms.PaymentTypeCountView(new RalnoRa.ViewModel.PaymentTypeCountViewModel(args));
                    if (paymentTypeCountView.Run() == (int)ResponseType.Ok)
                    {
                        // Convert.ToString formats with the current culture. HandleBtConfirm's
                        // parse then handles the decimal separator.
                        _amountEntryXD.Text = Convert.ToString(args.Amount);
                    }
                };
                amountHBoxEntry.PackEnd(knowCurrencyButton, false, false, 0);
            }
            amountHBoxEntry.PackEnd(_amountEntryXD, true, true, 0);
            amountHBox.PackEnd(amountHBoxEntry, true, true, 0);

            // The base form's OK button is relabelled and routed to HandleBtConfirm, which does
            // validation, saving and closing itself.
            FormButtonOK.CanFocus = true;
            FormButtonOK.Text = Language.Translate(10159);
            FormButtonOK.Clicked += HandleBtConfirm;

            // Rows stack in a fixed order. Only the observation row expands, so extra height goes
            // to the text view.
            var contentVertical = new VBox(false, 25);
            contentVertical.PackStart(cashierToOpenHBox, false, false, 0);
            contentVertical.PackStart(setOriginCashierHBox, false, false, 0);
            contentVertical.PackStart(dateHbox, false, false, 0);
            contentVertical.PackStart(observationHBox, true, true, 0);
            contentVertical.PackStart(amountHBox, false, false, 15);
            contentVertical.PackEnd(new HSeparator(), false, false, 0);

            Content.PackStart(contentVertical, true, true, 20);
        }

        /// <summary>
        /// Runs on every change of the cashier combo, including the reset to -1 below, and
        /// refreshes the remaining fields for the chosen cashier.
        /// </summary>
        private void HandleCashierToOpenComboBox(object sender, EventArgs e)
        {
            try
            {
                var businessAccount = GetSelectedAccount(_cashierToOpenComboBox.Active, _onlineCashiersToOpen);
                // Null when Active is -1 or out of range, because ElementAtOrDefault returns the
                // default instead of throwing. This is how the -1 reset re-enters and exits
                // quietly.
                if (businessAccount == null)
                {
                    return;
                }

                // Editing an already open cashier needs the xdpos_operations_editcashieropening
                // permission. Without it the selection is cleared, which also makes
                // HandleBtConfirm reject the save.
                if (_cashierAccountSessionProvider.IsOpenCashier(businessAccount.Id) && !SystemSettings.CurrentUser.CheckActionPermission("xdpos_operations_editcashieropening"))
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46429));
                    _cashierToOpenComboBox.Active = -1;
                    return;
                }

                // The origin list is rebuilt before any origin index is set, because removing the
                // selected cashier shifts the indexes.
                ModifyOriginCashierComboBoxList(businessAccount);

                var openingAndOriginCashierMovement = GetOpeningAndOriginCashierMovement(businessAccount.Id);
                // Null means no open session. The fields take defaults: no origin, the current
                // session date, empty comments and the account's working capital, and the dialog
                // is marked new.
                if (openingAndOriginCashierMovement == null)
                {
                    _originCashierComboBox.Active = 0;
                    _originCashierComboBox.Sensitive = true;
                    _dateEntryXD.Text = DateUtils.FormatDateTime(Function.GetSessionDateTime());
                    _observationTextView.Buffer.Text = string.Empty;
                    _amountEntryXD.Text = businessAccount.WorkingCapital.ToString("N2");
                    _isNew = true;
                    return;
                }

                (var openingMovement, var originCashierMovement) = openingAndOriginCashierMovement.Value;

                if (originCashierMovement != null)
                {
                    // The index is looked up in the just-rebuilt list. An origin account that is
                    // not in it gives -1 and leaves the origin combo unselected.
                    _originCashierComboBox.Active = _onlineOriginCashiers.FindIndex(x => x.Id == originCashierMovement.BusinessAccountId);
                }
                else
                {
                    _originCashierComboBox.Active = 0;
                }

                // An existing opening movement locks the origin and loads that movement's date,
                // comments and amount for editing.
                if (openingMovement != null)
                {
                    _originCashierComboBox.Sensitive = false;
                    _dateEntryXD.Text = DateUtils.FormatDateTime(openingMovement.CompleteApplicationSessionDate);
                    _observationTextView.Buffer.Text = openingMovement.Comments;
                    _amountEntryXD.Text = openingMovement.Amount.ToString("N2");
                    _isNew = false;
                    _isSessionOpenWithoutOpeningMovement = false;
                }
                else
                {
                    // The session is open but has no opening movement, so the amount falls back to
                    // working capital. The flag set here keeps the save from reusing a missing
                    // movement's id.
                    _amountEntryXD.Text = businessAccount.WorkingCapital.ToString("N2");
                    _isNew = false;
                    _isSessionOpenWithoutOpeningMovement = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown. The dialog stays open with whatever fields were already
                // set.
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// Recontroi <see cref="_onlineOriginCashiers"/> e atualiza a combo box de contas origem (origem do capital).
        /// </summary>
        /// <param name="businessAccount">Conta destino (conta destino).</param>
        private void ModifyOriginCashierComboBoxList(BusinessAccount businessAccount)
        {
            // Remove compares with Equals. The selected object is the same instance held in
            // _onlineCashierAccounts, because the to-open list was copied from it, so the match
            // works even by reference.
            _onlineOriginCashiers = new List<BusinessAccount>(1 + _onlineCashierAccounts.Count) {new BusinessAccount {Id = 0, Name = Language.Translate(10493)}};
            _onlineOriginCashiers.AddRange(_onlineCashierAccounts);
            _onlineOriginCashiers.Remove(businessAccount);
            _originCashierComboBox.ModifyList(ConstructOriginCashierComboboxContent());
        }

        /// <summary>
        /// Constroi um array de strings de todos os caixas que podem ser abertos.
        /// </summary>
        /// <returns>Lista com todos os caixas que podem ser abertos.</returns>
        private string[] ConstructCashierToOpenComboboxContent()
        {
            // Offline the combo holds one entry, so index 0 always means _offlineDefaultAccount.
            return GlobalVars.IsOffline ? new[] {_offlineDefaultAccount.Name} : _onlineCashiersToOpen.Select(c => c.Name).ToArray();
        }
        
        /// <summary>
        /// Constroi um array de strings with all accounts that can be chosen to be the difference origin.
        /// </summary>
        /// <returns>Lista com todos he contas que podem ser escolhidas como origem da diferença.</returns>
        private string[] ConstructOriginCashierComboboxContent()
        {
            // Offline the origin combo gets one empty entry. It is disabled, and HandleBtConfirm
            // never sends an origin offline.
            return GlobalVars.IsOffline ? new[] {string.Empty} : _onlineOriginCashiers.Select(c => c.Name).ToArray();
        }

        /// <summary>
        /// Picks the cashier from the user and terminal configuration. When no default is found,
        /// the combo stays unselected and editable.
        /// </summary>
        private void ManageCashierToOpenConfiguration()
        {
            var userConfiguration = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration,
            };
            var defaultCashierAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider())
                                        .GetDefaultBusinessAccount(userConfiguration);

            // An offline default locks index 0 and loads its data directly, since no Changed
            // handler is attached offline.
            if (defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _cashierToOpenComboBox.Active = 0;
                _cashierToOpenComboBox.Sensitive = false;
                ManageOfflineCashierToOpenConfiguration();
            }
            else if (defaultCashierAccount != null)
            {
                // _onlineCashierAccounts has the same order as _onlineCashiersToOpen, so this
                // index is valid for the combo. The change fires the Changed handler, which loads
                // the data.
                _cashierToOpenComboBox.Active = _onlineCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _cashierToOpenComboBox.Sensitive = false;
            }
        }

        /// <summary>
        /// Offline version of the selection handler. It has four cases: open without an opening
        /// movement, open without permission, open and editable, and not open.
        /// </summary>
        private void ManageOfflineCashierToOpenConfiguration()
        {
            try
            {
                var openingAndOriginCashierMovement = GetOpeningAndOriginCashierMovement(_offlineDefaultAccount.Id);

                // An open session whose opening movement is missing only shows an error. _isNew
                // keeps its current value and the fields keep their built defaults.
                if (openingAndOriginCashierMovement != null && openingAndOriginCashierMovement.Value.Item1 == null)
                {
                    MessageDG.ShowError(Language.Translate(65), Language.Translate(46253));
                }
                else if (openingAndOriginCashierMovement != null && !SystemSettings.CurrentUser.CheckActionPermission("xdpos_operations_editcashieropening"))
                {
                    // Without the edit permission the selection is cleared, which makes
                    // HandleBtConfirm refuse to save.
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46429));
                    _cashierToOpenComboBox.Active = -1;
                }
                else if (openingAndOriginCashierMovement != null)
                {
                    // The opening movement is loaded for editing, so confirming will ask before
                    // overwriting it.
                    var openingMovement = openingAndOriginCashierMovement.Value.Item1;
                    _observationTextView.Buffer.Text = openingMovement.Comments;
                    _amountEntryXD.Text = openingMovement.Amount.ToString("N2");
                    _dateEntryXD.Text = DateUtils.FormatDateTime(openingMovement.CompleteApplicationSessionDate);
                    _isNew = false;
                }
                else
                {
                    // No open session: the amount defaults to the account's working capital and
                    // the save creates a new opening.
                    _amountEntryXD.Text = _offlineDefaultAccount.WorkingCapital.ToString("N2");
                    _isNew = true;
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }
        }

        private void ManageOriginCashierConfiguration()
        {
            if (GlobalVars.IsOffline)
            {
                _originCashierComboBox.Sensitive = false;
            }
            
            // Index 0 is the no-origin placeholder online and the empty entry offline.
            _originCashierComboBox.Active = 0;
        }

        private BusinessAccount GetSelectedAccount(int selectedAccountPosition, List<BusinessAccount> accountList)
        {
            // Offline ignores both arguments and always returns the single default account.
            return GlobalVars.IsOffline ? _offlineDefaultAccount : accountList.ElementAtOrDefault(selectedAccountPosition);
        }
        
        /// <summary>
        /// Checks run in order: a selected cashier, a parseable amount, then confirmation when
        /// editing. Only then is the operation built and saved.
        /// </summary>
        private void HandleBtConfirm(object sender)
        {
            // Active is -1 when nothing was chosen or after a permission refusal reset the combo.
            if (_cashierToOpenComboBox.Active < 0)
            {
                MessageDG.ShowError(this, Language.Translate(65), Language.Translate(46228));
                return;
            }
            // Dots become the current culture's decimal separator before parsing. With a comma
            // culture, for example, "12.5" becomes "12,5" and parses as 12.5.
            if (!StringUtils.TryGetDecimal(_amountEntryXD.Text.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out var amountToDecimal))
            {
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(10172));
                return;
            }
            // Editing an existing opening needs an explicit Yes. No leaves the dialog open with
            // nothing saved.
            if (!_isNew && MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(46222)) == MessageDG.MessageResponse.No)
            {
                return;
            }

            try
            {
                var businessAccount = GetSelectedAccount(_cashierToOpenComboBox.Active, _onlineCashiersToOpen);
                // Shift and session date come from the stored config for IniFile.ConfigID.
                var xConfig = new XConfigMemoryHelper().Get(IniFile.ConfigID);
                // A fresh ledger id is taken first. SetUpDestinationOpeningWhenItAlreadyExists
                // replaces it with the existing movement's id when a session is open.
                var openingMovementId = _businessAccountLedgerProvider.GetNextFreeAccountId();

                var cashierOpeningOperation = new CashierOpeningOperation
                {
                    Id = openingMovementId,
                    User = SystemSettings.CurrentUser,
                    Terminal = _terminalProvider.Get(IniFile.Terminal),
                    Shift = xConfig.Shift,
                    Amount = amountToDecimal,
                    ApplicationSessionDate = xConfig.SessionDate,
                    BusinessAccount = businessAccount,
                    Comments = GetComments(),
                    PaymentType = GetPaymentType(),
                    IsNew = _isNew
                };

                // An origin is sent only for a new online opening with a real origin selected.
                // Index 0, the placeholder, is excluded by the > 0 test.
                if (!GlobalVars.IsOffline && _isNew && _originCashierComboBox.Active > 0)
                {
                    cashierOpeningOperation.OriginCashier = _onlineOriginCashiers.ElementAtOrDefault(_originCashierComboBox.Active);
                }
                
                // Skipped when the session has no opening movement, so the operation keeps the
                // fresh id and the config session date.
                if (!_isSessionOpenWithoutOpeningMovement) SetUpDestinationOpeningWhenItAlreadyExists(cashierOpeningOperation);

                var cashierOpeningOperator = new CashierOpeningOperator(_dbContext);
                // Gives the operator a UI requester for business account passwords.
                cashierOpeningOperator.BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester();
                var response = cashierOpeningOperator.SaveBusinessAccountFlowOperation(cashierOpeningOperation);
                // A failed save shows its message and returns, leaving the dialog open for another
                // try.
                if (ShowMessageOnFailure(response))
                {
                    return;
                }
                
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(10160));
                // A transferred movement, when there is one, is printed before the first principal
                // movement.
                if (response.TransferredOperationResult != null)
                {
                    CashierPrint(response.TransferredOperationResult);
                }
                CashierPrint(response.PrincipalOperationResult.FirstOrDefault());
                // On success the parent is shown again, the dialog answers Ok, and it is destroyed
                // and disposed.
                _parent.ShowAll();
                Respond(ResponseType.Ok);
                Destroy();
                Dispose();
            }
            catch (Exception ex)
            {
                // Save errors are logged and shown, and the dialog stays open.
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
            }
            
            
            /// <summary>
            /// Recebe uma <see cref="FunctionResponse"/> e verifica se ocorreu alguma falha.
            /// Caso tenha ocorrido a mensagem da falha é exibida.
            /// </summary>
            /// <param name="possibleFailureResponse">A resposta da base de dados que indica se a operação foi realizada com sucesso ou não.</param>
            /// <returns>Um valor <see cref="bool"/> indicando se a operação foi sucedida ou não.</returns>
            bool ShowMessageOnFailure(FunctionResponse possibleFailureResponse)
            {
                // A null response counts as success. Only an explicit Success of false is treated
                // as a failure.
                if (possibleFailureResponse != null && !possibleFailureResponse.Success)
                {
                    // Falls back to a generic translated message when the response has no error
                    // text.
                    MessageDG.ShowExclamation(this, Language.Translate(63), possibleFailureResponse.GetErrorMessage()
                                                                             ?? Language.Translate(10161));
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// When the cashier has an open session, the operation takes over the existing opening
        /// movement's id, creation date and session date, so the save targets that movement. It is
        /// called for new openings too and returns at once when no session is open.
        /// </summary>
        private void SetUpDestinationOpeningWhenItAlreadyExists(CashierOpeningOperation openingOperation)
        {
            if (!_cashierAccountSessionProvider.IsOpenCashier(openingOperation.BusinessAccount.Id))
            {
                return;
            }

            var openCashierMovement = _businessAccountLedgerProvider.GetOpenCashierMovement(openingOperation.BusinessAccount.Id);
            openingOperation.OsDate = openCashierMovement.CreationDate;
            openingOperation.Id = openCashierMovement.Id;
            openingOperation.ApplicationSessionDate = openCashierMovement.ApplicationSessionDate;
        }

        /// <summary>
        /// Fornece a abertura da conta destino e a origem do capital da caixa selecionada (caso exista).
        /// </summary>
        /// <param name="businessAccountToOpenId">Id da conta destino.</param>
        /// <returns>Tupla destino-origem das movimentações da contas. Caso não exista destino retorna nulo.</returns>
        private (BusinessAccountLedgerBE openingMovement, BusinessAccountLedgerBE originCashierMovement)? GetOpeningAndOriginCashierMovement(int businessAccountToOpenId)
        {
            // Null means no open session. Either element of the returned tuple can still be null,
            // which callers treat as a missing opening or a missing origin.
            if (!_cashierAccountSessionProvider.IsOpenCashier(businessAccountToOpenId))
            {
                return null;
            }

            return (openingMovement: _businessAccountLedgerProvider.GetOpenCashierMovement(businessAccountToOpenId),
                    originCashierMovement: _businessAccountLedgerProvider.GetOriginCashierMovement(businessAccountToOpenId));
        }

        private PaymentTypeBE GetPaymentType()
        {
            // Takes the first payment type with mechanism "NU" in the current currency. The result
            // is null if none matches.
            return GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU")
                                                                        && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
        }
        
        /// <summary>
        /// Retorna o comentário adicionado nas observações do caixa.
        /// </summary>
        private string GetComments()
        {
            // Empty observations are saved as null instead of an empty string.
            return string.IsNullOrEmpty(_observationTextView.Buffer.Text) ? null : _observationTextView.Buffer.Text;
        }

        /// <summary>
        /// Prints the given movement and then constructs a Drawer for the global employee number.
        /// Failures are shown and logged but not rethrown, so a print problem does not undo the
        /// save or stop the dialog closing.
        /// </summary>
        private void CashierPrint(BusinessAccountLedgerBE openingMovement)
        {
            try
            {
                XCPrintSystem.PrintFunctionCAIXA(openingMovement);
                new Drawer(GlobalVars.GlobalEmployeeNumber);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2011));
                Log.Write(Language.Translate(2011)+ " (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Closing by window delete behaves like Cancel. Setting RetVal to true stops GTK's default
        /// delete handling, since Destroy has already run.
        /// </summary>
        private void CashierOpeningUI_Delete(object sender, DeleteEventArgs args)
        {
            _parent?.ShowAll();
            Respond(ResponseType.Cancel);
            Destroy();
            args.RetVal = true;
        }
    }
}
