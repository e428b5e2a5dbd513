/*
 * Supports the item editing window. It keeps net and tax-inclusive price boxes in step using the
 * selected tax code, and labels the printer check buttons from configuration. It also fills the
 * item group tree, moves up to ten name/value extra fields between an item's ExtraInfo and two
 * columns of entry rows, and reloads batch or serial stock grids when the stock notebook changes
 * tab. UpdatePrice and UpdateRetailPrice are inverses: one divides by 1 + rate/100 and the other
 * multiplies by it. The extra-field methods expect each column's child 0 to be something other
 * than a field row, and each later HBox row to hold a name entry at index 1 and a value entry at
 * index 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;


namespace XRest
{
	public partial class ItemUI : Gtk.Window
	{
		#region Methods

		/// <summary>
		/// Derives net prices from the tax-inclusive boxes. The divisor is 1 plus the combined
		/// primary and secondary rate divided by 100: rates 10 and 5 give 1.15, so a retail price
		/// of 115 becomes 100.00 when DecimalItemPlaces is 2. With force false, only the box that
		/// has focus is converted, so typing in one box rewrites just its counterpart; force true
		/// recomputes all six.
		/// </summary>
		public void UpdatePrice(bool force)
		{
			decimal _Tax = 0;
			// Active is -1 when no tax code is selected; that case, and a combined rate of zero or
			// less, uses divisor 1 and leaves the value unchanged.
			if (cmbTax.Active > -1)
			{
				_Tax = _taxCodeProvider.GetPrimaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);
				_Tax += _taxCodeProvider.GetSecondaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);
				if (_Tax > 0)
				{
					_Tax = _Tax / 100 + 1;

				}
				else
				{
					_Tax = 1;
				}
			}
			else
			{
				_Tax = 1;
			}
			// The non-short-circuit | still reads HasFocus when force is true, but the outcome is
			// the same as with ||.
			if (txtRetailPrice1.HasFocus | force)
			{
				try
				{
					// Midpoint values round away from zero, so 2.345 becomes 2.35. Any parse or
					// arithmetic failure writes "0.00" whatever the currency's decimal places.
					txtPrice1.Text = Math.Round(StringUtils.StringToDecimal(txtRetailPrice1.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();

				}
				catch (Exception)
				{
					txtPrice1.Text = "0.00";
				}
			}
			if (txtRetailPrice2.HasFocus | force)
			{
				try
				{
					txtPrice2.Text = Math.Round(StringUtils.StringToDecimal(txtRetailPrice2.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPrice2.Text = "0.00";
				}
			}
			if (txtRetailPrice3.HasFocus | force)
			{
				try
				{
					txtPrice3.Text = Math.Round(StringUtils.StringToDecimal(txtRetailPrice3.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPrice3.Text = "0.00";
				}
			}
			if (txtRetailPrice4.HasFocus | force)
			{
				try
				{
					txtPrice4.Text = Math.Round(StringUtils.StringToDecimal(txtRetailPrice4.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPrice4.Text = "0.00";
				}
			}
			if (txtRetailPrice5.HasFocus | force)
			{
				try
				{
					txtPrice5.Text = Math.Round(StringUtils.StringToDecimal(txtRetailPrice5.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPrice5.Text = "0.00";
				}
			}
			// The purchase price follows the same rule: the tax-inclusive txtPurchasePrice feeds
			// txtPurchasePriceNoTax.
			if (txtPurchasePrice.HasFocus | force)
			{
				try
				{
					txtPurchasePriceNoTax.Text = Math.Round(StringUtils.StringToDecimal(txtPurchasePrice.Text) / _Tax, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPurchasePriceNoTax.Text = "0.00";
				}
			}

		}

		/// <summary>
		/// Derives tax-inclusive prices as net + net × rate, where rate is the combined percentage
		/// divided by 100: a net of 100 at 10 + 5 becomes 115.00. With no tax code selected the
		/// rate is 0, so the price is copied unchanged after rounding. As in UpdatePrice, only the
		/// focused box is converted unless force is set.
		/// </summary>
		public void UpdateRetailPrice(bool force)
		{
			decimal _Tax = 0;
			if (cmbTax.Active > -1)
			{
				_Tax = _taxCodeProvider.GetPrimaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);
				_Tax += _taxCodeProvider.GetSecondaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);
				if (_Tax > 0)
				{
					_Tax = _Tax / 100;
				}
			}
			else
			{
				_Tax = 0;
			}
			if (txtPrice1.HasFocus | force)
			{
				try
				{
					// The same text is parsed twice, once for the base and once for the tax part.
					txtRetailPrice1.Text = Math.Round(StringUtils.StringToDecimal(txtPrice1.Text)
						+ StringUtils.StringToDecimal(txtPrice1.Text) * _Tax,
						GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();

				}
				catch (Exception)
				{
					txtRetailPrice1.Text = "0.00";
				}
			}
			if (txtPrice2.HasFocus | force)
			{
				try
				{
					txtRetailPrice2.Text = Math.Round(StringUtils.StringToDecimal(txtPrice2.Text)
						+ StringUtils.StringToDecimal(txtPrice2.Text) * _Tax,
						GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtRetailPrice2.Text = "0.00";
				}
			}
			if (txtPrice3.HasFocus | force)
			{
				try
				{
					txtRetailPrice3.Text = Math.Round(StringUtils.StringToDecimal(txtPrice3.Text)
						+ StringUtils.StringToDecimal(txtPrice3.Text) * _Tax,
						GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtRetailPrice3.Text = "0.00";
				}
			}
			if (txtPrice4.HasFocus | force)
			{
				try
				{
					txtRetailPrice4.Text = Math.Round(StringUtils.StringToDecimal(txtPrice4.Text)
						+ StringUtils.StringToDecimal(txtPrice4.Text) * _Tax,
						GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtRetailPrice4.Text = "0.00";
				}
			}
			if (txtPrice5.HasFocus | force)
			{
				try
				{
					txtRetailPrice5.Text = Math.Round(StringUtils.StringToDecimal(txtPrice5.Text)
						+ StringUtils.StringToDecimal(txtPrice5.Text) * _Tax,
						GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtRetailPrice5.Text = "0.00";
				}
			}

			// The purchase pair is converted in the opposite direction from UpdatePrice: net into
			// gross.
			if (txtPurchasePriceNoTax.HasFocus | force)
			{
				try
				{
					txtPurchasePrice.Text = Math.Round(StringUtils.StringToDecimal(txtPurchasePriceNoTax.Text)
						+ StringUtils.StringToDecimal(txtPurchasePriceNoTax.Text) * _Tax
						, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
				}
				catch (Exception)
				{
					txtPurchasePrice.Text = "0.00";
				}
			}
		}


		/// <summary>
		/// Gives checkbutton1 to checkbutton20 the names Printer1 to Printer20 from _xconf. A null
		/// name leaves that button's existing label, and nothing changes when _xconf is null.
		/// </summary>
		public void UpdatePrinterNames()
		{
			if (_xconf != null)
			{
				if (_xconf.Printer1 != null)
				{
					checkbutton1.Label = _xconf.Printer1;
				}
				if (_xconf.Printer2 != null)
				{
					checkbutton2.Label = _xconf.Printer2;
				}
				if (_xconf.Printer3 != null)
				{
					checkbutton3.Label = _xconf.Printer3;
				}
				if (_xconf.Printer4 != null)
				{
					checkbutton4.Label = _xconf.Printer4;
				}
				if (_xconf.Printer5 != null)
				{
					checkbutton5.Label = _xconf.Printer5;
				}
				if (_xconf.Printer6 != null)
				{
					checkbutton6.Label = _xconf.Printer6;
				}
				if (_xconf.Printer7 != null)
				{
					checkbutton7.Label = _xconf.Printer7;
				}
				if (_xconf.Printer8 != null)
				{
					checkbutton8.Label = _xconf.Printer8;
				}
				if (_xconf.Printer9 != null)
				{
					checkbutton9.Label = _xconf.Printer9;
				}
				if (_xconf.Printer10 != null)
				{
					checkbutton10.Label = _xconf.Printer10;
				}
				if (_xconf.Printer11 != null)
				{
					checkbutton11.Label = _xconf.Printer11;
				}
				if (_xconf.Printer12 != null)
				{
					checkbutton12.Label = _xconf.Printer12;
				}
				if (_xconf.Printer13 != null)
				{
					checkbutton13.Label = _xconf.Printer13;
				}
				if (_xconf.Printer14 != null)
				{
					checkbutton14.Label = _xconf.Printer14;
				}
				if (_xconf.Printer15 != null)
				{
					checkbutton15.Label = _xconf.Printer15;
				}
				if (_xconf.Printer16 != null)
				{
					checkbutton16.Label = _xconf.Printer16;
				}
				if (_xconf.Printer17 != null)
				{
					checkbutton17.Label = _xconf.Printer17;
				}
				if (_xconf.Printer18 != null)
				{
					checkbutton18.Label = _xconf.Printer18;
				}
				if (_xconf.Printer19 != null)
				{
					checkbutton19.Label = _xconf.Printer19;
				}
				if (_xconf.Printer20 != null)
				{
					checkbutton20.Label = _xconf.Printer20;
				}
			}
		}

		/// <summary>
		/// Rebuilds _tree from GlobalVars.GlobalListItemGroups. Each group becomes Node(Id,
		/// IdParent, Description), so the tree can nest groups by parent id. It also resets
		/// _itemGroup to a blank group with Id 0.
		/// </summary>
		public void LoadTree()
		{

			var MList = new List<Node>();
			_currentList = new List<ItemGroupBE>();
			_itemGroup = new ItemGroupBE();
			_itemGroup.Id = 0;
			_itemGroup.Description = " ";
			// The filter drops only a group whose Id equals int.MaxValue.
			_currentList = GlobalVars.GlobalListItemGroups
			.Where(f => f.Id < int.MaxValue)
			.ToList();

			if (_currentList != null)
			{
				MList = _currentList.Select(o => { return new Node(o.Id, o.IdParent, o.Description); }).ToList();
			}
			// An empty group list gives the tree an empty node list.
			_tree.ModifyList(MList);

		}

		/// <summary>
		/// Copies ExtraInfo names and values into the entry rows: slots 0 to 4 go to the left
		/// column, and later slots go to the right column until ten are placed. With no item or no
		/// ExtraInfo it returns without touching the entries, so earlier text stays unless
		/// ClearExtraFilds ran first.
		/// </summary>
		public void LoadExtraFields()
		{
			if (_currentItem == null)
			{
				return;
			}
			ItemsExtraFieldsBE _fields = _currentItem.ExtraInfo;

			if (_fields == null)
				return;
			string[] propName = { _fields.PropertyName1, _fields.PropertyName2, _fields.PropertyName3,
					_fields.PropertyName4, _fields.PropertyName5, _fields.PropertyName6,
					_fields.PropertyName7, _fields.PropertyName8, _fields.PropertyName9,
					_fields.PropertyName10 };
			string[] propValue = { _fields.PropertyValue1, _fields.PropertyValue2, _fields.PropertyValue3,
					_fields.PropertyValue4, _fields.PropertyValue5, _fields.PropertyValue6,
					_fields.PropertyValue7, _fields.PropertyValue8, _fields.PropertyValue9,
					_fields.PropertyValue10 };
			int count = 0;
			// count carries across both loops. The left loop stops after five rows or when its
			// rows run out, and the right loop continues from that slot. Unlike the clear and save
			// methods, these loops do not check that a child is an HBox before casting.
			for (int i = 1; i < vbExtrFldLeft.Children.Length && count < 5; count++, i++)
			{
				(((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[1] as Gtk.Entry)).Text = propName[count];
				(((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[2] as Gtk.Entry)).Text = propValue[count];
			}
			for (int i = 1; i < vbExtrFldRight.Children.Length && count < 10; count++, i++)
			{
				(((vbExtrFldRight.Children[i] as Gtk.HBox).Children[1] as Gtk.Entry)).Text = propName[count];
				(((vbExtrFldRight.Children[i] as Gtk.HBox).Children[2] as Gtk.Entry)).Text = propValue[count];
			}
		}

		/// <summary>
		/// Empties the name and value entries of every HBox row after child 0 in both columns. The
		/// entries are cast to EntryXD here, while the other methods use Gtk.Entry.
		/// </summary>
		public void ClearExtraFilds()
		{
			for (int i = 1; i < vbExtrFldLeft.Children.Length; i++)
			{
				if (vbExtrFldLeft.Children[i] is Gtk.HBox)
				{
					(((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[1] as EntryXD)).Text = "";
					(((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[2] as EntryXD)).Text = "";
				}
			}
			for (int i = 1; i < vbExtrFldRight.Children.Length; i++)
			{
				if (vbExtrFldRight.Children[i] is Gtk.HBox)
				{
					(((vbExtrFldRight.Children[i] as Gtk.HBox).Children[1] as EntryXD)).Text = "";
					(((vbExtrFldRight.Children[i] as Gtk.HBox).Children[2] as EntryXD)).Text = "";
				}
			}
		}

		/// <summary>
		/// Reads every HBox row after child 0, left column first, into slots 0 to 9 in order. A row
		/// whose name is empty or whitespace stores "" for both name and value, so its value is
		/// dropped, but the row still takes a slot. The two columns together must hold at most ten
		/// HBox rows, or the arrays overflow.
		/// </summary>
		public void SaveExtraFields(ItemBE currentItem)
		{
			// Slots no row reaches stay null rather than "": with six rows, PropertyName7 to
			// PropertyName10 are null.
			string[] name = new string[10];
			string tName = "";

			string[] value = new string[10];
			string tValue = "";
			int count = 0;
			for (int i = 1; i < vbExtrFldLeft.Children.Length; i++)
			{
				if (vbExtrFldLeft.Children[i] is Gtk.HBox)
				{
					name[count] = "";
					value[count] = "";
					tName = ((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[1] as Gtk.Entry).Text;
					tValue = ((vbExtrFldLeft.Children[i] as Gtk.HBox).Children[2] as Gtk.Entry).Text;
					if (tName.Trim().Length > 0)
					{
						name[count] = tName;
						value[count] = tValue;
					}
					count++;
				}
			}
			for (int i = 1; i < vbExtrFldRight.Children.Length; i++)
			{
				if (vbExtrFldRight.Children[i] is Gtk.HBox)
				{
					name[count] = "";
					value[count] = "";
					tName = ((vbExtrFldRight.Children[i] as Gtk.HBox).Children[1] as Gtk.Entry).Text;
					tValue = ((vbExtrFldRight.Children[i] as Gtk.HBox).Children[2] as Gtk.Entry).Text;
					if (tName.Trim().Length > 0)
					{
						name[count] = tName;
						value[count] = tValue;
					}
					count++;
				}
			}

			ItemsExtraFieldsBE saveExtraFields = new ItemsExtraFieldsBE();
			// The key comes from the _currentItem field, while the result is assigned to the
			// currentItem argument.
			saveExtraFields.ItemKeyId = _currentItem.KeyId;
			saveExtraFields.PropertyName1 = name[0];
			saveExtraFields.PropertyName2 = name[1];
			saveExtraFields.PropertyName3 = name[2];
			saveExtraFields.PropertyName4 = name[3];
			saveExtraFields.PropertyName5 = name[4];
			saveExtraFields.PropertyName6 = name[5];
			saveExtraFields.PropertyName7 = name[6];
			saveExtraFields.PropertyName8 = name[7];
			saveExtraFields.PropertyName9 = name[8];
			saveExtraFields.PropertyName10 = name[9];

			saveExtraFields.PropertyValue1 = value[0];
			saveExtraFields.PropertyValue2 = value[1];
			saveExtraFields.PropertyValue3 = value[2];
			saveExtraFields.PropertyValue4 = value[3];
			saveExtraFields.PropertyValue5 = value[4];
			saveExtraFields.PropertyValue6 = value[5];
			saveExtraFields.PropertyValue7 = value[6];
			saveExtraFields.PropertyValue8 = value[7];
			saveExtraFields.PropertyValue9 = value[8];
			saveExtraFields.PropertyValue10 = value[9];

			// Only for MySQL, the stored extra-field record for this key is deleted right away,
			// before the new values are assigned to the item.
			if (IniFile.DbType == DbTypes.MYSQL)
			{

				new ItemsExtraFieldsProvider().Delete(_currentItem.KeyId);
			}
			// Apart from the MySQL delete, nothing is written to storage here; the values only
			// travel on the item's ExtraInfo.
			currentItem.ExtraInfo = saveExtraFields;
		}

		#endregion Methods

		/// <summary>
		/// Every tab switch triggers a reload. The page argument is ignored, and the loader reads
		/// _stockNoteBook.CurrentTab instead.
		/// </summary>
		private void StockNoteBook_SwitchPage(object o, int page)
		{

			LoadItemBatchAndSerialNumbers();
		}


		/// <summary>
		/// Tab 1 loads batch stock and tab 2 loads serial numbers; other tabs load nothing. An item
		/// with an empty KeyId is skipped, and a null result leaves the grid's previous rows in
		/// place.
		/// </summary>
		private void LoadItemBatchAndSerialNumbers()
		{
			if (_currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId))
			{
				if (_stockNoteBook.CurrentTab == 1)
				{
					// The batch provider is built with the item's StockControl value.
					List<ItemBatchStock> list = new ItemBatchStockProvider(_currentItem.StockControl).GetAll(_currentItem.KeyId);
					if (list != null)
					{
						_batchStockGridList.ModifyList(list);
					}
				}
				else if (_stockNoteBook.CurrentTab == 2)
				{
					List<ItemSerialNumberStock> list = new ItemSerialNumberProvider().GetAllItemSerialNumberStock(_currentItem.KeyId);
					if (list != null)
					{
						_serialNumberStockGridList.ModifyList(list);
					}
				}
			}
		}
	}
}
