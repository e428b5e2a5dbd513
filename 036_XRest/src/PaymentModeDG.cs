/*
 * Lets the user pick a payment mode and an invoice due date in a small modal dialog. The combo is
 * filled from PaymentModeProvider in list order. Its Changed handler derives the due date from the
 * chosen mode's IncrementDays and shows it in the calendar, and the calendar handler lets the user
 * override that date. OK checks the due date and writes the result to PaymentModeId and
 * GlobalVars.DueDateInvoice; cancel, Escape or closing set DueDateInvoice to DateTime.MinValue
 * instead. When permission groups are active, an employee lacking the payment-mode permission gets
 * both controls disabled.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using WTK = Gtk;
using System.Collections.Generic;
using System.Linq;
using PIE = Pango;

namespace XRest
{
	public class PaymentModeDG : WTK.Dialog
	{
		WTK.Fixed bkFixed;
		WTK.Label lbtitle;

		ComboBoxXD combo;
		WTK.Label lbDate;

		XDctrButtonWT btOk, btCancel;
		List<PaymentModeBE> paymentModeList;

		/// <summary>
		/// Set only by the combo and calendar handlers; until one of them runs, it holds
		/// default(DateTime).
		/// </summary>
		DateTime duedate;

		public int PaymentModeId { get; set; }

		private bool _isEditable = true;
		private XDctrDateCalendarWT calendar;
		private WTK.HBox _calendarBox;

		public PaymentModeDG (WTK.Window parent)
		{
			// If the current employee is not found in the global list, the controls stay editable.
			if (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups)
			{
				UserBE employee = GlobalVars.GlobalListEmployee.FirstOrDefault (x => x.Id == GlobalVars.GlobalEmployeeNumber);
				if(employee != null)
				{
					_isEditable = employee.CheckActionPermission("xdpos_operations_paymentmodes");
				}
			}

			Parent = parent;
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated = false;
			SetSizeRequest (500, 300);
			WindowPosition = WTK.WindowPosition.CenterOnParent;
			AllowGrow = false;
			bkFixed = new WTK.Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (bkFixed, 500,300);

			_calendarBox = new WTK.HBox();
			_calendarBox.WidthRequest = 460;

			lbtitle = new WTK.Label (Language.Translate (5047));
			SkinUtilsUI.Font.SetLabelFont(lbtitle, true, SkinUtilsUI.Font.FontSize.H2);
			lbtitle.SetSizeRequest (500, 30);

			lbDate = new WTK.Label (Language.Translate(5048));
			lbDate.SetSizeRequest (ViewUtils.scale(150), 45);
			lbDate.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbDate, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			_calendarBox.PackStart(lbDate, true, true, 5);
			calendar = new XDctrDateCalendarWT ();
			calendar.SetSizeRequest (ViewUtils.scale(150), 45);
			calendar.Value = Function.GetSessionDateTime();
			calendar.DateChanged += HandleDateChanged;
			calendar.Sensitive = _isEditable;
			_calendarBox.PackStart (calendar, true, true, 5);

			btOk = new XDctrButtonWT (ButtonType.Confirm);
			btOk.HeightRequest = 45;
			btOk.WidthRequest = 120;
			btOk.Clicked += HandleBtOkClicked;

			btCancel = new XDctrButtonWT (ButtonType.Cancel);
			btCancel.HeightRequest = 45;
			btCancel.WidthRequest = 120;
			// Cancel reuses the delete handler, so it clears DueDateInvoice exactly as closing
			// does.
			btCancel.Clicked += (XDctrButtonWT sender) => {OnDeleteEvent(this, null);};
			paymentModeList = new PaymentModeProvider ().GetAll ();
			if (paymentModeList != null) {
				string[] paymentModes;
				paymentModes = new string [paymentModeList.Count];
				// Combo entries keep the list order, so combo.Active is also the index into
				// paymentModeList when OK is pressed.
				for (int i = 0; i < paymentModeList.Count; i++) {
					paymentModes [i] = paymentModeList [i].Description;
				}
				combo = new ComboBoxXD (paymentModes);
				combo.HeightRequest = ViewUtils.scaleHeight(45);
				combo.WidthRequest = ViewUtils.scale(150);
				combo.Changed += HandleComboChanged;

				// For a customer whose key is not "0", the mode matching the customer's default is
				// preselected, and the last match wins. Changing the selection runs
				// HandleComboChanged, which writes to the calendar created above.
				if (GlobalVars.GlobalCustomer.KeyId != "0" && paymentModeList.Count > 0)
				{
					for (int i = 0; i < paymentModeList.Count; i++)
					{
						if (paymentModeList[i].Id == GlobalVars.GlobalCustomer.DefaultPaymentMode)
						{
							combo.Active = i;
						}
					}
				} else {
					combo.Active = 0;
				}
			}
			// Keeps a combo widget available for the layout when the provider returned null.
			if(combo ==null )
			{
				combo = new ComboBoxXD();
			}
			// Marking every key press as handled stops the keyboard from changing the combo
			// selection; Enter and Escape are handled on key release by the dialog instead.
			combo.KeyPressEvent += (object o, WTK.KeyPressEventArgs args) => {
				args.RetVal = true;
			};
			combo.ModifyFont (PIE.FontDescription.FromString ("Sans " + ViewUtils.scale(16)));
			combo.Sensitive = _isEditable;
			WTK.HBox mode= new WTK.HBox ();
			mode.WidthRequest=460;
			WTK.Label lbMode = new WTK.Label (Language.Translate (1005));
			lbMode.SetSizeRequest (ViewUtils.scale(150), 45);
			lbMode.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbMode, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			mode.PackStart (lbMode, true, true, 5);
			mode.PackStart (combo, true, true, 5);

			bkFixed.Put (lbtitle, 0,20);
			bkFixed.Put (mode, 10, 90);

			bkFixed.Put (_calendarBox, 10, 150);
			bkFixed.Put (btOk, 350, 230);
			bkFixed.Put (btCancel, 50, 230);

			VBox.Add (bkFixed);
			DeleteEvent += OnDeleteEvent;
			KeyReleaseEvent += HandlerKeyRelease;
			ShowAll ();
		}
		void HandlerKeyRelease(object o, WTK.KeyReleaseEventArgs args)
		{
			// Enter on either keypad or main keyboard acts as OK and Escape acts as cancel, both
			// on key release.
			if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return) {
				HandleBtOkClicked (null);
			}
			if (args.Event.Key == Gdk.Key.Escape)
			{
				OnDeleteEvent (this, null);
			}
		}

		void HandleDateChanged (DateTime date)
		{
			this.duedate = date;
		}

		void HandleBtOkClicked (object sender)
		{
			try
			{

				// Only the date parts are compared, so a due date on the session day passes and
				// one a day earlier is rejected with a message.
				if (duedate.Date < GlobalVars.SessionDate.Date) {
					MessageDG.ShowExclamation ((WTK.Window)this.Parent, Constant.ApplicationName, Language.Translate (15027));
					return;
				}

				GlobalVars.DueDateInvoice = duedate;
				// Throws when the combo has no active entry; the catch below logs it and the
				// dialog stays open.
				PaymentModeId = paymentModeList [combo.Active].Id;
				this.Respond (WTK.ResponseType.Accept);
				Destroy ();
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		void HandleComboChanged (object sender, EventArgs e)
		{
			// The mode is looked up by its description text. With IncrementDays 30 the due date
			// becomes the session date plus 30 days; with no match it is the session date itself.
			PaymentModeBE paymentM = paymentModeList.FirstOrDefault (s => s.Description == combo.ActiveText);

			if (paymentM != null) {
				duedate = Function.GetSessionDateTime().AddDays(paymentM.IncrementDays);
			} else {
				duedate = Function.GetSessionDateTime();
			}

			calendar.Value = duedate;
		}

		protected void OnDeleteEvent (object o, WTK.DeleteEventArgs args)
		{
			// MinValue tells callers reading DueDateInvoice that no due date was chosen.
			GlobalVars.DueDateInvoice = DateTime.MinValue;
			Destroy ();
		}

	}
}
