/*
 * Modal, undecorated dialog that asks for one line of free text and exposes it through ReasonText.
 * The constructor sets the window flags and builds the layout, and the build ends with ShowAll and
 * hooking key releases. OK, Enter and the on-screen keyboard's Enter all go through
 * OnOkclickedHandler, which ignores blank input, may enforce a minimum length, stores the trimmed
 * text, responds Accept and destroys the dialog. Cancel and Escape respond Cancel and destroy it.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business.Brazil;

namespace XRest
{
    public class ReasonUI : Dialog
    {
        string title;
        EntryXD txtReason;
        public string ReasonText { get; set; }
        
        public ReasonUI(String title, Gtk.Window parent)
        {
            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            this.title = title;
            MyBuild();
        }

        private void MyBuild()
        {
            // Any exception while building is logged and swallowed, so the dialog can be left
            // partly built.
            try
            {
                this.SetSizeRequest(450, 250);
                Label lblTitle = new Label(title);
                SkinUtilsUI.Font.SetLabelFont(lblTitle, false, SkinUtilsUI.Font.FontSize.H1);

                this.txtReason = new EntryXD();
                this.txtReason.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
                this.txtReason.HeightRequest = 45;
                //limit 255 caso seja Brazil
                if (SolroMex.ClientCountryCode == 55)
                {
                    this.txtReason.MaxLength = 255;
                }
                else
                {
                    // Every country code other than 55 gets a 50-character limit.
                    this.txtReason.MaxLength = 50;
                }

                XDctrButtonWT btnOk = new XDctrButtonWT(ButtonType.Ok);
                btnOk.HeightRequest = 45;
                btnOk.Clicked += OnOkclickedHandler;

                XDctrButtonWT btnCancel = new XDctrButtonWT(ButtonType.Cancel);
                btnCancel.HeightRequest = 45;
                btnCancel.Clicked += OnCancelclickedHandler;

                XDctrButtonWT btnKeyb = new XDctrButtonWT(ButtonType.Editor);
                btnKeyb.HeightRequest = 45;
                btnKeyb.Clicked += (a) =>
                {
                    // The keyboard receives the entry by ref, and its Enter key is routed to the
                    // same OK handler, so the same validation applies.
                    var keyb = new KeyboardWT(this, ref txtReason, true);
                    keyb.OnEnterKeyPress += () => {
                        OnOkclickedHandler(null);
                    };
                };

                // The Fixed gets a background sized to match the 450x250 VBox placed at its
                // origin.
                Fixed mainFixed = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, 450, 250);

                VBox mainVbox = new VBox();
                mainVbox.BorderWidth = 10;
                mainVbox.SetSizeRequest(450, 250);

                HBox hboxTitle = new HBox();
                hboxTitle.PackStart(lblTitle, true, true, 5);
                mainVbox.PackStart(hboxTitle, false, false, 5);

                HBox hboxBody = new HBox();
                hboxBody.PackStart(txtReason, true, true, 5);
                mainVbox.PackStart(hboxBody, true, true, 5);

                HBox hboxButtons = new HBox();
                hboxButtons.PackStart(btnKeyb, false, false, 5);
                // PackEnd places later children further left, so OK ends up at the far right with
                // Cancel beside it, and the keyboard button stays on the left.
                hboxButtons.PackEnd(btnOk, false, false, 5);
                hboxButtons.PackEnd(btnCancel, false, false, 5);
                mainVbox.PackEnd(hboxButtons, false, true, 5);

                mainFixed.Put(mainVbox, 0, 0);

                this.VBox.Add(mainFixed);
                this.ShowAll();

                this.KeyReleaseEvent += OnReleaseKeyHandler;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Evento ao clickar em OK
        /// </summary>
        /// <param name="sender">CtrButton</param>
		public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            // Blank or whitespace-only input is ignored without feedback, and the dialog stays
            // open.
            if (!String.IsNullOrEmpty(txtReason.Text.Trim()))
            {
                // While NFCeManager.IsActive is true, trimmed text shorter than 15 characters is
                // rejected with a message and the dialog stays open. For example, "wrong item" (10
                // characters) is refused.
                if (NFCeManager.IsActive && txtReason.Text.Trim().Length < 15)
                {
                    MessageDG.ShowExclamation(this, "", Language.Translate(43928));
                    return;
                }
                // ReasonText is set before Respond, so code waiting on the response can already
                // read it.
                ReasonText = txtReason.Text.Trim();
                Respond(ResponseType.Accept);
                this.Destroy();
            }
        }

        /// <summary>
        /// Evento ao clickar em Cancel
        /// </summary>
        /// <param name="sender">CtrButton</param>
        public void OnCancelclickedHandler(XDctrButtonWT sender)
        {
            // ReasonText is left unchanged here, so only the Accept response signals that it was
            // set.
            Respond(ResponseType.Cancel);
            this.Destroy();
        }

        /// <summary>
        /// Evento que captura pressionamento de teclas  
        /// OK -> ENTER e KeyPress 
        /// CANCELAR -> ESC
        /// </summary>
        /// <param name="sender">Widget</param>
        /// <param name="args">The arguments.</param>
        protected void OnReleaseKeyHandler(object sender, Gtk.KeyReleaseEventArgs args)
        {
            // Keypad Enter is matched as well as Return. Keys other than these and Escape are
            // ignored.
            if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
            {
                OnOkclickedHandler(null);
            }
            else if (args.Event.Key == Gdk.Key.Escape)
            {
                OnCancelclickedHandler(null);
            }
        }
    }
}
