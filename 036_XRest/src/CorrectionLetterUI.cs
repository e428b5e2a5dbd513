/*
 * Shows a modal, undecorated dialog that asks for the text of a correction letter, checks that the
 * trimmed text is longer than 15 characters, and exposes the result through ReasonText. The
 * constructor sets the window properties and then builds the widgets. The OK button, the on-screen
 * keyboard's Enter key and the Return or keypad Enter keys all end in OnOkclickedHandler, while
 * the Cancel button and Escape end in OnCancelclickedHandler. Both handlers respond to the dialog
 * and destroy it, except when validation fails, which keeps the dialog open and shows a warning.
 */
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
    public class CorrectionLetterUI : Dialog
    {
        /// <summary>
        /// Heading shown at the top; the constructor stores it before calling MyBuild, which reads
        /// it to create the title label.
        /// </summary>
        private string _title;
        /// <summary>
        /// Set only when OK validation passes; on cancel it keeps its previous value, so it is
        /// meaningful only after an Accept response.
        /// </summary>
        public string ReasonText { get; set; }

        private EntryXD _txtReason;

        public CorrectionLetterUI(string title, Window parent)
        {
            this.Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            _title = title;
            MyBuild();
        }

        private void MyBuild()
        {
            try
            {
                // These sizes match the 450x350 background painted on the Fixed container below.
                SetSizeRequest(450, 350);
                Label txtTitle = new Label(_title);
                SkinUtilsUI.Font.SetLabelFont(txtTitle, false, SkinUtilsUI.Font.FontSize.H1);
                _txtReason = new EntryXD();
                _txtReason.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
                _txtReason.HeightRequest = 45;
                // Caps input at 1000 characters; the lower bound is enforced only in
                // OnOkclickedHandler.
                _txtReason.MaxLength = 1000;
                Label txtWarning = new Label()
                {
                    WidthRequest = 400,
                    LineWrap = true,
                    Text = "A Carta de Correção é disciplinada pelo paragrafo 1 o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com:\nI – as variáveis que determinam o valor do imposto tais como: base de calculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação;\nII – a correção de dados cadastrais que implique mudança do remetente ou do destinatário;\nIII – a data de emissão ou de saída."
                };
                SkinUtilsUI.Font.SetLabelFontColor(txtWarning, "#FFF");

                XDctrButtonWT btOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.OkSm);
                btOk.HeightRequest = 45;
                btOk.Clicked += OnOkclickedHandler;

                XDctrButtonWT btCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.CancelSm);
                btCancel.HeightRequest = 45;
                btCancel.Clicked += OnCancelclickedHandler;

                XDctrButtonWT btKeypad = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keypad);
                btKeypad.HeightRequest = 45;
                btKeypad.Clicked += delegate
                {
                    // The keyboard receives the entry by reference and edits it. Its Enter key
                    // reuses the OK path, passing null, which is harmless because the handler
                    // never reads its sender.
                    KeyboardWT keyboard = new KeyboardWT(this, ref _txtReason, true);

                    keyboard.OnEnterKeyPress += new KeyboardWT.EnterKeyPressHandler(() =>
                        OnOkclickedHandler(null));
                };
                Fixed fxdBackground = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fxdBackground, 450, 350);
                VBox vbxButtons = new VBox();
                vbxButtons.BorderWidth = 10;
                vbxButtons.SetSizeRequest(450, 350);

                var hbox = new HBox();
                hbox.PackStart(txtTitle, true, true, 5);
                vbxButtons.PackStart(hbox, false, false, 5);

                hbox = new HBox();
                hbox.PackStart(_txtReason, true, true, 5);
                vbxButtons.PackStart(hbox, true, true, 5);

                hbox = new HBox();
                hbox.PackStart(txtWarning, true, true, 10);
                vbxButtons.PackStart(hbox, true, true, 5);

                hbox = new HBox();
                hbox.PackStart(btKeypad, false, false, 5);
                hbox.PackEnd(btOk, false, false, 5);
                hbox.PackEnd(btCancel, false, false, 5);
                vbxButtons.PackEnd(hbox, false, true, 5);

                fxdBackground.Put(vbxButtons, 0, 0);
                this.VBox.Add(fxdBackground);

                ShowAll();
                // Key releases anywhere on the dialog are routed to OnReleaseKeyHandler.
                this.KeyReleaseEvent += OnReleaseKeyHandler;
            }
            catch (System.Exception ex)
            {
                // A failure while building is only logged, so the dialog can be shown partly
                // built.
                Log.Write(ex);
            }
        }

        public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            // The trimmed text is written back to the entry, so the user sees it if validation
            // fails. Example: "  Wrong address " becomes "Wrong address", 13 characters, which is
            // not more than 15 and is rejected.
            _txtReason.Text = _txtReason.Text.Trim();
            if (!string.IsNullOrEmpty(_txtReason.Text) && _txtReason.Text.Trim().Length > 15)
            {
                // The trimmed text is also passed through StringUtils.GetClearString before it is
                // stored.
                ReasonText = StringUtils.GetClearString(_txtReason.Text);
                Respond(ResponseType.Accept);
                this.Destroy();
            }
            else
            {
                MessageDG.ShowExclamation(this, string.Empty,
                    "A carta de correção tem de ter mais de 15 caracteres." +
                    "\nEspecifique a alteração que pretende fazer.");
            }
        }

        public void OnCancelclickedHandler(XDctrButtonWT sender)
        {
            Respond(ResponseType.Cancel);
            this.Destroy();
        }

        protected void OnReleaseKeyHandler(object sender, KeyReleaseEventArgs args)
        {
            // Acts on key release rather than key press; Return and keypad Enter run the same
            // validation as the OK button, and Escape cancels.
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                OnOkclickedHandler(null);
            else if (args.Event.Key == Gdk.Key.Escape)
                OnCancelclickedHandler(null);
        }
    }
}
