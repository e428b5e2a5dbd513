/*
 * Shows a modal, borderless dialog that applies a discount to the line currently selected in the
 * items grid, either as a percentage or as an amount. The constructor works out the line's
 * undiscounted total, including menu children, and then builds one of two forms. Entry handlers
 * and on-screen keyboard callbacks keep discountValue as a percentage of that total. On confirm,
 * the percentage is checked against the employee's maximum and turned into a rounded final value.
 * That value goes to the document controller, after which the grid and totals are refreshed and
 * the sale zone area object is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gdk;
using Gtk;
using static XRest.SkinUtilsUI;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Font = XRest.SkinUtilsUI.Font;

namespace XRest
{
    public class LineDiscountDG : Gtk.Window
    {
        /// <summary>
        /// The real selected line, captured once at construction; confirm passes this object, not
        /// the clone, to LineDiscount.
        /// </summary>
        DocumentBodyBE _documentLine;
        Fixed _bkFixed;
        /// <summary>
        /// Chooses which form CreateForm builds: percentage entry or amount entries.
        /// </summary>
        bool _percentageMode;
		Entry tx_value;
		Entry tx_totalValue;
		/// <summary>
		/// Undiscounted total of the line plus its menu children; every percentage conversion
		/// divides by it, and it is the upper bound for amount input.
		/// </summary>
		decimal _totalValue;
		/// <summary>
		/// Discount as a percentage in both modes: typed directly in percentage mode, derived from
		/// amounts in amount mode.
		/// </summary>
		decimal discountValue;
		readonly RalnoRa.Data.DbUniversal _dbContext;

		public LineDiscountDG(Gtk.Window parent, bool percentageMode) : base(Gtk.WindowType.Toplevel)
		{
            _dbContext = RalnoRa.Data.Db.CurrentDatabase;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Decorated = false;
			this.WindowPosition = WindowPosition.Center;
			this.WidthRequest = ViewUtils.scale(700);
			this.HeightRequest = ViewUtils.scaleHeight(350);
			this._percentageMode = percentageMode;
			this._documentLine = ItemsSelectionWT.GetInstance().dataGridListView.GetSelectedDocument();
            // Works on a clone so that forcing the discount to "0" to measure the full price
            // leaves the real line untouched.
            var _documentLineFake = _documentLine.Clone();
            _documentLineFake.Discount = "0";
            // Recalculating with discount "0" makes Total the price before any discount.
            DocumentBodyBO.GetInstance().CalculateBody(_documentLineFake, true);
            _totalValue = _documentLineFake.Total;
			if(_documentLineFake.ItemType == (int)ItemTypeEnum.Menu)
			{
				// Menu children are cloned separately so each can be zeroed and recalculated, and
				// their undiscounted totals are added to the parent's.
				_documentLineFake.ChildrenMenu = _documentLine.CloneChildrenMenu();
				foreach(DocumentBodyBE childItem in _documentLineFake.ChildrenMenu)
				{
					childItem.Discount = "0";
                    DocumentBodyBO.GetInstance().CalculateBody(childItem, true);
				}

				if(_documentLineFake.ChildrenMenu != null)
                    _totalValue += _documentLineFake.ChildrenMenu.Sum(x => x.Total);
			}

			// Controls are built before ShowAll so they are shown with the window.
			CreateForm();
			// Closing the window goes through the same teardown as the cancel button.
			DeleteEvent += OnDeleteEvent;
			this.ShowAll();
		}

		void CreateForm()	
		{
			_bkFixed = new Fixed();
			// Background covers the same scaled 700x350 area requested for the window; the accept
			// and cancel buttons sit along its bottom edge.
			Background.SetFixedBackgroundColor(_bkFixed, ViewUtils.scale(700), ViewUtils.scaleHeight(350));

			if(_percentageMode)
				CreatePercentageForm();
			else
				CreateValorForm();
			
			XDctrButtonWT btAccept = new XDctrButtonWT(ButtonType.Confirm);
			btAccept.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(70));
			btAccept.CanFocus = true;
			btAccept.Clicked += (HandleBtConfirm);

			_bkFixed.Put(btAccept, ViewUtils.scale(560), ViewUtils.scaleHeight(245));

			XDctrButtonWT btCancel = new XDctrButtonWT(ButtonType.Cancel);
			btCancel.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(70));
			btCancel.CanFocus = true;
			// Cancel reuses the delete handler with a fresh args object, so it closes without
			// applying anything.
			btCancel.Clicked += (XDctrButtonWT sender) => { OnDeleteEvent(this, new DeleteEventArgs()); };
			
			_bkFixed.Put(btCancel, ViewUtils.scale(400), ViewUtils.scaleHeight(245));

			Add(_bkFixed);
		}

		/// <summary>
		/// Percentage mode has one entry, and its text is the percentage itself.
		/// </summary>
		void CreatePercentageForm()
		{
            Label label = new Label(Language.Translate(10201));
            Font.SetLabelFont(label, true, Font.FontSize.H1);
			label.WidthRequest = ViewUtils.scale(200);
			label.HeightRequest = ViewUtils.scaleHeight(90);
			label.Justify = Justification.Left;
			label.Xalign = 0;
			_bkFixed.Put(label, ViewUtils.scale(25), ViewUtils.scaleHeight(50));

			tx_value = new Entry();
			tx_value.WidthRequest = ViewUtils.scale(325);
			tx_value.HeightRequest = ViewUtils.scaleHeight(90);
			tx_value.Xalign = (float) 1;
			tx_value.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			tx_value.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
			tx_value.TextInserted += OnlyNumbersPercentage;
			// Subscribed after the filter, so it parses the text the filter leaves behind into
			// discountValue.
			tx_value.TextInserted += delegate(object o, TextInsertedArgs args) {
				StringUtils.TryGetDecimal(tx_value.Text, out discountValue);
			};

			_bkFixed.Put(tx_value, ViewUtils.scale(235), ViewUtils.scaleHeight(50));

			XDctrButtonWT btKeyPad = new XDctrButtonWT();
			
			
			btKeyPad.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 90, 90, false);
			
			btKeyPad.Clicked += (XDctrButtonWT a) => 
			{
                MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				
				// Accepts 0 to 100 inclusive and then closes the keyboard; any other value shows a
				// warning and leaves the keyboard open for another try.
				keyboard.OnOKClickedEvent += delegate(double Value) {
					if(Value >= 0 && Value <= 100)
					{
						tx_value.Text = System.Convert.ToString(Value);
						StringUtils.TryGetDecimal(tx_value.Text, out discountValue);
						keyboard.Destroy();
					}
					else
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10204));
					}
				};
			};

			_bkFixed.Put(btKeyPad, ViewUtils.scale(570), ViewUtils.scaleHeight(50));
		}



		/// <summary>
		/// Amount mode links two entries: tx_totalValue holds the price after discount and tx_value
		/// holds the discount amount, and editing either one recomputes the other and the
		/// percentage.
		/// </summary>
		void CreateValorForm()
		{
            Label label = new Label(Language.Translate(12108));
            Font.SetLabelFont(label, true, Font.FontSize.H1);
			label.WidthRequest = ViewUtils.scale(200);
			label.HeightRequest = ViewUtils.scaleHeight(90);
			label.Justify = Justification.Left;
			label.Xalign = 0;
			_bkFixed.Put(label, ViewUtils.scale(25), ViewUtils.scaleHeight(20));

			tx_totalValue = new Entry();
			tx_totalValue.WidthRequest = ViewUtils.scale(325);
			tx_totalValue.HeightRequest = ViewUtils.scaleHeight(90);
			tx_totalValue.Xalign = (float) 1;
			tx_totalValue.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			tx_totalValue.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
			tx_totalValue.TextInserted += OnlyNumbers;
			// tx_value is assigned later in this method; the handler reads the field only when it
			// runs. Example: with _totalValue 20 and input 15, tx_value becomes "5.00" and
			// discountValue becomes 5*100/20 = 25.
			tx_totalValue.TextInserted += delegate(object o, TextInsertedArgs args) {
				if (string.IsNullOrEmpty(tx_totalValue.Text))
					return;

				// A leading "." is stripped and the handler stops; the change to Text triggers a
				// new insertion that revalidates.
				if (tx_totalValue.Text.StartsWith("."))
				{
					tx_totalValue.Text = tx_totalValue.Text.Remove(0, 1);
					return;
				}
				decimal totalValue = 0;

				// Input that does not parse or exceeds the line total clears the entry.
				if (StringUtils.TryGetDecimal(tx_totalValue.Text, out totalValue) && totalValue <= _totalValue)
				{
					tx_value.Text = (_totalValue - totalValue).ToString("0.00");

                    // Guards against division by zero: a zero-total line gives a 0% discount.
                    if (_totalValue > 0)
						discountValue = StringUtils.StringToDecimal(tx_value.Text) * 100 / _totalValue;
					else
						discountValue = 0;
				}
				else
					tx_totalValue.Text = "";
			};
			
			_bkFixed.Put(tx_totalValue, ViewUtils.scale(240), ViewUtils.scaleHeight(20));

			XDctrButtonWT btKeyPad = new XDctrButtonWT();
			btKeyPad.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 90, 90, false);
			
			// Opens the keyboard on button release; values are compared as doubles against the
			// line total.
			btKeyPad.ButtonReleaseEvent += delegate(object a, ButtonReleaseEventArgs b) 
			{
                MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				
				keyboard.OnOKClickedEvent += delegate(double Value) {
					
					if (StringUtils.StringToDouble(Value) <= StringUtils.StringToDouble(_totalValue))
					{
						tx_totalValue.Text = System.Convert.ToString(Value);
						// Discount amount is the total minus the keyed final price, written
						// without the "0.00" format used by the typing path.
						tx_value.Text = (_totalValue - StringUtils.StringToDecimal(tx_totalValue.Text)).ToString();
						
						if (_totalValue > 0)
							discountValue = StringUtils.StringToDecimal(tx_value.Text) * 100 / _totalValue;
						else
							discountValue = 0;

						keyboard.Destroy();
					}
					else MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10205) + _totalValue);
				};
			};
			
			_bkFixed.Put(btKeyPad, ViewUtils.scale(580), ViewUtils.scaleHeight(20));

            Label labelVal = new Label(Language.Translate(10153));
            Font.SetLabelFont(labelVal, true, Font.FontSize.H1);
			labelVal.WidthRequest = ViewUtils.scale(200);
			labelVal.HeightRequest = ViewUtils.scaleHeight(90);
			labelVal.Justify = Justification.Left;
			labelVal.Xalign = 0;
			_bkFixed.Put(labelVal, ViewUtils.scale(25), ViewUtils.scaleHeight(130));

			tx_value = new Entry();
			tx_value.WidthRequest = ViewUtils.scale(325);
			tx_value.HeightRequest = ViewUtils.scaleHeight(90);
			tx_value.Xalign = (float) 1;
			tx_value.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			tx_value.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
			tx_value.TextInserted += OnlyNumbers;
			// Inverse of the final-price handler. Example: with _totalValue 20 and a discount
			// amount of 5, tx_totalValue becomes "15.00" and discountValue becomes 25.
			tx_value.TextInserted += delegate(object o, TextInsertedArgs args) {
				if (string.IsNullOrEmpty(tx_value.Text))
					return;
				

				if (tx_value.Text.StartsWith("."))
				{
					tx_value.Text = tx_value.Text.Remove(0, 1);
					return;
				}

				decimal value = 0;
				
				if (StringUtils.TryGetDecimal(tx_value.Text, out value) && value <= _totalValue)
				{
					tx_totalValue.Text = (_totalValue - value).ToString("0.00");

					if (_totalValue > 0)
						discountValue = StringUtils.StringToDecimal(value) * 100 / _totalValue;
					else
						discountValue = 0;
				}
				else
					tx_value.Text = "";
			};
			
			_bkFixed.Put(tx_value, ViewUtils.scale(240), ViewUtils.scaleHeight(130));

			XDctrButtonWT btKeyPadT = new XDctrButtonWT();
			btKeyPadT.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 90, 90, false);
			
			btKeyPadT.ButtonReleaseEvent += delegate(object a, ButtonReleaseEventArgs b) {
                MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				
				// Accepts any amount up to the line total, sets the discount amount and derives
				// the percentage from it; larger values warn and keep the keyboard open.
				keyboard.OnOKClickedEvent += delegate(double Value) {
					
					if (StringUtils.StringToDouble(Value) <= StringUtils.StringToDouble(_totalValue))
					{
						tx_value.Text = System.Convert.ToString(Value);
						
						if (_totalValue > 0)
							discountValue = StringUtils.StringToDecimal(tx_value.Text) * 100 / _totalValue;
						else
							discountValue = 0;

						keyboard.Destroy();
					}
					else
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10205) + _totalValue);
						
				};
			};
			
			_bkFixed.Put(btKeyPadT, ViewUtils.scale(580), ViewUtils.scaleHeight(130));
		}


        /// <summary>
        /// Shared teardown for the window close button and for cancel.
        /// </summary>
        public void OnDeleteEvent(object o, DeleteEventArgs args) 
		{
			Destroy();
			this.Dispose();
		}

		void HandleBtConfirm(XDctrButtonWT sender)
		{
			try
			{
				var documentController = ItemsSelectionWT.GetInstance().documentController;
                // The limit comes from the current employee and is compared with the percentage,
                // not the amount.
                decimal maxDiscount = Function.GetMaxDiscount(GlobalVars.GlobalEmployeeNumber);

                if (discountValue > maxDiscount)
                {
                    // Over the limit, shows the percentage formatted with two integer digits (7.5
                    // shows as "08") and closes without applying the discount.
                    MessageDG.ShowExclamation(this
                        , Language.Translate(45620)
                        , Language.Translate(45621, discountValue.ToString("00")));

                    Destroy();
                    return;
                }

				// Final line value is the total less the percentage. Example: 20 at 25% gives 15.
				// It is rounded to the currency's item decimal places, with midpoints away from
				// zero, so at two places 12.345 becomes 12.35.
				decimal value = Math.Round(_totalValue - (_totalValue * (discountValue / 100)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
				documentController.LineDiscount(_documentLine, discountValue, value);

				// After the controller changes the line, the grid, total and subtotal are reloaded
				// from the controller's state.
				ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(documentController.GetList());

				decimal totalPrice = documentController.VirtualTotal;
				ItemsSelectionWT.GetInstance().totalPriceValue = totalPrice;
				ItemsSelectionWT.GetInstance().SetTotalValue(totalPrice);
                ItemsSelectionWT.GetInstance().SetSubTotalAndServices(documentController.SubTotal, true, this._dbContext);
				var saleZoneAreaObjectBo = new SaleZoneAreaObjectBO(_dbContext);
				// Persists the new document total on the sale zone area object linked to the line,
				// when one is found.
				var saleZoneAreaObject = saleZoneAreaObjectBo.DbSelect(_documentLine.SaleZoneAreaObjectId);
				if (saleZoneAreaObject != null)
				{
					saleZoneAreaObject.Total = totalPrice;
					RalnoRa.Framework.DataOperationsManager.Save(new RalnoRa.Data.SaleZoneAreaObjectProvider(_dbContext), saleZoneAreaObject);
				}


				Destroy();
            }
			catch (Exception ex)
			{
                // On failure the error is logged and Destroy is skipped, so the dialog stays open.
                Log.Write(ex.ToString());
			}
		}
		/// <summary>
		/// Runs on each insertion into an amount entry and treats the character at the cursor
		/// position as the one to check. Any exception is swallowed, and then nothing is removed;
		/// for example, an empty GetChars result makes the [0] index throw.
		/// </summary>
		void OnlyNumbers(object o, TextInsertedArgs args)
		{
			try
			{
				int currentPosition = ((Entry)o).Position;
				char c;
			    char.TryParse(((Entry) o).GetChars(currentPosition, currentPosition + 1)[0].ToString(), out c);
                // Removes any character other than a digit, ".", or "-".
                if (c < '0' || c > '9')
                {
                    if (c != '.' && c != '-')
                    {
                        ((Entry)o).SelectRegion(currentPosition, currentPosition + 1);
                        ((Entry)o).DeleteSelection();
                    }
                }

                // Removes a second "." (for "1.5." the first and last indexes differ, 1 and 3) and
                // any "-" whose last position is not index 0.
                if ((c == '.' && ((Entry)o).Text.LastIndexOf(".") != ((Entry)o).Text.IndexOf(".")) || (c == '-' && ((Entry)o).Text.LastIndexOf("-") != 0))
                {
                    ((Entry) o).SelectRegion(currentPosition, currentPosition + 1);
                    ((Entry) o).DeleteSelection();
                }

                // Removes the character if the whole text is negative or exceeds the line total,
                // so no amount above the total remains.
                if (StringUtils.StringToDecimal(((Entry)o).Text) < 0 || StringUtils.StringToDecimal(((Entry)o).Text) > StringUtils.StringToDecimal(_totalValue))
				{
                    ((Entry) o).SelectRegion(currentPosition, currentPosition + 1);
                    ((Entry) o).DeleteSelection();
                }
			}
			catch(Exception)
			{
			}
		}

		
		/// <summary>
		/// Same filter as OnlyNumbers, except that the upper bound is 100 because the text is a
		/// percentage.
		/// </summary>
		void OnlyNumbersPercentage(object o, TextInsertedArgs args)
		{
			try
			{
                int currentPosition = ((Entry)o).Position;
                char c;
                char.TryParse(((Entry)o).GetChars(currentPosition, currentPosition + 1)[0].ToString(), out c);
                if (c < '0' || c > '9')
                {
                    if (c != '.' && c != '-')
                    {
                        ((Entry)o).SelectRegion(currentPosition, currentPosition + 1);
                        ((Entry)o).DeleteSelection();
                    }
                }

                if ((c == '.' && ((Entry)o).Text.LastIndexOf(".") != ((Entry)o).Text.IndexOf(".")) || (c == '-' && ((Entry)o).Text.LastIndexOf("-") != 0))
                {
                    ((Entry)o).SelectRegion(currentPosition, currentPosition + 1);
                    ((Entry)o).DeleteSelection();
                }

                if ((StringUtils.StringToDecimal(((Entry)o).Text) < 0) || (StringUtils.StringToDecimal((((Entry)o).Text)) > 100))
				{
					((Entry)o).SelectRegion(currentPosition, currentPosition + 1);
					((Entry)o).DeleteSelection();
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
