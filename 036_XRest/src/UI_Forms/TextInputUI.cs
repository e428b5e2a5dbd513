/*
 * Shows a modal, borderless dialog for editing multi-line text and blocks until it closes. The
 * caller sets Text before Run to seed the text view. Only the close button copies the edited
 * buffer back into Text, so any other way the dialog ends leaves Text as it was. A keyboard button
 * opens an on-screen keyboard that matches the type of the widget that has focus.
 */
using System;
using RalnoRa.Utils;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using static RalnoRa.Utils.Localization;
using Gtk;
using Gdk;

namespace XRest.UI_Forms
{
    public class TextInputUI
    {
        public string Text { get; set; }

        /// <summary>
        /// Created with the instance and destroyed at the end of Run; OnButtonKeyboardClicked reads
        /// its focus and parents keyboards to it.
        /// </summary>
        Dialog win = new Dialog();

        public void Run()
        {
            win.WidthRequest = ViewUtils.scale(500);
            win.HeightRequest = ViewUtils.scaleHeight(300);
            win.Decorated = false;
            win.BorderWidth = 0;
            win.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            // A GTK window holds only one child and the dialog's built-in VBox fills that slot, so
            // it is removed before the Fixed container is added below.
            win.Remove(win.VBox);
            win.Modal = true;
            win.Resizable = false;
            win.TypeHint = WindowTypeHint.Dialog;
            // Makes the dialog transient for the current active window, which CenterOnParent uses
            // as the parent to centre on.
            win.TransientFor = WidgetUtil.GetActiveWindow();


            Fixed fixed1 = new Fixed();
            fixed1.WidthRequest = ViewUtils.scale(500);
            fixed1.HeightRequest = ViewUtils.scaleHeight(300);
            win.Add(fixed1);

            // Paints the background over the same scaled 500×300 area the Fixed occupies.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, ViewUtils.scale(500), ViewUtils.scaleHeight(300));

            VBox VBox1 = new VBox(false, 0);
            VBox1.WidthRequest = ViewUtils.scale(500);
            VBox1.HeightRequest = ViewUtils.scaleHeight(300);
            VBox1.BorderWidth = (uint)ViewUtils.scale(15);
            fixed1.Put(VBox1, 0, 0);
            var buttonClose = new XDctrButtonWT(ButtonType.BackButton);

            var entryBox = new TextView();
            entryBox.HeightRequest = ViewUtils.scaleHeight(200);
            entryBox.WidthRequest = ViewUtils.scale(480);
            entryBox.Buffer.Text = Text;
            VBox1.PackStart(entryBox, false, false, 5);

            HBox hboxBottom = new HBox();
            XDctrButtonWT btnKeyboardAccess = new XDctrButtonWT(ButtonType.KeyboardButton);
            btnKeyboardAccess.Clicked += OnButtonKeyboardClicked;
            hboxBottom.PackStart(btnKeyboardAccess, false, false, 0);
            buttonClose.CanFocus = false;
            buttonClose.HeightRequest = ViewUtils.scaleHeight(45);
            buttonClose.WidthRequest = ViewUtils.scale(180);
            hboxBottom.PackEnd(buttonClose, false, false, 0);
            VBox1.PackEnd(hboxBottom, false, false, 5);

            // Copies the buffer into Text before answering the dialog, and that answer ends the
            // blocking Run below.
            buttonClose.Clicked += (button) =>
            {
                Text = entryBox.Buffer.Text;
                win.Respond(ResponseType.Close);
            };

            win.ShowAll();
            // Blocks until a response arrives, then destroys the dialog.
            win.Run();
            win.Destroy();
        }

        /// <summary>
        /// Chooses the keyboard by exact runtime type of the focused widget, so a subclass of Entry
        /// or TextView other than EntryXD matches no branch and nothing opens.
        /// </summary>
        private void OnButtonKeyboardClicked(XDctrButtonWT button)
        {
            if (win.Focus != null)
            {
                if (win.Focus.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = win.Focus as EntryXD;

                    // Text-format EntryXD fields get the text keyboard, which receives the entry
                    // by reference; any other format uses the numeric keypad.
                    if (entry.Format == EntryXD.FormatType.Text)
                    {
                        EntryXD entryText = win.Focus as EntryXD;
                        KeyboardWT keyboard = new KeyboardWT(win, ref entryText, true);
                    }
                    else
                    {
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(win, "", false, "");
                        // The keypad result is converted to decimal before formatting, so a result
                        // of 3 is written as "3".
                        decimal Value = (decimal)numericKeyboard.Run();
                        entry.Text = Value.ToString();
                    }
                }
                else if (win.Focus.GetType() == typeof(TextView))
                {
                    TextView TextInput = win.Focus as TextView;
                    KeyboardWT keyboard = new KeyboardWT(win, ref TextInput, true, true);
                    keyboard.Modal = true;
                }
                else if (win.Focus.GetType() == typeof(Entry))
                {
                    Entry entry = win.Focus as Entry;
                    KeyboardWT keyboard = new KeyboardWT(win, ref entry, true, true);
                }
                else if (win.Focus.GetType() == typeof(SpinButton))
                {
                    SpinButton spinbutton = win.Focus as SpinButton;
                    XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(win, "", false, "");
                    Double Value = numericKeyboard.Run();
                    // Spin buttons take the keypad's double directly, with no text conversion.
                    spinbutton.Value = Value;
                }
            }
        }
    }
}
