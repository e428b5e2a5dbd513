/*
 * Modal dialog that edits three discount values and a price line. The constructor seeds them from
 * its arguments, and the caller reads them back through the Discount1–3 and PriceLine properties
 * after the dialog closes. The constructor stores the arguments, builds the rows with the controls
 * filled from them, and then runs AssignValues at once, so the properties already hold what the
 * controls give back. OK reads the controls into the properties again, sets Response to Ok and
 * destroys the window. Exit sets Response to Cancel without re-reading the controls, so a caller
 * should use the properties only when Response is Ok.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class ItemPriceTableConfigNewUI : CommonFormUI
    {
        Label labelDiscount1;
        Label labelDiscount2;
        Label labelDiscount3;
        Label labelPriceLine;
        EntryXD entryDiscount1;
        EntryXD entryDiscount2;
        EntryXD entryDiscount3;
        ComboBoxXD comboPriceLine;

        /// <summary>
        /// Fixed width given to every row label, so the entries line up in one column.
        /// </summary>
        int labelWidth = 100;

        /// <summary>
        /// Result values: they are set from the controls after Build and again on OK, so after OK
        /// they hold what the user entered, not just the constructor arguments.
        /// </summary>
        public decimal Discount1 { get; set; }
        public decimal Discount2 { get; set; }
        public decimal Discount3 { get; set; }
        /// <summary>
        /// Written to and read from comboPriceLine.Active, so it is a combo position rather than an
        /// independent value.
        /// </summary>
        public int PriceLine { get; set; }

        public ItemPriceTableConfigNewUI(Window parent,
            decimal discount1, decimal discount2, decimal discount3, int priceLine) :
            base(parent, 400, 350, "XRest.ItemPriceTableConfigNewUI", Language.Translate(43913))
        {
            Discount1 = discount1;
            Discount2 = discount2;
            Discount3 = discount3;
            PriceLine = priceLine;
            Initialize(FormType.OkCancelForm, true);
            Build();
            // Running AssignValues right after Build makes each property round-trip through its
            // control. A discount becomes whatever its two-decimal text parses back to, and
            // PriceLine becomes the combo's Active position.
            AssignValues();
            ShowAll();
        }

        /// <summary>
        /// Builds four label-plus-control rows in Content. Each discount entry is pre-filled with
        /// its property formatted to two decimals, so a Discount1 of 7.5 shows as 7.50, and the
        /// trailing Fixed in a row only pads its end.
        /// </summary>
        public void Build()
        {
            HBox HboxD1 = new HBox();
            labelDiscount1 = GetNewLabel(Language.Translate(4287) + " 1:", labelWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount1 = GetNewEntryDecimal(0, false, -1, false);
            entryDiscount1.Text = Discount1.ToString("0.00");
            HboxD1.PackStart(labelDiscount1, false, false, 6);
            HboxD1.PackStart(entryDiscount1, false, false, 6);
            HboxD1.PackStart(new Fixed(), false, false, 6);
            Content.PackStart(HboxD1, false, false, 6);

            HBox HboxD2 = new HBox();
            labelDiscount2 = GetNewLabel(Language.Translate(4287) + " 2:", labelWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount2 = GetNewEntryDecimal(0, false, -1, false);
            entryDiscount2.Text = Discount2.ToString("0.00");
            HboxD2.PackStart(labelDiscount2, false, false, 6);
            HboxD2.PackStart(entryDiscount2, false, false, 6);
            HboxD2.PackStart(new Fixed(), false, false, 6);
            Content.PackStart(HboxD2, false, false, 6);


            HBox HboxD3 = new HBox();
            labelDiscount3 = GetNewLabel(Language.Translate(4287) + " 3:",
                labelWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount3 = GetNewEntryDecimal(0, false, -1, false);
            entryDiscount3.Text = Discount3.ToString("0.00");
            HboxD3.PackStart(labelDiscount3, false, false, 6);
            HboxD3.PackStart(entryDiscount3, false, false, 6);
            HboxD3.PackStart(new Fixed(), false, false, 6);
            Content.PackStart(HboxD3, false, false, 6);

            HBox HboxP = new HBox();
            labelPriceLine = GetNewLabel(Language.Translate(10761), labelWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Combo positions are the PriceLines values, so PriceLine is the line's number (0 undefined).
            string[] comboPriceLineElements = { PriceLines.Undefined.GetEnumDisplayName(),
                                                    PriceLines.Line1.GetEnumDisplayName(),
                                                    PriceLines.Line2.GetEnumDisplayName(),
                                                    PriceLines.Line3.GetEnumDisplayName(),
                                                    PriceLines.Line4.GetEnumDisplayName(),
                                                    PriceLines.Line5.GetEnumDisplayName()};
            comboPriceLine = GetNewComboXD(100, comboPriceLineElements);
            comboPriceLine.Active = PriceLine;
            HboxP.PackStart(labelPriceLine, false, false, 6);
            HboxP.PackStart(comboPriceLine, false, false, 6);
            HboxD3.PackStart(new Fixed(), false, false, 6);
            Content.PackStart(HboxP, false, false, 6);

        }

        /// <summary>
        /// Pushes the current property values back into the controls, the reverse of AssignValues.
        /// It is needed if the properties are changed after construction, so the dialog shows the
        /// new values.
        /// </summary>
        public void PopulateItems()
        {
            entryDiscount1.Text = Discount1.ToString("0.00");
            entryDiscount2.Text = Discount2.ToString("0.00");
            entryDiscount3.Text = Discount3.ToString("0.00");
            comboPriceLine.Active = PriceLine;
        }
        
        /// <summary>
        /// GetDecimal parses each entry's text, and the price line is taken from the combo's
        /// current position.
        /// </summary>
        public void AssignValues()
        {
            Discount1 = entryDiscount1.GetDecimal();
            Discount2 = entryDiscount2.GetDecimal();
            Discount3 = entryDiscount3.GetDecimal();
            PriceLine = comboPriceLine.Active;
        }
        
        /// <summary>
        /// The controls are read before Response is set, so a caller that checks Response after Run
        /// returns finds the edited values already in the properties.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            AssignValues();
            Response = MessageDG.MessageResponse.Ok;
            Destroy();
        }

        /// <summary>
        /// Nothing is read from the controls here, which is why callers ignore the properties
        /// unless Response is Ok.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            Response = MessageDG.MessageResponse.Cancel;
            Destroy();
        }

    }
}
