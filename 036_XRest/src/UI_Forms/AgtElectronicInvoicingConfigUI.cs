/*
 * Shows a form where the user pastes an RSA public/private key pair, picks the production or
 * homologation environment, tests the pair and then saves it. The Save button starts disabled.
 * Only a successful key test enables it, and any edit to either key box or toggle of the
 * environment radios disables it again, so a save always follows a test of the current inputs.
 * Testing puts the trimmed keys into the shared `_settings` and calls
 * `AgtSignatureService.TestKeyPair`. Saving encrypts the keys with `SimpleCrypt`, persists them
 * through `ConfigProvider`, replaces `GlobalVars.GlobalAGTSettings` with the plain-text values and
 * restarts the application.
 */
using System;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using Log = RalnoRa.Utils.Log;

namespace XRest.UI_Forms
{
    public class AgtElectronicInvoicingConfigUI : CommonFormUI
    {
        private Gtk.TextView _txtPublicKey;
        private Gtk.TextView _txtPrivateKey;
        private Gtk.RadioButton _rbProduction;
        private Gtk.RadioButton _rbHomologation;
        /// <summary>
        /// These placeholder instances are replaced in `Build`. The change handlers read the
        /// `_btnSave` field each time they fire, so they act on the real Save button created later.
        /// </summary>
        private XDctrButtonWT _btnTest = new XDctrButtonWT();
        private XDctrButtonWT _btnSave = new XDctrButtonWT();
        /// <summary>
        /// This object is shared by the test and save paths. A test writes the trimmed plain keys
        /// into it, and a save overwrites them with encrypted text before persisting.
        /// </summary>
        private readonly AgtGeneralSettings _settings = new AgtGeneralSettings();
        private readonly ConfigProvider _configProvider = new ConfigProvider();

        public AgtElectronicInvoicingConfigUI(Gtk.Window parent) : base(parent, 800, 520, string.Empty, string.Empty)
        {
            Initialize(CommonFormUI.FormType.EmptyForm, true);
            Build();
        }

        private void Build()
        {
            var layout = new Gtk.VBox(false, 12);

            var lblTitle = new Gtk.Label
            {
                Text = "Configuração AGT - Faturação Eletrónica"
            };
            SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);
            SkinUtilsUI.Font.SetLabelFontColor(lblTitle, "#FFFFFF");
            layout.PackStart(lblTitle, false, false, 0);
            layout.PackStart(new Gtk.HSeparator(), false, false, 5);

            var frAmbiente = new Gtk.Frame("Ambiente Url");
            // The frame caption is recolored only when its label widget really is a `Gtk.Label`;
            // otherwise the default color stays.
            if (frAmbiente.LabelWidget is Gtk.Label lblFrameEnv)
                lblFrameEnv.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));

            var vboxEnv = new Gtk.VBox(false, 8) { BorderWidth = 10 };
            var hboxEnv = new Gtk.HBox(false, 12);
            var lblEnv = CreateLabel("Ambiente", 120);
            _rbProduction = new Gtk.RadioButton("Produção");
            // This radio joins the production radio's group, so exactly one is active. Its `Active
            // = true` default is overwritten by `LoadSettings`.
            _rbHomologation = new Gtk.RadioButton(_rbProduction, "Homologação") { Active = true };
            _rbProduction.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            _rbHomologation.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            // Switching environment invalidates the last key test, so Save must be earned again by
            // a new test.
            _rbProduction.Toggled += (_, __) => _btnSave.Sensitive = false;
            _rbHomologation.Toggled += (_, __) => _btnSave.Sensitive = false;

            var frRsa = new Gtk.Frame("Chaves RSA fornecidas pela AGT");
            if (frRsa.LabelWidget is Gtk.Label lblFrameRsa)
                lblFrameRsa.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));

            var vboxRsa = new Gtk.VBox(false, 10) { BorderWidth = 10 };
            var hboxPub = new Gtk.HBox(false, 10);
            var lblPub = CreateLabel("Chave Pública", 120);
            _txtPublicKey = CreateTextView();
            // Any edit to the key text, including programmatic assignments, disables Save.
            _txtPublicKey.Buffer.Changed += (_, __) => _btnSave.Sensitive = false;
            var scrollPub = CreateScroll(_txtPublicKey);
            hboxPub.PackStart(lblPub, false, false, 0);
            hboxPub.PackStart(scrollPub, true, true, 0);

            var hboxPriv = new Gtk.HBox(false, 10);
            var lblPriv = CreateLabel("Chave Privada", 120);
            _txtPrivateKey = CreateTextView();
            _txtPrivateKey.Buffer.Changed += (_, __) => _btnSave.Sensitive = false;
            var scrollPriv = CreateScroll(_txtPrivateKey);
            hboxPriv.PackStart(lblPriv, false, false, 0);
            hboxPriv.PackStart(scrollPriv, true, true, 0);

            vboxRsa.PackStart(hboxPub, true, true, 0);
            vboxRsa.PackStart(hboxPriv, true, true, 0);
            frRsa.Add(vboxRsa);
            layout.PackStart(frRsa, true, true, 0);

            hboxEnv.PackStart(lblEnv, false, false, 0);
            hboxEnv.PackStart(_rbHomologation, false, false, 0);
            hboxEnv.PackStart(_rbProduction, false, false, 0);
            vboxEnv.PackStart(hboxEnv, false, false, 0);
            frAmbiente.Add(vboxEnv);

            // When the loaded settings already point to production, the environment frame is never
            // packed. The radios still exist and `LoadSettings` marks production active, so a
            // later save keeps `IsBaseUrl` true.
            if (!GlobalVars.GlobalAGTSettings.IsBaseUrl)
            {
                layout.PackStart(frAmbiente, false, false, 0);
            }
            Content.PackStart(layout, true, true, 10);

            _btnTest = new XDctrButtonWT(ButtonType.Call) { Text = "Testar Chaves" };
            _btnTest.Clicked += OnTestKeyPairClicked;

            var btnKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btnKeyboard.Clicked += OnButtonKeyboardClicked;

            // Save starts insensitive; `OnTestKeyPairClicked` is the only place that enables it.
            _btnSave = new XDctrButtonWT(ButtonType.Save) { Text = Language.Translate(32138), Sensitive = false };
            _btnSave.Clicked += OnSave;

            var btnClose = new XDctrButtonWT(ButtonType.Cancel) { Text = Language.Translate(33158) };
            btnClose.Clicked += Close;

            var hbox = new Gtk.HBox(false, 10);
            hbox.PackStart(btnKeyboard, false, false, 0);
            hbox.PackStart(new Gtk.Label(), true, true, 0);
            hbox.PackEnd(btnClose, false, false, 0);
            hbox.PackEnd(_btnSave, false, false, 0);
            hbox.PackEnd(_btnTest, false, false, 0);
            Content.PackEnd(hbox, false, false, 0);

            // Loading runs after all handlers are attached. Assigning the buffer text fires the
            // `Changed` handlers, which leave Save disabled, matching its initial state.
            LoadSettings();
            ShowAll();
        }

        private Gtk.Label CreateLabel(string text, int width)
        {
            var lbl = new Gtk.Label { Text = text, Xalign = 0 };
            lbl.WidthRequest = width;
            lbl.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            return lbl;
        }

        private Gtk.TextView CreateTextView()
        {
            var tv = new Gtk.TextView { WrapMode = Gtk.WrapMode.None };
            tv.ModifyText(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
            tv.ModifyBase(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            return tv;
        }

        private Gtk.ScrolledWindow CreateScroll(Gtk.TextView textView)
        {
            var scroll = new Gtk.ScrolledWindow
            {
                ShadowType = Gtk.ShadowType.In,
                HeightRequest = ViewUtils.scale(200),
            };
            scroll.SetPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
            scroll.Add(textView);
            return scroll;
        }

        private void LoadSettings()
        {
            // The boxes are filled with whatever the global settings hold. After a save in this
            // process, that is the plain text assigned in `OnSave`, not the encrypted form.
            _txtPublicKey.Buffer.Text = GlobalVars.GlobalAGTSettings.PublicKey;
            _txtPrivateKey.Buffer.Text = GlobalVars.GlobalAGTSettings.PrivateKey;
            var isProd = GlobalVars.GlobalAGTSettings.IsBaseUrl;
            _rbProduction.Active = isProd;
            // Both radios are set explicitly so the shown state matches `IsBaseUrl` whichever
            // radio was active before.
            _rbHomologation.Active = !isProd;
        }

        private void Close(XDctrButtonWT button)
        {
            Destroy();
        }

        protected void OnButtonKeyboardClicked(XDctrButtonWT button)
        {
            // The focused widget is matched against the types in order, and the first matching
            // branch opens its keyboard and returns. A focus of any other type does nothing.
            if (Focus == null)
                return;

            if (Focus is EntryXD entryXd)
            {
                if (entryXd.Format == EntryXD.FormatType.Text)
                {
                    new KeyboardWT(this, ref entryXd, true);
                }
                else
                {
                    var numKeyboard = new XDctrNumericKeyboardWT(this, string.Empty, false, "");
                    // The numeric keyboard result is cast to `decimal` and written back as text,
                    // replacing the entry's previous content.
                    entryXd.Text = ((decimal)numKeyboard.Run()).ToString();
                }

                return;
            }

            if (Focus is Gtk.TextView textView)
            {
                // For the multi-line key boxes the text keyboard is opened modal.
                new KeyboardWT(this, ref textView, true, true).Modal = true;
                return;
            }

            if (Focus is Gtk.Entry entry)
            {
                new KeyboardWT(this, ref entry, true, true);
                return;
            }

            if (Focus is Gtk.SpinButton spin)
            {
                var numKeyboard = new XDctrNumericKeyboardWT(this, string.Empty, false, "");
                spin.Value = numKeyboard.Run();
            }
        }

        private void OnTestKeyPairClicked(XDctrButtonWT button)
        {
            // The waiting dialog's source is cancelled on every exit path, including the exception
            // path, where the null check covers a failure before it was assigned.
            CancellationTokenSource cancellationToken = null;

            try
            {
                cancellationToken = MessageDispatcher.ShowWaitingDialog("Testando...", true);

                var publicKey = _txtPublicKey.Buffer.Text?.Trim();
                var privateKey = _txtPrivateKey.Buffer.Text?.Trim();

                // Keys are trimmed before the check, so whitespace-only input counts as missing. A
                // warning is shown and Save is left unchanged.
                if (string.IsNullOrWhiteSpace(publicKey) || string.IsNullOrWhiteSpace(privateKey))
                {
                    cancellationToken.Cancel();

                    MessageDispatcher.Show(
                        Language.Translate(36985),
                        Language.Translate(63),
                        MessageButton.Ok,
                        MessageImage.Warning);
                    return;
                }

                // Only the trimmed text is tested. Surrounding whitespace in the boxes does not
                // affect the result.
                _settings.PublicKey = publicKey;
                _settings.PrivateKey = privateKey;

                if (!AgtSignatureService.TestKeyPair(_settings))
                {
                    cancellationToken.Cancel();
                    MessageDispatcher.ViewMessage(
                        ViewMessageImage.Error,
                        Language.Translate(63),
                        "As chaves fornecidas não são válidas.");
                    // After a failed test both boxes are cleared. The resulting `Changed` events
                    // keep Save disabled.
                    _txtPublicKey.Buffer.Text = string.Empty;
                    _txtPrivateKey.Buffer.Text = string.Empty;
                    return;
                }

                cancellationToken.Cancel();
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Success,
                    Language.Translate(63),
                    "Validação das chaves realizada com sucesso.");
                // This is the single place Save becomes enabled. It stays enabled only until the
                // next edit or environment toggle.
                _btnSave.Sensitive = true;
            }
            catch (Exception ex)
            {
                cancellationToken?.Cancel();
                // Exceptions are only logged, so the user sees no message and Save keeps its
                // previous sensitivity.
                Log.Write(ex);
            }
        }

        private void OnSave(XDctrButtonWT button)
        {
            try
            {
                // The keys are encrypted with the client VAT value as the key before being stored
                // in `_settings`, overwriting the plain values the test left there.
                _settings.PublicKey = SimpleCrypt.Encrypt(_txtPublicKey.Buffer.Text, SolroMex.ClientVat);
                _settings.PrivateKey = SimpleCrypt.Encrypt(_txtPrivateKey.Buffer.Text, SolroMex.ClientVat);
                _settings.IsBaseUrl = _rbProduction.Active;

                // Confirmation is asked only when production is selected. Only an explicit No
                // aborts; any other result continues with the save.
                if (_settings.IsBaseUrl)
                {
                    var result = MessageDispatcher.Show(
                        "Ao prosseguir, o sistema será configurado para operar em modo de Produção com Faturação Eletrónica.\r\n\r\n" +
                        "Não será possível retornar ao modo anterior (SAFT)\r\n\r\nDeseja continuar?",
                        "ATENÇÃO: Alteração para Produção",
                        MessageButton.YesNo,
                        MessageImage.Warning,
                        MessageResult.Yes);

                    if (result == MessageResult.No)
                        return;
                }

                // When persisting fails, the method returns quietly, the globals are not touched
                // and the form stays open.
                if (!_configProvider.Save(_settings))
                    return;

                MessageDispatcher.Show(
                    "Configuração guardada com sucesso \n\n" + Language.Translate(46084),
                    Language.Translate(63), MessageButton.Ok, MessageImage.Information);

                // The in-memory settings receive the unencrypted buffer text, while the persisted
                // copy in `_settings` holds the encrypted form.
                GlobalVars.GlobalAGTSettings = new AgtGeneralSettings()
                {
                    PublicKey = _txtPublicKey.Buffer.Text,
                    PrivateKey = _txtPrivateKey.Buffer.Text,
                    IsBaseUrl = _settings.IsBaseUrl,
                };

                // The restart is requested before the form is destroyed, so the new settings take
                // effect in the restarted process.
                Shutdown.RestartXD();
                Destroy();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
