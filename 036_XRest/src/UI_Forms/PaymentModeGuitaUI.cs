/*
 * Runs a modal two-step payment dialog for a fixed amount. The first OK click validates the
 * nine-digit contact number, creates a checkout through ApiManager, keeps its location as
 * _firstCheckoutId and checks its status. When that status is accepted, the contact entry is
 * locked and the OTP entry is enabled. The second OK click sends the OTP with _firstCheckoutId,
 * checks the status of the location returned for the payment, records the transaction details and
 * closes with Processed set. _isContactEntered chooses the step, while _locationResponse and
 * _transactionDataResponse carry each API reply into the next check, and an on-screen numeric
 * keypad types into whichever entry has focus.
 */
using System;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.Guita;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;

namespace XRest.UI_Forms {
    /// <summary>
    /// The constructor builds and runs the dialog; afterwards Processed and Error tell the caller
    /// how it ended.
    /// </summary>
    public class PaymentModeGuitaUI : CommonFormUI {

        private Gtk.Fixed bkFixed;
        private Gtk.Label lbtitle;
        private Gtk.Label lbtotal;
        private Gtk.Label lbContact;
        private Gtk.Label lbOtp;
        private Gtk.Label lblDescription;
        private XDctrButtonWT btnSave;
        private XDctrButtonWT btnCancel;
        private Gtk.HBox contactBox;
        private Gtk.HBox otpBox;
        private Gtk.VBox leftVbox;
        private EntryXD txtContact;
        private EntryXD txtOtp;
        /// <summary>
        /// Token source returned by ShowWaitingDialog; each path cancels it before showing its own
        /// message, and it is reassigned on each wait.
        /// </summary>
        private CancellationTokenSource ProcessDialog;
        private readonly ApiManager _apiManager = new ApiManager();
        /// <summary>
        /// Reply of the latest status check; it starts non-null and is overwritten by
        /// VerifyPaymentStatusAsync, whose result may be null.
        /// </summary>
        private TransactionDataResponse _transactionDataResponse = new TransactionDataResponse();
        /// <summary>
        /// Reply of the latest checkout or payment request; both steps overwrite it, so after
        /// GeneratePayment it holds the payment location rather than the checkout location.
        /// </summary>
        private LocationResponse _locationResponse;
        /// <summary>
        /// Amount sent with the checkout and also copied into the payment details on success.
        /// </summary>
        private readonly decimal _amount;
        /// <summary>
        /// Location of the checkout from step one, reused as the parent transaction id for the OTP
        /// payment; it is emptied after a failed step one or a completed payment so the next
        /// attempt creates a new checkout.
        /// </summary>
        private string _firstCheckoutId;
        /// <summary>
        /// Chooses which step the OK button runs: false sends the contact number, true sends the
        /// OTP.
        /// </summary>
        private bool _isContactEntered = false;

        /// <summary>
        /// Builds the absolute layout, wires the entries and buttons, and then calls Run(), which
        /// runs the dialog modally, so the caller reads Processed and Error once the dialog has
        /// been destroyed. phoneNumber pre-fills the contact entry, with null treated as empty.
        /// </summary>
        public PaymentModeGuitaUI(Gtk.Window parentForm, int formWidth, int formHeight, string formName,
                string formTitle, decimal total, string coin, string phoneNumber)
                : base(parentForm, formWidth, formHeight, formName, formTitle) {

            Parent = parentForm;
            Modal = true;
            TransientFor = parentForm;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            Decorated = false;
            // The fixed 800x560 size matches the background set on bkFixed and the absolute Put
            // coordinates below.
            SetSizeRequest(800, 560);
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            AllowGrow = false;
            _amount = total;
            bkFixed = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(bkFixed, 800, 560);

            #region Titulo
            // Shows the uppercased translated label followed by the total and currency, e.g. total
            // 25.5 and coin "EUR" give ":25.5 EUR" after the label; decimal.ToString follows the
            // current culture, so the separator can differ.
            lbtotal = new Gtk.Label(Language.Translate(10202).ToUpper() + ":" + total.ToString() + " " + coin);
            SkinUtilsUI.Font.SetLabelFont(lbtotal, true, SkinUtilsUI.Font.FontSize.H2);
            lbtotal.SetSizeRequest(500, 30);

            lbtitle = new Gtk.Label("Pagar com Guita");
            SkinUtilsUI.Font.SetLabelFont(lbtitle, true, SkinUtilsUI.Font.FontSize.H2);
            lbtitle.SetSizeRequest(400, 30);

            lbContact = new Gtk.Label(Language.Translate(45358) + ":");
            SkinUtilsUI.Font.SetLabelFont(lbContact, true, SkinUtilsUI.Font.FontSize.H2);
            lbContact.SetSizeRequest(ViewUtils.scale(50), 45);
            
            lbOtp = new Gtk.Label("Otp:");
            SkinUtilsUI.Font.SetLabelFont(lbOtp, true, SkinUtilsUI.Font.FontSize.H2);
            lbOtp.SetSizeRequest(ViewUtils.scale(50), 45);


            lblDescription = new Gtk.Label("Pague de forma rápida e segura");
            SkinUtilsUI.Font.SetLabelFont(lblDescription, true, SkinUtilsUI.Font.FontSize.H1);
            lblDescription.SetSizeRequest(410, 45);
            SkinUtilsUI.Font.SetLabelFontColor(lblDescription, "white");
            #endregion

            contactBox = new Gtk.HBox();
            contactBox.WidthRequest = 450;

            txtContact = new EntryXD();
            txtContact = GetNewEntryText(phoneNumber ?? string.Empty, -1, 100, true);
            txtContact.FontSize = ViewUtils.scaleHeight(20);
            txtContact.SetSizeRequest(150, 40);

            // Filtering on Changed keeps the contact to at most nine digits, which together with
            // the nine-character minimum in IsInputValid means a valid contact has exactly nine.
            txtContact.Changed += Entry_Changed;

            contactBox.PackStart(lbContact, true, true, 5);
            contactBox.PackStart(txtContact, true, true, 5);
            txtContact.Xalign = 0;

            otpBox = new Gtk.HBox();
            otpBox.WidthRequest = 450;

            txtOtp = new EntryXD();
            txtOtp.FontSize = ViewUtils.scaleHeight(20);
            txtOtp.SetSizeRequest(150, 40);
            txtOtp.SetSizeRequest(150, 40);

            // The same filter applies to the OTP, so it is also limited to nine digits.
            txtOtp.Changed += Entry_Changed;
            // The OTP stays disabled until step one reports an accepted checkout.
            txtOtp.Sensitive = false;

            otpBox.PackStart(lbOtp, true, true, 5);
            otpBox.PackStart(txtOtp, true, true, 5);

            // Homogeneous container that receives the numeric keypad from CreateNumericKeyboard.
            leftVbox = new Gtk.VBox();
            leftVbox.Homogeneous = true;

            btnSave = new XDctrButtonWT(ButtonType.Ok);
            btnSave.HeightRequest = 45;
            btnSave.WidthRequest = 120;
            // One handler serves both steps; _isContactEntered decides which one runs.
            btnSave.Clicked += HandleOkButtonClicked;

            btnCancel = new XDctrButtonWT(ButtonType.Cancel);
            btnCancel.HeightRequest = 45;
            btnCancel.WidthRequest = 120;
            // Cancel reuses the delete handler with null args, so both paths set Error and destroy
            // the dialog.
            btnCancel.Clicked += (obj) => { OnCancelarEvent(this, null); };

            bkFixed.Put(lbtitle, 100, 20);
            bkFixed.Put(lbtotal, 400, 20);
            bkFixed.Put(contactBox, 5, 90);
            bkFixed.Put(otpBox, 5, 150);
            bkFixed.Put(lblDescription, 50, 480);
            bkFixed.Put(leftVbox, 500, 65);
            bkFixed.Put(btnSave, 640, 480);
            bkFixed.Put(btnCancel, 500, 480);

            VBox.Add(bkFixed);

            DeleteEvent += OnCancelarEvent;
            // The keypad is added to leftVbox, already placed at (500, 65), before ShowAll so its
            // buttons are shown with the rest.
            CreateNumericKeyboard();
            ShowAll();
            Run();
        }

        /// <summary>
        /// Keypad handler that writes into the window's focused widget and ignores clicks when
        /// focus is not a Gtk.Entry. The "BackSpace" key removes the last character and does
        /// nothing on empty text; any other key appends its Caracter, after which the entry's
        /// Changed filter drops non-digits, such as the "." key.
        /// </summary>
        protected void onKeyboardClickEvent(object sender, EventArgs args) {
            var button = sender as KeyBoardButton;
            if (button != null) {
                var focusChild = Focus as Gtk.Entry;
                if (focusChild == null) {
                    return;
                }
                var value = button.Caracter;
                var value2 = button.ShiftCaracter;
                if (value == "BackSpace" || value2 == "BackSpace") {
                    if (!string.IsNullOrEmpty(focusChild.Text)) {
                        focusChild.Text = focusChild.Text.Substring(0, focusChild.Text.Length - 1);
                    }
                } else {
                    focusChild.Text += value;
                }
                return;
            }
        }

        /// <summary>
        /// Keeps only digits and truncates to nine, e.g. "91a2-345 678 90" yields the digits
        /// "91234567890" and becomes "912345678". Writing the result back raises Changed again, and
        /// on already filtered text the filter returns the same string.
        /// </summary>
        private void Entry_Changed(object sender, EventArgs e) {
            var entry = sender as Gtk.Entry;
            if (entry != null) {
                string text = new string(entry.Text.Where(Char.IsDigit).ToArray ());

                if (text.Length > 9) {
                    text = text.Substring(0, 9);
                }
                entry.Text = text;
            }
        }

        /// <summary>
        /// Builds the keypad as rows of scaled 75x75 buttons: an empty top row, then 7-8-9, 4-5-6,
        /// 1-2-3 and finally 0, "." and backspace. Each button stores its character in both
        /// Caracter and ShiftCaracter and sends Clicked to onKeyboardClickEvent.
        /// </summary>
        private void CreateNumericKeyboard() {
            string pictureDir = Constant.PathImageKeyboard;

            var vbox_numbutton = new Gtk.VBox();
            var hbox_numbutton1 = new Gtk.HBox();
            var hbox_numbutton2 = new Gtk.HBox();
            var hbox_numbutton3 = new Gtk.HBox();
            var hbox_numbutton4 = new Gtk.HBox();
            var hbox_numbutton5 = new Gtk.HBox();
            
            var key1Button = new KeyBoardButton(30);
            key1Button.ShowLabel = true;
            key1Button.Path1 = pictureDir + "numbutton.png";
            key1Button.Path2 = pictureDir + "numbutton.png";
            key1Button.Caracter = "1";
            key1Button.ShiftCaracter = "1";
            key1Button.SetImage(key1Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key1Button.StateChanged += key1Button.changeImage;
            key1Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton4.PackStart(key1Button, false, false, (uint)ViewUtils.scale(5));
            key1Button.Clicked += onKeyboardClickEvent;

            var key2Button = new KeyBoardButton(30);
            key2Button.ShowLabel = true;
            key2Button.Path1 = pictureDir + "numbutton.png";
            key2Button.Path2 = pictureDir + "numbutton.png";
            key2Button.Caracter = "2";
            key2Button.ShiftCaracter = "2";
            key2Button.SetImage(key2Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key2Button.StateChanged += key2Button.changeImage;
            key2Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton4.PackStart(key2Button, false, false, (uint)ViewUtils.scale(5));
            key2Button.Clicked += onKeyboardClickEvent;

            var key3Button = new KeyBoardButton(30);
            key3Button.ShowLabel = true;
            key3Button.Path1 = pictureDir + "numbutton.png";
            key3Button.Path2 = pictureDir + "numbutton.png";
            key3Button.Caracter = "3";
            key3Button.ShiftCaracter = "3";
            key3Button.SetImage(key3Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key3Button.StateChanged += key3Button.changeImage;
            key3Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton4.PackStart(key3Button, false, false, (uint)ViewUtils.scale(5));
            key3Button.Clicked += onKeyboardClickEvent;

            var key4Button = new KeyBoardButton(30);
            key4Button.ShowLabel = true;
            key4Button.Path1 = pictureDir + "numbutton.png";
            key4Button.Path2 = pictureDir + "numbutton.png";
            key4Button.Caracter = "4";
            key4Button.ShiftCaracter = "4";
            key4Button.SetImage(key4Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key4Button.StateChanged += key4Button.changeImage;
            key4Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton3.PackStart(key4Button, false, false, (uint)ViewUtils.scale(5));
            key4Button.Clicked += onKeyboardClickEvent;

            var key5Button = new KeyBoardButton(30);
            key5Button.ShowLabel = true;
            key5Button.Path1 = pictureDir + "numbutton.png";
            key5Button.Path2 = pictureDir + "numbutton.png";
            key5Button.Caracter = "5";
            key5Button.ShiftCaracter = "5";
            key5Button.SetImage(key5Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key5Button.StateChanged += key5Button.changeImage;
            key5Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton3.PackStart(key5Button, false, false, (uint)ViewUtils.scale(5));
            key5Button.Clicked += onKeyboardClickEvent;

            var key6Button = new KeyBoardButton(30);
            key6Button.ShowLabel = true;
            key6Button.Path1 = pictureDir + "numbutton.png";
            key6Button.Path2 = pictureDir + "numbutton.png";
            key6Button.Caracter = "6";
            key6Button.ShiftCaracter = "6";
            key6Button.SetImage(key6Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key6Button.StateChanged += key6Button.changeImage;
            key6Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton3.PackStart(key6Button, false, false, (uint)ViewUtils.scale(5));
            key6Button.Clicked += onKeyboardClickEvent;

            var key7Button = new KeyBoardButton(30);
            key7Button.ShowLabel = true;
            key7Button.Path1 = pictureDir + "numbutton.png";
            key7Button.Path2 = pictureDir + "numbutton.png";
            key7Button.Caracter = "7";
            key7Button.ShiftCaracter = "7";
            key7Button.SetImage(key7Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key7Button.StateChanged += key7Button.changeImage;
            key7Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton2.PackStart(key7Button, false, false, (uint)ViewUtils.scale(5));
            key7Button.Clicked += onKeyboardClickEvent;

            var key8Button = new KeyBoardButton(30);
            key8Button.ShowLabel = true;
            key8Button.Path1 = pictureDir + "numbutton.png";
            key8Button.Path2 = pictureDir + "numbutton.png";
            key8Button.Caracter = "8";
            key8Button.ShiftCaracter = "8";
            key8Button.SetImage(key8Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key8Button.StateChanged += key8Button.changeImage;
            key8Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton2.PackStart(key8Button, false, false, (uint)ViewUtils.scale(5));
            key8Button.Clicked += onKeyboardClickEvent;

            var key9Button = new KeyBoardButton(30);
            key9Button.ShowLabel = true;
            key9Button.Path1 = pictureDir + "numbutton.png";
            key9Button.Path2 = pictureDir + "numbutton.png";
            key9Button.Caracter = "9";
            key9Button.ShiftCaracter = "9";
            key9Button.SetImage(key9Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key9Button.StateChanged += key9Button.changeImage;
            key9Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton2.PackStart(key9Button, false, false, (uint)ViewUtils.scale(5));
            key9Button.Clicked += onKeyboardClickEvent;

            var key0Button = new KeyBoardButton(30);
            key0Button.ShowLabel = true;
            key0Button.Path1 = pictureDir + "numbutton.png";
            key0Button.Path2 = pictureDir + "numbutton.png";
            key0Button.Caracter = "0";
            key0Button.ShiftCaracter = "0";
            key0Button.SetImage(key0Button.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            key0Button.StateChanged += key0Button.changeImage;
            key0Button.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton1.PackStart(key0Button, false, false, (uint)ViewUtils.scale(5));
            key0Button.Clicked += onKeyboardClickEvent;

            var keyDecimalPointButton = new KeyBoardButton(30);
            keyDecimalPointButton.ShowLabel = true;
            keyDecimalPointButton.Path1 = pictureDir + "numbutton.png";
            keyDecimalPointButton.Path2 = pictureDir + "numbutton.png";
            keyDecimalPointButton.Caracter = ".";
            keyDecimalPointButton.ShiftCaracter = ".";
            keyDecimalPointButton.SetImage(keyDecimalPointButton.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyDecimalPointButton.StateChanged += keyDecimalPointButton.changeImage;
            keyDecimalPointButton.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton1.PackStart(keyDecimalPointButton, false, false, (uint)ViewUtils.scale(5));
            keyDecimalPointButton.Clicked += onKeyboardClickEvent;
          

            // The backspace key shows only its image; its "BackSpace" character is the marker
            // onKeyboardClickEvent checks for.
            var keyBackspaceButton = new KeyBoardButton(30);
            keyBackspaceButton.ShowLabel = false;
            keyBackspaceButton.Path1 = pictureDir + "numbackspace.png";
            keyBackspaceButton.Path2 = pictureDir + "numbackspace.png";
            keyBackspaceButton.Caracter = "BackSpace";
            keyBackspaceButton.ShiftCaracter = "BackSpace";
            keyBackspaceButton.SetImage(keyBackspaceButton.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBackspaceButton.StateChanged += keyBackspaceButton.changeImage;
            keyBackspaceButton.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox_numbutton1.PackStart(keyBackspaceButton, false, false, (uint)ViewUtils.scale(5));
            keyBackspaceButton.Clicked += onKeyboardClickEvent;


            // Rows are packed top to bottom in this order, which places 7-8-9 above 1-2-3;
            // hbox_numbutton5 gets no buttons.
            vbox_numbutton.PackStart(hbox_numbutton5, false, false, (uint)ViewUtils.scale(5));
            vbox_numbutton.PackStart(hbox_numbutton2, false, false, (uint)ViewUtils.scale(5));
            vbox_numbutton.PackStart(hbox_numbutton3, false, false, (uint)ViewUtils.scale(5));
            vbox_numbutton.PackStart(hbox_numbutton4, false, false, (uint)ViewUtils.scale(5));
            vbox_numbutton.PackStart(hbox_numbutton1, false, false, (uint)ViewUtils.scale(5));
            leftVbox.PackStart(vbox_numbutton, false, false, 0);
        }

        /// <summary>
        /// Step one request: creates a checkout only while _firstCheckoutId is empty and records
        /// its location there; with a stored id it makes no call and answers from the current
        /// _locationResponse. Returns whether a location came back; exceptions are logged and
        /// rethrown to ExecuteTransactionProcessAsync.
        /// </summary>
        private async Task<bool> ProcessTransactionAsync(string mobile, decimal amount) {
            try {
                if (string.IsNullOrEmpty(_firstCheckoutId)) {
                    GenerateCheckout generateCheckout = new GenerateCheckout {
                        Mobile = mobile,
                        Amount = amount
                    };
                    _locationResponse = new LocationResponse();
                    _locationResponse = await _apiManager.CreateCheckout(generateCheckout);
                    if (string.IsNullOrEmpty(_firstCheckoutId)) {
                        _firstCheckoutId = _locationResponse.Location;
                    }
                }
                return _locationResponse.Location != null;

            } catch (Exception ex) {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Step two request: sends the OTP with the checkout id as parent and replaces
        /// _locationResponse with the payment reply, whose location is later checked and saved.
        /// Returns whether a location came back.
        /// </summary>
        private async Task<bool> ProcessPaymentAsync(string otp, string parentTransactionId) {
            try {
                GeneratePayment generatePayment = new GeneratePayment {
                    Otp = otp,
                    ParentTransactionId = parentTransactionId
                };
                _locationResponse = new LocationResponse();
                _locationResponse = await _apiManager.GeneratePayment(generatePayment);
                return _locationResponse.Location != null;
            } catch (Exception ex) {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// An empty id returns false without a call. The reply is kept in _transactionDataResponse
        /// for the error messages, and only the exact status "accepted" counts as success; a null
        /// reply gives false.
        /// </summary>
        private async Task<bool> VerifyPaymentStatusAsync(string parentTransactionId) {

            if (string.IsNullOrEmpty(parentTransactionId)) {
                return false;
            }

            try {
                _transactionDataResponse = await _apiManager.GetPaymentStatus(parentTransactionId);
                return _transactionDataResponse?.Status == "accepted";
            } catch (Exception ex) {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Step one flow: validate, create the checkout, then check its status with the returned
        /// location. Only an accepted status unlocks the OTP entry and sets _isContactEntered; a
        /// refused status or a missing location shows a message and clears _firstCheckoutId so the
        /// next click starts a new checkout.
        /// </summary>
        private async Task ExecuteTransactionProcessAsync() {
            try {
                // Started before validation, so every exit path below cancels it, including the
                // invalid-input branch and the catch.
                ProcessDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), true);

                if (IsInputValid()) {
                    bool transactionSuccess = await ProcessTransactionAsync(txtContact.Text, _amount);
                    if (transactionSuccess) {
                        // The status is checked with the checkout location just stored in
                        // _locationResponse.
                        bool paymentStatus = await VerifyPaymentStatusAsync(_locationResponse.Location);
                        // Both the accepted status and a status value in the reply are required
                        // before the contact entry is locked.
                        if (paymentStatus && _transactionDataResponse.Status is not null) {
                            ProcessDialog.Cancel();
                            MessageDispatcher.Show("Operação realizada com sucesso. Por favor, forneça o OTP", Language.Translate(63), MessageButton.OK, MessageImage.Approved);
                            txtContact.Sensitive = false;
                            txtOtp.Sensitive = true;
                            txtOtp.GrabFocus();
                            _isContactEntered = true;
                        } else {

                            ProcessDialog.Cancel();
                            // With a status present, the message joins StatusReason.Description
                            // and StatusReason.Message; otherwise a generic text is shown.
                            ShowErrorMessage(_transactionDataResponse.Status is not null ? $"{_transactionDataResponse.StatusReason.Description}. {_transactionDataResponse.StatusReason.Message}" : "Ocorreu um problema durante o processamento do pagamento. Por favor, revise as informações e tente novamente.");
                            ResetFirstCheckoutId();
                            return;
                        }
                    } else {

                        ProcessDialog.Cancel();
                        ShowErrorMessage("O serviço está temporariamente indisponível. Por favor, tente novamente mais tarde.");
                        ResetFirstCheckoutId();
                        return;
                    }
                } else {

                    // Validation already showed its own message, so only the waiting dialog is
                    // dismissed here.
                    ProcessDialog.Cancel();
                }
            } catch (Exception ex) {
                // Exceptions from the requests end here: they are logged and the waiting dialog is
                // dismissed with no message, and _isContactEntered stays false so the next click
                // repeats step one.
                Log.Write(ex);
                ProcessDialog?.Cancel();
            }
        }

        /// <summary>
        /// Checks in order and stops at the first failure with its own message: internet
        /// connection, a contact of at least nine characters, and a non-empty OTP when the OTP
        /// entry reports IsEnabled. Both steps call it, so the contact must still be valid when the
        /// OTP is sent.
        /// </summary>
        private bool IsInputValid() {
            if (!NetworkUtils.CheckForInternetConnection(true)) {
                ShowErrorMessage("Certifique-se de estar conectado à internet.");
                return false;
            }

            int mobileLength = 9;
            if (string.IsNullOrEmpty(txtContact.Text) || txtContact.Text.Length < mobileLength) {
                ShowErrorMessage($"Verifique o contato. Deve ter pelo menos {mobileLength} caracteres.");
                return false;
            }

            if (txtOtp.IsEnabled && string.IsNullOrEmpty(txtOtp.Text)) {
                ShowErrorMessage("A validação falhou. Por favor, Verifique o campo destacados.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// All warnings share the translated title 63 and the warning image.
        /// </summary>
        private void ShowErrorMessage(string message) {
            MessageDispatcher.Show(message, Language.Translate(63), MessageButton.OK, MessageImage.Warning);
        }

        /// <summary>
        /// Step two: validate, send the OTP against _firstCheckoutId and, when a payment location
        /// comes back, lock the contact and OK button before verifying and saving. A missing
        /// location shows a retry message and leaves the dialog open; exceptions are logged and
        /// rethrown to HandleOkButtonClicked, which re-enables the OK button.
        /// </summary>
        private async Task<bool> ProcessPaymentAndPerformActions() {

            if (!IsInputValid()) {
                return false;
            }
            try {
                txtOtp.Sensitive = true;
                string otp = txtOtp.Text;
                bool paymentProcessed = await ProcessPaymentAsync(otp, _firstCheckoutId);
                if (paymentProcessed) {
                    txtContact.Sensitive = false;
                    btnSave.Sensitive = false;
                    return await SaveDocumentAfterSuccessfulPayment(_locationResponse.Location);
                }

                MessageDispatcher.Show("Desculpe-nos, mas enfrentamos um problema ao processar seu pagamento. Por favor, faça outra tentativa. Agradecemos sua compreensão", Language.Translate(63), MessageButton.OK, MessageImage.Warning);

                return false;

            } catch (Exception ex) {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Set true only through HandlePaymentEvent after the payment status is accepted in step
        /// two.
        /// </summary>
        public bool Processed {
            get;
            private set;
        }
        /// <summary>
        /// Set by cancel, by a refused final status and by an exception during step two.
        /// </summary>
        public bool Error {
            get;
            private set;
        }

        /// <summary>
        /// Handles both the window delete event and the Cancel button; destroying the dialog ends
        /// the modal run started in the constructor.
        /// </summary>
        protected void OnCancelarEvent(object o, Gtk.DeleteEventArgs args) {
            Error = true;
            Processed = false;
            Destroy();
        }

        /// <summary>
        /// async void, so this try/catch is the last place exceptions are handled. Step one
        /// failures were already handled inside ExecuteTransactionProcessAsync; for step two the
        /// catch shows a message, marks Error and re-enables the OK button that
        /// ProcessPaymentAndPerformActions disabled.
        /// </summary>
        private async void HandleOkButtonClicked(object sender) {
            try {
                if (!_isContactEntered) {
                    await ExecuteTransactionProcessAsync();
                } else {
                    
                    await ProcessPaymentAndPerformActions();
                }
            } catch (Exception ex) {
                Log.Write(ex);
                if (_isContactEntered) {
                    ShowErrorMessage("Desculpe-nos, mas enfrentamos um problema ao processar seu pagamento. Por favor, faça outra tentativa. Agradecemos sua compreensão");
                    Error = true;
                    Processed = false;
                    btnSave.Sensitive = true;
                }
                
            }
        }

        /// <summary>
        /// Checks the payment status using the payment location. When accepted, it records the
        /// details, shows the translated approval message 41637 and closes with Processed set;
        /// otherwise it shows the refusal and keeps the dialog open. The finally dismisses the
        /// waiting dialog on every path, including a thrown exception.
        /// </summary>
        private async Task<bool> SaveDocumentAfterSuccessfulPayment(string parentTransactionId) {
            try {
                ProcessDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), true);
                bool statusPayment = await VerifyPaymentStatusAsync(parentTransactionId);
                if (statusPayment) {
                    // Guid.Parse throws FormatException when the location is not a GUID; the
                    // exception passes the finally and reaches HandleOkButtonClicked.
                    FillPaymentDetails(parentTransactionId);
                    HandlePaymentEvent(false, true, 41637, MessageImage.Approved);
                    ResetFirstCheckoutId();
                } else {
                    HandlePaymentEvent(true, false, 46083, MessageImage.Warning);
                }

                return statusPayment;

            } finally {
                ProcessDialog?.Cancel();
            }
        }

        /// <summary>
        /// isError chooses the message: with no status reply a generic warning, otherwise the
        /// StatusReason text, after which the OK button is enabled again; without error the
        /// translated messageId is shown under title 64. The flags are then stored, and the dialog
        /// is destroyed unless this is an unprocessed error; e.g. (true, false), used for a refused
        /// status, keeps it open for another OTP, while (false, true) closes it.
        /// </summary>
        private void HandlePaymentEvent(bool isError, bool isProcessed, int messageId, MessageImage imageType) {
            if (isError) {
                // _transactionDataResponse is null when the last status call returned null.
                if (_transactionDataResponse is null) {
                    MessageDispatcher.Show("Desculpe-nos, mas enfrentamos um problema ao processar seu pagamento. Por favor, faça outra tentativa. Agradecemos sua compreensão", Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                } else                    
                {
                    ShowErrorMessage($"{_transactionDataResponse.StatusReason.Description}. " +
                        _transactionDataResponse.StatusReason.Message);
                    btnSave.Sensitive = true;
                }

            } else
                MessageDispatcher.Show(Language.Translate(messageId), Language.Translate(64), MessageButton.OK, imageType);

            Error = isError;
            Processed = isProcessed;

            if (!isError || isProcessed) {
                Destroy();
            }
        }

        /// <summary>
        /// Makes the next step one create a new checkout, since ProcessTransactionAsync calls the
        /// API only while this id is empty.
        /// </summary>
        public void ResetFirstCheckoutId() {
            _firstCheckoutId = string.Empty;
        }

        /// <summary>
        /// Records the parsed transaction id, the dialog's amount and the Guita flag on
        /// InvoiceHelperGuitaPaymentDetails.
        /// </summary>
        private void FillPaymentDetails(string transactionId) {
            InvoiceHelperGuitaPaymentDetails.TransactionId = Guid.Parse(transactionId);
            InvoiceHelperGuitaPaymentDetails.Amount = _amount;
            InvoiceHelperGuitaPaymentDetails.IsGuitaPayment = true;
        }
    }
}
