/*
 * Edits an OffersTemplate inside a GTK panel: whether eligibility is by item or by group, which
 * entries are eligible, the trigger and offer amounts, the item to offer, and a check box flag.
 * The constructor makes sure a template exists, builds the widgets, and then pushes the template's
 * values into them with RaiseProperties. The eligible list is written straight into the template
 * by the search handler and shown through RaiseGrid. The other fields are copied back from the
 * widgets only when the Template getter is read. The factory at the end builds this view for a
 * discount template object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Action = System.Action;

namespace XRest
{
	public class OfferTemplateView : BinContainer
	{
		private ComboBox _cmbFor;
		private Entry _entryInList;
		private EntryXD _entryForEach;
		private EntryXD _entryOffer;
		private XDctrListView _grid;
		private Window _parentWindow;
		private CheckButton _OfferItemMayNotBePresent;
		private Entry _entryItemToOffer;
		private OffersTemplate _template;

		public OffersTemplate Template
		{
			get
			{
				// Every read of Template copies the widgets back into the same _template object.
				// The combo index is cast straight to EligibleType, so the combo's entry order
				// must match the enum values, as RaiseProperties also assumes.
				_template.Eligibility = (OffersTemplate.EligibleType)_cmbFor.Active;
				// The amount entries are parsed with StringToDecimal and shown with the "0.00"
				// format set in RaiseProperties.
				_template.TriggerAmount = _entryForEach.Text.StringToDecimal();
				_template.OfferAmount = _entryOffer.Text.StringToDecimal();
				_template.SelectedOfferItemKeyId = _entryItemToOffer.Text;
				_template.OfferItemMayNotBePresent = _OfferItemMayNotBePresent.Active;
				return _template;
			}
			set
			{
				// Assigning a template replaces the reference and refreshes every widget and the
				// grid from it.
				_template = value;
				RaiseProperties();
			}
		}

		public OfferTemplateView(Window parent, OffersTemplate template)
		{
			_parentWindow = parent;
			_template = template;
			// LoadVars must run before MyBuild, which reads _template.EligibilityItemList for the
			// grid. MyBuild must run before RaiseProperties, which writes into the widgets it
			// creates.
			LoadVars();
			MyBuild();
			RaiseProperties();
		}

		private void LoadVars()
		{
			// A null template, for example from the factory, is replaced with a new default
			// template.
			if (_template == null)
			{
				_template = new OffersTemplate();
			}
		}

		private void MyBuild()
		{
			Label l1 = new Label(Language.Translate(40547)) { Xalign = 0, WidthRequest = 80 };
			Label l2 = new Label(Language.Translate(40548)) { Xalign = 0, WidthRequest = 80 };
			Label l3 = new Label(Language.Translate(33703)) { Xalign = 0, WidthRequest = 80 };
			Label l4 = new Label(Language.Translate(40549)) { Xalign = 0, WidthRequest = 80 };
			Label l6 = new Label(Language.Translate(40550)) { Xalign = 0, WidthRequest = 160 };
			Label[] labels = new Label[] { l1, l2, l3, l4, l6 };
			SkinUtilsUI.Font.SetLabelsFont(labels, false);
			_cmbFor = new ComboBox(new string[] { Language.Translate(39607), Language.Translate(39398) }) { WidthRequest = 120 };
			_cmbFor.Active = 0;
			_entryInList = new Entry() { WidthRequest = 120 };
			XDctrButtonWT _searchButton = new XDctrButtonWT(ButtonType.Search) { HeightRequest = 22 };
			_searchButton.Clicked += _searchButton_Clicked;
			_entryForEach = new EntryXD() { WidthRequest = 120, Format = EntryXD.FormatType.Integer, HasFrame = true };
			_entryOffer = new EntryXD() { WidthRequest = 120, Format = EntryXD.FormatType.Integer, HasFrame = true };
			_entryItemToOffer = new Entry() { WidthRequest = 120 };
			// The offered item is read-only and is set only through the second search button.
			_entryItemToOffer.IsEditable = false;
			XDctrButtonWT _searchButton2 = new XDctrButtonWT(ButtonType.Search) { HeightRequest = 22 };
			_searchButton2.Clicked += _searchButton2_Clicked;
			_OfferItemMayNotBePresent = new CheckButton(Language.Translate(45814));
			// The font is applied only when the check button's first child is a Label.
			if (_OfferItemMayNotBePresent.Children[0].GetType().Equals(typeof(Label)))
			{
				SkinUtilsUI.Font.SetLabelFont(_OfferItemMayNotBePresent.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			}

			System.Data.DataTable items = _template.EligibilityItemList.ToDataTable();
			_grid = new XDctrListView(items);
			_grid.SetActiveRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
			_grid.ShowLineColor = true;
			// Each column spec reads "header,field,alignment". The fields Id and Description match
			// the EligibleItem properties.
			_grid.SetColumnsProperties(new string[] { "Id,Id,Left", Language.Translate(39397) + ",Description,Left" });
			_grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			VBox vboxMain = new VBox();
			HBox hbox = new HBox();
			hbox.PackStart(l1, false, false, 5);
			hbox.PackStart(_cmbFor, false, false, 5);
			hbox.PackStart(l2, false, false, 5);
			hbox.PackStart(_entryInList, false, false, 5);
			hbox.PackStart(_searchButton, false, false, 5);
			vboxMain.PackStart(hbox, false, false, 5);
			hbox = new HBox();
			hbox.PackStart(l3, false, false, 5);
			hbox.PackStart(_entryForEach, false, false, 5);
			hbox.PackStart(l4, false, false, 5);
			hbox.PackStart(_entryOffer, false, false, 5);
			hbox.PackStart(l6, false, false, 5);
			hbox.PackStart(_entryItemToOffer, false, false, 5);
			hbox.PackStart(_searchButton2, false, false, 5);
			vboxMain.PackStart(hbox, false, false, 5);
			vboxMain.PackStart(_OfferItemMayNotBePresent, false, false, 5);
			vboxMain.PackStart(_grid, true, true, 5);
			Add(vboxMain);
			ShowAll();
		}

		private void _searchButton2_Clicked(XDctrButtonWT button)
		{
			// Candidates are items that are not discontinued and whose type can apply a discount.
			// A first row with an empty KeyId is inserted so the user can pick it to clear the
			// offered item.
			List<ItemBE> items = GlobalVars.GlobalListItemBE.Where(x => x.Discontinued == false && ((ItemType)x.ItemType).CanApplyDiscount()).ToList();
			items.Insert(0, new ItemBE() { Description = Language.Translate(33173), KeyId = string.Empty });
			QuickListSearchUI<ItemBE> itemSeach = new QuickListSearchUI<ItemBE>(_parentWindow, items, QuickSearchTypes.Items);
			// A null selection, as on cancel, leaves the current offered item unchanged.
			ItemBE item = itemSeach.GetSelectedItem();
			if (item != null)
			{
				_entryItemToOffer.Text = item.KeyId;
			}
		}

		private void _searchButton_Clicked(XDctrButtonWT button)
		{
			// Combo index 0 searches single items and leaves out service and internal types. Any
			// other index searches item groups.
			if (_cmbFor.Active == 0)
			{
				QuickListSearchUI<ItemBE> itemSeach = new QuickListSearchUI<ItemBE>(_parentWindow, GlobalVars.GlobalListItemBE.Where(item => (item.Discontinued == false && item.ItemType != (int)ItemType.Service && item.ItemType != (int)ItemType.Internal)).Select(item => item.Clone()).ToList(), QuickSearchTypes.ItemsMultiSelect);
				itemSeach.Run();
				List<ItemBE> chk = itemSeach.GetSelectedList();
				_template.Eligibility = OffersTemplate.EligibleType.Item;
				// A null selection becomes an empty list, so cancelling the dialog clears the
				// eligible list and the count shows 0.
				if (chk == null)
				{
					chk = new List<ItemBE>();
				}
				_template.EligibilityItemList = chk.Select(item => new OffersTemplate.EligibleItem { Id = item.KeyId, Description = item.Description }).ToList();
				// The count is built with the translated word, so three selected items show "3 "
				// followed by that word and "(s)".
				_entryInList.Text = string.Format("{0} " + Language.Translate(37102) + "(s)", _template.EligibilityItemList.Count);
			}
			else
			{
				QuickListSearchUI<ItemGroupBE> itemSeach = new QuickListSearchUI<ItemGroupBE>(_parentWindow, GlobalVars.GlobalListItemGroups.Select(itemGroup => itemGroup.Clone()).ToList(), QuickSearchTypes.ItemGroupsMultiSelect);
				itemSeach.Run();
				List<ItemGroupBE> chk = itemSeach.GetSelectedList();
				if (chk == null)
				{
					chk = new List<ItemGroupBE>();
				}
				_template.Eligibility = OffersTemplate.EligibleType.Family;
				// Group Ids are converted to strings because EligibleItem.Id holds the item KeyId
				// in the other branch.
				_template.EligibilityItemList = chk.Select(item => new OffersTemplate.EligibleItem { Id = item.Id.ToString(), Description = item.Description }).ToList();
				_entryInList.Text = string.Format("{0} " + Language.Translate(35113) + "(s)", _template.EligibilityItemList.Count);
			}
			if (_template.EligibilityItemList == null)
			{
				_template.EligibilityItemList = new List<OffersTemplate.EligibleItem>();
			}
			RaiseGrid();
		}

		private void RaiseProperties()
		{
			_cmbFor.Active = (int)_template.Eligibility;
			// The count word is picked by eligibility type: Family uses the group word and
			// anything else uses the item word.
			_entryInList.Text = string.Format("{0} " + Language.Translate(_template.Eligibility == OffersTemplate.EligibleType.Family ? 35113 : 37102) + "(s)", _template.EligibilityItemList.Count);
			// Amounts are shown with two decimals, so a trigger of 5 shows as "5.00".
			_entryForEach.Text = _template.TriggerAmount.ToString("0.00");
			_entryOffer.Text = _template.OfferAmount.ToString("0.00");
			_entryItemToOffer.Text = _template.SelectedOfferItemKeyId;
			_OfferItemMayNotBePresent.Active = _template.OfferItemMayNotBePresent;
			RaiseGrid();
		}

		private void RaiseGrid()
		{
			// A null list shows an empty table instead of the old rows.
			if (_template.EligibilityItemList != null)
			{
				var items = _template.EligibilityItemList.ToDataTable();
				_grid.ModifyDataTable(items);
			}
			else
			{
				_grid.ModifyDataTable(new System.Data.DataTable());
			}
		}
	}

	public class OfferTemplateViewFactory : AdvancedDiscountTemplateFactory
	{
		public override Widget CreateTemplate(Window window, IDiscountObjectTemplate discountObject)
		{
			// discountObject must be an OffersTemplate or null, and null gets a new template in
			// LoadVars. Any other type makes the cast throw InvalidCastException.
			return new OfferTemplateView(window, (OffersTemplate)discountObject);
		}
	}
}
