/*
 * Builds a borderless modal selector window with buttons for cashier opening, inlet, outlet,
 * depletion and closure, each launching its own dialog over this window, plus a cancel button.
 * Every element sits at fixed, scaled coordinates inside one Fixed container. The launched dialogs
 * are shown with ShowAll rather than Run, so the handlers return at once and the selector stays
 * open beneath them. The window closes through Destroy, either from the cancel button or from the
 * delete event.
 */
using RalnoRa.Utils;
using RalnoRa.Entities;
using Gtk;
using static RalnoRa.Utils.Localization;
using XRest.UI_Dialog;

namespace XRest
{
public class CashierOperationSelectorUI : Gtk.Window
{
    public CashierOperationSelectorUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
    {
        // Parent and TransientFor both point at the caller's window so this one stacks over it,
        // and with Modal set, input to the application's other windows is blocked while it is
        // open.
        Parent = parent;
        Decorated = false;
        Modal = true;
        TransientFor = parent;
        TypeHint = Gdk.WindowTypeHint.Dialog;

        SetDefaultSize(ViewUtils.scale(700), ViewUtils.scaleHeight(350));
        this.DeleteEvent += CashierOperationSelector_Delete;
        this.WindowPosition = Gtk.WindowPosition.CenterAlways;

        // Fixed places children at absolute positions, so every size and coordinate below goes
        // through ViewUtils.scale or scaleHeight to stay in proportion with the 700 by 350 window.
        Fixed ui = new Fixed();
        ui.WidthRequest = ViewUtils.scale(700);
        ui.HeightRequest = ViewUtils.scaleHeight(350);
        this.Add(ui);
        SkinUtilsUI.Background.SetFixedBackgroundColor(ui, ViewUtils.scale(700), ViewUtils.scaleHeight(350));

        Label lbNameTablesAndQtdTables = new Label(Language.Translate(20086));
        SkinUtilsUI.Font.SetLabelFont(lbNameTablesAndQtdTables, true, SkinUtilsUI.Font.FontSize.H1);
        ui.Put(lbNameTablesAndQtdTables, ViewUtils.scale(25), ViewUtils.scaleHeight(25));

        XDctrButtonWT btnOpening = new XDctrButtonWT();
        btnOpening.WidthRequest = ViewUtils.scale(100);
        btnOpening.HeightRequest = ViewUtils.scaleHeight(100);
        btnOpening.CanFocus = true;
        btnOpening.Text = Language.Translate(10155);
        btnOpening.Clicked += HandleBtOpening;
        // The operation buttons are 100 wide and their x offsets step by 110 (80, 190, 300, 410,
        // 520), which leaves a 10-unit gap between them before scaling.
        ui.Put(btnOpening, ViewUtils.scale(80), ViewUtils.scaleHeight(100));

        XDctrButtonWT btnInlet = new XDctrButtonWT();
        btnInlet.WidthRequest = ViewUtils.scale(100);
        btnInlet.HeightRequest = ViewUtils.scaleHeight(100);
        btnInlet.CanFocus = true;
        btnInlet.Text = Language.Translate(10156);
        btnInlet.Clicked += HandleBtInlet;
        ui.Put(btnInlet, ViewUtils.scale(190), ViewUtils.scaleHeight(100));

        XDctrButtonWT btnOutlet = new XDctrButtonWT();
        btnOutlet.WidthRequest = ViewUtils.scale(100);
        btnOutlet.HeightRequest = ViewUtils.scaleHeight(100);
        btnOutlet.CanFocus = true;
        btnOutlet.Text = Language.Translate(10157);
        btnOutlet.Clicked += HandleBtOutlet;
        ui.Put(btnOutlet, ViewUtils.scale(300), ViewUtils.scaleHeight(100));

        XDctrButtonWT btnDepletion = new XDctrButtonWT();
        btnDepletion.WidthRequest = ViewUtils.scale(100);
        btnDepletion.HeightRequest = ViewUtils.scaleHeight(100);
        btnDepletion.CanFocus = true;
        btnDepletion.Text = Language.Translate(10158);
        btnDepletion.Clicked += HandleBtDepletion;
        ui.Put(btnDepletion, ViewUtils.scale(410), ViewUtils.scaleHeight(100));

        // Offline mode disables only the inlet, outlet and depletion buttons; opening, closure and
        // the cancel button stay usable.
        if (GlobalVars.IsOffline)
        {
            btnInlet.Sensitive = false;
            btnOutlet.Sensitive = false;
            btnDepletion.Sensitive = false;
        }

        XDctrButtonWT btnClosure = new XDctrButtonWT();
        btnClosure.WidthRequest = ViewUtils.scale(100);
        btnClosure.HeightRequest = ViewUtils.scaleHeight(100);
        btnClosure.CanFocus = true;
        btnClosure.Text = Language.Translate(10168);
        btnClosure.Clicked += HandleBtClosure;
        ui.Put(btnClosure, ViewUtils.scale(520), ViewUtils.scaleHeight(100));


        XDctrButtonWT btnClose = new XDctrButtonWT(ButtonType.Cancelation);
        btnClose.WidthRequest = ViewUtils.scale(120);
        btnClose.HeightRequest = ViewUtils.scaleHeight(70);
        btnClose.CanFocus = true;
        btnClose.Clicked += HandleEvExit;
        ui.Put(btnClose, ViewUtils.scale(500), ViewUtils.scaleHeight(255));
    }

    void HandleBtOpening(object sender)
    {
        // Unlike CashierOpeningRequester, which passes the account's Id and waits on Run, this
        // passes 0 and returns as soon as the dialog is shown.
        CashierOpeningUI frmCashierOpening = new CashierOpeningUI(this, Language.Translate(10155), 0);
        frmCashierOpening.ShowAll();
    }

    void HandleBtInlet(object sender)
    {
        // Inlet, outlet and depletion share ManualCashierMovementsUI and differ only by their
        // title text and the integer argument 2, 3 or 4.
        ManualCashierMovementsUI frmInlet = new ManualCashierMovementsUI(this, Language.Translate(10156), 2);
        frmInlet.ShowAll();
    }

    void HandleBtOutlet(object sender)
    {
        ManualCashierMovementsUI frmOutlet = new ManualCashierMovementsUI(this, Language.Translate(10157), 3);
        frmOutlet.ShowAll();
    }

    void HandleBtDepletion(object sender)
    {

        ManualCashierMovementsUI frmDepletion = new ManualCashierMovementsUI(this, Language.Translate(10158), 4);
        frmDepletion.ShowAll();
    }

    void HandleBtClosure(object sender)
    {
        CashierClosingUI frmCashierClosing = new CashierClosingUI(this, Language.Translate(10168), null, null, true);
        frmCashierClosing.ShowAll();
    }

    void HandleEvExit(object sender)
    {
        // Dispose is called here as well as Destroy, unlike in the delete-event handler below.
        Destroy();
        Dispose();
    }

    void CashierOperationSelector_Delete(object sender, DeleteEventArgs args)
    {
        Destroy();
        // Setting RetVal to true marks the event as handled, so GTK's default delete handling does
        // not act on the window this handler has already destroyed.
        args.RetVal = true;
    }
}
}
