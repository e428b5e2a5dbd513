/*
 * Shows a borderless modal dialog, centred over a parent window, that asks the user for a
 * non-negative decimal amount. Both constructors set the window properties, then MyBuild creates
 * the entry, the on-screen keypad button and the OK/Cancel buttons; the second constructor
 * pre-fills the entry afterwards. OK or Enter stores the parsed amount in Value and responds
 * Accept; Cancel or Escape responds Cancel, and both destroy the dialog. Value is written only on
 * the Accept path.
 */
using System;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using Pango;
using Gdk;
using System.IO;

namespace XRest
{
	public class ValueRequestUI : Gtk.Dialog
	{
        private string _title=string.Empty;
        /// <summary>
        /// Stays at its default of zero unless an accepted OK assigns the entry's decimal.
        /// </summary>
        public decimal Value 
        {
            get;
            set; 
        }
        private EntryXD _txtValue;

        public ValueRequestUI(string title,Gtk.Window parent)
		{
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            _title = title;
            MyBuild();
		}

        public ValueRequestUI(string title, Gtk.Window parent, decimal value)
        {
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            // When ClientCountryCode equals 55, "/Repique" is appended to the title; otherwise the
            // title is used unchanged.
            _title = title + (RalnoRa.Utils.SolroMex.ClientCountryCode == 55 ? "/Repique" : string.Empty);
            MyBuild();
            // Must run after MyBuild, which creates _txtValue; for example 12.5 is shown as
            // "12.50".
            _txtValue.Text = value.ToString("0.00");
        }

        private void MyBuild()
        {
            try
            {
                SetSizeRequest(400, 200);

                Gtk.Label lbl = new Gtk.Label(_title);
                SkinUtilsUI.Font.SetLabelFont(lbl, false, SkinUtilsUI.Font.FontSize.H1);

                _txtValue = new EntryXD();
                _txtValue.MaxLength = 50;
                _txtValue.HeightRequest = 50;
                _txtValue.HasFrame = true;
                _txtValue.Format = EntryXD.FormatType.Decimal;
                // The entry's font size comes from ViewUtils.scaleHeight applied to 40.
                _txtValue.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scaleHeight(40)));
                _txtValue.AcceptsNegativeSignal = false;

                XDctrButtonWT btnOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Apply);
                btnOk.HeightRequest = 45;
                btnOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnOkclickedHandler);

                XDctrButtonWT btnCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
                btnCancel.HeightRequest = 45;
                btnCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnCancelclickedHandler);

                XDctrButtonWT btnKeyBoard = new XDctrButtonWT();
                // The keyboard icon is loaded only if the image file exists; otherwise the button
                // is left without an image.
                if (File.Exists(Constant.PathImageControls + "keyboard.png"))
                {
                    btnKeyBoard.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 40, 40, true);
                };
                btnKeyBoard.HeightRequest = 50;
                btnKeyBoard.WidthRequest = 50;
                btnKeyBoard.Clicked += delegate (XDctrButtonWT sender)
                {
                    XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                    decimal vValue = (decimal)numericKeyboard.Run();       
                    // The keypad result replaces whatever was already typed in the entry.
                    _txtValue.Text = vValue.ToString();
                };  
                
                Fixed fix = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 400, 200);

                VBox vBox = new VBox();
                vBox.SetSizeRequest(400, 200);

                HBox hBoxTitle = new HBox();
                hBoxTitle.PackStart(lbl, true, true, 10);
                vBox.PackStart(hBoxTitle, true, true, 10);
 
                HBox hBoxValue = new HBox();
                hBoxValue.PackStart(_txtValue, true, true, 10);
                hBoxValue.PackEnd(btnKeyBoard, false, false, 10);

                vBox.PackStart(hBoxValue, true, true, 10);

                HBox hBoxAction = new HBox();
                hBoxAction.PackEnd(btnOk, false, false, 10);
                hBoxAction.PackStart(btnCancel, false, false, 10);

                vBox.PackStart(hBoxAction, true, true, 10);

                fix.Put(vBox, 0, 0);
                // VBox here is the dialog's own content-area property, not the local vBox; the
                // Fixed carries the whole 400x200 layout.
                VBox.Add(fix);
                ShowAll();
                // Registered after ShowAll, so key presses are handled only once the dialog is
                // built and visible.
                KeyReleaseEvent += new KeyReleaseEventHandler(OnReleaseKeyHandler);
            }
            catch (Exception e)
            {
                // A failure while building is logged and does not reach the constructor's caller.
                Log.Write(e);
            }
        }

        public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            // Blank or whitespace-only text leaves the dialog open and Value unchanged.
            if (!string.IsNullOrEmpty(_txtValue.Text.Trim())) 
            {
                Value = _txtValue.GetDecimal();
                Respond(ResponseType.Accept);
                Destroy();
            }
        }

        public void OnCancelclickedHandler(XDctrButtonWT sender)
        {
            Respond(ResponseType.Cancel);
            Destroy();
        }

        protected void OnReleaseKeyHandler(object sender, KeyReleaseEventArgs args)
        {
            // Acts on key release, so either Enter key works like OK and Escape like Cancel; null
            // is passed as the sender because neither handler reads it.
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
