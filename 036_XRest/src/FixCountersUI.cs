/*
 * Shows a modal dialog with two read-only codes, the client VAT from SolroMex and an execution
 * code from FixCountersViewModel, and reads a response code typed by the user. Open passes the
 * response, lowercased, to the view model to validate and execute, then closes the dialog. The
 * view model is built with this window and must run GenerateCode before ExecutionCode is read into
 * its field. A keyboard button serves the response entry: focusing the entry records it, and
 * OpenKeyboard picks a text or numeric keyboard depending on the target.
 */
using System;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace XRest
{

    public class FixCountersUI : Gtk.Window
    {



        #region UI Controls
        Fixed fx_Main;
        XDctrButtonWT buttonKeyboard;
        XDctrButtonWT bt_Open;

        Label lbECode;
        EntryXD txECode;

        EntryXD txNCode;

        Label lbRCode;
        EntryXD txRCode;

        #endregion

        #region Personal Controls
        object currentFocusedObject;
        #endregion

        #region ViewModel
        FixCountersViewModel ViewModel;
        #endregion
        /// <summary>
        /// Lays out labels, entries and buttons on a fixed background of scaled size 500x320. It
        /// then creates the view model and fills the two display fields from it, and finally
        /// subscribes to its property changes.
        /// </summary>
        public FixCountersUI(Window parent) : base(WindowType.Toplevel)
        {

            Decorated = false;

            Modal = true;

            TransientFor = parent;

            TypeHint = Gdk.WindowTypeHint.Dialog;

            SetDefaultSize(ViewUtils.scale(500), ViewUtils.scaleHeight(320));

            DeleteEvent += AU_Delete;
            WindowPosition = WindowPosition.Center;

            fx_Main = new Fixed();

            fx_Main.WidthRequest = ViewUtils.scale(500);
            fx_Main.HeightRequest = ViewUtils.scaleHeight(320);

            Add(fx_Main);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_Main, ViewUtils.scale(500), ViewUtils.scaleHeight(320));

            lbECode = new Label(Language.Translate(15081));
            lbECode.WidthRequest = ViewUtils.scale(460);
            lbECode.HeightRequest = ViewUtils.scaleHeight(60);
            lbECode.Justify = Justification.Left;
            lbECode.Xalign = 0;
            lbECode.Wrap = true;
            lbECode.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lbECode.ModifyFont(FontDescription.FromString("Arial " + (ViewUtils.scaleHeight(10)).ToString()));
            SkinUtilsUI.Font.SetLabelFontColor(lbECode);

            fx_Main.Put(lbECode, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

            txNCode = new EntryXD();
            txNCode.WidthRequest = ViewUtils.scale(150);
            txNCode.HeightRequest = ViewUtils.scaleHeight(30);

            txNCode.Xalign = 0;

            // Display only: it cannot be edited or take focus, and it is not wired to
            // ActivateKeyboard, so the keyboard cannot target it.
            txNCode.IsEditable = false;
            txNCode.CanFocus = false;


            fx_Main.Put(txNCode, ViewUtils.scale(20), ViewUtils.scaleHeight(90));

            txECode = new EntryXD();

            txECode.WidthRequest = ViewUtils.scale(150);
            txECode.HeightRequest = ViewUtils.scaleHeight(30);

            txECode.Xalign = 0;

            txECode.IsEditable = false;
            txECode.CanFocus = false;



            fx_Main.Put(txECode, ViewUtils.scale(180), ViewUtils.scaleHeight(90));


            lbRCode = new Label(Language.Translate(15082));
            lbRCode.WidthRequest = ViewUtils.scale(460);
            lbRCode.HeightRequest = ViewUtils.scaleHeight(60);
            lbRCode.Justify = Justification.Left;
            lbRCode.Xalign = 0;
            lbRCode.Wrap = true;
            lbRCode.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lbRCode.ModifyFont(FontDescription.FromString("Arial " + (ViewUtils.scaleHeight(10)).ToString()));
            SkinUtilsUI.Font.SetLabelFontColor(lbRCode);

            fx_Main.Put(lbRCode, ViewUtils.scale(20), ViewUtils.scaleHeight(130));
            txRCode = new EntryXD();

            txRCode.WidthRequest = ViewUtils.scale(150);
            txRCode.HeightRequest = ViewUtils.scaleHeight(30);

            txRCode.Xalign = 0;

            // The only entry wired to ActivateKeyboard, so it is the only field the keyboard
            // button can fill.
            txRCode.FocusInEvent += ActivateKeyboard;

            fx_Main.Put(txRCode, ViewUtils.scale(20), ViewUtils.scaleHeight(200));


            buttonKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);

            buttonKeyboard.HeightRequest = ViewUtils.scaleHeight(45);

            buttonKeyboard.Clicked += OpenKeyboard;

            this.fx_Main.Put(buttonKeyboard, ViewUtils.scale(20), ViewUtils.scaleHeight(250));



            bt_Open = new XDctrButtonWT();
            bt_Open.Text = Language.Translate(10368);

            bt_Open.WidthRequest = ViewUtils.scale(150);
            bt_Open.HeightRequest = ViewUtils.scaleHeight(45);
            bt_Open.CanFocus = true;


            bt_Open.Clicked += HandleBtOpen;

            this.fx_Main.Put(bt_Open, ViewUtils.scale(330), ViewUtils.scaleHeight(250));

            // GenerateCode has to run first, because ExecutionCode is read on the next line.
            this.ViewModel = new FixCountersViewModel(this);
            this.ViewModel.GenerateCode();

            txECode.Text = this.ViewModel.ExecutionCode;
            txNCode.Text = RalnoRa.Utils.SolroMex.ClientVat;
            this.ShowAll();


            // Property changes raised by the view model after the window is shown arrive in
            // PropertyChanged_Delegate.
            this.ViewModel.PropertyChanged += PropertyChanged_Delegate;
        }

        #region Delegates
        private void PropertyChanged_Delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {

                case "ExecutionCode":


                    break;
                case "ResponseCode":



                    break;

            }
        }
        #endregion


        /// <summary>
        /// Lowercases the typed response before handing it over; for example, "AB12" becomes
        /// "ab12". Once validation and execution return, the window closes whatever their outcome.
        /// </summary>
        void HandleBtOpen(object sender)
        {
            this.ViewModel.ResponseCode = txRCode.Text.ToLower();

            this.ViewModel.ValidateResponseAndExecute();

            this.Destroy();


        }
        void HandleEvExit(object sender)
        {
            Destroy();
            Dispose();
        }

        /// <summary>
        /// Handles a close request from the window manager. It destroys the window and sets RetVal
        /// to true, which in GTK marks the delete event as handled.
        /// </summary>
        void AU_Delete(object sender, DeleteEventArgs args)
        {
            Destroy();
            args.RetVal = true;
        }
        /// <summary>
        /// Disables the keyboard button, then checks the sender's exact type against EntryXD,
        /// TextView and FormatedEntryWT in turn. A match that holds focus becomes the keyboard
        /// target and re-enables the button.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {

            buttonKeyboard.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus)
                {
                    currentFocusedObject = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }
            if (sender.GetType() == typeof(TextView))
            {
                if ((sender as TextView).IsFocus)
                {
                    currentFocusedObject = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }
            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }
        }
        /// <summary>
        /// Picks a keyboard by target. An EntryXD in Text format gets KeyboardWT with the entry
        /// passed by ref. Any other EntryXD format gets a numeric keyboard, whose Run result is
        /// unboxed to decimal and written back as text. A TextView gets KeyboardWT with an extra
        /// true argument and is made modal.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {

                    if ((currentFocusedObject as EntryXD).Format == EntryXD.FormatType.Text)
                    {
                        EntryXD e = currentFocusedObject as EntryXD;
                        KeyboardWT kb = new KeyboardWT(this, ref e, false);

                        this.ShowAll();
                    }
                    else
                    {
                        EntryXD e = currentFocusedObject as EntryXD;
                        XDctrNumericKeyboardWT kbn = new XDctrNumericKeyboardWT(this, "");
                        decimal v = (decimal)kbn.Run();

                        e.Text = v.ToString();
                    }

                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {


                    TextView e = currentFocusedObject as TextView;
                    KeyboardWT kb = new KeyboardWT(this, ref e, false, true);
                    kb.Modal = true;
                }
        }
    }
}
