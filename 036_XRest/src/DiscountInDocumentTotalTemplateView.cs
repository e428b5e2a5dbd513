/*
 * Builds a GTK panel for editing a discount on a document total: a two-entry mode combo beside an
 * amount entry, an offer type combo whose choices depend on that mode, a discount entry, and
 * voucher day entries shown only for voucher offer types. The constructor takes or creates the
 * template, builds the widgets, then loads them through RaiseProperties, which the Template setter
 * also calls. The offer type is stored as an enum but shown as an index into a list that changes
 * with the mode, so the two ConvertOfferTypeEnum overloads translate between them using the mode
 * combo's current index. Edits reach the template only when the Template getter is read.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class DiscountInDocumentTotalTemplateView : BinContainer
	{
		#region fields
		private DiscountInDocumentTotalTemplate _template;
		
		private ComboBox 
			_cmbOfferType,
			_cmbTypes;
		
		private EntryXD 
			_entryValue,
			_entryDiscount;
		
		private VBox _mainVBox;
		private EntryXD _entryVoucherValidate;
		private Label _lbVoucherValidate;
		private Label _lbVoucherInitialize;
		private EntryXD _entryVocuherInitialize;
		#endregion
		
		#region properties
		public DiscountInDocumentTotalTemplate Template 
		{
			get 
			{
				// The mode index is stored as a plain int, while OfferType is derived from the
				// pair of combo indexes.
				_template.SelectedCalcType = _cmbTypes.Active;
				_template.OfferType = ConvertOfferTypeEnum(_cmbTypes.Active);
				_template.Amount = RalnoRa.Utils.StringUtils.StringToDecimal(_entryValue.Text);
				_template.Discount = RalnoRa.Utils.StringUtils.StringToDecimal(_entryDiscount.Text);
				// Voucher days are kept only for voucher offer types; other types store 0.
				if(_template.OfferType == AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE ||
				  _template.OfferType == AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT)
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
			// Replaces the edited template and reloads the widgets from it; a null value leaves
			// the widgets unchanged.
			set
			{
				_template = value;
				RaiseProperties();
			}
		}
		
		#endregion
		
		#region constructors
		public DiscountInDocumentTotalTemplateView(DiscountInDocumentTotalTemplate template)
		{
			_template = template;
			if(_template == null)
			{
				_template = new DiscountInDocumentTotalTemplate();
			}
			MyBuild();
			RaiseProperties();
		}
		#endregion
		
		#region methods
		private void MyBuild()
		{
			// Two modes; _cmbTypes_Changed fills the offer type combo according to which one is
			// active.
			var items = new[] { Language.Translate(42482), Language.Translate(33703) + ":" };
			_cmbTypes = new ComboBox(items);
			_cmbTypes.WidthRequest = 120;
			_cmbTypes.Changed += _cmbTypes_Changed;
			
			_entryValue = new EntryXD();
			_entryValue.Format = EntryXD.FormatType.Decimal;
			_entryValue.HasFrame = true;
			_entryValue.Text = "0.00";
			_entryValue.WidthRequest = 200;
			
			var _lbEligibility = new Label(Language.Translate(42475));
			_lbEligibility.Xalign = 0;
			_lbEligibility.WidthRequest = 120;
			
			// Starts empty and is filled only when the mode combo changes, which RaiseProperties
			// triggers by selecting a mode.
			_cmbOfferType = Gtk.ComboBox.NewText();
			_cmbOfferType.WidthRequest = 200;
			_cmbOfferType.Changed += _cmbOfferType_Changed;
			
			var _lbDiscount = new Label(Language.Translate(42483));
			_lbDiscount.Xalign = 0;
			_lbDiscount.WidthRequest = 120;
			
			_entryDiscount = new EntryXD();
			_entryDiscount.HasFrame = true;
			_entryDiscount.Format = EntryXD.FormatType.Decimal;
			_entryDiscount.WidthRequest = 200;
			_entryDiscount.Text = "0.00";
			
			_lbVoucherInitialize = new Label(Language.Translate(42480));
			_lbVoucherInitialize.WidthRequest = 120;
			// The voucher widgets start hidden; the shown handler and the offer type handler set
			// their visibility afterwards.
			_lbVoucherInitialize.Visible = false;
			
			_entryVocuherInitialize = new EntryXD();
			_entryVocuherInitialize.WidthRequest = 200;
			_entryVocuherInitialize.Format = EntryXD.FormatType.Integer;
			_entryVocuherInitialize.HasFrame = true;
			_entryVocuherInitialize.Visible = false;
			
			
			_lbVoucherValidate = new Label(Language.Translate(42481));
			_lbVoucherValidate.WidthRequest = 120;
			_lbVoucherValidate.Visible = false;
			
			_entryVoucherValidate = new EntryXD();
			_entryVoucherValidate.WidthRequest = 200;
			_entryVoucherValidate.HasFrame = true;
			_entryVoucherValidate.Format = EntryXD.FormatType.Integer;
			_entryVoucherValidate.Visible = false;
			
			SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[]{ _lbEligibility, _lbDiscount, _lbVoucherInitialize, _lbVoucherValidate }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);
			
			_mainVBox = new VBox();
			var templateHbox = new HBox();
			templateHbox.PackStart(_cmbTypes, false, false, 5);
			templateHbox.PackStart(_entryValue, false, false, 5);
			_mainVBox.PackStart(templateHbox, false, false, 5);
			
			templateHbox = new HBox();
			templateHbox.PackStart(_lbEligibility, false, false, 5);
			templateHbox.PackStart(_cmbOfferType, false, false, 5);
			_mainVBox.PackStart(templateHbox, false, false, 5);
			
			templateHbox = new HBox();
			templateHbox.PackStart(_lbDiscount, false, false, 5);
			templateHbox.PackStart(_entryDiscount, false, false, 5);
			_mainVBox.PackStart(templateHbox, false, false, 5);
			
			templateHbox = new HBox();
			templateHbox.PackStart(_lbVoucherInitialize, false, false, 5);
			templateHbox.PackStart(_entryVocuherInitialize, false, false, 5);
			_mainVBox.PackStart(templateHbox, false, false, 5);
			
			templateHbox = new HBox();
			templateHbox.PackStart(_lbVoucherValidate, false, false, 5);
			templateHbox.PackStart(_entryVoucherValidate, false, false, 5);
			_mainVBox.PackStart(templateHbox, false, false, 5);
			
			Add(_mainVBox);
			// Voucher visibility is re-evaluated whenever the view is shown, so showing all
			// children still leaves the voucher rows hidden for non-voucher types.
			Shown += DiscountInDocumentTotalTemplateView_Realized;
		}
		
		private void DiscountInDocumentTotalTemplateView_Realized(object sender, EventArgs e)
		{
			if(ConvertOfferTypeEnum(_cmbTypes.Active) == AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE || ConvertOfferTypeEnum(_cmbTypes.Active) == AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT)
			{
				_entryVoucherValidate.Visible = true;
				_lbVoucherValidate.Visible = true;
				_lbVoucherInitialize.Visible = true;
				_entryVocuherInitialize.Visible = true;
			}
			else
			{
				_entryVoucherValidate.Visible = false;
				_lbVoucherValidate.Visible = false;
				_lbVoucherInitialize.Visible = false;
				_entryVocuherInitialize.Visible = false;
			}
		}
		
		/// <summary>
		/// Order matters: setting the mode first fires _cmbTypes_Changed when the mode changes,
		/// refilling the offer list, and only then can the offer enum become an index in that list.
		/// E.g. mode 1 with VOUCHER_VALUE gives a two-entry list and offer index 1. An enum with no
		/// entry in the list gives -1, leaving nothing selected.
		/// </summary>
		public void RaiseProperties()
		{
			if(_template != null)
			{
				_cmbTypes.Active = _template.SelectedCalcType;
				_cmbOfferType.Active = ConvertOfferTypeEnum(_template.OfferType);
				_entryValue.Text = _template.Amount.ToString();
				_entryDiscount.Text = _template.Discount.ToString();
				_entryVocuherInitialize.Text = _template.ActiveAfterNumberOfDays.ToString();
				_entryVoucherValidate.Text = _template.ExpiresAfterNumberOfDays.ToString();
			}
		}
		
		/// <summary>
		/// Any change of offer type, including the reset after a mode change, shows the voucher
		/// rows for voucher types and hides them otherwise.
		/// </summary>
		private void _cmbOfferType_Changed(object sender, EventArgs e)
		{
			if(ConvertOfferTypeEnum(_cmbTypes.Active) == AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE || ConvertOfferTypeEnum(_cmbTypes.Active) == AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT)
			{
				_entryVoucherValidate.Visible = true;
				_lbVoucherValidate.Visible = true;
				_lbVoucherInitialize.Visible = true;
				_entryVocuherInitialize.Visible = true;
			}
			else
			{
				_entryVoucherValidate.Visible = false;
				_lbVoucherValidate.Visible = false;
				_lbVoucherInitialize.Visible = false;
				_entryVocuherInitialize.Visible = false;
			}
		}
		
		/// <summary>
		/// Combines the given mode index with the offer combo's index. Mode 0 maps offer indexes 0
		/// to 3 to CALCULATED_DISCOUNT, CALCULATED_VALUE, VOUCHER_VALUE and VOUCHER_PERCENT; mode 1
		/// maps 0 to CALCULATED_DISCOUNT and 1 to VOUCHER_VALUE. Every other combination, including
		/// no selection, yields CALCULATED_DISCOUNT.
		/// </summary>
		private RalnoRa.Entities.AdvancedDiscountSettings.ChangeType ConvertOfferTypeEnum(int active)
		{
			if(active == 0)
			{
				if(_cmbOfferType.Active == 0)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT;
				}
				else if(_cmbOfferType.Active == 1)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_VALUE;
				}
				else if(_cmbOfferType.Active == 2)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE;
				}
				else if(_cmbOfferType.Active == 3)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT;
				}
			}
			else if(active == 1)
			{
				if(_cmbOfferType.Active == 0)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT;
				}
				else if(_cmbOfferType.Active == 1)
				{
					return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE;
				}
			}
			return RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT;
		}
		
		/// <summary>
		/// Inverse of the overload above for the current mode: VOUCHER_VALUE gives 2 in mode 0 but
		/// 1 in mode 1. Types with no entry in the mode's list, and any other mode, give -1.
		/// </summary>
		private int ConvertOfferTypeEnum(RalnoRa.Entities.AdvancedDiscountSettings.ChangeType offerType)
		{
			if(_cmbTypes.Active == 0)
			{
				switch(offerType)
				{
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.NONE: return -1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_VALUE: return 1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT: return 0;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.USE_DEFAULT: return -1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE: return 2;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT: return 3;
					default: return -1;
						
				}
			}
			else if(_cmbTypes.Active == 1)
			{
				switch(offerType)
				{
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.NONE: return -1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_VALUE: return -1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.CALCULATED_DISCOUNT: return 0;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.USE_DEFAULT: return -1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_VALUE: return 1;
					case RalnoRa.Entities.AdvancedDiscountSettings.ChangeType.VOUCHER_PERCENT: return -1;
					default: return -1;
						
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Rebuilds the offer list for the new mode, four types for mode 0 and two for mode 1, in
		/// the order ConvertOfferTypeEnum expects.
		/// </summary>
		private void _cmbTypes_Changed(object sender, EventArgs e)
		{
			var modes = (sender as ComboBox).Active == 0 ? new[] { Language.Translate(42476), Language.Translate(42477), Language.Translate(42478), Language.Translate(42479) } : new[] { Language.Translate(42476), Language.Translate(42478)};
			
			// Clear removes the combo's existing cell renderers, so the renderer added next is the
			// only one and each entry is drawn once.
			_cmbOfferType.Clear();
			Gtk.CellRendererText cell = new Gtk.CellRendererText();
			_cmbOfferType.PackStart(cell, false);
			_cmbOfferType.AddAttribute(cell, "text", 0);
			ListStore store = new Gtk.ListStore (typeof (string));
			_cmbOfferType.Model = store;
			foreach (var mode in modes) 
			{
				store.AppendValues (mode);
			}
			// Every mode change resets to the first offer type, which fires _cmbOfferType_Changed
			// and updates voucher visibility; RaiseProperties then sets the stored offer index.
			_cmbOfferType.Active = 0;
		}
		
		#endregion
	}
	
	public class DiscountInDocumentTotalTemplateViewFactory : AdvancedDiscountTemplateFactory
	{
		public override Widget CreateTemplate(Window window, IDiscountObjectTemplate discountObject) {
			// The cast throws InvalidCastException for another template type; a null object makes
			// the constructor create a new template.
			return new DiscountInDocumentTotalTemplateView((DiscountInDocumentTotalTemplate)discountObject);
		}
	}
}
