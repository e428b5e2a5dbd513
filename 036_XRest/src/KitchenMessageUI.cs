/*
 * Lets the user type a free-text kitchen note and choose which of 20 printers get it, then saves
 * the note as one or more item records and adds each one through ItemsSelectionWT. The constructor
 * fixes the starting printer flags in currentItem, and MyBuild reads them, so it must run after
 * them. MyBuild creates the widgets that the OK, All/None and keyboard handlers use later.
 * VerifySelection and SelectCheckBox find the printer check boxes by walking the children of
 * tablePrinters, not through the twenty fields. The fields are used only when the items are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;


namespace XRest
{
	public class KitchenMessageUI : Window
	{
        /// <summary>
        /// Last TextView that took focus; OpenKeyboard only opens the on-screen keyboard when this
        /// holds a TextView.
        /// </summary>
        private object currentFocusedObject;

        private Fixed fix;
        
        /* Objetos Principales */
        private TextView txtMessage = null;
        private NotebookXD notebook1;

        private Gtk.VBox vboxMain;
        private Gtk.VBox vbox1;
        // botones Ok-Cancel
        private Gtk.HBox hboxButtons;
        /// <summary>
        /// Working copy that supplies the starting state of each printer check box and the GroupId
        /// given to every saved note.
        /// </summary>
        private ItemBE currentItem;
        /// <summary>
        /// Set only when a 20-entry printer array is passed; MyBuild then leaves out the printer
        /// table and the All/None buttons, so the printer choice comes from the array alone.
        /// </summary>
        private bool _hideCheckButtons = false;

        /// <summary>
        /// Holds exactly the twenty check buttons and nothing else, which is what lets
        /// SelectCheckBox and VerifySelection treat every CheckButton child as a printer choice.
        /// </summary>
        private Table tablePrinters;
        private CheckButton chkPrinter1;
        private CheckButton chkPrinter2;
        private CheckButton chkPrinter3;
        private CheckButton chkPrinter4;
        private CheckButton chkPrinter5;
        private CheckButton chkPrinter6;
        private CheckButton chkPrinter7;
        private CheckButton chkPrinter8;
        private CheckButton chkPrinter9;
        private CheckButton chkPrinter10;
        private CheckButton chkPrinter11;
        private CheckButton chkPrinter12;
        private CheckButton chkPrinter13;
        private CheckButton chkPrinter14;
        private CheckButton chkPrinter15;
        private CheckButton chkPrinter16;
        private CheckButton chkPrinter17;
        private CheckButton chkPrinter18;
        private CheckButton chkPrinter19;
        private CheckButton chkPrinter20;

        /// <summary>
        /// Enabled or disabled by ActivateKeyboard depending on whether a TextView has focus.
        /// </summary>
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonAll;
        private XDctrButtonWT buttonNone;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonCancel;
        private Fixed fixSep1;
        /// <summary>
        /// Configuration loaded for IniFile.ConfigID; its PrinterN names become the check box
        /// labels.
        /// </summary>
        private XConfigBE xconf;

        /// <summary>
        /// printers overrides curItem: with exactly 20 entries the flags are copied in order (index
        /// 0 goes to Printer1). An array of any other length is ignored and curItem is used. With
        /// no usable array and no item, all twenty printers start selected.
        /// </summary>
        public KitchenMessageUI(Gtk.Window parent, ItemBE curItem, bool[] printers = null) : base(Gtk.WindowType.Toplevel)
        {
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            XConfigMemoryHelper mh = new XConfigMemoryHelper();
            xconf = mh.Get(IniFile.ConfigID);



            //Prepare data
            if (printers != null && printers.Length == 20)
            {
                currentItem = new ItemBE();
                currentItem.Printer1 = printers[0];
                currentItem.Printer2 = printers[1];
                currentItem.Printer3 = printers[2];
                currentItem.Printer4 = printers[3];
                currentItem.Printer5 = printers[4];
                currentItem.Printer6 = printers[5];
                currentItem.Printer7 = printers[6];
                currentItem.Printer8 = printers[7];
                currentItem.Printer9 = printers[8];
                currentItem.Printer10 = printers[9];
                currentItem.Printer11 = printers[10];
                currentItem.Printer12 = printers[11];
                currentItem.Printer13 = printers[12];
                currentItem.Printer14 = printers[13];
                currentItem.Printer15 = printers[14];
                currentItem.Printer16 = printers[15];
                currentItem.Printer17 = printers[16];
                currentItem.Printer18 = printers[17];
                currentItem.Printer19 = printers[18];
                currentItem.Printer20 = printers[19];
                // Must be set before MyBuild runs, because MyBuild reads it to decide what to
                // pack.
                _hideCheckButtons = true;
            }
            else if (curItem != null)
            {
                // Cloning keeps check box changes and later edits from touching the caller's item.
                currentItem = curItem.Clone();
            }
            else
            {
                currentItem = new ItemBE();
                currentItem.Printer1 = true;
                currentItem.Printer2 = true;
                currentItem.Printer3 = true;
                currentItem.Printer4 = true;
                currentItem.Printer5 = true;
                currentItem.Printer6 = true;
                currentItem.Printer7 = true;
                currentItem.Printer8 = true;
                currentItem.Printer9 = true;
                currentItem.Printer10 = true;
                currentItem.Printer11 = true;
                currentItem.Printer12 = true;
                currentItem.Printer13 = true;
                currentItem.Printer14 = true;
                currentItem.Printer15 = true;
                currentItem.Printer16 = true;
                currentItem.Printer17 = true;
                currentItem.Printer18 = true;
                currentItem.Printer19 = true;
                currentItem.Printer20 = true;
            }

            /* Construir UI */
            MyBuild();

            // MyBuild also sets this; the value after the constructor is false either way.
            Decorated = false;
            /* Enfocar texto */
            if (txtMessage.CanFocus && !IniFile.TerminalConfiguration.KeyboardOnly)
            {
                // txtMessage only exists after MyBuild, so this focus step has to come after the
                // build call. GrabFocus also raises FocusInEvent, which reaches ActivateKeyboard.
                txtMessage.GrabFocus();
                currentFocusedObject = txtMessage;
                if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
                {
                    // Runs only after currentFocusedObject has been set on the line above;
                    // otherwise OpenKeyboard would do nothing. The null argument is fine because
                    // OpenKeyboard ignores its sender.
                    OpenKeyboard(null);
                }
            }
        }

        /// <summary>
        /// Builds the whole widget tree. The window holds a Fixed, the Fixed holds vboxMain, and
        /// vboxMain holds the message notebook, the optional printer table and the button row.
        /// </summary>
        private void MyBuild()
        {
            /* Propiedades del formulario */
            this.Name = "XRest.KitchenMessageUI";
            this.Title = Language.Translate(14052); //Mensaje
            // Replaces the Dialog hint set in the constructor, so the window ends up with the
            // Utility hint.
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.BorderWidth = 6;
            this.WidthRequest = ViewUtils.scale(650);
            this.HeightRequest = ViewUtils.scaleHeight(400);
            this.AllowGrow = false;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;
            fix = new Fixed();
            // The background is sized with the same scaled 650 by 400 values as the window request
            // above.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, ViewUtils.scale(650), ViewUtils.scaleHeight(400));
            this.Add(fix);

            vboxMain = new Gtk.VBox();
            vboxMain.Name = "vboxMain";
            vboxMain.Spacing = 6;
            vboxMain.BorderWidth = ((uint)(6));
            vboxMain.WidthRequest = ViewUtils.scale(640);
            vboxMain.HeightRequest = ViewUtils.scaleHeight(400);
            // Replaces the 6 set a few lines earlier, so the box ends up with a 15-pixel border.
            vboxMain.BorderWidth = ((uint)(15));
            /*VBox vbox1*/
            vbox1 = new Gtk.VBox();
            vbox1.Name = "vbox1";
            vbox1.Spacing = 6;
            vbox1.BorderWidth = ((uint)(6));
            vbox1.WidthRequest = ViewUtils.scale(800);
            vbox1.HeightRequest = ViewUtils.scaleHeight(700);
            vbox1.BorderWidth = ((uint)(15));


            #region Campos de descripcion y nombre
            notebook1 = new NotebookXD();
            notebook1.Name = "notebook1";

            txtMessage = new TextView();
            txtMessage.Name = "txtMessage";
            // The font size is scaled too, so the text grows with the same factor as the layout.
            txtMessage.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(16)));
            // Lets ActivateKeyboard record the TextView as the keyboard target when it gains
            // focus.
            txtMessage.FocusInEvent += ActivateKeyboard;

            // Gtk.Table(rows, columns, homogeneous): 5 rows by 4 columns, room for exactly 20
            // boxes.
            tablePrinters = new Gtk.Table(5, 4, false);
            tablePrinters.Name = "tablePrinters";
            tablePrinters.RowSpacing = ((uint)(6));
            tablePrinters.ColumnSpacing = ((uint)(6));

            chkPrinter1 = new CheckButton();
            // The configured name is used as-is whenever it is not null, even if empty. Only null
            // falls back to the translated text followed by the printer number.
            chkPrinter1.Label = xconf.Printer1 == null ? Language.Translate(510) + " 1" : xconf.Printer1;
            chkPrinter1.Active = currentItem.Printer1;
            // Attach takes left, right, top and bottom. Printers fill the table column by column:
            // 1–5 go in column 0, 6–10 in column 1, 11–15 in column 2 and 16–20 in column 3.
            tablePrinters.Attach(chkPrinter1, 0, 1, 0, 1);

            chkPrinter2 = new CheckButton();
            chkPrinter2.Label = xconf.Printer2 == null ? Language.Translate(510) + " 2" : xconf.Printer2;
            chkPrinter2.Active = currentItem.Printer2;
            tablePrinters.Attach(chkPrinter2, 0, 1, 1, 2);

            chkPrinter3 = new CheckButton();
            chkPrinter3.Label = xconf.Printer3 == null ? Language.Translate(510) + " 3" : xconf.Printer3;
            chkPrinter3.Active = currentItem.Printer3;
            tablePrinters.Attach(chkPrinter3, 0, 1, 2, 3);

            chkPrinter4 = new CheckButton();
            chkPrinter4.Label = xconf.Printer4 == null ? Language.Translate(510) + " 4" : xconf.Printer4;
            chkPrinter4.Active = currentItem.Printer4;
            tablePrinters.Attach(chkPrinter4, 0, 1, 3, 4);

            chkPrinter5 = new CheckButton();
            chkPrinter5.Label = xconf.Printer5 == null ? Language.Translate(510) + " 5" : xconf.Printer5;
            chkPrinter5.Active = currentItem.Printer5;
            tablePrinters.Attach(chkPrinter5, 0, 1, 4, 5);

            chkPrinter6 = new CheckButton();
            chkPrinter6.Label = xconf.Printer6 == null ? Language.Translate(510) + " 6" : xconf.Printer6;
            chkPrinter6.Active = currentItem.Printer6;
            // First box of the second column; the row index starts again at 0.
            tablePrinters.Attach(chkPrinter6, 1, 2, 0, 1);

            chkPrinter7 = new CheckButton();
            chkPrinter7.Label = xconf.Printer7 == null ? Language.Translate(510) + " 7" : xconf.Printer7;
            chkPrinter7.Active = currentItem.Printer7;
            tablePrinters.Attach(chkPrinter7, 1, 2, 1, 2);

            chkPrinter8 = new CheckButton();
            chkPrinter8.Label = xconf.Printer8 == null ? Language.Translate(510) + " 8" : xconf.Printer8;
            chkPrinter8.Active = currentItem.Printer8;
            tablePrinters.Attach(chkPrinter8, 1, 2, 2, 3);

            chkPrinter9 = new CheckButton();
            chkPrinter9.Label = xconf.Printer9 == null ? Language.Translate(510) + " 9" : xconf.Printer9;
            chkPrinter9.Active = currentItem.Printer9;
            tablePrinters.Attach(chkPrinter9, 1, 2, 3, 4);

            chkPrinter10 = new CheckButton();
            chkPrinter10.Label = xconf.Printer10 == null ? Language.Translate(510) + " 10" : xconf.Printer10;
            chkPrinter10.Active = currentItem.Printer10;
            tablePrinters.Attach(chkPrinter10, 1, 2, 4, 5);

            chkPrinter11 = new CheckButton();
            chkPrinter11.Label = xconf.Printer11 == null ? Language.Translate(510) + " 11" : xconf.Printer11;
            chkPrinter11.Active = currentItem.Printer11;
            tablePrinters.Attach(chkPrinter11, 2, 3, 0, 1);

            chkPrinter12 = new CheckButton();
            chkPrinter12.Label = xconf.Printer12 == null ? Language.Translate(510) + " 12" : xconf.Printer12;
            chkPrinter12.Active = currentItem.Printer12;
            tablePrinters.Attach(chkPrinter12, 2, 3, 1, 2);

            chkPrinter13 = new CheckButton();
            chkPrinter13.Label = xconf.Printer13 == null ? Language.Translate(510) + " 13" : xconf.Printer13;
            chkPrinter13.Active = currentItem.Printer13;
            tablePrinters.Attach(chkPrinter13, 2, 3, 2, 3);

            chkPrinter14 = new CheckButton();
            chkPrinter14.Label = xconf.Printer14 == null ? Language.Translate(510) + " 14" : xconf.Printer14;
            chkPrinter14.Active = currentItem.Printer14;
            tablePrinters.Attach(chkPrinter14, 2, 3, 3, 4);

            chkPrinter15 = new CheckButton();
            chkPrinter15.Label = xconf.Printer15 == null ? Language.Translate(510) + " 15" : xconf.Printer15;
            chkPrinter15.Active = currentItem.Printer15;
            tablePrinters.Attach(chkPrinter15, 2, 3, 4, 5);

            chkPrinter16 = new CheckButton();
            chkPrinter16.Label = xconf.Printer16 == null ? Language.Translate(510) + " 16" : xconf.Printer16;
            chkPrinter16.Active = currentItem.Printer16;
            tablePrinters.Attach(chkPrinter16, 3, 4, 0, 1);

            chkPrinter17 = new CheckButton();
            chkPrinter17.Label = xconf.Printer17 == null ? Language.Translate(510) + " 17" : xconf.Printer17;
            chkPrinter17.Active = currentItem.Printer17;
            tablePrinters.Attach(chkPrinter17, 3, 4, 1, 2);

            chkPrinter18 = new CheckButton();
            chkPrinter18.Label = xconf.Printer18 == null ? Language.Translate(510) + " 18" : xconf.Printer18;
            chkPrinter18.Active = currentItem.Printer18;
            tablePrinters.Attach(chkPrinter18, 3, 4, 2, 3);

            chkPrinter19 = new CheckButton();
            chkPrinter19.Label = xconf.Printer19 == null ? Language.Translate(510) + " 19" : xconf.Printer19;
            chkPrinter19.Active = currentItem.Printer19;
            tablePrinters.Attach(chkPrinter19, 3, 4, 3, 4);

            chkPrinter20 = new CheckButton();
            chkPrinter20.Label = xconf.Printer20 == null ? Language.Translate(510) + " 20" : xconf.Printer20;
            chkPrinter20.Active = currentItem.Printer20;
            tablePrinters.Attach(chkPrinter20, 3, 4, 4, 5);

            #endregion


            /***********************************************/
            /* Cajas horizontales de botones */
            //Botones Ok-Cancel
            this.hboxButtons = new Gtk.HBox();

            /***********************************************/
            //Botones de teclado
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            // OpenKeyboard's signature matches the Clicked handler type, so the same method serves
            // the button and the constructor's direct call.
            keyboardButton.Clicked += OpenKeyboard;
            keyboardButton.HeightRequest = 40;
            hboxButtons.PackStart(keyboardButton, false, false, 3);

            buttonAll = new XDctrButtonWT(ButtonType.SelectAll);
            buttonAll.Clicked += OnButtonAllClicked;
            buttonAll.Text = Language.Translate(4223);
            buttonAll.HeightRequest = ViewUtils.scaleHeight(40);
            // When the printer choice comes from an array these buttons are created but never
            // packed, so they stay hidden.
            if (!_hideCheckButtons)
                hboxButtons.PackStart(buttonAll, false, false, 3);

            buttonNone = new XDctrButtonWT(ButtonType.UnselectAll);
            buttonNone.Clicked += OnButtonNoneClicked;
            buttonNone.Text = Language.Translate(14053);
            buttonNone.HeightRequest = ViewUtils.scaleHeight(40);
            if (!_hideCheckButtons)
                hboxButtons.PackStart(buttonNone, false, false, 3);

            fixSep1 = new Fixed();
            // The only child packed with expand and fill. It takes up the free width and pushes
            // the OK and Cancel buttons to the right edge.
            hboxButtons.PackStart(fixSep1, true, true, 1);

            buttonOk = new XDctrButtonWT(ButtonType.Accept);
            buttonOk.Text = Language.Translate(12105); //Aceptar
            buttonOk.Clicked += OnButtonOkClicked;
            buttonOk.HeightRequest = ViewUtils.scaleHeight(40);
            // With PackEnd the first child packed sits at the far end, so OK ends up rightmost and
            // Cancel, packed next, just to its left.
            hboxButtons.PackEnd(buttonOk, false, false, 3);


            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.Clicked += OnButtonCancelClicked;
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(40);
            hboxButtons.PackEnd(buttonCancel, false, false, 3);

            /***********************************************/

            #region Agregar paginas visibles
            notebook1.AddNewTab(Language.Translate(14052), null, txtMessage);
            notebook1.HeightRequest = ViewUtils.scaleHeight(80);
            #endregion

            /***********************************************/
            /* Caja vertical principal */
            this.vboxMain.PackStart(this.notebook1, true, true, 6);
            // The table and its check boxes still exist when hidden, so the OK handler can read
            // their Active state either way.
            if (!_hideCheckButtons)
                this.vboxMain.PackStart(this.tablePrinters, false, false, 6);
            this.vboxMain.PackStart(this.hboxButtons, false, false, 6);

            this.fix.Put(this.vboxMain, 0, 0);
            // ShowAll does not reach the All and None buttons when they were never packed, so they
            // stay out of view.
            this.ShowAll();
        }

        /// <summary>
        /// Validates, splits the text into one or more note items, saves each one, adds it to the
        /// current board, then closes the window. Any failed check shows a warning and leaves the
        /// window open.
        /// </summary>
        protected void OnButtonOkClicked(XDctrButtonWT button)
        {
            // One provider instance is reused for every save in the loop below.
            var proItem = new ItemProvider();

            if (string.IsNullOrWhiteSpace(txtMessage.Buffer.Text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14054)); //"El mensaje no puede estar vacio".
                return;
            }

            // Checks the check boxes in tablePrinters. In array mode they hold the passed flags,
            // so the user cannot change the outcome there.
            if (!VerifySelection())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14055)); //Debe seleccionar al menos 1 impresora
                return;
            }

            string message = txtMessage.Buffer.Text.Trim();
            // Empty entries are dropped before trimming, so a line of only spaces survives as an
            // empty string. Trimming also strips a trailing carriage return from Windows-style
            // line breaks.
            List<string> intA = message.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            intA = intA.Select(x => x.Trim()).ToList();

            // No single line may exceed 200 characters, whichever way the message is stored below.
            if (intA.Any(x => x.Length > 200))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14054));
                return;
            }


            List<string> messages = new List<string>();
            // Length is measured on the whole trimmed text, line breaks included. For example,
            // three 60-character lines come to 122 characters and are saved as one note that keeps
            // its breaks. Three 150-character lines come to 452 and become three separate notes.
            if (message.Length < 200)
            {
                messages.Add(message);
            }
            else
            {
                messages = intA;
            }

            // Uses the Id of the first tax code in the region; if the list is null or empty the Id
            // is 0. All five tax slots get the same value.
            int taxCodeId = new TaxCodeProvider().GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId)?.FirstOrDefault()?.Id ?? 0;
            foreach (var msg in messages)
            {
                // Each note is an item of type Note with stock control off. It is hidden from the
                // customer channel and gets a KeyId of underscore, terminal, underscore, unique
                // id, so notes from different terminals do not share a key.
                ItemBE newItem = new ItemBE()
                {
                    Description = msg,
                    Tax1 = taxCodeId,
                    Tax2 = taxCodeId,
                    Tax3 = taxCodeId,
                    Tax4 = taxCodeId,
                    Tax5 = taxCodeId,
                    Printer1 = chkPrinter1.Active,
                    Printer2 = chkPrinter2.Active,
                    Printer3 = chkPrinter3.Active,
                    Printer4 = chkPrinter4.Active,
                    Printer5 = chkPrinter5.Active,
                    Printer6 = chkPrinter6.Active,
                    Printer7 = chkPrinter7.Active,
                    Printer8 = chkPrinter8.Active,
                    Printer9 = chkPrinter9.Active,
                    Printer10 = chkPrinter10.Active,
                    Printer11 = chkPrinter11.Active,
                    Printer12 = chkPrinter12.Active,
                    Printer13 = chkPrinter13.Active,
                    Printer14 = chkPrinter14.Active,
                    Printer15 = chkPrinter15.Active,
                    Printer16 = chkPrinter16.Active,
                    Printer17 = chkPrinter17.Active,
                    Printer18 = chkPrinter18.Active,
                    Printer19 = chkPrinter19.Active,
                    Printer20 = chkPrinter20.Active,
                    VisibleOnFamiN = false,  //Mensajes/Notas no visibles al cliente
                    VisibleOnFamiX = 2,
                    VisibleOnMobile = 2,
                    VisibleOnAutoPLU = 2,
                    VisibleOnDelivery = 2,
                    ItemType = (int)ItemType.Note,
                    UnitOfSale = (int)ItemSalesUnit.Unit,
                    GroupId = currentItem?.GroupId ?? 0,
                    StockControl = false,
                    KeyId = $"_{IniFile.Terminal}_{StringUtils.GetUniqueId(false)}"
                };

                // The item is saved before ITEM_N is called with its KeyId.
                DataOperationsManager.Save(proItem, newItem, true);
                // The last argument is always null here.
                ItemsSelectionWT.GetInstance().ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, newItem.KeyId, null);
            }
            // Reached only after every message is saved and added; a validation failure returns
            // earlier and keeps the window open.
            this.Destroy();
        }

        protected void OnButtonCancelClicked(XDctrButtonWT button)
        {
            // Closes without saving anything.
            this.Destroy();
        }

        protected void OnButtonNoneClicked(XDctrButtonWT button)
        {
            SelectCheckBox(false);
        }

        protected void OnButtonAllClicked(XDctrButtonWT button)
        {
            SelectCheckBox(true);
        }

        /// <summary>
        /// Sets every printer box to the given value. The check uses the exact type, so a subclass
        /// of CheckButton would be skipped.
        /// </summary>
        private void SelectCheckBox(bool val)
        {
            foreach (var item in tablePrinters)
            {
                if (item.GetType().Equals(typeof(CheckButton)))
                {
                    CheckButton chk = (CheckButton)item;
                    chk.Active = val;

                }
            }
        }

        /// <summary>
        /// Returns true at the first active printer box and false if none is checked or the table
        /// has no CheckButton children.
        /// </summary>
        private bool VerifySelection()
        {
            foreach (var item in tablePrinters)
            {
                if (item.GetType().Equals(typeof(CheckButton)))
                {
                    CheckButton chk = (CheckButton)item;
                    if (chk.Active == true)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disables the keyboard button first and enables it again only if the sender is exactly a
        /// TextView that really has focus, so the button follows whether a valid target exists.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            // Guardamos el objeto que ha sido foqueado del tipo que queramos y habilitamos el teclado.
            if (sender.GetType() == typeof(TextView) && ((TextView)sender).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// The sender is not used. The keyboard edits whichever TextView was last recorded, and
        /// nothing happens when none was.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(TextView))
            {
                var text = currentFocusedObject as TextView;
                // The TextView is passed by ref because KeyboardWT's constructor requires it. This
                // window is passed as the keyboard's parent.
                var keyboard = new KeyboardWT(this, ref text, false, true);
                keyboard.ShowAll();
                // Shows this window's widgets again after the keyboard window is created.
                ShowAll();
            }
        }

    }
}
