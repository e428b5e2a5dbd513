/*
 * Shows the order for one board: a header with the board number and a close button, a grid of
 * order lines, amount rows, and checkboxes for minimum consumption and service tax. Which rows and
 * checkboxes appear depends on GlobalIsBrazil and on whether the program is XDProg.Digital.
 * Checkbox changes are passed on as events carrying the board number. The owner then pushes new
 * amounts back through the Change*Label methods. The displayed total can include MinConsumption,
 * and ChangeTotalLabel(bool) recomputes it from the stored Total and MinConsumption.
 */
using System;
using Gtk;
using XRest;
using System.Collections.Generic;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using System.Linq;

public class XDctrBoardDetail : BinContainer
{

    /// <summary>
    /// Raised with this panel as argument when the close button is clicked, so the owner knows
    /// which board detail to close.
    /// </summary>
    public delegate void XDExitButtonEventHandler(XDctrBoardDetail Obj);
    public event XDExitButtonEventHandler XDExitButtonClick;

    /// <summary>
    /// This event is raised when the action of change the offerprice is in this object (checkbox)
    /// </summary>
    public event XDExitChangePriceHandler XDChangePriceEvent;

    /// <summary>
    /// Delegate that represents the method that must be contained in any obect that want receive the XDChangePriceEvent
    /// </summary>
    /// <param name="newValue">new value of offerprice</param>
    /// <param name="boardNumber">boardnumber</param>
    public delegate void XDExitChangePriceHandler(bool newValue, int boardNumber);

    /// <summary>
    /// This event is raised when the action of change the service is in this object (checkbox)
    /// </summary>
    public event XDExitChangeServiceHandler XDChangeServiceEvent;

    /// <summary>
    /// Delegate that represents the method that must be contained in any obect that want receive the XDChangeServiceEvent
    /// </summary>
    /// <param name="newValue">new value of Service</param>
    /// <param name="boardNumber">boardnumber</param>
    public delegate void XDExitChangeServiceHandler(bool newValue, int boardNumber);

    private VBox _mainVBox;
    private Label lbTable;
    private DataGridList<DocumentBodyBE> _gridList;
    private Label lbSubtotal;
    private Label lbServiceTax;
    private Label lbTotal;
    private XDctrCheckBox ServiceTaxCtr;
    private XDctrCheckBox MinPriceCtr;
    private XDctrButtonWT ExitButton;

    /// <summary>
    /// BoardNumber is sent with both checkbox events and drives the service-tax check. Position is
    /// only stored here.
    /// </summary>
    public int BoardNumber { get; set; }
    public int Position { get; set; }

    public Label TableLabel
    {
        get { return lbTable; }
        set { lbTable = value; }
    }

    public DataGridList<DocumentBodyBE> GridList
    {
        get { return _gridList; }
        set { _gridList = value; }
    }

    public Label SubtotalLabel
    {
        get { return lbSubtotal; }
        set { lbSubtotal = value; }
    }

    public Label ServiceTaxLabel
    {
        get { return lbServiceTax; }
        set { lbServiceTax = value; }
    }

    public Label TotalLabel
    {
        get { return lbTotal; }
        set { lbTotal = value; }
    }

    public XDctrCheckBox MinPrice
    {
        get { return MinPriceCtr; }
        set { MinPriceCtr = value; }
    }

    public XDctrCheckBox ServiceTax
    {
        get { return ServiceTaxCtr; }
        set { ServiceTaxCtr = value; }

    }

    /// <summary>
    /// Total and MinConsumption are kept so ChangeTotalLabel(bool) can rebuild the displayed total
    /// without the owner resending them.
    /// </summary>
    public decimal Total { get; set; }
    public decimal MinConsumption { get; set; }

    /// <summary>
    /// tax is the rate shown in the service row caption, while serviceTax is the amount shown
    /// beside it. flagPrice sets both whether the total includes minConsumption and the
    /// minimum-price checkbox's initial value. flagServices sets the service checkbox's initial
    /// value.
    /// </summary>
    public XDctrBoardDetail(int BoardNumber, List<DocumentBodyBE> DocList, decimal subTotal, decimal tax, decimal serviceTax, decimal total, decimal minConsumption, int position, bool flagServices, bool flagPrice)
    {

        Total = total;
        this.BoardNumber = BoardNumber;
        Position = position;
        MinConsumption = minConsumption;

        _mainVBox = new VBox();
        _mainVBox.Spacing = 3;
        _mainVBox.BorderWidth = 3;
        _mainVBox.Homogeneous = false;

        HBox _colTable = new HBox();
        _colTable.Spacing = 0;
        _colTable.Homogeneous = false;

        Label label = new Label();
        label.SetLabelFont();
        label.Xalign = 0;
        label.Text = GlobalVars.GlobalTranslateConfigLangBE.Translate() + ": ";
        label.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
        _colTable.PackStart(label, false, false, 0);

        lbTable = new Label();
        lbTable.SetLabelFont();
        lbTable.Xalign = 0;
        lbTable.Text = Convert.ToString(BoardNumber);
        lbTable.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
        _colTable.PackStart(lbTable, true, true, 0);

        // A 45x45 close button with empty text. It cannot take focus, so clicking it does not pull
        // keyboard focus away.
        ExitButton = new XDctrButtonWT(ButtonType.CloseBoardDetail); ;
        ExitButton.Text = "";
        ExitButton.CanFocus = false;
        ExitButton.Clicked += ExitButtonClicked;
        ExitButton.HeightRequest = 45;
        ExitButton.WidthRequest = 45;

        _colTable.PackStart(ExitButton, false, false, 0);
        _mainVBox.PackStart(_colTable, false, false, 0);
        _mainVBox.PackStart(new HSeparator(), false, false, 0);

        // Each column spec is a comma-separated string: the translated header, a DocumentBodyBE
        // property name, the alignment and a scaled width.
        string[] colMetadata = { Language.Translate(4291) + ",ItemDescription,left," + ViewUtils.scale(120), Language.Translate(4289) + ",QuantityStringN3,right," + ViewUtils.scale(50), Language.Translate(4290) + ",RetailPriceHolder,right," + ViewUtils.scale(20) };

        _gridList = new DataGridList<DocumentBodyBE>(DocList, colMetadata);
        _mainVBox.PackStart(_gridList, true, true, 0);

        // The Brazil layout shows separator, subtotal, separator and service rows between the grid
        // and the total. Other layouts go straight from the grid to a separator and the total.
        if (GlobalVars.GlobalIsBrazil)
        {
            _mainVBox.PackStart(new HSeparator(), false, false, 0);
        }

        //Subtotal
        HBox _colSubtotal = new HBox();
        _colSubtotal.Spacing = 0;
        _colSubtotal.Homogeneous = false;

        Label _lbSubtotal = new Label(Language.Translate(4005) + ": ");
        _lbSubtotal.SetLabelFont();
        _colSubtotal.PackStart(_lbSubtotal, false, false, 0);

        // The subtotal and service labels are created in every layout, so ChangeSubTotalLabel and
        // ChangeServiceLabel always have a label to update, even where the rows are not packed.
        lbSubtotal = new Label();
        lbSubtotal.SetLabelFont();

        lbSubtotal.Xalign = 1;


        lbSubtotal.LabelProp = subTotal.ToString("0.00");
        _colSubtotal.PackStart(lbSubtotal, true, true, 0);

        if (GlobalVars.GlobalIsBrazil)
        {
            _mainVBox.PackStart(_colSubtotal, false, false, 0);
        }
        if (GlobalVars.GlobalIsBrazil)
        {
            _mainVBox.PackStart(new HSeparator(), false, false, 0);
        }

        //Servicos
        HBox _colService = new HBox();
        _colService.Spacing = 0;
        _colService.Homogeneous = false;

        // The caption includes the rate. For example, tax 10 gives "(10.00%)".
        Label _lbService = new Label($"{Language.Translate(12256)} ({tax.ToString("0.00")}%): ");
        _lbService.SetLabelFont();
        _colService.PackStart(_lbService, false, false, 0);

        lbServiceTax = new Label();
        lbServiceTax.SetLabelFont();

        lbServiceTax.Xalign = 1;


        lbServiceTax.LabelProp = serviceTax.ToString("0.00");
        _colService.PackStart(lbServiceTax, true, true, 0);

        if (GlobalVars.GlobalIsBrazil)
        {
            _mainVBox.PackStart(_colService, false, false, 0);
        }

        _mainVBox.PackStart(new HSeparator(), false, false, 0);

        //Total
        HBox _colTotal = new HBox();
        _colTotal.Spacing = 0;
        _colTotal.Homogeneous = false;

        Label _lbTotal = new Label(Language.Translate(10202) + ": ");
        _lbTotal.SetLabelFont();
        _colTotal.PackStart(_lbTotal, false, false, 0);

        lbTotal = new Label();
        lbTotal.SetLabelFont();

        lbTotal.Xalign = 1;

        // For example, total 100 and minConsumption 20 show "120.00" when flagPrice is true and
        // "100.00" when it is false.
        if (flagPrice)
            lbTotal.LabelProp = (total + minConsumption).ToString("0.00");
        else
            lbTotal.LabelProp = total.ToString("0.00");
        _colTotal.PackStart(lbTotal, true, true, 0);


        _mainVBox.PackStart(_colTotal, false, false, 0);

        //Checkbox
        _mainVBox.PackStart(new HSeparator(), false, false, 0);

        VBox _colLabelCheckBox1 = new VBox();
        _colLabelCheckBox1.Spacing = 0;
        _colLabelCheckBox1.Homogeneous = false;

        Label _lblMinPrice = new Label(Language.Translate(12257));
        _lblMinPrice.SetLabelFont();

        // The minimum-price label and checkbox are packed into the first column only for the
        // Digital program. Otherwise that column stays empty.
        if (SolroMex.XDProgram == RalnoRa.License.XDProg.Digital)
            _colLabelCheckBox1.PackStart(_lblMinPrice, true, true, 0);

        MinPriceCtr = new XDctrCheckBox();
        MinPriceCtr.Value = flagPrice;
        MinPriceCtr.HeightRequest = 50;

        // The handler forwards the new value with the board number given to the constructor.
        MinPriceCtr.ValueChange += delegate (bool NewValue)
        {
            if (XDChangePriceEvent != null)
                XDChangePriceEvent.Invoke(NewValue, BoardNumber);
        };

        if (SolroMex.XDProgram == RalnoRa.License.XDProg.Digital)
            _colLabelCheckBox1.PackStart(MinPriceCtr, true, true, 3);

        VBox _colLabelCheckBox2 = new VBox();
        _colLabelCheckBox2.Spacing = 0;
        _colLabelCheckBox2.Homogeneous = false;

        Label _lblServiceTax = new Label(Language.Translate(12256));
        _lblServiceTax.SetLabelFont();

        if (GlobalVars.GlobalIsBrazil)
            _colLabelCheckBox2.PackStart(_lblServiceTax, true, true, 0);

        ServiceTaxCtr = new XDctrCheckBox();
        ServiceTaxCtr.Value = flagServices;
        ServiceTaxCtr.HeightRequest = 50;

        ServiceTaxCtr.ValueChange += delegate (bool newValue)
        {
            if (XDChangeServiceEvent != null)
                XDChangeServiceEvent.Invoke(newValue, BoardNumber);
        };

        // The service checkbox is editable only when CanModifyServiceTax allows it for this board.
        ServiceTaxCtr.Sensitive = CanModifyServiceTax(BoardNumber);

        if (GlobalVars.GlobalIsBrazil)
            _colLabelCheckBox2.PackStart(ServiceTaxCtr, true, true, 3);

        HBox _colLabelCheckBox = new HBox();
        _colLabelCheckBox.Spacing = 6;
        _colLabelCheckBox.Homogeneous = false;

        // The Brazil layout puts the two checkbox columns side by side. Otherwise a new
        // minimum-price checkbox replaces the one built above, so the MinPrice property refers to
        // the new one, and the service checkbox is not shown.
        if (GlobalVars.GlobalIsBrazil)
        {
            _colLabelCheckBox.PackStart(_colLabelCheckBox1, true, true, 0);
            _colLabelCheckBox.PackStart(_colLabelCheckBox2, true, true, 0);
        }
        else
        {
            MinPriceCtr = new XDctrCheckBox();
            MinPriceCtr.Value = flagPrice;
            MinPriceCtr.HeightRequest = 50;
            MinPriceCtr.ValueChange += delegate (bool NewValue)
            {
                if (XDChangePriceEvent != null)
                    XDChangePriceEvent.Invoke(NewValue, BoardNumber);
            };

            // PaymanyMCMode is compared trimmed and case-insensitively. "ON" forces the box
            // checked and locked, and "OFF" forces it unchecked and locked. Any other value leaves
            // it editable, checked for Digital and unchecked otherwise. In every case flagPrice
            // only sets the starting value before it is overwritten.
            if (IniFile.PaymanyMCMode.ToUpper().Trim() == "ON")
            {
                MinPriceCtr.Value = true;
                MinPriceCtr.Sensitive = false;
            }
            else if (IniFile.PaymanyMCMode.ToUpper().Trim() == "OFF")
            {
                MinPriceCtr.Value = false;
                MinPriceCtr.Sensitive = false;
            }
            else
            {

                if (SolroMex.XDProgram == RalnoRa.License.XDProg.Digital)
                    MinPriceCtr.Value = true;
                else
                    MinPriceCtr.Value = false;

                MinPriceCtr.Sensitive = true;
            }


            Label _lblMinPrice2 = new Label(Language.Translate(12257));
            _lblMinPrice2.SetLabelFont();
            // In non-Brazil layouts the checkbox row holds the minimum-price label and checkbox
            // only for the Digital program. Otherwise it is empty.
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.Digital)
            {
                _colLabelCheckBox.PackStart(_lblMinPrice2, true, true, 0);
                _colLabelCheckBox.PackStart(MinPriceCtr, true, true, 0);
            }
        }

        _mainVBox.PackStart(_colLabelCheckBox, false, false, 0);

        Add(_mainVBox);
        ShowAll();
    }

    /// <summary>
    /// Raises XDExitButtonClick only if a handler is attached. Otherwise clicking does nothing.
    /// </summary>
    protected void ExitButtonClicked(object sender)
    {
        if (XDExitButtonClick != null)
        {
            XDExitButtonClick(this);
        }

    }

    /// <summary>
    /// Rebuilds the total text from the stored Total, adding MinConsumption when flagPrice is true,
    /// just as the constructor does.
    /// </summary>
    public void ChangeTotalLabel(bool flagPrice)
    {
        if (lbTotal != null)

            if (flagPrice)
                lbTotal.LabelProp = (Total + MinConsumption).ToString("0.00");
            else
                lbTotal.LabelProp = Total.ToString("0.00");

        lbTotal.Show();
    }

    /// <summary>
    /// Shows a total the caller has already computed. Total is not updated, so a later
    /// ChangeTotalLabel(bool) goes back to the stored Total.
    /// </summary>
    public void ChangeTotalLabel(decimal value)
    {
        lbTotal.LabelProp = value.ToString("0.00");
        lbTotal.Show();
    }

    public void ChangeSubTotalLabel(decimal value)
    {
        lbSubtotal.LabelProp = value.ToString("0.00");
        lbSubtotal.Show();
    }

    public void ChangeServiceLabel(decimal value)
    {
        lbServiceTax.LabelProp = value.ToString("0.00");
        lbServiceTax.Show();
    }

    /// <summary>
    /// Returns false when service tax calculation is globally off or when no board in
    /// GlobalListBoardsBD has this Id. Otherwise it returns true unless the first matching board
    /// has its service tax canceled.
    /// </summary>
    private static bool CanModifyServiceTax(int boardNumber)
    {
        if (!GlobalVars.GlobalCalculateServiceTax)
            return false;

        var board = GlobalVars.GlobalListBoardsBD.FirstOrDefault(b => b.Id == boardNumber);

        if (board == null)
            return false;

        return !board.ServiceTxCanceled;
    }
}
