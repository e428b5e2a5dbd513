/*
 * Lets the user replace one of an item's five retail prices and saves the item. The slot starts as
 * the number passed to the constructor, or as the board's price number when that number is zero or
 * less. Five buttons switch the slot, bracket the chosen one and show its current price converted
 * to the display currency. On OK the typed price is converted back to the base currency, and the
 * matching net price is recomputed, along with the margin when a purchase price exists. The item
 * is saved before the dialog answers Accept, and Value keeps the typed price for the caller.
 */
using System;

using Gtk;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;


namespace XRest
{
	public class AlterPriceItemUI : CommonFormUI
	{
		private ItemBE _item;
		private int _boardNumber;
		private Label labelOldPrice;
		private Label labelNewPrice;
		private Entry entryOldPrice;
		private EntryXD entryNewPrice;
		private XDctrButtonWT btnPrice1;
		private XDctrButtonWT btnPrice2;
		private XDctrButtonWT btnPrice3;
		private XDctrButtonWT btnPrice4;
		private XDctrButtonWT btnPrice5;

        /// <summary>
        /// Price slot, 1 to 5, that OK writes. The buttons overwrite it, and Inicialize fills it
        /// from the board when it starts at zero or less.
        /// </summary>
        private int _priceNumberToChange;

        /// <summary>
        /// Typed new price in display currency. It is set only when OK is pressed, so it stays 0 on
        /// cancel.
        /// </summary>
        public Decimal Value { get; set; }

        public AlterPriceItemUI(Gtk.Window parentForm, ItemBE item, int boardNumber, int priceNumberToChange): base(parentForm, 370, 300, "AlterPriceItemUI", Language.Translate(10672))
        {
            _priceNumberToChange = priceNumberToChange;
			_item = item;
			_boardNumber = boardNumber;
			this.Initialize(FormType.OkCancelForm);
			if (item != null)
				FormLabelTitle.Text = item.KeyId + " - " + item.Description;
			Build();
			// Inicialize must run before SetPriceNumberToChangeOnGUI: it replaces a slot number of
			// zero or less with the board's, which the GUI call then brackets.
			Inicialize();
            SetPriceNumberToChangeOnGUI(_priceNumberToChange);
			ShowAll();
		}

		private void Build()
		{
			labelOldPrice = new Gtk.Label();
			labelOldPrice.WidthRequest = ViewUtils.scale(120);
			labelOldPrice.Xalign = 0F;
			SkinUtilsUI.Font.SetLabelFont(labelOldPrice, false, SkinUtilsUI.Font.FontSize.H2);

			labelNewPrice = new Gtk.Label();
			labelNewPrice.WidthRequest = ViewUtils.scale(120);
			labelNewPrice.Xalign = 0F;
			SkinUtilsUI.Font.SetLabelFont(labelNewPrice, false, SkinUtilsUI.Font.FontSize.H2);

			entryOldPrice = new Gtk.Entry();
			entryOldPrice.Sensitive = false;
			entryOldPrice.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(25));

			entryNewPrice = GetNewEntryDecimal(0, false, -1, true);
			entryNewPrice.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(25));

			// Both handlers toggle the OK button, which starts disabled in Inicialize.
			entryNewPrice.TextInserted += OnEntryNewPriceTextInserted;
			entryNewPrice.TextDeleted += OnEntryNewPriceTextDeleted;

			HBox hbox = new HBox();
			hbox.PackStart(labelOldPrice, false, false, 5);
			hbox.PackStart(entryOldPrice, false, false, 5);

			Content.PackStart(hbox, false, false, 5);

			hbox = new HBox();
			hbox.PackStart(labelNewPrice, false, false, 5);
			hbox.PackStart(entryNewPrice, false, false, 5);

			Content.PackStart(hbox, false, false, 5);
            
            HBox hbox1 = new HBox(true, 0);
            btnPrice1 = new XDctrButtonWT { WidthRequest = 50, HeightRequest = 50};
            btnPrice2 = new XDctrButtonWT { WidthRequest = 50, HeightRequest = 50 };
            btnPrice3 = new XDctrButtonWT { WidthRequest = 50, HeightRequest = 50 };
            btnPrice4 = new XDctrButtonWT { WidthRequest = 50, HeightRequest = 50 };
            btnPrice5 = new XDctrButtonWT { WidthRequest = 50, HeightRequest = 50 };
            // Each button has its own handler that passes its fixed slot number.
            btnPrice1.Clicked += HandleClicked;
            btnPrice2.Clicked += HandleClicked1;
            btnPrice3.Clicked += HandleClicked2;
            btnPrice4.Clicked += HandleClicked3;
            btnPrice5.Clicked += HandleClicked4;
            hbox1.PackStart(btnPrice1);
            hbox1.PackStart(btnPrice2);
            hbox1.PackStart(btnPrice3);
            hbox1.PackStart(btnPrice4);
            hbox1.PackStart(btnPrice5);
            Content.PackEnd(hbox1);
            
        }

        void HandleClicked4(object sender)
        {
            SetPriceNumberToChangeOnGUI(5);
        }

        void HandleClicked3(object sender)
        {
            SetPriceNumberToChangeOnGUI(4);
        }

        void HandleClicked2(object sender)
        {
            SetPriceNumberToChangeOnGUI(3);
        }

        void HandleClicked1(object sender)
        {
            SetPriceNumberToChangeOnGUI(2);
        }

        void HandleClicked(object sender)
        {
            SetPriceNumberToChangeOnGUI(1);
        }

        private void SetPriceNumberToChangeOnGUI(int priceNumber)
        {
            // Example: slot 3 gives the labels 1, 2, [3], 4, 5 and shows RetailPrice3 in the old
            // price field, converted from the base currency and formatted with two decimals. A
            // number outside 1 to 5 is stored but changes no label or price.
            _priceNumberToChange = priceNumber;
            if (_priceNumberToChange == 1)
            {
                btnPrice1.Text = "[1]";
                btnPrice2.Text = "2";
                btnPrice3.Text = "3";
                btnPrice4.Text = "4";
                btnPrice5.Text = "5";
                entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice1).ToString("0.00");
            }
            else if (_priceNumberToChange == 2)
            {
                btnPrice2.Text = "[2]";
                btnPrice1.Text = "1";
                btnPrice3.Text = "3";
                btnPrice4.Text = "4";
                btnPrice5.Text = "5";
                entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice2).ToString("0.00");
            }
            else if (_priceNumberToChange == 3)
            {
                btnPrice3.Text = "[3]";
                btnPrice1.Text = "1";
                btnPrice2.Text = "2";
                btnPrice4.Text = "4";
                btnPrice5.Text = "5";
                entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice3).ToString("0.00");
            }
            else if (_priceNumberToChange == 4)
            {
                btnPrice4.Text = "[4]";
                btnPrice1.Text = "1";
                btnPrice2.Text = "2";
                btnPrice3.Text = "3";
                btnPrice5.Text = "5";
                entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice4).ToString("0.00");
            }
            else if (_priceNumberToChange == 5)
            {
                btnPrice5.Text = "[5]";
                btnPrice1.Text = "1";
                btnPrice2.Text = "2";
                btnPrice4.Text = "4";
                btnPrice3.Text = "3";
                entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice5).ToString("0.00");
            }
        }

		private void Inicialize()
		{
            // The board's price number applies only when no positive slot was passed in. Either
            // way, both variables end up equal.
            int boardItemPrice = BoardZoneBO.GetBoardItemPrice(_boardNumber);
            if (_priceNumberToChange > 0) boardItemPrice = _priceNumberToChange;
            else _priceNumberToChange = boardItemPrice;

            switch (boardItemPrice)
			{
				case 2:
					entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice2).ToString("0.00");
					break;
				case 3:
					entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice3).ToString("0.00");
					break;
				case 4:
					entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice4).ToString("0.00");
					break;
				case 5:
					entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice5).ToString("0.00");
					break;
				// Any slot other than 2 to 5, including zero or a negative number, shows price 1.
				default:
					entryOldPrice.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_item.RetailPrice1).ToString("0.00");
					break;
			}

			// OK stays disabled until a non-zero price is typed.
			FormButtonOK.Sensitive = false;
			labelOldPrice.Text = Language.Translate(10670); // 10670 - Preço antigo:
			labelNewPrice.Text = Language.Translate(10671); // 10671 - Novo preço:
		}

		#region events
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			// Cancel is answered before the window goes away, so a waiting caller gets Cancel and
			// Value is left untouched.
			Respond(Gtk.ResponseType.Cancel);
			Destroy();
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			// Saving goes through an ItemProvider on a clone of the current database provider.
			var dbItemProvider = new ItemProvider(Db.CurrentDatabase.Clone());

	
			// Parsed from the entry in display currency and converted to the base currency below.
			Value = RalnoRa.Utils.StringUtils.StringToDecimal(entryNewPrice.Text);

		        int boardItemPrice = BoardZoneBO.GetBoardItemPrice(_boardNumber);
		        // Same choice as in Inicialize. A slot still at zero or below falls to the default
		        // case and updates price 1.
		        if (_priceNumberToChange > 0) boardItemPrice = _priceNumberToChange;

			var taxer = new TaxCodeProvider();
		        // Percentage of the item's first tax code in the configured region, used to take
		        // tax out of the retail price.
		        var taxValue = taxer.GetPrimaryTaxValue(_item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
			switch (boardItemPrice)
			{
				case 2:
                    // The retail price is kept to 6 decimals in base currency. The net price uses
                    // the currency's item decimal places, with halves rounded away from zero.
                    // Example: retail 12.30 with tax 23 gives 12.30 / 1.23 = 10.00 net.
                    _item.RetailPrice2 = System.Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(Value),6);
					_item.NetPrice2 = Math.Round(_item.RetailPrice2 / (1 + taxValue / 100), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
					// Margin is the net price's markup over the purchase net price, in percent.
					// Example: net 10 and purchase net 8 give -1 * (1 - 1.25) * 100 = 25.
					if (_item.PurchasePrice > 0)
						_item.MarginRef2 = -1 * (1 - _item.NetPrice2 / _item.PurchaseNetPrice) * 100;
					break;
				case 3:
                    _item.RetailPrice3 = System.Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(Value),6);
					_item.NetPrice3 = Math.Round(_item.RetailPrice3 / (1 + taxValue / 100), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
					if (_item.PurchasePrice > 0)
						_item.MarginRef3 = -1 * (1 - _item.NetPrice3 / _item.PurchaseNetPrice) * 100;
					break;
				case 4:
                    _item.RetailPrice4 = System.Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(Value),6);
					_item.NetPrice4 = Math.Round(_item.RetailPrice4 / (1 + taxValue / 100), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
					if (_item.PurchasePrice > 0)
						_item.MarginRef4 = -1 * (1 - _item.NetPrice4 / _item.PurchaseNetPrice) * 100;
					break;
				case 5:
                    _item.RetailPrice5 = System.Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(Value),6);
					_item.NetPrice5 = Math.Round(_item.RetailPrice5 / (1 + taxValue / 100), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
					if (_item.PurchasePrice > 0)
						_item.MarginRef5 = -1 * (1 - _item.NetPrice5 / _item.PurchaseNetPrice) * 100;
					break;
				// Slot 1 and any slot outside 2 to 5 update the first set of prices.
				default:
                    _item.RetailPrice1 = System.Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(Value),6);
					_item.NetPrice1 = Math.Round(_item.RetailPrice1 / (1 + taxValue / 100), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
					if (_item.PurchasePrice > 0)
						_item.MarginRef1 = -1 * (1 - _item.NetPrice1 / _item.PurchaseNetPrice) * 100;
					break;
			}

			// The item is saved before Accept is answered, so the caller gets Accept only after
			// the save has returned without an exception.
			dbItemProvider.Save(_item, false);

			Respond(Gtk.ResponseType.Accept);
			Destroy();
		}

		protected void OnEntryNewPriceTextInserted(object o, TextInsertedArgs args)
		{
			// Text that parses to zero, such as "0" or "0.00", keeps OK disabled. Any other value
			// enables it.
			if (StringUtils.StringToDecimal(entryNewPrice.Text) == 0.00M)
				FormButtonOK.Sensitive = false;
			else
				FormButtonOK.Sensitive = true;
		}

		protected void OnEntryNewPriceTextDeleted(object o, TextDeletedArgs args)
		{
			// On deletion only emptiness is checked, so deleting back to "0" leaves OK enabled.
			if (string.IsNullOrEmpty(entryNewPrice.Text))
				FormButtonOK.Sensitive = false;
			else
				FormButtonOK.Sensitive = true;
        }

        #endregion
    }
}
