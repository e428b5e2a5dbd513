/*
 * Shows a borderless modal dialog where the user edits a multi-line text that starts from the
 * constructor's value, with a button that opens an on-screen keyboard on the same text view. The
 * constructor sets the window properties and stores the initial text before MyBuild copies it into
 * the text view, so that order matters. Ok saves the trimmed text in ExtraDescriptionText and
 * responds Accept, but only when the text is not blank. Cancel and the Escape key respond Cancel.
 * The dialog destroys itself after either response.
 */
using System;
using Gtk;
using Pango;
using RalnoRa.Utils;

namespace XRest
{
    public class ServiceExtraDescriptionUI : Dialog
    {
        private Gtk.TextView _txtExtraDescription;
        private string _title;
        
        /// <summary>
        /// Holds the initial text until MyBuild copies it into the buffer, and afterwards the
        /// trimmed text accepted by Ok; Cancel leaves it at the initial value.
        /// </summary>
        public string ExtraDescriptionText { get; set; }
        
        public ServiceExtraDescriptionUI(string title, string extraDescriptionText, Gtk.Window parent) : base()
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            // Must be set before MyBuild runs, because MyBuild copies it into the text buffer.
            ExtraDescriptionText = extraDescriptionText;
            _title = title;
            MyBuild();
        }

        private void MyBuild()
        {
            try
            {
                SetSizeRequest(450, 250);
                
                var lbTitle = new Gtk.Label(_title);
                SkinUtilsUI.Font.SetLabelFont(lbTitle, false, SkinUtilsUI.Font.FontSize.H1);
                
                _txtExtraDescription = new Gtk.TextView();
                _txtExtraDescription.CanFocus = true;
                _txtExtraDescription.ModifyFont(Pango.FontDescription.FromString ("Sans 14"));
                _txtExtraDescription.Buffer.Text = ExtraDescriptionText;
                
                var btOk = new XDctrButtonWT(ButtonType.OkButton);
                btOk.HeightRequest = 45;
                btOk.Clicked += OnOkclickedHandler;
                var btCancel = new XDctrButtonWT(ButtonType.CancelButton);
                btCancel.HeightRequest = 45;
                btCancel.Clicked += OnCancelclickedHandler;
                var btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
                btKeyboard.HeightRequest = 45;
                // The keyboard receives the text view by reference, so its input goes into this
                // dialog's buffer and Ok later reads it from there.
                btKeyboard.Clicked += ((XDctrButtonWT sender) => 
                {
                    new KeyboardWT(this, ref _txtExtraDescription, true, true);
                });
                
                var fixedMain = new Gtk.Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMain, 450, 250);
                var vbx = new Gtk.VBox();
                vbx.BorderWidth = 10;
                vbx.SetSizeRequest(450, 250);
                
                var hbx = new Gtk.HBox();
                hbx.PackStart(lbTitle, true, true, 5);
                vbx.PackStart(hbx, false, false, 5);
                
                hbx = new Gtk.HBox();
                hbx.PackStart(_txtExtraDescription, true, true, 5);
                vbx.PackStart(hbx, true, true, 5);
                
                hbx = new Gtk.HBox();
                hbx.PackStart(btKeyboard, false, false, 5);
                hbx.PackEnd(btOk, false, false, 5);
                hbx.PackEnd(btCancel, false, false, 5);
                vbx.PackEnd(hbx, false, true, 5);
                
                fixedMain.Put(vbx, 0, 0);
                VBox.Add(fixedMain);
                ShowAll();
                
                // Escape is only handled once the layout has been built without error; a failure
                // earlier in the try block skips this subscription.
                KeyReleaseEvent += OnReleaseKeyHandler;
            }
            catch (Exception ex)
            {
                // Build errors are logged rather than rethrown, so the constructor still returns
                // and every step after the failing one is skipped.
                Log.Write(ex);
            }
        }

        public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            // Whitespace-only text counts as empty: "  " trims to "", so Ok does nothing and the
            // dialog stays open, while " abc " is stored as "abc".
            if (String.IsNullOrEmpty(_txtExtraDescription.Buffer.Text.Trim()) == false)
            {
                ExtraDescriptionText = _txtExtraDescription.Buffer.Text.Trim();
                // Respond comes before Destroy, so code waiting on the dialog gets Accept before
                // the window goes away.
                this.Respond(ResponseType.Accept);
                Destroy();
            }
        }

        public void OnCancelclickedHandler(XDctrButtonWT sender)
        {
            this.Respond(ResponseType.Cancel);
            Destroy();
        }

        protected void OnReleaseKeyHandler(object sender, KeyReleaseEventArgs args)
        {
            switch (args.Event.Key)
            {
            case Gdk.Key.Escape:
                // Escape reuses the Cancel path and passes a null sender, which that handler never
                // reads.
                OnCancelclickedHandler(null);
                break;
            }
        }
    }
}
