/*
 * Shows a modal GTK dialog that collects one promotion line: an item or item group, a discount
 * type, a price line, a percentage, a quantity and, for fixed-price items, a final price. On Save
 * it builds a PromoItemBE, exposes it through PromoItem and responds Accept; Exit leaves PromoItem
 * null and responds Cancel. Every constructor calls MyBuild to create the widgets, and the editing
 * constructor then fills them from an existing line. Entering a key or using the search dialog
 * checks the choice against campaigns held in GlobalVars and fills the description and retail
 * price. The percentage and final-price entries recompute each other from currentRetailPeice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;

namespace XRest
{
	public class SalesPromoAddItemUI : Dialog
	{
		/// <summary>
		/// Owner window, used as TransientFor in MyBuild.
		/// </summary>
		private Window _parentWin;

		/// <summary>
		/// Together with _endDate, the date range of the promotion being edited; the overlap checks
		/// only reject campaigns that intersect it. The editing constructor never sets either, so
		/// both stay at default(DateTime) there.
		/// </summary>
		private DateTime _initialDate;

		private DateTime _endDate;

		/// <summary>
		/// Read by MyBuild, so it must be set before MyBuild runs; when true the after-quantity row
		/// is left out and both overlap checks pass at once.
		/// </summary>
		private bool _forCampaignTemplate;

		private int _winWidth = ViewUtils.scale(450);

		/// <summary>
		/// MyBuild lowers this by 50 for family promotions because the retail-price and final-price
		/// rows are not packed for them.
		/// </summary>
		private int _winHeight = ViewUtils.scaleHeight(380);

		private VBox mainVBox;

		private HBox buttonHBox;

		private XDctrButtonWT exitButton;

		private XDctrButtonWT okButton;

		private XDctrButtonWT findItemButton;

		private XDctrButtonWT btKeyboard;

		private EntryXD entryKeyId;

		private EntryXD entryPercentage;

		private EntryXD entryFinalRetailPrice;

		private EntryXD entryQuantity;

		private CheckButton chkAfterQuantity;

		private Label lbItemDescription;

		private Label lbItemRetailPrice;

		private Label lbQuantity;

		private Label lblDiscountType;

		private ComboBox comboDiscountType;

		private Label lblPriceLine;

		private ComboBox comboPriceLine;

		private PromoItemBE _promoItem;

		private PromoType _promType;

		/// <summary>
		/// Retail price 1 of the resolved item and the base for the percentage/final-price
		/// conversion; nothing here sets it from a group, so for families it stays 0 unless a
		/// matching item key was found.
		/// </summary>
		private decimal currentRetailPeice;

		/// <summary>
		/// Last percentage, written by both price handlers.
		/// </summary>
		private decimal finalPercentage;

		/// <summary>
		/// Entry whose focus last enabled the keyboard button; OpenKeyboard acts on it.
		/// </summary>
		private object currentEntry;

		/// <summary>
		/// Supplies the terminal list for the overlap checks; null in the last two constructors,
		/// which makes those checks pass for any non-empty choice.
		/// </summary>
		private SalesPromoBE _currentSale;

		/// <summary>
		/// Maps the discount-type combo index to its value for items, in the same order as the
		/// display names MyBuild gives the combo; index 1 means FixedPrice.
		/// </summary>
		private Dictionary<int, CampaignsDiscountType> _itemCampaignsDiscountTypes = new Dictionary<int, CampaignsDiscountType>
		{
			{
				0,
				CampaignsDiscountType.Percentage
			},
			{
				1,
				CampaignsDiscountType.FixedPrice
			},
			{
				2,
				CampaignsDiscountType.LineDiscount
			}
		};

		/// <summary>
		/// Families are offered no FixedPrice, so index 1 means LineDiscount here, not FixedPrice.
		/// </summary>
		private Dictionary<int, CampaignsDiscountType> _familyCampaignsDiscountTypes = new Dictionary<int, CampaignsDiscountType>
		{
			{
				0,
				CampaignsDiscountType.Percentage
			},
			{
				1,
				CampaignsDiscountType.LineDiscount
			}
		};

		/// <summary>
		/// Null until Save is pressed, and after Exit.
		/// </summary>
		public PromoItemBE PromoItem => _promoItem;

		/// <summary>
		/// Used when adding a line to an existing sale, whose terminals feed the overlap checks.
		/// </summary>
		public SalesPromoAddItemUI(Window parentWin, PromoType promType, SalesPromoBE currentSale)
			: base(Language.Translate(210), parentWin, DialogFlags.DestroyWithParent)
		{
			// The start and end dates are only taken from a SalesPromoUI parent; with any other
			// parent they stay at their default value.
			if (parentWin is SalesPromoUI)
			{
				_initialDate = (parentWin as SalesPromoUI).InitialDate;
				_endDate = (parentWin as SalesPromoUI).EndDate;
			}
			_parentWin = parentWin;
			_promType = promType;
			_currentSale = currentSale;
			MyBuild();
		}

		/// <summary>
		/// Used without a sale; with forCampaignTemplate true the after-quantity row is also
		/// hidden.
		/// </summary>
		public SalesPromoAddItemUI(Window parentWin, PromoType promType, bool forCampaignTemplate)
			: base(Language.Translate(210), parentWin, DialogFlags.DestroyWithParent)
		{
			if (parentWin is SalesPromoUI)
			{
				_initialDate = (parentWin as SalesPromoUI).InitialDate;
				_endDate = (parentWin as SalesPromoUI).EndDate;
			}
			_parentWin = parentWin;
			_promType = promType;
			_currentSale = null;
			_forCampaignTemplate = forCampaignTemplate;
			MyBuild();
		}

		/// <summary>
		/// Opens an existing line for editing; widgets must exist before their texts are set, so
		/// MyBuild runs first, and each Text assignment below fires its Changed handler.
		/// </summary>
		public SalesPromoAddItemUI(Window parentWin, PromoType promType, string itemKeyId, decimal percentage, decimal quantity, bool afterQuantity, CampaignsDiscountType discountType, PriceLines priceLine, decimal fixedPrice = 0m)
			: base(Language.Translate(210), parentWin, DialogFlags.DestroyWithParent)
		{
			_parentWin = parentWin;
			_promType = promType;
			MyBuild();
			entryKeyId.Text = itemKeyId;
			ItemBE itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault((ItemBE o) => o.KeyId == itemKeyId);
			if (itemBE != null)
			{
				currentRetailPeice = itemBE.RetailPrice1;
			}
			entryQuantity.Text = quantity.ToString("N3");
			// currentRetailPeice is already set here, so the percentage handler derives the final
			// price from it; for a price of 10.00 and 25 percent it writes 7.50.
			entryPercentage.Text = percentage.ToString("N2");
			chkAfterQuantity.Active = afterQuantity;
			if (promType == PromoType.Item)
			{
				// Reverse lookup of the combo index; a type missing from the map yields a default
				// pair with Key 0, so FixedPrice on a family line selects Percentage.
				comboDiscountType.Active = _itemCampaignsDiscountTypes.FirstOrDefault((KeyValuePair<int, CampaignsDiscountType> v) => v.Value.Equals(discountType)).Key;
			}
			else
			{
				comboDiscountType.Active = _familyCampaignsDiscountTypes.FirstOrDefault((KeyValuePair<int, CampaignsDiscountType> v) => v.Value.Equals(discountType)).Key;
			}


			// Line n maps to combo index n - 1, so Line3 selects index 2; Undefined or anything
			// not above it selects Line1.
			comboPriceLine.Active = priceLine > PriceLines.Undefined ? (int)priceLine - 1 : 0;
			// Written after the percentage so the final-price handler recomputes it: price 10.00
			// and fixed 8.00 give 20.00 percent, provided the fixed price is not above the retail
			// price.
			if (discountType == CampaignsDiscountType.FixedPrice && fixedPrice > 0m)
			{
				entryFinalRetailPrice.Text = fixedPrice.ToString("N2");
			}
			if (promType == PromoType.Item)
			{
				ItemBE itemBE2 = GlobalVars.GlobalListItemBE.SingleOrDefault((ItemBE x) => x.KeyId == entryKeyId.Text);
				if (itemBE2 != null)
				{
					lbItemDescription.Text = itemBE2.Description;
					lbItemRetailPrice.Text = itemBE2.RetailPrice1.ToString("N2");
					currentRetailPeice = itemBE2.RetailPrice1;
				}
			}
			else
			{
				// Family keys are group ids, so the entry is read as an integer.
				ItemGroupBE itemGroupBE = GlobalVars.GlobalListItemGroups.SingleOrDefault((ItemGroupBE x) => x.Id == entryKeyId.GetInteger());
				if (itemGroupBE != null)
				{
					lbItemDescription.Text = itemGroupBE.Description;
					entryPercentage.GrabFocus();
				}
			}
			if (entryPercentage.CanFocus)
			{
				entryPercentage.GrabFocus();
			}
		}

		/// <summary>
		/// Replaces the dialog's default content with a skinned Fixed holding one vertical stack of
		/// labelled rows and a bottom button bar; rows that do not apply to the promotion type or
		/// template mode are built but never packed.
		/// </summary>
		private void MyBuild()
		{
			int width = 120;
			if (_promType == PromoType.Family)
			{
				_winHeight -= 50;
			}
			// Dropping the default VBox also drops the dialog's own action area, so the buttons
			// live in buttonHBox and call Respond themselves.
			base.Remove(base.VBox);
			base.TransientFor = _parentWin;
			base.Modal = true;
			base.Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			base.WidthRequest = _winWidth;
			base.HeightRequest = _winHeight;
			Fixed fixed2 = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixed2, _winWidth, _winHeight);
			Add(fixed2);
			mainVBox = new VBox(homogeneous: false, 6)
			{
				BorderWidth = (uint)ViewUtils.scaleHeight(15),
				WidthRequest = _winWidth,
				HeightRequest = _winHeight
			};
			fixed2.Put(mainVBox, 0, 0);
			HBox hBox = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox, expand: false, fill: false, 0u);
			string[] array = new string[3]
			{
				CampaignsDiscountType.Percentage.GetEnumDisplayName(),
				CampaignsDiscountType.FixedPrice.GetEnumDisplayName(),
				CampaignsDiscountType.LineDiscount.GetEnumDisplayName()
			};
			string[] texts = new string[2]
			{
				CampaignsDiscountType.Percentage.GetEnumDisplayName(),
				CampaignsDiscountType.LineDiscount.GetEnumDisplayName()
			};
			// The combo's item order must match _itemCampaignsDiscountTypes or
			// _familyCampaignsDiscountTypes, which Save and the editing constructor index by
			// position.
			if (_promType == PromoType.Item)
			{
				comboDiscountType = new ComboBox(array);
			}
			else
			{
				comboDiscountType = new ComboBox(texts);
			}
			comboDiscountType.Active = 0;
			comboDiscountType.WidthRequest = ViewUtils.scale(70);
			lblDiscountType = new Label(Language.Translate(44181));
			SkinUtilsUI.Font.SetLabelFont(lblDiscountType);
			lblDiscountType.WidthRequest = width;
			lblDiscountType.Xalign = 0f;
			hBox.PackStart(lblDiscountType, expand: false, fill: false, 0u);
			hBox.PackStart(comboDiscountType, expand: true, fill: true, 0u);
			HBox hBox2 = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox2, expand: false, fill: false, 0u);
			Label label = new Label(Language.Translate(14181) + ": ");
			SkinUtilsUI.Font.SetLabelFont(label);
			label.WidthRequest = width;
			label.Xalign = 0f;
			hBox2.PackStart(label, expand: false, fill: false, 0u);
			entryKeyId = new EntryXD();
			// Enter on this entry triggers the key lookup in OnEntryKeyRealise.
			entryKeyId.KeyReleaseEvent += OnEntryKeyRealise;
			entryKeyId.FocusInEvent += ActivateKeyboard;
			hBox2.PackStart(entryKeyId, expand: true, fill: true, 0u);
			findItemButton = new XDctrButtonWT(ButtonType.Search);
			findItemButton.Clicked += OnButtonFindItemClicked;
			hBox2.PackStart(findItemButton, expand: false, fill: false, 0u);
			HBox hBox3 = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox3, expand: false, fill: false, 0u);
			Label label2 = new Label(Language.Translate(1102) + ": ");
			SkinUtilsUI.Font.SetLabelFont(label2);
			label2.WidthRequest = width;
			label2.Xalign = 0f;
			hBox3.PackStart(label2, expand: false, fill: false, 0u);
			lbItemDescription = new Label(" . . . ");
			SkinUtilsUI.Font.SetLabelFont(lbItemDescription);
			lbItemDescription.Xalign = 0f;
			hBox3.PackStart(lbItemDescription, expand: true, fill: true, 0u);
			// Built for every type so lbItemRetailPrice always exists, but only shown for items.
			HBox hBox4 = new HBox(homogeneous: false, 6);
			if (_promType == PromoType.Item)
			{
				mainVBox.PackStart(hBox4, expand: false, fill: false, 0u);
			}
			Label label3 = new Label(Language.Translate(933) + ": ");
			SkinUtilsUI.Font.SetLabelFont(label3);
			label3.WidthRequest = width;
			label3.Xalign = 0f;
			hBox4.PackStart(label3, expand: false, fill: false, 0u);
			lbItemRetailPrice = new Label(" 0.00 ");
			// SymbolPosition 0 puts the currency symbol before the placeholder amount, any other
			// value after it.
			if (GlobalVars.GlobalCurrency.SymbolPosition == 0)
			{
				lbItemRetailPrice.Text = lbItemRetailPrice.Text.Insert(0, GlobalVars.GlobalCurrency.Symbol);
			}
			else
			{
				lbItemRetailPrice.Text += GlobalVars.GlobalCurrency.Symbol;
			}
			SkinUtilsUI.Font.SetLabelFont(lbItemRetailPrice);
			lbItemRetailPrice.Xalign = 1f;
			hBox4.PackStart(lbItemRetailPrice, expand: true, fill: true, 0u);
			HBox hBox5 = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox5, expand: false, fill: false, 0u);
			// The combo lists price lines 1 to 5 in order, so index i is PriceLines (i + 1).
			string[] array2 = new string[5]
			{
				PriceLines.Line1.GetEnumDisplayName(),
				PriceLines.Line2.GetEnumDisplayName(),
				PriceLines.Line3.GetEnumDisplayName(),
				PriceLines.Line4.GetEnumDisplayName(),
				PriceLines.Line5.GetEnumDisplayName()
			};
			comboPriceLine = new ComboBox(array2);
			comboPriceLine.Active = 0;
			comboPriceLine.WidthRequest = ViewUtils.scale(70);
			lblPriceLine = new Label(Language.Translate(10761));
			SkinUtilsUI.Font.SetLabelFont(lblPriceLine);
			lblPriceLine.WidthRequest = width;
			lblPriceLine.Xalign = 0f;
			hBox5.PackStart(lblPriceLine, expand: false, fill: false, 0u);
			hBox5.PackStart(comboPriceLine, expand: true, fill: true, 0u);
			HBox hBox6 = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox6, expand: false, fill: false, 0u);
			Label label4 = new Label(Language.Translate(10201) + " (%): ");
			SkinUtilsUI.Font.SetLabelFont(label4);
			label4.WidthRequest = width;
			label4.Xalign = 0f;
			hBox6.PackStart(label4, expand: false, fill: false, 0u);
			entryPercentage = new EntryXD();
			entryPercentage.Format = EntryXD.FormatType.Decimal;
			entryPercentage.AcceptsNegativeSignal = false;
			entryPercentage.Changed += OnEntryPercentageChange;
			entryPercentage.FocusInEvent += ActivateKeyboard;
			hBox6.PackStart(entryPercentage, expand: true, fill: true, 0u);
			HBox hBox7 = new HBox(homogeneous: false, 6);
			mainVBox.PackStart(hBox7, expand: false, fill: false, 0u);
			lbQuantity = new Label(Language.Translate(20131));
			lbQuantity.WidthRequest = width;
			lbQuantity.Xalign = 0f;
			hBox7.PackStart(lbQuantity, expand: false, fill: false, 0u);
			SkinUtilsUI.Font.SetLabelFont(lbQuantity);
			entryQuantity = new EntryXD();
			entryQuantity.Format = EntryXD.FormatType.Decimal;
			entryQuantity.AcceptsNegativeSignal = false;
			entryQuantity.Changed += OnEntryQuantityChanged;
			entryQuantity.FocusInEvent += ActivateKeyboard;
			hBox7.PackStart(entryQuantity, expand: true, fill: true, 0u);
			chkAfterQuantity = new CheckButton(Language.Translate(20195));
			HBox hBox8 = new HBox(homogeneous: false, 6);
			SkinUtilsUI.Font.SetLabelFont((Label)chkAfterQuantity.Children[0]);
			hBox8.PackStart(chkAfterQuantity, expand: false, fill: false, 0u);
			// The check box is still created for templates, so Save reads its Active value, which
			// stays false unless set.
			if (!_forCampaignTemplate)
			{
				mainVBox.PackStart(hBox8, expand: false, fill: false, 0u);
			}
			HBox hBox9 = new HBox(homogeneous: false, 6);
			// The final-price row is only shown for items, matching FixedPrice being offered only
			// to them.
			if (_promType == PromoType.Item)
			{
				mainVBox.PackStart(hBox9, expand: false, fill: false, 0u);
			}
			Label label5 = new Label(Language.Translate(211) + ": ");
			SkinUtilsUI.Font.SetLabelFont(label5);
			label5.WidthRequest = width;
			label5.Xalign = 0f;
			hBox9.PackStart(label5, expand: false, fill: false, 0u);
			entryFinalRetailPrice = new EntryXD();
			entryFinalRetailPrice.Format = EntryXD.FormatType.Decimal;
			entryFinalRetailPrice.AcceptsNegativeSignal = false;
			entryFinalRetailPrice.Changed += OnEntryFinalRetailPriceChange;
			entryFinalRetailPrice.FocusInEvent += ActivateKeyboard;
			hBox9.PackStart(entryFinalRetailPrice, expand: true, fill: true, 0u);
			// An expanding spacer pushes the button bar to the bottom of the dialog.
			mainVBox.PackStart(new Fixed(), expand: true, fill: true, 0u);
			buttonHBox = new HBox(homogeneous: false, 6);
			buttonHBox.HeightRequest = ViewUtils.scaleHeight(45);
			mainVBox.PackStart(buttonHBox, expand: false, fill: false, 0u);
			btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			btKeyboard.Clicked += OpenKeyboard;
			buttonHBox.PackStart(btKeyboard, expand: false, fill: false, 0u);
			// This spacer keeps the keyboard button on the left and Exit and Save on the right.
			buttonHBox.PackStart(new Fixed(), expand: true, fill: true, 0u);
			exitButton = new XDctrButtonWT(ButtonType.Exit);
			exitButton.Clicked += OnButtonExitClicked;
			buttonHBox.PackStart(exitButton, expand: false, fill: false, 0u);
			okButton = new XDctrButtonWT(ButtonType.Save);
			okButton.Clicked += OnButtonOkClicked;
			buttonHBox.PackStart(okButton, expand: false, fill: false, 0u);
			ShowAll();
		}

		/// <summary>
		/// Returns true when the key may be used: false for an empty key, true without further
		/// checks in template mode or without a sale, and otherwise true only if no overlapping
		/// campaign is found.
		/// </summary>
		private bool ValidateItem(string itemKeyId)
		{
			if (string.IsNullOrEmpty(itemKeyId))
			{
				return false;
			}
			// Campaign templates and dialogs without a current sale skip the overlap check, since
			// they have no sale or terminals to compare against.
			if (_forCampaignTemplate || _currentSale == null)
			{
				return true;
			}
			// Starts false so that an exception in the query counts as a conflict after it is
			// logged.
			bool result = false;
			try
			{
				// The key is rejected when any campaign already holds the same id and promotion
				// type, shares at least one terminal with the current sale, has not ended by the
				// session date nor before this promotion's start, and starts on or before its end date.
				result = !(from x in GlobalVars.GlobalListCampaign
					where x.PromoItems.Any((PromoItemBE y) => y.Id == itemKeyId.Trim() && y.Type == _promType) && x.TerminalList.Intersect(_currentSale.TerminalList).Any() && x.EndDate >= GlobalVars.GlobalXConfigBE.SessionDate && x.EndDate >= _initialDate && x.InitialDate <= _endDate
					select x).Any();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			return result;
		}

		/// <summary>
		/// Same rule as ValidateItem for a group, comparing its integer Id in string form; a null
		/// group, such as a cancelled search, is refused.
		/// </summary>
		private bool ValidateItemGroup(ItemGroupBE itemGroup)
		{
			if (itemGroup == null)
			{
				return false;
			}
			if (_forCampaignTemplate || _currentSale == null)
			{
				return true;
			}
			bool result = false;
			try
			{
				result = !(from x in GlobalVars.GlobalListCampaign
					where x.PromoItems.Any((PromoItemBE y) => y.Id == itemGroup.Id.ToString() && y.Type == _promType) && x.TerminalList.Intersect(_currentSale.TerminalList).Any() && x.EndDate >= GlobalVars.GlobalXConfigBE.SessionDate && x.EndDate >= _initialDate && x.InitialDate <= _endDate
					select x).Any();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			return result;
		}

		protected void OnEntryPercentageChange(object sender, EventArgs e)
		{
			// Computes final = price - price * percent / 100, rounded to two places away from
			// zero; price 9.99 at 15 percent gives 8.4915, shown as 8.49.
			if (StringUtils.TryGetDecimal(entryPercentage.Text, out finalPercentage))
			{
				// The final-price handler is detached while writing so it does not turn the
				// rounded price back into a slightly different percentage.
				entryFinalRetailPrice.Changed -= OnEntryFinalRetailPriceChange;
				entryFinalRetailPrice.Text = Math.Round(currentRetailPeice - currentRetailPeice * (finalPercentage / 100m), 2, MidpointRounding.AwayFromZero).ToString();
				entryFinalRetailPrice.Changed += OnEntryFinalRetailPriceChange;
			}
		}

		protected void OnEntryQuantityChanged(object sender, EventArgs e)
		{
			decimal value = 0m;
			// A quantity that does not parse resets the percentage to 0, which through its handler
			// sets the final price back to the full retail price.
			if (!StringUtils.TryGetDecimal(entryQuantity.Text, out value))
			{
				entryPercentage.Text = "0";
			}
		}

		protected void OnEntryFinalRetailPriceChange(object sender, EventArgs e)
		{
			decimal value = 0m;
			// Only a parsed price not above the retail price drives the percentage: price 8.00
			// with final 6.00 gives (1 - 0.75) * 100 = 25.00.
			if (StringUtils.TryGetDecimal(entryFinalRetailPrice.Text, out value) && value <= currentRetailPeice)
			{
				entryPercentage.Changed -= OnEntryPercentageChange;
				// A zero final price or zero retail price gives 0 percent instead of dividing by
				// zero.
				if (value > 0m && currentRetailPeice > 0m)
				{
					finalPercentage = (1m - value / currentRetailPeice) * 100m;
				}
				else
				{
					finalPercentage = 0m;
				}
				entryPercentage.Text = finalPercentage.ToString("0.00");
				entryPercentage.Changed += OnEntryPercentageChange;
			}
			else if (value > currentRetailPeice)
			{
				entryFinalRetailPrice.Changed -= OnEntryFinalRetailPriceChange;
				entryFinalRetailPrice.Text = "";
				entryFinalRetailPrice.Changed += OnEntryFinalRetailPriceChange;
				finalPercentage = 0m;
				entryPercentage.Changed -= OnEntryPercentageChange;
				entryPercentage.Text = "100";
				entryPercentage.Changed += OnEntryPercentageChange;
			}
		}

		protected void OnEntryKeyRealise(object o, KeyReleaseEventArgs args)
		{
			// Only Return and keypad Enter act; other key releases are ignored.
			if (args.Event.Key != Gdk.Key.Return && args.Event.Key != Gdk.Key.KP_Enter)
			{
				return;
			}
			// For items the overlap check runs on the resolved item key, so a typed barcode is
			// checked as its item; otherwise it runs on the raw typed text.
			if (!ValidateItem((_promType == PromoType.Item) ? (FindItemByKeyIdOrBarcode(entryKeyId.Text.Trim())?.KeyId ?? entryKeyId.Text) : entryKeyId.Text))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(224));
				return;
			}
			// Family: the typed group id only fills the description; an unknown id changes
			// nothing.
			if (_promType == PromoType.Family)
			{
				ItemGroupBE itemGroupBE = GlobalVars.GlobalListItemGroups.SingleOrDefault((ItemGroupBE x) => x.Id == entryKeyId.GetInteger());
				if (itemGroupBE != null)
				{
					lbItemDescription.Text = itemGroupBE.Description;
					entryPercentage.GrabFocus();
				}
			}
			else
			{
				if (_promType != PromoType.Item)
				{
					return;
				}
				// A resolved item rewrites the entry with its KeyId, so a scanned barcode becomes
				// the item key; unknown keys and cash in/out items clear the entry.
				ItemBE itemBE = FindItemByKeyIdOrBarcode(entryKeyId.Text.Trim());
				if (itemBE != null && !VerifyItemIsTypeCash(itemBE))
				{
					UpdateItemDetails(itemBE);
					entryPercentage.GrabFocus();
				}
				else
				{
					entryKeyId.Text = "";
				}
			}
		}

		/// <summary>
		/// Looks up an exact KeyId first, then an item's own Barcode, then the separate barcode
		/// list mapped back to its item; returns null if all three fail. SingleOrDefault throws if
		/// two items share the key.
		/// </summary>
		private static ItemBE FindItemByKeyIdOrBarcode(string entryKeyId)
		{
			ItemBE itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault((ItemBE x) => x.KeyId == entryKeyId) ?? GlobalVars.GlobalListItemBE.FirstOrDefault((ItemBE x) => x.Barcode == entryKeyId);
			if (itemBE == null)
			{
				ItemBarcodeBE itemBarcodeBE = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault((ItemBarcodeBE x) => x.Barcode == entryKeyId);
				if (itemBarcodeBE != null)
				{
					itemBE = GetItemFromItemBarcode(itemBarcodeBE);
				}
			}
			return itemBE;
		}

		private void UpdateItemDetails(ItemBE item)
		{
			entryKeyId.Text = item.KeyId;
			lbItemDescription.Text = item.Description;
			lbItemRetailPrice.Text = item.RetailPrice1.ToString("N2");
			currentRetailPeice = item.RetailPrice1;
		}

		/// <summary>
		/// Also shows the warning as a side effect, so callers only need to check the result.
		/// </summary>
		private bool VerifyItemIsTypeCash(ItemBE item)
		{
			if (item != null && (item.ItemType == (int)ItemType.CashIn || item.ItemType == (int)ItemType.CashOut))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47025));
				return true;
			}
			return false;
		}

		private static ItemBE GetItemFromItemBarcode(ItemBarcodeBE itemBarcode)
		{
			if (itemBarcode == null)
			{
				return null;
			}
			return GlobalVars.GlobalListItemBE.FirstOrDefault((ItemBE i) => i.KeyId == itemBarcode.ItemKeyId);
		}

		/// <summary>
		/// Opens the search list for the promotion type, validates the pick against existing
		/// campaigns and fills the key, description and, for items, the retail price.
		/// </summary>
		protected void OnButtonFindItemClicked(XDctrButtonWT button)
		{
			if (_promType == PromoType.Family)
			{
				// A cancelled search yields null, which ValidateItemGroup refuses, so the warning
				// is shown.
				QuickListSearchUI<ItemGroupBE> quickListSearchUI = new QuickListSearchUI<ItemGroupBE>(this, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroups, 800, 600);
				ItemGroupBE selectedItem = quickListSearchUI.GetSelectedItem();
				if (!ValidateItemGroup(selectedItem))
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(224));
					return;
				}
				entryKeyId.Text = selectedItem.Id.ToString();
				lbItemDescription.Text = selectedItem.Description;
				entryPercentage.GrabFocus();
			}
			else
			{
				if (_promType != PromoType.Item)
				{
					return;
				}
				// Only items that are not discontinued and whose type allows a discount are
				// offered.
				QuickListSearchUI<ItemBE> quickListSearchUI2 = new QuickListSearchUI<ItemBE>(this, (from i in GlobalVars.GlobalListItemBE
					where !i.Discontinued && ((ItemType)i.ItemType).CanApplyDiscount()
					select i).ToList(), QuickSearchTypes.Items, 800, 600);
				ItemBE selectedItem2 = quickListSearchUI2.GetSelectedItem();
				// Menu items are only accepted with discount combo index 0, which is Percentage.
				if (selectedItem2 != null && selectedItem2.ItemType == (int)ItemType.Menu && comboDiscountType.Active != 0)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(45746, selectedItem2.Description));
				}
				else if (selectedItem2 != null)
				{
					if (!ValidateItem(selectedItem2.KeyId))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(224));
						return;
					}
					entryKeyId.Text = selectedItem2.KeyId.ToString();
					lbItemDescription.Text = selectedItem2.Description;
					lbItemRetailPrice.Text = selectedItem2.RetailPrice1.ToString("N2");
					currentRetailPeice = selectedItem2.RetailPrice1;
					entryPercentage.GrabFocus();
				}
			}
		}

		/// <summary>
		/// Clears the result so callers reading PromoItem after Cancel get null.
		/// </summary>
		protected void OnButtonExitClicked(XDctrButtonWT button)
		{
			_promoItem = null;
			Respond(ResponseType.Cancel);
			Destroy();
			Dispose();
		}

		/// <summary>
		/// Builds the line straight from the widgets; the only checks are those done when the key
		/// was entered or picked, so a key typed without Enter is taken as it stands.
		/// </summary>
		protected void OnButtonOkClicked(XDctrButtonWT button)
		{
			_promoItem = new PromoItemBE();
			_promoItem.Type = _promType;
			_promoItem.Id = entryKeyId.Text.Trim();
			_promoItem.Percentage = entryPercentage.GetDecimal();
			_promoItem.Quantity = entryQuantity.GetDecimal();
			_promoItem.AfterQuantity = chkAfterQuantity.Active;
			// The combo index is read through the map for the current type, so family index 1
			// becomes LineDiscount.
			_promoItem.DiscountType = ((_promType == PromoType.Item) ? _itemCampaignsDiscountTypes[comboDiscountType.Active] : _familyCampaignsDiscountTypes[comboDiscountType.Active]);
			// Inverse of the editing constructor's mapping: index 0 becomes Line1.
			_promoItem.PriceLine = (PriceLines)(comboPriceLine.Active + 1);
			// FixedPrice is only filled for that discount type; otherwise it keeps PromoItemBE's
			// own default.
			if (_promoItem.DiscountType == CampaignsDiscountType.FixedPrice)
			{
				_promoItem.FixedPrice = entryFinalRetailPrice.GetDecimal();
			}
			base.Respond(ResponseType.Accept);
			Destroy();
			Dispose();
		}

		/// <summary>
		/// Opens an on-screen keyboard for the entry recorded by ActivateKeyboard; the type tests
		/// are exact, so subclasses of these widgets do nothing here.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentEntry != null)
			{
				if (currentEntry.GetType() == typeof(EntryXD))
				{
					EntryXD entryXD = currentEntry as EntryXD;
					// Integer entries get the numeric keypad, whose Run result is cast to int and
					// written back; other formats get the full keyboard, which edits the entry
					// passed by ref.
					if (entryXD.Format == EntryXD.FormatType.Integer)
					{
						int num = (int)new XDctrNumericKeyboardWT(this, "", false).Run();
						entryXD.Text = num.ToString();
					}
					else
					{
						EntryXD view = currentEntry as EntryXD;
						new KeyboardWT(this, ref view);
						ShowAll();
					}
				}
				else if (currentEntry.GetType() == typeof(TextView))
				{
					TextView view2 = currentEntry as TextView;
					new KeyboardWT(this, ref view2)
					{
						Modal = true
					};
				}
			}
		}

		/// <summary>
		/// Disables the keyboard button, then enables it and records the sender only if the sender
		/// is exactly an Entry, TextView or EntryXD and has focus; every entry in this dialog is an
		/// EntryXD.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			btKeyboard.Sensitive = false;
			if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
			{
				currentEntry = sender;
				btKeyboard.Sensitive = true;
			}
			if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
			{
				currentEntry = sender;
				btKeyboard.Sensitive = true;
			}
			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentEntry = sender;
				btKeyboard.Sensitive = true;
			}
		}
	}
}
