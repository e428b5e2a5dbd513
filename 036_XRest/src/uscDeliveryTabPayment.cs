/*
 * Builds the payment tab of the delivery screen as a GTK container. The left column holds the
 * delivery, fee, tax, payment-type, VAT, discount, observation and address controls. The right
 * column holds the time labels, the bill breakdown, the change area and the cancel and send
 * buttons. Most user actions are passed to the shared DeliveryTabPaymentHelper instance with this
 * control as the argument, and the helper can reach the public widget fields through it. A
 * keyboard button is enabled by focus events and opens a numeric or text keyboard for the widget
 * that last took focus.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using UI = Gtk.Builder.ObjectAttribute;
using RalnoRa.Entities;
using System.Timers;
using NLog;
using System.Linq;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Composite control hosted by the delivery screen. Its widgets are public fields so that code
	/// receiving this control, such as the helper calls below, can read and change them.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class uscDeliveryTabPayment : BinContainer
	{
		/// <summary>
		/// Owner window passed to the delivery-fee keyboard.
		/// </summary>
		public Gtk.Window parent;
		/// <summary>
		/// Owning delivery screen. CancelOrder is invoked on it directly, and it is the parent for
		/// the numeric and text keyboards.
		/// </summary>
		public DeliveryUI deliveryUI;
		/// <summary>
		/// Opens an on-screen keyboard. ActivateKeyboard enables it only while a supported field
		/// has focus.
		/// </summary>
		private XDctrButtonWT keyboardButton;
		/// <summary>
		/// Last widget recorded by ActivateKeyboard and read by OpenKeyboard. It is not reset when
		/// focus moves to an unsupported widget; only the button is disabled.
		/// </summary>
		private object currentFocusedObject;
		Fixed fixesPayment;
		public Entry entryT3Vat;
		public ButtonXD btnT3DeliveryTax;
		public XDctrButtonWT btnT3Vat;
		public XDctrButtonWT btnT3Taxes;
		public XDctrButtonWT btnT3IsDelivery;
		public XDctrButtonWT btnT3DiscountType;
		public EntryXD entryT3Discount;
		public TextView textviewT3Observation;
		public TextView textviewT3Address;
		public Label labelT3Subtotal;
		public Label labelT3DeliveryTax;
		public Label labelT3Discount;
		public Label labelT3LineDiscounts;
		public Label labelT3Total;
		public Label labelT3Exchange;
		public Label labelT3Repique;
		public Label labelT3Canceled;
		public Label labelT3ProductionTime;
		public Label labelT3DeliveryTime;
		public Label labelT3TotalTime;
		public XDctrButtonWT btnT3CancelOrder;
		public XDctrButtonWT btnT3SendOrder;
		public Gtk.Table tableT3Payment;
		int winWidth = 1024;
		int winHeight = 768;

		/// <summary>
		/// Order matters. CreateContent assigns every widget field, then ClearFields writes default
		/// text into those fields and ends with LoadPaymentList, and LoadData calls LoadPaymentList
		/// once more. Construction therefore runs that helper method twice. Add and ShowAll come
		/// last, so the finished tree is shown in one step.
		/// </summary>
		public uscDeliveryTabPayment(Gtk.Window parent, DeliveryUI deliveryUI)
		{
			this.parent = parent;
			this.deliveryUI = deliveryUI;

			// clear variables
			ClearVariables();

			HBox hbox1 = new HBox();

			//create all the screen elements from here
			CreateContent(hbox1);

			//clear all the screen fields
			ClearFields();

			//load the payment types
			LoadData();

			//add the hbox to the container
			Add(hbox1);
			ShowAll();
		}

		/// <summary>
		/// Builds the whole widget tree into hBox. The left side is a framed VBox of five rows. The
		/// right side stacks the time, bill and change sections with the order buttons below them.
		/// Widths go through ViewUtils.scale and heights through ViewUtils.scaleHeight, so the
		/// layout follows the screen size.
		/// </summary>
		void CreateContent(HBox hBox)
		{
			VBox vboxRight = new VBox();

			Label lbOrder = new Label(Language.Translate(20211));
			lbOrder.SetAlignment(0f, 0.5f);
			lbOrder.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

			HBox hbox1 = new HBox();
			Label label1 = new Label("  " + Language.Translate(20044) + ":");
			label1.SetAlignment(0f, 0.5f);
			label1.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
			label1.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			// Delivery toggle. Its click is handled entirely by the helper, and ClearFields
			// restores this text and green background.
			btnT3IsDelivery = new XDctrButtonWT(null, Language.Translate(20276));
			btnT3IsDelivery.Name = "TabPaymentBtnT3IsDelivery";
			btnT3IsDelivery.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			btnT3IsDelivery.SetSizeRequest(ViewUtils.scale(185), ViewUtils.scaleHeight(45));
			btnT3IsDelivery.Clicked += (button) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonIsDeliveryClicked(this);
			};
			hbox1.PackStart(label1, false, false, 3);
			hbox1.PackStart(btnT3IsDelivery, false, false, 3);

			Label label4t3 = new Label("  " + Language.Translate(363) + ":");
			label4t3.SetAlignment(0f, 0.5f);
			label4t3.SetSizeRequest(ViewUtils.scale(110), ViewUtils.scaleHeight(45));
			label4t3.ModifyFont(Pango.FontDescription.FromString("Sans 10"));


			// Delivery fee button whose label text is itself the stored fee: it is parsed back on
			// each click and reset to 0.00 by ClearFields.
			btnT3DeliveryTax = new ButtonXD();
			btnT3DeliveryTax.Name = "TabPaymentBtnT3DeliveryTax";
			btnT3DeliveryTax.Label = "0.00";
			btnT3DeliveryTax.Colors.Text = new Gdk.Color(255, 255, 255);
			btnT3DeliveryTax.ToggleValue = false;
			btnT3DeliveryTax.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(45));
			btnT3DeliveryTax.Clicked += (a) =>
			{
				// The current fee is read back from the label so the keyboard opens at the amount
				// already shown.
				decimal value = 0;
				StringUtils.TryGetDecimal(btnT3DeliveryTax.Label, out value);
				// Permission gate. The keyboard opens when permission groups are off, when the
				// logged-in employee holds the delivery-fee permission, or when the password check
				// for a user with that permission succeeds. Only when all three fail does the
				// click return without effect. Because of short-circuiting, the password prompt
				// appears only after the direct permission check has failed.
				if (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups
					&& !Function.ValidatePermission(DeliveryHelper.Get().NumberEmployeeUser, "xdpos_operations_delivery_deliveryfee")
					&& !DeliveryTabPaymentHelper.VerifyPasswordForUsersThatHavePermission(this, "xdpos_operations_delivery_deliveryfee", null))
					return;
				MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(parent, Language.Translate(13564), value);
				keyboard.OnOKClickedEvent += (nValue) =>
				{
					// The accepted value is written back with two decimals, so entering 5 shows
					// 5.00. Group separators follow the current culture. The helper is then told
					// to recompute from the new fee.
					value = Convert.ToDecimal(nValue);
					btnT3DeliveryTax.Label = value.ToString("N2");
					DeliveryTabPaymentHelper.Get().EntryDeliveryTaxKeyRelease(this);
				};
			};

			// Taxes toggle, uppercase text on green. The click goes straight to the helper.
			btnT3Taxes = new XDctrButtonWT(null, Language.Translate(20280).ToUpper());
			btnT3Taxes.Name = "TabPaymentBtnT3Taxes";
			btnT3Taxes.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(45));
			btnT3Taxes.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			btnT3Taxes.Clicked += (button) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonTaxesClicked(this);
			};

			hbox1.PackStart(label4t3, false, false, 0);
			hbox1.PackStart(btnT3DeliveryTax, true, true, 3);
			hbox1.PackStart(btnT3Taxes, true, true, 3);

			HBox hbox2 = new HBox();
			Label label2t3 = new Label("  " + Language.Translate(14024) + ":");
			label2t3.SetAlignment(0f, 0f);
			label2t3.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
			label2t3.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			hbox2.PackStart(label2t3, false, false, 3);
			// Payment-type grid of 3 rows and 4 equal-sized cells. It is created empty and framed
			// in the second row, which is the only row that expands vertically.
			tableT3Payment = new Table(3, 4, true);

			// The shared helper's payment list is replaced with a new empty list while the tab is
			// built, before LoadPaymentList runs later in construction.
			DeliveryTabPaymentHelper.Get().ListPayment = new List<DeliveryPaymentTypeBE>();

			Frame framePayment = new Frame();
			framePayment.Add(tableT3Payment);
			hbox2.PackStart(framePayment, true, true, 3);

			HBox hbox4 = new HBox();
			Label label6t3 = new Label("  " + Language.Translate(2513) + ":");
			label6t3.SetAlignment(0f, 0.5f);
			label6t3.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
			label6t3.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			hbox4.PackStart(label6t3, false, false, 3);

			// VAT entry. The name XDctrNumbersEntry makes OpenKeyboard choose the numeric
			// keyboard. ActivateKeyboard is attached to FocusInEvent here and again below, so it
			// runs twice per focus-in, with the second run repeating the first's result.
			entryT3Vat = new Entry();
			entryT3Vat.Name = "XDctrNumbersEntry";
			entryT3Vat.FocusInEvent += ActivateKeyboard;
			entryT3Vat.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(45));
			entryT3Vat.Xalign = 1f;
			entryT3Vat.FocusInEvent += ActivateKeyboard;
			hbox4.PackStart(entryT3Vat, false, false, 3);
			// VAT button on an orange background. ClearFields restores this text and color after
			// the helper's handling.
			btnT3Vat = new XDctrButtonWT(null, Language.Translate(20279).ToUpper());
			btnT3Vat.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(45));
			btnT3Vat.LabelBackground = new Gdk.Color(206, 98, 0);
			btnT3Vat.Clicked += (a) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonUseVatClicked(this);
			};
			hbox4.PackStart(btnT3Vat, false, false, 3);

			Label labelDiscount = new Label("  " + Language.Translate(20011) + ":");
			labelDiscount.SetAlignment(0f, 0.5f);
			labelDiscount.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(45));
			labelDiscount.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			// Discount entry, decimal-formatted and given the same name, so it also gets the
			// numeric keyboard. Its Changed handler fires on text assigned in code as well as
			// typed text, including values written by OpenKeyboard and ClearFields, so the helper
			// recomputes the discount in those cases too.
			entryT3Discount = new EntryXD();
			entryT3Discount.Name = "XDctrNumbersEntry";
			entryT3Discount.Format = EntryXD.FormatType.Decimal;
			entryT3Discount.HasFrame = true;
			entryT3Discount.FocusInEvent += ActivateKeyboard;
			entryT3Discount.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(45));
			entryT3Discount.Xalign = 1f;
			entryT3Discount.Changed += (a, b) =>
			{
				DeliveryTabPaymentHelper.Get().EntryDiscountKeyRelease(this);
			};
			entryT3Discount.FocusGrabbed += (a, b) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonDiscountFocusGrabbed(this);
			};
			// Discount mode button. Its text switches between the currency symbol and a percent
			// sign.
			btnT3DiscountType = new XDctrButtonWT(null, GlobalVars.GlobalCurrency.Symbol);
			btnT3DiscountType.Name = "TabPaymentBtnT3DiscountType";
			btnT3DiscountType.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(45));
			btnT3DiscountType.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			btnT3DiscountType.Clicked += (a) =>
			{
				// The text is flipped before the helper is called, so the helper sees the new
				// mode. Starting from the currency symbol, one click shows % and a second click
				// shows the symbol again.
				btnT3DiscountType.Text = btnT3DiscountType.Text.Contains("%") ? GlobalVars.GlobalCurrency.Symbol : "%";
				DeliveryTabPaymentHelper.Get().ButtonDiscountTypeClicked(this);
			};
			// Full-discount shortcut. It is created insensitive, so it reacts only if other code
			// enables it.
			XDctrButtonWT btnT3100Discount = new XDctrButtonWT(null, "100%");
			btnT3100Discount.Name = "TabPaymentBtnT3100Discount";
			btnT3100Discount.SetSizeRequest(ViewUtils.scale(64), ViewUtils.scaleHeight(45));
			btnT3100Discount.LabelBackground = new Gdk.Color(206, 98, 0);
			btnT3100Discount.Clicked += (a) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonDiscount100Clicked(this);
			};
			btnT3100Discount.Sensitive = false;
			hbox4.PackStart(labelDiscount, true, true, 0);
			hbox4.PackStart(entryT3Discount, true, true, 3);
			hbox4.PackStart(btnT3DiscountType, true, true, 3);
			hbox4.PackStart(btnT3100Discount, true, true, 3);

			HBox hbox5 = new HBox();
			Label label7t3 = new Label("  " + Language.Translate(827) + ":");
			label7t3.SetAlignment(0f, 0f);
			label7t3.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
			label7t3.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			hbox5.PackStart(label7t3, false, false, 3);
			// With AcceptsTab off, Tab moves focus instead of inserting a tab into the observation
			// text.
			textviewT3Observation = new TextView();
			textviewT3Observation.AcceptsTab = false;
			textviewT3Observation.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(90));
			textviewT3Observation.WrapMode = WrapMode.Word;
			textviewT3Observation.FocusInEvent += ActivateKeyboard;
			Frame frametextviewT3Observation = new Frame();
			frametextviewT3Observation.Add(textviewT3Observation);
			frametextviewT3Observation.WidthRequest = ViewUtils.scale(468);
			frametextviewT3Observation.HeightRequest = ViewUtils.scaleHeight(80);
			hbox5.PackStart(frametextviewT3Observation, true, true, 3);

			HBox hbox6 = new HBox();
			Label label8t3 = new Label("  " + Language.Translate(2504) + ":");
			label8t3.SetAlignment(0f, 0f);
			label8t3.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
			label8t3.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			hbox6.PackStart(label8t3, false, false, 3);
			// The address view is insensitive, so it cannot be typed into here. ClearFields
			// empties its buffer.
			textviewT3Address = new TextView();
			textviewT3Address.AcceptsTab = false;
			textviewT3Address.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(90));
			textviewT3Address.Sensitive = false;
			textviewT3Address.WrapMode = WrapMode.Word;
			textviewT3Address.FocusInEvent += ActivateKeyboard;
			Frame frametextviewT3Address = new Frame();
			frametextviewT3Address.Add(textviewT3Address);
			frametextviewT3Address.WidthRequest = ViewUtils.scale(468);
			frametextviewT3Address.HeightRequest = ViewUtils.scaleHeight(35);

			// Starts the keyboard flow. OpenKeyboard does nothing until a supported widget has
			// reported focus.
			keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			keyboardButton.Clicked += OpenKeyboard;

			hbox6.PackStart(frametextviewT3Address, true, true, 3);
			hbox6.PackStart(keyboardButton, true, true, 3);

			// Only the payment row expands, so any extra height goes to the payment grid. The
			// padding is scaled as well.
			vboxRight.PackStart(hbox1, false, false, (uint)ViewUtils.scale(8));
			vboxRight.PackStart(hbox2, true, true, (uint)ViewUtils.scale(8));
			vboxRight.PackStart(hbox4, false, false, (uint)ViewUtils.scale(8));
			vboxRight.PackStart(hbox5, false, false, (uint)ViewUtils.scale(8));
			vboxRight.PackStart(hbox6, false, false, (uint)ViewUtils.scale(8));

			Frame frame1 = new Frame();
			frame1.Add(vboxRight);

			VBox vbox1 = new VBox();
			vbox1.PackStart(lbOrder, false, false, 5);
			vbox1.PackStart(frame1, true, true, 5);

			hBox.PackStart(vbox1, true, true, 0);

			// The right side starts here: time, bill and change sections, each a caption label
			// above a fixed-size frame.
			Label lbTime = new Label(" " + Language.Translate(4192));
			lbTime.SetAlignment(0f, 0.5f);
			lbTime.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

			VBox vboxTime = new VBox();

			HBox hboxProduction = new HBox();
			Label lbProduction = new Label("   " + Language.Translate(20212));
			lbProduction.WidthRequest = ViewUtils.scale(180);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxProduction.PackStart(lbProduction, false, false, 3);
			// Production, delivery and total time labels start at 00:00 but are emptied by
			// ClearFields during construction.
			labelT3ProductionTime = new Label("00:00");
			labelT3ProductionTime.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3ProductionTime.Xalign = 1f;
			labelT3ProductionTime.WidthRequest = ViewUtils.scale(90);
			hboxProduction.PackStart(labelT3ProductionTime, false, false, 3);
			vboxTime.PackStart(hboxProduction, true, true, 5);

			HBox hboxDelivery = new HBox();
			lbProduction = new Label("   " + Language.Translate(20278));
			lbProduction.WidthRequest = ViewUtils.scale(180);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxDelivery.PackStart(lbProduction, false, false, 3);
			labelT3DeliveryTime = new Label("00:00");
			labelT3DeliveryTime.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3DeliveryTime.Xalign = 1f;
			labelT3DeliveryTime.WidthRequest = ViewUtils.scale(90);
			hboxDelivery.PackStart(labelT3DeliveryTime, false, false, 3);
			vboxTime.PackStart(hboxDelivery, true, true, 5);

			HBox hboxTotalTime = new HBox();
			lbProduction = new Label("  " + Language.Translate(10202));
			lbProduction.WidthRequest = ViewUtils.scale(180);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 16"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxTotalTime.PackStart(lbProduction, false, false, 3);
			labelT3TotalTime = new Label("00:00");
			labelT3TotalTime.ModifyFont(Pango.FontDescription.FromString("Sans 18"));
			labelT3TotalTime.Xalign = 1f;
			labelT3TotalTime.WidthRequest = ViewUtils.scale(90);
			hboxTotalTime.PackStart(labelT3TotalTime, false, false, 3);
			vboxTime.PackStart(hboxTotalTime, true, true, 5);

			Frame frameTime = new Frame();
			frameTime.Add(vboxTime);
			frameTime.WidthRequest = ViewUtils.scale(340);
			frameTime.HeightRequest = ViewUtils.scaleHeight(140);


			VBox vboxBill = new VBox();
			vboxBill.PackStart(lbTime, false, false, 5);
			vboxBill.PackStart(frameTime, false, false, 0);
			Label lbBill = new Label(" " + Language.Translate(10153));
			lbBill.SetAlignment(0f, 0.5f);
			lbBill.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

			VBox vbinbox = new VBox();


			HBox hboxSubTotal = new HBox();
			lbProduction = new Label("   " + Language.Translate(10002) + " (+)");
			lbProduction.WidthRequest = ViewUtils.scale(200);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxSubTotal.PackStart(lbProduction, false, false, 3);
			// Bill amounts start as plain 0.00 and are right-aligned so the figures line up in a
			// column.
			labelT3Subtotal = new Label("0.00");
			labelT3Subtotal.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3Subtotal.SetAlignment(1f, 0.5f);
			labelT3Subtotal.WidthRequest = ViewUtils.scale(70);
			hboxSubTotal.PackStart(labelT3Subtotal, false, false, 3);
			vbinbox.PackStart(hboxSubTotal, true, true, 5);

			HBox hboxDeliveryTax = new HBox();
			lbProduction = new Label("   " + Language.Translate(20278) + " (+)");
			lbProduction.WidthRequest = ViewUtils.scale(200);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxDeliveryTax.PackStart(lbProduction, false, false, 3);
			labelT3DeliveryTax = new Label("0.00");
			labelT3DeliveryTax.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3DeliveryTax.SetAlignment(1f, 0.5f);
			labelT3DeliveryTax.WidthRequest = ViewUtils.scale(70);
			hboxDeliveryTax.PackStart(labelT3DeliveryTax, false, false, 3);
			vbinbox.PackStart(hboxDeliveryTax, true, true, 5);

			HBox hboxDiscountLine = new HBox();
			lbProduction = new Label("   " + Language.Translate(14304) + " (-)");
			lbProduction.WidthRequest = ViewUtils.scale(200);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxDiscountLine.PackStart(lbProduction, false, false, 3);
			labelT3LineDiscounts = new Label("0.00");
			labelT3LineDiscounts.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3LineDiscounts.SetAlignment(1f, 0.5f);
			labelT3LineDiscounts.WidthRequest = ViewUtils.scale(70);
			hboxDiscountLine.PackStart(labelT3LineDiscounts, false, false, 3);
			vbinbox.PackStart(hboxDiscountLine, true, true, 5);

			HBox hboxDiscount = new HBox();
			lbProduction = new Label("   " + Language.Translate(20011) + " (-)");
			lbProduction.WidthRequest = ViewUtils.scale(200);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxDiscount.PackStart(lbProduction, false, false, 3);
			labelT3Discount = new Label("0.00");
			labelT3Discount.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3Discount.SetAlignment(1f, 0.5f);
			labelT3Discount.WidthRequest = ViewUtils.scale(70);
			hboxDiscount.PackStart(labelT3Discount, false, false, 3);
			vbinbox.PackStart(hboxDiscount, true, true, 5);

			HBox hboxCancel = new HBox();
			lbProduction = new Label("   " + Language.Translate(20213) + "   ");
			lbProduction.WidthRequest = ViewUtils.scale(200);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxCancel.PackStart(lbProduction, false, false, 3);
			labelT3Canceled = new Label("0.00");
			labelT3Canceled.ModifyFont(Pango.FontDescription.FromString("Sans 14"));
			labelT3Canceled.SetAlignment(1f, 0.5f);
			labelT3Canceled.WidthRequest = ViewUtils.scale(70);
			hboxCancel.PackStart(labelT3Canceled, false, false, 3);
			vbinbox.PackStart(hboxCancel, true, true, 5);

			HBox hboxT3Total = new HBox();
			lbProduction = new Label("  " + Language.Translate(10202));
			lbProduction.WidthRequest = ViewUtils.scale(150);
			lbProduction.ModifyFont(Pango.FontDescription.FromString("Sans 16"));
			lbProduction.SetAlignment(0f, 0.5f);
			hboxT3Total.PackStart(lbProduction, false, false, 3);
			// The total starts as zero formatted with the currency mask, unlike the plain 0.00 on
			// the other bill lines.
			labelT3Total = new Label((0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true)));
			labelT3Total.ModifyFont(Pango.FontDescription.FromString("Sans 18"));
			labelT3Total.SetAlignment(1f, 0.5f);
			labelT3Total.WidthRequest = ViewUtils.scale(120);
			hboxT3Total.PackStart(labelT3Total, false, false, 3);
			vbinbox.PackStart(hboxT3Total, true, true, 5);

			Frame frameBill = new Frame();
			frameBill.Add(vbinbox);
			frameBill.WidthRequest = ViewUtils.scale(340);
			frameBill.HeightRequest = ViewUtils.scaleHeight(200);
			VBox vboxBill1 = new VBox();
			vboxBill1.PackStart(lbBill, false, false, 5);
			vboxBill1.PackStart(frameBill, false, false, 0);
			vboxBill.PackStart(vboxBill1, false, false, 0);

			Label lbToChange = new Label(" " + Language.Translate(14238));
			lbToChange.SetAlignment(0f, 0.5f);
			lbToChange.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

			Frame frameChange = new Frame();
			frameChange.WidthRequest = ViewUtils.scale(340);
			frameChange.HeightRequest = ViewUtils.scaleHeight(120);
			// Client country code 55 gets a two-row change area with an extra Repique amount. Any
			// other code shows only the change amount in the frame.
			if (SolroMex.ClientCountryCode == 55)
			{
				lbToChange.LabelProp = " " + Language.Translate(14238) + " / Repique";
				VBox vbox = new VBox();

				HBox hboxExchange = new HBox();
				vbox.PackStart(hboxExchange, true, true, 0);
				// These labels use a fixed width of 120 rather than a value scaled through
				// ViewUtils.scale.
				Label lbl = new Label(Language.Translate(14238)) { WidthRequest = 120 };
				lbl.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
				lbl.SetAlignment(0f, 0.5f);
				hboxExchange.PackStart(lbl, false, false, 0);
				labelT3Exchange = new Label((0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true)));
				labelT3Exchange.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
				labelT3Exchange.SetAlignment(0.5f, 0.5f);
				hboxExchange.PackStart(labelT3Exchange, true, true, 0);
				frameChange.Add(vbox);

				var hboxRepique = new HBox();
				vbox.PackStart(hboxRepique, true, true, 0);
				lbl = new Label("Repique") { WidthRequest = 120 };
				lbl.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
				lbl.SetAlignment(0f, 0.5f);
				hboxRepique.PackStart(lbl, false, false, 0);
				labelT3Repique = new Label((0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true)));
				labelT3Repique.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
				labelT3Repique.SetAlignment(0.5f, 0.5f);
				hboxRepique.PackEnd(labelT3Repique, true, true, 0);
			}
			else
			{
				// labelT3Repique is still created here even though it is added to no container.
				// This lets ClearFields set its text without a null check in every country.
				labelT3Repique = new Label();
				labelT3Exchange = new Label((0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true)));
				labelT3Exchange.ModifyFont(Pango.FontDescription.FromString("Sans 25"));
				labelT3Exchange.SetAlignment(0.5f, 0.5f);
				frameChange.Add(labelT3Exchange);
			}

			VBox vboxChange = new VBox();
			vboxChange.PackStart(lbToChange, false, false, 5);
			vboxChange.PackStart(frameChange, true, true, 0);

			vboxBill.PackStart(vbinbox, false, false, 0);



			// Cancel calls DeliveryUI.CancelOrder directly instead of going through the helper.
			btnT3CancelOrder = new XDctrButtonWT(ButtonType.Cancel);
			btnT3CancelOrder.Name = "TabPaymentBtnT3CancelOrder";
			btnT3CancelOrder.WidthRequest = ViewUtils.scale(DeliveryUI.buttonWidth);
			btnT3CancelOrder.Text = Language.Translate(13515);
			btnT3CancelOrder.LabelBackground = new Gdk.Color(0xCe, 0x62, 0x00);
			btnT3CancelOrder.Clicked += (button) =>
			{
				deliveryUI.CancelOrder();
			};

			btnT3SendOrder = new XDctrButtonWT(ButtonType.Send);
			btnT3SendOrder.Name = "TabPaymentBtnT3SendOrder";
			btnT3SendOrder.WidthRequest = ViewUtils.scale(DeliveryUI.buttonWidth);
			btnT3SendOrder.Text = Language.Translate(20215);
			// Sending the order is left entirely to the helper, which receives this control.
			btnT3SendOrder.Clicked += (a) =>
			{
				DeliveryTabPaymentHelper.Get().ButtonSendOrderClicked(this);
			};

			// PackEnd puts the first packed widget at the far end, so Send sits rightmost with
			// Cancel to its left.
			HBox hboxOrder = new HBox();
			hboxOrder.HeightRequest = ViewUtils.scaleHeight(50);
			hboxOrder.PackEnd(btnT3SendOrder, false, false, 0);
			hboxOrder.PackEnd(btnT3CancelOrder, false, false, 5);

			vboxChange.PackStart(hboxOrder, false, false, 5);

			vboxBill.PackStart(vboxChange, true, true, 0);

			hBox.PackStart(vboxBill, false, false, 0);
		}

		void LoadData()
		{
			// Asks the helper to load the payment types for this control. ClearFields also ends
			// with this call.
			DeliveryTabPaymentHelper.Get().LoadPaymentList(this);
		}

		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first and enabled again only when the sender's exact runtime
			// type is Entry, EntryXD, TextView or FormatedEntryWT and the sender holds focus.
			// Because the checks compare exact types, subclasses of these do not enable the
			// keyboard.
			keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Entry) || sender.GetType() == typeof(EntryXD))
			{
				// EntryXD is handled through the Entry cast, so this branch relies on EntryXD
				// being an Entry.
				if ((sender as Entry).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
			else if (sender.GetType() == typeof(TextView))
			{
				if ((sender as TextView).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
			else if (sender.GetType() == typeof(FormatedEntryWT))
			{
				if ((sender as FormatedEntryWT).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
		}

		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			// Entries named XDctrNumbersEntry get the numeric keyboard. Both entries built in this
			// class carry that name. Other entries and text views get the full text keyboard,
			// which is bound to the widget by reference.
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Entry) || currentFocusedObject.GetType() == typeof(EntryXD))
				{
					Entry entrylocal = currentFocusedObject as Entry;
					if (entrylocal.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT numericKeyboardDel = new XDctrNumericKeyboardWT(deliveryUI, "");
						// The keyboard's Run result is cast to decimal and written with plain
						// ToString. For the discount entry, this assignment fires its Changed
						// handler and triggers a recompute.
						decimal retorno = (decimal)numericKeyboardDel.Run();
						entrylocal.Text = retorno.ToString();
						return;
					}

					Entry entry = currentFocusedObject as Entry;
					// The full keyboard receives the entry by reference. After it is created,
					// ShowAll is called on this tab before returning.
					KeyboardWT keyboard = new KeyboardWT(deliveryUI, ref entry, false);
					ShowAll();
					return;
				}
				if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView entry = currentFocusedObject as TextView;
					KeyboardWT keyboard = new KeyboardWT(deliveryUI, ref entry, false);
					// Only the text-view keyboard is made modal.
					keyboard.Modal = true;
					return;
				}
			}
		}

		#region Clear Methods

		/// <summary>
		/// Empty. It is called first in the constructor, before any widget exists.
		/// </summary>
		public void ClearVariables()
		{
		}

		//clear all the screen fields
		public void ClearFields()
		{
			// Returns every field to its start state. Amounts become 0.00 or the currency-masked
			// zero, time labels become empty text, and buttons get their default texts and colors.
			// Every widget field is dereferenced, so CreateContent must have run first.
			entryT3Vat.Text = "";
			entryT3Discount.Text = "";
			btnT3DeliveryTax.Label = "0.00";
			labelT3Subtotal.Text = "0.00";
			labelT3DeliveryTax.Text = "0.00";
			labelT3Discount.Text = "0.00";
			labelT3LineDiscounts.Text = "0.00";
			labelT3Canceled.Text = "0.00";
			labelT3Total.Text = (0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
			labelT3Exchange.Text = (0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
			labelT3Repique.Text = (0).ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
			labelT3DeliveryTime.Text = "";
			labelT3ProductionTime.Text = "";
			labelT3TotalTime.Text = "";
			btnT3CancelOrder.Text = Language.Translate(13515);
			btnT3Vat.Text = Language.Translate(20279).ToUpper();
			// Restores the orange VAT background and the green backgrounds below. These match the
			// colors set in CreateContent.
			btnT3Vat.LabelBackground = new Gdk.Color(206, 98, 0);
			btnT3DiscountType.Text = GlobalVars.GlobalActualCurrency.Symbol;
			btnT3DiscountType.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			btnT3Taxes.Text = Language.Translate(20280).ToUpper();
			btnT3Taxes.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			btnT3IsDelivery.Text = Language.Translate(20276);
			btnT3IsDelivery.LabelBackground = new Gdk.Color(0x3e, 0x91, 0x00);
			textviewT3Address.Buffer.Text = "";
			textviewT3Observation.Buffer.Text = "";
			// Re-enables the delivery, taxes and fee controls so a new order starts with them
			// usable.
			btnT3IsDelivery.Sensitive = true;
			btnT3Taxes.Sensitive = true;
			btnT3DeliveryTax.Sensitive = true;

			// Payment types are reloaded last, after every field has been reset.
			DeliveryTabPaymentHelper.Get().LoadPaymentList(this);
		}

		#endregion
	}
}
