/*
 * Shows a small borderless modal dialog with two ways to work out a fractional quantity, and hands
 * the result to the caller through OnReturn. The left button opens a converter that reads two
 * decimals and returns the second divided by the first. The right button opens a converter that
 * reads a whole number n and returns 1/n. Each converter hides this window and opens a modal child
 * window over it. A valid OK raises OnReturn with the result rounded to six places, then destroys
 * both windows; Cancel destroys both without a value. The keyboardButton and currentFocusedObject
 * fields belong to whichever converter is open: focusing an entry enables the button and records
 * the entry, and the button writes a numeric-keyboard result into that entry.
 */
using System;
namespace XRest
{
    public class FTecnicaFacilitadorUI : Gtk.Window
    {

        #region Events
        /// <summary>
        /// Receives the computed fraction after it has been rounded to six decimal places.
        /// </summary>
        public delegate void ReturnValueHandler(decimal Value);
        /// <summary>
        /// Raised only when OK is clicked with valid input in either converter; the exit and cancel
        /// paths close the windows without raising it.
        /// </summary>
        public event ReturnValueHandler OnReturn;

        #endregion

        #region Personal Attributes
        /// <summary>
        /// Holds the unrounded result. Each OK handler resets it to zero before parsing, so
        /// rejected input leaves it at zero.
        /// </summary>
        decimal ReturnQuantity = 0;
        /// <summary>
        /// Each converter replaces this with its own button, so ActivateKeyboard and OpenKeyboard
        /// always act on the one created most recently.
        /// </summary>
        XDctrButtonWT keyboardButton;
        /// <summary>
        /// The last focused EntryXD, which OpenKeyboard writes into. It is not cleared when a
        /// converter closes.
        /// </summary>
        object currentFocusedObject;
        #endregion


        /// <summary>
        /// Builds the chooser on a fixed background of scaled size 300x150: two tall option buttons
        /// side by side and a short exit button under the right one. ShowAll runs at the end, so
        /// constructing the window also displays it.
        /// </summary>
        public FTecnicaFacilitadorUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {

            Decorated = false;
            WindowPosition = Gtk.WindowPosition.Center;
            TransientFor = parent;

            // Modal and transient for the parent, so the parent takes no input while this dialog
            // is open.
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            this.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);

            Gtk.Fixed fx_background = new Gtk.Fixed();

            fx_background.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            fx_background.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_background, RalnoRa.Utils.ViewUtils.scale(300), RalnoRa.Utils.ViewUtils.scaleHeight(150));
            this.Add(fx_background);

            // Left option at (10,10). Despite its variable name, it is wired to
            // QuantityModifierClick, the two-value converter.
            XDctrButtonWT dosageModifier = new XDctrButtonWT();

            dosageModifier.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);

            dosageModifier.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(80);

            dosageModifier.Text = RalnoRa.Utils.Localization.Language.Translate(10302);

            dosageModifier.Clicked += QuantityModifierClick;

            fx_background.Put(dosageModifier, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(10));

            // Right option, placed at (155,10) further down. It is wired to DosageModifierClick,
            // the whole-number converter.
            XDctrButtonWT dosageVolume = new XDctrButtonWT();

            dosageVolume.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);

            dosageVolume.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(80);

            dosageVolume.Text = RalnoRa.Utils.Localization.Language.Translate(14182);

            dosageVolume.Clicked += DosageModifierClick;

            // Exit is half the height of the option buttons, so it fits below them at y 100: 100 +
            // 40 = 140, inside the 150 height.
            XDctrButtonWT exitButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);

            exitButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);

            exitButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);

            exitButton.Clicked += ExitClicked;

            fx_background.Put(exitButton, RalnoRa.Utils.ViewUtils.scale(155), RalnoRa.Utils.ViewUtils.scaleHeight(100));

            fx_background.Put(dosageVolume, RalnoRa.Utils.ViewUtils.scale(155), RalnoRa.Utils.ViewUtils.scaleHeight(10));
            this.ShowAll();
        }

        /// <summary>
        /// Closes the chooser without raising OnReturn.
        /// </summary>
        void ExitClicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        /// <summary>
        /// Opens the whole-number converter: one integer entry, plus OK, Cancel and a keyboard
        /// button. The chooser is only hidden, not destroyed, so the OK and Cancel closures can
        /// still destroy it when the converter closes.
        /// </summary>
        void DosageModifierClick(XDctrButtonWT button)
        {
            this.HideAll();

            Gtk.Window Window_DosageConverter = new Gtk.Window(Gtk.WindowType.Toplevel);
            Window_DosageConverter.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            Window_DosageConverter.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);
            Window_DosageConverter.Decorated = false;
            Window_DosageConverter.WindowPosition = Gtk.WindowPosition.Center;

            Window_DosageConverter.Modal = true;
            Window_DosageConverter.TransientFor = this;
            Window_DosageConverter.TypeHint = Gdk.WindowTypeHint.Dialog;
            Gtk.Fixed fx_background = new Gtk.Fixed();
            fx_background.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            fx_background.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_background, RalnoRa.Utils.ViewUtils.scale(300), RalnoRa.Utils.ViewUtils.scaleHeight(150));

            Window_DosageConverter.Add(fx_background);

            Gtk.Label lb_QuantityVolume = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(14184));
            lb_QuantityVolume.Xalign = 0;
            lb_QuantityVolume.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            lb_QuantityVolume.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            SkinUtilsUI.Font.SetLabelFontColor(lb_QuantityVolume);

            fx_background.Put(lb_QuantityVolume, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(40));


            EntryXD txDosage = new EntryXD();

            txDosage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            txDosage.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            // Integer format with no minus sign, so the entry holds a whole count or text that
            // does not parse.
            txDosage.Format = EntryXD.FormatType.Integer;
            txDosage.AcceptsNegativeSignal = false;
            fx_background.Put(txDosage, RalnoRa.Utils.ViewUtils.scale(155), RalnoRa.Utils.ViewUtils.scaleHeight(40));

            XDctrButtonWT okButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);

            okButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(110);

            okButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);

            // Takes the reciprocal of the count: 8 gives 0.125, and 3 gives 0.3333… Zero, empty or
            // unparsable text leaves tmpDosage at 0, so the click does nothing and the window
            // stays open.
            okButton.Clicked += delegate
            {
                ReturnQuantity = 0;
                int tmpDosage = 0;
                int.TryParse(txDosage.Text, out tmpDosage);

                if (tmpDosage > 0)
                {

                    ReturnQuantity = 1.00m / (decimal)tmpDosage;

                    // Rounds at six places, away from zero: 1/7 = 0.1428571… becomes 0.142857. The
                    // child window is destroyed first, then the hidden chooser.
                    OnReturn(Math.Round(ReturnQuantity, 6, MidpointRounding.AwayFromZero));
                    Window_DosageConverter.Destroy();
                    this.Destroy();
                }

            };
            fx_background.Put(okButton, RalnoRa.Utils.ViewUtils.scale(60), RalnoRa.Utils.ViewUtils.scaleHeight(100));

            XDctrButtonWT cancelButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);

            cancelButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(110);

            cancelButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);

            // Closes both the converter and the hidden chooser; the caller receives no value.
            cancelButton.Clicked += delegate
            {

                Window_DosageConverter.Destroy();
                this.Destroy();
            };

            fx_background.Put(cancelButton, RalnoRa.Utils.ViewUtils.scale(180), RalnoRa.Utils.ViewUtils.scaleHeight(100));

            // Starts disabled; ActivateKeyboard enables it once the entry has focus.
            keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            keyboardButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(40);
            keyboardButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;
            fx_background.Put(keyboardButton, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(100));

            // Only this entry reports focus, so it is the only target OpenKeyboard can fill in
            // this converter.
            txDosage.FocusInEvent += ActivateKeyboard;

            Window_DosageConverter.ShowAll();
        }
        /// <summary>
        /// Opens the two-value converter: two decimal entries with labels, plus OK, Cancel and a
        /// keyboard button, laid out in the same scaled 300x150 frame. As in the other converter,
        /// the chooser is hidden and later destroyed by the OK or Cancel closures.
        /// </summary>
        void QuantityModifierClick(XDctrButtonWT button)
        {

            this.HideAll();

            Gtk.Window Window_QuantityConverter = new Gtk.Window(Gtk.WindowType.Toplevel);
            Window_QuantityConverter.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            Window_QuantityConverter.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);
            Window_QuantityConverter.Decorated = false;
            Window_QuantityConverter.WindowPosition = Gtk.WindowPosition.Center;

            Window_QuantityConverter.Modal = true;
            Window_QuantityConverter.TransientFor = this;
            Window_QuantityConverter.TypeHint = Gdk.WindowTypeHint.Dialog;
            Gtk.Fixed fx_background = new Gtk.Fixed();
            fx_background.WidthRequest = RalnoRa.Utils.ViewUtils.scale(300);
            fx_background.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(150);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_background, RalnoRa.Utils.ViewUtils.scale(300), RalnoRa.Utils.ViewUtils.scaleHeight(150));

            Window_QuantityConverter.Add(fx_background);

            Gtk.Label lb_QuantityDosage = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(14183));
            lb_QuantityDosage.Xalign = 0;
            lb_QuantityDosage.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            lb_QuantityDosage.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            SkinUtilsUI.Font.SetLabelFontColor(lb_QuantityDosage);

            fx_background.Put(lb_QuantityDosage, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(15));


            EntryXD txQttgarrafa = new EntryXD();
            txQttgarrafa.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            txQttgarrafa.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            // Both entries accept decimals without a minus sign.
            txQttgarrafa.Format = EntryXD.FormatType.Decimal;
            txQttgarrafa.AcceptsNegativeSignal = false;
            fx_background.Put(txQttgarrafa, RalnoRa.Utils.ViewUtils.scale(155), RalnoRa.Utils.ViewUtils.scaleHeight(15));

            Gtk.Label lb_QuantityAmount = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(14185));
            lb_QuantityAmount.Xalign = 0;
            lb_QuantityAmount.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            lb_QuantityAmount.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            SkinUtilsUI.Font.SetLabelFontColor(lb_QuantityAmount);

            fx_background.Put(lb_QuantityAmount, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(55));

            EntryXD txQttdose = new EntryXD();

            txQttdose.WidthRequest = RalnoRa.Utils.ViewUtils.scale(135);
            txQttdose.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
            txQttdose.Format = EntryXD.FormatType.Decimal;
            txQttdose.AcceptsNegativeSignal = false;
            fx_background.Put(txQttdose, RalnoRa.Utils.ViewUtils.scale(155), RalnoRa.Utils.ViewUtils.scaleHeight(55));



            XDctrButtonWT okButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);

            okButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(110);

            okButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);

            // Needs both values positive and the first strictly greater than the second, then
            // returns second/first. For example, 0.7 and 0.05 give 0.05/0.7 = 0.0714285…, rounded
            // to 0.071429. Equal values, a larger second value, or text that fails to parse (left
            // at zero) make the click do nothing.
            okButton.Clicked += delegate
            {
                ReturnQuantity = 0;
                decimal quantityBottle = 0;
                RalnoRa.Utils.StringUtils.TryGetDecimal(txQttgarrafa.Text, out quantityBottle);
                decimal quantityAmount = 0;
                RalnoRa.Utils.StringUtils.TryGetDecimal(txQttdose.Text, out quantityAmount);

                if (quantityBottle > 0 && quantityAmount > 0 && quantityBottle > quantityAmount)
                {

                    ReturnQuantity = quantityAmount / quantityBottle;

                    OnReturn(Math.Round(ReturnQuantity, 6, MidpointRounding.AwayFromZero));
                    Window_QuantityConverter.Destroy();
                    this.Destroy();

                }

            };
            fx_background.Put(okButton, RalnoRa.Utils.ViewUtils.scale(60), RalnoRa.Utils.ViewUtils.scaleHeight(95));

            XDctrButtonWT cancelButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);

            cancelButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(110);

            cancelButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);

            cancelButton.Clicked += delegate
            {

                Window_QuantityConverter.Destroy();
                this.Destroy();
            };

            fx_background.Put(cancelButton, RalnoRa.Utils.ViewUtils.scale(180), RalnoRa.Utils.ViewUtils.scaleHeight(95));

            // Replaces the shared keyboard button field with this window's button, so the focus
            // and keyboard handlers act here.
            keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            keyboardButton.WidthRequest = RalnoRa.Utils.ViewUtils.scale(40);
            keyboardButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;
            fx_background.Put(keyboardButton, RalnoRa.Utils.ViewUtils.scale(10), RalnoRa.Utils.ViewUtils.scaleHeight(95));

            // Both entries report focus to the same handler, which records whichever entry was
            // focused last.
            txQttgarrafa.FocusInEvent += ActivateKeyboard;

            txQttdose.FocusInEvent += ActivateKeyboard;

            Window_QuantityConverter.ShowAll();
        }

        /// <summary>
        /// First disables the keyboard button. It re-enables it only if the sender's exact runtime
        /// type is EntryXD and the sender holds focus; a subclass fails the GetType comparison.
        /// When both checks pass, it also records the sender as the keyboard target.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {

            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// Does nothing until an EntryXD has been recorded. Otherwise it runs a numeric keyboard
        /// over this window, unboxes its result to decimal, and writes it into the entry with
        /// ToString, which uses the current culture's decimal separator.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD e = currentFocusedObject as EntryXD;
                    XDctrNumericKeyboardWT kbn = new XDctrNumericKeyboardWT(this, "");

                    decimal x = (decimal)kbn.Run();

                    e.Text = x.ToString();

                }
        }
    }
}
