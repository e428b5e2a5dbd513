/*
 * Runs a modal dialog that sets a fixed-amount discount on an order. The user types either the
 * amount to pay (tx_totalValue) or the discount itself (tx_value). Typing an amount to pay fills
 * tx_value with the difference from _totalValue, and each keyboard button opens an on-screen
 * numeric keyboard whose result is checked against _totalValue. Confirming parses tx_value and
 * checks it against the order total, with or without service taxes depending on configuration. It
 * then moves the current global discount into the "Old" globals, stores the new value with
 * percentage zero, hands off to DiscountCheckDG and destroys itself. The constructor adds service
 * taxes into _totalValue, and HandleBtConfirm takes them back out before the hand-off.
 */
using System;
using System.Data;
using System.Text;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using Gtk;

namespace XRest
{
	/// <summary>
	/// Undecorated, modal, always-centred toplevel window, transient for the caller's window, which
	/// it also passes on to DiscountCheckDG.
	/// </summary>
	public class DiscountValueDG : Gtk.Window
	{
		#region [::Screen Widgets::]
		Gtk.Fixed fx_main;
		XDctrButtonWT bt_confirm;
		XDctrButtonWT ev_exit;
		Gtk.Label lb_value;
		Gtk.Entry focusout;
		EntryXD tx_value;
		XDctrButtonWT ev_value;
		Gtk.Label lb_totalValue;
		EntryXD tx_totalValue;
		XDctrButtonWT ev_totalValue;
		/// <summary>
		/// Holds the most recently opened on-screen keyboard; each keyboard button press replaces
		/// it, and its OK handler destroys it only when the entered value is accepted.
		/// </summary>
		MacEmployeeKeyboardWT _keyboard;
		#endregion

		#region [::Properties::]
		string _title;
		int _boardNumber = 0;
		int _employeeNumber = 0;
		/// <summary>
		/// After construction this holds the passed total plus service taxes; the entry checks and
		/// differences below all use that sum.
		/// </summary>
		decimal _totalValue = 0;
		decimal _totalTaxes = 0;
		/// <summary>
		/// Filled only by the parse in HandleBtConfirm.
		/// </summary>
		decimal _discountValue = 0;
		Window _parentWindow;
		decimal _totalShippingCosts;
		decimal _totalServiceTaxes;
		#endregion

		#region [::Constructors::]
		public DiscountValueDG(string title, int boardNumber, int employeeNumber, decimal totalValue, decimal totalTaxes
			, Window pWindow, decimal totalShippingCosts, decimal totalServiceTaxes): base(WindowType.Toplevel)
		{
			#region screenDefinition
			Decorated = false;
			SetDefaultSize(ViewUtils.scale(700), ViewUtils.scaleHeight(350));
			DeleteEvent += new DeleteEventHandler(DiscountValueDG_Delete);
			WindowPosition = WindowPosition.CenterAlways;
			Modal = true;
			TransientFor = pWindow;
			_parentWindow = pWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			//[::Set Params::]
			_title = title;
			_boardNumber = boardNumber;
			_employeeNumber = employeeNumber;
			_totalValue = totalValue;
			_totalTaxes = totalTaxes;
			_totalShippingCosts = totalShippingCosts;
			_totalServiceTaxes = totalServiceTaxes;
			// Example: totalValue 100 and totalServiceTaxes 10 give _totalValue 110.
			_totalValue += _totalServiceTaxes;

			fx_main = new Gtk.Fixed();
			fx_main.WidthRequest = ViewUtils.scale(700);
			fx_main.HeightRequest = ViewUtils.scaleHeight(350);
			Add(fx_main);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, ViewUtils.scale(700), ViewUtils.scaleHeight(350));

			// Total ORder Value
			lb_totalValue = new Gtk.Label(Language.Translate(12108));
			SkinUtilsUI.Font.SetLabelFont(lb_totalValue, true, SkinUtilsUI.Font.FontSize.H1);
			lb_totalValue.WidthRequest = ViewUtils.scale(200);
			lb_totalValue.HeightRequest = ViewUtils.scaleHeight(90);
			lb_totalValue.Justify = Justification.Left;
			lb_totalValue.Xalign = 0;
			fx_main.Put(lb_totalValue, ViewUtils.scale(25), ViewUtils.scaleHeight(20));

			tx_totalValue = new EntryXD();
			tx_totalValue.Format = EntryXD.FormatType.Decimal;
			tx_totalValue.WidthRequest = ViewUtils.scale(325);
			tx_totalValue.HeightRequest = ViewUtils.scaleHeight(90);
			tx_totalValue.Xalign = 1f;
			tx_totalValue.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			tx_totalValue.ModifyFont(Pango.FontDescription.FromString("Arial "+ ViewUtils.scale(22).ToString()));

			// Runs on every text insertion: text that does not parse as a number is cleared,
			// otherwise tx_value is set to _totalValue minus the typed amount, or the amount is
			// cleared if it is over the limit.
			tx_totalValue.TextInserted += delegate (object o, TextInsertedArgs args)
			{
				double val = 0;
				if (!StringUtils.TryGetDouble(tx_totalValue.Text, out val))
					tx_totalValue.Text = "";
				
				if (!string.IsNullOrEmpty(tx_totalValue.Text))
				{
					// The Brazil branch compares against _totalValue alone. The other branch
					// allows up to _totalValue plus service taxes rounded to two places.
					if (SolroMex.ClientCountryCode == Convert.ToInt32(CountryCode.Brazil))
					{
						// Example: _totalValue 110, typing 120 clears the field, typing 80 sets
						// tx_value to 30.00.
						if (StringUtils.StringToDecimal(tx_totalValue.Text) <= StringUtils.StringToDecimal(_totalValue))
							tx_value.Text = (_totalValue - StringUtils.StringToDecimal(tx_totalValue.Text)).ToString("0.00");
						else
							tx_totalValue.Text = "";
					}
					else
					{
						System.Console.WriteLine("DiscountBox TotalValue:");
						System.Console.WriteLine("tx_value.Text = " + tx_value.Text.ToString());
						System.Console.WriteLine("tx_Totalvalue.text=" + tx_totalValue.Text);
						System.Console.WriteLine("totalValue=" + _totalValue.ToString());
						// Example: _totalValue 110 and service taxes 10 give a limit of 120;
						// typing 90 sets tx_value to 20.00.
						if (StringUtils.StringToDecimal(tx_totalValue.Text) <= StringUtils.StringToDecimal(_totalValue) + Math.Round(_totalServiceTaxes, 2, MidpointRounding.AwayFromZero))
							tx_value.Text = (_totalValue - StringUtils.StringToDecimal(tx_totalValue.Text)).ToString("0.00");
						else
							tx_totalValue.Text = "";
					}
				}
			};
			fx_main.Put(tx_totalValue, ViewUtils.scale(240), ViewUtils.scaleHeight(20));
			tx_totalValue.GrabFocus();

			// Keyboard TotalValue
			ev_totalValue = new XDctrButtonWT();
			ev_totalValue.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 90, 90, false);
			ev_totalValue.ButtonReleaseEvent += delegate
			{
				// A fresh keyboard is created on every release; the value it returns is compared
				// as a double against _totalValue.
				_keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				_keyboard.OnOKClickedEvent += delegate (double Value)
				{
					if (StringUtils.StringToDouble(Value) <= StringUtils.StringToDouble(_totalValue))
					{
						tx_totalValue.Text = Value.ToString("0.00");
						// Unlike the typed path, this difference is written without the "0.00"
						// format.
						tx_value.Text = (_totalValue - StringUtils.StringToDecimal(tx_totalValue.Text)).ToString();
						// Moves focus to the hidden focusout entry so neither visible entry keeps
						// it.
						this.Focus = focusout;
						_keyboard.Destroy();
					}
					else
					{
						System.Console.WriteLine("Desconto3:" + Value.ToString());
						System.Console.WriteLine("Desconto3:" + _totalValue.ToString());
						// On rejection the keyboard stays open; the message appends the
						// _totalValue limit.
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10205) + _totalValue);
					}
				};
			};
			fx_main.Put(ev_totalValue, ViewUtils.scale(580), ViewUtils.scaleHeight(20));

			// Value
			lb_value = new Gtk.Label(Language.Translate(10153));
			SkinUtilsUI.Font.SetLabelFont(lb_value, true, SkinUtilsUI.Font.FontSize.H1);
			lb_value.WidthRequest = ViewUtils.scale(200);
			lb_value.HeightRequest = ViewUtils.scaleHeight(90);
			lb_value.Justify = Justification.Left;
			lb_value.Xalign = 0;
			fx_main.Put(lb_value, ViewUtils.scale(25), ViewUtils.scaleHeight(130));

			// Valor do Desconto
			tx_value = new EntryXD();
			tx_value.Format = EntryXD.FormatType.Decimal;
			tx_value.WidthRequest = ViewUtils.scale(325);
			tx_value.HeightRequest = ViewUtils.scaleHeight(90);
			tx_value.Xalign = 1f;
			tx_value.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			tx_value.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));

			fx_main.Put(tx_value, ViewUtils.scale(240), ViewUtils.scaleHeight(130));

			// Keyboard Value
			ev_value = new XDctrButtonWT();
			ev_value.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 90, 90, false);
			ev_value.ButtonReleaseEvent += delegate
			{
				_keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				_keyboard.OnOKClickedEvent += delegate (double Value)
				{
					if (StringUtils.StringToDouble(Value) <= StringUtils.StringToDouble(_totalValue))
					{
						// The discount path writes the keyboard value straight into tx_value and
						// leaves tx_totalValue unchanged.
						tx_value.Text = Value.ToString("0.00");
						this.Focus = focusout;
						_keyboard.Destroy();
					}
					else
					{
						System.Console.WriteLine("Desconto 2: " + Value.ToString());
						System.Console.WriteLine("Desconto 2: " + _totalValue.ToString());
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10205) + " " + _totalValue);
					}
				};
			};
			fx_main.Put(ev_value, ViewUtils.scale(580), ViewUtils.scaleHeight(130));

			//Buttons
			bt_confirm = new XDctrButtonWT(ButtonType.Accept);
			bt_confirm.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(70));
			bt_confirm.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleBtConfirm);
			fx_main.Put(bt_confirm, ViewUtils.scale(560), ViewUtils.scaleHeight(245));

			ev_exit = new XDctrButtonWT(ButtonType.Close);
			ev_exit.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(70));
			ev_exit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleEvExit);
			fx_main.Put(ev_exit, ViewUtils.scale(400), ViewUtils.scaleHeight(245));

			// foco inicial para tirar o foco td outro
			focusout = new Gtk.Entry();
			focusout.Visibility = false;
			fx_main.Put(focusout, 1000, 1000);
			this.Focus = focusout;

			//Eventos
			this.KeyReleaseEvent += OnKeyReleaseEvent;
			// Final initial focus goes to the amount-to-pay entry, overriding the focus sink set
			// just above.
			this.Focus = tx_totalValue;
			#endregion
		}
		#endregion

		/// <summary>
		/// Tab moves focus to tx_value only when the amount-to-pay keyboard button has focus; from
		/// anywhere else it moves focus to tx_totalValue. Enter confirms and Escape closes.
		/// </summary>
		private void OnKeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Tab)
			{
				if(ev_totalValue.HasFocus)
					this.Focus = tx_value;
				else
					this.Focus = tx_totalValue;
			}
			else
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				// A null sender is passed because HandleBtConfirm never reads it.
				HandleBtConfirm(null);
			}
			else
			if (args.Event.Key == Gdk.Key.Escape)
			{
				HandleEvExit(null);
			}
		}

		#region [::HandleButtons::]
		/// <summary>
		/// Validates the discount in tx_value, publishes it to the globals and opens the
		/// confirmation dialog; on an invalid amount the dialog stays open with a warning.
		/// </summary>
		void HandleBtConfirm(XDctrButtonWT sender)
		{
			//check the discount
			if (!StringUtils.TryGetDecimal(tx_value.Text, out _discountValue)){
				System.Console.WriteLine("Error parsing value "+tx_value.Text);
				return;
			}

			// With ServiceTaxAfterDiscount the cap includes service taxes. Example: _totalValue
			// 110 and taxes 10 give a cap of 110 when the setting is on and 100 when it is off.
			decimal TotalOrder = (GlobalVars.GlobalXConfigBE.ServiceTaxAfterDiscount ? _totalValue : 
				                  _totalValue - _totalServiceTaxes );

			System.Console.WriteLine("DESCONTO:");
			System.Console.WriteLine("value = "+ _discountValue.ToString());
			System.Console.WriteLine("total = "+ _totalValue.ToString());
			// Zero and negative discounts are rejected, as is anything above the cap; the warning
			// shows the cap.
			if (_discountValue > 0 && _discountValue <= TotalOrder)
			{
				// The previous value and percentage are kept in the "Old" globals before both are
				// overwritten.
				GlobalVars.GlobalDiscountValueOld = GlobalVars.GlobalDiscountValue;
				GlobalVars.GlobalDiscountPercentageOld = GlobalVars.GlobalDiscountPercentage;

				GlobalVars.GlobalDiscountValue = _discountValue;
				// A fixed-value discount clears any percentage discount.
				GlobalVars.GlobalDiscountPercentage = 0;
				// Removes the service taxes added in the constructor (110 back to 100);
				// DiscountCheckDG receives them separately as its last argument.
				_totalValue = (_totalValue - _totalServiceTaxes);
				DiscountCheckDG dg_discountCheck = new DiscountCheckDG(_title, _boardNumber, _employeeNumber
																		, _totalValue, _discountValue, _totalTaxes
																		, _parentWindow, _totalShippingCosts, _totalServiceTaxes);
				dg_discountCheck.ShowAll();
				// This dialog closes once the check dialog is shown.
				this.Destroy();
				this.Dispose();
			}
			else
			{
				System.Console.WriteLine("False so ShowWarning!");
				MessageDG.ShowExclamation(this, Constant.ApplicationName, string.Format("{0} {1}", Language.Translate(10205), TotalOrder));
			}
		}

		void HandleEvExit(XDctrButtonWT sender)
		{
			this.Destroy();
			this.Dispose();
		}

		private void DiscountValueDG_Delete(object sender, DeleteEventArgs args)
		{
			this.Destroy();
			// RetVal true stops GTK's default delete handling, since the window is already
			// destroyed here.
			args.RetVal = true;
		}
		#endregion

		/// <summary>
		/// TextInserted-style filter that reads the character at the cursor and deletes it in three
		/// cases: it is not a digit, '.' or '-' (so a comma is always removed); it repeats a '.' or
		/// places '-' anywhere but the start; or the resulting value is negative or above
		/// _totalValue.
		/// </summary>
		void OnlyNumbers(object o, TextInsertedArgs args)
		{
			try
			{
				int position = ((Entry)o).Position;
				char res;
				// If no character exists at the cursor, the indexing throws and the empty catch
				// below ends the check without changing the text.
				Char.TryParse(((Entry)o).GetChars(position, position + 1)[0].ToString(), out res);
				if ((res < '0' || res > '9') && ((res != '.' && res != '-') || (res == ',')))
				{
					((Entry)o).SelectRegion(position, position + 1);
					((Entry)o).DeleteSelection();
				}
				if ((res == '.' && ((Entry)o).Text.LastIndexOf(".") != ((Entry)o).Text.IndexOf(".")) || (res == '-' && ((Entry)o).Text.LastIndexOf("-") != 0) || (res == ',' && ((Entry)o).Text.LastIndexOf(",") != 0))
				{
					((Entry)o).SelectRegion(position, position + 1);
					((Entry)o).DeleteSelection();
				}

				if (StringUtils.StringToDecimal(((Entry)o).Text) < 0 || StringUtils.StringToDecimal(((Entry)o).Text) > StringUtils.StringToDecimal(_totalValue))
				{
					((Entry)o).SelectRegion(position, position + 1);
					((Entry)o).DeleteSelection();
				}
			}
			catch (Exception)
			{

			}
		}
	}
}
