/*
 * Shows a borderless dialog that locks or unlocks a card key, the mode being fixed by the
 * LockingFunction given to the constructor, which loads the locked cards into _lockedCards and
 * binds btnLock to the matching handler. Key releases in the card entry build BarcodeString, which
 * is copied back into the entry; Enter turns it into a card number through Function.GetCardNumber.
 * A confirmed lock inserts a LockedCardsBE and a confirmed unlock deletes one; both refresh
 * GlobalVars.GlobalListLockedCards, notify terminals and, for integer keys when
 * SolroMex.ClientCountryCode is 55, add or remove CustomersBlacklist rows. Each click then clears
 * the inputs and calls ReloadList.
 */
using System;
using Gdk;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace XRest
{
    public partial class LockCardUI : Gtk.Window
    {

        /// <summary>
        /// Chooses the mode: Lock wires btnLock to ButtonLockClicked and leaves txtObs editable,
        /// while Unlock wires it to ButtonUnlockClicked, disables txtObs and fills it from the
        /// stored description.
        /// </summary>
        public enum LockingFunction
        {
            Lock,
            Unlock,
        }

        private MainWindow _mainWindow;
        private LockingFunction _lockingFunction;
        /// <summary>
        /// Cached copy of all locked cards, read by HandleChanged in Unlock mode to match the typed
        /// key; only the constructor and ReloadList replace it.
        /// </summary>
        private List<LockedCardsBE> _lockedCards;
        /// <summary>
        /// True while txtObs has keyboard focus; BtnCardKeyboardClickHandler uses it to decide
        /// whether the on-screen keyboard edits the observations or the card number.
        /// </summary>
        private bool obsHasFocus = false;
        private bool _leftControlPress = false;
        private Gdk.Key _lastKeyRelese = new Gdk.Key();
        /// <summary>
        /// Text assembled key by key in OnInpupBoxKeyRelese; after each handled key it, not the
        /// entry's own editing, becomes the entry text.
        /// </summary>
        private string BarcodeString = "";
        readonly LockedCardsProvider _lockedCardsProvider;

        public LockCardUI(MainWindow parent, LockingFunction lockingFunction) :
                base(Gtk.WindowType.Toplevel)
        {
            // The provider must exist before GetAll, and Build must run before UIInitialize and
            // the event hookups, since those use the widgets it creates.
            _lockedCardsProvider = new LockedCardsProvider();
            this.Build();
            this.Decorated = false;
            this._mainWindow = parent;
            this._lockingFunction = lockingFunction;
            // Keeps the dialog above the main window; with Decorated false there is no title bar,
            // so btnClose is the way to close it.
            this.TransientFor = _mainWindow;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            _lockedCards = _lockedCardsProvider.GetAll();
            // UIInitialize sets the placeholder text before UIBehavoir attaches HandleChanged, so
            // that text change does not enable btnLock.
            UIInitialize();
            UIBehavoir();
            // Both release handlers run for each key release in the entry: one tracks the Ctrl+J
            // combination, the other builds BarcodeString.
            this.txtCardNumber.KeyReleaseEvent += OnKeyRealise;
            txtCardNumber.KeyReleaseEvent += OnInpupBoxKeyRelese;
            this.txtCardNumber.KeyPressEvent += delegate (object o, KeyPressEventArgs args)
            {
                if (args.Event.Key == Gdk.Key.Control_L)
                {
                    _leftControlPress = true;
                }
            };

            this.ShowAll();
        }

        private void UIBehavoir()
        {
            btnClose.Clicked += ButtonCloseClicked;
            if (_lockingFunction == LockingFunction.Lock)
            {
                btnLock.Clicked += ButtonLockClicked;
            }
            else
            {
                btnLock.Clicked += ButtonUnlockClicked;
            }
            txtCardNumber.Changed += HandleChanged;
            // The pointer entering the card entry counts as leaving txtObs, so the next keyboard
            // button click edits the card number even if txtObs still holds focus.
            txtCardNumber.EnterNotifyEvent += delegate (object a, EnterNotifyEventArgs b)
            {
                obsHasFocus = false;
            };
            txtObs.FocusInEvent += delegate (object a, FocusInEventArgs b)
            {
                obsHasFocus = true;
            };
            txtObs.FocusOutEvent += delegate (object a, FocusOutEventArgs b)
            {
                obsHasFocus = false;
            };
        }

        /// <summary>
        /// Runs on every text change of the card entry, including those made by the key handlers
        /// and by the clearing after a click.
        /// </summary>
        private void HandleChanged(object sender, EventArgs e)
        {
            if (_lockingFunction == LockingFunction.Unlock)
            {
                // SingleOrDefault gives null when no KeyId matches exactly and throws
                // InvalidOperationException if two cached cards share the typed KeyId.
                var lockedCard = _lockedCards.Where(k => k.KeyId.Equals(txtCardNumber.Text)).SingleOrDefault();
                if (lockedCard != null)
                {
                    // In Unlock mode the button is enabled only for a key found in the cache; a
                    // non-matching key just empties txtObs and leaves btnLock as it was.
                    txtObs.Buffer.Text = lockedCard.Description;
                    btnLock.Sensitive = true;
                }
                else
                {
                    txtObs.Buffer.Text = "";
                }
            }
            else
            {
                // In Lock mode any change enables the button; emptiness is checked only on click.
                btnLock.Sensitive = true;
            }
        }

        public void ReloadList()
        {
            // Called after a click clears the entry; that clearing fires HandleChanged, which in
            // Lock mode enables btnLock, so disabling it here has to come afterwards.
            _lockedCards = _lockedCardsProvider.GetAll();

            btnLock.Sensitive = false;
        }

        private void ButtonUnlockClicked(object sender)
        {
            #region Verifications
            // Whitespace-only input is rejected, but the untrimmed text is what gets looked up and
            // stored.
            if (txtCardNumber.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(12272));
                return;
            }
            #endregion

            // The database, not the cached list, decides whether the key is currently locked.
            LockedCardsBE lockedCardsBE = _lockedCardsProvider.Get(txtCardNumber.Text);
            if (lockedCardsBE != null)
            {
                if (MessageDG.ShowQuestionYesNo(this, "", RalnoRa.Utils.Localization.Language.Translate(12273) + " " + lockedCardsBE.KeyId + "?") == MessageDG.MessageResponse.Yes)
                {
                    _lockedCardsProvider.Delete(lockedCardsBE);
                    // The global list is reloaded after the change so other code in this process
                    // sees it, and terminals are then notified.
                    GlobalVars.GlobalListLockedCards = _lockedCardsProvider.GetAll();
                    (new TerminalProvider()).NotifyTerminals_LockedCards();

                    //Codigo para bloqueio/debloqueio cliente
                    int cardId;
                    // The blacklist step runs only when the key parses as an int, e.g. "1234"
                    // gives cardId 1234, while "AB12" skips it.
                    if (SolroMex.ClientCountryCode == 55 && int.TryParse(lockedCardsBE.KeyId, out cardId))
                    {
                        //it's cardId
                        this.RemoveCustomerInBlackList(cardId);

                    }
                }
            }
            else
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(12274));
            }

            // These resets run after any outcome past the blank check, whether or not the user
            // confirmed or the key was found.
            txtCardNumber.Text = "";
            txtObs.Buffer.Text = "";
            BarcodeString = "";
            ReloadList();
        }

        private void ButtonLockClicked(object sender)
        {
            #region Verifications
            if (txtCardNumber.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(12272));
                return;
            }
            #endregion

            LockedCardsBE lockedCardsBE = _lockedCardsProvider.Get(txtCardNumber.Text);
            if (lockedCardsBE != null)
            {
                // A key that is already locked is reported and not inserted a second time.
                MessageDG.ShowExclamation(null, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(12275));
            }
            else
            {
                lockedCardsBE = new LockedCardsBE();

                lockedCardsBE.KeyId = txtCardNumber.Text;
                // The observations text becomes the stored description, later shown by
                // HandleChanged in Unlock mode and passed on as the blacklist reason.
                lockedCardsBE.Description = txtObs.Buffer.Text;
                lockedCardsBE.LockedDate = DateTime.Now;

                if (MessageDG.ShowQuestionYesNo(this, "", RalnoRa.Utils.Localization.Language.Translate(12276) + " " + lockedCardsBE.KeyId + "?") == MessageDG.MessageResponse.Yes)
                {
                    _lockedCardsProvider.Insert(lockedCardsBE);
                    GlobalVars.GlobalListLockedCards = _lockedCardsProvider.GetAll();
                    (new TerminalProvider()).NotifyTerminals_LockedCards();
                    //Codigo para bloqueio/debloqueio cliente
                    int cardId;

                    if (int.TryParse(lockedCardsBE.KeyId, out cardId) && SolroMex.ClientCountryCode == 55)
                    {
                        //it's cardId
                        SaleZoneAreaObjectBE cardAssociatedWithCustomer = SaleZoneAreaObjectBO.GetInstance().DbSelect(cardId);
                        // The card number is looked up as a SaleZoneAreaObject to find its
                        // customer; a missing record, an empty CustomerKeyId or "0" means no
                        // customer is offered for blacklisting.
                        if (cardAssociatedWithCustomer != null && !string.IsNullOrEmpty(cardAssociatedWithCustomer.CustomerKeyId) && cardAssociatedWithCustomer.CustomerKeyId != "0")
                        {
                            // A separate second confirmation; declining it still leaves the card
                            // locked.
                            if (MessageDG.ShowQuestionYesNo(this, "", "Pretende bloquer Cliente " + cardAssociatedWithCustomer.CustomerKeyId + "?") == MessageDG.MessageResponse.Yes)
                            {
                                this.SendCustomerToBlackList(cardAssociatedWithCustomer.CustomerKeyId, cardId, lockedCardsBE.Description);
                            }
                        }


                    }

                }
            }

            txtCardNumber.Text = "";
            txtObs.Buffer.Text = "";
            BarcodeString = "";
            ReloadList();
        }

        private void ButtonCloseClicked(object sender)
        {
            Destroy();
        }

        private void UIInitialize()
        {
            if (_lockingFunction == LockingFunction.Lock)
            {
                this.Title = RalnoRa.Utils.Localization.Language.Translate(12266);
                lblHeader.LabelProp = RalnoRa.Utils.Localization.Language.Translate(12266);
                btnLock.Text = RalnoRa.Utils.Localization.Language.Translate(12269);
            }
            else
            {
                this.Title = RalnoRa.Utils.Localization.Language.Translate(12267);
                lblHeader.LabelProp = RalnoRa.Utils.Localization.Language.Translate(12267);
                txtObs.Sensitive = false;
                btnLock.Text = RalnoRa.Utils.Localization.Language.Translate(12268);
            }
            lblHeader.ModifyFont(Pango.FontDescription.FromString("Bold 12"));
            txtCardNumber.ModifyFont(Pango.FontDescription.FromString("Bold 15"));
            txtCardNumber.Text = RalnoRa.Utils.Localization.Language.Translate(12270);
            txtObs.ModifyFont(Pango.FontDescription.FromString("Bold 20"));

            this.WindowPosition = WindowPosition.CenterAlways;
            this.Decorated = false;

            btnLock.Sensitive = false;

            Fixed fixed1 = new Fixed();
            Gtk.Image ImagePath = GTKViewUtils.GenerateImage(Constant.PathImageControls + "keyboard.png", 40, 40);
            fixed1.Put(ImagePath, 3, 3);

            // The barcode-type button is packed at the end of hbox2, beside the card entry, and
            // opens an on-screen keyboard.
            XDctrButtonWT btnKeyboard = new XDctrButtonWT(ButtonType.Barcode);
            btnKeyboard.Clicked += BtnCardKeyboardClickHandler;
            btnKeyboard.WidthRequest = 40;
            btnKeyboard.HeightRequest = 40;
            hbox2.PackEnd(btnKeyboard);

        }

        private void BtnCardKeyboardClickHandler(object sender)
        {
            if (obsHasFocus)
            {
                // KeyboardWT receives txtObs by reference and edits it directly.
                KeyboardWT keyboard = new KeyboardWT(this, ref txtObs, false, true);
            }
            else
            {
                
                EmployeeKeyboardWT employeeKeyboard = new EmployeeKeyboardWT(Language.Translate(12271), this);
                employeeKeyboard.SetPosition(WindowPosition.CenterAlways);
                // The numeric keyboard hands back a double, written as its string, e.g. 1234
                // becomes "1234"; BarcodeString is not touched on this path.
                employeeKeyboard.OnOKClickedEvent += (double Value) =>
                {
                    txtCardNumber.Text = Value.ToString();
                };
                employeeKeyboard.Modal = true;
            }
        }

        protected void OnKeyRealise(object o, KeyReleaseEventArgs args)
        {
            // Matches J released either right after a Control_L release or while the left Control
            // press flag is set; in both cases the flag is cleared.
            if (_lastKeyRelese == Gdk.Key.Control_L && args.Event.Key == Gdk.Key.j || _leftControlPress && args.Event.Key == Gdk.Key.j)
            {
                _lastKeyRelese = args.Event.Key;
                _leftControlPress = false;
                return;
            }
            _lastKeyRelese = args.Event.Key;
        }

        private void OnInpupBoxKeyRelese(object o, KeyReleaseEventArgs args)
        {
            // Backspace drops the last character, e.g. "123" becomes "12"; with an empty
            // BarcodeString it falls through to the checks below.
            if (args.Event.Key == Gdk.Key.BackSpace && BarcodeString.Length > 0)
            {
                BarcodeString = BarcodeString.Substring(0, BarcodeString.Length - 1);
                txtCardNumber.Text = BarcodeString;
                return;
            }
            if (KeyboardMapper.IsNumber(args.Event.Key) ||
                KeyboardMapper.IsLetter(args.Event.Key) ||
                KeyboardMapper.IsSpecialCharacter(args.Event.KeyValue))
            {
                // KeyValue is mapped to a character and appended, so releasing "1", "2", "3"
                // leaves the entry showing "123".
                BarcodeString += KeyboardMapper.GetCharFromKey(args.Event.KeyValue);
                txtCardNumber.Text = BarcodeString;
                return;
            }
            if (args.Event.Key == Gdk.Key.Return ||
               args.Event.Key == Gdk.Key.KP_Enter)
            {
                // GetCardNumber returns -1 when the text is not accepted; BarcodeString and the
                // raw entry text are then kept.
                int temp = Function.GetCardNumber(BarcodeString);
                if (temp != -1)
                {
                    BarcodeString = "";
                    txtCardNumber.Text = temp.ToString();
                }
                else
                {
                    return;
                }
            }
        }

        protected void OnButton314Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Looks up the blacklist row for the card; ifnull turns a NULL CustomerKeyId into "", so
        /// only a row with a real customer id leads to deleting every row for that card. Returns
        /// true in every case, which the caller ignores.
        /// </summary>
        private bool RemoveCustomerInBlackList(int card)
        {
            string query = "Select ifnull(CustomerKeyId,'') as CustomerKeyId from CustomersBlacklist where SaleZoneAreaObjectId = '" + card + "';";

            DataRow drCustomer = Db.CurrentDatabase.GetDataRow(query);
            if (drCustomer != null && !string.IsNullOrEmpty(drCustomer["CustomerKeyId"].ToString()))
            {

                string command = "delete from CustomersBlacklist where SaleZoneAreaObjectId = '" + card + "';";

                Db.CurrentDatabase.ExecuteCommand(command);

            }

            return true;
        }

        private bool SendCustomerToBlackList(string customerKeyId, int card, string reason)
        {
            try
            {

                // Checks for an existing row for this customer and card pair, so the insert
                // happens at most once per pair.
                string query = "Select ifnull(CustomerKeyId,'') as CustomerKeyId from CustomersBlacklist where CustomerKeyId = '" + EscapeSqlText(customerKeyId) + "' and SaleZoneAreaObjectId = '" + card + "';";

                DataRow drCustomer = Db.CurrentDatabase.GetDataRow(query);
                if (drCustomer == null || string.IsNullOrEmpty(drCustomer["CustomerKeyId"].ToString()))
                {


                    // StartDate and EndDate both get the current time at minute precision in
                    // "yyyy-MM-dd HH:mm" form; text values pass through EscapeSqlText.
                    string command = "Insert into CustomersBlacklist (CustomerKeyId, SaleZoneAreaObjectId, StartDate, EndDate, Reason) Values ('" + EscapeSqlText(customerKeyId) + "'," + card + ",'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "','" + EscapeSqlText(reason) + "');";

                    Db.CurrentDatabase.ExecuteCommand(command);

                }
                return true;
            }
            catch (Exception _exc)
            {
                // Any failure in the lookup or insert is written to the console and reported as
                // false, which ButtonLockClicked does not check.
                Console.Write(_exc);
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, e.g. a'b becomes a''b; null
        /// stays null and concatenates as empty text.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
