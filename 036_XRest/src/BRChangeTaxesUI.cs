/*
 * Shows a modal, undecorated dialog for overriding the service tax on the current sale, either as
 * a percentage or as a fixed amount. The constructor reads the incoming tax figures and applies
 * any global override already in force. It then builds a column of rows for subtotal, percentage,
 * value and total. Each keypad edit recomputes the other displayed figures and records which kind
 * was edited last in `changed`. On save, only that kind is written to the global override pair,
 * where -1 means "not forced". The dialog then recomputes the effective percentage and pushes the
 * totals to the sale screen.
 */
using System;
using Gtk;
using Gdk;
using Pango;
using XDuControlWT = XRest;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

using RalnoRa.Data;

using RalnoRa.Utils.Printing;
using System.IO.Ports;
using RalnoRa.GC.Widgets;

using System.Linq;




using System.Collections.Concurrent;

using RalnoRa.License;


namespace XRest
{
    /// <summary>
    /// Codes for which tax field the user edited last; the dialog keeps one of these in `changed`
    /// and reads it on save.
    /// </summary>
    public static class Changed
    {
        /// <summary>
        /// No edit was made, so saving leaves the global overrides untouched and only closes the
        /// dialog.
        /// </summary>
        public static int NOTHING = -1;
        public static int PERCENTAGE = 0;
        public static int VALUE = 1;
    }

    public class BRChangeTaxesUI : Gtk.Window
    {
        
		/// <summary>
		/// Owner window; the dialog is made transient for it so it stays on top while modal.
		/// </summary>
		private Gtk.Window parentWindow;
		private VBox _MainVBox;
		private Fixed _MainFixed;
		private int winWidth = ViewUtils.scale(320);
		private int winHeight =  ViewUtils.scaleHeight(400);
		
		private Entry entrySubtotal;
		
		private XDctrButtonWT SaveButton;
		private XDctrButtonWT CancelButton;
		
		private XDuControlWT.XDctrButtonWT btnTaxValue;
		private XDuControlWT.XDctrButtonWT btnTaxPercent;
		private XDuControlWT.XDctrButtonWT btnTotal;
		
		/// <summary>
		/// Tax amount as given to the constructor; only used to fill the value button, where -1 is
		/// shown as 0.00.
		/// </summary>
		private decimal ServiceTaxValue;
		/// <summary>
		/// Subtotal given to the constructor. It is shown read-only and is the base for the
		/// percentage and total arithmetic in the edit handlers.
		/// </summary>
		private decimal subTotal;
		private decimal total;
		/// <summary>
		/// Current percentage. It is -1 when a fixed value override is active, and is recomputed by
		/// both edit handlers.
		/// </summary>
		private decimal ServiceTaxPercent;
		
		/// <summary>
		/// Last edited field. A later edit overwrites an earlier one, so only the most recent kind
		/// of override is saved.
		/// </summary>
		int changed = Changed.NOTHING;
		
        public BRChangeTaxesUI (Gtk.Window parent, decimal taxValue, decimal taxPerce, decimal subTotal, decimal total) : base (Gtk.WindowType.Toplevel)
        {
			parentWindow = parent;
			TransientFor = parentWindow;
			TypeHint = WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterAlways;
			TypeHint = Gdk.WindowTypeHint.Utility;
			Modal = true;

            ServiceTaxPercent = taxPerce;
            ServiceTaxValue = taxValue;

			// A forced percentage from an earlier save takes precedence over the percentage passed
			// in.
			if(GlobalVars.ForcedServiceTax != -1)
			{
				ServiceTaxPercent = GlobalVars.ForcedServiceTax;
			}
			// A forced fixed value means no percentage applies, so the sentinel -1 is stored and
			// the percent button will show 0.00.
			if(GlobalVars.ForcedServiceTaxValue != -1)
			{
				ServiceTaxPercent = -1;
			}
			
			this.subTotal = subTotal;
			this.total = total;
				
			MyBuild();
			
			Decorated = false;
        }

        /// <summary>
        /// Lays a fixed container with the skin background under a padded vertical box of the same
        /// scaled size. It fills that box and then shows the window.
        /// </summary>
        private void MyBuild()                   
        {
			_MainFixed = new Fixed();
			
			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, winWidth, winHeight);
			_MainFixed.WidthRequest = winWidth;
			_MainFixed.HeightRequest = winHeight;
			
			_MainVBox = new VBox();
			_MainVBox.Spacing = 10;
			_MainVBox.BorderWidth =	15;
			_MainVBox.WidthRequest = winWidth;
			_MainVBox.HeightRequest = winHeight;
		
			this._MainFixed.Put(_MainVBox, 0,0); 
			
			DrawWidgets();
			
			WidthRequest = winWidth;
			HeightRequest = winHeight;
			
			Add(_MainFixed);
			base.ShowAll();
		}

        private void DrawWidgets()
        {       
            HBox hboxHeader = new HBox();
            Label labelHeader = new Label("Taxa de Serviço");
            labelHeader.ModifyFont(Pango.FontDescription.FromString("Calibri 14"));
            labelHeader.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
            labelHeader.Markup = "<b>"+labelHeader.Text+"</b>";
            hboxHeader.PackStart(labelHeader, true, true, 3);
			
            HBox hboxSubtotal = new HBox();
            Label labelSubtotal = new Label("Subtotal (R$):");
            labelSubtotal.Xalign = 0;
            labelSubtotal.WidthRequest = ViewUtils.scale(200);
            labelSubtotal.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
            hboxSubtotal.PackStart(labelSubtotal, true, true, 3);

            entrySubtotal = new Entry(this.subTotal.ToString("0.00"));
            entrySubtotal.SetSizeRequest(130, 50);
            entrySubtotal.Xalign = 0.5f;
            entrySubtotal.Sensitive = false;
            entrySubtotal.ModifyFont(Pango.FontDescription.FromString("Calibri 13"));
            hboxSubtotal.PackStart(entrySubtotal, true, true, 3);

            HBox hboxPercent = new HBox();
            Label labelPercent = new Label("Taxa Porcentagem (%):");
            labelPercent.Xalign = 0;
            labelPercent.WidthRequest = ViewUtils.scale(200);
            labelPercent.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
            hboxPercent.PackStart(labelPercent, true, true, 3);
			
			// The -1 sentinel is displayed as 0.00 rather than as a negative percentage.
			btnTaxPercent = new XDctrButtonWT(null, (this.ServiceTaxPercent == -1 ? 0 : this.ServiceTaxPercent).ToString("0.00"));
			btnTaxPercent.SetSizeRequest(130,50);
			btnTaxPercent.Clicked += OnTaxPercentClicked;
			hboxPercent.PackStart(btnTaxPercent, true, true, 3);
			
			
			HBox hboxTax = new HBox();
            Label labelTax = new Label("Taxa Valor (R$):");
            labelTax.Xalign = 0;
            labelTax.WidthRequest = ViewUtils.scale(200);
            labelTax.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
            hboxTax.PackStart(labelTax, true, true, 3);
			
			
			btnTaxValue = new XDctrButtonWT(null, (this.ServiceTaxValue == -1 ? 0 : this.ServiceTaxValue).ToString("0.00"));
			btnTaxValue.SetSizeRequest(130,50);
			btnTaxValue.Clicked += OnTaxValueClicked;
			hboxTax.PackStart(btnTaxValue, true, true, 3);
			
			
			HBox hboxTotal = new HBox();
            Label labelTotal = new Label("Total (R$):");
            labelTotal.Xalign = 0;
            labelTotal.WidthRequest = ViewUtils.scale(200);
            labelTotal.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));
            hboxTotal.PackStart(labelTotal, true, true, 3);
						
			btnTotal = new XDctrButtonWT(null, this.total.ToString("0.00"));
			btnTotal.SetSizeRequest(130,50);
			btnTotal.Clicked += OnTotalClicked;
			hboxTotal.PackStart(btnTotal, true, true, 3);
			
			HBox hboxButtons = new HBox();
			
			CancelButton = new XDctrButtonWT(ButtonType.Cancel);
			CancelButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);
			CancelButton.SetSizeRequest(100, 40);
			hboxButtons.PackStart(CancelButton, true, true, 3);
			
			SaveButton = new XDctrButtonWT(ButtonType.Save);
			SaveButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
			SaveButton.SetSizeRequest(100, 40);
			hboxButtons.PackStart(SaveButton, true, true, 3);
			
			_MainVBox.PackStart(hboxHeader, true, true, 3);
			_MainVBox.PackStart(hboxSubtotal, true, true, 3);
			_MainVBox.PackStart(hboxPercent, true, true, 3);
			_MainVBox.PackStart(hboxTax, true, true, 3);
			_MainVBox.PackStart(hboxTotal, true, true, 3);
			_MainVBox.PackStart(hboxButtons, true, true, 3);
		}
		
		/// <summary>
		/// Opens the keypad for a percentage. On OK it refreshes the value and total buttons from
		/// the entered rate. For example, with a subtotal of 100 and 10 entered, the total becomes
		/// 100 + 0.10 × 100 = 110.00, and the value is 10 % of the document's virtual subtotal.
		/// </summary>
		private void OnTaxPercentClicked(XDuControlWT.XDctrButtonWT button)
		{
			MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(this, "Taxa Porcentagem", 0);
			keyboard.OnOKClickedEvent += (nValue) => {
				
				changed = Changed.PERCENTAGE;
				
				ServiceTaxPercent = StringUtils.StringToDecimal(nValue);
				
				this.btnTaxPercent.Text = nValue.ToString("0.00");
				// The tax amount is based on the live document's virtual subtotal, while the total
				// on the next line is based on the subtotal passed to the constructor.
				this.btnTaxValue.Text = (ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal*ServiceTaxPercent/100).ToString("0.00");
				this.btnTotal.Text = Math.Round(this.subTotal + (StringUtils.StringToDecimal(this.btnTaxPercent.Text)/100)*this.subTotal, 2).ToString("0.00");
			};
		}

		/// <summary>
		/// Opens the keypad for a fixed amount. On OK the total becomes subtotal plus amount, and
		/// the percentage is derived back from that total.
		/// </summary>
		private void OnTaxValueClicked(XDuControlWT.XDctrButtonWT button)
		{
			MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(this, "Taxa Valor", 0);
			keyboard.OnOKClickedEvent += (nValue) => {
				changed = Changed.VALUE;
				
				this.btnTaxValue.Text = nValue.ToString("0.00");
				// The subtotal is re-read from the entry's formatted text, so it is already
				// rounded to two decimals.
				this.btnTotal.Text = Math.Round((StringUtils.StringToDecimal(entrySubtotal.Text)+ StringUtils.StringToDecimal(this.btnTaxValue.Text)), 2).ToString("0.00");
				
                // Guards the division below. With a zero subtotal the percent button keeps its
                // previous text.
                if(subTotal != 0)
                {
                    // Worked example: subtotal 100 and amount 12.50 give a total of 112.50, then
                    // 112.50 × 100 / 100 − 100 = 12.5 %.
                    ServiceTaxPercent = (((StringUtils.StringToDecimal(this.btnTotal.Text) * 100)) / this.subTotal) - 100 + 0.000000m;
                    this.btnTaxPercent.Text = ServiceTaxPercent.ToString("0.00");
                }		
			};
		}
		
		private void OnTotalClicked(XDuControlWT.XDctrButtonWT button)
		{
		}
		
		/// <summary>
		/// Writes only the edited kind of override to the globals and clears the other to -1. It
		/// then applies board rules and refreshes the sale totals. The values are parsed from the
		/// button text, so they carry at most two decimals.
		/// </summary>
		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{	
		    if(changed != Changed.NOTHING){
		        
                if(changed == Changed.PERCENTAGE){
                    GlobalVars.ForcedServiceTax = StringUtils.StringToDecimal(btnTaxPercent.Text);
                    GlobalVars.ForcedServiceTaxValue = -1;
                }
                else if(changed == Changed.VALUE){
                    GlobalVars.ForcedServiceTax = -1;
                    GlobalVars.ForcedServiceTaxValue = StringUtils.StringToDecimal(btnTaxValue.Text);
                }

                // Looks up the current board; a board whose service tax is cancelled or suspended
                // has both overrides reset to -1 after all.
                SaleZoneAreaObjectBE mesaObj = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);
			    if(mesaObj != null){
                    if(mesaObj.ServiceTxCanceled || mesaObj.ServiceTxSuspended){
                        GlobalVars.ForcedServiceTax = -1;
                        GlobalVars.ForcedServiceTaxValue = -1;
                    }
                }
                
                
                // Effective percentage, in this order. A forced value is converted to a rate: 5 on
                // a virtual subtotal of 50 gives 10, and a zero subtotal gives 0. Otherwise, if
                // service tax is calculated at all, the forced rate is used, or the global default
                // when none is forced. Otherwise the rate is 0.
                decimal serviceTaxPercent = (GlobalVars.ForcedServiceTaxValue != -1 ? 
                    (ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal == 0 ? 0 : GlobalVars.ForcedServiceTaxValue * 100 / ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal)
                    :(GlobalVars.GlobalCalculateServiceTax ? (GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax) : 0));
                // The tax amount comes from the document controller rather than from this dialog's
                // buttons.
                decimal serviceTax = ItemsSelectionWT.GetInstance().documentController.VirtualTotalServiceTax;
			    ItemsSelectionWT.GetInstance().SetTotalValue(ItemsSelectionWT.GetInstance().documentController.TotalWithoutAdvance);
                Function.SetInformation(ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal,
			        ItemsSelectionWT.GetInstance().documentController.VirtualTotalTaxes, 
			        ItemsSelectionWT.GetInstance().documentController.HeaderDiscount,
			        GlobalVars.GlobalDiscountPercentage, 0, 0, serviceTaxPercent, serviceTax, 
			        ItemsSelectionWT.GetInstance().documentController.ItemsCount);
		    }
			
			// Closes the dialog whether or not anything was saved.
			Destroy();
		}
		
		private void OnButtonCancelClicked(XDctrButtonWT button)
		{
			Destroy();
		}
		
		
		/// <summary>
		/// Sets the total directly. A total below the subtotal resets the tax to zero. Otherwise
		/// the percentage and amount are derived from the difference with the displayed subtotal.
		/// </summary>
		private void ApplyRequestedTotal(double nValue)
		{
			if(StringUtils.StringToDecimal(nValue) < StringUtils.StringToDecimal(entrySubtotal.Text))
			{
				this.btnTotal.Text = entrySubtotal.Text;
				this.btnTaxPercent.Text = "0.00";
				this.btnTaxValue.Text = "0.00";
				this.ServiceTaxPercent = 0;
			}
			else
			{
				this.btnTotal.Text = nValue.ToString("0.00");
				// For example, a subtotal of 200.00 and a requested total of 220 give 220 × 100 /
				// 200 − 100 = 10.00 % and an amount of 20.00.
				this.btnTaxPercent.Text = Math.Round((StringUtils.StringToDecimal(this.btnTotal.Text) * 100)/StringUtils.StringToDecimal(entrySubtotal.Text) - 100, 2).ToString("0.00");
				this.btnTaxValue.Text = Math.Round(StringUtils.StringToDecimal(this.btnTotal.Text) - StringUtils.StringToDecimal(entrySubtotal.Text), 2).ToString("0.00");	
				ServiceTaxPercent = ((StringUtils.StringToDecimal(this.btnTotal.Text) * 100) / StringUtils.StringToDecimal(entrySubtotal.Text)) - 100 + 0.000000m;
			}
		}

	}
}
