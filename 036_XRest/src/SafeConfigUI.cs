/*
 * A modal, undecorated dialog that drives SAFE account setup through SafeConfigViewModel. The
 * constructor lays out a logo and action button on the left, a step-status pane on the right, and
 * account fields plus keyboard, ok and cancel buttons below. View model PropertyChanged
 * notifications are replayed on the GTK main loop and mapped to the action button's label and
 * colours, to either a five-step progress list or an active-account summary, to step label colours
 * and to field sensitivity. The action button validates the email and signature limit before
 * calling Run. Ok and cancel both call CancelRunning and then destroy the window.
 */
using System.ComponentModel;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace XRest
{
    public class SafeConfigUi : Window
    {
        /// <summary>
        /// Captions for the three action-button states; which one is shown is chosen from BStatus
        /// in the property handler.
        /// </summary>
        private const string AuthorizeWithSafe = "Autorizar";
        private const string CancelAuthorization = "Cancelar autorização";
        private const string CancelSafeAccount = "Cancelar conta";
        /// <summary>
        /// A single action button whose caption and colours are swapped as BStatus changes, rather
        /// than separate buttons per state.
        /// </summary>
        private readonly ButtonXD _xdButton = new ButtonXD();
        private SafeConfigViewModel _viewModel;
        /// <summary>
        /// The step labels are kept as fields so each rebuild of the step list re-packs the same
        /// instances. FillLabelColorFromStatus can then recolour them by name.
        /// </summary>
        private Label _oauth = new Label();
        private Label _verifyCreation = new Label();
        private Label _obtainSafeAccount = new Label();
        private Label _obtainCertificates = new Label();
        private Label _success = new Label();
        private EntryXD txAccountVat;
        private EntryXD txUserEmail;
        private EntryXD txSignatureLimit;
        /// <summary>
        /// The right-hand pane is emptied and rebuilt on every StatusLabelVisibility change. It
        /// starts insensitive until StatusLabelActive or the summary view enables it.
        /// </summary>
        private VBox _stepsVBox = new VBox();

        public SafeConfigUi(Window parentWindow) : base(WindowType.Toplevel)
        {
            _viewModel = new SafeConfigViewModel();
            // The subscription is made before InitializeWindow runs at the end of the constructor,
            // so notifications raised there reach the UI.
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            // These are unscaled design sizes; every use passes them through ViewUtils.scale for
            // width or scaleHeight for height.
            int widthScaled = 600;
            int heightScaled = 400;

            TransientFor = parentWindow;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Utility;
            Name = "SafeConfigUI";
            Title = "Ligação SAFE";
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = WindowPosition.CenterAlways;
            BorderWidth = 3;
            Decorated = false;

            WidthRequest = ViewUtils.scale(widthScaled);
            HeightRequest = ViewUtils.scaleHeight(heightScaled);
            AllowGrow = false;

            // The Fixed carries the background and holds vBoxCenter at the origin, sized to the
            // same scaled area so the two cover each other.
            Fixed f = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(f, ViewUtils.scale(widthScaled),
                ViewUtils.scaleHeight(heightScaled));
            Add(f);

            VBox vBoxCenter = new VBox();
            vBoxCenter.WidthRequest = ViewUtils.scale(widthScaled);
            vBoxCenter.HeightRequest = ViewUtils.scaleHeight(heightScaled);
            vBoxCenter.BorderWidth = 20;
            HBox hbox = new HBox();
            vBoxCenter.PackStart(hbox, true, true, 0);
            f.Put(vBoxCenter, 0, 0);

            VBox leftVBox = new VBox();
            leftVBox.HeightRequest = ViewUtils.scaleHeight(90);
            EventBox piMsgdialog = new EventBox()
            {
                VisibleWindow = false
            };
            Gdk.Pixbuf piMsg = ResourceManagerUtil.GetPixbuf("diverse.logo-ag.png");
            Image iMsg = new Image {Pixbuf = piMsg};
            piMsgdialog.Add(iMsg);
            leftVBox.PackStart(piMsgdialog, true, true, 10);

            HBox buttonLine = new HBox();
            // Expanding empty Fixed widgets on both sides keep the action button horizontally
            // centred.
            buttonLine.PackStart(new Fixed(), true, true, 0);
            _xdButton.FontSize = 12;
            _xdButton.ButtonBorder = 3;
            _xdButton.WidthRequest = ViewUtils.scale(200);
            _xdButton.HeightRequest = ViewUtils.scaleHeight(45);
            _xdButton.Clicked += XdButton_Clicked;
            buttonLine.PackStart(_xdButton, false, false, 0);
            buttonLine.PackEnd(new Fixed(), true, true, 0);
            leftVBox.PackStart(buttonLine, false, false, 0);

            hbox.PackStart(leftVBox, false, false, 0);
            VSeparator vSeparator = new VSeparator();
            vSeparator.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
            hbox.PackStart(vSeparator, false, false, 10);

            _stepsVBox.Sensitive = false;
            hbox.PackStart(_stepsVBox, true, true, 0);

            HBox firstLine = new HBox();
            Label lFirstLine = new Label("NIF da empresa");
            lFirstLine.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lFirstLine);
            firstLine.PackStart(lFirstLine, true, true, 0);
            txAccountVat = new EntryXD();
            txAccountVat.WidthRequest = ViewUtils.scale(200);
            txAccountVat.Sensitive = false;
            // The VAT number is copied once here. No property handler updates it later, and the
            // field stays insensitive.
            txAccountVat.Text = _viewModel.SafeAccountVat;
            firstLine.PackEnd(txAccountVat, false, false, 0);
            vBoxCenter.PackStart(firstLine, false, false, 10);

            HBox secondLine = new HBox();
            Label lSecondLine = new Label("Email da conta");
            lSecondLine.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lSecondLine);
            secondLine.PackStart(lSecondLine, true, true, 0);
            txUserEmail = new EntryXD();
            txUserEmail.WidthRequest = ViewUtils.scale(200);
            txUserEmail.Sensitive = false;
            secondLine.PackEnd(txUserEmail, false, false, 0);
            vBoxCenter.PackStart(secondLine, false, false, 0);

            HBox thirdLine = new HBox();
            Label lThirdLine = new Label("Limite de assinaturas");
            lThirdLine.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lThirdLine);
            thirdLine.PackStart(lThirdLine, true, true, 0);
            txSignatureLimit = new EntryXD();
            txSignatureLimit.WidthRequest = ViewUtils.scale(200);
            txSignatureLimit.Sensitive = false;
            // The Integer format also makes the keyboard button open the numeric keypad instead of
            // the text keyboard for this field.
            txSignatureLimit.Format = EntryXD.FormatType.Integer;
            thirdLine.PackEnd(txSignatureLimit, false, false, 0);
            vBoxCenter.PackStart(thirdLine, false, false, 10);

            HBox buttonsBox = new HBox();
            XDctrButtonWT xDctrButtonWt_KeyBoard = new XDctrButtonWT(ButtonType.Keyboard);
            xDctrButtonWt_KeyBoard.Clicked += OnButtonKeyboardClicked;
            buttonsBox.PackStart(xDctrButtonWt_KeyBoard, false, false, 0);
            var xDctrButtonWt_Ok = new XDctrButtonWT(ButtonType.Ok)
            {
                HeightRequest = ViewUtils.scaleHeight(50)
            };
            xDctrButtonWt_Ok.ButtonClicked += ButtonOk_ButtonClicked;
            buttonsBox.PackEnd(xDctrButtonWt_Ok, false, false, 0);
            var xDctrButtonWt_Cancel = new XDctrButtonWT(ButtonType.Cancel)
            {
                HeightRequest = ViewUtils.scaleHeight(50)
            };
            xDctrButtonWt_Cancel.ButtonClicked += ButtonCancel_ButtonClicked;
            buttonsBox.PackEnd(xDctrButtonWt_Cancel, false, false, 5);
            vBoxCenter.PackEnd(buttonsBox, false, false, 0);

            // This runs after every widget exists, because the property handler writes to
            // txUserEmail, txSignatureLimit, _xdButton and _stepsVBox.
            _viewModel.InitializeWindow();
            ShowAll();
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Application.Invoke queues the update on the GTK main loop, so the view model may
            // raise events from another thread. The lambda reads the view model's values when it
            // runs, not when the event was raised.
            Application.Invoke((a, b) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(_viewModel.BStatus):
                        switch (_viewModel.BStatus)
                        {
                            // Any unlisted status falls through to the green authorize look.
                            default:
                            case SafeConfigViewModel.ButtonStatus.Authorize:
                                SetAuthorizeGreenButton(_xdButton);
                                break;
                            // Cancel maps to the yellow cancel-authorization caption, and
                            // Authorizing maps to the red cancel-account caption.
                            case SafeConfigViewModel.ButtonStatus.Cancel:
                                SetInterruptYellowButton(_xdButton);
                                break;
                            case SafeConfigViewModel.ButtonStatus.Authorizing:
                                SetCancelRedButton(_xdButton);
                                break;
                        }

                        break;
                    case nameof(_viewModel.StatusLabelVisibility):
                        // True rebuilds the five step labels; false replaces them with a green
                        // check and the account expiry. Either way, all previous children are
                        // removed first.
                        if (_viewModel.StatusLabelVisibility)
                        {
                            foreach (Gtk.Widget child in _stepsVBox.Children)
                            {
                                _stepsVBox.Remove(child);
                            }

                            // Expanding spacers at the start and end keep the five labels
                            // vertically centred in the pane.
                            _stepsVBox.PackStart(new Fixed(), true, true, 0);
                            _oauth.LabelProp = "A autorizar criação com Autenticação.gov";
                            _oauth.Xalign = 0;
                            SkinUtilsUI.Font.SetLabelFont(_oauth, false, SkinUtilsUI.Font.FontSize.H4);
                            _stepsVBox.PackStart(_oauth, false, false, 5);
                            _verifyCreation.LabelProp = "A verificar criação da conta SAFE (15seg)";
                            _verifyCreation.Xalign = 0;
                            SkinUtilsUI.Font.SetLabelFont(_verifyCreation, false, SkinUtilsUI.Font.FontSize.H4);
                            _stepsVBox.PackStart(_verifyCreation, false, false, 5);
                            _obtainSafeAccount.LabelProp = "A obter dados da conta SAFE";
                            _obtainSafeAccount.Xalign = 0;
                            SkinUtilsUI.Font.SetLabelFont(_obtainSafeAccount, false, SkinUtilsUI.Font.FontSize.H4);
                            _stepsVBox.PackStart(_obtainSafeAccount, false, false, 5);
                            _obtainCertificates.LabelProp = "A obter certificados de assinatura";
                            _obtainCertificates.Xalign = 0;
                            SkinUtilsUI.Font.SetLabelFont(_obtainCertificates, false, SkinUtilsUI.Font.FontSize.H4);
                            _stepsVBox.PackStart(_obtainCertificates, false, false, 5);
                            _success.LabelProp = "Processo concluido com sucesso";
                            _success.Xalign = 0;
                            SkinUtilsUI.Font.SetLabelFont(_success, false, SkinUtilsUI.Font.FontSize.H4);
                            _stepsVBox.PackStart(_success, false, false, 5);
                            _stepsVBox.PackEnd(new Fixed(), true, true, 0);
                        }
                        else
                        {
                            foreach (Gtk.Widget child in _stepsVBox.Children)
                            {
                                _stepsVBox.Remove(child);
                            }

                            // The summary view forces the pane sensitive whatever the last
                            // StatusLabelActive value was.
                            _stepsVBox.Sensitive = true;
                            var ev1 = new EventBox()
                            {
                                VisibleWindow = false
                            };
                            Gdk.Pixbuf pix = ResourceManagerUtil.GetPixbuf("diverse.green-check.png");
                            // The image is reloaded and scaled to 90x90 pixels on every rebuild.
                            pix = pix.ScaleSimple(90, 90, Gdk.InterpType.Bilinear);
                            Image image1 = new Image
                            {
                                Pixbuf = pix,
                                Xalign = 0.5f,
                                Yalign = 0.5f
                            };
                            ev1.Add(image1);
                            _stepsVBox.PackStart(ev1, true, true, 10);
                            Label l = new Label
                            {
                                LabelProp = $"Conta SAFE ativa.\nExpira a {_viewModel.SafeAccountExpirationDate:G}",
                                Xalign = 0,
                                Yalign = 1
                            };
                            SkinUtilsUI.Font.SetLabelFont(l, true, SkinUtilsUI.Font.FontSize.H2);
                            _stepsVBox.PackEnd(l, false, false, 0);
                        }

                        // Field sensitivity is refreshed here as well as in the CanEditAccountInfo
                        // case, so a layout switch always leaves the entries in step with the view
                        // model.
                        txSignatureLimit.Sensitive = _viewModel.CanEditAccountInfo;
                        txUserEmail.Sensitive = _viewModel.CanEditAccountInfo;
                        // Newly packed widgets must be shown explicitly. Before the window is
                        // visible, the constructor's own ShowAll covers them.
                        if (Visible)
                            ShowAll();
                        break;
                    case nameof(_viewModel.StatusLabelActive):
                        _stepsVBox.Sensitive = _viewModel.StatusLabelActive;
                        break;
                    case nameof(_viewModel.OauthStepStatus):
                        // Each step label is recoloured in place. Because the same label instances
                        // are re-packed on rebuild, a colour set earlier survives until a new
                        // status arrives.
                        FillLabelColorFromStatus(ref _oauth, _viewModel.OauthStepStatus);
                        break;
                    case nameof(_viewModel.VerifyCreationStepStatus):
                        FillLabelColorFromStatus(ref _verifyCreation, _viewModel.VerifyCreationStepStatus);
                        break;
                    case nameof(_viewModel.ObtainSafeAccountStepStatus):
                        FillLabelColorFromStatus(ref _obtainSafeAccount, _viewModel.ObtainSafeAccountStepStatus);
                        break;
                    case nameof(_viewModel.ObtainCertificatesStepStatus):
                        FillLabelColorFromStatus(ref _obtainCertificates, _viewModel.ObtainCertificatesStepStatus);
                        break;
                    case nameof(_viewModel.SuccessStepStatus):
                        FillLabelColorFromStatus(ref _success, _viewModel.SuccessStepStatus);
                        break;
                    case nameof(_viewModel.SafeAccountEmail):
                        txUserEmail.Text = _viewModel.SafeAccountEmail;
                        break;
                    case nameof(_viewModel.SafeAccountSignatureLimit):
                        txSignatureLimit.Text = _viewModel.SafeAccountSignatureLimit.ToString();
                        break;
                    case nameof(_viewModel.CanEditAccountInfo):
                        txSignatureLimit.Sensitive = _viewModel.CanEditAccountInfo;
                        txUserEmail.Sensitive = _viewModel.CanEditAccountInfo;
                        break;
                }
            });
        }

        private void FillLabelColorFromStatus(ref Label label, SafeConfigViewModel.StepStatus status)
        {
            switch (status)
            {
                // Statuses other than Running, Error and Success leave the label's current colour
                // unchanged.
                default:
                    break;
                case SafeConfigViewModel.StepStatus.Running:
                    WidgetUtil.SetForegroundColor(label, new Gdk.Color(252, 185, 0));
                    break;
                case SafeConfigViewModel.StepStatus.Error:
                    WidgetUtil.SetForegroundColor(label, new Gdk.Color(184, 0, 32));
                    break;
                case SafeConfigViewModel.StepStatus.Success:
                    WidgetUtil.SetForegroundColor(label, new Gdk.Color(99, 187, 74));
                    break;
            }
        }

        private void SetCancelRedButton(ButtonXD xdButton)
        {
            xdButton.Label = CancelSafeAccount;
            xdButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255),
                new Gdk.Color(184, 0, 32), new Gdk.Color(255, 255, 255));
        }

        private void SetAuthorizeGreenButton(ButtonXD xdButton)
        {
            xdButton.Label =  AuthorizeWithSafe;
            xdButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255),
                new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
        }

        private void SetInterruptYellowButton(ButtonXD xdButton)
        {
            xdButton.Label = CancelAuthorization;
            xdButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255),
                new Gdk.Color(252, 185, 0), new Gdk.Color(255, 255, 255));
        }

        /// <summary>
        /// Validation runs in order. An empty or whitespace email, or a limit of zero or less, is
        /// rejected. A limit above 450000 is reset to 450000 and the click ends without Run, so the
        /// user must press again; for example, 500000 becomes 450000 and nothing starts.
        /// </summary>
        private void XdButton_Clicked(ButtonXD button)
        {
            if (string.IsNullOrWhiteSpace(txUserEmail.Text) ||
                txSignatureLimit.GetInteger() <= 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Verifique os valores inseridos para os campos necessários à criação de conta SAFE");
                return;
            }

            if (txSignatureLimit.GetInteger() > 450000)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Uma conta SAFE está limitada a 450000 assinaturas. Quando atingir o limite pode renovar a conta.");
                txSignatureLimit.Text = "450000";
                return;
            }

            _viewModel.Run();
        }

        /// <summary>
        /// Any running process is cancelled before the window is destroyed, so it does not keep
        /// reporting to a dead window.
        /// </summary>
        private void ButtonCancel_ButtonClicked(object sender, System.EventArgs args)
        {
            _viewModel.CancelRunning();
            Destroy();
        }

        /// <summary>
        /// Ok behaves exactly like cancel: it stops the running process and closes, without any
        /// separate confirm step.
        /// </summary>
        private void ButtonOk_ButtonClicked(object sender, System.EventArgs args)
        {
            _viewModel.CancelRunning();
            Destroy();
        }

        /// <summary>
        /// Opens an on-screen input for the focused widget, dispatching on its exact runtime type.
        /// Derived types match none of the branches, and nothing happens when no widget has focus.
        /// </summary>
        private void OnButtonKeyboardClicked(XDctrButtonWT button)
        {
            if (Focus != null)
            {
                if (Focus.GetType () == typeof(EntryXD))
                {
                    EntryXD entryXD = Focus as EntryXD;
                    if (entryXD != null)
                    {
                        // Text entries get the on-screen keyboard, which edits the entry passed by
                        // ref. Other formats use the numeric keypad, whose result overwrites the
                        // text.
                        if (entryXD.Format == EntryXD.FormatType.Text)
                        {
                            EntryXD entry2 = Focus as EntryXD;
                            new KeyboardWT(this, ref entry2, true);
                        }
                        else
                        {
                            XDctrNumericKeyboardWT accessNumericKeyboard = new XDctrNumericKeyboardWT(this, "",
                                false, "");
                            // The keypad result is cast to decimal and written with ToString, so
                            // 1200 from the keypad becomes the text "1200".
                            decimal accessNumericKeyboardValue = (decimal) accessNumericKeyboard.Run();
                       
                            entryXD.Text =  accessNumericKeyboardValue.ToString();
                        }
                    }
                }
                else if (Focus.GetType () == typeof(TextView))
                {
                    TextView textView = Focus as TextView;
                    // The keyboard opened for a TextView is explicitly made modal.
                    new KeyboardWT(this, ref textView, true, true).Modal = true;
                }
                else if (Focus.GetType () == typeof(Entry))
                {
                    Entry entry = Focus as Entry;
                    new KeyboardWT(this, ref entry, true, true);
                }
                else if (Focus.GetType () == typeof(SpinButton))
                {
                    SpinButton spinButton = Focus as SpinButton;
                    XDctrNumericKeyboardWT accessNumericKeyboard = new XDctrNumericKeyboardWT(this, "",
                        false, "");
                    double accessNumericKeyboardValue = accessNumericKeyboard.Run();
                    // The keypad value is assigned directly to the spin button, which applies its
                    // own range and step rules.
                    if (spinButton != null)
                        spinButton.Value = accessNumericKeyboardValue;
                }
            }
        }
    }
}
