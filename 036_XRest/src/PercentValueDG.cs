/*
 * Shows a borderless modal window that asks for a discount percentage. The value can be typed into
 * a decimal entry or filled in from an on-screen keyboard. Confirming by button or Enter checks
 * that the value is between 0 and 100 and computes a discount amount from totalValue. It then
 * moves the current global discount percentage and value into the "Old" globals, stores the new
 * percentage and opens DiscountCheckDG with the same totals and parent window before destroying
 * itself. Cancel or Escape only closes the window.
 */
using System;
using Gdk;
using Gtk;

namespace XRest
{
	public class PercentValueDG : Gtk.Window
	{
		private Gtk.Fixed fx_main;
		private XDctrButtonWT bt_confirm;
		private XDctrButtonWT ev_exit;
		private Gtk.Label lb_value;
		/// <summary>
		/// Hidden entry placed outside the visible 700x350 layout, used only as a place to move
		/// keyboard focus away from tx_value.
		/// </summary>
		private Gtk.Entry focusout;
		private EntryXD tx_value;
		private XDctrButtonWT ev_value;
		private MacEmployeeKeyboardWT keyboard;

		/// <summary>
		/// These public fields hold the constructor arguments unchanged and are passed on to
		/// DiscountCheckDG; discountValue is set only in HandleBtConfirm.
		/// </summary>
		public string title;
		public int boardNumber;
		public int employeeNumber;
		public decimal totalValue;
		public decimal totalTaxes;
		public decimal totalShippingCosts;
		public decimal totalServiceTaxes;
		public decimal discountValue;
		/// <summary>
		/// The window DiscountCheckDG is later made transient for, so the next dialog sits over the
		/// caller rather than over this window.
		/// </summary>
		public Gtk.Window parentWindow;

		/// <summary>
		/// pWindow comes between the totals and the shipping and service amounts, so argument order
		/// must be checked when calling.
		/// </summary>
		public PercentValueDG(string _title, int _boardNumber, int _employeeNumber,
							  decimal _totalValue, decimal _totalTaxes, Gtk.Window pWindow, decimal _totalShippingCosts,
							  decimal _totalServiceTaxes) : base(Gtk.WindowType.Toplevel)
		{
			Decorated = false;
			SetDefaultSize(RalnoRa.Utils.ViewUtils.scale(700), RalnoRa.Utils.ViewUtils.scaleHeight(350));
			DeleteEvent += PercentValueDG_Delete;
			WindowPosition = WindowPosition.CenterAlways;
			Modal = true;
			// Modal together with TransientFor keeps this window above pWindow and blocks input to
			// it until this window is destroyed.
			TransientFor = pWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			parentWindow = pWindow;

			title = _title;
			boardNumber = _boardNumber;
			employeeNumber = _employeeNumber;
			totalValue = _totalValue;
			totalTaxes = _totalTaxes;
			totalShippingCosts = _totalShippingCosts;
			totalServiceTaxes = _totalServiceTaxes;

			this.fx_main = new Gtk.Fixed();
			this.fx_main.WidthRequest = RalnoRa.Utils.ViewUtils.scale(700);
			this.fx_main.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(350);
			Add(this.fx_main);

			SkinUtilsUI.Background.SetFixedBackgroundColor(this.fx_main, RalnoRa.Utils.ViewUtils.scale(700), RalnoRa.Utils.ViewUtils.scaleHeight(350));

			this.lb_value = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(10201));
			SkinUtilsUI.Font.SetLabelFont(this.lb_value, true, SkinUtilsUI.Font.FontSize.H1);
			this.lb_value.WidthRequest = RalnoRa.Utils.ViewUtils.scale(200);
			this.lb_value.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(90);
			this.lb_value.Justify = Gtk.Justification.Left;
			this.lb_value.Xalign = 0;
			this.fx_main.Put(this.lb_value, RalnoRa.Utils.ViewUtils.scale(25), RalnoRa.Utils.ViewUtils.scaleHeight(50));

			this.tx_value = new EntryXD();
			this.tx_value.Format = EntryXD.FormatType.Decimal;
			this.tx_value.WidthRequest = RalnoRa.Utils.ViewUtils.scale(325);
			this.tx_value.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(90);
			this.tx_value.Xalign = 1;
			this.tx_value.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.tx_value.ModifyFont(Pango.FontDescription.FromString("Arial " + RalnoRa.Utils.ViewUtils.scale(22)));
			this.fx_main.Put(this.tx_value, RalnoRa.Utils.ViewUtils.scale(235), RalnoRa.Utils.ViewUtils.scaleHeight(50));

			this.ev_value = new XDctrButtonWT();
			this.ev_value.Image = new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", 90, 90, false);
			// Each click creates a new keyboard and overwrites the keyboard field. The handler
			// closes the keyboard only when the value is 0 to 100; otherwise it shows a message
			// and leaves the keyboard open for another try.
			this.ev_value.Clicked += (a) =>
			{
				this.keyboard = new MacEmployeeKeyboardWT(this, "", 0);
				this.keyboard.OnOKClickedEvent += (double Value) =>
				{
					if(Value >= 0 && Value <= 100)
					{
						// Convert.ToString(double) formats with the current culture, so the
						// decimal separator written here must match what TryGetDecimal reads back
						// on confirm.
						this.tx_value.Text = Convert.ToString(Value);
						this.Focus = this.focusout;
						this.keyboard.Destroy();
					}
					else
					{
						MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(10204));
					}
				};
			};

			this.fx_main.Put(this.ev_value, RalnoRa.Utils.ViewUtils.scale(570), RalnoRa.Utils.ViewUtils.scaleHeight(50));

			this.bt_confirm = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfirmAndApply);
			this.bt_confirm.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(130), RalnoRa.Utils.ViewUtils.scaleHeight(70));
			this.bt_confirm.CanFocus = true;
			this.bt_confirm.Clicked += this.HandleBtConfirm;
			this.fx_main.Put(this.bt_confirm, RalnoRa.Utils.ViewUtils.scale(560), RalnoRa.Utils.ViewUtils.scaleHeight(245));

			this.ev_exit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
			this.ev_exit.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(130), RalnoRa.Utils.ViewUtils.scaleHeight(70));
			this.ev_exit.Clicked += this.HandleEvExit;
			this.fx_main.Put(this.ev_exit, RalnoRa.Utils.ViewUtils.scale(400), RalnoRa.Utils.ViewUtils.scaleHeight(245));

			this.focusout = new Gtk.Entry();
			this.focusout.Visibility = false;
			this.fx_main.Put(this.focusout, 1000, 1000);

			// Focus ends on tx_value because the later assignment overrides this one.
			this.Focus = this.focusout;

			// Acts on key release, so Enter or Escape confirms or cancels only once the key is let
			// go.
			this.KeyReleaseEvent += this.OnKeyReleaseEvent;

			this.Focus = this.tx_value;
		}

		private void OnKeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
		{
			if(args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
			{
				// The sender is passed as null, which is fine because neither handler reads it.
				this.HandleBtConfirm(null);
			}
			else if(args.Event.Key == Gdk.Key.Escape)
			{
				this.HandleEvExit(null);
			}
		}

		private void HandleBtConfirm(XDctrButtonWT sender)
		{
			decimal discountPercentage = 0;
			// Only the out value is used and the returned flag is ignored, so the range check
			// below is what decides whether the input is accepted.
			RalnoRa.Utils.StringUtils.TryGetDecimal(this.tx_value.Text, out discountPercentage);
			Console.WriteLine(discountPercentage);

			if(discountPercentage >= 0 && discountPercentage <= 100)
			{
				this.discountValue = Function.CalculateDiscountValue(this.totalValue, discountPercentage);
				// The current globals must be copied to the Old globals before they are
				// overwritten, or the previous discount is lost. The discount value is then
				// zeroed, leaving the percentage as the only global discount.
				RalnoRa.Utils.GlobalVars.GlobalDiscountPercentageOld = RalnoRa.Utils.GlobalVars.GlobalDiscountPercentage;
				RalnoRa.Utils.GlobalVars.GlobalDiscountValueOld = RalnoRa.Utils.GlobalVars.GlobalDiscountValue;
				RalnoRa.Utils.GlobalVars.GlobalDiscountPercentage = discountPercentage;
				RalnoRa.Utils.GlobalVars.GlobalDiscountValue = 0;

				// Arguments are totalValue, then the computed discount, then taxes, an order that
				// differs from this window's own constructor.
				DiscountCheckDG discountCheckDG = new DiscountCheckDG(this.title, this.boardNumber, this.employeeNumber,
																	  this.totalValue, discountValue, this.totalTaxes, this.parentWindow, this.totalShippingCosts, this.totalServiceTaxes);
				discountCheckDG.ShowAll();
				// The next dialog is shown before this window is destroyed, so the screen is not
				// left with no dialog in between.
				this.Destroy();
				this.Dispose();
			}
			else
			{
				MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(10204));
				// Clearing the entry after the message makes the user enter the value again from
				// scratch.
				this.tx_value.Text = "";
			}
		}

		private void HandleEvExit(XDctrButtonWT sender)
		{
			this.Destroy();
			this.Dispose();
		}

		private void PercentValueDG_Delete(object sender, Gtk.DeleteEventArgs args)
		{
			this.Destroy();
			// Setting RetVal to true stops GTK's default delete handling, since Destroy has
			// already been called here.
			args.RetVal = true;
		}

		/// <summary>
		/// Handles text insertion. It reads the character at the cursor and removes it when it is
		/// not a digit, '.' or '-', when it is a second '.', when it is a '-' that is not at index
		/// 0, or when the resulting text falls outside 0 to 100.
		/// </summary>
		private void OnlyNumbers(object o, Gtk.TextInsertedArgs args)
		{
			try
			{
				int position = ((Entry)o).Position;
				char Digit;
				char.TryParse(((Entry)o).GetChars(position, position + 1)[0].ToString(), out Digit);
				if(Digit < '0' || Digit > '9')
				{
					if(Digit != '.' && Digit != '-')
					{
						((Entry)o).SelectRegion(position, position + 1);
						((Entry)o).DeleteSelection();
					}
				}
				if((Digit == '.' && ((Entry)o).Text.LastIndexOf('.') != ((Entry)o).Text.IndexOf('.')) ||
				   (Digit == '-' && ((Entry)o).Text.LastIndexOf('-') != 0))
				{
					((Entry)o).SelectRegion(position, position + 1);
					((Entry)o).DeleteSelection();
				}
				if(RalnoRa.Utils.StringUtils.StringToDecimal(((Entry)o).Text) < 0 ||
				  RalnoRa.Utils.StringUtils.StringToDecimal(((Entry)o).Text) > 100)
				{
					((Entry)o).SelectRegion(position, position + 1);
					((Entry)o).DeleteSelection();
				}
			}
			catch(Exception ex) { }
		}
	}
}
