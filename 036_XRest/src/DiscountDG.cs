/*
 * Shows a popup choice between discounting by a fixed value or by a percentage, then hands off to
 * the matching entry dialog and closes itself. For a board discount it passes the board, employee
 * and totals on to DiscountValueDG or PercentValueDG. For any other DiscountType it opens
 * LineDiscountDG with a flag that is true for the percentage choice. The V and P keys trigger the
 * same buttons, and Escape or the Back button closes the window without opening anything.
 */
using System;
using Gtk;
using Gdk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace XRest {
    
    public class DiscountDG : Gtk.Window
    {

        Fixed fx_main;

        Button bt_value;
        Button bt_porcentage;
        XDctrButtonWT ev_exit;

        public string title;
        public int boardNumber;
        public int employeeNumber;
        public decimal totalValue;
        public decimal totalTaxes;
        /// <summary>
        /// Kept so the follow-up dialog can be made transient to the original parent, because this
        /// window is destroyed right after opening it.
        /// </summary>
        public Gtk.Window parentWindow;
        /// <summary>
        /// Decides which follow-up dialog opens. DiscountType.Board uses the board dialogs, and
        /// every other value uses LineDiscountDG.
        /// </summary>
        public DiscountType _discountType;
        public decimal totalShippingCosts;
        public decimal totalServiceTaxes;

        public DiscountDG(string _title, int _boardNumber, int _employeeNumber, decimal _totalValue,
            decimal _totalTaxes, Gtk.Window pWindow, DiscountType discountType, decimal _totalShippingCosts, decimal _totalServiceTaxes) : base(Gtk.WindowType.Popup)
        {

            this.Decorated = false;
            this.SetDefaultSize(ViewUtils.scale(700), ViewUtils.scaleHeight(350));
            this.DeleteEvent += new Gtk.DeleteEventHandler(DiscountDG_Delete);
            this.WindowPosition = WindowPosition.Center;
            this.Title = _title;
            this.Modal = true;
            this.parentWindow = pWindow;
            this.TransientFor = pWindow;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            
            title = _title;
            boardNumber = _boardNumber;
            employeeNumber = _employeeNumber;
            totalValue = _totalValue;
            totalTaxes = _totalTaxes;
            totalShippingCosts = _totalShippingCosts;
            totalServiceTaxes = _totalServiceTaxes;
            this._discountType = discountType;

            fx_main = new Fixed();
            fx_main.WidthRequest = ViewUtils.scale(700);
            fx_main.HeightRequest  = ViewUtils.scaleHeight(350);
            Add(fx_main);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, ViewUtils.scale(700),  ViewUtils.scaleHeight(350));

            Label lb_title = new Label(Language.Translate(10200));

            SkinUtilsUI.Font.SetLabelFont(lb_title, true, SkinUtilsUI.Font.FontSize.H1);

            fx_main.Put(lb_title, ViewUtils.scale(25), ViewUtils.scaleHeight(25));

            bt_value = new Button();
            bt_value.WidthRequest = ViewUtils.scale(130);
            bt_value.HeightRequest = ViewUtils.scaleHeight(130);
            bt_value.CanFocus = true;

            VBox vb_value = new VBox();
            Label lb_value = new Label(Language.Translate(10153));
            lb_value.Justify = Justification.Center;
            lb_value.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_value.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(28).ToString()));
            lb_value.HeightRequest = ViewUtils.scaleHeight(100);
            vb_value.PackStart(lb_value, false, true, 0);
            // The "(v)" and "(p)" captions show the keyboard shortcuts handled in
            // OnKeyReleaseEvent.
            vb_value.PackStart(new Label("(v)"),false, false, 0);
            bt_value.Add(vb_value);

            bt_value.Clicked += OnValueButtonClicked;

            fx_main.Put(bt_value, ViewUtils.scale(80), ViewUtils.scaleHeight(80));

            bt_porcentage = new Button();
            bt_porcentage.WidthRequest = ViewUtils.scale(130);
            bt_porcentage.HeightRequest = ViewUtils.scaleHeight(130);
            bt_porcentage.CanFocus = true;

            VBox vb_percentage = new VBox();
            Label lb_porcentage = new Label("%");
            lb_porcentage.Justify = Justification.Center;
            lb_porcentage.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lb_porcentage.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(28).ToString()));
            lb_porcentage.HeightRequest = ViewUtils.scaleHeight(100);
            vb_percentage.PackStart(lb_porcentage, false, true, 0);
            vb_percentage.PackStart(new Label("(p)"), false, false, 0);
            bt_porcentage.Add(vb_percentage);

            bt_porcentage.Clicked += OnPorcentageButtonClicked;

            fx_main.Put(bt_porcentage, ViewUtils.scale(470), ViewUtils.scaleHeight(80));

            ev_exit = new XDctrButtonWT(ButtonType.Back);
            ev_exit.WidthRequest = ViewUtils.scale(130);
            ev_exit.HeightRequest = ViewUtils.scaleHeight(70);
            // Back reacts to the mouse button release rather than Clicked, which is why its
            // handler takes the general (object, EventArgs) signature that Escape can call with
            // two nulls.
            ev_exit.ButtonReleaseEvent += HandleEvExit;
            fx_main.Put(ev_exit, ViewUtils.scale(470), ViewUtils.scaleHeight(255));

            this.KeyReleaseEvent += OnKeyReleaseEvent;

        }

        void OnKeyReleaseEvent(object o, KeyReleaseEventArgs args) {

            // Both letter cases are checked because Gdk reports v and V as different keys. Click()
            // raises the button's Clicked event, so the keys follow the same path as a mouse
            // click.
            if(args.Event.Key == Gdk.Key.v || args.Event.Key == Gdk.Key.V) {
                bt_value.Click();
            }
            else if (args.Event.Key == Gdk.Key.p || args.Event.Key == Gdk.Key.P) {
                bt_porcentage.Click();
            }
            else if (args.Event.Key == Gdk.Key.Escape) {
                HandleEvExit(null, null);
            }

        }

        /// <summary>
        /// The totals are passed through unchanged. Any service-charge adjustment is left to the
        /// dialog that opens.
        /// </summary>
        void OnValueButtonClicked(object sender, EventArgs e) {
            
            if(_discountType == DiscountType.Board) {
                DiscountValueDG discountValueDG = new DiscountValueDG(title, boardNumber, employeeNumber, totalValue,
                totalTaxes, parentWindow, totalShippingCosts, totalServiceTaxes);
                discountValueDG.ShowAll();
            }
            else {
                // The false flag selects value mode in LineDiscountDG. The percentage handler
                // below passes true.
                LineDiscountDG discountDG = new LineDiscountDG(parentWindow, false);
                discountDG.ShowAll();
            }

            // The new dialog is shown before this window is destroyed, so the chooser is replaced
            // by the entry dialog rather than left stacked under it.
            this.Destroy();
            this.Dispose();
        }

        void OnPorcentageButtonClicked(object sender, EventArgs e) {

            if (_discountType == DiscountType.Board) {
                PercentValueDG discountValueDG = new PercentValueDG(title, boardNumber, employeeNumber, totalValue,
                totalTaxes, parentWindow, totalShippingCosts, totalServiceTaxes);
                discountValueDG.ShowAll();
            }
            else {
                LineDiscountDG discountDG = new LineDiscountDG(parentWindow, true);
                discountDG.ShowAll();
            }

            this.Destroy();
            this.Dispose();
        }

        void HandleEvExit(object sender, EventArgs e) {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// RetVal set to true stops GTK's default delete processing after the window destroys
        /// itself.
        /// </summary>
        void DiscountDG_Delete(object sender, Gtk.DeleteEventArgs args) {
            this.Destroy();
            args.RetVal = true;
        }

    }

}
