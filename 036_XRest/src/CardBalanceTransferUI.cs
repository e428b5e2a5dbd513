/*
 * Runs a modal dialog that moves prepaid balance from one card to another. The constructor only
 * builds the widgets. The caller must then call InitializeProcedure with the source card, which
 * checks that card, fills the labels and preloads the whole balance, or closes the window at once.
 * The destination comes in through SetDestinationCard, which is reached from the entry losing
 * focus, the keyboard button or the OK button. The OK button passes the source card, the
 * destination card and the typed amount to CheckingAccountCardsBO.TransferCardBalance. The window
 * closes only when that call returns without throwing.
 */
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Toplevel window made to behave as a dialog; its state lives in the _current* fields shared
	/// by the handlers.
	/// </summary>
	public class CardBalanceTransferUI: Gtk.Window
	{
		/// <summary>
		/// Unscaled design size; MyBuild passes it through ViewUtils scaling for the window, the
		/// background and the inner box.
		/// </summary>
		private int          _formWidth        = 600;
		private int          _formHeight       = 450;
		private Gtk.Window     _parent;
		private VBox         mainVbox;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonValue;
		private XDctrButtonWT buttonCardNumber;
		private Label        labelOriginalCardNumber;
		private Label        labelCustomerName;
		private Label        labelCustomerVatValue;
		private Label        labelBalanceValue;
		private EntryXD      entryTransferValue;
		private EntryXD      entryDestinationCard;
		
		/// <summary>
		/// Customer linked to the source card, or the entity whose KeyId is "0" when no customer
		/// has that card number.
		/// </summary>
		private Entity                   _currentCustomer;
		private SaleZoneAreaObjectBE     _currentCard;
		/// <summary>
		/// Set only after a destination card has passed every check in SetDestinationCard.
		/// </summary>
		private Entity                   _currentDestinationCustomer;
		/// <summary>
		/// Stays null whenever the latest destination check failed, so OK can tell whether a valid
		/// card is held.
		/// </summary>
		private SaleZoneAreaObjectBE     _currentDestinationCard;
		/// <summary>
		/// Source card balance read once in InitializeProcedure; SetTransferValue uses it as the
		/// upper bound.
		/// </summary>
		private decimal                  _currentBalance;

		/// <summary>
		/// Making the window transient and modal keeps it above the parent and blocks input to
		/// other windows while it is open.
		/// </summary>
		public CardBalanceTransferUI (Gtk.Window parentWindow) : base (Gtk.WindowType.Toplevel)
		{
			_parent              = parentWindow;
			TransientFor         = _parent;
			Modal                = true;
			TypeHint             = WindowTypeHint.Dialog;
			
			MyBuild ();
		}

		/// <summary>
		/// Checks run in order and each failure shows a message and destroys the window: null card,
		/// then the terminal setting, then the card's series, then the balance. Callers should not
		/// use the window after a failed call.
		/// </summary>
		public void InitializeProcedure (SaleZoneAreaObjectBE szao)
		{
			if (szao == null)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14313));
				Destroy ();
				return;
			} 
			if (!IniFile.TerminalConfiguration.UnlimitedNumberTables)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (39328));
				Destroy ();
				return;
			}

			// Matches on the card number stored on the customer; the balance is refreshed from the
			// checking account only for a real customer.
			_currentCustomer = GlobalVars.GlobalListEntity.FirstOrDefault (o => o.CustomerCardNumber == szao.Id);
			if (_currentCustomer != null)
			{
				_currentCustomer.Balance = new CheckingAccountCustomerProvider().GetCustomerBalance(_currentCustomer.KeyId);
			}
			else 
			{
				// First, not FirstOrDefault: if the list has no entity with KeyId "0" this throws
				// InvalidOperationException.
				_currentCustomer = GlobalVars.GlobalListEntity.First(o => o.KeyId == "0");
			}

			// Only cards whose series discount has PrepaidCards set can give balance.
			SeriesDiscountBE seriesBE = TableManager.GetInstance().GetSeriesDiscountForTable(szao);
			if (seriesBE == null || seriesBE.PrepaidCards == false)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (20427));
				Destroy ();
				return;
			}
			
			_currentCard           = szao;
			
			_currentBalance = CheckingAccountCardsBO.GetInstance ().GetBalance (szao.Id);
			
			// A zero or negative balance leaves nothing to move, so the dialog is refused.
			if (_currentBalance <= 0)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14140));
				Destroy ();
				return;
			}

			labelOriginalCardNumber.LabelProp = szao.Id.ToString ();
			labelCustomerName.LabelProp       = _currentCustomer.KeyId + " - " + _currentCustomer.Name;
			labelCustomerVatValue.LabelProp   = _currentCustomer.Vat;
			labelBalanceValue.LabelProp       = _currentBalance.ToString("0.00");
			// Preloads a transfer of the full balance, e.g. 12.5 shows as "12.50".
			entryTransferValue.Text           = _currentBalance.ToString("0.00");
			
			// Puts the cursor in the destination field so a card can be typed or scanned at once.
			if (entryDestinationCard.CanFocus)
				entryDestinationCard.GrabFocus ();
		}

		private void MyBuild ()
		{
			Name         = "ItemInventoryExportUI";
			Title        = Language.Translate(20496);
			TypeHint     = WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterOnParent;
			BorderWidth = 3;
			Decorated  = false;
			WidthRequest  = ViewUtils.scale (_formWidth);
			HeightRequest = ViewUtils.scaleHeight (_formHeight);
			AllowGrow=false;

			Fixed fixedH = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedH, ViewUtils.scale (_formWidth), ViewUtils.scaleHeight (_formHeight));
			Add (fixedH);
			
			mainVbox = new VBox ();
			// The box is 20 scaled pixels smaller in each direction and placed at 10,10, which
			// leaves a 10-pixel margin on every side.
			mainVbox.WidthRequest  = ViewUtils.scale (_formWidth) - ViewUtils.scale (20);
			mainVbox.HeightRequest = ViewUtils.scaleHeight (_formHeight) - ViewUtils.scaleHeight (20);
			fixedH.Put (mainVbox, ViewUtils.scale (10), ViewUtils.scaleHeight (10));
			
			// Linha 1
			HBox         linha1 = new HBox ();
			
			Label labelInfo = new Label();
			labelInfo.LabelProp = Language.Translate(20496);
			labelInfo.Xalign    = 0;
			labelInfo.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(16).ToString()));
			SkinUtilsUI.Font.SetLabelFontColor (labelInfo);
			
			linha1.PackStart(labelInfo, false, false, 6);

			mainVbox.PackStart (linha1, false, true, 6);
	
			// Expanding empty Fixed used as a spacer; together with the one after row 7 it centres
			// the data rows vertically.
			mainVbox.PackStart (new Fixed (), true, true, 6);


			
			// Linha 2
			HBox         linha2 = new HBox ();
			Pango.FontDescription _font14 = Pango.FontDescription.FromString("Sans " + ViewUtils.scale (14));

			Label         labelCaption2 = new Label();
			labelCaption2.LabelProp = Language.Translate(30485);
			labelCaption2.Xalign    = 0;
			labelCaption2.ModifyFont(_font14);
			
			SkinUtilsUI.Font.SetLabelFontColor (labelCaption2);

			labelOriginalCardNumber = new Label();
			labelOriginalCardNumber.LabelProp = "";
			labelOriginalCardNumber.Xalign    = 0;
			labelOriginalCardNumber.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale (14)));
			
			SkinUtilsUI.Font.SetLabelFontColor (labelOriginalCardNumber);

			linha2.PackStart (labelCaption2, false, false, 6);
			linha2.PackStart (labelOriginalCardNumber, false, false, 6);

			mainVbox.PackStart (linha2, false, false, 6);


			// Linha 3
			HBox         linha3 = new HBox ();
			
			Label         labelCaption3 = new Label();
			labelCaption3.LabelProp = Language.Translate(30785);
			labelCaption3.Xalign    = 0;
			// Caption widths are raw pixel values, unlike the fonts, which are scaled.
			labelCaption3.WidthRequest = 80;
			labelCaption3.ModifyFont(Pango.FontDescription.FromString("Sans  " + ViewUtils.scale (12)));

			SkinUtilsUI.Font.SetLabelFontColor (labelCaption3);
			
			labelCustomerName = new Label();
			labelCustomerName.LabelProp = "";
			labelCustomerName.Xalign    = 0;
			labelCustomerName.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale (12)));
			
			SkinUtilsUI.Font.SetLabelFontColor (labelCustomerName);
			
			linha3.PackStart (labelCaption3, false, false, 6);
			linha3.PackStart (labelCustomerName, false, false, 6);
			
			mainVbox.PackStart (linha3, false, false, 6);

			
			// Linha 4
			HBox         linha4 = new HBox ();
			
			Label         labelCaption4 = new Label();
			labelCaption4.LabelProp = Language.Translate(4262) + " : " ;
			labelCaption4.Xalign    = 0;
			labelCaption4.WidthRequest = 80;
			labelCaption4.ModifyFont(Pango.FontDescription.FromString("Sans  " + ViewUtils.scale (12)));

			SkinUtilsUI.Font.SetLabelFontColor (labelCaption4);
			
			labelCustomerVatValue = new Label();
			labelCustomerVatValue.LabelProp = "";
			labelCustomerVatValue.Xalign    = 0;
			labelCustomerVatValue.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale (12)));
			
			SkinUtilsUI.Font.SetLabelFontColor (labelCustomerVatValue);
			
			linha4.PackStart (labelCaption4, false, false, 6);
			linha4.PackStart (labelCustomerVatValue, false, false, 6);
			
			mainVbox.PackStart (linha4, false, false, 6);

			// Linha 5
			HBox         linha5 = new HBox ();
			
			Label         labelCaption5 = new Label();
			labelCaption5.LabelProp = Language.Translate(4271) + " : " ;
			labelCaption5.Xalign    = 0;
			labelCaption5.WidthRequest = 80;
			labelCaption5.ModifyFont(Pango.FontDescription.FromString("Sans  " + ViewUtils.scale (12)));
	
			SkinUtilsUI.Font.SetLabelFontColor (labelCaption5);
			
			labelBalanceValue = new Label();
			labelBalanceValue.LabelProp = "";
			labelBalanceValue.Xalign    = 0;
			labelBalanceValue.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale (12)));
			
			SkinUtilsUI.Font.SetLabelFontColor (labelBalanceValue);
			
			linha5.PackStart (labelCaption5, false, false, 6);
			linha5.PackStart (labelBalanceValue, false, false, 6);
			
			mainVbox.PackStart (linha5, false, false, 6);

			// Linha 6
			HBox         linha6 = new HBox ();

			Label         labelCaption6 = new Label();
			labelCaption6.LabelProp = Language.Translate(20497) + " :";
			labelCaption6.Xalign    = 0;
			labelCaption6.WidthRequest = 200;
			labelCaption6.ModifyFont(_font14);
			SkinUtilsUI.Font.SetLabelFontColor (labelCaption6);

			entryTransferValue = new EntryXD ();
			entryTransferValue.Format   = EntryXD.FormatType.Decimal;
			entryTransferValue.WidthRequest = 150;
			entryTransferValue.Xalign       = 1;
			entryTransferValue.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
			// Stays empty until InitializeProcedure fills in the balance.
			entryTransferValue.Text = "";

			buttonValue = new XDctrButtonWT (ButtonType.Keyboard);
			buttonValue.Clicked += OnButtonValueClicked;
			
			linha6.PackStart (labelCaption6, false, false, 6);
			linha6.PackStart (entryTransferValue, false, false, 6);
			linha6.PackStart (buttonValue, false, false, 6);

			mainVbox.PackStart (linha6, false, false, 6);
			
			// Linha 7
			HBox         linha7 = new HBox ();

			Label         labelCaption7 = new Label();
			labelCaption7.LabelProp = Language.Translate(20498) + " :";
			labelCaption7.WidthRequest = 200;
			labelCaption7.Xalign    = 0;
			labelCaption7.ModifyFont(_font14);
			SkinUtilsUI.Font.SetLabelFontColor (labelCaption7);

			entryDestinationCard = new EntryXD ();
			entryDestinationCard.Format   = EntryXD.FormatType.Text;
			entryDestinationCard.WidthRequest = 150;
			entryDestinationCard.Xalign       = 0;
			entryDestinationCard.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
			entryDestinationCard.Text = "";
			// Leaving the field validates the destination right away, so errors show before OK is
			// pressed.
			entryDestinationCard.FocusOutEvent += OnEntryDestinationCardFocusOut;
			
			buttonCardNumber = new XDctrButtonWT (ButtonType.Keyboard);
			buttonCardNumber.Clicked += OnButtonCardNumberClicked;
			
			linha7.PackStart (labelCaption7, false, false, 6);
			linha7.PackStart (entryDestinationCard, false, false, 6);
			linha7.PackStart (buttonCardNumber, false, false, 6);

			mainVbox.PackStart (linha7, false, false, 6);
			
			mainVbox.PackStart (new Fixed (), true, true, 6);

			// buttons
			HBox         hButtonBar = new HBox ();

			// Expanding spacer pushes the Cancel and Confirm buttons to the right edge.
			hButtonBar.PackStart (new Fixed (), true, true, 6);

			buttonCancel = new XDctrButtonWT (ButtonType.Close);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight (50);
			// Cancel always shows a message before closing; it moves no balance.
			buttonCancel.Clicked +=
				delegate {
					MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14241));
					Destroy ();
				};
			hButtonBar.PackStart (buttonCancel, false, false, 6);
			
			buttonOk = new XDctrButtonWT (ButtonType.Confirm);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
			buttonOk.Clicked += OnButtonOkClicked;
			
			hButtonBar.PackStart (buttonOk, false, false, 6);
			
			mainVbox.PackStart (hButtonBar, false, false, 6);
		}

		/// <summary>
		/// An empty field is ignored, so tabbing through without typing raises no message.
		/// </summary>
		private void OnEntryDestinationCardFocusOut(object o, FocusOutEventArgs args)
		{
			if (! string.IsNullOrEmpty (entryDestinationCard.Text))
			{
				string strCard = entryDestinationCard.Text;
				SetDestinationCard(strCard);
			} 
		}

		/// <summary>
		/// Accepts only values in the range (0, balance]. E.g. with balance 50, a value of 0 or 60
		/// shows a message and leaves the entry unchanged, while 25 writes "25.00".
		/// </summary>
		public void SetTransferValue(decimal v)
		{
			if (v <= 0 || v > _currentBalance)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (20499));
				return;
			}
			entryTransferValue.Text = v.ToString("0.00");
		}

		/// <summary>
		/// Each call first clears _currentDestinationCard, so any failure below leaves no
		/// destination selected.
		/// </summary>
		public void SetDestinationCard(string cardNumber)
		{
			// Turns the text into a numeric card id; everything below works on that id.
			int cID = Function.GetCardNumber(cardNumber);
			_currentDestinationCard = null;
			
			// An id that is not an activated card is refused before its series is looked up.
			if (! TableManager.GetInstance().VerifyCardActivated(cID))
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (12282));
				return;
			}

			if (_currentCard == null)
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14313));
				return;
			}
	
			// Source and destination must both have a series, of the same SerieType, and the
			// destination's series must allow prepaid cards.
			var sds = TableManager.GetInstance ().GetSeriesDiscountForTable (_currentCard.Id);
			var sdd = TableManager.GetInstance ().GetSeriesDiscountForTable (cID);
			
			if (sds == null || sdd == null || sds.SerieType != sdd.SerieType || sdd.PrepaidCards == false)
			{
				_currentDestinationCard = null;
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (20427));
				return;
			}

			// For client-card series the destination must also belong to a known customer.
			if (sdd.SerieType == SeriesDiscountType.ClientCard)
			{
				if (GlobalVars.GlobalListEntity.FirstOrDefault (o => o.CustomerCardNumber == cID) == null)
				{
					MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14313));
					return;
				} 
			}

			// If the first read finds no record, TouchTable is called for the id and the record is
			// read again. A second null still counts as an invalid card.
			_currentDestinationCard = SaleZoneAreaObjectBO.GetInstance().DbSelect (cID);
			if (_currentDestinationCard == null)
			{
				SaleZoneAreaObjectBO.GetInstance().TouchTable(cID);
			}
			
			_currentDestinationCard = SaleZoneAreaObjectBO.GetInstance().DbSelect (cID);

			// A card cannot be both source and destination.
			if (_currentDestinationCard == null || _currentDestinationCard.Id == _currentCard.Id)
			{
				_currentDestinationCard = null;
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate (14313));
				return;
			}
			_currentDestinationCustomer = GlobalVars.GlobalListEntity.FirstOrDefault (o => o.CustomerCardNumber == _currentDestinationCard.Id);
			if (_currentDestinationCustomer == null)
			{
				_currentDestinationCustomer = GlobalVars.GlobalListEntity.FirstOrDefault (o => o.KeyId == "0");
			}
			// Replaces the typed text with the id of the accepted card, so the field shows what
			// will be used.
			entryDestinationCard.Text  = _currentDestinationCard.Id.ToString();
		}
		
		protected void OnButtonValueClicked(XDctrButtonWT button)
		{
			// The keyboard starts at "0"; the value goes through SetTransferValue so its range
			// check applies.
			KeyboardDG dialogKeyboard = new KeyboardDG(Language.Translate(20497), "0", this, DialogFlags.DestroyWithParent);
			int responseKeyboard = dialogKeyboard.Run();
			if (responseKeyboard == (int)ResponseType.Accept)
			{
				SetTransferValue (dialogKeyboard.Value);
			}
		}

		protected void OnButtonCardNumberClicked(XDctrButtonWT button)
		{
			KeyboardDG dialogKeyboard = new KeyboardDG(Language.Translate(20497), "", this, DialogFlags.DestroyWithParent);
			int responseKeyboard = dialogKeyboard.Run();
			if (responseKeyboard == (int)ResponseType.Accept)
			{
			
				// Wraps the keyed number in the configured CardPrefix and ItemPrefix before
				// SetDestinationCard parses it with Function.GetCardNumber.
				SetDestinationCard (GlobalVars.GlobalXConfigBE.CardPrefix + dialogKeyboard.Value.ToString() + GlobalVars.GlobalXConfigBE.ItemPrefix);
			}
		}

		protected void OnButtonOkClicked(XDctrButtonWT button)
		{
		 	// If text was entered but never checked, or its last check failed, the check runs once
		 	// more here before the transfer.
		 	if (_currentDestinationCard == null && !string.IsNullOrEmpty (entryDestinationCard.Text))
			{
				SetDestinationCard (entryDestinationCard.Text);
			}
		 	// The amount is read from the entry as it is, and the transfer runs on a clone of the
		 	// current database connection.
		 	try
			{
				new CheckingAccountCardsBO(Db.CurrentDatabase.Clone()).TransferCardBalance (_currentCard, _currentDestinationCard, entryTransferValue.GetDecimal(), false);
				Destroy();
			} catch (System.Exception ex)
			{
				Log.Write (ex);
				MessageDG.ShowError(this, RalnoRa.Utils.Constant.ApplicationName, ex.Message);
			}
		}
	}
}
