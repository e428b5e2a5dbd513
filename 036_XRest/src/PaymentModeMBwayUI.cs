/*
 * Collects a phone number on a touch dialog and sends an MB WAY payment request for a document
 * total through SIBSPaymentManager, reporting whether it succeeded. PaymentModeMBwayUIShow parks
 * the caller's phone in the static InvoiceHelperMbwayPaymentDetails, and the constructor builds
 * the dialog and enters its run loop, where that phone is read back as a prefill. The OK button
 * starts ExecutePayment, which runs a four-minute countdown beside the SIBS call and shares one
 * CancellationTokenSource with it and with the Cancel button. Typing and on-screen keys both pass
 * through Entry_Changed, which keeps the contact to at most nine digits, and a successful payment
 * writes its details back to InvoiceHelperMbwayPaymentDetails.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities.SIBS;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PaymentModeMBwayUI : CommonFormUI
    {
        /// <summary>
        /// Set true only when the SIBS call returns OK; Error is set true on any other returned
        /// status, and both stay false when the call throws.
        /// </summary>
        public bool Processed { get; private set; }

        public bool Error { get; private set; }

        private XDctrButtonWT _btOk;

        private XDctrButtonWT _btCancel;

        private EntryXD _entryContact;

        private EntryXD _entryCountry;

        private Gtk.Label _lbTimeRemainder;

        private Gtk.Label _lbTimerPayment;

        private Gtk.Label _lbProcessing;

        private CancellationTokenSource _cancellationTokenSource;

        private readonly SIBSPaymentManager _sibsManager;

        private readonly decimal _amount;

        private readonly string _documentCurrency;

        private readonly string _documentIdentifier;

        /// <summary>
        /// Returns true only when a payment completed with status OK. The constructor ends in the
        /// dialog's Run(), so both flags are read after the dialog has closed.
        /// </summary>
        public static bool PaymentModeMBwayUIShow(string customerPhone, decimal documentTotal, string documentCurrency, string documentIdentifier)
        {
            // Null becomes empty, so BuildAndRunUI always finds a non-null value here and clears
            // it after building the prefill.
            InvoiceHelperMbwayPaymentDetails.PhoneNumber = (customerPhone ?? string.Empty);

            PaymentModeMBwayUI paymentModeMBwayUI = new PaymentModeMBwayUI(WidgetUtil.GetActiveWindow(), 800, 600, string.Empty, string.Empty, documentTotal, documentIdentifier, documentCurrency);

            return paymentModeMBwayUI.Processed && !paymentModeMBwayUI.Error;
        }

        private PaymentModeMBwayUI(Gtk.Window parentForm, int formWidth, int formHeight, string formName, string formTitle, decimal documentTotal, string documentIdentifier, string documentCurrency) : base(parentForm, formWidth, formHeight, formName, formTitle)
        {
            _sibsManager = new SIBSPaymentManager();
            _documentCurrency = documentCurrency;
            _documentIdentifier = documentIdentifier;
            _amount = documentTotal;

            BuildAndRunUI(parentForm, _amount, _documentCurrency);
        }

        /// <summary>
        /// Drives the remaining-time label until the shared token is cancelled, showing the
        /// processing text and countdown labels first; any exception is logged rather than
        /// rethrown.
        /// </summary>
        private async Task DisplayCountDown(CancellationTokenSource cts)
        {
            DateTime startTime = DateTime.UtcNow;

            try
            {
                // Shows the full window, 4:00, before the first tick.
                _lbTimerPayment.Text = TimeSpan.FromMinutes((double)4).ToString("m\\:ss");

                UpdateCountDownInformationControl(paymentInExecution: true);

                DisplayCountDownControls(visible: true);

                // Ends once the token is cancelled, either when ExecutePayment finishes or when
                // Cancel is pressed; the check happens only once per second.
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(1000);

                    Application.Invoke(delegate
                    {
                        try
                        {
                            // Remaining time is derived from the start time rather than
                            // decremented, so loop delays do not accumulate: 61.3 s after start
                            // gives 4:00 minus 1:01.3, shown as 2:58. The update runs through
                            // Application.Invoke on the GTK main thread.
                            _lbTimerPayment.Text = (TimeSpan.FromMinutes((double)4) - DateTime.UtcNow.Subtract(startTime)).ToString("m\\:ss");
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Cancels and disposes only a source that has not already been cancelled, so calling it
        /// twice on the same source cancels once.
        /// </summary>
        private void DisposeCancellationToken(CancellationTokenSource cancelToken)
        {
            if (cancelToken != null && !cancelToken.IsCancellationRequested)
            {
                cancelToken.Cancel();
                cancelToken.Dispose();
            }
        }

        /// <summary>
        /// Rewrites the contact entry to its first nine digits and drops everything else, e.g. '91
        /// 234-567 890' becomes '912345678'. The result passes its own filter unchanged, so any
        /// Changed raised by the assignment leaves the text as is.
        /// </summary>
        private void Entry_Changed(object sender, EventArgs e)
        {
            string text = _entryContact.Text;

            string text2 = "";

            string text3 = text;
            
            foreach (char c in text3)
            {
                if (char.IsDigit(c))
                {
                    text2 += c.ToString();
                }
            }

            if (text2.Length > 9)
            {
                text2 = text2.Substring(0, 9);
            }

            _entryContact.Text = text2;
        }

        private void OnBtOkClicked(object sender)
        {
            // Requires exactly nine digits: Entry_Changed caps the length at nine, so the length
            // check rejects anything shorter.
            if (_entryContact.Text == string.Empty || _entryCountry.Text == string.Empty || _entryContact.Text.Length < 9)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(113));

                return;
            }

            // The click handler returns while the payment runs; ExecutePayment reports its result
            // through OnExecutePaymentCompleted.
            ExecutePayment();
        }

        /// <summary>
        /// Locks the form, runs the countdown and the SIBS request on one token, records the
        /// outcome in the flags and static details, then hands the status to the GTK thread.
        /// </summary>
        private async Task ExecutePayment()
        {
            // Stays Error if the SIBS call throws, so the completion handler then shows the
            // generic error message.
            EnumSIBSTransactionStatus enumSIBSTransactionStatus = EnumSIBSTransactionStatus.Error;

            try
            {
                // A disabled contact makes OnKeyboardClicked ignore keys, and a disabled OK makes
                // Cancel only cancel the token instead of closing the dialog.
                _entryContact.Sensitive = false;

                _btOk.Sensitive = false;

                _cancellationTokenSource = new CancellationTokenSource();

                // Started without await so the countdown ticks while the SIBS call below is
                // awaited; both watch the same source.
                DisplayCountDown(_cancellationTokenSource);

                // The phone goes out as country code, '#', and number, e.g. '351#912345678'.
                // Continuing on the captured context keeps the flag and static updates on the
                // caller's context.
                EnumSIBSTransactionStatus status = await _sibsManager.HandheldTerminalsPayUsingMbwayAsync(_entryCountry.Text + "#" + _entryContact.Text, _documentIdentifier, _amount, _documentCurrency, _cancellationTokenSource).ConfigureAwait(continueOnCapturedContext: true);

                enumSIBSTransactionStatus = status;

                if (enumSIBSTransactionStatus == EnumSIBSTransactionStatus.OK)
                {
                    Error = false;

                    Processed = true;

                    // Written for use after the dialog closes; PhoneNumber becomes the digits
                    // actually paid with.
                    InvoiceHelperMbwayPaymentDetails.TransactionId = _sibsManager.TransactionIdFromSIBS;

                    InvoiceHelperMbwayPaymentDetails.PhoneNumber = _entryContact.Text;

                    InvoiceHelperMbwayPaymentDetails.MbWay = true;

                    InvoiceHelperMbwayPaymentDetails.Amount = _amount;
                }
                else
                {
                    Error = true;

                    Processed = false;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                // Cancelling here stops the countdown loop once the call has ended.
                DisposeCancellationToken(_cancellationTokenSource);
            }

            // Marshals the result onto the GTK main thread, where widgets may be touched.
            Application.Invoke(delegate
            {
                OnExecutePaymentCompleted(enumSIBSTransactionStatus);
            });
        }

        /// <summary>
        /// Only OK closes the dialog; every other status hides the countdown and re-enables the
        /// entry and OK so the user can retry.
        /// </summary>
        private void OnExecutePaymentCompleted(EnumSIBSTransactionStatus status)
        {
            try
            {
                bool flag = false;

                switch (status)
                {
                    case EnumSIBSTransactionStatus.OK:
                        MessageDG.ShowSuccess(this, Language.Translate(64), Language.Translate(45827));
                        flag = true;
                        break;
                    case EnumSIBSTransactionStatus.CanceledByUser:
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46434));
                        break;
                    case EnumSIBSTransactionStatus.CommunicationError:
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46213));
                        break;
                    case EnumSIBSTransactionStatus.Partial:
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46083));
                        break;
                    default:
                        MessageDG.ShowError(this, Language.Translate(63), Language.Translate(46426));
                        break;
                }

                if (flag)
                {
                    Destroy();
                }
                else
                {
                    DisplayCountDownControls(visible: false);
                    _entryContact.Sensitive = true;
                    _btOk.Sensitive = true;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Serves both the Cancel button, with null args, and the window's DeleteEvent. A disabled
        /// OK means a payment is running: then it only shows the cancellation text and cancels the
        /// shared token, leaving OnExecutePaymentCompleted to report the outcome.
        /// </summary>
        protected void OnBtCancelClicked(object o, DeleteEventArgs args)
        {
            try
            {
                UpdateCountDownInformationControl(paymentInExecution: false);

                DisposeCancellationToken(_cancellationTokenSource);

                if (_btOk.Sensitive)
                {
                    Destroy();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// Keys are ignored while a payment runs. Appended keys still pass through Entry_Changed,
        /// so '.' is dropped and a tenth digit is cut off.
        /// </summary>
        protected void OnKeyboardClicked(object button, EventArgs args)
        {
            if (!_entryContact.Sensitive)
            {
                return;
            }

            string caracter = (button as KeyBoardButton).Caracter;

            // The backspace key carries the literal 'BackSpace' as its character, as set in
            // CreateNumericKeyboard.
            if (caracter == "BackSpace" || (button as KeyBoardButton).ShiftCaracter == "BackSpace")
            {
                if (!string.IsNullOrEmpty(_entryContact.Text))
                {
                    StringBuilder stringBuilder = new StringBuilder(_entryContact.Text);

                    stringBuilder.Remove(stringBuilder.Length - 1, 1);

                    _entryContact.Text = stringBuilder.ToString();
                }
            }
            else
            {
                _entryContact.Text += caracter;
            }
        }

        /// <summary>
        /// Runs before default handlers and marks Escape handled, so Escape cannot close the
        /// dialog; it is left only through the buttons or a window close.
        /// </summary>
        [GLib.ConnectBefore]
        protected void HandleWinKeyReleaseEvent(object o, KeyPressEventArgs args)
        {

            if (args.Event.Key == Gdk.Key.Escape)
            {
                args.RetVal = true;
            }
        }

        /// <summary>
        /// Builds the modal, undecorated dialog on an absolute Fixed layout, wires the buttons,
        /// keys and close handling, then enters the run loop.
        /// </summary>
        private void BuildAndRunUI(Gtk.Window parentForm, decimal documentTotal, string documentCurrency)
        {
            base.Parent = parentForm;

            base.Modal = true;

            base.TransientFor = parentForm;

            base.TypeHint = Gdk.WindowTypeHint.Dialog;

            base.Decorated = false;

            SetSizeRequest(800, 560);

            base.WindowPosition = WindowPosition.CenterOnParent;

            base.AllowGrow = false;

            Gtk.Fixed fixed1 = new Gtk.Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, 800, 560);

            Gtk.Label label = new Gtk.Label(Language.Translate(10202).ToUpper() + ":" + documentTotal + " " + documentCurrency);

            SkinUtilsUI.Font.SetLabelFont(label, true, SkinUtilsUI.Font.FontSize.H2);

            label.SetSizeRequest(500, 30);

            Gtk.Label label2 = new Gtk.Label(Language.Translate(46069));

            SkinUtilsUI.Font.SetLabelFont(label2, true, SkinUtilsUI.Font.FontSize.H2);

            label2.SetSizeRequest(500, 30);

            Gtk.Label label3 = new Gtk.Label(Language.Translate(45358) + ":");

            SkinUtilsUI.Font.SetLabelFont(label3, true, SkinUtilsUI.Font.FontSize.H2);

            label3.SetSizeRequest(ViewUtils.scale(50), 45);

            label3.Xalign = 0f;

            _lbTimeRemainder = new Gtk.Label(Language.Translate(38092));

            SkinUtilsUI.Font.SetLabelFont(_lbTimeRemainder, true, SkinUtilsUI.Font.FontSize.H1);

            _lbTimerPayment = new Gtk.Label("00:00");

            SkinUtilsUI.Font.SetLabelFont(_lbTimerPayment, true, SkinUtilsUI.Font.FontSize.H1);

            _lbTimerPayment.SetSizeRequest(500, 50);

            SkinUtilsUI.Font.SetLabelFontColor(_lbTimerPayment, "white");

            _lbTimeRemainder.SetSizeRequest(250, 50);

            SkinUtilsUI.Font.SetLabelFontColor(_lbTimeRemainder, "white");

            _lbProcessing = new Gtk.Label(Language.Translate(44282));

            SkinUtilsUI.Font.SetLabelFont(_lbProcessing, true, SkinUtilsUI.Font.FontSize.H1);

            _lbProcessing.SetSizeRequest(500, 30);

            Gtk.HBox b = new Gtk.HBox
            {
                WidthRequest = 460
            };
            
            _entryContact = new EntryXD();

            _entryCountry = new EntryXD();

            // Keeps the last nine digits, unlike Entry_Changed which keeps the first nine, so a
            // number given with its prefix, e.g. '+351 912 345 678', prefills as '912345678'.
            if (InvoiceHelperMbwayPaymentDetails.PhoneNumber != null)
            {
                string phoneDigits = string.Empty;

                foreach (char c in InvoiceHelperMbwayPaymentDetails.PhoneNumber)
                {
                    if (char.IsDigit(c))
                    {
                        phoneDigits += c.ToString();
                    }
                }

                if (phoneDigits.Length > 9)
                {
                    phoneDigits = phoneDigits.Substring(phoneDigits.Length - 9);
                }

                _entryContact = GetNewEntryText(phoneDigits, -1, 100, true);

                // Cleared so the prefill is consumed by this one dialog.
                InvoiceHelperMbwayPaymentDetails.PhoneNumber = null;
            }

            _entryContact.SetSizeRequest(200, 50);

            _entryCountry.SetSizeRequest(50, 50);

            // Subscribed after any prefill; a prefilled number is cleaned above to its last nine digits.
            _entryContact.Changed += Entry_Changed;
            
            b.PackStart(label3, expand: true, fill: true, 5u);
           
            b.PackStart(_entryCountry, expand: true, fill: true, 0u);

            b.PackStart(_entryContact, expand: true, fill: true, 5u);

            // The country code is fixed at 351 and cannot be edited.
            _entryCountry.Sensitive = false;
            
            _entryCountry.Text = "351";

            _entryContact.FontSize = ViewUtils.scaleHeight(20);

            _entryCountry.FontSize = ViewUtils.scaleHeight(20);

            Gtk.VBox vBox = new Gtk.VBox();
            vBox.Homogeneous = true;
            
            _btOk = new XDctrButtonWT(ButtonType.Ok);

            _btOk.HeightRequest = 45;

            _btOk.WidthRequest = 120;

            _btOk.Clicked += OnBtOkClicked;

            _btCancel = new XDctrButtonWT(ButtonType.Cancel);

            _btCancel.HeightRequest = 45;

            _btCancel.WidthRequest = 120;

            _btCancel.Clicked += delegate
            {
                OnBtCancelClicked(this, null);
            };

            fixed1.Put(label2, 100, 20);

            fixed1.Put(label, 400, 20);

            fixed1.Put(b, 10, 70);

            fixed1.Put(_lbProcessing, 10, 200);

            fixed1.Put(_lbTimeRemainder, 5, 480);

            fixed1.Put(_lbTimerPayment, 10, 480);

            fixed1.Put(vBox, 500, 65);

            fixed1.Put(_btOk, 640, 480);

            fixed1.Put(_btCancel, 500, 480);

            base.VBox.Add(fixed1);

            // Closing the window goes through the same path as Cancel.
            DeleteEvent += OnBtCancelClicked;

            CreateNumericKeyboard(vBox);

            KeyPressEvent += HandleWinKeyReleaseEvent;

            GrabFocus();

            ShowAll();

            // Hidden after ShowAll, which would otherwise show the countdown labels before any
            // payment starts.
            DisplayCountDownControls(visible: false);

            // Blocks in the dialog's run loop; the constructor, and so PaymentModeMBwayUIShow,
            // returns only after it ends.
            Run();
        }

        /// <summary>
        /// Creates one on-screen key whose normal and shifted characters and images are the same,
        /// so it sends 'number' whatever the shift state.
        /// </summary>
        private void BuildKeyboardButton(string number, string imgFile, Gtk.HBox hbox, bool showLabel = true)
        {
            KeyBoardButton keyBoardButton = new KeyBoardButton(30);

            keyBoardButton.ShowLabel = showLabel;

            keyBoardButton.Path1 = imgFile;

            keyBoardButton.Path2 = imgFile;

            keyBoardButton.Caracter = number;

            keyBoardButton.ShiftCaracter = number;

            keyBoardButton.SetImage(keyBoardButton.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));

            keyBoardButton.StateChanged += keyBoardButton.changeImage;

            keyBoardButton.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));

            hbox.PackStart(keyBoardButton, expand: false, fill: false, (uint)ViewUtils.scale(5));

            keyBoardButton.Clicked += OnKeyboardClicked;
        }

        private void CreateNumericKeyboard(Gtk.VBox leftVBox)
        {
            string imgFile = Constant.PathImageKeyboard + "numbutton.png";

            string imgFile2 = Constant.PathImageKeyboard + "numbackspace.png";

            Gtk.VBox vBox = new Gtk.VBox();

            Gtk.HBox hBox1 = new Gtk.HBox();

            Gtk.HBox hBox2 = new Gtk.HBox();

            Gtk.HBox hBox3 = new Gtk.HBox();

            Gtk.HBox hBox4 = new Gtk.HBox();

            Gtk.HBox hBox5 = new Gtk.HBox();

            // Rows are packed top to bottom as 7-8-9, 4-5-6, 1-2-3, then 0, '.' and backspace;
            // hBox1 stays empty and only adds a spaced top row.
            BuildKeyboardButton("1", imgFile, hBox4);

            BuildKeyboardButton("2", imgFile, hBox4);

            BuildKeyboardButton("3", imgFile, hBox4);

            BuildKeyboardButton("4", imgFile, hBox3);

            BuildKeyboardButton("5", imgFile, hBox3);

            BuildKeyboardButton("6", imgFile, hBox3);

            BuildKeyboardButton("7", imgFile, hBox2);

            BuildKeyboardButton("8", imgFile, hBox2);

            BuildKeyboardButton("9", imgFile, hBox2);

            BuildKeyboardButton("0", imgFile, hBox5);

            BuildKeyboardButton(".", imgFile, hBox5);

            BuildKeyboardButton("BackSpace", imgFile2, hBox5, showLabel: false);

            vBox.PackStart(hBox1, expand: false, fill: false, (uint)ViewUtils.scale(5));

            vBox.PackStart(hBox2, expand: false, fill: false, (uint)ViewUtils.scale(5));

            vBox.PackStart(hBox3, expand: false, fill: false, (uint)ViewUtils.scale(5));

            vBox.PackStart(hBox4, expand: false, fill: false, (uint)ViewUtils.scale(5));

            vBox.PackStart(hBox5, expand: false, fill: false, (uint)ViewUtils.scale(5));

            leftVBox.PackStart(vBox, expand: false, fill: false, 0u);
        }

        private void DisplayCountDownControls(bool visible)
        {
            _lbTimeRemainder.Visible = visible;

            _lbTimerPayment.Visible = visible;

            _lbProcessing.Visible = visible;
        }

        /// <summary>
        /// Shows the processing text during a payment and the cancellation text once Cancel is
        /// pressed.
        /// </summary>
        private void UpdateCountDownInformationControl(bool paymentInExecution)
        {
            _lbProcessing.Text = Language.Translate(paymentInExecution ? 44282 : 46431);
        }
    }
}
