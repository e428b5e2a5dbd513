/*
 * A modal dialog where the user picks one value for each attribute of an item, then confirms to
 * get the chosen attribute/value pairs and a price. Each attribute gets an
 * AttributeNavigationObjectUI whose selection event feeds SetAttributes. SetAttributes records the
 * value per attribute id, redraws the chosen-value chips and recomputes price and stock. The price
 * comes from an attribute-specific price when the chosen price attributes have one, otherwise from
 * the item's price line. It can be typed over on an on-screen keyboard when an attribute asks for
 * a price. OK succeeds only once every attribute has a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;

namespace XRest
{
    public class AttributesSelectUI : Dialog
    {
		/// <summary>
		/// The last computed or keyed-in price, read by callers after the dialog responds OK.
		/// </summary>
		public decimal Price
		{
			get
			{
				return _price;
			}
		}

		/// <summary>
		/// Set only when OK passes validation; otherwise it stays null.
		/// </summary>
		public ItemDocAttributeInfo ItemDocAttributeInfo
		{
			get
			{
				return _itemDocAttributeInfo;
			}
		}

		/// <summary>
		/// Setting this recomputes the price at once, which needs the controls made in MyBuild;
		/// UpdatePrice passes its negation to GetPrice.
		/// </summary>
		public bool UseNetPrice
		{
			get
			{
				return _useNetPrice;
			}
			set
			{
				_useNetPrice = value;
				UpdatePrice();
			}
		}

		int _width = ViewUtils.scale(770);
		int _height = ViewUtils.scaleHeight(600);
		HBox _itemAttributeValueSelectedHbox;
		EntryXD _priceEntry;
		Label _lblStock;
		XDctrButtonWT _btOK;
		XDctrButtonWT _btCanceled;
		ItemBE _item;
		/// <summary>
		/// The chosen value per attribute, keyed by ItemAttributeId, so each attribute holds at
		/// most one value.
		/// </summary>
		Dictionary<int, ItemAttributeValue> _itemAttributeValueSelectedDictionary;
		decimal _price;
		ItemDocAttributeInfo _itemDocAttributeInfo;
		PriceTableManager _priceTableManager;
		bool _useNetPrice = false;

        /// <summary>
        /// If the global attribute dictionary is null or the item has no attributes, the
        /// constructor returns early and the dialog stays unbuilt with no controls.
        /// </summary>
        public AttributesSelectUI(Window parent, RalnoRa.Entities.ItemBE item,List<RalnoRa.Entities.ItemAttributeElement> attributeElements = null)
        {
            if (GlobalVars.GlobalDicItemAttribute == null)
            {
                return;
            }
			if(!item.AttributeInfo.HasAttributes)
			{
				return;
			}

			_priceTableManager = new PriceTableManager();
			this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Normal;
            _item = item;
			// The starting price is the item's tax-included price before any attribute is chosen.
			var prices = _priceTableManager.GetPriceAndDiscounts(item.KeyId);
			_price = prices.Prices.TaxIncludedPrice;
            // More than three attributes widen the dialog; exactly one or two attributes lower its
            // height from the 600 default.
            if (_item.AttributeInfo.Attributes.Count > 3)
            {
                _width = ViewUtils.scale(800);
            }

            switch (_item.AttributeInfo.Attributes.Count)
            {
                case 1:
                    _height = ViewUtils.scaleHeight(380);
                    break;
                case 2:
                    _height = ViewUtils.scaleHeight(480);
                    break;
				default:
					break;
			}
			_itemAttributeValueSelectedDictionary = new Dictionary<int, ItemAttributeValue>();
			MyBuild(attributeElements);
        }

		private void MyBuild(List<RalnoRa.Entities.ItemAttributeElement> attributeElements = null)
		{
			ScrolledWindow scrollContainer = new ScrolledWindow();
			scrollContainer.Name = "ScroolBarLarge";
			Viewport viewPort = new Viewport();
			scrollContainer.Add(viewPort);
			Fixed backGroundImage = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(backGroundImage, _width, _height);
			VBox mainVBox = new VBox();
			mainVBox.SetSizeRequest(_width, _height);
			mainVBox.BorderWidth = 10;
			this.SetSizeRequest(_width, _height);
			backGroundImage.Put(mainVBox, 0, 0);
			this.VBox.Add(backGroundImage);
			Label labelControl = new Label(_item.Description);
			SkinUtilsUI.Font.SetLabelFont(labelControl, true, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(labelControl, false, false, 5);
			mainVBox.PackStart(new HSeparator(), false, false, 5);
			VBox vBoxControl = new VBox();
			viewPort.Add(vBoxControl);
			mainVBox.PackStart(scrollContainer, true, true, 5);
            _btOK = new XDctrButtonWT(ButtonType.Ok);
            _btOK.CanFocus = true;
			_btOK.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtOK_Clicked);
			HBox hBoxButtons = new HBox();
			hBoxButtons.PackEnd(_btOK, false, false, 5);
			_btCanceled = new XDctrButtonWT(ButtonType.Cancel);
			_btCanceled.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtCancel_Clicked);
			hBoxButtons.PackEnd(_btCanceled, false, false, 5);
			mainVBox.PackEnd(hBoxButtons, false, false, 5);

			// Holds the chips for chosen values and, when asked, the price box; SetAttributes
			// removes only ButtonXD children, so the price box survives redraws.
			_itemAttributeValueSelectedHbox = new HBox();
			_itemAttributeValueSelectedHbox.HeightRequest = ViewUtils.scaleHeight(80);
			mainVBox.PackEnd(_itemAttributeValueSelectedHbox,false,true,5);
			// The stock label starts at zero and is packed only for items with stock control,
			// though UpdateStock sets its text on every selection.
			_lblStock = new Label(string.Format(Language.Translate(4179) + " {0:" + GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask() + "}", 0.0m));
			SkinUtilsUI.Font.SetLabelFont(_lblStock, false, SkinUtilsUI.Font.FontSize.H3);
			if (_item.StockControl)
			{
				hBoxButtons.PackStart(_lblStock, false,false,5);
			}

			Label priceLabel = new Label(Language.Translate(61));
			SkinUtilsUI.Font.SetLabelFont(priceLabel, false, SkinUtilsUI.Font.FontSize.H3);
			// The price entry must exist before the attribute loop below, because preselection in
			// that loop already calls UpdatePrice, which writes to it.
			_priceEntry = new EntryXD();
			_priceEntry.HasFrame = true;
			_priceEntry.Format = EntryXD.FormatType.Decimal;
			_priceEntry.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(true, true) + "}", _price);
			_priceEntry.FocusInEvent += _priceEntry_FocusInEvent;
			VBox priceVbox = new VBox();
			Label label = new Label(ItemsSelectionWT.GetInstance().mainWindow.GetQuantity().ToString() + "X");
			label.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.H2);
			HBox priceHBOX = new HBox();
			priceHBOX.PackStart(label, false, false, 5);
			priceHBOX.PackStart(_priceEntry, false, false, 5);
			priceVbox.PackStart(priceLabel, false, false, 5);
			priceVbox.PackStart(priceHBOX, false, false, 0);
			// The price box is shown only when at least one attribute has AskPrice.
			if (_item.AttributeInfo.Attributes.Any(x => x.AskPrice))
			{
				_itemAttributeValueSelectedHbox.PackEnd(priceVbox, false, false, 5);

			}

			// attributeElements is read by the same index as the attributes, so it must list one
			// element per attribute in that order.
			for (int i = 0; i < _item.AttributeInfo.Attributes.Count; i++)
			{
				var attributeNavigationObject = new AttributeNavigationObjectUI(_item.AttributeInfo.Attributes[i]);
				attributeNavigationObject.ItemAttributeValueSelected += AttributeNavigationObject_ItemAttributeValueSelected;
				if (attributeNavigationObject != null)
				{
					if (attributeElements != null)
					{
						attributeNavigationObject.SetAttributeElements(attributeElements[i]);
					}
					vBoxControl.PackStart(attributeNavigationObject, false, true, 5);
				}
			}
			this.ShowAll();
		}

		private void _priceEntry_FocusInEvent(object o, FocusInEventArgs args)
		{
			(o as EntryXD).GrabFocus();
			// Focusing the price entry opens an on-screen keyboard; its OK value replaces _price,
			// reformats the entry and moves focus to the OK button.
			EmployeeKeyboardWT employeeKeyboardWT = new EmployeeKeyboardWT(string.Empty, this);
			employeeKeyboardWT.OnOKClickedEvent += (double nValue) =>
			{
				_price = (decimal)nValue;
				_priceEntry.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(true, true) + "}", _price);
				this.Focus = _btOK;
			};
		}

		private void AttributeNavigationObject_ItemAttributeValueSelected(ItemAttributeValue attributeValue)
		{
			SetAttributes(attributeValue);
		}

		private void SetAttributes(ItemAttributeValue attributeValue)
		{
			// A new pick for an attribute replaces its earlier value.
			if (!_itemAttributeValueSelectedDictionary.ContainsKey(attributeValue.ItemAttributeId))
			{
				_itemAttributeValueSelectedDictionary.Add(attributeValue.ItemAttributeId, attributeValue);
			}
			else
			{
				_itemAttributeValueSelectedDictionary[attributeValue.ItemAttributeId] = attributeValue;
			}

			// Re-sorted by attribute id, so chips, the price and stock lookups and the OK result
			// follow that order; picks on attributes 5 then 2 end up as 2, 5.
			_itemAttributeValueSelectedDictionary = _itemAttributeValueSelectedDictionary
			.OrderBy(x => x.Key)
			.ToDictionary(o => o.Key, o => o.Value);

			foreach (Widget child in _itemAttributeValueSelectedHbox.AllChildren)
			{
				if (child.GetType() == typeof(ButtonXD))
				{
					_itemAttributeValueSelectedHbox.Remove(child);
				}
			}

			foreach (var attributeValues in _itemAttributeValueSelectedDictionary)
			{
				ButtonXD buttonXD = new ButtonXD();
				buttonXD.Name = attributeValues.Key.ToString();
				buttonXD.Label = attributeValues.Value.Value;
				buttonXD.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
				buttonXD.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut;
				buttonXD.ResizeImage = false;
				buttonXD.ButtonBorder = 2;
				buttonXD.WidthRequest = ViewUtils.scale(80);
				buttonXD.HeightRequest = ViewUtils.scaleHeight(80);
				_itemAttributeValueSelectedHbox.PackStart(buttonXD, false, false, 5);
			}
			UpdatePrice();
			UpdateStock();
		}

		private void UpdatePrice()
		{
			var documentController = ItemsSelectionWT.GetInstance().documentController;
			int pricelineId = documentController.GetActivePriceLineId(GlobalVars.GlobalCustomer, GlobalVars.GlobalBoardNumber, TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber), GlobalVars.GlobalBar, null);
			var attributeElements = _itemAttributeValueSelectedDictionary.Select(x => new ItemAttributeElement(x.Key, x.Value.Id)).ToList();
            if(pricelineId <= 0)
            {
               pricelineId = 1;
            }

			 var attributeInfo = new ItemDocAttributeInfo();
			 attributeInfo.Attributes = attributeElements;
			// Uses only the chosen values of price-relevant attributes; a price for that
			// combination wins, otherwise the item's plain price for the line is used.
			var priceWithAttributes = attributeInfo.GetElements(_item.AttributeInfo.GetPriceAttributes());
			bool found = _item.AttributeInfo.AttributePriceInfo.GetItemAttributePrice(priceWithAttributes) != null;
			if(found) 
			{
				CommonStructures.Price price = _item.AttributeInfo.AttributePriceInfo.GetPrice(pricelineId, priceWithAttributes);
				// Both branches pass the negation of UseNetPrice to GetPrice.
				_price = price.GetPrice(!_useNetPrice);
			}
			else
			{
				var prices = _priceTableManager.GetPriceAndDiscounts( pricelineId, _item.KeyId);
				_price = prices.Prices.GetPrice(!_useNetPrice);
			}
			_priceEntry.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(true, true) + "}", _price);
		}

		private void UpdateStock()
		{
			var attributeElements = _itemAttributeValueSelectedDictionary.Select(x => new ItemAttributeElement(x.Key, x.Value.Id)).ToList();
			var itemDocAttributeInfo = new ItemDocAttributeInfo();
			itemDocAttributeInfo.Attributes = attributeElements;
			var itemStockProvider = new RalnoRa.Data.ItemStockProvider();
			// Reads stock from the terminal's default warehouse, keyed by the chosen values of
			// stock-relevant attributes only.
			var itemStock = itemStockProvider.Get(_item.KeyId, IniFile.TerminalConfiguration.DefaultWarehouseId, itemDocAttributeInfo.GetElements(_item.AttributeInfo.GetStockAttributes()));

			_lblStock.Text = string.Format(Language.Translate(4179) + " {0:" + GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask() + "}", itemStock.WarehouseExistentQuantity);
			_lblStock.Show();
		}

		private void BtOK_Clicked(XDctrButtonWT button)
		{
		
			// Keys are attribute ids, so equal counts mean each attribute has a value; otherwise a
			// message shows the required count and the dialog stays open.
			if (_item.AttributeInfo.Attributes.Count != _itemAttributeValueSelectedDictionary.Count)
			{
				MessageDG.ShowExclamation(this, "", Language.Translate(42495, _item.AttributeInfo.Attributes.Count.ToString()));
				return;
			}
			_itemDocAttributeInfo = new ItemDocAttributeInfo();
			_itemDocAttributeInfo.Attributes = new List<RalnoRa.Entities.ItemAttributeElement>();
			RalnoRa.Entities.ItemAttributeElement itemAttributeElement;
			// The result follows the dictionary's attribute-id order.
			foreach (var item in _itemAttributeValueSelectedDictionary)
			{
				itemAttributeElement = new RalnoRa.Entities.ItemAttributeElement();
				itemAttributeElement.ItemAttributeId = item.Key;
				itemAttributeElement.ItemAttributeValueId = item.Value.Id;
				_itemDocAttributeInfo.Attributes.Add(itemAttributeElement);
			}
			// Respond comes before Destroy so the Ok response is emitted while the dialog still
			// exists.
			this.Respond(ResponseType.Ok);
			this.Destroy();
		}

		protected void BtCancel_Clicked(XDctrButtonWT button)
		{
			// On cancel, ItemDocAttributeInfo stays null.
			this.Respond(ResponseType.Cancel);
			this.Destroy();
		}
    }
}
