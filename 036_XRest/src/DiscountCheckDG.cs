/*
 * Shows a read-only popup summary of a board's discount before it is applied: the total with the
 * service charge, the amount before taxes, the discount and the resulting total. The constructor
 * computes every figure once, from the passed totals and the global discount settings, and redoes
 * the discount and total for Brazilian clients. Confirm (button or Enter) turns a fixed discount
 * value into a percentage in the globals, caps it at the employee's maximum and asks the item
 * selection window to refresh the board's discounts. Back (button or Escape) restores the previous
 * discount globals from their Old copies instead. Either path destroys the window.
 */
using System;
using Gtk;
using Gdk;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace XRest {

    public class DiscountCheckDG : Gtk.Window {

        //Externo
        public string title;
        /// <summary>
        /// Copies of the constructor arguments. The constructor adds the service charge into
        /// totalValue, so every later use of totalValue, including the percentage conversion on
        /// confirm, already includes it.
        /// </summary>
        public int boardNumber;
        public int employeeNumber;
        public decimal totalValue;
        public decimal discountValue;
        public decimal totalTaxes;
        public decimal totalShippingCosts;
        public decimal totalServiceTaxes;
        
        //Widgets
        Fixed fx_main;
        XDctrButtonWT bt_confirm;
        XDctrButtonWT ev_exit;
        Label lb_ori;
        Label lb_dis;
        Label lb_tot;
        Label lb_totpt;
        
        //Entrys
        Entry focusout;
        /// <summary>
        /// All four value entries are insensitive and non-editable, so the dialog only displays
        /// figures and never reads user input.
        /// </summary>
        Entry tx_ori;
        Entry tx_dis;
        Entry tx_tot;
        Entry tx_totpt;

        /// <summary>
        /// The Popup window type with Modal and TransientFor set keeps the dialog above
        /// parentWindow and blocks input to it until the dialog is destroyed.
        /// </summary>
        public DiscountCheckDG(string _title, int _boardNumber, int _employeeNumber, decimal _totalValue,
            decimal _discountValue, decimal _totalTaxes, Gtk.Window parentWindow, decimal _totalShippingCosts , decimal _totalServiceTaxes) : base(Gtk.WindowType.Popup) {

            this.Decorated = false;
            this.SetDefaultSize(ViewUtils.scale(700), ViewUtils.scaleHeight(450));
            this.DeleteEvent += new Gtk.DeleteEventHandler(DiscountCheckDG_Delete);
            this.WindowPosition = WindowPosition.Center;
            this.Modal = true;
            this.TransientFor = parentWindow;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            title = _title;
            boardNumber = _boardNumber;
            employeeNumber = _employeeNumber;
            totalValue = _totalValue;
            discountValue = _discountValue ;
            totalTaxes = _totalTaxes;
            totalShippingCosts = _totalShippingCosts;
            totalServiceTaxes = _totalServiceTaxes;
            // The service charge is folded into the displayed total here, so a total of 100.00
            // with a service charge of 10.00 gives totalValue 110.00 for every figure below.
            totalValue += totalServiceTaxes;

            fx_main = new Fixed();
            fx_main.WidthRequest = ViewUtils.scale(700);
            fx_main.HeightRequest = ViewUtils.scaleHeight(450);
            Add(fx_main);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, ViewUtils.scale(700), ViewUtils.scaleHeight(450));

            lb_totpt = new Label(Language.Translate(10207));
            lb_totpt.WidthRequest = ViewUtils.scale(300);
            lb_totpt.HeightRequest = ViewUtils.scaleHeight(60);
            lb_totpt.Justify = Justification.Left;
            lb_totpt.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_totpt.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            lb_totpt.Xalign = 0;
            fx_main.Put(lb_totpt, ViewUtils.scale(25), ViewUtils.scaleHeight(25));

            lb_ori = new Label(Language.Translate(10202));
            lb_ori.WidthRequest = ViewUtils.scale(300);
            lb_ori.HeightRequest = ViewUtils.scaleHeight(60);
            lb_ori.Justify = Justification.Left;
            lb_ori.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_ori.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            lb_ori.Xalign = 0;
            fx_main.Put(lb_ori, ViewUtils.scale(25), ViewUtils.scaleHeight(120));

            lb_dis = new Label(Language.Translate(10200));
            lb_dis.WidthRequest = ViewUtils.scale(300);
            lb_dis.HeightRequest = ViewUtils.scaleHeight(60);
            lb_dis.Justify = Justification.Left;
            lb_dis.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_dis.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            lb_dis.Xalign = 0;
            fx_main.Put(lb_dis, ViewUtils.scale(25), ViewUtils.scaleHeight(215));

            lb_tot = new Label(Language.Translate(10203));
            lb_tot.WidthRequest = ViewUtils.scale(300);
            lb_tot.HeightRequest = ViewUtils.scaleHeight(60);
            lb_tot.Justify = Justification.Left;
            lb_tot.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_tot.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            lb_tot.Xalign = 0;
            fx_main.Put(lb_tot, ViewUtils.scale(25), ViewUtils.scaleHeight(310));

            tx_totpt = new Entry();
            tx_totpt.WidthRequest = ViewUtils.scale(300);
            tx_totpt.HeightRequest = ViewUtils.scaleHeight(60);
            tx_totpt.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            tx_totpt.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            tx_totpt.Sensitive = false;
            tx_totpt.IsEditable = false;
            tx_totpt.Xalign = 1;
            // Rounds halves away from zero, so 12.345 shows as 12.35.
            tx_totpt.Text = Math.Round(totalValue, 2, MidpointRounding.AwayFromZero).ToString("0.00");
            fx_main.Put(tx_totpt, ViewUtils.scale(335), ViewUtils.scaleHeight(25));

            tx_ori = new Entry();
            tx_ori.WidthRequest = ViewUtils.scale(300);
            tx_ori.HeightRequest = ViewUtils.scaleHeight(60);
            tx_ori.IsEditable = false;
            tx_ori.Sensitive = false;
            tx_ori.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            tx_ori.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            tx_ori.Xalign = 1;
            // Math.Round without a mode rounds halves to even, and ToString without a format
            // string can show fewer than two decimals, unlike the other entries, which use "0.00".
            tx_ori.Text = Math.Round((totalValue - totalTaxes), 2).ToString();
            fx_main.Put(tx_ori, ViewUtils.scale(335), ViewUtils.scaleHeight(120));

            tx_dis = new Entry();
            tx_dis.WidthRequest = ViewUtils.scale(300);
            tx_dis.HeightRequest = ViewUtils.scaleHeight(60);
            tx_dis.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            tx_dis.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            tx_dis.Sensitive = false;
            tx_dis.IsEditable = false;
            tx_dis.Xalign = 1;

            // A nonzero GlobalDiscountValue means a fixed amount was chosen, and the expression
            // reduces to exactly that amount. Otherwise the global percentage is applied to the
            // total minus shipping, so shipping is never discounted, while the service charge
            // stays in the base.
            if (GlobalVars.GlobalDiscountValue != 0) {
                tx_dis.Text = (totalValue - (totalValue - GlobalVars.GlobalDiscountValue)).ToString("0.00");
            } else
            {                
                tx_dis.Text = Function.CalculateDiscountValue(totalValue - totalShippingCosts, GlobalVars.GlobalDiscountPercentage).ToString("0.00");
            }

            fx_main.Put(tx_dis, ViewUtils.scale(335), ViewUtils.scaleHeight(215));

            tx_tot = new Entry();
            tx_tot.WidthRequest = ViewUtils.scale(300);
            tx_tot.HeightRequest = ViewUtils.scaleHeight(60);
            tx_tot.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            tx_tot.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            tx_tot.Sensitive = false;
            tx_tot.IsEditable = false;
            tx_tot.Xalign = 1;

            if (GlobalVars.GlobalXConfigBE.ServiceTaxAfterDiscount)
            {
                // Subtracts the discount, then re-adds the service charge scaled to the discounted
                // amount. Example: totalValue 110, discount 11, service 10 gives 99 + 99 × 10 /
                // 110 = 108.00. A totalValue of zero makes this division throw.
                tx_tot.Text = (totalValue - StringUtils.StringToDecimal(tx_dis.Text) + (totalValue - StringUtils.StringToDecimal(tx_dis.Text)) * totalServiceTaxes / totalValue).ToString("0.00"); ;
            }
            else
            {

                // Here the service charge is already part of the inclusive total.
                tx_tot.Text = (totalValue - StringUtils.StringToDecimal(tx_dis.Text)).ToString("0.00"); ;

            }

            fx_main.Put(tx_tot, ViewUtils.scale(335), ViewUtils.scaleHeight(310));

            // Brazilian clients get their own calculation, which replaces the discount and total
            // computed above while the earlier values are overwritten.
            if (SolroMex.ClientCountryCode == Convert.ToInt32(RalnoRa.Utils.CountryCode.BR)) {

                tx_totpt.Text = Math.Round(totalValue, 2, MidpointRounding.AwayFromZero).ToString("0.00");

                if (GlobalVars.GlobalDiscountValue != 0) {
                    tx_dis.Text = (totalValue - (totalValue - GlobalVars.GlobalDiscountValue)).ToString("0.00");
                }
                else if (GlobalVars.GlobalXConfigBE.ServiceTaxAfterDiscount)
                {
                    // When the service charge is applied after the discount, it stays in the base.
                    // In the branch below it is removed first, so the percentage discounts only
                    // the goods.
                    tx_dis.Text = Function.CalculateDiscountValue(totalValue - totalShippingCosts, GlobalVars.GlobalDiscountPercentage).ToString();
                }
                else
                {
                    // No "0.00" format is used here, so the text carries however many decimals the
                    // calculated discount has.
                    tx_dis.Text = Function.CalculateDiscountValue(totalValue - totalShippingCosts - totalServiceTaxes , GlobalVars.GlobalDiscountPercentage).ToString();
                }

                // The total is read back from the displayed texts, so it is the rounded subtotal
                // minus the discount, with no service-charge rescaling. For example, 110.00 −
                // 10.00 = 100.00.
                tx_tot.Text = (StringUtils.StringToDecimal(tx_totpt.Text) - StringUtils.StringToDecimal(tx_dis.Text)).ToString("0.00");
            }

            ev_exit = new XDctrButtonWT(ButtonType.Back);
            ev_exit.WidthRequest = ViewUtils.scale(100);
            ev_exit.HeightRequest = ViewUtils.scaleHeight(40);
            ev_exit.CanFocus = true;
            ev_exit.Clicked += HandleEvExit;
            fx_main.Put(ev_exit, ViewUtils.scale(465), ViewUtils.scaleHeight(375));

            bt_confirm = new XDctrButtonWT(ButtonType.Confirm);
            bt_confirm.WidthRequest = ViewUtils.scale(100);
            bt_confirm.HeightRequest = ViewUtils.scaleHeight(40);
            bt_confirm.CanFocus = true;
            bt_confirm.Clicked += HandleBtConfirm;
            fx_main.Put(bt_confirm, ViewUtils.scale(575), ViewUtils.scaleHeight(375));

            // An invisible entry placed outside the visible area takes the initial focus, so no
            // visible widget is focused and the key handler below sees Enter and Escape.
            focusout = new Entry();
            focusout.Visibility = false;
            fx_main.Put(focusout, 1000, 1000);
            Focus = focusout;

            this.KeyReleaseEvent += OnKeyReleaseEvent;

        }

        /// <summary>
        /// Enter on either the keypad or the main keyboard confirms, and Escape cancels, through
        /// the same handlers as the buttons, which are called with a null sender.
        /// </summary>
        void OnKeyReleaseEvent(object o, KeyReleaseEventArgs args) {

            if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return) {
                HandleBtConfirm(null);
            }
            else if (args.Event.Key == Gdk.Key.Escape) {
                HandleEvExit(null);
            }

        }

        void HandleBtConfirm(XDctrButtonWT sender) {

            // A fixed discount value is converted into an equivalent percentage and then cleared,
            // so after confirming only GlobalDiscountPercentage holds the discount.
            if (GlobalVars.GlobalDiscountValue != 0) {
                if (GlobalVars.GlobalXConfigBE.ServiceTaxAfterDiscount)
                {
                    // Example: value 5, totalValue 110, shipping 10 gives 5 × 100 / 100 = 5%. The
                    // branch below also removes the service charge from the base, which gives a
                    // larger percentage for the same value.
                    GlobalVars.GlobalDiscountPercentage = (GlobalVars.GlobalDiscountValue * 100) / (totalValue - totalShippingCosts );
                }
                else
                {
                    GlobalVars.GlobalDiscountPercentage = (GlobalVars.GlobalDiscountValue * 100) / (totalValue - totalShippingCosts -totalServiceTaxes );
                }
                GlobalVars.GlobalDiscountValue = 0;
            }

            // A maximum of zero disables the cap. Otherwise any percentage at or above the maximum
            // is replaced by the maximum.
            decimal maxDiscount = Function.GetMaxDiscount(GlobalVars.GlobalEmployeeNumber);

            if (maxDiscount != 0 && GlobalVars.GlobalDiscountPercentage >= maxDiscount) {
                GlobalVars.GlobalDiscountPercentage = maxDiscount;
            }

            // The board's discounts are refreshed from the updated globals before the window is
            // destroyed.
            ItemsSelectionWT.GetInstance().UpdateDiscounts(boardNumber, null);
            this.Destroy();
            this.Dispose();

        }

        void HandleEvExit(XDctrButtonWT sender) {

            // Cancelling puts back the percentage and value saved in the Old globals, discarding
            // any discount set before this dialog opened.
            GlobalVars.GlobalDiscountPercentage = GlobalVars.GlobalDiscountPercentageOld;
            GlobalVars.GlobalDiscountValue = GlobalVars.GlobalDiscountValueOld;
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Setting RetVal to true stops GTK's default delete handling, since the window has already
        /// destroyed itself.
        /// </summary>
        void DiscountCheckDG_Delete(object sender, Gtk.DeleteEventArgs args) {
            this.Destroy();
            args.RetVal = true;
        }

        /// <summary>
        /// Inspects the character at the cursor position after an insertion. Anything other than a
        /// digit, '.' or '-' is selected and deleted. A second '.', or a '-' that is not the first
        /// character, is removed the same way. Any exception, such as reading past the end of the
        /// text, is swallowed, leaving the text unchanged.
        /// </summary>
        void OnlyNumbers(object o, TextInsertedArgs args) {
            try {
                int pos = ((Entry)o).Position;
                char caracter;
                char.TryParse(((Entry)o).GetChars(pos, pos + 1)[0].ToString(), out caracter);
                if (caracter < '0' || caracter > '9') {
                    if (caracter != '.' && caracter != '-') {
                        ((Entry)o).SelectRegion(pos, pos + 1);
                        ((Entry)o).DeleteSelection();
                    }
                }
                if (caracter == '.' && ((Entry)o).Text.LastIndexOf(".") != ((Entry)o).Text.IndexOf(".") ||
                    caracter == '-' && ((Entry)o).Text.LastIndexOf("-") != 0) {
                    ((Entry)o).SelectRegion(pos, pos + 1);
                    ((Entry)o).DeleteSelection();
                }
            }
            catch (Exception) { }
        }
    }
}
