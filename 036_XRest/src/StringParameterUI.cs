/*
 * Shows a modal, undecorated dialog that asks for one line of text and returns it. The constructor
 * only prepares the title, and GetUserValue creates the widgets. GetUserValue builds the layout,
 * can open the on-screen keyboard at once, then blocks in Run until OK, Cancel or a window close.
 * Each of these paths stores the result in _userValue and _userCanceled and destroys the dialog,
 * which ends Run so GetUserValue can return the value. The keyboard button is enabled only while a
 * focused entry is tracked in currentFocusedObject.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace XRest
{
	using System.Collections.Generic;
	using RalnoRa.Data;

	public class StringParameterUI : Gtk.Dialog
	{

        /// <summary>
        /// Set by the focus handler or by GetUserValue; OpenKeyboard acts on it only when its
        /// runtime type is exactly EntryXD.
        /// </summary>
        private object currentFocusedObject;
        private Gtk.VBox mainVbox;
        private string _title;
        private Label labelTitle;
        public EntryXD txtValue;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonCancel;

        private bool _userCanceled;
        /// <summary>
        /// Tells a cancel apart from an empty entry, since both make GetUserValue return "".
        /// </summary>
        public bool UserCanceled
        {
            get { return _userCanceled; }
        }
        private int _formWidth = 400;
        private int _formHeight = 200;
        private string _userValue = "";

        public StringParameterUI(Gtk.Window parent, string title)
            : base(title, parent,
                   DialogFlags.DestroyWithParent)
		{
            Decorated = false;

			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;
            _title = title;

            // A null or empty title falls back to translated text 10153, and a longer one is cut
            // to 20 characters. " :" is then appended unless the title already ends with ":", so
            // "Customer name" becomes "Customer name :".
            if (!String.IsNullOrEmpty(_title))
            {
                if (_title.Length > 20)
                {
                    _title = _title.Substring(0, 20);
                }
            }
            else
            {
                _title = Language.Translate(10153);
            }

            if (!_title.EndsWith(":"))
            {
                _title += " :";
            }
        }

        private void MyBuild()
        {
            // The built-in VBox is taken out so that a Fixed with the skin background, sized
            // 400x200 after scaling, fills the window instead.
            this.Remove(this.VBox);
            
            Gtk.Fixed fixedNoMaxButtonsForm = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedNoMaxButtonsForm, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
            this.Add(fixedNoMaxButtonsForm);

            mainVbox = new Gtk.VBox();
            // The content box is 20 scaled units smaller than the form and placed at 10,10,
            // leaving a 10-unit margin on every side.
            this.mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
            this.mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);
            fixedNoMaxButtonsForm.Put(this.mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

            labelTitle = new Label(_title);
            labelTitle.Xalign = 0;

            
            labelTitle.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
            SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");
            
            this.mainVbox.PackStart(labelTitle, false, false, 6);


            txtValue = new EntryXD();   
            txtValue.FocusInEvent += ActivateKeyboard;
            this.mainVbox.PackStart(txtValue, false, false, 6);

            //-- Empty fixed
            var hBoxFixedFixed = new HBox();
            // An expanding empty Fixed takes the spare height, keeping the entry near the top and
            // the button row at the bottom.
            hBoxFixedFixed.PackStart(new Gtk.Fixed(), true, true, 6);
            this.mainVbox.PackStart(hBoxFixedFixed, true, true, 6);

            //-- To use fixed
            var hBoxToUseFixed = new HBox();
            
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.HeightRequest = 50;
            keyboardButton.Clicked += ((args) =>
            {
                OpenKeyboard(args);
            });
            hBoxToUseFixed.PackStart(keyboardButton, false, false, 6);

            // This expanding spacer pushes Cancel and OK to the right while the keyboard button
            // stays at the left.
            hBoxToUseFixed.PackStart(new Gtk.Fixed(), true, true, 6);

            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.HeightRequest = 50;
            buttonCancel.ButtonClicked += this.OnButtonCancelClicked;
            hBoxToUseFixed.PackStart(buttonCancel, false, false, 6);


            buttonOk = new XDctrButtonWT(ButtonType.Ok);

            buttonOk.HeightRequest = 50;
            buttonOk.ButtonClicked += this.OnButtonOkClicked;
            hBoxToUseFixed.PackStart(buttonOk, false, false, 6);

            this.mainVbox.PackStart(hBoxToUseFixed, false, false, 6);

            this.ShowAll();
        }
        
        void OnButtonOkClicked(object sender, System.EventArgs args)
        {
            _userCanceled = false;
            // The entry is read before Destroy, since the widget goes away with the dialog.
            _userValue = txtValue.Text;
           this.Destroy();
        }

        void OnButtonCancelClicked(object sender, System.EventArgs args)
        {
            _userCanceled = true;
            _userValue = "";
            this.Destroy();
        }

        public string GetUserValue(bool forceOpenKeyBoard = false)
        {
            MyBuild();

            // With forceOpenKeyBoard set, this call happens before any focus event, so
            // the entry is recorded as the focused object before the keyboard opens.
            if (forceOpenKeyBoard)
            {
                currentFocusedObject = txtValue;
                OpenKeyboard(null);
            }

            // OK and Cancel destroy the dialog themselves, which ends Run, so only a window close
            // (DeleteEvent) needs handling here, and it is treated as a cancel.
            int response = this.Run();
            if (response == (int)ResponseType.DeleteEvent)
            {
                _userCanceled = true;
                _userValue = "";
                this.Destroy();
            }

            
            return _userValue;
        }

        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            // The exact type comparison means only an object whose type is EntryXD itself opens
            // the keyboard. The entry is passed by ref to KeyboardWT, with this dialog as its
            // parent.
            if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(EntryXD))
            {
                EntryXD tempText = (EntryXD)currentFocusedObject;
                KeyboardWT tempKeyboard = new KeyboardWT(this, ref tempText, true);

                this.ShowAll();
            }
        }

        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            // The button is disabled first and re-enabled only when the sender is a focused
            // EntryXD or TextView, which then becomes the keyboard target.
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD) && ((EntryXD)sender).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(TextView) && ((TextView)sender).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

    }

    
}
