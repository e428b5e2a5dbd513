/*
 * Drives the order-history tab of the delivery dialog: it sets the action buttons for the selected
 * rows, filters the grid by status, dispatches orders to a courier, opens an order for editing and
 * cancels orders. Dispatch runs SendOrders over the selection. For each order that qualifies, it
 * may call an external extender, closes the account through CallFContaWithDeliveryPrint,
 * CreateInvoiceDetails and FECHA_CONTA when no document exists yet, then stores the order as Rider
 * and may send SMS messages. The closing path writes to GlobalVars customer, VAT and service-tax
 * state that the account close reads. Editing keeps the chosen order, customer and address on the
 * shared DeliveryHelper before it switches tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.SMS;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using ICSharpCode.SharpZipLib.Zip;
using XRest.Util;

namespace XRest
{
	public partial class DeliveryUI : Dialog
	{
		#region Order History

		/// <summary>
		/// On Grid OrdersHistory Row Clicked.
		/// </summary>
		/// <param name="dstatuslist">The dstatuslist.</param>
		private void OnGridOrdersRowClicked(List<DeliveryStatusBE> dstatuslist)
		{
			// Every button is disabled first, so an empty selection leaves all actions off; only
			// the branches below turn any back on.
			BlockAllStatusButtons();

			if (dstatuslist.Count > 0)
			{
				if (dstatuslist.Count == 1)
				{
					EnableActionButtons(
						(DeliveryOrderStatus) dstatuslist[0].DeliveryStatus,
						dstatuslist[0].IsDelivery);
				}
				else
				{
					// With several rows selected, the last row's status and delivery flag decide
					// the buttons, and Edit and Finish are then forced off.
					EnableActionButtons(
						(DeliveryOrderStatus) dstatuslist.Last().DeliveryStatus,
						dstatuslist.Last().IsDelivery);
					btnT4Edit.Sensitive = false;
					btnT4Finish.Sensitive = false;
				}
			}
		}

		/// <summary>
		/// Disables all seven history-tab action buttons; OnGridOrdersRowClicked calls it before
		/// enabling buttons by status.
		/// </summary>
		private void BlockAllStatusButtons()
		{
			btnT4MarkAsReady.Sensitive = false;
			btnT4MarkAsDelivered.Sensitive = false;
			btnT4Send.Sensitive = false;
			btnT4Edit.Sensitive = false;
			btnT4Cancel.Sensitive = false;
			btnT4Finish.Sensitive = false;
			btnT4Print.Sensitive = false;
		}

		#region FiltersButtons

		/// <summary>
		/// On btn T 4 Filters Clicked.
		/// </summary>
		/// <param name="orderStatus">The order status.</param>
		private void OnBtnT4FiltersClicked(DeliveryOrderStatus orderStatus)
		{
			try
			{
				// Stored before any branch, so it changes even when the employee dialog below is
				// dismissed.
				currentGridStatus = orderStatus;

				// For this status the grid comes from an employee choice; if the dialog is not
				// accepted, the title and grid stay as they were.
				if (orderStatus == DeliveryOrderStatus.Wollen)
				{
					var newFree = new SelectEmployeeUI(
						"", true, this,
						DialogFlags.DestroyWithParent);
					var btext = newFree.Run();

					if (btext == (int) ResponseType.Accept)
					{
						lblT4TitleGrid.Text =
							"  " + Language.Translate(4006) + " [" +
							Language.Translate(20221) + ": " + newFree.User.Name + "]";
						LoadDeliveryStatusGrid(newFree.User);
					}
				}
				else
				{
					// Each known status sets its own title; a status not listed here keeps the
					// previous title, yet the grid is still filtered below.
					if (orderStatus == DeliveryOrderStatus.PaidAccepted)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(20290) + " - " + Language.Translate(40665) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.PaidError)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(40671) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.Rider)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(20291) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.Delivered)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(20219) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.Cancelled)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(20220) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.Billed)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(12209) + "]";
					}

					if (orderStatus == DeliveryOrderStatus.PaymentReRequest)
					{
						lblT4TitleGrid.Text = "  " + Language.Translate(4006) + " [" +
						                      Language.Translate(20290) + " - " +
						                      Language.Translate(20292) + "]";
					}

					// Both shared lists are reloaded from the provider on every filter click, not
					// only the one used below.
					listDeliveryStatusToday = _deliveryProvider.GetAll(DateTimeDelivery);
					listDeliveryStatusPending = _deliveryProvider.GetAllPending();

					// Cancelled and Billed orders come from the list for DateTimeDelivery, and
					// every other status from the pending list; e.g. choosing Rider keeps pending
					// rows whose DeliveryStatus equals (int)Rider.
					if (orderStatus == DeliveryOrderStatus.Cancelled || orderStatus == DeliveryOrderStatus.Billed)
					{
						listDeliveryStatusMM = listDeliveryStatusToday.FindAll(
							l => l.DeliveryStatus == Convert.ToInt32(orderStatus));
					}
					else
					{
						listDeliveryStatusMM = listDeliveryStatusPending.FindAll(
							l => l.DeliveryStatus == Convert.ToInt32(orderStatus));
					}

					FillTableStatus(listDeliveryStatusMM);
				}
			}
			catch (Exception ex)
			{
				// A failure in the dialog, provider or grid fill is shown and logged; fields
				// assigned before the failure keep their new values.
				MessageDG.ShowError(
					this, Language.Translate(65),
					Language.Translate(42566, ex.Message));
				Log.Write("[Delivery - Filtro de empregado]: " + ex);
			}
		}

		#endregion

		#region SendButton

		/// <summary>
		/// On button T 4 Send Clicked.
		/// </summary>
		/// <param name="button">The button.</param>
		private void OnButtonT4SendClicked(XDctrButtonWT button)
		{
			try
			{
				List<DeliveryStatusBE> statusList;

				// Multi-selection sends every checked row; otherwise the single selected row is
				// wrapped in a one-item list.
				if (uscOrdersMultiSelection)
				{
					statusList = uscOrders.SelectedItems;
				}
				else
				{
					statusList = new List<DeliveryStatusBE>
					{
						uscOrders.SelectedItem
					};
				}

				// Selection is cleared and the grid reloaded only when at least one order became
				// Rider; a cancelled courier dialog or a failed close leaves the grid untouched.
				if (SendOrders(statusList))
				{
					uscOrders.MultiSelectionSelectAllItems(false);
					LoadDeliveryStatusGrid();
					MessageDG.ShowSuccess(this, Language.Translate(67), Language.Translate(20293));
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowError(
					this, Language.Translate(65),
					Language.Translate(42571, ex.Message));
				Log.Write("[Delivery - Enviar Pedido]: " + ex);
			}
		}

		/// <summary>
		/// Send Orders To Courier
		/// </summary>
		private bool SendOrders(List<DeliveryStatusBE> orders)
		{
			// Becomes true as soon as any order is moved to Rider; orders in other states are
			// skipped without notice.
			bool hasSentOrder = false;

			if (orders == null || orders.Count == 0)
			{
				return false;
			}

			UserBE courier = null;
			// One courier is chosen for the whole batch; cancelling the dialog returns false
			// before any order is touched.
			SelectEmployeeUI newFree = new SelectEmployeeUI("", true, this, DialogFlags.DestroyWithParent);
			int btext = newFree.Run();

			if (btext == (int) ResponseType.Accept)
			{
				// The delivery extra config is read once per batch and supplies the SMS flags and
				// texts used in the loop.
				ConfigProvider configProvider = new ConfigProvider(_currentDb);
				DeliveryExtraConfig config = new DeliveryExtraConfig();
				configProvider.Get(config);

				UserBE sendEmployee = newFree.User;
				foreach (DeliveryStatusBE deliveryStatus in orders)
				{
					courier = newFree.User;

					// Only PaidAccepted, PaidError and Rider orders are handled; Rider orders skip
					// the account close and are just reassigned to the new courier.
					if (deliveryStatus.DeliveryStatus == (int) DeliveryOrderStatus.PaidAccepted ||
					    deliveryStatus.DeliveryStatus == (int) DeliveryOrderStatus.PaidError ||
					    deliveryStatus.DeliveryStatus == (int) DeliveryOrderStatus.Rider)
					{
						// Orders linked to an external platform must first be dispatched through
						// their extender; a refusal throws and stops the batch, while orders
						// updated earlier in the loop stay updated.
						if (!string.IsNullOrEmpty(deliveryStatus.ExternalOrderCorrelationId))
						{
							if (!DeliveryExtenderManager.Dispatch(
								    deliveryStatus.ExtenderType, deliveryStatus.ExternalOrderCorrelationId))
							{
								throw new Exception(
									deliveryStatus.Type + ": " + Language.Translate(42575));
							}
						}

						// If no DocumentsHeaders row exists for the order, the account is closed
						// and printed now, with the courier copied onto the item first so the
						// close carries it; a failed close returns false at once, even when
						// earlier orders were already moved to Rider.
						if (deliveryStatus.DeliveryStatus != (int) DeliveryOrderStatus.Rider)
						{
							DocumentHeaderProvider documentHeaderProvider =
								new DocumentHeaderProvider(_currentDb);
							if (!documentHeaderProvider.Exists(
								    deliveryStatus.HeaderGuid,
								    "DocumentsHeaders"))
							{
								deliveryStatus.DeliveryEmployeeId = courier.Id;
								deliveryStatus.DeliveryEmployeeName = courier.Name;
								if (!CallFContaWithDeliveryPrint(deliveryStatus, null))
								{
									return false;
								}
							}
							else
							{
								// When the document already exists, the terminal's temporary body
								// rows and temporary table rows for the board are deleted and the
								// board is closed, so no second document is issued.
								DocumentBodyBO documentBodyBo = new DocumentBodyBO(_currentDb);
								documentBodyBo.DeleteAllTableDocuments(
									"TmpDocumentsBodys" + IniFile.Terminal,
									deliveryStatus.BoardNumber);
								documentBodyBo.DeleteAllTableDocuments(
									"TmpDocumentsTables", deliveryStatus.BoardNumber);
								new TableManager(_currentDb).CloseBoard(deliveryStatus.BoardNumber);
							}
						}

						// The order is reloaded so that changes written during the close are kept
						// before courier, Rider status and dispatch date are applied.
						DeliveryStatusBE updatedDeliveryStatus = _deliveryProvider.Get(deliveryStatus.Id);
						updatedDeliveryStatus.DeliveryEmployeeId = courier.Id;
						updatedDeliveryStatus.DeliveryEmployeeName = courier.Name;
						updatedDeliveryStatus.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.Rider);
						updatedDeliveryStatus.IsSelectedDH = false;
						updatedDeliveryStatus.DeliveryDate = DateTimeDelivery;
						// Production time is the whole minutes from the in-memory order's
						// OrderDate to its DeliveryDate, rounded half to even; e.g. 37.5 minutes
						// becomes 38 and 36.5 becomes 36.
						updatedDeliveryStatus.ProductionTime =
							Convert.ToInt32(Math.Round(deliveryStatus.DeliveryDate.Subtract(deliveryStatus.OrderDate)
								.TotalMinutes, MidpointRounding.ToEven));
						_deliveryProvider.Update(updatedDeliveryStatus);

						// SMS messages go out only when the client country code equals 351 and the
						// matching config flag is on.
						if (SolroMex.ClientCountryCode == 351)
						{
							if (config.SendEmployeeSMS)
							{
								SendEmployeeSMS(config, sendEmployee, updatedDeliveryStatus);
							}

							if (config.SendCustomerSMS)
							{
								SendCustomerSMS(config, updatedDeliveryStatus);
							}
						}

						hasSentOrder = true;
					}
				}
			}

			return hasSentOrder;
		}

		/// <summary>
		/// Sends the configured customer text unchanged to the phone stored on the order.
		/// </summary>
		private void SendCustomerSMS(DeliveryExtraConfig config, DeliveryStatusBE status)
		{
			SendSMS(status.CustomerPhone, config.CustomerSMSText);
		}

		/// <summary>
		/// Sends the configured courier text to the selected courier's mobile phone.
		/// </summary>
		private void SendEmployeeSMS(DeliveryExtraConfig config, UserBE courier, DeliveryStatusBE status)
		{
			SendSMS(courier.MobilePhone, config.EmployeeSMSText);
		}

		private void SendSMS(string phoneNumber, string text)
		{
			// Nothing is sent when the phone or text is empty, or when the account check fails,
			// and none of these cases is reported.
			if (!string.IsNullOrEmpty(phoneNumber) && !string.IsNullOrEmpty(text))
			{
				SmsManager manager = new SmsManager();
				var checkAccount = manager.CheckAccount();
				if (checkAccount)
				{
					QuameVel sms = new QuameVel();
					sms.AlfaSender = GlobalVars.GlobalSMSConfig.AlfaSender;
					sms.MessageText = text;
					sms.PhoneNumbers = new List<string>()
					{
						phoneNumber
					};
					sms.StartDate = DateTime.Now;

					var resultSms = manager.SendSms(sms);

					// A failed send shows a warning and logs the number and text but does not
					// throw, so the order update already saved stands.
					if (!resultSms.Success)
					{
						MessageDispatcher.Show(
							Language.Translate(42576, phoneNumber, text, resultSms?.ErrorDesc),
							Constant.ApplicationName,
							MessageButton.Ok,
							MessageImage.Warning);
						
						Log.Write("Delivery SMS: Response Not Success");
						Log.Write($"Phone number: {phoneNumber}");
						Log.Write($"Message: {text}");
					}
				}
			}
		}

		private List<InvoicePaymentDetailsBE> CreateInvoiceDetails(DeliveryStatusBE item)
		{
			InvoicePaymentDetailsBE invoice;
			List<InvoicePaymentDetailsBE> invoiceList = new List<InvoicePaymentDetailsBE>();

			// A null item or empty id string yields an empty list, and FECHA_CONTA then adds one
			// default line.
			if (item == null || string.IsNullOrEmpty(item.PaymentTypeId))
			{
				return invoiceList;
			}

			// Ids and values are paired by index, so the value string must be non-null and hold at
			// least as many ';' parts as the id string; e.g. "1;3" with "10;5" gives two lines of
			// 10 and 5.
			var pTypIds = item.PaymentTypeId.Split(';');
			var pTypValue = item.PaymentTypeValue.Split(';');

			for (int i = 0; i < pTypIds.Count(); i++)
			{
				invoice = CreateInvoice(pTypIds[i], pTypValue[i]);
				invoiceList.Add(invoice);

				// The tip is attached to the first card line (CC or CD) only, so it is counted once
				// when there is more than one.
				if (invoice.PaymentMechanism == "CC" || invoice.PaymentMechanism == "CD")
				{
					// E.g. ids "2;5", both card types, with a tip of 3: the first line gets
					// TipValue 3 and the second keeps 0.
					if (item.RepiqueValue > 0 && !invoiceList.Exists(x => x.TipValue > 0))
					{
						invoice.TipValue = item.RepiqueValue;
					}
				}
			}

			// Change is added as a negative line on the NU payment type and flagged IsChange; e.g.
			// ExchangeValue 5 gives a Total of -5, and a missing NU type throws.
			if (item.ExchangeValue > 0)
			{
				string exchangeValue = (item.ExchangeValue * -1).ToString();

				var pType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU") ??
				            throw new Exception(Language.Translate(42577));
				invoice = CreateInvoice(pType.Id.ToString(), exchangeValue);
				invoice.IsChange = true;

				invoiceList.Add(invoice);
			}

			return invoiceList;
		}

		private InvoicePaymentDetailsBE CreateInvoice(string typeId, string typeValue)
		{
			// The id must parse as an integer or Convert.ToInt32 below throws; an id missing from
			// the global list still yields a line, only without the checking-account flag.
			var payment = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id.ToString() == typeId);

			InvoicePaymentDetailsBE invoice = new InvoicePaymentDetailsBE();
			invoice.InvoiceNumber = 0;
			invoice.SerieId = 0;
			invoice.DocumentTypeId = 0;
			invoice.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
			invoice.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
			invoice.PaymentTypeId = Convert.ToInt32(typeId);
			invoice.Total = StringUtils.StringToDecimal(typeValue);
			invoice.PaymentMechanism = Function.GetPaymentMechanism(Convert.ToInt32(typeId));
			invoice.IsChange = false;
			invoice.TipValue = 0;

			if (payment != null)
			{
				invoice.IsCheckingAccount = payment.SendToCheckingAccount;
			}

			return invoice;
		}

		private bool CallFContaWithDeliveryPrint(DeliveryStatusBE item, BusinessAccount selectedCashier)
		{
			// Payment lines are built from the item before UpdateDataBase runs on it.
			var invoiceDetails = CreateInvoiceDetails(item);

			UpdateDataBase(item);

			Entity customer = GlobalVars.GlobalListEntity.Find(l => l.KeyId == item.CustomerKeyId);

			// An empty VAT sets the temporary VAT marker; otherwise the global customer becomes a
			// clone of the known customer, or a new KeyId "0" entity, carrying the order's VAT.
			if (string.IsNullOrEmpty(item.CustomerVat))
			{
				GlobalVars.GlobalTmpBrazilVat = "DoNothing";
			}
			else if (customer != null)
			{
				GlobalVars.GlobalCustomer = customer.Clone();
				GlobalVars.GlobalCustomer.Vat = item.CustomerVat;
			}
			else
			{
				GlobalVars.GlobalCustomer = new Entity {KeyId = "0", Vat = item.CustomerVat};
			}

			EntityAddress entityAddress = null;

			// A print address is resolved only for delivery orders: a non-negative id is looked up
			// among the customer's addresses (null when the customer is unknown), and otherwise
			// the helper's current address is used.
			if (item.IsDelivery != 0)
			{
				if (item.CustomerAddressId >= 0)
				{
					entityAddress =
						customer?.AllAddressList.FirstOrDefault(x => x.Id == item.CustomerAddressId);
				}
				else if (DeliveryHelper.Get().CurrentAddress != null)
				{
					entityAddress = DeliveryHelper.Get().CurrentAddress;
				}
			}

			DeliveryPrintBE delivery =
				DeliveryPrintBE.FromDeliveryStatus(item, entityAddress);

			return FECHA_CONTA(item, invoiceDetails, delivery, selectedCashier);
		}

		/// <summary>
		/// Call FECHA_CONTA.
		/// </summary>
		/// <param name="item">The Delivery Status item.</param>
		/// <param name="listInvoiceDetails">The invoice details.</param>
		/// <param name="deliveryPrinter">The delivery printer.</param>
		/// <param name="selectedCashier">The selected cashier.</param>
		private bool FECHA_CONTA(DeliveryStatusBE item, List<InvoicePaymentDetailsBE> listInvoiceDetails,
			DeliveryPrintBE deliveryPrinter, BusinessAccount selectedCashier)
		{
			// The service-tax globals are forced to the order's delivery tax only for the close
			// below and are restored after it, whether it returns or throws.
			bool oldCalculateServiceTax = GlobalVars.GlobalCalculateServiceTax;

			// Total passed to the close includes change and tip; e.g. 20 + 5 + 2 gives 27.
			decimal totalValue = item.TotalValue + item.ExchangeValue + item.RepiqueValue;

			// Missing payment data falls back to the first configured payment type with value "0",
			// so a single line can be built when the list is empty.
			if (string.IsNullOrEmpty(item.PaymentTypeId))
			{
				item.PaymentTypeId = GlobalVars.GlobalListPaymentType[0].Id.ToString();
			}

			if (string.IsNullOrEmpty(item.PaymentTypeValue))
			{
				item.PaymentTypeValue = "0";
			}

			if (listInvoiceDetails != null && listInvoiceDetails.Count == 0)
			{
				listInvoiceDetails.Add(CreateInvoice(item.PaymentTypeId, item.PaymentTypeValue));
			}

			// A local clone is used so the global customer list is not changed; an unknown
			// customer or key "0" becomes a new entity with the order's name and VAT.
			Entity customer = GlobalVars.GlobalListEntity.
				Find(x => x.KeyId == item.CustomerKeyId)?.Clone();

			if (customer == null || item.CustomerKeyId.Equals("0"))
			{
				customer = new Entity();
				customer.KeyId = "0";
				customer.Name = item.CustomerName;
				customer.Vat = item.CustomerVat;
			}
			else
			{
				customer.Vat = item.CustomerVat;
			}

			// The chosen address is copied into the clone's main address fields for the document.
			if (item.CustomerAddressId >= 0)
			{
				var entityAddress =
					customer?.AllAddressList.FirstOrDefault(x => x.Id == item.CustomerAddressId);

				if (entityAddress != null)
				{
					customer.Address = entityAddress.Address;
					customer.PostalCode = entityAddress.PostalCode;
					customer.PortNumber = entityAddress.PortNumber;
					customer.City = entityAddress.City;
				}
			}

			// The card-terminal purchase runs first; a refusal shows a message and returns false
			// before the service-tax globals change or the close runs.
			if (!TpaMachineTransactionHelpers.Purchase(false, false, listInvoiceDetails, _currentDb))
			{
				MessageDispatcher.Show(Language.Translate(42295), Language.Translate(42294));
				return false;
			}

			GlobalVars.GlobalCalculateServiceTax = true;
			GlobalVars.GlobalServiceTaxPrice = item.DeliveryTaxValue;

			bool result;
			try
			{
				// The first payment line's type is passed as the main payment type, and the whole
				// list is passed alongside it.
				result = ItemsSelectionWT.GetInstance().FECHA_CONTA_N(
					item.BoardNumber, item.EmployeeId,
					MainWindow.GeneratePaymentTypeBE(listInvoiceDetails[0].PaymentTypeId), true, item.TerminalId, 1,
					listInvoiceDetails, false, false, true, item.ExchangeValue, totalValue, 0, customer,
					selectedCashier, deliveryPrinter, null, null, null, true, true);
			}
			finally
			{
				GlobalVars.GlobalCalculateServiceTax = oldCalculateServiceTax;
				GlobalVars.GlobalServiceTaxPrice = 0;
			}

			// The temporary VAT marker is cleared only when the close returns without throwing.
			GlobalVars.GlobalTmpBrazilVat = null;

			return result;
		}

		#endregion

		#region EditButton

		private void OnButton4EditClicked(XDctrButtonWT button)
		{
			DeliveryStatusBE reservation = null;

			// In multi-selection the first checked row is edited; in single selection the selected
			// row may be null, which EditOrder reports.
			if (uscOrdersMultiSelection)
			{
				reservation = uscOrders.SelectedItems[0];
			}
			else
			{
				reservation = uscOrders.SelectedItem;
			}

			EditOrder(reservation);
		}

		private void EditOrder(DeliveryStatusBE dstatus)
		{
			if (dstatus == null)
			{
				MessageDG.ShowError(
					this, Language.Translate(65),
					Language.Translate(42578));
				return;
			}

			// Only PaidAccepted, PaidError and PaymentReRequest orders without a document number
			// can be edited; other orders return silently.
			if (dstatus.DeliveryStatus != Convert.ToInt32(DeliveryOrderStatus.PaidAccepted) &&
			    dstatus.DeliveryStatus != Convert.ToInt32(DeliveryOrderStatus.PaidError) &&
			    dstatus.DeliveryStatus != Convert.ToInt32(DeliveryOrderStatus.PaymentReRequest))
			{
				return;
			}

			if (dstatus.DocNumber > 0)
			{
				return;
			}

			try
			{
				DeliveryHelper deliveryHelper = DeliveryHelper.Get();
				// The edit flag and current order are kept on the shared helper, which the edit
				// and payment tabs read.
				deliveryHelper.EditOrder = true;
				// Discount percent comes from the stored amounts; e.g. 5 off a subtotal of 50
				// gives 10, and a zero subtotal gives 0 instead of dividing by zero.
				dstatus.DiscountPercentageValue = dstatus.SubtotalValue == 0
					? 0
					: (dstatus.DiscountValue / dstatus.SubtotalValue) * 100;
				deliveryHelper.CurrentDeliveryStatusBE = dstatus;

				LoadOrderItemsInEdit(deliveryHelper.CurrentDeliveryStatusBE);
				LoadOrderCustomerInEdit(deliveryHelper.CurrentDeliveryStatusBE);

				var btnText = Language.Translate(40655);
				btnT2CancelOrder.Text = btnText;
				uscPayment.btnT3CancelOrder.Text = btnText;
				labelT2Total.WidthRequest = ViewUtils.scale(450);
				UpdateTotal();
				ChangeTab(1);
			}
			catch (Exception ex)
			{
				// Any failure while loading the items, customer or totals clears the tabs and
				// shows a generic error.
				ClearTabs();

				Log.Write(ex);
				MessageDG.ShowError(
					this, Language.Translate(65),
					Language.Translate(42578));
			}
		}

		#region ProductsGrid

		private void LoadOrderItemsInEdit(DeliveryStatusBE order)
		{
			// Items are loaded by the order Id placed directly into the WHERE clause and sorted by
			// order number, then group number.
			listT2Products = _deliveryItemProvider.GetAll(
				"",
				"WHERE DeliveryStatusId = " + order.Id +
				" ORDER BY OrderNumber, GroupNumber ");

			foreach (DeliveryItemBE deliveryItemBe in listT2Products)
			{
				// Cancelled items show "[-]" and newly sent items show "[+]"; any other status
				// keeps its StatusDh.
				if (deliveryItemBe.Status == "P_CANCELADO")
				{
					deliveryItemBe.StatusDh = "[-]";
				}

				if (deliveryItemBe.Status == "P_ENVIADO_NOVO")
				{
					deliveryItemBe.StatusDh = "[+]";
				}
			}

			gridT2Products.ModifyList(listT2Products);
		}

		#endregion

		#region CustomerCombo

		private void LoadOrderCustomerInEdit(DeliveryStatusBE order)
		{
			// First throws when no entity has the order's key; an entity with key "0" is replaced
			// by one built from the order's own fields.
			Entity customer = GlobalVars.GlobalListEntity.First(l => l.KeyId == order.CustomerKeyId);

			//if the user id is none of the existing one add a new one.
			if (customer.KeyId == "0")
			{
				customer = new Entity
				{
					KeyId = "0",
					Name = order.CustomerName,
					Phone1 = order.CustomerPhone,
					Address = order.CustomerAddress,
					DeliveryRegionId = order.DeliveryTaxId,
					Vat = order.CustomerVat,
					Obs = order.CustomerObs
				};
			}

			// The address is null when the id is not found, and it is stored on the helper
			// together with the customer.
			var addressTmp = customer.AllAddressList.Find(l => l.Id == order.CustomerAddressId);

			DeliveryHelper.Get().CurrentCustomer = customer;
			DeliveryHelper.Get().CurrentAddress = addressTmp;
			uscClient.entryT1Phone.Text = order.CustomerPhone;
		}

		#endregion

		#endregion

		#region CancelButton

		/// <summary>
		/// On btn T 4 Cancel Clicked.
		/// </summary>
		/// <param name="button">The button.</param>
		private void OnButtonT4CancelClicked(XDctrButtonWT button)
		{
			// Cancelling needs the delete-record permission for the current employee; without it
			// nothing else runs.
			if (!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.DeleteRecord))
			{
				MessageDG.ShowInfo(
					this, Language.Translate(63),
					Language.Translate(57));
				return;
			}

			List<DeliveryStatusBE> statusList;

			if (uscOrdersMultiSelection)
			{
				statusList = uscOrders.SelectedItems;
			}
			else
			{
				statusList = new List<DeliveryStatusBE>()
				{
					uscOrders.SelectedItem
				};
			}

			// The grid is reloaded only when CancelOrders reports success.
			if (this.CancelOrders(statusList))
			{
				LoadDeliveryStatusGrid();
			}
		}

		#endregion
	}

	#endregion
}
