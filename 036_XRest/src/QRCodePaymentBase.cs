/*
 * Displays a QR code payment as a modal dialog that the subclasses configure. A subclass sets
 * Area, Logo, FullScreen and ActionButtons, then calls InitializeForm to build the background, the
 * header and an empty Content box. Build must be called after that to fill Content with the
 * amount, the QR image, optional copy and close buttons, an expiry countdown and a status label. A
 * QrCodePaymentNotifier attached through SetQrCodePaymentNotifier pushes status text and paid or
 * failed results. A result replaces Content with a result view and, when buttons are on, can close
 * the dialog on a timer. Destroy detaches from the notifier and destroys the dialog only once.
 */
using Gdk;
using System;
using System.Collections.Generic;

namespace XRest
{
    using Gdk;
    using Gtk;
    using MessagingToolkit.QRCode.Codec;
    using System.Timers;
    using RalnoRa.Entities;
    using RalnoRa.Entities.Brazil.Pix;
    using XRest.Util.GtkThreading;
    using RalnoRa.Framework;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using Font = XRest.SkinUtilsUI.Font;

    public abstract class QRCodePaymentBase : Dialog
    {
        /// <summary>
        /// The transaction is never null; the constructor rejects null. Its Status is changed to
        /// Cancel when the user confirms closing.
        /// </summary>
        protected readonly QrCodePaymentTransactionBE _transaction;
        protected Label _lblPaymentStatus;
        /// <summary>
        /// Holds at most one notifier at a time; it is replaced through SetQrCodePaymentNotifier
        /// and detached in Destroy.
        /// </summary>
        private QrCodePaymentNotifier _qrCodePaymentNotifier;
        /// <summary>
        /// Guards against calling base.Destroy twice, for example when the auto-close timer and the
        /// close button both fire.
        /// </summary>
        private bool _destroyed;
        private string _logo;

        /// <summary>
        /// A dialog for the transaction, over parent (none: a window of its own, as on the
        /// customer's screen).
        /// </summary>
        protected QRCodePaymentBase(Gtk.Window parent, QrCodePaymentTransactionBE transaction) : base(string.Empty, parent, DialogFlags.Modal)
        {
            _transaction = transaction ?? throw new ArgumentNullException(nameof(transaction));
        }

        /// <summary>
        /// Falls back to pix.png under PathImageControls when nothing is set, so the getter never
        /// returns null or empty.
        /// </summary>
        public string Logo
        {
            get
            {
                if (string.IsNullOrEmpty(_logo))
                {
                    _logo = Constant.PathImageControls + "pix.png";
                }
                return _logo;
            }
            set => _logo = value;
        }
        public bool ActionButtons { get; set; }
        /// <summary>
        /// Width and height in pixels used for the window, the background and MainVbox; it must be
        /// set before InitializeForm, which reads it.
        /// </summary>
        public (int, int) Area { get; set; }
        public bool FullScreen { get; set; }
        public VBox MainVbox { get; private set; }
        public HBox Header { get; private set; }
        public VBox Content { get; private set; }
        /// <summary>
        /// Runs after the user confirms the cancel question and after the window has already been
        /// destroyed.
        /// </summary>
        public System.Action CancelAction { get; set; }

        /// <summary>
        /// Builds the empty frame that Build and the result views fill. Area, Logo and FullScreen
        /// are read here, so they must be set before the call.
        /// </summary>
        protected virtual void InitializeForm()
        {
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = Gtk.WindowPosition.Center;
            Resizable = false;
            AllowGrow = false;
            Decorated = false;
            WidthRequest = Area.Item1;
            HeightRequest = Area.Item2;

            var fixedBackground = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, Area.Item1, Area.Item2);
            // Everything is placed in a Fixed inside the dialog's own VBox, so children keep
            // absolute positions over the skin background.
            VBox.Add(fixedBackground);

            MainVbox = new VBox
            {
                Spacing = 6,
                BorderWidth = (uint)ViewUtils.scaleHeight(15),
            };
            MainVbox.SetSizeRequest(Area.Item1, Area.Item2);

            Header = new HBox(true, 0);

            // The check always passes because the Logo getter substitutes a default, so a header
            // image is always loaded.
            if (!string.IsNullOrEmpty(Logo))
            {
                var logoImg = new Gtk.Image(new Gdk.Pixbuf(Logo, 200, 150));
                logoImg.SetAlignment(0f, 0f);
                Header.PackStart(logoImg, true, true, 0);
            }

            MainVbox.PackStart(Header, false, false, 0);

            Content = new VBox();
            MainVbox.PackStart(Content, true, true, 0);

            fixedBackground.Put(MainVbox, 0, 0);

            // Fullscreen is applied after the widgets are built; it is not applied when FullScreen
            // changes later.
            if (FullScreen)
            {
                Fullscreen();
            }
        }

        /// <summary>
        /// Requires Content from InitializeForm. It also creates _lblPaymentStatus, which status
        /// notifications write to, so it must run before the notifier raises status changes.
        /// </summary>
        protected virtual void Build()
        {
            var qrCodeLayout = new VBox();

            // Formats the amount as currency with two decimals in the current culture, for example
            // 12.5 becomes "$12.50" under en-US.
            var lblAmount = new Gtk.Label(_transaction.Amount.ToString("C2", System.Globalization.CultureInfo.CurrentCulture));
            lblAmount.ModifyFont(Pango.FontDescription.FromString(SkinUtilsUI.LoadedSkin.SkinFontName + " " + 22));
            Font.SetLabelFontColor(lblAmount, "white");
            qrCodeLayout.PackStart(lblAmount, false, false, 10);

            var qrCodeImage = GetQrCodeImageFromQrCodeString();
            var formQrCode = new HBox(true, 0);
            formQrCode.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            var converter = new System.Drawing.ImageConverter();
            // The System.Drawing bitmap is converted to encoded bytes so that Gdk.Pixbuf can load
            // it at 335x335.
            var imgQrCode = new Gtk.Image(new Gdk.Pixbuf((byte[])converter.ConvertTo(qrCodeImage, typeof(byte[])), 335, 335));
            qrCodeLayout.PackStart(imgQrCode, false, false, 10);

            if (ActionButtons)
            {
                var btnCopyQrCode = new XDctrButtonWT(ButtonType.TextButton, Language.Translate(45822))
                {
                    HeightRequest = ViewUtils.scaleHeight(45),
                    WidthRequest = ViewUtils.scale(335),
                    CanFocus = true,
                };
                btnCopyQrCode.Clicked += OnBtnCopyCliked;
                var formBtnCopyQrCode = new HBox(true, 0);
                formBtnCopyQrCode.PackStart(btnCopyQrCode, false, false, 0);

                qrCodeLayout.PackStart(formBtnCopyQrCode, false, false, 10);
            }

            // The countdown appears only when the transaction has an expiration date.
            if (_transaction.ExpirationDate.HasValue)
            {
                var lblQrCodeExpiresIn = new Gtk.Label($"{Language.Translate(45823)} ");
                Font.SetLabelFont(lblQrCodeExpiresIn, true, Font.FontSize.H3);
                Font.SetLabelFontColor(lblQrCodeExpiresIn, "black");
                lblQrCodeExpiresIn.SetAlignment(1f, 0f);

                // The label shows the Minutes and Seconds parts as two digits each, for example 4
                // minutes 7 seconds left gives "04:07".
                var expirationTimeLifetime = _transaction.ExpirationDate.Value - DateTime.Now;
                var lblTimerQrCodeExpires = new Label($"{expirationTimeLifetime.Minutes:D2}:{expirationTimeLifetime.Seconds:D2}");
                Font.SetLabelFont(lblTimerQrCodeExpires, true, Font.FontSize.H3);
                Font.SetLabelFontColor(lblTimerQrCodeExpires, "red");
                lblTimerQrCodeExpires.SetAlignment(0f, 0f);

                var frmQrCodeExpirationTimer = new HBox(false, 0);
                frmQrCodeExpirationTimer.PackStart(lblQrCodeExpiresIn, true, true, 0);
                frmQrCodeExpirationTimer.PackStart(lblTimerQrCodeExpires, true, true, 0);

                qrCodeLayout.PackStart(frmQrCodeExpirationTimer, false, false, 0);

                // A System.Timers.Timer ticks once per second on a pool thread; the handler
                // marshals the label update back to the GTK thread.
                var timerExpirationTimeLabel = new Timer();
                timerExpirationTimeLabel.Elapsed += (sender, args) => OnTimerQrCodeExpiresElapsed(sender, args, lblTimerQrCodeExpires);

                timerExpirationTimeLabel.Interval = 1000;
                timerExpirationTimeLabel.Start();
            }

            _lblPaymentStatus = new Gtk.Label(Language.Translate(45824));
            Font.SetLabelFont(_lblPaymentStatus, true, Font.FontSize.H2);
            qrCodeLayout.PackStart(_lblPaymentStatus, false, false, 20);

            var lblPaymentTitle = new Gtk.Label(Language.Translate(45825));
            Font.SetLabelFont(lblPaymentTitle, true, Font.FontSize.H1);
            qrCodeLayout.PackStart(lblPaymentTitle, false, false, 0);

            Content.PackStart(qrCodeLayout, true, false, 10);

            if (ActionButtons)
            {
                var btnCloseQrCodeDialog = new XDctrButtonWT(ButtonType.Cancel)
                {
                    HeightRequest = ViewUtils.scaleHeight(45),
                    CanFocus = true,
                };
                btnCloseQrCodeDialog.Clicked += OnBtnCloseCliked;
                var frmBtnCloseQrCodeDialog = new HBox();
                frmBtnCloseQrCodeDialog.PackEnd(btnCloseQrCodeDialog, false, false, 0);

                Content.PackEnd(frmBtnCloseQrCodeDialog, false, false, 0);
            }
        }

        private System.Drawing.Bitmap GetQrCodeImageFromQrCodeString()
        {
            // Uses byte encoding and medium error correction. Each module is drawn 4 pixels wide
            // before the image is scaled to 335 pixels.
            var e = new QRCodeEncoder
            {
                QRCodeBackgroundColor = System.Drawing.Color.White,
                QRCodeForegroundColor = System.Drawing.Color.Black,
                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                QRCodeScale = 4,
                QRCodeVersion = 0, // auto set
                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M
            };

            return e.Encode(_transaction.QrCodeString);
        }

        /// <summary>
        /// Cancels only when the user answers Yes. The status is set before the window closes, and
        /// CancelAction runs last, after the dialog is gone.
        /// </summary>
        protected virtual void OnBtnCloseCliked(XDctrButtonWT sender)
        {
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(45826)) ==
                              MessageDG.MessageResponse.Yes)
            {
                _transaction.Status = StatusQrCodePaymentTransaction.Cancel;
                CloseWindow();
                CancelAction?.Invoke();
            }
        }

        private void OnBtnCopyCliked(XDctrButtonWT sender)
        {
            Function.ClipboardSetText(_transaction.QrCodeString);
        }

        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            // Escape asks to cancel only while the transaction is still Waiting; in any other
            // state the key goes to the base handler.
            if (evnt.Key == Gdk.Key.Escape && _transaction.Status == StatusQrCodePaymentTransaction.Waiting)
            {
                OnBtnCloseCliked(null);
                return false;
            }

            return base.OnKeyPressEvent(evnt);
        }

        /// <summary>
        /// The timer fires on a pool thread, so the GTK label is updated inside Application.Invoke.
        /// The timer stops itself once the expiration time is reached and shows "00:00".
        /// </summary>
        private void OnTimerQrCodeExpiresElapsed(object sender, EventArgs e, Label label)
        {
            Gtk.Application.Invoke(delegate
            {

                var expirationTime = _transaction.ExpirationDate.Value - DateTime.Now;
                if (DateTime.Now >= _transaction.ExpirationDate)
                {
                    label.Text = "00:00";
                    ((Timer)sender).Stop();
                }
                else
                {
                    label.Text = $"{expirationTime.Minutes:D2}:{expirationTime.Seconds:D2}";
                }
            });
        }

        /// <summary>
        /// Replaces Content with a success view. The default of 5 seconds starts an auto-close
        /// countdown, but only when ActionButtons is set.
        /// </summary>
        public virtual void ShowPaidTransaction(QrCodePaymentTransactionBE transaction, int successScreenLifetime = 5)
        {
            // Green is used for the close button's background on success.
            var bgColor = new Gdk.Color(78, 154, 6);
            BuildTransactionResult($"{Constant.PathImageControls + "success.png"}",
                Language.Translate(45827),
                transaction.PayerInformation);
            BuildFooterTransactionResult(bgColor, successScreenLifetime);

            ShowAll();
        }

        /// <summary>
        /// Shows the transaction's error message, or a translated default when that message is
        /// null; no auto-close countdown is started.
        /// </summary>
        public virtual void ShowFailedTransaction(QrCodePaymentTransactionBE transaction)
        {
            var bgColor = new Gdk.Color(175, 0, 0);
            BuildTransactionResult($"{Constant.PathImageControls + "fail.png"}",
                Language.Translate(45828),
                transaction.ErrorMessage ?? Language.Translate(45829));
            BuildFooterTransactionResult(bgColor);
            ShowAll();
        }

        /// <summary>
        /// The previous notifier is detached first so that handlers are never attached twice. The
        /// new notifier gets a GtkSynchronizationContext before the handlers are attached.
        /// </summary>
        public void SetQrCodePaymentNotifier(QrCodePaymentNotifier qrCodePaymentNotifier)
        {
            UnsubscribeQrCodePaymentNotifier();
            _qrCodePaymentNotifier = qrCodePaymentNotifier;
            _qrCodePaymentNotifier.SyncContext = new GtkSynchronizationContext();
            SubscribeQrCodePaymentNotifier();
        }

        public void CloseWindow()
        {
            Destroy();
            Dispose();
        }

        /// <summary>
        /// Unsubscribing runs on every call, even repeated ones, while base.Destroy runs only on
        /// the first call.
        /// </summary>
        public override void Destroy()
        {
            UnsubscribeQrCodePaymentNotifier();
            if (!_destroyed)
            {
                base.Destroy();
                _destroyed = true;
            }
        }

        /// <summary>
        /// Drops the current Content, including the QR code and status label, and builds the result
        /// image, the message and an optional detail line in a fresh box.
        /// </summary>
        private void BuildTransactionResult(string imgPath, string message, string detailMessage = null)
        {
            ResetContent();

            var transactionResultLayout = new VBox();
            var transactionImage = new Gtk.Image(new Gdk.Pixbuf(imgPath, 300, 300));
            transactionImage.SetAlignment(0.5f, 0.5f);
            transactionResultLayout.PackStart(transactionImage, false, false, 40);

            var transactionMessageLayout = new VBox();
            var lblTransactionMessage = new Label(message);
            Font.SetLabelFont(lblTransactionMessage, true, Font.FontSize.H1);
            transactionMessageLayout.PackStart(lblTransactionMessage, false, false, 10);

            if (!string.IsNullOrEmpty(detailMessage))
            {
                var lblTransactionDetailMessage = new Label(detailMessage);
                Font.SetLabelFont(lblTransactionDetailMessage, true, Font.FontSize.H2);
                transactionMessageLayout.PackStart(lblTransactionDetailMessage, false, false, 10);
            }

            transactionResultLayout.PackStart(transactionMessageLayout, true, true, 10);
            Content.PackStart(transactionResultLayout, false, false, 10);
        }

        /// <summary>
        /// Returns early without ActionButtons, so neither a close button nor an auto-close timer
        /// is created.
        /// </summary>
        private void BuildFooterTransactionResult(Gdk.Color buttonBgColor, int successScreenLifetime = 0)
        {
            if (!ActionButtons)
                return;

            var closeButton = new XDctrButtonWT(ButtonType.ConfirmAndApply, Language.Translate(25))
            {
                HeightRequest = ViewUtils.scaleHeight(65),
                WidthRequest = 200,
                FontSize = 16,
                CanFocus = true,
            };
            closeButton.ebLabel.ModifyBg(StateType.Normal, buttonBgColor);
            // This button calls Destroy directly, not CloseWindow, so CancelAction does not run.
            closeButton.Clicked += (XDctrButtonWT sender) => { Destroy(); };

            var btnCloseFormLayout = new VBox();
            btnCloseFormLayout.PackEnd(closeButton, false, false, 10);

            if (successScreenLifetime > 0)
            {
                // Minutes are not zero-padded here, so a lifetime of 5 first shows "0:05".
                var screenClosingTime = DateTime.Now.AddSeconds(successScreenLifetime);
                var screenCountdownLifetime = screenClosingTime - DateTime.Now;
                var lblTimerToCloseScreen = new Label($"{screenCountdownLifetime.Minutes}:{screenCountdownLifetime.Seconds:D2}");
                Font.SetLabelFont(lblTimerToCloseScreen, true, Font.FontSize.H3);
                Font.SetLabelFontColor(lblTimerToCloseScreen, "white");
                lblTimerToCloseScreen.SetAlignment(1f, 0f);

                var frmTimerToCloseScreen = new HBox();
                frmTimerToCloseScreen.PackEnd(lblTimerToCloseScreen, false, false, 1);

                btnCloseFormLayout.PackStart(frmTimerToCloseScreen);

                var timerCloseScreen = new Timer();
                timerCloseScreen.Elapsed += (sender, args) => { OnTimerCloseScreenElapsed(sender, args, lblTimerToCloseScreen, screenClosingTime); };

                timerCloseScreen.Interval = 1000;
                timerCloseScreen.Start();
            }

            var footerResultLayout = new HBox();
            footerResultLayout.PackStart(btnCloseFormLayout, true, false, 20);
            Content.PackEnd(footerResultLayout, false, false, 20);
        }

        /// <summary>
        /// Content is replaced with a new box instead of being cleared, so widgets packed into the
        /// old box are removed from the window with it.
        /// </summary>
        private void ResetContent()
        {
            MainVbox.Remove(Content);
            Content = new VBox();
            MainVbox.PackStart(Content, true, true, 0);
        }

        /// <summary>
        /// Runs on the GTK thread through Application.Invoke. It counts down to screenClosingTime
        /// and, once reached, stops the timer and destroys the dialog.
        /// </summary>
        private void OnTimerCloseScreenElapsed(object sender, EventArgs e, Label label, DateTime screenClosingTime)
        {
            Application.Invoke(delegate
            {
                var screenCountdownLifetime = screenClosingTime - DateTime.Now;
                if (DateTime.Now >= screenClosingTime)
                {
                    label.Text = "00:00";
                    ((Timer)sender).Stop();
                    Destroy();
                }
                else
                {
                    label.Text = $"{screenCountdownLifetime.Minutes}:{screenCountdownLifetime.Seconds:D2}";
                }
            });
        }

        /// <summary>
        /// Writes to the label created in Build; ShowAll makes sure the updated label is visible.
        /// </summary>
        private void ChangeStatusMessage(string newStatusMessage)
        {
            _lblPaymentStatus.Text = newStatusMessage;
            ShowAll();
        }

        private void SubscribeQrCodePaymentNotifier()
        {
            if (_qrCodePaymentNotifier == null)
                return;

            _qrCodePaymentNotifier.StatusMessageChanged += ChangeStatusMessage;
            // The PaidTransactionShown event passes a tuple, so it is bound to the private tuple
            // overload below.
            _qrCodePaymentNotifier.PaidTransactionShown += ShowPaidTransaction;
            _qrCodePaymentNotifier.FailedTransactionShown += ShowFailedTransaction;
        }

        private void UnsubscribeQrCodePaymentNotifier()
        {
            if (_qrCodePaymentNotifier != null)
            {
                _qrCodePaymentNotifier.StatusMessageChanged -= ChangeStatusMessage;
                _qrCodePaymentNotifier.PaidTransactionShown -= ShowPaidTransaction;
                _qrCodePaymentNotifier.FailedTransactionShown -= ShowFailedTransaction;
            }
        }

        /// <summary>
        /// Unpacks the tuple from the notifier into the transaction and the success-screen lifetime
        /// in seconds.
        /// </summary>
        private void ShowPaidTransaction((QrCodePaymentTransactionBE, int) paidTransaction)
        {
            ShowPaidTransaction(paidTransaction.Item1, paidTransaction.Item2);
        }
    }
}
