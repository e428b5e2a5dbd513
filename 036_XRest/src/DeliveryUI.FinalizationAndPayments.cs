/*
 * Drives the delivery dialog's closing tab: it loads a delivery order into the tab 5 fields, draws
 * the payment-type button grids for tabs 3 and 5, keeps the change and difference figures current,
 * and finalizes the order. State is shared through the DeliveryHelper singleton's
 * CurrentDeliveryStatusBE and CurrentCustomer, which LoadDataT5 sets and the finish handler reads,
 * and through the payment lists the grids draw and the click handlers edit. Finishing a take-away
 * order goes through the fiscal print call. Finishing a delivery order first sends it if needed,
 * then rewrites the document's payment details. Both paths then mark the delivery finished, save
 * the customer note and go back to tab 3.
 */
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Framework;
using Constant = RalnoRa.Utils.Constant;
using GdkColor = Gdk.Color;
using GtkTable = Gtk.Table;

namespace XRest
{
	public partial class DeliveryUI : Dialog, IIcBoxListener, IDisposable
	{
		private void LoadDataT5(DeliveryStatusBE deliveryStatusBE)
		{
			DeliveryHelper.Get().CurrentDeliveryStatusBE = deliveryStatusBE;
			// The customer is matched by KeyId in the global entity list; the occurrence note at
			// the end of this method is read from it.
			DeliveryHelper.Get().CurrentCustomer = GlobalVars.GlobalListEntity.Find(l => l.KeyId == deliveryStatusBE.CustomerKeyId);

			labelT5OrderNumber.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.DocOrderNumber.ToString();
			labelT5ClientName.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.CustomerName;
			labelT5ClientAddress.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.CustomerAddress;
			FormatLabel(ref labelT5OrderNumber, true);
			FormatLabel(ref labelT5ClientName, true);
			FormatLabel(ref labelT5ClientAddress, true);

			labelT5DeliveryManName.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.DeliveryEmployeeName;
			labelT5DeliveryManPhone.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.DeliveryEmployeePhone;
			labelT5DeliveryManTime.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.DeliveryTime + " min";
			FormatLabel(ref labelT5DeliveryManName, true);
			FormatLabel(ref labelT5DeliveryManPhone, true);
			FormatLabel(ref labelT5DeliveryManTime, true);

			// PaymentTypeId and PaymentTypeValue are parallel ';'-separated lists, so the i-th id
			// pairs with the i-th value: "1;3" with "20.00;15.50" gives button 1 a price of 20.00
			// and button 3 a price of 15.50.
			var count = 0; {
				var paymentTypeId = DeliveryHelper.Get().CurrentDeliveryStatusBE;
				if (!string.IsNullOrEmpty(paymentTypeId.PaymentTypeId) && !string.IsNullOrEmpty(DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeValue)) {
					var splitPaymentId = DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeId.Split(';');
					var splitPaymentValue = DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeValue.Split(';');
					count = splitPaymentId.Count();

					for (var i = 0; i < count; i++) {
						// Ids with no matching button are skipped; a matched button is swapped for
						// a selected copy that carries the stored price, and FillPaymentTable
						// re-sorts the list by description.
						var payButton = listT5Payment.Find(l => l.Id == splitPaymentId[i]);
						if (payButton != null) {
							var newPayButton = new DeliveryPaymentTypeBE {
								Id = splitPaymentId[i],
								Description = payButton.Description,
								Type = payButton.Type,
								Price = StringUtils.StringToDecimal(splitPaymentValue[i]),
								Selected = true
							};

							listT5Payment.Remove(payButton);
							listT5Payment.Add(newPayButton);
						}
					}
				}
			}
			FillPaymentTable(tableT5Payment, listT5Payment, 5);

			labelT5DeliveryTax.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.DeliveryTaxValue.ToString("0.00");
			labelT5TotalValue.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.TotalValue.ToString("0.00");
			entryT5Exchange.Text = DeliveryHelper.Get().CurrentDeliveryStatusBE.ExchangeValue.ToString("0.00");
			labelT5Repique.LabelProp = DeliveryHelper.Get().CurrentDeliveryStatusBE.RepiqueValue.ToString("0.00");
			// The difference starts at zero, so the finish check passes until the change entry is
			// edited.
			labelT5TotalDiferences.Text = "0.00";
			textviewT5Occurrence.Buffer.Text = DeliveryHelper.Get().CurrentCustomer.DeliveryOccurrence;
		}

		private void OnButtonT5FinishClicked(XDctrButtonWT button)
		{
			try
			{
				if (!currentUser.CheckActionPermission("xdpos_operations_delivery_finalize"))
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
					return;
				}

				if (DeliveryHelper.Get().CurrentDeliveryStatusBE == null)
				{
					MessageDG.ShowExclamation(this, Language.Translate(20272), Language.Translate(20299));
					return;
				}

				// Index -1 means nothing is chosen; index 0 is accepted only while offline.
				if (_destinationCashierComboBox.Active == -1 || (!GlobalVars.IsOffline && _destinationCashierComboBox.Active == 0))
				{
					MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46330));
					return;
				}

				try
				{
					// This reads the label that OnEntryT5ExchangeKey keeps current; any non-zero
					// amount blocks finishing, and its sign picks which message is shown.
					var diference = StringUtils.StringToDecimalIgnoreErrors(labelT5TotalDiferences.LabelProp);
					if (diference != 0)
					{
						var sError = Language.Translate(42585) + "\n\n";
						sError += diference > 0 ? Language.Translate(40652) : Language.Translate(40653);
						sError += ": " + Math.Abs(diference).ToString("0.00");

						MessageDG.ShowExclamation(this, Constant.ApplicationName, sError);
						return;
					}
				}
				catch (Exception) { }

				//Check if is to take away, finish order
				if (DeliveryHelper.Get().CurrentDeliveryStatusBE.IsDelivery == 0) {
					// For take-away, the payments are stored and the change is worked out as
					// selected payments minus the total: 50.00 received against 42.50 gives 7.50.
					DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeId = GetPaymentTypeId(listT5Payment);
					DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeValue = GetPaymentTypeValue(listT5Payment);

					var totalValue = DeliveryHelper.Get().CurrentDeliveryStatusBE.TotalValue;
					var valueReceived = listT5Payment.Where(x => x.Selected).Sum(x => x.Price);
					var exchangeValue = valueReceived - totalValue;
					DeliveryHelper.Get().CurrentDeliveryStatusBE.ExchangeValue = exchangeValue;

					var currentTerminal = _terminalProvider.Get(IniFile.Terminal);
					// If the fiscal call reports failure, the method stops here before the
					// delivery record is changed.
					if (!CallFContaWithDeliveryPrint(DeliveryHelper.Get().CurrentDeliveryStatusBE, GetCashierAccountByIndex(_destinationCashierComboBox.Active))) {
						return;
					}

					// The record is reloaded so that the status update at the end works on the
					// stored state.
					DeliveryHelper.Get().CurrentDeliveryStatusBE = _deliveryProvider.Get(DeliveryHelper.Get().CurrentDeliveryStatusBE.Id);

				} else {
					//Check if is to delivery, finish order

					var currentErp = DeliveryHelper.Get().CurrentDeliveryStatusBE;
					// Only orders that are still new or in progress are sent before finalizing;
					// orders in later states go straight on to the payment rewrite.
					if (currentErp.DeliveryStatus == (int)DeliveryOrderStatus.Empty ||
						currentErp.DeliveryStatus == (int)DeliveryOrderStatus.InProgress) {
						if (!TryFinalizeOrder(DeliveryHelper.Get().CurrentDeliveryStatusBE)) {
							return;
						}
					}

					DeliveryHelper.Get().CurrentDeliveryStatusBE = _deliveryProvider.Get(DeliveryHelper.Get().CurrentDeliveryStatusBE.Id);


					var documentNumber = 0;
					var documentSerieId = 0;
					var rasterType = 0;

					var documentHeaderBo = new DocumentHeaderBO(_currentDb);
					documentHeaderBo.GetDocumentFieldsFromHeader(DeliveryHelper.Get().CurrentDeliveryStatusBE.HeaderGuid, ref documentNumber, ref documentSerieId, ref rasterType);

					// All three fields still zero means the header was not found; the method only
					// logs and returns, without a message.
					if(documentNumber == 0 && documentSerieId == 0 && rasterType == 0)
					{
						Log.Write("[DELIVERY] GetDocumentFieldsFromHeader não encontrou o documento. Forma de pagamento nao alterada [mesa: " + DeliveryHelper.Get().CurrentDeliveryStatusBE.BoardNumber + "]");
						return;
					}
						
					var exchangevalue = StringUtils.StringToDecimalIgnoreErrors(entryT5Exchange.Text);

					var ipds = documentHeaderBo.SelectInvoicePaymentDetailsHeaderList(documentNumber, documentSerieId, rasterType);
					// A missing header throws, and the outer catch shows it as an error.
					var curHeader = _documentHeaderProvider.Get(documentNumber, documentSerieId, rasterType, "documentsheaders") ??
						throw new Exception(Language.Translate(42586));

					decimal newPaidAmount = 0;
					decimal valueLeftCheckingAccount = 0;
					decimal valueLeftMoney = 0;
					// Each positive payment goes either to the checking-account sum or to the paid
					// sum. Cash ("NU") is also added to the cash-machine amount, less the change
					// typed in: 50.00 cash with 5.00 change sends 45.00 to the machine.
					foreach (var payButton in listT5Payment.FindAll(l => l.Price > 0))
					{
						var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == Convert.ToInt32(payButton.Id));
						if (paymentType != null && paymentType.SendToCheckingAccount)
						{
							valueLeftCheckingAccount += payButton.Price;
						}
						else
						{
							newPaidAmount += payButton.Price;
						}

						if (paymentType.PaymentMechanism == "NU")
						{
							valueLeftMoney += payButton.Price;
							if (exchangevalue > 0)
							{
								var exchange = (exchangevalue * -1).ToString("0.00");
								valueLeftMoney -= exchangevalue;
							}
						}
					}

					// The amount put on the checking account may not exceed what the document
					// header records as paid.
					if (valueLeftCheckingAccount > curHeader.PaidAmount)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(40654));
						return;
					}

					if(valueLeftMoney > 0 && CashMachine.HasConfiguredMachine)
					{
						var cashMachineDriverNo = new CashMachineTransactionManager(_currentDb);
						cashMachineDriverNo.Sale(valueLeftMoney);

						// If the cash machine does not complete the sale, nothing below runs, so
						// the payment details stay as they were.
						if (!cashMachineDriverNo.WaitForCompletion())
						{
							return;
						}
					}

					var aux = Math.Round(newPaidAmount + valueLeftCheckingAccount - curHeader.PaidAmount, 2, MidpointRounding.AwayFromZero);
					var isCreditedPayment = aux < 0;
					
					var senderEntity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == curHeader.EntityKeyId);
					var ipdList = GetUpdatedInvoicePaymentDetailsAfterFinishOrder(curHeader);
					// The last positive payment's id becomes the header's payment type; with none,
					// TryParse leaves it at 0.
					int.TryParse(listT5Payment.FindAll(l => l.Price > 0)?.LastOrDefault()?.Id, out var paymentTypeId);

					curHeader.PaymentType = paymentTypeId;
					// The due value is what the header had as paid minus the newly paid amount,
					// floored at zero: 30.00 paid against 20.00 new gives 10.00, and against 35.00
					// new gives 0.
					curHeader.DueValue = curHeader.PaidAmount - newPaidAmount;
					
					if(curHeader.DueValue < 0) 
					{
						curHeader.DueValue = 0;
					}

					// The cashier receipt runs before the old rows are deleted, so a failed
					// response leaves the stored details untouched.
					var returnResponse = ReceiveSalesInCashier(curHeader, ipdList, new BusinessAccountPasswordUIRequester(), GetCashierAccountByIndex(_destinationCashierComboBox.Active));

					if(returnResponse != null && !returnResponse.Success) {
						MessageDG.ShowExclamation(this, Constant.ApplicationName, returnResponse.GetErrorMessage() ?? Language.Translate(10161));
						return;
					}

					var ipdProvider = new InvoicePaymentDetailProvider(_currentDb);
					// The old payment detail rows and the customer's checking-account rows for
					// this document are removed before the new list is saved.
					ipds.ForEach(i => ipdProvider.Delete(i));

					var checkingAccountCustomerProvider = new CheckingAccountCustomerProvider(_currentDb);
					checkingAccountCustomerProvider.Delete(documentNumber, documentSerieId, rasterType);

					ipdList.ForEach(i => ipdProvider.Save(i, true));

					documentHeaderBo.UpdatePaymentType(curHeader.PaymentType, curHeader.DueValue, rasterType, documentSerieId, documentNumber);

					var salesDocumentProvider = new SalesDocumentProvider(_currentDb);
					// A checking-account share is posted as a debit, described by document type,
					// series and number.
					if (valueLeftCheckingAccount > 0)
					{
						salesDocumentProvider.SendToCheckingAccount(
							curHeader,
							CheckingAccountType.Debit,
							curHeader.DocumentTypeDescriptionHolder + " " + curHeader.SerieId + "/" + curHeader.Number,
							senderEntity,
							true);
					}
				}

				// Orders from an external channel are confirmed through their extender before the
				// local record is closed.
				if (CanExternalOrderBeFinalized(DeliveryHelper.Get().CurrentDeliveryStatusBE)) {
					DeliveryExtenderManager.DeliveryConfirmed(DeliveryHelper.Get().CurrentDeliveryStatusBE.ExtenderType,
						DeliveryHelper.Get().CurrentDeliveryStatusBE.ExternalOrderCorrelationId);
				}

				// These fields are written onto the reloaded record, so both branches end with the
				// same finished status, close date and difference.
				DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeId = GetPaymentTypeId(listT5Payment);
				DeliveryHelper.Get().CurrentDeliveryStatusBE.PaymentTypeValue = GetPaymentTypeValue(listT5Payment);
				DeliveryHelper.Get().CurrentDeliveryStatusBE.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.Finished);
				DeliveryHelper.Get().CurrentDeliveryStatusBE.CloseDate = DateTimeDelivery;
				DeliveryHelper.Get().CurrentDeliveryStatusBE.IsSelectedDH = false;
				DeliveryHelper.Get().CurrentDeliveryStatusBE.DiferenceValue = StringUtils.StringToDecimal(labelT5TotalDiferences.Text);
				_deliveryProvider.Update(DeliveryHelper.Get().CurrentDeliveryStatusBE);

				DeliveryHelper.Get().CurrentCustomer.DeliveryOccurrence = textviewT5Occurrence.Buffer.Text;
				var account = DeliveryHelper.Get().CurrentCustomer;
				// A customer whose KeyId is "0" is not saved.
				if (account != null && account.KeyId != "0")
				{
					var curCustomerProvider = new EntityProvider(_currentDb);
					curCustomerProvider.Save(DeliveryHelper.Get().CurrentCustomer, false);
					DataOperationsManager.OnUpdate(DeliveryHelper.Get().CurrentCustomer);
				}

				// Refreshing the grid, clearing tab 5 and switching to tab 3 happen only after
				// every save above has succeeded.
				LoadDeliveryStatusGrid(null, null);
				ClearFieldsT5();
				ChangeTab(3);
				MessageDG.ShowSuccess(this, Language.Translate(67), Language.Translate(20300));
			}
			catch (Exception e)
			{
				Log.Write(e.Message);
				MessageDG.ShowError(this, Language.Translate(65), Language.Translate(20301) + ":\n" + e.Message);
			}
		}

		/// <summary>
		/// Returns true when the order may go on to be finalized. A new order is first marked ready
		/// and then sent; an order in progress is only sent. Any other status returns true without
		/// action.
		/// </summary>
		private bool TryFinalizeOrder(DeliveryStatusBE deliveryStatusBE)
		{
			switch ((DeliveryOrderStatus)deliveryStatusBE.DeliveryStatus) {
				case DeliveryOrderStatus.Empty:
					if (MarkAsReadyOrder(deliveryStatusBE)){
						if (SendOrders(new List<DeliveryStatusBE>() { deliveryStatusBE })) 
							break;
					}
					return false;
				case DeliveryOrderStatus.InProgress:
					if (!SendOrders(new List<DeliveryStatusBE>() { deliveryStatusBE }))
						return false;
					break;
			}

			return true;
		}

		private void OnEntryT5ExchangeKey(object o, KeyReleaseEventArgs args)
		{
			decimal exchangeValue = 0;
			if (string.IsNullOrEmpty(entryT5Exchange.Text))
				return;
			// Commas are turned into dots before parsing, and text that does not parse leaves the
			// difference label as it was.
			if (StringUtils.TryGetDecimal(entryT5Exchange.Text.Replace(",", "."), out exchangeValue)) {
				decimal currentValue = listT5Payment.Sum(l => l.Price);
				decimal totalValue = StringUtils.StringToDecimal(labelT5TotalValue.Text);
				// All listed prices are summed, not only the selected ones, and the change counts
				// as paid out whatever its sign: 50.00 received, 5.00 change and a 45.00 total
				// give 0.00.
				decimal difeValue = currentValue - Math.Abs(exchangeValue) - totalValue;

				labelT5TotalDiferences.Text = difeValue.ToString("0.00");
				// Positive, zero and negative differences each get their own text colour.
				if (difeValue > 0) {
					labelT5TotalDiferences.ModifyFg(StateType.Normal, new GdkColor(0, 109, 151));
				} else if (difeValue == 0) {
					labelT5TotalDiferences.ModifyFg(StateType.Normal, new GdkColor(62, 145, 0));
				} else {
					labelT5TotalDiferences.ModifyFg(StateType.Normal, new GdkColor(206, 98, 0));
				}
			}
		}


		/// <summary>
		/// Rebuilds a payment grid from the list; tabNumber 3 wires the tab 3 handler, and any
		/// other value wires the tab 5 handler.
		/// </summary>
		public void FillPaymentTable(GtkTable table, List<DeliveryPaymentTypeBE> listStruct, int tabNumber)
		{
			uint column = 0, line = 0;

			foreach (Gtk.Widget w in table.Children) {
				table.Remove(w);
			}

			// Sorting changes the caller's list in place, so button order follows the description.
			listStruct.Sort(delegate(DeliveryPaymentTypeBE X, DeliveryPaymentTypeBE Y) { return X.Description.CompareTo(Y.Description); });

			if (listStruct.Count <= 12) {
				table.NRows = 2;
				table.NColumns = 4;
			} else {
				table.NColumns = 5;
				// Above twelve entries the table has five columns, with rows set to the count over
				// five rounded half to even: 13 entries give 2.6, so 3 rows.
				table.NRows = (uint)Math.Round(listStruct.Count / (decimal)5, 0, MidpointRounding.ToEven);
			}

			int count = listStruct.Count;
			for (int i = 0; i < count; i++) {
				DeliveryPaymentTypeBE l = listStruct[i];

				ButtonXD btnPayment = new ButtonXD();
				if (tabNumber == 3) {
					btnPayment.Clicked += OnButtonPaymentClickedTab3;
				} else {
					btnPayment.Clicked += OnButtonPaymentClickedTab5;
				}

				if (l.Selected) {
					// Selected entries show their price below the description on a separate
					// background colour.
					btnPayment.Label = "<span font_desc=\"10\"><b>" + l.Description + "\n[" + l.Price.ToString("0.00") + "]</b></span>";
					btnPayment.Colors.Background = new GdkColor(88, 112, 88);
				} else {
					btnPayment.Label = "<span font_desc=\"9\"><b>" + l.Description + "</b></span>";
					btnPayment.Colors.Background = new GdkColor(88, 116, 152);
				}
				// The "Payment_" prefix plus the id is how OnButtonPaymentClickedTab3 finds the
				// entry again.
				btnPayment.Name = "Payment_" + l.Id;
				btnPayment.Colors.Text = new GdkColor(255, 255, 255);
				btnPayment.ToggleValue = false;
				btnPayment.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(75));
				table.Attach(btnPayment, column, column + 1, line, line + 1);

				column++;
				if (column == table.NColumns) {
					column = 0;
					line++;
				}
			}
			table.ShowAll();

			if (DeliveryShortcutConfig.IsActive)
			{
				// Shortcut keys are bound after the buttons are named, so the bindings can match
				// them by name.
				WidgetUtil.SetElementBindingKeys(table, DeliveryShortcutConfig.BindingKeys.ToDictionary(x => x.Name, x => x));
			}
		}

		public void OnButtonPaymentClickedTab3(ButtonXD button)
		{
			// The entry id comes from the button name with the "Payment_" prefix removed.
			var pay = DeliveryTabPaymentHelper.Get().ListPayment.Find(l => l.Id == button.Name.Replace("Payment_", ""));
			var paymentType = GlobalVars.GlobalListPaymentType.Find(x => x.Id == Convert.ToInt32(pay.Id));
			
			// Checking-account payment types are refused while take-away info is set.
			if(DeliveryTabClientHelper.Get().TakeAwayInfo != null && paymentType.SendToCheckingAccount)
			{
				MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42582, paymentType.Description));
				return;
			}

			var totalReceived = DeliveryTabPaymentHelper.Get().ListPayment.Sum(l => l.Price);
			var total = DeliveryTabPaymentHelper.Get().Total;
			// Once the received sum is over the total, only entries that are already selected can
			// be edited.
			if (totalReceived > total && !pay.Selected) {
				MessageDG.ShowExclamation(this, "Delivery", Language.Translate(42583));
				return;
			}
			decimal exchangevalue = DeliveryTabPaymentHelper.Get().Exchange;
			// A negative exchange is the amount still missing, so the keyboard opens with it as
			// the default; otherwise it opens at zero.
			var defaultValue = exchangevalue < 0 ? Math.Abs(exchangevalue) : 0;
			MacEmployeeKeyboardWT window = new MacEmployeeKeyboardWT(this, Language.Translate(20286), defaultValue);
			window.OnOKClickedEvent +=
				delegate(double Value) {
					// The entry is taken out so the new total counts only its new value; every
					// exit path below adds it back.
					DeliveryTabPaymentHelper.Get().ListPayment.Remove(pay);
					totalReceived = DeliveryTabPaymentHelper.Get().ListPayment.Sum(l => l.Price) + StringUtils.StringToDecimal(Value);

					// In Brazil an overpayment is allowed only for types that require change and
					// whose mechanism is cash, debit card or credit card. Elsewhere it is allowed
					// only for types that require change.
					if(GlobalVars.GlobalIsBrazil)
					{
						if (totalReceived > total && Value != 0)
						{
							if (!paymentType.RequiresExchange)
							{
								DeliveryTabPaymentHelper.Get().ListPayment.Add(pay);
								FillPaymentTable(uscPayment.tableT3Payment, DeliveryTabPaymentHelper.Get().ListPayment, 3);
								MessageDG.ShowExclamation(this, "Delivery", Language.Translate(42584));
								return;
							}
							else if(paymentType.PaymentMechanism != "NU" && paymentType.PaymentMechanism != "CD" && paymentType.PaymentMechanism != "CC")
							{
								DeliveryTabPaymentHelper.Get().ListPayment.Add(pay);
								FillPaymentTable(uscPayment.tableT3Payment, DeliveryTabPaymentHelper.Get().ListPayment, 3);
								MessageDG.ShowExclamation(this, "Delivery", "O valor inserido não pode ser superior ao valor em falta, pois este tipo de pagamento não corresponde a um tipo de pagamento de cartão (CC, CD) ou Numerario (NU).");
								return;
							}
						}
					}
					else if (totalReceived > total && Value != 0 && !paymentType.RequiresExchange)
					{
						DeliveryTabPaymentHelper.Get().ListPayment.Add(pay);
						FillPaymentTable(uscPayment.tableT3Payment, DeliveryTabPaymentHelper.Get().ListPayment, 3);
						MessageDG.ShowExclamation(this, "Delivery", Language.Translate(42583));
						return;
					}

					// A value of zero clears the price, and the entry stays selected only when the
					// order total is zero.
					if (Value != 0) {
						pay.Price = StringUtils.StringToDecimal(Value);
						pay.Selected = true;
					} else {
						pay.Price = 0;
						pay.Selected = DeliveryTabPaymentHelper.Get().Total == 0;
					}
					DeliveryTabPaymentHelper.Get().ListPayment.Add(pay);
					FillPaymentTable(uscPayment.tableT3Payment, DeliveryTabPaymentHelper.Get().ListPayment, 3);
					DeliveryTabPaymentHelper.Get().CalculateExchange(uscPayment);

					// When the type gives change and the change is positive, that amount is added
					// to the order observation.
					if(paymentType.RequiresExchange && StringUtils.StringToDecimal(uscPayment.labelT3Exchange.Text) > 0)
					{
						DeliveryTabPaymentHelper.Get().SetObservation(uscPayment, " (" + Language.Translate(20289) + " (" + uscPayment.labelT3Exchange.Text + "))");
					}
				};
		}

		/// <summary>
		/// Left-aligns the label and sets its font. Bold wraps the current text in markup; non-bold
		/// only sets a fixed scaled size.
		/// </summary>
		private void FormatLabel(ref Gtk.Label label, bool bold)
		{
			label.SetAlignment(0, (float)0.5);
			if (!bold) {
				label.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
			}
			label.ModifyFont(Pango.FontDescription.FromString("Sans 10"));
			if (bold) {
				label.Markup = "<b>" + label.Text + "</b>";
			}
		}

		/// <summary>
		/// Each order status maps to its own background colour, and any status not listed gets
		/// white.
		/// </summary>
		private Gdk.Color GetOrderColor(DeliveryOrderStatus orderStatus)
		{
			if (orderStatus == DeliveryOrderStatus.Empty) {
				return new Gdk.Color(242, 202, 133);
			} else if (orderStatus == DeliveryOrderStatus.InProgress) {
				return new Gdk.Color(87, 190, 133);
			} else if (orderStatus == DeliveryOrderStatus.Sent) {
				return new Gdk.Color(195, 195, 229);
			} else if (orderStatus == DeliveryOrderStatus.Delivery) {
				return new Gdk.Color(123, 206, 215);
			} else if (orderStatus == DeliveryOrderStatus.Finished) {
				return new Gdk.Color(204, 204, 204);
			} else if (orderStatus == DeliveryOrderStatus.Cancel) {
				return new Gdk.Color(216, 117, 117);
			} else if (orderStatus == DeliveryOrderStatus.DeliverSelected) {
				return new Gdk.Color(204, 204, 153);
			} else if (orderStatus == DeliveryOrderStatus.ToCloseCashier) {
				return new Gdk.Color(153, 153, 204);
			}
			return new Gdk.Color(255, 255, 255);
		}

		private int GetDeliveryOrder(int deliveryBoard)
		{
			// Takes away this terminal's block of board numbers: terminal 2 with 100 boards per
			// terminal turns board 205 into 5.
			var result = deliveryBoard - IniFile.Terminal * GlobalVars.GlobalDeliveryBoard;
			return (result);
		}

		public DateTime GetFormatedDate(DateTime osDate)
		{
			// Keeps only the time of osDate and puts it on the current session day, such as
			// 14:30:00 on that day, marking the result as UTC whatever the kind of either input.
			var currentDateTime = Function.GetSessionDateTime();
			return new DateTime(currentDateTime.Year,
								currentDateTime.Month,
								currentDateTime.Day,
								osDate.Hour,
								osDate.Minute,
								osDate.Second,
								DateTimeKind.Utc);
		}
	}
}
