/*
 * Builds a GTK panel for editing a per-line discount template: whether it applies to items or item
 * groups and which ones, how the discount is calculated, its amount and, for vouchers, the days
 * until it becomes active and until it expires. The constructor takes or creates the template and
 * calls MyBuild, which lays out the widgets from the template's current values and wires their
 * handlers. Changing the eligibility combo or confirming a search replaces the template's eligible
 * list at once, and verify_itemsList then refreshes the count text and the grid. The remaining
 * fields are copied into the template only when the Template getter is read, so callers must read
 * it to collect edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
	public class DiscountInDocumentLineTemplateView : BinContainer
	{
		#region fields
		/// <summary>
		/// The view edits this instance in place and the getter returns the same object, so the
		/// handlers' list changes reach the caller's template immediately.
		/// </summary>
		private DiscountInDocumentLineTemplate _template = null;
		/// <summary>
		/// Owner handed to the search dialogs opened by the search button.
		/// </summary>
		private Window _parentWindow;
		private ComboBox 
			_cmbFor,
			_cmbType;
		private Entry 
			_entryInList;
		private EntryXD 
			_entryDiscount,
			_entryVocuherInitialize,
			_entryVoucherValidate;
		private XDctrListView _grid;
		
		#endregion
		
		#region properties
		public DiscountInDocumentLineTemplate Template 
		{
			// Copies combo and entry values into the template before returning it. Eligibility is
			// a straight cast from the combo index, relying on the combo entries following the
			// enum's order, as the constructor's reverse cast does.
			get 
			{
				_template.Eligibility = (DiscountInDocumentLineTemplate.EligibleType)_cmbFor.Active;
				_template.SelectedCalcType = ConvertChangeType(_cmbType.Active);
				_template.Discount = RalnoRa.Utils.StringUtils.StringToDecimal(_entryDiscount.Text);
				// Voucher days apply only to the two voucher types; calculated types store 0 even
				// if the hidden entries still hold other numbers.
				if( _template.SelectedCalcType == AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE ||
				   _template.SelectedCalcType == AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT)
				{
					_template.ActiveAfterNumberOfDays = _entryVocuherInitialize.GetInteger();
					_template.ExpiresAfterNumberOfDays = _entryVoucherValidate.GetInteger();
				}
				else
				{
					_template.ActiveAfterNumberOfDays = 0;
					_template.ExpiresAfterNumberOfDays = 0;
				}
				return _template;
			}
		}
		
		#endregion
		
		#region constructors
		/// <summary>
		/// A null template is replaced by a new one so the widgets always have values to load.
		/// </summary>
		public DiscountInDocumentLineTemplateView(Window parentWindow, DiscountInDocumentLineTemplate template)
		{
			_parentWindow = parentWindow;
			_template = template;
			if(_template == null)
			{
				_template = new DiscountInDocumentLineTemplate();
			}
			MyBuild();
		}
		#endregion
		
		/// <summary>
		/// Creates the widgets from the template's current values, packs them into two fixed rows
		/// above a grid, and hooks the handlers; the type combo's handler is attached only after
		/// ShowAll.
		/// </summary>
		private void MyBuild()
		{
			var wLabel = 80;
			var wBox = 180;
			var wEntryThin = 80;
			var wEntryMedium = 80;
			var wEntryThinner = 20;
			var wBoxVoucherLabelInitialize = 120;
			var wEntryVouchers = 50;
			var wBoxVoucherLabelValidate = 120;
			var wEntryVouchersValidate = 50;
			var wBoxVoucherValidateForLabel = 30;
			var labelFor = new Label(Language.Translate(42471)) { WidthRequest = wLabel, Xalign = 0 };
			// Index 0 means single items and any other index means item groups, which is how the
			// search button and the count text read it.
			_cmbFor = new ComboBox(new[]{Language.Translate(14043), Language.Translate(30130)}) { WidthRequest = wBox, Active = (int)_template.Eligibility };
			_cmbFor.Changed += cmbFor_Changed;
			var labelInList = new Label(Language.Translate(42472)) { WidthRequest = wEntryThin, Xalign = 0 };
			// Shows the eligible count through one of two translated format strings chosen by
			// eligibility; verify_itemsList repeats this expression when it refreshes.
			_entryInList = new Entry() { WidthRequest = wEntryMedium, Text = _cmbFor.Active == 0 ? string.Format(Language.Translate(42473), _template.EligibilityItemList.Count) : string.Format(Language.Translate(42474), _template.EligibilityItemList.Count) };
			var searchButton = new XDctrButtonWT(ButtonType.Search) { HeightRequest = 22 };
			searchButton.Clicked += searchButton_Clicked;
			
			var labelType = new Label(Language.Translate(42475)) { WidthRequest = wLabel, Xalign = 0 };
			_cmbType = new ComboBox(new[]{Language.Translate(42476), Language.Translate(42477), Language.Translate(42478), Language.Translate(42479)}) { WidthRequest = wBox, Active = ConvertChangeType(_template.SelectedCalcType) };
			var labelDiscount = new Label(Language.Translate(20474) + ":") { WidthRequest = wEntryThin, Xalign = 0 };
			_entryDiscount = new EntryXD() { WidthRequest = wEntryMedium, Text = _template.Discount.ToString("0.00"), Format = EntryXD.FormatType.Decimal, HasFrame = true };
			var lbDiscountSymbol = new Label(GlobalVars.GlobalActualCurrency.Symbol) { WidthRequest = wEntryThinner, Xalign = 0 };
			lbDiscountSymbol.Xalign = 0;
			// Indexes 1 and 3 label the amount with a percent sign, 0 and 2 with the current
			// currency symbol; the type combo's handler repeats the same test.
			lbDiscountSymbol.Text = _cmbType.Active == 1 || _cmbType.Active == 3? "%" : GlobalVars.GlobalActualCurrency.Symbol;
			var lbVoucherInitialize = new Label(Language.Translate(42480)) { WidthRequest = wBoxVoucherLabelInitialize, Xalign = 0 };
			_entryVocuherInitialize = new EntryXD() { WidthRequest = wEntryVouchers, Text = _template.ActiveAfterNumberOfDays.ToString(),  Format = EntryXD.FormatType.Integer, HasFrame = true};
			var lbVoucherInitializeLabel = new Label(Language.Translate(30503)) { WidthRequest = wBoxVoucherValidateForLabel, Xalign = 0 };
			var lbVoucherValidate = new Label(Language.Translate(42481)) { WidthRequest = wBoxVoucherLabelValidate, Xalign = 0 };
			_entryVoucherValidate = new EntryXD() { WidthRequest = wEntryVouchersValidate, Text = _template.ExpiresAfterNumberOfDays.ToString(),  Format = EntryXD.FormatType.Integer, HasFrame = true};
			var lbVoucherValidateLabel = new Label(Language.Translate(30503)) { WidthRequest = wBoxVoucherValidateForLabel, Xalign = 0 };
			
			// The grid is bound to a table built from the eligible list, and verify_itemsList
			// rebuilds that table each time the list changes.
			var listA = Collections.ToDataTable(_template.EligibilityItemList);
			_grid = new XDctrListView(listA);
			_grid.SetActiveRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
			_grid.ShowLineColor = true;
			_grid.SetColumnsProperties(new[]{"Id,Id,Left", Language.Translate(31072) + ",Description,Left"});
			_grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			
			SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[]{labelFor, labelInList, labelType, labelDiscount, lbDiscountSymbol, lbVoucherInitialize, 
				                               lbVoucherInitializeLabel, lbVoucherValidate, lbVoucherValidateLabel}, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);
			
			var mainWindow = new Gtk.VBox();
			var contentWindowHour1 = new Gtk.HBox();
			contentWindowHour1.PackStart(labelFor, false, false, 5);
			contentWindowHour1.PackStart(_cmbFor, false, false, 5);
			contentWindowHour1.PackStart(labelInList, false, false, 5);
			contentWindowHour1.PackStart(_entryInList, false, false, 5);
			contentWindowHour1.PackStart(searchButton, false, false, 5);
			mainWindow.PackStart(contentWindowHour1, false, false, 5);
			
			contentWindowHour1 = new Gtk.HBox();
			contentWindowHour1.PackStart(labelType, false, false, 5);
			contentWindowHour1.PackStart(_cmbType, false, false, 5);
			contentWindowHour1.PackStart(labelDiscount, false, false, 5);
			contentWindowHour1.PackStart(_entryDiscount, false, false, 5);
			contentWindowHour1.PackStart(lbDiscountSymbol, false, false, 5);
			Gtk.HBox boxVoucher = new Gtk.HBox();
			boxVoucher.PackStart(lbVoucherInitialize, false, false, 0);
			boxVoucher.PackStart(_entryVocuherInitialize, false, false, 2);
			boxVoucher.PackStart(lbVoucherInitializeLabel, false, false, 2);
			boxVoucher.PackStart(new Gtk.HBox(), false, false, 5);
			boxVoucher.PackStart(lbVoucherValidate, false, false, 0);
			boxVoucher.PackStart(_entryVoucherValidate, false, false, 2);
			boxVoucher.PackStart(lbVoucherValidateLabel, false, false, 2);
			// ShowAll below makes the voucher box visible whatever the type, so its visibility is
			// corrected on its first expose.
			boxVoucher.ExposeEvent += boxVoucher_ExposeEvent;
			contentWindowHour1.PackStart(boxVoucher, false, false, 15);
			mainWindow.PackStart(contentWindowHour1, false, false, 5);
			
			// Only the grid expands and fills, taking the vertical space left by the two fixed
			// rows.
			mainWindow.PackStart(_grid, true, true, 5);
			Add(mainWindow);
			
			ShowAll();
			// A type change updates the unit label and shows the voucher box only for indexes 2
			// and 3, which map to the two voucher types.
			_cmbType.Changed += (object sender, EventArgs e) => 
			{
				lbDiscountSymbol.Text = _cmbType.Active == 1 || _cmbType.Active == 3? "%" : GlobalVars.GlobalActualCurrency.Symbol;
				boxVoucher.Visible = (_cmbType.Active == 2 || _cmbType.Active == 3);
			};
		}

		/// <summary>
		/// Switching between items and groups empties the eligible list, because its Id values come
		/// from item KeyIds in one mode and group Ids in the other and would not match the new
		/// mode.
		/// </summary>
		private void cmbFor_Changed(object sender, EventArgs e)
		{
			_template.Eligibility = (DiscountInDocumentLineTemplate.EligibleType)_cmbFor.Active;
			_template.EligibilityItemList = new List<DiscountInDocumentLineTemplate.EligibleItem>();
			verify_itemsList();
		}	
		
		/// <summary>
		/// Runs once: it detaches itself so later redraws do not override the visibility set by the
		/// type combo's handler.
		/// </summary>
		private void boxVoucher_ExposeEvent (object sender, ExposeEventArgs args)
		{
			if(sender != null && sender is Widget)
			{
				var w = (Widget)sender;
				w.ExposeEvent -= boxVoucher_ExposeEvent;
				w.Visible = ( _cmbType.Active == 2 || _cmbType.Active == 3);
			}
		}
				 
		/// <summary>
		/// Opens a multi-select search over items or item groups, chosen by the eligibility combo,
		/// and replaces the eligible list with the selection.
		/// </summary>
		private void searchButton_Clicked(XDctrButtonWT button)
		{
			if(_cmbFor.Active == 0)
			{
				// Only items that are not discontinued and whose item type allows discounts are
				// offered.
				var searchListA = new QuickListSearchUI<ItemBE>(
					_parentWindow,
					(from x in GlobalVars.GlobalListItemBE where !x.Discontinued && ((RalnoRa.Utils.ItemType)x.ItemType).CanApplyDiscount() select x).ToList(),
	                QuickSearchTypes.ItemsMultiSelect);
				searchListA.Run();
				// A cancelled search keeps the previous list; a confirmed search with nothing
				// selected clears it, because a null result becomes an empty list.
				if (searchListA.Canceled == false) 
				{
					var list = searchListA.GetSelectedList();
					if(list == null)
					{
						list = new List<ItemBE>();
					}
					_template.EligibilityItemList = (from item in list
					                                 select new DiscountInDocumentLineTemplate.EligibleItem
					                                 	{
					                                 		// Items are identified by KeyId and groups below by
					                                 		// their numeric Id as text, so both fit the string
					                                 		// Id field.
					                                 		Id = item.KeyId,
					                                 		Description = item.Description
					                                 	}).ToList();
				} 				
			}
			else
			{//ItemGroup
				var searchListB = new QuickListSearchUI<ItemGroupBE>(
					_parentWindow,
					GlobalVars.GlobalListItemGroups,
	                QuickSearchTypes.ItemGroupsMultiSelect);
				searchListB.Run();
				if (searchListB.Canceled == false) 
				{
					var list = searchListB.GetSelectedList();
					if(list == null)
					{
						list = new List<ItemGroupBE>();
					}
					_template.EligibilityItemList = (from item in list
					                                 select new DiscountInDocumentLineTemplate.EligibleItem
					                                 	{
					                                 		Id = item.Id.ToString(),
					                                 		Description = item.Description
					                                 	}).ToList();
				} 
			}
			// Also runs after a cancel, refreshing the count and grid from the unchanged list.
			verify_itemsList();
		}
		
		/// <summary>
		/// Maps a calculation type to its combo index; the overload below is the inverse for
		/// indexes 0 to 3, e.g. VOUCHER_PERCENT gives 3 and 3 gives back VOUCHER_PERCENT. Any other
		/// type shows as index 0.
		/// </summary>
		private int ConvertChangeType(AdvancedDiscountSettings.ChangeType changeType)
		{
			switch (changeType) {
				case AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT: return 0;
				case AdvancedDiscountSettings.ChangeType.CALCULATED_VALUE: return 1;
				case AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE: return 2;
				case AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT: return 3;
				default: return 0;
			}
		}
		
		/// <summary>
		/// Any index outside 0 to 3, such as -1 when nothing is selected, falls back to
		/// CALCULATED_DISCOUNT.
		/// </summary>
		private RalnoRa.Entities.AdvancedDiscountSettings.ChangeType ConvertChangeType(int changeType)
		{
			switch (changeType) {
				case 0: return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT;
				case 1: return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_VALUE;
				case 2: return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE;
				case 3: return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT;
				default: return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT;
			}
		}
		
		/// <summary>
		/// Guarantees a non-null list before counting it and building the grid table from it.
		/// </summary>
		private void verify_itemsList()
		{
			if(_template.EligibilityItemList == null)
			{
				_template.EligibilityItemList = new List<DiscountInDocumentLineTemplate.EligibleItem>();
			}
				_entryInList.Text = _cmbFor.Active == 0 ? string.Format(Language.Translate(42473), _template.EligibilityItemList.Count) : string.Format(Language.Translate(42474), _template.EligibilityItemList.Count);
			var listA = Collections.ToDataTable(_template.EligibilityItemList);
			_grid.ModifyDataTable(listA);
			
		}
	}
	
	public class DiscountInDocumentLineTemplateViewFactory : AdvancedDiscountTemplateFactory
	{
		public override Widget CreateTemplate(Window window, IDiscountObjectTemplate discountObject) {
			// The cast throws InvalidCastException for another template type; a null object passes
			// through and the constructor creates a new template.
			return new DiscountInDocumentLineTemplateView(window, (DiscountInDocumentLineTemplate)discountObject);
		}
	}
}
