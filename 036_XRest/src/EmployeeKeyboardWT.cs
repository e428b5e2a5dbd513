/*
 * A touch-screen numeric keypad window that builds a decimal number as text and hands it to its
 * caller as a double. On-screen buttons and physical key releases both edit the shared
 * DisplayValue string and then copy it into the displayEntry label, so the label mirrors whichever
 * path ran last. Enter from either source goes through HandleEnterClicked, which parses the text,
 * raises OnOKClickedEvent and destroys the window. The hide button, Escape and losing focus
 * destroy the window without raising the event.
 */
using System;
using System.Collections.Generic;
using Gtk;
using System.IO;
using Pango;
using RalnoRa.Utils;
using System.Text.RegularExpressions;
using System.Globalization;

namespace XRest
{
    public class EmployeeKeyboardWT : Gtk.Window
    {
        #region Events
        /// <summary>
        /// Receives the parsed number. HandleEnterClicked raises it only after a successful parse.
        /// </summary>
        public delegate void OnOKClicked(double Value); // Delegate function
        /// <summary>
        /// It is invoked without a null check, so a handler must be attached before Enter can
        /// complete.
        /// </summary>
        public event OnOKClicked OnOKClickedEvent;
        #endregion

        #region Components
        HBox hboxMaster;
        Fixed fixbackgroung;
        VBox vbox1;// valores do teclado
        VBox vbox2; //valores dos botoes
        /// <summary>
        /// hbox1 receives no buttons. It is still packed first into vbox1, so it contributes only
        /// its padding above the digit rows.
        /// </summary>
        HBox hbox1; //valores do teclado
        HBox hbox2; //valores do teclado
        HBox hbox3; //valores do teclado
        HBox hbox4; //valores do teclado      
        HBox hbox5; //valores do teclado  
        #endregion

        #region Forms
        /// <summary>
        /// This is a Label, not an editable entry: text reaches it only through the two handlers
        /// below, which assign DisplayValue to it after each edit.
        /// </summary>
        Label displayEntry;
        Label titleLabel;
        #endregion

        #region properties
        /// <summary>
        /// DisplayValue is null until the first edit. Both handlers treat null and empty alike, so
        /// appending to null simply yields the new character.
        /// </summary>
        public string DisplayValue { get; set; }
        #endregion

        public EmployeeKeyboardWT(string title, Gtk.Window parent) : base(WindowType.Toplevel)
        {
            titleLabel = new Label();
            titleLabel.Text = title;

            Decorated = false;
            AllowGrow = false;
            WidthRequest = ViewUtils.scale(460);
            HeightRequest = ViewUtils.scaleHeight(640);
            // Any loss of focus closes the keypad, so switching to another window discards the
            // typed value without raising OnOKClickedEvent.
            this.FocusOutEvent += delegate
            {
                this.Destroy();
            };
            Modal = true;
            TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            // On macOS the Dock hint replaces the Dialog hint set just above.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                this.TypeHint = Gdk.WindowTypeHint.Dock;

            // Builds and adds the whole widget tree; displayEntry must exist before either handler
            // runs, because both write to it.
            CreateKeyboard();

            ShowAll();

            // The key handler is attached only after the widgets exist, so a release can never
            // reach a null displayEntry.
            this.KeyReleaseEvent += HandleHandleKeyReleaseEvent;

        }

        #region Methods
        /// <summary>
        /// Handles the handle key release event.
        /// </summary>
        protected void HandleHandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // The branches are tried in order and at most one runs. Backspace trims one character.
            // A period is appended only when the label has none yet. Any key whose enum name
            // contains a digit, except function keys such as F5 or F12, appends the last character
            // of that name. Enter and keypad Enter submit, and Escape closes.
            Gdk.Key key = args.Event.Key;

            //Esse if faz com que apaque o caracter com o BackSpace
            if (key == Gdk.Key.BackSpace && !String.IsNullOrEmpty(DisplayValue))
                DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
            else if (key == Gdk.Key.period && ! displayEntry.Text.Contains("."))
                DisplayValue = DisplayValue + ".";
            else if (Regex.IsMatch(key.ToString(), "[0-9]{1}") && !Regex.IsMatch(key.ToString(), @"\bF\d{0,2}\b"))
            {
                // Unlike the on-screen buttons, this path has no nine-character cap. A digit key
                // whose name ends in 7 appends "7" whatever its prefix.
                if (String.IsNullOrEmpty(DisplayValue))
                    DisplayValue = key.ToString().Substring(key.ToString().Length - 1).ToUpper();
                else
                    DisplayValue = DisplayValue + key.ToString().Substring(key.ToString().Length - 1).ToUpper();
            }
            else if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
            {
                // Null arguments are fine, because HandleEnterClicked reads neither sender nor e.
                HandleEnterClicked(null, null);
            }
            else if (key == Gdk.Key.Escape)
                this.Destroy();

            // This runs after every release, including keys that matched no branch, which just
            // rewrite the same text.
            displayEntry.Text = DisplayValue;
        }

        /// <summary>
        /// A single Clicked handler serves every digit, point and backspace button. The button's
        /// Caracter decides whether to delete or append; the hide and Enter buttons are wired
        /// elsewhere.
        /// </summary>
        protected void onKeyboardClickEvent(object button, EventArgs args)
        {
            if ((button as KeyBoardButton).Caracter == "BackSpace")
            {
                if (DisplayValue != "" && DisplayValue != null)
                {
                    DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
                }
            }
            else
            {
                // A second decimal point is ignored. The check reads the label, which equals
                // DisplayValue after each edit.
                if ((button as KeyBoardButton).Caracter == "." && displayEntry.Text.Contains("."))
                {
                    return;
                }
                if (!String.IsNullOrEmpty(DisplayValue))
                {
                    // Appends only while the text is shorter than nine characters. With
                    // "12345678", one more press makes nine characters, and further presses are
                    // ignored.
                    if (DisplayValue.Length < 9)
                    {
                        DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
                    }
                }
                else
                    DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
            }
            // Refreshes the label even when nothing changed, for example backspace on empty text.
            displayEntry.Text = DisplayValue;
        }

        /// <summary>
        /// Lays out a Fixed background holding the title, the display artwork and label, and
        /// hboxMaster. hboxMaster holds the digit grid (vbox1) on the left and a control column
        /// (vbox2) on the right. Widths pass through ViewUtils.scale and heights through
        /// ViewUtils.scaleHeight.
        /// </summary>
        private void CreateKeyboard()
        {
            // Image file names below are concatenated directly onto this prefix, so it must end
            // with a directory separator.
            string path = Constant.PathImageKeyboard;



            hboxMaster = new HBox();

            fixbackgroung = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixbackgroung, ViewUtils.scale(460), ViewUtils.scaleHeight(640));

            SkinUtilsUI.Font.SetLabelFont(this.titleLabel, true, SkinUtilsUI.Font.FontSize.H1);


            vbox1 = new VBox();
            vbox2 = new VBox();
            hbox1 = new HBox();
            hbox2 = new HBox();
            hbox3 = new HBox();
            hbox4 = new HBox();
            hbox4 = new HBox();
            hbox5 = new HBox();

            string pathdisplay = path + "numdisplay.png";

            // The display artwork is optional; without the file only the label is drawn.
            if (File.Exists(pathdisplay))
            {
                Image img = new Image();
                // The image is stretched to the scaled 410 by 80 box without keeping its aspect
                // ratio.
                img.Pixbuf = new Gdk.Pixbuf(pathdisplay, ViewUtils.scale(410), ViewUtils.scaleHeight(80), false);
                fixbackgroung.Put(img, ViewUtils.scale(30), ViewUtils.scaleHeight(80));
            }

            displayEntry = new Label();
            // DisplayValue is still null here, so the label starts empty.
            displayEntry.Text = DisplayValue;
            displayEntry.SetSizeRequest(ViewUtils.scale(410), ViewUtils.scaleHeight(60));

            // Right-aligned like a calculator display, with a font size that passes through the
            // same width scaling.
            displayEntry.Xalign = 1;
            FontDescription font = FontDescription.FromString("Sans " + ViewUtils.scale(40));
            displayEntry.ModifyFont(font);

            // Each digit button repeats one setup: Caracter is what onKeyboardClickEvent appends,
            // both image paths name the same file, and changeImage follows StateChanged. Rows are
            // filled in this order: 1-3 go into hbox4, 4-6 into hbox3, 7-9 into hbox2, and 0 and
            // the point into hbox5.
            KeyBoardButton tela = new KeyBoardButton(30);
            tela.ShowLabel = true;
            tela.Path1 = path + "numbutton.png";
            tela.Path2 = path + "numbutton.png";
            tela.Caracter = "1";
            tela.ShiftCaracter = "1";

            tela.SetImage(tela.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            tela.StateChanged += tela.changeImage;
            tela.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox4.PackStart(tela, false, false, (uint)ViewUtils.scale(5));
            tela.Clicked += onKeyboardClickEvent;




            KeyBoardButton SpaceBar = new KeyBoardButton(30);
            SpaceBar.ShowLabel = true;
            SpaceBar.Path1 = path + "numbutton.png";
            SpaceBar.Path2 = path + "numbutton.png";
            SpaceBar.Caracter = "2";
            SpaceBar.ShiftCaracter = "2";

            SpaceBar.SetImage(SpaceBar.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            SpaceBar.StateChanged += SpaceBar.changeImage;
            SpaceBar.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox4.PackStart(SpaceBar, false, false, (uint)ViewUtils.scale(5));
            SpaceBar.Clicked += onKeyboardClickEvent;




            KeyBoardButton nameform = new KeyBoardButton(30);
            nameform.ShowLabel = true;
            nameform.Path1 = path + "numbutton.png";
            nameform.Path2 = path + "numbutton.png";
            nameform.Caracter = "3";
            nameform.ShiftCaracter = "3";

            nameform.SetImage(nameform.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            nameform.StateChanged += nameform.changeImage;
            nameform.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox4.PackStart(nameform, false, false, (uint)ViewUtils.scale(5));
            nameform.Clicked += onKeyboardClickEvent;


            KeyBoardButton delete = new KeyBoardButton(30);
            delete.ShowLabel = true;
            delete.Path1 = path + "numbutton.png";
            delete.Path2 = path + "numbutton.png";
            delete.Caracter = "4";
            delete.ShiftCaracter = "4";

            delete.SetImage(delete.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            delete.StateChanged += delete.changeImage;
            delete.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox3.PackStart(delete, false, false, (uint)ViewUtils.scale(5));
            delete.Clicked += onKeyboardClickEvent;


            KeyBoardButton reset = new KeyBoardButton(30);
            reset.ShowLabel = true;
            reset.Path1 = path + "numbutton.png";
            reset.Path2 = path + "numbutton.png";
            reset.Caracter = "5";
            reset.ShiftCaracter = "5";

            reset.SetImage(reset.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            reset.StateChanged += reset.changeImage;
            reset.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox3.PackStart(reset, false, false, (uint)ViewUtils.scale(5));
            reset.Clicked += onKeyboardClickEvent;


            KeyBoardButton enter = new KeyBoardButton(30);
            enter.ShowLabel = true;
            enter.Path1 = path + "numbutton.png";
            enter.Path2 = path + "numbutton.png";
            enter.Caracter = "6";
            enter.ShiftCaracter = "6";

            enter.SetImage(enter.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            enter.StateChanged += enter.changeImage;
            enter.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox3.PackStart(enter, false, false, (uint)ViewUtils.scale(5));
            enter.Clicked += onKeyboardClickEvent;


            KeyBoardButton cancel = new KeyBoardButton(30);
            cancel.ShowLabel = true;
            cancel.Path1 = path + "numbutton.png";
            cancel.Path2 = path + "numbutton.png";
            cancel.Caracter = "7";
            cancel.ShiftCaracter = "7";

            cancel.SetImage(cancel.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            cancel.StateChanged += cancel.changeImage;
            cancel.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox2.PackStart(cancel, false, false, (uint)ViewUtils.scale(5));
            cancel.Clicked += onKeyboardClickEvent;


            KeyBoardButton paydispatch = new KeyBoardButton(30);
            paydispatch.ShowLabel = true;
            paydispatch.Path1 = path + "numbutton.png";
            paydispatch.Path2 = path + "numbutton.png";
            paydispatch.Caracter = "8";
            paydispatch.ShiftCaracter = "8";

            paydispatch.SetImage(paydispatch.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            paydispatch.StateChanged += paydispatch.changeImage;
            paydispatch.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox2.PackStart(paydispatch, false, false, (uint)ViewUtils.scale(5));
            paydispatch.Clicked += onKeyboardClickEvent;


            KeyBoardButton delivery = new KeyBoardButton(30);
            delivery.ShowLabel = true;
            delivery.Path1 = path + "numbutton.png";
            delivery.Path2 = path + "numbutton.png";
            delivery.Caracter = "9";
            delivery.ShiftCaracter = "9";

            delivery.SetImage(delivery.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            delivery.StateChanged += delivery.changeImage;
            delivery.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox2.PackStart(delivery, false, false, (uint)ViewUtils.scale(5));
            delivery.Clicked += onKeyboardClickEvent;



            // Zero is the only wide digit key, 190 against 90, and uses its own image.
            KeyBoardButton zero = new KeyBoardButton(30);
            zero.ShowLabel = true;
            zero.Path1 = path + "numzero.png";
            zero.Path2 = path + "numzero.png";
            zero.Caracter = "0";
            zero.ShiftCaracter = "0";

            zero.SetImage(zero.Path1, ViewUtils.scale(190), ViewUtils.scaleHeight(90));
            zero.StateChanged += zero.changeImage;
            zero.SetSizeRequest(ViewUtils.scale(190), ViewUtils.scaleHeight(90));
            hbox5.PackStart(zero, false, false, (uint)ViewUtils.scale(5));
            zero.Clicked += onKeyboardClickEvent;

            // Its Caracter "." is what onKeyboardClickEvent checks to refuse a second point.
            KeyBoardButton ponto = new KeyBoardButton(30);
            ponto.ShowLabel = true;
            ponto.Path1 = path + "numbutton.png";
            ponto.Path2 = path + "numbutton.png";
            ponto.Caracter = ".";
            ponto.ShiftCaracter = ".";

            ponto.SetImage(ponto.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            ponto.StateChanged += ponto.changeImage;
            ponto.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            hbox5.PackStart(ponto, false, false, (uint)ViewUtils.scale(5));
            ponto.Clicked += onKeyboardClickEvent;



            // An invisible spacer at the top of the control column. Its height is 0, so only its
            // padding takes vertical space.
            EventBox espcoVier = new EventBox();
            espcoVier.SetSizeRequest(ViewUtils.scale(50), 0);
            espcoVier.VisibleWindow = false;
            vbox2.PackStart(espcoVier, false, false, (uint)ViewUtils.scale(5));



            // The hide button closes the window through its own delegate instead of
            // onKeyboardClickEvent, so that handler never sees the "Hide" value.
            KeyBoardButton keyboard = new KeyBoardButton(30);
            keyboard.Path1 = path + "numkeyboard.png";
            keyboard.Path2 = path + "numkeyboard.png";
            keyboard.Caracter = "Hide";
            keyboard.ShiftCaracter = "Hide";

            keyboard.SetImage(keyboard.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            keyboard.StateChanged += keyboard.changeImage;
            keyboard.Clicked += delegate (object a, EventArgs b)
            {
                this.Destroy();
            };
            keyboard.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            vbox2.PackStart(keyboard, false, false, (uint)ViewUtils.scale(5));



            // Its Caracter "BackSpace" is the exact string onKeyboardClickEvent tests in order to
            // delete instead of append.
            KeyBoardButton backspace = new KeyBoardButton(30);
            backspace.Path1 = path + "numbackspace.png";
            backspace.Path2 = path + "numbackspace.png";
            backspace.Caracter = "BackSpace";
            backspace.ShiftCaracter = "BackSpace";

            backspace.SetImage(backspace.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            backspace.StateChanged += backspace.changeImage;
            backspace.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
            vbox2.PackStart(backspace, false, false, (uint)ViewUtils.scale(5));
            backspace.Clicked += onKeyboardClickEvent;


            // The Enter key is 190 tall against 90 for the other keys. Its constructor argument is
            // smaller on Unix than on other platforms.
            KeyBoardButton enterbut = new KeyBoardButton(Environment.OSVersion.Platform == PlatformID.Unix ? 20 : 25);
            enterbut.ShowLabel = true;
            enterbut.Path1 = path + "numenter.png";
            enterbut.Path2 = path + "numenter.png";
            enterbut.Caracter = "Enter";
            enterbut.ShiftCaracter = "Enter";

            enterbut.SetImage(enterbut.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(190));
            enterbut.StateChanged += enterbut.changeImage;
            enterbut.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(190));
            vbox2.PackStart(enterbut, false, false, (uint)ViewUtils.scale(5));
            // Wired straight to HandleEnterClicked, so "Enter" is never appended as text.
            enterbut.Clicked += HandleEnterClicked;


            // The label is placed within the display image's area, 10 below its top edge, so the
            // digits appear inside the artwork.
            fixbackgroung.Put(displayEntry, ViewUtils.scale(30), ViewUtils.scaleHeight(90));

            // hbox1 is empty, so the first visible row of digits is 7-9.
            vbox1.PackStart(hbox1, false, false, (uint)ViewUtils.scale(5));
            vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(5));
            vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(5));
            vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(5));
            vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(5));

            hboxMaster.PackStart(vbox1, false, false, 0);
            hboxMaster.PackStart(vbox2, false, false, (uint)ViewUtils.scale(5));

            VBox vboxtitle = new VBox();
            titleLabel.SetSizeRequest(ViewUtils.scale(460),ViewUtils.scaleHeight(35));
            titleLabel.Xalign = 0;
            vboxtitle.Add(titleLabel);

            fixbackgroung.Put(vboxtitle, ViewUtils.scale(30),ViewUtils.scaleHeight(30));
            // The keypad starts below the title and display, at a scaled height of 200.
            fixbackgroung.Put(hboxMaster, ViewUtils.scale(30), ViewUtils.scaleHeight(200));
            // The window holds only the Fixed background; every other widget hangs from it.
            Add(fixbackgroung);
            ShowAll();
        }

        /// <summary>
        /// Handles the handle enter clicked.
        /// </summary>
        private void HandleEnterClicked(object sender, EventArgs e)
        {
            double value;
            // Null or empty text leaves the window open and raises nothing.
            if (DisplayValue == null) return;
            if (DisplayValue.Length == 0) return;
            // The keypad always uses '.' for the point, so it is swapped for the culture's
            // currency decimal separator first. Under a culture with ',' as that separator, "12.5"
            // reaches TryGetDouble as "12,5". If parsing fails, the window stays open for
            // correction.
            if (StringUtils.TryGetDouble((DisplayValue.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)), out value))
            {
                OnOKClickedEvent(value);
                // The window is destroyed only after the subscribers have received the value.
                this.Destroy();
            }
        }

        #endregion
    }
}
