/*
 * A modal borderless window for reading a barcode, with a label, an entry, an OK button and an
 * on-screen keyboard bound to the entry as soon as the window is constructed. Return in the entry,
 * the OK button and the keyboard's Enter all reach SearchItem, and the keyboard path does so by
 * clicking the OK button. When the parent is a MainWindow and text was entered, the text goes to
 * the employee search or the item search on the parent's commandReceiver. Otherwise a temporary
 * barcode entity, or null, is sent to OnBarCodeEvent subscribers. The window destroys itself after
 * a search completes without an exception.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Barcode input dialog
    /// </summary>
    public class CodigoBarrasDG : Gtk.Window
    {
        private Fixed fx_main;
        private Gtk.Label label;
        private EntryXD entry;
        private KeyboardWT keyboard;
        private XDctrButtonWT button;
        /// <summary>
        /// Null when the parent is not a MainWindow, which sends SearchItem down the event branch.
        /// </summary>
        private MainWindow parentMainWindow;

        /// <summary>
        /// Raised from SearchItem's else branch. Its argument is null when the entry was empty.
        /// </summary>
        public delegate void BarCodeEventHandler(ItemBarcodeBE tempBarcode);
        public event BarCodeEventHandler OnBarCodeEvent;

        public delegate void ItemEventHandler(string itemKeyId, string itemDescription, decimal itemPrice, decimal itemQuantity);
        public event ItemEventHandler OnItemEvent;

        public string ReadFunction = string.Empty;

        /// <summary>
        /// Barcode dialog constructor
        /// </summary>
        public CodigoBarrasDG(Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
        {

            // The as cast yields null instead of throwing when the parent is some other window
            // type.
            this.parentMainWindow = parentWindow as MainWindow;

            // MESSAGE-DIALOG : SPECIAL SETTINGS
            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.TransientFor = parentWindow;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            // FIXED - MAIN
            this.fx_main = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fx_main, ViewUtils.scale(700), ViewUtils.scaleHeight(250));

            this.Add(this.fx_main);

            
            // LABEL TEXT : CODIGO DE BARRAS
            this.label = new Gtk.Label(Language.Translate(929));
            SkinUtilsUI.Font.SetLabelFont(this.label, true, SkinUtilsUI.Font.FontSize.H1);
            this.label.WidthRequest = ViewUtils.scale(250);
            this.label.HeightRequest = ViewUtils.scaleHeight(60);
            this.label.Xalign = 0;
            this.fx_main.Put(this.label, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

            // ENTRY-KEYBOARD : CODIGO DE BARRAS
            this.entry = new EntryXD();
            this.entry.FontSize = ViewUtils.scaleHeight(23);
            this.entry.WidthRequest = ViewUtils.scale(300);
            this.entry.HeightRequest = ViewUtils.scaleHeight(60);
            // Removal later uses a new delegate instance, which works because delegates compare
            // equal when their target and method match.
            this.entry.KeyReleaseEvent += new Gtk.KeyReleaseEventHandler(this.EntryKeyPress);
            this.fx_main.Put(this.entry, ViewUtils.scale(280), ViewUtils.scaleHeight(20));

            // BUTTON OK'
            this.button = new XDctrButtonWT(ButtonType.Ok);
            this.button.WidthRequest = ViewUtils.scale(130);
            this.button.HeightRequest = ViewUtils.scaleHeight(75);
            this.fx_main.Put(this.button, ViewUtils.scale(300), ViewUtils.scaleHeight(130));
            this.button.Clicked += delegate
            {
                try
                {
                    // If SearchItem throws, the entry handler stays attached and the window stays
                    // open, so the user can edit the text and retry.
                    this.SearchItem();
                    
                    //Remove handler
                    this.entry.KeyReleaseEvent -= new Gtk.KeyReleaseEventHandler(this.EntryKeyPress);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ex.Message);
                }
            };


            // WINDOW SPECIAL SETTINGS
            this.Resizable = false;
            this.AllowGrow = false;
            this.Parent = parentWindow;
            this.TransientFor = parentWindow;
            this.SetSizeRequest(ViewUtils.scale(700), ViewUtils.scaleHeight(250));
            this.Title = RalnoRa.Utils.Constant.ApplicationName;
            this.ShowAll();

            // Created after ShowAll and bound to the entry by ref, so that keys typed on it fill
            // the barcode field.
            this.keyboard = new KeyboardWT(this, ref this.entry, true);
            this.keyboard.ShowAll();

            // Sub-set
            this.keyboard.OnEnterKeyPress += OnKeyboardEnterPressEventHandler;
        }

        /// <summary>
        /// Detaches the entry handler and this keyboard subscription, disposes the keyboard, and
        /// then reuses the OK button's click path for the search. If anything throws, a fresh
        /// keyboard is built and subscribed so the user can retry, and a failure while rebuilding
        /// is only logged.
        /// </summary>
        protected void OnKeyboardEnterPressEventHandler()
        {
            try
            {
                //Remove
                this.entry.KeyReleaseEvent -= new Gtk.KeyReleaseEventHandler(this.EntryKeyPress);

                this.keyboard.OnEnterKeyPress -= OnKeyboardEnterPressEventHandler;
                this.keyboard.Destroy();
                this.keyboard.Dispose();

                this.button.Click();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ex.Message);

                //Add
                try
                {
                    this.keyboard = new KeyboardWT(this, ref this.entry, true);
                    this.keyboard.ShowAll();
                    this.keyboard.OnEnterKeyPress += OnKeyboardEnterPressEventHandler;
                }
                catch (Exception ex2)
                {
                    Log.Write(ex2);
                }
            }
        }

        
        /// <summary>
        /// Function used to search an item by it's barcode and send it to main window
        /// </summary>
        protected void SearchItem()
        {
            // Example: text "empr12" contains "empr" and goes to SearchEmployee, with a sound when
            // that returns 0. Text "7890" goes to SearchItem, and a false result shows the
            // unknown-barcode message and plays a sound.
            if (!string.IsNullOrEmpty(this.entry.Text) && this.parentMainWindow != null)
            {
                if(entry.Text.Contains("empr"))
                {
                    if(this.parentMainWindow.commandReceiver.SearchEmployee(this.entry.Text, false) == 0)
                    {
                        MessageController.GetInstance().NotifyWithSound();

                    }
                }
                else
                {
                    //Search Item
                    if (!this.parentMainWindow.commandReceiver.SearchItem(this.entry.Text))
                    {
                        MessageDG.ShowUnexistentBarcode(
                            this,
                            RalnoRa.Utils.Constant.ApplicationName,
                            RalnoRa.Utils.Localization.Language.Translate(44528));

                        MessageController.GetInstance().NotifyWithSound();
                    }
                }  
            }
            else
            {
                // Stays null for empty text, so subscribers are still notified but receive null.
                ItemBarcodeBE itemBarcode = null;
                if (!string.IsNullOrEmpty(this.entry.Text))
                {
                    // GetTempBarcode returns a tuple, and only its first element is used.
                    itemBarcode = CommandReceiver.GetTempBarcode(this.entry.Text).Item1;
                }
                OnBarCodeEvent?.Invoke(itemBarcode);
            }
            // Reached after every search that does not throw, including failed lookups, so the
            // window closes either way.
            this.Destroy();
        }

        /// <summary>
        /// Executes the search by barcode function by pressing 'Enter' on the entry control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void EntryKeyPress(object sender, Gtk.KeyReleaseEventArgs args)
        {
            // Keypad Enter counts the same as Return. Exceptions are logged and shown, and the
            // window stays open.
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                try
                {
                    SearchItem();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ex.Message);
                }
            }
        }


    }
}
